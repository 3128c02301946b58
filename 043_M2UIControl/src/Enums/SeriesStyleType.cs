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
    }
}
