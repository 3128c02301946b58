/*
 * Shuts the application down from a new thread, using Dispatcher.BeginInvoke(...).Wait() for every
 * window step so that each UI step finishes before the worker continues. For a logged-in user it
 * hides secondary windows, may save the layout, and asks for confirmation, showing the hidden
 * windows again if the close is cancelled. With confirmation on and MC access it may bring a
 * TickDownloader window forward with a notice, and it returns early if CheckMCRunning reports
 * true. Otherwise it sets isClosingSystem, shows a closing dialog, disposes timers, ends apps and
 * TCore through KillProcess, and kills its own process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// needSaveLayout gates the layout save, confirmMsg gates every prompt, killMCApp is passed
        /// to KillProcess for "Apps", and useCoreQuit is passed to KillProcess for "TCore"; the
        /// method returns at once because the work runs on the new thread.
        /// </summary>
        private void CloseSystem(bool needSaveLayout, bool confirmMsg, bool killMCApp, bool useCoreQuit)
        {
            // The worker thread blocks on Wait() and Join() calls, so running it off the UI thread
            // keeps the dispatcher free to run the delegates it waits for.
            new Thread(() =>
            {
                try
                {
                    // Hiding windows, saving the layout and the first confirmation run only for a
                    // logged-in user; the later TickDownloader and CheckMCRunning checks apply
                    // either way.
                    if (islogined)
                    {
                        // Filled on the UI thread and read again there on cancel, so the same
                        // windows are shown again.
                        List<Window> hiddenWindows = new List<Window>();
                        // Every visible window except the main window is hidden; exceptions during
                        // the loop are ignored, so a failure can leave the list with only some of
                        // those windows.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                foreach (Window win in Application.Current.Windows)
                                {
                                    if (win != Application.Current.MainWindow && win.IsVisible)
                                    {
                                        win.Hide();
                                        hiddenWindows.Add(win);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        })).Wait();

                        // With the default "0" the layout save below is allowed; any other value
                        // skips it.
                        string doNotCloseSystemWhenAppRunning = Func.GetAppGlobalPermanentData("DoNotCloseSystemWhenAppRunning", "0", false);
                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "CloseSystem DoNotCloseSystemWhenAppRunning=" + doNotCloseSystemWhenAppRunning);
                        // All four conditions must hold, for example the setting "0", TW version,
                        // needSaveLayout true and page9 loaded; if any one fails, no layout is
                        // saved.
                        if (doNotCloseSystemWhenAppRunning == "0" && Common.version_type == Common.VersionType.TW && needSaveLayout && page9 != null)
                        {
                            // Runs on its own thread and is joined, so the worker waits for the
                            // whole sequence, including both one-second sleeps; any exception
                            // inside is ignored and closing goes on.
                            Thread saveLayoutThread = new Thread(delegate ()
                            {
                                try
                                {
                                    object result = "";
                                    memberAPI.TopicPublish("AppManager_Command", 7, "", ref result);
                                    Func.SystemLogger(Define.LogStatus.INFO, this, "[CloseSystem] AppManager_Command " + (7).ToString());

                                    // The pause comes after the topic publish and before
                                    // page9.SaveLayout, and another follows the save before the
                                    // thread ends.
                                    Thread.Sleep(1000);
                                    page9.SaveLayout("Default", false);

                                    Thread.Sleep(1000);
                                }
                                catch (Exception)
                                {
                                }

                            });
                            saveLayoutThread.Start();
                            saveLayoutThread.Join();
                        }

                        // Set inside the dispatcher delegate and read after Wait() returns, so the
                        // worker sees the value the UI thread wrote.
                        bool cancel_closeSystem = false;
                        if (confirmMsg)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    // The dialog gets the main window as owner only when
                                    // DoNotShowMainWindow is not "1" and the main window is
                                    // loaded.
                                    DialogWindow dw = new DialogWindow(17, true, "", "", true);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1")
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                dw.Owner = Application.Current.MainWindow;
                                            }
                                        }

                                        if (MainWindowPostfix == "4")
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    catch (Exception)
                                    {
                                        // Reached only if setting the owner or start location
                                        // throws; the dialog then gets its own taskbar entry, a
                                        // title built from resources and the culture-specific
                                        // postfix, and a centred position.
                                        dw.ShowInTaskbar = true;
                                        dw.Title = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();

                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    // Closing continues only when the dialog returns true and
                                    // CheckAliveOrderFromTCore also returns true; a false or null
                                    // result, or a failed check, calls GrayWindow(false) and
                                    // cancels.
                                    if (dw.ShowDialog() == true)
                                    {
                                        if (CheckAliveOrderFromTCore())
                                        {

                                        }
                                        else
                                        {
                                            GrayWindow(false);
                                            cancel_closeSystem = true;
                                        }
                                    }
                                    else
                                    {
                                        GrayWindow(false);
                                        cancel_closeSystem = true;
                                    }
                                }
                                catch (Exception dw_ex)
                                {
                                    // If building or showing the dialog throws, the error is
                                    // logged and cancel_closeSystem stays false, so closing goes
                                    // on without confirmation.
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, dw_ex.Message + Environment.NewLine + dw_ex.StackTrace);
                                }
                            })).Wait();
                        }

                        // On cancel, the windows hidden earlier are shown again one by one, each
                        // in its own try, so one failure does not stop the rest.
                        if (cancel_closeSystem)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                foreach (Window win in hiddenWindows)
                                {
                                    try
                                    {
                                        win.Show();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            })).Wait();
                            return;
                        }
                    }

                    // This check runs whether or not a user is logged in.
                    if (confirmMsg)
                    {
                        // The TickDownloader notice applies only to the MCTrader version or when
                        // hasMCPermission is set.
                        if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                        {
                            // Skipped for JALRELOR, whether detected by system name or by version
                            // type, and when DoNotAlertCloseTickDownloader is "1".
                            if (!TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Func.GetAppCommonProperty("DoNotAlertCloseTickDownloader", "0").ToString() != "1")
                            {
                                //for close tickDownloader
                                IntPtr hwnd1 = IntPtr.Zero;
                                // WMI is tried first; if the query or join throws, the catch below
                                // logs it and scans processes directly instead.
                                try
                                {
                                    #region Option 1:WMI
                                    using (var search = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                    using (ManagementObjectCollection sysproc = search.Get())
                                    {
                                        // Joins live processes with WMI rows by id; ProcessId
                                        // comes back as a boxed uint, so it is unboxed to uint
                                        // before the cast to int, because unboxing it directly as
                                        // int would throw.
                                        var results =

                                          from p in Process.GetProcesses()
                                          join mo in sysproc.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
                                          select new
                                          {
                                              Process = p,
                                              FilePath = (string)mo["ExecutablePath"],
                                              CommandLine = (string)mo["CommandLine"],
                                          };

                                        foreach (var r in results)
                                        {
                                            // Only the first process named TickDownloader is
                                            // handled; the loop breaks after it.
                                            if (r.Process.ProcessName == "TickDownloader")
                                            {
                                                MyProcess2 mp2 = new MyProcess2();

                                                keybd_event(0, 0, 0, (IntPtr)0);

                                                // The window of the matched process is shown and
                                                // brought to the foreground, then hwnd1 is replaced
                                                // by a FindWindow lookup on a fixed title, and only
                                                // that lookup decides whether the notice is shown.
                                                hwnd1 = mp2.FindWindowsHandle(r.Process.Id);
                                                Win32.ShowWindow(hwnd1, 5);
                                                Win32.ShowWindow(hwnd1, 1);
                                                Win32.SetForegroundWindow(hwnd1);

                                                hwnd1 = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                                break;
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // The fallback checks each process's main module path instead
                                    // of its name.
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);

                                    #region Option 2: 功能逾時或無效
                                    foreach (Process process in Process.GetProcesses())
                                    {
                                        // MainModule can throw for processes that cannot be
                                        // inspected, so each process has its own try and failures
                                        // skip only that process.
                                        try
                                        {
                                            if (process.MainModule.FileName.Contains("TickDownloader.exe"))
                                            {
                                                MyProcess2 mp2 = new MyProcess2();

                                                keybd_event(0, 0, 0, (IntPtr)0);

                                                hwnd1 = mp2.FindWindowsHandle(process.Id);
                                                Win32.ShowWindow(hwnd1, 5);
                                                Win32.ShowWindow(hwnd1, 1);
                                                Win32.SetForegroundWindow(hwnd1);

                                                hwnd1 = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");

                                                break;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    #endregion
                                }
                                // hwnd1 is non-zero only if the FindWindow lookup found a window;
                                // otherwise no notice is shown.
                                if (hwnd1 != IntPtr.Zero)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            // The dialog is resized, its layout changed and its
                                            // check box shown before display; owner and fallback
                                            // title follow the same rules as the confirmation
                                            // dialog.
                                            DialogWindow dw = new DialogWindow(62, true, "", "", true);
                                            dw.Width = 480;
                                            dw.Height = 300;
                                            dw.stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                                            dw.stackPanel.Margin = new System.Windows.Thickness(0, 0, 0, 10);
                                            dw.text2.FontSize = 28;
                                            dw.checkBox.Visibility = Visibility.Visible;

                                            try
                                            {
                                                if (DoNotShowMainWindow != "1")
                                                {
                                                    if (Application.Current.MainWindow.IsLoaded)
                                                    {
                                                        dw.Owner = Application.Current.MainWindow;
                                                    }
                                                }

                                                if (MainWindowPostfix == "4")
                                                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                            catch (Exception)
                                            {
                                                dw.ShowInTaskbar = true;
                                                dw.Title = (Func.GetResource("APPM.k99018", Func.GetResource("App.Name", "").ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();

                                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }

                                            // Accepting the notice brings the window found earlier
                                            // to the foreground again; the result does not affect
                                            // whether closing continues.
                                            if (dw.ShowDialog() == true)
                                            {
                                                if (hwnd1 != IntPtr.Zero)
                                                    SetForegroundWindow(hwnd1);
                                            }
                                        }
                                        catch (Exception dw_ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FAIL, this, dw_ex.Message + Environment.NewLine + dw_ex.StackTrace);
                                        }
                                    })).Wait();
                                }
                            }
                        }

                        // With a non-empty login_id and CheckMCRunning returning true, the method
                        // returns here; unlike the cancel path above, windows hidden earlier are
                        // not shown again.
                        if (login_id != "" && CheckMCRunning(false, false))
                        {
                            return;
                        }
                    }

                    // Set before any teardown starts.
                    isClosingSystem = true;

                    // Assigned on the UI thread inside the delegate below and read later by the
                    // delegate that closes it.
                    DialogWindow closing_dialog = null;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            try
                            {
                                // The login window is disabled while closing.
                                if (loginWin != null)
                                    loginWin.IsEnabled = false;

                                // The owner is the main window when DoNotShowMainWindow is not "1"
                                // and the main window exists and is loaded; otherwise it is the
                                // login window if that is visible.
                                closing_dialog = new DialogWindow(32, false, "", "", true);

                                if (DoNotShowMainWindow != "1")
                                {
                                    if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                                    {
                                        closing_dialog.Owner = Application.Current.MainWindow;
                                    }
                                }
                                else
                                {
                                    if (loginWin != null && loginWin.IsVisible)
                                    {
                                        closing_dialog.Owner = loginWin;
                                    }
                                }

                                if (MainWindowPostfix == "4")
                                    closing_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception)
                            {
                                // If setup throws, the login window is tried as owner again on its
                                // own, and the dialog is centred.
                                try
                                {
                                    if (loginWin != null && loginWin.IsVisible)
                                    {
                                        closing_dialog.Owner = loginWin;
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                closing_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            // With UseLocalLogin set to "1" the closing dialog is created but
                            // never shown.
                            if (Common.UseLocalLogin != "1")
                            {
                                closing_dialog.Show();
                                closing_dialog.Activate();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();

                    // The two timers are disposed only when they exist, before any process is
                    // stopped.
                    if (appIdListTimer != null)
                        appIdListTimer.Dispose();

                    if (updateTimer != null)
                        updateTimer.Dispose();

                    // The && stops at the first false result: TCore is stopped only if stopping
                    // Apps returned true, and the steps below run only if both returned true;
                    // otherwise the thread ends with isClosingSystem still set and the closing
                    // dialog still open.
                    TCoreAPI.Logger.Debug("MainContent", "call KillProcess 41");
                    /* close apps and tCore */
                    if (KillProcess("Apps", false, killMCApp, false) && KillProcess("TCore", useCoreQuit, true, false))
                    {
                        // The notify icon is disposed before the process is killed below.
                        if (m_notifyIcon != null)
                            m_notifyIcon.Dispose();

                        if (Common.UseLocalLogin != "1")
                        {
                            // The close is queued without Wait(), so the worker goes on to the
                            // steps below at once.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                if (closing_dialog != null)
                                {
                                    closing_dialog.Close();
                                }
                            }));
                        }

                        try
                        {
                            // The mouse hook is removed only when EnableMouseHook is "1"; a
                            // failure here is logged and does not stop the shutdown.
                            if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                            {
                                MouseHook.UnSetMouseHook();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        Common.KillAppManagerDetector();
                        // Killing the current process ends it at once, so nothing after this line
                        // runs.
                        Process.GetCurrentProcess().Kill();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception that escapes the steps above is logged here, and the thread
                    // ends without killing the process.
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }
    }
}
