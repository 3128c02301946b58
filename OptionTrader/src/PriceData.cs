/*
 * PriceData is a bindable row model for an option price ladder, and EndDateData is a bindable
 * holder for one end-date string. PriceData stores a strike price, its foreground and background
 * brushes, buy and sell call and put check and enable flags, four visibility flags, a button
 * height and two end-date strings. Every property setter except dataobj and the empty ones
 * compares before assigning and raises PropertyChanged only when the value really changes. The
 * constructor picks the enable flags once from TQuote.self and Common.scenarioType. PriceString
 * builds its display text from Common.strike_strikePrice_map and the Common.SetPRIADJ suffixes.
 */
using Order;
using System;
using System.ComponentModel;
using System.Windows.Media;
using I4Framework;
using Newtonsoft.Json;
using System.Windows;

namespace OptionTrader
{
    public class PriceData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name. When no handler is attached, the
        /// event is null and nothing happens.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        decimal _Price;
        SolidColorBrush _PriceFG;
        SolidColorBrush _PriceBG;
        bool _CheckBuyCall;
        bool _CheckBuyPut;
        bool _CheckSellCall;
        bool _CheckSellPut;
        bool _EnableBuyCall;
        bool _EnableBuyPut;
        bool _EnableSellCall;
        bool _EnableSellPut;
        Visibility _LowVisibility1 = Visibility.Collapsed;
        Visibility _LowVisibility2 = Visibility.Collapsed;
        Visibility _HighVisibility1 = Visibility.Collapsed;
        Visibility _HighVisibility2 = Visibility.Collapsed;
        double _TechButtonHeight;
        string _EndDate;
        string _EndDateString;
        /// <summary>
        /// Number of decimals that PriceString uses when formatting. A value of -1 makes
        /// PriceString return a mapped strike text unchanged.
        /// </summary>
        int digit_len;
        /// <summary>
        /// Starts out as a reference to this instance, set in the constructor.
        /// </summary>
        object _dataobj;

        /// <summary>
        /// The brushes are looked up by resource key. Because of the as cast, a brush is null if
        /// the resource is not a SolidColorBrush. The check flags start false and the visibility
        /// flags start Collapsed.
        /// </summary>
        public PriceData(decimal price, double techbuttonheight, int digitLen)
        {
            _dataobj = this;

            digit_len = digitLen;

            _Price = price;
            _PriceFG = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
            _PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background") as SolidColorBrush;

            // The order of these tests matters. noDisableCheckBox being true enables all four
            // actions even when scenarioType is 1, and scenarioType 1 disables them only when that
            // override is off.
            if (TQuote.self != null && TQuote.self.noDisableCheckBox == true)
            {
                _EnableBuyCall = true;
                _EnableBuyPut = true;
                _EnableSellCall = true;
                _EnableSellPut = true;
            }
            else if (Common.scenarioType == 1)
            {
                _EnableBuyCall = false;
                _EnableBuyPut = false;
                _EnableSellCall = false;
                _EnableSellPut = false;
            }
            else
            {
                _EnableBuyCall = true;
                _EnableBuyPut = true;
                _EnableSellCall = true;
                _EnableSellPut = true;
            }
            _TechButtonHeight = techbuttonheight;
        }
        /// <summary>
        /// Always reads as an empty string, and assignments are discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }
        public decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price != value)
                {
                    _Price = value;
                    Notify("Price");
                }
            }
        }


        /// <summary>
        /// The text depends on Price, digit_len and the shared Common tables. Setting Price
        /// notifies only "Price", so this class never raises a change for "PriceString" itself.
        /// </summary>
        public string PriceString
        {
            get
            {

                // If Price is not in the map, the number itself is formatted. For example, Price
                // 100 with digit_len 2 gives "100.00".
                if(Common.strike_strikePrice_map.ContainsKey(Price))
                {
                    string digit = "";

                    string value = Common.strike_strikePrice_map[Price];


                    if (digit_len == -1)
                        return value;

                    // Records which SetPRIADJ suffix the mapped text ends with. If several entries
                    // match, digit ends up as the last one in the set's order.
                    foreach(string item in Common.SetPRIADJ)
                    {
                        if(value.EndsWith(item))
                        {
                            digit = item;
                        }
                    }

                    decimal val = 0;

                    // If the mapped text is not a plain number, the first suffix it ends with is
                    // removed and the rest is parsed. For example, with "A" in SetPRIADJ, "12.5A"
                    // parses to 12.5. If nothing parses, val stays 0.
                    if(!decimal.TryParse(value,out val))
                    {
                        foreach (string item in Common.SetPRIADJ)
                        {
                            if (value.EndsWith(item))
                            {
                                decimal.TryParse(value.Replace(item, ""), out val);
                                break;
                            }
                        }
                    }
                    // The format string is built at run time, so digit_len 2 gives "{0:F2}". The
                    // suffix is added back after rounding, so 12.5 with suffix "A" becomes
                    // "12.50A". Number formatting follows the current culture.
                    value  = string.Format("{0:F" + digit_len + "}", val) + digit;

                    return value;
                }
                else
                    return string.Format("{0:F" + digit_len + "}", Price);
            }
            // The setter does nothing, so the property acts as read-only for bindings.
            set
            {

            }
        }

        public SolidColorBrush PriceFG
        {
            get
            {
                return _PriceFG;
            }
            set
            {
                if (_PriceFG != value)
                {
                    _PriceFG = value;
                    Notify("PriceFG");
                }
            }
        }
        public SolidColorBrush PriceBG
        {
            get
            {
                return _PriceBG;
            }
            set
            {
                if (_PriceBG != value)
                {
                    _PriceBG = value;
                    Notify("PriceBG");
                }
            }
        }

        /// <summary>
        /// Check flags follow the shared pattern: compare, store, then notify under the property's
        /// own name.
        /// </summary>
        public bool CheckBuyCall
        {
            get
            {
                return _CheckBuyCall;
            }
            set
            {
                if (_CheckBuyCall != value)
                {
                    _CheckBuyCall = value;
                    Notify("CheckBuyCall");
                }
            }
        }

        public bool CheckBuyPut
        {
            get
            {
                return _CheckBuyPut;
            }
            set
            {
                if (_CheckBuyPut != value)
                {
                    _CheckBuyPut = value;
                    Notify("CheckBuyPut");
                }
            }
        }

        public bool CheckSellCall
        {
            get
            {
                return _CheckSellCall;
            }
            set
            {
                if (_CheckSellCall != value)
                {
                    _CheckSellCall = value;
                    Notify("CheckSellCall");
                }
            }
        }

        public bool CheckSellPut
        {
            get
            {
                return _CheckSellPut;
            }
            set
            {
                if (_CheckSellPut != value)
                {
                    _CheckSellPut = value;
                    Notify("CheckSellPut");
                }
            }
        }

        /// <summary>
        /// Enable flags are set in the constructor from the scenario rules and can be changed later
        /// through these setters, which notify on change.
        /// </summary>
        public bool EnableBuyCall
        {
            get
            {
                return _EnableBuyCall;
            }
            set
            {
                if (_EnableBuyCall != value)
                {
                    _EnableBuyCall = value;
                    Notify("EnableBuyCall");
                }
            }
        }

        public bool EnableBuyPut
        {
            get
            {
                return _EnableBuyPut;
            }
            set
            {
                if (_EnableBuyPut != value)
                {
                    _EnableBuyPut = value;
                    Notify("EnableBuyPut");
                }
            }
        }

        public bool EnableSellCall
        {
            get
            {
                return _EnableSellCall;
            }
            set
            {
                if (_EnableSellCall != value)
                {
                    _EnableSellCall = value;
                    Notify("EnableSellCall");
                }
            }
        }

        public bool EnableSellPut
        {
            get
            {
                return _EnableSellPut;
            }
            set
            {
                if (_EnableSellPut != value)
                {
                    _EnableSellPut = value;
                    Notify("EnableSellPut");
                }
            }
        }

        /// <summary>
        /// Reads one less than the stored height. For example, a constructor value of 25 reads as
        /// 24. The setter compares against the stored value, so writing 24 back stores 24 and then
        /// reads as 23.
        /// </summary>
        public double TechButtonHeight
        {
            get
            {
                return _TechButtonHeight - 1;
            }
            set
            {
                if (_TechButtonHeight != value)
                {
                    _TechButtonHeight = value;
                    Notify("TechButtonHeight");
                }
            }
        }
        /// <summary>
        /// EndDate and EndDateString are separate strings, and neither setter alters the other.
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    Notify("EndDate");
                }
            }
        }
        public string EndDateString
        {
            get
            {
                return _EndDateString;
            }
            set
            {
                if (_EndDateString != value)
                {
                    _EndDateString = value;
                    Notify("EndDateString");
                }
            }
        }

        /// <summary>
        /// The four visibility flags start Collapsed and change only through their setters.
        /// </summary>
        public Visibility LowVisibility1
        {
            get
            {
                return _LowVisibility1;
            }
            set
            {
                if (_LowVisibility1 != value)
                {
                    _LowVisibility1 = value;
                    Notify("LowVisibility1");
                }
            }
        }
        public Visibility LowVisibility2
        {
            get
            {
                return _LowVisibility2;
            }
            set
            {
                if (_LowVisibility2 != value)
                {
                    _LowVisibility2 = value;
                    Notify("LowVisibility2");
                }
            }
        }
        public Visibility HighVisibility1
        {
            get
            {
                return _HighVisibility1;
            }
            set
            {
                if (_HighVisibility1 != value)
                {
                    _HighVisibility1 = value;
                    Notify("HighVisibility1");
                }
            }
        }
        public Visibility HighVisibility2
        {
            get
            {
                return _HighVisibility2;
            }
            set
            {
                if (_HighVisibility2 != value)
                {
                    _HighVisibility2 = value;
                    Notify("HighVisibility2");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, assigning dataobj raises no change notification.
        /// </summary>
        public object dataobj
        {
            get
            {
                return _dataobj;
            }

            set
            {
                _dataobj = value;
            }
        }
    }

	/// <summary>
	/// Holds one end-date string that starts as "0" and raises EndDateValue only when a different
	/// string is assigned.
	/// </summary>
	public class EndDateData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void Notify(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// The comparison uses string equality, so assigning an equal string raises no
		/// notification.
		/// </summary>
		private string _EndDateValue = "0";

		public string EndDateValue
		{
			get
			{
				return _EndDateValue;
			}
			set
			{
				if (_EndDateValue != value)
				{
					_EndDateValue = value;
					Notify("EndDateValue");
				}
			}
		}
	}
}
