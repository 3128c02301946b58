/*
 * Holds a symbol's month, strike, type, exchange, variety and call-put fields, all as strings.
 */
namespace OptionSkew.Models
{
    class TCoreSymbolInfo
    {
        public string Month { get; set; }
        public string Strike { get; set; }
        public string Type { get; set; }
        public string Exchange { get; set; }
        public string Variety { get; set; }
        public string CallPut { get; set; }
    }
}
