/*
 * A bindable row model for an option-chain grid: each instance carries one strike price plus that
 * row's display state, including implied-volatility text, colours, buy/sell check and enable
 * flags, expiry labels, marker visibilities and call/put curb countdowns. Every stored setter
 * returns early when the new value equals the old one and otherwise raises PropertyChanged, so WPF
 * bindings refresh only on real changes. Several setters also raise notifications for read-only
 * derived properties, such as MonthString, EndDateOrMonth and the countdown strings, whose setters
 * are empty. PriceString formats the price by combining the owning view model's strike map and
 * suffix list with the row's digit length.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;


using OptionChains.ViewModels;

namespace OptionChains
{
    public class PriceData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers the null check makes this
        /// a no-op, so setters can call it freely.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Owning view model; PriceString reads its strike map and suffix list on every get, so it
        /// must be non-null whenever that property is read.
        /// </summary>
        private TQuoteViewModel viewModel;

        /// <summary>
        /// Starts all four Enable flags as false. Brushes come from resources via "as", so a
        /// missing resource or one that is not a SolidColorBrush leaves the colour null. The price
        /// is assigned to the field directly, so construction raises no notifications.
        /// </summary>
        public PriceData(decimal price, double techbuttonheight, int digitLen, TQuoteViewModel _viewModel)
        {
            // dataobj starts out pointing at the row itself.
            this._dataobj = this;

            this.viewModel = _viewModel;

            this.digit_len = digitLen;

            this._Price = price;
            this._PriceFG = I4Framework.Func.GetResource("OptionTrader.Foreground", null) as SolidColorBrush;
            this._PriceBG = I4Framework.Func.GetResource("OptionTrader.DataGrid.Price.Background", null) as SolidColorBrush;

            this._EnableBuyCall = false;
            this._EnableBuyPut = false;
            this._EnableSellCall = false;
            this._EnableSellPut = false;
        }


        #region

        private string _IV;
        public string IV
        {
            get { return this._IV; }
            set
            {
                if (this._IV == value) return;
                this._IV = value;
                Notify("IV");
            }
        }

        private string _IVChange;
        public string IVChange
        {
            get { return this._IVChange; }
            set
            {
                if (this._IVChange == value) return;
                this._IVChange = value;
                Notify("IVChange");
            }
        }

        private int _ColorIVChange;
        public int ColorIVChange
        {
            get { return this._ColorIVChange; }
            set
            {
                // Same early-return pattern as every stored setter here: equal values raise no
                // notification.
                if (this._ColorIVChange.Equals(value) == true) return;
                this._ColorIVChange = value;
                Notify("ColorIVChange");
            }
        }

        private long _TradingPriceDiff;
        public long TradingPriceDiff
        {
            get { return this._TradingPriceDiff; }
            set
            {
                if (this._TradingPriceDiff.Equals(value) == true) return;
                this._TradingPriceDiff = value;
                Notify("TradingPriceDiff");
            }
        }

        private decimal _Price;
        public decimal Price
        {
            get { return this._Price; }
            set
            {
                // decimal equality ignores scale, so 1.0m and 1.00m count as equal and the stored
                // scale stays unchanged, which affects Price.ToString() in PriceString.
                if (this._Price.Equals(value) == true) return;
                this._Price = value;
                Notify("Price");
            }
        }

        /// <summary>
        /// Computed on each read and not stored; its setter is empty and nothing in this class
        /// raises a notification for it.
        /// </summary>
        public string PriceString
        {
            get
            {
                // The key is Month and Price.ToString() joined by a comma. Decimal ToString keeps
                // scale and follows the current culture, so 17500.0m produces "17500.0" and will
                // not match a key built from "17500".
                if (viewModel.strike_strikePrice_map.ContainsKey($"{this.Month},{this.Price.ToString()}"))
                {
                    string pricestr;
                    pricestr = viewModel.strike_strikePrice_map[this.Month + "," + this.Price.ToString()];

                    // A digit_len of -1 returns the mapped text unchanged.
                    if (digit_len == -1)
                    {
                        return pricestr;
                    }
                    else
                    {
                        // Finds the suffix to re-append. There is no break, so when several
                        // entries match, the last one in list order wins.
                        string sfx = "";
                        foreach (var adj in viewModel.list_SetPRIADJ)
                        {
                            if (pricestr.EndsWith(adj))
                            {
                                sfx = adj;
                            }
                        }

                        decimal p = 0;

                        // Text that parses directly is used as is. Otherwise the first matching
                        // suffix is stripped and the rest parsed; if nothing matches or parsing
                        // still fails, p stays 0.
                        if (!decimal.TryParse(pricestr, out p))
                        {

                            foreach (var adj in viewModel.list_SetPRIADJ)
                            {
                                if (pricestr.EndsWith(adj))
                                {
                                    decimal.TryParse(pricestr.Replace(adj, ""), out p);
                                    break;
                                }
                            }
                        }

                        // Worked example: digit_len 2, mapped text "105.5X" with "X" in the suffix
                        // list: parsing fails, stripping "X" gives 105.5, and the result is
                        // "105.50X". Unparsable text with no matching suffix yields "0.00".
                        pricestr = string.Format("{0:F" + digit_len.ToString() + "}", p) + sfx;
                        return pricestr;
                    }

                }
                else
                {
                    // Without a map entry, falls back to the raw price: 17500m with digit_len 0
                    // gives "17500", and with -1 gives Price.ToString().
                    return digit_len == -1 ? this.Price.ToString() : string.Format("{0:F" + digit_len.ToString() + "}", this.Price);
                }
            }
            set { }
        }

        private SolidColorBrush _PriceFG;
        public SolidColorBrush PriceFG
        {
            get { return this._PriceFG; }
            set
            {
                // Brushes compare by reference here, so assigning a different brush instance with
                // the same colour still raises a notification.
                if (this._PriceFG == value) return;
                this._PriceFG = value;
                Notify("PriceFG");
            }
        }

        private SolidColorBrush _PriceBG;
        public SolidColorBrush PriceBG
        {
            get { return this._PriceBG; }
            set
            {
                if (this._PriceBG == value) return;
                this._PriceBG = value;
                Notify("PriceBG");
            }
        }

        private bool _CheckBuyCall;
        public bool CheckBuyCall
        {
            get { return this._CheckBuyCall; }
            set
            {
                if (this._CheckBuyCall.Equals(value) == true) return;
                this._CheckBuyCall = value;
                Notify("CheckBuyCall");

            }
        }

        private bool _CheckBuyPut;
        public bool CheckBuyPut
        {
            get { return this._CheckBuyPut; }
            set
            {
                if (this._CheckBuyPut.Equals(value) == true) return;
                this._CheckBuyPut = value;
                Notify("CheckBuyPut");
            }
        }

        private bool _CheckSellCall;
        public bool CheckSellCall
        {
            get { return this._CheckSellCall; }
            set
            {
                if (this._CheckSellCall.Equals(value) == true) return;
                this._CheckSellCall = value;
                Notify("CheckSellCall");
            }
        }

        private bool _CheckSellPut;
        public bool CheckSellPut
        {
            get { return this._CheckSellPut; }
            set
            {
                if (this._CheckSellPut.Equals(value) == true) return;
                this._CheckSellPut = value;
                Notify("CheckSellPut");
            }
        }

        private bool _EnableBuyCall;
        public bool EnableBuyCall
        {
            get { return this._EnableBuyCall; }
            set
            {
                if (this._EnableBuyCall.Equals(value) == true) return;
                this._EnableBuyCall = value;
                Notify("EnableBuyCall");
            }
        }

        private bool _EnableBuyPut;
        public bool EnableBuyPut
        {
            get { return this._EnableBuyPut; }
            set
            {
                if (this._EnableBuyPut.Equals(value) == true) return;
                this._EnableBuyPut = value;
                Notify("EnableBuyPut");
            }
        }

        private bool _EnableSellCall;
        public bool EnableSellCall
        {
            get { return this._EnableSellCall; }
            set
            {
                if (this._EnableSellCall.Equals(value) == true) return;
                this._EnableSellCall = value;
                Notify("EnableSellCall");
            }
        }

        private bool _EnableSellPut;
        public bool EnableSellPut
        {
            get { return this._EnableSellPut; }
            set
            {
                if (this._EnableSellPut.Equals(value) == true) return;
                this._EnableSellPut = value;
                Notify("EnableSellPut");
            }
        }

        private string _EndDate;
        public string EndDate
        {
            get { return this._EndDate; }
            set
            {
                // Besides its own change, raises EndDateOrMonth, which returns this same field.
                if (this._EndDate == value) return;
                this._EndDate = value;
                Notify("EndDate");
                Notify("EndDateOrMonth");
            }
        }

        private string _EndDateString;
        public string EndDateString
        {
            get { return this._EndDateString; }
            set
            {
                if (this._EndDateString == value) return;
                this._EndDateString = value;
                Notify("EndDateString");
            }
        }

        /// <summary>
        /// Always returns the stored end date; its notifications come from the EndDate and Month
        /// setters.
        /// </summary>
        public string EndDateOrMonth
        {
            get { return this._EndDate; }
            set { }
        }

        /// <summary>
        /// The four Low/High visibility flags start Collapsed, while RowVisibility starts Visible.
        /// </summary>
        private Visibility _LowVisibility1 = Visibility.Collapsed;
        public Visibility LowVisibility1
        {
            get { return this._LowVisibility1; }
            set
            {
                if (this._LowVisibility1.Equals(value) == true) return;
                this._LowVisibility1 = value;
                Notify("LowVisibility1");
            }
        }

        private Visibility _LowVisibility2 = Visibility.Collapsed;
        public Visibility LowVisibility2
        {
            get { return this._LowVisibility2; }
            set
            {
                if (this._LowVisibility2.Equals(value) == true) return;
                this._LowVisibility2 = value;
                Notify("LowVisibility2");
            }
        }

        private Visibility _HighVisibility1 = Visibility.Collapsed;
        public Visibility HighVisibility1
        {
            get { return this._HighVisibility1; }
            set
            {
                if (this._HighVisibility1.Equals(value) == true) return;
                this._HighVisibility1 = value;
                Notify("HighVisibility1");
            }
        }

        private Visibility _HighVisibility2 = Visibility.Collapsed;
        public Visibility HighVisibility2
        {
            get { return this._HighVisibility2; }
            set
            {
                if (this._HighVisibility2.Equals(value) == true) return;
                this._HighVisibility2 = value;
                Notify("HighVisibility2");
            }
        }

        private Visibility _RowVisibility = Visibility.Visible;
        public Visibility RowVisibility
        {
            get { return this._RowVisibility; }
            set
            {
                if (this._RowVisibility.Equals(value) == true) return;
                this._RowVisibility = value;
                Notify("RowVisibility");
            }
        }

        private SolidColorBrush _RowBGColor = Brushes.Transparent;
        public SolidColorBrush RowBGColor
        {
            get { return this._RowBGColor; }
            set
            {
                if (this._RowBGColor == value) return;
                this._RowBGColor = value;
                Notify("RowBGColor");
            }
        }

        private string _Month;
        public string Month
        {
            get { return this._Month; }
            set
            {
                // string == is an ordinal value comparison, so only real text changes raise the
                // three notifications below.
                if (this._Month == value) return;
                this._Month = value;
                Notify("Month");
                Notify("MonthString");
                Notify("EndDateOrMonth");
            }
        }

        /// <summary>
        /// Drops a leading "20", so "202406" becomes "2406" and "2406" stays the same. Reading it
        /// before Month is set throws, because StartsWith is called on a null field.
        /// </summary>
        public string MonthString
        {
            get
            {
                return this._Month.StartsWith("20") ? this._Month.Substring(2) : this._Month;
            }
            set { }
        }

        private bool _IsTitle = false;
        public bool IsTitle
        {
            get { return this._IsTitle; }
            set
            {
                if (this._IsTitle.Equals(value) == true) return;
                this._IsTitle = value;
                Notify("IsTitle");
            }
        }

        /// <summary>
        /// Always returns an empty string and discards assigned values.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        private SolidColorBrush _TitleColor = Brushes.Transparent;
        public SolidColorBrush TitleColor
        {
            get { return this._TitleColor; }
            set
            {
                if (this._TitleColor == value) return;
                this._TitleColor = value;
                Notify("TitleColor");
            }
        }

        private Visibility _VisibilityTitle = Visibility.Collapsed;
        public Visibility VisibilityTitle
        {
            get { return this._VisibilityTitle; }
            set
            {
                if (this._VisibilityTitle.Equals(value) == true) return;
                this._VisibilityTitle = value;
                Notify("VisibilityTitle");
            }
        }
        /// <summary>
        /// Evaluated from IsTitle on each read: title rows hide their data cells and all other rows
        /// show them.
        /// </summary>
        public Visibility VisibilityDataRow
        {
            get { return this.IsTitle ? Visibility.Collapsed : Visibility.Visible; }
            set { }
        }

        private int _TradingCurbCountDownCall = 0;//熔斷秒數
        public int TradingCurbCountDownCall
        {
            get { return this._TradingCurbCountDownCall; }
            set
            {
                if (this._TradingCurbCountDownCall == value) return;
                this._TradingCurbCountDownCall = value;
                Notify("TradingCurbCountDownCall");
                Notify("TradingCurbCountDownCallString");
            }
        }

        private int _TradingCurbCountDownPut = 0;//熔斷秒數
        public int TradingCurbCountDownPut
        {
            get { return this._TradingCurbCountDownPut; }
            set
            {
                if (this._TradingCurbCountDownPut == value) return;
                this._TradingCurbCountDownPut = value;
                Notify("TradingCurbCountDownPut");
                Notify("TradingCurbCountDownPutString");
            }
        }

        /// <summary>
        /// A positive count produces the curb label with the seconds in it, for example 5 gives
        /// "熔斷5秒". Zero or a negative count gives an empty string. The TradingCurbCountDownCall
        /// setter refreshes it.
        /// </summary>
        public string TradingCurbCountDownCallString
        {
            get
            {
                if (this.TradingCurbCountDownCall > 0)
                {
                    return "熔斷" + this.TradingCurbCountDownCall.ToString() + "秒";
                }
                else { return ""; }
            }
            set { }
        }

        /// <summary>
        /// Put-side twin of the call countdown string, refreshed by the TradingCurbCountDownPut
        /// setter.
        /// </summary>
        public string TradingCurbCountDownPutString
        {
            get
            {
                if (this.TradingCurbCountDownPut > 0)
                {
                    return "熔斷" + this.TradingCurbCountDownPut.ToString() + "秒";
                }
                else { return ""; }
            }
            set { }
        }

        #endregion

        /// <summary>
        /// Set once in the constructor; -1 skips fixed-point formatting in PriceString, and any
        /// other value becomes the F-format precision.
        /// </summary>
        private int digit_len;//小數點後的位數

        private object _dataobj;
        /// <summary>
        /// Plain get/set with no change notification, unlike the other properties.
        /// </summary>
        public object dataobj { get { return this._dataobj; } set { this._dataobj = value; } }

    }
}
