/*
 * A bindable row for one spread leg, holding its symbol, price text and quantity. Setters notify
 * only when the value changes. SymbolName is computed on each read by looking up the current
 * Symbol through Util.GetSymbolName, and assigning it has no effect. The Symbol setter raises a
 * notification only for "Symbol", so views bound to SymbolName re-read it only when they refresh
 * for another reason.
 */
using System.ComponentModel;
using TCoreAPI;

namespace SpreadSetting
{
    public class SymbolItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private string _Symbol;
        private string _PriceString;
        private object _dataObj;
        /// <summary>
        /// The default of 1 is always replaced, because the only constructor assigns qty.
        /// </summary>
        private int _Qty = 1;
        public SymbolItem(string symbol, string pricestring, int qty)
        {
            // The row starts as its own dataObj.
            _dataObj = this;
            _Symbol = symbol;
            _PriceString = pricestring;
            _Qty = qty;
        }
        public string RowTitle { get { return ""; } set { } }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        /// <summary>
        /// Not cached: each get repeats the lookup for the current Symbol.
        /// </summary>
        public string SymbolName
        {
            get { return Util.GetSymbolName(this.Symbol); }
            set { }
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

        /// <summary>
        /// Setting the same quantity again raises no notification.
        /// </summary>
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) return;
                _Qty = value;
                Notify("Qty");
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
