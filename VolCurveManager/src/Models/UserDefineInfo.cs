namespace VolCurveManager.Models
{
    /// <summary>
    /// 內存商品資訊
    /// </summary>
    internal class UserDefineInfo
    {
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 參數內容
        /// </summary>
        public string Param { get; set; }
    }
}
