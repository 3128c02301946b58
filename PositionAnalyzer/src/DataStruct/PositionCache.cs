/*
 * Holds one position row with no logic of its own. It carries identity fields (key, symbol,
 * account, exchange, expiry, call/put, side), quantities, and for many measures both a decimal and
 * a separate text property. The decimals and their String counterparts are set independently, so
 * nothing here keeps them in step. ToString gives a one-line summary.
 */
namespace PositionAnalyzer.DataStruct
{
    public class PositionCache
    {
        /// <summary>
        /// 到期別$執行價$OP/CP$部位方向
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 商品
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 帳戶
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// 成交均價(示範)
        /// </summary>
        public string LongAvgPriceString { get; set; }

        /// <summary>
        /// 成交均價(示範)
        /// </summary>
        public string ShortAvgPriceString { get; set; }

        /// <summary>
        /// 昨日價位
        /// </summary>
        public string OpenPriceString { get; set; }

        /// <summary>
        /// 現在行情
        /// </summary>
        public string MarketPriceString { get; set; }

        /// <summary>
        ///  (intUP-intCost-(intDOWN-intCost))*lonOption*sintNoOfOption
        /// </summary>
        public string TheoPnLString { get; set; }

        /// <summary>
        /// 委託到期日
        /// </summary>
        public string EndDate { get; set; }

        /// <summary>
        /// Call / Put
        /// </summary>
        public string CallPut { get; set; }

        /// <summary>
        /// Written with its full namespace because this file has no using directives, and the
        /// property shares its name with its type.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Order.BSType BSType { get; set; }

        /// <summary>
        /// The class does not derive LongAvgPriceString or ShortAvgPriceString from this decimal,
        /// so each must be set separately.
        /// </summary>
        public decimal AvgPrice { get; set; }

        public decimal OpenPrice { get; set; }

        /// <summary>
        /// The class does not relate this value to SumLongQty or SumShortQty; any rule linking them
        /// is kept by whoever fills the object.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// (SUM_LONG)
        /// </summary>
        public int SumLongQty { get; set; }

        /// <summary>
        /// (SUM_SHORT)
        /// </summary>
        public int SumShortQty { get; set; }

        /// <summary>
        /// 沙盤模擬
        /// </summary>
        public bool IsSim { get; set; }

        /// <summary>
        /// FloatProfitByDate and FloatProfitByTrade are two independent values, and code outside
        /// this class decides how each one is computed.
        /// </summary>
        public decimal FloatProfitByDate { get; set; }

        public decimal FloatProfitByTrade { get; set; }

        public decimal TodayProfit { get; set; }

        public decimal EndTheoryByTrade { get; set; }

        public decimal TheoPnLByTrade { get; set; }

        public decimal Theory { get; set; }

        public decimal CurrentPNL { get; set; }

        public decimal ForwardPNL { get; set; }

        public decimal Delta { get; set; }

        public decimal Gamma { get; set; }

        /// <summary>
        /// The 1%-dollar figures are stored, not computed from Gamma or Delta here, so changing
        /// Gamma alone leaves Gamma1PercentageDollar unchanged.
        /// </summary>
        public decimal Gamma1PercentageDollar { get; set; }

        public decimal Delta1PercentageDollar { get; set; }

        /// <summary>
        ///  偏Delta對時間導數 (隨時間Delta變化)
        /// </summary>
        public decimal Charm { get; set; }

        /// <summary>
        /// 偏Delta對IV
        /// </summary>
        public decimal Vanna { get; set; }

        /// <summary>
        /// Vanna1%$ = Vanna * (標的價格 * 0.01)
        /// </summary>
        public decimal Vanna1PercentageDollar { get; set; }

        /// <summary>
        /// 偏Vega對IV
        /// </summary>
        public decimal Vomma { get; set; }

        /// <summary>
        /// 標的價格1%改變對於Gamma的影響。當Gamma沒有改變，Speed = 0
        /// </summary>
        public decimal Speed { get; set; }

        /// <summary>
        /// 偏Gamma對IV
        /// </summary>
        public decimal Zomma { get; set; }

        /// <summary>
        ///  偏PnL對時間導數
        /// </summary>
        public decimal Theta { get; set; }

        /// <summary>
        /// 偏PnL對IV的導數
        /// </summary>
        public decimal Vega { get; set; }

        /// <summary>
        /// 偏PnL對無風險利率的導數
        /// </summary>
        public decimal Rho { get; set; }

        public decimal TimeValue { get; set; }

        /// <summary>
        /// Each String property holds display text for its matching measure, and its format is
        /// whatever the writer produced.
        /// </summary>
        public string FloatProfitByDateString { get; set; }

        public string FloatProfitByTradeString { get; set; }

        public string EndTheoryByTradeString { get; set; }

        public string TheoPnLByTradeString { get; set; }

        public string TheoryString { get; set; }

        public string TodayProfitString { get; set; }

        public string CurrentPNLString { get; set; }

        public string ForwardPNLString { get; set; }

        /// <summary>
        /// Unlike DeltaString, PosDeltaString has no decimal counterpart in this class.
        /// </summary>
        public string PosDeltaString { get; set; }

        public string DeltaString { get; set; }

        public string GammaString { get; set; }

        public string Gamma1PercentageDollarString { get; set; }

        /// <summary>
        ///  將標的價格每提高1%對Delta的影響轉換成以美元為單位
        /// </summary>
        public string Delta1PercentageDollarString { get; set; }

        /// <summary>
        /// 將標的價格每提高1%對Vanna的影響轉換成以美元為單位
        /// </summary>
        public string Vanna1PercentageDollarString { get; set; }

        /// <summary>
        /// Delta的changing speed
        /// </summary>
        public string CharmString { get; set; }

        public string VannaString { get; set; }

        public string VommaString { get; set; }

        public string SpeedString { get; set; }

        /// <summary>
        /// 對應變數hslZomma=lonOPTION_FV*lonSqrtT*(1/(lonVol*lonVol))*lonD1*(lonD2-1)/lonS^2
        /// </summary>
        public string ZommaString { get; set; }

        public string ThetaString { get; set; }

        public string VegaString { get; set; }

        public string RhoString { get; set; }

        public string TimeValueString { get; set; }

        /// <summary>
        /// String interpolation formats the decimals with the current culture, so a CurrentPNL of
        /// 1234.5 prints as 1234.5 or 1234,5 depending on that culture.
        /// </summary>
        public override string ToString()
        {
            return $"Account:{Account} Symbol:{Symbol} Quantity:{Quantity} IsSim:{IsSim} CurrentPNL:{CurrentPNL} ForwardPNL:{ForwardPNL} Delta:{Delta} Gamma:{Gamma} Vomma:{Vomma}";
        }
    }
}
