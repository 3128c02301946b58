/*
 * Stores one symbol's Greek and volatility readings, all as strings except IV.
 */
namespace OptionSkew.Models
{
    public class GreeksInfo
    {
        public string Symbol { get; set; }
        public string Theta { get; set; }
        public string Delta { get; set; }
        public string CPIV { get; set; }
        public string MIV { get; set; }

        public string PreImpVol { get; set; }
        public string YCloseImpVol { get; set; }
        public string ATMCIV { get; set; }
        public string ATMPIV { get; set; }
        public string Volatility { get; set; }
        public string PreVolatility { get; set; }
        public string FIV { get; set; }
        public string YFIV { get; set; }

        public string CIV10 { get; set; }
        public string PIV10 { get; set; }

        public string CIV25 { get; set; }
        public string PIV25 { get; set; }
        public string TDTime { get; set; }

        /// <summary>
        /// IV is the only numeric field and the only one usable without parsing; it is 0 until set,
        /// while the strings are null.
        /// </summary>
        public double IV { get; set; }
    }
}
