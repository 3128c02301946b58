namespace TCoreAPI
{
    /// <summary>A symbol with its quote and order fields, handed between apps by message (for example "I4_AddSymbol").</summary>
    public class DataObject
    {
        public string Symbol { get; set; }
        public string SecurityName { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Side { get; set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string CallPut { get; set; }
        public string StrikePrice { get; set; }
        public long TradingPrice { get; set; } = long.MinValue;
        public long ReferencePrice { get; set; } = long.MinValue;
    }
}
