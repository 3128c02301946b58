// Stand-in for the trading core's COM API (interop library TCTradeWrapperAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx
    {
        public void CancelSpreadOrder(object a0) { Store.Call(this, "CancelSpreadOrder", a0); }
        public int ChangeOrderAction(object a0, object a1) { Store.Call(this, "ChangeOrderAction", a0, a1); return 0; }
        public void DoSomething<T3>(object a0, object a1, object a2, ref T3 a3) { Store.Call(this, "DoSomething", a0, a1, a2, a3); }
        public void ExtendOrder(object a0, object a1, object a2) { Store.Call(this, "ExtendOrder", a0, a1, a2); }
        public void GeneralQuery(object a0, object a1, object a2, object a3, object a4) { Store.Call(this, "GeneralQuery", a0, a1, a2, a3, a4); }
        public string GetGeneralService(object a0) { return Store.Get<string>(this, "GetGeneralService", a0); }
        public string GetNoMarketTrans(object a0, object a1) { return Store.Get<string>(this, "GetNoMarketTrans", a0, a1); }
        public string GetOrderTypeMatrix(object a0, object a1, object a2, object a3 = null) { return Store.Get<string>(this, "GetOrderTypeMatrix", a0, a1, a2, a3); }
        public void GetPositionTracker(object a0) { Store.Call(this, "GetPositionTracker", a0); }
        public dynamic GetTradeDate(object a0, object a1, object a2, object a3) { return Store.Get<dynamic>(this, "GetTradeDate", a0, a1, a2, a3); }
        public void NewBankFutTransfer(object a0, object a1) { Store.Call(this, "NewBankFutTransfer", a0, a1); }
        public string NewSpreadOrder(object a0) { return Store.Get<string>(this, "NewSpreadOrder", a0); }
        public void NewStrategyOrder(object a0) { Store.Call(this, "NewStrategyOrder", a0); }
        public void QueryAccountData(object a0, object a1, object a2) { Store.Call(this, "QueryAccountData", a0, a1, a2); }
        public void SetAccountSubscriptionLevel(object a0) { Store.Call(this, "SetAccountSubscriptionLevel", a0); }
    }

    public partial class ADIAccount
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string GetStringItem(object a0) { return Store.Get<string>(this, "GetStringItem", a0); }
        public int GetSubAccountCount() { return Store.Get<int>(this, "GetSubAccountCount"); }
        public string GetSubAccountData(object a0) { return Store.Get<string>(this, "GetSubAccountData", a0); }
        public string LoginID { get; set; }
        public string OrderExchange { get; set; }
        public int Status { get; set; }
        public dynamic UserAddGroup { get; set; }
        public string UserName { get; set; }
    }

    public partial class ADIPosition
    {
        public dynamic AbandonFrozen { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public dynamic AvgPrice { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public dynamic CashIn { get; set; }
        public long CloseAmount { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public dynamic CloseVolume { get; set; }
        public dynamic CombLongFrozen { get; set; }
        public dynamic CombShortFrozen { get; set; }
        public long Commission { get; set; }
        public dynamic Covered { get; set; }
        public dynamic CurrencyToSystem { get; set; }
        public string Exchange { get; set; }
        public long FrozenCash { get; set; }
        public long FrozenMargin { get; set; }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
        public dynamic GetItemVal(object a0) { return Store.Get<dynamic>(this, "GetItemVal", a0); }
        public dynamic Lock_ExecFrozen { get; set; }
        public string LoginID { get; set; }
        public int LongAvailable { get; set; }
        public long LongAvgPrice { get; set; }
        public dynamic LongFrozen { get; set; }
        public long LongFrozenAmount { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public long OpenAmount { get; set; }
        public long OpenCost { get; set; }
        public dynamic OpenDate { get; set; }
        public long OpenPrice { get; set; }
        public dynamic OpenVolume { get; set; }
        public long PositionCost { get; set; }
        public dynamic PreMargin { get; set; }
        public long PrevSettlementPrice { get; set; }
        public int Quantity { get; set; }
        public dynamic Security { get; set; }
        public string Security2 { get; set; }
        public string SecurityType { get; set; }
        public long SettlementPrice { get; set; }
        public int ShortAvailable { get; set; }
        public long ShortAvgPrice { get; set; }
        public dynamic ShortFrozen { get; set; }
        public long ShortFrozenAmount { get; set; }
        public int Side { get; set; }
        public dynamic Side1 { get; set; }
        public dynamic Side2 { get; set; }
        public dynamic StrikeFrozen { get; set; }
        public long StrikeFrozenAmount { get; set; }
        public dynamic StrikePrice { get; set; }
        public dynamic StrikePrice2 { get; set; }
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public dynamic TdBuyQty { get; set; }
        public dynamic TdSellQty { get; set; }
        public dynamic TdTotalQty { get; set; }
        public dynamic TodayLongQty { get; set; }
        public dynamic TodayShortQty { get; set; }
        public dynamic TransactDate { get; set; }
        public dynamic TransactTime { get; set; }
        public long UsedMargin { get; set; }
        public string UserName { get; set; }
        public dynamic WorkingLong { get; set; }
        public dynamic WorkingShort { get; set; }
        public dynamic YdLongQty { get; set; }
        public dynamic YdShortQty { get; set; }
    }

    public partial class ADIMargin
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public dynamic AccountValueAtMarket { get; set; }
        public long BeginningBalance { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public dynamic BrokerageFee { get; set; }
        public dynamic CashActivity { get; set; }
        public dynamic CashIn { get; set; }
        public long Commissions { get; set; }
        public dynamic ConvertedAccountValueAtMkt { get; set; }
        public dynamic Credit { get; set; }
        public long CurrMargin { get; set; }
        public dynamic CurrencyConversionRate { get; set; }
        public string CurrencyToClient { get; set; }
        public dynamic CurrencyToSystem { get; set; }
        public dynamic DeliveryMargin { get; set; }
        public long Deposit { get; set; }
        public long EndingBalance { get; set; }
        public long ExcessEquity { get; set; }
        public dynamic ExchangeClearinigFee { get; set; }
        public dynamic ExchangeDeliveryMargin { get; set; }
        public dynamic ExchangeMargin { get; set; }
        public dynamic ExerciseIncome { get; set; }
        public long FrozenCash { get; set; }
        public long FrozenCommission { get; set; }
        public long FrozenMargin { get; set; }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
        public long GrossPL { get; set; }
        public dynamic IncomeBalance { get; set; }
        public dynamic InitialMarginRequirement { get; set; }
        public dynamic Interest { get; set; }
        public dynamic InterestBase { get; set; }
        public string LoginID { get; set; }
        public dynamic MaintenanceMarginRequirement { get; set; }
        public dynamic MarginDeficit { get; set; }
        public dynamic Mortgage { get; set; }
        public dynamic NetPL { get; set; }
        public dynamic OpenTradeEquity { get; set; }
        public dynamic OptionNetMarketValue { get; set; }
        public long OptionPremium { get; set; }
        public dynamic PreCredit { get; set; }
        public dynamic PreDeposit { get; set; }
        public dynamic PreMargin { get; set; }
        public dynamic PreMortgage { get; set; }
        public dynamic ReserveBalance { get; set; }
        public long TotalEquity { get; set; }
        public dynamic TransactDate { get; set; }
        public dynamic TransactTime { get; set; }
        public string UserName { get; set; }
        public long Withdraw { get; set; }
        public dynamic WithdrawQuota { get; set; }
    }

    public partial class ADIExerciseStatus
    {
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
    }

    public partial class ADIFutureClosedPosition
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public long ClosePrice { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public int CloseQuantity { get; set; }
        public string Exchange { get; set; }
        public long Fee { get; set; }
        public dynamic OpenDate { get; set; }
        public long OpenPrice { get; set; }
        public string OrderID { get; set; }
        public string OrgOrderID { get; set; }
        public int Side { get; set; }
        public string Symbol { get; set; }
        public long Tax { get; set; }
        public dynamic TradingDay { get; set; }
        public dynamic TransactDate { get; set; }
        public dynamic TransactTime { get; set; }
    }

    public partial class adiPositionTracker
    {
        public dynamic GetSubKeys(object a0) { return Store.Get<dynamic>(this, "GetSubKeys", a0); }
    }

    public partial class adiCombinationOrderItem
    {
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
    }

    public partial class RPTExecutionReport
    {
        public string Account { get; set; }
        public dynamic AvgPrice { get; set; }
        public string BrokerID { get; set; }
        public string CallPut { get; set; }
        public int CumQty { get; set; }
        public dynamic DayTrade { get; set; }
        public dynamic ErrorCode { get; set; }
        public long ExCode { get; set; }
        public string Exchange { get; set; }
        public int ExecType { get; set; }
        public string ExecTypeText { get; set; }
        public int FilledOrdersCount { get; set; }
        public string GetFilledOrderReportID(object a0) { return Store.Get<string>(this, "GetFilledOrderReportID", a0); }
        public string Group { get; set; }
        public int LeavesQty { get; set; }
        public string OrderID { get; set; }
        public int OrderQty { get; set; }
        public dynamic OrderResult { get; set; }
        public dynamic OrderType { get; set; }
        public int OriginalQty { get; set; }
        public int PositionEffect { get; set; }
        public long Price { get; set; }
        public string ReportID { get; set; }
        public dynamic SecurityType { get; set; }
        public int Side { get; set; }
        public long StopPrice { get; set; }
        public string Strategy { get; set; }
        public dynamic StrikePrice { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public dynamic TimeInForce { get; set; }
        public dynamic TouchCondition { get; set; }
        public dynamic TrailingAmount { get; set; }
        public dynamic TransactDate { get; set; }
        public dynamic TransactTime { get; set; }
        public dynamic TriggeredPrice { get; set; }
        public string UserKey1 { get; set; }
        public dynamic UserKey2 { get; set; }
        public string UserKey3 { get; set; }
    }

    public partial class RPTReports
    {

    }

    public partial class RptFilledOrder
    {
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string CallPut { get; set; }
        public dynamic ExCode { get; set; }
        public string Exchange { get; set; }
        public long MatchedPrice { get; set; }
        public dynamic MatchedQty { get; set; }
        public string OrderID { get; set; }
        public dynamic PositionEffect { get; set; }
        public string ReportID { get; set; }
        public dynamic Security { get; set; }
        public dynamic SecurityType { get; set; }
        public dynamic Side { get; set; }
        public dynamic StrikePrice { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public dynamic TradeType { get; set; }
        public dynamic TransactDate { get; set; }
        public dynamic TransactTime { get; set; }
        public string UserKey1 { get; set; }
        public dynamic UserKey2 { get; set; }
    }

    public partial class RptSpreadOrder
    {
        public string GetItemString(object a0) { return Store.Get<string>(this, "GetItemString", a0); }
        public long GetItemValue(object a0) { return Store.Get<long>(this, "GetItemValue", a0); }
        public dynamic MarketQty { get; set; }
        public dynamic OrderQty { get; set; }
        public long Price { get; set; }
        public dynamic Side { get; set; }
        public string SpdReportID { get; set; }
        public string Symbol { get; set; }
        public string UserKey1 { get; set; }
    }

    public partial class NOPFutOpt
    {
        public string Account { get; set; }
        public dynamic Breakeven { get; set; }
        public dynamic BreakevenOffset { get; set; }
        public string BrokerID { get; set; }
        public string ChasePrice { get; set; }
        public dynamic Consecutive { get; set; }
        public dynamic DayTrade { get; set; }
        public int DiscloseQty { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public dynamic Interval { get; set; }
        public dynamic LeftoverAction { get; set; }
        public dynamic NumberOfRetries { get; set; }
        public int OrderQty { get; set; }
        public dynamic OrderType { get; set; }
        public dynamic PositionEffect { get; set; }
        public string Price { get; set; }
        public dynamic RetryInterval { get; set; }
        public void SetExtraStr(object a0, object a1) { Store.Call(this, "SetExtraStr", a0, a1); }
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public dynamic SlicedType { get; set; }
        public int SpreadType { get; set; }
        public string StopPrice { get; set; }
        public string Strategy { get; set; }
        public string Symbol { get; set; }
        public int Synthetic { get; set; }
        public int TimeInForce { get; set; }
        public int TouchCondition { get; set; }
        public int TouchField { get; set; }
        public string TouchPrice { get; set; }
        public dynamic TrailingAmount { get; set; }
        public dynamic TrailingField { get; set; }
        public dynamic TrailingType { get; set; }
        public string UserKey1 { get; set; }
        public dynamic UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public dynamic Variance { get; set; }
    }

    public partial class NOPStock
    {
        public string Account { get; set; }
        public dynamic Breakeven { get; set; }
        public dynamic BreakevenOffset { get; set; }
        public string BrokerID { get; set; }
        public string ChasePrice { get; set; }
        public dynamic DiscloseQty { get; set; }
        public string Exchange { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public dynamic Interval { get; set; }
        public dynamic LeftoverAction { get; set; }
        public int OrderQty { get; set; }
        public dynamic OrderType { get; set; }
        public string Price { get; set; }
        public dynamic Security { get; set; }
        public int Side { get; set; }
        public int SlicedType { get; set; }
        public string StopPrice { get; set; }
        public string Strategy { get; set; }
        public string Symbol { get; set; }
        public int Synthetic { get; set; }
        public int TimeInForce { get; set; }
        public int TouchCondition { get; set; }
        public int TouchField { get; set; }
        public string TouchPrice { get; set; }
        public dynamic TrailingAmount { get; set; }
        public dynamic TrailingField { get; set; }
        public dynamic TrailingType { get; set; }
        public string UserKey1 { get; set; }
        public dynamic UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public dynamic Variance { get; set; }
    }

    public partial class NOPReplaceOrder
    {
        public dynamic OrderQty { get; set; }
        public dynamic Price { get; set; }
        public int ReplaceExecType { get; set; }
        public string ReportID { get; set; }
        public dynamic StopPrice { get; set; }
        public dynamic TimeInForce { get; set; }
        public dynamic TouchCondition { get; set; }
        public dynamic TouchField { get; set; }
        public string TouchPrice { get; set; }
    }

    public partial class adiBankItem
    {
        public string BankAccount { get; set; }
        public long BankBalance { get; set; }
        public int BankBalanceTime { get; set; }
        public string BankBrchID { get; set; }
        public string BankID { get; set; }
        public string BankName { get; set; }
        public string Currency { get; set; }
    }

    public partial class adiBankTransfer
    {
        public string Account { get; set; }
        public dynamic AvailabilityFlag { get; set; }
        public string BankAccount { get; set; }
        public string BankID { get; set; }
        public string BrokerID { get; set; }
        public string Currency { get; set; }
        public dynamic ErrorMsg { get; set; }
        public dynamic FunCode { get; set; }
        public dynamic TradeAmount { get; set; }
        public dynamic TradeDate { get; set; }
        public dynamic TradeTime { get; set; }
    }

    public partial class nopBankFutTransfer
    {
        public string Account { get; set; }
        public string BankAccount { get; set; }
        public string BankBrchID { get; set; }
        public string BankID { get; set; }
        public dynamic BankPassword { get; set; }
        public string BrokerID { get; set; }
        public string Currency { get; set; }
        public dynamic FunCode { get; set; }
        public dynamic Password { get; set; }
        public dynamic TradeAmount { get; set; }
    }
}
