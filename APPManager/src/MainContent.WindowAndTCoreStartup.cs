/*
 * Keeps the main window placed and sized, and runs the connect, watch and restart cycle for the
 * TCore service process. RestoreWindowPosition moves the window back to its saved spot, pulled
 * inside the working area; the thumb handlers resize it from either side and save the size once a
 * drag ends. ConnectTCore connects on a background STA thread, waits for the update-check flag,
 * finds the TCore process and watches for its exit, then hands the return code to the UI thread,
 * which retries, shuts down or calls AfterTCoreConnected. When TCore exits, tcore_process_Exited
 * may raise an alert and closes Apps, and ReStartAppManager closes Apps, TCore, the mouse hook and
 * the detector before it relaunches and ends its own process. SendBrokerListUrlDomain and
 * GetVersionType publish the pass code and broker domain and fill Common.version_type, which later
 * checks read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.IO;
using I4Framework;
using TCoreAPI;
using System.Threading;
using System.Diagnostics;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// 還原主視窗位置
        /// </summary>
        static void RestoreWindowPosition()
        {
            try
            {
                // Position is restored only in windowed mode; when FullScreen is anything other
                // than "0" the window is left as it is. Each axis is handled on its own, so a
                // saved X can be kept while a saved Y is pulled back inside the working area, or
                // the other way round.
                if (Func.GetAppPermanentData("FullScreen", "0").ToString() == "0")
                {
                    // Both coordinates default to -1 when never saved. A stored value that is not
                    // a number makes double.Parse throw, and the catch below logs it and leaves
                    // the window where it is.
                    double winx = double.Parse(Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double winy = double.Parse(Func.GetAppPermanentData("WindowPositionY", "-1").ToString());
                    Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[RestoreWindowPosition] x=" + winx.ToString() + " y=" + winy.ToString() + " workingArea_left=" + Common.workingArea_left.ToString() + " workingArea_right=" + Common.workingArea_right.ToString() });
                    // The -1 pair marks "no saved position". If only one coordinate is -1, the
                    // code takes the else branch and clamps that -1 like any other value.
                    if (winx == -1 && winy == -1)
                    {
                        // The window is centred horizontally and its top is put 200 units above
                        // the vertical centre of the primary screen, with a 1-unit dark grey
                        // border.
                        Prop.MainWindow.Top = (SystemParameters.PrimaryScreenHeight / 2) - 200;
                        Prop.MainWindow.Left = (SystemParameters.PrimaryScreenWidth / 2) - (Prop.MainWindow.Width / 2);
                        Prop.MainWindow.BorderThickness = new System.Windows.Thickness(1);
                        Prop.MainWindow.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                    }
                    else
                    {
                        // The saved X is used as it is only when the whole window width, from winx
                        // to winx + ActualWidth, fits between the working-area edges.
                        if(winx >= Common.workingArea_left && (winx + Application.Current.MainWindow.ActualWidth) <= Common.workingArea_right)
                        {
                            Application.Current.MainWindow.Left = winx;
                            Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[RestoreWindowPosition] 1 x=" + winx.ToString() });
                        }
                        else
                        {
                            // A window off the left edge snaps to the left edge; one past the
                            // right edge is moved back so its right side touches it. Example: left
                            // 0, right 1920, ActualWidth 800, winx 1500 gives 2300 > 1920, so winx
                            // becomes 1920 - 800 = 1120.
                            if(winx < Common.workingArea_left)
                            {
                                winx = Common.workingArea_left;
                            }
                            else if((winx + Application.Current.MainWindow.ActualWidth) > Common.workingArea_right)
                            {
                                winx = Common.workingArea_right - Application.Current.MainWindow.ActualWidth;
                            }
                            Application.Current.MainWindow.Left = winx;
                            Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[RestoreWindowPosition] 2 x=" + winx.ToString() });
                        }
                        // The same fit-or-clamp rule on the vertical axis, using the working-area
                        // top and bottom and ActualHeight.
                        if (winy >= Common.workingArea_top && (winy + Application.Current.MainWindow.ActualHeight) <= Common.workingArea_bottom)
                        {
                            Application.Current.MainWindow.Top = winy;
                            Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[RestoreWindowPosition] 1 y=" + winy.ToString() });
                        }
                        else
                        {
                            if (winy < Common.workingArea_top)
                            {
                                winy = Common.workingArea_top;
                            }
                            else if ((winy + Application.Current.MainWindow.ActualHeight) > Common.workingArea_bottom)
                            {
                                winy = Common.workingArea_bottom - Application.Current.MainWindow.ActualHeight;
                            }
                            Application.Current.MainWindow.Top = winy;
                            Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[RestoreWindowPosition] 2 y=" + winy.ToString() });
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or placing is logged, and the window keeps
                // whatever position it had.
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The size is saved once, when the user lets go of a resize thumb, not on each drag step.
        /// </summary>
        private static void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveWindowSize();
        }

        private static void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                Thumb hitThumb = sender as Thumb;

                // The thumb's Tag names the side it drags: a tag containing "L" resizes from the
                // left, "R" from the right, and a tag with both letters runs both blocks. A thumb
                // with no string Tag throws, and the catch logs it.
                string vertDragControlName = (string)hitThumb.Tag;

                // Dragging left gives a negative HorizontalChange, so the width grows. Example:
                // ActualWidth 800 and change -50 give 850, clamped to MinWidth..MaxWidth, and Left
                // moves by 800 - 850 = -50, so the right edge stays put.
                if (vertDragControlName.Contains("L"))
                {
                    //resize from the left side
                    double oldWidth = Application.Current.MainWindow.Width;
                    //adjust the width
                    double newWidth = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth, Application.Current.MainWindow.ActualWidth - e.HorizontalChange), Application.Current.MainWindow.MaxWidth);
                    //move the window to the left to compensate the width adjustment.
                    Application.Current.MainWindow.Left += (oldWidth - newWidth);
                    //assign the new width.
                    Application.Current.MainWindow.Width = newWidth;
                }
                // The right side only changes the width, clamped to the same Min/Max range; Left
                // is untouched, so the left edge stays fixed.
                if (vertDragControlName.Contains("R"))
                {
                    Application.Current.MainWindow.Width = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth, Application.Current.MainWindow.ActualWidth + e.HorizontalChange), Application.Current.MainWindow.MaxWidth);
                }
                // Marking the event handled keeps the drag from going on to parent elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, "MainContent", new string[] { "[SystemEvents_TimeChanged] send topic SystemTimeChanged" });
                object topicData = null;
                // A change of system clock is passed on to the rest of the program as the
                // SystemTimeChanged topic with no payload, through the shared memberAPI
                // connection.
                MainContent.memberAPI.TopicPublish("SystemTimeChanged", 0, "", ref topicData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        public static void ReStartAppManager(bool bForceKillTCore = false)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[ReStartAppManager]" });
                // When a user is logged in and CheckMCRunning reports true, nothing is closed or
                // relaunched and the method returns.
                if (login_id != "" && CheckMCRunning(false, false))
                {
                    return;
                }                

                // The dialog is shown only when local login is not in use. It is shown without
                // waiting, so the shutdown below goes ahead while it is open.
                if (Common.UseLocalLogin != "1")
                {
                    //子應用=>Apps,反向子應用=>Apps + 會員登入視窗」結束時，啟動「Launcher」
                    DialogWindow dw_common = new DialogWindow(32, false, "", "", true);
                    try
                    {
                        // The dialog is owned by the main window unless the main window is set not
                        // to be shown; postfix "4" centres it on the screen instead.
                        if (DoNotShowMainWindow != "1")
                        {
                            dw_common.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            dw_common.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        // If setting the owner or the location throws, the dialog still opens,
                        // centred on the screen.
                        dw_common.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    dw_common.Show();
                    dw_common.Activate();//Activated 事件才會被觸發
                }
                // The tray icon is hidden before the process is killed, so it does not stay in the
                // notification area after the process is gone.
                if (m_notifyIcon != null)
                {
                    m_notifyIcon.Visible = false;
                }
                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 16");
                // Apps is closed before TCore. Only the TCore call passes on bForceKillTCore, so a
                // forced close applies to TCore alone.
                KillProcess("Apps", false, true, false);
                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 17");
                KillProcess("TCore", false, true, bForceKillTCore);
                try
                {
                    // The global mouse hook is removed only when the EnableMouseHook setting is
                    // "1". A failure here is logged and does not stop the restart.
                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                    {
                        MouseHook.UnSetMouseHook();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                }
                Common.KillAppManagerDetector();

                ProcessStartInfo info = new ProcessStartInfo();
                // Launcher.exe in the application root is started if it exists; otherwise this
                // program's own assembly is started again.
                string launcher_exe_path = Prop.AppRootPath + "Launcher.exe";
                if (System.IO.File.Exists(launcher_exe_path))
                {
                    info.FileName = launcher_exe_path;
                }
                else
                {
                    info.FileName = Application.ResourceAssembly.Location;
                }
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                // Default layout app IDs take priority over extern_args. Example: IDs "A" and "B"
                // give the arguments "run A,B". With no IDs and an empty extern_args, no arguments
                // are passed.
                if(list_default_layout_appid.Count > 0)
                {
                    string joined_str = string.Join(",", list_default_layout_appid);
                    if (joined_str != "")
                        info.Arguments = "run " + joined_str;
                }
                else if (extern_args != "")
                {
                    info.Arguments = extern_args;
                }
                Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[ReStartAppManager] Process.Start FileName=" + info.FileName + " Arguments=" + info.Arguments });
                // The new process is started before the current one kills itself. If Process.Start
                // throws, the catch logs it and this process keeps running.
                Process.Start(info);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private static void FindTCoreProcess()
        {
            try
            {
                // The TCore executable path is treated as a path whose Parent is the folder
                // holding it, so any process started from under that folder can match.
                DirectoryInfo info = new DirectoryInfo(Common.GetTCoreExeFilepath());
                string tcore_exe_path = info.Parent.FullName;

                foreach (Process p in Process.GetProcesses())
                {
                    try
                    {
                        // A process matches when its name starts with "TCore" and its main module
                        // lies under the TCore folder. Reading MainModule can throw for some
                        // processes; that process is skipped quietly and the loop goes on.
                        if (p.ProcessName.StartsWith("TCore") && p.MainModule.FileName.StartsWith(tcore_exe_path))
                        {
                            // Only the first match is kept. EnableRaisingEvents must be true
                            // before Exited will fire, and tcore_process_Exited relies on it.
                            tcore_process = p;
                            tcore_process.EnableRaisingEvents = true;
                            tcore_process.Exited += new EventHandler(tcore_process_Exited);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private static void tcore_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (tcore_process != null)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[tcore_process_Exited] TCore.exe exited ExitCode=" + tcore_process.ExitCode.ToString() });
                    // The exit code is read before the field is cleared, because every decision
                    // below depends on it.
                    int tcore_exit_code = tcore_process.ExitCode;
                    // The handler is detached and tcore_process set to null, so a second Exited
                    // call skips the whole block because of the null check.
                    tcore_process.EnableRaisingEvents = false;
                    tcore_process.Exited -= tcore_process_Exited;
                    tcore_process = null;
                    bool bRestart = true;
                    // Exit code 259 means TCore received a close message, so Apps is not closed;
                    // every other code leads to closing Apps below.
                    if (tcore_exit_code == 259)//TCore PM、API收到關閉訊息
                    {
                        bRestart = false;
                    }
                    // 0 and 259 exit with no alert, and so does -1 through the check below. Any
                    // other code shows the crash alert on the UI thread.
                    switch (tcore_exit_code)
                    {
                        case 0://正常結束
                            break;
                        case 259:
                            break;
                        default:
                            if (tcore_exit_code != -1)
                            {                                
                                // Wait() blocks this event thread until the UI thread has run the
                                // alert call, so Apps is not closed until that call has returned.
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        ShowCrashOrderAlertMessage();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                                    }
                                })).Wait();
                            }
                            break;
                    }
                    // For every exit code except 259, Apps is closed once TCore is gone.
                    if (bRestart)
                    {                        
                        TCoreAPI.Logger.Debug("MainContent", "call KillProcess 18");
                        KillProcess("Apps", false, true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
        private static void SendBrokerListUrlDomain()
        {
            try
            {
                string brokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
                string brokerListUrlDomain = brokerListUrl.Replace("http://", "").Replace("https://", "").Split('/')[0];
                if (brokerListUrl.StartsWith("http://"))
                    brokerListUrlDomain = "http://" + brokerListUrlDomain;
                else if (brokerListUrl.StartsWith("https://"))
                    brokerListUrlDomain = "https://" + brokerListUrlDomain;

                // A pass code longer than 24 characters that contains '|' is decoded by
                // DecodePassCode; one that is longer but has no '|' is replaced by its IceDecode
                // result; one of 24 characters or fewer is published as it is.
                if(Common.pass_code.Contains("|") && Common.pass_code.Length > 24)
                {
                    Common.DecodePassCode();
                }
                else if(Common.pass_code.Length > 24)
                {
                    Common.pass_code = Common.IceDecode(Common.pass_code);
                }
                // The pass code is published after the decode step above, so other programs get
                // the value left in Common.pass_code.
                memberAPI.SetGeneralService("AppManager_PassCode", Common.pass_code);

                // JALRELOR systems, and any setup using communication or dynamic passwords, get
                // "local" instead of the broker list domain.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[SetGeneralService] AppManager_BrokerListDomain = local" });
                }
                else if(Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[SetGeneralService] AppManager_BrokerListDomain = local" });
                }
                else
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", brokerListUrlDomain);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[SetGeneralService] AppManager_BrokerListDomain = " + brokerListUrlDomain });
                }
                // BrokerMode comes from the Common section of the user settings file, read as
                // UTF-8, with "0" when absent, and is published next to the domain.
                string broker_mode = Util.ReadString("Common", "BrokerMode", "0", user_setting_file, "utf-8");
                memberAPI.SetGeneralService("BrokerMode", broker_mode);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void ReEncodePassCode()
        {
            try
            {
                // The stored global PassCode, not Common.pass_code, decides whether anything is
                // written: it must contain '|' and be longer than 24 characters.
                string pass_code = Func.GetAppGlobalPermanentData("PassCode", "", false);
                if (pass_code.Contains("|") && pass_code.Length > 24)
                {
                    // The value written back is the IceEncode of Common.pass_code, which replaces
                    // the stored PassCode. Any exception is ignored and the stored value stays as
                    // it was.
                    string new_pass_code = Common.IceEncode(Common.pass_code);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "[ReEncodePassCode] pass code re-encoded" });
                    Func.SetAppGlobalPermanentData("PassCode", new_pass_code);
                }
            }
            catch
            {

            }
        }

        public static void ConnectTCore(bool isShowAppManager = true)
        {
            // All blocking work (the connect call, the wait of up to 90 seconds and the process
            // search) runs on this thread; UI work is sent back through the dispatcher.
            Thread th_ConnectTCore = new Thread(new ThreadStart(delegate ()
            {
                try
                {
                    // Login and registration are turned off before connecting; nothing in this
                    // method turns them back on.
                    Common.loginData.LoginEnable = false;
                    Common.loginData.RegisterEnable = false;
                    Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] TCore Connect Start" });
                    string hostAddress = Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();

                    // In a SIM session "_SIM" is added to the system name once; the EndsWith check
                    // stops a retry from adding it again.
                    if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName += "_SIM";
                    }
                    Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] memberAPI.Connect TCSystemName=" + TCSystemName });

                    // The host address defaults to "." when not configured. The return code ret
                    // drives every branch in the dispatcher block below.
                    int ret = memberAPI.Connect(hostAddress, TCSystemName);

                    Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] TCore Connect Return = " + ret.ToString() });

                    // The loop sleeps one second per pass and gives up after 90 passes, about 90
                    // seconds, then logs it and goes on as if the flag had been set.
                    if (!flag_CheckUpdate_1)
                    {
                        int waitting_times = 0;
                        Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] wait for flag_CheckUpdate_1 to be true" });
                        while (!flag_CheckUpdate_1)
                        {
                            if(waitting_times >= 90)
                            {
                                Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] waitting flag_CheckUpdate_1 too long..." });
                                break;
                            }
                            Thread.Sleep(1000);
                            waitting_times++;
                        }
                    }

                    // TCore is searched for after the connect and the wait, so its Exited handler
                    // is attached before the result is acted on.
                    FindTCoreProcess();

                    //登入後，Apps.exe會記錄下當時的TCore時間與系統時間，以便於後續Apps.exe運作的時候可以實現兩個程式時間同步的問題。                    
                    TCoreLoginTime = 0;
                    // A missing or non-numeric TCoreLoginTime stays at 0, and a negative one is
                    // set to 0, so the value is never below zero.
                    int.TryParse(Func.GetAppCommonProperty("TCoreLoginTime", "0").ToString(), out TCoreLoginTime);
                    if(TCoreLoginTime < 0)
                    {
                        TCoreLoginTime = 0;
                    }

                    // The showManager field is set here and not read in this method.
                    showManager = isShowAppManager;
                    Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] DoSomething 120421 start" });
                    object tmpObj = new object();
                    if (memberAPI != null)
                    {
                        memberAPI.DoSomething(8, 120421, "", ref tmpObj);
                    }
                    Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "[ConnectTCore] DoSomething 120421 end" });

                    // The dispatcher call is not waited on, so this thread ends once the result
                    // has been queued for the UI thread.
                    self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // For -3 the user is told TCore cannot be reached, TCore, the mouse
                            // hook and the detector are shut down, and this process kills itself;
                            // nothing below runs.
                            if (ret == -3) //-3 表示DLL沒有註冊
                            {
                                Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "TCore Unavailable (" + ret.ToString() + ")" });
                                System.Windows.MessageBox.Show(Func.GetResource("APPM.k960", "Can not connect to TCore").ToString());
                                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 19");
                                KillProcess("TCore", false, true, false);
                                try
                                {
                                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                                    {
                                        MouseHook.UnSetMouseHook();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                                }
                                Common.KillAppManagerDetector();
                                Process.GetCurrentProcess().Kill();
                            }
                            else if (ret == -4 || ret == -5 || ret == -2)
                            {
                                // -4, -5 and -2 are logged as timeouts and TCore is closed without
                                // a message box; they then go through the retry count below like
                                // any other code of 0 or less.
                                Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "TCore API Connect Timeout (" + ret.ToString() + ")" });
                                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 20");
                                KillProcess("TCore", false, true, false);
                            }
                            else if (ret <= 0)
                            {
                                // Any other code of 0 or less shows a message box, then closes
                                // TCore before the retry count below.
                                System.Windows.MessageBox.Show("TCore API Connect Fail (" + ret.ToString() + ")");
                                Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "TCore API Connect Fail (" + ret.ToString() + ")" });
                                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 21");
                                KillProcess("TCore", false, true, false);
                            }
                            else if (ret == 740)
                            {
                                // 740 is a positive code, but it shuts everything down and kills
                                // this process, just as -3 does.
                                System.Windows.MessageBox.Show("ERROR_ELEVATION_REQUIRED (" + ret.ToString() + ")");
                                Func.SystemLogger(Define.LogStatus.SYSTEM, self, new string[] { "ERROR_ELEVATION_REQUIRED (" + ret.ToString() + ")" });
                                TCoreAPI.Logger.Debug("MainContent", "call KillProcess 22");
                                KillProcess("TCore", false, true, false);
                                try
                                {
                                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                                    {
                                        MouseHook.UnSetMouseHook();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                                }
                                Common.KillAppManagerDetector();
                                Process.GetCurrentProcess().Kill();
                            }

                            // The raw return code is stored in windowSate for every outcome that
                            // reaches this line.
                            windowSate = ret;

                            // Each code of 0 or less adds one to TCore_ReConnect_count; the first
                            // two such failures start a new connect, and the third gives up.
                            if (ret <= 0)
                            {
                                TCore_ReConnect_count++;
                                if(TCore_ReConnect_count >= 3)
                                {
                                    TCoreAPI.Logger.Debug("MainContent", "call KillProcess 23");
                                    // Shutdown goes ahead only when both KillProcess calls return
                                    // true. If either returns false, the method ends with no
                                    // shutdown and no further retry.
                                    if (KillProcess("Apps", false, true, false) == true && KillProcess("TCore", false, true, false) == true)
                                    {
                                        Func.SystemLogger(Define.LogStatus.SYSTEM, Application.Current, new string[] { "TCore API 重連次數到達 " + TCore_ReConnect_count.ToString() + " 次，關閉系統" });

                                        TCoreAPI.Logger.Debug("MainContent", "call KillProcess 24");
                                        KillProcess("TCore", false, true, false);
                                        try
                                        {
                                            if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                                            {
                                                MouseHook.UnSetMouseHook();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                                        }
                                        Common.KillAppManagerDetector();
                                        Process.GetCurrentProcess().Kill();
                                    }
                                }
                                else
                                {
                                    // The retry uses the default isShowAppManager of true, so a
                                    // value passed on the first call is not carried over.
                                    ConnectTCore();
                                }                                
                            }
                            else
                            {
                                // Only a positive code other than 740 gets here, and it goes on to
                                // AfterTCoreConnected.
                                AfterTCoreConnected();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.EXCEPTION, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                        }
                    }));                                                            
                }
                catch (Exception ex)
                {
                    // An exception on the background thread is logged, the mouse hook and detector
                    // are shut down, and this process kills itself.
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                    try
                    {
                        if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                        {
                            MouseHook.UnSetMouseHook();
                        }
                    }
                    catch (Exception ex2)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, new string[] { ex2.Message + System.Environment.NewLine + ex2.StackTrace });
                    }
                    Common.KillAppManagerDetector();
                    Process.GetCurrentProcess().Kill();
                }
            }));
            // The thread is set to STA before Start, since the apartment state cannot be changed
            // once the thread is running.
            th_ConnectTCore.SetApartmentState(ApartmentState.STA);
            th_ConnectTCore.Start();
        }

        private static void GetVersionType()
        {
            try
            {
                // An explicit VersionType setting is matched by its lowercased name below; when it
                // is empty, the type is worked out from the system name and login settings.
                string custom_title = Func.GetAppGlobalPermanentData("VersionType", "", false);
                if (custom_title == "")
                {
                    // With no explicit setting, a JALRELOR system name or type maps to MCTrader
                    // here; the overrides near the end can still set JALRELOR.
                    if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        Common.version_type = Common.VersionType.MCTrader;
                    }
                    else
                    {
                        // LoginWindowKey is compared case-sensitively: "Algo" gives Other,
                        // "SolviTec" gives SolviTec, and any other non-empty key counts as the OEM
                        // case.
                        string LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                        if (LoginWindowKey == "Algo")
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                        else if (LoginWindowKey == "SolviTec")
                        {
                            Common.version_type = Common.VersionType.SolviTec;
                        }
                        else if (LoginWindowKey != "") //AlgoOEM
                        {
                            // For the OEM key, NewAppManager "2" selects MCTrader and every other
                            // value selects AlgoStarsOEM.
                            if (NewAppManager == "2")
                                Common.version_type = Common.VersionType.MCTrader;
                            else
                                Common.version_type = Common.VersionType.AlgoStarsOEM;
                        }
                        else
                        {
                            // With no login key, NewAppManager "2" or window postfix "4" gives
                            // AlgoStars. Otherwise a stored TCSystemName that starts with "TOUCAN"
                            // gives Other, and all remaining cases give SolviTec.
                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                Common.version_type = Common.VersionType.AlgoStars;
                            }
                            else if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TOUCAN"))
                            {
                                Common.version_type = Common.VersionType.Other;
                            }
                            else
                            {
                                Common.version_type = Common.VersionType.SolviTec;
                            }
                        }
                    }
                }
                else
                {
                    // The setting is lowercased first, so "MCTrader" and "mctrader" give the same
                    // type; names not listed fall to Other.
                    switch (custom_title.ToLower())
                    {
                        case "algo":
                            Common.version_type = Common.VersionType.AlgoStars;
                            break;
                        case "mctrader":
                            Common.version_type = Common.VersionType.MCTrader;
                            break;                        
                        case "solvitec":
                            Common.version_type = Common.VersionType.SolviTec;
                            break;
                        case "algooem":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        case "tw":
                            Common.version_type = Common.VersionType.TW;
                            break;
                        case "jalrelor":
                            Common.version_type = Common.VersionType.JALRELOR;
                            break;
                        case "":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        default:
                            Common.version_type = Common.VersionType.Other;
                            break;
                    }
                }
                // These overrides run last and win over everything above. IsTW forces TW, and a
                // "tcvoltrader" name or IsTC4 forces JALRELOR even over TW.
                if (Common.IsTW)
                    Common.version_type = Common.VersionType.TW;
                if (TCSystemName.ToLower().Contains("tcvoltrader") || Common.IsTC4)
                {
                    Common.version_type = Common.VersionType.JALRELOR;
                }

                // The log records the final type, after the overrides above.
                Func.SystemLogger(Define.LogStatus.SYSTEM, null, new string[] { "[GetVersionType] version_type=" + Common.version_type.ToString() });

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
