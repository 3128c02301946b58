/*
 * Holds one trade row of the time-and-sales list and raises change notifications so bound views
 * update. The view model links rows both ways through PreviousNode and NextNode. It sets
 * PriceColor as a bid/ask code for PriceColorConverter, and PriceGroup as a 0/1 value that flips
 * whenever the price changes between neighbouring rows. Setting FilledDatetime also fills its
 * display string.
 */
using Prism.Mvvm;
using System;

namespace TimeAndSales.DataStruct
{
    public class TimeSalesData : BindableBase, IComparable<TimeSalesData>
    {
        //1: market bid, 2: market ask, 0: default
        public int PriceColor
        {
            get { return priceColor; }
            set
            {
                this.priceColor = value;
                this.RaisePropertyChanged();
            }
        }
        private int priceColor = 0;

        public TimeSalesData PreviousNode { get; set; } = null;
        public TimeSalesData NextNode { get; set; } = null;

        //0, 1
        public int PriceGroup { get; set; }

        /// <summary>
        /// These hold the raw numeric bid, ask and trade price, used only for colour and grouping
        /// comparisons; Price holds the display text. Unlike most setters here, these raise a
        /// notification even when the value is unchanged.
        /// </summary>
        public long OriginalBid { get { return originalBid; } set { originalBid = value; this.RaisePropertyChanged(); } }
        public long OriginalAsk { get { return originalAsk; } set { originalAsk = value; this.RaisePropertyChanged(); } }
        public long OriginalPrice { get { return originalPrice; } set { originalPrice = value; this.RaisePropertyChanged(); } }
        public bool IsOverTime { get => _isOverTime; set { if (_isOverTime == value) { return;} _isOverTime = value; this.RaisePropertyChanged(); } }

        private long originalBid = 0;
        private long originalAsk = 0;
        private long originalPrice = 0;


        private string _symbol;
        public string Symbol { get => _symbol; set { if (_symbol == value) { return; } _symbol = value; this.RaisePropertyChanged(); } }

        private DateTime _filledDatetime;
        public DateTime FilledDatetime { get => _filledDatetime; set {
                if (_filledDatetime == value) { return; }
                // FilledDatetime raises no notification of its own; the derived string does, e.g.
                // a time of 14:05:09.500 shows as 14:05:09.
                _filledDatetime = value;  this.FilledDatetimeString = value.ToString("HH:mm:ss");
            } }

        private string _filledDatetimeString;
        public string FilledDatetimeString { get => _filledDatetimeString; 
            set {
                if (_filledDatetimeString == value) { return; }
                _filledDatetimeString = value;
                this.RaisePropertyChanged();
            } 
        }

        private string _price;
        public string Price { get => _price; set { if (_price == value) { return; } _price = value; this.RaisePropertyChanged(); } }

        /// <summary>
        /// 超過此成交量數都會顯示警示色
        /// </summary>
        public static int QtyLimit { get; set;  } = 10;
        private int _qty;
        public int Qty { get => _qty; set { if (_qty == value) { return; } _qty = value; this.RaisePropertyChanged(); } }
        private bool _isOverTime;

        /// <summary>
        /// Orders rows newest first, because it compares other against this: a later FilledDatetime
        /// sorts before an earlier one. A null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(TimeSalesData other)
        {
            return other.FilledDatetime.CompareTo(this.FilledDatetime);
        }

        /// <summary>
        /// Always reads as an empty string and ignores writes.
        /// </summary>
        public string RowTitle {
            set { }
            get => "";
        }
    }
}
