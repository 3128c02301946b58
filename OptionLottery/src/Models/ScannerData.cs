/*
 * Holds one scanner result row, with the option's price, theoretical price, underlying values and
 * dates, all kept as display text.
 */
using System.Windows.Media;


namespace OptionLottery.Models
{
    public class ScannerData
    {


        public string Symbol;
        public string UnderlyingSymbol = "-";


        public string Date = "-";
        public string Time = "-";


        public string OpenPrice = "-";
        public string TheoryPrice = "-";
        public string UnderlyingPrice = "-";
        public string UnderlyingChange = "-";
        public string Volatility = "-";
        public string RF = "-";
        public string DY = "-";
        public string EndDate = "-";
        public string PriceUpOrDn = "-";
        public string OpenPriceOK = "-";


        /// <summary>
        /// Stamp and the strategy identifiers start as null, SegType starts at 0, and every price
        /// field starts at "-".
        /// </summary>
        public string Stamp;


        public int SegType;


        public string StrategyType;


        public string StrategyID;
        public string StrategySN;
        public string MsgType;


        public string ShowStrategyID;


        /// <summary>
        /// Every row starts white until something assigns another brush.
        /// </summary>
        public Brush ScannerForeground = Brushes.White;


    }
}
