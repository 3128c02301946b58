/*
 * Sets up the shared state of the order service and wires it to the event platform. Field
 * initializers create per-account report, position and margin maps, with a reader-writer lock per
 * data family. The constructor then cleans history, resolves the logger and factories from the
 * service locator, starts the background workers once, and registers event channels before
 * launching FireAccountUpdate on a long-running task. OnSilentMode flips bSilentMode from a
 * Tuple<int> payload and, after a short delay, either disconnects and clears cached account,
 * position, report and leaves-quantity state, or reconnects. CanOpenVolume requests arrive as
 * tuples on one channel and replies go out on UpdateCanOpenVolume.
 */
using CommonServiceLocator;
using Prism;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Order = Puzzle.Predefine.Domains.Services.Order;
using I4Framework;
using Puzzle.Interfaces;
using System.Linq.Expressions;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;


namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Both account maps are plain Dictionary instances paired with _AccountLock; OnSilentMode
        /// clears the two of them together while holding its writer lock.
        /// </summary>
        Dictionary<string, TradingAccount> _singleExchangeAccounts = new Dictionary<string, TradingAccount>();
        Dictionary<string, TradingAccount> _accounts = new Dictionary<string, TradingAccount>();
        /// <summary>
        /// Four-level lookup from broker id, account id, order exchange and SymbolType down to one
        /// TradingAccount; every level is a plain Dictionary, so concurrent writers need outside
        /// synchronization.
        /// </summary>
        private readonly Dictionary<string/*brokerid*/, Dictionary<string /*accountid*/, Dictionary<string /*order exchange*/, Dictionary<SymbolType , TradingAccount>>>> _brokerid_accountid_orderexchange_symboltype_map = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>>();
        /// <summary>
        /// Filled in the constructor with one entry per channel; Dictionary.Add throws on a
        /// duplicate key, so each channel can be registered only once, and UpdateCanOpenVolume
        /// indexes this map directly.
        /// </summary>
        Dictionary<EventPlatformChannelEnum, IEventPlatform> eventPlatformDictionary = new Dictionary<EventPlatformChannelEnum, IEventPlatform>();
        /// <summary>
        /// Single colon separator, in the array form that string.Split accepts.
        /// </summary>
        private readonly char[] __delim = new char[] { ':' };

        /// <summary>
        /// AcquireWriterLock(-1) waits with no timeout (Timeout.Infinite), and a ReaderWriterLock
        /// must be released by the thread that acquired it; OnSilentMode pairs this lock with the
        /// account maps and _PositionLock with the position maps.
        /// </summary>
        private System.Threading.ReaderWriterLock _AccountLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _FillReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _ExecReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _MarginLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _PositionLock = new ReaderWriterLock();

        private System.Threading.ReaderWriterLock _StrategyReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _SpreadReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _SlicedReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _ExerciseLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _CombReportLock = new ReaderWriterLock();
        private System.Threading.ReaderWriterLock _ClosedPositionLock = new ReaderWriterLock();

        private System.Threading.ReaderWriterLock _LockReportLock = new ReaderWriterLock();

        private System.Threading.ReaderWriterLock _SpreadPositionLock = new ReaderWriterLock();

        private System.Threading.ReaderWriterLock _ReportMonitorLock = new ReaderWriterLock();

        /// <summary>
        /// A new GUID per instance, formatted in the default hyphenated form that the _shortID
        /// derivation in the constructor depends on.
        /// </summary>
        string _serviceGUID = Guid.NewGuid().ToString();
        string _shortID = string.Empty;

        private ConcurrentDictionary<string, string> _dctRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctGreeksUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string/*bid,ask,last,filled*/, string> _dctCombUpdID = new ConcurrentDictionary<string, string>();

        private ConcurrentDictionary<string/*PosKey*/, string> _dctPosKeyToRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string/*PosKey*/, string> _dctPosKeyToGreeksUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string/*SimKey*/, string> _dctSimKeyToRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string/*SimKey*/, string> _dctSimKeyToGreeksUpdID = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Fixed set of exchange codes; HashSet uses the default string comparer, so membership
        /// tests are case-sensitive.
        /// </summary>
        HashSet<string> _allowExchange = new HashSet<string>()
        {
            "SSE", "CFFEX", "DCE", "SHFE", "CZCE" ,"INE"
        };

        ConcurrentDictionary<string, string> _accountsName = new ConcurrentDictionary<string, string>();
        ConcurrentDictionary<string, string> _accountsShowName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The outer ConcurrentDictionary makes adding or replacing an entry per key atomic, but
        /// the inner Dictionary and List values are not thread-safe themselves, so mutating them
        /// from several threads needs separate synchronization.
        /// </summary>
        ConcurrentDictionary<string, Dictionary<string, ExecutionReport>> _executionReport = new ConcurrentDictionary<string, Dictionary<string, ExecutionReport>>();
        ConcurrentDictionary<string, List<string>> _executionReport_list = new ConcurrentDictionary<string, List<string>>();

        private object lockObject = new object();
        private ConcurrentDictionary<string, ExecutionReport> _executionReport_all_temp = new ConcurrentDictionary<string, ExecutionReport>();

        /// <summary>
        /// _executionReport_all is concurrent, while its companion _executionReport_list_all is a
        /// plain List that is not safe for concurrent writes.
        /// </summary>
        ConcurrentDictionary<string, ExecutionReport> _executionReport_all = new ConcurrentDictionary<string, ExecutionReport>();
        List<string> _executionReport_list_all = new List<string>();

        ConcurrentDictionary<string, Dictionary<string, FilledReport>> _filledReports = new ConcurrentDictionary<string, Dictionary<string, FilledReport>>();
        ConcurrentDictionary<string, FilledReport> _filledReport_all = new ConcurrentDictionary<string, FilledReport>();
        OrderedKeyTracker<string> _filledReport_list_all = new OrderedKeyTracker<string>();

        ConcurrentDictionary<string, Dictionary<string, Position>> _positions = new ConcurrentDictionary<string, Dictionary<string, Position>>();

        ConcurrentDictionary<string, Dictionary<string, Position>> _positions_comb = new ConcurrentDictionary<string, Dictionary<string, Position>>();

        ConcurrentDictionary<string, Dictionary<string, Position>> _grpacctpositions = new ConcurrentDictionary<string, Dictionary<string, Position>>();

        ConcurrentDictionary<string, Dictionary<string, Position>> _strategypositions = new ConcurrentDictionary<string, Dictionary<string, Position>>();

        ConcurrentDictionary<string, Position> _spreadpositions = new ConcurrentDictionary<string, Position>();

        ConcurrentDictionary<string, Dictionary<string, BalanceMargin>> _balMargins = new ConcurrentDictionary<string, Dictionary<string, BalanceMargin>>();

        ConcurrentDictionary<string, Dictionary<string, HedgePool>> _hedgePools = new ConcurrentDictionary<string, Dictionary<string, HedgePool>>();
        
        ConcurrentDictionary<string, List<ExerciseData>> _exerciseDatas = new ConcurrentDictionary<string, List<ExerciseData>>();

        ConcurrentDictionary<string, List<CombReportData>> _combReportDatas = new ConcurrentDictionary<string, List<CombReportData>>();

        ConcurrentDictionary<string, List<ClosedPositionData>> _closedPositionDatas = new ConcurrentDictionary<string, List<ClosedPositionData>>();
        ConcurrentDictionary<string, List<ClosedPositionData>> _closedPositionDatas_detail = new ConcurrentDictionary<string, List<ClosedPositionData>>();

        ConcurrentDictionary<string, List<LockReportData>> _lockReportDatas = new ConcurrentDictionary<string, List<LockReportData>>();

        ConcurrentDictionary<string, List<ReportMonitorData>> _reportMonitorDatas = new ConcurrentDictionary<string, List<ReportMonitorData>>();
        ConcurrentDictionary<string, List<ReportMonitorAlert>> _reportMonitorAlerts = new ConcurrentDictionary<string, List<ReportMonitorAlert>>();
        ConcurrentDictionary<string, List<ReportMonitorAlertHistory>> _reportMonitorAlertsHistory = new ConcurrentDictionary<string, List<ReportMonitorAlertHistory>>();
        ConcurrentDictionary<string, ReportMonitorAlertHistory> _reportMonitorAlertsHistoryMap = new ConcurrentDictionary<string, ReportMonitorAlertHistory>();
        List<string> _delete_reportMonitorAlert_list = new List<string>();

        ConcurrentDictionary<string, string> _T0Stock = new ConcurrentDictionary<string, string>();

        ConcurrentDictionary<string, SpreadReport> _spreadReport_all = new ConcurrentDictionary<string, SpreadReport>();
        ConcurrentDictionary<string, SlicedReport> _slicedReport_all = new ConcurrentDictionary<string, SlicedReport>();
        List<string> _spreadReport_list_all = new List<string>();
        List<string> _slicedReport_list_all = new List<string>();

        ConcurrentDictionary<string, SimPosition> _simPositions = new ConcurrentDictionary<string, SimPosition>();

        // Query Margin CallBack
        ConcurrentDictionary<string/*aid*/, Action<object>> _queryMarginCallback = new ConcurrentDictionary<string, Action<object>>();
        ConcurrentDictionary<string, string> _WaitMarginTopic = new ConcurrentDictionary<string, string>();
        List<Portfolio> _portfolios = new List<Portfolio>();

        /// <summary>
        /// Unlike the report maps, both levels here are ConcurrentDictionary, so per-key quantity
        /// updates on the inner map are thread-safe as well.
        /// </summary>
        ConcurrentDictionary<string, ConcurrentDictionary<string, int>> _dctLeavesQty = new ConcurrentDictionary<string, ConcurrentDictionary<string, int>>();
        ConcurrentDictionary<string, ConcurrentDictionary<string, int>> _dctFireLeavesQty = new ConcurrentDictionary<string, ConcurrentDictionary<string, int>>();

        /// <summary>
        /// Built by plain string concatenation with no separator added, so AppManagerPath must
        /// already end in a directory separator for this to name a file inside it.
        /// </summary>
        string userSettingFile_appm = I4Framework.Prop.AppManagerPath + "UserSetting.ini";

        ConcurrentDictionary<string, int> dict_position_count = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dict_combPosition_count = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, string> dict_rt_position_log_string = new ConcurrentDictionary<string, string>();
        ConcurrentDictionary<string, string> dict_q_position_log_string = new ConcurrentDictionary<string, string>();
        ConcurrentDictionary<string, string> dict_z_position_log_string = new ConcurrentDictionary<string, string>();
        List<TradingAccount> list_ReQueryOrder_Comb = new List<TradingAccount>();
        private readonly object lockObj = new object();
        string[] Define_Price_String = new string[] { "BID", "ASK", "LAST", "FILLED", "MID" };
        /// <summary>
        /// Read from section "Common" of UserSetting.ini under AppGlobalRootPath, with an empty
        /// default, while field initializers run, which is before the constructor body executes.
        /// </summary>
        string ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);
        ConcurrentDictionary<string, int> dict_digit = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, DateTime> dict_reportID_cancelTime = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// dict_setSimPosition and setSimPositionQueue are plain Dictionary and Queue collections,
        /// not safe for concurrent use without a lock.
        /// </summary>
        Dictionary<string, int> dict_setSimPosition = new Dictionary<string, int>();
        Queue<string> setSimPositionQueue = new Queue<string>();
        List<TradingAccount> list_ReQueryOrder = new List<TradingAccount>();
        ConcurrentDictionary<string, string> _dctGreeksConvertToDsp = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Field initializers have already run here, so _serviceGUID is set before the short id is
        /// cut from it.
        /// </summary>
        public TCoreOrderService()
        {
            // Both history steps run before _logManager is resolved a few lines below.
            CleanOldHistory();
            ReadReportMonitorAlertHistoryFile();
            // Keeps the GUID's first group, up to the first hyphen; for example
            // "1a2b3c4d-5e6f-..." yields "1a2b3c4d", used as a log prefix.
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));
            // ServiceLocator.Current must already be configured; GetInstance throws if the
            // requested service has no registration.
            _logManager = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
            _gobalSetting = ServiceLocator.Current.GetInstance<Puzzle.Predefine.Interfaces.Services.IGobalSetting>();

            // Each worker is created and started only while its field is still null, so a worker
            // already present is not started twice.
            if (leavesqtyWorker == null)
            {
                leavesqtyWorker = new LeavesQtyWorker(this);
                leavesqtyWorker.Start();
            }

            if (qPosUptWorker == null)
            {
                // The two PositionUpdateWorker instances differ only by the flag: false here for
                // qPosUptWorker, true further down for qGrpPosUptWorker.
                qPosUptWorker = new PositionUpdateWorker(this, false);
                qPosUptWorker.Start();
            }
            if (qCombPosUptWorker == null)
            {
                qCombPosUptWorker = new CombPositionUpdateWorker(this, false);
                qCombPosUptWorker.Start();
            }
            if (qGrpPosUptWorker == null)
            {
                qGrpPosUptWorker = new PositionUpdateWorker(this, true);
                qGrpPosUptWorker.Start();
            }

            _logManager.Info($"[{_shortID}] TCoreOrderService Created _serviceGUID[{_serviceGUID}]");

            // The method group binds to the QueryCanOpenVolume(object) overload, which unpacks
            // incoming tuples into the six-argument query.
            var qEventCanOpenVolume = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.CanOpenVolume);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.CanOpenVolume, qEventCanOpenVolume);
            qEventCanOpenVolume.Subscribe(QueryCanOpenVolume);

            // Registered for publishing only; UpdateCanOpenVolume publishes replies on it and no
            // subscription is made here.
            var qEvent_UpdateCanOpenVolume = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.UpdateCanOpenVolume);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.UpdateCanOpenVolume, qEvent_UpdateCanOpenVolume);

            // Only published to, from SendPositionTracker (the underlyings' greeks sums for PositionTracker and PositionMonitor).
            eventPlatformDictionary.Add(EventPlatformChannelEnum.PositionService, EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.PositionService));

            // Subscribed through the dictionary entry just added, so OnSilentMode receives every
            // SilentMode publication.
            var qEvent = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SilentMode);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.SilentMode, qEvent);
            eventPlatformDictionary[EventPlatformChannelEnum.SilentMode].Subscribe(OnSilentMode);

            // Stored for later use without a subscription in this constructor.
            var qEvent_1 = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.PreFilledInTranslating);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.PreFilledInTranslating, qEvent_1);

            // Started last, after every channel is in eventPlatformDictionary; LongRunning asks
            // the scheduler for a dedicated thread instead of a pool thread.
            Task.Factory.StartNew(this.FireAccountUpdate, TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Only a Tuple&lt;int&gt; payload changes bSilentMode: Item1 == 1 sets it true and any
        /// other value sets it false; other payloads leave the flag as it was but still schedule
        /// the delayed work below, which acts on the current flag.
        /// </summary>
        private void OnSilentMode(object obj)
        {
            if (obj is Tuple<int>)
            {
                var value = (Tuple<int>)obj;
                if (value.Item1 == 1)
                {
                    bSilentMode = true;
                }
                else
                {
                    bSilentMode = false;
                }
            }

            // The continuation runs on a thread-pool thread about 100 ms later; everything inside
            // is wrapped in try/catch and logged, so the continuation does not end in an unhandled
            // fault.
            Task.Delay(100).ContinueWith(x =>
            {
                try
                {
                    _logManager.Debug(this, "[OnSilentMode] bSilentMode=" + bSilentMode);
                    if (bSilentMode)
                    {
                        // Nothing happens unless a trade API is present; the order is disconnect,
                        // clear accounts, clear positions, reset reports and leaves quantities,
                        // then notify, so listeners of OnAccountUpdate see the emptied state.
                        if (_tradeApi != null)
                        {
                            _tradeApi.Disconnect();

                            // The writer lock is held only for the two Clear calls; the position
                            // maps are cleared under their own lock afterwards, not under this
                            // one.
                            _AccountLock.AcquireWriterLock(-1);
                            _accounts.Clear();
                            _singleExchangeAccounts.Clear();
                            _AccountLock.ReleaseWriterLock();

                            _PositionLock.AcquireWriterLock(-1);
                            _grpacctpositions.Clear();
                            _positions.Clear();
                            _positions_comb.Clear();
                            _PositionLock.ReleaseWriterLock();

                            DoReportReset();
                            ClearLeavesQty();

                            // The null check skips the notification when nobody has subscribed to
                            // OnAccountUpdate.
                            if (OnAccountUpdate != null)
                            {
                                OnAccountUpdate();
                            }
                        }
                    }
                    else
                    {
                        // Leaving silent mode reconnects with the same _tradeApi instance that was
                        // disconnected on entry.
                        if (_tradeApi != null)
                        {
                            Connect(this._tradeApi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
            });
        }

        /// <summary>
        /// The payload must be exactly Tuple&lt;string, string, string, string, BSType,
        /// decimal&gt;; any other type makes the as-cast yield null and the request is ignored
        /// without logging.
        /// </summary>
        private void QueryCanOpenVolume(object args)
        {
            var value = args as Tuple<string, string, string, string, BSType, decimal>;
            if (value != null)
            {
                QueryCanOpenVolume(value.Item1, value.Item2, value.Item3, value.Item4, value.Item5, value.Item6);
            }
        }

        /// <summary>
        /// Publishes a Tuple&lt;BSType, long, string&gt;, so subscribers must cast to that exact
        /// shape; the channel lookup relies on the constructor having added UpdateCanOpenVolume,
        /// otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        private void UpdateCanOpenVolume(BSType bSType, long value, string txid)
        {
            var args2 = Tuple.Create(bSType, value, txid);
            eventPlatformDictionary[EventPlatformChannelEnum.UpdateCanOpenVolume].Publish(args2);
        }
    }
}
