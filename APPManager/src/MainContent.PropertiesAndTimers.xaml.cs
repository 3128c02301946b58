/*
 * Tracks the server clock offset, runs the timers for the server clock display and idle locking,
 * and reacts to power mode changes and title-bar double-clicks. At startup it reads the TAC and
 * app store server URLs, local folders, paging and locale from permanent data, and later loads the
 * custom menu, favorite apps and notify popup layout. LoadProperties resolves the TAC server
 * first, then ServerURL and list_ServerURL. SwitchAppStoreServerUrl later rotates through that
 * same list. ReadFavoriteApps relies on the AppFilesPath set by LoadProperties. Every method
 * catches its own exceptions and writes them to the system log, so failures never reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Linq;
using Newtonsoft.Json;
using I4Framework;
using static I4Framework.Define;
using PopupKeyboard;
using Forms = System.Windows.Forms;
using Microsoft.Win32;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using TCMemberLoginAPILib;
using WebModules;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Handles the offset reported by the member API, taken as seconds (server time is local
        /// time plus TimeDiff). It stores the offset in timeDiff and publishes it. It then starts
        /// or restarts the once-a-second clock display timer. For non-web quote types it may also
        /// correct the Windows system clock on the UI thread, either automatically or after asking
        /// the user.
        /// </summary>
        private void memberAPI_OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                timeDiff = TimeDiff;
                // Both settings are kept as strings and only the exact value "1" turns a feature
                // on; a missing key falls back to "0".
                string EnableTimeRevise = Func.GetAppGlobalPermanentData("EnableTimeRevise", "0", false);
                string AutoTimeRevise = Func.GetAppGlobalPermanentData("AutoTimeRevise", "0", false);
                Func.SystemLogger(LogStatus.INFO, this, new string[] { "[memberAPI_OnServerTimeDiff] TimeDiff=" + TimeDiff + " EnableTimeRevise=" + EnableTimeRevise + " AutoTimeRevise=" + AutoTimeRevise });

                string topic = "App_OnServerTimeDiff";
                int resultset = TimeDiff;
                string resultstr = "";
                object resultobj = "";
                Func.SystemLogger(LogStatus.INFO, this, new string[] { "send topic App_OnServerTimeDiff " + TimeDiff });
                // The raw offset is published before any clock correction, so subscribers always
                // see the value the server reported, even if it is reset to zero just after.
                memberAPI.TopicPublish(topic, resultset, resultstr, ref resultobj);

                // The timer is created once and reused. Change(0, 1000) makes it fire at once, so
                // the displayed server time reflects the new offset without waiting a second.
                if (timeDiffTimer == null)
                {
                    timeDiffTimer = new System.Threading.Timer(new TimerCallback(UpdateServerTime), null, 0, 1000);
                }
                else
                {
                    timeDiffTimer.Change(0, 1000);
                }

                // For WebQuote the offset only drives the clock display; the system clock is never
                // changed on that path.
                if (Common.QuoteType != TCore.Define.ServerQuoteType.WebQuote)
                {
                    // The dialog and the clock change run on the Dispatcher thread. BeginInvoke
                    // queues the work, so this handler returns without waiting for the user to
                    // answer.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // timeDiff is read when the queued work runs, not when it was queued,
                            // so a run that finds the offset already zeroed by an earlier
                            // correction does nothing. isAskingTimeRevise stops a second dialog
                            // while one is open.
                            if (EnableTimeRevise == "1" && !isAskingTimeRevise && timeDiff != 0)
                            {
                                bool isDoTimeRevise = false;
                                // With AutoTimeRevise set, the clock is corrected with no dialog
                                // at all.
                                if (AutoTimeRevise == "1")
                                {
                                    isDoTimeRevise = true;
                                }
                                else
                                {
                                    // The flag is set before ShowDialog, because the modal loop
                                    // keeps dispatching and another queued notification could
                                    // otherwise open a second confirmation. It is cleared after
                                    // the dialog closes.
                                    isAskingTimeRevise = true;
                                    DialogWindow dialog = new DialogWindow(DialogWindow.WINDOWS_KIND.LOGOUT_RESET_TIME_CONFIRM, true, "", "", true);
                                    try
                                    {
                                        // The main window becomes the owner only when it is meant
                                        // to be shown and is loaded. If anything here throws, such
                                        // as a missing main window, the catch shows the dialog as
                                        // a centred taskbar window with the login title and
                                        // culture postfix instead.
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            dialog.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        dialog.ShowInTaskbar = true;
                                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                    }
                                    // The dialog text holds a [SECOND] placeholder that is
                                    // replaced by the offset in seconds, e.g. "[SECOND]" becomes
                                    // "30".
                                    dialog.text3.Text = dialog.text3.Text.Replace("[SECOND]", timeDiff.ToString());
                                    dialog.Topmost = true;
                                    dialog.ShowDialog();
                                    // Ticking the checkbox stores AutoTimeRevise=1 whether or not
                                    // the user confirmed, so later notifications skip the dialog
                                    // and correct the clock directly.
                                    if (dialog.checkBox.IsChecked == true)
                                    {
                                        Func.SetAppGlobalPermanentData("AutoTimeRevise", "1");
                                    }
                                    if (dialog.DialogResult == true)
                                    {
                                        isDoTimeRevise = true;
                                    }
                                    isAskingTimeRevise = false;
                                }
                                if (isDoTimeRevise)
                                {
                                    // SetSystemTime expects UTC, so the corrected local time is
                                    // converted first. Example: local 10:00:00 at UTC+8 with
                                    // timeDiff 30 gives 10:00:30 local, which becomes 02:00:30
                                    // UTC.
                                    SYSTEMTIME st = new SYSTEMTIME();
                                    DateTime dtime = DateTime.Now.AddSeconds(timeDiff).ToUniversalTime();
                                    int year = dtime.Year;
                                    int month = dtime.Month;
                                    int day = dtime.Day;
                                    int hour = dtime.Hour;
                                    int minute = dtime.Minute;
                                    int second = dtime.Second;
                                    int millisecond = dtime.Millisecond;
                                    // Each calendar part is copied into the 16-bit SYSTEMTIME
                                    // fields; every value (year, 1–12, 0–59, 0–999 and so on) fits
                                    // in a short.
                                    st.wYear = Convert.ToInt16(year);
                                    st.wMonth = Convert.ToInt16(month);
                                    st.wDay = Convert.ToInt16(day);
                                    st.wHour = Convert.ToInt16(hour);
                                    st.wMinute = Convert.ToInt16(minute);
                                    st.wSecond = Convert.ToInt16(second);
                                    st.wMilliseconds = Convert.ToInt16(millisecond);
                                    SetSystemTime(ref st);
                                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "[memberAPI_OnServerTimeDiff] doTimeRevise --> change system time to UTC " + year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second + "." + millisecond });
                                    // After the correction the local clock matches the server, so
                                    // the offset is zeroed. UpdateServerTime then shows identical
                                    // server and local times, and later queued runs skip the
                                    // correction.
                                    timeDiff = 0;
                                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "[memberAPI_OnServerTimeDiff] doTimeRevise --> send topic SystemTimeChanged" });
                                    topic = "SystemTimeChanged";
                                    resultset = 0;
                                    resultstr = "";
                                    resultobj = "";
                                    // SystemTimeChanged tells subscribers that the machine clock
                                    // was moved, with zero and empty payload values.
                                    memberAPI.TopicPublish(topic, resultset, resultstr, ref resultobj);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback that runs every second on a thread-pool thread. It writes the server time
        /// (local time plus timeDiff) and the local time as invariant HH:mm:ss strings into
        /// serverTimeData.
        /// </summary>
        private void UpdateServerTime(object state)
        {
            try
            {
                // Example: timeDiff -5 at local 12:00:10 gives a server time of "12:00:05".
                DateTime serverTime = DateTime.Now.AddSeconds(timeDiff);
                serverTimeData.ServerTime = serverTime.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                serverTimeData.LocalTime = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Idle-timer callback. GetIdleTime is treated as milliseconds and divided by 1000 before
        /// it is compared with LockIdleTime in seconds. Example: 305000 ms gives 305, which locks
        /// the workstation when LockIdleTime is 300. While the idle time stays at or above the
        /// limit, every later tick calls LockWorkStation again.
        /// </summary>
        private void CheckIdleTime(object state)
        {
            try
            {
                uint idleTime = GetIdleTime();
                if ((int)idleTime / 1000 >= LockIdleTime)
                {
                    LockWorkStation();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Starts the idle check with the first run after 10 s and then every 10 s, so locking can
        /// happen up to 10 s after the limit is reached. Later calls do nothing once the timer
        /// exists.
        /// </summary>
        public void SetIdleTimer()
        {
            try
            {
                if (idleTimer == null)
                {
                    idleTimer = new System.Threading.Timer(new TimerCallback(CheckIdleTime), null, 10000, 10000);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On Suspend it kills the Apps and TCore processes. On Resume it kills them again, waits
        /// for TCore to exit, prepares the member API again and reconnects TCore. Other power modes
        /// are ignored.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                switch (e.Mode)
                {
                    case Microsoft.Win32.PowerModes.Resume:
                        Func.SystemLogger(LogStatus.INFO, this, new string[] { "[SystemEvents_PowerModeChanged] Mode=Resume" });
                        Logger.Debug(this, "call KillProcess 9");
                        KillProcess("Apps", false, true, false);
                        Logger.Debug(this, "call KillProcess 10");
                        KillProcess("TCore", false, true, false);
                        // The wait comes before PrepareMemberAPI and ConnectTCore, so the new
                        // connection is only made after the old TCore process is gone; these three
                        // calls must keep this order.
                        WaitTCoreExit();
                        self.PrepareMemberAPI();
                        ConnectTCore(true);
                        break;
                    case Microsoft.Win32.PowerModes.Suspend:
                        Func.SystemLogger(LogStatus.INFO, this, new string[] { "[SystemEvents_PowerModeChanged] Mode=Suspend" });
                        Logger.Debug(this, "call KillProcess 11");
                        KillProcess("Apps", false, true, false);
                        Logger.Debug(this, "call KillProcess 12");
                        KillProcess("TCore", false, true, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A double-click on the border grid toggles the main window between maximized and normal.
        /// Only ClickCount 2 is handled, so single clicks fall through.
        /// </summary>
        private void borderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (Application.Current.MainWindow.WindowState == WindowState.Normal)
                    {
                        // The normal size is saved before maximizing so the restore branch can put
                        // it back.
                        normalWidth = Application.Current.MainWindow.ActualWidth;
                        normalHeight = Application.Current.MainWindow.ActualHeight;
                        // The maximum size is capped to the working area of the monitor holding
                        // the window, which is the screen minus the taskbar and docked bars.
                        Forms.Screen screen = Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                        Application.Current.MainWindow.MaxHeight = screen.WorkingArea.Height;
                        Application.Current.MainWindow.MaxWidth = screen.WorkingArea.Width;
                        Application.Current.MainWindow.WindowState = WindowState.Maximized;

                        // The size is also set explicitly to the capped maximum after the state
                        // change.
                        Application.Current.MainWindow.Height = Application.Current.MainWindow.MaxHeight;
                        Application.Current.MainWindow.Width = Application.Current.MainWindow.MaxWidth;
                    }
                    else
                    {
                        // Restoring applies the saved width and height before switching back to
                        // Normal. The values come from the last maximize done here, so a window
                        // maximized by other means gets whatever normalWidth and normalHeight last
                        // held.
                        Application.Current.MainWindow.Width = normalWidth;
                        Application.Current.MainWindow.Height = normalHeight;
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets TAC_URL from RegionTACServer, a comma list of region:url entries, choosing the
        /// first entry that starts with the current region. Example: "TW:tacA,CN:tacB" with region
        /// "CN" gives "tacB". Matching uses StartsWith, so a region that is a prefix of another
        /// region's code matches that entry.
        /// </summary>
        public static void SetTACServer()
        {
            try
            {
                string RegionTACServer = Func.GetAppGlobalPermanentData("RegionTACServer", "", false).Trim();
                if (region != "" && RegionTACServer != "")
                {
                    string[] region_tac_arr = RegionTACServer.Split(new char[] { ',' });
                    foreach (string str in region_tac_arr)
                    {
                        if (str.StartsWith(region))
                        {
                            // Only the element after the first ':' is taken and trimmed; a
                            // matching entry with no ':' leaves TAC_URL unchanged but still ends
                            // the search.
                            string[] tac_arr = str.Split(new char[] { ':' });
                            if (tac_arr.Length > 1)
                            {
                                TAC_URL = tac_arr[1].Trim();
                            }
                            break;
                        }
                    }
                }
                else
                {
                    TAC_URL = Func.GetAppGlobalPermanentData("TACServer", "", false);
                }
                // The fallback to the plain TACServer key applies whenever TAC_URL is still empty,
                // covering no matching region entry and a blank region value.
                if (TAC_URL == "")
                {
                    TAC_URL = Func.GetAppGlobalPermanentData("TACServer", "", false);
                }
                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "[SetTACServer] TAC Server: " + TAC_URL });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Static startup loader. It resolves the TAC server, applies the Common IE, TLS and FIPS
        /// settings, and reads the app manager flags. It then builds list_ServerURL and ServerURL
        /// from the regional or global server keys, chosen by the .NET release, and sets the local
        /// folders, creating them. Finally it reads paging, ordering, tray timeout and locale
        /// settings and the localized app name map.
        /// </summary>
        private static void LoadProperties()
        {
            try
            {
                SetTACServer();
                Common.SetIEVersion();
                Common.SetTLS();
                Common.SetFIPS();
                NewAppManager = Func.GetAppGlobalPermanentData("NewAppManager", "0", false).Trim();
                MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                DoNotShowMainWindow = Func.GetAppGlobalPermanentData("DoNotShowMainWindow", "", false);
                ShowAllSettingWindow = Func.GetAppGlobalPermanentData("ShowAllSettingWindow", "", false);
                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "[LoadProperties] NewAppManager=" + NewAppManager });
                string key = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);

                string RegionAppManagerServerNET46 = "";
                // useNET46 is set only when Common.netRelease parses as an integer of 393295 or
                // more; an empty or non-numeric value leaves it as it was.
                if (Common.netRelease != "")
                {
                    int netRelasedInt = 0;
                    if (int.TryParse(Common.netRelease, out netRelasedInt))
                    {
                        if (netRelasedInt >= 393295)
                        {
                            useNET46 = true;
                        }
                    }
                }
                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "netRelease=" + Common.netRelease + " useNET46=" + useNET46 });
                // With useNET46 the 4.6 regional key is tried first, and isServerNET46 is set only
                // if it is non-empty. An empty result falls back to the plain
                // RegionAppManagerServer key just below.
                if (useNET46)
                {
                    RegionAppManagerServerNET46 = Func.GetAppGlobalPermanentData("RegionAppManagerServer4.6", "", false).Trim();
                    if (RegionAppManagerServerNET46 != "")
                    {
                        isServerNET46 = true;
                    }
                }
                else
                {
                    RegionAppManagerServerNET46 = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "", false).Trim();
                }
                if (RegionAppManagerServerNET46 == "")
                {
                    RegionAppManagerServerNET46 = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "", false).Trim();
                }
                // Regional format: comma-separated region:servers entries, where servers is a '|'
                // list. Each server is either a bare host or a ';' list of "4.0=" and "4.6="
                // variants. Example: "TW:a.com|4.0=b.com;4.6=c.com" with region "TW" and release
                // 394802 adds a.com and c.com. With release 378389 it adds a.com and b.com.
                if (region != "" && RegionAppManagerServerNET46 != "")
                {
                    string[] regionServer_arr = RegionAppManagerServerNET46.Split(new char[] { ',' });
                    foreach (string str in regionServer_arr)
                    {
                        if (str.StartsWith(region))
                        {
                            string[] server_arr = str.Split(new char[] { ':' });
                            if (server_arr.Length > 1)
                            {
                                // Only the text between the first and second ':' of the entry is
                                // split into servers.
                                string[] urls = server_arr[1].Trim().Split(new char[] { '|' });
                                foreach (string s in urls)
                                {
                                    if (s != "")
                                    {
                                        string[] ss = s.Split(new char[] { ';' });
                                        if (ss.Length > 1)
                                        {
                                            foreach (string v in ss)
                                            {
                                                string url4 = "";
                                                string url46 = "";
                                                if (v.StartsWith("4.0="))
                                                {
                                                    url4 = v.Replace("4.0=", "");
                                                }
                                                else if (v.StartsWith("4.6="))
                                                {
                                                    url46 = v.Replace("4.6=", "");
                                                }
                                                // A variant entry is filtered by the release: at or
                                                // above 393295 only the 4.6 URL is kept and
                                                // isServerNET46 is set; below it only the 4.0 URL is
                                                // kept. If netRelease is empty or not a number, no
                                                // variant URL is added at all.
                                                if (Common.netRelease != "")
                                                {
                                                    int netRelasedInt = 0;
                                                    if (int.TryParse(Common.netRelease, out netRelasedInt))
                                                    {
                                                        if (netRelasedInt >= 393295)
                                                        {
                                                            if (url46 != "")
                                                            {
                                                                list_ServerURL.Add(url46);
                                                                isServerNET46 = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (url4 != "")
                                                            {
                                                                list_ServerURL.Add(url4);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A server with no ';' is added as is, whatever the
                                            // release.
                                            list_ServerURL.Add(s);
                                        }
                                    }
                                }
                                // The first parsed URL becomes the active server. The full list
                                // stays in list_ServerURL for SwitchAppStoreServerUrl to rotate
                                // through.
                                if (list_ServerURL.Count > 0)
                                {
                                    ServerURL = list_ServerURL[0];
                                }
                            }
                            // Only the first entry whose text starts with the region is used, even
                            // if it produced no URLs.
                            break;
                        }
                    }
                }
                else
                {
                    // Without a region value, or with no regional key, the global AppManagerServer
                    // or AppManagerServer4.6 key is parsed in the same '|' and ';' format without
                    // the region prefix.
                    string AppManagerServers = "";
                    if (useNET46)
                    {
                        AppManagerServers = Func.GetAppGlobalPermanentData("AppManagerServer4.6", "", false).Trim();
                        if (AppManagerServers != "")
                        {
                            isServerNET46 = true;
                        }
                    }
                    else
                    {
                        AppManagerServers = Func.GetAppGlobalPermanentData("AppManagerServer", "", false).Trim();
                    }
                    string[] server_arr = AppManagerServers.Trim().Split(new char[] { '|' });
                    foreach (string s in server_arr)
                    {
                        if (s != "")
                        {
                            string[] ss = s.Split(new char[] { ';' });
                            if (ss.Length > 1)
                            {
                                foreach (string v in ss)
                                {
                                    string url4 = "";
                                    string url46 = "";
                                    if (v.StartsWith("4.0="))
                                    {
                                        url4 = v.Replace("4.0=", "");
                                    }
                                    else if (v.StartsWith("4.6="))
                                    {
                                        url46 = v.Replace("4.6=", "");
                                    }
                                    if (Common.netRelease != "")
                                    {
                                        int netRelasedInt = 0;
                                        if (int.TryParse(Common.netRelease, out netRelasedInt))
                                        {
                                            if (netRelasedInt >= 393295)
                                            {
                                                if (url46 != "")
                                                {
                                                    list_ServerURL.Add(url46);
                                                    isServerNET46 = true;
                                                }
                                            }
                                            else
                                            {
                                                if (url4 != "")
                                                {
                                                    list_ServerURL.Add(url4);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                list_ServerURL.Add(s);
                            }
                        }
                    }
                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }
                // If parsing left ServerURL empty, the global keys are parsed again, this time
                // falling back from the 4.6 key to AppManagerServer. The URLs are appended to the
                // same list_ServerURL. This covers a region match without URLs and an empty 4.6
                // global key.
                if (ServerURL == "")
                {
                    string AppManagerServers = "";
                    if (useNET46)
                    {
                        AppManagerServers = Func.GetAppGlobalPermanentData("AppManagerServer4.6", "", false).Trim();
                        if (AppManagerServers != "")
                        {
                            isServerNET46 = true;
                        }
                    }
                    else
                    {
                        AppManagerServers = Func.GetAppGlobalPermanentData("AppManagerServer", "", false).Trim();
                    }
                    if (AppManagerServers == "")
                    {
                        AppManagerServers = Func.GetAppGlobalPermanentData("AppManagerServer", "", false).Trim();
                    }
                    string[] server_arr = AppManagerServers.Trim().Split(new char[] { '|' });
                    foreach (string s in server_arr)
                    {
                        if (s != "")
                        {
                            string[] ss = s.Split(new char[] { ';' });
                            if (ss.Length > 1)
                            {
                                foreach (string v in ss)
                                {
                                    string url4 = "";
                                    string url46 = "";
                                    if (v.StartsWith("4.0="))
                                    {
                                        url4 = v.Replace("4.0=", "");
                                    }
                                    else if (v.StartsWith("4.6="))
                                    {
                                        url46 = v.Replace("4.6=", "");
                                    }
                                    if (Common.netRelease != "")
                                    {
                                        int netRelasedInt = 0;
                                        if (int.TryParse(Common.netRelease, out netRelasedInt))
                                        {
                                            if (netRelasedInt >= 393295)
                                            {
                                                if (url46 != "")
                                                {
                                                    list_ServerURL.Add(url46);
                                                    isServerNET46 = true;
                                                }
                                            }
                                            else
                                            {
                                                if (url4 != "")
                                                {
                                                    list_ServerURL.Add(url4);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                list_ServerURL.Add(s);
                            }
                        }
                    }
                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }
                if (!string.IsNullOrEmpty(ServerURL) && !ServerURL.StartsWith("http"))
                {
                    ServerURL = "https://" + ServerURL;
                }
                AppStore_URL = ServerURL;
                if (isServerNET46)
                {
                    Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "AppStore Server: (4.6) " + AppStore_URL });
                }
                else
                {
                    Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "AppStore Server: " + AppStore_URL });
                }
                if (!string.IsNullOrEmpty(ServerURL))
                {
                    if (!ServerURL.EndsWith("/"))
                    {
                        ServerURL = ServerURL + "/";
                    }
                    if (!ServerURL.EndsWith("/AppServlet/"))
                    {
                        ServerURL = ServerURL + "AppServlet/";
                    }
                }
                // All local folders hang off Prop.AppRootPath with trailing backslashes, so
                // callers append file names directly. AppFilesPath is the same folder that
                // ReadFavoriteApps checks for AppInfo.xml.
                appPath = Prop.AppRootPath + @"AppFiles\";
                controllerPath = Prop.AppRootPath + @"ControllersFiles\";
                AppFilesPath = appPath;
                ExternalPath = Prop.AppRootPath + @"ExternalFiles\";
                AppTagsPath = Prop.AppRootPath + @"AppTags\";
                AppImagesPath = Prop.AppRootPath + @"AppImages\";
                CEFLogPath = Prop.AppRootPath + @"Logs\cef.log";

                if (!Directory.Exists(AppTagsPath))
                {
                    Directory.CreateDirectory(AppTagsPath);
                }

                if (!Directory.Exists(AppImagesPath))
                {
                    Directory.CreateDirectory(AppImagesPath);
                }

                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                if (!Directory.Exists(controllerPath))
                {
                    Directory.CreateDirectory(controllerPath);
                }

                if (!Directory.Exists(ExternalPath))
                {
                    Directory.CreateDirectory(ExternalPath);
                }

                // A non-numeric value makes TryParse store 0, which is then replaced by the
                // default 12; negative numbers are kept.
                int.TryParse(Func.GetAppGlobalPermanentData("AppsPerPage", "12", false).ToString(), out AppsPerPage);
                if (AppsPerPage == 0)
                {
                    AppsPerPage = 12;
                }

                // The permanent setting wins over the common property. AppItemOrder keeps its
                // previous value when both are empty.
                string tmp = Func.GetAppGlobalPermanentData("AppItemOrder", "", false);
                if (tmp == "")
                {
                    tmp = Func.GetAppCommonProperty("AppItemOrder", "").ToString();
                }
                if (tmp != "")
                {
                    AppItemOrder = tmp.Split(new char[] { ',' }).ToList();
                }

                ShowApps = Func.GetAppGlobalPermanentData("ShowApps", "1", false);

                AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "", false).ToString();

                // TryParse writes 0 on failure, so the default of 10000 is restored explicitly
                // when the property is not a valid integer.
                SystemTrayMessageTimeout = 10000;
                if (!int.TryParse(Func.GetAppCommonProperty("SystemTrayMessageTimeout", "10000").ToString(), out SystemTrayMessageTimeout))
                {
                    SystemTrayMessageTimeout = 10000;
                }

                AppCategoryOrder = Func.GetAppGlobalPermanentData("AppCategoryOrder", "", false);

                // The three known culture names are mapped to underscore locale codes, e.g.
                // "zh-CHT" becomes "zh_TW"; any other culture is passed through unchanged.
                url_locale = Prop.AppCulture;
                switch (url_locale)
                {
                    case "zh-CHT":
                        url_locale = "zh_TW";
                        break;
                    case "zh-CHS":
                        url_locale = "zh_CN";
                        break;
                    case "en-US":
                        url_locale = "en_US";
                        break;
                }

                // Reads AppName_<culture>.txt lines of the form code,name into dict_appName. Lines
                // without a comma are skipped, only the first two fields are used, and a repeated
                // code keeps the last line's name.
                string appName_path = Prop.AppRootPath + "AppName_" + Prop.AppCulture + ".txt";
                if (File.Exists(appName_path))
                {
                    StreamReader sr = new StreamReader(appName_path);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] arr = line.Split(new char[] { ',' });
                        if (arr.Length > 1)
                        {
                            dict_appName[arr[0]] = arr[1];
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Moves ServerURL to the next entry of list_ServerURL, wrapping around, and returns the
        /// new index. With one or no entries it returns 0 without changing anything. If an
        /// exception is thrown, the index reached so far is returned, -1 if none.
        /// </summary>
        public static int SwitchAppStoreServerUrl()
        {
            int serverIdx = -1;
            try
            {
                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "[SwitchAppStoreServerUrl] start" });
                if (list_ServerURL.Count <= 1)
                {
                    return 0;
                }
                for (int i = 0; i < list_ServerURL.Count; i++)
                {
                    if (ServerURL.Contains(list_ServerURL[i]))
                    {
                        serverIdx = i;
                        break;
                    }
                }
                // With no match the index starts at 0 and is then incremented, so an unmatched
                // ServerURL moves to the second entry, not the first.
                if (serverIdx < 0)
                {
                    serverIdx = 0;
                }
                if (serverIdx == list_ServerURL.Count - 1)
                {
                    serverIdx = 0;
                }
                else
                {
                    serverIdx++;
                }
                ServerURL = list_ServerURL[serverIdx];
                string key = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                if (NewAppManager == "2" || NewAppManager == "1" || key == "CTP" || MainWindowPostfix == "4")
                {
                    if (!ServerURL.StartsWith("http"))
                    {
                        ServerURL = "https://" + ServerURL;
                    }
                }
                else
                {
                    if (!ServerURL.StartsWith("http"))
                    {
                        ServerURL = "http://" + ServerURL;
                    }
                }
                AppStore_URL = ServerURL;
                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "[SwitchAppStoreServerUrl] AppStore Server: " + AppStore_URL });
                // The same trailing "/AppServlet/" normalization as in LoadProperties is applied,
                // after AppStore_URL has stored the base URL.
                if (!ServerURL.EndsWith("/"))
                {
                    ServerURL = ServerURL + "/";
                }
                if (!ServerURL.EndsWith("/AppServlet/"))
                {
                    ServerURL = ServerURL + "AppServlet/";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return serverIdx;
        }

        private void ReadCustomMenu()
        {
            try
            {
                if (MainWindowPostfix != "4")
                {
                    return;
                }
                string custom_menu_path = Prop.AppGlobalRootPath + "custom_menu.txt";
                if (File.Exists(custom_menu_path))
                {
                    StreamReader sr = new StreamReader(custom_menu_path);
                    string data_str = null;
                    MenuItem menuItem = null;
                    MenuItem subMenuItem = null;
                    string tmpStr = "";
                    while ((data_str = sr.ReadLine()) != null)
                    {
                        if (data_str.Trim() != "")
                        {
                            if (data_str.StartsWith("["))
                            {
                                // All '[' and ']' characters are removed to form the header. A
                                // repeated header replaces its dict_custom_menu list and inserts
                                // another top-level item. If no item with the resource header
                                // exists, the new item is never inserted.
                                tmpStr = data_str.Replace("[", "").Replace("]", "");
                                List<MenuItem> item = new List<MenuItem>();
                                dict_custom_menu[tmpStr] = item;
                                menuItem = new MenuItem();
                                menuItem.Header = tmpStr;
                                foreach (MenuItem menuItem2 in main_menu.Items)
                                {
                                    if (menuItem2.Header.ToString() == Func.GetResource("APPM.k3204", "").ToString())
                                    {
                                        int idx = main_menu.Items.IndexOf(menuItem2);
                                        main_menu.Items.Insert(idx, menuItem);
                                        break;
                                    }
                                }
                                continue;
                            }
                            else if (data_str.StartsWith("　"))
                            {
                                // A third-level line before any second-level item is ignored.
                                // Third-level items get item_Click but are not recorded in
                                // dict_custom_menu.
                                if (subMenuItem != null)
                                {
                                    string tag = data_str.Replace("　", "").Trim();
                                    MenuItem subMenuItem_third = new MenuItem();
                                    subMenuItem_third.Header = tag;
                                    subMenuItem_third.Tag = tag;
                                    subMenuItem_third.Click += item_Click;
                                    subMenuItem.Items.Add(subMenuItem_third);
                                }
                            }
                            else
                            {
                                // Plain lines before the first header are skipped. Lines are
                                // tested untrimmed, so a line with leading ASCII spaces counts as
                                // a second-level item, and its trimmed text becomes both header
                                // and tag.
                                if (tmpStr == "")
                                {
                                    continue;
                                }
                                if (menuItem != null)
                                {
                                    string tag = data_str.Trim();
                                    subMenuItem = new MenuItem();
                                    subMenuItem.Header = tag;
                                    subMenuItem.Tag = tag;
                                    subMenuItem.Click += item_Click;
                                    menuItem.Items.Add(subMenuItem);
                                    if (dict_custom_menu.ContainsKey(tmpStr))
                                    {
                                        dict_custom_menu[tmpStr].Add(subMenuItem);
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills FavoriteApps with app codes from favorite_apps.txt, whose lines are comma lists of
        /// "code;..." entries where only the code is kept. Example: "A001;x,B002" adds A001 and
        /// B002. Nothing is cleared first, so a repeated call appends to the existing contents.
        /// </summary>
        private void ReadFavoriteApps()
        {
            try
            {
                Logger.Debug(this, "[ReadFavoriteApps] start");
                string favorite_apps_path = Prop.AppGlobalRootPath + "favorite_apps.txt";
                if (File.Exists(favorite_apps_path))
                {
                    StreamReader sr = new StreamReader(favorite_apps_path);
                    string data_str = null;
                    while ((data_str = sr.ReadLine()) != null)
                    {
                        if (data_str != "")
                        {
                            string[] apps_arr = data_str.Split(new char[] { ',' });
                            foreach (string s in apps_arr)
                            {
                                string[] app_arr = s.Split(new char[] { ';' });
                                FavoriteApps.Add(app_arr[0]);
                                Logger.Debug(this, "[ReadFavoriteApps] 1 FavoriteApps Add " + app_arr[0]);
                            }
                        }
                    }
                    sr.Close();
                    // An existing but empty file falls back to the FavoriteAppsDefault setting,
                    // parsed the same way; a missing file uses it directly below.
                    if (FavoriteApps.Count == 0)
                    {
                        string favorite_apps_default = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "",false).ToString();
                        if (favorite_apps_default != "")
                        {
                            string[] apps_arr = favorite_apps_default.Split(new char[] { ',' });
                            foreach (string s in apps_arr)
                            {
                                string[] app_arr = s.Split(new char[] { ';' });
                                FavoriteApps.Add(app_arr[0]);
                                Logger.Debug(this, "[ReadFavoriteApps] 2 FavoriteApps Add " + app_arr[0]);
                            }
                        }
                    }
                }
                else
                {
                    string favorite_apps_default = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "", false).ToString();
                    if (favorite_apps_default != "")
                    {
                        string[] apps_arr = favorite_apps_default.Split(new char[] { ',' });
                        foreach (string s in apps_arr)
                        {
                            string[] app_arr = s.Split(new char[] { ';' });
                            FavoriteApps.Add(app_arr[0]);
                            Logger.Debug(this, "[ReadFavoriteApps] 3 FavoriteApps Add " + app_arr[0]);
                        }
                    }
                }
                // If both sources gave nothing, the plain comma list DefaultFavoriteApps is used,
                // skipping blank entries.
                if (FavoriteApps.Count == 0)
                {
                    string[] DefaultFavoriteApps = Func.GetAppGlobalPermanentData("DefaultFavoriteApps", "", false).Split(new char[] { ',' });
                    foreach (string s in DefaultFavoriteApps)
                    {
                        if (s.Trim() != "")
                        {
                            FavoriteApps.Add(s);
                            Logger.Debug(this, "[ReadFavoriteApps] 4 FavoriteApps Add " + s);
                        }
                    }
                }
                // Codes without AppFilesPath\<code>\AppInfo.xml are removed. The loop walks a
                // copied list so the removals do not disturb the enumeration.
                foreach (string appCode in FavoriteApps.Cast<string>().ToList())
                {
                    if (!File.Exists(AppFilesPath + appCode + "\\AppInfo.xml"))
                    {
                        FavoriteApps.Remove(appCode);
                        Logger.Debug(this, "[ReadFavoriteApps] FavoriteApps Remove " + appCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// When the notify popup opens, it is sized to the full work-area height and
        /// notify_message_width. It is placed left or right depending on GetMenuDropAlignment
        /// returning "0", and offset by the primary screen width minus 1. Both metrics come from
        /// the primary screen, whichever monitor the window is on.
        /// </summary>
        private void notifyWin_Opened(object sender, EventArgs e)
        {
            try
            {
                double x = SystemParameters.PrimaryScreenWidth;
                double y = SystemParameters.WorkArea.Height;
                notifyWin.Height = y;
                notifyWin.Width = notify_message_width;
                string dropalign = GetMenuDropAlignment();
                if (dropalign == "0")
                {
                    notifyWin.Placement = PlacementMode.Left;
                }
                else
                {
                    notifyWin.Placement = PlacementMode.Right;
                }
                notifyWin.HorizontalOffset = x - 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
}
