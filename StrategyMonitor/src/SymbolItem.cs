/*
 * Holds one order leg of a strategy as a WPF-bindable row: its order settings, quote strings, fill
 * quantities and execution state, with each setter raising PropertyChanged only when the value
 * changes. Setters whose values feed computed properties (Status, the *String views,
 * EnableCancel/EnableChase/EnableResend, GroupName) also raise notifications under those names so
 * bound views re-read them. UpdateAccount ties the account settings together. It splits
 * BrokerAccount into Order_BrokerID/Order_Account when both are empty, looks up a TradingAccount,
 * and rebuilds the position-effect and time-in-force combo lists from instrument info and the
 * broker's order-type matrix. Those rebuilds are queued on the owning view's Dispatcher at
 * ContextIdle, so list contents and selected indexes change later than the call that requested
 * them. The constructor also registers for a per-strategy rename message that OnFrameworkMessageEx
 * turns into a new Strategy name.
 */
using I4Framework;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using StrategyMonitor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;

namespace StrategyMonitor
{
    public class SymbolItem : INotifyPropertyChanged
    {
        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, or does nothing when no handler is attached.
        /// The name must match a public property for bindings to refresh, so several setters also
        /// pass the names of dependent, computed properties.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Property

        /// <summary>
        /// Used only for its Dispatcher, to queue the combo-list rebuilds and index selection on
        /// the UI thread.
        /// </summary>
        StrategyMonitorView view;


        /// <summary>
        /// Public field with a default of 1; writing it directly bypasses the RowBG setter and
        /// raises no notification.
        /// </summary>
        public int _RowBG = 1;

        /// <summary>
        /// Public field behind Index; direct writes skip the change notification.
        /// </summary>
        public int _Index;
        private bool _IsSpread;
        private string _Strategy;
        private string _StrategyTime;
        private string _StrategyGuid;
        private string _OrderGuid;
        private string _Symbol;
        private string _ProductName;
        private int _PriceType;
        /// <summary>
        /// Defaults to 1; the constructor stores the absolute value of the quantity it is given.
        /// </summary>
        private int _Qty = 1;
        private int _Side;
        private string _ColorStrategy = "#ffffff";
        private int _ColorSide;
        private bool _EnableSliced = true;
        private bool _Selected = false;
        private bool _Enable = true;
        private string _Price;
        private string _TradingPrice;

        private string _Bid;
        private string _Ask;
        private string _MID;
        private string _AvgPrice;
        private string _OrderPrice;
        private int _CumQty;
        private int _LeavesQty;
        /// <summary>
        /// Starts as the enum value cast from -1.
        /// </summary>
        private OrderState _OrderState = (OrderState)(-1);
        /// <summary>
        /// -1 is the value that CumQtyString, LeavesQtyString, Status, EnableCancel and EnableChase
        /// test for before any execution report has been applied.
        /// </summary>
        private int _ExecType = -1;
        /// <summary>
        /// Starts at -1; the ExecType setter later maps execution types onto colour codes 0 to 4.
        /// </summary>
        private int _ColorExecType = -1;

        private int[] error_exectype = { 8, 10 };
        private bool _EnablePrice = true;
        private bool _EnablePositionEffect = true;
        private bool _EnableTIF = true;
        private bool _EnableSide = true;
        private string _BrokerAccount;
        private DateTime _OriSendOrderTime;
        private DateTime _SendOrderTime;
        private DateTime _TransactDateTime;

        private TradingAccount _Account;
        private int _PositionEffectIndex;
        private int _TimeInForceIndex;
        /// <summary>
        /// Time-in-force choices for a combo box; each item's Tag holds the code as a string. It is
        /// rebuilt in place by SetTimeInForceByOrderType, and its first item is a hidden blank
        /// placeholder whenever the list is not empty.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listTimeInForce = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// Position-effect choices; each item's Tag holds a code string such as "0", "1" or "401",
        /// set by SetPositionEffectBySymbol.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listPositionEffect = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// Maps an upper-case order-type name (for example LIMIT or MARKET) to the time-in-force
        /// names allowed for it. GetOrderTypeMatrix fills it and SetTimeInForceByOrderType reads
        /// it.
        /// </summary>
        private Dictionary<string, List<String>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// The Order_* fields hold the chosen routing settings. An empty string or -1 means not set
        /// yet; UpdateAccount fills the broker and account only when both strings are empty.
        /// </summary>
        private string _Order_BrokerID = "";
        private string _Order_Account = "";
        private int _Order_TimeInForce = -1;
        private int _Order_PriceType = -1;
        private int _Order_PositionEffect = -1;

        /// <summary>
        /// Initially refers to this item itself.
        /// </summary>
        private object _dataObj = null;

        #endregion
        /// <summary>
        /// Copies the order parameters into fields, seeds the times, colours and Order_* settings,
        /// and resolves the account through UpdateAccount. It then queues a dispatcher task that
        /// selects the combo entries matching pe and tif, and registers for rename messages. A qty
        /// of -5 is stored as 5.
        /// </summary>
        public SymbolItem(StrategyMonitorView view, string strategyguid, string orderguid, string symbol, int qty, int pricetype, bool enablesliced, string strategy, string strategyTime, int side, int pe, int tif, bool isSpread, string oriSendTime, string brokerAcc)
        {
            _dataObj = this;
            this.view = view;

            this._Symbol = symbol;
            this._Qty = Math.Abs(qty);
            this._Side = side;
            this._PriceType = pricetype;
            this._EnableSliced = enablesliced;
            this._StrategyGuid = strategyguid;
            this._OrderGuid = orderguid;
            this._Strategy = strategy;
            this._StrategyTime = strategyTime;
            this._IsSpread = isSpread;
            // StrategyTime seeds both SendOrderTime and TransactDateTime. If the text does not
            // parse, both keep the default DateTime, and OriSendOrderTime likewise stays default
            // when oriSendTime fails to parse.
            if (DateTime.TryParse(_StrategyTime, out DateTime dt))
            {
                this._SendOrderTime = dt;
                this._TransactDateTime = dt;
            }
            if (DateTime.TryParse(oriSendTime, out DateTime dt2))
            {
                this._OriSendOrderTime = dt2;
            }
            this._BrokerAccount = brokerAcc;
            // The display name comes from the symbol through Util, not from a constructor
            // argument.
            this._ProductName = Util.GetSymbolName(this._Symbol);

            // Side 1 gets colour code 3 and side 2 gets 4; any other side leaves ColorSide at 0.
            if (this._Side == 1)
            {
                ColorSide = 3;
            }
            else if (this._Side == 2)
            {
                ColorSide = 4;
            }

            // These go through the property setters, so they notify their *String views whenever
            // the value differs from the initial -1. They must be set before UpdateAccount,
            // because the time-in-force rebuild it queues selects the entry matching
            // Order_TimeInForce. The PriceType field was written directly above, so its setter's
            // list and price refresh does not run here.
            Order_PriceType = pricetype;
            Order_TimeInForce = tif;
            Order_PositionEffect = pe;

            // At this point both Order_BrokerID and Order_Account are empty, so UpdateAccount
            // derives them from brokerAcc before looking up the account.
            UpdateAccount();

            // Symbols starting with "TC.S" never offer a position-effect choice; the ExecType
            // setter and Order_PositionEffectString apply the same prefix rule.
            if (this._Symbol.StartsWith("TC.S"))
            {
                this._EnablePositionEffect = false;
            }

            // Queued at the same ContextIdle priority as the list rebuilds started by
            // UpdateAccount, and after them, so it runs once those lists are filled and the loops
            // can find the matching Tag. If no item matches, the index chosen by the rebuild
            // stays.
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                foreach (ComboBoxItem cbi in this.ListPositionEffect)
                {
                    // Position-effect items always get a Tag, so no null check is used here,
                    // unlike the time-in-force loop below, where an unrecognised name leaves Tag
                    // null.
                    if (cbi.Tag.ToString() == pe.ToString())
                    {
                        this.PositionEffectIndex = this.ListPositionEffect.IndexOf(cbi);
                        break;
                    }
                }

                foreach (ComboBoxItem cbi in this.ListTimeInForce)
                {
                    if (cbi.Tag?.ToString() == tif.ToString())
                    {
                        this.TimeInForceIndex = this.ListTimeInForce.IndexOf(cbi);
                        break;
                    }
                }
            }));

            // The group string is built from the strategy GUID, and OnFrameworkMessageEx compares
            // against the same string, so each item reacts only to renames of its own strategy.
            Func.RegisterMessage(this, "OrderSetting_ChangeName_" + _StrategyGuid, false);
        }

        /// <summary>
        /// When the group matches this item's StrategyGuid, MsgData's text becomes the new
        /// Strategy, which also refreshes GroupName. MsgData must be non-null for a matching group,
        /// since ToString is called on it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OrderSetting_ChangeName_" + StrategyGuid)
            {
                string new_name = MsgData.ToString();

                Strategy = new_name;
            }
        }

        #region Propetry

        /// <summary>
        /// Always empty; assignments are ignored.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        public int Index
        {
            get
            {
                return this._Index;
            }
            set
            {
                if (this._Index == value)
                    return;

                _Index = value;
                Notify("Index");
            }
        }
        public int RowBG
        {
            get
            {
                return this._RowBG;
            }
            set
            {
                if (this._RowBG == value)
                    return;

                this._RowBG = value;
                this.Notify("RowBG");
            }
        }
        public bool IsSpread
        {
            get
            {
                return this._IsSpread;
            }
            set
            {
                if (this._IsSpread == value)
                    return;

                this._IsSpread = value;
                this.Notify("IsSpread");
            }
        }
        /// <summary>
        /// Also notifies GroupName, because GroupName returns Strategy.
        /// </summary>
        public string Strategy
        {
            get
            {
                return this._Strategy;
            }
            set
            {
                if (this._Strategy == value)
                    return;

                this._Strategy = value;
                this.Notify("Strategy");
                this.Notify("GroupName");
            }
        }
        /// <summary>
        /// Notifies GroupName as well as StrategyTime when the text changes.
        /// </summary>
        public string StrategyTime
        {
            get
            {
                return this._StrategyTime;
            }
            set
            {
                if (this._StrategyTime == value)
                    return;

                this._StrategyTime = value;
                this.Notify("StrategyTime");
                this.Notify("GroupName");
            }
        }
        /// <summary>
        /// Returns Strategy; the setter ignores assignments, so the value follows Strategy.
        /// </summary>
        public string GroupName
        {
            get { return Strategy; }
            set { }
        }
        public string StrategyGuid
        {
            get
            {
                return this._StrategyGuid;
            }
            set
            {
                if (this._StrategyGuid == value)
                    return;

                this._StrategyGuid = value;
                this.Notify("StrategyGuid");
            }
        }
        public string OrderGuid
        {
            get
            {
                return this._OrderGuid;
            }
            set
            {
                if (this._OrderGuid == value)
                    return;

                this._OrderGuid = value;
                this.Notify("OrderGuid");
            }
        }
        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if (this._Symbol == value)
                    return;

                this._Symbol = value;
                this.Notify("Symbol");
            }
        }

        public string ProductName
        {
            get
            {
                return this._ProductName;
            }
            set
            {
                if (this._ProductName == value)
                    return;

                this._ProductName = value;
                this.Notify("ProductName");
            }
        }

        /// <summary>
        /// After a change it queues a rebuild of the time-in-force list for the new order type,
        /// then at once copies the matching quote string into Price through SetPriceByOrderType.
        /// </summary>
        public int PriceType
        {
            get
            {
                return this._PriceType;
            }
            set
            {
                if (this._PriceType == value)
                    return;

                this._PriceType = value;
                this.Notify("PriceType");

                SetTimeInForceByOrderType();
                SetPriceByOrderType();

            }
        }

        public int Qty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                if (this._Qty == value)
                    return;

                this._Qty = value;
                this.Notify("Qty");
            }
        }
        /// <summary>
        /// Besides notifying SideString, it recolours the row using the same 1-to-3 and 2-to-4
        /// mapping as the constructor; other values keep the previous colour.
        /// </summary>
        public int Side
        {
            get
            {
                return this._Side;
            }
            set
            {
                if (this._Side == value)
                    return;

                this._Side = value;
                this.Notify("Side");
                this.Notify("SideString");

                if (this._Side == 1)
                {
                    ColorSide = 3;
                }
                else if (this._Side == 2)
                {
                    ColorSide = 4;
                }
            }
        }
        /// <summary>
        /// Side 1 shows the Buy resource text; every other value, including 0, shows the Sell text.
        /// </summary>
        public string SideString
        {
            get
            {
                return this.Side == 1 ? I4Framework.Func.GetResource("StrategyMonitor.Buy", "Buy").ToString() : I4Framework.Func.GetResource("StrategyMonitor.Sell", "Sell").ToString();
            }
            set
            {

            }
        }

        public string ColorStrategy
        {
            get
            {
                return this._ColorStrategy;
            }
            set
            {
                if (this._ColorStrategy == value)
                    return;

                this._ColorStrategy = value;
                this.Notify("ColorStrategy");
            }
        }

        public int ColorSide
        {
            get
            {
                return this._ColorSide;
            }
            set
            {
                if (this._ColorSide == value)
                    return;

                this._ColorSide = value;
                this.Notify("ColorSide");
            }
        }

        public bool EnableSliced
        {
            get
            {
                return this._EnableSliced;
            }
            set
            {
                if (this._EnableSliced == value)
                    return;

                this._EnableSliced = value;
                this.Notify("EnableSliced");
            }
        }

        public bool Selected
        {
            get
            {
                return this._Selected;
            }
            set
            {
                if (this._Selected == value)
                    return;

                this._Selected = value;
                this.Notify("Selected");
            }
        }
        public bool Enable
        {
            get
            {
                return this._Enable;
            }
            set
            {
                if (this._Enable == value)
                    return;

                this._Enable = value;
                this.Notify("Enable");
            }
        }
        /// <summary>
        /// Holds the price as text; SetPriceByOrderType copies Bid, Ask, MID or TradingPrice into
        /// it without parsing.
        /// </summary>
        public string Price
        {
            get
            {
                return this._Price;
            }
            set
            {
                if (this._Price == value)
                    return;

                this._Price = value;
                this.Notify("Price");
            }
        }
        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice == value)
                    return;

                this._TradingPrice = value;
                this.Notify("TradingPrice");
            }
        }

        /// <summary>
        /// Quote values are kept as strings and only copied, never compared numerically, in this
        /// class.
        /// </summary>
        public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid == value)
                    return;

                this._Bid = value;
                this.Notify("Bid");
            }
        }
        public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                if (this._Ask == value)
                    return;

                this._Ask = value;
                this.Notify("Ask");
            }
        }
        public string MID
        {
            get
            {
                return this._MID;
            }
            set
            {
                if (this._MID == value)
                    return;

                this._MID = value;
                this.Notify("MID");
            }
        }
        public string AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice == value)
                    return;

                this._AvgPrice = value;
                this.Notify("AvgPrice");
            }
        }
        public string OrderPrice
        {
            get
            {
                return this._OrderPrice;
            }
            set
            {
                if (this._OrderPrice == value)
                    return;

                this._OrderPrice = value;
                this.Notify("OrderPrice");
            }
        }
        /// <summary>
        /// The change is also announced for CumQtyString and the three Enable* action flags, which
        /// read CumQty.
        /// </summary>
        public int CumQty
        {
            get
            {
                return this._CumQty;
            }
            set
            {
                if (this._CumQty == value)
                    return;

                this._CumQty = value;
                this.Notify("CumQty");

                Notify(nameof(CumQtyString));
                Notify(nameof(EnableCancel));
                Notify(nameof(EnableChase));
                Notify(nameof(EnableResend));
            }
        }
        /// <summary>
        /// Blank before any execution report (ExecType -1) and when nothing has been filled. For
        /// example, ExecType 0 with CumQty 3 shows "3".
        /// </summary>
        public string CumQtyString
        {
            get
            {
                if (ExecType == -1)
                    return "";

                if (CumQty == 0)
                    return "";

                return this.CumQty.ToString();
            }
            set { }
        }
        /// <summary>
        /// Like CumQty, a change also refreshes LeavesQtyString and the Cancel, Chase and Resend
        /// flags.
        /// </summary>
        public int LeavesQty
        {
            get
            {
                return this._LeavesQty;
            }
            set
            {
                if (this._LeavesQty == value)
                    return;

                this._LeavesQty = value;
                this.Notify("LeavesQty");

                Notify(nameof(LeavesQtyString));
                Notify(nameof(EnableCancel));
                Notify(nameof(EnableChase));
                Notify(nameof(EnableResend));
            }
        }
        /// <summary>
        /// Blank before any execution report or when LeavesQty is 0; otherwise the number as text.
        /// </summary>
        public string LeavesQtyString
        {
            get
            {
                if (ExecType == -1)
                    return "";

                if (LeavesQty == 0)
                    return "";

                return this.LeavesQty.ToString();
            }
            set { }
        }
        /// <summary>
        /// A new state also refreshes the three Enable* action flags, which all test for Filled.
        /// </summary>
        public OrderState OrderState
        {
            get
            {
                return this._OrderState;
            }
            set
            {
                if (this._OrderState == value)
                    return;

                this._OrderState = value;
                this.Notify("OrderState");
                this.Notify("EnableCancel");
                this.Notify("EnableChase");
                this.Notify("EnableResend");
            }
        }
        /// <summary>
        /// Setting a new value refreshes Status and the action flags, then recomputes the row
        /// colour, row enablement and which order fields can be edited. The steps run in a fixed
        /// order, so a later step overrides an earlier one.
        /// </summary>
        public int ExecType
        {
            get
            {
                return this._ExecType;
            }
            set
            {
                if (this._ExecType == value)
                    return;

                this._ExecType = value;
                this.Notify("ExecType");
                this.Notify("Status");
                this.Notify(nameof(EnableCancel));
                this.Notify(nameof(EnableChase));
                this.Notify(nameof(EnableResend));

                // First mapping: 2, 7, 10 and 12 give colour 0, 0 gives 1, 3 gives 2, 13 gives 4,
                // and anything else gives 3.
                if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                    ColorExecType = 0;
                else if (_ExecType == 0)
                    ColorExecType = 1;
                else if (_ExecType == 3)
                    ColorExecType = 2;
                else if (_ExecType == 13)
                    ColorExecType = 4;
                else
                    ColorExecType = 3;

                // Second mapping overrides the first for -1 and 100 to 103. For example, 100 first
                // falls to the else branch (3) and then becomes 1, while 101 becomes 0.
                if (_ExecType == -1)
                    ColorExecType = 3;
                else if (_ExecType == 100)
                    ColorExecType = 1;
                else if (_ExecType == 101)
                    ColorExecType = 0;
                else if (_ExecType == 102)
                    ColorExecType = 2;
                else if (_ExecType == 103)
                    ColorExecType = 1;



                // Types 100, 102 and 103 disable the row and clear its selection. Any other type
                // re-enables the row, but Selected is not restored.
                if (_ExecType == 102 || _ExecType == 100 || _ExecType == 103)
                {
                    this.Enable = false;
                    this.Selected = false;
                }
                else
                {
                    this.Enable = true;
                }

                // With no execution report (-1), all order fields are editable. Type 101 keeps
                // price and time-in-force editable but locks side and position effect. Every other
                // type locks all four fields.
                if (ExecType == -1)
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

                // Runs last, so the "TC.S" rule overrides the editability chosen above.
                if (this.Symbol.StartsWith("TC.S"))
                {
                    EnablePositionEffect = false;
                }
            }
        }
        /// <summary>
        /// For -1 and for 100 and above, the text comes from the resource
        /// "StrategyMonitor.ExecType.&lt;n&gt;". Its fallback is the number, except for 103, which
        /// falls back to a fixed text. Below 100, the text is the number followed by TCoreAPI's
        /// description, for example "2: " plus the text for 2.
        /// </summary>
        public string Status
        {
            get
            {
                if (ExecType == -1 || ExecType >= 100)
                {
                    if (ExecType == 103)
                        return I4Framework.Func.GetResource("StrategyMonitor.ExecType." + ExecType.ToString(), "运行中").ToString();
                    else
                        return I4Framework.Func.GetResource("StrategyMonitor.ExecType." + ExecType.ToString(), ExecType.ToString()).ToString();
                }
                else
                    return ExecType.ToString() + ": " + TCoreAPI.Trade.GetExecTypeText(ExecType);
            }
            // Assignments are ignored; the value always comes from ExecType.
            set { }
        }
        public int ColorExecType
        {
            get
            {
                return this._ColorExecType;
            }
            set
            {
                if (this._ColorExecType == value)
                    return;

                this._ColorExecType = value;
                this.Notify("ColorExecType");
            }
        }

        /// <summary>
        /// Writes a debug log entry on every evaluation, so each binding refresh logs. It returns
        /// false with no report yet or when Filled, and true only when quantity is still open and
        /// the type is neither 100 nor 101. For example, ExecType 0, LeavesQty 2 and an unfilled
        /// state give true.
        /// </summary>
        public bool EnableCancel
        {
            get
            {
                Logger.Debug(this, "[EnableCancel] Symbol=" + Symbol + " ExecType=" + ExecType.ToString() + " OrderState=" + OrderState.ToString() + " LeavesQty=" + LeavesQty.ToString());

                if (ExecType == -1)
                    return false;

                if (OrderState == OrderState.Filled)
                    return false;

                if (LeavesQty > 0 && ExecType != 100 && ExecType != 101)
                    return true;

                return false;
            }
            set { }
        }
        /// <summary>
        /// Same decision rule as EnableCancel, without the logging.
        /// </summary>
        public bool EnableChase
        {
            get
            {
                if (ExecType == -1)
                    return false;

                if (OrderState == OrderState.Filled)
                    return false;

                if (LeavesQty > 0 && ExecType != 100 && ExecType != 101)
                    return true;

                return false;
            }
            set { }
        }
        /// <summary>
        /// True only when nothing is left open, less than Qty has been filled, and the state is not
        /// Filled. For example, Qty 5, CumQty 2 and LeavesQty 0 give true. A new item with no
        /// report (LeavesQty 0, CumQty 0, Qty 1) also gives true unless its state equals Filled.
        /// </summary>
        public bool EnableResend
        {
            get
            {
                if (LeavesQty > 0)
                    return false;

                if (CumQty >= Qty)
                    return false;

                if (OrderState == OrderState.Filled) // 成交了
                    return false;

                if (LeavesQty > 0 && ExecType != 101)
                    return false;

                return true;
            }
            set { }
        }

        /// <summary>
        /// Editability flags for the order fields, driven by the ExecType setter;
        /// EnablePositionEffect is also cleared for "TC.S" symbols.
        /// </summary>
        public bool EnablePrice
        {
            get
            {
                return this._EnablePrice;
            }
            set
            {
                if (this._EnablePrice == value)
                    return;

                this._EnablePrice = value;
                this.Notify(nameof(EnablePrice));
            }
        }

        public bool EnablePositionEffect
        {
            get
            {
                return this._EnablePositionEffect;
            }
            set
            {
                if (this._EnablePositionEffect == value)
                    return;

                this._EnablePositionEffect = value;
                this.Notify(nameof(EnablePositionEffect));
            }
        }

        public bool EnableTIF
        {
            get
            {
                return this._EnableTIF;
            }
            set
            {
                if (this._EnableTIF == value)
                    return;

                this._EnableTIF = value;
                this.Notify(nameof(EnableTIF));
            }
        }

        public bool EnableSide
        {
            get
            {
                return this._EnableSide;
            }
            set
            {
                if (this._EnableSide == value)
                    return;

                this._EnableSide = value;
                this.Notify(nameof(EnableSide));
            }
        }
        public string BrokerAccount
        {
            get
            {
                return this._BrokerAccount;
            }
            set
            {
                if (this._BrokerAccount == value)
                    return;

                this._BrokerAccount = value;
                this.Notify(nameof(BrokerAccount));
            }
        }

        /// <summary>
        /// Also notifies GroupName when the time changes.
        /// </summary>
        public DateTime OriSendOrderTime
        {
            get
            {
                return _OriSendOrderTime;
            }
            set
            {
                if (_OriSendOrderTime == value)
                    return;

                _OriSendOrderTime = value;
                Notify(nameof(OriSendOrderTime));
                Notify(nameof(GroupName));
            }
        }


        public DateTime SendOrderTime
        {
            get
            {
                return _SendOrderTime;
            }
            set
            {
                if (_SendOrderTime == value)
                    return;

                _SendOrderTime = value;
                Notify(nameof(SendOrderTime));
            }
        }
        public DateTime TransactDateTime
        {
            get
            {
                return _TransactDateTime;
            }
            set
            {
                if (_TransactDateTime == value)
                    return;

                _TransactDateTime = value;
                Notify(nameof(TransactDateTime));
            }
        }

        /// <summary>
        /// Set by UpdateAccount from Common.GetAccount. When it comes back null, the time-in-force
        /// list is emptied instead of rebuilt.
        /// </summary>
        public TradingAccount Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account == value)
                    return;

                _Account = value;
                Notify(nameof(Account));
            }
        }

        /// <summary>
        /// Index into ListPositionEffect; the code uses -1 for no selection while the list is being
        /// rebuilt or when it is empty.
        /// </summary>
        public int PositionEffectIndex
        {
            get
            {
                return _PositionEffectIndex;
            }
            set
            {
                if (_PositionEffectIndex == value)
                    return;

                _PositionEffectIndex = value;
                Notify(nameof(PositionEffectIndex));
            }
        }

        /// <summary>
        /// Index into ListTimeInForce, where index 0 is the hidden blank placeholder whenever the
        /// list has items.
        /// </summary>
        public int TimeInForceIndex
        {
            get
            {
                return _TimeInForceIndex;
            }
            set
            {
                if (_TimeInForceIndex == value)
                    return;

                _TimeInForceIndex = value;
                Notify(nameof(TimeInForceIndex));
            }
        }

        /// <summary>
        /// The setter replaces the whole collection and notifies; the rebuild methods instead clear
        /// and refill the current instance.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTimeInForce
        {
            get
            {
                return _listTimeInForce;
            }
            set
            {
                if (_listTimeInForce == value)
                    return;

                _listTimeInForce = value;
                Notify(nameof(ListTimeInForce));
            }
        }

        public ObservableCollection<ComboBoxItem> ListPositionEffect
        {
            get
            {
                return _listPositionEffect;
            }
            set
            {
                if (_listPositionEffect == value)
                    return;

                _listPositionEffect = value;
                Notify(nameof(ListPositionEffect));
            }
        }
        /// <summary>
        /// A new broker ID triggers UpdateAccount. If Order_Account is still empty at that moment,
        /// that call returns without refreshing.
        /// </summary>
        public string Order_BrokerID
        {
            get
            {
                return _Order_BrokerID;
            }
            set
            {
                if (_Order_BrokerID == value)
                    return;

                _Order_BrokerID = value;
                Notify(nameof(Order_BrokerID));

                UpdateAccount();
            }
        }
        /// <summary>
        /// A new account triggers UpdateAccount, which refreshes the TradingAccount and both combo
        /// lists once Order_BrokerID is also set.
        /// </summary>
        public string Order_Account
        {
            get
            {
                return _Order_Account;
            }
            set
            {
                if (_Order_Account == value)
                    return;

                _Order_Account = value;
                Notify(nameof(Order_Account));

                UpdateAccount();
            }

        }
        /// <summary>
        /// Changing it only updates the display string. The combo index follows it only when
        /// SetTimeInForceByOrderType next rebuilds the list.
        /// </summary>
        public int Order_TimeInForce
        {
            get
            {
                return _Order_TimeInForce;
            }
            set
            {
                if (_Order_TimeInForce == value)
                    return;

                _Order_TimeInForce = value;

                Notify(nameof(Order_TimeInForce));
                Notify(nameof(Order_TimeInForceString));
            }
        }

        /// <summary>
        /// Separate from PriceType: only the display string reads it here, and it does not trigger
        /// the list or price refresh that PriceType does.
        /// </summary>
        public int Order_PriceType
        {
            get
            {
                return _Order_PriceType;
            }
            set
            {
                if (_Order_PriceType == value)
                    return;
                _Order_PriceType = value;

                Notify(nameof(Order_PriceType));
                Notify(nameof(Order_PriceTypeString));
            }
        }

        public int Order_PositionEffect
        {
            get
            {
                return _Order_PositionEffect;
            }
            set
            {
                if (_Order_PositionEffect == value)
                    return;

                _Order_PositionEffect = value;

                Notify(nameof(Order_PositionEffect));
                Notify(nameof(Order_PositionEffectString));
            }
        }

        /// <summary>
        /// Maps codes 0 to 5 to localised labels (HIT, JOIN, Five, UpperLowerLimit, Market, MID)
        /// with English fallbacks. Any other code, including the unset -1, is shown as its number;
        /// for example, 7 shows "7".
        /// </summary>
        public string Order_PriceTypeString
        {
            get
            {
                string PriceTypeStr = "";

                switch (Order_PriceType)
                {
                    case 0:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.Hit", "HIT").ToString();
                        break;
                    case 1:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.Join", "JOIN").ToString();
                        break;
                    case 2:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.Five", "Five").ToString();
                        break;
                    case 3:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.UpperLowerLimit", "UpperLowerLimit").ToString();
                        break;
                    case 4:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.Market", "Market").ToString();
                        break;
                    case 5:
                        PriceTypeStr = I4Framework.Func.GetResource( "StrategySetting.PriceType.MID", "MID").ToString();
                        break;
                    default:
                        PriceTypeStr = Order_PriceType.ToString();
                        break;
                }

                return PriceTypeStr;
            }
            set
            {

            }
        }

        /// <summary>
        /// Blank for "TC.S" symbols; otherwise the resource "PositionEffect.k&lt;n&gt;", falling
        /// back to the number.
        /// </summary>
        public string Order_PositionEffectString
        {
            get
            {
                if (Symbol.StartsWith("TC.S"))
                    return "";

                return I4Framework.Func.GetResource("PositionEffect.k" + Order_PositionEffect.ToString(), Order_PositionEffect.ToString()).ToString();
            }
            set
            {
            }
        }
        /// <summary>
        /// Looks up "TimeInForce.&lt;n&gt;.Show", falling back to the number, so the unset value
        /// shows "-1" unless a resource exists for it.
        /// </summary>
        public string Order_TimeInForceString
        {
            get
            {
                return I4Framework.Func.GetResource("TimeInForce." + Order_TimeInForce.ToString() + ".Show", Order_TimeInForce.ToString()).ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Refers to this item unless replaced through the setter.
        /// </summary>
        public object dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                if (_dataObj == value)
                    return;

                _dataObj = value;
                Notify(nameof(dataObj));
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// Rebuilds ListPositionEffect from the instrument's position-effect codes, separated by
        /// ';'. Trade preferences then pick the default entry. The try/catch only covers queuing
        /// the work; an exception inside the delegate is raised on the dispatcher, not caught here.
        /// </summary>
        private void SetPositionEffectBySymbol()
        {
            try
            {
                // Cleared immediately so the bound selection is empty until the queued rebuild
                // runs.
                PositionEffectIndex = -1;

                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    ListPositionEffect.Clear();
                    string PEs = Util.GetInstrumentInfo(Symbol).PositionEffect;
                    string[] aPE = PEs.Split(';');

                    ComboBoxItem cbi = null;

                    // "A" or "AC" adds tags 4 and 401, in that order.
                    if (aPE.Contains("A") || aPE.Contains("AC"))
                    {
                        cbi = new ComboBoxItem();
                        cbi.FontSize = 13;
                        cbi.Tag = "4";
                        cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                        ListPositionEffect.Add(cbi);

                        cbi = new ComboBoxItem();
                        cbi.FontSize = 13;
                        cbi.Tag = "401";
                        cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                        ListPositionEffect.Add(cbi);
                    }
                    // An empty code string splits to a single empty entry. It is handled by the
                    // explicit PEs == "" checks, which add the open item and the close items.
                    if (aPE.Contains("O") || PEs == "")
                    {
                        cbi = new ComboBoxItem();
                        cbi.FontSize = 13;
                        cbi.Tag = "0";
                        cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                        ListPositionEffect.Add(cbi);
                    }
                    if (aPE.Contains("C") || PEs == "")
                    {
                        // SHFE and INE symbols get close tags 2 and 3; all other symbols get the
                        // single close tag 1.
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            cbi = new ComboBoxItem();
                            cbi.FontSize = 13;
                            cbi.Tag = "2";
                            cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(cbi);

                            cbi = new ComboBoxItem();
                            cbi.FontSize = 13;
                            cbi.Tag = "3";
                            cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(cbi);
                        }
                        else
                        {
                            cbi = new ComboBoxItem();
                            cbi.FontSize = 13;
                            cbi.Tag = "1";
                            cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                            ListPositionEffect.Add(cbi);
                        }
                    }

                    // For SSE or SZSE option symbols containing ".C.", side 2 adds tag 10 and side
                    // 1 adds tag 11. The list is built from Side at the time the delegate runs.
                    if (Symbol.StartsWith("TC.O.SSE.") || Symbol.StartsWith("TC.O.SZSE."))
                    {
                        if (Symbol.Contains(".C."))
                        {
                            if (Side == 2)
                            {
                                cbi = new ComboBoxItem();
                                cbi.FontSize = 13;
                                cbi.Tag = "10";
                                cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                                ListPositionEffect.Add(cbi);
                            }
                            if (Side == 1)
                            {
                                cbi = new ComboBoxItem();
                                cbi.FontSize = 13;
                                cbi.Tag = "11";
                                cbi.Content = I4Framework.Func.GetResource("PositionEffect.k" + cbi.Tag.ToString(), "").ToString();
                                ListPositionEffect.Add(cbi);
                            }
                        }
                    }

                    PositionEffectIndex = -1;
                    // A preference of "0" selects tag 401 and "1" selects tag 4, stopping at the
                    // first match. For example, codes "A" with preference "1" give items 4 and
                    // 401, and index 0 is selected.
                    string OPEN_PE = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).POSITION_EFFECT;
                    if (ListPositionEffect.Count > 0)
                    {
                        foreach (ComboBoxItem cbi2 in ListPositionEffect)
                        {
                            if (OPEN_PE == "0" && cbi2.Tag.ToString() == "401")
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(cbi2);
                                break;
                            }
                            else if (OPEN_PE == "1" && cbi2.Tag.ToString() == "4")
                            {
                                PositionEffectIndex = ListPositionEffect.IndexOf(cbi2);
                                break;
                            }
                        }

                        // With no preference match, the first entry is chosen. For example, codes
                        // "O;C" on a ".SHFE." symbol give tags 0, 2 and 3, and index 0 is
                        // selected.
                        if (PositionEffectIndex == -1)
                        {
                            PositionEffectIndex = 0;
                        }
                    }
                    else
                    {
                        PositionEffectIndex = -1;
                    }
                }));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Copies a quote string into Price according to PriceType. Type 0 uses Ask for side 1 and
        /// Bid otherwise, type 1 the reverse, type 5 uses MID, and type 4 uses TradingPrice. Types
        /// 2 and 3, and any other value, leave Price unchanged. For example, PriceType 1 on side 2
        /// copies Ask.
        /// </summary>
        private void SetPriceByOrderType()
        {
            switch (PriceType)
            {
                case 0:
                    if (this.Side == 1)
                        Price = Ask;
                    else
                        Price = Bid;
                    break;
                case 1:
                    if (this.Side == 1)
                        Price = Bid;
                    else
                        Price = Ask;
                    break;
                case 5:
                    Price = MID;
                    break;
                case 4:
                    Price = TradingPrice;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds ListTimeInForce for the current PriceType on the dispatcher, then selects an
        /// entry: the stored Order_TimeInForce if present, otherwise the first real item. It relies
        /// on dict_orderTypeMatrix having been filled by GetOrderTypeMatrix first, as UpdateAccount
        /// does. Exceptions inside the delegate are not caught by this try block.
        /// </summary>
        private void SetTimeInForceByOrderType()
        {
            try
            {
                TimeInForceIndex = -1;
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    ListTimeInForce.Clear();
                    string OrderType = "";
                    // PriceType 0 to 3 map to LIMIT, 4 to MARKET and 5 to MID; any other value
                    // leaves the name empty, which produces an empty list.
                    switch (PriceType)
                    {
                        case 0:
                            OrderType = "LIMIT";
                            break;
                        case 1:
                            OrderType = "LIMIT";
                            break;
                        case 2:
                            OrderType = "LIMIT";
                            break;
                        case 3:
                            OrderType = "LIMIT";
                            break;
                        case 4:
                            OrderType = "MARKET";
                            break;
                        case 5:
                            OrderType = "MID";
                            break;
                    }

                    if (!string.IsNullOrEmpty(OrderType))
                    {
                        if (dict_orderTypeMatrix.ContainsKey(OrderType))
                        {
                            foreach (string TIF in dict_orderTypeMatrix[OrderType])
                            {
                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.FontSize = 13;

                                // Known time-in-force names map to tag codes 1 to 6 and 8. An
                                // unknown name leaves Tag null, so its content lookup uses the key
                                // "TimeInForce..Show" and its entry can never match
                                // Order_TimeInForce.
                                switch (TIF)
                                {
                                    case "ROD":
                                        cbi.Tag = "1";
                                        break;
                                    case "IOC":
                                        cbi.Tag = "2";
                                        break;
                                    case "FOK":
                                        cbi.Tag = "3";
                                        break;
                                    case "GTC":
                                        cbi.Tag = "4";
                                        break;
                                    case "GTD":
                                        cbi.Tag = "5";
                                        break;
                                    case "OPG":
                                        cbi.Tag = "6";
                                        break;
                                    case "TFXQ":
                                        cbi.Tag = "8";
                                        break;
                                }
                                cbi.Content = I4Framework.Func.GetResource("TimeInForce." + cbi.Tag?.ToString() + ".Show", "").ToString();

                                ListTimeInForce.Add(cbi);
                            }
                        }
                        else if (OrderType == "LAST" || OrderType == "MID" || OrderType == "HIT" || OrderType == "JOIN")
                        {
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                foreach (string TIF in dict_orderTypeMatrix["LIMIT"])
                                {
                                    ComboBoxItem cbi = new ComboBoxItem();
                                    cbi.FontSize = 13;

                                    switch (TIF)
                                    {
                                        case "ROD":
                                            cbi.Tag = "1";
                                            break;
                                        case "IOC":
                                            cbi.Tag = "2";
                                            break;
                                        case "FOK":
                                            cbi.Tag = "3";
                                            break;
                                        case "GTC":
                                            cbi.Tag = "4";
                                            break;
                                        case "GTD":
                                            cbi.Tag = "5";
                                            break;
                                        case "OPG":
                                            cbi.Tag = "6";
                                            break;
                                        case "TFXQ":
                                            cbi.Tag = "8";
                                            break;
                                    }
                                    cbi.Content = I4Framework.Func.GetResource("TimeInForce." + cbi.Tag?.ToString() + ".Show", "").ToString();

                                    ListTimeInForce.Add(cbi);
                                }
                            }
                        }
                    }

                    if (ListTimeInForce.Count > 0)
                    {
                        // A collapsed blank item is inserted at index 0, so the first real choice
                        // sits at index 1, which becomes the default selection.
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.FontSize = 13;
                        cbi.Content = "";
                        cbi.Tag = "";
                        cbi.Visibility = System.Windows.Visibility.Collapsed;
                        ListTimeInForce.Insert(0, cbi);

                        TimeInForceIndex = 1;
                    }
                    else
                    {
                        TimeInForceIndex = -1;
                    }

                    // Overrides the default with the entry whose Tag equals Order_TimeInForce. For
                    // example, a LIMIT list of ROD and IOC with Order_TimeInForce 2 gives blank,
                    // ROD ("1") and IOC ("2"), and index 2 is selected.
                    if (this.Order_TimeInForce >= 0)
                    {
                        foreach (ComboBoxItem cbi in ListTimeInForce)
                        {
                            if (cbi.Tag?.ToString() == Order_TimeInForce.ToString())
                            {
                                TimeInForceIndex = ListTimeInForce.IndexOf(cbi);
                                break;
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills dict_orderTypeMatrix from the account service's string, in the form
        /// TYPE:TIF,TIF;TYPE:... upper-cased. For example, "limit:rod,ioc;market:ioc" gives LIMIT →
        /// [ROD, IOC] and MARKET → [IOC]. The map is cleared first and stays empty when the stored
        /// Order_BrokerID or Order_Account is set and differs from the arguments.
        /// </summary>
        private void GetOrderTypeMatrix(string BrokerID, string AccountID, string Symbol)
        {
            try
            {
                dict_orderTypeMatrix.Clear();

                if (!string.IsNullOrEmpty(Order_BrokerID) && Order_BrokerID != BrokerID)
                    return;

                if (!string.IsNullOrEmpty(Order_Account) && Order_Account != AccountID)
                    return;

                if (!string.IsNullOrEmpty(Symbol))
                {
                    string orderTypes = StrategyMonitorModule.AccountService.GetTimeInForce(BrokerID, AccountID, Symbol, 0).ToUpper();
                    string[] orderTypes2 = orderTypes.Split(';');
                    foreach (string item in orderTypes2)
                    {
                        // Empty segments, such as the one after a trailing ';', are skipped.
                        if (item == "")
                            continue;
                        // A segment without ':' makes the index access throw. The catch logs it,
                        // and entries parsed before that segment stay in the map.
                        string[] orderType3 = item.Split(':');
                        List<string> list_timeInForce = orderType3[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix[orderType3[0]] = list_timeInForce;
                    }
                }

                // HIT, JOIN and LAST share the same List instance as LIMIT, so changing one
                // changes them all.
                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    dict_orderTypeMatrix["HIT"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["JOIN"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 变更委托帐号成功后，更新委托帐号信息
        /// </summary>
        public void UpdateAccount()
        {
            // If exactly one of Order_BrokerID and Order_Account is set, the method returns
            // without any refresh.
            if (string.IsNullOrEmpty(Order_BrokerID) || string.IsNullOrEmpty(Order_Account))
            {
                if (string.IsNullOrEmpty(Order_BrokerID) && string.IsNullOrEmpty(Order_Account))
                {
                    // With both empty, BrokerAccount is split on '-': the first part becomes the
                    // broker, and the remaining parts are rejoined with '-' as the account. For
                    // example, "B1-ACC-01" gives broker "B1" and account "ACC-01". With no '-',
                    // the account stays empty and the method stops at the next check.
                    if (!string.IsNullOrEmpty(BrokerAccount))
                    {
                        string[] broker = BrokerAccount.Split('-');
                        string acc = "";
                        for (int i = 1; i < broker.Length; i++)
                        {
                            if (acc.Length > 0)
                                acc += "-";
                            acc += broker[i];
                        }
                        // Setting Order_BrokerID re-enters UpdateAccount, which returns early
                        // because the account is still empty. Setting Order_Account re-enters it
                        // with both set and runs the full refresh. This outer call then continues
                        // and runs the refresh again.
                        Order_BrokerID = broker[0];
                        Order_Account = acc;
                    }
                }
                else
                {
                    return; // 不自动刷新帐号
                }
            }

            if (string.IsNullOrEmpty(Order_BrokerID) || string.IsNullOrEmpty(Order_Account))
                return;

            // Looks up the TradingAccount for the symbol, spread flag, broker and account; the
            // result may be null.
            Account = Common.GetAccount(Symbol, IsSpread, Order_BrokerID, Order_Account);

            // The position-effect list is rebuilt even without an account, because it depends only
            // on the symbol, side and preferences.
            SetPositionEffectBySymbol();
            if (Account != null)
            {
                // The matrix must be filled before SetTimeInForceByOrderType is called, since the
                // queued rebuild reads it.
                GetOrderTypeMatrix(Account.BrokerId, Account.AccountId, Symbol);
                SetTimeInForceByOrderType();
            }
            else
            {
                // Without an account, the time-in-force list is emptied on the dispatcher, after
                // any rebuilds already queued, and no choice is selected.
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    ListTimeInForce.Clear();
                    TimeInForceIndex = -1;
                }));
            }
        }
        #endregion
    }
}
