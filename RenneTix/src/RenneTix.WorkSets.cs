/*
 * Handles quote API user-config replies and framework messages, keeps the strike-list bookkeeping
 * for parity-by-reference queries, answers snapshot lookups, and builds the event services that
 * carry incoming data. SetWorkSetAndStore creates two work sets and two stores under one fresh
 * GUID prefix. The work set handlers test each value's runtime type and either raise
 * OnQuoteData/OnGreeksData directly or wrap the value in a store data context and feed it to
 * _quoteStore or _quoteHistoryStore, so those stores must exist before data arrives. Shared state
 * includes the _gobalSetting dictionaries, filled from config replies, and
 * _dctQryPrtSym/_dctSubQuotePrtRef, guarded by _QryPrtByRefLock.
 */
using Newtonsoft.Json;
using Logger = TCoreAPI.Logger;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TCQuoteWrapperAPILib;
using Puzzle.Predefine.Interfaces.Services;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Callback for user-config traffic from _quoteApi. A successful login status subscribes to
        /// and queries three config names. Replies for those names are parsed into _gobalSetting.
        /// Each reply's payload is the JSON after the first '|' separator. Any exception from the
        /// steps outside the per-key try is logged below, and the callback returns normally.
        /// </summary>
        private void _quoteApi_OnUserConfigUpdate(string strQueryName, string strData)
        {
            try
            {
                this._logManager.Debug(this, "[_quoteApi_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);
                // The login reply is the trigger for config subscription, so the three names are
                // only requested once the core reports login OK.
                if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
                {
                    // Each name is subscribed and then queried with the same function code 2, and
                    // replies for it come back through this same callback under the name as
                    // strQueryName.
                    _quoteApi.SubUserConfig("BreakRefMultiple", 2); // 訂閱查詢
                    _quoteApi.QueryUserConfig("BreakRefMultiple", 2);

                    _quoteApi.SubUserConfig("BreakRefPercent", 2); // 訂閱查詢
                    _quoteApi.QueryUserConfig("BreakRefPercent", 2);

                    _quoteApi.SubUserConfig("TASPriceLimit", 2); // 訂閱查詢
                    _quoteApi.QueryUserConfig("TASPriceLimit", 2);
                }
                else if (strQueryName == "BreakRefMultiple")
                {
                    // Only data starting with "2" is parsed; any other reply for this name is
                    // ignored without touching the settings.
                    if (strData.StartsWith("2")) // 訂閱回報
                    {
                        // Collapsing "||" to "|" lets both separator forms split the same way. For
                        // example, "2||{\"A\":3}" becomes "2|{\"A\":3}" and splits to ["2",
                        // "{\"A\":3}"], so element 1 is the JSON. A reply with no '|' makes index
                        // 1 throw, which the outer catch logs.
                        string[] arrStrBreakRefMultiple = strData.Replace("||", "|").Split('|');
                        // A JSON literal null yields a null dictionary and nothing changes.
                        // Malformed JSON throws before any key is written, so a bad reply leaves
                        // every setting as it was.
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, int>>(arrStrBreakRefMultiple[1]);
                        if (dict != null)
                        {
                            foreach (string key in dict.Keys)
                            {
                                // Merges into the existing map: keys in the reply overwrite their
                                // old values, and keys absent from the reply keep whatever they
                                // had.
                                _gobalSetting.BreakRefMultiple[key] = dict[key];
                            }
                        }
                    }
                }
                else if (strQueryName == "BreakRefPercent")
                {
                    if (strData.StartsWith("2")) // 訂閱回報
                    {
                        string[] arrStrBreakRefPercent = strData.Replace("||", "|").Split('|');
                        // Same parsing as BreakRefMultiple, but values are decimals, so
                        // "2|{\"A\":0.5}" sets BreakRefPercent["A"] = 0.5.
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, decimal>>(arrStrBreakRefPercent[1]);
                        if (dict != null)
                        {
                            foreach (string key in dict.Keys)
                            {
                                _gobalSetting.BreakRefPercent[key] = dict[key];
                            }
                        }
                    }
                }
                else if (strQueryName == "TASPriceLimit")
                {
                    if (strData.StartsWith("2")) // 訂閱回報
                    {
                        string[] arrStrTASPriceLimit = strData.Replace("||", "|").Split('|');
                        // Values here are comma-separated number pairs held as strings. They are
                        // parsed per key below rather than by the JSON deserializer.
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(arrStrTASPriceLimit[1]);
                        if (dict != null)
                        {
                            foreach (string key in dict.Keys)
                            {
                                // The per-key try keeps one bad entry from stopping the rest of
                                // the loop. Its failures are swallowed without logging.
                                try
                                {
                                    string[] pStrArray = dict[key].Split(',');
                                    decimal dTestFloat = 0;
                                    decimal dRefFloat = 0;
                                    // Needs at least two comma parts, and both must parse as
                                    // decimals. "1.5,2" gives 1.5 and 2, and "1.5,2,9" ignores the
                                    // third part. "1.5" alone or "x,2" leaves the key's previous
                                    // list untouched.
                                    if (pStrArray.Length > 1 && decimal.TryParse(pStrArray[0], out dTestFloat) && decimal.TryParse(pStrArray[1], out dRefFloat))
                                    {
                                        // Each reply replaces the key's list with the newly
                                        // received pair.
                                        _gobalSetting.TASPriceLimit[key] = new List<decimal>();
                                        // Position matters to readers of TASPriceLimit: index 0
                                        // holds the first number of the pair and index 1 the
                                        // second.
                                        _gobalSetting.TASPriceLimit[key].Add(dTestFloat);
                                        _gobalSetting.TASPriceLimit[key].Add(dRefFloat);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs through the static Logger, unlike the other handlers here, which use
                // _logManager.
                Logger.Exception(this, ex);
            }

        }

        #region ISymbolInfoService Members
        /// <summary>
        /// ISymbolInfoService entry point: logs with the short ID and then delegates all setup to
        /// Init.
        /// </summary>
        public void Initialize()
        {
            _logManager.Info($"[{_shortID}] RenneTix Initialize");

            this.Init();
        }
        #endregion

        /// <summary>
        /// Dispatches framework messages by the text of Group.ToString(), so Group must be
        /// non-null. Groups other than the two matched here are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "QuoteAPI_OnSymbolClassificationsUpdate")
            {
                // Runs the classification update on its own new thread, so this handler returns at
                // once instead of waiting for that work.
                new Thread(() =>
                {
                    this.QuoteAPI_OnSymbolClassificationsUpdate();
                }).Start();
            }
            else if (Group.ToString() == "I4_SystemReady")
            {
                // Connect runs on a continuation about 100 ms after system-ready. Nothing awaits
                // this task, so its exceptions are caught and logged inside it.
                Task.Delay(100).ContinueWith(x =>
                   {
                       try
                       {
                           Connect(_quoteApi);
                       }
                       catch (Exception exp)
                       {
                           _logManager.Error(this, exp);
                       }
                   });
            }
        }

        #region 寫入核心訂閱報價資料
        #region Login
        /// <summary>
        /// Takes a Tuple&lt;string&gt; holding a symbol; any other args does nothing. The first
        /// five dot-separated parts form the query key, e.g. "A.B.C.D.E.F" gives "A.B.C.D.E", and
        /// fewer than five parts throws. A key already in _dctQryPrtSym is published immediately.
        /// Otherwise the symbol's strikes are recorded under its underlying, and the underlying is
        /// subscribed.
        /// </summary>
        private void QueryParityByRef(object args)
        {
            var tuple = args as Tuple<string>;
            if (tuple != null)
            {
                string symbol = tuple.Item1;
                string[] arrSymbol = symbol.Split('.');
                string queryKey = string.Format("{0}.{1}.{2}.{3}.{4}", arrSymbol[0], arrSymbol[1], arrSymbol[2], arrSymbol[3], arrSymbol[4]);
                // The reader lock covers only the lookup and read of the mapped symbol. Each
                // branch releases it exactly once, and the hit path releases it before publishing
                // so the lock isn't held during Publish.
                this._QryPrtByRefLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
                if (this._dctQryPrtSym.ContainsKey(queryKey))
                {
                    string prtSymbol = _dctQryPrtSym[queryKey];
                    this._QryPrtByRefLock.ReleaseReaderLock();
                    this.UpdateQryPrtByRef(queryKey, prtSymbol);
                    return;
                }
                this._QryPrtByRefLock.ReleaseReaderLock();

                // 查詢完整, 確認訂閱
                var uSymbol = this.GetInfo(symbol).Underlying;
                Dictionary<string, List<decimal>> dctSubQuotePrtRefByStrikeList = null;
                // The writer lock makes the get-or-create of the per-underlying map and the
                // per-key strike list atomic against other callers. The finally releases it even
                // if strike parsing throws.
                this._QryPrtByRefLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
                try
                {
                // Two-level map: underlying symbol, then query key, then the list of numeric
                // strikes. The inner dictionary is created on first use for each underlying.
                if (!this._dctSubQuotePrtRef.ContainsKey(uSymbol))
                {
                    dctSubQuotePrtRefByStrikeList = new Dictionary<string, List<decimal>>();
                    this._dctSubQuotePrtRef[uSymbol] = dctSubQuotePrtRefByStrikeList;
                }
                else
                {
                    dctSubQuotePrtRefByStrikeList = this._dctSubQuotePrtRef[uSymbol];
                }

                List<decimal> symLst = null;
                // Strikes are built only the first time a query key is seen for this underlying;
                // later calls reuse the stored list.
                if (!dctSubQuotePrtRefByStrikeList.ContainsKey(queryKey))
                {
                    symLst = new List<decimal>();
                    var symbolInfo = this.GetSymbolInfo(symbol);
                    List<string> strLst = new List<string>();
                    if (symbolInfo != null)
                    {
                        // When GetSymbolInfo returns null, strLst stays empty and an empty strike
                        // list is stored for the key.
                        strLst = symbolInfo.ClassTypeInfo.StrikeList;
                    }
                    foreach (string strike in strLst)
                    {
                        decimal strikeFloat = 0.0m;
                        // A strike that doesn't parse whole is retried without its last character,
                        // so "18000C" becomes 18000. One that still fails is dropped from the
                        // list.
                        if (decimal.TryParse(strike, out strikeFloat))
                        {
                            symLst.Add(strikeFloat);
                        }
                        else if (decimal.TryParse(strike.Substring(0, strike.Length - 1), out strikeFloat))
                        {
                            symLst.Add(strikeFloat);
                        }
                    }
                    dctSubQuotePrtRefByStrikeList[queryKey] = symLst;
                }
                }
                finally
                {
                    this._QryPrtByRefLock.ReleaseWriterLock();
                }
                // Runs after the writer lock is released, and on every pass through this path,
                // even when the strike list already existed.
                this.SubSymbol(uSymbol);
            }
        }

        /// <summary>
        /// Publishes the query key and its mapped symbol as a Tuple&lt;string, string&gt; boxed to
        /// object on RtnParityByRefPlatform.
        /// </summary>
        private void UpdateQryPrtByRef(string symbol, string prtsymbol)
        {
            object obj = Tuple.Create(symbol, prtsymbol);
            this.RtnParityByRefPlatform.Publish(obj);
        }
        #endregion

        #region 行情快照
        /// <summary>
        /// Returns null when the date or the product is not in the snapshot map. Otherwise it
        /// returns the stored list instance itself, so a caller's changes alter the cached data.
        /// </summary>
        public List<string> GetSnapshotSymbolList(string date, string product)
        {
            if (this.snap_dict_date_product_symbol_list.ContainsKey(date) && this.snap_dict_date_product_symbol_list[date].ContainsKey(product))
            {
                return this.snap_dict_date_product_symbol_list[date][product];
            }
            return null;
        }

        /// <summary>
        /// Same lookup shape as GetSnapshotSymbolList, over the month map. It also returns the
        /// stored instance, or null when the date or product is missing.
        /// </summary>
        public List<string> GetSnapshotMonthList(string date, string product)
        {
            if (this.snap_dict_date_product_month_list.ContainsKey(date) && this.snap_dict_date_product_month_list[date].ContainsKey(product))
            {
                return this.snap_dict_date_product_month_list[date][product];
            }
            return null;
        }

        /// <summary>
        /// Three-level lookup by date, product and month. Any missing level gives null rather than
        /// throwing.
        /// </summary>
        public string GetSnapshotUnderlying(string date, string product, string month)
        {
            if (this.snap_dict_date_product_underlying.ContainsKey(date) && snap_dict_date_product_underlying[date].ContainsKey(product) && snap_dict_date_product_underlying[date][product].ContainsKey(month))
            {
                return this.snap_dict_date_product_underlying[date][product][month];
            }

            return null;
        }

        /// <summary>
        /// Builds a new list from the inner dictionary's values, in that dictionary's enumeration
        /// order. Unlike the other snapshot getters, the returned list is a fresh copy.
        /// </summary>
        public List<string> GetSnapshotHotMonth(string date, string product)
        {
            if (this.snap_dict_date_product_hot.ContainsKey(date) && snap_dict_date_product_hot[date].ContainsKey(product))
            {
                return this.snap_dict_date_product_hot[date][product].Values.ToList();
            }

            return null;
        }
        #endregion

        #region 使用者參數
        /// <summary>
        /// Passes the arguments straight to the quote API. Any reply for the name arrives through
        /// _quoteApi_OnUserConfigUpdate.
        /// </summary>
        public void SetUserConfig(string Name, int FuncCode, string JsonDataString)
        {
            _quoteApi.SetUserConfig(Name, FuncCode, JsonDataString);
        }
        #endregion

        /// <summary>
        /// Rebuilds four dedicated event services: a quote work set and store, and a history work
        /// set and store. Each one first destroys the service under its previously stored ID, then
        /// fetches a new one under prefix plus a fixed suffix and registers one task per
        /// data-context type. Any exception is logged, and services created earlier in the same
        /// call stay in place.
        /// </summary>
        private void SetWorkSetAndStore(string serviceGUID)
        {
            try
            {
                // One GUID prefixes all four IDs, so a later call produces names distinct from
                // those of the services it destroys.
                string preFix = Guid.NewGuid().ToString();

                #region 行情資料
                // On the first call the ID is empty and nothing is destroyed. On later calls the
                // old service is destroyed before the ID field is overwritten, since the ID is the
                // only handle kept for it.
                if (!string.IsNullOrEmpty(_quoteWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteWorkSetID);
                }

                _quoteWorkSetID = preFix + "_QuoteWorkSet";
                var workset = _dsFactor.FetchDedicatedEventService(_quoteWorkSetID);

                // All eight work-set tasks share the single handler OnQuoteWorkSetTask, which
                // tells the data apart by the runtime type of the value, not by task name.
                workset.AddTask("OnQuoteWorkSetTask1", typeof(QuoteWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask2", typeof(GreeksWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask3", typeof(UserDefineWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask4", typeof(SnapshotQuoteWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask5", typeof(SnapshotGreeksWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask6", typeof(SnapshotUnderlyingListWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask7", typeof(SnapshotUnderlyingFListWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask8", typeof(SnapshotSymbolListWorkSetDataContext), OnQuoteWorkSetTask);
                // The field is assigned only after every task is registered.
                _quoteWorkSet = workset;

                if (!string.IsNullOrEmpty(_quoteStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteStoreID);
                }
                _quoteStoreID = preFix + "_QuoteStoreSet";
                // The stores are fetched with an extra argument of 1, while the work sets use the
                // overload without it.
                _quoteStore = _dsFactor.FetchDedicatedEventService(_quoteStoreID, 1);
                // Every quote store context type routes to OnQuoteStoreTask. These are the types
                // that OnQuoteWorkSetTask builds and feeds here.
                _quoteStore.AddTask("OnQuoteStoreTask1", typeof(QuoteStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask2", typeof(GreeksStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask3", typeof(UserDefineStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask4", typeof(SnapshotQuoteStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask5", typeof(SnapshotGreeksStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask6", typeof(SnapshotUnderlyingListStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask7", typeof(SnapshotUnderlyingFListStoreDataContext), OnQuoteStoreTask)
                    .AddTask("OnQuoteStoreTask8", typeof(SnapshotSymbolListStoreDataContext), OnQuoteStoreTask);
                #endregion

                #region 歷史資料
                if (!string.IsNullOrEmpty(_quoteHistoryWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryWorkSetID);
                }
                _quoteHistoryWorkSetID = preFix + "_QuoteHistoryWorkSet";
                var historyWorkset = _dsFactor.FetchDedicatedEventService(_quoteHistoryWorkSetID);
                // The task names repeat those of the quote work set, but they live in a separate
                // service with its own ID, and all of them route to OnQuoteHistoryWorkSetTask.
                historyWorkset.AddTask("OnQuoteWorkSetTask1", typeof(MatchListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask2", typeof(PriceListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask3", typeof(MinKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask4", typeof(DayKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask5", typeof(VolWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask6", typeof(VolTWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask7", typeof(SecGreeksWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask8", typeof(SecWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask9", typeof(DayVolWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask10", typeof(SmileWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask11", typeof(DaySmileWorkSetDataContext), OnQuoteHistoryWorkSetTask);
                this._quoteHistoryWorkSet = historyWorkset;

                if (!string.IsNullOrEmpty(_quoteHistoryStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryStoreID);
                }
                _quoteHistoryStoreID = preFix + "_QuoteHistoryStoreSet";
                _quoteHistoryStore = _dsFactor.FetchDedicatedEventService(_quoteHistoryStoreID, 1);
                // Eleven history store tasks, each matching one context type that
                // OnQuoteHistoryWorkSetTask creates, all handled by OnQuoteHistoryStoreTask.
                _quoteHistoryStore.AddTask("OnQuoteStoreTask1", typeof(MatchListStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask2", typeof(PriceListStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask3", typeof(MinKStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask4", typeof(DayKStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask5", typeof(VolStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask6", typeof(VolTStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask7", typeof(SecGreeksStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask8", typeof(SecStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask9", typeof(DayVolStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask10", typeof(SmileStoreDataContext), OnQuoteHistoryStoreTask)
                    .AddTask("OnQuoteStoreTask11", typeof(DaySmileStoreDataContext), OnQuoteHistoryStoreTask);
                #endregion
            }
            catch (Exception exp)
            {
                _logManager.Error(this, exp);
            }
        }

        #region 初始化核心訂閱
        /// <summary>
        /// Tries the value's runtime type in a fixed order and handles the first match, then
        /// returns. Snapshot tuples and UserDefineData are wrapped and fed to _quoteStore. Plain
        /// QuoteData and GreeksData go straight to the OnQuoteData/OnGreeksData events without a
        /// store. Values of any other type fall through with nothing done.
        /// </summary>
        private void OnQuoteWorkSetTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            try
            {

                #region 快照
                {
                    // The as cast matches only a Tuple<string, string>, so the typed snapshot
                    // tuples below never land here. This branch is keyed by the incoming key,
                    // while the next two use the data's own Symbol.
                    var _snap_dict = value as Tuple<string, string>;
                    if (_snap_dict != null)
                    {
                        var msg = new SnapshotSymbolListStoreDataContext()
                        {
                            Key = key,
                            Value = _snap_dict,
                        };
                        _quoteStore.Feed(msg);
                        return;
                    }
                }
                {
                    // Snapshot quote tuples are keyed by the symbol inside Item2, not by the
                    // incoming work-set key.
                    var _snap_dict = value as Tuple<string, QuoteData>;
                    if (_snap_dict != null)
                    {
                        var msg = new SnapshotQuoteStoreDataContext()
                        {
                            Key = _snap_dict.Item2.Symbol,
                            Value = _snap_dict,
                        };
                        _quoteStore.Feed(msg);
                        return;
                    }
                }
                {
                    var _snap_dict = value as Tuple<string, GreeksData>;
                    if (_snap_dict != null)
                    {
                        var msg = new SnapshotGreeksStoreDataContext()
                        {
                            Key = _snap_dict.Item2.Symbol,
                            Value = _snap_dict,
                        };
                        _quoteStore.Feed(msg);
                        return;
                    }
                }

                #endregion

                #region 核心行情推送

                var quoteData = value as QuoteData;
                if (quoteData != null)
                {
                    // With no subscriber the quote is dropped. It returns either way, so QuoteData
                    // never reaches the later branches.
                    if (OnQuoteData != null)
                    {
                        OnQuoteData(quoteData.Symbol, quoteData);
                    }
                    return;
                }
                var greeksData = value as GreeksData;
                if (greeksData != null)
                {
                    // Greeks follow the same rule: raised to subscribers if any, otherwise
                    // discarded, and never fed to a store.
                    if (OnGreeksData != null)
                    {
                        OnGreeksData(greeksData.Symbol, greeksData);
                    }
                    return;
                }
                var userDefineData = value as UserDefineData;
                if (userDefineData != null)
                {
                    // User-defined data is the only live, non-snapshot type that goes through the
                    // store instead of an event.
                    var msg = new UserDefineStoreDataContext()
                    {
                        Key = userDefineData.Symbol,
                        Value = userDefineData,
                    };
                    _quoteStore.Feed(msg);
                }
                #endregion
            }
            catch (Exception exp)
            {
                // Logs message and stack trace as one string, so a failure on one value doesn't
                // stop the work set from taking the next.
                _logManager.Error(exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Wraps each history data-count type in its matching store context and feeds it to
        /// _quoteHistoryStore. The key is "Symbol,StartTime,EndTime" built from each value's
        /// ToString output, e.g. "S,t1,t2". The first matching type wins, and values of unlisted
        /// types are ignored.
        /// </summary>
        private void OnQuoteHistoryWorkSetTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            try
            {
                #region 歷史資料

                {
                    var contractDataCount = value as SecDataCount;
                    if (contractDataCount != null)
                    {
                        // The same symbol with different start or end times gives a different key,
                        // so separate time ranges stay distinct entries in the store.
                        var msg = new SecStoreDataContext()
                        {
                            Key = contractDataCount.Symbol + "," + contractDataCount.StartTime.ToString() + "," + contractDataCount.EndTime.ToString(),
                            Value = contractDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var matchListDataCount = value as MatchListDataCount;
                    if (matchListDataCount != null)
                    {
                        var msg = new MatchListStoreDataContext()
                        {
                            Key = matchListDataCount.Symbol + "," + matchListDataCount.StartTime.ToString() + "," + matchListDataCount.EndTime.ToString(),
                            Value = matchListDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var priceListDataCount = value as PriceListDataCount;
                    if (priceListDataCount != null)
                    {
                        var msg = new PriceListStoreDataContext()
                        {
                            Key = priceListDataCount.Symbol + "," + priceListDataCount.StartTime.ToString() + "," + priceListDataCount.EndTime.ToString(),
                            Value = priceListDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var minKDataCount = value as MinKDataCount;
                    if (minKDataCount != null)
                    {
                        var msg = new MinKStoreDataContext()
                        {
                            Key = minKDataCount.Symbol + "," + minKDataCount.StartTime.ToString() + "," + minKDataCount.EndTime.ToString(),
                            Value = minKDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var dayKDataCount = value as DayKDataCount;
                    if (dayKDataCount != null)
                    {
                        var msg = new DayKStoreDataContext()
                        {
                            Key = dayKDataCount.Symbol + "," + dayKDataCount.StartTime.ToString() + "," + dayKDataCount.EndTime.ToString(),
                            Value = dayKDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var volDataCount = value as VolDataCount;
                    if (volDataCount != null)
                    {
                        var msg = new VolStoreDataContext()
                        {
                            Key = volDataCount.Symbol + "," + volDataCount.StartTime.ToString() + "," + volDataCount.EndTime.ToString(),
                            Value = volDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var dayVolDataCount = value as DayVolDataCount;
                    if (dayVolDataCount != null)
                    {
                        var msg = new DayVolStoreDataContext()
                        {
                            Key = dayVolDataCount.Symbol + "," + dayVolDataCount.StartTime.ToString() + "," + dayVolDataCount.EndTime.ToString(),
                            Value = dayVolDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    // HistoryTickDataCount is the type that maps to VolTStoreDataContext; the
                    // variable name follows the context, not the data type.
                    var volTDataCount = value as HistoryTickDataCount;
                    if (volTDataCount != null)
                    {
                        var msg = new VolTStoreDataContext()
                        {
                            Key = volTDataCount.Symbol + "," + volTDataCount.StartTime.ToString() + "," + volTDataCount.EndTime.ToString(),
                            Value = volTDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var secGreeksDataCount = value as SecGreeksDataCount;
                    if (secGreeksDataCount != null)
                    {
                        var msg = new SecGreeksStoreDataContext()
                        {
                            Key = secGreeksDataCount.Symbol + "," + secGreeksDataCount.StartTime.ToString() + "," + secGreeksDataCount.EndTime.ToString(),
                            Value = secGreeksDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var smileDataCount = value as SmileDataCount;
                    if (smileDataCount != null)
                    {
                        var msg = new SmileStoreDataContext()
                        {
                            Key = smileDataCount.Symbol + "," + smileDataCount.StartTime.ToString() + "," + smileDataCount.EndTime.ToString(),
                            Value = smileDataCount,
                        };
                        this._quoteHistoryStore.Feed(msg);
                        return;
                    }
                }
                {
                    var daySmileDataCount = value as DaySmileDataCount;
                    if (daySmileDataCount != null)
                    {
                        var msg = new DaySmileStoreDataContext()
                        {
                            Key = daySmileDataCount.Symbol + "," + daySmileDataCount.StartTime.ToString() + "," + daySmileDataCount.EndTime.ToString(),
                            Value = daySmileDataCount,
                        };
                        // The last branch has no return because nothing follows it in the method.
                        this._quoteHistoryStore.Feed(msg);
                    }
                }
                #endregion
            }
            catch (Exception exp)
            {
                // Failures are logged here with the stack trace and are not rethrown to the event
                // service.
                _logManager.Error(exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }
        #endregion
        #endregion 
    }
}
