/*
 * A bindable row model holding a price and its display text, which raises PropertyChanged only
 * when a setter receives a different value. The constructor assigns the fields directly, so
 * creating an item raises no notifications. dataObj starts out referring to the item itself, and
 * RowTitle always reads as empty.
 */
using System.ComponentModel;

namespace SpreadSetting
{
    public class PriceItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. It does nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private decimal _Price;
        private string _PriceString;
        private object _dataObj;
        public PriceItem(decimal price, string pricestring)
        {
            // Points dataObj at the row itself, so a binding on dataObj gets the whole item until
            // it is reassigned.
            _dataObj = this;
            _Price = price;
            _PriceString = pricestring;
        }
        /// <summary>
        /// Always returns an empty string and ignores assignments, so binding to it never shows
        /// text.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }
        public string PriceString
        {
            get { return _PriceString; }
            set
            {
                if (_PriceString == value) return;
                _PriceString = value;
                Notify("PriceString");
            }
        }
        public object dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }
    }
}
