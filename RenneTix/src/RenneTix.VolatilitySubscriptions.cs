/*
 * Turns subscribe and unsubscribe calls for Greeks, Iv, PCRatio and snapshot data into QueueObject
 * items on SubUnsubQueue, and replays cached snapshot entries straight into _quoteWorkSet. Every
 * queueing method follows one pattern: build a QueueObject, enqueue it, and call worker.Resume
 * only while _isConnected. Requests are told apart only by DataType, SubUnsubType and the
 * ExtendGreeks value in ExtParam. The piecewise unsubscribe methods also evict entries from
 * dict_minGreeks, dict_minIv or dict_minPCRatio. SubSnapshot reads the snap_dict caches first and
 * queues a request only for days the caches do not fully cover.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        #region IQuoteService Members

        /// <summary>
        /// Queues one item with DataType 19, SubUnsubType 1 and ExtendGreeks=0 for the given symbol
        /// and range. Nothing is sent to _quoteApi here; the item waits for the consumer of
        /// SubUnsubQueue. Because of the broad catch, a failure reaches the caller only as a log
        /// line.
        /// </summary>
        public void SubDayGreeks(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                // With _quoteApi null nothing is enqueued, so the request is dropped rather than
                // deferred, and only an Info line records it.
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=0;";
                    // The item is enqueued whether or not a connection exists. worker.Resume runs
                    // only when _isConnected is true, so while disconnected the item sits in the
                    // queue and this call does not wake the worker.
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubDayGreeks[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubDayGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubDayGreeks[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Uses the same pattern as SubDayGreeks but with DataType 9 and an optional PiecewiseKey.
        /// The default empty string means no key is added.
        /// </summary>
        public void SubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=0;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // This is an assignment, not an append. With key K, ExtParam becomes just
                        // "PiecewiseKey=K" and the ExtendGreeks=0; part is gone. SubMinIv and
                        // SubMinPCRatio append instead.
                        queue.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubMinGreeks[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubMinGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubMinGreeks[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Uses DataType 9 with ExtendGreeks=1. Only this selector distinguishes it from the minute
        /// Greeks and PCRatio requests for the same symbol and range.
        /// </summary>
        public void SubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=1;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Appends to the existing string, so key K gives
                        // "ExtendGreeks=1;PiecewiseKey=K". The trailing semicolon of the first
                        // part serves as the separator.
                        queue.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubMinIv[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubMinIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubMinIv[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Uses DataType 9 with ExtendGreeks=2. Otherwise it is identical to SubMinIv, including
        /// the appended PiecewiseKey.
        /// </summary>
        public void SubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=2;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // With key K the string becomes "ExtendGreeks=2;PiecewiseKey=K".
                        queue.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubMinPCRatio[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubMinPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubMinPCRatio[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }

        /// <summary>
        /// Queues the same DataType and ExtParam as SubDayGreeks, differing only in SubUnsubType 2.
        /// It leaves every local cache untouched.
        /// </summary>
        public void UnSubDayGreeks(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=0;";
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                // This log is written whenever _isConnected is true, independent of whether an
                // item was queued. With a null _quoteApi while connected, both the fail line and
                // this line appear; while disconnected neither appears.
                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayGreeks[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubDayGreeks[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Queues the minute Greeks unsubscribe and, for piecewise requests, also drops the
        /// matching cached entry from dict_minGreeks.
        /// </summary>
        public void UnSubMinGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    // This string matches the one sent by SubMinGreeks. With
                    // a PiecewiseKey it is replaced anyway, the same way SubMinGreeks does.
                    queue.ExtParam = "ExtendGreeks=0;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        queue.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    #region Key2兩段
                    // The cache is touched only when a PiecewiseKey is given; a plain unsubscribe
                    // leaves dict_minGreeks as it is.
                    if(!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Locking the dictionary object itself excludes only other code that locks
                        // the same object.
                        lock (dict_minGreeks)
                        {
                            // The key is "Symbol,PiecewiseKey,EndTime". For example, symbol S, key
                            // K and EndTime 1330 give "S,K,1330". StartTime is not part of the
                            // key, and only an entry stored under exactly this EndTime is removed.
                            if (dict_minGreeks.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_minGreeks.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    #endregion
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinGreeks[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinGreeks[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubMinGreeks[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Mirrors SubMinIv with SubUnsubType 2. It evicts from dict_minIv under the same
        /// "Symbol,PiecewiseKey,EndTime" key rule as UnSubMinGreeks.
        /// </summary>
        public void UnSubMinIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=1;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Appends, giving "ExtendGreeks=1;PiecewiseKey=K". This is the same string
                        // SubMinIv builds for the same key.
                        queue.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();


                    #region Key2兩段
                    // Eviction happens after enqueuing, and only for piecewise requests.
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        lock (dict_minIv)
                        {
                            if (dict_minIv.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_minIv.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    #endregion
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                // This log depends only on _isConnected, not on whether the item was queued.
                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinIv[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubMinIv[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Mirrors SubMinPCRatio with SubUnsubType 2. It evicts the piecewise entry from
        /// dict_minPCRatio.
        /// </summary>
        public void UnSubMinPCRatio(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 9;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=2;";
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        queue.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    #region Key2兩段
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // Uses the same lock-then-check-then-remove sequence as the other two
                        // minute caches, guarded by this dictionary's own lock.
                        lock (dict_minPCRatio)
                        {
                            if (dict_minPCRatio.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_minPCRatio.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    #endregion
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubMinPCRatio[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubMinPCRatio[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }

        /// <summary>
        /// Uses DataType 19 with ExtendGreeks=1. It is the daily counterpart of SubMinIv and takes
        /// no PiecewiseKey.
        /// </summary>
        public void SubDayIv(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=1;";
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubDayIv[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubDayIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubDayIv[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Uses DataType 19 with ExtendGreeks=2. It takes no PiecewiseKey, so ExtParam is fixed.
        /// </summary>
        public void SubDayPCRatio(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 1;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=2;";
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix SubDayPCRatio[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix SubDayPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubDayPCRatio[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }

        /// <summary>
        /// Queues the unsubscribe matching SubDayIv (DataType 19, ExtendGreeks=1, SubUnsubType 2).
        /// </summary>
        public void UnSubDayIv(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=1;";
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayIv[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                // Logged whenever connected, even after the null-_quoteApi fail line.
                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayIv[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubDayIv[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Queues the unsubscribe matching SubDayPCRatio (DataType 19, ExtendGreeks=2, SubUnsubType
        /// 2).
        /// </summary>
        public void UnSubDayPCRatio(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 19;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    queue.ExtParam = "ExtendGreeks=2;";
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayPCRatio[{1}] fail, QuoteAPI is null", _shortID, Symbol));

                if (_isConnected)
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubDayPCRatio[{1}]", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubDayPCRatio[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }
        /// <summary>
        /// Queues DataType 900 with SubUnsubType 2 and leaves ExtParam at the QueueObject default.
        /// The symbol and range are passed as given, whereas SubSnapshot queues a four-part symbol
        /// with one-day ranges. No snapshot cache is touched.
        /// </summary>
        public void UnSubSnapshot(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queue = new QueueObject();
                    queue.DataType = 900;
                    queue.SubUnsubType = 2;
                    queue.Symbol = Symbol;
                    queue.StartTime = StartTime;
                    queue.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(queue);
                    if (_isConnected)
                        worker.Resume();

                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSnapshot[{1}]", _shortID, Symbol));
                }
                else
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubSnapshot[{1}] fail, QuoteAPI is null", _shortID, Symbol));
            }
            catch (Exception EE)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubSnapshot[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }

        /// <summary>
        /// Serves one cached quote from snap_dict_date_symbol_snap_quote through _quoteWorkSet
        /// without queueing anything. There is no try block here. A symbol with fewer than four
        /// dot-separated parts throws IndexOutOfRangeException to the caller, and a null symbol
        /// throws on Split.
        /// </summary>
        public void SubSnapshotSymbol(string symbol, string date)
        {
            string[] sarray = symbol.Split('.');
            string key = string.Format("{0}.{1}", sarray[2], sarray[3]);
            // Replace removes every "U_", not only a leading one. For example, "A.B.U_C.D.E"
            // splits into A, B, U_C, D, E and gives "U_C.D", which becomes "C.D".
            key = key.Replace("U_", "");
            // The lookup has two levels: the outer key is "key,date" and the inner key is the full
            // symbol. A miss at either level returns silently, with no log.
            if (snap_dict_date_symbol_snap_quote.ContainsKey(key + "," + date) && snap_dict_date_symbol_snap_quote[key + "," + date].ContainsKey(symbol))
            {
                Puzzle.Predefine.Domains.Services.Quote.QuoteData quote_data = snap_dict_date_symbol_snap_quote[key + "," + date][symbol];
                // The work set is fed only when OnSnapshotQuoteData has at least one handler.
                // Without handlers the cached quote is found but ignored.
                if(OnSnapshotQuoteData != null)
                {
                    if (_quoteWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] RenneTix SubSnapshotSymbol[{1}] fail, _quoteWorkSet is null", _shortID, symbol));
                        return;
                    }
                    SnapshotQuoteWorkSetDataContext snapshotQuoteWorkSetDataContext = new SnapshotQuoteWorkSetDataContext()
                    {
                        Key = symbol,
                        Value = Tuple.Create(date, quote_data)
                    };
                    // Key carries the full symbol and Value pairs the date with the cached
                    // QuoteData, so the consumer receives both.
                    _quoteWorkSet.Feed(snapshotQuoteWorkSetDataContext);
                }

            }
        }

        /// <summary>
        /// Does the same as SubSnapshotSymbol but reads snap_dict_date_symbol_snap_greeks and is
        /// gated on OnSnapshotGreeksData. It has the same four-part symbol precondition and no try
        /// block.
        /// </summary>
        public void SubSnapshotGreeks(string symbol, string date)
        {
            string[] sarray = symbol.Split('.');
            string key = string.Format("{0}.{1}", sarray[2], sarray[3]);
            key = key.Replace("U_", "");
            if (snap_dict_date_symbol_snap_greeks.ContainsKey(key + "," + date) && snap_dict_date_symbol_snap_greeks[key + "," + date].ContainsKey(symbol))
            {
                // The containment checks on the line above guarantee both indexers succeed here.
                Puzzle.Predefine.Domains.Services.Quote.GreeksData greeks_data = snap_dict_date_symbol_snap_greeks[key + "," + date][symbol];
                if (OnSnapshotGreeksData != null)
                {
                    if (_quoteWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] RenneTix SubSnapshotGreeks[{1}] fail, _quoteWorkSet is null", _shortID, symbol));
                        return;
                    }
                    SnapshotGreeksWorkSetDataContext snapshotGreeksWorkSetDataContext = new SnapshotGreeksWorkSetDataContext()
                    {
                        Key = symbol,
                        Value = Tuple.Create(date, greeks_data)
                    };
                    // Value is a (date, GreeksData) tuple keyed by the full symbol.
                    _quoteWorkSet.Feed(snapshotGreeksWorkSetDataContext);
                }
            }
        }

        /// <summary>
        /// Walks every day from StartTime to EndTime. Each day already held in both snapshot caches
        /// is reported through _quoteWorkSet; every other day gets one DataType 900 item queued.
        /// Invalid input returns silently, and exceptions are logged rather than thrown.
        /// </summary>
        public void SubSnapshot(string Symbol, int StartTime, int EndTime)
        {
            _logManager.Debug(this, "[SubSnapshot] Symbol=" + Symbol + " StartTime=" + StartTime + " EndTime=" + EndTime);
            try
            {
                // A null or empty symbol returns before any split.
                if (string.IsNullOrEmpty(Symbol))
                    return;

                string x = "";
                string[] arr = Symbol.Split('.');
                // Any symbol not starting with "TC." or with fewer than four parts leaves x empty,
                // and the next check returns. With the example symbol, arr has five parts, x is
                // "TC.F.TC.TXO202112W34800", and arr[2].arr[3] is "TC.TXO202112W34800".
                if (Symbol.StartsWith("TC.") && arr.Length >= 4)
                {
                    //TC.F.TC.TXO202112W34800.Call
                    x = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
                }

                #region InputValidation
                if (string.IsNullOrEmpty(x))
                    return;
                #endregion

                // Both 8-digit and 10-digit inputs are accepted. An 8-digit value is scaled by 100
                // so that the division below returns the same 8 digits. An 8-digit value above
                // 21474836 exceeds int range after scaling.
                if (StartTime.ToString().Length == 8)
                    StartTime = StartTime * 100;
                if (EndTime.ToString().Length == 8)
                    EndTime = EndTime * 100;

                string sbegindate, senddate;
                sbegindate = ((StartTime / 100)).ToString();
                senddate = ((EndTime / 100)).ToString();
                // A 9-digit input, for example, divides down to 7 digits and fails this check, so
                // the method returns with nothing queued.
                if (sbegindate.Length != 8 || senddate.Length != 8)
                    return;
                // The "yyyy/MM/dd" string is parsed with DateTime.Parse. An impossible value such
                // as month 13 throws; the catch below logs it, and no day is processed.
                DateTime begindate = DateTime.Parse(string.Format("{0}/{1}/{2}", sbegindate.Substring(0, 4), sbegindate.Substring(4, 2), sbegindate.Substring(6, 2)));
                DateTime enddate = DateTime.Parse(string.Format("{0}/{1}/{2}", senddate.Substring(0, 4), senddate.Substring(4, 2), senddate.Substring(6, 2)));
                DateTime currentdate = begindate;
                // The comparison is inclusive of the end day. If the begin day is after the end
                // day, the loop runs zero times.
                while (enddate.Subtract(currentdate).Days >= 0)
                {
                    string date = currentdate.ToString(@"yyyyMMdd");

                    #region 微服務
                    bool bool_in_snapshot_quote = false;
                    bool bool_in_snapshot_greeks = false;
                    // The cache key comes from arr[2] and arr[3] without the "U_" removal used in
                    // SubSnapshotSymbol.
                    string key_date_symbol = string.Format("{0}.{1}", arr[2], arr[3]);
                    if (snap_dict_date_symbol_snap_quote.ContainsKey(key_date_symbol + "," + date))
                    {
                        bool_in_snapshot_quote = true;
                    }
                    if (snap_dict_date_symbol_snap_greeks.ContainsKey(key_date_symbol + "," + date))
                    {
                        bool_in_snapshot_greeks = true;
                    }

                    // A day counts as covered only when both the quote and the Greeks caches hold
                    // it. No server request is queued for it, and the symbol list is reported only
                    // if OnSnapshotSymbolList has handlers.
                    if (bool_in_snapshot_quote && bool_in_snapshot_greeks)
                    {
                        if(OnSnapshotSymbolList != null)
                        {
                            SnapshotSymbolListWorkSetDataContext snapshotSymbolListWorkSetDataContext = new SnapshotSymbolListWorkSetDataContext()
                            {
                                Key = "Option",
                                Value = Tuple.Create(key_date_symbol, date)
                            };
                            // The context is keyed "Option" and carries the (cache key, date)
                            // pair, so the consumer can read the cached entries for that day.
                            _quoteWorkSet.Feed(snapshotSymbolListWorkSetDataContext);
                        }
                        // Advancing before continue is required. Without it the loop would revisit
                        // the same day forever.
                        currentdate = currentdate.AddDays(1);
                        continue;
                    }
                    #endregion

                    // Start and end are both the day's yyyyMMdd value times 100, so each queued
                    // item covers a single day. A three-day range with no cached days yields three
                    // separate items.
                    int isbegintime = int.Parse(currentdate.ToString(@"yyyyMMdd")) * 100 + 0;
                    int isendtime = int.Parse(currentdate.ToString(@"yyyyMMdd")) * 100 + 0;

                    if (_quoteApi != null)
                    {
                        QueueObject queue = new QueueObject();
                        queue.DataType = 900;
                        queue.SubUnsubType = 1;
                        // The queued symbol is the four-part x, not the caller's full symbol.
                        queue.Symbol = x;
                        queue.StartTime = isbegintime;
                        queue.EndTime = isendtime;
                        SubUnsubQueue.Enqueue(queue);
                        if (_isConnected)
                            worker.Resume();

                        _logManager.Info(string.Format("[{0}] RenneTix SubSnapshot[{1}][{2}][{3}]", _shortID, x, isbegintime, isendtime));
                    }
                    else
                    {
                        _logManager.Info(string.Format("[{0}] RenneTix SubSnapshot[{1}][{2}][{3}] fail, QuoteAPI is null", _shortID, x, isbegintime, isendtime));
                        // Returning here abandons the remaining days, while items queued for
                        // earlier days stay in SubUnsubQueue.
                        return;
                    }
                    currentdate = currentdate.AddDays(1);
                }
            }
            catch (Exception EE)
            {
                // An exception on any day ends the loop. Items already queued for earlier days
                // remain in the queue.
                _logManager.Error(string.Format("[{0}] RenneTix SubSnapshot[{1}] Exception[{2}]", _shortID, Symbol, EE.ToString()));
            }
        }

        #endregion

    }
}
