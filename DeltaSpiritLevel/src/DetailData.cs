/*
 * Holds one row of a detail grid for a symbol and account, with raw values such as delta, a
 * decimal delta, hedge cost, side, quantity and order settings. Each setter raises PropertyChanged
 * only on a real change. The constructor fills Product and ProductShowName from the symbol through
 * TCoreAPI.Util, writing straight into the fields so no events fire. Display strings such as
 * DeltaString, DDeltaString, HedgeCostString and SideString have no fields and are computed on
 * read. Each raw setter therefore also notifies its matching string property so bound text
 * refreshes, and those string setters ignore input.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using Puzzle.Predefine.Domains;
using System;
using System.ComponentModel;
using System.Windows;

namespace DeltaSpiritLevel
{
    public class DetailData : INotifyPropertyChanged
    {
        /// <summary>
        /// Set to this in the constructor, so dataObj returns the row itself unless it is replaced.
        /// </summary>
        private DetailData _dataObj;
        private bool _IsChecked = false;
        private int _ID;
        private String _Symbol;
        private string _Product;
        private string _ProductShowName;
        private String _Account;
        private long _Delta;
        private decimal _DDelta;
        private decimal _HedgeCost;
        /// <summary>
        /// Defaults to Buy, so a new row shows the buy label until Side is set.
        /// </summary>
        private int _Side = (int)Puzzle.Predefine.Domains.Side.Buy;
        private int _Qty;
        private string _OrderTypeString;
        private int _OrderTick;
        private string _TimeInForceString;
        private string _PositionEffectString;
        private System.Windows.Visibility _RowVisibility;

        #region protected method

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lets callers outside the class raise PropertyChanged for any name, since Notify is
        /// protected.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }
        // Create the OnPropertyChanged method to raise the event
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Public Method
        public DetailData(string symbol)
        {
            _dataObj = this;
            _Symbol = symbol;
            // Product and ProductShowName are passed by ref and assigned directly. This bypasses
            // the setters, so no notifications go out during construction.
            TCoreAPI.Util.GetProductAndProductName(symbol, "", "", "", "",
              ref _Product, ref _ProductShowName);
        }
        #endregion

        #region public property

        public DetailData dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }
        public String RowTitle
        {
            get
            {
                // Always null here, unlike ColumnData, whose RowTitle returns an empty string.
                return null;
            }
            set // not in use, however IReport requires it
            {
            }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                _IsChecked = value;
                Notify("IsChecked");
            }
        }
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value) return;
                _ID = value;
                Notify("ID");
            }
        }

        public String Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
        }
        public string ProductShowName
        {
            get { return _ProductShowName; }
            set
            {
                if (_ProductShowName == value) return;
                _ProductShowName = value;
                Notify("ProductShowName");
            }
        }
        public String Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
            }
        }
        public long Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value) return;
                _Delta = value;
                Notify("Delta");
                // DeltaString is computed from Delta, so it must be notified here or its bound
                // text keeps the old value.
                Notify("DeltaString");
            }
        }
        public String DeltaString
        {
            get
            {
                // Formatting goes through Common.GreeksConvertToDisplay with the raw long
                // unchanged and 1 as the second argument.
                return Common.GreeksConvertToDisplay(Delta, 1);
            }
            set
            {
            }
        }
        public decimal DDelta
        {
            get { return _DDelta; }
            set
            {
                if (_DDelta == value) return;
                _DDelta = value;
                Notify("DDelta");
                // DDeltaString reads DDelta on demand, so it is refreshed together with it.
                Notify("DDeltaString");
            }
        }
        public String DDeltaString
        {
            get
            {
                return Common.ConvertPLToDisplay(DDelta);
            }
            set
            {
            }
        }
        public decimal HedgeCost
        {
            get { return _HedgeCost; }
            set
            {
                if (_HedgeCost == value) return;
                _HedgeCost = value;
                Notify("HedgeCost");
                // HedgeCostString formats HedgeCost through the same Common.ConvertPLToDisplay
                // helper that DDeltaString uses.
                Notify("HedgeCostString");
            }
        }
        public String HedgeCostString
        {
            get
            {
                return Common.ConvertPLToDisplay(HedgeCost);
            }
            set
            {
            }
        }
        public int Side
        {
            get { return _Side; }
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
                // SideString is computed from Side and has no field of its own, so it is notified
                // whenever Side changes.
                Notify("SideString");
            }
        }
        public String SideString
        {
            get
            {
                String str = "";

                // Any value other than Buy takes the sell branch, including unknown codes.
                if (Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                {
                    // The label is read from a resource keyed by side, with the side code passed
                    // as the second argument. A full-width space goes after a buy label and before
                    // a sell label.
                    str = Func.GetResource("DeltaSpiritLevel.Detail.Buy", (int)Side).ToString();
                    str += "　";
                }
                else
                {
                    str = Func.GetResource("DeltaSpiritLevel.Detail.Sell", (int)Side).ToString();
                    str = "　" + str;
                }

                return str;
            }
            set
            {
            }
        }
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
        public int OrderTick
        {
            get { return _OrderTick; }
            set
            {
                if (_OrderTick == value) return;
                _OrderTick = value;
                Notify("OrderTick");
            }
        }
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
        public string PositionEffectString
        {
            get { return _PositionEffectString; }
            set
            {
                if (_PositionEffectString == value) return;
                _PositionEffectString = value;
                Notify("PositionEffectString");
            }
        }
        /// <summary>
        /// Only stored and notified here. Its default is Visible, the first Visibility member.
        /// </summary>
        public System.Windows.Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        #endregion
    }
}
