/*
 * Receives events from the TCore quote API for the partial RenneTix class and turns them into the
 * class's own events and pending-update queues. QuoteAPI_OnCommandMsg and
 * QuoteAPI_OnGeneralServiceUpdate track the connection. A connect message raises OnInitialized and
 * subscribes topics. The first general-service update after it sets _isConnected and resumes
 * worker, and a series-restore message clears cached objects by symbol substring.
 * QuoteAPI_OnQuoteDataSyn feeds user-defined quotes to _quoteWorkSet. For quotes and Greeks it
 * merges changed column names per key, keeps only the latest data object and resumes qUptWorker or
 * gkUptWorker, ordering Greeks keys in grkUptQueue. OnQuoteStoreTask and OnQuoteHistoryStoreTask
 * map a stored value by its runtime type to the matching snapshot, history-count or user-defined
 * event, and the Log methods write debug lines limited to one per minute.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using CommonServiceLocator;
using Prism.Ioc;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TCoreAPI.Enums;
using Puzzle.Predefine.Domains.Services;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Dispatches one stored value by its runtime type. A Tuple&lt;string, QuoteData&gt; or
        /// Tuple&lt;string, GreeksData&gt; goes to its snapshot event, with the symbol taken from
        /// the data object and the tuple's string passed second. If a matching event has no
        /// subscribers the chain falls through. Because a tuple is neither QuoteData nor GreeksData
        /// it then reaches the last branch, where the as-cast yields null and nothing is raised.
        /// </summary>
        private void OnQuoteStoreTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            try
            {
                if (value is Tuple<string, string> tp && OnSnapshotSymbolList != null)
                {
                    // Both strings of the tuple are passed in order, Item1 then Item2.
                    OnSnapshotSymbolList(tp.Item1, tp.Item2);
                }
                else if (value is Tuple<string, QuoteData> tp2 && OnSnapshotQuoteData != null)
                {
                    OnSnapshotQuoteData(tp2.Item2.Symbol, tp2.Item1, tp2.Item2);
                }
                else if (value is Tuple<string, GreeksData> tp3 && OnSnapshotGreeksData != null)
                {
                    OnSnapshotGreeksData(tp3.Item2.Symbol, tp3.Item1, tp3.Item2);
                }
                else if (!(value is QuoteData) && !(value is GreeksData))
                {
                    UserDefineData ud = value as UserDefineData;
                    if (ud != null && OnUserDefineData != null)
                    {
                        OnUserDefineData(ud.Symbol, ud);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a subscriber, is logged with its stack
                // trace and not rethrown, so a failing handler cannot escape to the caller.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Maps a history count object to the event for its data kind, passing symbol, start time,
        /// end time and count. PiecewiseKey is added for the per-second, minute K, minute vol and
        /// per-second Greeks kinds. Each call raises at most one event. A type not listed, or a
        /// listed type whose event has no subscribers, does nothing.
        /// </summary>
        private void OnQuoteHistoryStoreTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            try
            {
                // SecDataCount is tested before MatchListDataCount and read through
                // MatchListDataCount casts. A value matching this branch therefore goes only to
                // On1SecData and never to OnMatchListData, even when On1SecData has no
                // subscribers. Keep this order if branches are added.
                if (value is SecDataCount)
                {
                    if (On1SecData != null)
                    {
                        On1SecData(((MatchListDataCount)value).Symbol, ((MatchListDataCount)value).StartTime, ((MatchListDataCount)value).EndTime, ((MatchListDataCount)value).Count, ((MatchListDataCount)value).PiecewiseKey);
                    }
                }
                else if (value is MatchListDataCount)
                {
                    if (OnMatchListData != null)
                    {
                        OnMatchListData(((MatchListDataCount)value).Symbol, ((MatchListDataCount)value).StartTime, ((MatchListDataCount)value).EndTime, ((MatchListDataCount)value).Count);
                    }
                }
                else if (value is PriceListDataCount)
                {
                    if (OnPriceListData != null)
                    {
                        OnPriceListData(((PriceListDataCount)value).Symbol, ((PriceListDataCount)value).StartTime, ((PriceListDataCount)value).EndTime, ((PriceListDataCount)value).Count);
                    }
                }
                else if (value is MinKDataCount)
                {
                    if (OnMinKData != null)
                    {
                        OnMinKData(((MinKDataCount)value).Symbol, ((MinKDataCount)value).StartTime, ((MinKDataCount)value).EndTime, ((MinKDataCount)value).Count, ((MinKDataCount)value).PiecewiseKey);
                    }
                }
                else if (value is DayKDataCount)
                {
                    if (OnDayKData != null)
                    {
                        OnDayKData(((DayKDataCount)value).Symbol, ((DayKDataCount)value).StartTime, ((DayKDataCount)value).EndTime, ((DayKDataCount)value).Count);
                    }
                }
                else if (value is VolDataCount)
                {
                    // ExtendGreeks selects the series: 0 raises OnMinGreeksData, 1 OnMinIvData and
                    // 2 OnMinPCRatioData. Any other value raises nothing, and so does a matching
                    // value whose event has no subscribers.
                    VolDataCount vdc = value as VolDataCount;
                    if (vdc.ExtendGreeks == 0 && OnMinGreeksData != null)
                    {
                        OnMinGreeksData(vdc.Symbol, vdc.StartTime, vdc.EndTime, vdc.Count, vdc.PiecewiseKey);
                    }
                    else if (vdc.ExtendGreeks == 1 && OnMinIvData != null)
                    {
                        OnMinIvData(vdc.Symbol, vdc.StartTime, vdc.EndTime, vdc.Count, vdc.PiecewiseKey);
                    }
                    else if (vdc.ExtendGreeks == 2 && OnMinPCRatioData != null)
                    {
                        OnMinPCRatioData(vdc.Symbol, vdc.StartTime, vdc.EndTime, vdc.Count, vdc.PiecewiseKey);
                    }
                }
                else if (value is DayVolDataCount)
                {
                    // Same ExtendGreeks routing as the minute vol kind, for the day events and
                    // without a PiecewiseKey argument.
                    DayVolDataCount dvdc = value as DayVolDataCount;
                    if (dvdc.ExtendGreeks == 0 && OnDayGreeksData != null)
                    {
                        OnDayGreeksData(dvdc.Symbol, dvdc.StartTime, dvdc.EndTime, dvdc.Count);
                    }
                    else if (dvdc.ExtendGreeks == 1 && OnDayIvData != null)
                    {
                        OnDayIvData(dvdc.Symbol, dvdc.StartTime, dvdc.EndTime, dvdc.Count);
                    }
                    else if (dvdc.ExtendGreeks == 2 && OnDayPCRatioData != null)
                    {
                        OnDayPCRatioData(dvdc.Symbol, dvdc.StartTime, dvdc.EndTime, dvdc.Count);
                    }
                }
                else if (value is HistoryTickDataCount)
                {
                    if (OnHistoryTickData != null)
                    {
                        OnHistoryTickData(((HistoryTickDataCount)value).Symbol, ((HistoryTickDataCount)value).StartTime, ((HistoryTickDataCount)value).EndTime, ((HistoryTickDataCount)value).Count);
                    }
                }
                else if (value is SecGreeksDataCount)
                {
                    // Only ExtendGreeks 0 and 1 are routed for per-second Greeks. A value of 2 or
                    // any other raises nothing here, unlike the minute and day vol kinds.
                    SecGreeksDataCount sgdc = value as SecGreeksDataCount;
                    if (sgdc.ExtendGreeks == 0 && On1SecGreeksData != null)
                    {
                        On1SecGreeksData(((SecGreeksDataCount)value).Symbol, ((SecGreeksDataCount)value).StartTime, ((SecGreeksDataCount)value).EndTime, ((SecGreeksDataCount)value).Count, ((SecGreeksDataCount)value).PiecewiseKey);
                    }
                    else if (sgdc.ExtendGreeks == 1 && On1SecIvData != null)
                    {
                        On1SecIvData(((SecGreeksDataCount)value).Symbol, ((SecGreeksDataCount)value).StartTime, ((SecGreeksDataCount)value).EndTime, ((SecGreeksDataCount)value).Count, ((SecGreeksDataCount)value).PiecewiseKey);
                    }
                }
                else if (value is SmileDataCount)
                {
                    if (OnSmileData != null)
                    {
                        OnSmileData(((SmileDataCount)value).Symbol, ((SmileDataCount)value).StartTime, ((SmileDataCount)value).EndTime, ((SmileDataCount)value).Count);
                    }
                }
                else if (value is DaySmileDataCount && OnDaySmileData != null)
                {
                    OnDaySmileData(((DaySmileDataCount)value).Symbol, ((DaySmileDataCount)value).StartTime, ((DaySmileDataCount)value).EndTime, ((DaySmileDataCount)value).Count);
                }
            }
            catch (Exception ex)
            {
                // Same handling as the store task above: the exception is logged with its stack
                // trace and the call returns normally.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens the quote connection through TCoreAPI.Quote.Connect with the _quoteApi field and
        /// _connectType_, logs the returned code, and then sets the subscription level on the same
        /// API object. Connection state is not recorded here. _isConnected changes only in
        /// QuoteAPI_OnCommandMsg and QuoteAPI_OnGeneralServiceUpdate.
        /// </summary>
        protected void Connect(TCQuoteWrapperAPILib.TCQuoteAPIEx quoteApi)
        {
            int result = TCoreAPI.Quote.Connect(_quoteApi, _connectType_);
            _logManager.Info(string.Format("[{0}] RenneTix Connect result[{0}]", result));

            _quoteApi.SetSubscriptionLevel(1);
        }

        public void SubSavedQuoteSymbols()
        { }

        /// <summary>
        /// Clears cached state for every key that contains the given text as a substring, so a
        /// short text can match many keys. Quote and Greeks entries stay in their dictionaries but
        /// are flagged Clear = true. Price-list entries are removed, and each removal is announced
        /// through OnPriceListData with a count of 0.
        /// </summary>
        protected void ClearQuoteObj(string Clear)
        {
            lock (_dctQuoteData)
            {
                // Only a property of each stored value is set, so the dictionary itself is not
                // modified while its Keys are enumerated.
                foreach (string key in _dctQuoteData.Keys)
                {
                    if (key.Contains(Clear))
                    {
                        _dctQuoteData[key].Clear = true;
                    }
                }
            }
            lock (_dctGreeksData)
            {
                foreach (string key in _dctGreeksData.Keys)
                {
                    if (key.Contains(Clear))
                    {
                        _dctGreeksData[key].Clear = true;
                    }
                }
            }

            try
            {
                // Matching keys are collected first and removed in a second loop, because removing
                // from a Dictionary while enumerating its Keys throws InvalidOperationException.
                // The same list then drives the notifications, which run after the
                // dict_priceListData lock is released.
                List<string> lstKey = new List<string>();
                lock (dict_priceListData)
                {
                    foreach (string item in dict_priceListData.Keys)
                    {
                        if (item.Contains(Clear))
                        {
                            lstKey.Add(item);
                        }
                    }
                    foreach (string item in lstKey)
                    {
                        dict_priceListData.Remove(item);
                    }
                }
                foreach (string item in lstKey)
                {
                    try
                    {
                        // Price-list keys are read as comma-separated fields. The first field is
                        // the symbol, and the second is parsed as an int and passed as both the
                        // start and the end piecewise key. For a key "X,5" the call is
                        // OnPriceListData("X", 5, 5, 0). A key without a second field, a field
                        // that fails to parse, or a throwing subscriber is skipped silently, and
                        // the loop moves on to the next key.
                        string[] items = item.Split(new char[] { ',' });
                        if (OnPriceListData != null)
                        {
                            string symbol = items[0];
                            int startPiecewiseKey = int.Parse(items[1]);
                            int endPiecewiseKey = int.Parse(items[1]);
                            OnPriceListData(symbol, startPiecewiseKey, endPiecewiseKey, 0);
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Handles connection-status and data-service messages from the quote API. Any other
        /// message type is only logged.
        /// </summary>
        protected void QuoteAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            // Every message is logged except data-service series-restore messages. Those skip only
            // the log line and are still handled below.
            if (msgType != (int)TCoreQuoteDLLEventType.EVT_DATASERVICE || msgCode != (int)TCoreQuoteDLLEventCode.CMD_SERIES_RESTORE)
            {
                _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnCommandMsg[{1},{2},{3}] ",
                    _shortID, msgType, msgCode, msgContent));
            }

            if (msgType == (int)TCoreQuoteDLLEventType.EVT_CONNECTIONSTATUS)
            {
                if (msgCode == (int)TCoreQuoteDLLEventCode.CMD_CONNECTED)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix Connected", _shortID));
                    // OnInitialized is raised before the topic subscriptions, so its subscribers
                    // run while those topics are not yet subscribed. _isConnected is not set here;
                    // the next general-service update sets it.
                    if (OnInitialized != null)
                    {
                        OnInitialized();
                    }
                    //註冊SERVICE
                    _quoteApi.TopicSub("App_ShortDollarGreeks");
                    _quoteApi.TopicSub("App_UpdateGreeksSetting2");
                    _quoteApi.TopicSub("SpreadSetting_UpdateOrderSpread");
                    _quoteApi.TopicSub("App_UpdateQuotePreference");
                }
                else if (msgCode == (int)TCoreQuoteDLLEventCode.CMD_DISCONNETED)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix Disconnected", _shortID));
                    // Clearing _isConnected lets the next QuoteAPI_OnGeneralServiceUpdate run its
                    // one-time setup again after a reconnect.
                    _isConnected = false;
                }
            }
            else if (msgType == (int)TCoreQuoteDLLEventType.EVT_DATASERVICE)
            {
                if (msgCode == (int)TCoreQuoteDLLEventCode.CMD_SERIES_RESTORE)
                {
                    // msgContent is the substring filter for ClearQuoteObj. Cached objects are
                    // flagged or removed first, and OnSubSecurityClear then receives the same
                    // text, so its subscribers see the cache already cleared.
                    ClearQuoteObj(msgContent);
                    if (OnSubSecurityClear != null)
                    {
                        OnSubSecurityClear(msgContent);
                    }
                }
            }
        }

        /// <summary>
        /// Runs its body once per connection. The first update while _isConnected is false sets the
        /// flag, reads the login type and resumes worker. Later updates do nothing until a
        /// disconnect message clears the flag.
        /// </summary>
        protected void QuoteAPI_OnGeneralServiceUpdate()
        {
            if (!_isConnected)
            {
                _isConnected = true;
                int loginType;
                // _nLoginType changes only when the permission value parses as an int. A missing
                // or non-numeric value leaves the earlier value in place, and worker is resumed
                // either way.
                if (int.TryParse(_quoteApi.GetGeneralService("PERMISSIONS.General.LoginType"), out loginType))
                {
                    _nLoginType = loginType;
                }
                worker.Resume();
            }
        }
        /// <summary>
        /// Writes one debug line with price, size and book fields for a stock, future or option
        /// quote. Lines are limited by the local wall-clock minute, not by the quote's own time.
        /// Other symbol types match no case and log nothing. Any exception, such as a failed cast,
        /// is swallowed, so logging never disturbs quote handling.
        /// </summary>
        private void LogQuoteData(int symbolType, object quoteData)
        {
            try
            {
                switch (symbolType)
                {
                    case (int)TCoreQuoteDLLSymbolType.EVT_STOCK:
                        QuoteDataStock quoteDataStock = (QuoteDataStock)quoteData;
                        // The local time formatted as yyyyMMddHHmmss parses to a 14-digit number.
                        // Dividing by 100 and truncating gives yyyyMMddHHmm, so a time ending in
                        // 093015 becomes a stamp ending in 0930, and every tick within that minute
                        // shares one stamp.
                        decimal qts_s = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                        if (qts_s > 0)
                        {
                            decimal qtts_s = decimal.Truncate(qts_s / 100);//去除最後兩位數後(秒數)
                            // With logType 0 one stamp is kept per instrument kind, so at most one
                            // stock line is written per minute across all stock symbols. The test
                            // passes only when the minute has moved forward past the stored stamp.
                            if (logType == 0)
                            {
                                if (qtts_s != quote_tick_time_s && qtts_s > quote_tick_time_s)//目前精確度
                                {
                                    quote_tick_time_s = qtts_s;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                        , quoteDataStock.Symbol, quoteDataStock.TradeDate, quoteDataStock.FilledTime, quoteDataStock.TradingPrice, quoteDataStock.TradeQuantity
                                        , quoteDataStock.Bid, quoteDataStock.BidVolume, quoteDataStock.Ask, quoteDataStock.AskVolume, quoteDataStock.TradeVolume));

                                }

                            }
                            else
                            {
                                // In any other logType, stamps are kept per symbol in
                                // dict_quote_tick_time, which stocks, futures and options share. A
                                // symbol seen for the first time always logs, and after that it
                                // logs once per new minute.
                                bool ischange = false;
                                decimal _decimal;
                                if (dict_quote_tick_time.TryGetValue(quoteDataStock.Symbol, out _decimal))
                                {
                                    if (qtts_s != _decimal && qtts_s > _decimal)//目前精確度
                                    {
                                        ischange = true;
                                    }
                                }
                                else
                                {
                                    ischange = true;
                                }
                                if (ischange)
                                {
                                    dict_quote_tick_time[quoteDataStock.Symbol] = qtts_s; _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                        , quoteDataStock.Symbol, quoteDataStock.TradeDate, quoteDataStock.FilledTime, quoteDataStock.TradingPrice, quoteDataStock.TradeQuantity
                                        , quoteDataStock.Bid, quoteDataStock.BidVolume, quoteDataStock.Ask, quoteDataStock.AskVolume, quoteDataStock.TradeVolume));
                                }
                            }
                        }
                        break;
                    case (int)TCoreQuoteDLLSymbolType.EVT_FUTURE:
                        QuoteDataFuture quoteDataFuture = (QuoteDataFuture)quoteData;
                        // Same minute stamp and two logType modes as the stock case, with
                        // quote_tick_time_f as the stamp shared by all futures.
                        decimal qts_f = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                        if (qts_f > 0)
                        {
                            decimal qtts_f = decimal.Truncate(qts_f / 100);//去除最後兩位數後(秒數)
                            if (logType == 0)
                            {
                                if (qtts_f != quote_tick_time_f && qtts_f > quote_tick_time_f)//目前精確度
                                {
                                    quote_tick_time_f = qtts_f;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                    , quoteDataFuture.Symbol, quoteDataFuture.TradeDate, quoteDataFuture.FilledTime, quoteDataFuture.TradingPrice, quoteDataFuture.TradeQuantity
                                    , quoteDataFuture.Bid, quoteDataFuture.BidVolume, quoteDataFuture.Ask, quoteDataFuture.AskVolume, quoteDataFuture.TradeVolume));
                                }
                            }
                            else
                            {
                                bool ischange = false;
                                decimal _decimal;
                                if (dict_quote_tick_time.TryGetValue(quoteDataFuture.Symbol, out _decimal))
                                {
                                    if (qtts_f != _decimal && qtts_f > _decimal)//目前精確度
                                    {
                                        ischange = true;
                                    }
                                }
                                else
                                {
                                    ischange = true;
                                }
                                if (ischange)
                                {
                                    dict_quote_tick_time[quoteDataFuture.Symbol] = qtts_f; _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                        , quoteDataFuture.Symbol, quoteDataFuture.TradeDate, quoteDataFuture.FilledTime, quoteDataFuture.TradingPrice, quoteDataFuture.TradeQuantity
                                        , quoteDataFuture.Bid, quoteDataFuture.BidVolume, quoteDataFuture.Ask, quoteDataFuture.AskVolume, quoteDataFuture.TradeVolume));
                                }
                            }

                        }
                        break;
                    case (int)TCoreQuoteDLLSymbolType.EVT_OPTIONS:
                        QuoteDataOption quoteDataOption = (QuoteDataOption)quoteData;
                        // Same minute stamp and two logType modes as the stock case, with
                        // quote_tick_time_o as the stamp shared by all options.
                        decimal qts_o = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                        if (qts_o > 0)
                        {
                            decimal qtts_o = decimal.Truncate(qts_o / 100);//去除最後兩位數後(秒數)
                            if (logType == 0)
                            {
                                if (qtts_o != quote_tick_time_o && qtts_o > quote_tick_time_o)//目前精確度
                                {
                                    quote_tick_time_o = qtts_o;
                                    _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                    , quoteDataOption.Symbol, quoteDataOption.TradeDate, quoteDataOption.FilledTime, quoteDataOption.TradingPrice, quoteDataOption.TradeQuantity
                                    , quoteDataOption.Bid, quoteDataOption.BidVolume, quoteDataOption.Ask, quoteDataOption.AskVolume, quoteDataOption.TradeVolume));
                                }
                            }
                            else
                            {
                                bool ischange = false;
                                decimal _decimal;
                                if (dict_quote_tick_time.TryGetValue(quoteDataOption.Symbol, out _decimal))
                                {
                                    if (qtts_o != _decimal && qtts_o > _decimal)//目前精確度
                                    {
                                        ischange = true;
                                    }
                                }
                                else
                                {
                                    ischange = true;
                                }
                                if (ischange)
                                {
                                    dict_quote_tick_time[quoteDataOption.Symbol] = qtts_o; _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}"
                                    , quoteDataOption.Symbol, quoteDataOption.TradeDate, quoteDataOption.FilledTime, quoteDataOption.TradingPrice, quoteDataOption.TradeQuantity
                                    , quoteDataOption.Bid, quoteDataOption.BidVolume, quoteDataOption.Ask, quoteDataOption.AskVolume, quoteDataOption.TradeVolume));
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Logs Greeks fields with the same minute stamp and logType modes as LogQuoteData. The
        /// shared stamp is chosen by symbol prefix: TC.O uses greeks_tick_time_o and TC.F uses
        /// greeks_tick_time_f. Symbols with any other prefix are not logged. Exceptions, including
        /// a failed cast to OptionGreeks, are swallowed.
        /// </summary>
        private void LogGreeksData(int symbolType, object quoteData)
        {
            try
            {
                OptionGreeks optionGreeks = (OptionGreeks)quoteData;
                if (optionGreeks.Symbol.StartsWith("TC.O"))
                {
                    decimal qts_o = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (qts_o > 0)
                    {
                        decimal qtts_o = decimal.Truncate(qts_o / 100);//去除最後兩位數後(秒數)
                        if (logType == 0)
                        {
                            if (qtts_o != greeks_tick_time_o && qtts_o > greeks_tick_time_o)//目前精確度
                            {
                                greeks_tick_time_o = qtts_o;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}",
                                                optionGreeks.Symbol, optionGreeks.ImpVol, optionGreeks.BIV, optionGreeks.SIV
                                                , optionGreeks.Delta, optionGreeks.Gamma, optionGreeks.Theta, optionGreeks.Vega));
                            }
                        }
                        else
                        {
                            bool ischange = false;
                            decimal _decimal;
                            // Per-symbol stamps live in dict_greeks_tick_time, separate from the
                            // quote stamps, so a symbol's quote lines and Greeks lines are limited
                            // independently.
                            if (dict_greeks_tick_time.TryGetValue(optionGreeks.Symbol, out _decimal))
                            {
                                if (qtts_o != _decimal && qtts_o > _decimal)//目前精確度
                                {
                                    ischange = true;
                                }
                            }
                            else
                            {
                                ischange = true;
                            }
                            if (ischange)
                            {
                                dict_greeks_tick_time[optionGreeks.Symbol] = qtts_o;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}",
                                                optionGreeks.Symbol, optionGreeks.ImpVol, optionGreeks.BIV, optionGreeks.SIV
                                                , optionGreeks.Delta, optionGreeks.Gamma, optionGreeks.Theta, optionGreeks.Vega));

                            }

                        }
                    }
                }
                else if (optionGreeks.Symbol.StartsWith("TC.F"))
                {
                    decimal qts_f = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (qts_f > 0)
                    {
                        decimal qtts_f = decimal.Truncate(qts_f / 100);//去除最後兩位數後(秒數)
                        if (logType == 0)
                        {
                            if (qtts_f != greeks_tick_time_f && qtts_f > greeks_tick_time_f)//目前精確度
                            {
                                greeks_tick_time_f = qtts_f;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}",
                                                optionGreeks.Symbol, optionGreeks.ImpVol, optionGreeks.BIV, optionGreeks.SIV
                                                , optionGreeks.Delta, optionGreeks.Gamma, optionGreeks.Theta, optionGreeks.Vega));
                            }

                        }
                        else
                        {
                            bool ischange = false;

                            decimal _decimal;
                            if (dict_greeks_tick_time.TryGetValue(optionGreeks.Symbol, out _decimal))
                            {
                                if (qtts_f != _decimal && qtts_f > _decimal)//目前精確度
                                {
                                    ischange = true;
                                }
                            }
                            else
                            {
                                ischange = true;
                            }
                            if (ischange)
                            {
                                dict_greeks_tick_time[optionGreeks.Symbol] = qtts_f;
                                _logManager.Debug(this, string.Format("[QuoteAPI_OnQuoteDataSyn] Greeks s={0} i={1} bi={2} si={3} d={4} g={5} t={6} v={7}",
                                                optionGreeks.Symbol, optionGreeks.ImpVol, optionGreeks.BIV, optionGreeks.SIV
                                                , optionGreeks.Delta, optionGreeks.Gamma, optionGreeks.Theta, optionGreeks.Vega));
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            { }
        }

        /// <summary>
        /// Entry point for pushed data. Transaction-quote data is converted to a UserDefineData and
        /// fed into _quoteWorkSet. Quote and Greeks data are not dispatched here; each is recorded
        /// as pending work, as the latest object plus the union of changed column names, and the
        /// matching worker is resumed. Any exception is logged with _shortID and swallowed.
        /// </summary>
        protected void QuoteAPI_OnQuoteDataSyn(int symbolType, int dataType, object quoteData, string strModified)
        {
            try
            {

                if (dataType == (int)TCoreQuoteDLLDataType.EVT_TRAN_QUOTE)
                {
                    // Conversion is skipped entirely when OnUserDefineData has no subscribers, so
                    // in that case no user-defined data reaches the work set.
                    if (OnUserDefineData != null)
                    {
                        UserDefineData ud = null;
                        ud = GetUserDefineQuote((UsedefQuote)quoteData);
                        if (ud != null)
                        {
                            if (_quoteWorkSet == null)
                            {
                                _logManager.Warn(string.Format("[{0}] RenneTix QuoteAPI_OnQuoteData[{1}] fail, _quoteWorkSet is null", _shortID, ud.Symbol));
                            }
                            else
                            {
                                UserDefineWorkSetDataContext query = new UserDefineWorkSetDataContext
                                {
                                    Key = ud.Symbol,
                                    Value = ud
                                };
                                // The work item is keyed by the UserDefineData's symbol and
                                // carries the converted object as its value.
                                _quoteWorkSet.Feed(query);
                            }
                        }
                    }
                }
                else
                {
                    if (dataType == (int)TCoreQuoteDLLDataType.EVT_QUOTE)
                    {
                        if (quoteData != null)
                        {
                            // Only options carry changed column names. For stocks and futures
                            // lstQuoteColumnNames stays empty, so their update entry records the
                            // symbol with no columns.
                            string strContractMonth = "";
                            List<string> lstQuoteColumnNames = new List<string>();
                            switch (symbolType)
                            {
                                case (int)TCoreQuoteDLLSymbolType.EVT_STOCK:
                                    strContractMonth = ((QuoteDataStock)quoteData).Symbol;
                                    break;
                                case (int)TCoreQuoteDLLSymbolType.EVT_FUTURE:
                                    strContractMonth = ((QuoteDataFuture)quoteData).Symbol;
                                    break;
                                case (int)TCoreQuoteDLLSymbolType.EVT_OPTIONS:
                                    strContractMonth = ((QuoteDataOption)quoteData).Symbol;
                                    // strModified is a semicolon-separated list of changed column
                                    // names. The new names are merged into the list pending in
                                    // quoteUptModified, keeping first-seen order without
                                    // duplicates. For example, pending Bid;Ask plus a new
                                    // Ask;Volume gives Bid, Ask, Volume, and that merged copy
                                    // replaces the stored list.
                                    lstQuoteColumnNames = strModified.Split(';').ToList();
                                    lock (quoteUptModified)
                                    {
                                        if (quoteUptModified.ContainsKey(strContractMonth))
                                        {
                                            List<string> tmp = quoteUptModified[strContractMonth];
                                            if (tmp != null)
                                            {
                                                foreach (string item in lstQuoteColumnNames)
                                                {
                                                    if (!tmp.Contains(item))
                                                    {
                                                        tmp.Add(item);
                                                    }
                                                }
                                                lstQuoteColumnNames = tmp.ToList();
                                            }

                                        }
                                        quoteUptModified[strContractMonth] = lstQuoteColumnNames;
                                    }
                                    break;
                            }

                            // Symbols starting with TC.SP.Algo. are kept out of the debug log but
                            // are still queued like any other quote.
                            if (!strContractMonth.StartsWith("TC.SP.Algo."))
                            {
                                LogQuoteData(symbolType, quoteData);
                            }
                            // _QuoteUpdateDicct_ collects changed column names per symbol by the
                            // same union. A new symbol gets its own copy of the list, so later
                            // merges here do not alter the list stored in quoteUptModified.
                            lock (_QuoteUpdateDicct_)
                            {
                                if (_QuoteUpdateDicct_.TryGetValue(strContractMonth, out List<string> list))
                                {
                                    foreach (string item in lstQuoteColumnNames)
                                    {
                                        if (!list.Contains(item))
                                        {
                                            list.Add(item);
                                        }
                                    }
                                }
                                else
                                {
                                    _QuoteUpdateDicct_[strContractMonth] = new List<string>(lstQuoteColumnNames);
                                }
                            }

                            // Only the latest data object per symbol is kept. Several updates that
                            // arrive before the worker runs collapse into one object, while their
                            // column names are unioned.
                            quoteUptToObj[strContractMonth] = quoteData;
                            quoteSymbolToType[strContractMonth] = symbolType;

                            // Resume is called on every quote, including one for a symbol that is
                            // already pending.
                            qUptWorker.Resume();
                        }
                    }

                    else if (dataType == (int)TCoreQuoteDLLDataType.EVT_GREEKS)
                    {
                        if (quoteData != null)
                        {
                            List<string> lstQuoteColumnNames = new List<string>();
                            string strContractMonth = ((OptionGreeks)quoteData).Symbol;
                            string strGreeksType = ((OptionGreeks)quoteData).GreeksType;

                            lstQuoteColumnNames = strModified.Split(';').ToList();

                            if (!strContractMonth.StartsWith("TC.SP.Algo."))
                            {
                                LogGreeksData(symbolType, quoteData);
                            }
                            // Greeks are keyed by symbol and GreeksType joined with a comma, so
                            // one symbol can hold a separate pending entry for each Greeks type.
                            string s = strContractMonth + "," + strGreeksType;

                            // Column names for the key are unioned in grkUptModified the same way
                            // as the option quote columns.
                            lock (grkUptModified)
                            {
                                if (grkUptModified.ContainsKey(s))
                                {
                                    List<string> tmp = grkUptModified[s];
                                    if (tmp != null)
                                    {
                                        foreach (string item in lstQuoteColumnNames)
                                        {
                                            if (!tmp.Contains(item))
                                            {
                                                tmp.Add(item);
                                            }
                                        }
                                        lstQuoteColumnNames = tmp.ToList();
                                    }

                                }
                                grkUptModified[s] = lstQuoteColumnNames;
                            }
                            // _GreeksUpdateDicct_ acts as the set of keys already waiting in
                            // grkUptQueue. grkUptQueue is locked only while this lock is held, so
                            // any method that takes both locks must take them in this order.
                            lock (_GreeksUpdateDicct_)
                            {
                                // A key already pending is not queued again. If it was a
                                // subscription request it is moved to the front of the queue, then
                                // the latest data is stored in grkUptToObj and the method returns
                                // without resuming the worker.
                                if (_GreeksUpdateDicct_.ContainsKey(s))
                                {
                                    //刷新排序
                                    if (_dctSubcribeGreeks.ContainsKey(s))
                                    {
                                        string tmpstr;
                                        _dctSubcribeGreeks.TryRemove(s, out tmpstr);
                                        lock (grkUptQueue)
                                        {
                                            grkUptQueue.Remove(s);
                                            grkUptQueue.Insert(0, s);
                                        }
                                    }

                                    grkUptToObj[s] = quoteData;
                                    return;
                                }
                                else
                                {
                                    // Marking the key here sends later updates for it into the
                                    // early-return branch above for as long as the mark remains.
                                    _GreeksUpdateDicct_[s] = s;
                                }
                                // A key listed in _dctSubcribeGreeks is removed from that list and
                                // put at the head of grkUptQueue. Only the first update after a
                                // key is listed gets this priority. Other keys are appended at the
                                // tail in arrival order.
                                if (_dctSubcribeGreeks.ContainsKey(s))
                                {
                                    string tmpstr;
                                    _dctSubcribeGreeks.TryRemove(s, out tmpstr);
                                    lock (grkUptQueue)
                                    {
                                        grkUptQueue.Insert(0, s);
                                    }
                                }
                                else
                                {
                                    lock (grkUptQueue)
                                    {
                                        grkUptQueue.Add(s);
                                    }
                                }
                                // The latest Greeks object for the key is stored whether it was
                                // queued at the head or at the tail.
                                grkUptToObj[s] = quoteData;
                            }
                            // Only the new-key path reaches this Resume; updates for keys already
                            // pending return earlier without resuming gkUptWorker.
                            gkUptWorker.Resume();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text, stack trace included, tagged with _shortID.
                // Nothing is rethrown to the quote API.
                _logManager.Error(string.Format("[{0}] RenneTix QuoteAPI_OnQuoteData Exception[{1}]", _shortID, ex.ToString()));
            }
        }

        private string GetStringFromJObject(JObject jobj, string key)
        {
            // Returns the token's text for a present key and null when the key is absent.
            return ((jobj[key] != null) ? (jobj[key]).ToString() : null);
        }
        private decimal GetDecimalFromJObject(JObject jobj, string key)
        {
            // A missing key yields long.MinValue converted to decimal as a sentinel, so callers
            // must compare against that value rather than zero to detect absence. A present key
            // goes through Json.NET's explicit conversion, which throws if the token cannot be
            // converted.
            return (jobj[key] != null) ? ((decimal)jobj[key]) : (decimal)long.MinValue;
        }
        private long GetLongFromJObject(JObject jobj, string key)
        {
            // Uses the same long.MinValue sentinel for a missing key as the decimal helper, so 0
            // stays a real value.
            return (jobj[key] != null) ? ((long)jobj[key]) : long.MinValue;
        }
    }
}
