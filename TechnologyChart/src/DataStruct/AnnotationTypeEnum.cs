namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 钢笔工具类型
    /// </summary>
    public enum AnnotationTypeEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        NoAnnotation,

        /// <summary>
        /// 线段
        /// </summary>
        Line,

        /// <summary>
        /// 直线
        /// </summary>
        UnlimitedLine,

        /// <summary>
        /// 水平直线
        /// </summary>
        HorizontalLine,

        /// <summary>
        /// 垂直直线
        /// </summary>
        VerticalLine,

        /// <summary>
        /// 平行通道
        /// </summary>
        ParallelChannel,

        /// <summary>
        /// 回归趋势
        /// </summary>
        ReturnTrend,

        /// <summary>
        /// 价格
        /// </summary>
        Price,

        /// <summary>
        /// 周期线
        /// </summary>
        Cycle,

        /// <summary>
        /// 斐波那契周期
        /// </summary>
        FibonacciCycle,

        /// <summary>
        /// 扇形线
        /// </summary>
        FanLine,

        /// <summary>
        /// 甘氏扇形线
        /// </summary>
        GannsFanLine,

        /// <summary>
        /// 安德鲁斯
        /// </summary>
        Picthfork,

        /// <summary>
        /// 测量XY
        /// </summary>
        MeasureXy
    }
}
