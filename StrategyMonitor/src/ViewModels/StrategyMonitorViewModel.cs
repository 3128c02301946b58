/*
 * Runs a strategy-order monitor grid. It subscribes quotes and greeks for the listed symbols,
 * caches per-symbol prices and greeks, and sums position-weighted dollar greeks into four bound
 * strings. Quote, greeks and topic events only record data and arm a one-shot 500 ms timer, so a
 * burst of events leads to one UpdateGreeks pass. SendOrder writes each leg's settings to the
 * history file and then sends the order. Returning strategy reports are matched to rows by a
 * "strategyGuid_orderGuid,symbol,broker-account" key; they update the row, restore its settings
 * from that file, and queue the order for FillOrWorking to sort into the Working or Filled list.
 * The owner must assign view and call SetServiceEvents before this works.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategyMonitor.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace StrategyMonitor.ViewModels
{
    public class StrategyMonitorViewModel : BindableBase
    {
        /// <summary>
        /// These static services are read from StrategyMonitorModule when the class is first
        /// initialized, so the module must hold them by then. TradeAPI is an instance field and is
        /// read at construction.
        /// </summary>
        private static readonly ICommonLogs commonLogs = StrategyMonitorModule.CommonLogs;
        private static readonly IQuoteService QuoteAPI = StrategyMonitorModule.QuoteService;
        public readonly IOrderService TradeAPI = StrategyMonitorModule.OrderService;

        public readonly object uiThreadLockObject = new object();

        /// <summary>
        /// Grid rows. OnQuoteData, UpdateGreeks and OnAccountUpdate iterate a ToList copy, so rows
        /// can be added or removed while those loops run.
        /// </summary>
        public ObservableCollection<SymbolItem> symbolItems = new ObservableCollection<SymbolItem>();

        /// <summary>
        /// Symbols subscribed through SubSymbol. Quote and greeks events for any other symbol skip
        /// the row update. SubSymbol adds without checking, so a symbol subscribed twice appears
        /// twice and is unsubscribed twice by UnSubSymbols.
        /// </summary>
        public List<string> list_sub_symbol = new List<string>();
        /// <summary>
        /// Counts subscribed TC.O symbols per underlying, where the underlying comes from
        /// GetUnderlying_F. The underlying is subscribed when its count goes from 0 to 1 and
        /// unsubscribed when it falls back to 0. OnQuoteData also uses these keys to recognise
        /// underlying quotes.
        /// </summary>
        private Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();

        /// <summary>
        /// Last trading price of each underlying, kept as the raw long from QuoteData. UpdateGreeks
        /// divides it by its precision constant before using it.
        /// </summary>
        private Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();
        /// <summary>
        /// Latest raw greeks per symbol as longs. OnGreeksData stores long.MinValue as 0, so such a
        /// value adds nothing to the sums.
        /// </summary>
        private Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();

        /// <summary>
        /// String quote caches per subscribed symbol, filled by OnQuoteData along with the matching
        /// row.
        /// </summary>
        public Dictionary<string, string> dict_symbol_mid = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_bid = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_ask = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_tradingPrice = new Dictionary<string, string>();
        /// <summary>
        /// Assigned by the owner. Its hash code string is the subscriber id for every subscribe and
        /// unsubscribe call, so both must run against the same view instance.
        /// </summary>
        public StrategyMonitorView view;

        /// <summary>
        /// One timestamp per SendOrder call, copied to every item in the batch and written into
        /// each saved order setting.
        /// </summary>
        private DateTime SendOrderTime;

        /// <summary>
        /// Formatted dollar greeks. UpdateGreeks sets them and UnSubSymbols clears them to empty.
        /// SetProperty only raises a change notification when the value differs.
        /// </summary>
        public string Delta { set => SetProperty(ref _Delta, value); get => _Delta; }
        public string Gamma { set => SetProperty(ref _Gamma, value); get => _Gamma; }
        public string Theta { set => SetProperty(ref _Theta, value); get => _Theta; }
        public string Vega { set => SetProperty(ref _Vega, value); get => _Vega; }
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;

        /// <summary>
        /// Recomputed on each ExecType change in UpdateReportData. It is true when any row is both
        /// Selected and EnableResend.
        /// </summary>
        public bool EnableButton { set => SetProperty(ref _EnableButton, value); get => _EnableButton; }
        public bool SelectAll { set => SetProperty(ref _SelectAll, value); get => _SelectAll; }
        /// <summary>
        /// Tick count passed unchanged to every ChaseStrategyOrder call. It starts at 1.
        /// </summary>
        public int ChaseTick { set => SetProperty(ref _ChaseTick, value); get => _ChaseTick; }
        /// <summary>
        /// Selects which list FillOrWorking treats as shown: Working removes filled orders, Filled
        /// removes working ones.
        /// </summary>
        public RadioButtonTypeEnum radioButtonTypeEnum { set => SetProperty(ref _radioButtonTypeEnum, value); get => _radioButtonTypeEnum; }

        private bool _EnableButton = false;
        private bool _SelectAll = false;
        private int _ChaseTick = 1;
        private RadioButtonTypeEnum _radioButtonTypeEnum = RadioButtonTypeEnum.Working;
        /// <summary>
        /// Null means no greeks recalculation is pending. StartGreeksTimer creates the timer and
        /// UpdateGreeks disposes it.
        /// </summary>
        private System.Threading.Timer greeksTimer;
        private Queue<string> greeksQueue = new Queue<string>();

        /// <summary>
        /// Row lookup keyed "strategyGuid_orderGuid,symbol,broker-account", the same format both
        /// report handlers build.
        /// </summary>
        public ConcurrentDictionary<string, SymbolItem> dict_guid_symbol_acck_item = new ConcurrentDictionary<string, SymbolItem>();
        /// <summary>
        /// Latest report per key. Reports are stored here even when no row matches the key yet.
        /// </summary>
        public ConcurrentDictionary<string, StrategyReport> dict_guid_report = new ConcurrentDictionary<string, StrategyReport>();
        /// <summary>
        /// Holds "strategyGuid_orderGuid" keys waiting for FillOrWorking. UpdateReportData skips a
        /// key already queued, so a key appears at most once while it waits.
        /// </summary>
        private ConcurrentQueue<string> StrategyReportQueue = new ConcurrentQueue<string>();
        private Worker_StrategyReport worker_StrategyReport;

        /// <summary>
        /// Last Filled/Working verdict per "strategyGuid_orderGuid", written by FillOrWorking.
        /// </summary>
        public ConcurrentDictionary<string, bool> m_dicIsFilled = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Distinct leg symbols seen in reports for each "strategyGuid_orderGuid". FillOrWorking
        /// compares this count with the legs in the history file.
        /// </summary>
        public ConcurrentDictionary<string, List<String>> m_dicSymbol = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Does no wiring. SetServiceEvents must be called and view assigned before any subscribe,
        /// order or report path runs.
        /// </summary>
        public StrategyMonitorViewModel()
        {
        }

        #region MasterAPI
        /// <summary>
        /// Attaches every handler and subscribes the two topics that OnSetTopic reacts to. Each
        /// service object is locked while its handlers are added. C# events accept the same handler
        /// twice, so calling this twice makes every handler run twice per event.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (StrategyMonitorModule.QuoteService)
            {
                StrategyMonitorModule.QuoteService.OnInitialized += OnInitialized;
                StrategyMonitorModule.QuoteService.OnQuoteData += OnQuoteData;
                StrategyMonitorModule.QuoteService.OnGreeksData += OnGreeksData;
                StrategyMonitorModule.QuoteService.OnSetTopic += OnSetTopic;
                StrategyMonitorModule.QuoteService.TopicSub("App_MarginIsInteger");
                StrategyMonitorModule.QuoteService.TopicSub("App_ShortDollarGreeks");
            }
            lock (StrategyMonitorModule.SymbolInfoService)
            {
                StrategyMonitorModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }
            lock (StrategyMonitorModule.OrderService)
            {
                StrategyMonitorModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                StrategyMonitorModule.OrderService.OnStrategyReport += OnStrategyReport;
                StrategyMonitorModule.OrderService.OnQueryStrategyReport += OnQueryStrategyReport;
            }
        }
        /// <summary>
        /// Detaches the handlers that SetServiceEvents attached, under the same locks. Removing a
        /// handler that is not attached does nothing.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (StrategyMonitorModule.QuoteService)
            {
                StrategyMonitorModule.QuoteService.OnInitialized -= OnInitialized;
                StrategyMonitorModule.QuoteService.OnQuoteData -= OnQuoteData;
                StrategyMonitorModule.QuoteService.OnGreeksData -= OnGreeksData;
                StrategyMonitorModule.QuoteService.OnSetTopic -= OnSetTopic;
            }
            lock (StrategyMonitorModule.SymbolInfoService)
            {
                StrategyMonitorModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            }
            lock (StrategyMonitorModule.OrderService)
            {
                StrategyMonitorModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                StrategyMonitorModule.OrderService.OnStrategyReport -= OnStrategyReport;
                StrategyMonitorModule.OrderService.OnQueryStrategyReport -= OnQueryStrategyReport;
            }
        }
        #endregion

        #region 主事件
        /// <summary>
        /// Attached to the quote service but takes no action.
        /// </summary>
        private void OnInitialized()
        {

        }

        /// <summary>
        /// Rebuilds Common.list_tradingAccount from TradeAPI.GetTradingAccount, keeping only the
        /// first account for each BrokerId and AccountId pair. It then asks every row to refresh
        /// its account on a separate thread. Any exception is logged and stops the rebuild part
        /// way.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                // Clearing first means the list holds only accounts from this update. A failure
                // after this line leaves it partly filled.
                Common.list_tradingAccount.Clear();
                List<TradingAccount> list = TradeAPI.GetTradingAccount().ToList();
                foreach (TradingAccount account in list)
                {
                    // Linear scan for an account already added with the same BrokerId and
                    // AccountId, so duplicates returned by the service are dropped.
                    bool has = false;
                    foreach (TradingAccount account2 in Common.list_tradingAccount.ToList())
                    {
                        if (account2.BrokerId == account.BrokerId && account2.AccountId == account.AccountId)
                        {
                            has = true;
                            break;
                        }
                    }
                    if (!has)
                    {
                        Common.list_tradingAccount.Add(account);
                    }
                }
                // Runs on a new thread over a snapshot of the rows, so the event handler returns
                // without waiting for every row's UpdateAccount.
                new System.Threading.Thread(() => {
                    foreach (SymbolItem symbolItem in symbolItems.ToList())
                    {
                        symbolItem.UpdateAccount();
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Does two jobs. It copies the quote into every row and cache entry for a subscribed
        /// symbol and derives the row's Price from its PriceType. It also records the price of a
        /// tracked underlying and schedules a greeks recalculation.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                #region 更新ViewItem
                // An underlying subscribed only by SubSymbol is not in this list, so its quotes
                // skip the row update and reach only the underlying branch below.
                if (list_sub_symbol.Contains(symbol))
                {
                    foreach (SymbolItem symbolItem in symbolItems.Cast<SymbolItem>().ToList())
                    {
                        if (symbolItem != null && symbolItem.Symbol == symbol)
                        {
                            symbolItem.TradingPrice = quote.TradingPriceString;
                            symbolItem.Bid = quote.BidString;
                            symbolItem.Ask = quote.AskString;
                            symbolItem.MID = quote.MidPriceString;
                            this.dict_symbol_tradingPrice[symbol] = quote.TradingPriceString;
                            this.dict_symbol_bid[symbol] = quote.BidString;
                            this.dict_symbol_ask[symbol] = quote.AskString;
                            this.dict_symbol_mid[symbol] = quote.MidPriceString;
                            // The displayed Price follows the same side rules SendOrder uses for
                            // DisplayPrice. A PriceType not listed leaves Price unchanged.
                            switch (symbolItem.PriceType)
                            {
                                // Side 1 (the buy side in SendOrder) shows the ask and side 2
                                // shows the bid, matching "ASK+0T"/"BID+0T" for this type. Other
                                // Side values leave Price unchanged.
                                case (int)PriceTypeEnum.StrategyOrderPriceType_BidAskLmt:
                                    {
                                        if (symbolItem.Side == 1)
                                        {
                                            symbolItem.Price = quote.AskString;
                                        }
                                        else if (symbolItem.Side == 2)
                                        {
                                            symbolItem.Price = quote.BidString;
                                        }
                                        break;
                                    }
                                // The reverse of the case above: side 1 shows the bid and side 2
                                // the ask, as SendOrder does with "BID+0T"/"ASK+0T".
                                case (int)PriceTypeEnum.StrategyOrderPriceType_BidAskToPriceLmt:
                                    {
                                        if (symbolItem.Side == 1)
                                        {
                                            symbolItem.Price = quote.BidString;
                                        }
                                        else if (symbolItem.Side == 2)
                                        {
                                            symbolItem.Price = quote.AskString;
                                        }
                                        break;
                                    }
                                // DoNothing, Last and Mkt all display the last trading price.
                                case (int)PriceTypeEnum.StrategyOrderPriceType_DoNothing:
                                    {
                                        symbolItem.Price = quote.TradingPriceString;
                                        break;
                                    }
                                case (int)PriceTypeEnum.StrategyOrderPriceType_Last:
                                    {
                                        symbolItem.Price = quote.TradingPriceString;
                                        break;
                                    }
                                case (int)PriceTypeEnum.StrategyOrderPriceType_Mkt:
                                    {
                                        symbolItem.Price = quote.TradingPriceString;
                                        break;
                                    }
                                case (int)PriceTypeEnum.StrategyOrderPriceType_Mid:
                                    {
                                        symbolItem.Price = quote.MidPriceString;
                                        break;
                                    }
                            }
                        }
                    }
                }
                #endregion

                // From here only quotes whose Symbol is a counted underlying continue. Any other
                // quote returns at this point.
                bool found = false;
                if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
                {
                    found = true;
                }
                if (!found)
                    return;

                if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
                {
                    // Stores the raw long price, which UpdateGreeks scales. Arming the timer lets
                    // the dollar delta and gamma follow the underlying's moves.
                    dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                    StartGreeksTimer();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Stores the four greeks of a subscribed symbol and schedules a recalculation. The
        /// membership check uses the symbol argument, but the entries are keyed by greeks.Symbol.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            try
            {
                if (list_sub_symbol.Contains(symbol))
                {
                    // long.MinValue is stored as 0, so a greek reported that way adds nothing to
                    // the dollar sums.
                    dict_symbol_delta[greeks.Symbol] = greeks.Delta == long.MinValue ? 0 : greeks.Delta;
                    dict_symbol_gamma[greeks.Symbol] = greeks.Gamma == long.MinValue ? 0 : greeks.Gamma;
                    dict_symbol_theta[greeks.Symbol] = greeks.Theta == long.MinValue ? 0 : greeks.Theta;
                    dict_symbol_vega[greeks.Symbol] = greeks.Vega == long.MinValue ? 0 : greeks.Vega;
                    StartGreeksTimer();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Debounces recalculation. The first call creates a one-shot timer firing after dueTime
        /// (default 500 ms). Further calls while it is pending create nothing, so all events inside
        /// that window lead to one UpdateGreeks run.
        /// </summary>
        public void StartGreeksTimer(int dueTime = 500)
        {
            greeksQueue.Enqueue("1");
            if (greeksTimer == null)
            {
                // A period of 0 makes the timer fire once. UpdateGreeks then disposes it and
                // clears the field so the next event can arm a new one.
                greeksTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateGreeks), null, dueTime, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer. It sums signed, point-value-weighted greeks
        /// over every row and publishes them through the four bound properties. An exception logs
        /// and leaves the previous strings shown.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            try
            {
                // Clearing the timer first lets events that arrive during this pass schedule a
                // fresh run instead of being lost.
                if (greeksTimer != null)
                {
                    greeksTimer.Dispose();
                    greeksTimer = null;
                }
                Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);

                // Raw greek and price longs are divided by this constant. For example, a stored
                // delta of 5000000000 becomes 0.5.
                long precision = 10000000000;
                decimal dollarDelta = 0;
                decimal dollarGamma = 0;
                decimal dollarTheta = 0;
                decimal dollarVega = 0;
                foreach (SymbolItem item in symbolItems.ToList())
                {
                    string symbol = item.Symbol;
                    int qty = item.Qty;
                    // Side 2 rows count as negative quantity. For example, Qty 3 on side 2 weighs
                    // every greek by -3.
                    if (item.Side == 2)
                        qty = qty * (-1);

                    // Point value comes from the instrument info string for the symbol. If that
                    // text doesn't parse, TryParse writes 0, so the fallback restores 1.
                    string s = TCoreAPI.Util.GetSingleInstrumentInfo("6", symbol);
                    decimal pointValue = decimal.One;
                    if (!decimal.TryParse(s, out pointValue))
                        pointValue = decimal.One;
                    // A symbol not starting with TC.O adds only pointValue times qty to delta. It
                    // adds no gamma, theta or vega and needs no underlying price.
                    if (!symbol.StartsWith("TC.O"))
                    {
                        dollarDelta += decimal.One * pointValue * qty;
                        continue;
                    }

                    // Theta and vega need no underlying price, so they are added before the
                    // underlying check and still count when no underlying quote has arrived.
                    if (dict_symbol_theta.TryGetValue(symbol, out long theta))
                    {
                        dollarTheta += ((decimal)theta * pointValue) / ((decimal)precision) * qty;
                    }
                    if (dict_symbol_vega.TryGetValue(symbol, out long vega))
                    {
                        dollarVega += ((decimal)vega * pointValue) / ((decimal)precision) * qty;
                    }

                    // Delta and gamma need the underlying price. Without a recorded price for the
                    // underlying, this row adds nothing to either sum.
                    string underlying_f = TCoreAPI.Util.GetUnderlying_F(symbol);
                    if (!dict_underlying_price.ContainsKey(underlying_f))
                        continue;

                    if (dict_symbol_delta.TryGetValue(symbol, out long delta))
                    {
                        // Worked example: delta 5000000000, pointValue 50, qty 2, underlying price
                        // 1000000000000 (100 after scaling). That gives 0.5 × 50 / 100 × 2 × 100 =
                        // 50 added to dollarDelta.
                        dollarDelta += ((decimal)delta * pointValue) / ((decimal)precision) / 100 * qty * ((decimal)dict_underlying_price[underlying_f] / ((decimal)precision));
                    }
                    if (dict_symbol_gamma.TryGetValue(symbol, out long gamma))
                    {
                        // Worked example: gamma 100000000 (0.01 scaled), pointValue 50, qty 2,
                        // underlying 100. That gives 0.01 × 50 × 2 × 100 × 100 × 0.01 = 100 added
                        // to dollarGamma.
                        dollarGamma += ((decimal)gamma * pointValue) / ((decimal)precision) * qty * ((decimal)dict_underlying_price[underlying_f] / ((decimal)precision)) * ((decimal)dict_underlying_price[underlying_f] / ((decimal)precision)) * 0.01M;
                    }
                }

                // Formatting is delegated to the order service. These setters raise change
                // notifications from the timer thread.
                Delta = TradeAPI.ConvertToDollarGreeksString(dollarDelta);
                Gamma = TradeAPI.ConvertToDollarGreeksString(dollarGamma);
                Theta = TradeAPI.ConvertToDollarGreeksString(dollarTheta);
                Vega = TradeAPI.ConvertToDollarGreeksString(dollarVega);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Attached to the symbol info service but takes no action.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {

        }
        #endregion

        /// <summary>
        /// Subscribes quotes and greeks for one symbol under the view's id and records it in
        /// list_sub_symbol. For a TC.O symbol it also reference-counts the underlying, so several
        /// legs on one underlying share one subscription.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            try
            {
                // The same id string must be passed to the matching unsubscribe calls in
                // UnSubSymbols.
                QuoteAPI.SubSymbolEx(symbol, view.GetHashCode().ToString());
                QuoteAPI.SubGreeksEx(symbol, view.GetHashCode().ToString(), "");
                list_sub_symbol.Add(symbol);
                // Example: two TC.O legs on one underlying. The first call subscribes the
                // underlying and moves the count from 0 to 1. The second only raises it to 2.
                if (symbol.StartsWith("TC.O"))
                {
                    string underlying = TCoreAPI.Util.GetUnderlying_F(symbol);
                    if (!dict_underlying_sub_count.ContainsKey(underlying))
                    {
                        dict_underlying_sub_count[underlying] = 0;
                    }
                    if (dict_underlying_sub_count[underlying] == 0)
                    {
                        QuoteAPI.SubSymbolEx(underlying, view.GetHashCode().ToString());
                    }
                    dict_underlying_sub_count[underlying] += 1;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Clears the greek strings and any pending recalculation, unsubscribes every recorded
        /// symbol, and releases the underlyings whose count falls to 0. It then empties
        /// list_sub_symbol. An exception part way leaves the list uncleared.
        /// </summary>
        public void UnSubSymbols()
        {
            try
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
                // Each entry is unsubscribed once, so a symbol added twice by SubSymbol is also
                // decremented twice.
                foreach (string symbol in list_sub_symbol)
                {
                    QuoteAPI.UnSubSymbolEx(symbol, view.GetHashCode().ToString());
                    QuoteAPI.UnSubGreeksEx(symbol, view.GetHashCode().ToString(), "");
                    if (symbol.StartsWith("TC.O"))
                    {
                        string underlying = TCoreAPI.Util.GetUnderlying_F(symbol);
                        if (dict_underlying_sub_count.ContainsKey(underlying))
                        {
                            // The count never goes below 0. The underlying is unsubscribed
                            // whenever it ends at 0, even if it was already 0.
                            if (dict_underlying_sub_count[underlying] > 0)
                                dict_underlying_sub_count[underlying] -= 1;
                            if (dict_underlying_sub_count[underlying] == 0)
                            {
                                QuoteAPI.UnSubSymbolEx(underlying, view.GetHashCode().ToString());
                            }
                        }
                    }
                }
                list_sub_symbol.Clear();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds and sends one OrderData per item. Every item in the batch shares one
        /// SendOrderTime. A validation failure or a DoNothing/Last price type returns from the
        /// method, so items later in the list are not sent either. Exceptions are logged and end
        /// the batch too.
        /// </summary>
        public void SendOrder(List<SymbolItem> list, bool need_LoadHistoryList)
        {
            try
            {
                SendOrderTime = DateTime.Now;
                foreach (SymbolItem item in list)
                {
                    item.SendOrderTime = SendOrderTime;
                    // Items that already carry an OrderGuid keep it, so resending reuses the
                    // strategy/order key that reports are matched on.
                    if (String.IsNullOrEmpty(item.OrderGuid))
                        item.OrderGuid = view.GetOrderGuid();
                    TradingAccount account = Common.GetAccount(item.Symbol, item.IsSpread, item.Order_BrokerID, item.Order_Account);
                    // Account lookup uses the symbol, spread flag and the broker/account that
                    // earlier reports wrote into the item.
                    if (account == null)
                    {
                        commonLogs.Debug(this, "[SendOrder] no account");
                        return;
                    }

                    if (account == null)
                    {
                        commonLogs.Debug(this, "[SendOrder] no account");
                        return;
                    }
                    // Both lists are indexed below by the item's selected index, so empty lists
                    // would throw there. These checks stop the send first.
                    if (item.ListPositionEffect.Count == 0)
                    {
                        commonLogs.Debug(this, "[SendOrder] no ListPositionEffect");
                        return;
                    }
                    if (item.ListTimeInForce.Count == 0)
                    {
                        commonLogs.Debug(this, "[SendOrder] no ListTimeInForce");
                        return;
                    }
                    OrderData order = new OrderData();
                    order.ExtCommands = "FitOrderFreq=1";
                    // OnStrategyReport splits this string on '_' and takes the first two parts as
                    // strategy and order guid, so those guids must not contain '_'.
                    order.Strategy = $"{item.StrategyGuid}_{item.OrderGuid}_{item.Strategy}";
                    order.BrokerId = account.BrokerId;
                    order.AccountId = account.AccountId;
                    order.Symbol = item.Symbol;

                    order.OrderQty = item.Qty;
                    // Side 1 becomes Buy and every other Side becomes Sell.
                    order.BSType = item.Side == 1 ? BSType.B : BSType.S;
                    order.OpenClose = OpenCloseType.Auto;
                    // Maps the selected position-effect tag to OpenCloseType. An unlisted tag
                    // keeps the Auto set just above.
                    switch (item.ListPositionEffect[item.PositionEffectIndex].Tag.ToString())
                    {
                        case "0":
                            order.OpenClose = OpenCloseType.Open;
                            break;
                        case "1":
                            order.OpenClose = OpenCloseType.Close;
                            break;
                        case "2":
                            order.OpenClose = OpenCloseType.CoveredFlag_Open;
                            break;
                        case "3":
                            order.OpenClose = OpenCloseType.CoveredFlag_Close;
                            break;
                        case "4":
                            order.OpenClose = OpenCloseType.Auto;
                            break;
                        case "401":
                            order.OpenClose = OpenCloseType.AutoSellOpen;
                            break;
                        case "5":
                            order.OpenClose = OpenCloseType.WhateverPossible;
                            break;
                        case "10":
                            order.OpenClose = OpenCloseType.CloseYD;
                            break;
                        case "11":
                            order.OpenClose = OpenCloseType.CloseToday;
                            break;
                    }

                    // Maps the selected time-in-force tag. An unlisted tag leaves TimeInForce at
                    // OrderData's default.
                    switch (item.ListTimeInForce[item.TimeInForceIndex].Tag.ToString())
                    {
                        case "1":
                            order.TimeInForce = TimeInForce.ROD;
                            break;
                        case "2":
                            order.TimeInForce = TimeInForce.IOC;
                            break;
                        case "3":
                            order.TimeInForce = TimeInForce.FOK;
                            break;
                        case "4":
                            order.TimeInForce = TimeInForce.ROD_EX;
                            break;
                        case "5":
                            order.TimeInForce = TimeInForce.IOC_EX;
                            break;
                        case "6":
                            order.TimeInForce = TimeInForce.FOK_EX;
                            break;
                        case "8":
                            order.TimeInForce = TimeInForce.GTC;
                            break;
                    }

                    // The limit types send a quote-relative DisplayPrice text with zero tick
                    // offset. Buys hit the ask for BidAskLmt and join the bid for
                    // BidAskToPriceLmt; sells do the reverse.
                    switch (item.PriceType)
                    {
                        case (int)PriceTypeEnum.StrategyOrderPriceType_BidAskLmt:
                            {
                                order.OrderType = OrderType.Limit;
                                if (order.BSType == BSType.B)
                                    order.DisplayPrice = "ASK+0T";
                                else
                                    order.DisplayPrice = "BID+0T";
                                break;
                            }
                        case (int)PriceTypeEnum.StrategyOrderPriceType_BidAskToPriceLmt:
                            {
                                order.OrderType = OrderType.Limit;
                                if (order.BSType == BSType.B)
                                    order.DisplayPrice = "BID+0T";
                                else
                                    order.DisplayPrice = "ASK+0T";
                                break;
                            }
                        // These two types never send an order. The return also skips every later
                        // item in the batch.
                        case (int)PriceTypeEnum.StrategyOrderPriceType_DoNothing:
                        case (int)PriceTypeEnum.StrategyOrderPriceType_Last:
                            {
                                return;
                            }
                        case (int)PriceTypeEnum.StrategyOrderPriceType_Mkt:
                            {
                                order.OrderType = OrderType.MARKET;
                                break;
                            }
                        case (int)PriceTypeEnum.StrategyOrderPriceType_Mid:
                            {
                                order.OrderType = OrderType.Limit;
                                order.DisplayPrice = "MID+0T";
                                break;
                            }
                    }

                    //如果單張>移交所已設定數量則分批委託
                    if (Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0", false) == "1" && item.EnableSliced)
                    {
                        // Slicing applies only when the global setting is "1" and the item enables
                        // it. DiscloseQty stays -1 if the broker's sliced setting string is empty.
                        int slicedDiscloseQty = -1;
                        string json = TCoreAPI.Util.GetSlicedSetting(account.BrokerGroup, order.AccountId, order.Symbol);
                        if (!String.IsNullOrEmpty(json))
                        {
                            int type = -1;
                            // The setting is parsed as comma-separated KEY:VALUE pairs. For
                            // example, "TYPE:n,QTY:10" sets type and a disclose quantity of 10. A
                            // pair with no ':' throws at keyvalues[1].
                            string[] rule = json.Split(',');
                            foreach (string r in rule)
                            {
                                string[] keyvalues = r.Split(':');
                                if (keyvalues[0] == "TYPE")
                                {
                                    Int32.TryParse(keyvalues[1], out type);
                                }
                                else if (keyvalues[0] == "QTY")
                                {
                                    Int32.TryParse(keyvalues[1], out slicedDiscloseQty);
                                }
                            }
                            // A static-quantity rule is sent as a negative disclose quantity, so
                            // QTY:10 becomes -10.
                            if (type == (int)OrderPage.SlicedOrderTypeEnum.StaticQuantity)
                            {
                                slicedDiscloseQty = -slicedDiscloseQty;
                            }
                        }

                        order.SlicedType = (int)I4Message.SlicedType.Disclosed;
                        order.DiscloseQty = slicedDiscloseQty;
                    }

                    // The group name is written and a history reload is queued for the first item
                    // only. The parameter is reset here, which makes it a per-call flag.
                    if (need_LoadHistoryList)
                    {
                        need_LoadHistoryList = false;
                        TCoreAPI.Util.WriteString($"{item.StrategyGuid}_{item.OrderGuid}", "Name", item.GroupName, Common.file_history);
                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                            view.LoadHistoryList(false);
                        }));
                    }
                    // A partly filled item resends only the remainder. For example, Qty 10 with
                    // CumQty 4 sends 6.
                    if (item.CumQty > 0)
                    {
                        order.OrderQty = item.Qty - item.CumQty;
                    }

                    // This setting JSON stores the row's choices. UpdateReportData reads it back
                    // under the same section and key to restore the dropdowns, so the names
                    // written here must match the strings it switches on.
                    JObject jObject = new JObject();
                    if (item.PriceType == (int)PriceTypeEnum.StrategyOrderPriceType_BidAskLmt)
                    {
                        jObject["OrderType"] = OrderType.HIT.ToString();
                    }
                    else if (item.PriceType == (int)PriceTypeEnum.StrategyOrderPriceType_BidAskToPriceLmt)
                    {
                        jObject["OrderType"] = OrderType.JOIN.ToString();
                    }
                    else if (item.PriceType == (int)PriceTypeEnum.StrategyOrderPriceType_Mkt)
                    {
                        jObject["OrderType"] = OrderType.MARKET.ToString();
                    }
                    else if (item.PriceType == (int)PriceTypeEnum.StrategyOrderPriceType_Mid)
                    {
                        jObject["OrderType"] = OrderType.MID.ToString();
                    }
                    else
                    {
                        jObject["OrderType"] = order.OrderType.ToString();
                    }
                    jObject["OpenClose"] = order.OpenClose.ToString();
                    jObject["TimeInForce"] = order.TimeInForce.ToString();
                    jObject["OrderQty"] = order.OrderQty;
                    jObject["Side"] = order.BSType == BSType.B ? 1 : 2;
                    jObject["SendTime"] = SendOrderTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
                    // The setting is written before the order is sent, so a report arriving right
                    // after the send can already read it.
                    TCoreAPI.Util.WriteString($"{item.StrategyGuid}_{item.OrderGuid}", "OrderSetting_" + order.Symbol + "," + order.BrokerId + "-" + order.AccountId, jObject.ToString(Newtonsoft.Json.Formatting.None), Common.file_history);

                    TradeAPI.SendOrder(order);
                    commonLogs.Debug(this, $"[NewOrder] Symbol={order.Symbol} BrokerId={order.BrokerId} AccountId={order.AccountId} OrderQty={order.OrderQty} BSType={order.BSType.ToString()} OrderType={order.OrderType.ToString()} TimeInForce={order.TimeInForce.ToString()} OpenClose={order.OpenClose.ToString()} DisplayPrice={order.DisplayPrice} SlicedType={order.SlicedType.ToString()} DiscloseQty={order.DiscloseQty.ToString()} Strategy={order.Strategy}");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Dispatches a button key. "Send" takes rows that are both Selected and EnableResend.
        /// "Cancel" takes every EnableCancel row and "Chase" every EnableChase row, neither of them
        /// checking Selected. Any other key does nothing.
        /// </summary>
        public void SendChaseCancleOrder(string key)
        {
            try
            {
                if (key == "Send")
                {
                    bool need_LoadHistoryList = true;
                    List<SymbolItem> list = new List<SymbolItem>();
                    foreach (SymbolItem item in symbolItems)
                    {
                        if (item.Selected && item.EnableResend)
                        {
                            list.Add(item);
                        }
                    }

                    Common.ShowNewOrderPlaceCountMessage(this.view);
                    SendOrder(list, need_LoadHistoryList);
                }
                else if (key == "Cancel")
                {
                    List<SymbolItem> list = new List<SymbolItem>();
                    foreach (SymbolItem item in symbolItems)
                    {
                        if (item.EnableCancel)
                        {
                            list.Add(item);
                        }
                    }
                    CancelOrder(list);
                }
                else if (key == "Chase")
                {
                    List<SymbolItem> list = new List<SymbolItem>();
                    foreach (SymbolItem item in symbolItems)
                    {
                        if (item.EnableChase)
                        {
                            list.Add(item);
                        }
                    }
                    Common.ShowNewOrderPlaceCountMessage(this.view);
                    ChaseOrder(list);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Cancels each listed strategy order by its guids. The symbol is converted through
        /// Common.ConvertFromHOT, and the broker and account come from the row's Account.
        /// </summary>
        public void CancelOrder(List<SymbolItem> list_symbol)
        {
            try
            {
                foreach (SymbolItem symbolitem in list_symbol)
                {
                    string symbol2 = Common.ConvertFromHOT(symbolitem.Symbol);
                    commonLogs.Debug(this, $"[CancelOrder] StrategyGuid={symbolitem.StrategyGuid} OrderGuid={symbolitem.OrderGuid} symbol2={symbol2}");
                    TradeAPI.CancelStrategyOrder(symbolitem.StrategyGuid, symbolitem.OrderGuid, symbol2, symbolitem.Account.BrokerId, symbolitem.Account.AccountId);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Chases each listed order by ChaseTick. The price sent is the parsed Ask for side 1 and
        /// the parsed Bid for any other side. decimal.TryParse yields 0 for text that doesn't
        /// parse.
        /// </summary>
        public void ChaseOrder(List<SymbolItem> list_symbol)
        {
            try
            {
                foreach (SymbolItem symbolitem in list_symbol)
                {
                    string symbol2 = Common.ConvertFromHOT(symbolitem.Symbol);
                    decimal price = 0;
                    decimal.TryParse(symbolitem.TradingPrice, out price);
                    if (symbolitem.Side == 1)
                        decimal.TryParse(symbolitem.Ask, out price);
                    else
                        decimal.TryParse(symbolitem.Bid, out price);

                    commonLogs.Debug(this, $"[ChaseOrder] StrategyGuid={symbolitem.StrategyGuid} OrderGuid={symbolitem.OrderGuid} symbol2={symbol2} ChaseTick={ChaseTick} price={price}");
                    TradeAPI.ChaseStrategyOrder(symbolitem.StrategyGuid, symbolitem.OrderGuid, symbol2, symbolitem.Account.BrokerId, symbolitem.Account.AccountId, ChaseTick, price, -1);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Handles pushed reports. guid is split on '_' into strategy and order guid; one without
        /// '_' throws and is logged. The report is then stored under the row key and, when a row
        /// matches, applied under a lock on that row.
        /// </summary>
        private void OnStrategyReport(StrategyReport report, string guid, bool isLast)
        {
            try
            {
                commonLogs.Debug(this, $"[OnStrategyReport] guid={guid} Symbol={report.Symbol} {report.BrokerID}-{report.Account} ExecType={report.ExecType.ToString()} OrderState={report.OrderState.ToString()}");
                string strategyGuid = guid.Split('_')[0];
                string orderGuid = guid.Split('_')[1];
                if (String.IsNullOrEmpty(strategyGuid))
                    return;
                
                // Example key: strategy "S", order "O", symbol "SYM", broker "B" and account "A"
                // give "S_O,SYM,B-A", the format dict_guid_symbol_acck_item is keyed on.
                string k = strategyGuid + "_" + orderGuid + "," + report.Symbol + "," + report.BrokerID + "-" + report.Account;
                dict_guid_report[k] = report;
                if (dict_guid_symbol_acck_item.TryGetValue(k, out SymbolItem item))
                {
                    // Locking the row keeps this handler and OnQueryStrategyReport from applying
                    // two reports to one row at once.
                    lock (item)
                    {
                        UpdateReportData(report, item);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Handles query replies the same way as pushed reports, with the guids passed in
        /// separately.
        /// </summary>
        private void OnQueryStrategyReport(StrategyReport report, string txid, string stratregyGuid, string orderGuid, bool isLast)
        {
            try
            {
                // Only replies whose txid equals this instance's hash code string are applied, so
                // replies to other instances' queries are ignored.
                if (txid == this.GetHashCode().ToString())
                {
                    string k = stratregyGuid + "_" + orderGuid + "," + report.Symbol + "," + report.BrokerID + "-" + report.Account;
                    dict_guid_report[k] = report;
                    if (dict_guid_symbol_acck_item.TryGetValue(k, out SymbolItem item))
                    {
                        lock (item)
                        {
                            UpdateReportData(report, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Applies a report to its row. It records the leg in m_dicSymbol, copies quantities, state
        /// and prices, and on an ExecType change queues the order for FillOrWorking and refreshes
        /// the button state. It then restores the saved order setting into the row's dropdown
        /// fields. A row without OrderGuid is skipped.
        /// </summary>
        public void UpdateReportData(StrategyReport report, SymbolItem item)
        {
            try
            {
                if (String.IsNullOrEmpty(item.OrderGuid))
                    return;

                // m_dicSymbol gets an entry for the order before anything is queued. FillOrWorking
                // indexes it directly and relies on that.
                if (!m_dicSymbol.ContainsKey(item.StrategyGuid + "_" + item.OrderGuid))
                {
                    //初始化
                    m_dicSymbol[item.StrategyGuid + "_" + item.OrderGuid] = new List<string>();
                }

                if (!m_dicSymbol[item.StrategyGuid + "_" + item.OrderGuid].Contains(item.Symbol))
                {
                    //將Symbol存在dict
                    m_dicSymbol[item.StrategyGuid + "_" + item.OrderGuid].Add(item.Symbol);
                }

                TCoreAPI.Logger.Debug(this, $"[UpdateReportData] Symbol={report.Symbol} ExecType={report.ExecType.ToString()} OrderState={report.OrderState.ToString()} StrategyLeavesQty={report.StrategyLeavesQty.ToString()}");
                // Quantities are taken as the report states them. SendOrder then uses CumQty to
                // size a resend.
                item.Qty = report.SendQty;
                item.CumQty = report.StrategyCumQty;
                item.LeavesQty = report.StrategyLeavesQty;
                item.OrderState = report.OrderState;
                // Only an ExecType change queues the order and recomputes EnableButton.
                // Quantity-only updates don't.
                if (item.ExecType != report.ExecType)
                {
                    item.ExecType = report.ExecType;
                    //OnChange strategy_guid+order_guid
                    if (!StrategyReportQueue.Contains(item.StrategyGuid + "_" + item.OrderGuid))
                        StrategyReportQueue.Enqueue(item.StrategyGuid + "_" + item.OrderGuid);
                    // The worker is created and started on the first change and resumed on later
                    // ones. It is passed this view model.
                    if (worker_StrategyReport == null)
                    {
                        worker_StrategyReport = new Worker_StrategyReport(this);
                        worker_StrategyReport.Start();
                    }
                    else
                    {
                        worker_StrategyReport.Resume();
                    }

                    // EnableButton becomes true if any row is both Selected and EnableResend.
                    // SelectAll is always reset to false.
                    bool enableButton = false;
                    foreach (SymbolItem si in symbolItems)
                    {
                        if (si.Selected && si.EnableResend)
                        {
                            enableButton = true;
                            break;
                        }
                    }
                    EnableButton = enableButton;
                    SelectAll = false;
                }

                item.OrderPrice = report.PriceString;
                // Average price is copied only after some quantity has filled.
                if (item.CumQty > 0)
                {
                    item.AvgPrice = report.AvgPriceString;
                }
                item.TransactDateTime = report.TransactDateTime;
                item.Order_BrokerID = report.BrokerID;
                item.Order_Account = report.Account;
                item.Side = report.Side;

                // Reads the JSON that SendOrder saved for this leg, keyed by the broker and
                // account just copied from the report.
                string s = TCoreAPI.Util.ReadString($"{item.StrategyGuid}_{item.OrderGuid}", "OrderSetting_" + item.Symbol + "," + item.Order_BrokerID + "-" + item.Order_Account, "", Common.file_history);
                //確認有金額資料時,再讀取對應的下拉 & 更新對應的Index
                if (!string.IsNullOrEmpty(s))
                {
                    int Order_PositionEffect = -1;
                    int Order_TimeInForce = -1;
                    int Order_PriceType = -1;
                    // Only the names listed below are mapped. Any other value, such as CloseYD or
                    // GTC, leaves its -1 and the row field keeps its current value.
                    JObject jObject = JsonConvert.DeserializeObject(s) as JObject;
                    if (jObject != null)
                    {
                        if (jObject["OrderType"] != null)
                        {
                            switch (jObject["OrderType"].ToString())
                            {
                                case "HIT":
                                    Order_PriceType = (int)PriceTypeEnum.StrategyOrderPriceType_BidAskLmt;
                                    break;
                                case "JOIN":
                                    Order_PriceType = (int)PriceTypeEnum.StrategyOrderPriceType_BidAskToPriceLmt;
                                    break;
                                case "MARKET":
                                    Order_PriceType = (int)PriceTypeEnum.StrategyOrderPriceType_Mkt;
                                    break;
                                case "MID":
                                    Order_PriceType = (int)PriceTypeEnum.StrategyOrderPriceType_Mid;
                                    break;
                            }
                        }
                        if (jObject["OpenClose"] != null)
                        {
                            switch (jObject["OpenClose"].ToString())
                            {
                                case "Auto":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_Auto;
                                    break;
                                case "AutoSellOpen":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_AutoSellOpen;
                                    break;
                                case "Open":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_Open;
                                    break;
                                case "Close":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_Close;
                                    break;
                                case "CoveredFlag_Close":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_CoveredFlag_Close;
                                    break;
                                case "CoveredFlag_Open":
                                    Order_PositionEffect = (int)PositionEffectEnum.StrategyOrderPositionEffect_CoveredFlag_Open;
                                    break;
                            }
                        }
                        if (jObject["TimeInForce"] != null)
                        {
                            switch (jObject["TimeInForce"].ToString())
                            {
                                case "ROD":
                                    Order_TimeInForce = (int)TimeInForceEnum.StrategyTimeInForce_ROD;
                                    break;
                                case "IOC":
                                    Order_TimeInForce = (int)TimeInForceEnum.StrategyTimeInForce_IOC;
                                    break;
                                case "FOK":
                                    Order_TimeInForce = (int)TimeInForceEnum.StrategyTimeInForce_FOK;
                                    break;
                            }
                        }
                        if (Order_PositionEffect != -1)
                        {
                            item.Order_PositionEffect = Order_PositionEffect; //下拉填入key 直接塞spread Item index
                        }
                        if (Order_TimeInForce != -1)
                        {
                            item.Order_TimeInForce = Order_TimeInForce; //下拉填入key 直接塞spread Item index
                        }
                        if (Order_PriceType != -1)
                        {
                            item.Order_PriceType = Order_PriceType; //下拉填入key 直接塞spread Item index
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Drains StrategyReportQueue. For each order it decides Filled or Working from the history
        /// file, tells the view to add the order to or remove it from the shown list, and records
        /// the verdict in m_dicIsFilled. An exception is logged and ends the drain.
        /// </summary>
        public void FillOrWorking(object state)
        {
            try
            {
                // Waits one second before draining, so keys queued during that time are handled in
                // this pass.
                System.Threading.Thread.Sleep(1000);
                while (StrategyReportQueue.Count > 0)
                {
                    //如果Working/Filled,需更新View
                    if (StrategyReportQueue.TryDequeue(out string tmpStrategyGuid_OrderGuid))
                    {
                        //判定是Filled或Working
                        string strStrategyGuid = tmpStrategyGuid_OrderGuid.Split('_')[0];
                        string strOrderGuid = tmpStrategyGuid_OrderGuid.Split('_')[1];
                        // The order starts as filled. Any leg line whose status field is not "102"
                        // makes it working.
                        bool isFilled = true;
                        //委託狀態處理:讀取Dictionary<string, bool> dicIsFilled存檔每張Order
                        string[] list_txt = TCoreAPI.Util.ReadKeyValuePairs(strStrategyGuid + "_" + strOrderGuid, Common.file_history);
                        // Counts the lines starting with "TC.", which are taken as legs, so they
                        // can be checked against the legs seen in reports.
                        int txtcount = 0; //symbol可能會重複,需判斷txt件數是否相等
                        foreach (string txt in list_txt)
                        {
                            if (txt.StartsWith("TC."))
                            {
                                txtcount += 1;
                                // Reads the fourth comma-separated field after '='. For example,
                                // "K=a,b,c,102" passes this check.
                                if (!txt.Split('=')[1].Split(',')[3].Equals("102"))
                                {
                                    isFilled = false;
                                    break;
                                }
                            }
                        }

                        //多腳全FILL才Filled，反之則Working
                        if (isFilled && (m_dicSymbol[strStrategyGuid + "_" + strOrderGuid].Count != txtcount))
                        {
                            // A filled verdict also needs the number of leg lines to equal the
                            // distinct symbols in m_dicSymbol. Fewer lines than reported legs
                            // keeps the order working.
                            isFilled = false;
                        }

                        //填入"Filled 或 Working"畫面上的table，並更新dictionary
                        if (radioButtonTypeEnum == RadioButtonTypeEnum.Working)
                        {
                            // In Working mode filled orders are removed and working ones added.
                            // Filled mode does the reverse. The view calls run on the thread pool.
                            if (isFilled)
                            {
                                Task.Run(() => {
                                    view.RemoveFromWorkingOrFilled(strStrategyGuid, strOrderGuid);
                                });
                            }
                            else if (!isFilled)
                            {
                                Task.Run(() => {
                                    view.AddFromWorkingOrFilled(strStrategyGuid, strOrderGuid);
                                });
                            }
                        }
                        else if (radioButtonTypeEnum == RadioButtonTypeEnum.Filled)
                        {
                            if (!isFilled)
                            {
                                Task.Run(() => {
                                    view.RemoveFromWorkingOrFilled(strStrategyGuid, strOrderGuid);
                                });
                            }
                            else if (isFilled)
                            {
                                Task.Run(() => {
                                    view.AddFromWorkingOrFilled(strStrategyGuid, strOrderGuid);
                                });
                            }
                        }
                        // Stores the verdict even when the view update is still pending on its
                        // task.
                        m_dicIsFilled[strStrategyGuid + "_" + strOrderGuid] = isFilled;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Reacts to the two topics subscribed in SetServiceEvents by scheduling a greeks
        /// recalculation.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_MarginIsInteger" ||
                    strTopic == "App_ShortDollarGreeks")
                {
                    StartGreeksTimer();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// [影響範圍]: 寫Log檔(StrategyMonitorModule.WriteLog)
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes the class name so the module log can tell these entries from those of other
            // classes.
            StrategyMonitorModule.WriteLog("[StrategyMonitorViewModel]" + strMsg, bIsException);
        }
    }
}
