/*
 * Shows per-account margin rows in a WPF DataGrid bound to the shared Common.marginDatas, with
 * summary totals in Common.SummarginData converted into a currency chosen in a combo box.
 * Framework messages reaching OnFrameworkMessageEx trigger reloads, filtering through SetFilter2
 * and re-summing through MarginDataSumChange. These queue their changes onto the Dispatcher, so
 * they can run from pool and timer threads. Popup checkboxes write the account and currency
 * filters straight into lists, with snapshots kept for cancel. Column visibility and order are
 * kept through SaveColumnSetting and RestoreColumnSetting. One-shot timers debounce column moves
 * and sum recomputation, and limit a reload to 10 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using TCoreAPI;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using System.IO;
using I4Framework.Utilities;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Order
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance, set in the constructor. The
        /// constructor's column loop and UpdateColumnHeaderTooltip reach the grid and resources
        /// through it, so each new instance redirects those calls to itself.
        /// </summary>
        public static UserControl1 self = null;
        /// <summary>
        /// One-shot 10-second watchdog started by the reload button. OrderManager_MarginReloadOK
        /// disposes it; otherwise ReloadTimeOut fires and disposes it itself. Null means no reload
        /// is being timed, and that null check also keeps a second click from starting another
        /// timer.
        /// </summary>
        private Timer reloadTimer = null;       //重新查詢資金counter
        /// <summary>
        /// Localized column titles filled once by SetRTDToList. Entry i is the title for the field
        /// named by RTDList[i], so getcopyheader's header row lines up with GetCopyALLToRTD's
        /// formula rows.
        /// </summary>
        private List<string> RTDHeader = new List<string>();
        /// <summary>
        /// RTD formula tails from SetRTDMap, each closing the account argument and naming one
        /// field; both lists hold 53 entries in matching order.
        /// </summary>
        private List<string> RTDList = new List<string>();
        /// <summary>
        /// Per-user ini. Its AutoRefreshTime overrides the default file's value, and
        /// Item_second_Click writes a newly chosen interval here.
        /// </summary>
        public static string user_setting_file_appm = Prop.AppManagerPath + @"UserSetting.ini";
        /// <summary>
        /// Default ini. It is the only file read for AutoRefreshTimeList and the first source of
        /// AutoRefreshTime.
        /// </summary>
        public static string user_setting_default_file_appm = Prop.AppManagerPath + @"UserSetting_default.ini";
        /// <summary>
        /// Read from the app common property in the constructor. "1" hides the settlement button
        /// and the whole summary grid; any other value leaves them shown.
        /// </summary>
        private string OrderManager_Jalrelor = "0";
        /// <summary>
        /// One-shot 500 ms timer that turns a burst of column moves into one SaveColumnSetting
        /// call; null when no save is pending.
        /// </summary>
        private Timer columnIndexChangeTimer = null;    //column顯示位置異動的counter
        /// <summary>
        /// Set as the grid's DataContext, so the column header bindings read from it.
        /// </summary>
        private ColumnHeaderToolTipData dolumnHeaderToolTipData;

        //自動更新
        int default_auto_refresh_time = 0;
        /// <summary>
        /// Raw interval text from the ini files, parsed into AutoRefreshTime in the constructor and
        /// again each time the context menu opens.
        /// </summary>
        private string strAutoRefreshTime = "0";
        /// <summary>
        /// Comma-separated millisecond values offered as auto-refresh choices; the built-in text
        /// gives three submenu items labelled 3, 5 and 10 seconds.
        /// </summary>
        private string strAutoRefreshTimeList = "3000,5000,10000";
        /// <summary>
        /// Auto-refresh interval in milliseconds. 0 means disabled and matches the disable item
        /// tagged "0". SetAutoRefreshMargin publishes it as the Interval value.
        /// </summary>
        int AutoRefreshTime;
        /// <summary>
        /// Row under the pointer at left-button press, kept so the button-up handler can toggle
        /// that row's details.
        /// </summary>
        DataGridRow rowobj;
        /// <summary>
        /// Only its count matters: each column move adds a marker, and DoSaveColumnSetting drains
        /// it to decide whether a save is due.
        /// </summary>
        private ConcurrentQueue<int> queue_ColumnDisplayIndexChanged = new ConcurrentQueue<int>();
        /// <summary>
        /// One-shot 1-second timer that merges requests for MarginDataSumChange; null when no
        /// recompute is pending.
        /// </summary>
        private Timer timer_marginDataSumChangeQueue = null;
        /// <summary>
        /// Items of the currency combo box: the distinct CurrencyToSystem values of the shown rows,
        /// kept current by MarginDataSumChange on the UI thread.
        /// </summary>
        ObservableCollection<string> currencyToSystems = new ObservableCollection<string>();
        /// <summary>
        /// Combo box DataContext. Its SelectCurrencyIndex picks the currency all summary totals are
        /// converted into, and -1 means nothing is summed.
        /// </summary>
        MarginDataContext marginDataContext = new MarginDataContext();
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree; this flag makes
        /// UserControl_Loaded run its setup once.
        /// </summary>
        private bool isFirstLoaded = true;
        /// <summary>
        /// Kept as a field so ContextMenuOpening can show or hide it depending on whether a row is
        /// selected.
        /// </summary>
        MenuItem item_CopyAccount = new MenuItem();
        /// <summary>
        /// Parent of the interval submenu. It stays null when ShowSetting_MarginAutoRefresh is not
        /// "1", and ContextMenuOpening checks for that before touching it.
        /// </summary>
        MenuItem item_autoRefresh = null;
        #region Filter_legs
        /// <summary>
        /// Display index of the last right-clicked header or cell, used by the freeze command. It
        /// is -1 when nothing has been recorded or after a release.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Selected "BrokerID-Account" keys. An empty list means no account filter, so every
        /// account the group permits is shown.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Copy of list_filter_brokerAcc taken when the account popup opens; cancel restores it and
        /// OK clears it.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Selected CurrencyToClient values; empty means no currency filter.
        /// </summary>
        private List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_currency taken when the currency popup opens, used by cancel.
        /// </summary>
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// "account" or "currency", depending on which header icon opened the popup. The checkbox,
        /// OK, select-all and cancel handlers branch on it, and any other value makes them skip
        /// their list updates.
        /// </summary>
        private string filter_type = "";
        #endregion Filter_legs
       
        /// <summary>
        /// Builds the grid and summary bindings, hides panels and columns switched off by settings
        /// or "NULLCOL" resources, registers for framework messages and reads the auto-refresh
        /// interval. The context menu and the stored column layout wait for the first Loaded event.
        /// </summary>
        public UserControl1()
        {
            // Named elements such as myDataGrid and Cbx_Currency exist only after this call, so
            // every later step depends on it.
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            self = this;

            // The combo box lists currencyToSystems and reads its selection through
            // marginDataContext; both belong to this instance.
            Cbx_Currency.ItemsSource = currencyToSystems;
            Cbx_Currency.DataContext = marginDataContext;

            // Read as text and compared with "1"; an unset property falls back to "0" and changes
            // nothing.
            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
            if (OrderManager_Jalrelor == "1")
            {
                btn_settlement.Visibility = Visibility.Collapsed;
                SumMarginGrid.Visibility = Visibility.Collapsed;
            }
            // A value of "1" hides the two future-profit summary panels.
            string OrderManager_STK = Func.GetAppCommonProperty("OrderManager_STK", "0").ToString();
            if (OrderManager_STK == "1")
            {
                stkpanel_SumFutureProfitByDay.Visibility = Visibility.Collapsed;
                stkpanel_SumFutureClosedProfitByDay.Visibility = Visibility.Collapsed;
            }
            // These permanent flags default to "1". Only an explicit "0" collapses the matching
            // summary panel, so unset or unknown values keep it visible.
            string strShowDynamic = Func.GetAppGlobalPermanentData("OrderManager_ShowDynamicEquity", "1").ToString();
            if (strShowDynamic == "0")
            {
                stkpanel_SumDynamic.Visibility = Visibility.Collapsed;
            }
            string strMarketPremium = Func.GetAppGlobalPermanentData("OrderManager_ShowMarketPremium", "1").ToString();
            if (strMarketPremium == "0")
            {
                stkpanel_SumNetLiquidityValue.Visibility = Visibility.Collapsed;
            }
            string strFloatProfitByDay = Func.GetAppGlobalPermanentData("OrderManager_ShowFloatProfitByDay", "1").ToString();
            if (strFloatProfitByDay == "0")
            {
                stkpanel_FloatProfitByDay.Visibility = Visibility.Collapsed;
            }
            string strSumFloatProfitByTrade = Func.GetAppGlobalPermanentData("OrderManager_ShowFloatProfitByTrade", "1").ToString();
            if (strSumFloatProfitByTrade == "0")
            {
                stkpanel_SumFloatProfitByTrade.Visibility = Visibility.Collapsed;
            }
            string strSumCommission = Func.GetAppGlobalPermanentData("OrderManager_ShowCommission", "1").ToString();
            if (strSumCommission == "0")
            {
                stkpanel_SumCommission.Visibility = Visibility.Collapsed;
            }
            dolumnHeaderToolTipData = new ColumnHeaderToolTipData();
            myDataGrid.DataContext = dolumnHeaderToolTipData;

            string par = Func.GetResource("OM_FG_Par", null).ToString();//每口手續費

            // All seven summary text blocks share one Common.SummarginData object, whose
            // properties MarginDataSumChange assigns together in one dispatcher call.
            tb_SumFloatProfitByDay.DataContext = Common.SummarginData;
            tb_SumFloatProfitByTrade.DataContext = Common.SummarginData;
            tb_SumFutureClosedProfitByDay.DataContext = Common.SummarginData;
            tb_SumFutureProfitByDay.DataContext = Common.SummarginData;
            tb_SumCommission.DataContext = Common.SummarginData;
            tb_SumDynamic.DataContext = Common.SummarginData;
            tb_SumNetLiquidityValue.DataContext = Common.SummarginData;

            // Handlers are wired in code. UserControl_Loaded later detaches and re-attaches the
            // display-index handler around RestoreColumnSetting.
            btn_reload.Click += btn_reload_Click;
            btn_clearFilter.Click += btn_clearFilter_Click;
            btn_dump.Click += btn_dump_Click;
            btn_settlement.Click += btn_settlement_Click;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            // Uses int.Parse rather than TryParse, so the stored frozen-column count must be
            // numeric text. The freeze menu item writes FrozenColumnCount back under the same
            // property name.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_MarginFrozenColumn", "0").ToString());
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            int fontSize = 14;
            int rowHeight = 30;
            // TryParse sets the out variable to 0 when parsing fails, which is why the checks
            // below restore the defaults. For example "abc" yields 0 and the font size falls back
            // to 14; "-2" also falls back.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowHeight);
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

            // Binds to the shared collection instance. OrderManager_RefreshMarginData replaces
            // Common.marginDatas, so the grid has to be rebound then, which SetItemsSource does.
            myDataGrid.ItemsSource = Common.marginDatas;
            // Each registered group name reaches OnFrameworkMessageEx as the Group argument, and
            // that method compares it against these same strings.
            Func.RegisterMessage(this, "OrderManager_SetAccountFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_RefreshMarginData");
            Func.RegisterMessage(this, "OrderManager_MarginReloadOK");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingMargin");
            Func.RegisterMessage(this, "OrderManager_ShowQueryMarginFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_UpdateMarginColumnHeaderTooltip");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "OrderManager_MarginDataSumChange");

            CommonControl.MainControl main = new CommonControl.MainControl(true, true);

            // The filter popup is centred on its placement target, which
            // image_filter_MouseLeftButtonDown sets to the clicked header icon.
            floatingFilter.Placement = PlacementMode.Center;

            if (Common.AppExtendedResources == "Dark")
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            this.DataContext = this;
            // Gives the account and currency headers their unfiltered styles before any filter
            // exists.
            ResetFilterStyle();
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
            }
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;

            // Columns are recognised by their displayed, localized header text. The two risk
            // columns get a header style chosen by MarginLevelCal, and a header of "" or "NULLCOL"
            // hides its column.
            foreach (var column in self.myDataGrid.Columns)
            {
                var textColumn = column as DataGridTextColumn;
                if (textColumn != null)
                {
                    if (textColumn.Header != null)
                    {
                        if (textColumn.Header.ToString() == Func.GetResource("Margin.k27", "").ToString()) //Max Risk Level
                        {
                            // Only "1" selects style 1; any other MarginLevelCal value, including
                            // an empty one, takes style 2.
                            if (Common.MarginLevelCal == "1")
                            {
                                textColumn.HeaderStyle = self.Resources["RiskColumnHeaderStyle1"] as Style;
                            }
                            else
                            {
                                textColumn.HeaderStyle = self.Resources["RiskColumnHeaderStyle2"] as Style;
                            }
                        }
                        if (textColumn.Header.ToString() == Func.GetResource("Margin.k37", "").ToString())
                        {
                            if (Common.MarginLevelCal == "1")
                            {
                                textColumn.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle1"] as Style;
                            }
                            else
                            {
                                textColumn.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle2"] as Style;
                            }
                        }
                    }

                    if (textColumn.Header != null)
                    {
                        // A resource translated to "NULLCOL" or left empty switches a column off.
                        // RestoreColumnSetting repeats this check, so stored settings cannot show
                        // the column again.
                        if (textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                var templateColumn = column as DataGridTemplateColumn;
                if (templateColumn != null)
                {
                    if (templateColumn.Header != null)
                    {
                        if (templateColumn.Header.ToString() == "" || templateColumn.Header.ToString() == "NULLCOL")
                        {
                            templateColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // The same "NULLCOL" convention applies to the settlement button's caption.
            if (btn_settlement.Content.ToString() == "NULLCOL")
            {
                btn_settlement.Visibility = Visibility.Collapsed;
            }

            // Builds the parallel header and field lists once; CopyRTD only reads them.
            SetRTDToList();
            SetRTDMap();
            //自動更新
            if (File.Exists(user_setting_default_file_appm))
            {
                // The default ini supplies both the interval and the list of choices. Without it
                // the interval stays "0" and the list keeps the built-in 3000,5000,10000.
                strAutoRefreshTime = Util.ReadString("RealtimeFund", "AutoRefreshTime", default_auto_refresh_time.ToString(), user_setting_default_file_appm, "utf-8", 1024);
                strAutoRefreshTimeList = Util.ReadString("RealtimeFund", "AutoRefreshTimeList", "3000,5000,10000", user_setting_default_file_appm, "utf-8", 1024);
            }
            //優先用user ini
            if (File.Exists(user_setting_file_appm))
            {
                // Only the interval is read from the user ini. A user value therefore overrides
                // the default file, while the choice list always comes from the default file or
                // the built-in text.
                strAutoRefreshTime = Util.ReadString("RealtimeFund", "AutoRefreshTime", default_auto_refresh_time.ToString(), user_setting_file_appm, "utf-8", 1024);
            }
            // Non-numeric text falls back to default_auto_refresh_time, which is 0, meaning
            // auto-refresh is disabled.
            if (!int.TryParse(strAutoRefreshTime, out AutoRefreshTime))
            {
                AutoRefreshTime = default_auto_refresh_time;
            }
        }
        /// <summary>
        /// Restores the unfiltered header styles on the account column and the currency column,
        /// using the "_white" variants under the Dark theme. It runs at construction and when all
        /// filters are cleared.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                //權限組 filter　等於空時　預設顯示
                Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                    style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                // Columns[1] is a collection index, so the user dragging columns to new display
                // positions does not change which column this restyles; btn_filter_ok_Click uses
                // the same index.
                myDataGrid.Columns[1].HeaderStyle = style;
                //Currency filter　等於空時　預設顯示
                foreach (var column in myDataGrid.Columns)
                {
                    var textColumn = column as DataGridTextColumn;
                    // The currency column is found by its localized header text (Margin.k28), and
                    // the loop stops at the first match.
                    if (textColumn != null && textColumn.Header != null && textColumn.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                    {
                        style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                        textColumn.HeaderStyle = style;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel down before the grid handles the press, so the row is captured
            // under the pointer before selection logic runs. A press outside any row leaves rowobj
            // null.
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up from the clicked element to the enclosing cell or column header;
                // reaching the root yields null.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                // A click on empty grid area or on a header clears the selection and disables
                // settlement, because settlement needs a selected row.
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }
                if (dep is DataGridCell)
                {
                    // The grid has already updated SelectedItem by the time the button comes up,
                    // so this is the clicked row.
                    MarginData margin = myDataGrid.SelectedItem as MarginData;
                    if (margin != null)
                    {
                        //按下結算按鈕
                        foreach (var key in Common.accountMap.Keys.ToList())
                        {
                            // Prefix test on the accountMap key. Every matching key sets the
                            // button state, so the last matching key decides: BrokerType "1"
                            // enables settlement, anything else disables it.
                            if (key.StartsWith(margin.BrokerID + "-" + margin.Account))
                            {
                                TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[key];
                                string BrokerType = account.GetStringItem("BrokerType");
                                if (BrokerType == "1")
                                {
                                    btn_settlement.IsEnabled = true;
                                }
                                else
                                {
                                    btn_settlement.IsEnabled = false;
                                }
                            }
                        }

                        // Only rows in the base currency expand; other rows stop here after the
                        // settlement button is updated.
                        if (margin.CurrencyToClient != Common.BaseCurrencyString)
                        {
                            return;
                        }
                        // No row was under the pointer at press time (see
                        // PreviewMouseLeftButtonDown).
                        if (rowobj == null)
                            return;
                        // Clicking an open row collapses it, swaps in the expand icon and empties
                        // DetailData, so the next open rebuilds it from current data.
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                            margin.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/expand.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            margin.DetailData.Clear();
                        }
                        else
                        {
                            // Cleared before rebuilding, so repeated opens never append
                            // duplicates.
                            margin.DetailData.Clear();
                            // Gathers the account's other-currency rows: keys that start with
                            // "BrokerID-Account", do not contain the base currency text, and whose
                            // OB equals this row's OB.
                            foreach (var key in Common.dict_marginData.Keys.ToList())
                            {
                                if (key.StartsWith(margin.BrokerID + "-" + margin.Account) && !key.Contains(Common.BaseCurrencyString) && Common.dict_marginData[key].OB == margin.OB)
                                {
                                    margin.DetailData.Add(Common.dict_marginData[key]);
                                }
                            }
                            // With no such rows the details stay closed and the icon is left
                            // unchanged, so an account that has only a base-currency row cannot be
                            // expanded.
                            if (margin.DetailData.Count > 0)
                            {
                                //開啟
                                rowobj.DetailsVisibility = Visibility.Visible;
                                margin.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/collapse.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets both filters and their snapshots, re-applies the now empty filters, restores the
        /// default header styles, then runs the OK handler to hide the clear button and queue a sum
        /// recompute.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                SetFilter2();
                ResetFilterStyle();
                // btn_filter_ok_Click reads only filter_type and the lists, not its arguments, so
                // null is enough here. It calls SetFilter2 again with the same empty filters.
                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_settlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarginData margin = myDataGrid.SelectedItem as MarginData;
                if (margin != null)
                {
                    // The message payload joins BrokerID and LoginID, not Account, as
                    // "BrokerID-LoginID".
                    Func.SendMessage(this, MessageType.Local, margin.BrokerID + "-" + margin.LoginID, "I4_ShowSettlement");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
       

        /// <summary>
        /// Each move adds a marker. The timer is created only when none is pending and later moves
        /// do not restart it, so all moves within 500 ms of the first produce one save. Example:
        /// moves at 0, 100 and 300 ms save once at about 500 ms; a move at 700 ms starts a new
        /// timer.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            Logger.Debug(this, "[myDataGrid_ColumnDisplayIndexChanged]");
            queue_ColumnDisplayIndexChanged.Enqueue(1);
            if (columnIndexChangeTimer == null)
            {
                columnIndexChangeTimer = new Timer(DoSaveColumnSetting, null, 500, 0);
            }
        }

        /// <summary>
        /// 使用timer是為了讓使用者在移動column位置時，不會一次產生索引異動的event，而是=>使用者要「暫停一秒」才算異動
        /// </summary>
        /// <param name="obj"></param>
        private void DoSaveColumnSetting(object obj)
        {
            // Runs on a thread-pool timer thread. It empties the marker queue and saves once, and
            // SaveColumnSetting itself moves the work to the UI thread.
            if (queue_ColumnDisplayIndexChanged.Count > 0)
            {
                while (queue_ColumnDisplayIndexChanged.Count > 0)
                {
                    int count;
                    queue_ColumnDisplayIndexChanged.TryDequeue(out count);
                }
                SaveColumnSetting();
            }
            // Disposing the timer and clearing the field lets the next column move create a fresh
            // timer.
            if (columnIndexChangeTimer != null)
            {
                columnIndexChangeTimer.Dispose();
                columnIndexChangeTimer = null;
            }
        }
       

        private void btn_dump_Click(object sender, RoutedEventArgs e)
        {
            object obj = "";
            ToggleButtons.TradeAPI.DoSomething(31, 0, "", ref obj);
        }

        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reload request is sent before the button is disabled. A later
                // OrderManager_MarginReloadOK or the timeout dialog re-enables it and restores the
                // "Reload" caption.
                Func.SendMessage(this, MessageType.Local, "", "ReloadMarginData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("Margin.k29", "Reloading...").ToString();
                // A click while a reload is already being timed does not start a second watchdog;
                // the first timer still fires 10 seconds after it was created.
                if (reloadTimer == null)
                {
                    reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a timer thread 10 seconds after the reload click, unless
        /// OrderManager_MarginReloadOK disposed the timer first.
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
                // Accounts still listed as loading count as timed out: each one is logged, the
                // list is emptied and dialog type 7 is shown. With an empty list no dialog appears
                // and the reload button is left as it is.
                if (ToggleButtons.list_showLoading_margin.Count > 0)
                {
                    foreach (string acc in ToggleButtons.list_showLoading_margin)
                    {
                        Func.SystemLogger(LogStatus.Error, this, "[ReloadTimeOut] margin reload timeout acc=" + acc);
                    }
                    ToggleButtons.list_showLoading_margin.Clear();
                    Func.SystemLogger(LogStatus.Error, this, "重新查詢資金超過 10000 ms -> 顯示查詢逾時");
                    ShowQueryFaileMessageWindow(7);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves to the UI thread because its callers include the reload timer thread. ShowDialog
        /// blocks until the user closes the dialog, so the reload button and the loading overlay
        /// are reset only after that.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    DialogWindow dialog = new DialogWindow(msg_type, true, "", "");
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }


        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Asks the framework to replace this component with OM_UC2 inside OM_MainGrid.
                dict["CName"] = "OM_UC2";
                dict["GName"] = "OM_MainGrid";
                Func.SendMessage(this, MessageType.Normal, dict, "ChangeComponent");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                // The checkbox Tag holds a group ID. Every toggle button in ToggleButtons with the
                // same Tag takes this checkbox's checked state, then all six report views are
                // refreshed.
                string groupID = checkBox.Tag.ToString();
                if (ToggleButtons.self != null)
                {
                    foreach (ToggleButton tButton in ToggleButtons.self.wrapPanel.Children)
                    {
                        if (groupID == tButton.Tag.ToString())
                        {
                            tButton.IsChecked = checkBox.IsChecked;
                        }
                    }
                }
                //顯示第一組
                Logger.Debug(this, "5 call ShowReportData");
                ToggleButtons.self.ShowReportData();
                ToggleButtons.self.ShowPositionData();
                ToggleButtons.self.ShowMarginData();
                ToggleButtons.self.ShowExerciseData();
                ToggleButtons.self.ShowClosedPositionData();
                ToggleButtons.self.ShowLockReportData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies a column list from Tag, builds the context menu, restores the stored column
        /// layout, and collapses summary-grid columns whose labels read "NULLCOL". All of this runs
        /// only on the first Loaded event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoaded)
                {
                    isFirstLoaded = false;
                }
                else
                {
                    return;
                }
                // Tag is a comma list of column indices and inclusive ranges. Example: "0,2-4,7"
                // becomes 0,2,3,4,7, so the top stackPanel shows (0 is present) and only columns
                // 0, 2, 3, 4 and 7 stay visible.
                if (this.Tag != null)
                {
                    string strCol = this.Tag.ToString();
                    string[] strColArray = strCol.Split(',');
                    List<string> list = new List<string>();
                    for (int i = 0; i < strColArray.Length; i++)
                    {
                        string s = strColArray[i];
                        if (s.Contains("-"))
                        {
                            try
                            {
                                string[] tempArray = s.Split('-');
                                int st = 0;
                                int ed = 0;
                                // A range with a non-numeric end such as "5-" or "a-3" adds
                                // nothing. The continue also skips the plain add below, so the raw
                                // text is not kept either. A reversed range such as "4-2" likewise
                                // adds nothing.
                                if (int.TryParse(tempArray[0], out st) && int.TryParse(tempArray[1], out ed))
                                {
                                    for (int j = st; j <= ed; j++)
                                    {
                                        list.Add(j.ToString());
                                    }
                                }
                                continue;
                            }
                            catch (Exception) { continue; }
                        }
                        // Entries without "-" are added as text even if they are not numeric; such
                        // entries then match no column index.
                        list.Add(s);
                    }
                    if (list.Contains("0"))
                    {
                        stackPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel.Visibility = Visibility.Collapsed;
                    }

                    // Positions are collection indices, not display order, so user column drags do
                    // not change which column an index refers to.
                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (list.Contains(i.ToString()))
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                        }
                    }
                }
                //右鍵功能選單
                myDataGrid.ContextMenu = CreateContentMenu();
                // Built here rather than in the constructor, using AutoRefreshTime as read by
                // then. ContextMenuOpening refreshes the menu on each open.
                myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
                //移除ColumnDisplayIndexChanged事件避免引發事件，以免使用者調整的column index被，還原回預設
                myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                // Runs after the Tag pass, so stored per-user visibility overrides the Tag list
                // for every column except column 0.
                RestoreColumnSetting();
                //恢復事件
                myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

                // Summary-grid columns 0 to 7 follow the labels checked here, in order. A
                // "NULLCOL" label collapses its column to zero width.
                if (lbl_SumDynamic.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[0].Width = new GridLength(0);
                }
                if (lbl_SumNetLiquidityValue.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[1].Width = new GridLength(0);
                }
                if (lbl_SumFloatProfitByDay.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                if (lbl_SumFloatProfitByTrade.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[3].Width = new GridLength(0);
                }
                if (lbl_SumCommission.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[4].Width = new GridLength(0);
                }
                if (lbl_SumFutureClosedProfitByDay.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[5].Width = new GridLength(0);
                }
                if (lbl_SumFutureProfitByDay.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[6].Width = new GridLength(0);
                }
                if (lbl_CurrencyToSystem.Text == "NULLCOL")
                {
                    SumMarginGrid.ColumnDefinitions[7].Width = new GridLength(0);
                }
                // If any of the first seven summary columns is collapsed, the currency selector
                // column 7 is collapsed too.
                if (SumMarginGrid.ColumnDefinitions[0].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[1].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[2].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[3].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[4].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[5].Width == new GridLength(0) ||
                    SumMarginGrid.ColumnDefinitions[6].Width == new GridLength(0)
                    )
                {
                    SumMarginGrid.ColumnDefinitions[7].Width = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>設置filter條件
        /// 
        /// </summary>
        private void SetFilter2()
        {
            // Brings Common.marginDatas in line with Common.list_all_margin, the current group's
            // account list and both filters. The first pass queues additions and the second queues
            // removals, all through Dispatcher.BeginInvoke, so they happen later on the UI thread.
            // That is what lets SetItemsSource call this from a pool thread. Each lambda captures
            // its own foreach variable, so every queued call gets its own row.
            try
            {
                foreach (MarginData md in Common.list_all_margin.ToList())
                {
                    bool hasBaseCurrency = false;
                    // An account missing from dict_broker_acc_hasBaseCurrency counts as having no
                    // base-currency row.
                    if (!Common.dict_broker_acc_hasBaseCurrency.TryGetValue(md.BrokerID + "-" + md.Account, out hasBaseCurrency))
                    {
                        hasBaseCurrency = false;
                    }

                    //特定帳號、權限組顯示
                    if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) || Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account))
                    {
                        //不在maringDatas之內的　則設定顯示	
                        if (!Common.marginDatas.Contains(md))
                        {
                            // When an account has a base-currency row, only that row is added to
                            // the grid; its other-currency rows appear as details when it is
                            // expanded. Accounts without a base-currency row show every currency
                            // row.
                            if (!hasBaseCurrency || md.CurrencyToClient == Common.BaseCurrencyString)
                            {
                                // An empty filter list passes everything. Example: account filter
                                // ["B1-A1"] with an empty currency filter adds only B1-A1 rows, in
                                // every currency allowed by the check above.
                                if (list_filter_brokerAcc.Count == 0 || list_filter_brokerAcc.Contains(md.BrokerID + "-" + md.Account))
                                {
                                    if (list_filter_currency.Count == 0 || list_filter_currency.Contains(md.CurrencyToClient))
                                    {
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                        {
                                            Common.AddMarginData(md, "SetFilter2");
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }
                // Removal pass over a copy of the shown rows. A row leaves if it is no longer in
                // list_all_margin, if its account fails the account or currency filter, or if the
                // current group has no entry or does not list its account.
                foreach (MarginData md in Common.marginDatas.Cast<MarginData>().ToList())
                {
                    //不在totalMargin之內的　則設定不顯示
                    if (md != null && !Common.list_all_margin.Contains(md))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            Common.RemoveMarginData(md, "SetFilter2");
                        }));
                    }
                    else if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account))
                    {
                        if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(md.BrokerID + "-" + md.Account))
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                Common.RemoveMarginData(md, "SetFilter2");
                            }));
                        }
                        else if (list_filter_currency.Count > 0 && !list_filter_currency.Contains(md.CurrencyToClient))
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                Common.RemoveMarginData(md, "SetFilter2");
                            }));
                        }
                    }
                    else
                    {
                        // Reached when the current group has no entry in dict_groupID_showAcc or
                        // does not list this row's account.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            Common.RemoveMarginData(md, "SetFilter2");
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Receives the messages registered in the constructor and branches on the Group string;
        /// the format of MsgData depends on the message.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ShowQueryMarginFailMsgWindow")
                {
                    // MsgData carries the dialog type number. Non-numeric text throws, and the
                    // outer catch logs it.
                    int msg_type = int.Parse(MsgData.ToString());
                    ShowQueryFaileMessageWindow(msg_type);
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingMargin")
                {
                    // Shows the loading overlay if any account of the current group is still
                    // listed as loading. The dictionary is indexed directly, so a group with no
                    // entry ends in the catch.
                    foreach (string acc in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        if (ToggleButtons.list_showLoading_margin.Contains(acc))
                        {
                            border_loading.Visibility = Visibility.Visible;
                            string path = Prop.AppDictionariesRPath;
                            // The GIF is loaded through a pack siteoforigin URI built from the
                            // relative dictionaries path.
                            image_loading.GifSource = "pack://siteoforigin:,,," + "/" + path + @"Images/loading.gif";
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_MarginReloadOK")
                {
                    // Disposing the watchdog first keeps ReloadTimeOut from showing a timeout
                    // dialog for a reload that has already finished.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_SetAccountFilter")
                {
                    SetFilter2();
                }
                else if (Group.ToString() == "OrderManager_RefreshData")
                {
                    // Applies the filters, clears the selection and disables settlement, then
                    // applies the filters again.
                    SetFilter2();
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    SetFilter2();
                }
                else if (Group.ToString() == "OrderManager_RefreshMarginData")
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    // The grid is detached before the shared data is cleared and replaced, so it
                    // never shows the old collection while it is being emptied; SetItemsSource
                    // rebinds it to the new instance.
                    myDataGrid.ItemsSource = null;

                    Common.ClearMarginData();
                    Common.marginDatas = new ObservableCollection<MarginData>();
                    // Filtering and rebinding move to a pool thread through SetItemsSource, so
                    // this handler returns at once.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SetItemsSource));
                    // Totals are recomputed about one second later through the merging timer.
                    AddQueue_MarginDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_UpdateMarginColumnHeaderTooltip")
                {
                    UpdateColumnHeaderTooltip();
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight"; for example "16|34" gives FontSize 16 and
                    // RowHeight 34. A missing part or non-numeric text throws and is logged.
                    string[] args = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(args[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(args[1]);
                    // At ApplicationIdle, after pending layout work, each column width is set to 0
                    // and then back to Auto. This makes the columns re-measure for the new font
                    // instead of keeping their old widths.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_MarginDataSumChange")
                {
                    AddQueue_MarginDataSumChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Pool-thread worker for OrderManager_RefreshMarginData: it queues the filtered rows, then
        /// queues the rebind and hides the loading overlay.
        /// </summary>
        private void SetItemsSource(object state)
        {
            try
            {
                SetFilter2();
                // DataBind priority is lower than Normal, so the row additions SetFilter2 queued
                // at Normal run before the grid is rebound to the collection.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        myDataGrid.ItemsSource = Common.marginDatas;
                        border_loading.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>浮動磅差、逐日磅差、幣別換算比率、手續費(要在這邊更新)
        /// 
        /// </summary>
        private void AddQueue_MarginDataSumChange()
        {
            // Calls made within one second of the first share one recompute, because only the
            // first creates the timer. MarginDataSumChange clears the timer before computing, so
            // requests after that start a new one.
            if (timer_marginDataSumChangeQueue == null)
            {
                timer_marginDataSumChangeQueue = new Timer(MarginDataSumChange, null, 1000, 0);
            }
        }

        /// <summary>
        /// Recomputes the summary totals from the shown rows of the current group that pass the
        /// account filter; the currency filter is not applied here. It first rebuilds the currency
        /// choices and the selection, then converts each row's amounts into the selected currency
        /// and sums them. Finally it assigns the totals to Common.SummarginData on the UI thread.
        /// It normally runs on the timer thread started by AddQueue_MarginDataSumChange.
        /// </summary>
        public void MarginDataSumChange(object state)
        {
            // Clearing the timer first means requests that arrive during this computation schedule
            // another run rather than being dropped.
            if (timer_marginDataSumChangeQueue != null)
            {
                timer_marginDataSumChangeQueue.Dispose();
                timer_marginDataSumChangeQueue = null;
            }
            try{
                // A current group with no entry throws here. The outer catch logs it and the
                // totals keep their previous values.
                List<string> account_list = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();
            decimal TotalFloatProfitByTrade = 0;
            decimal TotalFloatProfitByDate = 0;
            decimal TotalCommission = 0;
            decimal TotalGrossPL = 0;
            decimal TotalOTEnPL = 0;
            decimal TotalDynamic = 0;
            decimal TotalNetLiquidityValue = 0;
            List<string> options = new List<string>();
            try
            {
                // Rows are scanned in CurrencyToSystem order and every add is queued at the same
                // priority, so currencies new to the combo box are appended in sorted order among
                // themselves.
                var sortByCur = Common.marginDatas.OrderBy(x => x.CurrencyToSystem).ToList();
                foreach (MarginData md in sortByCur.ToList())
                {
                    string gaccount = md.BrokerID + "-" + md.Account;
                    //選擇帳號權限下面的
                    if (account_list.Contains(gaccount))
                    {
                        if (list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(gaccount))
                        {
                            if (!options.Contains(md.CurrencyToSystem))
                            {
                                options.Add(md.CurrencyToSystem);
                            }
                            var task = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                if (!currencyToSystems.Contains(md.CurrencyToSystem))
                                    currencyToSystems.Add(md.CurrencyToSystem);
                            }));
                        }
                    }
                }
                // Currencies no longer found among the shown, permitted rows are queued for
                // removal from the combo box.
                foreach (var currency in currencyToSystems.Cast<string>().ToList())
                {
                    if (!options.Contains(currency))
                    {
                        var task = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            currencyToSystems.Remove(currency);
                        }));
                    }
                }
                // The selection is decided on the UI thread, after the queued adds and removes.
                // With no stored currency and an empty list at scan time, it becomes -1, or 0 if
                // the list has filled by then. Otherwise the stored Common.MarginCurreccy is
                // reselected, or the first item when that currency is gone.
                if (Common.MarginCurreccy == "" && currencyToSystems.Count <= 0)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        if (currencyToSystems.Count <= 0)
                        {
                            marginDataContext.SelectCurrencyIndex = -1;
                        }
                        else
                        {
                            marginDataContext.SelectCurrencyIndex = 0;
                        }
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        int index = currencyToSystems.IndexOf(Common.MarginCurreccy);
                        if (index >= 0)
                        {
                            marginDataContext.SelectCurrencyIndex = index;
                        }
                        else
                        {
                            marginDataContext.SelectCurrencyIndex = 0;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // The index is read here on the calling thread, while the selection updates above are
            // only queued to the dispatcher. A value of -1 skips summing, so every total becomes
            // 0.
            if (marginDataContext.SelectCurrencyIndex >= 0)
            {
                foreach (MarginData md in Common.marginDatas.Cast<MarginData>().ToList())
                {
                    string gaccount = md.BrokerID + "-" + md.Account;
                    //選擇帳號權限下面的
                    if (account_list.Contains(gaccount))
                    {
                        if (list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(gaccount))
                        {
                            int count = 0;
                            foreach (MarginData md2 in Common.list_all_margin.ToList())
                            {
                                if (md2.BrokerID + "-" + md2.Account == gaccount)
                                    count++;
                            }
                            // The rate is 1 when the row is already in the selected currency or
                            // the index is past the end of the list. Otherwise the pair "FROM/TO"
                            // is looked up, and text that does not parse leaves the rate at 0, so
                            // the row adds nothing. Example: a USD row with CNY selected, rate
                            // "7.1" and commission 100 adds 710.
                            decimal rate = 0;
                            if (currencyToSystems.Count > marginDataContext.SelectCurrencyIndex)
                            {
                                if (md.CurrencyToSystem == currencyToSystems[marginDataContext.SelectCurrencyIndex])
                                {
                                    rate = 1;
                                }
                                else
                                {
                                    string rateStr = Util.GetCurrencyExchangeRate(md.CurrencyToSystem + "/" + currencyToSystems[marginDataContext.SelectCurrencyIndex]);
                                    decimal.TryParse(rateStr, out rate);
                                }
                            }
                            else
                                rate = 1;
                            // long.MinValue marks an absent amount and counts as 0 in every total.
                            decimal floatProfitbyTrade = md.FloatProfitByTrade == long.MinValue ? 0 : md.FloatProfitByTrade;
                            decimal floatProfitByDate = md.FloatProfitByDate == long.MinValue ? 0 : md.FloatProfitByDate;
                            decimal Commission = md.Commission == long.MinValue ? 0 : md.Commission;
                            decimal GrossPL = md.GrossPL == long.MinValue ? 0 : md.GrossPL;
                            decimal OTEnPL = md.OTEnPL == long.MinValue ? 0 : md.OTEnPL;
                            decimal Dynamic = md.Dynamic == long.MinValue ? 0 : md.Dynamic;
                            decimal NVL = md.NetLiquidityValue == long.MinValue ? 0 : md.NetLiquidityValue;
                            TotalFloatProfitByTrade += floatProfitbyTrade * rate;
                            TotalFloatProfitByDate += floatProfitByDate * rate;
                            TotalCommission += Commission * rate;
                            TotalGrossPL += GrossPL * rate;
                            TotalOTEnPL += OTEnPL * rate;
                            TotalDynamic += Dynamic * rate;
                            TotalNetLiquidityValue += NVL * rate;
                        }
                    }
                }
            }
            // Render priority is below Normal, so the currency list and selection updates queued
            // earlier are applied before the totals.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(() =>
            {
                Common.SummarginData.FloatProfitByTrade = TotalFloatProfitByTrade;
                Common.SummarginData.FloatProfitByDate = TotalFloatProfitByDate;
                Common.SummarginData.Commission = TotalCommission;
                Common.SummarginData.GrossPL = TotalGrossPL;
                Common.SummarginData.OTEnPL = TotalOTEnPL;
                Common.SummarginData.Dynamic = TotalDynamic;
                Common.SummarginData.NetLiquidityValue = TotalNetLiquidityValue;
            }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 動態權益/市值權益 說明toolTip
        /// </summary>
        private void UpdateColumnHeaderTooltip()
        {
            // Chooses header styles for the net liquidity value and dynamic equity columns from
            // the account types of the current group. The types are collected into a comma list
            // such as "A,S,". If any type contains "S", style 1 is used; otherwise style 2.
            try
            {
                string accountTypes = "";

                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    List<string> accounts = Common.dict_groupID_showAcc[ToggleButtons.groupID];

                    foreach (string acc in accounts)
                    {
                        if (Common.accountMap.ContainsKey(acc))
                        {
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[acc];
                            // Each type is added once; the check looks for "type," in the text
                            // gathered so far.
                            if (accountTypes.IndexOf(account.AccountType + ",") < 0)
                                accountTypes += account.AccountType + ",";
                        }
                    }
                }

                foreach (var column in self.myDataGrid.Columns)
                {
                    var textColumn = column as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header != null)
                        {
                            if (textColumn.Header.ToString() == Func.GetResource("Margin.k35", "").ToString()) //NetLiquidityValue
                            {
                                if (accountTypes.IndexOf("S") >= 0)
                                {
                                    textColumn.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle1"] as Style;
                                }
                                else
                                {
                                    textColumn.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle2"] as Style;
                                }
                            }
                            else if (textColumn.Header.ToString() == Func.GetResource("Margin.k14", "").ToString()) //Dynamic
                            {                                
                                if (accountTypes.IndexOf("S") >= 0)
                                {
                                    textColumn.HeaderStyle = self.Resources["DynamicColumnHeaderStyle1"] as Style;
                                }
                                else
                                {
                                    textColumn.HeaderStyle = self.Resources["DynamicColumnHeaderStyle2"] as Style;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 右鍵功能選單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Refreshes the menu before each open. Item 0 becomes freeze or release with the
            // matching icon, and "copy this RTD" is enabled only when a row is selected. The
            // interval is re-read from the ini files and its submenu item is checked, and "copy
            // account" shows only when a row is selected.
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // Items[0] is the freeze item because CreateContentMenu adds it first.
                        MenuItem item_ColumnLock = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item_ColumnLock.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        item_ColumnLock.Icon = image;
                    }
                    else
                    {
                        MenuItem item_ColumnLock = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item_ColumnLock.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        item_ColumnLock.Icon = image;
                    }
                }
                string openRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0").ToString();

                if (openRTD == "1")
                {
                    foreach (var item in myDataGrid.ContextMenu.Items)
                    {
                        MenuItem menuItem = item as MenuItem;
                        if (menuItem != null && menuItem.Tag != null && menuItem.Tag.ToString() == "rtd_this")
                        {
                            if (myDataGrid.SelectedItem != null)
                            {
                                menuItem.IsEnabled = true;
                            }
                            else
                            {
                                menuItem.IsEnabled = false;
                            }
                            break;
                        }
                    }
                }

                //自動更新
                if (File.Exists(user_setting_default_file_appm))
                {
                    // Re-read on every open, so edits made to either ini file since startup are
                    // reflected; the user file still wins for the interval.
                    strAutoRefreshTime = Util.ReadString("RealtimeFund", "AutoRefreshTime", default_auto_refresh_time.ToString(), user_setting_default_file_appm, "utf-8", 1024);
                    strAutoRefreshTimeList = Util.ReadString("RealtimeFund", "AutoRefreshTimeList", "3000,5000,10000", user_setting_default_file_appm, "utf-8", 1024);
                }
                //優先用user ini
                if (File.Exists(user_setting_file_appm))
                {
                    strAutoRefreshTime = Util.ReadString("RealtimeFund", "AutoRefreshTime", default_auto_refresh_time.ToString(), user_setting_file_appm, "utf-8", 1024);
                }
                if (!int.TryParse(strAutoRefreshTime, out AutoRefreshTime))
                {
                    AutoRefreshTime = default_auto_refresh_time;
                }
                if (item_autoRefresh != null)
                {
                    foreach (MenuItem mItem in item_autoRefresh.Items)
                    {
                        // Tags hold interval text, so 5000 matches Tag "5000", and the header
                        // becomes the AutoRefresh text with [SEC] replaced by that item's caption,
                        // such as "5 秒". If no tag matches, every item is unchecked and the header
                        // keeps its previous text.
                        if (mItem.Tag.ToString() == AutoRefreshTime.ToString())
                        {
                            mItem.IsChecked = true;
                            //更新 submenu項目名稱
                            item_autoRefresh.Header = Func.GetResource("Margin.AutoRefresh", "自动更新 ([SEC])").ToString().Replace("[SEC]", mItem.Header.ToString());
                        }
                        else
                        {
                            mItem.IsChecked = false;
                        }
                    }
                }

                // Copying an account needs a selected row, so the item is hidden otherwise.
                if (myDataGrid.SelectedItem != null)
                {
                    item_CopyAccount.Visibility = Visibility.Visible;
                }
                else
                {
                    item_CopyAccount.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid context menu. Item order matters: the freeze item must be first because
        /// ContextMenuOpening reads Items[0]. Each item's Tag selects its action in item_Click,
        /// while the interval items use Item_second_Click instead.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            //create value_header contentMenu
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem freezeItem = new MenuItem();
                freezeItem.Header = Func.GetResource("TradeReport.k60", "").ToString();//凍結列
                freezeItem.Tag = "1";
                freezeItem.FontSize = 14;
                freezeItem.Click += item_Click;
                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                freezeItem.Icon = image;
                menu.Items.Add(freezeItem);

                MenuItem exportItem = new MenuItem();
                exportItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();//欄位設定
                // Tag "3" runs the CSV export in item_Click.
                exportItem.Tag = "3";
                exportItem.FontSize = 14;
                exportItem.Click += item_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                exportItem.Icon = image;
                menu.Items.Add(exportItem);

                string openRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0").ToString();//開啟RTD

                // The RTD copy items exist only when OrderManagerRTD is "1" at menu creation.
                // ContextMenuOpening re-checks the setting only to enable or disable "rtd_this".
                if (openRTD == "1")
                {
                    MenuItem copyRtdThisItem = new MenuItem();
                    copyRtdThisItem.Header = Func.GetResource("TradeReport.k83", "Copy this RTD tag").ToString();//copy this rtd tag
                    copyRtdThisItem.Tag = "rtd_this";
                    copyRtdThisItem.FontSize = 14;
                    copyRtdThisItem.Click += item_Click;
                    menu.Items.Add(copyRtdThisItem);
                    MenuItem copyAllRtdItem = new MenuItem();
                    copyAllRtdItem.Header = Func.GetResource("TradeReport.k82", "Copy all RTD tag").ToString();//copy all rtd tag
                    copyAllRtdItem.Tag = "rtd";
                    copyAllRtdItem.FontSize = 14;
                    copyAllRtdItem.Click += item_Click;
                    menu.Items.Add(copyAllRtdItem);
                }


                // The field item is set up and added here so that ContextMenuOpening can change
                // its visibility later.
                item_CopyAccount.Header = Func.GetResource("TradeReport.CopyTradeAccount", "复制交易帐号").ToString();
                item_CopyAccount.Tag = "CopyAccount";
                item_CopyAccount.FontSize = 14;
                item_CopyAccount.Click += item_Click;
                menu.Items.Add(item_CopyAccount);
                menu.Items.Add(new Separator());
                MenuItem columnSettingItem = new MenuItem();
                columnSettingItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();//欄位設定
                // Tag "2" opens the column settings window.
                columnSettingItem.Tag = "2";
                columnSettingItem.FontSize = 14;
                columnSettingItem.Click += item_Click;
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                columnSettingItem.Icon = image;
                menu.Items.Add(columnSettingItem);

                menu.Items.Add(new Separator());
                // Without this setting the interval submenu is never created and item_autoRefresh
                // stays null.
                string isVisible_autoRefresh = Func.GetAppGlobalPermanentData("ShowSetting_MarginAutoRefresh", "1");
                if (isVisible_autoRefresh == "1")
                {
                    item_autoRefresh = new MenuItem();
                    if (AutoRefreshTime == 0)
                    {
                        //不啟用
                        item_autoRefresh.Header = Func.GetResource("Margin.AutoRefresh", "自动更新 ([SEC])").ToString().Replace("[SEC]", Func.GetResource("Margin.Disable", "不启用").ToString());
                    }
                    else
                    {
                        // The interval in milliseconds is shown in seconds using decimal division,
                        // so 5000 shows as 5 and 2500 as 2.5.
                        item_autoRefresh.Header = Func.GetResource("Margin.AutoRefresh", "自动更新 ([SEC])").ToString().Replace("[SEC]", ((decimal)AutoRefreshTime / 1000).ToString() + " " + Func.GetResource("Margin.Second", "秒").ToString());
                    }
                    item_autoRefresh.Tag = "AutoRefresh";
                    item_autoRefresh.FontSize = 14;
                    item_autoRefresh.Click += item_Click;
                    menu.Items.Add(item_autoRefresh);
                    menu.Items.Add(new Separator());

                    MenuItem item_second_1 = new MenuItem();
                    // StaysOpenOnClick keeps the submenu open after a choice. IsCheckable means
                    // WPF toggles IsChecked before Click is raised, which Item_second_Click relies
                    // on.
                    item_second_1.StaysOpenOnClick = true;
                    item_second_1.IsCheckable = true;
                    // Tag "0" is the disable choice, matching AutoRefreshTime 0.
                    item_second_1.Tag = "0";
                    item_second_1.Header = Func.GetResource("Margin.Disable", "不启用").ToString();
                    if (AutoRefreshTime == 0)
                    {
                        item_second_1.IsChecked = true;
                    }
                    item_autoRefresh.Items.Add(item_second_1);
                    item_second_1.Click += Item_second_Click;


                    // Each list entry becomes a checkable item whose Tag keeps the raw text. A
                    // non-numeric entry parses to 0 and shows "0 秒", and choosing it sets the
                    // interval to 0. The entry equal to the current interval starts checked.
                    var searchTimes = strAutoRefreshTimeList.Split(',').ToList();
                    foreach (var s in searchTimes)
                    {

                        MenuItem item_second = new MenuItem();
                        item_second.StaysOpenOnClick = true;
                        item_second.IsCheckable = true;
                        item_second.Tag = s;
                        int ss = 0;
                        int.TryParse(s, out ss);
                        item_second.Header = ((decimal)ss / 1000) + " " + Func.GetResource("Margin.Second", "秒").ToString();
                        if (s == AutoRefreshTime.ToString())
                        {
                            item_second.IsChecked = true;
                        }
                        item_autoRefresh.Items.Add(item_second);
                        item_second.Click += Item_second_Click;
                    }
                }

                // Tag "log" runs Common.PrintLog.
                MenuItem logItem = new MenuItem();
                logItem.Header = Func.GetResource("Margin.k00", "Print log").ToString();//Log Print
                logItem.Tag = "log";
                logItem.FontSize = 14;
                logItem.Click += item_Click;
                menu.Items.Add(logItem);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }

        /// <summary>
        /// Works like a radio group. WPF has already toggled IsChecked when Click fires, so
        /// clicking the checked item unchecks it, and this handler checks it again without changing
        /// the interval. Clicking another item checks it, unchecks the rest, and stores and saves
        /// the new interval. Either way the current interval is published.
        /// </summary>
        private void Item_second_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                if (menuItem.IsChecked == false)
                {
                    menuItem.IsChecked = true;
                }
                else
                {
                    // Only the newly chosen item stays checked, and the submenu header shows its
                    // caption.
                    item_autoRefresh.Header = Func.GetResource("Margin.AutoRefresh", "自动更新 ([SEC])").ToString().Replace("[SEC]", menuItem.Header.ToString());
                    foreach (MenuItem mItem in item_autoRefresh.Items)
                    {
                        if (mItem != menuItem)
                        {
                            mItem.IsChecked = false;
                        }
                    }
                    // The Tag text parses to milliseconds; unparsable text gives 0, which disables
                    // auto-refresh.
                    int time = 0;
                    int.TryParse(menuItem.Tag.ToString(), out time);
                    AutoRefreshTime = time;

                    // Written only to the user ini, so it overrides the default file's value on
                    // the next read.
                    Util.WriteString("RealtimeFund", "AutoRefreshTime", time.ToString(), user_setting_file_appm, "utf-8");
                }
                // Also reached when the already checked item was clicked, which republishes the
                // unchanged interval.
                SetAutoRefreshMargin();
            }
        }
        /// <summary>
        /// Publishes the interval as compact JSON on topic AUTO_QUERYMARGIN, for example
        /// {"Interval":5000}. Failures are logged and not rethrown.
        /// </summary>
        public void SetAutoRefreshMargin()
        {
            try
            {
                Logger.Debug(this, "[SetAutoRefreshTimer] AutoRefreshTime=" + AutoRefreshTime);
                Newtonsoft.Json.Linq.JObject json = new JObject();
                json["Interval"] = AutoRefreshTime;
                string jsonData = json.ToString(Formatting.None);
                object result = null;
                ToggleButtons.TradeAPI.TopicPublish("AUTO_QUERYMARGIN", 0, jsonData, ref result);
                Logger.Debug(this, "[SetAutoRefreshMargin] TopicPublish AUTO_QUERYMARGIN " + jsonData);

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Records which column was right-clicked so the freeze command knows where to freeze.
        /// Clicks outside any header or cell leave the previous value.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = dep as DataGridColumnHeader;
                    // DisplayIndex is the on-screen position, which matches how FrozenColumnCount
                    // counts columns from the left.
                    frozenColumnIndex = header.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // The Tag set in CreateContentMenu selects the action; an unknown tag does
                // nothing.
                string tag = item.Tag.ToString();
                switch (tag)
                {
                    case "1":
                        // Works as a toggle. If columns are frozen, the index is reset to -1, so
                        // the count becomes 0 and all columns are released. Otherwise every column
                        // up to the right-clicked display index freezes: a right-click at display
                        // index 2 freezes 3 columns, and with no recorded click the count is 0.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        // Stored so the constructor restores the same frozen count next time.
                        Func.SetAppCommonProperty("OrderManager_MarginFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                        break;
                    case "2":
                        {
                            Point mP = Mouse.GetPosition(item);
                            Point wP = item.PointToScreen(mP);
                            //弹出设置窗口
                            ShowSettingWindow(wP);
                        }
                        break;
                    case "3":
                        // Exports the grid under the localized "Margin" name.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k621", "Margin").ToString(), 0);
                        break;
                    case "log":
                        Common.PrintLog();
                        break;
                    case "rtd":
                        {
                            CopyRTD();
                        }
                        break;
                    case "rtd_this":
                        {
                            if (myDataGrid.SelectedItem == null)
                                break;
                            MarginData md = myDataGrid.SelectedItem as MarginData;
                            if (md == null)
                                break;
                            // Copies formulas only for the selected row's "BrokerID-Account".
                            CopyRTD(md.BrokerID + "-" + md.Account);
                        }
                        break;
                    //*************copy account***************
                    case "CopyAccount":
                        //account
                        if (myDataGrid.SelectedItem != null)
                        {
                            MarginData md = myDataGrid.SelectedItem as MarginData;
                            if (md != null)
                            {
                                // Only the Account part goes to the clipboard, without the broker
                                // ID.
                                Clipboard.SetText(md.Account, TextDataFormat.UnicodeText);
                            }
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
       
        /// <summary>
        /// Builds tab-separated text for pasting into a spreadsheet: the two lines from
        /// getcopyheader, then one formula row per account. With no argument every row currently in
        /// the grid is included, so the active filters decide which accounts appear.
        /// </summary>
        private void CopyRTD(string BrokerAcc = null)
        {
            try
            {
                string text = "";
                text = getcopyheader();

                if (BrokerAcc == null)
                {
                    // Items holds the filtered view, and the foreach casts each item to
                    // MarginData.
                    foreach (MarginData margin in myDataGrid.Items)
                    {
                        string BrokerAcc_1 = margin.BrokerID + "-" + margin.Account;
                        text += GetCopyALLToRTD(BrokerAcc_1);
                    }
                }
                else
                {
                    text += GetCopyALLToRTD(BrokerAcc);
                }
                // The clipboard is replaced only if building the text did not throw; on an
                // exception the clipboard keeps its old content.
                Clipboard.SetText(text, TextDataFormat.UnicodeText);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns two lines. The first is a System RTD formula carrying the system name, the
        /// service key and the components path; the second is a tab-separated row of RTDHeader
        /// titles. On an exception it returns whatever was built so far.
        /// </summary>
        private string getcopyheader()
        {
            string text = "";
            try
            {
                string name = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
                string ManagerPath = Prop.AppManagerPath;
                // Each backslash in the path is doubled. The appended literal is verbatim (@), so
                // its "\\" sequences also stay as two backslashes each in the result.
                ManagerPath = ManagerPath.Replace("\\", "\\\\");
                string ServiceKey = Prop.AppServiceKey;
                // If decryption gives null or empty text, the stored key is used as it is.
                ServiceKey = Util.RSADecrypt(ServiceKey);
                if (string.IsNullOrEmpty(ServiceKey))
                {
                    ServiceKey = Prop.AppServiceKey;
                }
                text = "=RTD(\"IRTDT\",,\"System\",\"" + name + "\",\"" + ServiceKey + "\",\"" + ManagerPath + @"TCoreRelease\\Components\\" + "\")" + "\t" + Environment.NewLine;
                // Titles are tab-separated and the last one ends the line; an empty RTDHeader
                // leaves only the first line.
                for (int i = 0; i < RTDHeader.Count; i++)
                {
                    if (i != RTDHeader.Count - 1)
                    {
                        text = text + RTDHeader[i] + "\t";
                    }
                    else
                    {
                        text = text + RTDHeader[i] + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return text;
        }
        /// <summary>
        /// Builds one row of RTD formulas for an account, one per RTDList entry. The account text
        /// is followed by the entry's tail, so "B1-A1" with the first entry gives
        /// =RTD("IRTDT",,"Margin","B1-A1","AccountName"). Cells are tab-separated, the last ends
        /// the line, and an empty RTDList yields "".
        /// </summary>
        private string GetCopyALLToRTD(string broker_acc)
        {
            string text = "";
            try
            {
                for (int i = 0; i < RTDList.Count; i++)
                {
                    if (i != RTDList.Count - 1)
                    {
                        text = text + "=RTD(\"IRTDT\",,\"Margin\",\"" + broker_acc + RTDList[i] + "\t";
                    }
                    else
                    {
                        text = text + "=RTD(\"IRTDT\",,\"Margin\",\"" + broker_acc + RTDList[i] + Environment.NewLine;
                    }

                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return text;
        }

        /// <summary>
        /// Opens the column settings window modally, centred on its owner; ShowDialog returns only
        /// after the window closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow cSW = new ColumnSettingWindow(this);
                cSW.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cSW.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies ColumnSettingWindow.colDatas to the text columns by matching header text against
        /// each entry's Name, then saves the layout. Template columns, and columns with no matching
        /// entry, keep their visibility.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var column in myDataGrid.Columns)
                {
                    var textColumn = column as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header != null)
                        {
                            foreach (var md in ColumnSettingWindow.colDatas)
                            {
                                // The first matching entry wins and ends the search for that
                                // column.
                                if (textColumn.Header.ToString() == md.Name)
                                {
                                    textColumn.Visibility = md.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (textColumn.Header.ToString() == "" && md.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    //沒有填名字　預設當作Quote,k19【K-Bar/業務】
                                    textColumn.Visibility = md.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saved through the dispatcher, so the stored values include the changes made
                // above.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 儲存列顯示與位置設定
        /// </summary>
        private void SaveColumnSetting()
        {
            // Queued on the UI thread because DoSaveColumnSetting calls this from a timer thread.
            // For each text or template column, in collection order, it records visibility as 1 or
            // 0 and its DisplayIndex. Example: three columns that are visible, hidden and visible
            // at positions 0, 2 and 1 store "1,0,1" and "0,2,1".
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    List<int> visibles = new List<int>();
                    List<int> indexs = new List<int>();
                    foreach (var column in myDataGrid.Columns)
                    {
                        var textColumn = column as DataGridTextColumn;
                        if (textColumn != null)
                        {
                            visibles.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                            indexs.Add(textColumn.DisplayIndex);
                        }
                        else
                        {
                            var templateColumn = column as DataGridTemplateColumn;
                            if (templateColumn != null)
                            {
                                visibles.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                                indexs.Add(templateColumn.DisplayIndex);
                            }
                        }
                    }
                    // Both strings are positional by collection index, which RestoreColumnSetting
                    // relies on; other column types are not recorded.
                    Func.SetAppCommonProperty("OrderManager_MarginColumnVisibleNew", string.Join(",", visibles.ToArray()));
                    Func.SetAppCommonProperty("OrderManager_MarginColumnIndexNew", string.Join(",", indexs.ToArray()));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 恢復列顯示與位置設定
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Re-applies the stored visibility string, then the stored order, and finally hides
            // columns with null, empty or "NULLCOL" headers whatever was stored. Each part has its
            // own catch, so bad order data does not undo visibility that was already set.
            try
            {
                string columnVisible = Func.GetAppCommonProperty("OrderManager_MarginColumnVisibleNew", "").ToString();
                string columnIndex = Func.GetAppCommonProperty("OrderManager_MarginColumnIndexNew", "").ToString();
                //顯示與隱藏欄位設定
                try
                {
                    if (columnVisible != "")
                    {
                        string[] visibles = columnVisible.Split(',');
                        List<string> list = new List<string>(visibles);
                        // Columns added since the settings were saved are padded as hidden, and
                        // when an order string exists their own indices are appended so they keep
                        // their natural places. Example: 5 stored entries and 7 columns add
                        // "0","0" to the list and ",5,6" to the order.
                        if (list.Count < myDataGrid.Columns.Count)
                        {
                            for (int i = 1; i <= myDataGrid.Columns.Count - visibles.Length; i++)
                            {
                                list.Add("0");
                                if (columnIndex != "")
                                {
                                    //索引設定
                                    columnIndex +=  "," + (visibles.Length - 1 + i);
                                }
                            }
                        }
                        foreach (var column in myDataGrid.Columns)
                        {
                            var textColumn = column as DataGridTextColumn;
                            if (textColumn != null)
                            {
                                int colIdx = myDataGrid.Columns.IndexOf(textColumn);
                                // Column 0 is never changed by stored settings, and stored entries
                                // beyond the column count are ignored.
                                if (colIdx != 0 && list.Count > colIdx)
                                {
                                    //第一欄不設定
                                    if (list[colIdx] == "0")
                                    {
                                        textColumn.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        textColumn.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                var templateColumn = column as DataGridTemplateColumn;
                                if (templateColumn != null)
                                {
                                    int colIdx = myDataGrid.Columns.IndexOf(templateColumn);
                                    if (colIdx != 0 && list.Count > colIdx)
                                    {
                                        //第一欄不設定
                                        templateColumn.Visibility = (list[colIdx] == "0") ? Visibility.Collapsed : Visibility.Visible;
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                //欄位位置設定
                try
                {
                    if (columnIndex != "")
                    {
                        string[] visibles = columnIndex.Split(',');
                        // The stored string gives each column's display position, and it is
                        // inverted so that indexs[position] = column index. Example: "0,2,1" gives
                        // indexs [0,2,1], so column 0 goes to position 0, column 2 to 1 and column
                        // 1 to 2.
                        int[] indexs = new int[visibles.Length];
                        for (int i = 0; i < visibles.Length; i++)
                        {
                            // Positions past the end of the array are skipped and their slots stay
                            // 0. A non-numeric entry throws into the catch before any DisplayIndex
                            // is assigned.
                            if (indexs.Length <= int.Parse(visibles[i]))
                                continue;
                            indexs[int.Parse(visibles[i])] = i;
                        }
                        // Assigning positions in ascending order means each move only shifts
                        // columns not yet placed, so earlier placements hold.
                        for (int i = 0; i < indexs.Length; i++)
                        {
                            if (myDataGrid.Columns.Count - 1 >= indexs[i])
                                myDataGrid.Columns[indexs[i]].DisplayIndex = i;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                // Runs after the stored settings, so a column with a "NULLCOL" or empty header
                // stays hidden even if it was saved as visible.
                foreach (var column in self.myDataGrid.Columns)
                {
                    var textColumn = column as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header == null || textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                    var templateColumn = column as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        if (templateColumn.Header == null || templateColumn.Header.ToString() == "" || templateColumn.Header.ToString() == "NULLCOL")
                        {
                            templateColumn.Visibility = Visibility.Collapsed;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills and opens the filter popup for the clicked header icon, whose Tag ("account" or
        /// "currency") becomes filter_type. Current selections are listed first, checked and
        /// sorted; unselected candidates follow, unchecked and sorted. With an empty filter list
        /// every candidate shows unchecked, even though all rows are displayed.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                floatingFilter.PlacementTarget = img;
                // The list is rebuilt from scratch each time, so checkboxes from a previous open
                // are dropped.
                stackPanel_product.Children.Clear();
                if (img.Tag != null)
                {
                    filter_type = img.Tag.ToString();
                    if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        // Unselected candidates go to a local list; the temp list keeps the
                        // snapshot of the selection taken when the popup opened, for Cancel.
                        List<string> list_brokerAcc_candidate = new List<string>();
                        foreach (string symbol in list_filter_brokerAcc)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            CheckBox checkBox = new CheckBox();
                            checkBox.Tag = symbol;
                            checkBox.IsChecked = true;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += checkBox_Click;

                            TextBlock textBlock = new TextBlock();
                            // "BrokerID-rest" is shown with the broker's name in place of its ID
                            // and the remaining parts rejoined with "-"; text without "-" is shown
                            // as it is.
                            string[] keys = symbol.Split('-');
                            if (keys.Length > 1)
                            {
                                string broker = keys[0];
                                string brokerName = Util.GetBrokerName(broker);
                                string content = brokerName;
                                for (int i = 1; i < keys.Length; i++)
                                {
                                    content += "-" + keys[i];
                                }
                                textBlock.Text = content;
                            }
                            else
                            {
                                textBlock.Text = symbol;
                            }
                            checkBox.Content = textBlock;

                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }
                        // Account candidates come from all margin rows, de-duplicated by
                        // MarginDataComparer, and are limited to accounts the current group shows
                        // that are not already selected.
                        IEnumerable<MarginData> distinct = Common.list_all_margin.Distinct(new MarginDataComparer());
                        foreach (MarginData md in distinct)
                        {
                            string BrokerAcc = md.BrokerID + "-" + md.Account;
                            if (!list_filter_brokerAcc.Contains(BrokerAcc))
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(BrokerAcc) && !list_brokerAcc_candidate.Contains(BrokerAcc))
                                    list_brokerAcc_candidate.Add(BrokerAcc);
                            }
                        }
                        list_brokerAcc_candidate.Sort();
                        foreach (string symbol in list_brokerAcc_candidate)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            CheckBox checkBox = new CheckBox();
                            checkBox.Tag = symbol;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += checkBox_Click;
                            TextBlock textBlock = new TextBlock();
                            string[] keys = symbol.Split('-');
                            if (keys.Length > 1)
                            {
                                string broker = keys[0];
                                string brokerName = Util.GetBrokerName(broker);
                                string content = brokerName;
                                for (int i = 1; i < keys.Length; i++)
                                {
                                    content += "-" + keys[i];
                                }
                                textBlock.Text = content;
                            }
                            else
                            {
                                textBlock.Text = symbol;
                            }


                            checkBox.Content = textBlock;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }
                        // The snapshot for cancel is taken only when the popup was closed, so
                        // clicking an icon again while it is open keeps the original snapshot.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("Margin.k01", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string str in list_filter_brokerAcc)
                                list_filter_brokerAcc_temp.Add(str);
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Sort();
                        List<string> list_currency_candidate = new List<string>();
                        foreach (string symbol in list_filter_currency)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            CheckBox checkBox = new CheckBox();
                            checkBox.Tag = symbol;
                            checkBox.IsChecked = true;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += checkBox_Click;
                            checkBox.Content = symbol;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }
                        // Currency candidates come from the rows currently shown, so currencies
                        // already filtered out of the grid are not offered.
                        foreach (MarginData md in Common.marginDatas)
                        {
                            string currency = md.CurrencyToClient;
                            if (!list_filter_currency.Contains(currency))
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account) && !list_currency_candidate.Contains(currency))
                                    list_currency_candidate.Add(currency);
                            }
                        }
                        list_currency_candidate.Sort();
                        foreach (string symbol in list_currency_candidate)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            CheckBox checkBox = new CheckBox();
                            checkBox.Tag = symbol;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += checkBox_Click;
                            checkBox.Content = symbol;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("Margin.k28", "").ToString();
                            list_filter_currency_temp.Clear();
                            foreach (string str in list_filter_currency)
                                list_filter_currency_temp.Add(str);
                        }
                    }
                }
                // Marking the event handled stops the press from routing further up to the column
                // header.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds or removes the checkbox's Tag in the live filter list for filter_type, then checks
        /// the select-all box only if every listed checkbox is checked. The grid changes only when
        /// OK runs SetFilter2.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    if (filter_type == "account")
                    {
                        string symbol = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(symbol))
                                list_filter_brokerAcc.Add(symbol);
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(symbol))
                                list_filter_brokerAcc.Remove(symbol);
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string symbol = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(symbol))
                                list_filter_currency.Add(symbol);
                        }
                        else
                        {
                            if (list_filter_currency.Contains(symbol))
                                list_filter_currency.Remove(symbol);
                        }
                    }

                    bool isAllSelect = true;
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        // Each row panel's first child is its checkbox, as built in
                        // image_filter_MouseLeftButtonDown.
                        CheckBox cb2 = sp.Children[0] as CheckBox;
                        if (cb2.IsChecked == false)
                        {
                            isAllSelect = false;
                            break;
                        }
                    }
                    if (isAllSelect)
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
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Closes the popup, drops the cancel snapshot for the active type, and gives the header
        /// the filtered style when that list is non-empty. It shows the clear button while any
        /// filter is active, then re-filters and queues a sum recompute.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug(this, "[btn_filter_ok_Click] filter_type=" + filter_type);
            try
            {
                floatingFilter.IsOpen = false;
                if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    Logger.Debug(this, "[btn_filter_ok_Click] list_filter_symbol=" + string.Join(",", list_filter_brokerAcc));
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            // Under Dark the "_white" style is used only if that resource exists;
                            // otherwise the normal style stays.
                            var resource = this.Resources["ShowAccountColumnHeaderStyle2_white"];
                            if (resource != null)
                                style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[1].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            var resource = this.Resources["ShowAccountColumnHeaderStyle_white"];
                            if (resource != null)
                                style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[1].HeaderStyle = style;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    Logger.Debug(this, "[btn_filter_ok_Click] list_filter_symbol=" + string.Join(",", list_filter_currency));
                    if (list_filter_currency.Count > 0)
                    {
                        //Currency
                        foreach (var column in myDataGrid.Columns)
                        {
                            var textColumn = column as DataGridTextColumn;
                            if (textColumn != null && textColumn.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    var resource = this.Resources["CurrencyColumnHeaderStyle2_white"];
                                    if (resource != null)
                                        style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                }
                                textColumn.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Currency
                        foreach (var column in myDataGrid.Columns)
                        {
                            var textColumn = column as DataGridTextColumn;
                            if (textColumn != null && textColumn.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    var resource = this.Resources["CurrencyColumnHeaderStyle_white"];
                                    if (resource != null)
                                        style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                textColumn.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }
                // The clear button stays visible while either list holds entries.
                if (list_filter_currency.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                // SetFilter2 runs on every OK, even when nothing changed, so it also picks up rows
                // added to list_all_margin since the last filter.
                SetFilter2();
                AddQueue_MarginDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Checking select-all checks every listed box and adds all of them to the active list.
        /// Unchecking empties the list, which SetFilter2 treats as no filter, so after OK every
        /// account or currency is shown.
        /// </summary>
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
                            cb.IsChecked = true;
                            string symbol = cb.Tag.ToString();
                            if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(symbol))
                                    list_filter_brokerAcc.Add(symbol);
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(symbol))
                                    list_filter_currency.Add(symbol);
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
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
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the active list from the snapshot taken when the popup opened, undoing the
        /// checkbox clicks made since then. Header styles and the grid are untouched because
        /// nothing was applied yet.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string str in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(str);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string str in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(str);
                    }
                }
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the chosen currency in Common.MarginCurreccy, which MarginDataSumChange uses to
        /// reselect it after rebuilding the list, then queues a recompute. With no selection it
        /// stores "".
        /// </summary>
        private void Cbx_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Cbx_Currency.SelectedItem != null)
                {
                    object selectedCurrency = Cbx_Currency.SelectedItem;
                    if (selectedCurrency != null)
                    {
                        Common.MarginCurreccy = selectedCurrency.ToString();
                    }
                    else
                    {
                        Common.MarginCurreccy = "";
                    }
                }
                else
                {
                    Common.MarginCurreccy = "";
                }
                AddQueue_MarginDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the 53 localized titles for the copied header row, in the same order as
        /// SetRTDMap's fields. Every title is fetched before any is added, so an exception leaves
        /// the list empty rather than partly filled.
        /// </summary>
        private void SetRTDToList()
        {
            try
            {
                string s1 = Func.GetResource("Margin.k01", "投资者").ToString();
                string s2 = Func.GetResource("Margin.k02", "账户").ToString();
                string s3 = Func.GetResource("Margin.k03", "昨日余额").ToString();
                string s4 = Func.GetResource("Margin.k04", "上次信用额度").ToString();
                string s5 = Func.GetResource("Margin.k05", "上次质押金额").ToString();
                string s6 = Func.GetResource("Margin.k06", "质押金额").ToString();
                string s7 = Func.GetResource("Margin.k07", "入金金额").ToString();
                string s8 = Func.GetResource("Margin.k08", "出金金额").ToString();
                string s9 = Func.GetResource("Margin.k09", "静态权益").ToString();
                string s10 = Func.GetResource("Margin.k10", "期货平仓盈亏").ToString();
                string s11 = Func.GetResource("Margin.k11", "期权平仓盈亏").ToString();
                string s12 = Func.GetResource("Margin.k12", "逐笔浮动盈亏").ToString();
                string s13 = Func.GetResource("Margin.k13", "手续费").ToString();
                string s14 = Func.GetResource("Margin.k14", "试算动态权益").ToString();
                string s15 = Func.GetResource("Margin.k15", "占用保证金").ToString();
                string s16 = Func.GetResource("Margin.k16", "冻结保证金").ToString();
                string s17 = Func.GetResource("Margin.k17", "冻结手续费").ToString();
                string s18 = Func.GetResource("Margin.k18", "冻结资金").ToString();
                string s19 = Func.GetResource("Margin.k19", "交割保证金").ToString();
                string s20 = Func.GetResource("Margin.k20", "信用额度").ToString();
                string s21 = Func.GetResource("Margin.k21", "试算可用资金").ToString();
                string s22 = Func.GetResource("Margin.k22", "保底结算准备金").ToString();
                string s23 = Func.GetResource("Margin.k23", "可取资金").ToString();
                string s24 = Func.GetResource("Margin.k24", "上次占用保证金").ToString();
                string s25 = Func.GetResource("Margin.k28", "币别").ToString();
                string s26 = Func.GetResource("Margin.k30", "权利金收支").ToString();
                string s27 = Func.GetResource("Margin.k31", "证券资金收支").ToString();
                string s28 = Func.GetResource("Margin.k34", "期货当日盈亏").ToString();
                string s29 = Func.GetResource("Margin.k35", "试算市值权益").ToString();
                string s30 = Func.GetResource("Margin.k36", "未冲销权利金市值").ToString();
                string s31 = Func.GetResource("Margin.k37", "参考风险度").ToString();
                string s32 = Func.GetResource("Margin.k38", "证券参考市值").ToString();
                string s33 = Func.GetResource("Margin.k39", "动态权益").ToString();
                string s34 = Func.GetResource("Margin.k40", "可用资金").ToString();
                string s35 = Func.GetResource("Margin.k42", "上次货币质入金额").ToString();
                string s36 = Func.GetResource("Margin.k421", "上次货币质出金额").ToString();
                string s37 = Func.GetResource("Margin.k431", "货币质入金额").ToString();
                string s38 = Func.GetResource("Margin.k43", "货币质出金额").ToString();
                string s39 = Func.GetResource("Margin.k44", "货币质押余额").ToString();
                string s40 = Func.GetResource("Margin.k45", "可质押货币金额").ToString();
                string s41 = Func.GetResource("Margin.k46", "特殊产品占用保证金").ToString();
                string s42 = Func.GetResource("Margin.k47", "特殊产品冻结保证金").ToString();
                string s43 = Func.GetResource("Margin.k48", "特殊产品手续费").ToString();
                string s44 = Func.GetResource("Margin.k49", "特殊产品冻结手续费").ToString();
                string s45 = Func.GetResource("Margin.k50", "特殊产品持仓盈亏").ToString();
                string s46 = Func.GetResource("Margin.k51", "特殊产品平仓盈亏").ToString();
                string s47 = Func.GetResource("Margin.k52", "根据持仓盈亏算法计算的特殊产品持仓盈亏").ToString();
                string s48 = Func.GetResource("Margin.k53", "特殊产品交易所保证金").ToString();
                string s49 = Func.GetResource("Margin.k58", "逐日浮动盈亏").ToString();
                string s50 = Func.GetResource("Margin.k59", "上海限购额度").ToString();
                string s51 = Func.GetResource("Margin.k60", "上海剩余额度").ToString();
                string s52 = Func.GetResource("Margin.k61", "深圳限购额度").ToString();
                string s53 = Func.GetResource("Margin.k62", "深圳剩余额度").ToString();
                RTDHeader.Add(s1);
                RTDHeader.Add(s2);
                RTDHeader.Add(s3);
                RTDHeader.Add(s4);
                RTDHeader.Add(s5);
                RTDHeader.Add(s6);
                RTDHeader.Add(s7);
                RTDHeader.Add(s8);
                RTDHeader.Add(s9);
                RTDHeader.Add(s10);
                RTDHeader.Add(s11);
                RTDHeader.Add(s12);
                RTDHeader.Add(s13);
                RTDHeader.Add(s14);
                RTDHeader.Add(s15);
                RTDHeader.Add(s16);
                RTDHeader.Add(s17);
                RTDHeader.Add(s18);
                RTDHeader.Add(s19);
                RTDHeader.Add(s20);
                RTDHeader.Add(s21);
                RTDHeader.Add(s22);
                RTDHeader.Add(s23);
                RTDHeader.Add(s24);
                RTDHeader.Add(s25);
                RTDHeader.Add(s26);
                RTDHeader.Add(s27);
                RTDHeader.Add(s28);
                RTDHeader.Add(s29);
                RTDHeader.Add(s30);
                RTDHeader.Add(s31);
                RTDHeader.Add(s32);
                RTDHeader.Add(s33);
                RTDHeader.Add(s34);
                RTDHeader.Add(s35);
                RTDHeader.Add(s36);
                RTDHeader.Add(s37);
                RTDHeader.Add(s38);
                RTDHeader.Add(s39);
                RTDHeader.Add(s40);
                RTDHeader.Add(s41);
                RTDHeader.Add(s42);
                RTDHeader.Add(s43);
                RTDHeader.Add(s44);
                RTDHeader.Add(s45);
                RTDHeader.Add(s46);
                RTDHeader.Add(s47);
                RTDHeader.Add(s48);
                RTDHeader.Add(s49);
                RTDHeader.Add(s50);
                RTDHeader.Add(s51);
                RTDHeader.Add(s52);
                RTDHeader.Add(s53);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Each entry closes the account argument and names one field plus the closing parenthesis,
        /// and GetCopyALLToRTD puts the account text in front of it. Position i must stay aligned
        /// with RTDHeader[i].
        /// </summary>
        private void SetRTDMap()
        {
            try
            {
                RTDList.Add("\",\"AccountName\")");
                RTDList.Add("\",\"Account\")");
                RTDList.Add("\",\"BeginningBalance\")");
                RTDList.Add("\",\"PreCredit\")");
                RTDList.Add("\",\"PreMortgage\")");
                RTDList.Add("\",\"Mortgage\")");
                RTDList.Add("\",\"Deposit\")");
                RTDList.Add("\",\"Withdraw\")");
                RTDList.Add("\",\"EndingBalance\")");
                RTDList.Add("\",\"GrossPL\")");
                RTDList.Add("\",\"GrossOptionPL\")");
                RTDList.Add("\",\"FloatProfitByTrade\")");
                RTDList.Add("\",\"Commissions\")");
                RTDList.Add("\",\"DynamicEquity\")");
                RTDList.Add("\",\"CurrMargin\")");
                RTDList.Add("\",\"FrozenMargin\")");
                RTDList.Add("\",\"FrozenCommission\")");
                RTDList.Add("\",\"FrozenCash\")");
                RTDList.Add("\",\"DeliveryMargin\")");
                RTDList.Add("\",\"Credit\")");
                RTDList.Add("\",\"TryExcessEquity\")");
                RTDList.Add("\",\"ReserveBalance\")");
                RTDList.Add("\",\"WithdrawQuota\")");
                RTDList.Add("\",\"PreMargin\")");
                RTDList.Add("\",\"CurrencyToSystem\")");
                RTDList.Add("\",\"OptionPremium\")");
                RTDList.Add("\",\"CashIn\")");
                RTDList.Add("\",\"FutureProfitByDay\")");
                RTDList.Add("\",\"MarketPremium\")");
                RTDList.Add("\",\"OptionPremiumCoin\")");
                RTDList.Add("\",\"ReferenceRiskRate\")");
                RTDList.Add("\",\"StockReferenceMarket\")");
                RTDList.Add("\",\"TotalEquity\")");
                RTDList.Add("\",\"ExcessEquity\")");
                RTDList.Add("\",\"PreFundMortgageIn\")");
                RTDList.Add("\",\"PreFundMortgageOut\")");
                RTDList.Add("\",\"FundMortgageIn\")");
                RTDList.Add("\",\"FundMortgageOut\")");
                RTDList.Add("\",\"FundMortgageAvailable\")");
                RTDList.Add("\",\"MortgageableFund\")");
                RTDList.Add("\",\"SpecProductMargin\")");
                RTDList.Add("\",\"SpecProductFrozenMargin\")");
                RTDList.Add("\",\"SpecProductCommission\")");
                RTDList.Add("\",\"SpecProductFrozenCommission\")");
                RTDList.Add("\",\"SpecProductPositionProfit\")");
                RTDList.Add("\",\"SpecProductCloseProfit\")");
                RTDList.Add("\",\"SpecProductPositionProfitByAlg\")");
                RTDList.Add("\",\"SpecProductExchangeMargin\")");
                RTDList.Add("\",\"FloatProfitByDate\")");
                RTDList.Add("\",\"SHPurchaseLimitAmt\")");
                RTDList.Add("\",\"SHPurchaseLimitAmtRest\")");
                RTDList.Add("\",\"SZPurchaseLimitAmt\")");
                RTDList.Add("\",\"SZPurchaseLimitAmtRest\")");
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Gives the sender grid the same column order as myDataGrid. list[i] is the display
        /// position of main column i; for each position, the column index holding it is found and
        /// the sender's column at that index is moved there. Example: positions [0,2,1] move the
        /// sender's column 2 to position 1 and its column 1 to position 2.
        /// </summary>
        private void myDataGrid2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                List<int> list = new List<int>();
                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    list.Add(myDataGrid.Columns[i].DisplayIndex);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    // The sender is matched to myDataGrid by column index. A position held by no
                    // column makes IndexOf return -1, and the indexer then throws into the catch.
                    int index = list.IndexOf(i);
                    dataGrid.Columns[index].DisplayIndex = i;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies the same ordering as myDataGrid2_Loaded each time the grid becomes visible, so
        /// column moves made since it loaded are followed; becoming hidden does nothing.
        /// </summary>
        private void myDataGrid2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (!dataGrid.IsVisible)
                    return;
                List<int> list = new List<int>();
                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    list.Add(myDataGrid.Columns[i].DisplayIndex);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    int index = list.IndexOf(i);
                    dataGrid.Columns[index].DisplayIndex = i;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
