/*
 * Hosts the positions grid widget: it wires a PositionViewModel, taken from DataContext, to
 * framework messages, event-platform channels and mouse and menu handlers. The constructor loads
 * per-culture menu labels and button-visibility flags from UserSetting.ini, subscribes to the
 * clear-position channel and localizes the right-click menu. Loaded then builds the title-bar
 * setting items and, at ContextIdle priority, restores column visibility and order. Column changes
 * go through SaveColumnSetting into the ini section named by Session. RestoreColumnSetting and
 * RestoreColumnDefault detach ColumnDisplayIndexChanged while they reorder, so the main and
 * summary grids move together without saving a half-done order. Clicks on rows and cells turn a
 * position's symbol, account and a chosen price or quantity into SendOpenWidget calls that open
 * order or chart widgets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;
using System.Resources;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.AttachedProp;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.ComponentModel;
using System.Collections;
using PositionModule.ViewModels;
using Action = System.Action;
using Puzzle.Predefine.Interfaces;
using Predefine.Interfaces.Infrastructure.Config;
using Puzzle.Predefine.Interfaces.Services;
using System.Reflection;
using PositionModule.DataStruct;
using System.Windows.Interop;
using TCoreAPI;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Input;

using static PositionModule.PositionModule;

namespace PositionModule.Views
{
    /// <summary>
    /// Interaction logic for PositionView.xaml
    /// </summary>
    public partial class PositionView : Widget
    {
        /// <summary>
        /// 持仓列表的排序器
        /// </summary>
        public class SmartSorter : IComparer
        {
            /// <summary>
            /// Key passed to PositionViewData's string indexer to fetch the value being sorted;
            /// SmartSort fills it with the clicked column's SortMemberPath.
            /// </summary>
            private string _colName;
            /// <summary>
            /// Only flips the result of the final string or decimal comparison; pinned rows and
            /// null values are placed the same way in both directions.
            /// </summary>
            public ListSortDirection _direction { get; private set; }
            public SmartSorter(ListSortDirection direction, string colName)
            {
                _direction = direction;
                _colName = colName;
            }

            /// <summary>
            /// Returns a negative number when x sorts before y. The order of checks fixes
            /// precedence: pinned rows first, then null values, then the values themselves. Only
            /// the last step depends on _direction, so pinned and null rows stay at the top whether
            /// the column is ascending or descending.
            /// </summary>
            public int Compare(object x, object y)
            {
                var itemX = x as PositionViewData;
                var itemY = y as PositionViewData;
                // 检查IsTopMost属性
                if (itemX.IsTopMost) return itemY.IsTopMost ? 0 : -1;
                // Reached only when x is not pinned, so a pinned y must come before it.
                if (itemY.IsTopMost) return 1;
                // 检查列值是否为空
                if (itemX[_colName] == null) return itemY[_colName] == null ? 0 : -1;
                // Null values sort ahead of non-null ones: a null x gives -1 above, and here a
                // null y beside a present x gives 1, which puts y first.
                if (itemY[_colName] == null) return 1;
                // 尝试按decimal排序
                var _xValueStr = itemX[_colName].ToString();
                var _yValueStr = itemY[_colName].ToString();
                // Parsing as decimal lets numeric columns sort by magnitude. For "9" and "10"
                // ascending, the decimal comparison puts 9 before 10, while a string comparison
                // would put "10" first because '1' precedes '9'.
                bool isDecimalX = decimal.TryParse(_xValueStr, out decimal _xValue);
                bool isDecimalY = decimal.TryParse(_yValueStr, out decimal _yValue);
                // 如果两者都不为decimal，则按字符串排序
                if (!isDecimalX && !isDecimalY)
                {
                    // Both values are non-numeric text, so they compare as strings; swapping the
                    // operands rather than negating the result gives descending order.
                    return _direction == ListSortDirection.Ascending ?
                     _xValueStr.CompareTo(_yValueStr) :
                     _yValueStr.CompareTo(_xValueStr);

                }
                // 按解析后的decimal值比较
                return _direction == ListSortDirection.Ascending ?
                _xValue.CompareTo(_yValue) :
                _yValue.CompareTo(_xValue);
            }
        }


        /// <summary>
        /// 组件注册时，使用的会话标识符，以便于从设置文件中读取跟保存顺些参数
        /// </summary>
        public string Session = "PositionModule";

        #region 属性
        /// <summary>
        /// Maps a Tag key from widget_menu.txt to its localized caption. It is static, so every
        /// PositionView instance shares and refills the same table, and a repeated key keeps the
        /// last line's value. OpenTrendChartButton_Click also uses the presence of one key to
        /// choose which chart widget to open.
        /// </summary>
        static Dictionary<string, string> dict_widget_name = new Dictionary<string, string>() ;
        /// <summary>
        /// Read from DataContext after InitializeComponent rather than created here; every handler
        /// in this class relies on it being a PositionViewModel.
        /// </summary>
        public readonly PositionViewModel viewModel;
        /// <summary>
        /// Static and overwritten by each constructed view, so all instances read OrderBoxClickType
        /// and OrderBoxType from the setting object passed most recently.
        /// </summary>
        public static IGobalSetting gobalSetting;

        /// <summary>
        /// Used only by the two copy-RTD handlers to put symbol/account strings on the clipboard.
        /// </summary>
        private readonly IRTDService rtdService;
        /// <summary>
        /// Subscription to the clear-position channel; OnClearPosition runs when a broadcast
        /// arrives.
        /// </summary>
        IEventPlatform ClearPositionEventPlatform;
        /// <summary>
        /// Right-click menu taken from the view's resources; the constructor relabels its tagged
        /// items and removes those with no translation.
        /// </summary>
        private ContextMenu DataGridRightButtonMenu;
        /// <summary>
        /// scrollViewer1 belongs to the main grid and scrollViewer2 to the summary grid.
        /// DataGrid_Loaded finds them, and ScrollViewer1_ScrollChanged copies horizontal scrolling
        /// from the first to the second.
        /// </summary>
        public ScrollViewer scrollViewer1;
        public ScrollViewer scrollViewer2;

        /// <summary>
        /// Frozen-column count captured by the last right-click (DisplayIndex + 1), or -1 when none
        /// was captured; FrozenColumn_Click consumes it and resets it to -1.
        /// </summary>
        private int _FrozenColumnIdx = -1;
        #endregion

        #region 初始化函数
        /// <summary>
        /// InitializeComponent has to run first so that DataContext and the named columns exist
        /// before viewModel and the headers are touched. Each of the three try blocks logs and
        /// swallows its own failure, so a missing culture file or menu resource does not stop the
        /// setup that follows.
        /// </summary>
        public PositionView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting, IConfigStore configStore, IRTDService rtdService)
        {
            InitializeComponent();
            PositionView.gobalSetting = gobalSetting;
            this.rtdService = rtdService;

            // Both back-references point at this view so the view model can reach it.
            viewModel = this.DataContext as PositionViewModel;
            viewModel.parentView = this;
            viewModel.parent = this;

            // The group name carries this instance's hash code, so column show/hide messages reach
            // only the view they are meant for. The reset message uses a shared name and reaches
            // every position view.
            I4Framework.Func.RegisterMessage(this, "PositionModule_ChangeColumnShowHide" + this.GetHashCode(), false);
            I4Framework.Func.RegisterMessage(this, "PositionModule_ResetToDefault", false);
            // The Loaded handler builds the settings menu and schedules the column restore once
            // the visual tree is ready.
            this.Loaded += new RoutedEventHandler(PositionView_Loaded);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            try
            {

                // Each line of widget_menu.txt is split on commas. A line with at least two fields
                // maps field 0 to field 1 and ignores any further fields: "Key,Caption,x" stores
                // Key → Caption. Lines without a comma are skipped.
                string currCulturePath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";
                if (System.IO.File.Exists(currCulturePath))
                {
                    using (StreamReader sr = new StreamReader(currCulturePath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] s_array = line.Split(',');
                            if (s_array.Length > 1)
                                dict_widget_name[s_array[0]] = s_array[1];
                        }
                    }
                }

                // A missing ini leaves the three Show*Button flags at the view model's initial
                // values. When the file exists, only the literal "0" hides a button; a missing key
                // reads the default "1", and any other text also shows it.
                var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                if (File.Exists(iniPath))
                {
                    if (TCoreAPI.Util.ReadString(Session, "ShowCloseAllButton", "1", iniPath) == "0")
                        viewModel.ShowCloseAllButton = false;
                    else
                        viewModel.ShowCloseAllButton = true;
                    if (TCoreAPI.Util.ReadString(Session, "ShowCloseButton", "1", iniPath) == "0")
                        viewModel.ShowCloseButton = false;
                    else
                        viewModel.ShowCloseButton = true;
                    if (TCoreAPI.Util.ReadString(Session, "ShowReverseButton", "1", iniPath) == "0")
                        viewModel.ShowReverseButton = false;
                    else
                        viewModel.ShowReverseButton = true;
                }


                // These four headers come from resources in code. Column settings elsewhere are
                // matched by header text, so under another culture these columns are stored under
                // different names.
                col01.Header = I4Framework.Func.GetResource("PositionModule.ContractName", "合约名称").ToString();
                col59.Header = I4Framework.Func.GetResource("PositionModule.CombLongPosition", "组合多仓").ToString();
                col60.Header = I4Framework.Func.GetResource("PositionModule.CombShortPosition", "组合空仓").ToString();
                col_ChineseContractName.Header= I4Framework.Func.GetResource("PositionModule.ChineseContractName", "中文合约名称").ToString();

            }
            catch (Exception ex) { CommonLogs.Error($"[{nameof(PositionViewModel)}] {ex.Message}{Environment.NewLine}{ex.StackTrace}"); }

            try
            {
                if (ClearPositionEventPlatform != null)
                    ClearPositionEventPlatform.Unsubscribe(OnClearPosition);
                // Fetches the clear-position channel from the base widget's factory and attaches
                // OnClearPosition to it.
                ClearPositionEventPlatform = base.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EPChannel_ClearPosition_SetClear);
                ClearPositionEventPlatform.Subscribe(OnClearPosition);
                // The permanent app value EnablePositionSelfClose defaults to "1", so the
                // self-close button is shown unless that value holds something else. The
                // visibility change is marshalled through the application dispatcher.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnablePositionSelfClose", "1", false).Equals("1"))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SelfCloseButton.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SelfCloseButton.Visibility = System.Windows.Visibility.Collapsed;
                    }));
                }
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }

            try
            {
                // Localizes the right-click menu. It re-reads the same culture file into the
                // shared dictionary, then walks a copied list of items, so removing from Items
                // inside the loop does not break the enumeration.
                DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as ContextMenu;
                string currCulturePath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";//当前language相对应的文件
                if (System.IO.File.Exists(currCulturePath) && DataGridRightButtonMenu != null)
                {
                    using (StreamReader sr = new StreamReader(currCulturePath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] s_array = line.Split(',');
                            if (s_array.Length > 1)
                                dict_widget_name[s_array[0]] = s_array[1];
                        }
                    }
                    foreach (var item in DataGridRightButtonMenu.Items.Cast<object>().ToList())
                    {
                        // Only items with a Tag take part. A Tag found in the dictionary gets its
                        // caption, and a tagged item without a translation is removed from the
                        // menu; untagged items and separators stay as they are.
                        if (item is MenuItem mi && mi.Tag != null)
                        {
                            if (dict_widget_name.ContainsKey(mi.Tag.ToString()))
                            {
                                mi.Header = dict_widget_name[mi.Tag.ToString()];
                            }
                            else
                            {
                                DataGridRightButtonMenu.Items.Remove(mi);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Handles clear-position broadcasts. It empties the view model's log and both position
        /// maps before calling ReloadPosition(true), so the reload starts from empty maps; any
        /// failure is logged through the base logger.
        /// </summary>
        private void OnClearPosition(object obj)
        {
            base.Logger.Debug(this, $"[OnClearPosition] start");
            try
            {
                viewModel.dict_position_log.Clear();
                viewModel._mapPositionData.Clear();
                viewModel._mapAllPositionData.Clear();
                viewModel.ReloadPosition(true);
            }
            catch (Exception ex)
            {
                base.Logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Callback for the two groups registered in the constructor, compared as text. A
        /// column-visibility message must carry an ObservableCollection of DataGridColumnSetting; a
        /// message of any other type is ignored and ends processing.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "PositionModule_ChangeColumnShowHide" + this.GetHashCode())
                {
                    var columnSettings = MsgData as ObservableCollection<global::PositionModule.DataStruct.DataGridColumnSetting>;
                    if (columnSettings != null)
                    {
                        ChangeGridVisibleByRecord(columnSettings);
                    }
                    return;
                }
                if (Group.ToString() == "PositionModule_ResetToDefault")
                {
                    // Reset restores the default columns and, if a column-settings window was ever
                    // opened, refreshes it; setting_win is static and holds the last one opened.
                    // It then blanks PositionModule_UserColumnSetting, which RestoreColumnSetting
                    // would otherwise prefer over the positional lists.
                    RestoreColumnDefault();
                    if (setting_win != null)
                        setting_win.SetColumnSetting();
                    //重置前的设置清理掉（原因，设置值的权限比Ini里的权限大）
                    var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                    TCoreAPI.Util.WriteString(Session, "PositionModule_UserColumnSetting", null, iniPath);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 根据指定记录，改变列的显示与隐藏
        /// </summary>
        /// <param name="colDatas"></param>
        private void ChangeGridVisibleByRecord(ObservableCollection<DataGridColumnSetting> colDatas)
        {
            try
            {
                // Each grid column takes the first setting whose Header equals its header text;
                // columns with no matching entry keep their current visibility. The result is
                // persisted at once through SaveColumnSetting.
                foreach (var item in PART_DefaultPositionViewDataGrid.Columns)
                {
                    foreach (var cData in colDatas)
                    {
                        if (item.Header.ToString() == cData.Header)
                        {
                            item.Visibility = cData.IsShow ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
#region 重载函数
        /// <summary>
        /// Only SelectedPosition changes are handled. The new selection, possibly null, is
        /// published on this widget's own channel. For a non-null selection, the symbol's
        /// SymbolInfo is also published on the SymbolInfo channel with an empty Guid.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(viewModel.SelectedPosition))
                {
                    //当前持仓选择的合约
                    this.eventPlatform.Publish(new EventPlatformArgs(this, channel) { Args = viewModel.SelectedPosition });
                    if (viewModel.SelectedPosition != null)
                    {
                        var symbol = SymbolInfoService.GetSymbolInfo(viewModel.SelectedPosition.Symbol);
                        var eventPlatformArgs = new EventPlatformArgs(this, default(Guid)) { Args = symbol };
                        this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EPChannel_SymbolInfo).Publish(eventPlatformArgs);
                    }
                }
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }

        /// <summary>
        /// 窗体第一次被显示时
        /// </summary>
        protected override void OnFirstLoaded()
        {
            base.OnFirstLoaded();

            // The first reload is queued at ContextIdle priority, so it runs after pending layout
            // and rendering work. needReloadOnLoaded makes it run once even if this action is
            // queued again.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (needReloadOnLoaded)
                    {
                        needReloadOnLoaded = false;
                        viewModel.ReloadPosition();
                    }
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }));
        }

        /// <summary>
        /// 事件通道的消息广播
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only messages addressed to this widget's channel Guid are handled. An account-filter
            // message goes to FilterAccount. For other messages, the boxed type of Args selects
            // the close action: an int is a quantity for CloseNetPosition, a decimal goes to
            // CloseNetPositionByPercent, and any other type is ignored.
            var args = obj as EventPlatformArgs;
            if (args != null && args.Guid == channel)
            {
                var ep = args.EventPlatformChannel;
                if (ep.Equals(EventPlatformChannelEnum.EventPlatformChannel_FilterAccount))
                {
                    //添加账户过滤Guid
                    FilterAccount(obj);
                    return;
                }
                var _quantity = args.Args;
                int quantity;
                // Example: Args = 2 calls CloseNetPosition(2), while Args = 0.5m takes the percent
                // path; a boxed long or double matches neither branch.
                if (_quantity is int)
                {
                    quantity = (int)_quantity;
                    viewModel.CloseNetPosition(quantity);
                }
                else if (_quantity is decimal)
                {
                    var percent = (decimal)_quantity;
                    viewModel.CloseNetPositionByPercent(percent);
                }
            }
        }
        /// <summary>
        /// 过滤账户
        /// </summary>
        /// <param name="obj"></param>
        private void FilterAccount(object obj)
        {
            try
            {
                // Args must be a List<string> of account identifiers; anything else is ignored.
                // The list is copied into a new HashSet, which also drops duplicates, and assigned
                // as a whole rather than edited in place.
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    var accountsGuid = eventPlatformArgs.Args as List<string>;

                    if (accountsGuid != null)
                    {
                        var oldAccountCount = viewModel.FilterAccount.Count;
                        //重新生成新列表
                        var newFilterAccount = new HashSet<string>(accountsGuid);
                        viewModel.FilterAccount = newFilterAccount;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "[FilterAccount] [" + this.GetHashCode() + "] " + viewModel.FilterAccount.Count);
                        // When the filter was empty before and is still empty, nothing shown
                        // changes, so FilterUpdate is skipped. Any other transition, including
                        // clearing a non-empty filter, refreshes the rows.
                        if (oldAccountCount == 0 && viewModel.FilterAccount.Count == 0)
                            return;
                        viewModel.FilterUpdate();

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>
        /// Base disposal runs before the view model is disposed and detached. Everything sits in
        /// one try, so an exception in an earlier step skips the unsubscribing and message
        /// unregistration after it.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
                viewModel.Dispose();
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                I4Framework.Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                base.Logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Persists only three view-model values as JSON: Tag, the close-percent selection index
        /// and the position grouping. Column layout is kept separately in UserSetting.ini. An empty
        /// string is returned if serialization fails.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                LayoutSave layoutSave = new LayoutSave();
                layoutSave.Tag = viewModel.Tag;
                layoutSave.ClosePercentSelectedIndex = viewModel.ClosePercentSelectedIndex;
                layoutSave.SelectedPositionGroupingType = viewModel.SelectedPositionGrouping;
                return Utility.SerializableToJson(layoutSave);
            }
            catch (Exception ex){ CommonLogs.Error($"[{nameof(PositionViewModel)}] {ex.Message}{Environment.NewLine}{ex.StackTrace}"); }
            return string.Empty;
        }
        public override void SetSettingString(string setting)
        {
            try
            {
                // Expects the JSON produced by GetSettingString; if parsing fails, the error is
                // logged and the view model keeps its current values.
                LayoutSave layoutSave = Utility.DeserializableFromJson<LayoutSave>(setting);
                viewModel.SetSettingString(layoutSave.SelectedPositionGroupingType, layoutSave.ClosePercentSelectedIndex, layoutSave.Tag);
            }
            catch (Exception ex) { CommonLogs.Error($"[{nameof(PositionViewModel)}] {ex.Message}{Environment.NewLine}{ex.StackTrace}"); }
        }
        #endregion

        #region 私有方法
        #region  基本配置
        /// <summary>
        /// Cleared by the first OnFirstLoaded run so the initial ReloadPosition happens only once.
        /// </summary>
        private bool needReloadOnLoaded = true;
        #endregion

        #region 页面设置

        /// <summary>
        /// Cached title-bar setting items; built on the first SetSettingItem call and handed to the
        /// MDI window again on every Loaded.
        /// </summary>
        List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Static, so it holds the last column-settings window opened by any position view; the
        /// reset message uses it to refresh that window.
        /// </summary>
        public static ColumnSettingWindow setting_win = null;
        /// <summary>
        /// 标题栏通用设置界面
        /// </summary>
        private void SetSettingItem()
        {
            try
            {
                // Each item is checkable, stays open on click and has IsChecked two-way bound to a
                // view-model flag, so ticking it changes button visibility at once. The Click
                // handler then saves the new value under the item's Tag.
                if (list_menuItem.Count == 0)
                {
                    MenuItem menuItem = null;
                    Binding binding = null;
                    menuItem = new MenuItem();
                    list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.StaysOpenOnClick = true;
                    menuItem.Header = I4Framework.Func.GetResource("PositionView.Setting.ShowCloseAllButton", "显示全平按钮").ToString();
                    menuItem.Tag = "ShowCloseAllButton";//根据窗口Tag区分
                    menuItem.Click += new RoutedEventHandler(Item_Click);
                    binding = new Binding();
                    binding.Source = viewModel;
                    binding.Path = new PropertyPath(nameof(viewModel.ShowCloseAllButton));
                    binding.Mode = BindingMode.TwoWay;  //双向绑定
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;  //实时刷新
                    menuItem.SetBinding(MenuItem.IsCheckedProperty, binding);
                    //
                    menuItem = new MenuItem();
                    list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.StaysOpenOnClick = true;
                    menuItem.Header = I4Framework.Func.GetResource("PositionView.Setting.ShowCloseButton", "显示指定平仓").ToString();
                    menuItem.Tag = "ShowCloseButton";//根据窗口Tag区分
                    menuItem.Click += new RoutedEventHandler(Item_Click);
                    binding = new Binding();
                    binding.Source = viewModel;
                    binding.Path = new PropertyPath(nameof(viewModel.ShowCloseButton));
                    binding.Mode = BindingMode.TwoWay;  //双向绑定
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;  //实时刷新
                    menuItem.SetBinding(MenuItem.IsCheckedProperty, binding);
                    //
                    menuItem = new MenuItem();
                    list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.StaysOpenOnClick = true;
                    menuItem.Header = I4Framework.Func.GetResource("PositionView.Setting.ShowReverseButton", "显示反手按钮").ToString();
                    menuItem.Tag = "ShowReverseButton";//根据窗口Tag区分
                    menuItem.Click += new RoutedEventHandler(Item_Click);
                    binding = new Binding();
                    binding.Source = viewModel;
                    binding.Path = new PropertyPath(nameof(viewModel.ShowReverseButton));
                    binding.Mode = BindingMode.TwoWay;  //双向绑定
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;  //实时刷新
                    menuItem.SetBinding(MenuItem.IsCheckedProperty, binding);
                }

                // mdiWindow comes from the base widget; when it is null, the items are built but
                // not attached anywhere.
                if (mdiWindow != null)
                {
                    mdiWindow.SetSettingItem(list_menuItem);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A checkable MenuItem toggles IsChecked before raising Click, and the two-way binding has
        /// already pushed that value into the view model, so what is written here is the new state.
        /// It is stored as "1" or "0", the form the constructor reads back.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                if (mi != null)
                {
                    var tag = mi.Tag;
                    if (tag != null)
                    {
                        var tagStr = tag.ToString();
                        switch (tagStr)
                        {
                            case "ShowCloseAllButton":
                                {
                                    var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                                    TCoreAPI.Util.WriteString(Session, "ShowCloseAllButton", viewModel.ShowCloseAllButton ? "1" : "0", iniPath);
                                }
                                break;
                            case "ShowCloseButton":
                                {
                                    var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                                    TCoreAPI.Util.WriteString(Session, "ShowCloseButton", viewModel.ShowCloseButton ? "1" : "0", iniPath);
                                }
                                break;
                            case "ShowReverseButton":
                                {
                                    var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                                    TCoreAPI.Util.WriteString(Session, "ShowReverseButton", viewModel.ShowReverseButton ? "1" : "0", iniPath);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        #endregion
        #region Datagrid相关响应
        bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Loaded can fire again when the view is re-added to a visual tree. The settings menu is
        /// re-attached each time and the order-box cursor is set only on the first load. The column
        /// restore runs again each time at ContextIdle priority, after the grid has generated its
        /// columns.
        /// </summary>
        private void PositionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSettingItem();
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    SetOrderBoxClickType();
                }
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() => { RestoreColumnSetting(); }));
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }
        /// <summary>
        /// Handles single-click order entry. It acts only when the global click type is SingleClick
        /// and the cell belongs to a PositionViewData row. The column's attached tag decides
        /// whether the clicked value becomes the price or the quantity; the other stays "0", and
        /// untagged or unlisted columns send both as "0".
        /// </summary>
        private void DataGridCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cell = sender as DataGridCell;
                if (cell != null)
                {
                    var tempData = cell.DataContext;
                    var pData = tempData as PositionViewData;
                    if (pData != null)
                    {
                        var x = GridCoumngTag.GetTag(cell.Column);
                        if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.SingleClick)
                        {
                            string price = "0";
                            string quantity = "0";
                            if (x is string strX && strX != null)
                            {
                                switch (strX)
                                {
                                    case "Bid":
                                        price = pData.BidString;
                                        break;
                                    case "Ask":
                                        price = pData.AskString;
                                        break;
                                    case "BidVolume":
                                        quantity = pData.BidVolume.ToString();
                                        break;
                                    case "AskVolume":
                                        quantity = pData.AskVolume.ToString();
                                        break;
                                    case "Quantity":
                                        quantity = pData.Quantity.ToString();
                                        break;
                                    // Example: a row with SumLongQty 10 and LongAvailable 6 sends
                                    // quantity 6 when its symbol starts with "TC.S" and 10
                                    // otherwise.
                                    case "SumLongQty":
                                        {
                                            if (pData.Symbol.StartsWith("TC.S"))//现货可以平仓的时候可以直接点进去进行平仓
                                                quantity = pData.LongAvailable.ToString();
                                            else
                                                quantity = pData.SumLongQty.ToString();
                                        }
                                        break;
                                    case "SumShortQty":
                                        quantity = pData.SumShortQty.ToString();
                                        break;
                                    case "TradingPrice":
                                        price = pData.TradingPrice.ToString();
                                        break;
                                    case "CombLongPosition":
                                        quantity = pData.CombLongPosition.ToString();
                                        break;
                                    case "CombShortPosition":
                                        quantity = pData.CombShortPosition.ToString();
                                        break;
                                }
                            }
                            // The widget to open also comes from the global setting, so the same
                            // click can open different order widgets depending on that setting.
                            SendOpenWidget(pData.Symbol, gobalSetting.OrderBoxType, price, quantity, pData.BrokerID, pData.AccountID, pData.Exchange, pData.SymbolType);
                        }
                    }
                }
            }
            catch (Exception ex) { CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace); }
        }




        /// <summary>
        /// 设置每列的可见性
        /// </summary>
        /// <param name="strColumnVisible">格式 列名,显示0或1,...</param>
        /// <param name="dg"></param>
        public void SetDataGridColVisi(string strColumnVisible, DataGrid dg)
        {
            try
            {
                // Entries map to columns by position in the Columns collection, not by display
                // order. Example: "1,0" on a three-column grid shows column 0, hides column 1 and
                // shows column 2 because it lies beyond the list. An empty string leaves every
                // column untouched.
                if (strColumnVisible != "")
                {
                    var strArray = strColumnVisible.Split(',');

                    foreach (DataGridColumn item in dg.Columns)
                    {
                        var indx = dg.Columns.IndexOf(item);
                        if (indx >= strArray.Count())
                        {
                            //超出记录的列默认显示
                            item.Visibility = Visibility.Visible;
                            continue;
                        }
                        // Only an exact "1" shows a column; "0", blanks or any other text hide it.
                        item.Visibility = strArray[indx] == "1" ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        #region DataGrid显示排序
        private void PART_DefaultPositionViewDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so the order comes
            // from SmartSorter instead.
            e.Handled = true;
            SmartSort(sender, e.Column);
        }
        private void SmartSort(object sender, DataGridColumn column)
        {
            try
            {
                // Direction cycles between two states: an unsorted or descending column becomes
                // ascending, and an ascending one becomes descending. Example: the first click on
                // a column sorts ascending, the second descending, the third ascending again.
                ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = direction;
                // Setting CustomSort on the default ListCollectionView clears its SortDescriptions
                // and re-sorts the view. The cast throws when the default view is not a
                // ListCollectionView, and the catch logs that.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);
                lcv.CustomSort = new SmartSorter(direction, column.SortMemberPath);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        #endregion DataGrid显示排序

        #region 图表与下单界面

        /// <summary>
        /// The clicked element's DataContext wins when it is a PositionViewData, as with a button
        /// inside a row. Otherwise the grid's selected position is used, and nothing opens if
        /// neither exists. Price and quantity are both sent as "0".
        /// </summary>
        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                PositionViewData _changingData = fe.DataContext as PositionViewData;
                if (_changingData != null)
                {
                    SendOpenWidget((_changingData).Symbol, MenuGroupItems.FlashOrderBoxView, "0", "0", _changingData.BrokerID, _changingData.AccountID, _changingData.Exchange, _changingData.SymbolType);
                    return;
                }
            }
            if (viewModel.SelectedPosition != null)
            {
                SendOpenWidget(viewModel.SelectedPosition.Symbol, MenuGroupItems.FlashOrderBoxView, "0", "0", viewModel.SelectedPosition.BrokerID, viewModel.SelectedPosition.AccountID, viewModel.SelectedPosition.Exchange, viewModel.SelectedPosition.SymbolType);
            }

        }

        /// <summary>
        /// Uses the same row-or-selection lookup as the flash order box handler, but opens the
        /// order ticket widget.
        /// </summary>
        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                PositionViewData _changingData = fe.DataContext as PositionViewData;
                if (_changingData != null)
                {
                    SendOpenWidget(_changingData.Symbol, MenuGroupItems.OrderTicket, "0", "0", _changingData.BrokerID, _changingData.AccountID, _changingData.Exchange, _changingData.SymbolType);
                    return;
                }
            }
            if (viewModel.SelectedPosition != null)
            {
                SendOpenWidget(viewModel.SelectedPosition.Symbol, MenuGroupItems.OrderTicket, "0", "0",viewModel.SelectedPosition.BrokerID, viewModel.SelectedPosition.AccountID,  viewModel.SelectedPosition.Exchange, viewModel.SelectedPosition.SymbolType);
            }
        }

        /// <summary>
        /// The chart opened depends on the culture file: if widget_menu.txt defined a
        /// CandlestickChart key, the preset candle chart opens, otherwise the trend chart. An empty
        /// symbol opens nothing.
        /// </summary>
        private void OpenTrendChartButton_Click(object sender, RoutedEventArgs e)
        {
            var symbol = "";
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            PositionViewData _changingData = fe != null ? fe.DataContext as PositionViewData : null;
            if (_changingData != null)
            {
                symbol = _changingData.Symbol;
            }
            else
            {
                if (viewModel.SelectedPosition != null)
                {
                    symbol = viewModel.SelectedPosition.Symbol;
                }
            }

            if (!String.IsNullOrEmpty(symbol))
            {
                if (dict_widget_name.ContainsKey("CandlestickChart"))
                    SendOpenWidget(symbol, MenuGroupItems.PresetCandleChart);
                else
                    SendOpenWidget(symbol, MenuGroupItems.TrendChartMenu);
            }
        }
        /// <summary>
        /// Builds comma-separated text of the visible columns and writes it to a .csv file the user
        /// picks. Values are read from the rendered cells, so the output carries the grid's display
        /// formatting.
        /// </summary>
        private void ExportToExcelButton_Click(object sender, RoutedEventArgs e)
        {

            var sb = new StringBuilder();
            // 表头
            for (int j = 0; j < PART_DefaultPositionViewDataGrid.Columns.Count; j++)
            {
                if (PART_DefaultPositionViewDataGrid.Columns[j].Visibility == Visibility.Visible)
                {
                    if (j == 0)
                        sb.Append(PART_DefaultPositionViewDataGrid.Columns[j].Header);
                    else
                        sb.Append(", " + PART_DefaultPositionViewDataGrid.Columns[j].Header?.ToString());
                }
            }
            sb.Append(Environment.NewLine);

            // 表单体
            foreach (PositionViewData item in viewModel.DefaultPositionView.ItemsSource)
            {
                // Rows outside the viewport may be virtualized and have no container, so the item
                // is scrolled into view to realize it before its cells are read. Rows that still
                // have no container are left out of the file.
                DataGridRow dr = PART_DefaultPositionViewDataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (dr == null)
                {
                    PART_DefaultPositionViewDataGrid.ScrollIntoView(item);
                    dr = PART_DefaultPositionViewDataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                }

                if (dr != null)
                {
                    for (int k = 0; k < PART_DefaultPositionViewDataGrid.Columns.Count; k++)
                    {
                        if (PART_DefaultPositionViewDataGrid.Columns[k].Visibility == Visibility.Visible)
                        {
                            // Cells that render something other than a TextBlock return null here.
                            // After one scroll retry, the code below reads the bound property
                            // instead.
                            TextBlock txtBlock = PART_DefaultPositionViewDataGrid.Columns[k].GetCellContent(dr) as TextBlock;
                            if (txtBlock == null)
                            {
                                PART_DefaultPositionViewDataGrid.ScrollIntoView(dr, PART_DefaultPositionViewDataGrid.Columns[k]);
                                txtBlock = PART_DefaultPositionViewDataGrid.Columns[k].GetCellContent(dr) as TextBlock;
                            }

                            string strVal = "";
                            if (txtBlock != null)
                            {
                                strVal = txtBlock.Text;
                                // Commas are removed from every value because the output uses
                                // commas as field separators: a displayed 1,250 is written as
                                // 1250.
                                if (strVal.IndexOf(',') >= 0)
                                {
                                    strVal = txtBlock.Text.Replace(",", "");
                                }
                            }
                            else
                            {
                                // 列温度显示为图片时，截取列属性值
                                DataGridTextColumn textCol = PART_DefaultPositionViewDataGrid.Columns[k] as DataGridTextColumn;
                                if (textCol != null)
                                {
                                    // This route works only for text columns bound through a
                                    // simple property path on PositionViewData; template columns
                                    // export an empty value.
                                    Binding objBinding = textCol.Binding as Binding;
                                    if (objBinding != null && objBinding.Path != null)
                                    {
                                        string strColName = objBinding.Path.Path;
                                        object objValue = item.GetType().GetProperty(strColName).GetValue(item, null);
                                        if (objValue != null)
                                        {
                                            strVal = objValue.ToString().Replace(",", "");
                                        }
                                    }
                                }
                            }

                            if (k == 0)
                                sb.Append(strVal);
                            else
                                sb.Append(", " + strVal);
                        }
                    }
                    sb.Append(Environment.NewLine);
                }
            }

            // The dialog opens in the user's Documents folder with a localized file name, and the
            // text is written only when the user confirms.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV File|*.csv";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Title = I4Framework.Func.GetResource("PositionModule.Export", "持仓").ToString();//"持仓";

            saveFileDialog.FileName = I4Framework.Func.GetResource("PositionModule.Title", "持仓").ToString() + ".csv";//"持仓.csv";
            if (saveFileDialog.ShowDialog() == true)
                File.WriteAllText(saveFileDialog.FileName, sb.ToString(), Encoding.GetEncoding("UTF-8")); //写入文件中
        }

        /// <summary>
        /// Returns the cell at a column index for a row, or null if the row is null or has no cells
        /// presenter yet. A virtualized cell has no container, so the row and column are scrolled
        /// into view and the lookup is retried once; the result can still be null.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int columnIndex = 0)
        {
            if (row == null)
                return null;

            var presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);

            if (presenter == null)
                return null;

            // try to get the cell but it may possibly be virtualized
            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if (cell != null)
                return cell;

            // now try to bring into view and retreive the cell
            grid.ScrollIntoView(row, grid.Columns[columnIndex]);
            cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);

            return cell;
        }

        /// <summary>
        /// Walks the visual tree depth-first, yielding each matching element before descending into
        /// its children; a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        yield return (T)child;

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
        }

        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Returns the first element that walk yields, the nearest match along the leftmost
            // branch, or null when there is none.
            foreach (T child in FindVisualChildren<T>(obj)) return child;
            return null;
        }

        private void CopyCurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            var symbol = "";
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            PositionViewData _changingData = fe != null ? fe.DataContext as PositionViewData : null;
            if (_changingData != null)
            {
                if (!String.IsNullOrEmpty(_changingData.ShowAccount) && !String.IsNullOrEmpty(_changingData.ProductShowName))
                    symbol = String.Format("{0}#:@{1}", _changingData.Symbol, _changingData.AccountID);
            }
            else
            {
                if (viewModel.SelectedPosition != null
                     && !String.IsNullOrEmpty(viewModel.SelectedPosition.ShowAccount)
                     && !String.IsNullOrEmpty(viewModel.SelectedPosition.ProductShowName))
                    symbol = String.Format("{0}#:@{1}", viewModel.SelectedPosition.Symbol, viewModel.SelectedPosition.AccountID);
            }

            if (!string.IsNullOrEmpty(symbol))
                rtdService.SetRTDToClipboard(symbol, 3);
        }

        private void CopyAllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            var symbols = new List<string>();
            foreach (PositionViewData item in viewModel.DefaultPositionView.ItemsSource)
            {
                if (item != null)
                {
                    var p = item as PositionViewData;
                    if (!String.IsNullOrEmpty(p.ShowAccount) || !String.IsNullOrEmpty(p.ProductShowName))
                    {
                        var symbol = String.Format("{0}#:@{1}", p.Symbol, p.AccountID);
                        symbols.Add(symbol);
                    }
                }
            }
            rtdService.SetRTDToClipboard(symbols.ToArray(), 3);
        }

        private void ColumnsSettingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new modal settings window is created on each click and kept in the static
                // setting_win, so a later reset message can refresh it.
                setting_win = new ColumnSettingWindow(this, PART_DefaultPositionViewDataGrid);
                var win = Window.GetWindow(this);
                setting_win.Owner = win;
                setting_win.ShowDialog();
                                                
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion
        /// <summary>
        /// IsShowTotalRow on the view model and IsShowSummaryRow on the view are each flipped on
        /// their own rather than one set from the other. The menu icon and the summary grid then
        /// follow IsShowSummaryRow. A Hidden icon keeps its space in the menu, while the summary
        /// grid collapses.
        /// </summary>
        private void IsShowTotalRowButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowTotalRow = !viewModel.IsShowTotalRow;
            viewModel.DefaultPositionView.IsShowSummaryRow = !viewModel.DefaultPositionView.IsShowSummaryRow;

            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                Grid gdIcon = mi.Icon as Grid;
                if (gdIcon != null)
                {
                    if (!viewModel.DefaultPositionView.IsShowSummaryRow)
                        gdIcon.Visibility = Visibility.Hidden;
                    else
                        gdIcon.Visibility = Visibility.Visible;
                }
            }

            if (viewModel.DefaultPositionView.IsShowSummaryRow)
                PART_DefaultPositionViewDataGridSum.Visibility = Visibility.Visible;
            else
                PART_DefaultPositionViewDataGridSum.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Toggles column freezing: if any columns are frozen, all are released. Otherwise the
        /// count comes from the last right-click. It falls back to the current cell's column for a
        /// row, or to the header whose text equals the clicked element's DataContext. The count is
        /// DisplayIndex + 1, so the clicked column is frozen too: right-clicking display position 2
        /// freezes positions 0, 1 and 2.
        /// </summary>
        private void FrozenColumn_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (PART_DefaultPositionViewDataGrid.FrozenColumnCount > 0)
            {
                mi.Header = I4Framework.Func.GetResource("PositionView.LockColumn", "Lock").ToString();
                PART_DefaultPositionViewDataGrid.FrozenColumnCount = 0;
            }
            else
            {
                var columnIdx = _FrozenColumnIdx;
                try
                {
                    if (columnIdx < 0)
                    {
                        var source = e.OriginalSource;
                        FrameworkElement fe = source as FrameworkElement;
                        if (fe != null)
                        {
                            var rowData = fe.DataContext as PositionViewData;
                            if (rowData != null)
                            {
                                if ((PART_DefaultPositionViewDataGrid.CurrentCell).Column != null)
                                    columnIdx = (PART_DefaultPositionViewDataGrid.CurrentCell).Column.DisplayIndex + 1;
                            }
                            else
                                columnIdx = (from c in PART_DefaultPositionViewDataGrid.Columns where (c.Header.ToString() == ((fe)).DataContext.ToString()) select c).Single().DisplayIndex + 1;
                        }
                    }
                }
                catch (Exception ex) { CommonLogs.Error($"[{nameof(PositionViewModel)}] {ex.Message}{Environment.NewLine}{ex.StackTrace}"); }
                if (columnIdx > 0)
                {
                    mi.Header = I4Framework.Func.GetResource("PositionView.UnlockColumn", "Unlock").ToString();
                    PART_DefaultPositionViewDataGrid.FrozenColumnCount = (columnIdx);
                }
            }
            // Resetting to -1 means each lock uses a position captured by a fresh right-click.
            _FrozenColumnIdx = -1;
        }

        /// <summary>
        /// Walks up from the hit element to the enclosing cell or column header and records its
        /// DisplayIndex + 1 for FrozenColumn_Click. A click outside both leaves -1.
        /// </summary>
        private void DataGrid_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _FrozenColumnIdx = -1;
                DependencyObject cell = e.OriginalSource as DependencyObject;
                while (cell != null && !(cell is DataGridCell || cell is DataGridColumnHeader))
                {
                    cell = VisualTreeHelper.GetParent(cell);
                }
                if (cell == null) { return; }
                if (cell is DataGridColumnHeader)
                {
                    DataGridColumnHeader dataGridColumnHeader = cell as DataGridColumnHeader;
                    _FrozenColumnIdx = (dataGridColumnHeader.Column.DisplayIndex) + 1;
                }
                else if (cell is DataGridCell)
                {
                    DataGridCell dataGridCell = cell as DataGridCell;
                    _FrozenColumnIdx = (dataGridCell.Column.DisplayIndex) + 1;
                }
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }
        #region 平仓
        #region 双击平仓合约
        /// <summary>
        /// Handles double-click order entry for detail rows. Only rows whose DataContext is a
        /// DetailPositionViewData are handled, and an order widget opens only when the global click
        /// type is DoubleClick. The attached tag of the clicked cell or header picks the quantity.
        /// Price is sent as "0", and Bid, Ask and any unlisted column send quantity "0".
        /// </summary>
        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var row = sender as DataGridRow;
                if (row != null)
                {
                    var pData = row.DataContext as DetailPositionViewData;
                    if (pData != null)
                    {
                        DependencyObject cell = e.OriginalSource as DependencyObject;
                        while (cell != null && !(cell is DataGridCell || cell is DataGridColumnHeader))
                        {
                            cell = VisualTreeHelper.GetParent(cell);
                        }
                        if (cell == null)
                        {
                            return;
                        }
                        string header = "";
                        if (cell is DataGridColumnHeader)
                        {
                            var columnTag = GridCoumngTag.GetTag(((cell as DataGridColumnHeader).Column));
                            if (columnTag is string)
                                header = columnTag.ToString();
                        }
                        else if (cell is System.Windows.Controls.DataGridCell)
                        {
                            var columnTag = GridCoumngTag.GetTag((cell as System.Windows.Controls.DataGridCell).Column);
                            if (columnTag is string)
                                header = columnTag.ToString();
                        }
                        string quantity = "";
                        switch (header)
                        {
                            case "Bid":
                                {
                                    quantity = "0";
                                }
                                break;
                            case "Ask":
                                {
                                    quantity = "0";
                                }
                                break;
                            case "BidVolume":
                                {
                                    quantity = pData.BidVolume.ToString();
                                }
                                break;
                            case "AskVolume":
                                {
                                    quantity = pData.AskVolume.ToString();
                                }
                                break;
                            case "Quantity":
                                {
                                    quantity = pData.Quantity.ToString();
                                }
                                break;
                            case "SumLongQty":
                                {
                                    if (pData.Symbol.StartsWith("TC.S"))//现货可以平仓的时候可以直接点进去进行平仓
                                        quantity = pData.LongAvailable.ToString();
                                    else
                                        quantity = pData.SumLongQty.ToString();
                                }
                                break;
                            case "SumShortQty":
                                {
                                    quantity = pData.SumShortQty.ToString();
                                }
                                break;
                            case "CombLongPosition":
                                {
                                    quantity = pData.CombLongPosition.ToString();
                                }
                                break;
                            case "CombShortPosition":
                                {
                                    quantity = pData.CombShortPosition.ToString();
                                }
                                break;
                            default:
                                {
                                    quantity = "0";
                                }
                                break;
                        }

                        if (!string.IsNullOrEmpty(quantity))
                        {
                            if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.DoubleClick)
                            {
                                string price = "0";
                                SendOpenWidget(pData.Symbol, gobalSetting.OrderBoxType, price, quantity, pData.BrokerID, pData.AccountID, pData.Exchange, pData.SymbolType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }
        #endregion
        #endregion

        #region 保存页面设置
        /// <summary>
        /// Mirrors horizontal scrolling of the main grid onto the summary grid so totals stay under
        /// their matching columns; vertical-only scroll changes are ignored.
        /// </summary>
        private void ScrollViewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (e.HorizontalChange != 0)
                    scrollViewer2.ScrollToHorizontalOffset(e.HorizontalOffset); //滚动Scrollviewer2横坐标的偏移值
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Searches depth-first for the first ScrollViewer under element; the loop condition stops
        /// at the first hit. Returns null for a null element or when no ScrollViewer is found.
        /// </summary>
        public ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;
            ScrollViewer ret = null;
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && ret == null; i++)
                {
                    if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                    {
                        ret = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                    }
                    else
                    {
                        ret = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            return ret;
        }

        /// <summary>
        /// Opens the technical chart for the clicked row's symbol, or for the selected position's
        /// symbol when the click was not on a row; an empty symbol opens nothing.
        /// </summary>
        private void OpenTechChartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var symbol = "";
                FrameworkElement fe = e.OriginalSource as FrameworkElement;
                PositionViewData _changingData = fe != null ? fe.DataContext as PositionViewData : null;
                if (_changingData != null)
                {
                    symbol = _changingData.Symbol;
                }
                else
                {
                    if (viewModel.SelectedPosition != null)
                    {
                        symbol = viewModel.SelectedPosition.Symbol;
                    }
                }
                if (!String.IsNullOrEmpty(symbol))
                {
                    SendOpenWidget(symbol, MenuGroupItems.TechChartView);
                    return;
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Uses the same symbol lookup as the technical chart handler but opens the TV chart
        /// widget.
        /// </summary>
        private void OpenTVChartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var symbol = "";
                FrameworkElement fe = e.OriginalSource as FrameworkElement;
                PositionViewData _changingData = fe != null ? fe.DataContext as PositionViewData : null;
                if (_changingData != null)
                {
                    symbol = _changingData.Symbol;
                }
                else
                {
                    if (viewModel.SelectedPosition != null)
                    {
                        symbol = viewModel.SelectedPosition.Symbol;
                    }
                }
                if (!String.IsNullOrEmpty(symbol))
                {
                    SendOpenWidget(symbol, MenuGroupItems.TVChartView);
                    return;
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 同步合计行的列顺序，并保存列设置
        /// </summary>
        private void PART_DefaultPositionViewDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Columns are paired by their index in each grid's Columns collection, so both
                // grids need the same columns in the same order. After every DisplayIndex is
                // copied, the new layout is saved.
                for (int i = 0; i < PART_DefaultPositionViewDataGrid.Columns.Count; i++)
                { 
                    var displayIndex = PART_DefaultPositionViewDataGrid.Columns[i].DisplayIndex;
                    PART_DefaultPositionViewDataGridSum.Columns[i].DisplayIndex = displayIndex;
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void PART_DefaultPositionViewDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
        }

        public void SetOrderBoxClickType()
        {
            try
            {
                // Sets each row's Cursor to a hand in single-click mode and an arrow otherwise, as
                // a hint that one click opens an order box. Only rows in the view at call time are
                // updated.
                foreach (PositionViewData item in viewModel.DefaultPositionView.ItemsSource)
                {
                    if (gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.SingleClick)
                        item.Cursor = System.Windows.Input.Cursors.Hand;
                    else
                        item.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion    #region 保存页面设置

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Scrolls the main grid back to its left edge; the summary grid follows through
                // ScrollViewer1_ScrollChanged.
                if (scrollViewer1 != null)
                {
                    scrollViewer1.ScrollToHorizontalOffset(0);
                }
            }
            catch(Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Manual refresh that calls ReloadPosition with the same true argument used after
                // a clear broadcast.
                viewModel.ReloadPosition(true);
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }
        #region 新行权
        /// <summary>
        /// Opens the CombatFlash widget for the clicked row or, failing that, the selected
        /// position, with price and quantity "0".
        /// </summary>
        private void OpenCombatFlashButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement fe = e.OriginalSource as FrameworkElement;
                if (fe != null)
                {
                    PositionViewData _changingData = fe.DataContext as PositionViewData;
                    if (_changingData != null)
                    {
                        SendOpenWidget(_changingData.Symbol, MenuGroupItems.CombatFlash, "0", "0", _changingData.BrokerID, _changingData.AccountID, _changingData.Exchange, _changingData.SymbolType);
                        return;
                    }
                }
                if (viewModel.SelectedPosition != null)
                {
                    SendOpenWidget(viewModel.SelectedPosition.Symbol, MenuGroupItems.CombatFlash, "0", "0", viewModel.SelectedPosition.BrokerID, viewModel.SelectedPosition.AccountID, viewModel.SelectedPosition.Exchange, viewModel.SelectedPosition.SymbolType);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        #endregion

        #region 综合仓位
        /// <summary>
        /// Opens the assemble-settings window as a modal over the host window, passing the current
        /// items source; nothing opens while the source is null.
        /// </summary>
        private void PositionAssembleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 检查数据源是否为空
                if (viewModel.defaultPositionView.ItemsSource != null)
                {
                    var win = new PositionAssembleSettingView(this, viewModel.defaultPositionView.ItemsSource);
                    var pw = Window.GetWindow(this);
                    win.Owner = pw;
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 行权
        /// <summary>
        /// Opens ExerciseWindow only when the row held in the image's Tag has CanExerciseQty above
        /// zero. At zero or below, it logs a warning and shows a one-button notice instead.
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var basePositionViewData = (sender as Image).Tag as PositionViewData;

                if (basePositionViewData.CanExerciseQty > 0)
                {
                    ExerciseWindow exerciseWindow = new ExerciseWindow(basePositionViewData,viewModel.defaultPositionView);

                    exerciseWindow.ShowDialog();
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, this, "[Image_MouseLeftButtonUp_positive] 可行权数量不足 Symbol=" + basePositionViewData.Symbol + " CanExerciseQty=" + basePositionViewData.CanExerciseQty);
                    var win = Window.GetWindow(this);
                    var DialogWin = new TCoreAPI.DialogWindow(false)
                    {
                        Owner = win
                    };
                    DialogWin.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                    DialogWin.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    DialogWin.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Never opens the exercise window: it always logs a warning and shows the same one-button
        /// notice.
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var basePositionViewData = (sender as Image).Tag as PositionViewData;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warning, this, "[Image_MouseLeftButtonUp_negative] 可行权数量不足 Symbol=" + basePositionViewData.Symbol + " CanExerciseQty=" + basePositionViewData.CanExerciseQty);
                var win = Window.GetWindow(this);
                var DialogWin = new TCoreAPI.DialogWindow(false)
                {
                    Owner = win
                };
                DialogWin.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                DialogWin.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                DialogWin.ShowDialog();
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
        #region 自平仓

        /// <summary>
        /// Self-close is enabled only when a position is selected and its symbol starts with one of
        /// the four listed prefixes; a null selection or any other symbol disables the button.
        /// </summary>
        private void PART_DefaultPositionViewDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (viewModel.SelectedPosition != null)
                    if (viewModel.SelectedPosition.Symbol.StartsWith("TC.O.SHFE") || viewModel.SelectedPosition.Symbol.StartsWith("TC.O.DCE") || viewModel.SelectedPosition.Symbol.StartsWith("TC.O.INE") || viewModel.SelectedPosition.Symbol.StartsWith("TC.O.GFEX"))
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SelfCloseButton.IsEnabled = true;
                        }));
                    else
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SelfCloseButton.IsEnabled = false;
                        }));
                else
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SelfCloseButton.IsEnabled = false;
                    }));
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the self-close dialog for the selected position, owned by the application's main
        /// window; nothing happens without a selection.
        /// </summary>
        private void SelfCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel.SelectedPosition != null)
                {
                    var win = new SelfCloseWindow(viewModel.SelectedPosition, 0) { Owner = Application.Current.MainWindow };
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewers are looked up once and cached. The handler is removed before it
            // is added, so repeated Loaded events never attach ScrollViewer1_ScrollChanged twice,
            // and it is attached only when both viewers were found.
            try
            {
                if (scrollViewer1 == null)
                    scrollViewer1 = GetScrollViewer(PART_DefaultPositionViewDataGrid);
                if (scrollViewer2 == null)
                    scrollViewer2 = GetScrollViewer(PART_DefaultPositionViewDataGridSum);

                if (scrollViewer1 != null && scrollViewer2 != null)
                {
                    scrollViewer1.ScrollChanged -= ScrollViewer1_ScrollChanged;
                    scrollViewer1.ScrollChanged += ScrollViewer1_ScrollChanged;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        // 改变列的隐藏显示
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            // Applies the static ColumnSettingWindow.colDatas to text and template columns,
            // matching header text against each entry's Name and using its Check flag. Other
            // column types and headerless columns are skipped, and the result is saved afterwards.
            try
            {
                foreach (var column in datagrid.Columns)
                {
                    // 根据不同类型列来改变
                    var tempColumn = column as DataGridTextColumn;
                    if (tempColumn != null && tempColumn.Header != null)
                    {
                        // 用记录数据来赋值
                        foreach (var data in ColumnSettingWindow.colDatas)
                        {
                            if (tempColumn.Header.ToString() == data.Name)
                            {
                                tempColumn.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        continue;
                    }

                    var tempColumn2 = column as DataGridTemplateColumn;
                    if (tempColumn2 != null && tempColumn2.Header != null)
                    {
                        // 用记录数据来赋值
                        foreach (var data in ColumnSettingWindow.colDatas)
                        {
                            if (tempColumn2.Header.ToString() == data.Name)
                            {
                                tempColumn2.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        continue;
                    }
                }

                // 记录是否显示
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SaveColumnSetting()
        {
            // Writes two comma lists in Columns-collection order: visibility as 1/0, and each
            // column's DisplayIndex. Example: three columns with the second hidden and the first
            // two swapped give "1,0,1" and "1,0,2". Only text and template columns add entries, so
            // any other column type shifts the positions of the entries after it.
            // PositionModule_UserColumnSetting is not written here.
            try
            {
                // 记录是否显示
                List<int> tempVisInt = new List<int>();
                // 记录索引
                List<int> tempIndexInt = new List<int>();

                // 用字符串来记录是否显示
                foreach (var column in PART_DefaultPositionViewDataGrid.Columns)
                {
                    var tempcolumn = column as DataGridTextColumn;
                    if (tempcolumn != null)
                    {
                        tempVisInt.Add(tempcolumn.Visibility == Visibility.Visible ? 1 : 0);
                        tempIndexInt.Add(tempcolumn.DisplayIndex);
                    }
                    else
                    {
                        var tempcolumn2 = column as DataGridTemplateColumn;
                        if (tempcolumn2 != null)
                        {
                            tempVisInt.Add(tempcolumn2.Visibility == Visibility.Visible ? 1 : 0);
                            tempIndexInt.Add(tempcolumn2.DisplayIndex);
                        }
                    }
                }

                var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(Session, "PositionModule_ColumnVisible", string.Join(",", tempVisInt.ToArray()), iniPath);
                TCoreAPI.Util.WriteString(Session, "PositionModule_ColumnIndex", string.Join(",", tempIndexInt.ToArray()), iniPath);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 初始化列的隐藏显示
        private void RestoreColumnSetting()
        {
            // The display-index handler stays detached for the whole restore, so the moves below
            // do not trigger a save of a half-restored order. It is reattached at the end even if
            // restoring fails.
            PART_DefaultPositionViewDataGrid.ColumnDisplayIndexChanged -= PART_DefaultPositionViewDataGrid_ColumnDisplayIndexChanged;

            try
            {
                var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                // 优先使用用户改变过的自定义设置（按列名记录）
                string userConfig = TCoreAPI.Util.ReadString(Session, "PositionModule_UserColumnSetting", "", iniPath, "utf-8", 10 * 1024);

                // A non-empty PositionModule_UserColumnSetting entry decides visibility. Otherwise
                // the ini's positional list is used, then the application's common property. The
                // order list is always read the same way: ini first, then the common property.
                string visibleStr = "";
                if (string.IsNullOrEmpty(userConfig))
                {
                    visibleStr = TCoreAPI.Util.ReadString(Session, "PositionModule_ColumnVisible", "", iniPath);
                    if (Utility.IsNullOrEmpty(visibleStr))
                    {
                        visibleStr = I4Framework.Func.GetAppCommonProperty("PositionModule_ColumnVisible", "").ToString();
                    }
                }
                string indexStr = TCoreAPI.Util.ReadString(Session, "PositionModule_ColumnIndex", "", iniPath);
                if (Utility.IsNullOrEmpty(indexStr))
                {
                    indexStr = I4Framework.Func.GetAppCommonProperty("PositionModule_ColumnIndex", "").ToString();
                }

                // 如果存在按列名的用户设置，优先应用可见性
                if (!string.IsNullOrEmpty(userConfig))
                {
                    // The by-name format is "Header:True,Header:False". Each pair splits on its
                    // first colon only, and the value counts as visible when it equals True
                    // ignoring case; a repeated header keeps its last value. Malformed pairs are
                    // skipped, and columns that are not named keep their current visibility.
                    var pairs = userConfig.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var map = new Dictionary<string, bool>(StringComparer.Ordinal);
                    foreach (var p in pairs)
                    {
                        var kv = p.Split(new[] { ':' }, 2);
                        if (kv.Length == 2)
                        {
                            var name = kv[0];
                            var vis = kv[1].Equals("True", StringComparison.OrdinalIgnoreCase);
                            map[name] = vis;
                        }
                    }

                    // 应用到当前列上
                    foreach (var col in PART_DefaultPositionViewDataGrid.Columns)
                    {
                        string header = string.Empty;
                        var textColumn = col as DataGridTextColumn;
                        DataGridTemplateColumn templateColumn = null;
                        if (textColumn != null) header = textColumn.Header?.ToString() ?? string.Empty;
                        else
                        {
                            templateColumn = col as DataGridTemplateColumn;
                            if (templateColumn != null) header = templateColumn.Header?.ToString() ?? string.Empty;
                        }

                        if (!string.IsNullOrEmpty(header) && map.TryGetValue(header, out var visible))
                        {
                            if (textColumn != null) textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            else if (templateColumn != null) templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
                else
                {   // 否则如果有老的逗号列表，按旧的索引/可见性方式恢复
                    // Legacy positional format: missing trailing entries are padded with "0", so
                    // columns added after the list was saved start hidden, and only an exact "0"
                    // hides a column. Example: "1,0" on a four-column grid shows column 0 and
                    // hides columns 1 to 3.
                    if (!string.IsNullOrEmpty(visibleStr))
                    {
                        var visArr = new List<string>(visibleStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                        if (visArr.Count < PART_DefaultPositionViewDataGrid.Columns.Count)
                        {
                            for (int j = visArr.Count; j < PART_DefaultPositionViewDataGrid.Columns.Count; j++)
                                visArr.Add("0");
                        }
                        for (int i = 0; i < PART_DefaultPositionViewDataGrid.Columns.Count; i++)
                        {
                            var column = PART_DefaultPositionViewDataGrid.Columns[i];
                            bool visible = true;
                            if (visArr.Count > i && visArr[i] == "0")
                                visible = false;

                            var tempcolumn = column as DataGridTextColumn;
                            if (tempcolumn != null)
                                tempcolumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            else
                            {
                                var tempcolumn2 = column as DataGridTemplateColumn;
                                if (tempcolumn2 != null)
                                    tempcolumn2.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }

                // 恢复列顺序（CSV索引）
                if (!string.IsNullOrEmpty(indexStr))
                {
                    // Entry p of the list is the DisplayIndex saved for column p, and savedOrder
                    // inverts that into display position → column. Example: "2,0,1" gives
                    // savedOrder [1,2,0], so the loop places column 1 at 0, column 2 at 1 and
                    // column 0 at 2, reproducing the saved layout. Unparsable or out-of-range
                    // entries are skipped.
                    var csvArr = indexStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int csvCount = Math.Max(csvArr.Length, PART_DefaultPositionViewDataGrid.Columns.Count);
                    // originalIndex -> saved position (or -1)
                    int[] savedOrder = Enumerable.Repeat(-1, csvCount).ToArray();
                    for (int p = 0; p < csvArr.Length; p++)
                    {
                        if (int.TryParse(csvArr[p], out int origIdx) && origIdx >= 0 && origIdx < csvCount)
                            savedOrder[origIdx] = p;
                    }

                    // 根据保存的顺序重排列
                    for (int desiredPos = 0; desiredPos < csvCount; desiredPos++)
                    {
                        // Positions are filled from 0 upward. Moving a column to desiredPos only
                        // shifts columns at or after that position, so those already placed stay
                        // put. Each move is applied to both grids, and a move that throws is
                        // skipped.
                        int origIndex = savedOrder[desiredPos];
                        if (origIndex >= 0 && origIndex < PART_DefaultPositionViewDataGrid.Columns.Count)
                        {
                            try
                            {
                                PART_DefaultPositionViewDataGrid.Columns[origIndex].DisplayIndex = desiredPos;
                                PART_DefaultPositionViewDataGridSum.Columns[origIndex].DisplayIndex = desiredPos;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            PART_DefaultPositionViewDataGrid.ColumnDisplayIndexChanged += PART_DefaultPositionViewDataGrid_ColumnDisplayIndexChanged;
        }

        // 还原默认列的隐藏显示
        public void RestoreColumnDefault()
        {
            // Resets the main and summary grids to the application's default layout and saves it.
            // Visibility is reset only when the current order string differs from the default one;
            // when the two are equal, the current visibility is kept.
            PART_DefaultPositionViewDataGrid.ColumnDisplayIndexChanged -= PART_DefaultPositionViewDataGrid_ColumnDisplayIndexChanged;

            try
            {
                string indexDefault = I4Framework.Func.GetAppCommonDefaultProperty("PositionModule_ColumnIndex", "").ToString();
                var iniPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";

                string indexCurrent = TCoreAPI.Util.ReadString(Session, "PositionModule_ColumnIndex", "", iniPath);
                if (Utility.IsNullOrEmpty(indexCurrent))
                    indexCurrent = I4Framework.Func.GetAppCommonProperty("PositionModule_ColumnIndex", "").ToString();

                if (indexCurrent != indexDefault)
                {
                    // With a default visibility list, missing entries are padded with "0" and only
                    // an exact "1" shows a column. That is stricter than RestoreColumnSetting,
                    // which hides only on "0". Columns that are neither text nor template columns
                    // are set through a reflected Visibility property. An empty default list makes
                    // every column visible.
                    string visibleDefault = I4Framework.Func.GetAppCommonDefaultProperty("PositionModule_ColumnVisible", "").ToString();
                    if (!string.IsNullOrEmpty(visibleDefault))
                    {
                        var visArrList = visibleDefault.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (visArrList.Count < PART_DefaultPositionViewDataGrid.Columns.Count)
                        {
                            for (int j = visArrList.Count; j < PART_DefaultPositionViewDataGrid.Columns.Count; j++)
                                visArrList.Add("0");
                        }
                        for (int i = 0; i < PART_DefaultPositionViewDataGrid.Columns.Count; i++)
                        {
                            var column = PART_DefaultPositionViewDataGrid.Columns[i];
                            bool visible = false;
                            if (visArrList.Count > i && visArrList[i] == "1")
                                visible = true;

                            var tempcolumn = column as DataGridTextColumn;
                            if (tempcolumn != null)
                                tempcolumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            else
                            {
                                var tempcolumn2 = column as DataGridTemplateColumn;
                                if (tempcolumn2 != null)
                                    tempcolumn2.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                                else
                                {
                                    try
                                    {
                                        column.GetType().GetProperty("Visibility")?.SetValue(column, visible ? Visibility.Visible : Visibility.Collapsed);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var column in PART_DefaultPositionViewDataGrid.Columns)
                        {
                            var tempcolumn = column as DataGridTextColumn;
                            if (tempcolumn != null)
                                tempcolumn.Visibility = Visibility.Visible;
                            else
                            {
                                var tempcolumn2 = column as DataGridTemplateColumn;
                                if (tempcolumn2 != null)
                                    tempcolumn2.Visibility = Visibility.Visible;
                                else
                                {
                                    try
                                    {
                                        column.GetType().GetProperty("Visibility")?.SetValue(column, Visibility.Visible);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                // 还原列顺序（CSV 索引）
                string indexDefaultColumn = I4Framework.Func.GetAppCommonDefaultProperty("PositionModule_DetailColumnIndex", "").ToString();
                // The order comes from the default PositionModule_DetailColumnIndex property and
                // is applied with the same inversion as RestoreColumnSetting. When that property
                // is empty, every column goes back to its collection index in both grids.
                if (!string.IsNullOrEmpty(indexDefaultColumn))
                {
                    var csvArr = indexDefaultColumn.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int csvCount = Math.Max(csvArr.Length, PART_DefaultPositionViewDataGrid.Columns.Count);
                    int[] savedOrder = Enumerable.Repeat(-1, csvCount).ToArray();
                    for (int p = 0; p < csvArr.Length; p++)
                    {
                        if (int.TryParse(csvArr[p], out int origIdx) && origIdx >= 0 && origIdx < csvCount)
                            savedOrder[origIdx] = p;
                    }

                    for (int desiredPos = 0; desiredPos < csvCount; desiredPos++)
                    {
                        int origIndex = savedOrder[desiredPos];
                        if (origIndex >= 0 && origIndex < PART_DefaultPositionViewDataGrid.Columns.Count)
                        {
                            try
                            {
                                PART_DefaultPositionViewDataGrid.Columns[origIndex].DisplayIndex = desiredPos;
                                PART_DefaultPositionViewDataGridSum.Columns[origIndex].DisplayIndex = desiredPos;
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < PART_DefaultPositionViewDataGrid.Columns.Count; i++)
                    {
                        try
                        {
                            PART_DefaultPositionViewDataGrid.Columns[i].DisplayIndex = i;
                            PART_DefaultPositionViewDataGridSum.Columns[i].DisplayIndex = i;
                        }
                        catch { }
                    }
                }

                // Saving writes the reset layout into the ini's positional lists.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Reattached after the try block, so column moves are tracked again even if the reset
            // failed.
            PART_DefaultPositionViewDataGrid.ColumnDisplayIndexChanged += PART_DefaultPositionViewDataGrid_ColumnDisplayIndexChanged;
        }
        #endregion
        #endregion DataGrid响应
    }
}
