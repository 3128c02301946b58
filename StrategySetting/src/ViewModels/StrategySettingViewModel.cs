/*
 * Keeps live quote and greeks caches for every leg symbol of the strategies in strategyItems, and
 * rolls them up into strategy-level bid, ask, theory and greek totals. SubSymbols records each
 * item's legs under its Guid and subscribes quotes and greeks for them, plus a reference-counted
 * subscription to the underlying of legs whose symbol starts with TC.O; UnSubSymbols reverses
 * this. The quote and greeks callbacks fill the concurrent dictionaries and then call
 * StartQuoteTimer or StartGreeksTimer, which merge bursts of events into one delayed recompute in
 * UpdateQuote or UpdateGreeks. SetServiceEvents must run before any data can arrive, and view must
 * be assigned before subscribing because its hash code is the subscriber key. OnAccountUpdate
 * rebuilds the shared trading account list.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Prism.Commands;
using Prism.Mvvm;
using StrategySetting.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;
using Newtonsoft.Json;

namespace StrategySetting.ViewModels
{
    public class StrategySettingViewModel : BindableBase
    {
        /// <summary>
        /// Its GetHashCode string is the subscriber key for every subscribe and unsubscribe call,
        /// so it must be set before SubSymbols and must be the same object when UnSubSymbols runs,
        /// or the unsubscribes go out under a different key.
        /// </summary>
        public StrategySettingView view;

        private string _message;

        /// <summary>
        /// One-shot timers: null means no recompute is pending. StartGreeksTimer and
        /// StartQuoteTimer create them, and UpdateGreeks and UpdateQuote dispose them and set them
        /// back to null.
        /// </summary>
        private Timer greeksTimer;
        private Timer quoteTimer;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        /// <summary>
        /// Both recompute passes read this collection through a ToList snapshot. SubSymbols and
        /// UnSubSymbols with a null argument use it to choose which strategies to subscribe or
        /// release.
        /// </summary>
        public ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();

        /// <summary>
        /// Maps a strategy Guid to the leg symbols already subscribed for it. The quote and greeks
        /// callbacks use it as a filter, so data for a symbol that is under no Guid is dropped. One
        /// symbol may be listed under several Guids.
        /// </summary>
        ConcurrentDictionary<string, List<string>> dict_guid_sub_symbol = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Reference count per underlying symbol. The underlying is subscribed when its count goes
        /// from 0 to 1 and unsubscribed when it falls back to 0. For example, two TC.O legs with
        /// the same underlying give a count of 2 and a single subscription.
        /// </summary>
        ConcurrentDictionary<string, int> dict_underlying_sub_count = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Raw long values as the service delivers them. The underlying price keeps the last
        /// positive TradingPrice. Each greek stores 0 where the feed sent long.MinValue.
        /// </summary>
        ConcurrentDictionary<string, long> dict_underlying_price = new ConcurrentDictionary<string, long>();
        ConcurrentDictionary<string, long> dict_symbol_delta = new ConcurrentDictionary<string, long>();
        ConcurrentDictionary<string, long> dict_symbol_gamma = new ConcurrentDictionary<string, long>();
        ConcurrentDictionary<string, long> dict_symbol_theta = new ConcurrentDictionary<string, long>();
        ConcurrentDictionary<string, long> dict_symbol_vega = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// Per-symbol depth, rebuilt on each quote. Index i of a price list pairs with index i of
        /// the matching volume list, and only levels that were present are stored.
        /// </summary>
        ConcurrentDictionary<string, List<long>> dict_symbol_bid = new ConcurrentDictionary<string, List<long>>();
        ConcurrentDictionary<string, List<long>> dict_symbol_ask = new ConcurrentDictionary<string, List<long>>();
        ConcurrentDictionary<string, List<int>> dict_symbol_bidVolume = new ConcurrentDictionary<string, List<int>>();
        ConcurrentDictionary<string, List<int>> dict_symbol_askVolume = new ConcurrentDictionary<string, List<int>>();

        /// <summary>
        /// The theory value is kept as the received string and parsed with decimal.TryParse in
        /// UpdateQuote.
        /// </summary>
        ConcurrentDictionary<string, string> dict_symbol_theory = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Makes SubSymbols and UnSubSymbols run one at a time. The data callbacks and timer passes
        /// do not take this lock.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Used only as dirty flags: the "1" entries carry no meaning. A pass runs only if its
        /// queue is non-empty, and it clears the queue before recomputing.
        /// </summary>
        Queue<string> greeksQueue = new Queue<string>();
        Queue<string> quoteQueue = new Queue<string>();

        /// <summary>
        /// These static readonly fields are read from the module once, when the class is first
        /// initialised, so the module's services must exist by then.
        /// </summary>
        static readonly ICommonLogs commonLogs = StrategySettingModule.CommonLogs;
        static readonly IQuoteService QuoteAPI = StrategySettingModule.QuoteService;
        static readonly IOrderService TradeAPI = StrategySettingModule.OrderService;

        public StrategySettingViewModel()
        {


        }


        /// <summary>
        /// Attaches the handlers and subscribes to the two topics that OnSetTopic reacts to. Each
        /// lock is taken on the service object itself. C# events keep duplicate handlers, so a
        /// second call without UnSetServiceEvents makes every event run its handler twice.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (StrategySettingModule.QuoteService)
            {
                StrategySettingModule.QuoteService.OnInitialized += OnInitialized;
                StrategySettingModule.QuoteService.OnQuoteData += OnQuoteData;
                StrategySettingModule.QuoteService.OnGreeksData += OnGreeksData;
                StrategySettingModule.QuoteService.OnSetTopic += OnSetTopic;

                StrategySettingModule.QuoteService.TopicSub("App_MarginIsInteger");
                StrategySettingModule.QuoteService.TopicSub("App_ShortDollarGreeks");
            }

            lock (StrategySettingModule.SymbolInfoService)
            {
                StrategySettingModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }

            lock (StrategySettingModule.OrderService)
            {
                StrategySettingModule.OrderService.OnAccountUpdate += OnAccountUpdate;
            }


        }

        /// <summary>
        /// Detaches the same handlers attached in SetServiceEvents, under the same locks. No topic
        /// unsubscribe is made here.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (StrategySettingModule.QuoteService)
            {
                StrategySettingModule.QuoteService.OnInitialized -= OnInitialized;
                StrategySettingModule.QuoteService.OnQuoteData -= OnQuoteData;
                StrategySettingModule.QuoteService.OnGreeksData -= OnGreeksData;
                StrategySettingModule.QuoteService.OnSetTopic -= OnSetTopic;
            }

            lock (StrategySettingModule.SymbolInfoService)
            {
                StrategySettingModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            }

            lock (StrategySettingModule.OrderService)
            {
                StrategySettingModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
            }
        }


        private void OnInitialized()
        {


        }

        /// <summary>
        /// The code uses quote.Symbol, not the symbol parameter. The depth cache for a symbol is
        /// rebuilt only if some strategy Guid lists it. An underlying quote passes through only to
        /// update its price.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            bool isUpdate = false;
            // The keys are snapshotted so that Guids added or removed by SubSymbols or
            // UnSubSymbols do not disturb the loop. A Guid removed after the snapshot makes the
            // indexer throw, and the catch logs it and goes on to the next key.
            var tempList = dict_guid_sub_symbol.Keys.ToList();
            foreach (var key in tempList)
            {
                try
                {
                    if (dict_guid_sub_symbol[key].Contains(quote.Symbol))
                    {
                        isUpdate = true;
                        // Existing lists are cleared and refilled in place rather than replaced,
                        // so every level from the previous quote is discarded before the new one
                        // is added.
                        if (!dict_symbol_bid.ContainsKey(quote.Symbol))
                        {
                            dict_symbol_bid[quote.Symbol] = new List<long>();
                        }
                        else
                        {
                            dict_symbol_bid[quote.Symbol].Clear();
                        }
                        if (!dict_symbol_ask.ContainsKey(quote.Symbol))
                        {
                            dict_symbol_ask[quote.Symbol] = new List<long>();
                        }
                        else
                        {
                            dict_symbol_ask[quote.Symbol].Clear();
                        }
                        if (!dict_symbol_bidVolume.ContainsKey(quote.Symbol))
                        {
                            dict_symbol_bidVolume[quote.Symbol] = new List<int>();
                        }
                        else
                        {
                            dict_symbol_bidVolume[quote.Symbol].Clear();
                        }
                        if (!dict_symbol_askVolume.ContainsKey(quote.Symbol))
                        {
                            dict_symbol_askVolume[quote.Symbol] = new List<int>();
                        }
                        else
                        {
                            dict_symbol_askVolume[quote.Symbol].Clear();
                        }

                        // long.MinValue marks an absent level, which is skipped. Levels are
                        // appended in the order Bid, Bid1 to Bid9. For example, Bid present, Bid1
                        // absent and Bid2 present give prices [Bid, Bid2] with volumes [BidVolume,
                        // BidVolume2], so the indexes stay paired.
                        if (quote.Bid != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume);
                        }
                        if (quote.Bid1 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid1);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume1);
                        }
                        if (quote.Bid2 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid2);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume2);
                        }
                        if (quote.Bid3 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid3);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume3);
                        }
                        if (quote.Bid4 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid4);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume4);
                        }
                        if (quote.Bid5 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid5);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume5);
                        }
                        if (quote.Bid6 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid6);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume6);
                        }
                        if (quote.Bid7 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid7);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume7);
                        }
                        if (quote.Bid8 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid8);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume8);
                        }
                        if (quote.Bid9 != long.MinValue)
                        {
                            dict_symbol_bid[quote.Symbol].Add(quote.Bid9);
                            dict_symbol_bidVolume[quote.Symbol].Add(quote.BidVolume9);
                        }

                        // The ask side is built the same way: Ask, then Ask1 to Ask9, skipping
                        // long.MinValue and keeping each volume at the same index as its price.
                        if (quote.Ask != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume);
                        }
                        if (quote.Ask1 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask1);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume1);
                        }
                        if (quote.Ask2 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask2);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume2);
                        }
                        if (quote.Ask3 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask3);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume3);
                        }
                        if (quote.Ask4 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask4);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume4);
                        }
                        if (quote.Ask5 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask5);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume5);
                        }
                        if (quote.Ask6 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask6);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume6);
                        }
                        if (quote.Ask7 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask7);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume7);
                        }
                        if (quote.Ask8 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask8);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume8);
                        }
                        if (quote.Ask9 != long.MinValue)
                        {
                            dict_symbol_ask[quote.Symbol].Add(quote.Ask9);
                            dict_symbol_askVolume[quote.Symbol].Add(quote.AskVolume9);
                        }

                        // The break stops at the first Guid that holds the symbol, so a symbol
                        // shared by several strategies is stored and scheduled only once per
                        // quote.
                        StartQuoteTimer();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }


            }

            // Underlying symbols are not in the Guid lists but in dict_underlying_sub_count, so
            // this second check lets their quotes through.
            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                isUpdate = true;
            }

            if (!isUpdate)
            {
                return;
            }

            // Only a positive TradingPrice is stored, so a zero or negative tick leaves the
            // previous price in place. The greeks pass is scheduled because delta and gamma scale
            // by this price.
            if (dict_underlying_sub_count.ContainsKey(quote.Symbol) && quote.TradingPrice > 0)
            {
                dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                StartGreeksTimer();
            }

        }

        /// <summary>
        /// The first loop stores the theory string and schedules UpdateQuote, which is where theory
        /// is summed. The greek values themselves go to the greeks pass. Greeks for a symbol that
        /// no Guid lists are dropped.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            bool isUpdate = false;
            var tempList = dict_guid_sub_symbol.Keys.ToList();
            foreach (var key in tempList)
            {
                if (dict_guid_sub_symbol[key].Contains(greeks.Symbol))
                {
                    isUpdate = true;
                    dict_symbol_theory[greeks.Symbol] = greeks.TheoryString;

                    StartQuoteTimer();
                    break;
                }
            }

            foreach (var key in tempList)
            {
                if (dict_guid_sub_symbol[key].Contains(greeks.Symbol))
                {
                    isUpdate = true;
                    break;
                }
            }



            if (!isUpdate)
            {
                return;
            }

            // long.MinValue is stored as 0, so a missing greek adds nothing to the strategy sums
            // instead of feeding the sentinel into the arithmetic.
            dict_symbol_delta[greeks.Symbol] = greeks.Delta == long.MinValue ? 0 : greeks.Delta;
            dict_symbol_gamma[greeks.Symbol] = greeks.Gamma == long.MinValue ? 0 : greeks.Gamma;
            dict_symbol_theta[greeks.Symbol] = greeks.Theta == long.MinValue ? 0 : greeks.Theta;
            dict_symbol_vega[greeks.Symbol] = greeks.Vega == long.MinValue ? 0 : greeks.Vega;

            StartGreeksTimer();
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {

        }

        /// <summary>
        /// With an item, subscribes only that item's legs. With null, subscribes the legs of every
        /// item in strategyItems. A symbol already listed under a Guid is skipped, so repeated
        /// calls add no duplicate subscriptions for the same strategy.
        /// </summary>
        public void SubSymbols(StrategyItem item = null)
        {
            try
            {

                if (item != null)
                {
                    lock (lockObj)
                    {

                        if (!dict_guid_sub_symbol.ContainsKey(item.Guid))
                        {
                            dict_guid_sub_symbol[item.Guid] = new List<string>();
                        }
                        // The leg keys are snapshotted before iterating. Each new symbol is
                        // recorded under the Guid before its quote and greeks subscriptions are
                        // made with the view's hash code as the key.
                        var tempList = item.dict_SymbolQty.Keys.ToList();
                        foreach (var symbol in tempList)
                        {

                            if (!dict_guid_sub_symbol[item.Guid].Contains(symbol))
                            {
                                dict_guid_sub_symbol[item.Guid].Add(symbol);


                                QuoteAPI.SubSymbolEx(symbol, view.GetHashCode().ToString());
                                QuoteAPI.SubGreeksEx(symbol, view.GetHashCode().ToString());

                                // Each TC.O leg adds one to its underlying's count. For example,
                                // two legs mapping to underlying U: the first finds 0, subscribes
                                // U and raises the count to 1; the second only raises it to 2.
                                if (symbol.StartsWith("TC.O"))
                                {
                                    //TC.O.089.SPX.A.00.40.231026.5500.TC.E.USD.TCX
                                    //變成TC.IO.G.Underlying.SPX.A.2023/10/31.TWSE
                                    var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying.G", symbol);
                                    if (!dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                                    {
                                        dict_underlying_sub_count[underlyingSymbol] = 0;
                                    }
                                    if (dict_underlying_sub_count[underlyingSymbol] == 0)
                                    {
                                        QuoteAPI.SubSymbolEx(underlyingSymbol, view.GetHashCode().ToString());
                                    }
                                    dict_underlying_sub_count[underlyingSymbol]++;
                                }



                            }
                        }
                        
                    }
   
                }
                else
                {
                    // strategyItems is enumerated directly here, not through a snapshot, so
                    // changing the collection during this loop throws, and the outer catch logs
                    // the exception.
                    lock (lockObj)
                    {
                        foreach (var _item in strategyItems)
                        {
                            if (!dict_guid_sub_symbol.ContainsKey(_item.Guid))
                            {
                                dict_guid_sub_symbol[_item.Guid] = new List<string>();
                            }

                            var tempList2 = _item.dict_SymbolQty.Keys.ToList();
                            foreach (var symbol in tempList2)
                            {
                                if (!dict_guid_sub_symbol[_item.Guid].Contains(symbol))
                                {
                                    dict_guid_sub_symbol[_item.Guid].Add(symbol);

                                    QuoteAPI.SubSymbolEx(symbol, view.GetHashCode().ToString());
                                    QuoteAPI.SubGreeksEx(symbol, view.GetHashCode().ToString());

                                    if (symbol.StartsWith("TC.O"))
                                    {
                                        //TC.O.089.SPX.A.00.40.231026.5500.TC.E.USD.TCX
                                        //變成TC.IO.G.Underlying.SPX.A.2023/10/31.TWSE
                                        var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying.G", symbol);
                                        if (!dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                                        {
                                            dict_underlying_sub_count[underlyingSymbol] = 0;
                                        }
                                        if (dict_underlying_sub_count[underlyingSymbol] == 0)
                                        {
                                            QuoteAPI.SubSymbolEx(underlyingSymbol, view.GetHashCode().ToString());
                                        }
                                        dict_underlying_sub_count[underlyingSymbol]++;
                                    }




                                }
                            }


                        }
                    }

                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Clears the depth caches for every symbol, not just this item's. Until a fresh quote
        /// rebuilds them, UpdateQuote finds no book and marks the other strategies' bid and ask as
        /// long.MinValue. The greeks and theory caches are left untouched.
        /// </summary>
        public void UnSubSymbols(StrategyItem item = null)
        {
            try
            {
                dict_symbol_bid.Clear();
                dict_symbol_ask.Clear();
                dict_symbol_bidVolume.Clear();
                dict_symbol_askVolume.Clear();

                if (item != null)
                {
                    lock (lockObj)
                    {


                        // An item whose Guid was never subscribed has nothing to release, so the
                        // call does nothing for it.
                        if (dict_guid_sub_symbol.ContainsKey(item.Guid))
                        {


                            // Each recorded symbol is unsubscribed from quotes and greeks using
                            // the same view hash code key that SubSymbols used.
                            foreach (var symbol in dict_guid_sub_symbol[item.Guid])
                            {



                                QuoteAPI.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                                QuoteAPI.UnSubGreeksEx(symbol, view.GetHashCode().ToString());

                                if (symbol.StartsWith("TC.O"))
                                {
                                    var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying.G", symbol);
                                    if (dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                                    {
                                        // The count never goes below 0, and the underlying is
                                        // unsubscribed once the count reaches 0. For example, 2
                                        // becomes 1 and the subscription stays; 1 becomes 0 and it
                                        // is released. A count already at 0 stays 0 and the
                                        // unsubscribe call is still made.
                                        if (dict_underlying_sub_count[underlyingSymbol] > 0)
                                        {
                                            dict_underlying_sub_count[underlyingSymbol]--;
                                        }
                                        if (dict_underlying_sub_count[underlyingSymbol] == 0)
                                        {
                                            QuoteAPI.UnSubSymbolEx(underlyingSymbol, view.GetHashCode().ToString());
                                        }
                                    }
                                }



                            }

                            // The Guid entry is removed after its symbols are released, so a later
                            // SubSymbols for the same item starts from an empty list and
                            // subscribes everything again. Underlying entries stay in the
                            // dictionary at 0, so they are resubscribed then.
                            dict_guid_sub_symbol.TryRemove(item.Guid, out var _);

                        }
                    }

                }
                else
                {
                    // Walks a snapshot of strategyItems. Only Guids that belong to items still in
                    // the collection are released; any other Guid stays in dict_guid_sub_symbol.
                    lock (lockObj)
                    {
                        var tempList3 = strategyItems.ToList();
                        foreach (var _item in tempList3)
                        {


                            if (dict_guid_sub_symbol.ContainsKey(_item.Guid))
                            {


                                foreach (var symbol in dict_guid_sub_symbol[_item.Guid])
                                {



                                    QuoteAPI.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                                    QuoteAPI.UnSubGreeksEx(symbol, view.GetHashCode().ToString());

                                    if (symbol.StartsWith("TC.O"))
                                    {
                                        //TC.O.089.SPX.A.00.40.231026.5500.TC.E.USD.TCX
                                        //變成TC.IO.G.Underlying.SPX.A.2023/10/31.TWSE
                                        var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying.G", symbol);
                                        if (dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                                        {
                                            if (dict_underlying_sub_count[underlyingSymbol] > 0)
                                            {
                                                dict_underlying_sub_count[underlyingSymbol]--;
                                            }
                                            if (dict_underlying_sub_count[underlyingSymbol] == 0)
                                            {
                                                QuoteAPI.UnSubSymbolEx(underlyingSymbol, view.GetHashCode().ToString());
                                            }
                                        }
                                    }



                                }

                                dict_guid_sub_symbol.TryRemove(_item.Guid, out var _);

                            }




                        }
                    }
                }


            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Every call marks greeks as dirty, but a timer is created only if none is pending. As a
        /// result, all calls inside the window lead to one UpdateGreeks run, dueTime ms after the
        /// first call. For example, calls at 0, 100 and 300 ms give a single run near 500 ms. A
        /// period of 0 makes the timer fire only once.
        /// </summary>
        public void StartGreeksTimer(int dueTime = 500)
        {
            greeksQueue.Enqueue("1");
            if (greeksTimer == null)
            {
                greeksTimer = new Timer(UpdateGreeks, null, dueTime, 0); // 延遲啟動，只啟動一次
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer is disposed and set to null first, so events
        /// that arrive during this pass start a new timer and trigger another pass.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }


            if (greeksQueue.Count > 0)
            {
                greeksQueue.Clear();
            }
            else
            {
                return;
            }

            var MarginIsInteger = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);

            // For each strategy, a non-TC.O leg adds multiplier times quantity to delta. A TC.O
            // leg adds theta and vega always, and adds delta and gamma only once its underlying
            // has a price.
            var tempList2 = strategyItems.ToList();
            foreach (var item in tempList2)
            {
                decimal delta = 0;
                decimal gamma = 0;
                decimal theta = 0;
                decimal vega = 0;

                var tempList3 = item.dict_SymbolQty.Keys.ToList();
                foreach (var key in tempList3)
                {
                    var tempQty = item.dict_SymbolQty[key];

                    // Field "6" of the instrument info is parsed as the multiplier. A failed
                    // TryParse leaves 0, so the value is reset to 1 and the leg still counts.
                    string strDollarMultiplier = Util.GetSingleInstrumentInfo("6", key);
                    decimal dollarMultiplier = 1;
                    if(!decimal.TryParse(strDollarMultiplier,out  dollarMultiplier))
                    {
                        dollarMultiplier = 1;
                    }


                    try
                    {
                        // Example: multiplier 50 and quantity -2 add -100 to delta.
                        if (!key.StartsWith("TC.O"))
                        {
                            delta += ((decimal)1 * dollarMultiplier) * tempQty;
                        }
                        else
                        {
                            decimal thetaValue;

                            if (dict_symbol_theta.TryGetValue(key, out long theta1))
                            {
                                // Example: theta1 25000000000 divided by 10000000000 is 2.5; with
                                // multiplier 100 that is 250, and quantity 3 adds 750 to theta. A
                                // symbol with no stored theta adds nothing.
                                thetaValue = (decimal)theta1 / (decimal)10000000000 * dollarMultiplier;
                                theta += thetaValue * tempQty;
                            }

                            if (dict_symbol_vega.TryGetValue(key, out long vega1))
                            {
                                decimal vegaValue = (decimal)vega1 / (decimal)10000000000 * dollarMultiplier;
                                vega += vegaValue * tempQty;
                            }

                            var strUnderlyingGroup = Util.GetSingleInstrumentInfo("Underlying.G", key);

                            // Without an underlying price, this leg adds nothing to delta or
                            // gamma, while its theta and vega still count.
                            if (dict_underlying_price.ContainsKey(strUnderlyingGroup))
                            {
                                decimal deltaValue;
                                decimal gammaValue;

                                if (dict_symbol_delta.TryGetValue(key, out long delta1))
                                {
                                    // Example: delta1 5000000000 gives 0.5, times multiplier 100
                                    // divided by 100 gives 0.5. With an underlying price of
                                    // 40000000000000, which is 4000 after division, quantity 2
                                    // adds 0.5 × 2 × 4000 = 4000 to delta.
                                    deltaValue = (decimal)delta1 / (decimal)10000000000 * dollarMultiplier / (decimal)100;
                                    delta += deltaValue * tempQty * ((decimal)dict_underlying_price[strUnderlyingGroup] / (decimal)10000000000);
                                }
                                if (dict_symbol_gamma.TryGetValue(key, out long gamm1))
                                {
                                    gammaValue = (decimal)gamm1 / (decimal)10000000000 * dollarMultiplier;
                                    // Example: gamm1 10000000 gives 0.001, times multiplier 100
                                    // gives 0.1. With the underlying at 4000 and quantity 2, it
                                    // adds 0.1 × 2 × 4000 × 4000 × 0.01 = 32000 to gamma.
                                    gamma += gammaValue * tempQty * ((decimal)dict_underlying_price[strUnderlyingGroup] / (decimal)10000000000) * ((decimal)dict_underlying_price[strUnderlyingGroup] / (decimal)10000000000) * (decimal)0.01;
                                }
                            }

                        }
                    }
                    catch
                    {

                    }

                    


                }

                // The totals replace the previous values rather than adding to them. The
                // notifications name the string properties, which the view presumably binds to.
                item.Delta = delta;
                item.Gamma = gamma;
                item.Theta = theta;
                item.Vega = vega;
                item.DoNotify("DeltaString");
                item.DoNotify("GammaString");
                item.DoNotify("ThetaString");
                item.DoNotify("VegaString");

            }
        }

        /// <summary>
        /// Same coalescing as StartGreeksTimer, but with a fixed 2000 ms delay measured from the
        /// first call since the last pass.
        /// </summary>
        public void StartQuoteTimer()
        {
            quoteQueue.Enqueue("1");
            if (quoteTimer == null)
            {
                quoteTimer = new Timer(UpdateQuote, null, 2000, 0);
            }
        }
        /// <summary>
        /// For each strategy, finds a price on each side of every leg's book that covers the leg's
        /// size, and combines them into strategy bid and ask. Theory is then summed separately from
        /// the cached theory strings.
        /// </summary>
        private void UpdateQuote(object state)
        {
            if (quoteTimer != null)
            {
                quoteTimer.Dispose();
                quoteTimer = null;
            }


            if (quoteQueue.Count > 0)
            {
                quoteQueue.Clear();
            }
            else
            {
                return;
            }

            var MarginIsInteger = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);

            foreach (var item in strategyItems.ToList())
            {
                decimal strategyBid = 0;
                decimal strategyAsk = 0;
                decimal strategyTheory = 0;

                List<MyStruct> list_data = new List<MyStruct>();

                // Each leg gives a MyStruct holding its signed quantity and the price level at
                // which the cumulative depth reaches the absolute quantity.
                var tempList3 = item.dict_SymbolQty.Keys.ToList();
                foreach (var key in tempList3)
                {
                    var legQty = item.dict_SymbolQty[key];

                    try
                    {
                    // A leg with no book ends the leg loop. list_data is then shorter than the leg
                    // count, so the strategy is marked unavailable below.
                    if (!dict_symbol_bid.ContainsKey(key))
                    {
                        break;
                    }

                    MyStruct temp = new MyStruct
                    {
                        Qty = legQty,
                        Bid = 0,
                        Ask = 0,
                    };

                    // A positive quantity takes its Bid from the bid side and its Ask from the ask
                    // side. Example: bids [100 vol 3, 99 vol 5] with quantity 4: 4−3=1 is still
                    // above 0; 1−5=−4 stops at 99, so Bid is 99. If the whole depth is smaller
                    // than the quantity, the side stays 0.
                    if (legQty > 0)
                    {
                        int tempQty = Math.Abs(legQty);

                        for (int i = 0; i < dict_symbol_bid[key].Count; i++)
                        {
                            long value = dict_symbol_bid[key][i];
                            int volume = dict_symbol_bidVolume[key][i];
                            // A non-positive price ends the walk, so that side stays 0.
                            if (value <= 0)
                            {
                                break;
                            }
                            tempQty -= volume;
                            if (tempQty <= 0)
                            {
                                temp.Bid = value;
                                break;

                            }
                        }


                        tempQty = Math.Abs(legQty);
                        for (int i = 0; i < dict_symbol_ask[key].Count; i++)
                        {
                            long value = dict_symbol_ask[key][i];
                            int volume = dict_symbol_askVolume[key][i];
                            if (value <= 0)
                            {
                                break;
                            }
                            tempQty -= volume;
                            if (tempQty <= 0)
                            {
                                temp.Ask = value;
                                break;

                            }
                        }
                    }
                    else
                    {

                        // A zero or negative quantity swaps the sides: walking the bid side fills
                        // Ask, and walking the ask side fills Bid. A zero quantity takes the first
                        // positive level on each side, because 0 minus any volume is at most 0.
                        int tempQty = Math.Abs(legQty);

                        for (int i = 0; i < dict_symbol_bid[key].Count; i++)
                        {
                            long value = dict_symbol_bid[key][i];
                            int volume = dict_symbol_bidVolume[key][i];
                            if (value <= 0)
                            {
                                break;
                            }
                            tempQty -= volume;
                            if (tempQty <= 0)
                            {
                                temp.Ask = value;
                                break;

                            }
                        }


                        tempQty = Math.Abs(legQty);
                        for (int i = 0; i < dict_symbol_ask[key].Count; i++)
                        {
                            long value = dict_symbol_ask[key][i];
                            int volume = dict_symbol_askVolume[key][i];
                            if (value <= 0)
                            {
                                break;
                            }
                            tempQty -= volume;
                            if (tempQty <= 0)
                            {
                                temp.Bid = value;
                                break;

                            }
                        }


                    }




                    // A leg with no level found on either side is left out of list_data, which
                    // makes the count check below fail.
                    if (temp.Bid > 0 || temp.Ask > 0)
                    {
                        list_data.Add(temp);

                    }
                    }
                    catch (Exception ex)
                    {
                        // A book that changes while it is being read leaves this leg out, so the
                        // strategy is marked unavailable below until the next pass.
                        commonLogs.Error(this, ex);
                        break;
                    }



                }

                // Every leg must have an entry; otherwise Bid, Ask and Theory get the
                // long.MinValue sentinel.
                if (list_data.Count != item.dict_SymbolQty.Keys.Count)
                {
                    item.Bid = long.MinValue;
                    item.Ask = long.MinValue;
                    item.Theory = long.MinValue;

                }
                else
                {
                    // Each side sums price divided by 10000000000 times the signed quantity.
                    // Example: a long leg of 1 with Bid 5.0 and a short leg of 1 whose Bid, taken
                    // from its ask side, is 3.0 give a strategy bid of 5 − 3 = 2. A single leg at
                    // 0 on a side sets that side to long.MinValue.
                    bool isAllbidHasValue = true;
                    bool isAllaskHasValue = true;

                    foreach (var _item in list_data)
                    {
                        if (_item.Bid > 0)
                        {
                            strategyBid += ((decimal)_item.Bid / (decimal)10000000000) * _item.Qty;
                        }
                        else
                        {
                            isAllbidHasValue = false;
                        }

                        if (_item.Ask > 0)
                        {
                            strategyAsk += ((decimal)_item.Ask / (decimal)10000000000) * _item.Qty;
                        }
                        else
                        {
                            isAllaskHasValue = false;
                        }


                    }

                    if (isAllbidHasValue)
                    {
                        item.Bid = strategyBid;
                    }
                    else
                    {
                        item.Bid = long.MinValue;
                    }
                    if (isAllaskHasValue)
                    {
                        item.Ask = strategyAsk;
                    }
                    else
                    {
                        item.Ask = long.MinValue;
                    }


                }

                // Computed whether or not the book was available. Legs with a missing or
                // unparseable theory are skipped, but one parsed leg is enough to set the flag, so
                // the sum can cover only some legs. The string is used as parsed, with no division
                // by 10000000000. Example: theories 2.5 at quantity 1 and 1.0 at quantity −2 give
                // 0.5.
                bool isTheoryHasValue = false;
                var tempList4 = item.dict_SymbolQty.Keys.ToList();
                foreach (var key in tempList4)
                {
                    var legQty = item.dict_SymbolQty[key];

                    try
                    {
                        if (dict_symbol_theory.TryGetValue(key, out var theory))
                        {

                            if (decimal.TryParse(theory, out var decTheory1))
                            {
                                isTheoryHasValue = true;
                                strategyTheory += decTheory1 * legQty;
                            }

                        }
                    }
                    catch
                    {

                    }



                }
                if (isTheoryHasValue)
                {
                    item.Theory = strategyTheory;
                }
                else
                {
                    item.Theory = long.MinValue;
                }




            }
        }


        /// <summary>
        /// Empties the shared account list, then refills it from GetTradingAccount, skipping any
        /// account whose BrokerId and AccountId pair is already present. If the call throws, the
        /// list stays empty and the error is logged.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                Common.list_tradingAccount.Clear();

                var results = TradeAPI.GetTradingAccount();

                var tempList = results.ToList();
                foreach (var item in tempList)
                {
                    bool isExist = false;
                    var tempList2 = Common.list_tradingAccount.ToList();
                    foreach (var existing in tempList2)
                    {
                        if (existing.BrokerId == item.BrokerId && existing.AccountId == item.AccountId)
                        {
                            isExist = true;
                            break;
                        }
                    }

                    if (!isExist)
                    {
                        Common.list_tradingAccount.Add(item);
                    }



                }


            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Both topics schedule both recomputes, so the display refreshes after about 500 ms for
        /// greeks and 2000 ms for quotes even when no new market data arrives. The parameters are
        /// not read.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if(strTopic == "App_MarginIsInteger")
            {
                StartQuoteTimer();
                StartGreeksTimer();
            }
            if (strTopic == "App_ShortDollarGreeks")
            {
                StartQuoteTimer();
                StartGreeksTimer();
            }
        }

        // 定義結構體來存儲每檔的報價
        struct MyStruct
        {
            /// <summary>
            /// Holds one leg's result: the signed leg quantity, and raw Bid and Ask prices, where 0
            /// means no level covered the quantity on that side.
            /// </summary>
            public int Qty;
            public long Bid;
            public long Ask;
        }
    }


}
