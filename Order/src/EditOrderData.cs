/*
 * Holds the editable fields of one order as bindable properties: strike, contract, order type and
 * time-in-force (each as a number plus a display string), prices, quantity and quantity cap. Every
 * setter ignores an unchanged value, stores the new one and raises PropertyChanged through Notify
 * with the property name, so listeners refresh only on real changes. Qty is the one setter with
 * extra logic: when ToggleButtons.VersionType is "TW" it caps the stored quantity at MaxQty, so
 * MaxQty should be set before Qty.
 */
using System.ComponentModel;

namespace Order
{
    public class EditOrderData : INotifyPropertyChanged
    {

        /// <summary>
        /// Backing fields for the properties below; prices are kept as strings, while OrderType and
        /// TimeInForce are integers with separate display-string fields.
        /// </summary>
        private string _StrikePrice;

        private string _Contract;

        private int _OrderType;

        private string _OrderTypeString;

        private int _TimeInForce;

        private string _TimeInForceString;

        private string _Price;

        private string _StopPrice;

        private int _Qty;

        private int _MaxQty;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; with no handler attached, the null check
        /// makes the call do nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // String equality here compares text by value, so assigning the same text again
                // raises no event; the other setters follow the same pattern.
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }

        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value) return;
                _Contract = value;
                Notify("Contract");
            }
        }

        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
            }
        }

        /// <summary>
        /// 委托类型(文字)
        /// </summary>
        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                if (_OrderTypeString == value) return;
                _OrderTypeString = value;
                Notify("OrderTypeString");
            }
        }

        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }

        /// <summary>
        /// 委托有效期(文字)
        /// </summary>
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                if (_TimeInForceString == value) return;
                _TimeInForceString = value;
                Notify("TimeInForceString");
            }
        }

        /// <summary>
        /// 委托价格
        /// </summary>
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        /// <summary>
        /// 触发价
        /// </summary>
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice == value) return;
                _StopPrice = value;
                Notify("StopPrice");
            }
        }


        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) return;
                _Qty = value;

                // The cap applies only for version type "TW", and only after the value is stored:
                // with MaxQty 10, setting 15 stores 15, clamps to 10, then notifies with 10. The
                // equality check runs on the raw value, so setting 15 while Qty is already 10
                // still raises a notification. Lowering MaxQty later does not re-clamp an existing
                // Qty.
                if (ToggleButtons.VersionType == "TW")
                {
                    if (_Qty > MaxQty)
                        _Qty = MaxQty;
                }

                Notify("Qty");
            }
        }

        public int MaxQty
        {
            get { return _MaxQty; }
            set
            {
                if (_MaxQty == value) return;
                _MaxQty = value;
                Notify("MaxQty");
            }
        }
    }
}
