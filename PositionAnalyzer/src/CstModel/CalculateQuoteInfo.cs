namespace PositionAnalyzer.CstModel
{
    /// <summary>The latest quote of a symbol that sim prices are taken from; QuoteReady once the first quote came.</summary>
    public class CalculateQuoteInfo
    {
        public decimal TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
        public decimal Mid { get; set; }
        public decimal TheoVal { get; set; }
        public string ImpVol { get; set; }
        public bool QuoteReady { get; set; }
    }
}
