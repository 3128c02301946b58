/*
 * Handles the tray menu's commands and controls the external app processes that the manager
 * starts. mi_Click reads the Tag of a clicked WinForms menu item and picks an action: moving
 * between pages, opening the help, log or main window, logging out, closing, publishing a topic or
 * opening a help site. ProcessRunning finds running processes whose executable lies under the
 * app's AppFiles folder, then reports them, kills them at once, or asks the user and closes them.
 * SetMCPluginValue and xxxExecTCoreBatch both find the core executable through
 * Common.GetTCoreExeFilepath. One writes its parent folder into registry values, and the other
 * runs a registration batch file beside it. These methods share the class's static settings, such
 * as NewAppManager, MainWindowPostfix, DoNotShowMainWindow, memberAPI and self.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using System.IO;
using System.Windows.Media.Effects;
using System.Diagnostics;
using TCMemberLoginAPILib;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Threading;
using System.Management;
using APPManager.SystemManager;
using System.Diagnostics.Eventing.Reader;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Linq;
using System.Windows.Threading;
using System.Threading;
using Newtonsoft.Json;
using Application = System.Windows.Application;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Handles clicks on the tray menu, choosing the action from the string form of the item's
        /// Tag. An unknown Tag does nothing. A null Tag throws on ToString, and that error, like
        /// any other thrown here, is logged at ERROR level and not passed on.
        /// </summary>
        private void mi_Click(object sender, EventArgs e)
        {
            try
            {
                // Anything that is not a ToolStripMenuItem makes the handler return at once, so no
                // action runs.
                System.Windows.Forms.ToolStripMenuItem item = sender as System.Windows.Forms.ToolStripMenuItem;
                if (item == null)
                {
                    return;
                }
                switch (item.Tag.ToString())
                {
                    case "appstore":
                        // The store page is attached only the first time, so later clicks reuse
                        // the content the window already holds.
                        if (appStoreWin.Context.Content == null)
                        {
                            appStoreWin.Context.Content = page1_3;
                        }
                        ShowPage(1, 1);

                        break;
                    case "help":
                        {
                            // A closed WPF window cannot be shown again, so a new HelpWindow is
                            // made when none exists or the old one is no longer loaded. Otherwise
                            // the same window is brought forward.
                            if (helpWin == null || !helpWin.IsLoaded)
                            {
                                helpWin = new HelpWindow();
                            }
                            helpWin.Show();
                            helpWin.Activate();
                            Common.ShowWindowInCurrentScreen(helpWin);
                        }
                        break;
                    case "log":
                        ShowSystemMessageLog();
                        break;
                    case "unlock":
                        ShowMainWindow();
                        break;
                    case "close":
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "CloseSystem from mi_Click close" });
                            // Passes true so that CloseSystem is told the close password has
                            // already been asked for on this path.
                            bool isAlreadyAskClosePassword = true;
                            CloseSystem(isAlreadyAskClosePassword);
                        }
                        break;
                    case "loginout":
                        // Hides every open window except the main window before logging out. The
                        // needLoadDefaultLayout flag is set before TCLogInOut runs, so it is
                        // already true during that call.
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win != Application.Current.MainWindow)
                            {
                                win.Hide();
                            }
                        }
                        needLoadDefaultLayout = true;
                        I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[mi_Click] loginout call TCLogInOut" });
                        TCLogInOut();
                        break;
                    case "5":
                        {
                            // Publishes command 4 on the AppManager_Command topic, with both
                            // string arguments empty.
                            memberAPI.TopicPublish("AppManager_Command", 4, "", "");
                        }
                        break;
                    case "0":
                        {
                            // The URL comes from the permanent data entry HelpSite1. Nothing opens
                            // when it is empty. If starting the URL with the shell fails, the same
                            // URL is passed to iexplore. If that also fails, the outer catch logs
                            // the error.
                            string url = I4Framework.Func.GetAppGlobalPermanentData("HelpSite1").ToString();
                            try
                            {
                                if (!string.IsNullOrEmpty(url))
                                {
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                                }
                            }
                            catch (Exception)
                            {
                                if (!string.IsNullOrEmpty(url))
                                {
                                    System.Diagnostics.Process.Start("iexplore", url);
                                }
                            }
                        }
                        break;
                    case "1":
                        {
                            // Tags "1" to "4" follow one pattern. With NewAppManager "1", the code
                            // shows page (3,1) and then a sub-page of SystemSettingPage.self. With
                            // NewAppManager "2" or MainWindowPostfix "4", it shows a page in group
                            // 3. Otherwise it shows an older page. For tag "1" the targets are
                            // sub-page 3, page (3,3) or page (5,1).
                            if (NewAppManager == "1")
                            {
                                ShowPage(3, 1);
                                SystemSettingPage.self.ShowPage(3);
                            }
                            else
                            {
                                if (NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    ShowPage(3, 3);
                                }
                                else
                                {
                                    ShowPage(5, 1);
                                }
                            }
                            // The main window is brought up only when MainWindowPostfix is not
                            // "4". With "4", only the page changes.
                            if (MainWindowPostfix == "4")
                            {
                            }
                            else
                            {
                                ShowMainWindow();
                            }
                        }
                        break;
                    case "2":
                        {
                            // For tag "2", both NewAppManager "1" and the "2"/postfix "4" case
                            // show page (2,1). Only the remaining case shows page (1,1).
                            if (NewAppManager == "1")
                            {
                                ShowPage(2, 1);
                            }
                            else
                            {
                                if (NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    ShowPage(2, 1);
                                }
                                else
                                {
                                    ShowPage(1, 1);
                                }
                            }
                            if (MainWindowPostfix == "4")
                            {
                            }
                            else
                            {
                                ShowMainWindow();
                            }
                        }
                        break;
                    case "3":
                        {
                            // For tag "3" the targets are settings sub-page 2, page (3,2) or page
                            // (4,1). For example, with NewAppManager "2" and postfix "0", this
                            // shows page (3,2) and then calls ShowMainWindow.
                            if (NewAppManager == "1")
                            {
                                ShowPage(3, 1);
                                SystemSettingPage.self.ShowPage(2);
                            }
                            else
                            {
                                if (NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    ShowPage(3, 2);
                                }
                                else
                                {
                                    ShowPage(4, 1);
                                }
                            }

                            if (MainWindowPostfix == "4")
                            {
                            }
                            else
                            {
                                ShowMainWindow();
                            }
                        }
                        break;
                    case "4":
                        {
                            // For tag "4", the "2"/postfix "4" case and the remaining case both
                            // show page (3,1). NewAppManager "1" also opens settings sub-page 1.
                            if (NewAppManager == "1")
                            {
                                ShowPage(3, 1);
                                SystemSettingPage.self.ShowPage(1);
                            }
                            else
                            {
                                if (NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    ShowPage(3, 1);
                                }
                                else
                                {
                                    ShowPage(3, 1);
                                }
                            }

                            if (MainWindowPostfix == "4")
                            {
                            }
                            else
                            {
                                ShowMainWindow();
                            }
                        }
                        break;
                }
            }
            catch (Exception by)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { by.Message + Environment.NewLine + by.StackTrace });
            }
        }

        /// <summary>
        /// Takes a plain object state, which fits a timer or thread-pool callback that may run off
        /// the UI thread. Any state that is not a DialogWindow is ignored.
        /// </summary>
        void ShowStopAppLoadingButton(object state)
        {
            DialogWindow loadingDialog;
            try
            {
                loadingDialog = state as DialogWindow;
                if (loadingDialog != null)
                {
                    // Queues the work on the UI thread with BeginInvoke and returns without
                    // waiting for it to run.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new System.Threading.ThreadStart(delegate()
                          {
                              try
                              {
                                  // The buttons appear only if the dialog is still visible when
                                  // the queued work runs. A dialog that was already closed or
                                  // hidden is left alone.
                                  if (loadingDialog != null && loadingDialog.Visibility == Visibility.Visible)
                                  {
                                      loadingDialog.grid_buttons.Visibility = Visibility.Visible;
                                  }
                              }
                              catch (Exception by)
                              {
                                  Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { by.Message + Environment.NewLine + by.StackTrace });
                              }
                          }));
                }
            }
            catch (Exception by)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { by.Message + Environment.NewLine + by.StackTrace });
            }
        }

        /// <summary>
        /// Returns true when the app still has running processes, or when they could not be
        /// stopped, and false when none remain. Any unexpected error also returns true, so callers
        /// treat a failure as "still running". isForce kills the processes without asking. isAlert
        /// asks the user first. With neither flag set, the method only reports what it found.
        /// </summary>
        public static bool ProcessRunning(string exeFullName, string appId, string appName, bool isAlert, bool isForce = false, int actionType = 1)
        {
            try
            {
                List<System.Diagnostics.Process> findProcesses = new List<System.Diagnostics.Process>();
                try
                {
                    // WMI is tried first because it gives ExecutablePath even for processes whose
                    // modules this process cannot read. The fallback below uses MainModule
                    // instead.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    {
                        using (ManagementObjectCollection results = searcher.Get())
                        {
                            // Joins live Process objects to WMI rows by id. WMI returns ProcessId
                            // as a boxed uint, so it is unboxed as uint before the cast to int. A
                            // process that exits between the two snapshots drops out of the join.
                            var query =
           from p in System.Diagnostics.Process.GetProcesses()
           join mo in results.Cast<ManagementObject>()
           on p.Id equals (int)(uint)mo["ProcessId"]
           select new
           {
               Process = p,
               Path = (string)mo["ExecutablePath"],
               CommandLine = (string)mo["CommandLine"],
           };
                            foreach (var item in query)
                            {
                                try
                                {
                                    // A process matches by a plain prefix test on AppRootPath +
                                    // "AppFiles\" + appId, so executables in deeper subfolders
                                    // match too. With an empty appId, every executable under
                                    // AppFiles matches. Rows with a null path are skipped.
                                    if (item.Path != null && item.Path.StartsWith(I4Framework.Prop.AppRootPath + @"AppFiles\" + appId))
                                    {

                                        findProcesses.Add(item.Process);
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
                    // If the WMI query fails, the code scans every process through MainModule.
                    // Processes whose main module cannot be read throw, and the empty catch skips
                    // them.
                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, "MainContent", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                    {
                        try
                        {
                            if (p.MainModule.FileName.StartsWith(I4Framework.Prop.AppRootPath + @"AppFiles\" + appId))
                            {
                                findProcesses.Add(p);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[ProcessRunning] appId=" + appId + " count=" + findProcesses.Count.ToString() });

                // The force path kills every match and waits for each one to exit, with no
                // timeout. The first failed kill returns true at once. In that case later
                // processes in the list are not touched and GrayWindow is not called. When every
                // kill succeeds, the method returns false.
                if (isForce && findProcesses.Count > 0)
                {
                    foreach (System.Diagnostics.Process p in findProcesses)
                    {
                        try
                        {
                            p.Kill();
                            p.WaitForExit();
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { appId + " process is killed" });
                        }
                        catch (Exception by)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { by.Message + Environment.NewLine + by.StackTrace });
                            return true;
                        }
                    }
                    GrayWindow(false);
                    return false;
                }

                // This path is reached only when isForce is false or nothing was found. With no
                // matches, both checks fail and the method returns false at the end.
                if (isAlert && findProcesses.Count > 0)
                {
                    // A modal dialog that names the app. Only a DialogResult of true goes on to
                    // close the processes. Any other result falls through, calls GrayWindow(false)
                    // and returns true.
                    DialogWindow waitLoadingDialog = new DialogWindow(75, true, appName);
                    try
                    {
                        // The dialog gets the main window as its owner only when the main window
                        // may be shown and is loaded. With MainWindowPostfix "4" it is centred on
                        // the screen. If reading MainWindow throws, the dialog stands alone: it is
                        // centred, shown in the taskbar and titled from the login window title
                        // resource plus the culture's postfix data.
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            waitLoadingDialog.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            waitLoadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        waitLoadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        waitLoadingDialog.ShowInTaskbar = true;
                        waitLoadingDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                    }
                    waitLoadingDialog.ShowDialog();
                    if (waitLoadingDialog.DialogResult.HasValue)
                    {
                        if (waitLoadingDialog.DialogResult.Value)
                        {
                            if (actionType == 1)
                            {
                                // When actionType is 1, the appId is recorded (as both key and
                                // value) in hash_waitToExec_app before the processes are closed.
                                // The indexer overwrites an existing entry, so a repeated id does
                                // not throw.
                                self.hash_waitToExec_app[appId] = appId;
                            }
                            // A second dialog, shown without blocking so the closing loop below
                            // can run while it is open. It is closed on both the success path and
                            // the failure path.
                            DialogWindow loadingDialog = new DialogWindow(6);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    loadingDialog.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            loadingDialog.Show();
                            loadingDialog.Activate();
                                
                            try
                            {
                                // For each matched process, the code asks the app to close itself
                                // through the App_CloseApp_<appId> topic, waits 2 seconds, and
                                // kills the process only if it has not exited. The topic is sent
                                // once per process, so three processes mean three topics and at
                                // least 6 seconds of waiting.
                                foreach (System.Diagnostics.Process p in findProcesses)
                                {

                                    //如果有appId,遠端通知運作中的 App 將自己關閉
                                    if (appId != "")
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_CloseApp_" + appId });
                                        memberAPI.TopicPublish("App_CloseApp_" + appId, 0, "", "");

                                        Thread.Sleep(2000);
                                    }
                                    try
                                    {
                                        if (!p.HasExited)
                                        {
                                            p.Kill();
                                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { appId + " process " + p.Id + " is killed" });
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { appId + " process " + p.Id + " is exited by topic App_CloseApp_" + appId });
                                        }
                                    }
                                    catch (Exception by)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { by.Message + Environment.NewLine + by.StackTrace });
                                        // If Kill throws but the process has exited meanwhile, the
                                        // error is logged and the loop goes on. If the process is
                                        // still running, the exception is rethrown to the catch
                                        // below, which returns true.
                                        if (!p.HasExited)
                                        {
                                            throw;
                                        }
                                    }
                                    // Waits with no timeout until the process has ended.
                                    p.WaitForExit();
                                }
                            }
                            catch (Exception by)
                            {
                                // A failure during closing logs the error, closes the loading
                                // dialog, calls GrayWindow(false) and reports the app as still
                                // running.
                                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { by.Message + Environment.NewLine + by.StackTrace });
                                loadingDialog.Close();
                                GrayWindow(false);
                                return true;
                            }
                            loadingDialog.Close();
                            GrayWindow(false);
                            return false;
                        }
                    }
                    GrayWindow(false);
                    return true;
                }
                else
                {
                    // Report-only path: returns true if any process matched, without touching the
                    // processes.
                    if (findProcesses.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception by)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { by.Message + Environment.NewLine + by.StackTrace });
                return true;
            }
        }
        /// <summary>
        /// Registers the folder above the core executable's directory as a plugin location in
        /// HKEY_CURRENT_USER. For example, an executable at C:\A\Bin\x.exe gives C:\A. The plugin
        /// key comes from the MCTradePluginKey permanent data, read with a second argument unless
        /// Common.IsM2 is set. An empty key, or a missing executable, means nothing is written.
        /// </summary>
        public static void SetMCPluginValue()
        {
            try
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[SetMCPluginValue] start" });
                string pluginKey = "";
                if (Common.IsM2)
                {
                    pluginKey = Func.GetAppGlobalPermanentData("MCTradePluginKey").ToString();
                }
                else
                {
                    pluginKey = Func.GetAppGlobalPermanentData("MCTradePluginKey", "MCTCORE").ToString();
                }
                if (string.IsNullOrEmpty(pluginKey) == true)
                {
                    return;
                }

                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    FileInfo mcExeFileInfo = new FileInfo(Common.GetTCoreExeFilepath());
                    string mcPluginDir = mcExeFileInfo.Directory.Parent.FullName;

                    // Each subkey is opened for writing and created when missing. The quote-plugin
                    // subkey stores the folder under the value name "Last". The trade-plugin
                    // subkey stores the same folder under the plugin key's name.
                    RegistryKey mcPlugin_subkey = Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (mcPlugin_subkey == null)
                    {
                        mcPlugin_subkey = Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (mcPlugin_subkey != null)
                    {
                        mcPlugin_subkey.SetValue("Last", mcPluginDir, RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCQuotePlugin key=Last value=" + mcPluginDir });
                    }
                    RegistryKey mcTradePlguin_subkey = Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (mcTradePlguin_subkey == null)
                    {
                        mcTradePlguin_subkey = Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (mcTradePlguin_subkey != null)
                    {
                        mcTradePlguin_subkey.SetValue(pluginKey, mcPluginDir, RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCTradePlugin key=" + pluginKey + " value=" + mcPluginDir });
                    }
                }
            }
            catch (Exception by)
            {
                // Errors from reading settings or writing the registry are logged and not passed
                // on. Writes made before the error stay in place.
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { by.Message + Environment.NewLine + by.StackTrace });
            }
        }

        /// <summary>
        /// Adds the "_SIM" suffix to the static TCSystemName in a SIM session. The EndsWith check
        /// keeps repeated calls from stacking it: "Alpha" becomes "Alpha_SIM" and then stays that
        /// way. The method then runs Components\RegAPI.bat from the core executable's folder and
        /// blocks until the batch file finishes. If the batch file is missing, this is only logged.
        /// </summary>
        public static void xxxExecTCoreBatch()
        {
            try
            {
                if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName = TCSystemName + "_SIM";
                }
                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    FileInfo mcExeFileInfo = new FileInfo(Common.GetTCoreExeFilepath());
                    string regapiFile = mcExeFileInfo.DirectoryName + @"\Components\RegAPI.bat";
                    if (File.Exists(regapiFile))
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "start register " + regapiFile });
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = regapiFile;
                        FileInfo info = new FileInfo(regapiFile);
                        psi.WorkingDirectory = info.DirectoryName;
                        // CreateNoWindow has effect only when UseShellExecute is false, so both
                        // settings are needed to run the batch file without a console window.
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        // A major version of 6 or above means Windows Vista or later.
                        if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            //為執行檔加上系統管理員執行權限
                            psi.Verb = "runas";
                        }

                        // WaitForExit has no timeout, so the calling thread waits as long as the
                        // batch file runs. Close then releases the process handle.
                        Process p = Process.Start(psi);
                        p.WaitForExit();
                        p.Close();
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "end register " + regapiFile });

                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { regapiFile + " 不存在" });
                    }
                }
            }
            catch (Exception by)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { by.Message + Environment.NewLine + by.StackTrace });
            }
        }

    }
}
