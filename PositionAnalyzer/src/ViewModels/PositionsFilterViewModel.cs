/*
 * Builds one sim page's positions panel from order-service position, sim and removal events and
 * quote-service quote and Greeks events. Each record becomes a PositionCache, is stored per symbol
 * and drives a row under a month or underlying group in one of two lists, each headed by a summary
 * row. SetQueryInfo supplies the query id and the symbol set that every position handler filters
 * on, and each event kind is serialised by its own semaphore. Rows get P&L and Greeks only once
 * the initial load's last record arrives or the 15 s timer fires. Sim edits go back through the
 * order service and return as sim events.
 */
using Newtonsoft.Json;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Enums;
using PositionAnalyzer.Model;
using PositionAnalyzer.Utilities;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Markup;
using Timer = System.Timers.Timer;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using PositionAnalyzer.CstModel;
using System.Windows.Controls;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// One instance serves one page (SimPage) of the analyzer. Real rows come from the account's
    /// positions. Sim rows are scoped to the page by the "Page{n}:" prefix that GetPageSymbol adds
    /// to symbols sent to the order service.
    /// </summary>
    internal class PositionsFilterViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// These service references are read once, in the field initialisers, when the instance is
        /// built. The module's static service fields must therefore be set before any filter is
        /// constructed.
        /// </summary>
        private readonly IQuoteService m_objQuoteService = PositionAnalyzerModule.m_objQuoteService;
        private readonly IOrderService m_objOrderService = PositionAnalyzerModule.m_objOrderService;
        private readonly ISymbolInfoService m_objSymbolInfoService = PositionAnalyzerModule.m_objSymbolInfoService;
        private readonly ITradingSessionService m_objTradingSessionService = PositionAnalyzerModule.m_objTradingSessionService;
        /// <summary>
        /// The owning analyzer. It is asked whether this filter is the selected tab before view
        /// updates are raised, and it runs the delayed query when IsAnalyzing changes on a tab that
        /// is not selected.
        /// </summary>
        private readonly PositionAnalyzerViewModel m_objPositionAnalyzerViewModel;
        /// <summary>
        /// Holds the bindable state (check boxes, loading flags, display type, both row lists,
        /// summary row) that the properties below wrap and notify for.
        /// </summary>
        private readonly PositionsFilter m_objModel = new PositionsFilter();
        /// <summary>
        /// Collapses bursts of sim row changes into one UpdateRestrictSelector run, with a 500 ms
        /// throttle. UpdatePosition triggers it for every sim record.
        /// </summary>
        private readonly ThrottleTask m_objUpdateRestrictSelectorThrottle;

        /// <summary>
        /// Starts true and is set to false by the first UpdateItemsSource call. The flag it passes
        /// to ItemsSourceUpdate is therefore false on every raise.
        /// </summary>
        private bool m_bIsFisrt = true;
        /// <summary>
        /// Symbols already subscribed for quotes and Greeks. GetCalculateQuoteInfo adds to it and
        /// subscribes once per symbol. Both quote handlers ignore symbols not in it, and Dispose
        /// unsubscribes every entry.
        /// </summary>
        private readonly List<string> m_arrSubSymbol = new List<string>();
        /// <summary>
        /// Maps each trimmed option month to the strikes that have calls in that month. It is
        /// filled once by CreateMonthStrikeCache and handed, with the two maps below, to each
        /// option row for its strike and month choices.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_mapMonthToStrike = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, HashSet<string>> m_mapStrikeToMonth = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Maps each strike to its Adj value. When several months share a strike, the value from
        /// the last call read wins.
        /// </summary>
        private readonly Dictionary<string, string> m_mapStrikeToAdj = new Dictionary<string, string>();
        /// <summary>
        /// Groups of real rows, keyed by display month or by the fixed "Underlying" key. The sim
        /// groups below use the same keys for sim rows.
        /// </summary>
        private readonly Dictionary<string, GroupItemViewModel> m_mapPositionGroup = new Dictionary<string, GroupItemViewModel>();
        /// <summary>
        /// Caches the symbol info service's expiration date per symbol, so each symbol is looked up
        /// at most once. An empty answer is kept as "-".
        /// </summary>
        private readonly Dictionary<string, string> m_mapExpirationDate = new Dictionary<string, string>();
        private readonly Dictionary<string, GroupItemViewModel> m_mapSimPositionGroup = new Dictionary<string, GroupItemViewModel>();
        /// <summary>
        /// Real rows keyed "account:symbol", with the page prefix already stripped from the symbol.
        /// The sim row map below uses the same key form.
        /// </summary>
        private readonly ConcurrentDictionary<string, PositionItemViewModel> m_mapPositionItem = new ConcurrentDictionary<string, PositionItemViewModel>();
        private readonly ConcurrentDictionary<string, PositionItemViewModel> m_mapSimPositionItem = new ConcurrentDictionary<string, PositionItemViewModel>();
        /// <summary>
        /// Latest quote and Greeks values per symbol. An entry is created by GetCalculateQuoteInfo,
        /// and both quote handlers only fill entries that already exist.
        /// </summary>
        private readonly ConcurrentDictionary<string, CalculateQuoteInfo> m_mapCalculateQuoteInfo = new ConcurrentDictionary<string, CalculateQuoteInfo>();
        /// <summary>
        /// Real position caches: symbol to (position Key to cache). A symbol entry is dropped once
        /// its inner dictionary becomes empty, so an entry present here always holds at least one
        /// position.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<string, PositionCache>> m_mapPositionDictionary = new ConcurrentDictionary<string, Dictionary<string, PositionCache>>();
        /// <summary>
        /// Sim position caches keyed by symbol without the page prefix. Each symbol holds one
        /// entry, and a zero quantity removes it.
        /// </summary>
        private readonly ConcurrentDictionary<string, PositionCache> m_mapSimPositionBySymbol = new ConcurrentDictionary<string, PositionCache>();
        /// <summary>
        /// Each event kind has its own semaphore, so records of one kind are handled one at a time
        /// and in arrival order. Handlers of different kinds can still run at the same time.
        /// </summary>
        private readonly SemaphoreSlim OnPosition_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnSimPosition_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnQuerySimPosition_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnPositionRemove_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnGreeksData_lock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim OnQuoteData_lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Symbols the current query asked for. Position, sim and bulk sim records for any other
        /// symbol are ignored.
        /// </summary>
        private readonly HashSet<string> m_setQuerySymbol = new HashSet<string>();

        /// <summary>
        /// Set while ProcessAllAnalyzeCheckChanged changes every row, so OnNeedAnalyzeChanged skips
        /// its per-row recount until the bulk change is done.
        /// </summary>
        private bool m_bIsProcessAllCheck;
        /// <summary>
        /// Mark that the initial load of real and sim positions is complete. Before that, records
        /// only build rows. After that, each record also refreshes its row's data.
        /// </summary>
        private bool m_bLastPos;
        private bool m_bLastSimPos;
        /// <summary>
        /// The transaction id of this filter's own position query. OnPositionInternal compares each
        /// record's id to it to tell query replies from live updates.
        /// </summary>
        private string m_sQueryId;
        /// <summary>
        /// Set while an underlying row exists on the real or sim side, so AllPositionMonthSet can
        /// include the "Underlying" key.
        /// </summary>
        private bool m_bPositionHasUnderlying;
        private bool m_bSimPositionHasUnderlying;
        private string m_strUnderlyingSymbol;
        private const string m_sUnderlyingKey = "Underlying";
        /// <summary>
        /// Log prefix built from the constructor's key and page, for example "3-P2" for key 3 and
        /// page 2.
        /// </summary>
        private string m_strUniKey;


        private readonly RelayCommand m_objPositionAllAnalyzeCheckCommand;
        private readonly RelayCommand m_objSimPositionAllAnalyzeCheckCommand;
        private readonly RelayCommand m_objAddUnderlyingCommand;
        private readonly RelayCommand<string> m_objAddStrategyCommand;
        private readonly RelayCommand m_objOpenPopupCommand;
        private readonly RelayCommand m_objDeleteAllSimPositionCommand;
        /// <summary>
        /// Option class info for the analyzed product. It feeds option rows and the trading-session
        /// check. The future class info, when not null, is used for underlying rows and for rows
        /// without a call/put.
        /// </summary>
        private ClassTypeInfo m_objClassTypeInfo;
        private ClassTypeInfo m_objClassTypeInfoForFuture;

        /// <summary>
        /// Fires on the UI thread every 200 ms once SetQueryInfo starts it, and recomputes both
        /// summary rows and the combined totals.
        /// </summary>
        private readonly DispatcherTimer m_objCalculateSumPositionTimer;
        private readonly System.Timers.Timer m_objLastPosTimer;

        /// <summary>
        /// Raised by the "selector" strategy command with the sim option symbols currently listed.
        /// </summary>
        public event Action<List<string>> OpenSymbolSelector;
        /// <summary>
        /// Raised only for the selected filter when its rows change. The argument is the
        /// first-update flag.
        /// </summary>
        public event Action<bool> ItemsSourceUpdate;

        /// <summary>
        /// Raised when the rows chosen for analysis or the display type change, so the owner can
        /// recompute.
        /// </summary>
        public event Action<PositionsFilterViewModel> CheckedUpdate;

        /// <summary>
        /// Invoked after a sim row's price changes and its data has been refreshed. It is invoked
        /// without a null check.
        /// </summary>
        public event Action Recalculate;

        /// <summary>
        /// All group keys of both sides, plus "Underlying" when either side holds an underlying
        /// row. Each call builds a new set.
        /// </summary>
        public HashSet<string> AllPositionMonthSet
        {
            get
            {
                HashSet<string> arrAllSymbolMonth = new HashSet<string>(m_mapPositionGroup.Keys.Union(m_mapSimPositionGroup.Keys));
                if (m_bSimPositionHasUnderlying || m_bPositionHasUnderlying)
                {
                    arrAllSymbolMonth.Add(m_sUnderlyingKey);
                }

                return arrAllSymbolMonth;
            }
        }

        /// <summary>
        /// Unlike the other properties, the setter raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public bool IsLoading
        {
            get { return m_objModel.IsLoading; }
            set
            {
                m_objModel.IsLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Tri-state header check box for the real rows: true when every row is selected, false
        /// when none is, and null when they are mixed. The sim header below works the same way.
        /// </summary>
        public bool? IsPositionAllAnalyzeCheck
        {
            get { return m_objModel.IsPositionAllAnalyzeCheck; }
            set
            {
                if (m_objModel.IsPositionAllAnalyzeCheck != value)
                {
                    m_objModel.IsPositionAllAnalyzeCheck = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool? IsSimPositionAllAnalyzeCheck
        {
            get { return m_objModel.IsSimPositionAllAnalyzeCheck; }
            set
            {
                if (m_objModel.IsSimPositionAllAnalyzeCheck != value)
                {
                    m_objModel.IsSimPositionAllAnalyzeCheck = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Opens and closes the strategy popup. OnOpenPopup sets it and OnAddStrategy clears it.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return m_objModel.IsPopupOpen; }
            set
            {
                if (m_objModel.IsPopupOpen != value)
                {
                    m_objModel.IsPopupOpen = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Marks whether this filter's rows take part in the analysis. Only a real change is stored
        /// and notified.
        /// </summary>
        public bool IsAnalyzing
        {
            get { return m_objModel.IsAnalyzing; }
            set
            {
                if (m_objModel.IsAnalyzing != value)
                {
                    m_objModel.IsAnalyzing = value;
                    // Analyzing another tab's filter triggers a delayed query of 500 ms.
                    if (m_objPositionAnalyzerViewModel.SelectedPositionsFilterViewModel != this)
                    {
                        m_objPositionAnalyzerViewModel.RunDelayQuery(false, false, 500);
                    }

                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The page number given at construction. It is used to accept sim records and to build
        /// "Page{n}:" symbols.
        /// </summary>
        public int SimPage => m_objModel.SimPage;


        /// <summary>
        /// Combined totals of the real and sim summary rows, filled by CalculateSumPosition on each
        /// timer tick.
        /// </summary>
        public PositionItemViewModel SumPositionInfo
        {
            get { return m_objModel.SumPositionInfo; }
            set
            {
                if (m_objModel.SumPositionInfo != value)
                {
                    m_objModel.SumPositionInfo = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Real rows as the grid shows them. Index 0 always holds the summary row from
        /// CreatePositionItemsSource, and CalculateSumPosition and AddPosition's rebuild rely on
        /// this.
        /// </summary>
        public ObservableCollection<BindableBase> PositionItemsSource
        {
            get { return m_objModel.PositionItemsSource; }
            set
            {
                m_objModel.PositionItemsSource = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<BindableBase> SimPositionItemsSource
        {
            get { return m_objModel.SimPositionItemsSource; }
            set
            {
                m_objModel.SimPositionItemsSource = value;
                RaisePropertyChanged();
            }
        }

        public ICommand PositionAllAnalyzeCheck => m_objPositionAllAnalyzeCheckCommand;
        public ICommand SimPositionAllAnalyzeCheck => m_objSimPositionAllAnalyzeCheckCommand;
        public ICommand AddUnderlyingCommand => m_objAddUnderlyingCommand;
        public ICommand AddStrategyCommand => m_objAddStrategyCommand;
        public ICommand OpenPopupCommand => m_objOpenPopupCommand;
        public ICommand DeleteAllSimPositionCommand => m_objDeleteAllSimPositionCommand;
        /// <summary>
        /// Changing the display type re-raises the view update and CheckedUpdate. Setting the same
        /// value again does nothing.
        /// </summary>
        public DisplayTypeEnum DisplayType
        {
            get => m_objModel.DisplayType;
            set
            {
                if (m_objModel.DisplayType == value)
                {
                    return;
                }

                m_objModel.DisplayType = value;
                UpdateItemsSource();

                RaisePropertyChanged();
                CheckedUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// The order matters. The owner and page are stored before any setter that reads them, and
        /// the display type is written to the model directly so the DisplayType setter's view
        /// update and event do not fire during construction.
        /// </summary>
        public PositionsFilterViewModel(int iPage, PositionAnalyzerViewModel objPositionAnalyzerViewModel, int iUniKey)
        {
            m_strUniKey = $"{iUniKey}-P{iPage}";
            m_objPositionAnalyzerViewModel = objPositionAnalyzerViewModel;
            m_objModel.SimPage = iPage;
            IsPositionAllAnalyzeCheck = true;
            IsSimPositionAllAnalyzeCheck = true;
            m_objModel.DisplayType = DisplayTypeEnum.PositionAndSIMs;
            SumPositionInfo = new PositionItemViewModel(true);
            // Builds both lists with their summary rows before the timers exist, because
            // CalculateSumPosition reads index 0 of each list.
            CreatePositionItemsSource();

            // Created stopped. SetQueryInfo starts it together with the 15 s timer.
            m_objCalculateSumPositionTimer = new DispatcherTimer();
            m_objCalculateSumPositionTimer.Tick += (s, e) => CalculateSumPosition();
            m_objCalculateSumPositionTimer.Interval = TimeSpan.FromMilliseconds(200);

            // A System.Timers.Timer raises Elapsed on a thread-pool thread, so the fallback
            // refresh runs off the UI thread. Row edits reach the lists through the dispatcher.
            m_objLastPosTimer = new Timer(15000);
            // If either stream never sends its last record within 15 s, both are marked complete
            // and a full refresh runs, so the panel does not wait forever.
            m_objLastPosTimer.Elapsed += (s, e) =>
            {
                m_objLastPosTimer.Stop();
                if (!m_bLastPos || !m_bLastSimPos)
                {
                    m_bLastPos = true;
                    m_bLastSimPos = true;
                    UpdateAllPositionItemData();
                }
            };

            m_objPositionAllAnalyzeCheckCommand = new RelayCommand(OnPositionAllAnalyzeCheck);
            m_objSimPositionAllAnalyzeCheckCommand = new RelayCommand(OnSimPositionAllAnalyzeCheck);
            m_objAddUnderlyingCommand = new RelayCommand(OnAddUnderlying);
            m_objAddStrategyCommand = new RelayCommand<string>(OnAddStrategy);
            m_objOpenPopupCommand = new RelayCommand(OnOpenPopup);
            m_objDeleteAllSimPositionCommand = new RelayCommand(OnDeleteAllSimPosition);
            // UpdateRestrictSelector is passed to the throttle, so it runs at most once per 500 ms
            // window however many sim records arrive.
            m_objUpdateRestrictSelectorThrottle = new ThrottleTask(UpdateRestrictSelector, 500);
        }

        /// <summary>
        /// Must be called before any position or quote event can reach this filter. Dispose
        /// detaches the same six handlers.
        /// </summary>
        public void RegisterAll()
        {
            m_objOrderService.OnPosition += OnPosition;
            m_objOrderService.OnSimPosition += OnSimPosition;
            m_objOrderService.OnQuerySimPosition += OnQuerySimPosition;
            m_objOrderService.OnPositionRemove += OnPositionRemove;

            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
        }

        /// <summary>
        /// Pushes the sim header check box's current value down to every sim row, then raises
        /// CheckedUpdate. A null value leaves the rows unchanged.
        /// </summary>
        private void OnSimPositionAllAnalyzeCheck()
        {
            SetAllCheckBoxState(IsSimPositionAllAnalyzeCheck, true, true);
        }

        /// <summary>
        /// Same as the sim version, for the real rows.
        /// </summary>
        private void OnPositionAllAnalyzeCheck()
        {
            SetAllCheckBoxState(IsPositionAllAnalyzeCheck, false, true);
        }

        /// <summary>
        /// The event is async void, so the semaphore makes each quote wait for the previous one.
        /// Exceptions from the handler body are caught and logged inside OnQuoteDataInternal.
        /// </summary>
        private async void OnQuoteData(string strSymbol, QuoteData objQuote)
        {
            try
            {
                await OnQuoteData_lock.WaitAsync();
                OnQuoteDataInternal(strSymbol, objQuote);
            }
            finally
            {
                OnQuoteData_lock.Release();
            }
        }

        /// <summary>
        /// Turns the quote's display strings into decimals for the cache. For example, a last price
        /// of "-" with a reference price of "12.5" gives trading price 12.5. With an ask of "-",
        /// the ask is 12.5 as well.
        /// </summary>
        private void OnQuoteDataInternal(string strSymbol, QuoteData objQuote)
        {
            try
            {
                // Quotes for symbols that were never subscribed are ignored. A "-" price falls
                // back to the reference price, then to 0. A "-" bid, ask or mid falls back to the
                // trading price.
                if (!m_arrSubSymbol.Contains(objQuote.Symbol))
                {
                    return;
                }

                // The text later shown as the row's last price. It stays empty when both the
                // trading and reference prices are "-".
                string status = "";
                decimal tradingPrice;
                if (objQuote.TradingPriceString != "-")
                {
                    // decimal.Parse throws on text that is neither "-" nor a number. The catch
                    // below logs it and leaves the cache unchanged.
                    tradingPrice = decimal.Parse(objQuote.TradingPriceString);
                    status = objQuote.TradingPriceString;
                }
                else if (objQuote.ReferencePriceString != "-")
                {
                    tradingPrice = decimal.Parse(objQuote.ReferencePriceString);
                    status = objQuote.ReferencePriceString;
                }
                else
                {
                    tradingPrice = 0;
                }

                decimal ask;
                if (objQuote.AskString != "-")
                {
                    ask = decimal.Parse(objQuote.AskString);
                }
                else
                {
                    ask = tradingPrice;
                }
                
                decimal bid;
                if (objQuote.BidString != "-")
                {
                    bid = decimal.Parse(objQuote.BidString);
                }
                else
                {
                    bid = tradingPrice;
                }
                
                decimal mid;
                if (objQuote.MidPriceString != "-")
                {
                    mid = decimal.Parse(objQuote.MidPriceString);
                }
                else
                {
                    mid = tradingPrice;
                }

                // Only symbols whose cache entry GetCalculateQuoteInfo has already made are
                // updated. A quote for any other subscribed symbol changes nothing.
                if (m_mapCalculateQuoteInfo.TryGetValue(objQuote.Symbol, out var objQuoteCache))
                {

                    objQuoteCache.TradingPrice = tradingPrice;
                    objQuoteCache.TradingPriceString = status;
                    objQuoteCache.Bid = bid;
                    objQuoteCache.Ask = ask;
                    objQuoteCache.Mid = mid;
                    // Setting this releases any GetCalculateQuoteInfo call still spinning on this
                    // entry within its 3 s wait.
                    objQuoteCache.QuoteReady = true;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Serialised like OnQuoteData. The body also logs its own exceptions.
        /// </summary>
        private async void OnGreeksData(string strSymbol, GreeksData objQuote)
        {
            try
            {
                await OnGreeksData_lock.WaitAsync();
                OnGreeksDataInternal(strSymbol, objQuote);
            }
            finally
            {
                OnGreeksData_lock.Release();
            }
        }

        /// <summary>
        /// Stores implied volatility as the quoted string and the theoretical value as a decimal,
        /// with "-" as 0. For sims on non-"TC.O" symbols, the theoretical value does not enter the
        /// P&amp;L.
        /// </summary>
        private void OnGreeksDataInternal(string strSymbol, GreeksData objQuote)
        {
            try
            {
                if (!m_arrSubSymbol.Contains(strSymbol))
                {
                    return;
                }

                decimal theoryPrice = 0;
                if (objQuote.TheoryString != "-")
                {
                    theoryPrice = decimal.Parse(objQuote.TheoryString);
                }

                if (m_mapCalculateQuoteInfo.TryGetValue(strSymbol, out CalculateQuoteInfo objQuoteCache))
                {
                    objQuoteCache.ImpVol = objQuote.ImpVolString;
                    objQuoteCache.TheoVal = theoryPrice;

                    // Only sim rows are recomputed from Greeks; real rows get their values from
                    // position updates.
                    if (m_mapSimPositionBySymbol.TryGetValue(strSymbol, out PositionCache objPositionCache) && objPositionCache.IsSim)
                    {
                        // Task.WaitAll blocks this handler, and so the Greeks semaphore, until the
                        // sim row is refreshed. That refresh can itself wait up to 3 s for a
                        // quote.
                        List<Task> arrTask = new List<Task>
                        {
                            UpdatePositionItemData(objPositionCache)
                        };
                        Task.WaitAll(arrTask.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Uses the first symbol of the option class as the representative for the whole class. It
        /// returns false when the class info is missing or empty, or when no trading session is
        /// known for that symbol.
        /// </summary>
        public bool CheckInSession()
        {
            if (m_objClassTypeInfo == null)
            {
                WriteLog("ClassTypeInfo is null");
                return false;
            }

            if (m_objClassTypeInfo.SymbolInfoHashSet == null)
            {
                WriteLog("SymbolInfoHashSet is null");
                return false;
            }

            if (m_objClassTypeInfo.SymbolInfoHashSet.Count == 0)
            {
                WriteLog("SymbolInfoHashSet count is 0");
                return false;
            }

            // First() on a HashSet takes whichever element its enumeration yields first. All
            // symbols of the class are assumed to share one session.
            SymbolInfoBase objSymbolInfo = m_objClassTypeInfo.SymbolInfoHashSet.First();
            DateTime dtNow = GlobalFunction.GetTimeNow();
            TradingSessionBase objTradingSession = m_objTradingSessionService.GetTradingSession(objSymbolInfo.Symbol);
            return objTradingSession?.InSession(dtNow) ?? false;
        }

        /// <summary>
        /// Handles the bulk reply to a sim query, serialised with the same pattern as the other
        /// handlers.
        /// </summary>
        private async void OnQuerySimPosition(List<SimPosition> arrSimPositionList)
        {
            try
            {
                await OnQuerySimPosition_lock.WaitAsync();
                OnQuerySimPositionInternal(arrSimPositionList);
            }
            finally
            {
                OnQuerySimPosition_lock.Release();
            }
        }

        /// <summary>
        /// Filters and de-duplicates the reply by symbol, then feeds each entry through
        /// AddSimPosition with the last one flagged. A full data refresh and view update run once
        /// at the end, rather than once per record.
        /// </summary>
        private void OnQuerySimPositionInternal(List<SimPosition> arrSimPositionList)
        {
            bool bIsUpdate = false;
            Dictionary<string, SimPosition> mapSimPosition = new Dictionary<string, SimPosition>();
            foreach (SimPosition objSimPosition in arrSimPositionList)
            {
                // Sim symbols carry a page prefix. Records whose symbol cannot be parsed into
                // symbol and page are skipped.
                if (!GlobalFunction.ParsePageSymbol(objSimPosition.Symbol, out Tuple<string, int> tuplePageSymbol))
                {
                    continue;
                }

                string strSymbol = tuplePageSymbol.Item1;
                int iPage = tuplePageSymbol.Item2;
                // Only non-zero sims for this page's SimPage and for queried symbols are accepted.
                // Later duplicates for a symbol overwrite earlier ones.
                if (objSimPosition.Quantity == 0 || string.IsNullOrEmpty(objSimPosition.AccountID) || iPage != SimPage || !m_setQuerySymbol.Contains(strSymbol))
                {
                    continue;
                }

                mapSimPosition[strSymbol] = objSimPosition;
            }

            // The last key is passed as bIsLast, so the initial-load flag flips on the final
            // entry.
            if (mapSimPosition.Count > 0)
            {
                // Last() takes whichever key the dictionary enumerates last. The foreach below
                // enumerates the same unchanged dictionary, so exactly one entry gets bIsLast
                // true.
                string strLastKey = mapSimPosition.Last().Key;
                foreach (KeyValuePair<string, SimPosition> keyValue in mapSimPosition)
                {
                    if (AddSimPosition(keyValue.Key, SimPage, keyValue.Value, strLastKey == keyValue.Key))
                    {
                        bIsUpdate = true;
                    }
                }
            }
            else
            {
                // An empty result means the page has no sims. Clearing and marking complete lets
                // the panel refresh instead of waiting for the timer.
                m_mapSimPositionBySymbol.Clear();
                bIsUpdate = true;
                m_bLastSimPos = true;
            }

            if (bIsUpdate)
            {
                UpdateAllPositionItemData();
                UpdateItemsSource();
            }
        }

        /// <summary>
        /// Handles one live sim change, serialised with the same pattern as the other handlers.
        /// </summary>
        private async void OnSimPosition(SimPosition objSimPosition, bool bIsLast)
        {
            try
            {
                await OnSimPosition_lock.WaitAsync();
                OnSimPositionInternal(objSimPosition, bIsLast);
            }
            finally
            {
                OnSimPosition_lock.Release();
            }
        }

        /// <summary>
        /// Unlike the bulk reply, a zero quantity is passed through here, so AddSimPosition removes
        /// the cached sim and its row.
        /// </summary>
        private void OnSimPositionInternal(SimPosition objSimPosition, bool bIsLast)
        {
            if (!GlobalFunction.ParsePageSymbol(objSimPosition.Symbol, out Tuple<string, int> tuplePageSymbol) || string.IsNullOrEmpty(objSimPosition.AccountID))
            {
                return;
            }

            string strSymbol = tuplePageSymbol.Item1;
            int iPage = tuplePageSymbol.Item2;
            if (iPage != SimPage || !m_setQuerySymbol.Contains(strSymbol))
            {
                return;
            }

            // AddSimPosition runs before the settings reset below, so the row is already gone when
            // its saved price keys are cleared.
            bool bIsUpdate = AddSimPosition(strSymbol, iPage, objSimPosition, bIsLast);
            if (objSimPosition.Quantity == 0)
            {
                // A zero sim quantity resets the stored custom price to the sentinel and clears
                // the price type. A symbol re-added later then starts from defaults.
                TCoreAPI.Util.WriteString("PositionAnalyzer", objSimPosition.Symbol + ".AvgPrice", new decimal(-1, -1, -1, true, 0).ToString(),
                    GlobalDefine.USER_SETTING_PATH, "utf-8");
                TCoreAPI.Util.WriteString("PositionAnalyzer", objSimPosition.Symbol + ".PriceType", "",
                    GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            if (bIsUpdate)
            {
                UpdateItemsSource();
            }
        }

        /// <summary>
        /// The caller filters first, but the page and query set are checked again here. The bulk
        /// reply passes its own page, so this check guards the call from both paths.
        /// </summary>
        private bool AddSimPosition(string strSymbol, int iPage, SimPosition objSimPosition, bool bIsLast)
        {
            if (iPage != SimPage || !m_setQuerySymbol.Contains(strSymbol))
            {
                return false;
            }

            bool bIsUpdate = false;
            // GetPositionCache is handed a SimPosition, so SimPosition is a Position. Its symbol
            // loses the page prefix there, and IsSim is set afterwards.
            PositionCache objPositionCache = GetPositionCache(objSimPosition);
            objPositionCache.IsSim = true;
            // The side follows the sign of the net quantity. A quantity of 0 counts as Sell, which
            // only matters until the zero deletes the row.
            if (objPositionCache.Quantity > 0)
            {
                objPositionCache.BSType = BSType.Buy;
            }
            else
            {
                objPositionCache.BSType = BSType.Sell;
            }
            // Cases: a cached symbol with zero quantity is removed, and a cached one with a new
            // quantity is replaced. An uncached symbol with a non-zero quantity is added. An
            // uncached zero changes nothing. Only a quantity change counts as an update; replacing
            // with the same quantity still stores the new cache.
            if (m_mapSimPositionBySymbol.ContainsKey(strSymbol))
            {
                if (objSimPosition.Quantity == 0)
                {
                    m_mapSimPositionBySymbol.TryRemove(strSymbol, out PositionCache objTemp);
                    bIsUpdate = true;
                }
                else
                {
                    if (m_mapSimPositionBySymbol[strSymbol].Quantity != objPositionCache.Quantity)
                    {
                        bIsUpdate = true;
                    }
                    m_mapSimPositionBySymbol[strSymbol] = objPositionCache;
                }
            }
            else if (objSimPosition.Quantity != 0)
            {
                m_mapSimPositionBySymbol[strSymbol] = objPositionCache;
                bIsUpdate = true;
            }
            // Same initial-load gating as real positions. Per-row data refresh starts only after
            // the last sim record of the initial load.
            if (m_bLastSimPos)
            {
                UpdatePosition(objPositionCache, bIsUpdate);
                // .Wait() blocks the sim handler until the row's data, and possibly a 3 s quote
                // wait, is done.
                UpdatePositionItemData(objPositionCache).Wait();
            }
            else 
            {
                UpdatePosition(objPositionCache, bIsLast);
            }
            if (bIsLast && !m_bLastSimPos)
            {
                WriteLog($"Got last data, total count:{m_mapSimPositionBySymbol.Count}, {objPositionCache}");
                m_bLastSimPos = true;
                UpdateAllPositionItemData();
            }
            return bIsUpdate;
        }

        /// <summary>
        /// Must be called before rows are created: CreateStockPositionItem and
        /// CreateNonStockPositionItem read both class infos, and option rows receive the
        /// month/strike caches built here. The caches are appended to, not cleared.
        /// </summary>
        public void SetClassTypeInfo(ClassTypeInfo objClassTypeInfo, ClassTypeInfo objClassTypeInfoForFuture, string strUnderlying)
        {
            m_strUnderlyingSymbol = strUnderlying;
            m_objClassTypeInfo = objClassTypeInfo;
            m_objClassTypeInfoForFuture = objClassTypeInfoForFuture;
            CreateMonthStrikeCache(objClassTypeInfo);
        }

        /// <summary>
        /// Only option classes fill the caches. For any other class type they stay empty, and
        /// option rows get empty choice lists.
        /// </summary>
        private void CreateMonthStrikeCache(ClassTypeInfo objClassTypeInfo)
        {
            if (objClassTypeInfo.SymbolType != SymbolType.Option)
            {
                return;
            }

            foreach (SymbolInfoBase objSymbolInfoBase in objClassTypeInfo.SymbolInfoHashSet)
            {
                // The cast assumes every symbol of an option class is an OptionSymbolInfo. Any
                // other element type would throw here.
                OptionSymbolInfo objOptionSymbol = (OptionSymbolInfo) objSymbolInfoBase;
                if (objOptionSymbol.CallPutType != CallPutTypeEnum.Call)
                {
                    continue;
                }

                // The first two characters of the month are dropped so keys match the month format
                // used by the rows. Only calls are read, so each strike/month pair is recorded
                // once.
                string strMonth = objOptionSymbol.Month.Substring(2);
                if (!m_mapMonthToStrike.ContainsKey(strMonth))
                {
                    m_mapMonthToStrike[strMonth] = new List<string>();
                }

                if (!m_mapStrikeToMonth.ContainsKey(objOptionSymbol.Strike))
                {
                    m_mapStrikeToMonth[objOptionSymbol.Strike] = new HashSet<string>();
                }

                // The strike list is a List, so the same strike read twice for one month would
                // appear twice. The month set per strike avoids that with its Contains check.
                m_mapMonthToStrike[strMonth].Add(objOptionSymbol.Strike);
                m_mapStrikeToAdj[objOptionSymbol.Strike] = objOptionSymbol.Adj;

                if (!m_mapStrikeToMonth[objOptionSymbol.Strike].Contains(strMonth))
                {
                    m_mapStrikeToMonth[objOptionSymbol.Strike].Add(strMonth);
                }
            }
        }

        /// <summary>
        /// Called for each new query. The caches are cleared so stale positions from an earlier
        /// query are not mixed in, while the row maps and subscriptions are kept.
        /// </summary>
        public void SetQueryInfo(string queryId, HashSet<string> querySymbolSet)
        {
            // Query symbols accumulate across calls, while both position caches are reset for the
            // new query id.
            m_setQuerySymbol.UnionWith(querySymbolSet);
            m_sQueryId = queryId;
            m_mapSimPositionBySymbol.Clear();
            m_mapPositionDictionary.Clear();
            // Starts the summary timer and the 15 s fallback for the initial-load flags.
            m_objCalculateSumPositionTimer.Start();
            m_objLastPosTimer.Start();
            WriteLog($"{m_setQuerySymbol.Count}");
        }

        /// <summary>
        /// Handles a broker's removal of positions, serialised with the same pattern as the other
        /// handlers.
        /// </summary>
        private async void OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            try
            {
                await OnPositionRemove_lock.WaitAsync();
                OnPositionRemoveInternal(exchange, brokerId, accountId, symbols);
            }
            finally
            {
                OnPositionRemove_lock.Release();
            }
        }

        /// <summary>
        /// First deletes every real row of the account through LogoutAccount. Then it drops the
        /// listed symbols from the cache, for all accounts of each symbol, or the whole cache when
        /// no symbols are given. A full data refresh follows in every case.
        /// </summary>
        private void OnPositionRemoveInternal(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            LogoutAccount(accountId);
            bool bIsUpdate = false;
            if (Utility.IsNullOrEmpty(symbols))
            {
                m_mapPositionDictionary.Clear();
                bIsUpdate = true;
            }
            else
            {
                foreach (string symbol in symbols)
                {
                    if (!m_mapPositionDictionary.ContainsKey(symbol))
                    {
                        continue;
                    }

                    // TryRemove hands back the inner dictionary, which is cleared so any other
                    // reference to it sees it empty.
                    m_mapPositionDictionary.TryRemove(symbol, out Dictionary<string, PositionCache> temp);
                    temp?.Clear();
                    bIsUpdate = true;
                }
            }
            if (bIsUpdate)
            {
                UpdateItemsSource();
            }
            UpdateAllPositionItemData();
        }

        /// <summary>
        /// Handles one real position record, serialised with the same pattern as the other
        /// handlers. The await keeps the lock held until the row update has finished.
        /// </summary>
        private async void OnPosition(Position objPosition, string strTxID, bool bIsLast)
        {

            try
            {
                await OnPosition_lock.WaitAsync();
                await OnPositionInternal(objPosition, strTxID, bIsLast);
            }
            finally
            {
                OnPosition_lock.Release();
            }
        }

        /// <summary>
        /// Records for symbols outside the query set are ignored. The rest take one of three paths:
        /// a reply to this filter's query, a live record with zero quantity (a removal), or a live
        /// record with quantity (an add or change).
        /// </summary>
        private async Task OnPositionInternal(Position objPosition, string strTxID, bool bIsLast)
        {
            if (!m_setQuerySymbol.Contains(objPosition.Symbol))
            {
                return;
            }

            PositionCache objPositionCache = GetPositionCache(objPosition);
            bool bIsUpdate = false;
            // Replies to this panel's own query are stored as-is. Completion is signalled only by
            // bIsLast, which limits refreshes during the initial load.
            if (strTxID == m_sQueryId)
            {
                // Zero-quantity reply records are not stored. A reply therefore never removes an
                // entry; only live records do.
                if (objPositionCache.SumLongQty != 0 || objPositionCache.SumShortQty != 0)
                {
                    if (!m_mapPositionDictionary.ContainsKey(objPositionCache.Symbol))
                    {
                        m_mapPositionDictionary.TryAdd(objPositionCache.Symbol, new Dictionary<string, PositionCache>());
                    }

                    m_mapPositionDictionary[objPositionCache.Symbol][objPositionCache.Key] = objPositionCache;
                }
                // Reply records count as an update only on the last one, so the initial load
                // raises one view update instead of one per position.
                bIsUpdate = bIsLast;
            }
            else if (objPositionCache.SumLongQty == 0 && objPositionCache.SumShortQty == 0)
            {
                // The update flag is set only if this key was actually cached. A removal for an
                // unknown key still goes through UpdatePosition below, which deletes any row with
                // that key.
                if (m_mapPositionDictionary.ContainsKey(objPositionCache.Symbol))
                {
                    if (m_mapPositionDictionary[objPositionCache.Symbol].ContainsKey(objPositionCache.Key))
                    {
                        m_mapPositionDictionary[objPositionCache.Symbol].Remove(objPositionCache.Key);
                        bIsUpdate = true;
                    }

                    if (m_mapPositionDictionary[objPositionCache.Symbol].Count == 0)
                    {
                        m_mapPositionDictionary.TryRemove(objPositionCache.Symbol, out Dictionary<string, PositionCache> temp);
                        temp?.Clear();
                    }
                }
            }
            else
            {
                if (!m_mapPositionDictionary.ContainsKey(objPositionCache.Symbol))
                {
                    m_mapPositionDictionary.TryAdd(objPositionCache.Symbol, new Dictionary<string, PositionCache>());
                    bIsUpdate = true;
                }

                if (!m_mapPositionDictionary[objPositionCache.Symbol].ContainsKey(objPositionCache.Key))
                {
                    m_mapPositionDictionary[objPositionCache.Symbol].Add(objPositionCache.Key, objPositionCache);
                    bIsUpdate = true;
                }

                // The stored entry keeps its first-seen fields apart from Quantity. The fresh
                // cache built from this record is what the row update below receives.
                if (m_mapPositionDictionary[objPositionCache.Symbol][objPositionCache.Key].Quantity != objPositionCache.Quantity)
                {
                    m_mapPositionDictionary[objPositionCache.Symbol][objPositionCache.Key].Quantity = objPositionCache.Quantity;
                    bIsUpdate = true;
                }
            }

            // Until the last record of the initial load arrives, rows are built without per-row
            // data refresh. One full refresh then runs when bIsLast is seen.
            if (m_bLastPos)
            {
                UpdatePosition(objPositionCache, bIsUpdate);
                await UpdatePositionItemData(objPositionCache);
            }
            else
            {
                WriteLog($"First data, {objPositionCache}");
                UpdatePosition(objPositionCache, bIsLast);
            }
            if (bIsLast && !m_bLastPos)
            {
                WriteLog($"Got last data, total count:{m_mapPositionDictionary.Count}, {objPositionCache}");
                m_bLastPos = true;
                UpdateAllPositionItemData();
            }

            if (bIsUpdate)
            {
                UpdateItemsSource();
            }
        }

        /// <summary>
        /// Copies a position record field by field into a new cache, stripping any "page:" prefix
        /// from the symbol. If a copy throws, the exception is logged and the partly filled cache
        /// is returned.
        /// </summary>
        private PositionCache GetPositionCache(Position objposition)
        {
            PositionCache objPositionCache = new PositionCache();

            try
            {
                string strSymbol = objposition.Symbol;
                // Takes the text after the last ':'. For example, "Page2:ABC" becomes "ABC", and a
                // symbol without ':' is kept as is.
                if (strSymbol.Contains(":"))
                {
                    string[] arrSymbolPage = strSymbol.Split(new[] { ':' });
                    strSymbol = arrSymbolPage.Last();
                }

                objPositionCache.Key = objposition.Key;
                objPositionCache.Symbol = strSymbol;
                objPositionCache.Account = objposition.AccountID;
                objPositionCache.Exchange = objposition.Exchange;
                objPositionCache.LongAvgPriceString = objposition.LongAvgPriceString;
                objPositionCache.ShortAvgPriceString = objposition.ShortAvgPriceString;
                objPositionCache.OpenPriceString = objposition.OpenPriceString;
                objPositionCache.MarketPriceString = objposition.MarketPriceString;
                objPositionCache.TheoPnLString = objposition.TheoPnLString;

                // Uses the per-symbol cache, so the symbol info service is asked once per symbol.
                objPositionCache.EndDate = GetExpirationDate(strSymbol);
                objPositionCache.BSType = objposition.BSType;
                objPositionCache.AvgPrice = objposition.AveragePrice;
                objPositionCache.OpenPrice = objposition.OpenPrice;
                objPositionCache.Quantity = objposition.Quantity;
                objPositionCache.SumLongQty = objposition.SumLongQty;
                objPositionCache.SumShortQty = objposition.SumShortQty;
                objPositionCache.CallPut = objposition.CallPut;

                objPositionCache.FloatProfitByDate = objposition.FloatProfitByDate;
                objPositionCache.FloatProfitByTrade = objposition.FloatProfitByTrade;
                objPositionCache.TodayProfit = objposition.TodayProfit;
                objPositionCache.EndTheoryByTrade = objposition.EndTheoryByTrade;
                objPositionCache.TheoPnLByTrade = objposition.TheoPnLByTrade;
                objPositionCache.Theory = objposition.Theory;

                // Current P&L is taken from the by-date floating profit, and forward P&L from the
                // end theoretical market value. UpdatePositionItemData shows these for real rows
                // and uses them as the base of "TC.O" sim P&L.
                objPositionCache.CurrentPNL = objposition.FloatProfitByDate;
                objPositionCache.ForwardPNL = objposition.EndTheoMktVal;
                objPositionCache.Delta = objposition.DDelta;
                objPositionCache.Gamma = objposition.DGamma;
                objPositionCache.Gamma1PercentageDollar = objposition.PctDGamma;
                // Dollar delta per 1% move is derived as DDelta / 100. For example, a DDelta of
                // 2500 gives 25.
                objPositionCache.Delta1PercentageDollar = objposition.DDelta / 100;
                objPositionCache.Charm = objposition.DCharm;
                objPositionCache.Vanna = objposition.DVanna;
                objPositionCache.Vanna1PercentageDollar = objposition.PctDVanna;
                objPositionCache.Vomma = objposition.DVomma;
                objPositionCache.Speed = objposition.DSpeed;
                objPositionCache.Zomma = objposition.DZomma;
                objPositionCache.Theta = objposition.DTheta;
                objPositionCache.Vega = objposition.DVega;
                objPositionCache.Rho = objposition.DRho;
                objPositionCache.TimeValue = objposition.TimeValue;

                objPositionCache.FloatProfitByDateString = objposition.FloatProfitByDateString;
                objPositionCache.FloatProfitByTradeString = objposition.FloatProfitByTradeString;
                objPositionCache.EndTheoryByTradeString = objposition.EndTheoryByTradeString;
                objPositionCache.TheoPnLByTradeString = objposition.TheoPnLByTradeString;
                objPositionCache.TheoryString = objposition.TheoryString;
                objPositionCache.TodayProfitString = objposition.TodayProfitString;

                objPositionCache.CurrentPNLString = objposition.FloatProfitByDateString;
                objPositionCache.ForwardPNLString = objposition.EndTheoMktValString;
                objPositionCache.DeltaString = objposition.DDeltaString;
                objPositionCache.PosDeltaString = objposition.PosDeltaString;
                objPositionCache.GammaString = objposition.DGammaString;
                objPositionCache.Gamma1PercentageDollarString = objposition.PctDGammaString;
                // No dollar-delta string comes with the record. It is formatted here from the
                // value derived above.
                objPositionCache.Delta1PercentageDollarString = m_objOrderService.ConvertToDollarGreeksString(objPositionCache.Delta1PercentageDollar);
                objPositionCache.CharmString = objposition.DCharmString;
                objPositionCache.VannaString = objposition.DVannaString;
                objPositionCache.Vanna1PercentageDollarString = objposition.PctDVannaString;
                objPositionCache.VommaString = objposition.DVommaString;
                objPositionCache.SpeedString = objposition.DSpeedString;
                objPositionCache.ZommaString = objposition.DZommaString;
                objPositionCache.ThetaString = objposition.DThetaString;
                objPositionCache.VegaString = objposition.DVegaString;
                objPositionCache.RhoString = objposition.DRhoString;
                objPositionCache.TimeValueString = objposition.TimeValueString;


            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }

            return objPositionCache;
        }

        /// <summary>
        /// Every row add or remove path ends here when something changed. Only the selected tab
        /// forwards it to the view.
        /// </summary>
        private void UpdateItemsSource()
        {
            m_bIsFisrt = false;

            // Only the selected filter raises the view update event. m_bIsFisrt is cleared before
            // the check, so later calls always report false.
            if (m_objPositionAnalyzerViewModel.SelectedPositionsFilterViewModel != this)
            {
                return;
            }

            ItemsSourceUpdate?.Invoke(m_bIsFisrt);
        }

        /// <summary>
        /// Unsubscribes quotes and Greeks for every symbol this filter subscribed. The list itself
        /// is not cleared.
        /// </summary>
        private void UnsubscribeAll()
        {
            foreach (string strSymbol in m_arrSubSymbol)
            {
                m_objQuoteService.UnSubSymbol(strSymbol);
                m_objQuoteService.UnSubGreeks(strSymbol, "");
                WriteLog($"Symbol:{strSymbol}");
            }
        }

        /// <summary>
        /// Builds the analyzer's query input from checked rows only: real rows first, then sims.
        /// Each entry carries this filter's page.
        /// </summary>
        public List<QuerySymbolParameters> GetSymbolParameter()
        {
            List<QuerySymbolParameters> arrResult = new List<QuerySymbolParameters>();
            WriteLog("start");
            AddPositionToAnalyze(m_mapPositionItem, false, ref arrResult);
            AddPositionToAnalyze(m_mapSimPositionItem, true, ref arrResult);
            WriteLog("end");
            return arrResult;
        }

        public List<ZeroPnlCalData> GetZeroPnlCalDataList(YAxisType yAxisType)
        {
            List<ZeroPnlCalData> arrResult = new List<ZeroPnlCalData>();
            WriteLog("start");
            AddPositionToZeroPnlCalData(m_mapPositionItem, false, ref arrResult, yAxisType);
            AddPositionToZeroPnlCalData(m_mapSimPositionItem, true, ref arrResult, yAxisType);
            WriteLog("end");
            return arrResult;
        }
        /// <summary>
        /// Rows whose check box is cleared are skipped. Side is 1 for Buy and 2 for any other side,
        /// and Quantity is the row's net position.
        /// </summary>
        private void AddPositionToAnalyze(ConcurrentDictionary<string, PositionItemViewModel> mapPositionItem, bool bIsSims, ref List<QuerySymbolParameters> arrResult)
        {
            try
            {
                WriteLog($"IsSims:{bIsSims}, {string.Join(";", mapPositionItem.Values)}");

                foreach (KeyValuePair<string, PositionItemViewModel> keyValue in mapPositionItem)
                {
                    PositionItemViewModel objPositionItemViewModel = keyValue.Value;
                    if (!objPositionItemViewModel.NeedAnalyze)
                    {
                        continue;
                    }

                    QuerySymbolParameters objResult = new QuerySymbolParameters
                    {
                        IsSims = bIsSims,
                        Symbol = objPositionItemViewModel.Symbol,
                        Quantity = objPositionItemViewModel.NetPos,
                        Side = objPositionItemViewModel.BSType == BSType.Buy ? 1 : 2,
                        AvgPrice = objPositionItemViewModel.AvgPrice,
                        OpenPrice = objPositionItemViewModel.OpenPrice,
                        SimPage = SimPage
                    };
                    arrResult.Add(objResult);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Builds break-even input from checked rows. A sim row gives one entry at its own price. A
        /// real row gives up to two entries, a buy leg and a sell leg, priced by the Y-axis type.
        /// </summary>
        private void AddPositionToZeroPnlCalData(ConcurrentDictionary<string, PositionItemViewModel> mapPositionItem, bool bIsSims, ref List<ZeroPnlCalData> arrResult, YAxisType yAxisType)
        {
            try
            {
                WriteLog($"IsSims:{bIsSims}, {string.Join(";", mapPositionItem.Values)}");
                foreach (KeyValuePair<string, PositionItemViewModel> keyValue in mapPositionItem)
                {
                    PositionItemViewModel objPositionItemViewModel = keyValue.Value;
                    if (!objPositionItemViewModel.NeedAnalyze)
                    {
                        continue;
                    }

                    if (bIsSims)
                    {
                        ZeroPnlCalData objResult = new ZeroPnlCalData
                        {
                            Symbol = objPositionItemViewModel.Symbol,
                            Position = objPositionItemViewModel.NetPos,
                            Quantity = objPositionItemViewModel.Quantity,
                            Side = objPositionItemViewModel.BSType == BSType.Buy ? (int)SIDE_TYPE.BUY : (int)SIDE_TYPE.SEL,
                            AvgPrice = objPositionItemViewModel.AvgPrice,
                            CallPut = objPositionItemViewModel.CallPut
                        };
                        // Strikes that do not parse, such as "-" for non-options, leave
                        // StrikePrice at its default.
                        if (decimal.TryParse(objPositionItemViewModel.Strike, out var dStrikePrice))
                        {
                            objResult.StrikePrice = dStrikePrice;
                        }

                        if (decimal.TryParse(objPositionItemViewModel.ImpVol, out var ivVal))
                        {
                            // Option IV arrives as a percentage and is scaled to a fraction. For
                            // example, 25 becomes 0.25. Non-option IV is passed through unchanged.
                            if (objResult.CallPut == "C" || objResult.CallPut == "P")
                            {
                                ivVal = ivVal / 100;
                            }
                            objResult.IV = ivVal;
                        }
                        arrResult.Add(objResult);
                    }
                    else
                    {
                        // Quantities that do not parse count as 0, which skips that leg. For
                        // example, buy "3" and sell "1" with by-date axis averages "10.5" and "11"
                        // give a 3-lot buy leg at 10.5 and a 1-lot sell leg at 11.
                        decimal.TryParse(objPositionItemViewModel.BuyQty, out decimal dBuyQty);
                        decimal.TryParse(objPositionItemViewModel.SellQty, out decimal dSellQty);
                        decimal? dBuyAvgPrice = null;
                        decimal? dSellAvgPrice = null;
                        // Real rows are split into buy and sell legs. The entry price comes from
                        // the side averages for by-date P&L, or from the open price for by-trade
                        // P&L. With any other axis, no legs are added.
                        if (yAxisType == YAxisType.PnLFloatProfitByDay)
                        {
                            if (decimal.TryParse(objPositionItemViewModel.BuyAvg, out var ct))
                            {
                                dBuyAvgPrice = ct;
                            }

                            if (decimal.TryParse(objPositionItemViewModel.SellAvg, out var @do))
                            {
                                dSellAvgPrice = @do;
                            }
                        }else if (yAxisType == YAxisType.PnLFloatProfitByTrade)
                        {
                            // By-trade P&L uses the row's single open price for both legs.
                            dBuyAvgPrice = objPositionItemViewModel.OpenPrice;
                            dSellAvgPrice = objPositionItemViewModel.OpenPrice;
                        }

                        if (dBuyQty != 0 && dBuyAvgPrice.HasValue)
                        {
                            ZeroPnlCalData buyTargetResult = new ZeroPnlCalData
                            {
                                Symbol = objPositionItemViewModel.Symbol,
                                Position = objPositionItemViewModel.NetPos,
                                Quantity = dBuyQty,
                                Side = (int)SIDE_TYPE.BUY,
                                AvgPrice = dBuyAvgPrice.Value,
                                CallPut = objPositionItemViewModel.CallPut
                            };

                            if (decimal.TryParse(objPositionItemViewModel.Strike, out var dStrikePrice))
                            {
                                buyTargetResult.StrikePrice = dStrikePrice;
                            }

                            if (decimal.TryParse(objPositionItemViewModel.ImpVol, out var ivVal))
                            {
                                if (buyTargetResult.CallPut == "C" || buyTargetResult.CallPut == "P")
                                {
                                    ivVal = ivVal / 100;
                                }
                                buyTargetResult.IV = ivVal;
                            }
                            arrResult.Add(buyTargetResult);
                        }

                        if (dSellQty != 0 && dSellAvgPrice.HasValue)
                        {
                            ZeroPnlCalData sellTargetResult = new ZeroPnlCalData
                            {
                                Symbol = objPositionItemViewModel.Symbol,
                                Position = objPositionItemViewModel.NetPos,
                                Quantity = dSellQty,
                                Side = (int)SIDE_TYPE.SEL,
                                AvgPrice = dSellAvgPrice.Value,
                                CallPut = objPositionItemViewModel.CallPut
                            };
                            if (decimal.TryParse(objPositionItemViewModel.Strike, out var dStrikePrice))
                            {
                                sellTargetResult.StrikePrice = dStrikePrice;
                            }

                            if (decimal.TryParse(objPositionItemViewModel.ImpVol, out var ivVal))
                            {
                                if (sellTargetResult.CallPut == "C" || sellTargetResult.CallPut == "P")
                                {
                                    ivVal = ivVal / 100;
                                }
                                sellTargetResult.IV = ivVal;
                            }
                            arrResult.Add(sellTargetResult);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// The first lookup per symbol asks the symbol info service. Later calls return the cached
        /// text.
        /// </summary>
        private string GetExpirationDate(string strSymbol)
        {
            if (!m_mapExpirationDate.ContainsKey(strSymbol))
            {
                m_mapExpirationDate[strSymbol] = m_objSymbolInfoService.GetExpirationDate(strSymbol);
                if (m_mapExpirationDate[strSymbol] == "")
                {
                    m_mapExpirationDate[strSymbol] = "-";
                }
            }
            return m_mapExpirationDate[strSymbol];
        }

        /// <summary>
        /// Both lists start with a blank summary row and nothing else. AddPosition inserts
        /// underlying rows at index 1 and puts this row back at index 0 on a rebuild, so it stays
        /// first.
        /// </summary>
        private void CreatePositionItemsSource()
        {
            PositionItemViewModel objPositionItemViewModel = new PositionItemViewModel(true)
            {
                CanZeroPos = true,
                IsShowPriceType = false
            };
            PositionItemViewModel objSimPositionItemViewModel = new PositionItemViewModel(true)
            {
                CanZeroPos = true,
                IsShowPriceType = false
            };
            PositionItemsSource = new ObservableCollection<BindableBase>();
            SimPositionItemsSource = new ObservableCollection<BindableBase>();

            objPositionItemViewModel.ClearDataWithBlank();
            objSimPositionItemViewModel.ClearDataWithBlank();

            PositionItemsSource.Add(objPositionItemViewModel);
            SimPositionItemsSource.Add(objSimPositionItemViewModel);
        }

        /// <summary>
        /// bUpdate is passed on as AddPosition's rebuild-and-sort flag. After any add or delete,
        /// the side's header check box is recounted, and sim changes schedule a restrict-selector
        /// pass.
        /// </summary>
        private void UpdatePosition(PositionCache objPositionCache, bool bUpdate = false)
        {
            try
            {
                // A real row is kept while either side has quantity. A sim row is kept only while
                // its net quantity is non-zero.
                if (objPositionCache.SumLongQty != 0 || objPositionCache.SumShortQty != 0 || (objPositionCache.IsSim && objPositionCache.Quantity != 0))
                {
                    AddPosition(objPositionCache, bUpdate);
                }
                else
                {
                    DeletePosition(objPositionCache);
                }
                UpdateAllAnalyzeCheckBoxStatus(objPositionCache.IsSim);

                if (objPositionCache.IsSim)
                {
                    m_objUpdateRestrictSelectorThrottle.Run();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Removes the row for this account and symbol from its side's map, group and list. It also
        /// detaches the handlers that AddPosition's row factories attached. An unknown key changes
        /// nothing.
        /// </summary>
        private void DeletePosition(PositionCache objPositionCache)
        {
            ObservableCollection<BindableBase> objItemsSource;
            Dictionary<string, GroupItemViewModel> objGroupItemDictionary;
            ConcurrentDictionary<string, PositionItemViewModel> objPositionItemDictionary;
            if (!objPositionCache.IsSim)
            {
                objItemsSource = PositionItemsSource;
                objGroupItemDictionary = m_mapPositionGroup;
                objPositionItemDictionary = m_mapPositionItem;
            }
            else
            {
                objItemsSource = SimPositionItemsSource;
                objGroupItemDictionary = m_mapSimPositionGroup;
                objPositionItemDictionary = m_mapSimPositionItem;
            }

            if (objItemsSource == null ||
                objGroupItemDictionary == null ||
                objPositionItemDictionary == null)
            {
                return;
            }

            // Row keys are "account:symbol". This format must match the keys built in AddPosition
            // and UpdatePositionItemData.
            string strKey = objPositionCache.Account + ":" + objPositionCache.Symbol;
            if (objPositionItemDictionary.TryRemove(strKey, out var objPositionItem))
            {
                // A symbol whose parsed month is empty is an underlying row, matching
                // AddPosition's rule.
                TCoreSymbolInfo tcoreTempSymbolInfoObj = GlobalFunction.ParseTCoreSymbol(objPositionCache.Symbol);

                if (string.IsNullOrEmpty(tcoreTempSymbolInfoObj.Month))
                {
                    // Clears the side's underlying flag on any underlying row removal, which drops
                    // "Underlying" from AllPositionMonthSet.
                    if (objPositionCache.IsSim)
                    {
                        m_bSimPositionHasUnderlying = false;
                    }
                    else
                    {
                        m_bPositionHasUnderlying = false;
                    }

                    // The underlying group has no header row in the list, so only its map entry is
                    // removed once it is empty.
                    if (objGroupItemDictionary.ContainsKey(m_sUnderlyingKey))
                    {
                        GroupItemViewModel objGroupItem = objGroupItemDictionary[m_sUnderlyingKey];
                        objGroupItem.RemovePositionItem(objPositionItem);
                        if (objGroupItem.Count == 0)
                        {
                            objGroupItemDictionary.Remove(m_sUnderlyingKey);
                        }
                    }

                    // Collection edits go through the UI dispatcher because position events arrive
                    // off the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        objItemsSource.Remove(objPositionItem);
                    }));
                }
                else
                {
                    string symbolMonth = GlobalFunction.ConvertMonthToDisplay(GlobalFunction.GetSymbolMonth(tcoreTempSymbolInfoObj));
                    // The month group's header row is taken out of the list, and its map entry
                    // removed, only when its last row goes.
                    if (objGroupItemDictionary.ContainsKey(symbolMonth))
                    {
                        GroupItemViewModel objGroupItem = objGroupItemDictionary[symbolMonth];
                        objGroupItem.RemovePositionItem(objPositionItem);
                        if (objGroupItem.Count == 0)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                objItemsSource.Remove(objGroupItem);
                            }));
                            objGroupItemDictionary.Remove(symbolMonth);
                        }
                    }
                }
                // Without detaching, edits on a removed row could still send sim orders or trigger
                // recalculation through this filter.
                objPositionItem.Delete -= OnPositionDelete;
                objPositionItem.NetPosChanged -= OnNetPosChanged;
                objPositionItem.AvgPriceChanged -= OnAvgPriceChanged;
                objPositionItem.Transcation -= OnTranscation;
                objPositionItem.NeedAnalyzeChanged -= OnNeedAnalyzeChanged;
                objPositionItem.StrikeChanged -= OnSymbolChanged;
                objPositionItem.MonthChanged -= OnSymbolChanged;
                objPositionItem.SymbolTypeChanged -= OnSymbolChanged;
                objPositionItem.PriceTypeChanged -= OnPriceTypeChanged;
            }
        }

        /// <summary>
        /// Creates the row on first sight of an account and symbol, or refreshes an existing one.
        /// Placement in a group and in the list happens only for new rows. With bUpdateAndSort the
        /// whole list is rebuilt in sorted order; otherwise the new row is inserted under its group
        /// header.
        /// </summary>
        private void AddPosition(PositionCache objPositionCache, bool bUpdateAndSort)
        {
            ObservableCollection<BindableBase> objItemsSource;
            Dictionary<string, GroupItemViewModel> objGroupItemDictionary;
            ConcurrentDictionary<string, PositionItemViewModel> objPositionItemDictionary;
            if (!objPositionCache.IsSim)
            {
                objItemsSource = PositionItemsSource;
                objGroupItemDictionary = m_mapPositionGroup;
                objPositionItemDictionary = m_mapPositionItem;
            }
            else
            {
                objItemsSource = SimPositionItemsSource;
                objGroupItemDictionary = m_mapSimPositionGroup;
                objPositionItemDictionary = m_mapSimPositionItem;
            }

            if (string.IsNullOrEmpty(objPositionCache.Account) || string.IsNullOrEmpty(objPositionCache.Symbol))
            {
                return;
            }

            // The row key uses the account and the stripped symbol, the same form DeletePosition,
            // UpdatePositionItemData and LogoutAccount build.
            TCoreSymbolInfo tcoreTempSymbolInfoObj = GlobalFunction.ParseTCoreSymbol(objPositionCache.Symbol);
            string key = objPositionCache.Account + ":" + objPositionCache.Symbol;

            GroupItemViewModel objGroupItem = null;
            bool bIsNew = false;
            // A symbol with no month is treated as underlying. It goes under the fixed
            // "Underlying" group and is inserted at index 1, just below the summary row.
            if (string.IsNullOrEmpty(tcoreTempSymbolInfoObj.Month))
            {
                if (objPositionCache.IsSim)
                {
                    m_bSimPositionHasUnderlying = true;
                }
                else
                {
                    m_bPositionHasUnderlying = true;
                }
                if (!objPositionItemDictionary.ContainsKey(key))
                {
                    PositionItemViewModel positionItem = CreateStockPositionItem(objPositionCache);
                    bIsNew = true;
                    objPositionItemDictionary[key] = positionItem;

                    if (!objGroupItemDictionary.ContainsKey(m_sUnderlyingKey))
                    {
                        objGroupItem = new GroupItemViewModel(objItemsSource);
                        objGroupItemDictionary[m_sUnderlyingKey] = objGroupItem;
                        objGroupItem.GroupName = m_sUnderlyingKey;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The underlying row is placed at once, whatever bUpdateAndSort is. On a
                        // later rebuild it moves to just after the summary row along with the
                        // other underlying rows.
                        objItemsSource.Insert(1, positionItem);
                    }));
                }

                objGroupItem = objGroupItemDictionary[m_sUnderlyingKey];
            }
            else
            {
                string symbolMonth = GlobalFunction.ConvertMonthToDisplay(GlobalFunction.GetSymbolMonth(tcoreTempSymbolInfoObj));

                // A new month group is only registered here. Its header row enters the list during
                // the rebuild, or together with its first row in the insert branch below.
                if (!objGroupItemDictionary.ContainsKey(symbolMonth))
                {
                    objGroupItem = new GroupItemViewModel(objItemsSource);
                    objGroupItemDictionary[symbolMonth] = objGroupItem;
                    objGroupItem.GroupName = symbolMonth;
                }

                if (!objPositionItemDictionary.ContainsKey(key))
                {
                    objPositionItemDictionary[key] = CreateNonStockPositionItem(tcoreTempSymbolInfoObj.CallPut, objPositionCache);
                    bIsNew = true;
                }

                objGroupItem = objGroupItemDictionary[symbolMonth];
            }
            // These fields are refreshed from the cache on every call, for new and existing rows
            // alike.
            PositionItemViewModel objPositionItem = objPositionItemDictionary[key];
            objPositionItem.Account = objPositionCache.Account;
            objPositionItem.Symbol = objPositionCache.Symbol;
            objPositionItem.SymbolName = Util.GetSymbolName(objPositionCache.Symbol);
            objPositionItem.Exchange = tcoreTempSymbolInfoObj.Exchange;
            objPositionItem.BuyQty = objPositionCache.SumLongQty.ToString();
            objPositionItem.SellQty = objPositionCache.SumShortQty.ToString();
            objPositionItem.UpdateNetPos(objPositionCache.Quantity);
            objPositionItem.MarketValue = objPositionCache.MarketPriceString;

            objPositionItem.EndDate = objPositionCache.EndDate;
            objPositionItem.Strike = tcoreTempSymbolInfoObj.Strike ?? "-";
            objPositionItem.BuyAvg = objPositionCache.LongAvgPriceString;
            objPositionItem.SellAvg = objPositionCache.ShortAvgPriceString;
            objPositionItem.OpenAvg = objPositionCache.OpenPriceString;
            objPositionItem.UpdateBSType(objPositionCache.BSType);
            objPositionItem.CallPut = objPositionCache.CallPut;
            // The symbol's tick size, which GetPrice also uses to pick its rounding decimals.
            objPositionItem.TickSize = m_objSymbolInfoService.GetTickSize(objPositionCache.Symbol);

            if (objPositionItem.IsSim)
            {
                // Settings keys use the page symbol, so the same contract on two pages keeps
                // separate price types and custom prices.
                string strPageSymbol = GetPageSymbol(objPositionItem.Symbol);
                // Blocks on the quote task with .Result. This can stall the caller for up to the 3
                // s quote wait.
                var task = GetCalculateQuoteInfo(objPositionCache.Symbol);
                var objQuoteCache = task.Result;
                if (bIsNew)
                {
                    // A new sim row restores the price type saved for this page symbol. With
                    // nothing saved, it starts on MidPrice.
                    string strPriceType = TCoreAPI.Util.ReadString("PositionAnalyzer", strPageSymbol + ".PriceType", "", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                  
                    WriteLog("Symbol:" + strPageSymbol + ", PriceType:" + strPriceType);
                    if (string.IsNullOrEmpty(strPriceType))
                    {
                        // Handlers are detached while the restored value is set, so restoring a
                        // saved choice does not fire a persist-and-recalculate round.
                        objPositionItem.PriceTypeChanged -= OnPriceTypeChanged;
                        objPositionItem.SelectedPriceType = PriceType.MidPrice;
                        objPositionItem.PriceTypeChanged += OnPriceTypeChanged;
                    }
                    else
                    {
                        // Enum.Parse throws on a saved name that is not a PriceType member.
                        // UpdatePosition's catch then logs it, and the row keeps whatever was set
                        // before the throw.
                        PriceType enumPriceType = (PriceType)Enum.Parse(typeof(PriceType), strPriceType);
                        objPositionItem.PriceTypeChanged -= OnPriceTypeChanged;
                        objPositionItem.SelectedPriceType = enumPriceType;
                        objPositionItem.PriceTypeChanged += OnPriceTypeChanged;
                        if (enumPriceType == PriceType.CustomPrice)
                        {
                            decimal bsTargetValue = decimal.Parse(TCoreAPI.Util.ReadString("PositionAnalyzer", strPageSymbol + ".AvgPrice", new decimal(-1, -1, -1, true, 0).ToString(),
                                GlobalDefine.USER_SETTING_PATH, "utf-8", 1024));
                            
                            // The sentinel decimal means no custom price was saved. Seed it from
                            // the current quote and persist it, so later reads find a real value.
                            if(bsTargetValue == new decimal(-1, -1, -1, true, 0))
                            {
                                bsTargetValue = GetPrice(objPositionCache.Symbol, objPositionCache.BSType, objQuoteCache,
                                    objPositionItem.SelectedPriceType);
                                TCoreAPI.Util.WriteString("PositionAnalyzer", strPageSymbol + ".AvgPrice", bsTargetValue.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
                            }

                            objPositionItem.AvgPriceChanged -= OnAvgPriceChanged;
                            objPositionItem.AvgPrice = bsTargetValue;
                            objPositionItem.AvgPriceChanged += OnAvgPriceChanged;
                            WriteLog($"CustomPrice:{bsTargetValue}");
                        }
                    }
                }
                // Every price type except CustomPrice is recomputed from the current quote on each
                // update. A custom price keeps the value the user or the saved setting gave it.
                if(objPositionItem.SelectedPriceType != PriceType.CustomPrice)
                {
                    decimal bsTargetValue = GetPrice(objPositionCache.Symbol, objPositionCache.BSType, objQuoteCache,
                        objPositionItem.SelectedPriceType);
                    // Same detach around a quote-driven price, so it is not saved as a
                    // user-entered custom price.
                    objPositionItem.AvgPriceChanged -= OnAvgPriceChanged;
                    objPositionItem.AvgPrice = bsTargetValue;
                    objPositionItem.AvgPriceChanged += OnAvgPriceChanged;
                }
            }
            else
            {
                // Real rows take their average and open prices straight from the position record.
                objPositionItem.AvgPrice = objPositionCache.AvgPrice;
                objPositionItem.OpenPrice = objPositionCache.OpenPrice;
            }

            // Only options get a Call or Put type here. Other rows keep the type their constructor
            // set.
            switch (tcoreTempSymbolInfoObj.CallPut)
            {
                case "C":
                    objPositionItem.SymbolType = "Call";
                    break;

                case "P":
                    objPositionItem.SymbolType = "Put";
                    break;
            }

            // Existing rows stop here, so their group membership and list position are set only
            // once.
            if (!bIsNew)
            {
                return;
            }

            objGroupItem?.AddPositionItem(objPositionItem);
            if (objGroupItemDictionary.Count == 0)
            {
                return;
            }

            // Rebuilds the list from the groups rather than moving single items, so the grid
            // receives one Clear and one batch of adds.
            if (bUpdateAndSort)
            {
                List<BindableBase> newItemsSource = new List<BindableBase>();
                List<GroupItemViewModel> arrGroupItem = objGroupItemDictionary.Values.ToList();
                // Groups are ordered by the ordinal of their display month string. Underlying
                // items are pushed to the front, and the summary row at index 0 is re-inserted
                // before the list is replaced.
                arrGroupItem.Sort((x, y) => x.GroupName.CompareTo(y.GroupName));
                foreach (GroupItemViewModel positionGroupItem in arrGroupItem)
                {
                    if (positionGroupItem.GroupName == m_sUnderlyingKey)
                    {
                        foreach (PositionItemViewModel item in positionGroupItem.PositionItems)
                        {
                            // Insert(0) reverses the underlying rows. For example, underlying rows
                            // A then B in the group end up B, A, ahead of every month group, with
                            // no header row of their own.
                            newItemsSource.Insert(0, item);
                        }
                        continue;
                    }
                    positionGroupItem.SortPositionItem();
                    newItemsSource.Add(positionGroupItem);
                    foreach (PositionItemViewModel item in positionGroupItem.PositionItems)
                    {
                        newItemsSource.Add(item);
                    }
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The current summary row is carried over from the old list into index 0 of
                    // the new one before the old list is cleared.
                    newItemsSource.Insert(0, objItemsSource[0]);
                    objItemsSource.Clear();
                    objItemsSource.AddRange(newItemsSource);
                }));
            }
            else
            {
                // Without a full re-sort, a new row goes directly under its group header. A group
                // not yet shown is appended at the end together with the row.
                if (objGroupItem != null && objGroupItem.GroupName != m_sUnderlyingKey)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // IndexOf is taken inside the dispatcher call so it sees the list as it is
                        // on the UI thread.
                        int groupItemIndex = objItemsSource.IndexOf(objGroupItem);
                        if (groupItemIndex == -1)
                        {
                            objItemsSource.Add(objGroupItem);
                            objItemsSource.Add(objPositionItem);
                        }
                        else
                        {
                            objItemsSource.Insert(groupItemIndex + 1, objPositionItem);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// An underlying row uses the future class info when there is one. Otherwise it uses the
        /// option class info plus the month/strike caches. Only sim rows get the delete, quantity
        /// and price handlers, and stock rows never get the contract-change handlers.
        /// </summary>
        private PositionItemViewModel CreateStockPositionItem(PositionCache objPositionCache)
        {
            PositionItemViewModel objStockPositionItem;
            
            if (null != m_objClassTypeInfoForFuture)
            {
                objStockPositionItem = new PositionItemViewModel(m_objClassTypeInfoForFuture, objPositionCache, objPositionCache.IsSim);
            }
            else
            {
                objStockPositionItem = new PositionItemViewModel(m_objClassTypeInfo, objPositionCache, objPositionCache.IsSim);
                objStockPositionItem.SetMonthStrikeCache(m_mapMonthToStrike, m_mapStrikeToMonth, m_mapStrikeToAdj);
            }
            // Only real rows may be flattened to zero from the row. A sim row's quantity goes back
            // through OnNetPosChanged instead.
            objStockPositionItem.CanZeroPos = !objPositionCache.IsSim;
            objStockPositionItem.Transcation += OnTranscation;
            objStockPositionItem.NeedAnalyzeChanged += OnNeedAnalyzeChanged;
            if (objPositionCache.IsSim)
            {
                objStockPositionItem.Delete += OnPositionDelete;
                objStockPositionItem.NetPosChanged += OnNetPosChanged;
                objStockPositionItem.AvgPriceChanged += OnAvgPriceChanged;
                objStockPositionItem.PriceTypeChanged += OnPriceTypeChanged;
                
            }
            
            return objStockPositionItem;
        }

        /// <summary>
        /// A row without a call/put uses the future class info when present. Every option, and any
        /// row when there is no future info, uses the option class info and the caches. Sim option
        /// rows also get the strike, month and type change handlers that swap the contract.
        /// </summary>
        private PositionItemViewModel CreateNonStockPositionItem(string callPut, PositionCache objPositionCache)
        {
            PositionItemViewModel objPositionItemViewModel;
            if (string.IsNullOrEmpty(callPut) && null != m_objClassTypeInfoForFuture)
            {
                objPositionItemViewModel = new PositionItemViewModel(m_objClassTypeInfoForFuture, objPositionCache, objPositionCache.IsSim);
            }
            else
            {
                objPositionItemViewModel = new PositionItemViewModel(m_objClassTypeInfo, objPositionCache, objPositionCache.IsSim);
                objPositionItemViewModel.SetMonthStrikeCache(m_mapMonthToStrike, m_mapStrikeToMonth, m_mapStrikeToAdj);
            }
            
            objPositionItemViewModel.CanZeroPos = !objPositionCache.IsSim;
            objPositionItemViewModel.Transcation += OnTranscation;
            objPositionItemViewModel.NeedAnalyzeChanged += OnNeedAnalyzeChanged;
            if (objPositionCache.IsSim)
            {
                objPositionItemViewModel.Delete += OnPositionDelete;
                objPositionItemViewModel.NetPosChanged += OnNetPosChanged;
                objPositionItemViewModel.AvgPriceChanged += OnAvgPriceChanged;
                objPositionItemViewModel.StrikeChanged += OnSymbolChanged;
                objPositionItemViewModel.MonthChanged += OnSymbolChanged;
                objPositionItemViewModel.SymbolTypeChanged += OnSymbolChanged;
                objPositionItemViewModel.PriceTypeChanged += OnPriceTypeChanged;
            }

            return objPositionItemViewModel;
        }

        /// <summary>
        /// raiseChildUpdate is true only for the header commands. Recounts from
        /// UpdateAllAnalyzeCheckBoxStatus pass false, so setting the header from the rows does not
        /// push the value back down.
        /// </summary>
        private void SetAllCheckBoxState(bool? bValue, bool isSim = false, bool raiseChildUpdate = false)
        {
            if (isSim)
            {
                IsSimPositionAllAnalyzeCheck = bValue;
                if (raiseChildUpdate)
                {
                    OnIsSimPositionAllAnalyzeCheckChanged();
                }
            }
            else
            {
                IsPositionAllAnalyzeCheck = bValue;
                if (raiseChildUpdate)
                {
                    OnIsPositionAllAnalyzeCheckChanged();
                }
            }
        }

        /// <summary>
        /// Reprices a sim row after its price type changes. It fetches the quote, which can take up
        /// to 3 s, sets the new average price, refreshes the row, asks for a recalculation, and
        /// then saves the type, plus the price when it is custom, under the page symbol.
        /// </summary>
        private async void OnPriceTypeChanged(PositionItemViewModel objPositionItem, string strSymbol)
        {
            try
            {

                PositionItemViewModel positionItemViewModel = objPositionItem;
                string cstSymbol = strSymbol;
                BSType BST = objPositionItem.BSType;
                CalculateQuoteInfo calculateInfoViewModel = await GetCalculateQuoteInfo(strSymbol);
                // For CustomPrice, GetPrice reads the saved price for this page symbol, falling
                // back to the mid price while none is saved.
                decimal decAvgPrice = GetPrice(cstSymbol, BST, calculateInfoViewModel, objPositionItem.SelectedPriceType);
                positionItemViewModel.AvgPrice = decAvgPrice;
                await UpdatePositionItemData(m_mapSimPositionBySymbol[strSymbol]);
                Recalculate();
                string strPageSymbol = GetPageSymbol(strSymbol);
                if (objPositionItem.SelectedPriceType == PriceType.CustomPrice)
                {
                    TCoreAPI.Util.WriteString("PositionAnalyzer", strPageSymbol + ".AvgPrice", objPositionItem.AvgPrice.ToString(),
                        GlobalDefine.USER_SETTING_PATH, "utf-8");
                }
                TCoreAPI.Util.WriteString("PositionAnalyzer", strPageSymbol + ".PriceType", objPositionItem.SelectedPriceType.ToString(),
                    GlobalDefine.USER_SETTING_PATH, "utf-8");

                WriteLog($"Symbol:{strPageSymbol}, PriceType:{objPositionItem.SelectedPriceType}, AvgPrice:{objPositionItem.AvgPrice}");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Gives each sim row the set of all sim symbols, so its selector can drop contracts
        /// already held on this page. The rows are changed on the UI thread.
        /// </summary>
        private void UpdateRestrictSelector()
        {
            HashSet<string> arrSymbol = new HashSet<string>(m_mapSimPositionItem.Select(x => x.Value.Symbol));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var item in m_mapSimPositionItem)
                {
                    item.Value.RemoveSelectorBySymbol(arrSymbol);
                }
            }));
        }

        /// <summary>
        /// Runs when a sim row's strike, month or call/put changes. The new contract arrives later
        /// as a sim event, while the old row is dropped here without waiting for the zero echo.
        /// </summary>
        private void OnSymbolChanged(PositionItemViewModel objViewModel, string strSymbol)
        {
            // Changing a sim's contract zeroes the old symbol and opens the new one with the same
            // net position, then drops the old row locally.
            SetSimPosition(objViewModel.Symbol, 0);
            SetSimPosition(strSymbol, objViewModel.NetPos);
            if (objViewModel?.PositionCache != null)
            {
                DeletePosition(objViewModel.PositionCache);
            }
        }

        /// <summary>
        /// Applies the real header's value to every real row, then tells the owner the selection
        /// changed.
        /// </summary>
        private void OnIsPositionAllAnalyzeCheckChanged()
        {
            ProcessAllAnalyzeCheckChanged(IsPositionAllAnalyzeCheck, m_mapPositionItem);
            CheckedUpdate?.Invoke(this);
        }

        private void OnIsSimPositionAllAnalyzeCheckChanged()
        {
            ProcessAllAnalyzeCheckChanged(IsSimPositionAllAnalyzeCheck, m_mapSimPositionItem);
            CheckedUpdate?.Invoke(this);
        }

        private void ProcessAllAnalyzeCheckChanged(bool? bIsAllAnalyzeCheck, ConcurrentDictionary<string, PositionItemViewModel> mapPositionItem)
        {
            // The indeterminate state is only displayed and never pushed down to the rows.
            if (bIsAllAnalyzeCheck == null)
            {
                return;
            }
            // Suppresses per-row change handling while checkboxes are set in bulk, so each row
            // does not recount and notify.
            m_bIsProcessAllCheck = true;
            foreach (KeyValuePair<string, PositionItemViewModel> keyValue in mapPositionItem)
            {
                if (bIsAllAnalyzeCheck.GetValueOrDefault())
                {
                    keyValue.Value.NeedAnalyze = true;
                }
                else
                {
                    keyValue.Value.NeedAnalyze = false;
                }
            }
            m_bIsProcessAllCheck = false;
        }

        /// <summary>
        /// A single row toggled by the user recounts its side's header state and raises
        /// CheckedUpdate. A toggle made by the bulk loop is ignored.
        /// </summary>
        private void OnNeedAnalyzeChanged(PositionItemViewModel objPosition)
        {
            if (m_bIsProcessAllCheck)
            {
                return;
            }
            UpdateAllAnalyzeCheckBoxStatus(objPosition.IsSim);
            CheckedUpdate?.Invoke(this);
        }

        private void UpdateAllAnalyzeCheckBoxStatus(bool bIsSim)
        {
            ConcurrentDictionary<string, PositionItemViewModel> mapPositionItem;
            // For example, with 3 rows of which 2 are selected the count is 2, which is neither 3
            // nor 0, so the header turns indeterminate.
            int iIsNeedAnalyzeCount = 0;

            if (!bIsSim)
            {
                mapPositionItem = m_mapPositionItem;
            }
            else
            {
                mapPositionItem = m_mapSimPositionItem;
            }
            foreach (KeyValuePair<string, PositionItemViewModel> keyValue in mapPositionItem)
            {
                if (keyValue.Value.NeedAnalyze)
                {
                    iIsNeedAnalyzeCount++;
                }
            }

            bool? bValue;
            // All selected gives checked and none gives unchecked; a mix gives the indeterminate
            // state (null). An empty list counts as all selected.
            if (iIsNeedAnalyzeCount == mapPositionItem.Count)
            {
                bValue = true;
            }
            else if (iIsNeedAnalyzeCount == 0)
            {
                bValue = false;
            }
            else
            {
                bValue = null;
            }
            SetAllCheckBoxState(bValue, bIsSim);
        }

        /// <summary>
        /// Asks the platform to open an order widget for the row's symbol with 0 lots and the
        /// global order box type. SyncSymbol is false, so the platform's linked symbol is left as
        /// it is.
        /// </summary>
        private void OnTranscation(PositionItemViewModel objPosition)
        {
            OpenWidgetEventPlatformArgs arg = new OpenWidgetEventPlatformArgs(this);
            WriteLog($"Symbol:{objPosition.Symbol}, IsSim:{objPosition.IsSim}");
            arg.Symbol = objPosition.Symbol;
            arg.Lots = 0;
            arg.Args = PositionAnalyzerModule.m_objIGobalSetting.OrderBoxType;
            arg.SyncSymbol = false;
            arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.WidgetToTransaction);
            PositionAnalyzerModule.m_objEventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel)
                .Publish(arg);
        }

        /// <summary>
        /// Real rows do nothing here. A sim row is refreshed with its new price, the analyzer
        /// recalculates, and a custom price is saved under the page symbol.
        /// </summary>
        private async void OnAvgPriceChanged(PositionItemViewModel objPosition)
        {
            if (objPosition.IsSim)
            {
                // The cache lookup uses the row's symbol without the page prefix, which is the key
                // AddSimPosition stores. A missing key throws KeyNotFoundException inside this
                // async void handler.
                await UpdatePositionItemData(m_mapSimPositionBySymbol[objPosition.Symbol]);
                Recalculate();
                if (objPosition.SelectedPriceType == PriceType.CustomPrice)
                {
                    TCoreAPI.Util.WriteString("PositionAnalyzer", GetPageSymbol(objPosition.Symbol) + ".AvgPrice", objPosition.AvgPrice.ToString(),
                        GlobalDefine.USER_SETTING_PATH, "utf-8");
                }
            }
        }

        /// <summary>
        /// Only sends the new quantity to the order service. The row itself changes when the
        /// service echoes it back as a sim event.
        /// </summary>
        private void OnNetPosChanged(PositionItemViewModel objPosition)
        {
            WriteLog($"Symbol:{objPosition.Symbol}, IsSim:{objPosition.IsSim}");
            if (objPosition.IsSim)
            {
                SetSimPosition(objPosition.Symbol, objPosition.NetPos);
            }
        }

        /// <summary>
        /// Deleting a sim row is a request for quantity 0. The row goes away when the echoed sim
        /// event reaches AddSimPosition.
        /// </summary>
        private void OnPositionDelete(PositionItemViewModel objPosition)
        {
            WriteLog($"Symbol:{objPosition.Symbol}, IsSim:{objPosition.IsSim}");
            if (objPosition.IsSim)
            {
                SetSimPosition(objPosition.Symbol, 0);
            }
        }

        /// <summary>
        /// Takes a snapshot of the sim rows first, because each request can trigger sim events that
        /// change the map while the loop runs.
        /// </summary>
        private void OnDeleteAllSimPosition()
        {
            try
            {
                PositionItemViewModel[] arrPositionItem = new PositionItemViewModel[m_mapSimPositionItem.Count];
                WriteLog($"count:{m_mapSimPositionItem.Count}");
                m_mapSimPositionItem.Values.CopyTo(arrPositionItem, 0);
                for (int i = 0; i < arrPositionItem.Length; i++)
                {
                    SetSimPosition(arrPositionItem[i].Symbol, 0);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Refreshes one row's P&amp;L, Greeks, last price and implied volatility from its cache
        /// and the quote cache. Sim P&amp;L is computed locally, while real P&amp;L is copied from
        /// the record. A cache without a matching row changes nothing.
        /// </summary>
        private async Task UpdatePositionItemData(PositionCache objPositionCache)
        {
            try
            {
                string strKey = objPositionCache.Account + ":" + objPositionCache.Symbol;
                PositionItemViewModel objPositionItem;
                if (objPositionCache.IsSim)
                {
                    
                    m_mapSimPositionItem.TryGetValue(strKey, out objPositionItem);
                }
                else
                {
                    
                    m_mapPositionItem.TryGetValue(strKey, out objPositionItem);
                }
                if (objPositionItem == null)
                {
                    return;
                }
                
                objPositionItem.FloatProfitByTrade = objPositionCache.FloatProfitByTrade;
                objPositionItem.TodayProfit = objPositionCache.TodayProfit;
                objPositionItem.Delta = objPositionCache.Delta;
                objPositionItem.Gamma = objPositionCache.Gamma;
                objPositionItem.Gamma1PercentageDollar = objPositionCache.Gamma1PercentageDollar;
                objPositionItem.Delta1PercentageDollar = objPositionCache.Delta1PercentageDollar;
                objPositionItem.Charm = objPositionCache.Charm;
                objPositionItem.Vanna = objPositionCache.Vanna;
                objPositionItem.Vanna1PercentageDollar = objPositionCache.Vanna1PercentageDollar;
                objPositionItem.Vomma = objPositionCache.Vomma;
                objPositionItem.Speed = objPositionCache.Speed;
                objPositionItem.Zomma = objPositionCache.Zomma;
                objPositionItem.Theta = objPositionCache.Theta;
                objPositionItem.Vega = objPositionCache.Vega;
                objPositionItem.Rho = objPositionCache.Rho;
                objPositionItem.TimeValue = objPositionCache.TimeValue;

               
                if (objPositionCache.IsSim)
                {
                    // The display decimal count used to round the three sim P&L figures below.
                    int dDecimalPoint = GlobalFunction.GetDisplayDecimalPoint();
                    // The contract factor, shown as the row's point value and used as the
                    // multiplier in every sim P&L formula.
                    decimal dFactor = m_objSymbolInfoService.GetFactor(objPositionItem.Symbol);
                    objPositionItem.PointValue = dFactor.ToString();
                    
                    decimal dCurrentPNL;
                    decimal dForwardPNL;
                    decimal dTheory;
                    if (!objPositionItem.Symbol.StartsWith("TC.O"))
                    {
                        // For symbols not starting with "TC.O", all three P&L figures are (last
                        // trade price − entry) × net position × factor. For example, (105 − 100) ×
                        // 2 × 50 = 500.
                        dCurrentPNL = ((await GetCalculateQuoteInfo(objPositionItem.Symbol)).TradingPrice - objPositionItem.AvgPrice) * objPositionItem.NetPos * dFactor;
                        dTheory = dCurrentPNL;
                        dForwardPNL = dCurrentPNL;
                    }
                    else
                    {
                        // For "TC.O" symbols the entry cost (avg × net × factor) is subtracted
                        // from the position's current and forward market values. Theory instead
                        // uses the quoted theoretical value minus entry.
                        decimal dAvePrice = objPositionItem.AvgPrice * objPositionItem.NetPos * dFactor;
                        dCurrentPNL = objPositionCache.CurrentPNL - dAvePrice;
                        dForwardPNL = objPositionCache.ForwardPNL - dAvePrice;
                        dTheory = (((await GetCalculateQuoteInfo(objPositionItem.Symbol)).TheoVal) - objPositionItem.AvgPrice) * objPositionItem.NetPos * dFactor;
                    }
                    objPositionItem.CurrentPNL = Math.Round(dCurrentPNL, dDecimalPoint);
                    objPositionItem.CurrentPNLString = m_objOrderService.ConvertToDollarGreeksString(objPositionItem.CurrentPNL);
                    objPositionItem.ForwardPNL = Math.Round(dForwardPNL, dDecimalPoint);
                    objPositionItem.ForwardPNLString = m_objOrderService.ConvertToDollarGreeksString(objPositionItem.ForwardPNL);
                    objPositionItem.Theory = Math.Round(dTheory, dDecimalPoint);
                    objPositionItem.TheoryString = m_objOrderService.ConvertToDollarGreeksString(objPositionItem.Theory);
                }
                else
                {
                    objPositionItem.CurrentPNL = objPositionCache.CurrentPNL;
                    objPositionItem.CurrentPNLString = objPositionCache.CurrentPNLString.ToStringOrZero();
                    // For real symbols not starting with "TC.O", theory and forward P&L both show
                    // the by-date floating profit. The by-trade columns show the by-trade floating
                    // profit.
                    if (!objPositionItem.Symbol.StartsWith("TC.O"))
                    {
                        objPositionItem.Theory = objPositionCache.FloatProfitByDate;
                        objPositionItem.TheoryString = objPositionCache.FloatProfitByDateString.ToStringOrZero();
                        objPositionItem.ForwardPNL = objPositionCache.FloatProfitByDate;
                        objPositionItem.ForwardPNLString = objPositionCache.FloatProfitByDateString.ToStringOrZero();
                        objPositionItem.TheoPnLByTrade = objPositionCache.FloatProfitByTrade;
                        objPositionItem.TheoPnLByTradeString = objPositionCache.FloatProfitByTradeString.ToStringOrZero();
                        objPositionItem.EndTheoryByTrade = objPositionCache.FloatProfitByTrade;
                        objPositionItem.EndTheoryByTradeString = objPositionCache.FloatProfitByTradeString.ToStringOrZero();
                    }
                    else
                    {
                        objPositionItem.Theory = objPositionCache.Theory;
                        objPositionItem.TheoryString = objPositionCache.TheoryString.ToStringOrZero();
                        objPositionItem.ForwardPNL = objPositionCache.ForwardPNL;
                        objPositionItem.ForwardPNLString = objPositionCache.ForwardPNLString.ToStringOrZero();
                        objPositionItem.TheoPnLByTrade = objPositionCache.TheoPnLByTrade;
                        objPositionItem.TheoPnLByTradeString = objPositionCache.TheoPnLByTradeString.ToStringOrZero(); ;
                        objPositionItem.EndTheoryByTrade = objPositionCache.EndTheoryByTrade;
                        objPositionItem.EndTheoryByTradeString = objPositionCache.EndTheoryByTradeString.ToStringOrZero() ;
                    }  
                }
                // These strings come from the cache for both kinds of row. A sim row shows
                // whatever strings its sim record carried.
                objPositionItem.FloatProfitByTradeString = objPositionCache.FloatProfitByTradeString.ToStringOrZero();
                objPositionItem.TodayProfitString = objPositionCache.TodayProfitString.ToStringOrZero();
                objPositionItem.DeltaString = objPositionCache.DeltaString.ToStringOrZero();
                objPositionItem.PosDeltaString = objPositionCache.PosDeltaString.ToStringOrZero();
                objPositionItem.GammaString = objPositionCache.GammaString.ToStringOrZero();
                objPositionItem.Gamma1PercentageDollarString = objPositionCache.Gamma1PercentageDollarString.ToStringOrZero();
                objPositionItem.Delta1PercentageDollarString = objPositionCache.Delta1PercentageDollarString.ToStringOrZero();
                objPositionItem.Vanna1PercentageDollarString = objPositionCache.Vanna1PercentageDollarString.ToStringOrZero();
                objPositionItem.CharmString = objPositionCache.CharmString.ToStringOrZero();
                objPositionItem.VannaString = objPositionCache.VannaString.ToStringOrZero();
                objPositionItem.VommaString = objPositionCache.VommaString.ToStringOrZero();
                objPositionItem.SpeedString = objPositionCache.SpeedString.ToStringOrZero();
                objPositionItem.ZommaString = objPositionCache.ZommaString.ToStringOrZero();
                objPositionItem.ThetaString = objPositionCache.ThetaString.ToStringOrZero();
                objPositionItem.VegaString = objPositionCache.VegaString.ToStringOrZero();
                objPositionItem.RhoString = objPositionCache.RhoString.ToStringOrZero();
                objPositionItem.TimeValueString = objPositionCache.TimeValueString.ToStringOrZero();

                // Also subscribes the symbol on first use, and may wait up to 3 s for its first
                // quote.
                CalculateQuoteInfo objCalculateQuoteInfo = await GetCalculateQuoteInfo(objPositionCache.Symbol);
                objPositionItem.ImpVol = objCalculateQuoteInfo.ImpVol;
                objPositionItem.LastPrice = objCalculateQuoteInfo.TradingPriceString;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Refreshes every cached real and sim row at once and blocks until all are done. The wait
        /// lasts as long as the slowest row, which can include a 3 s quote wait. It is called from
        /// the 15 s timer thread and from the position handlers.
        /// </summary>
        private void UpdateAllPositionItemData()
        {
            List<PositionCache> arrPositionCache = new List<PositionCache>();
            foreach (Dictionary<string, PositionCache> positionCacheDict in m_mapPositionDictionary.Values)
            {
                foreach (PositionCache positionCache in positionCacheDict.Values)
                {
                    arrPositionCache.Add(positionCache);
                }
            }
            foreach (PositionCache objPositionCache in m_mapSimPositionBySymbol.Values)
            {
                arrPositionCache.Add(objPositionCache);
            }
            List<Task> tasks = new List<Task>();
            foreach (PositionCache objPositionCache in arrPositionCache)
            {
                tasks.Add(UpdatePositionItemData(objPositionCache));
            }
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Runs on each 200 ms tick. It totals each side into its own summary row at index 0, then
        /// adds the two summary rows into SumPositionInfo. If index 0 is not a
        /// PositionItemViewModel, the cast yields null and the resulting exception is logged.
        /// </summary>
        private void CalculateSumPosition()
        {
            try
            {
                PositionItemViewModel objPositionItemViewModel = PositionItemsSource[0] as PositionItemViewModel;
                PositionItemViewModel objSimPositionItemViewModel = SimPositionItemsSource[0] as PositionItemViewModel;
                List<PositionItemViewModel> arrPosition = m_mapPositionItem.Values.ToList();
                List <PositionItemViewModel> arrSimPosition = m_mapSimPositionItem.Values.ToList();
                CalculateSumPosition(arrPosition, objPositionItemViewModel);
                CalculateSumPosition(arrSimPosition, objSimPositionItemViewModel);
                
                SumPositionInfo.TodayProfit = objPositionItemViewModel.TodayProfit + objSimPositionItemViewModel.TodayProfit;
                SumPositionInfo.TodayProfitString =
                    m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.TodayProfit);

                // Sim P&L has no by-trade fields of its own. Its forward P&L and theory fill those
                // totals instead.
                SumPositionInfo.EndTheoryByTrade = objPositionItemViewModel.EndTheoryByTrade +
                                                          objSimPositionItemViewModel.ForwardPNL;
                SumPositionInfo.EndTheoryByTradeString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.EndTheoryByTrade);

                SumPositionInfo.TheoPnLByTrade = objPositionItemViewModel.TheoPnLByTrade +
                                                        objSimPositionItemViewModel.Theory;
                SumPositionInfo.TheoPnLByTradeString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.TheoPnLByTrade);

                SumPositionInfo.Theory = objPositionItemViewModel.Theory + objSimPositionItemViewModel.Theory;
                SumPositionInfo.TheoryString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Theory);

                SumPositionInfo.CurrentPNL = objPositionItemViewModel.CurrentPNL + objSimPositionItemViewModel.CurrentPNL;
                SumPositionInfo.CurrentPNLString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.CurrentPNL);

                SumPositionInfo.ForwardPNL = objPositionItemViewModel.ForwardPNL + objSimPositionItemViewModel.ForwardPNL;
                SumPositionInfo.ForwardPNLString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.ForwardPNL);

                decimal dPosDelta = 0;
                decimal dSimPosDelta = 0;
                // Position delta is summed from its display strings. A string that does not parse
                // counts as 0.
                decimal.TryParse(objPositionItemViewModel.PosDeltaString, out dPosDelta);
                decimal.TryParse(objSimPositionItemViewModel.PosDeltaString, out dSimPosDelta);
                SumPositionInfo.PosDeltaString = (dPosDelta + dSimPosDelta).ToString();

                SumPositionInfo.Delta = objPositionItemViewModel.Delta + objSimPositionItemViewModel.Delta;
                SumPositionInfo.DeltaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Delta);

                SumPositionInfo.Gamma = objPositionItemViewModel.Gamma + objSimPositionItemViewModel.Gamma;
                SumPositionInfo.GammaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Gamma);

                SumPositionInfo.Gamma1PercentageDollar = objPositionItemViewModel.Gamma1PercentageDollar +
                                                         objSimPositionItemViewModel.Gamma1PercentageDollar;
                SumPositionInfo.Gamma1PercentageDollarString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Gamma1PercentageDollar);

                SumPositionInfo.Delta1PercentageDollar = objPositionItemViewModel.Delta1PercentageDollar +
                                                        objSimPositionItemViewModel.Delta1PercentageDollar;
                SumPositionInfo.Delta1PercentageDollarString =
                    m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Delta1PercentageDollar);
                SumPositionInfo.Vanna1PercentageDollar = objPositionItemViewModel.Vanna1PercentageDollar +
                                                        objSimPositionItemViewModel.Vanna1PercentageDollar;
                SumPositionInfo.Vanna1PercentageDollarString =
                    m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Vanna1PercentageDollar);

                SumPositionInfo.Theta = objPositionItemViewModel.Theta + objSimPositionItemViewModel.Theta;
                SumPositionInfo.ThetaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Theta);

                SumPositionInfo.Vega = objPositionItemViewModel.Vega + objSimPositionItemViewModel.Vega;
                SumPositionInfo.VegaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Vega);

                SumPositionInfo.Rho = objPositionItemViewModel.Rho + objSimPositionItemViewModel.Rho;
                SumPositionInfo.RhoString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Rho);

                SumPositionInfo.TimeValue = objPositionItemViewModel.TimeValue + objSimPositionItemViewModel.TimeValue;
                SumPositionInfo.TimeValueString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.TimeValue);

                SumPositionInfo.Charm = objPositionItemViewModel.Charm + objSimPositionItemViewModel.Charm;
                SumPositionInfo.CharmString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Charm);

                SumPositionInfo.Vanna = objPositionItemViewModel.Vanna + objSimPositionItemViewModel.Vanna;
                SumPositionInfo.VannaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Vanna);

                SumPositionInfo.Vomma = objPositionItemViewModel.Vomma + objSimPositionItemViewModel.Vomma;
                SumPositionInfo.VommaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Vomma);

                SumPositionInfo.Speed = objPositionItemViewModel.Speed + objSimPositionItemViewModel.Speed;
                SumPositionInfo.SpeedString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Speed);

                SumPositionInfo.Zomma = objPositionItemViewModel.Zomma + objSimPositionItemViewModel.Zomma;
                SumPositionInfo.ZommaString = m_objOrderService.ConvertToDollarGreeksString(SumPositionInfo.Zomma);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Totals the checked rows of one side into its summary row and formats each total as a
        /// dollar string. An empty list blanks the row, but a list whose rows are all unchecked
        /// gives zeros instead.
        /// </summary>
        private void CalculateSumPosition(List<PositionItemViewModel> arrPosition, PositionItemViewModel objSumPosition)
        {
            decimal allCurrentPNL = 0;
            decimal allForward = 0;
            decimal allToday = 0;
            decimal allTradeTheory = 0;
            decimal allEndTheoryByTrade = 0;
            decimal allTheoPnLByTrade = 0;
            decimal allTheory = 0;
            decimal sumAllPosDelta = 0;
            decimal allDelta = 0;
            decimal allGamma = 0;
            decimal allGamma1PercentageDollar = 0;
            decimal allDelta1PercentageDollar = 0;
            decimal allVanna1PercentageDollar = 0;
            decimal allTheta = 0;
            decimal allVega = 0;
            decimal allRho = 0;
            decimal allTimeValue = 0;
            decimal allCharm= 0;
            decimal allVanna = 0;
            decimal allVomma = 0;
            decimal allSpeed = 0;
            decimal allZomma = 0;
            int iNetPos = 0;
            // An empty list blanks the summary row rather than showing zeros.
            if (arrPosition.Count == 0)
            {
                objSumPosition.ClearDataWithBlank();
                return;
            }

            foreach (PositionItemViewModel positionItem in arrPosition)
            {
                if (!positionItem.NeedAnalyze)
                {
                    continue;
                }

                allCurrentPNL += positionItem.CurrentPNL;
                allForward += positionItem.ForwardPNL;
                allToday += positionItem.TodayProfit;
                // By-trade floating profit only feeds the summary row's string. No numeric total
                // field is set from it.
                allTradeTheory += positionItem.FloatProfitByTrade;
                allEndTheoryByTrade += positionItem.EndTheoryByTrade;
                allTheoPnLByTrade += positionItem.TheoPnLByTrade;
                allTheory += positionItem.Theory;
                if (decimal.TryParse(positionItem.PosDeltaString, out var posDelta))
                {
                    sumAllPosDelta += posDelta;
                }

                allDelta += positionItem.Delta;
                allGamma += positionItem.Gamma;
                allGamma1PercentageDollar += positionItem.Gamma1PercentageDollar;
                allDelta1PercentageDollar += positionItem.Delta1PercentageDollar;
                allVanna1PercentageDollar += positionItem.Vanna1PercentageDollar;
                allTheta += positionItem.Theta;
                allVega += positionItem.Vega;
                allRho += positionItem.Rho;
                allTimeValue += positionItem.TimeValue;
                allCharm += positionItem.Charm;
                allVanna += positionItem.Vanna;
                allVomma += positionItem.Vomma;
                allSpeed += positionItem.Speed;
                allZomma += positionItem.Zomma;
                iNetPos += positionItem.NetPos;
            }

            objSumPosition.Theory = allTheory;
            objSumPosition.TodayProfit = allToday;
            objSumPosition.CurrentPNL = allCurrentPNL;
            objSumPosition.ForwardPNL = allForward;
            objSumPosition.Delta = allDelta;
            objSumPosition.Gamma = allGamma;
            objSumPosition.Gamma1PercentageDollar = allGamma1PercentageDollar;
            objSumPosition.Delta1PercentageDollar = allDelta1PercentageDollar;
            objSumPosition.Vanna1PercentageDollar = allVanna1PercentageDollar;
            objSumPosition.Theta = allTheta;
            objSumPosition.Vega = allVega;
            objSumPosition.Rho = allRho;
            objSumPosition.TimeValue = allTimeValue;
            objSumPosition.Charm = allCharm;
            objSumPosition.Vanna = allVanna;
            objSumPosition.Vomma = allVomma;
            objSumPosition.Speed = allSpeed;
            objSumPosition.Zomma = allZomma;
            objSumPosition.EndTheoryByTrade = allEndTheoryByTrade;
            objSumPosition.TheoPnLByTrade = allTheoPnLByTrade;
            objSumPosition.UpdateNetPos(iNetPos, true);

            objSumPosition.TodayProfitString = m_objOrderService.ConvertToDollarGreeksString(allToday);
            objSumPosition.FloatProfitByTradeString = m_objOrderService.ConvertToDollarGreeksString(allTradeTheory);
            objSumPosition.EndTheoryByTradeString = m_objOrderService.ConvertToDollarGreeksString(allEndTheoryByTrade);
            objSumPosition.TheoPnLByTradeString = m_objOrderService.ConvertToDollarGreeksString(allTheoPnLByTrade);
            objSumPosition.TheoryString = m_objOrderService.ConvertToDollarGreeksString(allTheory);
            objSumPosition.CurrentPNLString = m_objOrderService.ConvertToDollarGreeksString(allCurrentPNL);
            objSumPosition.ForwardPNLString = m_objOrderService.ConvertToDollarGreeksString(allForward);
            objSumPosition.PosDeltaString = sumAllPosDelta.ToString();
            objSumPosition.DeltaString = m_objOrderService.ConvertToDollarGreeksString(allDelta);
            objSumPosition.GammaString = m_objOrderService.ConvertToDollarGreeksString(allGamma);
            objSumPosition.Gamma1PercentageDollarString = m_objOrderService.ConvertToDollarGreeksString(allGamma1PercentageDollar);
            objSumPosition.Delta1PercentageDollarString = m_objOrderService.ConvertToDollarGreeksString(allDelta1PercentageDollar);
            objSumPosition.Vanna1PercentageDollarString = m_objOrderService.ConvertToDollarGreeksString(allVanna1PercentageDollar);
            objSumPosition.CharmString = m_objOrderService.ConvertToDollarGreeksString(allCharm);
            objSumPosition.VannaString = m_objOrderService.ConvertToDollarGreeksString(allVanna);
            objSumPosition.VommaString = m_objOrderService.ConvertToDollarGreeksString(allVomma);
            objSumPosition.SpeedString = m_objOrderService.ConvertToDollarGreeksString(allSpeed);
            objSumPosition.ZommaString = m_objOrderService.ConvertToDollarGreeksString(allZomma);
            objSumPosition.ThetaString = m_objOrderService.ConvertToDollarGreeksString(allTheta);
            objSumPosition.VegaString = m_objOrderService.ConvertToDollarGreeksString(allVega);
            objSumPosition.RhoString = m_objOrderService.ConvertToDollarGreeksString(allRho);
            objSumPosition.TimeValueString = m_objOrderService.ConvertToDollarGreeksString(allTimeValue);
        }

        /// <summary>
        /// Maps each sim row's symbol, without the page prefix, to its average price. If two
        /// accounts hold the same symbol, the one enumerated later wins.
        /// </summary>
        public Dictionary<string, decimal> GetSimPositionAvgPrice()
        {
            Dictionary<string, decimal> mapResult = new Dictionary<string, decimal>();
            foreach (KeyValuePair<string, PositionItemViewModel> keyValue in m_mapSimPositionItem)
            {
                mapResult[keyValue.Value.Symbol] = keyValue.Value.AvgPrice;
            }

            return mapResult;
        }

        /// <summary>
        /// Deletes every real row of the account. Matching rows are collected first and deleted in
        /// a second pass, each through UpdatePosition with a cache whose quantities are all zero.
        /// Sim rows are left alone.
        /// </summary>
        private void LogoutAccount(string strAccount)
        {
            try
            {
                List<PositionCache> arrPositionCache = new List<PositionCache>();
                WriteLog(strAccount ?? "");
                foreach (KeyValuePair<string, PositionItemViewModel> keyValue in m_mapPositionItem)
                {
                    // This is an exact account match on the prefix of "account:symbol" keys. Matched
                    // rows are rebuilt with zero quantities, which deletes them.
                    if (!keyValue.Key.StartsWith(strAccount + ":", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    PositionCache objPositionCache = new PositionCache
                    {
                        Symbol = keyValue.Value.Symbol,
                        Account = keyValue.Value.Account
                    };
                    arrPositionCache.Add(objPositionCache);
                }

                for (int i = 0; i < arrPositionCache.Count; i++)
                {
                    UpdatePosition(arrPositionCache[i]);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Requests a sim of the page's underlying symbol through the order service. The row
        /// appears only once the service echoes it back as a sim event.
        /// </summary>
        private void OnAddUnderlying()
        {
            try
            {
                WriteLog();
                string strUnderlying = GetPageSymbol(m_strUnderlyingSymbol);
                if (!m_mapSimPositionItem.ContainsKey(strUnderlying))
                {
                    WriteLog("UnderlyingSymbol:" + strUnderlying);
                    // A stock underlying starts with 100 units; any other underlying starts with
                    // 1.
                    if (m_strUnderlyingSymbol.Contains("TC.S."))
                    {
                        SetSimPosition(m_strUnderlyingSymbol, 100);
                    }
                    else
                    {
                        SetSimPosition(m_strUnderlyingSymbol, 1);
                    }
                }
                else
                {
                    WriteLog($"{m_strUnderlyingSymbol} is exist");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Prefixes the page, when the symbol lacks one, and sends the quantity to the order
        /// service. Local rows and caches are not changed here.
        /// </summary>
        private void SetSimPosition(string strSymbol, int iQuantity)
        {
            try
            {
                strSymbol = GetPageSymbol(strSymbol);
                m_objOrderService.SetSimPosition(strSymbol, iQuantity, null);
                WriteLog($"Symbol:{strSymbol}, Quantity:{iQuantity}");
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Bound to the popup button. OnAddStrategy closes the popup again after either choice.
        /// </summary>
        private void OnOpenPopup()
        {
            IsPopupOpen = true;
        }

        /// <summary>
        /// "selector" gathers the listed sim symbols containing ".O." and raises OpenSymbolSelector
        /// with them. Any other argument opens the position matrix widget.
        /// </summary>
        private void OnAddStrategy(string type)
        {
            if (type == "selector")
            {
                try
                {
                    List<string> objList = new List<string>();
                    for (int i = 0; i < SimPositionItemsSource.Count; i++)
                    {
                        if (!(SimPositionItemsSource[i] is PositionItemViewModel objPosition))
                        {
                            continue;
                        }
                        if (objPosition.Symbol != "" && objPosition.Symbol.Contains(".O."))
                        {
                            objList.Add(objPosition.Symbol);
                        }
                    }
                    WriteLog($"OpenSymbolSelector symbol count:{objList.Count}");
                    OpenSymbolSelector?.Invoke(objList);
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true);
                }
            }

            else
            {
                OpenPositionMatrix();
            }

            IsPopupOpen = false;
        }

        /// <summary>
        /// Publishes an open-widget request on the widget-to-transaction channel. When class info
        /// is known it is passed along, with its name as the tag. AddNewWindow is false.
        /// </summary>
        private void OpenPositionMatrix()
        {
            try
            {
                OpenWidgetByClassTypeEventPlatformArgs arg = new OpenWidgetByClassTypeEventPlatformArgs(this);
                if (m_objClassTypeInfo != null)
                {
                    arg.ClassTypeInfo = m_objClassTypeInfo;
                    arg.Tag = arg.ClassTypeInfo.Name;
                }
                arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.AdditionalOptionStrategiesParams;
                arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.WidgetToTransaction);
                arg.AddNewWindow = false;
                PositionAnalyzerModule.m_objEventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel)
                    .Publish(arg);

                if (m_objClassTypeInfo != null)
                {
                    WriteLog("OpenPositionMatrix classTypeInfo name: " + m_objClassTypeInfo.Name);
                }
                else
                {
                    WriteLog("OpenPositionMatrix without classTypeInfo");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Applies the symbol selector's result. Each chosen symbol not yet held is requested at
        /// quantity 1. Held ".O." sims missing from the new choice are requested at 0. The row keys
        /// are snapshotted before any request.
        /// </summary>
        public void OnNewSimPosition(List<string> arrSymbol)
        {
            try
            {
                List<string> arrCombinationKey = new List<string>(m_mapSimPositionItem.Keys);
                foreach (string symbol in arrSymbol)
                {
                    AddSimSymbol(symbol);
                }

                // 移除多轮询列表有但新选到视窗不包含的合约(应该很少发生)
                for (int i = 0; i < arrCombinationKey.Count; i++)
                {
                    // Takes the page symbol after the first ':' of the row key.
                    string strPageSymbol = arrCombinationKey[i].Split(new[] { ':' })[1];
                    if (strPageSymbol.Contains(".O.") && !arrSymbol.Contains(strPageSymbol))
                    {
                        SetSimPosition(strPageSymbol, 0);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Requests quantity 1 when the map has no entry under the page symbol. An existing entry
        /// leaves the position as it is.
        /// </summary>
        public void AddSimSymbol(string strSymbol)
        {
            string strPageSymbol = GetPageSymbol(strSymbol);
            if (!m_mapSimPositionItem.ContainsKey(strPageSymbol))
            {
                WriteLog("Symbol:" + strPageSymbol);
                SetSimPosition(strSymbol, 1);
            }
        }

        /// <summary>
        /// Any symbol containing "Page" anywhere passes unchanged, so a symbol that merely contains
        /// that text would not get a prefix.
        /// </summary>
        private string GetPageSymbol(string strSymbol)
        {
            // Symbols already carrying a page prefix are passed through. Otherwise this prefixes
            // "Page{n}:", which keeps sims separate per page.
            if (strSymbol.Contains("Page"))
            {
                return strSymbol;
            }
            else
            {
                // For example, SimPage 2 and "ABC" give "Page2:ABC".
                return $"Page{SimPage}:{strSymbol}";
            }
        }

        /// <summary>
        /// Returns the shared cache entry for a symbol, creating it and subscribing quotes and
        /// Greeks on first use. An empty symbol gets a fresh, unshared entry and no subscription.
        /// </summary>
        private async Task<CalculateQuoteInfo> GetCalculateQuoteInfo(string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
            {
                WriteLog("Empty Symbol");
                return new CalculateQuoteInfo();
            }

            if (!m_mapCalculateQuoteInfo.ContainsKey(strSymbol))
            {
                m_mapCalculateQuoteInfo.TryAdd(strSymbol, new CalculateQuoteInfo());
            }

            CalculateQuoteInfo objCalculateInfo = m_mapCalculateQuoteInfo[strSymbol];
            if (!m_arrSubSymbol.Contains(strSymbol))
            {
                m_arrSubSymbol.Add(strSymbol);
                m_objQuoteService.SubSymbol(strSymbol);
                m_objQuoteService.SubGreeks(strSymbol, "");
                WriteLog("SubQuote:" + strSymbol);
            }

            // Waits on a pool thread up to 3000 ms for the first quote to arrive. On timeout it
            // still returns the cache entry, whose prices stay at their defaults (zero unless
            // CalculateQuoteInfo sets others), so callers must tolerate a price that is not yet
            // filled in.
            return await Task.Run(() =>
            {
                // SpinUntil checks QuoteReady repeatedly for up to 3000 ms. Once one quote has
                // arrived, later calls return at once.
                SpinWait.SpinUntil(() => objCalculateInfo.QuoteReady, 3000);
                if (!objCalculateInfo.QuoteReady)
                {
                    WriteLog($"symbol:{strSymbol} get quote time out. quote:{objCalculateInfo.QuoteReady}");
                }

                return objCalculateInfo;
            });
        }

        /// <summary>
        /// Chooses the price a sim row opens at from the quote cache and the price type, then
        /// rounds it to the tick size's decimals. A price type not listed leaves 0.
        /// </summary>
        public decimal GetPrice(string strSymbol, BSType bsType, CalculateQuoteInfo objQuoteCache, PriceType enumPriceType)
        {
            decimal dPrice = 0;
            int iDecimalPoint = GlobalFunction.GetTickSizeDecimalPointCount(PositionAnalyzerModule.m_objSymbolInfoService.GetTickSize(strSymbol));
            switch (enumPriceType)
            {
                case PriceType.MidPrice:
                    dPrice = objQuoteCache.Mid;
                    break;

                case PriceType.CustomPrice:
                    // A custom price is read back from the per-page settings key. If the stored
                    // value is still the sentinel, the mid price is used instead.
                    dPrice = decimal.Parse(TCoreAPI.Util.ReadString("PositionAnalyzer", GetPageSymbol(strSymbol) + ".AvgPrice", new decimal(-1, -1, -1, true, 0).ToString(),
                        GlobalDefine.USER_SETTING_PATH, "utf-8", 1024));
                    if (dPrice == new decimal(-1, -1, -1, true, 0))
                    {
                        dPrice = objQuoteCache.Mid;
                    }
                    break;

                // The latest price is the trading price the quote handler stored, which falls back
                // to the reference price and then 0.
                case PriceType.LatestPrice:
                    dPrice = objQuoteCache.TradingPrice;
                    break;

                // For a buy the ask is taken and for a sell the bid. Best_Bid below uses the
                // reverse pairing.
                case PriceType.Best_Ask:
                    if (bsType == BSType.Buy)
                    {
                        dPrice = objQuoteCache.Ask;
                    }
                    else
                    {
                       dPrice = objQuoteCache.Bid;
                    }
                    break;

                case PriceType.Best_Bid:
                    if (bsType == BSType.Buy)
                    {
                        dPrice = objQuoteCache.Bid;
                    }
                    else
                    {
                        dPrice = objQuoteCache.Ask;
                    }
                    break;
            }
            // Rounds to the number of decimals in the symbol's tick size. For example, a tick of
            // 0.05 gives 2 decimals, so 12.347 becomes 12.35.
            return Math.Round(dPrice, iDecimalPoint);
        }

        /// <summary>
        /// Prefixes each message with the filter key, the class name and the calling method. For
        /// example, a message from AddPosition on key 3, page 2 starts
        /// "[3-P2][PositionsFilterViewModel]AddPosition() ".
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            PositionAnalyzerModule.WriteLog($"[{m_strUniKey}][PositionsFilterViewModel]{strCallerName}() {strMsg}",
                bIsException);
        }

        /// <summary>
        /// Stops the summary timer, detaches the six handlers that RegisterAll attached, and
        /// unsubscribes every symbol this filter subscribed for quotes and Greeks.
        /// </summary>
        public void Dispose()
        {
            m_objCalculateSumPositionTimer?.Stop();
            m_objOrderService.OnPosition -= OnPosition;
            m_objOrderService.OnSimPosition -= OnSimPosition;
            m_objOrderService.OnQuerySimPosition -= OnQuerySimPosition;
            m_objOrderService.OnPositionRemove -= OnPositionRemove;

            m_objQuoteService.OnGreeksData -= OnGreeksData;
            m_objQuoteService.OnQuoteData -= OnQuoteData;

            UnsubscribeAll();
        }
    }
}
