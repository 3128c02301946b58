/*
 * Builds a dot-separated symbol code from its parts, starting with the TC header.
 */
using System;

namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// TCoreAPI格式的商品代碼
    /// </summary>
    public class TCoreSymbolInfo
    {
        public const string TCHeader = "TC";

        /// <summary>
        /// 商品類別，期貨(FUT)或選擇權(OPT)
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 交易所代碼
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// 商品名稱代碼，例如TXF
        /// </summary>
        public string Variety { get; set; }

        /// <summary>
        /// 商品月份，如果只有該商品月份之類別(Type)/交易所代碼(Exchange)/商品名稱代碼(Variety)，此欄位將會是空字串
        /// </summary>
        public string Month { get; set; }

        /// <summary>
        /// 買Call或賣Call，只適用於選擇權
        /// </summary>
        public string CallPut { get; set; }

        /// <summary>
        /// 商品執行價，只適用於選擇權
        /// </summary>
        public string Strike { get; set; }

        public override string ToString()
        {
            // A null part is concatenated as an empty string, so an unset Exchange leaves two dots
            // next to each other.
            string str = TCHeader + "." + Type + "." + Exchange + "." + Variety;

            // Without a Month, CallPut and Strike are dropped even when set. For example, Type
            // FUT, Exchange X and Variety TXF give "TC.FUT.X.TXF".
            if (!string.IsNullOrEmpty(Month))
            {
                str += ("." + Month);

                // CallPut and Strike are appended only as a pair; if either is missing, the code
                // ends at the month, like "TC.OPT.X.TXF.M".
                if (!string.IsNullOrEmpty(CallPut) && !string.IsNullOrEmpty(Strike))
                {
                    str += ("." + CallPut + "." + Strike);
                }
            }

            return str;
        }
    }
}
