/*
 * Handles what happens after the TCore connection comes up, and the later login, logout and
 * session checks that hang off it. AfterTCoreConnected picks or reuses a login window, closes the
 * splash screens and either shows the login path or only reimports settings. On the first pass it
 * can also start the remote desktop timer, run the VM check and auto-login. The rest of the file
 * covers the remaining steps. Logout hides windows and kills the Apps and TCore processes,
 * WaitTCoreExit polls until TCore exits, and memberAPI calls set the lock time, request membership
 * expiry data and fetch the trade password. All methods share static state such as loginWin,
 * memberAPI, login_id and the expiry fields, and most catch and log their own exceptions.
 */
using CefSharp;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Markup;
using TCMemberLoginAPILib;
using TCoreAPI;
using APPManager.Download;
using System.Diagnostics;
using System.Security.Cryptography;
using WebModules;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;
using System.Windows.Documents;
using System.Windows.Ink;
using static I4Framework.Define;
using CertificateManager;
using CertificateManager.Models;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs each time TCore connects. It resets the reconnect count, stops while a system
        /// update is running, makes sure a login window exists, closes the splash screens, then
        /// takes either the first-show path or the settings-only path, and finally may auto-login
        /// once. Any exception is logged at Debug level and swallowed, so the caller never sees a
        /// failure.
        /// </summary>
        private static void AfterTCoreConnected()
        {
            try
            {
                TCoreAPI.Logger.Debug("APPManager.MainContent", $"[AfterTCoreConnected] start");
                // Clearing the counter here means the next disconnect starts its retry count from
                // zero.
                TCore_ReConnect_count = 0;
                // The early return skips everything below, including settings import and
                // auto-login.
                if (isSystemUpdating)
                {
                    TCoreAPI.Logger.Debug("APPManager.MainContent", $"[AfterTCoreConnected] isSystemUpdating={isSystemUpdating} --> return");
                    return;
                }
                // An existing login window is reused; only the login and register buttons are
                // re-enabled, and no new window is built.
                if (loginWin != null)
                {
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] login window is not null -> enable login button" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;
                }
                else
                {
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] login window is null -> create new login window" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;
                    TCoreAPI.Logger.Debug("APPManager.MainContent", $"[AfterTCoreConnected] Common.version_type={Common.version_type}");
                    // For TW the stored MemberPwd property is cleared before the login window is
                    // created.
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        Func.SetAppCommonProperty("MemberPwd", "", false);
                        loginWin = new TCoreLoginWindow5();
                    }
                    else
                    {
                        bool hasLoginWindow = false;
                        // A LoginWindowType of "3" or "4" picks the window directly. Any other
                        // non-empty value, or an empty one, leaves hasLoginWindow false, so the
                        // choice falls through to the version-type switch below.
                        string loginWindowType = Func.GetAppCommonProperty("LoginWindowType", "").ToString();
                        TCoreAPI.Logger.Debug("APPManager.MainContent", $"[AfterTCoreConnected] LoginWindowType={loginWindowType}");
                        if (loginWindowType != "")
                        {
                            switch (loginWindowType)
                            {
                                case "3":
                                    loginWin = new TCoreLoginWindow5();
                                    hasLoginWindow = true;
                                    break;
                                case "4":
                                    loginWin = new TCoreLoginWindow5();
                                    hasLoginWindow = true;
                                    break;
                            }
                        }
                        TCoreAPI.Logger.Debug("APPManager.MainContent", $"[AfterTCoreConnected] hasLoginWindow={hasLoginWindow}");
                        if (hasLoginWindow == false)
                        {
                            // The FuturesOMS case creates no window here, and a version type not
                            // listed in this switch creates none either. Every other case creates
                            // the same TCoreLoginWindow5 type.
                            switch (Common.version_type)
                            {
                                case Common.VersionType.FuturesOMS:
                                    {
                                        break;
                                    }
                                case Common.VersionType.AlgoStars:
                                    {
                                        loginWin = new TCoreLoginWindow5();
                                        break;
                                    }
                                case Common.VersionType.AlgoStarsOEM:
                                    {
                                        // Both branches of the MainWindowPostfix test create the
                                        // same window type.
                                        if (MainWindowPostfix == "4")
                                        {
                                            loginWin = new TCoreLoginWindow5();
                                        }
                                        else
                                        {
                                            loginWin = new TCoreLoginWindow5();
                                        }
                                        break;
                                    }
                                case Common.VersionType.SolviTec:
                                    {
                                        loginWin = new TCoreLoginWindow5();
                                        break;
                                    }
                                case Common.VersionType.MCTrader:
                                    {
                                        loginWin = new TCoreLoginWindow5();
                                        break;
                                    }
                                case Common.VersionType.Other:
                                    {
                                        loginWin = new TCoreLoginWindow5();
                                        break;
                                    }
                                case Common.VersionType.JALRELOR:
                                    {
                                        loginWin = new TCoreLoginWindow5();
                                        break;
                                    }
                            }
                        }
                    }
                }
                Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] CloseSplashScreen" });
                // The start window is closed and cleared before the shared splash screen is
                // closed.
                if (startWin != null)
                {
                    startWin.Close();
                    startWin = null;
                }
                Func.CloseSplashScreen();
                // A login window that is not yet visible takes the full first-show path: login,
                // remote desktop and VM checks. A window that is already visible only gets its
                // settings reimported in the else branch.
                if (loginWin.Visibility != Visibility.Visible)
                {
                    // While a system update is downloading, this return also skips the auto-login
                    // block at the end of the method.
                    if (CheckSystemUpdateSync.isDownloadingSystemUpdate)
                    {
                        Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] isDownloadingSystemUpdate is true... do nothing" });
                        return;
                    }
                    // With UseLocalLogin "1", Common.DoLogin2 runs directly. The login window is
                    // not shown and settings are not imported on this branch.
                    if (Common.UseLocalLogin == "1")
                    {
                        Common.DoLogin2();
                    }
                    else
                    {
                        if (m_notifyIcon != null)
                        {
                            m_notifyIcon.Visible = true;
                        }
                        // RespawnMode returns before settings import, before the login window, and
                        // before the remote desktop, VM and auto-login steps.
                        if (RespawnMode == false)
                        {
                            Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] login window not visible -> show login window" });
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] RespawnMode -> do NOT show login window" });
                            return;
                        }
                        Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] call ImportAllSetting....1" });
                        // Settings are imported before the window is shown. ServerClientMode still
                        // imports them but never shows the login window.
                        Common.ImportAllSetting(false, false);
                        if (ServerClientMode)
                        {
                            Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] ServerClientMode -> do NOT show login window" });
                        }
                        else
                        {
                            // The privacy terms window is shown before the login window. The
                            // window is restored to Normal, shown and activated so it comes to the
                            // front.
                            ShowPrivacyTermsWindow();
                            Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] show login window" });
                            loginWin.WindowState = WindowState.Normal;
                            loginWin.Show();
                            loginWin.Activate();
                            if (Common.loginData != null)
                            {
                                Common.loginData.LoginEnable = true;
                            }
                        }
                    }

                    // EnableCheckRemoteDesktop "1" starts the remote desktop check. With dueTime 0
                    // and period 0, the timer runs DoCheckRemoteDesktop once, right away, on a
                    // thread-pool thread; that callback sets its own next run. An existing timer
                    // is restarted with Change instead of a second timer being built.
                    string tmpEnableCheckRemoteDesktop = Func.GetAppGlobalPermanentData("EnableCheckRemoteDesktop", "0");
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] EnableCheckRemoteDesktop={tmpEnableCheckRemoteDesktop}" });
                    if (tmpEnableCheckRemoteDesktop == "1")
                    {
                        if (IsRemoteDesktopTimer == null)
                        {
                            IsRemoteDesktopTimer = new System.Threading.Timer(new System.Threading.TimerCallback(DoCheckRemoteDesktop), null, 0, 0);
                        }
                        else
                        {
                            IsRemoteDesktopTimer.Change(0, 0);
                        }
                    }
                    string tmpEnableCheckVM = Func.GetAppGlobalPermanentData("EnableCheckVM", "0");
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] EnableCheckVM={tmpEnableCheckVM}" });
                    // Modes "1" and "2" both ask the member API's IsVM service. "Y" or a value
                    // starting with "Y," counts as a VM. For example, "Y,abc" gives VMName "abc",
                    // while plain "Y" leaves VMName empty.
                    if (tmpEnableCheckVM == "1" || tmpEnableCheckVM == "2")
                    {
                        string IsVM = memberAPI.GetGeneralService("IsVM");
                        Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] GetGeneralService IsVM={IsVM}" });
                        if (IsVM == "Y" || IsVM.StartsWith("Y,"))
                        {
                            // The dialog runs on the login window's dispatcher at ContextIdle
                            // priority, so it waits for pending UI work. ShowDialog then blocks
                            // that delegate until the dialog closes.
                            loginWin.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    string[] splits = IsVM.Split(',');
                                    string VMName = "";
                                    if (splits.Length > 1)
                                    {
                                        VMName = splits[1];
                                    }
                                    // Mode "1" uses a RemoteVirtualAuthWindow of kind 0, reusing
                                    // the field if it is set but not loaded. Nothing is shown
                                    // while one is already loaded. After the dialog closes, the
                                    // field is cleared and the screen unlocked, so the next check
                                    // builds a fresh window.
                                    if (tmpEnableCheckVM == "1")
                                    {
                                        if (remoteVirtualAuthWindow0 == null || remoteVirtualAuthWindow0.IsLoaded == false)
                                        {
                                            LockScreen();
                                            if (remoteVirtualAuthWindow0 == null)
                                            {
                                                remoteVirtualAuthWindow0 = new RemoteVirtualAuthWindow(0, VMName);
                                            }
                                            remoteVirtualAuthWindow0.Owner = loginWin;
                                            remoteVirtualAuthWindow0.Topmost = true;
                                            DialogWindow.list_all_dialogWindow.Add(remoteVirtualAuthWindow0);
                                            remoteVirtualAuthWindow0.ShowDialog();
                                            remoteVirtualAuthWindow0 = null;
                                            UnlockScreen();
                                        }
                                    }
                                    else if (tmpEnableCheckVM == "2")
                                    {
                                        // Mode "2" locks the screen and shows a modal DialogWindow
                                        // of type 92 carrying the VM name, owned by and kept above
                                        // the login window.
                                        LockScreen();
                                        DialogWindow dialogWindow = new DialogWindow(92, true, "", VMName, true);
                                        dialogWindow.Owner = loginWin;
                                        dialogWindow.Topmost = true;
                                        dialogWindow.ShowDialog();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Debug, "APPManager.MainContent", new string[]
                                    {
                                        ex.Message + Environment.NewLine + ex.StackTrace
                                    });
                                }
                            }));
                        }
                    }
                }
                else
                {
                    // A login window that is already visible means the user is at login, so only
                    // settings are reimported.
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] login window is visible -> do nothing" });
                    Func.SystemLogger(LogStatus.Info, "APPManager.MainContent", new string[] { $"[AfterTCoreConnected] call ImportAllSetting....2" });
                    Common.ImportAllSetting(false, false);
                }
                // Auto-login runs at most once per process, because the flag is cleared before the
                // checks. It never runs in ServerClientMode. It needs ForceAutoLoginForTest or
                // AutoLogin set to "1" and a non-empty saved login Id.
                if (ServerClientMode == false && first_AfterTCoreConnected)
                {
                    first_AfterTCoreConnected = false;
                    string ForceAutoLoginForTest = Func.GetAppGlobalPermanentData("ForceAutoLoginForTest", "0").ToString();
                    string AutoLogin = Func.GetAppCommonProperty("AutoLogin", "").ToString();
                    if (ForceAutoLoginForTest == "1" || AutoLogin == "1")
                    {
                        if (Common.loginData.Id != "")
                        {
                            Common.DoAutoLogin();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, "APPManager.MainContent", new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread and moves all work onto the main
        /// content's dispatcher. In a remote session it locks the screen, publishes App_LockScreen,
        /// and blocks on a modal auth window of kind 1. After that it unlocks and publishes
        /// App_UnlockScreen. It then arms the timer again as a one-shot, so the next check is timed
        /// from the end of this one, including any time the dialog stayed open.
        /// </summary>
        private static void DoCheckRemoteDesktop(object state)
        {
            try
            {
                self.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        bool isRemoteDesktop = CheckRemoteDesktop();
                        if (isRemoteDesktop)
                        {
                            // No second auth window is opened while one of kind 1 is already
                            // loaded. In that case only the rescheduling below runs.
                            if (remoteVirtualAuthWindow1 == null || remoteVirtualAuthWindow1.IsLoaded == false)
                            {
                                LockScreen();

                                string subject = "App_LockScreen";
                                int commandId = 0;
                                string ignoreWhomID = "";
                                object data = null;
                                // Other apps are told about the lock through a topic: command 0,
                                // no one ignored and no payload. The unlock below uses the same
                                // form.
                                memberAPI.TopicPublish(subject, commandId, ignoreWhomID, ref data);
                                Func.SystemLogger(LogStatus.Info, Application.Current, new string[]
                                {
                                    "send Topic App_LockScreen"
                                });

                                if (remoteVirtualAuthWindow1 == null)
                                {
                                    remoteVirtualAuthWindow1 = new RemoteVirtualAuthWindow(1, "");
                                }
                                remoteVirtualAuthWindow1.Topmost = true;
                                DialogWindow.list_all_dialogWindow.Add(remoteVirtualAuthWindow1);
                                remoteVirtualAuthWindow1.ShowDialog();
                                remoteVirtualAuthWindow1 = null;
                                UnlockScreen();

                                subject = "App_UnlockScreen";
                                commandId = 0;
                                ignoreWhomID = "";
                                data = null;
                                memberAPI.TopicPublish(subject, commandId, ignoreWhomID, ref data);
                                Func.SystemLogger(LogStatus.Info, Application.Current, new string[]
                                {
                                    "send Topic App_UnlockScreen"
                                });
                            }
                        }
                        // The delay is in milliseconds, and the default 3600000 is one hour. A
                        // failed TryParse sets the out value to 0, so the default is put back;
                        // without that, Change(0, 0) would run the check again at once. For
                        // example, "600000" gives a check every ten minutes.
                        int IsRemoteDesktopTimeout = 3600000;
                        if (int.TryParse(Func.GetAppGlobalPermanentData("CheckRemoteDesktopTime", "3600000"), out IsRemoteDesktopTimeout) == false)
                        {
                            IsRemoteDesktopTimeout = 3600000;
                        }
                        IsRemoteDesktopTimer.Change(IsRemoteDesktopTimeout, 0);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Debug, Application.Current, new string[]
                        {
                    ex.Message + Environment.NewLine + ex.StackTrace
                        });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, null, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// 判斷是否開啟遠端桌面
        /// </summary>
        private static Boolean CheckRemoteDesktop()
        {
            // Starts as false, so the method reports no remote session when the property read
            // throws.
            Boolean isRemote = false;
            try
            {
                isRemote = System.Windows.Forms.SystemInformation.TerminalServerSession;
            }
            catch (Exception ex1)
            {

            }

            Func.SystemLogger(LogStatus.Info, Application.Current, new string[]
            {
                $"CheckRemoteDesktop isRemoteDesktop={isRemote}"
            });

            return isRemote;
        }

        /// <summary>
        /// Does nothing when memberAPI is null. When logged in, it hides other windows, saves the
        /// TW layout and may ask for confirmation. It then shows a progress dialog and kills the
        /// Apps and TCore processes. When not logged in, it prepares the member API and reconnects
        /// TCore instead.
        /// </summary>
        public void TCLogInOut(bool showWarningMessage = true, int msgCode = -1)
        {
            try
            {
                if (memberAPI != null)
                {
                    Func.SystemLogger(LogStatus.Info, this, new string[] { $"[TCLogInOut] islogined={islogined}" });
                    if (islogined)
                    {
                        try
                        {
                            // Every window except the main window is hidden. Errors are ignored so
                            // the logout can go on.
                            foreach (Window window in Application.Current.Windows)
                            {
                                if (window != Application.Current.MainWindow)
                                {
                                    window.Hide();
                                }
                            }
                        }
                        catch (Exception ex1)
                        {

                        }

                        // For TW with page9 set, it publishes AppManager_Command 7, waits one
                        // second, then saves the "Default" layout. This runs on a new thread that
                        // is joined at once, so the calling thread blocks for at least that
                        // second.
                        if (Common.version_type == Common.VersionType.TW && page9 != null)
                        {
                            Thread th = new Thread(delegate ()
                            {
                                try
                                {
                                    object data = "";
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", 7, "", ref data);
                                    Func.SystemLogger(LogStatus.Info, this, new string[] { $"[TCLogInOut] AppManager_Command {7}" });
                                    System.Threading.Thread.Sleep(1000);
                                    page9.SaveLayout("Default", false);
                                }
                                catch (Exception ex1)
                                {

                                }
                            });
                            th.Start();
                            th.Join();
                        }

                        // The type-3 dialog is a confirmation; only a DialogResult of true goes
                        // on. If CheckMCRunning(false, false) is true nothing more happens.
                        // Otherwise CheckAliveOrderFromTCore must also return true before
                        // processes are killed.
                        if (showWarningMessage)
                        {
                            DialogWindow dialogWindow = new DialogWindow(3, true);
                            try
                            {
                                // The owner is set only when the main window is in use and loaded.
                                // If reading MainWindow throws, the dialog is instead centered,
                                // shown in the taskbar and given its own title.
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                                {
                                    dialogWindow.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex1)
                            {
                                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dialogWindow.ShowInTaskbar = true;
                                // The title is the login window title resource (with App.Name as
                                // its fallback) followed by the culture-specific postfix, so the
                                // ownerless dialog can still be identified.
                                dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                            }

                            dialogWindow.ShowDialog();

                            if (dialogWindow.DialogResult != null)
                            {
                                if (dialogWindow.DialogResult.Value == true)
                                {
                                    if (CheckMCRunning(false, false))
                                    {

                                    }
                                    else if (CheckAliveOrderFromTCore())
                                    {
                                        // The flag is raised before teardown so the default app
                                        // layout is loaded on the next start of the apps.
                                        isFirstLoadDefaultAppLayout = true;

                                        // The type-32 dialog stays non-modal while the processes
                                        // are killed and is closed afterwards. It is neither shown
                                        // nor closed when UseLocalLogin is "1".
                                        DialogWindow dialog = new DialogWindow(32);
                                        try
                                        {
                                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                                            {
                                                dialog.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainWindowPostfix == "4")
                                            {
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception ex1)
                                        {
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                        if (Common.UseLocalLogin != "1")
                                        {
                                            dialog.Show();
                                            dialog.Activate();
                                        }

                                        TCoreAPI.Logger.Debug(nameof(MainContent), $"call KillProcess 25");
                                        // The Apps processes are killed before TCore.
                                        KillProcess("Apps", false, true, false);
                                        TCoreAPI.Logger.Debug(nameof(MainContent), $"call KillProcess 26");
                                        KillProcess("TCore", true, true, false);

                                        if (Common.UseLocalLogin != "1")
                                        {
                                            dialog.Close();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without the warning message, teardown runs at once: there is no
                            // confirmation and no CheckMCRunning or open-order check.
                            isFirstLoadDefaultAppLayout = true;

                            DialogWindow dialog = new DialogWindow(32);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                                {
                                    dialog.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex1)
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            if (Common.UseLocalLogin != "1")
                            {
                                dialog.Show();
                                dialog.Activate();
                            }

                            TCoreAPI.Logger.Debug(nameof(MainContent), $"call KillProcess 27");
                            KillProcess("Apps", false, true, false);
                            TCoreAPI.Logger.Debug(nameof(MainContent), $"call KillProcess 28");
                            KillProcess("TCore", true, true, false);

                            if (Common.UseLocalLogin != "1")
                            {
                                dialog.Close();
                            }
                        }
                    }
                    else
                    {
                        // Not logged in: the member API is prepared before ConnectTCore(true) is
                        // called, which leads back into AfterTCoreConnected once TCore is up.
                        PrepareMemberAPI();
                        ConnectTCore(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Blocks the calling thread until every process running the TCore executable has exited.
        /// Processes are matched by full main-module path against Common.GetTCoreExeFilepath().
        /// Reading MainModule can throw for processes this one cannot inspect; those are skipped.
        /// There is no time limit: each loop ends only when its process has exited.
        /// </summary>
        public static void WaitTCoreExit()
        {
            TCoreAPI.Logger.Debug("WaitTCoreExit", "WaitTCoreExit enter");
            try
            {
                List<System.Diagnostics.Process> list_process = new List<System.Diagnostics.Process>();
                Process[] processes = Process.GetProcesses();
                string tCoreExePath = Common.GetTCoreExeFilepath();
                foreach (Process p in processes)
                {
                    try
                    {
                        if (p.MainModule.FileName == tCoreExePath)
                        {
                            list_process.Add(p);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                foreach (Process p in list_process)
                {
                    do
                    {
                        TCoreAPI.Logger.Debug("WaitTCoreExit", "WaitTCoreExit");
                        // Refresh updates the cached process state before HasExited is checked
                        // again one second later.
                        p.Refresh();
                        System.Threading.Thread.Sleep(1000);
                    }
                    while (!p.HasExited);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            TCoreAPI.Logger.Debug("WaitTCoreExit", "WaitTCoreExit exit");
        }

        /// <summary>
        /// 使用者要重設畫面版面的時候，確認是否已有單據與策略
        /// </summary>
        /// <returns></returns>
        private static bool CheckAliveOrderFromTCore()
        {
            // Returns true to let a layout reset or logout go ahead. With m_MarketingCount above
            // zero, a type-16 dialog shows the count in place of "[count]"; for example, 3 shows
            // "3". Only a DialogResult of false returns false. A null result, a zero count or any
            // exception returns true.
            try
            {
                if (m_MarketingCount > 0)
                {
                    var dialog = new DialogWindow(16, true);
                    try
                    {
                        // The owner is Prop.MainWindow, set when Application.Current.MainWindow is
                        // loaded. On an exception the dialog gets the same ownerless fallback as
                        // in TCLogInOut.
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = Prop.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                    }
                    dialog.text3.Text = dialog.text3.Text.Replace("[count]", MainContent.m_MarketingCount.ToString());
                    dialog.ShowDialog();
                    if (dialog.DialogResult != null)
                    {
                        if (dialog.DialogResult.Value == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return true;
            }
        }

        /// <summary>
        /// Sends the lock time to the member API with command 33. When locking is enabled and a
        /// password is stored, LockMinute (default "10") is sent. When locking is disabled, 0 is
        /// sent. When enabled with no password, nothing is sent. A non-numeric LockMinute makes
        /// int.Parse throw, which is logged, and nothing is sent.
        /// </summary>
        public void DoLock()
        {
            try
            {
                if (Func.GetAppPermanentData("LockEnable", "") == "1")
                {
                    string m = Func.GetAppPermanentData("LockMinute", "10");
                    if (Func.GetAppPermanentData("LockPassword", "") != "")
                    {
                        object dummy = null;
                        memberAPI.DoSomething(33, int.Parse(m), "", ref dummy);
                        Func.SystemLogger(LogStatus.Info, this, new string[] { $"Do App Lock min={m}" });
                    }
                }
                else
                {
                    object dummy = null;
                    memberAPI.DoSomething(33, 0, "", ref dummy);
                    Func.SystemLogger(LogStatus.Info, this, new string[] { $"Do App Lock min={0}" });
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Clears the expiry fields first: empty strings, int.MinValue day counts and false expired
        /// flags. It then asks the member API for "MC_DRM", with 1 as the second argument when
        /// queryServer is true and 0 otherwise. This method only clears the fields and issues the
        /// request; it reads nothing back. CheckMemberExipre reads these fields.
        /// </summary>
        public static void GetMCDRM(bool queryServer = false)
        {
            try
            {
                member_expire = "";
                member_expire_asp = "";
                Logger.Debug(nameof(MainContent), $"7 member_expire={member_expire}");
                Logger.Debug(nameof(MainContent), $"3 member_expire_asp={member_expire_asp}");
                member_left_day = int.MinValue;
                member_left_day_asp = int.MinValue;
                is_member_expired = false;
                is_member_expired_asp = false;

                if (queryServer)
                {
                    object dummy = "";
                    memberAPI.DoSomething(2, 1, "MC_DRM", ref dummy);
                    System.Diagnostics.Trace.WriteLine($"[GetMCDRM] queryServer={queryServer} memberAPI query MC_DRM (2,1) {DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)}");
                }
                else
                {
                    object dummy = "";
                    memberAPI.DoSomething(2, 0, "MC_DRM", ref dummy);
                    System.Diagnostics.Trace.WriteLine($"[GetMCDRM] queryServer={queryServer} memberAPI query MC_DRM (2,0) {DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)}");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Runs on the dispatcher at Normal priority. The expiry reminder appears only when a login
        /// id is set, at least one expiry string is non-empty, at least one expired flag is set and
        /// the reminder has not been shown. The flag is set before the modal window opens, so later
        /// calls skip it. Once that expired branch is reached the method returns without the "not
        /// shown" log.
        /// </summary>
        private void CheckMemberExipre(bool isAsp = false)
        {
            Logger.Debug(nameof(MainContent), $"[CheckMemberExipre] isAsp={isAsp}");
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    if (login_id != "")
                    {
                        if (member_expire != "" || member_expire_asp != "")
                        {
                            if (is_member_expired || is_member_expired_asp)
                            {
                                if (is_already_check_member_exipred == false)
                                {
                                    is_already_check_member_exipred = true;
                                    // For TW the login id is masked with MaskID before it is
                                    // logged; other versions log it as is.
                                    if (Common.IsTW)
                                    {
                                        Logger.Debug(nameof(MainContent), $"[CheckMemberExipre] login_id={TCoreAPI.Util.MaskID(login_id)} member_expire={member_expire} member_left_day={member_left_day} is_member_expired={is_member_expired} member_expire_asp={member_expire_asp} member_left_day_asp={member_left_day_asp} is_member_expired_asp={is_member_expired_asp} ---> 顯示到期提醒 MemberExpireWindow");
                                    }
                                    else
                                    {
                                        Logger.Debug(nameof(MainContent), $"[CheckMemberExipre] login_id={login_id} member_expire={member_expire} member_left_day={member_left_day} is_member_expired={is_member_expired} member_expire_asp={member_expire_asp} member_left_day_asp={member_left_day_asp} is_member_expired_asp={is_member_expired_asp} ---> 顯示到期提醒 MemberExpireWindow");
                                    }
                                    MemberExpireWindow meww = new MemberExpireWindow(login_id, member_expire, member_left_day, member_expire_asp, member_left_day_asp, isAsp);
                                    // The reminder is owned by the main window only when that
                                    // window is in use, visible and loaded; otherwise it is
                                    // ownerless but stays topmost.
                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.Visibility == Visibility.Visible && Application.Current.MainWindow.IsLoaded == true)
                                    {
                                        meww.Owner = Application.Current.MainWindow;
                                    }
                                    meww.Topmost = true;
                                    DialogWindow.list_all_dialogWindow.Add(meww);
                                    meww.ShowDialog();
                                }
                                return;
                            }
                        }
                    }
                    if (Common.IsTW)
                    {
                        Logger.Debug(nameof(MainContent), $"[CheckMemberExipre] login_id={TCoreAPI.Util.MaskID(login_id)} member_expire={member_expire} is_member_expired={is_member_expired} member_expire_asp={member_expire_asp}is_member_expired_asp={is_member_expired_asp} ---> 不顯示到期提醒 MemberExpireWindow");
                    }
                    else
                    {
                        Logger.Debug(nameof(MainContent), $"[CheckMemberExipre] login_id={login_id} member_expire={member_expire} is_member_expired={is_member_expired} member_expire_asp={member_expire_asp} is_member_expired_asp={is_member_expired_asp} ---> 不顯示到期提醒 MemberExpireWindow");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Caches the member API's TradePassword service value in the static field. The trace shows
        /// only "***" or an empty string, never the value.
        /// </summary>
        public static void GetTradePassword()
        {
            try
            {
                if (memberAPI != null)
                {
                    TradePassword = memberAPI.GetGeneralService("TradePassword").ToString();
                    Trace.WriteLine($"TradePassword={(string.IsNullOrEmpty(TradePassword) ? "" : "***")}");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Keeps at most one TradePasswordWindow per broker account in list_TradePasswordWindow. An
        /// open window for the same account makes this return without showing another. forceToShow
        /// skips the TradePassword test. The window is added to the list before it is shown, and
        /// with isShowDialog it blocks the caller until closed.
        /// </summary>
        public static void ShowTradePasswordWindow(string broker_acc, bool forceToShow = false, bool isShowDialog = false)
        {
            try
            {
                if (forceToShow)
                {
                    foreach (TradePasswordWindow window in list_TradePasswordWindow)
                    {
                        if (window.m_broker_account == broker_acc)
                        {
                            return;
                        }
                    }
                    TradePasswordWindow tpw = new TradePasswordWindow();
                    list_TradePasswordWindow.Add(tpw);
                    tpw.m_broker_account = broker_acc;
                    if (isShowDialog)
                    {
                        tpw.ShowDialog();
                    }
                    else
                    {
                        tpw.Show();
                        tpw.Activate();
                    }
                }
                else
                {
                    // This is a substring test. For example, with TradePassword "A123,B456" the
                    // account "123" counts as present and gets no window.
                    if (TradePassword.Contains(broker_acc) == false)
                    {
                        foreach (TradePasswordWindow window in list_TradePasswordWindow)
                        {
                            if (window.m_broker_account == broker_acc)
                            {
                                return;
                            }
                        }
                        TradePasswordWindow tpw = new TradePasswordWindow();
                        list_TradePasswordWindow.Add(tpw);
                        tpw.m_broker_account = broker_acc;
                        if (isShowDialog)
                        {
                            tpw.ShowDialog();
                        }
                        else
                        {
                            tpw.Show();
                            tpw.Activate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Acts only when a login id is set and the service returns a non-empty History_DataPath.
        /// An empty value keeps the previous path. DirectoryInfo resolves a relative path against
        /// the current directory. The full path is stored before AppManager_SetHistoryDataPath is
        /// sent, so receivers can read the new value.
        /// </summary>
        private static void MemberAPI_OnGeneralServiceUpdate()
        {
            try
            {
                if (login_id != "")
                {
                    string tmp = memberAPI.GetGeneralService("History_DataPath").ToString();
                    if (tmp != "")
                    {
                        Func.SystemLogger(LogStatus.Info, Application.Current, new string[] { $"History_DataPath={tmp}" });
                        History_DataPath = new DirectoryInfo(tmp).FullName; ;
                        Func.SendMessage(Application.Current, MessageType.RawBytes, null, "AppManager_SetHistoryDataPath");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
