/*
 * Hosts an option quote sheet widget for one option class. The constructor binds a view model to
 * the control and its child panels, subscribes to quote, Greeks, topic, position, working-order,
 * account and symbol-info events, and registers framework message groups. Symbol-info updates run
 * on a new background thread: it resolves the class, refreshes the per-class dropdown indexes and
 * the default account mask, and rebuilds the symbol tables only when the sorted symbol list has
 * changed. Framework messages tagged with the current "exchange,class" code reload the settings
 * and alerts for that class. Most of the state is a set of public dictionaries keyed by symbol,
 * month or account, which other classes in the module use directly.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using OptionQuoteSheets;
using OptionQuoteSheets.ViewModels;
using Predefine.Interfaces.Infrastructure.Config;
using OptionSheets;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using I4Framework;
using static TCoreAPI.Util;

namespace OptionSheets.Views
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Created in the constructor with its view field pointing back at this control. It is the
        /// DataContext for the control, the account combo box, the lock-account grid and the gamma
        /// type combo box.
        /// </summary>
        public OptionQuoteSheets.ViewModels.MainControlViewModel viewModel;

        /// <summary>
        /// Taken from the module's shared CommonLogs when the control is constructed. It is used
        /// for both debug tracing and exception logging.
        /// </summary>
        readonly Puzzle.Interfaces.Infrastructure.ICommonLogs logger = OptionQuoteSheetsModule.CommonLogs;

        /// <summary>
        /// A ConcurrentDictionary lets threads read and write it at the same time without extra
        /// locking. The long-valued tables further down are plain dictionaries.
        /// </summary>
        public ConcurrentDictionary<string, long> dict_symbol_tradingPrice = new ConcurrentDictionary<string, long>();
        const string NoSymbolString = "Select Symbol";
        /// <summary>
        /// Read by the ShowBidAskVolume setter to decide whether a quote subscription still has to
        /// be made before volumes can be shown.
        /// </summary>
        bool isSubedQuote = false;
        bool isSubedGreeks = false;
        ReaderWriterLockSlim subSymbolReaderWriterLockSlim = new ReaderWriterLockSlim();
        System.Threading.Timer subSymbolTimer;
        /// <summary>
        /// Stays null until SymbolInfoService_SymbolInfoUpdate resolves a class. Framework messages
        /// build the "exchange,class" code from it to check whether a message applies to this
        /// control.
        /// </summary>
        public ClassTypeInfo m_classTypeInfo;
        public string m_query_key = "";
        private AlertSettingData alertSettingData;
        /// <summary>
        /// The alert tables are filled when alert settings are read. After ReadAlertSetting,
        /// OnFrameworkMessageEx calls ResetIVAlert, ResetVolumeAlert and ResetBreakPriceAlert.
        /// </summary>
        public Dictionary<string, decimal> dict_alert_iv_up = new();
        public Dictionary<string, decimal> dict_alert_iv_down = new();
        public Dictionary<string, int> dict_alert_volume = new();
        public Dictionary<string, int> dict_alert_break_price_tick = new();
        public Dictionary<string, decimal> dict_alert_break_price_percent = new();

        /// <summary>
        /// 商品程式碼 , 商品報價
        /// </summary>
        public ConcurrentDictionary<string, ObservableCollection<QuoteTableData>> dict_quoteTableDatas = new();
        /// <summary>
        /// 價平商品
        /// </summary>
        public List<string> list_buy_symbol = new();
        /// <summary>
        /// 價平商品
        /// </summary>
        public List<string> list_sell_symbol = new();
        /// <summary>
        /// 所有現貨商品
        /// </summary>
        List<string> list_underlying = new();
        List<string> list_underlyingF = new();
        /// <summary>
        /// Cleared together with the other symbol tables when the symbol list changes, before
        /// GetSymbolClassifications rebuilds them.
        /// </summary>
        Dictionary<string, string> dict_month_underlying = new();
        Dictionary<string, string> dict_month_underlyingF = new();
        /// <summary>
        /// 現貨 -> 最小跳動點
        /// </summary>
        public Dictionary<string, string> m_dicUnderlying_TickSize = new();
        /// <summary>
        /// The services are injected through the constructor and kept readonly. The constructor
        /// subscribes to the service events right after storing them.
        /// </summary>
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService quoteService;
        private readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService orderService;
        private readonly Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService;
        private readonly Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore;
        /// <summary>
        /// Static, so every instance of this control shares one value. Each constructor call
        /// overwrites it with its own argument.
        /// </summary>
        public static IGobalSetting gobalSetting;
        public UserControlQuoteTable m_quoteTable;
        public string HotMonth = "";
        public Dictionary<string, string> dict_month_enddate = new();
        public Dictionary<string, string> dict_symbol_month = new();
        public Dictionary<string, string> dict_month_TradingDate = new();
        /// <summary>
        /// Kept as a string, not a bool. The constructor reloads it from the app property
        /// "OptionSheet_isVertical" and falls back to "0".
        /// </summary>
        public string IsVertical = "0";

        string defaultTitle = "Select Product";
        public Dictionary<string, int> dict_month_atm_index = new();
        public Dictionary<string, int> dict_month_atm_index1 = new();
        public Dictionary<string, decimal> dict_month_atm_price = new();
        public Dictionary<string, decimal> dict_month_atm_price1 = new();
        public Dictionary<string, decimal> dict_month_atm_price2 = new();
        private string m_broker = "";
        private string m_account = "";
        bool needJumpToATM = true;
        public int PriceType = 1;
        string m_symbol = "";
        public Dictionary<string, List<DataGridForVertical>> dic_Month2DGFV = new();
        public Dictionary<string, List<string>> dic_Month2ATM = new();
        public Dictionary<string, decimal> dict_MonthNStrike2iv = new();
        public List<decimal> list_strike_checkBox = new();
        public List<decimal> list_strike_show1 = new();
        public List<decimal> list_strike_show2 = new();
        public List<decimal> list_strike = new();
        public Dictionary<string, decimal> dict_strikeString_to_strikeDecimal = new();
        public List<string> list_sub_symbol = new();
        public List<string> list_month = new();
        public List<string> list_month_show = new();
        Dictionary<string, List<decimal>> dict_month_strke = new();

        /// <summary>
        /// 是否有交易價格調整幣別設置
        /// </summary>
        public string m_SetPRIADJ = "";
        public Dictionary<decimal, string> strike_strikePrice_map = new Dictionary<decimal, string>();
        public Dictionary<decimal, string> strike_strikePrice_map2 = new Dictionary<decimal, string>();
        /// <summary>
        /// key = 商品 , value = strike_PRIADJ。
        /// </summary>
        public Dictionary<string, string> dict_month_strike_productType = new Dictionary<string, string>();
        /// <summary>
        /// Holds the comma-joined, sorted symbol keys from the last check. It starts empty, so a
        /// class with no symbols also produces "" and counts as unchanged.
        /// </summary>
        public string old_SymbolList = "";
        object lockObj = new object();

        /// <summary>
        /// 過濾 Account未設定Market Data权限 , 不会發送行情的帳戶
        /// </summary>
        public List<string> list_filter_account = new();
        /// <summary>
        /// Read from user_setting in the "OptionQuoteSheets" section, under a key built from the
        /// exchange and class codes. It defaults to "" and is read with a 1024 buffer.
        /// </summary>
        public string m_accMask = "";
        /// <summary>
        /// Used together with m_ClassTypeInfo_code to resolve the class while m_classTypeInfo is
        /// still null. The lookup is skipped if either code is empty.
        /// </summary>
        private string m_ExchangeInfo_code = "";
        private string m_ClassTypeInfo_code = "";
        bool isFirstLoaded = true;
        bool isUnloaded = false;

        /// <summary>
        /// Backing field for ShowBidAskVolume. A value of 1 means volumes are shown.
        /// </summary>
        private int showBidAskVolume;
        private bool quoteReceived;
        public TradingAccount SelectTradingAccount;
        /// <summary>
        /// While true, MainControl_PreviewKeyDown returns at once so keys reach the focused input.
        /// </summary>
        public bool inInputFocus;
        public SettingWindow settingWin;
        public GeneralSetting generalSetting;
        public AlertSetting alertSetting;
        public bool b_click_ComboBox_account;

        /// <summary>
        /// The setter does nothing when the value is unchanged. Setting it to 1 shows volumes at
        /// once if quotes are already subscribed, and otherwise calls SubQuote first. Any other
        /// value calls DoShowBidAskVolume directly. For example, going from 0 to 1 with
        /// isSubedQuote false calls SubQuote, while going from 1 to 0 calls DoShowBidAskVolume.
        /// </summary>
        public int ShowBidAskVolume
        {
            get { return showBidAskVolume; }
            set
            {
                if (showBidAskVolume == value) return;
                showBidAskVolume = value;

                if (showBidAskVolume == 1)
                {
                    if (isSubedQuote)
                    {
                        DoShowBidAskVolume();
                    }
                    else
                    {
                        SubQuote();
                    }
                }
                else
                {
                    DoShowBidAskVolume();
                }
            }
        }

        /// <summary>
        /// 用來記憶所有Option的Delta加總
        /// key = exch + "/" + month + "/" +ACC
        /// </summary>
        public Dictionary<string, long> dict_delta_long = new();

        /// <summary>
        /// 用來記憶所有Option的Gamma加總
        /// </summary>
        public Dictionary<string, long> dict_gamma_long = new();

        /// <summary>
        /// 用來記憶所有Option的Vega加總
        /// </summary>
        public Dictionary<string, long> dict_vega_long = new();

        /// <summary>
        /// 用來記憶所有Option的Vanna加總
        /// </summary>
        public Dictionary<string, long> dict_vanna_long = new();

        /// <summary>
        /// 用來記憶所有Option的Vomma加總
        /// </summary>
        public Dictionary<string, long> dict_vomma_long = new();

        /// <summary>
        /// 用來記憶所有Option的speed加總
        /// </summary>
        public Dictionary<string, long> dict_speed_long = new();

        public Dictionary<string, string> dict_mid = new();
        public Dictionary<string, string> dict_BIVChange = new();
        public Dictionary<string, string> dict_SIVChange = new();

        /// <summary>
        /// Bid and ask keep one string per key. The volume and IV tables below keep a list of
        /// strings per key.
        /// </summary>
        public Dictionary<string, string> dict_bid = new();
        public Dictionary<string, string> dict_ask = new();
        public Dictionary<string, List<string>> dict_bidVolume = new();
        public Dictionary<string, List<string>> dict_askVolume = new();
        public Dictionary<string, List<string>> dict_BIV = new();
        public Dictionary<string, List<string>> dict_SIV = new();
        public Dictionary<string, string> dict_EvaVol = new();
        public Dictionary<string, string> dict_Gamma = new();
        public Dictionary<string, string> dict_Gamma_Ori = new();
        public Dictionary<string, string> dict_Theta = new();
        public Dictionary<string, string> dict_Vega = new();
        public Dictionary<string, string> dict_Charm = new();
        public Dictionary<string, string> dict_Vanna = new();
        public Dictionary<string, string> dict_Vanna_Ori = new();
        public Dictionary<string, string> dict_Vomma = new();
        public Dictionary<string, string> dict_Vomma_Ori = new();
        public Dictionary<string, string> dict_Speed_Ori = new();
        public Dictionary<string, string> dict_DGamma = new();
        public Dictionary<string, string> dict_DVanna = new();
        public Dictionary<string, string> dict_DVomma = new();
        public Dictionary<string, string> dict_DSpeed = new();
        public Dictionary<string, string> dict_Speed = new();
        public Dictionary<string, string> dict_Zomma = new();
        /// <summary>
        /// Long-valued price tables kept apart from the concurrent dict_symbol_tradingPrice above.
        /// These are plain dictionaries.
        /// </summary>
        public Dictionary<string, long> dict_tradingPrice_long = new();
        public Dictionary<string, long> dict_settlementPrice_long = new();
        public Dictionary<string, long> dict_upperLimitPrice_long = new();
        public Dictionary<string, long> dict_lowerLimitPrice_long = new();
        public Dictionary<string, long> dict_referencePrice_long = new();
        public Dictionary<string, long> dict_opt_breakPrice_long = new();
        public Dictionary<string, long> dict_opt_tradingPrice_long = new();
        public Dictionary<string, decimal> dict_iv = new();
        public Dictionary<string, decimal> dict_b_iv = new();
        public Dictionary<string, decimal> dict_s_iv = new();
        public Dictionary<string, int> dict_tradQuantity = new();

        /// <summary>
        /// 记录重制IV
        /// key= symbol
        /// value= iv数值
        /// </summary>
        public Dictionary<string, decimal> dict_reset_iv = new();
        public Dictionary<string, string> dict_btv = new();
        public Dictionary<string, string> dict_stv = new();
        public Dictionary<string, string> dict_biv = new();
        public Dictionary<string, string> dict_siv = new();

        /// <summary>
        /// 記錄多個帳戶的持倉 key = 帳戶:商品 , value = { 商品 , Qty單數 }
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_buy = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 記錄多個帳戶的持倉 key = 帳戶:商品 , value = { 商品 , Qty單數 }
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_sell = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 當日開倉
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today_buy = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 當日開倉
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today_sell = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 當日庫存 (綜合買開倉 - 賣開倉)
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today_net = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 當日庫存 (綜合買開倉 - 賣開倉)
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// key = account:symbol , value = { symbol : qty } , 改為 整合後的 變數
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Sell-side counterpart of dict_workingBuyQty, using the same key shape of account:symbol
        /// mapping to a symbol-to-quantity table.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();



        /// <summary>
        /// A non-generic Queue, so its items are stored as object.
        /// </summary>
        Queue calc_greeks_queue = new Queue();

        /// <summary>
        /// Queues of symbol strings to be processed, alongside the Greeks, user-Greeks and ATM
        /// workers declared next.
        /// </summary>
        private ConcurrentQueue<string> queue_calcUserGreeks = new ConcurrentQueue<string>();

        private Worker_Greeks worker_greeks;
        private Worker_UserGreeks worker_UserGreeks;
        private Worker_ATM worker_atm;
        private ConcurrentQueue<string> queue_atm_symbol = new ConcurrentQueue<string>();
        private bool isResetIV = false;
        //記錄最後選擇選項
        public int m_index = -1;

        /// <summary>
        /// Per-month day counts, keyed by month string.
        /// </summary>
        Dictionary<string, int> dict_month_CalendarDays = new Dictionary<string, int>();
        Dictionary<string, int> dict_month_TDate = new Dictionary<string, int>();
        List<string> list_sub_symbol_temp = new List<string>();
        System.Threading.Timer unSubSymbolTimer;
        List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Starts at 3. Its use is not visible in this file.
        /// </summary>
        int m_count = 3;
        bool m_showATM = false;

        /// <summary>
        /// Builds the control in a fixed order. The view model is created and bound before settings
        /// are read, because those reads set view model properties. Services are stored and their
        /// events subscribed before OnAccountUpdate is called once by hand, so account state is
        /// loaded without waiting for the first event. Message groups are then registered and the
        /// wing model tab is dropped when permission is missing.
        /// </summary>
        public MainControl(Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService quoteService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService orderService, Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService, Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore, IGobalSetting GobalSetting) : base()
        {
            // Must run first, because uc1 and uc2 do not exist until the XAML is loaded.
            InitializeComponent();

            viewModel = new OptionQuoteSheets.ViewModels.MainControlViewModel();
            viewModel.view = this;
            this.DataContext = viewModel;
            uc1.comboBox_account.DataContext = viewModel;
            uc1.grid_lock_account.DataContext = viewModel;
            uc2.comboBox_gammaType.DataContext = viewModel;
            viewModel.GammaTypeIndex = 0;

            // Per-class settings are read only when UserSetting.ini exists under the app root.
            // Without that file, the PRIADJ price option is hidden.
            if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + "UserSetting.ini"))
            {
                GetShowSetPRIADJByClassType();//是否有交易價格調整幣別設置

                //該市場前的bid/ask volume顯示設置
                GetShowBidAskVolumeByClassType();
            }
            else
            {
                viewModel.ShowSetPRIADJ = false;
            }

            this.quoteService = quoteService;
            // Quote, topic and Greeks events feed the sheet. The three TopicSub calls then
            // subscribe to setting-change topics that arrive through OnSetTopic.
            this.quoteService.OnQuoteData += QuoteAPI_OnQuoteData;
            this.quoteService.OnSetTopic += QuoteAPI_OnSetTopic;
            this.quoteService.OnGreeksData += QuoteAPI_OnGreeksData;
            this.quoteService.TopicSub("App_UpdateGreeksSetting");
            this.quoteService.TopicSub("App_UpdateGreeksSetting2");
            this.quoteService.TopicSub("sliced_setting_change");

            this.orderService = orderService;
            this.orderService.OnPosition += OrderAPI_OnPosition;
            this.orderService.OnWorgingOrderQty += OnWorgingOrderQty;
            this.orderService.OnPositionRemove += OrderAPI_OnPositionRemove;
            this.orderService.OnAccountUpdate += OnAccountUpdate;
            // Called directly once so the account list is filled at construction, not only on the
            // next account update event.
            this.OnAccountUpdate();

            this.symbolInfoService = symbolInfoService;
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            this.configStore = configStore;
            gobalSetting = GobalSetting;

            IsVertical = I4Framework.Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();
            // Keeps the base widget's EventPlatformFactory in a field for later use.
            eventPlatformFactory = base.EventPlatformFactory;

            // These five group names are the exact strings OnFrameworkMessageEx compares Group
            // against. Renaming one here without renaming it there would stop that message from
            // being handled.
            I4Framework.Func.RegisterMessage(this, "OptionQuoteSheets_UpdateShowSetPRIADJ", false);
            I4Framework.Func.RegisterMessage(this, "OptionQuoteSheets_UpdateShowBidAskVolume", false);
            I4Framework.Func.RegisterMessage(this, "OptionQuoteSheets_UpdateAlertSetting", false);
            I4Framework.Func.RegisterMessage(this, "OptionQuoteSheets_UpdateLockAccount", false);
            I4Framework.Func.RegisterMessage(this, "OptionQuoteSheets_ChangeColumnShowHide", false);
            PreviewKeyDown += MainControl_PreviewKeyDown;

            // Gives the quote table a back-reference to this control and keeps a shortcut to it in
            // m_quoteTable.
            uc2.quoteTable.MainControl = this;
            m_quoteTable = uc2.quoteTable;

            // The wing model tab stays only when the "EvaVol" widget permission is exactly "1" and
            // HasTG is true. Failing either condition removes the tab.
            if (gobalSetting.GetWidgetPermission("EvaVol") != "1" || !gobalSetting.HasTG)
            {
                uc2.tabControl.Items.Remove(uc2.tabItem_wingModel);
            }
        }

        /// <summary>
        /// Unless an input has focus, every key is marked handled, so no key event routes past this
        /// control. Return also places a new order through uc1, but only when quick order is
        /// checked.
        /// </summary>
        private void MainControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (inInputFocus) return;
            if (e.Key == Key.Return)
            {
                if (uc1.checkBox_quickOrder.IsChecked.Value)
                {
                    uc1.btn_newOrder_Click(null, null);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Dispatches on the Group string. The first three groups act only when MsgData equals the
        /// current class code pair, for example "EXCH,CLS" for exchange EXCH and class CLS.
        /// Lock-account messages match on the hash code of the MDI window. Column show/hide
        /// messages apply whatever the class.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OptionQuoteSheets_UpdateShowSetPRIADJ")
            {
                if (m_classTypeInfo != null && MsgData.ToString() == m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code)
                {
                    GetShowSetPRIADJByClassType();//是否有交易價格調整幣別設置
                    // Reloads the PRIADJ flag first and then refreshes the displayed prices,
                    // passing null.
                    ShowHideSetPRIADJPrice(null);
                }
            }
            else if (Group.ToString() == "OptionQuoteSheets_UpdateShowBidAskVolume")
            {
                if (m_classTypeInfo != null && MsgData.ToString() == m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code)
                {
                    GetShowBidAskVolumeByClassType();//該市場前的bid/ask volume顯示設置
                }
            }
            else if (Group.ToString() == "OptionQuoteSheets_UpdateAlertSetting")
            {
                if (m_classTypeInfo != null && MsgData.ToString() == m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code)
                {
                    // Alert settings are reread for this exchange and class. Then all three alert
                    // kinds are reset with an empty argument, so thresholds from the previous
                    // settings do not linger.
                    string exchangeInfoCode = m_classTypeInfo.ExchangeInfo.Code;
                    string classTypeInfoCode = m_classTypeInfo.Code;
                    ReadAlertSetting(exchangeInfoCode, classTypeInfoCode);
                    ResetIVAlert("");
                    ResetVolumeAlert("");
                    ResetBreakPriceAlert("");
                }
            }
            else if (Group.ToString() == "OptionQuoteSheets_UpdateLockAccount")
            {
                if (MdiWindow != null)
                {
                    // Applies only when the message carries this control's window hash code and
                    // dict_mdiWindow_isLockAccount has an entry for that window.
                    if (MsgData.ToString() == MdiWindow.GetHashCode().ToString()
                        && dict_mdiWindow_isLockAccount.TryGetValue(MdiWindow.GetHashCode(), out bool isLock))
                    {
                        viewModel.IsLockAccount = isLock;
                    }
                }
            }
            else if (Group.ToString() == "OptionQuoteSheets_ChangeColumnShowHide")
            {
                uc2.ModifyColumnSetting();
            }
        }

        /// <summary>
        /// Each call starts a new thread, so the caller is not blocked and any exception is logged
        /// instead of thrown. If no class is resolved yet, the class is looked up from the stored
        /// codes. Otherwise it is looked up again from the current class. Either path refreshes the
        /// dropdown indexes and the account mask, then rebuilds the tables only when the symbol
        /// list changed.
        /// </summary>
        public void SymbolInfoService_SymbolInfoUpdate()
        {
            new Thread(() =>
            {
                try
                {
                    logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] start");

                    //當視窗剛打開時 (targeting & private 視窗)
                    if (m_classTypeInfo == null)
                    {
                        if (!string.IsNullOrEmpty(m_ExchangeInfo_code) && !string.IsNullOrEmpty(m_ClassTypeInfo_code))
                        {
                            // Only option-type class info is requested. A null result leaves
                            // m_classTypeInfo null, so the next update tries again.
                            var classTypeInfo = symbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, SymbolType.Option.ToString());
                            if (classTypeInfo != null)
                            {
                                m_classTypeInfo = classTypeInfo;

                                //初始化 gamma type 的下拉框
                                SetGammaTypeIndex(m_classTypeInfo);
                                SetVannaTypeIndex(m_classTypeInfo);
                                SetDGammaTypeIndex(m_classTypeInfo);
                                SetDVannaTypeIndex(m_classTypeInfo);
                                SetDSpeedTypeIndex(m_classTypeInfo);
                                if (m_classTypeInfo != null)
                                {
                                    // For exchange EXCH and class CLS, this builds the key
                                    // "DefaultAccount_EXCH_CLS".
                                    var key = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
                                    m_accMask = TCoreAPI.Util.ReadString("OptionQuoteSheets", key, "", user_setting, "utf-8", 1024);
                                }

                                //是否有交易價格調整幣別設置
                                GetShowSetPRIADJByClassType();
                                GetShowBidAskVolumeByClassType();

                                // CheckIfSymbolListIsChanged also stores the new list. A second
                                // call with the same symbols therefore returns false and skips the
                                // rebuild.
                                if (CheckIfSymbolListIsChanged())
                                {
                                    logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] start GetSymbolClassifications 1");
                                    GetSymbolClassifications(m_classTypeInfo);
                                }
                            }
                        }
                    }
                    //當視窗已開啟時 (targeting & private 視窗)
                    else if (!string.IsNullOrEmpty(m_classTypeInfo.ExchangeInfo.Code) && !string.IsNullOrEmpty(m_classTypeInfo.Code))
                    {
                        var classTypeInfo = symbolInfoService.GetClassTypeInfo(m_classTypeInfo.ExchangeInfo.Code, m_classTypeInfo.Code, SymbolType.Option.ToString());
                        if (classTypeInfo != null)
                        {
                            logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] ..........1");
                            m_classTypeInfo = classTypeInfo;

                            //初始化 gamma type 的下拉框
                            SetGammaTypeIndex(m_classTypeInfo);
                            SetVannaTypeIndex(m_classTypeInfo);
                            SetDGammaTypeIndex(m_classTypeInfo);
                            SetDVannaTypeIndex(m_classTypeInfo);
                            SetDSpeedTypeIndex(m_classTypeInfo);
                            if (m_classTypeInfo != null)
                            {
                                var key = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
                                m_accMask = TCoreAPI.Util.ReadString("OptionQuoteSheets", key, "", user_setting, "utf-8", 1024);
                            }

                            if (CheckIfSymbolListIsChanged())
                            {
                                logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] ..........2");
                                // The old tables are cleared before the rebuild so entries for
                                // symbols no longer in the class do not survive.
                                dict_quoteTableDatas.Clear();
                                dict_month_underlying.Clear();
                                dict_month_enddate.Clear();
                                dict_symbol_month.Clear();
                                list_buy_symbol.Clear();
                                list_sell_symbol.Clear();
                                list_underlying.Clear();
                                list_underlyingF.Clear();
                                m_dicUnderlying_TickSize.Clear();

                                // BeginInvoke only queues this block on the UI thread. It is not
                                // guaranteed to finish before GetSymbolClassifications starts on
                                // this thread.
                                Dispatcher.BeginInvoke((ThreadStart)delegate
                                    {
                                        logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] ..........2-1");
                                        try
                                        {
                                            // The grid is scrolled to its first row and then
                                            // detached. If the grid has no rows, Items[0] throws
                                            // and the empty catch skips the remaining steps, so
                                            // ItemsSource and the selected tab stay as they are.
                                            var firstItem = m_quoteTable.dataGrid.Items[0];
                                            var column = m_quoteTable.dataGrid.Columns[1];
                                            m_quoteTable.dataGrid.ScrollIntoView(firstItem, column);
                                            var quoteTableData = (m_quoteTable.dataGrid.Items[0] as QuoteTableData);
                                            m_quoteTable.dataGrid.ScrollToCenterOfView(quoteTableData);
                                            m_quoteTable.dataGrid.ItemsSource = null;
                                            uc2.tabControl.SelectedIndex = 0;
                                        }
                                        catch (Exception)
                                        { }

                                        logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] ..........2-2");
                                    });

                                logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] start GetSymbolClassifications 2");
                                GetSymbolClassifications(m_classTypeInfo);
                            }
                            logger.Debug(this, "[SymbolInfoService_SymbolInfoUpdate] ..........3");
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(this, e);
                }
            }).Start();
        }

        /// <returns> true 有異動 , false 沒異動 </returns>
        private bool CheckIfSymbolListIsChanged()
        {
            try
            {
                string new_SymbolList = "";
                var list_symbol = m_classTypeInfo.SymbolInfoDictionary.Keys.ToList();
                list_symbol.Sort();
                foreach (var symbol in list_symbol)
                {
                    new_SymbolList += symbol + ",";
                }

                if (old_SymbolList == new_SymbolList)
                {
                    logger.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " SymbolInfoHashSet 沒有變更 --> return");
                    return false;
                }
                else
                {
                    logger.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " SymbolInfoHashSet 有變更");
                    logger.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " new_SymbolList=" + new_SymbolList);
                    logger.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " old_SymbolList=" + old_SymbolList);
                    old_SymbolList = new_SymbolList;
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error(this, e);
                return false;
            }
        }

        /// <summary>
        /// Reapplies the account filter by refreshing position data with null and then
        /// recalculating the report Greeks with an empty argument.
        /// </summary>
        public void DoFilterAccount()
        {
            UpdatePositionData(null);
            CalcReportGreeks("");
        }

        private void ClearAccountData()
        {
        }
    }
}
