namespace M2UIControl.Enums
{
    /// <summary>
    /// 線條顯示類型
    /// </summary>
    public enum SeriesStyleType
    {
        /// <summary>
        /// 預設
        /// </summary>
        Default,

        /// <summary>
        /// 自訂
        /// </summary>
        Custom,

        /// <summary>
        /// 自動配色 (QuikVol)
        /// </summary>
        AutoColor,

        /// <summary>
        /// 線 (QuikVol)
        /// </summary>
        Line,
    }
}
