/*
 * Code-behind for a report monitor view with three DataGrids (total, per-account and history) that
 * restores, saves and re-applies each grid's column visibility and display order as
 * comma-separated integer lists under the ReportMonitor section of an INI file. Column changes
 * come from user drags, or from a modal ColumnSettingView through framework messages into
 * OnFrameworkMessageEx, which saves and then broadcasts restore requests so registered views
 * reread the file. Header clicks cycle a decimal-aware custom sort. The two filter methods set
 * RowVisibility on rows in the shared dictionaries from the view model's combo box and text box
 * values.
 */
using Prism.Ioc;
using static I4Framework.Define;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using ReportMonitor.ViewModels;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Menu = System.Windows.Controls.ContextMenu;
using Puzzle.Interfaces.Infrastructure;
using I4Framework;
using System.Linq;
using System.Runtime.CompilerServices;
using TCoreAPI;

namespace ReportMonitor.Views
{
    /// <summary>
    /// Interaction logic for ReportMonitorView.xaml
    /// </summary>
    public partial class ReportMonitorView
    {
        /// <summary>
        /// Read from DataContext right after InitializeComponent and given a back reference through
        /// its parent field. The combo boxes, the filters and Dispose all reach the view model
        /// through this field, so if DataContext is not a ReportMonitorViewModel the constructor
        /// throws at the parent assignment, logs it and skips the rest of its setup.
        /// </summary>
        public ReportMonitorViewModel ViewModel = null;
        /// <summary>
        /// Cached settings dialogs for the total and account grids. The Show methods build a new
        /// dialog whenever the cached one is null or already loaded. The reset branches of
        /// OnFrameworkMessageEx call SetColumnSetting on the cached dialog after rewriting the INI
        /// values.
        /// </summary>
        private ColumnSettingView SettingTotalGridWindow = null;
        private ColumnSettingView SettingAccountGridWindow = null;

        /// <summary>
        /// One-shot gates for the reset-to-default messages. Each reset branch tests and clears its
        /// flag inside m_objResetToDefaultLock, so once a reset has run, later reset messages for
        /// the same grid leave the file and the columns unchanged while the flag stays false.
        /// </summary>
        public bool m_bIsFirstTotalGridToDefault = true;
        public bool m_bIsFirstAccountGridToDefault = true;

        /// <summary>
        /// INI file under the application root that holds every grid's ColumnVisible and
        /// ColumnOrder keys. Each read passes an empty string as the default, and the restore
        /// methods treat an empty result as nothing to apply.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Shared by both reset branches, so a total-grid reset and an account-grid reset never run
        /// their check-and-clear at the same time.
        /// </summary>
        private object m_objResetToDefaultLock = new object();

        /// <summary>
        /// Sort state for the total grid: the header text of the last clicked column and how many
        /// times in a row it was clicked. DataGrid_TotalReport_Sorting uses the count to cycle
        /// through descending, ascending and cleared.
        /// </summary>
        private ListCollectionView m_listGridTotalCollectionView = null;
        private string m_strGridTotalSortHeader = null;
        private int m_intGridTotalSortCount = 0;

        /// <summary>
        /// Same sort state for the per-account grid, driven by DataGrid_ReportByAccount_Sorting and
        /// its own Smart and Clear methods.
        /// </summary>
        private ListCollectionView m_listGridAccountCollectionView = null;
        private string m_strGridAccountSortHeader = null;
        private int m_intGridAccountSortCount = 0;

        public string m_strSelectAccount = null;

        public List<TradingAccount> m_listAccount = new List<TradingAccount>();

        /// <summary>
        /// Rows of the per-account report, keyed by string. DoReportFilter locks on this dictionary
        /// object while it walks the values and sets each row's RowVisibility.
        /// </summary>
        public ConcurrentDictionary<string, ReportDataViewModel> m_dicReportData = new ConcurrentDictionary<string, ReportDataViewModel>();
        /// <summary>
        /// Rows of the total report, filtered by DoTotalReportFilter under a lock on this
        /// dictionary object.
        /// </summary>
        public ConcurrentDictionary<string, ReportDataViewModel> m_dicTotalReportData = new ConcurrentDictionary<string, ReportDataViewModel>();
        public ConcurrentDictionary<string, HistoryReportDataViewModel> m_dicHistoryReportData = new ConcurrentDictionary<string, HistoryReportDataViewModel>();

        /// <summary>
        /// Built once and reused. The Create methods clear and refill these menus each time they
        /// run, so a menu never holds duplicate entries.
        /// </summary>
        private ContextMenu TotalGridMenu = new ContextMenu();
        private ContextMenu AccountGridMenu = new ContextMenu();
        /// <summary>
        /// Loaded can be raised more than once for the same WPF element, so this flag limits
        /// restore, handler wiring and menu creation to the first time.
        /// </summary>
        private bool m_bIsFirstLoaded = true;

        /// <summary>
        /// Links the view model, fills the combo boxes and registers for framework messages. The
        /// show/hide and reset groups carry this instance's hash code as a suffix, so a sender can
        /// address one view. The restore groups use plain names that match what the save and reset
        /// paths send. Any failure is logged and the remaining steps are skipped, so a throw before
        /// registration leaves the view without message handling.
        /// </summary>
        public ReportMonitorView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            try
            {
                this.InitializeComponent();

                this.ViewModel = this.DataContext as ReportMonitorViewModel;
                this.ViewModel.parent = this;
                // The service event subscriptions made here are undone in Dispose through
                // UnSetServiceEvents.
                this.ViewModel.SetServiceEvents();

                // Must follow the ViewModel assignment, because it adds items to the view model's
                // combo box lists.
                this.SetInIComboBox();

                Func.RegisterMessage(this, "ReportMonitor_TotalGrid_ChangeColumnShowHide" + this.GetHashCode(), false);
                Func.RegisterMessage(this, "ReportMonitor_TotalGrid_ResetToDefault" + this.GetHashCode(), false);
                Func.RegisterMessage(this, "ReportMonitor_TotalGrid_RestoreColumnOrder", false);
                Func.RegisterMessage(this, "ReportMonitor_TotalGrid_RestoreColumnSetting", false);

                Func.RegisterMessage(this, "ReportMonitor_AccountGrid_ChangeColumnShowHide" + this.GetHashCode(), false);
                Func.RegisterMessage(this, "ReportMonitor_AccountGrid_ResetToDefault" + this.GetHashCode(), false);
                Func.RegisterMessage(this, "ReportMonitor_AccountGrid_RestoreColumnOrder", false);
                Func.RegisterMessage(this, "ReportMonitor_AccountGrid_RestoreColumnSetting", false);
            }
            catch (Exception ex)
            {
                this.WriteLog($@"{ex}", true);
            }
        }

        /// <summary>
        /// On first load, applies the stored column settings to all three grids before attaching
        /// the ColumnReordered handlers. It then installs context menus on the total and account
        /// grids. The history grid gets no column-setting menu here.
        /// </summary>
        private void ReportMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_bIsFirstLoaded)
                {
                    this.m_bIsFirstLoaded = false;

                    // 設定DataGrid標題欄位為已設定
                    this.RestoreTotalGridColumnSetting();
                    this.RestoreAccountGridColumnSetting();
                    this.RestoreHistoryReportGridColumnSetting();

                    // Removing before adding keeps a single subscription, because removing a
                    // handler that is not attached does nothing.
                    this.DataGrid_TotalReport.ColumnReordered -= this.TotalGridColumnReordered;
                    this.DataGrid_TotalReport.ColumnReordered += this.TotalGridColumnReordered;

                    this.DataGrid_ReportByAccount.ColumnReordered -= this.AccountGridColumnReordered;
                    this.DataGrid_ReportByAccount.ColumnReordered += this.AccountGridColumnReordered;

                    this.DataGrid_HistoryReport.ColumnReordered -= this.HistoryReportGridColumnReordered;
                    this.DataGrid_HistoryReport.ColumnReordered += this.HistoryReportGridColumnReordered;

                    DataGrid_TotalReport.ContextMenu = this.CreateTotalGridContextMenu();
                    DataGrid_ReportByAccount.ContextMenu = this.CreateAccountGridContextMenu();
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Replaces the reused menu's contents with one item whose Tag, TotalGridColumnSetting,
        /// tells ItemClick which settings dialog to open. The menu is returned even if building the
        /// item failed, in which case it may be empty.
        /// </summary>
        private Menu CreateTotalGridContextMenu()
        {
            try
            {
                if (this.TotalGridMenu.Items != null)
                {
                    this.TotalGridMenu.Items.Clear();
                }

                MenuItem menuItem = new MenuItem();
                menuItem.Header = Func.GetResource("ReportMonitor.ContextMenu.ColumnSetting", "栏位设定").ToString();
                menuItem.Tag = "TotalGridColumnSetting";
                menuItem.FontSize = 13.0;
                menuItem.Click += (ItemClick);

                this.TotalGridMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }

            return this.TotalGridMenu;
        }

        /// <summary>
        /// Same as CreateTotalGridContextMenu, but the item is tagged AccountGridColumnSetting so
        /// ItemClick opens the per-account dialog.
        /// </summary>
        private Menu CreateAccountGridContextMenu()
        {
            try
            {
                if (this.AccountGridMenu.Items != null)
                {
                    this.AccountGridMenu.Items.Clear();
                }

                MenuItem menuItem = new MenuItem();
                menuItem.Header = Func.GetResource("ReportMonitor.ContextMenu.ColumnSetting", "栏位设定").ToString();
                menuItem.Tag = "AccountGridColumnSetting";
                menuItem.FontSize = 13.0;
                menuItem.Click += (ItemClick);

                this.AccountGridMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
            return this.AccountGridMenu;
        }

        /// <summary>
        /// Shared click handler for both grid menus. The dialog is opened through a
        /// Background-priority dispatcher call, so ShowDialog's blocking loop starts after the
        /// current click has been processed rather than inside the menu's click event. A sender
        /// that is not a MenuItem, or a tag other than the two known ones, does nothing.
        /// </summary>
        private void ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        var menuItem = sender as MenuItem;
                        if (menuItem != null && menuItem.Tag != null)
                        {
                            switch (menuItem.Tag.ToString())
                            {
                                case "TotalGridColumnSetting":
                                    this.ShowTotalGridSettingWindow();
                                    break;

                                case "AccountGridColumnSetting":
                                    this.ShowAccountGridSettingWindow();
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.WriteLog($"{ex}", true);
                    }
                }));
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Opens the total-grid column dialog modally, owned by the window that contains this view.
        /// The cached dialog is reused only when it exists and is not loaded; otherwise a new one
        /// is created for the Total grid. ShowDialog blocks this call until the dialog closes.
        /// </summary>
        private void ShowTotalGridSettingWindow()
        {
            try
            {
                if (this.SettingTotalGridWindow == null || this.SettingTotalGridWindow.IsLoaded)
                {
                    this.SettingTotalGridWindow = new ColumnSettingView(this, "Total");
                }
                else
                {
                    this.SettingTotalGridWindow.parent = this;
                }

                var window = Window.GetWindow(this);
                this.SettingTotalGridWindow.Owner = window;
                this.SettingTotalGridWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Account-grid counterpart of ShowTotalGridSettingWindow, creating the dialog with Account
        /// as its grid argument.
        /// </summary>
        private void ShowAccountGridSettingWindow()
        {
            try
            {
                if (this.SettingAccountGridWindow == null || this.SettingAccountGridWindow.IsLoaded)
                {
                    this.SettingAccountGridWindow = new ColumnSettingView(this, "Account");
                }
                else
                {
                    this.SettingAccountGridWindow.parent = this;
                }

                var window = Window.GetWindow(this);
                this.SettingAccountGridWindow.Owner = window;
                this.SettingAccountGridWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        private void ReportMonitor_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Releases the service events that the constructor subscribed through SetServiceEvents; a
        /// failure is logged rather than thrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                this.ViewModel.UnSetServiceEvents();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        public override void SetSettingString(string setting)
        {
            // 還原此Widget的設定內容
        }

        public override string GetSettingString()
        {
            // 取得此Widget的設定內容
            return null;
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // 設定Widget新開Tab的內容
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // 收到其他Overview的輸入訊息
        }

        /// <summary>
        /// Handles the messages registered in the constructor and routes them by the text of Group;
        /// a null Group throws at ToString and is only logged. Show/hide messages apply the
        /// dialog's checked list and then broadcast RestoreColumnSetting. Restore messages reread
        /// the INI file. Reset messages rewrite the INI to defaults, at most once per grid.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if(Group.ToString().Equals("ReportMonitor_TotalGrid_ChangeColumnShowHide" + this.GetHashCode()))
                {
                    // MsgData is expected to be the dialog's column list. Any other payload skips
                    // the visibility change, but the restore broadcast below still goes out.
                    var colDatas = MsgData as ObservableCollection<ColumnSettingViewModel>;
                    if (colDatas != null)
                    {
                        ChangeTotalGridVisibleByRecord(colDatas);
                    }
                    // Sent under the plain group name, so views registered for it reread the INI
                    // file and pick up the values just saved.
                    Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_TotalGrid_RestoreColumnSetting");
                }
                else if (Group.ToString().Equals("ReportMonitor_AccountGrid_ChangeColumnShowHide" + this.GetHashCode()))
                {
                    var colDatas = MsgData as ObservableCollection<ColumnSettingViewModel>;
                    if (colDatas != null)
                    {
                        ChangeAccountGridVisibleByRecord(colDatas);
                    }
                    Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_AccountGrid_RestoreColumnSetting");
                }
                else if (Group.ToString().Equals("ReportMonitor_TotalGrid_RestoreColumnOrder"))
                {
                    RestoreTotalGridColumnOrder();
                }
                else if (Group.ToString().Equals("ReportMonitor_AccountGrid_RestoreColumnOrder"))
                {
                    RestoreAccountGridColumnOrder();
                }
                else if (Group.ToString().Equals("ReportMonitor_TotalGrid_ResetToDefault" + this.GetHashCode()))
                {
                    // Reset writes single-value lists, visible "1" and order "0", which
                    // RestoreTotalGridColumnSetting then pads. With four columns that all have
                    // headers, "1" grows to 1,1,1,1 and "0" grows to 0,1,2,3, so every headed
                    // column shows in its declared position. The padded values are applied to the
                    // grid but not written back here, so the file keeps the short lists until the
                    // next save.
                    lock (this.m_objResetToDefaultLock)
                    {
                        if (this.m_bIsFirstTotalGridToDefault)
                        {
                            this.m_bIsFirstTotalGridToDefault = false;

                            Util.WriteString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnVisible", "1", this.m_strFile);
                            Util.WriteString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnOrder", "0", this.m_strFile);

                            this.RestoreTotalGridColumnSetting();
                            Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_TotalGrid_RestoreColumnSetting");
                            // Refreshes the cached total-grid dialog so its entries match the
                            // reset columns.
                            this.SettingTotalGridWindow.SetColumnSetting();
                        }
                    }
                }
                else if (Group.ToString().Equals("ReportMonitor_AccountGrid_ResetToDefault"+this.GetHashCode()))
                {
                    // Same reset for the per-account grid, under the same lock but with its own
                    // one-shot flag and the AccountGrid keys.
                    lock (this.m_objResetToDefaultLock)
                    {
                        if (this.m_bIsFirstAccountGridToDefault)
                        {
                            this.m_bIsFirstAccountGridToDefault = false;

                            Util.WriteString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnVisible", "1", this.m_strFile);
                            Util.WriteString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnOrder", "0", this.m_strFile);

                            this.RestoreAccountGridColumnSetting();
                            Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_AccountGrid_RestoreColumnSetting");
                            this.SettingAccountGridWindow.SetColumnSetting();
                        }
                    }
                }
                else if (Group.ToString().Equals("ReportMonitor_TotalGrid_RestoreColumnSetting"))
                {
                    RestoreTotalGridColumnSetting();
                }
                else if (Group.ToString().Equals("ReportMonitor_AccountGrid_RestoreColumnSetting"))
                {
                    RestoreAccountGridColumnSetting();
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Matches each grid column to the dialog entry whose name equals its header text and sets
        /// it Visible or Collapsed from the entry's Check value. Columns with no matching entry
        /// keep their visibility. A column with a null Header throws at ToString and ends the loop.
        /// The order-save steps sit inside the outer loop, so they run after each column, each time
        /// saving the state reached so far.
        /// </summary>
        private void ChangeTotalGridVisibleByRecord(ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            try
            {
                foreach (DataGridColumn col in this.DataGrid_TotalReport.Columns)
                {
                    foreach (var colData in colDatas)
                    {
                        if (col.Header.ToString() == colData.Name)
                        {
                            col.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                    this.DataGrid_TotalReport.ColumnReordered -= this.TotalGridColumnReordered;
                    this.SetTotalGridColumnOrder();
                    this.DataGrid_TotalReport.ColumnReordered += this.TotalGridColumnReordered;

                    // Called without saveAnyway, so it writes only keys that still differ from the
                    // file and never sends the RestoreColumnOrder message.
                    this.SaveTotalGridColumnSetting();
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Runs after a user drags a column header to a new place. The handler is detached while
        /// the new order is saved, with a RestoreColumnOrder broadcast when the file changed, and
        /// is attached again afterwards.
        /// </summary>
        private void TotalGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                string memberPath = e.Column.SortMemberPath;
                int DisplayIndex = e.Column.DisplayIndex;
                this.DataGrid_TotalReport.ColumnReordered -= this.TotalGridColumnReordered;
                this.SetTotalGridColumnOrder();
                this.SaveTotalGridColumnSetting();
                this.DataGrid_TotalReport.ColumnReordered += this.TotalGridColumnReordered;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Thin wrapper that saves with saveAnyway set, which is the path that broadcasts
        /// ReportMonitor_TotalGrid_RestoreColumnOrder when the file changed. Passing false does
        /// nothing.
        /// </summary>
        private void SetTotalGridColumnOrder(bool doSave = true)
        {
            try
            {
                if (doSave)
                {
                    SaveTotalGridColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Serializes template and text columns in Columns order, giving one 1/0 visibility flag
        /// and one DisplayIndex per column. For three columns that are visible, visible and
        /// collapsed, with display indices 2, 0 and 1, the values are "1,1,0" and "2,0,1". Each key
        /// is written only when it differs from the stored text, and the broadcast is sent only
        /// when something changed and saveAnyway is true.
        /// </summary>
        private void SaveTotalGridColumnSetting(bool saveAnyway = false)
        {
            try
            {
                List<Int32> colShowList = new List<Int32>();
                List<Int32> colOrderList = new List<Int32>();
                foreach (DataGridColumn col in this.DataGrid_TotalReport.Columns)
                {
                    // Other column types are left out of both lists. List positions therefore
                    // match Columns indices, which the restore methods index by, only while every
                    // column is a template or text column.
                    if(col is DataGridTemplateColumn || col is DataGridTextColumn)
                    {
                        colShowList.Add((col.Visibility == Visibility.Visible) ? 1 : 0);
                        colOrderList.Add(col.DisplayIndex);
                    }
                }

                string sShowCol = string.Join<Int32>(",", colShowList.ToArray());
                string sOrderCol = string.Join<Int32>(",", colOrderList.ToArray());

                bool bIsChange = false;
                var strColShow = Util.ReadString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnVisible", "", this.m_strFile);
                var strOrderCol = Util.ReadString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnOrder", "", this.m_strFile);
                if (strColShow != sShowCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnVisible", sShowCol, this.m_strFile);
                }
                if (strOrderCol != sOrderCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnOrder", sOrderCol, this.m_strFile);
                }

                if (bIsChange && saveAnyway)
                {
                    Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_TotalGrid_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Applies only the stored order. Entry i of the list is column i's display index, so the
        /// list is inverted: "2,0,1" gives nOrder = 1, 2, 0. Column 1 is then set to slot 0, column
        /// 2 to slot 1 and column 0 to slot 2, filling slots from left to right. A non-numeric or
        /// out-of-range entry throws and is logged. Because the re-attach is inside the try, the
        /// handler then stays detached.
        /// </summary>
        private void RestoreTotalGridColumnOrder()
        {
            try
            {
                this.DataGrid_TotalReport.ColumnReordered -= this.TotalGridColumnReordered;
                var strOrder = Util.ReadString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnOrder", "", this.m_strFile);
                if (strOrder != "")
                {
                    var vOrder = strOrder.Split(',');
                    var nOrder = new Int32[vOrder.Length];
                    for (int i = 0; i < vOrder.Length; i++)
                    {
                        // nOrder maps display slot to column index. A slot that no entry names
                        // stays 0 and points at the first column.
                        nOrder[Int32.Parse(vOrder[i])] = i;
                    }

                    for (int idx = 0; idx < nOrder.Length; idx++)
                    {
                        DataGrid_TotalReport.Columns[nOrder[idx]].DisplayIndex = idx;
                    }
                }
                this.DataGrid_TotalReport.ColumnReordered += this.TotalGridColumnReordered;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Reads both keys and applies them to the total grid. When the stored visibility list is
        /// shorter than Columns, the extra columns are treated as new: visible if they have a
        /// header, hidden otherwise, and appended to the order at their own index. With two saved
        /// columns and four in the grid, order "1,0" becomes "1,0,2,3".
        /// </summary>
        private void RestoreTotalGridColumnSetting()
        {
            try
            {
                var strShow = Util.ReadString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnVisible", "", this.m_strFile);
                var strOrder = Util.ReadString("ReportMonitor", "ReportMonitor_TotalGrid_ColumnOrder", "", this.m_strFile);

                if (strShow != "")
                {
                    var vShow = strShow.Split(',');
                    List<string> listShow = new List<string>(vShow);
                    if (listShow.Count < this.DataGrid_TotalReport.Columns.Count)
                    {
                        for (int i = vShow.Length; i < this.DataGrid_TotalReport.Columns.Count; i++)
                        {
                            if (this.DataGrid_TotalReport.Columns[i].Header != null)
                            {
                                listShow.Add("1");
                            }
                            else
                            {
                                listShow.Add("0");
                            }
                            strOrder = strOrder + "," + i.ToString();
                        }
                    }

                    foreach (DataGridColumn col in this.DataGrid_TotalReport.Columns)
                    {
                        if(col is DataGridTemplateColumn || col is DataGridTextColumn)
                        {
                            // Visibility is looked up by the column's position in Columns; a
                            // column past the end of the list keeps its current visibility.
                            var i = this.DataGrid_TotalReport.Columns.IndexOf(col);
                            if (listShow.Count > i)
                            {
                                col.Visibility = (listShow[i] == "0") ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }
                // Unlike the account and history versions, this order block sits outside the
                // visibility check, so a stored order is applied even when no visibility list is
                // saved. The mapping is the same inversion as in RestoreTotalGridColumnOrder.
                if (strOrder != "")
                {
                    var vOrder = strOrder.Split(',');
                    var nOrder = new Int32[vOrder.Length];
                    for (int i = 0; i < vOrder.Length; i++)
                    {
                        nOrder[Int32.Parse(vOrder[i])] = i;
                    }

                    for (int idx = 0; idx < nOrder.Length; idx++)
                    {
                        DataGrid_TotalReport.Columns[nOrder[idx]].DisplayIndex = idx;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Per-account copy of ChangeTotalGridVisibleByRecord. It works on DataGrid_ReportByAccount
        /// with the same header-to-name matching and the same per-column save steps.
        /// </summary>
        private void ChangeAccountGridVisibleByRecord(ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            try
            {
                foreach (DataGridColumn col in this.DataGrid_ReportByAccount.Columns)
                {
                    foreach (var colData in colDatas)
                    {
                        if (col.Header.ToString() == colData.Name)
                        {
                            col.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                    this.DataGrid_ReportByAccount.ColumnReordered -= this.AccountGridColumnReordered;
                    this.SetAccountGridColumnOrder();
                    this.DataGrid_ReportByAccount.ColumnReordered += this.AccountGridColumnReordered;

                    this.SaveAccountGridColumnSetting();
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Per-account copy of TotalGridColumnReordered: detach, save with broadcast, save, then
        /// reattach.
        /// </summary>
        private void AccountGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                string memberPath = e.Column.SortMemberPath;
                int DisplayIndex = e.Column.DisplayIndex;
                this.DataGrid_ReportByAccount.ColumnReordered -= this.AccountGridColumnReordered;
                this.SetAccountGridColumnOrder();
                this.SaveAccountGridColumnSetting();
                this.DataGrid_ReportByAccount.ColumnReordered += this.AccountGridColumnReordered;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Saves the per-account layout with saveAnyway set, so a change broadcasts
        /// ReportMonitor_AccountGrid_RestoreColumnOrder.
        /// </summary>
        private void SetAccountGridColumnOrder(bool doSave = true)
        {
            try
            {
                if (doSave)
                {
                    SaveAccountGridColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Writes the per-account grid's visibility and order lists to the AccountGrid keys, using
        /// the same format and the same change test as SaveTotalGridColumnSetting.
        /// </summary>
        private void SaveAccountGridColumnSetting(bool saveAnyway = false)
        {
            try
            {
                List<Int32> colShowList = new List<Int32>();
                List<Int32> colOrderList = new List<Int32>();
                foreach (DataGridColumn col in this.DataGrid_ReportByAccount.Columns)
                {
                    if (col is DataGridTemplateColumn || col is DataGridTextColumn)
                    {
                        colShowList.Add((col.Visibility == Visibility.Visible) ? 1 : 0);
                        colOrderList.Add(col.DisplayIndex);
                    }
                }

                string sShowCol = string.Join<Int32>(",", colShowList.ToArray());
                string sOrderCol = string.Join<Int32>(",", colOrderList.ToArray());

                bool bIsChange = false;
                var strColShow = Util.ReadString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnVisible", "", this.m_strFile);
                var strOrderCol = Util.ReadString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnOrder", "", this.m_strFile);
                if (strColShow != sShowCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnVisible", sShowCol, this.m_strFile);
                }
                if (strOrderCol != sOrderCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnOrder", sOrderCol, this.m_strFile);
                }

                if (bIsChange && saveAnyway)
                {
                    Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_AccountGrid_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Reapplies the stored per-account order with the same inversion as
        /// RestoreTotalGridColumnOrder, with the reorder handler detached while display indices are
        /// set.
        /// </summary>
        private void RestoreAccountGridColumnOrder()
        {
            try
            {
                this.DataGrid_ReportByAccount.ColumnReordered -= this.AccountGridColumnReordered;
                var strOrder = Util.ReadString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnOrder", "", this.m_strFile);
                if (strOrder != "")
                {
                    var vOrder = strOrder.Split(',');
                    var nOrder = new Int32[vOrder.Length];
                    for (int i = 0; i < vOrder.Length; i++)
                    {
                        nOrder[Int32.Parse(vOrder[i])] = i;
                    }

                    for (int idx = 0; idx < nOrder.Length; idx++)
                    {
                        DataGrid_ReportByAccount.Columns[nOrder[idx]].DisplayIndex = idx;
                    }
                }
                this.DataGrid_ReportByAccount.ColumnReordered += this.AccountGridColumnReordered;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Per-account restore with the same padding rules as the total grid. The difference is
        /// that the order is applied only inside the visibility branch, so an order saved without a
        /// visibility list is ignored.
        /// </summary>
        private void RestoreAccountGridColumnSetting()
        {
            try
            {
                var strShow = Util.ReadString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnVisible", "", this.m_strFile);
                var strOrder = Util.ReadString("ReportMonitor", "ReportMonitor_AccountGrid_ColumnOrder", "", this.m_strFile);

                if (strShow != "")
                {
                    var vShow = strShow.Split(',');
                    List<string> listShow = new List<string>(vShow);
                    if (listShow.Count < this.DataGrid_ReportByAccount.Columns.Count)
                    {
                        for (int i = vShow.Length; i < this.DataGrid_ReportByAccount.Columns.Count; i++)
                        {
                            if (this.DataGrid_ReportByAccount.Columns[i].Header != null)
                            {
                                listShow.Add("1");
                            }
                            else
                            {
                                listShow.Add("0");
                            }
                            strOrder = strOrder + "," + i.ToString();
                        }
                    }

                    foreach (DataGridColumn col in this.DataGrid_ReportByAccount.Columns)
                    {
                        if(col is DataGridTemplateColumn || col is DataGridTextColumn)
                        {
                            var i = this.DataGrid_ReportByAccount.Columns.IndexOf(col);
                            if (listShow.Count > i)
                            {
                                col.Visibility = (listShow[i] == "0") ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }

                    if (strOrder != "")
                    {
                        var vOrder = strOrder.Split(',');
                        var nOrder = new Int32[vOrder.Length];
                        for (int i = 0; i < vOrder.Length; i++)
                        {
                            nOrder[Int32.Parse(vOrder[i])] = i;
                        }

                        for (int idx = 0; idx < nOrder.Length; idx++)
                        {
                            DataGrid_ReportByAccount.Columns[nOrder[idx]].DisplayIndex = idx;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        private void ChangeHistoryReportGridVisibleByRecord(ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            try
            {
                foreach (DataGridColumn col in this.DataGrid_HistoryReport.Columns)
                {
                    foreach (var colData in colDatas)
                    {
                        if (col.Header.ToString() == colData.Name)
                        {
                            col.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                    this.DataGrid_HistoryReport.ColumnReordered -= this.HistoryReportGridColumnReordered;
                    this.SetHistoryReportGridColumnOrder();
                    this.DataGrid_HistoryReport.ColumnReordered += this.HistoryReportGridColumnReordered;

                    this.SaveHistoryReportGridColumnSetting();
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Saves the history grid's layout after a user drag, with the handler detached during the
        /// save.
        /// </summary>
        private void HistoryReportGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                string memberPath = e.Column.SortMemberPath;
                int DisplayIndex = e.Column.DisplayIndex;
                this.DataGrid_HistoryReport.ColumnReordered -= this.HistoryReportGridColumnReordered;
                this.SetHistoryReportGridColumnOrder();
                this.SaveHistoryReportGridColumnSetting();
                this.DataGrid_HistoryReport.ColumnReordered += this.HistoryReportGridColumnReordered;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Saves the history layout with saveAnyway set, so a change sends the history
        /// RestoreColumnOrder group.
        /// </summary>
        private void SetHistoryReportGridColumnOrder(bool doSave = true)
        {
            try
            {
                if (doSave)
                {
                    SaveHistoryReportGridColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Writes the history grid's lists to the HistoryReportGrid keys in the same format as the
        /// other grids. Its broadcast group is ReportMonitor_HistoryReportGrid_RestoreColumnOrder.
        /// </summary>
        private void SaveHistoryReportGridColumnSetting(bool saveAnyway = false)
        {
            try
            {
                List<Int32> colShowList = new List<Int32>();
                List<Int32> colOrderList = new List<Int32>();
                foreach (DataGridColumn col in this.DataGrid_HistoryReport.Columns)
                {
                    if (col is DataGridTemplateColumn || col is DataGridTextColumn)
                    {
                        colShowList.Add((col.Visibility == Visibility.Visible) ? 1 : 0);
                        colOrderList.Add(col.DisplayIndex);
                    }
                }

                string sShowCol = string.Join<Int32>(",", colShowList.ToArray());
                string sOrderCol = string.Join<Int32>(",", colOrderList.ToArray());

                bool bIsChange = false;
                var strColShow = Util.ReadString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnVisible", "", this.m_strFile);
                var strOrderCol = Util.ReadString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnOrder", "", this.m_strFile);
                if (strColShow != sShowCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnVisible", sShowCol, this.m_strFile);
                }
                if (strOrderCol != sOrderCol)
                {
                    bIsChange = true;
                    Util.WriteString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnOrder", sOrderCol, this.m_strFile);
                }

                if (bIsChange && saveAnyway)
                {
                    Func.SendMessage(this, MessageType.Update, null, "ReportMonitor_HistoryReportGrid_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Restores the history grid on first load, with the same padding and the same nested order
        /// rule as RestoreAccountGridColumnSetting.
        /// </summary>
        private void RestoreHistoryReportGridColumnSetting()
        {
            try
            {
                var strShow = Util.ReadString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnVisible", "", this.m_strFile);
                var strOrder = Util.ReadString("ReportMonitor", "ReportMonitor_HistoryReportGrid_ColumnOrder", "", this.m_strFile);

                if (strShow != "")
                {
                    var vShow = strShow.Split(',');
                    List<string> listShow = new List<string>(vShow);
                    if (listShow.Count < this.DataGrid_HistoryReport.Columns.Count)
                    {
                        for (int i = vShow.Length; i < this.DataGrid_HistoryReport.Columns.Count; i++)
                        {
                            if (this.DataGrid_HistoryReport.Columns[i].Header != null)
                            {
                                listShow.Add("1");
                            }
                            else
                            {
                                listShow.Add("0");
                            }
                            strOrder = strOrder + "," + i.ToString();
                        }
                    }

                    foreach (DataGridColumn col in this.DataGrid_HistoryReport.Columns)
                    {
                        if (col is DataGridTemplateColumn || col is DataGridTextColumn)
                        {
                            var i = this.DataGrid_HistoryReport.Columns.IndexOf(col);
                            if (listShow.Count > i)
                            {
                                col.Visibility = (listShow[i] == "0") ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }

                    if (strOrder != "")
                    {
                        var vOrder = strOrder.Split(',');
                        var nOrder = new Int32[vOrder.Length];
                        for (int i = 0; i < vOrder.Length; i++)
                        {
                            nOrder[Int32.Parse(vOrder[i])] = i;
                        }

                        for (int idx = 0; idx < nOrder.Length; idx++)
                        {
                            DataGrid_HistoryReport.Columns[nOrder[idx]].DisplayIndex = idx;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Asks for the report monitor settings window by publishing a topic through the module's
        /// quote service; nothing here opens a window directly.
        /// </summary>
        private void ToggleButton_Setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportMonitorModule.m_objQuoteService.TopicPublish("App_ShowReportMonitorSettingWindow", 0, "");
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Seeds the filter combo boxes. The state list gets the tags ALL, Normal and Over, and the
        /// exchange list gets only ALL here. The filters compare these tags against each row's
        /// StateTag and Exchange, and ALL skips that check.
        /// </summary>
        private void SetInIComboBox()
        {
            try
            {
                ComboBoxViewModel item = new ComboBoxViewModel { ComboBoxItem = Func.GetResource("ReportMonitor.Search.State.All", "全部状态").ToString(), Tag = "ALL" };
                this.ViewModel.listStateComboBox.Add(item);
                item = new ComboBoxViewModel { ComboBoxItem = Func.GetResource("ReportMonitor.Search.State.Normal", "正常").ToString(), Tag = "Normal" };
                this.ViewModel.listStateComboBox.Add(item);
                item = new ComboBoxViewModel { ComboBoxItem = Func.GetResource("ReportMonitor.Search.State.Over", "已超限").ToString(), Tag = "Over" };
                this.ViewModel.listStateComboBox.Add(item);

                item = new ComboBoxViewModel { ComboBoxItem = Func.GetResource("ReportMonitor.Search.Exchange.All", "全部交易所").ToString(), Tag = "ALL" };
                this.ViewModel.listExchangeComboBox.Add(item);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Copies the contract text into the view model, where both filters read it for a
        /// case-insensitive substring match on ContractCode.
        /// </summary>
        private void TextBox_Contract_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.ViewModel.TextBoxContract = this.TextBox_Contract.Text;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Copies the keyword into the view model; both filters match it against ContractName as a
        /// case-sensitive substring.
        /// </summary>
        private void TextBox_Keyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.ViewModel.TextBoxKeyword = this.TextBox_Keyword.Text;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Replaces the grid's built-in sorting for headed columns. Clicking one header repeatedly
        /// gives counts 1 and 2, which call SmartGridTotalSort, then 3, which clears the sort and
        /// resets the count. Clicking a different header restarts at 1. Columns with a null or
        /// empty header get the DataGrid's default sort, because Handled stays false.
        /// </summary>
        private void DataGrid_TotalReport_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                if (e.Column.Header != null && !string.IsNullOrEmpty(e.Column.Header.ToString()))
                {
                    // Marking the event handled stops the DataGrid from applying its own sort on
                    // top of the custom one.
                    e.Handled = true;

                    if (this.m_strGridTotalSortHeader == null || !this.m_strGridTotalSortHeader.Equals(e.Column.Header.ToString()))
                    {
                        this.m_strGridTotalSortHeader = e.Column.Header.ToString();
                        this.m_intGridTotalSortCount = 0;
                    }

                    this.m_intGridTotalSortCount++;

                    if (this.m_intGridTotalSortCount == 3)
                    {
                        this.m_intGridTotalSortCount = 0;
                        this.ClearGridTotalSort(sender, e.Column);
                    }
                    else
                    {
                        this.SmartGridTotalSort(sender, e.Column);
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Flips the column's direction, with anything but Descending becoming Descending, so the
        /// first click sorts descending and the second ascending. Columns without a SortMemberPath
        /// sort by ShowSymbolName. Setting CustomSort on the default view of the grid's ItemsSource
        /// makes the view re-sort with DataGridSmartSorter. A default view that is not a
        /// ListCollectionView throws at the cast, and the error is logged.
        /// </summary>
        private void SmartGridTotalSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                ListSortDirection direction = (dataGridColumn.SortDirection != ListSortDirection.Descending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                dataGridColumn.SortDirection = direction;

                string colName = null;
                if (string.IsNullOrEmpty(dataGridColumn.SortMemberPath))
                {
                    colName = "ShowSymbolName";
                }
                else
                {
                    colName = dataGridColumn.SortMemberPath;
                }

                DataGrid dataGridItem = sender as DataGrid;
                this.m_listGridTotalCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridItem.ItemsSource);
                this.m_listGridTotalCollectionView.CustomSort = new DataGridSmartSorter(direction, colName);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Third click in the cycle: removes the column's sort arrow and sets CustomSort back to
        /// null, dropping the custom order from the view.
        /// </summary>
        private void ClearGridTotalSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                dataGridColumn.SortDirection = null;
                DataGrid dataGridItem = sender as DataGrid;
                this.m_listGridTotalCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridItem.ItemsSource);
                this.m_listGridTotalCollectionView.CustomSort = null;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Per-account copy of the three-click cycle in DataGrid_TotalReport_Sorting, using its own
        /// header and count fields.
        /// </summary>
        private void DataGrid_ReportByAccount_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                if (e.Column.Header != null && !string.IsNullOrEmpty(e.Column.Header.ToString()))
                {
                    e.Handled = true;

                    if (this.m_strGridAccountSortHeader == null || !this.m_strGridAccountSortHeader.Equals(e.Column.Header.ToString()))
                    {
                        this.m_strGridAccountSortHeader = e.Column.Header.ToString();
                        this.m_intGridAccountSortCount = 0;
                    }

                    this.m_intGridAccountSortCount++;

                    if (this.m_intGridAccountSortCount == 3)
                    {
                        this.m_intGridAccountSortCount = 0;
                        this.ClearGridAccountSort(sender, e.Column);
                    }
                    else
                    {
                        this.SmartGridAccountSort(sender, e.Column);
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Per-account copy of SmartGridTotalSort, storing the view in
        /// m_listGridAccountCollectionView.
        /// </summary>
        private void SmartGridAccountSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                ListSortDirection direction = (dataGridColumn.SortDirection != ListSortDirection.Descending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                dataGridColumn.SortDirection = direction;

                string colName = null;
                if (string.IsNullOrEmpty(dataGridColumn.SortMemberPath))
                {
                    colName = "ShowSymbolName";
                }
                else
                {
                    colName = dataGridColumn.SortMemberPath;
                }

                DataGrid dataGridItem = sender as DataGrid;
                this.m_listGridAccountCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridItem.ItemsSource);
                this.m_listGridAccountCollectionView.CustomSort = new DataGridSmartSorter(direction, colName);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Per-account copy of ClearGridTotalSort.
        /// </summary>
        private void ClearGridAccountSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                dataGridColumn.SortDirection = null;
                DataGrid dataGridItem = sender as DataGrid;
                this.m_listGridAccountCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridItem.ItemsSource);
                this.m_listGridAccountCollectionView.CustomSort = null;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Compares two ReportDataViewModel rows by the display text of one column. Text with
        /// arrows and percent signs is turned into decimals where possible, so numbers sort by
        /// value rather than as strings.
        /// </summary>
        public class DataGridSmartSorter : IComparer
        {
            public ListSortDirection _direction { get; private set; }

            private string _colName = null;

            public DataGridSmartSorter(ListSortDirection direction, string colName)
            {
                try
                {
                    this._direction = direction;
                    this._colName = colName;
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }

            /// <summary>
            /// A row with no value for the column sorts first, and a value of "-" or empty text
            /// sorts last, in either direction, because those returns ignore _direction. Any
            /// failure, such as an argument that is not a ReportDataViewModel, is logged and
            /// reported as equal.
            /// </summary>
            public int Compare(object x, object y)
            {
                try
                {
                    var viewModelX = x as ReportDataViewModel;
                    var viewModelY = y as ReportDataViewModel;

                    // x is checked first, so when both values are null the result is -1.
                    if (viewModelX[this._colName] == null)
                    {
                        return -1;
                    }
                    if (viewModelY[this._colName] == null)
                    {
                        return 1;
                    }

                    string sx = viewModelX[this._colName].ToString();
                    string sy = viewModelY[this._colName].ToString();

                    // For ShowSpread an arrow is dropped and only the magnitude is kept, so "▲3"
                    // and "▼3" both become "3". Splitting on the arrow keeps only the text after
                    // the first arrow.
                    if(this._colName.Equals("ShowSpread"))
                    {
                        if (sx.Contains("▲"))
                        {
                            sx = sx.Split('▲')[1];
                        }
                        else if (sx.Contains("▼"))
                        {
                            sx = sx.Split('▼')[1] ?? "";
                        }

                        if (sy.Contains("▲"))
                        {
                            sy = sy.Split('▲')[1];
                        }
                        else if (sy.Contains("▼"))
                        {
                            sy = sy.Split('▼')[1] ?? "";
                        }
                    }
                    else
                    {
                        // For other columns a down arrow becomes a minus sign. "▼1.5%" turns into
                        // "-1.5%" and sorts below "▲0.2%", which becomes "0.2%".
                        if (sx.Contains("▲"))
                        {
                            sx = sx.Split('▲')[1];
                        }
                        else if (sx.Contains("▼"))
                        {
                            sx = "-" + sx.Split('▼')[1];
                        }

                        if (sy.Contains("▲"))
                        {
                            sy = sy.Split('▲')[1];
                        }
                        else if (sy.Contains("▼"))
                        {
                            sy = "-" + sy.Split('▼')[1];
                        }
                    }

                    // The last character is removed whenever a percent sign appears anywhere,
                    // which expects the sign at the end: "-1.5%" becomes "-1.5".
                    if (sx.Contains("%"))
                    {
                        sx = sx.Remove(sx.Length - 1, 1);
                    }
                    if (sy.Contains("%"))
                    {
                        sy = sy.Remove(sy.Length - 1, 1);
                    }

                    // ShowChangePercent compares magnitudes. If a minus sign appears, the first
                    // character is removed, so "-1.5" becomes "1.5" and ranks above "0.2" when
                    // sorting descending.
                    if (this._colName.Equals("ShowChangePercent"))
                    {
                        if (sx.Contains("-"))
                        {
                            sx = sx.Remove(0, 1);
                        }
                        if (sy.Contains("-"))
                        {
                            sy = sy.Remove(0, 1);
                        }
                    }
                    
                    // A failed TryParse leaves the number at 0. When only one side parses, the
                    // other side counts as zero in the numeric comparison below. Parsing uses the
                    // current culture.
                    bool isNumX = decimal.TryParse(sx, out decimal nx);
                    bool isNumY = decimal.TryParse(sy, out decimal ny);

                    // Checked after parsing, so a placeholder of "-" or empty text goes after real
                    // values whichever direction is active.
                    if (sx.Equals("-") || string.IsNullOrEmpty(sx))
                    {
                        return 1;
                    }
                    if (sy.Equals("-") || string.IsNullOrEmpty(sy))
                    {
                        return -1;
                    }

                    // When neither side is a number, the strings are compared with CompareTo, with
                    // the arguments swapped for descending.
                    if (!isNumX && !isNumY)
                    {
                        if (this._direction == ListSortDirection.Ascending)
                        {
                            return sx.CompareTo(sy);
                        }
                        else
                        {
                            return sy.CompareTo(sx);
                        }
                    }

                    if (this._direction == ListSortDirection.Ascending)
                    {
                        return nx.CompareTo(ny);
                    }
                    else
                    {
                        return ny.CompareTo(nx);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }

                return 0;
            }

            /// <summary>
            /// Tags sorter log lines with the class path and the calling member name supplied by
            /// CallerMemberName.
            /// </summary>
            private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
            {
                ReportMonitorModule.WriteLog("[ReportMonitorView][DataGridSmartSorter][" + strCaller + "]" + strMsg, true);
            }
        }

        /// <summary>
        /// Prefixes each log line with the view name and the calling member name supplied by
        /// CallerMemberName, then passes it to the module logger.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            ReportMonitorModule.WriteLog("[ReportMonitorView][" + strCaller + "]" + strMsg, bIsException);
        }

        /// <summary>
        /// Sets RowVisibility on every per-account row. Checks run in the order state, account,
        /// exchange, contract code, keyword, and the first failing check collapses the row; a row
        /// that passes all of them becomes visible. For example, state Over with account ALL hides
        /// every row whose StateTag is not Over and ignores AccountMask.
        /// </summary>
        public void DoReportFilter()
        {
            try
            {
                // Locking on the dictionary object keeps two filter passes over these rows from
                // running at once, and orders this pass with any other code that locks the same
                // object.
                lock (this.m_dicReportData)
                {
                    // If any of the three selections is null, every row keeps its current
                    // visibility.
                    if (this.ViewModel.StateComboBoxItem != null && this.ViewModel.AccountComboBoxItem != null && this.ViewModel.ExchangeComboBoxItem != null)
                    {
                        string sStateTag = this.ViewModel.StateComboBoxItem.Tag.ToString();
                        string sAccountTag = this.ViewModel.AccountComboBoxItem.Tag.ToString();
                        string sExchange = this.ViewModel.ExchangeComboBoxItem.Tag.ToString();
                        string sContractCode = this.ViewModel.TextBoxContract != null ? this.ViewModel.TextBoxContract.ToString() : "";
                        string sContractName = this.ViewModel.TextBoxKeyword != null ? this.ViewModel.TextBoxKeyword.ToString() : "";

                        foreach (var data in this.m_dicReportData.Values)
                        {
                            if (!sStateTag.Equals("ALL") && !data.StateTag.Equals(sStateTag))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            // AccountMask is compared with the selected account tag by exact
                            // equality.
                            if (!sAccountTag.Equals("ALL") && !data.AccountMask.Equals(sAccountTag))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            if (!sExchange.Equals("ALL") && !data.Exchange.Equals(sExchange))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            // Upper-casing both sides makes the contract match ignore case:
                            // entering "ab" keeps a row coded "XAB1".
                            if (!string.IsNullOrEmpty(sContractCode) && !data.ContractCode.ToUpper().Contains(sContractCode.ToUpper()))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            if (!string.IsNullOrEmpty(sContractName) && !data.ContractName.Contains(sContractName))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            data.RowVisibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Total-report version of DoReportFilter. It runs the same ordered checks without the
        /// account step, so only the state and exchange selections are needed. A row whose
        /// StateTag, Exchange, ContractCode or ContractName is null throws and stops the pass,
        /// leaving later rows with their previous visibility.
        /// </summary>
        public void DoTotalReportFilter()
        {
            try
            {
                lock (this.m_dicTotalReportData)
                {
                    if (this.ViewModel.StateComboBoxItem != null && this.ViewModel.ExchangeComboBoxItem != null)
                    {
                        string sStateTag = this.ViewModel.StateComboBoxItem.Tag.ToString();
                        string sExchange = this.ViewModel.ExchangeComboBoxItem.Tag.ToString();
                        string sContractCode = this.ViewModel.TextBoxContract != null ? this.ViewModel.TextBoxContract.ToString() : "";
                        string sContractName = this.ViewModel.TextBoxKeyword != null ? this.ViewModel.TextBoxKeyword.ToString() : "";

                        foreach (var data in this.m_dicTotalReportData.Values)
                        {
                            if (!sStateTag.Equals("ALL") && !data.StateTag.Equals(sStateTag))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            if (!sExchange.Equals("ALL") && !data.Exchange.Equals(sExchange))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            if (!string.IsNullOrEmpty(sContractCode) && !data.ContractCode.ToUpper().Contains(sContractCode.ToUpper()))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            if (!string.IsNullOrEmpty(sContractName) && !data.ContractName.Contains(sContractName))
                            {
                                data.RowVisibility = Visibility.Collapsed;
                                continue;
                            }

                            data.RowVisibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        private void splitter1_DragCompleted(object sender, DragCompletedEventArgs e)
        {

        }
    }
}
