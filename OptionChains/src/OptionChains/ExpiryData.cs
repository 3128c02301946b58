/*
 * Holds the display values for one expiry row: a month key plus implied-volatility and skew
 * figures. All of them are kept as ready-formatted strings except one integer colour code. Every
 * setter compares against the stored value and raises PropertyChanged only on a real change, so
 * bindings update without redundant events. MonthString is computed from Month on each read rather
 * than stored, which is why the Month setter raises more than one notification.
 */
using System;
using System.ComponentModel;

namespace OptionChains
{
    #region 到期日
    public class ExpiryData : INotifyPropertyChanged
    {
        /// <summary>
        /// The expiry key. The constructor sets it without raising any event, and MonthString reads
        /// it on every get.
        /// </summary>
        private string _Month;
        private string _IV;
        private string _IVChangeString;
        private string _IVChange;
        private string _CIV;
        private string _PIV;
        private string _CSkw;
        private string _PSkw;
        /// <summary>
        /// An integer handed straight to bindings. This class only stores it and never computes it.
        /// </summary>
        private int _ColorIVChangeString;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        public ExpiryData(string month)
        {
            this._Month = month;
        }

        public string Month
        {
            get { return this._Month; }
            set
            {
                // Changing Month also notifies MonthString and EndDateOrMonth, so bindings
                // listening on those names re-read them instead of keeping the old text.
                if (this._Month != value)
                {
                    this._Month = value;
                    Notify("Month");
                    Notify("MonthString");
                    Notify("EndDateOrMonth");
                }
            }
        }

        /// <summary>
        /// A key starting with "20" loses those two characters, so "202406" is shown as "2406"; any
        /// other key is returned unchanged. The setter does nothing, so this value changes only
        /// through Month.
        /// </summary>
        public string MonthString
        {
            get
            {
                if (_Month.StartsWith("20"))
                    return _Month.Substring(2);
                return _Month;
            }
            set { }
        }
        public string IV
        {
            get { return this._IV; }
            set
            {
                if (this._IV != value)
                {
                    this._IV = value;
                    Notify("IV");
                }
            }
        }

        /// <summary>
        /// IVChangeString and IVChange are separate fields with separate notifications, so setting
        /// one never updates the other.
        /// </summary>
        public string IVChangeString
        {
            get { return this._IVChangeString; }
            set
            {
                if (this._IVChangeString != value)
                {
                    this._IVChangeString = value;
                    Notify("IVChangeString");
                }
            }
        }

        public string IVChange
        {
            get { return this._IVChange; }
            set
            {
                if (this._IVChange != value)
                {
                    this._IVChange = value;
                    Notify("IVChange");
                }
            }
        }

        public string CIV
        {
            get { return this._CIV; }
            set
            {
                if (this._CIV != value)
                {
                    this._CIV = value;
                    Notify("CIV");
                }
            }
        }

        public string PIV
        {
            get { return this._PIV; }
            set
            {
                if (this._PIV != value)
                {
                    this._PIV = value;
                    Notify("PIV");
                }
            }
        }

        public string CSkw
        {
            get { return this._CSkw; }
            set
            {
                if (this._CSkw != value)
                {
                    this._CSkw = value;
                    Notify("CSkw");
                }
            }
        }

        public string PSkw
        {
            get { return this._PSkw; }
            set
            {
                if (this._PSkw != value)
                {
                    this._PSkw = value;
                    Notify("PSkw");
                }
            }
        }
        public int ColorIVChangeString
        {
            get { return this._ColorIVChangeString; }
            set
            {
                if (this._ColorIVChangeString != value)
                {
                    this._ColorIVChangeString = value;
                    Notify("ColorIVChangeString");
                }
            }
        }

        #endregion
    }
}
