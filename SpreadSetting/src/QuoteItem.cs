/*
 * A bindable quote row with a symbol, a numeric price with its display text, and Delta, Gamma,
 * Theta, Vega and Rho held as strings. Each setter returns early when the value is unchanged, and
 * otherwise raises PropertyChanged with the property's own name. The constructor sets only symbol
 * and price, so the five Greeks start as null until something assigns them. Constructor
 * assignments go straight to the fields and raise no notifications. dataObj initially refers to
 * the item itself, and RowTitle always reads as empty and ignores writes.
 */
using System.ComponentModel;

namespace SpreadSetting
{
    public class QuoteItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. It does nothing when nothing has subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private string _Symbol;
        private decimal _Price;
        private string _PriceString;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private object _dataObj;
        public QuoteItem(string symbol, decimal price, string pricestring)
        {
            // The row starts as its own dataObj, so a binding on dataObj reaches the whole item.
            _dataObj = this;
            _Symbol = symbol;
            _Price = price;
            _PriceString = pricestring;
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
        /// Price and PriceString are independent, and setting one does not update or notify the
        /// other.
        /// </summary>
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

        /// <summary>
        /// The Greeks are plain strings, and the string comparison means only a textual change
        /// raises a notification.
        /// </summary>
        public string Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value) return;
                _Delta = value;
                Notify("Delta");
            }
        }
        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value) return;
                _Gamma = value;
                Notify("Gamma");
            }
        }
        public string Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value) return;
                _Theta = value;
                Notify("Theta");
            }
        }
        public string Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value) return;
                _Vega = value;
                Notify("Vega");
            }
        }
        public string Rho
        {
            get { return _Rho; }
            set
            {
                if (_Rho == value) return;
                _Rho = value;
                Notify("Rho");
            }
        }
        /// <summary>
        /// Reference comparison decides whether to notify, so assigning the same object again
        /// raises nothing.
        /// </summary>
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
