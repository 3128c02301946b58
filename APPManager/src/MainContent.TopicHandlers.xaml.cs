/*
 * Topic handlers for the main content control: each reacts to a message string from the member
 * API, shows the matching window, dialog or page, and some publish a reply on the same or a
 * related topic. The NewAppManager, MainWindowPostfix and DoNotShowMainWindow settings choose
 * which app list is searched, how dialogs are owned and whether the main window is shown. App
 * updates use two shared tables: hash_update_app must already hold the app, and
 * hash_waitToExec_app gets the run details queued before the update starts. Most handlers catch
 * and log their own exceptions; a few discard them silently.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region HandleMemberAPIOnTopic
        /// <summary>
        /// Decides whether an app update may go ahead. If it may, it records where any running copy
        /// of the app has its window, queues that for the app's later launch, and starts the update
        /// on the app's list item. When the alert table holds the checked key and beta updates are
        /// off, it only shows dialog 8, and nothing is queued or updated.
        /// </summary>
        private void HandleTopicAppData(string strTopic, string strParam)
        {
            try
            {
                // c is true when UpdateBeta is "2", or when it is "1" and the OnlyRelease property
                // reads "0". For example, UpdateBeta "1" with OnlyRelease "1" leaves c false, so
                // an entry in alertAppid blocks the update.
                bool c = false;

                if (UpdateBeta == "2")
                {
                    c = true;
                }
                else if (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    c = true;
                }
                else{
                    c = false;
                }

                // This log line only records the two settings for diagnosis. Nothing it reads
                // affects the decision.
                Func.SystemLogger(Define.LogStatus.DEBUG, null, "7 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                // The update is blocked only when both conditions hold. Otherwise the else branch
                // runs the normal update path for the app named in strParam.
                if(alertAppid.ContainsKey("TCore") && !c)
                {
                    DialogWindow win = new DialogWindow(8, true, "", "", true);

                    // Reading Application.Current.MainWindow can throw, for example before a main
                    // window exists. The catch then turns the dialog into a standalone, centred
                    // window with a taskbar entry and a localized title, so it can still be found.
                    try
                    {
                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                            win.Owner = System.Windows.Application.Current.MainWindow;

                        if (MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception e)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix."+ Prop.AppCulture, "", false);
                    }

                    win.ShowDialog();
                }
                else
                {
                    // strParam is comma-separated. Field 0 is the app id, and field 6, when
                    // present, is carried through as the account; the other fields are not read
                    // here. A null strParam throws here and is logged by the outer catch.
                    string[] s_param = strParam.Split(',');

                    string appid = s_param[0];

                    // This stays empty when no process of the app is found. Later the empty value
                    // selects the raw strParam as the queued entry.
                    string appInfo = "";

                    try
                    {
                        // The WMI query gives each process's executable path and command line. It
                        // is joined on process id with Process.GetProcesses, so every pair holds
                        // both the Process object and its path. The uint-to-int cast is needed
                        // because WMI reports ProcessId as an unsigned number.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (var results = searcher.Get())
                            foreach (var process2 in System.Diagnostics.Process.GetProcesses()
                .Join(results.Cast<ManagementObject>(),
                    p => p.Id,
                    mo => (int)(uint)mo["ProcessId"],
                    (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"], }))
                            {
                                try
                                {
                                    // ExecutablePath can be null for processes WMI cannot
                                    // describe, so those are skipped. A process matches when its
                                    // executable lies under the app's own folder in AppFiles.
                                    if (process2.Path != null && process2.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appid))
                                    {
                                        int ProcessId = process2.Process.Id;
                                        // The top window handle of the matched process is passed
                                        // to GetWindowPlacement, which fills lpwndpl with the
                                        // window's normal (restored) rectangle and its show state.
                                        IntPtr p1 = new MyProcess2().FindWindowsHandle(ProcessId);
                                        WINDOWPLACEMENT lpwndpl = new WINDOWPLACEMENT();
                                        GetWindowPlacement(p1, ref lpwndpl);

                                        // The code reads the rectangle's X, Y, Width and Height
                                        // fields as the left, top, right and bottom edges, then
                                        // works out the size by subtraction below.
                                        int left = lpwndpl.rcNormalPosition.X;
                                        int top = lpwndpl.rcNormalPosition.Y;
                                        int right = lpwndpl.rcNormalPosition.Width;
                                        int bottom = lpwndpl.rcNormalPosition.Height;
                                        int showCmd = lpwndpl.showCmd;

                                        string acct = "";
                                        if (s_param.Length > 6)
                                        {
                                            acct = s_param[6];
                                        }

                                        // Example: left 100, top 50, right 350, bottom 600 gives
                                        // width 250 and height 550. Width is under 300, so right
                                        // and bottom become -1 and the entry is
                                        // "id,100,50,-1,-1,showCmd,acct".
                                        int width = right - left;
                                        int height = bottom - top;

                                        if(width < 300 || height < 300)
                                        {
                                            right = -1;
                                            bottom = -1;
                                        }

                                        // The queued format is appid, left, top, right, bottom,
                                        // showCmd, account. The account is empty when strParam has
                                        // fewer than seven fields.
                                        appInfo = appid + "," + left + "," + top + "," + right + "," + bottom + "," + showCmd + "," + acct;

                                        // Only the first matching process is recorded. Any further
                                        // instances of the same app are ignored.
                                        break;
                                    }
                                }
                                catch(Exception e)
                                {
                                    // A failure on one process is logged and the loop goes on to
                                    // the next process.
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }
                    }
                    catch (Exception e)
                    {
                        // This is the fallback when the WMI query itself fails. It reads each
                        // process's MainModule path instead. That read throws for processes this
                        // one may not inspect, and those are skipped silently. The placement logic
                        // that follows is the same as above.
                        foreach (var process2 in System.Diagnostics.Process.GetProcesses())
                        {
                            try
                            {
                                if (process2.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appid))
                                {
                                    int ProcessId = process2.Id;
                                    IntPtr p1 = new MyProcess2().FindWindowsHandle(ProcessId);
                                    WINDOWPLACEMENT lpwndpl = new WINDOWPLACEMENT();
                                    GetWindowPlacement(p1, ref lpwndpl);

                                    int left = lpwndpl.rcNormalPosition.X;
                                    int top = lpwndpl.rcNormalPosition.Y;
                                    int right = lpwndpl.rcNormalPosition.Width;
                                    int bottom = lpwndpl.rcNormalPosition.Height;
                                    int showCmd = lpwndpl.showCmd;

                                    string acct = "";
                                    if (s_param.Length > 6)
                                    {
                                        acct = s_param[6];
                                    }

                                    int width = right - left;
                                    int height = bottom - top;

                                    if (width < 300 || height < 300)
                                    {
                                        right = -1;
                                        bottom = -1;
                                    }

                                    appInfo = appid + "," + left + "," + top + "," + right + "," + bottom + "," + showCmd + "," + acct;

                                    break;
                                }
                            }
                            catch (Exception ee)
                            {
                            }
                        }
                    }

                    // The newer layouts look for the app among AppManagement's small items, after
                    // switching view with ShowPage(2, 1). The classic layout searches AppList's
                    // first stack panel.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        ShowPage(2, 1, "", "", true);

                        foreach (AppListItemSmall ch in AppManagement.self.stackPanel.Children)
                        {
                            if (ch != null && ch.appId == appid)
                            {
                                // An app with no entry in hash_update_app ends the search. Nothing
                                // is queued and no update starts.
                                if (!self.hash_update_app.ContainsKey(ch.appId))
                                {
                                    break;
                                }

                                // The entry is keyed by app id, so a later call for the same app
                                // replaces it. Window details win over the raw parameter when a
                                // running instance was found.
                                if(appInfo == "")
                                    hash_waitToExec_app[appid] = strParam;
                                else
                                    hash_waitToExec_app[appid] = appInfo;

                                // The queue entry is written before DoUpdate is called, so it is
                                // already in place when the update begins.
                                ch.DoUpdate(null, 2, false, true, false, true);

                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (System.Object index in AppList.self.stackPanel1.Children)
                        {
                            AppListItem app = index as AppListItem;

                            if (app != null && app.appId == appid)
                            {
                                if (!self.hash_update_app.ContainsKey(app.appId))
                                {
                                    break;
                                }

                                if(appInfo == "")
                                    hash_waitToExec_app[appid] = strParam;
                                else
                                    hash_waitToExec_app[appid] = appInfo;

                                app.DoUpdate(2, false, true);

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The topic and raw parameter are logged with the error so the failing message can
                // be identified.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
            }
        }

        /// <summary>
        /// Brings up the main window, optionally first moving to a page or an app's info page. With
        /// postfix "4" it only opens page 1, 1 in the store window. Otherwise strParam is split on
        /// spaces into one of three shapes: "x,y"; "group[,app] x,y"; or three or more tokens where
        /// token 1 is an app id and token 2 is "x,y".
        /// </summary>
        private void HandleTopicShowMainWindow(string strParam)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    // page1_3 is assigned only when the store window is empty, so content already
                    // shown there is not replaced.
                    if(appStoreWin.Context.Content == null)
                    {
                        appStoreWin.Context.Content = page1_3;
                    }

                    ShowPage(1, 1, "", "", true);
                }
                else
                {
                    // -1 for x and y is passed on to ShowMainWindow when no position was given.
                    double x = -1;
                    double y = -1;

                    string[] sParam = strParam.Split(' ');

                    // With three or more tokens, token 0 is not read. Only the app id in token 1
                    // and the position in token 2 are used.
                    if (sParam.Length > 2)
                    {
                        // With NewAppManager "1", no info-page navigation happens here; only the
                        // position is parsed.
                        if (NewAppManager != "1")
                        {
                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                AppListItemBig2 appBig2 = null;

                                // A linear search of the big-tile panel. When no tile has the id,
                                // nothing changes and only the position is applied.
                                foreach (System.Object index in AppList3.self.wrapPanel.Children)
                                {
                                    AppListItemBig2 _appBig2 = index as AppListItemBig2;

                                    if (_appBig2 != null && _appBig2.appId == sParam[1])
                                    {
                                        appBig2 = _appBig2;
                                        break;
                                    }
                                }

                                if (appBig2 != null)
                                {
                                    appBig2.GoToInfoPage();
                                }
                            }
                            else
                            {
                                AppListItem a = null;

                                foreach (System.Object index in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem app = index as AppListItem;

                                    if (app != null && app.appId == sParam[1])
                                    {
                                        a = app;
                                        break;
                                    }
                                }

                                if (a != null)
                                {
                                    // One shared AppInfoPage is created on first use and reused.
                                    // Each call overwrites its fields with the chosen item's
                                    // values before it becomes the visible content.
                                    if (AppInfoPage.self == null)
                                    {
                                        AppInfoPage.self = new AppInfoPage();
                                    }

                                    AppInfoPage.self.appId = a.appId;
                                    AppInfoPage.self.appName = a.appName;
                                    AppInfoPage.self.image.Source = a.image.Source;
                                    AppInfoPage.self.appVersion = a.appVersion;
                                    AppInfoPage.self.appNewVersion = a.appNewVersion;
                                    AppInfoPage.self.exeFileName = a.ExeFileName;
                                    AppInfoPage.self.statusCode = a.statusCode;

                                    self.Context.Content = AppInfoPage.self;
                                }
                            }
                        }

                        // The position is taken only when the token has exactly two comma parts.
                        // double.TryParse sets its output to 0 on failure, so "abc,5" gives x = 0,
                        // y = 5 rather than -1.
                        string[] sParam2 = sParam[2].Split(',');

                        if (sParam2.Length == 2)
                        {
                            double.TryParse(sParam2[0], out x);
                            double.TryParse(sParam2[1], out y);
                        }
                    }
                    else if (sParam.Length > 1)
                    {
                        // With two tokens, token 0 is either "group,app" or a bare group number.
                        // Example: "3,2 100,200" opens ShowPage(3, 2) at 100,200, and "3 100,200"
                        // opens ShowPage(3, 1).
                        string[] sParam1sub = sParam[0].Split(',');

                        if (sParam1sub.Length > 1)
                        {
                            int groupIndex = -1;
                            int appIndex = -1;

                            int.TryParse(sParam1sub[0], out groupIndex);
                            int.TryParse(sParam1sub[1], out appIndex);

                            // int.TryParse leaves 0 on failure, so a non-numeric index fails this
                            // test and no page change happens.
                            if (groupIndex >= 1 && appIndex >= 1)
                            {
                                ShowPage(groupIndex, appIndex, "", "", true);
                            }
                        }
                        else
                        {
                            int i = -1;

                            if (int.TryParse(sParam[0], out i))
                            {
                                ShowPage(i, 1, "", "", true);
                            }
                        }

                        string[] sParam2 = sParam[1].Split(',');

                        if (sParam2.Length == 2)
                        {
                            double.TryParse(sParam2[0], out x);
                            double.TryParse(sParam2[1], out y);
                        }
                    }
                    else if (sParam.Length == 1)
                    {
                        // An empty strParam also lands here, because Split returns one empty
                        // token. Without a comma, x and y stay -1.
                        string[] sParam0sub = sParam[0].Split(',');

                        if (sParam0sub.Length == 2)
                        {
                            double.TryParse(sParam0sub[0], out x);
                            double.TryParse(sParam0sub[1], out y);
                        }
                    }

                    // Every non-"4" path ends here, so the window is shown even when parsing or
                    // navigation did nothing.
                    ShowMainWindow(true, x, y, -1, false, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the same three parameter shapes as HandleTopicShowMainWindow, but postfix "4" is
        /// not handled first. Under "4", the two- and three-token forms only navigate and never
        /// show the window. The single-token form shows it at -1, -1, ignoring any position that
        /// was parsed.
        /// </summary>
        private void HandleTopicShowLoadingMainWindow(string strParam)
        {
            try
            {
                double x = -1;
                double y = -1;

                string[] sParam = strParam.Split(' ');

                if (sParam.Length > 2)
                {
                    if (NewAppManager != "1")
                    {
                        // Unlike the other handler, postfix "4" can reach this test, so it picks
                        // the big-tile panel in that mode too.
                        if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            AppListItemBig2 appBig2 = null;

                            foreach (System.Object index in AppList3.self.wrapPanel.Children)
                            {
                                AppListItemBig2 _appBig2 = index as AppListItemBig2;

                                if (_appBig2 != null && _appBig2.appId == sParam[1])
                                {
                                    appBig2 = _appBig2;
                                    break;
                                }
                            }

                            if (appBig2 != null)
                            {
                                appBig2.GoToInfoPage();
                            }
                        }
                        else
                        {
                            AppListItem a = null;

                            foreach (System.Object index in AppList.self.stackPanel1.Children)
                            {
                                AppListItem app = index as AppListItem;

                                if (app != null && app.appId == sParam[1])
                                {
                                    a = app;
                                    break;
                                }
                            }

                            if (a != null)
                            {
                                // The shared info page is created lazily and refilled from the
                                // matched list item, as in HandleTopicShowMainWindow.
                                if (AppInfoPage.self == null)
                                {
                                    AppInfoPage.self = new AppInfoPage();
                                }

                                AppInfoPage.self.appId = a.appId;
                                AppInfoPage.self.appName = a.appName;
                                AppInfoPage.self.image.Source = a.image.Source;
                                AppInfoPage.self.appVersion = a.appVersion;
                                AppInfoPage.self.appNewVersion = a.appNewVersion;
                                AppInfoPage.self.exeFileName = a.ExeFileName;
                                AppInfoPage.self.statusCode = a.statusCode;

                                self.Context.Content = AppInfoPage.self;
                            }
                        }
                    }

                    string[] sParam2 = sParam[2].Split(',');

                    if (sParam2.Length == 2)
                    {
                        double.TryParse(sParam2[0], out x);
                        double.TryParse(sParam2[1], out y);
                    }
                }
                else if (sParam.Length > 1)
                {
                    string[] sParam1sub = sParam[0].Split(',');

                    if (sParam1sub.Length > 1)
                    {
                        int groupIndex = -1;
                        int appIndex = -1;

                        int.TryParse(sParam1sub[0], out groupIndex);
                        int.TryParse(sParam1sub[1], out appIndex);

                        if (groupIndex >= 1 && appIndex >= 1)
                        {
                            ShowPage(groupIndex, appIndex, "", "", true);
                        }
                    }
                    else
                    {
                        int i = -1;

                        if (int.TryParse(sParam[0], out i))
                        {
                            ShowPage(i, 1, "", "", true);
                        }
                    }

                    string[] sParam2 = sParam[1].Split(',');

                    if (sParam2.Length == 2)
                    {
                        double.TryParse(sParam2[0], out x);
                        double.TryParse(sParam2[1], out y);
                    }
                }
                else if (sParam.Length == 1)
                {
                    string[] sParam0sub = sParam[0].Split(',');

                    if (sParam0sub.Length == 2)
                    {
                        double.TryParse(sParam0sub[0], out x);
                        double.TryParse(sParam0sub[1], out y);
                    }

                    // Example: postfix "4" with "100,200" parses x and y but still centres by
                    // passing -1, -1. With "1 100,200", ShowPage(1, 1) runs and no window is
                    // shown.
                    if (MainWindowPostfix == "4")
                    {
                        ShowMainWindow(true, -1, -1, -1, false, false);
                    }
                }

                // For every other postfix the window is shown once here with whatever position was
                // parsed, or -1, -1.
                if (MainWindowPostfix != "4")
                {
                    ShowMainWindow(true, x, y, -1, false, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts an app, or explains that it can't and opens its info page. The presence of
        /// AppInfo.xml in the app's folder under appPath is the only test between these two
        /// outcomes.
        /// </summary>
        private void HandleTopicExecApp(string strParam)
        {
            try
            {
                // strParam is "appid?rest". Only the first two '?' parts are used, so "a?b?c"
                // gives appid "a" and passes "b" on. Without a '?', the rest is empty.
                string[] str = strParam.Split('?');
                String appid = str[0];

                string unznamemtstr = "";

                if (str.Length > 1)
                {
                    unznamemtstr = str[1];
                }

                // execWeb is never changed here, so ExecRunAsApp always receives true from this
                // handler.
                bool execWeb = true;

                if (File.Exists(MainContent.appPath + appid + "\\" + "AppInfo.xml"))
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecRunAsApp] 1");

                    ExecRunAsApp(appid, unznamemtstr, execWeb);
                }
                else
                {
                    // The main window is brought forward first, unless it is suppressed or not
                    // loaded. Any activation error is ignored so the dialog still appears.
                    if (DoNotShowMainWindow != "1")
                    {
                        if (App.Current.MainWindow != null && App.Current.MainWindow.IsLoaded)
                        {
                            try
                            {
                                SystemWindows.GlobalActivate(App.Current.MainWindow);
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }

                    string appName = "";

                    #region find AppName
                    // The display name comes from the small-item list in the newer layouts, or
                    // from AppList's second stack panel in the classic one. The first match wins.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall app in list_appListItemSmall)
                        {
                            if (app.appId == appid)
                            {
                                appName = app.appName;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (System.Object index in AppList.self.stackPanel2.Children)
                        {
                            AppListItem app = index as AppListItem;

                            if (app != null && app.appId == appid)
                            {
                                appName = app.appName;
                                break;
                            }
                        }
                    }
                    #endregion

                    // "APP" is the fallback name so the dialog text never has an empty app name.
                    if (appName == "")
                    {
                        appName = "APP";
                    }

                    // Dialog 30 is built with the app name. Ownership and the fallback on a
                    // missing main window work as in HandleTopicAppData.
                    DialogWindow win = new DialogWindow(30, true, appName, "", true);

                    try
                    {
                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                            win.Owner = System.Windows.Application.Current.MainWindow;

                        if (MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception e)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix."+ Prop.AppCulture, "", false);
                    }

                    win.ShowDialog();

                    // This runs after the modal dialog closes, whatever the user chose.
                    ShowAppInfoPage(appid);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Expects a JSON object with APPID and MSG string fields and shows MSG as a tray message
        /// titled with the app's registered name. Input that is not a JSON object leaves c null, so
        /// the field access throws and the catch logs it. A missing or empty field shows nothing.
        /// </summary>
        private void HandleTopicAppSendPushMSG(string strParam)
        {
            try
            {
                JObject c = JsonConvert.DeserializeObject(strParam) as JObject;

                string APPID = "";
                string MSG = "";

                if (c["APPID"] != null)
                {
                    APPID = c["APPID"].ToString();
                }

                if (c["MSG"] != null)
                {
                    MSG = c["MSG"].ToString();
                }

                if (APPID != "" && MSG != "")
                {
                    // The title comes from the app-name table keyed by APPID. A failed lookup is
                    // caught and logged, and no message is shown.
                    ShowSystemTrayMessage(dict_appid_app_name[APPID]
                                        , MSG
                                        , ""
                                        , APPID
                                        , ""
                                        , false
                                        , 0
                                        , 0
                                        , ""
                                        , ""
                                        , ""
                                        , ""
                                        , true
                                        , m_bgColor
                                        , m_bgColor
                                        , "#E7700D");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// An empty or null parameter opens the interactive import through the menu handler.
        /// Otherwise strParam is passed straight to ImportLayout under the name "Default". Errors
        /// are discarded without logging.
        /// </summary>
        private void HandleTopicOpenDefaultLayout(string strParam)
        {
            try
            {
                if (string.IsNullOrEmpty(strParam))
                {
                    menu_Click(menuItem_import_layout, null);
                }
                else
                {
                    ImportLayout("Default", strParam);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The export counterpart of HandleTopicOpenDefaultLayout: an empty parameter opens the
        /// menu-driven export, and otherwise ExportLayout gets strParam. Errors are discarded.
        /// </summary>
        private void HandleTopicSaveDefaultLayout(string strParam)
        {
            try
            {
                if (string.IsNullOrEmpty(strParam))
                {
                    menu_Click(menuItem_export_layout, null);
                }
                else
                {
                    ExportLayout("Default", strParam);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// lParam picks the prompt: 1, 2 and 3 show dialogs 100 to 102, and 21 shows the
        /// certificate path and password window. Any other value shows nothing and publishes
        /// nothing. Every prompt shown publishes exactly one TRADE.SMCert reply.
        /// </summary>
        private void HandleTopicSMCert(int lParam, string strParam)
        {
            try
            {
                // A message that already carries "|OK" or "|FAIL" is an answer echoed back on the
                // same topic, so it is ignored. This keeps the handler from answering its own reply.
                if (strParam.Contains("|OK") || strParam.Contains("|FAIL"))
                    return;
                // When strParam is empty or has no '-', the whole string is shown as the message.
                string message = strParam;

                if (!string.IsNullOrEmpty(strParam))
                {
                    string[] fields = strParam.Split('-');

                    if(fields.Length > 1)
                    {
                        // Removes every occurrence of the first field plus '-'. "ABC-123-xyz"
                        // becomes "123-xyz", while "A-B-A-C" becomes "B-C" because both "A-" are
                        // removed.
                        message = strParam.Replace(fields[0] + "-", "");
                    }
                }

                DialogWindow win = null;
                CertPathPwdWindow certWin = null;

                switch (lParam)
                {
                    case 1:
                        win = new DialogWindow(100, true, "", message, true);
                        break;
                    case 2:
                        win = new DialogWindow(101, true, "", message, true);
                        break;
                    case 3:
                        win = new DialogWindow(102, true, "", message, true);
                        break;
                    case 21:
                        certWin = new CertPathPwdWindow(message);
                        break;
                }

                if (win != null)
                {
                    // The full original strParam, prefix included, is handed to the dialog as
                    // broker_acc.
                    win.broker_acc = strParam;

                    if (DoNotShowMainWindow != "1")
                    {
                        if (loginWin != null && loginWin.IsLoaded)
                        {
                            win.Owner = loginWin;
                        }
                        else if (System.Windows.Application.Current.MainWindow.IsLoaded)
                            win.Owner = System.Windows.Application.Current.MainWindow;
                    }

                    if (MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    // This check runs last, so a loaded account-binding window overrides both the
                    // login-window and main-window owner, and the dialog is also kept on top.
                    if (accountBindingWindow != null && accountBindingWindow.IsLoaded)
                    {
                        win.Owner = accountBindingWindow;
                        win.Topmost = true;
                    }

                    win.ShowDialog();

                    // A dialog closed without a result has no value here and is answered with
                    // "|FAIL". The reply keeps the incoming lParam and appends to the original
                    // strParam; the guard at the top of the method ignores it when it comes back.
                    if (win.DialogResult.HasValue && win.DialogResult.Value)
                    {
                        string responseMsg = strParam + "|OK";
                        object obj = "";

                        memberAPI.TopicPublish("TRADE.SMCert", lParam, responseMsg, ref obj);
                        Logger.Debug(this, "memberAPI.TopicPublish TRADE.SMCert " + lParam + " " + responseMsg);
                    }
                    else
                    {
                        string responseMsg = strParam + "|FAIL";
                        object obj = "";

                        memberAPI.TopicPublish("TRADE.SMCert", lParam, responseMsg, ref obj);
                        Logger.Debug(this, "memberAPI.TopicPublish TRADE.SMCert " + lParam + " " + responseMsg);
                    }
                }
                else if(certWin != null)
                {
                    if (DoNotShowMainWindow != "1")
                    {
                        if (loginWin != null && loginWin.IsLoaded)
                        {
                            certWin.Owner = loginWin;
                        }
                        else if (System.Windows.Application.Current.MainWindow.IsLoaded)
                            certWin.Owner = System.Windows.Application.Current.MainWindow;
                    }

                    if (MainWindowPostfix == "4")
                    {
                        certWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    if (accountBindingWindow != null && accountBindingWindow.IsLoaded)
                    {
                        certWin.Owner = accountBindingWindow;
                        certWin.Topmost = true;
                    }

                    certWin.ShowDialog();

                    if (certWin.DialogResult.HasValue && certWin.DialogResult.Value)
                    {
                        // On success the reply goes out under lParam 31. The message stays the
                        // original strParam, and the password plus separator plus path travel in
                        // obj. Backslashes in the path are doubled, so C:\a\b.pfx is sent as
                        // C:\\a\\b.pfx.
                        string responseMsg = certWin.data.CertPwd + Common.separator_PIN + certWin.data.CertPath.Replace("\\", "\\\\");
                        object obj = responseMsg;

                        memberAPI.TopicPublish("TRADE.SMCert", 31, strParam, ref obj);
                        // The password is replaced with asterisks before logging, so it does not
                        // reach the debug log.
                        Logger.Debug(this, "memberAPI.TopicPublish TRADE.SMCert " + 31 + " " + responseMsg.Replace(certWin.data.CertPwd, "******"));
                    }
                    else
                    {
                        // A cancelled certificate prompt also answers under lParam 31, with
                        // "|FAIL" appended and an empty obj.
                        string responseMsg = strParam + "|FAIL";
                        object obj = "";

                        memberAPI.TopicPublish("TRADE.SMCert", 31, responseMsg, ref obj);
                        Logger.Debug(this, "memberAPI.TopicPublish TRADE.SMCert " + 31 + " " + responseMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns a click handler that captures the account and a key/value pair. The pair only
        /// gates publishing: when either is empty the click does nothing. Neither is included in
        /// the TRADE.CHANGE_PASSWORD message, which is the account followed by "[,][,][,]0".
        /// </summary>
        private RoutedEventHandler CreateChangePasswordClickHandler(string broker_acc, string key, string value)
        {
            return delegate (object sender, RoutedEventArgs e)
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    object obj = "";

                    memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, broker_acc + "[,][,][,]0", ref obj);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HandleMemberAPIOnSetTopic] send topic TRADE.CHANGE_PASSWORD " + broker_acc);
                }
            };
        }

        /// <summary>
        /// Shows the error text in the two-step authentication window registered for the account.
        /// When no such window is registered, nothing happens.
        /// </summary>
        private void HandleTRADEAuthError(string broker_acc, string errmsg)
        {
             try
             {
                 if(AuthenticationTwoStepWindow.dict_win.ContainsKey(broker_acc))
                 {
                     AuthenticationTwoStepWindow.dict_win[broker_acc].textBlock_msg.Text = errmsg;
                 }
             }
             catch(Exception ex)
             {
                 Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
             }
        }

        /// <summary>
        /// Opens the settlement window for the account, logging any failure instead of letting it
        /// escape a topic callback.
        /// </summary>
        private void HandleShowSettlementWindow(string broker_account)
        {
            try
            {
                ShowSettlementWindow(broker_account);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Launches the named app with tag and mode 0. Any exception is discarded without logging.
        /// </summary>
        private void ExecMCAppSilently(string name, string tag)
        {
            try
            {
                Common.ExecMCApp(name, tag, 0);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 訂閱主畫面應用程式執行狀態
        /// <summary>
        /// Asks the user about a running process of an app and publishes the answer on MANAGER_MSG
        /// with lParam 2. Dialog 72's text has [APPNAME] and [COUNT] filled in, and the app id
        /// stands in for the name when no list item matches. Example: ProcessID 1234 accepted gives
        /// "ProcessID=1234;Action=1", and rejected gives Action=0. A dialog closed with no result
        /// publishes nothing.
        /// </summary>
        private void BuildManagerMsg(int ProcessID, int Count, string appid)
        {
            try
            {
                DialogWindow win = new DialogWindow(72, true, "", "", true);

                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    win.Owner = System.Windows.Application.Current.MainWindow;

                if (MainWindowPostfix == "4")
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                string appname = appid;

                foreach(var temp in list_appListItemSmall)
                {
                    if(temp.appId == appid)
                    {
                        appname = temp.appName;
                        break;
                    }
                }

                // The placeholders are replaced in the dialog's current text3 before it is shown,
                // so the dialog must be built from a template that contains them.
                win.text3.Text = win.text3.Text.Replace("[APPNAME]", appname).Replace("[COUNT]", Count.ToString());
                win.ShowDialog();

                if (win.DialogResult.HasValue)
                {
                    string Action = "";

                    if (win.DialogResult.Value)
                        Action = "1";
                    else
                        Action = "0";

                    string buf = "ProcessID=" + ProcessID.ToString()
                             + ";"
                             + "Action=" + Action;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic MANAGER_MSG " + 2 + " " + buf);

                    object obj = "";
                    memberAPI.TopicPublish("MANAGER_MSG", 2, buf, ref obj);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region MessageBoxContainer
        /// <summary>
        /// Empties the message box container and, when one exists, the announcement window, so both
        /// show no messages.
        /// </summary>
        private void ClearMessageBoxEx1()
        {
            try
            {
                messageBoxContainer.msg_stackPanel.Children.Clear();

                if (announceWin != null)
                    announceWin.ClearMessage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Pushes the current login ID to the status bar and floating-mode control, whichever
        /// exist. Only under the two version checks is the ID taken from Common.loginData. It is
        /// masked when it parses as a decimal number, such as "0912345678", and shown as-is
        /// otherwise, such as "A123". Other versions use login_id unchanged.
        /// </summary>
        private void UpdateLoginID()
        {
            try
            {
                string loginId = login_id;

                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                {
                    decimal number;

                    if (decimal.TryParse(Common.loginData.Id, out number))
                    {
                        loginId = TCoreAPI.Util.MaskID(Common.loginData.Id);
                    }
                    else
                    {
                        loginId = Common.loginData.Id;
                    }
                }

                if (StatusBar.self != null)
                {
                    StatusBar.self.ChangeLoginID(loginId);
                }

                if (FloatingModeUserControl.self != null)
                {
                    FloatingModeUserControl.self.ChangeLoginID(loginId);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
