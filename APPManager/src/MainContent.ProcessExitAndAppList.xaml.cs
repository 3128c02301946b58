/*
 * Reacts to the exit of launched app processes and refreshes the app-list panels after installs
 * and removals, with a few log and workspace cleanup helpers alongside. eprocess_Exited takes the
 * exited process's appid from its start arguments or from dict_pid_appid, and stops early for
 * NOREPORT apps and silent processes. Otherwise it schedules the process's tracked children for a
 * delayed kill, then relaunches the app through dict_processID_execParam, raises a crash report,
 * or stays quiet, depending on the exit code. A crash report publishes a MANAGER_MSG topic and, on
 * the dispatcher, shows the modal crash alert before the error-report window. UpdateAppList moves
 * items between the installed and available panels by whether each app's AppInfo.xml exists and
 * parses, and mirrors that state into the AppManagement views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Windows.Ink;
using System.Timers;

using Microsoft.Win32;
using CefSharp.Wpf;

using TCoreAPI;

using I4Framework;
using static I4Framework.Define;

using APPManager.SystemManager;

using Newtonsoft.Json.Linq;
using APPManager.Download;
using System.Windows.Controls.Primitives;

using I4Framework.Serializable;


using Newtonsoft.Json;
using System.Xml.Serialization;
using TCMemberLoginAPILib;

using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;

using System.Security.AccessControl;
using System.DirectoryServices.AccountManagement;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Handler for a launched Process's Exited event; it is hooked elsewhere and unhooked at
        /// the end of this method. It touches the UI only through Dispatcher.BeginInvoke, so it
        /// does not rely on running on the UI thread. Any exception in the main body is logged and
        /// the cleanup at the end still runs. The early returns inside the try, however, leave the
        /// method before that cleanup.
        /// </summary>
        private void eprocess_Exited(object sender, EventArgs e)
        {
            // A sender that is not a Process makes the whole handler a no-op.
            Process p = sender as Process;
            if (p != null)
            {
                try
                {
                    ProcessStartInfo psi = p.StartInfo;
                    string appid = "";

                    // The appid is read from the second space-separated argument, up to its first
                    // comma. For arguments "-run 1001,foo" this gives "1001"; with fewer than two
                    // tokens appid stays empty.
                    string[] ps1 = psi.Arguments.Split(' ');

                    if (ps1.Length > 1)
                    {
                        string[] ps2 = ps1[1].Split(',');
                        appid = ps2[0];
                    }

                    try
                    {
                        // A mapping recorded for this process id overrides the appid parsed from
                        // the arguments.
                        if (dict_pid_appid.ContainsKey(p.Id) == true)
                        {
                        appid = dict_pid_appid[p.Id];
                    }
                    }
                    catch (Exception)
                    {
                    }

                    // Apps whose AppInfo.xml has NOREPORT set to "1" get no logging, child cleanup
                    // or crash handling; the method returns here.
                    if (!string.IsNullOrEmpty(appid))
                    {
                        // AppFilesPath is concatenated directly with the appid, so it has to end
                        // with a path separator for this path to resolve.
                        Property<string, string> p2 = APPManager.Download.AppInfo.GetAppInfoMap(APPManager.MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
                        if (p2 != null)
                        {
                            if (p2.ContainsKey("NOREPORT") && p2["NOREPORT"] == "1")
                            {
                                return;
                            }
                        }
                    }
                    //Tag 20170916 - 避免報告不準的問題

                    foreach (string item in dict_appid_silent_process_id.Keys)
                    {
                        // An exited process id found in any appid's silent-process list is ignored
                        // in the same way, with no logging or cleanup.
                        foreach (var silentPid in dict_appid_silent_process_id[item])
                        {
                            if (silentPid == p.Id)
                            {
                                return;
                            }
                        }

                    }

                    // Exit code 1 is only logged with a task-manager note here and is treated as a
                    // normal exit further down.
                    if (p.ExitCode == 1)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] (kill from task manager) ExitCode=" + p.ExitCode + " appid=" + appid + " process id=" + p.Id);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] ExitCode=" + p.ExitCode + " appid=" + appid + " process id=" + p.Id);
                    }

                    // 20170816 - 嘗試把 AlgoRemote 分割出來用 MultiProcessWindow 包起來的程式結束掉
                    try
                    {
                        // Children tracked for this parent are collected here and killed later on
                        // a separate thread. When the parent has no entry the list stays empty and
                        // the kill thread only waits.
                        List<Process> list_process_wait_for_kill = new List<Process>();
                        //Tag 20180521 - 善後不夠乾淨的問題
                        if (dict_parent_child_process_id.ContainsKey(p.Id))
                        {
                            try
                            {
                                // WMI's Win32_Process rows are joined to Process.GetProcesses by
                                // process id, so only processes present in both are considered.
                                // The path and command line are projected, but only the Process is
                                // used for the match below.
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                {
                                    using (ManagementObjectCollection collection = searcher.Get())
                                    {
                                        var query = from procs in Process.GetProcesses()
                                                    join mo in collection.Cast<ManagementObject>()
                                                    on procs.Id equals (int)(uint)mo["ProcessId"]
                                                    select new
                                                    {
                                                        Process = procs,
                                                        Path = (string)mo["ExecutablePath"],
                                                        CommandLine = (string)mo["CommandLine"],
                                                    };

                                        foreach (var item in query)
                                        {
                                            // The per-item try keeps one unreadable process from
                                            // stopping the scan.
                                            try
                                            {
                                                if (dict_parent_child_process_id[p.Id].Contains(item.Process.Id))
                                                {
                                                    Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] add to wait-to-kill child window process list id=" + item.Process.Id);
                                                    list_process_wait_for_kill.Add(item.Process);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the WMI query fails, the same child-id match runs directly
                                // over Process.GetProcesses as a fallback.
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

                                foreach (var item in Process.GetProcesses())
                                {
                                    try
                                    {
                                        if (dict_parent_child_process_id[p.Id].Contains(item.Id))
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] add to wait-to-kill child window process list id=" + item.Id);
                                            list_process_wait_for_kill.Add(item);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            // Dropping the parent's entry once its children are collected means
                            // this pid no longer appears as a key; the isMulti check further down
                            // looks only at the child lists.
                            dict_parent_child_process_id.Remove(p.Id);
                        }

                        // The kills run on their own thread after a five-second wait, so this
                        // handler is not blocked. Kill failures, such as on a process that has
                        // already exited, are swallowed per process.
                        ThreadStart thread_kill_unwanted_process = delegate
                        {
                            try
                            {
                                Thread.Sleep(5000);
                                foreach (var item in list_process_wait_for_kill)
                                {
                                    try
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] kill child window process id=" + item.Id);
                                        item.Kill();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        };
                        new Thread(thread_kill_unwanted_process).Start();
                    }
                    catch (Exception)
                    {
                    }
                    //Tag 20180521 - 善後不夠乾淨的問題

                    bool isThrowException = false;
                    // errorMsg stays empty unless the missing-DLL branch sets it; it is passed to
                    // DialogWindow_ErrorReport.
                    string errorMsg = "";
                    // START Tag 20160803 -當 The tcoreapi.dll assembly used by AlgorNTR\Architect could not be found. 的錯誤碼發生時，自動重啟使用者的程式
                    if (p.ExitCode == -532462766 || p.ExitCode == -1073740940)
                    {
                        // These two exit codes are relaunch candidates. Only -532462766 raises the
                        // appid's restart count, so its first four exits give counts 1 to 4: three
                        // relaunches happen and the fourth exit falls to the report branch.
                        // -1073740940 never raises the count, so it relaunches whenever the count
                        // is absent or at most 3.
                        int restart_process_id = p.Id;

                        if (p.ExitCode == -532462766)
                        {
                            if (dict_appid_restart_count.ContainsKey(appid) == false)
                            {
                                dict_appid_restart_count[appid] = 0;
                            }
                            dict_appid_restart_count[appid]++;
                            Logger.Debug(this, "[eprocess_Exited] dict_appid_restart_count " + appid + " " + dict_appid_restart_count[appid]);
                        }

                        if (dict_appid_restart_count.ContainsKey(appid) == false || dict_appid_restart_count[appid] <= 3)
                        {
                            // A relaunch needs the ExecuteApp parameters recorded for this process
                            // id. Without them the code only logs, and isThrowException stays
                            // false, so no report is shown.
                            if (dict_processID_execParam.ContainsKey(restart_process_id) == true)
                            {
                                // The relaunch waits three seconds on a worker thread and re-reads
                                // the parameters with TryGetValue, logging if the entry is gone.
                                // It then runs ExecuteApp on the dispatcher with every recorded
                                // field.
                                ThreadStart restart_app = delegate
                                {
                                    Thread.Sleep(3000);

                                    struct_ExecuteApp lastparam;
                                    if (dict_processID_execParam.TryGetValue(restart_process_id, out lastparam) == true)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            Logger.Debug(this, "[eprocess_Exited] call ExecuteApp " + appid);
                                            ExecuteApp(lastparam._exeFileName, lastparam._appId, lastparam._appCate, lastparam._timeStamp, lastparam._appName, lastparam._restoreOpenApp, lastparam._force_update, lastparam._askUpdate, lastparam._app, lastparam._loadingWin, lastparam._uid, lastparam._exec_param, lastparam._setOwner, lastparam._registerTCore, lastparam._layout_name, lastparam._doNotShowLoading);
                                        }));
                                    }
                                    else
                                    {
                                        Logger.Debug(this, "[eprocess_Exited] 1 dict_processID_execParam 不包含 id=" + restart_process_id);
                                    }
                                };
                                new Thread(restart_app).Start();
                                // Returning here skips crash reporting and the final uid and
                                // handler cleanup for a relaunched process.
                                return;
                            }
                            else
                            {
                                Logger.Debug(this, "[eprocess_Exited] 2 dict_processID_execParam 不包含 id=" + restart_process_id);
                            }
                        }
                        else
                        {
                            // Beyond three counted relaunches, the exit is reported as a crash
                            // instead.
                            Logger.Debug(this, "[eprocess_Exited] dict_appid_restart_count 超過 3 次 appid=" + appid);
                            isThrowException = true;
                        }
                    }
                    // END Tag 20160803 -當 The tcoreapi.dll assembly used by AlgorNTR\Architect could not be found. 的錯誤碼發生時，自動重啟使用者的程式

                    // START 0xc0000135 - STATUS_DLL_NOT_FOUND
                    // http://stackoverflow.com/questions/4970689/what-might-be-meaning-of-explorer-exes-exit-status-0xc0000135
                    // http://support.microsoft.com/kb/259693
                    // itextsharp.dll raises an STATUS_DLL_NOT_FOUND exception - using iTextSharp 5.1.1.1 D
                    else if (p.ExitCode == -1073741515)
                    {
                        // Only this branch gives the report a message: the localized
                        // launch-failure text with " (-1073741515)" appended.
                        isThrowException = true;
                        errorMsg = Func.GetResource("APPM.k955", "APP launch failed") + " (" + p.ExitCode + ")";
                    }
                    // END 0xc0000135 - STATUS_DLL_NOT_FOUND
                    // 0xC0000005 STATUS_ACCESS_VIOLATION
                    // http://wiki.winehq.org/DiagnosticsWhiningboy?action=show&redirect=Diagnostics#Memory_Layout
                    // http://support.microsoft.com/kb/259693
                    else if (p.ExitCode == 0 || p.ExitCode == -1 || p.ExitCode < -100 || p.ExitCode == 255)
                    {
                        // 0                                                ok 結束
                        // -1       錯誤結束(但非常態)
                        // -1073740940 (0xC0000374) 堆積區崩潰問題
                        // -1073740791                                      不知與崩潰問題哪個導致
                        // -1073740777                                      不知與崩潰問題哪個導致
                        // -532462766 缺少檔案或存取被拒絕
                        // -1073741515 0xc0000135
                        // 以下是crash
                        // -1073741819                                      非法記憶體操作?
                        // -1073740748 (0XC0000374)
                        // -1073740791
                        // C0 00 00 FD
                        // -1073740771
                        // -1073741510
                        // 可能有問題
                        // 3221225725 (0xC0000005)
                        // -2147483645 crash dump
                        // -2147483645 32bit的0x80000003 但 .NET 看不到，可能是遞迴導致關不掉程式
                        // -1073741819 (0xC0000005) 應用程式錯誤
                        // -1073741571 (0xC00000FD) 如入無窮迴圈或程式遞迴或堆疊空間使用過度
                        // APM烙刪果在可能會使程式的stack崩潰而拋出異常，所以這種情形下不通知APM
                        isThrowException = false;
                    }
                    else if (p.ExitCode == 1073807364)
                    {
                        // This exit code is treated as a logoff or shutdown and is only logged.
                        Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] Process terminated due to user logoff or system shutdown.");
                        isThrowException = false;
                    }
                    else if (p.ExitCode == 1)
                    {
                        isThrowException = false;
                    }
                    else
                    {
                        // Any exit code not matched above is reported. The quiet branch covers 0,
                        // -1, 255 and every code below -100 not already caught, so -2 or 5 is
                        // reported while -200 is not.
                        isThrowException = true;
                    }

                    // A report first publishes MANAGER_MSG with type 1 and the payload
                    // "ProcessID=<id>", then queues the UI work at Background priority.
                    if (isThrowException)
                    {
                        string processID = "ProcessID=" + p.Id;

                        Func.SystemLogger(LogStatus.DEBUG, this, "send topic MANAGER_MSG " + 1 + " " + processID);
                        object topicData = "";
                        // topicData is passed by ref as an empty string, and its value after the
                        // call is not used.
                        memberAPI.TopicPublish("MANAGER_MSG", 1, processID, ref topicData);

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                        {
                            // The crash alert is modal, so the error-report window below is
                            // created only after the user closes it.
                            ShowCrashOrderAlertMessage();

                            try
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, "[eprocess_Exited] App error " + appid);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            finally
                            {
                                // Without an appid no error-report window is shown, though the
                                // topic and the alert have already gone out.
                                if (appid != "")
                                {
                                    DialogWindow_ErrorReport w1 = new DialogWindow_ErrorReport(1, appid, errorMsg);
                                    // With DefaultAppCrashRestart set to "1", a reload prompt is
                                    // wired to the report window's Closed event, but only when the
                                    // process is not listed as a child of any tracked parent.
                                    if (Func.GetAppGlobalPermanentData("DefaultAppCrashRestart", "0") == "1")
                                    {
                                        bool isMulti = false;

                                        // isMulti means the exited pid appears in some parent's
                                        // child list. The break leaves only the inner loop, so the
                                        // outer loop keeps scanning, but the flag stays set.
                                        foreach (int parent_pid in dict_parent_child_process_id.Keys)
                                        {
                                            foreach (int item in dict_parent_child_process_id[parent_pid])
                                            {
                                                if (item == p.Id)
                                                {
                                                    isMulti = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!isMulti)
                                        {
                                            // After the report closes, apps in
                                            // list_default_layout_appid get a modal dialog, and
                                            // only a true DialogResult reloads the default layout.
                                            w1.Closed += (_s, _e) =>
                                            {
                                                if (list_default_layout_appid.Contains(appid))
                                                {
                                                    DialogWindow w2 = new DialogWindow(96, true, "", "", true);
                                                    w2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    w2.ShowInTaskbar = true;

                                                    // ShowDialog blocks inside the Closed handler until
                                                    // the user answers dialog 96.
                                                    w2.ShowDialog();

                                                    if (w2.DialogResult.HasValue)
                                                    {
                                                        if (w2.DialogResult.Value)
                                                        {
                                                            // The layout path comes from the common property
                                                            // first and falls back to the permanent global data;
                                                            // both default to an empty string.
                                                            string path = Func.GetAppCommonProperty("DefaultLayout", "").ToString();

                                                            if (path == "")
                                                            {
                                                                path = Func.GetAppGlobalPermanentData("DefaultLayout", "");
                                                            }

                                                            // run_as_appid is cleared before the layout loads.
                                                            // The loader is chosen by the same
                                                            // NewAppManager/MainWindowPostfix test used in
                                                            // UpdateAppList.
                                                            run_as_appid = "";
                                                            Func.SystemLogger(LogStatus.DEBUG, this, "清空 run_as_appid 變數");
                                                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                                                            {
                                                                SystemManager.WorkSpace.self.LoadLayout(path, appid);
                                                            }
                                                            else
                                                            {
                                                                LayoutSetting.self.LoadLayout(path, appid);
                                                            }
                                                        }
                                                    }
                                                }
                                            };
                                        }
                                    }
                                    // BEGIN Tag 20160920 - 加入保留系統佈局的設定
                                    try
                                    {
                                        // The report window is owned by the help window when that
                                        // window is loaded, otherwise by the main window. It has
                                        // no owner at all when DoNotShowMainWindow is "1".
                                        if (MainContent.DoNotShowMainWindow != "1")
                                        {
                                            if (MainContent.helpWin != null && MainContent.helpWin.IsLoaded == true)
                                            {
                                                w1.Owner = MainContent.helpWin;
                                            }
                                            else
                                            {
                                                w1.Owner = Application.Current.MainWindow;
                                            }
                                        }

                                        //Tag 20180518 - 在主視窗前方出現
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                        //Tag 20180518 - 在主視窗前方出現
                                    }
                                    catch (Exception)
                                    {
                                        // If assigning the owner throws, the window is centered on
                                        // screen instead.
                                        w1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    // END Tag 20160920 - 加入保留系統佈局的設定
                                    w1.Show();
                                    // Show is non-modal, so the dispatcher callback returns while
                                    // the report stays open; Activate brings it to the front.
                                    w1.Activate();
                                }
                            }
                        }));
                    }
                    else if (p.ExitCode == 255)
                    {
                        // Exit code 255 takes the quiet branch above, so it gets only the crash
                        // alert, with no topic and no report window.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                        {
                            ShowCrashOrderAlertMessage();
                        }));
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Reached on every path that does not return early, including failures caught
                // above. It drops the pid's uid entry and detaches this handler from the process.
                if (hash_pid_uid.ContainsKey(p.Id))
                {
                    hash_pid_uid.Remove(p.Id);
                }

                p.Exited -= new EventHandler(eprocess_Exited);
            }
        }

        /// <summary>
        /// Static helper that dims the UI with GrayWindow(true), shows dialog 37 modally, then
        /// restores with GrayWindow(false). Because the catch only logs, the restore runs even when
        /// the dialog fails.
        /// </summary>
        private static void ShowCrashOrderAlertMessage()
        {
            GrayWindow(true);
            try
            {
                DialogWindow w1 = new DialogWindow(37, true, "", "", true);
                try
                {
                    // The main window owns the dialog only when it is loaded and
                    // DoNotShowMainWindow is not "1". Postfix "4", or an exception while setting
                    // the owner, centers the dialog on screen.
                    if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                    {
                        w1.Owner = Application.Current.MainWindow;
                    }

                    //Tag 20180518 - 在主視窗前方出現
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        w1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    //Tag 20180518 - 在主視窗前方出現
                }
                catch (Exception)
                {
                    w1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                w1.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            GrayWindow(false);
        }

        /// <summary>
        /// Reconciles the app-list panels with what is installed on disk, where installed means
        /// AppFilesPath\&lt;appid&gt;\AppInfo.xml exists and GetAppInfoMap returns non-null. The
        /// work is posted to the dispatcher, so callers on any thread return at once. Any exception
        /// stops the rest of the pass and is only logged.
        /// </summary>
        public void UpdateAppList()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    // The two-panel path runs only when no AppListURL is set, the build is
                    // EvviViaOEM and Common.IsM2 is false. stackPanel1 holds installed items and
                    // stackPanel2 holds available ones.
                    if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL")) && (Common.version_type == Common.VersionType.EvviViaOEM) && !Common.IsM2)
                    {
                        // Items leaving the installed panel are gathered first and moved
                        // afterwards, because changing Children while a foreach is iterating it
                        // throws.
                        List<AppListItem> list_exit = new List<AppListItem>();
                        foreach (object child in AppList.self.stackPanel1.Children)
                        {
                            AppListItem item = child as AppListItem;
                            if (item != null)
                            {
                                if (File.Exists(AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    Property<string, string> p = APPManager.Download.AppInfo.GetAppInfoMap(AppFilesPath + item.appId + "\\AppInfo.xml", this, true);
                                    if (p != null)
                                    {
                                        // For an app with a pending update entry, the update mark
                                        // and tray alert are cleared only when CompareVersion of
                                        // the installed APPVER against the recorded update version
                                        // returns false; otherwise the entry stays.
                                        if (hash_update_app.Contains(item.appId))
                                        {
                                            if (!CompareVersion(p["APPVER"], hash_update_app[item.appId].ToString()))
                                            {
                                                item.image_arrow.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                                item.image_beta.Visibility = Visibility.Collapsed;
                                                // Status codes "06" and "08" keep the beta badge
                                                // visible after the reset; any other status hides
                                                // it.
                                                if (item.statusCode == "06" || item.statusCode == "08")
                                                {
                                                    item.image_beta.Visibility = Visibility.Visible;
                                                }
                                                hash_update_app.Remove(item.appId);
                                                alertAppid.Remove(item.appId);
                                                ChangeSystemTrayIcon(false);
                                            }
                                        }
                                        else
                                        {
                                            // Installed with no pending update: the arrow is
                                            // reset, the beta badge is hidden whatever the status,
                                            // and the alert is cleared.
                                            item.image_arrow.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                            item.image_beta.Visibility = Visibility.Collapsed;
                                            alertAppid.Remove(item.appId);
                                            ChangeSystemTrayIcon(false);
                                        }
                                    }
                                    else
                                    {
                                        // AppInfo.xml exists but does not parse, so the item is
                                        // treated as uninstalled and queued to move.
                                        list_exit.Add(item);
                                        item.image_arrow.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                        item.image_beta.Visibility = Visibility.Collapsed;
                                        if (item.statusCode == "06" || item.statusCode == "08")
                                        {
                                            item.image_beta.Visibility = Visibility.Visible;
                                        }
                                        alertAppid.Remove(item.appId);
                                        ChangeSystemTrayIcon(false);
                                    }
                                }
                                else
                                {
                                    // No AppInfo.xml at all gets the same treatment as an
                                    // unparsable one.
                                    list_exit.Add(item);
                                    item.image_arrow.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                    item.image_beta.Visibility = Visibility.Collapsed;
                                    if (item.statusCode == "06" || item.statusCode == "08")
                                    {
                                        item.image_beta.Visibility = Visibility.Visible;
                                    }
                                    alertAppid.Remove(item.appId);
                                    ChangeSystemTrayIcon(false);
                                }
                            }
                        }

                        // Each uninstalled item loses its favorite star and drag ability, then is
                        // inserted right after the category header with the same cate in the
                        // available panel. When no header matches, the item is removed from the
                        // installed panel and placed nowhere.
                        foreach (var exitItem in list_exit)
                        {
                            exitItem.favorite.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                            exitItem.favorite.Visibility = Visibility.Collapsed;
                            exitItem.dragDropEffect = DragDropEffects.None;

                            AppList.self.stackPanel1.Children.Remove(exitItem);

                            foreach (var child in AppList.self.stackPanel2.Children)
                            {
                                AppListCategoryItem header = child as AppListCategoryItem;
                                if (header != null)
                                {
                                    if (header.cate == exitItem.cate)
                                    {
                                        if (MainContent.AppCategoryOrder != "")
                                        {
                                            header.Visibility = Visibility.Visible;
                                        }
                                        // Inserting changes the collection being enumerated, so
                                        // the break right after it is required; continuing the
                                        // loop would make the enumerator throw.
                                        AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(header) + 1, exitItem);

                                        break;
                                    }
                                }
                            }

                            //Tag 20200226 - 元件列車用的
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                // ToList takes a snapshot because RemoveItem changes the panel. A
                                // small item whose btn_cancel is visible is kept.
                                foreach (var smallItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                {
                                    if (smallItem.appId == exitItem.appId)
                                    {
                                        if (smallItem.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            AppManagement.self.RemoveItem(smallItem);
                                            break;
                                        }
                                    }
                                }

                                // In TC4 mode the AppManagement2 items sit in wrapPanel instead of
                                // stackPanel. The direct cast requires every child there to be an
                                // AppListItemSmall2; any other child throws into the outer catch.
                                List<object> list = AppManagement2.self.stackPanel.Children.Cast<object>().ToList();
                                if (Common.IsTC4)
                                {
                                    list = AppManagement2.self.wrapPanel.Children.Cast<object>().ToList();
                                }

                                foreach (var child in list)
                                {
                                    AppListItemSmall2 smallItem2 = (AppListItemSmall2)child;

                                    if (smallItem2.appId == exitItem.appId)
                                    {
                                        if (smallItem2.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            Logger.Debug(this, ".......6 AppManagement2.self.RemoveItem " + exitItem.appId);
                                            // Removal from AppManagement2 goes by appId and is
                                            // paired with removing the app's menu item.
                                            AppManagement2.self.RemoveItem(exitItem.appId);
                                            RemoveAppMenuItem(exitItem.appId);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The reverse pass gathers available items whose AppInfo.xml now parses
                        // and moves them into the installed panel, again outside the enumeration.
                        List<AppListItem> list_download = new List<AppListItem>();
                        foreach (var child in AppList.self.stackPanel2.Children)
                        {
                            AppListItem item = child as AppListItem;
                            if (item != null)
                            {
                                if (File.Exists(AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    Property<string, string> p = APPManager.Download.AppInfo.GetAppInfoMap(AppFilesPath + item.appId + "\\AppInfo.xml", this, true);
                                    if (p != null)
                                    {
                                        list_download.Add(item);
                                    }
                                }
                            }
                        }

                        foreach (var installedItem in list_download)
                        {
                            // Installed items show the favorite star, take their icon from
                            // AppImg.ico in the app folder, and allow Copy drag.
                            installedItem.favorite.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                            installedItem.favorite.Visibility = Visibility.Visible;
                            installedItem.IconFileName = AppFilesPath + installedItem.appId + "\\AppImg.ico";
                            installedItem.dragDropEffect = DragDropEffects.Copy;

                            AppList.self.stackPanel2.Children.Remove(installedItem);

                            foreach (var child in AppList.self.stackPanel1.Children)
                            {
                                AppListCategoryItem header = child as AppListCategoryItem;
                                if (header != null)
                                {
                                    if (header.cate == installedItem.cate)
                                    {
                                        if (MainContent.AppCategoryOrder != "")
                                        {
                                            header.Visibility = Visibility.Visible;
                                        }
                                        // The same insert-after-header rule and required break
                                        // apply here. An item with no matching header is left out
                                        // of both panels.
                                        AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(header) + 1, installedItem);

                                        break;
                                    }
                                }
                            }

                            //Tag 20200226 - 元件列車用的
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                // For postfix "4", the matching small item is marked installed
                                // through AfterInstalled and added to AppManagement only if it is
                                // not already there. On the AppManagement2 side, the app is added
                                // by appId when stackPanel lacks it, and its menu item is always
                                // added.
                                foreach (var item in list_appListItemSmall)
                                {
                                    if (item.appId == installedItem.appId)
                                    {
                                        item.AfterInstalled();
                                        if (AppManagement.self.stackPanel.Children.Contains(item))
                                        {
                                            break;
                                        }
                                        AppManagement.self.AddItem(item);
                                        break;
                                    }
                                }

                                foreach (var smallItem2 in list_appListItemSmall2)
                                {
                                    if (smallItem2.appId == installedItem.appId)
                                    {
                                        if (!AppManagement2.self.stackPanel.Children.Contains(smallItem2))
                                        {
                                            AppManagement2.self.AddItem(smallItem2.appId);
                                        }

                                        AddAppMenuItem(smallItem2.appId, smallItem2.appName);

                                        break;
                                    }
                                }
                            }
                        }

                        // With a category order set, header visibility is recomputed after all
                        // moves: a header is hidden when it is last or directly followed by
                        // another header. For children [H1, A, H2, H3, B], H1 and H3 stay visible
                        // and H2 is hidden. Only Visibility changes, so enumerating Children
                        // directly is fine.
                        if (AppCategoryOrder != "")
                        {
                            foreach (var child in AppList.self.stackPanel1.Children)
                            {
                                AppListCategoryItem header = child as AppListCategoryItem;
                                if (header != null)
                                {
                                    if (AppList.self.stackPanel1.Children.IndexOf(header) == AppList.self.stackPanel1.Children.Count - 1)
                                    {
                                        header.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int index = AppList.self.stackPanel1.Children.IndexOf(header);
                                        if (AppList.self.stackPanel1.Children[index + 1] is AppListCategoryItem)
                                        {
                                            header.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            header.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }

                            // The same header rule is applied to the available panel.
                            foreach (var child in AppList.self.stackPanel2.Children)
                            {
                                AppListCategoryItem header = child as AppListCategoryItem;
                                if (header != null)
                                {
                                    if (AppList.self.stackPanel2.Children.IndexOf(header) == AppList.self.stackPanel2.Children.Count - 1)
                                    {
                                        header.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int index = AppList.self.stackPanel2.Children.IndexOf(header);
                                        if (AppList.self.stackPanel2.Children[index + 1] is AppListCategoryItem)
                                        {
                                            header.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            header.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside the two-panel path only uninstalled apps are handled; installed
                        // ones are not moved or added in this branch.
                        if (NewAppManager == "1")
                        {
                            // NewAppManager "1" drops the big item entirely when its AppInfo.xml
                            // is missing. The ToList snapshot keeps the loop valid if
                            // RemoveAppListItem changes list_appListItemBig.
                            foreach (var bigItem in list_appListItemBig.Cast<AppListItemBig>().ToList())
                            {
                                if (!File.Exists(AppFilesPath + bigItem.appId + "\\AppInfo.xml"))
                                {
                                    AppList2.self.RemoveAppListItem(bigItem.appId);
                                }
                            }
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            // Mode "2" or postfix "4" keeps the big item but resets it to an
                            // installable state, then removes the matching small items as in the
                            // two-panel path.
                            foreach (var bigItem in list_appListItemBig2.Cast<AppListItemBig2>().ToList())
                            {
                                if (!File.Exists(AppFilesPath + bigItem.appId + "\\AppInfo.xml"))
                                {
                                    bigItem.btn_install.Visibility = Visibility.Visible;
                                    bigItem.btn_comingSoon.Visibility = Visibility.Collapsed;
                                    bigItem.image_star.IsEnabled = false;
                                    bigItem.image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);

                                    foreach (var smallItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                    {
                                        if (smallItem.appId == bigItem.appId)
                                        {
                                            if (smallItem.btn_cancel.Visibility != Visibility.Visible)
                                            {
                                                AppManagement.self.RemoveItem(smallItem);
                                                break;
                                            }
                                        }
                                    }

                                    //Tag 20200226 - 元件列車用的
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        // This AppManagement2 cleanup runs only for postfix "4",
                                        // even though the branch is also entered for NewAppManager
                                        // "2".
                                        List<object> list = AppManagement2.self.stackPanel.Children.Cast<object>().ToList();
                                        if (Common.IsTC4)
                                        {
                                            list = AppManagement2.self.wrapPanel.Children.Cast<object>().ToList();
                                        }

                                        foreach (var child in list)
                                        {
                                            AppListItemSmall2 smallItem2 = (AppListItemSmall2)child;


                                            if (smallItem2.appId == bigItem.appId)
                                            {
                                                if (smallItem2.btn_cancel.Visibility != Visibility.Visible)
                                                {
                                                    Logger.Debug(this, ".......7 AppManagement2.self.RemoveItem " + bigItem.appId);
                                                    AppManagement2.self.RemoveItem(bigItem.appId);
                                                    RemoveAppMenuItem(bigItem.appId);
                                                    break;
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
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Keeps one previous copy: the current SystemMessageLog.txt overwrites
        /// SystemMessageLog.BAK.txt and is then deleted. If the copy throws, the delete is skipped
        /// and the original stays.
        /// </summary>
        private void ClearSystemMessageLog()
        {
            try
            {
                string filepath = Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";
                string bakfilepath = Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.BAK.txt";
                if (File.Exists(filepath))
                {
                    File.Copy(filepath, bakfilepath, true);
                    File.Delete(filepath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes each 7z output line to Trace. At end of stream DataReceivedEventArgs.Data is
        /// null, so only the prefix is written.
        /// </summary>
        private void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Trace.WriteLine("[process7z_OutputDataReceived] " + e.Data);
        }

        /// <summary>
        /// 工作區刪除機制
        /// </summary>
        private void ClearWorkSpace()
        {
            try
            {
                // WorkSpace sits in the parent folder of the users root. A subfolder is deleted
                // unless AppRootPath holds AppLayout_<name>.txt for it, so a folder named Trade
                // survives only if AppLayout_Trade.txt exists. A missing WorkSpace folder means
                // nothing is done.
                DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                string workspace = di.Parent.FullName + "\\WorkSpace";
                if (Directory.Exists(workspace))
                {
                    DirectoryInfo di_workspace = new DirectoryInfo(workspace);
                    foreach (var item in di_workspace.GetDirectories())
                    {
                        if (!File.Exists(Prop.AppRootPath + "AppLayout_" + item.Name + ".txt"))
                        {
                            // If deleting one folder throws, control jumps to the catch, and the
                            // remaining folders are not checked in this call.
                            Common.DeleteDirectory(item.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes object so it can serve as a callback with an untyped state argument. The state
        /// must be a List&lt;string&gt;; anything else fails the cast and is only logged.
        /// </summary>
        private void WriteSystemMessageLogCallBack(object msg)
        {
            try
            {
                List<string> list_msg = (List<string>)msg;
                WriteSystemMessageLog(list_msg);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
