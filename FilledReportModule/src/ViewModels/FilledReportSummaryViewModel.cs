/*
 * Turns fill reports into a four-level tree for a data grid: one row per Security, one per Symbol
 * under it, one per symbol, side and match price under that, and the single fills as leaves. All
 * rows sit in one flat collection where each row is followed by its subtree. A completed query
 * rebuilds the whole tree through BuildSummary and refills a ReportID-keyed cache. Live fills are
 * deduplicated against that cache on the UI thread and merged in place by InsertSummary. A change
 * of VisibleIds schedules a rebuild from the cache, and the grid's view shows only visible rows of
 * known accounts.
 */
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreAPI;
using System.Linq;
using System;
using Puzzle.Predefine.Command;
using FilledReportModule.Views;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Puzzle.Predefine.Utilities;
using System.Threading;
using System.Diagnostics;
using static I4Framework.Func;
using Define = I4Framework.Define;


namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// SetService must be called, and view assigned, before any order service event arrives,
    /// because every handler posts its work through view.Dispatcher.
    /// </summary>
    public class FilledReportSummaryViewModel : BindableBase,
        IMasterWidget
    {
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow => mdiWindow;



        private IOrderService _orderService;
        private List<TradingAccount> _accList;
        private ICommonLogs _logManager;
        public FilledReportSummaryView view;

        /// <summary>
        /// Holds each fill seen so far, keyed by ReportID. It is read and written only on the UI
        /// thread and is the source for rebuilds when VisibleIds changes.
        /// </summary>
        private Dictionary<string, FilledReport> _cacheFilledReports = new Dictionary<string, FilledReport>();

        public FilledReportSummaryViewModel()
        {
            ICommonLogsFactory commonLogsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = commonLogsFactory.GetInstance();
        }

        /// <summary>
        /// Detaches the three handlers added in SetService and empties the account list; an
        /// exception here is logged, not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _orderService.OnFilledReport -= OnFilledReport;
                _orderService.OnReportReset -= OnReportReset;
                //删除账号事件
                _orderService.OnAccountUpdate -= OnAccountUpdate;
                _orderService = null;
                _accList.Clear();
            }
            catch (Exception err)
            {
                _logManager.Error($"[{nameof(FilledReportSummaryViewModel)}] {err.Message}");
            }
        }

        public void SetService()
        {
            IOrderServiceFactory orderServiceFactory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = orderServiceFactory.FetchOrderService();

            // FilterSummary matches rows against this account list, and OnAccountUpdate replaces
            // it when accounts change.
            _accList = _orderService.GetTradingAccount();


            _orderService.OnFilledReport += OnFilledReport;
            //增加账号更新事件
            _orderService.OnAccountUpdate += OnAccountUpdate;

            _orderService.OnReportReset += OnReportReset;

        }

        private void OnAccountUpdate()
        {
            _accList = _orderService.GetTradingAccount();

            // Reapplying the filter on the UI thread hides rows whose broker and account are no
            // longer listed, without rebuilding the tree.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() => FilterSummary(null)));

        }


        private void OnReportReset()
        {
            // Clears both the grid rows and the dedup cache, so fills arriving afterwards are
            // accepted again even if their ReportIDs were seen before.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                _logManager.Debug(this, "3................. reportDatas clear");
                reportDatas.Clear();

                _cacheFilledReports.Clear();
            }));
        }

        private void OnFilledReport(FilledReport fr, string arg2, bool isLast)
        {
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                // Because this runs on the UI thread, the cache check and add cannot interleave
                // with OnQueryCompleted's refill; a ReportID already cached is dropped.
                if (_cacheFilledReports.ContainsKey(fr.ReportID))
                {
                    return;
                }
                _cacheFilledReports.Add(fr.ReportID, fr);
                // Every new fill is cached, but only one flagged isLast is merged into the tree
                // now; the others appear only when the tree is next rebuilt from the cache.
                if (isLast)
                {
                    // The lock keeps this merge from running while BuildSummary is filling
                    // reportDatas.
                    lock (_summaryLock) { InsertSummary(fr); }
                }
            }));
        }

        public void OnQueryCompleted(List<FilledReport> fillreports)
        {
            // Keeps the first fill per ReportID so duplicates in the query result are not summed
            // twice.
            BuildSummary(fillreports.GroupBy(f => f.ReportID).Select(g => g.First()).ToList());

            // The cache is refilled on the UI thread, where live fills are added to it.
            view.Dispatcher.Invoke(new Action(() =>
            {
                _cacheFilledReports.Clear();
                foreach (FilledReport f in fillreports)
                {
                    if (!_cacheFilledReports.ContainsKey(f.ReportID))
                    {
                        _cacheFilledReports.Add(f.ReportID, f);
                    }
                }
            }));
        }


        private ObservableCollection<string> _visibleIds;
        public ObservableCollection<string> VisibleIds
        {
            get => _visibleIds;
            // Every assignment, even of the same collection, restarts the rebuild timer, because
            // OnVisibleIdChanged runs whether or not SetProperty reported a change. A null value
            // means no order filter.
            set
            {
                SetProperty(ref _visibleIds, value);
                OnVisibleIdChanged();
            }
        }

        /// <summary>
        /// Flat list bound to the grid. BuildSummary replaces it with a new instance on each
        /// rebuild, and InsertSummary keeps each row directly followed by its children.
        /// </summary>
        public ObservableCollection<SumReportData> reportDatas = new ObservableCollection<SumReportData>();

        /// <summary>
        /// Serializes BuildSummary's construction of reportDatas with InsertSummary's in-place
        /// merge.
        /// </summary>
        private readonly object _summaryLock = new object();

        /// <summary>
        /// Rebuilds the whole tree in three steps. First it detaches and clears the grid on the UI
        /// thread and waits for that to finish. Then it builds a new reportDatas under the lock on
        /// the calling thread, and finally binds the grid to it asynchronously.
        /// </summary>
        private void BuildSummary(List<FilledReport> filledReports)
        {
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                _logManager.Debug(this, "3................. ItemsSource = null");
                view.dataGrid.ItemsSource = null;

                _logManager.Debug(this, "4................. reportDatas clear");
                reportDatas.Clear();

            })).Wait();

            lock (_summaryLock)
            {
            reportDatas = new ObservableCollection<SumReportData>();

            List<FilledReport> currents = new List<FilledReport>();
            foreach (FilledReport fr in filledReports)
            {
                // With VisibleIds null every fill is kept; otherwise only fills whose OrderID is
                // listed, so an empty list yields an empty summary.
                if (VisibleIds != null)
                {
                    if (VisibleIds.Contains(fr.OrderID))
                    {
                        { currents.Add(fr); }
                    }
                }
                else { currents.Add(fr); }
                
            }

            // Top level, keyed by Security. The first fill for a key becomes the row itself; later
            // fills add their buy and sell amounts and quantities to it, and the averages are
            // recomputed.
            Dictionary<string, SumReportData> symbolDic = new Dictionary<string, SumReportData>();
            foreach (FilledReport fr in currents)
            {
                try
                {
                    string symbolKey = fr.Security;
                    SumReportData sm = new SumReportData(fr, SummaryEnum.Security);

                    if (symbolDic.ContainsKey(symbolKey))
                    {
                        SumReportData ssm = symbolDic[symbolKey];
                        ssm.MatchBuyAmount += sm.MatchBuyAmount;
                        ssm.MatchSellAmount += sm.MatchSellAmount;
                        ssm.MatchBuyQty += sm.MatchBuyQty;
                        ssm.MatchSellQty += sm.MatchSellQty;

                        if (ssm.MatchBuyQty > 0)
                        {
                            // The average price is amount over quantity, stored as an Int64 scaled
                            // by 10^10 with any further fraction truncated. For example, buy
                            // amounts 100 and 200 over quantities 1 and 2 give 300 / 3 = 100,
                            // stored as 1,000,000,000,000. A side with zero quantity gets price 0
                            // instead of a division.
                            ssm.MatchBuyPrice = (Int64)((ssm.MatchBuyAmount / ssm.MatchBuyQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchBuyPrice = 0;
                        }

                        if (ssm.MatchSellQty > 0)
                        {
                            ssm.MatchSellPrice = (Int64)((ssm.MatchSellAmount / ssm.MatchSellQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchSellPrice = 0;
                        }

                        ssm.MatchBuyPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchBuyPrice);
                        ssm.MatchSellPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchSellPrice);
                        // Date and Time take the values of the latest fill merged, in list order.
                        ssm.Date = sm.Date;
                        ssm.Time = sm.Time;
                    }
                    else
                    {
                        symbolDic[symbolKey] = sm;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop continues with the next fill; the other
                    // levels still process this fill.
                    SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            // Second level, keyed by Symbol alone and merged the same way as the Security level.
            Dictionary<string, SumReportData> symbolTypeDic = new Dictionary<string, SumReportData>();
            foreach (FilledReport fr in currents)
            {
                try
                {
                    string symbolKey = fr.Symbol;
                    SumReportData sm = new SumReportData(fr, SummaryEnum.Symbol);

                    if (symbolTypeDic.ContainsKey(symbolKey))
                    {
                        SumReportData ssm = symbolTypeDic[symbolKey];
                        ssm.MatchBuyAmount += sm.MatchBuyAmount;
                        ssm.MatchSellAmount += sm.MatchSellAmount;
                        ssm.MatchBuyQty += sm.MatchBuyQty;
                        ssm.MatchSellQty += sm.MatchSellQty;

                        if (ssm.MatchBuyQty > 0)
                        {
                            ssm.MatchBuyPrice = (Int64)((ssm.MatchBuyAmount / ssm.MatchBuyQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchBuyPrice = 0;
                        }

                        if (ssm.MatchSellQty > 0)
                        {
                            ssm.MatchSellPrice = (Int64)((ssm.MatchSellAmount / ssm.MatchSellQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchSellPrice = 0;
                        }

                        ssm.MatchBuyPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchBuyPrice);
                        ssm.MatchSellPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchSellPrice);
                        ssm.Date = sm.Date;
                        ssm.Time = sm.Time;
                    }
                    else
                    {
                        symbolTypeDic[symbolKey] = sm;
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            Dictionary<string, SumReportData> priceBsTypeDic = new Dictionary<string, SumReportData>();
            foreach (FilledReport fr in currents)
            {
                try
                {
                    // The key joins Symbol, BuySell and the match price text, so each distinct
                    // price on each side of a symbol gets its own row.
                    string symbolKey = fr.Symbol + fr.BuySell + fr.MatchPrice.ToString();
                    SumReportData sm = new SumReportData(fr, SummaryEnum.PriceBsType);

                    if (priceBsTypeDic.ContainsKey(symbolKey))
                    {
                        SumReportData ssm = priceBsTypeDic[symbolKey];
                        ssm.MatchBuyAmount += sm.MatchBuyAmount;
                        ssm.MatchSellAmount += sm.MatchSellAmount;
                        ssm.MatchBuyQty += sm.MatchBuyQty;
                        ssm.MatchSellQty += sm.MatchSellQty;

                        if (ssm.MatchBuyQty > 0)
                        {
                            ssm.MatchBuyPrice = (Int64)((ssm.MatchBuyAmount / ssm.MatchBuyQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchBuyPrice = 0;
                        }

                        if (ssm.MatchSellQty > 0)
                        {
                            ssm.MatchSellPrice = (Int64)((ssm.MatchSellAmount / ssm.MatchSellQty) * (decimal)Math.Pow(10, 10));
                        }
                        else
                        {
                            ssm.MatchSellPrice = 0;
                        }

                        ssm.MatchBuyPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchBuyPrice);
                        ssm.MatchSellPriceString = Util.ConvertToDisplay2(ssm.Symbol, ssm.MatchSellPrice);
                        ssm.Date = sm.Date;
                        ssm.Time = sm.Time;
                    }
                    else
                    {
                        priceBsTypeDic[symbolKey] = sm;
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            // Rows are assembled top-down. Security rows are appended, then each lower row is
            // inserted right after its parent, found by iLevel (3 for Security, 2 for Symbol, 1
            // for price and side). This gives depth-first order with the latest child first:
            // Security A with Symbols S1 then S2 gives A, S2, S1, and a price row P under S1 gives
            // A, S2, S1, P.
            foreach (SumReportData sm in symbolDic.Values)
            {
                reportDatas.Add(sm);

                _logManager.Debug(this, $"[BuildSummary] [Add] ReportID={sm.ReportID} add");
            }
            foreach (SumReportData sm in symbolTypeDic.Values)
            {
                SumReportData cm = reportDatas.Where(p => p.iLevel == 3 && p.Security == sm.Security).FirstOrDefault();
                sm.Parent = cm;
                cm.Children.Add(sm);

                reportDatas.Insert(reportDatas.IndexOf(cm) + 1, sm);
            }
            foreach (SumReportData sm in priceBsTypeDic.Values)
            {
                SumReportData cm = reportDatas.Where(p => p.iLevel == 2 && p.Symbol == sm.Symbol).FirstOrDefault();
                sm.Parent = cm;
                cm.Children.Add(sm);

                reportDatas.Insert(reportDatas.IndexOf(cm) + 1, sm);
            }

            // Each filtered fill becomes a leaf under the price row that matches its Symbol, Side
            // and MatchPrice.
            foreach (FilledReport fr in currents)
            {
                SumReportData pm = reportDatas.Where(p => p.iLevel == 1 && p.Symbol == fr.Symbol && p.Side == fr.Side && p.MatchPrice == fr.MatchPrice).FirstOrDefault();
                SumReportData c = new SumReportData(fr);
                pm.Children.Add(c);

                reportDatas.Insert(reportDatas.IndexOf(pm) + 1, c);
            }
            }

            // The grid is bound asynchronously at background priority, after the lock has been
            // released.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                _logManager.Debug(this, "3................. ItemsSource = reportDatas reportDatas.Count=" + reportDatas.Count);
                view.dataGrid.ItemsSource = reportDatas;
            }));
        }

        /// <summary>
        /// Merges one live fill into the existing tree, level by level. An existing Security,
        /// Symbol or price/side row absorbs the fill through SumTheNewReport. A missing one is
        /// created from the fill, placed right after its parent (a new Security row goes at the
        /// end) and takes the parent's bIsVisible, so it stays hidden under a collapsed parent. The
        /// fill itself is then inserted as a leaf right after its price/side row.
        /// </summary>
        private void InsertSummary(FilledReport fr)
        {
            SumReportData sm = new SumReportData(fr);
            SumReportData sumReportDataFirst = reportDatas.Where(p => p.Security == sm.Security && p.SummaryType == SummaryEnum.Security).FirstOrDefault();
            SumReportData pm;
            if (sumReportDataFirst == null)
            {
                SumReportData newRD = new SumReportData(fr, SummaryEnum.Security);
                reportDatas.Add(newRD);
            }
            else
            {
                sumReportDataFirst.SumTheNewReport(sm);
            }

            sumReportDataFirst = reportDatas.Where(p => p.Security == sm.Security && p.Symbol == sm.Symbol && p.SummaryType == SummaryEnum.Symbol).FirstOrDefault();
            if (sumReportDataFirst == null)
            {
                SumReportData newRD = new SumReportData(fr, SummaryEnum.Symbol);
                pm = reportDatas.Where(p => p.Security == sm.Security && p.SummaryType == SummaryEnum.Security).FirstOrDefault();
                int idx = reportDatas.IndexOf(pm);
                pm.Children.Add(newRD);

                newRD.Parent = pm;
                newRD.bIsVisible = pm.bIsVisible;
                reportDatas.Insert(idx + 1, newRD);
            }
            else
            {
                sumReportDataFirst.SumTheNewReport(sm);
            }

            sumReportDataFirst = reportDatas.Where(p => p.Security == sm.Security && p.Symbol == sm.Symbol && p.Side == sm.Side
            && p.MatchPrice == sm.MatchPrice && p.SummaryType == SummaryEnum.PriceBsType).FirstOrDefault();
            if (sumReportDataFirst == null)
            {
                SumReportData newRD = new SumReportData(fr, SummaryEnum.PriceBsType);
                pm = reportDatas.Where(p => p.Security == sm.Security && p.Symbol == sm.Symbol && p.SummaryType == SummaryEnum.Symbol).FirstOrDefault();
                int idx = reportDatas.IndexOf(pm);
                pm.Children.Add(newRD);
                newRD.Parent = pm;
                newRD.bIsVisible = pm.bIsVisible;
                reportDatas.Insert(idx + 1, newRD);
            }
            else
            {
                sumReportDataFirst.SumTheNewReport(sm);
            }

            pm = reportDatas.Where(p => p.Security == sm.Security && p.Symbol == sm.Symbol && p.Side == sm.Side && p.MatchPrice == sm.MatchPrice && p.SummaryType == SummaryEnum.PriceBsType).FirstOrDefault();
            if (pm != null)
            {
                int idx = reportDatas.IndexOf(pm);
                pm.Children.Add(sm);
                sm.Parent = pm;
                sm.bIsVisible = pm.bIsVisible;

                reportDatas.Insert(idx + 1, sm);
            }
        }

        /// <summary>
        /// Nothing is persisted for this widget, and the setting and channel methods below are
        /// no-ops.
        /// </summary>
        public string GetSettingString()
        {
            return string.Empty;
        }

        public void SetSettingString(string setting)
        {

        }

        public Guid GetChannelId()
        {
            return Guid.Empty;
        }

        public void SetChannelId(Guid guid)
        {

        }

        #region 前端按鈕事件

        private ICommand _ExpandedAll;

        public ICommand ExpandedAll
        {
            get
            {
                if(_ExpandedAll == null)
                {
                    _ExpandedAll = new RelayCommand<object>(ExpandAll);
                }
                return _ExpandedAll;
            }
        }

        /// <summary>
        /// Toggles every row at the given level: if any row there is expanded, all are collapsed,
        /// otherwise all are expanded. For example, level 2 with one expanded Symbol row collapses
        /// all Symbol rows. A parameter that does not parse to a positive integer does nothing.
        /// </summary>
        private void ExpandAll(object obj)
        {
            int.TryParse(obj.ToString(), out int level);

            if(level > 0)
            {
                bool bIsExpand = true;

                if(level == 1)
                    bIsExpand = !IsExpandedAll1;
                else if(level == 2)
                    bIsExpand = !IsExpandedAll2;
                else if(level == 3)
                    bIsExpand = !IsExpandedAll3;

                foreach(SumReportData sum in reportDatas.Where(p => p.iLevel == level))
                {
                    sum.bIsExpanded = bIsExpand;
                }

                // Reapplying the filter refreshes the view and raises the IsExpandedAll
                // notifications, so their bindings reflect the new state.
                FilterSummary(null);
            }
        }

        private ICommand _filterCommand;
        public ICommand FilterCommand
        {
            get {
                if(_filterCommand == null)
                {
                    _filterCommand = new RelayCommand<object>(FilterSummary);
                }
                return _filterCommand; 
            }
        }

        /// <summary>
        /// This and the two properties below return true when at least one row of their level (3,
        /// 2, 1) is expanded, not only when all are; ExpandAll uses them to choose between
        /// expanding and collapsing.
        /// </summary>
        public bool IsExpandedAll3
        {
            get
            {
                foreach(SumReportData sum in reportDatas.Where(p => p.iLevel == 3))
                {
                    if (sum.bIsExpanded)
                        return true;
                }
                return false;
            }
        }

        public bool IsExpandedAll2
        {
            get
            {
                foreach (SumReportData sum in reportDatas.Where(p => p.iLevel == 2))
                {
                    if (sum.bIsExpanded)
                        return true;
                }
                return false;
            }
        }

        public bool IsExpandedAll1
        {
            get
            {
                foreach (SumReportData sum in reportDatas.Where(p => p.iLevel == 1))
                {
                    if (sum.bIsExpanded)
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Installs a filter on the default view of the current reportDatas that shows a row only
        /// if its BrokerID and Account match an entry in the account list and its bIsVisible is
        /// set. The filter reads _accList each time it runs, and the parameter is ignored.
        /// </summary>
        private void FilterSummary(object obj)
        {
            ICollectionView iCV = CollectionViewSource.GetDefaultView(reportDatas);

            iCV.Filter = (object o) =>
            {
                bool result = false;

                SumReportData sData = o as SumReportData;
                if (_accList.FirstOrDefault(acc => acc.BrokerId == sData.BrokerID && acc.AccountId == sData.Account) != null)
                {
                    if (sData.bIsVisible)
                    {
                        return true;
                    }
                }

                return result;
            };

            RaisePropertyChanged("IsExpandedAll1");
            RaisePropertyChanged("IsExpandedAll2");
            RaisePropertyChanged("IsExpandedAll3");
        }

        #endregion

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        private System.Threading.Timer visibleChangeTimer;
        /// <summary>
        /// Debounces rebuilds: each call restarts a one-shot, one-second timer, so three changes
        /// 300 ms apart trigger a single rebuild about one second after the last.
        /// </summary>
        public void OnVisibleIdChanged()
        {
            if (visibleChangeTimer == null)
            {
                visibleChangeTimer = new System.Threading.Timer(DoBuildSummary, null, 1000,0);
            }
            else
            {
                visibleChangeTimer.Change(1000, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Dropping the timer lets the next VisibleIds change create
        /// a fresh one. The cache is copied on the UI thread, where it is modified, and
        /// BuildSummary then runs on this thread.
        /// </summary>
        private void DoBuildSummary(object state)
        {
            visibleChangeTimer.Dispose();
            visibleChangeTimer = null;
            List<FilledReport> reports = null;
            view.Dispatcher.Invoke(new Action(() => reports = _cacheFilledReports.Values.ToList()));
            BuildSummary(reports);

        }
    }
}
