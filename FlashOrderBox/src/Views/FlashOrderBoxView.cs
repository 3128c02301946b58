/*
 * Sets up and runs a WPF order-entry widget for one symbol, with a price ladder grid, an account
 * list and order-setting panels. The constructor works in order: it builds the view model, account
 * lists, order settings and a fixed set of empty ladder rows. It then fetches event-platform
 * channels and subscribes to events. Next it reads display flags from app properties and a
 * per-user settings file. Last it applies those flags, the context menu, message registrations,
 * saved column settings and localized text. GetAccountOrderQty sends the current order quantity
 * and matching sub-accounts to the trade API. It writes the returned per-account multiples back
 * into the AccountData rows. The context menu starts empty, and its closing handler clears it and
 * calls SetSettingItem.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Order;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// Interaction logic for FlashOrderBoxView.xaml
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        string user_setting_section = "FlashOrderBox";

        string m_strSpreadSymbolTitle = "TC.SP.Algo.SpreadQuote";

        //订单类型矩阵
        Dictionary<String, List<String>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// Kept apart from dict_orderTypeMatrix; both map a string key to a list of allowed
        /// order-type strings.
        /// </summary>
        Dictionary<String, List<String>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();

        //每个交易所OCO订单的账号记录
        //key=VN|CZCE
        Dictionary<string, List<OrderData>> dict_oco_order = new Dictionary<string, List<OrderData>>();

        //OCO单买一档限价下哪个账号
        Dictionary<string, Dictionary<decimal, int>> dict_oco_buy = new Dictionary<string, Dictionary<decimal, int>>();

        //OCO单卖一档限价下哪个账号
        Dictionary<string, Dictionary<decimal, int>> dict_oco_sell = new Dictionary<string, Dictionary<decimal, int>>();

        //保存的quote信息
        SaveQuoteData saveQuoteData = new SaveQuoteData();

        //账号列表（保存静态数据）
        public ObservableCollection<AccountData> accountDatas = new ObservableCollection<AccountData>();

        //绑定显示的账号列表
        public ObservableCollection<AccountDataViewModel> accountDataViewModels = new ObservableCollection<AccountDataViewModel>();

        //绑定显示的quoteSummary列表
        public ObservableCollection<QuoteSummaryDataViewModel> quoteSummaryDataViewModels = new ObservableCollection<QuoteSummaryDataViewModel>();

        public int nMergeTick = 1;

        private string ATM_Strategy = "";

        /// <summary>
        /// 外部订阅合约的时候使用改参数
        /// </summary>
        public string SubedSymbol = "";//已订阅


        /// <summary>
        /// 仓位 浏览行情
        /// </summary>
        public string RongDuanSymbol = "";

        /// <summary>
        /// 当前传入的合约
        /// </summary>
        public string strHotSymbol = "";

        /// <summary>
        ///  以下变量关联到 tagTraderStrategy的变量
        /// </summary>
        private string SpreadGuid = "";
        private string SpreadName = "";
        private string SpreadSymbol = "";
        private string SymbolA = "";
        private string SymbolB = "";
        private string SymbolC = "";
        private string SymbolD = "";
        private string SymbolE = "";

        string temp_spreadSymbol = "";

        int digit_len = -1;

        string strTradePrice = "";

        string strHighPrice = "";

        string strLowPrice = "";

        string strUpperLimitPrice = "";

        string strLowerLimitPrice = "";

        /// <summary>
        /// rp窗口报出的价格
        /// </summary>
        public string strRpWinPrice = "";

        public int IncrementQty = 1;

        public bool bOtherOrder = true;

        public int nOrderNum = 7;

        /// <summary>
        /// Both ladder price arrays start empty rather than null, so their Length can be read
        /// before the first quote fills them.
        /// </summary>
        public long[] AskPrice = new long[0];
        public long[] BidPrice = new long[0];

        /// <summary>
        /// 购买价格集合 对应集合
        /// </summary>
        public ConcurrentDictionary<long, int> AskPriceVolume = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// 卖出价格集合 对应集合
        /// </summary>
        public ConcurrentDictionary<long, int> BidPriceVolume = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// 卖价集合数量
        /// </summary>
        public ConcurrentDictionary<long, int> AskPriceCount = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// 买价集合数量
        /// </summary>
        public ConcurrentDictionary<long, int> BidPriceCount = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// 最佳买价
        /// </summary>
        public long bestBid = long.MinValue;
        /// <summary>
        /// 最佳卖价
        /// </summary>
        public long bestAsk = long.MinValue;

        /// <summary>
        /// These price fields start at long.MinValue rather than zero. A genuine zero price
        /// therefore stays distinct from the value the widget begins with.
        /// </summary>
        private long nCenterPrice = long.MinValue;

        private long tradingPrice = long.MinValue;

        private long midPrice = long.MinValue;//上次成交价格

        private long simPrice = long.MinValue; //模拟价格

        private long highPrice = long.MinValue; //最高价

        private long lowPrice = long.MinValue;  //最低价

        private long openingPrice = long.MinValue;  //开盘价

        private long yClosedPrice = long.MinValue;  //上次收盘价

        private long referencePrice = long.MinValue;

        //=============================合约的希腊字母===========================

        private long centerLinePrice = long.MinValue;

        /// <summary>
        /// Kept beside centerLinePrice so a new center-line value can be compared against the
        /// previous one.
        /// </summary>
        private long last_centerLinePrice = long.MinValue;

        private string iv = "";
        private string biv = "";
        private string siv = "";
        private string miv = "";
        private string delta = "";
        private string gamma = "";      //伽马
        private string theta = "";
        private string vega = "";
        private string rho = "";

        /// <summary>
        /// Any real trading date compares later than this fixed early date, so the first date
        /// comparison made against it sees a change.
        /// </summary>
        private DateTime yesterdayDate = new DateTime(2000, 1, 1);     //设置一个昨天，重置beginingInventory

        private bool bSetScoll = true;

        public string strGroupID = "";

        /// <summary>
        /// These font and row-size settings are strings with a "pt" unit, read once when the
        /// instance is created. Changing the app property afterwards does not affect an open
        /// widget.
        /// </summary>
        string FastOrderBox_DataGridFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridFontSize", "9pt").ToString();
        string FastOrderBox_DataGridMouseMoveFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridMouseMoveFontSize", "0.75pt").ToString();
        string FastOrderBox_DataGridHighLightFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridHighLightFontSize", "1pt").ToString();
        string FastOrderBox_DataGridRowHeight = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridRowHeight", "9.75pt").ToString();
        string FastOrderBox_ComboboxFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_ComboboxFontSize", "10.5pt").ToString();
        string FastOrderBox_LabelFontsize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_LabelFontsize", "10.5pt").ToString();
        string FastOrderBox_PriceFontsize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_PriceFontsize", "10.5pt").ToString();
        string FastOrderBox_BidAskFontsize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_BidAskFontsize", "10.5pt").ToString();
        string FastOrderBox_CancelFontsize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_CancelFontsize", "10.5pt").ToString();
        string FastOrderBox_QtyFontsize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_QtyFontsize", "10.5pt").ToString();

        //行数
        public int nGridDataCount = 13;   //默认盘面行数

        //改价梯度
        public string changeVolumePrice = "";

        /// <summary>
        /// m_fontSize is copied into every ladder row the constructor creates. m_rowHeight keeps a
        /// matching default row height in the same units.
        /// </summary>
        private double m_rowHeight = 21;
        private double m_fontSize = 12;

        //价格是否带字母 例如7710p @bid
        private int highlightdigit = 1;

        /// <summary>
        /// Flags of this kind start true and mark that the first quote or price has not yet been
        /// handled.
        /// </summary>
        private bool isFirstQuote = true;

        bool isFirstSetPrice = true;

        /// <summary>
        /// Number of ladder lines moved for each mouse-wheel step.
        /// </summary>
        int WheelScrollLine = 2;

        //行情快照配置渠道
        public int SnapshotCalcDepth = 1;
        public int SnapshotFilter = 1;

        public string SnapshotType = "0";   //行情快照配置渠道 价格走势图 成交统计图 成交明细图

        //账号列表（带组）
        /**
         * key=account
         * value=subaccounts
         **/
        public ConcurrentDictionary<string, AccountDataViewModel> accountMap = new ConcurrentDictionary<string, AccountDataViewModel>();


        /// <summary>
        /// 账号分组
        /// key=组名
        /// value=accountdata list
        /// </summary>
        public ConcurrentDictionary<string, AccountDataViewModel> accountGroupMap = new ConcurrentDictionary<string, AccountDataViewModel>();

        /// <summary>
        /// 账号组详情
        /// key=组名
        /// value=成员list
        /// </summary>
        public ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();

        //下单框配置
        string FlashOrderBox_ShowQuoteInfo = "1";
        /// <summary>
        /// These feature flags compare against the text "1" for on and "0" for off. The values here
        /// are only defaults; the constructor overwrites every one of them.
        /// FlashOrderBox_ShowGroupAccountSetting is forced back to "1" there whatever was read.
        /// </summary>
        string FlashOrderBox_ShowMarketBidAskButton = "1";
        string FlashOrderBox_ShowBidAskButton = "1";
        string FlashOrderBox_ShowFlatButton = "1";
        string FlashOrderBox_ShowCloseNetButton = "1";
        string FlashOrderBox_ShowLockNetButton = "1";
        string FlashOrderBox_ShowReverseButton = "1";
        string FlashOrderBox_ShowAutoChasing = "1";
        string FlashOrderBox_ShowATMStrategy = "1";
        string FlashOrderBox_AutoCenterPrice = "1";
        string FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid = "0";
        string FlashOrderBox_ShowGroupAccountSetting = "1";
        /// <summary>
        /// The constructor replaces this with the user-file value, defaulting to "0".
        /// </summary>
        string CheckTradeCost = "0"; //交易成本检查

        /// <summary>
        /// Read from global permanent data instead of the per-widget settings, so its value is
        /// shared beyond this widget.
        /// </summary>
        string EnableFlashSyncQty = I4Framework.Func.GetAppGlobalPermanentData
            ("EnableFlashSyncQty", "1", false);

        public Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();

        bool isFirstTimeChangeSize = true;

        private string preference_symbol = "";

        Dictionary<decimal, String> dict_price_groupID = new Dictionary<decimal, string>();

        public ConcurrentDictionary<string, System.Threading.Timer> dict_timer = new ConcurrentDictionary<string, System.Threading.Timer>();

        private bool checkTradeCostResult = true;  //默认检查通过

        /// <summary>
        /// Starts unsignaled, so a thread that waits on it blocks until some code calls Set.
        /// </summary>
        public ManualResetEvent Done = new ManualResetEvent(false);  //等待，释放信号

        /// <summary>
        /// 锁定下单 账号和合约
        /// </summary>
        public string lock_brokerID = "";

        public string lock_accountID = "";

        /// <summary>
        /// 未锁定时记录的broker/account
        /// </summary>
        string old_brokerID = "";

        string old_accountID = "";

        ConcurrentDictionary<string, int> dictPriceVol = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dictPriceVolBid = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dictPriceVolAsk = new ConcurrentDictionary<string, int>();

        bool isFirstPositionTrack = true;

        /// <summary>
        /// 用于保存上一次修改的symbol
        /// </summary>
        string old_symbol2 = "";

        bool isQuoteSummaryFirstOnGreeksData = true;

        bool isQuoteSummaryFirstOnQuoteData = true;

        /// <summary>
        /// Parsed from text using the current culture's date format.
        /// </summary>
        DateTime quote_tick_time = DateTime.Parse("2000/01/01");

        int spread_tick_size_digit = -1;

        #region 账户设置

        string old_symbol = "";
        #endregion


        /// <summary>
        /// Scratch lists for reports and positions. The ConcurrentQueue below lets execution
        /// reports be added from another thread without extra locking.
        /// </summary>
        List<ExecutionReport> tempReportList = new List<ExecutionReport>();

        List<Position> tempPositionList = new List<Position>();
        ConcurrentQueue<ExecutionReport> executionReportQueue = new ConcurrentQueue<ExecutionReport>();

        Dictionary<decimal, List<decimal>> dict_bid_merge_price = new Dictionary<decimal, List<decimal>>();

        Dictionary<decimal, List<decimal>> dict_ask_merge_price = new Dictionary<decimal, List<decimal>>();


        List<ExecutionReport> list_all_report = new List<ExecutionReport>();


        //成交报告每笔处理 关联对应的tradetrade行 
        readonly ReportHelper reportHelper = new ReportHelper();

        /// <summary>
        /// Shared lock object for this instance.
        /// </summary>
        readonly object lockObj = new object();

        string m_txid = "";

        Dictionary<string, decimal> dict_acc_ExcessEquity = new Dictionary<string, decimal>();

        LayoutSave layoutSave = new LayoutSave();

        List<object> list_menuItem = new List<object>();

        public MenuItem item_showOrderConfirm = new MenuItem();

        MenuItem item_ReplaceChangePriceToNewOrder = new MenuItem();

        public string m_groupBrokerAcc = "";

        public Dictionary<string, int> dict_subAcc_qty = new Dictionary<string, int>();

        public Dictionary<string, bool> dict_subAcc_enable = new Dictionary<string, bool>();

        string m_BrokerAccountA = "";
        string m_BrokerAccountB = "";
        string m_BrokerAccountC = "";
        string m_BrokerAccountD = "";
        string m_BrokerAccountE = "";

        public string m_broker = "";
        public string m_account = "";
        string m_symbol = "";

        string uid = "";

        double change_offset = 50;

        /// <summary>
        /// The 0.3-second interval is set here, and the constructor attaches Close_timer_Tick.
        /// Nothing shown here starts the timer.
        /// </summary>
        DispatcherTimer close_timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.3) };

        ContextMenu menu_buy_market = new ContextMenu();
        ContextMenu menu_sell_market = new ContextMenu();

        int atm1 = 1;

        string SelectedGreeks = "";

        /// <summary>
        /// Localized on and off labels, falling back to "ON" and "OFF" when no resource is found.
        /// </summary>
        string strON = I4Framework.Func.GetResource("FlashOrderBox.Enable", "ON").ToString();
        string strOFF = I4Framework.Func.GetResource("FlashOrderBox.Close", "OFF").ToString();

        List<string> list_atm_strategy = new List<string>();

        string BrokerIDA = "";
        string BrokerIDB = "";
        string BrokerIDC = "";
        string BrokerIDD = "";
        string BrokerIDE = "";

        string AccountA = "";
        string AccountB = "";
        string AccountC = "";
        string AccountD = "";
        string AccountE = "";

        List<string> list_spread_symbol_acc = new List<string>();

        List<string> list_spread_symbol = new List<string>();

        /// <summary>
        /// Thread-safe queue of pending requests for spread position quantity calculation.
        /// </summary>
        ConcurrentQueue<object> queue_CalcSpreadPositionQty = new ConcurrentQueue<object>();

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public FlashOrderBoxView(IEventPlatformFactory eventPlatformFactory)
        {
            // Must run first, because the named controls used below (border_light, stackPanel1,
            // grid_main and so on) exist only after the XAML is loaded.
            InitializeComponent();
            this.eventPlatformFactory = (eventPlatformFactory);

            // Gives each view instance a text id built from its object hash code.
            m_txid = this.GetHashCode().ToString();

            // The view model holds a back-reference to this view. It becomes the DataContext of
            // the view and of border_light, so bindings in both resolve against it.
            viewModel = new FlashOrderBoxViewModel();
            viewModel.view = this;
            DataContext = viewModel;
            border_light.DataContext = viewModel;

            //加载账号列表
            InitializeAccountDataViewModel();

            //加载quotesummary列表
            InitializeQuoteSummaryDataViewModel();

            //加载单笔下单设置变量
            InitializeOrderSettingViewModel();

            //初始化行情盘口表格绑定
            QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();

            // Pre-creates nGridDataCount ladder rows (13 by default) before any quote arrives.
            // Each row gets fixed color codes, the 12-point font from m_fontSize and an empty
            // price with PriceLong 0. Then ini() is called on it.
            for (int i = 0; i < this.nGridDataCount; i++)
            {
                QuoteDataViewModel qd = new QuoteDataViewModel(this);
                qd.Color_Bid = 3;
                qd.Color_Ask = 1;
                qd.Color_TBid = 19;
                qd.Font_Size = m_fontSize;
                qd.Color_TAsk = 18;
                qd.Highlightdigit = highlightdigit;
                qd.Symbol = Symbol;
                qd.Price = "";
                qd.PriceLong = 0;
                qd.ini();

                QuoteDataGridItemsSource.Add(qd);
            }

            _gobalSetting = FlashOrderBoxModule.GobalSetting;

            // All ten stack panels and the two settings grids bind to the same OrderSetting
            // object, so an edit in one panel shows in every other.
            stackPanel1.DataContext = OrderSetting;
            stackPanel2.DataContext = OrderSetting;
            stackPanel3.DataContext = OrderSetting;
            stackPanel4.DataContext = OrderSetting;
            stackPanel5.DataContext = OrderSetting;
            stackPanel6.DataContext = OrderSetting;
            stackPanel7.DataContext = OrderSetting;
            stackPanel8.DataContext = OrderSetting;
            stackPanel9.DataContext = OrderSetting;
            stackPanel10.DataContext = OrderSetting;

            //预填，条件单配置
            grid_order_setting.DataContext = OrderSetting;
            grid_oco_trailing_setting.DataContext = OrderSetting;

            //账号列表  左侧面板
            dataGrid_account.ItemsSource = accountDatas;

            //The idea here is to leverage the visual tree and update 
            //HasNoContent to true if Tag is not set, and thereby trigger the style 
            Tag = NoSymbolString;
            // Keeps the initial tag text as a plain string alongside the Tag object.
            this_tag = Tag.ToString();

            //委托数量改变的时候 修改对应的账号订单数量
            viewModel.NumberSetterControlViewModel.PropertyChanged += ViewModel_PropertyChanged;

            string strTempNumberSetterOperatingType = I4Framework.Func.GetAppCommonProperty
                ("FlashOrderBox_NumberSetterOperatingType", "0").ToString();  //竖排 0

            int nTempValue = 0;
            // If the stored value is not an integer, the operating type keeps whatever value it
            // already had. Any integer that does parse is cast to the enum, even one with no named
            // member.
            if (Int32.TryParse(strTempNumberSetterOperatingType, out nTempValue))
            {
                viewModel.NumberSetterControlViewModel.NumberSetterOperatingType =
                (NumberSetterOperatingTypeEnum)nTempValue;
            }

            //窗口打开的时候 交给第三方交互模块处理（格式有可能不规范 需要第三方转化）
            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform
                (EventPlatformChannelEnum.FlashOrderBoxChangeSymbol2);

            orderTypeMatrixPlatform = eventPlatformFactory.FetchEventPlatform
                (EventPlatformChannelEnum.FlashOrderBoxOrderTypeMatrix2);

            // Order-type matrix updates from this channel arrive through OnOrderTypeMatrixUpdate
            // once it is subscribed.
            orderTypeMatrixPlatform.Subscribe(OnOrderTypeMatrixUpdate);

            SendStatisticsDataPlatform =
                eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FlashOrderBox_SendStatisticsData);

            //初始化事件订阅
            SubscriptionEvent();

            // Starting selections: the first position-effect entry, and the second entry in the
            // stop and trailing boxes.
            combobox_PositionEffect.SelectedIndex = 0;
            combobox_Stop.SelectedIndex = 1;
            combobox_trailing.SelectedIndex = 1;

            // Some flags come from app-wide common properties. Others come from the
            // "FlashOrderBox" section of user_setting_file, read as UTF-8. Each call passes "1" or
            // "0" as its default.
            FlashOrderBox_ShowQuoteInfo = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_ShowQuoteInfo", "1").ToString();
            FlashOrderBox_ShowMarketBidAskButton = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_ShowMarketBidAskButton", "1").ToString();
            FlashOrderBox_ShowBidAskButton = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_ShowBidAskButton", "1").ToString();
            FlashOrderBox_ShowFlatButton = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"FlashOrderBox_ShowFlatButton", "1", user_setting_file, "utf-8", 1024);
            FlashOrderBox_ShowCloseNetButton = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"FlashOrderBox_ShowCloseNetButton", "1", user_setting_file, "utf-8", 1024);
            FlashOrderBox_ShowLockNetButton = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"FlashOrderBox_ShowLockNetButton", "1", user_setting_file, "utf-8", 1024);
            FlashOrderBox_ShowReverseButton = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"FlashOrderBox_ShowReverseButton", "1", user_setting_file, "utf-8", 1024);
            FlashOrderBox_ShowAutoChasing = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_ShowAutoChasing", "1").ToString();
            FlashOrderBox_ShowATMStrategy = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_ShowATMStrategy", "1").ToString();

            FlashOrderBox_AutoCenterPrice = I4Framework.Func.GetAppCommonProperty(@"FlashOrderBox_AutoCenterPrice", "1").ToString();
            FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid", "0", user_setting_file, "utf-8", 1024);

            // Always enabled here, overriding the field default regardless of any stored setting.
            FlashOrderBox_ShowGroupAccountSetting = "1";

            CheckTradeCost = TCoreAPI.Util.ReadString(@"FlashOrderBox", @"CheckTradeCost", "0", user_setting_file, "utf-8", 1024);

            //修改行情自动滚动按钮样式
            if (FlashOrderBox_AutoCenterPrice == "1")
            {
                btn_autoCenter.Style = FindResource("AutoCenterButtonStyle_On") as Style;
            }
            else
            {
                btn_autoCenter.Style = FindResource("AutoCenterButtonStyle_Off") as Style;
            }

            //显示隐藏业务配置
            UpdateFunctionVisibilityBySetting();

            close_timer.Tick += Close_timer_Tick;

            // The menu is built empty; its content is managed by the Opened and Closed handlers
            // attached in CreateContextMenu.
            grid_main.ContextMenu = CreateContextMenu();

            //注册绑定 列是否显示事件

            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_ColumnVisible");

            //注册绑定 列推拽事件
            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_ColumnOrder");

            //注册事件 !!! 如果是更新属性 则需要注册到控件实例中
            //订阅检查 交易成本结果
            I4Framework.Func.RegisterMessage(this, "CheckTradeCostResult");

            //注册快速下单同步参数
            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_SyncOrderQty");

            //注册切换价差组合合约是否弹窗 复位
            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_ChangeSpreadShowOrderConfirmWindow");

            //注册切换非价差组合合约  防止刷新下单框后 设置匹配不上
            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_ChangeShowOrderConfirmWindow");

            //注册改价改单 是否自动转为新单  防止刷新下单框后 设置匹配不上
            I4Framework.Func.RegisterMessage(this, "FlashOrderBox_ReplaceChangePriceToNewOrder");

            // Applies recorded grid visibility, and RestoreColumnSetting then reapplies the saved
            // column settings.
            ChangeGridVisibleByRecord();

            //恢复对应的设置
            RestoreColumnSetting();

            // Without the "FlashScalping" permission set to "1", the fourth ATM column (index 3)
            // is set to zero width and its button is collapsed. This hides the fourth ATM option.
            if (_gobalSetting.GetWidgetPermission("FlashScalping") != "1")
            {
                grid_atm_strategy.ColumnDefinitions[3].Width = new GridLength(0);
                tBtn_atm4.Visibility = Visibility.Collapsed;
            }

            // Reads the culture-specific widget_menu.txt. Each line is split at commas, with the
            // first field as key and the second as display name. For example "A,B,C" stores
            // dict_widget_name["A"] = "B", and the third field is ignored. Lines without a comma
            // are skipped, and a later line with the same key overwrites an earlier one. A missing
            // file leaves the dictionary empty.
            try
            {
                //中英文界面配置  widget_menu.txt
                string filePathMenu = I4Framework.Prop.AppCulturePath + "widget_menu.txt";

                if (File.Exists(filePathMenu))
                {
                    using (StreamReader sr = new StreamReader(filePathMenu))
                    {
                        string strTemp = null;
                        while ((strTemp = sr.ReadLine()) != null)
                        {
                            string[] text = strTemp.Split(new char[1] { ',' });

                            if (text.Length > 1)
                            {
                                dict_widget_name[text[0]] = text[1];
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            // Each label uses the resource text when present, otherwise the given Chinese default.
            btn_lockNet.Content = I4Framework.Func.GetResource("FlashOrderBox.LockNet", "锁净仓").ToString();
            text_checkingTradeCost.Text = I4Framework.Func.GetResource("FlashOrderBox.CheckingTradeCost", "正在检查交易成本...").ToString();
            comboBoxItem_spread_auto.Content = I4Framework.Func.GetResource("FlashOrderBox.Auto", "自动(优先平今)").ToString();
            text_Copy.Text = I4Framework.Func.GetResource("FlashOrderBox.Copy", "份数").ToString();
            text_Multiple.Text = I4Framework.Func.GetResource("FlashOrderBox.Multiple", "倍数").ToString();
            btn_CopyMultiple.Content = I4Framework.Func.GetResource("FlashOrderBox.Copy", "份数").ToString();
            btn_CopyMultiple.ToolTip = I4Framework.Func.GetResource("FlashOrderBox.ClickToSwitchCopyMultiple", "点击切换 份数/倍数").ToString();
            text_lock.Text = I4Framework.Func.GetResource("FlashOrderBox.LockOrder", "禁止点击下单").ToString();
            col_profitByDate.Header = I4Framework.Func.GetResource("FlashOrderBox.FloatProfitByDate", "逐日盈亏").ToString();
            col_profitByTrade.Header = I4Framework.Func.GetResource("FlashOrderBox.FloatProfitByTrade", "逐笔盈亏").ToString();
            col_openPrice.Header = I4Framework.Func.GetResource("FlashOrderBox.OpenPrice", "开仓均价").ToString();
            btn_lock.ToolTip = I4Framework.Func.GetResource("FlashOrderBox.LockUnlockClickOrder", "锁定/解锁点击下单").ToString();
            btn_autoCenter.ToolTip = I4Framework.Func.GetResource("FlashOrderBox.AutoCenterPrice", "价格自动置中").ToString();
            btn_panel.ToolTip = I4Framework.Func.GetResource("FlashOrderBox.HideShowSidePanel", "隐藏/显示侧边工具").ToString();
            btn_syncQty.Content = I4Framework.Func.GetResource("FlashOrderBox.SyncQty", "同步").ToString();
            text_spreadComb.Text = I4Framework.Func.GetResource("FlashOrderBox.SpreadCombo", "价差组合").ToString();

            checkBox_FilterPositionReportByAccount.Content = I4Framework.Func.GetResource("FlashOrderBox.FilterPositionReportByAccount", "过滤持仓和委托").ToString();



            comboBoxItem_spread_closeYesterdayThenOpen.Content = I4Framework.Func.GetResource("FlashOrderBox.CloseYesterdayThenOpen", "优先平昨再开今").ToString();
            comboBoxItem_spread_userDefine.Content = I4Framework.Func.GetResource("FlashOrderBox.UserDefine", "自定义").ToString();
            text_spread_pnl2.Text = I4Framework.Func.GetResource("FlashOrderBox.Pnl2", "逐笔浮盈").ToString();
            col_accountName.Header = I4Framework.Func.GetResource("FlashOrderBox.GroupAccount.AccountName", "名称").ToString();

            // In the dark theme, the change-quantity button switches to the "BlackButton" style.
            if (AppExtendedResources == "Dark")
            {
                btn_changeQty.Style = I4Framework.Func.GetResource("BlackButton", null) as Style;
            }
        }

        /// <summary>
        /// 获取账号的委托数量
        /// </summary>
        public void GetAccountOrderQty()
        {
            // Each matching sub-account is encoded as "broker|account|qtyOrMultiplier|4|true", and
            // the entries are joined with "~" into SubAcctOrdData.
            List<string> list_temp = new List<string>();

            foreach (SubAccount item in m_tradingAccount.SubAccounts)
            {
                // A sub-account qualifies when its AccountType contains the letter matching the
                // symbol prefix: S for "TC.S.", F for "TC.F.", O for "TC.O.". A type such as "SF"
                // therefore qualifies for both stock and futures symbols. A symbol with any other
                // prefix produces an empty list.
                if ((item.AccountType.Contains("S") && Symbol.StartsWith("TC.S.")) ||
                    (item.AccountType.Contains("F") && Symbol.StartsWith("TC.F.")) ||
                    (item.AccountType.Contains("O") && Symbol.StartsWith("TC.O.")))
                {
                    list_temp.Add($"{item.BrokerId}|{item.AccountId}|{item.QtyOrMultiplier}|4|true");
                }
            }

            // The entered quantity can be negative. Only its absolute value is sent; its sign is
            // reapplied to the returned multiples below.
            int nOrderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;

            JObject jArg = new JObject
            {
                ["BrokerID"] = m_tradingAccount.BrokerId,
                ["Account"] = m_tradingAccount.AccountId,
                ["Symbol"] = Symbol,
                ["SubAcctOrdData"] = string.Join("~", list_temp)
            };
            jArg["OrderQty"] = Math.Abs(nOrderQty).ToString();

            object ret_data = "";
            string msg = jArg.ToString(Formatting.None);
            commonLogs.Debug(this, "[GetAccountOrderQty] DoSomething 10 1 " + msg);
            // The reply comes back through ret_data as a JSON array of objects, each carrying
            // BrokerID, Account and Multiple.
            TradeAPI.DoSomething(10, 1, msg, ref ret_data);
            commonLogs.Debug(this, "[GetAccountOrderQty] DoSomething ret= " + ret_data);
            try
            {
                if (ret_data != null && !string.IsNullOrEmpty(ret_data.ToString()))
                {
                    // If the reply is not a JSON array, jArray is null. The next line then throws,
                    // and the catch block logs the error, so no account is updated.
                    JArray jArray = JsonConvert.DeserializeObject(ret_data.ToString()) as JArray;
                    // An empty reply resets every account's OrderQty to 0. A non-empty reply
                    // updates only the accounts it names, and the others keep their previous
                    // quantities.
                    if (jArray.Count == 0)
                    {
                        foreach (AccountData account in accountDatas)
                        {
                            account.OrderQty = 0;
                        }
                    }
                    foreach (JObject jObj in jArray)
                    {
                        string brokerId = jObj["BrokerID"].ToString();
                        string account = jObj["Account"].ToString();

                        int nMultiple;
                        // Items whose Multiple does not parse as an integer are skipped, leaving
                        // that account's quantity unchanged.
                        if (Int32.TryParse(jObj["Multiple"].ToString(), out nMultiple))
                        {
                            int v = nMultiple;
                            // The sign follows the entered quantity. With nOrderQty -3 and
                            // Multiple 2, v is -2. With nOrderQty 0 the else branch also gives -2.
                            if (nOrderQty > 0)
                            {
                                v = nMultiple;
                            }
                            else
                            {
                                v = -nMultiple;
                            }

                            //清理
                            foreach (AccountData item in accountDatas)
                            {
                                if (item.BrokerID == brokerId && item.Account == account)
                                {
                                    item.OrderQty = 0;
                                }
                            }

                            foreach (AccountData item in accountDatas)
                            {
                                if (item.BrokerID == brokerId && item.Account == account)
                                {
                                    item.OrderQty = v;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                commonLogs.Error(this, exception);
            }
        }

        /// <summary>
        /// 创建菜单  
        /// 
        /// 设置项菜单也用动态菜单的方式
        /// </summary>
        /// <returns></returns>
        private ContextMenu CreateContextMenu()
        {
            // Starts with no items; Menu_Opened and Menu_Closed handle what the menu shows each
            // time it is used.
            ContextMenu cm = new ContextMenu();
            cm.Opened += Menu_Opened;
            cm.Closed += Menu_Closed;
            return cm;
        }

        /// <summary>
        /// 菜单关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_Closed(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as ContextMenu).Items.Clear();
                SetSettingItem();
            }
            catch (Exception exception)
            {
                commonLogs.Error(this, exception);
            }
        }

        #endregion
    }
}
