/*
 * Backs a multi-leg strategy order window. Each leg is a SymbolItem kept in symbolItems and also
 * grouped by symbol in dict_SymbolItem. SubSymbol subscribes quotes and Greeks for a leg, and
 * OnQuoteData copies each quote into every leg with that symbol. Quote, Greeks and topic events
 * call StartGreeksTimer, which debounces them into a single UpdateGreeks pass that sums position
 * Greeks into the bound Delta, Gamma, Theta and Vega strings. SendOrder, CancelOrder and
 * ChaseOrder pass the legs to the order service, and the two strategy report handlers write fills
 * and states back onto the legs before recomputing EnableSendButton. The view field must be
 * assigned before SetServiceEvents or SubSymbol runs, because subscriptions are keyed by the
 * view's hash code and collection changes go through its Dispatcher.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategyOrder.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using System.Collections.ObjectModel;

namespace StrategyOrder.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so the properties set through SetProperty raise change
    /// notifications for the bound view. These are the Greek strings, EnableSendButton, SelectAll
    /// and ChaseTick.
    /// </summary>
    public class StrategyOrderViewModel : BindableBase
    {
        /// <summary>
        /// Assigned from outside. Its GetHashCode string is the subscriber key for every quote and
        /// Greeks subscription, and its Dispatcher is used to change symbolItems on the UI thread.
        /// </summary>
        public StrategyOrderView view = null;

        /// <summary>
        /// The two static services are taken from StrategyOrderModule when this type is
        /// initialised. TradeAPI is read per instance. QuoteAPI and TradeAPI also serve as the lock
        /// objects when handlers are attached and detached.
        /// </summary>
        private static readonly ICommonLogs commonLogs = StrategyOrderModule.CommonLogs;
        private static readonly IQuoteService QuoteAPI = StrategyOrderModule.QuoteService;
        public readonly IOrderService TradeAPI = StrategyOrderModule.OrderService;

        /// <summary>
        /// Bound leg list. Loops that may change it, or that run off the UI thread, iterate over a
        /// ToList snapshot.
        /// </summary>
        public ObservableCollection<SymbolItem> symbolItems = new ObservableCollection<SymbolItem>();
        /// <summary>
        /// Filter for incoming quote and Greeks events, and the list UnSubSymbols walks. Each
        /// SubSymbol call appends, so one symbol can appear more than once.
        /// </summary>
        public List<string> list_sub_symbol = new List<string>();
        /// <summary>
        /// Reference count per option underlying. The underlying is subscribed when its count goes
        /// from 0 to 1 and unsubscribed when it falls back to 0. Two option legs on the same
        /// underlying give a count of 2 but only one subscription.
        /// </summary>
        private Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();
        /// <summary>
        /// Last trading price per underlying as a raw long. UpdateGreeks divides it by 10^10, so a
        /// raw 180000000000000 is used as 18000.
        /// </summary>
        private Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();
        /// <summary>
        /// Lets one quote update every leg that shares a symbol. OnAccountUpdate indexes it
        /// directly, so it expects an entry for each leg symbol it replaces.
        /// </summary>
        public Dictionary<string, List<SymbolItem>> dict_SymbolItem = new Dictionary<string, List<SymbolItem>>();
        /// <summary>
        /// Latest Greeks per symbol, stored as raw longs that UpdateGreeks scales by 10^10.
        /// </summary>
        private Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();
        
        /// <summary>
        /// One timestamp shared by every order in a SendOrder batch. It is stamped on each leg and
        /// written to the history file.
        /// </summary>
        private DateTime SendOrderTime;

        #region Greeks
        private string _Delta;
        public string Delta { get => _Delta; set => SetProperty(ref _Delta, value); }

        private string _Gamma;
        public string Gamma { get => _Gamma; set => SetProperty(ref _Gamma, value); }

        private string _Theta;
        public string Theta { get => _Theta; set => SetProperty(ref _Theta, value); }

        private string _Vega;
        public string Vega { get => _Vega; set => SetProperty(ref _Vega, value); }

        /// <summary>
        /// The timer and queue together form a debounce. Every request enqueues a marker, and only
        /// the first one starts a one-shot timer. UpdateGreeks then clears the queue and
        /// recalculates once.
        /// </summary>
        private Timer greeksTimer;
        private Queue<string> greeksQueue = new Queue<string>();
        #endregion

        private bool _EnableSendButton;
        public bool EnableSendButton { get => _EnableSendButton; set => SetProperty(ref _EnableSendButton, value); }

        #region 二次開發需求
        /// <summary>
        /// Nullable so the select-all box can show an indeterminate state. It is reset to false
        /// whenever a report changes a leg's ExecType.
        /// </summary>
        private bool? _SelectAll = false;
        public bool? SelectAll { get => _SelectAll; set => SetProperty(ref _SelectAll, value); }

        /// <summary>
        /// Number of ticks passed to ChaseStrategyOrder for every chased leg.
        /// </summary>
        private int _ChaseTick = 1;
        public int ChaseTick { get => _ChaseTick; set => SetProperty(ref _ChaseTick, value); }
        #endregion

        /// <summary>
        /// Set when SendOrder has to obtain a new OrderGuid, so the history entry's Name and
        /// SendTime are written once, after that batch is sent.
        /// </summary>
        private bool need_LoadHistoryList = false; //是否需要重新載入History List

        public StrategyOrderViewModel()
        {

        }

        /// <summary>
        /// Attaches the quote, symbol-info and order handlers, subscribes the two application
        /// topics, and runs OnAccountUpdate once immediately. That way legs get accounts without
        /// waiting for an account event. It must be paired with UnSetServiceEvents, or the services
        /// keep referencing this instance.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (QuoteAPI)
            {
                StrategyOrderModule.QuoteService.OnInitialized += new Action(OnInitialized);
                StrategyOrderModule.QuoteService.OnQuoteData += new Action<string, QuoteData>(OnQuoteData);
                StrategyOrderModule.QuoteService.OnGreeksData += new Action<string, GreeksData>(OnGreeksData);
                StrategyOrderModule.QuoteService.OnSetTopic += new Action<string, int, string, object>(OnSetTopic);
                StrategyOrderModule.QuoteService.TopicSub("App_MarginIsInteger");
                StrategyOrderModule.QuoteService.TopicSub("App_ShortDollarGreeks");
                OnAccountUpdate();
            }

            lock (StrategyOrderModule.SymbolInfoService)
            {
                StrategyOrderModule.SymbolInfoService.SymbolInfoUpdate += new Action(SymbolInfoService_SymbolInfoUpdate);
            }

            lock (TradeAPI)
            {
                StrategyOrderModule.OrderService.OnAccountUpdate += new Action(OnAccountUpdate);
                StrategyOrderModule.OrderService.OnStrategyReport += new Action<StrategyReport, string, bool>(OnStrategyReport);
                StrategyOrderModule.OrderService.OnQueryStrategyReport += new Action<StrategyReport, string, string, string, bool>(OnQueryStrategyReport);
            }
        }

        /// <summary>
        /// Detaching with newly created delegates still works because .NET delegates compare equal
        /// when their target and method match. The topic subscriptions made in SetServiceEvents are
        /// not touched here.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (QuoteAPI)
            {
                StrategyOrderModule.QuoteService.OnInitialized -= new Action(OnInitialized);
                StrategyOrderModule.QuoteService.OnQuoteData -= new Action<string, QuoteData>(OnQuoteData);
                StrategyOrderModule.QuoteService.OnGreeksData -= new Action<string, GreeksData>(OnGreeksData);
                StrategyOrderModule.QuoteService.OnSetTopic -= new Action<string, int, string, object>(OnSetTopic);
            }

            lock (StrategyOrderModule.SymbolInfoService)
            {
                StrategyOrderModule.SymbolInfoService.SymbolInfoUpdate -= new Action(SymbolInfoService_SymbolInfoUpdate);
            }

            lock (TradeAPI)
            {
                StrategyOrderModule.OrderService.OnAccountUpdate -= new Action(OnAccountUpdate);
                StrategyOrderModule.OrderService.OnStrategyReport -= new Action<StrategyReport, string, bool>(OnStrategyReport);
                StrategyOrderModule.OrderService.OnQueryStrategyReport -= new Action<StrategyReport, string, string, string, bool>(OnQueryStrategyReport);
            }
        }

        private void OnInitialized()
        {
        }

        /// <summary>
        /// Rebuilds the shared account list, then gives each leg an account. A leg whose account
        /// belongs to an OtherCommodity group is replaced by a copy bound to a matching
        /// sub-account. Any other leg just refreshes its account. An exception, such as a missing
        /// dict_SymbolItem key, stops the rest of the pass and is logged.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                Common.list_tradingAccount.Clear();
                // The inner search drops duplicates by BrokerId plus AccountId, keeping the first
                // occurrence the order service returns.
                foreach (TradingAccount tradingAccount in TradeAPI.GetTradingAccount().ToList())
                {
                    bool isHave_TradingAccount = false;
                    foreach (TradingAccount trading in Common.list_tradingAccount)
                    {
                        if (trading.BrokerId == tradingAccount.BrokerId && trading.AccountId == tradingAccount.AccountId)
                        {
                            isHave_TradingAccount = true;
                            break;
                        }
                    }

                    if (!isHave_TradingAccount)
                    {
                        Common.list_tradingAccount.Add(tradingAccount);
                    }
                }

                // Iterates a snapshot because the loop body removes and adds legs in symbolItems.
                foreach (SymbolItem item in symbolItems.Cast<SymbolItem>().ToList())
                {
                    if (item.Account == null)
                    {
                        item.Account = Common.GetAccount(item.Symbol, item.IsSpread);
                    }
                    if (item.Account != null && item.Account.AccountGroupType == AccountGroupType.OtherCommodity)
                    {
                        foreach (SubAccount sub in item.Account.SubAccounts)
                        {
                            bool isAdd = false;
                            // A sub-account matches when its AccountType contains the letter that
                            // follows "TC." in the symbol. For example, type "F/S" matches a
                            // "TC.S" leg through "S". The else-if chain lets each sub-account
                            // match at most once per leg.
                            if (sub.AccountType.Contains("S") && item.Symbol.StartsWith("TC.S"))
                            {
                                //sub acc 為 "S/S/O或F/S" 且商品代碼為TC.S
                                isAdd = true;
                            }
                            else if (sub.AccountType.Contains("F") && item.Symbol.StartsWith("TC.F"))
                            {
                                //sub acc 為 "S/S/O或F/S" 且商品代碼為TC.F
                                isAdd = true;
                            }
                            else if (sub.AccountType.Contains("O") && item.Symbol.StartsWith("TC.O"))
                            {
                                //sub acc 為 "S/S/O或F/S" 且商品代碼為TC.O
                                isAdd = true;
                            }

                            if (isAdd)
                            {
                                // The replacement leg keeps the original Guid, quantity, price
                                // type, slicing, spread flag and position effect. Its account is
                                // given as "BrokerId-AccountId" of the matched sub-account.
                                SymbolItem symbolItem = new SymbolItem(
                                    view,
                                    item.Guid,
                                    item.Symbol,
                                    item.Qty,
                                    item.PriceType,
                                    item.EnableSliced,
                                    item.IsSpread,
                                    sub.BrokerId + "-" + sub.AccountId,
                                    item.PositionEffectIndex
                                    );
                                symbolItem.UpdateAccount();

                                // The old leg's quote and Greeks subscriptions are dropped here.
                                // SubSymbol then resubscribes the same symbol on the UI thread,
                                // which also appends it to list_sub_symbol again.
                                QuoteAPI.UnSubSymbolEx(item.Symbol, view.GetHashCode().ToString());
                                QuoteAPI.UnSubGreeksEx(item.Symbol, view.GetHashCode().ToString(), "");

                                dict_SymbolItem[item.Symbol].Remove(item);
                                dict_SymbolItem[item.Symbol].Add(symbolItem);
                                // Changes the bound collection on the view's dispatcher and blocks
                                // with Wait until that is done, so the next sub-account or leg
                                // sees the updated list.
                                view.Dispatcher.BeginInvoke((Delegate)new ThreadStart(delegate ()
                                {
                                    symbolItems.Remove(item);
                                    symbolItems.Add(symbolItem);
                                    SubSymbol(item.Symbol);
                                })).Wait();
                            }
                        }
                    }
                    else
                    {
                        item.UpdateAccount();
                    }
                }
                // Run after every leg has its final account, so the view's group-account
                // quantities reflect the replacements.
                view.GetGroupAccountOrderQty();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Copies the quote into every leg of a subscribed symbol and sets the leg's display price
        /// from its PriceType. A quote for a tracked underlying also stores the underlying price
        /// for the Greeks calculation.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (list_sub_symbol.Contains(symbol))
            {
                if (dict_SymbolItem.TryGetValue(symbol, out List<SymbolItem> list_symbolItem))
                {
                    foreach (SymbolItem item in list_symbolItem)
                    {
                        item.TradingPrice = quote.TradingPriceString;
                        item.Bid = quote.BidString;
                        item.Ask = quote.AskString;
                        item.BidVolume = quote.BidVolume;
                        item.AskVolume = quote.AskVolume;

                        switch (item.PriceType)
                        {
                            // PriceType 0 prices a buy at the ask and a sell at the bid, matching
                            // the "ASK+0T" and "BID+0T" that SendOrder sends. Type 1 is the
                            // reverse. A Side other than 1 or 2 leaves Price unchanged.
                            case 0:
                                if (item.Side == 1) //buy
                                {
                                    item.Price = quote.AskString;
                                }
                                else if (item.Side == 2) //sell
                                {
                                    item.Price = quote.BidString;
                                }
                                break;

                            case 1:
                                if (item.Side == 1) //buy
                                {
                                    item.Price = quote.BidString;
                                }
                                else if (item.Side == 2) //sell
                                {
                                    item.Price = quote.AskString;
                                }
                                break;

                            // Types 2, 3 and 4 all show the last trade price, and type 5 shows the
                            // mid price. Any other PriceType leaves Price unchanged.
                            case 2:
                                item.Price = quote.TradingPriceString;
                                break;

                            case 3:
                                item.Price = quote.TradingPriceString;
                                break;

                            case 4:
                                item.Price = quote.TradingPriceString;
                                break;

                            case 5:
                                item.Price = quote.MidPriceString;
                                break;
                        }
                    }
                }
            }

            // Runs independently of the leg filter above and tests quote.Symbol rather than the
            // symbol argument. Only symbols with an underlying count entry continue. Entries whose
            // count has dropped to 0 remain in the map, so their quotes still pass.
            bool need_start_timer = false;
            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                need_start_timer = true;
            }

            if (!need_start_timer)
            {
                return;
            }

            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                StartGreeksTimer(); //防連續一直Call
            }
        }

        /// <summary>
        /// Stores Greeks only for symbols in list_sub_symbol, keyed by greeks.Symbol. A
        /// long.MinValue component is stored as 0, so it adds nothing to the totals.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            if (list_sub_symbol.Contains(symbol))
            {
                dict_symbol_delta[greeks.Symbol] = (greeks.Delta == long.MinValue) ? 0 : greeks.Delta;
                dict_symbol_gamma[greeks.Symbol] = (greeks.Gamma == long.MinValue) ? 0 : greeks.Gamma;
                dict_symbol_theta[greeks.Symbol] = (greeks.Theta == long.MinValue) ? 0 : greeks.Theta;
                dict_symbol_vega[greeks.Symbol] = (greeks.Vega == long.MinValue) ? 0 : greeks.Vega;
                StartGreeksTimer(); //防連續一直Call
            }
        }

        /// <summary>
        /// The queue records that a recalculation is wanted, and a timer is created only when none
        /// is pending. With a period of 0 the timer fires once. For example, ten quotes arriving
        /// within 500 ms leave ten markers and one timer, giving a single UpdateGreeks pass.
        /// </summary>
        private void StartGreeksTimer(int dueTime = 500)
        {
            greeksQueue.Enqueue("1");
            if (greeksTimer == null)
            {
                greeksTimer = new Timer(new TimerCallback(UpdateGreeks), null, dueTime, 0);
            }
        }

        /// <summary>
        /// Runs on a timer thread. It sums signed, rate-scaled Greeks over all legs and formats
        /// them into the four bound strings. Exceptions are logged and the previous strings stay.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            try
            {
                //Stop timer
                if (greeksTimer != null)
                {
                    greeksTimer.Dispose();
                    greeksTimer = null;
                }

                //確認 queue
                if (greeksQueue.Count > 0)
                {
                    greeksQueue.Clear();
                }
                else
                {
                    return;
                }

                I4Framework.Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);

                decimal delta = 0;
                decimal gamma = 0;
                decimal theta = 0;
                decimal vega = 0;
                // Iterates a snapshot so legs changed on the UI thread do not disturb the loop.
                // Sell legs get a negative quantity, so buying 3 and selling 3 of the same leg
                // cancel out.
                foreach (SymbolItem item in symbolItems.Cast<SymbolItem>().ToList())
                {
                    string symbol = item.Symbol;
                    int qty = item.Qty;
                    if (item.Side == 2)
                    {
                        qty = qty * -1; //sell qty < 0
                    }
                    // The instrument value read with key "6" is parsed as the multiplier d_FXRATE.
                    // When it does not parse, the multiplier falls back to 1.
                    string v_FXRATE = TCoreAPI.Util.GetSingleInstrumentInfo("6", symbol);
                    decimal d_FXRATE = decimal.One;
                    if (!decimal.TryParse(v_FXRATE, out d_FXRATE))
                    {
                        d_FXRATE = decimal.One; //預設值
                    }
                    // Any symbol not starting with "TC.O" counts as one unit of delta per
                    // contract. For example, selling 2 with a multiplier of 1 adds -2, and it adds
                    // no other Greek.
                    if (!(symbol.StartsWith("TC.O"))) //期貨
                    {
                        delta += (decimal.One * d_FXRATE) * qty;
                        continue;
                    }

                    //Option
                    if (dict_symbol_theta.TryGetValue(symbol, out long v_theta))
                    {
                        theta += (decimal)v_theta * d_FXRATE / (decimal)10000000000 * qty;
                    }

                    if (dict_symbol_vega.TryGetValue(symbol, out long v_vega))
                    {
                        vega += (decimal)v_vega * d_FXRATE / (decimal)10000000000 * qty;
                    }

                    // Delta and gamma scale by the underlying price. An option whose underlying
                    // has no stored price yet contributes only theta and vega.
                    string underlying_symbol = TCoreAPI.Util.GetUnderlying_F(symbol);
                    if (!dict_underlying_price.ContainsKey(underlying_symbol))
                    {
                        continue;
                    }

                    if (dict_symbol_delta.TryGetValue(symbol, out long v_delta))
                    {
                        // Delta is scaled by 10^10, divided by 100, then multiplied by rate,
                        // signed qty and underlying price. For example, a raw delta of 5000000000
                        // (0.5) becomes 0.005, and times qty 2 and price 18000 that is 180.
                        delta += (decimal)v_delta * d_FXRATE / (decimal)10000000000 / 100 * qty * ((decimal)dict_underlying_price[underlying_symbol] / (decimal)10000000000);
                    }

                    if (dict_symbol_gamma.TryGetValue(symbol, out long v_gamma))
                    {
                        // Gamma is multiplied by the underlying price squared and by 0.01. For
                        // example, gamma 0.001, qty 1 and price 100 give 0.001 × 10000 × 0.01 =
                        // 0.1.
                        gamma += (decimal)v_gamma * d_FXRATE / (decimal)10000000000 * qty * ((decimal)dict_underlying_price[underlying_symbol] / (decimal)10000000000) * ((decimal)dict_underlying_price[underlying_symbol] / (decimal)10000000000) * 0.01m;
                    }
                }
                // Setting these from the timer thread raises PropertyChanged for the view binding.
                Delta = TradeAPI.ConvertToDollarGreeksString(delta);
                Gamma = TradeAPI.ConvertToDollarGreeksString(gamma);
                Theta = TradeAPI.ConvertToDollarGreeksString(theta);
                Vega = TradeAPI.ConvertToDollarGreeksString(vega);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
        }

        /// <summary>
        /// Subscribes quotes and Greeks under the view's hash-code key and records the symbol for
        /// event filtering. For "TC.O" options the underlying is subscribed only on the first
        /// reference, then the count is incremented.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            QuoteAPI.SubSymbolEx(symbol, view.GetHashCode().ToString());
            QuoteAPI.SubGreeksEx(symbol, view.GetHashCode().ToString(), "");
            list_sub_symbol.Add(symbol);

            if (symbol.StartsWith("TC.O"))
            {
                string underlying_symbol = TCoreAPI.Util.GetUnderlying_F(symbol);

                if (!dict_underlying_sub_count.ContainsKey(underlying_symbol))
                {
                    dict_underlying_sub_count[underlying_symbol] = 0;
                }

                if (dict_underlying_sub_count[underlying_symbol] == 0)
                {
                    QuoteAPI.SubSymbolEx(underlying_symbol, view.GetHashCode().ToString());
                }
                dict_underlying_sub_count[underlying_symbol]++;
            }
        }

        /// <summary>
        /// Clears the displayed Greeks, stops any pending recalculation, and reverses every
        /// SubSymbol call in list_sub_symbol. A symbol listed twice is unsubscribed and decremented
        /// twice, mirroring its two subscriptions. Stored Greeks and underlying prices are kept.
        /// </summary>
        public void UnSubSymbols()
        {
            Delta = "";
            Gamma = "";
            Theta = "";
            Vega = "";
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }
            foreach (string symbol in list_sub_symbol)
            {
                QuoteAPI.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                QuoteAPI.UnSubGreeksEx(symbol, view.GetHashCode().ToString(), "");

                if (symbol.StartsWith("TC.O"))
                {
                    string underlying_symbol = TCoreAPI.Util.GetUnderlying_F(symbol);
                    if (dict_underlying_sub_count.ContainsKey(underlying_symbol))
                    {
                        // The count never goes below 0, and the underlying is unsubscribed
                        // whenever it reaches 0. An entry already at 0 is unsubscribed again.
                        if (dict_underlying_sub_count[underlying_symbol] > 0)
                        {
                            dict_underlying_sub_count[underlying_symbol]--;
                        }

                        if (dict_underlying_sub_count[underlying_symbol] == 0)
                        {
                            QuoteAPI.UnSubSymbolEx(underlying_symbol, view.GetHashCode().ToString());
                        }
                    }
                }
            }
            this.list_sub_symbol.Clear();
        }

        /// <summary>
        /// Dispatches a toolbar action by its key string, and an unrecognised key does nothing.
        /// Send takes only selected legs that allow a resend or have ExecType -1. Cancel and Chase
        /// take every leg with the matching flag, whether or not it is selected.
        /// </summary>
        public void SendChaseCancleOrder(string key)
        {
            if (key == "Send")
            {
                List<SymbolItem> list_selected = new List<SymbolItem>();
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.Selected)
                    {
                        if (item.EnableResend || item.ExecType == -1)
                        {
                            list_selected.Add(item);
                        }
                    }
                }
                Common.ShowNewOrderPlaceCountMessage(view);
                SendOrder(list_selected);
            }
            else if (key == "Cancel")
            {
                List<SymbolItem> list_selected = new List<SymbolItem>();
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.EnableCancel)
                    {
                        list_selected.Add(item);
                    }
                }
                CancelOrder(list_selected);
            }
            else if (key == "Chase")
            {
                List<SymbolItem> list_selected = new List<SymbolItem>();
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.EnableChase)
                    {
                        list_selected.Add(item);
                    }
                }
                Common.ShowNewOrderPlaceCountMessage(view);
                ChaseOrder(list_selected);
            }
        }

        /// <summary>
        /// Validates every leg, then builds all orders, and only then records and sends them.
        /// Because of that order, any early return leaves the whole batch unsent. Exceptions are
        /// logged.
        /// </summary>
        public void SendOrder(List<SymbolItem> list)
        {
            try
            {
                // Without an OrderGuid the view is asked for one, and the history header for it is
                // written after sending.
                if (string.IsNullOrEmpty(view.OrderGuid))
                {
                    view.GetOrderGuid();
                    need_LoadHistoryList = true;
                }

                foreach (SymbolItem item in list)
                {
                    // Any leg with a quantity of 0 or less stops the batch before any order is
                    // built. The -24 error text is shown in a modal dialog posted to the UI
                    // thread.
                    if (item.Qty <= 0)
                    {
                        int errorCode = -24;
                        string errMsg = Util.GetNewOrderErrorMsg(errorCode);
                        commonLogs.Debug(this, $"[SendOrder] Qty<=0 --> show -24 error");
                        if (errorCode < 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate)new ThreadStart(delegate
                            {
                                DialogWindow dialogWindow = new DialogWindow(false);
                                dialogWindow.txtBlock1.Text = errMsg;
                                dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                                dialogWindow.Owner = Application.Current.MainWindow;
                                if (Application.Current.MainWindow.ActualHeight < 100)
                                {
                                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                dialogWindow.ShowDialog();
                            }));
                        }
                        return;
                    }
                }

                List<OrderData> listOrder = new List<OrderData>();
                List<SymbolItem> listSymbolItem = new List<SymbolItem>();

                foreach (SymbolItem item in list)
                {
                    // A leg without an account ends the whole call. Nothing has been sent yet, so
                    // the other legs are not sent either.
                    if (item.Account == null)
                    {
                        commonLogs.Debug(this, $"[SendOrder] no account");
                        return;
                    }
                    OrderData orderData = new OrderData();
                    orderData.ExtCommands = "FitOrderFreq=1";
                    // Formed as StrategyGuid_OrderGuid_StrategyName. OnStrategyReport accepts
                    // reports whose guid contains the StrategyGuid_OrderGuid prefix.
                    orderData.Strategy = view.StrategyGuid + "_" + view.OrderGuid + "_" + view.StrategyName;
                    orderData.BrokerId = item.Account.BrokerId;
                    orderData.AccountId = item.Account.AccountId;
                    orderData.Symbol = item.Symbol;
                    orderData.OrderQty = item.Qty;
                    orderData.BSType = item.Side == 1 ? BSType.Buy : BSType.Sell;
                    orderData.OpenClose = OpenCloseType.Normal;

                    // The position-effect tag chooses OpenClose, and an unknown tag keeps Normal.
                    // The time-in-force switch below leaves the OrderData default for an unknown
                    // tag.
                    switch (item.ListPositionEffect[item.PositionEffectIndex].Tag.ToString())
                    {
                        case "0":
                            orderData.OpenClose = OpenCloseType.Open;
                            break;
                        case "1":
                            orderData.OpenClose = OpenCloseType.Close;
                            break;
                        case "2":
                            orderData.OpenClose = OpenCloseType.CloseToday;
                            break;
                        case "3":
                            orderData.OpenClose = OpenCloseType.CloseYesterday;
                            break;
                        case "4":
                            orderData.OpenClose = OpenCloseType.Normal;
                            break;
                        case "401":
                            orderData.OpenClose = OpenCloseType.Cover;
                            break;
                        case "5":
                            orderData.OpenClose = OpenCloseType.ChangePosition;
                            break;
                        case "10":
                            orderData.OpenClose = OpenCloseType.ShowOptionOpen;
                            break;
                        case "11":
                            orderData.OpenClose = OpenCloseType.ShowOptionClose;
                            break;
                    }

                    switch (item.ListTimeInForce[item.TimeInForceIndex].Tag.ToString())
                    {
                        case "1":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GFD;
                            break;
                        case "2":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                            break;
                        case "3":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                            break;
                        case "4":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            break;
                        case "5":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            break;
                        case "6":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                            break;
                        case "8":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ATC;
                            break;
                    }

                    // The side selector overrides the BSType derived from item.Side. An unknown
                    // tag keeps the earlier value.
                    switch (item.ListSide[item.SideIndex].Tag.ToString())
                    {
                        case "Buy":
                            orderData.BSType = BSType.Buy;
                            break;
                        case "Sell":
                            orderData.BSType = BSType.Sell;
                            break;
                    }

                    // PriceType 0, 1 and 5 become market-to-limit orders priced off ask, bid or
                    // mid, mirroring OnQuoteData. Type 4 is a plain market order. Types 2 and 3
                    // end the call without sending anything. Other values keep the OrderData
                    // defaults.
                    switch (item.PriceType) //要依據這個內容調整BestBid與BestAsk，類似TRM Order Rule
                    {
                        case 0:
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DMarketToLimit;
                            if (orderData.BSType == BSType.Buy)
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            break;
                        case 1:
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DMarketToLimit;
                            if (orderData.BSType == BSType.Buy)
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            break;
                        case 2:
                            return;
                        case 3:
                            return;
                        case 4:
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Market;
                            break;
                        case 5:
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DMarketToLimit;
                            orderData.DisplayPrice = "MID+0T";
                            break;
                    }

                    // Slicing applies only when the global setting is "1" and the leg enables it.
                    // The setting string is parsed as comma-separated KEY:value pairs.
                    // "TYPE:1,QTY:5" yields DiscloseQty -5, "TYPE:0,QTY:5" yields 5, and an empty
                    // setting leaves -1.
                    if (I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0", false) == "1")
                    {
                        if (item.EnableSliced)
                        {
                            int Qty = -1;
                            string sliced = Util.GetSlicedSetting(item.Account.BrokerGroup, orderData.AccountId, orderData.Symbol);
                            if (!string.IsNullOrEmpty(sliced))
                            {
                                int DivideType = -1;
                                foreach (string str in sliced.Split(','))
                                {
                                    string[] strs = str.Split(':');
                                    switch (strs[0])
                                    {
                                        case "TYPE":
                                            int.TryParse(strs[1], out DivideType); //0:均值 1:倍數
                                            break;
                                        case "QTY":
                                            int.TryParse(strs[1], out Qty);
                                            break;
                                    }
                                }
                                if (DivideType == 1)
                                {
                                    Qty = -Qty;
                                }
                            }
                            orderData.SlicedType = 4; //3:均值 4:倍數
                            orderData.DiscloseQty = Qty;
                        }
                    }

                    // A partly filled leg sends only the rest. For example, Qty 10 with CumQty 4
                    // sends 6.
                    if (item.CumQty > 0)  //20220707 chase order 失敗修改
                    {
                        orderData.OrderQty = item.Qty - item.CumQty;
                    }

                    //20221026
                    if (!TradeAPI.GetNoMktTransByOrderMatrix(orderData))
                    {
                        EnableSendButton = true;//設定send按下後要disable
                    }
                    else
                    {
                        orderData.UserKey1 = "DoNotGetNoMktTransByOrderMatrix";
                        listOrder.Add(orderData);
                        listSymbolItem.Add(item);
                    }
                }

                SendOrderTime = DateTime.Now;
                // For each queued order, its settings are saved to the history file under the
                // StrategyGuid_OrderGuid section, keyed by converted symbol and broker-account.
                // The order is then sent, logged, and the strategy manager is told to reload that
                // order's settings.
                for (int i = 0; i < listOrder.Count; i++)
                {
                    var orderData = listOrder[i];
                    var item = listSymbolItem[i];
                    item.SendOrderTime = SendOrderTime;
                    JObject jsonObj = new JObject();
                    // The history records PriceType 0, 1, 4 and 5 as BestBuySell, BestSellBuy,
                    // Market and MidPrice instead of the order type actually sent.
                    if (item.PriceType == 0)
                    {
                        jsonObj["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.BestBuySell.ToString();
                    }
                    else if (item.PriceType == 1)
                    {
                        jsonObj["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.BestSellBuy.ToString();
                    }
                    else if (item.PriceType == 4)
                    {
                        jsonObj["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.Market.ToString();
                    }
                    else if (item.PriceType == 5)
                    {
                        jsonObj["OrderType"] = Puzzle.Predefine.Enum.Services.Order.OrderType.MidPrice.ToString();
                    }
                    else
                    {
                        jsonObj["OrderType"] = orderData.OrderType.ToString();
                    }
                    jsonObj["OpenClose"] = orderData.OpenClose.ToString();
                    jsonObj["TimeInForce"] = orderData.TimeInForce.ToString();
                    jsonObj["OrderQty"] = orderData.OrderQty;
                    jsonObj["Side"] = orderData.BSType == BSType.Buy ? 1 : 2;
                    jsonObj["SendTime"] = SendOrderTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
                    string symbol2 = Common.ConvertFromHOT(orderData.Symbol);
                    TCoreAPI.Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "OrderSetting_" + symbol2 + "," + orderData.BrokerId + "-" + orderData.AccountId, jsonObj.ToString(Formatting.None), Common.file_history, "utf-8");
                    TradeAPI.SendOrder(orderData);
                    commonLogs.Debug(this, $"[NewOrder] Symbol={orderData.Symbol} BrokerId={orderData.BrokerId} AccountId={orderData.AccountId} OrderQty={orderData.OrderQty} BSType={orderData.BSType.ToString()} OrderType={orderData.OrderType.ToString()} TimeInForce={orderData.TimeInForce.ToString()} OpenClose={orderData.OpenClose.ToString()} DisplayPrice={orderData.DisplayPrice} SlicedType={orderData.SlicedType} DiscloseQty={orderData.DiscloseQty} Strategy={orderData.Strategy}");
                    Tuple<string, string> userData = Tuple.Create<string, string>(orderData.Strategy, orderData.Symbol);
                    Func.SendMessage(this, MessageType.Protocol, userData, System.Windows.Threading.DispatcherPriority.ContextIdle, "StrategyManager.ReloadOrderSetting");
                }

                // Only the first send under a newly created OrderGuid writes the history entry's
                // Name and SendTime. The history-update message below is posted on every call.
                if (need_LoadHistoryList)
                {
                    need_LoadHistoryList = false;
                    TCoreAPI.Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "Name", view.Tag.ToString(), Common.file_history, "utf-8");
                    TCoreAPI.Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "SendTime", SendOrderTime.ToString("yyyy/MM/dd HH:mm:ss.fff"), Common.file_history, "utf-8");
                }
                Func.SendMessage(this, MessageType.Protocol, "", System.Windows.Threading.DispatcherPriority.ContextIdle, "StrategyManager.UpdateHistory");

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        /// <summary>
        /// Cancels each given leg by strategy and order guid, converted symbol and the leg's own
        /// broker and account.
        /// </summary>
        public void CancelOrder(List<SymbolItem> list_symbol)
        {
            foreach (SymbolItem item in list_symbol)
            {
                string symbol2 = Common.ConvertFromHOT(item.Symbol);
                commonLogs.Debug(this, $"[CancelOrder] StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} symbol2={symbol2}");
                TradeAPI.CancelStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2, item.Account.BrokerId, item.Account.AccountId);
            }
        }

        /// <summary>
        /// Chases each given leg, passing ChaseTick and a reference price. A buy leg uses its Ask
        /// and any other side uses its Bid. Text that does not parse gives 0.
        /// </summary>
        public void ChaseOrder(List<SymbolItem> list_symbol)
        {
            foreach (SymbolItem item in list_symbol)
            {
                string symbol2 = Common.ConvertFromHOT(item.Symbol);
                decimal price = 0.0m, bid_ask = 0.0m;
                decimal.TryParse(item.TradingPrice, out price);
                if (item.Side == 1)
                {
                    decimal.TryParse(item.Ask, out bid_ask);
                }
                else
                {
                    decimal.TryParse(item.Bid, out bid_ask);
                }
                commonLogs.Debug(this, $"[ChaseOrder] StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} symbol2={symbol2} ChaseTick={ChaseTick.ToString()} price={bid_ask.ToString()}");
                TradeAPI.ChaseStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2, item.Account.BrokerId, item.Account.AccountId, ChaseTick, bid_ask, -1);
            }
        }

        /// <summary>
        /// Handles pushed reports. Reports are ignored until the view has an OrderGuid, and any
        /// report whose guid lacks this window's StrategyGuid_OrderGuid is dropped. The first leg
        /// that matches on symbol, raw or converted, and on broker and account is updated.
        /// </summary>
        private void OnStrategyReport(StrategyReport report, string guid, bool isLast) //主動回報
        {
            try
            {
                commonLogs.Debug(this, $"[OnStrategyReport] guid={guid} StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} Symbol={report.Symbol} BrokerID={report.BrokerID} Account={report.Account} ExecType={report.ExecType.ToString()}");
                if (string.IsNullOrEmpty(view.OrderGuid))
                {
                    return;
                }

                if (!guid.Contains(view.StrategyGuid + "_" + view.OrderGuid))
                {
                    commonLogs.Debug(this, $"[OnStrategyReport] guid={guid} StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} ---> not contain!!!");
                    return;
                }

                bool isUpdate = false;
                foreach (SymbolItem item in symbolItems)
                {
                    string symbol2 = Common.ConvertFromHOT(item.Symbol);
                    if (item.Symbol == report.Symbol || symbol2 == report.Symbol)
                    {
                        if (item.Account != null && report.BrokerID == item.Account.BrokerId && report.Account == item.Account.AccountId)
                        {
                            isUpdate = true;
                            UpdateReportData(report, item);
                            break;
                        }
                    }
                }

                if (!isUpdate)
                {
                    commonLogs.Debug(this, $"[OnStrategyReport] guid={guid} StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} ---> not update!!!");
                }

                // Runs even when no leg matched, so the send button always reflects the current
                // legs.
                UpdateButtonStatus();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handles query replies meant for this instance, identified by txid equal to this object's
        /// hash code string. Legs are matched by symbol alone, and the first match is updated.
        /// </summary>
        private void OnQueryStrategyReport(StrategyReport report, string txid, string stratregyGuid, string orderGuid, bool isLast) //請求回報
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
            {
                return;
            }

            if (txid == this.GetHashCode().ToString())
            {
                foreach (SymbolItem item in symbolItems)
                {
                    string symbol2 = Common.ConvertFromHOT(item.Symbol);
                    if (item.Symbol == (report.Symbol) || symbol2 == (report.Symbol))
                    {
                        UpdateReportData(report, item);
                        break;
                    }
                }
                UpdateButtonStatus();
            }
        }

        /// <summary>
        /// Copies a report's fills and state onto one leg. AvgPrice is taken only once something
        /// has filled. Side 1 selects index 0 and side 2 index 1, and other values leave SideIndex
        /// unchanged.
        /// </summary>
        private void UpdateReportData(StrategyReport report, SymbolItem item)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
            {
                return;
            }

            item.CumQty = report.StrategyCumQty;
            item.LeavesQty = report.StrategyLeavesQty;
            item.OrderPrice = report.PriceString;
            if (item.CumQty > 0)
            {
                item.AvgPrice = report.AvgPriceString;
            }
            item.SendOrderTime = report.TransactDateTime;
            if (report.Side == 1)
            {
                item.SideIndex = 0;
            }
            else if (report.Side == 2)
            {
                item.SideIndex = 1;
            }
            item.OrderState = report.OrderState;
            // Only an ExecType change recomputes the button, from selected legs that allow a
            // resend, and unchecks SelectAll. The local variable shadows the property, hence this.
            // when assigning.
            if (item.ExecType != report.ExecType)
            {
                item.ExecType = report.ExecType;
                bool EnableSendButton = false;
                foreach (SymbolItem leg in symbolItems)
                {
                    if (leg.Selected)
                    {
                        if (leg.EnableResend)
                        {
                            EnableSendButton = true;
                            break;
                        }
                    }
                }
                this.EnableSendButton = EnableSendButton;
                SelectAll = false;
            }
        }

        /// <summary>
        /// Enables sending when any selected leg has ExecType -1 or 101. Both report handlers call
        /// this after UpdateReportData, so this result replaces the one set there.
        /// </summary>
        public void UpdateButtonStatus()
        {
            bool EnableSendButton = false;
            foreach (SymbolItem leg in symbolItems)
            {
                if (leg.Selected)
                {
                    if (leg.ExecType == -1 || leg.ExecType == 101)
                    {
                        EnableSendButton = true;
                        break;
                    }
                }
            }
            this.EnableSendButton = EnableSendButton;
        }

        /// <summary>
        /// Changes to the two topics subscribed in SetServiceEvents only request a debounced Greeks
        /// recalculation, and other topics are ignored.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_MarginIsInteger" ||
                strTopic == "App_ShortDollarGreeks" 
                )
            {
                StartGreeksTimer();
            }
        }
    }
}
