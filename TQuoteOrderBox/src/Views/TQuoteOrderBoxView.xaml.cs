/*
 * Hosts an options quote board, an order list, an order settings panel and a report view inside
 * one widget, and links them through a shared view model. Several user preferences live in a
 * UserSetting.ini file under the application root: column visibility and order, whether the order
 * confirmation window shows, and the ShowSetPRIADJ flag. Framework messages carry changes to those
 * preferences between every open instance. SetSettingString and GetSettingString turn the widget's
 * state into a JSON string and back, including the split ratios, the account choice, the selected
 * class and month, and the order list rows. Event platform messages on this widget's channel
 * either load a class into this widget or open further tabs for it.
 */
namespace TQuoteOrderBox.Views
{
    using I4Framework;
    using static I4Framework.Define;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Enum;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TCoreAPI;
    using TQuoteOrderBox.ViewModels;

    /// <summary>
    /// TQuoteOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class TQuoteOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// 記錄Log用
        /// </summary>
        private static readonly ICommonLogs commonLogs = TQuoteOrderBoxModule.CommonLogs;

        /// <summary>
        /// 接收嚮導程式設定檔的路徑
        /// </summary>
        public string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// MVVM模式的viewModel
        /// </summary>
        public TQuoteOrderBoxViewModel viewModel;

        /// <summary>
        /// 執行緒的SynchronizationContext
        /// </summary>
        public SynchronizationContext sync;

        /// <summary>
        /// 商品類別代碼
        /// </summary>
        public string m_classType_code = "";

        /// <summary>
        /// 交易所
        /// </summary>
        public string m_exchange_code = "";

        /// <summary>
        /// 月份
        /// </summary>
        public string m_month = "";

        /// <summary>
        /// 設定初始化
        /// </summary>
        private string m_setting = "";

        /// <summary>
        /// 帳號代碼過濾帳號設定
        /// </summary>
        public string m_accMask = "";

        /// <summary>
        /// 報價和委託連動的商品清單
        /// </summary>
        public string m_SymbolList = "";

        /// <summary>
        /// 開平倉類型（Tag）
        /// </summary>
        public string m_PositionEffectTag = "";

        /// <summary>
        /// 商品類型（Tag）
        /// </summary>
        public string m_OrderTypeTag = "";

        /// <summary>
        /// 口數類型一
        /// </summary>
        public bool m_QtyType1 = true;

        /// <summary>
        /// 日夜預設口數比率
        /// </summary>
        public decimal m_QtyRatio = -1;

        /// <summary>
        /// 口數類型二
        /// </summary>
        public bool m_QtyType2 = false;

        /// <summary>
        /// 自訂下拉選單
        /// </summary>
        private List<MenuItem> list_menuItem = new List<MenuItem>();

        /// <summary>
        /// 顯示下單確認視窗
        /// </summary>
        public MenuItem item_showOrderConfirm = new MenuItem();

        /// <summary>
        /// 主事件
        /// </summary>
        private IEventPlatform eventPlatformSymbolSelected;

        /// <summary>
        /// 主事件Factory
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// 商品
        /// </summary>
        private SymbolInfoBase m_symbolInfo;

        /// <summary>
        /// TQuoteOrderBoxView
        /// </summary>
        /// <param name="eventPlatformFactory">主事件</param>
        public TQuoteOrderBoxView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // InitializeComponent has to run first, because it creates the child views, the grids
            // and the DataContext used below. The parent links give each child view a way back to
            // this instance.
            this.InitializeComponent();
            // The captured UI-thread context is used throughout with Post, so that layout and
            // selection work runs asynchronously on the UI thread after the current call returns.
            this.sync = SynchronizationContext.Current;
            this.tQuoteView.parent = this;
            this.orderListView.parent = this;
            this.orderSettingView.parent = this;

            // Precondition: the markup must set the DataContext to a TQuoteOrderBoxViewModel. The
            // as-cast otherwise yields null, and the next line fails with a null reference.
            this.viewModel = this.DataContext as TQuoteOrderBoxViewModel;
            this.viewModel.view = this;
            this.viewModel.SetService();

            // Only a stored value of exactly "1" turns the flag on. When the ini file is missing,
            // the flag is turned off without any read.
            if (File.Exists(this.m_strFile))
            {
                if (Util.ReadString("TQuoteOrderBox", "ShowSetPRIADJ", "1", this.m_strFile, "utf-8", 1024) == "1")
                {
                    this.viewModel.ShowSetPRIADJ = true;
                }
                else
                {
                    this.viewModel.ShowSetPRIADJ = false;
                }
            }
            else
            {
                this.viewModel.ShowSetPRIADJ = false;
            }

            // The quote grids keep references to these exact collection instances. They show
            // whatever the view model puts into them, but they are not rebound if the view model
            // later assigns new collections.
            this.tQuoteView.dataGrid_Price.ItemsSource = this.viewModel.priceDatas;
            this.tQuoteView.dataGrid_Call.ItemsSource = this.viewModel.optionDatas_call;
            this.tQuoteView.dataGrid_Put.ItemsSource = this.viewModel.optionDatas_put;

            // Common.delta_multiple is static, so a DeltaDisplayType of 1 sets it for every
            // instance. Any other value leaves whatever value it already held.
            if (gobalSetting.DeltaDisplayType == 1)
            {
                Common.delta_multiple = 1;
            }

            this.eventPlatformFactory = eventPlatformFactory;
            // gobalSetting is stored in a static field, so each view model reads the setting
            // passed to the most recently constructed view.
            TQuoteOrderBoxViewModel.gobalSetting = gobalSetting;

            // The two column-visibility groups end in this instance's hash code, so a column
            // window opened from this view reaches only this view. The other three groups are
            // shared names and act as broadcasts to every instance.
            Func.RegisterMessage(this, $"TQuoteOrderBox_ChangeColumnShowHide_Order{this.GetHashCode().ToString()}", false);
            Func.RegisterMessage(this, $"TQuoteOrderBox_ChangeColumnShowHide_Call{this.GetHashCode().ToString()}", false);
            Func.RegisterMessage(this, "TQuoteOrderBox_RestoreColumnSetting", false);
            Func.RegisterMessage(this, "TQuoteOrderBox_UpdateShowSetPRIADJ", false);
            Func.RegisterMessage(this, "TQuoteOrderBoxView_ChangeShowOrderConfirmWindow", false);

            // The column layout is restored after construction returns rather than inline, once
            // the grids created by InitializeComponent can take display index changes.
            this.sync.Post(
                _ =>
                {
                    this.RestoreColumnSetting();
                }, null);
        }

        /// <summary>
        /// Prism 接收訊息
        /// </summary>
        /// <param name="sender">傳入的 Class Handle</param>
        /// <param name="MsgType">訊息類型</param>
        /// <param name="MsgData">傳入的資料</param>
        /// <param name="Group">群組訊息</param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Handling is chosen by comparing Group.ToString() with the group names registered in
            // the constructor. Any exception, such as a failed cast of sender, is logged and the
            // message is dropped.
            try
            {
                // Here the sender has to be the ColumnSettingWindowView that raised the message,
                // because its colDatas list supplies the new visibility.
                if (Group.ToString() == $"TQuoteOrderBox_ChangeColumnShowHide_Order{this.GetHashCode().ToString()}")
                {
                    this.ModifyColumnSetting(this.orderListView.dataGrid, (ColumnSettingWindowView)sender);
                    return;
                }
                else if (Group.ToString() == $"TQuoteOrderBox_ChangeColumnShowHide_Call{this.GetHashCode().ToString()}")
                {
                    // Call and put grids share one column setting, so the same choices are applied
                    // to both and then saved. The ContextIdle broadcast afterwards makes every
                    // instance reload the saved layout once pending UI work has finished.
                    this.ModifyColumnSetting(this.tQuoteView.dataGrid_Call, (ColumnSettingWindowView)sender);
                    this.ModifyColumnSetting(this.tQuoteView.dataGrid_Put, (ColumnSettingWindowView)sender);
                    Func.SendMessage(this, MessageType.Broadcast, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "TQuoteOrderBox_RestoreColumnSetting");
                    this.tQuoteView.SetScrollBarVisibility();
                    return;
                }
                else if (Group.ToString() == "TQuoteOrderBox_RestoreColumnSetting")
                {
                    // Reloads the visibility and order last saved by any instance, so all open
                    // boxes end up showing the same columns.
                    this.RestoreColumnSetting();
                    this.tQuoteView.SetScrollBarVisibility();
                    return;
                }
                else if (Group.ToString() == "TQuoteOrderBox_UpdateShowSetPRIADJ")
                {
                    // Re-reads the flag that Item_Click wrote to the ini file, then asks the view
                    // model to rebuild the shown strikes and run SetATM with the new value.
                    this.GetShowSetPRIADJByClassType();
                    this.viewModel.StartChangeShowStrike();
                    this.viewModel.SetATM();
                    return;
                }
                else if (Group.ToString() == "TQuoteOrderBoxView_ChangeShowOrderConfirmWindow")
                {
                    // Keeps this instance's menu check mark in line with the value that whichever
                    // instance changed it wrote to the ini file.
                    if (Util.ReadString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8", 1024) == "1")
                    {
                        this.item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        this.item_showOrderConfirm.IsChecked = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        /// <summary>
        /// 取得商品類別是否可用 顯示除權息
        /// </summary>
        private void GetShowSetPRIADJByClassType()
        {
            // The path is built again from Prop.AppRootPath, so a changed m_strFile does not
            // affect this read.
            string strFile = Prop.AppRootPath + "UserSetting.ini";
            if (File.Exists(strFile))
            {
                // Only "1" turns the flag on; any other value, including an empty read, turns it
                // off. When the file is missing, neither branch runs and the current flag is kept.
                if (Util.ReadString("TQuoteOrderBox", "ShowSetPRIADJ", "", strFile, "utf-8", 1024 * 10) == "1")
                {
                    this.viewModel.ShowSetPRIADJ = true;
                    return;
                }

                this.viewModel.ShowSetPRIADJ = false;
            }
        }

        /// <summary>
        /// 修改欄位顯示設定
        /// </summary>
        public void ModifyColumnSetting(DataGrid datagrid, ColumnSettingWindowView win)
        {
            try
            {
                // For each text or template column that has a header, the first window entry whose
                // Name equals the header text sets the column visible or collapsed. Columns with
                // no matching entry, and columns of other types, keep their current visibility.
                foreach (object col in datagrid.Columns)
                {
                    if (col is DataGridTextColumn item && item.Header != null)
                    {
                        foreach (ColumnData cd in win.colDatas)
                        {
                            if (item.Header.ToString() == cd.Name)
                            {
                                item.Visibility = cd.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else if (col is DataGridTemplateColumn itemt && itemt.Header != null)
                    {
                        foreach (ColumnData cd in win.colDatas)
                        {
                            if (itemt.Header.ToString() == cd.Name)
                            {
                                itemt.Visibility = cd.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }

                // Both the order grid and the call grid are saved whichever grid changed, because
                // SaveColumnSetting always writes both keys.
                this.SaveColumnSetting();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 儲存欄位排序設定
        /// </summary>
        public void SaveColumnSetting()
        {
            try
            {
                // Position i of the saved list holds the DisplayIndex of Columns[i]. For example,
                // if the first column was dragged to the end of a three-column grid, Columns[0..2]
                // have display indexes 2, 0 and 1, so "2,0,1" is written.
                List<int> ListVisibility = new List<int>();
                List<int> ListIndex = new List<int>();
                foreach (object col in this.orderListView.dataGrid.Columns)
                {
                    if (col is DataGridTextColumn item)
                    {
                        ListVisibility.Add(item.Visibility == Visibility.Visible ? 1 : 0);
                        ListIndex.Add(item.DisplayIndex);
                    }
                    else if (col is DataGridTemplateColumn itemt)
                    {
                        ListVisibility.Add(itemt.Visibility == Visibility.Visible ? 1 : 0);
                        ListIndex.Add(itemt.DisplayIndex);
                    }
                }

                // RestoreColumnSetting reads this key back and inverts it to rebuild the order.
                Util.WriteString("TQuoteOrderBox", "TQuoteOrderBox_DetailColumnIndex_Order", string.Join(",", ListIndex.ToArray()), this.m_strFile, "utf-8");

                {
                    List<int> ListVisibility1 = new List<int>();
                    List<int> ListIndex1 = new List<int>();
                    // Only the call grid's order is stored. RestoreColumnSetting applies that one
                    // order to both the call grid and the put grid.
                    foreach (object col in this.tQuoteView.dataGrid_Call.Columns)
                    {
                        if (col is DataGridTextColumn item)
                        {
                            ListVisibility1.Add(item.Visibility == Visibility.Visible ? 1 : 0);
                            ListIndex1.Add(item.DisplayIndex);
                        }
                        else if (col is DataGridTemplateColumn itemt)
                        {
                            ListVisibility1.Add(itemt.Visibility == Visibility.Visible ? 1 : 0);
                            ListIndex1.Add(itemt.DisplayIndex);
                        }
                    }

                    Util.WriteString("TQuoteOrderBox", "TQuoteOrderBox_DetailColumnIndex_Call", string.Join(",", ListIndex1.ToArray()), this.m_strFile, "utf-8");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// [funciton] 恢復欄位排序設定
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // Setting DisplayIndex raises ColumnDisplayIndexChanged, and that handler calls
                // SaveColumnSetting. The handler is therefore detached during the restore;
                // otherwise a half-restored order would be written back to the file on each
                // assignment.
                this.orderListView.dataGrid.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;

                // Visibility comes from the UserColumnSetting_Order key, which this class reads
                // but never writes. The order comes from DetailColumnIndex_Order, which
                // SaveColumnSetting writes.
                string strOrder_UserColumnSetting = Util.ReadValue("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Order", this.m_strFile, "");
                string strOrder_DisplayIndex = Util.ReadString("TQuoteOrderBox", "TQuoteOrderBox_DetailColumnIndex_Order", "", this.m_strFile, "utf-8", 1024);

                // The expected format is comma-separated Header:Value pairs. For example,
                // "Price:True,Qty:False" shows Price and hides Qty. Any value other than exactly
                // "True" hides the column, and a later entry for the same header replaces an
                // earlier one. An entry without a colon throws, and the catch logs it.
                if (!string.IsNullOrEmpty(strOrder_UserColumnSetting))
                {
                    string[] keyValuePairs = null;
                    if (!string.IsNullOrEmpty(strOrder_UserColumnSetting))
                    {
                        keyValuePairs = strOrder_UserColumnSetting.Split(',');
                    }

                    Dictionary<string, bool> dicOrderSetting = new Dictionary<string, bool>();

                    foreach (string item in keyValuePairs)
                    {
                        string key = item.Split(':')[0];
                        bool value = item.Split(':')[1] == "True";
                        dicOrderSetting[key] = value;
                    }

                    // Only text columns with a header are matched here; template columns keep
                    // their visibility. ModifyColumnSetting, by contrast, handles both column
                    // types.
                    foreach (DataGridColumn column in this.orderListView.dataGrid.Columns)
                    {
                        if (column is DataGridTextColumn col && col.Header != null)
                        {
                            if (dicOrderSetting.TryGetValue(col.Header.ToString(), out var isVisible))
                            {
                                col.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }

                // The saved list maps column position to display slot, and this inverts it so that
                // newIndex[slot] is the column for that slot. With "2,0,1", newIndex becomes
                // [1,2,0], so Columns[1] goes to slot 0, Columns[2] to slot 1 and Columns[0] to
                // slot 2.
                if (strOrder_DisplayIndex != "")
                {
                    string[] splitIndex = strOrder_DisplayIndex.Split(',');
                    int[] newIndex = new int[splitIndex.Length];
                    for (int i = 0; i < splitIndex.Length; i++)
                    {
                        // The saved values have to be integers from 0 to count-1. A value that
                        // does not parse, or that falls outside that range, throws, and the catch
                        // logs it.
                        newIndex[int.Parse(splitIndex[i])] = i;
                    }

                    // Slots are filled in ascending order. The count check skips any saved column
                    // position that the grid no longer has.
                    for (int i = 0; i < newIndex.Length; i++)
                    {
                        if (this.orderListView.dataGrid.Columns.Count > newIndex[i])
                        {
                            this.orderListView.dataGrid.Columns[newIndex[i]].DisplayIndex = i;
                        }
                    }
                }

                // The handler is attached again, so that later user drags are saved once more.
                this.orderListView.dataGrid.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;

                this.tQuoteView.dataGrid_Call.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;

                // Both the call grid and the put grid take their visibility and order from the
                // call keys; the put grid has no keys of its own.
                string strUserColumnSetting = Util.ReadValue("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Call", this.m_strFile, "");
                string strDisplayIndex = Util.ReadString("TQuoteOrderBox", "TQuoteOrderBox_DetailColumnIndex_Call", "", this.m_strFile, "utf-8", 1024);

                if (!string.IsNullOrEmpty(strUserColumnSetting))
                {
                    string[] keyValuePairs = null;
                    if (!string.IsNullOrEmpty(strUserColumnSetting))
                    {
                        keyValuePairs = strUserColumnSetting.Split(',');
                    }

                    Dictionary<string, bool> dicSetting = new Dictionary<string, bool>();

                    foreach (string item in keyValuePairs)
                    {
                        string key = item.Split(':')[0];
                        bool value = item.Split(':')[1] == "True";
                        dicSetting[key] = value;
                    }

                    foreach (DataGridColumn column in this.tQuoteView.dataGrid_Call.Columns)
                    {
                        if (column is DataGridTextColumn col && col.Header != null)
                        {
                            if (dicSetting.TryGetValue(col.Header.ToString(), out var isVisible))
                            {
                                col.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }

                    // The put grid gets the same header-to-visibility map as the call grid. Again,
                    // only text columns with a header are affected.
                    foreach (DataGridColumn column in this.tQuoteView.dataGrid_Put.Columns)
                    {
                        if (column is DataGridTextColumn col && col.Header != null)
                        {
                            if (dicSetting.TryGetValue(col.Header.ToString(), out var isVisible))
                            {
                                col.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }

                if (strDisplayIndex != "")
                {
                    string[] splitIndex = strDisplayIndex.Split(',');
                    int[] newIndex = new int[splitIndex.Length];
                    for (int i = 0; i < splitIndex.Length; i++)
                    {
                        newIndex[int.Parse(splitIndex[i])] = i;
                    }

                    for (int i = 0; i < newIndex.Length; i++)
                    {
                        if (this.tQuoteView.dataGrid_Call.Columns.Count > newIndex[i])
                        {
                            this.tQuoteView.dataGrid_Call.Columns[newIndex[i]].DisplayIndex = i;
                        }
                    }

                    // The same inverted order is applied to the put grid, with the same
                    // column-count guard.
                    for (int i = 0; i < newIndex.Length; i++)
                    {
                        if (this.tQuoteView.dataGrid_Put.Columns.Count > newIndex[i])
                        {
                            this.tQuoteView.dataGrid_Put.Columns[newIndex[i]].DisplayIndex = i;
                        }
                    }

                    // Runs only when a saved order existed, after both grids have been reordered.
                    this.tQuoteView.SetColumnOrderFromCall();
                }

                this.tQuoteView.dataGrid_Call.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                // Called on every restore, whether or not anything was saved.
                this.tQuoteView.SetColumnReorderedEvent();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 欄位位置更動
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DataGridColumnEventArgs</param>
        private void Datagrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // WPF raises this event for each column whose index shifts, so one drag can save
            // several times. Each save writes the full current layout.
            this.SaveColumnSetting();
        }

        /// <summary>
        /// 從外部傳入設定字串給元件
        /// </summary>
        /// <param name="setting">要設定的字串</param>
        public override void SetSettingString(string setting)
        {
            // The setting is a JSON object. Each recognised key updates a field, a child view
            // model or the layout, and an absent key leaves the current value alone. Input that
            // does not parse to an object throws at the first lookup, and the catch logs it.
            try
            {
                // The raw string is kept so that GetSettingString can return it unchanged if
                // building a fresh string fails.
                this.m_setting = setting;

                // Stays 0 when the key is missing or not an integer, and that 0 is still passed to
                // SetShowStrikeCount below.
                int ShowStrikeCount = 0;

                JObject jobj = JsonConvert.DeserializeObject(setting) as JObject;
                if (jobj["Tag"] != null)
                {
                    // Tag and layout changes are posted to the UI thread. The plain field
                    // assignments further down run at once, so they are already set when the
                    // posted work runs.
                    this.sync.Post(
                        _ =>
                    {
                        this.Tag = ((JValue)jobj["Tag"]).ToString();
                    }, null);
                }

                if (jobj["ClassType"] != null)
                {
                    this.m_classType_code = ((JValue)jobj["ClassType"]).ToString();
                }

                if (jobj["Exchange"] != null)
                {
                    this.m_exchange_code = ((JValue)jobj["Exchange"]).ToString();
                }

                if (jobj["Month"] != null)
                {
                    this.m_month = ((JValue)jobj["Month"]).ToString();
                }

                if (jobj["ShowStrikeCount"] != null)
                {
                    int.TryParse(((JValue)jobj["ShowStrikeCount"]).ToString(), out ShowStrikeCount);
                }

                // GridRatio1 is the ratio of row 1's height to row 2's height, as written by
                // GetSettingString. For example, 2.0 gives heights of 2* and 1*, so row 1 takes
                // two thirds and row 2 one third. A negative value, such as the -1 written when
                // row 2 was collapsed, gives row 1 all the space.
                if (jobj["GridRatio1"] != null && double.TryParse(((JValue)jobj["GridRatio1"]).ToString(), out double GridRatio1))
                {
                    this.sync.Post(
                        _ =>
                    {
                        if (GridRatio1 < 0)
                        {
                            this.grid1.RowDefinitions[1].Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                            this.grid1.RowDefinitions[2].Height = new System.Windows.GridLength(0);
                        }
                        else
                        {
                            this.grid1.RowDefinitions[1].Height = new System.Windows.GridLength(GridRatio1, System.Windows.GridUnitType.Star);
                            this.grid1.RowDefinitions[2].Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        }
                    }, null);
                }

                // Works the same way for grid2's columns: the value is column 0's width over
                // column 1's width, and a negative value collapses column 1.
                if (jobj["GridRatio2"] != null && double.TryParse(((JValue)jobj["GridRatio2"]).ToString(), out double GridRatio2))
                {
                    this.sync.Post(
                        _ =>
                    {
                        if (GridRatio2 < 0)
                        {
                            this.grid2.ColumnDefinitions[0].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                            this.grid2.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                        }
                        else
                        {
                            this.grid2.ColumnDefinitions[0].Width = new System.Windows.GridLength(GridRatio2, System.Windows.GridUnitType.Star);
                            this.grid2.ColumnDefinitions[1].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        }
                    }, null);
                }

                // A class is only looked up when exchange, class type and month are all present,
                // and only as an Option class. If the lookup returns null, nothing is selected. If
                // any of the three is missing, the MDI window shows its search mask instead.
                if (!string.IsNullOrEmpty(this.m_exchange_code) && !string.IsNullOrEmpty(this.m_classType_code) && !string.IsNullOrEmpty(this.m_month))
                {
                    this.sync.Post(
                        _ =>
                    {
                        ClassTypeInfo classTypeInfo = this.SymbolInfoService.GetClassTypeInfo(this.m_exchange_code, this.m_classType_code, SymbolType.Option.ToString());
                        if (classTypeInfo != null)
                        {
                            this.viewModel.SelectedClassType = classTypeInfo;
                            this.viewModel.GetMonthList();
                        }
                    }, null);
                }
                else
                {
                    // 若沒有指定類別/月份，要顯示查詢視窗
                    if (this.MdiWindow != null)
                    {
                        this.MdiWindow.ShowSearchMask();
                    }
                }

                // Only "1" sets IsLockAccount. Any other value leaves it as it was rather than
                // clearing it.
                if (jobj["IsLockAccount"] != null)
                {
                    if (((JValue)jobj["IsLockAccount"]).ToString() == "1")
                    {
                        this.orderSettingView.viewModel.IsLockAccount = true;
                    }
                }

                if (jobj["LockAccMask"] != null)
                {
                    this.orderSettingView.viewModel.LockAccMask = ((JValue)jobj["LockAccMask"]).ToString();
                }

                // An empty SelectAccMask keeps the previous m_accMask.
                if (jobj["SelectAccMask"] != null)
                {
                    string SelectAccMask = ((JValue)jobj["SelectAccMask"]).ToString();
                    if (!string.IsNullOrEmpty(SelectAccMask))
                    {
                        this.m_accMask = SelectAccMask;
                    }
                }

                if (jobj["PositionEffectTag"] != null)
                {
                    this.m_PositionEffectTag = ((JValue)jobj["PositionEffectTag"]).ToString();
                }

                if (jobj["OrderTypeTag"] != null)
                {
                    this.m_OrderTypeTag = ((JValue)jobj["OrderTypeTag"]).ToString();
                }

                // Qty and Tick are applied only when they parse as integers. A bad value is
                // ignored and the current value stays.
                if (jobj["Qty"] != null && int.TryParse(((JValue)jobj["Qty"]).ToString(), out int Qty))
                {
                    this.orderSettingView.viewModel.Qty = Qty;
                }

                if (jobj["Tick"] != null && int.TryParse(((JValue)jobj["Tick"]).ToString(), out int Tick))
                {
                    this.orderSettingView.viewModel.Tick = Tick;
                }

                // QtyRatio, QtyType1 and QtyType2 are written to this view's fields here, while
                // GetSettingString reads all three from the order settings view model.
                if (jobj["QtyRatio"] != null && decimal.TryParse(((JValue)jobj["QtyRatio"]).ToString(), out decimal QtyRatio))
                {
                    this.m_QtyRatio = QtyRatio;
                }

                if (jobj["QtyType1"] != null)
                {
                    // The explicit bool conversion throws for a token that cannot convert. The
                    // outer catch then logs it, and none of the keys after it are applied.
                    this.m_QtyType1 = (bool)jobj["QtyType1"];
                }

                if (jobj["QtyType2"] != null)
                {
                    this.m_QtyType2 = (bool)jobj["QtyType2"];
                }

                if (jobj["EnableFilter"] != null)
                {
                    this.orderSettingView.viewModel.EnableFilter = (bool)jobj["EnableFilter"];
                }

                if (jobj["AutoChase"] != null)
                {
                    this.orderSettingView.viewModel.AutoChase = (bool)jobj["AutoChase"];
                }

                // Holds order list rows in the format GetSettingString writes. An empty value
                // keeps the previous m_SymbolList.
                if (jobj["SymbolList"] != null)
                {
                    string symbollist = ((JValue)jobj["SymbolList"]).ToString();
                    if (!string.IsNullOrEmpty(symbollist))
                    {
                        this.m_SymbolList = symbollist;
                    }
                }

                // 顯示區間檔數
                this.sync.Post(
                        _ =>
                {
                    this.tQuoteView.SetShowStrikeCount(ShowStrikeCount);
                }, null);

                // 快速報表設定
                try
                {
                    // The whole setting string is also handed to the report view, because
                    // GetSettingString merges the report's keys into the same object. The inner
                    // try keeps a report failure from undoing what was already applied.
                    IMasterWidget masterWidget = this.reportView as IMasterWidget;
                    if (masterWidget != null)
                    {
                        masterWidget.SetSettingString(setting);
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(this, e);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        /// <summary>
        /// 取得元件設定字串，此字串可以再次用來設定此元件至原本的設定
        /// </summary>
        /// <returns>元件設定字串</returns>
        public override string GetSettingString()
        {
            string settingString = string.Empty;
            try
            {
                JObject jobj = new JObject();
                // A null Tag throws here. The catch logs it, and the method then returns the last
                // string passed to SetSettingString.
                jobj["Tag"] = this.Tag.ToString();

                jobj["ShowStrikeCount"] = this.tQuoteView.m_show_strike_count.ToString();

                // Writes -1 instead of dividing by a zero height, and SetSettingString reads a
                // negative value as collapsed. For example, actual heights of 300 and 150 store 2.
                if (this.grid1.RowDefinitions[2].ActualHeight == 0)
                {
                    jobj["GridRatio1"] = -1;
                }
                else
                {
                    jobj["GridRatio1"] = this.grid1.RowDefinitions[1].ActualHeight / this.grid1.RowDefinitions[2].ActualHeight;
                }

                if (this.grid2.ColumnDefinitions[1].ActualWidth == 0)
                {
                    jobj["GridRatio2"] = -1;
                }
                else
                {
                    jobj["GridRatio2"] = this.grid2.ColumnDefinitions[0].ActualWidth / this.grid2.ColumnDefinitions[1].ActualWidth;
                }

                // A locked account with a mask saves the lock and the mask. Otherwise the selected
                // account is saved as BrokerId-AccountId, which SetSettingString stores in
                // m_accMask.
                if (this.orderSettingView.viewModel.IsLockAccount && !string.IsNullOrEmpty(this.orderSettingView.viewModel.LockAccMask))
                {
                    // Always "1" in this branch, because the condition above already requires
                    // IsLockAccount.
                    jobj["IsLockAccount"] = this.orderSettingView.viewModel.IsLockAccount ? "1" : "0";
                    jobj["LockAccMask"] = this.orderSettingView.viewModel.LockAccMask;
                }
                else
                {
                    if (this.orderSettingView.viewModel.SelectTradingAccount != null)
                    {
                        string selectAccMask = this.orderSettingView.viewModel.SelectTradingAccount.BrokerId + "-" + this.orderSettingView.viewModel.SelectTradingAccount.AccountId;
                        jobj["SelectAccMask"] = selectAccMask;
                    }
                }

                // Without a selected class these keys are left out, and restoring the string then
                // shows the search mask.
                if (this.viewModel.SelectedClassType != null)
                {
                    jobj["ClassType"] = this.viewModel.SelectedClassType.Code;
                    jobj["Exchange"] = this.viewModel.SelectedClassType.ExchangeInfo.Code;
                    jobj["Month"] = this.viewModel.SelectedMonth;
                }

                jobj["PositionEffectTag"] = this.orderSettingView.viewModel.PositionEffectTag;
                jobj["OrderTypeTag"] = this.orderSettingView.viewModel.OrderTypeTag;
                jobj["Qty"] = this.orderSettingView.viewModel.Qty;
                jobj["Tick"] = this.orderSettingView.viewModel.Tick;
                jobj["QtyRatio"] = this.orderSettingView.viewModel.QtyRatio;
                jobj["QtyType1"] = this.orderSettingView.viewModel.QtyType1;
                jobj["QtyType2"] = this.orderSettingView.viewModel.QtyType2;
                jobj["EnableFilter"] = this.orderSettingView.viewModel.EnableFilter;
                jobj["AutoChase"] = this.orderSettingView.viewModel.AutoChase;

                // Each order list row becomes seven fields joined by "|": symbol, side,
                // position-effect tag, order-type tag, quantity, tick, and 1 or 0 for checked.
                // Rows are then joined by commas, so no field can itself contain a comma or a
                // pipe.
                List<string> symbollist = new List<string>();
                foreach (OrderListData item in this.orderListView.viewModel.orderListDatas)
                {
                    symbollist.Add(item.Symbol + "|" + item.Side.ToString() + "|" + item.PositionEffectTag + "|" + item.OrderTypeTag + "|" + item.OrderQty.ToString() + "|" + item.Tick.ToString() + "|" + (item.IsChecked ? "1" : "0"));
                }

                // The key is left out when the list is empty, so restoring keeps whatever
                // m_SymbolList already held.
                if (symbollist.Count() > 0)
                {
                    jobj["SymbolList"] = string.Join(",", symbollist);
                }

                // 快速報表設定
                try
                {
                    // The report view's keys are merged in last, so a report key with the same
                    // name replaces the value written above. The TQuoteOrderBox marker is added
                    // only when the report returned a non-empty string.
                    IMasterWidget masterWidget = this.reportView as IMasterWidget;
                    if (masterWidget != null)
                    {
                        string str = masterWidget.GetSettingString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            JObject jobjReport = JsonConvert.DeserializeObject(str) as JObject;
                            foreach (string property in jobjReport.Properties().Select(p => p.Name).ToList())
                            {
                                jobj[property] = jobjReport[property];
                            }

                            jobj["TQuoteOrderBox"] = "1";
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(this, e);
                }

                // Written as compact single-line JSON.
                settingString = jobj.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }

            // Falls back to the last string passed to SetSettingString when building a fresh one
            // failed.
            if (string.IsNullOrEmpty(settingString) && !string.IsNullOrEmpty(this.m_setting))
            {
                settingString = this.m_setting;
            }

            return settingString;
        }

        /// <summary>
        /// 從外部傳入切換頁參數給元件
        /// </summary>
        /// <param name="mdiWindow"> IMdiWindow </param>
        /// <param name="parameter"> 設定參數</param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Accepts either a class alone or a class paired with a month string; any other
            // parameter is ignored. For the pair, m_month is set before GetMonthList runs.
            if (parameter is ClassTypeInfo classTypeInfo)
            {
                this.viewModel.SelectedClassType = classTypeInfo;
                this.viewModel.GetMonthList();
            }
            else

            if (parameter is Tuple<ClassTypeInfo, string> classTypeTuple)
            {
                this.viewModel.SelectedClassType = classTypeTuple.Item1;
                this.m_month = classTypeTuple.Item2;
                this.viewModel.GetMonthList();
            }
        }

        /// <summary>
        /// 在主要事件中除理事件
        /// </summary>
        /// <param name="obj">主要事件傳進來的參數</param>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    // Only AddNewTab messages on this widget's channel are handled.
                    if (eventPlatformArgs.Guid == this.channel)
                    {
                        if (eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                        {
                            // When IsAddNewTab is set, every entry opens its own tab. For plain
                            // classes, the first tab is added with true as the last argument and
                            // the rest with false. For class and month pairs, every tab is added
                            // with false.
                            if (eventPlatformArgs is AddNewTabEventPlatformArgs addNewTabEventPlatformArgs && addNewTabEventPlatformArgs.IsAddNewTab)
                            {
                                IList<ClassTypeInfo> args = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                                if (args != null)
                                {
                                    for (int i = 0; i < args.Count; i++)
                                    {
                                        ClassTypeInfo parameter = args[i];
                                        if (i == 0)
                                        {
                                            this.mdiWindow.AddTab(parameter, parameter.Name, true);
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddTab(parameter, parameter.Name, false);
                                        }
                                    }
                                }
                                else
                                {
                                    IList<Tuple<ClassTypeInfo, string>> args2 = eventPlatformArgs.Args as IList<Tuple<ClassTypeInfo, string>>;
                                    if (args2 != null)
                                    {
                                        for (int i = 0; i < args2.Count; i++)
                                        {
                                            var classAndMonth = args2[i];
                                            ClassTypeInfo classTypeInfo = classAndMonth.Item1;
                                            string month = classAndMonth.Item2;
                                            if (i == 0)
                                            {
                                                // The tab label is the class name plus the month
                                                // without its first two characters; for example,
                                                // "202406" becomes "2406". A month shorter than two
                                                // characters throws, and the outer catch logs it.
                                                this.mdiWindow.AddTab(classAndMonth, classTypeInfo.Name + " " + month.Substring(2), false);
                                            }
                                            else
                                            {
                                                this.mdiWindow.AddTab(classAndMonth, classTypeInfo.Name + " " + month.Substring(2), false);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise the first entry is loaded into this widget and the
                                // remaining entries open as new tabs.
                                IList<ClassTypeInfo> args = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                                if (args != null)
                                {
                                    for (int i = 0; i < args.Count; i++)
                                    {
                                        ClassTypeInfo parameter = args[i];
                                        if (i == 0)
                                        {
                                            this.viewModel.SelectedClassType = parameter;
                                            this.viewModel.GetMonthList();
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddTab(parameter, parameter.Name, false);
                                        }
                                    }
                                }
                                else
                                {
                                    IList<Tuple<ClassTypeInfo, string>> args2 = eventPlatformArgs.Args as IList<Tuple<ClassTypeInfo, string>>;
                                    if (args2 != null)
                                    {
                                        for (int i = 0; i < args2.Count; i++)
                                        {
                                            var classAndMonth = args2[i];
                                            ClassTypeInfo classTypeInfo = classAndMonth.Item1;
                                            string month = classAndMonth.Item2;
                                            if (i == 0)
                                            {
                                                this.viewModel.SelectedClassType = classAndMonth.Item1;
                                                // The month is stored before GetMonthList runs, as
                                                // in SetNewTabParameter.
                                                this.m_month = month;
                                                this.viewModel.GetMonthList();
                                            }
                                            else
                                            {
                                                this.mdiWindow.AddTab(classAndMonth, classTypeInfo.Name + " " + month.Substring(2), false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        /// <summary>
        /// 鼠標滾輪時觸發
        /// </summary>
        /// <param name="sender">控件</param>
        /// <param name="e">事件</param>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks the preview wheel event as handled, so the wheel does not reach the combo box.
            e.Handled = true;
        }

        /// <summary>
        /// [function] 應用商品資訊到這個元件中
        /// </summary>
        /// <param name="symbolInfo">商品資訊</param>
        public void DoApplySymbol(SymbolInfoBase symbolInfo)
        {
            // The field is overwritten even with null, but the base ApplySymbol is called only for
            // a non-null symbol.
            this.m_symbolInfo = symbolInfo;

            if (this.m_symbolInfo != null)
            {
                base.ApplySymbol(this.m_symbolInfo);
            }
        }

        /// <summary>
        /// [funciton] 元件載入時觸發
        /// </summary>
        /// <param name="sender">控件</param>
        /// <param name="e">事件</param>
        private void SimpleSymbolWidget_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetSettingItem();
        }

        /// <summary>
        /// [function] 設定下拉選單
        /// </summary>
        private void SetSettingItem()
        {
            // The menu items are built only once per instance. Later Loaded events just hand the
            // same list to the MDI window again.
            if (this.list_menuItem.Count == 0)
            {
                MenuItem item_showColumns = null;

                this.list_menuItem.Add(this.item_showOrderConfirm);
                this.item_showOrderConfirm.IsCheckable = true;

                // The check mark starts from the ini value. The ChangeShowOrderConfirmWindow
                // broadcast keeps it in line afterwards.
                if (Util.ReadString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8", 1024) == "1")
                {
                    this.item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    this.item_showOrderConfirm.IsChecked = false;
                }

                this.item_showOrderConfirm.StaysOpenOnClick = false;
                this.item_showOrderConfirm.Header = Func.GetResource("TQuoteOrderBox.ShowOrderConfirmWindow", "显示下单确认视窗").ToString();
                this.item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
                // Both menu items share Item_Click, which tells them apart by their Tag.
                this.item_showOrderConfirm.Click += this.Item_Click;

                item_showColumns = new MenuItem();
                this.list_menuItem.Add(item_showColumns);
                item_showColumns.IsCheckable = true;
                item_showColumns.Header = Func.GetResource("TQuoteOrderBox.ShowSetPRIADJ", "显示除权息合约").ToString();
                item_showColumns.Tag = "ShowSetPRIADJ";
                item_showColumns.Click += this.Item_Click;

                // IsChecked 繫結
                System.Windows.Data.Binding IsCheckedBinding = new System.Windows.Data.Binding();
                IsCheckedBinding.Source = this.viewModel;
                IsCheckedBinding.Path = new System.Windows.PropertyPath("ShowSetPRIADJ");
                IsCheckedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                IsCheckedBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                item_showColumns.SetBinding(MenuItem.IsCheckedProperty, IsCheckedBinding);

                // Visibility 繫結
                System.Windows.Data.Binding VisibilityBinding = new System.Windows.Data.Binding();
                VisibilityBinding.Source = this.viewModel;
                VisibilityBinding.Path = new System.Windows.PropertyPath("ShowSetPriADJVisibility");
                item_showColumns.SetBinding(MenuItem.VisibilityProperty, VisibilityBinding);
            }

            // If there is no MDI window yet, the list stays built and is handed over on the next
            // Loaded.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem(this.list_menuItem);
            }
        }

        /// <summary>
        /// [function] 下拉選單點擊之後的事件觸發
        /// </summary>
        /// <param name="sender">控件</param>
        /// <param name="e">事件</param>
        private void Item_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var key = sender as MenuItem;
            if (key != null && key.Tag != null)
            {
                switch (key.Tag.ToString())
                {
                    case "ShowOrderConfirmWindow":
                        // A checkable MenuItem has already toggled IsChecked when Click is raised,
                        // so the new state is what gets written. The broadcast then makes every
                        // instance re-read it.
                        if (key.IsChecked)
                        {
                            Util.WriteString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8");
                        }
                        else
                        {
                            Util.WriteString("TQuoteOrderBox", "ShowOrderConfirmWindow", "0", this.m_strFile, "utf-8");
                        }

                        Func.SendMessage(this, MessageType.Broadcast, null, "TQuoteOrderBoxView_ChangeShowOrderConfirmWindow");
                        break;
                    case "ShowSetPRIADJ":
                        {
                            string strFile = Prop.AppRootPath + "UserSetting.ini";
                            // The view model flag was already updated through the binding. The
                            // written value is what the other instances re-read when the broadcast
                            // reaches them.
                            Util.WriteString("TQuoteOrderBox", "ShowSetPRIADJ", this.viewModel.ShowSetPRIADJ ? "1" : "0", strFile, "utf-8");
                            Func.SendMessage(this, MessageType.Broadcast, null, "TQuoteOrderBox_UpdateShowSetPRIADJ");
                            this.viewModel.StartChangeShowStrike();
                            this.viewModel.SetATM();
                            break;
                        }
                }
            }
        }
    }
}
