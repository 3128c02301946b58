/*
 * Serializes quote and Greeks subscribe and unsubscribe requests through SubUnsubQueue and
 * reference-counts them per symbol, so for counted symbols only the first subscribe and the last
 * unsubscribe reach the quote API; later subscribers get the cached data replayed instead.
 * DoQuoteUpdate moves pending updates out of the shared update collections under locks, then
 * builds QuoteData or GreeksData outside those locks and raises OnQuoteData or OnGreeksData,
 * pacing Greeks delivery with sleeps. One dataParam object is shared by every queued request, so
 * it is created lazily and cleared before each use. The file also saves subscribed symbols to text
 * files, wraps trading-day lookups, resolves quote preference values from user then default ini
 * data, and creates the DataParameters object.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using TCoreAPI;
using Func = I4Framework.Func;

//using dll reference

using TCQuoteWrapperAPILib;

namespace RenneTix
{
    /// <summary>
    /// Quote Wrapper base function
    /// </summary>
    public partial class RenneTix : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 동일한 Symbol 에 대한 Sub, Unsub 동시 요청시 문제 발생으로 Queueing 해서 처리한다.
        /// </summary>
        private struct QueueObject
        {
            /// <summary>
            /// DataType decides which dataParam fields the switch in DequeueSubUnsub fills;
            /// SubUnsubType is 1 for subscribe and 2 for unsubscribe, and any other value changes
            /// no counts and makes no API call.
            /// </summary>
            public int DataType;
            public int SubUnsubType;
            public string Symbol;
            public string GreeksType;
            public string ExtParam;
            public int StartTime;
            public int EndTime;
            /// <summary>
            /// The long StartTime2 and EndTime2 are used only by types 1000 and 1100, where they
            /// are written into ExtParam text; the int StartTime and EndTime go straight into
            /// dataParam for the other ranged types.
            /// </summary>
            public long StartTime2;
            public long EndTime2;
            /// <summary>
            /// Nullable backing field, so a default-constructed QueueObject or one whose OnlyCache
            /// was never set reads back as 0 through GetValueOrDefault.
            /// </summary>
            private int? _OnlyCache;
            public int OnlyCache
            {
                set
                {
                    this._OnlyCache = value;
                }
                get
                {
                    return this._OnlyCache.GetValueOrDefault();
                }
            }
        }
        /// <summary>
        /// Drains the queue until it is empty, handling each request in its own try block so that
        /// one failing request is logged and the rest are still processed; p supplies the
        /// OnQuoteData and OnGreeksData callbacks and the caches that an unsubscribe removes
        /// entries from.
        /// </summary>
        public void DequeueSubUnsub(RenneTix p)
        {
            QueueObject obj = new QueueObject();
            while (SubUnsubQueue.TryDequeue(out obj) == true)
            {
                try
                {
                    // Created on first use and then kept across requests and calls; every request
                    // below writes into this one shared object.
                    if (dataParam == null)
                    {
                        dataParam = GetDataParameters();
                    }
                    try
                    {
                        ClearDataParam(dataParam); // Expand Parameter 가 남아있을 경우 Option Chain Data 조회가 안되는 경우가 생김
                    }
                    catch (Exception)
                    {
                        // When clearing throws, the object is treated as unusable and a new one is
                        // built, so the request never runs with fields left over from the previous
                        // one.
                        dataParam = GetDataParameters();
                    }
                    // Stays true unless the reference counting below decides the API call is
                    // redundant or the symbol is null; only then are SubQuote or UnsubQuote
                    // skipped.
                    bool bProcess = true;

                    // Each listed type sets SecurityType 9 and the symbol; a type that is not
                    // listed leaves dataParam holding only its cleared values but still reaches
                    // the API if bProcess stays true.
                    switch (obj.DataType)
                    {
                        case 1:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 700:
                        case 900:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.StartTime = obj.StartTime;
                            dataParam.EndTime = obj.EndTime;
                            dataParam.OnlyCache = obj.OnlyCache;
                            // ExtParam is copied only when present, so an empty request value
                            // keeps whatever ClearDataParam left.
                            if (!Utility.IsNullOrEmpty(obj.ExtParam))
                            {
                                dataParam.ExtParam = obj.ExtParam;
                            }
                            break;
                        case 6:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            string GreeksType = "";
                            // An empty GreeksType is resolved from the app common property, then
                            // from global permanent data with "REAL" as the last default. The
                            // result is written back into the local obj so the count key built
                            // below uses the resolved type, not "".
                            if (obj.GreeksType == "")
                            {
                                if (GreeksType == "")
                                {
                                    GreeksType = Func.GetAppCommonProperty("GreeksType", "").ToString();
                                    if (GreeksType == "")
                                    {
                                        GreeksType = Func.GetAppGlobalPermanentData("GreeksType", "REAL").ToString();
                                    }
                                }
                                obj.GreeksType = GreeksType;
                                dataParam.GreeksType = GreeksType;
                            }
                            else
                            {
                                dataParam.GreeksType = obj.GreeksType;
                            }
                            break;
                        case 7:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            // Unlike the other types, type 7 copies ExtParam even when it is null
                            // or empty.
                            dataParam.ExtParam = obj.ExtParam;
                            break;
                        case 9:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.StartTime = obj.StartTime;
                            dataParam.EndTime = obj.EndTime;
                            // For types 9, 19 and 20, a symbol without ".O." gets GreeksType
                            // "Volatility"; a symbol containing ".O." keeps the cleared value,
                            // because these requests carry no Greeks type of their own.
                            if (dataParam.Symbol.Contains(".O.") == false) //옵션타입이 아닌 경우
                            {
                                dataParam.GreeksType = "Volatility"; //default setting
                            }
                            if (!Utility.IsNullOrEmpty(obj.ExtParam))
                            {
                                dataParam.ExtParam = obj.ExtParam;
                            }
                            break;
                        case 10:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.StartTime = obj.StartTime;
                            dataParam.EndTime = obj.EndTime;
                            dataParam.GreeksType = obj.GreeksType;
                            break;
                        case 19:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.StartTime = obj.StartTime;
                            dataParam.EndTime = obj.EndTime;
                            if (dataParam.Symbol.Contains(".O.") == false) //옵션타입이 아닌 경우
                            {
                                dataParam.GreeksType = "Volatility"; //default setting
                            }
                            if (!Utility.IsNullOrEmpty(obj.ExtParam))
                            {
                                dataParam.ExtParam = obj.ExtParam;
                            }
                            break;
                        case 20:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.StartTime = obj.StartTime;
                            dataParam.EndTime = obj.EndTime;
                            if (dataParam.Symbol.Contains(".O.") == false) //옵션타입이 아닌 경우
                            {
                                dataParam.GreeksType = "Volatility"; //default setting
                            }
                            if (!Utility.IsNullOrEmpty(obj.ExtParam))
                            {
                                dataParam.ExtParam = obj.ExtParam;
                            }
                            break;
                        case 1000:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            // The range travels as text, so StartTime2 100 and EndTime2 200 become
                            // "StartTime=100;EndTime=200", replacing any ExtParam from the
                            // request.
                            dataParam.ExtParam = "StartTime=" + obj.StartTime2.ToString() + ";EndTime=" + obj.EndTime2.ToString();
                            break;
                        case 1100:
                            dataParam.SecurityType = 9;
                            dataParam.Symbol = obj.Symbol;
                            dataParam.ExtParam = "StartTime=" + obj.StartTime2.ToString() + ";EndTime=" + obj.EndTime2.ToString();
                            break;
                    }
                    
                    // A request with a null symbol is dropped without touching the counts or
                    // calling the API.
                    if (obj.Symbol != null)
                    {
                        // Only type 1 symbols starting with "TC.O." and type 6 requests are
                        // reference-counted; every other request reaches the API each time it is
                        // queued.
                        if (obj.DataType == 1 && obj.Symbol.StartsWith("TC.O."))
                        {
                            if (obj.SubUnsubType == 1) //Subscribe
                            {
                                int SubCount = 0;
                                if (_dctSubQuoteCount.ContainsKey(obj.Symbol))
                                    SubCount = _dctSubQuoteCount[obj.Symbol];
                                // Trace: the first subscribe finds count 0, calls SubQuote and
                                // stores 1. A second subscribe finds 1, skips the API, replays the
                                // cached quote to OnQuoteData so the new subscriber has an initial
                                // value, and stores 2.
                                if (SubCount > 0) //이미 Callback으로 부터 TC.O. 데이터를 받았어도 initial value set위해 넣는다.
                                {
                                    bProcess = false;
                                    QuoteData quote = null;
                                    lock (_dctQuoteData)
                                    {
                                        if (_dctQuoteData.ContainsKey(obj.Symbol))
                                            quote = _dctQuoteData[obj.Symbol];
                                    }
                                    // No replay happens when nothing is cached yet, for example
                                    // when the first subscriber has received no data so far.
                                    if (quote != null)
                                    {
                                        if (p.OnQuoteData != null)
                                        {
                                            p.OnQuoteData(quote.Symbol, quote);
                                        }
                                    }
                                }
                                SubCount++;
                                _dctSubQuoteCount[obj.Symbol] = SubCount;
                            }
                            else if (obj.SubUnsubType == 2) //Unsubscribe
                            {
                                int UnsubCount = 0;
                                if (_dctSubQuoteCount.ContainsKey(obj.Symbol))
                                    UnsubCount = _dctSubQuoteCount[obj.Symbol];
                                // Trace: with count 2 an unsubscribe stores 1 and skips the API;
                                // with count 1 it stores 0 and calls UnsubQuote. An unsubscribe
                                // for a symbol with no entry starts at 0, stores -1 and still
                                // calls the API.
                                if (UnsubCount > 1)
                                {
                                    bProcess = false;
                                }
                                UnsubCount--;
                                _dctSubQuoteCount[obj.Symbol] = UnsubCount;
                            }
                        }
                        else if (obj.DataType == 6)
                        {
                            // Greeks are counted per symbol and Greeks type together, so
                            // "symbol,REAL" and "symbol,Volatility" have separate counts and
                            // separate cache entries.
                            string key = obj.Symbol + "," + obj.GreeksType;
                            if (obj.SubUnsubType == 1) //Subscribe
                            {
                                int SubCount = 0;
                                if (_dctSubGreeksCount.ContainsKey(key))
                                    SubCount = _dctSubGreeksCount[key];
                                if (SubCount > 0) //이미 Callback으로 부터 TC.O. 데이터를 받았어도 initial value set위해 넣는다.
                                {
                                    bProcess = false;
                                    GreeksData quote = null;
                                    lock (_dctGreeksData)
                                    {
                                        if (_dctGreeksData.ContainsKey(key))
                                            quote = _dctGreeksData[key];
                                    }
                                    if (quote != null)
                                    {
                                        if (p.OnGreeksData != null)
                                        {
                                            p.OnGreeksData(quote.Symbol, quote);
                                        }
                                    }
                                }
                                else
                                {
                                    // The key is recorded here only on the first subscribe; this
                                    // method never removes it, even when the count later drops to
                                    // 0.
                                    _dctSubcribeGreeks[key] = key;
                                }
                                SubCount++;
                                _dctSubGreeksCount[key] = SubCount;
                            }
                            else if (obj.SubUnsubType == 2) //Unsubscribe
                            {
                                int UnsubCount = 0;
                                if (_dctSubGreeksCount.ContainsKey(key))
                                    UnsubCount = _dctSubGreeksCount[key];
                                // Same rule as for quotes: only the unsubscribe that takes the
                                // count from 1 to 0 or below reaches UnsubQuote.
                                if (UnsubCount > 1)
                                {
                                    bProcess = false;
                                }
                                UnsubCount--;
                                _dctSubGreeksCount[key] = UnsubCount;
                            }
                        }
                    }
                    else
                    {
                        bProcess = false;
                    }

                    if (bProcess)
                    {
                        if (obj.SubUnsubType == 1) //Subscribe
                        {
                            // The returned string is logged. For type 1 a result of "-1" is
                            // treated as a failed subscription, and the code shows the
                            // subscription-limit message for it.
                            string ret = _quoteApi.SubQuote(obj.DataType, dataParam);
                            Func.SystemLogger(I4Framework.Define.LogStatus.M, "TCoreQuoteSerivce", "[DequeueSubUnsub] _quoteApi.SubQuote " + obj.DataType.ToString() + " " + dataParam.Symbol + " ret=" + ret);
                            if (obj.DataType == 1)
                            {
                                if (ret == "-1") //옵션 SubQuote 실패시
                                {
                                    // The flag allows the dialog only once per run of failures; it
                                    // is reset only by a later type 1 subscribe whose result
                                    // contains "TC.", so after that the next failure shows the
                                    // dialog again.
                                    if (!isReachMaxSubCount) // 한번만 팝업
                                    {
                                        // The dialog is a window, so it is created on the
                                        // application dispatcher. BeginInvoke queues it without
                                        // waiting, so the dequeue loop continues while the modal
                                        // dialog is open.
                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                        {
                                            try
                                            {
                                                TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                                                // The message is looked up under the key
                                                // "SubQuoteError.-1", and the built-in text is used
                                                // when no resource exists.
                                                string message = I4Framework.Func.GetResource("SubQuoteError." + ret, "超过订阅数量上限").ToString();
                                                win.txtBlock1.Text = message;
                                                win.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                                win.Owner = System.Windows.Application.Current.MainWindow;
                                                // When the main window's actual height is under 100,
                                                // the dialog is centered on the screen instead of
                                                // being placed by its owner.
                                                if (System.Windows.Application.Current.MainWindow.ActualHeight < 100)
                                                {
                                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                }
                                                win.ShowDialog();
                                            }
                                            catch (Exception)
                                            {
                                                // ignored
                                            }
                                        }));
                                    }
                                    isReachMaxSubCount = true;
                                }
                                else if (ret.Contains("TC."))
                                {
                                    isReachMaxSubCount = false;
                                }
                            }
                        }
                        else if (obj.SubUnsubType == 2) //Unsubscribe
                        {
                            string ret = _quoteApi.UnsubQuote(obj.DataType, dataParam);
                            Func.SystemLogger(I4Framework.Define.LogStatus.M, "TCoreQuoteSerivce", "[DequeueSubUnsub] _quoteApi.UnsubQuote " + obj.DataType.ToString() + " " + dataParam.Symbol + " ret=" + ret);
                            if (obj.DataType == 1 || obj.DataType == 6)
                            {
                                // Cached data is removed only when the symbol contains "TC.O." and
                                // the API result names it. After this, a new subscriber gets fresh
                                // data from the API instead of a replay of old values.
                                if (!Utility.IsNullOrEmpty(ret) && obj.Symbol.Contains("TC.O.") && ret.Contains(obj.Symbol))
                                {
                                    if (obj.DataType == 1)
                                    {
                                        lock (p._dctQuoteData)
                                        {
                                            if (p._dctQuoteData.ContainsKey(obj.Symbol))
                                                p._dctQuoteData.Remove(obj.Symbol);
                                        }
                                    }
                                    else if (obj.DataType == 6)
                                    {
                                        lock (p._dctGreeksData)
                                        {
                                            // The key is rebuilt from dataParam.GreeksType, which
                                            // for type 6 holds the same resolved type used for the
                                            // count key, so it matches the cache key.
                                            if (p._dctGreeksData.ContainsKey(obj.Symbol + "," + dataParam.GreeksType))
                                                p._dctGreeksData.Remove(obj.Symbol + "," + dataParam.GreeksType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure and moves on to the next queued request; the failed request
                    // is not requeued.
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }
        }

        /// <summary>
        /// bGreeks selects between two separate paths. Each one first snapshots and clears the
        /// shared pending collections under a lock, then builds and delivers data outside that
        /// lock, so producers are blocked only for the copy and not while callbacks run.
        /// </summary>
        public void DoQuoteUpdate(RenneTix p, bool bGreeks)
        {
            try
            {
                if (!bGreeks) //Quote
                {
                    // A local map of symbol to changed-field list for this pass; it is needed only
                    // by option quotes (type 3).
                    ConcurrentDictionary<string, List<string>> dctData = new ConcurrentDictionary<string, List<string>>();
                    quoteObjU.Clear();
                    qSymbolToTypeU.Clear();
                    lock (_QuoteUpdateDicct_)
                    {
                        foreach (var item in _QuoteUpdateDicct_)
                        {
                            // The list is copied so that changes producers make to the pending
                            // entry after this point cannot alter this pass.
                            dctData[item.Key] = new List<string>(item.Value);
                            quoteQueueU.Enqueue(item.Key);
                            if (quoteUptToObj.TryGetValue(item.Key, out object oData))
                            {
                                quoteObjU[item.Key] = oData;
                            }
                            if (quoteSymbolToType.TryGetValue(item.Key, out int dtype))
                            {
                                qSymbolToTypeU[item.Key] = dtype;
                            }
                        }
                        // The three pending collections are cleared together inside the lock, so
                        // an update that arrives during delivery is kept for the next pass rather
                        // than lost or delivered twice.
                        _QuoteUpdateDicct_.Clear();
                        quoteUptToObj.Clear();
                        quoteSymbolToType.Clear();
                    }
                    while (true)
                    {
                        if (quoteQueueU.TryDequeue(out string s) == false)
                        {
                            break;
                        }
                        QuoteData quote = null;
                        // A symbol is delivered only when both its data object and its type were
                        // captured; if either is missing, no callback is raised.
                        if (quoteObjU.TryGetValue(s, out object o) && qSymbolToTypeU.TryGetValue(s, out int type))
                        {
                            // Type 1 builds a stock quote and type 2 a futures quote. Type 3
                            // builds an options quote only from the captured changed-field list
                            // and then removes the symbol's entry from quoteUptModified under its
                            // own lock; any other type yields no quote.
                            switch (type)
                            {
                                case 1:
                                    quote = p.GetStockQuote((QuoteDataStock)o, type);
                                    break;
                                case 2:
                                    quote = p.GetFuturesQuote((QuoteDataFuture)o, type);
                                    break;
                                case 3:
                                    if(dctData.TryGetValue(s, out List<String> list))
                                    {
                                        quote = GetOptionsQuote((QuoteDataOption)o, list.ToList<string>());
                                        dctData.TryRemove(s, out List<string> o2);
                                        lock(quoteUptModified)
                                        {
                                            quoteUptModified.Remove(s);
                                        }
                                    }
                                    break;
                            }
                        }
                        if (quote != null)
                        {
                            if (p.OnQuoteData != null)
                                p.OnQuoteData(quote.Symbol, quote);
                        }
                    }
                }
                else  //Greeks
                {
                    grkObjU.Clear();
                    // Two locks are taken in a fixed order, _GreeksUpdateDicct_ and then
                    // grkUptQueue; other code that takes both must use the same order to avoid a
                    // deadlock.
                    lock (_GreeksUpdateDicct_)
                    {
                        lock (grkUptQueue)
                        {
                            foreach (string symbol in grkUptQueue)
                            {
                                grkQueueU.Enqueue(symbol);
                                if (grkUptToObj.TryGetValue(symbol, out object o))
                                {
                                    grkObjU[symbol] = o;
                                }
                            }
                            // Clearing the pending queue while still holding its lock means every
                            // symbol is moved to grkQueueU exactly once.
                            grkUptQueue.Clear();
                        }
                        _GreeksUpdateDicct_.Clear();
                        grkUptToObj.Clear();
                    }

                    // Pacing: in a non-single-widget app, every 100 delivered Greeks cost a 100 ms
                    // sleep, and each sleep also takes 100 ms off the final sleep, which never
                    // goes below 50. Trace: 250 deliveries sleep twice, leaving 250, for 450 ms
                    // total; 500 deliveries sleep five times, and -50 is raised to 50.
                    int cnt = 100;
                    int gcnt = 0;
                    int dlyTime = 450;

                    while (true) // 한 Queue에 있는 모든 symbol Data를 꺼낸다.
                    {
                        if (!grkQueueU.TryDequeue(out string s))
                        {
                            break;
                        }
                        GreeksData quote2 = null;
                        lock (grkUptModified)
                        {
                            // A symbol is delivered only if grkUptModified still holds its
                            // changed-field list. The entry is removed even when no data object
                            // was captured, so the same changes are not applied again in a later
                            // pass.
                            if (grkUptModified.TryGetValue(s, out List<string> l))
                            {
                                if (grkObjU.TryGetValue(s, out object o))
                                {
                                    quote2 = GetGreeksQuote((OptionGreeks)o, l.ToList<string>());
                                }
                                grkUptModified.Remove(s);
                            }

                        }
                        if (quote2 != null)
                        {
                            if (p.OnGreeksData != null)
                                p.OnGreeksData(quote2.Symbol, quote2);
                            // A single-widget app skips all pacing sleeps, including the final one
                            // after the loop.
                            if (!bSingleWidgetApp)
                            {
                                gcnt++;
                                if (gcnt % cnt == 0)
                                {
                                    Thread.Sleep(100);
                                    dlyTime -= 100;
                                }

                            }
                        }
                        // StartGreeksTimer is ticking on Dispatcher so needs time for other UI actions.
                        // So thread sleep every 100 quotes 
                        // SingleWidget App created many widgets which should be treated as in One App
                    }
                    if (!bSingleWidgetApp)
                    {
                        if (dlyTime < 50)
                            dlyTime = 50;
                        Thread.Sleep(dlyTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the current pass; symbols still waiting in the local queue
                // stay there and are picked up at the start of the next pass on the same path.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 최근에 가지고 있는 Quote Symbol 들을 저장해서, 다음번 실행시에 자동으로 읽어서 가지고 들어오고자 하는 코드
        /// </summary>
        public void SaveQuoteSymbol()
        {
            // Both files are written next to the entry assembly and replaced on every call. Any
            // exception is swallowed, and a failure on the first file also means the second one is
            // not written.
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fi.Directory.FullName + @"\QuoteSymbols.txt"))
                {
                    // The keys are copied to a list first, and TryGetValue handles an entry that
                    // disappears before it is read; only option symbols starting with "TC.O" and
                    // still holding a positive count are saved.
                    List<string> list = _dctSubQuoteCount.Keys.ToList();
                    foreach (var symbol in list)
                    {
                        int count;
                        if (symbol.StartsWith("TC.O") && _dctSubQuoteCount.TryGetValue(symbol, out count))
                        {
                            if (count > 0)
                            {
                                writer.WriteLine(symbol);
                            }
                        }
                    }
                    writer.Close();
                }

                //대부분 사용안하는 Greeks도 종료시 저장
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fi.Directory.FullName + @"\GreeksSymbols.txt"))
                {
                    // Greeks are saved as their "symbol,type" count keys, with no prefix filter,
                    // again only when their count is positive.
                    List<string> list = _dctSubGreeksCount.Keys.ToList();
                    foreach (var key in list)
                    {
                        int count;
                        if (_dctSubGreeksCount.TryGetValue(key, out count))
                        {
                            if (count > 0)
                            {
                                writer.WriteLine(key);
                            }
                        }
                    }
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The symbol's expiration date is parsed as an integer and passed to the API together with
        /// the symbol; if the date does not parse, int.MinValue is returned instead of calling the
        /// API.
        /// </summary>
        public int GetTradeingDays(string Symbol)
        {
            int intNow = 0;
            if (int.TryParse(TCoreAPI.Util.GetExpirationDate(Symbol).Trim(), out intNow) == true)
            {
                return _quoteApi.GetTradeingDays(Symbol, intNow);
            }
            else
            {
                return int.MinValue;
            }
        }

        public int GetTradeingDays(string Symbol, int StartDate, int EndDate)
        {
            // The start date is packed into the symbol argument as Symbol + "|#|" + StartDate, and
            // the end date is passed where the single-argument overload passes the expiration
            // date.
            return _quoteApi.GetTradeingDays(Symbol + "|#|" + StartDate.ToString(), EndDate);
        }

        /// <summary>
        /// Quote 환경설정 값 조회 (사용자 설정 우선, 없으면 기본 설정)
        /// </summary>
        public string GetQuotePreferenceSetting(string symbol, string key)
        {
            // The empty string is returned both when no value exists and when any exception is
            // caught, including a symbol with fewer than three dot-separated parts.
            string value = "";
            try
            {
                string[] parts = symbol.Split('.');
                // The product key is the first three dot-separated parts, so "A.B.C.D" looks up
                // section "A.B.C".
                string product = parts[0] + "." + parts[1] + "." + parts[2];
                Dictionary<string, string> setting;

                if (dictString2dic_user_quote.ContainsKey(product))
                {
                    setting = dictString2dic_user_quote[product];
                    if (setting.ContainsKey(key))
                        value = setting[key];
                }
                // An empty user value counts as missing, so the default value is used in that case
                // too.
                if (string.IsNullOrEmpty(value) && dictString2dic_default_quote.ContainsKey(product))
                {
                    setting = dictString2dic_default_quote[product];
                    if (setting.ContainsKey(key))
                        value = setting[key];
                }

                // Only a miss in both caches reloads the ini files; a key that exists in neither
                // file causes a reload on every call.
                if (string.IsNullOrEmpty(value))
                {
                    // 기본 설정 파일 로딩
                    string iniPath = I4Framework.Prop.AppManagerPath + "QuotePreference_default.ini";
                    if (System.IO.File.Exists(iniPath))
                    {
                        string[] sections = TCoreAPI.Util.ReadSections(iniPath);
                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                string[] keys = TCoreAPI.Util.ReadKeys(section, iniPath);
                                if (keys != null)
                                {
                                    setting = new Dictionary<string, string>();
                                    foreach (string k in keys)
                                    {
                                        setting[k] = TCoreAPI.Util.ReadValue(section, k, iniPath, "");
                                    }
                                    // Each section read replaces that product's cached dictionary;
                                    // sections no longer in the file keep their old cached
                                    // entries.
                                    dictString2dic_default_quote[section] = setting;
                                }
                            }
                        }
                    }

                    // 사용자 설정 파일 로딩
                    iniPath = I4Framework.Prop.AppManagerPath + "QuotePreference.ini";
                    if (System.IO.File.Exists(iniPath))
                    {
                        string[] sections = TCoreAPI.Util.ReadSections(iniPath);
                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                string[] keys = TCoreAPI.Util.ReadKeys(section, iniPath);
                                if (keys != null)
                                {
                                    setting = new Dictionary<string, string>();
                                    foreach (string k in keys)
                                    {
                                        setting[k] = TCoreAPI.Util.ReadValue(section, k, iniPath, "");
                                    }
                                    // Loading order does not affect the result, because the lookup
                                    // below always checks the user settings before the defaults.
                                    dictString2dic_user_quote[section] = setting;
                                }
                            }
                        }
                    }

                    if (dictString2dic_user_quote.ContainsKey(product))
                    {
                        setting = dictString2dic_user_quote[product];
                        if (setting.ContainsKey(key))
                            value = setting[key];
                    }
                    if (string.IsNullOrEmpty(value) && dictString2dic_default_quote.ContainsKey(product))
                    {
                        setting = dictString2dic_default_quote[product];
                        // IV_CHANGE and CHANGE default to "1" in the cached default settings, but
                        // only on this reload path, so they are missing until a lookup first falls
                        // through to it.
                        if (!setting.ContainsKey("IV_CHANGE"))
                            setting["IV_CHANGE"] = "1";
                        if (!setting.ContainsKey("CHANGE"))
                            setting["CHANGE"] = "1";
                        if (setting.ContainsKey(key))
                            value = setting[key];
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace and then returns whatever value was found
                // before the failure.
                _logManager.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return value;
        }

        #region [Private Methods]


        /// <summary>
        /// The lookup runs on a new thread, and Join blocks the caller until it finishes. Any
        /// exception inside is logged and leaves DataParam null, which sends control to the CLSID
        /// fallback at the end.
        /// </summary>
        private TCQuoteWrapperAPILib.DataParameters GetDataParameters()
        {
            TCQuoteWrapperAPILib.DataParameters DataParam = null;
            Thread ReturnWorker = new Thread(() =>
            {
                try
                {
                    string sessionType = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                    string sname = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "");

                    // In a SIM session the system name gets "_SIM" appended, unless it already
                    // ends with "SIM", so the matching registry key is read.
                    if (sessionType == "SIM" && !sname.EndsWith("SIM"))
                    {
                        sname = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "") + "_SIM";
                    }

                    //TCore 의 설치경로를 찾는다
                    object regTcorPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + sname, "TCore", "");
                    // Registry.GetValue returns null when the key is absent, so the WOW6432Node
                    // view is tried next; a present key without the value yields "".
                    string tcorePath = "";
                    if (regTcorPath != null)
                    {
                        tcorePath = regTcorPath.ToString();
                    }
                    else
                    {
                        regTcorPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + sname, "TCore", "");
                        if (regTcorPath != null)
                        {
                            tcorePath = regTcorPath.ToString();
                        }
                    }

                    // TCore64.exe 문제 수정
                    if (!System.IO.File.Exists(tcorePath))
                    {
                        // When the registered path does not exist, the executable name is swapped
                        // for its 64-bit variant in the same folder.
                        tcorePath = tcorePath.Replace("TCore.exe", "TCore64.exe");
                    }

                    // TCore 설치 기본경로
                    if (string.IsNullOrEmpty(tcorePath))
                    {
                        // With no registry entry, the default install folder under
                        // AppGlobalRootPath is used, and the check below switches to the 64-bit
                        // executable if needed.
                        tcorePath = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                    }

                    //TCore64.exe path
                    if (!System.IO.File.Exists(tcorePath))
                    {
                        tcorePath = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";
                    }

                    if (System.IO.File.Exists(tcorePath))
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(tcorePath);
                        // The object is loaded only when Components\ApiLoader64.dll exists beside
                        // the executable. SetDllDirectory is called first so that loader and its
                        // dependencies can be found.
                        if (System.IO.File.Exists(fi.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fi.DirectoryName + @"\Components");
                            IDispatch idr = LoadApi(fi.DirectoryName, "TCore.QuoteDataParameters.1");
                            DataParam = (TCQuoteWrapperAPILib.DataParameters)idr;
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.C, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });

            ReturnWorker.Start();
            ReturnWorker.Join();

            // Reached when no install was found or loading failed; the COM object is then created
            // directly from its class id.
            if (DataParam == null)
            {
                DataParam = (TCQuoteWrapperAPILib.DataParameters)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));
            }
            return DataParam;
        }

        #endregion
    }
}
