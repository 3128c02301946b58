/*
 * Holds margin figures for WPF data binding. Four of the values are preformatted strings and one,
 * the current margin, is a long. Each setter raises PropertyChanged through Notify only when it
 * receives a different value.
 */
using I4Framework;
using static I4Framework.Define;
using System.ComponentModel;
using System.Xml.XPath;

namespace OptionTrader
{
    public class ADIMarginData : INotifyPropertyChanged
    {
        private string _TryExcessEquity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; when nothing is subscribed the event is null
        /// and the call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string TryExcessEquity
        {
            get { return _TryExcessEquity; }
            set
            {
                // Equal values return early so bound views get no change notice for a no-op
                // assignment; string equality here compares content, so the same text arriving
                // again in a new string raises nothing.
                if (_TryExcessEquity == value)
                    return;
                this._TryExcessEquity = value;
                this.Notify(nameof(TryExcessEquity));
            }
        }

        private string _FloatProfitByDate;

        public string FloatProfitByDate
        {
            get { return this._FloatProfitByDate; }
            set
            {
                if (this._FloatProfitByDate == value)
                    return;
                this._FloatProfitByDate = value;
                this.Notify(nameof(FloatProfitByDate));
            }
        }

        private string _DynamicEquity;

        public string DynamicEquity
        {
            get { return this._DynamicEquity; }
            set
            {
                if (this._DynamicEquity == value)
                    return;
                this._DynamicEquity = value;
                this.Notify(nameof(DynamicEquity));
            }
        }

        private long _CurrMargin;

        public long CurrMargin
        {
            get { return _CurrMargin; }
            set
            {
                // Same early exit as the string setters, here comparing the long values directly.
                if (_CurrMargin == value)
                    return;
                _CurrMargin = value;
                this.Notify(nameof(CurrMargin));
            }
        }

        private string _RiskPct;

        public string RiskPct
        {
            get { return _RiskPct; }
            set
            {
                if (_RiskPct == value)
                    return;
                _RiskPct = value;
                this.Notify(nameof(RiskPct));
            }
        }
    }
}
