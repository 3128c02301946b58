/*
 * A WPF user control that shows spread, position-transfer, order, fill and sliced (algorithm)
 * reports in tabbed DataGrids, each bound to a collection of the view model held in its
 * DataContext. The constructor links the view and the view model and binds the grids. It then
 * hides or shows tabs by permission, restores column layout from an ini file and registers for
 * framework messages. Cancel and select-all buttons act on the collection chosen by m_type, which
 * mirrors the selected tab, and send report IDs to the view model in one CancelReport call. A
 * column dialog for one grid sends a framework message; that grid's visibility is changed, all
 * three grids are saved to the ini file, and a shared message makes every registered view reload
 * the file. The host stores the selected tab and row split through GetSettingString and
 * SetSettingString, and calls Dispose to release the view model's service and all message
 * registrations.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using TCoreAPI;

namespace SpreadReportModule.Views
{
    /// <summary>
    /// SpreadReportView.xaml 的交互逻辑
    /// </summary>
    public partial class SpreadReportView : UserControl,
        IMasterWidget
    {
        private static readonly ICommonLogs commonLogs = SpreadReportModule.CommonLogs;
        /// <summary>
        /// 服务ID
        /// </summary>
        public string ServiceGUID { get; } = Guid.NewGuid().ToString();

        private IMdiWindow _mdiWindow;
        private Guid _channel = Guid.Empty;

        /// <summary>
        /// Read from the DataContext in the constructor, so it is null while InitializeComponent
        /// runs; TabControl_SelectionChanged checks for that case before touching it.
        /// </summary>
        private global::SpreadReportModule.ViewModels.SpreadReportViewModel viewModel;
        private IEventPlatformFactory eventPlatformFactory;
        private IGobalSetting _gobalSetting;

        /// <summary>
        /// Index of the selected tab, kept equal to tabControl.SelectedIndex. The cancel and
        /// select-all handlers read it: 0 uses spreadReportDatas, 1 transReportDatas and 2
        /// slicedReportDatas. Any other value makes them collect nothing.
        /// </summary>
        public int m_type = 0;
        /// <summary>
        /// Column-setting dialogs kept per grid, so a dialog that is still loaded is reused and
        /// given this view again rather than built anew.
        /// </summary>
        public ColumnSettingWindow win_spread;
        public ColumnSettingWindow win_order;
        public ColumnSettingWindow win_fill;

        /// <summary>
        /// Ini file that holds column visibility and order for the spread, order and fill grids.
        /// The path is joined by plain concatenation, so it relies on Prop.AppRootPath ending with
        /// a separator.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + @"UserSetting.ini";

        public SpreadReportView(IEventPlatformFactory eventPlatformFactory)
        {
            // Must run first: it creates the named grids, tab items and columns used below, and
            // the DataContext read on the next line.
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            this._gobalSetting = SpreadReportModule.GobalSetting;

            // If the DataContext is not a SpreadReportViewModel, the as-cast yields null and the
            // next line throws, so the control cannot be built without that view model.
            viewModel = this.DataContext as global::SpreadReportModule.ViewModels.SpreadReportViewModel;
            // The back reference is assigned before SetService, so anything SetService starts can
            // already reach this view.
            viewModel.view = this;
            viewModel.SetService();

            // Each grid shows one view model collection; the cancel handlers later iterate these
            // same collections, not the grids' Items.
            datagrid_spread.ItemsSource = viewModel.spreadReportDatas;
            datagrid_trans.ItemsSource = viewModel.transReportDatas;
            datagrid_order.ItemsSource = viewModel.executionReportDatas;
            datagrid_fill.ItemsSource = viewModel.fillReportDatas;
            datagrid_sliced.ItemsSource = viewModel.slicedReportDatas;

            // Each header is looked up by resource key, with the Chinese text passed along as the
            // default for that key.
            tabItem_spread.Header = I4Framework.Func.GetResource("SpreadReportModule.SpreadReport", "价差回报").ToString();
            tabItem_trans.Header = I4Framework.Func.GetResource("SpreadReportModule.PositionTransReport", "移仓回报").ToString();
            tabItem_order.Header = I4Framework.Func.GetResource("SpreadReportModule.OrderReport", "未成交回报").ToString();
            tabItem_fill.Header = I4Framework.Func.GetResource("SpreadReportModule.FilledReport", "已成交回报").ToString();

            col_TotalQty.Header = I4Framework.Func.GetResource("SpreadReportModule.TotalQty", "总手数").ToString();
            col_QtyPerCopy.Header = I4Framework.Func.GetResource("SpreadReportModule.QtyPerCopy", "每份报单手数").ToString();
            col_CopyProgress.Header = I4Framework.Func.GetResource("SpreadReportModule.CopyProgress", "份数进度").ToString();
            col_CumQty.Header = I4Framework.Func.GetResource("SpreadReportModule.CumQty", "成交数量").ToString();

            tabItem_sliced.Header = I4Framework.Func.GetResource("SpreadReportModule.SlicedReport", "算法回报").ToString();
            col_TriggeredPrice.Header = I4Framework.Func.GetResource("SpreadReportModule.TriggeredPrice", "触发均价").ToString();
            col_LastTriggeredPrice.Header = I4Framework.Func.GetResource("SpreadReportModule.LastTriggeredPrice", "最新触发价").ToString();

            //没有移仓回报权限则不显示移仓回报
            if (_gobalSetting.GetWidgetPermission("PositionTransView") != "1")
            {
                // Any permission value other than "1", including an empty one, hides the
                // position-transfer tab.
                tabItem_trans.Visibility = Visibility.Collapsed;
            }

            // The sliced tab is shown when either the app-wide flag, read with default "0", or the
            // widget permission equals "1"; otherwise it keeps the visibility set in markup.
            if ((I4Framework.Func.GetAppGlobalPermanentData("EnableSlicedReport", "0") == "1") || (_gobalSetting.GetWidgetPermission("SlicedReport") == "1"))
            {
                tabItem_sliced.Visibility = Visibility.Visible;
            }

            // Runs before the message registrations below, so the saved layout is applied before
            // any column-change message can arrive.
            RestoreColumnSetting();

            // The three per-grid message names carry this instance's hash code as a suffix, so a
            // column change aimed at one open view is handled only by the view whose name matches.
            I4Framework.Func.RegisterMessage(this,
                "SpreadReportModule_ChangeColumnShowHide_Spread" + this.GetHashCode().ToString());
            I4Framework.Func.RegisterMessage(this,
                "SpreadReportModule_ChangeColumnShowHide_Order" + this.GetHashCode().ToString());
            I4Framework.Func.RegisterMessage(this,
                "SpreadReportModule_ChangeColumnShowHide_Fill" + this.GetHashCode().ToString());
            // This name has no suffix, so every registered view receives it; OnFrameworkMessageEx
            // broadcasts it after any grid's columns change so all views reload the shared ini
            // file.
            I4Framework.Func.RegisterMessage(this,
                "SpreadReportModule_RestoreColumnSetting");
        }

        /// <summary>
        /// 序列化Tab当前状态
        /// </summary>
        /// <returns></returns>
        string IMasterWidget.GetSettingString()
        {
            // Builds a one-line JSON object from m_type and the ratio of the two grid rows'
            // rendered heights. With a top row of 300 and a bottom row of 150 the result is
            // {"SelectedTabIndex":"1","GridRowHeightRatio":"2"} when the second tab is selected.
            // Any exception returns an empty string instead.
            try
            {
                JObject jsonobject = new JObject();
                jsonobject["SelectedTabIndex"] = m_type.ToString();

                //保存JsonObject成字符串
                double height1 = grid.RowDefinitions[0].ActualHeight;
                double height2 = grid.RowDefinitions[1].ActualHeight;
                // A zero bottom row would make the division give infinity or NaN, so int.MaxValue
                // is written as a marker that SetSettingString turns back into a hidden bottom
                // row.
                if (height2 != 0)
                {
                    // The ratio is formatted with the current culture, which double.TryParse in
                    // SetSettingString also uses, so the two match while the culture stays the
                    // same.
                    jsonobject["GridRowHeightRatio"] = (height1 / height2).ToString();
                }
                else
                {
                    jsonobject["GridRowHeightRatio"] = int.MaxValue.ToString();
                }

                // Formatting.None keeps the string on one line with no indentation.
                return jsonobject.ToString(Formatting.None);
            }
            catch (Exception)
            {
            }

            //失败返回空字符串
            return "";
        }

        /// <summary>
        /// 根据传入的序列化字符串重设Tab 状态
        /// </summary>
        /// <param name="setting"></param>
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                // Null or empty input leaves the tab and row heights as they are. Text that is not
                // a JSON object fails either in DeserializeObject or when indexing a null
                // jsonobject, and the empty catch swallows both.
                if (string.IsNullOrEmpty(setting))
                {
                    return;
                }

                //反序列化序列化Tab当前状态
                JObject jsonobject = JsonConvert.DeserializeObject(setting) as JObject;
                // TryParse writes straight into m_type, so a non-numeric value still sets m_type
                // to 0 even though the tab is not changed. The tab switch is queued on the
                // dispatcher, so it runs after this call returns, not during it.
                if (jsonobject["SelectedTabIndex"] != null && int.TryParse(jsonobject["SelectedTabIndex"].ToString(), out m_type))
                {
                    // 执行延时调用
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            tabControl.SelectedIndex = m_type;
                        }));
                }

                if (jsonobject["GridRowHeightRatio"] != null)
                {
                    // Parsed with the current culture; an unparsable ratio leaves both row heights
                    // untouched.
                    if (double.TryParse(jsonobject["GridRowHeightRatio"].ToString(), out double ratio))
                    {
                        // The int.MaxValue marker from GetSettingString gives the top row all
                        // space and the bottom row a zero star share, so the bottom row gets no
                        // height.
                        if (ratio == int.MaxValue)
                        {
                            // 执行延时调用
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                                    grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
                                }));
                        }
                        else
                        {
                            // 执行延时调用
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    // The top row gets ratio star units and the bottom row one, so
                                    // a saved ratio of 2 gives the top row two thirds of the
                                    // height and the bottom row one third.
                                    grid.RowDefinitions[0].Height = new GridLength(ratio, GridUnitType.Star);
                                    grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                                }));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                // Both steps share one try, so an exception from UnSetService is logged and the
                // message registrations are then left in place.
                viewModel.UnSetService();

                Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// _channel starts as Guid.Empty and this class never assigns it again, so this returns
        /// Guid.Empty.
        /// </summary>
        public Guid GetChannelId()
        {
            return _channel;
        }

        public void SetChannelId(Guid guid)
        {

        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            // Stores the host window handed in by the framework; the MdiWindow property below
            // returns it.
            _mdiWindow = mdiWindow;
        }

        public IMdiWindow MdiWindow
        {
            get
            {
                return _mdiWindow;
            }
        }

        /// <summary>
        /// Shared by the report grids. It mirrors the grid's selection into the view model and then
        /// asks the view model to filter on it.
        /// </summary>
        private void datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dg = sender as DataGrid;

            // Cleared first, so a deselect, where SelectedItem is null, leaves SelectedReportData
            // null and not the previous row.
            viewModel.SelectedReportData = null;
            if (dg.SelectedItem != null)
            {
                // A hard cast, so a grid whose items are not ReportData throws here.
                viewModel.SelectedReportData = (ReportData)dg.SelectedItem;
            }

            // SetFilter runs on a new thread for every selection change, so it does not block the
            // UI thread, and several filter calls can overlap when the selection changes quickly.
            new Thread(() =>
            {
                viewModel.SetFilter();
            }).Start();
        }

        /// <summary>
        /// Clears the selection when the mouse is released over empty grid space, meaning anywhere
        /// that is neither inside a cell nor on a column header.
        /// </summary>
        private void datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dg = sender as DataGrid;

                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Climbs the visual tree from the element actually clicked (a TextBlock, border
                // and so on) until it reaches a cell or a header, or runs out of parents.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                //只有在空白处,才把DataGrid的SelectedIndex设置成-1
                if (dep == null)
                {
                    // Setting SelectedIndex to -1 raises SelectionChanged, which clears
                    // SelectedReportData through datagrid_SelectionChanged.
                    dg.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Gives click-to-toggle selection: a second left press on the row that is already selected
        /// deselects it. It works in the preview phase so it can stop the grid from handling the
        /// press itself.
        /// </summary>
        private void datagrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dg = sender as DataGrid;

                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Same upward walk as in datagrid_MouseLeftButtonUp, looking for a cell or a
                // column header.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                //只有左键单击时,如果原对像是DataGridCell,源对像可能是点中已选项,这时要取消选择
                if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    // Presses in the first two displayed columns are not treated as deselects and
                    // go to the grid or the cell content as usual. This test uses DisplayIndex, so
                    // it follows whatever columns the user has dragged into those positions.
                    if (cell.Column.DisplayIndex == 0 || cell.Column.DisplayIndex == 1) { return; }
                    if (dg.SelectedItem != null)
                    {
                        // Continues from the cell up to its row container to learn which item was
                        // pressed.
                        while ((dep != null) && !(dep is DataGridRow))
                        {
                            //表格行
                            dep = VisualTreeHelper.GetParent(dep);
                        }
                        DataGridRow row = dep as DataGridRow;

                        if (row != null)
                        {
                            // FindRowIndex returns -1 for a row the generator does not own;
                            // dg.Items[-1] then throws, and the catch below logs it.
                            int iRow = FindRowIndex(row);

                            var selectedItem = dg.Items[iRow] as ReportData;

                            // Compared by reference against the grid's current selection; a press
                            // on any other row is passed on, so the grid selects that row as
                            // usual.
                            if (dg.SelectedItem == selectedItem) // 已经选中
                            {
                                //取消选择
                                dg.SelectedIndex = -1;
                                // Marking the event handled stops the DataGrid from selecting the
                                // row again right after it was cleared.
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a row container back to its position in its owning grid's Items through the
        /// ItemContainerGenerator, which is -1 when the row is not one of its containers.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid; //获取行属于的数据表
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row); //获取行数
            return index;
        }

        /// <summary>
        /// Cancels every cancellable report with Side 2 in the collection picked by m_type, using
        /// one CancelReport call for the whole batch.
        /// </summary>
        private void btn_cancelSell_Click(object sender, RoutedEventArgs e)
        {
            List<String> spdreportid = new List<string>();
            // m_type 0 reads spreadReportDatas, 1 transReportDatas and 2 slicedReportDatas; for
            // any other tab the list stays empty and nothing is sent.
            if(m_type==0)
            {
                foreach (ReportData data in viewModel.spreadReportDatas)
                {
                    if (data.Side == 2 && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }else if (m_type == 1)
            {
                foreach (ReportData data in viewModel.transReportDatas)
                {
                    if (data.Side == 2 && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }
            else if (m_type == 2)
            {
                foreach (ReportData data in viewModel.slicedReportDatas)
                {
                    if (data.Side == 2 && data.CancelBtnEnable)
                    {
                        // A sliced row stands for several reports, so all IDs in AllSpdReportID
                        // are added instead of ReportID. The Contains check keeps an ID shared by
                        // two rows from being sent twice. For example, rows with {A,B} and {B,C}
                        // give A,B,C.
                        foreach (String valu in data.AllSpdReportID.ToList())
                        {
                            if (!spdreportid.Contains(valu))
                            {
                                spdreportid.Add(valu);
                            }
                        }
                    }
                }
            }
            
            // An empty list skips the view model call, so pressing the button with nothing to
            // cancel sends no request.
            if (spdreportid.Count > 0)
            {
                viewModel.CancelReport(spdreportid);
            }
        }

        /// <summary>
        /// Same collection choice and batching as btn_cancelSell_Click, but it picks rows whose
        /// Side is 1.
        /// </summary>
        private void btn_cancelBuy_Click(object sender, RoutedEventArgs e)
        {
            List<String> spdreportid = new List<string>();
            if (m_type == 0)
            {
                foreach (ReportData data in viewModel.spreadReportDatas)
                {
                    if (data.Side == 1 && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }else if (m_type == 1)
            {
                foreach (ReportData data in viewModel.transReportDatas)
                {
                    if (data.Side == 1 && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }
            else if (m_type == 2)
            {
                foreach (ReportData data in viewModel.slicedReportDatas)
                {
                    if (data.Side == 1 && data.CancelBtnEnable)
                    {
                        foreach (String valu in data.AllSpdReportID.ToList())
                        {
                            if (!spdreportid.Contains(valu))
                            {
                                spdreportid.Add(valu);
                            }
                        }
                    }
                }
            }
            //说明：撤单由原先的循环处理改为一次函数做处理，方便后台数据的批量处理，降低前后台之间的通讯次数，有报单的撤单一样处理
            if (spdreportid.Count > 0)
            {
                viewModel.CancelReport(spdreportid);
            }
        }

        /// <summary>
        /// Takes every row with CancelBtnEnable set, whatever its Side or check state, from the
        /// collection chosen by m_type.
        /// </summary>
        private void btn_cancelAll_Click(object sender, RoutedEventArgs e)
        {
            List<String> spdreportid = new List<string>();
            if (m_type == 0)
            {
                foreach (ReportData data in viewModel.spreadReportDatas)
                {
                    if (data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }else if (m_type == 1)
            {
                foreach (ReportData data in viewModel.transReportDatas)
                {
                    if (data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }
            else if (m_type == 2)
            {
                foreach (ReportData data in viewModel.slicedReportDatas)
                {
                    if (data.CancelBtnEnable)
                    {
                        foreach (String valu in data.AllSpdReportID.ToList())
                        {
                            if (!spdreportid.Contains(valu))
                            {
                                spdreportid.Add(valu);
                            }
                        }
                    }
                }
            }
            //说明：撤单由原先的循环处理改为一次函数做处理，方便后台数据的批量处理，降低前后台之间的通讯次数，有报单的撤单一样处理
            if (spdreportid.Count > 0)
            {
                viewModel.CancelReport(spdreportid);
            }
        }

        /// <summary>
        /// Takes only rows the user has ticked (IsChecked) that are also cancellable; sliced rows
        /// are expanded to their deduplicated AllSpdReportID values as in the other batch handlers.
        /// </summary>
        private void btn_cancelOrder_Click(object sender, RoutedEventArgs e)
        {
            List<String> spdreportid = new List<string>();
            if (m_type == 0)
            {
                foreach (ReportData data in viewModel.spreadReportDatas)
                {
                    if (data.IsChecked && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }else if (m_type == 1)
            {
                foreach (ReportData data in viewModel.transReportDatas)
                {
                    if (data.IsChecked && data.CancelBtnEnable)
                    {
                        spdreportid.Add(data.ReportID);
                    }
                }
            }
            else if (m_type == 2)
            {
                foreach (ReportData data in viewModel.slicedReportDatas)
                {
                    if (data.IsChecked && data.CancelBtnEnable)
                    {
                        foreach (String valu in data.AllSpdReportID.ToList())
                        {
                            if (!spdreportid.Contains(valu))
                            {
                                spdreportid.Add(valu);
                            }
                        }
                    }
                }
            }
            //说明：撤单由原先的循环处理改为一次函数做处理，方便后台数据的批量处理，降低前后台之间的通讯次数，有报单的撤单一样处理
            if (spdreportid.Count > 0)
            {
                viewModel.CancelReport(spdreportid);
            }
        }

        /// <summary>
        /// Copies the header checkbox state to every row of the collection chosen by m_type; the
        /// other collections keep their check states. The checkbox must have a definite value,
        /// because IsChecked.Value throws when it is null.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (m_type == 0)
            {
                foreach (ReportData data in viewModel.spreadReportDatas)
                {
                    data.IsChecked = checkbox.IsChecked.Value;
                }
            }else if (m_type == 1)
            {
                foreach (ReportData data in viewModel.transReportDatas)
                {
                    data.IsChecked = checkbox.IsChecked.Value;
                }
            }else if (m_type == 2)
            {
                foreach (ReportData data in viewModel.slicedReportDatas)
                {
                    data.IsChecked = checkbox.IsChecked.Value;
                }
            }
        }

        /// <summary>
        /// Per-row cancel button whose Tag holds the row's ReportData. It cancels just that row's
        /// ReportID through the same CancelReport call that the batch handlers use.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                ReportData data = btn.Tag as ReportData;
                if (data != null)
                {
                    List<String> spdreportid = new List<string>();
                    spdreportid.Add(data.ReportID);
                    viewModel.CancelReport(spdreportid);
                }
            }
        }

        /// <summary>
        /// Clicking a row's flash icon publishes an open-widget request on the order channel. The
        /// request names the spread flash order box and carries the row's Symbol and SpreadGuid,
        /// with SyncSymbol set.
        /// </summary>
        private void image_flash_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            if (image.Tag != null)
            {
                ReportData data = image.Tag as ReportData;
                if (data != null)
                {
                    OpenWidgetEventPlatformArgs eventArgs = new OpenWidgetEventPlatformArgs(this);
                    eventArgs.Symbol = data.Symbol;
                    eventArgs.Param = data.SpreadGuid;
                    eventArgs.Args = MenuGroupItems.SpreadFlashOrderBoxView;
                    eventArgs.SyncSymbol = true;
                    eventArgs.SetChannel(EventPlatformChannelEnum.Order);
                    eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                }
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            // Asks the view model to query the reports again; the grids refresh through their
            // bound collections.
            viewModel.QueryReport();
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Calls the view model's spread-report reset handler directly, as if that event had
            // been raised.
            viewModel._orderService_OnSpreadReportReset();
        }

        /// <summary>
        /// Reads tabControl.SelectedIndex instead of e, so the result depends only on the tab
        /// control's current state, whatever selection change raised the event.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps m_type in step with the tab, which every cancel and select-all handler depends
            // on.
            if (m_type != tabControl.SelectedIndex)
            {
                m_type = tabControl.SelectedIndex;
            }

            if (m_type == 0)
            {
                // This handler can run while InitializeComponent is still connecting named
                // elements, so each grid is checked for null. Only the spread, transfer and sliced
                // grids are switched here; the order and fill grids keep their state. Clearing
                // each grid's selection also clears SelectedReportData through
                // datagrid_SelectionChanged.
                if (datagrid_spread != null)
                {
                    datagrid_spread.Visibility = Visibility.Visible;
                    datagrid_spread.SelectedIndex = -1;
                }

                if (datagrid_trans != null)
                {
                    datagrid_trans.Visibility = Visibility.Collapsed;
                    datagrid_trans.SelectedIndex = -1;
                }
                if (datagrid_sliced != null)
                {
                    datagrid_sliced.Visibility = Visibility.Collapsed;
                    datagrid_sliced.SelectedIndex = -1;
                }
            }
            else if (m_type == 1)
            {
                if (datagrid_spread != null)
                {
                    datagrid_spread.Visibility = Visibility.Collapsed;
                    datagrid_spread.SelectedIndex = -1;
                }
                if (datagrid_trans != null)
                {
                    datagrid_trans.Visibility = Visibility.Visible;
                    datagrid_trans.SelectedIndex = -1;
                }
                if (datagrid_sliced != null)
                {
                    datagrid_sliced.Visibility = Visibility.Collapsed;
                    datagrid_sliced.SelectedIndex = -1;
                }
            }
            else if (m_type == 2)
            {
                if (datagrid_spread != null)
                {
                    datagrid_spread.Visibility = Visibility.Collapsed;
                    datagrid_spread.SelectedIndex = -1;
                }
                if (datagrid_trans != null)
                {
                    datagrid_trans.Visibility = Visibility.Collapsed;
                    datagrid_trans.SelectedIndex = -1;
                }
                if (datagrid_sliced != null)
                {
                    datagrid_sliced.Visibility = Visibility.Visible;
                    datagrid_sliced.SelectedIndex = -1;
                }
            }
            // viewModel is null when this fires during InitializeComponent, before the constructor
            // reads the DataContext.
            if (viewModel != null)
            {
                // Every row in all three cancellable collections is unticked, so checks from a tab
                // the user left cannot be cancelled by a later batch from the new tab. Cast and
                // ToList take a typed snapshot before the loop changes any row.
                foreach (ReportData item in viewModel.spreadReportDatas.Cast<ReportData>().ToList())
                {
                    item.IsChecked = false;
                }
                foreach (ReportData item in viewModel.transReportDatas.Cast<ReportData>().ToList())
                {
                    item.IsChecked = false;
                }
                foreach (ReportData item in viewModel.slicedReportDatas.Cast<ReportData>().ToList())
                {
                    item.IsChecked = false;
                }

                // Lets the view model recompute which buttons are enabled now that the tab and the
                // check states have changed; the argument is passed as given.
                viewModel.SetButtonEnableTimer(100);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking a row changes what the cancel-checked batch would send, so the view model is
            // asked to refresh button state.
            viewModel.SetButtonEnableTimer(100);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same refresh as CheckBox_Checked for the untick case.
            viewModel.SetButtonEnableTimer(100);
        }

        /// <summary>
        /// Framework message entry point for the four names registered in the constructor. The name
        /// arrives in Group; a null Group throws, and the empty catch discards that along with any
        /// other error.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Only the message name carrying this instance's hash code matches, so a column
                // dialog for another view's spread grid is ignored here.
                if (Group.ToString() == "SpreadReportModule_ChangeColumnShowHide_Spread" + this.GetHashCode().ToString())
                {
                    ModifyColumnSetting(datagrid_spread);
                    // After this grid is changed and all grids are saved, the shared restore
                    // message makes every registered view, this one included, reload the layout
                    // from the ini file.
                    Func.SendMessage(this, Define.MessageType.Custom, null,
                            "SpreadReportModule_RestoreColumnSetting");
                }
                else if (Group.ToString() == "SpreadReportModule_ChangeColumnShowHide_Order" + this.GetHashCode().ToString())
                {
                    ModifyColumnSetting(datagrid_order);
                    Func.SendMessage(this, Define.MessageType.Custom, null,
                            "SpreadReportModule_RestoreColumnSetting");
                }
                else if (Group.ToString() == "SpreadReportModule_ChangeColumnShowHide_Fill" + this.GetHashCode().ToString())
                {
                    ModifyColumnSetting(datagrid_fill);
                    Func.SendMessage(this, Define.MessageType.Custom, null,
                            "SpreadReportModule_RestoreColumnSetting");
                }
                else if (Group.ToString() == "SpreadReportModule_RestoreColumnSetting")
                {
                    // Received by every view; reloads visibility and order for the spread, order
                    // and fill grids from the shared ini file.
                    RestoreColumnSetting();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the choices in ColumnSettingWindow.colDatas to one grid. Each text or template
        /// column whose header text equals an entry's Name is shown when Check is true and
        /// collapsed otherwise. Columns without a header or without a matching entry keep their
        /// visibility. All three grids are then saved.
        /// </summary>
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            try
            {
                foreach (var col in datagrid.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        DataGridTextColumn textcol = col as DataGridTextColumn;
                        if (textcol == null || textcol.Header == null)
                        {
                            continue;
                        }

                        // colDatas is static on ColumnSettingWindow, so this reads whatever the
                        // last dialog left there and not data tied to this view.
                        foreach (var item in ColumnSettingWindow.colDatas)
                        {
                            if (textcol.Header.ToString() == item.Name)
                            {
                                // Check is compared with true, so a null Check collapses the
                                // column just as false does.
                                textcol.Visibility = item.Check == true ?
                                    Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                                
                        }
                    }
                    else if (col is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn templatecol = col as DataGridTemplateColumn;
                        if (templatecol == null || templatecol.Header == null)
                        {
                            continue;
                        }

                        foreach (var item in ColumnSettingWindow.colDatas)
                        {
                            if (templatecol.Header.ToString() == item.Name)
                            {
                                templatecol.Visibility = item.Check == true ?
                                    Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                                
                        }
                    }
                }
                // Saving after the loop writes the new visibility of this grid together with the
                // current state of the other two.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// For each of the spread, order and fill grids, writes two comma lists in Columns order:
        /// visibility as 1 or 0, and each column's DisplayIndex. Only text and template columns are
        /// listed, so any other column type is missing from both lists. For three columns where the
        /// second is hidden and dragged to the front, the lists are "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                #region 価差回報
                // 保存所有Column
                List<int> visible = new List<int>();
                List<int> index = new List<int>();
                foreach (var col in datagrid_spread.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        DataGridTextColumn textcol = col as DataGridTextColumn;
                        
                        visible.Add(textcol.Visibility == Visibility.Visible ? 1 : 0);
                        index.Add(textcol.DisplayIndex);
                    }
                    else if (col is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn templatecol = col as DataGridTemplateColumn;

                        visible.Add(templatecol.Visibility == Visibility.Visible ? 1 : 0);
                        index.Add(templatecol.DisplayIndex);
                    }
                }
                // Both lists go to the "SpreadReportModule" section of m_strFile, using the keys
                // that RestoreColumnSetting reads back.
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Spread", string.Join(",", visible.ToArray()), m_strFile, "utf-8");
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Spread", string.Join(",", index.ToArray()), m_strFile, "utf-8");
                #endregion
                #region 委託回報
                // 保存所有Column
                List<int> orderVisible = new List<int>();
                List<int> orderIndex = new List<int>();
                foreach (var col in datagrid_order.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        DataGridTextColumn textcol = col as DataGridTextColumn;

                        orderVisible.Add(textcol.Visibility == Visibility.Visible ? 1 : 0);
                        orderIndex.Add(textcol.DisplayIndex);
                    }
                    else if (col is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn templatecol = col as DataGridTemplateColumn;

                        orderVisible.Add(templatecol.Visibility == Visibility.Visible ? 1 : 0);
                        orderIndex.Add(templatecol.DisplayIndex);
                    }
                }
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Order", string.Join(",", orderVisible.ToArray()), m_strFile, "utf-8");
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Order", string.Join(",", orderIndex.ToArray()), m_strFile, "utf-8");
                #endregion
                #region 成交回報
                // 保存所有Column
                List<int> fillVisible = new List<int>();
                List<int> fillIndex = new List<int>();
                foreach (var col in datagrid_fill.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        DataGridTextColumn textcol = col as DataGridTextColumn;

                        fillVisible.Add(textcol.Visibility == Visibility.Visible ? 1 : 0);
                        fillIndex.Add(textcol.DisplayIndex);
                    }
                    else if (col is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn templatecol = col as DataGridTemplateColumn;

                        fillVisible.Add(templatecol.Visibility == Visibility.Visible ? 1 : 0);
                        fillIndex.Add(templatecol.DisplayIndex);
                    }
                }
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Fill", string.Join(",", fillVisible.ToArray()), m_strFile, "utf-8");
                Util.WriteString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Fill", string.Join(",", fillIndex.ToArray()), m_strFile, "utf-8");
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RestoreColumnSetting()
        {
            try
            {
                // Reordering columns during restore would raise ColumnDisplayIndexChanged and save
                // a half-restored layout, so the save handler is detached while this grid is
                // rebuilt and attached again afterwards.
                datagrid_spread.ColumnDisplayIndexChanged -= Datagrid_ColumnDisplayIndexChanged;

                // An empty string is returned when the key is absent, and the checks below then
                // skip that part of the restore.
                string visible = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Spread", "", m_strFile, "utf-8", 1024);
                string index = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Spread", "", m_strFile, "utf-8", 1024);

                if (visible != "")
                {
                    string[] target = visible.Split(',');
                    List<string> target2 = new List<string>(target);
                    // When the saved list is shorter than the grid, the missing columns are added
                    // as hidden, and their positions are appended to the order list after the
                    // saved ones. With 3 saved entries and 5 columns the loop runs for i = 1 and
                    // 2, adds "0","0" and appends ",3,4" to index. This padding is applied only
                    // when a visibility list exists.
                    if (target2.Count < datagrid_spread.Columns.Count)
                    {
                        for (int i = 1; i <= datagrid_spread.Columns.Count - target.Length; i++)
                        {
                            target2.Add("0");
                            index += "," + (target.Length - 1 + i);
                        }
                    }
                    // Visibility is restored only for text columns; template columns keep the
                    // visibility set in markup. Each column is matched to the saved list by its
                    // position in Columns.
                    foreach (var col in datagrid_spread.Columns)
                    {
                        if (col is DataGridTextColumn)
                        {
                            DataGridTextColumn textcol = col as DataGridTextColumn;
                            int iIndex = datagrid_spread.Columns.IndexOf(textcol);
                            if (target2.Count > iIndex)
                            {
                                if (target2[iIndex] == "0")
                                {
                                    textcol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textcol.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (index != "")
                {
                    // The saved list maps column position to display position, so it is inverted
                    // into target2[display] = column. Display slots are then assigned in order
                    // from 0 upward. For "1,0,2": target2[1]=0, target2[0]=1 and target2[2]=2, so
                    // column 1 is shown first, then column 0, then column 2.
                    string[] target = index.Split(',');
                    int[] target2 = new int[target.Length];
                    for (int i = 0; i < target.Length; i++)
                    {
                        // A value that is not a number, or that is not below the list length,
                        // throws here. The outer catch logs it, and the remaining grids and the
                        // handler re-attachment in this method are skipped.
                        target2[int.Parse(target[i])] = i;
                    }
                    for (int i = 0; i < target2.Length; i++)
                    {
                        // Positions beyond the grid's current column count are skipped, so a list
                        // saved when the grid had more columns cannot index past Columns.
                        if (datagrid_spread.Columns.Count > target2[i])
                        {
                            datagrid_spread.Columns[target2[i]].DisplayIndex = i;
                        }
                    }
                } 
                // Re-attached only after the whole order is applied, so the user's later drags
                // save again.
                datagrid_spread.ColumnDisplayIndexChanged += Datagrid_ColumnDisplayIndexChanged;

                // The order grid goes through the same steps as the spread grid, with its own
                // keys.
                datagrid_order.ColumnDisplayIndexChanged -= Datagrid_ColumnDisplayIndexChanged;

                string orderVisible = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Order", "", m_strFile, "utf-8", 1024);
                string orderIndex = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Order", "", m_strFile, "utf-8", 1024);

                if (orderVisible != "")
                {
                    string[] target = orderVisible.Split(',');
                    List<string> target2 = new List<string>(target);
                    if (target2.Count < datagrid_order.Columns.Count)
                    {
                        for (int i = 1; i <= datagrid_order.Columns.Count - target.Length; i++)
                        {
                            target2.Add("0");
                            orderIndex += "," + (target.Length - 1 + i);
                        }
                    }
                    foreach (var col in datagrid_order.Columns)
                    {
                        if (col is DataGridTextColumn)
                        {
                            DataGridTextColumn textcol = col as DataGridTextColumn;
                            int iIndex = datagrid_order.Columns.IndexOf(textcol);
                            if (target2.Count > iIndex)
                            {
                                if (target2[iIndex] == "0")
                                {
                                    textcol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textcol.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (orderIndex != "")
                {
                    string[] target = orderIndex.Split(',');
                    int[] target2 = new int[target.Length];
                    for (int i = 0; i < target.Length; i++)
                    {
                        target2[int.Parse(target[i])] = i;
                    }
                    for (int i = 0; i < target2.Length; i++)
                    {
                        if (datagrid_order.Columns.Count > target2[i])
                        {
                            datagrid_order.Columns[target2[i]].DisplayIndex = i;
                        }
                    }
                }
                datagrid_order.ColumnDisplayIndexChanged += Datagrid_ColumnDisplayIndexChanged;

                // The fill grid goes through the same steps, with its own keys.
                datagrid_fill.ColumnDisplayIndexChanged -= Datagrid_ColumnDisplayIndexChanged;

                string fillVisible = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnVisible_Fill", "", m_strFile, "utf-8", 1024);
                string fillIndex = Util.ReadString("SpreadReportModule", "SpreadReport_DetailColumnIndex_Fill", "", m_strFile, "utf-8", 1024);

                if (fillVisible != "")
                {
                    string[] target = fillVisible.Split(',');
                    List<string> target2 = new List<string>(target);
                    if (target2.Count < datagrid_fill.Columns.Count)
                    {
                        for (int i = 1; i <= datagrid_fill.Columns.Count - target.Length; i++)
                        {
                            target2.Add("0");
                            fillIndex += "," + (target.Length - 1 + i);
                        }
                    }
                    foreach (var col in datagrid_fill.Columns)
                    {
                        if (col is DataGridTextColumn)
                        {
                            DataGridTextColumn textcol = col as DataGridTextColumn;
                            int iIndex = datagrid_fill.Columns.IndexOf(textcol);
                            if (target2.Count > iIndex)
                            {
                                if (target2[iIndex] == "0")
                                {
                                    textcol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textcol.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (fillIndex != "")
                {
                    string[] target = fillIndex.Split(',');
                    int[] target2 = new int[target.Length];
                    for (int i = 0; i < target.Length; i++)
                    {
                        target2[int.Parse(target[i])] = i;
                    }
                    for (int i = 0; i < target2.Length; i++)
                    {
                        if (datagrid_fill.Columns.Count > target2[i])
                        {
                            datagrid_fill.Columns[target2[i]].DisplayIndex = i;
                        }
                    }
                }
                datagrid_fill.ColumnDisplayIndexChanged += Datagrid_ColumnDisplayIndexChanged;

                // Optional per-header overrides, stored as entries like "Header:True" or
                // "Header:False" separated by commas. They run after the saved visibility lists,
                // so they win over them. Each grid has its own try, so a bad entry stops only that
                // grid's overrides.
                try
                {
                    // 用户自定义列显示或隐藏
                    string[] columnSettings = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Spread", "", m_strFile, "utf-8", 1024).Split(',');

                    foreach (string setting in columnSettings)
                    {
                        // An entry without a colon has no strs[1], and comparing it against a
                        // matching header throws into the local catch. An empty key gives one
                        // empty entry, which matches no column with a non-empty header.
                        string[] strs = setting.Split(':');

                        foreach (var col in datagrid_spread.Columns)
                        {
                            if (col is DataGridTextColumn)
                            {
                                DataGridTextColumn textcol = col as DataGridTextColumn;

                                if (textcol.Header.ToString() == strs[0])
                                {
                                    // Only the exact text "True" or "False" changes visibility;
                                    // any other value leaves the column as the earlier steps set
                                    // it.
                                    if (strs[1] == "True")
                                    {
                                        textcol.Visibility = Visibility.Visible;
                                    }
                                    else if (strs[1] == "False")
                                    {
                                        textcol.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // 用户自定义列显示或隐藏
                    string[] columnSettings = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Order", "", m_strFile, "utf-8", 1024).Split(',');

                    foreach (string setting in columnSettings)
                    {
                        string[] strs = setting.Split(':');

                        foreach (var col in datagrid_order.Columns)
                        {
                            if (col is DataGridTextColumn)
                            {
                                DataGridTextColumn textcol = col as DataGridTextColumn;

                                if (textcol.Header.ToString() == strs[0])
                                {
                                    if (strs[1] == "True")
                                    {
                                        textcol.Visibility = Visibility.Visible;
                                    }
                                    else if (strs[1] == "False")
                                    {
                                        textcol.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // 用户自定义列显示或隐藏
                    string[] columnSettings = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Fill", "", m_strFile, "utf-8", 1024).Split(',');

                    foreach (string setting in columnSettings)
                    {
                        string[] strs = setting.Split(':');

                        foreach (var col in datagrid_fill.Columns)
                        {
                            if (col is DataGridTextColumn)
                            {
                                DataGridTextColumn textcol = col as DataGridTextColumn;

                                if (textcol.Header.ToString() == strs[0])
                                {
                                    if (strs[1] == "True")
                                    {
                                        textcol.Visibility = Visibility.Visible;
                                    }
                                    else if (strs[1] == "False")
                                    {
                                        textcol.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Datagrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Any column drag in a grid that has this handler attached saves the layout of all
            // three grids, so the ini file follows the user's reordering at once.
            SaveColumnSetting();
        }

        /// <summary>
        /// One past the display index of the column last right-clicked, or -1 when that click hit
        /// neither a cell nor a column header.
        /// </summary>
        int _FrozenColumnIdx = -1;

        private void DataGrid_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            // Reset first, so a right-click on empty grid space leaves -1 rather than the previous
            // column.
            _FrozenColumnIdx = -1;

            DependencyObject dep = (DependencyObject)e.OriginalSource;
            // Same upward visual-tree walk as in the left-button handlers, looking for a cell or a
            // header.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null) { return; }

            if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                // Right-clicking the header shown third (DisplayIndex 2) stores 3, the number of
                // columns up to and including the clicked one.
                _FrozenColumnIdx = columnHeader.Column.DisplayIndex + 1;
            }
            else if (dep is DataGridCell)
            {
                DataGridCell cell = dep as DataGridCell;
                _FrozenColumnIdx = cell.Column.DisplayIndex + 1;
            }
        }

        /// <summary>
        /// Context-menu handler for the spread grid. Only a menu item whose Tag parses to 2 opens
        /// the column-setting dialog, and a Tag that is not numeric throws from int.Parse.
        /// </summary>
        private void MenuItem_Click_Spread(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (int.Parse(item.Tag.ToString()) == 2)
            {
                Point point = Mouse.GetPosition(item);
                item.PointToScreen(point);
                // IsLoaded is false once a dialog has been closed, so a closed dialog is replaced
                // with a new one bound to datagrid_spread. A dialog that is still loaded is reused
                // and only given this view again.
                if(win_spread==null||!win_spread.IsLoaded)
                {
                    win_spread = new ColumnSettingWindow(this, datagrid_spread);
                }
                else
                {
                    win_spread.parent = this;
                }
                Window window = Window.GetWindow(this);
                win_spread.Owner = window;
                // The dialog is owned by the window hosting this control and shown modally, so
                // this call returns only after the dialog closes.
                win_spread.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as MenuItem_Click_Spread, for the order grid and its own dialog field.
        /// </summary>
        private void MenuItem_Click_Order(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (int.Parse(item.Tag.ToString()) == 2)
            {
                Point point = Mouse.GetPosition(item);
                item.PointToScreen(point);
                if (win_order == null || !win_order.IsLoaded)
                {
                    win_order = new ColumnSettingWindow(this, datagrid_order);
                }
                else
                {
                    win_order.parent = this;
                }
                Window window = Window.GetWindow(this);
                win_order.Owner = window;
                win_order.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as MenuItem_Click_Spread, for the fill grid and its own dialog field.
        /// </summary>
        private void MenuItem_Click_Fill(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (int.Parse(item.Tag.ToString()) == 2)
            {
                Point point = Mouse.GetPosition(item);
                item.PointToScreen(point);
                if (win_fill == null || !win_fill.IsLoaded)
                {
                    win_fill = new ColumnSettingWindow(this, datagrid_fill);
                }
                else
                {
                    win_fill.parent = this;
                }
                Window window = Window.GetWindow(this);
                win_fill.Owner = window;
                win_fill.ShowDialog();
            }
        }
    }
}
