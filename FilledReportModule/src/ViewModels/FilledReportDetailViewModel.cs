/*
 * Keeps the filled-report grid of a WPF view in step with an order service. Reports come either
 * from a full query (OnQueryCompleted) or one at a time (OnFilledReport). Both paths wrap them in
 * ReportData and pass them to EnqueueReport, which puts them on a concurrent queue. DequeueReport
 * drains that queue in batches and posts each batch to the UI thread, where each ReportID is
 * stored once in dict_reportid_report and list_all_report, and the report is shown in reportDatas
 * only if ReportFilter passes it. Column dialogs raised by FilterColumn change the filter sets,
 * and the setters queue DoFilterUpdate to rebuild reportDatas from list_all_report; a separate
 * collection-view filter hides rows whose OrderID is not in VisibleIds. The public view field must
 * be set before SetService, since every service callback reaches the grid through it.
 */
using CommonServiceLocator;
using FilledReportModule.Views;
using I4Framework;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Notifications;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// Serves one view. SetService wires it to the order and quote services, and Dispose removes
    /// those handlers and empties every store, so the two calls belong together.
    /// </summary>
    public class FilledReportDetailViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Rows bound to the grid: the part of list_all_report that passed ReportFilter, newest
        /// first. OnReportReset and Reflash replace this instance instead of clearing it, so the
        /// grid has to be bound again afterwards, which OnQueryCompleted, OnFilledReport and
        /// DequeueReport do when ItemsSource is null.
        /// </summary>
        ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        Dictionary<string, ReportData> dict_report = new Dictionary<string, ReportData>();
        /// <summary>
        /// Master list of every kept report in arrival order, whatever the filters. The list
        /// instance is also the lock object shared by DoFilterUpdate, OnAccountUpdate and the adds
        /// in DequeueReport.
        /// </summary>
        List<ReportData> list_all_report = new List<ReportData>();
        /// <summary>
        /// Started with DoUpdateFilter in SetService. FilterSummary calls Resume on it, and
        /// DoUpdateFilter calls Pause as its first step.
        /// </summary>
        Worker _FilterUpdate = new Worker();

        IOrderService _orderService;
        /// <summary>
        /// Static, so it is shared by every instance and reassigned by each constructor; the static
        /// WriteLog also uses it for message types 2 and 3.
        /// </summary>
        private static ICommonLogs _logManager = null;

        private RelayCommand<object> _filterColumnCommand;

        /// <summary>
        /// Order IDs allowed by the view-level filter; null means every row is shown.
        /// </summary>
        private ObservableCollection<string> _visibleIds;
        /// <summary>
        /// Maps a ReportID to the first ReportData kept for it. It is a concurrent dictionary
        /// because it is changed inside UI callbacks posted by DequeueReport and also read or
        /// changed directly by OnAccountUpdate and FilterColumn.
        /// </summary>
        ConcurrentDictionary<string, ReportData> dict_reportid_report = new ConcurrentDictionary<string, ReportData>();


        /// <summary>
        /// Only fetches the logger and creates the two dialog requests; no service is touched until
        /// SetService is called.
        /// </summary>
        public FilledReportDetailViewModel()
        {
            _logManager = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            // FilterDialogConfirm serves the list-based column filters, and FilterDialogConfirm2
            // serves the time-range filter, which FilterColumn raises with FilterType 1.
            this.FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
            this.FilterDialogConfirm2 = new InteractionRequest<FilterDialogConfirmNotification>();
        }

        /// <summary>
        /// Unsubscribes from both services, stops the filter worker and empties every store. Any
        /// exception is logged with the class name instead of being thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_orderService != null)
                {
                    // Removing a newly built delegate works because delegate equality compares
                    // target and method, so it matches the handler added in SetService.
                    _orderService.OnFilledReport -= new Action<FilledReport, string, bool>(OnFilledReport);
                    _orderService.OnReportReset -= new Action(OnReportReset);
                    _orderService.OnAccountUpdate -= OnAccountUpdate;
                    // Clearing the reference makes a second Dispose skip this block.
                    _orderService = null;
                }
                // The quote service is reached through the static
                // FilledReportModuleClass.QuoteService, so this check mirrors the one in
                // SetService.
                if(FilledReportModuleClass.QuoteService != null)
                {
                    FilledReportModuleClass.QuoteService.OnSetTopic -= OnSetTopic;
                }
                _FilterUpdate.Stop();
                _logManager.Debug(this, "1................. reportDatas clear");
                // The stores are emptied only after the handlers are removed, so the service can
                // no longer add reports through them.
                reportDatas.Clear();
                list_all_report.Clear();
                dict_report.Clear();
                dict_reportid_report.Clear();
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] {1}", "FilledReportDetailViewModel", ex.Message));
            }
        }

        /// <summary>
        /// Connects to the order service and asks for the full fill list, whose answer arrives in
        /// OnQueryCompleted. view must already be assigned, because every handler subscribed here
        /// reaches the grid through it.
        /// </summary>
        public void SetService()
        {

            IOrderServiceFactory orderServiceFactory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            this._orderService = orderServiceFactory.FetchOrderService();

            // The handlers are attached before the query is sent, so a fill pushed right after the
            // query still reaches OnFilledReport.
            this._orderService.OnFilledReport += new Action<FilledReport, string, bool>(OnFilledReport);
            this._orderService.OnReportReset += new Action(OnReportReset);
            _orderService.OnAccountUpdate += OnAccountUpdate;

            // Passes empty strings and SymbolType.Undefined for the query arguments and a fresh
            // GUID string for each call; the callback hands the returned list to OnQueryCompleted.
            this._orderService.QueryFilledReport(string.Empty, SymbolType.Undefined, string.Empty, string.Empty, Guid.NewGuid().ToString(), list => this.OnQueryCompleted(list));
            // Starts the filter worker with DoUpdateFilter; FilterSummary resumes it later,
            // whenever VisibleIds is assigned while the grid is bound.
            _FilterUpdate.Start(new Action(DoUpdateFilter));

            if(FilledReportModuleClass.QuoteService != null)
            {
                // Subscribes to the two topics that OnSetTopic reacts to by refreshing MatchAmount
                // on every shown row.
                FilledReportModuleClass.QuoteService.TopicSub("App_ShortDollarGreeks");
                FilledReportModuleClass.QuoteService.TopicSub("App_MarginIsInteger");

                FilledReportModuleClass.QuoteService.OnSetTopic += OnSetTopic;
            }
        }
        /// <summary>
        /// Drops every shown row and every filter, then queries the service again. It does nothing
        /// while the grid has no ItemsSource, which is the state between a reset and the next bind.
        /// </summary>
        public void Reflash()
        {
            if (this.view.dataGrid.ItemsSource != null)
            {
                _logManager.Debug(this, "1................. ItemsSource = null");
                // The grid is unbound first so reportDatas can be replaced without the grid
                // holding the old collection; OnQueryCompleted binds the new one once the query
                // returns a non-empty list.
                this.view.dataGrid.ItemsSource = null;
                this.reportDatas = new ObservableCollection<ReportData>();
                this.list_all_report.Clear();
                this.dict_report.Clear();
                this.dict_reportid_report.Clear();

                // The filter collections are cleared in place rather than through their setters,
                // so no FilterUpdate is queued here. The time filter is switched off, and both
                // ends are set to now.
                this.FilterExchange.Clear();
                this.FilterAccount.Clear();
                this.FilterContact.Clear();
                this.FilterProduct.Clear();
                this.FilterCallPut.Clear();
                this.FilterMonth.Clear();
                this.EnableFilterTime = false;
                this.FilterStartTime = DateTime.Now;
                this.FilterEndTime = DateTime.Now;

                // Only headers whose text is in m_listFilterTitle (the product name, account and
                // exchange resources) get the plain filter style back here.
                foreach (DataGridColumn col in this.view.dataGrid.Columns)
                {
                    if (col.Header != null && m_listFilterTitle.Contains(col.Header.ToString()))
                    {
                        col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                    }
                }

                // The same query as in SetService; its result goes through OnQueryCompleted, which
                // resets again and binds the grid to the new reportDatas.
                this._orderService.QueryFilledReport(string.Empty, SymbolType.Undefined, string.Empty, string.Empty, Guid.NewGuid().ToString(), list => this.OnQueryCompleted(list));
            }
        }
        /// <summary>
        /// Set by OnAccountUpdate when the number of trading accounts changes. Together with
        /// bIsLast, it makes DequeueReport rebind the grid after draining the queue, and then both
        /// flags are cleared.
        /// </summary>
        private bool bAccountListChanged = false;
        /// <summary>
        /// Set when OnFilledReport receives an isLast report while the grid is unbound.
        /// </summary>
        private bool bIsLast = false;
        /// <summary>
        /// Unbinds the grid, empties the stores and gives reportDatas a new instance. It is called
        /// by the service and at the start of OnQueryCompleted, and it is skipped when the grid is
        /// already unbound.
        /// </summary>
        private void OnReportReset()
        {
            if (this.view.dataGrid.ItemsSource != null)
            {
                // BeginInvoke followed by Wait blocks the calling thread until the dispatcher has
                // run the unbind, so the stores below are cleared only after the grid has let go
                // of reportDatas.
                this.view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                {
                    _logManager.Debug(this, "2................. ItemsSource = null");
                    this.view.dataGrid.ItemsSource = null;
                })).Wait();
                this.list_all_report.Clear();
                this.dict_report.Clear();
                this.dict_reportid_report.Clear();
                this.reportDatas = new ObservableCollection<ReportData>();
            }
        }
        /// <summary>
        /// Account count seen at the last OnAccountUpdate. It starts at 0, so the first update that
        /// returns any account sets bAccountListChanged.
        /// </summary>
        int acc_count = 0;
        List<TradingAccount> _accList;
        /// <summary>
        /// Fetches the trading accounts and drops every report whose BrokerID and Account pair
        /// matches no account. Reports leave dict_reportid_report and list_all_report on the
        /// calling thread, then the shown rows on the UI thread. Exceptions are swallowed.
        /// </summary>
        void OnAccountUpdate()
        {
            try
            {
                _accList = _orderService.GetTradingAccount(false);
                // Only a change in the count marks the list as changed; for example, swapping one
                // account for another keeps the count the same and leaves the flag alone.
                if (acc_count != _accList.Count)
                {
                    bAccountListChanged = true;
                }
                acc_count = _accList.Count;
                // Keys are copied with ToList, so entries can be removed while looping.
                foreach (string key in dict_reportid_report.Keys.ToList())
                {
                    if (dict_reportid_report.TryGetValue(key, out ReportData data))
                    {
                        // A report is kept only if some account has both the same BrokerId and the
                        // same AccountId. With the single account B1/100, a report for B1/200 is
                        // removed.
                        if (_accList.Where(acc => (acc.BrokerId == data.BrokerID && acc.AccountId == data.Account)).FirstOrDefault() == null)
                        {
                            dict_reportid_report.TryRemove(key, out ReportData data1);
                            // Takes the list_all_report lock, so this removal cannot interleave
                            // with DoFilterUpdate's rebuild or with DequeueReport's add.
                            lock (this.list_all_report)
                            {
                                this.list_all_report.Remove(data);
                            }
                            continue;
                        }
                    }
                }
                // Shown rows are pruned separately on the UI thread at ApplicationIdle priority,
                // against the same _accList read above.
                this.view.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        // Loops over a copy, so Remove can change reportDatas during the loop.
                        foreach (ReportData p in reportDatas.Cast<ReportData>().ToList())
                        {
                            var account = _accList.Where(acc => (acc.BrokerId == p.BrokerID && acc.AccountId == p.Account)).FirstOrDefault();
                            if (account == null)
                            {
                                reportDatas.Remove(p);
                            }
                        }
                    }catch(Exception ex)
                    {

                    }
                }
                ));
            }catch(Exception ex)
            {
            }
        }
        /// <summary>
        /// Replaces the grid contents with the full list returned by a query, then passes the list
        /// on to the summary view model.
        /// </summary>
        void OnQueryCompleted(List<FilledReport> fillreports)
        {
            try
            {
                // Resets first, so the new list starts from empty stores and an unbound grid.
                OnReportReset();
                // Each report goes through EnqueueReport and reaches reportDatas later, in
                // batches, on the UI thread, so the count logged below can still be 0.
                foreach (FilledReport fr in fillreports)
                {
                    ReportData rd = null;
                    if (dict_report.ContainsKey(fr.ReportID))
                    {
                        rd = dict_report[fr.ReportID];
                    }
                    if (rd == null)
                    {
                        rd = new ReportData(fr);
                        EnqueueReport(rd);
                        _logManager.Debug(this, "[OnQueryCompleted] [Add] ReportID=" + fr.ReportID + " add");

                    }
                    else
                    {
                        rd.UpdateData(fr);
                    }
                }
                _logManager.Debug(this, "................. reportDatas.Count=" + reportDatas.Count.ToString());
                // Binds only when the grid is unbound and the list is not empty. An empty result
                // leaves the grid unbound until OnFilledReport binds it on an isLast report.
                if (this.view.dataGrid.ItemsSource == null && fillreports.Count > 0)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                    {
                        _logManager.Debug(this, "1................. ItemsSource = reportDatas reportDatas.Count=" + reportDatas.Count.ToString());
                        // this.reportDatas is read when the callback runs, so it picks up the
                        // instance created by OnReportReset.
                        this.view.dataGrid.ItemsSource = this.reportDatas;

                        // Inside this callback, view is the local collection view, while this.view
                        // is still the window's view.
                        ICollectionView view = CollectionViewSource.GetDefaultView(reportDatas) as ICollectionView;
                        if (view != null)
                        {
                            // Uses the same VisibleIds rule as DoUpdateFilter: a null VisibleIds
                            // shows every row, and otherwise a row stays only if its OrderID is in
                            // VisibleIds.
                            view.Filter = (object o) =>
                            {
                                bool result = true;
                                var summary = o as ReportData;
                                if (VisibleIds == null)
                                {
                                    result = true;
                                }
                                else if (!VisibleIds.Contains(summary.OrderID))
                                {
                                    result = false;
                                }
                                return result;
                            };
                        }
                    }));
                }
                // The same list is forwarded to the summary view model of the parent view, when
                // there is one, after the reports have been queued here.
                if (view != null && view.parent != null && view.parent._summaryViewModel != null)
                {
                    view.parent._summaryViewModel.OnQueryCompleted(fillreports);
                }
            }
            catch (Exception e)
            {
                _logManager.Error(string.Format("[{0}] {1}", "FilledReportDetailViewModel", e.Message));
            }
        }
        /// <summary>
        /// Handles one pushed fill. An isLast report that arrives while the grid is unbound binds
        /// reportDatas and sets bIsLast for DequeueReport.
        /// </summary>
        void OnFilledReport(FilledReport fr, string arg2, bool isLast)
        {
            if (isLast && view.dataGrid.ItemsSource == null)
            {
                // view.sync.Post queues the bind instead of waiting for it, so this method returns
                // before the bind runs.
                view.sync.Post(_ => { _logManager.Debug(this, "01................. ItemsSource = viewModel.reportDatas"); this.view.dataGrid.ItemsSource = this.reportDatas; }, null);
                bIsLast = true;
            }
            // WriteLog's default type is 1, which writes nothing.
            WriteLog(string.Format("[{0}-OnFilledReport] {1}, {2}", "FilledReportDetailViewModel", fr.ReportID, isLast.ToString()));
            // Every push makes a new ReportData. If its ReportID is already kept, DequeueReport
            // tests and shows the kept object instead.
            ReportData rd = new ReportData(fr);
            EnqueueReport(rd);
        }

        public ObservableCollection<string> VisibleIds
        {
            get { return _visibleIds; }
            // SetProperty runs first, so OnVisibleIdChanged sees the new value. Changes made
            // inside the existing collection do not reach this setter.
            set { SetProperty<ObservableCollection<string>>(ref _visibleIds, value); OnVisibleIdChanged(); }
        }

        /// <summary>
        /// Goes through FilterSummary, which ignores the change while the grid is unbound.
        /// </summary>
        public void OnVisibleIdChanged()
        {
            FilterSummary(null);
        }

        /// <summary>
        /// Prism interaction requests: Raise passes the notification to whatever the view has
        /// attached and calls back with it when the dialog closes. FilterColumn reads Confirmed,
        /// SelectedItems and the time fields from that returned object.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm2 { get; private set; }

        /// <summary>
        /// Allowed ProductName values for the Contract column; an empty list means no filtering.
        /// Each list or set filter setter stores the value and then queues FilterUpdate.
        /// </summary>
        public List<String> FilterContact
        {
            get
            {
                return _filterContact;
            }
            set
            {
                SetProperty<List<String>>(ref _filterContact, value);
                FilterUpdate();
            }
        }
        public List<String> FilterAccount
        {
            get
            {
                return _filterAccount;
            }
            set
            {
                SetProperty(ref _filterAccount, value);
                FilterUpdate();
            }
        }
        public List<String> FilterExchange
        {
            get
            {
                return _filterExchange;
            }
            set
            {
                SetProperty<List<String>>(ref _filterExchange, value);
                FilterUpdate();
            }
        }
        /// <summary>
        /// Sets rather than lists, used for the Product, CallPut and Month columns; ReportFilter
        /// treats an empty set as no filter.
        /// </summary>
        public HashSet<String> FilterProduct
        {
            get
            {
                return _filterProduct;
            }
            set
            {
                SetProperty<HashSet<String>>(ref _filterProduct, value);
                FilterUpdate();
            }
        }
        public HashSet<String> FilterCallPut
        {
            get
            {
                return _filterCallPut;
            }
            set
            {
                SetProperty<HashSet<String>>(ref _filterCallPut, value);
                FilterUpdate();
            }
        }
        public HashSet<String> FilterMonth
        {
            get
            {
                return _filterMonth;
            }
            set
            {
                SetProperty<HashSet<String>>(ref _filterMonth, value);
                FilterUpdate();
            }
        }
        /// <summary>
        /// The time-range properties only store their values. FilterColumn calls FilterUpdate
        /// itself after setting all three, so a rebuild does not start from a half-set range.
        /// </summary>
        public Boolean EnableFilterTime
        {
            get
            {
                return _enableFilterTime;
            }
            set
            {
                SetProperty(ref _enableFilterTime, value);
            }
        }
        public DateTime FilterStartTime
        {
            get
            {
                return _filterStartTime;
            }
            set
            {
                SetProperty(ref _filterStartTime, value);
            }
        }
        public DateTime FilterEndTime
        {
            get
            {
                return _filterEndTime;
            }
            set
            {
                SetProperty(ref _filterEndTime, value);
            }
        }
        /// <summary>
        /// Created on the first read and reused afterwards.
        /// </summary>
        public RelayCommand<object> FilterColumnCommand
        {
            get
            {
                if (_filterColumnCommand == null)
                {
                    _filterColumnCommand = new RelayCommand<object>(FilterColumn);
                }
                return _filterColumnCommand;
            }
        }

        /// <summary>
        /// Opens the filter dialog for one column. The parameter must be a two-element array
        /// holding the header's ToggleButton and a column name string; anything else is ignored.
        /// </summary>
        private void FilterColumn(object obj)
        {
            Array valueArray = (obj as Array);
            if (valueArray != null && valueArray.Length == 2)
            {
                var arg0 = valueArray.GetValue(0);
                var arg1 = valueArray.GetValue(1);

                ToggleButton tb = arg0 as ToggleButton;
                if (tb != null)
                {
                    string columnName = arg1 as string;
                    if (columnName != null)
                    {
                        // Contract, Account and Exchange take their options from
                        // dict_reportid_report. Product, CallPut and Month take theirs from
                        // list_all_report. Time has no options and uses the second dialog.
                        if (columnName == "Contract")
                        {
                            // Options are the distinct ProductName values of all kept reports, not
                            // only the shown ones, so a value hidden by another filter can still
                            // be chosen.
                            List<SimpleListItem> productOptions = dict_reportid_report.Values.ToList().Select(p => p.ProductName).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            // Options already in the current filter start out selected.
                            if (this.FilterContact.Count > 0)
                            {
                                foreach (SimpleListItem item in productOptions)
                                {
                                    if (this.FilterContact.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            string title = Application.Current.TryFindResource("FilledReportModule.ProductName") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(productOptions),
                            }, returned =>
                            {
                                // On confirm, the setter replaces the filter and queues a rebuild;
                                // the toggle and the header style then show whether anything is
                                // selected. The header is found by comparing its text with the
                                // localized resource, and only the first match is restyled.
                                if (returned.Confirmed)
                                {
                                    this.FilterContact = returned.SelectedItems.Select(p => p.Text).ToList();
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.ProductName", "ProductName").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // On cancel, the filter is left alone, and the toggle and
                                    // header are set back to match it, undoing any change made to
                                    // the toggle while the dialog was open.
                                    tb.IsChecked = this.FilterContact.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.ProductName", "ProductName").ToString())
                                        {
                                            if (this.FilterContact.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "Account")
                        {
                            // Options come from ShowAccount, while ReportFilter compares the
                            // chosen texts with BrokerID, a dash and Account.
                            List<SimpleListItem> options = dict_reportid_report.Values.ToList().Select(p => p.ShowAccount).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            if (this.FilterAccount.Count > 0)
                            {
                                foreach (SimpleListItem item in options)
                                {
                                    if (this.FilterAccount.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            string title = Application.Current.TryFindResource("ReportModule.Account") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(options),
                            }, returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    this.FilterAccount = returned.SelectedItems.Select(p => p.Text).ToList();
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Account", "Account").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb.IsChecked = this.FilterAccount.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Account", "Account").ToString())
                                        {
                                            if (this.FilterAccount.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "Exchange")
                        {
                            // Exchange works like Contract: distinct Exchange values of all kept
                            // reports, with the header found through the
                            // FilledReportModule.Exchange resource.
                            List<SimpleListItem> exchangeOptions = dict_reportid_report.Values.ToList().Select(p => p.Exchange).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            if (this.FilterExchange.Count > 0)
                            {
                                foreach (SimpleListItem item in exchangeOptions)
                                {
                                    if (this.FilterExchange.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            string title = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(exchangeOptions),
                            }, returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    this.FilterExchange = returned.SelectedItems.Select(p => p.Text).ToList();
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Exchange", "Exchange").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }

                                    
                                }
                                else
                                {
                                    tb.IsChecked = this.FilterExchange.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Exchange", "Exchange").ToString())
                                        {
                                            if (this.FilterExchange.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "Product")
                        {
                            // Product options use the Product value of every kept report, and the
                            // header restyled afterwards is the one matching the
                            // FilledReportModule.Security resource.
                            List<SimpleListItem> options = this.list_all_report.Select(p => p.Product).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            if (this.FilterProduct.Count > 0)
                            {
                                foreach (SimpleListItem item in options)
                                {
                                    if (this.FilterProduct.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            string title = Application.Current.TryFindResource("FilledReportModule.Security") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(options),
                            }, returned =>
                            {
                                // A HashSet is built from the selection, so repeated texts
                                // collapse into one entry.
                                if (returned.Confirmed)
                                {
                                    HashSet<string> newClient = new HashSet<string>();
                                    foreach (string str in returned.SelectedItems.Select(p => p.Text))
                                    {
                                        newClient.Add(str);
                                    }
                                    this.FilterProduct = newClient;
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Security", "Product").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb.IsChecked = this.FilterProduct.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Security", "Product").ToString())
                                        {
                                            if (this.FilterProduct.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "CallPut")
                        {
                            List<SimpleListItem> options = this.list_all_report.Select(p => p.CallPut).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            if (this.FilterCallPut.Count > 0)
                            {
                                foreach (SimpleListItem item in options)
                                {
                                    if (this.FilterCallPut.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            // The title comes from Func.GetResource with "C/P" as its second
                            // argument, and the same call is used to find the header later.
                            string title = Func.GetResource("FilledReportModule.CallPut", "C/P").ToString();
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(options),
                            }, returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> newCallPut = new HashSet<string>();
                                    foreach (string str in returned.SelectedItems.Select(p => p.Text))
                                    {
                                        newCallPut.Add(str);
                                    }
                                    this.FilterCallPut = newCallPut;
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.CallPut", "C/P").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb.IsChecked = this.FilterCallPut.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.CallPut", "C/P").ToString())
                                        {
                                            if (this.FilterCallPut.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "Month")
                        {
                            // Month works like Product and CallPut: distinct Month values of
                            // list_all_report, stored as a set.
                            List<SimpleListItem> options = this.list_all_report.Select(p => p.Month).Distinct().Select(p => new SimpleListItem(p)).ToList();
                            if (this.FilterMonth.Count > 0)
                            {
                                foreach (SimpleListItem item in options)
                                {
                                    if (this.FilterMonth.Contains(item.Text))
                                    {
                                        item.IsSelected = true;
                                    }
                                }
                            }
                            string title = Func.GetResource("FilledReportModule.Month", "月份").ToString();
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(options),
                            }, returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> newMonth = new HashSet<string>();
                                    foreach (string str in returned.SelectedItems.Select(p => p.Text))
                                    {
                                        newMonth.Add(str);
                                    }
                                    this.FilterMonth = newMonth;
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Month", "月份").ToString())
                                        {
                                            if (returned.SelectedItems.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb.IsChecked = this.FilterMonth.Count() > 0;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Month", "月份").ToString())
                                        {
                                            if (this.FilterMonth.Count() > 0)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                        else if (columnName == "Time")
                        {
                            // No list options: the second dialog edits EnableFilterTime and the
                            // start and end times, starting from the current values.
                            List<SimpleListItem> options = new List<SimpleListItem>();
                            string title = Func.GetResource("FilledReportModule.Time", "时间").ToString();
                            FilterDialogConfirm2.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = (title != null) ? title : string.Empty,
                                AllItems = new ObservableCollection<SimpleListItem>(options),
                                FilterType = 1,
                                StartTime = FilterStartTime,
                                EndTime = FilterEndTime,
                                EnableFilterTime = EnableFilterTime,
                            }, returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    this.EnableFilterTime = returned.EnableFilterTime;
                                    this.FilterStartTime = returned.StartTime;
                                    this.FilterEndTime = returned.EndTime;
                                    // Sub-second ticks are cut off. For 10:15:30.750, Ticks %
                                    // TicksPerSecond is 7,500,000, so AddTicks(-7,500,000) gives
                                    // 10:15:30.000.
                                    this.FilterStartTime = this.FilterStartTime.AddTicks(-(this.FilterStartTime.Ticks % TimeSpan.TicksPerSecond));
                                    this.FilterEndTime = this.FilterEndTime.AddTicks(-(this.FilterEndTime.Ticks % TimeSpan.TicksPerSecond));

                                    // Needed here because the time properties do not call
                                    // FilterUpdate themselves. The header counts as filtered
                                    // whenever EnableFilterTime is on, whatever the range.
                                    this.FilterUpdate();
                                    tb.IsChecked = this.EnableFilterTime;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Time", "时间").ToString())
                                        {
                                            if (this.EnableFilterTime)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    tb.IsChecked = this.EnableFilterTime;

                                    foreach (DataGridColumn col in this.view.dataGrid.Columns)
                                    {
                                        if (col.Header != null && col.Header.ToString() == Func.GetResource("FilledReportModule.Time", "时间").ToString())
                                        {
                                            if (this.EnableFilterTime)
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                                            }
                                            else
                                            {
                                                col.HeaderStyle = this.view.FindResource("FilterColumnHeaderStyle") as Style;
                                            }
                                            break;
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
            }
        }

        private ICommand _filterCommand;
        /// <summary>
        /// Created on first read and bound to FilterUpdate, so running it queues one rebuild with
        /// the current filters.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                if (_filterCommand == null)
                {
                    _filterCommand = new RelayCommand(FilterUpdate);
                }
                return _filterCommand;
            }
        }

        /// <summary>
        /// Queues DoFilterUpdate on the thread pool and returns at once. Several quick changes
        /// queue several rebuilds, which the lock in DoFilterUpdate runs one after another.
        /// </summary>
        public void FilterUpdate()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(DoFilterUpdate);
        }
        void DoFilterUpdate(object obj)
        {
            // The lock on list_all_report stops two rebuilds from running at once, and posted
            // adds in DequeueReport take the same lock.
            lock (this.list_all_report)
            {
                // Filtering happens off the UI thread into a private list; only the resulting
                // changes to reportDatas are posted.
                List<ReportData> filterdata = new List<ReportData>();
                foreach (ReportData rd in this.list_all_report)
                {
                    if (ReportFilter(rd))
                    {
                        filterdata.Add(rd);
                    }
                }
                try
                {
                    _logManager.Debug(this, "2................. reportDatas clear");

                    // Clear is posted before the adds, so once the posts have run, reportDatas
                    // holds exactly filterdata.
                    view.sync.Post(_ =>
                    {
                        reportDatas.Clear();
                    }, null);
                    // Walks backwards with Add, so the newest report ends up first, matching
                    // Insert(0) in DequeueReport. For filterdata A, B, C in arrival order, the
                    // posts add C, B, A.
                    for (int i = filterdata.Count - 1; i >= 0; i--)
                    {
                        var rd = filterdata[i];
                        // rd is declared inside the loop, so each posted callback captures its own
                        // report.
                        view.sync.Post(_ =>
                        {
                            reportDatas.Add(rd);
                        }, null);
                        _logManager.Debug(this, "[FilterUpdate] [Add] ReportID=" + rd.ReportID + " add");
                    }
                }
                catch (Exception ex)
                {
                    FilledReportDetailViewModel.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, 3);
                }
            }
        }

        /// <summary>
        /// Tests one report against every column filter. An empty filter lets everything through,
        /// and every filter that has entries must match. Returns false for anything that is not a
        /// ReportData.
        /// </summary>
        private bool ReportFilter(object o)
        {
            bool pass = true;
            ReportData summary = o as ReportData;
            if (summary != null)
            {
                if (pass && FilterContact.Count > 0 && !FilterContact.Contains(summary.ProductName))
                {
                    pass = false;
                }
                // Account filter entries are compared with BrokerID, a dash and Account; for
                // BrokerID B1 and Account 100, the key is B1-100.
                if (pass && FilterAccount.Count > 0 && !FilterAccount.Contains(summary.BrokerID + "-" + summary.Account))
                {
                    pass = false;
                }
                if (pass && FilterExchange.Count > 0 && !FilterExchange.Contains(summary.Exchange))
                {
                    pass = false;
                }
                if (pass && FilterProduct.Count > 0 && !FilterProduct.Contains(summary.Product))
                {
                    pass = false;
                }
                if (pass && FilterCallPut.Count > 0 && !FilterCallPut.Contains(summary.CallPut))
                {
                    pass = false;
                }
                if (pass && FilterMonth.Count > 0 && !FilterMonth.Contains(summary.Month))
                {
                    pass = false;
                }

                DateTime tmpDateTime;
                // Time must parse as HH:mm:ss in the invariant culture, and a report whose Time
                // does not parse passes this test. With no date in the pattern, the parsed value
                // falls on the current date, so it is compared with FilterStartTime and
                // FilterEndTime as full date-and-time values, with both ends inclusive.
                if (pass && EnableFilterTime && DateTime.TryParseExact(summary.Time, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                {
                    if (tmpDateTime < FilterStartTime || tmpDateTime > FilterEndTime)
                    {
                        pass = false;
                    }
                }

                return pass;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Re-applies the VisibleIds filter by resuming the worker started with DoUpdateFilter, but
        /// only while the grid is bound.
        /// </summary>
        private void FilterSummary(object obj)
        {
            if (this.view.dataGrid.ItemsSource == null) return;
            _FilterUpdate.Resume();
        }
        /// <summary>
        /// Pauses its own worker first, then installs a fresh VisibleIds filter on the UI thread on
        /// the default view of the current reportDatas. Assigning Filter makes the view refresh, so
        /// the grid hides rows whose OrderID is not in VisibleIds.
        /// </summary>
        void DoUpdateFilter()
        {
            this._FilterUpdate.Pause();
            this.view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
            {
                // The default view is looked up on each run because reportDatas may have been
                // replaced since the filter was last set.
                ICollectionView defaultView = CollectionViewSource.GetDefaultView(this.reportDatas);
                if (defaultView == null)
                {
                    return;
                }
                if (this.VisibleIds != null)
                {
                    FilledReportDetailViewModel.WriteLog(string.Format("[FilledReport]-FilterSummary:{0}", this.VisibleIds.Count.ToString()), 1);
                }

                defaultView.Filter = (object o) =>
                {
                    bool result = true;
                    var summary = o as ReportData;
                    // A null VisibleIds shows every row, while an empty one hides every row.
                    if (this.VisibleIds == null)
                    {
                        result = true;
                    }
                    else if (!this.VisibleIds.Contains(summary.OrderID))
                    {
                        result = false;
                    }
                    return result;
                };
            }));
        }

        /// <summary>
        /// Assigned from outside. Every grid access in this class goes through it, and its sync
        /// member is used to post work on reportDatas.
        /// </summary>
        public FilledReportDetailView view;

        /// <summary>
        /// All filter sets start empty, so nothing is filtered until a dialog is confirmed.
        /// </summary>
        HashSet<String> _filterCallPut = new HashSet<string>();
        HashSet<String> _filterMonth = new HashSet<string>();

        List<String> _filterContact = new List<string>();
        List<String> _filterAccount = new List<string>();
        List<String> _filterExchange = new List<string>();
        HashSet<String> _filterProduct = new HashSet<string>();

        /// <summary>
        /// Public backing fields; writing them directly skips change notification and the rebuild.
        /// </summary>
        public bool _enableFilterTime = false;
        public DateTime _filterStartTime = DateTime.Now;
        public DateTime _filterEndTime = DateTime.Now;

        /// <summary>
        /// Header texts that Reflash resets to the plain filter style, built once per instance from
        /// the localized resources.
        /// </summary>
        List<string> m_listFilterTitle = new List<string>()
        {
            Func.GetResource("FilledReportModule.ProductName", "ProductName").ToString(),
            Func.GetResource("FilledReportModule.Account", "Account").ToString(),
            Func.GetResource("FilledReportModule.Exchange", "Exchange").ToString(),
        };


        /// <summary>
        /// For the two topics subscribed in SetService, schedules a DoNotify of "MatchAmount" on
        /// every shown row at ContextIdle priority. Other topics are ignored, and exceptions are
        /// swallowed.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_ShortDollarGreeks" || strTopic == "App_MarginIsInteger")
                {
                    foreach (ReportData summary in this.reportDatas)
                    {
                        // One dispatcher call per row; summary is the foreach variable, which C#
                        // captures per iteration, so each call notifies its own row.
                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                        {
                            summary.DoNotify("MatchAmount");
                        }));
                    }
                }
            }catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Type 0 goes to Trace, 2 to the logger's Warn and 3 to its Error. Type 1, the default,
        /// and any other value write nothing.
        /// </summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            switch (nType)
            {
                case 0:
                    Trace.WriteLine(strMsg);
                    break;
                case 1:
                    break;
                case 2:
                    _logManager.Warn(strMsg);
                    break;
                case 3:
                    _logManager.Error(strMsg);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Hand-off point between service callbacks and the UI thread: EnqueueReport fills it and
        /// DequeueReport drains it.
        /// </summary>
        private ConcurrentQueue<ReportData> queue_report = new ConcurrentQueue<ReportData>();
        /// <summary>
        /// Created on the first EnqueueReport with a reference to this view model.
        /// </summary>
        Worker_Report worker = null;
        /// <summary>
        /// Queues a report, then starts the Worker_Report on first use or resumes it afterwards.
        /// The report is not stored or shown until DequeueReport processes it.
        /// </summary>
        public void EnqueueReport(ReportData rd)
        {
            queue_report.Enqueue(rd);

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
        /// Drains the queue in batches until it is empty, posting each batch to the UI thread,
        /// where reports are stored and then shown or hidden according to ReportFilter. Exceptions
        /// are swallowed.
        /// </summary>
        public void DequeueReport()
        {
            try
            {
                while (queue_report.Count > 0)
                {
                    // The batch size is fixed at the count seen now, so reports enqueued during
                    // dequeuing wait for the next pass instead of growing this batch. With 450
                    // queued, this pass takes all 450 and posts them in one callback.
                    int cnt = queue_report.Count;
                    List<ReportData> messageWork = new List<ReportData>();
                    for (int i = 0; i < cnt; i++)
                    {
                        if (queue_report.TryDequeue(out ReportData rd))
                        {
                            messageWork.Add(rd);
                        }
                    }
                    // The whole batch is handled in one UI callback, the only place reports enter
                    // dict_reportid_report and list_all_report and, when they pass, reportDatas.
                    this.view.sync.Post(_ =>
                    {
                        foreach (var rd in messageWork)
                        {
                            // The first report seen with a given ReportID is kept. A later report
                            // with the same ID does not replace it in the dictionary or the master
                            // list, and the kept object is the one tested against the filter below.
                            if (!dict_reportid_report.ContainsKey(rd.ReportID))
                            {
                                dict_reportid_report[rd.ReportID] = rd;
                                lock (list_all_report)
                                {
                                    list_all_report.Add(rd);
                                }
                            }
                            ReportData row = dict_reportid_report.TryGetValue(rd.ReportID, out ReportData kept) ? kept : rd;
                            if (ReportFilter(row))
                            {
                                // Contains and Remove use the object kept for this ReportID, so a
                                // fresh object with the same ReportID maps to the displayed row.
                                if (!reportDatas.Contains(row))
                                {
                                    // Inserting at index 0 puts the newest report on top.
                                    reportDatas.Insert(0, row);
                                }
                            }
                            else
                            {
                                if (reportDatas.Contains(row))
                                {
                                    // A report that no longer passes the filters leaves the shown
                                    // rows but stays in the master list.
                                    reportDatas.Remove(row);
                                }
                            }
                        }
                    }, null);

                    // Pauses between batches, so reports arriving close together are grouped, and
                    // the UI thread gets at most one batch callback every 200 ms from this loop.
                    Thread.Sleep(200);
                }
                // Runs once the queue is empty. After an account count change and a last report,
                // it rebinds the grid at ApplicationIdle and resets both flags on the UI thread.
                if (bAccountListChanged && bIsLast)
                {
                    this.view.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                    {
                        this.bAccountListChanged = false;
                        this.bIsLast = false;
                        this.view.dataGrid.ItemsSource = this.reportDatas;
                    }));
                }
            }catch(Exception ex)
            {
            }
        }

        public string GetSettingString()
        {
            return string.Empty;
        }
        public void SetSettingString(string setting)
        {
        }

        public void SetGroupGuid(Guid guid)
        {
        }
    }
}
