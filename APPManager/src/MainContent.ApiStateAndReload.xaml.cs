/*
 * Holds the process-wide state of MainContent as static fields: handles to the member, quote and
 * trade API objects with their connection flags and counters, single instances of setting pages
 * and their windows, configuration strings, and collections for apps, layouts, processes and
 * updates. Because every field is static, all instances and every part of this partial class read
 * and write the same values. The instance methods act on that state around login. ReloadSetting
 * replaces the setting objects and discards their windows. ReloadWindow hides the login window and
 * runs the risk notices before pushing data to the member API, and DequeueCommandMsgQueue launches
 * a pending shortcut app, loads the default layout and arms the force-update timer, while smaller
 * helpers raise the administrator flag, show a login dialog, lock and unlock the desktop, and
 * signal Done2 after a fixed wait.
 */
using APPManager.SystemManager;
using I4Framework;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Timer = System.Threading.Timer;
using System.Net.Sockets;
using CefSharp;
using TCoreAPI;
using System.Windows.Threading;
using CefSharp.Wpf;
using Xceed.Wpf.Toolkit;
using System.CodeDom.Compiler;
using ReadINI;
using CertificateManager;
using CertificateManager.Models;
using static I4Framework.Define;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.CodeDom;
using System.Security.Policy;
using Microsoft.Win32;
using System.Windows.Automation;
using System.ComponentModel.Design.Serialization;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Static reference that starts null; readers must allow for null until it has been
        /// assigned.
        /// </summary>
        public static MainContent self = null;
        public static TCMemberLoginAPILib.MemberLoginAPI memberAPI = null;
        public static TCTradeAccountAPILib.TradeAccount TradeAccountAPI = null;
        public static TCQuoteAccountAPILib.QuoteAccount QuoteAccountAPI = null;
        public static TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
        public static TCTradeAdvAPILib.TradeAdvAPI TradeAdvAPI = null;
        /// <summary>
        /// Static and shared by all instances, so any code that locks on it serializes with every
        /// other holder in the process.
        /// </summary>
        public static object TradeCustomLockObj = new object();
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Connection flags for the API handles above; all start false, so code checking them
        /// treats an API as disconnected until its flag is set.
        /// </summary>
        public static bool memberAPI_connected = false;
        public static bool quoteAPI_connected = false;
        public static bool quoteAccountAPI_connected = false;
        public static bool quoteAdvAPI_connected = false;
        public static bool tradeAccountAPI_connected = false;
        public static bool tradeAdvAPI_connected = false;
        /// <summary>
        /// Counters paired with four of the connection flags, all starting at zero.
        /// </summary>
        public static int quoteAccountAPI_connect_count = 0;
        public static int quoteAdvAPI_connect_count = 0;
        public static int tradeAccountAPI_connect_count = 0;
        public static int tradeAdvAPI_connect_count = 0;

        private static int windowSate = 0;
        private static bool showManager = true;


        #region AppListPage
        public static AppList page1 = null;
        public static AdvanceSetting page8 = null;       
        public static LayoutSetting page9 = null;
        public static AppList2 page1_2 = null;
        public static AppManagement page2_2 = null;
        public static SystemSettingPage page3_2 = null;
        public static AppList3 page1_3 = null;
        #endregion

        #region SystemManager
        public static APPManager.SystemManager.TradeAccount page3 = null;
        public static APPManager.SystemManager.QuoteAccountEX page4 = null;
        public static APPManager.SystemManager.Setting page5 = null;
        public static APPManager.SystemManager.Help page6 = null;
        public static Language page7 = null;
        public static APPManager.SystemManager.TradeAccountGroup page10 = null;
        public static APPManager.SystemManager.WorkSpace page11 = null;
        public static APPManager.SystemManager.RiskSetting riskSetting = null;
        public static SlicedSetting slicedSetting = null;
        public static InvestGroupSetting investGropuSetting = null;
        public static TradePreference tradePreference = null;
        public static QuotePreference quotePreference = null;
        public static AdjustedPriceSetting adjustedPriceSetting = null;
        public static APPManager.SystemManager.GeneralSetting generalSetting = null;
        public static MarketConvertSetting marketConvertSetting = null;
        public static APPManager.SystemManager.ChasingSetting chasingSetting = null;
        public static APPManager.SystemManager.CommissionSetting commissionSetting = null;
        public static APPManager.SystemManager.SpreadStrategySetting spreadStraetgySetting = null;
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow0 = null;
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow1 = null;
        #endregion

        public static int appstore_connect_error_count = 0;
        /// <summary>
        /// Built by plain concatenation when the type is initialized, so Prop.AppRootPath must
        /// already end with a path separator; a root of C:\App\ gives C:\App\UserSetting.ini. Later
        /// changes to AppRootPath are not reflected in this value.
        /// </summary>
        public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        public static string AppManagerExeName = "AppManager.exe";
        public static string TCSystemName = "";
        public static string TACRegion = "";
        public static string AppFilesPath = "";
        public static string AppTagsPath = "";
        public static string AppImagesPath = "";
        public static string appPath = "";
        public static string controllerPath = "";
        public static string ExternalPath = "";
        public static string CEFLogPath = "";
        public static bool isReviewVersion = false;
        public static string AppStore_URL = "";
        public static bool isServerNET46 = false;
        public static bool useNET46 = false;
        public static List<string> list_AppStore_URL = new List<string>();
        public static string ServerURL = "";
        public static List<string> list_ServerURL = new List<string>();
        public static string TAC_URL = "";

        public static string AppRegions = "";
        public static int SystemTrayMessageTimeout = 0;
        private static Boolean islogined = false;
        public static string AppCategoryOrder = "";
        public static bool CEFInitResult = false;
        public static string CEFVersion = "";
        public static string UpdateBeta = "0";

        public static List<TradingAccount> list_trading_account = new List<TradingAccount>();

        public static string login_id = "";
        public static string member_expire = "";
        public static string member_expire_asp = "";
        /// <summary>
        /// int.MinValue marks a day count that has not been computed yet, keeping it apart from
        /// real results such as 0 or a negative number of days.
        /// </summary>
        public static int member_left_day = int.MinValue;
        public static int member_left_day_asp = int.MinValue;
        public static bool is_member_expired = false;
        public static bool is_member_expired_asp = false;
        public static bool is_already_check_member_exipred = false;
        public static string url_locale = "";
        public static string ShowApps = "1";
        /// <summary>
        /// Default browser window size in WPF units, kept until other code overwrites these values.
        /// </summary>
        public static double WebBrowserWindowWidth = 735;
        public static double WebBrowserWindowHeight = 675;
        /// <summary>
        /// Through the alias above this is a System.Threading.Timer, whose callback runs on a
        /// thread-pool thread rather than the dispatcher thread.
        /// </summary>
        public static Timer updateTimer = null;
        public static int timerStartTime = 0;
        public static Timer IsRemoteDesktopTimer = null;
        public static string AppServiceKeyList = "";
        public static string NewAppManager = "";

        
        public static string MainWindowPostfix = "";
        public static string AppExtendedResources = "";
        public static string EnableEdu = "";


        public static List<string> AppItemOrder = new List<string>();
        public static List<AppListItemBig> list_appListItemBig = new List<AppListItemBig>();
        public static List<AppListItemBig2> list_appListItemBig2 = new List<AppListItemBig2>();
        public static List<AppListItemSmall> list_appListItemSmall = new List<AppListItemSmall>();
        public static List<AppListItemSmall2> list_appListItemSmall2 = new List<AppListItemSmall2>();
        public static List<string> FavoriteApps = new List<string>();
        public static Dictionary<string, List<MenuItem>> dict_custom_menu = new Dictionary<string, List<MenuItem>>();

        
        public static System.Windows.Forms.NotifyIcon m_notifyIcon = null;
        /// <summary>
        /// Null until assigned; CloseDone2Set signals it only when it is not null, so waiting
        /// threads are released only if an event exists.
        /// </summary>
        private static ManualResetEvent Done2 = null;
        public static string region = "";

        //Silent Mode
        public static string DoNotShowMainWindow = "";
        public static string ShowAllSettingWindow = "";
        public static Dictionary<string, string> dict_appName = new Dictionary<string, string>();

        public static Hashtable alertAppid = new Hashtable();
        public static SystemTrayMessageBoxContainer messageBoxContainer = new SystemTrayMessageBoxContainer();
        /// <summary>
        /// Created during type initialization, so the first use of any static member of MainContent
        /// builds this WPF popup on whichever thread made that use.
        /// </summary>
        public static Popup notifyWin = new Popup();
        public static List<string> list_broker_list = null;
        public static string IsVisible = "";
        public static string UseRunKey = "0";

        public static AppStoreWindow appStoreWin = null;
        public static APPManager.SystemManager.AllSettingWindow allSettingWin = null;
        public static APPManager.SystemManager.ConnectionWindow connWin = null;
        public static APPManager.SystemManager.HelpWindow helpWin = null;
        public static APPManager.SystemManager.TradeAccountGroupWindow tradeAccountGroupWin = null;
        public static AnnouncementWindow announceWin = null;
        public static APPManager.SystemManager.QuoteAccountWindow quoteWin = null;
        public static APPManager.SystemManager.PriceDisplayWindow priceWin = null;
        public static APPManager.SystemManager.SettingWindow settingWin = null;
        public static APPManager.SystemManager.RiskSettingWindow riskWin = null;
        public static MarketConvertSettingWin marketConvertWin = null;
        public static SlicedSettingWindow slicedWin = null;
        public static InvestGroupSettingWindow investWin = null;
        public static APPManager.SystemManager.MCgoSettingWindow mcgoWin = null;
        public static LayoutSettingWindow layoutSettingWin = null;
        public static APPManager.SystemManager.GeneralSettingWindow generalSettingWin = null;
        public static TradePreferenceWindow tradePreferenceWin = null;
        public static QuotePreferenceWindow quotePreferenceWin = null;
        public static APPManager.SystemManager.GreeksSettingWindow2 greeksSettingWin = null;
        public static APPManager.SystemManager.ChasingSettingWindow chasingSettingWin = null;
        public static APPManager.SystemManager.CommissionSettingWindow commissionSettingWin = null;
        public static ErrorReportListWindow errorReportListWin = null;
        public static APPManager.SystemManager.SpreadStrategySettingWindow spreadStrategySettingWin = null;
        public static APPManager.SystemManager.ReportMonitorSettingWindow reportMonitorSettingWin = null;

        public static ServerTimeData serverTimeData = new ServerTimeData();
        public static string ReplayDataType = "";
        public static List<string> list_mc_exe_path = new List<string>();

        public static bool extern_login = false;
        public static string extern_id = "";
        public static string extern_pwd = "";
        public static string extern_broker = "";
        public static string extern_account = "";
        public static string extern_args = "";

        public static bool canQueryPermission = false;
        public static string sim_broker = "";
        public static string QueryAddress = "";
        public static string QuoteConnectionMode = "0";

        /// <summary>
        /// ConcurrentDictionary rather than Dictionary, so these two tables can be read and updated
        /// from several threads without an outer lock.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_system_update_title = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, string> dict_system_update_info = new ConcurrentDictionary<string, string>();
        public static List<string> list_mcdrm = new List<string>();
        public static string NeedTradePassword = "";
        public static string NeedTradePassword_BrokerAcc = "";
        public static string TradePassword = "";

        /// <summary>
        ///use AppManagerBinaryEx instead of AppManagerBinary
        /// </summary>
        public static bool useAppManagerBinaryEx = false;
        /// <summary>
        /// use AppBinaryEx instead of AppBinary
        /// </summary>
        public static bool useAppBinaryEx = false;
        /// <summary>
        /// When true, DequeueCommandMsgQueue skips LoadDefaultAppLayout even for a logged-in user.
        /// </summary>
        public static bool RespawnMode = false;
        public static bool ServerClientMode = false;
        public static double normalWidth = 0;
        public static double normalHeight = 0;
        public static System.Net.WebProxy m_proxy = null;
        public static Dictionary<string, ShowSettlementWindow> dict_settlementWin = new Dictionary<string, ShowSettlementWindow>();
        private static bool isLoaded = false;
        private static List<string> list_default_layout_appid = new List<string>();
        private static bool alreadyCheckUpdate = false;

        public static bool flag_CheckUpdate_0 = false;
        public static bool flag_CheckUpdate_1 = false;
        /// <summary>
        /// first_AfterTCoreConnected starts true, so the first pass after a TCore connection can be
        /// told apart from later ones.
        /// </summary>
        private static int TCore_ReConnect_count = 0;
        private static bool first_AfterTCoreConnected = true;
        public static List<TradePasswordWindow> list_TradePasswordWindow = new List<TradePasswordWindow>();
        public static Dictionary<string, int> dict_orderCount = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_fillCount = new Dictionary<string, int>();
        public static int m_MarketingCount = 0;
        public static string History_DataPath = "";

        /// <summary>
        /// Concurrent queues, so items can be enqueued and dequeued from different threads; each
        /// sits beside a worker field of the matching type.
        /// </summary>
        private static ConcurrentQueue<MemberAPIOnSetTopicStruct> TopicQueue = new ConcurrentQueue<MemberAPIOnSetTopicStruct>();
        private static TopicWorker worker_topic = null;

        private static ConcurrentQueue<MemberAPICommandMsgStruct> CommandMsgQueue = new ConcurrentQueue<MemberAPICommandMsgStruct>();
        private static CommandMsgWorker worker_commandMsg = null;

        public static ConcurrentDictionary<string, int> dict_statusInfo = new ConcurrentDictionary<string, int>();

        public static Dictionary<string, string> manager_update_info = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_ver = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_fver = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_finfo = new Dictionary<string, string>();


        /// <summary>
        /// -1 marks that no server index has been chosen yet, since valid list indexes start at 0.
        /// </summary>
        private static int PreLoadAppsIdFromServer_server_idx = -1;
        public static Dictionary<string, string> dict_appid_install_ver = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_appid_server_ver = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_appid_update_info = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_appid_app_name = new Dictionary<string, string>();
        public static List<string> update_queue = new List<string>();

        /// <summary>
        /// Starts true; DequeueCommandMsgQueue sets it to false before deciding whether to load the
        /// default layout, so it is cleared even when no layout is loaded.
        /// </summary>
        public static bool isFirstLoadDefaultAppLayout = true;
        public static Hashtable hash_cate_des = new Hashtable();
        public static List<layout_appid> layout_list_app = new List<layout_appid>();
        private static bool need_start_UpdateI4Framework = false;
        private static bool isSystemUpdating = false;
        private static string[] wait_for_kill_appids = new string[] { "A00102", "A00124", "A00190" };
        private static Boolean isFirstTimeHideWindow = true;
        public static Window loginWin = null;
        public static Window accountBindingWindow = null;
        /// <summary>
        /// Both windows are constructed during type initialization, so whichever thread first
        /// touches a static member of MainContent creates them; WPF requires that thread to be STA,
        /// and the windows then stay bound to its dispatcher.
        /// </summary>
        public static TeachWindow teachWin = new TeachWindow();
        public static StartupWindow startWin = new StartupWindow();
        private static List<Process> list_wait_app_close = new List<Process>();
        public static Hashtable hash_pid_uid = new Hashtable();
        public static Hashtable hash_layout_appid = new Hashtable();
        public static List<string> list_autoCheckSettlement_account = new List<string>();
        public static List<string> list_do_not_show_margin_center_url = new List<string>();
        public static List<string> list_autoStartGreeks = new List<string>();

        public static SystemMessageLogViewer systemMessageLogViewer = null;

        public static Dictionary<int, string> dict_processId_layoutName = new Dictionary<int, string>();
        public static string json_appIdList = "";
        

        private static PasswordBox passwordBox_unlock = null;

        public static string RememberID = "0";
        public static string RememberPassword = "0";
        public static string AutoLogin = "0";

        private static System.Diagnostics.Process tcore_process = null;

        public static int TCoreLoginTime = 0;

        public static Dictionary<string, DialogWindow_ChangePassword> dict_changePwd_win = new Dictionary<string, DialogWindow_ChangePassword>();

        
        public static List<string> list_changePwd_brokerAcc = new List<string>();


       
        public static List<string> list_keepAliveAppID = new List<string>();
        public static Dictionary<String, string> dict_autoRunAppID = new Dictionary<string, string>();
        public static string DCoreExpireAt = "";
        public static string WingModel = "";
        public static bool IsApiUser = false;

        public static string strCOM = "";

        public static Dictionary<string, List<int>> dict_appid_silent_process_id = new Dictionary<string, List<int>>();
        public static Dictionary<string, string> dict_force_update = new Dictionary<string, string>();
        public static string VIP_APP = "";

        public static Hashtable hash_update_system2 = new Hashtable();

        /// <summary>
        /// -1 marks these values as not yet set, so 0 stays a valid value; the trade_count fields
        /// below start at 0 instead.
        /// </summary>
        public static int tradecc = -1;
        public static int tradecc_s = -1;
        public static int tradecc_f = -1;
        public static int tradecc_o = -1;
        public static int maxcc = -1;
        public static int trade_count = 0;
        public static int trade_count_s = 0;
        public static int trade_count_f = 0;
        public static int trade_count_o = 0;

        private static Dictionary<int, struct_ExecuteApp> dict_processID_execParam = new Dictionary<int, struct_ExecuteApp>();
        /// <summary>
        /// Matches the Win32 HWND_TOPMOST handle value of -1, which SetWindowPos takes to place a
        /// window above all non-topmost windows.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// Static lock object, so every instance that locks on it shares the same lock.
        /// </summary>
        private static object writeLock = new object();
        private static int error_flag = 0;
        public static string run_as_appid = "";
        public static APPManager.SystemManager.BrokerListWindow win_broker = null;
        public static List<string> list_broker_acc_remember_pwd = new List<string>();

        /// <summary>
        /// Queries administrator status through Common.IsCurrentUserAdmin(false) and only ever
        /// raises Common.IsInRole_Administrator from false to true; an existing true value is never
        /// lowered, and a false result changes nothing. Exceptions are logged against
        /// Application.Current and not passed on.
        /// </summary>
        private void SetDevTool()
        {
            try
            {
                bool isCurrentUserAdmin = Common.IsCurrentUserAdmin(false);
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "isCurrentUserAdmin = " + isCurrentUserAdmin.ToString());
                // The flag is written only when the check reports admin and the flag is still
                // false, so the second debug line appears only when the value actually changes.
                if (isCurrentUserAdmin == true && Common.IsInRole_Administrator == false)
                {
                    Common.IsInRole_Administrator = isCurrentUserAdmin;
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "change IsInRole_Administrator to true");
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates a DialogWindow with fixed constructor arguments, centres it, puts it in the
        /// taskbar and brings it forward without blocking, since Show returns at once, unlike
        /// ShowDialog.
        /// </summary>
        private void DisplayLoginWin()
        {
            try
            {
                DialogWindow win = new DialogWindow(89, true, "", "", true);
                // If either setting throws, the error is logged and the same two settings are
                // tried again with no guard, so a second failure goes to the outer catch and the
                // window is not shown.
                try
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                // Setting Topmost before Show and Activate puts the dialog above other windows as
                // it appears; clearing it afterwards lets other windows cover it again instead of
                // pinning it on top.
                win.Topmost = true;
                win.Show();
                win.Activate();
                win.Topmost = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Calls TCLogInOut(false, -1) and logs any exception instead of passing it on; the debug
        /// line carries the DequeueCommandMsgQueue tag, so log searches on that tag also find this
        /// call.
        /// </summary>
        private void LockDesktop()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] 90 0 call TCLogInOut");
                TCLogInOut(false, -1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Blocks the calling thread for about ten seconds in ten one-second sleeps before
        /// signalling Done2, so it belongs on a background thread; on the dispatcher thread it
        /// would freeze the UI for that time.
        /// </summary>
        private void CloseDone2Set()
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1000);
            }
            // If Done2 is null the ten-second wait still happens, but nothing is signalled.
            if (Done2 != null)
            {
                Logger.Debug(this, "Done2.Set...3");
                Done2.Set();
            }

        }

        /// <summary>
        /// Rebuilds each setting object in a fixed sequence: its old instance, if any, is detached
        /// with Func.UnRegisterAllMessage and a new one is constructed, while the related windows
        /// are detached and set to null. The object parameter gives the method the signature of
        /// TimerCallback and WaitCallback, so it can be handed to a timer or the thread pool.
        /// </summary>
        private void ReloadSetting(object state)
        {
            // All steps share one try block, so an exception from any constructor stops the reload
            // there: objects handled earlier are already new, later ones keep their old instances,
            // and the error is only logged.
            try
            {
                if (slicedSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(slicedSetting);
                    slicedSetting = null;
                }
                // The old instance is detached before its replacement is created, so the two are
                // never registered side by side.
                slicedSetting = new SlicedSetting(1);

                // Setting windows are detached and left null rather than rebuilt, so each is null
                // after this method returns until something assigns a new window.
                if (slicedWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(slicedWin);
                    slicedWin = null;
                }

                if (marketConvertSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(marketConvertSetting);
                }

                if (marketConvertSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(marketConvertSetting);
                }

                // Overwritten directly without first being set to null; the result is the same
                // because the new instance is assigned at once, and riskSetting below follows the
                // same pattern.
                marketConvertSetting = new MarketConvertSetting();

                if (riskSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(riskSetting);
                }
                riskSetting = new RiskSetting();

                if (riskWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(riskWin);
                    riskWin = null;
                }

                if (tradePreference != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(tradePreference);
                    tradePreference = null;
                }
                tradePreference = new TradePreference();

                if (tradePreferenceWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(tradePreferenceWin);
                    tradePreferenceWin = null;
                }

                if (quotePreference != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(quotePreference);
                    quotePreference = null;
                }
                quotePreference = new QuotePreference();

                if (quotePreferenceWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(quotePreferenceWin);
                    quotePreferenceWin = null;
                }

                if (spreadStraetgySetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(spreadStraetgySetting);
                    spreadStraetgySetting = null;
                }
                spreadStraetgySetting = new SpreadStrategySetting();

                if (spreadStrategySettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(spreadStrategySettingWin);
                    spreadStrategySettingWin = null;
                }

                if (reportMonitorSettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(reportMonitorSettingWin);
                    reportMonitorSettingWin = null;
                }

                if (commissionSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(commissionSetting);
                    commissionSetting = null;
                }
                commissionSetting = new CommissionSetting();

                if (commissionSettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(commissionSettingWin);
                    commissionSettingWin = null;
                }

                if (chasingSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(chasingSetting);
                    chasingSetting = null;
                }
                chasingSetting = new ChasingSetting();

                if (chasingSettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(chasingSettingWin);
                    chasingSettingWin = null;
                }

                if (generalSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(generalSetting);
                    generalSetting = null;
                }
                generalSetting = new GeneralSetting();

                if (generalSettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(generalSettingWin);
                    generalSettingWin = null;
                }

                if (investGropuSetting != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(investGropuSetting);
                    investGropuSetting = null;
                }
                investGropuSetting = new InvestGroupSetting();

                if (investWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(investWin);
                    investWin = null;
                }

                if (reportMonitorSettingWin != null)
                {
                    I4Framework.Func.UnRegisterAllMessage(reportMonitorSettingWin);
                    reportMonitorSettingWin = null;
                }
                // Unlike the other windows, this one is constructed again straight away, so after
                // a completed reload it is the only window field handled here that is not null.
                reportMonitorSettingWin = new ReportMonitorSettingWindow();
                
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Finishes the switch from the login screen: sets the loading bar to 100, then, only when
        /// loginWin exists, hides it if visible, shows the main window unless the login came from
        /// outside, runs the two risk notices, pushes Common.hash_cgi_data into the member API and
        /// calls Common.CheckCefPatch. The steps run in that order on the calling thread, and the
        /// two dialogs block until closed.
        /// </summary>
        private void ReloadWindow()
        {
            try
            {
                Logger.Debug(this, "2,9...7");
                // Guarded because the loading dialog may already have been closed and cleared, as
                // the block further down does.
                if (Common.loadingDialog != null)
                {
                    Common.loadingDialog.progress.Value = 100;
                }

                Logger.Debug(this, "2,9...8");
                // With no login window nothing beyond the progress update runs, including the risk
                // notices and the service data push.
                if (loginWin != null)
                {
                    Logger.Debug(this, "2,9...9");

                    // Only a visible login window triggers hiding, tray cleanup and closing the
                    // loading dialog; if it is already hidden these steps are skipped but the rest
                    // still runs.
                    if (loginWin.Visibility == Visibility.Visible)
                    {
                        Logger.Debug(this, "2,9...10");
                        loginWin.Hide();

                        try
                        {
                            // The timer is disposed and cleared, so a later pass through here does
                            // not dispose it again.
                            if (sysTrayTimer != null)
                            {
                                sysTrayTimer.Dispose();
                                sysTrayTimer = null;
                            }

                            // The icon path is built by appending to Prop.AppDictionariesAPath; if
                            // loading it throws, the handler right below catches it without
                            // logging and the current icon stays.
                            if (m_notifyIcon != null)
                                m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + "Images\\AppLogo.ico");
                        }
                        catch (Exception ex)
                        {
                        }

                        if (Common.loadingDialog != null)
                        {
                            // Closed and cleared, so the progress guard at the top of this method
                            // sees null on later calls.
                            Common.loadingDialog.Close();
                            Common.loadingDialog = null;
                        }
                    }

                    // An external login (extern_login true) skips showing the main window; the
                    // notices and data push below run either way.
                    if (!extern_login) { ShowMainWindow(false); }

                    // Cases: "1" with Common.autoLogin false shows the disclosure dialog; "0"
                    // skips it and goes straight to the auto-run check; any other value, or "1"
                    // with autoLogin true, runs neither branch, so AutoRunMC is not queued from
                    // here.
                    string ShowRiskDisclosure = Func.GetAppCommonProperty("ShowRiskDisclosure", "0").ToString();
                    try
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "ShowRiskDisclosure = " + ShowRiskDisclosure + " Common.autoLogin = " + Common.autoLogin.ToString());
                        if (ShowRiskDisclosure == "1" && Common.autoLogin == false)
                        {
                            // The main window is disabled while the modal disclosure is open and
                            // re-enabled after it closes, whether the user accepted or declined.
                            Application.Current.MainWindow.IsEnabled = false;
                            RiskDisclosureWindow win = new RiskDisclosureWindow(0);
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.ShowDialog();
                            // DialogResult is null if the window closed without setting it, and
                            // that counts the same as declining: the else branch calls
                            // CloseSystem.
                            if (win.DialogResult.HasValue && win.DialogResult.Value == true)
                            {
                                // ContextIdle queues AutoRunMC behind pending higher-priority
                                // dispatcher work; its exceptions are caught inside the lambda
                                // because the surrounding try has already exited by the time it
                                // runs.
                                if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0") == "1")
                                {
                                    //2023/10/24 ，新增 mcgo 與 mtcap 版都會有, 先執行UI 上的事情，在進行mcgo 自動下單，因此採用 Asynchronous 的方法
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            Common.AutoRunMC();
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));

                                }
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, "CloseSystem from ShowRiskDisclosure");
                                //2021/07/08 增加一個 SkipTransmitterLog參數，是為了要讓使用者同意後的瞬間關掉 AppManager 時，主程式不要跟 sub 程式要求連線資訊...
                                CloseSystem(false, false, true, true);
                            }

                            Application.Current.MainWindow.IsEnabled = true;
                        }
                        else if (ShowRiskDisclosure == "0")
                        {
                            // Same deferred AutoRunMC call as above, reached without any dialog
                            // when the disclosure is turned off.
                            if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0") == "1")
                            {
                                //2023/10/24 ，新增 mcgo 與 mtcap 版都會有, 先執行UI 上的事情，在進行mcgo 自動下單，因此採用 Asynchronous 的方法
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        Common.AutoRunMC();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // The notice shows while the value is "1"; ticking the checkbox stores "2",
                    // and since only "1" triggers it, later runs skip it. Leaving the box unticked
                    // keeps "1", so it appears again next time.
                    string ShowTradeRiskNotify = Func.GetAppCommonProperty("ShowTradeRiskNotify", "0").ToString();
                    if (ShowTradeRiskNotify == "1")
                    {
                        RiskDisclosureWindow win = new RiskDisclosureWindow(1);
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.ShowDialog();
                        // GetValueOrDefault turns an indeterminate (null) checkbox state into
                        // false, so only a definite tick stores the new value.
                        if (win.checkBox.IsChecked.GetValueOrDefault() == true)
                        {
                            Func.SetAppCommonProperty("ShowTradeRiskNotify", "2");
                        }
                    }

                    // Each non-empty key and its value as a string are passed to
                    // memberAPI.SetGeneralService; an empty key is skipped. If memberAPI is null
                    // the first call throws, the outer catch logs it, and CheckCefPatch does not
                    // run.
                    foreach (string key in Common.hash_cgi_data.Keys)
                    {
                        if (key != "")
                        {
                            memberAPI.SetGeneralService(key, Common.hash_cgi_data[key].ToString());
                            Func.SystemLogger(LogStatus.DEBUG, this, "[SetGeneralService] " + key);
                        }
                        
                    }

                    // Runs last, so it is reached only when loginWin exists and nothing above
                    // threw past its own handler.
                    Common.CheckCefPatch();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses the locked look by re-enabling this control and calling GrayWindow(false); any
        /// exception is logged, not rethrown.
        /// </summary>
        private void UnLockDesktop()
        {
            try
            {
                this.IsEnabled = true;
                GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Runs the post-login steps in order: launch an app requested by shortcut, mark the first
        /// default layout load as done, load the default layout for a logged-in user outside
        /// RespawnMode, and finally arm the force-update timer with 3000. All steps share one try,
        /// so a failure in an earlier step skips SetForceUpdateTimer.
        /// </summary>
        private void DequeueCommandMsgQueue()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....2");

                // Both the flag and a non-empty appid_shortcut are required. The flag is cleared
                // before ExecRunAsApp, so even if that call throws and appid_shortcut stays set, a
                // later pass does not launch the app again.
                if (runAppFromShortcut && appid_shortcut != "")
                {
                    runAppFromShortcut = false;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[ExecRunAsApp] 3");
                    ExecRunAsApp(appid_shortcut, "", true);

                    appid_shortcut = "";
                }

                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....8");
                isFirstLoadDefaultAppLayout = false;

                // An empty login_id means no user is logged in, so no layout is loaded;
                // RespawnMode also skips it even when a user is present.
                if (login_id != "")
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....9");
                    if (!RespawnMode)
                    {
                        LoadDefaultAppLayout();
                        Func.SystemLogger(LogStatus.DEBUG, this, "LoadDefaultAppLayout...........3");
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "RespawnMode --> do NOT LoadDefaultAppLayout");
                    }
                }

                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....10");

                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....11");
                // Reached on every pass that does not throw, whether or not a shortcut app or
                // layout ran.
                SetForceUpdateTimer(3000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
