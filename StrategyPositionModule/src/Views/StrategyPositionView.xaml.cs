/*
 * Shows strategy positions in DataGrid_Position, with a one-row totals grid, DataGrid_PositionSum,
 * that is kept aligned with it in column order, frozen columns, horizontal scroll and header
 * margins. The constructor connects the view model, filters the default collection view with the
 * Open/Close checkbox flags, and registers framework message topics. Loaded then restores column
 * visibility from UserSetting.ini and builds the right-click menu. Column edits are saved to that
 * ini file and broadcast as messages, and OnFrameworkMessageEx re-reads the file when those
 * messages arrive. A right click stores the clicked row, a freeze count and a row flag in fields.
 * The menu's deferred click handlers read these fields to open other widgets, export CSV, copy RTD
 * tags, freeze columns, or move positions between risk groups by publishing
 * STRATEGYPOSITION_UPDATE topics.
 */
using I4Framework;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Services;
using StrategyPositionModule.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;

namespace StrategyPositionModule.Views
{
    /// <summary>
    /// StrategyPositionView.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyPositionView : Puzzle.Predefine.Domains.Widget
    {
        /// <summary>
        /// Supplied by the constructor. OpenOrderTicket, OpenFlashOrderBox and OpenTechChart use it
        /// to fetch the event platform for a channel before publishing an open-widget request on
        /// it.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// Read from the XAML DataContext right after InitializeComponent, so the XAML must create
        /// a StrategyPositionViewModel. Position lists, group dictionaries, totals and service
        /// subscriptions are all reached through this reference.
        /// </summary>
        public StrategyPositionViewModel ViewModel;
        /// <summary>
        /// Found on the first Loaded that sees it null. Its ScrollChanged handler mirrors
        /// horizontal scrolling onto the totals grid and repositions the header overlays.
        /// </summary>
        public ScrollViewer scrollViewer_PositionDataGrid;
        /// <summary>
        /// Only ever scrolled by Scroll to follow the main grid's horizontal offset. It stays null
        /// until the first Loaded.
        /// </summary>
        public ScrollViewer scrollViewer_PositionDataGridSum;
        /// <summary>
        /// Maps a widget key to the display name read from widget_menu.txt. CreateContextMenu uses
        /// it for the widget items and falls back to the raw key when a key is absent.
        /// </summary>
        Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();
        /// <summary>
        /// Guards the one-time setup in StrategyPositionView_Loaded. WPF can raise Loaded more than
        /// once, for example when the control is removed from and re-added to a visual tree.
        /// </summary>
        bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Row picked by the last right click, or null when that click did not land on a data row.
        /// The deferred menu actions and the risk-group handlers all read it.
        /// </summary>
        PositionDataViewModel m_PositionData;
        /// <summary>
        /// Reused while it is still loaded. SetColumnSetting and ShowSettingWindow create a fresh
        /// one otherwise, and the reset-to-default branch refreshes it when it exists.
        /// </summary>
        ColumnSettingView SettingWindow;
        RiskGroupView RiskGroupCreatWindow;
        /// <summary>
        /// -1 means no column was picked. Any other value is already a count of columns to freeze
        /// (DisplayIndex + 1), not an index.
        /// </summary>
        int m_intForzenCountIdx = -1;   // 凍結欄位的 index
        /// <summary>
        /// True when the right-clicked row's AccountID is "Other". SetRiskGroupMenu then builds the
        /// submenu without the remove and delete entries.
        /// </summary>
        public bool m_bIsOther;
        /// <summary>
        /// True only after a right click on a row whose item is a PositionDataViewModel.
        /// CreateContextMenu adds the row-specific items only while it is set.
        /// </summary>
        public bool m_bIsDataGrid;
        /// <summary>
        /// Cleared the first time this instance handles its reset-to-default topic. Any later reset
        /// message for the same instance is then ignored.
        /// </summary>
        public bool m_bIsFirstToDefault = true;
        /// <summary>
        /// Per-user ini file. Column visibility and column order are stored there as two
        /// comma-joined strings in the StrategyPositionModule section.
        /// </summary>
        private string m_strFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Headers listed here are padded as hidden ("0") when RestoreColumnSetting extends a
        /// visibility list that is shorter than the grid.
        /// </summary>
        public List<string> m_listColumnSettingUnShow = new List<string>() { "代碼", "Symbol", "帳戶", "AccountID" };
        /// <summary>
        /// Makes the check-and-clear of m_bIsFirstToDefault atomic when reset messages arrive close
        /// together.
        /// </summary>
        private object m_objResetToDefaultLock = new object();

        ///右鍵菜單
        private MenuItem m_ItemRiskGroupSetting = new MenuItem();
        /// <summary>
        /// One ContextMenu object is shared by every rebuild. CreateContextMenu clears and refills
        /// it, then hands the same instance back to the grid.
        /// </summary>
        private ContextMenu menu = new ContextMenu();
        /// <summary>
        /// Submenu whose children each carry a group id in Tag. RiskDeleteClick removes the child
        /// whose Tag matches a deleted group.
        /// </summary>
        public MenuItem m_ItemRiskGroupMove = new MenuItem();
        /// <summary>
        /// Like m_ItemRiskGroupMove, its children are matched by Tag against a group id, and
        /// RiskDeleteClick removes the deleted group's child.
        /// </summary>
        public MenuItem m_ItemRiskGroupDelete = new MenuItem();
        public string m_strUnGroupName = "未分組";
        public string m_strEditGroupName = "";

        //StackPanel 順序用
        bool m_bIsShowTotalRow = true;
        /// <summary>
        /// Maps SortMemberPath to DisplayIndex. RestoreStackPanelColumnRecorder refills it and uses
        /// it to put each totals TextBlock, whose Name is a SortMemberPath, at its column's display
        /// position.
        /// </summary>
        Dictionary<string, int> m_dicSortMemberPath_index = new Dictionary<string, int>();

        /// <summary>
        /// Captured in the constructor, which runs on the thread that creates the control.
        /// UpdateFilter sends the view refresh through it.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        /// <summary>
        /// Default view over ViewModel.listPositionDataGrid. The filter installed on it decides
        /// which rows appear, and UpdateFilter refreshes it.
        /// </summary>
        private readonly ListCollectionView collectionView;

        /// <summary>
        /// Step order matters here. InitializeComponent must run first so DataContext and the named
        /// checkboxes exist. The view model is then subscribed and told its parent before the
        /// filter and the Loaded handler are attached.
        /// </summary>
        public StrategyPositionView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            ViewModel = this.DataContext as StrategyPositionViewModel;
            // Subscribes the view model to its services. GetSettingString and Dispose undo this,
            // and ReSetButton_Click does both in turn.
            ViewModel.SetServiceEvents();
            ViewModel.parent = this;
            // Both checkboxes bind to the same listCheckbox object, whose IsShowOpen and
            // IsShowClose flags the filter below reads.
            OpenCheckbox.DataContext = ViewModel.listCheckbox;
            CloseCheckbox.DataContext = ViewModel.listCheckbox;
            // GetDefaultView returns the view shared by bindings to this collection, so a grid
            // bound directly to the list shows the filtered rows.
            this.collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(ViewModel.listPositionDataGrid) as ListCollectionView;
            // The Open/Close boxes show the rows still holding a quantity and the closed (zero) rows; a change applies at once.
            this.collectionView.Filter = o => o is PositionDataViewModel row && (row.Quantity != 0 ? ViewModel.listCheckbox.IsShowOpen : ViewModel.listCheckbox.IsShowClose);
            // Any property change on the checkbox object triggers a full refresh, not only changes
            // to the two flags.
            ViewModel.listCheckbox.PropertyChanged += (s, e) => UpdateFilter();
            this.synchronizationContext = SynchronizationContext.Current;
            // Column restore, scroll hooks and the first menu wait for Loaded because they need
            // the grid's generated visual tree and columns.
            this.Loaded += StrategyPositionView_Loaded;

            //Widget 右鍵菜單
            //右鍵選單的 Widget 名稱
            string strIniPath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";
            // A missing file is acceptable: the widget items in the context menu then show their
            // raw widget keys.
            if (File.Exists(strIniPath))
            {
                // StreamReader here uses its default UTF-8 reading with byte-order-mark detection.
                // Names with non-ASCII text must be stored in an encoding it recognises.
                using (StreamReader sr = new StreamReader(strIniPath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Each line is key,name. A line without a comma is skipped, fields after
                        // the second are ignored, and a repeated key keeps the later name.
                        // Example: the line "A,B,C" maps A to B.
                        string[] strWidgetSetting = line.Split(',');
                        if (strWidgetSetting.Length > 1)
                        {
                            m_dicWidgetName[strWidgetSetting[0]] = strWidgetSetting[1];
                        }
                    }
                }
            }

            // The two topics with the hash code suffix reach only this instance. The two without
            // it are shared, so a save or reset in one panel makes every registered panel re-read
            // the ini file. OnFrameworkMessageEx tells the topics apart by comparing the Group
            // string.
            I4Framework.Func.RegisterMessage(this, "StrategyPositionModule_ChangeColumnShowHide" + this.GetHashCode().ToString());
            I4Framework.Func.RegisterMessage(this, "StrategyPositionModule_RestoreColumnOrder");
            I4Framework.Func.RegisterMessage(this, "StrategyPositionModule_ResetToDefault" + this.GetHashCode().ToString());
            I4Framework.Func.RegisterMessage(this, "StrategyPositionModule_RestoreColumnSetting");
        }

        #region 序列化/反序列化
        /// <summary>
        /// Returns an empty string in every case, including after a logged failure.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                // Events and message registrations are dropped when the layout is serialized; no
                // per-panel setting is returned, since column settings live in the ini file
                // instead.
                ViewModel.UnSetServiceEvents();
                Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("GetSettingString:{0}", ex), true);


            }

            return "";
        }

        /// <summary>
        /// Nothing is read from the layout string, which matches the empty string GetSettingString
        /// returns.
        /// </summary>
        public override void SetSettingString(string setting)
        {

        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        protected override void OnEventPlatformMessage(object obj)
        {

        }

        /// <summary>
        /// Releases the same subscriptions as GetSettingString and also disposes the totals object.
        /// If an earlier step throws, the later steps are skipped and the error is only logged.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                ViewModel.UnSetServiceEvents();
                Func.UnRegisterAllMessage(this);
                ViewModel.PositionSum.Dispose();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Dispose:{0}", ex), true);
            }

        }
        #endregion

        #region 左鍵事件
        /// <summary>
        /// Handles framework messages registered in the constructor: Group carries the topic name
        /// and MsgData the payload. Each branch that acts ends by forcing the totals grid visible
        /// and calling ShowTotalRow, which collapses it again and applies the no-total header
        /// layout.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {

                // The show/hide and reset topics carry this instance's hash code, so only this
                // panel reacts; the order and setting topics are shared by every instance.
                if (Group.ToString() == "StrategyPositionModule_ChangeColumnShowHide" + this.GetHashCode().ToString())
                {
                    // A payload of another type changes no visibility, but the broadcast and the
                    // totals toggle below still run.
                    ObservableCollection<ColumnSettingViewModel> listColumnSetting = MsgData as ObservableCollection<ColumnSettingViewModel>;
                    if (listColumnSetting != null)
                    {
                        ChangeGridVisibleByRecord(listColumnSetting);
                    }

                    // Other instances are told to re-read the visibility list this instance just
                    // saved.
                    Func.SendMessage(this, Define.MessageType.OnceForAll, null, "StrategyPositionModule_RestoreColumnSetting");
                    // ShowTotalRow toggles visibility, so the totals grid is forced visible first;
                    // the call then collapses it and sets the header margins to the no-total
                    // layout. Removing this line would flip the state depending on what it was
                    // before.
                    DataGrid_PositionSum.Visibility = Visibility.Visible;
                    ShowTotalRow();

                }
                else if (Group.ToString() == "StrategyPositionModule_RestoreColumnOrder")
                {
                    // The order is re-read from the ini file rather than taken from the message,
                    // so every panel that receives this ends up matching the last saved order.
                    RestoreColumnOrder();
                    DataGrid_PositionSum.Visibility = Visibility.Visible;
                    ShowTotalRow();
                }
                else if (Group.ToString() == "StrategyPositionModule_ResetToDefault" + this.GetHashCode().ToString())
                {
                    // m_bIsFirstToDefault is cleared under the lock, so this instance applies a
                    // default reset only once in its lifetime even if the message arrives more
                    // than once.
                    lock (m_objResetToDefaultLock)
                    {
                        if (m_bIsFirstToDefault)
                        {
                            // The flag is cleared before the ini writes, so a failure in them
                            // still blocks a second attempt on this instance.
                            m_bIsFirstToDefault = false;

                            // Resets the visibility list to a single "1" and the order list to
                            // "0"; RestoreColumnSetting then pads the visibility list so every
                            // column except those in m_listColumnSettingUnShow shows.
                            TCoreAPI.Util.WriteString("StrategyPositionModule", "StrategyPositionModule_ColumnVisible", "1", m_strFile, "utf-8");
                            TCoreAPI.Util.WriteString("StrategyPositionModule", "StrategyPositionModule_ColumnOrder", "0", m_strFile, "utf-8");

                            // This panel applies the reset visibility directly, and the broadcast
                            // that follows lets the other panels re-read the same values.
                            RestoreColumnSetting();

                            // Only the visibility list is broadcast here. The "0" order string
                            // takes effect in a panel only when it next handles
                            // RestoreColumnOrder.
                            Func.SendMessage(this, Define.MessageType.OnceForAll, null, "StrategyPositionModule_RestoreColumnSetting");

                            // Refreshes an existing settings window so its entries reflect the
                            // values just reset.
                            if (SettingWindow != null)
                                SettingWindow.SetColumnSetting();

                            DataGrid_PositionSum.Visibility = Visibility.Visible;
                            ShowTotalRow();
                        }
                    }
                }
                else if (Group.ToString() == "StrategyPositionModule_RestoreColumnSetting")
                {
                    //回復原有欄位顯示
                    RestoreColumnSetting();
                    DataGrid_PositionSum.Visibility = Visibility.Visible;
                    ShowTotalRow();
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("OnFrameworkMessageEx:{0}", ex), true);
            }
        }

        /// <summary>
        /// 一次更改所有
        /// </summary>
        /// <param name="colDatas"></param>
        void ChangeGridVisibleByRecord(ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            // Each grid column is matched to a ColumnSettingViewModel by header text, and the
            // first match's Check flag is applied. A column with no matching name keeps its
            // current visibility.
            try
            {
                foreach (DataGridColumn header in DataGrid_Position.Columns)
                {
                    foreach (ColumnSettingViewModel col in colDatas)
                    {
                        // Header.ToString() throws for a column with a null header. The exception
                        // is logged and the remaining columns are left unprocessed.
                        if (header.Header.ToString() == col.Name)
                        {
                            //col.Check = true代表顯示
                            header.Visibility = col.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }

                    }
                    // The reorder handler is detached around the save so writing column settings
                    // does not re-enter it. This block sits inside the outer column loop, so it
                    // runs once per column.
                    DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                    // SetColumnOrder(true) saves with saveAnyway set, so it may broadcast
                    // RestoreColumnOrder. The save on the next line has saveAnyway false and only
                    // writes.
                    SetColumnOrder(true);
                    DataGrid_Position.ColumnReordered += PositionColumnReordered;

                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ChangeGridVisibleByRecord:{0}", ex), true);
            }
        }
        /// <summary>
        /// 紀錄欄位配置
        /// </summary>
        private void SetColumnOrder(bool doSave = true)
        {
            // Thin wrapper: with doSave it saves and allows the RestoreColumnOrder broadcast when
            // the stored strings change. With doSave false it does nothing.
            try
            {
                //判斷是否存檔
                if (doSave)
                {
                    SaveColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetColumnOrder:{0}", ex), true);
            }
        }

        /// <summary>
        /// 記錄欄位配置
        /// </summary>
        /// <param name="saveAnyway"></param>
        private void SaveColumnSetting(bool saveAnyway = false)
        {
            // Only template and text columns are written, but RestoreColumnSetting indexes the
            // list by a column's position among all Columns. The two agree only while every column
            // is one of those two types.
            try
            {
                List<int> setWidth = new List<int>();
                List<int> setWidthOrder = new List<int>();

                foreach (DataGridColumn c in DataGrid_Position.Columns)
                {
                    if (c is DataGridTemplateColumn || c is DataGridTextColumn)
                    {
                        // Two comma-joined lists are written in Columns order: "1"/"0" for
                        // visible/collapsed, and each column's DisplayIndex. Both restore methods
                        // read them back by the same position.
                        setWidth.Add((c.Visibility == Visibility.Visible) ? 1 : 0);
                        setWidthOrder.Add(c.DisplayIndex);
                    }
                }

                string setwidth = string.Join(",", setWidth.ToArray());
                // Example: with three visible columns where the first two were swapped by
                // dragging, the written strings are "1,1,1" and "1,0,2".
                string setwidthOrder = string.Join(",", setWidthOrder.ToArray());

                bool bIsDataChanged = false;

                // The stored strings are read first so the comparisons below can tell whether this
                // save changes anything.
                string strTempData = TCoreAPI.Util.ReadString("StrategyPositionModule", "StrategyPositionModule_ColumnVisible", "", m_strFile, "utf-8", 1024);
                string strTempDataOrder = TCoreAPI.Util.ReadString("StrategyPositionModule", "StrategyPositionModule_ColumnOrder", "", m_strFile, "utf-8", 1024);
                // The file is written only when a value differs, and the restore broadcast below
                // is sent only when something changed and saveAnyway is set, so repeated saves
                // with no change cause no message storm.
                if (strTempData != setwidth)
                {
                    bIsDataChanged = true;
                    TCoreAPI.Util.WriteString("StrategyPositionModule", "StrategyPositionModule_ColumnVisible", setwidth, m_strFile, "utf-8");
                }

                if (strTempDataOrder != setwidthOrder)
                {
                    bIsDataChanged = true;
                    TCoreAPI.Util.WriteString("StrategyPositionModule", "StrategyPositionModule_ColumnOrder", setwidthOrder, m_strFile, "utf-8");
                }

                //儲存後發送訊息可做還原
                if (bIsDataChanged && saveAnyway)
                {
                    // Tells every instance to re-read the saved column order, keeping all open
                    // panels in step.
                    Func.SendMessage(this, Define.MessageType.OnceForAll, null, "StrategyPositionModule_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SaveColumnSetting:{0}", ex), true);
            }


        }

        /// <summary>
        /// 更新欄位設定窗
        /// </summary>
        private void SetColumnSetting()
        {
            // Unlike ShowSettingWindow, this does not show the window. It only refreshes the
            // window's column list, creating the window first when none is loaded.
            try
            {
                if (SettingWindow == null || SettingWindow.IsLoaded == false)
                {
                    // A window that has closed cannot be shown again, so a window that is no
                    // longer loaded is handled like a missing one and replaced.
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    SettingWindow.parent = this;
                }


                // Owner is the window that hosts this control. Window.GetWindow returns null when
                // the control is not in a window, which leaves the settings window without an
                // owner.
                var searchWindow = Window.GetWindow(this);
                SettingWindow.Owner = searchWindow;
                SettingWindow.SetColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetColumnSetting:{0}", ex), true);
            }
        }

        /// <summary>
        /// 記錄回原有的順序
        /// </summary>
        private void RestoreColumnOrder()
        {
            // Reads the saved per-column DisplayIndex list and assigns the display slots in
            // ascending order. The handler detach around the work keeps these assignments from
            // being saved as a user reorder.
            try
            {
                // Unhooked while display indexes are rewritten, so each assignment does not
                // re-enter PositionColumnReordered and save a half-restored order.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;

                string strTempDataOrder = TCoreAPI.Util.ReadString("StrategyPositionModule", "StrategyPositionModule_ColumnOrder", "", m_strFile, "utf-8", 1024);
                // Example: after a reset the stored value is "0". That yields arrOrderBack {0},
                // which only pins column 0 to the first slot; the other columns keep their
                // relative order.
                if (strTempDataOrder != "")
                {
                    string[] arrOrder = strTempDataOrder.Split(',');
                    int[] arrOrderBack = new int[arrOrder.Length];
                    // If two saved entries share a value, the later one wins, and the slot left
                    // unfilled keeps 0, which sends column 0 there as well.
                    for (int i = 0; i < arrOrder.Length; i++)
                    {
                        // The saved string holds each column's DisplayIndex by column position, so
                        // this builds the inverse: arrOrderBack[display] = column index. Example:
                        // saved "2,0,1" gives arrOrderBack {1,2,0}, so column 1 is shown first,
                        // then 2, then 0.
                        arrOrderBack[Int32.Parse(arrOrder[i])] = i;
                    }
                    for (int i = 0; i < arrOrderBack.Length; i++)
                    {
                        // Display indexes are assigned in ascending order so each column lands in
                        // its saved slot; a saved list longer than the column count, or a
                        // non-numeric entry, throws here and is only logged.
                        DataGrid_Position.Columns[arrOrderBack[i]].DisplayIndex = i;
                    }
                }

                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RestoreColumnOrder:{0}", ex), true);
            }
        }
        /// <summary>
        /// 記錄回原有的欄位顯示
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Reads the saved visibility list, pads it when it is shorter than the grid, applies
            // it by column position, and then copies the main grid's display indexes onto the
            // totals grid.
            try
            {
                string strTempData = TCoreAPI.Util.ReadString("StrategyPositionModule", "StrategyPositionModule_ColumnVisible", "", m_strFile, "utf-8", 1024);
                // An empty stored string leaves visibility as the XAML declared it, but the totals
                // grid order is still aligned below.
                if (strTempData != "")
                {
                    List<string> widths = new List<string>(strTempData.Split(','));
                    // A saved list shorter than the grid is padded so that columns missing from it
                    // still get a value: "1" unless the header is in m_listColumnSettingUnShow.
                    // The padding starts at index 1 and adds one entry per remaining column, so
                    // the list usually ends up longer than the grid.
                    if (widths.Count < DataGrid_Position.Columns.Count)
                    {
                        // Example: after a reset the list is just "1". On a 20-column grid, i runs
                        // from 1 to 19, so widths[i] ends up describing column i, and the headers
                        // in m_listColumnSettingUnShow come out hidden.
                        for (int i = 1; i < DataGrid_Position.Columns.Count; i++)
                        {
                            // A column with a null header is padded as hidden.
                            if (DataGrid_Position.Columns[i].Header != null && !m_listColumnSettingUnShow.Contains(DataGrid_Position.Columns[i].Header.ToString()))
                            {
                                widths.Add("1");
                            }
                            else
                            {
                                widths.Add("0");
                            }

                        }
                    }
                    foreach (DataGridColumn c in DataGrid_Position.Columns)
                    {
                        if (c is DataGridTemplateColumn || c is DataGridTextColumn)
                        {
                            // The visibility flag is looked up by the column's position in
                            // Columns, not by display order, matching how SaveColumnSetting writes
                            // it.
                            int iCol = DataGrid_Position.Columns.IndexOf(c);

                            // Columns past the end of the list keep their current visibility, and
                            // any value other than "0" means visible.
                            if (widths.Count > iCol)
                            {
                                c.Visibility = widths[iCol] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }

                // The totals grid mirrors the main grid's column order by position; it is assumed
                // to have at least as many columns as DataGrid_Position.
                for (int i = 0; i < DataGrid_Position.Columns.Count; i++)
                {
                    DataGrid_PositionSum.Columns[i].DisplayIndex = DataGrid_Position.Columns[i].DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RestoreColumnSetting:{0}", ex), true);
            }
        }

        /// <summary>
        /// 欄位合計排序還原
        /// </summary>
        /// <param name="reference"></param>
        public void RestoreStackPanelColumnRecorder(DependencyObject reference)
        {
            // Walks the visual tree under reference. In each StackPanel tagged StackPanel_Sum, it
            // reorders the TextBlocks to follow the main grid's display order. A StackPanel
            // without that tag is not searched further, because only non-StackPanel children are
            // recursed into.
            try
            {
                int cnt = VisualTreeHelper.GetChildrenCount(reference);

                if (cnt == 0)
                {

                    return;
                }
                for (int i = 0; i < cnt; i++)
                {
                    DependencyObject ob = VisualTreeHelper.GetChild(reference, i);
                    if (ob is StackPanel)
                    {
                        StackPanel sp_ob = (StackPanel)ob;
                        if (sp_ob.Tag != null && sp_ob.Tag.ToString() == "StackPanel_Sum")
                        {
                            foreach (DataGridColumn c in DataGrid_Position.Columns)
                            {
                                m_dicSortMemberPath_index[c.SortMemberPath] = c.DisplayIndex;
                            }
                            TextBlock test = new TextBlock();
                            // The children are copied with ToList because the loop removes and
                            // re-inserts them. The cast requires every child to be a TextBlock,
                            // and each TextBlock's Name must be a column's SortMemberPath, or the
                            // lookup throws and is logged.
                            foreach (TextBlock tb in sp_ob.Children.Cast<TextBlock>().ToList())
                            {
                                sp_ob.Children.Remove(tb);
                                // Example: a TextBlock named for the column at DisplayIndex 4 is
                                // re-inserted as the panel's fifth child. An index past the
                                // current child count throws.
                                sp_ob.Children.Insert(m_dicSortMemberPath_index[tb.Name], tb);
                            }
                        }
                    }
                    else
                    {
                        RestoreStackPanelColumnRecorder(ob);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RestoreStackPanelColumnRecorder:{0}", ex), true);
            }
        }

        /// <summary>
        /// Empty handler: double-clicking a row does nothing here.
        /// </summary>
        private void PositionDataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Runs on every Loaded. The totals grid is reset to hidden each time, the scroll viewers
        /// are looked up once, and the column restore, menu and Symbol sort are applied only on the
        /// first load.
        /// </summary>
        private void StrategyPositionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //最後的合計欄一開始會是列印代號:System.Windows.Controls.DataGrid Items.Count:1
                //應該隱藏
                DataGrid_PositionSum.Visibility = Visibility.Visible;
                ShowTotalRow();
                if (scrollViewer_PositionDataGrid == null)
                {
                    //值有兩個先抓第一個
                    scrollViewer_PositionDataGrid = GetScrollViewer(DataGrid_Position);
                    // Only the main grid's viewer gets a ScrollChanged handler. The totals viewer
                    // follows it through Scroll and never drives it.
                    scrollViewer_PositionDataGrid.ScrollChanged += ScrollViewer1_ScrollChanged;
                }

                if (scrollViewer_PositionDataGridSum == null)
                {
                    // Used only as the target of Scroll, so it needs no handler of its own.
                    scrollViewer_PositionDataGridSum = GetScrollViewer(DataGrid_PositionSum);
                }

                if (m_bIsFirstLoaded == true)
                {
                    m_bIsFirstLoaded = false;
                    RestoreColumnSetting();
                    // Removing the handler before adding it keeps exactly one subscription, even
                    // if the handler was already attached.
                    DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                    DataGrid_Position.ColumnReordered += PositionColumnReordered;

                    // Installs an initial menu while m_bIsDataGrid is still false. Until the first
                    // right click, only the column-setting and reset items appear.
                    DataGrid_Position.ContextMenu = CreateContextMenu();

                    // Dispatcher.Invoke from the UI thread runs the delegate at once. It adds an
                    // ascending Symbol sort to m_GroupView on the first load only, so repeated
                    // loads do not stack sort descriptions.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ViewModel.m_GroupView.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
                    }));
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("StrategyPositionView_Loaded:{0}", ex), true);
            }
        }

        #region 右鍵選單
        /// <summary>
        /// Records what the right click hit into m_PositionData, m_intForzenCountIdx, m_bIsDataGrid
        /// and m_bIsOther, then rebuilds the menu from those fields. The row and freeze fields are
        /// reset first, so a click that misses every row also clears the previous row.
        /// </summary>
        private void PositionDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_PositionData = null;
                m_intForzenCountIdx = -1;
                // OriginalSource is the innermost element hit, often a TextBlock inside a cell,
                // which is why the loop below walks up to the cell or header.
                DependencyObject originalSource = (DependencyObject)e.OriginalSource;
                // Walks up from the clicked element to the nearest cell or header; clicks
                // elsewhere leave m_bIsDataGrid false, so the menu has only column and reset
                // items.
                while (originalSource != null && !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }
                if (originalSource == null)
                {
                    //非 DataGridCell 或非 DataGridColumnHeader
                    m_bIsDataGrid = false;
                }
                else if (originalSource is DataGridColumnHeader)
                {
                    // 按到 Header
                    DataGridColumnHeader dataGridColumnHeader = originalSource as DataGridColumnHeader;
                    // The freeze count is the clicked column's display position plus one, so
                    // everything up to and including that column freezes. Example: right-click on
                    // the column at DisplayIndex 2 freezes 3 columns.
                    m_intForzenCountIdx = dataGridColumnHeader.Column.DisplayIndex + 1;
                    m_bIsDataGrid = false;
                }
                else if (originalSource is DataGridCell)
                {
                    // 按到 DataGridCell
                    DataGridCell dataGridCell = originalSource as DataGridCell;
                    m_intForzenCountIdx = dataGridCell.Column.DisplayIndex + 1;
                    // A second walk goes from the cell up to its DataGridRow, the container whose
                    // item index is needed.
                    while (originalSource != null && !(originalSource is DataGridRow))
                    {
                        originalSource = VisualTreeHelper.GetParent(originalSource);
                    }
                    DataGridRow dataGridRow = originalSource as DataGridRow;

                    // If no row is found, or its item is not a PositionDataViewModel,
                    // m_bIsDataGrid and m_bIsOther keep their values from the previous click.
                    if (dataGridRow != null)
                    {
                        var dataGrid = ItemsControl.ItemsControlFromItemContainer(dataGridRow) as DataGrid;
                        // The row index comes from the grid that owns the row and is then used on
                        // DataGrid_Position.Items, so this assumes the row belongs to the position
                        // grid.
                        var index = dataGrid.ItemContainerGenerator.IndexFromContainer(dataGridRow);
                        PositionDataViewModel pdvm = DataGrid_Position.Items[index] as PositionDataViewModel;
                        if (pdvm != null)
                        {
                            m_PositionData = pdvm;
                            // Positions in the "Other" account get no remove/delete entries in the
                            // risk-group submenu.
                            m_bIsOther = m_PositionData.AccountID.Equals("Other") ? true : false;
                            m_bIsDataGrid = true;

                            if (DataGrid_Position.CurrentCell.Column != null)
                            {
                                // Marking the event handled stops further routing of this
                                // right-button-up when the current cell is in the column with that
                                // header. The menu is still rebuilt below.
                                if (DataGrid_Position.CurrentCell.Column.Header.ToString() == "虚拟仓")
                                {
                                    e.Handled = true;
                                }
                            }

                        }
                    }
                }
                // The menu is rebuilt on every right click, because its items depend on what was
                // clicked.
                DataGrid_Position.ContextMenu = CreateContextMenu();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("PositionDataGrid_MouseRightButtonUp:{0}", ex), true);
            }
        }

        /// <summary>
        /// 欄位有被改變，在記錄順序，並且將順序作用至合計的
        /// </summary>
        private void PositionColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // Runs after the user drags a header. It reads the moved column's SortMemberPath and
            // new DisplayIndex first, then passes the new order on to the ini file, the settings
            // window, the totals grid columns and the totals StackPanels.
            try
            {
                string header = e.Column.SortMemberPath;
                int index = e.Column.DisplayIndex;

                // Detached for the whole handler so the save, the settings refresh and the totals
                // realignment do not raise further reorder events.
                DataGrid_Position.ColumnReordered -= PositionColumnReordered;
                // May broadcast RestoreColumnOrder, which makes the other panels re-read the order
                // that was just written.
                SetColumnOrder(true);

                // Creates or refreshes the settings window object so its list follows the new
                // order. The window is not shown.
                SetColumnSetting();

                for (int i = 0; i < DataGrid_Position.Columns.Count; i++)
                {
                    DataGrid_PositionSum.Columns[i].DisplayIndex = DataGrid_Position.Columns[i].DisplayIndex;
                }

                // Moves the matching totals TextBlock (named after the SortMemberPath) to the
                // column's new display index.
                SetStackPanelColumnRecorder(this, header, index);

                DataGrid_Position.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("PositionColumnReordered:{0}", ex), true);
            }
        }

        /// <summary>
        /// 資料合計排序
        /// </summary>
        /// <param name="reference"></param>
        public void SetStackPanelColumnRecorder(DependencyObject reference, string header, int index)
        {
            // Moves the TextBlock whose Name equals header to child position index in every
            // StackPanel tagged StackPanel_Sum under reference. The foreach casts every child to
            // TextBlock, so a panel holding another element type throws and is logged.
            try
            {
                int cnt = VisualTreeHelper.GetChildrenCount(reference);
                if (cnt == 0)
                {

                    return;
                }
                for (int i = 0; i < cnt; i++)
                {
                    DependencyObject ob = VisualTreeHelper.GetChild(reference, i);
                    if (ob is StackPanel)
                    {
                        StackPanel sp_ob = (StackPanel)ob;
                        if (sp_ob.Tag != null && sp_ob.Tag.ToString() == "StackPanel_Sum")
                        {
                            TextBlock test = new TextBlock();
                            // If no child has the header's name, a fresh empty TextBlock is
                            // inserted at the index instead.
                            foreach (TextBlock tb in sp_ob.Children)
                            {
                                if (tb.Name == header)
                                {
                                    test = tb;
                                    break;
                                }
                            }
                            sp_ob.Children.Remove(test);
                            // Example: dragging a column to display position 2 moves its named
                            // TextBlock to become the panel's third child, so the totals stay
                            // under their headers.
                            sp_ob.Children.Insert(index, test);
                        }
                    }
                    else
                    {
                        SetStackPanelColumnRecorder(ob, header, index);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetStackPanelColumnRecorder:{0}", ex), true);
            }
        }

        /// <summary>
        /// Uses the same window reuse as SetColumnSetting but shows the window modally. This call,
        /// and the deferred menu action that made it, wait until the window closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (SettingWindow == null || SettingWindow.IsLoaded == false)
                {
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    SettingWindow.parent = this;
                }

                var searchWindow = Window.GetWindow(this);
                SettingWindow.Owner = searchWindow;
                SettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ShowSettingWindow:{0}", ex), true);
            }
        }

        /// <summary>
        /// 建立風險群組
        /// </summary>
        private void ShowRiskGroupCreatWindow()
        {
            // Passes this panel and RiskGroupingTypeEnum.Create to the window, then blocks in
            // ShowDialog until the window closes.
            try
            {
                // A new window each time: a closed one can't be shown again, and a hidden one
                // keeps the group list it was built with.
                RiskGroupCreatWindow = new RiskGroupView(this,RiskGroupingTypeEnum.Create);

                var searchWindow = Window.GetWindow(this);
                RiskGroupCreatWindow.Owner = searchWindow;
                RiskGroupCreatWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ShowRiskGroupCreatWindow:{0}", ex), true);
            }
        }

        /// <summary>
        /// 重載
        /// </summary>
        private void ReSetButton_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribes before subscribing again, the same pair of calls the constructor and
            // Dispose use. A failure in either call is only logged.
            try
            {
                ViewModel.UnSetServiceEvents();
                ViewModel.SetServiceEvents();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ReSetButton_Click:{0}", ex), true);
            }
        }
        private void DataGrid_Position_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        #region 初始右鍵選單讀取
        /// <summary>
        /// Row-specific items (widgets, export, RTD copy, lock column, risk groups) are added only
        /// when m_bIsDataGrid is set. Column setting and reset are always added. Most action items
        /// route through ItemClick by their Tag string, so a Tag added here needs a matching case
        /// there.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            try
            {
                // menu is one shared instance, so its items are cleared before each rebuild to
                // avoid duplicates.
                if (menu.Items != null)
                {
                    menu.Items.Clear();
                }
                if (m_bIsDataGrid)
                {
                    //寫在INI的隱藏widget
                    List<string> the_hidewidget = Func.GetAppGlobalPermanentData("Master2_DisableWidgetList", "").Split(',').ToList();

                    //預設需檢查的Widget List
                    List<string> m_list = new List<string>() { "OrderTicket",
                                                               "FlashOrderBoxView",
                                                               "TechChartView",
                                                               };

                    // This list's order sets the order of the widget items. Each item shows the
                    // name from widget_menu.txt, or its key when the file does not name it.
                    foreach (string str in m_list)
                    {
                        if (!the_hidewidget.Contains(str))
                        {
                            MenuItem item = new MenuItem();

                            if (m_dicWidgetName.ContainsKey(str))
                            {
                                item.Header = m_dicWidgetName[str];
                            }
                            else
                            {
                                //m_list多哪些沒有被列於INI中name_key
                                item.Header = str;
                            }

                            item.Tag = str;
                            item.FontSize = 13;

                            item.Click += ItemClick;

                            menu.Items.Add(item);
                        }
                    }
                    Separator itemSeparator = new Separator();
                    itemSeparator.Tag = "OpenSeparator";
                    menu.Items.Add(itemSeparator);

                    MenuItem itemPositionFile = new MenuItem();
                    itemPositionFile.Header = Func.GetResource("StrategyPositionModule.ContextMenu.ItemExportExcel", "汇出文件").ToString();
                    itemPositionFile.Tag = "ExportExcel";
                    itemPositionFile.FontSize = 13;
                    itemPositionFile.Click += ItemClick;
                    menu.Items.Add(itemPositionFile);

                    MenuItem itemCopyRTD = new MenuItem();
                    itemCopyRTD.Header = Func.GetResource("StrategyPositionModule.ContextMenu.CopyRTD", "复制 RTD 标签").ToString();
                    itemCopyRTD.Tag = "CopyRTD";
                    itemCopyRTD.FontSize = 13;
                    // The parent item has no click handler; only its two sub-items act.
                    menu.Items.Add(itemCopyRTD);

                    MenuItem itemCopyRTDOne = new MenuItem();
                    itemCopyRTDOne.Header = Func.GetResource("StrategyPositionModule.ContextMenu.CopyRTDOne", "复制当前合约 RTD 标签").ToString();
                    itemCopyRTDOne.Tag = "CopyRTDNow";
                    itemCopyRTDOne.FontSize = 13;
                    itemCopyRTDOne.Click += ItemClick;
                    itemCopyRTD.Items.Add(itemCopyRTDOne);

                    MenuItem itemCopyRTDAll = new MenuItem();
                    itemCopyRTDAll.Header = Func.GetResource("StrategyPositionModule.ContextMenu.CopyRTDAll", "复制全部合约 RTD 标签").ToString();
                    itemCopyRTDAll.Tag = "CopyRTDAll";
                    itemCopyRTDAll.FontSize = 13;
                    itemCopyRTDAll.Click += ItemClick;
                    itemCopyRTD.Items.Add(itemCopyRTDAll);
                }
                MenuItem itemColumnSetting = new MenuItem();
                itemColumnSetting.Header = Func.GetResource("StrategyPositionModule.ContextMenu.ColumnSetting", "栏位设定").ToString();
                itemColumnSetting.Tag = "ColumnSetting";
                itemColumnSetting.FontSize = 13;
                itemColumnSetting.Click += ItemClick;
                menu.Items.Add(itemColumnSetting);

                if (m_bIsDataGrid)
                {
                    MenuItem itemLockColumn = new MenuItem();
                    itemLockColumn.Header = Func.GetResource("StrategyPositionModule.ContextMenu.LockColumn", "锁定/解锁栏位").ToString();

                    itemLockColumn.Tag = "LockColumn";
                    itemLockColumn.FontSize = 13;
                    itemLockColumn.Click += ItemClick;
                    menu.Items.Add(itemLockColumn);
                }

                if (m_bIsDataGrid)
                {
                    SetRiskGroupMenu();
                }

                Separator itemSeparatorGroup = new Separator();
                itemSeparatorGroup.Tag = "OpenSeparatorGroup";
                menu.Items.Add(itemSeparatorGroup);

                MenuItem ResetMenuItem = new MenuItem();
                ResetMenuItem.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Reset", "重置").ToString();
                ResetMenuItem.Tag = "RiskGroupReset";
                ResetMenuItem.FontSize = 13;
                ResetMenuItem.Click += ItemClick;
                menu.Items.Add(ResetMenuItem);



            }
            catch (Exception ex)
            {
                WriteLog(string.Format("CreateContextMenu:{0}", ex), true);

            }

            // The same menu object is returned even after a logged failure, possibly only partly
            // filled.
            return menu;
        }

        /// <summary>
        /// Dispatches on the clicked MenuItem's Tag. The work is queued at Background priority, so
        /// it runs after the menu has closed; the right-click fields still describe the last right
        /// click at that point.
        /// </summary>
        void ItemClick(object sender, RoutedEventArgs e)
        {
            //添加至right menu event queue. Function will be executed as right menu event is finished 


            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    MenuItem item = sender as MenuItem;
                    if (item != null && item.Tag != null)
                    {
                        switch (item.Tag.ToString())
                        {
                            case "OrderTicket":
                                // Entries that act on one position do nothing when the right click
                                // did not land on a row.
                                if (m_PositionData == null)
                                {
                                    break;
                                }
                                OpenOrderTicket();
                                break;
                            case "FlashOrderBoxView":
                                if (m_PositionData == null)
                                {
                                    break;
                                }
                                OpenFlashOrderBox();
                                break;
                            case "TechChartView":
                                if (m_PositionData == null)
                                {
                                    break;
                                }
                                OpenTechChart();
                                break;
                            case "ExportExcel":
                                ExportToExcel();
                                break;
                            case "CopyRTDNow":
                                if (m_PositionData == null)
                                {
                                    break;
                                }
                                CopyRTDNow();
                                break;
                            case "CopyRTDAll":
                                CopyRTDAll();
                                break;
                            case "ColumnSetting":
                                ShowSettingWindow();
                                break;
                            case "LockColumn":
                                // e is the menu click's args, so its OriginalSource is the menu
                                // item, not the grid; FrozonColumn therefore depends on
                                // m_intForzenCountIdx set at right-click time.
                                FrozonColumn(item, e);
                                break;
                            case "ShowTotalRow":
                                ShowTotalRow();
                                break;
                            // Both GroupAccountID and UnGroup only take the shared risk-group
                            // submenu out of the current menu.
                            case "GroupAccountID":
                                //重新開啟時預設選項
                                if (menu.Items.Contains(m_ItemRiskGroupSetting))
                                {

                                    menu.Items.Remove(m_ItemRiskGroupSetting);
                                }
                                break;
                            case "UnGroup":
                                if (menu.Items.Contains(m_ItemRiskGroupSetting))
                                {
                                    menu.Items.Remove(m_ItemRiskGroupSetting);
                                }
                                break;
                            case "GroupRisk":
                                //重新開啟時預設選項與內容
                                SetRiskGroupMenu();
                                break;
                            case "RiskGroupCreate":
                                ShowRiskGroupCreatWindow();
                                break;
                            case "RiskGroupReset":
                                GroupReset();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("ItemClick:{0}", ex), true);
                }
            }));
        }

        /// <summary>
        /// 設置分組選單
        /// </summary>
        private void SetRiskGroupMenu()
        {
            // Builds the risk-group submenu under m_ItemRiskGroupSetting: a create item, a
            // separator and the move submenu, plus remove, another separator and the delete
            // submenu for positions that are not in "Other".
            try
            {
                // m_ItemRiskGroupSetting and its Move/Delete items are fields reused across
                // rebuilds, so the children are cleared and the item re-added to the freshly
                // cleared menu. The Move and Delete sub-items keep whatever children were added
                // elsewhere.
                m_ItemRiskGroupSetting.Items.Clear();

                m_ItemRiskGroupSetting.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Setting", "分组设置").ToString();
                m_ItemRiskGroupSetting.Tag = "RiskGroupSetting";
                m_ItemRiskGroupSetting.FontSize = 13;
                menu.Items.Add(m_ItemRiskGroupSetting);

                MenuItem NewGroupMenuItem = new MenuItem();
                NewGroupMenuItem.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Create", "新增分组").ToString();
                NewGroupMenuItem.Tag = "RiskGroupCreate";
                NewGroupMenuItem.FontSize = 13;
                NewGroupMenuItem.Click += ItemClick;
                m_ItemRiskGroupSetting.Items.Add(NewGroupMenuItem);

                Separator SeparatorMenuItem = new Separator();
                SeparatorMenuItem.Tag = "OpenSeparatorGroup";
                m_ItemRiskGroupSetting.Items.Add(SeparatorMenuItem);


                m_ItemRiskGroupMove.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Move", "调整分组至").ToString();
                m_ItemRiskGroupMove.Tag = "RiskGroupMove";
                m_ItemRiskGroupMove.FontSize = 13;
                m_ItemRiskGroupSetting.Items.Add(m_ItemRiskGroupMove);

                if (!m_bIsOther)
                {
                    MenuItem RiskRemoveMenuItem = new MenuItem();
                    RiskRemoveMenuItem.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Remove", "从分组移除").ToString();
                    RiskRemoveMenuItem.Tag = "RiskGroupRemove";
                    RiskRemoveMenuItem.FontSize = 13;
                    // Remove is wired straight to RiskRemoveClick, not to ItemClick. It is not
                    // queued, and RiskRemoveClick's Dispatcher.Invoke on the UI thread runs
                    // inline.
                    RiskRemoveMenuItem.Click += RiskRemoveClick;
                    m_ItemRiskGroupSetting.Items.Add(RiskRemoveMenuItem);

                    Separator Other2SeparatorMenuItem = new Separator();
                    Other2SeparatorMenuItem.Tag = "OpenSeparatorGroup";
                    m_ItemRiskGroupSetting.Items.Add(Other2SeparatorMenuItem);

                    m_ItemRiskGroupDelete.Header = Func.GetResource("StrategyPositionModule.RiskGroup.Delete", "删除分组").ToString();
                    m_ItemRiskGroupDelete.Tag = "RiskGroupDelete";
                    m_ItemRiskGroupDelete.FontSize = 13;
                    
                    // No handler is attached to the delete parent itself. RiskDeleteClick treats
                    // the clicked item's Tag as the group id.
                    m_ItemRiskGroupSetting.Items.Add(m_ItemRiskGroupDelete);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetRiskGroupMenu:{0}", ex), true);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void GroupReset()
        {
            // Clears the membership of every group except "Other" by publishing an empty member
            // list for it, then lets the view model reset its own state. Example: a group keyed G1
            // with name N is published as "G1|N|".
            try
            {
                // Both changes run in the same dispatcher turn, so the overlay is likely never
                // drawn between them.
                border_loading.Visibility = Visibility.Visible;
                // Invoke from the UI thread runs the delegate inline, so the overlay is collapsed
                // only after every publish and the Reset have finished.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Publishes an empty member list for every group except "Other", then resets
                    // the view model.
                    foreach (var id in ViewModel.m_dicAccountIDAccountName.Keys)
                    {
                        if (!id.Equals("Other"))
                        {
                            // The name is looked up under the same key, so every key in
                            // m_dicAccountIDAccountName other than "Other" gets exactly one
                            // publish.
                            StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, id + "|" + ViewModel.m_dicAccountIDAccountName[id] + "|");
                        }
                    }
                    ViewModel.Reset();
                }));
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("GroupReset:{0}", ex), true);
            }
        }

        /// <summary>
        /// 移至分組
        /// </summary>
        public void RiskMoveClick(object sender, RoutedEventArgs e)
        {
            // Moves the right-clicked position from its group (its AccountID) to the group in the
            // clicked item's Tag, publishes the updated member lists, then drops the row from this
            // panel. It relies on m_PositionData from the last right click; when that is null, the
            // first dereference throws and is only logged.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MenuItem item = sender as MenuItem;
                    // A null AccountID becomes "", and that key must then exist in
                    // m_dicTopicPublish for the removal to succeed.
                    string strParentID = m_PositionData.AccountID ?? "";
                    string strNowID = "";
                    // A group member is keyed as "Symbol:Quantity", and the same key format is
                    // used on remove.
                    string strTemp = string.Format("{0}:{1}", m_PositionData.Symbol, m_PositionData.Quantity);
                    // Throws when the source account has no entry in m_dicTopicPublish; the
                    // exception is only logged and the move stops partway.
                    ViewModel.m_dicTopicPublish[strParentID].Remove(strTemp);
                    // A target group with no member list yet gets an empty one, so the Add below
                    // always has a list.
                    if (!ViewModel.m_dicTopicPublish.ContainsKey(item.Tag.ToString()))
                    {
                        ViewModel.m_dicTopicPublish[item.Tag.ToString()] = new List<string>();
                    }
                    // The loop always finds the key ensured just above, so strNowID always ends up
                    // as the target Tag.
                    foreach (var ID in ViewModel.m_dicTopicPublish.Keys)
                    {
                        if (ID.Equals(item.Tag.ToString()))
                        {
                            ViewModel.m_dicTopicPublish[ID].Add(strTemp);
                            strNowID = ID;
                            break;
                        }
                    }
                    // A move from "Other" publishes only the target group; a move between groups
                    // republishes both, source first.
                    if (strParentID == "Other")
                    {
                        // Example: moving Symbol S with Quantity 3 from group A to group B
                        // publishes A's remaining members, then "B|nameB|...;S:3", with members
                        // joined by ';'.
                        StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, strNowID + "|" + ViewModel.m_dicAccountIDAccountName[strNowID] + "|" + string.Join(";", ViewModel.m_dicTopicPublish[strNowID]));
                    }
                    else
                    {
                        StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, strParentID + "|" + ViewModel.m_dicAccountIDAccountName[strParentID] + "|" + string.Join(";", ViewModel.m_dicTopicPublish[strParentID]));
                        StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, strNowID + "|" + ViewModel.m_dicAccountIDAccountName[strNowID] + "|" + string.Join(";", ViewModel.m_dicTopicPublish[strNowID]));
                    }
                    // The row is taken out of this panel after publishing and the key is dropped
                    // from the target list; the target entry is removed once it is empty.
                    ViewModel.listPositionDataGrid.Remove(m_PositionData);
                    // The row is dropped from the per-symbol lookup by its Key, so that lookup no
                    // longer holds the removed row.
                    ViewModel.m_dicSymbol_DataViewModel[m_PositionData.Symbol].Remove(m_PositionData.Key);
                    ViewModel.m_dicTopicPublish[strNowID].Remove(strTemp);
                    // Adding strTemp and then removing it leaves the target's earlier count. The
                    // entry is therefore dropped only when the target had no members before the
                    // move.
                    if (ViewModel.m_dicTopicPublish[strNowID].Count == 0)
                    {
                        ViewModel.m_dicTopicPublish.Remove(strNowID);
                    }
                    // Makes every GroupSum TextBlock re-read its binding now that the row set has
                    // changed.
                    RefreshSum();
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RiskMoveClick:{0}", ex), true);
            }
        }

        /// <summary>
        /// 從分組移除
        /// </summary>
        public void RiskRemoveClick(object sender, RoutedEventArgs e)
        {
            // Takes the right-clicked position out of its own group: it removes the
            // Symbol:Quantity key, republishes the remaining members, removes the row, and drops
            // the group entry once it is empty. Example: group A holding "S:3;T:1" loses S and is
            // published as "A|nameA|T:1".
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string strID = m_PositionData.AccountID ?? "";
                    // The key is rebuilt from the row's current Symbol and Quantity. List.Remove
                    // drops only the first equal string and returns false when none matches.
                    ViewModel.m_dicTopicPublish[strID].Remove(string.Format("{0}:{1}", m_PositionData.Symbol, m_PositionData.Quantity));
                    StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, strID + "|" + ViewModel.m_dicAccountIDAccountName[strID] + "|" + string.Join(";", ViewModel.m_dicTopicPublish[strID]));
                    ViewModel.listPositionDataGrid.Remove(m_PositionData);
                    ViewModel.m_dicSymbol_DataViewModel[m_PositionData.Symbol].Remove(m_PositionData.Key);
                    // The check comes after publishing, so removing the last member still
                    // publishes an empty list before the entry goes.
                    if (ViewModel.m_dicTopicPublish[strID].Count == 0)
                    {
                        ViewModel.m_dicTopicPublish.Remove(strID);
                    }
                    RefreshSum();
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RiskRemoveClick:{0}", ex), true);
            }
        }

        /// <summary>
        /// 刪除風險群組
        /// </summary>
        public void RiskDeleteClick(object sender, RoutedEventArgs e)
        {
            // Deletes a whole group, identified by the clicked item's Tag. Matching rows are
            // removed from the grid and the lookup, the member list is dropped, an empty list is
            // published for the group, and its entries in the Move and Delete submenus are
            // removed.
            MenuItem menuItem;
            try
            {
                menuItem = sender as MenuItem;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Matches are collected first and removed in a second loop, because changing
                    // listPositionDataGrid while enumerating it would throw.
                    List<PositionDataViewModel> listPosition = new List<PositionDataViewModel>();
                    string strID = menuItem.Tag.ToString();
                    foreach (PositionDataViewModel PDVM in ViewModel.listPositionDataGrid)
                    {
                        if (PDVM.AccountID == menuItem.Tag.ToString())
                        {
                            listPosition.Add(PDVM);
                        }
                    }
                    foreach (PositionDataViewModel PDVM in listPosition)
                    {
                        ViewModel.listPositionDataGrid.Remove(PDVM);
                        ViewModel.m_dicSymbol_DataViewModel[PDVM.Symbol].Remove(PDVM.Key);
                        strID = PDVM.AccountID ?? "";
                    }

                    // strID is the deleted group's id, taken from the menu item's Tag, and the
                    // publish lookup below uses that key.
                    ViewModel.m_dicTopicPublish.Remove(strID);
                    StrategyPositionModule.m_objQuoteService.TopicPublish("STRATEGYPOSITION_UPDATE", 1, strID + "|" + ViewModel.m_dicAccountIDAccountName[strID] + "|");

                    // The deleted group is also removed from the Move and Delete submenus, matched
                    // on Tag.
                    foreach (MenuItem ITEM in m_ItemRiskGroupMove.Items)
                    {
                        if (ITEM.Tag.ToString() == menuItem.Tag.ToString())
                        {
                            m_ItemRiskGroupMove.Items.Remove(ITEM);
                            break;
                        }
                    }

                    foreach (MenuItem ITEM in m_ItemRiskGroupDelete.Items)
                    {
                        if (ITEM.Tag.ToString() == menuItem.Tag.ToString())
                        {
                            m_ItemRiskGroupDelete.Items.Remove(ITEM);
                            break;
                        }
                    }
                    RefreshSum();
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("RiskDeleteClick:{0}", ex), true);
            }
        }

        /// <summary>
        /// 開啟委託單
        /// </summary>
        private void OpenOrderTicket()
        {
            // Publishes an open-widget request for the right-clicked symbol, with 1 lot and symbol
            // sync on, on the StrategyPositionView channel. Args names the widget the request asks
            // for.
            try
            {
                OpenWidgetEventPlatformArgs OpenWidgetEventArg = new OpenWidgetEventPlatformArgs(this, default(Guid))
                {
                    Symbol = m_PositionData.Symbol,
                    Lots = 1,
                    Args = MenuGroupItems.OrderTicket,
                    SyncSymbol = true

                };
                // SetChannel must run before the fetch, because FetchEventPlatform is given the
                // channel read back from the args.
                OpenWidgetEventArg.SetChannel(EventPlatformChannelEnum.StrategyPositionView);
                eventPlatformFactory.FetchEventPlatform(OpenWidgetEventArg.EventPlatformChannel).Publish(OpenWidgetEventArg);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("OpenOrderTicket:{0}", ex), true);
            }
        }
        /// <summary>
        /// 開啟閃光下單
        /// </summary>
        private void OpenFlashOrderBox()
        {
            // Same request as OpenOrderTicket, differing only in Args.
            try
            {
                OpenWidgetEventPlatformArgs OpenWidgetEventArg = new OpenWidgetEventPlatformArgs(this, default(Guid))
                {
                    Symbol = m_PositionData.Symbol,
                    Lots = 1,
                    Args = MenuGroupItems.FlashOrderBoxView,
                    SyncSymbol = true
                };
                OpenWidgetEventArg.SetChannel(EventPlatformChannelEnum.StrategyPositionView);
                eventPlatformFactory.FetchEventPlatform(OpenWidgetEventArg.EventPlatformChannel).Publish(OpenWidgetEventArg);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("OpenFlashOrderBox:{0}", ex), true);
            }
        }
        /// <summary>
        /// 開啟技術分析
        /// </summary>
        private void OpenTechChart()
        {
            // Same request as OpenOrderTicket, differing only in Args.
            try
            {
                OpenWidgetEventPlatformArgs OpenWidgetEventArg = new OpenWidgetEventPlatformArgs(this, default(Guid))
                {
                    Symbol = m_PositionData.Symbol,
                    Lots = 1,
                    Args = MenuGroupItems.TechChartView,
                    SyncSymbol = true
                };
                OpenWidgetEventArg.SetChannel(EventPlatformChannelEnum.StrategyPositionView);
                eventPlatformFactory.FetchEventPlatform(OpenWidgetEventArg.EventPlatformChannel).Publish(OpenWidgetEventArg);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("OpenTechChart:{0}", ex), true);
            }
        }

        /// <summary>
        /// 匯出文檔
        /// </summary>
        private void ExportToExcel()
        {
            // Builds comma-separated text from the visible columns: a header line, then one line
            // per row, taken from each cell's displayed text so values match the screen. The
            // result is written as UTF-8 to the file picked in a save dialog.
            try
            {
                StringBuilder outputText = new StringBuilder();
                // The header line lists visible columns in Columns order, not display order.
                foreach (var column in DataGrid_Position.Columns)
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        // Header text is written unchanged. Unlike cell values, it is not stripped
                        // of commas.
                        if (outputText.Length == 0)
                            outputText.Append(column.Header);
                        else
                            outputText.Append(String.Format(", {0}", column.Header));
                    }
                }
                outputText.Append(Environment.NewLine);

                // Rows hidden by the Open/Close filter are not in the grid's items, so they get no
                // container even after ScrollIntoView and are left out.
                foreach (PositionDataViewModel item in ViewModel.listPositionDataGrid)
                {
                    // Rows are virtualized, so a row without a container is scrolled into view to
                    // create one; rows still without one are skipped.
                    var row = DataGrid_Position.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (row == null)
                    {
                        DataGrid_Position.ScrollIntoView(item);
                        row = DataGrid_Position.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    }
                    if (row != null)
                    {
                        bool bIsFirstColumn = true;
                        // Cells are written in Columns order, the same order as the header line,
                        // so each value lines up with its header.
                        for (int j = 0; j < DataGrid_Position.Columns.Count; j++)
                        {
                            if (DataGrid_Position.Columns[j].Visibility == Visibility.Visible)
                            {
                                TextBlock cell = DataGrid_Position.Columns[j].GetCellContent(row) as TextBlock;
                                if (cell == null)
                                {
                                    // Scrolling to the column creates a cell that horizontal
                                    // virtualization had not generated yet.
                                    DataGrid_Position.ScrollIntoView(row, DataGrid_Position.Columns[j]);
                                    cell = DataGrid_Position.Columns[j].GetCellContent(row) as TextBlock;
                                }
                                string strContent = "";
                                if (cell != null)
                                {
                                    strContent = cell.Text;
                                    if (strContent.IndexOf(',') >= 0)
                                    {
                                        // Commas are stripped from values rather than quoted, so a
                                        // number shown as "1,234" is written as 1234.
                                        strContent = cell.Text.Replace(",", "");
                                    }
                                }
                                else
                                {
                                    // When a cell has no content, the value is read by reflection
                                    // from the bound property named in the column's binding path.
                                    DataGridTextColumn c = DataGrid_Position.Columns[j] as DataGridTextColumn;
                                    if (c != null)
                                    {
                                        Binding b = c.Binding as Binding;
                                        if (b != null && b.Path != null)
                                        {
                                            string strBindName = b.Path.Path;
                                            // The binding path is used as a single property name,
                                            // so it must name a public property of
                                            // PositionDataViewModel directly. Otherwise
                                            // GetProperty returns null, and the export stops with
                                            // a logged error.
                                            object ob = item.GetType().GetProperty(strBindName).GetValue(item, null);
                                            if (ob != null)
                                            {
                                                strContent = ob.ToString().Replace(",", "");
                                            }
                                        }
                                    }
                                }

                                // The separator depends on whether a visible column has been
                                // written yet on this line.
                                if (bIsFirstColumn)
                                {
                                    //第一欄不需要逗號
                                    bIsFirstColumn = false;
                                    outputText.Append(strContent);
                                }
                                else
                                {
                                    outputText.Append(", " + strContent);
                                }
                            }
                        }
                        outputText.Append(Environment.NewLine);
                    }
                }

                // Personal is the user's Documents folder, and the suggested file name comes from
                // a localized resource plus ".csv".
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV File|*.csv",
                    InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Title = Func.GetResource("StrategyPositionModule.Export", "汇出档案").ToString(),
                    FileName = Func.GetResource("StrategyPositionModule.Title", "策略持仓").ToString() + ".csv"
                };
                // The result of ShowDialog is ignored; on cancel FileName is empty, WriteAllText
                // throws, and the error is only logged.
                saveFileDialog.ShowDialog();
                File.WriteAllText(saveFileDialog.FileName, outputText.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ExportToExcel:{0}", ex), true);
            }

        }

        /// <summary>
        /// 欄位凍結
        /// </summary>
        private void FrozonColumn(MenuItem menuItem, RoutedEventArgs e)
        {
            try
            {
                // Acts as a toggle: any frozen columns are unfrozen first, otherwise the count
                // found at right-click is used. Both grids get the same count so they stay
                // aligned.
                if (DataGrid_Position.FrozenColumnCount > 0)
                {
                    DataGrid_Position.FrozenColumnCount = 0;
                    DataGrid_PositionSum.FrozenColumnCount = 0;
                }
                else
                {
                    int frozenCount = m_intForzenCountIdx;

                    // Fallback when no column was recorded at right-click time: a source bound to
                    // a PositionDataViewModel uses the grid's current cell, and any other source
                    // is matched by header text.
                    if (frozenCount < 0)
                    {
                        object ori = e.OriginalSource;
                        FrameworkElement Fori = ori as FrameworkElement;
                        if (Fori != null)
                        {
                            if (Fori.DataContext is PositionDataViewModel)
                            {
                                if (DataGrid_Position.CurrentCell.Column != null)
                                {
                                    frozenCount = DataGrid_Position.CurrentCell.Column.DisplayIndex + 1;
                                }
                            }
                            else
                            {
                                // Single throws unless exactly one column's header text equals the
                                // element's DataContext text.
                                frozenCount = DataGrid_Position.Columns.Single(c => c.Header.ToString() == Fori.DataContext.ToString()).DisplayIndex + 1;
                            }
                        }
                    }

                    // A count of 0 or less leaves both grids unfrozen.
                    if (frozenCount > 0)
                    {
                        DataGrid_Position.FrozenColumnCount = frozenCount;
                        DataGrid_PositionSum.FrozenColumnCount = frozenCount;
                    }
                }
                // Reset so a later freeze has to come from a fresh right click.
                m_intForzenCountIdx = -1;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("FrozonColumn:{0}", ex), true);
            }
        }

        /// <summary>
        /// 複製 RTD 標籤(當下)
        /// </summary>
        private void CopyRTDNow()
        {
            // Passes only the right-clicked symbol. The clipboard content itself is produced by
            // the RTD service.
            try
            {
                StrategyPositionModule.m_objRTDService.SetRTDToClipboard(m_PositionData.Symbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("CopyRTDNow:{0}", ex), true);
            }
        }

        /// <summary>
        /// 複製 RTD 標籤(全部)
        /// </summary>
        private void CopyRTDAll()
        {
            // Collects symbols from listPositionDataGrid in list order, including rows the
            // Open/Close filter hides and repeats of the same symbol. Nothing is copied when the
            // list is empty.
            try
            {
                List<string> listSymbol = new List<string>();
                foreach (PositionDataViewModel pdvm in ViewModel.listPositionDataGrid)
                {
                    listSymbol.Add(pdvm.Symbol);
                }
                if (listSymbol.Count > 0)
                {
                    string[] symbols = listSymbol.ToArray();
                    StrategyPositionModule.m_objRTDService.SetRTDToClipboard(symbols);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("CopyRTDAll:{0}", ex), true);
            }
        }

        /// <summary>
        /// 顯示合計欄
        /// </summary>
        private void ShowTotalRow()
        {
            // Toggles the totals grid and rebuilds the header styles so their bottom margin
            // matches: 30 pixels with totals shown, 0 without. New styles are created on every
            // call because a Style in use is sealed and cannot take new setters. A missing
            // resource gives a null BasedOn, which yields an otherwise plain header.
            try
            {
                Style SymbolHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("PositionDataGridColumnHeaderStyle") as Style
                };
                Style DDeltaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DDeltaColumnHeaderStyle") as Style
                };
                Style PctDGammaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("PctDGammaColumnHeaderStyle") as Style
                };
                Style DThetaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DThetaColumnHeaderStyle") as Style
                };
                Style DVegaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DVegaColumnHeaderStyle") as Style
                };
                Style DRhoHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DRhoColumnHeaderStyle") as Style
                };
                Style TheoPnLHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("TheoPnLColumnHeaderStyle") as Style
                };
                Style DCharmHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DCharmColumnHeaderStyle") as Style
                };
                Style DVannaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DVannaColumnHeaderStyle") as Style
                };
                Style PctDVannaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("PctDVannaColumnHeaderStyle") as Style
                };
                Style DVommaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DVommaColumnHeaderStyle") as Style
                };
                Style DSpeedHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DSpeedColumnHeaderStyle") as Style
                };
                Style DZommaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DZommaColumnHeaderStyle") as Style
                };
                Style DGammaHeaderStyle = new Style(typeof(DataGridColumnHeader))
                {
                    BasedOn = this.TryFindResource("DGammaColumnHeaderStyle") as Style
                };


                // Toggles the totals grid. When it is shown, the headers get a 30-pixel bottom
                // margin and the Symbol text and filter buttons are shifted up 30 so they stay
                // aligned.
                if (DataGrid_PositionSum.Visibility == Visibility.Visible)
                {
                    DataGrid_PositionSum.Visibility = Visibility.Collapsed;
                    SymbolHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DDeltaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    PctDGammaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DThetaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DVegaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DRhoHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    TheoPnLHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DCharmHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DVannaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    PctDVannaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DVommaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DSpeedHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DZommaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));
                    DGammaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 0)));

                    // m_bIsShowTotalRow is the flag SetSymbolMargin and TraverseVisualTree read to
                    // choose matching offsets, so it must be set before SetSymbolMargin runs.
                    m_bIsShowTotalRow = false;
                }
                else
                {
                    DataGrid_PositionSum.Visibility = Visibility.Visible;
                    SymbolHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DDeltaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    PctDGammaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DThetaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DVegaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DRhoHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    TheoPnLHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DCharmHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DVannaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    PctDVannaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DVommaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DSpeedHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DZommaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));
                    DGammaHeaderStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 30)));

                    m_bIsShowTotalRow = true;
                }
                // The Symbol text and filter buttons are repositioned only after the flag has
                // changed, so they follow the new state.
                SetSymbolMargin(DataGrid_Position);

                // The base header style applies to every column. The per-column styles assigned
                // below replace it for columns 3 to 15.
                DataGrid_Position.ColumnHeaderStyle = SymbolHeaderStyle;
                // Styles are assigned by fixed column index, so this relies on the XAML column
                // order (3 = DDelta ... 15 = TheoPnL), not on display order.
                DataGrid_Position.Columns[3].HeaderStyle = DDeltaHeaderStyle;
                DataGrid_Position.Columns[4].HeaderStyle = DGammaHeaderStyle;
                DataGrid_Position.Columns[5].HeaderStyle = PctDGammaHeaderStyle;
                DataGrid_Position.Columns[6].HeaderStyle = DVegaHeaderStyle;
                DataGrid_Position.Columns[7].HeaderStyle = DThetaHeaderStyle;
                DataGrid_Position.Columns[8].HeaderStyle = DRhoHeaderStyle;
                DataGrid_Position.Columns[9].HeaderStyle = DCharmHeaderStyle;
                DataGrid_Position.Columns[10].HeaderStyle = DVannaHeaderStyle;
                DataGrid_Position.Columns[11].HeaderStyle = PctDVannaHeaderStyle;
                DataGrid_Position.Columns[12].HeaderStyle = DVommaHeaderStyle;
                DataGrid_Position.Columns[13].HeaderStyle = DSpeedHeaderStyle;
                DataGrid_Position.Columns[14].HeaderStyle = DZommaHeaderStyle;
                DataGrid_Position.Columns[15].HeaderStyle = TheoPnLHeaderStyle;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ShowTotalRow:{0}", ex), true);
            }
        }

        /// <summary>
        /// Walks the visual tree below reference and sets margins on ToggleButtons tagged
        /// FilterToggleButton and TextBlocks tagged SymbolTextBlock. Matched controls are not
        /// searched inside, and ToggleButtons or TextBlocks with other tags are skipped without
        /// descending.
        /// </summary>
        public void SetSymbolMargin(DependencyObject reference)
        {
            try
            {
                int cnt = VisualTreeHelper.GetChildrenCount(reference);
                if (cnt == 0)
                {
                    return;
                }
                for (int i = 0; i < cnt; i++)
                {
                    DependencyObject ob = VisualTreeHelper.GetChild(reference, i);
                    if (ob is ToggleButton)
                    {
                        ToggleButton tb = (ToggleButton)ob;
                        if (tb.Tag != null && tb.Tag.ToString() == "FilterToggleButton")
                        {
                            if (!m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(0, 0, 0, 0);
                            }
                            else if (m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(0, -30, 0, 0);
                            }
                        }
                    }
                    else if (ob is TextBlock)
                    {
                        TextBlock tb = (TextBlock)ob;
                        // Example: with totals shown, the Symbol text gets margin (10,-30,0,0),
                        // which lifts it by the same 30 pixels added below the header. Hidden, it
                        // gets (10,0,0,0).
                        if (tb.Tag != null && tb.Tag.ToString() == "SymbolTextBlock")
                        {
                            if (!m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(10, 0, 0, 0);
                            }
                            else if (m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(10, -30, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        SetSymbolMargin(ob);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetSymbolMargin:{0}", ex), true);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns null when element is null or when no ScrollViewer exists below it.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
                return null;

            ScrollViewer result = null;
            // Returns the first ScrollViewer found depth-first; children that are not UIElements
            // are searched as null and skipped.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && result == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                    result = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                else
                    result = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
            }
            return result;
        }

        private void ScrollViewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Only horizontal scrolls are mirrored to the totals grid. Vertical scrolls are
                // ignored so the one-row totals grid is not moved.
                if (!e.HorizontalChange.Equals(0))
                {
                    ScrollViewer changedScroll = sender as ScrollViewer;
                    Scroll(changedScroll);

                    // After the totals are synced, the header overlays are repositioned for the
                    // new offset.
                    TraverseVisualTree(DataGrid_Position, e.HorizontalOffset);
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
        }

        private void Scroll(ScrollViewer changedScrollViewer)
        {
            try
            {
                // A totals grid that cannot scroll is left as it is.
                if (scrollViewer_PositionDataGridSum.ScrollableWidth.Equals(0))
                {
                    return;
                }

                // The offsets are compared first, so a viewer already in sync is not scrolled
                // again.
                if (!scrollViewer_PositionDataGridSum.HorizontalOffset.Equals(changedScrollViewer.HorizontalOffset))
                {
                    scrollViewer_PositionDataGridSum.ScrollToHorizontalOffset(changedScrollViewer.HorizontalOffset);
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
        }

        // 尋找元素下的 ToggleButton 及 Symbol TextBlock，並依水平捲動與合計列設置位移
        private void TraverseVisualTree(DependencyObject reference, double Horoffset)
        {
            // Works like SetSymbolMargin, but also moves every other tagged ToggleButton by the
            // current horizontal offset. Example: scrolled 120 pixels right, such a button gets
            // margin (120,-25,0,0).
            try
            {
                int cnt = VisualTreeHelper.GetChildrenCount(reference);
                if (cnt == 0)
                {

                    return;
                }
                for (int i = 0; i < cnt; i++)
                {
                    DependencyObject ob = VisualTreeHelper.GetChild(reference, i);
                    if (ob is ToggleButton)
                    {
                        ToggleButton tb = (ToggleButton)ob;
                        // Untagged ToggleButtons are neither moved nor searched inside.
                        if (tb.Tag != null)
                        {
                            if (tb.Tag.ToString() != "FilterToggleButton")
                            {
                                // Any tagged ToggleButton other than the filter button follows the
                                // horizontal offset, so it stays pinned as the grid scrolls.
                                tb.Margin = new Thickness(Horoffset, -25, 0, 0);
                            }
                            else if (tb.Tag.ToString() == "FilterToggleButton")
                            {
                                if (!m_bIsShowTotalRow)
                                {
                                    tb.Margin = new Thickness(0, 0, 0, 0);
                                }
                                else if (m_bIsShowTotalRow)
                                {
                                    tb.Margin = new Thickness(0, -30, 0, 0);
                                }
                            }
                        }
                    }
                    else if (ob is TextBlock)
                    {
                        TextBlock tb = (TextBlock)ob;
                        if (tb.Tag != null && tb.Tag.ToString() == "SymbolTextBlock")
                        {
                            if (!m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(10, 0, 0, 0);
                            }
                            else if (m_bIsShowTotalRow)
                            {
                                tb.Margin = new Thickness(10, -30, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        TraverseVisualTree(ob, Horoffset);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public class SmartSorter : IComparer
        {
            /// <summary>
            /// Fixed for the life of a sorter. SmartSort creates a new sorter on every header
            /// click.
            /// </summary>
            public ListSortDirection _direction { get; private set; }
            /// <summary>
            /// The indexer key passed to PositionDataViewModel, taken from the clicked column's
            /// SortMemberPath.
            /// </summary>
            private string _colName;
            public SmartSorter(ListSortDirection direction, String colName)
            {
                this._direction = direction;
                this._colName = colName;
            }
            /// <summary>
            /// Example, ascending: "10" and "9" parse as 10 and 9, so 9 sorts first, where a text
            /// compare would put "10" first. "abc" against "5" compares 0 with 5, so "abc" sorts
            /// before 5.
            /// </summary>
            public int Compare(object x, object y)
            {
                PositionDataViewModel item1 = x as PositionDataViewModel;
                PositionDataViewModel item2 = y as PositionDataViewModel;
                // A null value sorts first whichever the direction; two nulls are equal.
                if (item1[this._colName] == null) return item2[this._colName] == null ? 0 : -1;
                if (item2[this._colName] == null) return 1;

                string ix = item1[this._colName].ToString();
                string iy = item2[this._colName].ToString();

                decimal result1;
                decimal result2;

                // TryParse uses the current culture and allows group separators, so a value shown
                // as "1,234" in an English culture parses as 1234.
                bool decimalResult1 = decimal.TryParse(ix, out result1);
                bool decimalResult2 = decimal.TryParse(iy, out result2);
                // Text is compared only when neither value parses as a decimal. When just one
                // parses, the other's value stays 0 and the two are compared as decimals.
                if ((!decimalResult1) && (!decimalResult2))
                {
                    if (this._direction == ListSortDirection.Ascending)
                        return ix.CompareTo(iy);
                    else
                        return iy.CompareTo(ix);
                }

                if (this._direction == ListSortDirection.Ascending)
                    return result1.CompareTo(result2);
                else
                    return result2.CompareTo(result1);
            }
        }
        private void DataGrid_Position_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // The default sort is suppressed, and SmartSorter is installed as CustomSort so
                // numeric text is ordered by value.
                e.Handled = true;
                SmartSort(sender, e.Column);

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("DataGrid_Position_Sorting:{0}", ex), true);
            }
        }
        private void SmartSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                // Each click flips the direction; a column with no direction starts at Ascending.
                dataGridColumn.SortDirection
                    = dataGridColumn.SortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;

                ((ListCollectionView)CollectionViewSource.GetDefaultView(((DataGrid)sender).ItemsSource)).CustomSort
                    = new SmartSorter((ListSortDirection)dataGridColumn.SortDirection, dataGridColumn.SortMemberPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SmartSort:{0}", ex), true);
            }
        }

        /// <summary>
        /// Called for every listCheckbox property change. The filter delegate reads IsShowOpen and
        /// IsShowClose afresh on each refresh.
        /// </summary>
        public void UpdateFilter()
        {
            try
            {

                // Send runs the refresh synchronously on the context captured in the constructor,
                // so callers on other threads block until it finishes.
                this.synchronizationContext.Send(_ =>
                {
                    this.collectionView.Refresh();
                }, null);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("UpdateFilter:{0}", ex), true);
            }
        }

        /// <summary>
        /// Static helper that refreshes a grid's items with content scrolling temporarily switched
        /// on. The grid's template must already be applied so a ScrollViewer exists.
        /// </summary>
        internal static void DataGridRefreshItems(DataGrid dataGridToRefresh)
        {
            // ElementAt(0) throws when the grid has no ScrollViewer yet, such as before its
            // template is applied.
            ScrollViewer scrollViewer = FindVisualChildren<ScrollViewer>(dataGridToRefresh).ElementAt(0);
            var originalScrollViewerCanContentScroll = scrollViewer.CanContentScroll;

            // Content scrolling is switched on while the items refresh and restored at
            // ContextIdle, after layout has settled, when it was off before.
            scrollViewer.CanContentScroll = true;
            dataGridToRefresh.Items.Refresh();

            if (!originalScrollViewerCanContentScroll)
            {
                // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, which here is
                // the UI thread running the Loaded handler.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SetScrollViewerCanContentScrollFalse(scrollViewer)), DispatcherPriority.ContextIdle, null);
            }
        }

        private static void SetScrollViewerCanContentScrollFalse(ScrollViewer scrollViewer)
        {
            scrollViewer.CanContentScroll = false;
        }

        /// <summary>
        /// Lazily yields every descendant of type T. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // Depth-first in visual-tree order, so a T's own descendants are returned
                    // right after it.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Both grids get their items refreshed once they load, with content scrolling switched on
        /// for the refresh.
        /// </summary>
        private void DataGrid_Position_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridRefreshItems(DataGrid_Position);
                DataGridRefreshItems(DataGrid_PositionSum);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("DataGrid_Position_Loaded:{0}", ex), true);
            }
        }

        /// <summary>
        /// Only the main grid's visual tree is searched for GroupSum blocks.
        /// </summary>
        public void RefreshSum()
        {
            FindTextBlock(DataGrid_Position);
        }

        /// <summary>
        /// Recursively finds TextBlocks tagged GroupSum and calls UpdateTarget so they re-read
        /// their bound value. A GroupSum TextBlock without a Text binding makes
        /// GetBindingExpression return null, and the resulting exception ends the walk with a
        /// logged error.
        /// </summary>
        public void FindTextBlock(DependencyObject reference)
        {
            try
            {
                int cnt = VisualTreeHelper.GetChildrenCount(reference);
                if (cnt == 0)
                {

                    return;
                }
                for (int i = 0; i < cnt; i++)
                {
                    DependencyObject ob = VisualTreeHelper.GetChild(reference, i);
                    if (ob is TextBlock)
                    {
                        TextBlock tb = (TextBlock)ob;
                        if (tb.Tag != null && tb.Tag.ToString() == "GroupSum")
                        {
                            tb.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                        }
                    }
                    else
                    {
                        FindTextBlock(ob);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("FindTextBlock:{0}", ex), true);
            }
        }
        public void SetDataGridColumnWidth()
        {
        }

        /// <summary>
        /// Prefixes entries with the class name so entries from this view can be told apart in the
        /// module log. bIsException is passed through unchanged.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            StrategyPositionModule.WriteLog("[StrategyPositionView]" + strMsg, bIsException);
        }
    }
}
