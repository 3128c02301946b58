/*
 * Drives a query screen that requests one trading account's records for a date range from the
 * order service and loads the returned comma-separated file into the view's grid. SetServiceEvents
 * subscribes to the service and fills the account list, and choosing an account sets
 * SelectTradingAccount. DoQuery sends a request tagged with this instance's hash, and
 * OnGeneralQueryReturn keeps only replies with that tag, then either shows an error dialog or
 * passes the file path to ShowDataFromFile. ShowDataFromFile checks the file name against the
 * current account and dates and fills the grid on the view's Dispatcher. The parent view must be
 * assigned before any of this runs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using QueryDeliver.Views;
using System.Threading;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using System.Runtime.CompilerServices;
using I4Framework;

namespace QueryDeliver.ViewModels
{
    /// <summary>
    /// Holds the state that query sending and result loading share: the request tag, the paging
    /// counters, the query kind, and flags that are raised when a query goes out and lowered when
    /// its file is accepted.
    /// </summary>
    public class QueryDeliverViewModel : ViewModelBase
    {
        /// <summary>
        /// The view whose Dispatcher, date pickers, grid and download button this class drives
        /// directly. Every path that touches the UI dereferences it, so it must be set before
        /// SetServiceEvents or any change of SelectAccountIndex; otherwise those paths throw
        /// NullReferenceException.
        /// </summary>
        public QueryDeliverView parent;
        /// <summary>
        /// Zero-based page sent as PAGEIDX. In page mode, index 0 counts as the first page: only
        /// then are headers rewritten, columns re-shown and the grid scrolled to the top. Later
        /// pages append rows and scroll to their first new record instead.
        /// </summary>
        public int iPageIndex = 0;
        /// <summary>
        /// Rows requested per page, sent as PAGECNT; with the default value the parameter reads
        /// PAGECNT=50.
        /// </summary>
        public int iPageCount = 50;
        /// <summary>
        /// Raised again by the SelectAccountIndex setter every time the selected account changes.
        /// </summary>
        public bool needSetHeader = true;
        /// <summary>
        /// When false, DoQuery detaches and empties the grid before each request. ShowDataFromFile
        /// turns it on whenever the first underscore part of the result file name contains Page,
        /// and nothing in this class turns it back off.
        /// </summary>
        public bool bPageMode;
        /// <summary>
        /// Chooses the request in DoQuery: 1 sends the query named QueryDeliver and raises
        /// isQueryStatement, 2 sends QueryStatement and raises isQueryDeliver, and any other value
        /// sends nothing. ShowDataFromFile lowers isQueryStatement when the value is 1 and
        /// isQueryDeliver otherwise.
        /// </summary>
        public int m_type = 1; //對帳單
        /// <summary>
        /// These flags are raised by DoQuery when a request goes out. ShowDataFromFile lowers them
        /// only after a returned file passes the account and date checks, so a flag left true marks
        /// a request whose matching result has not been loaded.
        /// </summary>
        public bool isQueryStatement = false;
        public bool isQueryDeliver = false;
        /// <summary>
        /// Request tag captured once in the constructor. DoQuery passes it as the reference of each
        /// GeneralQuery, and OnGeneralQueryReturn drops replies whose index differs, so several
        /// instances sharing the one order service each keep only their own results.
        /// </summary>
        private int selfHash;

        /// <summary>
        /// Row collection shown by the grid. ShowDataFromFile attaches it by assigning ItemsSource
        /// whenever the grid is detached. DoQuery and paging clear or append to this same instance
        /// in place rather than replacing it.
        /// </summary>
        public ObservableCollection<QueryDeliverDataViewModel> listQueryDeliverDataGrid
        {
            get { return _listquerydeliverdatagrid; }
            set
            {
                if (_listquerydeliverdatagrid == value)
                    return;
                _listquerydeliverdatagrid = value;
                OnPropertyChanged(nameof(listQueryDeliverDataGrid));
            }
        }

        /// <summary>
        /// Holds one ComboBoxItem per distinct display name, with the TradingAccount stored in Tag.
        /// OnAccountUpdate assigns a fresh collection on each update instead of clearing the old
        /// one.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listAccount = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get => _listAccount;
            set
            {
                if (_listAccount == value)
                    return;
                _listAccount = value;
                OnPropertyChanged(nameof(ListAccount));
            }
        }

        /// <summary>
        /// Backing field of listQueryDeliverDataGrid. Because it is public, writes made to it
        /// directly skip the property's equality check and its change notification.
        /// </summary>
        public ObservableCollection<QueryDeliverDataViewModel> _listquerydeliverdatagrid = new ObservableCollection<QueryDeliverDataViewModel>();


        /// <summary>
        /// The account the next query is sent for. It is derived from SelectAccountIndex and is
        /// null when no index is chosen or when the chosen item's Tag is not a TradingAccount.
        /// </summary>
        private Puzzle.Predefine.Domains.Services.Order.TradingAccount _SelectTradingAccount;
        public Puzzle.Predefine.Domains.Services.Order.TradingAccount SelectTradingAccount
        {
            get => _SelectTradingAccount;
            set
            {
                if (_SelectTradingAccount == value)
                    return;
                _SelectTradingAccount = value;
                OnPropertyChanged(nameof(SelectTradingAccount));
            }
        }

        /// <summary>
        /// -1 means no account is selected. While it stays -1, DoQuery does its clearing step and
        /// then returns without sending anything.
        /// </summary>
        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get
            {
                return _selectAccountIndex;
            }
            // The order of steps matters here. The index is stored and announced first, then the
            // matching ComboBoxItem's Tag is resolved into SelectTradingAccount, then a ClearData
            // call is queued on the view and needSetHeader is raised. For example, setting 0 when
            // the first item is tagged with account A makes A current, and setting -1 makes it
            // null. An index at or past ListAccount.Count throws ArgumentOutOfRangeException
            // before the clear is queued.
            set
            {
                if (_selectAccountIndex == value)
                    return;
                _selectAccountIndex = value;
                OnPropertyChanged(nameof(SelectAccountIndex));

                // Only non-negative indexes are looked up in ListAccount; every negative value is
                // treated like -1 and clears the account.
                if (SelectAccountIndex >= 0)
                {
                    var temp = this.ListAccount[SelectAccountIndex];
                    this.SelectTradingAccount = temp.Tag as Puzzle.Predefine.Domains.Services.Order.TradingAccount;
                }
                else
                {
                    this.SelectTradingAccount = null;
                }

                // BeginInvoke returns at once, so the view is cleared later on its own thread,
                // after the new selection is already visible to callers.
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    parent.ClearData();
                }));

                needSetHeader = true;
            }
        }
        private bool isLoading = false;
        /// <summary>
        /// Declared with new, so it hides the base class member of the same name. Code that holds
        /// this object as a ViewModelBase uses the base member, not this one. Here it is raised by
        /// DoQuery and lowered when an error reply arrives or when the dispatched loading step
        /// ends.
        /// </summary>
        public new bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }


        public QueryDeliverViewModel() : base()
        {
            // The hash is read once here, so the tag stays the same for the whole life of the
            // instance and matches every reply to requests it sent.
            selfHash = this.GetHashCode();
        }

        /// <summary>
        /// Subscribes both service events under a lock on the shared OrderService object, then
        /// loads accounts at once so the list fills without waiting for the first update event.
        /// Calling it twice without UnSetServiceEvents adds each handler twice, and every reply and
        /// update is then handled twice. Failures are logged and not rethrown.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                lock (QueryDeliverModule.OrderService)
                {
                    QueryDeliverModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
                    QueryDeliverModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    // Called while the lock is held, but the list is filled by work queued on the
                    // Dispatcher, so that filling runs after the lock has been released.
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SetServiceEvents:{ex}", true);
            }
        }

        /// <summary>
        /// Removes the same two handlers under the same lock. Removing a handler that was never
        /// added leaves an event unchanged, so a call with no earlier SetServiceEvents has no
        /// effect.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                lock (QueryDeliverModule.OrderService)
                {
                    QueryDeliverModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
                    QueryDeliverModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnSetServiceEvents:{ex}", true);
            }
        }

        /// <summary>
        /// Rebuilds the account list. The selection is reset, the list replaced and the service's
        /// accounts fetched on the calling thread; the filling loop runs later on the view's
        /// Dispatcher at ContextIdle priority. Simulator-group accounts are left out, and accounts
        /// are de-duplicated by display name, the first one winning. Example: real X (A), simulator
        /// Y (B), real X (C) yields one item X tagged A, and index 0 is then selected.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // Clearing the index before the list is swapped keeps the setter from indexing
                // into the new, still empty collection. With -1 it only nulls SelectTradingAccount
                // and queues a view clear.
                this.SelectAccountIndex = -1;
                this.ListAccount = new ObservableCollection<ComboBoxItem>();
                var list_acc = QueryDeliverModule.OrderService.GetTradingAccount();

                parent.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    foreach (var account in list_acc)
                    {
                        // Filtering happens on the Dispatcher pass, so list_acc is read there some
                        // time after it was fetched.
                        if (account.AccountGroupType != AccountGroupType.Simulator)
                        {
                            string display = account.DisplayName;
                            bool exit = false;
                            // Linear scan of the items already added, comparing each Content's
                            // text with this display name. A match skips the account, so a later
                            // account with a repeated name never appears.
                            foreach (ComboBoxItem combo in ListAccount)
                            {
                                if (combo.Content.ToString() == display)
                                {
                                    exit = true;
                                    break;
                                }
                            }
                            if (exit == false)
                            {
                                var combo = new ComboBoxItem();
                                combo.Tag = account;
                                combo.Content = display;
                                ListAccount.Add(combo);
                            }
                        }
                    }
                    // Choosing index 0 goes through the setter, so the first account becomes
                    // SelectTradingAccount and another view clear is queued. An empty list keeps
                    // -1, which was already set at the start, so the setter returns early.
                    if (ListAccount.Count > 0)
                    {
                        this.SelectAccountIndex = 0;
                    }
                    else
                    {
                        this.SelectAccountIndex = -1;
                    }
                }));
            }
            catch (Exception ex)
            {
                WriteLog($"OnAccountUpdate:{ex}", true);
            }
        }

        /// <summary>
        /// Sends one page request for the selected account and the view's date range; the result
        /// arrives later through OnGeneralQueryReturn. Outside page mode the grid is detached and
        /// its rows cleared first, even when no account is selected and nothing is sent.
        /// </summary>
        public void DoQuery()
        {
            try
            {
                if (!bPageMode)
                {
                    // Detaching ItemsSource before clearing lets ShowDataFromFile know it must
                    // reattach the collection, since it only assigns ItemsSource when it is null.
                    parent.myDataGrid.ItemsSource = null;
                    listQueryDeliverDataGrid.Clear();
                }

                if (SelectAccountIndex == -1)
                    return;
                this.IsLoading = true;

                // Both pickers must hold a date. Reading Value on an empty SelectedDate throws
                // InvalidOperationException, which the catch below logs.
                string start_date = parent.datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string end_date = parent.datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
                if (m_type == 1)
                {
                    isQueryStatement = true;
                    // Builds a query string such as START_DATE=S&END_DATE=E&PAGECNT=50&PAGEIDX=0,
                    // with dates in yyyyMMdd form. The account is sent as BrokerId-AccountId, the
                    // same form ShowDataFromFile later compares with the result file name.
                    string strParam = "START_DATE=" + start_date + "&END_DATE=" + end_date + "&PAGECNT=" + iPageCount.ToString() + "&PAGEIDX=" + iPageIndex.ToString();
                    int lPostRef = selfHash;
                    // The instance hash goes out as the reference so the reply can be matched back
                    // to this view model.
                    QueryDeliverModule.OrderService.GeneralQuery(lPostRef, "QueryDeliver", strParam, 1, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                    WriteLog("DoQuery QueryDeliver Param =" + strParam + ",Account=" + SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                }
                else if (m_type == 2)
                {
                    isQueryDeliver = true;
                    string strParam = "START_DATE=" + start_date + "&END_DATE=" + end_date + "&PAGECNT=" + iPageCount.ToString() + "&PAGEIDX=" + iPageIndex.ToString();
                    int lPostRef = selfHash;
                    QueryDeliverModule.OrderService.GeneralQuery(lPostRef, "QueryStatement", strParam, 1, SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                    WriteLog("DoQuery QueryStatement Param =" + strParam + ",Account=" + SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"DoQuery:{ex}", true);
            }
        }

        /// <summary>
        /// Handles replies for both query names. A reply is used only when its result is non-null
        /// and lIndex equals selfHash. A result starting with ERROR in any letter case becomes a
        /// dialog code; any other result is taken as a file path and passed on. Replies with other
        /// names are only logged.
        /// </summary>
        private void OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            try
            {
                WriteLog("OnGeneralQueryReturn:strQueryName=" + strQueryName);
                if (strQueryName == "QueryStatement")
                {
                    if (varQueryResult != null && lIndex == selfHash)
                    {
                        if (varQueryResult.ToString().ToUpper().StartsWith("ERROR"))
                        {
                            // In this branch the dialog is skipped when no account is selected,
                            // but IsLoading is still lowered.
                            if (this.SelectTradingAccount != null)
                            {
                                // The upper-cased text has every ERROR: removed, and its leading
                                // code picks the dialog: -300, -400, 0 and -500 give 14, 15, 16
                                // and 17, and anything else gives -1. For example, error:-400 x
                                // becomes -400 X and gives 15. ERROR-300 keeps its prefix because
                                // it lacks the colon, so it gives -1.
                                string strMessage = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                                int errorNotify = -1;
                                if (strMessage.StartsWith("-300"))
                                {
                                    errorNotify = 14;
                                }
                                else if (strMessage.StartsWith("-400"))
                                {
                                    errorNotify = 15;
                                }
                                else if (strMessage.StartsWith("0"))
                                {
                                    errorNotify = 16;
                                }
                                else if (strMessage.StartsWith("-500"))
                                {
                                    errorNotify = 17;
                                }
                                parent.ShowDialogWindow(errorNotify);
                            }
                            this.IsLoading = false;
                        }
                        else
                        {
                            // Non-error text is used as a path as it is; ShowDataFromFile ignores
                            // it unless a file exists there.
                            ShowDataFromFile(varQueryResult.ToString());
                        }
                    }
                }
                else if (strQueryName == "QueryDeliver")
                {
                    if (varQueryResult != null && lIndex == selfHash)
                    {
                        // Same decoding as the branch above, except that here the dialog is shown
                        // whether or not an account is selected.
                        if (varQueryResult.ToString().ToUpper().StartsWith("ERROR"))
                        {
                            string strMessage = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                            int errorNotify = -1;
                            if (strMessage.StartsWith("-300"))
                            {
                                errorNotify = 14;
                            }
                            else if (strMessage.StartsWith("-400"))
                            {
                                errorNotify = 15;
                            }
                            else if (strMessage.StartsWith("0"))
                            {
                                errorNotify = 16;
                            }
                            else if (strMessage.StartsWith("-500"))
                            {
                                errorNotify = 17;
                            }
                            parent.ShowDialogWindow(errorNotify);
                            this.IsLoading = false;
                        }
                        else
                        {
                            ShowDataFromFile(varQueryResult.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnGeneralQueryReturn:{ex}", true);
            }
        }

        /// <summary>
        /// Loads one result file into the grid. The name is parsed on the calling thread; the
        /// checks and the read run on the view's Dispatcher. The file is loaded only when its
        /// account matches the current selection and its dates equal the view's startdate and
        /// enddate, so a late reply for an earlier selection is dropped. A missing file, or a name
        /// with fewer than four underscore parts, is ignored.
        /// </summary>
        public void ShowDataFromFile(string file)
        {
            string start_date, end_date, broker_acc;
            try
            {
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Name parsing example: Page_B-A_S_E.txt loses its extension and splits into
                    // Page, B-A, S and E. The last two parts give start S and end E, and removing
                    // Page_, _S and _E leaves B-A. Because the account is recovered by removal
                    // rather than by position, an account part that itself contains underscores
                    // stays whole. Replace strips every occurrence of the extension text, not only
                    // the ending.
                    string trim_file_name = fileInfo.Name.Replace(fileInfo.Extension, "");
                    var info = trim_file_name.Split('_');
                    if (info.Length >= 4)
                    {
                        start_date = info[info.Length - 2];
                        end_date = info[info.Length - 1];
                        broker_acc = trim_file_name.Replace(info[0] + "_", "").Replace("_" + start_date, "").Replace("_" + end_date, "");
                        // Contains is case-sensitive and matches anywhere in the first part. This
                        // line only ever switches page mode on.
                        if (info[0].Contains("Page")) bPageMode = true;
                        parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // The view's page mode is refreshed before the account and date
                                // checks, so it happens even for a file that is then dropped.
                                parent.ChangePageMode();

                                // Requires SelectTradingAccount to be set. If the selection was
                                // cleared in the meantime, this throws, the catch below logs it,
                                // and IsLoading is still lowered afterwards.
                                if (this.SelectTradingAccount.BrokerId + "-" + this.SelectTradingAccount.AccountId == broker_acc)
                                {
                                    string start = parent.startdate;
                                    string end = parent.enddate;
                                    // Plain string equality: the view's startdate and enddate must
                                    // be written in the same form as the dates in the file name.
                                    if (start == start_date && end == end_date)
                                    {
                                        if (m_type == 1) isQueryStatement = false;
                                        else isQueryDeliver = false;
                                        int iColumns = 0;
                                        int iRecords = 0;
                                        QueryDeliverDataViewModel curData = null;
                                        // Waits until the file can be opened and read; on failure
                                        // the user is told with a message box and the rest is
                                        // skipped. The check runs on the Dispatcher thread, so its
                                        // pauses block that thread for up to about five seconds.
                                        if (!TryReadWithRetry(file))
                                        {
                                            this.IsLoading = false;
                                            MessageBox.Show("档案读取失败，请重新查询");
                                            return;
                                        }
                                        // The file is opened a second time here for parsing,
                                        // separately from the readability check.
                                        using (StreamReader reader = new StreamReader(file))
                                        {
                                            string line = null;
                                            while ((line = reader.ReadLine()) != null)
                                            {
                                                // The double-star test must come first, because such
                                                // lines also start with a single star and would
                                                // otherwise be taken as the header.
                                                if (line.StartsWith("**")) continue;
                                                if (line.StartsWith("*"))
                                                {
                                                    // Header line: the text after the star is split on
                                                    // commas, and name j labels grid column j, shown
                                                    // with auto width. On later pages in page mode the
                                                    // line is skipped so the first page's headers stay.
                                                    // A header with more names than the grid has columns
                                                    // throws when Columns is indexed, which ends the
                                                    // read through the catch below.
                                                    if (!bPageMode || iPageIndex == 0)
                                                    {
                                                        var field_names = line.Substring(1).Split(',');
                                                        for (int j = 0; j < field_names.Length; j++)
                                                        {
                                                            string _field = field_names[j];
                                                            parent.myDataGrid.Columns[j].Header = _field;
                                                            parent.myDataGrid.Columns[j].Visibility = Visibility.Visible;
                                                            parent.myDataGrid.Columns[j].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                                        }
                                                        // Columns past the named ones are hidden with zero
                                                        // width, up to but not including the grid's last
                                                        // column, which keeps its current state here.
                                                        for (int j = field_names.Length; j < parent.myDataGrid.Columns.Count - 1; j++)
                                                        {
                                                            parent.myDataGrid.Columns[j].Visibility = Visibility.Hidden;
                                                            parent.myDataGrid.Columns[j].Width = new DataGridLength(0);
                                                        }
                                                    }
                                                    continue;
                                                }
                                                // Every other line is a data row. iRecords counts
                                                // the rows of this file only, so in page mode it
                                                // counts this page, not the running total.
                                                iRecords += 1;

                                                // Fields are read by position from 0 to 49. A short
                                                // row leaves the missing ones as empty strings, and
                                                // fields past index 49 are ignored. Split gives
                                                // quotes no special meaning, so a comma inside a
                                                // value moves every later field by one place.
                                                string[] words = line.Split(',');
                                                // Overwritten by every row, so after the loop it
                                                // holds the field count of the last data row, and
                                                // that count then decides column visibility.
                                                iColumns = words.Length;
                                                string svrno = "";
                                                if (words.Length > 0) svrno = words[0];
                                                string trddate = "";
                                                if (words.Length > 1) trddate = words[1];
                                                string confirmdate = "";
                                                if (words.Length > 2) confirmdate = words[2];
                                                string bsno = "";
                                                if (words.Length > 3) bsno = words[3];
                                                string refno = "";
                                                if (words.Length > 4) refno = words[4];
                                                string treasureid = "";
                                                if (words.Length > 5) treasureid = words[5];
                                                string exchid = "";
                                                if (words.Length > 6) exchid = words[6];
                                                string commno = "";
                                                if (words.Length > 7) commno = words[7];
                                                string bs = "";
                                                if (words.Length > 8) bs = words[8];
                                                string settleflag = "";
                                                if (words.Length > 9) settleflag = words[9];
                                                string oc = "";
                                                if (words.Length > 10) oc = words[10];
                                                string initqty = "";
                                                if (words.Length > 11) initqty = words[11];
                                                string qty = "";
                                                if (words.Length > 12) qty = words[12];
                                                string orgprice = "";
                                                if (words.Length > 13) orgprice = words[13];
                                                string order_price = "";
                                                if (words.Length > 14) order_price = words[14];
                                                string match_price = "";
                                                if (words.Length > 15) match_price = words[15];
                                                string premium = "";
                                                if (words.Length > 16) premium = words[16];
                                                string act_premium = "";
                                                if (words.Length > 17) act_premium = words[17];
                                                string fee = "";
                                                if (words.Length > 18) fee = words[18];
                                                string tax = "";
                                                if (words.Length > 19) tax = words[19];
                                                string exchange_fee = "";
                                                if (words.Length > 20) exchange_fee = words[20];
                                                string delivery_fee = "";
                                                if (words.Length > 21) delivery_fee = words[21];
                                                string net_amount = "";
                                                if (words.Length > 22) net_amount = words[22];
                                                string profit_amount = "";
                                                if (words.Length > 23) profit_amount = words[23];
                                                string profit_point = "";
                                                if (words.Length > 24) profit_point = words[24];
                                                string account_amount = "";
                                                if (words.Length > 25) account_amount = words[25];
                                                string curr_amount = "";
                                                if (words.Length > 26) curr_amount = words[26];
                                                string deliver_balance = "";
                                                if (words.Length > 27) deliver_balance = words[27];
                                                string beginqty = "";
                                                if (words.Length > 28) beginqty = words[28];
                                                string begin_amount = "";
                                                if (words.Length > 29) begin_amount = words[29];
                                                string margin_balance = "";
                                                if (words.Length > 30) margin_balance = words[30];
                                                string margin_available = "";
                                                if (words.Length > 31) margin_available = words[31];
                                                string clauseFlag = "";
                                                if (words.Length > 32) clauseFlag = words[32];
                                                string closeprofit = "";
                                                if (words.Length > 33) closeprofit = words[33];
                                                string marginear = "";
                                                if (words.Length > 34) marginear = words[34];
                                                string opear = "";
                                                if (words.Length > 35) opear = words[35];
                                                string onapl = "";
                                                if (words.Length > 36) onapl = words[36];
                                                string otherear = "";
                                                if (words.Length > 37) otherear = words[37];
                                                string sear = "";
                                                if (words.Length > 38) sear = words[38];

                                                string credit_amount = "";
                                                if (words.Length > 39) credit_amount = words[39];
                                                string debit_amount = "";
                                                if (words.Length > 40) debit_amount = words[40];
                                                string pln_liquidation_price = "";
                                                if (words.Length > 41) pln_liquidation_price = words[41];


                                                string strike_amount = "";
                                                if (words.Length > 42) strike_amount = words[42];
                                                string long_margin_available = "";
                                                if (words.Length > 43) long_margin_available = words[43];
                                                string short_margin_available = "";
                                                if (words.Length > 44) short_margin_available = words[44];
                                                string transfer_type = "";
                                                if (words.Length > 45) transfer_type = words[45];
                                                string exchange_rate = "";
                                                if (words.Length > 46) exchange_rate = words[46];
                                                string cash_credit_amount = "";
                                                if (words.Length > 47) cash_credit_amount = words[47];
                                                string cash_debit_amount = "";
                                                if (words.Length > 48) cash_debit_amount = words[48];
                                                string change_amount = "";
                                                if (words.Length > 49) change_amount = words[49];

                                                // Looked up again for every row. The as-cast yields
                                                // null when the resource is missing or is not a
                                                // Style, and that null is then what gets assigned as
                                                // a column style.
                                                Style rightAlign = I4Framework.Func.GetResource("RightAlignedCellStyle") as Style;
                                                // Rule applied to each field: a value with a dot
                                                // after its first character that ends in 00 is
                                                // parsed as a decimal, replaced by the text of
                                                // Util.Normalize's result, and its column gets the
                                                // right-aligned style. Example: 12.500 qualifies,
                                                // while 100 has no dot and .00 has its dot at index
                                                // 0, so both stay as they are. The style is set even
                                                // if parsing fails, and once set it stays on that
                                                // column for later rows and queries.
                                                if (svrno.IndexOf('.') > 0 && svrno.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    // decimal.TryParse uses the current culture, so
                                                    // where the decimal separator is not a dot, a
                                                    // qualifying value may fail to parse and then keeps
                                                    // its original text.
                                                    if (decimal.TryParse(svrno, out decValue)) svrno = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[0].CellStyle = rightAlign;
                                                }
                                                if (trddate.IndexOf('.') > 0 && trddate.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(trddate, out decValue)) trddate = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[1].CellStyle = rightAlign;
                                                }
                                                if (confirmdate.IndexOf('.') > 0 && confirmdate.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(confirmdate, out decValue)) confirmdate = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[2].CellStyle = rightAlign;
                                                }
                                                if (bsno.IndexOf('.') > 0 && bsno.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(bsno, out decValue)) bsno = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[3].CellStyle = rightAlign;
                                                }
                                                if (refno.IndexOf('.') > 0 && refno.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(refno, out decValue)) refno = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[4].CellStyle = rightAlign;
                                                }
                                                if (treasureid.IndexOf('.') > 0 && treasureid.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(treasureid, out decValue)) treasureid = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[5].CellStyle = rightAlign;
                                                }
                                                if (exchid.IndexOf('.') > 0 && exchid.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(exchid, out decValue)) exchid = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[6].CellStyle = rightAlign;
                                                }
                                                if (commno.IndexOf('.') > 0 && commno.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(commno, out decValue)) commno = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[7].CellStyle = rightAlign;
                                                }
                                                if (bs.IndexOf('.') > 0 && bs.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(bs, out decValue)) bs = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[8].CellStyle = rightAlign;
                                                }
                                                if (settleflag.IndexOf('.') > 0 && settleflag.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(settleflag, out decValue)) settleflag = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[9].CellStyle = rightAlign;
                                                }
                                                if (oc.IndexOf('.') > 0 && oc.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(oc, out decValue)) oc = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[10].CellStyle = rightAlign;
                                                }
                                                if (initqty.IndexOf('.') > 0 && initqty.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(initqty, out decValue)) initqty = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[11].CellStyle = rightAlign;
                                                }
                                                if (qty.IndexOf('.') > 0 && qty.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(qty, out decValue)) qty = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[12].CellStyle = rightAlign;
                                                }
                                                if (orgprice.IndexOf('.') > 0 && orgprice.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(orgprice, out decValue)) orgprice = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[13].CellStyle = rightAlign;
                                                }
                                                if (order_price.IndexOf('.') > 0 && order_price.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(order_price, out decValue)) order_price = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[14].CellStyle = rightAlign;
                                                }
                                                if (match_price.IndexOf('.') > 0 && match_price.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(match_price, out decValue)) match_price = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[15].CellStyle = rightAlign;
                                                }
                                                if (premium.IndexOf('.') > 0 && premium.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(premium, out decValue)) premium = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[16].CellStyle = rightAlign;
                                                }
                                                if (act_premium.IndexOf('.') > 0 && act_premium.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(act_premium, out decValue)) act_premium = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[17].CellStyle = rightAlign;
                                                }
                                                if (fee.IndexOf('.') > 0 && fee.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(fee, out decValue)) fee = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[18].CellStyle = rightAlign;
                                                }
                                                if (tax.IndexOf('.') > 0 && tax.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(tax, out decValue)) tax = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[19].CellStyle = rightAlign;
                                                }
                                                if (exchange_fee.IndexOf('.') > 0 && exchange_fee.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(exchange_fee, out decValue)) exchange_fee = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[20].CellStyle = rightAlign;
                                                }
                                                if (delivery_fee.IndexOf('.') > 0 && delivery_fee.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(delivery_fee, out decValue)) delivery_fee = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[21].CellStyle = rightAlign;
                                                }
                                                if (net_amount.IndexOf('.') > 0 && net_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(net_amount, out decValue)) net_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[22].CellStyle = rightAlign;
                                                }
                                                if (profit_amount.IndexOf('.') > 0 && profit_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(profit_amount, out decValue)) profit_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[23].CellStyle = rightAlign;
                                                }
                                                if (profit_point.IndexOf('.') > 0 && profit_point.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(profit_point, out decValue)) profit_point = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[24].CellStyle = rightAlign;
                                                }
                                                if (account_amount.IndexOf('.') > 0 && account_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(account_amount, out decValue)) account_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[25].CellStyle = rightAlign;
                                                }
                                                if (curr_amount.IndexOf('.') > 0 && curr_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(curr_amount, out decValue)) curr_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[26].CellStyle = rightAlign;
                                                }
                                                if (deliver_balance.IndexOf('.') > 0 && deliver_balance.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(deliver_balance, out decValue)) deliver_balance = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[27].CellStyle = rightAlign;
                                                }
                                                if (beginqty.IndexOf('.') > 0 && beginqty.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(beginqty, out decValue)) beginqty = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[28].CellStyle = rightAlign;
                                                }
                                                if (begin_amount.IndexOf('.') > 0 && begin_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(begin_amount, out decValue)) begin_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[29].CellStyle = rightAlign;
                                                }
                                                if (margin_balance.IndexOf('.') > 0 && margin_balance.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(margin_balance, out decValue)) margin_balance = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[30].CellStyle = rightAlign;
                                                }
                                                if (margin_available.IndexOf('.') > 0 && margin_available.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(margin_available, out decValue)) margin_available = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[31].CellStyle = rightAlign;
                                                }
                                                if (clauseFlag.IndexOf('.') > 0 && clauseFlag.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(clauseFlag, out decValue)) clauseFlag = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[32].CellStyle = rightAlign;
                                                }
                                                if (closeprofit.IndexOf('.') > 0 && closeprofit.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(closeprofit, out decValue)) closeprofit = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[33].CellStyle = rightAlign;
                                                }

                                                if (marginear.IndexOf('.') > 0 && marginear.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(marginear, out decValue)) marginear = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[34].CellStyle = rightAlign;
                                                }
                                                if (opear.IndexOf('.') > 0 && opear.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(opear, out decValue)) opear = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[35].CellStyle = rightAlign;
                                                }
                                                if (onapl.IndexOf('.') > 0 && onapl.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(onapl, out decValue)) onapl = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[36].CellStyle = rightAlign;
                                                }
                                                if (otherear.IndexOf('.') > 0 && otherear.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(otherear, out decValue)) otherear = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[37].CellStyle = rightAlign;
                                                }
                                                if (sear.IndexOf('.') > 0 && sear.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(sear, out decValue)) sear = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[38].CellStyle = rightAlign;
                                                }

                                                if (credit_amount.IndexOf('.') > 0 && credit_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(credit_amount, out decValue)) credit_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[39].CellStyle = rightAlign;
                                                }
                                                if (debit_amount.IndexOf('.') > 0 && debit_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(debit_amount, out decValue)) debit_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[40].CellStyle = rightAlign;
                                                }
                                                if (pln_liquidation_price.IndexOf('.') > 0 && pln_liquidation_price.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(pln_liquidation_price, out decValue)) pln_liquidation_price = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[41].CellStyle = rightAlign;
                                                }

                                                if (strike_amount.IndexOf('.') > 0 && strike_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(strike_amount, out decValue)) strike_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[42].CellStyle = rightAlign;
                                                }
                                                if (long_margin_available.IndexOf('.') > 0 && long_margin_available.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(long_margin_available, out decValue)) long_margin_available = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[43].CellStyle = rightAlign;
                                                }
                                                if (short_margin_available.IndexOf('.') > 0 && short_margin_available.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(short_margin_available, out decValue)) short_margin_available = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[44].CellStyle = rightAlign;
                                                }
                                                if (transfer_type.IndexOf('.') > 0 && transfer_type.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(transfer_type, out decValue)) transfer_type = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[45].CellStyle = rightAlign;
                                                }
                                                if (exchange_rate.IndexOf('.') > 0 && exchange_rate.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(exchange_rate, out decValue)) exchange_rate = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[46].CellStyle = rightAlign;
                                                }
                                                if (cash_credit_amount.IndexOf('.') > 0 && cash_credit_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(cash_credit_amount, out decValue)) cash_credit_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[47].CellStyle = rightAlign;
                                                }
                                                if (cash_debit_amount.IndexOf('.') > 0 && cash_debit_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(cash_debit_amount, out decValue)) cash_debit_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[48].CellStyle = rightAlign;
                                                }
                                                if (change_amount.IndexOf('.') > 0 && change_amount.EndsWith("00"))
                                                {
                                                    decimal decValue = 0;
                                                    if (decimal.TryParse(change_amount, out decValue)) change_amount = Util.Normalize(decValue).ToString();
                                                    parent.myDataGrid.Columns[49].CellStyle = rightAlign;
                                                }

                                                // Arguments follow the field order read above, with
                                                // the account part of the file name first. The
                                                // constructor's parameter order must match this
                                                // order for each value to land in the right column.
                                                var data = new QueryDeliverDataViewModel(broker_acc, svrno, trddate, confirmdate, bsno, refno, treasureid, exchid, commno, bs, settleflag,
                                                     oc, initqty, qty, orgprice, order_price, match_price, premium, act_premium, fee, tax, exchange_fee, delivery_fee,
                                                     net_amount, profit_amount, profit_point, account_amount, curr_amount, deliver_balance, beginqty, begin_amount, margin_balance, margin_available, clauseFlag, closeprofit, marginear,
                                                      opear, onapl, otherear, sear, credit_amount, debit_amount, pln_liquidation_price, strike_amount, long_margin_available, short_margin_available, transfer_type, exchange_rate, cash_credit_amount, cash_debit_amount, change_amount);

                                                // Rows are appended to the shared collection.
                                                // Outside page mode DoQuery emptied it beforehand;
                                                // in page mode each page adds to the rows of the
                                                // previous ones.
                                                this.listQueryDeliverDataGrid.Add(data);
                                                // curData keeps the first row of this file so that a
                                                // later page can scroll to where its new rows start.
                                                if (iRecords == 1)
                                                    curData = data;

                                            }
                                            reader.Close();
                                        }
                                        // After reading, visibility is reset across every column,
                                        // the last one included. For example, a last row of 12
                                        // fields shows columns 0 to 11 and hides the rest. This is
                                        // skipped on later pages so the first page's layout stays.
                                        if (!bPageMode || iPageIndex == 0)
                                        {
                                            for (int j = 0; j < parent.myDataGrid.Columns.Count; j++)
                                            {
                                                if (j < iColumns)
                                                    parent.myDataGrid.Columns[j].Visibility = Visibility.Visible;
                                                else
                                                    parent.myDataGrid.Columns[j].Visibility = Visibility.Hidden;
                                            }
                                        }
                                        // The grid is attached only when it is detached, which
                                        // DoQuery does outside page mode. In page mode it keeps
                                        // showing the same collection, whose own change
                                        // notifications report the added rows.
                                        if (parent.myDataGrid.ItemsSource == null)
                                            parent.myDataGrid.ItemsSource = listQueryDeliverDataGrid;
                                        // Counts the whole collection, so headers are shown even
                                        // for an empty page when earlier pages had rows. Nothing
                                        // here hides them again.
                                        if (listQueryDeliverDataGrid.Count > 0)
                                        {
                                            parent.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                                        }
                                        // The button state follows this file's rows only: a later
                                        // empty page disables it even when earlier rows remain in
                                        // the grid.
                                        if (iRecords > 0) parent.btn_down.IsEnabled = true;
                                        else parent.btn_down.IsEnabled = false;
                                        if (!bPageMode || iPageIndex == 0)
                                        {
                                            // Reaches the grid's inner ScrollViewer through the
                                            // first child in its visual tree, to return to the top
                                            // for a new result. On later pages the grid instead
                                            // scrolls to the first row of the new page, provided
                                            // that row is still in the collection.
                                            var decorator = VisualTreeHelper.GetChild(parent.myDataGrid, 0) as Decorator;
                                            if (decorator != null)
                                            {
                                                var scrollViewer = decorator.Child as ScrollViewer;
                                                scrollViewer.ScrollToTop();
                                            }
                                        }
                                        else if (iPageIndex > 0 && curData != null && listQueryDeliverDataGrid.Contains(curData))
                                        {
                                            parent.myDataGrid.ScrollIntoView(curData);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                            // Runs after the try block whatever the outcome, including a failed
                            // account or date check. Only the read-failure path returns before it,
                            // and that path lowers the flag itself.
                            this.IsLoading = false;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures on the calling thread, such as file-system errors while the
                // name is parsed. Errors inside the dispatched work are logged by the inner catch
                // instead.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Forwards to the module's log with a fixed class-name prefix; bIsException is passed
        /// through unchanged.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryDeliverModule.WriteLog($"[PositionDataViewModel]" + strMsg, bIsException);
        }

        /// <summary>
        /// Checks readability by opening the file with FileShare.ReadWrite and reading it to the
        /// end. The content is only logged, and the caller opens the file again to parse it. A
        /// sharing violation, detected by the message text or by an inner Win32 error code 32, is
        /// retried up to 10 times with 500 ms pauses. Any other error returns false at once.
        /// </summary>
        private bool TryReadWithRetry(string filePath)
        {
            int maxRetries = 10;
            int delayMs = 500; // 重試間隔 500ms

            int attempt = 0;
            Logger.Debug("Common", $"[TryReadWithRetry] 開始嘗試讀取檔案: {filePath}");
            while (attempt < maxRetries)
            {
                try
                {
                    // ReadWrite sharing lets this open succeed while another process still has the
                    // file open for writing, provided that process allows readers.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var reader = new StreamReader(fs))
                        {
                            string content = reader.ReadToEnd();
                            Logger.Debug("Common", $"成功讀取檔案內容 (部分展示):");
                            // At most the first 200 characters are logged; Math.Min keeps
                            // Substring in range for shorter files. An empty file logs an empty
                            // string and still counts as success.
                            Logger.Debug("Common", content.Substring(0, Math.Min(content.Length, 200)));
                            return true; // 成功讀取
                        }
                    }
                }
                catch (IOException ex)
                {
                    // 處理檔案被鎖定的錯誤 (通常是錯誤碼 32)
                    if (ex.Message.Contains("正由另一进程使用") || (ex.InnerException is System.ComponentModel.Win32Exception win32Ex && win32Ex.NativeErrorCode == 32))
                    {
                        // attempt only advances on a sharing violation, so the loop ends after the
                        // tenth such failure, having slept 10 × 500 = 5000 ms in total.
                        attempt++;
                        Logger.Debug("Common", $"第 {attempt} 次嘗試失敗：檔案被鎖定。等待 {delayMs} 毫秒後重試...");

                        // 等待一段時間再重試
                        Thread.Sleep(delayMs);

                    }
                    else
                    {
                        // 其他 I/O 錯誤不再重試
                        Logger.Debug("Common", $"讀取檔案時發生非鎖定錯誤: {ex.Message}");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // 處理其他無法預期的錯誤
                    Logger.Debug("Common", $"發生未預期的錯誤: {ex.Message}");
                    return false;
                }
            }

            // 如果所有重試都失敗了
            Logger.Debug("Common", $"無法在 {5} 秒內讀取檔案，放棄操作。");
            // Reached only after ten sharing-violation attempts in a row; every other failure has
            // already returned.
            return false;
        }
    }
}
