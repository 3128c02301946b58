/*
 * Holds three account figures (excess equity, open-trade equity and risk) for a data-bound WPF
 * view, and raises PropertyChanged so bound text and colour refresh. Each decimal setter ignores
 * an unchanged value, stores the new one and notifies the matching formatted string property.
 * Open-trade equity also picks a brush by its sign. A long.MinValue value displays as "-". The
 * equity number format is set once at construction and can be switched later through ChangeDecima.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using I4Framework;

namespace OptionTrader
{
    public class EquityData : INotifyPropertyChanged
    {
        private decimal _ExcessEquity;
        private decimal _OpenTradeEquity;
        private decimal _Risk;
        private SolidColorBrush _OpentradeEquityColor;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// When true, the equity strings use "N0" (1234.56 shows as "1,235"); when false they use
        /// "N", which shows the culture's default decimal digits.
        /// </summary>
        private bool isint = true;
        public EquityData()
        {
            _ExcessEquity = 0;
            _OpenTradeEquity = 0;
            _Risk = 0;
            _OpentradeEquityColor = Brushes.White;
            // Only the value "1" selects whole-number display; any other value selects decimals.
            if (Func.GetAppCommonProperty("OrderManager_IsDecimal", "1").ToString() == "1")
            {
                isint = true;
            }
            else
            {
                isint = false;
            }
        }

        public decimal ExcessEquity
        {
            get { return _ExcessEquity; }
            set
            {
                if (_ExcessEquity == value)
                    return;
                _ExcessEquity = value;
                Notify("ExcessEquity");
                Notify("ExcessEquityString");
            }
        }

        public decimal OpenTradeEquity
        {
            get { return _OpenTradeEquity; }
            set
            {
                if (_OpenTradeEquity == value)
                    return;
                _OpenTradeEquity = value;
                Notify("OpenTradeEquityString");

                // A long.MinValue value is treated like zero and gets the neutral white brush.
                if (_OpenTradeEquity == 0 || _OpenTradeEquity == long.MinValue)
                {
                    OpentradeEquityColor = Brushes.White;
                    return;
                }
                // For example, 150 gets Common.brush_up and -20 gets Common.brush_down.
                if (_OpenTradeEquity > 0)
                {
                    OpentradeEquityColor = Common.brush_up;
                    return;
                }
                if (_OpenTradeEquity < 0)
                {
                    OpentradeEquityColor = Common.brush_down;
                    return;
                }
            }
        }

        /// <summary>
        /// The stored values do not change here, so the setters would not fire; resednotify is
        /// needed to make bound equity text redraw in the new format.
        /// </summary>
        public void ChangeDecima(bool IsInt)
        {
            isint = IsInt;
            resednotify();
        }
        private void resednotify()
        {
            Notify("ExcessEquityString");
            Notify("OpenTradeEquityString");
        }

        public decimal Risk
        {
            get { return _Risk; }
            set
            {
                if (_Risk == value)
                    return;
                _Risk = value;
                Notify("RiskString");               
            }
        }

        public string ExcessEquityString
        {
            get
            {
                if (ExcessEquity == long.MinValue)
                    return "-";
                if (isint)
                    return ExcessEquity.ToString("N0");
                return ExcessEquity.ToString("N");
            }
            set
            {
            }
        }
        public string OpenTradeEquityString
        {
            get
            {
                if (OpenTradeEquity == long.MinValue)
                    return "-";
                if (isint)
                    return _OpenTradeEquity.ToString("N0");
                return _OpenTradeEquity.ToString("N");
            }
            set
            {
            }
        }
        public string RiskString
        {
            get
            {
                if (Risk == long.MinValue)
                    return "-";
                // Risk ignores the integer flag and always shows two decimals, so 12.3 becomes
                // "12.30%".
                return _Risk.ToString("F2") + "%";
            }
            set
            {
            }
        }

        public SolidColorBrush OpentradeEquityColor
        {
            get { return _OpentradeEquityColor; }
            set
            {
                // This compares brush references, so assigning the same brush instance raises no
                // notification.
                if (_OpentradeEquityColor == value)
                    return;
                _OpentradeEquityColor = value;
                Notify("OpentradeEquityColor"); 
            }
        }
    }
}
