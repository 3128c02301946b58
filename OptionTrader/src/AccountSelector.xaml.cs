/*
 * Keeps the account picker in step with the trade API and manages the report panes around it on
 * the main page. TradeAPI_OnAccountUpdate refills shared maps for accounts, groups, margins and
 * positions, then hands the combobox rebuild to the UI dispatcher. The selection that results sets
 * Common.m_trade_account and broadcasts the "BrokerID-Account" key through Func.SendMessage.
 * AccountSelector_Loaded finds the main page parts by name, restores splitter ratios, attaches
 * header, icon and splitter handlers, and reopens the pop-out windows recorded in UserSetting.ini.
 * ShowPopOutWindow moves a report out of its tab into a separate window and collapses the emptied
 * area. Each window's Closing handler puts the report back, and SavePopOutWindowStatus records the
 * window bounds.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Threading;
using TCTradeWrapperAPILib;
using TCoreAPI;
using OptionTrader.Charts;
using System.Text.RegularExpressions;
using static OptionTrader.Common;

namespace OptionTrader
{
    /// <summary>
    /// AccountSelector.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSelector : UserControl
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed selector. A
        /// second instance would replace the reference held for the first.
        /// </summary>
        public static AccountSelector self = null;

        /// <summary>
        /// Static and shared by every instance. AccountSelector_Loaded starts TradeThreadStart only
        /// while this is still null, and both TradeAPI callbacks call back into it to set the
        /// subscription level and fetch account rows.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// Individual accounts keyed "BrokerID-Account", holding only those that pass the Status
        /// and ExceptAccountType filter in the data type 1 update. It is written inside the
        /// account-update handler and enumerated on the UI thread, which is why it is a concurrent
        /// dictionary. Its keys also decide which combobox items the next data type 1 update
        /// removes.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Account groups under the same "BrokerID-Account" key form, holding only groups with at
        /// least one sub-account. A key present here marks a combobox item as a group item, which
        /// the data type 31 update removes and rebuilds.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Maps a group key to the UserAddGroup value reported with that group. It is written
        /// during the data type 31 update.
        /// </summary>
        public static ConcurrentDictionary<string, int> dict_userAddGroup = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Maps a group key to its sub-account keys in "SubBrokerID-SubAccount" form. The margin
        /// handler looks up the selected account here to decide whether a margin change for a
        /// sub-account should refresh the panels.
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Maps a group key to the same sub-accounts in "SubBrokerID,SubAccount" form. It is
        /// cleared and filled together with accountGroupDetail.
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail2 = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Has two levels: the outer key is "BrokerID-Account", the inner key is the symbol, and
        /// the value is a quantity. Data types 6 and 14 store a signed quantity, while data type 7
        /// stores Quantity as reported. Entries are overwritten but never removed in this file.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> dict_account_position_Quantity = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Uses the same two-level keys as the quantity map and holds LongAvailable per symbol from
        /// data types 7, 6 and 14.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> dict_account_position_LongAvailable = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// The ini file that holds the PopOutWindowStatusN entries under section "OptionTrader".
        /// The constructor reads its display settings through Common.user_setting instead of this
        /// field.
        /// </summary>
        string user_setting = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Raised only around the synchronous removal of individual-account items in the data type
        /// 1 update. combobox_SelectionChanged ignores events while it is set.
        /// </summary>
        bool isupdatereset = false;
        /// <summary>
        /// grid1 to grid3 are looked up on Loaded and again lazily in ShowPopOutWindow.
        /// HideTabControl zeroes grid3 row 1 when the order tab control collapses, type 7 zeroes
        /// grid3 row 0 when the strategy pane leaves, and grid1 column 3 is zeroed when the P/L tab
        /// control collapses.
        /// </summary>
        Grid grid1 = null;
        Grid grid2 = null;
        Grid grid3 = null;
        /// <summary>
        /// Each splitter saves its grid's sizes when a drag ends. It is disabled while the pane
        /// next to it is collapsed, so the zero-size row or column cannot be dragged back open.
        /// </summary>
        GridSplitter splitter1 = null;
        GridSplitter splitter2 = null;
        GridSplitter splitter3 = null;
        Button btn_hide_show = null;
        /// <summary>
        /// Created on the first chart button click and then kept, so later clicks reuse the same
        /// window and chart.
        /// </summary>
        TechChartWindow win_TechChart = null;
        /// <summary>
        /// These are the controls found as order_UC2, order_UC4, order_UC4_1 and order_UC1. Each
        /// moves between its order tab (indices 0, 1, 2 and 3) and its own pop-out window, so only
        /// one of the two holds it at a time.
        /// </summary>
        Order.UserControl2 UC2 = null;
        Order.UserControl4 UC4 = null;
        Order.UserControl4_1 UC4_1 = null;
        Order.UserControl1 UC1 = null;
        /// <summary>
        /// The report controls below are found by name the first time their pop-out type runs and
        /// keep that reference while moving between tab and window. Their tab indices are 4 for
        /// exercise, 5 for closedPosition, 6 for groupReport, 8 for combReport and 10 for
        /// riskPosition.
        /// </summary>
        UserControl exercise = null;
        UserControl closedPosition = null;
        UserControl groupReport = null;
        UserControl historyOrder = null;
        UserControl historyFilled = null;
        UserControl statement = null;
        UserControl deliver = null;
        UserControl lockReport = null;
        UserControl positionLimitAmt = null;
        UserControl combReport = null;
        UserControl riskPosition = null;
        /// <summary>
        /// The contents of tabControl_pl tabs 0, 1 and 2, popped out as types 4, 5 and 6.
        /// </summary>
        Grid pl_grid1 = null;
        Grid pl_grid2 = null;
        Grid pl_grid3 = null;
        /// <summary>
        /// Found as "strategyOrder". It shares grid3 with tabControl3 and leaves together with it
        /// as pop-out type 7.
        /// </summary>
        UserControl strategyOrder = null;
        /// <summary>
        /// Pop-out windows for types 1 to 12 and 18 are created on first use and never really
        /// closed. Their Closing handlers hide them and cancel, so the same object comes back on
        /// the next pop-out.
        /// </summary>
        Window win_UC2 = null;
        Window win_UC4 = null;
        Window win_UC4_1 = null;
        Window win_UC1 = null;
        Window win_exercise = null;
        Window win_closedPosition = null;
        Window win_groupReport = null;
        Window win_combReport = null;
        Window win_riskPosition = null;
        /// <summary>
        /// Also read by CheckIfNeedCloseAllPopWindow and by SavePopOutWindowStatus for type 99, so
        /// both act on the newest QueryWindow.
        /// </summary>
        QueryWindow win_query = null;
        /// <summary>
        /// Replaced on each lock-report pop-out. combobox_SelectionChanged checks it to decide
        /// whether to send the cover quantity query.
        /// </summary>
        LockReportWindow win_lockReport = null;
        /// <summary>
        /// Created on the first auto-exercise pop-out and reused afterwards, because its Closing
        /// handler hides the window instead of closing it.
        /// </summary>
        AutoExerciseWindow win_autoExercise = null;
        /// <summary>
        /// win_grid1 to win_grid3 hold pl_grid1 to pl_grid3 while popped out. They open at 330 by
        /// 630 instead of 800 by 400.
        /// </summary>
        Window win_grid1 = null;
        public Window win_grid2 = null;
        public Window win_grid3 = null;
        Window win_strategyOrder = null;
        /// <summary>
        /// The element named order_tabControl. The code fixes its item indices: 0 Reports, 1
        /// Positions, 2 Combine Positions, 3 Margins, 4 Exercise, 5 Closed, 6 Group or lock report,
        /// 7 query, 8 CombReport, 9 auto exercise and 10 RiskPosition.
        /// </summary>
        TabControl tabControl = null;
        /// <summary>
        /// The element named tabControl_pl. Its tabs 0 to 2 hold pl_grid1 to pl_grid3, and its
        /// visibility follows whether any of those tabs is still docked.
        /// </summary>
        TabControl tabControl_pl = null;
        /// <summary>
        /// The TabControl named myTabControl, looked up lazily by several handlers. While docked,
        /// it sits in grid3 together with strategyOrder.
        /// </summary>
        TabControl tabControl3 = null;
        /// <summary>
        /// A wrapper created on the first type 7 pop-out and reused afterwards. It holds
        /// tabControl3 and strategyOrder only while they are in the window.
        /// </summary>
        Grid grid_strategyOrder = null;
        /// <summary>
        /// order_UC2 and order_UC4 held as plain elements. TabControl_SelectionChanged caches them
        /// for its opacity overlay.
        /// </summary>
        FrameworkElement order_UC2;
        FrameworkElement order_UC4;
        /// <summary>
        /// A single position object that is reused for every data type 7 row and cleared between
        /// reads.
        /// </summary>
        ADIPosition m_adiPosition = null;

        /// <summary>
        /// Runs InitializeComponent before touching combobox. It then subscribes the selection,
        /// mouse, Loaded, main-window closing and unhandled-exception handlers, and reads the M2
        /// flag, the IV and delta display settings and the ApiLoader version into Common.
        /// </summary>
        public AccountSelector()
        {
            InitializeComponent();
            self = this;
            // SelectionChanged is the single path by which a picked account reaches
            // Common.m_trade_account and the rest of the page. The update passes change the
            // selection in order to trigger it.
            combobox.SelectionChanged += combobox_SelectionChanged;

            // The Preview (tunnelling) mouse-down runs before the ComboBox opens its dropdown,
            // which lets the handler cancel the open when the list is empty.
            combobox.PreviewMouseLeftButtonDown += Combobox_PreviewMouseLeftButtonDown;
            
            this.Loaded += new RoutedEventHandler(AccountSelector_Loaded);
            // Application.Current.MainWindow must already exist when this control is constructed,
            // because its Closing event is subscribed here. That handler saves pop-out types 1 to
            // 3 on exit.
            Application.Current.MainWindow.Closing += MainWindow_Closing;
            
            // Subscribed on the whole AppDomain for each instance, so every constructed selector
            // adds another logging handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //modify for trade7-77962
            string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            // IsM2 is set if the system name starts with any listed prefix. Once set, it is never
            // cleared here.
            foreach (string item in Common.M2_TCSystemName)
            {
                // This is a prefix match, so a listed prefix "AB" also matches a system named
                // "ABC".
                if (TCSystemName.StartsWith(item))
                {
                    Common.IsM2 = true;
                    break;
                }
            }

            // When the ini file is missing, IVDisplayType, DeltaDisplayType and ShortDollarGreeks
            // keep whatever values Common already holds, and the display adjustments below follow
            // those values.
            if (System.IO.File.Exists(Common.user_setting))
            {
                // Any stored value other than "1", including the default "0", leaves frac_IV and
                // iv_multiple at the values Common gave them.
                Common.IVDisplayType = Util.ReadString("Common", "IVDisplayType", "0", Common.user_setting, "utf-8");  //Common.IVDisplayType = "0" 小数   "1"  百分数
                Common.DeltaDisplayType = Util.ReadString("Common", "DeltaDisplayType", "0", Common.user_setting, "utf-8");  //Common.DeltaDisplayType    "0"  小数   "1"  百分数
                // Read as a raw string with an empty default and stored unchanged.
                Common.ShortDollarGreeks = Util.ReadString("Common", "ShortDollarGreeks", "", Common.user_setting, "utf-8");
            }
            // IV display "1" means percent: 4 decimals and a multiplier of 100. Delta display "1"
            // means percent: 2 decimals, with the multiplier left at 1.
            if(Common.IVDisplayType == "1")
            {
                Common.frac_IV = 4;
                Common.iv_multiple = 100;
            }
            if (Common.DeltaDisplayType == "1")
            {
                Common.frac_Delta = 2;
                Common.delta_multiple = 1;
            }

            try
            {
                string apiLoaderFile = Prop.AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader.dll";
                // Falls back to the 64-bit loader name when the 32-bit one is absent.
                if(!System.IO.File.Exists(apiLoaderFile))
                {
                    apiLoaderFile = Prop.AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader64.dll";
                }
                if (System.IO.File.Exists(apiLoaderFile))
                {
                    // Reads the version resource of whichever loader file was found. The 32-bit
                    // name is tried first.
                    string FileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(apiLoaderFile).FileVersion;
                    Logger.Debug("TCoreService", "ApiLoader.dll version=" + FileVersion);
                    Version v1 = new Version("1.0.0.20");
                    Version v2 = new Version(FileVersion);
                    // ApiLoader_is_ready is set to false when the loader is older than 1.0.0.20. A
                    // missing file or an unreadable version leaves the flag as it was, and any
                    // exception is ignored.
                    if (v1 > v2)
                    {
                        Common.ApiLoader_is_ready = false;
                        Logger.Debug("OrderService", "ApiLoader.dll version=" + FileVersion + " is less than 1.0.0.20");
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// With no accounts loaded, a click does not open the empty dropdown. It asks the host to
        /// show its main window centred on this window, using screen "3,1" under the newer app
        /// manager and "3" otherwise.
        /// </summary>
        private void Combobox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only an empty list is handled. With items present, the event passes on and the
            // dropdown opens normally.
            if (combobox.Items.Count == 0)
            {
                // Marking the click handled stops the ComboBox from opening its empty dropdown.
                e.Handled = true;
                string screenNo = "";  //modify for DD20171121001
                // The values "1" and "2" both select the newer screen number. Any other value,
                // including the default "0", uses "3".
                string newAppManager = Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString();
                if (newAppManager == "1" || newAppManager == "2")
                {
                    screenNo = "3,1";
                }
                else
                {
                    screenNo = "3";
                }
                string message = screenNo;
                // The centre point is sent as "x,y" after the screen number, for example "3
                // 960,540".
                double x = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2;
                double y = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight / 2;
                // For example, a main window at Left 100 and Top 50, sized 1600 by 900, gives a
                // centre of 900,500. Under the newer app manager the message is then "3,1
                // 900,500".
                message = message + " " + x.ToString() + "," + y.ToString();
                // Sent with the selector as sender under the name "I4_ShowMainWindow". The
                // selector takes no further action itself.
                Func.SendMessage(this, MessageType.I3, message, "I4_ShowMainWindow");
            }
        }

        /// <summary>
        /// Only logs. It does not stop the process from terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Notifications that are not terminating are not logged at all.
                if (e.IsTerminating)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[CurrentDomain_UnhandledException] ExceptionObject=" + e.ExceptionObject?.ToString() + " IsTerminating=" + e.IsTerminating.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only types 1 to 3 are saved on exit. The other pop-outs save on every deactivation and
        /// close, so their latest state is already on disk.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Types 1 to 3 are the windows for order_UC2, order_UC4 and order_UC1. Each call
                // writes an empty entry if its window was never created or holds no content.
                SavePopOutWindowStatus(1);
                SavePopOutWindowStatus(2);
                SavePopOutWindowStatus(3);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends "OptionTrader_DeleteAllStrategy" at Background priority with an empty payload.
        /// combobox_SelectionChanged calls it whenever the account being switched to differs from
        /// the current one, and also when there is no current account.
        /// </summary>
        private void clearposition()
        { 
            Func.SendMessage(this, MessageType.I3, "", DispatcherPriority.Background, "OptionTrader_DeleteAllStrategy");
        }
        /// <summary>
        /// Broadcasts an account change to the other panels. Positions are cleared first whenever
        /// the selected account differs from the current one, or when there is no current account
        /// or no selected item.
        /// </summary>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isupdatereset) return;
            try
            {
                // SelectedItem is null after SelectedIndex is set to -1 or after the selected item
                // is removed. That case takes the final else branch.
                ComboBoxItem tempitem = combobox.SelectedItem as ComboBoxItem;
                // Worked case: the update pass has already set Common.m_trade_account to account
                // "98-A" before inserting its item, so selecting that item compares equal and
                // positions are kept. Picking "98-B" afterwards differs, and clearposition runs
                // first.
                if (tempitem != null  && Common.m_trade_account != null)
                {
                    ADIAccount account = tempitem.Tag as ADIAccount;
                    // The Tag is used without a null check here; items whose Tag is not an
                    // ADIAccount are handled only in the branch below.
                    if (Common.m_trade_account.BrokerID != account.BrokerID || Common.m_trade_account.Account != account.Account)
                    {
                        clearposition();
                    }
                }
                else
                {
                    clearposition();
                }

                if (tempitem != null)
                {
                    // An item is selected, so the not-logged-in hint is hidden even if the item's
                    // Tag turns out not to be an ADIAccount. That branch shows the hint again.
                    this.text_notLogin.Visibility = Visibility.Collapsed;
                    ADIAccount account = tempitem.Tag as ADIAccount;
                    if (account != null)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[combobox_SelectionChanged] BrokerID=" + account.BrokerID + " Account=" + account.Account);
                        // The trade account is set before the messages are sent, so panels that
                        // read Common.m_trade_account see the new account.
                        Common.m_trade_account = account;
                       
                        // NewOrderBox_ChangeAccount gets a two-element list, BrokerID then
                        // Account, with no sender. The other messages carry the joined key.
                        List<string> content = new List<string>();
                        content.Add(account.BrokerID);
                        content.Add(account.Account);
                        Func.SendMessage(null, MessageType.I3, content, "NewOrderBox_ChangeAccount");
                        
                        // Messages carry "BrokerID-Account", the same key form used by accountMap
                        // and the margin dictionary.
                        Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, DispatcherPriority.ContextIdle, "OrderManager_SetAccountFilter");                     
                        Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, DispatcherPriority.ContextIdle, "OrderManager_ChangeAccount");

                        Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, "OptionTrader_ClearMarginData");
                        Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, "OptionTrader_UpdateMarginData");
                        Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, DispatcherPriority.ContextIdle, "OptionTrader_ChangeAccount");
                        Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OptionTrader_UpdateWorkBuySellQty");
                        // The cover quantity query is sent only while the lock report window is
                        // open and visible.
                        if(win_lockReport != null && win_lockReport.IsLoaded && win_lockReport.IsVisible)
                        {
                            Func.SendMessage(this, MessageType.I3, account.BrokerID + "-" + account.Account, DispatcherPriority.ContextIdle, "OrderManager_DoQueryCoverQty");
                        }

                        // For example, a value of "X:Y" becomes the list ["X", "Y"] in
                        // Common.OrderExchange.
                        string orderExchange = account.GetStringItem("OrderExchange");
                        // OrderExchange is a ':'-separated list. An empty value yields a single
                        // empty entry.
                        Common.OrderExchange = orderExchange.Split(':').ToList();
                        Func.SystemLogger(LogStatus.DEBUG, this, Common.m_trade_account.Account + " OrderExchange=" + orderExchange);

                        //重新获得报单类型矩阵
                        foreach (OrderData data in orderDatas)
                        {
                            // Runs after Common.m_trade_account and Common.OrderExchange hold the
                            // new account's values, so each entry in orderDatas is refreshed after
                            // those change.
                            data.GetOrderTypeMatrix();
                        }
                    }
                    else
                    {
                        // A selected item whose Tag is not an ADIAccount is treated like no
                        // selection: the trade account is cleared and the hint is shown.
                        Common.m_trade_account = null;
                        Func.SystemLogger(LogStatus.DEBUG, this, "[combobox_SelectionChanged] Account is null");
                        this.text_notLogin.Visibility = Visibility.Visible;
                        // The same messages as in the account branch go out with a null payload.
                        // NewOrderBox_ChangeAccount, OrderManager_SetAccountFilter and the cover
                        // quantity query are not sent in this case.
                        Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OrderManager_ChangeAccount");

                        Func.SendMessage(this, MessageType.I3, null, "OptionTrader_ClearMarginData");
                        Func.SendMessage(this, MessageType.I3, null, "OptionTrader_UpdateMarginData");
                        Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OptionTrader_ChangeAccount");
                        Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OptionTrader_UpdateWorkBuySellQty");
                    }
                }
                else
                {
                    // Reached when SelectedIndex is -1, for example when a rebuild finds the list
                    // empty and sets SelectedIndex to -1.
                    Common.m_trade_account = null;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[combobox_SelectionChanged] Account is null");
                    this.text_notLogin.Visibility = Visibility.Visible;
                    Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OrderManager_ChangeAccount");

                    Func.SendMessage(this, MessageType.I3, null, "OptionTrader_ClearMarginData");
                    Func.SendMessage(this, MessageType.I3, null, "OptionTrader_UpdateMarginData");
                    Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OptionTrader_ChangeAccount");
                    Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OptionTrader_UpdateWorkBuySellQty");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wires the named parts of the main page, restores the splitter layouts, starts the trade
        /// API thread once, and reopens saved pop-outs.
        /// </summary>
        private void AccountSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trade buttons start disabled. The account update rebuilds enable them once the
                // combobox has items.
                Func.SendMessage(this, MessageType.I3, null, "OrderManager_DisableTradeButtons");

                // Parts of the main page are found by name through Prop.MainPage. A missing tab,
                // image or splitter is simply left unwired.
                TabItem tabItem1 = Prop.MainPage.FindName("tabItem1") as TabItem;
                if (tabItem1 != null)
                {                 
                    // Resource headers hold a literal "\n" sequence, which is turned into a real
                    // line break.
                    tabItem1.Header = tabItem1.Header.ToString().Replace("\\n", Environment.NewLine);
                    // Header clicks on tabs 1 and 2 switch the scenario through
                    // btn_hide_show_Click.
                    tabItem1.MouseLeftButtonUp += new MouseButtonEventHandler(tb_MouseLeftButtonUp1);
                }
                TabItem tabItem2 = Prop.MainPage.FindName("tabItem2") as TabItem;
                if (tabItem2 != null)
                {                   
                    tabItem2.Header = tabItem2.Header.ToString().Replace("\\n", Environment.NewLine);
                    tabItem2.MouseLeftButtonUp += new MouseButtonEventHandler(tb_MouseLeftButtonUp2);
                }

                TabItem tabItem_query = Prop.MainPage.FindName("tabItem_query") as TabItem;
                if (tabItem_query != null)
                {
                    // Each flag counts as enabled only when it equals "1". The empty default
                    // counts as off.
                    string EnableQueryHistoryFilled = Func.GetAppGlobalPermanentData("EnableQueryHistoryFilled", "", false);
                    string EnableQueryHistoryOrder = Func.GetAppGlobalPermanentData("EnableQueryHistoryOrder", "", false);
                    string EnableQueryStatement = Func.GetAppGlobalPermanentData("EnableQueryStatement", "", false);
                    string EnableQueryDeliver = Func.GetAppGlobalPermanentData("EnableQueryDeliver", "", false);
                    string EnableQueryHoldLimit = Func.GetAppGlobalPermanentData("EnableQueryHoldLimit", "", false);
                    // The query tab is shown if any one of the five query features is enabled.
                    if(EnableQueryHistoryFilled == "1" || EnableQueryHistoryOrder == "1" || EnableQueryStatement == "1" || EnableQueryDeliver == "1" || EnableQueryHoldLimit == "1")
                    {
                        tabItem_query.Visibility = Visibility.Visible;
                        // The preview handler marks the click handled, so clicking the query tab
                        // opens pop-out 99 instead of selecting the tab.
                        tabItem_query.PreviewMouseLeftButtonDown += Tb_query_PreviewMouseLeftButtonDown;
                    }
                    else
                    {
                        tabItem_query.Visibility = Visibility.Collapsed;
                    }                    
                }

                // The lock report and auto exercise tabs are shown only when their setting is "1".
                // Their clicks open pop-outs 100 and 101 in the same way as the query tab.
                if(Func.GetAppGlobalPermanentData("EnableLockReport", "", false) == "1")
                {
                    TabItem tabItem_lockReport = Prop.MainPage.FindName("tabItem_lockReport") as TabItem;
                    if (tabItem_lockReport != null)
                    {
                        tabItem_lockReport.Visibility = Visibility.Visible;
                        tabItem_lockReport.PreviewMouseLeftButtonDown += TabItem_lockReport_PreviewMouseLeftButtonDown;
                    }                  
                }
                if (Func.GetAppGlobalPermanentData("EnableAutoExercise", "0", false) == "1")
                {
                    TabItem tabItem_autoExercist = Prop.MainPage.FindName("tabItem_autoExercist") as TabItem;
                    if (tabItem_autoExercist != null)
                    {
                        tabItem_autoExercist.Visibility = Visibility.Visible;
                        tabItem_autoExercist.PreviewMouseLeftButtonDown += TabItem_autoExercist_PreviewMouseLeftButtonDown;
                    }
                }
                //20240926风险持仓，可以通过配置开启这个功能
                if (Func.GetAppGlobalPermanentData("EnableRiskPosition", "0", false) == "1")
                {
                    // The risk position tab gets no click handler. Its content is reached by
                    // selecting the tab, and it can be popped out as type 18 through img_pop.
                    TabItem tabItem_riskPosition = Prop.MainPage.FindName("tabItem_riskPosition") as TabItem;
                    if (tabItem_riskPosition != null)
                    {
                        tabItem_riskPosition.Visibility = Visibility.Visible;
                    }
                }

                Image img_pop = Prop.MainPage.FindName("img_pop") as Image;
                if (img_pop != null)
                {
                    // img_pop pops out the selected order tab, img_pop2 the selected P/L tab, and
                    // img_pop3 the strategy pane.
                    img_pop.MouseLeftButtonUp += new MouseButtonEventHandler(img_pop_MouseLeftButtonUp);
                }
                Image img_pop2 = Prop.MainPage.FindName("img_pop2") as Image;
                if (img_pop2 != null)
                {
                    img_pop2.MouseLeftButtonUp += new MouseButtonEventHandler(img_pop2_MouseLeftButtonUp);
                }
                Image img_pop3 = Prop.MainPage.FindName("img_pop3") as Image;
                if (img_pop3 != null)
                {
                    img_pop3.MouseLeftButtonUp += new MouseButtonEventHandler(img_pop3_MouseLeftButtonUp);
                }

                // Assigned before the restore calls, which do nothing when their grid is null.
                grid1 = Prop.MainPage.FindName("grid1") as Grid;
                grid2 = Prop.MainPage.FindName("grid2") as Grid;
                grid3 = Prop.MainPage.FindName("grid3") as Grid;
                // Restored before the DragCompleted handlers are attached, so the restore itself
                // never triggers a save.
                RestoreGridColumnSize1();
                RestoreGridRowSize1();
                RestoreGridRowSize2();

                splitter1 = Prop.MainPage.FindName("splitter1") as GridSplitter;
                if (splitter1 != null)
                {
                    splitter1.DragCompleted += new DragCompletedEventHandler(splitter1_DragCompleted);
                }
                splitter2 = Prop.MainPage.FindName("splitter2") as GridSplitter;
                if (splitter2 != null)
                {
                    splitter2.DragCompleted += new DragCompletedEventHandler(splitter2_DragCompleted);
                }
                splitter3 = Prop.MainPage.FindName("splitter3") as GridSplitter;
                if (splitter3 != null)
                {
                    splitter3.DragCompleted += new DragCompletedEventHandler(splitter3_DragCompleted);
                }

                // The property name is matched exactly as spelled, "ShowStartupAlertWindnow", and
                // only the value "1" shows the alert.
                if (Func.GetAppCommonProperty("ShowStartupAlertWindnow", "0").ToString() == "1")
                {
                    // Shown at ApplicationIdle, after the main window has finished loading, as a
                    // modal dialog owned by it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // ShowDialog blocks until the alert is dismissed. The catch keeps a
                            // failure here from escaping into the dispatcher loop.
                            StartupAlertWindow win = new StartupAlertWindow();
                            win.Owner = Application.Current.MainWindow;
                            win.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                Button btn_TechChart = Prop.MainPage.FindName("btn_TechChart") as Button;
                if (btn_TechChart != null)
                {
                    btn_TechChart.Click += new RoutedEventHandler(btn_TechChart_Click);
                }

                btn_hide_show = Prop.MainPage.FindName("btn_hide_show") as Button;
                if (btn_hide_show != null)
                {
                    // The tooltip text comes from resource OptionTrader.k0425, with "Hide
                    // Strategys" as the fallback.
                    btn_hide_show.ToolTip = ((string)Func.GetResource("OptionTrader.k0425", "Hide Strategys")).ToString();
                    btn_hide_show.Click += new RoutedEventHandler(btn_hide_show_Click);
                }

                // ShowStrategys "0" selects scenario 2, and "1", the default, selects scenario 1.
                // Any other value leaves the scenario unchanged.
                string ssType = Func.GetAppCommonProperty("ShowStrategys", "1").ToString();
                if (ssType == "0")
                {
                    Common.ChangeScenarioType(2);
                }
                else if (ssType == "1")
                {
                    Common.ChangeScenarioType(1);
                }

                // TradeAPI is static, so the trade thread starts only for the first loaded
                // selector.
                if (TradeAPI == null)
                {
                    // TradeThreadStart runs on a new thread, so Loaded returns without waiting for
                    // it.
                    new Thread(new ThreadStart(TradeThreadStart)).Start();
                }

                string[] PopOutWindowStatus_arr = { "" };
                // Types 1 to 18 are tried. 99, 100 and 101 are not reopened at startup, even
                // though their status is saved.
                for (int i = 1; i <= 18; i++)   //modify for com22a-24284
                {
                    // Reads PopOutWindowStatus1 to PopOutWindowStatus18 from user_setting. An
                    // empty entry means that pane stays docked.
                    string str = Util.ReadString("OptionTrader", "PopOutWindowStatus" + i, "", user_setting, "utf-8");
                    if (str != "")
                    {
                        PopOutWindowStatus_arr = str.Split(',');
                        double width = 800, height = 400, left = 0, top = 0;
                        // An entry with other than four fields falls back to 800 x 400 at 0,0. A
                        // field that fails to parse becomes 0, because TryParse sets the out value
                        // to 0 on failure.
                        if (PopOutWindowStatus_arr.Length == 4)
                        {
                            double.TryParse(PopOutWindowStatus_arr[0], out width);
                            double.TryParse(PopOutWindowStatus_arr[1], out height);
                            double.TryParse(PopOutWindowStatus_arr[2], out left);
                            double.TryParse(PopOutWindowStatus_arr[3], out top);
                        }
                        // Types 13 to 17 have no branch in ShowPopOutWindow and return null, so
                        // any saved entry for them is skipped.
                        Window win = ShowPopOutWindow(i);
                        if(win != null)
                        {
                            // Size and position are applied after Show. The window therefore first
                            // appears centred on its owner at its default size and then moves to
                            // the saved bounds.
                            win.Width = width;
                            win.Height = height;
                            win.Left = left;
                            win.Top = top;
                        }
                    }
                }

                // Attached only once, even if Loaded fires again.
                if(this.tabControl == null)
                {
                    this.tabControl = Prop.MainPage.FindName("order_tabControl") as TabControl;
                    this.tabControl.SelectionChanged += this.TabControl_SelectionChanged;
                }               
            }
            catch (Exception ex)
            {
                // GetFileLineNumber returns 0 when no symbol file is available, so the number
                // logged can be 0.
                int line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();  //this line used for debug dpc memory
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace + " in " + line.ToString());
            }
        }

        /// <summary>
        /// order_UC2 and order_UC4 stay inside a Grid overlay instead of moving with the tabs. They
        /// are made visible and clickable only while their own tab header is selected, matched by
        /// localised header text. Once popped out, their parent is a Window, and they are left as
        /// they are.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Looked up on the first tab change and cached. A failed lookup leaves the field null,
            // and it is tried again on the next change.
            if(order_UC2 == null)
            {
                order_UC2 = Prop.MainPage.FindName("order_UC2") as FrameworkElement;
            }
            if (order_UC4 == null)
            {
                order_UC4 = Prop.MainPage.FindName("order_UC4") as FrameworkElement;
            }

            if (order_UC2 != null && order_UC2.Parent is Grid)
            {
                if (this.tabControl.SelectedItem != null)
                {
                    TabItem tabItem = tabControl.SelectedItem as TabItem;
                    // If the resource text and the header text differ, the overlay stays
                    // transparent and cannot be clicked.
                    if (tabItem != null && tabItem.Header.ToString() == ((string)Func.GetResource("OptionTrader.k06001", "报单")).ToString())
                    {
                        // Opacity 0 with hit testing turned off hides the overlay without
                        // collapsing it, so its layout is kept while another tab is shown.
                        order_UC2.Opacity = 1;  //OD_window_opacity               
                        order_UC2.IsHitTestVisible = true;
                    }
                    else
                    {
                        order_UC2.Opacity = 0;
                        order_UC2.IsHitTestVisible = false;
                    }
                }
                else
                {
                    order_UC2.Opacity = 0;
                    order_UC2.IsHitTestVisible = false;
                }
            }
            if (order_UC4 != null && order_UC4.Parent is Grid)
            {
                if (this.tabControl.SelectedItem != null)
                {
                    TabItem tabItem = tabControl.SelectedItem as TabItem;
                    if (tabItem != null && tabItem.Header.ToString() == ((string)Func.GetResource("OptionTrader.k07001", "持仓")).ToString())
                    {
                        order_UC4.Opacity = 1;  //OD_window_opacity               
                        order_UC4.IsHitTestVisible = true;
                    }
                    else
                    {
                        order_UC4.Opacity = 0;
                        order_UC4.IsHitTestVisible = false;
                    }
                }
                else
                {
                    order_UC4.Opacity = 0;
                    order_UC4.IsHitTestVisible = false;
                }
            }
        }

        /// <summary>
        /// Marks the click handled so the tab itself is never selected. ShowPopOutWindow collapses
        /// the tab instead.
        /// </summary>
        private void TabItem_autoExercist_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowPopOutWindow(101);               
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same pattern for the lock report tab, which opens pop-out type 100.
        /// </summary>
        private void TabItem_lockReport_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowPopOutWindow(100);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same pattern for the query tab, which opens pop-out type 99.
        /// </summary>
        private void Tb_query_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowPopOutWindow(99);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Exceptions, including one from a null TradeAPI, are logged rather than passed back to
        /// the caller.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only system messages with a non-zero code are examined. Code 1 lowers the
                // account subscription level to 3.
                if (MsgType == 2 && MsgCode != 0)   //CMT_API_MSGTYPE_SYSTEM 系统消息 == 2  Trd_ERR_NoError == 0
                {
                    //Trd_ERR_LoginSucc                   = 1,                       //登入成功
                    if (MsgCode == 1)
                    {
                        //1 实时数据回报等级，需要实时回复持仓盈亏变化，成交回报变化，风险度，出入金，资金等所有回报。  
                        //2 回报等级，不需要实时回复持仓盈亏，风险度，WorkingQty等信息，但需要回复成交回报，出入金，资金等信息。  
                        //3 非实时回报，不推荐使用
                        TradeAPI.SetAccountSubscriptionLevel(3);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void tb_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TabControl myTabControl = Prop.MainPage.FindName("myTabControl") as TabControl;
                // Header clicks switch the scenario only when it is not already the one for that
                // tab, then select tab 0 or 1 of myTabControl.
                if (Common.hide_show_status == 0)
                {
                    //modify for DD20170609002
                    btn_hide_show_Click(null, null);            
                    myTabControl.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void tb_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TabControl myTabControl = Prop.MainPage.FindName("myTabControl") as TabControl;
                if (Common.hide_show_status == 1)
                {
                    //modify for DD20170609002
                    btn_hide_show_Click(null, null);                  
                    myTabControl.SelectedIndex = 1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void img_pop3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.tabControl3 == null)
                {
                    this.tabControl3 = Prop.MainPage.FindName("myTabControl") as TabControl;
                }
                // Pop-out type 7 moves the whole strategy pane, tabControl3 together with
                // strategyOrder, into one window.
                ShowPopOutWindow(7);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void img_pop2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.tabControl_pl == null)
                {
                    this.tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                }  
                // Maps the selected P/L tab index to pop-out types 4, 5 and 6.
                switch (tabControl_pl.SelectedIndex)
                {
                    // Index 0 pops out pl_grid1 as type 4. An index outside 0 to 2, including -1
                    // for no selection, does nothing.
                    case 0:
                        ShowPopOutWindow(4);
                        break;
                    case 1:
                        ShowPopOutWindow(5);
                        break;
                    case 2:
                        ShowPopOutWindow(6);
                        break;
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void img_pop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.tabControl == null)
                {
                    this.tabControl = Prop.MainPage.FindName("order_tabControl") as TabControl;
                }
                // Maps order tab indices to pop-out types. Index 7 (query) and index 9 (auto
                // exercise) have their own mouse-down handlers, so they are not listed.
                switch (tabControl.SelectedIndex)
                {
                    // For example, with tab 2 selected the combined positions control pops out as
                    // type 11, and with tab 3 selected the margin control pops out as type 3. An
                    // unlisted index does nothing.
                    case 0:
                        ShowPopOutWindow(1);
                        break;
                    case 1:
                        ShowPopOutWindow(2);
                        break;
                    case 2:
                        ShowPopOutWindow(11);
                        break;
                    case 3:
                        ShowPopOutWindow(3);
                        break;
                    case 4:
                        ShowPopOutWindow(8);
                        break;
                    case 5:
                        ShowPopOutWindow(9);
                        break;
                    case 6:
                        ShowPopOutWindow(16);
                        break;
                    case 8:
                        ShowPopOutWindow(12);
                        break;
                    case 10: //20240926风险持仓，可以通过配置开启这个功能
                        ShowPopOutWindow(18);
                        break;
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each splitter saves its grid right after a drag. splitter1 saves grid1 columns,
        /// splitter2 saves grid2 rows, and splitter3 saves grid3 rows.
        /// </summary>
        private void splitter3_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveGridRowSize2();
        }

        private void splitter2_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveGridRowSize1();
        }

        private void splitter1_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveGridColumnSize1();
        }

        /// <summary>
        /// Only columns 2 and 3 of grid1 are stored, as "w2,w3". Only the numeric values are kept,
        /// and they are restored as star sizes.
        /// </summary>
        private void SaveGridColumnSize1()
        {
            try
            {
                if (grid1 != null)
                {
                    GridLength width1 = grid1.ColumnDefinitions[2].Width;
                    GridLength width2 = grid1.ColumnDefinitions[3].Width;
                    // Value drops the unit, so star widths of 2.5 and 1 are saved as "2.5,1".
                    // ToString uses the current culture, as does the TryParse that reads the value
                    // back.
                    Func.SetAppCommonProperty("GridColumnSize1", width1.Value.ToString() + "," + width2.Value.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves grid2 rows 0 and 1 as "h0,h1" under GridRowSize1. splitter2 and the layout resets
        /// call it.
        /// </summary>
        private void SaveGridRowSize1()
        {
            try
            {
                if (grid2 != null)
                {
                    GridLength height1 = grid2.RowDefinitions[0].Height;
                    GridLength height2 = grid2.RowDefinitions[1].Height;
                    Func.SetAppCommonProperty("GridRowSize1", height1.Value.ToString() + "," + height2.Value.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves grid3 rows 0 and 1 under GridRowSize2. The key numbering is offset from the grid
        /// names: GridRowSize1 belongs to grid2 and GridRowSize2 to grid3.
        /// </summary>
        private void SaveGridRowSize2()
        {
            try
            {
                if (grid3 != null)
                {
                    GridLength height1 = grid3.RowDefinitions[0].Height;
                    GridLength height2 = grid3.RowDefinitions[1].Height;
                    Func.SetAppCommonProperty("GridRowSize2", height1.Value.ToString() + "," + height2.Value.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the saved star widths. A value that fails to parse becomes 0 rather than -1, so
        /// the -1 check passes and that column is given zero width. A missing entry or a wrong
        /// field count leaves the XAML defaults.
        /// </summary>
        private void RestoreGridColumnSize1()
        {
            try
            {
                if (grid1 != null)
                {
                    // An empty entry, which is the default when nothing has been saved, skips the
                    // restore.
                    string str = Func.GetAppCommonProperty("GridColumnSize1", "").ToString();
                    if (str != "")
                    {
                        string[] arr = str.Split(',');
                        if (arr != null && arr.Length == 2)
                        {
                            double w1 = -1;
                            double w2 = -1;
                            double.TryParse(arr[0], out w1);
                            double.TryParse(arr[1], out w2);
                            if (w1 != -1 && w2 != -1)
                            {
                                // For "2.5,1", the columns become 2.5* and 1*, so column 2 takes
                                // 2.5 / 3.5, about 71 percent, of the width the two share.
                                grid1.ColumnDefinitions[2].Width = new GridLength(w1, GridUnitType.Star);
                                grid1.ColumnDefinitions[3].Width = new GridLength(w2, GridUnitType.Star);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores grid2 row heights the same way. This shares the zero-on-parse-failure behaviour
        /// described for the columns.
        /// </summary>
        private void RestoreGridRowSize1()
        {
            try
            {
                if (grid2 != null)
                {
                    string str = Func.GetAppCommonProperty("GridRowSize1", "").ToString();
                    if (str != "")
                    {
                        string[] arr = str.Split(',');
                        if (arr != null && arr.Length == 2)
                        {
                            double h1 = -1;
                            double h2 = -1;
                            double.TryParse(arr[0], out h1);
                            double.TryParse(arr[1], out h2);
                            if (h1 != -1 && h2 != -1)
                            {
                                // For "1,1.4", row 0 gets 1 / 2.4, about 42 percent, and row 1
                                // about 58 percent of the height the two share.
                                grid2.RowDefinitions[0].Height = new GridLength(h1, GridUnitType.Star);
                                grid2.RowDefinitions[1].Height = new GridLength(h2, GridUnitType.Star);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Restores grid3 row heights, following the same rules.
        /// </summary>
        private void RestoreGridRowSize2()
        {
            try
            {
                if (grid3 != null)
                {
                    string str = Func.GetAppCommonProperty("GridRowSize2", "").ToString();
                    if (str != "")
                    {
                        string[] arr = str.Split(',');
                        if (arr != null && arr.Length == 2)
                        {
                            double h1 = -1;
                            double h2 = -1;
                            double.TryParse(arr[0], out h1);
                            double.TryParse(arr[1], out h2);
                            if (h1 != -1 && h2 != -1)
                            {
                                // For "1,1.1", row 0 gets 1 / 2.1, about 48 percent, of the height
                                // the two rows share.
                                grid3.RowDefinitions[0].Height = new GridLength(h1, GridUnitType.Star);
                                grid3.RowDefinitions[1].Height = new GridLength(h2, GridUnitType.Star);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Toggles the scenario between 1 and 2. Any other value is left unchanged.
        /// </summary>
        public void btn_hide_show_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Common.scenarioType == 1)
                {
                    //1代表仅限单笔
                    Common.ChangeScenarioType(2);
                }
                else if (Common.scenarioType == 2)
                {
                    //2代表只显示策略
                    Common.ChangeScenarioType(1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_TechChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The chart window is created once. Later clicks show it, restore it if minimised,
                // and bring it to the front.
                if (win_TechChart == null)
                {
                    // A new TechChart is set as content only when the window is created, so the
                    // chart's state lasts between clicks for as long as the window object exists.
                    win_TechChart = new TechChartWindow();
                    win_TechChart.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_TechChart.ShowInTaskbar = true;
                    win_TechChart.Icon = Application.Current.MainWindow.Icon;

                    TechChart techChart1 = new TechChart();
                    win_TechChart.Content = techChart1;
                }

                // Show on a window that is already visible has no further effect, so a later click
                // only restores and activates it.
                win_TechChart.Show();
                if (win_TechChart.WindowState == WindowState.Minimized)
                {
                    win_TechChart.WindowState = WindowState.Normal;
                }
                win_TechChart.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses HideTabControl. Only when the order tab control is collapsed, it is shown again
        /// and the default row ratios are restored and saved.
        /// </summary>
        private void ShowTabControl()
        {
            try
            {
                // ShowTabControl can run from a Closing handler before any other lookup has
                // happened, so the tab control is found here if needed.
                if (this.tabControl == null)
                {
                    this.tabControl = Prop.MainPage.FindName("order_tabControl") as TabControl;
                }
                //如果tabControl的Visibility设置为Collapsed，此处重置为行的default值
                if (this.tabControl.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.tabControl.Visibility = Visibility.Visible;
                    //检查窗口status
                    if (this.grid3.Children.Contains(this.tabControl3))
                    {
                        grid3.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                        // With these ratios, the order tab control's row gets 1.1 / 2.1, about 52
                        // percent, of grid3's height.
                        grid3.RowDefinitions[1].Height = new GridLength(1.1, GridUnitType.Star);
                        splitter3.IsEnabled = true;
                    }
                    else
                    {
                        // Otherwise the strategy pane is popped out and grid3's row 0 stays at
                        // zero. grid2's lower row is reopened, and only grid3's row 1 is reset.
                        grid2.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                        // The 1.4 ratio gives grid2's lower row 1.4 / 2.4, about 58 percent, of
                        // the height the two rows share.
                        grid2.RowDefinitions[1].Height = new GridLength(1.4, GridUnitType.Star);
                        SaveGridRowSize1();
                        grid3.RowDefinitions[1].Height = new GridLength(1.1, GridUnitType.Star);
                        splitter2.IsEnabled = true;
                    }
                    // Both branches save grid3, so the next start restores the reopened layout.
                    SaveGridRowSize2();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called after a tab has been popped out. If the popped tab was selected, the first other
        /// visible tab is selected. If there is none, the order tab control is collapsed and its
        /// row in grid3 is set to zero height. When the strategy pane is also out of grid3, grid2's
        /// lower row is collapsed as well.
        /// </summary>
        private void HideTabControl(int index)
        {
            try
            {
                // needHide starts true. It stays true only when the popped tab was selected and
                // the loop finds no other visible tab.
                bool needHide = true;
                //如果当前选中页被弹出，选择另外一页
                if (this.tabControl.SelectedIndex == index)
                {
                    // For example, if tab 0 is popped out while selected and tab 1 is still
                    // visible, i = 1 is chosen. If every other tab is already collapsed, the loop
                    // ends without a choice.
                    for (int i = 0; i < this.tabControl.Items.Count; i++)
                    {
                        // Items are cast to TabItem. Any non-TabItem entry in order_tabControl
                        // would throw here.
                        if (i != index && (this.tabControl.Items[i] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl.SelectedIndex = i;
                            needHide = false;
                            break;
                        }
                    }
                }
                else
                {
                    // A pop-out of a tab that was not selected leaves the layout alone.
                    needHide = false;
                }
                if (needHide)
                {
                    //隐藏TableControl
                    grid3.RowDefinitions[1].Height = new GridLength(0);
                    this.tabControl.Visibility = Visibility.Collapsed;
                    this.splitter3.IsEnabled = false;
                    if (!grid3.Children.Contains(this.tabControl3))
                    {
                        this.grid2.RowDefinitions[1].Height = new GridLength(0);
                        this.splitter2.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves one report out of the main page into its own window, and returns that window or
        /// null. Types 1 to 12 and 18 move an existing element, and their windows are created once
        /// and then reused. Types 99 and 100 create a new window on every call. Type 101 creates
        /// its window once. Any other type returns null.
        /// </summary>
        private Window ShowPopOutWindow(int type)
        {
            try
            {
                // The named parts are found lazily. This method runs from AccountSelector_Loaded
                // and from click handlers, and either may be the first to use them.
                if (this.grid1 == null)
                {
                    this.grid1 = Prop.MainPage.FindName("grid1") as Grid;
                }
                if (this.grid3 == null)
                {
                    this.grid3 = Prop.MainPage.FindName("grid3") as Grid;
                }
                if (this.tabControl == null)
                {
                    this.tabControl = Prop.MainPage.FindName("order_tabControl") as TabControl;
                }
                if (this.tabControl_pl == null)
                {
                    this.tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                }
                if (this.tabControl3 == null)
                {
                    this.tabControl3 = Prop.MainPage.FindName("myTabControl") as TabControl;
                }

                if (type == 1)
                {
                    // UC2 is looked up only on the first type 1 pop-out. Later pop-outs reuse the
                    // reference after the control has returned to its tab.
                    if (UC2 == null)
                    {
                        UC2 = Prop.MainPage.FindName("order_UC2") as Order.UserControl2;
                    }
                    if (win_UC2 == null)
                    {
                        // Window settings are applied once, when the window is created. A window
                        // shown again keeps the size and position it had when it was hidden.
                        win_UC2 = new Window();
                        // The as-cast gives null when the DataGridBG resource is not a
                        // SolidColorBrush.
                        win_UC2.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_UC2.Icon = Application.Current.MainWindow.Icon;
                        // The resource title may hold a literal "\n" for the two-line tab header.
                        // It is removed here for the single-line window title.
                        win_UC2.Title = ((string)Func.GetResource("OptionTrader.k0600", "Reports")).ToString().Replace("\\n", "");
                        win_UC2.Width = 800;
                        win_UC2.Height = 400;
                        win_UC2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // Being owned by the main window keeps the pop-out in front of it and
                        // minimises it together with the main window.
                        win_UC2.Owner = Application.Current.MainWindow;
                        // Both handlers are attached once, together with the window's creation, so
                        // repeated pop-outs do not add duplicate handlers.
                        win_UC2.Closing += win_UC2_Closing;
                        win_UC2.Deactivated += win_UC2_Deactivated;
                    }

                    // Detach the control from its tab before making it the window's content. WPF
                    // allows an element only one logical parent, so setting Content while the tab
                    // still held it would throw.
                    foreach (TabItem item in this.tabControl.Items)
                    {
                        // Compared by reference, and the loop stops at the first tab whose content
                        // is UC2. If UC2 is already in the window, no tab matches and nothing is
                        // detached.
                        if (item.Content == this.UC2)
                        {
                            item.Content = null;
                            break;
                        }
                    }
                    (this.tabControl.Items[0] as TabItem).Visibility = Visibility.Collapsed;
                    // If the window already shows UC2, setting the same content again changes
                    // nothing, so a second pop-out only shows the window.
                    win_UC2.Content = this.UC2;
                    win_UC2.Show();   //报单和持仓，使用show可以显示出标题                   
                    // Hidden only after the tab is collapsed, so that HideTabControl's search for
                    // another visible tab skips this one.
                    HideTabControl(0);
                    
                    // The window is returned so that AccountSelector_Loaded can apply the saved
                    // bounds to it.
                    return win_UC2;
                }
                else if (type == 2)
                {
                    if (UC4 == null)
                    {
                        UC4 = Prop.MainPage.FindName("order_UC4") as Order.UserControl4;
                    }
                    if (win_UC4 == null)
                    {
                        win_UC4 = new Window();
                        win_UC4.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_UC4.Icon = Application.Current.MainWindow.Icon;
                        win_UC4.Title = ((string)Func.GetResource("OptionTrader.k0700", "Positions")).ToString().Replace("\\n", "");
                        win_UC4.Width = 800;
                        win_UC4.Height = 400;
                        win_UC4.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_UC4.Owner = Application.Current.MainWindow;
                        win_UC4.Closing += win_UC4_Closing;
                        win_UC4.Deactivated += win_UC4_Deactivated;
                    }
                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.UC4)
                        {
                            item.Content = null;
                            break;
                        }
                    }
                    (this.tabControl.Items[1] as TabItem).Visibility = Visibility.Collapsed;
                    win_UC4.Content = this.UC4;
                    win_UC4.Show();  //报单和持仓，使用show可以显示出标题    
                    // Index 1 is the tab collapsed just above. HideTabControl uses it either to
                    // pick another tab or to hide the whole control.
                    HideTabControl(1);
                    
                    return win_UC4;
                }
                else if (type == 3)
                {
                    if (UC1 == null)
                    {
                        // UC1 belongs to tab index 3, not 2. Index 2 holds UC4_1, which is type
                        // 11.
                        UC1 = Prop.MainPage.FindName("order_UC1") as Order.UserControl1;
                    }
                    if (win_UC1 == null)
                    {
                        win_UC1 = new Window();
                        win_UC1.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_UC1.Icon = Application.Current.MainWindow.Icon;
                        win_UC1.Title = ((string)Func.GetResource("OptionTrader.k0800", "Margins")).ToString().Replace("\\n", "");
                        win_UC1.Width = 800;
                        win_UC1.Height = 400;
                        win_UC1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_UC1.Owner = Application.Current.MainWindow;
                        win_UC1.Closing += win_UC1_Closing;
                        win_UC1.Deactivated += win_UC1_Deactivated;
                    }
                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.UC1)
                        {
                            item.Content = null;
                            break;
                        }
                    }
                    (this.tabControl.Items[3] as TabItem).Visibility = Visibility.Collapsed;
                    win_UC1.Content = this.UC1;
                    win_UC1.Show();   //报单和持仓，使用show可以显示出标题                   
                    HideTabControl(3);
                    
                    return win_UC1;
                }
                else if (type == 4)
                {
                    if (this.pl_grid1 == null)
                    {
                        // pl_grid1 lives in tabControl_pl rather than the order tabs. For that
                        // reason this branch, like types 5 and 6, manages grid1's column 3 and
                        // splitter1 instead of calling HideTabControl.
                        this.pl_grid1 = Prop.MainPage.FindName("pl_grid1") as Grid;
                    }
                    if (win_grid1 == null)
                    {
                        win_grid1 = new Window();
                        win_grid1.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_grid1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid1.Icon = Application.Current.MainWindow.Icon;
                        win_grid1.Title = ((string)Func.GetResource("OptionTrader.k1901", "Trend Analysis")).ToString().Replace("\\n", "");
                        // The P/L windows open tall and narrow, at 330 by 630, unlike the 800 by
                        // 400 report windows.
                        win_grid1.Width = 330;
                        win_grid1.Height = 630;
                        win_grid1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid1.Owner = Application.Current.MainWindow;
                        win_grid1.Closing += win_grid1_Closing;
                        win_grid1.Deactivated += win_grid1_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl_pl.Items)
                    {
                        if (item.Content == this.pl_grid1)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl_pl.Items[0] as TabItem).Visibility = Visibility.Collapsed;

                    win_grid1.Content = this.pl_grid1;
                    win_grid1.Show();

                    // The P/L tab control is hidden, with its column set to zero width and
                    // splitter1 disabled, only when the popped tab was selected and neither of the
                    // other two is still visible.
                    bool needHide = false;                   
                    // For example, if tab 0 is selected, tab 1 is already popped out and tab 2 is
                    // still visible, tab 2 becomes selected. If tab 0 was not selected, nothing
                    // changes, because the selected tab is still shown.
                    if (this.tabControl_pl.SelectedIndex == 0)
                    {
                        if ((this.tabControl_pl.Items[1] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 1;
                        }
                        else if ((this.tabControl_pl.Items[2] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 2;
                        }
                        else
                        {
                            needHide = true;
                        }
                    }
                    if (needHide)
                    {
                        // Zeroing column 3 gives all its space to column 2. The P/L Closing
                        // handlers restore 2.5 : 1 when a P/L tab comes back.
                        this.grid1.ColumnDefinitions[3].Width = new GridLength(0);
                        this.tabControl_pl.Visibility = Visibility.Collapsed;                     
                        this.splitter1.IsEnabled = false;
                    }
                    return win_grid1;
                }
                else if (type == 5)
                {
                    if (this.pl_grid2 == null)
                    {
                        this.pl_grid2 = Prop.MainPage.FindName("pl_grid2") as Grid;
                    }
                    if (win_grid2 == null)
                    {
                        win_grid2 = new Window();
                        win_grid2.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_grid2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid2.Icon = Application.Current.MainWindow.Icon;
                        win_grid2.Title = ((string)Func.GetResource("OptionTrader.k1902", "P/L Analysis")).ToString().Replace("\\n", "");
                        win_grid2.Width = 330;
                        win_grid2.Height = 630;
                        win_grid2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid2.Owner = Application.Current.MainWindow;
                        win_grid2.Closing += win_grid2_Closing;
                        win_grid2.Deactivated += win_grid2_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl_pl.Items)
                    {
                        if (item.Content == this.pl_grid2)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl_pl.Items[1] as TabItem).Visibility = Visibility.Collapsed;
                    win_grid2.Content = this.pl_grid2;
                    win_grid2.Show();

                    bool needHide = false;
                    if (this.tabControl_pl.SelectedIndex == 1)
                    {
                        if ((this.tabControl_pl.Items[0] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 0;
                        }
                        else if ((this.tabControl_pl.Items[2] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 2;
                        }
                        else
                        {
                            needHide = true;
                        }
                    }
                    if (needHide)
                    {                      
                        this.grid1.ColumnDefinitions[3].Width = new GridLength(0);
                        this.tabControl_pl.Visibility = Visibility.Collapsed;
                        this.splitter1.IsEnabled = false;
                    }
                    return win_grid2;
                }
                else if (type == 6)
                {
                    if (this.pl_grid3 == null)
                    {
                        this.pl_grid3 = Prop.MainPage.FindName("pl_grid3") as Grid;
                    }
                    if (win_grid3 == null)
                    {
                        win_grid3 = new Window();
                        win_grid3.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_grid3.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid3.Icon = Application.Current.MainWindow.Icon;
                        win_grid3.Title = ((string)Func.GetResource("OptionTrader.k1903", "Risk Analysis")).ToString().Replace("\\n", "");
                        win_grid3.Width = 330;
                        win_grid3.Height = 630;
                        win_grid3.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_grid3.Owner = Application.Current.MainWindow;
                        win_grid3.Closing += win_grid3_Closing;
                        win_grid3.Deactivated += win_grid3_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl_pl.Items)
                    {
                        if (item.Content == this.pl_grid3)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl_pl.Items[2] as TabItem).Visibility = Visibility.Collapsed;

                    win_grid3.Content = this.pl_grid3;
                    win_grid3.Show();

                    bool needHide = false;
                    // Uses the same search as type 4, trying the other two indices in the order 0
                    // then 1.
                    if (this.tabControl_pl.SelectedIndex == 2)
                    {
                        if ((this.tabControl_pl.Items[0] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 0;
                        }
                        else if ((this.tabControl_pl.Items[1] as TabItem).Visibility == Visibility.Visible)
                        {
                            this.tabControl_pl.SelectedIndex = 1;
                        }
                        else
                        {
                            needHide = true;
                        }
                    }
                    if (needHide)
                    {
                        this.grid1.ColumnDefinitions[3].Width = new GridLength(0);
                        this.tabControl_pl.Visibility = Visibility.Collapsed;
                        this.splitter1.IsEnabled = false;
                    }
                    return win_grid3;
                }
                else if (type == 7)
                {
                    if (this.strategyOrder == null)
                    {
                        this.strategyOrder = Prop.MainPage.FindName("strategyOrder") as UserControl;
                    }
                    if (win_strategyOrder == null)
                    {
                        win_strategyOrder = new Window();
                        win_strategyOrder.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_strategyOrder.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_strategyOrder.Icon = Application.Current.MainWindow.Icon;
                        // The title joins resources k0322 and k0323 with a full-width slash. Both
                        // fall back to an empty string.
                        win_strategyOrder.Title = ((string)Func.GetResource("OptionTrader.k0322", "")).ToString().Replace("\\n", "") + "／" + ((string)Func.GetResource("OptionTrader.k0323", "")).ToString().Replace("\\n", "");
                        win_strategyOrder.Width = 800;
                        win_strategyOrder.Height = 400;
                        win_strategyOrder.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_strategyOrder.Owner = Application.Current.MainWindow;
                        win_strategyOrder.Closing += win_strategyOrder_Closing;
                        win_strategyOrder.Deactivated += win_strategyOrder_Deactivated;
                    }
                    // The strategy pane is moved as two elements, tabControl3 and strategyOrder,
                    // into one wrapper Grid. Each is removed from grid3 first so it has only one
                    // parent.
                    if (this.grid3.Children.Contains(this.tabControl3))
                    {
                        this.grid3.Children.Remove(this.tabControl3);
                    }
                    if (this.grid3.Children.Contains(this.strategyOrder))
                    {
                        this.grid3.Children.Remove(this.strategyOrder);
                    }
                    //没有找到btn_copy按钮的父层，所以，临时新建一个Grid以容纳btn_copy
                    if (grid_strategyOrder == null)
                    {
                        // A margin of 5 gives the moved pane a small inset from the window edge.
                        grid_strategyOrder = new Grid();
                        grid_strategyOrder.Margin = new Thickness(5);
                    }
                    // A Grid with no row or column definitions puts both children in one cell.
                    // strategyOrder, added second, is therefore drawn over tabControl3.
                    grid_strategyOrder.Children.Add(this.tabControl3);
                    grid_strategyOrder.Children.Add(this.strategyOrder);
                    win_strategyOrder.Content = grid_strategyOrder;
                    win_strategyOrder.Show();
                    // Collapses the strategy row. If the order tab control is already hidden, the
                    // whole lower row of grid2 is collapsed too, so no empty space is left.
                    this.grid3.RowDefinitions[0].Height = new GridLength(0);
                    this.splitter3.IsEnabled = false;
                    if (this.tabControl.Visibility == Visibility.Collapsed)
                    {
                        this.grid2.RowDefinitions[1].Height = new GridLength(0);
                        this.splitter2.IsEnabled = false;
                    }
                    return win_strategyOrder;
                }
                else if (type == 8)
                {
                    if (exercise == null)
                    {
                        // exercise sits in order tab 4 and pops out as type 8.
                        exercise = Prop.MainPage.FindName("order_exercise") as UserControl;
                    }
                    if (win_exercise == null)
                    {
                        win_exercise = new Window();
                        win_exercise.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_exercise.Icon = Application.Current.MainWindow.Icon;
                        win_exercise.Title = ((string)Func.GetResource("OptionTrader.k26001", "Exercise")).ToString().Replace("\\n", "");
                        win_exercise.Width = 800;
                        win_exercise.Height = 400;
                        win_exercise.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_exercise.Owner = Application.Current.MainWindow;
                        win_exercise.Closing += win_exercise_Closing;
                        win_exercise.Deactivated += win_exercise_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.exercise)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl.Items[4] as TabItem).Visibility = Visibility.Collapsed;
                    win_exercise.Content = this.exercise;
                    win_exercise.Show();
                    HideTabControl(4);
                    return win_exercise;
                }
                else if (type == 9)
                {
                    if (closedPosition == null)
                    {
                        // closedPosition sits in order tab 5 and pops out as type 9.
                        closedPosition = Prop.MainPage.FindName("order_ClosedPosition") as UserControl;
                    }
                    if (win_closedPosition == null)
                    {
                        win_closedPosition = new Window();
                        win_closedPosition.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_closedPosition.Icon = Application.Current.MainWindow.Icon;
                        win_closedPosition.Title = ((string)Func.GetResource("OptionTrader.k24001", "Closed")).ToString().Replace("\\n", "");
                        win_closedPosition.Width = 800;
                        win_closedPosition.Height = 400;
                        win_closedPosition.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_closedPosition.Owner = Application.Current.MainWindow;
                        win_closedPosition.Closing += win_closedPosition_Closing;
                        win_closedPosition.Deactivated += win_closedPosition_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.closedPosition)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl.Items[5] as TabItem).Visibility = Visibility.Collapsed;
                    win_closedPosition.Content = this.closedPosition;
                    win_closedPosition.Show();
                    HideTabControl(5);
                    return win_closedPosition;
                }
                else if (type == 10)
                {
                    if (groupReport == null)
                    {
                        // groupReport shares order tab index 6 with the lock report (type 100), so
                        // either pop-out collapses the same tab.
                        groupReport = Prop.MainPage.FindName("order_GroupReport") as UserControl;
                    }
                    if (win_groupReport == null)
                    {
                        win_groupReport = new Window();
                        win_groupReport.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_groupReport.Icon = Application.Current.MainWindow.Icon;
                        win_groupReport.Title = ((string)Func.GetResource("OptionTrader.k25001", "Group")).ToString().Replace("\\n", "");
                        win_groupReport.Width = 800;
                        win_groupReport.Height = 400;
                        win_groupReport.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_groupReport.Owner = Application.Current.MainWindow;
                        win_groupReport.Closing += win_groupReport_Closing;
                        win_groupReport.Deactivated += win_groupReport_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.groupReport)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl.Items[6] as TabItem).Visibility = Visibility.Collapsed;
                    win_groupReport.Content = this.groupReport;
                    win_groupReport.Show();
                    HideTabControl(6);
                    return win_groupReport;
                }
                else if (type == 11)
                {
                    if (UC4_1 == null)
                    {
                        UC4_1 = (Prop.MainPage.FindName("order_UC4_1") as Order.UserControl4_1);
                    }
                    if (win_UC4_1 == null)
                    {
                        win_UC4_1 = new Window();
                        win_UC4_1.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_UC4_1.Icon = Application.Current.MainWindow.Icon;
                        win_UC4_1.Title = ((string)Func.GetResource("OptionTrader.k07002", "Combine Positions")).ToString().Replace("\\n", "");
                        win_UC4_1.Width = 800;
                        win_UC4_1.Height = 400;
                        win_UC4_1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_UC4_1.Owner = Application.Current.MainWindow;
                        win_UC4_1.Closing += win_UC4_1_Closing;
                        win_UC4_1.Deactivated += win_UC4_1_Deactivated;
                    }
                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.UC4_1)
                        {
                            item.Content = null;
                            break;
                        }
                    }
                    (this.tabControl.Items[2] as TabItem).Visibility = Visibility.Collapsed;
                    win_UC4_1.Content = this.UC4_1;
                    win_UC4_1.Show();
                    HideTabControl(2);
                    return win_UC4_1;
                }
                else if (type == 12)
                {
                    if (combReport == null)
                    {
                        combReport = Prop.MainPage.FindName("order_CombReport") as UserControl;
                    }
                    if (win_combReport == null)
                    {
                        win_combReport = new Window();
                        win_combReport.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_combReport.Icon = Application.Current.MainWindow.Icon;
                        win_combReport.Title = ((string)Func.GetResource("OptionTrader.k3500", "CombReport")).ToString().Replace("\\n", "");
                        win_combReport.Width = 800;
                        win_combReport.Height = 400;
                        win_combReport.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_combReport.Owner = Application.Current.MainWindow;
                        win_combReport.Closing += Win_combReport_Closing;
                        win_combReport.Deactivated += Win_combReport_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.combReport)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl.Items[8] as TabItem).Visibility = Visibility.Collapsed;
                    win_combReport.Content = this.combReport;
                    win_combReport.Show();
                    HideTabControl(8);
                    return win_combReport;
                }
                else if (type == 18)
                {
                    if (riskPosition == null)
                    {
                        // riskPosition sits in order tab 10, which AccountSelector_Loaded shows
                        // only when EnableRiskPosition is "1".
                        riskPosition = Prop.MainPage.FindName("order_RiskPosition") as UserControl;
                    }
                    if (win_riskPosition == null)
                    {
                        win_riskPosition = new Window();
                        win_riskPosition.Background = Func.GetResource("DataGridBG", null) as SolidColorBrush;
                        win_riskPosition.Icon = Application.Current.MainWindow.Icon;
                        win_riskPosition.Title = ((string)Func.GetResource("OptionTrader.k37001", "RiskPosition")).ToString().Replace("\\n", "");
                        win_riskPosition.Width = 800;
                        win_riskPosition.Height = 400;
                        win_riskPosition.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win_riskPosition.Owner = Application.Current.MainWindow;
                        win_riskPosition.Closing += Win_riskPosition_Closing;
                        win_riskPosition.Deactivated += Win_riskPosition_Deactivated;
                    }

                    foreach (TabItem item in this.tabControl.Items)
                    {
                        if (item.Content == this.riskPosition)
                        {
                            item.Content = null;
                            break;
                        }
                    }

                    (this.tabControl.Items[10] as TabItem).Visibility = Visibility.Collapsed;
                    win_riskPosition.Content = this.riskPosition;
                    win_riskPosition.Show();
                    HideTabControl(10);
                    return win_riskPosition;
                }
                else if (type == 99)
                {
                    // A new QueryWindow is created on every call. win_query then refers only to
                    // the newest one.
                    win_query = new QueryWindow();
                    // Handlers are attached to each new QueryWindow, so every instance saves type
                    // 99 and restores tab 7 when it closes.
                    win_query.Closing += Win_query_Closing;
                    win_query.Deactivated += Win_query_Deactivated;
                    (this.tabControl.Items[7] as TabItem).Visibility = Visibility.Collapsed;
                    win_query.Show();
                    HideTabControl(7);
                    // The current account, or null, is re-sent so that the new query window starts
                    // on the selected account.
                    if (Common.m_trade_account != null)
                    {
                        Func.SendMessage(this, MessageType.I3, Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account, DispatcherPriority.ContextIdle, "OrderManager_ChangeAccount");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.I3, null, DispatcherPriority.ContextIdle, "OrderManager_ChangeAccount");
                    }
                    return win_query;
                }
                else if (type == 100)
                {
                    // As with type 99, a new window is created on every call and no content is
                    // moved. Tab 6, which it shares with groupReport, is collapsed.
                    win_lockReport = new LockReportWindow();
                    win_lockReport.Closing += Win_lockReport_Closing;
                    win_lockReport.Deactivated += Win_lockReport_Deactivated;
                    (this.tabControl.Items[6] as TabItem).Visibility = Visibility.Collapsed;
                    win_lockReport.Show();
                    HideTabControl(6);
                    return win_lockReport;
                }
                else if (type == 101)
                {
                    if(win_autoExercise == null)
                    {
                        // The handlers are attached only here, when the window is first created,
                        // so reuse adds no duplicates.
                        win_autoExercise = new AutoExerciseWindow();
                        win_autoExercise.Closing += Win_autoExercise_Closing;
                        win_autoExercise.Deactivated += Win_autoExercise_Deactivated;
                    }                    
                    (this.tabControl.Items[9] as TabItem).Visibility = Visibility.Collapsed;
                    win_autoExercise.Show();
                    HideTabControl(9);
                    return win_autoExercise;
                }
                // Reached for types that have no branch, such as 13 to 17 from the startup loop.
                return null;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // Any exception during the move returns null, so AccountSelector_Loaded skips
                // applying saved bounds for that type.
                return null;
            }
        }
        /// <summary>
        /// Deactivated fires each time focus leaves the window, so the bounds are written often,
        /// and each write replaces the previous PopOutWindowStatus101 entry.
        /// </summary>
        private void Win_autoExercise_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(101);
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden instead, so the same window object and
        /// content can be shown again later.
        /// </summary>
        private void Win_autoExercise_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // ShowTabControl reopens the order tab control if this pop-out had left it
                // collapsed.
                ShowTabControl();
                // The tab is re-shown at Background priority, after the close event has finished.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        (this.tabControl.Items[9] as TabItem).Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                // Focus goes back to the main window before this pop-out is hidden.
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_autoExercise.Hide();
            e.Cancel = true;
            // Runs after this window is hidden, so if the Ctrl cascade reaches this window again,
            // its Visible test skips it.
            CheckIfNeedCloseAllPopWindow(win_autoExercise);
            // Content is not cleared for this window, so the entry written depends on whatever
            // Content AutoExerciseWindow holds. Type 101 is not reopened at start in either case.
            SavePopOutWindowStatus(101);
        }

        private void Win_riskPosition_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(18);
        }

        /// <summary>
        /// Content is set to null first so the control is free to be placed back in its tab.
        /// </summary>
        private void Win_riskPosition_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_riskPosition.Content = null;
                ShowTabControl();
                // Deferred to Background priority, after this window has let go of the control, so
                // the tab can take it as content.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        TabItem tabIitem = this.tabControl.Items[10] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        // Putting riskPosition back as the tab's Content returns it to the place
                        // ShowPopOutWindow took it from.
                        tabIitem.Content = this.riskPosition;
                        // SelectedIndex is set to -1 before selecting the restored tab. This makes
                        // the selection a real change even if the tab was already selected, so
                        // SelectionChanged runs and the order and position overlays update.
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Hide and cancel come after the try, so they run even if restoring the tab failed.
            // The window is never really closed, and a later pop-out reuses it.
            win_riskPosition.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_riskPosition);
            // Saved after Content has been set to null. SavePopOutWindowStatus therefore writes an
            // empty entry, and the window is not reopened at the next start.
            SavePopOutWindowStatus(18);
        }

        private void Win_combReport_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(12);
        }

        /// <summary>
        /// Follows the same sequence as the risk position handler, for combReport and tab 8.
        /// </summary>
        private void Win_combReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_combReport.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[8] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.combReport;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_combReport.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_combReport);
            // Content is null by this point, so type 12 is saved as an empty entry and stays
            // docked at the next start.
            SavePopOutWindowStatus(12);
        }

        private void Win_lockReport_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(100);
        }

        /// <summary>
        /// Unlike the other Closing handlers, the close is not cancelled here. A new
        /// LockReportWindow is built on the next pop-out.
        /// </summary>
        private void Win_lockReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The lock report tab at index 6 is shown again at once rather than deferred,
                // because no control has to move back into it.
                ShowTabControl();
                (this.tabControl.Items[6] as TabItem).Visibility = Visibility.Visible;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Win_query_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(99);
        }

        /// <summary>
        /// The QueryWindow closes for real as well. Only tab 7 is shown again and the order tab
        /// control reopened.
        /// </summary>
        private void Win_query_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ShowTabControl();
                (this.tabControl.Items[7] as TabItem).Visibility = Visibility.Visible;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each Deactivated handler writes its own type, so a pop-out's latest size and position
        /// are on disk before the app exits.
        /// </summary>
        private void win_groupReport_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(10);
        }

        private void win_closedPosition_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(9);
        }

        private void win_exercise_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(8);
        }

        private void win_strategyOrder_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(7);
        }

        private void win_grid3_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(6);
        }

        private void win_grid2_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(5);
        }

        private void win_grid1_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(4);
        }

        private void win_UC1_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(3);
        }

        private void win_UC4_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(2);
        }

        private void win_UC4_1_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(11);
        }

        private void win_UC2_Deactivated(object sender, EventArgs e)
        {
            SavePopOutWindowStatus(1);
        }

        /// <summary>
        /// Writes "width,height,left,top" under PopOutWindowStatusN when the window currently holds
        /// content, and an empty string otherwise. AccountSelector_Loaded reopens every type from 1
        /// to 18 whose entry is non-empty.
        /// </summary>
        private void SavePopOutWindowStatus(int type)
        {
            try
            {
                Window win = null;
                // Maps the type number to its window field. An unlisted type leaves win null and
                // writes an empty entry.
                switch (type)
                {
                    case 1:
                        win = win_UC2;
                        break;
                    case 2:
                        win = win_UC4;
                        break;
                    case 3:
                        win = win_UC1;
                        break;
                    case 4:
                        win = win_grid1;
                        break;
                    case 5:
                        win = win_grid2;
                        break;
                    case 6:
                        win = win_grid3;
                        break;
                    case 7:
                        win = win_strategyOrder;
                        break;
                    case 8:
                        win = win_exercise;
                        break;
                    case 9:
                        win = win_closedPosition;
                        break;
                    case 10:
                        win = win_groupReport;
                        break;
                    case 11:
                        win = win_UC4_1;
                        break;
                    case 12:
                        win = win_combReport;
                        break;
                    case 18:
                        win = win_riskPosition;
                        break;
                    case 99:
                        win = win_query;
                        break;
                    case 100:
                        win = win_lockReport;
                        break;
                    case 101:
                        win = win_autoExercise;
                        break;
                }
                // Windows that do not use Content to hold a moved control are written only if
                // their own Content is non-null.
                if (win != null && win.Content != null)
                {
                    // For example, an 800 by 400 window at Left 120 and Top 80 is written as
                    // "800,400,120,80". AccountSelector_Loaded splits this back into four fields.
                    Util.WriteString("OptionTrader", "PopOutWindowStatus" + type, win.Width.ToString() + "," + win.Height.ToString() + "," + win.Left.ToString() + "," + win.Top.ToString(), user_setting, "utf-8");
                }
                else
                {
                    // Windows whose Content was cleared on closing, and windows never created,
                    // both end up here.
                    Util.WriteString("OptionTrader", "PopOutWindowStatus" + type, "", user_setting, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same pattern as the other report windows, for groupReport and tab 6.
        /// </summary>
        private void win_groupReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_groupReport.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[6] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.groupReport;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_groupReport.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_groupReport);
            SavePopOutWindowStatus(10);
        }

        /// <summary>
        /// Follows the same pattern for closedPosition and tab 5.
        /// </summary>
        private void win_closedPosition_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_closedPosition.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[5] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.closedPosition;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_closedPosition.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_closedPosition);
            SavePopOutWindowStatus(9);
        }

        /// <summary>
        /// Follows the same pattern for exercise and tab 4.
        /// </summary>
        private void win_exercise_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_exercise.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[4] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.exercise;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_exercise.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_exercise);
            SavePopOutWindowStatus(8);
        }

        /// <summary>
        /// Puts both strategy controls back into grid3 and reapplies the z-order. tabControl3 is at
        /// the bottom, strategyOrder above it, and the pop-out icon on top so it stays clickable.
        /// </summary>
        private void win_strategyOrder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Clearing Content detaches grid_strategyOrder from the window. The two controls
                // stay its children until they are removed below.
                win_strategyOrder.Content = null;
                if (this.tabControl3 == null)
                {
                    this.tabControl3 = Prop.MainPage.FindName("myTabControl") as TabControl;
                }
                // Removal from the wrapper must come before adding to grid3, because each control
                // can have only one parent panel.
                this.grid_strategyOrder.Children.Remove(this.tabControl3);
                this.grid_strategyOrder.Children.Remove(this.strategyOrder);
                // Grid.Row and similar attached values set in XAML stay on the controls while they
                // are in the wrapper. Re-adding them therefore puts them back in their original
                // grid3 cells.
                this.grid3.Children.Add(this.tabControl3);
                this.grid3.Children.Add(this.strategyOrder);
                // Re-adding places both controls last among grid3's children, which would draw
                // them over earlier siblings. The explicit ZIndex values set the stacking again.
                Panel.SetZIndex(this.tabControl3, 0);
                Panel.SetZIndex(this.strategyOrder, 1);
                Panel.SetZIndex(Prop.MainPage.FindName("img_pop3") as Image, 100);
                // If the order tab control is visible, grid3 is shared at 1 : 1.1. Otherwise only
                // grid3's top row is reset, and grid2 is reopened at 1 : 1.4.
                if (tabControl.Visibility != Visibility.Collapsed)   //当tabControl 与tabControl3都存在时,检查窗口状态
                {
                    this.grid3.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    this.grid3.RowDefinitions[1].Height = new GridLength(1.1, GridUnitType.Star);
                    SaveGridRowSize2();
                    splitter3.IsEnabled = true;
                }
                else//unless,控制其高度
                {
                    // Row 1 of grid3 stays at zero here, because the order tab control is
                    // collapsed.
                    this.grid3.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    SaveGridRowSize2();
                    this.grid2.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    // The 1 : 1.4 split is the same default that ShowTabControl uses for grid2,
                    // and it is saved right away.
                    this.grid2.RowDefinitions[1].Height = new GridLength(1.4, GridUnitType.Star);
                    SaveGridRowSize1();
                    splitter2.IsEnabled = true;
                }
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_strategyOrder.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_strategyOrder);
            // Content is null, so type 7 is saved as an empty entry and the pane starts docked
            // next time.
            SavePopOutWindowStatus(7);
        }

        /// <summary>
        /// Follows the same pattern for pl_grid3 and tab 2 of tabControl_pl.
        /// </summary>
        private void win_grid3_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_grid3.Content = null;
                if (this.tabControl_pl == null)
                {
                    this.tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                }
                //如果tabControl_pl的Visibility设置为Collapsed，此处重置为行的default值
                if (this.tabControl_pl.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.tabControl_pl.Visibility = Visibility.Visible;
                    // A 2.5 : 1 split gives column 3 about 29 percent (1 / 3.5) of the shared
                    // width. It is saved at once so that a restart keeps it.
                    this.grid1.ColumnDefinitions[2].Width = new GridLength(2.5, GridUnitType.Star);
                    this.grid1.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                    SaveGridColumnSize1();
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl_pl.Items[2] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.pl_grid3;
                        // The -1 step makes tabControl_pl raise SelectionChanged even if tab 2 was
                        // already selected.
                        this.tabControl_pl.SelectedIndex = -1;
                        this.tabControl_pl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                // splitter1 is enabled again whether or not the P/L tab control had been
                // collapsed.
                this.splitter1.IsEnabled = true;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_grid3.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_grid3);
            SavePopOutWindowStatus(6);
        }

        /// <summary>
        /// Follows the same pattern for pl_grid2 and tab 1 of tabControl_pl.
        /// </summary>
        private void win_grid2_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_grid2.Content = null;
                if (this.tabControl_pl == null)
                {
                    this.tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                }
                //如果tabControl_pl的Visibility设置为Collapsed，此处重置为行的default值
                if (this.tabControl_pl.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.tabControl_pl.Visibility = Visibility.Visible;
                    this.grid1.ColumnDefinitions[2].Width = new GridLength(2.5, GridUnitType.Star);
                    this.grid1.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                    SaveGridColumnSize1();
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl_pl.Items[1] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.pl_grid2;
                        this.tabControl_pl.SelectedIndex = -1;
                        this.tabControl_pl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                this.splitter1.IsEnabled = true;
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_grid2.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_grid2);
            SavePopOutWindowStatus(5);
        }

        /// <summary>
        /// Follows the same pattern for pl_grid1 and tab 0 of tabControl_pl.
        /// </summary>
        private void win_grid1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_grid1.Content = null;
                if (this.tabControl_pl == null)
                {
                    this.tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                }
                //如果tabControl_pl的Visibility设置为Collapsed，此处重置为行的default值
                if (this.tabControl_pl.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.tabControl_pl.Visibility = Visibility.Visible;
                    this.grid1.ColumnDefinitions[2].Width = new GridLength(2.5, GridUnitType.Star);
                    this.grid1.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                    SaveGridColumnSize1();
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl_pl.Items[0] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.pl_grid1;
                        this.tabControl_pl.SelectedIndex = -1;
                        this.tabControl_pl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                this.splitter1.IsEnabled = true;
                // This window's status is saved while its Content is already null, so an empty
                // entry is written, before the window is hidden.
                SavePopOutWindowStatus(4);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_grid1.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_grid1);
        }

        /// <summary>
        /// Follows the same pattern for UC1 and order tab 3.
        /// </summary>
        private void win_UC1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_UC1.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[3] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.UC1;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_UC1.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_UC1);
            SavePopOutWindowStatus(3);
        }

        /// <summary>
        /// Follows the same pattern for UC4 and order tab 1.
        /// </summary>
        private void win_UC4_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_UC4.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[1] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.UC4;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_UC4.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_UC4);
            SavePopOutWindowStatus(2);
        }

        /// <summary>
        /// Follows the same pattern for UC4_1 and order tab 2.
        /// </summary>
        private void win_UC4_1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_UC4_1.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[2] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.UC4_1;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_UC4_1.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_UC4_1);
            SavePopOutWindowStatus(11);
        }

        /// <summary>
        /// Follows the same pattern for UC2 and order tab 0.
        /// </summary>
        private void win_UC2_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                win_UC2.Content = null;
                ShowTabControl();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tabIitem = this.tabControl.Items[0] as TabItem;
                        tabIitem.Visibility = Visibility.Visible;
                        tabIitem.Content = this.UC2;
                        this.tabControl.SelectedIndex = -1;
                        this.tabControl.SelectedItem = tabIitem;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }), DispatcherPriority.Background, null);
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            win_UC2.Hide();
            e.Cancel = true;
            CheckIfNeedCloseAllPopWindow(win_UC2);
            SavePopOutWindowStatus(1);
        }

        /// <summary>
        /// 检查是否所有的窗口都已关闭
        /// </summary>
        private void CheckIfNeedCloseAllPopWindow(Window win)
        {
            try
            {
                // Checks only for Ctrl pressed alone, through the Windows Forms modifier state.
                // Ctrl with Shift does not close all.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    // Closing another window runs that window's Closing handler, which calls this
                    // method again while Ctrl is still down. Windows that are already hidden fail
                    // the Visible test, so each hiding window is closed once.
                    if (win_UC2 != null && win != win_UC2 && win_UC2.Visibility == Visibility.Visible)
                    {
                        win_UC2.Close();
                    }
                    if (win_UC4 != null && win != win_UC4 && win_UC4.Visibility == Visibility.Visible)
                    {
                        win_UC4.Close();
                    }
                    if (win_UC4_1 != null && win != win_UC4_1 && win_UC4_1.Visibility == Visibility.Visible)
                    {
                        win_UC4_1.Close();
                    }
                    if (win_UC1 != null && win != win_UC1 && win_UC1.Visibility == Visibility.Visible)
                    {
                        win_UC1.Close();
                    }
                    if (win_grid1 != null && win != win_grid1 && win_grid1.Visibility == Visibility.Visible)
                    {
                        win_grid1.Close();
                    }
                    if (win_grid2 != null && win != win_grid2 && win_grid2.Visibility == Visibility.Visible)
                    {
                        win_grid2.Close();
                    }
                    if (win_grid3 != null && win != win_grid3 && win_grid3.Visibility == Visibility.Visible)
                    {
                        win_grid3.Close();
                    }
                    if (win_strategyOrder != null && win != win_strategyOrder && win_strategyOrder.Visibility == Visibility.Visible)
                    {
                        win_strategyOrder.Close();
                    }
                    // win_query and win_lockReport refer only to the newest instance of those
                    // windows, so an older one stays open.
                    if (win_query != null && win != win_query && win_query.Visibility == Visibility.Visible)
                    {
                        win_query.Close();
                    }
                    if (win_lockReport != null && win != win_lockReport && win_lockReport.Visibility == Visibility.Visible)
                    {
                        win_lockReport.Close();
                    }
                    if (win_combReport != null && win != win_combReport && win_combReport.Visibility == Visibility.Visible)
                    {
                        win_combReport.Close();
                    }
                    if (win_autoExercise != null && win != win_autoExercise && win_autoExercise.Visibility == Visibility.Visible)
                    {
                        win_autoExercise.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on dataType. Types 31 and 1 rebuild the combobox, 9 updates margins on a new
        /// thread, and 7, 6 and 14 update the position dictionaries. The outer catch handles only
        /// exceptions that escape the inner handlers.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    // Data type 31 carries account groups. The same remove, refill, rebuild
                    // sequence is used for accountGroupMap as data type 1 uses for accountMap.
                    case 31:  
                        {
                            // Synchronous removal of the old group items, keyed by the old map,
                            // before the map is cleared below.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    // ToList takes a snapshot so that items can be removed while
                                    // looping. Removing from Items during a foreach over Items
                                    // itself would throw.
                                    foreach (ComboBoxItem item in combobox.Items.Cast<ComboBoxItem>().ToList())
                                    {
                                        ADIAccount account = item.Tag as ADIAccount;
                                        // item.Tag is cast without a null check. Every item this
                                        // class inserts carries an ADIAccount tag.
                                        if (accountGroupMap.ContainsKey(account.BrokerID + "-" + account.Account))
                                        {
                                            // Removing the selected item clears the selection and
                                            // fires combobox_SelectionChanged. isupdatereset is
                                            // not raised in this pass, so that change is broadcast
                                            // and Common.m_trade_account becomes null.
                                            combobox.Items.Remove(item);
                                        }
                                    }
                                    
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));

                            // accountGroupDetail and accountGroupDetail2 are cleared together with
                            // the map, so all three always describe the same set of groups.
                            accountGroupMap.Clear();
                            accountGroupDetail.Clear();
                            accountGroupDetail2.Clear();
                            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] (Group) itemCount=" + itemCount);
                            string exceptAccountType = Func.GetAppCommonProperty("ExceptAccountType", "").ToString();
                            try
                            {
                                for (int i = 0; i < itemCount; i++)
                                {
                                    // Each row gets a new object, because every accepted group is
                                    // stored by reference in accountGroupMap.
                                    ADIAccount account = Common.GetAccountItem();
                                    // A negative return skips the row without logging.
                                    if (TradeAPI.GetAccountData(dataType, i, "", account) >= 0)
                                    {
                                        if(account == null)
                                        {
                                            continue;
                                        }
                                        // A group record lacking Account, BrokerID or AccountType
                                        // is skipped, with a log line.
                                        if (string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] (Group) account is empty!!!");
                                            continue;
                                        }
                                        
                                        // UserAddGroup is recorded even for groups that are
                                        // dropped below for having no sub-accounts. This
                                        // dictionary is never cleared here, so entries from
                                        // earlier updates stay.
                                        dict_userAddGroup[account.BrokerID + "-" + account.Account] = account.UserAddGroup;
                                        int count = account.GetSubAccountCount();
                                        List<string> subAccountKeys = new List<string>();
                                        List<string> subAccountPairs = new List<string>();
                                        // Each sub-account record has the form
                                        // SubBrokerID:SubAccount:SubAccountType:SubAccountUserGroup.
                                        // A record with fewer than four fields throws here. The
                                        // outer catch then ends the whole group loop, so later
                                        // groups in this update are not read.
                                        for (int j = 0; j < count; j++)
                                        {
                                            /*
                                             * SubBrokerID:SubAccount:SubAccountType:SubAccountUserGroup
                                             * 98:200002:F:10
                                             */
                                            string str = account.GetSubAccountData(j);
                                            // For the record "98:200002:F:10", splits is ["98",
                                            // "200002", "F", "10"], which gives the key
                                            // "98-200002" and the pair "98,200002".
                                            string[] splits = str.Split(':');
                                            string SubBrokerID = splits[0];
                                            string SubAccount = splits[1];
                                            string SubAccountType = splits[2];
                                            string SubAccountUserGroup = splits[3];

                                            // The same sub-account is stored in two forms. subAccountKeys
                                            // holds "Broker-Account", which is matched against
                                            // accMask in the margin handler. subAccountPairs holds
                                            // "Broker,Account".
                                            subAccountKeys.Add(SubBrokerID + "-" + SubAccount);
                                            subAccountPairs.Add(string.Format("{0},{1}", SubBrokerID, SubAccount));

                                            // Each raw sub-account record is logged as received.
                                            Func.SystemLogger(LogStatus.DEBUG, this, str);
                                        }
                                        // Only groups with at least one sub-account are kept. A
                                        // group with none is absent from all three maps and from
                                        // the combobox.
                                        if (subAccountKeys.Count > 0)
                                        {
                                            // A group becomes the trade account only when none is
                                            // set. It has no combobox item yet, and it is selected
                                            // once the rebuild below inserts it.
                                            if(Common.m_trade_account == null)
                                            {
                                                Common.m_trade_account = account;
                                            }
                                            
                                            // The keys are written only after all sub-accounts
                                            // have been parsed, so a record that throws partway
                                            // through leaves its group out of all three maps.
                                            accountGroupMap[account.BrokerID + "-" + account.Account] = account;
                                            accountGroupDetail[account.BrokerID + "-" + account.Account] = subAccountKeys;
                                            accountGroupDetail2[account.BrokerID + "-" + account.Account] = subAccountPairs;
                                            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] (Group) Account=" + account.Account + " Status=" + account.Status + " AccountType=" + account.AccountType + " BrokerID=" + account.BrokerID);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // BeginInvoke: the group items are rebuilt later on the UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    // Removes, a second time, any item whose key is in the new
                                    // map. This covers an individual-account rebuild that ran in
                                    // between.
                                    foreach (ComboBoxItem item in combobox.Items.Cast<ComboBoxItem>().ToList())
                                    {
                                        ADIAccount account = item.Tag as ADIAccount;
                                        if (accountGroupMap.ContainsKey(account.BrokerID + "-" + account.Account))
                                        {
                                            combobox.Items.Remove(item);
                                        }
                                    }
                                    if (combobox.Items.Count == 0)
                                    {
                                        // Shown here, before insertion. combobox_SelectionChanged
                                        // hides it again once an item becomes selected.
                                        this.text_notLogin.Visibility = Visibility.Visible;
                                    }

                                    foreach (string key in accountGroupMap.Keys)
                                    {
                                        ADIAccount account = accountGroupMap[key];
       
                                        ComboBoxItem item = new ComboBoxItem();
                                        // Group items show the bare Account text, unlike
                                        // individual accounts, which add the name and the account
                                        // type.
                                        item.Content = account.Account;
                                        item.Tag = account;
                                        // Group items are appended at the end, after the
                                        // individual accounts that the account pass inserts at the
                                        // front.
                                        combobox.Items.Insert(combobox.Items.Count, item);
                                        if (Common.m_trade_account != null && Common.m_trade_account.BrokerID == account.BrokerID && Common.m_trade_account.Account == account.Account)
                                        {
                                            // Selecting the group that matches
                                            // Common.m_trade_account fires
                                            // combobox_SelectionChanged, which broadcasts that
                                            // group to the other panels.
                                            combobox.SelectedItem = item;
                                        }
                                    }

                                    if (combobox.Items.Count == 0)
                                    {
                                        // With no items left, trade buttons are disabled and both
                                        // the selection and the trade account are cleared, the
                                        // same as in the data type 1 pass.
                                        Func.SendMessage(this, MessageType.I3, null, "OrderManager_DisableTradeButtons");
                                        combobox.SelectedIndex = -1;
                                        Common.m_trade_account = null;
                                    }
                                    else
                                    {
                                        Func.SendMessage(this, MessageType.I3, null, "OrderManager_EnableTradeButtons");
                                        // The -1 then 0 sequence forces SelectionChanged, so a
                                        // default account is always broadcast.
                                        if (combobox.SelectedItem == null)
                                        {
                                            combobox.SelectedIndex = -1;
                                            combobox.SelectedIndex = 0;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;
                    case 1:
                        { 
                            // Invoke, not BeginInvoke, so the old items are gone from the combobox
                            // before accountMap is cleared and refilled on this callback thread.
                            // Otherwise the UI pass below could see half-built map contents.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    // While this flag is set, combobox_SelectionChanged returns at
                                    // once, so removing the selected item here does not broadcast
                                    // an "account is null" change to the other panels. It is only
                                    // raised when the update carries accounts (itemCount not
                                    // zero). With an empty update the removal goes through the
                                    // normal handler, so the panels are told no account is
                                    // selected.
                                    if(itemCount != 0) isupdatereset = true;
                                    // Only items whose key was in the previous accountMap are
                                    // removed, so group items from data type 31 stay where they
                                    // are.
                                    foreach (ComboBoxItem item in combobox.Items.Cast<ComboBoxItem>().ToList())
                                    {
                                        ADIAccount account = item.Tag as ADIAccount;
                                        if (accountMap.ContainsKey(account.BrokerID + "-" + account.Account))
                                        {
                                            combobox.Items.Remove(item);
                                        }
                                    }
                                    // The flag is cleared on both the success and the exception
                                    // path. If it stayed set, every later user selection would be
                                    // ignored silently.
                                    isupdatereset = false;
                                }
                                catch (Exception ex)
                                {
                                    isupdatereset = false;
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));

                            // Cleared only after the synchronous removal above has finished. The
                            // removal needs the old keys to know which combobox items belong to
                            // this data type.
                            accountMap.Clear();
                            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] itemCount=" + itemCount);
                            // Cleared again on this thread in case the dispatcher call above threw
                            // before resetting it.
                            isupdatereset = false;
                            // Read once per update and used in the Status and type filter below.
                            string exceptAccountType = Func.GetAppCommonProperty("ExceptAccountType", "").ToString();
                            for (int i = 0; i < itemCount; i++)
                            {
                                // Each row gets a new object, because accepted accounts are stored
                                // by reference in accountMap.
                                ADIAccount account = Common.GetAccountItem();
                                if (TradeAPI.GetAccountData(dataType, i, "", account) >= 0 && account != null)
                                {
                                    // Logged before the empty-field check, so rows that are
                                    // skipped still appear in the log.
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] BrokerID=" + account.BrokerID + " Account=" + account.Account + " Status=" + account.Status);
                                    if(string.IsNullOrEmpty(account.Account) || string.IsNullOrEmpty(account.BrokerID) || string.IsNullOrEmpty(account.AccountType))
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] (Group) account is empty!!!");
                                        continue;
                                    }
                                    
                                    // An account is listed only when its Status is 2 and its
                                    // AccountType does not occur in ExceptAccountType. Contains is
                                    // a substring test on the raw setting, so "S" in the setting
                                    // also excludes a type "SF". An empty setting excludes
                                    // nothing, because every string contains "".
                                    if (!exceptAccountType.Contains(account.AccountType) && account.Status == 2)
                                    {
                                        // The first accepted account becomes the trade account
                                        // only when none is set yet. A selection kept from an
                                        // earlier update, or from the group pass, is not
                                        // overwritten.
                                        if(Common.m_trade_account == null)
                                        {
                                            Common.m_trade_account = account;
                                        }
                                        // An account reported twice in one update keeps the later
                                        // row under the same key.
                                        accountMap[account.BrokerID + "-" + account.Account] = account;
                                    }
                                }
                            }
                            // BeginInvoke: the combobox is rebuilt later on the UI thread.
                            // accountMap may already hold the next update's data when this runs.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    // Checked before inserting, when only group items can remain.
                                    // combobox_SelectionChanged hides the hint once something is
                                    // selected.
                                    if (combobox.Items.Count == 0)
                                    {
                                        this.text_notLogin.Visibility = Visibility.Visible;
                                    }

                                    foreach (string key in accountMap.Keys)
                                    {
                                        ADIAccount account = accountMap[key];
                                        if (account.Status == 2)
                                        {
                                            // Puts a "/" after every character and then drops the
                                            // last one. For example, "SFO" becomes "S/F/O/", then
                                            // "S/F/O", then the localised names.
                                            string accType = Regex.Replace(account.AccountType, @".{1}", "$0/").Trim();
                                            // If AccountType were empty, the length would be 0 and
                                            // Substring(0, -1) would throw. The empty-type check
                                            // above keeps such accounts out of accountMap.
                                            accType = accType.Substring(0, accType.Length - 1);
                                            // The replacements run in the order S, F, O. A
                                            // localised name that itself contains a later letter
                                            // (for example "Future" containing no "O" but "Option"
                                            // resources differing) could be replaced again, so the
                                            // order matters if resource texts change.
                                            accType = accType.Replace("S", ((string)Func.GetResource("AccountType.S", "Stock")).ToString());
                                            accType = accType.Replace("F", ((string)Func.GetResource("AccountType.F", "Future")).ToString());
                                            // With the fallback texts, "S/F/O" becomes
                                            // "Stock/F/O", then "Stock/Future/O", then
                                            // "Stock/Future/Option".
                                            accType = accType.Replace("O", ((string)Func.GetResource("AccountType.O", "Option")).ToString());
                                            ComboBoxItem item = new ComboBoxItem();
                                            // The GUESTSIM account is shown by the part of
                                            // AccountName after the last '#'. If there is no '#',
                                            // the whole name is shown.
                                            if (account.Account.ToUpper() == "GUESTSIM")
                                            {
                                                // For example, an AccountName of "A#B" with type "F"
                                                // is shown as "B (Future)".
                                                item.Content = account.AccountName.Split('#').Last() + " (" + accType + ")";
                                            }
                                            else
                                            {
                                                string accountStr = account.Account;
                                                // Accounts with these two prefixes keep the full
                                                // text. All others show only the segment after the
                                                // first '-'. For example, "98-200002" is shown as
                                                // "200002".
                                                if (account.Account.StartsWith("1998_") || account.Account.StartsWith("1999_"))
                                                {
                                                    accountStr = account.Account;
                                                }
                                                else
                                                {
                                                    string[] strArr = account.Account.Split('-');
                                                    if (strArr.Length > 1)
                                                    {
                                                        accountStr = strArr[1];
                                                    }
                                                    else
                                                    {
                                                        accountStr = account.Account;
                                                    }
                                                }
                                                // For example, account "98-200002" named "N" with
                                                // type "F" is shown as "200002 (N) (Future)", while
                                                // an account "1998_7" is shown in full.
                                                item.Content = accountStr + " (" + account.AccountName + ") (" + accType + ")";
                                            }
                                            item.Tag = account;
                                            // Insert(0, ...) puts each individual account ahead of
                                            // everything already there, including the group items
                                            // the group pass appends at the end. The individual
                                            // accounts end up in reverse enumeration order.
                                            combobox.Items.Insert(0, item);

                                            // Re-selecting the current trade account fires
                                            // SelectionChanged. That handler then re-broadcasts
                                            // the same account to the other panels.
                                            if (Common.m_trade_account != null && Common.m_trade_account.BrokerID == account.BrokerID && Common.m_trade_account.Account == account.Account)
                                            {
                                                combobox.SelectedItem = item;
                                            }
                                        }
                                    }

                                    // An empty list disables trading and clears the current trade
                                    // account. The text_notLogin hint was already shown above.
                                    if (combobox.Items.Count == 0)
                                    {
                                        Func.SendMessage(this, MessageType.I3, null, "OrderManager_DisableTradeButtons");
                                        combobox.SelectedIndex = -1;
                                        Common.m_trade_account = null;
                                    }
                                    else
                                    {
                                        // Trade buttons are enabled again on every non-empty
                                        // rebuild, whether or not the selection changed.
                                        Func.SendMessage(this, MessageType.I3, null, "OrderManager_EnableTradeButtons");
                                        if (combobox.SelectedItem == null)
                                        {
                                            // Set to -1 first so that setting 0 is always a real
                                            // change and SelectionChanged fires. Without this, the
                                            // panels would not be told about the default account.
                                            combobox.SelectedIndex = -1;
                                            combobox.SelectedIndex = 0;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;
                    // Margin updates are handled on a new thread per callback. This keeps the API
                    // callback thread free, but two updates can run at the same time.
                    // Common.dict_accountMargin is only accessed through calls that
                    // ConcurrentDictionary supports.
                    case 9:
                        {
                            // The thread captures dataType, accMask and itemCount from this
                            // callback, so it works only on the values of this update.
                            new Thread(new ThreadStart(delegate ()
                            {
                                // A negative itemCount other than -100 means the margin for
                                // accMask is cleared. The entry is removed and the panels are told
                                // to refresh. itemCount -100 does neither, and the loop below does
                                // not run for any negative count.
                                if (itemCount < 0 && itemCount != -100)//clear
                                {
                                    ADIMarginData removedMargin;   //clear for DPC memory
                                    Common.dict_accountMargin.TryRemove(accMask, out removedMargin);

                                    // This message carries the ADIAccount object itself, not the
                                    // "BrokerID-Account" string that combobox_SelectionChanged
                                    // sends.
                                    Func.SendMessage(this, MessageType.I3, Common.m_trade_account, "OptionTrader_UpdateMarginData");
                                }
                                for (int i = 0; i < itemCount; i++)
                                {
                                    // One margin object per row. Its values are copied into
                                    // ADIMarginData, so the margin object is not kept after the
                                    // loop.
                                    ADIMargin margin = Common.GetMarginItem();
                                    TradeAPI.GetAccountData(dataType, i, accMask, margin);

                                    ADIMarginData marginData = null;
                                    // With more than one margin row, each row is kept per currency
                                    // under "Broker-Account-Currency". A single row is kept under
                                    // "Broker-Account". The two key shapes never overwrite each
                                    // other.
                                    if (itemCount > 1)
                                    {
                                        // For example, two rows for account "98-200002" with
                                        // currencies C1 and C2 are stored under "98-200002-C1" and
                                        // "98-200002-C2".
                                        Common.dict_accountMargin.TryGetValue(margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient, out marginData);
                                    }
                                    else
                                    {
                                        Common.dict_accountMargin.TryGetValue(margin.BrokerID + "-" + margin.Account, out marginData);
                                    }

                                    // An existing ADIMarginData is updated in place, so readers
                                    // holding that object see the new values. A new object is
                                    // created only the first time.
                                    if (marginData == null)
                                    {
                                        marginData = new ADIMarginData();
                                    }
                                    marginData.TryExcessEquity = margin.GetItemData("TryExcessEquity");
                                    marginData.FloatProfitByDate = margin.GetItemData("FloatProfitByDate");
                                    marginData.DynamicEquity = margin.GetItemData("DynamicEquity");
                                    marginData.CurrMargin = margin.CurrMargin;                                    
                                    marginData.RiskPct = margin.GetItemData("RiskPct");
                                    if (itemCount > 1)
                                    {
                                        Common.dict_accountMargin[margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient] = marginData;
                                    }
                                    else
                                    {
                                        Common.dict_accountMargin[margin.BrokerID + "-" + margin.Account] = marginData;
                                    }
                                }

                                // When the selected account is a group, a margin change for any of
                                // its sub-accounts (accMask equal to a list1 entry) triggers a
                                // refresh. Otherwise only a change for the selected account itself
                                // does.
                                ADIAccount tradeAccount = Common.m_trade_account;
                                // Read once into a local, so a selection change on the UI thread
                                // cannot swap the account between the two checks.
                                List<string> groupList = null;
                                if (tradeAccount != null && accountGroupDetail.TryGetValue(tradeAccount.BrokerID + "-" + tradeAccount.Account, out groupList))
                                {
                                    //modify for DD20170506007
                                    foreach (string str in groupList)
                                    {
                                        // For example, with group "98-G" selected and sub-accounts
                                        // "98-200002" and "98-200003", an update with accMask
                                        // "98-200003" sends one refresh. The break stops after the
                                        // first match.
                                        if (accMask == str)
                                        {
                                            Func.SendMessage(this, MessageType.I3, Common.m_trade_account, "OptionTrader_UpdateMarginData");
                                            break;
                                        }
                                    }
                                }
                                else if (tradeAccount != null && accMask == tradeAccount.BrokerID + "-" + tradeAccount.Account)
                                {
                                    // A selected account with no entry in accountGroupDetail is
                                    // tested here and refreshes only on its own key.
                                    Func.SendMessage(this, MessageType.I3, Common.m_trade_account, "OptionTrader_UpdateMarginData");
                                }

                            })).Start();
                        }
                        break;
                    // Data type 7 reuses one ADIPosition for every row and clears it with
                    // "ClearAllData" before each read. Nothing reads the object after this loop,
                    // so the sharing is limited to this block.
                    case 7:
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    // Rows without an account mask or a symbol are skipped without
                                    // touching the dictionaries.
                                    if (accMask == "") continue;
                                    if(m_adiPosition == null)
                                    {
                                        // Created on the first row ever handled and kept in the
                                        // field for later updates.
                                        m_adiPosition = Common.GetPositionItem();
                                    }
                                    else
                                    {
                                        m_adiPosition.GetItemData("ClearAllData"); //modify for DD20180130001
                                    }                                    
                                    ADIPosition position = m_adiPosition;  //modify for DPC memory
                                    TradeAPI.GetAccountData(dataType, i, accMask, position);
                                    // Rows with an empty symbol are skipped after the read, so
                                    // they leave both dictionaries unchanged.
                                    if (position.Symbol == "") continue;
                                    string symbol = position.Symbol;
                                    // Positions are kept as account key, then symbol, then value.
                                    // An existing symbol is overwritten, so the last row for a
                                    // symbol wins.
                                    if (dict_account_position_Quantity.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        // Data type 7 stores Quantity without any sign change,
                                        // unlike types 6 and 14.
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account][symbol] = position.Quantity;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = position.Quantity;
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account] = dict;
                                    }

                                    // The LongAvailable dictionary uses the same two-level keys as
                                    // the Quantity dictionary.
                                    if (dict_account_position_LongAvailable.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account][symbol] = position.LongAvailable;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = position.LongAvailable;
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account] = dict;
                                    }                             
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                        break;
                    case 6:
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    // An empty accMask skips every row, because accMask does not
                                    // change inside the loop.
                                    if (accMask == "") continue;
                                    // Types 6 and 14 create a new position object for each row
                                    // instead of reusing m_adiPosition.
                                    ADIPosition position = Common.GetPositionItem();
                                    TradeAPI.GetAccountData(dataType, i, accMask, position);
                                    if (position.Symbol == "") continue;
                                    string symbol = position.Symbol;
                                    // In data types 6 and 14, a Side of 2 stores the reported
                                    // quantity negated, for example 5 becomes -5, for the first
                                    // row of an account as for the later ones.
                                    int qty = position.Quantity;
                                    if (position.Side == Define.SIDE.Sell) qty = -qty;
                                    if (dict_account_position_Quantity.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account][symbol] = qty;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = qty;
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account] = dict;
                                    }

                                    if (dict_account_position_LongAvailable.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account][symbol] = position.LongAvailable;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = position.LongAvailable;
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account] = dict;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                        break;
                    // Data type 14 handles rows the same way as type 6 and writes into the same
                    // two dictionaries. Rows from either type overwrite each other for the same
                    // account and symbol.
                    case 14:
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    if (accMask == "") continue;
                                    ADIPosition position = Common.GetPositionItem();
                                    TradeAPI.GetAccountData(dataType, i, accMask, position);
                                    if (position.Symbol == "") continue;
                                    string symbol = position.Symbol;
                                    int qty = position.Quantity;
                                    if (position.Side == Define.SIDE.Sell) qty = -qty;
                                    if (dict_account_position_Quantity.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account][symbol] = qty;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = qty;
                                        dict_account_position_Quantity[position.BrokerID + "-" + position.Account] = dict;
                                    }

                                    if (dict_account_position_LongAvailable.ContainsKey(position.BrokerID + "-" + position.Account))
                                    {
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account][symbol] = position.LongAvailable;
                                    }
                                    else
                                    {
                                        Dictionary<string, int> dict = new Dictionary<string, int>();
                                        dict[symbol] = position.LongAvailable;
                                        dict_account_position_LongAvailable[position.BrokerID + "-" + position.Account] = dict;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                        break;
                    // Any other data type is ignored.
                    default:
                        return;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCPT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wheel and keys are swallowed so the account changes only by an explicit mouse pick from
        /// the list.
        /// </summary>
        private void combobox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void combobox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
