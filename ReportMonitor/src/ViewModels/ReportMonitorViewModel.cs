/*
 * Keeps the report-monitor screen's grids, filter combo boxes and alert banner in step with pushes
 * from the order and quote services. Event handlers turn each push into a ReportDataViewModel
 * through one of its Get...Item methods, queue it on UpdateDataQueue and start or resume
 * worker_Update; DataUpdate drains that queue and routes each item to MonitorDataUpdate,
 * MonitorDataAlert, MonitorDataDelete or MonitorDataDeleteAlert by its MonitorType. Per-account
 * detail rows live in the view's m_dicReportData under "AccountMask|Symbol", and one summary row
 * per symbol lives in m_dicTotalReportData, whose figures DoReportDataSum rebuilds from the detail
 * rows. History alerts either go straight to the grid when pushed live or pass through a second
 * queue drained by HistoryDataUpdate. OnAccountUpdate clears the rows, grids and pending update
 * queue and re-queries every trading account, and SetServiceEvents calls it at once, so parent
 * must be set first.
 */
using ReportMonitor.Models;
using ReportMonitor.Views;
using I4Framework;
using Prism;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace ReportMonitor.ViewModels
{
    /// <summary>
    /// View model bound by ReportMonitorView. Its public list, combo-box and text properties are
    /// thin wrappers over m_objModel, and it reaches the view through parent for the shared
    /// dictionaries and the two filter methods. Every change to a bound collection goes through
    /// Application.Current.Dispatcher.Invoke, so those changes run on the UI thread whichever
    /// thread drains the queues.
    /// </summary>
    public class ReportMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// Owning view. It supplies m_dicReportData, m_dicTotalReportData, m_dicHistoryReportData,
        /// m_listAccount, m_strSelectAccount and the DoReportFilter and DoTotalReportFilter
        /// methods. It must be assigned before SetServiceEvents or any filter setter runs, since
        /// all of them dereference it.
        /// </summary>
        public ReportMonitorView parent;
        /// <summary>
        /// Each worker is created by the first item queued for it and is only resumed after that.
        /// </summary>
        private Worker_Update worker_Update;
        private Worker_HistoryUpdate worker_HistoryUpdate;
        /// <summary>
        /// Backing store for every bound property below. Each setter compares with the stored value
        /// first, so assigning the same reference or value raises no PropertyChanged and triggers
        /// no filtering.
        /// </summary>
        private ReportMonitorModel m_objModel = new ReportMonitorModel();

        /// <summary>
        /// Summary grid list. The setter swaps the whole collection, while the update methods add
        /// and remove rows in place.
        /// </summary>
        public ObservableCollection<ReportDataViewModel> listTotalReportDataGrid
        {
            get { return m_objModel.listTotalReportDataGrid; }
            set 
            {
                if (m_objModel.listTotalReportDataGrid == value)
                    return; 
                
                m_objModel.listTotalReportDataGrid = value;
                OnPropertyChanged("listTotalReportDataGrid"); 
            }
        }

        public ObservableCollection<ReportDataViewModel> listReportDataGrid
        {
            get { return m_objModel.listReportDataGrid; }
            set
            {
                if (m_objModel.listReportDataGrid == value)
                    return;

                m_objModel.listReportDataGrid = value;
                OnPropertyChanged("listReportDataGrid");
            }
        }

        public ObservableCollection<HistoryReportDataViewModel> listHistoryReportDataGrid
        {
            get { return m_objModel.listHistoryReportDataGrid; }
            set
            {
                if (m_objModel.listHistoryReportDataGrid == value)
                    return;

                m_objModel.listHistoryReportDataGrid = value;
                OnPropertyChanged("listHistoryReportDataGrid");
            }
        }

        /// <summary>
        /// Selecting a state, account or exchange, or editing the contract or keyword text, re-runs
        /// both view filters right after the change notification, so both grids are filtered again
        /// against the new value.
        /// </summary>
        public ComboBoxViewModel StateComboBoxItem
        {
            get { return m_objModel.StateComboBoxItem; }
            set
            {
                if (m_objModel.StateComboBoxItem == value)
                    return;

                m_objModel.StateComboBoxItem = value;
                OnPropertyChanged("StateComboBoxItem");
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
        }

        /// <summary>
        /// The index properties only store the value and notify. Unlike the Item setters, they do
        /// not call the filters themselves.
        /// </summary>
        public int StateComboBoxIndex
        {
            get { return m_objModel.StateComboBoxIndex; }
            set
            {
                if (m_objModel.StateComboBoxIndex == value)
                    return;

                m_objModel.StateComboBoxIndex = value;
                OnPropertyChanged("StateComboBoxIndex");
            }
        }

        public ObservableCollection<ComboBoxViewModel> listStateComboBox
        {
            get { return m_objModel.listStateComboBox; }
            set
            {
                if (m_objModel.listStateComboBox == value)
                    return;

                m_objModel.listStateComboBox = value;
                OnPropertyChanged("listStateComboBox");
            }
        }

        public ComboBoxViewModel AccountComboBoxItem
        {
            get { return m_objModel.AccountComboBoxItem; }
            set
            {
                if (m_objModel.AccountComboBoxItem == value)
                    return;

                m_objModel.AccountComboBoxItem = value;
                OnPropertyChanged("AccountComboBoxItem");
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
        }

        public int AccountComboBoxIndex
        {
            get { return m_objModel.AccountComboBoxIndex; }
            set
            {
                if (m_objModel.AccountComboBoxIndex == value)
                    return;

                m_objModel.AccountComboBoxIndex = value;
                OnPropertyChanged("AccountComboBoxIndex");
            }
        }

        public ObservableCollection<ComboBoxViewModel> listAccountComboBox
        {
            get { return m_objModel.listAccountComboBox; }
            set
            {
                if (m_objModel.listAccountComboBox == value)
                    return;

                m_objModel.listAccountComboBox = value;
                OnPropertyChanged("listAccountComboBox");
            }
        }

        public ComboBoxViewModel ExchangeComboBoxItem
        {
            get { return m_objModel.ExchangeComboBoxItem; }
            set
            {
                if (m_objModel.ExchangeComboBoxItem == value)
                    return;

                m_objModel.ExchangeComboBoxItem = value;
                OnPropertyChanged("ExchangeComboBoxItem");
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
        }

        public int ExchangeComboBoxIndex
        {
            get { return m_objModel.ExchangeComboBoxIndex; }
            set
            {
                if (m_objModel.ExchangeComboBoxIndex == value)
                    return;

                m_objModel.ExchangeComboBoxIndex = value;
                OnPropertyChanged("ExchangeComboBoxIndex");
            }
        }

        public ObservableCollection<ComboBoxViewModel> listExchangeComboBox
        {
            get { return m_objModel.listExchangeComboBox; }
            set
            {
                if (m_objModel.listExchangeComboBox == value)
                    return;

                m_objModel.listExchangeComboBox = value;
                OnPropertyChanged("listExchangeComboBox");
            }
        }

        public string TextBoxContract
        {
            get { return m_objModel.TextBoxContract; }
            set 
            {
                if (m_objModel.TextBoxContract == value)
                    return;
                
                m_objModel.TextBoxContract = value;
                OnPropertyChanged("TextBoxContract");
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
        }

        public string TextBoxKeyword
        {
            get { return m_objModel.TextBoxKeyword; }
            set
            {
                if (m_objModel.TextBoxKeyword == value)
                    return;

                m_objModel.TextBoxKeyword = value;
                OnPropertyChanged("TextBoxKeyword");
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
        }

        /// <summary>
        /// Banner visibility and text are plain notifying properties, and AlertBorderClose resets
        /// both of them.
        /// </summary>
        public Visibility BorderAlertVisibility
        {
            get { return m_objModel.BorderAlertVisibility; }
            set
            {
                if (m_objModel.BorderAlertVisibility == value)
                    return;

                m_objModel.BorderAlertVisibility = value;
                OnPropertyChanged("BorderAlertVisibility");
            }
        }

        public string BorderAlertText
        {
            get { return m_objModel.BorderAlertText; }
            set
            {
                if (m_objModel.BorderAlertText == value)
                    return;

                m_objModel.BorderAlertText = value;
                OnPropertyChanged("BorderAlertText");
            }
        }

        private ConcurrentQueue<ReportDataViewModel> UpdateDataQueue = new();//處理回報資訊用的佇列
        private ConcurrentQueue<ReportMonitorAlertHistory> UpdateHistoryDataQueue = new();//處理歷史預警佇列
        /// <summary>
        /// The key is "AccountMask|Symbol". The list holds that row's currently raised alert IDs
        /// without duplicates, and MonitorDataDeleteAlert drops the key once the list is empty.
        /// </summary>
        private Dictionary<string, List<string>> m_dicAlerdKey_IDList = new Dictionary<string, List<string>>();//由預警次數來記數
        /// <summary>
        /// Maps each alert ID to the alert index string it arrived with. MonitorDataDeleteAlert
        /// reads it to learn which of the "0" to "7" flags to clear, then removes the entry.
        /// </summary>
        private Dictionary<string, string> m_dicAlertID_Index = new Dictionary<string, string>();//由預警次數來記數
        /// <summary>
        /// Scratch list used only while ResetAccountComboBox rebuilds the exchange list, so that
        /// each exchange text is added once.
        /// </summary>
        private List<string> m_listExistExchangeComboBoxItem = new List<string>();//報價列表記錄的所有交易所

        public ReportMonitorViewModel()
        {
        }

        /// <summary>
        /// Attaches the order-service handlers and subscribes to the quote topic. Each step runs
        /// under a lock on the service object, which is the same lock UnSetServiceEvents takes. A
        /// failure is logged and leaves in place any handlers attached so far.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                // Order
                lock (ReportMonitorModule.m_objIOrderService)
                {
                    ReportMonitorModule.m_objIOrderService.OnAccountUpdate += OnAccountUpdate;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorData += OnReportMonitorData;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorAlert += OnReportMonitorAlert;
                    ReportMonitorModule.m_objIOrderService.OnDeleteReportMonitorAlert += OnDeleteReportMonitorAlert;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorAlertHistory += OnReportMonitorAlertHistory;
                    // Loads the accounts and sends the initial queries right after the handlers
                    // are in place, while the order-service lock is still held.
                    OnAccountUpdate();
                }

                // Quote
                lock (ReportMonitorModule.m_objQuoteService)
                {
                    ReportMonitorModule.m_objQuoteService.OnSetTopic += OnSetTopic;
                    // This topic name must match the one tested in OnSetTopic and released in
                    // UnSetServiceEvents.
                    ReportMonitorModule.m_objQuoteService.TopicSub("App_DeleteReportMonitor");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(SetServiceEvents));
            }
        }

        /// <summary>
        /// Mirror of SetServiceEvents. The quote topic is unsubscribed before OnSetTopic is
        /// detached.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                // Order
                lock (ReportMonitorModule.m_objIOrderService)
                {
                    ReportMonitorModule.m_objIOrderService.OnAccountUpdate -= OnAccountUpdate;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorData -= OnReportMonitorData;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorAlert -= OnReportMonitorAlert;
                    ReportMonitorModule.m_objIOrderService.OnDeleteReportMonitorAlert -= OnDeleteReportMonitorAlert;
                    ReportMonitorModule.m_objIOrderService.OnReportMonitorAlertHistory -= OnReportMonitorAlertHistory;
                }

                // quote
                lock (ReportMonitorModule.m_objQuoteService)
                {
                    ReportMonitorModule.m_objQuoteService.TopicUnsub("App_DeleteReportMonitor");
                    ReportMonitorModule.m_objQuoteService.OnSetTopic -= this.OnSetTopic;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(UnSetServiceEvents));
            }
        }

        ///<summary>
        ///關閉預警資訊視窗
        ///</summary>
        ///<param name="sender">事件來源</param>
        ///<param name="e">參數</param>
        private void AlertBorderClose(object sender, EventArgs e)
        {
            try
            {
                BorderAlertText = "";
                BorderAlertVisibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(AlertBorderClose));
            }
        }

        ///<summary>
        ///Quote訂閱推播事件
        ///</summary>
        ///<param name="topic">推播內容Header</param>
        ///<param name="strParam">商品編碼</param>
        private void OnSetTopic(string topic, int intParam, string strParam, object objParam)
        {
            try
            {
                // Every other topic is ignored. For the delete topic, strParam is handed to
                // GetDeleteItem, and DataUpdate later routes the item by its MonitorType.
                if (topic.Equals("App_DeleteReportMonitor"))
                {
                    ReportDataViewModel item = new ReportDataViewModel();
                    item.GetDeleteItem(strParam);
                    UpdateDataQueue.Enqueue(item);

                    // All four order and quote handlers share this worker pattern: the first
                    // queued item creates and starts worker_Update, and later items resume it. The
                    // item is enqueued before the worker is touched, so a resumed worker finds it
                    // already queued.
                    if(worker_Update == null)
                    {
                        worker_Update = new Worker_Update(this);
                        worker_Update.Start();
                    }
                    else
                    {
                        worker_Update.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnSetTopic));
            }
        }

        /// <summary>
        /// Turns a monitor-data push into a queued update item; arg2 and arg3 are not read. A null
        /// payload is dropped before anything is queued.
        /// </summary>
        private void OnReportMonitorData(ReportMonitorData monitorData, string arg2, bool arg3)
        {
            try
            {
                if (monitorData == null)
                    return;

                ReportDataViewModel item = new ReportDataViewModel();
                item.GetUpdateItem(monitorData);
                UpdateDataQueue.Enqueue(item);

                if (worker_Update == null)
                {
                    worker_Update = new Worker_Update(this);
                    worker_Update.Start();
                }
                else
                {
                    worker_Update.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnReportMonitorData));
            }
        }

        /// <summary>
        /// Follows the same path as OnReportMonitorData, except that GetAlertItem builds the queued
        /// item.
        /// </summary>
        private void OnReportMonitorAlert(ReportMonitorAlert alertData, string arg2, bool arg3)
        {
            try
            {
                if (alertData == null)
                    return;

                ReportDataViewModel item = new ReportDataViewModel();
                item.GetAlertItem(alertData);
                UpdateDataQueue.Enqueue(item);

                if (worker_Update == null)
                {
                    worker_Update = new Worker_Update(this);
                    worker_Update.Start();
                }
                else
                {
                    worker_Update.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnReportMonitorAlert));
            }
        }

        /// <summary>
        /// Alert-removal push. GetDeleteAlertItem builds the queued item, and a null payload is
        /// dropped.
        /// </summary>
        private void OnDeleteReportMonitorAlert(ReportMonitorAlert alertData, string arg2, bool arg3)
        {
            try
            {
                if (alertData == null)
                    return;

                ReportDataViewModel item = new ReportDataViewModel();
                item.GetDeleteAlertItem(alertData);
                UpdateDataQueue.Enqueue(item);

                if (worker_Update == null)
                {
                    worker_Update = new Worker_Update(this);
                    worker_Update.Start();
                }
                else
                {
                    worker_Update.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnDeleteReportMonitorAlert));
            }
        }

        /// <summary>
        /// Live history pushes skip the history queue and are applied on the calling thread. The
        /// row key joins the account key, symbol, alert date and alert time. Two alerts for one
        /// symbol at different times therefore get separate rows, while a repeat of the same key
        /// only updates the existing row.
        /// </summary>
        public void OnReportMonitorAlertHistory(ReportMonitorAlertHistory alertHistoryData, string arg2, bool arg3)
        {
            try
            {
                if (alertHistoryData == null)
                    return;

                string strSymbol = alertHistoryData.Symbol;
                string strKey = alertHistoryData.ToAccountKey() + '|' + strSymbol + '|' + alertHistoryData.AlertDate + '|' + alertHistoryData.AlertTime;
                if (!parent.m_dicHistoryReportData.ContainsKey(strKey))
                {
                    HistoryReportDataViewModel objChild = GetHistoryChild(strSymbol);
                    parent.m_dicHistoryReportData[strKey] = objChild;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // New live alerts go to the top of the grid. Queried history is different:
                        // HistoryDataUpdate appends it in arrival order.
                        listHistoryReportDataGrid.Insert(0, objChild);
                    });
                }
                // Runs for new and existing rows alike, so the first push both creates the row and
                // fills it.
                parent.m_dicHistoryReportData[strKey].Update(alertHistoryData);
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnReportMonitorAlertHistory));
            }
        }

        /// <summary>
        /// Callback passed to QueryReportMonitorAlertHistory in OnAccountUpdate. Each entry is
        /// queued; worker_HistoryUpdate is started for the first entry and resumed for each later
        /// one.
        /// </summary>
        private void OnQueryHistoryCompleted(List<ReportMonitorAlertHistory> reports)
        {
            try
            {
                foreach (ReportMonitorAlertHistory item in reports)
                {
                    // A null entry returns from the whole method, so entries after it in the list
                    // are not queued.
                    if (item == null)
                        return;

                    UpdateHistoryDataQueue.Enqueue(item);

                    if (worker_HistoryUpdate == null)
                    {
                        worker_HistoryUpdate = new Worker_HistoryUpdate(this);
                        worker_HistoryUpdate.Start();
                    }
                    else
                    {
                        worker_HistoryUpdate.Resume();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnQueryHistoryCompleted));
            }
        }

        /// <summary>
        /// Drains UpdateHistoryDataQueue using the same key rule as OnReportMonitorAlertHistory. A
        /// row already created by a live push is therefore updated rather than added twice.
        /// </summary>
        public void HistoryDataUpdate(object state)
        {
            try
            {
                // Waits 300 ms before draining, so entries queued during that time are handled in
                // the same pass.
                Thread.Sleep(300);

                while (UpdateHistoryDataQueue.TryDequeue(out ReportMonitorAlertHistory result))
                {
                    string strSymbol = result.Symbol;
                    string strKey = result.ToAccountKey() + '|' + strSymbol + '|' + result.AlertDate + '|' + result.AlertTime;
                    if (!parent.m_dicHistoryReportData.ContainsKey(strKey))
                    {
                        HistoryReportDataViewModel objChild = GetHistoryChild(strSymbol);
                        parent.m_dicHistoryReportData[strKey] = objChild;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Appended rather than inserted, so query results keep the order in
                            // which they were returned.
                            listHistoryReportDataGrid.Add(objChild);
                        });
                    }
                    parent.m_dicHistoryReportData[strKey].Update(result);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(HistoryDataUpdate));
            }
        }

        /// <summary>
        /// Drains UpdateDataQueue one item at a time and routes on MonitorType: "Update", "Alert",
        /// "Delete" or "DeleteAlert"; any other value is skipped. An exception thrown inside the
        /// loop ends the whole pass, and items still queued wait for the next call. It also waits
        /// 300 ms first, like HistoryDataUpdate.
        /// </summary>
        public void DataUpdate(object state)
        {
            try
            {
                Thread.Sleep(300);
                while (UpdateDataQueue.TryDequeue(out ReportDataViewModel result))
                {
                    if (result.MonitorType.Equals("Update"))
                    {
                        MonitorDataUpdate(result);
                    }
                    else if (result.MonitorType.Equals("Alert"))
                    {
                        MonitorDataAlert(result);
                    }
                    else if (result.MonitorType.Equals("Delete"))
                    {
                        MonitorDataDelete(result);
                    }
                    else if (result.MonitorType.Equals("DeleteAlert"))
                    {
                        MonitorDataDeleteAlert(result);
                    }
                    else
                    {
                        continue;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(DataUpdate));
            }
        }

        /// <summary>
        /// Applies an update to the detail row for this account and symbol, then rebuilds that
        /// symbol's summary row. A new detail row is numbered and filtered as soon as it is added.
        /// A new summary row also rebuilds the exchange combo list, because that list is built from
        /// summary rows.
        /// </summary>
        public void MonitorDataUpdate(ReportDataViewModel monitorData)
        {
            try
            {
                string strSymbol = monitorData.Symbol;
                // Key example: account mask "A1" and symbol "S" give the detail key "A1|S". The
                // summary key is the symbol alone, so every account's row for "S" feeds one
                // summary row.
                string strKey = monitorData.AccountMask + '|' + strSymbol;
                WriteLog(monitorData.AccountMask + "|" + monitorData.Symbol, false, nameof(MonitorDataUpdate));

                //明細項目
                if (!parent.m_dicReportData.ContainsKey(strKey))
                {
                    ReportDataViewModel objChild = GetChild(strSymbol);
                    parent.m_dicReportData[strKey] = objChild;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        listReportDataGrid.Add(objChild);
                    });
                    // Numbers are positions in listReportDataGrid. They are recomputed after the
                    // Add, which Dispatcher.Invoke has already completed by this point.
                    DoRefreshReportNumber();
                    parent.DoReportFilter();
                }
                // The update is applied before the sum below, because DoReportDataSum reads this
                // detail row's values.
                parent.m_dicReportData[strKey].Update(monitorData);

                ////總匯項目
                string strTotalReportKey = (strSymbol ?? "");
                if (!parent.m_dicTotalReportData.ContainsKey(strTotalReportKey))
                {
                    ReportDataViewModel objChild = GetChild(strSymbol);
                    parent.m_dicTotalReportData[strTotalReportKey] = objChild;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        listTotalReportDataGrid.Add(objChild);
                    });
                    DoRefreshSumReportNumber();
                    ResetAccountComboBox();
                    parent.DoTotalReportFilter();
                }
                // Runs on every update, not only for new symbols, so the summary follows each
                // change to any account's row.
                DoReportDataSum(strTotalReportKey);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(MonitorDataUpdate));
            }
        }

        /// <summary>
        /// Records the alert IDs the item carries and makes sure the detail and summary rows exist.
        /// It then applies UpdateAlert to both rows, so each one sets its own flags. Both filters
        /// run at the end even when no row was created.
        /// </summary>
        public void MonitorDataAlert(ReportDataViewModel monitorAlertData)
        {
            try
            {
                string strSymbol = monitorAlertData.Symbol;
                var strSymbolArr = strSymbol.Split('.');
                string strKey = monitorAlertData.AccountMask + '|' + strSymbol;
                string strTotalReportKey = (strSymbol ?? "");
                string strAlertID = monitorAlertData.AlertID;
                WriteLog("[" + strKey + "][" + strAlertID + "]" + "[Condition] " + monitorAlertData.Condition, false, nameof(MonitorDataAlert));

                // AlertID and AlertIndex are parallel comma-separated lists, paired by position.
                // Example: IDs "a,b" with indexes "3,4" add a and b under this key and map a to
                // "3" and b to "4"; with indexes "3" only, the loop stops before b is recorded.
                List<string> listAlertID = strAlertID.Split(',').ToList();
                List<string> listAlertIndex = monitorAlertData.AlertIndex.Split(',').ToList();

                for(int i = 0; i < listAlertID.Count; i++)
                {
                    if (listAlertIndex.Count <= i || listAlertID.Count <= i)
                        break;

                    if (!m_dicAlerdKey_IDList.ContainsKey(strKey))
                    {
                        m_dicAlerdKey_IDList[strKey] = new List<string>();
                    }
                    if (!m_dicAlerdKey_IDList[strKey].Contains(listAlertID[i]))
                    {
                        m_dicAlerdKey_IDList[strKey].Add(listAlertID[i]);
                    }
                    // A repeated ID overwrites its index with the newest value, while the per-key
                    // list keeps only one copy of the ID.
                    m_dicAlertID_Index[listAlertID[i]] = listAlertIndex[i];
                }

                //明細項目
                if (!parent.m_dicReportData.ContainsKey(strKey))
                {
                    ReportDataViewModel objChild = GetChild(strSymbol);
                    parent.m_dicReportData[strKey] = objChild;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        listReportDataGrid.Add(objChild);
                    });
                    // Unlike MonitorDataUpdate, a new row is not filtered here; both filters run
                    // once at the end.
                    DoRefreshReportNumber();
                }
                parent.m_dicReportData[strKey].UpdateAlert(monitorAlertData);

                //總匯項目
                if (!parent.m_dicTotalReportData.ContainsKey(strTotalReportKey))
                {
                    ReportDataViewModel objChild = GetChild(strSymbol);
                    parent.m_dicTotalReportData[strTotalReportKey] = objChild;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        listTotalReportDataGrid.Add(objChild);
                    });
                    DoRefreshSumReportNumber();
                    ResetAccountComboBox();
                }
                // The summary row takes the alert directly and is not rebuilt with DoReportDataSum
                // here.
                parent.m_dicTotalReportData[strTotalReportKey].UpdateAlert(monitorAlertData);

                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(MonitorDataAlert));
            }
        }

        /// <summary>
        /// Removes every detail row of the given account whose symbol matches. It then drops each
        /// affected summary row that no account still uses, or re-sums it if some account still
        /// does.
        /// </summary>
        public void MonitorDataDelete(ReportDataViewModel monitorAlertData)
        {
            string strAccMask = "";
            string strSymbol = "";

            try
            {
                strAccMask = monitorAlertData.AccountMask;
                strSymbol = monitorAlertData.Symbol;
                WriteLog("[" + strAccMask + "] " + strSymbol, false, nameof(MonitorDataDelete));
                //明細項目
                var ReportMatchKey = parent.m_dicReportData.Keys
                    .Where(key => key.Split('|')[0].Equals(strAccMask) && key.Split('|')[1].Contains(strSymbol)).ToList();

                // The keys were copied into a list first, so removing dictionary entries in this
                // loop does not disturb the enumeration. Matching is exact on the account part but
                // a substring test on the symbol part, so symbol "X.1" also matches key "A1|X.10".
                // A null account mask or symbol makes the match throw, and the delete is logged
                // and abandoned.
                foreach (var key in ReportMatchKey)
                {
                    if (parent.m_dicReportData.ContainsKey(key))
                    {
                        // The grid removal looks the row up in the dictionary, so it has to run
                        // before TryRemove deletes the entry.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            listReportDataGrid.Remove(parent.m_dicReportData[key]);
                        });
                        parent.m_dicReportData.TryRemove(key, out _);
                        DoRefreshReportNumber(); ;
                    }
                }

                //總匯項目
                foreach (var key in ReportMatchKey)
                {
                    // The summary key is the symbol part of the removed detail key. When the
                    // substring test matched a longer symbol, it can differ from the incoming one.
                    var strTotalReportDataKey = key.Split('|')[1];
                    // Counts the remaining detail rows, across all accounts, whose symbol is
                    // exactly this key. If none remain, the summary row and its grid line are
                    // removed and the exchange list is rebuilt; again, the grid removal reads the
                    // entry before it is removed.
                    if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strTotalReportDataKey)).Count() == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            listTotalReportDataGrid.Remove(parent.m_dicTotalReportData[strTotalReportDataKey]);
                        });
                        parent.m_dicTotalReportData.TryRemove(strTotalReportDataKey, out _);
                        DoRefreshSumReportNumber();
                        ResetAccountComboBox();
                    }
                    else
                    {
                        DoReportDataSum(strTotalReportDataKey);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(MonitorDataDelete));
            }
        }

        /// <summary>
        /// Clears one alert by its ID. The detail row is told which alert index went away, the ID
        /// is forgotten, and the detail row's bIsStateOver is cleared once no IDs remain for its
        /// key. The summary row's flag for that index is cleared only if no detail row with the
        /// same symbol still has it set.
        /// </summary>
        public void MonitorDataDeleteAlert(ReportDataViewModel monitorAlertData)
        {
            try
            {
                string strAlertID = monitorAlertData.AlertID;
                WriteLog(strAlertID ?? "", false, nameof(MonitorDataDeleteAlert));
                string strAccMask = monitorAlertData.AccountMask;
                string strSymbol = monitorAlertData.Symbol;
                string strKey = strAccMask + '|' + strSymbol;
                // Both maps must know the alert. Otherwise only a log line is written, but the
                // filters below still run.
                if (m_dicAlerdKey_IDList.ContainsKey(strKey) && m_dicAlertID_Index.ContainsKey(strAlertID))
                {
                    string inAlertIndex = m_dicAlertID_Index[strAlertID];

                    //明細項目
                    if (parent.m_dicReportData.ContainsKey(strKey))
                    {
                        parent.m_dicReportData[strKey].UpdateDeleteAlert(inAlertIndex);
                    }

                    // The index was read into inAlertIndex before this removal, because the switch
                    // below still needs it.
                    m_dicAlertID_Index.Remove(strAlertID);

                    //商品狀態判斷
                    if (m_dicAlerdKey_IDList.ContainsKey(strKey))
                    {
                        m_dicAlerdKey_IDList[strKey].Remove(strAlertID);
                        // When the last ID for this account and symbol is gone, the detail row's
                        // overall state is turned off and the key is removed, so a later alert
                        // starts a new list.
                        if (m_dicAlerdKey_IDList[strKey].Count == 0)
                        {
                            if (parent.m_dicReportData.ContainsKey(strKey))
                            {
                                parent.m_dicReportData[strKey].bIsStateOver = false;
                            }
                            m_dicAlerdKey_IDList.Remove(strKey);
                        }
                    }

                    //判斷總匯商品的各種狀態數量更改
                    string strTotalReportKey = (strSymbol ?? "");
                    if (parent.m_dicTotalReportData.ContainsKey(strTotalReportKey))
                    {
                        // Indexes "0" to "7" each select one of the eight flags. An index outside
                        // that range changes no flag but still reaches the overall-state check.
                        // Example: for "4", bIsOTROver on the summary turns off only when no
                        // detail row of this symbol, in any account, still has bIsOTROver set.
                        switch (inAlertIndex)
                        {
                            //報價資訊
                            case "0":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsInformationOver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsInformationOver = false;
                                }
                                break;
                            //委託數量
                            case "1":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsOrderQtyOver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsOrderQtyOver = false;
                                }
                                break;
                            //取消數量
                            case "2":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsCancelQtyOver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsCancelQtyOver = false;
                                }
                                break;
                            //成交數量
                            case "3":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsDealQtyOver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsDealQtyOver = false;
                                }
                                break;
                            //OTR水位
                            case "4":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsOTROver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsOTROver = false;
                                }
                                break;
                            //TPR水位
                            case "5":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsTPROver).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsTPROver = false;
                                }
                                break;
                            //重複下單(相同數量)
                            case "6":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsRepeatOrderOver1).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsRepeatOrderOver1 = false;
                                }
                                break;
                            //重複下單(不同數量)
                            case "7":
                                if (parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(strSymbol) && item.bIsRepeatOrderOver2).ToList().Count == 0)
                                {
                                    parent.m_dicTotalReportData[strTotalReportKey].bIsRepeatOrderOver2 = false;
                                }
                                break;
                        }

                        //校正商品狀態
                        if (!parent.m_dicTotalReportData[strTotalReportKey].bIsInformationOver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsOrderQtyOver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsCancelQtyOver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsDealQtyOver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsOTROver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsTPROver &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsRepeatOrderOver1 &&
                            !parent.m_dicTotalReportData[strTotalReportKey].bIsRepeatOrderOver2)
                        {
                            // The summary's overall state turns off only when all eight flags are
                            // off, so a single alert type still raised keeps the symbol marked.
                            parent.m_dicTotalReportData[strTotalReportKey].bIsStateOver = false;
                        }
                    }
                    else
                    {
                        WriteLog(strTotalReportKey + " not in m_dicTotalReportData", true, nameof(MonitorDataDeleteAlert));
                    }
                }
                else
                {
                    WriteLog("AlertID : " + strAlertID + " not found || ReportDataKey : " + strKey + " not found", true, nameof(MonitorDataDeleteAlert));
                }
                // Both filters run on every path, including when the alert was not found, so the
                // grids reflect whatever flags changed.
                parent.DoReportFilter();
                parent.DoTotalReportFilter();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(MonitorDataDeleteAlert));
            }
        }

        /// <summary>
        /// Numbers each detail row with its 1-based position in listReportDataGrid. Example: the
        /// third grid line gets Number 3. A row missing from the list gets 0, because IndexOf
        /// returns -1.
        /// </summary>
        private void DoRefreshReportNumber()
        {
            try
            {
                foreach (ReportDataViewModel item in parent.m_dicReportData.Values)
                {
                    int i = listReportDataGrid.IndexOf(item) + 1;
                    item.Number = i;
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(DoRefreshReportNumber));
            }
        }

        /// <summary>
        /// Same numbering for summary rows, measured against listTotalReportDataGrid.
        /// </summary>
        private void DoRefreshSumReportNumber()
        {
            try
            {
                foreach (ReportDataViewModel item in parent.m_dicTotalReportData.Values)
                {
                    int i = listTotalReportDataGrid.IndexOf(item) + 1;
                    item.Number = i;
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(DoRefreshSumReportNumber));
            }
        }

        /// <summary>
        /// Rebuilds the exchange combo list from the summary rows. The "ALL" entry comes first,
        /// then each distinct Exchange text in the order the dictionary enumerates them. The
        /// previous selection is restored if it is still listed, and "ALL" is selected otherwise.
        /// Setting ExchangeComboBoxItem runs both filters whenever the value changes.
        /// </summary>
        private void ResetAccountComboBox()
        {
            try
            {
                m_listExistExchangeComboBoxItem.Clear();
                ComboBoxViewModel orgExchangeComboBoxItem = ExchangeComboBoxItem;
                // A fresh "ALL" object is created on every rebuild and replaces the one cleared
                // from the list.
                ComboBoxViewModel ExchangeChildList = new() { ComboBoxItem = I4Framework.Func.GetResource("ReportMonitor.Search.Exchange.All", "全部交易所").ToString(), Tag = "ALL" };
                Application.Current.Dispatcher.Invoke(() =>
                {
                    listExchangeComboBox.Clear();
                    listExchangeComboBox.Add(ExchangeChildList);
                });

                foreach (ReportDataViewModel item in parent.m_dicTotalReportData.Values)
                {
                    if (!m_listExistExchangeComboBoxItem.Contains(item.Exchange))
                    {
                        m_listExistExchangeComboBoxItem.Add(item.Exchange);
                        ComboBoxViewModel ChildList = new() { ComboBoxItem = item.Exchange, Tag = item.Exchange };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            listExchangeComboBox.Add(ChildList);
                        });
                    }
                }

                // Membership is tested with Equals on the old object, and the replacement entry is
                // then looked up by its Tag. When the test fails or no old selection exists, the
                // new "ALL" entry is selected.
                if (orgExchangeComboBoxItem != null && listExchangeComboBox.Any(item => item.Equals(orgExchangeComboBoxItem)))
                {
                    var selectItem = listExchangeComboBox.FirstOrDefault(item => item.Tag.Equals(orgExchangeComboBoxItem.Tag));
                    ExchangeComboBoxItem = selectItem;
                }
                else
                {
                    ExchangeComboBoxItem = ExchangeChildList;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(ResetAccountComboBox));
            }
        }

        /// <summary>
        /// Rebuilds one summary row. Each of its eight counters becomes the sum over every detail
        /// row, in any account, whose Symbol equals the key. A key with no summary row is ignored.
        /// The OTR and TPR display strings are then derived from these sums.
        /// </summary>
        private void DoReportDataSum(string totalReportKey)
        {
            try
            {
                if (parent.m_dicTotalReportData.ContainsKey(totalReportKey))
                {
                    parent.m_dicTotalReportData[totalReportKey].Information =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.Information);
                    parent.m_dicTotalReportData[totalReportKey].OrderQty =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.OrderQty);
                    parent.m_dicTotalReportData[totalReportKey].CancelQty =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.CancelQty);
                    parent.m_dicTotalReportData[totalReportKey].DealQty =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.DealQty);
                    parent.m_dicTotalReportData[totalReportKey].MaxQty =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.MaxQty);
                    parent.m_dicTotalReportData[totalReportKey].RepeatOrder1 =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.RepeatOrder1);
                    parent.m_dicTotalReportData[totalReportKey].RepeatOrder2 =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.RepeatOrder2);
                    parent.m_dicTotalReportData[totalReportKey].CumQty =
                              parent.m_dicReportData.Values.Where(item => item.Symbol.Equals(totalReportKey)).Sum(item => item.CumQty);

                    int informationQty = parent.m_dicTotalReportData[totalReportKey].Information;
                    int dealQty = parent.m_dicTotalReportData[totalReportKey].DealQty;
                    int cumQty = parent.m_dicTotalReportData[totalReportKey].CumQty;
                    int maxQty = parent.m_dicTotalReportData[totalReportKey].MaxQty;
                    string exchange = parent.m_dicTotalReportData[totalReportKey].Exchange;

                    // With no information count OTR shows "-". With information but no cumulative
                    // or no deal quantity, the value shown depends only on the exchange text: "1" for SHFE or
                    // INE, "2" for CZCE, "0" otherwise. Contains is used, so an exchange such as
                    // "SHFE(O) ..." also matches.
                    if (informationQty == 0)
                    {
                        parent.m_dicTotalReportData[totalReportKey].ShowOTR = "-";
                    }
                    else if(cumQty == 0 || dealQty == 0)
                    {
                        if (exchange.Contains("SHFE") || exchange.Contains("INE"))
                        {
                            parent.m_dicTotalReportData[totalReportKey].ShowOTR = "1";
                        }
                        else if (exchange.Contains("CZCE"))
                        {
                            parent.m_dicTotalReportData[totalReportKey].ShowOTR = "2";
                        }
                        else
                        {
                            parent.m_dicTotalReportData[totalReportKey].ShowOTR = "0";
                        }
                    }
                    else
                    {
                        // OTR = information / deal - 1, rounded half away from zero to two places;
                        // e.g. information 15, deal 4 gives 15/4 - 1 = 2.75. This branch is
                        // reached only when cumQty and dealQty are both non-zero.
                        decimal OTR = Math.Round((decimal)informationQty / (decimal)dealQty - 1, 2, MidpointRounding.AwayFromZero);
                        parent.m_dicTotalReportData[totalReportKey].ShowOTR = OTR.ToString("F2");
                    }

                    // TPR is cumulative divided by max, times 100, rounded half away from zero to
                    // a whole percent. Examples: cum 30 and max 40 give "75 %", and cum 1 and max
                    // 3 give "33 %". If either value is zero the result is "0 %", which also
                    // avoids dividing by zero.
                    if(cumQty == 0 || maxQty == 0)
                    {
                        parent.m_dicTotalReportData[totalReportKey].ShowTPR = "0 %";
                    }
                    else
                    {
                        decimal TPR = Math.Round((decimal)cumQty / (decimal)maxQty * 100, 0, MidpointRounding.AwayFromZero);
                        parent.m_dicTotalReportData[totalReportKey].ShowTPR = $"{TPR} %";
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(DoReportDataSum));
            }
        }

        /// <summary>
        /// Builds an empty detail or summary row by splitting the symbol on dots. Part 3 is the
        /// exchange, with "(O)" appended when the symbol contains ".O."; part 4 is the product;
        /// part 5, less its first two characters, is the month. Example: "p.q.EX.PR.xy12" gives
        /// exchange "EX", product "PR", month "12" and contract "PR12", while a numeric product
        /// "123" would give "123 12".
        /// </summary>
        private ReportDataViewModel GetChild(string symbol)
        {
            try
            {
                var symbolArr = symbol.Split('.');

                string exchange = symbolArr.Length >= 3 ? (symbol.Contains(".O.") ? symbolArr[2] + "(O)" : symbolArr[2]) : null;
                string product = symbolArr.Length >= 4 ? symbolArr[3] : null;
                string contractName = null;
                // If the fifth part is shorter than two characters, Remove throws; the exception
                // is logged and an empty row is returned. With fewer than four parts, product is
                // null and the contract is empty.
                string month = symbolArr.Length >= 5 ? symbolArr[4].Remove(0, 2) : null;

                int tryPotential = 0;
                string contract = string.IsNullOrEmpty(month) ? (product ?? "") : (int.TryParse(product, out tryPotential) ? product + " " + month : product + month);

                // The contract name comes from the symbol-info service when it knows the symbol;
                // otherwise the derived contract code is used.
                var objInfo = ReportMonitorModule.m_objSymbolInfoService.GetSymbolInfo(symbol);
                if (objInfo == null)
                {
                    contractName = contract;
                }
                else
                {
                    contractName = objInfo.SymbolName;
                }
                // The exchange text is the code, a space, and the resource looked up under
                // "Exchange.ShortName." plus the code. The exchange combo list is built from this
                // combined text.
                return new()
                {
                    Symbol = symbol,
                    Exchange = exchange + " " + I4Framework.Func.GetResource("Exchange.ShortName." + exchange, "").ToString(),
                    Product = product,
                    ContractCode = contract,
                    ContractName = contractName
                };
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(GetChild));
            }
            // Reached only after an exception, so callers still get a non-null row to store and
            // add to the grid.
            return new();
        }

        /// <summary>
        /// Uses the same symbol parsing as GetChild, but sets only Symbol and ContractName on the
        /// history row. Here the derived contract code serves only as the fallback name.
        /// </summary>
        private HistoryReportDataViewModel GetHistoryChild(string symbol)
        {
            try
            {
                var symbolArr = symbol.Split('.');

                string exchange = symbolArr.Length >= 3 ? (symbol.Contains(".O.") ? symbolArr[2] + "(O)" : symbolArr[2]) : null;
                string product = symbolArr.Length >= 4 ? symbolArr[3] : null;
                string contractName = null;
                string month = symbolArr.Length >= 5 ? symbolArr[4].Remove(0, 2) : null;

                int tryPotential = 0;
                string contract = string.IsNullOrEmpty(month) ? (product ?? "") : (int.TryParse(product, out tryPotential) ? product + " " + month : product + month);

                var objInfo = ReportMonitorModule.m_objSymbolInfoService.GetSymbolInfo(symbol);
                if (objInfo == null)
                {
                    contractName = contract;
                }
                else
                {
                    contractName = objInfo.SymbolName;
                }
                return new()
                {
                    Symbol = symbol,
                    ContractName = contractName,
                };
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(GetHistoryChild));
            }
            return new();
        }

        /// <summary>
        /// Reloads everything for the current account set while holding a lock on
        /// parent.m_listAccount. It remembers the selected account text, drops pending updates, and
        /// clears all rows and grids. It then rebuilds the account combo list and reselects the
        /// remembered account. Finally it queries monitor data and alerts for each account, and the
        /// alert history once.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                lock (parent.m_listAccount)
                {
                    // Captured before anything is cleared, because the combo rebuild below
                    // replaces the items the current selection points to.
                    if (AccountComboBoxItem != null)
                        parent.m_strSelectAccount = AccountComboBoxItem.ComboBoxItem;

                    var tradingAccounts = ReportMonitorModule.m_objIOrderService.GetTradingAccount();
                    parent.m_listAccount.Clear();
                    string accounts = null;
                    while (UpdateDataQueue.TryDequeue(out ReportDataViewModel result)) ;
                    // The pending update items were discarded just above, so data queued before
                    // the reload is not applied to the emptied dictionaries. m_dicAlerdKey_IDList,
                    // m_dicAlertID_Index and the history queue are not cleared here.
                    parent.m_dicReportData.Clear();
                    parent.m_dicTotalReportData.Clear();
                    parent.m_dicHistoryReportData.Clear();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        listReportDataGrid.Clear();
                        listTotalReportDataGrid.Clear();
                        listHistoryReportDataGrid.Clear();
                        // Runs on the UI thread here. With the summary dictionary now empty, it
                        // leaves only the "ALL" exchange entry.
                        ResetAccountComboBox();
                        listAccountComboBox.Clear();
                        ComboBoxViewModel accountChildList = new() { ComboBoxItem = I4Framework.Func.GetResource("ReportMonitor.Search.Account.All", "全部账户").ToString(), Tag = "ALL" };
                        listAccountComboBox.Add(accountChildList);
                    });

                    foreach (TradingAccount account in tradingAccounts)
                    {
                        string accountMask = account.DisplayName;
                        parent.m_listAccount.Add(account);
                        // Builds the log text with a leading separator; for example, accounts "A"
                        // and "B" give ", A, B".
                        accounts = accounts + ", " + accountMask;
                        // The combo shows DisplayName, while Tag holds "BrokerId-AccountId". The
                        // reselect below matches on the displayed text only.
                        ComboBoxViewModel ChildList = new() { ComboBoxItem = accountMask, Tag = account.BrokerId + "-" + account.AccountId };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                           listAccountComboBox.Add(ChildList);
                        });
                    }

                    // Selects the first entry, "ALL", before trying to restore the remembered
                    // account.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AccountComboBoxIndex = 0;
                    });
                    if (!string.IsNullOrEmpty(parent.m_strSelectAccount))
                    {
                        foreach (ComboBoxViewModel accountItem in listAccountComboBox)
                        {
                            // Stops at the first entry whose text equals the remembered account.
                            // Each entry checked before it sets the index to 0 again, and if
                            // nothing matches, the index stays at 0.
                            if (accountItem.ComboBoxItem.Equals(parent.m_strSelectAccount))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    AccountComboBoxItem = accountItem;
                                });
                                break;
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                AccountComboBoxIndex = 0;
                            });
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            AccountComboBoxIndex = 0;
                        });
                    }

                    WriteLog("[Account]" + accounts, false, nameof(OnAccountUpdate));
                    foreach (TradingAccount account in parent.m_listAccount)
                    {
                        WriteLog("[QueryReportMonitorData]" + account.BrokerId + "-" + account.AccountId, false, nameof(OnAccountUpdate));
                        // Each account is queried once for data here and once for alerts in the
                        // next loop, so all data queries are sent before any alert query. Each
                        // query kind passes its own string argument.
                        ReportMonitorModule.m_objIOrderService.QueryReportMonitorData(account.BrokerId, account.AccountId, "OnAccountUpdateMonitorDataQuery");
                    }
                    foreach (TradingAccount account in parent.m_listAccount)
                    {
                        WriteLog("[QueryReportMonitorAlert]" + account.BrokerId + "-" + account.AccountId, false, nameof(OnAccountUpdate));
                        ReportMonitorModule.m_objIOrderService.QueryReportMonitorAlert(account.BrokerId, account.AccountId, "OnAccountUpdateMonitorAlertQuery");
                    }
                    // History is queried once, with empty broker and account strings, and its
                    // result list is handed to OnQueryHistoryCompleted.
                    ReportMonitorModule.m_objIOrderService.QueryReportMonitorAlertHistory(string.Empty, string.Empty, "OnAccountUpdateMonitorHistoryAlertQuery", OnQueryHistoryCompleted);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(OnAccountUpdate));
            }
        }

        /// <summary>
        /// Prefixes each message with the class and caller name. Callers here pass nameof
        /// explicitly; CallerMemberName fills strCaller only when that argument is omitted.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false,
            [CallerMemberName] string strCaller = null)
        {
            ReportMonitorModule.WriteLog("[ReportMonitorViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
