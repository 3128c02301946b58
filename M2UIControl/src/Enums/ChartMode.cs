namespace M2UIControl.Enums
{
    /// <summary>
    /// 顯示模式
    /// </summary>
    public enum ChartMode
    {
        /// <summary>
        /// 無模式
        /// </summary>
        None,

        /// <summary>
        /// 走勢模式 (依百分比比率顯示)
        /// </summary>
        Percentage,

        /// <summary>
        /// 量變模式
        /// </summary>
        Changed,
    }
}
