/*
 * Holds one row of the profit-and-loss table: a row type label plus total, theoretical, floating
 * and closed figures, each kept as a display string. Every setter raises PropertyChanged only when
 * the new value differs from the stored one, so a bound grid re-reads just the cell that changed.
 */
using System;
using System.ComponentModel;

namespace OptionChains
{
    // 损益表格數據
    public class PLData : INotifyPropertyChanged
    {
        private string _Type;
        private string _PL;
        private string _TheoryPL;
        private string _FloatingPL;
        private string _ClosePL;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Only the row type is set here. The four amount fields stay null until they are assigned,
        /// and the constructor raises no event.
        /// </summary>
        public PLData(string type)
        {
            this._Type = type;
        }

        public string Type
        {
            get { return this._Type; }
            set
            {
                if (this._Type != value)
                {
                    this._Type = value;
                    Notify("Type");
                }
            }
        }

        public string PL
        {
            get { return this._PL; }
            set
            {
                if (this._PL != value)
                {
                    this._PL = value;
                    Notify("PL");
                }
            }
        }

        public string TheoryPL
        {
            get { return this._TheoryPL; }
            set
            {
                if (this._TheoryPL != value)
                {
                    this._TheoryPL = value;
                    Notify("TheoryPL");
                }
            }
        }

        public string FloatingPL
        {
            get { return this._FloatingPL; }
            set
            {
                if (this._FloatingPL != value)
                {
                    this._FloatingPL = value;
                    Notify("FloatingPL");
                }
            }
        }

        public string ClosePL
        {
            get { return this._ClosePL; }
            set
            {
                if (this._ClosePL != value)
                {
                    this._ClosePL = value;
                    Notify("ClosePL");
                }
            }
        }
    }
}
