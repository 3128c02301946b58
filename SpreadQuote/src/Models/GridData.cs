/*
 * Storage for one quote grid row. Every value is a display string except ChangeColorType, an
 * integer code that ForegroundColorConverter turns into a brush.
 */
using SpreadQuote.ViewModels;

namespace SpreadQuote.Models
{
    public class GridData
    {
        public string Symbol { get; set; }

        public string SpreadSymbol { get; set; }

        public string BidVolume { get; set; }

        public string Bid { get; set; }

        public string Ask { get; set; }

        public string AskSort { get; set; }

        public string AskVolume { get; set; }

        public string Change { get; set; }

        public string ChangePercent { get; set; }

        public int ChangeColorType { get; set; }
    }
}
