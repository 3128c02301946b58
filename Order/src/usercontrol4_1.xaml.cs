/*
 * Maintains a grid of combination positions bound to the shared Common.positionDatas2 collection.
 * SetFilter adds and removes rows from the master list Common.list_all_position2, and quote and
 * Greeks callbacks write live values into the matching rows. Framework messages registered in the
 * constructor reach OnFrameworkMessageEx, which reloads, refilters, restores columns, resizes the
 * grid or recomputes the analysis header checkbox. Filter images open one shared popup that edits
 * the product, account and currency filter lists, and those lists are applied on OK. Three
 * one-shot System.Threading timers debounce work: a 10 s reload timeout, a 1 s view refresh and a
 * 500 ms recalculation of the totals in Common.SumPositionData2. Their callbacks run on pool
 * threads, so the reload-failure and refresh paths go through the Dispatcher before touching
 * controls.
 */
using I4Framework;
using NewOrderBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCoreAPI.Define;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;
using static TCoreAPI.Define.Definition;
using Order.Converter;

namespace Order
{
    /// <summary>
    /// UserControl4_1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4_1 : UserControl
    {
        #region 私有變數
        /// <summary>
        /// Set to false on the first Loaded event, so the TargetSymbolList filter, the Tag parsing
        /// and the default grouping in UserControl_Loaded run once. Every later Loaded event only
        /// re-runs SetFilter with no target list.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Static reference to the first constructed instance. The constructor uses it to decide
        /// whether to wire anything up. The column loops in the constructor and in
        /// RestoreColumnSetting go through self.myDataGrid, so they act on that first instance's
        /// grid.
        /// </summary>
        public static UserControl4_1 self = null;
        /// <summary>
        /// Shared quote API. The constructor starts its worker thread only while this is still
        /// null. Reload unsubscribes symbols through it, and the chart menu item calls TopicPublish
        /// on it directly, so that item throws into its catch if the field is still null.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;
        private bool isConnected = false;
        /// <summary>
        /// Captions last applied by SetGroup, in order. It is cleared and refilled only when
        /// SetGroup gets past its null view check.
        /// </summary>
        public List<string> group_list = new List<string>();
        public static List<string> m_subSymbolList = new List<string>();
        /// <summary>
        /// DataContext of the control. Its IsAnalysisAll and EnableAnalysisAll flags drive the
        /// analysis checkboxes, and IsShowTotalRow decides whether Common.SumPositionData2 sits in
        /// the shown collection and how the context menu's sum item starts.
        /// </summary>
        private SOData sodata = new SOData();
        /// <summary>
        /// Cache of quote objects keyed by symbol and written in OnQuote. A key is written only
        /// when it is absent, so the stored object is the first quote seen for that symbol.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Same first-seen cache for OptionGreeks objects, written in OnQuoteGreeks and skipped for
        /// an empty symbol.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Collection view whose group descriptions SetGroup replaces. While it is null, SetGroup
        /// returns before touching the groups or the caption.
        /// </summary>
        private System.Windows.Data.ListCollectionView view = null;
        /// <summary>
        /// One order-box window shared by all instances. ShowOrderBox builds it on first use. Later
        /// calls only push new data into its OrderBox content and show it again.
        /// </summary>
        public static NewOrderBox.OrderBoxWindow orderBoxWin = null;
        /// <summary>
        /// Matched with Contains against the row's SpreadType string, so only these exact strings
        /// enable the single-leg close button.
        /// </summary>
        private string[] spread_type_can_close_single = { "1", "2", "3", "4", "5", "6" };
        /// <summary>
        /// DisplayIndex of the column under the last right-click on a header or cell, written by
        /// myDataGrid_MouseRightButtonUp. It stays -1 until the first such click.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// One-shot reload timeout armed by btn_reload_Click. Whichever comes first disposes and
        /// nulls it: ReloadTimeOut or the OrderManager_CombPositionReloadOK message. A null value
        /// therefore means no timeout is pending.
        /// </summary>
        private Timer reloadTimer = null;
        /// <summary>
        /// Pending debounce timer from StartRefreshTimer. Null means no view refresh is scheduled.
        /// RefreshView clears it before dispatching SetFilter.
        /// </summary>
        private Timer refreshTimer = null;
        /// <summary>
        /// Resolved by resource key in the constructor. The as cast leaves it null if the resource
        /// has another type.
        /// </summary>
        private GroupPLConverter groupPLConverter;
        /// <summary>
        /// Active product filter, holding the symbols ticked in the product popup. When empty,
        /// SetFilter and PositionDataSumChange apply no product restriction.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        /// <summary>
        /// Copy of list_filter_symbol taken when the product popup opens. Cancel copies it back
        /// into the active list, and OK clears it.
        /// </summary>
        private List<string> list_filter_symbol_temp = new List<string>();
        /// <summary>
        /// Active account filter of "BrokerID-Account" keys, the same format used for
        /// Common.accountMap and the group show lists. When empty, no account restriction applies.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_brokerAcc for the account popup's cancel button, taken on
        /// opening and cleared on OK.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Active currency filter of CurrencyToClient values. SetFilter applies it, but the totals
        /// in PositionDataSumChange do not.
        /// </summary>
        private List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_currency for the currency popup's cancel button.
        /// </summary>
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Names the list the shared popup is editing: "product", "account" or "currency", copied
        /// from the clicked filter image's Tag. The popup checkboxes, the select-all box, OK and
        /// cancel all branch on it, so it must be set before any of them run.
        /// </summary>
        private string filter_type = "";
        /// <summary>
        /// Row under the last right-click, or null when the click hit a header or empty space or no
        /// PositionData row could be resolved. Menu items 5 and 6 read this instead of the
        /// selection.
        /// </summary>
        private PositionData temp_position_data = null;
        /// <summary>
        /// Pending 500 ms totals timer. Null means no recalculation is queued, so
        /// AddQueue_PositionDataSumChange may arm a new one.
        /// </summary>
        private Timer timer_positionDataSumChangeQueue;
        #endregion

        #region 建構子
        /// <summary>
        /// Wires up the first instance in this order: DataContext, button and grid handlers, saved
        /// column layout, button visibility, font and row size, total row, the shared ItemsSource,
        /// message registrations, quote API start, context menu, group style, header-based column
        /// hiding and filter colours. A second instance only builds its XAML and applies the render
        /// mode.
        /// </summary>
        public UserControl4_1()
        {
            this.InitializeComponent();
            // Called before the self check, so it applies to every instance, including those that
            // return right after.
            Common.SetRenderModeSoftwareOnly(this);

            // Only the first instance becomes the shared static self. Any later instance returns
            // here right after InitializeComponent, so it gets no DataContext, no ItemsSource, no
            // handlers and no message registration.
            if (self == null)
            {
                self = this;
            }
            else
            {
                return;
            }

            // The header and cell checkbox bindings resolve DataContext.IsAnalysisAll and
            // EnableAnalysisAll through the ancestor UserControl, so the DataContext must be this
            // SOData instance.
            this.DataContext = sodata;
            // Analysis is disabled at start. The OrderManager_EnableAnalysisAll message later
            // switches it from its payload.
            sodata.EnableAnalysisAll = false;

            //恢復欄位設定
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", this);

            // Only these four buttons are hooked here. The dissolve and single-close buttons are
            // enabled or disabled by MyDataGrid_SelectionChanged.
            this.btn_allclose.Click += new RoutedEventHandler(btn_allclose_Click);
            this.btn_reload.Click += new RoutedEventHandler(btn_reload_Click);
            this.btn_clearFilter.Click += new RoutedEventHandler(btn_clearFilter_Click);
            this.btn_group.Click += new RoutedEventHandler(btn_group_Click);


            //平倉按鈕(PositionDissolve)是否顯示
            string enablePositionDissolve = Func.GetAppGlobalPermanentData("EnablePositionDissolve", "1").ToString();
            // The setting defaults to "1", so the dissolve button is shown unless the setting is
            // explicitly something else.
            if (enablePositionDissolve == "1")
            {
                this.btn_dissolve.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_dissolve.Visibility = Visibility.Collapsed;
            }

            //單邊平倉按鈕是否顯示
            string enableCloseSinglePosition = Func.GetAppGlobalPermanentData("EnableCloseSinglePosition", "0").ToString();
            // This setting defaults to "0", so the single-leg close button stays hidden unless it
            // is turned on.
            if (enableCloseSinglePosition == "1")
            {
                this.btn_closesingle.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_closesingle.Visibility = Visibility.Collapsed;
            }

            // The caption comes from the resource key with a fallback string. The NULLCOL check
            // that follows looks only at the dissolve button, not at this one.
            this.btn_closesingle.Content = Func.GetResource("CloseSinglePosition.Title", "单边平仓").ToString();

            // A localized caption of "NULLCOL" hides the button even when the setting enables it.
            // Columns follow the same convention further down.
            if (this.btn_dissolve.Content.ToString() == "NULLCOL")
            {
                this.btn_dissolve.Visibility = Visibility.Collapsed;
            }

            
            #region 尺寸調整


            // A left click toggles IsFilter on the selected row. A right click records the row and
            // column for the context menu. Reordering columns triggers SaveColumnSetting, and a
            // selection change enables or disables the close buttons.
            this.myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
            this.myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            this.myDataGrid.SelectionChanged += new SelectionChangedEventHandler(MyDataGrid_SelectionChanged);
          
            int columnFontSize = 14;
            int columnRowHeight = 30;
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out columnFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out columnRowHeight);
            // A value that fails to parse leaves 0, and a non-positive value falls back to the
            // same defaults, 14 pt font and 30 px rows.
            if (columnFontSize <= 0)
            {
                columnFontSize = 14;
            }
            if (columnRowHeight <= 0)
            {
                columnRowHeight = 30;
            }
            // Both values apply to the whole grid. The OrderManager_SizeChange message can replace
            // them later with a "fontSize|rowHeight" payload.
            this.myDataGrid.FontSize = columnFontSize;
            this.myDataGrid.RowHeight = columnRowHeight;
            #endregion
            // In the constructor the total row is appended at the end of the shared collection,
            // while the menu toggle inserts it at index 0.
            if (sodata.IsShowTotalRow)
            {
                Common.positionDatas2.Add(Common.SumPositionData2);
            }
            // The grid is bound directly to the shared static collection, so anything added to or
            // removed from it elsewhere shows up here.
            this.myDataGrid.ItemsSource = Common.positionDatas2;
            // Every add or remove queues a totals recalculation, debounced to 500 ms by
            // AddQueue_PositionDataSumChange.
            Common.positionDatas2.CollectionChanged += PositionDatas2_CollectionChanged;

            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData2");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");
            Func.RegisterMessage(this, "OrderManager_ReCalcPL");
            Func.RegisterMessage(this, "OrderManager_CombPositionReloadOK");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingCombPosition");
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_CombPositionDataSumChange");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "OrderManager_ChangeAccount");

            // The quote API is static and started once on a worker thread, so only the first
            // construction starts it.
            if (QuoteAPI == null)
            {
                Thread thread_fu = new Thread(fu);
                thread_fu.Start();
            }
            // The popup is centred on its PlacementTarget, which image_filter_MouseLeftButtonDown
            // sets to the clicked filter image just before opening it.
            floatingFilter.Placement = PlacementMode.Center;

            // Only the "Dark" theme key swaps in theme brushes. If the resource is missing or not
            // a SolidColorBrush, the as cast assigns null.
            if (Common.AppExtendedResources == "Dark")
            {
                this.border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            //右鍵功能選單
             myDataGrid.ContextMenu = CreateContentMenu();

            // The grouping style is added here and again in SetGroup only when none exists, which
            // keeps a single GroupStyle entry.
            GroupStyle gs = new GroupStyle();
            // The selector is found by resource key. A resource of another type makes the cast
            // null, and the group style then has no container style selector.
            gs.ContainerStyleSelector = FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;
            myDataGrid.GroupStyle.Add(gs);

            groupPLConverter = FindResource("groupPLConverter") as GroupPLConverter;

            foreach (var column in self.myDataGrid.Columns)
            {
                DataGridTextColumn col = column as DataGridTextColumn;
                if (col != null)
                {
                    // Columns whose header is empty, null or "NULLCOL" are hidden. Template
                    // headers are also trimmed of spaces before the comparison, but text headers
                    // are not.
                    if(col.Header == null || col.Header.ToString() == "" || col.Header.ToString() == "NULLCOL")
                    {
                        col.Visibility = Visibility.Collapsed;
                    }
                    
                }
                DataGridTemplateColumn tcol = column as DataGridTemplateColumn;
                if(tcol != null)
                {
                    if (tcol.Header == null || tcol.Header.ToString() == "" || tcol.Header.ToString().Trim(' ') == "NULLCOL")
                    {
                        tcol.Visibility = Visibility.Collapsed;
                    }
                    
                }
            }

            ResetFilterStyle();

            // The check box foreground and the two backgrounds change only in the dark theme, but
            // the popup border brush is set for every theme.
            if(Common.AppExtendedResources == "Dark")
            {
                this.checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                this.boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                this.border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
            }
            this.border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
        }

        /// <summary>
        /// Fires for every Insert, Add and Remove, including each one SetFilter makes while
        /// rebuilding rows. A whole SetFilter pass can raise many events, and they still collapse
        /// into one 500 ms totals timer.
        /// </summary>
        private void PositionDatas2_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            AddQueue_PositionDataSumChange();
        }

        /// <summary>
        /// Enables the close buttons from the current selection. It runs on every selection change,
        /// including one caused by a row being removed from the bound collection.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both buttons are disabled first. Clearing the selection, or selecting an item
                // that is not a PositionData, then leaves them disabled without any further
                // branch.
                btn_dissolve.IsEnabled = false;
                btn_closesingle.IsEnabled = false;
                if (myDataGrid.SelectedItem != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if(pdata != null)
                    {
                        btn_dissolve.IsEnabled = true;
                        // Single-leg close is offered only for spread types "1" to "6" on symbols
                        // containing ".SZSE". Every other position row can only be dissolved.
                        if (spread_type_can_close_single.Contains(pdata.SpreadType) && pdata.Symbol.Contains(".SZSE"))
                        {
                            btn_closesingle.IsEnabled = true;
                        }
                    }
                        
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 私有函式
        private void ResetFilterStyle()
        {
        }

        /// <summary>
        /// Classifies a left click by walking up the visual tree. Header clicks and clicks outside
        /// any cell clear the selection, and cell clicks flip IsFilter on the selected row.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // This walks up from the clicked element until it reaches a cell or a header. A
                // click on neither clears the selection.
                while (dep != null && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                else if (dep is DataGridCell)
                {
                    // The row toggled is SelectedItem, not a row resolved from the clicked cell.
                    // The right-click handler, by contrast, resolves the exact row from its
                    // container.
                    PositionData pd = myDataGrid.SelectedItem as PositionData;
                    if(pd != null)
                    {
                        // A click on a cell flips IsFilter on the selected row, so each click
                        // toggles it.
                        pd.IsFilter = !pd.IsFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_symbol.Clear();
                list_filter_symbol_temp.Clear();
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                ResetFilterStyle();
                // Passing null arguments reuses the OK handler to restyle headers and re-run
                // SetFilter with the now empty lists.
                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Routes each quote callback by DataType. Option Greeks go to OnQuoteGreeks and plain
        /// quotes go to OnQuote, and every other data type is dropped. SecurityType is passed
        /// through so OnQuote can cast to the matching quote class.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)QuoteDataType.OptionGreeks)
                {
                    OnQuoteGreeks(QuoteData, SecurityType);
                }
                else if (DataType == (int)QuoteDataType.Quote)
                {
                    OnQuote(QuoteData, SecurityType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Turns one OptionGreeks message into display strings once, then copies them into every
        /// row of Common.positionDatas2 with the same Symbol. Each row is updated inside its own
        /// try, so a failure on one row is logged and the loop moves on to the next.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string hv20_str = "";
                string iv_str = "";
                string biv_str = "";
                string siv_str = "";
                string piv_str = "";
                string rho_str = "";
                string theo_str = "";
                string margin_str = "";
                
                // The cast throws if QuoteData is not an OptionGreeks. The outer catch logs it,
                // and then no row is touched.
                OptionGreeks greeksData = (OptionGreeks)QuoteData;
                // Only the first Greeks object seen for each symbol is cached. Later updates are
                // applied to the rows but do not replace the cached entry.
                if(greeksData.Symbol != "" && !dict_quoteDataGreeks.ContainsKey(greeksData.Symbol))
                {
                    dict_quoteDataGreeks[greeksData.Symbol] = QuoteData;
                }
                // Greeks arrive as fixed-point longs scaled by 10^10, and long.MinValue marks a
                // missing value. For example, ImpVol 2500000000 / 10^10 = 0.25, which is then
                // divided by iv_multiple and rounded to frac_IV places.
                hv20_str = greeksData.HV_W4 == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greeksData.HV_W4 / 10000000000m, Common.frac_IV));
                // Unlike HV_W4 above, these four volatilities are also divided by
                // Common.iv_multiple before rounding. For example, with iv_multiple 0.01 and
                // frac_IV 2, an ImpVol of 2500000000 gives 0.25 / 0.01 = 25.00.
                iv_str = greeksData.ImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greeksData.ImpVol / 10000000000m) / Common.iv_multiple, Common.frac_IV));
                biv_str = greeksData.BIV == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greeksData.BIV / 10000000000m) / Common.iv_multiple, Common.frac_IV));
                siv_str = greeksData.SIV == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greeksData.SIV / 10000000000m) / Common.iv_multiple, Common.frac_IV));
                piv_str = greeksData.PreImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greeksData.PreImpVol / 10000000000m) / Common.iv_multiple, Common.frac_IV));
                // Missing Rho, theoretical value and margin show "-", while missing volatilities
                // show "0".
                rho_str = greeksData.Rho == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)greeksData.Rho / 10000000000m, Common.frac_Rho));
                // The theoretical value is left unrounded here and is rounded below to the
                // decimals implied by the instrument's tick size. Margin is kept at full
                // precision.
                theo_str = greeksData.TheoVal == long.MinValue ? "-" : ((decimal)greeksData.TheoVal / 10000000000m).ToString();
                margin_str = greeksData.Margin == long.MinValue ? "-" : ((decimal)greeksData.Margin / 10000000000m).ToString();
                // Delta is the only Greek divided by delta_multiple. Gamma, theta and vega are
                // only unscaled and rounded.
                decimal delta = greeksData.Delta == long.MinValue ? 0 : Math.Round(((decimal)greeksData.Delta / 10000000000m) / Common.delta_multiple, Common.frac_Delta);
                decimal gamma = greeksData.Gamma == long.MinValue ? 0 : Math.Round(((decimal)greeksData.Gamma / 10000000000m), Common.frac_Gamma);
                decimal theta = greeksData.Theta == long.MinValue ? 0 : Math.Round(((decimal)greeksData.Theta / 10000000000m), Common.frac_Theta);
                decimal vega = greeksData.Vega == long.MinValue ? 0 : Math.Round(((decimal)greeksData.Vega / 10000000000m), Common.frac_Vega);

                // theo_str is never empty at this point, since it is either "-" or a number. A "-"
                // fails the decimal parse and is formatted as 0.
                if (theo_str != "")
                {
                    //成交價的小數位數
                    Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(greeksData.Symbol);
                    double tick_size = 0;
                    int frac = -1;
                    // The display decimals come from the tick size text. A tick of 0.05 gives
                    // "0.05", so frac = 4 - 1 - 1 = 2, and a theoretical value of 12.3456 shows as
                    // "12.35". An integer or unparsable tick gives 0 decimals.
                    if (double.TryParse(instrumentInfo.TickSize, out tick_size))
                    {
                        // Both TryParse and ToString use the current culture. A tick small enough
                        // to print in exponent form, such as 0.00001 as "1E-05", has no '.', so it
                        // gives 0 decimals.
                        string tick_size_str = tick_size.ToString();
                        if (tick_size_str.IndexOf('.') > 0)
                        {
                            frac = tick_size_str.Length - tick_size_str.IndexOf('.') - 1;
                        }
                        else
                        {
                            frac = 0;
                        }
                    }
                    else
                    {
                        frac = 0;
                    }
                    decimal convert_dec = 0;
                    decimal.TryParse(theo_str, out convert_dec);
                    // AwayFromZero rounds a tie up in magnitude. With 2 decimals, 12.345 becomes
                    // 12.35 and -12.345 becomes -12.35, whereas the default banker's rounding
                    // would give 12.34.
                    theo_str = string.Format("{0:F" + frac + "}", Math.Round(convert_dec, frac, MidpointRounding.AwayFromZero));
                }

                // Every row with this Symbol is updated, so the same contract held in several
                // accounts or combinations gets the same values. Unlike OnQuote, this loop does
                // not check rows against Common.accountMap.
                for (int j = 0; j < Common.positionDatas2.Count; j++)
                {
                    try
                    {
                        PositionData data = Common.positionDatas2[j];
                        if (data.Symbol == greeksData.Symbol)
                        {
                            // The row keeps the first Greeks object it sees. Later messages only
                            // refresh the display fields and raw values assigned below.
                            if (data.QuoteDataGreeks == null)
                            {
                                data.QuoteDataGreeks = QuoteData;
                            }
                            string delta_str = string.Format("{0:F" + Common.frac_Delta + "}", delta);
                            // Futures get a fixed delta of 100 / delta_multiple for display, and
                            // DeltaLong is set to 10^10, which is 1.0 in the same fixed-point
                            // scale.
                            if (greeksData.Symbol.StartsWith("TC.F."))
                            {
                                delta_str = string.Format("{0:F" + Common.frac_Delta + "}", 100 / Common.delta_multiple);
                                data.DeltaLong = (10000000000);
                            }
                            else
                            {
                                data.DeltaLong = greeksData.Delta;
                            }
                            string gamma_str = string.Format("{0:F" + Common.frac_Gamma + "}", gamma);
                            string theta_str = string.Format("{0:F" + Common.frac_Theta + "}", theta);
                            string vega_str = string.Format("{0:F" + Common.frac_Vega + "}", vega);


                            int qty = data.Qty;
                            if (data.SumShortQty > data.SumLongQty)
                            {
                                qty = -qty;
                            }

                            data.HV20 = hv20_str;
                            data.IV = iv_str;
                            data.BIV = biv_str;
                            data.SIV = siv_str;
                            data.PIV = piv_str;
                            // The raw fixed-point longs are stored next to the rounded strings,
                            // long.MinValue included, while the strings show 0 for a missing
                            // value. DeltaLong was already set above, with the fixed 1.0 for
                            // futures.
                            data.GammaLong = greeksData.Gamma;
                            data.ThetaLong = greeksData.Theta;
                            data.VegaLong =  greeksData.Vega;
                            data.Delta = delta_str;
                            data.Gamma = gamma_str;
                            data.Theta = theta_str;
                            data.Vega = vega_str;
                            data.Rho = rho_str;
                            data.Theory = theo_str;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SendTotalPLToMargin(string broker_acc)
        {
        }

        /// <summary>
        /// Copies a stock, future or option quote into shared locals, caches it, then updates each
        /// row whose Symbol matches or whose Future matches. Rows outside Common.accountMap are
        /// skipped. If one security case fails part-way, the failure is logged and processing
        /// continues with whatever locals were filled before the exception.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string exchange_str = "";
                string security_str = "";
                string security_name_str = "";
                string month_str = ""; // 契約月份 (YYYYMM)   
                string symbol_str = "";
                string endDate_str = "";
                // Prices stay raw longs in these locals. They become text only through
                // Util.ConvertToDisplay with the row's or the quote's symbol.
                long price = 0, upper_limit = 0, lower_limit = 0;
                long bid_value = 0, ask_value = 0, trade_change = 0;
                string callPut = "";
                string strikePrice = "";
                decimal tradePrice_deci = 0;
                int bidVolume = 0;
                int askVolume = 0;
                string future = "";
                string optionStyle = "";
                long syssettlementPrice = 0;
                long prevSettlementPrice = 0;
                long previousPrice = 0;
                string pri_adj = "";
                switch (SecurityType)
                {
                    case (int)TCoreAPI.Define.SecurityType.Stock:
                        try
                        {
                            QuoteDataStock quoteDataStock = (QuoteDataStock)QuoteData;
                            exchange_str = quoteDataStock.Exchange;
                            security_str = quoteDataStock.Security;
                            security_name_str = quoteDataStock.SecurityName;
                            symbol_str = quoteDataStock.Symbol;
                            // The raw last price is kept apart from price, which falls back below.
                            // ShowTradingPrice therefore shows the actual last trade, while
                            // TradingPrice may show the reference or previous close when nothing
                            // has traded.
                            tradePrice_deci = (decimal)quoteDataStock.TradingPrice;
                            price = quoteDataStock.TradingPrice;
                            // The price falls back from last trade to reference price to
                            // yesterday's close when the earlier one is zero or negative. Stock,
                            // future and option quotes all follow the same chain.
                            if (price <= 0)
                            {
                                price = quoteDataStock.ReferencePrice;
                            }
                            if (price <= 0)
                            {
                                price = quoteDataStock.YClosedPrice;
                            }
                            // In all three cases, previousPrice is the reference price. It is the
                            // base for every colour, change and percent computed in the row
                            // update.
                            previousPrice = quoteDataStock.ReferencePrice;
                            upper_limit = quoteDataStock.UpperLimitPrice;
                            lower_limit = quoteDataStock.LowerLimitPrice;
                            bid_value = quoteDataStock.Bid;
                            ask_value = quoteDataStock.Ask;
                            trade_change = quoteDataStock.Change;
                            bidVolume = quoteDataStock.BidVolume;
                            askVolume = quoteDataStock.AskVolume;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case (int)TCoreAPI.Define.SecurityType.Future:
                        try
                        {
                            QuoteDataFuture quoteDataFuture = (QuoteDataFuture)QuoteData;
                            exchange_str = quoteDataFuture.Exchange;
                            security_str = quoteDataFuture.Security;
                            security_name_str = quoteDataFuture.SecurityName;
                            month_str = quoteDataFuture.Month;
                            symbol_str = quoteDataFuture.Symbol;
                            tradePrice_deci = (decimal)quoteDataFuture.TradingPrice;
                            price = quoteDataFuture.TradingPrice;
                            if (price <= 0)
                            {
                                price = quoteDataFuture.ReferencePrice;
                            }
                            if (price <= 0)
                            {
                                price = quoteDataFuture.YClosedPrice;
                            }
                            previousPrice = quoteDataFuture.ReferencePrice;
                            upper_limit = quoteDataFuture.UpperLimitPrice;
                            lower_limit = quoteDataFuture.LowerLimitPrice;
                            bid_value = quoteDataFuture.Bid;
                            ask_value = quoteDataFuture.Ask;
                            trade_change = quoteDataFuture.Change;
                            bidVolume = quoteDataFuture.BidVolume;
                            askVolume = quoteDataFuture.AskVolume;
                            month_str = quoteDataFuture.Month;
                            // Futures and options fill both settlement locals, with the previous
                            // settlement taken from the reference price. Stock quotes leave both
                            // at 0, and those zeros are still written to the rows.
                            syssettlementPrice = quoteDataFuture.SettlementPrice;
                            prevSettlementPrice = quoteDataFuture.ReferencePrice;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case (int)TCoreAPI.Define.SecurityType.Option:
                        try
                        {
                            QuoteDataOption quoteDataOption = (QuoteDataOption)QuoteData;
                            exchange_str = quoteDataOption.Exchange;
                            security_str = quoteDataOption.Security;
                            security_name_str = quoteDataOption.SecurityName;
                            month_str = quoteDataOption.Month;
                            symbol_str = quoteDataOption.Symbol;
                            tradePrice_deci = (decimal)quoteDataOption.TradingPrice;
                            price = quoteDataOption.TradingPrice;
                            if(price <= 0)
                            {
                                price = quoteDataOption.ReferencePrice;
                            }
                            if(price <= 0)
                            {
                                price = quoteDataOption.YClosedPrice;
                            }
                            previousPrice = quoteDataOption.ReferencePrice;
                            upper_limit = quoteDataOption.UpperLimitPrice;
                            lower_limit = quoteDataOption.LowerLimitPrice;
                            bid_value = quoteDataOption.Bid;
                            ask_value = quoteDataOption.Ask;
                            trade_change = quoteDataOption.Change;
                            bidVolume = quoteDataOption.BidVolume;
                            askVolume = quoteDataOption.AskVolume;
                            pri_adj = Util.GetInstrumentInfo(symbol_str).SetPRIADJ;
                            // The expiration date is expected as at least eight characters, read
                            // as year (4), month (2) and day (2). Anything shorter throws and is
                            // caught by this case's handler.
                            if (Util.GetExpirationDate(quoteDataOption.Symbol) == "")
                            {
                                endDate_str = "";
                            }
                            else
                            {
                                string date = Util.GetExpirationDate(quoteDataOption.Symbol);
                                endDate_str = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                            }
                            callPut = quoteDataOption.CallPut;
                            // A missing strike arrives as long.MinValue and becomes an empty
                            // string instead of a formatted number.
                            strikePrice = quoteDataOption.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteDataOption.Symbol, quoteDataOption.StrikePrice);
                            month_str = quoteDataOption.Month;
                            syssettlementPrice = quoteDataOption.SettlementPrice;
                            prevSettlementPrice = quoteDataOption.ReferencePrice;
                            future = quoteDataOption.Future;
                            // An empty OptionStyle leaves the local empty. The row update then
                            // skips the assignment, so the row keeps its earlier OptionStyle.
                            if (quoteDataOption.OptionStyle != "")
                            {
                                optionStyle = quoteDataOption.OptionStyle;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Security types other than stock, future and option are ignored entirely.
                    default:
                        return;
                }

                // If the cast failed before the symbol was read, or the quote carried no symbol,
                // symbol_str is still empty, and nothing is cached or updated.
                if (symbol_str != "")
                {
                    
                    // As with Greeks, only the first quote object per symbol is cached.
                    if(!dict_quoteData.ContainsKey(symbol_str))
                    {
                        dict_quoteData[symbol_str] = QuoteData;
                    }

                    // When positionData is passed, nothing past the cache step runs, so no rows
                    // are updated.
                    if (positionData == null)
                    {
                        for (int j = 0; j < Common.positionDatas2.Count; j++)
                        {
                            try
                            {
                                // The account check joins BrokerID and Account with "-" and tests
                                // the result against Common.accountMap's keys. A new key list is
                                // built for every row of every quote.
                                PositionData data = Common.positionDatas2[j];
                                //不是在查詢範圍內也跳掉
                                if (!Common.accountMap.Keys.ToList().Contains(data.BrokerID + "-" + data.Account))
                                {
                                    continue;
                                }

                                // The first branch wins. A row whose Symbol equals this symbol
                                // gets the full update even if its Future is also this symbol, and
                                // the underlying-future fields are filled only for rows where
                                // Symbol differs.
                                if (data.Symbol == symbol_str)
                                {
                                    // The row keeps the first quote object it sees. Later quotes
                                    // update only the fields below.
                                    if(data.QuoteData == null)
                                    {
                                        data.QuoteData = QuoteData;
                                    }
                                    data.TradingPrice = Util.ConvertToDisplay(data.Symbol, price);
                                    data.UpperLimitPrice = Util.ConvertToDisplay(data.Symbol, upper_limit);
                                    data.LowerLimitPrice = Util.ConvertToDisplay(data.Symbol, lower_limit);
                                    data.ReferencePrice = Util.ConvertToDisplay(data.Symbol, previousPrice);
                                    data.SettlementPrice = Util.ConvertToDisplay(data.Symbol, syssettlementPrice);
                                    data.PrevSettlementPrice = Util.ConvertToDisplay(data.Symbol, prevSettlementPrice);


                                    CalculatePL(data);
                                    SendTotalPLToMargin(data.BrokerID + "-" + data.Account);

                                    long trade_price_long = 0;
                                    // The decimal holding the raw last price is parsed back to a
                                    // long through its string form. Since it came from a long,
                                    // this gives the same integer. TryParse would leave 0 on
                                    // failure.
                                    long.TryParse(tradePrice_deci.ToString(), out trade_price_long);
                                    // A missing last trade arrives as long.MinValue. It survives
                                    // the round trip unchanged and shows as an empty string
                                    // instead of a price.
                                    if(trade_price_long != long.MinValue)
                                    {
                                        data.ShowTradingPrice = Util.ConvertToDisplay(symbol_str, trade_price_long);
                                    }
                                    else
                                    {
                                        data.ShowTradingPrice = "";
                                    }
                                    

                                    string change_str = "";
                                    // The change is shown with a ▼ or ▲ prefix and the absolute
                                    // value, and zero shows as an empty string.
                                    if (trade_change != long.MinValue)
                                    {
                                        change_str = trade_change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol_str, Math.Abs(trade_change))) : (trade_change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol_str, trade_change)) : "");
                                    }
                                    data.Change = change_str;
                                    // When the feed sends long.MinValue for bid or ask, the row
                                    // keeps its previous text, but its colour is still reset to 0.
                                    int colorBid = 0;
                                    if (bid_value != long.MinValue)
                                    {
                                        data.Bid = Util.ConvertToDisplay(data.Symbol, bid_value);
                                        // Bid, ask, trade, settlement and average price are all
                                        // coloured with the same call, comparing the value against
                                        // previousPrice and the two limit prices.
                                        colorBid = Common.getColorType(1, bid_value, previousPrice, upper_limit, lower_limit);
                                    }
                                    data.ColorBid = colorBid;
                                    int colorAsk = 0;
                                    if (ask_value != long.MinValue)
                                    {
                                        data.Ask = Util.ConvertToDisplay(data.Symbol, ask_value);
                                        colorAsk = Common.getColorType(1, ask_value, previousPrice, upper_limit, lower_limit);
                                    }
                                    data.ColorAsk = colorAsk;
                                    int colorTradingPrice = Common.getColorType(1, price, previousPrice, upper_limit, lower_limit);
                                    data.ColorTrade = colorTradingPrice;
                                    
                                    int colorSettlementPrice = 0;
                                    // Settlement change is computed only when a settlement price
                                    // is displayed, meaning not null, empty or "-".
                                    if (data.SettlementPrice != null && data.SettlementPrice != "-" && data.SettlementPrice != "")
                                    {
                                        colorSettlementPrice = Common.getColorType(1, syssettlementPrice, previousPrice, upper_limit, lower_limit);
                                        string SettlementPriceChange = "";
                                        long changeValue = syssettlementPrice - previousPrice;
                                        // An unchanged settlement shows "-", unlike the trade
                                        // change, where zero shows as an empty string.
                                        if (changeValue == 0)
                                        {
                                            SettlementPriceChange = "-";
                                        }
                                        else if(changeValue != long.MinValue)
                                        {
                                            SettlementPriceChange = changeValue < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol_str, Math.Abs(changeValue))) : (changeValue > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol_str, changeValue)) : "");
                                        }
                                        data.SettlementPriceChange = SettlementPriceChange;

                                        string SettlementPriceChangePercent = "0.00%";
                                        // A reference price of zero shows "－" instead of dividing.
                                        // For example, a change of 50 on 2000 gives "2.50%".
                                        if (previousPrice == 0)
                                        {
                                            SettlementPriceChangePercent = "－";
                                        }
                                        else
                                        {
                                            SettlementPriceChangePercent = string.Format("{0:0.00}%", ((double)changeValue / (double)previousPrice) * 100.00);
                                        }
                                        data.SettlementPriceChangePercent = SettlementPriceChangePercent;
                                    }
                                    data.ColorSettlementPrice = colorSettlementPrice;

                                    // The limit prices get fixed colour codes that do not depend
                                    // on the quote values.
                                    data.ColorUpper = 3;
                                    data.ColorLower = 4;
                                    // The row's own average price is coloured against today's
                                    // reference and limit prices, not against the current trade
                                    // price.
                                    long avgPrice = data.AvgPrice;
                                    int colorAvgPrice = Common.getColorType(1, avgPrice, previousPrice, upper_limit, lower_limit);
                                    data.ColorAvgPrice = colorAvgPrice;

                                    // CallPut, StrikePrice, Month and SecurityName are overwritten
                                    // on every quote. Stock and future quotes therefore write an
                                    // empty CallPut and StrikePrice, and stock quotes also write
                                    // an empty Month.
                                    data.CallPut = callPut;
                                    // EndDate is filled only once per row, and the other view is
                                    // refreshed at Background priority so its date-based grouping
                                    // or sort picks up the new value.
                                    if (data.EndDate == null || data.EndDate == "")
                                    {
                                        data.EndDate = endDate_str;
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {
                                            try
                                            {
                                                if (UserControl5.view != null)
                                                {
                                                    UserControl5.view.Refresh();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    data.BidVolume = bidVolume;
                                    data.AskVolume = askVolume;
                                    data.StrikePrice = strikePrice;
                                    data.Month = month_str;
                                    data.SecurityName = security_name_str;
                                    if (optionStyle != "")
                                    {
                                        data.OptionStyle = optionStyle;
                                    }
                                }
                                else if (data.Future != null && data.Future == symbol_str)
                                {
                                    // Option rows whose underlying is this future get the future's
                                    // name, price, change and percent against the future's own
                                    // reference price. For example, a change of -30 on 1500 gives
                                    // "-2.00%".
                                    data.FutureName = Util.GetProductShowName(symbol_str);
                                    data.FutureTradingPrice = Util.ConvertToDisplay(symbol_str, price);

                                    string change_str = "";
                                    if (trade_change != long.MinValue)
                                    {
                                        change_str = trade_change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol_str, Math.Abs(trade_change))) : (trade_change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol_str, trade_change)) : "");
                                    }
                                    data.FutureChange = change_str;
                                    string percent = "0.00%";
                                    // Unlike the settlement block, this one also skips the
                                    // division when either input is long.MinValue, which leaves
                                    // the default "0.00%".
                                    if (trade_change != long.MinValue && previousPrice != long.MinValue)
                                    {
                                        if (previousPrice == 0)
                                        {
                                            percent = "－";
                                        }
                                        else
                                        {
                                            percent = string.Format("{0:0.00}%", ((double)trade_change / (double)previousPrice) * 100.00);
                                        }
                                    }
                                    data.FutureChangePercent = percent;

                                    int colorTradingPrice = Common.getColorType(1, price, previousPrice, upper_limit, lower_limit);
                                    data.ColorFuture = colorTradingPrice;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "SecurityType=" + SecurityType + " " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CalculatePL(PositionData data)
        {
        }

        private decimal CountTotalPL(string broker_acc)
        {
            try
            {
                decimal total = 0;
                return total;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Starts a reload. It drops the quote and Greeks subscriptions, asks the framework to
        /// reload the position data, disables the button with a loading caption and arms the
        /// timeout. The button comes back through the OrderManager_CombPositionReloadOK message or
        /// through the failure dialog opened by ReloadTimeOut.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {   
                Func.SystemLogger(LogStatus.DEBUG, this, "[btn_reload_Click] start");
                // This unsubscribes the symbol list owned by UserControl4, not this class's own
                // static list.
                foreach (string symbol in UserControl4.m_subSymbolList)
                {
                    // Each symbol is unsubscribed with the stock security type, and its Greeks
                    // with an empty second argument, before the list is cleared.
                    Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Define.SecurityType.Stock, symbol);
                    Quote.UnSubGreeks(QuoteAPI, symbol, "");
                }
                UserControl4.m_subSymbolList.Clear();                

                //組合持倉用TCTradeAPI
                int msgType = (int)Function.Combination;
                // Reload uses the Combination_Query function only when TCTradeAPI reports ready,
                // and otherwise falls back to Combination.
                if (Common.TCTradeAPI_is_ready)
                {
                    msgType = (int)Function.Combination_Query;
                }

                // The call does not wait for completion. The OrderManager_CombPositionReloadOK
                // message handled in OnFrameworkMessageEx signals the finished reload and cancels
                // the timeout.
                Func.SendMessage(this, MessageType.Function, msgType, "ReloadPositionData");

                btn_reload.IsEnabled = false;
                btn_reload.Content = ((string)Func.GetResource("PositionReport.k003", "Reloading...")).ToString();


                // The 10 s one-shot timeout is created only if none is pending, so repeated clicks
                // do not extend it. The reload-OK message disposes it.
                if (reloadTimer == null)
                {
                    reloadTimer = new System.Threading.Timer(new TimerCallback(ReloadTimeOut), null, 10000, 0);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread 10 s after the reload click, unless the OK message disposed
        /// the timer before it fired. The timer is disposed first, so a later click can arm a new
        /// one.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }
                // A timeout reports failure (8001) only if some accounts are still listed as
                // loading. An empty list means the reload already finished.
                if(ToggleButtons.list_showLoading_combPosition.Count > 0)
                {
                    // Each still-loading account is logged before the shared list is cleared. One
                    // failure dialog is therefore shown per timeout, not one per account.
                    foreach (string acc in ToggleButtons.list_showLoading_combPosition)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[ReloadTimeOut] position reload timeout acc=" + acc);
                    }
                    ToggleButtons.list_showLoading_combPosition.Clear();

                    Func.SystemLogger(LogStatus.DEBUG, this, "重新查詢組合持倉超過 10000 ms -> 顯示查詢逾時");

                    ShowQueryFaileMessageWindow(8001);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows a modal DialogWindow with the given code and then restores the reload button and
        /// hides the loading overlay. Also reached from the
        /// OrderManager_ShowQueryPositionFailMsgWindow message with a code parsed from its payload.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            // The dialog and the button reset run on the UI thread because the timeout fires on a
            // thread-pool thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    DialogWindow d = new DialogWindow(msg_type, true, "", "");
                    d.Owner = Application.Current.MainWindow;
                    d.ShowDialog();

                    // The reload button and loading overlay are restored only after the modal
                    // dialog is closed.
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = ((string)Func.GetResource("Margin.k26", "Reload")).ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                    Logger.Debug(this, "1 border_loading.Visibility=" + border_loading.Visibility);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One SetGroupWindow is reused. Clearing parent_report makes the reused window
                // apply its result to this control.
                if (SetGroupWindow.self == null)
                {
                    SetGroupWindow setGroup = new SetGroupWindow((int)GroupMode.GroupMode_Position);
                    setGroup.Owner = Prop.MainWindow;
                    setGroup.parent_position2 = this;
                    setGroup.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent_report = null;
                    SetGroupWindow.self.parent_position2 = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ClosePosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
        }

        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
        }

        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
        }

        private void UseQuoteDataGreeks(PositionData pd)
        {
        }

        private void UseQuoteData(PositionData pd)
        {
        }

        /// <summary>
        /// Pass 1 inserts every position from the master list that is not yet shown, keeping the
        /// key "Account Product OptCombID SpreadType Side" ordered. Pass 2 removes rows that fail
        /// the filters.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            //將符合的持倉showdata加入正式進入顯示
            foreach(PositionData data in Common.list_all_position2)
            {
                // Only positions not yet in the shown collection are placed. Rows already shown
                // keep their place even if their key fields have changed since they were inserted.
                string str = data.Account + " " + data.Product + " " + data.OptCombID + " " + data.SpreadTypeString + " " + data.Side;
                if( !Common.positionDatas2.Contains(data))
                {
                    bool is_find = false;
                    for (int i = 0; i < Common.positionDatas2.Count; i ++)
                    {
                        PositionData temp_data = Common.positionDatas2[i];
                        string str_temp = temp_data.Account + " " + temp_data.Product + " " + temp_data.OptCombID + " " + temp_data.SpreadTypeString + " " + temp_data.Side;
                        // This is an ordinal-culture string compare on the joined key. For
                        // example, "A1 X" goes before "A1 Y". An equal key is appended at the end,
                        // not next to its twin.
                        int result = String.Compare(str, str_temp);
                        if(result < 0)
                        {
                            // Inserting at i shifts row i and the rows after it down one place.
                            // Each Insert or Add also raises CollectionChanged and queues a totals
                            // recalculation.
                            Common.positionDatas2.Insert(i, data);
                            is_find = true;
                            break;
                        }else if(result == 0)
                        {
                            Common.positionDatas2.Add(data);
                            is_find = true;
                            break;
                        }
                        else if(result > 0)
                        {
                            // A key greater than row i is inserted before row i+1 only if it is
                            // smaller than that row. Otherwise the scan continues, and the last
                            // row appends at the end.
                            if(i < Common.positionDatas2.Count - 1)
                            {
                                // For example, inserting key "B" into rows "A" and "C": at i = 0,
                                // "B" is greater than "A", and the look-ahead finds it smaller
                                // than "C", so it is inserted at index 1.
                                PositionData temp_data1 = Common.positionDatas2[i + 1];
                                string str_temp1 = temp_data1.Account + " " + temp_data1.Product + " " + temp_data1.OptCombID + " " + temp_data1.SpreadTypeString + " " + temp_data1.Side;
                                int result1 = String.Compare(str, str_temp1);
                                if (result1 < 0)
                                {
                                    Common.positionDatas2.Insert(i + 1, data);
                                    is_find = true;
                                    break;
                                }
                            }else
                            {
                                Common.positionDatas2.Add(data);
                                is_find = true;
                                break;
                            }
                        }
                    }
                    // is_find stays false only when the shown collection is empty, because the
                    // last loop iteration always adds. The first position is then appended.
                    if(!is_find)
                    {
                        Common.positionDatas2.Add(data);
                    }
                }
            }

            //將不符合的持倉showdata取消進入顯示
            foreach (PositionData data in Common.positionDatas2.ToList())
            {
                // Null entries in the snapshot are skipped by this check and fall through to the
                // final step. There, data.IsTopMost is read on the null entry, and the exception
                // ends the pass.
                if(data != null)
                {
                    // Rows no longer in the master list are dropped first. Rows whose account is
                    // not in the current group's show list skip every filter below and are removed
                    // by the final step unless IsTopMost.
                    if (!Common.list_all_position2.Contains(data))
                    {
                        // IsTopMost rows, such as the total row, are never removed by any filter
                        // branch.
                        if(data.IsTopMost)
                        {
                            continue;
                        }
                        Common.positionDatas2.Remove(data);
                        continue;
                    }
                    else if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                    {
                        //商品篩選
                        if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(data.Symbol))
                        {
                            if (data.IsTopMost)
                            {
                                continue;
                            }
                            Common.positionDatas2.Remove(data);
                            continue;
                        }
                        //帳號篩選
                        if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                        {
                            if (data.IsTopMost)
                            {
                                continue;
                            }
                            Common.positionDatas2.Remove(data);
                            continue;
                        }
                        //幣別篩選
                        if (list_filter_currency.Count > 0 && !list_filter_currency.Contains(data.CurrencyToClient))
                        {
                            if (data.IsTopMost)
                            {
                                continue;
                            }
                            Common.positionDatas2.Remove(data);
                            continue;
                        }

                        //期權期貨設定條件、目標合約檢查
                        if (ToggleButtons.productType == 0 && data.IsShow ||
                            (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S.") && data.IsShow) ||
                            (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F.") && data.IsShow))
                        {
                            // This continue keeps rows that pass the product-type test. Type 0
                            // keeps every IsShow row, type 1 keeps IsShow rows whose symbol
                            // contains "TC.S." and type 2 keeps IsShow rows whose symbol contains
                            // "TC.F.". Rows kept here skip the target-symbol check.
                            continue;
                        }
                        else if (list_symbol == null || list_symbol.Count == 0)
                        {
                            // With no target list, type 3 keeps options and futures, and type 4
                            // keeps nothing.
                            if (ToggleButtons.productType == 3 && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F.")) && data.IsShow)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The list is matched on the first three or four dot-separated
                            // segments. For example, "TC.O.A.B.C" is matched as "TC.O.A.B" or
                            // "TC.O.A". Symbols with fewer than four segments are removed.
                            string[] symbol_array = data.Symbol.Split('.');
                            if (symbol_array.Length >= 4)
                            {
                                // Only IsShow rows can be kept in this branch. A row with IsShow
                                // false reaches no continue and is removed by the final step.
                                string fourItem = string.Format("{0}.{1}.{2}.{3}" , symbol_array[0] , symbol_array[1], symbol_array[2], symbol_array[3]);
                                string threeItem = string.Format("{0}.{1}.{2}", symbol_array[0], symbol_array[1], symbol_array[2]);

                                //一樣就直接顯示，不一樣再移除
                                if (data.IsShow)
                                {
                                    if (ToggleButtons.productType == 3 &&
                                        (data.Symbol.Contains("TC.O.") || list_symbol.Contains(fourItem) || list_symbol.Contains(threeItem)))
                                    {
                                        continue;
                                    }
                                    else if (ToggleButtons.productType == 4 && (list_symbol.Contains(fourItem) || list_symbol.Contains(threeItem)))
                                    {
                                        continue;
                                    }
                                }

                            }

                        }
                    }
                }
                


                //不符合上面規則一律移除
                if (!data.IsTopMost)
                {
                    Common.positionDatas2.Remove(data);
                }
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Single entry point for framework messages. Each branch compares Group.ToString() with
        /// one message name, and the whole method runs inside one try, so a malformed payload is
        /// logged and that message dropped. A null Group or MsgData in a branch that reads it
        /// throws into the same catch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)       //20190716_I4Fremwork改變訊息發送方式
        {
            try
            {
                // This only schedules a totals recalculation, which reads the current group's
                // account list.
                if (Group.ToString() == "OrderManager_ChangeAccount")
                {
                    AddQueue_PositionDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    int msg_type = 0;
                    // A non-numeric payload is ignored, and no dialog appears.
                    if (int.TryParse(MsgData.ToString(), out msg_type))
                    {
                        ShowQueryFaileMessageWindow(msg_type);
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingCombPosition")
                {
                    // The overlay stays visible until the reload OK message collapses it or the
                    // failure dialog has been closed.
                    border_loading.Visibility = Visibility.Visible;
                    Logger.Debug(this, "2 border_loading.Visibility=" + border_loading.Visibility);
                   
                    string path = Prop.AppDictionariesRPath;
                    // The GIF path is rebuilt every time the overlay is shown, as a site-of-origin
                    // pack URI relative to the application dictionaries path.
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + path + "Images/loading.gif";
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // Names are refreshed on the master list, which also covers rows currently
                    // hidden by filters.
                    foreach (PositionData data in Common.list_all_position2.ToList())
                    {
                        data.ProductName = Util.GetSymbolName(data.Symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_CombPositionReloadOK")
                {
                    // Disposing the timer here means a reload that finishes within 10 s never
                    // reaches ReloadTimeOut and its failure dialog.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = ((string)Func.GetResource("PositionReport.k002", "Reload")).ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                    Logger.Debug(this, "3 border_loading.Visibility=" + border_loading.Visibility);
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    string symbols = MsgData.ToString();
                    if (symbols == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        // The comma-separated list is passed without trimming, so an entry " X"
                        // does not match "X" when SetFilter compares symbol prefixes.
                        List<string> list = symbols.Split(',').ToList();
                        SetFilter(list);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string str = MsgData.ToString();
                    // Only the exact payload "1" enables analysis. Any other text turns it off.
                    sodata.EnableAnalysisAll = str == "1" ? true : false;
                }
                else if (Group.ToString() == "OrderManager_RefreshPositionData2" || Group.ToString() == "OrderManager_RefreshPositionData_Now" || Group.ToString() == "OrderManager_RefreshData")
                {
                    // When a group is active, refresh messages must carry that group's id.
                    // Messages with an empty id or another group's id are ignored.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string group_id = MsgData.ToString();
                        if (group_id != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }
                    // The header checkbox is checked only if every analysable visible row is
                    // checked. With no analysable rows it stays unchecked.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool is_all_check = true;
                        int count = 0;
                        foreach (PositionData data in myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                count = count + 1;
                                if (!data.IsAnalysis)
                                {
                                    is_all_check = false;
                                    break;
                                }
                            }
                        }
                        if (count > 0)
                        {
                            sodata.IsAnalysisAll = is_all_check;
                        }
                    }
                    // SetFilter runs after the header checkbox was computed, so the check reflects
                    // the rows shown before this refresh.
                    SetFilter();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // int.Parse throws on non-numeric data, and the exception is caught and logged
                    // by the outer handler.
                    int pt = int.Parse(MsgData.ToString());
                    // Only the static product type is stored. The new type takes effect the next
                    // time SetFilter runs.
                    ToggleButtons.productType = pt;
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // The handler is detached while columns are restored so that restoring does
                    // not trigger SaveColumnSetting.
                    this.myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    //恢復欄位設定
                    Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", this);
                    this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    string broker_acc = MsgData.ToString();
                    foreach (PositionData data in Common.list_all_position2.ToList())
                    {
                        if (data.BrokerID + "-" + data.Account == broker_acc)
                        {
                            CalculatePL(data);
                        }
                    }
                    SendTotalPLToMargin(broker_acc);
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // These two messages only affect the all-close and reload buttons. Dissolve
                    // and single-close follow the selection instead.
                    btn_allclose.IsEnabled = true;
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_allclose.IsEnabled = false;
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The expected payload is "fontSize|rowHeight", for example "16|34". A missing
                    // part throws and is logged.
                    string[] strs = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(strs[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(strs[1]);
                    // ApplicationIdle runs the column reset after pending work at higher
                    // priorities, including layout with the new font size and row height.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting the width to 0 and then back to Auto forces every column
                                // to re-measure at the new font size.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_CombPositionDataSumChange")
                {
                    AddQueue_PositionDataSumChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartRefreshTimer(int dueTime = 1000)
        {
            try
            {
                // A refresh is scheduled only if none is pending, so bursts within dueTime (1000
                // ms by default) collapse into one SetFilter.
                if (refreshTimer == null)
                {
                    refreshTimer = new System.Threading.Timer(new TimerCallback(RefreshView), null, dueTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback for StartRefreshTimer, running on a pool thread.
        /// </summary>
        private void RefreshView(object state)
        {
            try
            {
                // The timer is cleared before the refresh is dispatched. A StartRefreshTimer call
                // made while the dispatch is pending therefore schedules another pass.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }
                // The timer callback runs off the UI thread, so SetFilter, which edits the bound
                // collection, is marshalled to the dispatcher.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    SetFilter();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///  右鍵選單功能
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateContentMenu()
        {
            // Builds the grid's context menu. Each item's Tag selects its action in subitem_Click:
            // 3 exports CSV, 2 opens column settings and "sum" toggles the total row. An exception
            // while building still returns the menu with the items added so far.
            ContextMenu contextMenu = new ContextMenu();
            try {

                var subitem_colSetting = new MenuItem();
                subitem_colSetting.Header = ((string)Func.GetResource("TradeReport.k62", "Column Setting")).ToString(); ;
                subitem_colSetting.Tag = 3;
                subitem_colSetting.FontSize = 14;
                subitem_colSetting.Click += subitem_Click;
                Image img1_1 = new Image();
                img1_1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img1_1.Height = 16;
                img1_1.Width = 16;
                subitem_colSetting.Icon = img1_1;
                contextMenu.Items.Add(subitem_colSetting);

                contextMenu.Items.Add(new Separator());

                var subitem1 = new MenuItem();
                subitem1.Header = ((string)Func.GetResource("ColumnSettingWindow.k0100", "Column Setting")).ToString();
                subitem1.Tag = 2;
                subitem1.FontSize = 14;
                subitem1.Click += subitem_Click;

                Image img1 = new Image();
                img1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img1.Height = 16;
                img1.Width = 16;
                subitem1.Icon = img1;
                contextMenu.Items.Add(subitem1);
                // The sum item appears only when the OrderManager_PositionSummaryRow setting is
                // "1". Its check mark starts from sodata.IsShowTotalRow and is toggled by the menu
                // because IsCheckable is set.
                string show_sum_row = Func.GetAppGlobalPermanentData("OrderManager_PositionSummaryRow", "0").ToString();
                if(show_sum_row == "1")
                {
                    var subitem_ShowSum = new MenuItem();
                    subitem_ShowSum.Header = ((string)Func.GetResource("PositionReport.Menu.ShowSumRow", "显示首列加总")).ToString();
                    subitem_ShowSum.IsChecked = sodata.IsShowTotalRow;
                    subitem_ShowSum.IsCheckable = true;
                    subitem_ShowSum.Tag = "sum";
                    subitem_ShowSum.FontSize = 14;
                    subitem_ShowSum.Click += subitem_Click;
                    contextMenu.Items.Add(subitem_ShowSum);
                }
            } catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return contextMenu;
        }

        /// <summary>
        /// Records what the right-click hit, for the context menu: the column's DisplayIndex for a
        /// header or cell, and for a cell also the PositionData of its row.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared first, so a right-click on a header or outside any row leaves no stale
                // row for menu items 5 and 6.
                temp_position_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while (dep != null && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader colHeader = dep as DataGridColumnHeader;
                    // The column under the right-click is recorded as the freeze target, whether a
                    // header or a cell was clicked.
                    frozenColumnIndex = colHeader.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;

                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        // A row with no generator index gives -1. Indexing Items with -1 throws
                        // into the catch below and leaves temp_position_data null.
                        int index = FindRowIndex(row);
                        // The row is resolved through its container index, not the selection, so
                        // the right-clicked row is used even if the selection differs.
                        PositionData pd = myDataGrid.Items[index] as PositionData;
                        if (pd != null)
                        {
                            temp_position_data = pd;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds the row's index in its owning grid through the container generator. If the row has
        /// no owning DataGrid, dataGrid is null and the call throws, and callers catch it.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }

        /// <summary>
        /// Runs a context-menu action chosen by the item's Tag.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // The sum item's Tag is the string "sum", and every other menu Tag is an int,
                // parsed below.
                if(mi.Tag.ToString() == "sum")
                {
                    sodata.IsShowTotalRow = !sodata.IsShowTotalRow;
                    if (sodata.IsShowTotalRow)
                    {
                        if(!Common.positionDatas2.Contains(Common.SumPositionData2))
                        {
                            // Turning the row on inserts it at index 0, and only if absent, so
                            // repeated toggles cannot add a second total row.
                            Common.positionDatas2.Insert(0, Common.SumPositionData2);
                        }
                    }
                    else
                    {
                        if (Common.positionDatas2.Contains(Common.SumPositionData2))
                        {
                            Common.positionDatas2.Remove(Common.SumPositionData2);
                        }
                    }
                }
                else
                {
                    int type = int.Parse(mi.Tag.ToString());
                    switch (type)
                    {
                        case 2:
                            System.Windows.Point pos = Mouse.GetPosition(mi);
                            Point point = mi.PointToScreen(pos);
                            ShowSettingWindow(point);
                            break;
                        case 3:
                            string title = ((string)Func.GetResource("OrderManagerPage.k12", "组合持仓")).ToString();
                            // Exports the grid under the localized title, using the combination
                            // export mode.
                            Common.ExportCsv(myDataGrid, title, (int)ExportMode.ExportMod_Combination);
                            break;
                        case 4:// 打開下單視窗
                            // Case 4 works from the selected row, while cases 5 and 6 work from
                            // the right-clicked row stored in temp_position_data.
                            PositionData pdata = myDataGrid.SelectedItem as PositionData;
                            if (pdata == null)
                            {
                                return;
                            }

                            ShowOrderBox(pdata, 1, 1);
                            break;
                        case 5://打開畫面K線
                            string symbol = "";
                            if (temp_position_data != null)
                            {
                                symbol = temp_position_data.Symbol;
                            }
                            if (symbol != "")
                            {
                                TCoreAPI.DataObject data1 = new TCoreAPI.DataObject();
                                data1.Symbol = symbol;

                                // The right-clicked symbol is broadcast as an I4_AddSymbol message
                                // before the app is launched.
                                I4Framework.Func.SendMessage(this, MessageType.Transmit, data1, "I4_AddSymbol");
                            }

                            // Column 5 launches the app whose id comes from settings, defaulting
                            // to "A00026", with "?symbol" appended. An empty symbol still launches
                            // it.
                            string appID_DomTrader = ((string)I4Framework.Func.GetAppCommonProperty("AppID_DomTrader", "A00026")).ToString();
                            Func.SendMessage(Application.Current, I4Framework.Define.MessageType.Transmit, appID_DomTrader + "?" + symbol, "I4_ExecApp");     //20190716_I4Fremwork改變訊息發送方式
                            break;
                        case 6://打開畫面時序圖
                            if (temp_position_data != null)
                            {
                                object topicData = null;
                                // TopicPublish is called on the static QuoteAPI. If that field is
                                // still null, the call throws and is logged by the outer catch.
                                QuoteAPI.TopicPublish("MCOPENCHART", (int)TopicType.TT_OPEN_CHART, temp_position_data.Symbol, ref topicData);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow modally, passing this control and centring it on its owner.
        /// The point argument is not read.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow csw = new ColumnSettingWindow(this);
                csw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                csw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ModifyColumnSetting()
        {
            // Applies ColumnSettingWindow.colDatas to the grid. Each text or template column takes
            // the Check of the first entry whose Name equals its header, or of the K-Bar entry for
            // an empty header. A column with no match keeps its visibility. A null header throws
            // on ToString, and the remaining columns are skipped through the catch.
            try {
                foreach (var column in myDataGrid.Columns)
                {
                    DataGridTextColumn col = column as DataGridTextColumn;
                    if (col != null)
                    {
                        // Columns are matched to settings by header text. An empty header matches
                        // the localized "K-Bar" entry.
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (col.Header.ToString() == data.Name)
                            {
                                if (data.Check)
                                {
                                    col.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    col.Visibility = Visibility.Collapsed;
                                }
                                break;
                            }
                            else if (col.Header.ToString() == "" && data.Name == ((string)Func.GetResource("Quote.k19", "K-Bar")).ToString())
                            {
                                if (data.Check)
                                {
                                    col.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    col.Visibility = Visibility.Collapsed;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col1 = column as DataGridTemplateColumn;
                        if (col1 != null)
                        {
                            foreach (ColumnData data in ColumnSettingWindow.colDatas)
                            {
                                if (col1.Header.ToString() == data.Name)
                                {
                                    if (data.Check)
                                    {
                                        col1.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        col1.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                                else if (col1.Header.ToString() == "" && data.Name == ((string)Func.GetResource("Quote.k19", "K-Bar")).ToString())
                                {
                                    if (data.Check)
                                    {
                                        col1.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        col1.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (var column in myDataGrid.Columns)
                {
                    DataGridTextColumn col = column as DataGridTextColumn;
                    if (col != null)
                    {
                        visibleList.Add(col.Visibility != Visibility.Visible ? 0 : 1);
                        indexList.Add(col.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn col1 = column as DataGridTemplateColumn;
                        if (col1 != null)
                        {
                            visibleList.Add(col1.Visibility != Visibility.Visible ? 0 : 1);
                            indexList.Add(col1.DisplayIndex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Re-applies the constructor's header rule after Loaded has shown the Tag-listed columns.
        /// A Tag therefore cannot make an empty or NULLCOL column visible.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                foreach (var column in self.myDataGrid.Columns)
                {
                    DataGridTextColumn col = column as DataGridTextColumn;
                    if (col != null)
                    {
                        if (col.Header == null || col.Header.ToString() == "" || col.Header.ToString() == "NULLCOL")
                        {
                            col.Visibility = Visibility.Collapsed;
                        }

                    }
                    DataGridTemplateColumn tcol = column as DataGridTemplateColumn;
                    if (tcol != null)
                    {
                        if (tcol.Header == null || tcol.Header.ToString() == "" || tcol.Header.ToString().Trim(' ') == "NULLCOL")
                        {
                            tcol.Visibility = Visibility.Collapsed;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Filter set-up, Tag parsing and default grouping run only on the first Loaded
                // event. Later loads only re-run SetFilter.
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // The target list from TargetSymbolList is passed only on this first call.
                    // Later SetFilter calls from refreshes, filters and checkboxes run without it,
                    // unless an OrderManager_SetFilter message carries a list.
                    string symbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (symbols == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list = symbols.Split(',').ToList();
                        SetFilter(list);
                    }

                    //使用tag參數
                    try
                    {
                        bool showAccount = true;
                        if (this.Tag != null)
                        {
                            string tagVal = this.Tag.ToString();
                            string[] cols = { };
                            // The Tag format is "buttons[,account]:columns" or just "columns". For
                            // example, "0,1:3,4,5" hides the button bar, keeps account grouping
                            // and shows columns 3 to 5.
                            if (tagVal.IndexOf(":") > 0)
                            {
                                string[] tagParts = tagVal.Split(':');
                                if (tagParts[0].Contains(','))
                                {
                                    string[] flags = tagParts[0].Split(',');
                                    if (flags[0] == "0")       //依照,區隔功能是否呈現
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                    // With a comma present, the second flag is required. "0,"
                                    // works, but "0" alone plus a colon takes the else branch.
                                    if (flags[1] == "0")
                                    {
                                        showAccount = false;        //是否顯示 所屬帳號 欄位
                                    }
                                }
                                else
                                {
                                    if (tagParts[0] == "0")       //功能區塊全部設定
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }                                   
                                }
                                // A Tag such as "1:" has an empty column part. cols then stays
                                // empty, and the column visibility is left as it was.
                                if (tagParts[1].Trim() != "")
                                {
                                    cols = tagParts[1].Split(',');           //此視窗呈現之欄位
                                }
                            }                            
                            else
                            {
                                // Without a colon, the whole Tag is a column list, so the button
                                // bar and the account grouping keep their defaults.
                                cols = tagVal.Split(',');           //此視窗呈現之欄位
                            }

                            if (cols.Length > 0)
                            {
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {
                                    // Column numbers are the declaration indices in Columns, not
                                    // display order. The listed ones are shown and all others
                                    // hidden.
                                    if (cols.Contains(i.ToString()))
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }

                        // Default grouping is by ShowAccount. SetGroup returns early while the
                        // view field is null.
                        if (showAccount)        //是否顯示 所屬帳號 欄位
                        {
                            List<string> list_saveKey = new List<string>();     //儲存分組，字串
                            list_saveKey.Add("ShowAccount");    //組別顯示
                            List<string> list_groupName = new List<string>();
                            list_groupName.Add(((string)Func.GetResource("PositionReport.k03")).ToString());
                            SetGroup(list_saveKey, list_groupName);
                        }

                        //取得欄位資訊，恢復欄位顯示設定
                        this.myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                        RestoreColumnSetting();
                        this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                        
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }
                else
                {
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Per-row analysis checkbox. Its Tag is sent as the payload of an add or remove message.
        /// The header checkbox is then recomputed the same way as in the refresh branch of
        /// OnFrameworkMessageEx, and the filter is re-run.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null && cb.Tag != null)
                {
                    object data = cb.Tag;
                    if (cb.IsChecked == true)
                    {
                        Func.SendMessage(this, I4Framework.Define.MessageType.Transmit, data, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        Func.SendMessage(this, I4Framework.Define.MessageType.Transmit, data, "OrderManager_PositionRemoveAnalysis");
                    }
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool is_all_check = true;
                        int count = 0;
                        foreach (PositionData data2 in myDataGrid.Items)
                        {
                            if (data2.EnableAnalysis)
                            {
                                count = count + 1;
                                if (!data2.IsAnalysis)
                                {
                                    is_all_check = false;
                                    break;
                                }
                            }
                        }
                        if (count > 0)
                        {
                            sodata.IsAnalysisAll = is_all_check;
                        }
                    }
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tags "0" and "1" open close boxes for sides 0 and 1, "2" opens one for side 2,
                // and "3" opens a covered box for side 1. The position comes from the selection. A
                // null selection makes ShowOrderBox throw on Symbol, and ShowOrderBox logs it.
                Grid cb = sender as Grid;
                if (cb != null && cb.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if (cb.Tag.ToString() == "0")
                    {
                        //多單平倉
                        ShowOrderBox(pdata, 0, 1);
                    }
                    else if (cb.Tag.ToString() == "1")
                    {
                        //空單平倉
                        ShowOrderBox(pdata, 1, 1);
                    }
                    else if (cb.Tag.ToString() == "2")
                    {
                        ShowOrderBox(pdata, 2, 1);
                    }
                    else if (cb.Tag.ToString() == "3")
                    {
                        ShowOrderBox(pdata, 1, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared order box modally for a position. Type 0 is a plain order box with the
        /// default quantity, type 1 a close box with LongAvailable or ShortAvailable, and type 2 a
        /// covered box with the Covered quantity. The owner is set only when the window is first
        /// built. A type other than 0, 1 or 2 leaves the content unset on first use or unchanged
        /// later.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                // Stock symbols default to an order quantity of 100, and everything else to 1.
                int qty = 1;
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    qty = 100;
                }
                string account = pdata.Account;
                string symbol = pdata.Symbol;
                string broker_id = pdata.BrokerID;
                int price_type = 0;

                // One order-box window is shared statically. Later calls reuse it through SetData
                // instead of constructing a new box.
                if (orderBoxWin == null)          //打開下單小視窗
                {
                    // The window is built only once. Its owner stays the window that hosted the
                    // first caller, even when later calls come from elsewhere.
                    orderBoxWin = new OrderBoxWindow();
                    
                    if (type == 0)
                    {
                        //市價單
                        if (side == 0)
                        {
                            //多單
                            OrderBox box = new OrderBox((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }
                        else if (side == Define.SIDE.Buy)
                        {
                            //空單
                            OrderBox box = new OrderBox((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }
                        else
                        {
                            OrderBox box = new OrderBox((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }

                    }
                    else if (type == 1)
                    {
                        //涵平倉
                        if (side == 0)
                        {
                            // For side 0, the close quantity follows the sign of Qty, taking
                            // LongAvailable when positive and ShortAvailable otherwise.
                            if (pdata.Qty > 0)
                            {
                                OrderBox box = new OrderBox((int)WindowType.CloseBox, account, broker_id, symbol, pdata.LongAvailable, side, "", null, price_type, "0", false);
                                orderBoxWin.Content = box;
                            }
                            else
                            {
                                OrderBox box = new OrderBox((int)WindowType.CloseBox, account, broker_id, symbol, pdata.ShortAvailable, side, "", null, price_type, "0", false);
                                orderBoxWin.Content = box;
                            }
                        }
                        else if (side == Define.SIDE.Buy)
                        {
                            // For type 1, a side equal to Define.SIDE.Buy closes with
                            // LongAvailable, and any other non-zero side closes with
                            // ShortAvailable.
                            OrderBox box = new OrderBox((int)WindowType.CloseBox, account, broker_id, symbol, pdata.LongAvailable, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }
                        else
                        {
                            OrderBox box = new OrderBox((int)WindowType.CloseBox, account, broker_id, symbol, pdata.ShortAvailable, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }

                    }
                    else if (type == 2)
                    {
                        //澗平倉
                        if (side == Define.SIDE.Buy)
                        {
                            OrderBox box = new OrderBox((int)WindowType.CoveredBox, account, broker_id, symbol, pdata.Covered, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }
                        else
                        {
                            OrderBox box = new OrderBox((int)WindowType.CoveredBox, account, broker_id, symbol, pdata.Covered, side, "", null, price_type, "0", false);
                            orderBoxWin.Content = box;
                        }
                    }
                    // Owner is the window hosting this control, and ShowInTaskbar lets the box
                    // show on the taskbar even though it has an owner.
                    orderBoxWin.ShowInTaskbar = true;
                    orderBoxWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Window now_win = Window.GetWindow(this);


                    orderBoxWin.Owner = now_win;
                }
                else
                {
                    // If the content is not an OrderBox, nothing is updated, and the window
                    // reopens showing whatever it last held.
                    OrderBox ob = orderBoxWin.Content as OrderBox;
                    if (ob != null)
                    {
                        if (type == 0)
                        {
                            //市價單
                            if (side == 0)
                            {
                                //多單
                                ob.SetData((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            }
                            else if (side == Define.SIDE.Buy)
                            {
                                //空單
                                ob.SetData((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            }
                            else
                            {
                                ob.SetData((int)WindowType.OrderBox, account, broker_id, symbol, qty, side, "", null, price_type, "0", false);
                            }

                        }
                        else if (type == 1)
                        {
                            //涵平倉
                            if (side == 0)
                            {
                                if (pdata.Qty > 0)
                                {
                                    ob.SetData((int)WindowType.CloseBox, account, broker_id, symbol, pdata.LongAvailable, side, "", null, price_type, "0", false);
                                }
                                else
                                {
                                    ob.SetData((int)WindowType.CloseBox, account, broker_id, symbol, pdata.ShortAvailable, side, "", null, price_type, "0", false);
                                }
                            }
                            else if (side == Define.SIDE.Buy)
                            {
                                ob.SetData((int)WindowType.CloseBox, account, broker_id, symbol, pdata.LongAvailable, side, "", null, price_type, "0", false);
                            }
                            else
                            {
                                ob.SetData((int)WindowType.CloseBox, account, broker_id, symbol, pdata.ShortAvailable, side, "", null, price_type, "0", false);
                            }

                        }
                        else if (type == 2)
                        {
                            //澗平倉
                            if (side == Define.SIDE.Buy)
                            {
                                ob.SetData((int)WindowType.CoveredBox, account, broker_id, symbol, pdata.Covered, side, "", null, price_type, "0", false);
                            }
                            else
                            {
                                ob.SetData((int)WindowType.CoveredBox, account, broker_id, symbol, pdata.Covered, side, "", null, price_type, "0", false);
                            }
                        }
                    }
                }

                //位置固定
                orderBoxWin.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight - orderBoxWin.ActualHeight) / 2;
                // ActualWidth and ActualHeight are 0 before the window is first laid out. On the
                // first opening, the box's top-left corner is therefore placed at the main
                // window's centre: a main window at Top 100 with height 800 puts the box's Top at
                // 500.
                orderBoxWin.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth - orderBoxWin.ActualWidth) / 2;
                orderBoxWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same mapping as Button_Click, but for clickable grids: Tag "1" opens side 2 and Tag "2"
        /// opens side 1, both as type 0 order boxes built from the selected row.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid cb = sender as Grid;
                if (cb != null && cb.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;

                    if (cb.Tag.ToString() == "1")
                    {
                        //空單平倉
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (cb.Tag.ToString() == "2")
                    {
                        //多單平倉
                        ShowOrderBox(pdata, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button cb = sender as Button;
                if (cb != null && cb.Tag != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    // The buy button (Tag 1) opens side 2 and the sell button (Tag 2) opens side
                    // 1, both as type 0 order boxes.
                    if (cb.Tag.ToString() == "1")
                    {
                        //空單平倉
                        ShowOrderBox(pdata, 2, 0);
                    }
                    else if (cb.Tag.ToString() == "2")
                    {
                        //多單平倉
                        ShowOrderBox(pdata, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image cb = sender as Image;
                // The row comes from the image's own Tag, not the selection. If the Tag is not a
                // PositionData, pdata is null and the Symbol check throws into the catch.
                PositionData pdata = cb.Tag as PositionData;
                // CZCE contracts check SumLongQty, and all others check LongAvailable. A zero
                // quantity shows dialog 10 instead of the exercise window.
                if (pdata.Symbol.Contains(".CZCE."))
                {
                    if (pdata.SumLongQty > 0)
                    {
                        ExerciseWindow ew = new ExerciseWindow(pdata);
                        ew.ShowDialog();
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "可行权数量不足 Symbol=" + pdata.Symbol + " SumLongQty=" + pdata.SumLongQty);
                        DialogWindow d = new DialogWindow(10, true, "", "");
                        d.Owner = Application.Current.MainWindow;
                        d.ShowDialog();
                    }
                }
                else
                {
                    if (pdata.LongAvailable > 0)
                    {
                        ExerciseWindow ew = new ExerciseWindow(pdata);
                        ew.ShowDialog();
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "可行权数量不足 Symbol=" + pdata.Symbol + " LongAvailable=" + pdata.LongAvailable);
                        DialogWindow d = new DialogWindow(10, true, "", "");
                        d.Owner = Application.Current.MainWindow;
                        d.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Dialog 9 is shown for every row, without reading the image or its Tag.
                DialogWindow d = new DialogWindow(9, true, "", "");
                d.Owner = Application.Current.MainWindow;
                d.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the shared filter popup for the clicked image. Items already in the active filter
        /// are listed first, sorted and ticked. They are followed by sorted, unticked candidates
        /// drawn from IsShow positions of the current group's accounts. The panel is cleared first
        /// because all three filters reuse it.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                floatingFilter.PlacementTarget = img;
                this.stackPanel_product.Children.Clear();
                if (img.Tag != null)
                {
                    filter_type = img.Tag.ToString();
                    //商品
                    if (filter_type == "product")
                    {
                        // Sorting the active list here also changes its stored order, which the
                        // cancel snapshot then copies.
                        list_filter_symbol.Sort();
                        List<string> list_symbol_candidate = new List<string>();
                        
                        foreach (string filter_item in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.IsChecked = true;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);
                            newcb.Content = Util.GetProductShowName(filter_item);
                            string symbol_name = Util.GetSymbolName(filter_item);
                            // Only symbols starting with "TC.S" get their looked-up name appended
                            // in brackets after the product display name.
                            if (!string.IsNullOrEmpty(symbol_name) && filter_item.StartsWith("TC.S"))
                            {
                                newcb.Content += "(" + symbol_name + ")";
                            }
                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }
                        foreach (PositionData data in Common.list_all_position2.ToList())
                        {
                            // Candidates leave out symbols already in the filter and repeats, so
                            // each symbol appears once in the panel. An unknown groupID skips
                            // every candidate and leaves only the ticked items.
                            if (data.IsShow && !list_filter_symbol.Contains(data.Symbol) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account) && !list_symbol_candidate.Contains(data.Symbol))
                            {
                                list_symbol_candidate.Add(data.Symbol);
                            }
                        }
                        list_symbol_candidate.Sort();
                        foreach (string filter_item in list_symbol_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);
                            newcb.Content = Util.GetProductShowName(filter_item);
                            string symbol_name = Util.GetSymbolName(filter_item);
                            if (!string.IsNullOrEmpty(symbol_name) && filter_item.StartsWith("TC.S"))
                            {
                                newcb.Content += "(" + symbol_name + ")";
                            }
                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }

                        // On first opening, the temp list is overwritten with a copy of the active
                        // filter. Cancel restores from this copy, so clicking the icon again while
                        // open does not re-snapshot.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = ((string)Func.GetResource("PositionReport.k04", "")).ToString();
                            list_filter_symbol_temp.Clear();
                            foreach (string filter_item in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(filter_item);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        List<string> list_brokerAcc_candidate = new List<string>();
                        foreach (string filter_item in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.IsChecked = true;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);

                            TextBlock tb = new TextBlock();
                            // The broker id before the first "-" is replaced by its broker name,
                            // and the remaining parts are rejoined with "-".
                            string[] inner_str_array = filter_item.Split('-');
                            if (inner_str_array.Length > 1)
                            {
                                string brokerID = inner_str_array[0];
                                string brokerName = Util.GetBrokerName(brokerID);
                                string text = brokerName;
                                for (int inner_i = 1; inner_i < inner_str_array.Length; inner_i++)
                                {
                                    text += "-" + inner_str_array[inner_i];
                                }
                                tb.Text = text;
                            }
                            else
                            {
                                tb.Text = filter_item;
                            }
                            newcb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }
                        foreach (PositionData data in Common.list_all_position2.ToList())
                        {
                            string broker_account = data.BrokerID + "-" + data.Account;
                            if (data.IsShow && !list_filter_brokerAcc.Contains(broker_account) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(broker_account) && !list_brokerAcc_candidate.Contains(broker_account))
                            {
                                list_brokerAcc_candidate.Add(broker_account);
                            }
                        }
                        list_brokerAcc_candidate.Sort();
                        foreach (string filter_item in list_brokerAcc_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);

                            TextBlock tb = new TextBlock();
                            string[] inner_str_array = filter_item.Split('-');
                            if (inner_str_array.Length > 1)
                            {
                                string brokerID = inner_str_array[0];
                                string brokerName = Util.GetBrokerName(brokerID);
                                string text = brokerName;
                                for (int inner_i = 1; inner_i < inner_str_array.Length; inner_i++)
                                {
                                    text += "-" + inner_str_array[inner_i];
                                }
                                tb.Text = text;
                            }
                            else
                            {
                                tb.Text = filter_item;
                            }
                            newcb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = ((string)Func.GetResource("PositionReport.k03", "")).ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string filter_item in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(filter_item);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        // Currency items are shown as their raw CurrencyToClient text, with no
                        // name lookup.
                        list_filter_currency.Sort();
                        List<string> list_currency_candidate = new List<string>();
                        foreach (string filter_item in list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.IsChecked = true;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);
                            newcb.Content = filter_item;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }
                        foreach (PositionData data in Common.list_all_position2.ToList())
                        {
                            string filter_item = data.CurrencyToClient;
                            if (data.IsShow && !list_filter_currency.Contains(filter_item) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account) && !list_currency_candidate.Contains(filter_item))
                            {
                                list_currency_candidate.Add(filter_item);
                            }
                        }
                        list_currency_candidate.Sort();
                        foreach (string filter_item in list_currency_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox newcb = new CheckBox();
                            newcb.Tag = filter_item;
                            newcb.VerticalAlignment = VerticalAlignment.Center;
                            newcb.Click += new RoutedEventHandler(checkBox_Click);
                            newcb.Content = filter_item;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                newcb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            sp.Children.Add(newcb);
                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = ((string)Func.GetResource("PositionReport.k42", "")).ToString();
                            list_filter_currency_temp.Clear();
                            foreach (string filter_item in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(filter_item);
                            }
                        }
                    }
                }
                // Handled stops the header click from also triggering a column sort.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each popup checkbox edits the active filter list directly. The grid only changes when OK
        /// calls SetFilter, and cancel restores the snapshot.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    //商品
                    if (filter_type == "product")
                    {
                        string filter_item = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(filter_item))
                            {
                                list_filter_symbol.Add(filter_item);
                            }
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(filter_item))
                            {
                                list_filter_symbol.Remove(filter_item);
                            }
                        }
                    }
                    //帳號
                    else if (filter_type == "account")
                    {
                        string filter_item = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(filter_item))
                            {
                                list_filter_brokerAcc.Add(filter_item);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(filter_item))
                            {
                                list_filter_brokerAcc.Remove(filter_item);
                            }
                        }
                    }
                    //幣別
                    else if (filter_type == "currency")
                    {
                        string filter_item = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(filter_item))
                            {
                                list_filter_currency.Add(filter_item);
                            }
                        }
                        else
                        {
                            if (list_filter_currency.Contains(filter_item))
                            {
                                list_filter_currency.Remove(filter_item);
                            }
                        }
                    }

                    bool is_all_checked = true;
                    // This assumes each child is a StackPanel whose first child is the CheckBox,
                    // as built in image_filter_MouseLeftButtonDown.
                    foreach (var item in stackPanel_product.Children)
                    {
                        StackPanel sp = item as StackPanel;
                        CheckBox newcb = sp.Children[0] as CheckBox;
                        if (newcb.IsChecked == false)
                        {
                            is_all_checked = false;
                            break;
                        }
                    }

                    // The select-all box mirrors the panel. It is ticked when no item is unticked,
                    // which includes a panel with no items.
                    if (is_all_checked)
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
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Closes the popup and drops the snapshot for the current filter type. It then restyles
        /// that column header to show whether the filter is active, sets the clear button and
        /// re-runs SetFilter. btn_clearFilter_Click calls it with null arguments after emptying all
        /// lists, so it restyles whichever header filter_type names last.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;
                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        //設定為有篩選過的顏色
                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        // Column indices 4 (product) and 3 (account) depend on the XAML column
                        // order. Currency is located by its header text instead.
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        //還原預設顏色
                        Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        //設定為有篩選過的顏色
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        //還原預設顏色
                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        //設定為有篩選過的顏色
                        foreach (var column in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = column as DataGridTextColumn;
                            // The currency column is found by comparing each text column's header
                            // with the PositionReport.k42 resource, the same text the popup uses
                            // as its select-all caption.
                            if (col != null && col.Header.ToString() == ((string)Func.GetResource("PositionReport.k42", "")).ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                }
                                col.HeaderStyle = style;
                                break;
                            }
                        }

                    }
                    else
                    {
                        //還原預設顏色
                        foreach (var column in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = column as DataGridTextColumn;
                            if (col != null && col.Header.ToString() == ((string)Func.GetResource("PositionReport.k42", "")).ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                col.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }
                // The clear button shows whenever any of the three filter lists is non-empty.
                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ticks or unticks every checkbox in the popup panel and, for the product or account
        /// filter, adds every shown item to the active list or clears the list.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Select-all only updates product and account lists. For currency it ticks the
                // boxes without changing list_filter_currency.
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (var item in stackPanel_product.Children)
                    {
                        StackPanel sp = item as StackPanel;
                        CheckBox newcb = sp.Children[0] as CheckBox;
                        if (newcb != null)
                        {
                            newcb.IsChecked = true;
                            string filter_item = newcb.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(filter_item))
                                {
                                    list_filter_symbol.Add(filter_item);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(filter_item))
                                {
                                    list_filter_brokerAcc.Add(filter_item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    foreach (var item in stackPanel_product.Children)
                    {
                        StackPanel sp = item as StackPanel;
                        CheckBox newcb = sp.Children[0] as CheckBox;
                        if (newcb != null)
                        {
                            newcb.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel restores the active list from the snapshot taken when the popup opened.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string filter_item in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(filter_item);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string filter_item in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(filter_item);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string filter_item in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(filter_item);
                    }
                }
                // Cancel neither restyles the header nor re-runs SetFilter. It only restores the
                // list and closes the popup.
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if(exp.Tag != null)
            {
                string tag = exp.Tag.ToString();
                // The expanded state is stored per group name so the style selector or converter
                // can restore it after regrouping.
                IsExpandConverter.dict[tag] = true;
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (exp.Tag != null)
            {
                string tag = exp.Tag.ToString();
                IsExpandConverter.dict[tag] = false;
            }
        }

        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                //分組設定
                if (view == null)
                {
                    return;
                }
                // Existing groups are cleared, and one PropertyGroupDescription is added per
                // property name, in list order, so the first name becomes the outer group.
                view.GroupDescriptions.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }
                group_list.Clear();
                if (grouplist.Count == 0)
                {
                    txt_group.Text = ((string)Func.GetResource("TradeReport.k43")).ToString();
                }
                else
                {
                    // The group style is re-added only when the grid has none, which keeps the
                    // single entry the constructor added.
                    if (myDataGrid.GroupStyle.Count == 0)
                    {
                        GroupStyle gs = new GroupStyle();
                        gs.ContainerStyleSelector = FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;
                        myDataGrid.GroupStyle.Add(gs);
                    }
                    // The captions are joined with " > " inside full-width brackets. For example,
                    // the captions "Account" and "Product" give "（Account > Product）".
                    txt_group.Text = "（";
                    for (int i = 0; i < grouplist.Count; i++)
                    {
                        if (i > 0)
                        {
                            txt_group.Text += " > ";
                        }
                        txt_group.Text += grouplist[i];
                        this.group_list.Add(grouplist[i]);
                    }
                    txt_group.Text += "）";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            // While grouped, horizontal scrolling shifts the group expanders' toggle buttons by
            // the offset so headers stay in view. CheckBox derives from ToggleButton and is
            // excluded.
            if (dataGrid.IsGrouping && e.HorizontalChange != 0)
            {
                TraverseVisualTree(dataGrid, e.HorizontalOffset);
            }
        }
        void TraverseVisualTree(DependencyObject reference, double offset)
        {
            // Depth-first walk that stops descending at each ToggleButton, so controls nested
            // inside an expander's toggle button are not shifted. The margin is set to the
            // absolute offset rather than added, so repeated scrolls do not accumulate.
            int count = VisualTreeHelper.GetChildrenCount(reference);
            if (count == 0)
                return;
            for (int i = 0; i < count; i++)
            {
                DependencyObject childObject = VisualTreeHelper.GetChild(reference, i);
                
                if (childObject is ToggleButton)
                {
                    if (!(childObject is CheckBox))
                    {
                        ToggleButton toggleButton = (ToggleButton)childObject;
                        toggleButton.Margin = new Thickness(offset, 0, 0, 0);
                    }
                }
                else
                {
                    TraverseVisualTree(childObject, offset);
                }
            }
        }


        private void Btn_dissolve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(myDataGrid.SelectedItem != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if(pdata != null)
                    {
                        // Opens the dissolve settings for the selected row, owned by this
                        // control's window, or by the main window when the control is not hosted
                        // in one.
                        PositionDissolveSettingWindow window = new PositionDissolveSettingWindow(pdata);
                        var owner = Window.GetWindow(this);
                        if (owner == null)
                        {
                            window.Owner = Application.Current.MainWindow;
                        }
                        else
                        {
                            window.Owner = owner;
                        }
                        window.ShowDialog();
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_closesingle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    PositionData pdata = myDataGrid.SelectedItem as PositionData;
                    if (pdata != null)
                    {
                        // Uses the same ownership rule as the dissolve button. This button is only
                        // enabled for rows that pass the spread-type and ".SZSE" check in
                        // MyDataGrid_SelectionChanged.
                        CloseSinglePositionWindow window = new CloseSinglePositionWindow(pdata);
                        var owner = Window.GetWindow(this);
                        if (owner == null)
                        {
                            window.Owner = Application.Current.MainWindow;
                        }
                        else
                        {
                            window.Owner = owner;
                        }
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddQueue_PositionDataSumChange()
        {
            // Totals are recomputed at most once per 500 ms burst of changes.
            if (timer_positionDataSumChangeQueue == null)
            {
                timer_positionDataSumChangeQueue = new System.Threading.Timer(new TimerCallback(PositionDataSumChange), null, 500, 0);
            }
        }

        /// <summary>
        /// Runs on a pool thread 500 ms after the first queued change. It sums the master list
        /// rather than the shown rows and writes five totals into Common.SumPositionData2. A row
        /// counts when its account is in the current group's show list and it passes the account
        /// and product filters. IsShow and the product-type test are not applied.
        /// </summary>
        public void PositionDataSumChange(object state)
        {
            // The timer is cleared before summing, so a change that arrives during the calculation
            // queues a fresh pass instead of being lost.
            if (timer_positionDataSumChangeQueue != null)
            {
                timer_positionDataSumChangeQueue.Dispose();
                timer_positionDataSumChangeQueue = null;
            }

            try
            {
                // An unknown groupID throws KeyNotFoundException here, and the totals keep their
                // previous values.
                List<string> show_account_list = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();
                decimal _Sum_SumLongQty = 0;
                decimal _Sum_SumShortQty = 0;
                decimal _Sum_paired_long_short = 0;
                decimal _Sum_UsedMargin = 0;
                decimal _Sum_SplitMargin = 0;
                foreach (PositionData data in Common.list_all_position2.ToList())
                {
                    if (show_account_list.Contains(data.BrokerID + "-" + data.Account))
                    {
                        // Totals honour the account and product filters but not the currency
                        // filter.
                        if ((list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account)) &&
                            (list_filter_symbol.Count <= 0 || list_filter_symbol.Contains(data.Symbol)))
                        {
                            _Sum_SumLongQty += data.SumLongQty;
                            _Sum_SumShortQty += data.SumShortQty;
                            // Side 1 adds quantity and other sides subtract it. For example, 5 on
                            // side 1 and 3 on the other side gives a net Sum_Qty of 2.
                            if (data.Side == Define.SIDE.Buy)
                            {
                                _Sum_paired_long_short += data.Qty;
                            }
                            else
                            {
                                _Sum_paired_long_short -= data.Qty;
                            }
                            // A margin of long.MinValue means no value and is left out of the sum.
                            if(data.UsedMargin != long.MinValue)
                            {
                                _Sum_UsedMargin += data.UsedMargin;
                            }
                            if(data.SplitMargin != long.MinValue)
                            {
                                _Sum_SplitMargin += data.SplitMargin;
                            }
                        }
                    }
                }
                // All five totals are assigned only after the loop, so an exception during the sum
                // leaves every total at its previous value.
                Common.SumPositionData2.Sum_SumLongQty = _Sum_SumLongQty;
                Common.SumPositionData2.Sum_SumShortQty = _Sum_SumShortQty;
                Common.SumPositionData2.Sum_Qty = _Sum_paired_long_short;
                Common.SumPositionData2.Sum_UsedMargin = _Sum_UsedMargin;
                Common.SumPositionData2.Sum_SplitMargin = _Sum_SplitMargin;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
