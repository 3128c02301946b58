/*
 * A WPF view that shows combined positions in a DataGrid. It adds a right-click menu for CSV
 * export, the column-setting dialog, column freezing and toggling the summary row, and a button
 * that opens a dissolve-setting dialog for one chosen row. Column visibility and display order are
 * saved in UserSetting.ini and restored from there. Changes are spread through named messages that
 * OnFrameworkMessageEx matches by group name. Mouse and selection handlers record the chosen row
 * (m_PositionData) and the clicked column (m_intForzenCountIdx), and the menu items and the button
 * act on those values later.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using CombPositionModule.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using static I4Framework.Define;
using TCoreAPI;

namespace CombPositionModule.Views
{
    /// <summary>
    /// CombPositionView.xaml 的互動邏輯
    /// </summary>
    public partial class CombPositionView : Widget
    {
        #region 服務接口
        /// <summary>
        /// Kept from the constructor arguments; nothing else in this class reads it.
        /// </summary>
        public Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        #endregion

        #region 變數區
        /// <summary>
        /// Taken from the DataContext set in XAML, so it exists only once InitializeComponent has
        /// run.
        /// </summary>
        public CombPositionViewModel ViewModel;
        /// <summary>
        /// The grid's inner ScrollViewer. It is found once, on the first Loaded event, and its
        /// ScrollChanged event is hooked at that point.
        /// </summary>
        public ScrollViewer scrollViewer_Position;
        /// <summary>
        /// One column-setting window is shared by ShowSettingWindow, SetColumnSetting and the
        /// reset-to-default message. A new one is built whenever the current one is null or not
        /// loaded.
        /// </summary>
        private ColumnSettingView SettingWindow;
        /// <summary>
        /// True when the last right click, or the last selection, landed on a row with both an
        /// AccountID and a BrokerID. Only then does the context menu offer the lock/unlock column
        /// item.
        /// </summary>
        public bool m_bIsDataGrid = false;
        /// <summary>
        /// The row that the most recent click or selection picked as valid (both IDs non-empty). It
        /// is null when no valid row was picked, and the dissolve button and the RTD copy use it.
        /// </summary>
        private PositionDataViewModel m_PositionData = null;
        /// <summary>
        /// Filled from widget_menu.txt: the first comma-separated field of each line is the key and
        /// the second is the value. A later line with the same key overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();   //Widget's Display Name
        /// <summary>
        /// Mirrors whether the summary row is visible, and gives the checked state of the
        /// "ShowTotalRow" menu item.
        /// </summary>
        private bool m_bIsShowTotalRow = true;
        /// <summary>
        /// Makes sure the saved column settings are restored on the first Loaded event only, even
        /// if Loaded fires again.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        /// <summary>
        /// INI file holding the "CombPositionModule" section, with the ColumnVisible and
        /// ColumnOrder keys used by the save and restore methods.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + @"UserSetting.ini";
        /// <summary>
        /// Guards the reset-to-default block so that m_bIsFirstToDefault is tested and cleared as
        /// one step.
        /// </summary>
        private object m_objResetToDefaultLock = new object();
        /// <summary>
        /// While true, the next reset-to-default message rewrites the defaults. That handler clears
        /// it, so later reset messages do nothing until other code sets it back.
        /// </summary>
        public bool m_bIsFirstToDefault = true;
        /// <summary>
        /// 右鍵選單
        /// </summary>
        private ContextMenu menu = new System.Windows.Controls.ContextMenu();
        /// <summary>
        /// Holds the display index plus one of the clicked column, so it can be used directly as a
        /// FrozenColumnCount. The value -1 means no column was recorded.
        /// </summary>
        private int m_intForzenCountIdx = -1;           //記錄按右鍵時cell或是columnheader的index
        /// <summary>
        /// Index of the row container whose selection may need clearing when a later click finds no
        /// valid row; -1 means none.
        /// </summary>
        private int m_intDataGridSelectedIndex = -1;    //記錄按右鍵時selectItem的index
        #endregion

        #region Constructor
        /// <summary>
        /// 組合持倉模組的顯示窗口
        /// </summary>
        public CombPositionView(Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            try
            {
                // InitializeComponent must run first: it creates the grid and sets the DataContext
                // that the next lines cast to the view model.
                InitializeComponent();
                this.eventPlatformFactory = eventPlatformFactory;
                this.gobalSetting = gobalSetting;
                ViewModel = DataContext as CombPositionViewModel;
                // The view model's service events are hooked here and unhooked in Dispose, and the
                // view model gets a back reference to this view.
                ViewModel.SetServiceEvents();
                ViewModel.parent = this;

                // Column settings are restored on Loaded rather than here, because the grid's
                // visual tree and ScrollViewer only exist once the view is loaded.
                this.Loaded += CombPositionView_Loaded;

                #region Widget's Display Name
                // Each line is read as "key,value"; lines without a comma are skipped and fields
                // after the second are ignored.
                String configFilePath = Prop.AppCulturePath + @"widget_menu.txt"; //Domain: culturePath
                if (File.Exists(configFilePath))
                {
                    using (StreamReader r = new StreamReader(configFilePath))
                    {
                        string line;
                        while ((line = r.ReadLine()) != null)
                        {
                            string[] strs = line.Split(',');
                            if (strs.Length > 1)
                            {
                                m_dicWidgetName[strs[0]] = strs[1];
                            }
                        }
                    }
                }
                #endregion

                // The show/hide and reset group names carry this instance's hash code, so they
                // match only messages addressed to this view. The two names without a suffix are
                // the same for every instance of this view.
                Func.RegisterMessage(this, "CombPositionModule_ChangeColumnShowHide" + GetHashCode(), false);
                Func.RegisterMessage(this, "CombPositionModule_RestoreColumnOrder", false);
                Func.RegisterMessage(this, "CombPositionModule_ResetToDefault" + GetHashCode(), false);
                Func.RegisterMessage(this, "CombPositionModule_RestoreColumnSetting", false);
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the view can still be built with a partly
                // set-up state.
                WriteLog(string.Format("{0}", ex), true);

            }
        }



        private void CombPositionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //取DataGrid的捲軸
                if (scrollViewer_Position == null)
                {
                    // The ScrollViewer sits inside the grid's template, so it can only be found
                    // once the template is applied; the null check makes the search and the event
                    // hook run once.
                    scrollViewer_Position = GetScrollViewer(DataGrid_Position);
                    scrollViewer_Position.ScrollChanged += ScrollViewer1_ScrollChanged;
                }

                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    // Saved visibility and order are applied before the reorder handler is
                    // attached, so the DisplayIndex changes made while restoring are not saved
                    // back as a user reorder.
                    RestoreColumnSetting();

                    // Removing the handler before adding it keeps it attached exactly once.
                    DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                    DataGrid_Position.ColumnReordered += PositionColumnReordered;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion


        #region 右鍵說明

        /// <summary>
        /// Rebuilds the shared menu on every right click, so the labels and checked state match the
        /// current state. The freeze item is added only when m_bIsDataGrid is true.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            try
            {
                // The same ContextMenu instance is reused, so items from the previous right click
                // must be cleared before new ones are added.
                if (menu.Items != null) { menu.Items.Clear(); }

                #region 匯出到Excel
                MenuItem itemExcel = new MenuItem();
                itemExcel.Header = (Func.GetResource("CombPositionModule.ContextMenu.ExportExcel", "汇出文件")).ToString(); // 汇出文件
                itemExcel.Tag = "ExportExcel";
                itemExcel.FontSize = 13;
                itemExcel.Click += new RoutedEventHandler(ItemClick);
                menu.Items.Add(itemExcel);
                #endregion

                #region 栏位顯示/隐藏
                MenuItem itemColumn = new MenuItem();
                itemColumn.Header = (Func.GetResource("CombPositionModule.ContextMenu.ColumnSetting", "栏位设定")).ToString(); // 栏位设定
                itemColumn.Tag = "ColumnSetting";
                itemColumn.FontSize = 13;
                itemColumn.Click += new RoutedEventHandler(ItemClick);
                menu.Items.Add(itemColumn);
                #endregion

                #region 鎖定欄位
                if (m_bIsDataGrid)
                {
                    MenuItem itemLockColumn = new MenuItem();
                    // The label depends on the current state: with no frozen columns the item
                    // offers to lock, otherwise it offers to unlock.
                    if (DataGrid_Position.FrozenColumnCount.Equals(0))
                        itemLockColumn.Header = (Func.GetResource("CombPositionModule.ContextMenu.lockColumn", "锁定栏位")).ToString();
                    else
                        itemLockColumn.Header = (Func.GetResource("CombPositionModule.ContextMenu.UnlockColumn", "解锁栏位")).ToString();
                    itemLockColumn.Tag = "LockColumn";
                    itemLockColumn.FontSize = 13;
                    itemLockColumn.Click += new RoutedEventHandler(ItemClick);
                    menu.Items.Add(itemLockColumn);
                }
                #endregion

                #region 首列加總顯示/隱藏
                MenuItem itemShowTotalRow = new MenuItem();
                itemShowTotalRow.Header = (Func.GetResource("PositionView.ContextMenu.IsShowTotalRow", "显示/隐藏首列加总")).ToString(); // 显示/隐藏首列加总
                itemShowTotalRow.IsCheckable = true;
                // IsCheckable lets WPF toggle the check mark on click. ItemClick then sets it back
                // to match the flag once the row has been toggled.
                itemShowTotalRow.IsChecked = m_bIsShowTotalRow;
                itemShowTotalRow.Tag = "ShowTotalRow";
                itemShowTotalRow.FontSize = 13;
                itemShowTotalRow.Click += new RoutedEventHandler(ItemClick);
                menu.Items.Add(itemShowTotalRow);
                #endregion

                return menu;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return menu;
        }


        /// <summary>
        /// 按下ContextMenu中的Item的時候動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {

                MenuItem menuItem = sender as MenuItem;
                if ((null != menuItem) && (null != menuItem.Tag))
                {
                    // Each case is chosen by the Tag string given to the menu item when the menu
                    // was built.
                    switch (menuItem.Tag.ToString())
                    {
                        case "ExportExcel":
                            ExportToExcel();
                            break;
                        case "CopyRTDNow":
                            // The single-row RTD copy runs only when a valid row was recorded by
                            // the last click or selection.
                            if (m_PositionData != null)
                                CopyRTDNow();
                            break;
                        case "CopyRTDAll":
                            CopyRTDAll();
                            break;
                        case "ColumnSetting":
                            ShowSettingWindow();
                            break;
                        case "LockColumn":
                            FrozonColumn(menuItem, e);
                            break;
                        case "ShowTotalRow":
                            ShowTotalRow();
                            // Sets the check mark straight from the updated flag, so it cannot
                            // drift from the real visibility of the summary row.
                            menuItem.IsChecked = m_bIsShowTotalRow;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }



        #endregion

        #region 匯出Excel檔案
        /// <summary>
        /// 匯出Excel檔案
        /// </summary>
        private void ExportToExcel()
        {
            try
            {
                // Builds CSV text: a header line of the visible column headers, then one line per
                // position row. Both follow the order of the Columns collection, not the on-screen
                // display order.
                StringBuilder builder = new StringBuilder();
                //表頭
                foreach (DataGridColumn item in DataGrid_Position.Columns)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        if (builder.Length == 0)
                        {
                            builder.Append(item.Header);
                        }
                        else
                        {
                            builder.Append(string.Format(", {0}", item.Header));
                        }
                    }
                }
                builder.Append(Environment.NewLine);

                //表內容
                foreach (PositionDataViewModel item in ViewModel.listPositon)
                {
                    // The grid virtualizes rows, so a row that is off screen has no container yet.
                    // The grid is asked to scroll it into view and the lookup is tried again. A
                    // row still without a container is left out of the file.
                    var row1 = DataGrid_Position.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (row1 == null)
                    {
                        DataGrid_Position.ScrollIntoView(item);
                        row1 = DataGrid_Position.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    }
                    if (row1 != null)
                    {
                        bool bIsFirstField = true;
                        for (int i = 0; i < DataGrid_Position.Columns.Count; i++)
                        {
                            if (DataGrid_Position.Columns[i].Visibility == Visibility.Visible)
                            {
                                // Cells are read as TextBlocks. If the cell is not realized the
                                // grid scrolls to that column; if the cell is still missing, the
                                // value is read from the item through the column's binding path.
                                TextBlock cell = DataGrid_Position.Columns[i].GetCellContent(row1) as TextBlock;
                                if (cell == null)
                                {
                                    DataGrid_Position.ScrollIntoView(row1, DataGrid_Position.Columns[i]);
                                    cell = DataGrid_Position.Columns[i].GetCellContent(row1) as TextBlock;
                                }
                                string strCellText = "";
                                if (cell != null)
                                {
                                    strCellText = cell.Text;
                                    // Commas are removed so that a formatted number does not split
                                    // into two CSV fields. For example, "1,234.50" is written as
                                    // "1234.50".
                                    if (strCellText.IndexOf(',') >= 0)
                                    {
                                        strCellText = cell.Text.Replace(",", "");
                                    }
                                }
                                else
                                {
                                    DataGridTextColumn textCol = DataGrid_Position.Columns[i] as DataGridTextColumn;
                                    if (textCol != null)
                                    {
                                        Binding searchBinding = textCol.Binding as Binding;
                                        if (searchBinding != null)
                                        {
                                            if (searchBinding.Path != null)
                                            {
                                                string path = searchBinding.Path.Path;
                                                // Fallback for cells that are not realized: the
                                                // bound property is read by reflection, using the
                                                // binding path as the property name, and commas are
                                                // removed in the same way.
                                                object vProp = item.GetType().GetProperty(path).GetValue(item, null);
                                                if (vProp != null)
                                                {
                                                    strCellText = vProp.ToString().Replace(",", "");
                                                }
                                            }
                                        }
                                    }
                                }
                                // The separator is left out before the first visible field of
                                // each row.
                                if (bIsFirstField)
                                {
                                    bIsFirstField = false;
                                    builder.Append(strCellText);
                                }
                                else
                                {
                                    builder.Append(", " + strCellText);
                                }
                            }
                        }
                        // One line is written for each row that has a container, even if none of
                        // its cells produced text.
                        builder.Append(Environment.NewLine);
                    }
                }
                SaveFileDialog dlgFile = new SaveFileDialog
                {
                    Filter = "CSV File|*.csv",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Title = (Func.GetResource("CombPositionModule.Export", "汇出档案")).ToString(), //汇出檔案
                    FileName = (Func.GetResource("CombPositionModule.Title", "組合持仓")).ToString() + ".csv"
                };

                // The file is written only when the user confirms the dialog.
                if (dlgFile.ShowDialog() == true)
                {
                    // The text is written as UTF-8, overwriting any file already at the chosen
                    // path.
                    File.WriteAllText(dlgFile.FileName, builder.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 正在使用的RTD報價複製到剪貼簿
        private void CopyRTDNow()
        {
            try
            {
                // Sends only the symbol of the recorded row to the RTD service's clipboard method.
                CombPositionModule.m_objRTDService.SetRTDToClipboard(m_PositionData.Symbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 所有的RTD報價複製到剪貼簿
        private void CopyRTDAll()
        {
            try
            {
                List<string> symList = new List<string>();
                // Collects the symbol of every position in the view model's list, in list order;
                // duplicates are kept.
                foreach (PositionDataViewModel item in ViewModel.listPositon)
                {
                    symList.Add(item.Symbol);
                }

                // The RTD service is called only when there is at least one symbol.
                if (symList.Count > 0)
                {
                    string[] symArray = symList.ToArray();
                    CombPositionModule.m_objRTDService.SetRTDToClipboard(symArray);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 顯示Setting Window
        /// <summary>
        /// 顯示Setting Window
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                // A new window is created when none exists or when the current one is not
                // loaded. The reuse check matches the one in SetColumnSetting.
                if (SettingWindow == null || !SettingWindow.IsLoaded)
                {
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    // A loaded window is reused and pointed back at this view.
                    SettingWindow.parent = this;
                }
                Window windowParent = Window.GetWindow(this);
                SettingWindow.Owner = windowParent;
                // Opens modally, so this method returns only after the setting window closes.
                SettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #endregion

        #region 固定/解除栏位
        private void FrozonColumn(MenuItem menuItem, RoutedEventArgs e)
        {
            try
            {
                // Acts as a toggle: any frozen columns are unfrozen; otherwise columns up to and
                // including the recorded one are frozen.
                if (DataGrid_Position.FrozenColumnCount > 0)
                    DataGrid_Position.FrozenColumnCount = 0;
                else
                {
                    // The index recorded by the last mouse-up is preferred. For example, a right
                    // click on the column at display index 2 stores 3, so the first three
                    // displayed columns freeze.
                    int idx = m_intForzenCountIdx;
                    if (idx < 0)
                    {
                        object obj = e.OriginalSource;
                        FrameworkElement fEle = obj as FrameworkElement;
                        if (fEle != null)
                        {
                            if (fEle.DataContext is PositionDataViewModel)
                            {
                                // When no index was recorded and the event source belongs to a
                                // row, the grid's current cell decides the column, again as
                                // display index plus one.
                                if (DataGrid_Position.CurrentCell.Column != null)
                                    idx = DataGrid_Position.CurrentCell.Column.DisplayIndex + 1;
                            }
                            else
                                idx = DataGrid_Position.Columns.Single(c => c.Header.ToString() == fEle.DataContext.ToString()).DisplayIndex + 1;

                        }
                    }
                    // Zero or a negative index leaves FrozenColumnCount unchanged.
                    if (idx > 0) DataGrid_Position.FrozenColumnCount = idx;
                }
                // Cleared after use so that a later lock request does not reuse an old column.
                m_intForzenCountIdx = -1;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 收到委託後取得的訊息
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group names are compared as strings. The hash-suffixed names are matched against
                // this instance's own hash code.
                if (Group.ToString() == "CombPositionModule_ChangeColumnShowHide" + GetHashCode())
                {
                    var colDatas = MsgData as ObservableCollection<ColumnSettingViewModel>;
                    if (colDatas != null)
                        ChangeGridVisibleByRecord(colDatas);
                    // After applying the new visibility, every view listening on the shared name
                    // is asked to reload the settings from the INI file.
                    Func.SendMessage(this, MessageType.SyncMessage, null, "CombPositionModule_RestoreColumnSetting");
                }
                else if (Group.ToString() == "CombPositionModule_RestoreColumnOrder")
                {
                    RestoreColumnOrder();
                }
                else if (Group.ToString() == "CombPositionModule_ResetToDefault" + GetHashCode())
                {
                    // Under the lock the defaults are written once: visibility "1" and order "0".
                    // RestoreColumnSetting then pads both strings to the column count. With four
                    // columns, the order becomes "0,1,2,3", so each column returns to its own
                    // index.
                    lock (m_objResetToDefaultLock)
                    {
                        if (m_bIsFirstToDefault)
                        {
                            m_bIsFirstToDefault = false;
                            TCoreAPI.Util.WriteString("CombPositionModule", "CombPositionModule_ColumnVisible", "1", m_strFile, "utf-8");
                            TCoreAPI.Util.WriteString("CombPositionModule", "CombPositionModule_ColumnOrder", "0", m_strFile, "utf-8");
                            RestoreColumnSetting();
                            // Other views are told to reload the new defaults, and the setting
                            // window is refreshed to show them.
                            Func.SendMessage(this, MessageType.SyncMessage, null, "CombPositionModule_RestoreColumnSetting");
                            SettingWindow.SetColumnSetting();
                        }
                    }

                }
                else if (Group.ToString() == "CombPositionModule_RestoreColumnSetting")
                {
                    RestoreColumnSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion



        /// <summary>
        /// 根據設定檔改變datagrid欄位
        /// </summary>
        /// <param name="colDatas"></param>
        private void ChangeGridVisibleByRecord(ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            // Visibility is matched by header text against each entry's Name. A column with no
            // matching entry keeps its current visibility.
            try
            {
                foreach (DataGridColumn column in DataGrid_Position.Columns)
                {
                    foreach (ColumnSettingViewModel item in colDatas)
                    {
                        if (column.Header.ToString() == item.Name)
                        {
                            // Only a Check value of true shows the column; any other value
                            // collapses it.
                            column.Visibility = item.Check == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                        }
                    }
                    // The reorder handler is detached while saving so that changes made during the
                    // save are not treated as a user drag.
                    DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                    SetColumnOrder();
                    DataGrid_Position.ColumnReordered += PositionColumnReordered;
                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void SetColumnOrder(bool doSave = true)
        {
            try
            {
                // SetColumnOrder only saves, and passes true so that a changed order is broadcast
                // to other views.
                if (doSave)
                    SaveColumnSetting(doSave);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Reads both saved strings and applies them: first visibility for each column index, then
        /// the display order.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                //Load user settings
                string szColumnVisibleString = TCoreAPI.Util.ReadString("CombPositionModule", "CombPositionModule_ColumnVisible", "", m_strFile, "utf-8", 1024);
                // Each string is read with a 1024-character limit; a missing key gives an empty
                // string.
                string szColumnOrderString = TCoreAPI.Util.ReadString("CombPositionModule", "CombPositionModule_ColumnOrder", "", m_strFile, "utf-8", 1024);

                if (szColumnVisibleString != "")
                {
                    List<string> szColumnVisible = new List<string>(szColumnVisibleString.Split(','));

                    // Settings saved when the grid had fewer columns are padded. Each new column
                    // is visible if it has a header and hidden otherwise, and its own index is
                    // appended to the order. For example, a saved order "2,0,1" on a five-column
                    // grid becomes "2,0,1,3,4".
                    if (szColumnVisible.Count < DataGrid_Position.Columns.Count)
                    {
                        for (int i = szColumnVisible.Count; i < DataGrid_Position.Columns.Count; i++)
                        {
                            if (DataGrid_Position.Columns[i].Header != null)
                            {
                                szColumnVisible.Add("1");
                            }
                            else
                            {
                                szColumnVisible.Add("0");
                            }
                            szColumnOrderString = szColumnOrderString + "," + i.ToString();
                        }
                    }

                    foreach (DataGridColumn column in DataGrid_Position.Columns)
                    {
                        // Only template and text columns take part, the same kinds that
                        // SaveColumnSetting writes, so positions line up with the saved entries.
                        if ((column is DataGridTemplateColumn) || (column is DataGridTextColumn))
                        {
                            int col = DataGrid_Position.Columns.IndexOf(column);
                            if (szColumnVisible.Count > col)
                            {
                                // "0" collapses the column; any other saved value makes it
                                // visible.
                                column.Visibility = szColumnVisible[col] == "0" ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                // The order string is also applied when the visibility string is empty.
                if (szColumnOrderString != "")
                {

                    string[] szColumnOrder = szColumnOrderString.Split(',');

                    // The saved string lists, for each column index, its display index. This loop
                    // inverts it into "which column sits at each position". For "2,0,1" it gives
                    // [1,2,0].
                    int[] intOrderValue = new int[szColumnOrder.Length];
                    for (int i = 0; i < szColumnOrder.Length; i++)
                    {
                        intOrderValue[int.Parse(szColumnOrder[i])] = i;
                    }

                    // Positions are assigned from left to right. Moving a column to position j
                    // shifts only columns between j and its old position, none of which has been
                    // placed yet, so earlier placements stay put. For [1,2,0], column 1 goes to 0,
                    // column 2 to 1 and column 0 to 2.
                    for (int j = 0; j < intOrderValue.Length; j++)
                    {
                        DataGrid_Position.Columns[intOrderValue[j]].DisplayIndex = j;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void PositionColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Runs after the user drags a column. The handler is detached so that the
                // DisplayIndex writes made while saving and refreshing the setting window do not
                // call it again.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                // Saving with true broadcasts the new order to the other views when it differs
                // from the stored one.
                SaveColumnSetting(true);
                SetColumnSetting();
                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Prepares the setting window in the same way as ShowSettingWindow, but only refreshes its
        /// column list and does not show it.
        /// </summary>
        private void SetColumnSetting()
        {
            try
            {
                if (SettingWindow == null || !SettingWindow.IsLoaded)
                {
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    SettingWindow.parent = this;
                }
                Window windowParent = Window.GetWindow(this);
                SettingWindow.Owner = windowParent;
                SettingWindow.SetColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Builds two comma-separated strings over template and text columns: visibility as 1 or 0,
        /// and each column's DisplayIndex. For example, three columns with the second hidden and
        /// shown as column 2, 0, 1 give "1,0,1" and "1,2,0".
        /// </summary>
        public void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {
                List<int> colVisible = new List<int>();
                List<int> colIndex = new List<int>();

                foreach (DataGridColumn column in DataGrid_Position.Columns)
                {
                    if ((column is DataGridTemplateColumn) || (column is DataGridTextColumn))
                    {
                        colVisible.Add(column.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                        colIndex.Add(column.DisplayIndex);
                    }
                }
                //Save user settings
                string szColumnVisibleString = string.Join(",", colVisible.ToArray());
                string szColumnOrderString = string.Join(",", colIndex.ToArray());
                bool bIsChobj = false;
                // The stored values are read first so that only a key whose value changed is
                // written.
                string strSaveColVisibleString = TCoreAPI.Util.ReadString("CombPositionModule", "CombPositionModule_ColumnVisible", "", m_strFile, "utf-8", 1024);
                string strSaveColOrderString = TCoreAPI.Util.ReadString("CombPositionModule", "CombPositionModule_ColumnOrder", "", m_strFile, "utf-8", 1024);
                //顯示狀態不同或是順序不同
                if (!strSaveColVisibleString.Equals(szColumnVisibleString))
                {
                    bIsChobj = true;
                    TCoreAPI.Util.WriteString("CombPositionModule", "CombPositionModule_ColumnVisible", szColumnVisibleString, m_strFile, "utf-8");
                }
                if (!strSaveColOrderString.Equals(szColumnOrderString))
                {
                    bIsChobj = true;
                    TCoreAPI.Util.WriteString("CombPositionModule", "CombPositionModule_ColumnOrder", szColumnOrderString, m_strFile, "utf-8");
                }
                // The restore-order message is sent only when something changed and saveAnyway is
                // true, so saves with the default false never notify other views.
                if (bIsChobj && saveAnyway)
                {
                    Func.SendMessage(this, MessageType.SyncMessage, null, "CombPositionModule_RestoreColumnOrder");
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Reapplies only the saved display order, inverted in the same way as in
        /// RestoreColumnSetting but without padding.
        /// </summary>
        private void RestoreColumnOrder()
        {
            try
            {
                // Detached so that the DisplayIndex assignments below are not saved as a user
                // reorder; it is attached again once the order is applied.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                string szColumnOrderString = TCoreAPI.Util.ReadString("CombPositionModule", "CombPositionModule_ColumnOrder", "", m_strFile, "utf-8", 1024);
                if (szColumnOrderString != "")
                {
                    string[] szColumnOrder = szColumnOrderString.Split(',');
                    int[] intOrderValue = new int[szColumnOrder.Length];
                    for (int i = 0; i < szColumnOrder.Length; i++)
                    {
                        intOrderValue[int.Parse(szColumnOrder[i])] = i;
                    }
                    for (int j = 0; j < intOrderValue.Length; j++)
                    {
                        DataGrid_Position.Columns[intOrderValue[j]].DisplayIndex = j;
                    }
                }
                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 取得滾軸給Scroll Change Event使用
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            // Searches the visual tree depth first and returns the first ScrollViewer found, or
            // null if there is none.
            if (element == null) return null;
            ScrollViewer retour = null;
            // The loop stops as soon as a ScrollViewer is found, so siblings after it are not
            // searched.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
            {
                // A child that is not a UIElement gives null to the recursive call, and the search
                // moves on to the next sibling.
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                else
                    retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
            }
            return retour;
        }
        /// <summary>
        /// 進去ScrollChanged的回呼函數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // only if horizontal scroll position changed
                if (!e.HorizontalChange.Equals(0))
                {
                    // Vertical-only scrolling is ignored; only a horizontal change goes on.
                    ScrollViewer changedScrollViewer = sender as ScrollViewer;
                    Scroll(changedScrollViewer);
                    TraverseVisualTree(DataGrid_Position, e.HorizontalOffset);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Scroll(ScrollViewer changedScrollViewer)
        {
        }
        /// <summary>
        /// 逐步向下追蹤DataGrid各個列
        /// Recursively traverses the visual tree of the datagrid
        /// </summary>
        private void TraverseVisualTree(DependencyObject reference, double Horoffset)
        {
            try
            {
                int count = VisualTreeHelper.GetChildrenCount(reference);
                if (count == 0) return;
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                    TraverseVisualTree(child, Horoffset);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region 首列加總顯示/隱藏
        private void ShowTotalRow()
        {
            try
            {
                // Hides or shows the summary row through its view model's IsVisible and flips the
                // flag to match.
                if (m_bIsShowTotalRow)
                {
                    ViewModel.summaryPositionDataViewModel.IsVisible = Visibility.Collapsed;
                    m_bIsShowTotalRow = false;
                }
                else
                {
                    ViewModel.summaryPositionDataViewModel.IsVisible = Visibility.Visible;
                    m_bIsShowTotalRow = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Overrided Widget Methods
        public override void Dispose()
        {
            try
            {
                // Undoes the constructor: the view model's service events are unhooked and every
                // message registration of this view is removed.
                ViewModel.UnSetServiceEvents();
                Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        public override void SetSettingString(string setting)
        {
        }

        public override string GetSettingString()
        {
            return string.Empty;
        }

        protected override void OnEventPlatformMessage(object obj)
        {

        }

        #endregion

        #region Control Event Region

        private void ReSetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resets the view model, then queries positions again.
                ViewModel.Reset();
                ViewModel.QueryPosition(true);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 右鍵記錄
        private void DataGrid_Position_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clears the row and column chosen by the previous click before working out the
                // new ones.
                m_PositionData = null;
                m_intForzenCountIdx = -1;
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                // Walks up from the clicked element until it reaches a cell or a column header.
                // Reaching the root gives null, which means the click was outside both.
                while ((dependencyObject != null) && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                if (dependencyObject == null)
                    m_bIsDataGrid = false;
                else if (dependencyObject is DataGridColumnHeader)
                {
                    DataGridColumnHeader columnHeader = dependencyObject as DataGridColumnHeader;
                    // A header click records that column for freezing and clears m_bIsDataGrid,
                    // because no row is involved.
                    m_intForzenCountIdx = columnHeader.Column.DisplayIndex + 1;
                    m_bIsDataGrid = false;
                }
                else if (dependencyObject is DataGridCell)
                {
                    DataGridCell datacell = dependencyObject as DataGridCell;
                    // A cell click records its column for freezing, then walks further up to find
                    // the row holding the cell.
                    m_intForzenCountIdx = datacell.Column.DisplayIndex + 1;
                    while ((dependencyObject != null) && !(dependencyObject is DataGridRow))
                    {
                        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                    }

                    DataGridRow row = dependencyObject as DataGridRow;
                    if (row != null)
                    {
                        var dg = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                        // The row's position comes from the item container generator and is then
                        // used to read the bound item from Items.
                        int index = dg.ItemContainerGenerator.IndexFromContainer(row);
                        m_intDataGridSelectedIndex = index;
                        PositionDataViewModel posData = DataGrid_Position.Items[index] as PositionDataViewModel;
                        if (posData != null)
                        {
                            // A row counts as valid only when both AccountID and BrokerID are
                            // non-empty. Only a valid row sets m_PositionData and m_bIsDataGrid.
                            if (!string.IsNullOrEmpty(posData.AccountID) && !string.IsNullOrEmpty(posData.BrokerID))
                            {
                                m_PositionData = posData;
                                m_bIsDataGrid = true;
                            }
                        }
                    }
                }

                // When this click found no valid row but a row index was recorded before, that
                // row's selection is cleared and the index is reset.
                if (m_PositionData == null && m_intDataGridSelectedIndex != -1)
                {
                    (DataGrid_Position.ItemContainerGenerator.ContainerFromIndex(m_intDataGridSelectedIndex) as DataGridRow).IsSelected = false;
                    m_intDataGridSelectedIndex = -1;
                }

                // The menu is rebuilt after the state above is set, so the lock item and its label
                // match this click.
                DataGrid_Position.ContextMenu = CreateContextMenu();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Does the same row and column recording as the right-click handler, but leaves
        /// m_bIsDataGrid alone on header and cell clicks and builds no menu.
        /// </summary>
        private void DataGrid_Position_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_PositionData = null;
                m_intForzenCountIdx = -1;
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                while ((dependencyObject != null) && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                if (dependencyObject == null)
                    m_bIsDataGrid = false;
                else if (dependencyObject is DataGridColumnHeader)
                {
                    DataGridColumnHeader columnHeader = dependencyObject as DataGridColumnHeader;
                    // A header click records the column to freeze but, unlike a right click, keeps
                    // the current m_bIsDataGrid.
                    m_intForzenCountIdx = columnHeader.Column.DisplayIndex + 1;
                }
                else if (dependencyObject is DataGridCell)
                {
                    DataGridCell datacell = dependencyObject as DataGridCell;
                    m_intForzenCountIdx = datacell.Column.DisplayIndex + 1;
                    while ((dependencyObject != null) && !(dependencyObject is DataGridRow))
                    {
                        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                    }

                    DataGridRow row = dependencyObject as DataGridRow;
                    if (row != null)
                    {
                        var dg = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                        int index = dg.ItemContainerGenerator.IndexFromContainer(row);
                        m_intDataGridSelectedIndex = index;
                        PositionDataViewModel posData = DataGrid_Position.Items[index] as PositionDataViewModel;
                        if (posData != null)
                        {
                            if (!string.IsNullOrEmpty(posData.AccountID) && !string.IsNullOrEmpty(posData.BrokerID))
                            {
                                m_PositionData = posData;
                            }
                        }
                    }
                }

                // Clears the earlier selection when the click found no valid row, as the
                // right-click handler does.
                if (m_PositionData == null && m_intDataGridSelectedIndex != -1)
                {
                    (DataGrid_Position.ItemContainerGenerator.ContainerFromIndex(m_intDataGridSelectedIndex) as DataGridRow).IsSelected = false;
                    m_intDataGridSelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        private void DataGrid_Position_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // Marking the event handled turns off the grid's own sort, so only the custom sort
                // below applies.
                e.Handled = true;
                SmartSort(sender, e.Column);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void SmartSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                // Flips the direction: Ascending becomes Descending, and Descending or no
                // direction becomes Ascending, so the first click on a column sorts ascending.
                var sortDirection = dataGridColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                dataGridColumn.SortDirection = sortDirection;
                // The default collection view of the grid's ItemsSource is used, so the sort
                // applies to that view and the source list keeps its order.
                ListCollectionView collectionView = CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource) as ListCollectionView;
                // Assigning CustomSort installs a SmartSorter built from the new direction and the
                // column's SortMemberPath.
                collectionView.CustomSort = new SmartSorter(sortDirection, dataGridColumn.SortMemberPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Button_PositionDissolveSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens only when a valid row was recorded, and it gets that row's view
                // model.
                if (m_PositionData != null)
                {
                    PositionDissolveSettingView positionDissolveSettingView = new PositionDissolveSettingView(this, m_PositionData);
                    Window windowParent = Window.GetWindow(this);
                    positionDissolveSettingView.Owner = windowParent;
                    // Modal, owned by the window that holds this view.
                    positionDissolveSettingView.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // Adds the class name and the calling member's name in front of the message. For
            // example, a call from ShowTotalRow logs "[CombPositionView][ShowTotalRow]" followed
            // by the text.
            CombPositionModule.WriteLog("[CombPositionView][" + strCaller + "]" + strMsg, bIsException);
        }

        private void DataGrid_Position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The dissolve button is enabled only when the selected item is a
                // PositionDataViewModel with both IDs set; every other case disables it.
                if (DataGrid_Position.SelectedItem != null)
                {
                    PositionDataViewModel posData = DataGrid_Position.SelectedItem as PositionDataViewModel;
                    if (posData != null)
                    {
                        // A valid selection also records the row and sets m_bIsDataGrid, so a
                        // later context menu offers the lock item.
                        if (!string.IsNullOrEmpty(posData.AccountID) && !string.IsNullOrEmpty(posData.BrokerID))
                        {
                            m_PositionData = posData;
                            m_bIsDataGrid = true;
                            Button_PositionDissolveSetting.IsEnabled = true;
                        }
                        else
                        {
                            Button_PositionDissolveSetting.IsEnabled = false;
                        }
                    }
                    else
                    {
                        Button_PositionDissolveSetting.IsEnabled = false;
                    }
                }
                else
                {
                    Button_PositionDissolveSetting.IsEnabled = false;
                }
            }
            catch { }
        }
    }
}
