// Stand-in for the trading core's COM API (interop library TCQuoteWrapperAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx
    {
        public void DoSomething<T3>(object a0, object a1, object a2, ref T3 a3) { Store.Call(this, "DoSomething", a0, a1, a2, a3); }
        public void GeneralQuery(object a0, object a1, object a2, object a3, object a4) { Store.Call(this, "GeneralQuery", a0, a1, a2, a3, a4); }
        public string GetGeneralService(object a0) { return Store.Get<string>(this, "GetGeneralService", a0); }
        public void SetOption(object a0, object a1) { Store.Call(this, "SetOption", a0, a1); }
        public void SetSubscriptionLevel(object a0) { Store.Call(this, "SetSubscriptionLevel", a0); }
        public dynamic SourceIndex { get; set; }
    }

    public partial class QuoteDataOption
    {
        public long Ask { get; set; }
        public long Ask1 { get; set; }
        public long Ask2 { get; set; }
        public long Ask3 { get; set; }
        public long Ask4 { get; set; }
        public dynamic Ask5 { get; set; }
        public dynamic Ask6 { get; set; }
        public dynamic Ask7 { get; set; }
        public dynamic Ask8 { get; set; }
        public dynamic Ask9 { get; set; }
        public int AskVolume { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
        public dynamic AskVolume5 { get; set; }
        public dynamic AskVolume6 { get; set; }
        public dynamic AskVolume7 { get; set; }
        public dynamic AskVolume8 { get; set; }
        public dynamic AskVolume9 { get; set; }
        public dynamic BeginDate { get; set; }
        public dynamic BestAsk { get; set; }
        public dynamic BestAskVolume { get; set; }
        public dynamic BestBid { get; set; }
        public dynamic BestBidVolume { get; set; }
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public long Bid2 { get; set; }
        public long Bid3 { get; set; }
        public long Bid4 { get; set; }
        public dynamic Bid5 { get; set; }
        public dynamic Bid6 { get; set; }
        public dynamic Bid7 { get; set; }
        public dynamic Bid8 { get; set; }
        public dynamic Bid9 { get; set; }
        public int BidVolume { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public dynamic BidVolume5 { get; set; }
        public dynamic BidVolume6 { get; set; }
        public dynamic BidVolume7 { get; set; }
        public dynamic BidVolume8 { get; set; }
        public dynamic BidVolume9 { get; set; }
        public dynamic BuyCount { get; set; }
        public string CallPut { get; set; }
        public int Change { get; set; }
        public string CloseTime { get; set; }
        public dynamic ClosingPrice { get; set; }
        public dynamic Deposit { get; set; }
        public dynamic EndDate { get; set; }
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        public dynamic FilledTime { get; set; }
        public dynamic Future { get; set; }
        public string GetStringItem(object a0) { return Store.Get<string>(this, "GetStringItem", a0); }
        public dynamic GetValueFromIndex(object a0) { return Store.Get<dynamic>(this, "GetValueFromIndex", a0); }
        public dynamic HighPrice { get; set; }
        public dynamic LowPrice { get; set; }
        public long LowerLimitPrice { get; set; }
        public string Month { get; set; }
        public int OpenInterest { get; set; }
        public string OpenTime { get; set; }
        public dynamic OpeningPrice { get; set; }
        public string OptionStyle { get; set; }
        public string PreciseTime { get; set; }
        public long ReferencePrice { get; set; }
        public dynamic Security { get; set; }
        public string SecurityName { get; set; }
        public dynamic SecurityType { get; set; }
        public dynamic SellCount { get; set; }
        public string SetPRIADJ { get; set; }
        public long SettlementPrice { get; set; }
        public dynamic StrikePrice { get; set; }
        public string Symbol { get; set; }
        public dynamic TickSize { get; set; }
        public dynamic TotalAskCount { get; set; }
        public dynamic TotalAskVolume { get; set; }
        public dynamic TotalBidCount { get; set; }
        public dynamic TotalBidVolume { get; set; }
        public dynamic TradeDate { get; set; }
        public int TradeQuantity { get; set; }
        public string TradeSymbol { get; set; }
        public long TradeVolume { get; set; }
        public long TradingPrice { get; set; }
        public string Underlying { get; set; }
        public long UpperLimitPrice { get; set; }
        public long YClosedPrice { get; set; }
        public int YOpenInterest { get; set; }
        public string YTradeDate { get; set; }
        public long YTradeVolume { get; set; }
    }

    public partial class QuoteDataFuture
    {
        public long Ask { get; set; }
        public long Ask1 { get; set; }
        public long Ask2 { get; set; }
        public long Ask3 { get; set; }
        public long Ask4 { get; set; }
        public dynamic Ask5 { get; set; }
        public dynamic Ask6 { get; set; }
        public dynamic Ask7 { get; set; }
        public dynamic Ask8 { get; set; }
        public dynamic Ask9 { get; set; }
        public dynamic AskSize { get; set; }
        public int AskVolume { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
        public dynamic AskVolume5 { get; set; }
        public dynamic AskVolume6 { get; set; }
        public dynamic AskVolume7 { get; set; }
        public dynamic AskVolume8 { get; set; }
        public dynamic AskVolume9 { get; set; }
        public dynamic BeginDate { get; set; }
        public dynamic BestAsk { get; set; }
        public dynamic BestAskVolume { get; set; }
        public dynamic BestBid { get; set; }
        public dynamic BestBidVolume { get; set; }
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public long Bid2 { get; set; }
        public long Bid3 { get; set; }
        public long Bid4 { get; set; }
        public dynamic Bid5 { get; set; }
        public dynamic Bid6 { get; set; }
        public dynamic Bid7 { get; set; }
        public dynamic Bid8 { get; set; }
        public dynamic Bid9 { get; set; }
        public dynamic BidSize { get; set; }
        public int BidVolume { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public dynamic BidVolume5 { get; set; }
        public dynamic BidVolume6 { get; set; }
        public dynamic BidVolume7 { get; set; }
        public dynamic BidVolume8 { get; set; }
        public dynamic BidVolume9 { get; set; }
        public dynamic BuyCount { get; set; }
        public int Change { get; set; }
        public string CloseTime { get; set; }
        public dynamic ClosingPrice { get; set; }
        public dynamic Deposit { get; set; }
        public dynamic EndDate { get; set; }
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        public string ExpiryDate { get; set; }
        public dynamic FilledTime { get; set; }
        public dynamic FirstDerivedAsk { get; set; }
        public dynamic FirstDerivedAskVolume { get; set; }
        public dynamic FirstDerivedBid { get; set; }
        public dynamic FirstDerivedBidVolume { get; set; }
        public dynamic FlagOfBuySell { get; set; }
        public dynamic GetStringFromIndex(object a0) { return Store.Get<dynamic>(this, "GetStringFromIndex", a0); }
        public dynamic GetValueFromIndex(object a0) { return Store.Get<dynamic>(this, "GetValueFromIndex", a0); }
        public dynamic HighPrice { get; set; }
        public dynamic LowPrice { get; set; }
        public long LowerLimitPrice { get; set; }
        public string Month { get; set; }
        public dynamic OpenInterest { get; set; }
        public string OpenTime { get; set; }
        public dynamic OpeningPrice { get; set; }
        public string PreciseTime { get; set; }
        public long ReferencePrice { get; set; }
        public dynamic Security { get; set; }
        public string SecurityName { get; set; }
        public dynamic SecurityType { get; set; }
        public dynamic SellCount { get; set; }
        public long SettlementPrice { get; set; }
        public string Symbol { get; set; }
        public dynamic TickSize { get; set; }
        public dynamic TotalAskCount { get; set; }
        public dynamic TotalAskVolume { get; set; }
        public dynamic TotalBidCount { get; set; }
        public dynamic TotalBidVolume { get; set; }
        public dynamic TradeDate { get; set; }
        public int TradeQuantity { get; set; }
        public long TradeVolume { get; set; }
        public long TradingPrice { get; set; }
        public long UpperLimitPrice { get; set; }
        public long YClosedPrice { get; set; }
        public dynamic YOpenInterest { get; set; }
        public string YTradeDate { get; set; }
        public long YTradeVolume { get; set; }
    }

    public partial class QuoteDataStock
    {
        public long Ask { get; set; }
        public long Ask1 { get; set; }
        public long Ask2 { get; set; }
        public long Ask3 { get; set; }
        public long Ask4 { get; set; }
        public dynamic Ask5 { get; set; }
        public dynamic Ask6 { get; set; }
        public dynamic Ask7 { get; set; }
        public dynamic Ask8 { get; set; }
        public dynamic Ask9 { get; set; }
        public dynamic AskSize { get; set; }
        public int AskVolume { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
        public dynamic AskVolume5 { get; set; }
        public dynamic AskVolume6 { get; set; }
        public dynamic AskVolume7 { get; set; }
        public dynamic AskVolume8 { get; set; }
        public dynamic AskVolume9 { get; set; }
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public long Bid2 { get; set; }
        public long Bid3 { get; set; }
        public long Bid4 { get; set; }
        public dynamic Bid5 { get; set; }
        public dynamic Bid6 { get; set; }
        public dynamic Bid7 { get; set; }
        public dynamic Bid8 { get; set; }
        public dynamic Bid9 { get; set; }
        public dynamic BidSize { get; set; }
        public int BidVolume { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public dynamic BidVolume5 { get; set; }
        public dynamic BidVolume6 { get; set; }
        public dynamic BidVolume7 { get; set; }
        public dynamic BidVolume8 { get; set; }
        public dynamic BidVolume9 { get; set; }
        public int Change { get; set; }
        public string CloseTime { get; set; }
        public dynamic ClosingPrice { get; set; }
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        public dynamic FilledTime { get; set; }
        public dynamic FlagOfBuySell { get; set; }
        public dynamic GetValueFromIndex(object a0) { return Store.Get<dynamic>(this, "GetValueFromIndex", a0); }
        public dynamic HighPrice { get; set; }
        public dynamic LowPrice { get; set; }
        public long LowerLimitPrice { get; set; }
        public string OpenTime { get; set; }
        public dynamic OpeningPrice { get; set; }
        public string PreciseTime { get; set; }
        public long ReferencePrice { get; set; }
        public dynamic Security { get; set; }
        public string SecurityName { get; set; }
        public dynamic SecurityType { get; set; }
        public string Symbol { get; set; }
        public dynamic TotalAskCount { get; set; }
        public dynamic TotalAskVolume { get; set; }
        public dynamic TotalBidCount { get; set; }
        public dynamic TotalBidVolume { get; set; }
        public dynamic TradeDate { get; set; }
        public int TradeQuantity { get; set; }
        public long TradeVolume { get; set; }
        public long TradingPrice { get; set; }
        public long UpperLimitPrice { get; set; }
        public long YClosedPrice { get; set; }
        public long YTradeVolume { get; set; }
    }

    public partial class DataParameters
    {
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public string CountMonth { get; set; }
        public dynamic EndTime { get; set; }
        public string Exchange { get; set; }
        public dynamic ExpiryIndex { get; set; }
        public string ExtParam { get; set; }
        public string GreeksType { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public int OnlyCache { get; set; }
        public dynamic PriceScale { get; set; }
        public dynamic Right { get; set; }
        public dynamic SKCode { get; set; }
        public dynamic Security { get; set; }
        public int SecurityType { get; set; }
        public dynamic StartTime { get; set; }
        public dynamic Strike { get; set; }
        public dynamic StrikePrice { get; set; }
        public dynamic StrikePrice2 { get; set; }
        public string Symbol { get; set; }
    }

    public partial class OptionGreeks
    {
        public dynamic Ask { get; set; }
        public long BIV { get; set; }
        public dynamic Bid { get; set; }
        public long Delta { get; set; }
        public long ExtVal { get; set; }
        public long Gamma { get; set; }
        public string GetGreeksString(object a0) { return Store.Get<string>(this, "GetGreeksString", a0); }
        public dynamic GetGreeksValue(object a0) { return Store.Get<dynamic>(this, "GetGreeksValue", a0); }
        public dynamic GetValueFromIndex(object a0) { return Store.Get<dynamic>(this, "GetValueFromIndex", a0); }
        public string GreeksType { get; set; }
        public dynamic HV_W13 { get; set; }
        public long HV_W26 { get; set; }
        public long HV_W4 { get; set; }
        public long HV_W52 { get; set; }
        public dynamic HV_W8 { get; set; }
        public long ImpVol { get; set; }
        public long IntVal { get; set; }
        public dynamic Last { get; set; }
        public long Margin { get; set; }
        public dynamic OI { get; set; }
        public long PreImpVol { get; set; }
        public dynamic PreOI { get; set; }
        public string PreciseTime { get; set; }
        public long Rho { get; set; }
        public long SIV { get; set; }
        public string Symbol { get; set; }
        public long TheoVal { get; set; }
        public long Theta { get; set; }
        public dynamic TradingDay { get; set; }
        public dynamic TradingHours { get; set; }
        public dynamic UndOI { get; set; }
        public dynamic UndVol { get; set; }
        public dynamic UnderlyingAsset { get; set; }
        public int VIX { get; set; }
        public long Vega { get; set; }
        public dynamic Vol { get; set; }
    }

    public partial class qdOptionGreeks
    {
        public dynamic Delta { get; set; }
        public dynamic Gamma { get; set; }
        public dynamic GetGreeksValue(object a0) { return Store.Get<dynamic>(this, "GetGreeksValue", a0); }
        public dynamic ImpVol { get; set; }
        public dynamic Rho { get; set; }
        public string Symbol { get; set; }
        public dynamic Theta { get; set; }
        public dynamic TradingDay { get; set; }
        public dynamic TradingHours { get; set; }
        public dynamic VIX { get; set; }
        public dynamic Vega { get; set; }
    }

    public partial class UsedefQuote
    {
        public string GetStringFromIndex(object a0) { return Store.Get<string>(this, "GetStringFromIndex", a0); }
        public dynamic GetValueFromIndex(object a0) { return Store.Get<dynamic>(this, "GetValueFromIndex", a0); }
    }

    public partial class TimeAndSales
    {
        public string Symbol { get; set; }
    }

    public partial class TimeAndSalesItem
    {
        public dynamic Ask { get; set; }
        public dynamic Bid { get; set; }
        public dynamic Date { get; set; }
        public dynamic FilledTime { get; set; }
        public long GetItemValue(object a0) { return Store.Get<long>(this, "GetItemValue", a0); }
        public dynamic ItemIndex { get; set; }
        public dynamic TradeQuantity { get; set; }
        public dynamic TradeVolume { get; set; }
        public dynamic TradingPrice { get; set; }
    }

    public partial class TechanicalAnalysis
    {
        public dynamic DataType { get; set; }
        public dynamic EndTime { get; set; }
        public dynamic GetItemData(object a0, object a1) { return Store.Get<dynamic>(this, "GetItemData", a0, a1); }
        public int ItemCount { get; set; }
        public dynamic StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public partial class TechanicalAnalysisItem
    {
        public dynamic Close { get; set; }
        public dynamic Date { get; set; }
        public dynamic DownTick { get; set; }
        public dynamic DownVolume { get; set; }
        public long GetOptValue(object a0) { return Store.Get<long>(this, "GetOptValue", a0); }
        public dynamic High { get; set; }
        public dynamic ItemIndex { get; set; }
        public dynamic Low { get; set; }
        public dynamic Open { get; set; }
        public dynamic Time { get; set; }
        public dynamic UnchVolume { get; set; }
        public dynamic UpTick { get; set; }
        public dynamic UpVolume { get; set; }
        public dynamic Volume { get; set; }
    }

    public partial class PriceByVolume
    {
        public dynamic EndTime { get; set; }
        public dynamic StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public partial class PriceByVolumeItem
    {
        public int GetDnQuantity(object a0) { return Store.Get<int>(this, "GetDnQuantity", a0); }
        public long GetPrice(object a0) { return Store.Get<long>(this, "GetPrice", a0); }
        public int GetQuantity(object a0) { return Store.Get<int>(this, "GetQuantity", a0); }
        public int GetUpQuantity(object a0) { return Store.Get<int>(this, "GetUpQuantity", a0); }
        public int ItemCount { get; set; }
    }

    public partial class GeneralData
    {
        public string GetItemString(object a0, object a1) { return Store.Get<string>(this, "GetItemString", a0, a1); }
        public dynamic GetStringData(object a0) { return Store.Get<dynamic>(this, "GetStringData", a0); }
        public dynamic GetValueData(object a0) { return Store.Get<dynamic>(this, "GetValueData", a0); }
    }
}
