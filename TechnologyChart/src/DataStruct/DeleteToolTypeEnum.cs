namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 删除工具类型
    /// </summary>
    public enum DeleteToolTypeEnum
    {
        /// <summary>
        /// 全部删除
        /// </summary>
        All,

        /// <summary>
        /// 删除画线
        /// </summary>
        Annotation,

        /// <summary>
        /// 删除指标
        /// </summary>
        Indicators
    }
}
