/*
 * Holds one order report as a WPF-bindable row: each settable property stores its value and raises
 * PropertyChanged with its own name, so bound cells refresh. The constructor copies the report's
 * fields, seeds the editable _Change copies of price, quantity and stop price, and then computes
 * the three button flags through SetButtonEnable. Those flags are recomputed whenever OrderQty,
 * ExecType or Group is set, which are three of the four values SetButtonEnable reads, the fourth
 * being OrderType. A few read-only string properties format stored numbers or fall back on another
 * field, and DetailData holds child rows of the same type.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Order
{
    /// <summary>
    /// One order report row of the orders grids (UserControl2) and of Common.dict_reportData, keyed by ReportID.
    /// Built by the trade-API hub (ToggleButtons) from the trade API's execution reports; the per-row buttons
    /// (cancel, change, to market) follow ExecType, OrderQty and Group.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Notify; it stays null until a binding or other handler subscribes, and the
        /// null-conditional call in Notify makes raising it with no subscribers a no-op.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the property name as a plain string, so each name passed must match a public
        /// property exactly or bindings on that property will not refresh; derived properties such
        /// as OrderQtyString are refreshed only by passing their names from the setters they depend
        /// on.
        /// </summary>
        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Takes every report field positionally, and many neighbouring parameters share a type
        /// (string or int), so swapping two of them still compiles. Side, ChasePrice, TradeSymbol
        /// and Product are not parameters and start as 0 or null.
        /// </summary>
        public ReportData(
            string date, string time, string brokerID, string account, string reportID, string productName,
            string buySell, int positionEffect, string status, int orderQty, int cumQty, string stopPrice,
            string orderPrice, string avgPrice, string c13, string execTypeText, string trader, int orderType,
            int timeInForce, string orderID, string cond, string itsOdSeq, int execType, int leavesQty,
            string strikePrice, string callPut, string symbol, string symbolA, string symbolB, string group,
            int touchCondition, int originalQty, int errorCode, int slicedType, string strategy, string userKey1,
            string spreadType, string spreadTypeString, string setPRIADJ, string userKey3, int dayTrade, int sendQty,
            string optCombID)
        {
            _Date = date;
            _Time = time;
            _BrokerID = brokerID;
            _Account = account;
            _ReportID = reportID;
            _ProductName = productName;
            _BuySell = buySell;
            _PositionEffect = positionEffect;
            _Status = status;
            _OrderQty = orderQty;
            _CumQty = cumQty;
            _StopPrice = stopPrice;
            _OrderPrice = orderPrice;
            _AvgPrice = avgPrice;
            _C13 = c13;
            _ExecTypeText = execTypeText;
            _Trader = trader;
            _OrderType = orderType;
            _TimeInForce = timeInForce;
            _OrderID = orderID;
            _COND = cond;
            _ItsOdSeq = itsOdSeq;
            _ExecType = execType;
            _LeavesQty = leavesQty;
            _StrikePrice = strikePrice;
            _CallPut = callPut;
            _Symbol = symbol;
            _SymbolA = symbolA;
            _SymbolB = symbolB;
            _Group = group;
            _TouchCondition = touchCondition;
            _OriginalQty = originalQty;
            _ErrorCode = errorCode;
            _SlicedType = slicedType;
            _Strategy = strategy;
            _UserKey1 = userKey1;
            _SpreadType = spreadType;
            _SpreadTypeString = spreadTypeString;
            _SetPRIADJ = setPRIADJ;
            _UserKey3 = userKey3;
            _DayTrade = dayTrade;
            _SendQty = sendQty;
            _OptCombID = optCombID;
            // The _Change fields are the editable copies used for a change request and start from
            // the current values; setting OrderPrice, LeavesQty or StopPrice later does not update
            // them.
            _OrderPrice_Change = orderPrice;
            // The quantity copy starts from leavesQty, not orderQty: a report with orderQty 10 and
            // leavesQty 6 starts here at 6.
            _OrderQty_Change = leavesQty;
            _StopPrice_Change = stopPrice;
            // Runs last because it reads ExecType, OrderQty, Group and OrderType, which must
            // already be assigned; it writes through the public flag setters, so handlers attached
            // later see the computed values.
            SetButtonEnable();
        }

        private string _Date;
        private string _Time;
        private string _BrokerID;
        private string _Account;
        private string _ReportID;
        private string _ProductName;
        private string _BuySell;
        private int _PositionEffect;
        private string _Status;
        private int _OrderQty;
        private int _CumQty;
        private string _StopPrice;
        private string _OrderPrice;
        private string _AvgPrice;
        private string _C13;
        private string _ExecTypeText;
        private string _Trader;
        private int _OrderType;
        private int _TimeInForce;
        private string _OrderID;
        private string _COND;
        private string _ItsOdSeq;
        private int _ExecType;
        private int _LeavesQty;
        private string _StrikePrice;
        private string _CallPut;
        private string _Symbol;
        private string _SymbolA;
        private string _SymbolB;
        private string _Group;
        private int _TouchCondition;
        private int _OriginalQty;
        private int _ErrorCode;
        private int _SlicedType;
        private string _Strategy;
        private string _UserKey1;
        private string _SpreadType;
        private string _SpreadTypeString;
        private string _SetPRIADJ;
        private string _UserKey3;
        private int _DayTrade;
        private int _SendQty;
        private string _OptCombID;
        /// <summary>
        /// Not set by the constructor, so it is 0 until assigned; BuySellForEditOrderWindow falls
        /// back to BuySell while it is 0 or negative.
        /// </summary>
        private int _Side;
        private string _ChasePrice;
        private string _TradeSymbol;
        /// <summary>
        /// Kept apart from _OrderPrice so that editing the change price leaves the reported price
        /// as it was.
        /// </summary>
        private string _OrderPrice_Change;
        private int _OrderQty_Change;
        private string _StopPrice_Change;
        /// <summary>
        /// Starts Visible; nothing in this class changes it, only callers through the setter.
        /// </summary>
        private Visibility _ChangePriceQtyVisibility = Visibility.Visible;
        /// <summary>
        /// Computed by SetButtonEnable, but the setters are public, so a caller can overwrite these
        /// flags until the next recompute.
        /// </summary>
        private bool _BtnEnable;
        private bool _ChangeBtnEnable;
        private bool _MarketBtnEnable;

        public string Date
        {
            get { return _Date; }
            set { _Date = value; Notify("Date"); }
        }

        public string Time
        {
            get { return _Time; }
            set { _Time = value; Notify("Time"); }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set { _BrokerID = value; Notify("BrokerID"); }
        }

        public string Account
        {
            get { return _Account; }
            set { _Account = value; Notify("Account"); }
        }

        public string ReportID
        {
            get { return _ReportID; }
            set { _ReportID = value; Notify("ReportID"); }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set { _ProductName = value; Notify("ProductName"); }
        }

        public string BuySell
        {
            get { return _BuySell; }
            set { _BuySell = value; Notify("BuySell"); }
        }

        public int PositionEffect
        {
            get { return _PositionEffect; }
            set { _PositionEffect = value; Notify("PositionEffect"); }
        }

        public string Status
        {
            get { return _Status; }
            set { _Status = value; Notify("Status"); }
        }

        public int OrderQty
        {
            get { return _OrderQty; }
            // Besides its own name it raises OrderQtyString so the formatted text refreshes, then
            // recomputes the flags because a quantity of 0 or less turns off changing and sending
            // to market.
            set { _OrderQty = value; Notify("OrderQty"); Notify("OrderQtyString"); SetButtonEnable(); }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set { _CumQty = value; Notify("CumQty"); }
        }

        public string StopPrice
        {
            get { return _StopPrice; }
            set { _StopPrice = value; Notify("StopPrice"); }
        }

        public string OrderPrice
        {
            get { return _OrderPrice; }
            set { _OrderPrice = value; Notify("OrderPrice"); }
        }

        public string AvgPrice
        {
            get { return _AvgPrice; }
            set { _AvgPrice = value; Notify("AvgPrice"); }
        }

        public string C13
        {
            get { return _C13; }
            set { _C13 = value; Notify("C13"); }
        }

        public string ExecTypeText
        {
            get { return _ExecTypeText; }
            set { _ExecTypeText = value; Notify("ExecTypeText"); }
        }

        public string Trader
        {
            get { return _Trader; }
            set { _Trader = value; Notify("Trader"); }
        }

        public int OrderType
        {
            get { return _OrderType; }
            set { _OrderType = value; Notify("OrderType"); }
        }

        public int TimeInForce
        {
            get { return _TimeInForce; }
            set { _TimeInForce = value; Notify("TimeInForce"); }
        }

        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; Notify("OrderID"); }
        }

        public string COND
        {
            get { return _COND; }
            set { _COND = value; Notify("COND"); }
        }

        public string ItsOdSeq
        {
            get { return _ItsOdSeq; }
            set { _ItsOdSeq = value; Notify("ItsOdSeq"); }
        }

        public int ExecType
        {
            get { return _ExecType; }
            // ExecType feeds all three flags, so each change recomputes them; for example moving
            // to 31 keeps BtnEnable as the list decides but turns both change and market off.
            set { _ExecType = value; Notify("ExecType"); SetButtonEnable(); }
        }

        public int LeavesQty
        {
            get { return _LeavesQty; }
            // Refreshes LeavesQtyString as well; unlike OrderQty it does not recompute the button
            // flags and does not touch OrderQty_Change.
            set { _LeavesQty = value; Notify("LeavesQty"); Notify("LeavesQtyString"); }
        }

        public string StrikePrice
        {
            get { return _StrikePrice; }
            set { _StrikePrice = value; Notify("StrikePrice"); }
        }

        public string CallPut
        {
            get { return _CallPut; }
            set { _CallPut = value; Notify("CallPut"); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; Notify("Symbol"); }
        }

        public string SymbolA
        {
            get { return _SymbolA; }
            set { _SymbolA = value; Notify("SymbolA"); }
        }

        public string SymbolB
        {
            get { return _SymbolB; }
            set { _SymbolB = value; Notify("SymbolB"); }
        }

        public string Group
        {
            get { return _Group; }
            // SetButtonEnable searches Group for the substrings OTO and OCO, so changing the group
            // can move the row into or out of that branch.
            set { _Group = value; Notify("Group"); SetButtonEnable(); }
        }

        public int TouchCondition
        {
            get { return _TouchCondition; }
            set { _TouchCondition = value; Notify("TouchCondition"); }
        }

        public int OriginalQty
        {
            get { return _OriginalQty; }
            set { _OriginalQty = value; Notify("OriginalQty"); }
        }

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; Notify("ErrorCode"); }
        }

        public int SlicedType
        {
            get { return _SlicedType; }
            set { _SlicedType = value; Notify("SlicedType"); }
        }

        public string Strategy
        {
            get { return _Strategy; }
            set { _Strategy = value; Notify("Strategy"); }
        }

        public string UserKey1
        {
            get { return _UserKey1; }
            set { _UserKey1 = value; Notify("UserKey1"); }
        }

        public string SpreadType
        {
            get { return _SpreadType; }
            set { _SpreadType = value; Notify("SpreadType"); }
        }

        public string SpreadTypeString
        {
            get { return _SpreadTypeString; }
            set { _SpreadTypeString = value; Notify("SpreadTypeString"); }
        }

        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set { _SetPRIADJ = value; Notify("SetPRIADJ"); }
        }

        public string UserKey3
        {
            get { return _UserKey3; }
            set { _UserKey3 = value; Notify("UserKey3"); }
        }

        public int DayTrade
        {
            get { return _DayTrade; }
            set { _DayTrade = value; Notify("DayTrade"); }
        }

        public int SendQty
        {
            get { return _SendQty; }
            set { _SendQty = value; Notify("SendQty"); }
        }

        public string OptCombID
        {
            get { return _OptCombID; }
            set { _OptCombID = value; Notify("OptCombID"); }
        }

        public int Side
        {
            get { return _Side; }
            set { _Side = value; Notify("Side"); }
        }

        public string ChasePrice
        {
            get { return _ChasePrice; }
            set { _ChasePrice = value; Notify("ChasePrice"); }
        }

        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set { _TradeSymbol = value; Notify("TradeSymbol"); }
        }

        public string OrderPrice_Change
        {
            get { return _OrderPrice_Change; }
            set { _OrderPrice_Change = value; Notify("OrderPrice_Change"); }
        }

        public int OrderQty_Change
        {
            get { return _OrderQty_Change; }
            set { _OrderQty_Change = value; Notify("OrderQty_Change"); }
        }

        public string StopPrice_Change
        {
            get { return _StopPrice_Change; }
            set { _StopPrice_Change = value; Notify("StopPrice_Change"); }
        }

        public Visibility ChangePriceQtyVisibility
        {
            get { return _ChangePriceQtyVisibility; }
            set { _ChangePriceQtyVisibility = value; Notify("ChangePriceQtyVisibility"); }
        }

        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set { _BtnEnable = value; Notify("BtnEnable"); }
        }

        public bool ChangeBtnEnable
        {
            get { return _ChangeBtnEnable; }
            set { _ChangeBtnEnable = value; Notify("ChangeBtnEnable"); }
        }

        public bool MarketBtnEnable
        {
            get { return _MarketBtnEnable; }
            set { _MarketBtnEnable = value; Notify("MarketBtnEnable"); }
        }

        /// <summary>The fills of this order (detail rows under the order in the orders grid).</summary>
        public ObservableCollection<ReportData> DetailData { get; } = new ObservableCollection<ReportData>();

        /// <summary>The raw side "1" buy / "2" sell as the change-order window reads it.</summary>
        public string BuySellForEditOrderWindow => Side > 0 ? Side.ToString() : BuySell;

        /// <summary>
        /// While _Product is null the getter returns ProductName, so assigning Product overrides
        /// the name and assigning null restores the fallback; setting ProductName raises no Product
        /// notification.
        /// </summary>
        public string Product { get { return _Product ?? ProductName; } set { _Product = value; Notify("Product"); } }
        private string _Product;
        /// <summary>
        /// N0 adds group separators and no decimals using the current culture, so 12345 becomes
        /// 12,345 under a culture that groups with commas.
        /// </summary>
        public string OrderQtyString => OrderQty.ToString("N0");
        public string LeavesQtyString => LeavesQty.ToString("N0");
        /// <summary>
        /// Converted by TCoreAPI.Util on each read; setting OrderType or TimeInForce raises only
        /// the raw property name, not these string names.
        /// </summary>
        public string OrderTypeString => TCoreAPI.Util.GetOrderTypeText(OrderType);
        public string TimeInForceString => TCoreAPI.Util.GetTimeInForceText(TimeInForce);

        /// <summary>
        /// The exec types Order can't cancel (ToggleButtons.list_canNotCancel, the same list its report filter "6" and the
        /// hub's re-filter signature use) can no longer be cancelled or sent to market; those, parked (31) and pending
        /// (20) orders, an empty quantity and limit legs of OTO/OCO groups can't be changed.
        /// </summary>
        public void SetButtonEnable()
        {
            // BtnEnable is true exactly when ExecType is absent from the list, and it gates both
            // other flags below.
            BtnEnable = !ToggleButtons.list_canNotCancel.Contains(ExecType);
            // Starting value only: the branches below may turn MarketBtnEnable off again, so one
            // call can raise its notification twice.
            MarketBtnEnable = BtnEnable && ExecType != 31;
            // The first matching branch wins. Example: ExecType 20, not in the list, with OrderQty
            // 5 gives BtnEnable true but change and market false; OrderQty 0 with any allowed
            // ExecType gives the same result.
            if (OrderQty <= 0 || !BtnEnable || ExecType == 31 || ExecType == 20)
            {
                ChangeBtnEnable = false;
                MarketBtnEnable = false;
            }
            else if (Group != null && (Group.Contains("OTO") || Group.Contains("OCO")))
            {
                // Reached only with OrderQty above 0, BtnEnable true and ExecType neither 31 nor
                // 20. The substring match is ordinal and case-sensitive, so a Group of "OCO1"
                // qualifies, while a null Group falls through to the last branch. Here only
                // OrderType 2 may be changed, and market is always off.
                ChangeBtnEnable = OrderType == 2;
                MarketBtnEnable = false;
            }
            else
            {
                // MarketBtnEnable keeps the value set above, which is true on this path because
                // BtnEnable is true and ExecType is not 31.
                ChangeBtnEnable = true;
            }
        }
    }
}
