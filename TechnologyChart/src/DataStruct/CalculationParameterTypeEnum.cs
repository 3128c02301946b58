namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 计算参数类型
    /// </summary>
    public enum CalculationParameterTypeEnum
    {
        /// <summary>
        /// AVG平均线
        /// </summary>
        MA,

        /// <summary>
        /// EXPMA
        /// </summary>
        EXPMA,

        /// <summary>
        /// AF
        /// </summary>
        AF,

        /// <summary>
        /// 多空方向
        /// </summary>
        BullOrBear,

        /// <summary>
        /// 极值
        /// </summary>
        EP,

        /// <summary>
        /// 停损点
        /// </summary>
        SAR
    }
}
