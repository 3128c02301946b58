/*
 * Shows the shared exercise records in Common.exerciseDatas in a DataGrid through a filtered
 * ListCollectionView, and lets the user cancel records or request a fresh query through
 * ToggleButtons.TradeAPI. SetFilter rebuilds the view's predicate from the current group's visible
 * accounts, the radio-button list type, the product type and an optional target symbol list. The
 * filter is reapplied on load, on radio clicks and when OnFrameworkMessageEx receives one of the
 * message names registered in the constructor. Column visibility, display order and frozen count
 * are stored as app common properties. SaveColumnSetting writes them whenever a column moves or
 * the column settings change, and RestoreColumnSetting reads them back once on first load while
 * the move handler is detached.
 */
namespace Order
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    using I4Framework;
    using static I4Framework.Define;
    using CommonControl;
    using TCoreAPI;
    using TCTradeWrapperAPILib;

    /// <summary>
    /// ExerciseStatus.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class ExerciseStatus : UserControl
    {
        /// <summary>
        /// Wraps the shared Common.exerciseDatas collection. Its Filter is replaced on every
        /// SetFilter call, so the grid shows whatever the last predicate accepts.
        /// </summary>
        public ListCollectionView view;
        /// <summary>
        /// Set from the checked radio button's Tag. With 0 the filter keeps every row that passes
        /// the account check. With 1 it keeps only rows with a non-empty ExecOrderSysID whose
        /// ExecStatus is neither "-1" nor "-2".
        /// </summary>
        private int listType = 0;
        /// <summary>
        /// WPF raises Loaded again each time the control re-enters the visual tree. This flag
        /// limits the one-time setup to the first call, and later calls only reapply the filter.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Display index of the last right-clicked header or cell, or -1 when none has been
        /// clicked. Freezing sets FrozenColumnCount to this value plus one. For example, a
        /// right-click on display index 2 followed by Freeze gives a count of 3.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// The last symbol list passed to SetFilter. The refresh paths reuse it so they keep the
        /// same symbol restriction, and null means no list is applied.
        /// </summary>
        private List<string> targetSymbols;

        /// <summary>
        /// Static reference to the most recently constructed instance. A second instance overwrites
        /// it.
        /// </summary>
        public static ExerciseStatus self;
        /// <summary>
        /// Wires up the handlers, applies the stored frozen-column count and sizing, binds the grid
        /// to the shared collection and registers for framework messages. No filter is set here;
        /// the first one is applied on Loaded.
        /// </summary>
        public ExerciseStatus()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            ExerciseStatus.self = this;

            this.Loaded += this.ExerciseStatus_Loaded;
            this.myDataGrid.ColumnDisplayIndexChanged += this.myDataGrid_ColumnDisplayIndexChanged;

            // The stored count goes through int.Parse, so a non-numeric value throws out of the
            // constructor. The default "0" leaves no column frozen.
            int frozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ExerciseFrozenColumn", "0").ToString());
            this.myDataGrid.FrozenColumnCount = frozenColumnCount;

            this.myDataGrid.MouseRightButtonUp += this.myDataGrid_MouseRightButtonUp;

            int colFontSize = 14;
            int colRowHeight = 30;
            // TryParse writes 0 to its out variable on failure, overwriting the initial values.
            // The checks below restore the defaults. For example, "abc" gives 0, which is reset to
            // 14, and a stored "-5" row height is reset to 30.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out colFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out colRowHeight);
            if (colFontSize <= 0)
                colFontSize = 14;
            if (colRowHeight <= 0)
                colRowHeight = 30;
            this.myDataGrid.FontSize = colFontSize;
            this.myDataGrid.RowHeight = colRowHeight;

            this.radioBtn0.Click += this.radioBtn_Click;
            this.radioBtn1.Click += this.radioBtn_Click;
            this.btn_allcancel.Click += this.btn_allcancel_Click;
            this.btn_query.Click += this.Btn_query_Click;

            // Rows come from the view rather than the collection directly, so replacing
            // view.Filter controls which records the grid and its Items property contain.
            this.view = new ListCollectionView(Common.exerciseDatas);
            myDataGrid.ItemsSource = view;

            // A button whose content resolves to the literal "NULLCOL" is hidden entirely rather
            // than shown with that text.
            if (this.btn_allcancel.Content.ToString() == "NULLCOL")
                this.btn_allcancel.Visibility = Visibility.Collapsed;

            if (this.btn_query.Content.ToString() == "NULLCOL")
                this.btn_query.Visibility = Visibility.Collapsed;

            // Each name registered here is a Group string that OnFrameworkMessageEx compares
            // against to choose its action.
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);
            Func.RegisterMessage(this, "OrderManager_RefreshExerciseData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
            Func.RegisterMessage(this, "OrderManager_ExerciseStatusScrollIntoView", false);

            #region Theme 黑暗
            // Under the dark theme the radio buttons take the grid's foreground brush so their
            // text stays readable.
            if (Common.AppExtendedResources == "Dark")
            {
                this.radioBtn0.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                this.radioBtn1.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
            }
            #endregion
            this.col_product.Header = Func.GetResource("ExerciseStatus.k36", "品种").ToString();
            this.col_underlying.Header = Func.GetResource("ExerciseStatus.k37", "标的代码").ToString();
        }

        /// <summary>
        /// Sends one cancel request for a record through GeneralQuery, tagged with
        /// BrokerID-Account. ActionType "1" or "2" sends ExecEtfOptExercise with ACTIONTYPE=3 and
        /// the record's ExecOrderSysID. ActionType "3" sends SELFCLOSEDELETE with the self-close
        /// flag. Any other ActionType sends nothing, and failures are only logged.
        /// </summary>
        private void CancelExercise(ExerciseData data)
        {
            try
            {
                if (data.ActionType == "1" || data.ActionType == "2")
                {
                    // For Symbol A, Volume 2 and ExecOrderSysID B this builds
                    // "SYMBOL=A&VOLUME=2&ACTIONTYPE=3&ID=B". A non-empty SelfCloseRef R then
                    // appends a second "&ID=R".
                    string ctrl_data = "SYMBOL=" + data.Symbol + "&VOLUME=" + data.Volume + "&ACTIONTYPE=3&ID=" + data.ExecOrderSysID;
                    if (!string.IsNullOrEmpty(data.SelfCloseRef))
                        ctrl_data += "&ID=" + data.SelfCloseRef;
                    // Uses the same BrokerID-Account form that SetFilter matches against the
                    // group's account list.
                    string param = data.BrokerID + "-" + data.Account;
                    int msg_tag = 1;
                    ToggleButtons.TradeAPI.GeneralQuery(msg_tag,
                                                        "ExecEtfOptExercise",
                                                        ctrl_data,
                                                        1,
                                                        param);
                    Func.SystemLogger(LogStatus.Normal, this, "[CancelExercise] 取消申請 TradeAPI.GeneralQuery ExecEtfOptExercise " + ctrl_data + " " + param);
                }
                else if (data.ActionType == "3")
                {
                    try
                    {
                        // Unlike the branch above, no volume or ExecOrderSysID is sent here; only
                        // the symbol, the self-close flag and an optional SelfCloseRef ID.
                        String ctrl_data = "SYMBOL=" + data.Symbol + "&SELFCLOSEFLAG=" + data.SelfCloseFlag;
                        if (!string.IsNullOrEmpty(data.SelfCloseRef))
                            ctrl_data += "&ID=" + data.SelfCloseRef;
                        string param = data.BrokerID + "-" + data.Account;
                        int msg_tag = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(msg_tag,
                                                            "SELFCLOSEDELETE",
                                                            ctrl_data,
                                                            1,
                                                            param);
                        Func.SystemLogger(LogStatus.Normal, this, "[CancelExercise] 取消自對沖 TradeAPI.GeneralQuery SELFCLOSEDELETE " + ctrl_data + " " + param);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Collects the accounts of the current group whose AccountType contains "O" and publishes
        /// one Do_QueryExecEtfOptExercise topic per account. If no account qualifies, it shows a
        /// single-button notice instead.
        /// </summary>
        private void Btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> optionAccounts = new List<string>();
                // An account missing from Common.accountMap throws and is logged. The foreach then
                // stops, so no query is published for any account.
                foreach (string account in Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList())
                {
                    if (Common.accountMap[account].AccountType.Contains("O"))
                    {
                        optionAccounts.Add(account);
                    }
                }

                if (optionAccounts.Count > 0)
                {
                    foreach (string account in optionAccounts)
                    {
                        object result = null;
                        ToggleButtons.TradeAPI.TopicPublish("Do_QueryExecEtfOptExercise", 1, account, ref result);
                        Func.SystemLogger(LogStatus.Normal, this, "[Btn_query_Click] TopicPublish Do_QueryExecEtfOptExercise " + account);
                    }
                }
                else
                {
                    // The dialog is owned by this control's window and centred on it, with the
                    // second button hidden so only acknowledgement is possible.
                    TCoreAPI.DialogWindow Window = new TCoreAPI.DialogWindow(false);
                    Window.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.NoOptionAccount", "未选择期权帐号").ToString();
                    Window.btn_no.Visibility = Visibility.Collapsed;
                    Window.Owner = System.Windows.Window.GetWindow(this);
                    Window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks for confirmation once, then cancels every row currently shown whose BtnEnable is
        /// true. Because Items comes from the filtered view, rows hidden by the filter are never
        /// cancelled.
        /// </summary>
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no visible rows, no confirmation dialog is shown.
                if (this.myDataGrid.Items.Count == 0)
                    return;

                TCoreAPI.DialogWindow Window = new TCoreAPI.DialogWindow(false);
                Window.Owner = Application.Current.MainWindow;
                Window.Width = 320;
                Window.Height = 180;
                Window.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k27", "是否确定全部取消？").ToString();
                Window.ShowDialog();
                // DialogResult stays null when the dialog closes without a result, so only an
                // explicit true goes on to cancel.
                if (Window.DialogResult != null)
                {
                    if (Window.DialogResult == true)
                    {
                        foreach (ExerciseData qty in this.myDataGrid.Items)
                        {
                            if (qty.BtnEnable)
                                CancelExercise(qty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records which column was right-clicked so the Freeze menu item knows how many columns to
        /// freeze.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The original source is usually an inner element such as a TextBlock, so the code
                // climbs the visual tree to the enclosing cell or header.
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) &&
                        !(dep is DataGridCell) &&
                        !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                // A click outside any cell or header, such as on empty grid space, leaves
                // frozenColumnIndex unchanged.
                if (dep == null)
                    return;

                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                    frozenColumnIndex = columnHeader.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only a click that leaves the button checked changes listType. The filter is then
        /// reapplied with the current symbol list. A Tag that is not an integer throws and is
        /// logged.
        /// </summary>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton btn = sender as RadioButton;
                if (btn != null)
                {
                    // IsChecked is a nullable bool, so it is compared with true rather than used
                    // directly.
                    if (btn.IsChecked == true)
                    {
                        this.listType = int.Parse(btn.Tag.ToString());
                        SetFilter(this.targetSymbols);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On the first call this runs the one-time setup; every call then reapplies the filter.
        /// </summary>
        private void ExerciseStatus_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.isFirstLoad)
                {
                    this.isFirstLoad = false;

                    // When the EnableExerciseStatus setting is "0" and the parent is a TabItem,
                    // the tab is hidden and the rest of the setup is skipped. isFirstLoad is
                    // already false by then, so later loads go straight to the final SetFilter
                    // call.
                    string enableExerciseStatus = Func.GetAppGlobalPermanentData("EnableExerciseStatus", "1", false);
                    if (enableExerciseStatus == "0" && this.Parent != null)
                    {
                        TabItem tabItem = this.Parent as TabItem;
                        if (tabItem != null)
                        {
                            tabItem.Visibility = Visibility.Collapsed;
                            return;
                        }
                    }

                    #region 初始化篩選合約列表
                    // TargetSymbolList is comma-separated. An empty value applies the filter
                    // without a symbol list.
                    var list_symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (list_symbol == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var symbolList = list_symbol.Split(',').ToList();
                        SetFilter(symbolList);
                    }
                    #endregion

                    #region 設定欄位顯示、行號
                    try
                    {
                        // Tag holds a comma list of column positions in Columns, not display
                        // indexes. Listed positions are shown and all others collapsed; for
                        // example, "0,2" shows only columns 0 and 2. The match compares whole
                        // strings, so "1" does not match "10".
                        if (this.Tag != null)
                        {
                            string colShow = this.Tag.ToString();
                            var colShows = colShow.Split(',');
                            for (int i = 0; i < this.myDataGrid.Columns.Count; i++)
                            {
                                if (colShows.Contains(i.ToString()))
                                {
                                    this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this.myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        // The menu is built once here. ContextMenuOpening later relabels its first
                        // item to match the frozen state.
                        this.myDataGrid.ContextMenu = CreateContentMenu();
                        this.myDataGrid.ContextMenuOpening += this.myDataGrid_ContextMenuOpening;

                        // Assigning DisplayIndex during the restore raises
                        // ColumnDisplayIndexChanged. Without detaching, SaveColumnSetting would
                        // store a half-restored order over the saved one.
                        this.myDataGrid.ColumnDisplayIndexChanged -= this.myDataGrid_ColumnDisplayIndexChanged;
                        // Runs after the Tag-based visibility, so any stored visibility overrides
                        // the Tag for text columns.
                        RestoreColumnSetting();
                        this.myDataGrid.ColumnDisplayIndexChanged += this.myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    #endregion

                    #region 帳號分群
                    List<string> list = new List<string>();
                    list.Add("LoginID");
                    List<string> grouplist = new List<string>();
                    grouplist.Add(Func.GetResource("ExerciseStatus.k01", "Account").ToString());
                    SetGroup(list, grouplist);
                    #endregion
                }

                // On the first load this repeats the filter just set, because SetFilter already
                // stored the list in targetSymbols. On later loads it is the only step.
                SetFilter(this.targetSymbols);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public void SetGroup(List<string> list, List<string> grouplist)
        {
        }

        /// <summary>
        /// The first menu item toggles between Release and Freeze depending on whether any column
        /// is frozen, swapping its label and icon to match. This relies on CreateContentMenu
        /// putting the freeze item at index 0.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (this.myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem menuitem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
                        menuitem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image img = new Image();
                        img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        menuitem.Icon = img;
                    }
                    else
                    {
                        MenuItem menuitem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
                        menuitem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image img = new Image();
                        img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        menuitem.Icon = img;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid menu in this order: freeze (Tag 1), CSV export (Tag 3), a separator, and
        /// column settings (Tag 2). Every item routes through subitem_Click by Tag. If building
        /// fails partway, the menu holds only the items added so far.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem item = new MenuItem();
                // The empty default label is replaced with the Freeze or Release text each time
                // the menu opens.
                item.Header = Func.GetResource("TradeReport.k60", "").ToString();
                item.Tag = 1;
                item.FontSize = 14;
                item.Click += this.subitem_Click;
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                item.Icon = img;
                menu.Items.Add(item);

                item = new MenuItem();
                item.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                item.Tag = 3;
                item.FontSize = 14;
                item.Click += this.subitem_Click;
                img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                item.Icon = img;
                menu.Items.Add(item);

                menu.Items.Add(new Separator());

                item = new MenuItem();
                item.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                item.Tag = 2;
                item.FontSize = 14;
                item.Click += this.subitem_Click;

                img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                item.Icon = img;
                menu.Items.Add(item);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }
        /// <summary>
        /// Dispatches on the clicked item's integer Tag.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int tag = int.Parse(item.Tag.ToString());
                switch (tag)
                {
                    case 1:
                        // Acts as a toggle. If columns are already frozen, the index is reset to
                        // -1 so the count becomes 0. Otherwise the count is the last right-clicked
                        // display index plus one. For example, right-clicking display index 1 and
                        // freezing gives 2, and choosing the item again gives 0. With no prior
                        // right-click nothing is frozen.
                        if (this.myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }

                        this.myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;

                        // Saved under the same key the constructor reads, so the frozen count
                        // survives a restart.
                        Func.SetAppCommonProperty("OrderManager_ExerciseFrozenColumn", this.myDataGrid.FrozenColumnCount.ToString());

                        Func.SendMessage(this, MessageType.GetData, this.myDataGrid.FrozenColumnCount, "OrderManager_ExerciseFrozenColumn");
                        break;
                    case 2:
                        Point point = Mouse.GetPosition(item);
                        Point screenPoint = item.PointToScreen(point);
                        ShowSettingWindow(screenPoint);
                        break;
                    case 3:
                        // Exports the grid under the localized "Exercise Status" title.
                        Common.ExportCsv(this.myDataGrid, Func.GetResource("TradeReport.k624", "Exercise Status").ToString(), 4);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens the column settings dialog modally for this control and blocks until it closes.
        /// The point argument is not used.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow cs = new ColumnSettingWindow(this);
                cs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cs.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies ColumnSettingWindow.colDatas to the text columns by matching header text to each
        /// entry's Name; the first match sets the visibility. A text column with an empty header
        /// matches the entry named by the Quote.k19 resource. Template columns and unmatched
        /// columns keep their visibility. The result is then stored through SaveColumnSetting.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (DataGridColumn col in this.myDataGrid.Columns)
                {
                    var textCol = col as DataGridTextColumn;
                    if (textCol != null)
                    {
                        if (textCol.Header != null)
                        {
                            foreach (var item in ColumnSettingWindow.colDatas)
                            {
                                if (textCol.Header.ToString() == item.Name)
                                {
                                    textCol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else
                                {
                                    if (textCol.Header.ToString() == "" && item.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                    {
                                        textCol.Visibility = item.Check ? Visibility.Visible : Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the framework messages registered in the constructor by comparing Group's string
        /// value; unknown names are ignored. Any exception, including a null Group or MsgData, is
        /// logged and the message is dropped.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Both refresh messages reapply the predicate with the stored symbol list, which
                // makes the view re-evaluate rows that were added or changed.
                if (Group.ToString() == "OrderManager_RefreshData")
                {
                    SetFilter(this.targetSymbols);
                }
                else if (Group.ToString() == "OrderManager_RefreshExerciseData")
                {
                    SetFilter(this.targetSymbols);
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    foreach (ExerciseData data in Common.exerciseDatas)
                    {
                        // Refreshes each record's display name after a symbol lookup update,
                        // including records currently hidden by the filter.
                        data.ContractName = Util.GetSymbolName(data.Symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list. An empty string removes the list
                    // restriction, and either form becomes the new targetSymbols for later
                    // refreshes.
                    string list = MsgData.ToString();
                    if (list == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var symblist = list.Split(',').ToList();
                        SetFilter(symblist);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = true;
                    this.btn_query.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = false;
                    this.btn_query.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "font|height". For example, "16|32" sets FontSize 16 and
                    // RowHeight 32. A missing or non-numeric part throws and is logged.
                    var fontAndHeight = MsgData.ToString().Split('|');
                    this.myDataGrid.FontSize = Convert.ToInt32(fontAndHeight[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(fontAndHeight[1]);

                    // Posted at ApplicationIdle so the new font has been applied before the
                    // columns are resized. Setting each width to 0 and then back to Auto makes
                    // auto-sizing recompute from scratch, so columns can shrink as well as grow.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < this.myDataGrid.Columns.Count; i++)
                            {
                                this.myDataGrid.Columns[i].Width = new DataGridLength(0);
                                this.myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            this.myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_ExerciseStatusScrollIntoView")
                {
                    // Only an ExerciseData payload scrolls the grid; any other object is ignored.
                    ExerciseData data = MsgData as ExerciseData;
                    if (data != null)
                    {
                        this.myDataGrid.ScrollIntoView(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the list, then posts the new predicate to the dispatcher at Normal priority, so
        /// the view re-filters later on the UI thread rather than during this call. The predicate
        /// reads listType, productType and groupID each time it runs but keeps the list captured
        /// here.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            this.targetSymbols = list_symbol;
            if (this.view != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        this.view.Filter = delegate (object item)
                        {
                            var data = item as ExerciseData;
                            if (data != null)
                            {
                                // A row passes only if its BrokerID-Account key is in the current
                                // group's account list. An unknown group hides every row.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                    {
                                        var showData = true;

                                        if (this.listType == 0)
                                        {
                                            showData = true;
                                        }
                                        else if (this.listType == 1)//執行
                                        {
                                            if (data.ExecOrderSysID != "")
                                                showData = true;
                                            else
                                                showData = false;

                                            if (data.ExecStatus == "-1" || data.ExecStatus == "-2")
                                                showData = false;
                                        }

                                        // Product type 0 shows every row that passed the checks
                                        // above. Types 1 and 2 need the symbol to contain "TC.S."
                                        // or "TC.F." respectively. Every other type falls through
                                        // to the symbol-list rules below.
                                        if (ToggleButtons.productType == 0)
                                            return showData;
                                        else if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S."))//股票
                                            return showData;
                                        else if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F."))//期货
                                            return showData;
                                        else
                                        {
                                            // Without a symbol list, type 3 accepts symbols
                                            // containing "TC.O." or "TC.F." and any other type
                                            // shows nothing.
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                if (ToggleButtons.productType == 3 && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F.")))//期权、期货
                                                    return showData;
                                            }
                                            else
                                            {
                                                // With a list, the first four dot-separated parts
                                                // form symbol_only and the first three form
                                                // underlying_only. For example, "TC.F.X.Y.Z" gives
                                                // "TC.F.X.Y" and "TC.F.X". Symbols with fewer than
                                                // four parts are hidden.
                                                var symbol_arr = data.Symbol.Split('.');
                                                if (symbol_arr.Length >= 4)
                                                {
                                                    string symbol_only = string.Format("{0}.{1}.{2}.{3}", symbol_arr[0], symbol_arr[1], symbol_arr[2], symbol_arr[3]);
                                                    string underlying_only = string.Format("{0}.{1}.{2}", symbol_arr[0], symbol_arr[1], symbol_arr[2]);

                                                    if (ToggleButtons.productType == 3)//期权、期货
                                                    {
                                                        // Type 3 shows every "TC.O." symbol whatever the
                                                        // list holds, and other symbols only when they match
                                                        // the list. Type 4 requires a list match.
                                                        if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(symbol_only) || list_symbol.Contains(underlying_only))
                                                            return showData;
                                                    }
                                                    else if (ToggleButtons.productType == 4)
                                                    {
                                                        if (list_symbol.Contains(symbol_only) || list_symbol.Contains(underlying_only))
                                                            return showData;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                            // Reached when no product rule accepted the row, which hides it.
                            return false;
                        };
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
            }
        }

        #region 欄位Index調整與設定
        /// <summary>
        /// Any column drag saves immediately. RestoreColumnSetting detaches this handler while it
        /// reorders columns.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        /// <summary>
        /// Writes two comma lists in Columns order: 1 or 0 for visible, and each column's
        /// DisplayIndex. Only text and template columns are included. For example, with three
        /// columns, the middle one hidden and the first two swapped, it writes "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> colVisibles = new List<int>();
                List<int> colIndexes = new List<int>();
                foreach (DataGridColumn col in this.myDataGrid.Columns)
                {
                    var textColumn = col as DataGridTextColumn;

                    if (textColumn != null)
                    {
                        colVisibles.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        colIndexes.Add(textColumn.DisplayIndex);
                    }
                    else
                    {
                        var templateColumn = col as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            colVisibles.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                            colIndexes.Add(templateColumn.DisplayIndex);
                        }
                    }
                }

                Func.SetAppCommonProperty("OrderManager_ExerciseColumnVisible", string.Join(",", colVisibles.ToArray()));
                Func.SetAppCommonProperty("OrderManager_ExerciseColumnIndex", string.Join(",", colIndexes.ToArray()));
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Reads the lists written by SaveColumnSetting. Visibility is applied first, then display
        /// order. A malformed value throws and is logged, which can leave the order partly
        /// restored.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string colVisibles = Func.GetAppCommonProperty("OrderManager_ExerciseColumnVisible", "").ToString();
                string colUserIndexes = Func.GetAppCommonProperty("OrderManager_ExerciseColumnIndex", "").ToString();

                if (colVisibles != "")
                {
                    string[] colVisibleSplit = colVisibles.Split(',');
                    var colVisibleLists = new List<string>(colVisibleSplit);
                    // When the grid has more columns than stored flags, each extra column is
                    // hidden and its position is appended to the stored order. For example, 3
                    // stored flags with 5 columns adds "0","0" and appends ",3,4".
                    if (colVisibleLists.Count < this.myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= this.myDataGrid.Columns.Count - colVisibleSplit.Length; i++)
                        {
                            colVisibleLists.Add("0");
                            if (colUserIndexes != "")
                            {
                                colUserIndexes = colUserIndexes + "," + (colVisibleSplit.Length - 1 + i);
                            }
                        }
                    }

                    foreach (DataGridColumn col in this.myDataGrid.Columns)
                    {
                        var textColumn = col as DataGridTextColumn;
                        if (textColumn != null)
                        {
                            // Visibility is looked up by position in Columns, matching the order
                            // SaveColumnSetting wrote. Only text columns are affected.
                            int index = this.myDataGrid.Columns.IndexOf(textColumn);

                            if (colVisibleLists.Count > index)
                            {
                                if (colVisibleLists[index] == "0")
                                {
                                    textColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                // Column Sort
                if (colUserIndexes != "")
                {
                    // The stored list maps column position to display index; this loop inverts it
                    // to map display index to column position. For example, "1,0,2" makes display
                    // 0 column 1, display 1 column 0 and display 2 column 2. A duplicate or
                    // out-of-range entry throws and is logged.
                    var colUserIndexSplit = colUserIndexes.Split(',');
                    var colUserIndexLists = new int[colUserIndexSplit.Length];
                    for (int i = 0; i < colUserIndexSplit.Length; i++)
                    {
                        colUserIndexLists[int.Parse(colUserIndexSplit[i])] = i;
                    }

                    // Display indexes are assigned in increasing order. A stored position beyond
                    // the current column count is skipped.
                    for (int i = 0; i < colUserIndexLists.Length; i++)
                    {
                        if (this.myDataGrid.Columns.Count > colUserIndexLists[i])
                        {
                            this.myDataGrid.Columns[colUserIndexLists[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Handles a per-row cancel button whose Tag carries its ExerciseData. After a confirmed
        /// dialog that single record is cancelled; a sender that is not a Button throws and is
        /// logged.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var optBtn = sender as Button;
                var data = optBtn.Tag as ExerciseData;

                TCoreAPI.DialogWindow Window = new TCoreAPI.DialogWindow(false);
                Window.Owner = Application.Current.MainWindow;
                Window.Width = 320;
                Window.Height = 180;
                Window.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k26", "是否确定取消？").ToString();
                Window.ShowDialog();
                if (Window.DialogResult != null)
                {
                    if (Window.DialogResult == true)
                    {
                        CancelExercise(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
