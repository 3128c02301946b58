/*
 * Turns subscribe and unsubscribe requests for quote data into QueueObject entries on
 * SubUnsubQueue, so callers never talk to the quote API directly. The data kinds are per-second
 * statistics, daily statistics, time-and-sale, greeks, one-second history and match-list
 * breakpoints. A background worker drains the queue, and each request resumes it only while
 * _isConnected is true. The Ex methods keep per-widget reference counts before delegating to the
 * plain methods. The one-second unsubscribe methods also drop cached results keyed by symbol,
 * piecewise key and end time. Every method except RemoveHistoryCache catches and logs its own
 * exceptions, so callers get no failure signal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TCQuoteWrapperAPILib;
using System.Windows;
using Puzzle.Predefine.Utilities;
using System.Collections.Concurrent;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum.Services.Quote;


namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        #region 訂閱秒聚合統計訊息
        //訂閱走勢圖資料
        public void SubSmile(string Symbol, long StartTime, long EndTime)
        {
            // The debug line is written before any check, so even a call with an empty symbol
            // leaves a trace of its arguments.
            _logManager.Debug(this, "[SubSmile] Symbol=" + Symbol + " StartTime=" + StartTime.ToString() + " EndTime=" + EndTime.ToString());
            try
            {
                // An empty or null symbol ends the call here with no Info log and nothing queued.
                if (string.IsNullOrEmpty(Symbol))
                    return;

                // With no quote API object the request is dropped rather than queued, so it will
                // not be replayed once the API exists; only an Info line records it.
                if (_quoteApi != null)
                {
                    // Each request gets its own QueueObject, so the queue holds independent
                    // entries and repeated calls produce repeated entries.
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeSeriesStatistics;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    // The smile requests carry long times in StartTime2 and EndTime2, while the
                    // one-second history requests below use the int StartTime and EndTime fields.
                    temp.StartTime2 = StartTime;
                    temp.EndTime2 = EndTime;
                    // The item is enqueued whether or not the session is connected, so requests
                    // made while offline stay in the queue.
                    SubUnsubQueue.Enqueue(temp);
                    // The worker is woken only when connected; otherwise this call leaves it as it
                    // is, and the queued item waits for a later resume.
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix SubSmile[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubSmile[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by Enqueue or Resume, is swallowed here
                // after logging, so the caller cannot tell the request failed.
                _logManager.Error(string.Format("[{0}] RenneTix SubSmile[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //退閱走勢圖資料
        public void UnSubSmile(string Symbol, long StartTime, long EndTime)
        {
            // This has the same queue-and-resume sequence as SubSmile but with the unsubscribe
            // action; the times are passed again so the entry carries the same range as the
            // subscription.
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeSeriesStatistics;
                    // The same data type paired with the unsubscribe action is what lets the queue
                    // consumer pair this entry with an earlier subscribe.
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime2 = StartTime;
                    temp.EndTime2 = EndTime;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSmile[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSmile[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubSmile[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //訂閱日線走勢圖資料
        public void SubDaySmile(string Symbol, long StartTime, long EndTime)
        {
            // The day variant follows SubSmile step for step and differs only in the data type
            // placed on the queue item.
            _logManager.Debug(this, "[SubDaySmile] Symbol=" + Symbol + " StartTime=" + StartTime.ToString() + " EndTime=" + EndTime.ToString());
            try
            {
                if (string.IsNullOrEmpty(Symbol))
                    return;

                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    // The day statistics data type is the only field that separates these entries
                    // from the ones SubSmile queues.
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeSeriesStatisticsDay;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime2 = StartTime;
                    temp.EndTime2 = EndTime;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix SubDaySmile[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubDaySmile[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubDaySmile[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //退閱日線走勢圖資料
        public void UnSubDaySmile(string Symbol, long StartTime, long EndTime)
        {
            // This pairs with SubDaySmile by using the same day statistics data type with the
            // unsubscribe action.
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeSeriesStatisticsDay;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime2 = StartTime;
                    temp.EndTime2 = EndTime;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDaySmile[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDaySmile[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubDaySmile[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
        #endregion

        #region public function 訂閱盤中最新行情
        /// <summary>
        /// Counts subscriptions per widget and symbol before queuing a real subscribe. An empty
        /// WidgetID makes the call do nothing at all, not even a subscribe.
        /// </summary>
        public void SubSymbolEx(string Symbol, string WidgetID)
        {
            try
            {
                if (!string.IsNullOrEmpty(WidgetID))
                {
                    // The key joins widget and symbol with a comma, so widget "W1" and symbol
                    // "2330" become "W1,2330". UnSubSymbolEx must build the identical string to
                    // find the count.
                    string key = WidgetID + "," + Symbol;
                    if (!dict_subSymbolCount.ContainsKey(key))
                    {
                        // A new key starts at zero so the increment below can read it without a
                        // missing-key exception.
                        dict_subSymbolCount[key] = 0;
                    }
                    // The count rises on every call, for example from 0 to 1 and then to 2. A
                    // subscribe is queued each time as well, so the counter does not suppress
                    // duplicate subscriptions.
                    dict_subSymbolCount[key] = dict_subSymbolCount[key] + 1;
                    this.SubSymbol(Symbol);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubSymbolEx[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //訂閱最新行情
        public void SubSymbol(string Symbol)
        {
            try
            {
                // This is the plain subscribe used directly and by SubSymbolEx; it keeps no count
                // of its own, so two calls queue two subscribe entries.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    // Time-and-sale is the data type for latest quotes; UnSubSymbol uses the same
                    // type so the two entries match.
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeAndSale;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix SubSymbol[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubSymbol[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubSymbol[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Reverses one SubSymbolEx for the same widget and symbol. Keys that were never counted,
        /// or whose count is already zero, are ignored, so extra calls do not queue unsubscribes.
        /// </summary>
        public void UnSubSymbolEx(string Symbol, string WidgetID)
        {
            try
            {
                if (!string.IsNullOrEmpty(WidgetID))
                {
                    string key = WidgetID + "," + Symbol;
                    int cnt;
                    // TryGetValue reads the count without throwing on an unknown key and leaves
                    // cnt at zero when the key is absent.
                    if (this.dict_subSymbolCount.TryGetValue(key, out cnt))
                    {
                        if (cnt > 0)
                        {
                            // The count drops by one, for example 2 to 1, and one unsubscribe is
                            // queued. At zero the entry stays in the dictionary instead of being
                            // removed, and later calls fall through the cnt > 0 check.
                            this.dict_subSymbolCount[key]--;
                            this.UnSubSymbol(Symbol);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubSymbolEx[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //退訂最新行情
        public void UnSubSymbol(string Symbol)
        {
            try
            {
                // The plain unsubscribe is not reference counted, so calling it directly bypasses
                // the per-widget counts kept by the Ex methods.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeAndSale;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSymbol[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSymbol[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubSymbol[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
        #endregion

        #region 訂閱希臘字母
        /// <summary>
        /// This mirrors SubSymbolEx for greeks, but the count key also includes GreeksType, so the
        /// same widget and symbol can hold separate counts per greeks type.
        /// </summary>
        public void SubGreeksEx(string Symbol, string WidgetID, string GreeksType = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(WidgetID))
                {
                    // With the default empty GreeksType the key ends in a comma, for example
                    // "W1,2330,". An unsubscribe must pass the same GreeksType, including empty,
                    // to reach this count.
                    string key = WidgetID + "," + Symbol + "," + GreeksType;
                    if (!dict_subGreeksCount.ContainsKey(key))
                    {
                        dict_subGreeksCount[key] = 0;
                    }
                    // Each call raises the count and queues its own subscribe, as with latest
                    // quotes.
                    dict_subGreeksCount[key]++;
                    this.SubGreeks(Symbol, GreeksType);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubGreeksEx[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //訂閱希臘字母
        public void SubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                // GreeksType travels on the queue item as given, so an empty string is forwarded
                // unchanged.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeGreeks;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix SubGreeks[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Undoes one SubGreeksEx for the exact widget, symbol and greeks type. The key must match
        /// character for character, so "W1,2330," and "W1,2330,Delta" are separate counts.
        /// </summary>
        public void UnSubGreeksEx(string Symbol, string WidgetID, string GreeksType = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(WidgetID))
                {
                    string key = WidgetID + "," + Symbol + "," + GreeksType;
                    int cnt;
                    if (this.dict_subGreeksCount.TryGetValue(key, out cnt))
                    {
                        if (cnt > 0)
                        {
                            // As with UnSubSymbolEx, a count at zero stops further unsubscribes,
                            // and the entry is left in place.
                            this.dict_subGreeksCount[key]--;
                            this.UnSubGreeks(Symbol, GreeksType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubGreeksEx[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //退訂希臘字母
        public void UnSubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                // The greeks unsubscribe carries the GreeksType, so it targets the same entry a
                // SubGreeks call with the same type produced.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeGreeks;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubGreeks[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
        #endregion

        #region 秒K, 秒K歷史, 成交明細 歷史
        /// <summary>
        /// Maps a history kind to the integer code the quote API expects, publishes a cache
        /// removal, then blocks the calling thread. It has no null check on _quoteApi and no try
        /// block, so any failure reaches the caller.
        /// </summary>
        public void RemoveHistoryCache(HistoryType enumType , string strSymbol)
        {
            // Starting at 700 means an enum value not listed in the switch is sent with the same
            // code as Smile.
            int ikType = 700;
            switch (enumType)
            {
                //((700, "S"))    秒聚合統計歷史
                case HistoryType.Smile:         ikType = 700; break;
                //((20, "Y"))     秒線歷史資料 內有貴金屬交易時間
                case HistoryType.Sec1Kbar:      ikType = 20; break;
                //((2, "U"))      Level IV盤中成交明細斷點 , 美股/TSE日本/SG新加坡期指
                case HistoryType.HistoryMatch:  ikType = 2; break;
                //((4, "Q"))      日K歷史資料 不含即時 內有貴金屬交易時間
                case HistoryType.DKbar:         ikType = 4; break;
                //((5, "M"))      週K歷史資料 不含即時 內有貴金屬交易時間
                case HistoryType.WKbar:         ikType = 5; break;
                //((9, "O"))      月K歷史資料 不含即時 內有貴金屬交易時間
                case HistoryType.MKbar:         ikType = 9; break;
            }

            _logManager.Info(string.Format("RemoveHistoryCache({0}, {1}) {2}", enumType, strSymbol, ikType));
            // The topic is published straight to the quote API rather than through SubUnsubQueue,
            // so it takes effect ahead of any subscribe entries still waiting in the queue.
            _quoteApi.TopicPublish("REMOVEHISTORYCACHE", ikType, strSymbol);
            Thread.Sleep(100); //快速刷新, 要等待一下才行
        }

        //訂閱秒線歷史
        public void Sub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                // The one-second history request uses the int time fields and may add a piecewise
                // key so the request can be split into pieces.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1Sec;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    // ExtParam is set only when a piecewise key is given, for example
                    // "PiecewiseKey=abc". Otherwise it is left at whatever a new QueueObject
                    // holds.
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        temp.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1Sec[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1Sec[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix Sub1Sec[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the extended one-second data type, the same type as Sub1SecIv. ExtParam is the only
        /// thing that tells the two requests apart on the queue.
        /// </summary>
        public void Sub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1SecExtend;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    // "ExtendGreeks=0;" marks this extended request as the greeks form, against
                    // "ExtendGreeks=1;" in Sub1SecIv.
                    temp.ExtParam = "ExtendGreeks=0;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        temp.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1SecGreeks[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1SecGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix Sub1SecGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// This variant of the extended one-second request is marked with ExtendGreeks=1.
        /// </summary>
        public void Sub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1SecExtend;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    temp.ExtParam = "ExtendGreeks=1;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // The piecewise key is appended after the flag, so key "abc" gives
                        // "ExtendGreeks=1;PiecewiseKey=abc". UnSub1SecIv builds the same string.
                        temp.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1SecIv[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix Sub1SecIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix Sub1SecIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //訂閱盤中分時明細歷史
        public void SubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                // Match-list breakpoints take a time range but no piecewise key or ExtParam.
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    // The breakpoint variant of time-and-sale is used here, which keeps these
                    // entries apart from the latest-quote subscriptions queued by SubSymbol.
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueTypeTimeAndSaleBreakpoint;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionSubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();
                    _logManager.Info(string.Format("[{0}] RenneTix SubMatchList[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubMatchList[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubMatchList[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        //退閱秒線歷史
        public void UnSub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            // Queues the one-second unsubscribe first and then discards cached data for the same
            // piece, so later lookups by that key find nothing.
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1Sec;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // ExtParam is built exactly as in Sub1Sec, so the unsubscribe entry
                        // carries the same parameters as the subscription.
                        temp.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();

                    // Cached data is dropped only for piecewise requests, because the cache key
                    // needs the piecewise key.
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Locking the dictionary object itself makes this removal wait for any
                        // other code holding the same lock.
                        lock (dict_matchListData)
                        {
                            // The cache key is symbol, piecewise key and end time, for example
                            // "2330,abc,93000". A different EndTime than the one used when the
                            // entry was stored leaves the entry in place.
                            if (dict_matchListData.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_matchListData.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1Sec[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1Sec[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSub1Sec[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the same extended data type as Sub1SecGreeks, and clears the dict_SecGreeks cache
        /// for piecewise requests.
        /// </summary>
        public void UnSub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1SecExtend;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    // Without a piecewise key, ExtParam is not set at all here.
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        temp.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();

                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Checking and removing inside one lock keeps another thread that locks
                        // dict_SecGreeks from changing the entry between the two steps.
                        lock (dict_SecGreeks)
                        {
                            // The key follows the same symbol, piecewise key, end time pattern as
                            // in UnSub1Sec, for example "2330,abc,93000".
                            if (dict_SecGreeks.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_SecGreeks.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1SecGreeks[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1SecGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSub1SecGreeks[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Mirrors Sub1SecIv with the unsubscribe action and then clears the matching entry from
        /// dict_SecIv.
        /// </summary>
        public void UnSub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject temp = new QueueObject();
                    temp.DataType = (int)TCore.Buffer.QueueDataType.DataQueueType1SecExtend;
                    temp.SubUnsubType = (int)TCore.Buffer.QueueDataAction.DataQueueActionUnsubscribe;
                    temp.Symbol = Symbol;
                    temp.StartTime = StartTime;
                    temp.EndTime = EndTime;
                    // Starting ExtParam with the same flag as Sub1SecIv makes the unsubscribe
                    // entry carry "ExtendGreeks=1;" plus any piecewise key, matching the
                    // subscription.
                    temp.ExtParam = "ExtendGreeks=1;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        temp.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(temp);
                    if (_isConnected)
                        worker.Resume();

                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // The IV cache is locked on its own object, separately from dict_SecGreeks
                        // and dict_matchListData.
                        lock (dict_SecIv)
                        {
                            // Only the entry for this symbol, piecewise key and end time is
                            // removed; entries for other pieces of the same symbol stay cached.
                            if (dict_SecIv.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_SecIv.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1SecIv[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSub1SecIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSub1SecIv[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
        #endregion
    }
}
