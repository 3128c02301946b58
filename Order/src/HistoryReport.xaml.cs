/*
 * Shows past orders or past fills of a broker account for a date range, in a grid of up to 50 text
 * columns. On loading, the control reads the report type from Tag, subscribes to that type's
 * result and error messages, and fills the account list. A query sends one request per sub
 * account. Each answer arrives as a message carrying a file path, and ShowDataFromFile parses that
 * file into rows appended to historyDatas, the list bound to the grid. The selected account,
 * report type, page state and pending-query flags are shared fields, and account, date and page
 * changes reset them.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using System.Drawing.Imaging;
using Newtonsoft.Json;

namespace Order
{
    /// <summary>
    /// HistoryReport.xaml 的互動邏輯
    /// </summary>
    public partial class HistoryReport : UserControl
    {

        /// <summary>
        /// This is the grid's row source. Fresh queries and account changes replace it with a new,
        /// unbound instance rather than clearing it. ShowDataFromFile binds whichever instance is
        /// current when the grid has no source, and in page mode the instance already bound
        /// receives the next page's rows.
        /// </summary>
        private ObservableCollection<CommonGenerayQueryData> historyDatas = new ObservableCollection<CommonGenerayQueryData>();


        /// <summary>
        /// Report type taken from Tag: 1 means past orders, 2 means past fills.
        /// </summary>
        private int m_type;

        /// <summary>
        /// PageMode is on after a result file with a "Page" prefix arrives. PageIndex is the
        /// zero-based page sent as PAGEIDX. PageCount is the page size sent as PAGECNT.
        /// </summary>
        private bool PageMode = false;
        /// <summary>
        /// Only btn_down_Click raises this, and only ResetPageMode sets it back to 0; the
        /// account-change handler leaves it unchanged. Result handling checks it together with
        /// PageMode to decide whether a file is a first page, so PageIndex 0 always rebuilds
        /// headers and scrolls to the top.
        /// </summary>
        private int PageIndex = 0;
        /// <summary>
        /// This is never changed in this class, so every request carries PAGECNT=50. The row count
        /// of a returned file is not compared with it, so next page stays enabled after any
        /// non-empty page.
        /// </summary>
        private int PageCount = 50;

        /// <summary>
        /// WPF can raise Loaded again each time the control re-enters the visual tree. This flag
        /// makes the date setup, the message registration and the first account fill run once, so
        /// the result groups are not registered twice.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Key of the selected account. An empty string means none is selected, and queries do
        /// nothing.
        /// </summary>
        private string m_broker_acc = "";

        /// <summary>
        /// These flags are set when a query is sent. They are cleared when matching data arrives or
        /// the first error is shown, and they stop repeated error dialogs.
        /// </summary>
        private bool isQueryHistoryOrder = false;
        /// <summary>
        /// Only the flag for the current m_type is ever set, because DoQuery and the error branch
        /// of OnFrameworkMessageEx both choose by type. The other flag stays false for the life of
        /// the control.
        /// </summary>
        private bool isQueryHistoryFilled = false;

        /// <summary>
        /// Neither dictionary is read or written in this class.
        /// </summary>
        private Dictionary<string, string> dict_query_file_order = new Dictionary<string, string>();
        private Dictionary<string, string> dict_query_file_filled = new Dictionary<string, string>();

        /// <summary>
        /// InitializeComponent has to run first, because every later step reads or writes named
        /// elements from the XAML, such as myDataGrid, border_loading and btn_down.
        /// </summary>
        public HistoryReport()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            int FontSize = 14;
            int RowHeight = 30;

            // A value that fails to parse makes TryParse write 0, which the checks below turn back
            // into the defaults.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize","14").ToString(),out FontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out RowHeight);

            // A setting that parses but is zero or negative, such as "-2", is replaced in the same
            // way as one that does not parse at all.
            if (FontSize <= 0)
            {
                FontSize = 14;
            }

            if (RowHeight <= 0)
            {
                RowHeight = 30;
            }
            
            // These sizes hold until an OrderManager_SizeChange message sets new ones. The
            // settings are not read again after construction.
            this.myDataGrid.FontSize = FontSize;
            this.myDataGrid.RowHeight = RowHeight;

            // In the dark theme the loading overlay takes the page background instead of its
            // default.
            if (Common.AppExtendedResources == "Dark")
            {
                // The cast yields null if the resource is missing or is not a SolidColorBrush, and
                // the overlay then gets no background brush.
                this.border_loading.Background = Func.GetResource("MainPageBG") as System.Windows.Media.SolidColorBrush;
            }

            // Account and size messages are needed for both report types. Result messages are
            // registered later, in UserControl_Loaded, once the type is known.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");

            // The menu is attached once. CreateContentMenu returns a menu even when building its
            // item fails, so the grid always gets a ContextMenu object, though it may be empty.
            this.myDataGrid.ContextMenu = CreateContentMenu();

            // The resource text is used if present. Otherwise the built-in label is used.
            this.btn_down.Content = Func.GetResource("HistoryReport.Next", "下一页 ▶").ToString();
        }

        /// <summary>
        /// Runs the first-load setup. Dates are set before the Tag check, so both pickers hold
        /// values even when Tag is missing. The account list is filled last, after the result
        /// messages are registered.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // The date is formatted and parsed back to drop the time part, leaving today
                    // at midnight as the latest selectable date.
                    var todayback = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

                    // Capping DisplayDateEnd at today's midnight keeps both pickers from offering
                    // future days.
                    this.datePicker_start.DisplayDateEnd = todayback;
                    this.datePicker_end.DisplayDateEnd = todayback;

                    // The default range is the last month up to today. Setting these dates raises
                    // the date-changed handlers, which reset paging.
                    var start = todayback.AddMonths(-1);
                    // AddMonths clamps to the end of a shorter month. A range started on the 31st
                    // therefore begins on the previous month's last day when that month is
                    // shorter.
                    this.datePicker_start.SelectedDate = start;

                    var end = todayback;
                    this.datePicker_end.SelectedDate = end;

                    // Without a Tag the type stays 0. No result messages are registered and the
                    // account list is never filled.
                    if (this.Tag == null)
                    {
                        return;
                    }

                    string type = this.Tag.ToString();
                    // Only the part before the first ':' is used as the type. "1" means orders,
                    // and anything else registers for fills.
                    string[] types = type.Split(':');
                    // Split always returns at least one element, so types[0] exists even without a
                    // colon. Tags of "2" and "2:x" both give "2".
                    type = types[0];

                    // A failed parse leaves m_type at 0 and returns, so no result messages are
                    // registered and the list is not filled here. Later account update messages,
                    // registered in the constructor, still fill it.
                    if (!int.TryParse(type, out m_type))
                    {
                        return;
                    }

                    // Any type other than 1 registers for fill messages, but DoQuery sends queries
                    // only for types 1 and 2.
                    if (m_type == 1)
                    {
                        // Each instance subscribes only to its own report's data and error groups.
                        // That is why OnFrameworkMessageEx can handle both data groups in one
                        // branch without checking the type.
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryOrder");
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryOrder_Error");
                    }
                    else
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryFilled");
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryFilled_Error");
                    }

                    // The tab holding this control is made visible only when the stored setting is
                    // exactly "1" and the type matches. It is never hidden here.
                    string show_history = Func.GetAppGlobalPermanentData("EnableQueryHistoryOrder", "0", false);
                    // The setting is compared with the exact text "1". The fallback "0" and any
                    // other value leave the tab's current visibility as it is. The cast returns
                    // null when the parent is not a TabItem, and then nothing changes.
                    if (show_history == "1" && m_type == 1 && this.Parent != null)
                    {
                        TabItem tab_item = this.Parent as TabItem;
                        if (tab_item != null)
                        {
                            tab_item.Visibility = Visibility.Visible;
                        }
                    }

                    string show_filled = Func.GetAppGlobalPermanentData("EnableQueryHistoryFilled", "0", false);
                    // The same rule applies to fills, but only type 2 qualifies. A type such as 3
                    // registers for fill messages yet never makes its tab visible here.
                    if (show_filled == "1" && m_type == 2 && this.Parent != null)
                    {
                        TabItem tab_item = this.Parent as TabItem;
                        if (tab_item != null)
                        {
                            tab_item.Visibility = Visibility.Visible;
                        }
                    }

                    // The account list is filled on first load as well as on every account update
                    // message.
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the setup is logged and swallowed. isFirstLoad is already false
                // by then, so the remaining steps are not retried on a later Loaded.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the account list from Common.accountMap and keeps the previous choice when it
        /// still exists. In that case the rows and paging stay as they were. Otherwise the first
        /// account is chosen, or none when the map is empty, and the grid is emptied without
        /// sending a query.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // The handler is detached while the list is rebuilt, so clearing and re-adding
                // items does not wipe the grid or reset paging.
                this.comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;

                // This stays -1 unless the loop meets the previously selected account key. A value
                // of -1 after the loop means the old choice is gone.
                int i = -1;
                // With the handler detached, clearing the items also drops the selection without
                // raising comboBox_account_SelectionChanged. m_broker_acc therefore still holds
                // the old key for the comparison in the loop.
                this.comboBox_account.Items.Clear();

                // Items follow the order in which Common.accountMap enumerates its keys, so the
                // list order can change only if that enumeration order changes.
                foreach (String s in Common.accountMap.Keys)
                {
                    string s_tag = "";

                    // The display name comes from the configured short name first. Accounts with
                    // the "1998_" or "1999_" prefixes show in full. Others show the part after the
                    // first '-', for example "A-123" shows "123".
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(s))
                    {
                        // A configured short name wins over both rules below, even for accounts
                        // with the 1998_ or 1999_ prefixes.
                        s_tag = ToggleButtons.dict_brokerAcc_showName[s];
                    }
                    else if (Common.accountMap[s].Account.StartsWith("1998_") || Common.accountMap[s].Account.StartsWith("1999_"))
                    {
                        s_tag = Common.accountMap[s].Account;
                    }
                    else
                    {
                        // Only the second dash-separated part is shown. With "A-1-2" the display
                        // is "1".
                        string[] account_ids = Common.accountMap[s].Account.Split('-');
                        // An account with no '-' splits into one part and is shown whole. For
                        // example, "123" shows "123".
                        if (account_ids.Length > 1)
                        {
                            s_tag = account_ids[1];
                        }
                        else
                        {
                            s_tag = Common.accountMap[s].Account;
                        }
                    }

                    ComboBoxItem tabItem = new ComboBoxItem();
                    // The shown text can repeat across accounts, for example two accounts that
                    // both end in "-123". The Tag set next still tells them apart.
                    tabItem.Content = s_tag;
                    // The Tag keeps the account key, which is what m_broker_acc and the queries
                    // use.
                    tabItem.Tag = s;
                    this.comboBox_account.Items.Add(tabItem);

                    // Remember the position of the previously chosen account, so a refresh keeps
                    // the selection and the grid.
                    if (m_broker_acc == s)
                    {
                        // IndexOf returns the position just added. That equals the item's final
                        // position, because later items are only appended after it.
                        i = this.comboBox_account.Items.IndexOf(tabItem);
                    }
                }

                if (i >= 0)
                {
                    // This selection raises no handler because the handler is still detached, so
                    // the grid, the loaded rows and the page state survive an account refresh.
                    this.comboBox_account.SelectedIndex = i;
                }
                else
                {
                    if (this.comboBox_account.Items.Count > 0)
                    {
                        // This selection is also made with the handler detached, so m_broker_acc
                        // has to be set by hand from the item's Tag.
                        this.comboBox_account.SelectedIndex = 0;
                        // Every item added above is a ComboBoxItem with a non-null Tag, so this
                        // cast and the Tag read succeed for index 0.
                        ComboBoxItem tabItem = this.comboBox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = tabItem.Tag.ToString();
                    }
                    else
                    {
                        // An empty key makes DoQuery return before it shows the overlay or sends
                        // anything.
                        m_broker_acc = "";
                    }

                    // These three steps repeat what comboBox_account_SelectionChanged does,
                    // because that handler is not running during the rebuild. Unlike the handler,
                    // they leave page mode and the next-page button alone unless the list ends up
                    // empty.
                    this.myDataGrid.ItemsSource = null;
                    this.historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                    this.border_loading.Visibility = Visibility.Collapsed;
                }

                // The handler is reattached only after the programmatic selection above, so only
                // later user choices reach it.
                comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;

                // With no accounts, paging is reset. Otherwise the current page state is kept.
                if (comboBox_account.Items.Count == 0)
                {
                    ResetPageMode();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            //查詢一律從第一頁開始
            ResetPageMode();
            // ResetPageMode has just turned page mode off and set the page to 0. DoQuery therefore
            // replaces the row list instead of appending, and sends PAGEIDX=0.
            DoQuery();
        }

        /// <summary>
        /// Sends the history request for each sub account of the selected account, using the picked
        /// dates and the current page. It does not wait for answers. Rows come in later through
        /// OnFrameworkMessageEx and ShowDataFromFile, and the loading overlay stays visible until a
        /// result file or an error message hides it.
        /// </summary>
        private void DoQuery()
        {
            try
            {
                // On a first-page query the grid is detached and a new list is created. In page
                // mode the old list stays attached so the next page appends.
                if (!PageMode)
                {
                    // Detaching first means ShowDataFromFile finds ItemsSource null and binds the
                    // new list once it has read the first matching file.
                    this.myDataGrid.ItemsSource = null;
                    this.historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                }

                // With no account, the grid has already been cleared and no request is sent.
                if (m_broker_acc == "")
                {
                    return;
                }

                // The overlay is shown only after the account check, so a query with no account
                // leaves it hidden.
                this.border_loading.Visibility = Visibility.Visible;

                string dict_file = Prop.AppDictionariesRPath;
                // The overlay's GIF path is relative to the application's site of origin under the
                // dictionaries folder.
                this.image_loading.GifSource = "pack://siteoforigin:,,,/" + dict_file + "Images/loading.gif";

                // One request is sent per sub account. Each answer arrives as its own file message
                // and appends to the same list.
                var traders = Common.GetSubBrokerAccountList(m_broker_acc);

                // Both pickers are read with .Value. An empty date throws here, and the exception
                // is caught below.
                string dt_start = this.datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string dt_end = this.datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");

                // Every sub account gets the same dates, page size and page index, so paging moves
                // all sub accounts forward together.
                foreach (var sub_broker_id in traders)
                {
                    if (m_type == 1)
                    {
                        // The flag is set on every pass, but all sub accounts share it. The first
                        // matching answer or the first error from any of them clears it for all.
                        isQueryHistoryOrder = true;

                        // Example with the defaults:
                        // "START_DATE=S&END_DATE=E&PAGECNT=50&PAGEIDX=0", where S and E are
                        // yyyyMMdd dates.
                        string param = "START_DATE=" + dt_start + "&END_DATE=" + dt_end + "&PAGECNT=" + this.PageCount + "&PAGEIDX=" + this.PageIndex;
                        // The numeric arguments are the same in both branches. Only the query
                        // name, "QueryHistoryOrder" or "QueryHistoryFilled", tells the two reports
                        // apart.
                        int type = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(type, "QueryHistoryOrder", param, 1, sub_broker_id);

                        // The debug entry records the sub account and the full parameter string of
                        // each request. These can be matched against the sub account and dates in
                        // a returned file name.
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery QueryHistoryOrder " + sub_broker_id + " param=" + param);
                    }
                    else if (m_type == 2)
                    {
                        isQueryHistoryFilled = true;

                        // This is built exactly like the order parameters, so a fill query with
                        // the defaults also sends PAGECNT=50 and PAGEIDX=0.
                        string param = "START_DATE=" + dt_start + "&END_DATE=" + dt_end + "&PAGECNT=" + this.PageCount + "&PAGEIDX=" + this.PageIndex;
                        int type = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(type, "QueryHistoryFilled", param,1, sub_broker_id);

                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery QueryHistoryFilled " + sub_broker_id + " param="+ param);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs only for user choices, because OnAccountUpdate detaches it during rebuilds. It
        /// switches to the new account and empties the grid. No query is sent until the query
        /// button is pressed.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection leaves no account, so later queries return early.
                if (this.comboBox_account.SelectedItem == null)
                {
                    m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem tabItem = this.comboBox_account.SelectedItem as ComboBoxItem;
                    // The Tag holds the accountMap key set in OnAccountUpdate, not the shown name,
                    // so queries and result filtering use the full key.
                    m_broker_acc = tabItem.Tag.ToString();
                }

                // Changing account drops the shown rows and leaves page mode. Next page stays
                // disabled until a new result with rows arrives.
                this.myDataGrid.ItemsSource = null;
                this.historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                // Hiding the overlay here means an account switch during a pending query does not
                // leave it showing. A late answer for the old account is then skipped by the
                // sub-account check in ShowDataFromFile.
                this.border_loading.Visibility = Visibility.Collapsed;

                // PageIndex is left as it is here. The query button resets it through
                // ResetPageMode before the next request, and next page cannot be used meanwhile
                // because it is hidden.
                this.PageMode = false;
                ChangePageMode();
                this.btn_down.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        } //comboBox_account_SelectionChanged

        /// <summary>
        /// The next-page button is shown only while page mode is on.
        /// </summary>
        private void ChangePageMode()
        {
            // This is called after every change to PageMode, so the button's visibility follows
            // the flag. Whether the button can be clicked is controlled separately through
            // IsEnabled.
            this.btn_down.Visibility = this.PageMode ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This loads one result file into the grid. It is called for every result-file message, on
        /// the thread that delivered it.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                // A path that does not exist skips all parsing but still reaches the overlay hide
                // at the end of the method.
                if (File.Exists(file))
                {
                    // FileInfo.Name includes the extension, and Extension holds the part from the
                    // last dot, for example ".txt".
                    FileInfo info = new FileInfo(file);
                    // Replace removes every occurrence of the extension text, not only the
                    // trailing one.
                    string f_name = info.Name.Replace(info.Extension, "");
                    // A base name of exactly four tokens gives f_vals[0] as the prefix, f_vals[1]
                    // as the sub account, and f_vals[2] and f_vals[3] as the start and end dates.
                    string[] f_vals = f_name.Split('_');

                    // A name needs at least a prefix, an id and two dates. Shorter names are
                    // ignored, and no flag is cleared for them.
                    if (f_vals.Length >= 4)
                    {
                        // The last two underscore-separated tokens of the file name are the query
                        // start and end dates, in the same yyyyMMdd form that DoQuery sends.
                        string query_dt_start = f_vals[f_vals.Length - 2];
                        string query_dt_end = f_vals[f_vals.Length - 1];

                        // The sub broker id is whatever remains after removing the first token and
                        // the two date tokens. This keeps ids that contain underscores intact. For
                        // example, "QPage_AB_C_S_E" splits into five parts: start is S, end is E,
                        // and the id is "AB_C".
                        string sub_broker_id = f_name.Replace(f_vals[0] + "_", "").Replace("_" + query_dt_start, "").Replace("_" + query_dt_end, "");

                        // A "Page" prefix switches paging on here. It is only ever switched off by
                        // ResetPageMode or an account change.
                        if (f_vals[0].Contains("Page")) //檢查頁數
                        {
                            // This is set before the header step, so the first paged file still
                            // counts as a first page through PageIndex 0 and rebuilds the headers.
                            PageMode = true;
                        }

                        // The button's visibility is updated for every file with a valid name,
                        // even one that the checks below then skip.
                        ChangePageMode();
            
                        // The list comes from the account selected now, not the one that was
                        // selected when the query was sent.
                        var traders = Common.GetSubBrokerAccountList(m_broker_acc);

                        // Files for sub accounts that do not belong to the selected account are
                        // skipped, so responses for a previous selection are not shown.
                        if (traders.Contains(sub_broker_id))
                        {
                            // The dates are formatted exactly as in DoQuery, so an unchanged range
                            // compares equal as plain strings.
                            string dt_start = this.datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                            string dt_end = this.datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");

                            // Only a file whose dates match the pickers' current dates is shown. A
                            // response to an earlier date range is dropped, and the pending flag
                            // stays set.
                            if (dt_start == query_dt_start && dt_end == query_dt_end)
                            {
                                // Clearing the pending flag means a later error message for this
                                // query type no longer opens a dialog.
                                if (m_type == 1)
                                {
                                    // With several sub accounts, the first matching file clears
                                    // the shared flag. An error for a second sub account that
                                    // arrives afterwards then shows no dialog.
                                    isQueryHistoryOrder = false;
                                }
                                else
                                {
                                    // Every type other than 1 clears the fill flag, which matches
                                    // the choice the error branch makes.
                                    isQueryHistoryFilled = false;
                                }

                                // Both counters start at zero for each file, so only this file's
                                // rows decide the column count, the next-page state and where to
                                // scroll.
                                int ColumnsCount = 0;
                                int currentIndex = 0;

                                // This holds the first row appended from this file. If the file
                                // has no data rows it stays null, and no scroll happens on later
                                // pages.
                                CommonGenerayQueryData remain_data = null;

                                // The path constructor reads UTF-8 unless a byte order mark says
                                // otherwise. The using block closes the file before the grid is
                                // updated below.
                                using (System.IO.StreamReader reader = new System.IO.StreamReader(@file))
                                {
                                    string line = null;
                                    // Each line is one of three kinds, chosen by its first
                                    // characters: a "**" summary, a "*" header or a
                                    // comma-separated data row.
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        // Lines starting with "**" are result summaries and are
                                        // skipped. The check must come before the single "*" test,
                                        // because those lines also start with "*".
                                        if (line.StartsWith("**")) //運算結果
                                        {
                                        }
                                        else if (line.StartsWith("*"))  //欄位名稱
                                        {
                                            // Headers are rebuilt only for the first page. Later
                                            // pages append rows under the headers already set.
                                            if (!PageMode || PageIndex == 0)
                                            {
                                                // Header i goes to grid column i. A header line with
                                                // more names than the grid has columns throws, and
                                                // the exception is caught by the method's catch.
                                                string[] results = line.Substring(1).Split(',');
                                                // With a header of 10 names, columns 0 to 9 get
                                                // those names, become visible and size to their
                                                // content.
                                                for (int i = 0; i < results.Length; i++)
                                                {
                                                    var ss = results[i];
                                                    this.myDataGrid.Columns[i].Header = ss;
                                                    this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                                    this.myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                                }

                                                // This stops one short of the last column, so the
                                                // last column is left untouched here. The loop at
                                                // the end of the file sets its visibility.
                                                for (int i = results.Length; i < this.myDataGrid.Columns.Count - 1; i++)
                                                {
                                                    // Collapsed together with zero width hides each
                                                    // unused column. The final visibility pass after
                                                    // reading may make a column visible again if the
                                                    // last data row is wider than the header.
                                                    this.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                                    this.myDataGrid.Columns[i].Width = new DataGridLength(0.0);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This counts only data rows. Zero rows in this file
                                            // disables the next-page button.
                                            currentIndex++;

                                            // The line is split on every comma without quote
                                            // handling, so each comma starts a new field. A blank
                                            // line yields one empty field and still becomes a row
                                            // of blanks.
                                            string[] list_str = line.Split(',');


                                            // This ends up as the field count of the last data
                                            // row. It decides which columns stay visible for the
                                            // first page.
                                            ColumnsCount = list_str.Length;

                                            // Missing fields become empty strings, so short rows
                                            // fill the remaining columns with blanks. Fields past
                                            // index 49 are dropped.
                                            string s = "";
                                            if (list_str.Length > 0)
                                            {
                                                s = list_str[0];
                                            }

                                            // The same guarded copy repeats for fields 1 to 49.
                                            // Each variable lines up with the grid column of the
                                            // same index, so s7 belongs to column 7.
                                            string s1 = "";
                                            if (list_str.Length > 1)
                                            {
                                                s1 = list_str[1];
                                            }

                                            string s2 = "";
                                            if (list_str.Length > 2)
                                            {
                                                s2 = list_str[2];
                                            }

                                            string s3 = "";
                                            if (list_str.Length > 3)
                                            {
                                                s3 = list_str[3];
                                            }

                                            string s4 = "";
                                            if (list_str.Length > 4)
                                            {
                                                s4 = list_str[4];
                                            }

                                            string s5 = "";
                                            if (list_str.Length > 5)
                                            {
                                                s5 = list_str[5];
                                            }

                                            string s6 = "";
                                            if (list_str.Length > 6)
                                            {
                                                s6 = list_str[6];
                                            }

                                            string s7 = "";
                                            if (list_str.Length > 7)
                                            {
                                                s7 = list_str[7];
                                            }

                                            string s8 = "";
                                            if (list_str.Length > 8)
                                            {
                                                s8 = list_str[8];
                                            }

                                            string s9 = "";
                                            if (list_str.Length > 9)
                                            {
                                                s9 = list_str[9];
                                            }

                                            string s10 = "";
                                            if (list_str.Length > 10)
                                            {
                                                s10 = list_str[10];
                                            }

                                            string s11 = "";
                                            if (list_str.Length > 11)
                                            {
                                                s11 = list_str[11];
                                            }

                                            string s12 = "";
                                            if (list_str.Length > 12)
                                            {
                                                s12 = list_str[12];
                                            }

                                            string s13 = "";
                                            if (list_str.Length > 13)
                                            {
                                                s13 = list_str[13];
                                            }

                                            string s14 = "";
                                            if (list_str.Length > 14)
                                            {
                                                s14 = list_str[14];
                                            }

                                            string s15 = "";
                                            if (list_str.Length > 15)
                                            {
                                                s15 = list_str[15];
                                            }

                                            string s16 = "";
                                            if (list_str.Length > 16)
                                            {
                                                s16 = list_str[16];
                                            }

                                            string s17 = "";
                                            if (list_str.Length > 17)
                                            {
                                                s17 = list_str[17];
                                            }

                                            string s18 = "";
                                            if (list_str.Length > 18)
                                            {
                                                s18 = list_str[18];
                                            }

                                            string s19 = "";
                                            if (list_str.Length > 19)
                                            {
                                                s19 = list_str[19];
                                            }

                                            string s20 = "";
                                            if (list_str.Length > 20)
                                            {
                                                s20 = list_str[20];
                                            }

                                            string s21 = "";
                                            if (list_str.Length > 21)
                                            {
                                                s21 = list_str[21];
                                            }

                                            string s22 = "";
                                            if (list_str.Length > 22)
                                            {
                                                s22 = list_str[22];
                                            }

                                            string s23 = "";
                                            if (list_str.Length > 23)
                                            {
                                                s23 = list_str[23];
                                            }

                                            string s24 = "";
                                            if (list_str.Length > 24)
                                            {
                                                s24 = list_str[24];
                                            }

                                            string s25 = "";
                                            if (list_str.Length > 25)
                                            {
                                                s25 = list_str[25];
                                            }

                                            string s26 = "";
                                            if (list_str.Length > 26)
                                            {
                                                s26 = list_str[26];
                                            }

                                            string s27 = "";
                                            if (list_str.Length > 27)
                                            {
                                                s27 = list_str[27];
                                            }

                                            string s28 = "";
                                            if (list_str.Length > 28)
                                            {
                                                s28 = list_str[28];
                                            }

                                            string s29 = "";
                                            if (list_str.Length > 29)
                                            {
                                                s29 = list_str[29];
                                            }

                                            string s30 = "";
                                            if (list_str.Length > 30)
                                            {
                                                s30 = list_str[30];
                                            }

                                            string s31 = "";
                                            if (list_str.Length > 31)
                                            {
                                                s31 = list_str[31];
                                            }

                                            string s32 = "";
                                            if (list_str.Length > 32)
                                            {
                                                s32 = list_str[32];
                                            }

                                            string s33 = "";
                                            if (list_str.Length > 33)
                                            {
                                                s33 = list_str[33];
                                            }

                                            string s34 = "";
                                            if (list_str.Length > 34)
                                            {
                                                s34 = list_str[34];
                                            }

                                            string s35 = "";
                                            if (list_str.Length > 35)
                                            {
                                                s35 = list_str[35];
                                            }

                                            string s36 = "";
                                            if (list_str.Length > 36)
                                            {
                                                s36 = list_str[36];
                                            }

                                            string s37 = "";
                                            if (list_str.Length > 37)
                                            {
                                                s37 = list_str[37];
                                            }

                                            string s38 = "";
                                            if (list_str.Length > 38)
                                            {
                                                s38 = list_str[38];
                                            }

                                            string s39 = "";
                                            if (list_str.Length > 39)
                                            {
                                                s39 = list_str[39];
                                            }

                                            string s40 = "";
                                            if (list_str.Length > 40)
                                            {
                                                s40 = list_str[40];
                                            }

                                            string s41 = "";
                                            if (list_str.Length > 41)
                                            {
                                                s41 = list_str[41];
                                            }

                                            string s42 = "";
                                            if (list_str.Length > 42)
                                            {
                                                s42 = list_str[42];
                                            }

                                            string s43 = "";
                                            if (list_str.Length > 43)
                                            {
                                                s43 = list_str[43];
                                            }

                                            string s44 = "";
                                            if (list_str.Length > 44)
                                            {
                                                s44 = list_str[44];
                                            }

                                            string s45 = "";
                                            if (list_str.Length > 45)
                                            {
                                                s45 = list_str[45];
                                            }

                                            string s46 = "";
                                            if (list_str.Length > 46)
                                            {
                                                s46 = list_str[46];
                                            }

                                            string s47 = "";
                                            if (list_str.Length > 47)
                                            {
                                                s47 = list_str[47];
                                            }

                                            string s48 = "";
                                            if (list_str.Length > 48)
                                            {
                                                s48 = list_str[48];
                                            }

                                            string s49 = "";
                                            if (list_str.Length > 49)
                                            {
                                                s49 = list_str[49];
                                            }


                                            // The style is looked up once per row. It is null if
                                            // the resource is missing, and assigning it then
                                            // clears the column's style.
                                            var rateStyle = Func.GetResource("RightAlignedCellStyle") as Style;

                                            // This is assigned only after all 50 strings have been
                                            // checked and reformatted, so the row object receives
                                            // the normalized numbers.
                                            CommonGenerayQueryData query_data;

                                            // Fields with a dot after the first character and a
                                            // trailing "00", such as "12.500", count as decimals.
                                            // The column is right-aligned even if parsing fails.
                                            // The style is never removed, so it stays for later
                                            // rows and pages.
                                            if (s.IndexOf('.') > 0 && s.EndsWith("00"))
                                            {
                                                // The zero starting value is discarded unless
                                                // TryParse succeeds.
                                                decimal d_val = 0;

                                                // TryParse uses the current culture. A value it
                                                // cannot read keeps its original text.
                                                if (decimal.TryParse(s, out d_val))
                                                {
                                                    // The parsed value goes through Common.Normalize,
                                                    // and its string form replaces the field text. The
                                                    // column style below is applied whether or not this
                                                    // replacement happens.
                                                    s = Common.Normalize(d_val).ToString();
                                                }

                                                // The style applies to the whole of column 0. One
                                                // qualifying value in any row right-aligns the
                                                // column for every row, including earlier ones.
                                                this.myDataGrid.Columns[0].CellStyle = rateStyle;
                                            }

                                            // The same test applies to field 1. "1.00" passes;
                                            // "100" fails because it has no dot; ".500" fails
                                            // because the dot is at index 0; "1.05" fails because
                                            // it does not end in "00".
                                            if (s1.IndexOf('.') > 0 && s1.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s1, out d_val))
                                                {
                                                    s1 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[1].CellStyle = rateStyle;
                                            }

                                            if (s2.IndexOf('.') > 0 && s2.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s2, out d_val))
                                                {
                                                    s2 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[2].CellStyle = rateStyle;
                                            }

                                            if (s3.IndexOf('.') > 0 && s3.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s3, out d_val))
                                                {
                                                    s3 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[3].CellStyle = rateStyle;
                                            }

                                            if (s4.IndexOf('.') > 0 && s4.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s4, out d_val))
                                                {
                                                    s4 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[4].CellStyle = rateStyle;
                                            }
                                            if (s5.IndexOf('.') > 0 && s5.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s5, out d_val))
                                                {
                                                    s5 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[5].CellStyle = rateStyle;
                                            }

                                            if (s6.IndexOf('.') > 0 && s6.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s6, out d_val))
                                                {
                                                    s6 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[6].CellStyle = rateStyle;
                                            }

                                            if (s7.IndexOf('.') > 0 && s7.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s7, out d_val))
                                                {
                                                    s7 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[7].CellStyle = rateStyle;
                                            }

                                            if (s8.IndexOf('.') > 0 && s8.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s8, out d_val))
                                                {
                                                    s8 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[8].CellStyle = rateStyle;
                                            }

                                            if (s9.IndexOf('.') > 0 && s9.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s9, out d_val))
                                                {
                                                    s9 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[9].CellStyle = rateStyle;
                                            }
                                            // The blocks continue unchanged for fields 10 to 49,
                                            // and each one styles the column with its own index.
                                            if (s10.IndexOf('.') > 0 && s10.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s10, out d_val))
                                                {
                                                    s10 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[10].CellStyle = rateStyle;
                                            }

                                            if (s11.IndexOf('.') > 0 && s11.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s11, out d_val))
                                                {
                                                    s11 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[11].CellStyle = rateStyle;
                                            }

                                            if (s12.IndexOf('.') > 0 && s12.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s12, out d_val))
                                                {
                                                    s12 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[12].CellStyle = rateStyle;
                                            }

                                            if (s13.IndexOf('.') > 0 && s13.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s13, out d_val))
                                                {
                                                    s13 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[13].CellStyle = rateStyle;
                                            }
                                            if (s14.IndexOf('.') > 0 && s14.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s14, out d_val))
                                                {
                                                    s14 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[14].CellStyle = rateStyle;
                                            }

                                            if (s15.IndexOf('.') > 0 && s15.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s15, out d_val))
                                                {
                                                    s15 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[15].CellStyle = rateStyle;
                                            }

                                            if (s16.IndexOf('.') > 0 && s16.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s16, out d_val))
                                                {
                                                    s16 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[16].CellStyle = rateStyle;
                                            }

                                            if (s17.IndexOf('.') > 0 && s17.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s17, out d_val))
                                                {
                                                    s17 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[17].CellStyle = rateStyle;
                                            }

                                            if (s18.IndexOf('.') > 0 && s18.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s18, out d_val))
                                                {
                                                    s18 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[18].CellStyle = rateStyle;
                                            }
                                            if (s19.IndexOf('.') > 0 && s19.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s19, out d_val))
                                                {
                                                    s19 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[19].CellStyle = rateStyle;
                                            }

                                            if (s20.IndexOf('.') > 0 && s20.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s20, out d_val))
                                                {
                                                    s20 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[20].CellStyle = rateStyle;
                                            }

                                            if (s21.IndexOf('.') > 0 && s21.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s21, out d_val))
                                                {
                                                    s21 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[21].CellStyle = rateStyle;
                                            }
                                            if (s22.IndexOf('.') > 0 && s22.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s22, out d_val))
                                                {
                                                    s22 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[22].CellStyle = rateStyle;
                                            }

                                            if (s23.IndexOf('.') > 0 && s23.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s23, out d_val))
                                                {
                                                    s23 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[23].CellStyle = rateStyle;
                                            }

                                            if (s24.IndexOf('.') > 0 && s24.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s24, out d_val))
                                                {
                                                    s24 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[24].CellStyle = rateStyle;
                                            }

                                            if (s25.IndexOf('.') > 0 && s25.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s25, out d_val))
                                                {
                                                    s25 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[25].CellStyle = rateStyle;
                                            }
                                            if (s26.IndexOf('.') > 0 && s26.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s26, out d_val))
                                                {
                                                    s26 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[26].CellStyle = rateStyle;
                                            }

                                            if (s27.IndexOf('.') > 0 && s27.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s27, out d_val))
                                                {
                                                    s27 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[27].CellStyle = rateStyle;
                                            }

                                            if (s28.IndexOf('.') > 0 && s28.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s28, out d_val))
                                                {
                                                    s28 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[28].CellStyle = rateStyle;
                                            }

                                            if (s29.IndexOf('.') > 0 && s29.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s29, out d_val))
                                                {
                                                    s29 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[29].CellStyle = rateStyle;
                                            }
                                            if (s30.IndexOf('.') > 0 && s30.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s30, out d_val))
                                                {
                                                    s30 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[30].CellStyle = rateStyle;
                                            }

                                            if (s31.IndexOf('.') > 0 && s31.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s31, out d_val))
                                                {
                                                    s31 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[31].CellStyle = rateStyle;
                                            }

                                            if (s32.IndexOf('.') > 0 && s32.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s32, out d_val))
                                                {
                                                    s32 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[32].CellStyle = rateStyle;
                                            }

                                            if (s33.IndexOf('.') > 0 && s33.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s33, out d_val))
                                                {
                                                    s33 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[33].CellStyle = rateStyle;
                                            }
                                            if (s34.IndexOf('.') > 0 && s34.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s34, out d_val))
                                                {
                                                    s34 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[34].CellStyle = rateStyle;
                                            }

                                            if (s35.IndexOf('.') > 0 && s35.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s35, out d_val))
                                                {
                                                    s35 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[35].CellStyle = rateStyle;
                                            }

                                            if (s36.IndexOf('.') > 0 && s36.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s36, out d_val))
                                                {
                                                    s36 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[36].CellStyle = rateStyle;
                                            }

                                            if (s37.IndexOf('.') > 0 && s37.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s37, out d_val))
                                                {
                                                    s37 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[37].CellStyle = rateStyle;
                                            }
                                            if (s38.IndexOf('.') > 0 && s38.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s38, out d_val))
                                                {
                                                    s38 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[38].CellStyle = rateStyle;
                                            }

                                            if (s39.IndexOf('.') > 0 && s39.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s39, out d_val))
                                                {
                                                    s39 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[39].CellStyle = rateStyle;
                                            }

                                            if (s40.IndexOf('.') > 0 && s40.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s40, out d_val))
                                                {
                                                    s40 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[40].CellStyle = rateStyle;
                                            }

                                            if (s41.IndexOf('.') > 0 && s41.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s41, out d_val))
                                                {
                                                    s41 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[41].CellStyle = rateStyle;
                                            }
                                            if (s42.IndexOf('.') > 0 && s42.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s42, out d_val))
                                                {
                                                    s42 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[42].CellStyle = rateStyle;
                                            }

                                            if (s43.IndexOf('.') > 0 && s43.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s43, out d_val))
                                                {
                                                    s43 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[43].CellStyle = rateStyle;
                                            }

                                            if (s44.IndexOf('.') > 0 && s44.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s44, out d_val))
                                                {
                                                    s44 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[44].CellStyle = rateStyle;
                                            }

                                            if (s45.IndexOf('.') > 0 && s45.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s45, out d_val))
                                                {
                                                    s45 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[45].CellStyle = rateStyle;
                                            }
                                            if (s46.IndexOf('.') > 0 && s46.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s46, out d_val))
                                                {
                                                    s46 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[46].CellStyle = rateStyle;
                                            }

                                            if (s47.IndexOf('.') > 0 && s47.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s47, out d_val))
                                                {
                                                    s47 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[47].CellStyle = rateStyle;
                                            }

                                            if (s48.IndexOf('.') > 0 && s48.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s48, out d_val))
                                                {
                                                    s48 = Common.Normalize(d_val).ToString();
                                                }

                                                this.myDataGrid.Columns[48].CellStyle = rateStyle;
                                            }

                                            if (s49.IndexOf('.') > 0 && s49.EndsWith("00"))
                                            {
                                                decimal d_val = 0;

                                                if (decimal.TryParse(s49, out d_val))
                                                {
                                                    s49 = Common.Normalize(d_val).ToString();
                                                }

                                                // Styling column 49 needs the grid to have at least
                                                // 50 columns. An index the grid lacks throws, and
                                                // the rest of the file is then left to the catch.
                                                this.myDataGrid.Columns[49].CellStyle = rateStyle;
                                            }

                                            // The first argument is always null here. The 50
                                            // strings map to grid columns 0 to 49 in order.
                                            query_data = new CommonGenerayQueryData(null, s, s1, s2, s3, s4, s5, s6, s7, s8, s9
                                            , s10, s11, s12, s13, s14, s15, s16, s17, s18, s19
                                            , s20, s21, s22, s23, s24, s25, s26, s27, s28, s29
                                            , s30, s31, s32, s33, s34, s35, s36, s37, s38, s39
                                            , s40, s41, s42, s43, s44, s45, s46, s47, s48, s49);

                                            // When the list is already bound, as in page mode,
                                            // each added row reaches the grid at once through the
                                            // collection's change notifications.
                                            historyDatas.Add(query_data);

                                            // The first row read from this file marks where the
                                            // new page starts, for scrolling after an append.
                                            if (currentIndex == 1)
                                            {
                                                // Only the row with currentIndex 1 is kept. After a
                                                // page of 50 rows, the grid later scrolls to the
                                                // first of those 50 new rows.
                                                remain_data = query_data;
                                            }
                                        }
                                    }


                                }

                                // Column visibility follows the width of the last data row. If
                                // there are no data rows, ColumnsCount stays 0 and column
                                // visibility is left as it is.
                                if ((!PageMode || PageIndex == 0) && ColumnsCount > 0)
                                {
                                    // This pass covers every column, the last one included. With
                                    // 12 columns and a last row of 8 fields, columns 0 to 7 are
                                    // shown and columns 8 to 11 collapsed.
                                    for (int ii = 0; ii < this.myDataGrid.Columns.Count; ii++)
                                    {
                                        if (ii < ColumnsCount)
                                        {
                                            this.myDataGrid.Columns[ii].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            this.myDataGrid.Columns[ii].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }


                                // The collection is attached only when the grid has none. In page
                                // mode DoQuery keeps the existing collection, so new rows append
                                // to the visible list.
                                if (this.myDataGrid.ItemsSource == null)
                                {
                                    // For the first file of a fresh query, the list is bound only
                                    // after all its rows are read. Files for further sub accounts
                                    // then add to the bound list.
                                    this.myDataGrid.ItemsSource = this.historyDatas;
                                }

                                // Headers appear once there is any row. They are not hidden again
                                // here when the list is empty.
                                if (this.historyDatas.Count > 0)
                                {
                                    this.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                                }

                                // Any data row, even fewer than PageCount, re-enables next page.
                                // An empty page disables it.
                                if (currentIndex > 0)
                                {
                                    this.btn_down.IsEnabled = true;
                                }
                                else
                                {
                                    // With several sub accounts, whichever file arrives last
                                    // decides the button state. An empty last file disables it
                                    // even if earlier files had rows.
                                    this.btn_down.IsEnabled = false;
                                }

                                if (!PageMode || PageIndex == 0)
                                {
                                    DataGrid dataGrid = this.myDataGrid;
                                    // This assumes the grid template's first visual child is a
                                    // Decorator wrapping the ScrollViewer. If it is not, the
                                    // scroll reset is skipped.
                                    var obj = VisualTreeHelper.GetChild(dataGrid, 0);
                                    Decorator border = obj as Decorator;
                                    if (border != null)
                                    {
                                        ScrollViewer scroll = border.Child as ScrollViewer;
                                        // ScrollToTop resets the vertical offset, so a new first
                                        // page starts at its first row.
                                        scroll.ScrollToTop();
                                    }
                                }
                                else if (PageIndex > 0 && remain_data != null && historyDatas.Contains(remain_data))
                                {
                                    // The first row appended from this file is scrolled into view.
                                    // After next page, the grid then shows where the new page
                                    // begins instead of staying on the old rows.
                                    this.myDataGrid.ScrollIntoView(remain_data);
                                }
                            }
                        }
                    }
                }

                // The loading overlay is hidden after every file message, including ones that were
                // ignored.
                this.border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // Parse or grid errors are logged, and rows added before the error stay in
                // historyDatas. The overlay hide at the end of the try is skipped in that case.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Messages arrive for the groups registered in the constructor and in UserControl_Loaded.
        /// Group is dereferenced without a null check.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Each branch compares Group's text with a registered name, and a group that matches
            // none is ignored.
            try
            {
                // Data messages carry the path of a result file. No pending flag is checked, so
                // any matching file is shown.
                if (Group.ToString() == "OrderManager_QueryHistoryOrder" || Group.ToString() == "OrderManager_QueryHistoryFilled")
                {
                    // A data message without a path does nothing, and the overlay stays as it is.
                    if (MsgData != null)
                    {
                        string file = MsgData.ToString();
        
                        // The file is read synchronously inside the message handler, before the
                        // handler returns.
                        ShowDataFromFile(file);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryHistoryOrder_Error" || Group.ToString() == "OrderManager_QueryHistoryFilled_Error")
                {
                    // Only one error dialog is shown per query. The first error clears the flag,
                    // so later errors from other sub accounts, or with no query pending, return
                    // here.
                    if (m_type == 1)
                    {
                        if (isQueryHistoryOrder)
                        {
                            // The flag is cleared before the dialog is queued, so a second error
                            // that arrives while the first dialog is pending is dropped by this
                            // check.
                            isQueryHistoryOrder = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (isQueryHistoryFilled)
                        {
                            isQueryHistoryFilled = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                    

                    // A null error message still clears the flag, but it shows no dialog and does
                    // not hide the overlay.
                    if (MsgData != null)
                    {
                        // The code is made upper-case and the "ERROR:" prefix is removed. For
                        // example, "error:-300x" becomes "-300X", which is then matched by prefix.
                        string s = MsgData.ToString().ToUpper().Replace("ERROR:", "");

                        // The dialog and the overlay hide are queued on the dispatcher, so this
                        // call returns at once.
                        ShowQueryFaileMessageWindow(s);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    // An account update rebuilds the list. If the selected account remains, its
                    // rows and paging are kept.
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The message is "fontSize|rowHeight". Bad input throws and is caught by the
                    // outer handler.
                    string[] msgs = MsgData.ToString().Split('|');

                    // For example, "16|32" sets 16-point text and 32-unit rows. Convert.ToInt32
                    // rejects non-numeric text with a FormatException, and a message without '|'
                    // fails when reading msgs[1].
                    this.myDataGrid.FontSize = Convert.ToInt32(msgs[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(msgs[1]);

                    // Column widths are reset at idle priority, so the new font size has been laid
                    // out first.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            for (Int32 i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting the width to 0 and then back to Auto makes WPF measure
                                // the column again. Setting Auto alone when it is already Auto
                                // would not trigger a resize.
                                this.myDataGrid.Columns[i].Width = new DataGridLength(0.0);
                                this.myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }

                            // UpdateLayout runs the measure and arrange passes now, so the new
                            // widths take effect before the callback ends.
                            this.myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }//OnFrameworkMessageEx

        /// <summary>
        /// Maps an error code to a numbered dialog, puts the selected account in front of its text
        /// and shows it modally on the dispatcher, then hides the loading overlay. msg_type is the
        /// upper-cased code with "ERROR:" removed.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            // The code is logged before any mapping, so codes that show no dialog can still be
            // traced in the log.
            Func.SystemLogger(LogStatus.Debug, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);

            // The dialog opens through the dispatcher, so this can be called from the message
            // handler without blocking it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    int index = -1;
                    // Each known code prefix maps to a dialog index. Other codes show no dialog,
                    // but the overlay is still hidden.
                    if (msg_type.StartsWith("-300"))
                    {
                        // StartsWith also matches longer codes, so "-3001" also maps to 14.
                        index = 14;
                    }
                    else if (msg_type.StartsWith("-400"))
                    {
                        index = 15;
                    }
                    else if (msg_type.StartsWith("0"))
                    {
                        // The codes are tested in this order. "0" cannot clash with the other
                        // prefixes, because they all begin with '-'.
                        index = 16;
                    }
                    else if (msg_type.StartsWith("-500"))
                    {
                        index = 17;
                    }

                    // Index 0 is never used. -1 means no dialog.
                    if (index > 0)
                    {
                        var w = new DialogWindow(index, true, "", "");
                        // Owning the dialog by the host window keeps it above that window while it
                        // is open.
                        w.Owner = Window.GetWindow(this);

                        // With no account selected, the dialog shows its own text unchanged.
                        if (m_broker_acc != "")
                        {
                            string fcm = "";
                            string cust_id = "";

                            // An account in "id-customer" form is shown with the id replaced by
                            // its broker name, when one is known. A leading '-' (index 0) is
                            // treated as no separator.
                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int d_index = m_broker_acc.IndexOf('-');

                                // For example, "AB-123" gives fcm "AB" and cust_id "123". Only the
                                // first '-' splits, so "AB-1-2" gives cust_id "1-2".
                                fcm = m_broker_acc.Substring(0, d_index);
                                cust_id = m_broker_acc.Substring(d_index + 1);

                                if (Common.dict_broker_id_name.ContainsKey(fcm))
                                {
                                    fcm = Common.dict_broker_id_name[fcm];
                                    // When the broker id has a known name, that name replaces the
                                    // id in the shown prefix, and the dialog's own text follows
                                    // after a space.
                                    w.text1.Text = fcm + "-" + cust_id + " " + w.text1.Text;
                                }
                                else
                                {
                                    w.text1.Text = m_broker_acc + " " + w.text1.Text;
                                }
                            }
                            else
                            {
                                w.text1.Text = m_broker_acc + " " + w.text1.Text;
                            }
                        }

                        // ShowDialog blocks this callback until the dialog closes, so the overlay
                        // is hidden only after the user dismisses the dialog.
                        w.ShowDialog();
                    }

                    // The overlay is hidden even when the code maps to no dialog.
                    this.border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// The column-setting item carries Tag 2, which subitem_Click checks before opening the
        /// window.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            // The menu is created outside the try, so it is returned even when building its item
            // fails.
            var contextMenu = new ContextMenu();

            try
            {
                var item = new MenuItem();
                item.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // The Tag is boxed as an int. subitem_Click reads it back through ToString and
                // int.Parse, so it compares equal to 2.
                item.Tag = 2;
                item.FontSize = 14;
                // A click goes to subitem_Click, which opens the column-setting window.
                item.Click += subitem_Click;
                var image = new System.Windows.Controls.Image();
                // A missing icon throws into the catch, and the menu is returned without the item.
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                // The icon is drawn at 16 by 16, whatever the image's own size.
                image.Height = 16;
                image.Width = 16;
                item.Icon = image;
                contextMenu.Items.Add(item);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return contextMenu;
        }

        /// <summary>
        /// Handles the context-menu item. A sender that is not a MenuItem, or a Tag that is not a
        /// number, throws and is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;

                // Tag is parsed as an int. Only 2 opens the setting window.
                var indexA = int.Parse(item.Tag.ToString());

                if (indexA == 2)
                {
                    // The mouse position relative to the item is converted to screen coordinates
                    // before it is handed on.
                    var position = Mouse.GetPosition(item);

                    var pointToScreen = item.PointToScreen(position);

                    ShowSettingWindow(pointToScreen);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }//subitem_Click

        /// <summary>
        /// The point argument is not used. The window centres on its owner.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                // The window receives this control and is shown modally, so the menu handler waits
                // until it closes.
                var window = new ColumnSettingWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }//ShowSettingWindow

        /// <summary>
        /// The button is disabled until a result with rows enables it again, which blocks double
        /// clicks from skipping pages.
        /// </summary>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            this.btn_down.IsEnabled = false;
            // The page index goes up before the query, so PAGEIDX asks for the next page. The rows
            // already shown are kept because page mode is on.
            this.PageIndex++;
            // DoQuery keeps the bound list only while PageMode is on. The button is visible only
            // then, so a click appends the new page to the rows already shown.
            DoQuery();
        }

        /// <summary>
        /// Changing either date goes back to page 0 and hides next page. The rows shown stay until
        /// the next query.
        /// </summary>
        private void datePicker_start_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing a date does not send a query. The new range is used the next time the query
            // button is pressed, and files for the old range no longer match the pickers and are
            // skipped.
            ResetPageMode();
        }

        private void datePicker_end_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The end date gets the same reset, so a change to either date ends the current
            // paging.
            ResetPageMode();
        }

        /// <summary>
        /// Paging goes back to page 0 and next page is hidden. The grid contents are not touched.
        /// </summary>
        private void ResetPageMode()
        {
            // PageIndex 0 with PageMode off makes the next DoQuery replace the row list and ask
            // for the first page.
            this.PageIndex = 0;
            this.PageMode = false;
            ChangePageMode();
        }
    }
}
