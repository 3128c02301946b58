/*
 * Holds one symbol's quote; prices stay strings, and only Volume is a double.
 */
namespace OptionSkew.Models
{
    public class QuoteInfo
    {
        public string Symbol { get; set; }
        public string TradingPrice { get; set; }
        public string Ask { get; set; }
        public string Bid { get; set; }
        public double Volume { get; set; }
    }
}
