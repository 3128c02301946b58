/*
 * Declares the Lite box's state: price ladder arrays and price-to-volume maps, current quote and
 * price values, account and order dictionaries, menu items, timers and Lite display flags. Most
 * fields start at fixed defaults, and a few read stored settings when the instance is created.
 * Prices are held as long values, and most price fields start at long.MinValue. Some collections
 * are concurrent, while the plain dictionaries and lists have no locking of their own.
 */
using FlashOrderBox.DataModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// The fields of FlashOrderBoxLite that its files use. The Lite box is
    /// a copy of FlashOrderBoxView, so each field is FlashOrderBoxView's declaration of the same name
    /// (its view model and report worker are the Lite ones); the Lite-only settings take the full
    /// box's defaults.
    /// </summary>
    public partial class FlashOrderBoxLite
    {
        /// <summary>The Lite box last created (its constructor sets it); ReportHelper keeps the saved order book under its symbol.</summary>
        public static FlashOrderBoxLite Singleton;
        /// <summary>
        /// Both ladders start as empty arrays, not null, so they can be looped over before any
        /// quote arrives. The volume maps are keyed by the same long prices.
        /// </summary>
        public long[] AskPrice = new long[0];
        public ConcurrentDictionary<long, int> AskPriceVolume = new ConcurrentDictionary<long, int>();
        public long[] BidPrice = new long[0];
        public ConcurrentDictionary<long, int> BidPriceVolume = new ConcurrentDictionary<long, int>();
        decimal ChangeOrderPrice;
        string CheckTradeCost = "0";
        Cursor Cursor_self = Cursors.ScrollNS;
        /// <summary>
        /// Starts unsignalled, so a wait on it blocks until something sets it.
        /// </summary>
        public ManualResetEvent Done = new ManualResetEvent(false);
        /// <summary>
        /// These three are read when the instance is created, with "1", "9pt" and "0.75pt" as the
        /// defaults.
        /// </summary>
        string EnableFlashSyncQty = I4Framework.Func.GetAppGlobalPermanentData ("EnableFlashSyncQty", "1", false);
        string FastOrderBox_DataGridFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridFontSize", "9pt").ToString();
        string FastOrderBox_DataGridMouseMoveFontSize = I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridMouseMoveFontSize", "0.75pt").ToString();
        public int IncrementQty = 1;
        int IsHOT;
        bool IsTAS = true;
        /// <summary>
        /// Also the Tag the constructor sets before any symbol is chosen.
        /// </summary>
        const string NoSymbolString = "FlashOrderBox";
        public OrderSettingViewModel OrderSetting = new OrderSettingViewModel();
        public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();
        public QuoteSummaryDataViewModel QuoteSummary = new QuoteSummaryDataViewModel("");
        public AccountDataViewModel SelectedAccount = new AccountDataViewModel();
        IEventPlatform SendStatisticsDataPlatform;
        public string SubedSymbol = "";
        bool SyncSymbol;
        int WheelScrollLine = 2;
        IGobalSetting _gobalSetting;
        public ObservableCollection<AccountDataViewModel> accountDataViewModels = new ObservableCollection<AccountDataViewModel>();
        public ObservableCollection<AccountData> accountDatas = new ObservableCollection<AccountData>();
        bool alreadyResetData;
        bool bNotYetSetPriceList = true;
        bool bOnOrder;
        bool bPriceDown;
        bool bPriceUp;
        private bool bSetScoll = true;
        bool bUnderOrder;
        /// <summary>
        /// bestAsk, bestBid and the other price fields below, such as high, low, opening and
        /// reference prices, start at long.MinValue.
        /// </summary>
        public long bestAsk = long.MinValue;
        public long bestBid = long.MinValue;
        long ask_p_max, ask_p_min, bid_p_max, bid_p_min;
        private string biv = "";
        private long centerLinePrice = long.MinValue;
        public ChangeOrderWindow changeOrderWin;
        IEventPlatform changeSymbolPlatform;
        public string changeVolumePrice = "";
        double change_offset = 50;
        private bool checkTradeCostResult = true;
        DispatcherTimer close_status_timer;
        /// <summary>
        /// Ticks every 300 ms once started, and the constructor attaches Close_timer_Tick to it.
        /// </summary>
        DispatcherTimer close_timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.3) };
        int compressLevel;
        private string delta = "";
        ConcurrentDictionary<string, int> dictPriceVol = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dictPriceVolAsk = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dictPriceVolBid = new ConcurrentDictionary<string, int>();
        Dictionary<string, decimal> dict_acc_ExcessEquity = new Dictionary<string, decimal>();
        Dictionary<decimal, List<decimal>> dict_ask_merge_price = new Dictionary<decimal, List<decimal>>();
        Dictionary<decimal, List<decimal>> dict_bid_merge_price = new Dictionary<decimal, List<decimal>>();
        Dictionary<string, Dictionary<decimal, int>> dict_oco_buy = new Dictionary<string, Dictionary<decimal, int>>();
        Dictionary<string, List<OrderData>> dict_oco_order = new Dictionary<string, List<OrderData>>();
        Dictionary<string, Dictionary<decimal, int>> dict_oco_sell = new Dictionary<string, Dictionary<decimal, int>>();
        Dictionary<String, List<String>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        Dictionary<String, List<String>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        public Dictionary<string, bool> dict_subAcc_enable = new Dictionary<string, bool>();
        public Dictionary<string, int> dict_subAcc_qty = new Dictionary<string, int>();
        /// <summary>
        /// Concurrent, as are the execution report queue and the price-volume maps, so several
        /// threads can add and read entries without extra locking.
        /// </summary>
        public ConcurrentDictionary<string, System.Threading.Timer> dict_timer = new ConcurrentDictionary<string, System.Threading.Timer>();
        public bool enableChangeBuyVolume;
        bool enableChangePrice;
        public bool enableChangeSellVolume;
        ConcurrentQueue<ExecutionReport> executionReportQueue = new ConcurrentQueue<ExecutionReport>();
        private string gamma = "";
        private long highPrice = long.MinValue;
        private int highlightdigit = 1;
        bool isColumnHeader;
        bool isDisposed;
        bool isFirstLoaded = true;
        bool isFirstPositionTrack = true;
        private bool isFirstQuote = true;
        bool isFirstSetPrice = true;
        bool isFirstTimeChangeSize = true;
        bool isLoaded;
        bool isQuoteSummaryFirstOnGreeksData = true;
        bool isQuoteSummaryFirstOnQuoteData = true;
        bool isResetData;
        MenuItem item_DoAutoCenterPriceWhenCursorInGrid;
        MenuItem item_DoNotAutoCenterPriceWhenCursorInGrid;
        MenuItem item_ShowGroupAccountSetting;
        MenuItem item_autoCenterPrice;
        public MenuItem item_showOrderConfirm = new MenuItem();
        private string iv = "";
        private long last_centerLinePrice = long.MinValue;
        LayoutSave layoutSave = new LayoutSave();
        List<object> list_menuItem = new List<object>();
        /// <summary>
        /// Readonly, so every lock taken on it uses the same object for the life of the box.
        /// </summary>
        readonly object lockObj = new object();
        public string lock_accountID = "";
        public string lock_brokerID = "";
        private long lowPrice = long.MinValue;
        int m_MarketMax, m_PriceVolMax, m_PricebyVolMax;
        public string m_account = "";
        public string m_broker = "";
        QuoteDataViewModel m_data;
        int m_flagOfBuySell;
        private double m_fontSize = 12;
        public string m_groupBrokerAcc = "";
        decimal m_price;
        int m_qty;
        string m_query_param;
        private double m_rowHeight = 21;
        string m_symbol = "";
        SymbolInfoBase m_symbolInfoBase;
        TradingAccount m_tradingAccount;
        string m_txid = "";
        ContextMenu menu_buy_market = new ContextMenu();
        ContextMenu menu_sell_market = new ContextMenu();
        private long midPrice = long.MinValue;
        private string miv = "";
        bool mouseInDataGrid;
        private long nCenterPrice = long.MinValue;
        /// <summary>
        /// Number of ladder rows the constructor creates, 13 by default.
        /// </summary>
        public int nGridDataCount = 13;
        int nGridDataCount_old;
        public int nMergeTick = 1;
        int nRpSide;
        string old_accountID = "";
        string old_brokerID = "";
        string old_symbol = "";
        string old_symbol2 = "";
        private long openingPrice = long.MinValue;
        private string preference_symbol = "";
        TradingAccount preference_tradingAccount;
        public ObservableCollection<QuoteSummaryDataViewModel> quoteSummaryDataViewModels = new ObservableCollection<QuoteSummaryDataViewModel>();
        private long referencePrice = long.MinValue;
        readonly ReportHelper reportHelper = new ReportHelper();
        private string rho = "";
        SaveQuoteData saveQuoteData = new SaveQuoteData();
        System.Threading.Timer setColumnWidthTimer_position;
        System.Threading.Timer setColumnWidthTimer_quote;
        private long simPrice = long.MinValue;
        private string siv = "";
        string strHighPrice = "";
        string strLowPrice = "";
        string strLowerLimitPrice = "";
        public string strRpWinPrice = "";
        string strUpperLimitPrice = "";
        List<ExecutionReport> tempReportList = new List<ExecutionReport>();
        SymbolInfoBase temp_symbolInfoBase;
        private string theta = "";
        string this_tag;
        /// <summary>
        /// ticksize defaults to 0.01, while m_ticksize below starts at 0.
        /// </summary>
        decimal ticksize = 0.01M;
        int tradeVolume;
        private long tradingPrice = long.MinValue;
        long m_askQuantity, m_bidQuantity, m_tradeVolume, tradingQuantity;
        string uid = "";
        string user_setting_section = "FlashOrderBox";
        private string vega = "";
        public FlashOrderBoxLiteViewModel viewModel;
        Worker_OnExecutionReportLite worker_report;
        private long yClosedPrice = long.MinValue;
        private DateTime yesterdayDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// Lite display options, all on ("1") except the option that stops centring while the
        /// cursor is in the grid ("0").
        /// </summary>
        string FlashOrderBoxLite_ShowQuoteInfo = "1";
        string FlashOrderBoxLite_ShowFlatButton = "1";
        string FlashOrderBoxLite_ShowCloseNetButton = "1";
        string FlashOrderBoxLite_ShowLockNetButton = "1";
        string FlashOrderBoxLite_ShowReverseButton = "1";
        string FlashOrderBoxLite_ShowAutoChasing = "1";
        string FlashOrderBoxLite_AutoCenterPrice = "1";
        string FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid = "0";
        string FlashOrderBoxLite_ShowGroupAccountSetting = "1";
        /// <summary>The layout string last set or saved.</summary>
        string m_setting = "";
        /// <summary>-1 means the price digit length has not been determined yet.</summary>
        int digit_len = -1;
        decimal m_ticksize;

        /// <summary>
        /// Win32 INI reader using the Unicode charset. It copies the value of key in section of
        /// filePath into retVal, up to size characters, uses defaultValue when the key is missing,
        /// and returns the number of characters copied. The overload below takes a char array in
        /// place of a StringBuilder.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] retVal, int size, string filePath);
    }
}
