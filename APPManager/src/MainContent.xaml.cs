/*
 * Runs the whole startup sequence of the main window inside its constructor. It first checks the
 * trade-account component version, builds the login window title and runs admin-only maintenance.
 * It then validates the permanent data file, sets the M2, TW and TC4 flags from TCSystemName, and
 * picks the menu layout and the pages to build. After that it loads properties, proxy, startup
 * screen, the update check and the app-id preload, then wires buttons, message registrations,
 * system events and the API objects. Most results are written to static Common fields or to fields
 * that later handlers read, so the order of steps matters.
 */
using CefSharp.Wpf;
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using PopupKeyboard;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using System.Windows.Input;
using System.Security.Authentication;
using System.Windows.Threading;
using APPManager.Download;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Windows.Media;
using System.Drawing;
using WebModules;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using CertificateManager;
using APPManager.SystemManager;
using Action = System.Action;
using ComboBox = System.Windows.Controls.ComboBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using Size = System.Drawing.Size;
using TabItem = System.Windows.Controls.TabItem;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Threading.Timer;
using MouseButtons = System.Windows.Forms.MouseButtons;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using Image = System.Windows.Controls.Image;
using MessageBoxButton = System.Windows.MessageBoxButton;
using DataObject = System.Windows.DataObject;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Diagnostics.Eventing;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// All steps share one outer try. An exception not caught by an inner try jumps to the
        /// final catch, which logs it, and every step after the throwing one is skipped.
        /// </summary>
        public MainContent()
        {
            try
            {
                // InitializeComponent has to come first because later steps touch named XAML
                // elements such as btn1, myGrid, dockPanel_menu_tc and menu_exit.
                InitializeComponent();
                Common.SetRenderModeSoftwareOnly(this);

                // Publishes this instance and the constructing thread's SynchronizationContext
                // through static fields, so other code can reach the window and post work back to
                // this thread.
                MainContent.self = this;
                MainContent.sync = SynchronizationContext.Current;

                try
                {
                    if (System.IO.File.Exists(Common.GetTCoreExeFilepath()))
                    {
                        // The component is looked for in the Components folder beside the TCore
                        // executable. TCTradeAccountAPI.dll is preferred, and
                        // TCTradeAccountAPI64.dll is used only when the first file is absent.
                        FileInfo fileInfo = new FileInfo(Common.GetTCoreExeFilepath());
                        String tcTradeAccountAPI64dllPath = fileInfo.DirectoryName + @"\Components\TCTradeAccountAPI.dll";
                        if (!System.IO.File.Exists(tcTradeAccountAPI64dllPath))
                        {
                            tcTradeAccountAPI64dllPath = fileInfo.DirectoryName + @"\Components\TCTradeAccountAPI64.dll";
                        }
                        if (System.IO.File.Exists(tcTradeAccountAPI64dllPath))
                        {
                            String tcTradeAccountAPI64dllVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(tcTradeAccountAPI64dllPath).FileVersion;
                            Logger.Debug(this, "TCTradeAccountAPI.dll version=" + tcTradeAccountAPI64dllVersion);
                            Version ver1 = new Version("1.0.0.98");
                            Version ver2 = new Version(tcTradeAccountAPI64dllVersion);
                            if (ver1 > ver2)
                            {
                                Common.TCTradeAccountAPI_is_ready = false;
                                Logger.Debug(this, "TCTradeAccountAPI.dll version=" + tcTradeAccountAPI64dllVersion + " is less than 1.0.0.98");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                // 使用 指令 取得 app list, 若成功立即算此次FTP重非交易時間
                GetDeaultLayoutAppList();

                // The title comes from App.LoginWindowTitle, or from App.Name (default
                // "AppManager") when that is empty. A culture-specific postfix is then appended,
                // read from the key "Postfix." plus Prop.AppCulture, so culture "en-US" reads
                // "Postfix.en-US".
                String login_window_title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                if (login_window_title == "")
                {
                    login_window_title = Func.GetResource("App.Name", "AppManager").ToString();
                }
                login_window_title = login_window_title + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                // The comparison ignores case, so "sim" or "Sim" also adds the SIM suffix.
                // Common.GetSessionType runs only later, so this test sees whatever SessionType
                // held before that call.
                if (Common.SessionType.ToUpper() == "SIM")
                {
                    login_window_title = login_window_title + Func.GetResource("TCoreLogin.k042", "(SIM)").ToString();
                }
                // The title is stored in Common for other windows. The tray icon tooltip below
                // also uses it.
                Common.login_window_title = login_window_title;

                try
                {
                    // 使用 mouse hook 並且經過 cefsharp、chrome 的 win form, 會造成無法取得正確 mouse 座標
                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0", false) == "1")
                    {
                        // The hook is installed only when EnableMouseHook is exactly "1"; the
                        // default "0" keeps it off.
                        MouseHook.SetMouseHook();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                if (Common.IsInRole_Administrator)
                {
                    // The redistributable updater is started with argument "S" only for
                    // administrators. Process.Start does not wait for it, so startup goes on while
                    // it runs.
                    string file = Prop.AppRootPath + @"\TCoreRelease\VCRedistUpt.exe";
                    if (File.Exists(file))
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "run VCRedistUpt.exe");
                        Process.Start(new ProcessStartInfo(file, "S"));
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "VCRedistUptFile not exsist");
                    }
                }

                if (Common.IsInRole_Administrator)
                {
                    Common.CheckNetVerion();
                }

                Func.SystemLogger(Define.LogStatus.INFO, this, "IsInRole_Administrator = " + Common.IsInRole_Administrator);

                // A background thread repeats the admin check with IsCurrentUserAdmin. It can only
                // raise IsInRole_Administrator from false to true, never lower it. Because it runs
                // concurrently, the admin-only steps above have already used the earlier value,
                // and a promotion only affects later reads.
                new Thread(() =>
                {
                    try
                    {
                        bool isCurrentUserAdmin = Common.IsCurrentUserAdmin(false);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "isCurrentUserAdmin = " + isCurrentUserAdmin);
                        if (isCurrentUserAdmin && !Common.IsInRole_Administrator)
                        {
                            Common.IsInRole_Administrator = isCurrentUserAdmin;
                            Func.SystemLogger(Define.LogStatus.INFO, this, "change IsInRole_Administrator to true");
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }).Start();

                Common.BackupTCorePermissionGuestIniAndRestoreFromBackup();

                // 主控端啟動，BackupPermanentData
                String delete_I4FrameworkPermanetDataFilePath = Prop.AppRootPath + "delete_I4Framework.PermanentData.xml";
                try
                {
                    if (File.Exists(delete_I4FrameworkPermanetDataFilePath))
                    {
                        // Removes the file that a previous restore renamed aside below. This
                        // clears that name so the File.Move further down does not collide, and it
                        // is done before the fresh backup is taken.
                        File.Delete(delete_I4FrameworkPermanetDataFilePath);
                    }
                    Common.BackupPermanentData();
                }
                catch (Exception ex)
                {
                }

                // 判斷 I4Framework.PermanentData.xml TCSystemName 是否為空, 換裝成測試版，會看到這個情況 (tc3-->tc4-->tc3)
                TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                // An empty TCSystemName means the permanent data file is unusable. If a backup
                // exists, the current file is renamed to the delete_ name (removed on the next
                // start above), the backup is copied in, and the user is asked to restart. Without
                // a backup, the user is told to reinstall. Both paths close the system and return.
                if (String.IsNullOrEmpty(TCSystemName))
                {
                    try
                    {
                        String I4PermanentDataFilePath = Prop.AppRootPath + "I4Framework.PermanentData.xml";
                        String I4PermanentDataFilePath_backup = Prop.AppRootPath + "I4Framework.PermanentData_backup.xml";
                        if (File.Exists(I4PermanentDataFilePath_backup))
                        {
                            if (File.Exists(I4PermanentDataFilePath))
                            {
                                File.Move(I4PermanentDataFilePath, delete_I4FrameworkPermanetDataFilePath);
                            }
                            File.Copy(I4PermanentDataFilePath_backup, I4PermanentDataFilePath);
                            Logger.Debug(this, "TCSystemName is empty --> restore from I4Framework.PermanentData_backup.xml");
                            MessageBox.Show("参数档案错误，已从备份档案复原，请重新启动。");

                        }
                        else
                        {
                            MessageBox.Show("参数档案错误，请重新安装。");
                        }
                        Logger.Debug(this, "TCSystemName is empty --> CloseSystem");
                        // The return stops the constructor here. If any file step above throws
                        // instead, the empty catch lets startup continue with an empty
                        // TCSystemName.
                        this.CloseSystem(false, false, false, true);
                        return;
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Read after the validity check, so it comes from the restored or original
                // permanent data.
                TACRegion = Func.GetAppGlobalPermanentData("TACRegion", "", false);

                // M2 is detected by a case-insensitive prefix match. The first matching entry sets
                // the flag and ends the loop. For example, an entry "abc" matches the system name
                // "ABC_01".
                foreach (string m2_tcsystemname in Common.M2_TCSystemName)
                {
                    if (TCSystemName.ToUpper().StartsWith(m2_tcsystemname.ToUpper()))
                    {
                        Common.IsM2 = true;
                        break;
                    }
                }

                // TW uses the same prefix rule as M2. None of these loops ever resets a flag to
                // false.
                foreach (String tw_tcsystemname in Common.TW_TCSystemName)
                {
                    if (TCSystemName.ToUpper().StartsWith(tw_tcsystemname.ToUpper()))
                    {
                        Common.IsTW = true;
                        Trace.WriteLine("Common.IsTW=" + Common.IsTW);
                        break;
                    }
                }

                // TC4 matches on Contains rather than StartsWith, so the entry may appear anywhere
                // in the name. Every TC4 system is also marked as TW.
                foreach (String tc4_tcsystemname in Common.TC4_TCSystemName)
                {
                    if (TCSystemName.ToUpper().Contains(tc4_tcsystemname.ToUpper()))
                    {
                        Common.IsTC4 = true;
                        Common.IsTW = true;
                        Trace.WriteLine("Common.IsTC4=" + Common.IsTC4);
                        Trace.WriteLine("Common.IsTW=" + Common.IsTW);
                        break;
                    }
                }

                // M2 and TC4 systems switch both binary handling flags on. Other systems keep
                // whatever values the fields already had.
                if (Common.IsM2 || Common.IsTC4)
                {
                    useAppBinaryEx = true;
                    useAppManagerBinaryEx = true;
                }

                // 判斷 JalrelorSystemSettings.ini, SystemSettings.ini 想用由機器複製, 避免一開始tc_systemname 值傳輸錯誤問題

                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    // Runs when the system name starts with JALRELOR or when version_type already
                    // says JALRELOR at this point.
                    UpdateTCoreSystemSettingsINI();
                }

                // Refreshes Common.SessionType. This happens after the title suffix above has
                // already been decided.
                Common.GetSessionType();

                // 取得 PassCode 密碼
                Common.pass_code = Func.GetAppGlobalPermanentData("PassCode", "<PASS_CODE_PLACEHOLDER>", false);

                // 刪除systemMessage.log
                ClearSystemMessageLog();

                // Clears the workspace before the working areas are collected by the next calls.
                ClearWorkSpace();

                Common.CheckMCFile();
                Common.GetAllWorkingArea();

                // Array order sets priority: the first file that exists wins. If both MCTrader.exe
                // and AppManager.exe are present, MCTrader.exe is chosen because it comes first.
                // If none exist, AppManagerExeName keeps its previous value.
                string[] applicationNames = { "AlgoStars.exe", "MCTrader.exe", "JALRELOR.exe", "AlgoMaster.exe", "MCVolTrader.exe", "AppManager.exe", "AlgoMasterLite.exe", "TCVolTrader.exe" };
                foreach (string applicationName in applicationNames)
                {
                    if (File.Exists(Prop.AppRootPath + applicationName))
                    {
                        AppManagerExeName = applicationName;
                        break;
                    }
                }

                // Both options are kept as raw strings; "0" is the default for each.
                Common.oem_enable_auto_login = Func.GetAppGlobalPermanentData("EnableAutoLogin", "0", false);

                EnableEdu = Func.GetAppGlobalPermanentData("EnableEdu", "0", false);

                // 建立工作列 icon
                try
                {
                    // The tray icon tooltip reuses the login window title.
                    m_notifyIcon = new System.Windows.Forms.NotifyIcon();
                    m_notifyIcon.Text = login_window_title;

                    // Disposes and clears any earlier tray timer before the icon is set up again.
                    if (sysTrayTimer != null)
                    {
                        sysTrayTimer.Dispose();
                        sysTrayTimer = null;
                    }

                    // If loading the .ico file throws, the catch logs it and the double-click
                    // handler on the next line is never attached.
                    m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + @"Images\AppLogo.ico");

                    m_notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(m_notifyIcon_MouseDoubleClick);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                try
                {
                    //判斷登入憑證
                    GetVersionType();
                    // This condition reads Common.version_type after GetVersionType has run. The
                    // same four-way test gates the MC root lookup further down.
                    if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission || Common.version_type == Common.VersionType.JALRELOR || TCSystemName.StartsWith("JALRELOR"))
                    {
                        Common.CopyMCDlls();
                    }

                    // Both values are read as strings with an empty default. MainWindowPostfix "4"
                    // selects the menu-bar layout handled below.
                    MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                    AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                    //TC4版本：最頂層為功能按鈕 & 使用新App List 及 App Container
                    if (MainWindowPostfix == "4")
                    {
                        // Three layouts exist. IsTC4 is tested first, so a TC4 system gets the TC
                        // menu even when version_type is TW. Each branch hides the old Context and
                        // myGrid, shows its own dock panel, and creates the AppStoreWindow and
                        // ConnectionWindow only when they are missing or not loaded.
                        if (Common.IsTC4)
                        {
                            dockPanel_menu_tc.Visibility = Visibility.Visible;
                            line1.Visibility = Visibility.Visible;
                            line2.Visibility = Visibility.Visible;
                            Context.Visibility = Visibility.Hidden;
                            myGrid.Visibility = Visibility.Hidden;
                            if (appStoreWin == null || !appStoreWin.IsLoaded)
                            {
                                appStoreWin = new AppStoreWindow();
                            }
                            if (connWin == null || !connWin.IsLoaded)
                            {
                                connWin = new APPManager.SystemManager.ConnectionWindow();
                            }
                        }
                        else if (Common.version_type == Common.VersionType.TW)
                        {
                            dockPanel_menu2.Visibility = Visibility.Visible;
                            line1.Visibility = Visibility.Visible;
                            line2.Visibility = Visibility.Visible;
                            Context.Visibility = Visibility.Hidden;
                            myGrid.Visibility = Visibility.Hidden;

                            Image image = new Image();
                            image = new Image();
                            // Menu icons are loaded from the Images folder as PNGs and shown at 16
                            // by 16.
                            image.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/systemtray_account.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            image.Height = 16;
                            image.Width = 16;
                            menu_logout2.Icon = image;

                            image = new Image();
                            image.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/systemtray_exit.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            image.Height = 16;
                            image.Width = 16;
                            menu_exit2.Icon = image;
                            if (appStoreWin == null || !appStoreWin.IsLoaded)
                            {
                                appStoreWin = new AppStoreWindow();
                            }
                            if (connWin == null || !connWin.IsLoaded)
                            {
                                connWin = new APPManager.SystemManager.ConnectionWindow();
                            }
                        }
                        else
                        {
                            // The default layout has a separate app store menu entry with its own
                            // icon, in addition to the logout and exit icons.
                            dockPanel_menu.Visibility = Visibility.Visible;
                            line1.Visibility = Visibility.Visible;
                            line2.Visibility = Visibility.Visible;
                            Context.Visibility = Visibility.Hidden;
                            myGrid.Visibility = Visibility.Hidden;

                            Image image = new Image();
                            image.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/apps_blue.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            image.Height = 16;
                            image.Width = 16;
                            menu_appstore.Icon = image;

                            image = new Image();
                            image.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/systemtray_account.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            image.Height = 16;
                            image.Width = 16;
                            menu_logout.Icon = image;

                            image = new Image();
                            image.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/systemtray_exit.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            image.Height = 16;
                            image.Width = 16;
                            menu_exit.Icon = image;
                            if (appStoreWin == null || !appStoreWin.IsLoaded)
                            {
                                appStoreWin = new AppStoreWindow();
                            }
                            if (connWin == null || !connWin.IsLoaded)
                            {
                                connWin = new APPManager.SystemManager.ConnectionWindow();
                            }
                        }

                        //顯示MC自動交易憑證
                        if (Common.IsM2)
                        {
                            // The MC paths are logged only for pairs whose root and exe are both
                            // non-empty. An M2 system that also meets the MC condition below runs
                            // GetMCRoot and SetMCPluginValue twice.
                            Common.GetMCRoot();
                            if (Common.mc_root64 != "" && Common.mc_exe64 != "")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "Detect MC(64) path = " + Common.mc_root64 + Common.mc_exe64);
                            }
                            if (Common.mc_root32 != "" && Common.mc_exe32 != "")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "Detect MC path = " + Common.mc_root32 + Common.mc_exe32);
                            }
                            SetMCPluginValue();
                        }

                        if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission || Common.version_type == Common.VersionType.JALRELOR || TCSystemName.StartsWith("JALRELOR"))
                        {
                            Common.GetMCRoot();
                            if (Common.mc_root64 != "" && Common.mc_exe64 != "")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "Detect MC(64) path = " + Common.mc_root64 + Common.mc_exe64);
                            }
                            if (Common.mc_root32 != "" && Common.mc_exe32 != "")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "Detect MC path = " + Common.mc_root32 + Common.mc_exe32);
                            }
                            SetMCPluginValue();
                        }

                        // Hides the certificate manager entry for any system listed in
                        // all_mc_system_name. This only happens inside the postfix "4" layout.
                        if (Common.all_mc_system_name.Contains(TCSystemName))
                        {
                            menuItem_certificate_manager.Visibility = Visibility.Hidden;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the version and layout block is logged, and startup
                    // continues with the central API steps.
                    Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                // ********************----- centralAPI 開始 -----***********************
                if (!alreadyCheckUpdate)
                {
                    // The flag is set before any work, so later checks see true even if a step in
                    // this block throws.
                    alreadyCheckUpdate = true;

                    GetRegion();
                    Common.GetNETVersionFromRegistry();

                    // Properties are loaded before the web request helper is initialised and the
                    // proxy is set. A proxy failure is swallowed so startup can continue.
                    LoadProperties();
                    WebRequestHelper.InitWebRequestHelper();
                    try
                    {
                        SetProxy();
                    }
                    catch (Exception ex)
                    {
                    }

                    // The startup screen appears only when all of these hold: not in respawn mode,
                    // ShowStartupScreen is "1" (the default), not an external login, and
                    // UseLocalLogin is not "1".
                    if (!RespawnMode && Func.GetAppGlobalPermanentData("ShowStartupScreen", "1", false) == "1" && !extern_login && Common.UseLocalLogin != "1")
                    {
                        try
                        {
                            Logger.Debug(this, "startWin.Show");
                            startWin.Show();
                            startWin.Activate();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }

                    // PreLoadAppsIdFromServer runs exactly once in this block. M2 and TW systems
                    // run it before the update check, and all others run it after.
                    if (Common.IsM2 || Common.IsTW)
                    {
                        PreLoadAppsIdFromServer();
                    }

                    if (!RespawnMode)
                    {
                        // The update checker is created lazily as a shared instance. The whole
                        // check is skipped in respawn mode.
                        if (APPManager.Download.CheckSystemUpdateSync.self == null)
                        {
                            APPManager.Download.CheckSystemUpdateSync.self = new APPManager.Download.CheckSystemUpdateSync();
                        }
                        APPManager.Download.CheckSystemUpdateSync.self
                            .CheckAvailableUpdate();
                    }

                    if (!Common.IsM2 && !Common.IsTW)
                    {
                        PreLoadAppsIdFromServer();
                    }
                }

                CreateAPPMShortCut();

                // Transparency and the Opened handler are set before IsOpen is switched on further
                // down, so the handler sees the first opening.
                notifyWin.AllowsTransparency = true;
                notifyWin.Opened += new EventHandler(notifyWin_Opened);

                // 刪除 cef console log
                try
                {
                    // The CEF console log is deleted at each start; failures are ignored.
                    if (System.IO.File.Exists(CEFLogPath))
                    {
                        System.IO.File.Delete(CEFLogPath);
                    }
                }
                catch (Exception ex)
                {
                }

                ReadFavoriteApps();
                ReadCustomMenu();

                // The legacy grid is hidden for both new app manager modes and for the postfix "4"
                // layout. ShowApps "0" also hides the app panel.
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    myGrid.Visibility = Visibility.Hidden;
                }
                if (ShowApps == "0")
                {
                    stackPanel_apps.Visibility = Visibility.Hidden;
                }

                // The message box container becomes the popup content. StaysOpen keeps the popup
                // up when focus moves elsewhere.
                notifyWin.Child = messageBoxContainer;
                notifyWin.StaysOpen = true;
                notifyWin.IsOpen = true;

                // The content is non-interactive from here until something sets IsEnabled back to
                // true.
                this.IsEnabled = false;
                timerStartTime = Common.GetSystemUpdateTimerTime();
                // An AppIdListTimerStartTime of 0, or a missing value, in the global data falls
                // back to the common property, which defaults to 600000. For example, global "0"
                // with no common entry gives 600000. A non-numeric value makes Convert.ToInt32
                // throw, and the outer catch then skips all remaining setup.
                appIdListTimerStartTime = Convert.ToInt32(Func.GetAppGlobalPermanentData("AppIdListTimerStartTime", "0", false));
                if (appIdListTimerStartTime == 0)
                {
                    appIdListTimerStartTime = Convert.ToInt32(Func.GetAppCommonProperty("AppIdListTimerStartTime", "600000"));
                }
                UnzipControllerFiles();

                // btn3, btn4 and btn10 have their own handlers. btn1, btn5 to btn9, btn11 and
                // btn12 share btn_Click.
                btn1.Click += new RoutedEventHandler(btn_Click);
                btn3.Click += new RoutedEventHandler(btn3_Click);
                btn4.Click += new RoutedEventHandler(btn4_Click);
                btn5.Click += new RoutedEventHandler(btn_Click);
                btn6.Click += new RoutedEventHandler(btn_Click);
                btn7.Click += new RoutedEventHandler(btn_Click);
                btn8.Click += new RoutedEventHandler(btn_Click);
                btn9.Click += new RoutedEventHandler(btn_Click);
                btn10.Click += new RoutedEventHandler(btn10_Click);
                btn11.Click += new RoutedEventHandler(btn_Click);
                btn12.Click += new RoutedEventHandler(btn_Click);

                // Subscribes this window to the app-run, websocket exec, tray message and
                // app-count update messages.
                Func.RegisterMessage(this, "I4_APP_RUN", false);
                Func.RegisterMessage(this, "TCWebSocket_ExecApp", false);
                Func.RegisterMessage(this, "TCWebSocket_SystemTrayMessage", false);
                Func.RegisterMessage(this, "UpdateAppCountText", false);

                // Session ending is observed so that logoff and shutdown can be handled by
                // SystemEvents_SessionEnding.
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

                // NewAppManager "1" uses AppList2. "2", or postfix "4", uses AppList or AppList3
                // as the target note below describes. Any other value uses the legacy AppList with
                // advanced and layout settings. For example, no AppListURL, an AlgoStarsOEM
                // version and a non-M2 system give AppList plus LayoutSetting. The list is placed
                // in appStoreWin only when the postfix "4" block created that window.
                if (NewAppManager == "1")
                {
                    page1_2 = new AppList2();
                    page2_2 = new AppManagement();
                    page3_2 = new SystemSettingPage();
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    //target: 若有AppListURL => AppList3, 沒AppListURL且得舊版 => AppList, 沒AppListURL且非舊版 => AppList3
                    if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.AlgoStarsOEM && !Common.IsM2)
                    {
                        page1 = new AppList();
                        if (appStoreWin != null)
                        {
                            appStoreWin.Context.Content = page1;
                        }
                        page9 = new LayoutSetting();
                    }
                    else
                    {
                        page1_3 = new AppList3();
                        if (appStoreWin != null)
                        {
                            appStoreWin.Context.Content = page1_3;
                        }
                    }
                    page2_2 = new AppManagement();
                    page3_2 = new SystemSettingPage();
                }
                else
                {
                    page1 = new AppList();
                    page8 = new AdvanceSetting();
                    page9 = new LayoutSetting();
                }

                // TW systems always get a LayoutSetting page, even in the branches that do not
                // create one.
                if (Common.version_type == Common.VersionType.TW && page9 == null)
                {
                    page9 = new LayoutSetting();
                }

                // These account, setting, help, language, group and workspace pages are created
                // for every layout.
                page3 = new APPManager.SystemManager.TradeAccount();
                page4 = new APPManager.SystemManager.QuoteAccountEX();
                page5 = new APPManager.SystemManager.Setting();
                page6 = new APPManager.SystemManager.Help();
                page7 = new Language();
                page10 = new APPManager.SystemManager.TradeAccountGroup();
                page11 = new APPManager.SystemManager.WorkSpace();

                this.IsVisibleChanged += MainContent_IsVisibleChanged;

                // The production/SIM check and the key registration run before the member API is
                // prepared.
                CheckProductinoSIM();

                RegisterTCoreKey();

                // MC components are registered for MCTrader builds and for users with MC
                // permission.
                if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                {
                    Common.RegisterMCComponents();
                }

                PrepareMemberAPI();

                // Each API object is fetched only while its field is null, so an instance that
                // already exists is kept.
                if (QuoteAccountAPI == null)
                {
                    QuoteAccountAPI = Common.GetQuoteAccountAPI();
                }
                if (TradeAccountAPI == null)
                {
                    TradeAccountAPI = Common.GetTradeAccountAPI();
                }
                if (QuoteAdvAPI == null)
                {
                    QuoteAdvAPI = Common.GetQuoteAdvAPI();
                }
                if (TradeAdvAPI == null)
                {
                    TradeAdvAPI = Common.GetTradeAdvAPI();
                }

                CreateSystemTrayMenu2();

                // 讀取已選擇不再跳出來問的帳號列表
                String filepath = Prop.AppUsersRootPath + "DontShowSettlementMsg.txt";
                // Each line of the file is one account name for which the settlement prompt is
                // suppressed. Lines already in the static list are skipped, so duplicates are not
                // added.
                if (File.Exists(filepath))
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(filepath);
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        if (!MainContent.list_autoCheckSettlement_account.Contains(line))
                        {
                            MainContent.list_autoCheckSettlement_account.Add(line);
                        }
                    }
                    file.Close();
                }

                // 電腦睡眠時間變化
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                // 程式啟動時刪除舊檔
                Common.ClearLog();
                // Old announcements are cleared alongside the logs on every start.
                Common.ClearAnnounce();

                // 修正部分系統沒有 ShowCloseWindowConfirmMsg
                String UserSettingSection1FilePath = Prop.AppGlobalRootPath + "UserSetting.ini";
                // The close-window confirmation defaults to "1" only on TW systems, and only when
                // the key is missing or empty. An existing value is never overwritten.
                if (Common.IsTW)
                {
                    var ShowCloseWindowConfirmMsg = TCoreAPI.Util.ReadString("Common", "ShowCloseWindowConfirmMsg", "", UserSettingSection1FilePath, "utf-8", 1024);
                    if (String.IsNullOrEmpty(ShowCloseWindowConfirmMsg))
                    {
                        TCoreAPI.Util.WriteString("Common", "ShowCloseWindowConfirmMsg", "1", UserSettingSection1FilePath, "utf-8");
                    }
                }

                // For every system, a missing or empty change/delete order prompt setting becomes
                // "1", and a missing or empty cancel-close setting becomes "0".
                var ShowChangeDeleteOrderMessage = TCoreAPI.Util.ReadString("Common", "ShowChangeDeleteOrderMessage", "", UserSettingSection1FilePath, "utf-8", 1024);
                if (String.IsNullOrEmpty(ShowChangeDeleteOrderMessage))
                {
                    TCoreAPI.Util.WriteString("Common", "ShowChangeDeleteOrderMessage", "1", UserSettingSection1FilePath, "utf-8");
                }
                var DoNotShowCancelCloseWorkingMsg = TCoreAPI.Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "", UserSettingSection1FilePath, "utf-8", 1024);
                if (String.IsNullOrEmpty(DoNotShowCancelCloseWorkingMsg))
                {
                    TCoreAPI.Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "0", UserSettingSection1FilePath, "utf-8");
                }

                // BDMode is set to 1 only when the value is "1"; otherwise Common.BDMode keeps its
                // current value.
                if (Func.GetAppGlobalPermanentData("BDMode", "0", false) == "1")
                {
                    Common.BDMode = 1;
                }

            }
            catch (Exception ex)
            {
                // This catch receives anything thrown outside the inner try blocks. It logs the
                // message and stack trace, and the constructor then returns with later steps
                // undone.
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
