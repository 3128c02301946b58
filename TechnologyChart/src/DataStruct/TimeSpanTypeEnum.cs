namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// Preset time ranges for loading bars. None is the default value 0 and selects no preset. YTD
    /// is measured from the start of the current year, not as a fixed length.
    /// </summary>
    public enum TimeSpanTypeEnum
    {
        None,
        /// <summary>
        /// 一天
        /// </summary>
        D1,
        /// <summary>
        /// 五天
        /// </summary>
        D5,
        /// <summary>
        /// 一月
        /// </summary>
        M1,
        /// <summary>
        /// 三月
        /// </summary>
        M3,
        /// <summary>
        /// 六月
        /// </summary>
        M6,
        /// <summary>
        ///  年初
        /// </summary>
        YTD,
        /// <summary>
        /// 一年
        /// </summary>
        Y1,
        /// <summary>
        /// 五年
        /// </summary>
        Y5
    }
}
