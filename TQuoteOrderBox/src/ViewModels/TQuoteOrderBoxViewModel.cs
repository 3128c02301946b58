/*
 * Runs an option-chain quote and order box. For a chosen class type and month it builds one
 * PriceData row per call strike, with a call and a put OptionData beside it, and subscribes quotes
 * and greeks for those symbols and their underlying. It keeps a window of rows around the
 * at-the-money strike in the three bound collections. Quote and greeks events update the
 * OptionData found through dict_symbol_data, and a change in the underlying price re-runs SetATM,
 * which can queue ChangeShowStrike on a worker. Position events fill per-account dictionaries and
 * enqueue symbols that a worker drains through UpdatePositionQty, while greeks totals and order
 * cost are summed from the checked order-list rows. UI collections are changed through view.sync,
 * so view must be assigned before SetService or GetSymbols runs.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TQuoteOrderBox.Views;
using static TQuoteOrderBox.ViewModels.TQuoteOrderBoxViewModel;

namespace TQuoteOrderBox.ViewModels
{
    /// <summary>
    /// Derives from Prism BindableBase so the properties below can raise change notifications
    /// through SetProperty. The many public fields cannot notify, so writing to them directly does
    /// not refresh any binding.
    /// </summary>
    public class TQuoteOrderBoxViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Must be assigned before any service callback fires or any month is selected, since
        /// nearly every method posts work to view.sync or reaches into one of its child views
        /// (orderSettingView, orderListView, tQuoteView).
        /// </summary>
        public TQuoteOrderBoxView view;
        /// <summary>
        /// Point value of the first call in the month that has no SetPRIADJ value, read in
        /// GetSymbols; it is reset to 0 by ClearData and stays 0 while parsing fails, so a later
        /// call can still supply it.
        /// </summary>
        private decimal m_pointValue_option;
        public decimal m_pointValue_underlying;

        /// <summary>
        /// Static, so one setting object is shared by every instance; UpdateLeftDay reads its
        /// LeftDayType and produces an empty LeftDayString while it is null.
        /// </summary>
        public static Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting;
        Worker_UpdatePosition worker_position;
        /// <summary>
        /// Counts greeks updates for call symbols until the first-load threshold in
        /// QuoteService_OnGreeksData is reached; it counts updates, not distinct symbols.
        /// </summary>
        private int greeks_count = 0;
        /// <summary>
        /// Makes the first option quote after construction call SetScrollBarVisibility exactly
        /// once; it is not reset by ClearData, so later month changes do not trigger it again.
        /// </summary>
        private bool already_set_count_down_column_min_width = false;
        Worker_CalcOrderGreeks worker_CalcOrderGreeks;
        Worker_ChangeShowStrike worker_ChangeShowStrike;

        /// <summary>
        /// The five services are copied from TQuoteOrderBoxModule statics when the instance is
        /// constructed, so those statics must be set before the view model is created.
        /// </summary>
        private readonly IOrderService OrderService = TQuoteOrderBoxModule.OrderService;
        private readonly IQuoteService QuoteService = TQuoteOrderBoxModule.QuoteService;
        readonly ICommonLogs commonLogs = TQuoteOrderBoxModule.CommonLogs;
        readonly ISymbolInfoService SymbolInfoService = TQuoteOrderBoxModule.SymbolInfoService;
        readonly IAccountService AccountService = TQuoteOrderBoxModule.AccountService;

        /// <summary>
        /// priceDatas, optionDatas_call and optionDatas_put are kept index-aligned:
        /// ChangeShowStrike adds, inserts and removes rows so that position i of each collection
        /// belongs to the same strike, in ascending strike order.
        /// </summary>
        public ObservableCollection<PriceData> priceDatas = new();
        public ObservableCollection<OptionData> optionDatas_call = new();
        public ObservableCollection<OptionData> optionDatas_put = new();
        /// <summary>
        /// Keyed by the strike after any SetPRIADJ adjustment, the same decimal values stored in
        /// list_strike; dict_optionDataC and dict_optionDataP use the same keys for the call and
        /// put side.
        /// </summary>
        public ConcurrentDictionary<decimal, PriceData> dict_priceData = new();
        private ConcurrentDictionary<decimal, OptionData> dict_optionDataC = new();
        private ConcurrentDictionary<decimal, OptionData> dict_optionDataP = new();
        /// <summary>
        /// Maps every call and put symbol of the loaded month to its OptionData; quote, greeks and
        /// position updates are applied only to symbols found here.
        /// </summary>
        public ConcurrentDictionary<string, OptionData> dict_symbol_data = new();
        /// <summary>
        /// Both the call symbol and the put symbol of a strike map to the same PriceData row, so
        /// either leg's symbol finds the row whose buy/sell check boxes belong to it.
        /// </summary>
        public ConcurrentDictionary<string, PriceData> dict_symbol_priceData = new();

        /// <summary>
        /// Filled in pairs, each call symbol followed by its put symbol made by replacing ".C."
        /// with ".P."; it drives the subscriptions in GetSymbols.
        /// </summary>
        private List<string> list_symbol = new List<string>();
        /// <summary>
        /// Symbols currently subscribed under the view's hash code; GetSymbols and UnSubAll lock
        /// this list itself while reading or changing it.
        /// </summary>
        private List<string> list_sub_symbol = new List<string>();
        /// <summary>
        /// Sorted ascending once all strikes are added; the ATM strike and the visible window in
        /// ChangeShowStrike are located by index into this list, and SetATM walks it or a filtered
        /// copy.
        /// </summary>
        private List<decimal> list_strike = new List<decimal>();
        /// <summary>
        /// Strike to call symbol; the put symbol is always derived from it by replacing ".C." with
        /// ".P.". A later call with the same strike replaces the earlier symbol.
        /// </summary>
        private ConcurrentDictionary<decimal, string> dict_strike_symbol = new();

        private string m_symbol = "";
        public string m_underlying = "";
        private string m_underlying_G = "";
        /// <summary>
        /// long.MinValue marks "no underlying price yet"; SetATM only brackets strikes when this
        /// value is above 0, otherwise it falls back to the middle strike.
        /// </summary>
        public decimal m_targetPrice = long.MinValue;
        /// <summary>
        /// Current ATM strike, one of the list_strike values; long.MinValue or 0 makes
        /// ChangeShowStrike build no window and GoATM do nothing.
        /// </summary>
        private decimal m_atmPrice = long.MinValue;
        /// <summary>
        /// Strike to display text: the unadjusted strike as parsed, with the SetPRIADJ value
        /// appended for adjusted SSE and SZSE strikes, so two strikes can show different text after
        /// rounding.
        /// </summary>
        public ConcurrentDictionary<decimal, string> strike_strikePrice_map = new();

        /// <summary>
        /// Key is "BrokerID-AccountID", value maps symbol to net position quantity; each inner
        /// dictionary is locked while it is read or written for the net quantity.
        /// </summary>
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position = new();
        /// <summary>
        /// These six breakdowns are filled next to dict_acc_position from every Position event;
        /// UpdatePositionQty sums only dict_acc_position, not these.
        /// </summary>
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_long = new();
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_short = new();
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_long_td = new();
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_short_td = new();
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_long_yd = new();
        public ConcurrentDictionary<string, Dictionary<string, int>> dict_acc_position_short_yd = new();
        /// <summary>
        /// Keys in the "BrokerID-AccountID" form; an empty list means every account counts toward
        /// the displayed position quantities.
        /// </summary>
        public List<string> list_filter_account = new();

        /// <summary>
        /// Lock passed to EnableCollectionSynchronization so WPF and background threads coordinate
        /// access to ListMonth.
        /// </summary>
        private readonly object uiThreadLockObject_Month = new object();
        /// <summary>
        /// Symbols whose position quantity must be recomputed; an empty string entry asks
        /// UpdatePositionQty to recompute every symbol.
        /// </summary>
        public ConcurrentQueue<string> update_position_queue = new();

        #region 全局增減參數
        /// <summary>
        /// Holds the last non-empty SetPRIADJ value found for an SSE or SZSE call; a non-empty
        /// value makes the adjust toggle visible.
        /// </summary>
        public string SetPRIADJ { get; set; } = ""; //大小行權價
        /// <summary>
        /// Adjusted strikes recorded by GetSymbols; when ShowSetPRIADJ is false, SetATM and
        /// ChangeShowStrike leave these strikes out.
        /// </summary>
        public List<decimal> list_SetPRIADJ_price { get; set; } = new(); //那些Strike是需要調整大小行使價的
        #endregion

        #region Calc Greeks
        /// <summary>
        /// True until enough call greeks have arrived after construction for the scroll bar
        /// visibility to be set once.
        /// </summary>
        private bool first_time_greeks_coming = true;
        /// <summary>
        /// Last underlying price that triggered SetATM, so repeated quotes with an unchanged price
        /// do not redo the ATM and greeks work.
        /// </summary>
        private decimal old_tradingPrice = long.MinValue;
        /// <summary>
        /// Used as a dirty flag: StartCalcOrderGreeks adds a token and CalcOrderGreeks drains all
        /// tokens and computes once, so several requests before the worker runs cost one pass.
        /// </summary>
        private ConcurrentQueue<int> queue_CalcOrderGreeks = new();
        #endregion

        #region ChangeShowStrike
        /// <summary>
        /// "Code,Month" key of the last built chain; GetSymbols returns without starting a rebuild
        /// when the same class and month are selected again.
        /// </summary>
        private string m_classTypeCode_month = "";
        /// <summary>
        /// 0 when the underlying price equals the ATM strike, 1 when it lies between the ATM strike
        /// and the next one up, -1 before any chain is built.
        /// </summary>
        public int atm_type = -1;
        /// <summary>
        /// Makes the first SetATM call scroll to the ATM row even when go_atm stays false.
        /// </summary>
        public bool firstTimeGoATM = true;
        /// <summary>
        /// Same token pattern as queue_CalcOrderGreeks, used by StartChangeShowStrike and drained
        /// by ChangeShowStrike.
        /// </summary>
        private ConcurrentQueue<int> queue_ChangeShowStrike = new();
        #endregion

        public TQuoteOrderBoxViewModel()
        {
            // Registers the current ListMonth instance with its lock so it can be changed off the
            // UI thread; a collection assigned later through the setter is not registered by this
            // call.
            BindingOperations.EnableCollectionSynchronization(ListMonth, uiThreadLockObject_Month);
        }

        #region Service
        /// <summary>
        /// Unsubscribes every symbol first, then detaches all six handlers, mirroring SetService;
        /// the unsubscribe calls themselves run later on a background thread started by UnSubAll.
        /// </summary>
        public void UnsetService()
        {
            this.UnSubAll();
            OrderService.OnAccountUpdate -= OrderService_OnAccountUpdate;
            OrderService.OnPosition -= OrderService_OnPosition;
            OrderService.OnPositionRemove -= OrderService_OnPositionRemove;
            QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
            QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
            QuoteService.OnSetTopic -= QuoteService_OnSetTopic;
        }

        /// <summary>
        /// Handlers are attached before the topic subscriptions and the position query, so replies
        /// to those requests already reach this instance. Calling it twice without UnsetService
        /// attaches every handler twice, as C# events allow duplicate delegates.
        /// </summary>
        public void SetService()
        {
            OrderService.OnAccountUpdate += OrderService_OnAccountUpdate;
            OrderService.OnPosition += OrderService_OnPosition;
            OrderService.OnPositionRemove += OrderService_OnPositionRemove;
            QuoteService.OnQuoteData += QuoteService_OnQuoteData;
            QuoteService.OnGreeksData += QuoteService_OnGreeksData;
            QuoteService.OnSetTopic += QuoteService_OnSetTopic;

            QuoteService.TopicSub("App_ShortDollarGreeks");
            this.QuoteService.TopicSub("App_MarginIsInteger");

            // Builds the account list once now instead of waiting for the first account update
            // event.
            OrderService_OnAccountUpdate();
            this.QueryPosition();
        }

        /// <summary>
        /// Either topic triggers the same reload: on a new thread it waits one second, rereads
        /// ShortDollarGreeks from UserSetting.ini under the application root path, raises
        /// notifications on the order setting view model from that thread, and posts the per-row
        /// notifications for the order list to the UI thread.
        /// </summary>
        private void QuoteService_OnSetTopic(string topic, int param1, string param2, object param3)
        {
            if (topic == "App_ShortDollarGreeks" || topic == "App_MarginIsInteger") 
            {
                new Thread(() =>
                {
                    Thread.Sleep(1000);
                    Common.ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini");
                    view.orderSettingView.viewModel.DoNotify("DDeltaString");
                    view.orderSettingView.viewModel.DoNotify("PctDGammaString");
                    view.orderSettingView.viewModel.DoNotify("DVegaString");
                    view.orderSettingView.viewModel.DoNotify("DThetaString");
                    view.orderSettingView.viewModel.DoNotify("OrderCostString");
                    view.sync.Post(new SendOrPostCallback((_) =>
                    {
                        foreach (OrderListData orderListData in view.orderListView.viewModel.orderListDatas)
                        {
                            orderListData.DoNotify("DDeltaString");
                            orderListData.DoNotify("PctDGammaString");
                            orderListData.DoNotify("DVegaString");
                            orderListData.DoNotify("DThetaString");
                        }
                    }), null);
                }
                ).Start();
            }
        }

        /// <summary>
        /// Rebuilds the account combo box on the UI thread. Accounts are sorted by group type and
        /// display name, kept only when no class type is selected or when the account's order
        /// exchange matches the class exchange (exactly or as one part of a colon-separated list,
        /// so "A:B" matches "B") and it supports the class symbol type. Accounts of type "S" and
        /// FCM accounts whose group order type is not Internal are skipped, and a display name
        /// already in the list is not added again.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            this.view.sync.Post(new SendOrPostCallback((_) =>
            {
                // The selection is reset before refilling; it stays -1 only when IsLockAccount is
                // set and no account matches LockAccMask, or when no account passes the filters.
                this.view.orderSettingView.viewModel.SelectAccountIndex = -1;
                this.view.orderSettingView.viewModel.ListAccount.Clear();

                var list = this.OrderService.GetTradingAccount()
                    .OrderBy(x => x.AccountGroupType)
                    .ThenBy(x => x.DisplayName)
                    .ToList();

                bool need_lock = false;
                foreach (var tradingAccount in list)
                {
                    if (this.SelectedClassType == null ||
                        (tradingAccount.OrderExchange == this.SelectedClassType.ExchangeInfo.Code ||
                        tradingAccount.OrderExchange.Split(':').Contains(this.SelectedClassType.ExchangeInfo.Code)) &&
                        tradingAccount.SymbolTypeHashSet.Contains(this.SelectedClassType.SymbolType))
                    {
                        if (tradingAccount.AccountType != "S")
                        {
                            if (tradingAccount.AccountGroupType != AccountGroupType.FCM || tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.Internal)
                            {
                                var accAlias = tradingAccount.DisplayName;

                                var found = false;
                                foreach (var account in this.view.orderSettingView.viewModel.ListAccount)
                                {
                                    if (account.Content.ToString() == accAlias)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    var item = new ComboBoxItem();
                                    item.Tag = tradingAccount;
                                    item.Content = accAlias;
                                    this.view.orderSettingView.viewModel.ListAccount.Add(item);

                                    // Selection rule: with IsLockAccount only LockAccMask can
                                    // select; otherwise view.m_accMask is tried before
                                    // LastAccMask. Masks have the form "BrokerId-AccountId", and
                                    // when several accounts match, the last one in sort order is
                                    // selected.
                                    if (this.view.orderSettingView.viewModel.IsLockAccount)
                                    {
                                        if (this.view.orderSettingView.viewModel.LockAccMask == $"{tradingAccount.BrokerId}-{tradingAccount.AccountId}")
                                        {
                                            need_lock = true;
                                            this.view.orderSettingView.viewModel.SelectAccountIndex = this.view.orderSettingView.viewModel.ListAccount.IndexOf(item);
                                        }
                                    }
                                    else
                                    {
                                        if (!String.IsNullOrEmpty(this.view.m_accMask) && this.view.m_accMask == $"{tradingAccount.BrokerId}-{tradingAccount.AccountId}")
                                        {
                                            need_lock = true;
                                            this.view.orderSettingView.viewModel.SelectAccountIndex = this.view.orderSettingView.viewModel.ListAccount.IndexOf(item);
                                        }
                                        else if (this.view.orderSettingView.viewModel.LastAccMask == $"{tradingAccount.BrokerId}-{tradingAccount.AccountId}")
                                        {
                                            need_lock = true;
                                            this.view.orderSettingView.viewModel.SelectAccountIndex = this.view.orderSettingView.viewModel.ListAccount.IndexOf(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Falls back to the first account only when the box is not locked and no mask
                // matched.
                if (!this.view.orderSettingView.viewModel.IsLockAccount && !need_lock && this.view.orderSettingView.viewModel.ListAccount.Count > 0)
                {
                    this.view.orderSettingView.viewModel.SelectAccountIndex = 0;
                }
            }), null);

        }

        /// <summary>
        /// Asks for every position with empty filters; the answers arrive through
        /// OrderService_OnPosition, which must already be attached.
        /// </summary>
        public void QueryPosition()
        {
            TQuoteOrderBoxModule.OrderService.QueryPosition(String.Empty, String.Empty, String.Empty, null, String.Empty);
        }

        /// <summary>
        /// Drops the whole account entry from the net-quantity dictionary, whatever symbols are
        /// listed, and queues every loaded symbol so its displayed quantity is summed again without
        /// that account.
        /// </summary>
        private void OrderService_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            dict_acc_position.TryRemove(BrokerID + "-" + AccountID, out var _);
            foreach (var symbol in dict_symbol_data.Keys.ToList())
            {
                update_position_queue.Enqueue(symbol);
                StartPositionQueueWorker();
            }
        }

        /// <summary>
        /// Stores the latest quantities for one account and symbol; each value replaces the
        /// previous one rather than adding to it. The symbol is then queued so the worker
        /// recomputes its displayed total.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            string key = position.BrokerID + "-" + position.AccountID;
            if (!dict_acc_position.ContainsKey(key))
            {
                dict_acc_position[key] = new Dictionary<string, int>();
            }
            // Locked on the inner dictionary because UpdatePositionQty reads it under the same
            // lock from the worker thread.
            lock (dict_acc_position[key])
            {
                dict_acc_position[key][position.Symbol] = position.Quantity;
            }
            //借倉多
            if (!dict_acc_position_long.ContainsKey(key))
            {
                dict_acc_position_long[key] = new Dictionary<string, int>();
            }
            dict_acc_position_long[key][position.Symbol] = position.SumLongQty;
            //借倉空
            if (!dict_acc_position_short.ContainsKey(key))
            {
                dict_acc_position_short[key] = new Dictionary<string, int>();
            }
            dict_acc_position_short[key][position.Symbol] = position.SumShortQty;
            //今新買進
            if (!dict_acc_position_long_td.ContainsKey(key))
            {
                dict_acc_position_long_td[key] = new Dictionary<string, int>();
            }
            dict_acc_position_long_td[key][position.Symbol] = position.TodayLongQty;
            //今新賣出
            if (!dict_acc_position_short_td.ContainsKey(key))
            {
                dict_acc_position_short_td[key] = new Dictionary<string, int>();
            }
            dict_acc_position_short_td[key][position.Symbol] = position.TodayShortQty;
            //昨庫買進
            if (!dict_acc_position_long_yd.ContainsKey(key))
            {
                dict_acc_position_long_yd[key] = new Dictionary<string, int>();
            }
            dict_acc_position_long_yd[key][position.Symbol] = position.YdLongQty;
            //昨庫賣出
            if (!dict_acc_position_short_yd.ContainsKey(key))
            {
                dict_acc_position_short_yd[key] = new Dictionary<string, int>();
            }
            dict_acc_position_short_yd[key][position.Symbol] = position.YdShortQty;

            update_position_queue.Enqueue(position.Symbol);
            StartPositionQueueWorker();
        }

        /// <summary>
        /// Creates the worker on the first request and resumes the existing one afterwards; every
        /// enqueue of update_position_queue is followed by a call here.
        /// </summary>
        public void StartPositionQueueWorker()
        {
            if (worker_position == null)
            {
                worker_position = new Worker_UpdatePosition(this);
                worker_position.Start();
            }
            else
            {
                worker_position.Resume();
            }
        }

        /// <summary>
        /// Worker body: sleeps half a second so that a burst of position events is queued before
        /// draining, then calls UpdatePositionQty for every dequeued entry, duplicates included,
        /// until the queue is empty. Exceptions are logged and end this pass.
        /// </summary>
        public void GetUpdatePositionQueue(object state)
        {
            try
            {
                Thread.Sleep(500);
                while (true)
                {
                    if (!update_position_queue.TryDequeue(out string symbol))
                    {
                        break;
                    }
                    UpdatePositionQty(symbol);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// With a symbol, sums that symbol over the filtered accounts, for example 3 in one account
        /// and -1 in another gives 2, and writes the total to its OptionData and to the first
        /// order-list row with that symbol. With a null or empty symbol, every quantity is zeroed
        /// and then rebuilt from all filtered accounts.
        /// </summary>
        public void UpdatePositionQty(string Symbol = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(Symbol))
                {
                    int qty = 0;
                    foreach (var key in dict_acc_position.Keys.ToList())
                    {
                        // An account counts when the filter list is empty or contains its
                        // "BrokerID-AccountID" key.
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(key))
                        {
                            lock (dict_acc_position[key])
                            {
                                if (dict_acc_position[key].ContainsKey(Symbol))
                                {
                                    qty += dict_acc_position[key][Symbol];
                                }
                            }
                        }
                    }
                    if (dict_symbol_data.ContainsKey(Symbol))
                    {
                        dict_symbol_data[Symbol].PositionQty = qty;
                    }
                    // Only the first matching order-list row is updated because of the break;
                    // other rows with the same symbol keep their old quantity.
                    foreach (var c in view.orderListView.viewModel.orderListDatas)
                    {
                        if (c.Symbol == Symbol)
                        {
                            c.PositionQty = qty;
                            break;
                        }
                    }
                }
                else
                {
                    // Zeroing first means symbols that no filtered account holds end at 0 instead
                    // of keeping a stale total.
                    foreach (var symbol in dict_symbol_data.Keys.ToList())
                    {
                        dict_symbol_data[symbol].PositionQty = 0;
                    }
                    foreach (var c in view.orderListView.viewModel.orderListDatas)
                    {
                        c.PositionQty = 0;
                    }
                    Dictionary<string, int> dict = new Dictionary<string, int>();
                    foreach (string key in dict_acc_position.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(key))
                        {
                            lock (dict_acc_position[key])
                            {
                                foreach (var symbol in dict_acc_position[key].Keys.ToList())
                                {
                                    if (!dict.ContainsKey(symbol))
                                    {
                                        dict[symbol] = 0;
                                    }
                                    dict[symbol] += dict_acc_position[key][symbol];
                                }
                            }
                        }
                    }
                    foreach (string symbol in dict.Keys)
                    {
                        if (dict_symbol_data.ContainsKey(symbol))
                        {
                            dict_symbol_data[symbol].PositionQty = dict[symbol];
                        }
                        foreach (var c in view.orderListView.viewModel.orderListDatas)
                        {
                            if (c.Symbol == symbol)
                            {
                                c.PositionQty = dict[symbol];
                                break;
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
        /// Called after list_filter_account changes; the empty entry requests a full recompute
        /// through the worker instead of one symbol.
        /// </summary>
        public void DoFilterAccount()
        {
            update_position_queue.Enqueue("");
            StartPositionQueueWorker();
        }
        #endregion

        #region Quote
        /// <summary>
        /// Copies the greeks strings onto the OptionData of a loaded symbol and ignores symbols not
        /// in the chain. On first load it counts call updates until they reach half of
        /// dict_symbol_data.Count (calls plus puts, integer division), for example 20 for 20
        /// strikes, and then sets the scroll bar visibility once.
        /// </summary>
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (dict_symbol_data.TryGetValue(symbol, out var o))
            {
                o.IVString = greeks.ImpVolString;
                o.BIVString = greeks.BIVString;
                o.SIVString = greeks.SIVString;
                o.TimeValue = greeks.ExtValString;
                o.InnerValue = greeks.IntValString;
                o.TheoryString = greeks.TheoryString;
                o.DeltaString = greeks.DeltaString;
                o.GammaString = greeks.GammaString;
                o.VegaString = greeks.VegaString;
                o.ThetaString = greeks.ThetaString;

                if (this.first_time_greeks_coming)
                {
                    if (greeks.Symbol.Contains(".C."))
                    {
                        this.greeks_count++;
                    }
                }
                if (this.first_time_greeks_coming && this.greeks_count >= this.dict_symbol_data.Count / 2)
                {
                    this.first_time_greeks_coming = false;
                    this.view.tQuoteView.SetScrollBarVisibility();
                }

                // TDate is truncated to int; both setters ignore unchanged values, so
                // LeftDayString is rebuilt only when a day count actually changes.
                LeftDay1 = (int)greeks.TDate;
                LeftDay2 = greeks.CalendarDays;
            }
        }

        /// <summary>
        /// Prices arrive as integers scaled by 10^10, and long.MinValue means no price, for example
        /// 235000000000 becomes 23.5. A new underlying price recomputes the ATM, asks every
        /// order-list row to recalculate its greeks, and queues a recomputation of the totals. An
        /// option quote copies bid, ask and last onto its OptionData, using 0 for a missing price.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                if (m_underlying == symbol)
                {
                    if (quote.TradingPrice != long.MinValue)
                    {
                        m_targetPrice = ((decimal)quote.TradingPrice) / 10000000000;
                        // Comparing with the last handled price keeps repeated quotes with the
                        // same price from redoing ATM marking and greeks work.
                        if (this.old_tradingPrice != this.m_targetPrice)
                        {
                            this.old_tradingPrice = this.m_targetPrice;
                            this.SetATM();
                            foreach (var e in view.orderListView.viewModel.orderListDatas)
                            {
                                e.CalcOrderGreeks(0);
                            }
                            this.StartCalcOrderGreeks();
                        }
                    }
                }
                else
                {
                    if (dict_symbol_data.TryGetValue(symbol, out var o))
                    {
                        o.TradingPriceString = quote.TradingPriceString;
                        if (quote.TradingPrice != long.MinValue) { o.TradingPrice = ((decimal)quote.TradingPrice) / 10000000000; }
                        else { o.TradingPrice = 0; }
                        if (quote.Bid != long.MinValue) { o.Bid = ((decimal)quote.Bid) / 10000000000; }
                        else { o.Bid = 0; }
                        if (quote.Ask != long.MinValue) { o.Ask = ((decimal)quote.Ask) / 10000000000; }
                        else { o.Ask = 0; }
                        o.BidString = quote.BidString;
                        o.BidVolume = quote.BidVolume;
                        o.AskString = quote.AskString;
                        o.AskVolume = quote.AskVolume;

                        if (!this.already_set_count_down_column_min_width)
                        {
                            this.already_set_count_down_column_min_width = true;
                            this.view.tQuoteView.SetScrollBarVisibility();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
        #endregion


        #region CalcOrderGreeks
        /// <summary>
        /// Adds a token and then starts the worker on first use or resumes it; the token must be
        /// queued before the worker runs or CalcOrderGreeks will find nothing to do.
        /// </summary>
        public void StartCalcOrderGreeks()
        {
            this.queue_CalcOrderGreeks.Enqueue(1);
            if (this.worker_CalcOrderGreeks == null)
            {
                this.worker_CalcOrderGreeks = new Worker_CalcOrderGreeks(this);
                this.worker_CalcOrderGreeks.Start();
            }
            else
            {
                this.worker_CalcOrderGreeks.Resume();
            }
        }

        /// <summary>
        /// Worker body: when at least one token is queued, drains them all and writes the sums of
        /// DDelta, PctDGamma, DTheta and DVega over the checked order-list rows to the order
        /// setting view model; with no token it does nothing.
        /// </summary>
        public void CalcOrderGreeks()
        {
            try
            {
                #region CalcQueue
                if (queue_CalcOrderGreeks.Count > 0)
                {
                    while (queue_CalcOrderGreeks.Count > 0)
                    {
                        this.queue_CalcOrderGreeks.TryDequeue(out _);
                    }
                    decimal DDelta = 0;
                    decimal PctDGamma = 0;
                    decimal DTheta = 0;
                    decimal DVega = 0;
                    // ToList takes a snapshot so the loop body works on a fixed list while the
                    // order list may change on the UI thread.
                    foreach (var x in view.orderListView.viewModel.orderListDatas.ToList())
                    {
                        if (x.IsChecked)
                        {
                            DDelta += x.DDelta;
                            PctDGamma += x.PctDGamma;
                            DTheta += x.DTheta;
                            DVega += x.DVega;
                        }
                    }
                    view.orderSettingView.viewModel.DDelta = DDelta;
                    view.orderSettingView.viewModel.PctDGamma = PctDGamma;
                    view.orderSettingView.viewModel.DTheta = DTheta;
                    view.orderSettingView.viewModel.DVega = DVega;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Sums price times signed quantity times point value over checked rows and negates the
        /// result, so buys show as negative cost. Tags "10"/"1099" and any unlisted tag use the ask
        /// for side 1 and the bid otherwise; tags "11"/"1199" use the bid for side 1 and the ask
        /// otherwise. For example, buying 2 at an ask of "1.5" with point value 10000 adds 30000
        /// and shows -30000.
        /// </summary>
        public void CalcOrderCost()
        {
            decimal CurrCost = 0;
            foreach (var orderListData in view.orderListView.viewModel.orderListDatas.ToList())
            {
                if (orderListData.IsChecked)
                {
                    var pv = Common.GetPointValue(orderListData.Symbol);
                    string tradingPriceString = "";
                    if (orderListData.OrderTypeTag == "10" || orderListData.OrderTypeTag == "1099")
                    {
                        if (orderListData.Side == 1)
                        {
                            tradingPriceString = orderListData.AskString;
                        }
                        else
                        {
                            tradingPriceString = orderListData.BidString;
                        }
                    }
                    else if (orderListData.OrderTypeTag == "11" || orderListData.OrderTypeTag == "1199")
                    {
                        if (orderListData.Side == 1)
                        {
                            tradingPriceString = orderListData.BidString;
                        }
                        else
                        {
                            tradingPriceString = orderListData.AskString;
                        }
                    }
                    else
                    {
                        tradingPriceString = orderListData.TradingPriceString;
                        if (orderListData.Side == 1)
                        {
                            tradingPriceString = orderListData.AskString;
                        }
                        else
                        {
                            tradingPriceString = orderListData.BidString;
                        }
                    }
                    decimal tradingPrice = 0;
                    // A row whose chosen price string does not parse, such as an empty string,
                    // adds nothing to the cost.
                    if (decimal.TryParse(tradingPriceString, out tradingPrice))
                    {
                        // Side 1 counts the quantity as positive, side 2 as negative, and any
                        // other side as 0, so such a row adds nothing even though a price was
                        // chosen.
                        int sideSign = 0;
                        if (orderListData.Side == 1) sideSign = orderListData.OrderQty;
                        if (orderListData.Side == 2) sideSign = -1 * orderListData.OrderQty;
                        CurrCost += tradingPrice * sideSign * pv;
                    }
                }
            }
            CurrCost = -CurrCost;
            view.orderSettingView.viewModel.OrderCost = CurrCost;
        }
        #endregion

        #region 選月份：切換月份
        /// <summary>
        /// Selecting a month by index: an unchanged value is ignored, a negative value only stores
        /// the index, and any index of 0 or more sets SelectedMonth, rebuilds the chain through
        /// GetSymbols on the calling thread, and posts the window tag as the class name plus the
        /// month without its first two characters.
        /// </summary>
        int _MonthIndex = -1;
        public int MonthIndex
        {
            get { return _MonthIndex; }
            set
            {
                if (_MonthIndex == value) return;
                SetProperty(ref _MonthIndex, value);
                if (_MonthIndex >= 0)
                {
                    SelectedMonth = ListMonth[_MonthIndex];
                    GetSymbols();
                    this.view.sync.Post(new SendOrPostCallback((_) =>
                    {
                        if (this.SelectedClassType != null)
                        {
                            this.view.Tag = this.SelectedClassType.Name + " " + this.SelectedMonth.Substring(2);
                        }
                    }), null);
                }
            }
        }

        ObservableCollection<string> _ListMonth = new ObservableCollection<string>();
        public ObservableCollection<string> ListMonth
        {
            get { return _ListMonth; }
            set
            {
                if (_ListMonth == value) return;
                SetProperty(ref _ListMonth, value);
            }
        }

        /// <summary>
        /// Clears ListMonth and refills it from SelectedClassType.MonthList with synchronous Send
        /// calls, so the list is complete when this returns. A month passed in view.m_month is
        /// selected once and then cleared, and otherwise the first month is chosen, which only
        /// happens while MonthIndex is still negative because clearing ListMonth does not change
        /// MonthIndex.
        /// </summary>
        public void GetMonthList()
        {
            this.view.sync.Send(new SendOrPostCallback((_) =>
            {
                ListMonth.Clear();
            }), null);

            if (this.SelectedClassType != null)
            {
                var list = this.SelectedClassType.MonthList;
                this.view.sync.Send(new SendOrPostCallback((_) =>
                {
                    try
                    {
                        foreach (var x in list)
                        {
                            ListMonth.Add(x);
                            if (!String.IsNullOrEmpty(this.view.m_month))
                            {
                                if (x == this.view.m_month)
                                {
                                    // Setting MonthIndex here runs GetSymbols immediately, on the
                                    // UI thread inside this Send callback.
                                    MonthIndex = ListMonth.IndexOf(x);
                                    this.view.m_month = "";
                                }
                            }
                        }
                        if (ListMonth.Count > 0 && MonthIndex < 0)
                        {
                            MonthIndex = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(this, ex);
                    }
                }), null);
            }
        }
        

        /// <summary>
        /// Empties the per-month symbol and strike maps and point values; setting LeftDay1,
        /// LeftDay2 and EndDateString also pushes the reset values to the quote view model. The
        /// bound row collections are cleared separately by GetSymbols on the UI thread.
        /// </summary>
        private void ClearData()
        {
            commonLogs.Debug(this, $"[ClearData] start");
            try
            {
                this.m_symbol = "";
                this.list_symbol.Clear();
                this.list_strike.Clear();
                this.dict_strike_symbol.Clear();
                this.strike_strikePrice_map.Clear();
                this.dict_symbol_data.Clear();
                this.dict_symbol_priceData.Clear();
                this.dict_priceData.Clear();
                this.dict_optionDataC.Clear();
                this.dict_optionDataP.Clear();
                this.m_pointValue_option = 0;
                this.m_pointValue_underlying = 0;
                this.LeftDay1 = -1;
                this.LeftDay2 = -1;
                this.EndDateString = "";
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the chain for the selected class and month: it unsubscribes and clears
        /// synchronously, then, unless the class and month key is unchanged, a new thread builds
        /// strikes, rows and subscriptions, queues ChangeShowStrike, recomputes all positions, and
        /// posts any preselected contracts from the view. If the class has no symbols or the month
        /// has no call, an indexer throws and the thread's catch logs it, leaving no rows.
        /// </summary>
        private void GetSymbols()
        {
            try
            {
                Logger.Debug(this, $"[GetSymbols] start");

                this.UnSubAll();
                this.ClearData();
                this.view.orderListView.viewModel.ClearData();
                this.view.tQuoteView.viewModel.ClearData();

                if (this.SelectedClassType != null)
                {
                    if (this.m_classTypeCode_month == this.SelectedClassType.Code + "," + this.SelectedMonth)
                    {
                        return;
                    }
                    this.m_classTypeCode_month = this.SelectedClassType.Code + "," + this.SelectedMonth;

                    new Thread(() => {
                        try
                        {
                            this.view.sync.Post(new SendOrPostCallback((_) =>
                            {
                                try
                                {
                                    this.priceDatas.Clear();
                                    this.optionDatas_call.Clear();
                                    this.optionDatas_put.Clear();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(this, ex);
                                }
                            }), null);

                            // The first symbol of the class, whatever its month, seeds the order
                            // setting view.
                            List<SymbolInfoBase> list = this.SelectedClassType.SymbolInfoDictionary.Values.ToList();
                            this.view.orderSettingView.SetSymbol(list[0].Symbol);
                            decimal PRIADJ_div = 0;
                            decimal PRIADJ_div2 = 0;
                            // Finds two values of the instrument-info field that is also used as
                            // point value: PRIADJ_div from a symbol with a SetPRIADJ value and
                            // PRIADJ_div2 from one without. Later symbols overwrite each value
                            // until both are positive, and then the loop stops.
                            foreach (var x in list)
                            {
                                if (PRIADJ_div > 0 && PRIADJ_div2 > 0)
                                {
                                    break;
                                }
                                var PRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", x.Symbol);
                                var value = TCoreAPI.Util.GetSingleInstrumentInfo("6", x.Symbol);
                                decimal divisor = 0;
                                decimal.TryParse(value, out divisor);
                                if (PRIADJ != "")
                                {
                                    PRIADJ_div = divisor;
                                }
                                else
                                {
                                    PRIADJ_div2 = divisor;
                                }
                            }
                            // Price decimals come from the underlying tick size text: "0.001"
                            // gives 3, "1" gives 0, and a leading dot such as ".5" also gives 0
                            // because the dot must be past index 0.
                            int PriceDecimals = 0;
                            var tick = TCoreAPI.Util.GetInstrumentInfo(TCoreAPI.Util.GetUnderlying(list[0].Symbol)).TickSize;
                            if (tick.IndexOf('.') > 0)
                            {
                                tick = tick.Substring(tick.IndexOf('.') + 1);
                                PriceDecimals = tick.Length;
                            }
                            foreach (var x in list)
                            {
                                // Only calls of the selected month create strikes; each call also
                                // adds its put symbol, built by replacing ".C." with ".P.", so
                                // puts are never read from the list itself.
                                if (x is OptionSymbolInfo oSymbol && oSymbol.Month == this.SelectedMonth && oSymbol.CallPutType == CallPutTypeEnum.Call)
                                {
                                    this.list_symbol.Add(oSymbol.Symbol);
                                    this.list_symbol.Add(oSymbol.Symbol.Replace(".C.", ".P."));
                                    // A strike that does not parse becomes 0.
                                    decimal.TryParse(oSymbol.Strike, out var strikes);
                                    decimal strike = strikes;
                                    string PRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", oSymbol.Symbol);
                                    if (!String.IsNullOrEmpty(PRIADJ))
                                    {
                                        if (oSymbol.ExchangeInfo.Code == "SSE" || oSymbol.ExchangeInfo.Code == "SZSE")
                                        {
                                            this.SetPRIADJ = PRIADJ;
                                            if (PRIADJ_div > 0 && PRIADJ_div2 > 0)
                                            {
                                                // Snaps an adjusted strike onto the price grid: it
                                                // is scaled by div2/div, rounded to PriceDecimals
                                                // away from zero, and scaled back. For example, with
                                                // strike 2.2001, div 11000, div2 10000 and 3
                                                // decimals, 2.2001/1.1 = 2.00009 rounds to 2.000 and
                                                // returns as 2.2.
                                                strike = Math.Round(strikes * PRIADJ_div2 / PRIADJ_div, PriceDecimals, MidpointRounding.AwayFromZero) * PRIADJ_div / PRIADJ_div2;
                                            }
                                            this.list_SetPRIADJ_price.Add(strike);
                                        }
                                    }
                                    this.list_strike.Add(strike);
                                    this.dict_strike_symbol[strike] = oSymbol.Symbol;
                                    
                                    var e = oSymbol.ExchangeInfo.Code;
                                    if (PRIADJ != "")
                                    {
                                        if (e == "SSE" || e == "SZSE")
                                        {
                                            // The display text keeps the unrounded strike and
                                            // appends the SetPRIADJ value, so the adjusted row
                                            // stays distinguishable from a plain strike near it.
                                            this.strike_strikePrice_map[strike] = strikes.ToString() + PRIADJ;
                                        }
                                        else
                                        {
                                            this.strike_strikePrice_map[strike] = strikes.ToString();
                                        }
                                    }
                                    else
                                    {
                                        this.strike_strikePrice_map[strike] = strikes.ToString();
                                    }
                                    // Point value, reference symbol and end date come from the
                                    // first non-adjusted call; a failed parse leaves the point
                                    // value at 0, so the next non-adjusted call tries again.
                                    if (this.m_pointValue_option == 0 && PRIADJ == "")
                                    {
                                        decimal.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", oSymbol.Symbol), out this.m_pointValue_option);
                                        Logger.Debug(this, "[GetSymbols] m_pointValue_option=" + this.m_pointValue_option);
                                        this.m_symbol = oSymbol.Symbol;
                                        string endDate = TCoreAPI.Util.GetExpirationDate(this.m_symbol);
                                        try
                                        {
                                            // An eight-character expiration such as ABCDEFGH is
                                            // shown as ABCD/EF/GH; a shorter value throws inside
                                            // the try, and the raw text is kept.
                                            endDate = endDate.Substring(0, 4) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                                        }
                                        catch
                                        {

                                        }
                                        this.EndDateString = endDate;
                                    }
                                }
                            }
                            if (!String.IsNullOrEmpty(SetPRIADJ)) { this.ShowSetPriADJVisibility = Visibility.Visible; }
                            else { this.ShowSetPriADJVisibility = Visibility.Collapsed; }


                            // Sorting is required before any index work; the initial ATM is the
                            // middle element, index 4 of 9 strikes or index 5 of 10, and atm_type
                            // 0 marks it as an exact strike.
                            this.list_strike.Sort();
                            this.m_atmPrice = this.list_strike[this.list_strike.Count / 2];
                            this.atm_type = 0;
                            // For each strike, one PriceData and two OptionData objects are
                            // registered in every lookup dictionary, so the call dictionary, put
                            // dictionary and price dictionary always share the same keys. Point
                            // values are parsed as int, and a non-integer text leaves the default.
                            foreach (var x in this.list_strike.ToList())
                            {
                                var p = new PriceData(this);
                                p.Price = x;
                                p.Symbol_Call = dict_strike_symbol[x];
                                p.Symbol_Put = dict_strike_symbol[x].Replace(".C.", ".P.");

                                this.dict_priceData[x] = p;
                                this.dict_symbol_priceData[p.Symbol_Call] = p;
                                this.dict_symbol_priceData[p.Symbol_Put] = p;

                                var o = new OptionData(this);
                                o.Price = x;
                                o.Symbol = dict_strike_symbol[x];
                                if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", o.Symbol), out var callPointValue))
                                {
                                    o.PointValue = callPointValue;
                                };
                                this.dict_symbol_data[o.Symbol] = o;
                                this.dict_optionDataC[x] = o;

                                var po = new OptionData(this);
                                po.Price = x;
                                po.Symbol = dict_strike_symbol[x].Replace(".C.", ".P.");
                                if (int.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("6", po.Symbol), out var putPointValue))
                                {
                                    po.PointValue = putPointValue;
                                };
                                this.dict_symbol_data[po.Symbol] = po;
                                this.dict_optionDataP[x] = po;
                            }

                            // Queued before subscribing so the first visible window is built from
                            // the strike list just completed.
                            this.StartChangeShowStrike();

                            // Each symbol is subscribed once, under the view's hash code as
                            // subscriber id, which is the same id UnSubAll uses to unsubscribe.
                            // Holding the lock keeps a running UnSubAll thread from unsubscribing
                            // a symbol added here.
                            lock (this.list_sub_symbol)
                            {
                            foreach (var symbol in this.list_symbol)
                            {
                                if (!this.list_sub_symbol.Contains(symbol))
                                {
                                    this.list_sub_symbol.Add(symbol);
                                    this.QuoteService.SubSymbolEx(symbol, this.view.GetHashCode().ToString());
                                    this.QuoteService.SubGreeksEx(symbol, this.view.GetHashCode().ToString(), "");
                                }
                            }

                            if (this.list_symbol.Count > 0)
                            {
                                // The underlying is derived from the first call symbol and
                                // subscribed too, since its quotes drive SetATM through
                                // m_targetPrice.
                                this.m_underlying = TCoreAPI.Util.GetUnderlying_G(this.list_symbol[0]);
                                if (!String.IsNullOrEmpty(this.m_underlying))
                                {
                                    if (!this.list_sub_symbol.Contains(this.m_underlying))
                                    {
                                        this.list_sub_symbol.Add(this.m_underlying);
                                        this.QuoteService.SubSymbolEx(this.m_underlying, this.view.GetHashCode().ToString());
                                        this.QuoteService.SubGreeksEx(this.m_underlying, this.view.GetHashCode().ToString(), "");
                                    }
                                }
                                if (this.m_underlying_G != this.m_underlying)
                                {
                                    if (!String.IsNullOrEmpty(this.m_underlying_G))
                                    {
                                        if (!this.list_sub_symbol.Contains(this.m_underlying_G))
                                        {
                                            this.list_sub_symbol.Add(this.m_underlying_G);
                                            this.QuoteService.SubSymbolEx(this.m_underlying_G, this.view.GetHashCode().ToString());
                                            this.QuoteService.SubGreeksEx(this.m_underlying_G, this.view.GetHashCode().ToString(), "");
                                        }
                                    }
                                }
                            }
                            }

                            // Called with no symbol, so every quantity for the new chain is
                            // rebuilt from the stored positions.
                            this.UpdatePositionQty();

                            this.view.sync.Post(new SendOrPostCallback((_) =>
                            {
                                #region 看有沒有從外部過來要選 Call 或是 Put
                                try
                                {
                                    // view.m_SymbolList is comma-separated entries of the form
                                    // symbol|side|orderType|timeInForce|qty|posQty|selected.
                                    // Missing fields default to side 1, quantity 1, position
                                    // quantity 0 and selected, and only "0" unselects; for example
                                    // "S|2|11||3" becomes a sell with tag "11", empty time in
                                    // force and quantity 3. Unknown symbols are skipped, a side
                                    // other than 1 or 2 adds the contract but checks no box, and
                                    // the string is cleared so it applies once.
                                    if (!String.IsNullOrEmpty(this.view.m_SymbolList))
                                    {
                                        var entries = this.view.m_SymbolList.Split(',');
                                        foreach (var x in entries)
                                        {
                                            var fields = x.Split('|');
                                            var symbol = fields[0];
                                            var side_str = fields.Length > 1 ? fields[1] : "";
                                            int side = 1;
                                            if (Int32.TryParse(side_str, out var parsedSide))
                                            {
                                                side = parsedSide;
                                            }
                                            var OrderTypeTag = fields.Length > 2 ? fields[2] : "";
                                            var TimeInForceTag = fields.Length > 3 ? fields[3] : "";
                                            var letQty_str = fields.Length > 4 ? fields[4] : "";
                                            int letQty = 1;
                                            if (Int32.TryParse(letQty_str, out var parsedQty))
                                            {
                                                letQty = parsedQty;
                                            }
                                            var letPosQty_str = fields.Length > 5 ? fields[5] : "";
                                            int letPosQty = 0;
                                            if (Int32.TryParse(letPosQty_str, out var parsedPosQty))
                                            {
                                                letPosQty = parsedPosQty;
                                            }
                                            var IsSelected_Str = fields.Length > 6 ? fields[6] : "";
                                            var IsSelected = true;
                                            if (IsSelected_Str == "0")
                                            {
                                                IsSelected = false;
                                            }

                                            if (!String.IsNullOrEmpty(symbol))
                                            {
                                                if (dict_symbol_data.TryGetValue(symbol, out var od))
                                                {
                                                    this.view.orderListView.viewModel.AddContract(od, side, OrderTypeTag, TimeInForceTag, letQty, letPosQty, IsSelected);
                                                }
                                            }

                                            if (this.dict_symbol_priceData.TryGetValue(symbol, out var p))
                                            {
                                                if (symbol.Contains(".C."))
                                                {
                                                    if (side == 1)
                                                    {
                                                        p.IsChecked_Call_Buy = true;
                                                    }
                                                    else if (side == 2)
                                                    {
                                                        p.IsChecked_Call_Sell = true;
                                                    }
                                                }
                                                else if (symbol.Contains(".P."))
                                                {
                                                    if (side == 1)
                                                    {
                                                        p.IsChecked_Put_Buy = true;
                                                    }
                                                    else if (side == 2)
                                                    {
                                                        p.IsChecked_Put_Sell = true;
                                                    }
                                                }
                                            }
                                        }
                                        this.view.m_SymbolList = "";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(this, ex);
                                }
                                #endregion
                            }), null);
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Takes a snapshot of the subscribed symbols and clears the list under the lock at once,
        /// so GetSymbols can start subscribing again right away. A new thread then unsubscribes
        /// each snapshot symbol, skipping any that was added back to list_sub_symbol in the
        /// meantime.
        /// </summary>
        private void UnSubAll()
        {
            List<string> list_unsub;
            lock (this.list_sub_symbol)
            {
                list_unsub = this.list_sub_symbol.ToList();
                this.list_sub_symbol.Clear();
            }
            new Thread(() =>
            {
                try
                {
                    lock (this.list_sub_symbol)
                    {
                        foreach (var x in list_unsub)
                        {
                            if (this.list_sub_symbol.Contains(x)) continue;
                            this.QuoteService.UnSubSymbolEx(x, this.view.GetHashCode().ToString());
                            this.QuoteService.UnSubGreeksEx(x, this.view.GetHashCode().ToString(), "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }).Start();
        }

        /// <summary>
        /// Marks the ATM row and chooses the ATM strike. The strikes considered are all of
        /// list_strike when ShowSetPRIADJ is true and otherwise the non-adjusted ones. With an
        /// underlying price, an exact match is painted DarkOrange (atm_type 0), and a price between
        /// two strikes paints both with the view brushes and makes the lower one the ATM (atm_type
        /// 1). Without a price the middle strike is used. A changed ATM or type queues
        /// ChangeShowStrike, and the first call or go_atm scrolls to it.
        /// </summary>
        public void SetATM()
        {
            try
            {
                decimal atm_price = this.m_atmPrice;
                int atm_type = 0;
                bool go_atm = false;
                List<decimal> list_strike2 = new List<decimal>();
                if (this.ShowSetPRIADJ)
                {
                    list_strike2 = this.list_strike.ToList();
                }
                else
                {
                    foreach (var x in this.list_strike)
                    {
                        if (!this.list_SetPRIADJ_price.Contains(x))
                        {
                            list_strike2.Add(x);
                        }
                    }
                }
                // For example, with strikes 20, 22.5 and 25, a price of 23 makes 22.5 the ATM with
                // type 1 and a price of 22.5 gives type 0. A price below the lowest or above the
                // highest strike matches nothing, and the previous ATM is kept.
                if (this.m_targetPrice > 0)
                {
                    for (int i = 0; i < list_strike2.Count; i++)
                    {
                        decimal K1 = 0;
                        decimal K2 = 0;
                        // On the last index K2 equals K1, so only an exact match is possible
                        // there.
                        if (i < list_strike2.Count - 1)
                        {
                            K1 = list_strike2[i];
                            K2 = list_strike2[i + 1];
                        }
                        else
                        {
                            K1 = list_strike2[i];
                            K2 = list_strike2[i];
                        }
                        if (K1 == this.m_targetPrice)
                        {
                            this.dict_priceData[K1].PriceBG = Brushes.DarkOrange;
                            if (atm_price == long.MinValue) go_atm = true;
                            atm_price = K1;
                            atm_type = 0;
                        }
                        else if (K1 < this.m_targetPrice && K2 > this.m_targetPrice)
                        {
                            var p1 = dict_priceData[K1];
                            var p2 = dict_priceData[K2];
                            p1.PriceBG = TQuoteView.brush1;
                            p2.PriceBG = TQuoteView.brush2;
                            p1.PriceFG = Brushes.White;
                            p2.PriceFG = Brushes.White;
                            if (atm_price == long.MinValue) go_atm = true;
                            atm_price = K1;
                            atm_type = 1;
                            // Skips the upper strike of the bracket so the next step does not
                            // repaint it light gray.
                            i++;
                        }
                        else
                        {
                            if (this.dict_priceData.ContainsKey(K1))
                            {
                                var p = this.dict_priceData[K1];
                                p.PriceBG = Brushes.LightGray;
                                p.PriceFG = Brushes.Black;
                            }
                        }
                    }
                }
                else
                {
                    // With an empty strike list this indexer throws and the catch below logs it.
                    atm_price = list_strike2[list_strike2.Count() / 2];
                    for (var i = 0; i < list_strike2.Count; i++)
                    {
                        var strike = list_strike2[i];
                        if (strike == atm_price)
                        {
                            this.dict_priceData[strike].PriceBG = Brushes.DarkOrange;
                            if (atm_price == long.MinValue) go_atm = true;
                            atm_price = strike;
                            atm_type = 0;
                        }
                        else
                        {
                            if (this.dict_priceData.ContainsKey(strike))
                            {
                                var p = this.dict_priceData[strike];
                                p.PriceBG = Brushes.LightGray;
                                p.PriceFG = Brushes.Black;
                            }
                        }
                    }
                }

                // ChangeShowStrike also calls SetATM when it finishes; because a new window is
                // queued only when the strike or type changed, the two calls settle instead of
                // looping.
                if (atm_price != this.m_atmPrice || this.atm_type != atm_type)
                {
                    this.m_atmPrice = atm_price;
                    this.atm_type = atm_type;
                    this.StartChangeShowStrike();
                }

                if (go_atm || this.firstTimeGoATM)
                {
                    firstTimeGoATM = false;
                    this.GoATM();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Scrolls the grid so the ATM row is centered. ContextIdle priority lets the dispatcher
        /// finish pending higher-priority work, such as rows just added, before the scroll runs;
        /// nothing happens while m_atmPrice is 0 or below.
        /// </summary>
        public void GoATM()
        {
            try
            {
                if (this.m_atmPrice > 0)
                {
                    this.view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            if (this.dict_priceData.TryGetValue(this.m_atmPrice, out var p))
                            {
                                this.view.tQuoteView.dataGrid_Price.ScrollToCenterOfView(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Adds a token and starts or resumes the worker, the same pattern as StartCalcOrderGreeks.
        /// </summary>
        public void StartChangeShowStrike()
        {
            this.queue_ChangeShowStrike.Enqueue(1);
            if (this.worker_ChangeShowStrike == null)
            {
                this.worker_ChangeShowStrike = new Worker_ChangeShowStrike(this);
                this.worker_ChangeShowStrike.Start();
            }
            else
            {
                this.worker_ChangeShowStrike.Resume();
            }
        }

        /// <summary>
        /// Worker body: when tokens are queued, drains them and computes the index range of
        /// list_strike to show around the ATM. The matching rows are collected on this thread, and
        /// then a posted UI callback removes rows outside the range and inserts missing ones in
        /// strike order, at the same index in all three collections, before resetting the scroll
        /// and re-running SetATM.
        /// </summary>
        public void ChangeShowStrike()
        {
            try
            {
                if (queue_ChangeShowStrike.Count > 0)
                {
                    while (queue_ChangeShowStrike.Count > 0)
                    {
                        this.queue_ChangeShowStrike.TryDequeue(out _);
                    }
                    List<string> list_temp = new List<string>();
                    if (m_atmPrice != 0 && m_atmPrice != long.MinValue)
                    {
                        int atm_index = list_strike.IndexOf(m_atmPrice);
                        int min_index = 0;
                        int max_index = list_strike.Count - 1;
                        // With adjusted strikes shown, the window is n strikes on each side of the
                        // ATM, plus one below for type 1 because the price lies above the ATM
                        // strike. For example, with 11 strikes, ATM index 5, n = 3 and type 1, the
                        // range is 2 to 9. A count of 0 or less keeps the whole list.
                        if (this.ShowSetPRIADJ)
                        {
                            if (this.view.tQuoteView.m_show_strike_count > 0)
                            {
                                min_index = atm_index - this.view.tQuoteView.m_show_strike_count; //atm上面n個
                                max_index = atm_index + this.view.tQuoteView.m_show_strike_count; //atm下面n個
                                if (this.atm_type == 1) max_index++;
                            }
                        }
                        else
                        {
                            // With adjusted strikes hidden, the loops walk outward from the ATM
                            // and count only non-adjusted strikes, so the bounds move past hidden
                            // strikes until n visible ones (n + 1 above for type 1) are covered.
                            int count = 0;
                            for (int i = 1; i < atm_index; i++)
                            {
                                var x = list_strike[atm_index - i];
                                if (!list_SetPRIADJ_price.Contains(x))
                                {
                                    min_index = atm_index - i;
                                    count++;
                                }
                                if (count == this.view.tQuoteView.m_show_strike_count)
                                {
                                    break;
                                }
                            }
                            count = 0;
                            for (int i = 1; i < list_strike.Count - atm_index; i++)
                            {
                                var x = list_strike[atm_index + i];
                                if (!list_SetPRIADJ_price.Contains(x))
                                {
                                    max_index = atm_index + i;
                                    count++;
                                }
                                if (this.atm_type == 1)
                                {
                                    if (count == this.view.tQuoteView.m_show_strike_count + 1)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (count == this.view.tQuoteView.m_show_strike_count)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Clamping keeps both bounds inside list_strike when the ATM is near
                        // either end.
                        if (min_index < 0)
                        {
                            min_index = 0;
                        }
                        if (max_index > list_strike.Count - 1)
                        {
                            max_index = list_strike.Count - 1;
                        }
                        var list_price_data = new List<PriceData>();
                        var list_option_data_c = new List<OptionData>();
                        var list_option_data_p = new List<OptionData>();
                        for (int i = min_index; i <= max_index; i++)
                        {
                            decimal z = list_strike[i];
                            // Hidden adjusted strikes inside the range are skipped, so the three
                            // row lists stay the same length and in the same strike order.
                            if (this.ShowSetPRIADJ || !this.list_SetPRIADJ_price.Contains(z))
                            {
                                if (dict_priceData.ContainsKey(z))
                                {
                                    var p = dict_priceData[z];
                                    list_price_data.Add(p);
                                }
                                if (dict_optionDataC.ContainsKey(z))
                                {
                                    var p = dict_optionDataC[z];
                                    list_option_data_c.Add(p);
                                    if (!list_temp.Contains(p.Symbol)) { list_temp.Add(p.Symbol); }
                                }
                                if (dict_optionDataP.ContainsKey(z))
                                {
                                    var p = dict_optionDataP[z];
                                    list_option_data_p.Add(p);
                                    if (!list_temp.Contains(p.Symbol)) { list_temp.Add(p.Symbol); }
                                }
                            }
                        }


                        #region 先處理價格資料
                        this.view.sync.Post(new SendOrPostCallback((_) =>
                        {
                            try
                            {
                                foreach (var x in priceDatas.ToList().Cast<PriceData>())
                                {
                                    if (x != null && !list_price_data.Contains(x))
                                    {
                                        priceDatas.Remove(x);
                                    }
                                }
                                foreach (var x in optionDatas_call.ToList().Cast<OptionData>())
                                {
                                    if (x != null && !list_option_data_c.Contains(x))
                                    {
                                        optionDatas_call.Remove(x);
                                    }
                                }
                                foreach (var x in optionDatas_put.ToList().Cast<OptionData>())
                                {
                                    if (x != null && !list_option_data_p.Contains(x))
                                    {
                                        optionDatas_put.Remove(x);
                                    }
                                }

                                // An empty grid is filled in order; otherwise each missing row
                                // goes before the first shown row with a higher price, or after
                                // the last one. For example, with 20 and 22.5 shown, 25 is
                                // inserted at index 2 and 17.5 at index 0.
                                if (priceDatas.Count == 0)
                                {
                                    for (int i = 0; i < list_price_data.Count; i++)
                                    {
                                        var x = list_price_data[i];
                                        var xc = list_option_data_c[i];
                                        var xp = list_option_data_p[i];
                                        priceDatas.Add(x);
                                        optionDatas_call.Add(xc);
                                        optionDatas_put.Add(xp);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < list_price_data.Count; i++)
                                    {
                                        var x = list_price_data[i];
                                        var xc = list_option_data_c[i];
                                        var xp = list_option_data_p[i];
                                        if (!priceDatas.Contains(x))
                                        {
                                            for (int p = 0; p < priceDatas.Count; p++)
                                            {
                                                if (priceDatas[p].Price > x.Price)
                                                {
                                                    priceDatas.Insert(p, x);
                                                    optionDatas_call.Insert(p, xc);
                                                    optionDatas_put.Insert(p, xp);
                                                    break;
                                                }
                                                else if (p == priceDatas.Count - 1)
                                                {
                                                    priceDatas.Insert(p + 1, x);
                                                    optionDatas_call.Insert(p + 1, xc);
                                                    optionDatas_put.Insert(p + 1, xp);
                                                    break;
                                                }
                                                else
                                                {
                                                    if (priceDatas[p].Price < x.Price && priceDatas[p + 1].Price > x.Price)
                                                    {
                                                        priceDatas.Insert(p + 1, x);
                                                        optionDatas_call.Insert(p + 1, xc);
                                                        optionDatas_put.Insert(p + 1, xp);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // SetATM runs after the rows exist so the colors are applied to
                                // the rows now shown.
                                this.view.tQuoteView.SetCallPutScrollToBegining();
                                this.SetATM();
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }), null);
                        #endregion

                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion


        #region 選:商品類型
        private ClassTypeInfo _SelectedClassType;
        /// <summary>
        /// A class type change rebuilds the account list, because its filter uses the class
        /// exchange and symbol type; the month list is loaded separately through GetMonthList.
        /// </summary>
        public ClassTypeInfo SelectedClassType
        {
            get { return _SelectedClassType; }
            set
            {
                if (_SelectedClassType == value) return;
                SetProperty(ref _SelectedClassType, value);
                this.OrderService_OnAccountUpdate();
            }
        }
        /// <summary>
        /// Set by the MonthIndex setter, then compared by GetSymbols with the class code to decide
        /// whether a rebuild is needed.
        /// </summary>
        public string SelectedMonth { get; set; }
        #endregion

        #region ShowSetPriADJ
        private Visibility _ShowSetPriADJVisibility = Visibility.Collapsed;
        public Visibility ShowSetPriADJVisibility
        {
            get { return _ShowSetPriADJVisibility; }
            set
            {
                if (_ShowSetPriADJVisibility == value) return;
                SetProperty(ref _ShowSetPriADJVisibility, value);
            }
        }
        private bool _ShowSetPRIADJ = true;
        /// <summary>
        /// Defaults to true, so adjusted strikes are shown. Changing it does not recompute anything
        /// by itself; SetATM and ChangeShowStrike read it the next time they run.
        /// </summary>
        public bool ShowSetPRIADJ
        {
            get { return _ShowSetPRIADJ; }
            set
            {
                if (_ShowSetPRIADJ == value) return;
                SetProperty(ref _ShowSetPRIADJ, value);
            }
        }
        #endregion

        #region 看LeftDay要呈現的資訊
        private string _EndDateString = "";
        /// <summary>
        /// Each change is also copied to the quote view model, so view must be set before ClearData
        /// or GetSymbols assigns it.
        /// </summary>
        public string EndDateString
        {
            get { return _EndDateString; }
            set
            {
                if (_EndDateString == value) return;
                SetProperty(ref _EndDateString, value);
                view.tQuoteView.viewModel.EndDateString = _EndDateString;
            }
        }

        private int _LeftDay1 = -1;
        /// <summary>
        /// -1 means no value; set from greeks TDate, and every change rebuilds LeftDayString.
        /// </summary>
        public int LeftDay1
        {
            get { return _LeftDay1; }
            set
            {
                if (_LeftDay1 == value) return;
                SetProperty(ref _LeftDay1, value);
                UpdateLeftDay();
            }
        }

        private int _LeftDay2 = -1;
        /// <summary>
        /// Set from greeks CalendarDays; same -1 default and rebuild rule as LeftDay1.
        /// </summary>
        public int LeftDay2
        {
            get { return _LeftDay2; }
            set
            {
                if (_LeftDay2 == value) return;
                SetProperty(ref _LeftDay2, value);
                UpdateLeftDay();
            }
        }

        /// <summary>
        /// LeftDayType 0 shows LeftDay1, 1 shows LeftDay2, and any other value shows both, for
        /// example "12/17"; with no global setting the string is empty.
        /// </summary>
        private void UpdateLeftDay()
        {
            string x = "";
            if (TQuoteOrderBoxViewModel.gobalSetting != null)
            {
                if (TQuoteOrderBoxViewModel.gobalSetting.LeftDayType == 0)
                {
                    x = this.LeftDay1.ToString();
                }
                else if (TQuoteOrderBoxViewModel.gobalSetting.LeftDayType == 1)
                {
                    x = this.LeftDay2.ToString();
                }
                else
                {
                    x = this.LeftDay1.ToString() + "/" + this.LeftDay2.ToString();
                }
            }
            LeftDayString = x;
        }

        private string _LeftDayString = "";
        /// <summary>
        /// Copied to the quote view model on every change, as EndDateString is.
        /// </summary>
        public string LeftDayString
        {
            get { return _LeftDayString; }
            set
            {
                if (_LeftDayString == value) return;
                SetProperty(ref _LeftDayString, value);
                view.tQuoteView.viewModel.LeftDayString = _LeftDayString;
            }
        }
        #endregion


        /// <summary>
        /// Passes empty order type and time-in-force tags and -1 for both quantities, where
        /// GetSymbols passes the values parsed from m_SymbolList.
        /// </summary>
        public void AddContractToOrderList(OptionData od, int side)
        {
            this.view.orderListView.viewModel.AddContract(od, side, "", "", -1, -1, true);
        }

        public void DeleteContractFromOrderList(OptionData od)
        {
            this.view.orderListView.viewModel.RemoveContract(od);
        }

        /// <summary>
        /// Side 1 checks the buy box and side 2 the sell box of the matching leg without clearing
        /// the other box; any other side clears both boxes of that leg. Symbols with neither ".C."
        /// nor ".P." are ignored.
        /// </summary>
        public void SetCheckBuySell(string symbol, int side)
        {
            if (this.dict_symbol_priceData.TryGetValue(symbol, out var p))
            {
                if (symbol.Contains(".C."))
                {
                    if (side == 1)
                    {
                        p.IsChecked_Call_Buy = true;
                    }
                    else if (side == 2)
                    {
                        p.IsChecked_Call_Sell = true;
                    }
                    else
                    {
                        p.IsChecked_Call_Buy = false;
                        p.IsChecked_Call_Sell = false;
                    }
                }
                else if (symbol.Contains(".P."))
                {
                    if (side == 1)
                    {
                        p.IsChecked_Put_Buy = true;
                    }
                    else if (side == 2)
                    {
                        p.IsChecked_Put_Sell = true;
                    }
                    else
                    {
                        p.IsChecked_Put_Buy = false;
                        p.IsChecked_Put_Sell = false;
                    }
                }
            }
        }
    }
}
