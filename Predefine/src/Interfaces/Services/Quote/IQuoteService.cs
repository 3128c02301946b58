/*
 * Declares the market-data contract: live quotes and greeks, snapshots, intraday and daily history
 * series, smiles, topics and reference lookups. History data flows in two steps. A Sub method
 * registers a symbol and time range, and an event reports using only strings and ints. Get methods
 * taking that same symbol and range, plus an Index, then read individual records. Each UnSub
 * method has the same parameter list as its Sub counterpart, so a release is expressed with the
 * arguments used to subscribe. Live quote and greeks events pass QuoteData or GreeksData directly.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface IQuoteService
    {
        /// <summary>
        /// Live updates carry the data object keyed by one string, while the snapshot events add a
        /// second string.
        /// </summary>
        event Action<string, QuoteData> OnQuoteData;
        event Action<string, GreeksData> OnGreeksData;
        event Action<string, string, QuoteData> OnSnapshotQuoteData;
        event Action<string, string, GreeksData> OnSnapshotGreeksData;
        event Action<string, string> OnSnapshotSymbolList;
        event Action<string, UserDefineData> OnUserDefineData;
        /// <summary>
        /// History events carry a string and three ints. A trailing string appears on exactly those
        /// series whose Sub and Get methods accept a PiecewiseKey.
        /// </summary>
        event Action<string, int, int, int, string> On1SecData;
        event Action<string, int, int, int> OnMatchListData;
        event Action<string, int, int, int> OnPriceListData;
        event Action<string, int, int, int, string> OnMinKData;
        event Action<string, int, int, int> OnDayKData;
        event Action<string,int,int,int> OnDayIvData;
        event Action<string,int,int,int> OnDayPCRatioData;
        event Action<string, int, int, int, string> OnMinGreeksData;
        event Action<string, int, int, int> OnDayGreeksData;
        
        event Action<string, int, int, int, string> OnMinIvData;
        event Action<string, int, int, int, string> OnMinPCRatioData;
        event Action<string, int, int, int> OnHistoryTickData;
        event Action<string, int, int, int, string> On1SecGreeksData;
        event Action<string, int, int, int, string> On1SecIvData;
        /// <summary>
        /// Smile events use long start and end values, matching the long ranges taken by SubSmile
        /// and SubDaySmile.
        /// </summary>
        event Action<string, long, long, int> OnSmileData;
        event Action<string, long, long, int> OnDaySmileData;
        /// <summary>
        /// Takes no arguments, unlike IOrderService.OnInitialized, which passes a bool.
        /// </summary>
        event Action OnInitialized;
        event Action<string> OnSubSecurityClear;
        /// <summary>
        /// The last argument is typed object, so handlers must cast it.
        /// </summary>
        event Action<string, int, string, object> OnSetTopic;

        #region Initialize

        void Initialize();

        #endregion Initialize

        #region Sub/UnSub
        void SubSymbol(string Symbol);
        void UnSubSymbol(string Symbol);
        /// <summary>
        /// The Ex forms add a widget ID string beside the symbol. Callers using named arguments
        /// must write WigetID here but WidgetID in UnSubSymbolEx, because the parameter names
        /// differ.
        /// </summary>
        void SubSymbolEx(string Symbol, string WigetID);
        void UnSubSymbolEx(string Symbol, string WidgetID);
        void SubUserDefine(string Symbol, string ExtParam);
        void UnSubUserDefine(string Symbol, string ExtParam);
        void SubGreeks(string Symbol, string GreeksType = "");
        void UnSubGreeks(string Symbol, string GreeksType = "");
        void SubGreeksEx(string Symbol, string WidgetID, string GreeksType = "");
        void UnSubGreeksEx(string Symbol, string WidgetID, string GreeksType = "");
        /// <summary>
        /// Range subscriptions take int start and end values. The same values, plus PiecewiseKey
        /// where present, are repeated when reading records with the Get method.
        /// </summary>
        void Sub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void Sub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void Sub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void SubMatchList(string Symbol, int StartTime, int EndTime);
        void UnSubMatchList(string Symbol, int StartTime, int EndTime);
        void SubPriceList(string Symbol, int StartTime, int EndTime);
        void UnSubPriceList(string Symbol, int StartTime, int EndTime);
        void SubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void SubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void SubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void SubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        void UnSubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "");
        /// <summary>
        /// HistoryTick takes strGreeksType instead of PiecewiseKey, and its event and Get method
        /// carry no trailing string.
        /// </summary>
        void SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "");
        void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "");
        void SubDayK(string Symbol, int StartTime, int EndTime);
        void UnSubDayK(string Symbol, int StartTime, int EndTime);
        void SubDayIv(string Symbol, int StartTime, int EndTime);
        void UnSubDayIv(string Symbol, int StartTime, int EndTime);
        void SubDayPCRatio(string Symbol, int StartTime, int EndTime);
        void UnSubDayPCRatio(string Symbol, int StartTime, int EndTime);
        void SubDayGreeks(string Symbol, int StartTime, int EndTime);
        void UnSubDayGreeks(string Symbol, int StartTime, int EndTime);
        /// <summary>
        /// SubSnapshotSymbol and SubSnapshotGreeks below take a Date string instead of a range, and
        /// they have no UnSub counterpart.
        /// </summary>
        void SubSnapshot(string Symbol, int StartTime, int EndTime);
        void UnSubSnapshot(string Symbol, int StartTime, int EndTime);
        void SubSnapshotSymbol(string Symbol, string Date);
        void SubSnapshotGreeks(string Symbol, string Date);
        /// <summary>
        /// The Extend variants add an int Param1 and an optional string Param2 to the DayK and MinK
        /// ranges; the minute form keeps PiecewiseKey.
        /// </summary>
        void SubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "");
        void UnSubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "");
        void SubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "");
        void UnSubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "");
        void SubSmile(string Symbol, long StartTime, long EndTime);
        void UnSubSmile(string Symbol, long StartTime, long EndTime);
        void SubDaySmile(string Symbol, long StartTime, long EndTime);
        void UnSubDaySmile(string Symbol, long StartTime, long EndTime);
        #endregion

        #region General
        bool IsHoliday(string strDate, string strSymbol);
        string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut);
        string GetProductCurrency(string Symbol);
        string GetCurrencyExchangeRate(string Currency);
        string GetExpirationDate(string Symbol);
        /// <summary>
        /// Param3 is passed by value, unlike the ref object in IOrderService.DoSomething, so an
        /// implementation cannot hand a replacement object back to the caller.
        /// </summary>
        void DoSomething(int FuncType, int Param1, string Param2, object Param3);
        SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index);
        /// <summary>
        /// Price-list records are addressed by two indexes, whereas GetPriceListLastData takes
        /// none.
        /// </summary>
        PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2);
        PriceListData GetPriceListLastData(string Symbol, int StartTime, int EndTime);
        MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index);
        VolData GetDayIvData(string Symbol, int StartTime, int EndTime, int Index);
        VolData GetDayPCRatioData(string Symbol, int StartTime, int EndTime, int Index);
        VolData GetMinGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        VolData GetDayGreeksData(string Symbol, int StartTime, int EndTime, int Index);
        VolData GetMinIvData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        VolData GetMinPCRatioData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        SecGreeksData Get1SecGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        SecGreeksData Get1SecIvData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "");
        HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index);
        /// <summary>
        /// The smile getters return a string rather than a typed record.
        /// </summary>
        string GetSmileData(string Symbol, long StartTime, long EndTime, int Index);
        string GetDaySmileData(string Symbol, long StartTime, long EndTime, int Index);
        /// <summary>
        /// Converts a long price for display; the _Spread variant also takes the tick size as a
        /// decimal.
        /// </summary>
        string TCoreConvertToDisplay(string Symbol, long Price);
        string TCoreConvertToDisplay_Spread(string Symbol, long Price, decimal TickSize);
        void TopicSub(string Topic);
        void TopicUnsub(string Topic);
        void TopicPublish(string Topic, int Param1, string Param2);
        void SetUserConfig(string Name, int FuncCode, string JsonDataString);
        string GetGeneralService(string key);
        #endregion

        #region SymbolList
        string SymbolLookup(int SymbolType, string KeyWord);
        #endregion

        #region Snapshot
        /// <summary>
        /// Snapshot lookups are keyed by Date and Product strings, and the underlying lookup also
        /// takes a Month.
        /// </summary>
        List<string> GetSnapshotSymbolList(string Date, string Product);
        List<string> GetSnapshotMonthList(string Date, string Product);
        string GetSnapshotUnderlying(string Date, string Product, string Month);
        List<string> GetSnapshotHotMonth(string Date, string Product);
        #endregion

        #region 暂时放置
        /// <summary>
        /// Takes a HistoryType and a symbol, so each cache removal names one history kind for one
        /// symbol.
        /// </summary>
        void RemoveHistoryCache(HistoryType enumType, string symbol);
        #endregion

        #region Save & load symbol
        /// <summary>
        /// Neither method takes arguments, so the symbol set that is saved and later re-subscribed
        /// is held by the implementation.
        /// </summary>
        void SaveQuoteSymbol();
        void SubSavedQuoteSymbols();
        #endregion
        #region get trading days
        /// <summary>
        /// The one-argument overload takes no date bounds; the other bounds the count with int
        /// start and end dates.
        /// </summary>
        int GetTradeingDays(string Symbol);
        int GetTradeingDays(string Symbol, int StartDate, int EndDate);
        #endregion
        string GetQuotePreferenceSetting(string Symbol,string Key);
    }
}
