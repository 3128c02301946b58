/*
 * Holds the state behind a position-tracker screen and turns order-service and quote-service
 * events into updates of its summary collections. Margin callbacks fill per-account dictionaries
 * keyed "BrokerID-AccountID" and then push signals onto queues that worker objects drain. Each
 * worker is created on first use and resumed after that. Setup runs in this order: the constructor
 * starts the two Worker loops, SetService subscribes to the services and asks each account for its
 * margin, and InitUI builds the subtitle and month lists before resetSubTitle seeds the total
 * rows. Dispose undoes the subscriptions and stops the workers.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.PositionService;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using static I4Framework.Func;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Must be assigned before InitUI, SetLoaded or any margin or greeks callback runs, because
        /// those paths read view without a null check.
        /// </summary>
        public PositionTrackerView view;

        public string SelectedSubTotalTitle { get; set; } = "";
        public string SelectedSubTotltSection { get; set; } = "";

        private IPositionService _positionService;

        /// <summary>
        /// A new random GUID string is made for each instance.
        /// </summary>
        public string txid = Guid.NewGuid().ToString();

        private List<string> m_listBrokerAcc = new List<string>();

        /// <summary>
        /// This one instance is the "ALL" total row. resetSubTitle adds it to both the by-contract
        /// collection and its _total twin, so a change to either list's entry changes the other.
        /// </summary>
        private PositionSummary totalRow = new PositionSummary(new PositionData(), 1, "");

        private ObservableCollection<PositionSummary> _positionSummariesByContract = new ObservableCollection<PositionSummary>();
        private ObservableCollection<PositionSummary> _positionSummariesByContract_total = new ObservableCollection<PositionSummary>();

        private int _selctedSubTitle;

        private ObservableCollection<PositionSummary> _positionSummariesByType = new ObservableCollection<PositionSummary>();

        private ObservableCollection<PositionSummary> _positionSummariesByMonth = new ObservableCollection<PositionSummary>();

        private ObservableCollection<PositionData> _positionList = new ObservableCollection<PositionData>();

        private ListCollectionView _positionSummariesByTypeView;

        public ConcurrentDictionary<string, string> _mapPositionKey = new ConcurrentDictionary<string, string>();

        public List<PositionData> _postrackList = new List<PositionData>();

        public List<PositionData> _groupList = new List<PositionData>();

        public List<TradingAccount> _accountList = new List<TradingAccount>();

        private RelayCommand<object> _filterColumnCommand;

        private RelayCommand<object> _selectAllCommand;

        private ICommand _filterCommand;

        private bool _DoNotCalcTodayExpirePosition;

        public Timer timer_sort;

        private List<string> _subtitleList = new List<string>();

        private ConcurrentDictionary<string, string> _mapDefault = new ConcurrentDictionary<string, string>();

        private ConcurrentDictionary<string, List<string>> _mapMonList = new ConcurrentDictionary<string, List<string>>();

        private ConcurrentDictionary<string, string> _mapSelect = new ConcurrentDictionary<string, string>();

        private Dictionary<string, string> _mapSelectName = new Dictionary<string, string>();

        private ConcurrentDictionary<string, PositionData> _mapPositionData = new ConcurrentDictionary<string, PositionData>();

        private ConcurrentDictionary<string, string> _mapCalRank = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Only the by-contract lock is passed to EnableCollectionSynchronization in the
        /// constructor.
        /// </summary>
        private object uiThreadLockObject_PositionSummariesByAccount = new object();
        private object uiThreadLockObject_PositionSummariesByExchange = new object();
        private object uiThreadLockObject_PositionSummariesByContract = new object();
        private object uiThreadLockObject_PositionSummariesByProduct = new object();
        private object uiThreadLockObject_TotalPositionSummaries = new object();
        public TotalMonitor CTMonitor = new TotalMonitor();
        public List<DetailMonitor> DetailRankingList = new List<DetailMonitor>();
        public Dictionary<DetailMonitorClassification, DetailMonitor> _mapDetailRankingList = new Dictionary<DetailMonitorClassification, DetailMonitor>();
        /// <summary>
        /// Both workers are started in the constructor and stopped in Dispose. _RankUpdate is also
        /// resumed from SetLoaded when detail rankings exist.
        /// </summary>
        private Worker _DataUpdate = new Worker();
        private Worker _RankUpdate = new Worker();
        /// <summary>
        /// UpdateMonthGreeksQueue only ever receives empty dictionaries here. An entry acts as a
        /// wake-up signal for MonthGreeks_Update rather than as data.
        /// </summary>
        private ConcurrentQueue<string> DataUpdateQueue = new ConcurrentQueue<string>();
        private ConcurrentQueue<string> UpdateSummaryQueue = new ConcurrentQueue<string>();
        private ConcurrentQueue<Dictionary<string, string>> UpdateMonthGreeksQueue = new ConcurrentQueue<Dictionary<string, string>>();
        public ConcurrentQueue<string> UpdateGroupingSummaryQueue = new ConcurrentQueue<string>();
        private bool _isDetail = true;
        private bool _isQuery = false;
        private bool _isHideNoPos = true;
        private bool _isMonthGreeks = false;
        private Visibility _MonthVisibility = Visibility.Hidden;
        private bool _isSingle = false;
        public TradingAccount selectedAccount = null;

        private bool _isExpendColumnVisibility = false;

        private bool _isAcctFilter = true;

        private Summary_Update summary_Update;
        private MonthGreeks_Update monthGreeks_Update;
        public GroupingSummary_Update groupingSummary_Update;
        private bool _isLoaded = false;
        public SubTotalSummary_Update subTotalSummary_Update;
        public RiskRate_Update riskRate_Update;
        public Dictionary<string, Dictionary<string, decimal>> m_dicUnderlyingDSqrtVega = new Dictionary<string, Dictionary<string, decimal>>();
        /// <summary>
        /// Each collection change on PositionLists hands the value 1 to AddCalcSubTotalQueue.
        /// </summary>
        private ConcurrentQueue<int> CalcSubTotalQueue = new ConcurrentQueue<int>();
        /// <summary>
        /// Tokens are enqueued by AddUpdateRiskRiskQueue and drained all at once by UpdateRiskRate,
        /// so a burst of margin updates produces a single recalculation.
        /// </summary>
        private ConcurrentQueue<string> UpdateRiskRateQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// These four maps share the "BrokerID-AccountID" key. Market premium is written from both
        /// margin paths; the risk rate, current margin and dynamic equity maps are written only by
        /// OnBalanceMargin when the view type is All.
        /// </summary>
        public ConcurrentDictionary<string, decimal> m_dicAccountMarketPremium = new ConcurrentDictionary<string, decimal>();
        public ConcurrentDictionary<string, decimal> m_dicAccountRiskRate = new ConcurrentDictionary<string, decimal>();
        public ConcurrentDictionary<string, decimal> m_dicAccountCurrMargin = new ConcurrentDictionary<string, decimal>();
        public ConcurrentDictionary<string, decimal> m_dicAccountDynamicEquity = new ConcurrentDictionary<string, decimal>();

        private List<string> m_listFilterBroker = new List<string>();
        private List<string> _filterContact = new List<string>();
        private List<string> _filterAccount = new List<string>();
        private List<string> _filterExchange = new List<string>();
        private bool m_bIsExpand = true;
        private SymbolInfoBase selectedSymbolInfo;
        public string m_strType = "";
        private int _selectAccList = 0;
        private bool EnableSubTotalQueue = true;
        private PositionSummary _subTitleSelectedSummary = null;
        private PositionSummary _subTotalSelectedSummary = null;
        public GreeksType m_GreeksType;
        /// <summary>
        /// Setting a symbol whose Symbol string matches the current one does nothing, so no
        /// PropertyChanged is raised. An assignment that involves null on either side is always
        /// applied and raised.
        /// </summary>
        public SymbolInfoBase SelectedSymbolInfo
        {
            get => selectedSymbolInfo;
            set
            {
                if( selectedSymbolInfo != null && value != null)
                    if (selectedSymbolInfo.Symbol == value.Symbol) return;
                selectedSymbolInfo = value;
                RaisePropertyChanged(nameof(SelectedSymbolInfo));
            }
        }
        /// <summary>
        /// Becomes true at the end of setsubtitlelist whether or not the subtitle and month loading
        /// threw an exception.
        /// </summary>
        private bool getSymbolMonthList_ok = false;

        /// <summary>
        /// Registers for three message groups that arrive at OnFrameworkMessageEx, then starts the
        /// contract-summary and ranking loops.
        /// </summary>
        public PositionTrackerViewModel(IPositionService positionService)
        {
            
            _positionService = positionService;
            FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveRTMonitorSetting");
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveCMonitorSetting");
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveDetailMonitorSetting");
            // This lets WPF bindings accept changes to PositionSummariesByContract made from
            // non-UI threads, as long as writers take the same lock object.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(PositionSummariesByContract, uiThreadLockObject_PositionSummariesByContract);
            _DataUpdate.Start(DoUpdateContractSummary);
            _RankUpdate.Start(DoUpdateRank);

            // Every add, remove or reset on PositionLists asks for a subtotal recalculation.
            PositionLists.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PositionLists_CollectionChanged);
            _positionSummariesByTypeView = new ListCollectionView(_positionSummariesByType);
            // DeferRefresh holds back the view refresh until the sort description is in place, so
            // the view sorts by Title ascending once instead of refreshing twice.
            using (_positionSummariesByTypeView.DeferRefresh())
            {
                _positionSummariesByTypeView.SortDescriptions.Add(
                    new SortDescription("Title", ListSortDirection.Ascending));
            }
        }

        private void PositionLists_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            AddCalcSubTotalQueue(1);

        }

        /// <summary>
        /// The All type loads class info for every product. That load runs on a new thread, and
        /// other types run it inline. In the All case RestoreDetailMonitor can run before
        /// setsubtitlelist has finished.
        /// </summary>
        public void InitUI()
        {
            if (view.m_PositionType == PositionTrackerView.PositionType.All)
            {
                Thread t = new Thread(() =>
                {
                    setsubtitlelist();
                });
                t.Start();
            }
            else
            {
                setsubtitlelist();
            }
            RestoreDetailMonitor();
        }

        /// <summary>
        /// Records the chosen greeks type and asks every trading account for a fresh margin.
        /// Replies go to OnQueryCompleted, which may enqueue further month-greeks signals.
        /// </summary>
        public void GreeksClick(GreeksType greeksType)
        {
            try
            {
                m_GreeksType = greeksType;
                List<TradingAccount> list = PositionTrackerModule.OrderService.GetTradingAccount();
                foreach (TradingAccount account in list)
                {
                    PositionTrackerModule.OrderService.QueryMargin(account.BrokerId, account.AccountId, "", OnQueryCompleted);
                }

                // An empty signal is queued before the worker is started or resumed, so the worker
                // has something to drain when it wakes.
                UpdateMonthGreeksQueue.Enqueue(new Dictionary<string, string>());
                if (monthGreeks_Update == null)
                {
                    monthGreeks_Update = new MonthGreeks_Update(this);
                    monthGreeks_Update.Start();
                }
                else
                {
                    monthGreeks_Update.Resume();
                }

                if (SubTitleSummary != null)
                {
                    SubTitleSummary.ForEach(x => x.NotifyUpdate(this));
                }

                // ToList takes a snapshot so the rows can be updated while PositionLists changes
                // on another thread. Group rows are skipped, and only single positions recompute
                // their greeks from the market-premium map.
                foreach (var vData in PositionLists.ToList())
                {
                    if (!vData.IsGroup)
                    {
                        vData.GreeksUpdate(m_dicAccountMarketPremium);
                    }
                        
                }
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Callback for QueryMargin. For example, broker "B1" with account "7" is stored under
        /// "B1-7".
        /// </summary>
        private void OnQueryCompleted(BalanceMargin margin)
        {
            try
            {
                string sAccountKey = margin.BrokerID + "-" + margin.AccountID;

                Decimal parseVal;
                // Only base-currency replies with a premium that parses to a non-zero number are
                // kept. A zero or unparsable premium leaves any earlier value untouched.
                if (margin.CurrencyToClient == "BaseCurrency" &&
                    Decimal.TryParse(margin.MarketPremium, out parseVal) &&
                    parseVal != 0)
                {
                    // The lock also covers the queue and the worker start, so two callbacks cannot
                    // both see monthGreeks_Update as null and create two workers.
                    lock (m_dicAccountMarketPremium)
                    {
                        m_dicAccountMarketPremium[sAccountKey] = parseVal;

                        UpdateMonthGreeksQueue.Enqueue(new Dictionary<string, string>());
                        if (monthGreeks_Update == null)
                        {
                            monthGreeks_Update = new MonthGreeks_Update(this);
                            monthGreeks_Update.Start();
                        }
                        else
                        {
                            monthGreeks_Update.Resume();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                var line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                SystemLogger(LogStatus.ERROR, this, ex.Message + "  " + line.ToString() + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the loaded flag to every row. Only when the view becomes loaded does it rebuild
        /// the grouping summaries, which means unloaded views just stop flagging rows.
        /// </summary>
        public void SetLoaded(bool bLoaded) {

            _isLoaded = bLoaded;
            if (PositionLists != null)
            {

                foreach (var vData in PositionLists)
                {
                    vData.IsLoaded = bLoaded;
                }
                if (bLoaded)
                {
                    // "clear" is queued before the rows are refreshed and "update" after, so the
                    // grouping worker sees a reset followed by a rebuild from the refreshed rows.
                    UpdateGroupingSummaryQueue.Enqueue("clear");
                    if (groupingSummary_Update == null)
                    {
                        groupingSummary_Update = new GroupingSummary_Update(this);
                        groupingSummary_Update.Start();
                    }
                    else
                    {
                        groupingSummary_Update.Resume();
                    }

                    foreach (var vData in PositionLists)
                    {
                        // Only rows that pass the current filter are refreshed. Hidden rows keep
                        // their older values until a later load.
                        if (DataFilter(vData))
                        {
                            if (!vData.IsGroup)
                            {
                                vData.Update(vData, m_dicAccountMarketPremium);
                                // Ranking keys are gathered only when at least one detail ranking
                                // monitor exists. The ContainsKey check keeps each position key
                                // once.
                                if (DetailRankingList.Count > 0)
                                {
                                    lock (_mapCalRank)
                                    {
                                        if (!_mapCalRank.ContainsKey(vData.PositionKey))
                                        {
                                            _mapCalRank[vData.PositionKey] = vData.PositionKey;
                                        }
                                    }
                                }
                            }

                        }
                             
                    }

                    UpdateGroupingSummaryQueue.Enqueue("update");
                    if (groupingSummary_Update == null)
                    {
                        groupingSummary_Update = new GroupingSummary_Update(this);
                        groupingSummary_Update.Start();
                    }
                    else
                    {
                        groupingSummary_Update.Resume();
                    }
                    if (DetailRankingList.Count > 0)
                    {
                        _RankUpdate.Resume();
                    }
                    // Summaries that were marked while the view was unloaded get one notification
                    // now, and their flag is then reset.
                    foreach (var vsum in SubTitleSummary)
                    {
                        if (vsum.isNeedUpdate)
                        {
                            vsum.NotifyUpdate(this);
                            vsum.isNeedUpdate = false;
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Undoes what the constructor and SetService set up: message registrations, the two worker
        /// loops and the service event handlers. Then it empties the by-contract collection. Any
        /// exception is logged and not rethrown.
        /// </summary>
        public void Dispose() {
            try
            {
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveRTMonitorSetting");
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveCMonitorSetting");
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveDetailMonitorSetting");

                _DataUpdate.Stop();
                _RankUpdate.Stop();

                PositionTrackerModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                PositionTrackerModule.OrderService.OnBalanceMargin -= OnBalanceMargin;
                PositionTrackerModule.OrderService.OnPosition -= OrderService_OnPosition;
                
                PositionTrackerModule.QuoteService.OnSetTopic -= QuoteService_OnSetTopic;
                PositionTrackerModule.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
                PositionSummariesByContract.Clear();
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(String.Format("[{0}] {1}", "PositionTrackerViewModel", ex.Message), (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Subscribes to account and margin events and runs OnAccountUpdate once for the current
        /// accounts. Then it subscribes three quote topics and the greeks feed, and requests margin
        /// for each account, whose replies go to OnQueryCompleted.
        /// </summary>
        public void SetService() {
            PositionTrackerModule.OrderService.OnAccountUpdate += OnAccountUpdate;
            PositionTrackerModule.OrderService.OnBalanceMargin += OnBalanceMargin;

            OnAccountUpdate();
         
     
            PositionTrackerModule.QuoteService.TopicSub("App_MarginIsInteger");
            PositionTrackerModule.QuoteService.TopicSub("App_ShortDollarGreeks");
            PositionTrackerModule.QuoteService.TopicSub("App_UpdateGreeksSetting2");
            PositionTrackerModule.QuoteService.OnSetTopic += QuoteService_OnSetTopic;
            PositionTrackerModule.QuoteService.OnGreeksData += QuoteService_OnGreeksData;

            List<TradingAccount> list = PositionTrackerModule.OrderService.GetTradingAccount();
            foreach (TradingAccount account in list)
            {
                PositionTrackerModule.OrderService.QueryMargin(account.BrokerId, account.AccountId, "", OnQueryCompleted);
            }

        }

        /// <summary>
        /// For each sub-title summary hedged with the incoming symbol, the new delta text is stored
        /// and the view recomputes the hedge quantity for that summary.
        /// </summary>
        private void QuoteService_OnGreeksData(String symbol, GreeksData greeks)
        {
            foreach (PositionSummary item in SubTitleSummaryView)
            {
                if (item.HedgeSymbol == symbol) {
                    item.HedgeSymbolDelta = greeks.DeltaString;
                    view.StartCalcHedgeQty(item);

                }
            }
        }

        /// <summary>
        /// Handles pushed margin updates. Non-base-currency updates are ignored entirely, including
        /// the risk-rate refresh at the end.
        /// </summary>
        public void OnBalanceMargin(BalanceMargin balanceMargin, string s, bool b)
        {
            try
            {
                string sAccountKey = balanceMargin.BrokerID + "-" + balanceMargin.AccountID;

                if (balanceMargin.CurrencyToClient == "BaseCurrency")
                {
                    Decimal parseVal;
                    // Same rule as OnQueryCompleted: a zero or unparsable premium is not stored.
                    // When a premium is stored, every non-group row also recomputes its greeks
                    // here.
                    if (Decimal.TryParse(balanceMargin.MarketPremium, out parseVal) &&
                        parseVal != 0)
                    {
                        lock (m_dicAccountMarketPremium)
                        {
                            m_dicAccountMarketPremium[sAccountKey] = parseVal;

                            UpdateMonthGreeksQueue.Enqueue(new Dictionary<string, string>());
                            if (monthGreeks_Update == null)
                            {
                                monthGreeks_Update = new MonthGreeks_Update(this);
                                monthGreeks_Update.Start();
                            }
                            else
                            {
                                monthGreeks_Update.Resume();
                            }
                        }

                        foreach (var vData in PositionLists.ToList())
                        {
                            if (!vData.IsGroup)
                            {
                                vData.GreeksUpdate(m_dicAccountMarketPremium);
                            }

                        }

                    }
                    // Risk inputs are kept only for the All view type. The risk rate is stored
                    // whenever it parses. Margin and equity are stored only as a pair, and only
                    // when equity is non-zero, so the aggregate ratio in UpdateRiskRate never gets
                    // one without the other.
                    if (view.m_PositionType == PositionTrackerView.PositionType.All)
                    {
                        decimal decParse;
                        if (decimal.TryParse(balanceMargin.RiskRate, out decParse))
                        {
                            m_dicAccountRiskRate[sAccountKey] = decParse;
                        }

                        decimal decCurrMargin, decDynamicEquity;
                        if (decimal.TryParse(balanceMargin.CurrMargin, out decCurrMargin) &&
                         decimal.TryParse(balanceMargin.DynamicEquity, out decDynamicEquity) &&
                         decDynamicEquity != 0)
                        {
                            m_dicAccountCurrMargin[sAccountKey] = decCurrMargin;
                            m_dicAccountDynamicEquity[sAccountKey] = decDynamicEquity;
                        }

                        
                    }

                    // Runs for every base-currency update even when nothing was stored, so the
                    // displayed risk rate is recomputed each time.
                    AddUpdateRiskRiskQueue();
                }
                

            }
            catch (Exception ex)
            {
                var line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                SystemLogger(LogStatus.ERROR, this, ex.Message + "  " + line.ToString() + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// NoEquityOption views never get a risk rate, so for them no token is queued and no worker
        /// is created.
        /// </summary>
        public void AddUpdateRiskRiskQueue()
        {
            if (view.m_PositionType == PositionTrackerView.PositionType.NoEquityOption) return;
            UpdateRiskRateQueue.Enqueue("1");
            if (riskRate_Update == null)
            {
                riskRate_Update = new RiskRate_Update(this);
                riskRate_Update.Start();
            }
            else
            {
                riskRate_Update.Resume();
            }
        }
        
        /// <summary>
        /// Waits one second and then drains every queued token, so all updates in that window lead
        /// to one recalculation. The result is written to row 0 of the by-contract summaries, which
        /// resetSubTitle fills with the "ALL" total row. long.MinValue is written when no rate can
        /// be given.
        /// </summary>
        public void UpdateRiskRate() {
            try
            {
                Thread.Sleep(1000);
                if (UpdateRiskRateQueue.Count > 0)
                {
                    String strTemp;
                    while (UpdateRiskRateQueue.TryDequeue(out strTemp)) { };

                    // With exactly one account, its stored rate is shown, provided the filter is
                    // empty or lists that account. Otherwise row 0 gets long.MinValue.
                    if (AccountList.Count == 1)
                    {
                        String key = AccountList[0].BrokerId + "-" + AccountList[0].AccountId;
                        //帳號是否在filter篩選內
                        if (view.list_filter_account.Count == 0 || view.list_filter_account.Contains(key))
                        {
                            Decimal parseVal;
                            if (m_dicAccountRiskRate.TryGetValue(key, out parseVal))
                            {
                                if (_positionSummariesByContract.Count > 0)
                                {
                                    _positionSummariesByContract[0].RiskRate =
                                    parseVal;
                                }

                            }
                            else if (_positionSummariesByContract.Count > 0)
                            {
                                _positionSummariesByContract[0].RiskRate =
                                long.MinValue;
                            }


                        }
                        else if (_positionSummariesByContract.Count > 0)
                        {
                            _positionSummariesByContract[0].RiskRate =
                            long.MinValue;
                        }

                    }
                    else if (view.list_filter_account.Count == 1)
                    {
                        var entries = view.list_filter_account[0];

                        if (view.list_filter_account.Count == 0 || view.list_filter_account.Contains(entries))
                        {
                            Decimal parseVal;
                            if (m_dicAccountRiskRate.TryGetValue(entries, out parseVal))
                            {
                                if (_positionSummariesByContract.Count > 0)
                                {
                                    _positionSummariesByContract[0].RiskRate =
                                    parseVal;
                                }

                            }
                            else if (_positionSummariesByContract.Count > 0)
                            {
                                _positionSummariesByContract[0].RiskRate =
                                long.MinValue;
                            }

                        }
                        else if (_positionSummariesByContract.Count > 0)
                        {
                            _positionSummariesByContract[0].RiskRate =
                            long.MinValue;
                        }
                    }
                    else
                    {
                        Decimal currTotalMargin = 0;
                        Decimal dynaTotalEquity = 0;
                        foreach (var entries in m_dicAccountCurrMargin.Keys)
                        {
                            if (view.list_filter_account.Count == 0 || view.list_filter_account.Contains(entries))
                            {
                                currTotalMargin += m_dicAccountCurrMargin[entries];
                            }

                        }
                        foreach (var entries in m_dicAccountDynamicEquity.Keys)
                        {
                            if (view.list_filter_account.Count == 0 || view.list_filter_account.Contains(entries))
                            {
                                dynaTotalEquity += m_dicAccountDynamicEquity[entries];
                            }
                        }
                        // A total equity of zero covers the case where no account passed the
                        // filter. It gives long.MinValue instead of a division by zero.
                        if (dynaTotalEquity != 0)
                        {
                            if (_positionSummariesByContract.Count > 0)
                            {
                                _positionSummariesByContract[0].RiskRate = currTotalMargin / dynaTotalEquity;
                            }
                        }
                        else if (_positionSummariesByContract.Count > 0)
                        {
                            _positionSummariesByContract[0].RiskRate =
                            long.MinValue;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                var line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                SystemLogger(LogStatus.ERROR, this, ex.Message + "  " + line.ToString() + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Dispatches on the message group name. The three Save groups persist monitor settings.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                string vMessageGroup = Group as string;

                if (vMessageGroup == "PositionTracker_SaveRTMonitorSetting")
                {
                    SaveRTMonitor();
                }
                else if (vMessageGroup == "PositionTracker_SaveCMonitorSetting")
                {
                    SaveCMonitor();
                   
                }
                else if (vMessageGroup == "PositionTracker_SaveDetailMonitorSetting")
                {
                    SaveDetailMonitor();
                }
                else if (vMessageGroup == "PositionTracker_ChangeGreeksType")
                {
                    // The menu check marks are changed through the view's dispatcher because this
                    // handler may run off the UI thread. The two items are always set opposite to
                    // each other.
                    if (m_GreeksType == GreeksType.Ori)
                    {
                        view.Dispatcher.BeginInvoke(
            DispatcherPriority.Normal,
            new ThreadStart(() =>
            {
                view.ItemGreekOri.IsChecked = true;
                view.ItemGreeksPer.IsChecked = false;

            }));
                        
                    }
                    else
                    {
                        view.Dispatcher.BeginInvoke(
           DispatcherPriority.Normal,
           new ThreadStart(() =>
           {
               view.ItemGreekOri.IsChecked = false;
               view.ItemGreeksPer.IsChecked = true;

           }));
                    }
                    // Running SetLoaded again refreshes every visible row and the grouping
                    // summaries, so the new greeks type shows at once.
                    if (view._IsLoaded) {
                        SetLoaded(view._IsLoaded);
                    }
                    

                }
            }

            catch (Exception ex)
            {
                var line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                SystemLogger(LogStatus.ERROR, this, ex.Message + "  " + line.ToString() + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Builds the sub-title list, the product map in _mapDefault and the per-product month
        /// lists in _mapMonList. Then it blocks until resetSubTitle has run on the UI thread.
        /// </summary>
        private void setsubtitlelist()
        {
            try
            {

                // The localized "ByUnderlying" title is added only once, so repeated calls do not
                // duplicate it.
                if (!_subtitleList.Contains(I4Framework.Func.GetResource("PositionSubtitle.k01", "ByUnderlying").ToString()))
                {
                    _subtitleList.Add(I4Framework.Func.GetResource("PositionSubtitle.k01", "ByUnderlying").ToString());
                }

                // A fixed set of keys in the form "Options.<exchange>.<product>" is seeded, each
                // mapped to its product code. Entries found below, or chosen in _mapSelect, can
                // overwrite them.
                _mapDefault["Options.SSE.510050"] = "510050";
                _mapDefault["Options.SSE.510300"] = "510300";
                _mapDefault["Options.SZSE.159915"] = "159915";
                _mapDefault["Options.SZSE.159919"] = "159919";
                _mapDefault["Options.DCE.m"] = "m";
                _mapDefault["Options.DCE.c"] = "c";
                _mapDefault["Options.DCE.i"] = "i";
                _mapDefault["Options.DCE.pg"] = "pg";
                _mapDefault["Options.CZCE.SR"] = "SR";
                _mapDefault["Options.CZCE.CF"] = "CF";
                _mapDefault["Options.CZCE.MA"] = "MA";
                _mapDefault["Options.CZCE.TA"] = "TA";
                _mapDefault["Options.CZCE.RM"] = "RM";
                _mapDefault["Options.SHFE.cu"] = "cu";
                _mapDefault["Options.SHFE.ru"] = "ru";
                _mapDefault["Options.SHFE.au"] = "au";
                _mapDefault["Options.CFFEX.IO"] = "IO";



                try
                {
                    List<ClassTypeInfo> qlist = PositionTrackerModule.SymbolInfoService.GetClassInfos(SymbolType.OPT);

                    if (view.m_PositionType == PositionTrackerView.PositionType.All) {
                        qlist = PositionTrackerModule.SymbolInfoService.GetAllClassInfos();                      
                    }
                    
                    // Both branches end with break, so only the first key of each class is
                    // examined. Keys that start with "TC.O" give an "Options." entry and all
                    // others a "Futures." entry. Parts [2] and [3] after splitting on '.' are the
                    // exchange and symbol.
                    foreach (ClassTypeInfo info in qlist)
                    {

                        foreach (string x in info.SymbolInfoDictionary.Keys)
                        {
                            if (x.StartsWith("TC.O"))
                            {
                                string[] dd = x.Split('.');
                                string exchangeId = dd[2];
                                string symbol = dd[3];
                                String strPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", x);
                                // When the instrument reports a SetPRIADJ suffix and the symbol
                                // ends with it, the suffix is removed. For example, with suffix
                                // "A", the symbol "XYZA" becomes "XYZ".
                                if (!String.IsNullOrEmpty(strPRIADJ) && symbol.EndsWith(strPRIADJ))
                                {
                                    symbol = symbol.Substring(0, symbol.Length - (strPRIADJ.Length));
                                }
                                _mapDefault["Options." + exchangeId + "." + symbol] = symbol;
                                break;
                            }
                            else
                            {
                                string[] dd = x.Split('.');
                                string exchangeId = dd[2];
                                string symbol = dd[3];
                                String strPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", x);
                                if (!String.IsNullOrEmpty(strPRIADJ) && symbol.EndsWith(strPRIADJ))
                                {
                                    symbol = symbol.Substring(0, symbol.Length - (strPRIADJ.Length));
                                }
                                _mapDefault["Futures." + exchangeId + "." + symbol] = symbol;
                                break;
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }

                m_strType = "";


                String abc = "";
                // All selected keys are joined into one string, so the merge-tab test below can
                // check for both product keys at once.
                foreach (String x in  _mapSelect.Keys) {
                    abc += x;
                }

                foreach (KeyValuePair<string, string> entry in _mapSelect)
                {

                    // On a merged tab holding both of those futures keys, the type is fixed to
                    // "OptionsFutures". Otherwise "Options" and "Futures" are each appended at
                    // most once, following the keys. For example, keys "Options.E.x" and
                    // "Futures.E.y" give "OptionsFutures".
                    if (view.isMergeTab && abc.Contains("Futures.TWF.MX")
                        && abc.Contains("Futures.TWF.TX"))
                    {
                        m_strType = "OptionsFutures";

                    }
                    else
                    {
                        if (entry.Key.Contains("Options") && !m_strType.Contains("Options"))
                        {
                            m_strType += "Options";
                        }
                        if (entry.Key.Contains("Futures") && !m_strType.Contains("Futures"))
                        {
                            m_strType += "Futures";
                        }
                    }

                    // User selections override or add to the defaults, so they also get month
                    // lists below.
                    _mapDefault[entry.Key] = entry.Value;
                }

                // Month lists are loaded once. The All type reloads them on every call. Products
                // that return no months get no entry in _mapMonList.
                if (_mapMonList.Count == 0
                    || view.m_PositionType == PositionTrackerView.PositionType.All)
                {
                    foreach (KeyValuePair<string, string> entry in _mapDefault)
                    {
                        List<string> list = new List<string>();

                        if (view.isMergeTab)
                        {
                            list = PositionTrackerModule.getSymbolMonthList(entry.Key,true);
                        }
                        else
                        {
                            list = PositionTrackerModule.getSymbolMonthList(entry.Key, false);
                        }

                        if (list.Count > 0)
                        {
                            _mapMonList[entry.Key] = list;
                        }
                    }
                }

             

                // Wait makes this thread block until resetSubTitle has finished on the UI thread,
                // so the ready flag below is set only after the collections are seeded.
                view.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new ThreadStart(() =>
                {
                    resetSubTitle();
                })).Wait();


            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
            }
            getSymbolMonthList_ok = true;


        }

        /// <summary>
        /// Must run on the UI thread, as setsubtitlelist arranges. It puts the shared total row
        /// first in the by-contract collection, which is why UpdateRiskRate writes to index 0.
        /// </summary>
        private void resetSubTitle()
        {
            PositionSummariesByContract.Clear();
            SelctedSubTitle = 0;



            totalRow.Security = "ALL";
            totalRow.Section = "ALL";
            totalRow.IsTotal = true;
            PositionSummariesByContract.Add(totalRow);
            // The same totalRow instance goes into both collections, so totals computed for one
            // list appear in the other.
            PositionSummariesByContract_total.Add(totalRow);
            RestoreCTMonitor();

            // Three fixed month-greek rows follow, in the order Day, Position and Sum. Each uses
            // an empty PositionData and a localized title.
            PositionSummary temp1 = new PositionSummary(new PositionData(), 0
                    , I4Framework.Func.GetResource("PositionTracker.Classfication04", "Day").ToString());
            temp1.Security = "Total";
            temp1.Section = "Day";
            temp1.isBlock = false;
            MonthGreekSummaries.Add(temp1);

            PositionSummary temp2 = new PositionSummary(new PositionData(), 0
                  , I4Framework.Func.GetResource("PositionTracker.Classfication03", "Position").ToString());
            temp2.Security = "Total";
            temp2.Section = "Position";
            temp2.isBlock = false;
            MonthGreekSummaries.Add(temp2);

            PositionSummary temp3 = new PositionSummary(new PositionData(), 0
                  , I4Framework.Func.GetResource("PositionTracker.Classfication01", "Total").ToString());
            temp3.Security = "Total";
            temp3.Section = "Sum";
            temp3.isBlock = false;
            MonthGreekSummaries.Add(temp3);

            // A risk-rate pass is queued so the new total row gets a rate, or long.MinValue,
            // without waiting for the next margin update.
            AddUpdateRiskRiskQueue();
        }
    }
}
