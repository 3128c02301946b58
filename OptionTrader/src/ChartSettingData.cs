/*
 * Holds the chart panel's settings as bindable properties, raising PropertyChanged through Notify
 * when a setter changes a value; each setter returns without notifying when the new value equals
 * the stored one. Some setters also push work outward. Sigma and PassDay make PricePLList
 * recompute profit/loss and then Greeks. VolShock sends a command message, and PassDayMax writes
 * the remaining-day count into Common.select_left_day. VolShockIndex is translated through a fixed
 * table into a VolShock value, so setting the index also drives the shock setter and its message.
 */
using System;

using System.Windows;
using System.Windows.Controls;


using System.ComponentModel;

using I4Framework;

namespace OptionTrader
{
    public class ChartSettingData : INotifyPropertyChanged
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

        private int         _ListType;      // 0 : TableView , 1 : ChartView

        private decimal     _VolShock;
        private decimal     _Sigma;
        private DateTime    _StartDate;
        private DateTime    _EndDate;
        private DateTime    _SelectDate;
        private int         _PassDay;           // D
        private int         _PassDayMax;        // DTE
        private int         _TargetPriceIndex;
        private PricePLData _TargetPriceData;
        
        private int _VolShockIndex;

        private string _DeltaToolTip;
        private string _GammaToolTip;
        private string _ThetaToolTip;
        private string _VegaToolTip;

        /// <summary>
        /// Starts in table view with no shock and no target price (index -1, data null). Dates,
        /// Sigma and the day counts keep their type defaults.
        /// </summary>
        public ChartSettingData()
        {
            _ListType = 0;
            _VolShock = 0.00m;
            _TargetPriceIndex = -1;
            _TargetPriceData = null;
            _VolShockIndex = 0;

            // Each tooltip text comes from a resource string whose [currency] token is replaced by
            // the current culture's currency symbol, e.g. "$" under en-US.
            _DeltaToolTip = Func.GetResource("OptionTrader.k18061", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _GammaToolTip = Func.GetResource("OptionTrader.k18071", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _ThetaToolTip = Func.GetResource("OptionTrader.k18081", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _VegaToolTip = Func.GetResource("OptionTrader.k18091", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        }

        public int ListType
        {
            get { return this._ListType; }
            set
            {
                if (this._ListType == value) return;

                this._ListType = value;
                Notify("ListType");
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

                // After notifying, sends the OptionTrader_ChangeVolShock command message with this
                // object as sender, passing ContextIdle dispatcher priority.
                Func.SendMessage(this, Define.MessageType.CommandMsg, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_ChangeVolShock");
            }
        }

        public decimal Sigma
        {
            get { return _Sigma; }
            set
            {
                if (_Sigma == value) return;

                _Sigma = value;
                Notify("Sigma");

                // Changing sigma reruns the profit/loss calculation on PricePLList, then the
                // Greeks calculation.
                PricePLList.CalcPL();
                PricePLList.CalcGreeks();
            }
        }
        
        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate == value) return;

                _StartDate = value;
                Notify("StartDate");
            }
        }

        public DateTime EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate == value) return;

                _EndDate = value;
                Notify("EndDate");
            }
        }

        public DateTime SelectDate
        {
            get { return _SelectDate; }
            set
            {
                if (_SelectDate == value) return;

                _SelectDate = value;
                Notify("SelectDate");
            }
        }

        public int PassDay
        {
            get 
            {
                // The getter clamps a negative stored value to 0 before returning it, so readers
                // never see a negative day count.
                if (_PassDay < 0) _PassDay = 0;
                return _PassDay;
            }
            set
            {
                if (_PassDay == value) return;

                _PassDay = value;
                // Negative input is stored as 0, and after notifying, PricePLList recomputes
                // profit/loss and Greeks for the new day.
                if (_PassDay < 0) _PassDay = 0;

                Notify("PassDay");

                PricePLList.CalcPL();
                PricePLList.CalcGreeks();
            }
        }

        public int PassDayMax
        {
            get { return _PassDayMax; }
            set
            {
                if (_PassDayMax == value) return;

                _PassDayMax = value;
                // A negative maximum is clamped to 0 and also resets PassDay to 0. Otherwise
                // PassDay is pulled down when it exceeds the new maximum, e.g. max 30 with PassDay
                // 40 leaves PassDay 30.
                if (_PassDayMax < 0) { _PassDayMax = 0; _PassDay = 0; }
                if (_PassDay > _PassDayMax) _PassDay = _PassDayMax;

                // PassDay is notified because the clamp above may change it without going through
                // its setter, so no profit/loss or Greeks recalculation runs on this path.
                Notify("PassDay");
                Notify("PassDayMax");
                // Publishes the days left between the selected day and the maximum, e.g. max 30
                // and PassDay 10 give 20.
                Common.select_left_day = _PassDayMax - _PassDay;
            }
        }

        public int TargetPriceIndex
        {
            get { return _TargetPriceIndex; }
            set
            {
                if (_TargetPriceIndex == value) return;

                _TargetPriceIndex = value;
                Notify("TargetPriceIndex");
            }
        }

        public PricePLData TargetPriceData
        {
            get { return _TargetPriceData; }
            set
            {
                if (_TargetPriceData == value) return;

                _TargetPriceData = value;
                Notify("TargetPriceData");
            }
        }

        public int VolShockIndex
        {
            get { return this._VolShockIndex; }
            set
            {
                if (this._VolShockIndex == value) return;

                this._VolShockIndex = value;

                // Maps the index to a shock value: 0 to 3 map to themselves, 4 to 5, 5 to 7 and 6
                // to 10, while any other index leaves VolShock unchanged. Assigning through the
                // VolShock property means its notification and command message fire only when the
                // mapped value differs from the current one.
                switch (this._VolShockIndex)
                {
                    case 0: VolShock = 0; break;
                    case 1: VolShock = 1; break;
                    case 2: VolShock = 2; break;
                    case 3: VolShock = 3; break;
                    case 4: VolShock = 5; break;
                    case 5: VolShock = 7; break;
                    case 6: VolShock = 10; break;
                }
                Notify("VolShockIndex");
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
