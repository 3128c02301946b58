/*
 * A WPF control that shows the shared position list in a DataGrid with a summary row, and lets the
 * user close positions, filter and reload them. The constructor does all the setup: it reads
 * settings to show or hide buttons and columns, sizes rows and frozen columns, binds the grid to
 * Common.positionDatas, registers for framework messages and may start the quote connection on a
 * worker thread. Only the first instance, held in the static self, is set up. Grid mouse and
 * selection handlers feed the self-close button and the row filter flag. Quote callbacks pass data
 * to OnQuote or OnQuoteGreeks by data type.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Order.Converter;
using System.Windows.Threading;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        private bool isFirstLoad = true;
        public List<string> group_list = new List<string>();
     
        /// <summary>
        /// Set by the first constructed instance. A later constructor sees it non-null and stops
        /// after InitializeComponent, so only the first instance gets data contexts, handlers and
        /// message registrations.
        /// </summary>
        public static UserControl4 self = null;
        /// <summary>
        /// Static, so one quote API object is shared by all instances. The constructor starts the
        /// worker thread only while this is still null.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null; 
        private SOData sodata = new SOData();

        /// <summary>
        /// Concurrent dictionaries, so they can be read and written from more than one thread
        /// without outside locking.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, object> dict_quoteData = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();
        private System.Collections.Concurrent.ConcurrentDictionary<string, object> dict_quoteDataGreeks = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();


        private List<string> list_log_quote_symbol = new List<string>();
        private string OrderManager_Jalrelor = "0";
        public string m_broker_acc = "";

        public static List<string> m_subSymbolList = new List<string>();

        private ColumnHeaderToolTipData dolumnHeaderToolTipData = null;
        private System.Threading.Timer reloadTimer;
        private System.Threading.Timer refreshTimer;
        private Converter.GroupPLConverter groupPLConverter = null;
        List<string> RTDHeader = new List<string>();
        List<string> RTDList = new List<string>();

        ObservableCollection<string> currencyToSystems = new ObservableCollection<string>();




        /// <summary>
        /// Static copy of the grid's row height, set in the constructor once the configured height
        /// is applied. The summary row's height is derived from it.
        /// </summary>
        public static double RowHeight = 25;

        private Timer timer_positionDataSumChangeQueue = null;
        private PositionData temp_position_data = null;

        PositionDataContext positionDataContext = new PositionDataContext();

        /// <summary>
        /// Ini file path read by SetAllCloseVisibility for the OrderManager/ShowAllButton key.
        /// </summary>
        string user_setting = Prop.AppRootPath + "UserSetting.ini";
        int frozenColumnIndex = -1;

        /// <summary>
        /// Each filter kind (symbol, broker account, currency) has a list and a _temp list.
        /// btn_clearFilter_Click empties all six together.
        /// </summary>
        List<string> list_filter_symbol = new List<string>();
        List<string> list_filter_symbol_temp = new List<string>();
        List<string> list_filter_brokerAcc = new List<string>();
        List<string> list_filter_brokerAcc_temp = new List<string>();
        List<string> list_filter_currency = new List<string>();
        List<string> list_filter_currency_temp = new List<string>();


        string filter_type = "";

        public UserControl4()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // The guard runs after InitializeComponent, so a second instance still has its XAML
            // tree but stays unbound and inert.
            if (self == null)
            {
                self = this;
            }
            else
            {
                return;//只允許有一個實體存在
            }
            this.DataContext = sodata;
            sodata.EnableAnalysisAll = false;

            dolumnHeaderToolTipData = new ColumnHeaderToolTipData();
            myDataGrid.DataContext = dolumnHeaderToolTipData;


            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);

            btn_allclose.Click += btn_allclose_Click;
            btn_allNetQtyclose.Click += btn_allNetQtyclose_Click;
            btn_selfclose.Click += Btn_selfclose_Click;
            btn_reload.Click += btn_reload_Click;
            btn_clearFilter.Click += btn_clearFilter_Click;

            // A missing setting defaults to "1", so the self-close and assemble buttons are
            // visible unless explicitly turned off. The Jalrelor and STK checks further down can
            // still hide self-close.
            string EnablePositionSelfClose = Func.GetAppGlobalPermanentData("EnablePositionSelfClose", "1", false);
            if (EnablePositionSelfClose == "1")
            {
                btn_selfclose.Visibility = Visibility.Visible;
            }
            else
            {
                btn_selfclose.Visibility = Visibility.Collapsed;
            }

            string EnablePositionAssemble = Func.GetAppGlobalPermanentData("EnablePositionAssemble", "1", false);
            if (EnablePositionAssemble == "1")
            {
                btn_assemble.Visibility = Visibility.Visible;
            }
            else
            {
                btn_assemble.Visibility = Visibility.Collapsed;
            }

            // A button whose localized content is the "NULLCOL" marker is collapsed whatever the
            // settings say.
            if (btn_allclose.Content.ToString() == "NULLCOL")
            {
                btn_allclose.Visibility = Visibility.Collapsed;
            }
            if (btn_allNetQtyclose.Content.ToString() == "NULLCOL")
            {
                btn_allNetQtyclose.Visibility = Visibility.Collapsed;
            }
            if (btn_selfclose.Content.ToString() == "NULLCOL")
            {
                btn_selfclose.Visibility = Visibility.Collapsed;
            }
            if (btn_reload.Content.ToString() == "NULLCOL")
            {
                btn_reload.Visibility = Visibility.Collapsed;
            }
            if (btn_clearFilter.Content.ToString() == "NULLCOL")
            {
                btn_clearFilter.Visibility = Visibility.Collapsed;
            }
            if (btn_assemble.Content.ToString() == "NULLCOL")
            {
                btn_assemble.Visibility = Visibility.Collapsed;
            }


            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            //使用者可自行調整datagrid欄位先後順序，偵測datagrid欄位先後順序改變事件，存到Properties。
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            //使用者選取了datagrid的持倉內容
            myDataGrid.SelectionChanged += MyDataGrid_SelectionChanged;

            //凍結欄位數量
            var temp_cfrc = Func.GetAppCommonProperty("OrderManager_PositionFrozenColumn", "0");
            // int.Parse throws on a non-numeric value, and nothing here catches it. 0 means the
            // default of 4 frozen columns, and a negative value leaves the XAML setting. For
            // example "2" freezes 2 columns.
            var columnFrozenCount = int.Parse(temp_cfrc.ToString());
            if (columnFrozenCount >= 0)
            {
                if (columnFrozenCount == 0)
                {
                    myDataGrid.FrozenColumnCount = 4;
                }
                else
                {
                    myDataGrid.FrozenColumnCount = columnFrozenCount;
                }
            }


            int columnFontSize = 14;
            int columnRowHeight = 30;
            // TryParse writes 0 to the out variable when parsing fails. The <= 0 checks below
            // therefore also cover unreadable values: "abc" becomes 0, which is reset to 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out columnFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out columnRowHeight);
            if (columnFontSize <= 0)
            {
                columnFontSize = 14;
            }
            if (columnRowHeight <= 0)
            {
                columnRowHeight = 30;
            }

            myDataGrid.FontSize = columnFontSize;
            myDataGrid.RowHeight = columnRowHeight;
            RowHeight = myDataGrid.RowHeight;


            // Both totals text blocks bind to the shared summary object, and the same object is
            // added as a row of the shared list.
            tb_SumFloatProfitByDay.DataContext = Common.SumPositionData;
            tb_SumFloatProfitByTrade.DataContext = Common.SumPositionData;
            Common.positionDatas.Add(Common.SumPositionData);

            // A row height of 0 hides the summary row without removing it from the list. Otherwise
            // it is 5 taller than normal rows: with a RowHeight of 30 it gets 35.
            if (!positionDataContext.IsShowTotalRow)
            {
                Common.SumPositionData.RowHeight = 0;
            }
            else
            {
                Common.SumPositionData.RowHeight = RowHeight + 5;
            }

            // The grid shows the shared static collection, so rows added or removed elsewhere
            // appear here.
            myDataGrid.ItemsSource = Common.positionDatas;
            myDataGrid.DataContext = positionDataContext;
            Cbx_Currency.DataContext = positionDataContext;
            Cbx_Currency.ItemsSource = currencyToSystems;


            // Each registered name lets this control receive that framework message.
            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll");

            Func.RegisterMessage(this, "OrderManager_RefreshPositionData");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            //預設失焦 取消篩選
            Func.RegisterMessage(this, "OrderManager_SetFilter");

            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");
            Func.RegisterMessage(this, "OrderManager_AddAllPosition");
            Func.RegisterMessage(this, "OrderManager_PositionReloadOK");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition");
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_ShowPositionCOMErrorMsg");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "OrderManager_MarginDataSumChange");
            Func.RegisterMessage(this, "OrderManager_PositionDataSumChange");
            Func.RegisterMessage(this, "OrderManager_ExecEtfOptExercise_Error");


            Func.RegisterMessage(this, "OrderManager_ChangeAccount");

            // QuoteAPI is checked here, not set. The thread gets this control as its parameter and
            // calls fq on it.
            if (QuoteAPI == null)
            {
                //在工作排程中執行，否則無法顯示getquote中的 target account訊息
                new Thread((fq) =>
                {
                    (fq as UserControl4).fq();
                }).Start(this);
            }


            floatingFilter.Placement = PlacementMode.Center;

            if(Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
                border_error.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            // Group items get their container style from the groupItemStyleSelector resource.
            // groupPLConverter is taken from resources as well.
            GroupStyle groupStyle = new GroupStyle();
            groupStyle.ContainerStyleSelector = FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
            myDataGrid.GroupStyle.Add(groupStyle);

            groupPLConverter = FindResource("groupPLConverter") as Converter.GroupPLConverter;

            //server有回傳，就顯示欄位。否則，隱藏欄位
            foreach (var item in self.myDataGrid.Columns)
            {
                DataGridTextColumn dgTextCol = item as DataGridTextColumn;
                if (dgTextCol != null)
                {
                    // A column is collapsed when its header is null, empty, or "NULLCOL" after
                    // trimming spaces, so a localized header set to the marker removes the column.
                    if (dgTextCol.Header == null || dgTextCol.Header.ToString() == "" || dgTextCol.Header.ToString().Trim(new char[] { ' ' }) == "NULLCOL")
                    {
                        dgTextCol.Visibility = Visibility.Collapsed;
                    }
                }
                DataGridTemplateColumn dgTempCol = item as DataGridTemplateColumn;
                if (dgTempCol != null)
                {
                    if (dgTempCol.Header == null || dgTempCol.Header.ToString() == "" || dgTempCol.Header.ToString().Trim(new char[] { ' ' }) == "NULLCOL")
                    {
                        dgTempCol.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // These checks come after the EnablePositionSelfClose setting, so either flag set to
            // "1" hides self-close even when that setting enabled it.
            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
            if (OrderManager_Jalrelor == "1")
            {
                btn_selfclose.Visibility = Visibility.Collapsed;
                SumPositionGrid.Visibility = Visibility.Collapsed;
            }
            string str_STK = Func.GetAppCommonProperty("OrderManager_STK", "0").ToString();
            if (str_STK == "1")
            {
                btn_selfclose.Visibility = Visibility.Collapsed;
            }


            ResetFilterStyle();
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as SolidColorBrush;
            }
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;

            SetRTDToList();
            SetRTDMap();

            if (lbl_SumFloatProfitByDay.Text == "NULLCOL")
            {
                stackPanel_FloatProfitByDay.Visibility = Visibility.Collapsed;
            }
            if (lbl_SumFloatProfitByTrade.Text == "NULLCOL")
            {
                stackPanel_FloatProfitByTrade.Visibility = Visibility.Collapsed;
            }
            if (stackPanel_FloatProfitByDay.Visibility == Visibility.Collapsed && stackPanel_FloatProfitByTrade.Visibility == Visibility.Collapsed)
            {
                stackPanel_Currency.Visibility = Visibility.Collapsed;
            }

            // Headers come from localized resources. The ones that default to "NULLCOL" stay
            // visible only if a resource supplies a real header, because the collapse loop above
            // runs on the XAML headers only.
            col_Exchange.Header = Func.GetResource("PositionReport.Exchange", "交易所").ToString();
            col_ChineseContractName.Header = Func.GetResource("PositionReport.ChineseContractName", "中文合约名称").ToString();
            col931.Header = Func.GetResource("PositionReportTC.BrokerName", "NULLCOL").ToString();
            col_AccountName.Header = Func.GetResource("PositionReportTC.AccountName", "NULLCOL").ToString();
            col_BuySell.Header = Func.GetResource("PositionReportTC.BuySell", "NULLCOL").ToString();
            // The TW version only relabels its float-profit column. Other versions turn col47 into
            // a position Delta column with its own header style, bound to PosDeltaString.
            if (ToggleButtons.VersionType == "TW")
            {
                col_FloatProfitByTrade_TW.Header = Func.GetResource("PositionReportTC.FloatProfitByTrade", "損益試算").ToString();
            }
            else
            {
                col47.Header = Func.GetResource("PositionReport.PositionDelta", "持仓 Delta").ToString();
                col47.HeaderStyle = this.Resources["PositionDeltaColumnHeaderStyle"] as Style;
                Binding binding = new Binding();
                binding.Path = new PropertyPath("PosDeltaString");
                col47.Binding = binding;
            }

            // This runs last, but a NULLCOL btn_allclose stays collapsed.
            // Hidden keeps the button's layout space, unlike Collapsed.
            SetAllCloseVisibility();
        }

        /// <summary>
        /// Public and based on the ini file, so it can be called again to reapply ShowAllButton
        /// after the setting changes.
        /// </summary>
        public void SetAllCloseVisibility()
        {
            // A missing key defaults to "1" (Visible). Any other value gives Hidden, so the button
            // keeps its space in the layout.
            string EnableShowAllButton = TCoreAPI.Util.ReadString("OrderManager", "ShowAllButton", "1", user_setting);
            if (btn_allclose.Content.ToString() == "NULLCOL")
            {
                btn_allclose.Visibility = Visibility.Collapsed;
            }
            else if (EnableShowAllButton == "1")
            {
                btn_allclose.Visibility = Visibility.Visible;
            }
            else
            {
                btn_allclose.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Turns the self-close button on only for the exchange prefixes listed below. Clearing the
        /// selection turns it off.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    PositionData item = myDataGrid.SelectedItem as PositionData;
                    // A selected item that is not a PositionData leaves the button's state as it
                    // was. A null Symbol throws, and the catch only logs it.
                    if (item != null)
                    {
                        /*TC.O.SHFE  TC.O.DCE  TC.O.INE	TC.O.GFEX	广州商品*/
                        if (item.Symbol.StartsWith("TC.O.SHFE") || item.Symbol.StartsWith("TC.O.DCE") || item.Symbol.StartsWith("TC.O.INE") || item.Symbol.StartsWith("TC.O.GFEX") || item.Symbol.Contains(".DCE"))
                        {
                            btn_selfclose.IsEnabled = true;
                        }
                        else
                        {
                            btn_selfclose.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    btn_selfclose.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens a modal SelfCloseWindow for the selected position, owned by the main window.
        /// Nothing happens when no PositionData is selected.
        /// </summary>
        private void Btn_selfclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var temp_item = myDataGrid.SelectedItem;
                PositionData mydata = temp_item as PositionData;
                if (mydata != null)
                {
                    SelfCloseWindow window = new SelfCloseWindow(mydata, 0);
                    window.Owner = Application.Current.MainWindow;
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Puts back the normal header styles for the product, account and currency columns, using
        /// the "_white" variants in the Dark theme.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                //products
                Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                }
                // Columns are found by fixed index (4 for products, 3 for accounts). With fewer
                // columns the exception is logged and the currency step is skipped.
                myDataGrid.Columns[4].HeaderStyle = style;

                //appcounts
                style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }
                myDataGrid.Columns[3].HeaderStyle = style;

                //currency
                foreach (var item in myDataGrid.Columns)
                {
                    DataGridTextColumn dgTextCol = item as DataGridTextColumn;
                    if (dgTextCol != null)
                    {
                        // The currency column is found by matching its header to the
                        // "PositionReport.k42" resource text. Only the first match is restyled.
                        if (dgTextCol.Header != null && dgTextCol.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                        {
                            style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                            }
                            dgTextCol.HeaderStyle = style;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //讓持倉可以單擊選取
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element to the nearest cell or column
                // header, so clicks on text or borders inside a cell still count.
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                //點擊到不屬於datagrid的地方
                if (dep == null)
                {
                    // A click outside any cell, or on a header, clears the selection.
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridCell)
                {
                    // A cell click flips the IsFilter flag of the currently selected row, so a
                    // second click on the same row flips it back.
                    PositionData positionData = myDataGrid.SelectedItem as PositionData;
                    if (positionData != null)
                    {
                        positionData.IsFilter = !positionData.IsFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears every filter list, committed and _temp, and restores the header styles.
        /// </summary>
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

                // Calls btn_filter_ok_Click with null sender and args to reapply the now empty
                // filter, so that handler must not depend on either.
                ResetFilterStyle();

                //visible null帳號幣別等
                btn_filter_ok_Click(null,null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }
        /// <summary>
        /// Data type 6 goes to OnQuoteGreeks and 1 goes to OnQuote. Any other type is ignored.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 6)
                {
                    OnQuoteGreeks(QuoteData, SecurityType, null);
                }
                else if (DataType == 1)
                {
                    OnQuote(QuoteData, SecurityType, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

    }
}
