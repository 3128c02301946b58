/*
 * Hosts the order manager's toggle-button bar as a WPF user control and routes trade API replies
 * into framework messages. Init checks the two native trade components' file versions, loads
 * display settings into the shared Common state and registers the message names the control
 * handles. The first instance also subscribes to the shared TradeAPI events. Combination-order
 * reports arrive on the API's thread: a worker thread fetches the order's fields and posts them
 * back through the captured SynchronizationContext so the UI thread can send them on. General
 * query replies are sorted by query name into success or "_Error" messages, and ReQueryOrder
 * replies count down a pending list whose end triggers a report reset.
 */
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;
using FastOrderBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

using TCTradeWrapperAPILib;
using static I4Framework.Prop;
using static I4Framework.Func;

using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Captured in Init from the constructing thread's SynchronizationContext; the worker
        /// thread in TradeAPI_OnExtendReport posts its results back through it, so the control must
        /// be constructed on the UI thread before any extended report arrives.
        /// </summary>
        public SynchronizationContext sync = null;
        public bool AccountStatusChange = false;

        Worker_Position worker_position;
        ADIExerciseStatus exercise;
        /// <summary>
        /// Holds the account passed to the constructor, or an empty string when the parameterless
        /// constructor is used.
        /// </summary>
        private string default_BrokerAccount = "";
        private List<string> list_unchecked_account = new List<string>();
        List<string> list_position_acc_symbol = new List<string>();
        Dictionary<string, string> dict_rt_position_log_string = new Dictionary<string, string>();
        Dictionary<string, string> dict_q_position_log_string = new Dictionary<string, string>();
        Dictionary<string, string> dict_rt_margin_log_string = new Dictionary<string, string>();
        bool isFirstLoad = true;
        private ADIPosition m_adiPosition= null;
        private ConcurrentQueue<string> realTimePositionQueue = new ConcurrentQueue<string>();
        private System.Windows.Threading.DispatcherTimer timer_CalcNetMarketValue;
        private System.Windows.Threading.DispatcherTimer timer_CalcSumMarketValue;
        private System.Windows.Threading.DispatcherTimer timer_CalcPositionLeverageRatio;
        Dictionary<string, int> dict_position_accMask_itemCount = new Dictionary<string, int>();
        ConcurrentQueue<OnAccountUpdateStruct> onAccountUpdateQueue = new ConcurrentQueue<OnAccountUpdateStruct>();

        Dictionary<string, int> dict_log = new Dictionary<string, int>();
        Dictionary<string, int> dict_query_position_item_count = new Dictionary<string, int>();
        Dictionary<string, string> dict_accountSymbol_FloatProfitByDate = new Dictionary<string, string>();
        Dictionary<string, string> dict_accountSymbol_FloatProfitByTrade = new Dictionary<string, string>();
        Dictionary<string, int> dict_accountSymbol_SumLongQty = new Dictionary<string, int>();
        Dictionary<string, int> dict_accountSymbol_SumShortQty = new Dictionary<string, int>();
        Dictionary<string, int> dict_accountSymbol_LongAvailable = new Dictionary<string, int>();
        Dictionary<string, int> dict_accountSymbol_ShortAvailable = new Dictionary<string, int>();

        ConcurrentQueue<RPTExecutionReport> executionReportQueue = new ConcurrentQueue<RPTExecutionReport>();
        ConcurrentQueue<ReportData> reportQueue = new ConcurrentQueue<ReportData>();

        private List<string> list_select_tag = new List<string>();

        private List<string> list_select_tag_group = new List<string>();

        /// <summary>
        /// Per-application ini path, used here only for the ShowAllButton key; the IV and Delta
        /// display types are read from Order.Common.user_setting instead.
        /// </summary>
        private string user_setting = AppRootPath + "UserSetting.ini";



        /// <summary>
        /// XAML and reflection need a true parameterless constructor, and a constructor whose only
        /// parameter is optional does not count as one, so this overload delegates to Init with an
        /// empty account.
        /// </summary>
        public ToggleButtons()
        {
            Init("");
        }

        public ToggleButtons(string acc = "")
        {
            Init(acc);
        }

        /// <summary>
        /// Runs the whole setup inside one try, so the first exception is logged and every later
        /// step is skipped. For example, a non-numeric AvgPriceShowDigitLength leaves the
        /// unhandled-exception hook, the window-state hook, M2 detection and the show-all checkbox
        /// unset. InitializeComponent runs first so that named elements such as checkBox_all exist
        /// before they are wired.
        /// </summary>
        private void Init(string acc)
        {
            try
            {
                InitializeComponent();
                // On the UI thread this is the dispatcher's context; a null here would make the
                // later sync.Post calls throw.
                sync = SynchronizationContext.Current;
                Common.SetRenderModeSoftwareOnly(this);


                // The shared trade API's replies are heard once, by the first hub (OptionTrader's page places one too).
                if (self == null)
                {
                    TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                    TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                    TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                    TradeAPI.OnSetTopic += TradeAPI_OnSetTopic;
                }
                // self is checked before this assignment, so only the first instance subscribes,
                // yet self always ends up pointing at the most recently constructed control; the
                // ReQueryOrder path calls TradeAPI_OnReportReset through it.
                self = this;
                default_BrokerAccount = acc;

                // Read as a string, with "0" when the common property is absent.
                OrderManager_Jalrelor = GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();

                ExpandImage = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/expand.png", System.Drawing.Imaging.ImageFormat.Png, true);

                // The 32-bit file name is tried first and the 64-bit name second. If neither
                // exists, ApiLoader_is_ready keeps whatever value Common already holds.
                try
                {
                    string path = AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader.dll";
                    if (File.Exists(path) == false)
                    {
                        path = AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader64.dll";
                    }

                    if (File.Exists(path) == true)
                    {
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                        string version = myFileVersionInfo.FileVersion;
                        TCoreAPI.Logger.Debug("TCoreService", "ApiLoader.dll version=" + version);

                        Version requireVersion = new Version("1.0.0.20");
                        Version currentVersion = new Version(version);
                        if (requireVersion > currentVersion)
                        {
                            Order.Common.ApiLoader_is_ready = false;
                            TCoreAPI.Logger.Debug(this, "ApiLoader.dll version=" + version + " is less than 1.0.0.20");
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The same check as above for the trade API component, with its own minimum
                // version and its own readiness flag in Common.
                try
                {
                    string path = AppGlobalRootPath + @"TCoreRelease\Components\TCTradeAPI.dll";
                    if (File.Exists(path) == false)
                    {
                        path = AppGlobalRootPath + @"TCoreRelease\Components\TCTradeAPI64.dll";
                    }

                    if (File.Exists(path) == true)
                    {
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                        string version = myFileVersionInfo.FileVersion;
                        TCoreAPI.Logger.Debug("TCoreService", "TCTradeAPI.dll version=" + version);

                        Version requireVersion = new Version("1.0.6.77");
                        Version currentVersion = new Version(version);
                        if (requireVersion > currentVersion)
                        {
                            Order.Common.TCTradeAPI_is_ready = false;
                            TCoreAPI.Logger.Debug(this, "TCTradeAPI.dll version=" + version + " is less than 1.0.6.77");
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Without the settings file, the display types keep Common's existing values.
                if (File.Exists(Order.Common.user_setting))
                {
                    Common.IVDisplayType = TCoreAPI.Util.ReadString("Common", "IVDisplayType", "0", Order.Common.user_setting, "utf-8", 1024);
                    Common.DeltaDisplayType = TCoreAPI.Util.ReadString("Common", "DeltaDisplayType", "0", Order.Common.user_setting, "utf-8", 1024);
                }

                // Only the exact value "1" changes the IV digits and multiplier; "0", the default
                // for a missing key, and any other value leave Common's current settings in place.
                if (Common.IVDisplayType == "1")
                {
                    Common.frac_IV = 4;
                    Common.iv_multiple = 100;
                }

                // As with IV, only "1" switches the Delta fraction digits and multiplier.
                if (Common.DeltaDisplayType == "1")
                {
                    Common.frac_Delta = 2;
                    Common.delta_multiple = 1;
                }



                // Replaces whatever list was stored under this control's groupID with a new empty
                // one, so accounts shown by an earlier control with the same groupID are dropped.
                List<string> list_show_acc = new List<string>();
                Common.dict_groupID_showAcc[groupID] = list_show_acc;

                Common.DispatcherHelper.Initialize();
                // These names are matched exactly against the framework message names senders use;
                // a misspelling here means the control never receives that message.
                RegisterMessage(this, "OrderManager_ListType");
                RegisterMessage(this, "ReloadPositionData");
                RegisterMessage(this, "ReloadMarginData");
                RegisterMessage(this, "ReloadMarginData_Auto");
                RegisterMessage(this, "ReloadReportData");
                RegisterMessage(this, "ReloadClosedPositionData");
                RegisterMessage(this, "OrderComponentReady");

                RegisterMessage(this, "OrderManager_ChangeAccountPositionPL");
                RegisterMessage(this, "OrderManager_ChangeAccountPositionPLFuture");


                RegisterMessage(this, "OrderManager_ChangeAccount");
                RegisterMessage(this, "OrderManager_ChangeAccountByGroupID");
                RegisterMessage(this, "OrderManager_ChangeAccountMVO");
                RegisterMessage(this, "OrderManager_ChangeAccountMVS");


                RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");

                RegisterMessage(this, "OrderManager_IsDecimalChange");
                RegisterMessage(this, "OrderManager_ShowDigitLength_Changed");
                RegisterMessage(this, "OrderManager_CalcSumMarketValue");
                RegisterMessage(this, "OrderManager_CalcNetMarketValue");
                RegisterMessage(this, "OrderManager_CalcPositionLeverageRatio");

                checkBox_all.Click += new RoutedEventHandler(checkBox_all_Click);

                // Both values are read as strings with "0" as the fallback; Convert.ToInt32 throws
                // on a stored non-numeric digit length, which ends Init in the catch below.
                string digitShowDigitLength = GetAppGlobalPermanentData("AvgPriceShowDigitLength", "0", false);
                string marginIsInteger = GetAppGlobalPermanentData("MarginIsInteger", "0", false);
                Common.isDecimal = marginIsInteger;
                Common.ShowDigitLength = Convert.ToInt32(digitShowDigitLength);

                Common.ShortDollarGreeks = GetAppGlobalPermanentData("ShortDollarGreeks", "0", false);

                // Added once per constructed control, unlike the TradeAPI handlers, which are
                // added only by the first instance.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // Requires Application.Current.MainWindow to exist already; if it is null, the
                // exception skips the rest of Init.
                Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;

                // Sets IsM2 when TCSystemName starts with any listed prefix and stops at the first
                // match; nothing here ever sets it back to false.
                foreach (string tcs in Common.M2_TCSystemName)
                {
                    if (TCSystemName.StartsWith(tcs))
                    {
                        Common.IsM2 = true;
                        break;
                    }
                }

                // The show-all checkbox appears only when VersionType is "TW". The stored value is
                // inverted: "0" checks the box, while the default "1" leaves it unchecked.
                if (VersionType == "TW")
                {
                    checkBox_showAllButton.Visibility = Visibility.Visible;
                    string ShowAllButton = TCoreAPI.Util.ReadString("OrderManager", "ShowAllButton", "1", user_setting, "utf-8", 1024);
                    if (ShowAllButton == "0")
                    {
                        checkBox_showAllButton.IsChecked = true;
                    }
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// WPF minimizes owned windows together with their owner. When the main window is
        /// minimized, each order window is detached so it stays on screen; on any other state it is
        /// reattached. Both branches force the window back to Normal, so an order window the user
        /// had maximized returns at normal size. ToList iterates over a snapshot rather than the
        /// live dictionary while Show runs.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
                {
                    foreach (var w in Common.dict_orderWin.Values.ToList())
                    {
                        w.Owner = null;
                        w.WindowState = WindowState.Normal;
                        w.Show();
                    }
                }
                else
                {
                    foreach (var w in Common.dict_orderWin.Values.ToList())
                    {
                        w.Owner = Application.Current.MainWindow;
                        w.WindowState = WindowState.Normal;
                        w.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only logs exceptions that will end the process; non-terminating ones pass through
        /// unlogged, and logging does not stop termination.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.IsTerminating == true)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[CurrentDomain_UnhandledException] ExceptionObject=" + e.ExceptionObject + " IsTerminating=" + e.IsTerminating);
                }
            }
            catch (Exception e2)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e2.Message + System.Environment.NewLine + e2.StackTrace);
            }
        }

        #region Event

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is removed from and
        /// re-added to the visual tree. The TradeAPI check below therefore runs on every load,
        /// while isFirstLoad limits the layout setup to the first one.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Order.ToggleButtons.TradeAPI == null)
                {
                    // The thread does nothing but queue the command on the dispatcher at
                    // ContextIdle priority, so the command runs on the UI thread only after
                    // pending layout and input work.
                    Thread HandleWebLogin_Thread = new Thread(() =>
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "CommonControl UserControl_Loaded 1");
                            ExecuteCommandLine(this, "<RT_OC><QUERY>UserControl_Loaded</QUERY><REQTYPE>7,1,2,4</REQTYPE><INSTANCE>0</INSTANCE></RT_OC>");
                        }));
                    });
                    HandleWebLogin_Thread.Start();
                }



                if (isFirstLoad == true)
                {
                    System.Windows.Controls.Panel.SetZIndex(this, 999);

                    isFirstLoad = false;

                    if (this.Tag != null)
                    {
                        // Tag must hold an integer; any other text throws here and skips the
                        // splitter hookup and RestoreGridRowSize.
                        productType = int.Parse(this.Tag.ToString());
                    }

                    GridSplitter splitter2 = I4Framework.Prop.MainPage.FindName("splitter2") as GridSplitter;
                    if (splitter2 != null)
                    {
                        // Row sizes are persisted only if the main page has an element named
                        // splitter2; without it, RestoreGridRowSize still runs, but drags are not
                        // saved.
                        splitter2.DragCompleted += new DragCompletedEventHandler(splitter_DragCompleted);
                    }

                    RestoreGridRowSize();

                    // The test buttons are shown only when a DebugMode.txt file sits in the
                    // application root.
                    if (File.Exists(I4Framework.Prop.AppRootPath + "DebugMode.txt"))
                    {
                        test_btn.Visibility = Visibility.Visible;
                        test_btn2.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ec)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ec.Message + System.Environment.NewLine + ec.StackTrace);
            }
        }
        #endregion

        #region Action
        /// <summary>
        /// Handles only dataType 32 and ignores all others. The report string must hold at least
        /// two '|'-separated fields: the account mask and an integer order serial number. For
        /// "ACC1|123", AccMask is "ACC1" and iOrderSNO is 123. A second field such as "123,124"
        /// fails TryParse and the report is dropped. An empty mask returns at once on the calling
        /// thread.
        /// </summary>
        private void TradeAPI_OnExtendReport(int dataType, string strReportData)
        {
            if (dataType == 32)
            {
                int iOrderSNO;
                string[] arr = strReportData.Split('|');
                string AccMask = arr[0];
                if (AccMask == "") return;

                string combORDER_SNO_List = arr[1];

                if (int.TryParse(combORDER_SNO_List, out iOrderSNO) == true)
                {
                    // GetAccountData and the field reads run on this worker thread so the API
                    // callback returns quickly; only the finished list is handed to the UI thread.
                    Thread WorkerThreadForFuture2 = new Thread(() =>
                    {
                        try
                        {
                            // Each return inside the inner try leaves the whole thread body, so a
                            // failed fetch or an empty symbol posts nothing to the UI. Only an
                            // exception, caught below, still reaches sync.Post, and then with an
                            // empty list.
                            List<CombReportData> list_data = new List<CombReportData>();
                            List<string> list_tcSystemName_new = new List<string>();

                            try
                            {
                                adiCombinationOrderItem combOrder = new adiCombinationOrderItem();
                                if (combOrder == null)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "new adiCombinationOrderItem failed, combOrder is null");
                                    return;
                                }

                                // Only a return value of 1 counts as success; any other value is
                                // logged with the request's parameters and the report is
                                // abandoned.
                                int ret = TradeAPI.GetAccountData(dataType, iOrderSNO, AccMask, combOrder);
                                if (ret != 1)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + iOrderSNO);
                                    return;
                                }

                                if (combOrder == null)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask);
                                    return;
                                }

                                string native_BrokerID = combOrder.GetItemData("BrokerID");
                                string native_Account = combOrder.GetItemData("Account");

                                string native_CombSide = combOrder.GetItemData("CombSide");
                                string native_StatusMsg = combOrder.GetItemData("StatusMsg");
                                string native_ExecType = combOrder.GetItemData("ExecType");
                                string native_InsertTime = combOrder.GetItemData("InsertTime");
                                string native_FilledTime = combOrder.GetItemData("FilledTime");
                                string native_OptCombCode = combOrder.GetItemData("OptCombCode");
                                // When OptCombCode is empty, GroupCode is used in its place.
                                if (native_OptCombCode == "")
                                {
                                    native_OptCombCode = combOrder.GetItemData("GroupCode");
                                }

                                string native_OrderID = combOrder.GetItemData("OrderID");
                                string native_FilledID = combOrder.GetItemData("FilledID");
                                string native_Quantity = combOrder.GetItemData("Quantity");
                                string native_FilledQuantity = combOrder.GetItemData("FilledQuantity");
                                string native_Symbol = combOrder.GetItemData("Symbol");
                                string native_SpreadType = combOrder.GetItemData("SpreadType");
                                string native_SpreadTypeString = combOrder.GetItemData("SpreadTypeString");
                                string native_OptCombID = combOrder.GetItemData("OptCombID");

                                SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnExtendReport] 32 BrokerID=" + native_BrokerID + " Account=" + native_Account + " CombSide=" + native_CombSide + " StatusMsg=" + native_StatusMsg + " ExecType=" + native_ExecType + " InsertTime=" + native_InsertTime + " FilledTime=" + native_FilledTime + " OptCombCode=" + native_OptCombCode + " OrderID=" + native_OrderID + " FilledID=" + native_FilledID + " Quantity=" + native_Quantity + " FilledQuantity=" + native_FilledQuantity + " Symbol=" + native_Symbol + " SpreadType=" + native_SpreadType + " OptCombID=" + native_OptCombID);

                                #region

                                // A time without a colon is treated as an HHMMSS integer. For
                                // "93005", time is 93005, giving 93005/10000=9, (93005/100)%100=30
                                // and 93005%100=5, which formats as "09:30:05". A non-numeric
                                // value is left as it is.
                                if (native_InsertTime != "" && native_InsertTime.IndexOf(':') < 0)
                                {
                                    int time;
                                    if (int.TryParse(native_InsertTime, out time))
                                    {
                                        native_InsertTime = string.Format("{0:00}:{1:00}:{2:00}", (time / 10000) % 100, (time / 100) % 100, time % 100);
                                    }
                                }

                                string t_native_InsertTime_local = "";
                                if (native_InsertTime != "")
                                {
                                    try
                                    {
                                        // DateTime.Parse gives a time-only string today's date.
                                        // The value is marked UTC and converted to local time, so
                                        // in a UTC+8 zone "01:30:05" becomes "09:30:05".
                                        // Unparseable text yields an empty string.
                                        t_native_InsertTime_local = DateTime.SpecifyKind(DateTime.Parse(native_InsertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                    }
                                    catch (Exception)
                                    {
                                        t_native_InsertTime_local = "";
                                    }
                                }

                                // Same HHMMSS normalization as the insert time; for example,
                                // "141502" becomes "14:15:02".
                                if (native_FilledTime != "" && native_FilledTime.IndexOf(':') < 0)
                                {
                                    int time;
                                    if (int.TryParse(native_FilledTime, out time))
                                    {
                                        native_FilledTime = string.Format("{0:00}:{1:00}:{2:00}", (time / 10000) % 100, (time / 100) % 100, time % 100);
                                    }
                                }

                                string t_native_FilledTime_local = "";
                                if (native_FilledTime != "")
                                {
                                    try
                                    {
                                        // Same UTC-to-local conversion as the insert time; on
                                        // failure, the filled time is left blank.
                                        t_native_FilledTime_local = DateTime.SpecifyKind(DateTime.Parse(native_FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                    }
                                    catch (Exception)
                                    {
                                        t_native_FilledTime_local = "";
                                    }
                                }

                                // A report without a symbol is dropped after being logged, so
                                // nothing reaches the UI.
                                if (native_Symbol == "")
                                {
                                    return;
                                }

                                // The report carries the local converted times, not the raw values
                                // received from the API.
                                CombReportData combReport = new CombReportData(native_BrokerID, native_Account, native_CombSide, native_StatusMsg, native_ExecType, t_native_InsertTime_local, t_native_FilledTime_local, native_OptCombCode, native_OrderID, native_FilledID, native_Quantity, native_FilledQuantity, native_Symbol, native_SpreadType, native_SpreadTypeString, native_OptCombID);

                                list_data.Add(combReport);
                                #endregion
                            }
                            catch (Exception ec)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ec.Message + System.Environment.NewLine + ec.StackTrace);
                            }

                            // Post queues the delegate on the UI thread and returns immediately.
                            // The delegate reads list_data, which the worker has finished filling
                            // before this call.
                            sync.Post(_ =>
                            {
                                try
                                {
                                    foreach (CombReportData report in list_data)
                                    {
                                        SendMessageToCombReport(report, true);
                                    }

                                    // The scroll request targets the last report added, and it is
                                    // sent only when at least one report was built.
                                    if (list_data != null && list_data.Count > 0)
                                    {
                                        SendMessage(this, Define.MessageType.UPPER, list_data.Last(), "OrderManager_CombReportScrollIntoView");
                                    }
                                }
                                catch (Exception e12)
                                {
                                    SystemLogger(Define.LogStatus.Error, this, e12.Message + System.Environment.NewLine + e12.StackTrace);
                                }

                            }, null);
                        }
                        catch (Exception e2)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e2.Message + System.Environment.NewLine + e2.StackTrace);
                        }
                    });
                    WorkerThreadForFuture2.Start();
                }
            }
        }

        /// <summary>
        /// Routes query replies to framework messages by queryName. A reply is treated as an error
        /// when its upper-cased text starts with "ERROR"; for most queries, error messages are sent
        /// only when index is 1. Names not listed here are only written to the log.
        /// </summary>
        private void HandleGeneralQueryMessage(int index,string queryName, string resultString)
        {
            // Every reply is logged in full before routing, including replies that match no query
            // name.
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[HandleGeneralQueryMessage] queryName=" + queryName + " resultString=" + resultString);
            try
            {

                // This and the next six queries share one rule: an error at index 1 sends the
                // "_Error" message, and otherwise the reply must be the path of an existing file.
                // An error at index 2 therefore fails the file check, and nothing is sent.
                if (queryName == "QueryRiskToday")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskToday_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskToday");
                    }
                }
                else if (queryName == "QueryRiskHistory")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskHistory_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskHistory");
                    }
                }
                else if (queryName == "QueryHistoryOrder")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHistoryOrder_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHistoryOrder");
                    }
                }
                else if (queryName == "QueryHistoryFilled")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHistoryFilled_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHistoryFilled");
                    }
                }
                else if (queryName == "QueryStatement")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryStatement_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryStatement");
                    }
                }
                else if (queryName == "QueryDeliver")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryDeliver_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryDeliver");
                    }
                }
                else if (queryName == "QueryHoldLimit")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHoldLimit_Error");
                    }
                    else if (File.Exists(resultString) == true)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryHoldLimit");
                    }
                }
                else if (queryName == "COVER_QTY")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        if (index == 1)
                        {
                            SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryCoverQty_Error");
                        }
                    }
                    else
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryCoverQty");
                    }
                }
                else if (queryName == "COVER_QTY_UPDATE")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryCoverQty_Error");
                    }
                    else
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryCoverQtyUpdate");
                    }
                }
                else if (queryName == "COVER_LOCK")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_DoCoverLock_Error");
                    }
                }
                else if (queryName == "ExecEtfOptExercise")
                {
                    if (index == 1)
                    {
                        if (resultString.ToUpper().StartsWith("ERROR") == true)
                        {
                            SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_ExecEtfOptExercise_Error");
                        }
                    }
                }
                else if (queryName == "ExeAgreement")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == false || index != 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_AutoExercise");
                    }
                }
                else if (queryName == "QueryDerivativesMsg")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryDerivativesMsg_Error");
                    }
                    else if (File.Exists(resultString) == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryDerivativesMsg");
                    }
                }
                else if (queryName == "QueryRiskPosition")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskPosition_Error");
                    }
                    else if (File.Exists(resultString) == true && index == 1)
                    {
                        SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_QueryRiskPosition");
                    }
                }
                else if (queryName == "CheckTradeCost")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == false || index != 1)
                    {
                        var json = JsonConvert.DeserializeObject(resultString);
                        if (json != null)
                        {
                            JObject jsonData = json as JObject;

                            string ID = "";
                            string RESULT = "";

                            if (jsonData["ID"] != null)
                            {
                                ID = jsonData["ID"].ToString();
                            }

                            if (jsonData["RESULT"] != null)
                            {
                                RESULT = jsonData["RESULT"].ToString();
                            }

                            if (string.IsNullOrEmpty(ID) == false && string.IsNullOrEmpty(RESULT) == false)
                            {
                                SendMessage(this, Define.MessageType.UPPER, ID + "," + RESULT, "CheckTradeCostResult");
                            }

                        }
                    }
                }

                else if (queryName == "ReQueryOrder")
                {
                    if (resultString.ToUpper().StartsWith("ERROR") == true)
                    {
                        if (index == 1)
                        {
                            SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_ReQueryOrder_Error");
                        }

                        if (list_ReQueryOrder.Count > 0)
                        {
                            list_ReQueryOrder.RemoveAt(0);

                            if (list_ReQueryOrder.Count == 0)
                            {
                                SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_ReQueryOrder_OK");

                                // The reset runs on its own thread, on whichever control self
                                // points to at that moment; any exception it throws is swallowed,
                                // so the thread ends quietly.
                                Thread t = new Thread(() =>
                                {
                                    try
                                    {
                                        SystemLogger(LogStatus.Debug, this, "[OnFrameworkMessageEx] OrderManager_ReQueryOrder_OK --> trigger OnReportReset");
                                        if (self != null)
                                        {
                                            self.TradeAPI_OnReportReset();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                                t.Start();
                            }
                        }
                    }
                    else
                    {
                        // Successful replies follow the same countdown as error replies, without
                        // the error message.
                        if (list_ReQueryOrder.Count > 0)
                        {
                            list_ReQueryOrder.RemoveAt(0);

                            if (list_ReQueryOrder.Count == 0)
                            {
                                SendMessage(this, Define.MessageType.UPPER, resultString, "OrderManager_ReQueryOrder_OK");

                                Thread t = new Thread(() =>
                                {
                                    try
                                    {
                                        SystemLogger(LogStatus.Debug, this, "[OnFrameworkMessageEx] OrderManager_ReQueryOrder_OK --> trigger OnReportReset");
                                        if (self != null)
                                        {
                                            self.TradeAPI_OnReportReset();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                                t.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ec2)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ec2.Message + System.Environment.NewLine + ec2.StackTrace);
            }
        }
        #endregion
    }

}
