/*
 * Holds bindable display data for an order box: trade, reference, bid and ask prices as strings,
 * and the visibility of the ROD, IOC and FOK choices. Each property setter raises PropertyChanged
 * only when its value actually changes, so bound controls refresh only on real updates.
 */
using System.ComponentModel;

namespace Order
{
    public class OrderBoxData : INotifyPropertyChanged
    {
        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        private string _TradingPrice;
        private string _ReferencePrice;
        private string _Bid;
        private string _Ask;

        /// <summary>
        /// Until they are set, these Visibility fields hold their default enum value 0, which is
        /// Visibility.Visible.
        /// </summary>
        private System.Windows.Visibility _RODVisibility;
        private System.Windows.Visibility _IOCVisibility;
        private System.Windows.Visibility _FOKVisibility;
        
        public OrderBoxData()
        {
            // Pointing dataobj at the instance itself lets bindings that go through dataobj reach
            // this same object.
            this._dataobj = this;
        }

        public string TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                // String equality compares by value, so assigning an equal price string raises no
                // notification.
                if (this._TradingPrice == value) return;
                this._TradingPrice = value;
                Notify("TradingPrice");
            }
        }
        public string ReferencePrice
        {
            get { return _ReferencePrice; }
            set
            {
                if (this._ReferencePrice == value) return;
                this._ReferencePrice = value;
                Notify("ReferencePrice");
            }
        }
        /// <summary>
        /// Bid 價格
        /// </summary>
        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (this._Bid == value) return;
                this._Bid = value;
                Notify("Bid");
            }
        }
        /// <summary>
        /// Ask 價格
        /// </summary>
        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (this._Ask == value) return;
                this._Ask = value;
                Notify("Ask");
            }
        }

        public System.Windows.Visibility RODVisibility
        {
            get { return _RODVisibility; }
            set
            {
                if (this._RODVisibility == value) return;
                this._RODVisibility = value;
                Notify("RODVisibility");
            }
        }

        public System.Windows.Visibility IOCVisibility
        {
            get { return _IOCVisibility; }
            set
            {
                if (this._IOCVisibility == value) return;
                this._IOCVisibility = value;
                Notify("IOCVisibility");
            }
        }

        public System.Windows.Visibility FOKVisibility
        {
            get { return _FOKVisibility; }
            set
            {
                if (this._FOKVisibility == value) return;
                this._FOKVisibility = value;
                Notify("FOKVisibility");
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged, so bindings are not
        /// told when dataobj is replaced.
        /// </summary>
        object _dataobj = null;
        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }
    }
}
