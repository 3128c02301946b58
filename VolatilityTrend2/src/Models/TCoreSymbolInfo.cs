/*
 * Describes a contract by its parts and joins them into a dot-separated symbol in ToString. The
 * month is added only when present, and the call/put and strike only after it.
 */
using System.Text;

namespace VolatilityTrend2.Models
{
    public class TCoreSymbolInfo
    {
        /// <summary>
        /// 到期月份
        /// </summary>
        public string Month { get; set; }
        /// <summary>
        /// 執行價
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
        /// Call 或 Put
        /// </summary>
        public string CallPut { get; set; }
        /// <summary>
        /// 合約代號
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("TC" + "." + Type + "." + Exchange + "." + Variety);

            // Example: Type T, Exchange E, Variety V, Month M, CallPut C and Strike S give
            // "TC.T.E.V.M.C.S"; with an empty Month the result stops at "TC.T.E.V" even if a
            // strike is set.
            if (!string.IsNullOrEmpty(Month))
            {
                stringBuilder.Append("." + Month);
                if(!string.IsNullOrEmpty(CallPut) && !string.IsNullOrEmpty(Strike))
                {
                    stringBuilder.Append("." + CallPut + "." + Strike);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
