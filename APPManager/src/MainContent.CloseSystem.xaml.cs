/*
 * Shuts down the whole application from a worker thread, and offers process scans used around that
 * shutdown. CloseSystem starts a worker that runs the steps in order. For a logged-in session it
 * hides secondary windows, may save the layout and asks for confirmation on the UI thread through
 * blocking dispatcher calls. It then checks for a running TickDownloader and charting apps, shows
 * a closing notice, stops the apps and TCore through KillProcess, and kills its own process.
 * CheckMCRunning, CheckAppRunning and CheckProcess each join a WMI Win32_Process query with
 * Process.GetProcesses on process id, and fall back to reading each Process.MainModule path when
 * that scan throws. The isClosingSystem field is raised before processes are stopped and lowered
 * again only when stopping fails.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using WebModules;
using Action = System.Action;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using System.Management;
using System.Runtime.Remoting.Contexts;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Returns at once, because all work runs on a new foreground thread; the calling thread is
        /// not held while the worker waits on dialogs through Dispatcher.BeginInvoke(...).Wait().
        /// useCoreQuit goes to the TCore KillProcess call and killMCApp to the apps call.
        /// confirmMsg gates every prompt and needSaveLayout gates the layout save. The process
        /// exits only when both KillProcess calls return true.
        /// </summary>
        public void CloseSystem(bool useCoreQuit = false, bool confirmMsg = true, bool killMCApp = true, bool needSaveLayout = true)
        {
            // On TW builds the login id is masked by TCoreAPI.Util.MaskID before it is logged; on
            // other builds it is logged as is.
            if (Common.IsTW)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem useCoreQuit=" + useCoreQuit + " confirmMsg=" + confirmMsg + " killMCApp=" + killMCApp + " login_id=" + TCoreAPI.Util.MaskID(login_id) + " islogined=" + islogined);
            }
            else
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem useCoreQuit=" + useCoreQuit + " confirmMsg=" + confirmMsg + " killMCApp=" + killMCApp + " login_id=" + login_id + " islogined=" + islogined);

            new Thread(() =>
            {
                try
                {
                    // Hiding, the layout save and the first confirmation happen only for a
                    // logged-in session. When not logged in, control goes straight to the
                    // TickDownloader and charting checks below.
                    if (islogined)
                    {
                        //hide all windows (except the mainwindow)
                        //block close event, but not really close window
                        System.Collections.Generic.List<Window> hiddenWindows = new System.Collections.Generic.List<Window>();
                        // Window enumeration must run on the UI thread. Wait() blocks the worker
                        // until the windows have been hidden and recorded in hiddenWindows, which
                        // the cancel path below reads.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Other visible windows are hidden rather than closed so that a
                                // cancel can show them again.
                                foreach (Window window in Application.Current.Windows)
                                {
                                    // The main window is left as is, and only windows visible
                                    // right now are hidden, so a cancel shows again exactly those
                                    // windows.
                                    if (window != Application.Current.MainWindow && window.IsVisible)
                                    {
                                        window.Hide();
                                        hiddenWindows.Add(window);
                                    }
                                }
                            }
                            catch (Exception) { }
                        })).Wait();

                        // The flag is read with default "0"; any other value skips the layout save
                        // below but changes nothing else in the close.
                        string DoNotCloseSystemWhenAppRunning = Func.GetAppGlobalPermanentData("DoNotCloseSystemWhenAppRunning", "0", false);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "CloseSystem DoNotCloseSystemWhenAppRunning=" + DoNotCloseSystemWhenAppRunning);

                        // The layout is saved only when the flag is "0", the build is TW,
                        // needSaveLayout is true and page9 exists; the brace-less if binds to this
                        // condition.
                        if (DoNotCloseSystemWhenAppRunning == "0" && Common.version_type == Common.VersionType.TW && needSaveLayout)
                            if (page9 != null)
                            {
                                // The publish and save run on a separate thread that the worker
                                // joins right away, so the close waits until both finish.
                                // Exceptions there are swallowed and never stop the close.
                                Thread btnthread = new Thread(() =>
                                {
                                    try
                                    {
                                        //通知其他平台
                                        memberAPI.TopicPublish("AppManager_Command", 7, "", "");
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseSystem] AppManager_Command " + 7);

                                        // The one-second pauses separate publishing command 7 from
                                        // saving the "Default" layout, and hold the worker one
                                        // more second after the save before the prompt appears.
                                        Thread.Sleep(1000);

                                        page9.SaveLayout("Default");

                                        Thread.Sleep(1000);

                                    }
                                    catch (Exception) { }
                                });

                                btnthread.Start();
                                btnthread.Join();
                            }


                        // Written on the UI thread inside the dialog callback and read after
                        // Wait() returns, so the value is final when it is checked.
                        bool cancelCloseSystem = false;
                        if (confirmMsg)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    // On ownership and placement, the main window owns the dialog
                                    // only when DoNotShowMainWindow is not "1" and the main window
                                    // is loaded. If setting this throws, the dialog instead shows
                                    // in the taskbar, centred, with a title built from resources
                                    // and the culture postfix. The same pattern repeats for each
                                    // dialog in this file.
                                    DialogWindow dialog = new DialogWindow(17, true, "", "", true);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1")
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                dialog.Owner = Application.Current.MainWindow;
                                            }
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dialog.ShowInTaskbar = true;
                                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }

                                    dialog.ShowDialog();
                                    // The close goes on only when the user confirms and
                                    // CheckAliveOrderFromTCore() returns true. A refusal, a dialog
                                    // closed with no result, or a false check calls
                                    // GrayWindow(false) and marks the close as cancelled. An
                                    // exception in this callback is logged and leaves
                                    // cancelCloseSystem false, so the close proceeds.
                                    if (dialog.DialogResult.HasValue)
                                    {
                                        if (dialog.DialogResult.Value == true)
                                        {
                                            if (CheckAliveOrderFromTCore())
                                            {
                                                //TCore already disconnected,so don't ask
                                            }
                                            else
                                            {
                                                GrayWindow(false);
                                                cancelCloseSystem = true;
                                            }
                                        }
                                        else
                                        {
                                            GrayWindow(false);
                                            cancelCloseSystem = true;
                                        }
                                    }
                                    else
                                    {
                                        GrayWindow(false);
                                        cancelCloseSystem = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })).Wait();
                        }

                        // On cancel, the hidden windows are shown again on the UI thread before
                        // the worker returns; nothing has been disposed or stopped at this point.
                        if (cancelCloseSystem)
                        {
                            //back to main window
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                foreach (Window window in hiddenWindows)
                                {
                                    try { window.Show(); } catch (Exception) { }
                                }
                            })).Wait();
                            return;
                        }
                    }

                    // This block runs whatever the login state, as long as confirmMsg is true.
                    // With confirmMsg false, the close skips both the TickDownloader notice and
                    // the charting check.
                    if (confirmMsg)
                    {
                        {
                            // The TickDownloader check applies only to charting-enabled builds and
                            // is skipped for JALRELOR or when the DoNotAlertCloseTickDownloader
                            // property is "1".
                            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                            { 
                                //WinFormHost.GetWindowsHandle() cant find TickDownloader.exe
                                if (!TCSystemName.StartsWith("JALRELOR")
                                    && Common.version_type != Common.VersionType.JALRELOR
                                    && Func.GetAppCommonProperty("DoNotAlertCloseTickDownloader", "0").ToString() != "1"
                                )
                                {
                                    // ptr ends up holding the result of the FindWindow title
                                    // lookup, not the handle from FindWindowsHandle. The notice
                                    // below therefore appears only when a top-level window with
                                    // that exact title exists.
                                    IntPtr ptr = IntPtr.Zero;
                                    try
                                    {
                                        // Win32_Process supplies the executable path and command
                                        // line, and the join on process id pairs each row with its
                                        // Process object. ProcessId arrives boxed as a uint, so it
                                        // must be unboxed to uint before the int conversion.
                                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                        using (ManagementObjectCollection moc = searcher.Get())
                                        { 
                                            foreach (var item in from p in Process.GetProcesses()
                                                                 join mo in moc.Cast<ManagementObject>()
                                                                 on p.Id equals (int)(uint)mo["ProcessId"]
                                                                 select new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] })
                                            {
                                                // At the first process named TickDownloader, its
                                                // window is found through MyProcess2, shown,
                                                // restored and brought to the front, and the loop
                                                // stops.
                                                if (item.Process.ProcessName == "TickDownloader")
                                                {
                                                    MyProcess2 myProcess = new MyProcess2();
                                                    keybd_event(0, 0, 0, 0);
                                                    ptr = myProcess.FindWindowsHandle(item.Process.Id);
                                                    Win32.ShowWindow(ptr, (int)Win32.WindowShowStyle.Show);
                                                    Win32.ShowWindow(ptr, (int)Win32.WindowShowStyle.ShowNormal);
                                                    Win32.SetForegroundWindow(ptr);

                                                    // The fixed title is looked up on its own; a zero
                                                    // result leaves ptr at zero and skips the notice.
                                                    ptr = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // This fallback runs when the WMI scan throws, and checks
                                        // each process's MainModule path instead. Processes whose
                                        // module cannot be read throw and are skipped by the inner
                                        // catch.
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

                                        foreach (var item in System.Diagnostics.Process.GetProcesses())
                                        {
                                            try
                                            {
                                                if (item.MainModule.FileName.Contains(@"TickDownloader.exe"))
                                                {
                                                    MyProcess2 myProcess = new MyProcess2();
                                                    keybd_event(0, 0, 0, 0);
                                                    ptr = myProcess.FindWindowsHandle(item.Id);
                                                    Win32.ShowWindow(ptr, (int)Win32.WindowShowStyle.Show);
                                                    Win32.ShowWindow(ptr, (int)Win32.WindowShowStyle.ShowNormal);
                                                    Win32.SetForegroundWindow(ptr);

                                                    ptr = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                                    break;
                                                }
                                            }
                                            catch (Exception) { }
                                        }
                                    }

                                    // The notice is shown on the UI thread and the worker waits
                                    // for it. Its answer only decides whether the found window is
                                    // brought to the front again; the close continues either way.
                                    if (ptr != IntPtr.Zero)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                // This notice is resized to 480 by 300, its text
                                                // panel is left-aligned with a bottom margin, the
                                                // second text is enlarged, and its check box is
                                                // shown.
                                                DialogWindow dialog = new DialogWindow(62, true, "", "", true);
                                                dialog.Width = 480;
                                                dialog.Height = 300;
                                                dialog.stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                                                dialog.stackPanel.Margin = new Thickness(0, 0, 0, 10);
                                                dialog.text2.FontSize = 28;
                                                dialog.checkBox.Visibility = Visibility.Visible;

                                                try
                                                {
                                                    if (DoNotShowMainWindow != "1")
                                                    {
                                                        if (Application.Current.MainWindow.IsLoaded)
                                                        {
                                                            dialog.Owner = Application.Current.MainWindow;
                                                        }
                                                    }
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    dialog.ShowInTaskbar = true;
                                                    dialog.Title = Func.GetResource("APPM.k99018", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }

                                                dialog.ShowDialog();
                                                if (dialog.DialogResult.HasValue)
                                                {
                                                    if (dialog.DialogResult.Value == true)
                                                    {
                                                        if (ptr != IntPtr.Zero)
                                                        {
                                                            //bring window to foreground
                                                            MainContent.SetForegroundWindow(ptr);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        })).Wait();
                                    }
                                }
                            }

                            // A non-empty login_id together with a charting app that
                            // CheckMCRunning reports as blocking ends the worker here, before
                            // isClosingSystem is set and before anything is disposed. With an
                            // empty login_id, CheckMCRunning is not called at all.
                            if (login_id != "" && CheckMCRunning())
                            {
                                //back to main window
                                return;
                            }
                        }
                    }

                    // Raised before the timers and processes are stopped; it is cleared again only
                    // in the failure branch below.
                    isClosingSystem = true;

                    // Assigned on the UI thread inside the callback and read later by the success
                    // and failure callbacks; it stays null if construction throws.
                    DialogWindow closing_dialog = null;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            try
                            {
                                // The login window stays disabled while closing and is re-enabled
                                // only if stopping the processes fails.
                                if (loginWin != null)
                                    loginWin.IsEnabled = false;

                                closing_dialog = new DialogWindow(32, false, "", "", true);
                                // The closing notice is owned by the main window when that window
                                // is shown and loaded. When DoNotShowMainWindow is "1", a visible
                                // login window owns it instead.
                                if (DoNotShowMainWindow != "1")
                                {
                                    if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                                    {
                                        closing_dialog.Owner = Application.Current.MainWindow;
                                    }
                                }
                                else if (loginWin != null)
                                {
                                    if (loginWin.IsVisible)
                                        closing_dialog.Owner = loginWin;
                                }

                                if (MainWindowPostfix == "4")
                                {
                                    closing_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                // If ownership setup throws, the login window is tried again as
                                // owner and the notice is centred on screen.
                                try
                                {
                                    if (loginWin != null)
                                    {
                                        if (loginWin.IsVisible)
                                            closing_dialog.Owner = loginWin;
                                    }
                                }
                                catch (Exception) { }
                                closing_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            // With UseLocalLogin "1", the notice is built but never shown, and the
                            // success path below also skips closing it.
                            if (Common.UseLocalLogin != "1")
                            {
                                closing_dialog.Show();
                                closing_dialog.Activate();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();

                    // Both timers are disposed before any process is stopped, and disposed timers
                    // no longer fire.
                    if (appIdListTimer != null)
                        appIdListTimer.Dispose();

                    if (updateTimer != null)
                        updateTimer.Dispose();

                    // Example: if KillProcess("Apps", false, killMCApp, false) returns false, the
                    // TCore call is never made and the else branch runs.
                    TCoreAPI.Logger.Debug("MainContent", "call KillProcess 41");
                    // The && short-circuits, so TCore is stopped only if stopping the apps
                    // returned true. If either call returns false, the process stays alive,
                    // isClosingSystem is cleared and the closing notice is closed.
                    if (KillProcess("Apps", false, killMCApp, false) && KillProcess("TCore", useCoreQuit))
                    {
                        // The tray icon is disposed on the success path only, before the process
                        // ends.
                        if (m_notifyIcon != null)
                            m_notifyIcon.Dispose();

                        if (Common.UseLocalLogin != "1")
                        {
                            // This Close is queued without Wait(), so the worker may reach the
                            // process kill below before the callback runs.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                if (closing_dialog != null)
                                    closing_dialog.Close();
                            }));
                        }

                        //kill AppManager
                        try
                        {
                            // The mouse hook is removed only when EnableMouseHook is "1"; a
                            // failure is logged and does not stop the exit.
                            if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                                MouseHook.UnSetMouseHook();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        // The detector is stopped first, then the current process is killed.
                        // Process.Kill ends it at once without the normal WPF shutdown sequence.
                        Common.KillAppManagerDetector();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                    else
                    {
                        // On the failure path the flag is lowered. The closing notice is closed
                        // and the login window re-enabled on the UI thread, queued without
                        // waiting.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "CloseSystem KillProcess failed");
                        isClosingSystem = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (closing_dialog != null)
                                    closing_dialog.Close();
                                if (loginWin != null)
                                    loginWin.IsEnabled = true;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception ends the worker after logging, with whatever state it
                    // had reached; the process keeps running.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Returns true when the caller must not go on because a charting app is still running.
        /// Builds that are neither JALRELOR nor charting-enabled always get false, because the
        /// framework ends those apps itself.
        /// </summary>
        public static bool CheckMCRunning(bool bUpdateSystem = false, bool bChangeLang = false)
        {
            // Both flags matter only for JALRELOR builds; the charting-permission path below
            // ignores them.
            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckMCRunning] start bUpdateSystem=" + bUpdateSystem + " bChangeLang=" + bChangeLang);

            //let MT's framework MT_CoreProxy to kill MC itself
            if (!TCSystemName.StartsWith("JALRELOR")
                && Common.version_type != Common.VersionType.JALRELOR
                && Common.version_type != Common.VersionType.MCTrader
                && !Common.hasMCPermission
            )
            {
                // Early exit before any process scan, so these builds pay no WMI query cost.
                return false;
            }

            // ret changes only in the non-JALRELOR dialog path. Every other path returns an
            // explicit value or this default false, including when anything throws.
            bool ret = false;
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckMCRunning] mc_root32=" + Common.mc_root32 + " mc_root64=" + Common.mc_root64 );

                // mc_app_exist becomes true for any process that has one of the four charting
                // names and a path under either configured root. tcore_exe_count counts processes
                // named TCore or TCore64 wherever they are installed.
                bool mc_app_exist = false;
                int tcore_exe_count = 0;
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    { 
                        foreach (var item in from p in Process.GetProcesses()
                                             join mo in moc.Cast<ManagementObject>()
                                             on p.Id equals (int)(uint)mo["ProcessId"]
                                             select new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] })
                        {
                            try
                            {
                                //TradingSupport can be anywhere
                                if (Common.mc_root32 != "" && item.Path != null && item.Path.StartsWith(Common.mc_root32))
                                {
                                    if (item.Process.ProcessName == "MultiCharts" || item.Process.ProcessName == "MultiCharts64" || item.Process.ProcessName == "MCPortfolio" || item.Process.ProcessName == "QuoteManager")
                                    {
                                        mc_app_exist = true;
                                    }
                                }

                                if (Common.mc_root64 != "" && item.Path != null && item.Path.StartsWith(Common.mc_root64))
                                {
                                    if (item.Process.ProcessName == "MultiCharts" || item.Process.ProcessName == "MultiCharts64" || item.Process.ProcessName == "MCPortfolio" || item.Process.ProcessName == "QuoteManager")
                                    {
                                        mc_app_exist = true;
                                    }
                                }

                                if (item.Process.ProcessName == "TCore" || item.Process.ProcessName == "TCore64")
                                {
                                    Trace.WriteLine("[CheckMCRunning] found TCore.exe Path=" + item.Path);
                                    tcore_exe_count++;
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                    // This fallback scans MainModule paths. Processes that deny access throw
                    // inside the per-process try and are left out of both results.
                    foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
                    {
                        try
                        {
                            //TradingSupport can be anywhere
                            if (Common.mc_root32 != "" && process.MainModule.FileName.StartsWith(Common.mc_root32))
                            {
                                if (process.ProcessName == "MultiCharts" || process.ProcessName == "MultiCharts64" || process.ProcessName == "MCPortfolio" || process.ProcessName == "QuoteManager")
                                {
                                    mc_app_exist = true;
                                }
                            }

                            if (Common.mc_root64 != "" && process.MainModule.FileName.StartsWith(Common.mc_root64))
                            {
                                if (process.ProcessName == "MultiCharts" || process.ProcessName == "MultiCharts64" || process.ProcessName == "MCPortfolio" || process.ProcessName == "QuoteManager")
                                {
                                    mc_app_exist = true;
                                }
                            }

                            if (process.ProcessName == "TCore" || process.ProcessName == "TCore64")
                            {
                                Trace.WriteLine("[CheckMCRunning] found TCore.exe Path=" + process.MainModule.FileName);
                                tcore_exe_count++;
                            }
                        }
                        catch (Exception) { }
                    }
                }
                Trace.WriteLine("[CheckMCRunning] mc_app_exist=" + mc_app_exist);
                Trace.WriteLine("[CheckMCRunning] tcore_exe_count=" + tcore_exe_count);

                if (mc_app_exist)
                {
                    // For JALRELOR, running charting apps block only an update or language change,
                    // after a notice the user can only dismiss. A plain close returns false.
                    if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        //ask to restart system
                        if (bUpdateSystem || bChangeLang)
                        {
                            // The caller's thread waits until the notice closes; the dialog result
                            // is not read, and the method returns true afterwards.
                            self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                DialogWindow dialog = new DialogWindow(108, true, "", "", true);
                                // For a language change, the third text line is replaced from
                                // resources, with a built-in fallback string when the key is
                                // missing.
                                if (bChangeLang)
                                {
                                    dialog.text3.Text = Func.GetResource("APPM.k99087", "Multichart 仍在運行中，請關閉後再執行重新啟動").ToString();
                                }

                                try
                                {
                                    if (DoNotShowMainWindow != "1")
                                    {
                                        if (Application.Current.MainWindow.IsLoaded)
                                        {
                                            dialog.Owner = Application.Current.MainWindow;
                                        }
                                    }
                                    if (MainWindowPostfix == "4")
                                    {
                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dialog.ShowInTaskbar = true;
                                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                }

                                dialog.ShowDialog();
                            })).Wait();

                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        // Only fewer than two TCore processes lead to a prompt. Example: one
                        // charting process and one TCore give a count of 1, so the user is asked.
                        // With two TCore processes running, no dialog appears and ret stays false.
                        if (mc_app_exist && tcore_exe_count < 2)
                        {
                            self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                DialogWindow dialog = new DialogWindow(42, true, "", "", true);
                                try
                                {
                                    if (DoNotShowMainWindow != "1")
                                    {
                                        if (Application.Current.MainWindow.IsLoaded)
                                        {
                                            dialog.Owner = Application.Current.MainWindow;
                                        }
                                    }

                                    if (MainWindowPostfix == "4")
                                    {
                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dialog.ShowInTaskbar = true;
                                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                }

                                dialog.ShowDialog();
                                // Confirming sets false so the caller continues, and declining
                                // sets true so the caller stops. A dialog closed with no result
                                // keeps false. The value is written on the UI thread and read
                                // after Wait() returns.
                                if (dialog.DialogResult.HasValue)
                                {
                                    if (dialog.DialogResult.Value == true)
                                    {
                                        ret = false;
                                    }
                                    else
                                    {
                                        ret = true;
                                    }
                                }
                            })).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, the current ret is returned; it is false unless the dialog had
                // already set it.
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Returns true as soon as a process under AppGlobalRootPath + "AppFiles" has a window
        /// handle from MyProcess2.FindWindowsHandle. Processes whose path contains exclude_appid
        /// are ignored, and a null or empty exclude_appid excludes nothing. Processes with no
        /// window found do not count, so background-only apps give false.
        /// </summary>
        private static bool CheckAppRunning(string exclude_appid)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckAppRunning] exclude_appid=" + exclude_appid);

            bool ret = false;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection moc = searcher.Get())
                { 
                    foreach (var item in from p in Process.GetProcesses()
                                         join mo in moc.Cast<ManagementObject>()
                                         on p.Id equals (int)(uint)mo["ProcessId"]
                                         select new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] })
                    {
                        try
                        {
                            // A null Path throws here, and the per-item catch skips that process.
                            if (item.Path.StartsWith(Prop.AppGlobalRootPath + "AppFiles"))
                            {
                                {
                                    // Matching is a plain substring test. Example: with
                                    // exclude_appid "A1", any path containing A1 is skipped,
                                    // whether in a folder name, a file name or a longer id such as
                                    // A12.
                                    if (!string.IsNullOrEmpty(exclude_appid) && item.Path.Contains(exclude_appid))
                                    {
                                        continue;
                                    }

                                    bool Isinvisible = false;
                                    MyProcess2 myProcess = new MyProcess2();
                                    IntPtr ptr = IntPtr.Zero;
                                    if (myProcess.FindWindowsHandle(item.Process.Id) == IntPtr.Zero)
                                    {
                                        Isinvisible = true;
                                    }

                                    if (!Isinvisible)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckAppRunning] 1 item.Path=" + item.Path + " item.Process.Id=" + item.Process.Id);
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
                {
                    try
                    {
                        // The fallback also requires one of the four charting process names, which
                        // the WMI scan does not. Paths come from MainModule, and unreadable ones
                        // are skipped.
                        if (process.MainModule.FileName.StartsWith(Prop.AppGlobalRootPath + "AppFiles"))
                        {
                            if (process.ProcessName == "MultiCharts" || process.ProcessName == "MultiCharts64" || process.ProcessName == "MCPortfolio" || process.ProcessName == "QuoteManager")
                            {
                                {
                                    if (!string.IsNullOrEmpty(exclude_appid) && process.MainModule.FileName.Contains(exclude_appid))
                                    {
                                        continue;
                                    }

                                    bool Isinvisible = false;
                                    MyProcess2 myProcess = new MyProcess2();
                                    IntPtr ptr = IntPtr.Zero;
                                    if (myProcess.FindWindowsHandle(process.Id) == IntPtr.Zero)
                                    {
                                        Isinvisible = true;
                                    }

                                    if (!Isinvisible)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckAppRunning] 1 p.MainModule.FileName=" + process.MainModule.FileName);
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            // Logged on every path, including after the fallback scan.
            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckAppRunning] ret=" + ret);
            return ret;
        }

        /// <summary>
        /// Returns at the first match. "Apps" matches any executable under AppRootPath +
        /// "AppFiles". "TCore" matches process names starting with TCore, TCore64 included, whose
        /// executable lies in the TCore folder. Any other name matches by name prefix with a path
        /// under AppRootPath. Returns false when nothing matches or when resolving the TCore folder
        /// throws.
        /// </summary>
        public static bool CheckProcess(string name)
        {
            try
            {
                // DirectoryInfo on the TCore executable path makes Parent the folder that holds
                // it; for example, a path ending in \Bin\TCore.exe gives a root ending in \Bin.
                // This runs for every name, so a failure here returns false even for "Apps".
                DirectoryInfo di = new DirectoryInfo(Common.GetTCoreExeFilepath());
                string tcore_root = di.Parent.FullName;

                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    { 
                        foreach (var item in from p in Process.GetProcesses()
                                             join mo in moc.Cast<ManagementObject>()
                                             on p.Id equals (int)(uint)mo["ProcessId"]
                                             select new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] })
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    // Null paths are rejected explicitly; any other per-process
                                    // exception is swallowed by the inner catch and the scan
                                    // continues.
                                    if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                    {
                                        return true;
                                    }
                                }
                                else if (name == "TCore") {
                                    if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(tcore_root))
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    // The name test is a case-sensitive prefix. Example: name
                                    // "Quote" matches a process named QuoteManager whose path lies
                                    // under AppRootPath.
                                    if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(Prop.AppRootPath))
                                    {
                                        return true;
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                    // This fallback runs when the WMI scan throws. It applies the same three rules
                    // to MainModule paths, skipping processes whose module cannot be read.
                    foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
                    {
                        try
                        {
                            if (name == "Apps")
                            {
                                if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                {
                                    return true;
                                }
                            }
                            else if (name == "TCore")
                            {
                                if (process.ProcessName.StartsWith(name) && process.MainModule.FileName.StartsWith(tcore_root))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (process.ProcessName.StartsWith(name) && process.MainModule.FileName.StartsWith(Prop.AppRootPath))
                                {
                                    return true;
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                // Reached when neither scan found a match.
                return false;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }
    }
}
