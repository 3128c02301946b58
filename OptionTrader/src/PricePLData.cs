/*
 * Represents one row of the price/profit-loss view: an underlying price point with its
 * profit/loss, futures and option deltas, Greeks and a volatility shock. Raw decimals are stored,
 * while the string and brush properties format them for display using shared settings in Common
 * (underlying price decimals, delta decimals, underlying price color state). The PL, delta and
 * Greek setters notify only their String variant, so bindings that need updates should target
 * those. Rows with a nonzero VolShock show blank price and percent text, and setting PL also
 * updates PLColor.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using System.ComponentModel;

using I4Framework;

namespace OptionTrader
{
    public class PricePLData : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Public field backing IsRealTime; writing it directly bypasses the notification.
        /// </summary>
        public bool _IsRealTime;

        private decimal     _Price;         // 가격
        private decimal     _Percent;       // 기초자산 증감율
        private decimal     _PL;            // 손익
        private decimal     _DeltaFuture;   // 선물 Delta (Call+Put)
        private decimal     _Delta;         // 옵션 Delta (Call-Put)
        private decimal     _Gamma;         // Gamma
        private decimal     _Theta;         // Theta
        private decimal     _Vega;          // Vega
        private decimal     _VolShock;      // Vol Shock
        private int         _PLColor;       // 손익색상

        /// <summary>
        /// Multiplier applied to the stored price when Price is read; PriceOri returns the unscaled
        /// value.
        /// </summary>
        private decimal _PriceFactor;
        private string _DeltaToolTip;
        private string _GammaToolTip;
        private string _ThetaToolTip;
        private string _VegaToolTip;

        /// <summary>
        /// Stores the raw price, its scale factor and percent change. PL, the Greeks and VolShock
        /// start at zero, and PLColor starts at 0, the code used for zero PL.
        /// </summary>
        public PricePLData(decimal price, decimal pricefactor, decimal percent, bool isrealtime)
        {
            _Price = price;
            _Percent = percent;
            _VolShock = 0;
            _IsRealTime = isrealtime;
            _PLColor = 0;

            _PriceFactor = pricefactor;

            // Each tooltip text comes from a resource string whose [currency] token is replaced by
            // the current culture's currency symbol.
            _DeltaToolTip = Func.GetResource("OptionTrader.k18061", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _GammaToolTip = Func.GetResource("OptionTrader.k18071", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _ThetaToolTip = Func.GetResource("OptionTrader.k18081", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _VegaToolTip = Func.GetResource("OptionTrader.k18091", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        }

        public bool IsRealTime
        {
            get { return this._IsRealTime; }
            set
            {
                if (this._IsRealTime == value) return;

                this._IsRealTime = value;
                Notify("IsRealTime");
            }
        }

        public string RowTitle
        {
            // Always empty; the setter discards any value.
            get { return ""; }
            set
            {
            }
        }

        public decimal Price
        {
            // Scales the stored price by PriceFactor and rounds to Common.tick_size_len_underlying
            // decimals, with midpoints going away from zero. For example, 250.125 with factor 1
            // and 2 decimals reads 250.13. The setter stores the value as given, unscaled, so a
            // value written here reads back scaled.
            get { return Math.Round(_Price * PriceFactor, Common.tick_size_len_underlying, MidpointRounding.AwayFromZero); }
            set
            {
                if (_Price == value) return;

                _Price = value;
                Notify("Price");
                Notify("PriceOri");
                Notify("PriceString");
            }
        }
        /// <summary>
        /// Reads and writes the stored price without PriceFactor or rounding.
        /// </summary>
        public decimal PriceOri
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;

                _Price = value;
                Notify("Price");
                Notify("PriceString");
            }
        }
        
        public decimal Percent
        {
            get { return _Percent; }
            set
            {
                if (_Percent == value) return;

                _Percent = value;
                // Only the two text properties are notified, since both embed the percent.
                Notify("PercentString");
                Notify("PriceString");
            }
        }

        public string PercentString
        {
            // Blank when VolShock is nonzero or Percent is zero. Otherwise the text is signed,
            // e.g. 2.5 gives "+2.5%" and -1 gives "-1%".
            get { return VolShock != 0 ? "" : ((Percent == 0) ? "" : (Percent > 0 ? "+" : "") + Percent.ToString() + "%"); }
            set
            {
            }
        }

        public string PriceString
        {
            get
            {
                // Blank for shock rows or a zero scaled price. Otherwise it shows the scaled price
                // followed by the percent text in parentheses when Percent is nonzero, e.g. 250.13
                // and 2.5 give "250.13(+2.5%)".
                return VolShock != 0 ? "" : ((Price == 0) ? "" : Price.ToString() + (Percent != 0 ?"(" + PercentString + ")" : "" ));
            }
            set
            {
            }
        }

        public string PriceString2
        {
            get
            {
                // Same rules as PriceString, but without the percent suffix.
                return VolShock != 0 ? "" : ((Price == 0) ? "" : Price.ToString());
            }
            set
            {
            }
        }

        public decimal PL
        {
            get { return _PL; }
            set
            {
                if (_PL == value) return;

                _PL = value;
                Notify("PLString");

                // The sign of PL picks the color code: 0 for zero, 1 for positive, 2 for negative.
                // It is assigned through PLColor so that property's notification fires.
                PLColor = (_PL == 0) ? 0 : ((_PL > 0) ? 1 : 2);
            }
        }
        public string PLString
        {
            // The "N" format uses culture grouping and two decimals by default, e.g. 1234.5 gives
            // "1,234.50" under en-US.
            get { return PL.ToString("N"); }
            set
            {
            }
        }

        public decimal DeltaFuture
        {
            get { return _DeltaFuture; }
            set
            {
                if (_DeltaFuture == value) return;

                _DeltaFuture = value;
                Notify("DeltaFutureString");
            }
        }
        public string DeltaFutureString
        {
            // Rounds to 4 places as a double, then formats with Common.frac_Delta fixed decimals.
            // For example, 0.56789 with frac_Delta 2 becomes 0.5679 and then "0.57". A frac_Delta
            // above 4 only adds trailing zeros.
            get { return string.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round((double)DeltaFuture, 4, MidpointRounding.AwayFromZero)); }
            set
            {
            }
        }

        public decimal Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value) return;

                _Delta = value;
                Notify("DeltaString");
            }
        }
        public string DeltaString
        {
            // Delta, Gamma, Theta and Vega text all round to 2 places as a double and then apply
            // "N", e.g. 1234.567 becomes "1,234.57" under en-US.
            get { return Math.Round((double)Delta, 2, MidpointRounding.AwayFromZero).ToString("N"); }
            set
            {
            }
        }
        
        public decimal Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value) return;

                _Gamma = value;
                Notify("GammaString");
            }
        }
        public string GammaString
        {
            get { return Math.Round((double)Gamma, 2, MidpointRounding.AwayFromZero).ToString("N"); }
            set
            {
            }
        }
        
        public decimal Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value) return;

                _Theta = value;
                Notify("ThetaString");
            }
        }
        public string ThetaString
        {
            get { return Math.Round((double)Theta, 2, MidpointRounding.AwayFromZero).ToString("N"); }
            set
            {
            }
        }
        
        public decimal Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value) return;

                _Vega = value;
                Notify("VegaString");
            }
        }
        public string VegaString
        {
            get { return Math.Round((double)Vega, 2, MidpointRounding.AwayFromZero).ToString("N"); }
            set
            {
            }
        }
        
        public decimal VolShock
        {
            get { return _VolShock; }
            set
            {
                if (_VolShock == value) return;

                _VolShock = value;
                Notify("VolShock");
                Notify("VolShockString");
            }
        }
        public string VolShockString
        {
            // Zero shows "-". Otherwise it shows a signed percent, e.g. 5 gives "+5%" and -3 gives
            // "-3%".
            get { return VolShock == 0 ? "-" : ((VolShock > 0 ? "+" : "") + VolShock.ToString() + "%"); }
            set
            {
            }
        }

        public int PLColor
        {
            get { return _PLColor; }
            set
            {
                if (_PLColor == value) return;

                _PLColor = value;
                Notify("PLColor");
            }
        }

        public decimal PriceFactor
        {
            get { return this._PriceFactor; }
            set
            {
                if (this._PriceFactor == value) return;

                this._PriceFactor = value;
                Notify("PriceFactor");
                // Price is notified too because its getter multiplies by this factor.
                Notify("Price");
            }
        }

        public SolidColorBrush ColorPrice
        {
            get
            {
                // Realtime rows take their brush from the shared
                // Common.target.ColorTradingPrice_Underlying code: 0 par, 1 up, 2 down, 3 upper
                // limit, 4 lower limit, and any other value par. Other rows use the
                // OptionTrader.Foreground resource. The getter rereads that shared state on each
                // call.
                if (IsRealTime == true)
                {
                    SolidColorBrush brush = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    switch (Common.target.ColorTradingPrice_Underlying)
                    {
                        case 0:
                            brush = Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                            break;
                        case 1:
                            brush = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                            break;
                        case 2:
                            brush = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                            break;
                        case 3:
                            brush = Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush;
                            break;
                        case 4:
                            brush = Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush;
                            break;
                        default:
                            brush = Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                            break;
                    }
                    return brush;
                }
                else
                {
                    return Func.GetResource("OptionTrader.Foreground", null) as SolidColorBrush;
                }
               
            }
            set
            {
            }
        }

        /// <summary>
        /// Like the other tooltip properties, an assigned text replaces the resource text loaded in
        /// the constructor.
        /// </summary>
        public string DeltaToolTip
        {
            get { return _DeltaToolTip; }
            set
            {
                if (_DeltaToolTip == value) return;

                _DeltaToolTip = value;
                Notify("DeltaToolTip");
            }
        }

        public string GammaToolTip
        {
            get { return _GammaToolTip; }
            set
            {
                if (_GammaToolTip == value) return;

                _GammaToolTip = value;
                Notify("GammaToolTip");
            }
        }

        public string ThetaToolTip
        {
            get { return _ThetaToolTip; }
            set
            {
                if (_ThetaToolTip == value) return;

                _ThetaToolTip = value;
                Notify("ThetaToolTip");
            }
        }

        public string VegaToolTip
        {
            get { return _VegaToolTip; }
            set
            {
                if (_VegaToolTip == value) return;

                _VegaToolTip = value;
                Notify("VegaToolTip");
            }
        }

    }
}
