/*
 * Holds one month's delta, gamma, theta and vega values as display strings for a bound grid row.
 * Each setter raises PropertyChanged only when the value changes. The Month setter also notifies
 * MonthString, which is computed from the month key on every read instead of being stored.
 */
using System;
using System.ComponentModel;

namespace OptionChains
{
    #region 希腊字母数据
    public class MoneyGreeksData : INotifyPropertyChanged
    {
        private string _Month;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Only the month is set here. The four Greek fields stay null until they are assigned, and
        /// no event is raised.
        /// </summary>
        public MoneyGreeksData(string month)
        {
            this._Month = month;
        }

        public string Month
        {
            get { return this._Month; }
            set
            {
                if (this._Month != value)
                {
                    this._Month = value;
                    // MonthString has no backing field, so it must be notified here, or bindings
                    // to it would keep showing the previous month.
                    Notify("Month");
                    Notify("MonthString");
                }
            }
        }

        /// <summary>
        /// A month key starting with "20" loses those two characters, so "202412" shows as "2412";
        /// other keys pass through unchanged. Assignments to this property are ignored.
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
        public string Delta
        {
            get { return this._Delta; }
            set
            {
                if (this._Delta != value)
                {
                    this._Delta = value;
                    Notify("Delta");
                }
            }
        }

        public string Gamma
        {
            get { return this._Gamma; }
            set
            {
                if (this._Gamma != value)
                {
                    this._Gamma = value;
                    Notify("Gamma");
                }
            }
        }

        public string Theta
        {
            get { return this._Theta; }
            set
            {
                if (this._Theta != value)
                {
                    this._Theta = value;
                    Notify("Theta");
                }
            }
        }

        public string Vega
        {
            get { return this._Vega; }
            set
            {
                if (this._Vega != value)
                {
                    this._Vega = value;
                    Notify("Vega");
                }
            }
        }
        #endregion
    }
}
