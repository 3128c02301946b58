/*
 * Provides trading-account lookups, time-in-force queries and the message channels that connect
 * this order service to the event platform and the trade API. GetTradingAccount overloads read the
 * account maps guarded by _AccountLock. The time-in-force methods turn the trade API's order-type
 * matrix string into either raw text or a list of TimeInForce values.
 * InitializeProcessMessageService subscribes once to the outgoing channel and relays each message
 * to the trade API's topic. The EventPlatformFactory property resolves the factory lazily, and on
 * that same first access it also resolves symbolInfoService, so both are null until a channel is
 * first requested.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Puzzle.Predefine.Interfaces.Services;
using TCTradeAdvAPILib;
using TCTradeWrapperAPILib;
using TCoreAPI;
using static TCoreAPI.Util;
using Logger = TCoreAPI.Logger;
using Utility = Puzzle.Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Security.RightsManagement;
using Puzzle.Predefine;
using Puzzle.Predefine.Enum.Services.Quote;
using System.Net.Sockets;
using Puzzle.Predefine.Domains.Services;
using System.Reflection.Emit;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using System.Media;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Assigned in the EventPlatformFactory getter when the factory is first resolved, so it
        /// stays null until one of the channel methods or InitializeProcessMessageService has run.
        /// </summary>
        Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService;

        /// <summary>
        /// 永续資料檔檔名
        /// </summary>
        private const string PERMENENTDATA_FILE_NAME = @"I4Framework.PermanentData.xml";

        /// <summary>
        /// 應用程式資訊檔檔名
        /// </summary>
        private const string APPINFO_FILE_NAME = "AppInfo.xml";

        /// <summary>
        /// XML 節點名稱
        /// </summary>
        private const string PROPERTY_ENTRY = "property",
            GET_SYSTEMNAME = "TCSystemName",
            GET_TCHOSTADDRESS = "TCHostAddress",
            GET_SERVICE_KEY = "ServiceKey",
            PORTFOLIO_DEFAULT_FILE_NAME = "InvestGroupSetting_default.ini",
            PORTFOLIO_FILE_NAME = "InvestGroupSetting.ini";

        /// <summary>
        /// 應用程式編號
        /// </summary>
        private const string GET_APP_ID = "APPID";

        /// <summary>
        /// 應用程式名稱
        /// </summary>
        private const string GET_APP_NAME = "APPNAME";

        /// <summary>
        /// 應用程式英文名稱
        /// </summary>
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";

        /// <summary>
        /// 網站位置
        /// </summary>
        private const string GET_WEB_URL = "WEBURL";

        /// <summary>
        /// 網站顯示位置
        /// </summary>
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        /// <summary>
        /// 應用程式資訊集合
        /// </summary>
        private static XmlDictionary _xmlAppInfo_;

        /// <summary>
        /// 永續資料集合
        /// </summary>
        private static XmlDictionary _xmlPermanentData_;

        /// <summary>
        /// 環境參數檔內容
        /// </summary>
        private static string _serviceID_,
            _hostAddress_,
            _systemName_;

        /// <summary>
        /// 環境參數檔內容
        /// </summary>
        private static int _connectType_;

        public static string TCoreExtCommand_FitOrderFreq;

        public static string _workSetOrderGroupName_; //路徑名稱

        public static string _workSetOrderSubGroup_; //overridable1路徑

        #region Private Property

        /// <summary>
        /// 最大線程數
        /// </summary>
        private const int NUM_OF_ORDWORKSET_ACTOR = 5;

        /// <summary>
        /// 委託客戶端
        /// </summary>
        private CTCTradeAPIEx _tradeApi;

        private TradeAdvAPI _tradeAdvAPI;

        private bool _isConnected;

        private bool _isConnecting;

        /// <summary>
        /// 是否已完成初始化
        /// </summary>
        private bool _isProcessMessageServiceInitialized;

        /// <summary>
        /// Static, so these three maps are shared by every instance of the service; the concurrent
        /// type lets several threads add and read entries without an outside lock.
        /// </summary>
        private static ConcurrentDictionary<string, string> _productShowNameDict_ = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, string> _productNameDict_ = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, string> _productDict_ = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 商品資訊集合讀寫開關
        /// </summary>
        private static ReaderWriterLock _instrumentLock_ = new ReaderWriterLock();

        /// <summary>
        /// 負責日誌檔寫入管理作業
        /// </summary>
        private static ICommonLogs _logManager = CommonServiceLocator.ServiceLocator.Current
            .GetInstance<ICommonLogs>();

        private string _orderWorkSetID;
        private string _reportStoreID;
        private IDedicatedEventServiceFactory _dsFactor;
        private IMassiveEventService _orderWorkSet;
        private IDedicatedEventService _reportStore;
        private static IGobalSetting _gobalSetting;
        private IEventPlatformFactory _eventPlatformFactory;

        /// <summary>
        /// 預約單轉TC單，是否要Fire參考回報
        /// </summary>
        private bool bFireAccountUpdate = false;

        /// <summary>
        /// 最近一次GoodFillReport,讓ProcessQueueExecutionReport作為參考依據
        /// </summary>
        private FilledReport lastFillReport = null;

        /// <summary>
        /// 是否改為使用Microsoft Windows Media PlayerControl.ocx物件播放聲音，如此可改善播放過程中可能對本系統造成的超頻
        /// </summary>
        bool bSilentMode = true;

        /// <summary>
        /// Being static readonly with no initializer here, these two can only be assigned in a
        /// static constructor, never in instance code.
        /// </summary>
        private static readonly ReaderWriterLockSlim infoReaderWriterLockSlim;
        private static readonly ConcurrentDictionary<string, InstrumentInfo> infoDictionary;
        private static PositionUpdateWorker qPosUptWorker;
        private static CombPositionUpdateWorker qCombPosUptWorker;
        /// <summary>
        /// Static queues and counters shared across all instances; the concurrent types allow
        /// enqueueing and updating from different threads without locking.
        /// </summary>
        private static ConcurrentQueue<string> _queueRtPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentQueue<string> _queueGreeksPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentDictionary<string, int> _dctPosRtUpt = new ConcurrentDictionary<string, int>();
        private static ConcurrentDictionary<string, int> _dctPosGreeksUpt = new ConcurrentDictionary<string, int>();
        private static ConcurrentQueue<string> _queueCombPosUpt = new ConcurrentQueue<string>();
        private static ConcurrentDictionary<string, int> _dctPosCombUpt = new ConcurrentDictionary<string, int>();
        private static PositionUpdateWorker qGrpPosUptWorker;
        private static ConcurrentDictionary<string, int> _dctGrpPosUpt = new ConcurrentDictionary<string, int>();
        private static ConcurrentQueue<string> _queueGrpPosUpt = new ConcurrentQueue<string>();
        public static ConcurrentDictionary<string, string> dict_brokerGroup = new ConcurrentDictionary<string, string>();
        private const int CancelTimerWaitTime = 300;
        public bool _bReplyWorgingOrderQty;
        private static LeavesQtyWorker leavesqtyWorker;
        public static bool TCTradeWrapperAPI_is_ready;
        public static bool ApiLoader_is_ready;
        public static bool TCTradeAPI_is_ready;
        private static string ReportMonitorAlertHistoryFile;
        private static string separator;
        private ADIPosition m_adiPosition;
        private ADIPosition m_adiCombPosition;
        private ADIPosition m_adiSimPosition;
        private ADIPosition m_adiGroupPosition;
        private ADIPosition m_adiStrategyPosition;
        private ADIPosition m_adiSpreadPosition;
        private adiPositionTracker m_adiPosTracker;
        private RptFilledOrder m_RptFilledOrder2;
        private RPTExecutionReport m_RPTExecutionReport2;
        public static string OrderStrategyFile;
        public static string OrderSpreadFile;
        public static string OrderStrategyHistoryFile;
        public static Dictionary<string, Dictionary<string, StrategyReport>> dict_strategy_report = new Dictionary<string, Dictionary<string, StrategyReport>>();
        private StrategyReportWorker strategyReportWorker;
        private static ConcurrentQueue<string> queue_strategy_report = new ConcurrentQueue<string>();
        private RPTExecutionReport m_RPTExecutionReport;
        private SlicedReportWorker slicedgyReportWorker;
        private static ConcurrentQueue<string> queue_sliced_report = new ConcurrentQueue<string>();
        private RPTExecutionReport m_RPTExecutionReport_sliced2;
        private RPTExecutionReport m_RPTExecutionReport_sliced;
        private RptFilledOrder m_RptFilledOrder;
        private SoundPlayer soundPlayer_alert;
        private RPTExecutionReport m_RPTExecutionReport_strategy;
        /// <summary>
        /// A System.Threading.Timer held in a field stays reachable, so its callbacks keep firing;
        /// a timer referenced only by a local can be garbage-collected and stop.
        /// </summary>
        private System.Threading.Timer reloadTimer_queryCombReport;
        public static List<string> list_showLoading_closedPosition = new List<string>();
        public static ConcurrentDictionary<string, string> dict_display_price = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, string> dict_display_money = new ConcurrentDictionary<string, string>();
        private static string DisplayUnitString_100000000;
        private static string DisplayUnitString_10000;
        private static string QuoteMultiplier;
        private static string QuoteDenominator;
        private static string VersionType;
        public System.Threading.Timer setSimPositionTimer;
        private System.Threading.Timer reloadTimer_queryOrder;

        /// <summary>
        /// Win32 SetDllDirectory adds a folder to the process's DLL search path; SetLastError =
        /// true lets Marshal.GetLastWin32Error read the reason when it returns false.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode, SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Returns a COM IDispatch for the named DLL loaded from the given path. P/Invoke resolves
        /// ApiLoader64.dll on first call, so any SetDllDirectory change must come before the first
        /// LoadApi or FreeApiLib call to affect which file is found.
        /// </summary>
        [DllImport("ApiLoader64.dll", EntryPoint = "LoadApi", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        /// <summary>
        /// Takes no arguments and is bound to the same loader DLL as LoadApi.
        /// </summary>
        [DllImport("ApiLoader64.dll", EntryPoint = "FreeApiLib", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeApiLib();

        #endregion

        #region Subscriber Method

        /// <summary>
        /// 訂閱報價和下單API之委託通道
        /// </summary>
        /// <returns></returns>
        public IEventPlatform GetReceiveEventPlatform()
        {
            // Going through the EventPlatformFactory property rather than the field ensures the
            // factory has been resolved before the channel is fetched.
            return EventPlatformFactory
                .FetchEventPlatform(EventPlatformChannelEnum.TOPIC_SERVICEPROCESSMESSAGESERVER_FROM_QUOTEANDORDER);
        }

        /// <summary>
        /// 訂閱TC服務與下單API之委託通道
        /// </summary>
        /// <returns></returns>
        public IEventPlatform GetSendEventPlatform()
        {
            // The same channel that InitializeProcessMessageService subscribes to, so messages
            // sent here are the ones relayed to the trade API.
            return EventPlatformFactory
                .FetchEventPlatform(EventPlatformChannelEnum.TOPIC_SERVICEPROCESSMESSAGESERVER_TO_ORDER);
        }

        /// <summary>
        /// 訂閱報價和下單API之委託通道
        /// </summary>
        public void InitializeProcessMessageService()
        {
            // The flag is set before subscribing, so a repeated call returns at once and one
            // instance makes only one subscription; if Subscribe throws, the flag stays true and
            // later calls do not retry.
            if (_isProcessMessageServiceInitialized)
                return;
            _isProcessMessageServiceInitialized = true;

            // Each message published on the outgoing channel is forwarded to the trade API under a
            // fixed topic name, sent as the text of obj.ToString().
            EventPlatformFactory
                .FetchEventPlatform(EventPlatformChannelEnum.TOPIC_SERVICEPROCESSMESSAGESERVER_TO_ORDER)
                .Subscribe(obj =>
                {
                    // Null messages are dropped before logging, so they neither reach the trade
                    // API nor leave a trace in the log.
                    if (obj == null)
                        return;

                    Logger.Debug(this, "TopicPublish ProcessMessageServiceTopicName");

                    // A ref argument must be definitely assigned, so state starts as an empty
                    // string before being passed in.
                    object state = string.Empty;
                    // _tradeApi is read when each message arrives, not at subscribe time, so it
                    // has to be set before the first message is published or the handler throws.
                    _tradeApi.TopicPublish("ProcessMessageServiceTopicName", 0, obj.ToString(), ref state);
                });
        }

        /// <summary>
        /// 取得服務層的事件平台工廠。
        /// </summary>
        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                // Lazy resolution from the service locator on first access, with no lock; a null
                // field is treated as not yet resolved.
                if (default == _eventPlatformFactory)
                {
                    _eventPlatformFactory = CommonServiceLocator.ServiceLocator.Current
                        .GetInstance<IEventPlatformFactory>();

                    // Resolved here as a side effect, so symbolInfoService becomes available only
                    // once this getter has run.
                    symbolInfoService = CommonServiceLocator.ServiceLocator.Current
                        .GetInstance<ISymbolInfoService>();
                }
                return _eventPlatformFactory;
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Occurs when [on report reset].
        /// </summary>
        public event Action OnReportReset;

        /// <summary>
        /// Occurs when [on spread report reset].
        /// </summary>
        public event Action OnSpreadReportReset;

        /// <summary>
        /// Occurs when [on sliced report reset].
        /// </summary>
        public event Action OnSlicedReportReset;

        /// <summary>
        /// Occurs when [on initialized].
        /// </summary>
        public event Action<bool> OnInitialized;

        /// <summary>
        /// Occurs when [on account update].
        /// </summary>
        public event Action OnAccountUpdate;

        /// <summary>
        /// Occurs when [on position remove].
        /// </summary>
        public event Action<string, string, string, List<string>> OnPositionRemove;

        /// <summary>
        /// Occurs when [on grp acct position remove].
        /// </summary>
        public event Action<string, string, string, List<string>> OnGrpAcctPositionRemove;

        /// <summary>
        /// Occurs when [on comb position remove].
        /// </summary>
        public event Action<string, string, string, List<string>> OnCombPositionRemove;

        /// <summary>
        /// Occurs when [on position].
        /// </summary>
        public event Action<Position, string, bool> OnPosition;

        /// <summary>
        /// Occurs when [on position count].
        /// </summary>
        public event Action<string, int> OnPositionCount;

        /// <summary>
        /// Occurs when [on comb position count].
        /// </summary>
        public event Action<string, int> OnCombPositionCount;

        /// <summary>
        /// Occurs when [on grp acct position].
        /// </summary>
        public event Action<Position, string, bool> OnGrpAcctPosition;

        /// <summary>
        /// Occurs when [on comb position].
        /// </summary>
        public event Action<Position, string, bool> OnCombPosition;

        /// <summary>
        /// Occurs when [on balance margin].
        /// </summary>
        public event Action<BalanceMargin, string, bool> OnBalanceMargin;

        /// <summary>
        /// Occurs when [on execution report].
        /// </summary>
        public event Action<ExecutionReport, string, bool> OnExecutionReport;

        public event Action<ExecutionReport, string, bool> OnQueryExecutionReport;

        /// <summary>
        /// Occurs when [on filled report].
        /// </summary>
        public event Action<FilledReport, string, bool> OnFilledReport;

        /// <summary>
        /// Occurs when [on hedge pool].
        /// </summary>
        public event Action<HedgePool, string, bool> OnHedgePool;

        /// <summary>
        /// Occurs when [on error].
        /// </summary>
        public event Action<string, string, string> OnError;

        /// <summary>
        /// Occurs when [on sim position].
        /// </summary>
        public event Action<SimPosition, bool> OnSimPosition;

        /// <summary>
        /// Occurs when [on spread position].
        /// </summary>
        public event Action<Position, string, bool> OnSpreadPosition;

        /// <summary>
        /// Occurs when [on query sim position].
        /// </summary>
        public event Action<List<SimPosition>> OnQuerySimPosition;

        /// <summary>
        /// Occurs when [on query spread position].
        /// </summary>
        public event Action<List<Position>> OnQuerySpreadPosition;

        /// <summary>
        /// Occurs when [on portfolio update].
        /// </summary>
        public event Action<List<Portfolio>> OnPortfolioUpdate;

        /// <summary>
        /// Occurs when [on worging order qty].
        /// </summary>
        public event Action<string, string, string, int, int> OnWorgingOrderQty;

        /// <summary>
        /// Occurs when [on strategy report].
        /// </summary>
        public event Action<StrategyReport, string, bool> OnStrategyReport;

        public event Action<StrategyReport, string, string, string, bool> OnQueryStrategyReport;

        /// <summary>
        /// Occurs when [on spread report].
        /// </summary>
        public event Action<SpreadReport, string, bool> OnSpreadReport;

        public event Action<SpreadReport, string, bool> OnQuerySpreadReport;

        /// <summary>
        /// Occurs when [on sliced report].
        /// </summary>
        public event Action<SlicedReport, string, bool> OnSlicedReport;

        public event Action<SlicedReport, string, bool> OnQuerySlicedReport;

        /// <summary>
        /// Occurs when [on strategy position].
        /// </summary>
        public event Action<Position, string, bool> OnStrategyPosition;


        /// <summary>
        /// Occurs when [on exercise data].
        /// </summary>
        public event Action<ExerciseData, string, bool> OnExerciseData;

        /// <summary>
        /// Occurs when [on comb report data].
        /// </summary>
        public event Action<CombReportData, string, bool> OnCombReportData;

        /// <summary>
        /// Occurs when [on closed position data].
        /// </summary>
        public event Action<ClosedPositionData, string, bool> OnClosedPositionData;

        /// <summary>
        /// Occurs when [on lock report data].
        /// </summary>
        public event Action<LockReportData, string, bool> OnLockReportData;

        /// <summary>
        /// Occurs when [on report monitor data].
        /// </summary>
        public event Action<ReportMonitorData, string, bool> OnReportMonitorData;

        /// <summary>
        /// Occurs when [on report monitor alert].
        /// </summary>
        public event Action<ReportMonitorAlert, string, bool> OnReportMonitorAlert;

        /// <summary>
        /// Occurs when [on delete report monitor alert].
        /// </summary>
        public event Action<ReportMonitorAlert, string, bool> OnDeleteReportMonitorAlert;

        /// <summary>
        /// Occurs when [on report monitor alert history].
        /// </summary>
        public event Action<ReportMonitorAlertHistory, string, bool>
            OnReportMonitorAlertHistory;

        public event Action<int, string, object> OnGeneralQueryReturn;

        #endregion

        #region 私有宣告變數

        /// <summary>
        /// 允許交易的交易所數組
        /// </summary>
        public HashSet<string> AllowExchange
        {
            // Returns the backing set itself, not a copy, so anything a caller adds or removes
            // changes what the service holds.
            get { return _allowExchange; }
        }

        /// <summary>
        /// Get the trading account
        /// </summary>
        /// <returns></returns>
        public List<TradingAccount> GetTradingAccount()
        {
            // Calling GetTradingAccount() binds to this parameterless overload rather than to the
            // one with a default argument, and it forwards true to select single-exchange
            // accounts.
            return GetTradingAccount(true);
        }

        /// <summary>
        /// Gets the trading account.
        /// </summary>
        /// <param name="SingleExchangeMode">The single exchange mode.</param>
        /// <returns>List&lt;IAccount&gt;.</returns>
        public List<TradingAccount> GetTradingAccount(Boolean SingleExchangeMode = true)
        {
            //Setting the _singleExchangeAccounts will be return
            List<TradingAccount> accounts = new List<TradingAccount>();

            // -1 waits without a timeout; the reader lock lets many lookups run at once while
            // keeping out a writer that holds the lock.
            _AccountLock.AcquireReaderLock(-1);
            if (SingleExchangeMode == true)
            {
                // Only the single-exchange branch logs the call and catches exceptions; the other
                // branch has neither.
                _logManager.Info(string.Format("[{0}] TCoreOrderService GetTradingAccount", _shortID));
                // Any exception while copying is logged and swallowed, and the method then returns
                // the empty list created above.
                try
                {
                    // ToList copies the values into a new list while the lock is held, so callers
                    // can iterate the result after the lock is released; the TradingAccount
                    // objects themselves are shared.
                    accounts = _singleExchangeAccounts.Values.ToList();
                }
                catch (Exception ex)
                {
                    _logManager.Error(
                        string.Format(
                            "[{0}] TCoreOrderService GetTradingAccount Excpetion[{1}]",
                            _shortID, ex.ToString()));
                }
            }
            else
            {
                // Returns every account in _accounts rather than the single-exchange subset.
                accounts = _accounts.Values.ToList();
            }

            _AccountLock.ReleaseReaderLock();

            return accounts;
        }

        /// <summary>
        /// 取得不做交易商品
        /// </summary>
        /// <param name="tradingAccount"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public string GetNoMarketTrans(TradingAccount tradingAccount, string symbol)
        {
            // Unpacks the account into broker and account IDs; a null tradingAccount throws here.
            return GetNoMarketTrans(tradingAccount.BrokerId, tradingAccount.AccountId, symbol);
        }

        /// <summary>
        /// 取得不做交易商品
        /// </summary>
        /// <param name="brokerId"></param>
        /// <param name="accountId"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public string GetNoMarketTrans(string brokerId, string accountId, string symbol)
        {
            // The trade API takes broker and account as one key joined by a hyphen, e.g. broker
            // "B1" and account "123" give "B1-123".
            return _tradeApi.GetNoMarketTrans($"{brokerId}-{accountId}", symbol);
        }

        /// <summary>
        /// Gets the trading account.
        /// </summary>
        /// <param name="accountKey">交易帳號或交易所</param>
        /// <returns>IAccount.</returns>
        public TradingAccount GetTradingAccount(string accountKey)
        {
            // _singleExchangeAccounts is checked first, so a key present in both maps returns the
            // single-exchange entry.
            if (_singleExchangeAccounts.ContainsKey(accountKey))
            {
                return _singleExchangeAccounts[accountKey];
            }

            TradingAccount value;

            // TryGetValue does the fallback lookup in one step and leaves value null on a miss.
            if (_accounts.TryGetValue(accountKey, out value))
            {
                return value;
            }

            // Null means the key matched neither map, so callers must check before use.
            return null;
        }

        /// <summary>
        /// Gets the time in force.
        /// </summary>
        /// <param name="tradingAccount">The account.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="synthetic">1 : 合成 , 0 非合成</param>
        /// <returns>System.String.</returns>
        public string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0)
        {
            // Forwards to the string overload with the account's broker and account IDs; a null
            // tradingAccount throws here.
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, synthetic);
        }

        /// <summary>
        /// 取得主機的時間效力顯示。
        /// </summary>
        /// <param name="brokerId">中間商代號</param>
        /// <param name="accountId">交易帳號。</param>
        /// <param name="symbol">商品名稱或商品代號。</param>
        /// <param name="synthetic">合成商品註記。<c>default</c>：0；非合成商品。<c>1</c>：合成商品。</param>
        /// <returns><c>string.Empty</c>，無商品或查無時間效力；否則為（預設值）分號分隔的時間效力。</returns>
        /// <example>
        /// <para>返回：<c>ROD</c>。進單一般行情。取得 <c>string.Empty</c>。無商品或查無時間效力。</para>
        /// <para>返回：<c>ROD;FOK;IOC</c>。進單一般行情。取得 <c>ROD</c>、<c>FOK</c>、<c>IOC</c>。一般商品。</para>
        /// <para>返回：<c>ROD;FOK</c>。進單台股行情。取得 <c>ROD</c>、<c>FOK</c>。台灣證交所特有的時間效力。</para>
        /// </example>
        public string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0)
        {
            // Returns the matrix text unparsed, only uppercased, so "rod;fok" comes back as
            // "ROD;FOK".
            return _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();
        }

        /// <summary>
        /// Same source as the string overloads, but parsed into TimeInForce values for one order
        /// type.
        /// </summary>
        public List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType,
            int synthetic = 0)
        {
            // Forwards to the ID-based overload with the account's broker and account IDs.
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, orderType, synthetic);
        }

        public List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType,
            int synthetic = 0)
        {
            // Uppercasing the matrix once here lets the keyword and TIF checks below compare
            // against uppercase literals.
            var result = _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();
            // A matrix without a semicolon, including an empty one or a single value like "ROD",
            // yields the single UNKNOW entry and is not parsed further.
            if (!result.Contains(";"))
            {
                return new List<TimeInForce> { TimeInForce.UNKNOW };
            }

            // Each segment is then searched for the keyword that matches the requested order type.
            var tifs = result.Split(';');
            string retTIF = string.Empty;
            string strOrderType = string.Empty;
            // Stop and StopLimit both map to the "STOP" keyword; Unknow and any unlisted order
            // type return UNKNOW before any segment is scanned.
            switch (orderType)
            {
                case OrderType.Market:
                    strOrderType ="MARKET";
                    break;
                case OrderType.Limit:
                    strOrderType = "LIMIT";
                    break;
                case OrderType.Stop:
                case OrderType.StopLimit:
                    strOrderType = "STOP";
                    break;
                case OrderType.Unknow:
                default:
                    return new List<TimeInForce> { TimeInForce.UNKNOW };
            }

            // The first segment whose text contains the keyword wins and later ones are ignored;
            // matching is by substring, so the keyword may appear anywhere in the segment.
            for (int i = 0; i < tifs.Length; i++)
            {
                if ( tifs[i].ToUpper().Contains(strOrderType))
                { 
                    retTIF = tifs[i].ToUpper();
                    break;
                }
            }

            // If no segment matched, retTIF stays empty and the method returns an empty list, not
            // UNKNOW.
            List<TimeInForce> ret = new List<TimeInForce>();
            // Each TIF code is tested by substring in fixed order: ROD, IOC, FOK, GTC, GTD, OPG,
            // GIS, TFXQ. The list follows that order, not the order in the segment, and holds each
            // value at most once. For example, for Limit with segments "MARKET IOC" and "LIMIT ROD
            // IOC", the second segment is picked and the result is ROD then IOC.
            if (retTIF.Contains("ROD"))
            {
                ret.Add(TimeInForce.ROD);
            }

            if (retTIF.Contains("IOC"))
            {
                ret.Add(TimeInForce.IOC);
            }

            if (retTIF.Contains("FOK"))
            {
                ret.Add(TimeInForce.FOK);
            }

            if (retTIF.Contains("GTC"))
            {
                ret.Add(TimeInForce.GTC);
            }

            if (retTIF.Contains("GTD"))
            {
                ret.Add(TimeInForce.GTD);
            }

            if (retTIF.Contains("OPG"))
            {
                ret.Add(TimeInForce.OPG);
            }

            if (retTIF.Contains("GIS"))
            {
                ret.Add(TimeInForce.GIS);
            }

            if (retTIF.Contains("TFXQ"))
            {
                ret.Add(TimeInForce.TFXQ);
            }

            // Unknown codes in the chosen segment are skipped silently, since only the eight
            // listed codes are ever added.
            return ret;
        }


        /// <summary>
        /// 取得交易帳號
        /// </summary>
        /// <param name="brokerId">中間商代理</param>
        /// <param name="accountId">交易帳號</param>
        /// <param name="orderExchange">下單交易所代號</param>
        /// <param name="symbolType">商品類別</param>
        /// <returns>交易帳號物件實體</returns>
        public TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange,
            SymbolType symbolType)
        {
            // Null is the default result; any empty ID or exchange, or SymbolType.Unknown, returns
            // it before the lock is taken.
            TradingAccount result = null;
            if (string.IsNullOrEmpty(brokerId) || string.IsNullOrEmpty(accountId) ||
                string.IsNullOrEmpty(orderExchange) || symbolType == SymbolType.Unknown)
            {
                return result;
            }

            // The map is nested four levels deep, broker to account to order exchange to symbol
            // type. Each level is checked with ContainsKey before indexing, so a missing level
            // gives null instead of throwing.
            _AccountLock.AcquireReaderLock(-1);
            if (_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(brokerId)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId].ContainsKey(accountId)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId].ContainsKey(orderExchange)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange]
                    .ContainsKey(symbolType)
                   )
            {
                result = _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange][
                    symbolType];
            }

            // Released only after the lookup finishes, so the nested read cannot overlap a writer
            // holding the lock.
            _AccountLock.ReleaseReaderLock();

            // Null unless all four keys were found in the nested map.
            return result;
        }

        #endregion
    }
}
