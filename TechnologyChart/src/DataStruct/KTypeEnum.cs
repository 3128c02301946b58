namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// K线类型
    /// </summary>
    public enum KTypeEnum
    {
        /// <summary>
        /// 没有值
        /// </summary>
        None,

        /// <summary>
        /// 分钟
        /// </summary>
        Minutes,

        /// <summary>
        /// 天
        /// </summary>
        Days
    }
}
