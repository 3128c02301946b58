namespace PositionAnalyzer.Model
{
    /// <summary>
    /// One leg for the break-even search: the position and the traded quantity and side (1 buy, 2 sell) at an
    /// average price, and for options the strike, call/put and IV (a fraction); TM and TDTime (years to expiry in
    /// calendar and trading days) are filled by ZeroPnlPointCalculator.
    /// </summary>
    public class ZeroPnlCalData
    {
        public string Symbol { get; set; }
        public decimal Position { get; set; }
        public decimal Quantity { get; set; }
        public int Side { get; set; }
        public decimal AvgPrice { get; set; }
        public string CallPut { get; set; }
        public decimal StrikePrice { get; set; }
        public decimal IV { get; set; }
        public decimal TM { get; set; }
        public decimal TDTime { get; set; }
    }
}
