/*
 * Turns an ExecutionReport into a bindable order-report row and keeps it current as later reports
 * for the same order arrive. The constructor copies the report straight into backing fields,
 * derives Product, CallPut and Month from the dot-separated symbol and ColorSide from the side,
 * then computes the button flags once. Later reports go through UpdateData, which writes only
 * order-state values through the property setters, so the grid hears about a column only when its
 * value really differs. Some setters also notify a dependent display property (the *String2 ones)
 * or rerun SetButtonEnable, which is how the blank-price texts and the cancel, change, market,
 * park and activate flags follow the raw values. The flag rules also ask Util for bonds type and
 * trading units by symbol.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;
using TCoreAPI;

namespace ReportModule
{
    /// <summary>
    /// One row of the order report grid, built from an ExecutionReport. Setters notify only on a
    /// real change, and the *BtnEnable flags are derived by SetButtonEnable.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings subscribe to this event. Notify raises it with the property name as a plain
        /// string, so renaming a property also means updating that string, or its column stops
        /// refreshing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter calls this only after its backing field has changed. The null check skips
        /// raising when nothing is subscribed, so a setter called inside the constructor raises
        /// nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _BrokerID;

        private string _Account;

        private string _ShowAccount;

        private string _AccountName;

        private string _ProductName;

        private string _ProductShowName;

        private string _Exchange;

        private string _Symbol;

        private string _Product;

        /// <summary>
        /// Numeric side code. The constructor maps 1 and 2 to ColorSide. A later change through the
        /// Side setter does not recompute ColorSide.
        /// </summary>
        private int _Side;

        /// <summary>
        /// Text side code. SetButtonEnable compares it with "1" and "2" to pick a bond trading
        /// unit. It is blanked for group order type "71".
        /// </summary>
        private string _BuySell;

        private int _OrderQty;

        private int _SendQty;

        private int _CumQty;

        /// <summary>
        /// Remaining quantity. Zero or below switches off market, cancel and change at the end of
        /// SetButtonEnable.
        /// </summary>
        private int _LeavesQty;

        private int _OriginalQty;

        /// <summary>
        /// Price fields treat both 0 and Int64.MinValue as "no price".
        /// </summary>
        private long _Price;

        /// <summary>
        /// Display text comes ready-made from the report. This class never formats a price itself;
        /// it only picks which supplied text to show.
        /// </summary>
        private string _PriceString;

        private long _AvgPrice;

        private string _AvgPriceString;

        private long _StopPrice;

        private string _StopPriceString;

        private long _TouchPrice;

        private string _TouchPriceString;

        private long _StrikePrice;

        private string _StrikePriceString;

        private int _TimeInForce;

        private string _TimeInForceString;

        private OrderType _OrderType;

        private string _OrderTypeString;

        private string _PositionEffectString;

        private string _Status;

        /// <summary>
        /// Numeric execution state. SetButtonEnable tests it against its fixed set and the codes
        /// 31, 13, 20 and 6.
        /// </summary>
        private int _ExecType;

        private string _ExecTypeTextString;

        private string _Date;

        private string _Time;

        private string _OrderTime;

        private string _FilledTime;

        private string _ReportID;

        private string _OrderID;

        /// <summary>
        /// Kept as text and compared with "71" in the constructor only.
        /// </summary>
        private string _GrpOrdType;

        private string _GrpOrdTypeString;

        private string _TradeSymbol;

        private string _CallPut;

        private string _Month;

        private string _TouchConditionString;
        
        private GroupOrderType _GroupOrderType;

        private bool _CancelBtnEnable;

        private bool _ChangeBtnEnable;

        private bool _MarketBtnEnable;

        private bool _ParkBtnEnable;

        private bool _ActivateBtnEnable;

        /// <summary>
        /// Stays 0 unless the constructor sees Side 1 or 2.
        /// </summary>
        private int _ColorSide;

        /// <summary>
        /// Rows start expanded.
        /// </summary>
        private bool _bIsExpanded = true;

        private string _GroupSymbol;

        private bool _IsSelected;

        /// <summary>
        /// Starts false. Only outside code sets it, and UpdateData never clears it.
        /// </summary>
        private bool _IsChanged;

        private string _GroupMaster;

        private string _GroupSlaver;

        /// <summary>
        /// SetButtonEnable calls Contains on this only when OrderQty is positive and neither the
        /// ExecType set, 31, 20 nor a Stop or StopLimit order type matched first. In every other
        /// case a null Group is never read.
        /// </summary>
        private string _Group;

        private string _UserKey1;

        /// <summary>
        /// Any non-empty text here, whatever it holds, locks the change button.
        /// </summary>
        private string _ChasePrice;

        /// <summary>
        /// Identity fields set here (BrokerID, Account, Symbol, Product, Side, ReportID,
        /// GrpOrdType, CallPut, Month) are never refreshed by UpdateData.
        /// </summary>
        public ReportData(ExecutionReport report)
        {
            // The fields are written directly rather than through the setters, so no
            // PropertyChanged fires and SetButtonEnable does not rerun for each assignment. It
            // runs once further down, after every input it reads is in place.
            _BrokerID = report.BrokerID;
            _Account = report.Account;
            _ShowAccount = report.ShowAccount;
            _AccountName = report.AccountName;
            // The two names come from two different Util lookups on the same full symbol string.
            _ProductName = Util.GetProductShowName(report.Symbol);
            _ProductShowName = Util.GetSymbolName(report.Symbol);
            _Exchange = report.Exchange;
            _Symbol = report.Symbol;

            string sSetPRIADJ = "";
            // SetPRIADJ is looked up only for futures, and other symbol types keep "".
            // GetInstrumentInfo must return an object for FU symbols, or the next line throws.
            if(report.SymbolType == SymbolType.FU)
            {
                var product = Util.GetInstrumentInfo(report.Symbol);
                sSetPRIADJ = product.SetPRIADJ;
            }
            // Symbol must have at least four dot-separated parts, or index 3 throws.
            string[] sSymbolArray = _Symbol.Split('.');
            // Null and "" both take this branch. For example, a symbol "a.b.c.XYZ.d" gives Product
            // "XYZ" unchanged.
            if(sSetPRIADJ == null || sSetPRIADJ == "")
            {
                _Product = sSymbolArray[3];
            }
            else
            {
                // When SetPRIADJ is non-empty, the last character of the fourth part is dropped.
                // For example, a fourth part "ABC1" gives Product "ABC". An empty fourth part
                // would make Substring throw.
                _Product = sSymbolArray[3].Substring(0, sSymbolArray[3].Length - 1);
            }            

            // Quantities and prices are copied raw next to their display strings, so the *String2
            // properties and SetButtonEnable can test the numbers while the grid shows the text.
            _Side = report.Side;
            _BuySell = report.BuySell;
            _OrderQty = report.OrderQty;
            _SendQty = report.SendQty;
            _CumQty = report.CumQty;
            _LeavesQty = report.LeavesQty;
            _OriginalQty = report.OriginalQty;
            _Price = report.Price;
            _PriceString = report.PriceString;
            _AvgPrice = report.AvgPrice;
            _AvgPriceString = report.AvgPriceString;
            _StopPrice = report.StopPrice;
            _StopPriceString = report.StopPriceString;
            _TouchPrice = report.TouchPrice;
            _TouchPriceString = report.TouchPriceString;
            _StrikePrice = report.StrikePrice;
            _StrikePriceString = report.StrikePriceString;
            _TimeInForce = report.TimeInForce;
            _TimeInForceString = report.TimeInForceString;
            _OrderType = report.OrderType;
            _OrderTypeString = report.OrderTypeString;
            _PositionEffectString = report.PositionEffectString;
            _Status = report.Status;
            _ExecType = report.ExecType;
            _ExecTypeTextString = report.ExecTypeTextString;
            // The report's TransactDate and TransactTime feed Date and Time; OrderTime and
            // FilledTime keep their own names.
            _Date = report.TransactDate;
            _Time = report.TransactTime;
            _OrderTime = report.OrderTime;
            _FilledTime = report.FilledTime;
            _ReportID = report.ReportID;
            _OrderID = report.OrderID;
            _GrpOrdType = report.GrpOrdType;
            _GrpOrdTypeString = report.GrpOrdTypeString;
            // Group, UserKey1 and ChasePrice must be assigned before SetButtonEnable runs below,
            // since the change rules read Group and ChasePrice.
            _Group = report.Group;
            _UserKey1 = report.UserKey1;
            _ChasePrice = report.ChasePrice;

            // This is the only place the row takes GroupOrderType without regard to IsChanged,
            // which starts false anyway.
            _GroupOrderType = report.GroupOrderType;

            // For group order type "71", the order-level text columns are blanked rather than
            // showing the report's values.
            if (_GrpOrdType == "71")
            {
                _TimeInForceString = "";
                _OrderTypeString = "";
                _BuySell = "";
                _Status = "";
                _PositionEffectString = "";
            }

            // TradeSymbol is stored for display only. No rule in this class reads it.
            _TradeSymbol = report.TradeSymbol;

            // CallPut stays null when the symbol contains neither ".C." nor ".P.".
            if (report.Symbol.Contains(".C."))
            {
                // ".C." is tested first, so a symbol that contains both ".C." and ".P." gets "C".
                _CallPut = "C";
            }
            else if (report.Symbol.Contains(".P."))
            {
                _CallPut = "P";
            }

            // This repeats the split of the same symbol done earlier for Product, so both see the
            // same parts.
            string[] arr = report.Symbol.Split('.');

            // Month is the fifth part, set only when the symbol has one.
            if (arr.Length > 4)
            {
                // For example, "a.b.c.d.e" gives Month "e", while a four-part symbol leaves Month
                // null.
                _Month = arr[4];
            }

            // This reads _ExecType, OrderQty, OrderType, _Group, _BuySell, LeavesQty and
            // _ChasePrice, so it must run after they are assigned above. Group must be non-null,
            // because Contains is called on it.
            SetButtonEnable();
            // 委託書
            if (_Side == 1)          // 委託書 多方？
            {
                // ColorSide is set through its property, so Notify runs, but nothing can have
                // subscribed before the constructor returns, so no event is raised.
                ColorSide = 3;      // ReportGridButton1.xaml 設定為淺紅色 (先前本懂為2，因此顯示淺藍)
            }
            else if (_Side == 2)     // 空方
            {
                ColorSide = 4;      // ReportGridButton1.xaml 設定為淺綠色
            }

            // TouchField and TouchCondition are plain auto-properties, and setting them raises no
            // notification.
            TouchField = report.iTouchField;
            // These are assigned after SetButtonEnable, which is fine because no button rule reads
            // the touch values.
            TouchCondition = report.iTouchCondition;
            // Goes through the setter, but as with ColorSide nothing is subscribed yet. UpdateData
            // never writes this property again.
            TouchConditionString = report.TouchCondition;
        }

        //=========商品群組=========
        public string RowTitle
        {
            // Always returns null, so any cell bound to it stays empty.
            get
            {
                return null;
            }
            // Any value assigned is discarded.
            set
            {
            }
        }

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                // String != compares contents, so assigning an equal string from a new report
                // raises nothing.
                if (_BrokerID != value)
                {
                    _BrokerID = value;
                    Notify("BrokerID");
                }
            }
        }

        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account != value)
                {
                    _Account = value;
                    Notify("Account");
                }
            }
        }

        public string ShowAccount
        {
            get
            {
                return _ShowAccount;
            }
            set
            {
                if (_ShowAccount != value)
                {
                    _ShowAccount = value;
                    Notify("ShowAccount");
                }
            }
        }

        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (_AccountName != value)
                {
                    _AccountName = value;
                    Notify("AccountName");
                }
            }
        }

        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName != value)
                {
                    _ProductName = value;
                    Notify("ProductName");
                }
            }
        }

        public string ProductShowName
        {
            get
            {
                return _ProductShowName;
            }
            set
            {
                if (_ProductShowName != value)
                {
                    _ProductShowName = value;
                    Notify("ProductShowName");
                }
            }
        }

        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange != value)
                {
                    _Exchange = value;
                    Notify("Exchange");
                }
            }
        }

        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol != value)
                {
                    _Symbol = value;
                    Notify("Symbol");
                }
            }
        }

        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product != value)
                {
                    _Product = value;
                    Notify("Product");
                }
            }
        }

        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                // Changing Side here leaves ColorSide as the constructor set it.
                if (_Side != value)
                {
                    _Side = value;
                    Notify("Side");
                }
            }
        }

        public string BuySell
        {
            get
            {
                return _BuySell;
            }
            set
            {
                if (_BuySell != value)
                {
                    _BuySell = value;
                    Notify("BuySell");
                }
            }
        }

        public int OrderQty
        {
            get
            {
                return _OrderQty;
            }
            set
            {
                if (_OrderQty != value)
                {
                    _OrderQty = value;
                    Notify("OrderQty");
                }
            }
        }

        public int SendQty
        {
            get
            {
                return _SendQty;
            }
            set
            {
                if (_SendQty != value)
                {
                    _SendQty = value;
                    Notify("SendQty");
                }
            }
        }

        public int CumQty
        {
            get
            {
                return _CumQty;
            }
            set
            {
                if (_CumQty != value)
                {
                    _CumQty = value;
                    Notify("CumQty");
                }
            }
        }

        public int LeavesQty
        {
            get
            {
                return _LeavesQty;
            }
            set
            {
                if (_LeavesQty != value)
                {
                    _LeavesQty = value;
                    Notify("LeavesQty");
                    // Several button rules depend on the remaining quantity, so they are
                    // recomputed on every change.
                    SetButtonEnable();
                }
            }
        }

        public int OriginalQty
        {
            get
            {
                return _OriginalQty;
            }
            set
            {
                if (_OriginalQty != value)
                {
                    _OriginalQty = value;
                    Notify("OriginalQty");
                }
            }
        }

        public long Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price != value)
                {
                    _Price = value;
                    Notify("Price");
                }
            }
        }

        public string PriceString
        {
            get
            {
                return _PriceString;
            }
            set
            {
                if (_PriceString != value)
                {
                    _PriceString = value;
                    // PriceString2 returns this text whenever Price is real, so it is notified
                    // here too.
                    Notify("PriceString");
                    Notify("PriceString2");
                }
            }
        }

        /// <summary>
        /// Blank when Price is 0 or Int64.MinValue.
        /// </summary>
        public string PriceString2
        {
            get
            {
                // For example, Price 0 or Int64.MinValue gives "", and any other Price returns
                // PriceString as it stands.
                if (Price != Int64.MinValue && Price != 0)
                {
                    return PriceString;
                }
                else
                {
                    return "";
                }
            }
            set
            {
            }
        }

        public long AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice != value)
                {
                    _AvgPrice = value;
                    Notify("AvgPrice");
                    // Notified because AvgPriceString2's result depends on AvgPrice.
                    Notify("AvgPriceString2");
                }
            }
        }

        public string AvgPriceString
        {
            get
            {
                return _AvgPriceString;
            }
            set
            {
                if (_AvgPriceString != value)
                {
                    _AvgPriceString = value;
                    Notify("AvgPriceString");
                    Notify("AvgPriceString2");
                }
            }
        }

        /// <summary>
        /// Blank when AvgPrice is 0 or Int64.MinValue.
        /// </summary>
        public string AvgPriceString2
        {
            get
            {
                // Same rule as PriceString2. For example, AvgPrice 0 before any fill shows an
                // empty cell rather than the report's text.
                if (AvgPrice != Int64.MinValue && AvgPrice != 0)
                {
                    return AvgPriceString;
                }
                else
                {
                    return "";
                }
            }
            set
            {
            }
        }

        public long StopPrice
        {
            get
            {
                return _StopPrice;
            }
            set
            {
                if (_StopPrice != value)
                {
                    _StopPrice = value;
                    Notify("StopPrice");
                    // StopPriceString2 falls back on StopPrice, so its text is reread when
                    // StopPrice changes.
                    Notify("StopPriceString2");
                }
            }
        }

        public string StopPriceString
        {
            get
            {
                return _StopPriceString;
            }
            set
            {
                if (_StopPriceString != value)
                {
                    _StopPriceString = value;
                    Notify("StopPriceString");
                    Notify("StopPriceString2");
                }
            }
        }

        /// <summary>
        /// First match wins. A TouchField of 5, 6 or 8 to 13 shows the condition text. Otherwise a
        /// real StopPrice is shown, then a real TouchPrice, else "-". For example, StopPrice 0 with
        /// TouchPrice set shows TouchPriceString.
        /// </summary>
        public string StopPriceString2
        {
            get
            {
                // The grid rereads this property only when StopPrice, StopPriceString, TouchPrice
                // or TouchPriceString raise a notification for it, because TouchField has no
                // notifying setter.
                if (TouchField == 5 || TouchField == 6 || TouchField == 8 || TouchField == 9 || TouchField == 10 || TouchField == 11 || TouchField == 12 || TouchField == 13)
                {
                    return TouchConditionString;
                }
                //公式單顯示轉換後條件單停損價(客戶端轉換)
                else if (StopPrice != Int64.MinValue && StopPrice != 0)
                {
                    return StopPriceString;
                }
                else if (TouchPrice != Int64.MinValue && TouchPrice != 0)
                {
                    // Reached only when TouchField is outside the listed codes and StopPrice is 0
                    // or Int64.MinValue.
                    return TouchPriceString;
                }
                else
                {
                    // Unlike PriceString2 and AvgPriceString2, which show "", an empty stop column
                    // shows "-".
                    return "-";
                }
            }
            set
            {
            }
        }

        public long TouchPrice
        {
            get
            {
                return _TouchPrice;
            }
            set
            {
                if (_TouchPrice != value)
                {
                    _TouchPrice = value;
                    Notify("TouchPrice");
                    // Also notifies StopPriceString2, since TouchPrice is its second fallback.
                    Notify("StopPriceString2");
                }
            }
        }

        public string TouchPriceString
        {
            get
            {
                return _TouchPriceString;
            }
            set
            {
                if (_TouchPriceString != value)
                {
                    _TouchPriceString = value;
                    Notify("TouchPriceString");
                    Notify("StopPriceString2");
                }
            }
        }

        /// <summary>
        /// Set only in the constructor; UpdateData does not refresh the strike price or its text.
        /// </summary>
        public long StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                if (_StrikePrice != value)
                {
                    _StrikePrice = value;
                    Notify("StrikePrice");
                }
            }
        }

        public string StrikePriceString
        {
            get
            {
                return _StrikePriceString;
            }
            set
            {
                if (_StrikePriceString != value)
                {
                    _StrikePriceString = value;
                    Notify("StrikePriceString");
                }
            }
        }

        public int TimeInForce
        {
            get
            {
                return _TimeInForce;
            }
            set
            {
                // No button rule reads TimeInForce, so its setter does no more than notify.
                if (_TimeInForce != value)
                {
                    _TimeInForce = value;
                    Notify("TimeInForce");
                }
            }
        }
        public string TimeInForceString
        {
            get
            {
                return _TimeInForceString;
            }
            set
            {
                if (_TimeInForceString != value)
                {
                    _TimeInForceString = value;
                    Notify("TimeInForceString");
                }
            }
        }
        public OrderType OrderType
        {
            get
            {
                return _OrderType;
            }
            set
            {
                if (_OrderType != value)
                {
                    _OrderType = value;
                    Notify("OrderType");
                }
            }
        }

        public string OrderTypeString
        {
            get
            {
                return _OrderTypeString;
            }
            set
            {
                if (_OrderTypeString != value)
                {
                    _OrderTypeString = value;
                    Notify("OrderTypeString");
                }
            }
        }

        public string PositionEffectString
        {
            get
            {
                return _PositionEffectString;
            }
            set
            {
                if (_PositionEffectString != value)
                {
                    _PositionEffectString = value;
                    Notify("PositionEffectString");
                }
            }
        }

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    Notify("Status");
                }
            }
        }

        public int ExecType
        {
            get
            {
                return _ExecType;
            }
            set
            {
                if (_ExecType != value)
                {
                    _ExecType = value;
                    Notify("ExecType");
                    // ExecType drives most button rules, so they are recomputed here.
                    SetButtonEnable();
                }
            }
        }

        public string ExecTypeTextString
        {
            get
            {
                return _ExecTypeTextString;
            }
            set
            {
                if (_ExecTypeTextString != value)
                {
                    _ExecTypeTextString = value;
                    Notify("ExecTypeTextString");
                }
            }
        }

        public string Date
        {
            get
            {
                return _Date;
            }
            set
            {
                if (_Date != value)
                {
                    _Date = value;
                    Notify("Date");
                }
            }
        }

        public string Time
        {
            get
            {
                return _Time;
            }
            set
            {
                if (_Time != value)
                {
                    _Time = value;
                    Notify("Time");
                }
            }
        }

        public string OrderTime
        {
            get
            {
                return _OrderTime;
            }
            set
            {
                if (_OrderTime != value)
                {
                    _OrderTime = value;
                    Notify("OrderTime");
                }
            }
        }

        public string FilledTime
        {
            get
            {
                return _FilledTime;
            }
            set
            {
                if (_FilledTime != value)
                {
                    _FilledTime = value;
                    Notify("FilledTime");
                }
            }
        }

        /// <summary>
        /// The setter exists, but UpdateData never writes ReportID, so the row keeps the ID it was
        /// built with.
        /// </summary>
        public string ReportID
        {
            get
            {
                return _ReportID;
            }
            set
            {
                if (_ReportID != value)
                {
                    _ReportID = value;
                    Notify("ReportID");
                }
            }
        }

        public string OrderID
        {
            get
            {
                return _OrderID;
            }
            set
            {
                if (_OrderID != value)
                {
                    _OrderID = value;
                    Notify("OrderID");
                }
            }
        }

        public string GrpOrdType
        {
            get
            {
                return _GrpOrdType;
            }
            set
            {
                // Setting a new value here does not reapply the "71" blanking of the text columns.
                if (_GrpOrdType != value)
                {
                    _GrpOrdType = value;
                    Notify("GrpOrdType");
                }
            }
        }

        public string GrpOrdTypeString
        {
            get
            {
                return _GrpOrdTypeString;
            }
            set
            {
                if (_GrpOrdTypeString != value)
                {
                    _GrpOrdTypeString = value;
                    Notify("GrpOrdTypeString");
                }
            }
        }

        public GroupOrderType GroupOrderType
        {
            get
            {
                return _GroupOrderType;
            }
            set
            {
                // UpdateData skips this setter while IsChanged is true, so a locally changed value
                // survives new reports.
                if (_GroupOrderType != value)
                {
                    _GroupOrderType = value;
                    Notify("GroupOrderType");
                }
            }
        }

        /// <summary>
        /// Public setter, but SetButtonEnable rewrites this flag every time it runs, so a value set
        /// from outside lasts only until the next LeavesQty, ExecType or ChasePrice change.
        /// </summary>
        public bool CancelBtnEnable
        {
            get
            {
                return _CancelBtnEnable;
            }
            set
            {
                if (_CancelBtnEnable != value)
                {
                    _CancelBtnEnable = value;
                    Notify("CancelBtnEnable");
                }
            }
        }

        public bool ChangeBtnEnable
        {
            get
            {
                return _ChangeBtnEnable;
            }
            set
            {
                if (_ChangeBtnEnable != value)
                {
                    _ChangeBtnEnable = value;
                    Notify("ChangeBtnEnable");
                }
            }
        }

        public bool MarketBtnEnable
        {
            get
            {
                return _MarketBtnEnable;
            }
            set
            {
                if (_MarketBtnEnable != value)
                {
                    _MarketBtnEnable = value;
                    Notify("MarketBtnEnable");
                }
            }
        }

        public bool ParkBtnEnable
        {
            get
            {
                return _ParkBtnEnable;
            }
            set
            {
                if (_ParkBtnEnable != value)
                {
                    _ParkBtnEnable = value;
                    Notify("ParkBtnEnable");
                }
            }
        }

        public bool ActivateBtnEnable
        {
            get
            {
                return _ActivateBtnEnable;
            }
            set
            {
                if (_ActivateBtnEnable != value)
                {
                    _ActivateBtnEnable = value;
                    Notify("ActivateBtnEnable");
                }
            }
        }

        /// <summary>
        /// The constructor sets 3 for Side 1 and 4 for Side 2. Any other side leaves 0.
        /// </summary>
        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide != value)
                {
                    _ColorSide = value;
                    Notify("ColorSide");
                }
            }
        }

        /// <summary>
        /// UpdateData never touches it, so a row's expanded state survives every report update.
        /// </summary>
        public bool bIsExpanded
        {
            get
            {
                return _bIsExpanded;
            }
            set
            {
                if (_bIsExpanded != value)
                {
                    _bIsExpanded = value;
                    Notify("bIsExpanded");
                }
            }
        }

        /// <summary>
        /// GroupSymbol, GroupMaster and GroupSlaver are never filled from a report, only through
        /// these setters.
        /// </summary>
        public string GroupSymbol
        {
            get
            {
                return _GroupSymbol;
            }
            set
            {
                if (_GroupSymbol != value)
                {
                    _GroupSymbol = value;
                    Notify("GroupSymbol");
                }
            }
        }

        public bool IsSelected
        {
            // Like bIsExpanded, this is UI state that report updates leave alone.
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    Notify("IsSelected");
                }
            }
        }

        /// <summary>
        /// Local UI state. While true, UpdateData keeps the row's GroupOrderType instead of taking
        /// the report's.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return _IsChanged;
            }
            // UpdateData reads the backing field directly, and nothing in this class sets it back
            // to false.
            set
            {
                if (_IsChanged != value)
                {
                    _IsChanged = value;
                    Notify("IsChanged");
                }
            }
        }

        public string GroupMaster
        {
            get
            {
                return _GroupMaster;
            }
            set
            {
                if (_GroupMaster != value)
                {
                    _GroupMaster = value;
                    Notify("GroupMaster");
                }
            }
        }

        public string GroupSlaver
        {
            get
            {
                return _GroupSlaver;
            }
            set
            {
                if (_GroupSlaver != value)
                {
                    _GroupSlaver = value;
                    Notify("GroupSlaver");
                }
            }
        }

        public string Group
        {
            get
            {
                return _Group;
            }
            set
            {
                // Changing Group does not rerun SetButtonEnable on its own, even though the OTO
                // and OCO rule reads it.
                if (_Group != value)
                {
                    _Group = value;
                    Notify("Group");
                }
            }
        }

        public string UserKey1
        {
            get
            {
                return _UserKey1;
            }
            set
            {
                if (_UserKey1 != value)
                {
                    _UserKey1 = value;
                    Notify("UserKey1");
                }
            }
        }

        public string ChasePrice
        {
            get
            {
                return _ChasePrice;
            }
            set
            {
                if (_ChasePrice != value)
                {
                    _ChasePrice = value;
                    Notify("ChasePrice");
                    // A non-empty ChasePrice locks the change button, so the rules are recomputed
                    // here.
                    SetButtonEnable();
                }
            }
        }

        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                if (_TradeSymbol != value)
                {
                    _TradeSymbol = value;
                    Notify("TradeSymbol");
                }
            }
        }
        
        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                // Derived only in the constructor from the symbol; a later Symbol change does not
                // recompute it.
                if (_CallPut != value)
                {
                    _CallPut = value;
                    Notify("CallPut");
                }
            }
        }

        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                // Like CallPut, set once from the fifth symbol part and never recomputed.
                if (_Month != value)
                {
                    _Month = value;
                    Notify("Month");
                }
            }
        }

        /// <summary>
        /// Within this class only StopPriceString2 reads it.
        /// </summary>
        public int TouchField { get; set; }

        /// <summary>
        /// No code in this class reads TouchCondition after storing it.
        /// </summary>
        public int TouchCondition { get; set; }

        public string TouchConditionString
        {
            get
            {
                return _TouchConditionString;
            }
            set
            {
                if (_TouchConditionString != value)
                {
                    _TouchConditionString = value;
                    Notify("TouchConditionString");
                }
            }
        }
        
        /// <summary>
        /// The rules run in sequence, and later ones override earlier ones. It runs only from the
        /// constructor and when LeavesQty, ExecType or ChasePrice actually change. Changing
        /// OrderQty, OrderType, Group or BuySell alone does not rerun it.
        /// </summary>
        private void SetButtonEnable()
        {

            // An ExecType in this set disables market and cancel here, and change further below.
            int[] _intSET_A = new int[]
            {
               3 ,    5,    7,    8,   10,   11,   12,   15,   18,   21,   22,   27,   28
            };
            // Both arrays are built anew on every call. ExecType 6 is the only code that reaches
            // the stock lot-size check.
            int[] _intSET_B = new int[] { 6 };  //預約單/ 一般單


            // 全成 & 已刪除(人工) & 取消失敗-此筆委託刪除(公式單刪單回報)。 & 失敗(公式單刪單回報) 都無法刪除修改價格
            if (_intSET_A.Contains(ExecType))
            {
                // Flags are written through their setters, so a flag that is set true here and
                // false by a later rule in the same call raises two notifications.
                MarketBtnEnable = false;
                CancelBtnEnable = false;
            }
            else
            {
                MarketBtnEnable = true;
                CancelBtnEnable = true;
            }

            //暫停單
            if (ExecType == 31)
            {
                // For example, ExecType 31 ends with activate shown, park hidden, market off, and
                // change off through the lock further down, while cancel stays on unless LeavesQty
                // is 0 or below.
                ActivateBtnEnable = true;//啟用單顯示
                ParkBtnEnable = false;
                // A paused order also loses to-market, even though 31 is not in the first set.
                MarketBtnEnable = false;
            }
            else if (ExecType == 13) //停用單
            {
                // 13 is also in the first set, so such an order already has market and cancel off
                // and only park is offered.
                ActivateBtnEnable = false;
                ParkBtnEnable = true;//暫停單顯示
            }
            else
            {
                // Every other ExecType hides both park and activate, whatever the quantities.
                ActivateBtnEnable = false;
                ParkBtnEnable = false;
            }


            // Checked first, so a non-positive OrderQty locks change and market whatever the
            // ExecType or group. Cancel is left as set above.
            if (OrderQty <= 0)  // 委託數量<0 不是ing
            {
                // For example, OrderQty 0 with ExecType 6 turns off change and market, while
                // cancel keeps the value set by the first rule unless LeavesQty is 0 or below.
                ChangeBtnEnable = false;
                MarketBtnEnable = false;
            }
            // 請求失敗 &請求中 & 逐筆 & 待撤銷 & 待修改 & 已刪除 & 預約單
            //.......主公式刪單, 停損停利, 市价单, 觸價單(StopLimit)
            else if (_intSET_A.Contains(ExecType) || ExecType == 31 || ExecType == 20 || OrderType == OrderType.Stop || OrderType == OrderType.StopLimit)
            {
                // ExecType 20 and Stop or StopLimit order types also lock change and market here,
                // but keep cancel.
                ChangeBtnEnable = false;
                // For example, a Stop order with ExecType 6 takes this branch before the lot
                // check, so change and market are off whatever its quantity.
                MarketBtnEnable = false;
            }
            //在組合單裡面 市價A and 被改成一般(IOC/FOK)
            else if (Group.Contains("OTO") || Group.Contains("OCO") || Group.Contains("OTOCO"))
            {
                // Inside an OTO, OCO or OTOCO group, only Limit orders may be changed.
                if (OrderType == OrderType.Limit)
                {
                    // Market keeps the value from the first rule for a Limit order in a group.
                    ChangeBtnEnable = true;
                }
                else
                {
                    ChangeBtnEnable = false;
                    MarketBtnEnable = false;
                }
            }
            // 預約單/ 一般單
            else if (_intSET_B.Contains(ExecType))
            {
                // An empty bonds type marks a plain stock, which trades in lots of 100.
                string bondstype = Util.GetBondsType(Symbol);
                // Only symbols starting "TC.S." get the lot check; any other symbol with ExecType
                // 6 may always be changed.
                if (Symbol.StartsWith("TC.S."))
                {
                    // This stays 1 when BuySell is neither "1" nor "2", so any remaining quantity
                    // passes the lot check.
                    int tradingUnit = 1;

                    if (bondstype != "")
                    {
                        // These units must be non-zero, because the modulo below would throw.
                        int longUnit = Util.GetBondsLongTradingUnit(Symbol);
                        // For example, BuySell "1" with a long unit of 1000: LeavesQty 2000 allows
                        // change, while 1500 turns off change and market.
                        int shortUnit = Util.GetBondsShortTradingUnit(Symbol);

                        if (_BuySell == "1")
                            tradingUnit = longUnit;
                        else if (_BuySell == "2")
                            tradingUnit = shortUnit;
                    }
                    else
                    {
                        // For example, LeavesQty 250 leaves 50 over 100, so change and market are
                        // disabled. 300 is allowed.
                        tradingUnit = 100;
                    }
                    //剩餘數量不為tradingUnit整數倍(零股)
                    if (LeavesQty % tradingUnit == 0)
                    {
                        // Market is left as the first rule set it, and the final stock check can
                        // still turn it off.
                        ChangeBtnEnable = true;
                    }
                    else
                    {
                        ChangeBtnEnable = false;
                        MarketBtnEnable = false;
                    }
                }
                else
                {
                    // Non-stock orders with ExecType 6 skip any lot check.
                    ChangeBtnEnable = true;
                }
            }
            else
            {
                // All remaining cases with a positive quantity allow change, subject to the later
                // LeavesQty and ChasePrice overrides.
                ChangeBtnEnable = true;
            }

            // No remaining quantity disables market, cancel and change, overriding every branch
            // above. Park and activate are untouched.
            if (LeavesQty <= 0)
            {
                // For example, a fully filled order with LeavesQty 0 ends with market, cancel and
                // change off even if its ExecType fell through to the default branch.
                MarketBtnEnable = false;
                CancelBtnEnable = false;
                ChangeBtnEnable = false;
            }

            // Stock symbols get a final to-market check. Bonds never get it, and other stocks only
            // in whole lots of 100. For example, LeavesQty 150 disables it.
            if (Symbol.StartsWith("TC.S."))
            {
                if (Util.GetBondsType(Symbol) != "")
                {
                    MarketBtnEnable = false;
                }
                else
                {
                    if (LeavesQty % 100 != 0)
                    {
                        // This runs after the LeavesQty override, so it can only turn market off,
                        // never back on.
                        MarketBtnEnable = false;
                    }
                }
            }
            if (!string.IsNullOrEmpty(ChasePrice))
            {
                // This overrides every earlier change rule. Market and cancel keep their state.
                ChangeBtnEnable = false;
            }
        }

        /// <summary>
        /// Only order-state fields are refreshed here. The blanking applied for group order type
        /// "71" in the constructor is not repeated.
        /// </summary>
        public void UpdateData(ExecutionReport report)
        {
            // OrderQty is written before LeavesQty, so the SetButtonEnable run triggered by a
            // LeavesQty change already sees the new order quantity.
            OrderQty = report.OrderQty;
            SendQty = report.SendQty;
            CumQty = report.CumQty;
            // This setter reruns SetButtonEnable before ExecType, Group and ChasePrice below are
            // updated. The later reruns happen only if ExecType or ChasePrice change.
            LeavesQty = report.LeavesQty;
            OriginalQty = report.OriginalQty;
            // Price is written before PriceString, but only the PriceString setter notifies
            // PriceString2.
            Price = report.Price;
            PriceString = report.PriceString;
            AvgPrice = report.AvgPrice;
            AvgPriceString = report.AvgPriceString;
            StopPrice = report.StopPrice;
            StopPriceString = report.StopPriceString;
            TouchPrice = report.TouchPrice;
            TouchPriceString = report.TouchPriceString;
            TimeInForce = report.TimeInForce;
            TimeInForceString = report.TimeInForceString;
            OrderType = report.OrderType;
            OrderTypeString = report.OrderTypeString;
            PositionEffectString = report.PositionEffectString;
            Status = report.Status;
            // If ExecType changes, its setter reruns the rules with the new OrderType already
            // stored, while Group and ChasePrice still hold the previous report's values.
            ExecType = report.ExecType;
            ExecTypeTextString = report.ExecTypeTextString;
            Date = report.TransactDate;
            Time = report.TransactTime;
            OrderTime = report.OrderTime;
            FilledTime = report.FilledTime;
            // OrderID is refreshed here, unlike ReportID.
            OrderID = report.OrderID;

            // A row flagged IsChanged keeps its local GroupOrderType against incoming reports.
            if (!_IsChanged)
            {
                // While IsChanged is false, incoming reports overwrite GroupOrderType as they
                // arrive.
                GroupOrderType = report.GroupOrderType;
            }
            GrpOrdTypeString = report.GrpOrdTypeString;
            // Group is written without a rerun. The new value reaches the flags only if the
            // ChasePrice assignment below changes, or at the next LeavesQty or ExecType change.
            Group = report.Group;
            UserKey1 = report.UserKey1;
            // A changed ChasePrice gives the last rerun of the rules in this method, now with
            // every field written above in place.
            ChasePrice = report.ChasePrice;

            // BuySell is not refreshed by this method, so the bond trading unit keeps using the
            // constructor's side text.
            TradeSymbol = report.TradeSymbol;

            // These raise no notification, and TouchConditionString is not refreshed here.
            TouchField = report.iTouchField;
            // TouchField changes here do not notify StopPriceString2, so the stop column reflects
            // them only after a stop or touch price change in the same or a later report.
            TouchCondition = report.iTouchCondition;
        }
    }
}
