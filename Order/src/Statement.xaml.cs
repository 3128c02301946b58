/*
 * Queries statement or delivery records for a chosen broker account and lists them in a data grid.
 * The control's kind comes from its Tag. DoQuery sends one general query per sub account over
 * ToggleButtons.TradeAPI. Results come back later through framework messages as file paths, and
 * ShowDataFromFile parses those files into CommonGenerayQueryData rows bound to the grid. The
 * account, date range, page index and two pending-query flags are shared state: changing the
 * account or dates resets paging, and the next-page button appends further pages to the same
 * collection. Errors arrive as messages that may open a dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FastOrderBox;
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;

namespace Order
{
    public partial class Statement : UserControl
    {
        /// <summary>
        /// Query kind parsed from the leading part of Tag in UserControl_Loaded: 1 selects
        /// statement queries and messages, 2 selects delivery ones. Any other value, including the
        /// 0 left by a failed parse, makes DoQuery send nothing and sends the error handler down
        /// its delivery-flag branch.
        /// </summary>
        private int m_type;

        /// <summary>
        /// Key of the selected account in Common.accountMap, also stored as each combo item's Tag.
        /// Empty means no account, so DoQuery returns early and the error dialog gets no account
        /// prefix. A key such as "B1-777" is split at its first dash when that prefix is built.
        /// </summary>
        private string m_broker_acc = "";

        /// <summary>
        /// Rows shown in the grid. A fresh collection replaces it whenever a non-paged query starts
        /// or the account changes, and the grid's ItemsSource is cleared at the same time so
        /// ShowDataFromFile rebinds to the new instance. In page mode, later pages are appended to
        /// the same instance, which the grid is already watching.
        /// </summary>
        private ObservableCollection<CommonGenerayQueryData> stateDatas = new ObservableCollection<CommonGenerayQueryData>();

        /// <summary>
        /// Becomes true once an accepted result file has a name prefix containing "Page". While
        /// true, DoQuery keeps earlier rows, the next-page button is visible, and header and column
        /// setup is limited to the first page. ResetPageMode and an account change set it back to
        /// false.
        /// </summary>
        private bool PageMode;

        /// <summary>
        /// Rows per page, sent as PAGECNT in every query whether paged or not; nothing in this
        /// control changes it from 50.
        /// </summary>
        private int PageCount = 50;

        /// <summary>
        /// Zero-based page, sent as PAGEIDX. btn_down_Click raises it by one per click and
        /// ResetPageMode sets it back to 0. A value of 0 also marks the first page for header setup
        /// and scroll-to-top.
        /// </summary>
        private int PageIndex;

        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded. WPF can raise Loaded again each time
        /// the control re-enters the visual tree, and message registration should not repeat.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Set by DoQuery when a statement query goes out, and cleared when a matching result file
        /// or an error arrives. The error branch of OnFrameworkMessageEx shows a dialog only while
        /// this flag is set, so an error arriving after the data, or with no query pending, is
        /// dropped.
        /// </summary>
        private bool isQueryStatement;

        /// <summary>
        /// Same role as isQueryStatement, for delivery queries (any m_type other than 1).
        /// </summary>
        private bool isQueryDeliver;

        /// <summary>
        /// Reads the grid font size and row height from app properties, falling back to 14 and 30.
        /// Under the Dark theme it gives the loading overlay a dark backdrop. It subscribes to
        /// account-update and size-change messages for every kind of statement view and builds the
        /// grid's context menu. Kind-specific messages are registered later in UserControl_Loaded,
        /// once Tag is known.
        /// </summary>
        public Statement()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            int fontSize = 14;
            int rowHeight = 30;
            // TryParse always overwrites the initial 14 and 30 and writes 0 on failure. A
            // non-numeric setting such as "abc" therefore reaches the check below as 0 and is
            // replaced by the default. The second argument here is only the fallback string handed
            // to GetAppCommonProperty.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowHeight);
            // Zero or negative values, whether from a failed parse or a bad setting, fall back to
            // the defaults; large values are not bounded.
            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            if (rowHeight <= 0)
            {
                rowHeight = 30;
            }
            myDataGrid.FontSize = fontSize;
            myDataGrid.RowHeight = rowHeight;
            // Only under the Dark theme is the loading overlay given the MainPageBG brush;
            // otherwise it keeps its existing background.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = (Func.GetResource("MainPageBG", null) as SolidColorBrush);
            }
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
            myDataGrid.ContextMenu = CreateContentMenu();
            // The second argument is the fallback label passed to the resource lookup with the
            // HistoryReport.Next key.
            btn_down.Content = Func.GetResource("HistoryReport.Next", "下一页 ▶").ToString();
        }

        /// <summary>
        /// On first load, parses the kind from Tag, registers that kind's result and error
        /// messages, shows the parent TabItem when the matching Enable flag is "1", and fills the
        /// account list. On every load, including later ones, it resets the date pickers to the
        /// month ending today, replacing any range the user picked. A null or non-numeric Tag
        /// returns before the date setup, but only on that first load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    if (base.Tag == null)
                    {
                        return;
                    }
                    string tag = base.Tag.ToString();
                    // Only the text before the first colon counts: a Tag of "2:extra" gives m_type
                    // 2, and a Tag without a colon is used whole.
                    string[] tagParts = tag.Split(':');
                    tag = tagParts[0];
                    // isFirstLoad is already false at this point, so a bad Tag is never retried on
                    // later loads and the control stays at m_type 0.
                    if (!int.TryParse(tag, out m_type))
                    {
                        return;
                    }
                    if (m_type == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryStatement", false);
                        Func.RegisterMessage(this, "OrderManager_QueryStatement_Error", false);
                    }
                    else if (m_type == 2)
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryDeliver", false);
                        Func.RegisterMessage(this, "OrderManager_QueryDeliver_Error", false);
                    }
                    // The tab is only ever made visible here, never hidden; if the flag is not
                    // "1", the TabItem keeps its current visibility. This has an effect only when
                    // the control's direct parent is a TabItem.
                    string appGlobalPermanentData = Func.GetAppGlobalPermanentData("EnableQueryStatement", "0", false);
                    if (appGlobalPermanentData == "1" && m_type == 1 && base.Parent != null)
                    {
                        TabItem tabItem = base.Parent as TabItem;
                        if (tabItem != null)
                        {
                            tabItem.Visibility = Visibility.Visible;
                        }
                    }
                    string appGlobalPermanentData2 = Func.GetAppGlobalPermanentData("EnableQueryDeliver", "0", false);
                    if (appGlobalPermanentData2 == "1" && m_type == 2 && base.Parent != null)
                    {
                        TabItem tabItem2 = base.Parent as TabItem;
                        if (tabItem2 != null)
                        {
                            tabItem2.Visibility = Visibility.Visible;
                        }
                    }
                    // Fills the account combo box now instead of waiting for the first
                    // OrderManager_OnAccountUpdate message.
                    OnAccountUpdate();
                }
                // Formatting and reparsing drops the time of day, giving today at midnight.
                // Neither picker can display dates after today; the start defaults to one month
                // back and the end to today. AddMonths clamps to the month's length, so starting
                // from the 31st of a month, the start becomes the last day of a shorter previous
                // month.
                DateTime dateTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                datePicker_start.DisplayDateEnd = dateTime;
                datePicker_end.DisplayDateEnd = dateTime;
                DateTime selectedDate = dateTime.AddMonths(-1);
                datePicker_start.SelectedDate = selectedDate;
                DateTime selectedDate2 = dateTime;
                datePicker_end.SelectedDate = selectedDate2;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the account combo box from Common.accountMap, keeping the previous selection if
        /// its key is still present. The SelectionChanged handler is detached during the rebuild so
        /// the clear and re-select steps do not run comboBox_account_SelectionChanged, which would
        /// wipe the grid. When the old account survives, loaded rows stay in place. When it is
        /// gone, the first account (or none) is chosen and the grid and rows are reset here.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // Paired with the += near the end; both sit inside the same try, so an exception
                // between them leaves the handler detached.
                comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;
                int selectedIndex = -1;
                comboBox_account.Items.Clear();
                // Items follow the dictionary's enumeration order, which fixes the combo order and
                // decides which account becomes the default when the old one is gone.
                foreach (string key in Common.accountMap.Keys)
                {
                    string showName = "";
                    // Display name precedence: first a name registered in
                    // ToggleButtons.dict_brokerAcc_showName, then the whole Account for the 1998_
                    // and 1999_ prefixes, otherwise the text after the first dash. For example, an
                    // Account of "AB-123-X" shows "123", since only element 1 of the split is
                    // used. An Account with no dash is shown whole.
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(key))
                    {
                        showName = ToggleButtons.dict_brokerAcc_showName[key];
                    }
                    else
                    {
                        if (Common.accountMap[key].Account.StartsWith("1998_") || Common.accountMap[key].Account.StartsWith("1999_"))
                        {
                            showName = Common.accountMap[key].Account;
                        }
                        else
                        {
                            string[] accountParts = Common.accountMap[key].Account.Split('-');
                            if (accountParts.Length > 1)
                            {
                                showName = accountParts[1];
                            }
                            else
                            {
                                showName = Common.accountMap[key].Account;
                            }
                        }
                    }
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = showName;
                    // The Tag holds the accountMap key, not the display name;
                    // comboBox_account_SelectionChanged reads it back into m_broker_acc.
                    comboBoxItem.Tag = key;
                    comboBox_account.Items.Add(comboBoxItem);
                    // Items are added one at a time, so IndexOf returns the just-added item's
                    // position. When no key matches, selectedIndex stays -1.
                    if (m_broker_acc == key)
                    {
                        selectedIndex = comboBox_account.Items.IndexOf(comboBoxItem);
                    }
                }
                if (selectedIndex >= 0)
                {
                    comboBox_account.SelectedIndex = selectedIndex;
                }
                else
                {
                    // The handler is detached, so setting SelectedIndex here does not update
                    // m_broker_acc; it is set directly to stay in step with the selection.
                    if (comboBox_account.Items.Count > 0)
                    {
                        comboBox_account.SelectedIndex = 0;
                        ComboBoxItem comboBoxItem2 = comboBox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = comboBoxItem2.Tag.ToString();
                    }
                    else
                    {
                        m_broker_acc = "";
                    }
                    // The rows belonged to an account that is no longer selected, so they are
                    // dropped. The loading overlay is hidden in case a query for the old account
                    // was still pending.
                    myDataGrid.ItemsSource = null;
                    stateDatas = new ObservableCollection<CommonGenerayQueryData>();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
                // With no accounts, paging is also reset and the next-page button hidden; when
                // accounts exist, paging is left as it was.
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

        /// <summary>
        /// A new search always starts at page 0 with paging off, so DoQuery clears the grid before
        /// sending.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            ResetPageMode();
            DoQuery();
        }

        /// <summary>
        /// Sends one general query per sub account of the selected account. Each carries the picked
        /// date range as yyyyMMdd plus PAGECNT and PAGEIDX; for example, after two next-page clicks
        /// the parameter ends in "&amp;PAGECNT=50&amp;PAGEIDX=2". Results are not returned here.
        /// They arrive later as framework messages carrying a file path, handled by
        /// OnFrameworkMessageEx and ShowDataFromFile.
        /// </summary>
        private void DoQuery()
        {
            try
            {
                // In page mode the existing rows stay, so ShowDataFromFile appends the next page.
                // Otherwise both the binding and the collection are replaced.
                if (!PageMode)
                {
                    myDataGrid.ItemsSource = null;
                    stateDatas = new ObservableCollection<CommonGenerayQueryData>();
                }
                // With no account, the grid is still cleared (outside page mode), but nothing is
                // sent and no overlay is shown.
                if (m_broker_acc == "")
                {
                    return;
                }
                // The overlay is hidden again by ShowDataFromFile, ShowQueryFaileMessageWindow or
                // an account change; if no response arrives it stays up. If either date picker has
                // no selection, .Value below throws after this point and the catch logs it with
                // the overlay still visible.
                border_loading.Visibility = Visibility.Visible;
                string appDictionariesRPath = Prop.AppDictionariesRPath;
                image_loading.GifSource = "pack://siteoforigin:,,,/" + appDictionariesRPath + "Images/loading.gif";
                // Each sub account gets its own request, so one query can be followed by several
                // result files and several ShowDataFromFile calls, all appending to the same
                // collection. An empty list sends nothing.
                var subBrokerAccountList = Common.GetSubBrokerAccountList(m_broker_acc);
                // ShowDataFromFile formats the pickers the same way to compare against the dates
                // in the file name, so the two formats must stay identical.
                string startDate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string endDate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
                foreach (string s in subBrokerAccountList)
                {
                    if (m_type == 1)
                    {
                        // The flag is set per request, but the first matching file or error clears
                        // it. Errors for the remaining sub accounts of the same query are then
                        // ignored.
                        isQueryStatement = true;
                        string param = "START_DATE=" + startDate + "&END_DATE=" + endDate + "&PAGECNT=" + PageCount + "&PAGEIDX=" + PageIndex;
                        ToggleButtons.TradeAPI.GeneralQuery(1, "QueryStatement", param, 1, s);
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery QueryStatement " + s + " param=" + param);
                    }
                    else if (m_type == 2)
                    {
                        isQueryDeliver = true;
                        string param2 = "START_DATE=" + startDate + "&END_DATE=" + endDate + "&PAGECNT=" + PageCount + "&PAGEIDX=" + PageIndex;
                        ToggleButtons.TradeAPI.GeneralQuery(1, "QueryDeliver", param2, 1, s);
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery QueryDeliver " + s + " param=" + param2);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches the active account and discards everything shown for the previous one: rows,
        /// headers, overlay, page mode and the next-page button. PageIndex itself is not reset
        /// here; btn_query_Click and the date handlers reset it before the next fresh query. No
        /// query is sent until the user asks for one.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // No selection leaves m_broker_acc empty, which makes DoQuery send nothing.
                if (comboBox_account.SelectedItem == null)
                {
                    m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem comboBoxItem = comboBox_account.SelectedItem as ComboBoxItem;
                    m_broker_acc = comboBoxItem.Tag.ToString();
                }
                // Unlike OnAccountUpdate, which drops rows only when the old account has vanished,
                // this path always discards them.
                myDataGrid.ItemsSource = null;
                stateDatas = new ObservableCollection<CommonGenerayQueryData>();
                // Headers stay hidden until ShowDataFromFile has added at least one row.
                myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
                border_loading.Visibility = Visibility.Collapsed;
                PageMode = false;
                ChangePageMode();
                btn_down.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for the framework messages registered in the constructor and in
        /// UserControl_Loaded; it dispatches on the Group text. Result messages carry a file path,
        /// error messages carry a code string, account updates rebuild the combo box, and size
        /// changes carry "fontSize|rowHeight". A null Group or any thrown exception is caught and
        /// logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Both result groups share one path. ShowDataFromFile checks the file's sub
                // account and dates, not which group delivered it.
                if (Group.ToString() == "OrderManager_QueryStatement" || Group.ToString() == "OrderManager_QueryDeliver")
                {
                    if (MsgData != null)
                    {
                        string file = MsgData.ToString();
                        ShowDataFromFile(file);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryStatement_Error" || Group.ToString() == "OrderManager_QueryDeliver_Error")
                {
                    // An error is shown only if a query of this kind is pending, and showing it
                    // clears the pending flag, so a second error for the same query is dropped.
                    // For example, "error:-400 msg" becomes "-400 MSG" after upper-casing and
                    // removing the prefix, and ShowQueryFaileMessageWindow maps that to dialog
                    // type 15.
                    if (m_type == 1)
                    {
                        if (isQueryStatement)
                        {
                            isQueryStatement = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (isQueryDeliver)
                    {
                        isQueryDeliver = false;
                    }
                    else
                    {
                        return;
                    }
                    // If MsgData is null, the pending flag is still cleared, but no dialog appears
                    // and the loading overlay stays visible.
                    if (MsgData != null)
                    {
                        string errorMessage = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(errorMessage);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // Expects "fontSize|rowHeight"; for example, "16|32" gives font 16 and row
                    // height 32. A non-numeric font throws before anything changes, while a
                    // missing or bad row height throws after the font is already set. Unlike the
                    // constructor, these values are not checked for zero or below.
                    string[] sizes = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sizes[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(sizes[1]);
                    // Deferred to ApplicationIdle so the new font has been applied and laid out
                    // before the columns are re-measured. Setting each width to 0 and then to Auto
                    // makes the Auto assignment a real change, so each column recomputes for the
                    // new font instead of keeping a size from the old one.
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)delegate
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0.0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the next-page button only in page mode. Visibility and enabled state are separate:
        /// ShowDataFromFile enables the button only when a file brought rows, and btn_down_Click
        /// disables it while a page loads.
        /// </summary>
        private void ChangePageMode()
        {
            if (PageMode)
            {
                btn_down.Visibility = Visibility.Visible;
            }
            else
            {
                btn_down.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads one result file into the grid when its name matches the current account and date
        /// range, and drops it otherwise. The name is read as prefix_subaccount_start_end, where
        /// the sub account may itself contain underscores. Lines starting with "**" are skipped, a
        /// line starting with "*" holds comma-separated headers, and any other line is a
        /// comma-separated data row of up to 50 fields. The first page sets headers, column
        /// visibility and scroll position; later pages only append rows and scroll to the first new
        /// one.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                // A missing file is ignored, though the overlay is still hidden at the end.
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Removes the extension text wherever it occurs in the name; for example,
                    // "QPage_ab_cd_S_E.txt" gives "QPage_ab_cd_S_E".
                    string fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    string[] nameParts = fileName.Split('_');
                    // Names with fewer than four underscore-separated parts are ignored. For
                    // "QPage_ab_cd_S_E" the parts are QPage, ab, cd, S and E. The last two are the
                    // dates, and removing "QPage_", "_S" and "_E" leaves the sub account "ab_cd".
                    if (nameParts.Length >= 4)
                    {
                        string fileStartDate = nameParts[nameParts.Length - 2];
                        string fileEndDate = nameParts[nameParts.Length - 1];
                        string subAccount = fileName.Replace(nameParts[0] + "_", "").Replace("_" + fileStartDate, "").Replace("_" + fileEndDate, "");
                        // A prefix containing "Page" switches the view into page mode, and nothing
                        // here switches it back; only ResetPageMode and an account change clear
                        // PageMode.
                        if (nameParts[0].Contains("Page"))
                        {
                            PageMode = true;
                        }
                        ChangePageMode();
                        var subBrokerAccountList = Common.GetSubBrokerAccountList(m_broker_acc);
                        // A file for a sub account of a different account, such as one still in
                        // flight after the user switched accounts, is dropped without touching the
                        // grid.
                        if (subBrokerAccountList.Contains(subAccount))
                        {
                            string startDate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                            string endDate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
                            // The dates must match the pickers exactly, so results for an earlier
                            // range that arrive after the user changed the dates are dropped. The
                            // pending flag is cleared only for accepted files.
                            if (startDate == fileStartDate && endDate == fileEndDate)
                            {
                                if (m_type == 1)
                                {
                                    isQueryStatement = false;
                                }
                                else
                                {
                                    isQueryDeliver = false;
                                }
                                // fieldCount ends up as the field count of the last data row read. rowCount
                                // counts the data rows in this file. The first data row is kept so
                                // that a later page can be scrolled to it.
                                int fieldCount = 0;
                                int rowCount = 0;
                                CommonGenerayQueryData firstRowData = null;
                                // StreamReader uses its default encoding here: UTF-8 unless a byte
                                // order mark says otherwise.
                                using (StreamReader streamReader = new StreamReader(file))
                                {
                                    string line;
                                    while ((line = streamReader.ReadLine()) != null)
                                    {
                                        // Lines beginning with "**" are skipped entirely. This
                                        // check has to come before the header check, because such
                                        // lines also start with "*".
                                        if (!line.StartsWith("**"))
                                        {
                                            if (line.StartsWith("*"))
                                            {
                                                // Headers are applied only on the first page, each
                                                // mapped by position onto an existing grid column. A
                                                // header line with more fields than the grid has
                                                // columns throws, and the catch abandons the rest of
                                                // the file.
                                                if (!PageMode || PageIndex == 0)
                                                {
                                                    string[] headers = line.Substring(1).Split(',');
                                                    for (int i = 0; i < headers.Length; i++)
                                                    {
                                                        string header = headers[i];
                                                        myDataGrid.Columns[i].Header = header;
                                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                                        myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                                    }
                                                    // Columns past the header count are hidden and given
                                                    // zero width. The loop stops one short of the column
                                                    // count, so the final column is not touched here.
                                                    // The visibility pass after reading resets every
                                                    // column's visibility anyway.
                                                    for (int j = headers.Length; j < myDataGrid.Columns.Count - 1; j++)
                                                    {
                                                        myDataGrid.Columns[j].Visibility = Visibility.Collapsed;
                                                        myDataGrid.Columns[j].Width = new DataGridLength(0.0);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Every non-header line counts, including a blank
                                                // one, which splits into one empty field and becomes
                                                // a row of empty strings.
                                                rowCount++;
                                                string[] fields = line.Split(',');
                                                fieldCount = fields.Length;
                                                // Each of the 50 positions is copied into its own
                                                // variable, with an empty string wherever the line
                                                // is too short. For example, a row with 3 fields
                                                // fills col, col1 and col2 and leaves the other 47
                                                // empty.
                                                string col  = "";
                                                if (fields.Length != 0)
                                                {
                                                    col  = fields[0];
                                                }
                                                string col1 = "";
                                                if (fields.Length > 1)
                                                {
                                                    col1 = fields[1];
                                                }
                                                string col2 = "";
                                                if (fields.Length > 2)
                                                {
                                                    col2 = fields[2];
                                                }
                                                string col3 = "";
                                                if (fields.Length > 3)
                                                {
                                                    col3 = fields[3];
                                                }
                                                string col4 = "";
                                                if (fields.Length > 4)
                                                {
                                                    col4 = fields[4];
                                                }
                                                string col5 = "";
                                                if (fields.Length > 5)
                                                {
                                                    col5 = fields[5];
                                                }
                                                string col6 = "";
                                                if (fields.Length > 6)
                                                {
                                                    col6 = fields[6];
                                                }
                                                string col7 = "";
                                                if (fields.Length > 7)
                                                {
                                                    col7 = fields[7];
                                                }
                                                string col8 = "";
                                                if (fields.Length > 8)
                                                {
                                                    col8 = fields[8];
                                                }
                                                string col9 = "";
                                                if (fields.Length > 9)
                                                {
                                                    col9 = fields[9];
                                                }
                                                string col10 = "";
                                                if (fields.Length > 10)
                                                {
                                                    col10 = fields[10];
                                                }
                                                string col11 = "";
                                                if (fields.Length > 11)
                                                {
                                                    col11 = fields[11];
                                                }
                                                string col12 = "";
                                                if (fields.Length > 12)
                                                {
                                                    col12 = fields[12];
                                                }
                                                string col13 = "";
                                                if (fields.Length > 13)
                                                {
                                                    col13 = fields[13];
                                                }
                                                string col14 = "";
                                                if (fields.Length > 14)
                                                {
                                                    col14 = fields[14];
                                                }
                                                string col15 = "";
                                                if (fields.Length > 15)
                                                {
                                                    col15 = fields[15];
                                                }
                                                string col16 = "";
                                                if (fields.Length > 16)
                                                {
                                                    col16 = fields[16];
                                                }
                                                string col17 = "";
                                                if (fields.Length > 17)
                                                {
                                                    col17 = fields[17];
                                                }
                                                string col18 = "";
                                                if (fields.Length > 18)
                                                {
                                                    col18 = fields[18];
                                                }
                                                string col19 = "";
                                                if (fields.Length > 19)
                                                {
                                                    col19 = fields[19];
                                                }
                                                string col20 = "";
                                                if (fields.Length > 20)
                                                {
                                                    col20 = fields[20];
                                                }
                                                string col21 = "";
                                                if (fields.Length > 21)
                                                {
                                                    col21 = fields[21];
                                                }
                                                string col22 = "";
                                                if (fields.Length > 22)
                                                {
                                                    col22 = fields[22];
                                                }
                                                string col23 = "";
                                                if (fields.Length > 23)
                                                {
                                                    col23 = fields[23];
                                                }
                                                string col24 = "";
                                                if (fields.Length > 24)
                                                {
                                                    col24 = fields[24];
                                                }
                                                string col25 = "";
                                                if (fields.Length > 25)
                                                {
                                                    col25 = fields[25];
                                                }
                                                string col26 = "";
                                                if (fields.Length > 26)
                                                {
                                                    col26 = fields[26];
                                                }
                                                string col27 = "";
                                                if (fields.Length > 27)
                                                {
                                                    col27 = fields[27];
                                                }
                                                string col28 = "";
                                                if (fields.Length > 28)
                                                {
                                                    col28 = fields[28];
                                                }
                                                string col29 = "";
                                                if (fields.Length > 29)
                                                {
                                                    col29 = fields[29];
                                                }
                                                string col30 = "";
                                                if (fields.Length > 30)
                                                {
                                                    col30 = fields[30];
                                                }
                                                string col31 = "";
                                                if (fields.Length > 31)
                                                {
                                                    col31 = fields[31];
                                                }
                                                string col32 = "";
                                                if (fields.Length > 32)
                                                {
                                                    col32 = fields[32];
                                                }
                                                string col33 = "";
                                                if (fields.Length > 33)
                                                {
                                                    col33 = fields[33];
                                                }
                                                string col34 = "";
                                                if (fields.Length > 34)
                                                {
                                                    col34 = fields[34];
                                                }
                                                string col35 = "";
                                                if (fields.Length > 35)
                                                {
                                                    col35 = fields[35];
                                                }
                                                string col36 = "";
                                                if (fields.Length > 36)
                                                {
                                                    col36 = fields[36];
                                                }
                                                string col37 = "";
                                                if (fields.Length > 37)
                                                {
                                                    col37 = fields[37];
                                                }
                                                string col38 = "";
                                                if (fields.Length > 38)
                                                {
                                                    col38 = fields[38];
                                                }
                                                string col39 = "";
                                                if (fields.Length > 39)
                                                {
                                                    col39 = fields[39];
                                                }
                                                string col40 = "";
                                                if (fields.Length > 40)
                                                {
                                                    col40 = fields[40];
                                                }
                                                string col41 = "";
                                                if (fields.Length > 41)
                                                {
                                                    col41 = fields[41];
                                                }
                                                string col42 = "";
                                                if (fields.Length > 42)
                                                {
                                                    col42 = fields[42];
                                                }
                                                string col43 = "";
                                                if (fields.Length > 43)
                                                {
                                                    col43 = fields[43];
                                                }
                                                string col44 = "";
                                                if (fields.Length > 44)
                                                {
                                                    col44 = fields[44];
                                                }
                                                string col45 = "";
                                                if (fields.Length > 45)
                                                {
                                                    col45 = fields[45];
                                                }
                                                string col46 = "";
                                                if (fields.Length > 46)
                                                {
                                                    col46 = fields[46];
                                                }
                                                string col47 = "";
                                                if (fields.Length > 47)
                                                {
                                                    col47 = fields[47];
                                                }
                                                string col48 = "";
                                                if (fields.Length > 48)
                                                {
                                                    col48 = fields[48];
                                                }
                                                // Position 49 is the last one read; any fields
                                                // beyond the 50th are dropped from the row.
                                                string col49 = "";
                                                if (fields.Length > 49)
                                                {
                                                    col49 = fields[49];
                                                }
                                                // Fetched once per data row. If the resource is
                                                // missing, the value is null and the columns below
                                                // receive a null CellStyle.
                                                Style rightAlignedStyle = Func.GetResource("RightAlignedCellStyle", null) as Style;
                                                // A field counts as a number to reformat when it has
                                                // a dot after its first character and ends in "00".
                                                // "12.500" and "3.00" qualify; "100" (no dot),
                                                // ".500" (dot first) and "1.50" do not. A qualifying
                                                // field is parsed as a decimal with the current
                                                // culture and replaced by Common.Normalize's result;
                                                // if parsing fails, the text stays as is. Either way
                                                // the whole column gets the right-aligned style, and
                                                // nothing in this control resets that style later.
                                                if (col.IndexOf('.') > 0 && col.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col, out var colValue))
                                                    {
                                                        col = Common.Normalize(colValue).ToString();
                                                    }
                                                    // CellStyle is a column property, so it applies to
                                                    // every row in the column, including rows loaded
                                                    // earlier, not just this one.
                                                    myDataGrid.Columns[0].CellStyle = rightAlignedStyle;
                                                }
                                                // The same test repeats for positions 1 through 49,
                                                // each writing the style to the column with the same
                                                // index. If a qualifying field falls beyond the
                                                // grid's last column, the lookup throws and the
                                                // catch ends the load.
                                                if (col1.IndexOf('.') > 0 && col1.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col1, out var col1Value))
                                                    {
                                                        col1 = Common.Normalize(col1Value).ToString();
                                                    }
                                                    myDataGrid.Columns[1].CellStyle = rightAlignedStyle;
                                                }
                                                if (col2.IndexOf('.') > 0 && col2.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col2, out var col2Value))
                                                    {
                                                        col2 = Common.Normalize(col2Value).ToString();
                                                    }
                                                    myDataGrid.Columns[2].CellStyle = rightAlignedStyle;
                                                }
                                                if (col3.IndexOf('.') > 0 && col3.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col3, out var col3Value))
                                                    {
                                                        col3 = Common.Normalize(col3Value).ToString();
                                                    }
                                                    myDataGrid.Columns[3].CellStyle = rightAlignedStyle;
                                                }
                                                if (col4.IndexOf('.') > 0 && col4.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col4, out var col4Value))
                                                    {
                                                        col4 = Common.Normalize(col4Value).ToString();
                                                    }
                                                    myDataGrid.Columns[4].CellStyle = rightAlignedStyle;
                                                }
                                                if (col5.IndexOf('.') > 0 && col5.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col5, out var col5Value))
                                                    {
                                                        col5 = Common.Normalize(col5Value).ToString();
                                                    }
                                                    myDataGrid.Columns[5].CellStyle = rightAlignedStyle;
                                                }
                                                if (col6.IndexOf('.') > 0 && col6.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col6, out var col6Value))
                                                    {
                                                        col6 = Common.Normalize(col6Value).ToString();
                                                    }
                                                    myDataGrid.Columns[6].CellStyle = rightAlignedStyle;
                                                }
                                                if (col7.IndexOf('.') > 0 && col7.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col7, out var col7Value))
                                                    {
                                                        col7 = Common.Normalize(col7Value).ToString();
                                                    }
                                                    myDataGrid.Columns[7].CellStyle = rightAlignedStyle;
                                                }
                                                if (col8.IndexOf('.') > 0 && col8.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col8, out var col8Value))
                                                    {
                                                        col8 = Common.Normalize(col8Value).ToString();
                                                    }
                                                    myDataGrid.Columns[8].CellStyle = rightAlignedStyle;
                                                }
                                                if (col9.IndexOf('.') > 0 && col9.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col9, out var col9Value))
                                                    {
                                                        col9 = Common.Normalize(col9Value).ToString();
                                                    }
                                                    myDataGrid.Columns[9].CellStyle = rightAlignedStyle;
                                                }
                                                if (col10.IndexOf('.') > 0 && col10.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col10, out var col10Value))
                                                    {
                                                        col10 = Common.Normalize(col10Value).ToString();
                                                    }
                                                    myDataGrid.Columns[10].CellStyle = rightAlignedStyle;
                                                }
                                                if (col11.IndexOf('.') > 0 && col11.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col11, out var col11Value))
                                                    {
                                                        col11 = Common.Normalize(col11Value).ToString();
                                                    }
                                                    myDataGrid.Columns[11].CellStyle = rightAlignedStyle;
                                                }
                                                if (col12.IndexOf('.') > 0 && col12.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col12, out var col12Value))
                                                    {
                                                        col12 = Common.Normalize(col12Value).ToString();
                                                    }
                                                    myDataGrid.Columns[12].CellStyle = rightAlignedStyle;
                                                }
                                                if (col13.IndexOf('.') > 0 && col13.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col13, out var col13Value))
                                                    {
                                                        col13 = Common.Normalize(col13Value).ToString();
                                                    }
                                                    myDataGrid.Columns[13].CellStyle = rightAlignedStyle;
                                                }
                                                if (col14.IndexOf('.') > 0 && col14.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col14, out var col14Value))
                                                    {
                                                        col14 = Common.Normalize(col14Value).ToString();
                                                    }
                                                    myDataGrid.Columns[14].CellStyle = rightAlignedStyle;
                                                }
                                                if (col15.IndexOf('.') > 0 && col15.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col15, out var col15Value))
                                                    {
                                                        col15 = Common.Normalize(col15Value).ToString();
                                                    }
                                                    myDataGrid.Columns[15].CellStyle = rightAlignedStyle;
                                                }
                                                if (col16.IndexOf('.') > 0 && col16.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col16, out var col16Value))
                                                    {
                                                        col16 = Common.Normalize(col16Value).ToString();
                                                    }
                                                    myDataGrid.Columns[16].CellStyle = rightAlignedStyle;
                                                }
                                                if (col17.IndexOf('.') > 0 && col17.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col17, out var col17Value))
                                                    {
                                                        col17 = Common.Normalize(col17Value).ToString();
                                                    }
                                                    myDataGrid.Columns[17].CellStyle = rightAlignedStyle;
                                                }
                                                if (col18.IndexOf('.') > 0 && col18.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col18, out var col18Value))
                                                    {
                                                        col18 = Common.Normalize(col18Value).ToString();
                                                    }
                                                    myDataGrid.Columns[18].CellStyle = rightAlignedStyle;
                                                }
                                                if (col19.IndexOf('.') > 0 && col19.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col19, out var col19Value))
                                                    {
                                                        col19 = Common.Normalize(col19Value).ToString();
                                                    }
                                                    myDataGrid.Columns[19].CellStyle = rightAlignedStyle;
                                                }
                                                if (col20.IndexOf('.') > 0 && col20.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col20, out var col20Value))
                                                    {
                                                        col20 = Common.Normalize(col20Value).ToString();
                                                    }
                                                    myDataGrid.Columns[20].CellStyle = rightAlignedStyle;
                                                }
                                                if (col21.IndexOf('.') > 0 && col21.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col21, out var col21Value))
                                                    {
                                                        col21 = Common.Normalize(col21Value).ToString();
                                                    }
                                                    myDataGrid.Columns[21].CellStyle = rightAlignedStyle;
                                                }
                                                if (col22.IndexOf('.') > 0 && col22.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col22, out var col22Value))
                                                    {
                                                        col22 = Common.Normalize(col22Value).ToString();
                                                    }
                                                    myDataGrid.Columns[22].CellStyle = rightAlignedStyle;
                                                }
                                                if (col23.IndexOf('.') > 0 && col23.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col23, out var col23Value))
                                                    {
                                                        col23 = Common.Normalize(col23Value).ToString();
                                                    }
                                                    myDataGrid.Columns[23].CellStyle = rightAlignedStyle;
                                                }
                                                if (col24.IndexOf('.') > 0 && col24.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col24, out var col24Value))
                                                    {
                                                        col24 = Common.Normalize(col24Value).ToString();
                                                    }
                                                    myDataGrid.Columns[24].CellStyle = rightAlignedStyle;
                                                }
                                                if (col25.IndexOf('.') > 0 && col25.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col25, out var col25Value))
                                                    {
                                                        col25 = Common.Normalize(col25Value).ToString();
                                                    }
                                                    myDataGrid.Columns[25].CellStyle = rightAlignedStyle;
                                                }
                                                if (col26.IndexOf('.') > 0 && col26.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col26, out var col26Value))
                                                    {
                                                        col26 = Common.Normalize(col26Value).ToString();
                                                    }
                                                    myDataGrid.Columns[26].CellStyle = rightAlignedStyle;
                                                }
                                                if (col27.IndexOf('.') > 0 && col27.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col27, out var col27Value))
                                                    {
                                                        col27 = Common.Normalize(col27Value).ToString();
                                                    }
                                                    myDataGrid.Columns[27].CellStyle = rightAlignedStyle;
                                                }
                                                if (col28.IndexOf('.') > 0 && col28.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col28, out var col28Value))
                                                    {
                                                        col28 = Common.Normalize(col28Value).ToString();
                                                    }
                                                    myDataGrid.Columns[28].CellStyle = rightAlignedStyle;
                                                }
                                                if (col29.IndexOf('.') > 0 && col29.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col29, out var col29Value))
                                                    {
                                                        col29 = Common.Normalize(col29Value).ToString();
                                                    }
                                                    myDataGrid.Columns[29].CellStyle = rightAlignedStyle;
                                                }
                                                if (col30.IndexOf('.') > 0 && col30.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col30, out var col30Value))
                                                    {
                                                        col30 = Common.Normalize(col30Value).ToString();
                                                    }
                                                    myDataGrid.Columns[30].CellStyle = rightAlignedStyle;
                                                }
                                                if (col31.IndexOf('.') > 0 && col31.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col31, out var col31Value))
                                                    {
                                                        col31 = Common.Normalize(col31Value).ToString();
                                                    }
                                                    myDataGrid.Columns[31].CellStyle = rightAlignedStyle;
                                                }
                                                if (col32.IndexOf('.') > 0 && col32.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col32, out var col32Value))
                                                    {
                                                        col32 = Common.Normalize(col32Value).ToString();
                                                    }
                                                    myDataGrid.Columns[32].CellStyle = rightAlignedStyle;
                                                }
                                                if (col33.IndexOf('.') > 0 && col33.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col33, out var col33Value))
                                                    {
                                                        col33 = Common.Normalize(col33Value).ToString();
                                                    }
                                                    myDataGrid.Columns[33].CellStyle = rightAlignedStyle;
                                                }
                                                if (col34.IndexOf('.') > 0 && col34.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col34, out var col34Value))
                                                    {
                                                        col34 = Common.Normalize(col34Value).ToString();
                                                    }
                                                    myDataGrid.Columns[34].CellStyle = rightAlignedStyle;
                                                }
                                                if (col35.IndexOf('.') > 0 && col35.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col35, out var col35Value))
                                                    {
                                                        col35 = Common.Normalize(col35Value).ToString();
                                                    }
                                                    myDataGrid.Columns[35].CellStyle = rightAlignedStyle;
                                                }
                                                if (col36.IndexOf('.') > 0 && col36.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col36, out var col36Value))
                                                    {
                                                        col36 = Common.Normalize(col36Value).ToString();
                                                    }
                                                    myDataGrid.Columns[36].CellStyle = rightAlignedStyle;
                                                }
                                                if (col37.IndexOf('.') > 0 && col37.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col37, out var col37Value))
                                                    {
                                                        col37 = Common.Normalize(col37Value).ToString();
                                                    }
                                                    myDataGrid.Columns[37].CellStyle = rightAlignedStyle;
                                                }
                                                if (col38.IndexOf('.') > 0 && col38.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col38, out var col38Value))
                                                    {
                                                        col38 = Common.Normalize(col38Value).ToString();
                                                    }
                                                    myDataGrid.Columns[38].CellStyle = rightAlignedStyle;
                                                }
                                                if (col39.IndexOf('.') > 0 && col39.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col39, out var col39Value))
                                                    {
                                                        col39 = Common.Normalize(col39Value).ToString();
                                                    }
                                                    myDataGrid.Columns[39].CellStyle = rightAlignedStyle;
                                                }
                                                if (col40.IndexOf('.') > 0 && col40.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col40, out var col40Value))
                                                    {
                                                        col40 = Common.Normalize(col40Value).ToString();
                                                    }
                                                    myDataGrid.Columns[40].CellStyle = rightAlignedStyle;
                                                }
                                                if (col41.IndexOf('.') > 0 && col41.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col41, out var col41Value))
                                                    {
                                                        col41 = Common.Normalize(col41Value).ToString();
                                                    }
                                                    myDataGrid.Columns[41].CellStyle = rightAlignedStyle;
                                                }
                                                if (col42.IndexOf('.') > 0 && col42.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col42, out var col42Value))
                                                    {
                                                        col42 = Common.Normalize(col42Value).ToString();
                                                    }
                                                    myDataGrid.Columns[42].CellStyle = rightAlignedStyle;
                                                }
                                                if (col43.IndexOf('.') > 0 && col43.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col43, out var col43Value))
                                                    {
                                                        col43 = Common.Normalize(col43Value).ToString();
                                                    }
                                                    myDataGrid.Columns[43].CellStyle = rightAlignedStyle;
                                                }
                                                if (col44.IndexOf('.') > 0 && col44.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col44, out var col44Value))
                                                    {
                                                        col44 = Common.Normalize(col44Value).ToString();
                                                    }
                                                    myDataGrid.Columns[44].CellStyle = rightAlignedStyle;
                                                }
                                                if (col45.IndexOf('.') > 0 && col45.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col45, out var col45Value))
                                                    {
                                                        col45 = Common.Normalize(col45Value).ToString();
                                                    }
                                                    myDataGrid.Columns[45].CellStyle = rightAlignedStyle;
                                                }
                                                if (col46.IndexOf('.') > 0 && col46.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col46, out var col46Value))
                                                    {
                                                        col46 = Common.Normalize(col46Value).ToString();
                                                    }
                                                    myDataGrid.Columns[46].CellStyle = rightAlignedStyle;
                                                }
                                                if (col47.IndexOf('.') > 0 && col47.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col47, out var col47Value))
                                                    {
                                                        col47 = Common.Normalize(col47Value).ToString();
                                                    }
                                                    myDataGrid.Columns[47].CellStyle = rightAlignedStyle;
                                                }
                                                if (col48.IndexOf('.') > 0 && col48.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col48, out var col48Value))
                                                    {
                                                        col48 = Common.Normalize(col48Value).ToString();
                                                    }
                                                    myDataGrid.Columns[48].CellStyle = rightAlignedStyle;
                                                }
                                                if (col49.IndexOf('.') > 0 && col49.EndsWith("00"))
                                                {
                                                    if (decimal.TryParse(col49, out var col49Value))
                                                    {
                                                        col49 = Common.Normalize(col49Value).ToString();
                                                    }
                                                    myDataGrid.Columns[49].CellStyle = rightAlignedStyle;
                                                }
                                                // The sub account goes first, followed by the 50
                                                // field values in order. Each row therefore records
                                                // which sub account it came from when several sub
                                                // accounts append to the same collection.
                                                CommonGenerayQueryData rowData = new CommonGenerayQueryData(subAccount, col, col1, col2, col3, col4, col5, col6, col7, col8, col9, col10, col11, col12, col13, col14, col15, col16, col17, col18, col19, col20, col21, col22, col23, col24, col25, col26, col27, col28, col29, col30, col31, col32, col33, col34, col35, col36, col37, col38, col39, col40, col41, col42, col43, col44, col45, col46, col47, col48, col49);
                                                // The grid is bound to this same collection on later
                                                // pages and for later files, so adding here updates
                                                // the grid at once.
                                                stateDatas.Add(rowData);
                                                // rowCount is per file, so this marks the first row
                                                // of this file, which is the first row of the newly
                                                // loaded page.
                                                if (rowCount == 1)
                                                {
                                                    firstRowData = rowData;
                                                }
                                            }
                                        }
                                    }
                                    streamReader.Close();
                                }
                                // Column visibility is reset from the field count of the last data
                                // row, overriding the hiding done after the header. If the file
                                // has no data rows, fieldCount is 0 and every column is collapsed.
                                if (!PageMode || PageIndex == 0)
                                {
                                    for (int k = 0; k < myDataGrid.Columns.Count; k++)
                                    {
                                        if (k < fieldCount)
                                        {
                                            myDataGrid.Columns[k].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            myDataGrid.Columns[k].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                                // Binds only when unbound. On a first page, DoQuery or an account
                                // change has just cleared the binding; for later pages, or a
                                // second sub account's file, the binding to the same collection is
                                // kept.
                                if (myDataGrid.ItemsSource == null)
                                {
                                    myDataGrid.ItemsSource = stateDatas;
                                }
                                // Headers stay hidden until at least one row exists in total,
                                // counting rows from earlier files of the same query.
                                if (stateDatas.Count > 0)
                                {
                                    myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                                }
                                // The button is re-enabled after any file with rows, even outside
                                // page mode where it is collapsed. An empty page leaves it
                                // disabled, which ends paging.
                                if (rowCount > 0)
                                {
                                    btn_down.IsEnabled = true;
                                }
                                else
                                {
                                    btn_down.IsEnabled = false;
                                }
                                if (!PageMode || PageIndex == 0)
                                {
                                    // Walks the DataGrid's template, expecting its first visual
                                    // child to be a Decorator that wraps the ScrollViewer. If the
                                    // template differs, the pattern match fails and nothing
                                    // scrolls. If the template has not been applied yet, GetChild
                                    // throws and the catch logs it.
                                    if (VisualTreeHelper.GetChild(myDataGrid, 0) is Decorator decorator && decorator.Child is ScrollViewer scrollViewer)
                                    {
                                        scrollViewer.ScrollToTop();
                                    }
                                }
                                else if (PageIndex > 0 && firstRowData != null && stateDatas.Contains(firstRowData))
                                {
                                    // Brings the first row of the new page into view, so the user
                                    // lands where the appended data starts.
                                    myDataGrid.ScrollIntoView(firstRowData);
                                }
                            }
                        }
                    }
                }
                // Hides the overlay for ignored files too. An exception above skips this line, so
                // the overlay can stay up after a failed load.
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps an error code string to a dialog type by its prefix and shows a modal dialog on the
        /// UI thread, with the account prepended to its text. The prefixes checked are "-300",
        /// "-400", "0" and "-500", giving types 14 to 17. Any other text shows no dialog but still
        /// hides the loading overlay. The work is queued with BeginInvoke, so the method returns
        /// before the dialog appears.
        /// </summary>
        public void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(LogStatus.Debug, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    int dialogType = -1;
                    // None of the four prefixes begins another, so the order of checks does not
                    // change the result. For example, "-4001" still maps to type 15 and "05" to
                    // type 16.
                    if (msg_type.StartsWith("-300"))
                    {
                        dialogType = 14;
                    }
                    else if (msg_type.StartsWith("-400"))
                    {
                        dialogType = 15;
                    }
                    else if (msg_type.StartsWith("0"))
                    {
                        dialogType = 16;
                    }
                    else if (msg_type.StartsWith("-500"))
                    {
                        dialogType = 17;
                    }
                    // A value of -1 means no known prefix matched.
                    if (dialogType > 0)
                    {
                        DialogWindow dialogWindow = new DialogWindow(dialogType, true, "", "");
                        dialogWindow.Owner = Window.GetWindow(this);
                        if (m_broker_acc != "")
                        {
                            string broker = "";
                            string account = "";
                            // A dash after the first character splits the key into broker id and
                            // account; for example, "B1-777" gives broker "B1" and account "777".
                            // If the id is in Common.dict_broker_id_name, the mapped name replaces
                            // it, so the text starts with that name followed by "-777". Otherwise
                            // the raw key is prepended.
                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int dashIndex = m_broker_acc.IndexOf('-');
                                broker = m_broker_acc.Substring(0, dashIndex);
                                account = m_broker_acc.Substring(dashIndex + 1);
                                if (Common.dict_broker_id_name.ContainsKey(broker))
                                {
                                    broker = Common.dict_broker_id_name[broker];
                                    dialogWindow.text1.Text = broker + "-" + account + " " + dialogWindow.text1.Text;
                                }
                                else
                                {
                                    dialogWindow.text1.Text = m_broker_acc + " " + dialogWindow.text1.Text;
                                }
                            }
                            else
                            {
                                dialogWindow.text1.Text = m_broker_acc + " " + dialogWindow.text1.Text;
                            }
                        }
                        // ShowDialog blocks this dispatcher callback until the user closes the
                        // dialog, so the overlay is hidden only afterwards.
                        dialogWindow.ShowDialog();
                    }
                    // Runs whether or not a dialog was shown, which is why unknown codes still end
                    // the loading state.
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Builds the grid's context menu with a single column-setting item, whose Tag of 2 is the
        /// action code subitem_Click checks. If anything fails before the item is added, such as
        /// loading the icon, the exception is logged and the menu is returned without the item.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                menuItem.Tag = 2;
                menuItem.FontSize = 14.0;
                menuItem.Click += subitem_Click;
                System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                icon.Height = 16;
                icon.Width = 16;
                menuItem.Icon = icon;
                contextMenu.Items.Add(menuItem);
                return contextMenu;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contextMenu;
        }

        /// <summary>
        /// Dispatches context menu clicks by their numeric Tag; only 2 is handled. A Tag that is
        /// not an integer makes int.Parse throw, and the exception is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem menuItem)
                {
                    int action = int.Parse(menuItem.Tag.ToString());
                    if (action == 2)
                    {
                        Point point = Mouse.GetPosition(menuItem);
                        Point screenPoint = menuItem.PointToScreen(point);
                        ShowSettingWindow(screenPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column-setting window for this control as a modal dialog centred on its owner;
        /// the call returns only after the window closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow columnSettingWindow = new ColumnSettingWindow(this);
                columnSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                columnSettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Requests the next page. The button is disabled first so repeated clicks cannot skip
        /// pages before the current one arrives. PageIndex then goes up by one, for example from 0
        /// to 1, and DoQuery, still in page mode, appends instead of clearing. The button is
        /// re-enabled only when an accepted file contains rows.
        /// </summary>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            btn_down.IsEnabled = false;
            PageIndex++;
            DoQuery();
        }

        /// <summary>
        /// Changing either date ends paging, so the next query starts at page 0. Rows already shown
        /// stay until a new query or an account change clears them. Files for the old range that
        /// arrive afterwards are dropped by the date check in ShowDataFromFile.
        /// </summary>
        private void datePicker_start_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetPageMode();
        }

        /// <summary>
        /// Same reset as for the start date.
        /// </summary>
        private void datePicker_end_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetPageMode();
        }

        /// <summary>
        /// Returns paging to its initial state: page 0, page mode off and the next-page button
        /// hidden. It does not clear the rows or the binding; DoQuery does that when it next runs
        /// outside page mode.
        /// </summary>
        private void ResetPageMode()
        {
            PageIndex = 0;
            PageMode = false;
            ChangePageMode();
        }
    }
}
