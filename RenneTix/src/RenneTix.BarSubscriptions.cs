/*
 * Part of the RenneTix quote service that turns subscription calls for time-and-sales,
 * price-by-volume, minute-bar and day-bar data into queued requests, and reads items back out of
 * the caches those requests fill. Each Sub or UnSub method builds a QueueObject with a DataType
 * code (2 through 5) and a SubUnsubType (1 in Sub methods, 2 in UnSub methods). It adds the
 * request to SubUnsubQueue and wakes the worker only while _isConnected is true, so requests made
 * while disconnected wait in the queue. The getters look up dict_matchListData, dict_priceListData
 * or dict_minK under a lock on that dictionary, using keys of the form "Symbol,StartTime,EndTime"
 * or "Symbol,PiecewiseKey,EndTime", and copy one entry into a domain object. Scratch item objects
 * are borrowed from a pool and must be handed back after their fields are copied.
 */
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Utilities;

namespace RenneTix
{
    public partial class RenneTix : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService
    {
        /// <summary>
        /// Queues an unsubscribe for time-and-sales data (DataType 2, SubUnsubType 2). When
        /// _quoteApi is null nothing is queued and only an info line is logged. Exceptions are
        /// logged and swallowed, so the caller gets no sign of failure. No cached entry in
        /// dict_matchListData is removed here.
        /// </summary>
        public void UnSubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                // Every Sub/UnSub method below uses the same gate: without a quote API object the
                // request is dropped rather than queued.
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 2;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    // The request is enqueued before the worker is resumed, so a resumed worker
                    // finds it; when disconnected it stays in SubUnsubQueue until the worker next
                    // runs.
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMatchList[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMatchList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubMatchList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe for price-by-volume data (DataType 3, SubUnsubType 1); the results
        /// are later read through GetPriceListData and GetPriceListLastData with the same Symbol,
        /// StartTime and EndTime.
        /// </summary>
        public void SubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 3;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix SubPriceList[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix SubPriceList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix SubPriceList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues an unsubscribe for price-by-volume data (DataType 3, SubUnsubType 2), then drops
        /// the matching local cache entry so later GetPriceListData calls for this range return
        /// null.
        /// </summary>
        public void UnSubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 3;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubPriceList[{Symbol}]");

                    // The cache entry is removed after the request is queued and the worker is
                    // woken, and only when _quoteApi is non-null.
                    lock (dict_priceListData) 
                    {
                        // Must match the key built in GetPriceListData, e.g. Symbol "S", StartTime
                        // 900, EndTime 1500 gives "S,900,1500"; any difference would leave the
                        // entry in place.
                        string strKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                        if (dict_priceListData.ContainsKey(strKey))
                        {
                            dict_priceListData.Remove(strKey);
                        }
                    }
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubPriceList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubPriceList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe for minute bars (DataType 4, SubUnsubType 1). A PiecewiseKey with
        /// content is passed to the worker as ExtParam "PiecewiseKey=&lt;key&gt;"; without one,
        /// ExtParam is not set here.
        /// </summary>
        public void SubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    // The same PiecewiseKey later selects the "Symbol,PiecewiseKey,EndTime" key
                    // form in GetMinKData.
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        queueObject.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix SubMinK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix SubMinK[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix SubMinK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues an unsubscribe for minute bars (DataType 4, SubUnsubType 2) and, for piecewise
        /// subscriptions only, removes the cached TechanicalAnalysis entry.
        /// </summary>
        public void UnSubMinK(string Symbol, int StartTime, int EndTime, string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        queueObject.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    // Without a PiecewiseKey no dict_minK entry is removed here, so an entry
                    // stored under "Symbol,StartTime,EndTime" stays readable through GetMinKData.
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        lock (dict_minK)
                        {
                            // Same key form as GetMinKData's piecewise branch: Symbol "S",
                            // PiecewiseKey "P", EndTime 1500 gives "S,P,1500"; StartTime plays no
                            // part.
                            if (dict_minK.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_minK.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMinK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMinK[{Symbol}] fail, QupteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubMinK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Same request as SubMinK with one addition: Param1 is carried to the worker in OnlyCache.
        /// Param2 is not read.
        /// </summary>
        public void SubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    // OnlyCache is copied straight from Param1; how it is interpreted is left to
                    // the code that processes SubUnsubQueue.
                    queueObject.OnlyCache = Param1;
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        queueObject.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix SubMinK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix SubMinK[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix SubMinK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribe counterpart of SubMinKExtend: same DataType 4 request with SubUnsubType 2
        /// and OnlyCache set from Param1. It also removes the piecewise dict_minK entry exactly as
        /// UnSubMinK does.
        /// </summary>
        public void UnSubMinKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "", string PiecewiseKey = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    queueObject.OnlyCache = Param1;
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        queueObject.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    }
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    // Local removal happens only for a piecewise subscription, using the
                    // "Symbol,PiecewiseKey,EndTime" key.
                    if (PiecewiseKey.IsNullOrEmpty() == false)
                    {
                        lock (dict_minK)
                        {
                            if (dict_minK.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_minK.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMinK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubMinK[{Symbol}] fail, QupteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubMinK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe for day bars (DataType 5, SubUnsubType 1) with the given time range.
        /// </summary>
        public void SubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix SubDayK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix SubDayK[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix SubDayK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues an unsubscribe for day bars (DataType 5, SubUnsubType 2); no local cache is
        /// touched here.
        /// </summary>
        public void UnSubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubDayK[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubDayK[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubDayK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Day-bar subscribe like SubDayK, with Param1 carried in OnlyCache. No PiecewiseKey is
        /// accepted, so ExtParam is not set here.
        /// </summary>
        public void SubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    queueObject.OnlyCache = Param1;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix SubDayKExtend[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix SubDayKExtend[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix SubDayKExtend[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Day-bar unsubscribe like UnSubDayK, with Param1 carried in OnlyCache; no local cache is
        /// touched.
        /// </summary>
        public void UnSubDayKExtend(string Symbol, int StartTime, int EndTime, int Param1, string Param2 = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;
                    queueObject.OnlyCache = Param1;
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected == true)
                    {
                        worker.Resume();
                    }
                    _logManager.Info($"[{_shortID}] RenneTix UnSubDayKExtend[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] RenneTix UnSubDayKExtend[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] RenneTix UnSubDayKExtend[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Answers whether strDate is a holiday for strSymbol, asking the quote API once per
        /// symbol/date pair and serving repeats from m_mapHoliday. Unlike the Sub/UnSub methods
        /// there is no null check, so _quoteApi must be set whenever a pair is asked for the first
        /// time.
        /// </summary>
        public bool IsHoliday(string strDate, string strSymbol)
        {
            // Symbol comes first: symbol "ABC" and date string "D" give key "ABC-D".
            string key = strSymbol + "-" + strDate;
            if (!m_mapHoliday.ContainsKey(key))
            {
                // The API answers with an int; only 1 is stored as true, and any other value is
                // cached as false for the life of the map.
                m_mapHoliday[key] = _quoteApi.isHoliday(strDate, strSymbol) == 1;
            }
            return m_mapHoliday[key];
        }

        /// <summary>
        /// Returns the lot size used for rounding: 100 for a STOCK on exchange "SSE", 1 for every
        /// other pair, e.g. a FUTURE on "SSE" or a STOCK elsewhere gives 1.
        /// </summary>
        protected int GetRoundLots(string exchange, SymbolType symbolType, string symbol)
        {
            if (SymbolType.STOCK.Equals(symbolType) && "SSE".Equals(exchange))
                return 100;
            return 1;
        }

        /// <summary>
        /// Reads one tick from a cached TimeAndSales and returns it as SecData, or null when no
        /// entry exists for the key or reading fails. Index is passed to TimeAndSales.GetItem as
        /// given, so its range is whatever that object accepts.
        /// </summary>
        public SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                // Key choice: without a PiecewiseKey, Symbol "S", StartTime 900, EndTime 1500
                // gives "S,900,1500"; with PiecewiseKey "P" it gives "S,P,1500" and StartTime is
                // ignored.
                if (PiecewiseKey.IsNullOrEmpty())
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // The dictionary lock is held for the whole read and copy, not only for the
                // lookup.
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(key))
                    {
                        TCQuoteWrapperAPILib.TimeAndSales timeAndSales = dict_matchListData[key];
                        // A pooled scratch item is filled by GetItem and must go back to the pool
                        // through ReleaseTimeAndSalesItem.
                        TCQuoteWrapperAPILib.TimeAndSalesItem timeAndSalesItem = GetTimeAndSalesItem();
                        timeAndSales.GetItem(Index, timeAndSalesItem);
                        SecData secData = new SecData(
                            timeAndSales.Symbol, timeAndSalesItem.Ask, timeAndSalesItem.Bid, timeAndSalesItem.TradingPrice,
                            timeAndSalesItem.Date, timeAndSalesItem.FilledTime, timeAndSalesItem.ItemIndex, 
                            timeAndSalesItem.TradeQuantity, timeAndSalesItem.TradeVolume);
                        // The raw TradingPrice is also converted into display text for the symbol.
                        secData.TradingPriceString = TCoreConvertToDisplay(timeAndSales.Symbol, timeAndSalesItem.TradingPrice);
                        // Released only after every field has been copied into secData, because
                        // the pool hands this same object to the next caller.
                        ReleaseTimeAndSalesItem(timeAndSalesItem);

                        return secData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            // Reached when the key is absent or an exception was logged; callers must handle null.
            return null;
        }

        /// <summary>
        /// Same read as Get1SecData but returns MatchListData, and the key is always
        /// "Symbol,StartTime,EndTime"; it has no piecewise form.
        /// </summary>
        public MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {                
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        TCQuoteWrapperAPILib.TimeAndSales timeAndSales = dict_matchListData[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        // Borrowed from the pool and returned below once its fields are copied.
                        TCQuoteWrapperAPILib.TimeAndSalesItem timeAndSalesItem = GetTimeAndSalesItem();
                        timeAndSales.GetItem(Index, timeAndSalesItem);
                        MatchListData matchListData = new MatchListData(
                            timeAndSales.Symbol, timeAndSalesItem.Ask, timeAndSalesItem.Bid, timeAndSalesItem.TradingPrice, 
                            timeAndSalesItem.Date, timeAndSalesItem.FilledTime, timeAndSalesItem.ItemIndex, 
                            timeAndSalesItem.TradeQuantity, timeAndSalesItem.TradeVolume);
                        matchListData.TradingPriceString = TCoreConvertToDisplay(timeAndSales.Symbol, timeAndSalesItem.TradingPrice);
                        ReleaseTimeAndSalesItem(timeAndSalesItem);
                        return matchListData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Hands out a TimeAndSalesItem from the reuse queue, or a new one when the queue is empty.
        /// Objects returned through ReleaseTimeAndSalesItem are reused, so the number of items
        /// created grows only to the number in use at the same time.
        /// </summary>
        public TCQuoteWrapperAPILib.TimeAndSalesItem GetTimeAndSalesItem()
        {
            TCQuoteWrapperAPILib.TimeAndSalesItem ret = null;
            lock (queueTimeAndSalesItem)
            {
                // The IsEmpty test and the dequeue run under one lock, so two callers cannot both
                // see one remaining item.
                if (queueTimeAndSalesItem.IsEmpty)
                {
                    ret = new TCQuoteWrapperAPILib.TimeAndSalesItem();
                }
                else
                {
                    // If TryDequeue still yields nothing, a new item is created, so this method
                    // never returns null.
                    if (queueTimeAndSalesItem.TryDequeue(out TCQuoteWrapperAPILib.TimeAndSalesItem temp))
                    {
                        ret = temp;
                    }
                    else
                    {
                        ret = new TCQuoteWrapperAPILib.TimeAndSalesItem();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Puts an item back for reuse by GetTimeAndSalesItem. The caller must stop using it
        /// afterwards, since its contents will be overwritten by the next borrower.
        /// </summary>
        public void ReleaseTimeAndSalesItem(TCQuoteWrapperAPILib.TimeAndSalesItem item)
        {
            lock (queueTimeAndSalesItem)
            {
                queueTimeAndSalesItem.Enqueue(item);
            }
        }

        /// <summary>
        /// Reads one row of a cached price-by-volume result and returns price, total, up and down
        /// quantities, or null when no entry exists for "Symbol,StartTime,EndTime" or reading
        /// fails. Index1 is not read.
        /// </summary>
        public PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2)
        {
            try
            {
                lock (dict_priceListData)
                {
                    string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                    if (dict_priceListData.ContainsKey(key))
                    {
                        // Each cache value is a pair: Item1 is the PriceByVolume object, used here
                        // only for its Symbol, and Item2 is the PriceByVolumeItem the rows are
                        // read from.
                        TCQuoteWrapperAPILib.PriceByVolume x = dict_priceListData[key].Item1;
                        TCQuoteWrapperAPILib.PriceByVolumeItem y = dict_priceListData[key].Item2;
                        // Index2 picks the row; all four values come from the same row.
                        long Price = y.GetPrice(Index2);
                        int Quantity = y.GetQuantity(Index2);
                        int UpQuantity = y.GetUpQuantity(Index2);
                        int DnQuantity = y.GetDnQuantity(Index2);
                        PriceListData data = new PriceListData(
                            Symbol, Price, Quantity, UpQuantity, DnQuantity);
                        // PriceString is formatted with the symbol stored on the PriceByVolume
                        // object, while the returned data carries the Symbol argument.
                        data.PriceString = TCoreConvertToDisplay(x.Symbol, Price);
                        return data;
                    }

                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Returns the first row of the last day's price-by-volume data for the range, or null when
        /// there is no cache entry or reading fails. Unlike GetPriceListData it sets no
        /// PriceString.
        /// </summary>
        public PriceListData GetPriceListLastData(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                lock (dict_priceListData)
                {
                    string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                    if (dict_priceListData.ContainsKey(key))
                    {
                        TCQuoteWrapperAPILib.PriceByVolume x = dict_priceListData[key].Item1;
                        // A new PriceByVolumeItem is created on each call rather than borrowed
                        // from a pool.
                        TCQuoteWrapperAPILib.PriceByVolumeItem y = new TCQuoteWrapperAPILib.PriceByVolumeItem();
                        bool isLastDayItem = true;
                        // GetLastDayItem fills y, and only row 0 of it is read below.
                        x.GetLastDayItem(y, ref isLastDayItem);
                        long Price = y.GetPrice(0);
                        int Quantity = y.GetQuantity(0);
                        int UpQuantity = y.GetUpQuantity(0);
                        int DnQuantity = y.GetDnQuantity(0);
                        return new PriceListData(Symbol, Price, Quantity, UpQuantity, DnQuantity);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Reads one bar from a cached TechanicalAnalysis and returns it as MinKData with display
        /// strings for the four prices. It returns null when the key is absent or reading fails.
        /// The key follows the same piecewise rule as Get1SecData, and must match the key the
        /// subscription used.
        /// </summary>
        public MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                if (PiecewiseKey.IsNullOrEmpty())
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                lock (dict_minK)
                {
                    if (dict_minK.ContainsKey(key))
                    {
                        TCQuoteWrapperAPILib.TechanicalAnalysis x = dict_minK[key];
                        // Borrowed through GetTechanicalAnalysisItem and handed back through
                        // ReleaseTechanicalAnalysisItem after the copy.
                        TCQuoteWrapperAPILib.TechanicalAnalysisItem y = GetTechanicalAnalysisItem();
                        x.GetItem(Index, y);
                        // TotalVolume comes from the item's "Vol" optional value and is kept apart
                        // from y.Volume, which fills the Volume field of the constructor.
                        long Volume = y.GetOptValue("Vol");
                        MinKData minKData = new MinKData(
                            x.Symbol, y.Close, y.Date, y.DownTick, y.DownVolume, y.High, y.ItemIndex, y.Low, y.Open,
                            y.Time, y.UnchVolume, y.UpTick, y.UpVolume, y.Volume);
                        minKData.TotalVolume = Volume;
                        minKData.CloseString = TCoreConvertToDisplay(x.Symbol, y.Close);
                        minKData.HighString = TCoreConvertToDisplay(x.Symbol, y.High);
                        minKData.LowString = TCoreConvertToDisplay(x.Symbol, y.Low);
                        minKData.OpenString = TCoreConvertToDisplay(x.Symbol, y.Open);
                        // Marks the newest bar: with ItemCount 60, Index 59 sets IsLast, and any
                        // other index leaves it at its default.
                        if (Index == x.ItemCount - 1)
                        {
                            minKData.IsLast = true;
                        }
                        // Released only after all fields, including the display strings, have been
                        // copied out.
                        ReleaseTechanicalAnalysisItem(y);
                        return minKData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            return null;
        }
    }
}
