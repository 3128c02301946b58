/*
 * Turns clicks on the main content's menu items, and on one image, into the window, command or
 * action named by the sender's Tag. menu_Click reads the Tag as text and switches on it. Most
 * cases open a setting or tool window kept in a field of this partial class: the window is created
 * when the field is null or the window is no longer loaded, and reused otherwise, often after a
 * Reload call on a setting control. Whether a setting opens in its own window or as a section of
 * the shared AllSettingWindow depends on Common.version_type and on the DoNotShowMainWindow and
 * ShowAllSettingWindow strings. Other cases publish topics through memberAPI, kill app processes,
 * load or export layouts, log out, or close the system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Diagnostics;
using System.Management;
using System.DirectoryServices.ActiveDirectory;
using I4Framework;
using TCMemberLoginAPILib;
using TCoreAPI;
using APPManager.SystemManager;
using MessageBox = System.Windows.MessageBox;
using System.Threading;
using Stopwatch = System.Diagnostics.Stopwatch;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using static I4Framework.Define;
using CertificateManager;

namespace APPManager
{
    #region MainContent
    public partial class MainContent : UserControl
    {
        #region 自定義方法
        #region Layout Load
        /// <summary>
        /// Shared click handler for menu items and an image. A Tag that matches no case does
        /// nothing. Work started on a new thread or posted to the Dispatcher runs after this method
        /// returns, so exceptions from that work are not caught by the try block here.
        /// </summary>
        public void menu_Click(object sender, RoutedEventArgs e) 
        {
            try
            {
                // Only MenuItem senders reach the big switch. Image senders are handled in the
                // else branch at the bottom, and only for the system_message tag. Any other sender
                // type is ignored without logging.
                if (sender is MenuItem)
                {
                    MenuItem item = (MenuItem)sender;

                    // The raw Tag is logged before ToString is called. A click on an item with a
                    // null Tag is therefore still recorded, then the ToString call on the next
                    // line throws, and that exception is logged by the outer catch with nothing
                    // opened.
                    Func.SystemLogger(LogStatus.DEBUG, this, "[menu_Click] item=" + item.Tag);

                    string tag = item.Tag.ToString();

                    #region 功能選單
                    // Case labels are compared exactly and case-sensitively with the Tag text. For
                    // example, a Tag of "Help" would not match the help case, and the click would
                    // silently do nothing.
                    switch (tag)
                    {
                        case "test":
                            // Passes a fixed JSON command message, with the numeric arguments 2
                            // and 11, straight to memberAPI_OnCommandMsg, as though it had arrived
                            // through the member API. The call runs on a new foreground thread, so
                            // the UI thread is not blocked, and exceptions on that thread are
                            // outside this handler's catch.
                            Thread th = new Thread(new ThreadStart(() =>
                            {
                                memberAPI_OnCommandMsg(2, 11, "{\"BrokerName\" : \"DCORE\", \"Date\" : 20240402,\"Time\" : 165319, \"MsgCode\" : -101, \"MsgType\" : 4, \"MsgText\":\"error code:9, message:set_fail_handler: 9: Timer Expired\", }");
                            }));


                            th.Start();
                            break;
                        case "web_site":
                            // The address comes from the HelpSite1 permanent setting. It falls
                            // back to the WebSite application property, and to an empty string
                            // when neither is set. With an empty result, nothing is opened and
                            // nothing is logged.
                            string webSite = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
                            try
                            {
                                if (!string.IsNullOrEmpty(webSite))
                                {

                                    // The ex: prefix is checked case-insensitively and added only
                                    // when missing. A stored value S becomes ex:S, while EX:S is
                                    // passed on unchanged.
                                    if (webSite.ToLower().StartsWith("ex:") == false)
                                    {
                                        webSite = "ex:" + webSite;
                                    }

                                    // ShowWebPage receives the application main window as its
                                    // first argument and the prefixed address, with the two flags
                                    // false and true.
                                    self.ShowWebPage(Application.Current.MainWindow, webSite, false, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                // If showing the page throws, the error and stack trace are logged
                                // first. The same address is then given to Process.Start with
                                // iexplore as the program. Because the prefix was added before
                                // ShowWebPage ran, the address carries ex: at this point.
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);

                                if (!string.IsNullOrEmpty(webSite))
                                {
                                    // Nothing catches an exception from this Process.Start call
                                    // here, so a failure to start the program goes to the outer
                                    // catch of menu_Click.
                                    Process.Start("iexplore", webSite);
                                }
                            }
                            break;
                        case "system_message":
                            ShowSystemMessageLog();
                            break;
                        case "pack_log":
                            Common.PackLog();
                            break;
                        case "commission_setting":
                            // The field is replaced only when it is null or its window has been
                            // closed, because a closed WPF window reports IsLoaded false and
                            // cannot be shown again. An instance that is still loaded is kept.
                            if (commissionSettingWin == null || !commissionSettingWin.IsLoaded)
                            {
                                commissionSettingWin = new CommissionSettingWindow();
                            }
                            else
                            {
                                // Reload runs only on a reused window. A freshly constructed
                                // window is shown without this call.
                                commissionSettingWin.Reload();
                            }
                            // Topmost is set to true around Show and Activate and cleared straight
                            // after. This brings the window in front of other windows without
                            // leaving it pinned above them. ShowWindowInCurrentScreen is then
                            // called on the already visible window. The same four-step sequence
                            // recurs in most cases below.
                            commissionSettingWin.Topmost = true;
                            commissionSettingWin.Show();
                            commissionSettingWin.Activate();
                            commissionSettingWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(commissionSettingWin);
                            break;
                        case "spread_strategy_setting":
                            // Uses the same create-or-reload pattern as the commission window, but
                            // with its own field. Repeated clicks while the window is open reuse
                            // that single instance instead of stacking new windows.
                            if (spreadStrategySettingWin == null || !spreadStrategySettingWin.IsLoaded)
                            {
                                spreadStrategySettingWin = new SpreadStrategySettingWindow();
                            }
                            else
                            {
                                spreadStrategySettingWin.Reload();
                            }
                            spreadStrategySettingWin.Topmost = true;
                            spreadStrategySettingWin.Show();
                            spreadStrategySettingWin.Activate();
                            spreadStrategySettingWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(spreadStrategySettingWin);
                            break;
                        case "report_monitor_setting":
                            // Unlike the two cases above, a report monitor window that is still
                            // loaded is only brought forward again, with no Reload call.
                            if (reportMonitorSettingWin == null || !reportMonitorSettingWin.IsLoaded)
                            {
                                reportMonitorSettingWin = new ReportMonitorSettingWindow();
                            }
                            reportMonitorSettingWin.Topmost = true;
                            reportMonitorSettingWin.Show();
                            reportMonitorSettingWin.Activate();
                            reportMonitorSettingWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(reportMonitorSettingWin);
                            break;
                        case "kill_apps":
                            // JALRELOR builds, detected by the system name prefix or by version
                            // type, call KillProcess with its default arguments; every other build
                            // passes explicit false and true flags.
                            if (TCSystemName.StartsWith("JALRELOR") || (Common.version_type == Common.VersionType.JALRELOR))
                            {
                                // The numbered debug messages record which call site reached
                                // KillProcess. This handler uses 33, 34 and 35.
                                Logger.Debug("MainContent", "call KillProcess 33");
                                KillProcess("Apps");
                            }
                            else
                            {
                                Logger.Debug("MainContent", "call KillProcess 34");
                                // Non-JALRELOR builds call the same method with the two flags
                                // given explicitly, matching the call used before a layout load
                                // below.
                                KillProcess("Apps", false, true);
                            }
                            break;
                        case "logout":
                            // Logout goes through the exit button handler with a null sender and
                            // null event arguments. A menu logout therefore follows the same path
                            // as that button, as long as the handler does not read either
                            // argument.
                            btn_exit_Click(null, null);
                            break;
                        case "exit":
                            // The origin is logged before CloseSystem runs, so the log shows that
                            // closing was triggered from the menu. The local only names the true
                            // argument.
                            Func.SystemLogger(LogStatus.DEBUG, this, "CloseSystem from menu_Click exit");
                            bool exit_app = true;
                            CloseSystem(exit_app);
                            break;
                        case "connections":
                            // connWin is used as it stands, with no null or IsLoaded check and no
                            // Topmost toggle. If the field were null, Show would throw and the
                            // exception would be logged by the outer catch.
                            connWin.Show();
                            connWin.Activate();
                            Common.ShowWindowInCurrentScreen(connWin);
                            break;
                        case "app_store":

                            // The page is picked only the first time; later opens keep whatever
                            // page was assigned then. page1 is used only for an EvviViaOEM non-M2
                            // build with no AppListURL configured, and page1_3 is used in every
                            // other case.
                            if (appStoreWin.Context.Content == null)
                            {
                                // GetAppGlobalPermanentData is given an empty default, so an
                                // AppListURL that is absent and one stored as an empty string take
                                // the same path.
                                if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && Common.IsM2 == false)
                                {
                                    appStoreWin.Context.Content = page1;
                                }
                                else
                                {
                                    appStoreWin.Context.Content = page1_3;
                                }
                            }
                            // The Topmost toggle runs on every open, including when the page was
                            // already chosen on an earlier click.
                            appStoreWin.Topmost = true;
                            appStoreWin.Show();
                            appStoreWin.Activate();
                            appStoreWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(appStoreWin);
                            break;
                        case "help":
                            // Help and several other windows below are only ever created or
                            // brought forward. They get no Reload call, so a window that is still
                            // open keeps whatever it showed before.
                            if (helpWin == null || !helpWin.IsLoaded)
                            {
                                helpWin = new HelpWindow();
                            }
                            helpWin.Topmost = true;
                            helpWin.Show();
                            helpWin.Activate();
                            helpWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(helpWin);
                            break;
                        case "system_setting":
                            // DoNotShowMainWindow equal to "1" together with ShowAllSettingWindow
                            // not equal to "1" selects the standalone SettingWindow. Every other
                            // combination opens AllSettingWindow, including both being "1" and
                            // both being unset. The same two-flag test decides the
                            // standalone-or-combined choice in the setting cases further down.
                            if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                            {
                                if (settingWin == null || !settingWin.IsLoaded)
                                {
                                    // The standalone SettingWindow is never reloaded when reused.
                                    // It is only shown and activated again.
                                    settingWin = new SettingWindow();
                                }
                                settingWin.Topmost = true;
                                settingWin.Show();
                                settingWin.Activate();
                                settingWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(settingWin);
                            }
                            else
                            {
                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                {
                                    allSettingWin = new AllSettingWindow();
                                }
                                // ChangeSettingSection takes the group index first and the item
                                // index second. Here the item is -1, where other cases pass a
                                // SettingItem交易設定 value. AllSettingWindow is shown without the
                                // Topmost toggle used for the standalone windows.
                                allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.軟體設定, -1);
                                allSettingWin.Show();
                                allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(allSettingWin);
                            }
                            break;
                        case "system_update":
                            // The counter on the shared self instance is increased before the
                            // dialog opens. It is not decreased anywhere in this handler, whatever
                            // the user answers.
                            self.UpdateConfirmDialogCount++;

                            //啟動系統更新程式
                            DialogWindow dw = new DialogWindow(1, true, "", "", true);

                            // When this owner branch runs, the main window is also activated, so
                            // the owned modal dialog comes up over an active main window.
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)//不顯示主畫面模式時不能設 Owner 會 ShowDialog 報錯
                            {
                                dw.Owner = Application.Current.MainWindow;
                                Application.Current.MainWindow.Activate();
                            }

                            // CenterScreen is set in both branches, so the dialog is centred on
                            // the screen even when it has the main window as its owner.
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            // ShowDialog is modal, so this blocks until the user closes the update
                            // dialog; its OK starts the update.
                            if (dw.ShowDialog() == true)
                                DoSystemUpdate();
                            break;
                        case "trace_account_group":
                            // TW builds always open the standalone TradeAccountGroupWindow. Other
                            // builds open it only in the standalone-settings mode, and otherwise
                            // open AllSettingWindow at the 交易設定 group's DefaultAccount追單因子設定 item.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                {
                                    tradeAccountGroupWin = new TradeAccountGroupWindow();
                                }
                                tradeAccountGroupWin.Topmost = true;
                                tradeAccountGroupWin.Show();
                                tradeAccountGroupWin.Activate();
                                tradeAccountGroupWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(tradeAccountGroupWin);
                            }
                            else
                            {
                                // This standalone branch repeats the TW branch above line for
                                // line. Only the version check and the two-flag test decide which
                                // branch is reached.
                                if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                                {
                                    if (tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                    {
                                        tradeAccountGroupWin = new TradeAccountGroupWindow();
                                    }
                                    tradeAccountGroupWin.Topmost = true;
                                    tradeAccountGroupWin.Show();
                                    tradeAccountGroupWin.Activate();
                                    tradeAccountGroupWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(tradeAccountGroupWin);
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    // The combined window is not reloaded before switching
                                    // sections. Only the chosen group and item change.
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.DefaultAccount追單因子設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "quote":
                            // A quote window that is still loaded is brought forward as it stands.
                            // A new QuoteAccountWindow is built only after the previous one has
                            // closed.
                            if (quoteWin == null || !quoteWin.IsLoaded)
                            {
                                quoteWin = new QuoteAccountWindow();
                            }
                            quoteWin.Topmost = true;
                            quoteWin.Show();
                            quoteWin.Activate();
                            quoteWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(quoteWin);
                            break;
                        case "price_display":
                            // Same create-if-needed rule as the quote window above.
                            if (priceWin == null || !priceWin.IsLoaded)
                            {
                                priceWin = new PriceDisplayWindow();
                            }
                            // The price window is shown and activated without the Topmost toggle,
                            // so it may stay behind a window that is currently topmost.
                            priceWin.Show();
                            priceWin.Activate();
                            Common.ShowWindowInCurrentScreen(priceWin);
                            break;
                        case "mc_alertTopic":
                            object tmp_mc_alertTopic = null;
                            // Publishes ALERT_TOPIC with the value 0 and the text MCTraderTrade.
                            // The ref object starts as null, and whatever TopicPublish writes back
                            // into it is not read.
                            memberAPI.TopicPublish("ALERT_TOPIC", 0, "MCTraderTrade", ref tmp_mc_alertTopic);
                            Func.SystemLogger(LogStatus.DEBUG, this, "TopicPublish ALERT_TOPIC 0");
                            break;
                        case "mc_changeHot":

                            {
                                // Dialog 49 is shown modally. MCCHANGEHOT is published only after
                                // the user closes that dialog with a true result. The braces give
                                // tmpDW and tmp_mc_changeHot their own scope inside the switch.
                                DialogWindow tmpDW = new DialogWindow(49, true, "", "", true);
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)//不顯示主畫面模式時不能設 Owner 會 ShowDialog 報錯
                                    {
                                        tmpDW.Owner = Application.Current.MainWindow;
                                    }
                                    // With MainWindowPostfix equal to "4" the dialog is centred on
                                    // the screen. Otherwise its startup location is whatever
                                    // DialogWindow sets by default, which with an owner set may be
                                    // relative to the main window.
                                    if(MainWindowPostfix == "4")
                                        tmpDW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch (Exception)
                                {// 登出後沒有 window 會出現exception
                                    // In this fallback the dialog is centred, gets its own taskbar
                                    // button, and gets a title made of the login window title
                                    // resource followed by the Postfix setting for the current
                                    // culture. It is then shown like the normal path.
                                    tmpDW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    tmpDW.ShowInTaskbar = true;
                                    tmpDW.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString();
                                }
                                // Topmost is set and left on for this modal dialog. There is no
                                // later reset, unlike the Show-based windows.
                                tmpDW.Topmost = true;
                                tmpDW.ShowDialog();

                                // Both a null result and a false result skip the publish. Only an
                                // explicit true sends MCCHANGEHOT with the value 1 and an empty
                                // text.
                                if (tmpDW.DialogResult.HasValue && tmpDW.DialogResult.Value == true)
                                {
                                    object tmp_mc_changeHot = null;
                                    memberAPI.TopicPublish("MCCHANGEHOT", 1, "", ref tmp_mc_changeHot);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "TopicPublish MCCHANGEHOT 1");

                                }
                            }
                            break;
                        case "general_setting":
                            // In the standalone path a reused window triggers
                            // generalSetting.Reload, a field separate from generalSettingWin. The
                            // combined path switches straight to the 一般設定 item without any Reload.
                            if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                            {
                                if (generalSettingWin == null || !generalSettingWin.IsLoaded)
                                {
                                    generalSettingWin = new GeneralSettingWindow();
                                }
                                else
                                {
                                    // This branch runs only when generalSettingWin is still
                                    // loaded, so Reload is skipped for a newly created window.
                                    generalSetting.Reload();
                                }
                                generalSettingWin.Topmost = true;
                                generalSettingWin.Show();
                                generalSettingWin.Activate();
                                generalSettingWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(generalSettingWin);
                            }
                            else
                            {
                                // The combined window is created only when missing or closed. An
                                // open one is reused and just moved to the requested section.
                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                {
                                    allSettingWin = new AllSettingWindow();
                                }
                                allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.一般設定);
                                allSettingWin.Show();
                                allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(allSettingWin);
                            }
                            break;
                        case "risk_setting":
                            // TW builds always use RiskSettingWindow. Other builds choose between
                            // it and AllSettingWindow with the two-flag test. Every path that
                            // reuses an existing window calls riskSetting.Reload before showing
                            // it, including the path where the reused window is AllSettingWindow.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (riskWin == null || !riskWin.IsLoaded)
                                {
                                    riskWin = new RiskSettingWindow();
                                }
                                else
                                {
                                    riskSetting.Reload();
                                }

                                riskWin.Topmost = true;
                                riskWin.Show();
                                riskWin.Activate();
                                riskWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(riskWin);
                            }
                            else
                            {
                                // This non-TW standalone branch matches the TW branch above line
                                // for line.
                                if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                                {
                                    if (riskWin == null || !riskWin.IsLoaded)
                                    {
                                        riskWin = new RiskSettingWindow();
                                    }
                                    else
                                    {
                                        riskSetting.Reload();
                                    }
                                    riskWin.Topmost = true;
                                    riskWin.Show();
                                    riskWin.Activate();
                                    riskWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(riskWin);
                                }
                                else
                                {
                                    // A newly created AllSettingWindow skips riskSetting.Reload. A
                                    // reused one reloads it before moving to the 風險設定 item.
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        riskSetting.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.風險設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "mcgo_setting":
                            // The MCgo window has no version or mode check. It is always the
                            // standalone window, created or reloaded in the same way as the
                            // commission window.
                            if (mcgoWin == null || !mcgoWin.IsLoaded)
                            {
                                mcgoWin = new MCgoSettingWindow();
                            }
                            else
                            {
                                mcgoWin.Reload();
                            }
                            mcgoWin.Topmost = true;
                            mcgoWin.Show();
                            mcgoWin.Activate();
                            mcgoWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(mcgoWin);
                            break;
                        case "layout_setting":
                            // TW builds always get the standalone LayoutSettingWindow. Other
                            // builds follow the two-flag test and otherwise open the 畫面佈局 group
                            // with item -1. No Reload is called on any path.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (layoutSettingWin == null || !layoutSettingWin.IsLoaded)
                                {
                                    layoutSettingWin = new LayoutSettingWindow();
                                }
                                layoutSettingWin.Topmost = true;
                                layoutSettingWin.Show();
                                layoutSettingWin.Activate();
                                layoutSettingWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(layoutSettingWin);
                            }
                            else
                            {
                                if ((DoNotShowMainWindow == "1") && ShowAllSettingWindow != "1")
                                {
                                    if (layoutSettingWin == null || !layoutSettingWin.IsLoaded)
                                    {
                                        layoutSettingWin = new LayoutSettingWindow();
                                    }
                                    layoutSettingWin.Topmost = true;
                                    layoutSettingWin.Show();
                                    layoutSettingWin.Activate();
                                    layoutSettingWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(layoutSettingWin);
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.畫面佈局, -1);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "layout":
                            // The clicked item's Header text is used as the layout file name. A
                            // null Header makes the click a no-op. When the Header is present,
                            // run_as_appid is cleared even if layouts are disabled and nothing is
                            // loaded.
                            if (item.Header != null)
                            {
                                run_as_appid = "";
                                Func.SystemLogger(LogStatus.DEBUG, this, "清空 run_as_appid 變數");

                                string layoutFileName = item.Header.ToString();
                                // Only when EnableLayout is exactly "1" (default "0"), the steps
                                // run in the order kill apps, clear hash_layout_appid and
                                // layout_list_app, load layout. Both collections are therefore
                                // empty when LoadLayout starts.
                                if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) == "1")
                                {
                                    Logger.Debug("MainContent", "call KillProcess 35");
                                    KillProcess("Apps", false, true);
                                    hash_layout_appid.Clear();
                                    layout_list_app.Clear();

                                    // LayoutSetting.self is preferred when it exists. Otherwise
                                    // WorkSpace.self loads the same file name.
                                    if (LayoutSetting.self == null)
                                    {
                                        WorkSpace.self.LoadLayout(layoutFileName);
                                    }
                                    else
                                    {
                                        LayoutSetting.self.LoadLayout(layoutFileName);
                                    }
                                }
                            }
                            break;
                        case "sliced_setting":
                            // The shared slicedSetting control is placed into the border of a
                            // SlicedSettingWindow only when that window is created. A WPF element
                            // can have only one parent at a time, and the combined path below
                            // empties border.Child before AllSettingWindow is opened.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (slicedWin == null || !slicedWin.IsLoaded)
                                {
                                    slicedWin = new SlicedSettingWindow();
                                    // The control is attached once per window instance, so a
                                    // reused window keeps it and only needs the Reload in the else
                                    // branch.
                                    slicedWin.border.Child = slicedSetting;
                                }
                                else
                                {
                                    slicedSetting.Reload();
                                }
                                slicedWin.Topmost = true;
                                slicedWin.Show();
                                slicedWin.Activate();
                                slicedWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(slicedWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (slicedWin == null || !slicedWin.IsLoaded)
                                    {
                                        slicedWin = new SlicedSettingWindow();
                                        slicedWin.border.Child = slicedSetting;
                                    }
                                    else
                                    {
                                        slicedSetting.Reload();
                                    }
                                    slicedWin.Topmost = true;
                                    slicedWin.Show();
                                    slicedWin.Activate();
                                    slicedWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(slicedWin);
                                }
                                else
                                {
                                    // Any existing standalone sliced window is closed, open or
                                    // not. Its border is emptied and the field is set to null, so
                                    // slicedSetting no longer has that border as its parent, and
                                    // the next standalone open builds a fresh window.
                                    if (slicedWin != null)
                                    {
                                        slicedWin.Close();
                                        slicedWin.border.Child = null;
                                        slicedWin = null;
                                    }
                                    // As in the other setting cases, a newly created
                                    // AllSettingWindow skips Reload, while a reused one reloads
                                    // slicedSetting before moving to the 靜置沖銷設定 item.
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        slicedSetting.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.靜置沖銷設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "invest_setting":
                            // Uses the same three-way choice as the risk case: TW standalone,
                            // non-TW standalone by the two-flag test, or AllSettingWindow. Each
                            // reuse path calls investGropuSetting.Reload.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (investWin == null || !investWin.IsLoaded)
                                {
                                    investWin = new InvestGroupSettingWindow();
                                }
                                else
                                {
                                    investGropuSetting.Reload();
                                }

                                investWin.Topmost = true;
                                investWin.Show();
                                investWin.Activate();
                                investWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(investWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (investWin == null || !investWin.IsLoaded)
                                    {
                                        investWin = new InvestGroupSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    investWin.Topmost = true;
                                    investWin.Show();
                                    investWin.Activate();
                                    investWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(investWin);
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    // The combined path opens the 交易設定 group at its 標的清單設定 item.
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.標的清單設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "trade_preference":
                            // In the TW path and the standalone path, an existing
                            // TradePreferenceWindow is only brought forward.
                            // tradePreference.Reload runs only when AllSettingWindow is reused.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (tradePreferenceWin == null || !tradePreferenceWin.IsLoaded)
                                {
                                    tradePreferenceWin = new TradePreferenceWindow();
                                }

                                tradePreferenceWin.Topmost = true;
                                tradePreferenceWin.Show();
                                tradePreferenceWin.Activate();
                                tradePreferenceWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(tradePreferenceWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (tradePreferenceWin == null || !tradePreferenceWin.IsLoaded)
                                    {
                                        tradePreferenceWin = new TradePreferenceWindow();
                                    }
                                    tradePreferenceWin.Topmost = true;
                                    tradePreferenceWin.Show();
                                    tradePreferenceWin.Activate();
                                    tradePreferenceWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(tradePreferenceWin);
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        // This Reload runs before ChangeSettingSection moves the
                                        // combined window to the 張數代入設定 item.
                                        tradePreference.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.張數代入設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "adjusted_price_setting":
                            // This setting has no standalone window. TW builds return at once, and
                            // nothing is opened or logged.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                return;
                            }
                            else
                            {
                                // In the standalone-settings mode this case also returns without
                                // opening anything, so only the combined path shows the 指價設定 item.
                                if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                                {
                                    return;
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        tradePreference.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.指價設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "market_convert_setting":
                            // Here marketConvertSetting.Reload runs right after a new window is
                            // created, not when an existing one is reused. A window that is still
                            // loaded is only brought forward.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (marketConvertWin == null || !marketConvertWin.IsLoaded)
                                {
                                    marketConvertWin = new MarketConvertSettingWin();
                                    // Reload is called after the MarketConvertSettingWin
                                    // constructor has run, so it acts on whatever setting control
                                    // that constructor left in place.
                                    marketConvertSetting.Reload();
                                }

                                marketConvertWin.Topmost = true;
                                marketConvertWin.Show();
                                marketConvertWin.Activate();
                                marketConvertWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(marketConvertWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (marketConvertWin == null || !marketConvertWin.IsLoaded)
                                    {

                                        marketConvertWin = new MarketConvertSettingWin();
                                        marketConvertSetting.Reload();
                                    }
                                    marketConvertWin.Topmost = true;
                                    marketConvertWin.Show();
                                    marketConvertWin.Activate();
                                    marketConvertWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(marketConvertWin);
                                }
                                else
                                {
                                    // In the combined path a reused AllSettingWindow calls
                                    // tradePreference.Reload, not marketConvertSetting.Reload,
                                    // before moving to the 市場代號設定轉換 item.
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        tradePreference.Reload();
                                    }

                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.市場代號設定轉換);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "position_transfer_setting":
                            // Like the adjusted-price case, this setting has no standalone window.
                            // TW builds and the standalone-settings mode return immediately, and
                            // only the combined path opens the 倉位過渡設定 item.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                return;
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && ShowAllSettingWindow != "1")
                                {
                                    return;
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        tradePreference.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.倉位過渡設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "tcore_greeks_setting":
                            // The Greeks window is opened the same way in every build and mode,
                            // with no Reload for a reused instance.
                            if (greeksSettingWin == null || !greeksSettingWin.IsLoaded)
                            {
                                greeksSettingWin = new GreeksSettingWindow2();
                            }
                            greeksSettingWin.Topmost = true;
                            greeksSettingWin.Show();
                            greeksSettingWin.Activate();
                            greeksSettingWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(greeksSettingWin);
                            break;
                        case "chasing_setting":
                            // Uses the same three-way choice as the risk case. Every reuse path
                            // calls chasingSetting.Reload, and the combined path opens the 追單設定
                            // item.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (chasingSettingWin == null || !chasingSettingWin.IsLoaded)
                                {
                                    chasingSettingWin = new ChasingSettingWindow();
                                }
                                else
                                {
                                    chasingSetting.Reload();
                                }

                                chasingSettingWin.Topmost = true;
                                chasingSettingWin.Show();
                                chasingSettingWin.Activate();
                                chasingSettingWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(chasingSettingWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (chasingSettingWin == null || !chasingSettingWin.IsLoaded)
                                    {
                                        chasingSettingWin = new ChasingSettingWindow();
                                    }
                                    else
                                    {
                                        chasingSetting.Reload();
                                    }
                                    chasingSettingWin.Topmost = true;
                                    chasingSettingWin.Show();
                                    chasingSettingWin.Activate();
                                    chasingSettingWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(chasingSettingWin);
                                }
                                else
                                {
                                    // A newly created AllSettingWindow skips the Reload, matching
                                    // the other combined-window paths.
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        chasingSetting.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.追單設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                        case "announcement":
                            // The announcement window has no mode check. It is created if needed
                            // and brought forward.
                            if (announceWin == null || !announceWin.IsLoaded)
                            {
                                announceWin = new AnnouncementWindow();
                            }
                            announceWin.Topmost = true;
                            announceWin.Show();
                            announceWin.Activate();
                            announceWin.Topmost = false;
                            Common.ShowWindowInCurrentScreen(announceWin);
                            break;
                        case "import_layout":
                            ImportLayout();
                            break;
                        case "export_layout":
                            // For TW builds with page9 present, a new foreground thread publishes
                            // AppManager_Command 7, waits one second, then calls page9.SaveLayout.
                            // Any exception on that thread is caught and dropped, so it is neither
                            // logged nor passed to the outer catch.
                            if (Common.version_type == Common.VersionType.TW && page9 != null)
                            {
                                new Thread(new ThreadStart(() =>
                                {
                                    try
                                    {
                                        object tmpAccount = "";
                                        memberAPI.TopicPublish("AppManager_Command", 7, "", ref tmpAccount);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[menu_Click] AppManager_Command 7");

                                        // SaveLayout runs a fixed one second after the publish,
                                        // with no wait for any reply to the command.
                                        Thread.Sleep(1000);
                                        page9.SaveLayout();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                })).Start();
                            }

                            // ExportLayout runs straight away on the UI thread and does not wait
                            // for the thread started above. For TW builds the export can therefore
                            // run before page9.SaveLayout has finished, or before it has started.
                            ExportLayout();
                            break;
                        case "restore_default_setting":
                            // RestoreDefaultSetting is posted at ContextIdle priority, so it runs
                            // after this click returns and after pending dispatcher work of higher
                            // priority. An exception it throws is not caught by this handler.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                RestoreDefaultSetting();
                            }));
                            break;
                        case "certificate_manager":
                            {
                                // 注意使用 connDatas_login 內容是 loginMsgParse 得來的登入成功訊息 , connDatas 會再接收到 authorizeSuccess 後 取得新的授權資訊
                                List<string> list = new List<string>();
                                // Reads connDatas_login and collects one entry for each connection
                                // whose Status is AskingForPermission and whose NeedCert is
                                // NeedPIN. All other connections are skipped, and an empty list is
                                // still passed on.
                                foreach (ConnectionData ec in ConnectionWindow.connDatas_login)
                                {
                                    if (ec.Status == (int)ConnectionWindow.ConnectionStatus.AskingForPermission)
                                    {
                                        if (ec.NeedCert == NeedCertType.NeedPIN)
                                        {
                                            // Each entry is SelectBrokerID and InventorID joined
                                            // by a hyphen. For example, SelectBrokerID B1 and
                                            // InventorID 123 give B1-123.
                                            list.Add(ec.SelectBrokerID + "-" + ec.InventorID);

                                            Func.SystemLogger(LogStatus.DEBUG, this, "[menu_Click] certificate_manager "  + ec.SelectBrokerID + "-" + ec.InventorID);
                                        }
                                    }
                                }

                                // 關閉再開啟會出錯 所以每次直接開啟  
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    // Show is posted at Normal priority and the update at
                                    // ContextIdle, which is lower. The dispatcher therefore shows
                                    // the window before UpdateData and the owner assignment run.
                                    CertificateManager.CertificateManager.MainControl.Show();
                                }));

                                // The list captured by this lambda is the one filled above, so
                                // UpdateData receives the entries as they were at click time.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    // In case CertificateManager has been loaded.
                                    CertificateManager.CertificateManager.MainControl.UpdateData(list);
                                    // The main window's handle is set as the native owner through
                                    // WindowInteropHelper. This links the certificate window to
                                    // the main window at the Win32 level, without setting the WPF
                                    // Owner property.
                                    WindowInteropHelper helper = new WindowInteropHelper(CertificateManager.CertificateManager.MainControl);
                                    helper.Owner = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                                }));

                            }
                            break;
                        case "quote_preference":
                            // Uses the same three-way choice as the trade preference case.
                            // quotePreference.Reload(true) runs only when AllSettingWindow is
                            // reused.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (quotePreferenceWin == null || !quotePreferenceWin.IsLoaded)
                                {
                                    quotePreferenceWin = new QuotePreferenceWindow();
                                }
                                quotePreferenceWin.Topmost = true;
                                quotePreferenceWin.Show();
                                quotePreferenceWin.Activate();
                                quotePreferenceWin.Topmost = false;
                                Common.ShowWindowInCurrentScreen(quotePreferenceWin);
                            }
                            else
                            {
                                if (DoNotShowMainWindow == "1" && (ShowAllSettingWindow != "1"))
                                {
                                    if (quotePreferenceWin == null || !quotePreferenceWin.IsLoaded)
                                    {
                                        quotePreferenceWin = new QuotePreferenceWindow();
                                    }
                                    quotePreferenceWin.Topmost = true;
                                    quotePreferenceWin.Show();
                                    quotePreferenceWin.Activate();
                                    quotePreferenceWin.Topmost = false;
                                    Common.ShowWindowInCurrentScreen(quotePreferenceWin);
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        // The combined path then opens the 交易設定 group at the
                                        // 張數代入設定 item, the same item the trade_preference case
                                        // opens.
                                        quotePreference.Reload(true);
                                    }
                                    allSettingWin.ChangeSettingSection((int)SettingViewControl.ItemGroupType.交易設定, (int)SettingItem交易設定.張數代入設定);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(allSettingWin);
                                }
                            }
                            break;
                    }
                    #endregion
                }
                else if (sender is System.Windows.Controls.Image)
                {
                    // Only the system_message tag is acted on for an Image. Any other tag is
                    // ignored, and a null Tag throws and is logged by the catch below.
                    if (((System.Windows.Controls.Image)sender).Tag.ToString() == "system_message")
                    {
                        //No need to use Common.ShowWindowInCurrentScreen because this function is already in the screen.
                        ShowSystemMessageLog();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception thrown synchronously inside the handler is logged with its stack
                // trace and not rethrown. This includes a null Tag and a null window field such as
                // connWin, so a failing click leaves the application running.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
