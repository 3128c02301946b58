/*
 * Drives a WPF panel that lists trading accounts from a shared order service, sends a history
 * query for orders or fills, and shows the returned result file in a data grid of up to 50
 * columns. SetServiceEvents subscribes to the service and fills the account list, and any change
 * of the selected account clears the grid. DoQuery sends the request tagged with this object's
 * hash, and the service answers through OnGeneralQueryReturn, which either turns an error code
 * into a dialog number or passes a file path on to ShowDataFromFile. ShowDataFromFile checks the
 * account and dates encoded in the file name, confirms through TryReadWithRetry that the file can
 * be opened, and parses its header and data lines into row objects on the UI thread. IsLoading,
 * the page fields and the row collection bound to the grid are shared by all of these steps, and
 * parent must be assigned before any of them runs.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace QueryHistoryOrder.ViewModels
{
    /// <summary>
    /// Every change to the view goes through parent. It is used directly when the caller is already
    /// on the UI thread, and through its Dispatcher when the call may come from the service's
    /// thread. The view model itself keeps only the selection, the paging values and the rows.
    /// </summary>
    public class QueryHistoryOrderViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be assigned before SetServiceEvents or DoQuery is called. Both reach
        /// parent.Dispatcher or parent.myDataGrid, and a null parent only shows up as a
        /// NullReferenceException that the surrounding catch writes to the log.
        /// </summary>
        public Views.QueryHistoryOrderView parent;
        /// <summary>
        /// Sent as PAGECNT in every query. This class only reads it, so the page size requested is
        /// whatever this field holds when DoQuery runs, which is 50 unless it is changed from
        /// outside.
        /// </summary>
        public int iPageCount = 50;
        /// <summary>
        /// Sent as PAGEIDX. ShowDataFromFile treats 0 as the first page: headers are applied,
        /// column visibility is recomputed and the grid scrolls to the top. With page mode on, any
        /// larger value keeps the existing columns and scrolls to the first new row instead.
        /// </summary>
        public int iPageIndex = 0;
        /// <summary>
        /// Starts false and is turned on by ShowDataFromFile when a result file's prefix contains
        /// "Page". While it is true, DoQuery keeps the rows already in the grid, so each further
        /// result is appended rather than replacing them.
        /// </summary>
        public bool bPageMode = false;
        public bool needSetHeader = true;
        /// <summary>
        /// Fixed for the object's lifetime once the constructor sets it, so every query this panel
        /// sends and every answer it accepts carry the same number.
        /// </summary>
        private int selfHash;
        /// <summary>
        /// Chooses the query name in DoQuery: 1 sends "QueryHistoryOrder" and 2 sends
        /// "QueryHistoryFilled". With any other value, DoQuery sets IsLoading and sends nothing, so
        /// no answer comes back to clear it.
        /// </summary>
        public int m_type = 1;//檢視類型 歷史查詢 = 1	歷史成交 = 2

        /// <summary>
        /// The grid is bound to this same instance, so DoQuery and ShowDataFromFile change it in
        /// place with Clear and Add rather than assigning a new collection. Rows added while the
        /// grid is bound show up at once.
        /// </summary>
        public ObservableCollection<QueryHistoryOrderDataViewModel> _listQueryHistoryOrderdatagrid = new ObservableCollection<QueryHistoryOrderDataViewModel>();

        /// <summary>
        /// Assigning a different collection raises the change notification. ShowDataFromFile binds
        /// the grid to whatever instance this property returns at the moment it binds.
        /// </summary>
        public ObservableCollection<QueryHistoryOrderDataViewModel> listQueryHistoryOrderDataGrid
        {
            get { return _listQueryHistoryOrderdatagrid; }
            set
            {
                if (_listQueryHistoryOrderdatagrid != value)
                {
                    _listQueryHistoryOrderdatagrid = value;
                    this.OnPropertyChanged("listQueryHistoryOrderDataGrid");
                }
            }
        }

        private ObservableCollection<ComboBoxItem> _listAccount;
        /// <summary>
        /// OnAccountUpdate assigns a fresh, empty collection on every account update. A bound combo
        /// box therefore sees the empty list first, and then the items as they are added on the UI
        /// thread.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount != value)
                {
                    _listAccount = value;
                    this.OnPropertyChanged("ListAccount");
                }
            }
        }

        private TradingAccount _SelectTradingAccount;
        /// <summary>
        /// The setter compares with !=, so assigning the account already held raises no
        /// notification. The SelectAccountIndex setter keeps this in step with the combo box, and
        /// DoQuery and ShowDataFromFile read its BrokerId and AccountId.
        /// </summary>
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount != value)
                { 
                    _SelectTradingAccount = value;
                    this.OnPropertyChanged("SelectTradingAccount");
                }
            }
        }

        /// <summary>
        /// Starts at -1, the value meaning no selection. Because the setter ignores an equal value,
        /// the reset to -1 in the first OnAccountUpdate raises no notification and queues no clear.
        /// </summary>
        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get
            {
                return _selectAccountIndex;
            }
            set
            {
                // The whole body, including the grid clear, runs only when the index really
                // changes. Picking the same index again leaves the shown rows in place.
                if (_selectAccountIndex != value)
                {
                    _selectAccountIndex = value;
                    this.OnPropertyChanged("SelectAccountIndex");

                    // A negative index means nothing is selected. ListAccount must already hold an
                    // item at any non-negative index, or the lookup throws.
                    if (SelectAccountIndex >= 0)
                    {
                        // The combo item's Tag holds the account that OnAccountUpdate stored
                        // there. If a Tag were anything other than a TradingAccount, the as cast
                        // would give null here even though an index is selected.
                        SelectTradingAccount = this.ListAccount[SelectAccountIndex].Tag as TradingAccount;
                    }
                    else
                    {
                        SelectTradingAccount = null;
                    }

                    // The grid is cleared asynchronously on the UI thread, because this setter is
                    // also reached from the service callback thread.
                    parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                    delegate
                    {
                        // The queued call runs after this setter and its caller have returned. By
                        // the time the view clears its rows, SelectTradingAccount and the
                        // notification are already updated.
                        parent.ClearData();
                    }));
                    needSetHeader = true;
                }
            }
        }

        private bool isLoading;
        /// <summary>
        /// Set true by DoQuery once a request is actually sent. It is set false when an error
        /// answer arrives, when TryReadWithRetry gives up, or at the end of the work queued by
        /// ShowDataFromFile, whether the result was shown or dropped.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    this.OnPropertyChanged("IsLoading");
                }
            }
        }

        public QueryHistoryOrderViewModel()
        {
            // This hash is sent as the request index in DoQuery and compared in
            // OnGeneralQueryReturn. It is how one panel tells its own results apart from those of
            // other panels sharing the same order service.
            selfHash = this.GetHashCode();
        }

        /// <summary>
        /// Calling this twice without UnSetServiceEvents in between adds both handlers twice, so
        /// each event would run them twice. It also triggers an immediate account refresh, so
        /// parent must already be set.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                // Subscribing and unsubscribing lock the shared service object so that two panels
                // opening or closing at once do not interleave their handler changes. The initial
                // OnAccountUpdate runs inside the lock, so the account list is filled right after
                // subscribing.
                lock (QueryHistoryOrderModule.OrderService)
                {
                    QueryHistoryOrderModule.OrderService.OnAccountUpdate += new Action(OnAccountUpdate);
                    QueryHistoryOrderModule.OrderService.OnGeneralQueryReturn += new Action<int, string, object>(OnGeneralQueryReturn);

                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                // OnAccountUpdate logs its own failures, so an entry here comes from the
                // subscription steps or the lock itself. For example, locking a null OrderService
                // throws ArgumentNullException, which is logged here.
                this.WriteLog(string.Format("SetServiceEvents:{0}", ex), true);
            }
        }

        /// <summary>
        /// Pairs with SetServiceEvents. Afterwards the service no longer calls into this object,
        /// but work already queued on the dispatcher by earlier callbacks still runs.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                lock (QueryHistoryOrderModule.OrderService)
                {
                    // Removing a freshly built delegate still works, because delegates compare
                    // equal when their target and method match.
                    QueryHistoryOrderModule.OrderService.OnAccountUpdate -= new Action(OnAccountUpdate);
                    QueryHistoryOrderModule.OrderService.OnGeneralQueryReturn -= new Action<int, string, object>(OnGeneralQueryReturn);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("UnSetServiceEvents:{0}", ex), true);
            }
        }

        /// <summary>
        /// Rebuilds the account combo box from the service. The selection is reset to -1 first, so
        /// no stale account stays selected while the list is refilled.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // This runs on whatever thread raised the event. If something was selected before,
                // resetting the index here also sets SelectTradingAccount to null and queues a
                // grid clear.
                SelectAccountIndex = -1;
                // The new collection is created here on the calling thread, but it is only filled
                // later inside the dispatched delegate. Until then the combo box shows an empty
                // list.
                ListAccount = new ObservableCollection<ComboBoxItem>();

                // The account list is read now and captured by the delegate below. The items shown
                // are therefore those the service returned at this moment, not at the moment the
                // delegate runs.
                var list_acc = QueryHistoryOrderModule.OrderService.GetTradingAccount();
                // The list is filled at ContextIdle priority on the view's dispatcher, because
                // ComboBoxItem objects must be created on the UI thread. The account list itself
                // is fetched before this call, on the calling thread.
                parent.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                    delegate
                    {
                        // The delegate reads this.ListAccount when it runs, not when it was
                        // queued. If two updates arrive close together, both delegates can fill
                        // the newest collection, and the display-name check below keeps it free of
                        // duplicates.
                        foreach (var acc in list_acc)
                        {
                            // Underlying accounts are never offered. Accounts with the same
                            // display name are added only once, and the first one found keeps its
                            // Tag.
                            if (acc.AccountGroupType != AccountGroupType.Underlying)
                            {
                                // Only DisplayName is shown to the user. BrokerId and AccountId,
                                // which DoQuery sends, are reached later through the item's Tag.
                                string displayText = acc.DisplayName;

                                bool bIsExist = false;
                                // A linear search over the items already added. For example, two
                                // accounts both shown as "A" give one item, whose Tag is whichever
                                // of the two came first in the service's list.
                                foreach (ComboBoxItem item in ListAccount)
                                {
                                    if (item.Content.ToString() == displayText)
                                    {
                                        bIsExist = true;
                                        break;
                                    }
                                }
                                if (!bIsExist)
                                {
                                    // Content holds the plain display string, which is what the
                                    // duplicate check above compares through ToString.
                                    var cbi = new ComboBoxItem();
                                    cbi.Tag = acc;
                                    cbi.Content = displayText;
                                    this.ListAccount.Add(cbi);
                                }
                            }
                        }
                        // Selecting index 0 sets SelectTradingAccount and clears the grid through
                        // the SelectAccountIndex setter.
                        if (ListAccount.Count > 0)
                        {
                            // Because the index was reset to -1 first, setting 0 always counts as
                            // a change here. The first account is selected and the grid is cleared
                            // once more.
                            SelectAccountIndex = 0;
                        }
                        else
                        {
                            // With no usable accounts the index is already -1, so this assignment
                            // changes nothing and raises no notification.
                            SelectAccountIndex = -1;
                        }
                    }));
            }
            catch (Exception ex)
            {
                // Only the reset, the fetch and the queuing run inside this try. An exception
                // inside the queued delegate is not caught here, because that delegate runs later
                // on the UI thread.
                this.WriteLog(string.Format("OnAccountUpdate:{0}", ex), true);
            }
        }

        /// <summary>
        /// Sends a history query for the selected account and date range. The answer arrives later
        /// through OnGeneralQueryReturn. In page mode the rows already shown are kept, so the next
        /// page is appended to them.
        /// </summary>
        public void DoQuery()
        {
            try
            {
                // DoQuery touches parent.myDataGrid directly, so it must be called on the UI
                // thread. The service callbacks, by contrast, go through the dispatcher.
                if (this.bPageMode == false)
                {
                    // Setting ItemsSource to null here is what lets ShowDataFromFile bind the
                    // collection again, because it assigns ItemsSource only while it is null. The
                    // rows are cleared after unbinding, so the clear does not reach the grid.
                    parent.myDataGrid.ItemsSource = null;
                    this.listQueryHistoryOrderDataGrid.Clear();
                }

                // With no account selected, nothing is sent and IsLoading is left unchanged.
                if (this.SelectAccountIndex == -1)
                {
                    // This check comes after the grid has been cleared, so a fresh query with no
                    // account selected still empties the panel.
                    return;
                }

                // Set only once an account is known to be selected. The matching reset happens in
                // OnGeneralQueryReturn, or in the work that ShowDataFromFile queues.
                IsLoading = true;

                string start_date;
                string end_date;
                // Both date pickers must have a date. If one is empty, .Value throws, the
                // exception is logged below, and IsLoading stays true.
                start_date = parent.datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                end_date = parent.datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");

                // Builds a query string such as
                // "START_DATE=<yyyyMMdd>&END_DATE=<yyyyMMdd>&PAGECNT=50&PAGEIDX=0". The same
                // yyyyMMdd form must match the dates parsed back from the result file name in
                // ShowDataFromFile.
                string ps = "START_DATE=" + start_date + "&END_DATE=" + end_date + "&PAGECNT=" + this.iPageCount.ToString() + "&PAGEIDX=" + this.iPageIndex.ToString();

                // Passing selfHash as the first argument is what lets the callback match the
                // result to this panel. lIndex is passed separately as the fourth argument.
                int lIndex = 1;
                // m_type decides only the query name and the log text. The parameters and the
                // account string are the same for both kinds of query.
                if (this.m_type == 1)
                {
                    // The account is sent as "BrokerId-AccountId". ShowDataFromFile compares
                    // exactly this form against the account part of the result file name.
                    QueryHistoryOrderModule.OrderService.GeneralQuery(selfHash, "QueryHistoryOrder", ps, lIndex, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                    // The log line records the exact parameters sent, so they can be compared with
                    // the dates and account in the name of the file that comes back.
                    this.WriteLog("DoQuery HistoryOrder Param =" + ps + ",Account=" + SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                }
                else if (this.m_type == 2)
                {
                    QueryHistoryOrderModule.OrderService.GeneralQuery(selfHash, "QueryHistoryFilled", ps, lIndex, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                    this.WriteLog("DoQuery HistoryFilled Param =" + ps + ",Account=" + SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown before GeneralQuery means no request is sent, so no answer
                // will arrive to clear IsLoading.
                this.WriteLog(string.Format("DoQuery:{0}", ex), true);
            }
        }

        //查詢完成
        private void OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            try
            {
                // Every subscribed panel receives every answer from the shared service. This line
                // is therefore logged once per panel, before the lIndex filter below.
                WriteLog("OnGeneralQueryReturn:strQueryName=" + strQueryName);

                // Both query names are handled the same way. The result is either a string
                // starting with "ERROR" or the path of the file the service wrote.
                if (strQueryName == "QueryHistoryOrder")
                {
                    // Results addressed to another panel (another lIndex), or null results, are
                    // ignored. In that case IsLoading is not reset.
                    if (null != varQueryResult && lIndex == selfHash)
                    {
                        // Upper-casing makes the test case-insensitive, so "error:-300" and
                        // "Error:-300" both count as errors. Any other text is treated as a file
                        // path.
                        if (varQueryResult.ToString().ToUpper().StartsWith("ERROR"))
                        {
                            // The dialog is shown only while an account is still selected.
                            // IsLoading is cleared either way.
                            if (!(this.SelectTradingAccount is null))
                            {
                                int iMsg = -1;
                                // After upper-casing, "ERROR:" is removed and the remaining prefix
                                // picks the dialog: -300→14, -400→15, 0→16, -500→17. Any other
                                // code shows dialog -1. Prefix matching means "-3001" also maps to
                                // 14.
                                string strQueryResult = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                                // Only "ERROR:" with its colon is removed. "ERROR: -300" leaves "
                                // -300", which starts with a space and so maps to -1. "ERROR-300"
                                // is left unchanged and also maps to -1.
                                if(strQueryResult.StartsWith("-300"))
                                {
                                    iMsg = 14;
                                }
                                else if(strQueryResult.StartsWith("-400"))
                                {
                                    iMsg = 15;
                                }
                                else if(strQueryResult.StartsWith("0"))
                                {
                                    iMsg = 16;
                                }
                                else if(strQueryResult.StartsWith("-500"))
                                {
                                    iMsg = 17;
                                }

                                // The number chosen above is passed on as it is, so -1 reaches the
                                // view for any code not listed.
                                parent.ShowDialogWindow(iMsg);
                            }
                            IsLoading = false;
                        }
                        else
                        {
                            // ShowDataFromFile runs its file checks on this callback thread and
                            // queues all grid work to the UI thread.
                            this.ShowDataFromFile(varQueryResult.ToString());
                        }
                    }
                }
                else if (strQueryName == "QueryHistoryFilled")
                {
                    // Handled exactly like the order query above: the same filter, the same error
                    // codes and dialog numbers, and the same file handling.
                    if (null != varQueryResult && lIndex == selfHash)
                    {
                        if (varQueryResult.ToString().ToUpper().StartsWith("ERROR"))
                        {
                            if (!(this.SelectTradingAccount is null))
                            {
                                int iMsg = -1;
                                string strQueryResult = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                                if (strQueryResult.StartsWith("-300"))
                                {
                                    iMsg = 14;
                                }
                                else if (strQueryResult.StartsWith("-400"))
                                {
                                    iMsg = 15;
                                }
                                else if (strQueryResult.StartsWith("0"))
                                {
                                    iMsg = 16;
                                }
                                else if (strQueryResult.StartsWith("-500"))
                                {
                                    iMsg = 17;
                                }

                                parent.ShowDialogWindow(iMsg);
                            }
                            IsLoading = false;
                        }
                        else
                        {
                            this.ShowDataFromFile(varQueryResult.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by ShowDataFromFile before it queues its work, for example
                // while taking apart the file name, end up here.
                this.WriteLog(string.Format("OnGeneralQueryReturn:{0}", ex), true);
            }
        }

        /// <summary>
        /// Shows a result file in the grid. The file name, without its extension and split on '_',
        /// must have at least 4 parts: a prefix, the account, a start date and an end date. For
        /// example "PageX_7-100_S_E" gives prefix "PageX", account "7-100", start "S" and end "E".
        /// If the file is missing or the name has fewer parts, nothing happens and IsLoading stays
        /// true.
        /// </summary>
        public void ShowDataFromFile(string file)
        {
            // File.Exists also returns false for an empty or invalid path and when the caller
            // lacks permission, so each of those cases ends the same way as a missing file.
            if (File.Exists(file))
            {
                FileInfo f = new FileInfo(file);
                // For "PageX_7-100_S_E.csv" this gives "PageX_7-100_S_E". A name with no extension
                // makes Extension empty, and Replace then throws ArgumentException, which the
                // catch in OnGeneralQueryReturn logs.
                string finm = f.Name.Replace(f.Extension, "");
                string[] ss = finm.Split('_');
                if (ss.Length >= 4)
                {
                    // The dates are always the last two parts, however many parts there are. For
                    // "PageX_7_100_S_E" there are 5 parts, the dates are "S" and "E", and the
                    // Replace chain below leaves "7_100" as the account.
                    string start_date = ss[ss.Length - 2];
                    string end_date = ss[ss.Length - 1];
                    // The account is what remains after the prefix and both dates are removed, so
                    // it may itself contain '_'. Replace removes every occurrence, so an account
                    // text containing a date string would also lose that part.
                    string broker_acc = finm.Replace(ss[0] + "_", "").Replace("_" + start_date, "").Replace("_" + end_date, "");

                    // Page mode is switched on here whenever the prefix contains "Page". Nothing
                    // in this method ever switches it off again.
                    if (ss[0].Contains("Page"))
                    {
                        // This runs on the callback thread before the queued work, so the flag is
                        // already true when the delegate uses it for the header and scrolling
                        // decisions.
                        this.bPageMode = true;
                    }

                    // Everything below touches the grid and the row collection, so it is queued to
                    // the view's dispatcher. The local values file, broker_acc, start_date and
                    // end_date are captured for it.
                    parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                delegate
                {
                    try
                    {
                        // ChangePageMode is called first, before the account and date checks, so
                        // it runs even for a result that is then dropped.
                        parent.ChangePageMode();

                        // The result is shown only if the account and dates still match what the
                        // panel shows now. A result that arrives after the user has changed either
                        // is dropped silently, and only IsLoading is reset.
                        if (this.SelectTradingAccount.BrokerId + "-" + this.SelectTradingAccount.AccountId == broker_acc)
                        {
                            string now_start_date;
                            string now_end_date;
                            // The view's current dates are compared as plain strings with the
                            // parts taken from the file name, so both must use the same text form,
                            // such as the yyyyMMdd form that DoQuery sends.
                            now_start_date = parent.startdate;
                            now_end_date = parent.enddate;


                            // Both dates must match exactly. A result whose dates differ only in
                            // their text form is dropped just like one for another range.
                            if (now_start_date == start_date && now_end_date == end_date)
                            {
                                //檢視檔案
                                int headerCol = 0;
                                int lineCnt = 0;
                                // Stays null when the file has no data rows, which skips the
                                // scroll-into-view step for later pages.
                                QueryHistoryOrderDataViewModel topLine = null;

                                try
                                {
                                    // 🔧 STEP 4: 【核心解決方案】使用重试读取方式
                                    if (!TryReadWithRetry(file))
                                    {
                                            // 如果最终无法读取，可以给用户一个提示
                                            this.IsLoading = false;
                                            // The message box is modal on the UI thread. The
                                            // return then leaves the delegate at once, skipping
                                            // the column, binding, paging-button and scrolling
                                            // steps below.
                                            MessageBox.Show("档案读取失败，请重新查询");
                                            return; // 退出方法
                                    }

                                    // This is a second open of the file, with the same share mode
                                    // as the check. StreamReader given only a stream reads UTF-8
                                    // unless a byte order mark says otherwise.
                                    using (StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                                    {
                                        string sLine = null;

                                        // The whole file is read line by line on the UI thread, so
                                        // a large result keeps the panel busy until the last row
                                        // has been added.
                                        while ((sLine = sr.ReadLine()) != null)
                                        {
                                            // Lines starting with "**" are skipped. Lines starting
                                            // with a single "*" hold the comma-separated column
                                            // headers. All other lines are data rows.
                                            if (sLine.StartsWith("**"))
                                            {
                                                // Lines starting with "**" are tested first because
                                                // they also start with "*", and would otherwise be
                                                // read as a header line.
                                                continue;
                                            }
                                            else if (sLine.StartsWith("*"))
                                            {
                                                // Headers are applied only for a non-paged result or
                                                // for the first page, so later pages keep the
                                                // columns set by page 0.
                                                if (this.bPageMode == false || this.iPageIndex == 0)
                                                {
                                                    // Substring(1) drops only the leading '*'. For
                                                    // "*A,B,C", columns 0, 1 and 2 get the headers "A",
                                                    // "B" and "C" and become visible.
                                                    string[] Cols = sLine.Substring(1).Split(',');
                                                    for (int i = 0; i < Cols.Length; i++)
                                                    {
                                                        string strItemHeader = Cols[i];
                                                        // A header line with more fields than the grid has
                                                        // columns throws here. The inner catch logs it, and
                                                        // any rows added before that point stay in the list.
                                                        parent.myDataGrid.Columns[i].Header = strItemHeader;
                                                        parent.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                                        // Auto width lets each visible column size itself to
                                                        // fit both its header and its cells.
                                                        parent.myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                                    }
                                                    //上限49
                                                    for (int i = Cols.Length; i < parent.myDataGrid.Columns.Count - 1; i++)
                                                    {
                                                        //id nameが入っている
                                                        parent.myDataGrid.Columns[i].Width = new DataGridLength(0);
                                                        parent.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                                continue;
                                            }
                                            // Counts the data rows of this file only; header lines
                                            // and "**" lines are not counted. Its value decides
                                            // topLine and whether the next-page button stays
                                            // enabled.
                                            lineCnt++;
                                            string[] items;
                                            // Split treats every comma as a separator, with no
                                            // quoting. A field that contains a comma becomes two
                                            // fields and shifts every later field one place to the
                                            // right.
                                            items = sLine.Split(',');
                                            // headerCol ends up as the field count of the last
                                            // data row read. That count, not the header line,
                                            // decides which columns the loop after the file read
                                            // leaves visible.
                                            headerCol = items.Length;
                                            string strItem1 = "";
                                            // Rows shorter than 50 fields are padded with empty
                                            // strings. Fields after the 50th are ignored.
                                            if (items.Length >= 1)
                                            {
                                                // Split always returns at least one element, so this
                                                // branch is always taken. An empty line therefore
                                                // counts as a data row with one empty field and sets
                                                // headerCol to 1. For the row "a,b", strItem1 is
                                                // "a", strItem2 is "b", and strItem3 to strItem50
                                                // stay empty.
                                                strItem1 = items[0];
                                            }
                                            string strItem2 = "";
                                            if (items.Length > 1)
                                            {
                                                strItem2 = items[1];
                                            }
                                            string strItem3 = "";
                                            if (items.Length > 2)
                                            {
                                                strItem3 = items[2];
                                            }
                                            string strItem4 = "";
                                            if (items.Length > 3)
                                            {
                                                strItem4 = items[3];
                                            }
                                            string strItem5 = "";
                                            if (items.Length > 4)
                                            {
                                                strItem5 = items[4];
                                            }
                                            string strItem6 = "";
                                            if (items.Length > 5)
                                            {
                                                strItem6 = items[5];
                                            }
                                            string strItem7 = "";
                                            if (items.Length > 6)
                                            {
                                                strItem7 = items[6];
                                            }
                                            string strItem8 = "";
                                            if (items.Length > 7)
                                            {
                                                strItem8 = items[7];
                                            }
                                            string strItem9 = "";
                                            if (items.Length > 8)
                                            {
                                                strItem9 = items[8];
                                            }
                                            string strItem10 = "";
                                            if (items.Length > 9)
                                            {
                                                strItem10 = items[9];
                                            }
                                            string strItem11 = "";
                                            if (items.Length > 10)
                                            {
                                                strItem11 = items[10];
                                            }
                                            string strItem12 = "";
                                            if (items.Length > 11)
                                            {
                                                strItem12 = items[11];
                                            }
                                            string strItem13 = "";
                                            if (items.Length > 12)
                                            {
                                                strItem13 = items[12];
                                            }
                                            string strItem14 = "";
                                            if (items.Length > 13)
                                            {
                                                strItem14 = items[13];
                                            }
                                            string strItem15 = "";
                                            if (items.Length > 14)
                                            {
                                                strItem15 = items[14];
                                            }
                                            string strItem16 = "";
                                            if (items.Length > 15)
                                            {
                                                strItem16 = items[15];
                                            }

                                            // Fields 17 to 21 follow the same rule. A row with
                                            // exactly 16 fields leaves all of them, and every
                                            // later field, as empty strings.
                                            string strItem17 = "";
                                            if (items.Length > 16)
                                            {
                                                strItem17 = items[16];
                                            }
                                            string strItem18 = "";
                                            if (items.Length > 17)
                                            {
                                                strItem18 = items[17];
                                            }
                                            string strItem19 = "";
                                            if (items.Length > 18)
                                            {
                                                strItem19 = items[18];
                                            }
                                            string strItem20 = "";
                                            if (items.Length > 19)
                                            {
                                                strItem20 = items[19];
                                            }
                                            string strItem21 = "";
                                            if (items.Length > 20)
                                            {
                                                strItem21 = items[20];
                                            }

                                            string strItem22 = "";
                                            if (items.Length > 21)
                                            {
                                                strItem22 = items[21];
                                            }
                                            string strItem23 = "";
                                            if (items.Length > 22)
                                            {
                                                strItem23 = items[22];
                                            }
                                            string strItem24 = "";
                                            if (items.Length > 23)
                                            {
                                                strItem24 = items[23];
                                            }
                                            string strItem25 = "";
                                            if (items.Length > 24)
                                            {
                                                strItem25 = items[24];
                                            }
                                            string strItem26 = "";
                                            if (items.Length > 25)
                                            {
                                                strItem26 = items[25];
                                            }

                                            string strItem27 = "";
                                            if (items.Length > 26)
                                            {
                                                strItem27 = items[26];
                                            }
                                            string strItem28 = "";
                                            if (items.Length > 27)
                                            {
                                                strItem28 = items[27];
                                            }
                                            string strItem29 = "";
                                            if (items.Length > 28)
                                            {
                                                strItem29 = items[28];
                                            }
                                            string strItem30 = "";
                                            if (items.Length > 29)
                                            {
                                                strItem30 = items[29];
                                            }
                                            string strItem31 = "";
                                            if (items.Length > 30)
                                            {
                                                strItem31 = items[30];
                                            }

                                            string strItem32 = "";
                                            if (items.Length > 31)
                                            {
                                                strItem32 = items[31];
                                            }
                                            string strItem33 = "";
                                            if (items.Length > 32)
                                            {
                                                strItem33 = items[32];
                                            }
                                            string strItem34 = "";
                                            if (items.Length > 33)
                                            {
                                                strItem34 = items[33];
                                            }
                                            string strItem35 = "";
                                            if (items.Length > 34)
                                            {
                                                strItem35 = items[34];
                                            }
                                            string strItem36 = "";
                                            if (items.Length > 35)
                                            {
                                                strItem36 = items[35];
                                            }

                                            // An empty default never triggers the number
                                            // formatting below, because it has no '.' and does not
                                            // end in "00". Padding alone therefore never
                                            // right-aligns a column.
                                            string strItem37 = "";
                                            if (items.Length > 36)
                                            {
                                                strItem37 = items[36];
                                            }
                                            string strItem38 = "";
                                            if (items.Length > 37)
                                            {
                                                strItem38 = items[37];
                                            }
                                            string strItem39 = "";
                                            if (items.Length > 38)
                                            {
                                                strItem39 = items[38];
                                            }
                                            string strItem40 = "";
                                            if (items.Length > 39)
                                            {
                                                strItem40 = items[39];
                                            }
                                            string strItem41 = "";
                                            if (items.Length > 40)
                                            {
                                                strItem41 = items[40];
                                            }

                                            string strItem42 = "";
                                            if (items.Length > 41)
                                            {
                                                strItem42 = items[41];
                                            }
                                            string strItem43 = "";
                                            if (items.Length > 42)
                                            {
                                                strItem43 = items[42];
                                            }
                                            string strItem44 = "";
                                            if (items.Length > 43)
                                            {
                                                strItem44 = items[43];
                                            }
                                            string strItem45 = "";
                                            if (items.Length > 44)
                                            {
                                                strItem45 = items[44];
                                            }
                                            string strItem46 = "";
                                            if (items.Length > 45)
                                            {
                                                strItem46 = items[45];
                                            }

                                            string strItem47 = "";
                                            if (items.Length > 46)
                                            {
                                                strItem47 = items[46];
                                            }
                                            string strItem48 = "";
                                            if (items.Length > 47)
                                            {
                                                strItem48 = items[47];
                                            }
                                            string strItem49 = "";
                                            if (items.Length > 48)
                                            {
                                                strItem49 = items[48];
                                            }
                                            // strItem50 takes items[49]. Fields from items[50] on
                                            // are not stored, but headerCol still counts them, so
                                            // a 60-field row makes headerCol 60 and leaves every
                                            // grid column visible afterwards.
                                            string strItem50 = "";
                                            if (items.Length > 49)
                                            {
                                                strItem50 = items[49];
                                            }
                                            // The style is looked up again for every data row. If
                                            // the lookup gives anything that is not a Style, the
                                            // as cast yields null, and any column matched below
                                            // gets a null CellStyle.
                                            Style _RightAlignedCellStyle = Func.GetResource("RightAlignedCellStyle", null) as Style;

                                            //対象列に対して右寄せする
                                            if (strItem1.IndexOf('.') > 0 && strItem1.EndsWith("00"))
                                            {
                                                {
                                                    // A field qualifies when it has a '.' after at least
                                                    // one character and ends with "00". "12.3400"
                                                    // qualifies. ".500" does not, because its '.' is at
                                                    // index 0, and "12.34" does not, because it ends in
                                                    // "34".
                                                    decimal decItem1 = 0.0M;
                                                    // TryParse uses the current culture. When parsing
                                                    // fails, as with "AB.00", the text is kept
                                                    // unchanged, but the column still gets the
                                                    // right-aligned style below.
                                                    if (decimal.TryParse(strItem1, out decItem1))
                                                    {
                                                        // Only a parsed value is replaced, by the text of
                                                        // whatever Util.Normalize returns for it. The row
                                                        // object receives this replaced text rather than the
                                                        // text from the file.
                                                        strItem1 = Util.Normalize(decItem1).ToString();
                                                    }
                                                }
                                                // The right-aligned style is set on the whole column
                                                // once any row matches, and it is never removed for
                                                // later rows or later queries.
                                                parent.myDataGrid.Columns[0].CellStyle = _RightAlignedCellStyle;
                                            }
                                            // Each of the 50 fields is checked on its own, so a
                                            // single row can right-align several columns at once.
                                            if (strItem2.IndexOf('.') > 0 && strItem2.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem2 = 0.0M;
                                                    if (decimal.TryParse(strItem2, out decItem2))
                                                    {
                                                        strItem2 = Util.Normalize(decItem2).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[1].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem3.IndexOf('.') > 0 && strItem3.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem3 = 0.0M;
                                                    if (decimal.TryParse(strItem3, out decItem3))
                                                    {
                                                        strItem3 = Util.Normalize(decItem3).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[2].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem4.IndexOf('.') > 0 && strItem4.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem4 = 0.0M;
                                                    if (decimal.TryParse(strItem4, out decItem4))
                                                    {
                                                        strItem4 = Util.Normalize(decItem4).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[3].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem5.IndexOf('.') > 0 && strItem5.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem5 = 0.0M;
                                                    if (decimal.TryParse(strItem5, out decItem5))
                                                    {
                                                        strItem5 = Util.Normalize(decItem5).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[4].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem6.IndexOf('.') > 0 && strItem6.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem6 = 0.0M;
                                                    if (decimal.TryParse(strItem6, out decItem6))
                                                    {
                                                        strItem6 = Util.Normalize(decItem6).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[5].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem7.IndexOf('.') > 0 && strItem7.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem7 = 0.0M;
                                                    if (decimal.TryParse(strItem7, out decItem7))
                                                    {
                                                        strItem7 = Util.Normalize(decItem7).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[6].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem8.IndexOf('.') > 0 && strItem8.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem8 = 0.0M;
                                                    if (decimal.TryParse(strItem8, out decItem8))
                                                    {
                                                        strItem8 = Util.Normalize(decItem8).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[7].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem9.IndexOf('.') > 0 && strItem9.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem9 = 0.0M;
                                                    if (decimal.TryParse(strItem9, out decItem9))
                                                    {
                                                        strItem9 = Util.Normalize(decItem9).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[8].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem10.IndexOf('.') > 0 && strItem10.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem10 = 0.0M;
                                                    if (decimal.TryParse(strItem10, out decItem10))
                                                    {
                                                        strItem10 = Util.Normalize(decItem10).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[9].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem11.IndexOf('.') > 0 && strItem11.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem11 = 0.0M;
                                                    if (decimal.TryParse(strItem11, out decItem11))
                                                    {
                                                        strItem11 = Util.Normalize(decItem11).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[10].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem12.IndexOf('.') > 0 && strItem12.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem12 = 0.0M;
                                                    if (decimal.TryParse(strItem12, out decItem12))
                                                    {
                                                        strItem12 = Util.Normalize(decItem12).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[11].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem13.IndexOf('.') > 0 && strItem13.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem13 = 0.0M;
                                                    if (decimal.TryParse(strItem13, out decItem13))
                                                    {
                                                        strItem13 = Util.Normalize(decItem13).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[12].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem14.IndexOf('.') > 0 && strItem14.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem14 = 0.0M;
                                                    if (decimal.TryParse(strItem14, out decItem14))
                                                    {
                                                        strItem14 = Util.Normalize(decItem14).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[13].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem15.IndexOf('.') > 0 && strItem15.EndsWith("00"))
                                            {
                                                {
                                                decimal decItem15 = 0.0M;
                                                if (decimal.TryParse(strItem15, out decItem15))
                                                {
                                                    strItem15 = Util.Normalize(decItem15).ToString();
                                                }
                                            }
                                            parent.myDataGrid.Columns[14].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem16.IndexOf('.') > 0 && strItem16.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem16 = 0.0M;
                                                    if (decimal.TryParse(strItem16, out decItem16))
                                                    {
                                                        strItem16 = Util.Normalize(decItem16).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[15].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem17.IndexOf('.') > 0 && strItem17.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem17 = 0.0M;
                                                    if (decimal.TryParse(strItem17, out decItem17))
                                                    {
                                                        strItem17 = Util.Normalize(decItem17).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[16].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem18.IndexOf('.') > 0 && strItem18.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem18 = 0.0M;
                                                    if (decimal.TryParse(strItem18, out decItem18))
                                                    {
                                                        strItem18 = Util.Normalize(decItem18).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[17].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem19.IndexOf('.') > 0 && strItem19.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem19 = 0.0M;
                                                    if (decimal.TryParse(strItem19, out decItem19))
                                                    {
                                                        strItem19 = Util.Normalize(decItem19).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[18].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem20.IndexOf('.') > 0 && strItem20.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem20 = 0.0M;
                                                    if (decimal.TryParse(strItem20, out decItem20))
                                                    {
                                                        strItem20 = Util.Normalize(decItem20).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[19].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem21.IndexOf('.') > 0 && strItem21.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem21 = 0.0M;
                                                    if (decimal.TryParse(strItem21, out decItem21))
                                                    {
                                                        strItem21 = Util.Normalize(decItem21).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[20].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem22.IndexOf('.') > 0 && strItem22.EndsWith("00"))
                                            {
                                                {
                                                decimal decItem22 = 0.0M;
                                                if (decimal.TryParse(strItem22, out decItem22))
                                                {
                                                    strItem22 = Util.Normalize(decItem22).ToString();
                                                }
                                            }
                                            parent.myDataGrid.Columns[21].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem23.IndexOf('.') > 0 && strItem23.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem23 = 0.0M;
                                                    if (decimal.TryParse(strItem23, out decItem23))
                                                    {
                                                        strItem23 = Util.Normalize(decItem23).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[22].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem24.IndexOf('.') > 0 && strItem24.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem24 = 0.0M;
                                                    if (decimal.TryParse(strItem24, out decItem24))
                                                    {
                                                        strItem24 = Util.Normalize(decItem24).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[23].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem25.IndexOf('.') > 0 && strItem25.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem25 = 0.0M;
                                                    if (decimal.TryParse(strItem25, out decItem25))
                                                    {
                                                        strItem25 = Util.Normalize(decItem25).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[24].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem26.IndexOf('.') > 0 && strItem26.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem26 = 0.0M;
                                                    if (decimal.TryParse(strItem26, out decItem26))
                                                    {
                                                        strItem26 = Util.Normalize(decItem26).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[25].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem27.IndexOf('.') > 0 && strItem27.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem27 = 0.0M;
                                                    if (decimal.TryParse(strItem27, out decItem27))
                                                    {
                                                        strItem27 = Util.Normalize(decItem27).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[26].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem28.IndexOf('.') > 0 && strItem28.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem28 = 0.0M;
                                                    if (decimal.TryParse(strItem28, out decItem28))
                                                    {
                                                        strItem28 = Util.Normalize(decItem28).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[27].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem29.IndexOf('.') > 0 && strItem29.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem29 = 0.0M;
                                                    if (decimal.TryParse(strItem29, out decItem29))
                                                    {
                                                        strItem29 = Util.Normalize(decItem29).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[28].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem30.IndexOf('.') > 0 && strItem30.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem30 = 0.0M;
                                                    if (decimal.TryParse(strItem30, out decItem30))
                                                    {
                                                        strItem30 = Util.Normalize(decItem30).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[29].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem31.IndexOf('.') > 0 && strItem31.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem31 = 0.0M;
                                                    if (decimal.TryParse(strItem31, out decItem31))
                                                    {
                                                        strItem31 = Util.Normalize(decItem31).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[30].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem32.IndexOf('.') > 0 && strItem32.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem32 = 0.0M;
                                                    if (decimal.TryParse(strItem32, out decItem32))
                                                    {
                                                        strItem32 = Util.Normalize(decItem32).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[31].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem33.IndexOf('.') > 0 && strItem33.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem33 = 0.0M;
                                                    if (decimal.TryParse(strItem33, out decItem33))
                                                    {
                                                        strItem33 = Util.Normalize(decItem33).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[32].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem34.IndexOf('.') > 0 && strItem34.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem34 = 0.0M;
                                                    if (decimal.TryParse(strItem34, out decItem34))
                                                    {
                                                        strItem34 = Util.Normalize(decItem34).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[33].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem35.IndexOf('.') > 0 && strItem35.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem35 = 0.0M;
                                                    if (decimal.TryParse(strItem35, out decItem35))
                                                    {
                                                        strItem35 = Util.Normalize(decItem35).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[34].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem36.IndexOf('.') > 0 && strItem36.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem36 = 0.0M;
                                                    if (decimal.TryParse(strItem36, out decItem36))
                                                    {
                                                        strItem36 = Util.Normalize(decItem36).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[35].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem37.IndexOf('.') > 0 && strItem37.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem37 = 0.0M;
                                                    if (decimal.TryParse(strItem37, out decItem37))
                                                    {
                                                        strItem37 = Util.Normalize(decItem37).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[36].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem38.IndexOf('.') > 0 && strItem38.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem38 = 0.0M;
                                                    if (decimal.TryParse(strItem38, out decItem38))
                                                    {
                                                        strItem38 = Util.Normalize(decItem38).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[37].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem39.IndexOf('.') > 0 && strItem39.EndsWith("00"))
                                            {
                                                {
                                                decimal decItem39 = 0.0M;
                                                if (decimal.TryParse(strItem39, out decItem39))
                                                {
                                                    strItem39 = Util.Normalize(decItem39).ToString();
                                                }
                                            }
                                            parent.myDataGrid.Columns[38].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem40.IndexOf('.') > 0 && strItem40.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem40 = 0.0M;
                                                    if (decimal.TryParse(strItem40, out decItem40))
                                                    {
                                                        strItem40 = Util.Normalize(decItem40).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[39].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem41.IndexOf('.') > 0 && strItem41.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem41 = 0.0M;
                                                    if (decimal.TryParse(strItem41, out decItem41))
                                                    {
                                                        strItem41 = Util.Normalize(decItem41).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[40].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem42.IndexOf('.') > 0 && strItem42.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem42 = 0.0M;
                                                    if (decimal.TryParse(strItem42, out decItem42))
                                                    {
                                                        strItem42 = Util.Normalize(decItem42).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[41].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem43.IndexOf('.') > 0 && strItem43.EndsWith("00"))
                                            {
                                                {
                                                decimal decItem43 = 0.0M;
                                                if (decimal.TryParse(strItem43, out decItem43))
                                                {
                                                    strItem43 = Util.Normalize(decItem43).ToString();
                                                }
                                            }
                                            parent.myDataGrid.Columns[42].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem44.IndexOf('.') > 0 && strItem44.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem44 = 0.0M;
                                                    if (decimal.TryParse(strItem44, out decItem44))
                                                    {
                                                        strItem44 = Util.Normalize(decItem44).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[43].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem45.IndexOf('.') > 0 && strItem45.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem45 = 0.0M;
                                                    if (decimal.TryParse(strItem45, out decItem45))
                                                    {
                                                        strItem45 = Util.Normalize(decItem45).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[44].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem46.IndexOf('.') > 0 && strItem46.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem46 = 0.0M;
                                                    if (decimal.TryParse(strItem46, out decItem46))
                                                    {
                                                        strItem46 = Util.Normalize(decItem46).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[45].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem47.IndexOf('.') > 0 && strItem47.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem47 = 0.0M;
                                                    if (decimal.TryParse(strItem47, out decItem47))
                                                    {
                                                        strItem47 = Util.Normalize(decItem47).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[46].CellStyle = _RightAlignedCellStyle;
                                            }
                                            if (strItem48.IndexOf('.') > 0 && strItem48.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem48 = 0.0M;
                                                    if (decimal.TryParse(strItem48, out decItem48))
                                                    {
                                                        strItem48 = Util.Normalize(decItem48).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[47].CellStyle = _RightAlignedCellStyle;
                                            }

                                            if (strItem49.IndexOf('.') > 0 && strItem49.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem49 = 0.0M;
                                                    if (decimal.TryParse(strItem49, out decItem49))
                                                    {
                                                        strItem49 = Util.Normalize(decItem49).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[48].CellStyle = _RightAlignedCellStyle;
                                            }
                                            // Columns[49] is the fiftieth column. Formatting a
                                            // matching last field therefore requires the grid to
                                            // have at least 50 columns; with fewer, this indexer
                                            // throws and the inner catch stops the read.
                                            if (strItem50.IndexOf('.') > 0 && strItem50.EndsWith("00"))
                                            {
                                                {
                                                    decimal decItem50 = 0.0M;
                                                    if (decimal.TryParse(strItem50, out decItem50))
                                                    {
                                                        strItem50 = Util.Normalize(decItem50).ToString();
                                                    }
                                                }
                                                parent.myDataGrid.Columns[49].CellStyle = _RightAlignedCellStyle;
                                            }

                                            //ヘッダー保持
                                            QueryHistoryOrderDataViewModel Model = new QueryHistoryOrderDataViewModel(broker_acc,
                                                strItem1, strItem2, strItem3, strItem4, strItem5, strItem6, strItem7, strItem8, strItem9, strItem10,
                                                strItem11, strItem12, strItem13, strItem14, strItem15, strItem16, strItem17, strItem18, strItem19, strItem20,
                                                strItem21, strItem22, strItem23, strItem24, strItem25, strItem26, strItem27, strItem28, strItem29, strItem30,
                                                strItem31, strItem32, strItem33, strItem34, strItem35, strItem36, strItem37, strItem38, strItem39, strItem40,
                                                strItem41, strItem42, strItem43, strItem44, strItem45, strItem46, strItem47, strItem48, strItem49, strItem50);

                                            // When the grid is already bound, as on later pages,
                                            // each Add shows up in the grid at once. Otherwise the
                                            // rows collect here until ItemsSource is set after the
                                            // read.
                                            listQueryHistoryOrderDataGrid.Add(Model);
                                            // topLine is the first data row of this file. On later
                                            // pages it is the row scrolled into view, so the new
                                            // page starts at the top of the view.
                                            if (lineCnt == 1)
                                            {
                                                // Only the first data row of each file is kept,
                                                // since lineCnt equals 1 only once per call.
                                                topLine = Model;
                                            }
                                        }
                                        sr.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A read or parse failure is logged and the method carries on.
                                    // Rows added before the failure are still bound and shown, and
                                    // the paging steps below use the counts reached so far.
                                    Logger.Exception(this, ex);
                                }
                                // Column visibility is recomputed from headerCol for a non-paged
                                // result or page 0. This overrides what the header line set. With
                                // no data rows headerCol is 0, so all columns collapse.
                                if (this.bPageMode == false || this.iPageIndex == 0)
                                {
                                    // For example, with 51 columns and headerCol 10, columns 0 to
                                    // 9 become visible and columns 10 to 50 collapse. Unlike the
                                    // header loop, this one includes the last column but leaves
                                    // all widths as they were.
                                    for (int i = 0; i < parent.myDataGrid.Columns.Count; i++)
                                    {
                                        if (i < headerCol)
                                        {
                                            parent.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            parent.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }

                                // ItemsSource is assigned only when it is empty. A non-paged query
                                // nulls it in DoQuery, and later pages keep it and simply add rows
                                // to the same collection.
                                if (parent.myDataGrid.ItemsSource == null)
                                {
                                    // When DoQuery unbound the grid, binding happens only after
                                    // all rows have been added, so the grid builds its rows once
                                    // from the full collection.
                                    parent.myDataGrid.ItemsSource = this.listQueryHistoryOrderDataGrid;
                                }

                                if (listQueryHistoryOrderDataGrid.Count > 0)
                                {
                                    // Column headers are switched on once the collection holds at
                                    // least one row, counting rows from earlier pages. This code
                                    // never switches them off again.
                                    parent.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                                }

                                // The next-page button is enabled only when this file had at least
                                // one data row. An empty page means there is nothing further to
                                // fetch.
                                if (lineCnt > 0)
                                {
                                    // The decision rests on this file alone. With page mode on, an
                                    // empty later page disables the button even though earlier
                                    // rows remain in the grid.
                                    parent.btn_down.IsEnabled = true;
                                }
                                else
                                {
                                    parent.btn_down.IsEnabled = false;
                                }

                                if (!this.bPageMode || this.iPageIndex == 0)
                                {
                                    // This reaches the grid's internal ScrollViewer through its
                                    // first visual child, to jump back to the top for a fresh
                                    // query or page 0.
                                    var decorator = VisualTreeHelper.GetChild(parent.myDataGrid, 0) as Decorator;
                                    // The cast relies on the grid's template having a Decorator as
                                    // its first visual child, with a ScrollViewer inside it. If
                                    // the grid has no visual children yet, GetChild throws and the
                                    // outer catch logs it.
                                    if (decorator != null)
                                        (decorator.Child as ScrollViewer).ScrollToTop();
                                }
                                else if (this.iPageIndex > 0 && topLine != null)
                                {
                                    //一ページ次へ
                                    if (listQueryHistoryOrderDataGrid.Contains(topLine))
                                    {
                                        parent.myDataGrid.ScrollIntoView(topLine);
                                    }
                                }
                            }
                        }
                        // IsLoading is reset here for both shown and dropped results. If an
                        // exception is thrown above this line, the reset is skipped and IsLoading
                        // stays true.
                        IsLoading = false;
                    }
                    catch (Exception ex)
                    {
                        // A null SelectTradingAccount, for example after the account list was
                        // emptied, throws at the account check and ends up here.
                        Logger.Exception(this, ex);
                    }
                }));
                    }
                }
        }

        /// <summary>
        /// Prefixes the class name so these entries can be told apart in the module's shared log,
        /// and passes bIsException through unchanged.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryHistoryOrderModule.WriteLog(string.Format("[QueryHistoryOrderViewModel]{0}", strMsg),bIsException);
        }

        /// <summary>
        /// Checks that the result file can be opened before ShowDataFromFile reads it again with the
        /// same share mode. It makes up to 10 attempts and waits 500 ms only when the file is
        /// locked by another process, so the longest wait is about 10 × 500 ms = 5 s. Any other
        /// error also uses up an attempt but retries at once. The caller runs on the dispatcher, so
        /// the UI thread is blocked while this waits.
        /// </summary>
        private bool TryReadWithRetry(string filePath)
        {
            const int maxAttempts = 10;//最多嘗試 10次
            const int retryDelayMilliseconds = 500; // 每次嘗試之間等待 500 毫秒（0.5 秒）
            int currentAttempt = 0;//嘗試的計數器，用來記錄「現在已經試到第幾次了」。

            // Logs the path before the first attempt. Each failed attempt below adds its own
            // entry.
            Logger.Debug(this, "[TryReadWithRetry] 開始嘗試讀取檔案: " + filePath);

            // currentAttempt grows by one on every failure of any kind, so the loop runs at most
            // 10 times. A success returns from inside the loop.
            while (currentAttempt < maxAttempts)
            {
                try
                {
                    // FileShare.ReadWrite lets the open succeed while the writer still holds the
                    // file open for writing. A narrower share mode would fail for as long as the
                    // service keeps the file open.
                    using (FileStream fs = new FileStream(
                        filePath,                // 被讀取的檔案路徑
                        FileMode.Open,           // 如果檔案存在就打開，否則拋出例外
                        FileAccess.Read,         // 只請求讀取權限
                        FileShare.ReadWrite))    // 🎯 允许其他进程同时读写 (关键！！！)
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // The content is read only to prove the file is readable and to log its
                        // start. The rows are parsed later from a second, separate open of the
                        // file.
                        string content = sr.ReadToEnd();

                        Logger.Debug(this, "成功讀取檔案內容 (部分展示):");
                        // Only the first 200 characters are logged. A 50-character file is logged
                        // whole, while a 10,000-character file is cut to its first 200 characters.
                        Logger.Debug(this, content.Substring(0, Math.Min(content.Length, 200))); // 只记录开头部分
                        return true; // 返回 true 表示读取成功，告诉调用者
                    }
                }
                catch (IOException ioEx)
                {
                    // A lock is recognised either by the localised message text or by native error
                    // 32, which Windows returns when another process is using the file. Only this
                    // case sleeps before the next attempt.
                    if (ioEx.Message.Contains("正由另一进程使用") || ioEx.InnerException is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)ioEx.InnerException).NativeErrorCode == 32)
                    {
                        // 这是一个预期的错误：文件被其他进程独占
                        currentAttempt++;
                        // The message uses the count after the increment, so the first lock
                        // failure logs attempt 1.
                        Logger.Debug(this, $"第 {currentAttempt} 次嘗試失敗：檔案被鎖定。等待 {retryDelayMilliseconds} 毫秒後重試...");
                        // Ten lock failures in a row give ten waits of 500 ms, the last of them
                        // just before the loop condition ends the loop.
                        System.Threading.Thread.Sleep(retryDelayMilliseconds);
                    }
                    else
                    {
                        // A non-lock I/O error, such as the file having vanished, still counts as
                        // an attempt, so ten of them end the loop almost at once.
                        currentAttempt++;
                        // FileNotFoundException and DirectoryNotFoundException derive from
                        // IOException. A missing file therefore lands here, unless its message
                        // matches the lock text.
                        Logger.Debug(this, "讀取檔案時發生非鎖定錯誤: " + ioEx.Message);
                    }
                }
                catch (Exception ex)
                {
                    // 捕获其他意外的错误
                    currentAttempt++;
                    // Errors that are not an IOException, such as UnauthorizedAccessException when
                    // access is denied, are counted the same way, without waiting.
                    Logger.Debug(this, "發生未預期的錯誤: " + ex.Message);
                }
            }
            // With the constants above this logs 10 × 500 / 1000 = 5 seconds, whatever time was
            // actually spent.
            Logger.Debug(this, $"無法在 {maxAttempts * retryDelayMilliseconds / 1000} 秒內讀取檔案，放棄操作。");
            // Returning false makes ShowDataFromFile clear IsLoading, show its message box and
            // stop before opening the file a second time.
            return false; // 超过最大重试次数，仍然失败
        }
    }
}
