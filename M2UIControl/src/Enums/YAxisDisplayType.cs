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

        /// <summary>
        /// 漲跌 (不顯示 Y 軸標記)
        /// </summary>
        Change,

        /// <summary>
        /// 第一筆
        /// </summary>
        First,

        /// <summary>
        /// 最後一筆
        /// </summary>
        Last,

        /// <summary>
        /// 絕對值
        /// </summary>
        AbsoluteValue,

        /// <summary>
        /// 百分比
        /// </summary>
        PercentageValue,
    }
}
