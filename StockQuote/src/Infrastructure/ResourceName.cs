namespace StockQuote.Infrastructure
{
    /// <summary>
    /// Resource keys of the grid's column headers. The view compares a clicked column's header
    /// with the text of these keys to choose the price an order box opens with.
    /// </summary>
    public static class ResourceName
    {
        public const string BidQtyColumnTag = "StockQuote.BidQty";
        public const string AskQtyColumnTag = "StockQuote.AskQty";
        public const string BidColumnTag = "StockQuote.Bid";
        public const string AskColumnTag = "StockQuote.Ask";
        public const string PositionColumnTag = "StockQuote.Position";
        public const string LastPriceColumnTag = "StockQuote.LastPrice";
        public const string WorkBuysColumnTag = "StockQuote.WorkBuys";
        public const string WorkSellsColumnTag = "StockQuote.WorkSells";
    }
}
