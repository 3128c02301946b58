namespace VolCurveManager.Models
{
    /// <summary>
    /// TCore Symbol 的資訊
    /// </summary>
    public class TCoreSymbolInfo
    {
        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 月份
        /// </summary>
        public string Month { get; set; }

        /// <summary>
        /// Strike 的價格
        /// </summary>
        public string Strike { get; set; }

        /// <summary>
        /// 類型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// 標的物
        /// </summary>
        public string Variety { get; set; }

        /// <summary>
        /// Call / Put 判斷
        /// </summary>
        public string CallPut { get; set; }

        /// <summary>
        /// 取得 ProductAPI 使用的商品代碼
        /// </summary>
        public override string ToString()
        {
            // Reverses ParseTCoreSymbol's layout. The month is added only when present, and the
            // call/put and strike only when both are set, so futures and varieties get shorter
            // codes.
            string strSymbol = "TC." + Type + "." + Exchange + "." + Variety;
            if (!string.IsNullOrEmpty(Month))
            {
                strSymbol += "." + Month;
                if (!string.IsNullOrEmpty(CallPut) && !string.IsNullOrEmpty(Strike))
                {
                    strSymbol += "." + CallPut + "." + Strike;
                }
            }

            return strSymbol;
        }
    }
}
