/*
 * Keeps an order-report view's spread, transaction, sliced, execution and fill tables in step with
 * an order service. Service callbacks come in two kinds: live pushes, and answers to queries
 * tagged with this instance's transaction ID. Each looks up or creates one ReportData per report
 * ID in a per-type dictionary and queues new rows with a table index. EnqueueReport starts or
 * resumes a Worker_Report, and DequeueReport drains the queue in batches posted to the view's
 * dispatcher, which inserts rows and sets their visibility. Reset events replace the bound
 * collections and record their new hash codes, so rows built before the reset are not inserted; a
 * debounced timer recomputes the cancel-button flags on the UI thread.
 */
using I4Framework;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Notifications;
using SpreadReportModule.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using Prism.Regions;
using Newtonsoft.Json;

namespace SpreadReportModule.ViewModels
{
    /// <summary>
    /// Handlers may run on service threads, so the collection changes they make are posted to
    /// view.Dispatcher, while the report dictionaries are concurrent and may be written from any
    /// thread.
    /// </summary>
    public class SpreadReportViewModel: BindableBase
    {
        /// <summary>
        /// Must be set before SetService subscribes the handlers, since they use its Dispatcher,
        /// its data grids and its m_type.
        /// </summary>
        public SpreadReportView view;

        /// <summary>
        /// Full path of OrderSpread.ini in the entry assembly's directory, computed once when the
        /// type is first used.
        /// </summary>
        public static string iniFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
        /// <summary>
        /// Raw tick size per spread symbol; being static, every instance reuses a size once a quote
        /// has supplied it, and the conversion to a decimal step happens where it is applied to a
        /// row.
        /// </summary>
        public static Dictionary<string, long> dict_spread_ticksize = new Dictionary<string, long>();
        private IOrderService _orderService;
        private bool _IsSelectedAll;
        private bool _EnableCancelButton;
        private bool _EnableAllCancelButton;
        private bool _EnableBuyCancelButton;
        private bool _EnableSellCancelButton;
        /// <summary>
        /// Created by the first EnqueueReport; later calls only resume it.
        /// </summary>
        private Worker_Report worker;
        /// <summary>
        /// When null, new and refiltered execution and fill rows are collapsed; otherwise a row
        /// shows only if its key is in this report's AllSpdReportID.
        /// </summary>
        public ReportData SelectedReportData;

        public static ConcurrentDictionary<string, TradingAccount> dict_acc = new ConcurrentDictionary<string, TradingAccount>();

        public bool IsSelectedAll
        {
            get { return _IsSelectedAll; }
            set { SetProperty(ref _IsSelectedAll, value, "IsSelectedAll"); }
        }

        /// <summary>
        /// The early return skips SetProperty and the extra notification when the value is
        /// unchanged, so the repeated writes from SetCancelAllButtonEnable raise no events; the
        /// three button flags below follow the same pattern.
        /// </summary>
        public bool EnableCancelButton
        {
            get
            {
                return _EnableCancelButton;
            }

            set
            {
                if (_EnableCancelButton == value)
                    return;

                SetProperty(ref _EnableCancelButton, value, "EnableCancelButton");
                RaisePropertyChanged("EnableCancelButton");
            }
        }
        public bool EnableAllCancelButton
        {
            get
            {
                return _EnableAllCancelButton;
            }

            set
            {
                if (_EnableAllCancelButton == value)
                    return;

                SetProperty(ref _EnableAllCancelButton, value, "EnableAllCancelButton");
                RaisePropertyChanged("EnableAllCancelButton");
            }
        }

        public bool EnableBuyCancelButton
        {
            get
            {
                return _EnableBuyCancelButton;
            }

            set
            {
                if (_EnableBuyCancelButton == value)
                    return;

                SetProperty(ref _EnableBuyCancelButton, value, "EnableBuyCancelButton");
                RaisePropertyChanged("EnableBuyCancelButton");
            }
        }

        public bool EnableSellCancelButton
        {
            get
            {
                return _EnableSellCancelButton;
            }

            set
            {
                if (_EnableSellCancelButton == value)
                    return;

                SetProperty(ref _EnableSellCancelButton, value, "EnableSellCancelButton");
                RaisePropertyChanged("EnableSellCancelButton");
            }
        }

        private HashSet<string> _filterContact = new HashSet<string>();
        /// <summary>
        /// Contact names that pass the spread-row filter, where an empty set lets every name
        /// through. Assigning a new set reruns the filter, but changes made in place, as in
        /// ClearFilter, need an explicit UpdateFilter call.
        /// </summary>
        public HashSet<string> FilterContact
        {
            get
            {
                return _filterContact;
            }
            set
            {
                SetProperty(ref _filterContact, value, "FilterContact");
                FilterUpdate();
            }
        }

        /// <summary>
        /// Bound to the view's data grids; on a reset the spread, transaction and sliced
        /// collections are replaced rather than only cleared, so the matching grid's ItemsSource is
        /// rebound each time.
        /// </summary>
        public ObservableCollection<ReportData> spreadReportDatas = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> transReportDatas = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> slicedReportDatas = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> executionReportDatas = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> fillReportDatas = new ObservableCollection<ReportData>();

        /// <summary>
        /// Per-type maps from report ID to its single ReportData, so a later report with the same
        /// ID updates that object in place instead of adding a row. Spread and transaction rows
        /// share the first map.
        /// </summary>
        ConcurrentDictionary<string, ReportData> dict_reportid_spreadReport = new ConcurrentDictionary<string, ReportData>();
        ConcurrentDictionary<string, ReportData> dict_reportid_executionReport = new ConcurrentDictionary<string, ReportData>();
        ConcurrentDictionary<string, ReportData> dict_reportid_fillReport = new ConcurrentDictionary<string, ReportData>();
        ConcurrentDictionary<string, ReportData> dict_reportid_slicedReport = new ConcurrentDictionary<string, ReportData>();

        //0: spreadReportDatas, transReportDatas
        //1: executionReportDatas
        //2: fillReportDatas
        //3: slicedReportDatas

        ConcurrentQueue<Tuple<int, ReportData>> queue_report = new ConcurrentQueue<Tuple<int, ReportData>>();
        ConcurrentQueue<Tuple<int, ReportData>> queue_sliced_report = new ConcurrentQueue<Tuple<int, ReportData>>();

        ConcurrentDictionary<string, int> dict_report_leavesQty = new ConcurrentDictionary<string, int>();


        //選取之報價過濾 合併單的
        int m_hashCode_sliced = -1;
        /// <summary>
        /// Hash codes of the spread and sliced collections recorded at SetService or the latest
        /// reset. Each ReportData keeps the value it was built with, and DequeueReport inserts a
        /// row only while that value still matches, which keeps rows from before a reset out of the
        /// new collections.
        /// </summary>
        int m_hashCode = -1;

        //subscribe ticksize
        List<string> list_subbed_spread = new List<string>();

        //更新視窗時 需要有哪些交易帳號
        List<TradingAccount> list_acc = new List<TradingAccount>();
        /// <summary>
        /// Trading accounts as "BrokerId-AccountId" strings, rebuilt by GetTradingAccountList; a
        /// row is shown only when one of its accounts is listed here.
        /// </summary>
        public List<string> list_broker_acc = new List<string>();

        /// <summary>
        /// Created on the first QueryReport and reused afterwards, so answers to the re-query after
        /// an account update still pass the query handlers' check.
        /// </summary>
        string txid = "";

        /// <summary>
        /// Only creates the filter dialog request; the service wiring is done by SetService.
        /// </summary>
        public SpreadReportViewModel()
        {
            FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
        }

        #region Set, Unset

        /// <summary>
        /// The hash codes are taken before any handler is subscribed, so reports that arrive at
        /// once carry the codes of the current collections. Accounts are loaded before the query so
        /// that the first rows can be matched against them.
        /// </summary>
        public void SetService()
        {
            m_hashCode = spreadReportDatas.GetHashCode();
            m_hashCode_sliced = slicedReportDatas.GetHashCode();

            var orderSrvFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = orderSrvFactory.FetchOrderService();
            _orderService.OnExecutionReport += _orderService_OnExecutionReport;
            _orderService.OnQueryExecutionReport += _orderService_OnQueryExecutionReport;
            _orderService.OnFilledReport += _orderService_OnFilledReport;
            _orderService.OnAccountUpdate += _orderService_OnAccountUpdate;
            _orderService.OnSpreadReport += _orderService_OnSpreadReport;
            _orderService.OnQuerySpreadReport += _orderService_OnQuerySpreadReport;
            _orderService.OnSpreadReportReset += _orderService_OnSpreadReportReset;
            _orderService.OnSlicedReport += _orderService_OnSlicedReport;
            _orderService.OnQuerySlicedReport += _orderService_OnQuerySlicedReport;
            _orderService.OnSlicedReportReset += _orderService_OnSlicedReportReset;

            // Quote callbacks supply tick sizes for spread symbols that had none cached when their
            // first report arrived.
            SpreadReportModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData;

            GetTradingAccountList();

            QueryReport();
        }

        /// <summary>
        /// Only a symbol still waiting in list_subbed_spread is handled, and it is removed on its
        /// first quote, so later quotes for it change neither the cache nor the rows. The raw size
        /// is cached and then converted for every existing spread row with that symbol.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            if (list_subbed_spread.Contains(symbol))
            {
                list_subbed_spread.Remove(symbol);
                dict_spread_ticksize[symbol] = quote.TickSize;

                foreach(var data in dict_reportid_spreadReport.Values)
                {
                    if(data.Symbol == symbol)
                    {
                        // The raw size is divided by 10000000000 and then by 10: a raw
                        // 500000000000 gives 50 and then 5. Reports arriving after the size is
                        // cached use the same conversion.
                        data.TickSize = quote.TickSize * 1m / 10000000000m / 10;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the reset on the UI thread and blocks the calling thread with Wait until it
        /// finishes, so sliced reports handled afterwards on that thread see the cleared dictionary
        /// and the new hash code.
        /// </summary>
        private void _orderService_OnSlicedReportReset()
        {
            view.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new ThreadStart(
            delegate ()
            {
                #region 未報單子母單報表
                dict_reportid_slicedReport.Clear();
                slicedReportDatas.Clear();
                // A new instance is bound so that the hash code recorded below belongs to it, and
                // DequeueReport skips ReportData built against the old code.
                slicedReportDatas = new ObservableCollection<ReportData>();
                if (view.datagrid_sliced != null)
                {
                    view.datagrid_sliced.ItemsSource = slicedReportDatas;
                }
                m_hashCode_sliced = slicedReportDatas.GetHashCode();
                #endregion
            }
            )).Wait();
        }

        /// <summary>
        /// Answers with a different non-empty transaction ID are dropped, while an empty ID is
        /// accepted. A known ID only updates its row and reschedules the button refresh; a new one
        /// is built with the current sliced hash code and queued for table 3.
        /// </summary>
        private void _orderService_OnQuerySlicedReport(SlicedReport report, string txid, bool isLast)
        {
            //處理 txid
            if (!String.IsNullOrEmpty(txid) && txid != this.txid)
            {
                return;
            }

            if (dict_reportid_slicedReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                SetButtonEnableTimer();
                return;
            }
            // The ReportData gets this view model and the sliced hash code, which DequeueReport
            // compares before inserting it.
            reportData = new ReportData(report, this, m_hashCode_sliced);
            dict_reportid_slicedReport[report.ReportID] = reportData;
            var tuple = new Tuple<int, ReportData>(3, reportData);
            EnqueueReport(tuple);
        }

        /// <summary>
        /// Live counterpart of the query handler, without the transaction ID check.
        /// </summary>
        private void _orderService_OnSlicedReport(SlicedReport report, string accMask, bool isLast)
        {
            if (dict_reportid_slicedReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                SetButtonEnableTimer();
                return;
            }
            reportData = new ReportData(report, this, m_hashCode_sliced);
            dict_reportid_slicedReport[report.ReportID] = reportData;
            var tuple = new Tuple<int, ReportData>(3, reportData);
            EnqueueReport(tuple);
        }

        /// <summary>
        /// Same pattern as the sliced reset, but it clears the shared spread dictionary and
        /// replaces both the spread and transaction collections, which share one hash code.
        /// </summary>
        public void _orderService_OnSpreadReportReset()
        {
            view.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new ThreadStart(
            delegate ()
            {
                dict_reportid_spreadReport.Clear();

                spreadReportDatas.Clear();
                spreadReportDatas = new ObservableCollection<ReportData>();
                // If a grid does not exist, only the collection field and the hash code change.
                if (view.datagrid_spread != null)
                {
                    view.datagrid_spread.ItemsSource = spreadReportDatas;
                }

                transReportDatas.Clear();
                transReportDatas = new ObservableCollection<ReportData>();
                if (view.datagrid_trans != null)
                {
                    view.datagrid_trans.ItemsSource = transReportDatas;
                }

                // Set inside the UI delegate, before Wait returns to the caller.
                m_hashCode = spreadReportDatas.GetHashCode();
            }
            )).Wait();
            ;
        }

        /// <summary>
        /// Example: broker "B1" and account "123" become "B1-123", the form compared with
        /// ReportData.ListAccount entries and with BrokerID-Account pairs.
        /// </summary>
        private void GetTradingAccountList()
        {
            list_broker_acc.Clear();
            list_acc = _orderService.GetTradingAccount();
            foreach (var acc in list_acc)
            {
                list_broker_acc.Add($"{acc.BrokerId}-{acc.AccountId}");
            }
        }

        /// <summary>
        /// Callback given to QueryFilledReport, which receives the whole fill list at once. The
        /// list is sorted newest TransactDateTime first; each unseen report ID is queued for table
        /// 2, and each known one is updated in place.
        /// </summary>
        private void OnQueryCompleted(List<FilledReport> fillreports)
        {
            //先按時間排序 再依序加入成交紀錄
            fillreports.Sort(delegate (FilledReport x, FilledReport y)
            {
                return y.TransactDateTime.CompareTo(x.TransactDateTime);
            });

            foreach (var report in fillreports)
            {
                if (dict_reportid_fillReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
                {
                    reportData.UpdateData(report);
                    continue;
                }
                reportData = new ReportData(report);
                dict_reportid_fillReport[report.ReportID] = reportData;
                var tuple = new Tuple<int, ReportData>(2, reportData);
                EnqueueReport(tuple);
            }
        }

        /// <summary>
        /// Live fills have no transaction ID check, and an update to a known fill does not
        /// reschedule the button refresh.
        /// </summary>
        private void _orderService_OnFilledReport(FilledReport report, string accMask, bool isLast)
        {
            if (dict_reportid_fillReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
            }
            else
            {
                reportData = new ReportData(report);
                dict_reportid_fillReport[report.ReportID] = reportData;
                var tuple = new Tuple<int, ReportData>(2, reportData);
                EnqueueReport(tuple);
            }
        }

        /// <summary>
        /// Filtered by transaction ID like the other query handlers; new reports are queued for
        /// table 1.
        /// </summary>
        private void _orderService_OnQueryExecutionReport(ExecutionReport report, string txid, bool isLast)
        {
            //處理 txid
            if (!String.IsNullOrEmpty(txid) && txid != this.txid)
            {
                return;
            }
            // A query answer records the leaves quantity only if no live report has recorded it.
            dict_report_leavesQty.TryAdd(report.ReportID, report.LeavesQty);

            // An update keeps the row's table position and its current visibility.
            if (dict_reportid_executionReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                return;
            }
            reportData = new ReportData(report);
            dict_reportid_executionReport[report.ReportID] = reportData;
            var tuple = new Tuple<int, ReportData>(1, reportData);
            EnqueueReport(tuple);
        }

        private void _orderService_OnExecutionReport(ExecutionReport report, string accMask, bool isLast)
        {
            // A live execution report always records the leaves quantity. Query answers record it
            // only for IDs not yet seen. CancelReport sends a child-order cancel only for IDs
            // recorded here or by the query handler with a quantity above zero.
            dict_report_leavesQty[report.ReportID] = report.LeavesQty;

            if (dict_reportid_executionReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                return;
            }

            reportData = new ReportData(report);
            dict_reportid_executionReport[report.ReportID] = reportData;
            var tuple = new Tuple<int, ReportData>(1, reportData);
            EnqueueReport(tuple);
        }

        /// <summary>
        /// After a new spread or transaction row is queued, a cached tick size is applied at once.
        /// Otherwise the symbol is subscribed, and the size arrives later through
        /// QuoteService_OnQuoteData.
        /// </summary>
        private void _orderService_OnQuerySpreadReport(SpreadReport report, string txid, bool isLast)
        {
            //處理 txid
            if (!String.IsNullOrEmpty(txid) && txid != this.txid)
            {
                return;
            }

            if (dict_reportid_spreadReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                return;
            }
            reportData = new ReportData(report, this, m_hashCode);
            dict_reportid_spreadReport[report.ReportID] = reportData;
            var tuple = new Tuple<int, ReportData>(0, reportData);
            EnqueueReport(tuple);
            if (!dict_spread_ticksize.TryGetValue(report.Symbol, out var ticksize))
            {
                //no ticksize
                if (!list_subbed_spread.Contains(report.Symbol))
                {
                    // The symbol is marked pending before subscribing, so another report for it
                    // does not subscribe a second time.
                    list_subbed_spread.Add(report.Symbol);
                    SpreadReportModule.QuoteService.SubSymbol(report.Symbol);
                }
            }
            else
            {
                // Example: a cached raw size of 250000000000 becomes 25 and then 2.5.
                reportData.TickSize = dict_spread_ticksize[report.Symbol] * 1m /10000000000m / 10;
            }
        }
        /// <summary>
        /// Live counterpart of the query handler, with the same tick-size handling and no
        /// transaction ID check.
        /// </summary>
        private void _orderService_OnSpreadReport(SpreadReport report, string accMask, bool isLast)
        {

            if (dict_reportid_spreadReport.TryGetValue(report.ReportID, out var reportData))    //如果之前已經收過
            {
                reportData.UpdateData(report);
                return;
            }
            reportData = new ReportData(report, this, m_hashCode);
            dict_reportid_spreadReport[report.ReportID] = reportData;

            var tuple = new Tuple<int, ReportData>(0, reportData);
            EnqueueReport(tuple);

            if (!dict_spread_ticksize.TryGetValue(report.Symbol, out var ticksize))
            {
                //no ticksize
                if (!list_subbed_spread.Contains(report.Symbol))
                {
                    list_subbed_spread.Add(report.Symbol);
                    SpreadReportModule.QuoteService.SubSymbol(report.Symbol);
                }
            }
            else
            {
                reportData.TickSize = dict_spread_ticksize[report.Symbol] * 1m/ 10000000000m / 10;
            }            
        }

        /// <summary>
        /// Reloads the accounts and collapses execution and fill rows whose BrokerID-Account pair
        /// is no longer listed; those rows stay in their dictionaries. Every spread, transaction
        /// and sliced row is removed along with its dictionary entry, and then the button refresh
        /// and a fresh query are scheduled to rebuild them.
        /// </summary>
        private void _orderService_OnAccountUpdate()
        {
            GetTradingAccountList();

            lock (executionReportDatas)
            {
                // ToList copies the rows, so the loop does not enumerate a collection that may
                // change.
                foreach (var data in executionReportDatas.Cast<ReportData>().ToList())
                {
                    if (!list_broker_acc.Contains($"{data.BrokerID}-{data.Account}"))
                    {
                        data.RowVisibility = Visibility.Collapsed;
                    }
                }
            }

            lock (fillReportDatas)
            {
                foreach (var data in fillReportDatas.Cast<ReportData>().ToList())
                {
                    if (!list_broker_acc.Contains($"{data.BrokerID}-{data.Account}"))
                    {
                        data.RowVisibility = Visibility.Collapsed;
                    }
                }
            }

            lock (spreadReportDatas)
            {
                foreach (var report in spreadReportDatas.Cast<ReportData>().ToList())
                {
                    // Each removal is posted at Normal priority, and the foreach variable is a new
                    // one on each pass, so each delegate removes its own row.
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        dict_reportid_spreadReport.TryRemove(report.ReportID, out var rd);
                        spreadReportDatas.Remove(report);
                    }));
                }
            };

            lock (transReportDatas)
            {
                foreach (var report in transReportDatas.Cast<ReportData>().ToList())
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        dict_reportid_spreadReport.TryRemove(report.ReportID, out var rd);
                        transReportDatas.Remove(report);
                    }));
                }
            };

            lock (slicedReportDatas)
            {
                foreach (var report in slicedReportDatas.Cast<ReportData>().ToList())
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        dict_reportid_slicedReport.TryRemove(report.ReportID, out var rd);
                        slicedReportDatas.Remove(report);
                    }));
                }
            };

            SetButtonEnableTimer();
            // ContextIdle is lower than Normal, so the query is sent only after the posted
            // removals have run, and its answers come back as new rows.
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
            {
                QueryReport();
            }));
        }

        /// <summary>
        /// Detaches the ten order-service handlers that SetService attached.
        /// </summary>
        public void UnSetService()
        {
            _orderService.OnExecutionReport -= _orderService_OnExecutionReport;
            _orderService.OnQueryExecutionReport -= _orderService_OnQueryExecutionReport;
            _orderService.OnFilledReport -= _orderService_OnFilledReport;
            _orderService.OnAccountUpdate -= _orderService_OnAccountUpdate;
            _orderService.OnSpreadReport -= _orderService_OnSpreadReport;
            _orderService.OnQuerySpreadReport -= _orderService_OnQuerySpreadReport;
            _orderService.OnSpreadReportReset -= _orderService_OnSpreadReportReset;
            _orderService.OnSlicedReport -= _orderService_OnSlicedReport;
            _orderService.OnQuerySlicedReport -= _orderService_OnQuerySlicedReport;
            _orderService.OnSlicedReportReset -= _orderService_OnSlicedReportReset;
        }
        #endregion

        #region 查單
        /// <summary>
        /// All four queries use one transaction ID so the query handlers can drop answers meant for
        /// other requests; fills come back as one list through OnQueryCompleted.
        /// </summary>
        public void QueryReport()
        {
            if (String.IsNullOrEmpty(txid))
            {
                txid = System.Guid.NewGuid().ToString();
            }
            _orderService.QuerySpreadReport("", txid);
            _orderService.QueryExecutionReport(string.Empty, SymbolType.Unknown, string.Empty, string.Empty, txid);
            _orderService.QueryFilledReport(string.Empty, SymbolType.Unknown, string.Empty, string.Empty, txid, OnQueryCompleted);
            _orderService.QuerySlicedReport("", txid);
        }
        #endregion

        /// <summary>
        /// The first call creates and starts the worker, and later calls only resume the existing
        /// one.
        /// </summary>
        public void EnqueueReport(Tuple<int, ReportData> tuple)
        {
            queue_report.Enqueue(tuple);

            if (worker == null)
            {
                worker = new Worker_Report(this);
                worker.Start();
            }
            else
            {
                worker.Resume();
            }
        }

        /// <summary>
        /// Drains the queue in batches. Each pass takes at most the count seen at its start, splits
        /// the reports by table index, posts one UI update for the batch and sleeps 200 ms; the
        /// loop ends once the queue is empty.
        /// </summary>
        public void DequeueReport()
        {
            while (queue_report.Count > 0)
            {
                // Reports enqueued during the pass wait for the next batch.
                int count = queue_report.Count;
                List<ReportData> list_spread = new List<ReportData>();
                List<ReportData> list_order = new List<ReportData>();
                List<ReportData> list_fill = new List<ReportData>();
                List<ReportData> list_sliced = new List<ReportData>();

                for (int i = 0; i < count; i++)
                {
                    if (queue_report.TryDequeue(out var tuple))
                    {
                        var index = tuple.Item1;
                        var rd = tuple.Item2;

                        switch (index)
                        {
                            case 0:
                                list_spread.Add(rd);
                                break;
                            case 1:
                                list_order.Add(rd);
                                break;
                            case 2:
                                list_fill.Add(rd);
                                break;
                            case 3:
                                list_sliced.Add(rd);
                                break;
                        }
                    }
                }
                // Sorted ascending by the Date and Time strings and then inserted one by one at
                // index 0, so rows at 09:00 and 09:05 end up with 09:05 above 09:00.
                list_spread = list_spread.OrderBy(x => x.Date + " " + x.Time).ToList();

                // ApplicationIdle lets higher-priority dispatcher work run before the batch is
                // inserted, and any exception in the batch is logged rather than rethrown.
                view.Dispatcher.BeginInvoke(
                DispatcherPriority.ApplicationIdle,
                new ThreadStart(
                delegate ()
                {
                    #region 預掛報表,非組合報表
                    try
                    {
                        foreach (var rd in list_spread)
                        {
                            if (rd.reportType == ReportType.Spread)
                            {
                                // The hash check drops rows built for a collection that a reset
                                // has replaced, and Contains prevents a second copy of the same
                                // object.
                                if (!spreadReportDatas.Contains(rd) && rd.hashCode==m_hashCode)
                                {
                                    spreadReportDatas.Insert(0, rd);
                                }
                            }
                            else
                            {
                                if (!transReportDatas.Contains(rd) && rd.hashCode == m_hashCode)
                                {
                                    transReportDatas.Insert(0, rd);
                                }
                            }

                            //是否有選取聯絡人
                            if (FilterContact.Count == 0 || FilterContact.Contains(rd.Name))
                            {
                                // A row is visible only if it passes the contact filter and at
                                // least one of its accounts is in list_broker_acc, the same rule
                                // UpdateFilter applies.
                                bool accountMatched = false;
                                foreach (var account in rd.ListAccount)
                                {
                                    if (list_broker_acc.Contains(account))
                                    {
                                        accountMatched = true;
                                        rd.RowVisibility = Visibility.Visible;
                                        break;
                                    }
                                }

                                if (!accountMatched)
                                {
                                    rd.RowVisibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                rd.RowVisibility = Visibility.Collapsed;
                            }
                        }

                        // Sliced rows are made visible here with no account or contact check.
                        foreach (var rd in list_sliced)
                        {
                            if (!slicedReportDatas.Contains(rd) && rd.hashCode == m_hashCode_sliced)
                            {
                                slicedReportDatas.Insert(0, rd);
                            }
                            rd.RowVisibility = Visibility.Visible;
                        }
                                
                        foreach (var rd in list_order)
                        {
                            if (!executionReportDatas.Contains(rd))
                            {
                                // With no selected report, a new order row starts collapsed. With
                                // one selected, the row is made visible only on a key match and
                                // otherwise keeps its current RowVisibility.
                                if (SelectedReportData==null)
                                {
                                    rd.RowVisibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    // For a sliced selection the key is the order's own ReportID;
                                    // otherwise it is the order's UserKey1.
                                    string key = "";
                                    if (SelectedReportData.reportType == ReportType.Sliced)
                                    {
                                        key = rd.ReportID;
                                    }
                                    else
                                    {
                                        key = rd.UserKey1;
                                    }
                                    if (SelectedReportData.AllSpdReportID.Contains(key))
                                    {
                                        rd.RowVisibility = Visibility.Visible;
                                    }
                                }
                                executionReportDatas.Insert(0, rd);
                            }
                        }

                        foreach (var rd in list_fill)
                        {
                            if (!fillReportDatas.Contains(rd))
                            {
                                if (SelectedReportData == null)
                                {
                                    rd.RowVisibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    string key = "";
                                    if (SelectedReportData.reportType == ReportType.Sliced)
                                    {
                                        // A sliced fill is matched by the part of its ReportID
                                        // before the first "-", so "A7-3" gives "A7".
                                        key = rd.ReportID.Split('-')[0];
                                    }
                                    else
                                    {
                                        key = rd.UserKey1;
                                    }
                                    if (SelectedReportData.AllSpdReportID.Contains(key))
                                    {
                                        rd.RowVisibility = Visibility.Visible;
                                    }
                                }
                                fillReportDatas.Insert(0, rd);
                            }
                        }
                        SetButtonEnableTimer();
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(this, e);
                    }
                    #endregion
                }
                ));
                // The pause between batches applies a burst of reports to the grids in chunks
                // instead of posting once per report.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Reapplies the current selection to every execution and fill row. Unlike DequeueReport,
        /// it also requires the row's BrokerID-Account pair to be listed, and it collapses every
        /// row that does not match.
        /// </summary>
        public void SetFilter()
        {
            if (SelectedReportData == null)
            {
                foreach (var report in executionReportDatas)
                {
                    report.RowVisibility = Visibility.Collapsed;
                }
                foreach (var report in fillReportDatas)
                {
                    report.RowVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                foreach (var Data in executionReportDatas)
                {
                    string key = "";
                    if (SelectedReportData.reportType == ReportType.Sliced)
                    {
                        key = Data.ReportID;
                    }
                    else
                    {
                        key = Data.UserKey1;
                    }

                    if (SelectedReportData.AllSpdReportID.Contains(key) && list_broker_acc.Contains(Data.BrokerID + "-" + Data.Account))
                    {
                        Data.RowVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Data.RowVisibility = Visibility.Collapsed;
                    }
                }

                foreach (var data in fillReportDatas)
                {
                    string key = "";
                    if (SelectedReportData.reportType == ReportType.Sliced)
                    {
                        key = data.ReportID.Split('-')[0];
                    }
                    else
                    {
                        key = data.UserKey1;
                    }

                    if (SelectedReportData.AllSpdReportID.Contains(key) && list_broker_acc.Contains(data.BrokerID + "-" + data.Account))
                    {
                        data.RowVisibility = Visibility.Visible;
                    }
                    else
                    {
                        data.RowVisibility = Visibility.Collapsed;
                    }
                }
            }
        }    

        /// <summary>
        /// m_type picks the table. Values 0 and 1 cancel spread orders by ID, and 2 cancels child
        /// orders only when their recorded leaves quantity is above zero; any other value sends
        /// nothing.
        /// </summary>
        public void CancelReport(List<string> list_reportID)
        {
            if (view.m_type == 0 || view.m_type == 1)
            {
                foreach (var reportID in list_reportID)
                {
                    _orderService.CancelSpreadOrder(reportID);
                }
            }
            else if (view.m_type == 2)   //執行
            {
                foreach (var reportID in list_reportID)
                {
                    if (dict_report_leavesQty.TryGetValue(reportID, out var leavesQty) && leavesQty > 0)
                    {
                        _orderService.CancelOrder(reportID);
                    }
                }
            }
        }

        /// <summary>
        /// One-shot timer that debounces button refreshes and is null when none is pending. Both UI
        /// and service threads create, change or dispose it, so every access goes through
        /// timerLock.
        /// </summary>
        Timer timer_setButtonEanble = null;
        private readonly object timerLock = new object();

        /// <summary>
        /// The timer thread disposes the one-shot timer first, so the next SetButtonEnableTimer
        /// call creates a new one, and then passes the work to the UI thread, which reads the
        /// data grids and sets bound properties.
        /// </summary>
        private void SetCancelAllButtonEnable(object state)
        {
            if (!view.Dispatcher.CheckAccess())
            {
                lock (timerLock)
                {
                    if(timer_setButtonEanble!= null)
                    {
                        timer_setButtonEanble?.Dispose();
                        timer_setButtonEanble = null;
                    }
                }
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(SetCancelAllButtonEnable), state);
                return;
            }
            
            // Collects the rows of the grid chosen by m_type that are both visible and cancelable.
            List<ReportData> list_view = new List<ReportData>();
            if(view.m_type == 0)
            {
                foreach (ReportData data in view.datagrid_spread.Items)
                {
                    if (data.CancelBtnEnable && data.RowVisibility == Visibility.Visible)
                    {
                        list_view.Add(data);
                    }
                }
            }
            else if(view.m_type == 1)
            {
                foreach (ReportData data in view.datagrid_trans.Items)
                {
                    if (data.CancelBtnEnable && data.RowVisibility == Visibility.Visible)
                    {
                        list_view.Add(data);
                    }
                }
            }
            else if (view.m_type == 2)
            {
                foreach (ReportData data in view.datagrid_sliced.Items)
                {
                    if (data.CancelBtnEnable && data.RowVisibility == Visibility.Visible)
                    {
                        list_view.Add(data);
                    }
                }
            }

            // Example: four such rows with all four checked sets IsSelectedAll and enables Cancel;
            // two of four checked enables Cancel with IsSelectedAll false; none checked turns both
            // off.
            var count = list_view.Where(p => p.IsChecked).Count();

            if(count == 0)
            {
                EnableCancelButton = false;
                IsSelectedAll = false;
            }
            else
            {
                if(list_view.Count == count)
                {
                    IsSelectedAll = true;
                }
                else
                {
                    IsSelectedAll = false;
                }
                EnableCancelButton = true;
            }

            // An empty grid turns off the three bulk buttons. The check below also turns them off
            // when the grid has rows but none is visible and cancelable.
            if (view.m_type == 0)
            {
                if (view.datagrid_spread.Items.Count == 0)
                {
                    EnableAllCancelButton = false;
                    EnableBuyCancelButton = false;
                    EnableSellCancelButton = false;
                }
            }
            else if (view.m_type == 1)
            {
                if (view.datagrid_trans.Items.Count == 0)
                {
                    EnableAllCancelButton = false;
                    EnableBuyCancelButton = false;
                    EnableSellCancelButton = false;
                }
            }
            else if (view.m_type == 2)
            {
                if (view.datagrid_sliced.Items.Count == 0)
                {
                    EnableAllCancelButton = false;
                    EnableBuyCancelButton = false;
                    EnableSellCancelButton = false;
                }
            }

            // list_view holds only cancelable rows, so this test is true exactly when it is empty.
            // Otherwise the buy flag follows rows with Side 1, the sell flag follows rows with
            // Side 2, and the all flag is set.
            if(list_view.Where(p => p.CancelBtnEnable).Count() == 0)
            {
                EnableAllCancelButton = false;
                EnableBuyCancelButton = false;
                EnableSellCancelButton = false;
                return;
            }
            else
            {
                if (list_view.Where(p => p.CancelBtnEnable && p.Side == 1).Count() == 0)
                {
                    EnableBuyCancelButton = false;
                }
                else
                {
                    EnableBuyCancelButton = true;
                }

                if (list_view.Where(p => p.CancelBtnEnable && p.Side == 2).Count() == 0)
                {
                    EnableSellCancelButton = false;
                }
                else
                {
                    EnableSellCancelButton = true;
                }
            }
            EnableAllCancelButton = true;
        }

        /// <summary>
        /// Each call within the due time pushes the refresh back: calls at 0 ms and 300 ms with the
        /// default 500 give a single refresh near 800 ms. A period of 0 makes the timer fire only
        /// once.
        /// </summary>
        public void SetButtonEnableTimer(int dueTime = 500)
        {
            lock (timerLock)
            {
                if(timer_setButtonEanble != null)
                {
                    //resume
                    timer_setButtonEanble.Change(dueTime, 0);
                }
                else
                {
                    //new timer
                    timer_setButtonEanble = new Timer(SetCancelAllButtonEnable, null, dueTime, 0);
                }
            }
        }

        #region CommandAndFilterMethod教學
        ////此3個為c# mvvm command繫結方式之一
        private RelayCommand<object> _filterColumnCommand;
        /// <summary>
        /// Created on first access, and it passes the command parameter to FilterColumn.
        /// </summary>
        public RelayCommand<object> FilterColumnCommand
        {
            get
            {
                if (_filterColumnCommand is null)
                {
                    _filterColumnCommand = new RelayCommand<object>(FilterColumn);
                }
                return _filterColumnCommand;
            }
        }

        private void FilterUpdate()
        {
            UpdateFilter();
        }

        /// <summary>
        /// Clearing the set in place does not run the FilterContact setter, so UpdateFilter is
        /// called directly.
        /// </summary>
        private void ClearFilter()
        {
            FilterContact.Clear();
            UpdateFilter();
        }

        /// <summary>
        /// Raised by FilterColumn to show the contact filter dialog with the candidate names.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }
        
        //此三個部分為自訂filter方式之一
        //欄位預設效果為有filter時其Column圖案為<之狀態，
        //resource的Style那裡先在檔案中加入兩種Style然後點選滑鼠滾輪，之後跳轉到Style< EventSetter >那裡查。
        private void FilterColumn(object obj)
        {
            // Expects a two-element array holding the header ToggleButton and the column name. Any
            // other shape, or a name other than "Contract", only schedules the button refresh.
            if (obj is Array items && items.Length == 2)
            {
                if (items.GetValue(0) is ToggleButton tb)
                {
                    if (items.GetValue(1) is string colName)
                    {
                        if (colName == "Contract")
                        {
                            ////集合商品索引內容
                            List<SimpleListItem> allItems = new List<SimpleListItem>();

                            // The choices are the distinct Names of spread rows with at least one
                            // listed account, so names from unlisted accounts are not offered, and
                            // transaction rows are not included.
                            if (spreadReportDatas != null)
                            {
                                List<ReportData> filter_list = new List<ReportData>();
                                foreach(var rd in spreadReportDatas)
                                {
                                    foreach(var account in rd.ListAccount)
                                    {
                                        if (list_broker_acc.Contains(account))
                                        {
                                            filter_list.Add(rd);
                                            break;
                                        }
                                    }
                                }

                                allItems = filter_list.Select(p=>p.Name).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            } 

                            //設定已選取過內容的副本以便於對話框取消情況時不影響原選取資料內容
                            if (FilterContact.Count > 0)
                            {
                                foreach (SimpleListItem item in allItems)
                                {
                                    if (FilterContact.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }

                            //過濾對話框呼叫
                            var name = Func.GetResource("SpreadReportModule.Name", "Name").ToString();
                            // In the callback, a confirmed dialog replaces FilterContact, which
                            // reruns the filter. The toggle and the Name column's header style
                            // then show whether any items came back selected.
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = name ?? string.Empty, AllItems = new ObservableCollection<SimpleListItem>(allItems) },
                                returned =>
                                {
                                    //處理過濾確認資料內容
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> values = new HashSet<string>();
                                        foreach (var value in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            values.Add(value);
                                        }

                                        FilterContact = values;
                                    }

                                    //傳回column filter 按鈕是否要被選取(按了過濾，則按過濾的按鈕為選取，否則取消選取)
                                    tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;

                                    //這段依據行備參數作設定，更新filterbutton的Style
                                    foreach (var item in view.datagrid_spread.Columns)
                                    {
                                        // The column is found by its localized header text, so
                                        // only a header built from the same resource gets the
                                        // style change.
                                        if (item.Header != null && item.Header.ToString() == Func.GetResource("SpreadReportModule.Name", "Name").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                item.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_HasFilter") as System.Windows.Style;
                                                break;
                                            }
                                            else
                                            {
                                                item.HeaderStyle = view.FindResource("FilterColumnHeaderStyle") as System.Windows.Style;
                                                break;
                                            }
                                        }
                                    }

                                });
                        }
                    }
                }
            }
            SetButtonEnableTimer();
        }

        /// <summary>
        /// Visible means passing the contact filter and having at least one listed account. Only
        /// spread rows are updated here; transaction rows keep their visibility.
        /// </summary>
        public void UpdateFilter()
        {
            foreach (var spreadReportData in spreadReportDatas)
            {
                if (FilterContact.Count == 0 || FilterContact.Contains(spreadReportData.Name))
                {
                    bool accountMatched = false;
                    foreach (var account in spreadReportData.ListAccount)
                    {
                        if (list_broker_acc.Contains(account))
                        {
                            accountMatched = true;
                            spreadReportData.RowVisibility = Visibility.Visible;
                            break;
                        }
                    }
                    
                    if (!accountMatched)
                    {
                        spreadReportData.RowVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    spreadReportData.RowVisibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Posts the warning to the UI thread so it can be called from a service thread; the dialog
        /// is modal, and its btn_no is collapsed.
        /// </summary>
        public void ShowWarningWindow(ReportData reportData)
        {
            view.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new ThreadStart(
            delegate ()
            {
                var CM = new DialogWindow(false) { Owner = Window.GetWindow(view), Title = Func.GetResource("SpreadReportModule.Warning", "成交预警").ToString() };
                // The text is the localized name label, the report's Name, a space and the
                // localized leg message, and each resource lookup has its own fallback string.
                string str = Func.GetResource("SpreadReportModule.Name", "").ToString() + reportData.Name + " " + Func.GetResource("SpreadReportModule.BreakLeg", "出现断腿").ToString();
                CM.txtBlock1.Text = str;
                CM.btn_no.Visibility = Visibility.Collapsed;
                CM.ShowDialog();
            }
            ));
        }
    }
}
