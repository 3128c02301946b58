/*
 * Holds one row of a strategy order grid as a bindable view model. The constructor turns a signed
 * quantity into an absolute Qty and a Side, then calls UpdateAccount, which finds the trading
 * account on a new thread and rebuilds the side, position-effect and time-in-force choice lists.
 * Setters raise PropertyChanged for their own property and for read-only properties that depend on
 * it, such as Status, CumQtyString and the Enable* flags, so computed cells refresh. Setting
 * ExecType sets the row color and decides which cells stay editable, and changes to PriceType or
 * Side rebuild the time-in-force or position-effect list. Each rebuild posts Clear, fill and
 * select steps to view.Dispatcher at ContextIdle priority, and it relies on those steps running in
 * the order they were posted.
 */
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using StrategyOrder.Views;

namespace StrategyOrder
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand. Every setter returns early when the new value
    /// equals the stored one, so assigning the same value twice raises no event. It also means the
    /// rebuilds triggered by PriceType, Side and BrokerAcc only run on a real change.
    /// </summary>
    public class SymbolItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning view. Its Dispatcher receives every list rebuild, so list changes happen on that
        /// view's UI thread. If view is null, each rebuild throws, and the catch blocks only trace
        /// the exception.
        /// </summary>
        StrategyOrderView view;
        /// <summary>
        /// The sign of qty picks the side: qty = -5 gives Qty 5, Side 2 and ColorSide 4, and qty =
        /// 5 gives Qty 5, Side 1 and ColorSide 3. qty = 0 gives Side 2. Fields are written directly
        /// rather than through setters, so no notifications or rebuilds fire here apart from the
        /// one UpdateAccount call.
        /// </summary>
        public SymbolItem(StrategyOrderView view, string guid, string symbol, int qty, int pricetype, bool enablesliced, bool isSpread, string broker_acc, int positionteffect)
        {
            // Points dataObj back at this row, so a binding on dataObj reaches the whole item.
            this._dataObj = this;
            this.view = view;
            this._Symbol = symbol;
            this._Qty = Math.Abs(qty);
            this._Side = qty > 0 ? 1 : 2;
            this._PriceType = pricetype;
            // The editable price type and the price type shown for the sent order start from the
            // same value. Order_PriceTypeString reads the second one.
            this._Order_PriceType = pricetype;
            this._EnableSliced = enablesliced;
            this._IsSpread = isSpread;
            // Resolved once here. The Symbol setter does not refresh it.
            this._ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
            if (this._Side == 1)
            {
                this.ColorSide = 3;
            }
            else if (this._Side == 2)
            {
                this.ColorSide = 4;
            }
            this._BrokerAcc = broker_acc;
            // Starts the background account lookup, which later fills the side, position-effect
            // and time-in-force lists. That thread runs alongside the rest of this constructor.
            UpdateAccount();
            // Symbols with this prefix start with the position-effect cell disabled. The ExecType
            // and PositionEffectIndex setters apply a similar prefix test later.
            if (this._Symbol.StartsWith("TC.S"))
            {
                this._EnablePositionEffect = false;
            }
            // Remembered position-effect choice. SetPositionEffectBySymbol maps it to a tag only
            // while ListPositionEffect is still empty.
            this._SavePositionEffectIndex = positionteffect;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on whatever thread calls the setter. For setters reached from
        /// UpdateAccount, that is a background thread, not the UI thread.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        string _BrokerAcc = "";
        /// <summary>
        /// Always reads as empty, and the setter discards any value given.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        /// <summary>
        /// Compared in UpdateAccount against BrokerId + "-" + AccountId. A real change reruns the
        /// whole account lookup and every list rebuild on a new thread.
        /// </summary>
        public string BrokerAcc
        {
            get { return this._BrokerAcc; }
            set
            {
                if (this._BrokerAcc == value)
                    return;
                this._BrokerAcc = value;
                Notify("BrokerAcc");

                UpdateAccount();
            }
        }
        private bool _IsSpread;
        public bool IsSpread
        {
            get { return this._IsSpread; }
            set
            {
                if (this._IsSpread == value)
                    return;
                this._IsSpread = value;
                Notify("IsSpread");
            }
        }
        private string _Guid;
        public string Guid
        {
            get { return this._Guid; }
            set
            {
                if (this._Guid == value)
                    return;
                this._Guid = value;
                Notify("Guid");
            }
        }
        private string _Symbol;

        public string Symbol
        {
            get { return this._Symbol; }
            set
            {
                if (this._Symbol == value)
                    return;
                this._Symbol = value;
                Notify("Symbol");
            }
        }
        private string _ProductName;
        public string ProductName
        {
            get { return this._ProductName; }
            set
            {
                if (this._ProductName == value)
                    return;
                this._ProductName = value;
                Notify("ProductName");
            }
        }
        private int _PriceType;
        /// <summary>
        /// Changing the price type rebuilds the time-in-force list, because the allowed entries
        /// depend on whether the type maps to the LIMIT or the MARKET row of the order-type matrix.
        /// </summary>
        public int PriceType
        {
            get { return this._PriceType; }
            set
            {
                if (this._PriceType == value)
                {
                    return;
                }
                this._PriceType = value;
                Notify("PriceType");

                // Resets TimeInForceIndex to -1 right away. The list is refilled and a new index
                // chosen later, when the posted dispatcher action runs.
                SetTimeInForceByOrderType();

                switch (this._PriceType)
                {
                    case 0:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.Hit", "HIT").ToString();
                        break;
                    case 1:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.Join", "JOIN").ToString();
                        break;
                    case 2:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.Five", "Five").ToString();
                        break;
                    case 3:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.UpperLowerLimit", "UpperLowerLimit").ToString();
                        break;
                    case 4:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.Market", "Market").ToString();
                        break;
                    case 5:
                        Order_PriceTypeString = I4Framework.Func.GetResource("StrategySetting.PriceType.MID", "MID").ToString();
                        break;
                    default:
                        Order_PriceTypeString = this._PriceType.ToString();
                        break;
                }
            }
        }
        private int _CumQty;
        /// <summary>
        /// Fill quantity feeds EnableResend, and a change may also go with changes to the other
        /// flags, so all three Enable* flags are re-notified along with the text form.
        /// </summary>
        public int CumQty
        {
            get { return this._CumQty; }
            set
            {
                if (this._CumQty == value)
                    return;
                this._CumQty = value;

                Notify("CumQty");
                Notify("CumQtyString");
                Notify("EnableCancel");
                Notify("EnableChase");
                Notify("EnableResend");
            }
        }
        public string CumQtyString
        {
            get
            {
                // Blank when the order was never sent (ExecType -1) or nothing has filled, so
                // those rows show an empty cell instead of 0.
                if (ExecType == -1 || this.CumQty == 0)
                {
                    return "";
                }
                else
                {
                    return this.CumQty.ToString();
                }
            }
            set { }
        }
        private int _LeavesQty;
        /// <summary>
        /// Open quantity decides EnableCancel and EnableChase (positive) against EnableResend (zero
        /// or less), so all three are re-notified.
        /// </summary>
        public int LeavesQty
        {
            get { return this._LeavesQty; }
            set
            {
                if (this._LeavesQty == value)
                    return;
                this._LeavesQty = value;

                Notify("LeavesQty");
                Notify("LeavesQtyString");
                Notify("EnableCancel");
                Notify("EnableChase");
                Notify("EnableResend");
            }
        }
        public string LeavesQtyString
        {
            get
            {
                // Same rule as CumQtyString: blank for an unsent row or when there is no open
                // quantity.
                if (ExecType == -1 || this.LeavesQty == 0)
                {
                    return "";
                }
                else
                {
                    return this.LeavesQty.ToString();
                }
            }
            set { }
        }

        /// <summary>
        /// Starts as QueuingOrder. The only state this class tests is IsError, which turns off
        /// cancel, chase and resend.
        /// </summary>
        private OrderState _OrderState = OrderState.QueuingOrder;
        public OrderState OrderState
        {
            get { return this._OrderState; }
            set
            {
                if (this._OrderState == value)
                    return;
                this._OrderState = value;
                Notify("OrderState");

                Notify("EnableCancel");
                Notify("EnableChase");
                Notify("EnableResend");
            }
        }

        /// <summary>
        /// -1 marks a row that has not been sent. Status, both quantity strings, the Enable* flags
        /// and the edit locks below all branch on it.
        /// </summary>
        private int _ExecType = -1;
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                if (_ExecType == value)
                {
                    return;
                }
                _ExecType = value;
                // Status and all three action flags are computed from ExecType, so they are
                // notified together with it.
                Notify("ExecType");
                Notify("Status");
                Notify("EnableCancel");
                Notify("EnableChase");
                Notify("EnableResend");

                // The first chain assigns a color class for broker exec types, and the second
                // chain then overrides it for -1 and codes 100 to 103. Example: 101 falls to the
                // final else (3) and is then rewritten to 0. 13 gives 4, and the second chain
                // leaves it alone.
                if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                {
                    ColorExecType = 0;
                }
                else if (_ExecType == 0)
                {
                    ColorExecType = 1;
                }
                else if (_ExecType == 3)
                {
                    ColorExecType = 2;
                }
                else if (_ExecType == 13)
                {
                    ColorExecType = 4;
                }
                else
                {
                    ColorExecType = 3;
                }
                if (_ExecType == -1)
                {
                    ColorExecType = 3;
                }
                else if (_ExecType == 100)
                {
                    ColorExecType = 1;
                }
                else if (_ExecType == 101)
                {
                    ColorExecType = 0;
                }
                else if (_ExecType == 102)
                {
                    ColorExecType = 2;
                }
                else if (_ExecType == 103)
                {
                    //Running
                    ColorExecType = 1;
                }


                // Codes 100, 102 and 103 lock the row and clear its selection. Any other value,
                // including -1, re-enables the row but leaves Selected as it was.
                if (_ExecType == 102 || _ExecType == 100 || _ExecType == 103)
                {
                    Enable = false;
                    Selected = false;
                }
                else
                {
                    Enable = true;
                }

                // Editable cells: an unsent row (-1) allows every cell. 101 keeps price and time
                // in force editable but freezes side and position effect. Every other code freezes
                // all four.
                if (this.ExecType == -1)
                {
                    EnablePrice = true;
                    EnablePositionEffect = true;
                    EnableTIF = true;
                    EnableSide = true;
                }
                else if (ExecType == 101)
                {
                    EnablePrice = true;
                    EnablePositionEffect = false;
                    EnableTIF = true;
                    EnableSide = false;
                }
                else
                {
                    EnablePrice = false;
                    EnablePositionEffect = false;
                    EnableTIF = false;
                    EnableSide = false;
                }
                // Runs last so it overrides the -1 and 101 branches for these symbols.
                if (this.Symbol.StartsWith("TC.S."))
                {
                    EnablePositionEffect = false;
                }
            }
        }
        private int[] error_exectype = new int[2] { 8, 10 };
        public string Status
        {
            get
            {
                // -1 and codes 100 and above are looked up as resource key
                // StrategyOrder.ExecType.<code>, with the number as fallback text; 103 has a fixed
                // fallback text instead. Lower codes render as "<code>: " plus TCoreAPI's
                // exec-type text. For example, ExecType 2 gives "2: " followed by that text.
                if (ExecType == -1 || ExecType >= 100)
                {
                    if (ExecType == 103)
                    {
                        return I4Framework.Func.GetResource("StrategyOrder.ExecType." + ExecType.ToString(), "运行中").ToString();
                    }
                    return I4Framework.Func.GetResource("StrategyOrder.ExecType." + ExecType.ToString(), ExecType.ToString()).ToString();
                }
                return this.ExecType.ToString() + ": " + TCoreAPI.Trade.GetExecTypeText(this.ExecType);
            }
            set { }
        }
        private int _ColorExecType = -1;
        public int ColorExecType
        {
            get { return _ColorExecType; }
            set
            {
                if (_ColorExecType == value)
                {
                    return;
                }
                _ColorExecType = value;
                Notify("ColorExecType");
            }
        }
        /// <summary>
        /// Cancel is offered only for a sent, non-error order that still has open quantity and is
        /// in neither state 100 nor 101. Example: ExecType 0, LeavesQty 3 and OrderState not
        /// IsError gives true. The same order with LeavesQty 0 gives false.
        /// </summary>
        public bool EnableCancel
        {
            get 
            {
                if (ExecType == -1)
                {
                    return false;
                }
                if (OrderState == OrderState.IsError)
                {
                    return false;
                }
                if (this.LeavesQty > 0 && ExecType != 100 && ExecType != 101)
                {
                    return true;
                }
                return false;
            }
            set { }
        }
        /// <summary>
        /// Uses exactly the same test as EnableCancel, so chase and cancel are always enabled
        /// together.
        /// </summary>
        public bool EnableChase
        {
            get 
            {
                if (ExecType == -1)
                {
                    return false;
                }
                if (OrderState == OrderState.IsError)
                {
                    return false;
                }
                if (this.LeavesQty > 0 && ExecType != 100 && ExecType != 101)
                {
                    return true;
                }
                return false;
            }
            set { }
        }

        /// <summary>
        /// Resend needs an order that stopped short: sent, no open quantity, CumQty below Qty, not
        /// in error, and not in 100, 102 or 103. Example: Qty 10, CumQty 4, LeavesQty 0, ExecType 4
        /// gives true, while CumQty 10 gives false. Cancel needs LeavesQty &gt; 0 and resend needs
        /// LeavesQty &lt;= 0, so the two are never true at once.
        /// </summary>
        public bool EnableResend
        {
            get 
            {
                if (ExecType == -1)
                {
                    return false;
                }
                if (this.LeavesQty > 0)
                {
                    return false;
                }
                if (this.CumQty >= this.Qty)
                {
                    return false;
                }
                if (OrderState == OrderState.IsError)
                {
                    return false;
                }
                if (ExecType != 100 && ExecType != 102 && ExecType != 103)
                {
                    return true;
                }
                return false;
            }
            set { }
        }

        private DateTime _SendOrderTime;
        public DateTime SendOrderTime
        {
            get { return this._SendOrderTime; }
            set
            {
                if (this._SendOrderTime == value)
                    return;
                this._SendOrderTime = value;
                Notify("SendOrderTime");
            }
        }
        private Puzzle.Predefine.Domains.Services.Order.TradingAccount _Account;
        /// <summary>
        /// Set from UpdateAccount's worker thread. ShowAccount is re-notified with it because it
        /// reads this value.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Order.TradingAccount Account
        {
            get { return this._Account; }
            set
            {
                if (this._Account == value)
                    return;
                this._Account = value;
                Notify("Account");
                Notify("ShowAccount");
            }
        }
        /// <summary>
        /// The account id of the resolved account, or an empty string while none is resolved. The
        /// setter discards input.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                if (Account != null)
                {
                    return Account.AccountId;
                }
                return "";
            }
            set { }
        }
        private int _SavePositionEffectIndex;
        /// <summary>
        /// Stored only; SetPositionEffectBySymbol reads the backing field directly.
        /// </summary>
        public int SavePositionEffectIndex
        {
            get { return this._SavePositionEffectIndex; }
            set
            {
                if (this._SavePositionEffectIndex == value)
                    return;
                this._SavePositionEffectIndex = value;
                Notify("SavePositionEffectIndex");
            }
        }
        private int _PositionEffectIndex;
        /// <summary>
        /// Index into ListPositionEffect. The setter copies the chosen item's Content into
        /// Order_PositionEffectString. -1, or a symbol starting with TC.S, clears the text. When
        /// the list is not empty, the index must be within it, or the collection indexer throws.
        /// </summary>
        public int PositionEffectIndex
        {
            get { return this._PositionEffectIndex; }
            set
            {
                if (this._PositionEffectIndex == value)
                    return;
                this._PositionEffectIndex = value;
                Notify("PositionEffectIndex");

                if (Symbol.StartsWith("TC.S"))
                {
                    Order_PositionEffectString = "";
                    return;
                }
                if (this._PositionEffectIndex < 0)
                {
                    Order_PositionEffectString = "";
                    return;
                }
                if (ListPositionEffect.Count > 0)
                {
                    Order_PositionEffectString = ListPositionEffect[this._PositionEffectIndex].Content.ToString();
                }
            }
        }

        private int _TimeInForceIndex;
        /// <summary>
        /// Index into ListTimeInForce, whose entry 0 is the hidden blank item added by
        /// SetTimeInForceByOrderType. Selecting that entry gives an empty Content, and -1 also
        /// gives an empty string. When the list is not empty, the index must be in range.
        /// </summary>
        public int TimeInForceIndex
        {
            get { return this._TimeInForceIndex; }
            set
            {
                if (this._TimeInForceIndex == value)
                    return;
                this._TimeInForceIndex = value;
                Notify("TimeInForceIndex");

                if (this._TimeInForceIndex < 0)
                {
                    Order_TimeInForceString = "";
                    return;
                }
                if (ListTimeInForce.Count > 0)
                {
                    Order_TimeInForceString = ListTimeInForce[this._TimeInForceIndex].Content.ToString();
                }
            }
        }
        private int _SideIndex;
        /// <summary>
        /// Index 0 is Buy and 1 is Sell, matching the order in which SetSideBySymbol adds them.
        /// Setting 0 or 1 also sets Side to 1 or 2, and a real change there rebuilds the
        /// position-effect list. -1 only clears the text and leaves Side as it was.
        /// </summary>
        public int SideIndex
        {
            get { return this._SideIndex; }
            set
            {
                if (this._SideIndex == value)
                    return;
                this._SideIndex = value;
                Notify("SideIndex");

                if (this._SideIndex < 0)
                {
                    this.Order_SideTypeString = "";
                }
                else if (ListSide.Count > 0)
                {
                    this.Order_SideTypeString = ListSide[this._SideIndex].Content.ToString();
                }


                if (this._SideIndex == 0)
                {
                    this.Side = 1;
                }
                else if (this._SideIndex == 1)
                {
                    this.Side = 2;
                }
            }
        }
        private bool _Selected;
        /// <summary>
        /// Cleared by the ExecType setter when the row is locked. Other code sets it through
        /// binding.
        /// </summary>
        public bool Selected
        {
            get { return this._Selected; }
            set
            {
                if (this._Selected == value)
                    return;
                this._Selected = value;
                Notify("Selected");
            }
        }
        private bool _Enable = true;
        /// <summary>
        /// Row-level lock driven by ExecType.
        /// </summary>
        public bool Enable
        {
            get { return this._Enable; }
            set
            {
                if (this._Enable == value)
                    return;
                this._Enable = value;
                Notify("Enable");
            }
        }
        private string _Price;
        /// <summary>
        /// Prices and quotes are kept as plain strings. This class neither parses nor checks them.
        /// </summary>
        public string Price
        {
            get { return this._Price; }
            set
            {
                if (this._Price == value)
                    return;
                this._Price = value;
                Notify("Price");
            }
        }
        private string _TradingPrice;
        public string TradingPrice
        {
            get { return this._TradingPrice; }
            set
            {
                if (this._TradingPrice == value)
                    return;
                this._TradingPrice = value;
                Notify("TradingPrice");
            }
        }
        private string _Bid;

        public string Bid
        {
            get { return this._Bid; }
            set
            {
                if (this._Bid == value)
                    return;
                this._Bid = value;
                Notify("Bid");
            }
        }
        private string _Ask;
        public string Ask
        {
            get { return this._Ask; }
            set
            {
                if (this._Ask == value)
                    return;
                this._Ask = value;
                Notify("Ask");
            }
        }
        private string _AvgPrice;
        public string AvgPrice
        {
            get { return this._AvgPrice; }
            set
            {
                if (this._AvgPrice == value)
                    return;
                this._AvgPrice = value;
                Notify("AvgPrice");
            }
        }
        private string _OrderPrice;
        /// <summary>
        /// 委託均價
        /// </summary>
        public string OrderPrice
        {
            get { return this._OrderPrice; }
            set
            {
                if (this._OrderPrice == value)
                    return;
                this._OrderPrice = value;
                Notify("OrderPrice");
            }
        }

        /// <summary>
        /// The constructor sets 3 for buy and 4 for sell. Later Side changes do not update it.
        /// </summary>
        private int _ColorSide;
        public int ColorSide
        {
            get { return this._ColorSide; }
            set
            {
                if (this._ColorSide == value)
                    return;
                this._ColorSide = value;
                Notify("ColorSide");
            }
        }
        private int _Side = 1;
        /// <summary>
        /// 1 means buy and any other value is shown as Sell. A real change rebuilds the
        /// position-effect list on the calling thread, because some symbols add an option that
        /// depends on side.
        /// </summary>
        public int Side
        {
            get { return this._Side; }
            set
            {
                if (this._Side == value)
                    return;
                this._Side = value;
                Notify("Side");

                Notify("SideString");

                SetPositionEffectBySymbol();

            }
        }
        /// <summary>
        /// Only 1 maps to Buy; every other value, including 0, reads Sell. The setter discards
        /// input.
        /// </summary>
        public string SideString
        {
            get
            {
                if (this.Side == 1)
                {
                    return I4Framework.Func.GetResource("StrategyOrder.Buy", "Buy").ToString();
                }
                return I4Framework.Func.GetResource("StrategyOrder.Sell", "Sell").ToString();
            }
            set { }
        }
        private int _Qty = 1;
        /// <summary>
        /// The constructor always stores a non-negative size here. The setter accepts any value.
        /// EnableResend compares CumQty against it.
        /// </summary>
        public int Qty
        {
            get { return this._Qty; }
            set
            {
                if (this._Qty == value)
                    return;
                this._Qty = value;
                Notify("Qty");
            }
        }

        private int _BidVolume;
        public int BidVolume
        {
            get { return this._BidVolume; }
            set
            {
                if (this._BidVolume == value)
                    return;
                this._BidVolume = value;
                Notify("BidVolume");
            }
        }
        private int _AskVolume;
        public int AskVolume
        {
            get { return this._AskVolume; }
            set
            {
                if (this._AskVolume == value)
                    return;
                this._AskVolume = value;
                Notify("AskVolume");
            }
        }

        private bool _EnableSliced = true;
        public bool EnableSliced
        {
            get { return this._EnableSliced; }
            set
            {
                if (this._EnableSliced == value)
                    return;
                this._EnableSliced = value;
                Notify("EnableSliced");
            }
        }
        /// <summary>
        /// Holds this row from the constructor onward unless a caller replaces it.
        /// </summary>
        private object _dataObj;

        public object dataObj
        {
            get { return _dataObj; }
            set
            {
                if (this._dataObj == value)
                    return;
                this._dataObj = value;
                Notify("dataObj");
            }
        }
        /// <summary>
        /// Changed only inside dispatcher actions. Each item carries a numeric string Tag that
        /// Order_TimeInForce is matched against, except the blank first item, whose Tag is empty.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listTimeInForce = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListTimeInForce
        {
            get { return _listTimeInForce; }
            set
            {
                if (_listTimeInForce == value)
                {
                    return;
                }
                _listTimeInForce = value;
                Notify("ListTimeInForce");
            }
        }
        /// <summary>
        /// Each item's Tag is a position-effect code as a string. Order_PositionEffect and the
        /// remembered choice in SetPositionEffectBySymbol are matched against it.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listPositionEffect = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListPositionEffect
        {
            get { return _listPositionEffect; }
            set
            {
                if (_listPositionEffect == value)
                {
                    return;
                }
                _listPositionEffect = value;
                Notify("ListPositionEffect");
            }
        }
        /// <summary>
        /// Holds two items, tagged "Buy" and "Sell", once SetSideBySymbol has run.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _ListSide = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListSide
        {
            get { return _ListSide; }
            set
            {
                if (_ListSide == value)
                {
                    return;
                }
                _ListSide = value;
                Notify("ListSide");
            }
        }

        /// <summary>
        /// -1 means no preset. At 0 or more, SetTimeInForceByOrderType selects the item whose Tag
        /// equals this number; for example, 2 selects the IOC entry.
        /// </summary>
        private int _Order_TimeInForce = -1;
        public int Order_TimeInForce
        {
            get { return this._Order_TimeInForce; }
            set
            {
                if (this._Order_TimeInForce == value)
                    return;
                this._Order_TimeInForce = value;
                Notify("Order_TimeInForce");
                Notify("Order_TimeInForceString");
            }
        }
        /// <summary>
        /// Read by Order_PriceTypeString, which is re-notified whenever this changes.
        /// </summary>
        private int _Order_PriceType = -1;
        public int Order_PriceType
        {
            get { return this._Order_PriceType; }
            set
            {
                if (this._Order_PriceType == value)
                    return;
                this._Order_PriceType = value;
                Notify("Order_PriceType");
                Notify("Order_PriceTypeString");
            }
        }
        /// <summary>
        /// -1 means no preset. At 0 or more, it overrides whatever SetPositionEffectBySymbol would
        /// otherwise select, when an item's Tag matches.
        /// </summary>
        private int _Order_PositionEffect = -1;
        public int Order_PositionEffect
        {
            get { return this._Order_PositionEffect; }
            set
            {
                if (this._Order_PositionEffect == value)
                    return;
                this._Order_PositionEffect = value;
                Notify("Order_PositionEffect");
                Notify("Order_PositionEffectString");
            }
        }
        /// <summary>
        /// Computed from Order_PriceType, and the setter discards input. Example: 5 gives the MID
        /// resource text, 0 gives the HIT text, and an unknown -1 gives "-1".
        /// </summary>
        public string Order_PriceTypeString
        {
            get
            {
                string str = "";
                switch (Order_PriceType)
                {
                    case 0:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.Hit", "HIT").ToString();
                        break;
                    case 1:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.Join", "JOIN").ToString();
                        break;
                    case 2:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.Five", "Five").ToString();
                        break;
                    case 3:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.UpperLowerLimit", "UpperLowerLimit").ToString();
                        break;
                    case 4:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.Market", "Market").ToString();
                        break;
                    case 5:
                        str = I4Framework.Func.GetResource("StrategySetting.PriceType.MID", "MID").ToString();
                        break;
                    default:
                        str = Order_PriceType.ToString();
                        break;
                }
                return str;
            }
            set
            {

            }
        }
        /// <summary>
        /// Written by the PositionEffectIndex setter from the selected item's Content.
        /// </summary>
        private string _Order_PositionEffectString;
        public string Order_PositionEffectString
        {
            get { return this._Order_PositionEffectString; }
            set
            {
                if (this._Order_PositionEffectString == value)
                    return;
                this._Order_PositionEffectString = value;
                Notify("Order_PositionEffectString");
            }
        }
        private string _Order_TimeInForceString;
        /// <summary>
        /// Written by the TimeInForceIndex setter from the selected item's Content.
        /// </summary>
        public string Order_TimeInForceString
        {
            get { return this._Order_TimeInForceString; }
            set
            {
                if (this._Order_TimeInForceString == value)
                    return;
                this._Order_TimeInForceString = value;
                Notify("Order_TimeInForceString");
            }
        }
        private string _Order_SideTypeString;
        /// <summary>
        /// Written by the SideIndex setter from the selected item's Content.
        /// </summary>
        public string Order_SideTypeString
        {
            get { return this._Order_SideTypeString; }
            set
            {
                if (this._Order_SideTypeString == value)
                    return;
                this._Order_SideTypeString = value;
                Notify("Order_SideTypeString");
            }
        }


        /// <summary>
        /// This flag and the three below lock individual cells. All four start true and are
        /// rewritten by every ExecType change.
        /// </summary>
        private bool _EnablePrice = true;
        public bool EnablePrice
        {
            get { return this._EnablePrice; }
            set
            {
                if (this._EnablePrice == value)
                    return;
                this._EnablePrice = value;
                Notify("EnablePrice");
            }
        }
        private bool _EnablePositionEffect = true;
        public bool EnablePositionEffect
        {
            get { return this._EnablePositionEffect; }
            set
            {
                if (this._EnablePositionEffect == value)
                    return;
                this._EnablePositionEffect = value;
                Notify("EnablePositionEffect");
            }
        }
        private bool _EnableTIF = true;
        public bool EnableTIF
        {
            get { return this._EnableTIF; }
            set
            {
                if (this._EnableTIF == value)
                    return;
                this._EnableTIF = value;
                Notify("EnableTIF");
            }
        }
        private bool _EnableSide = true;
        public bool EnableSide
        {
            get { return this._EnableSide; }
            set
            {
                if (this._EnableSide == value)
                    return;
                this._EnableSide = value;
                Notify("EnableSide");
            }
        }
        // Rebuilt on UpdateAccount's worker threads while UI callbacks read it.
        private ConcurrentDictionary<string, List<string>> dict_orderTypeMatrix = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Rebuilds ListPositionEffect for the current symbol and side and selects an entry. It
        /// first works out, on the caller's thread, which tag to restore. It then posts Clear, the
        /// additions for each instrument flag and a final selection pass to the dispatcher at the
        /// same priority, so they run in the order posted. Order of precedence: the restored tag,
        /// then the trade-preference default, then index 0. A preset Order_PositionEffect overrides
        /// all of these.
        /// </summary>
        private void SetPositionEffectBySymbol()
        {
            try
            {
                string m_position_effect = "";


                // Before the list has been filled, the saved index stands in for a tag: 0 gives
                // "4", 1 gives "401", 2 gives "0" and 3 gives "1". Any other value leaves it
                // empty, so nothing is restored.
                if (ListPositionEffect.Count == 0 && _SavePositionEffectIndex >= 0)
                {
                    switch (_SavePositionEffectIndex)
                    {
                        case 0:
                            m_position_effect = "4";
                            break;
                        case 1:
                            m_position_effect = "401";
                            break;
                        case 2:
                            m_position_effect = "0";
                            break;
                        case 3:
                            m_position_effect = "1";
                            break;
                    }
                }

                // Once the list is filled, the tag of the current selection is kept so the rebuild
                // can restore it. Tags "10" and "11" are not kept; those items depend on side and
                // are never reselected by tag.
                if (ListPositionEffect.Count > 0 && _PositionEffectIndex >= 0 && ListPositionEffect.Count > _PositionEffectIndex)
                {
                    string positioneffect = ListPositionEffect[_PositionEffectIndex].Tag.ToString();
                    if ((positioneffect != "10") && (positioneffect != "11"))
                    {
                        m_position_effect = positioneffect;
                    }
                }


                // Reset now, before Clear is posted, so the text empties at once and the final
                // pass can tell that nothing has matched yet.
                PositionEffectIndex = -1;
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    ListPositionEffect.Clear();
                }));
                // Instrument info gives a ';'-separated list of flags, and each flag adds entries
                // below. An empty string adds the entries for both O and C.
                string str_PositionEffect = TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PositionEffect;
                string[] arr_PositionEffect = str_PositionEffect.Split(';');
                // Shared by every posted lambda. Each one assigns a fresh ComboBoxItem before
                // using it.
                ComboBoxItem item = null;
                // A or AC adds tags 4 and 401, in that order.
                if (arr_PositionEffect.Contains("A") || arr_PositionEffect.Contains("AC"))
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Tag = "4";
                        item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                        ListPositionEffect.Add(item);
                        // If the item matches the restored tag, it is selected as soon as it is
                        // added. IndexOf gives its position in the list built so far.
                        if (item.Tag.ToString() == m_position_effect)
                        {
                            PositionEffectIndex = ListPositionEffect.IndexOf(item);
                        }

                        item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Tag = "401";

                        item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                        ListPositionEffect.Add(item);
                        if (item.Tag.ToString() == m_position_effect)
                        {
                            PositionEffectIndex = ListPositionEffect.IndexOf(item);
                        }
                    }));
                }
                // O, or an empty flag string, adds tag 0.
                if (arr_PositionEffect.Contains("O") || str_PositionEffect == "")
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                     {
                         item = new ComboBoxItem();
                         item.FontSize = 13;
                         item.Tag = "0";
                         item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                         ListPositionEffect.Add(item);
                         if (item.Tag.ToString() == m_position_effect)
                         {
                             PositionEffectIndex = ListPositionEffect.IndexOf(item);
                         }
                     }));
                }
                if (arr_PositionEffect.Contains("C") || str_PositionEffect == "")
                {
                    // For symbols containing .SHFE. or .INE., the C flag adds tags 2 and 3. Any
                    // other symbol gets tag 1 instead.
                    if (this.Symbol.Contains(".SHFE.") || this.Symbol.Contains(".INE."))
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            item = new ComboBoxItem();
                            item.FontSize = 13;
                            item.Tag = "2";
                            item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(item);
                            if (item.Tag.ToString() == m_position_effect)
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(item);
                            }

                            item = new ComboBoxItem();
                            item.FontSize = 13;
                            item.Tag = "3";
                            item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(item);
                            if (item.Tag.ToString() == m_position_effect)
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(item);
                            }
                        }));
                    }
                    else
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            item = new ComboBoxItem();
                            item.FontSize = 13;
                            item.Tag = "1";
                            item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(item);
                            if (item.Tag.ToString() == m_position_effect)
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(item);
                            }
                        }));

                    }
                }
                // For symbols starting with TC.O.SSE. or TC.O.SZSE. that contain .C., one more
                // item is added according to side: Side 2 adds tag 10 and Side 1 adds tag 11.
                // These items are never compared with the restored tag.
                if (this.Symbol.StartsWith("TC.O.SSE.") || this.Symbol.StartsWith("TC.O.SZSE."))
                {
                    if (this.Symbol.Contains(".C."))
                    {
                        if (Side == 2)
                        {
                            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                item = new ComboBoxItem();
                                item.FontSize = 13;
                                item.Tag = "10";
                                item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                                ListPositionEffect.Add(item);
                            }));
                        }
                        if (Side == 1)
                        {
                            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                item = new ComboBoxItem();
                                item.FontSize = 13;
                                item.Tag = "11";
                                item.Content = I4Framework.Func.GetResource("PositionEffect.k" + item.Tag.ToString(), "").ToString();
                                ListPositionEffect.Add(item);
                            }));
                        }
                    }
                }


                // Read on this thread before posting, so the final pass closes over a fixed
                // string.
                string POSITION_EFFECT = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;


                // Runs after every posted addition. Example: the list holds tags 4, 401, 0 and 1,
                // with no restored match. POSITION_EFFECT "0" selects 401 at index 1, "1" selects
                // 4 at index 0, and any other value falls back to index 0. An empty list leaves
                // -1.
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if (ListPositionEffect.Count > 0)
                    {
                        if (PositionEffectIndex == -1)
                        {
                            foreach (ComboBoxItem positionEffectItem in ListPositionEffect)
                            {
                                if (POSITION_EFFECT == "0")
                                {
                                    if (positionEffectItem.Tag.ToString() == "401")
                                    {
                                        PositionEffectIndex = ListPositionEffect.IndexOf(positionEffectItem);
                                        break;
                                    }
                                }
                                else if (POSITION_EFFECT == "1")
                                {
                                    if (positionEffectItem.Tag.ToString() == "4")
                                    {
                                        PositionEffectIndex = ListPositionEffect.IndexOf(positionEffectItem);
                                        break;
                                    }
                                }
                            }
                        }
                        if (PositionEffectIndex == -1)
                        {
                            PositionEffectIndex = 0;
                        }
                    }
                    else
                    {
                        PositionEffectIndex = -1;
                    }
                    // A preset Order_PositionEffect wins over the choice above when some item
                    // carries its number as Tag. With no such item, the earlier choice stays.
                    if (this.Order_PositionEffect >= 0)
                    {
                        foreach (ComboBoxItem positionEffectItem in ListPositionEffect)
                        {
                            if (positionEffectItem.Tag.ToString() == Order_PositionEffect.ToString())
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(positionEffectItem);
                                break;
                            }
                        }
                    }
                }));
            }
            catch (System.Exception ex)
            {
                // Failures are only traced. Any dispatcher work already posted still runs.
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds ListSide as Buy then Sell and selects the entry for Side; it does not read
        /// Symbol. The Clear, fill and select steps are posted separately at ContextIdle and run in
        /// that order.
        /// </summary>
        private void SetSideBySymbol()
        {
            try
            {
                
                // -1 clears Order_SideTypeString and leaves Side untouched.
                SideIndex = -1;

                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    ListSide.Clear();
                }));
                ComboBoxItem item = null;
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    item = new ComboBoxItem();
                    item.FontSize = 13;
                    item.Tag = "Buy";
                    item.Content = I4Framework.Func.GetResource("StrategyOrder.SideType.Buy", "").ToString();
                    // brush_buy and brush_sell are null when the resource is missing or is not a
                    // SolidColorBrush.
                    item.Foreground = brush_buy;
                    ListSide.Add(item);

                    item = new ComboBoxItem();
                    item.FontSize = 13;
                    item.Tag = "Sell";
                    item.Content = I4Framework.Func.GetResource("StrategyOrder.SideType.Sell", "").ToString();
                    item.Foreground = brush_sell;
                    ListSide.Add(item);
                }));

                // Selection is its own posted step, run after the items exist, so the SideIndex
                // setter can read ListSide[0] or [1]. Setting index 0 or 1 writes back the same
                // Side, which the Side setter ignores, so no position-effect rebuild follows.
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    // Set to -1 first so that assigning 0 or 1 counts as a change and the setter
                    // refreshes the text.
                    SideIndex = -1;
                    if (Side == 1)
                    {
                        SideIndex = 0;
                    }
                    else if (Side == 2)
                    {
                        SideIndex = 1;
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds ListTimeInForce from dict_orderTypeMatrix for the order type that PriceType
        /// maps to, all inside one posted dispatcher action. If PriceType is unknown, or the matrix
        /// has no row for the mapped type, the list stays empty and the index stays -1.
        /// </summary>
        private void SetTimeInForceByOrderType()
        {
            try
            {
                TimeInForceIndex = -1;
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    ListTimeInForce.Clear();
                    string tabtag = "";
                    // Price types 0, 1, 2, 3 and 5 use the LIMIT row and 4 uses MARKET. Any other
                    // value leaves tabtag empty, so no entries are added.
                    switch (PriceType)
                    {
                        case 0: //"HIT"
                            tabtag = "LIMIT";
                            break;
                        case 1: //"JOIN"
                            tabtag = "LIMIT";
                            break;
                        case 2: //"Five"
                            tabtag = "LIMIT";
                            break;
                        case 3: //"UpperLowerLimit"
                            tabtag = "LIMIT";
                            break;
                        case 4: //"Market"
                            tabtag = "MARKET";
                            break;
                        case 5: //"MID"
                            tabtag = "LIMIT";
                            break;
                    }
                    if (!string.IsNullOrEmpty(tabtag))
                    {
                        if (dict_orderTypeMatrix.TryGetValue(tabtag, out List<string> list_timeinforce))
                        {
                            foreach (string str in list_timeinforce)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.FontSize = 13;
                                // Text codes become numeric tags; for example, a LIMIT row of
                                // [ROD, IOC] gives tags 1 and 2. An unlisted code leaves Tag null,
                                // so its resource key becomes "TimeInForce..Show" and the
                                // Order_TimeInForce match skips it.
                                switch (str)
                                {
                                    case "ROD":
                                        item.Tag = "1";
                                        break;
                                    case "IOC":
                                        item.Tag = "2";
                                        break;
                                    case "FOK":
                                        item.Tag = "3";
                                        break;
                                    case "GTC":
                                        item.Tag = "4";
                                        break;
                                    case "GTD":
                                        item.Tag = "5";
                                        break;
                                    case "OPG":
                                        item.Tag = "6";
                                        break;
                                    case "TFXQ":
                                        item.Tag = "8";
                                        break;
                                }
                                item.Content = I4Framework.Func.GetResource("TimeInForce." + item.Tag?.ToString() + ".Show", "").ToString();
                                ListTimeInForce.Add(item);
                            }
                        }
                        else if ((tabtag == "LAST") || (tabtag == "MID") || (tabtag == "HIT") || (tabtag == "JOIN"))
                        {
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                foreach (string str in dict_orderTypeMatrix["LIMIT"])
                                {
                                ComboBoxItem item = new ComboBoxItem();
                                item.FontSize = 13;
                                switch (str)
                                {
                                    case "ROD":
                                        item.Tag = "1";
                                        break;
                                    case "IOC":
                                        item.Tag = "2";
                                        break;
                                    case "FOK":
                                        item.Tag = "3";
                                        break;
                                    case "GTC":
                                        item.Tag = "4";
                                        break;
                                    case "GTD":
                                        item.Tag = "5";
                                        break;
                                    case "OPG":
                                        item.Tag = "6";
                                        break;
                                    case "TFXQ":
                                        item.Tag = "8";
                                        break;
                                }
                                item.Content = I4Framework.Func.GetResource("TimeInForce." + item.Tag?.ToString() + ".Show", "").ToString();
                                ListTimeInForce.Add(item);
                            }
                        }
                        }
                    }
                    // A collapsed blank item goes in at index 0, and index 1, the first real
                    // entry, is selected. Example: MARKET → [IOC] becomes [blank, IOC],
                    // TimeInForceIndex becomes 1, and the text comes from TimeInForce.2.Show.
                    if (ListTimeInForce.Count > 0)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.FontSize = 13;
                        item.Content = "";
                        item.Tag = "";
                        item.Visibility = Visibility.Collapsed;
                        ListTimeInForce.Insert(0, item);

                        TimeInForceIndex = 1;
                    }
                    else
                    {
                        TimeInForceIndex = -1;
                    }
                    // A preset Order_TimeInForce replaces the default selection when some item's
                    // Tag equals its number. The blank item's empty Tag never matches.
                    if (this.Order_TimeInForce >= 0)
                    {
                        foreach (ComboBoxItem item in ListTimeInForce)
                        {
                            if (item.Tag?.ToString() == this.Order_TimeInForce.ToString())
                            {
                                TimeInForceIndex = ListTimeInForce.IndexOf(item);
                                break;
                            }
                        }
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looked up once, when the type is first used, and shared by all rows.
        /// </summary>
        private static SolidColorBrush brush_buy = I4Framework.Func.GetResource("BuyFG", null) as SolidColorBrush;
        private static SolidColorBrush brush_sell = I4Framework.Func.GetResource("SellFG", null) as SolidColorBrush;

        /// <summary>
        /// Parses the account service's order-type string into dict_orderTypeMatrix. After
        /// upper-casing, the format is TYPE:TIF,TIF;TYPE:TIF. Example: "limit:rod,ioc;market:ioc;"
        /// gives LIMIT → [ROD, IOC] and MARKET → [IOC], and the empty piece after the last ';' is
        /// skipped. A piece with no ':' throws at st[1]; the catch traces it, and the dictionary
        /// keeps only the entries parsed so far, without the aliases.
        /// </summary>
        private void GetOrderTypeMatrix(string BrokerID, string AccountID, string Symbol)
        {
            try
            {
                // Cleared first so rows from an earlier account or symbol do not survive. An empty
                // Symbol leaves the dictionary empty.
                dict_orderTypeMatrix.Clear();
                if (!string.IsNullOrEmpty(Symbol))
                {
                    string orderTypeMatrix = StrategyOrder.StrategyOrderModule.AccountService.GetTimeInForce(BrokerID, AccountID, Symbol, 0);
                    string[] allOt = orderTypeMatrix.ToUpper().Split(';');
                    foreach (string ot in allOt)
                    {
                        if (ot != "")
                        {
                            string[] st = ot.Split(':');
                            List<string> list_timeinforce = (from order in st[1].Split(',') select order).ToList(); ;
                            // If a type name repeats, the later list overwrites the earlier one.
                            dict_orderTypeMatrix[st[0]] = list_timeinforce;
                        }
                    }
                }
                // HIT, JOIN and LAST all point at the same list instance as LIMIT.
                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    dict_orderTypeMatrix["HIT"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["JOIN"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each call starts a new background thread, so calls from the constructor and from
        /// BrokerAcc changes can overlap while rebuilding the same lists. Steps inside: resolve the
        /// account, set Account, rebuild position effects and sides. Then, only if there is an
        /// account, load the order-type matrix before rebuilding time in force, because that
        /// rebuild reads the matrix.
        /// </summary>
        public void UpdateAccount()
        {
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    Puzzle.Predefine.Domains.Services.Order.TradingAccount account = null;
                    // Matches BrokerAcc against BrokerId + "-" + AccountId over a snapshot of the
                    // shared account list. Example: "B1-A7" matches the account with BrokerId B1
                    // and AccountId A7. The loop does not break, so if several match, the last one
                    // wins.
                    if (!string.IsNullOrEmpty(BrokerAcc))
                    {
                        foreach (var candidate in Common.list_tradingAccount.ToList())
                        {
                            if (candidate.BrokerId + "-" + candidate.AccountId == BrokerAcc)
                            {
                                account = candidate;
                            }
                        }
                    }
                    // With no match, or an empty BrokerAcc, the account is looked up by symbol and
                    // spread flag instead. The null check below covers a null result.
                    if (account == null)
                    {
                        account = Common.GetAccount(Symbol, IsSpread);
                    } 
                    Account = account;



                    SetPositionEffectBySymbol();
                    SetSideBySymbol();

                    if (Account != null)
                    {
                        GetOrderTypeMatrix(Account.BrokerId, Account.AccountId, Symbol);
                        SetTimeInForceByOrderType();
                    }
                    else
                    {
                        // Without an account there is no matrix, so the time-in-force list is
                        // emptied and deselected on the UI thread.
                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            ListTimeInForce.Clear();
                            TimeInForceIndex = -1;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged. Anything already applied, such as Account or posted
                    // list work, stays in place.
                    TCoreAPI.Logger.Exception(this, ex);
                }
            })).Start(); 


        }
    }
}
