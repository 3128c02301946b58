namespace M2UIControl.Enums
{
    /// <summary>
    /// Y 座標的顯示類型
    /// </summary>
    public enum YAxisDisplayType
    {
        /// <summary>
        /// 不顯示
        /// </summary>
        None,

        /// <summary>
        /// 價格
        /// </summary>
        Price,

        /// <summary>
        /// 價格和百分比
        /// </summary>
        PriceAndPercentage,
    }
}
