using System;

namespace QuikVol.Models
{
    /// <summary>
    /// 符號完整資訊
    /// 格式為：TC、商品類型、交易所、商品別、Maturity Code(02或月份)、履約方式(Call或Put)、Strike Price(不包括小數點，例如目前小數1位，就要乘10再傳入)
    /// </summary>
    class TCoreSymbolInfo
    {
        /// <summary>
        /// Maturity Code(02或月份)
        /// </summary>
        public string Month { get; set; }
        /// <summary>
        /// Strike Price(不包括小數點，例如目前小數1位，就要乘10再傳入)
        /// </summary>
        public string Strike { get; set; }
        /// <summary>
        /// M：期貨 Z：選擇權 S：商品選擇權
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 交易所	X
        /// </summary>
        public string Exchange { get; set; }
        /// <summary>
        /// 商品別	X[2]
        /// </summary>
        public string Variety { get; set; }
        /// <summary>
        /// C:Call P:Put
        /// </summary>
        public string CallPut { get; set; }

        /// <summary>
        /// Always emits "TC.Type.Exchange.Variety", then ".Month" if Month is set.
        /// ".CallPut.Strike" is added only when Month, CallPut and Strike are all set; with no
        /// Month neither is appended.
        /// </summary>
        public override string ToString()
        {
            string fullSymbol = "TC." + Type + "." + Exchange + "." + Variety;
            if (!string.IsNullOrEmpty(Month))
            {
                //是選擇權、有指定月份才需要帶Strike
                fullSymbol += "." + Month;
                if (!string.IsNullOrEmpty(CallPut) && !string.IsNullOrEmpty(Strike))
                {
                    fullSymbol += "." + CallPut + "." + Strike;
                }
            }
            return fullSymbol;
        }
    }
}
