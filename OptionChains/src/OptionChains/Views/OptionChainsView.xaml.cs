/*
 * Drives an option-chain user control. It resolves a product class from saved settings, a new-tab
 * parameter or an event-platform message, builds the month check boxes and month strip, and hands
 * per-month call-symbol lists to the embedded tQuoteView through SetUnderlying, with
 * targetQuoteView showing the underlying, Greeks and P&L. Fields such as list_month, ShowMonth,
 * m_lst_s and m_classTypeInfo are shared state: callers change them, then call SetMonth or
 * ResetAllData, which unsubscribes, clears tQuoteView's caches and rebuilds the month controls.
 * Framework messages keep sibling views in step, an unload timer drops subscriptions until the
 * next Loaded, and snapshot mode replays a past date.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TCoreAPI;
using InstrumentInfo = TCoreAPI.Util.InstrumentInfo;
using OptionChains.ViewModels;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Enum;
using I4Framework;
using TCQuoteAdvAPILib;

namespace OptionChains.Views
{
    /// <summary>
    /// OptionChainsView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionChainsView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget
    {
        /// <summary>
        /// Captured once when the type is initialized, so it holds whatever
        /// OptionChainsModule.CommonLogs was at that moment; a logger set on the module afterwards
        /// is not seen here.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionChains.OptionChainsModule.CommonLogs;
        /// <summary>
        /// Static brushes are created once per process from color strings and shared by every
        /// instance and by any other code that reads these public fields. The first two use an
        /// as-cast and would be null if conversion produced another brush type, while the explicit
        /// casts below throw instead.
        /// </summary>
        public static SolidColorBrush brush1 = new BrushConverter().ConvertFrom("#E8A420") as SolidColorBrush;
        public static SolidColorBrush brush2 = new BrushConverter().ConvertFrom("#009FE8") as SolidColorBrush;
        public static SolidColorBrush brush3 = (SolidColorBrush)(new BrushConverter().ConvertFrom("#CCCCCC"));
        public static SolidColorBrush brush4 = (SolidColorBrush)(new BrushConverter().ConvertFrom("SkyBlue"));

        /// <summary>
        /// Background brushes for a quoted price by its state. The par, up and down states are
        /// transparent, so only the upper-limit, lower-limit and highlight states paint a fill;
        /// each limit has a plain and a highlight variant.
        /// </summary>
        public static SolidColorBrush OptionTrader_BG_Par = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Up = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Down = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_UpperLimit = (SolidColorBrush)(new BrushConverter().ConvertFrom("#88FF0000"));
        public static SolidColorBrush OptionTrader_BG_LowerLimit = (SolidColorBrush)(new BrushConverter().ConvertFrom("#88008000"));
        public static SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)(new BrushConverter().ConvertFrom("#D0492D"));
        public static SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)(new BrushConverter().ConvertFrom("#68AC4E"));
        public static SolidColorBrush OptionTrader_BG_Highlight = Brushes.SteelBlue;

        /// <summary>
        /// Foreground for an unchanged price comes from the application resource DataGridFG, read
        /// once at type initialization; it is null if that resource is missing or is not a
        /// SolidColorBrush.
        /// </summary>
        public static SolidColorBrush OM_FG_Par = Func.GetResource("DataGridFG", null) as SolidColorBrush;
        public static SolidColorBrush OM_FG_Up = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF666D"));
        public static SolidColorBrush OM_FG_Down = (SolidColorBrush)(new BrushConverter().ConvertFrom("#68AC4E"));
        public static SolidColorBrush OM_FG_UpperLimit = Brushes.White;
        public static SolidColorBrush OM_FG_LowerLimit = Brushes.White;
        public static SolidColorBrush OM_FG_Up_Highlight = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF6666"));
        public static SolidColorBrush OM_FG_Down_Highlight = Brushes.Lime;
        /// <summary>
        /// The buy and sell foregrounds are built from the same color strings as the up and down
        /// foregrounds, but as separate brush objects, so replacing one field does not change the
        /// other.
        /// </summary>
        public static SolidColorBrush OM_FG_Buy = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF666D"));
        public static SolidColorBrush OM_FG_Sell = (SolidColorBrush)(new BrushConverter().ConvertFrom("#68AC4E"));
        public static SolidColorBrush OM_FG_Highlight = Brushes.White;
        //Title Row (Strike/Month)
        public static SolidColorBrush Title_Row = Func.GetResource("DataGridTitleBG2", null) as SolidColorBrush;

        /// <summary>
        /// Event-platform channel this view listens on. Guid.Empty means none has been set yet, in
        /// which case UserControl_Loaded asks the visual tree for one; OnEventPlatformMessage drops
        /// every message whose Guid differs from this value.
        /// </summary>
        public Guid channel = Guid.Empty;
        private IMdiWindow mdiWindow;

        /// <summary>
        /// The factory is kept so SetChannelId and the widget buttons can fetch platforms by name.
        /// eventPlatform is the per-channel subscription replaced on each SetChannelId, and
        /// eventPlatformPositionService carries position tracker pushes to OnPositionTrackerUpdate.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory = null;
        private IEventPlatform eventPlatform = null;
        private IEventPlatform eventPlatformPositionService = null;

        /// <summary>
        /// Static, so every construction of a view overwrites it with its own argument, and all
        /// instances then read the latest one.
        /// </summary>
        public static IGobalSetting gobalSetting = null;

        public double total_col_width = 0.0;

        /// <summary>
        /// Chooses which pair of resource keys ChangeTitleString uses for the Call and Put headers.
        /// </summary>
        public bool IsSSE = false;

        public Puzzle.Predefine.Domains.ClassTypeInfo m_classTypeInfo = null;

        public OptionChainsViewModel viewModel = null;

        public Dictionary<string, double> dict_col_width = new Dictionary<string, double>();

        /// <summary>
        /// SetMonth sets this back to true on every month it processes.
        /// </summary>
        public bool first_time_quote_coming = true;

        /// <summary>
        /// True while a date other than today is chosen in datePicker. SetMonth and the EvaVol
        /// methods branch on it, and in this mode the month lists come from SnapshotMonthList and
        /// SnapshotHotMonthList instead of the class.
        /// </summary>
        public bool isSnapShot = false;

        /// <summary>
        /// HOT, month_hot and month_hot2 name the hot months. In snapshot mode the first two
        /// entries of SnapshotHotMonthList fill them. In live mode SetMonth copies
        /// ClassTypeInfo.HOT and HOT2 into month_hot and month_hot2 and leaves HOT untouched.
        /// SetMonth collapses every other month when either is known, and GetSettingString writes
        /// them as the placeholders HOT and HOT2.
        /// </summary>
        public string HOT = "";

        /// <summary>
        /// Number of strikes tQuoteView shows. It is persisted per class under
        /// ShowStrikeCount_{exchange}_{code} in user_setting and shared with sibling views through
        /// the OptionChains_ChangeShowStrike message.
        /// </summary>
        public int m_show_strike_count = 3;//-1=全部

        /// <summary>
        /// Milliseconds an unloaded view waits before dropping its quote subscriptions; 600000 ms
        /// is ten minutes. The constructor replaces it with the TimeToUnSub application value when
        /// that parses as an integer.
        /// </summary>
        private int waitTime = 600000;

        /// <summary>
        /// Prefix that selects one simulated-position page. Keys of dict_acc_sim_position are this
        /// prefix followed by a symbol, and ReQuerySimPosition and btn_clearSIMQty_Click act only
        /// on keys that start with it.
        /// </summary>
        public string SimPositionPage = ""; //Page1: Page2:

        /// <summary>
        /// Context of the dispatcher thread that created the control. ResetAllData uses Send on it,
        /// so a call from OnSymbolClassificationsUpdate's worker thread waits until the UI thread
        /// has cleared and rebuilt the month controls.
        /// </summary>
        public SynchronizationContext sync;

        public object ResetToDefaultLockObj = new object();

        public bool isFirstResetToDefault = true;

        /// <summary>
        /// Shared by all instances. The first view to be constructed creates it and starts
        /// InitQuoteAdvAPIEvents on a new thread, and later views reuse it.
        /// </summary>
        public static TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
        /// <summary>
        /// Read once per process from application permanent data. Master2_EnableSnapShot equal to 1
        /// shows the snapshot date grid in each new view.
        /// </summary>
        public static string Master2_EnableSnapShot = I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableSnapShot", "0", false);
        public static string Master2_ShowDSpeedColumn = I4Framework.Func.GetAppGlobalPermanentData("Master2_ShowDSpeedColumn", "1", false);

        /// <summary>
        /// INI file under the application root that holds the OptionChains section: ShowSetPRIADJ,
        /// DefaultAccount_{exchange}_{code} and ShowStrikeCount_{exchange}_{code}.
        /// </summary>
        private static string user_setting = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Static map keyed by the hash code of an MDI window. The LockAccount event stores the new
        /// lock state here and broadcasts only the hash code, so each view in the same window reads
        /// the state from this map in OnFrameworkMessageEx.
        /// </summary>
        public static Dictionary<int, bool> dict_mdiWindow_isLockAccount = new Dictionary<int, bool>();

        public Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        public Dictionary<string, long> dict_symbol_midPrice = new Dictionary<string, long>();
        public Dictionary<string, string> dict_symbol_tradingPriceString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_midPriceString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_ivString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_StraddleTradingPrice = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_VolatilityString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_target_ivString = new Dictionary<string, string>();
        /// <summary>
        /// Month of every option symbol of the class, calls and puts alike, filled by SetMonth.
        /// </summary>
        public Dictionary<string, string> dict_symbol_month = new Dictionary<string, string>();

        /// <summary>
        /// ShowMonth holds the months currently shown, and list_month holds every month offered for
        /// the class. SetMonth drops from ShowMonth any month not in list_month and falls back to
        /// all of list_month when nothing is left.
        /// </summary>
        public List<string> ShowMonth = new List<string>();
        public Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();

        /// <summary>
        /// Snapshot state: the chosen date as yyyyMMdd and the lists that SetSnapShotMonth and
        /// SetMonth read instead of live class data. SimPositionPageList holds the page prefixes
        /// the constructor adds.
        /// </summary>
        public string SnapShotDate = "";
        public string SnapShotProduct = "";
        public List<string> SnapshotSymbolList = new List<string>();
        public List<string> SnapshotMonthList = new List<string>();
        public List<string> SnapshotHotMonthList = new List<string>();
        public List<string> SimPositionPageList = new List<string>();

        public List<string> list_month_hot = new List<string>();
        public List<string> list_month = new List<string>();
        public string month_hot = ""; //最近月
        public string month_hot2 = ""; //次進月
        /// <summary>
        /// SymbolList is rebuilt by SetMonth as a comma-separated list of call symbols.
        /// old_SymbolList is the sorted, comma-terminated list of every symbol key of the class,
        /// written by SetMonth and compared by CheckIfSymbolListIsChanged, so both places must
        /// build it in the same format.
        /// </summary>
        private string SymbolList = "";
        private string old_SymbolList = "";
        public List<string> lst_s_snapshot = new List<string>();

        /// <summary>
        /// First per-month symbol lists and months produced by SetMonth, aligned by index. They are
        /// filled only while empty, so they keep that first result until btn_current_Click clears
        /// them. datePicker_SelectedDateChanged passes them to SetUnderlying, and SetMonth uses
        /// m_lst_month to restore months after both month lists were emptied.
        /// </summary>
        private List<string> m_lst_s = new List<string>();
        private List<string> m_lst_month = new List<string>();

        private readonly object lockObj2 = new object();

        /// <summary>
        /// Tag of the month strip entry last clicked, either ALL or a month string.
        /// Text_month_MouseLeftButtonUp calls ChangeMonth only when this value changes.
        /// </summary>
        public string SelectedMonth = "ALL";

        private bool isFirstLoad = true;
        /// <summary>
        /// Months from the saved ExpandMonth setting; ChangeMonth clears it.
        /// </summary>
        public List<string> ExpandMonth = new List<string>();

        /// <summary>
        /// Broker-account keys chosen in the account filter, in BrokerId-AccountId form. An empty
        /// list means no filter, so UpdateSummaryPositionGreeks counts every known account.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        /// <summary>
        /// Symbol of targetQuoteView, saved by UnSubAll so SubAll can subscribe it again after the
        /// unload timer dropped it.
        /// </summary>
        public string target_symbol = "";

        /// <summary>
        /// Taken around every rebuild of comboBox_month and stackPanel_month, so two rebuilds
        /// cannot interleave their remove-and-add steps.
        /// </summary>
        private readonly object lockObj1 = new object();
        /// <summary>
        /// OnPositionTrackerUpdate locks this dictionary itself while it writes a push and
        /// recomputes the totals.
        /// </summary>
        private Dictionary<string, Dictionary<string, UnderlyingSumPosGreeks>> dict_SummaryPosition = new Dictionary<string, Dictionary<string, UnderlyingSumPosGreeks>>(); //Broker-Account, Underlying, SumPosGreeks

        /// <summary>
        /// Both flags are saved in the setting JSON as 1 or 0 and control the montage grid of
        /// targetQuoteView; list_menuItem holds the setting menu items that SetSettingItem builds
        /// once.
        /// </summary>
        private bool ShowTodayTrade = true;
        private bool ShowPositionTrack = true;
        private List<MenuItem> list_menuItem = new List<MenuItem>();

        /// <summary>
        /// Evaluation-volatility state mirrored from the ExtCommands JSON of the Greeks options.
        /// m_EvaVolType is 0 to 5 and m_UseEvaVol is 0 or 1. m_GreeksParamKey is the four-part
        /// product key that GetEvaVolSetting builds and that SetEvaVolType and ClearEvaVol write
        /// back to.
        /// </summary>
        private string m_EvaVolType = "0";
        private string m_UseEvaVol = "0";
        private string m_GreeksParamKey = "";
        /// <summary>
        /// Account last reported by the MDI window, or null when it reported none.
        /// </summary>
        public TradingAccount m_tradingAcc = null;

        /// <summary>
        /// One-shot timer started by UserControl_Unloaded. It runs UnSubAll on a thread-pool thread
        /// after waitTime unless UserControl_Loaded disposes it first.
        /// </summary>
        private Timer unloadTimer = null;
        public bool isUnload = false;
        public bool needSetScrollBarVisibility = false;

        private bool isDispose = false;

        public bool bUnloadTimerReachTimeLimit = false; //到時間 unload 會 unsub all

        public bool isTest = false;

        /// <summary>
        /// Last setting string applied. GetSettingString returns it unchanged while no class is
        /// loaded, so a product that could not be resolved is not lost on the next save.
        /// </summary>
        private string m_setting = "";

        /// <summary>
        /// Codes from the last setting, kept so OnSymbolClassificationsUpdate and btn_current_Click
        /// can look the class up again when it was not available at load time.
        /// </summary>
        private string m_ClassTypeInfo_code = "";
        private string m_ExchangeInfo_code = "";

        private TCQuoteAdvAPILib.GreeksParameters greeksParam = null;

        /// <summary>
        /// Static connection flag set by QuoteAdvAPI_OnCommandMsg; the EvaVol read and write
        /// methods return early while it is false.
        /// </summary>
        private static bool quoteAdvAPIConnected = false;

        /// <summary>
        /// Builds the view. It reads the view model from the DataContext that InitializeComponent
        /// sets up, sets the ShowSetPRIADJ default, wires tQuoteView and targetQuoteView to this
        /// view, registers the framework message groups, localizes labels and applies custom widget
        /// names. It creates the shared QuoteAdvAPI once and shows the snapshot and EvaVol controls
        /// only when allowed.
        /// </summary>
        public OptionChainsView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();

            // Captured before anything else so ResetAllData can later marshal work back to this
            // thread.
            sync = SynchronizationContext.Current;
            this.viewModel = this.DataContext as OptionChainsViewModel;

            // Three simulated-position pages; the view starts on the first.
            SimPositionPageList.Add("Page1:");
            SimPositionPageList.Add("Page2:");
            SimPositionPageList.Add("Page3:");
            SimPositionPage = SimPositionPageList[0];

            // When the INI file exists, a missing key reads as 1, so adjusted-contract rows are
            // shown by default; when the file does not exist they are hidden.
            if (File.Exists(user_setting))
            {
                if (TCoreAPI.Util.ReadString(Key: "ShowSetPRIADJ", Section: "OptionChains", Default: "1", Path: user_setting, Encoding: "utf-8", Size: 1024) == "1")
                {
                    viewModel.ShowSetPRIADJ = true;
                }
                else
                {
                    viewModel.ShowSetPRIADJ = false;
                }
            }
            else
            {
                viewModel.ShowSetPRIADJ = false;
            }

            this.eventPlatformFactory = eventPlatformFactory;
            OptionChainsView.gobalSetting = gobalSetting;

            //init tquote view
            tQuoteView.parent = this;
            tQuoteView.viewModel.SetServiceEvents();
            tQuoteView.PreviewMouseWheel += new MouseWheelEventHandler(tQuote_PreviewMouseWheel);

            // TryParse sets waitTime to 0 when the value does not parse, so the default is
            // assigned again. Without this, a bad TimeToUnSub would make the unload timer fire at
            // once.
            if (!int.TryParse(I4Framework.Func.GetAppGlobalPermanentData(key: "TimeToUnSub", defaultValue: "600000"), out waitTime))
            {
                waitTime = 600000;
            }

            // Each group registered here is dispatched to OnFrameworkMessageEx, which is how
            // sibling views receive the strike, display and lock changes sent with SendMessage.
            Func.RegisterMessage(this, "OptionChains_ChangeShowStrike", false);
            Func.RegisterMessage(this, "OptionChains_UpdateShowTodayTrade", false);
            Func.RegisterMessage(this, "OptionChains_UpdateShowPositionTrack", false);
            Func.RegisterMessage(this, "OptionChains_UpdateShowSetPRIADJ", false);
            Func.RegisterMessage(this, "OptionChains_UpdateLockAccount", false);
            tQuoteView.SetParent(this);
            targetQuoteView.SetParent(this);

            // Labels take localized text from resources, with the given default when the key is
            // missing.
            textBlock_allMonth.Text = Func.GetResource(key: "OptionChains.AllMonth", defaultValue: "所有月份").ToString();
            textBlock_open.Text = Func.GetResource(key: "OptionChains.OpenWith", defaultValue: "开启").ToString();
            textBlock_evaVol.Text = Func.GetResource(key: "OptionChains.EvaVol", defaultValue: "评价波动率").ToString();
            text_lookBack.Text = Func.GetResource(key: "OptionChains.SnapShot", defaultValue: "数据快照").ToString();
            btn_current.Content = Func.GetResource(key: "OptionChains.Current", defaultValue: "实时").ToString();

            try
            {
                //custom widget name
                string path = Prop.AppCulturePath + "widget_menu.txt";
                // widget_menu.txt under the culture path renames widgets. Each line is key,name;
                // lines with fewer than two fields are skipped and extra fields are ignored. A
                // line whose key equals the current caption of one of the three widget buttons
                // renames that button and makes it visible. Every pair also goes into
                // dict_widget_name, where a later line overwrites an earlier one with the same
                // key.
                if (File.Exists(path))
                {
                    using (var sr = new StreamReader(path))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] ss = line.Split(',');
                            if (ss.Length > 1)
                            {
                                dict_widget_name[ss[0]] = ss[1];

                                if (ss[0] == btn_track_vol.Content.ToString())
                                {
                                    btn_track_vol.Content = ss[1];
                                    btn_track_vol.Visibility = Visibility.Visible;
                                }

                                if (ss[0] == btn_skew_chart.Content.ToString())
                                {
                                    btn_skew_chart.Content = ss[1];
                                    btn_skew_chart.Visibility = Visibility.Visible;
                                }

                                if (ss[0] == btn_position_analyzer.Content.ToString())
                                {
                                    btn_position_analyzer.Content = ss[1];
                                    btn_position_analyzer.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                //init QuoteAdvAPI
                if (QuoteAdvAPI == null)
                {
                    // Only the first view creates the shared API, and its events are hooked on a
                    // separate thread. Because this sits in the same try as the file read, an
                    // exception while reading widget_menu.txt skips this step for this instance.
                    QuoteAdvAPI = Common.GetQuoteAdvAPI();
                    new Thread(new ThreadStart(InitQuoteAdvAPIEvents)).Start();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            // Snapshot controls appear only when the process-wide flag read at type initialization
            // equals 1.
            if (Master2_EnableSnapShot == "1")
            {
                this.grid_snapShot.Visibility = Visibility.Visible;
            }
            else
            {
                this.grid_snapShot.Visibility = Visibility.Collapsed;
            }

            // The EvaVol button needs both the EvaVol widget permission equal to 1 and HasTG.
            if(gobalSetting.GetWidgetPermission("EvaVol") == "1" && gobalSetting.HasTG == true)
            {
                btn_evaVol.Visibility = Visibility.Visible;
            }
            else
            {
                btn_evaVol.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only MsgType 2 changes the shared flag: MsgCode 0 clears quoteAdvAPIConnected and 1 sets
        /// it, while other types and codes leave it as it was. The flag is static, so one message
        /// affects every view.
        /// </summary>
        private void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    if (MsgCode == 0)
                    {
                        quoteAdvAPIConnected = false;
                    }
                    else if (MsgCode == 1)
                    {
                        quoteAdvAPIConnected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posted at ContextIdle so it can be called from any thread. IsSSE picks resource keys
        /// column.52 and column.53 instead of column.20 and column.21, and both pairs fall back to
        /// Call and Put.
        /// </summary>
        public void ChangeTitleString()
        {
            if (IsSSE)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    text_Call.Text = Func.GetResource("OptionChains.column.52", "Call").ToString();
                    text_Put.Text = Func.GetResource("OptionChains.column.53", "Put").ToString();
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    text_Call.Text = Func.GetResource("OptionChains.column.20", "Call").ToString();
                    text_Put.Text = Func.GetResource("OptionChains.column.21", "Put").ToString();
                }));
            }
        }

        /// <summary>
        /// Turns list_month into the per-month call-symbol lists that tQuoteView displays. It
        /// reconciles ShowMonth with list_month, sets the hot months, collapses non-hot months, and
        /// for each month joins that month's calls with a bar in dictionary order. For example,
        /// months M1 and M2 with calls a and b in M1 and c in M2 give lst_s [a|b, c] and lst_month
        /// [M1, M2]. It writes tQuoteView's loading text directly, so it runs on the UI thread, and
        /// callers on other threads post it through the Dispatcher.
        /// </summary>
        public void SetMonth()
        {
            commonLogs.Debug(this, "[SetMonth] start");
            try
            {
                // The loading banner stays up until tQuoteView replaces it or the error text below
                // does.
                tQuoteView.text_loading.Text = Func.GetResource(key: "OptionChains.column.50", defaultValue: "资料载入中...").ToString();
                tQuoteView.border_loading.Visibility = Visibility.Visible;
                // With no class, the banner switches to the no-product text and the method returns
                // before touching any month list.
                if (m_classTypeInfo != null)
                {
                    commonLogs.Debug(this, "[SetMonth] " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code);
                }
                else
                {
                    commonLogs.Debug(this, "[SetMonth] classTypeInfo is null");
                    tQuoteView.text_loading.Text = Func.GetResource(key: "OptionChains.NoProduct", defaultValue: "未选取品种").ToString();
                    return;
                }

                // Every symbol key, sorted and each followed by a comma; for example, keys B and A
                // give A,B,. This seeds old_SymbolList in the format CheckIfSymbolListIsChanged
                // builds, so a later comparison sees no change until the class's symbols do.
                string symbols = "";
                List<string> lst_symbol = m_classTypeInfo.SymbolInfoDictionary.Keys.ToList<string>();
                lst_symbol.Sort();
                foreach (string symbol in lst_symbol)
                {
                    symbols += (symbol + ",");
                }
                old_SymbolList = symbols;

                var lst_s = new List<string>();
                var lst_month = new List<string>();

                // When both month lists are empty, for instance after they were cleared, months
                // cached by an earlier run are restored.
                if (ShowMonth.Count == 0 && list_month.Count == 0 && m_lst_month.Count > 0)
                {
                    ShowMonth = m_lst_month.ToList<string>();
                    list_month = m_lst_month.ToList<string>();
                }

                // Iterates over a copy, because removing from ShowMonth while enumerating it
                // directly would throw.
                var show_months = ShowMonth.ToList<string>();
                foreach (string month in show_months)
                {
                    if (!list_month.Contains(month))
                    {
                        ShowMonth.Remove(month);
                    }
                }

                // If every shown month has vanished from the class, all offered months are shown.
                if (ShowMonth.Count == 0)
                {
                    ShowMonth = list_month.ToList<string>();
                }

                list_month_hot.Clear();

                if (m_classTypeInfo != null)
                {
                    // Snapshot hot months come from SnapshotHotMonthList. Entry 0 sets HOT and
                    // month_hot, entry 1 sets month_hot2, and later entries stay only in
                    // list_month_hot. An empty list leaves all three empty.
                    if (isSnapShot)
                    {
                        HOT = "";
                        month_hot = "";
                        month_hot2 = "";
                        list_month_hot = SnapshotHotMonthList.ToList<string>();
                        for (int i = 0; i < SnapshotHotMonthList.Count; i++)
                        {
                            if (i == 0)
                            {
                                HOT = SnapshotHotMonthList[0];
                                month_hot = SnapshotHotMonthList[0];
                            }
                            else if (i == 1)
                            {
                                month_hot2 = SnapshotHotMonthList[1];
                            }
                        }
                    }
                    else
                    {
                        // Live mode puts only HOT into list_month_hot, while HOT and HOT2 become
                        // month_hot and month_hot2.
                        if (!string.IsNullOrEmpty(m_classTypeInfo.HOT))
                        {
                            list_month_hot.Add(m_classTypeInfo.HOT);
                        }

                        month_hot = m_classTypeInfo.HOT;
                        month_hot2 = m_classTypeInfo.HOT2;
                    }

                    if (m_classTypeInfo != null)
                    {
                        commonLogs.Debug(this, "[SetMonth] " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code + " hot=" + month_hot + " hot2=" + month_hot2);
                    }

                    // One pass per offered month. Each pass adds exactly one entry to lst_s and
                    // one to lst_month, so their indexes stay aligned even when a month has no
                    // calls and its entry is the empty string.
                    foreach (string month in list_month)
                    {
                        string newSymbolList = "";

                        // The other months are collapsed only when at least one hot month is
                        // known; with neither known, every month stays expanded.
                        if(!string.IsNullOrEmpty(month_hot) || !string.IsNullOrEmpty(month_hot2))
                        {
                            if (month != month_hot && month != month_hot2)
                            {
                                tQuoteView.HideMonth(month);
                            }
                        }

                        // SymbolList is cleared on every month pass and refilled with every call
                        // of the class, so after the loop it lists all calls regardless of month.
                        // The query scans the whole symbol dictionary once per month.
                        SymbolList = "";
                        var symbol_s = from x in m_classTypeInfo.SymbolInfoDictionary.Values
                                       where x.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option
                                       select x;
                        foreach (SymbolInfoBase sInfo in symbol_s.ToList())
                        {
                            OptionSymbolInfo option = sInfo as OptionSymbolInfo;
                            if (option != null)
                            {
                                // Records the month for calls and puts alike, before the call
                                // filter below.
                                dict_symbol_month[option.Symbol] = option.Month;

                                // Only symbols containing .C. are collected, so the lists handed
                                // to SetUnderlying hold calls only.
                                if (option.Symbol.Contains(".C."))
                                {
                                    if (SymbolList.Length > 0)
                                        SymbolList += ",";
                                    SymbolList += option.Symbol;

                                    string m_month = option.Month;
                                    // Calls of the month being processed are joined with a bar,
                                    // the separator that GetEvaVolSetting splits on.
                                    if (month == m_month)
                                    {
                                        //加入同月Symbol
                                        if (newSymbolList.Length > 0)
                                        {
                                            newSymbolList += "|";
                                        }

                                        newSymbolList += option.Symbol;
                                    }
                                }
                            }
                        }

                        // The view's Tag takes the class name, which GetSettingString later saves.
                        this.Tag = m_classTypeInfo.Name;
                        first_time_quote_coming = true;

                        lst_s.Add(newSymbolList);
                        lst_month.Add(month);
                    }
                }

                // These caches are filled only while empty, so they keep the first result until
                // btn_current_Click clears them.
                if (m_lst_s.Count == 0)
                {
                    m_lst_s = lst_s.ToList<string>();
                }

                if (m_lst_month.Count == 0)
                {
                    m_lst_month = lst_month.ToList<string>();
                }

                // Snapshot mode skips the montage months, the EvaVol read and the error text, and
                // pushes the lists only when there are any.
                if (isSnapShot)
                {
                    if (lst_s.Count > 0)
                    {
                        tQuoteView.viewModel.SetUnderlying(lst_s, lst_month);
                    }
                }
                else
                {
                    // Live mode gives targetQuoteView the month list before the chain is set.
                    SetMontageMonth();

                    if (lst_s.Count > 0)
                    {
                        tQuoteView.viewModel.SetUnderlying(lst_s, lst_month);
                    }
                    else
                    {
                        // lst_s has one entry per month, so it is empty only when list_month is;
                        // the banner then shows the load-failure text instead of the chain.
                        tQuoteView.border_loading.Visibility = Visibility.Visible;
                        tQuoteView.text_loading.Text = Func.GetResource(key: "OptionChains.ClassificationError", defaultValue: "取得资料失败").ToString();
                    }

                    // 取得EvaVol設定
                    GetEvaVolSetting(lst_s);
                }
                ChangeTQuoteColumnHeaderVisibility();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void SetMontageMonth()
        {
            // Passes a copy, so targetQuoteView cannot change list_month through the reference it
            // receives.
            targetQuoteView.AddMontageData(list_month.ToList<string>());
        }

        /// <summary>
        /// Handles a click on the month strip. The clicked entry turns white at size 14 and every
        /// other entry dark gray at 13. ChangeMonth runs only if the tag differs from
        /// SelectedMonth, so clicking the active month again does not resubscribe.
        /// </summary>
        private void Text_month_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            tb.Foreground = Brushes.White;
            tb.FontSize = 14.0;
            foreach (var obj in stackPanel_month.Children.Cast<object>().ToList())
            {
                TextBlock text = obj as TextBlock;
                if (text != null && text != tb)
                {
                    text.Foreground = Brushes.DarkGray;
                    text.FontSize = 13.0;
                }
            }

            if (SelectedMonth != tb.Tag.ToString())
            {
                SelectedMonth = tb.Tag.ToString();
                ChangeMonth();
            }
        }

        /// <summary>
        /// Applies SelectedMonth. ALL goes through ResetAllData, which unsubscribes and rebuilds
        /// every month. A single month unsubscribes everything, then, on the UI thread, clears the
        /// price, call and put collections and adds only that month. The scroll reset at the end
        /// runs at once, before that posted clearing.
        /// </summary>
        public void ChangeMonth()
        {
            ExpandMonth.Clear();
            tQuoteView.viewModel.bAddPriceData = false;

            if (SelectedMonth == "ALL")
            {
                commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from ChangeMonth SelectedMonth=" + SelectedMonth);
                ResetAllData();
            }
            else
            {
                commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from ChangeMonth SelectedMonth=" + SelectedMonth);
                UnSubAll(false);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    tQuoteView.viewModel.list_show_month.Clear();
                    ShowMonth.Clear();
                    tQuoteView.viewModel.priceDatas.Clear();
                    tQuoteView.viewModel.optionDatasCall.Clear();
                    tQuoteView.viewModel.optionDatasPut.Clear();
                    ShowMonth.Add(SelectedMonth);
                    tQuoteView.viewModel.AddMonth(SelectedMonth);
                }));
            }

            tQuoteView.SetCallPutScrollToBegining();
        }

        /// <summary>
        /// Shows or hides one month when its check box in comboBox_month is clicked. The Contains
        /// checks keep ShowMonth free of duplicates. A null IsChecked from a three-state box
        /// matches neither branch, so nothing happens.
        /// </summary>
        private void CheckBox_month_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            string month = cb.Tag.ToString();
            if (cb.IsChecked == true)
            {
                if (!ShowMonth.Contains(month))
                {
                    ShowMonth.Add(month);
                    tQuoteView.viewModel.AddMonth(month);
                }
            }
            else
            {
                if (cb.IsChecked == false && ShowMonth.Contains(month))
                {
                    ShowMonth.Remove(month);
                    tQuoteView.viewModel.DeleteMonth(month);
                }
            }
        }

        /// <summary>
        /// Unchecks the combo box entry for a month that tQuoteView removed. Setting IsChecked in
        /// code does not raise Click, so CheckBox_month_Click does not run and ShowMonth is left to
        /// the caller. Only the first matching item changes, and items without a Tag are skipped.
        /// </summary>
        public void DeleteMonthFromTQuote(string month)
        {
            foreach (ComboBoxItem cbi in comboBox_month.Items)
            {
                if (cbi.Tag != null)
                {
                    if (cbi.Tag.ToString() == month)
                    {
                        CheckBox cb = cbi.Content as CheckBox;
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                        break;
                    }
                }
            }
        }

        public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow
        {
            get
            {
                return this.mdiWindow;
            }
        }

        /// <summary>
        /// Runs on every Loaded, including each return after Unloaded. It cancels a pending
        /// unsubscribe timer and, on the first load, hooks the host window's mouse-up. On later
        /// loads it resubscribes if the timer already fired, then refreshes the setting menu,
        /// default account and saved account.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            commonLogs.Debug(this, "[UserControl_Loaded] start");
            isUnload = false;

            // A view created without a channel takes the one found from its position in the visual
            // tree.
            if (channel == Guid.Empty)
            {
                SetChannelId(Predefine.Utilities.ExtensionMethods.TryGetChannel(this));
            }

            // Coming back before waitTime has elapsed cancels the pending unsubscribe, so quotes
            // keep flowing without a resubscribe.
            if (unloadTimer != null)
            {
                unloadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                unloadTimer.Dispose();
                unloadTimer = null;
            }

            if (isFirstLoad)
            {
                commonLogs.Debug(this, "[UserControl_Loaded] 第一次 loaded... TQuote " + tQuoteView.GetHashCode());
                isFirstLoad = false;
                // The host window's mouse-up lets tQuoteView run a size change it has flagged for
                // after mouse-up. It is hooked at most once, because isFirstLoad is cleared first;
                // if no window is set yet, it is not hooked.
                if (mdiWindow != null)
                {
                    FrameworkElement fe = mdiWindow as FrameworkElement;
                    if (fe != null)
                    {
                        fe.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Fe_PreviewMouseLeftButtonUp);
                    }
                }
            }
            else
            {
                // Subscriptions were dropped only if the unload timer actually fired, so only then
                // does SubAll restore them.
                if (bUnloadTimerReachTimeLimit)
                {
                    if (m_classTypeInfo != null)
                    {
                        commonLogs.Debug(this, "[UserControl_Loaded] 把之前 unload 解訂閱的訂閱回來 " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code);
                    }
                    else
                    {
                        commonLogs.Debug(this, "[UserControl_Loaded] 把之前 unload 解訂閱的訂閱回來，但是 m_classTypeInfo 是 null");
                    }
                    SubAll();
                }
                else
                {
                    commonLogs.Debug(this, "[UserControl_Loaded] 不需要訂閱回來 bUnloadTimerReachTimeLimit=" + bUnloadTimerReachTimeLimit);
                }

                // Cleared so the next Unloaded starts a new timer instead of returning early.
                bUnloadTimerReachTimeLimit = false;
            }

            // A scroll bar update requested while unloaded is applied now.
            if (needSetScrollBarVisibility)
            {
                needSetScrollBarVisibility = false;
                tQuoteView.SetScrollBarVisibility("Loaded");
            }

            // The menu items are built once but handed to the window on every load.
            SetSettingItem();
            // Without a host window yet there is no default account, as in the lines around it.
            m_tradingAcc = mdiWindow?.GetDefaultAccount();
            // Both the class and the window are needed; whichever arrives last triggers the
            // registration.
            SetProductForDefaultAccount();

            //從DefaultAccount_{ExchangeInfo.Code}_{ClassTypeInfo.Code}裡面讀取並ChangeSelectedAccount，輸入正確的交易帳號設定
            if (mdiWindow != null && m_classTypeInfo != null)
            {
                // The account saved for this class is applied; for exchange E and code C the key
                // is DefaultAccount_E_C. Nothing happens when no account was saved.
                string key = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
                string account = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: key, Default: "", Path: user_setting, Encoding: "utf-8", Size: 1024);
                if (!string.IsNullOrEmpty(account))
                {
                    if (mdiWindow != null)
                    {
                        mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every left mouse-up in the host window and forwards to tQuoteView's size
        /// handler only when it has flagged one as pending.
        /// </summary>
        private void Fe_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (tQuoteView.needDoSizeChangedAfterMouseUp)
            {
                tQuoteView.UserControl_SizeChanged(null, null);
            }
        }

        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void tQuote_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void tQuote_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Reads the strike count from the selected item's Tag; a tag that is not a number, such as
        /// All, becomes -1. When the count changes, tQuoteView redraws and other views receive
        /// exchange,code,count, for example E,C,5, so chains of the same class follow. The count is
        /// saved on every call, changed or not.
        /// </summary>
        private void comboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbi = comboBox_strike.SelectedItem as ComboBoxItem;

            int show_strike_count = 0;
            if (!int.TryParse(cbi.Tag.ToString(), out show_strike_count))
            {
                show_strike_count = -1;
            }
            if (show_strike_count != m_show_strike_count)
            {
                m_show_strike_count = show_strike_count;
                tQuoteView.ChangeShowStrike();

                if (m_classTypeInfo != null)
                {
                    string args = m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code + "," + m_show_strike_count;
                    Func.SendMessage(this, I4Framework.Define.MessageType.MSG_DATA, args, "OptionChains_ChangeShowStrike");
                }
            }

            SaveShowStrikeCountByClassType();
        }

        /// <summary>
        /// Snaps back to the first item, so the combo acts as a drop-down holder for month check
        /// boxes. The rebuild code keeps the title-tagged item and adds months after it, so index 0
        /// is the title when one exists.
        /// </summary>
        private void comboBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            comboBox_month.SelectedIndex = 0;
        }

        /// <summary>
        /// isDispose is set first, so an Unloaded after disposal does not start the unload timer.
        /// Every step sits in one try, so a failure stops the remaining steps and is only logged.
        /// </summary>
        public void Dispose()
        {
            isDispose = true;

            try
            {
                I4Framework.Func.UnRegisterAllMessage(this);

                targetQuoteView.Dispose();
                tQuoteView.Dispose();
                if (tQuoteView.viewModel.timer_leftTime != null)
                {
                    tQuoteView.viewModel.timer_leftTime.Dispose();
                    tQuoteView.viewModel.timer_leftTime = null;
                }
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
                if (unloadTimer != null)
                {
                    unloadTimer.Dispose();
                }
            }
            catch (Exception sde)
            {
                commonLogs.Error(sde.Message + Environment.NewLine + sde.StackTrace);
            }
        }

        /// <summary>
        /// The window may arrive after the class, so default-account registration is tried again
        /// here.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            SetProductForDefaultAccount();
        }

        /// <summary>
        /// Serializes the view to compact JSON with Tag, ClassTypeInfo, ExchangeInfo, ExpandMonth,
        /// ShowTodayTrade, ShowPositionTrack, IsLockAccount and, when set, LockAccMask. Without a
        /// class it returns the last applied setting, or null when there is none. It sorts
        /// list_month, ShowMonth and tQuoteView's shown months in place. An exception, for example
        /// from a null Tag, is logged and the empty string is returned.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            string setting = "";
            try
            {
                JObject jobj = new JObject();
                jobj["Tag"] = this.Tag.ToString();

                // The strike count is written to the INI on every save.
                SaveShowStrikeCountByClassType();

                if (m_classTypeInfo != null)
                {
                    jobj["ClassTypeInfo"] = m_classTypeInfo.Code;
                    jobj["ExchangeInfo"] = m_classTypeInfo.ExchangeInfo.Code;
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_setting))
                    {
                        return m_setting;
                    }
                    else
                    {
                        return null;
                    }
                }

                list_month.Sort();
                ShowMonth.Sort();

                string str = "";

                // Shown months are written with the hot months replaced by placeholders. With
                // month_hot M1 and month_hot2 M2, the shown list M1, M2, M3 becomes HOT,HOT2,M3.
                tQuoteView.viewModel.list_show_month.Sort();
                foreach (string s in tQuoteView.viewModel.list_show_month)
                {
                    if (str.Length > 0)
                    {
                        str += ",";
                    }

                    if (s == month_hot)
                    {
                        str += "HOT";
                    }
                    else if (s == month_hot2)
                    {
                        str += "HOT2";
                    }
                    else
                    {
                        str += s;
                    }
                }
                jobj["ExpandMonth"] = str;

                jobj["ShowTodayTrade"] = ShowTodayTrade ? "1" : "0";
                jobj["ShowPositionTrack"] = ShowPositionTrack ? "1" : "0";
                jobj["IsLockAccount"] = viewModel.IsLockAccount ? "1" : "0";

                if (this.MdiWindow != null)
                {
                    // The lock mask is looked up by the window's hash code and saved only when
                    // non-empty.
                    string mask = this.MdiWindow.GetLockAccount(this.MdiWindow.GetHashCode());
                    if (!string.IsNullOrEmpty(mask))
                    {
                        jobj["LockAccMask"] = mask;
                    }
                }

                setting = jobj.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return setting;
        }

        /// <summary>
        /// Uses the same lookup as UserControl_Loaded, but may run before the window exists, in
        /// which case it does nothing.
        /// </summary>
        private void SetSelectedAccountToMdiWindow()
        {
            if (m_classTypeInfo != null)
            {
                string key = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
                string account = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: key, Default: "", Path: user_setting, Encoding: "utf-8", Size: 1024);
                if (!string.IsNullOrEmpty(account))
                {
                    if (mdiWindow != null)
                    {
                        mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the sorted, comma-terminated key list and compares it with old_SymbolList,
        /// storing the new list when they differ, so each change is reported once. Any exception,
        /// such as one from a null class, reports no change.
        /// </summary>
        private bool CheckIfSymbolListIsChanged()
        {
            try
            {
                string new_symbolList = "";
                List<string> lst_symbol = m_classTypeInfo.SymbolInfoDictionary.Keys.ToList<string>();
                lst_symbol.Sort();

                foreach (string sym in lst_symbol)
                {
                    new_symbolList += (sym + ",");
                }

                if (old_SymbolList == new_symbolList)
                {
                    commonLogs.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " SymbolInfoHashSet 沒有變更 --> return");
                    return false;
                }

                commonLogs.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " SymbolInfoHashSet 有變更");
                commonLogs.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " new_SymbolList=" + new_symbolList);
                commonLogs.Debug(this, "[CheckIfSymbolListIsChanged] " + m_classTypeInfo.Code + " old_SymbolList=" + old_SymbolList);
                old_SymbolList = new_symbolList;
                return true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
                return false;
            }
        }

        /// <summary>
        /// Restores a saved view. It accepts several spellings of the class and exchange keys and
        /// restores display flags, expanded months and lock state. It resolves the class through
        /// SymbolInfoService and runs SetMonth. Outside snapshot mode it also rebuilds the month
        /// controls and applies the saved default account. Lock state and menu updates are posted
        /// to the Dispatcher and run after this method returns.
        /// </summary>
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                m_setting = setting;

                commonLogs.Debug(this, "[SetSettingString] setting=" + setting);
                JObject jobj = JsonConvert.DeserializeObject(setting) as JObject;
                try
                {
                    // Keys are checked in order and later ones win: ClassTypInfo, ClassTypeInfo,
                    // _ClassTypInfo, _ClassTypeInfo, then _ClassTypeInfoCode; for the exchange,
                    // ExchangeInfo, _ExchangeInfo, then _ExchangeInfoCode. For example,
                    // ClassTypeInfo A together with _ClassTypeInfoCode B gives B.
                    string ClassTypeInfo_Code = "";
                    string ExchangeInfo_code = "";
                    if (jobj["ClassTypInfo"] != null)
                    {
                        ClassTypeInfo_Code = jobj["ClassTypInfo"].ToString();
                    }

                    if (jobj["ClassTypeInfo"] != null)
                    {
                        ClassTypeInfo_Code = jobj["ClassTypeInfo"].ToString();
                    }

                    if (jobj["ExchangeInfo"] != null)
                    {
                        ExchangeInfo_code = jobj["ExchangeInfo"].ToString();
                    }

                    if (jobj["_ClassTypInfo"] != null)
                    {
                        ClassTypeInfo_Code = jobj["_ClassTypInfo"].ToString();
                    }

                    if (jobj["_ClassTypeInfo"] != null)
                    {
                        ClassTypeInfo_Code = jobj["_ClassTypeInfo"].ToString();
                    }

                    if (jobj["_ExchangeInfo"] != null)
                    {
                        ExchangeInfo_code = jobj["_ExchangeInfo"].ToString();
                    }

                    if (jobj["_ClassTypeInfoCode"] != null)
                    {
                        ClassTypeInfo_Code = jobj["_ClassTypeInfoCode"].ToString();
                    }

                    if (jobj["_ExchangeInfoCode"] != null)
                    {
                        ExchangeInfo_code = jobj["_ExchangeInfoCode"].ToString();
                    }

                    // Any value other than 0 counts as true, for this flag and the next.
                    if (jobj["ShowTodayTrade"] != null)
                    {
                        ShowTodayTrade = (jobj["ShowTodayTrade"].ToString() == "0") ? false : true;
                    }

                    if (jobj["ShowPositionTrack"] != null)
                    {
                        ShowPositionTrack = (jobj["ShowPositionTrack"].ToString() == "0") ? false : true;
                    }

                    // ExpandMonth is a comma list; an empty value keeps the current list.
                    if (jobj["ExpandMonth"] != null)
                    {
                        if (!string.IsNullOrEmpty(jobj["ExpandMonth"].ToString()))
                        {
                            ExpandMonth = jobj["ExpandMonth"].ToString().Split(',').ToList<string>();
                        }
                    }

                    // Lock state: a status the window already holds wins over the setting.
                    // Otherwise the setting value, or the view model's current value if the key is
                    // absent, is pushed to the window.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        if (MdiWindow != null)
                        {
                            var lockStatus = MdiWindow.GetLockAccountStatus(MdiWindow.GetHashCode());

                            if (!lockStatus.HasValue)
                            {
                                if (jobj["IsLockAccount"] != null)
                                {
                                    if (jobj["IsLockAccount"].ToString() == "1")
                                    {
                                        viewModel.IsLockAccount = true;
                                    }
                                    else
                                    {
                                        viewModel.IsLockAccount = false;
                                    }
                                }

                                //第一次時交易帳號鎖狀態一定和Setting內的相同
                                mdiWindow.SetLockAccountStatus(viewModel.IsLockAccount);
                            }
                            else
                            {
                                viewModel.IsLockAccount = lockStatus.Value;
                            }

                            // A mask from the setting replaces the view model's, and whichever
                            // mask results is applied to the window when non-empty.
                            if (jobj["LockAccMask"] != null)
                            {
                                viewModel.LockAccMask = jobj["LockAccMask"].ToString();
                            }

                            if (!string.IsNullOrEmpty(viewModel.LockAccMask))
                            {
                                MdiWindow.SetLockAccount(viewModel.LockAccMask);
                            }
                        }
                    }));

                    // MenuItem 一定要是UI-Thread才能修改
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            // Checks each menu item to match the restored flags and, for a flag
                            // that is off, runs Item_Click so the montage layout is hidden too. If
                            // SetSettingItem has not built the items yet, the list is empty and
                            // only the flags remain; SetSettingItem later uses them for the
                            // initial check state.
                            foreach (MenuItem menu in list_menuItem)
                            {
                                if (menu.Tag != null)
                                {
                                    if (menu.Tag.ToString() == "ShowTodayTrade")
                                    {
                                        menu.IsChecked = ShowTodayTrade;

                                        if (!ShowTodayTrade)
                                        {
                                            Item_Click(menu, null);
                                        }
                                    }
                                    else if (menu.Tag.ToString() == "ShowPositionTrack")
                                    {
                                        menu.IsChecked = ShowPositionTrack;
                                        if (!ShowPositionTrack)
                                        {
                                            Item_Click(menu, null);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));

                    // The class is resolved only when both codes are present; otherwise the
                    // window's search mask is shown so a product can be chosen.
                    if (!string.IsNullOrEmpty(ClassTypeInfo_Code) && !string.IsNullOrEmpty(ExchangeInfo_code))
                    {
                        m_ClassTypeInfo_code = ClassTypeInfo_Code;
                        m_ExchangeInfo_code = ExchangeInfo_code;

                        if (jobj["Tag"] != null)
                        {
                            this.Tag = jobj["Tag"].ToString();
                        }

                        // A lookup that finds nothing leaves the previous class in place, and the
                        // stored codes let OnSymbolClassificationsUpdate retry once
                        // classifications arrive.
                        Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo = OptionChains.OptionChainsModule.SymbolInfoService.GetClassTypeInfo(ExchangeInfo_code, ClassTypeInfo_Code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
                        if (classTypeInfo != null)
                        {
                            m_classTypeInfo = classTypeInfo;
                            tQuoteView.SetGammaTypeIndex(m_classTypeInfo);

                            // The offered months come straight from the class, and the strike
                            // count for this class is restored from the INI just after.
                            list_month = m_classTypeInfo.MonthList.ToList<string>();
                            commonLogs.Debug(this, "[SetSettingString] 1 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                            SetProductForDefaultAccount();

                            SetShowStrikeCountByClassType();

                            commonLogs.Debug(this, "[SetSettingString] " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code);
                        }
                        else
                        {
                            commonLogs.Debug(this, "[SetSettingString] classTypeInfo is null");
                        }
                    }
                    else
                    {
                        if (mdiWindow != null)
                        {
                            mdiWindow.ShowSearchMask();
                        }
                    }

                    // Runs whether or not a class was found; with no class it only shows the
                    // no-product text.
                    SetMonth();

                    if (!isSnapShot)
                    {
                        // Removes every combo item not tagged title and every strip text not
                        // tagged ALL, then adds one check box and one strip entry per month. A box
                        // is checked when ShowMonth lists its month. Labels drop a leading 20, so
                        // 202403 shows as 2403.
                        lock (lockObj1)
                        {
                            if (comboBox_month.Items.Count > 1)
                            {
                                foreach (var cbi in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (cbi.Tag == null || cbi.Tag.ToString() != "title")
                                    {
                                        comboBox_month.Items.Remove(cbi);
                                    }
                                }
                            }

                            foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                            {
                                TextBlock text = tb as TextBlock;
                                if (text != null && text.Tag.ToString() != "ALL")
                                {
                                    stackPanel_month.Children.Remove(text);
                                }
                            }

                            foreach (string month in list_month)
                            {
                                ComboBoxItem cb_item = new ComboBoxItem();
                                CheckBox cb = new CheckBox();
                                cb.FontSize = 13.0;
                                cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                cb.Content = month.StartsWith("20") ? month.Substring(2) : month;
                                cb.Tag = month;
                                if (ShowMonth.Count > 0 && ShowMonth.Contains(month))
                                {
                                    cb.IsChecked = true;
                                }
                                else
                                {
                                    cb.IsChecked = false;
                                }

                                cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                cb_item.Tag = month;
                                cb_item.Content = cb;
                                comboBox_month.Items.Add(cb_item);
                                commonLogs.Debug(this, "1 combobox add month " + month);

                                TextBlock tb = new TextBlock();
                                tb.Text = month.StartsWith("20") ? month.Substring(2) : month;
                                tb.Tag = month;
                                tb.Style = Resources["MonthTextStyle"] as Style;
                                stackPanel_month.Children.Add(tb);
                                tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                            }
                        }

                        SetSelectedAccountToMdiWindow();
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the month controls from snapshot lists. It returns unless isSnapShot is set,
        /// copies SnapshotMonthList into both month lists, sets the hot months from the first two
        /// entries of SnapshotHotMonthList, and posts the control rebuild at ContextIdle. When
        /// ResetAllData calls it, that posted rebuild runs after the one ResetAllData performs
        /// itself, so its check states are the ones left.
        /// </summary>
        public void SetSnapShotMonth()
        {
            try
            {
                if (!isSnapShot)
                {
                    return;
                }

                if (SnapshotMonthList != null)
                {
                    this.ShowMonth = SnapshotMonthList.ToList<string>();
                    this.list_month = SnapshotMonthList.ToList<string>();
                }

                HOT = "";
                month_hot = "";
                month_hot2 = "";

                if (SnapshotHotMonthList != null)
                {
                    list_month_hot = SnapshotHotMonthList.ToList<string>();
                    for (int i = 0; i < SnapshotHotMonthList.Count; i++)
                    {
                        if (i == 0)
                        {
                            HOT = SnapshotHotMonthList[0];
                            month_hot = SnapshotHotMonthList[0];
                        }
                        else if (i == 1)
                        {
                            month_hot2 = SnapshotHotMonthList[1];
                        }
                    }
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        lock (lockObj1)
                        {
                            if (comboBox_month.Items.Count > 1)
                            {
                                foreach (ComboBoxItem item in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (item.Tag == null || item.Tag.ToString() != "title")
                                    {
                                        comboBox_month.Items.Remove(item);
                                    }
                                }
                            }

                            foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                            {
                                TextBlock text = tb as TextBlock;
                                if (text != null && text.Tag.ToString() != "ALL")
                                {
                                    stackPanel_month.Children.Remove(text);
                                }
                            }

                            foreach (string month in list_month)
                            {
                                ComboBoxItem cb_item = new ComboBoxItem();
                                CheckBox cb = new CheckBox();
                                cb.FontSize = 13.0;
                                cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                cb.Content = month.StartsWith("20") ? month.Substring(2) : month;
                                cb.Tag = month;
                                if (ShowMonth.Count > 0 && ShowMonth.Contains(month))
                                {
                                    cb.IsChecked = true;
                                }
                                else
                                {
                                    cb.IsChecked = false;
                                }

                                cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                cb_item.Tag = month;
                                cb_item.Content = cb;
                                comboBox_month.Items.Add(cb_item);
                                commonLogs.Debug(this, "1 combobox add month " + month);

                                TextBlock tb = new TextBlock();
                                tb.Text = month.StartsWith("20") ? month.Substring(2) : month;
                                tb.Tag = month;
                                tb.Style = Resources["MonthTextStyle"] as Style;
                                stackPanel_month.Children.Add(tb);
                                tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Moves the view to another channel. The old subscription is removed before the new
        /// platform is fetched, so no handler stays on the old channel. The position-service
        /// subscription is removed and added again the same way, so repeated calls do not add it
        /// twice.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }

            this.channel = channel;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);

            if (this.eventPlatformPositionService != null)
            {
                this.eventPlatformPositionService.Unsubscribe(OnPositionTrackerUpdate);
            }

            if (this.eventPlatformFactory != null)
            {
                this.eventPlatformPositionService = this.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_PositionService);
                this.eventPlatformPositionService.Subscribe(OnPositionTrackerUpdate);
            }

            SetProductForDefaultAccount();
        }

        /// <summary>
        /// Accepts only a list of strings arriving on the FilterAccount channel; the list is
        /// copied, so later changes by the sender do not alter the filter.
        /// </summary>
        private void FilterAccount(object obj)
        {
            EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
            if (eventPlatformArgs != null)
            {
                List<string> selectedAcc = eventPlatformArgs.Args as List<string>;
                if (selectedAcc != null && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_FilterAccount)
                {
                    list_filter_account = selectedAcc.ToList<string>();

                    DoFilterAccount();
                }
            }
        }

        /// <summary>
        /// Refreshes everything that depends on the filter. It updates working-order and position
        /// quantities with an empty key, queues an empty key and starts the position queue worker,
        /// and zeroes the underlying position and available quantity. It then recomputes the
        /// summary with bFromFilterAccount, which blanks the old rows first.
        /// </summary>
        private void DoFilterAccount()
        {
            tQuoteView.viewModel.UpdateWorkingOrderQty("");

            tQuoteView.viewModel.UpdatePositionQty("");
            tQuoteView.viewModel.update_position_queue.Enqueue("");
            tQuoteView.viewModel.StartPositionQueueWorker();

            targetQuoteView.viewModel.Position_Underlying = 0;
            targetQuoteView.viewModel.Available_Underlying = 0;
            tQuoteView.viewModel.UpdateUnderlyingPositionQty();
            UpdateSummaryPositionGreeks(bFromFilterAccount: true);
        }
        /// <summary>
        /// Saves BrokerId-AccountId under DefaultAccount_{exchange}_{code} when the user picked the
        /// account, or when the INI exists and has no entry yet for this class; for broker B1 and
        /// account A9 the value is B1-A9. Without the INI file, an automatic selection is not
        /// saved. After saving, the value is read back and applied to the window.
        /// </summary>
        private void SaveDefaultAccountByProduct()
        {
            if(m_classTypeInfo == null){ return; }
            if (m_tradingAcc == null) { return; }
            string key = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
            bool bSave = false;
            if (viewModel.SelectAccountByUser == true)
            {
                bSave = true;
            }
            else
            {
                if (File.Exists(user_setting))
                {
                    string account = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: key, Default: "", Path: user_setting, Encoding: "utf-8", Size: 1024);
                    if (string.IsNullOrEmpty(account))
                    {
                        bSave = true;
                    }
                }
            }

            if (bSave)
            {
                TCoreAPI.Util.WriteString("OptionChains", key, m_tradingAcc.BrokerId + "-" + m_tradingAcc.AccountId, user_setting, "utf-8");
                if (mdiWindow != null && m_classTypeInfo != null)
                {
                    string account = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: key, Default: "", Path: user_setting, Encoding: "utf-8", Size: 1024);
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (mdiWindow != null)
                        {
                            mdiWindow.SetSelectedAccount(account, viewModel.IsLockAccount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches messages from this view's channel and ignores those carrying another Guid. It
        /// handles account changes, account filters, lock status, user account selection and new
        /// tabs; the two classification cases do nothing here.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                var epa = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (epa != null && epa.Guid == this.channel)
                {
                    switch (epa.EventPlatformChannel)
                    {
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_SymbolClassifications:
                            break;

                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_ClassificationUpdate:
                            break;

                        case EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                            // A null argument clears m_tradingAcc; an argument of another type
                            // keeps the previous account.
                            if (epa.Args == null)
                            {
                                m_tradingAcc=null;
                            }else if (epa.Args is TradingAccount)
                            {
                                m_tradingAcc = epa.Args as TradingAccount;
                            }
                            // The save runs before SelectAccountByUser is reset. This lets a
                            // user-driven selection, marked by the SelectAccountByUser event,
                            // persist once, and later automatic selections do not.
                            SaveDefaultAccountByProduct();
                            viewModel.SelectAccountByUser = false;
                            break;

                        case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                            {
                                FilterAccount(obj);
                                break;
                            }
                        case EventPlatformChannelEnum.EventPlatformChannel_LockAccount:
                        // A bool lock status is stored under the window's hash code and broadcast,
                        // so every view of the same window updates in OnFrameworkMessageEx.
                        if (epa.Args != null)
                        {
                            if(epa.Args is bool)
                            {
                                bool lockStatus = (bool)epa.Args;
                                viewModel.IsLockAccount = lockStatus;
                                if(this.MdiWindow != null)
                                {
                                    dict_mdiWindow_isLockAccount[this.MdiWindow.GetHashCode()] = lockStatus;
                                    Func.SendMessage(this, I4Framework.Define.MessageType.MSG_DATA,this.MdiWindow.GetHashCode().ToString(), "OptionChains_UpdateLockAccount");
                                }
                            }
                        }
                        break;
                        // This only marks the next MdiChange_Account event as user-driven. The save
                        // itself happens when that event arrives.
                        case EventPlatformChannelEnum.EventPlatformChannel_SelectAccountByUser:
                            {
                                viewModel.SelectAccountByUser = true;
                                break;
                            }

                        // Args is a list of classes. With the new-tab flag and an empty view, the
                        // first class loads here and the rest open as tabs; with a non-empty view,
                        // every class opens as a tab, with true passed only for the first. Without
                        // the flag, the first class replaces the current one and the others open
                        // as tabs with false.
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab:

                            AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = epa as AddNewTabEventPlatformArgs;
                            if (addNewTabEventPlatformArgs != null && addNewTabEventPlatformArgs.IsAddNewTab)
                            {
                                var arg1 = epa.Args as IList<Puzzle.Predefine.Domains.ClassTypeInfo>;
                                if (arg1 != null)
                                {
                                    for (int i = 0; i < arg1.Count; i++)
                                    {
                                        var classTypeInfo = arg1[i];
                                        // IndexOf returns the first equal entry, so a repeat of
                                        // the first class later in the list is handled as index 0
                                        // again rather than opened as a tab.
                                        if (list_month.Count == 0 && m_classTypeInfo == null)//切換Montage產品
                                        {
                                            if (arg1.IndexOf(classTypeInfo) == 0)
                                            {
                                                m_classTypeInfo = classTypeInfo;

                                                tQuoteView.SetGammaTypeIndex(m_classTypeInfo);
                                                commonLogs.Debug(this, "[OnEventPlatformMessage] 2 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);

                                                SetProductForDefaultAccount();

                                                SetShowStrikeCountByClassType();

                                                {
                                                    // Months are set before the posted work, which runs
                                                    // SetMonth and then rebuilds the month controls with
                                                    // every box checked. SetSelectedAccountToMdiWindow
                                                    // runs right away, before that posted work.
                                                    list_month = m_classTypeInfo.MonthList.ToList<string>();
                                                    ShowMonth = list_month.ToList<string>();
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        SetMonth();
                                                        lock (lockObj1)
                                                        {
                                                            if (comboBox_month.Items.Count > 1)
                                                            {
                                                                foreach (var cbi in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                                                {
                                                                    if (cbi.Tag == null || cbi.Tag.ToString() != "title")
                                                                    {
                                                                        comboBox_month.Items.Remove(cbi);
                                                                    }
                                                                }
                                                            }

                                                            foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                                                            {
                                                                TextBlock text = tb as TextBlock;
                                                                if (text != null && text.Tag.ToString() != "ALL")
                                                                {
                                                                    stackPanel_month.Children.Remove(text);
                                                                }
                                                            }

                                                            foreach (string month in list_month)
                                                            {
                                                                ComboBoxItem cb_item = new ComboBoxItem();
                                                                CheckBox cb = new CheckBox();
                                                                cb.FontSize = 13.0;
                                                                cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                                                cb.Content = month.StartsWith("20") ? month.Substring(2) : month;
                                                                cb.Tag = month;
                                                                cb.IsChecked = true;

                                                                cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                                                cb_item.Tag = month;
                                                                cb_item.Content = cb;
                                                                comboBox_month.Items.Add(cb_item);
                                                                commonLogs.Debug(this, "2 combobox add month " + month);

                                                                TextBlock tb = new TextBlock();
                                                                tb.Text = month.StartsWith("20") ? month.Substring(2) : month;
                                                                tb.Tag = month;
                                                                tb.Style = Resources["MonthTextStyle"] as Style;
                                                                stackPanel_month.Children.Add(tb);
                                                                tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                                                            }
                                                        }
                                                    }));
                                                    SetSelectedAccountToMdiWindow();
                                                }
                                            }
                                            else
                                            {
                                                if (i == 0)
                                                {
                                                    mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, true);
                                                }
                                                else
                                                {
                                                    mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, false);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (i == 0)
                                            {
                                                mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, true);
                                            }
                                            else
                                            {
                                                mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, false);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var arg1 = epa.Args as IList<Puzzle.Predefine.Domains.ClassTypeInfo>;
                                if (arg1 != null)
                                {
                                    for (int i = 0; i < arg1.Count; i++)
                                    {
                                        var classTypeInfo = arg1[i];
                                        if (arg1.IndexOf(classTypeInfo) == 0)
                                        {
                                            m_classTypeInfo = classTypeInfo;

                                            tQuoteView.SetGammaTypeIndex(m_classTypeInfo);
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] 3 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);

                                            SetProductForDefaultAccount();
                                            SetShowStrikeCountByClassType();
                                            {
                                                list_month = m_classTypeInfo.MonthList.ToList<string>();
                                                ShowMonth = list_month.ToList<string>();
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    SetMonth();

                                                    // After SetMonth, ShowMonth is reset to a clone of
                                                    // list_month so every month is shown, matching the
                                                    // all-checked boxes built next.
                                                    ShowMonth = Predefine.Utilities.ExtensionMethods.GetClone(this.list_month);

                                                    lock (lockObj1)
                                                    {
                                                        if (comboBox_month.Items.Count > 1)
                                                        {
                                                            foreach (var cbi in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                                            {
                                                                if (cbi.Tag == null || cbi.Tag.ToString() != "title")
                                                                {
                                                                    comboBox_month.Items.Remove(cbi);
                                                                }
                                                            }
                                                        }

                                                        foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                                                        {
                                                            TextBlock text = tb as TextBlock;
                                                            if (text != null && text.Tag.ToString() != "ALL")
                                                            {
                                                                stackPanel_month.Children.Remove(text);
                                                            }
                                                        }

                                                        foreach (string month in list_month)
                                                        {
                                                            ComboBoxItem cb_item = new ComboBoxItem();
                                                            CheckBox cb = new CheckBox();
                                                            cb.FontSize = 13.0;
                                                            cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                                            cb.Content = month.StartsWith("20") ? month.Substring(2) : month;
                                                            cb.Tag = month;
                                                            cb.IsChecked = true;

                                                            cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                                            cb_item.Tag = month;
                                                            cb_item.Content = cb;
                                                            comboBox_month.Items.Add(cb_item);
                                                            commonLogs.Debug(this, "3 combobox add month " + month);

                                                            TextBlock tb = new TextBlock();
                                                            tb.Text = month.StartsWith("20") ? month.Substring(2) : month;
                                                            tb.Tag = month;
                                                            tb.Style = Resources["MonthTextStyle"] as Style;
                                                            stackPanel_month.Children.Add(tb);
                                                            tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                                                        }
                                                    }
                                                }));
                                                SetSelectedAccountToMdiWindow();
                                            }
                                        }
                                        else
                                        {
                                            // Every other class in the list opens as a new tab
                                            // with false.
                                            mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, false);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the strike count saved for the current class. All and -1 both mean every
        /// strike, a value that does not parse falls back to 3, and a missing entry or file keeps
        /// the current count. The combo box is updated on the UI thread with its handler detached,
        /// so the change is neither saved again nor broadcast.
        /// </summary>
        public void SetShowStrikeCountByClassType()
        {
            try
            {
                commonLogs.Debug(this, "[SetShowStrikeCountByClassType] start");
                if (m_classTypeInfo != null && File.Exists(user_setting))
                {
                    string showStrikeCount;
                    showStrikeCount = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: "ShowStrikeCount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code, Default: "", Path: user_setting, Encoding: "utf-8", Size: 1024);

                    if (!string.IsNullOrEmpty(showStrikeCount))
                    {
                        if (showStrikeCount == "All")
                        {
                            m_show_strike_count = -1;
                        }
                        else if (!int.TryParse(showStrikeCount, out m_show_strike_count))
                        {
                            m_show_strike_count = 3;
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            if (comboBox_strike != null)
                            {
                                comboBox_strike.SelectionChanged -= comboBox_strike_SelectionChanged;
                            }
                            try
                            {
                                if (comboBox_strike != null)
                                {
                                    foreach (ComboBoxItem cbi in comboBox_strike.Items)
                                    {
                                        // SaveShowStrikeCountByClassType writes the integer, so
                                        // the All choice is stored as -1, and this match accepts
                                        // either the item's own tag or All for -1. For example, a
                                        // stored 5 selects the item tagged 5.
                                        if (cbi.Tag.ToString() == showStrikeCount || (cbi.Tag.ToString() == "All" && showStrikeCount == "-1"))
                                        {
                                            comboBox_strike.SelectedItem = cbi;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                            if (comboBox_strike != null)
                            {
                                comboBox_strike.SelectionChanged += comboBox_strike_SelectionChanged;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Writes the current count as an integer, so the All choice is stored as -1.
        /// </summary>
        public void SaveShowStrikeCountByClassType()
        {
            if (m_classTypeInfo != null)
            {
                TCoreAPI.Util.WriteString("OptionChains", "ShowStrikeCount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code, m_show_strike_count.ToString(), user_setting, "utf-8");
            }
        }

        private void ChangeTQuoteColumnHeaderVisibility()
        {
        }

        /// <summary>
        /// Loads a class passed by a new tab. Work is posted to the UI thread, and from there
        /// SetMonth and the month-control rebuild are posted again, so they run after the class and
        /// month lists are set; every month box starts checked.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo = parameter as Puzzle.Predefine.Domains.ClassTypeInfo;
            if (classTypeInfo != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        m_classTypeInfo = classTypeInfo;
                        tQuoteView.SetGammaTypeIndex(m_classTypeInfo);
                        commonLogs.Debug(this, "[SetNewTabParameter] 4 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);

                        SetProductForDefaultAccount();
                        SetShowStrikeCountByClassType();
                        {
                            list_month = classTypeInfo.MonthList.ToList<string>();
                            ShowMonth = list_month.ToList<string>();
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetMonth();
                                lock (lockObj1)
                                {
                                    if (comboBox_month.Items.Count > 1)
                                    {
                                        foreach (var cbi in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                        {
                                            if (cbi.Tag == null || cbi.Tag.ToString() != "title")
                                            {
                                                comboBox_month.Items.Remove(cbi);
                                            }
                                        }
                                    }

                                    foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                                    {
                                        TextBlock text = tb as TextBlock;
                                        if (text != null && text.Tag.ToString() != "ALL")
                                        {
                                            stackPanel_month.Children.Remove(text);
                                        }
                                    }

                                    foreach (string month in list_month)
                                    {
                                        ComboBoxItem cb_item = new ComboBoxItem();
                                        CheckBox cb = new CheckBox();
                                        cb.FontSize = 13.0;
                                        cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                        cb.Content = (month.StartsWith("20") ? month.Substring(2) : month);
                                        cb.Tag = month;
                                        cb.IsChecked = true;

                                        cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                        cb_item.Tag = month;
                                        cb_item.Content = cb;
                                        comboBox_month.Items.Add(cb_item);
                                        commonLogs.Debug(this, "4 combobox add month " + month);

                                        TextBlock tb = new TextBlock();
                                        tb.Text = (month.StartsWith("20") ? month.Substring(2) : month);
                                        tb.Tag = month;
                                        tb.Style = Resources["MonthTextStyle"] as Style;
                                        stackPanel_month.Children.Add(tb);
                                        tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                                    }
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                SetSelectedAccountToMdiWindow();
            }
        }

        // Unload 不能啟動UI的timer
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Starts a one-shot timer that unsubscribes after waitTime. A period of 0 makes the
            // callback run once, and the state true tells UnSubAll it came from the timer. A
            // second Unloaded after the timer fired returns at once, and a disposed view only
            // disposes the timer.
            commonLogs.Debug(this, "[UserControl_Unloaded] start");
            isUnload = true;

            if (bUnloadTimerReachTimeLimit)
            {
                commonLogs.Debug(this, "[UserControl_Unloaded] Unloaded 兩次 --> 不處理");
                return;
            }
            bUnloadTimerReachTimeLimit = false;

            if (isDispose)
            {
                if (unloadTimer != null)
                {
                    unloadTimer.Dispose();
                    unloadTimer = null;
                }
                return;
            }

            if (unloadTimer == null)
            {
                // An existing timer is rescheduled rather than replaced, so repeated unloads do
                // not pile up callbacks.
                unloadTimer = new Timer(new TimerCallback(UnSubAll), true, waitTime, 0);
            }
            else
            {
                unloadTimer.Change(waitTime, 0);
            }

            if (m_classTypeInfo != null)
            {
                commonLogs.Debug(this, "[UserControl_Unloaded] 啟動 unloadTimer " + m_classTypeInfo.ExchangeInfo.Code + " " + m_classTypeInfo.Code);
            }
        }

        /// <summary>
        /// Drops quote subscriptions, remembering the target symbol first so SubAll can restore it.
        /// From the timer it runs once per unload, guarded by bUnloadTimerReachTimeLimit, and
        /// unsubscribes both the target and tQuoteView. A direct call with false only unsubscribes
        /// tQuoteView.
        /// </summary>
        private void UnSubAll(object state)
        {
            bool fromUnloadTimer = (bool)state;

            if (!string.IsNullOrEmpty(targetQuoteView.viewModel.Symbol))
            {
                target_symbol = targetQuoteView.viewModel.Symbol;
                commonLogs.Debug(this, "[UnSubAll] target_symbol=" + target_symbol);
            }

            if (fromUnloadTimer)
            {
                if (bUnloadTimerReachTimeLimit == false)
                {
                    bUnloadTimerReachTimeLimit = true;
                    targetQuoteView.UnSubSymbol();
                    tQuoteView.UnSubAllByTimer();
                }
            }
            else
            {
                tQuoteView.UnSubAll();
            }
        }

        /// <summary>
        /// Restores what the timer dropped. With no remembered target symbol it returns, and
        /// tQuoteView is not resubscribed either.
        /// </summary>
        private void SubAll()
        {
            if (string.IsNullOrEmpty(target_symbol))
            {
                commonLogs.Debug(this, "[SubAll] target_symbol is null --> return!!");
                return;
            }

            targetQuoteView.SubSymbol(target_symbol);
            tQuoteView.SubAll();
        }

        /// <summary>
        /// Removes a month from the offered list and keeps the list sorted. SetMonth is posted only
        /// when the month was present, so removing an unknown month changes nothing. Posting lets
        /// the method be called from a worker thread, as btn_test2_Click does.
        /// </summary>
        public void DeleteMonth(string month)
        {
            try
            {
                commonLogs.Debug(this, "[DeleteMonth] month=" + month);
                bool bChg = false;
                if (list_month.Contains(month) == true)
                {
                    list_month.Remove(month);
                    bChg = true;
                }
                list_month.Sort();

                if(bChg)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        SetMonth();
                    }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Mirror of DeleteMonth: adds the month if absent, sorts the list, and posts SetMonth only
        /// on a real change.
        /// </summary>
        public void AddMonth(string month)
        {
            try
            {
                commonLogs.Debug(this, "[AddMonth] month=" + month);
                bool bChg = false;
                if (list_month.Contains(month) == false)
                {
                    list_month.Add(month);
                    bChg = true;
                }
                list_month.Sort();

                if(bChg)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        SetMonth();
                    }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Reacts to refreshed symbol classifications on a new thread. If no class is loaded it
        /// tries the codes from the last setting; if one is loaded it refetches it and shows all
        /// months. When neither the symbol list nor the hot months changed, it only fills missing
        /// expiry dates and days left and returns. Otherwise it ends in ResetAllData, which
        /// marshals the rebuild to the UI thread.
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            new Thread(new ThreadStart(delegate
            {
                try
                {
                    commonLogs.Debug(this, string.Format("[OnSymbolClassificationsUpdate] m_ExchangeInfo_code={0} m_ClassTypeInfo_code={1}", m_ExchangeInfo_code, m_ClassTypeInfo_code));

                    if (m_classTypeInfo == null)
                    {
                        if (!string.IsNullOrEmpty(m_ExchangeInfo_code) && !string.IsNullOrEmpty(m_ClassTypeInfo_code))
                        {
                            Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo = OptionChains.OptionChainsModule.SymbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
                            if (classTypeInfo != null)
                            {
                                m_classTypeInfo = classTypeInfo;
                                tQuoteView.SetGammaTypeIndex(m_classTypeInfo);

                                list_month = m_classTypeInfo.MonthList.ToList<string>();

                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) +
                                                                                                           " Exchange=" + m_classTypeInfo.ExchangeInfo.Code +
                                                                                                           " Code=" + m_classTypeInfo.Code +
                                                                                                           " HOT=" + m_classTypeInfo.HOT + " HOT2=" + m_classTypeInfo.HOT2);

                                SetProductForDefaultAccount();
                                SetShowStrikeCountByClassType();

                                // An unchanged symbol list means the chain on screen still
                                // matches, so nothing is reset.
                                if (CheckIfSymbolListIsChanged() == false)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo is null");
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(m_classTypeInfo.ExchangeInfo.Code) && !string.IsNullOrEmpty(m_classTypeInfo.Code))
                        {
                            Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo = OptionChains.OptionChainsModule.SymbolInfoService.GetClassTypeInfo(m_classTypeInfo.ExchangeInfo.Code, m_classTypeInfo.Code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
                            if (classTypeInfo != null)
                            {
                                m_classTypeInfo = classTypeInfo;
                                tQuoteView.SetGammaTypeIndex(m_classTypeInfo);

                                list_month = m_classTypeInfo.MonthList.ToList<string>();
                                ShowMonth = list_month.ToList<string>();

                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) +
                                                                                                           " Exchange=" + m_classTypeInfo.ExchangeInfo.Code +
                                                                                                           " Code=" + m_classTypeInfo.Code +
                                                                                                           " HOT=" + m_classTypeInfo.HOT + " HOT2=" + m_classTypeInfo.HOT2);


                                // A change in either hot month forces a full reset even when the
                                // symbols are the same, because SetMonth decides from the hot
                                // months which months are collapsed.
                                string newHot = m_classTypeInfo.HOT;
                                string newHot2 = m_classTypeInfo.HOT2;
                                bool hot_changed = false;
                                if (newHot != month_hot || newHot2 != month_hot2)
                                {
                                    commonLogs.Debug(this, "熱門月 有變更 month_hot=" + month_hot + " month_hot2=" + month_hot2 + " hot_new=" + newHot + " hot2_new=" + newHot2);
                                    hot_changed = true;
                                }
                                else
                                {
                                    commonLogs.Debug(this, "熱門月 沒有變更");
                                }

                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] ........1");
                                if (CheckIfSymbolListIsChanged() == false && hot_changed == false)
                                {
                                    commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] ........2");
                                    //重新計算剩餘天數
                                    try
                                    {
                                        // Only options with no EndDate yet are processed, so each
                                        // option's expiry is computed once. An expiry of 20240328
                                        // becomes 24/03/28 and is parsed back as 2024/03/28. The
                                        // trading day is the local clock shifted by
                                        // Common.diff_servertime seconds and cut to the date.
                                        // Common.GetTradingDate replaces it when it returns a
                                        // value, and the server date replaces it when QuoteType is
                                        // ExchangeReal. With trading day 2024/03/20, days left are
                                        // 8; negative counts are not stored.
                                        List<string> keys = new List<string>();
                                        foreach (OptionData optionData in tQuoteView.viewModel.dict_optionDataC.Values.ToList())
                                        {
                                            if (string.IsNullOrEmpty(optionData.EndDate))
                                            {
                                                string ExpirationDate = TCoreAPI.Util.GetExpirationDate(optionData.Symbol);
                                                if (ExpirationDate.Length >= 8)
                                                {
                                                    string _EndDate = ExpirationDate.Substring(2, 2) + "/" + ExpirationDate.Substring(4, 2) + "/" + ExpirationDate.Substring(6, 2);

                                                    DateTime trading_day_time_ = DateTime.Now;
                                                    trading_day_time_ = trading_day_time_.AddSeconds(Common.diff_servertime);
                                                    DateTime trading_day_time = Convert.ToDateTime(trading_day_time_.ToString("yyyy\\/MM\\/dd"));
                                                    string tradingDate = Common.GetTradingDate(optionData.Symbol);
                                                    if (!string.IsNullOrEmpty(tradingDate))
                                                    {
                                                        trading_day_time = DateTime.ParseExact(tradingDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                                                    }

                                                    if(gobalSetting.QuoteType == QuoteTypeEnum.ExchangeReal)
                                                    {
                                                        trading_day_time = DateTime.ParseExact(gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                                    }

                                                    DateTime endDateTime = Convert.ToDateTime("20" + _EndDate);
                                                    optionData.EndDate = _EndDate;
                                                    int calendardays = (endDateTime.Subtract(trading_day_time)).Days;
                                                    if (calendardays >= 0)
                                                    {
                                                        tQuoteView.viewModel.dict_month_CalendarDays[optionData.Month] = calendardays;
                                                        tQuoteView.viewModel.dict_endDate[optionData.Month] = _EndDate;
                                                    }

                                                    if (!keys.Contains(optionData.Month))
                                                    {
                                                        keys.Add(optionData.Month);
                                                    }
                                                }
                                            }
                                        }

                                        // Same computation for puts; a month already filled from
                                        // calls is overwritten with values from the puts.
                                        foreach (OptionData optionData in tQuoteView.viewModel.dict_optionDataP.Values.ToList())
                                        {
                                            if (string.IsNullOrEmpty(optionData.EndDate))
                                            {
                                                string ExpirationDate = TCoreAPI.Util.GetExpirationDate(optionData.Symbol);
                                                if (ExpirationDate.Length >= 8)
                                                {
                                                    string _EndDate = ExpirationDate.Substring(2, 2) + "/" + ExpirationDate.Substring(4, 2) + "/" + ExpirationDate.Substring(6, 2);

                                                    DateTime trading_day_time_ = DateTime.Now;
                                                    trading_day_time_ = trading_day_time_.AddSeconds(Common.diff_servertime);
                                                    DateTime trading_day_time = Convert.ToDateTime(trading_day_time_.ToString("yyyy\\/MM\\/dd"));
                                                    string tradingDate = Common.GetTradingDate(optionData.Symbol);
                                                    if (!string.IsNullOrEmpty(tradingDate))
                                                    {
                                                        trading_day_time = DateTime.ParseExact(tradingDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                                                    }

                                                    if (gobalSetting.QuoteType == QuoteTypeEnum.ExchangeReal)
                                                    {
                                                        trading_day_time = DateTime.ParseExact(gobalSetting.GetServerDate(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                                    }

                                                    DateTime endDateTime = Convert.ToDateTime("20" + _EndDate);
                                                    optionData.EndDate = _EndDate;
                                                    int calendardays = (endDateTime.Subtract(trading_day_time)).Days;
                                                    if (calendardays >= 0)
                                                    {
                                                        tQuoteView.viewModel.dict_month_CalendarDays[optionData.Month] = calendardays;
                                                        tQuoteView.viewModel.dict_endDate[optionData.Month] = _EndDate;
                                                    }

                                                    if (!keys.Contains(optionData.Month))
                                                    {
                                                        keys.Add(optionData.Month);
                                                    }
                                                }
                                            }
                                        }

                                        // Each month's days left are copied to its call title row
                                        // and to every call and put whose key starts with the
                                        // month.
                                        keys.Sort();
                                        foreach (string month in keys)
                                        {
                                            if (tQuoteView.viewModel.dict_month_CalendarDays.ContainsKey(month) && tQuoteView.viewModel.dict_month_CalendarDays.ContainsKey(month))
                                            {
                                                int _LeftDay = tQuoteView.viewModel.dict_month_CalendarDays[month];
                                                string _EndDate = tQuoteView.viewModel.dict_endDate[month];
                                                if (tQuoteView.viewModel.dict_optionDataC_title.ContainsKey(month))
                                                {
                                                    tQuoteView.viewModel.dict_optionDataC_title[month].LeftDay2 = _LeftDay;
                                                    tQuoteView.viewModel.dict_optionDataC_title[month].EndDate = _EndDate;
                                                }
                                                foreach (var key in tQuoteView.viewModel.dict_optionDataC.Keys)
                                                {
                                                    if (key.StartsWith(month))
                                                    {
                                                        tQuoteView.viewModel.dict_optionDataC[key].LeftDay2 = _LeftDay;
                                                    }
                                                }
                                                foreach (var key in tQuoteView.viewModel.dict_optionDataP.Keys)
                                                {
                                                    if (key.StartsWith(month))
                                                    {
                                                        tQuoteView.viewModel.dict_optionDataP[key].LeftDay2 = _LeftDay;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        commonLogs.Error(this, ex);
                                    }

                                    return;
                                }

                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] ........3");
                                SetShowStrikeCountByClassType();
                            }
                            else
                            {
                                commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo is null");
                            }
                        }
                    }

                    commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from OnSymbolClassificationsUpdate");
                    ResetAllData();
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            })).Start();
        }

        /// <summary>
        /// Unsubscribes on the calling thread, then uses Send, so the caller waits while the UI
        /// thread clears every tQuoteView cache and collection. The UI thread then reloads months
        /// through SetSnapShotMonth or SetMonth and rebuilds the month controls with every box
        /// checked. The method can therefore be called from OnSymbolClassificationsUpdate's worker
        /// thread; failures inside are logged, not thrown.
        /// </summary>
        public void ResetAllData()
        {
            try
            {
                UnSubAll(false);

                sync.Send(new SendOrPostCallback(delegate
                {
                    try
                    {
                        tQuoteView.viewModel.list_show_month.Clear();
                        tQuoteView.viewModel.list_sub_symbols.Clear();
                        tQuoteView.viewModel.list_sub_underlyings.Clear();

                        tQuoteView.viewModel.dict_list_price.Clear();

                        tQuoteView.viewModel.strike_strikePrice_map.Clear();
                        tQuoteView.viewModel.dict_symbol.Clear();
                        tQuoteView.viewModel.dict_Underlying.Clear();
                        tQuoteView.viewModel.dict_UnderlyingG.Clear();
                        tQuoteView.viewModel.dict_UnderlyingG_TickSize.Clear();
                        tQuoteView.viewModel.dict_UnderlyingF.Clear();
                        tQuoteView.viewModel.dict_target_tick_underlying.Clear();

                        tQuoteView.viewModel.dict_month_TDate.Clear();
                        tQuoteView.viewModel.dict_month_CalendarDays.Clear();
                        tQuoteView.viewModel.dict_endDate.Clear();
                        tQuoteView.viewModel.dict_showPriceList.Clear();
                        tQuoteView.viewModel.list_SetPRIADJ.Clear();

                        tQuoteView.viewModel.dict_priceData.Clear();
                        tQuoteView.viewModel.dict_optionDataC.Clear();
                        tQuoteView.viewModel.dict_optionDataP.Clear();

                        tQuoteView.viewModel.dict_priceData_title.Clear();
                        tQuoteView.viewModel.dict_optionDataC_title.Clear();
                        tQuoteView.viewModel.dict_optionDataP_title.Clear();

                        tQuoteView.viewModel.dict_symbol_setPRIADJ.Clear();


                        // ShowMonth is emptied but list_month is kept, so SetMonth below refills
                        // ShowMonth with every offered month.
                        ShowMonth.Clear();
                        tQuoteView.viewModel.priceDatas.Clear();
                        tQuoteView.viewModel.optionDatasCall.Clear();
                        tQuoteView.viewModel.optionDatasPut.Clear();

                        if (isSnapShot)
                        {
                            SetSnapShotMonth();
                        }
                        else
                        {
                            SetMonth();
                        }


                        lock (lockObj1)
                        {
                            if (comboBox_month.Items.Count > 1)
                            {
                                foreach (var cbi in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (cbi.Tag == null || cbi.Tag.ToString() != "title")
                                    {
                                        comboBox_month.Items.Remove(cbi);
                                    }
                                }
                            }

                            foreach (var tb in stackPanel_month.Children.Cast<object>().ToList())
                            {
                                TextBlock text = tb as TextBlock;
                                if (text != null && text.Tag.ToString() != "ALL")
                                {
                                    stackPanel_month.Children.Remove(text);
                                }
                            }

                            foreach (string month in list_month)
                            {
                                ComboBoxItem cb_item = new ComboBoxItem();
                                CheckBox cb = new CheckBox();
                                cb.FontSize = 13.0;
                                cb.Click += new RoutedEventHandler(CheckBox_month_Click);
                                cb.Content = month.StartsWith("20") ? month.Substring(2) : month;
                                cb.Tag = month;
                                cb.IsChecked = true;

                                cb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                cb_item.Tag = month;
                                cb_item.Content = cb;
                                comboBox_month.Items.Add(cb_item);
                                commonLogs.Debug(this, "5 combobox add month " + month);

                                TextBlock tb = new TextBlock();
                                tb.Text = month.StartsWith("20") ? month.Substring(2) : month;
                                tb.Tag = month;
                                tb.Style = Resources["MonthTextStyle"] as Style;
                                stackPanel_month.Children.Add(tb);
                                tb.MouseLeftButtonUp += new MouseButtonEventHandler(Text_month_MouseLeftButtonUp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }), null);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region test

        /// <summary>
        /// Publishes an open-widget request on the multi-widget channel for each of five fixed
        /// symbols, passing the order box type as the argument.
        /// </summary>
        private void btn_test1_Click(object sender, RoutedEventArgs e)
        {
            List<String> s_show_strike_date_month_sub = new List<string>();
            s_show_strike_date_month_sub.Add("TC.O.SSE.510050.202402.C.2.25");
            s_show_strike_date_month_sub.Add("TC.O.SSE.510050.202402.P.2.25");
            s_show_strike_date_month_sub.Add("TC.O.SSE.510050.202402.C.2.3");
            s_show_strike_date_month_sub.Add("TC.O.SSE.510050.202402.P.2.3");
            s_show_strike_date_month_sub.Add("TC.O.SSE.510050.202402.C.2.35");

            foreach (var symbol in s_show_strike_date_month_sub)
            {
                OpenWidgetEventPlatformArgs widgetInfo = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                widgetInfo.Symbol = symbol;
                widgetInfo.Args = gobalSetting.OrderBoxType;
                widgetInfo.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
                eventPlatformFactory.FetchEventPlatform(widgetInfo.EventPlatformChannel).Publish(widgetInfo);
            }
        }

        /// <summary>
        /// Removes a fixed month from a worker thread, which exercises the posted SetMonth in
        /// DeleteMonth.
        /// </summary>
        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
                {
                    DeleteMonth(month: "202001");
                })).Start();
        }

        /// <summary>
        /// Persists the ShowSetPRIADJ flag, already updated by binding, then rebuilds tQuoteView's
        /// price lists and runs ReSetATM for each month.
        /// </summary>
        private void checkBox_showSetPriADJ_Click(object sender, RoutedEventArgs e)
        {
            string file = Prop.AppRootPath + "UserSetting.ini";
            TCoreAPI.Util.WriteString("OptionChains", "ShowSetPRIADJ", viewModel.ShowSetPRIADJ ? "1" : "0", file, "utf-8");

            tQuoteView.viewModel.ReSetPriceList();
            foreach (string month in tQuoteView.viewModel.dict_list_price.Keys)
            {
                tQuoteView.viewModel.ReSetATM(month);
            }
        }

        /// <summary>
        /// Recomputes simulated quantities for the current page. It zeroes every option's SimQty
        /// and the underlying's, then replays each stored key that starts with SimPositionPage. The
        /// underlying is updated when the key is the page prefix followed by RealSymbol.
        /// </summary>
        public void ReQuerySimPosition()
        {
            targetQuoteView.viewModel.Position_SIM_Underlying = 0;
            foreach (var opData in tQuoteView.viewModel.dict_symbol.Values)
            {
                opData.SimQty = 0;
            }

            foreach (string key in tQuoteView.viewModel.dict_acc_sim_position.Keys)
            {
                if (key.StartsWith(SimPositionPage))
                {
                    tQuoteView.viewModel.UpdateSimQty(key);

                    if (!string.IsNullOrEmpty(targetQuoteView.viewModel.RealSymbol))
                    {
                        if (key == SimPositionPage + targetQuoteView.viewModel.RealSymbol)
                        {
                            tQuoteView.viewModel.UpdateUnderlyingSIMPositionQty();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the current page's simulated positions. Both grids are deselected, and quantity 0
        /// is sent to OrderService for each non-zero entry of this page whose symbol is in the
        /// chain or is the target. The whole dictionary is then emptied, other pages' entries
        /// included, while it stays locked for the pass.
        /// </summary>
        private void btn_clearSIMQty_Click(object sender, RoutedEventArgs e)
        {
            if (tQuoteView != null)
            {
                tQuoteView.dataGrid_Call.SelectedIndex = -1;
                tQuoteView.dataGrid_Put.SelectedIndex = -1;
            }

            lock (tQuoteView.viewModel.dict_acc_sim_position)
            {
                var lst_pos_key = tQuoteView.viewModel.dict_acc_sim_position.Keys.ToList<string>();
                foreach (string key in lst_pos_key)
                {
                    if (key.StartsWith(SimPositionPage))// Page1:
                    {
                        int pos_value = 0;
                        if (tQuoteView.viewModel.dict_acc_sim_position.TryGetValue(key, out pos_value))
                        {
                            if (pos_value != 0)
                            {
                                // Removing the prefix yields the symbol; key Page1:X gives X.
                                string symbol = key.Replace(SimPositionPage, "");
                                if (tQuoteView.viewModel.list_all_symbol.Contains(symbol) || targetQuoteView.viewModel.Symbol == symbol)
                                {
                                    OptionChains.OptionChainsModule.OrderService.SetSimPosition(key, 0, null);
                                    commonLogs.Debug(this, "SetSimPosition symbol=" + key + " qty=0");
                                }
                            }
                        }
                    }
                }
                tQuoteView.viewModel.dict_acc_sim_position.Clear();
            }
        }

        /// <summary>
        /// Closes the popup and opens the volatility-tracking widget for the loaded class; without
        /// a class nothing opens.
        /// </summary>
        private void btn_track_vol_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup.IsOpen = false;

            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs widgetInfo = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                widgetInfo.Args = MenuGroupItems.MENU_TrackVolatility;
                widgetInfo.ClassTypeInfo = m_classTypeInfo;
                widgetInfo.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
                eventPlatformFactory.FetchEventPlatform(widgetInfo.EventPlatformChannel).Publish(widgetInfo);
            }
        }

        /// <summary>
        /// Closes the popup and opens the skew chart for the loaded class; without a class nothing
        /// opens.
        /// </summary>
        private void btn_skew_chart_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup.IsOpen = false;

            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs widgetInfo = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                widgetInfo.Args = MenuGroupItems.MENU_SkewChartView;
                widgetInfo.ClassTypeInfo = m_classTypeInfo;
                widgetInfo.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
                eventPlatformFactory.FetchEventPlatform(widgetInfo.EventPlatformChannel).Publish(widgetInfo);
            }
        }

        /// <summary>
        /// Closes the popup and opens the position analyzer for the loaded class; without a class
        /// nothing opens.
        /// </summary>
        private void btn_position_analyzer_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup.IsOpen = false;

            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs widgetInfo = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                widgetInfo.Args = MenuGroupItems.MGPQM_COLUMN_POSITIONANALYZER;
                widgetInfo.ClassTypeInfo = m_classTypeInfo;
                widgetInfo.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
                eventPlatformFactory.FetchEventPlatform(widgetInfo.EventPlatformChannel).Publish(widgetInfo);
            }
        }
        /// <summary>
        /// 每當PositionTracker有推送當前持倉明細的時候，會觸發此函式
        /// </summary>
        /// <param name="obj"></param>
        private void OnPositionTrackerUpdate(object obj)
        {
            try
            {
                // Two payload shapes arrive: a triple of broker-account, underlying and summary,
                // or a pair of underlying and summary, which is stored under the empty-string
                // account. Pushes with an empty underlying, or with an empty account in the triple
                // form, are dropped. The latest summary replaces the previous one for the same
                // account and underlying, and totals are recomputed while the dictionary is
                // locked.
                var args = obj as Tuple<string, string, UnderlyingSumPosGreeks>;
                if (args == null)
                {
                    var args2 = obj as Tuple<string, UnderlyingSumPosGreeks>;
                    if (args2 != null)
                    {
                        string broker_account = string.Empty;
                        string underlying = args2.Item1; //Underlying
                        UnderlyingSumPosGreeks dct2 = args2.Item2;

                        if (string.IsNullOrEmpty(underlying)) { return; }

                        lock (dict_SummaryPosition)
                        {
                            if (!dict_SummaryPosition.ContainsKey(broker_account))
                            {
                                dict_SummaryPosition[broker_account] = new Dictionary<string, UnderlyingSumPosGreeks>(); //Underlying, SumPosGreeks
                            }

                            dict_SummaryPosition[broker_account][underlying] = dct2;

                            UpdateSummaryPositionGreeks();
                        }
                    }
                }
                else
                {
                    string broker_account = args.Item1; //Broker-Account
                    string underlying = args.Item2; //Underlying
                    UnderlyingSumPosGreeks dct = args.Item3;

                    if (string.IsNullOrEmpty(broker_account)) { return; }
                    if (string.IsNullOrEmpty(underlying)) { return; }

                    lock (dict_SummaryPosition)
                    {
                        if (!dict_SummaryPosition.ContainsKey(broker_account))
                        {
                            dict_SummaryPosition[broker_account] = new Dictionary<string, UnderlyingSumPosGreeks>(); //Underlying, SumPosGreeks
                        }

                        dict_SummaryPosition[broker_account][underlying] = dct;

                        UpdateSummaryPositionGreeks();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 更新sumary持倉希臘字母
        /// </summary>
        public void UpdateSummaryPositionGreeks(bool bFromFilterAccount = false)
        {
            // Sums the stored summaries into the Greeks and P&L rows of targetQuoteView. An
            // account counts only if it is in tQuoteView's account list and passes the filter. An
            // underlying counts only if it equals the first four dot-separated parts of the target
            // symbol. Each summary key, a month or Total, gets its own sums, and P&L is summed
            // only for Total.
            try
            {
                //篩選交易帳號 -> 清空風險指標
                if (bFromFilterAccount == true)
                {
                    // After a filter change every row is blanked first, so figures of accounts now
                    // excluded disappear even when the recomputation yields nothing.
                    foreach(MoneyGreeksData moneyGreeksData in targetQuoteView.dict_totalMoneyGreeksData.Values)
                    {
                        moneyGreeksData.Delta = "";
                        moneyGreeksData.Gamma = "";
                        moneyGreeksData.Theta = "";
                        moneyGreeksData.Vega = "";
                    }

                    foreach (MoneyGreeksData moneyGreeksData in targetQuoteView.dict_todayMoneyGreeksData.Values)
                    {
                        moneyGreeksData.Delta = "";
                        moneyGreeksData.Gamma = "";
                        moneyGreeksData.Theta = "";
                        moneyGreeksData.Vega = "";
                    }

                    foreach (PLData plData in targetQuoteView.dict_plData.Values)
                    {
                        plData.PL = "";
                        plData.TheoryPL = "";
                        plData.FloatingPL = "";
                        plData.ClosePL = "";
                    }
                }

                // Sixteen accumulators keyed by summary key: total and today Greeks, yesterday and
                // today P&L, and total, theoretical, floating and close P&L.
                Dictionary<string, decimal> dct_totalDelta = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalGamma = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalTheta = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalVega = new Dictionary<string, decimal>();

                Dictionary<string, decimal> dct_todayDelta = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_todayGamma = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_todayTheta = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_todayVega = new Dictionary<string, decimal>();

                Dictionary<string, decimal> dct_yearPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_yearTheoryPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_todayPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_todayTheoryPLData = new Dictionary<string, decimal>();

                Dictionary<string, decimal> dct_totalPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalTheoryPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalFloatPLData = new Dictionary<string, decimal>();
                Dictionary<string, decimal> dct_totalClosePLData = new Dictionary<string, decimal>();


                foreach (string broker_acc in dict_SummaryPosition.Keys.ToList<string>())
                {
                    List<TradingAccount> accounts = new List<TradingAccount>();
                    // The account list is copied under its lock so the match below works on a
                    // stable list.
                    lock (tQuoteView.viewModel.list_account)
                    {
                        accounts = tQuoteView.viewModel.list_account.ToList();
                    }
                    var m_tradingAcc__ = accounts.FirstOrDefault(x => (x.BrokerId + "-" + x.AccountId) == broker_acc);
                    if (m_tradingAcc__ != null)
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(broker_acc))
                        {
                            foreach (string underlying in dict_SummaryPosition[broker_acc].Keys.ToList<string>())
                            {
                                bool match_underlying = false;
                                if (!string.IsNullOrEmpty(targetQuoteView.viewModel.Symbol))
                                {
                                    // For target A.B.C.D.E the underlying key is A.B.C.D. A target
                                    // with fewer than four parts throws here, and the whole update
                                    // is logged and skipped.
                                    string[] tt=targetQuoteView.viewModel.Symbol.Split('.');
                                    string targetSymbol = string.Format("{0}.{1}.{2}.{3}", tt[0], tt[1], tt[2], tt[3]);
                                    if (!string.IsNullOrEmpty(targetQuoteView.viewModel.Symbol) && targetSymbol == underlying)
                                    {
                                        match_underlying = true;
                                    }
                                }

                                if (match_underlying)
                                {
                                    UnderlyingSumPosGreeks dct = dict_SummaryPosition[broker_acc][underlying];
                                    foreach (string i in dct.dctSummmary.Keys)
                                    {
                                        if (!dct_totalDelta.ContainsKey(i))
                                            dct_totalDelta[i] = 0;
                                        if (!dct_totalGamma.ContainsKey(i))
                                            dct_totalGamma[i] = 0;
                                        if (!dct_totalTheta.ContainsKey(i))
                                            dct_totalTheta[i] = 0;
                                        if (!dct_totalVega.ContainsKey(i))
                                            dct_totalVega[i] = 0;
                                        if (!dct_todayDelta.ContainsKey(i))
                                            dct_todayDelta[i] = 0;
                                        if (!dct_todayGamma.ContainsKey(i))
                                            dct_todayGamma[i] = 0;
                                        if (!dct_todayTheta.ContainsKey(i))
                                            dct_todayTheta[i] = 0;
                                        if (!dct_todayVega.ContainsKey(i))
                                            dct_todayVega[i] = 0;

                                        if (!dct_yearPLData.ContainsKey(i))
                                            dct_yearPLData[i] = 0;
                                        if (!dct_yearTheoryPLData.ContainsKey(i))
                                            dct_yearTheoryPLData[i] = 0;
                                        if (!dct_todayPLData.ContainsKey(i))
                                            dct_todayPLData[i] = 0;
                                        if (!dct_todayTheoryPLData.ContainsKey(i))
                                            dct_todayTheoryPLData[i] = 0;
                                        if (!dct_totalPLData.ContainsKey(i))
                                            dct_totalPLData[i] = 0;
                                        if (!dct_totalTheoryPLData.ContainsKey(i))
                                            dct_totalTheoryPLData[i] = 0;
                                        if (!dct_totalFloatPLData.ContainsKey(i))
                                            dct_totalFloatPLData[i] = 0;
                                        if (!dct_totalClosePLData.ContainsKey(i))
                                            dct_totalClosePLData[i] = 0;

                                        dct_totalDelta[i] = dct_totalDelta[i] + dct.dctSummmary[i].D_Delta;
                                        dct_totalGamma[i] = dct_totalGamma[i] + dct.dctSummmary[i].D_1PctGamma;
                                        dct_totalTheta[i] = dct_totalTheta[i] + dct.dctSummmary[i].D_Theta;
                                        dct_totalVega[i] = dct_totalVega[i] + dct.dctSummmary[i].D_Vega;

                                        dct_todayDelta[i] = dct_todayDelta[i] + dct.dctSummmary[i].D_TdDelta;
                                        dct_todayGamma[i] = dct_todayGamma[i] + dct.dctSummmary[i].D_1PctTdGamma;
                                        dct_todayTheta[i] = dct_todayTheta[i] + dct.dctSummmary[i].D_TdTheta;
                                        dct_todayVega[i] = dct_todayVega[i] + dct.dctSummmary[i].D_TdVega;

                                        // P&L strings are parsed only for the Total key; a string
                                        // that does not parse adds 0.
                                        if (i == "Total")
                                        {
                                            decimal Yd_PL = 0, Yd_TheoryPL = 0;
                                            {
                                                decimal.TryParse(dct.dctSummmary[i].YdOrgPnLString, out Yd_PL);
                                                decimal.TryParse(dct.dctSummmary[i].YdOrgTheoPnLString, out Yd_TheoryPL);
                                            }
                                            dct_yearPLData[i] = dct_yearPLData[i] + Yd_PL;
                                            dct_yearTheoryPLData[i] = dct_yearTheoryPLData[i] + Yd_TheoryPL;

                                            decimal Td_PL = 0, Td_TheoryPL = 0;
                                            {
                                                decimal.TryParse(dct.dctSummmary[i].TdBSPnLString, out Td_PL);
                                                decimal.TryParse(dct.dctSummmary[i].TdBSTheoPnLString, out Td_TheoryPL);
                                            }
                                            dct_todayPLData[i] = dct_todayPLData[i] + Td_PL;
                                            dct_todayTheoryPLData[i] = dct_todayTheoryPLData[i] + Td_TheoryPL;

                                            decimal Total_PL = 0, Total_TheoryPL = 0, Total_FloatPL = 0, Total_ClosePL = 0;

                                            decimal.TryParse(dct.dctSummmary[i].TotalPnLString, out Total_PL);
                                            decimal.TryParse((dct.dctSummmary[i].TotalTheoPnLString), out Total_TheoryPL);
                                            decimal.TryParse((dct.dctSummmary[i].TotalFloatPnLString), out Total_FloatPL);
                                            decimal.TryParse(dct.dctSummmary[i].TotalClosePnLString, out Total_ClosePL);

                                            dct_totalPLData[i] = dct_totalPLData[i] + Total_PL;
                                            dct_totalTheoryPLData[i] = dct_totalTheoryPLData[i] + Total_TheoryPL;
                                            dct_totalFloatPLData[i] = dct_totalFloatPLData[i] + Total_FloatPL;
                                            dct_totalClosePLData[i] = dct_totalClosePLData[i] + Total_ClosePL;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //總部位
                //清空過往風險指標
                foreach (MoneyGreeksData moneyGreeksData in targetQuoteView.dict_totalMoneyGreeksData.Values)
                {
                    // Rows whose month got no sum this time are blanked rather than removed.
                    if (!dct_totalDelta.ContainsKey(moneyGreeksData.Month))
                    {
                        moneyGreeksData.Delta = "";
                        moneyGreeksData.Gamma = "";
                        moneyGreeksData.Theta = "";
                        moneyGreeksData.Vega = "";
                    }
                }
                //顯示正確總部位
                foreach (string month in dct_totalDelta.Keys)
                {
                    MoneyGreeksData moneyGreeksData = null;
                    // Missing rows are created and added, then filled through
                    // ConvertToDollarGreeksString.
                    if (!targetQuoteView.dict_totalMoneyGreeksData.ContainsKey(month))
                    {
                        moneyGreeksData = new MoneyGreeksData(month);
                        targetQuoteView.dict_totalMoneyGreeksData[month] = moneyGreeksData;
                    }
                    else
                    {
                        moneyGreeksData = targetQuoteView.dict_totalMoneyGreeksData[month];
                    }

                    if (moneyGreeksData != null)
                    {
                        moneyGreeksData.Delta = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_totalDelta[month]);
                        moneyGreeksData.Gamma = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_totalGamma[month]);
                        moneyGreeksData.Theta = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_totalTheta[month]);
                        moneyGreeksData.Vega = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_totalVega[month]);
                    }
                }

                //今日交易
                //清空過往風險指標
                foreach (MoneyGreeksData moneyGreeksData in targetQuoteView.dict_todayMoneyGreeksData.Values)
                {
                    // Same blanking and filling for the today rows.
                    if (!dct_todayDelta.ContainsKey(moneyGreeksData.Month))
                    {
                        moneyGreeksData.Delta = "";
                        moneyGreeksData.Gamma = "";
                        moneyGreeksData.Theta = "";
                        moneyGreeksData.Vega = "";
                    }
                }
                //顯示正確今日交易
                foreach (string month in dct_todayDelta.Keys)
                {
                    MoneyGreeksData moneyGreeksData = null;
                    if (!targetQuoteView.dict_todayMoneyGreeksData.ContainsKey(month))
                    {
                        moneyGreeksData = new MoneyGreeksData(month);
                        targetQuoteView.dict_todayMoneyGreeksData[month] = moneyGreeksData;
                    }
                    else
                    {
                        moneyGreeksData = targetQuoteView.dict_todayMoneyGreeksData[month];
                    }

                    if (moneyGreeksData != null)
                    {
                        moneyGreeksData.Delta = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_todayDelta[month]);
                        moneyGreeksData.Gamma = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_todayGamma[month]);
                        moneyGreeksData.Theta = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_todayTheta[month]);
                        moneyGreeksData.Vega = OptionChains.OptionChainsModule.OrderService.ConvertToDollarGreeksString(dct_todayVega[month]);
                    }
                }

                //PLData
                //清空過往風險指標
                foreach (PLData plData in targetQuoteView.dict_plData.Values)
                {
                    // Without a Total sum, every P&L row is blanked.
                    if (!dct_totalDelta.ContainsKey("Total"))
                    {
                        plData.PL = "";
                        plData.TheoryPL = "";
                        plData.FloatingPL = "";
                        plData.ClosePL = "";
                    }
                }
                //顯示正確損益
                foreach (string month in dct_totalDelta.Keys)
                {
                    // Only the Total sums fill the three P&L rows Yd, Td and Total, formatted with
                    // N0, so 12345.6 shows as 12,346 with the current culture's group separator.
                    // Yd and Td carry no floating or close figure and show a dash.
                    if (month == "Total")
                    {
                        PLData plData = null;
                        plData = null;
                        if (!targetQuoteView.dict_plData.ContainsKey("Yd"))
                        {
                            plData = new PLData("Yd");
                            targetQuoteView.dict_plData["Yd"] = plData;
                        }
                        else
                        {
                            plData = targetQuoteView.dict_plData["Yd"];
                        }
                        if (plData != null)
                        {
                            plData.PL = dct_yearPLData[month].ToString("N0");
                            plData.TheoryPL = dct_yearTheoryPLData[month].ToString("N0");
                            plData.FloatingPL = "-";
                            plData.ClosePL = "-";
                        }

                        plData = null;
                        if (!targetQuoteView.dict_plData.ContainsKey("Td"))
                        {
                            plData = new PLData("Td");
                            targetQuoteView.dict_plData["Td"] = plData;
                        }
                        else
                        {
                            plData = targetQuoteView.dict_plData["Td"];
                        }
                        if (plData != null)
                        {
                            plData.PL = dct_todayPLData[month].ToString("N0");
                            plData.TheoryPL = dct_todayTheoryPLData[month].ToString("N0");
                            plData.FloatingPL = "-";
                            plData.ClosePL = "-";
                        }

                        plData = null;
                        if (!targetQuoteView.dict_plData.ContainsKey("Total"))
                        {
                            plData = new PLData("Total");
                            targetQuoteView.dict_plData["Total"] = plData;
                        }
                        else
                        {
                            plData = targetQuoteView.dict_plData["Total"];
                        }
                        if (plData != null)
                        {
                            plData.PL = dct_totalPLData[month].ToString("N0");
                            plData.TheoryPL = dct_totalTheoryPLData[month].ToString("N0");
                            plData.FloatingPL = dct_totalFloatPLData[month].ToString("N0");
                            plData.ClosePL = dct_totalClosePLData[month].ToString("N0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion test

        /// <summary>
        /// Receives the framework messages registered in the constructor, selected by group name,
        /// and applies each to this view without sending a message again.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionChains_ChangeShowStrike")
                {
                    if (m_classTypeInfo != null)
                    {
                        // The handler is detached while the selection changes, so this view
                        // neither saves nor broadcasts the count again. The sender already holds
                        // the new count, so the equality test below makes it skip the redraw.
                        comboBox_strike.SelectionChanged -= comboBox_strike_SelectionChanged;
                        // The message is exchange,code,count; a count that does not parse is
                        // treated as -1, meaning all strikes.
                        var s_broker_childmonth = MsgData.ToString().Split(',');
                        if (s_broker_childmonth[0] == m_classTypeInfo.ExchangeInfo.Code && s_broker_childmonth[1] == m_classTypeInfo.Code)
                        {
                            int show_strike_count = -1;
                            if (!int.TryParse(s_broker_childmonth[2], out show_strike_count))
                            {
                                show_strike_count = -1;
                            }
                            if (m_show_strike_count != show_strike_count)
                            {
                                m_show_strike_count = show_strike_count;
                                if (m_show_strike_count < 0)
                                {
                                    foreach (ComboBoxItem cbi in comboBox_strike.Items)
                                    {
                                        if (cbi.Tag.ToString() == "All")
                                        {
                                            comboBox_strike.SelectedItem = cbi;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (ComboBoxItem cbi in comboBox_strike.Items)
                                    {
                                        if (cbi.Tag.ToString() == m_show_strike_count.ToString())
                                        {
                                            comboBox_strike.SelectedItem = cbi;
                                            break;
                                        }
                                    }
                                }
                                tQuoteView.ChangeShowStrike();
                            }
                        }
                    }
                    comboBox_strike.SelectionChanged += comboBox_strike_SelectionChanged;
                }
                else if (Group.ToString() == "OptionChains_UpdateShowSetPRIADJ")
                {
                    // Re-reads the adjusted-contract flag, then rebuilds the price lists and runs
                    // ReSetATM for each month.
                    GetShowSetPRIADJByClassType();

                    tQuoteView.viewModel.ReSetPriceList();
                    foreach (string month in tQuoteView.viewModel.dict_list_price.Keys)
                    {
                        tQuoteView.viewModel.ReSetATM(month);
                    }
                }
                else if (Group.ToString() == "OptionChains_UpdateShowTodayTrade")
                {
                    // Matches Item_Click for the same setting. The menu check follows, and columns
                    // 4 and 5 of the montage grid get width 0 to hide the today-trade pair, or 90
                    // and one star to show it; the other columns keep the same widths either way.
                    bool isChecked = MsgData.ToString() == "1" ? true : false;
                    ShowTodayTrade = isChecked;
                    foreach (MenuItem menu in list_menuItem)
                    {
                        if (menu.Tag.ToString() == "ShowTodayTrade")
                        {
                            menu.IsChecked = isChecked;
                            break;
                        }
                    }

                    if (isChecked)
                    {
                        targetQuoteView.grid_montage.ColumnDefinitions[0].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[4].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[6].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[7].Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        targetQuoteView.grid_montage.ColumnDefinitions[0].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[4].Width = new GridLength(00);
                        targetQuoteView.grid_montage.ColumnDefinitions[5].Width = new GridLength(00);
                        targetQuoteView.grid_montage.ColumnDefinitions[6].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[7].Width = new GridLength(1, GridUnitType.Star);
                    }
                }
                else if (Group.ToString() == "OptionChains_UpdateShowPositionTrack")
                {
                    // Shows or collapses the whole montage grid to match the sender.
                    bool isChecked = MsgData.ToString() == "1" ? true : false;
                    ShowPositionTrack = isChecked;
                    foreach (MenuItem menu in list_menuItem)
                    {
                        if (menu.Tag.ToString() == "ShowPositionTrack")
                        {
                            menu.IsChecked = isChecked;
                            break;
                        }
                    }

                    if (isChecked)
                    {
                        targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else if (Group.ToString() == "OptionChains_UpdateLockAccount")
                {
                    // Only views whose window hash code equals the broadcast one take the state
                    // stored in dict_mdiWindow_isLockAccount.
                    if (this.MdiWindow != null)
                    {
                        string hashcode_str = MsgData.ToString();
                        int hashcode = this.MdiWindow.GetHashCode();
                        if (hashcode_str == hashcode.ToString() && dict_mdiWindow_isLockAccount.TryGetValue(this.MdiWindow.GetHashCode(), out bool lock_status))
                        {
                            viewModel.IsLockAccount = lock_status;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Reads the adjusted-contract flag from the INI. With no file the flag is unchanged, and
        /// with no class it is set true. Otherwise a missing key reads as empty and sets false,
        /// unlike the constructor, which treats a missing key as 1.
        /// </summary>
        private void GetShowSetPRIADJByClassType()
        {
            string file = Prop.AppRootPath + "UserSetting.ini";
            if (System.IO.File.Exists(file))
            {
                string strShowSetPRIADJ = "1";
                if (m_classTypeInfo != null)
                {
                    strShowSetPRIADJ = TCoreAPI.Util.ReadString(Section: "OptionChains", Key: "ShowSetPRIADJ", Default: "", Path: file, Encoding: "utf-8", Size: 10240);
                }
                if (strShowSetPRIADJ == "1")
                {
                    viewModel.ShowSetPRIADJ = true;
                }
                else
                {
                    viewModel.ShowSetPRIADJ = false;
                }
            }
        }

        /// <summary>
        /// Builds the setting menu once. Outside snapshot mode it adds the two checkable display
        /// items, checked from the current flags. The adjusted-contract item is added in both
        /// modes; its check state is two-way bound to ShowSetPRIADJ and its visibility bound to
        /// ShowSetPriADJVisibility. A view first built in snapshot mode keeps the shorter menu. The
        /// list is handed to the window on each call.
        /// </summary>
        private void SetSettingItem()
        {
            if (list_menuItem.Count == 0)
            {
                MenuItem menuItem = null;
                if (!isSnapShot)
                {
                    menuItem = new MenuItem();
                    list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = ShowTodayTrade;
                    menuItem.Header = Func.GetResource(key: "OptionChains.ShowTodayTrade", defaultValue: "显示当日交易").ToString();
                    menuItem.Tag = "ShowTodayTrade";
                    menuItem.Click += new RoutedEventHandler(Item_Click);

                    menuItem = new MenuItem();
                    list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = ShowPositionTrack;
                    menuItem.Header = Func.GetResource(key: "OptionChains.ShowPositionTrack", defaultValue: "显示行情与持仓监控").ToString();
                    menuItem.Tag = "ShowPositionTrack";
                    menuItem.Click += new RoutedEventHandler(Item_Click);
                }

                menuItem = new MenuItem();
                list_menuItem.Add(menuItem);
                menuItem.IsCheckable = true;
                menuItem.Header = Func.GetResource(key: "OptionChains.ShowSetPRIADJ", defaultValue: "显示除权息合约").ToString();
                menuItem.Tag = "ShowSetPRIADJ";
                menuItem.Click += new RoutedEventHandler(Item_Click);

                Binding binding = new System.Windows.Data.Binding();
                binding.Source = viewModel;
                binding.Path = new PropertyPath("ShowSetPRIADJ");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                menuItem.SetBinding(MenuItem.IsCheckedProperty, binding);

                Binding binding2 = new System.Windows.Data.Binding();
                binding2.Source = viewModel;
                binding2.Path = new PropertyPath("ShowSetPriADJVisibility");
                menuItem.SetBinding(MenuItem.VisibilityProperty, binding2);
            }

            if (mdiWindow != null)
            {
                mdiWindow.SetSettingItem(list_menuItem);
            }
        }

        /// <summary>
        /// Applies a menu item after its check state changed, including when SetSettingString calls
        /// it with the item already set. Display items change the montage grid and broadcast 1 or 0
        /// to sibling views. The adjusted-contract item persists the bound flag, broadcasts a
        /// reload and rebuilds the price lists.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null && menu.Tag != null)
            {
                if (menu.Tag.ToString() == "ShowTodayTrade")
                {
                    ShowTodayTrade = menu.IsChecked;

                    if (ShowTodayTrade)
                    {
                        targetQuoteView.grid_montage.ColumnDefinitions[0].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[4].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[6].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[7].Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        targetQuoteView.grid_montage.ColumnDefinitions[0].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        targetQuoteView.grid_montage.ColumnDefinitions[4].Width = new GridLength(00);
                        targetQuoteView.grid_montage.ColumnDefinitions[5].Width = new GridLength(00);
                        targetQuoteView.grid_montage.ColumnDefinitions[6].Width = new GridLength(90);
                        targetQuoteView.grid_montage.ColumnDefinitions[7].Width = new GridLength(1, GridUnitType.Star);
                    }

                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_DATA, ShowTodayTrade ? "1" : "0", "OptionChains_UpdateShowTodayTrade");
                }
                else if (menu.Tag.ToString() == "ShowPositionTrack")
                {
                    ShowPositionTrack = menu.IsChecked;

                    if (ShowPositionTrack)
                    {
                        targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_DATA, ShowPositionTrack ? "1" : "0", "OptionChains_UpdateShowPositionTrack");
                }
                else if (menu.Tag.ToString() == "ShowSetPRIADJ")
                {
                    // The two-way binding has already updated ShowSetPRIADJ when Click runs, so
                    // the INI receives the new value.
                    string file = Prop.AppRootPath + "UserSetting.ini";
                    TCoreAPI.Util.WriteString("OptionChains", "ShowSetPRIADJ", viewModel.ShowSetPRIADJ ? "1" : "0", file, "utf-8");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_DATA, null, "OptionChains_UpdateShowSetPRIADJ");

                    tQuoteView.viewModel.ReSetPriceList();
                    foreach (string month in tQuoteView.viewModel.dict_list_price.Keys)
                    {
                        tQuoteView.viewModel.ReSetATM(month);
                    }
                }
            }
        }

        private void btn_openWidget_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup.IsOpen = !PART_Popup.IsOpen;
        }

        private void btn_evaVol_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup_EvaVol.IsOpen = !PART_Popup_EvaVol.IsOpen;
        }

        /// <summary>
        /// Closes the popup and writes EvaVolType 0 and UseEvaVol 0 through ClearEvaVol.
        /// </summary>
        private void btn_clearEvaVol_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup_EvaVol.IsOpen = false;
            ClearEvaVol();
        }

        /// <summary>
        /// Reads the saved evaluation-volatility choice for the product and checks the matching
        /// menu items. It returns in snapshot mode, while QuoteAdvAPI is disconnected, or when
        /// there is no usable symbol. The key is the first four dot-separated parts of the first
        /// call of the first month, only for symbols starting with TC.O, with the SetPRIADJ suffix
        /// removed from the fourth part. For TC.O.EX.ABCQ.rest with suffix Q, the key is
        /// TC.O.EX.ABC.
        /// </summary>
        private void GetEvaVolSetting(List<string> lst_s)
        {
            try
            {
                if (isSnapShot)
                {
                    return;
                }
                if(quoteAdvAPIConnected == false)
                {
                    return;
                }
                if (lst_s.Count > 0)
                {
                    // The first month's entry is bar-joined, so its first part is one symbol. An
                    // empty first entry yields an empty symbol that fails the prefix test.
                    string[] ss = lst_s[0].Split('|');
                    if (ss.Length >0)
                    {
                        string symbol = ss[0];
                        if (symbol.StartsWith("TC.O"))
                        {
                            string[] s = symbol.Split('.');
                            if (s.Length >= 4)
                            {
                                m_GreeksParamKey = string.Format("{0}.{1}.{2}.{3}", s[0], s[1], s[2], s[3]);

                                InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                string setPRIADJ = instrumentInfo.SetPRIADJ;
                                if (!string.IsNullOrEmpty(setPRIADJ) && s[3].EndsWith(setPRIADJ))
                                {
                                    m_GreeksParamKey = string.Format("{0}.{1}.{2}.{3}", s[0], s[1], s[2], s[3].Substring(0, s[3].Length- setPRIADJ.Length));
                                }

                                greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                                QuoteAdvAPI.GetGreeksOptions(m_GreeksParamKey, 4, greeksParam);
                                commonLogs.Debug(this, "[GetEvaVolSetting] GetGreeksOptions " + m_GreeksParamKey + " 4 ExtCommands=" + greeksParam.ExtCommands);

                                // ExtCommands holds JSON such as EvaVolType 2 and UseEvaVol 1,
                                // which checks the second type item and enables and checks the use
                                // item. A missing key keeps the previous field value. A type
                                // outside 1 to 5 unchecks everything and disables the use item.
                                if (!string.IsNullOrEmpty(greeksParam.ExtCommands))
                                {
                                    JObject json = JsonConvert.DeserializeObject(greeksParam.ExtCommands) as JObject;
                                    if(json != null)
                                    {
                                        if(json["EvaVolType"] != null)
                                        {
                                            m_EvaVolType = json["EvaVolType"].ToString();
                                        }
                                        if (json["UseEvaVol"] != null)
                                        {
                                            m_UseEvaVol = json["UseEvaVol"].ToString();
                                        }

                                        menuItem_evaVol1.IsChecked = false;
                                        menuItem_evaVol2.IsChecked = false;
                                        menuItem_evaVol3.IsChecked = false;
                                        menuItem_evaVol4.IsChecked = false;
                                        menuItem_evaVol5.IsChecked = false;
                                        if(m_EvaVolType == "1")
                                        {
                                            menuItem_evaVol1.IsChecked = true;
                                            menuItem_useEvaVol.IsEnabled = true;
                                        }
                                        else if(m_EvaVolType == "2")
                                        {
                                            menuItem_evaVol2.IsChecked = true;
                                            menuItem_useEvaVol.IsEnabled = true;
                                        }
                                        else if (m_EvaVolType == "3")
                                        {
                                            menuItem_evaVol3.IsChecked = true;
                                            menuItem_useEvaVol.IsEnabled = true;
                                        }
                                        else if (m_EvaVolType == "4")
                                        {
                                            menuItem_evaVol4.IsChecked = true;
                                            menuItem_useEvaVol.IsEnabled = true;
                                        }
                                        else if (m_EvaVolType == "5")
                                        {
                                            menuItem_evaVol5.IsChecked = true;
                                            menuItem_useEvaVol.IsEnabled = true;
                                        }
                                        else
                                        {
                                            menuItem_evaVol1.IsChecked = false;
                                            menuItem_evaVol2.IsChecked = false;
                                            menuItem_evaVol3.IsChecked = false;
                                            menuItem_evaVol4.IsChecked = false;
                                            menuItem_evaVol5.IsChecked = false;
                                            menuItem_useEvaVol.IsChecked = false;
                                            menuItem_useEvaVol.IsEnabled = false;
                                        }

                                        if (menuItem_useEvaVol.IsEnabled)
                                        {
                                            if(m_UseEvaVol == "0")
                                            {
                                                menuItem_useEvaVol.IsChecked = false;
                                            }
                                            else
                                            {
                                                menuItem_useEvaVol.IsChecked = true;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Writes the current menu state to the Greeks options. EvaVolType is the number of the
        /// first checked type item, or empty if none is checked, and UseEvaVol is 1 when the use
        /// item is checked, else 0. It returns in snapshot mode, while disconnected, or before
        /// GetEvaVolSetting has built a key.
        /// </summary>
        private void SetEvaVolType()
        {
            if (isSnapShot)
            {
                return;
            }
            if (quoteAdvAPIConnected == false)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_GreeksParamKey))
            {
                return;
            }
            if (greeksParam == null)
            {
                greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
            }

            JObject json = new JObject();

            string EvaVolType = "";
            if (menuItem_evaVol1.IsChecked)
            {
                EvaVolType = "1";
            }
            else if (menuItem_evaVol2.IsChecked)
            {
                EvaVolType = "2";
            }
            else if (menuItem_evaVol3.IsChecked)
            {
                EvaVolType = "3";
            }
            else if (menuItem_evaVol4.IsChecked)
            {
                EvaVolType = "4";
            }
            else if (menuItem_evaVol5.IsChecked)
            {
                EvaVolType = "5";
            }
            json["EvaVolType"] = EvaVolType;

            string UseEvaVol = "0";
            if (menuItem_useEvaVol.IsChecked)
            {
                UseEvaVol = "1";
            }
            json["UseEvaVol"] = UseEvaVol;

            string ExtCommands = json.ToString(Formatting.None);
            greeksParam.ExtCommands = ExtCommands;
            QuoteAdvAPI.SetGreeksOptions(m_GreeksParamKey, 4, greeksParam);
            commonLogs.Debug(this, "[SetEvaVolType] SetGreeksOptions " + m_GreeksParamKey + " 4 " + ExtCommands);
        }

        /// <summary>
        /// Resets both values to 0 on the server, unchecks every menu item in stackPanel_evaVol and
        /// disables the use item. The same guards as SetEvaVolType apply, and when one of them
        /// returns early the menu is left as it is.
        /// </summary>
        private void ClearEvaVol()
        {
            if (isSnapShot)
            {
                return;
            }
            if (quoteAdvAPIConnected == false)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_GreeksParamKey))
            {
                return;
            }
            if (greeksParam == null)
            {
                greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
            }

            JObject json = new JObject();
            json["EvaVolType"] = "0";
            json["UseEvaVol"] = "0";
            string ExtCommands = json.ToString(Formatting.None);            
            greeksParam.ExtCommands = ExtCommands;
            QuoteAdvAPI.SetGreeksOptions(m_GreeksParamKey, 4, greeksParam);
            commonLogs.Debug(this, "[ClearEvaVol] SetGreeksOptions " + m_GreeksParamKey + " 4 " + ExtCommands);

            foreach (object obj in stackPanel_evaVol.Children)
            {
                MenuItem menu = obj as MenuItem;
                if (menu != null)
                {
                    menu.IsChecked = false;
                }
            }
            menuItem_useEvaVol.IsEnabled = false;
        }

        /// <summary>
        /// Makes the type items behave like radio buttons. If the item is unchecked after the
        /// click, it is checked again and nothing is written, so a type cannot be cleared by
        /// clicking it; clearing goes through btn_clearEvaVol_Click. Otherwise every other tagged
        /// item is unchecked, the use item is enabled and the choice is written.
        /// </summary>
        private void menuItem_evaVol_Click(object sender, RoutedEventArgs e)
        {
            if (isSnapShot)
            {
                return;
            }

            MenuItem menu = sender as MenuItem;
            if(menu.IsChecked == false)
            {
                menu.IsChecked = true;
                return;
            }

            foreach (object obj in stackPanel_evaVol.Children)
            {
                MenuItem menu2 = obj as MenuItem;
                if (menu2 != null)
                {
                    if (menu != menu2 && menu2.Tag != null)
                    {
                        menu2.IsChecked = false;
                    }
                }
            }
            menuItem_useEvaVol.IsEnabled = true;
            SetEvaVolType();
        }

        private void menuItem_useEvaVol_Click(object sender, RoutedEventArgs e)
        {
            SetEvaVolType();
        }

        /// <summary>
        /// Switches between snapshot and live data: a date other than today enters snapshot mode
        /// for that yyyyMMdd date, and today returns to live mode. Either way subscriptions are
        /// reset, the montage and EvaVol controls adapt, months reload, and tQuoteView gets the
        /// cached m_lst_s and m_lst_month. A cleared date returns at once, so btn_current_Click can
        /// set it to null.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (datePicker.SelectedDate == null) return;
            DateTime dt = datePicker.SelectedDate.Value;
            tQuoteView.text_loading.Text = Func.GetResource(key: "OptionChains.column.50", defaultValue: "资料载入中...").ToString();
            tQuoteView.border_loading.Visibility = Visibility.Visible;
            tQuoteView.border_noData.Visibility = Visibility.Collapsed;

            if (dt.ToString("yyyyMMdd") != DateTime.Now.ToString("yyyyMMdd"))
            {
                isSnapShot = true;
                SnapShotDate = dt.ToString("yyyyMMdd");
                SnapShotProduct = "";

                commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from datePicker_SelectedDateChanged date=" + dt.ToString());
                ResetAllData();

                SetSnapShotMode();
                SetSnapShotMonth();
                btn_current.Visibility = Visibility.Visible;
            }
            else
            {
                isSnapShot = false;
                SnapShotDate = "";
                SnapShotProduct = "";
                commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from datePicker_SelectedDateChanged date=" + dt.ToString());
                ResetAllData();

                SetSnapShotMode();
                SetMonth();
                btn_current.Visibility = Visibility.Collapsed;
            }

            tQuoteView.viewModel.SetUnderlying(m_lst_s, m_lst_month);
        }

        private void datePicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            // The calendar ends at yesterday, so today is not offered as a snapshot date.
            datePicker.DisplayDateEnd = DateTime.Now.AddDays(-1);
        }

        /// <summary>
        /// Snapshot mode hides the montage grid and the EvaVol button; live mode shows both and
        /// sets montage column 2 to width 0.
        /// </summary>
        private void SetSnapShotMode()
        {
            if (isSnapShot)
            {
                targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Collapsed;
                btn_evaVol.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(0);
                targetQuoteView.grid_montage.Visibility = System.Windows.Visibility.Visible;
                btn_evaVol.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns to live data. Clearing the date picker raises its handler, which returns because
        /// the date is null. The month lists and caches are cleared, the class is looked up again
        /// from the stored codes, and SetMonth then runs.
        /// </summary>
        private void btn_current_Click(object sender, RoutedEventArgs e)
        {
            datePicker.SelectedDate = null;
            tQuoteView.text_loading.Text = Func.GetResource(key: "OptionChains.column.50", defaultValue: "资料载入中...").ToString();
            tQuoteView.border_loading.Visibility = Visibility.Visible;
            tQuoteView.border_noData.Visibility = Visibility.Collapsed;
            isSnapShot = false;
            SnapShotDate = "";
            SnapShotProduct = "";

            ShowMonth.Clear();
            list_month_hot.Clear();
            list_month.Clear();

            commonLogs.Debug(this, "do UnSubSymbol list_sub_symbols from btn_current_Click");
            ResetAllData();
            Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo = OptionChains.OptionChainsModule.SymbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
            if (classTypeInfo != null)
            {
                m_classTypeInfo = classTypeInfo;
                tQuoteView.SetGammaTypeIndex(m_classTypeInfo);
            }
            m_lst_s.Clear();
            m_lst_month.Clear();
            SetSnapShotMode();
            SetMonth();
            btn_current.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Registers the class with the window for its default account. Both must be present, so
        /// this is called wherever either one is set.
        /// </summary>
        private void SetProductForDefaultAccount()
        {
            if (m_classTypeInfo != null)
            {
                if (mdiWindow != null)
                {
                    this.mdiWindow.SetProductForDefaultAccount(m_classTypeInfo, this);
                }
            }
        }
    }
}
