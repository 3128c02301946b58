/*
 * Handles several shell-level jobs for the main content control: it animates the tray icon, keeps
 * the favorite-app list in step with whichever app-list control is active, routes the
 * open-trade-account action, checks per-business-type account limits, resolves a region code from
 * one or more query URLs, stops a Production or SIM copy of the program that runs beside this one,
 * and keeps remembered-password accounts and an app's extended-resources setting on disk. Most of
 * the state is shared static or instance fields, such as the account counts and limits,
 * win_broker, FavoriteApps, list_icon and sysTrayIconIndex. Work that touches WPF controls is
 * queued onto the control's Dispatcher, and SystemTrayBlink and GetRegion run off the UI thread.
 * Both favorites methods rewrite favorite_apps.txt in full as comma-separated "id;name" pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;
using I4Framework.Serializable;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media.Animation;
using WebModules;
using APPManager.SystemManager;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// The first call creates the timer with the given due time and period in milliseconds.
        /// Later calls only retime that same timer, so SystemTrayBlink is never driven by two
        /// timers from this method.
        /// </summary>
        public void SetSystemTrayTimer(int dueTime = 0, int periodTime = 150)
        {
            if (sysTrayTimer == null)
            {
                sysTrayTimer = new Timer(SystemTrayBlink, null, dueTime, periodTime);
            }
            else
            {
                sysTrayTimer.Change(dueTime, periodTime);
            }
        }
        /// <summary>
        /// Runs as a System.Threading.Timer callback on a pool thread. Each tick puts one icon
        /// frame on the tray icon and moves the index forward, wrapping back to frame 0. Example
        /// with all six frames present: frame 0 shows and the timer is reset to fire after 300 ms,
        /// then frames 1 to 5 follow every 150 ms, then the index returns to 0. Frame 0 therefore
        /// stays up twice as long as the others.
        /// </summary>
        private void SystemTrayBlink(Object state)
        {
            try
            {
                // Frames load once, on the first tick that finds the list empty. If no icon file
                // exists the list stays empty, so the load is tried again on every tick.
                if (list_icon.Count == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Icon icon = null;
                        // Frame files are numbered 0 to 5. A missing file is skipped, so the list
                        // can hold fewer than six icons, and the index then wraps sooner.
                        string icon_path = Prop.AppDictionariesAPath + "Images\\AppLogoUpdate" + i.ToString() + ".ico";
                        // When DebugMode.txt exists in the app root, the debug_ frame set is used
                        // in place of the normal one.
                        if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            icon_path = Prop.AppDictionariesAPath + "Images\\debug_AppLogoUpdate" + i.ToString() + ".ico";
                        }
                        if (System.IO.File.Exists(icon_path))
                        {
                            icon = new Icon(icon_path);
                            list_icon.Add(icon);
                        }
                    }
                }
                // With an empty list, Count - 1 is -1, so no index passes this check and the else
                // branch keeps the index at 0.
                if (sysTrayIconIndex >= 0 && sysTrayIconIndex <= list_icon.Count - 1)
                {
                    Icon curr_icon = list_icon[sysTrayIconIndex];
                    if (m_notifyIcon != null && curr_icon != null)
                    {
                        m_notifyIcon.Icon = curr_icon;
                    }
                    if (sysTrayIconIndex < list_icon.Count - 1)
                    {
                        // This Change runs on every pass through frame 0. It also replaces
                        // whatever due time and period SetSystemTrayTimer last set.
                        if (sysTrayIconIndex == 0 && sysTrayTimer != null)
                        {
                            sysTrayTimer.Change(300, 150);
                        }
                        sysTrayIconIndex++;
                    }
                    else
                    {
                        sysTrayIconIndex = 0;
                    }
                }
                else
                {
                    // An index outside the loaded frames falls back to 0, so the next tick starts
                    // the cycle over.
                    sysTrayIconIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. An unhandled exception on a timer thread
                // would end the process.
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs two passes on the UI thread and blocks the caller until both finish. The first pass
        /// drops every favorite that the active app list does not show. The second pass writes the
        /// remaining favorites, with names looked up in the same list, to favorite_apps.txt. Which
        /// list counts depends on NewAppManager and MainWindowPostfix.
        /// </summary>
        private void CheckFavoriteApps()
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "[CheckFavoriteApps] start");
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // The loop walks a snapshot copy, so removing from FavoriteApps inside the
                    // loop does not break the enumeration.
                    foreach (string app_id in FavoriteApps.Cast<string>().ToList())
                    {
                        // A favorite stays only when one of the branches below finds it. For a
                        // NewAppManager value that none of the branches handles, is_remove stays
                        // true and every favorite is dropped.
                        bool is_remove = true;
                        if (NewAppManager == "1")
                        {
                            // Mode "1": the first item with a matching id decides the result. The
                            // favorite is kept only when that item is Visible.
                            foreach (AppListItemSmall a in AppManagement.self.stackPanel.Children)
                            {
                                if (a.appId == app_id)
                                {
                                    if (a.Visibility == Visibility.Visible)
                                    {
                                        is_remove = false;
                                    }
                                    break;
                                }
                            }
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            // Mode "2", or postfix "4": AppList3 is checked first, by visibility.
                            // Otherwise the older AppList panel is checked, where being present is
                            // enough and visibility is not tested. If neither list exists, the
                            // favorite is dropped.
                            if (AppList3.self != null)
                            {
                                foreach (AppListItemBig2 a in AppList3.self.wrapPanel.Children)
                                {
                                    if (a.appId == app_id)
                                    {
                                        if (a.Visibility == Visibility.Visible)
                                        {
                                            is_remove = false;
                                        }
                                        break;
                                    }
                                }
                            }
                            else if (AppList.self != null)
                            {
                                foreach (object c in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem item = c as AppListItem;
                                    if (item != null && item.appId == app_id)
                                    {
                                        is_remove = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (NewAppManager == "0")
                        {
                            // Mode "0": same rule as mode "1", checked against
                            // AppList.stackPanel1.
                            foreach (object c in AppList.self.stackPanel1.Children)
                            {
                                AppListItem item = c as AppListItem;
                                if (item != null && item.appId == app_id)
                                {
                                    if (item.Visibility == Visibility.Visible)
                                    {
                                        is_remove = false;
                                    }
                                    break;
                                }
                            }
                        }
                        if (is_remove)
                        {
                            FavoriteApps.Remove(app_id);
                            TCoreAPI.Logger.Debug(this, "[CheckFavoriteApps] .........FavoriteApps Remove " + app_id);
                        }
                    }
                    // The file is opened without append, so it is rewritten in full on every call.
                    StreamWriter writer1 = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
                    string new_data = "";
                    foreach (string app_id in FavoriteApps)
                    {
                        // When no list item matches, the name stays empty and the entry is still
                        // written as "id;".
                        string name = "";
                        if (NewAppManager == "1")
                        {
                            foreach (AppListItemSmall a in AppManagement.self.stackPanel.Children)
                            {
                                if (a.appId == app_id)
                                {
                                    name = a.appName;
                                    break;
                                }
                            }
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            // With no AppListURL configured, an EvviViaOEM build and not M2, names
                            // are read from both AppList panels. A match in stackPanel2 overwrites
                            // one found in stackPanel1.
                            if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL")) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                            {
                                foreach (object c in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem a = c as AppListItem;
                                    if (a != null && a.appId == app_id)
                                    {
                                        name = a.appName;
                                        break;
                                    }
                                }
                                foreach (object c in AppList.self.stackPanel2.Children)
                                {
                                    AppListItem a = c as AppListItem;
                                    if (a != null && a.appId == app_id)
                                    {
                                        name = a.appName;
                                        break;
                                    }
                                }
                            }
                            else if (AppList3.self != null)
                            {
                                foreach (AppListItemBig2 a in AppList3.self.wrapPanel.Children)
                                {
                                    if (a.appId == app_id)
                                    {
                                        name = a.appName;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (NewAppManager == "0")
                        {
                            foreach (object c in AppList.self.stackPanel1.Children)
                            {
                                AppListItem a = c as AppListItem;
                                if (a != null && a.appId == app_id)
                                {
                                    name = a.appName;
                                    break;
                                }
                            }
                        }
                        if (new_data.Length > 0)
                        {
                            new_data += ",";
                        }
                        // Example: favorites A, named Foo, and B, which has no list item, give
                        // "A;Foo,B;".
                        new_data += app_id + ";" + name;
                    }
                    writer1.WriteLine(new_data);
                    writer1.Close();
                    TCoreAPI.Logger.Debug(this, "[CheckFavoriteApps] .........5 write favorite_apps.txt s=" + new_data);
                })).Wait();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Either blocks a new trade account when the account limit is reached, or opens one of
        /// three account flows chosen by BrokerListUrl. The type argument is passed to
        /// BrokerListWindow. When type is 0, the connection window may also be chosen as the owner
        /// of the dialog or the broker window.
        /// </summary>
        public static void OpenTradeAccount(int type, Window parent_win = null)
        {
            try
            {
                // JALRELOR builds, by system name or version type, skip the account-limit check
                // entirely.
                if (!TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR)
                {
                    // The current count is the sum of both connection lists. The result is kept in
                    // the static trade_count.
                    trade_count = ConnectionWindow.connDatas_login.Count + ConnectionWindow.connDatas.Count;
                    // A negative tradecc turns the limit off. Example: tradecc 3 with two login
                    // connections and one other connection gives 3 <= 3, so the limit dialog is
                    // shown.
                    if (tradecc >= 0 && tradecc <= trade_count)
                    {
                        DialogWindow win_over_tradecc = new DialogWindow(84, true, "", tradecc.ToString(), true);
                        try
                        {
                            // Owner is chosen in this order: the broker window, the connection
                            // window (for type 0 only), the quote window, then the main window, in
                            // each case only when that window is loaded.
                            if (win_broker != null && win_broker.IsLoaded)
                            {
                                win_over_tradecc.Owner = win_broker;
                            }
                            else if (type == 0 && connWin != null && connWin.IsLoaded)
                            {
                                win_over_tradecc.Owner = connWin;
                            }
                            else if (quoteWin != null && quoteWin.IsLoaded)
                            {
                                win_over_tradecc.Owner = quoteWin;
                            }
                            else if (Application.Current.MainWindow.IsLoaded)
                            {
                                win_over_tradecc.Owner = Application.Current.MainWindow;
                            }
                            if (MainWindowPostfix == "4")
                            {
                                win_over_tradecc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            // When assigning Owner throws, the dialog is shown as a standalone
                            // window instead: centered, shown in the taskbar and titled with the
                            // app name and its culture-specific postfix.
                            win_over_tradecc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win_over_tradecc.ShowInTaskbar = true;
                            win_over_tradecc.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                        }
                        // Returning after the modal dialog means no account flow opens while the
                        // limit is reached.
                        win_over_tradecc.ShowDialog();
                        return;
                    }
                }
                
                // An empty value opens the OpenAccountUrl web page, "local" opens the login window
                // modally, and any other value opens the broker list window.
                string brokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl");
                if(brokerListUrl == "")
                {
                    self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("OpenAccountUrl"));
                }
                else if (brokerListUrl == "local")
                {
                    TradeAccountLoginWindow2 win_login = new TradeAccountLoginWindow2();
                    try
                    {
                        // A loaded parent_win is the preferred owner. Otherwise the main window is
                        // used, unless DoNotShowMainWindow is "1".
                        if (parent_win != null && parent_win.IsLoaded)
                        {
                            win_login.Owner = parent_win;
                        }
                        else if (DoNotShowMainWindow != "1")
                        {
                            win_login.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            win_login.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        win_login.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win_login.ShowInTaskbar = true;
                    }
                    win_login.Topmost = true;
                    // The login window is added to the shared dialog list before it is shown.
                    // GrayWindow(false) runs only after ShowDialog returns, so the gray state
                    // lasts as long as the dialog is open.
                    DialogWindow.list_all_dialogWindow.Add(win_login);
                    GrayWindow(true);
                    win_login.ShowDialog();
                    GrayWindow(false);
                }
                else if (win_broker == null)
                {
                    // The broker window is kept in the static win_broker. Only this first creation
                    // fetches the broker list, and later calls show the same window again without
                    // fetching.
                    win_broker = new BrokerListWindow(type);
                    if (MainWindowPostfix == "4")
                    {
                        if (type == 0 && connWin != null && connWin.IsLoaded)
                        {
                            win_broker.Owner = connWin;
                        }
                        else if (quoteWin != null && quoteWin.IsLoaded)
                        {
                            win_broker.Owner = quoteWin;
                        }
                        win_broker.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (DoNotShowMainWindow != "1")
                    {
                        win_broker.Owner = Application.Current.MainWindow;
                    }
                    win_broker.brokerList.GetBrokerList();
                    // Focus goes to the search box before Show, so typing can start as soon as the
                    // window appears.
                    win_broker.brokerList.textBox_search.Focus();
                    win_broker.Show();
                    win_broker.Activate();
                }
                else
                {
                    // When the window is reused, its owner is set again because the connection or
                    // quote windows may have changed since the last call.
                    if (MainWindowPostfix == "4")
                    {
                        if (type == 0 && connWin != null && connWin.IsLoaded)
                        {
                            win_broker.Owner = connWin;
                        }
                        else if (quoteWin != null && quoteWin.IsLoaded)
                        {
                            win_broker.Owner = quoteWin;
                        }
                    }
                    else if (DoNotShowMainWindow != "1")
                    {
                        win_broker.Owner = Application.Current.MainWindow;
                        // Centers the window over the main window. Example: main Top 100 and
                        // height 800 with a broker height of 400 gives 100 + 400 - 200 = 300.
                        win_broker.Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight / 2 - win_broker.ActualHeight / 2;
                        win_broker.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2 - win_broker.ActualWidth / 2;
                    }
                    win_broker.Show();
                    win_broker.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when the account limit for the given business type is reached. A type
        /// containing "F" anywhere is tested against the F limit first, so "SF" counts as F.
        /// Otherwise only an exact "O" or "S" is tested. Null, empty or any other value returns
        /// false.
        /// </summary>
        public static bool IsOverTradeccSFO(string BizType)
        {
            bool over_tradecc = false;
            try
            {
                if (!string.IsNullOrEmpty(BizType))
                {
                    if (BizType.Contains("F"))
                    {
                        // Testing limit < count + 1 is the same as limit <= count. Example:
                        // tradecc_f 2 with trade_count_f 2 gives 2 < 3, so the limit is reached. A
                        // negative limit never counts as reached.
                        if ((tradecc_f >= 0 && tradecc_f < trade_count_f + 1))
                        {
                            over_tradecc = true;
                        }
                    }
                    else if (BizType == "O")
                    {
                        if ((tradecc_o >= 0 && tradecc_o < trade_count_o + 1))
                        {
                            over_tradecc = true;
                        }
                    }
                    else if (BizType == "S")
                    {
                        if ((tradecc_s >= 0 && tradecc_s < trade_count_s + 1))
                        {
                            over_tradecc = true;
                        }
                    }
                }
                // Every limit and count is logged on each call, whatever the result.
                Func.SystemLogger(LogStatus.INFO, null, "[IsOverTradeccSFO] BizType=" + BizType + " tradecc_s=" + tradecc_s.ToString() + " tradecc_f=" + tradecc_f.ToString() + " tradecc_o=" + tradecc_o.ToString() + " trade_count_s=" + trade_count_s.ToString() + " trade_count_f=" + trade_count_f.ToString() + " trade_count_o=" + trade_count_o.ToString() + " ret=" + over_tradecc.ToString());
            }
            catch (Exception ex)
            {
                // When an exception is thrown, false is returned, which lets the account be
                // opened.
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return over_tradecc;
        }

        /// <summary>
        /// Fills the static region field from the '|'-separated RegionQuery URLs. Each URL is
        /// downloaded on its own thread. The first non-empty answer is taken as the region and
        /// saved as the common property "Region". Without a RegionQuery value the method does
        /// nothing.
        /// </summary>
        private static void GetRegion()
        {
            try
            {
                string region_query = Func.GetAppGlobalPermanentData("RegionQuery");
                if (region_query == "")
                {
                    return;
                }
                Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] start");
                string[] arr = region_query.Split(new char[] { '|' });
                List<string> list_query_url = arr.ToList();

                // A manual-reset handle stays signaled once Set, until it is Reset. Every
                // successful download calls Set.
                waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                // Parallel.For only starts the threads. It returns before the downloads finish, so
                // region can still be empty after this call.
                Parallel.For(0, list_query_url.Count, i =>
                {
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            string query_url = list_query_url[i];
                            Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] thread_" + i.ToString() + " start cgi=" + query_url);
                            WebClient webclient = new WebClient();
                            string s = webclient.DownloadString(query_url);
                            // Only the first download to finish with region still empty stores its
                            // result. Later answers are logged but do not change region.
                            if (region == "")
                            {
                                region = s;
                                Func.SetAppCommonProperty("Region", region);
                            }
                            Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] thread_" + i.ToString() + " region=" + region);
                            waitHandle.Set();
                        }
                        catch (WebException wex)
                        {
                            // A failed download is logged and does not signal the handle. If every
                            // download fails, the wait below ends by timeout.
                            Func.SystemLogger(LogStatus.ERROR, null, "[GetRegion] WebException " + wex.Message + Environment.NewLine + wex.StackTrace);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, null, "[GetRegion] " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    t.Start();
                });
                // The wait is only entered when no answer has arrived by the time all threads are
                // started.
                if (region == "")
                {
                    Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] waitHandle start");
                    waitHandle.Reset();
                    // Waits at most 2 seconds. On timeout the value saved by an earlier run is
                    // used, and "CN" when none was saved.
                    if (!waitHandle.WaitOne(2000, true))
                    {
                        Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] waitHandle timeout");
                        region = Func.GetAppCommonProperty("Region", "CN").ToString();
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, Application.Current, "[GetRegion] waitHandle released");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Holds one process together with its executable path and command line. CheckProductinoSIM
        /// builds these when joining WMI process records to running processes.
        /// </summary>
        class ProcessEntry<W, X, Y>
        {
            public W Process { get; set; }
            public X Path { get; set; }
            public Y Cmd { get; set; }
            public ProcessEntry(W Process, X Path, Y Cmd)
            {
                this.Process = Process;
                this.Path = Path;
                this.Cmd = Cmd;
            }
        }
        /// <summary>
        /// Makes sure a Production copy and a SIM copy do not run at the same time. When the other
        /// copy is found, the user is asked to confirm. Confirming kills every process started from
        /// the other copy's folder. Declining closes this system.
        /// </summary>
        private void CheckProductinoSIM()
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[CheckProductinoSIM] start");
                // The two root paths are made by swapping the folder "\Name_SIM\" and "\Name\" in
                // the app root. Example: with TCSystemName ABC and root C:\X\ABC_SIM\,
                // production_path becomes C:\X\ABC\ and sim_path stays C:\X\ABC_SIM\.
                string production_path = Prop.AppRootPath.Replace("\\" + TCSystemName + "_SIM\\", "\\" + TCSystemName + "\\");
                string sim_path = Prop.AppRootPath.Replace("\\" + TCSystemName + "\\", "\\" + TCSystemName + "_SIM\\");
                Func.SystemLogger(LogStatus.INFO, this, "[CheckProductinoSIM] production_path=" + production_path);
                Func.SystemLogger(LogStatus.INFO, this, "[CheckProductinoSIM] sim_path=" + sim_path);
                bool checkSIM = false;
                if (Common.SessionType == "Production")
                {
                    Process p = Process.GetCurrentProcess();
                    // Only processes with the same executable name as this one, other than this
                    // process, are checked. Reading MainModule can throw for a process that cannot
                    // be inspected, and such a throw ends the whole check in the outer catch.
                    foreach (Process p1 in Process.GetProcessesByName(p.ProcessName))
                    {
                        if (p1.Id != p.Id && p1.MainModule.FileName.StartsWith(sim_path))
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "[CheckProductinoSIM] SIM is running");
                            
                            DialogWindow win_kill_sim;
                            // The dialog opens once for each matching process found.
                            win_kill_sim = new DialogWindow(55, true, "", "");
                            try
                            {
                                win_kill_sim.ShowInTaskbar = true;
                                win_kill_sim.Topmost = true;
                                if (MainWindowPostfix == "4")
                                {
                                    win_kill_sim.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                win_kill_sim.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win_kill_sim.ShowInTaskbar = true;
                                win_kill_sim.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                win_kill_sim.Topmost = true;
                            }
                            win_kill_sim.ShowDialog();
                            if (win_kill_sim.DialogResult == true)
                            {
                                checkSIM = true;
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.INFO, this, "CloseSystem from CheckProductinoSIM 1");
                                // CloseSystem is called with these three flags when the user does
                                // not confirm.
                                self.CloseSystem(false, true, true);
                            }
                        }
                    }
                }
                else if (Common.SessionType == "SIM")
                {
                    Process p = Process.GetCurrentProcess();
                    foreach (Process p1 in Process.GetProcessesByName(p.ProcessName))
                    {
                        if (p1.Id != p.Id && p1.MainModule.FileName.StartsWith(production_path))
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "[CheckProductinoSIM] Productionn is running");

                            DialogWindow win_kill_sim;
                            win_kill_sim = new DialogWindow(55, true, "", "");
                            try
                            {
                                win_kill_sim.ShowInTaskbar = true;
                                win_kill_sim.Topmost = true;
                                if (MainWindowPostfix == "4")
                                {
                                    win_kill_sim.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                win_kill_sim.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win_kill_sim.ShowInTaskbar = true;
                                win_kill_sim.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                win_kill_sim.Topmost = true;
                            }
                            win_kill_sim.ShowDialog();
                            if (win_kill_sim.DialogResult == true)
                            {
                                checkSIM = true;
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.INFO, this, "CloseSystem from CheckProductinoSIM 2");
                                self.CloseSystem(false, true, true);
                            }
                        }
                    }
                }
                // Only after the user confirms is each process whose executable lies under the
                // other copy's root killed, whatever its name.
                if (checkSIM)
                {
                    try
                    {
                        // WMI gives the executable path without reading MainModule. The join on
                        // ProcessId, which WMI returns as uint and is cast to int, pairs each path
                        // with its Process object.
                        using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())
                        {
                            foreach (var pair in Process.GetProcesses()
                                .Join(moc.Cast<ManagementObject>(),
                                      p => p.Id,
                                      mo => (int)(uint)mo["ProcessId"],
                                      (p, mo) => new ProcessEntry<Process, string, string>(
                                           p,
                                           (string)mo["ExecutablePath"],
                                           (string)mo["CommandLine"])))
                            {
                                // Each kill is wrapped on its own, so one process that cannot be
                                // killed does not stop the rest.
                                try
                                {
                                    if (Common.SessionType == "Production")
                                    {
                                        // ExecutablePath can be null for processes that WMI cannot
                                        // resolve, so those are skipped.
                                        if (pair.Path != null && pair.Path.StartsWith(sim_path))
                                        {
                                            pair.Process.Kill();
                                        }
                                    }
                                    else if (Common.SessionType == "SIM")
                                    {
                                        if (pair.Path != null && pair.Path.StartsWith(production_path))
                                        {
                                            pair.Process.Kill();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the WMI query fails, the same path test is repeated through
                        // MainModule on every running process. Processes that cannot be read or
                        // killed are skipped.
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        foreach (Process p1 in Process.GetProcesses())
                        {
                            try
                            {
                                if (Common.SessionType == "Production")
                                {
                                    if (p1.MainModule.FileName.StartsWith(sim_path))
                                    {
                                        p1.Kill();
                                    }
                                }
                                else if (Common.SessionType == "SIM")
                                {
                                    if (p1.MainModule.FileName.StartsWith(production_path))
                                    {
                                        p1.Kill();
                                    }
                                }
                            }
                            catch (Exception ex0)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges the account lines in TradeAccountRememberPwd.txt into
        /// list_broker_acc_remember_pwd. Each line is trimmed and added only if not already
        /// present, and existing entries are kept. When the file is missing, nothing changes.
        /// </summary>
        public static void ReadTradeAccountRememberPwd()
        {
            try
            {
                string remember_file = Prop.AppUsersRootPath + "TradeAccountRememberPwd.txt";
                if (File.Exists(remember_file))
                {
                    StreamReader reader = new StreamReader(remember_file);
                    string aline = null;
                    while ((aline = reader.ReadLine()) != null)
                    {
                        if (!list_broker_acc_remember_pwd.Contains(aline.Trim())) {
                            list_broker_acc_remember_pwd.Add(aline.Trim());
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Overwrites the file with the list, one entry per line in list order.
        /// ReadTradeAccountRememberPwd reads this file back.
        /// </summary>
        public static void SaveTradeAccountRememberPwd()
        {
            try
            {
                string remember_file = Prop.AppUsersRootPath + "TradeAccountRememberPwd.txt";
                StreamWriter writer = new StreamWriter(remember_file);
                foreach (string s in list_broker_acc_remember_pwd)
                {
                    writer.WriteLine(s);
                }
                writer.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the current AppExtendedResources value into the app's user-side
        /// I4Framework.App.xml. AppInfo.xml gives the app directory, and the .xpl file found there
        /// must exist and contain the AppExtendedResources key. Only the key's presence in the .xpl
        /// is checked, and its value is not used.
        /// </summary>
        public void UpdateXPL(string appid, string layout_name = "")
        {
            try
            {
                string basePath = AppFilesPath + appid + @"\";
                string xmlPathFile = basePath + "AppInfo.xml";
                if (System.IO.File.Exists(xmlPathFile))
                {
                    Property<string, string> Info = new Property<string, string>();
                    XmlTextReader reader = new XmlTextReader(xmlPathFile);
                    Info.ReadXml(reader);
                    reader.Close();
                    // APPDIR names the folder, under the app's files folder, that holds
                    // I4Framework.App.xpl.
                    string appDir = Info["APPDIR"];
                    string appproj_xpl_file = basePath + appDir + @"\I4Framework.App.xpl";
                    if (System.IO.File.Exists(appproj_xpl_file))
                    {
                        Property<string, string> info2 = new Property<string, string>();
                        XmlTextReader reader2 = new XmlTextReader(appproj_xpl_file);
                        info2.ReadXml(reader2);
                        reader2.Close();
                        if (!info2.ContainsKey("AppExtendedResources"))
                        {
                            return;
                        }
                        // An empty AppExtendedResources field leaves the user file unchanged.
                        if (AppExtendedResources != "")
                        {
                            DirectoryInfo dir = new DirectoryInfo(Prop.AppUsersRootPath);
                            // The per-app user folder sits next to the current user root, under
                            // its parent directory, and is named after appid. It is created when
                            // missing.
                            string appUserrootPath = dir.Parent.FullName + @"\" + appid;
                            Property<string, string> Info3 = new Property<string, string>();
                            string user_xml = appUserrootPath + @"\I4Framework.App.xml";
                            TCoreAPI.Logger.Debug(this, "[UpdateXPL] 1 user_xml=" + user_xml);
                            if (!Directory.Exists(appUserrootPath))
                            {
                                Directory.CreateDirectory(appUserrootPath);
                            }
                            // Settings already in the user file are read first, so only the
                            // AppExtendedResources key is replaced when the file is written back.
                            if (File.Exists(user_xml))
                            {
                                XmlTextReader reader3 = new XmlTextReader(user_xml);
                                Info3.ReadXml(reader3);
                                reader3.Close();
                            }
                            Info3["AppExtendedResources"] = AppExtendedResources;
                            // The file is written as indented UTF-8 and replaces the previous file
                            // in full.
                            XmlTextWriter writer3 = new XmlTextWriter(user_xml, Encoding.UTF8);
                            writer3.Formatting = Formatting.Indented;
                            Info3.WriteXml(writer3);
                            writer3.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Queues the change on the UI thread and returns without waiting. The queued work updates
        /// FavoriteApps without making duplicates, updates AppManagement2, updates the star images
        /// on both app lists, and then rewrites favorite_apps.txt.
        /// </summary>
        public void AddToFavorite(string appId, bool favorite)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    if (favorite)
                    {
                        if (!FavoriteApps.Contains(appId))
                        {
                            FavoriteApps.Add(appId);
                        }
                        // AppManagement2 is updated only when it exists. On removal,
                        // RemoveAppMenuItem is also called only in that case.
                        if (AppManagement2.self != null)
                        {
                            AppManagement2.self.AddItem(appId);
                        }
                    }
                    else
                    {
                        if (FavoriteApps.Contains(appId))
                        {
                            FavoriteApps.Remove(appId);
                        }
                        if (AppManagement2.self != null)
                        {
                            TCoreAPI.Logger.Debug(this, ".......8 AppManagement2.self.RemoveItem " + appId);
                            AppManagement2.self.RemoveItem(appId);
                            RemoveAppMenuItem(appId);
                        }
                    }
                    // Only the first item with a matching id in each list gets its star image
                    // swapped.
                    foreach (AppListItemBig2 item in list_appListItemBig2)
                    {
                        if (item.appId == appId)
                        {
                            if (favorite)
                            {
                                item.image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else
                            {
                                item.image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                            }
                            break;
                        }
                    }
                    if (AppList.self != null)
                    {
                        foreach (object c in AppList.self.stackPanel1.Children)
                        {
                            AppListItem item = c as AppListItem;
                            if (item != null && item.appId == appId)
                            {
                                if (favorite)
                                {
                                    item.favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", System.Drawing.Imaging.ImageFormat.Png);
                                }
                                else
                                {
                                    item.favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                                }
                                break;
                            }
                        }
                    }
                    StreamWriter writer1 = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
                    string new_data = "";
                    // Unlike CheckFavoriteApps, a favorite with no entry in list_appListItemBig2
                    // is left out of the file, though it stays in FavoriteApps. Example: favorites
                    // A and B where only A has an item gives "A;name".
                    foreach (string app_id in FavoriteApps)
                    {
                        foreach (AppListItemBig2 item in list_appListItemBig2)
                        {
                            if (app_id == item.appId)
                            {
                                if (new_data.Length > 0)
                                {
                                    new_data += ",";
                                }
                                new_data += app_id + ";" + item.appName;
                                break;
                            }
                        }
                    }
                    writer1.WriteLine(new_data);
                    writer1.Close();
                    TCoreAPI.Logger.Debug(this, ".........6 write favorite_apps.txt s=" + new_data);
                }
                catch (Exception ex)
                {
                    // Errors are logged here because the work runs later on the dispatcher, after
                    // the caller has already returned.
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
