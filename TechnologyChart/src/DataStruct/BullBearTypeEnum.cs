namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 多空方向类型
    /// </summary>
    public enum BullBearTypeEnum
    {
        /// <summary>
        /// 没有方向
        /// </summary>
        None,

        /// <summary>
        /// 多
        /// </summary>
        Bull,

        /// <summary>
        /// 空
        /// </summary>
        Bear,
    }
}
