/*
 * Shows execution reports from Common.list_all_report as rows of a DataGrid and lets the user act
 * on them. SetFilter decides which reports become rows. It tests each report against the status
 * list type, the position, extra-symbol, product and account filters, the selected group and the
 * product type. Every insert, replace or remove it decides on is posted through the Dispatcher, so
 * it can run on worker threads. A full reload unbinds the grid, swaps in a new collection, filters
 * off the UI thread and rebinds at a lower dispatcher priority. Row and bulk buttons cancel,
 * chase, convert to market, activate or park orders through ToggleButtons.TradeAPI, and the column
 * layout is saved to and restored from application properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCTradeWrapperAPILib;
using CommonControl;
using TCoreAPI;
using System.Windows.Media.Animation;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using System.Windows.Threading;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Order
{
    /// <summary>
    /// UserControl2.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares one map. It maps a symbol to the
        /// SymbolA of a report that carried it. The product filter popup fills it while collecting
        /// candidates and reads it to build the label of spread entries.
        /// </summary>
        private static Dictionary<string, string> dict_symbolA = new Dictionary<string, string>();
        /// <summary>
        /// Same as dict_symbolA, for the second leg, SymbolB. It is also static and shared by every
        /// instance of the control.
        /// </summary>
        private static Dictionary<string, string> dict_symbolB = new Dictionary<string, string>();
        /// <summary>
        /// Static map from ReportID to SpreadType. The product popup adds an entry only for reports
        /// whose SpreadType is neither empty nor "0". An ID already present is never overwritten,
        /// so the first spread type seen for an ID stays.
        /// </summary>
        private static Dictionary<string, string> dict_spreadType = new Dictionary<string, string>();

        public List<string> group_list = new List<string>();
        /// <summary>
        /// Orders rows newest first: later Date first, then later Time, then higher ReportID when
        /// both are equal. Both arguments are cast with `as`, so anything that is not a ReportData
        /// arrives here as null.
        /// </summary>
        public class CustomerSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                ReportData a = x as ReportData;
                ReportData b = y as ReportData;

                // All three comparisons run before any is used. b is compared to a, not a to b,
                // which makes each order descending.
                int resultD = (b.Date).CompareTo(a.Date);
                // Date and Time are compared with their own CompareTo, so their declared types
                // decide what "later" means. Reversing the operands is what turns the normal
                // ascending comparison into newest first.
                int resultT = (b.Time).CompareTo(a.Time);
                // ReportID is compared as text by string.CompareTo, which is culture-sensitive and
                // not numeric. For equal Date and Time, "9" therefore sorts ahead of "10", because
                // "9" is greater as text.
                int resultId = (b.ReportID).CompareTo(a.ReportID);
                // The nested checks return the first non-zero result in the order date, time, ID.
                // When all three are zero the two rows sort as equal, and their relative order is
                // left to the sort that calls this comparer.
                if (resultD == 0)
                {
                    if (resultT == 0)
                    {
                        return resultId;
                    }
                    else
                    {
                        return resultT;
                    }

                }
                else
                {
                    return resultD;
                }
            }
        }

        /// <summary>
        /// 判斷是否已經連線
        /// </summary>
        private bool isConnected = false;
        private ListCollectionView view;
        /// <summary>
        /// Status list code, "0" to "9", that SetFilter tests every report against. It comes from
        /// the Tag in RegisterUC or from a status radio button's Tag. The value "2" also selects
        /// the separate column-layout keys in SaveColumnSetting and RestoreColumnSetting, and "0"
        /// turns on extra debug logging and the re-query error message.
        /// </summary>
        public string listType;
        /// <summary>
        /// Cleared when the Tag collapses column 0 or its first button flag is "0". While it is
        /// false, SetActiveParkButton posts nothing, so the bulk activate and park buttons stay
        /// collapsed whatever rows are shown.
        /// </summary>
        private bool isShowActiveAndPark = true;
        /// <summary>
        /// Last visibility seen by UserControl2_IsVisibleChanged. It lets the handler react only to
        /// real changes from hidden to visible and back, and ignore repeated events that carry the
        /// same value.
        /// </summary>
        private bool isVisible = false;
        /// <summary>
        /// Set to true the first time the control becomes visible. It is not reset afterwards.
        /// </summary>
        private bool havdSendReady = false;
        /// <summary>
        /// This collection is replaced with a new instance on every full reload, so nothing may
        /// keep a reference to it across a reload. Always go through the field.
        /// </summary>
        private ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        /// <summary>
        /// DataContext of the control. Its visibility properties drive the bulk cancel, activate
        /// and park buttons. They are changed by RegisterUC from the Tag and by SetActiveParkButton
        /// from the row counts.
        /// </summary>
        private UC2Data uc2data = new UC2Data();
        /// <summary>
        /// Guard that lets RegisterUC run its setup only once. It is cleared before the setup
        /// starts, so a setup that throws partway is not tried again on the next Loaded or
        /// visibility event.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Display index of the last right-clicked column, or -1 when there is none. The freeze
        /// menu item sets FrozenColumnCount to this value plus one. The start value -1 therefore
        /// yields 0 frozen columns, and index 2 yields 3.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Chosen from the first number of the control's Tag in RegisterUC. It decides whether the
        /// single-view or the group-view create, delete and loading messages are registered.
        /// </summary>
        private int reportType = 0;//個商品(0)還是group(1)
        /// <summary>
        /// Public switch. When it is true and Common.list_filter_position_symbol is not empty,
        /// SetFilter keeps only reports whose symbol is in that list. The FilterPositionSymbol
        /// message also prunes that list and reloads the rows only while this is set.
        /// </summary>
        public bool enablePositionFilter = false;
        /// <summary>
        /// One-shot timer that runs SetActiveParkButton. A non-null value means a recount is
        /// already scheduled or running. StartActiveParkRefreshTimer checks for that and then
        /// starts nothing new.
        /// </summary>
        private System.Threading.Timer refreshTimer2 = null;
        /// <summary>
        /// Set on mouse-down in PreviewMouseLeftButtonDown and read on mouse-up. It stays null when
        /// the press did not land on a row.
        /// </summary>
        private DataGridRow rowobj;
        /// <summary>
        /// Set by the reload button and cleared by the next CreateView message, which also hides
        /// the loading overlay.
        /// </summary>
        private bool isReloading = false;
        /// <summary>
        /// One-shot timeout for a user reload. While it is non-null, further reload clicks send no
        /// new request. A query OK or error message, or the timeout itself, disposes it and sets it
        /// back to null.
        /// </summary>
        private System.Threading.Timer reloadTimer = null;

        #region 商品/AC過濾相關物件
        /// <summary>
        /// Set while a SetFilter pass runs. Passes are serialized on filterLock, so a call that
        /// arrives while a pass is running waits for it and then runs.
        /// </summary>
        private bool isfilter = false;
        /// <summary>
        /// Lock object that serializes SetFilter passes coming from the UI thread, from plain
        /// worker threads, from thread-pool callbacks and from timer callbacks.
        /// </summary>
        private readonly object filterLock = new object();

        /// <summary>
        /// Holds "spreadType,symbol" keys. An empty list means no product filter, so every product
        /// is shown.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        /// <summary>
        /// Does two jobs. While the popup is being built it collects products not yet in the
        /// filter. Once the popup is open, it holds a snapshot of the filter that Cancel restores.
        /// </summary>
        private List<string> list_filter_symbol_temp = new List<string>();
        /// <summary>
        /// Holds "brokerID-account" keys. An empty list means no account filter.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_brokerAcc taken when the account popup opens. Cancel copies it
        /// back into the live list, and OK clears it.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Holds "product" or "account", copied from the Tag of the filter icon clicked last. The
        /// checkbox, select-all, OK and Cancel handlers use it to choose which filter list and
        /// which header style to change.
        /// </summary>
        private string filter_type = "";
        /// <summary>
        /// When this list is non-empty, only rows whose Symbol is listed survive SetFilter.
        /// </summary>
        public List<string> list_extra_symbol_filter = new List<string>();
        #endregion

        /// <summary>
        /// Setup that does not depend on the Tag happens here. RegisterUC does the Tag-dependent
        /// part once the control is loaded or first shown.
        /// </summary>
        public UserControl2()
        {
            // Must run first: every named element used below is created by it, and touching one
            // earlier would find it null.
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            this.DataContext = uc2data;
            // Adds this instance to the shared list Common.list_uc2.
            Common.list_uc2.Add(this);

            #region Restore Column Index
            // Restores the saved column info under the same key that the
            // OrderManager_ReportColumnIndex message later uses to apply it again.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
            #endregion

            btn_group.Click += btn_group_Click;
            this.IsVisibleChanged += UserControl2_IsVisibleChanged;

            // All five status radio buttons share one handler. The handler takes the new listType
            // from the Tag of the button that raised the event.
            radioBtn0.Checked += radioBtn_Checked;
            radioBtn1.Checked += radioBtn_Checked;
            radioBtn2.Checked += radioBtn_Checked;
            radioBtn3.Checked += radioBtn_Checked;
            radioBtn4.Checked += radioBtn_Checked;


            // The bulk buttons act on every qualifying row in myDataGrid.Items, meaning the rows
            // currently in the grid, not every known report.
            this.btn_allcancel.Click += btn_allcancel_Click;
            this.btn_allMarket.Click += Btn_allMarket_Click;
            this.btn_allChase.Click += Btn_allChase_Click;
            this.btn_test.Click += btn_test_Click;
            this.btn_test2.Click += btn_test2_Click;
            // The right mouse-button-up handler records which column was hit, for use by the
            // freeze menu item.
            this.myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;


            #region DataGrid FontSize    

            // Defaults used when the stored properties are missing, do not parse or are not
            // positive.
            int fontsize = 14;
            int rowHeight = 30;
            // TryParse writes 0 when parsing fails, so the two checks below restore the defaults.
            // For example, "abc" gives 0, which becomes 14.
            Int32.TryParse(I4Framework.Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            Int32.TryParse(I4Framework.Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowHeight);
            if (fontsize <= 0) { fontsize = 14; }
            if (rowHeight <= 0) { rowHeight = 30; }


            // The values apply to the whole grid. The OrderManager_SizeChange message can replace
            // them later at run time.
            this.myDataGrid.FontSize = fontsize;
            this.myDataGrid.RowHeight = rowHeight;
            #endregion

            // First binding, to the collection created by the field initializer. Full reloads
            // later replace both the collection and this binding.
            myDataGrid.ItemsSource = reportDatas;
            this.IsVisibleChanged += UserControl2_IsVisibleChanged;
            // Each name registered here is matched against Group in OnFrameworkMessageEx. The
            // create, delete and loading messages are registered later, in RegisterUC, because
            // which set applies depends on the Tag.
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshReportData", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshReportData_Now", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ReportFreezeColumn", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ReportColumnIndex", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_BindingReportData", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeDisplayIndex", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_FilterPositionSymbol", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_UpdateExtraSymbolFilter", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_SizeChange", false);

            //交易主畫面撈報價完的Message處理
            I4Framework.Func.RegisterMessage(this, "OrderManager_ReportLoadOK", false);

            //撈完Order的Message
            I4Framework.Func.RegisterMessage(this, "OrderManager_ReQueryOrder_OK", false);


            // Changes of display index made by the user are saved and broadcast through this
            // handler. Code that moves columns itself detaches the handler first, so its own moves
            // are not saved.
            this.myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            // Int32.Parse throws on a non-numeric stored value. The stored value is written by the
            // freeze-column menu item.
            this.myDataGrid.FrozenColumnCount = Int32.Parse(I4Framework.Func.GetAppCommonProperty("OrderManager_ReportFrozenColumn", "0").ToString());


            this.myDataGrid.MouseDoubleClick += myDataGrid_MouseDoubleClick;

            this.myDataGrid.SelectionChanged += myDataGrid_SelectionChanged;
            // The row under the cursor is captured on mouse-down and used on mouse-up. The two
            // handlers work as a pair and must stay attached together.
            this.myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            this.myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;

            #region 商品與AC過濾系統
            // The product and account filter popup opens centred on the filter icon that was
            // clicked.
            this.floatingFilter.Placement = PlacementMode.Center;

            // Applies the plain product, account and currency header styles. OK in the filter
            // popup later swaps in the "2" styles while a filter is active.
            ResetFilterStyle();

            // In the Dark theme the filter popup and the loading overlay take brushes from
            // resources. Other themes keep the XAML brushes, except the border brush set just
            // below, which every theme gets.
            if (Common.AppExtendedResources == "Dark")
            {
                this.checkBox_filterAll.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush; //商品勾選筐前景色
                this.boder_filter.Background = I4Framework.Func.GetResource("DataGridBG", null) as SolidColorBrush; //商品勾選筐外筐填滿色

                this.border_filter2.Background = I4Framework.Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush; //商品內部收尋列
                this.border_loading.Background = I4Framework.Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            this.border_filter2.BorderBrush = I4Framework.Func.GetResource("DataGridBorder", null) as SolidColorBrush;

            try
            {
                // Columns headed "NULLCOL" are placeholders and are always collapsed.
                // RestoreColumnSetting repeats this step because restored visibility could reveal
                // them again.
                foreach (var item in this.myDataGrid.Columns.ToList())
                {
                    var column = item as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        if (column.Header.ToString() == "NULLCOL")
                        {
                            column.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                    var column_t = item as DataGridTemplateColumn;
                    if (column_t != null && column_t.Header != null)
                    {
                        if (column_t.Header.ToString() == "NULLCOL")
                        {
                            column_t.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            #endregion

            // Labels for the bulk market and chase controls come from resources. Each button and
            // its matching radio button use the same key, so the two always show the same text.
            this.btn_allMarket.Content = I4Framework.Func.GetResource("TradeReport.AllMarket", "全市").ToString();
            this.btn_allChase.Content = I4Framework.Func.GetResource("TradeReport.AllChase", "全部追价").ToString();
            this.text_chaseTick.Text = I4Framework.Func.GetResource("TradeReport.ChaseTick", "追单 Tick").ToString();
            this.radiButton_allMarket.Content = I4Framework.Func.GetResource("TradeReport.AllMarket", "全市").ToString();
            this.radiButton_allChase.Content = I4Framework.Func.GetResource("TradeReport.AllChase", "全部追价").ToString();


            // Reads the ShowAllButton setting from user_setting. That field's initializer has
            // already run by the time the constructor body executes.
            SetAllMarketAllChaseVisibility();
        }

        /// <summary>
        /// Column 2 must be the product column and column 1 the account column. The filter header
        /// styles are applied by position, not by name.
        /// </summary>
        private void ResetFilterStyle()
        {
            // Any failure, such as a grid with fewer than three columns, is logged. The header
            // styles set before the failure stay as they are.
            try
            {
                var style_productheader = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style_productheader = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                }
                // The "_white" style variants are used in the Dark theme. The same choice is
                // repeated for every filterable header.
                myDataGrid.Columns[2].HeaderStyle = style_productheader;

                style_productheader = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style_productheader = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }
                myDataGrid.Columns[1].HeaderStyle = style_productheader;
                // Only the first text column whose header equals the localized currency text gets
                // the currency style. The loop stops at that column.
                foreach (var item in myDataGrid.Columns)
                {
                    var column = item as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        // The currency column is found by comparing its localized header text, so
                        // it depends on the current language resources.
                        if (column.Header.ToString() == I4Framework.Func.GetResource("PositionReport.k42", "").ToString())
                        {
                            style_productheader = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                style_productheader = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                            }
                            column.HeaderStyle = style_productheader;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only the selected row may keep its inline price and quantity edit area open. Every other
        /// row has that area collapsed.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var rlt = myDataGrid.SelectedItem as ReportData;
                // A cleared selection changes nothing, so every row's edit area stays as it was.
                if (rlt != null)
                {
                    foreach (ReportData rd in reportDatas)
                    {
                        // Reference comparison: only the exact selected object keeps its edit
                        // area, even if another row holds equal values.
                        if (rlt != rd)
                        {
                            rd.ChangePriceQtyVisibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the details area of the row pressed in PreviewMouseLeftButtonDown. When it
        /// expands a row, it rebuilds that row's DetailData from the fills listed under its
        /// ReportID in Common.reportMap.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // OriginalSource is the innermost element that was hit, such as a TextBlock inside
                // a cell, which is why the walk up the tree below is needed.
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element to the enclosing cell or
                // column header. Clicks on empty space or on a header clear the selection.
                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                // Reached when the walk went past the root without meeting a cell or a column
                // header.
                if (obj == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (obj is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                if (obj is DataGridCell)
                {
                    // By mouse-up the grid has already moved its selection to the pressed row. The
                    // row is therefore taken from SelectedItem, not from the cell.
                    ReportData rlt = myDataGrid.SelectedItem as ReportData;
                    if (rlt != null)
                    {
                        // Rows with no filled quantity never show fill details. The collapse is
                        // posted at ContextIdle so it runs after the grid has finished its own
                        // click handling.
                        if (rlt.CumQty <= 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    rowobj.DetailsVisibility = System.Windows.Visibility.Collapsed;

                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                            }));
                            return;
                        }
                        // rowobj is null when the mouse-down did not land on a row. In that case
                        // there is no row to toggle.
                        if (rowobj == null)
                        {
                            return;
                        }
                        // A second click on an expanded row collapses it again.
                        if (rowobj.DetailsVisibility == System.Windows.Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = System.Windows.Visibility.Collapsed;
                        }
                        else

                        {
                            if (rlt.CumQty <= 0)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        rowobj.DetailsVisibility = System.Windows.Visibility.Collapsed;
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "偷跑到後面的LOG ReportID=" + rlt.ReportID + " CumQty=" + rlt.CumQty);
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                }));
                                return;
                            }

                            // Fill details come from the live execution report in
                            // Common.reportMap, not from the row object. A row with no map entry
                            // cannot expand.
                            if (Common.reportMap.ContainsKey(rlt.ReportID))
                            {
                                // The live report object supplies the fill count and the fill IDs.
                                // The row object only supplies the key.
                                RPTExecutionReport report = Common.reportMap[rlt.ReportID];


                                // cnt is read once here, on the UI thread. Fills that arrive while
                                // the worker runs are not part of this expansion.
                                int cnt = report.FilledOrdersCount;
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "ReportID=" + report.ReportID + " FilledOrdersCount=" + cnt);
                                // The details area is opened only when the report has at least one
                                // fill. The old detail rows are cleared every time, so each
                                // expansion rebuilds them.
                                if (cnt > 0)
                                {
                                    rowobj.DetailsVisibility = System.Windows.Visibility.Visible;

                                }
                                // Cleared on the UI thread before the worker starts, so every
                                // detail row the worker posts lands in an empty list.
                                rlt.DetailData.Clear();

                                // The fills are read on a worker thread and the UI thread waits
                                // for it with Join. Each detail row is posted at ContextIdle, so
                                // the rows appear only after this handler returns.
                                var thread = new Thread(() =>
                                {
                                    try
                                    {
                                        // Fills are fetched by index, from 0 to cnt - 1, each with
                                        // its own request.
                                        for (int i = 0; i < cnt; i++)
                                        {
                                            // A fresh object for each fill, which GetReportData
                                            // fills in place.
                                            RptFilledOrder fod = new RptFilledOrder();
                                            string odreportid = report.GetFilledOrderReportID(i);

                                            // A return value of 1 from GetReportData is treated as
                                            // success. Fills that do not return 1 are skipped.
                                            if (ToggleButtons.TradeAPI.GetReportData(0, odreportid, fod) == 1)
                                            {
                                                string date = "";
                                                string ts = "";
                                                // A report with no TransactDate shows "-" as its
                                                // date and takes the time from the report rather
                                                // than the fill.
                                                if (report.TransactDate == 0)
                                                {
                                                    try
                                                    {
                                                        date = "-";
                                                        // TransactTime is packed as HHMMSS. For example,
                                                        // 93015 becomes "09:30:15". The time is taken as UTC
                                                        // and converted to local time.
                                                        ts = string.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000 % 100), (report.TransactTime / 100 % 100), (report.TransactTime % 100));
                                                        // DateTime.Parse of a bare time uses the current
                                                        // date, so the shift from UTC to local time is based
                                                        // on today.
                                                        ts = DateTime.SpecifyKind(DateTime.Parse(ts), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        ts = "";
                                                    }

                                                }
                                                else
                                                {

                                                    // TransactDate is packed as yyyyMMdd. It is split
                                                    // into yyyy/MM/dd and joined with the fill time as
                                                    // one UTC moment, so a local date can differ from
                                                    // the stored one.
                                                    date = report.TransactDate.ToString();
                                                    try
                                                    {
                                                        if (date.Length >= 8)
                                                        {
                                                            // Date text shorter than eight characters is left
                                                            // unformatted. The DateTime.Parse below then decides
                                                            // whether it can be used.
                                                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                                                        }
                                                        // Here the time comes from the fill's TransactTime,
                                                        // while the date comes from the parent report.
                                                        ts = string.Format("{0:00}:{1:00}:{2:00}", (fod.TransactTime / 10000 % 100), (fod.TransactTime / 100 % 100), (fod.TransactTime % 100));

                                                        // The date and time are joined with one space into
                                                        // the form "yyyy/MM/dd HH:mm:ss" and marked as UTC
                                                        // before they are converted.
                                                        var utcdatetime = DateTime.SpecifyKind(DateTime.Parse(date + " " + ts), DateTimeKind.Utc);
                                                        var localDT = utcdatetime.ToLocalTime();
                                                        // Both texts are replaced by their local values. A
                                                        // fill late in the UTC day can therefore show the
                                                        // next local date.
                                                        date = localDT.ToString("yyyy/MM/dd");
                                                        ts = localDT.ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // If the date or time cannot be parsed, the time is
                                                        // left empty, but the date text built so far is
                                                        // kept.
                                                        ts = "";
                                                    }


                                                }
                                                string priceType = "";
                                                // For order types 5 and 6, the trailing amount is
                                                // shown in the price-type field.
                                                if (report.OrderType == 5 || report.OrderType == 6)
                                                {
                                                    if (priceType != "")
                                                    {
                                                        priceType += ",";
                                                    }
                                                    // TrailingAmount is shown as its plain ToString
                                                    // text, with no price formatting applied.
                                                    priceType += report.TrailingAmount.ToString();
                                                }


                                                int slicedType = 0;
                                                // A missing or non-numeric SlicedType becomes 0. A
                                                // missing SpreadType becomes "0", so the filter keys
                                                // always carry a spread part.
                                                Int32.TryParse(report.GetItemData("SlicedType"), out slicedType);
                                                string stype_report = report.GetItemData("SpreadType");
                                                if (stype_report == "")
                                                {
                                                    stype_report = "0";
                                                }
                                                // Display name of the spread type, passed to the
                                                // detail row as it is.
                                                string stname_report = report.GetItemData("SpreadTypeString");

                                                #region 依精度去處理小數下方刪末位數
                                                // Instrument info for the fill's symbol decides the
                                                // price precision used below.
                                                var info = TCoreAPI.Util.GetInstrumentInfo(fod.Symbol);
                                                // -1 means the tick size could not be read. The else
                                                // branch then calls ConvertToDisplay without an
                                                // explicit digit count.
                                                int nDigits = -1;
                                                decimal dtick = 0.00M;
                                                string dMatchedPrice = "";
                                                // The number of decimals is taken from the tick size
                                                // text. A tick of 0.25 gives 2 decimals and a tick
                                                // of 5 gives 0. The price is then shown with one
                                                // more decimal than the tick.
                                                if (decimal.TryParse(info.TickSize, out dtick))
                                                {
                                                    var tick_ = dtick.ToString();
                                                    if (tick_.IndexOf('.') > 0)
                                                    {
                                                        // For a tick text of "0.25", the length is 4 and '.'
                                                        // is at index 1, so 4 - 1 - 1 = 2. decimal keeps its
                                                        // scale, so a tick parsed from "0.50" also gives 2.
                                                        nDigits = tick_.Length - tick_.IndexOf('.') - 1;
                                                    }
                                                    else
                                                    {
                                                        nDigits = 0;
                                                    }
                                                    // long.MinValue marks a fill with no matched price,
                                                    // which is shown as empty.
                                                    if (fod.MatchedPrice == long.MinValue)
                                                    {
                                                        dMatchedPrice = "";
                                                    }
                                                    else
                                                    {
                                                        // With a 0.25 tick, nDigits is 2 and the matched
                                                        // price is shown with 3 decimals.
                                                        dMatchedPrice = TCoreAPI.Util.ConvertToDisplay2(fod.Symbol, fod.MatchedPrice, true, nDigits + 1);
                                                    }


                                                }
                                                else
                                                {
                                                    if (fod.MatchedPrice == long.MinValue)
                                                    {
                                                        dMatchedPrice = "";
                                                    }
                                                    else
                                                    {
                                                        // Used when the tick size text does not parse as a
                                                        // decimal.
                                                        dMatchedPrice = TCoreAPI.Util.ConvertToDisplay(fod.Symbol, fod.MatchedPrice);
                                                    }
                                                }
                                                // Taken from the parent report's symbol, not from
                                                // the fill's symbol.
                                                string setPriAdj = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                                                #endregion

                                                int num_sendqty = 0;
                                                // A missing or non-numeric SendQty is shown as 0.
                                                if (!Int32.TryParse(report.GetItemData("SendQty"), out num_sendqty))
                                                {
                                                    num_sendqty = 0;
                                                }

                                                string strat = report.Strategy;

                                                // Only the third '_'-separated part of the strategy
                                                // is shown when there are at least three parts. For
                                                // example, "a_b_c" shows "c". Shorter values are
                                                // shown whole.
                                                string[] strat2 = strat.Split('_');
                                                if (strat2.Length > 2)
                                                {
                                                    strat = strat2[2];
                                                }


                                                // The option fields are filled only for symbols
                                                // containing "TC.O.". A negative fill strike price
                                                // is shown as empty.
                                                ReportData detail = new ReportData(date, ts, report.BrokerID, report.Account, fod.ReportID,
                                                    TCoreAPI.Util.GetProductShowName(fod.Symbol), fod.Side.ToString(), fod.PositionEffect, "", 0, fod.MatchedQty,
                                                    "", "", dMatchedPrice, "", "", fod.UserKey1, report.OrderType, report.TimeInForce, fod.OrderID,
                                                    priceType, fod.GetItemData("ItsOdSeq"), report.ExecType, 0, fod.Symbol.Contains("TC.O.") ? (fod.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(fod.Symbol, report.StrikePrice)) : "",
                                                    fod.Symbol.Contains("TC.O.") ? fod.CallPut : "", fod.Symbol, fod.SymbolA, fod.SymbolB, "",
                                                    report.TouchCondition, 0, report.ErrorCode, slicedType, strat, report.UserKey1, stype_report, stname_report, setPriAdj, report.UserKey3, report.DayTrade, num_sendqty, report.GetItemData("OptCombID")
                                                    );

                                                // Side is passed to the constructor as text, and the
                                                // enum value is also assigned directly here.
                                                detail.Side = fod.Side;

                                                // DetailData is changed only on the UI thread,
                                                // through the Dispatcher, never from the worker.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        rlt.DetailData.Add(detail);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }

                                                }));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                });
                                thread.Start();
                                thread.Join();
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The row under the cursor is captured before the selection changes, so the
                // mouse-up handler knows which row to expand or collapse.
                rowobj = TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(this.myDataGrid));

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Depth-first search of the visual tree below dep. Each child is tested, then searched,
        /// before the next child is looked at. It returns the first DataGrid found, or null when
        /// there is none or the walk throws.
        /// </summary>
        private static DataGrid GetDataGrid(DependencyObject dep)
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
                {
                    var child = VisualTreeHelper.GetChild(dep, i);
                    if (child is DataGrid)
                    {
                        return child as DataGrid;
                    }
                    else
                    {
                        var dg = GetDataGrid(child);
                        if (dg != null)
                        {
                            return dg;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// The type parameter selects which field the edit window focuses on: 0 for none, 1 for
        /// price, 2 for quantity. These values come from Button_Click.
        /// </summary>
        private void ShowChangeQtyPriceWindow(int type = 0)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    ReportData rd = myDataGrid.SelectedItem as ReportData;
                    if (rd != null)
                    {
                        // Orders whose UserKey3 ends with "@TCMCTrade" cannot be edited unless the
                        // OrderManager_Jalrelor property is "1".
                        if (rd.UserKey3.EndsWith("@TCMCTrade"))
                        {
                            // The property is read on every attempt, so a change takes effect on
                            // the next edit without a restart.
                            string value = I4Framework.Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
                            if (value != "1")
                            {
                                // An OK-only message dialog: the No button is collapsed and OK
                                // takes its margin. The same pattern is used for every error
                                // dialog below.
                                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                dialog.Owner = Application.Current.MainWindow;
                                dialog.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.k23", "MultiCharts 下單禁止改價改量").ToString();
                                dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                dialog.btn_ok.Margin = new Thickness(0);
                                dialog.ShowDialog();
                                return;
                            }
                        }

                        // The edit window opens only for rows that allow changes and still have
                        // quantity left.
                        if (rd.ChangeBtnEnable && rd.LeavesQty > 0)
                        {
                            // Modal, so this handler waits until the edit window closes. type
                            // tells the window which field to focus first.
                            EditOrderWindow eo = new EditOrderWindow(rd, type);
                            eo.Owner = Window.GetWindow(this);
                            eo.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // The other report views are told to re-apply the layout only after a successful
                // save. A save is refused while two columns share a DisplayIndex.
                bool ret = SaveColumnSetting();
                if (ret)
                {
                    I4Framework.Func.SendMessage(this, MessageType.MESSAGEEX, null, "OrderManager_ChangeDisplayIndex");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                // Clicks outside any cell or header keep the column recorded before.
                if (obj == null) { return; }

                if (obj is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = obj as DataGridColumnHeader;
                    // Records which column the user right-clicked. The freeze-column menu item
                    // freezes everything up to and including that column.
                    frozenColumnIndex = header.DisplayIndex;
                }
                else if (obj is DataGridCell)
                {
                    DataGridCell cell = obj as DataGridCell;
                    // The DisplayIndex is used, not the column's position in Columns, because
                    // freezing counts columns in the order they are displayed.
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends a fixed broker-account string on the ChangeAccount message.
                I4Framework.Func.SendMessage(this, MessageType.MESSAGEEX, "0000_0-0000001", "OrderManager_ChangeAccount");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens an order report for a fixed broker-account string in its own window.
                OrderReport order = new OrderReport("0000_0-0000002");
                System.Windows.Window win = new Window();
                win.Owner = Application.Current.MainWindow;
                win.Content = order;
                win.Show();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // isVisible tracks actual transitions, so repeated events with the same value do
                // nothing. RegisterUC does its own once-only check.
                if (!isVisible && (bool)e.NewValue)
                {
                    isVisible = true;

                    // After its first run, RegisterUC returns at once without doing anything.
                    RegisterUC();
                    if (!havdSendReady)
                    {
                        havdSendReady = true;
                    }
                }
                else if (isVisible && !(bool)e.NewValue)
                {
                    isVisible = false;
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded and the first visibility change can both reach RegisterUC. Whichever
                // comes first does the setup.
                RegisterUC();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// One-time setup that depends on the Tag. Both Loaded and the first visibility change call
        /// it, and isFirstLoad ensures it runs once.
        /// </summary>
        private void RegisterUC()
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // Any grouping set on view is removed here. The view is not used anywhere else
                    // in this class.
                    if (view != null)
                    {
                        view.GroupDescriptions.Clear();
                    }

                    string tag = "";
                    if (this.Tag != null)
                    {
                        tag = this.Tag.ToString();
                    }
                    else
                    {
                        // The Tag format is "reportType,listType:buttonFlags:columnMask". For the
                        // default "0,0:1,1,0", reportType is 0 and listType is "0". Flag "1" keeps
                        // the bulk buttons, flag "1" shows the type panel, and flag "0" hides the
                        // group button. There is no column mask.
                        tag = "0,0:1,1,0";
                    }
                    // For example, "1,3:0,1,1:1,0,1" splits into "1,3", "0,1,1" and "1,0,1".
                    var tagArr = tag.Split(':');

                    // The first field must contain a comma. For "1" alone, tagArr_0[1] throws and
                    // the rest of the setup is skipped.
                    var tagArr_0 = tagArr[0].Split(',');
                    // int.Parse throws when the first Tag field is not a number. That aborts the
                    // whole setup into the catch below, with isFirstLoad already false.
                    reportType = int.Parse(tagArr_0[0]);

                    // listType is kept as text, for example "3". It may be replaced below by the
                    // Tag of the first radio button.
                    listType = tagArr_0[1];

                    // Only the listType "0" view registers for re-query errors, so only that view
                    // shows the failure dialog.
                    if (listType == "0")
                    {
                        I4Framework.Func.RegisterMessage(this, "OrderManager_ReQueryOrder_Error", false);
                    }

                    // A reportType other than 0 or 1 registers neither set of messages, so that
                    // view never receives the create, delete or loading messages.
                    if (reportType == 0)
                    {
                        I4Framework.Func.RegisterMessage(this, "OrderManager_CreateView", false);
                        I4Framework.Func.RegisterMessage(this, "OrderManager_DeleteView", false);
                        I4Framework.Func.RegisterMessage(this, "OrderManager_ShowLoadingReport", false);
                    }
                    else if (reportType == 1)
                    {
                        I4Framework.Func.RegisterMessage(this, "OrderManager_CreateViewGroup", false);
                        I4Framework.Func.RegisterMessage(this, "OrderManager_DeleteViewGroup", false);
                        I4Framework.Func.RegisterMessage(this, "OrderManager_ShowLoadingReportGroup", false);
                    }

                    // TargetSymbolList is a comma-separated list of products. When it is empty, no
                    // product list restricts the initial load.
                    string value = I4Framework.Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (value == "")
                    {
                        // With no arguments, SetFilter treats the reports as live ones. Each row
                        // is inserted at the top, so the initial rows end up in reverse order of
                        // Common.list_all_report.
                        SetFilter();
                    }
                    else
                    {
                        // For example, "A,B" becomes ["A","B"]. Inside SetFilter these entries are
                        // compared with the four-part and three-part prefixes of each symbol.
                        List<string> _list_symbol = value.Split(',').ToList();
                        SetFilter(_list_symbol, true);
                    }

                    // Third Tag field, one flag per column index. "0" collapses that column.
                    // Indexes beyond the column count are skipped.
                    if (tagArr.Count() > 2)
                    {
                        // For example, "1,0,1" collapses column 1 only and leaves columns 0 and 2
                        // as they are.
                        var tagArr_2 = tagArr[2].Split(',');
                        for (int i = 0; i < tagArr_2.Count(); i++)
                        {

                            if (tagArr_2[i] == "0")
                            {

                                if (i < myDataGrid.Columns.Count)
                                {
                                    this.myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                                }

                                // Collapsing column 0 also hides the bulk cancel, activate and
                                // park buttons. Clearing isShowActiveAndPark stops the refresh
                                // timer from showing them again.
                                if (i == 0)
                                {
                                    uc2data.AllCancelVisibility = System.Windows.Visibility.Collapsed;
                                    isShowActiveAndPark = false;
                                    uc2data.AllActiveVisibility = System.Windows.Visibility.Collapsed;
                                    uc2data.AllParkVisibility = System.Windows.Visibility.Collapsed;
                                    uc2data.SellActiveVisibility = System.Windows.Visibility.Collapsed;
                                    uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;

                                }


                            }
                        }
                    }

                    // The second Tag field holds up to three button flags separated by commas.
                    if (tagArr.Count() > 1)
                    {
                        // A buttonFlags part without commas only means something when it is
                        // exactly "0". That value collapses the third grid row entirely.
                        if (tagArr[1].IndexOf(',') >= 0)
                        {
                            var tagArr_1 = tagArr[1].Split(',');

                            // A first flag of "0" hides all bulk cancel, activate and park
                            // buttons, with the same effect as collapsing column 0.
                            if (tagArr_1.Length > 0 && tagArr_1[0] == "0")
                            {
                                uc2data.AllCancelVisibility = System.Windows.Visibility.Collapsed;
                                isShowActiveAndPark = false;
                                uc2data.AllActiveVisibility = System.Windows.Visibility.Collapsed;
                                uc2data.AllParkVisibility = System.Windows.Visibility.Collapsed;
                                uc2data.SellActiveVisibility = System.Windows.Visibility.Collapsed;
                                uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;

                            }
                            // The second flag shows ("1") or collapses ("0") the status radio
                            // panel. Any other value leaves the XAML setting in place.
                            if (tagArr_1.Length > 1 && tagArr_1[1] == "1")
                            {
                                statkPanel_type.Visibility = Visibility.Visible;
                            }
                            if (tagArr_1.Length > 1 && tagArr_1[1] == "0")
                            {
                                statkPanel_type.Visibility = Visibility.Collapsed;
                            }
                            // A third flag of "0" hides the group button and its label.
                            if (tagArr_1.Length > 2 && tagArr_1[2] == "0")
                            {
                                btn_group.Visibility = Visibility.Collapsed;
                                txt_group.Visibility = Visibility.Collapsed;
                            }

                        }
                        else if (tagArr[1] == "0")
                        {
                            // Row 2 of myGrid gets zero height, so its content takes no space.
                            myGrid.RowDefinitions[2].Height = new GridLength(0);
                        }
                    }

                    // When the type panel is shown, its first radio button decides listType,
                    // overriding the value from the Tag, and the data is filtered again.
                    if (statkPanel_type.Visibility == Visibility.Visible)
                    {
                        // If radioBtn0 was not already checked, this raises Checked, and
                        // radioBtn_Checked starts its own reload alongside the SetFilter call
                        // below.
                        radioBtn0.IsChecked = true;
                        listType = radioBtn0.Tag.ToString();
                        SetFilter();
                    }

                    // The context menu is built here, once the Tag has been read.
                    this.myDataGrid.ContextMenu = this.CreateContentMenu();
                    this.myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                    // The handler is detached while the saved layout is restored, so the display
                    // index changes made by the restore are not saved back or broadcast.
                    this.myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    this.RestoreColumnSetting();
                    this.myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;



                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only a BASIC message with code LOGIN_OK changes state, and nothing in this class
                // clears isConnected again.
                if (MsgType == (int)CommandMsgType.BASIC && MsgCode == (int)CommandMsgBasic.LOGIN_OK)
                {
                    isConnected = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches the status list shown. The grid is unbound before the collection is cleared and
        /// replaced, and filtering runs off the UI thread.
        /// </summary>
        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radioBtn = sender as RadioButton;
                listType = radioBtn.Tag.ToString();
                // The selection is cleared before unbinding, so no stale selected item survives
                // the swap of collections.
                myDataGrid.SelectedIndex = -1;
                // Unbinding first keeps the grid from reacting to the Clear and to the inserts
                // that the filter pass queues.
                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                //如果Engine亂的話，清Data時可能會crash，所以重new一個Binding的物件
                reportDatas = new ObservableCollection<ReportData>();




                // A plain new thread runs the filter. It ends as soon as both of its posts are
                // queued.
                new Thread(() =>
                {
                    // isExecutionReport false makes new rows append, which keeps the source order.
                    SetFilter(null, false);
                    // The rebind is posted at ContextIdle. It therefore runs after all the
                    // Normal-priority inserts and removes that SetFilter queued.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            myDataGrid.ItemsSource = reportDatas;
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }));
                }).Start();

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This can run on worker threads. Every change to reportDatas is posted through the
        /// Dispatcher. When _reporData is given, only that one report is examined; otherwise the
        /// whole of Common.list_all_report is.
        /// </summary>
        public void SetFilter(List<string> _list_symbol = null, bool _isExecutionReport = true, ReportData _reporData = null, bool _isReloadByUser = false)
        {
            try
            {
                // The lock covers only the decision loop. The inserts and removes are posted
                // asynchronously, so they may still be waiting in the dispatcher queue after the
                // lock is released.
                lock (filterLock)
                {
                    // Set on entry and cleared on every exit path: the normal end, the early
                    // return for a single report, and the catch.
                    isfilter = true;
                    // The parameters are copied into locals, and the posted callbacks capture
                    // these copies.
                    ReportData _rptmp = _reporData;
                    List<string> _list_symbol_tmp = _list_symbol;
                    bool isExecutionReport = _isExecutionReport;
                    // Holds either the single report or a copy of all reports. The main loop below
                    // handles both cases the same way.
                    List<ReportData> report_list = new List<ReportData>();
                    // This single-report pass uses the same listType status rules as the full pass
                    // below, and the two must be kept in step. A report that no longer matches is
                    // removed at once.
                    if (_rptmp != null)
                    {
                        bool match_btnEnable = false;
                        // listType "0" shows every status. Types "1" and "2" also need quantity
                        // left or quantity filled. Type "6" follows the row's button state. The
                        // other types test ExecType against the lists in ToggleButtons.
                        if (listType == "0")
                        {
                            match_btnEnable = true;

                        }
                        else if (listType == "1" && ToggleButtons.list_execType1.Contains(_rptmp.ExecType) && _rptmp.LeavesQty > 0)
                        {
                            match_btnEnable = true;

                        }
                        else if (listType == "2" && ToggleButtons.list_execType2.Contains(_rptmp.ExecType) && _rptmp.CumQty > 0)
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "3" && ToggleButtons.list_execType3.Contains(_rptmp.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "4" && ToggleButtons.list_execType4.Contains(_rptmp.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "5" && (_rptmp.ExecType == 3 || _rptmp.ExecType == 4 || _rptmp.ExecType == 5 ||
                                                _rptmp.ExecType == 6 || _rptmp.ExecType == 7) && _rptmp.CumQty > 0)
                        {
                            // Type "5" is written out in place: ExecType 3 to 7 with some quantity
                            // filled.
                            match_btnEnable = true;

                        }
                        else if (listType == "6" && _rptmp.BtnEnable)
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "7" && ToggleButtons.list_execType7.Contains(_rptmp.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "8" && ToggleButtons.list_execType8.Contains(_rptmp.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "9" && ToggleButtons.list_execType9.Contains(_rptmp.ExecType))
                        {
                            // A listType outside "0" to "9" matches nothing here, so the report is
                            // removed.
                            match_btnEnable = true;
                        }



                        if (!match_btnEnable)
                        {
                            // The flag is cleared before this early return.
                            isfilter = false;
                            // RemoveItem does nothing when the report is not a row, because
                            // ObservableCollection.Remove then returns false.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), _rptmp);
                            // This path returns before the recount at the end of the method, so it
                            // starts the button recount here itself.
                            StartActiveParkRefreshTimer(500);
                            return;
                        }
                        else
                        {
                            if (_rptmp.ReportID != null)
                            {
                                // A report is only shown while its ReportID is still in
                                // Common.dict_reportData.
                                if (Common.dict_reportData.ContainsKey(_rptmp.ReportID))
                                {
                                    // The report then runs through the full check loop below,
                                    // where its status test is repeated.
                                    report_list.Add(_rptmp);
                                }
                            }

                        }
                    }
                    else
                    {
                        lock (Common.list_all_report)
                        {
                            // The list is copied under its lock, so the loop below can run without
                            // holding the lock while new reports arrive.
                            report_list = Common.list_all_report.ToList();
                        }
                    }
                    // During user reloads each decision is logged, so a missing row can be traced
                    // by the continue number in the log.
                    if (_isReloadByUser)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] list_report count=" + report_list.Count);
                    }
                    // Each report must pass these checks in order: still known by ID, position
                    // filter, extra symbol list, product filter, account filter, a non-negative
                    // ExecType, and membership in the selected group. It must then match the
                    // product type. Any failure posts a removal, so a reload also drops rows that
                    // no longer qualify.
                    foreach (ReportData rd in report_list)
                    {
                        // Rows with ExecType 13 in list type "0" are also logged at every decision
                        // point.
                        if (rd.ExecType == 13 && listType == "0")
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                        }
                        // Unlike the later checks, this one posts no removal. After a full reload
                        // the collection is new, so the report is simply never added.
                        if (rd.ReportID == null || !Common.dict_reportData.ContainsKey(rd.ReportID))
                        {
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......0");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......0");
                            }
                            continue;
                        }
                        // The same status rules as in the single-report block above.
                        bool match_btnEnable = false;
                        if (listType == "0")
                        {
                            match_btnEnable = true;

                        }
                        else if (listType == "1" && ToggleButtons.list_execType1.Contains(rd.ExecType) && rd.LeavesQty > 0)
                        {
                            match_btnEnable = true;

                        }
                        else if (listType == "2" && ToggleButtons.list_execType2.Contains(rd.ExecType) && rd.CumQty > 0)
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "3" && ToggleButtons.list_execType3.Contains(rd.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "4" && ToggleButtons.list_execType4.Contains(rd.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "5" && (rd.ExecType == 3 || rd.ExecType == 4 || rd.ExecType == 5 ||
                                                rd.ExecType == 6 || rd.ExecType == 7) && rd.CumQty > 0)
                        {
                            match_btnEnable = true;

                        }
                        else if (listType == "6" && rd.BtnEnable)
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "7" && ToggleButtons.list_execType7.Contains(rd.ExecType))
                        {

                            match_btnEnable = true;

                        }
                        else if (listType == "8" && ToggleButtons.list_execType8.Contains(rd.ExecType))
                        {
                            match_btnEnable = true;
                        }
                        else if (listType == "9" && ToggleButtons.list_execType9.Contains(rd.ExecType))
                        {
                            match_btnEnable = true;
                        }
                        if (_isReloadByUser)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] cond=" + match_btnEnable.ToString() + " ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " listType=" + listType);
                        }
                        // The position filter applies only while enablePositionFilter is set and
                        // some symbols are listed.
                        if (enablePositionFilter && Common.list_filter_position_symbol.Count > 0 && !Common.list_filter_position_symbol.Contains(rd.Symbol))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......1");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......1");
                            }
                            continue;
                        }
                        else if (list_extra_symbol_filter.Count > 0 && !list_extra_symbol_filter.Contains(rd.Symbol))
                        {
                            // A removal is posted for a failed extra-symbol check. Every failed
                            // check below follows the same pattern.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......2");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......2");
                            }
                            continue;
                        }
                        else if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(rd.SpreadType + "," + rd.Symbol))
                        {
                            // Key example: SpreadType "0" with symbol S gives "0,S", the same form
                            // that the product popup stores.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......3");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......3");
                            }
                            continue;
                        }
                        else if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(rd.BrokerID + "-" + rd.Account))
                        {
                            // Key example: BrokerID "B" with Account "A" gives "B-A".
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......4");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......4");
                            }
                            continue;
                        }
                        else if (rd.ExecType < 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......5");
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......5");
                            }
                            continue;
                        }


                        // A report whose account is not in the selected group's shown accounts
                        // falls through to the removal at the end of the loop.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                        {
                            // The group's list of shown accounts uses the same "broker-account"
                            // key as the account filter.
                            if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(rd.BrokerID + "-" + rd.Account))
                            {

                                // productType selects the product types: 0 shows all, 1 shows
                                // stocks ("TC.S."), 2 shows futures ("TC.F.", "TC.F2." or
                                // "TC.FO."). Types 3 and 4 depend on the symbol list given to
                                // SetFilter.
                                if (ToggleButtons.productType == 0)
                                {
                                    // A report that fails the status test but passes the group and
                                    // product tests still gets a removal, so a change of status
                                    // takes the row out.
                                    if (match_btnEnable)
                                    {
                                        // C# gives each foreach iteration its own rd, so every
                                        // posted callback works on its own report.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                // Rows are matched by ReportID. An existing row is
                                                // replaced in place by the new object, so an update
                                                // never creates a duplicate.
                                                var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                if (old_rd == null)
                                                {
                                                    // A live execution report goes on top and is
                                                    // scrolled into view. A bulk load appends, so the
                                                    // grid keeps the source order.
                                                    if (isExecutionReport)
                                                    {
                                                        InsertItem(rd);
                                                        myDataGrid.ScrollIntoView(rd);
                                                    }
                                                    else
                                                    {
                                                        AddItem(rd);
                                                    }
                                                    if (_isReloadByUser)
                                                    {
                                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                    }
                                                    if (rd.ExecType == 13 && listType == "0")
                                                    {
                                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 1 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                    }
                                                }
                                                else
                                                {
                                                    if (old_rd != rd)
                                                    {
                                                        // Setting through the indexer keeps the row's
                                                        // position and raises a Replace change for the grid.
                                                        reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                    }

                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                                    }
                                    if (_isReloadByUser)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......6");
                                    }
                                    if (rd.ExecType == 13 && listType == "0")
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......6");
                                    }
                                    // continue skips the final removal, which is meant only for
                                    // reports that no rule accepted.
                                    continue;
                                }
                                else if (ToggleButtons.productType == 1 && rd.Symbol.Contains("TC.S."))
                                {
                                    // The same insert, replace or remove steps as for type 0,
                                    // applied to stock symbols only.
                                    if (match_btnEnable)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                if (old_rd == null)
                                                {
                                                    if (isExecutionReport)
                                                    {
                                                        InsertItem(rd);
                                                        myDataGrid.ScrollIntoView(rd);
                                                    }
                                                    else
                                                    {
                                                        AddItem(rd);
                                                    }
                                                    if (_isReloadByUser)
                                                    {
                                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                    }
                                                    if (rd.ExecType == 13 && listType == "0")
                                                    {
                                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 2 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                    }
                                                }
                                                else
                                                {
                                                    if (old_rd != rd)
                                                    {
                                                        reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                    }

                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);

                                    }
                                    if (_isReloadByUser)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......7");
                                    }
                                    if (rd.ExecType == 13 && listType == "0")
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......7");
                                    }
                                    continue;
                                }
                                else if (ToggleButtons.productType == 2)
                                {
                                    // A type 2 report that is not a future leaves this block. No
                                    // rule below accepts type 2, so it reaches the final removal.
                                    if (rd.Symbol.Contains("TC.F.") || rd.Symbol.Contains("TC.F2.") || rd.Symbol.Contains("TC.FO."))
                                    {
                                        if (match_btnEnable)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                    if (old_rd == null)
                                                    {
                                                        if (isExecutionReport)
                                                        {
                                                            InsertItem(rd);
                                                            myDataGrid.ScrollIntoView(rd);
                                                        }
                                                        else
                                                        {
                                                            AddItem(rd);
                                                        }
                                                        if (_isReloadByUser)
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                        }
                                                        if (rd.ExecType == 13 && listType == "0")
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 3 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (old_rd != rd)
                                                        {
                                                            reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                        }

                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);

                                        }
                                        if (_isReloadByUser)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......8");
                                        }
                                        if (rd.ExecType == 13 && listType == "0")
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......8");
                                        }
                                        continue;
                                    }

                                }

                                // Without a symbol list, productType 3 accepts every listed
                                // product family. With a list, options and spreads always pass,
                                // and other products must match the list.
                                if (_list_symbol_tmp == null || _list_symbol_tmp.Count == 0)
                                {
                                    // Type 3 without a symbol list accepts these six prefixes. Any
                                    // other symbol goes on to the final removal.
                                    if (ToggleButtons.productType == 3 && (rd.Symbol.Contains("TC.O.") || rd.Symbol.Contains("TC.F.") || rd.Symbol.Contains("TC.S.") || rd.Symbol.Contains("TC.F2.") || rd.Symbol.Contains("TC.O2.") || rd.Symbol.Contains("TC.FO.")))
                                    {
                                        if (match_btnEnable)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                    if (old_rd == null)
                                                    {
                                                        if (isExecutionReport)
                                                        {
                                                            InsertItem(rd);
                                                            myDataGrid.ScrollIntoView(rd);
                                                        }
                                                        else
                                                        {
                                                            AddItem(rd);
                                                        }
                                                        if (_isReloadByUser)
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                        }

                                                        if (rd.ExecType == 13 && listType == "0")
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 4 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if (old_rd != rd)
                                                        {
                                                            reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                        }

                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);

                                        }
                                        if (_isReloadByUser)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......9");
                                        }
                                        if (rd.ExecType == 13 && listType == "0")
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......9");
                                        }
                                        continue;
                                    }
                                }
                                else
                                {
                                    // The symbol is split on '.', so for example "W.X.Y.Z.V" gives
                                    // five parts.
                                    var arr = rd.Symbol.Split('.');
                                    // Symbols with fewer than four dot-separated parts cannot be
                                    // compared with the symbol list and are removed.
                                    if (arr.Length < 4)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                                        if (_isReloadByUser)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......10");
                                        }
                                        if (rd.ExecType == 13 && listType == "0")
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......10");
                                        }
                                        continue;
                                    }

                                    // For the symbol "A.B.C.D.E", the product key is "A.B.C.D" and
                                    // the option key is "A.B.C". A list entry matching either key
                                    // passes.
                                    var product = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
                                    var option = string.Format("{0}.{1}.{2}", arr[0], arr[1], arr[2]);
                                    // With a list, type 3 accepts option, option-spread and
                                    // "TC.FO." symbols without a list match. Other symbols need
                                    // their product key or option key in the list.
                                    if (ToggleButtons.productType == 3 && (rd.Symbol.Contains("TC.O.") || rd.Symbol.Contains("TC.O2.") || rd.Symbol.Contains("TC.FO.") || _list_symbol_tmp.Contains(product) || _list_symbol_tmp.Contains(option)))
                                    {
                                        if (match_btnEnable)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                    if (old_rd == null)
                                                    {
                                                        if (isExecutionReport)
                                                        {
                                                            InsertItem(rd);
                                                            myDataGrid.ScrollIntoView(rd);
                                                        }
                                                        else
                                                        {
                                                            AddItem(rd);
                                                        }
                                                        if (_isReloadByUser)
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                        }

                                                        if (rd.ExecType == 13 && listType == "0")
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 5 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (old_rd != rd)
                                                        {
                                                            reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                        }

                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);

                                        }
                                        if (_isReloadByUser)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......11");
                                        }
                                        if (rd.ExecType == 13 && listType == "0")
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......11");
                                        }
                                        continue;
                                    }
                                    else if (ToggleButtons.productType == 4 && (_list_symbol_tmp.Contains(product) || _list_symbol_tmp.Contains(option)))
                                    {
                                        // Type 4 accepts only list matches. With no list, the
                                        // branch above has no type 4 rule, so every type 4 report
                                        // is removed.
                                        if (match_btnEnable)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    var old_rd = reportDatas.FirstOrDefault(r => r.ReportID == rd.ReportID);

                                                    if (old_rd == null)
                                                    {
                                                        if (isExecutionReport)
                                                        {
                                                            InsertItem(rd);
                                                            myDataGrid.ScrollIntoView(rd);
                                                        }
                                                        else
                                                        {
                                                            AddItem(rd);
                                                        }
                                                        if (_isReloadByUser)
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] add ReportID=" + rd.ReportID);
                                                        }
                                                        if (rd.ExecType == 13 && listType == "0")
                                                        {
                                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] 6 add ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (old_rd != rd)
                                                        {
                                                            reportDatas[reportDatas.IndexOf(old_rd)] = rd;
                                                        }

                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                                        }
                                        if (_isReloadByUser)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......12");
                                        }
                                        if (rd.ExecType == 13 && listType == "0")
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......12");
                                        }
                                        continue;
                                    }
                                }

                                // The group matched but no product rule accepted the report, so it
                                // is removed.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                                if (_isReloadByUser)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......13");
                                }
                                if (rd.ExecType == 13 && listType == "0")
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......13");
                                }
                                continue;
                            }
                            // Reached when the group exists but this account is not shown in it.
                            // The removal after the group check follows.
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] dict_showAcc does not contain account=" + rd.Account);
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] dict_showAcc does not contain account=" + rd.Account + " ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                            }
                        }
                        else
                        {
                            // Reached when ToggleButtons.groupID has no entry in
                            // Common.dict_groupID_showAcc. In that case every report is removed.
                            if (_isReloadByUser)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] dict_showAcc does not contain groupID=" + ToggleButtons.groupID);
                            }
                            if (rd.ExecType == 13 && listType == "0")
                            {
                                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] dict_showAcc does not contain groupID=" + ToggleButtons.groupID + " ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType);
                            }
                        }

                        // Reached when the group or account lookup fails.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), rd);
                        if (_isReloadByUser)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] continue......13");
                        }
                        if (rd.ExecType == 13 && listType == "0")
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetFilter] ReportID=" + rd.ReportID + " ExecType=" + rd.ExecType + " continue......13");
                        }

                    }
                    // Normal end of a pass. The early return and the catch also clear the flag.
                    isfilter = false;




                }
                // The timer runs after every call, including single-report calls, so the bulk
                // button visibility follows the rows.
                StartActiveParkRefreshTimer(500);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // By this point the exception has already left the lock block, so the lock is
                // released.
                isfilter = false;
            }
        }

        /// <summary>
        /// One-shot timer. While a run is still pending, further calls start nothing new, so a
        /// burst of updates leads to one recount.
        /// </summary>
        public void StartActiveParkRefreshTimer(int dueTime = 500)
        {
            try
            {
                if (refreshTimer2 == null)
                {
                    // Timeout.Infinite as the period makes the timer fire once, after dueTime
                    // milliseconds, on a thread-pool thread.
                    refreshTimer2 = new System.Threading.Timer(new TimerCallback(SetActiveParkButton), null, dueTime, Timeout.Infinite);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A timer callback, so it runs on a thread-pool thread. All work on reportDatas and
        /// uc2data is posted to the UI thread.
        /// </summary>
        private void SetActiveParkButton(object state)
        {
            // When the bulk buttons are hidden by the Tag, the timer reference is never cleared
            // here, so no further recount can start.
            if (isShowActiveAndPark)
            {
                // ContextIdle lets the queued Normal-priority inserts and removes finish first, so
                // the counts see the current rows.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;
                        uc2data.SellActiveVisibility = System.Windows.Visibility.Collapsed;
                        uc2data.AllActiveVisibility = System.Windows.Visibility.Collapsed;
                        uc2data.AllParkVisibility = System.Windows.Visibility.Collapsed;
                        int nActiveSell = 0;
                        int nActiveBuy = 0;
                        int nParkAll = 0;
                        // The rows are counted from a copy. ExecType 31 counts as an active order
                        // (buy "1" or sell "2") and 13 as a parked order.
                        foreach (ReportData rd in reportDatas.ToList())
                        {
                            // ExecType 31 rows are counted by BuySellForEditOrderWindow. A value
                            // other than "1" or "2" is not counted at all.
                            if (rd.ExecType == 31)
                            {
                                if (rd.BuySellForEditOrderWindow == "1")
                                {
                                    nActiveBuy++;
                                }
                                else if (rd.BuySellForEditOrderWindow == "2")
                                {
                                    nActiveSell++;
                                }
                            }
                            else if (rd.ExecType == 13)
                            {
                                nParkAll++;
                            }

                            // Counting stops once all three kinds have been seen, because only
                            // "any or none" matters.
                            if (nActiveBuy > 0 && nActiveSell > 0 && nParkAll > 0)
                            {
                                break;
                            }
                        }
                        if (nActiveBuy > 0)
                        {
                            uc2data.BuyActiveVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;

                        }
                        if (nActiveSell > 0)
                        {
                            uc2data.SellActiveVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            uc2data.SellActiveVisibility = System.Windows.Visibility.Collapsed;

                        }
                        // The all-active button is shown when either side has at least one
                        // ExecType 31 row.
                        if (nActiveBuy > 0 || nActiveSell > 0)
                        {
                            uc2data.AllActiveVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            uc2data.AllActiveVisibility = System.Windows.Visibility.Collapsed;

                        }
                        if (nParkAll > 0)
                        {
                            uc2data.AllParkVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            uc2data.AllParkVisibility = System.Windows.Visibility.Collapsed;

                        }
                        // The timer is cleared only after the counts are applied, so a call made
                        // during the recount does not queue a second one.
                        if (refreshTimer2 != null)
                        {
                            refreshTimer2.Dispose();
                            refreshTimer2 = null;
                        }
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetActiveParkButton] nActiveSell=" + nActiveSell + " nActiveBuy=" + nActiveBuy + " nParkAll=" + nParkAll);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Insert, add and remove accept object so that they fit ParameterizedThreadStart for
        /// Dispatcher.BeginInvoke. Anything that is not a ReportData is ignored.
        /// </summary>
        private void InsertItem(object item)
        {
            // Index 0 puts the newest report at the top of the grid.
            if (item is ReportData data)
                reportDatas.Insert(0, data);
        }

        private void AddItem(object item)
        {
            if (item is ReportData data)
                reportDatas.Add(data);
        }

        private void RemoveItem(object item)
        {
            // Remove uses the default equality of ReportData. When no row matches it returns false
            // and changes nothing.
            if (item is ReportData data)
                reportDatas.Remove(data);
        }

        /// <summary>
        /// Framework message handler. Group is the message name, and MsgData's format depends on
        /// it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Each message is matched by its name, and only the first matching branch runs.
                if (Group.ToString() == "OrderManager_ReQueryOrder_OK")
                {
                    // The re-query finished, so the loading overlay is hidden.
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "1 border_loading.Visibility=" + border_loading.Visibility);
                    }
                    // A finished query cancels the reload timeout, so the forced report reset in
                    // ReloadTimeOut does not run.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                }
                else if (Group.ToString() == "OrderManager_ReQueryOrder_Error")
                {
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "2 border_loading.Visibility=" + border_loading.Visibility);
                    }
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    // A null MsgData still hides the overlay and cancels the timer, but no dialog
                    // is shown.
                    if (MsgData != null)
                    {
                        // The error text is uppercased and its "ERROR:" prefix removed before the
                        // code prefix is examined. For example, "error:-300;B-A" becomes
                        // "-300;B-A".
                        string msg = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg);
                    }
                }
                else if (Group.ToString() == "OrderManager_ReportLoadOK")
                {
                    // This only hides the overlay. The rows themselves come from the CreateView
                    // message or the refresh messages.
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "3 border_loading.Visibility=" + border_loading.Visibility);
                    }

                }
                else if (Group.ToString() == "OrderManager_FilterPositionSymbol")
                {
                    if (enablePositionFilter)
                    {
                        // Drops filter symbols that the position grid no longer shows, then
                        // rebuilds the list. It iterates over a copy because entries are removed.
                        foreach (string symbol in Common.list_filter_position_symbol.ToList())
                        {
                            bool find = false;
                            // UserControl4.self is the position view's instance. Its grid items
                            // are read directly, so this branch has to run on the UI thread.
                            foreach (PositionData pd in UserControl4.self.myDataGrid.Items)
                            {
                                // A symbol stays in the filter only if some shown position row has
                                // it.
                                if (pd.Symbol == symbol && pd.IsShow)
                                {
                                    find = true;
                                    break;
                                }
                            }

                            if (!find)
                            {
                                Common.list_filter_position_symbol.Remove(symbol);
                            }
                        }
                        // The rows are rebuilt with the same unbind, replace and background filter
                        // steps as a status switch.
                        myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        //如果Engine亂的話，清Data時可能會crash，所以重new一個Binding的物件
                        reportDatas = new ObservableCollection<ReportData>();
                        new System.Threading.Thread(() =>
                        {
                            SetFilter(null, false);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    myDataGrid.ItemsSource = reportDatas;
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                            }));
                        }).Start();
                    }

                }
                else if (Group.ToString() == "OrderManager_ShowLoadingReport" || Group.ToString() == "OrderManager_ShowLoadingReportGroup")
                {
                    #region 下完Order後馬上要顯示Loading畫面的Message
                    // The loading overlay is shown only if one of the selected group's accounts is
                    // waiting for reports.
                    foreach (string _btid in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        // Every account of the group is checked, and the overlay is shown if any
                        // of them is waiting. An unknown groupID throws at the lookup above and
                        // ends in the outer catch.
                        if (ToggleButtons.list_showLoading_report.Contains(_btid))
                        {
                            border_loading.Visibility = System.Windows.Visibility.Visible;
                            if (listType == "0")
                            {
                                Logger.Debug(this, "4 border_loading.Visibility=" + border_loading.Visibility);
                            }
                            string dictionariesRPath = Prop.AppDictionariesRPath;
                            image_loading.GifSource = "pack://siteoforigin:,,,/" + dictionariesRPath + "Images/loading.gif";
                        }
                    }

                    #endregion
                }
                else if (Group.ToString() == "OrderManager_DeleteView" || Group.ToString() == "OrderManager_DeleteViewGroup")
                {
                    // Unbinds and empties the rows without replacing the collection. A later
                    // CreateView binds this same instance again.
                    myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                }
                else if (Group.ToString() == "OrderManager_CreateView" || Group.ToString() == "OrderManager_CreateViewGroup")
                {
                    string value = I4Framework.Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (value == "")
                    {
                        // Here SetFilter runs on the caller's thread, and the grid is bound only
                        // if it is currently unbound.
                        SetFilter(null, false);
                        if (myDataGrid.ItemsSource == null)
                        {
                            myDataGrid.ItemsSource = reportDatas;
                        }
                    }
                    else
                    {
                        List<string> _list_symbol = value.Split(',').ToList();
                        // isExecutionReport false appends the rows in source order.
                        SetFilter(_list_symbol, false);
                        if (myDataGrid.ItemsSource == null)
                        {
                            myDataGrid.ItemsSource = reportDatas;
                        }
                    }

                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "end view start");
                    // Only a reload started by the reload button hides the overlay here.
                    if (isReloading)
                    {
                        isReloading = false;
                        border_loading.Visibility = System.Windows.Visibility.Collapsed;
                        if (listType == "0")
                        {
                            Logger.Debug(this, "5 border_loading.Visibility=" + border_loading.Visibility);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_ChangeDisplayIndex")
                {
                    // Another view saved a new column order. The handler is detached while the
                    // layout is restored; otherwise the restore would save again and send another
                    // ChangeDisplayIndex.
                    this.myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    this.RestoreColumnSetting();
                    this.myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_BindingReportData")
                {
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // An empty string means no symbol list, and any other text is split on commas.
                    // A null MsgData throws and ends in the catch.
                    string tagStr = MsgData.ToString();
                    if (tagStr == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> _list_symbol = tagStr.Split(',').ToList();
                        // The default isExecutionReport value, true, inserts new rows at the top.
                        SetFilter(_list_symbol);
                    }

                }
                else if (Group.ToString() == "OrderManager_RefreshReportDataByGroupType")
                {
                    // For example, "1,2" refreshes only the views whose listType is "1" or "2".
                    string[] types = MsgData.ToString().Split(',');
                    if (types.Contains(listType))
                    {
                        // Any pending cell edit is committed before the rows can change.
                        myDataGrid.CommitEdit();
                        SetFilter();
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshReportData" || Group.ToString() == "OrderManager_RefreshReportData_Now" || Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_UpdateExtraSymbolFilter")
                {
                    if (listType == "0")
                    {
                        Logger.Debug(this, "[OnFrameworkMessageEx] Group=" + Group.ToString());
                    }
                    // When a group is selected, a refresh must carry that same group ID. Refreshes
                    // with an empty ID or another group's ID are ignored.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }

                    // The overlay stays visible until SetItemsSource binds the grid again.
                    border_loading.Visibility = System.Windows.Visibility.Visible;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "6 border_loading.Visibility=" + border_loading.Visibility);
                    }

                    myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                    //如果Engine亂的話，清Data時可能會crash，所以重new一個Binding的物件
                    reportDatas = new ObservableCollection<ReportData>();

                    // Filtering runs on the thread pool. SetItemsSource rebinds the grid and hides
                    // the loading overlay.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(SetItemsSource));


                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // int.Parse throws on non-numeric data. productType is shared through
                    // ToggleButtons, so it affects every view.
                    int productType = int.Parse(MsgData.ToString());
                    // Only the shared value changes here. The rows are filtered by it on the next
                    // pass.
                    ToggleButtons.productType = productType;
                }
                else if (Group.ToString() == "OrderManager_ReportFreezeColumn")
                {
                    // The sending view stored this value in subitem_Click, so here it is only
                    // applied, not saved.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportColumnIndex")
                {
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;

                    // Reads the saved column info again with the display-index handler detached,
                    // so nothing is saved or broadcast during the restore.
                    Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Enables the bulk cancel, reload and all-market controls. The Disable message
                    // below turns the same three off.
                    btn_allcancel.IsEnabled = true;
                    btn_reload.IsEnabled = true;
                    stackPanel_allMarket.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_allcancel.IsEnabled = false;
                    btn_reload.IsEnabled = false;
                    stackPanel_allMarket.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The format is "fontSize|rowHeight", for example "16|34".
                    string[] sizeSetting = MsgData.ToString().Split('|');
                    // Convert.ToInt32 throws on non-numeric text. Text without '|' throws at
                    // sizeSetting[1], after FontSize has already been set.
                    myDataGrid.FontSize = (double)Convert.ToInt32(sizeSetting[0]);
                    myDataGrid.RowHeight = (double)Convert.ToInt32(sizeSetting[1]);
                    // ApplicationIdle waits until the new font size has been laid out before the
                    // columns are measured again.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting each width to 0 and then back to Auto makes the grid
                                // measure the columns again for the new font size.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }));

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Thread-pool callback queued by the refresh messages once they have unbound the grid and
        /// replaced the collection.
        /// </summary>
        private void SetItemsSource(object state)
        {
            try
            {
                if (listType == "0")
                {
                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[SetItemsSource] SetFilter");
                }
                // This runs on the thread pool. The rebind below is queued after the inserts
                // posted by SetFilter.
                SetFilter(null, false);



                // DataBind is a lower priority than Normal, so this runs after the Normal-priority
                // inserts and removes that SetFilter posted.
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new ThreadStart(() =>
                {
                    try
                    {
                        // The overlay is hidden only when this callback does the binding. If the
                        // grid was bound by something else first, the overlay is left as it is.
                        if (myDataGrid.ItemsSource == null)
                        {
                            myDataGrid.ItemsSource = reportDatas;
                            border_loading.Visibility = System.Windows.Visibility.Collapsed;
                            if (listType == "0")
                            {
                                Logger.Debug(this, "7 border_loading.Visibility=" + border_loading.Visibility);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[btn_allcancel_Click] start");
                // The confirmation dialog depends on the list type: 19 for types 0, 1 and 6, and
                // 22 for type 4. Other types go straight on. A dialog closed without a result does
                // not stop the action.
                if (ToggleButtons.VersionType == "TW")
                {
                    int dialogType = 0;
                    if (listType == "0" || listType == "1" || listType == "6")
                    {
                        dialogType = 19;
                    }
                    else if (listType == "4")
                    {
                        dialogType = 22;
                    }
                    if (dialogType > 0)
                    {
                        DialogWindow dialog = new DialogWindow(dialogType);
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.ShowDialog();
                        if (dialog.DialogResult != null && dialog.DialogResult == false)
                        {
                            return;
                        }
                    }

                }

                // The IDs to cancel, in the order they will be sent.
                List<string> rlt = new List<string>();
                List<string> rlt2 = new List<string>();
                // Only rows that are currently visible and enabled are cancelled, and each
                // ReportID is taken once.
                foreach (ReportData report in myDataGrid.Items)
                {
                    // Rows are read from myDataGrid.Items, so only rows currently in the grid
                    // count. A row whose BtnEnable is false is never cancelled here.
                    if (report.BtnEnable && !rlt.Contains(report.ReportID))
                    {

                        // For a spread, the two legs are prefixed SPA_ and SPB_ and carry a ":"
                        // suffix. For example, "SPA_123:1" gives "123". Only the first leg found
                        // for a base ID is cancelled. The duplicate check compares base IDs
                        // against IDs already taken.
                        if (report.ReportID.StartsWith("SPA_") || report.ReportID.StartsWith("SPB_"))
                        {
                            string sreportid = report.ReportID.Replace("SPA_", "").Replace("SPB_", "").Split(':')[0];
                            bool isdup = false;
                            foreach (string rid in rlt)
                            {
                                // IDs already taken are reduced the same way. A plain ID equal to
                                // a spread's base ID therefore also counts as a duplicate.
                                if (rid.Replace("SPA_", "").Replace("SPB_", "").Split(':')[0] == sreportid)
                                {
                                    isdup = true;
                                    break;
                                }
                            }
                            if (!isdup)
                            {
                                rlt.Add(report.ReportID);
                            }

                        }
                        else
                        {
                            // Sliced orders go to the front of the list, so they are cancelled
                            // before the others.
                            if (report.SlicedType > 0)
                            {
                                rlt.Insert(0, report.ReportID);
                            }
                            else
                            {
                                rlt.Add(report.ReportID);
                            }
                        }

                    }
                }

                if (rlt.Count > 0)
                {
                    // Final confirmation showing the number of orders to cancel. The cancels are
                    // sent with flow control.
                    Window win = TCoreAPI.Util.ShowDialogMessage(5, rlt.Count.ToString(), Application.Current.MainWindow);
                    // A dialog closed without a result does not stop the cancels. Only an explicit
                    // false does.
                    if (win != null && win.DialogResult != null && win.DialogResult == false) { return; }
                    foreach (string tr in rlt)
                    {
                        // During a bulk cancel no error is shown per order. CancelReport only logs
                        // a failure, using flow control.
                        CancelReport(tr, false, true);
                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #region push mcc的側邊鈕
        private void Btn_allChase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[Btn_allChase_Click] start");
                // On TW, list types "0", "1" and "6" confirm with dialog 21 and type "4" with
                // dialog 24. Other list types need no confirmation.
                if (ToggleButtons.VersionType == "TW")
                {
                    int dialogType = 0;
                    if (listType == "0" || listType == "1" || listType == "6")
                    {
                        dialogType = 21;
                    }
                    else if (listType == "4")
                    {
                        dialogType = 24;
                    }
                    if (dialogType > 0)
                    {
                        DialogWindow dialog = new DialogWindow(dialogType);
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.ShowDialog();
                        if (dialog.DialogResult != null && dialog.DialogResult == false)
                        {
                            return;
                        }
                    }

                }
                List<string> rlt = new List<string>();
                List<string> rlt2 = new List<string>();
                foreach (ReportData report in myDataGrid.Items)
                {
                    // Only order type 2 with the market button enabled can be chased.
                    if (report.OrderType == 2 && report.MarketBtnEnable && !rlt.Contains(report.ReportID))
                    {
                        rlt.Add(report.ReportID);
                    }
                }
                if (rlt.Count > 0)
                {
                    // The number of ticks comes from the up-down control.
                    int tick = intUpDown_tick.Value.Value;
                    // Holds the last negative result. 0 means every chase succeeded or sent
                    // nothing.
                    int ret_value = 0;
                    foreach (string tr in rlt)
                    {
                        // With showErrMsg false, ChaseOrder only logs a failure, and this handler
                        // shows a single dialog afterwards.
                        int ret = ChaseOrder(tr, tick, false);
                        if (ret < 0)
                        {
                            // Only the last failure code is shown, once, after every chase has
                            // been sent.
                            ret_value = ret;
                        }

                    }
                    if (ret_value < 0)
                    {
                        string errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret_value);
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[Btn_allChase_Click] ReplaceOrder error message = " + errMsg);
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.txtBlock1.Text = errMsg;
                        dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                        dialog.btn_ok.Margin = new Thickness(0);
                        dialog.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_allMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[Btn_allMarket_Click] start");

                if (ToggleButtons.VersionType == "TW")
                {
                    int dialogType = 0;
                    if (listType == "0" || listType == "1" || listType == "6")
                    {
                        dialogType = 20;
                    }
                    else if (listType == "4")
                    {
                        dialogType = 23;
                    }
                    if (dialogType > 0)
                    {
                        DialogWindow dialog = new DialogWindow(dialogType);
                        dialog.Owner = Application.Current.MainWindow;
                        dialog.ShowDialog();
                        if (dialog.DialogResult != null && dialog.DialogResult == false)
                        {
                            return;
                        }
                    }

                }
                List<string> rlt = new List<string>();
                List<string> rlt2 = new List<string>();
                // Maps a symbol to its conversion text. A symbol seen on several rows keeps the
                // text returned last.
                Dictionary<string, string> mktrans = new Dictionary<string, string>();
                foreach (ReportData report in myDataGrid.Items)
                {
                    // Symbols that do not accept market orders are collected first, so the user
                    // confirms the converted order type once for all of them. ChangeToMarket is
                    // then called without its own per-order prompt.
                    if (report.MarketBtnEnable && !rlt.Contains(report.ReportID))
                    {
                        rlt.Add(report.ReportID);
                        // Queried once per ReportID. A non-empty result means the symbol needs a
                        // conversion.
                        string isNoMarketTrans = ToggleButtons.TradeAPI.GetNoMarketTrans(report.BrokerID + "-" + report.Account, report.Symbol);
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[Btn_allMarket_Click] GetNoMarketTrans brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " result=" + isNoMarketTrans);
                        if (!string.IsNullOrEmpty(isNoMarketTrans))
                        {
                            mktrans[report.Symbol] = isNoMarketTrans;
                        }
                    }
                }
                if (rlt.Count > 0)
                {
                    // The shared prompt is shown only when at least one symbol needs a conversion.
                    if (mktrans.Count > 0)
                    {
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.NoMarketTrans", "部份商品不支援市价单，是否根据市价转换设定送出替换的类型委托？").ToString();
                        dialog.Owner = Window.GetWindow(this);
                        dialog.ShowDialog();
                        // Closing this dialog without a result also cancels the whole action.
                        if (dialog.DialogResult == null || dialog.DialogResult == false) { return; }
                    }

                    foreach (string tr in rlt)
                    {
                        // Both flags are false: no per-order conversion prompt and no error
                        // dialog. Failures are only logged.
                        ChangeToMarket(tr, false, false);
                    }


                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[btn_allcancel_Click] start");
                // The row's ReportID is carried in the button's Tag.
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string reportId = btn.Tag.ToString();
                    // A single cancel shows its error in a dialog and sends no flow-control
                    // option.
                    CancelReport(reportId, true, false);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_Activate_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string reportId = btn.Tag.ToString();
                // Action 1 for the Activate button of a row.
                ChangeOrderAction(reportId, 1);
            }
        }

        private void btn_Park_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string reportId = btn.Tag.ToString();
                // Action 2 for the Park button of a row.
                ChangeOrderAction(reportId, 2);
            }
        }

        /// <summary>
        /// lAction 1 activates an order and 2 parks it. The result is only logged.
        /// </summary>
        void ChangeOrderAction(string ReportID, int lAction)
        {
            try
            {
                int ret = ToggleButtons.TradeAPI.ChangeOrderAction(ReportID, lAction);
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, Application.Current, "ChangeOrderAction ReportID=" + ReportID + " Action=" + lAction + " ret=" + ret);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns the ReplaceOrder code, or 0 when nothing was sent (unknown report or no quantity
        /// left). A negative value is an error code.
        /// </summary>
        int ChaseOrder(string reportID, int tick, bool showErrMsg)
        {
            int ret = 0;

            try
            {
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChaseOrder] reportID=" + reportID);
                // An unknown ID returns 0 without sending anything.
                if (Common.reportMap.ContainsKey(reportID))
                {
                    RPTExecutionReport report = Common.reportMap[reportID];
                    // An order with nothing left returns 0.
                    if (report.LeavesQty > 0)
                    {
                        NOPReplaceOrder replace = new NOPReplaceOrder();
                        // Replace type 8 is the chase. Price carries the number of ticks, not a
                        // price.
                        replace.ReplaceExecType = 8;
                        replace.ReportID = report.ReportID;
                        // For example, a tick value of 3 sends Price = 3.
                        replace.Price = tick;

                        int tif = 0;
                        Dictionary<string, List<string>> dict_ordermatrix = new Dictionary<string, List<string>>();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChaseOrder] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix start...");

                        // The matrix text looks like "LIMIT:IOC,ROD;MARKET:IOC". It is uppercased,
                        // each ';' entry becomes a type with its time-in-force list, and an entry
                        // without ':' throws into the catch.
                        string ordertypeMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(report.BrokerID, report.Account, report.Symbol, 0).ToUpper();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChaseOrder] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix=" + ordertypeMatrix);
                        // For example, "LIMIT:IOC,ROD;MARKET:IOC;" gives two entries. The empty
                        // text after the last ';' is skipped.
                        string[] otm = ordertypeMatrix.Split(';');
                        foreach (string o in otm)
                        {
                            if (o != "")
                            {
                                string[] ot = o.Split(':');
                                var tifs = ot[1].Split(',').ToList();
                                // A type listed twice keeps its last list of time-in-force values.
                                dict_ordermatrix[ot[0]] = tifs;
                            }
                        }
                        // Time in force preference is ROD (1), then IOC (2), then FOK (3). With no
                        // LIMIT entry, 1 is used. A LIMIT entry listing none of the three leaves
                        // 0.
                        if (dict_ordermatrix.ContainsKey("LIMIT"))
                        {
                            var tifs = dict_ordermatrix["LIMIT"];
                            if (tifs.Contains("ROD"))
                            {
                                tif = 1;
                            }
                            else if (tifs.Contains("IOC"))
                            {
                                tif = 2;
                            }
                            else if (tifs.Contains("FOK"))
                            {
                                tif = 3;
                            }
                        }
                        else
                        {
                            tif = 1;
                        }


                        replace.TimeInForce = tif;



                        // The result is returned to the caller, who may show a dialog of its own.
                        ret = ToggleButtons.TradeAPI.ReplaceOrder(replace);
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, Application.Current, "[ChaseOrder] ReplaceOrder ReportID=" + replace.ReportID + " ReplaceExecType=" + replace.ReplaceExecType + " TimeInForce=" + replace.TimeInForce + " Price=" + replace.Price + " ret=" + ret);
                        if (ret < 0)
                        {
                            string errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChaseOrder] ReplaceOrder error message = " + errMsg + " ReportID = " + replace.ReportID);
                            // The error dialog is posted, so a bulk chase can call this with false
                            // and show a single dialog itself.
                            if (showErrMsg)
                            {
                                // Posted, so the dialog opens after the current handler returns.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                    dialog.Owner = Application.Current.MainWindow;
                                    dialog.txtBlock1.Text = errMsg;
                                    dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                    dialog.btn_ok.Margin = new Thickness(0);
                                    dialog.ShowDialog();

                                }));

                            }

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;

        }
        /// <summary>
        /// 改成市價
        /// </summary>
        void ChangeToMarket(string reportID, bool showNoMarketTrans, bool showErrMsg)
        {
            try
            {
                // Replace type 6 converts an order to market. The time in force is chosen from the
                // MARKET entry, with the same preference as ChaseOrder, but defaults to IOC (2)
                // when there is no MARKET entry.
                I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] reportID=" + reportID);
                // An unknown ID, or an order without leaves quantity, sends nothing.
                if (Common.reportMap.ContainsKey(reportID))
                {
                    RPTExecutionReport report = Common.reportMap[reportID];
                    if (report.LeavesQty > 0)
                    {
                        NOPReplaceOrder replace = new NOPReplaceOrder();
                        replace.ReplaceExecType = 6;
                        replace.ReportID = report.ReportID;

                        int tif = 0;
                        Dictionary<string, List<string>> dict_ordermatrix = new Dictionary<string, List<string>>();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix start...");
                        string ordertypeMatrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(report.BrokerID, report.Account, report.Symbol, 0).ToUpper();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " GetOrderTypeMatrix=" + ordertypeMatrix);
                        string[] otm = ordertypeMatrix.Split(';');
                        foreach (string o in otm)
                        {
                            if (o != "")
                            {
                                string[] ot = o.Split(':');
                                var tifs = ot[1].Split(',').ToList();
                                dict_ordermatrix[ot[0]] = tifs;
                            }
                        }
                        if (dict_ordermatrix.ContainsKey("MARKET"))
                        {
                            var tifs = dict_ordermatrix["MARKET"];
                            if (tifs.Contains("ROD"))
                            {
                                tif = 1;
                            }
                            else if (tifs.Contains("IOC"))
                            {
                                tif = 2;
                            }
                            else if (tifs.Contains("FOK"))
                            {
                                tif = 3;
                            }
                        }
                        else
                        {
                            // Unlike ChaseOrder, a missing MARKET entry means IOC (2), not ROD
                            // (1).
                            tif = 2;
                        }


                        replace.TimeInForce = tif;


                        #region 檢查是否為不支援市價
                        // Only single-row calls ask here. The bulk button asks once for all
                        // symbols and then calls with false.
                        if (showNoMarketTrans)
                        {
                            string strGetNoMarketTrans = ToggleButtons.TradeAPI.GetNoMarketTrans(report.BrokerID + "-" + report.Account, report.Symbol);
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] GetNoMarketTrans brokerid=" + report.BrokerID + " account=" + report.Account + " symbol=" + report.Symbol + " result=" + strGetNoMarketTrans);
                            if (strGetNoMarketTrans != "")
                            {
                                // Written by the posted dialog callback and read once Wait
                                // returns.
                                bool bCancel = false;

                                // Wait blocks until the posted dialog callback has run, so bCancel
                                // holds the user's answer before ReplaceOrder is reached.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    Window win = TCoreAPI.Util.ShowMarketDialogMessage(strGetNoMarketTrans, Window.GetWindow(this), report.Symbol);
                                    if (win != null)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] DialogResult=" + win.DialogResult);
                                        // Only an explicit No cancels. Closing the dialog without
                                        // a result still sends the replace.
                                        if (win.DialogResult != null && win.DialogResult == false)
                                        {
                                            bCancel = true;
                                        }
                                    }

                                })).Wait();

                                if (bCancel)
                                {
                                    return;
                                }

                            }
                        }
                        #endregion

                        int ret = ToggleButtons.TradeAPI.ReplaceOrder(replace);
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, Application.Current, "[ChangeToMarket] ReplaceOrder ReportID=" + replace.ReportID + " ReplaceExecType=" + replace.ReplaceExecType + " TimeInForce=" + replace.TimeInForce + " ret=" + ret);
                        if (ret < 0)
                        {
                            string errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ChangeToMarket] ReplaceOrder error message = " + errMsg + " ReportID = " + replace.ReportID);
                            if (showErrMsg)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                    dialog.Owner = Application.Current.MainWindow;
                                    dialog.txtBlock1.Text = errMsg;
                                    dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                    dialog.btn_ok.Margin = new Thickness(0);
                                    dialog.ShowDialog();
                                }));

                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string reportId = btn.Tag.ToString();
                    // A single row asks about market conversion and shows errors in a dialog.
                    ChangeToMarket(reportId, true, true);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region 群組設定
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The group window is shared. When it already exists, its owner links are pointed
                // at this view and the position view link is cleared.
                if (SetGroupWindow.self == null)
                {

                    // The argument 1 is passed to the window's constructor, and parent_report
                    // links the window to this view.
                    SetGroupWindow setwindow = new SetGroupWindow(1);
                    setwindow.Owner = I4Framework.Prop.MainWindow;
                    setwindow.parent_report = this;
                    // Modal, so the handler waits until the window closes.
                    setwindow.ShowDialog();

                }
                else
                {
                    SetGroupWindow.self.parent_report = this;
                    SetGroupWindow.self.parent_position = null;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// needFlowControl adds "FlowControl;FitOrderFreq=1" to bulk cancels. Without a TradeAPI,
        /// the cancel is sent as a framework message and ret stays 0.
        /// </summary>
        void CancelReport(string reportID, bool showErrMsg, bool needFlowControl)
        {
            try
            {
                // Stays 0 when there is no TradeAPI, so no error text is looked up in that case.
                int ret = 0;
                if (ToggleButtons.TradeAPI != null)
                {
                    if (needFlowControl)
                    {
                        ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "FlowControl;FitOrderFreq=1");
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[CancelReport] CancelOrder reportID=" + reportID + " FlowControl;FitOrderFreq=1 return=" + ret);
                    }
                    else
                    {
                        ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[CancelReport] CancelOrder reportID=" + reportID + " return=" + ret);
                    }
                }
                else
                {
                    // Without a TradeAPI, the ReportID is sent as the message
                    // "Order.UserControl2.CancelReport".
                    I4Framework.Func.SendMessage(this, MessageType.MESSAGEEX, reportID, "Order.UserControl2.CancelReport");
                }

                if (ret < 0)
                {
                    // Error text is looked up as "OrderError.k" plus the code. For example, -5
                    // looks up "OrderError.k-5". A code with no text is logged nowhere and shown
                    // nowhere.
                    string error_msg = I4Framework.Func.GetResource("OrderError.k" + ret, "").ToString();
                    if (error_msg != "")
                    {
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[CancelOrder] CancelOrder error message = " + error_msg + " ReportID = " + reportID);

                        if (showErrMsg)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                                dialog.Owner = Application.Current.MainWindow;
                                dialog.txtBlock1.Text = error_msg;
                                dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                dialog.btn_ok.Margin = new Thickness(0);
                                dialog.ShowDialog();


                            }));
                        }


                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The Tag values 1 (freeze), 3 (export), 2 (column settings) and 99 (reload) drive
        /// subitem_Click. The freeze item must stay at index 0 because the ContextMenuOpening
        /// handler rewrites Items[0].
        /// </summary>
        public System.Windows.Controls.ContextMenu CreateContentMenu()
        {
            System.Windows.Controls.ContextMenu rlt = new System.Windows.Controls.ContextMenu();
            try
            {
                // Index 0, the freeze item. Its header and icon are swapped each time the menu
                // opens.
                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                item.Header = I4Framework.Func.GetResource("TradeReport.k60", "").ToString();
                item.Tag = 1;
                item.FontSize = 14;
                item.Click += subitem_Click;
                Image img = new Image();
                img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                item.Icon = img;
                rlt.Items.Add(item);

                // Index 1, Tag 3: exports the grid to CSV.
                System.Windows.Controls.MenuItem exportItem = new System.Windows.Controls.MenuItem();
                exportItem.Header = I4Framework.Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                exportItem.Tag = 3;
                exportItem.FontSize = 14;
                exportItem.Click += subitem_Click;
                img = new Image();
                img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                exportItem.Icon = img;
                rlt.Items.Add(exportItem);

                // Index 2 is a separator, not a MenuItem.
                rlt.Items.Add(new System.Windows.Controls.Separator());

                // Index 3, Tag 2: opens the column settings window.
                item = new System.Windows.Controls.MenuItem();
                item.Header = I4Framework.Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString(); //欄位設定
                item.Tag = 2;
                item.FontSize = 14;
                item.Click += subitem_Click;
                img = new Image();
                img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                item.Icon = img;
                rlt.Items.Add(item);

                // Index 4, Tag 99: reloads the rows. This item has no icon.
                item = new System.Windows.Controls.MenuItem();
                item.Header = I4Framework.Func.GetResource("TradeReport.k81", "Reload").ToString();//重讀
                item.Tag = 99;
                item.FontSize = 14;
                item.Click += subitem_Click;
                rlt.Items.Add(item);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // If building fails partway, the menu still holds the items added before the failure.
            return rlt;
        }
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = (MenuItem)sender;
                // Every item's Tag is an int set in CreateContentMenu, and int.Parse of its text
                // gives the value back.
                int tagId = int.Parse(item.Tag.ToString());
                switch (tagId)
                {
                    case 1:
                        // Acts as a toggle. When columns are already frozen, the index is reset so
                        // the count becomes 0. Otherwise a right-click on display index 3 freezes
                        // 4 columns.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            // For example, with 2 columns frozen the index is reset to -1 and the
                            // count becomes 0.
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = (frozenColumnIndex + 1);
                        // The count is stored and broadcast, and every report view applies it
                        // through the ReportFreezeColumn message.
                        I4Framework.Func.SetAppCommonProperty("OrderManager_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                        I4Framework.Func.SendMessage(this, MessageType.MESSAGEEX, myDataGrid.FrozenColumnCount, "OrderManager_ReportFreezeColumn");
                        break;
                    case 2:
                        // The click point is converted to screen coordinates and passed to
                        // ShowSettingWindow.
                        System.Windows.Point Point = Mouse.GetPosition(item);
                        System.Windows.Point screenPoint = item.PointToScreen(Point);
                        this.ShowSettingWindow(screenPoint);

                        break;
                    case 3:
                        // The export name is taken from resources.
                        Common.ExportCsv(myDataGrid, I4Framework.Func.GetResource("TradeReport.k622", "Report").ToString(), 1);
                        break;
                    case 99://重讀回報
                        // A user reload. The grid is unbound and gets a new collection. The filter
                        // runs inside the dispatcher callback, on the UI thread, with extra
                        // logging turned on.
                        myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[subitem_Click] reload report data...... clear reportDatas");
                        //如果Engine亂的話，清Data時可能會crash，所以重new一個Binding的物件
                        reportDatas = new ObservableCollection<ReportData>();
                        // The thread only posts the work. The filter itself runs later, on the UI
                        // thread, at ContextIdle.
                        new Thread(() =>
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[subitem_Click] reload report data...... start SetFilter");
                                    // _isReloadByUser true turns on SetFilter's logging for each
                                    // report.
                                    SetFilter(null, false, null, true);
                                    // SetFilter's posted inserts run only after this callback
                                    // returns, so this count is taken before they are applied.
                                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[subitem_Click] reportDatas count=" + reportDatas.Count);
                                    // The grid is bound before the queued inserts run, so it shows
                                    // the rows as they arrive.
                                    myDataGrid.ItemsSource = reportDatas;
                                    I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[subitem_Click] set reportDatas to ItemsSource");
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                            }));
                        }).Start();

                        break;
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void ShowSettingWindow(System.Windows.Point point)
        {
            try
            {
                ColumnSettingWindow win = new ColumnSettingWindow(this);
                // The window receives this control and opens centred on its owner.
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public void ModifyColumnSetting()
        {
            try
            {
                // Columns are matched to the settings window entries by header text. A text column
                // with an empty header is matched to the K-Bar entry.
                foreach (var item in myDataGrid.Columns)
                {
                    var column = item as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        // The first matching entry wins, and the loop stops there.
                        foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                        {
                            if (column.Header.ToString() == colData.Name)
                            {
                                column.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (column.Header.ToString() == "" && colData.Name == I4Framework.Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {

                                column.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }


                        // Text columns skip the template-column check below.
                        continue;
                    }

                    var tColumn = item as DataGridTemplateColumn;
                    if (tColumn != null && tColumn.Header != null)
                    {
                        foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                        {
                            if (tColumn.Header.ToString() == colData.Name)
                            {
                                tColumn.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }





                    }
                }

                // This only saves. No ChangeDisplayIndex message is sent from here.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves one visibility flag and one display index per column, in column order. It returns
        /// false without saving while two columns share a DisplayIndex, which happens partway
        /// through a drag. It also returns true after an exception.
        /// </summary>
        private bool SaveColumnSetting()
        {
            try
            {
                // One flag per column: 1 for visible, 0 for hidden or collapsed.
                List<int> colVisible = new List<int>();
                List<int> columnIndex = new List<int>();
                // Columns that are neither text nor template columns add no entry. The saved
                // entries therefore line up with column positions only when every column is one of
                // those two kinds.
                foreach (var item in myDataGrid.Columns)
                {
                    var column = item as DataGridTextColumn;
                    if (column != null)
                    {
                        colVisible.Add((column.Visibility != Visibility.Visible) ? 0 : 1);

                        if (columnIndex.Contains(column.DisplayIndex))
                        {
                            return false;
                        }
                        // Worked case: three columns that are visible, hidden and visible at
                        // display positions 0, 2 and 1 are saved as "1,0,1" and "0,2,1".
                        columnIndex.Add(column.DisplayIndex);
                        continue;
                    }

                    var tColumn = item as DataGridTemplateColumn;
                    if (tColumn != null)
                    {
                        colVisible.Add((tColumn.Visibility != Visibility.Visible) ? 0 : 1);
                        if (columnIndex.Contains(tColumn.DisplayIndex))
                        {
                            return false;
                        }
                        columnIndex.Add(tColumn.DisplayIndex);
                    }
                }

                // List type "2" keeps its own layout keys. Every other list type shares the "New"
                // keys.
                if (listType == "2")
                {
                    I4Framework.Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleCum", String.Join(",", colVisible.ToArray()), false);
                    I4Framework.Func.SetAppCommonProperty("OrderManager_ReportColumnIndexCum", String.Join(",", columnIndex.ToArray()), false);
                }
                else
                {
                    I4Framework.Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleNew", String.Join(",", colVisible.ToArray()), false);
                    I4Framework.Func.SetAppCommonProperty("OrderManager_ReportColumnIndexNew", String.Join(",", columnIndex.ToArray()), false);
                }

                return true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return true;
        }
        private void RestoreColumnSetting()
        {
            // Detached for the whole restore and attached again at the end, also after an
            // exception.
            myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
            try
            {
                // Empty text means no saved layout, and that part of the restore is skipped.
                string visible = I4Framework.Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleNew", "").ToString();
                string index = I4Framework.Func.GetAppCommonProperty("OrderManager_ReportColumnIndexNew", "").ToString();

                if (listType == "2")
                {
                    visible = I4Framework.Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleCum", "").ToString();
                    index = I4Framework.Func.GetAppCommonProperty("OrderManager_ReportColumnIndexCum", "").ToString();

                }

                if (visible != "")
                {
                    string[] vs = visible.Split(',');
                    List<string> list_vs = new List<string>(vs);
                    // When the saved layout has fewer entries than the grid has columns, the new
                    // columns are hidden and appended at the end. For example, a layout saved with
                    // 3 columns on a 5-column grid gains "0,0" flags and display indexes 3 and 4.
                    if (list_vs.Count < this.myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= (this.myDataGrid.Columns.Count - vs.Length); i++)
                        {
                            list_vs.Add("0");
                            if (index != "")
                            {
                                // Display indexes are added only when an index string was saved.
                                // Otherwise the column positions stay as they are.
                                index = index + "," + (vs.Length - 1 + i);
                            }
                        }
                    }
                    foreach (var item in myDataGrid.Columns)
                    {
                        var column = item as DataGridTextColumn;
                        if (column != null)
                        {
                            int idx = myDataGrid.Columns.IndexOf(column);
                            // Columns beyond the saved list keep their current visibility.
                            if (list_vs.Count > idx)
                            {
                                if (list_vs[idx] == "0")
                                {
                                    column.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = System.Windows.Visibility.Visible;
                                }

                            }
                        }
                        else
                        {
                            var tColumn = item as DataGridTemplateColumn;
                            if (tColumn != null)
                            {
                                int idx = myDataGrid.Columns.IndexOf(tColumn);
                                if (list_vs.Count > idx)
                                {
                                    tColumn.Visibility = list_vs[idx] == "0" ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (index != "")
                {
                    // Saved entry i is the DisplayIndex of column i. It is inverted so that
                    // idxValue[d] is the column shown at position d. For example, "2,0,1" gives
                    // [1,2,0]. Assigning positions in increasing order keeps WPF's automatic
                    // shifting from scrambling the result. The saved values must form a
                    // permutation of 0 to n-1.
                    string[] idx = index.Split(',');
                    int[] idxValue = new int[idx.Length];
                    for (int i = 0; i < idx.Length; i++)
                    {
                        // int.Parse throws on a non-numeric entry, and a value outside 0 to n-1
                        // throws here. Either case ends the restore in the outer catch and skips
                        // the NULLCOL pass.
                        idxValue[int.Parse(idx[i])] = i;
                    }
                    for (int i = 0; i < idxValue.Length; i++)
                    {
                        myDataGrid.Columns[idxValue[i]].DisplayIndex = i;
                    }
                }

                #region 確保有被裝傻的Column都會被隱藏
                try
                {
                    foreach (var item in this.myDataGrid.Columns.ToList())
                    {
                        var column = item as DataGridTextColumn;
                        if (column != null && column.Header != null)
                        {
                            if (column.Header.ToString() == "NULLCOL")
                            {
                                column.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }

                        var column_t = item as DataGridTemplateColumn;
                        if (column_t != null && column_t.Header != null)
                        {
                            if (column_t.Header.ToString() == "NULLCOL")
                            {
                                column_t.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                #endregion

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
        }
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    // The freeze item's text and icon follow the current state: unlock while
                    // columns are frozen, lock otherwise.
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // This assumes item 0 is the freeze item added first in CreateContentMenu.
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = I4Framework.Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        Image img = new Image();
                        img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        mi.Icon = img;
                    }
                    else
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = I4Framework.Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image img = new Image();
                        img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        mi.Icon = img;
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region 因為SM來戰情室是Button，若被Selected後，點到Cancel Btn時會先選取Row，而非點Cancel Btn。導致點選刪單時，Disable狀態時會沒有反應
        /// <summary>
        /// Marks the double-click as handled so a button inside a row does not trigger the grid's
        /// row handling.
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
        #region 增加數量、價格可以直接double click進去改
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag names the field that was clicked, such as "Price" or "OrderQty".
            Button btn = sender as Button;
            if (ToggleButtons.VersionType == "TW")
            {
                // On TW, price edits are refused for ExecType in list_execType4 with order type 7,
                // and for "TC.F2" symbols other than "TC.F2.TWF". `&&` binds tighter than `||`, so
                // the second test does not depend on the first. Quantity edits are always allowed.
                if (btn.Tag.ToString() != "OrderQty" && btn.Tag.ToString() != "LeavesQty")
                {
                    if (myDataGrid.SelectedItem != null)
                    {
                        // The check uses the selected row, not the row that holds the button.
                        ReportData rd = myDataGrid.SelectedItem as ReportData;
                        if (ToggleButtons.list_execType4.Contains(rd.ExecType) && rd.OrderType == 7 || rd.Symbol.Contains("TC.F2") && !rd.Symbol.Contains("TC.F2.TWF"))
                        {
                            TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                            dialog.Owner = Window.GetWindow(this);
                            dialog.txtBlock1.Text = I4Framework.Func.GetResource("TWOrderReport.k16", "不支援改價").ToString();
                            dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                            dialog.btn_ok.Margin = new Thickness(0);
                            dialog.ShowDialog();
                            return;
                        }
                    }
                }
            }



            int type = 0;
            // Price and stop price open the window at type 1. Order and leaves quantity open it at
            // type 2. Anything else opens at 0.
            if (btn.Tag.ToString() == "Price" || btn.Tag.ToString() == "StopPrice")
            {
                type = 1;
            }
            else if (btn.Tag.ToString() == "OrderQty" || btn.Tag.ToString() == "LeavesQty")
            {
                type = 2;
            }
            ShowChangeQtyPriceWindow(type);
        }
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Applies an inline edit. The button's Tag is the ReportID of the row.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                ReportData info = null;
                // A hidden button does nothing.
                if (btn.Visibility == System.Windows.Visibility.Visible)
                {
                    string tag = btn.Tag.ToString();
                    // The row is looked up by ReportID in reportDatas.
                    foreach (ReportData rd in reportDatas)
                    {
                        if (rd.ReportID == tag)
                        {
                            info = rd;
                            break;
                        }
                    }
                }
                if (info != null)
                {
                    int type = -1;
                    // The quantity sent is the reduction, not the new size. For example, 10 left
                    // and a new value of 7 sends 3.
                    int qty = (info.LeavesQty - info.OrderQty_Change);
                    long price = long.MinValue;
                    long stopPrice = long.MinValue;
                    // The type sent is 2 when both price and quantity changed, 1 for quantity only
                    // and 0 for price only. When it stays -1 nothing is sent. Order type 1 can
                    // only change quantity. Prices that are not part of the order type stay at
                    // long.MinValue.
                    switch (info.OrderType)
                    {
                        case 1:
                            if (info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 1;
                            }
                            break;
                        case 2:
                            // The new price is converted even when it is unchanged. type decides
                            // whether it is used.
                            price = TCoreAPI.Util.ConvertToTrade(info.Symbol, info.OrderPrice_Change);
                            if (info.OrderPrice != info.OrderPrice_Change && info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 2;
                            }
                            else if (info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 1;
                            }
                            else if (info.OrderPrice != info.OrderPrice_Change)
                            {
                                type = 0;
                            }
                            break;
                        case 3:
                        case 7:
                            // Types 3 and 7 can change only the stop price, besides the quantity.
                            stopPrice = TCoreAPI.Util.ConvertToTrade(info.Symbol, info.StopPrice_Change);
                            if (info.StopPrice != info.StopPrice_Change && info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 2;
                            }
                            else if (info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 1;
                            }
                            else if (info.StopPrice != info.StopPrice_Change)
                            {
                                type = 0;
                            }
                            break;
                        case 4:
                        case 8:
                            // Types 4 and 8 can change both prices, and a change to either one
                            // counts.
                            price = TCoreAPI.Util.ConvertToTrade(info.Symbol, info.OrderPrice_Change);
                            stopPrice = TCoreAPI.Util.ConvertToTrade(info.Symbol, info.StopPrice_Change);
                            if ((info.OrderPrice != info.OrderPrice_Change || info.StopPrice != info.StopPrice_Change) && info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 2;
                            }
                            else if (info.LeavesQty != info.OrderQty_Change)
                            {
                                type = 1;
                            }
                            else if (info.OrderPrice != info.OrderPrice_Change || info.StopPrice != info.StopPrice_Change)
                            {
                                type = 0;
                            }
                            break;
                    }
                    if (type >= 0)
                    {
                        // Sends through the static EditOrderWindow method, with the reduction qty
                        // and both prices.
                        EditOrderWindow.ChangeOrderPriceVolume(type, info.ReportID, qty, price, stopPrice, info.Symbol);
                    }
                    // The edit area closes even when nothing was sent.
                    info.ChangePriceQtyVisibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 商品與AC過濾系統
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked icon's Tag, "product" or "account", picks which list the popup
                // shows.
                Image img = sender as Image;
                // The popup is centred on this icon.
                floatingFilter.PlacementTarget = img;
                // The popup is rebuilt on every open: checked boxes for current filter entries,
                // then unchecked boxes for products or accounts in the selected group that are not
                // yet filtered.
                stackPanel_product.Children.Clear();
                if (img.Tag != null)
                {
                    filter_type = img.Tag.ToString();

                    #region 商品清單表符合全市場商品&Layout(Group)上有勾選的AC
                    if (filter_type == "product")
                    {
                        // Sorted in place, so the live filter list keeps alphabetical order.
                        list_filter_symbol.Sort();
                        // Collects products from the group's reports that are not yet filtered,
                        // each listed once.
                        List<string> list_symbol_candidate = new List<string>();
                        //筐起來
                        foreach (string spreadType_symbol in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            // Each key is "spread,symbol", and the symbol itself must contain no
                            // comma.
                            string[] arr = spreadType_symbol.Split(',');
                            string spread = arr[0];
                            string symbol = arr[1];

                            // Tag holds the full key, so checkBox_Click can add or remove exactly
                            // that entry.
                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = spreadType_symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            string content = "";
                            // Spread symbols show a localized spread name, looked up per product
                            // first and then per spread type, followed by both legs. The leg names
                            // come from dict_symbolA and dict_symbolB, which are filled further
                            // down from reports.
                            if (symbol.StartsWith("TC.F2") || symbol.StartsWith("TC.O2") || symbol.StartsWith("TC.FO"))
                            {
                                string spreadName = "";

                                string[] arr_symbol = symbol.Split('.');
                                if (arr_symbol.Length >= 3)
                                {
                                    string id = arr_symbol[2];
                                    // For example, spread "1" with third symbol part "X" first
                                    // looks up "TCoreAPI.SpreadType.k1.X".
                                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + spread + "." + id, "").ToString();

                                }

                                if (spreadName == "")
                                {
                                    // Falls back to the key for the spread type alone.
                                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + spread, "").ToString();
                                }

                                string symbolA = TCoreAPI.Util.GetProductShowName(dict_symbolA[symbol]);
                                string symbolB = TCoreAPI.Util.GetProductShowName(dict_symbolB[symbol]);
                                // An empty spread name leaves only the two leg names.
                                content = (spreadName == "" ? "" : spreadName + " ") + symbolA + " " + symbolB;
                            }
                            else
                            {
                                string setPriAdj = "";
                                setPriAdj = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                                content = TCoreAPI.Util.GetProductShowName(symbol);
                            }
                            cb.Content = content;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);



                        }

                        //找新刊進來的AC
                        foreach (ReportData rd in Common.list_all_report)
                        {
                            // Adds products from reports in the selected group that are not
                            // already in the filter. Each one is listed once and its two legs are
                            // remembered for the spread label.
                            if (!list_filter_symbol.Contains(rd.SpreadType + "," + rd.Symbol) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(rd.BrokerID + "-" + rd.Account))
                            {

                                if (!list_symbol_candidate.Contains(rd.SpreadType + "," + rd.Symbol))
                                {
                                    // The legs are recorded when a product first becomes a
                                    // candidate. The labels above and below read them from here.
                                    list_symbol_candidate.Add(rd.SpreadType + "," + rd.Symbol);
                                    dict_symbolA[rd.Symbol] = rd.SymbolA;
                                    dict_symbolB[rd.Symbol] = rd.SymbolB;
                                }
                                if (rd.SpreadType != "" && rd.SpreadType != "0")
                                {
                                    if (!dict_spreadType.ContainsKey(rd.ReportID))
                                    {
                                        dict_spreadType.Add(rd.ReportID, rd.SpreadType);
                                    }
                                }

                            }

                        }

                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "list_filter_symbol.Count.........." + list_filter_symbol.Count);
                        foreach (string xx in list_filter_symbol)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "list_filter_symbol.........." + xx);
                        }

                        list_symbol_candidate.Sort();
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "list_filter_symbol.Count.........." + list_symbol_candidate.Count);
                        foreach (string xx in list_symbol_candidate)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "list_filter_symbol_temp.........." + xx);
                        }

                        //將新的AC下到清單中，且預設不核取
                        foreach (string spreadType_symbol in list_symbol_candidate)
                        {
                            // Same label rules as above, but these boxes start unchecked because
                            // their products are not in the filter.
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            string[] arr = spreadType_symbol.Split(',');
                            string spread = arr[0];
                            string symbol = arr[1];
                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = spreadType_symbol;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            string content = "";
                            if (symbol.StartsWith("TC.F2") || symbol.StartsWith("TC.O2") || symbol.StartsWith("TC.FO"))
                            {
                                string spreadName = "";
                                string[] arr_symbol = symbol.Split('.');
                                if (arr_symbol.Length >= 3)
                                {
                                    string id = arr_symbol[2];
                                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + spread + "." + id, "").ToString();

                                }

                                if (spreadName == "")
                                {
                                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + spread, "").ToString();
                                }

                                string symbolA = TCoreAPI.Util.GetProductShowName(dict_symbolA[symbol]);
                                string symbolB = TCoreAPI.Util.GetProductShowName(dict_symbolB[symbol]);
                                content = (spreadName == "" ? "" : spreadName + " ") + symbolA + " " + symbolB;
                            }
                            else
                            {
                                string setPriAdj = "";
                                setPriAdj = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                                content = TCoreAPI.Util.GetProductShowName(symbol);
                            }
                            cb.Content = content;



                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);



                        }
                        // The popup is opened only if it is closed. On opening, the temp list is
                        // overwritten with a snapshot of the current filter, which Cancel
                        // restores.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;

                            checkBox_filterAll.Content = I4Framework.Func.GetResource("PositionReport.k04", "").ToString();
                            list_filter_symbol_temp.Clear();
                            foreach (string symbol in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(symbol);
                            }
                        }
                    }
                    #endregion

                    #region AC清單表符合全市場商品&Layout(Group)上有勾選的AC
                    else if (filter_type == "account")
                    {
                        // Sorted in place, like the product list.
                        list_filter_brokerAcc.Sort();
                        List<string> list_brokerAcc_candidate = new List<string>();

                        foreach (string brokeracc in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = brokeracc;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock txb = new TextBlock();
                            // The label shows the broker's name in place of the broker ID, then
                            // the rest of the key joined back with '-'.
                            string[] arr = brokeracc.Split('-');
                            // A key without '-' is shown unchanged.
                            if (arr.Length > 1)
                            {
                                string broker = arr[0];
                                string brokerName = TCoreAPI.Util.GetBrokerName(broker);
                                string tmp = brokerName;
                                for (int i = 1; i < arr.Length; i++)
                                {
                                    // For example, "X-Y-Z" shows the broker name of X, followed by
                                    // "-Y-Z".
                                    tmp = tmp + "-" + arr[i];
                                }
                                txb.Text = tmp;
                            }
                            else
                            {
                                txb.Text = brokeracc;
                            }






                            cb.Content = txb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }

                        // Duplicate reports are removed with MyComparer before the group's
                        // accounts that are not yet in the filter are gathered.
                        IEnumerable<ReportData> rlt = Common.list_all_report.Distinct(new MyComparer());

                        foreach (ReportData rd in rlt)
                        {
                            string brokeracc = rd.BrokerID + "-" + rd.Account;
                            // Kept only if it is not already filtered, is shown in the selected
                            // group and is not already a candidate.
                            if (!this.list_filter_brokerAcc.Contains(brokeracc) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID)
                                && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(brokeracc) && !list_brokerAcc_candidate.Contains(brokeracc))
                            {
                                list_brokerAcc_candidate.Add(brokeracc);
                            }

                        }

                        list_brokerAcc_candidate.Sort();

                        foreach (string brokeracc in list_brokerAcc_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = brokeracc;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock txb = new TextBlock();
                            string[] arr = brokeracc.Split('-');
                            if (arr.Length > 1)
                            {
                                string broker = arr[0];
                                string brokerName = TCoreAPI.Util.GetBrokerName(broker);
                                string tmp = brokerName;
                                for (int i = 1; i < arr.Length; i++)
                                {
                                    tmp = tmp + "-" + arr[i];
                                }
                                txb.Text = tmp;
                            }
                            else
                            {
                                txb.Text = brokeracc;
                            }
                            cb.Content = txb;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;

                            checkBox_filterAll.Content = I4Framework.Func.GetResource("PositionReport.k03", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string symbol in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(symbol);
                            }
                        }
                    }

                }
                #endregion

                // Marks the click handled so it does not reach the column header beneath the icon.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checkbox changes take effect in the live filter list at once. OK applies them to the
        /// rows and Cancel undoes them.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    if (filter_type == "product")
                    {
                        var _symbol = cb.Tag.ToString();
                        // Checking adds the key once, and unchecking removes it if it is present.
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(_symbol))
                            {
                                list_filter_symbol.Add(_symbol);
                            }
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(_symbol))
                            {
                                list_filter_symbol.Remove(_symbol);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        var _brokeracc = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(_brokeracc))
                            {
                                list_filter_brokerAcc.Add(_brokeracc);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(_brokeracc))
                            {
                                list_filter_brokerAcc.Remove(_brokeracc);
                            }
                        }
                    }

                    bool check_all = true;
                    // The select-all box follows the individual boxes. It is checked only when
                    // none of them is unchecked.
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        // Each popup row is a StackPanel whose first child is its checkbox.
                        CheckBox _cb = sp.Children[0] as CheckBox;
                        if (_cb.IsChecked == false)
                        {
                            check_all = false;
                            break;
                        }

                    }
                    if (check_all)
                    {
                        checkBox_filterAll.IsChecked = true;
                    }
                    else
                    {
                        checkBox_filterAll.IsChecked = false;
                    }



                }


            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup closes first. The filter lists already hold the new choice.
                floatingFilter.IsOpen = false;
                if (filter_type == "product")
                {
                    // The snapshot is no longer needed once the choice is kept.
                    list_filter_symbol_temp.Clear();
                    // The "2" header style marks a column with an active filter. An empty list
                    // restores the plain style, because empty means no filter.
                    if (list_filter_symbol.Count > 0)
                    {
                        var style_filter_header = (Style)this.Resources["ProductColumnHeaderStyle2"];
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_filter_header = (Style)this.Resources["ProductColumnHeaderStyle2_white"];
                        }
                        myDataGrid.Columns[2].HeaderStyle = style_filter_header;
                    }
                    else
                    {
                        var style_filter_header = (Style)this.Resources["ProductColumnHeaderStyle"];
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_filter_header = (Style)this.Resources["ProductColumnHeaderStyle_white"];
                        }
                        myDataGrid.Columns[2].HeaderStyle = style_filter_header;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        var style_filter_header = (Style)this.Resources["ShowAccountColumnHeaderStyle2"];
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_filter_header = (Style)this.Resources["ShowAccountColumnHeaderStyle2_white"];
                        }
                        myDataGrid.Columns[1].HeaderStyle = style_filter_header;
                    }
                    else
                    {
                        var style_filter_header = (Style)this.Resources["ShowAccountColumnHeaderStyle"];
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_filter_header = (Style)this.Resources["ShowAccountColumnHeaderStyle_white"];
                        }
                        myDataGrid.Columns[1].HeaderStyle = style_filter_header;
                    }
                }


                // The rows are rebuilt with the same unbind, replace and off-thread filter steps
                // as a status switch.
                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                //如果Engine亂的話，清Data時可能會crash，所以重new一個Binding的物件
                reportDatas = new ObservableCollection<ReportData>();
                new Thread(() =>
                {
                    SetFilter(null, false);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            myDataGrid.ItemsSource = reportDatas;
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }));
                }).Start();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;
                        if (cb != null)
                        {
                            // Setting IsChecked in code raises no Click event, so the key is added
                            // to the list directly here.
                            cb.IsChecked = true;
                            var _tag = cb.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(_tag))
                                {
                                    list_filter_symbol.Add(_tag);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(_tag))
                                {
                                    list_filter_brokerAcc.Add(_tag);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Unchecking select-all clears the filter list, which means every product or
                    // account is shown.
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// One-shot timer for RefreshView. It is non-null while a run is pending.
        /// </summary>
        private System.Threading.Timer refreshTimer = null;
        private void StartRefreshTimer(int dueTime = 100)
        {
            try
            {
                if (refreshTimer == null)
                {
                    // One-shot timer. The callback clears it before filtering, so the next call
                    // can schedule again.
                    refreshTimer = new System.Threading.Timer(new TimerCallback(RefreshView), null, dueTime, Timeout.Infinite);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void RefreshView(object state)
        {


            try
            {
                // Cleared before filtering, so a StartRefreshTimer call made during the pass
                // schedules another run.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }

                // Default arguments: no symbol list, and new rows inserted at the top.
                SetFilter();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the snapshot taken when the popup opened. The header style and the rows
                // are left unchanged.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string symbol in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(symbol);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string brokerAcc in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(brokerAcc);
                    }
                }
                floatingFilter.IsOpen = false;

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion
        /// <summary>
        /// 隱藏沒header的欄位
        /// </summary>
        private void myDataGrid2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // e.Source is the grid that raised Loaded, so each grid that uses this handler
                // gets its columns hidden as it loads.
                DataGrid dataGrid = e.Source as DataGrid;
                foreach (var item in dataGrid.Columns)
                {
                    var column = item as DataGridTextColumn;
                    if (column != null)
                    {
                        // Detail grid columns with an empty, missing or "NULLCOL" header are
                        // collapsed.
                        if (column.Header == null)
                        {
                            column.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else if (column.Header.ToString() == "" || column.Header.ToString() == "NULLCOL")
                        {
                            column.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_allActive_Click(object sender, RoutedEventArgs e)
        {
            // IDs are collected first, each once, and then activated. Unlike the buy and park
            // buttons, there is no confirmation on TW.
            List<string> rptIDs = new List<string>();
            List<string> ac = new List<string>();
            foreach (ReportData report in myDataGrid.Items)
            {
                // ExecType 31 rows are activated (action 1). The buy and sell variants also check
                // BuySellForEditOrderWindow, where "1" is buy and "2" is sell.
                if (report.ExecType == 31 && !rptIDs.Contains(report.ReportID))
                {
                    rptIDs.Add(report.ReportID);
                }
            }
            foreach (string rlt in rptIDs)
            {
                ChangeOrderAction(rlt, 1);
            }
        }

        private void btn_sellActive_Click(object sender, RoutedEventArgs e)
        {
            List<string> rptIDs = new List<string>();
            List<string> ac = new List<string>();
            foreach (ReportData report in myDataGrid.Items)
            {
                // Sell side only: "2".
                if (report.ExecType == 31 && report.BuySellForEditOrderWindow == "2" && !rptIDs.Contains(report.ReportID))
                {
                    rptIDs.Add(report.ReportID);
                }
            }
            foreach (string rlt in rptIDs)
            {
                ChangeOrderAction(rlt, 1);
            }
        }

        private void btn_buyActive_Click(object sender, RoutedEventArgs e)
        {

            #region 增加提示訊息 (國內) 只能在商品交易時段修改。
            if (ToggleButtons.VersionType == "TW")
            {
                // On TW the user first confirms with dialog 26. Only an explicit No stops the
                // action.
                DialogWindow dialog = new DialogWindow(26);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult != null && dialog.DialogResult == false)
                {
                    return;
                }
            }

            #endregion


            List<string> rptIDs = new List<string>();
            List<string> ac = new List<string>();
            foreach (ReportData report in myDataGrid.Items)
            {
                // Buy side only: "1".
                if (report.ExecType == 31 && report.BuySellForEditOrderWindow == "1" && !rptIDs.Contains(report.ReportID))
                {
                    rptIDs.Add(report.ReportID);
                }
            }
            foreach (string rlt in rptIDs)
            {
                ChangeOrderAction(rlt, 1);
            }
        }

        private void btn_allPark_Click(object sender, RoutedEventArgs e)
        {

            #region 增加提示訊息 (國內) 只能在商品交易時段修改。
            if (ToggleButtons.VersionType == "TW")
            {
                // On TW, dialog 25 confirms first. Only an explicit No stops the action.
                DialogWindow dialog = new DialogWindow(25);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult != null && dialog.DialogResult == false)
                {
                    return;
                }
            }
            #endregion

            List<string> rptIDs = new List<string>();
            List<string> ac = new List<string>();
            foreach (ReportData report in myDataGrid.Items)
            {
                // ExecType 13 rows are parked (action 2).
                if (report.ExecType == 13 && !rptIDs.Contains(report.ReportID))
                {
                    rptIDs.Add(report.ReportID);
                }
            }
            foreach (string rlt in rptIDs)
            {
                ChangeOrderAction(rlt, 2);
            }
        }

        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read by the CreateView handler, which clears it and hides the overlay.
                isReloading = true;
                #region 點重新讀取先顯示下降數
                border_loading.Visibility = System.Windows.Visibility.Visible;
                if (listType == "0")
                {
                    Logger.Debug(this, "8 border_loading.Visibility=" + border_loading.Visibility);
                }
                // The GIF source is set only when none is set yet.
                if (image_loading.GifSource == null || image_loading.GifSource == "")
                {
                    string dictionariesRPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + dictionariesRPath + "Images/loading.gif";
                }
                #endregion

                // Only one reload can be in flight. If no query result arrives within 10 seconds,
                // ReloadTimeOut forces a report reset.
                if (reloadTimer == null)
                {
                    // 10000 ms with an infinite period gives one timeout for each reload.
                    reloadTimer = new System.Threading.Timer(new TimerCallback(ReloadTimeOut), null, 10000, Timeout.Infinite);
                    try
                    {
                        // The request is sent as an EVENT named ReloadReportData with empty data.
                        I4Framework.Func.SendMessage(this, MessageType.EVENT, "", "ReloadReportData");
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception)
            {

            }


        }

        void ReloadTimeOut(object state)
        {
            try
            {
                // Runs on a timer thread. Disposing the timer and clearing the field lets the next
                // reload click start a new request.
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }
                // The pending re-query list is cleared before the reset, so the reset does not
                // wait on queries that timed out.
                ToggleButtons.list_ReQueryOrder.Clear();//清除

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "9(timeout) border_loading.Visibility=" + border_loading.Visibility);
                    }
                }));

                // The reset runs on its own thread, so the timer callback returns at once.
                new Thread(() =>
                {

                    try
                    {
                        I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ReloadTimeOut]");
                        // Skipped when no ToggleButtons instance exists.
                        if (ToggleButtons.self != null)
                        {
                            ToggleButtons.self.TradeAPI_OnReportReset();
                        }
                    }
                    catch (Exception)
                    {

                    }

                }).Start();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        #region push mcc的側邊鈕
        private void btn_allMarketSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens or closes the popup that offers the all-market and all-chase choice.
            PART_Popup.IsOpen = !PART_Popup.IsOpen;
        }
        private void radiButton_allMarket_Click(object sender, RoutedEventArgs e)
        {
            // Market mode shows only the market button. Chase mode shows the chase button and its
            // tick control.
            btn_allMarket.Visibility = Visibility.Visible;
            btn_allChase.Visibility = Visibility.Collapsed;
            stackPanel_chaseTick.Visibility = Visibility.Collapsed;
        }

        private void radiButton_allChase_Click(object sender, RoutedEventArgs e)
        {
            btn_allMarket.Visibility = Visibility.Collapsed;
            btn_allChase.Visibility = Visibility.Visible;
            stackPanel_chaseTick.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 切換不同模式設定值
        /// </summary>
        public void SetAllMarketAllChaseVisibility()
        {
            // Any value other than "1" hides the bulk button area. Hidden keeps its layout space.
            string visibility = TCoreAPI.Util.ReadString("OrderManager", "ShowAllButton", "1", user_setting, "utf-8", 1024);
            if (visibility == "1")
            {
                grid_buttons.Visibility = Visibility.Visible;
            }
            else
            {
                grid_buttons.Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #region 根據類型Expand出重新查詢失敗的視窗
        /// <summary>
        /// A field initializer, so it is set before the constructor calls
        /// SetAllMarketAllChaseVisibility.
        /// </summary>
        string user_setting = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// 根據類型Expand出重新查詢失敗的視窗
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            I4Framework.Func.SystemLogger(LogStatus.INFORMATION, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            // All UI work is posted to the dispatcher at Normal priority.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    int nType = -1;

                    // The code prefix picks the dialog: "-300" gives 14, "-400" gives 15, "0"
                    // gives 16 and "-500" gives 17. Any other prefix shows no dialog but still
                    // hides the loading overlay.
                    if (msg_type.StartsWith("-300"))//VOS-300
                    {
                        nType = 14;
                    }
                    else if (msg_type.StartsWith("-400"))//PWD-400
                    {
                        nType = 15;
                    }
                    else if (msg_type.StartsWith("0"))//Order-0
                    {
                        nType = 16;
                    }
                    else if (msg_type.StartsWith("-500"))//WaitingMsg-500
                    {
                        nType = 17;
                    }


                    //取得broker account
                    string brokerAccountID = "";
                    // Text after the first ';' is the broker-account. For example, "-300;B-A"
                    // gives "B-A", which is split at the first '-'. A known broker ID is replaced
                    // by its name.
                    string[] arr = msg_type.Split(';');
                    // A message without ';' carries no account, and the dialog text is left as it
                    // is.
                    if (arr.Length > 1)
                    {
                        brokerAccountID = arr[1];
                    }

                    //找到適當的errMsg
                    if (nType > 0)
                    {
                        DialogWindow dialog = new DialogWindow(nType);
                        dialog.Owner = Application.Current.MainWindow;

                        if (brokerAccountID != "")
                        {
                            string broker = "";
                            string account = "";
                            // IndexOf > 0 means a '-' that is not the first character. For
                            // example, "B-A" splits into broker "B" and account "A".
                            if (brokerAccountID.IndexOf('-') > 0)
                            {
                                int index = brokerAccountID.IndexOf('-');
                                broker = brokerAccountID.Substring(0, index);
                                account = brokerAccountID.Substring(index + 1);
                                if (Common.dict_broker_id_name.ContainsKey(broker))
                                {
                                    broker = Common.dict_broker_id_name[broker];
                                    // The prefix goes in front of the dialog's own text.
                                    dialog.text1.Text = broker + "-" + account + " " + dialog.text1.Text;
                                }
                                else
                                {
                                    dialog.text1.Text = brokerAccountID + " " + dialog.text1.Text;
                                }
                            }
                            else
                            {
                                dialog.text1.Text = brokerAccountID + " " + dialog.text1.Text;
                            }
                        }
                        dialog.ShowDialog();
                    }

                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                    if (listType == "0")
                    {
                        Logger.Debug(this, "10 border_loading.Visibility=" + border_loading.Visibility);
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        #endregion

        public void DeleteLogoutAccountReport()
        {
            // Runs through the synchronization context held by ToggleButtons, so the collection is
            // changed on the thread that owns it.
            ToggleButtons.self.sync.Post(delegate
            {
                try
                {
                    // Removes rows whose "brokerID-account" is no longer in Common.accountMap. The
                    // matches are copied first because removing while enumerating the query would
                    // fail.
                    var removes = reportDatas.Where(rd => !Common.accountMap.ContainsKey($"{rd.BrokerID}-{rd.Account}"));
                    var removeRds = removes.ToList();
                    foreach (var rr in removeRds)
                    {
                        // Rows are removed one at a time, and each removal raises its own change
                        // for the grid.
                        reportDatas.Remove(rr);
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(this, e);
                }
            }
            , null);
        }
    }
}
