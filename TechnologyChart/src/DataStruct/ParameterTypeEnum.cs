namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 指标参数类型
    /// </summary>
    public enum ParameterTypeEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        None,

        /// <summary>
        /// 均线间隔
        /// </summary>
        Interval,

        /// <summary>
        /// 启用根据收盘价分配颜色
        /// </summary>
        IsBarColorBaseOnClosePrice,
    }
}
