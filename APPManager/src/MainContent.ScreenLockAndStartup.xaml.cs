/*
 * Implements the screen lock, the startup sequence and main-window size and position persistence
 * for the main content. Locking shows named mask elements on the main window, limits the tray icon
 * menu to items tagged "unlock" and "close" and then disables the menu. Unlocking reverses this
 * once the MD5-then-Base64 form of the typed password matches the stored "LockPassword".
 * I4EventInitialize handles framework statuses in sequence: OnInitializeComplete reads the system
 * name and settings, sets static flags and starts the update check; MainWindowReady wires window
 * events, waits on the update flags on a worker thread and styles the window; MainWindowActived
 * can hide the window to the tray. Layout files and a reopen list decide which apps start,
 * collected in list_default_layout_appid, while window width and position round-trip through
 * permanent data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using APPManager.Download;
using I4Framework;
using Microsoft.Win32;
using TCMemberLoginAPILib;
using TCoreAPI;
using WebModules;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Thread = System.Threading.Thread;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using UserControl = System.Windows.Controls.UserControl;

namespace APPManager
{
    /// <summary>
    ///     系統主畫面
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region 鎖定控制

        /// <summary>
        /// Unlocks when the hash of the typed password equals the stored value, or at once when no
        /// lock password is stored or the password box is null; a mismatch only clears the box, so
        /// the mask stays up.
        /// </summary>
        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tmpLockPassword = I4Framework.Func.GetAppPermanentData("LockPassword", "");
                if (tmpLockPassword != "" && passwordBox_unlock != null)
                {
                    string input_value = passwordBox_unlock.Password;

                    // The stored value is compared as plain text, so it must be the Base64 form of
                    // the 16-byte MD5 digest of the UTF-8 password, which is always a 24-character
                    // string ending in "==".
                    MD5 md5 = MD5.Create();
                    byte[] bval = Encoding.UTF8.GetBytes(input_value);
                    string input_enc_value = Convert.ToBase64String(md5.ComputeHash(bval));
                    if (input_enc_value == tmpLockPassword)
                    {
                        object result = null;
                        // The member API is called before the mask is removed and its result is
                        // ignored; if this call throws, the catch below logs the error and the
                        // screen stays locked.
                        memberAPI.DoSomething(30, 0, "", ref result);

                        UnlockScreen();
                    }
                    else
                    {
                        // Clearing the box on a wrong password means every attempt starts from
                        // empty input.
                        passwordBox_unlock.Password = "";
                    }
                }
                else
                {
                    UnlockScreen();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at DEBUG level, and the lock state is left exactly as
                // it was before the click.
                Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static so that tray menu and startup code can call it without an instance; every element
        /// is looked up by name on the main window and skipped when absent, so a layout lacking one
        /// of them still locks whatever exists.
        /// </summary>
        public static void LockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, "[LockScreen] start");
                //選單遮罩顯示
                var image_unlock = Prop.MainWindow.FindName("image_unlock") as Image;
                if (image_unlock != null)
                {
                    // The unlock icon is loaded from the common path only the first time; later
                    // locks reuse the Source already set.
                    if (image_unlock.Source == null)
                    {
                        image_unlock.Source = (ImageSource)Func.GetImageFromFile(Application.Current,
                            Prop.CommonComPath + "Images\\unlocked.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    }
                }

                var LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Visible;
                }

                var LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Visible;
                }

                // Clears any password typed during a previous lock so the box is empty each time
                // the mask appears.
                if (passwordBox_unlock != null)
                {
                    passwordBox_unlock.Password = "";
                }

                //將鎖定的功能取消
                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    // Only tagged items are changed: everything except "unlock" and "close" is
                    // hidden, and items without a Tag keep whatever visibility they had.
                    foreach (ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() != "unlock" && item.Tag.ToString() != "close")
                            {
                                item.Visible = false;
                            }
                            else
                            {
                                item.Visible = true;
                            }
                        }
                    }
                }

                // After arranging visibility the whole strip is disabled, so none of its items
                // respond while locked; UnlockScreen re-enables it and restores the items.
                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    m_notifyIcon.ContextMenuStrip.Enabled = false;
                }

                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, "[LockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses LockScreen; btn_unlock_Click calls it after a matching password or when no lock
        /// password exists.
        /// </summary>
        public static void UnlockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, "[UnlockScreen] start");
                //解除鎖定遮罩
                var LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Collapsed;
                }

                //解除整個畫面鎖定
                var LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Collapsed;
                }

                //將鎖定的功能解開
                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    // The opposite rule to LockScreen: every tagged item becomes visible except
                    // "unlock", so "close" and the other tagged commands return; untagged items
                    // again keep their visibility.
                    foreach (ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == "unlock")
                            {
                                item.Visible = false;
                            }
                            else
                            {
                                item.Visible = true;
                            }
                        }
                    }
                }

                // Re-enabling the strip here is what makes the tray menu usable again after a
                // lock.
                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    m_notifyIcon.ContextMenuStrip.Enabled = true;
                }

                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, "[UnlockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        ///     取得APP Manager啟動時要開啟的App
        /// </summary>
        private void GetDeaultLayoutAppList()
        {
            // Appends app ids to list_default_layout_appid and never clears it, so a second call
            // adds the ids again; any exception is logged and leaves whatever was added so far.
            try
            {
                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                    "[GetDeaultLayoutAppList] 取得DefaultLayout");

                // The layout name comes from the common property first and falls back to global
                // permanent data; if both are empty nothing is read and the list is unchanged.
                string defaultLayoutName = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                if (defaultLayoutName == "")
                {
                    defaultLayoutName = Func.GetAppGlobalPermanentData("DefaultLayout", "", false);
                }

                if (defaultLayoutName != "")
                {
                    string fileName = "";

                    //可以直接讀Default檔, 又可保持原本的檔案
                    string tmp_DoNotCloseSystemWhenAppRunning =
                        Func.GetAppGlobalPermanentData("DoNotCloseSystemWhenAppRunning", "0", false);
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                        "[GetDeaultLayoutAppList] DoNotCloseSystemWhenAppRunning=" +
                        tmp_DoNotCloseSystemWhenAppRunning);
                    // With IsTW and the setting at "1", an existing "_Default" file overwrites the
                    // plain layout file and is then read; for a layout named "A",
                    // "AppLayout_A_Default.txt" is copied over "AppLayout_A.txt". Without the
                    // "_Default" file the plain file is read.
                    if (Common.IsTW && tmp_DoNotCloseSystemWhenAppRunning == "1")
                    {
                        fileName = Prop.AppRootPath + "AppLayout_" + defaultLayoutName + "_Default.txt";

                        if (!File.Exists(fileName))
                        {
                            fileName = Prop.AppRootPath + "AppLayout_" + defaultLayoutName + ".txt";
                        }
                        else
                        {
                            File.Copy(Prop.AppRootPath + "AppLayout_" + defaultLayoutName + "_Default.txt",
                                Prop.AppRootPath + "AppLayout_" + defaultLayoutName + ".txt", true);
                        }
                    }
                    else
                    {
                        fileName = Prop.AppRootPath + "AppLayout_" + defaultLayoutName + ".txt";
                    }

                    if (File.Exists(fileName))
                    {
                        Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                            "[GetDeaultLayoutAppList] 1 取得DefaultLayout fileName=" + fileName);
                        StreamReader sr = new StreamReader(fileName);
                        string str = null;
                        while ((str = sr.ReadLine()) != null)
                        {
                            // Each line is comma-separated: field 0 is the app id, field 3 the
                            // sleep interval and field 4 the spawn timing, both defaulting to "1"
                            // when the line is shorter; fields 1 and 2 are not read here.
                            string[] spaceString = str.Split(',');

                            var appid = spaceString[0];

                            string appSleepInterval = "1";

                            string appSpawnTiming = "1";

                            if (spaceString.Length > 3)
                            {
                                appSleepInterval = spaceString[3];
                            }

                            if (spaceString.Length > 4)
                            {
                                appSpawnTiming = spaceString[4];
                            }

                            double tmpSleepInterval = 0;
                            double tmpSpawnTiming = 0;
                            // A failed TryParse leaves 0, so non-numeric values still count as
                            // valid; only a negative value skips the line, e.g. "X,a,b,-1" is
                            // skipped while "X,a,b,abc" is kept.
                            double.TryParse(appSleepInterval, out tmpSleepInterval);
                            double.TryParse(appSpawnTiming, out tmpSpawnTiming);

                            if (tmpSleepInterval < 0 || tmpSpawnTiming < 0) continue;
                            // Blank ids are not added but are still logged; a kept id is added
                            // untrimmed, with any surrounding spaces.
                            if (!string.IsNullOrEmpty(appid.Trim())) list_default_layout_appid.Add(appid);

                            Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                "[GetDeaultLayoutAppList] 1 appid=" + appid);
                        }

                        sr.Close();
                    }

                    // For IsTW the "_Default" file acts as a fallback: if the first pass added
                    // nothing, all of its ids are taken, otherwise only ids not yet in the list
                    // are appended.
                    if (Common.IsTW)
                    {
                        if (list_default_layout_appid.Count == 0)
                        {
                            fileName = Prop.AppRootPath + "AppLayout_" + defaultLayoutName + "_Default.txt";
                            if (File.Exists(fileName))
                            {
                                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                    "[GetDeaultLayoutAppList] 2 取得DefaultLayout fileName=" + fileName);
                                StreamReader sr = new StreamReader(fileName);
                                string str = null;
                                while ((str = sr.ReadLine()) != null)
                                {
                                    string[] spaceString = str.Split(',');

                                    // This pass does not look at fields 3 and 4, so any non-blank
                                    // id in the file is accepted regardless of its interval
                                    // values.
                                    var appid = spaceString[0];

                                    if (!string.IsNullOrEmpty(appid.Trim())) list_default_layout_appid.Add(appid);

                                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                        "[GetDeaultLayoutAppList] 2 appid=" + appid);
                                }

                                sr.Close();
                            }
                        }
                        else
                        {
                            fileName = Prop.AppRootPath + "AppLayout_" + defaultLayoutName + "_Default.txt";
                            List<string> list = new List<string>();
                            if (File.Exists(fileName))
                            {
                                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                    "[GetDeaultLayoutAppList] 3 取得DefaultLayout fileName=" + fileName);
                                StreamReader sr = new StreamReader(fileName);
                                string str = null;
                                while ((str = sr.ReadLine()) != null)
                                {
                                    string[] spaceString = str.Split(',');

                                    var appid = spaceString[0];

                                    // Ids are gathered into a separate list first so that the
                                    // merge below can compare against the list as it stood after
                                    // the first pass.
                                    if (!string.IsNullOrEmpty(appid.Trim())) list.Add(appid);

                                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                        "[GetDeaultLayoutAppList] 3 appid=" + appid);
                                }

                                sr.Close();
                            }

                            foreach (string item in list)
                            {
                                // Contains compares exact, case-sensitive and untrimmed strings,
                                // so " X" and "X" count as different ids.
                                if (!list_default_layout_appid.Contains(item))
                                {
                                    list_default_layout_appid.Add(item);

                                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                                        "[GetDeaultLayoutAppList] 3 加入消失的 appid=" + item);
                                }
                            }
                        }
                    }
                }

                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current,
                    "[GetDeaultLayoutAppList] 取得DefaultLayout 完成");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reopens apps recorded in the per-user "OpenAppList.txt", one app per line, but only when
        /// no default layout is configured; when a layout name exists the list is ignored.
        /// </summary>
        private void RestoreOpenApps()
        {
            try
            {
                string fileName = Prop.AppUsersRootPath + "OpenAppList.txt";
                if (File.Exists(fileName))
                {
                    string defaultLayoutName = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                    if (defaultLayoutName == "")
                    {
                        defaultLayoutName = Func.GetAppGlobalPermanentData("DefaultLayout", "", false);
                    }

                    //目前AppLayout_有指定時, 不會自動啟動上次關閉時沒關掉的AP
                    if (defaultLayoutName == "")
                    {
                        StreamReader sr = new StreamReader(fileName);
                        string str = null;
                        while ((str = sr.ReadLine()) != null)
                        {
                            Func.SystemLogger(Define.LogStatus.STATUS, this, "[RestoreOpenApps] ExecuteApp " + str);
                            // Each whole line is passed untrimmed as the first argument to
                            // ExecuteApp, with the remaining arguments fixed at four empty
                            // strings, true and "0".
                            ExecuteApp(str, "", "", "", "", true, "0");
                        }

                        sr.Close();
                    }

                    // The file is deleted whether or not it was replayed, so it is consumed once;
                    // if ExecuteApp throws, the catch skips this delete and the file survives for
                    // the next start.
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #region NotifyIcon

        /// <summary>
        /// Double-clicking the tray icon does nothing at all when UseLocalLogin is "1"; otherwise
        /// only the left button brings the main window back.
        /// </summary>
        private void m_notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (Common.UseLocalLogin == "1") return;

                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Func.SystemLogger(Define.LogStatus.STATUS, null, "[m_notifyIcon_MouseDoubleClick] show MainWindow");
                    ShowMainWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Registry.GetValue returns null only when the key itself is missing, so the value is
        /// written as the string "0" whenever the key exists, creating it if absent; every path,
        /// including failures, returns "0".
        /// </summary>
        private string GetMenuDropAlignment()
        {
            try
            {
                if (Registry.GetValue(
                        "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", "MenuDropAlignment",
                        "0") == null)
                {
                    return "0";
                }
                else
                {
                    Registry.SetValue(
                        "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", "MenuDropAlignment",
                        "0");
                    return "0";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
                return "0";
            }
        }

        private static void RegisterTCoreKey()
        {
        }

        /// <summary>
        ///     應該是我們定義出event後要執行的方法
        /// </summary>
        /// <param name="i4e"></param>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            // Dispatches on the framework status; MainWindowReady uses statics filled in
            // OnInitializeComplete such as MainWindowPostfix, AppExtendedResources and
            // CheckSystemUpdateSync.self, and any exception ends the remaining steps of that
            // status with only a log entry.
            try
            {
                switch (i4e.Status)
                {
                    case Define.Status.OnInitializeComplete:
                        Trace.WriteLine("[I4EventInitialize] ComponentsReady");
                        Func.SystemLogger(Define.LogStatus.STATUS, null, "[I4EventInitialize] ComponentsReady");

                        Common.ScanDlls();

                        // These three settings are kept in statics and read later by
                        // MainWindowReady and other code.
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                        // Matching is case-insensitive through ToUpper: IsM2 and IsTW need the
                        // system name to start with a listed entry, while IsTC4 below only needs
                        // it to contain one; the flags are only ever set to true here, never
                        // reset.
                        foreach (var tmp in Common.M2_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().StartsWith(tmp.ToUpper()))
                            {
                                Common.IsM2 = true;
                                break;
                            }
                        }

                        foreach (var tmp in Common.TW_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().StartsWith(tmp.ToUpper()))
                            {
                                Common.IsTW = true;
                                Trace.WriteLine("Common.IsTW=" + Common.IsTW);
                                break;
                            }
                        }

                        foreach (var tmp in Common.TC4_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().Contains(tmp.ToUpper()))
                            {
                                Common.IsTC4 = true;
                                Trace.WriteLine("Common.IsTC4=" + Common.IsTC4);
                                break;
                            }
                        }

                        // Either IsM2 or IsTC4 turns on both binary flags together.
                        if (Common.IsM2 || Common.IsTC4)
                        {
                            useAppBinaryEx = true;
                            useAppManagerBinaryEx = true;
                        }

                        Common.GetSessionType();


                        RegisterTCoreKey();

                        if (Prop.CommandLineArguments != null)
                        {
                            Logger.Debug(null, "CommandLineArguments count=" + Prop.CommandLineArguments.Length);
                        }

                        // A first argument of "Respawn" sets RespawnMode, which below suppresses
                        // the startup screen and skips the update check.
                        if (Prop.CommandLineArguments.Length != 0 && Prop.CommandLineArguments[0] == "Respawn")
                        {
                            Logger.Debug(null, "Change to Respawn Mode");
                            RespawnMode = true;
                        }

                        // The startup screen needs all four conditions; extern_login is only
                        // parsed from the command line further down this case, so here it holds
                        // whatever value it had before this status arrived.
                        if (!RespawnMode && Func.GetAppGlobalPermanentData("ShowStartupScreen", "1", false) == "1" &&
                            extern_login == false && Common.UseLocalLogin != "1")
                        {
                            try
                            {
                                Logger.Debug(null, "startWin.Show");
                                startWin.Show();
                                startWin.Activate();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                                    ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        // UpdateReview "1" marks a review version only when OnlyRelease is "0",
                        // "2" always does, and "0" writes OnlyRelease back to "1"; any other value
                        // leaves isReviewVersion unchanged.
                        UpdateBeta = Func.GetAppGlobalPermanentData("UpdateReview", "0", false);
                        if (UpdateBeta == "1")
                        {
                            if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                                isReviewVersion = true;
                        }
                        else if (UpdateBeta == "2")
                        {
                            isReviewVersion = true;
                        }
                        else if (UpdateBeta == "0")
                        {
                            try
                            {
                                Func.SetAppCommonProperty("OnlyRelease", "1", false);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        Func.SystemLogger(Define.LogStatus.STATUS, null,
                            "8 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) +
                            " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                        // alreadyCheckUpdate makes this block run once per process even if the
                        // status repeats; region, .NET version, properties, the web request helper
                        // and the proxy are set up before any server call.
                        if (!alreadyCheckUpdate)
                        {
                            alreadyCheckUpdate = true;

                            GetRegion(); //取得Region

                            Common.GetNETVersionFromRegistry();

                            LoadProperties();

                            WebRequestHelper.InitWebRequestHelper();

                            //Proxy Setting
                            try
                            {
                                // Proxy failures are swallowed so startup continues with whatever
                                // network settings already exist.
                                SetProxy();
                            }
                            catch (Exception)
                            {
                            }


                            // PreLoadAppsIdFromServer runs exactly once, before the update check
                            // for IsM2 or IsTW and after it otherwise, since the two conditions
                            // are complementary.
                            if (Common.IsM2 || Common.IsTW) PreLoadAppsIdFromServer();

                            if (!RespawnMode)
                            {
                                // The update checker is created lazily and only outside
                                // RespawnMode; a null CheckSystemUpdateSync.self later tells
                                // MainWindowReady that no check is pending.
                                if (CheckSystemUpdateSync.self == null)
                                {
                                    CheckSystemUpdateSync.self = new CheckSystemUpdateSync();
                                }

                                CheckSystemUpdateSync.self.CheckAvailableUpdate();
                            }

                            if (!Common.IsM2 && !Common.IsTW) PreLoadAppsIdFromServer();
                        }

                        // Turning on EnableCaptcha forces AutoLogin to "0" so a login cannot skip
                        // the captcha.
                        if (Func.GetAppGlobalPermanentData("EnableCaptcha", "0", false).ToString() == "1")
                        {
                            Func.SetAppCommonProperty("AutoLogin", "0", false);
                        }

                        try
                        {
                            // Only a single argument is parsed: "[,]" becomes a space and the text
                            // is split, e.g. "u1[,]p1[,]b1" gives id "u1", pwd "p1" and broker
                            // "b1" with account untouched; "Respawn" yields one token and no
                            // external login.
                            if (Prop.CommandLineArguments.Length == 1)
                            {
                                var cmd = Prop.CommandLineArguments[0].Replace("[,]", " ").Split(' ');
                                if (cmd.Length >= 2)
                                {
                                    extern_id = cmd[0];
                                    extern_pwd = cmd[1];
                                    if (cmd.Length >= 3)
                                        extern_broker = cmd[2];
                                    if (cmd.Length >= 4)
                                        extern_account = cmd[3];
                                    // extern_login is only turned on when both id and password are
                                    // non-empty; parse errors are swallowed and leave the fields
                                    // as they were.
                                    if (extern_id != "" && extern_pwd != "")
                                    {
                                        extern_login = true;
                                        extern_args = Prop.CommandLineArguments[0];
                                    }
                                }

                                Func.SystemLogger(Define.LogStatus.STATUS, null, "extern_login = " + extern_login);
                            }
                        }
                        catch
                        {
                        }

                        GetVersionType();
                        Common.RegisterTCoreComponents();

                        break;
                    case Define.Status.MainWindowReady:
                        Trace.WriteLine("[I4EventInitialize] MainWindowReady");
                        Func.SystemLogger(Define.LogStatus.STATUS, null, "[I4EventInitialize] MainWindowReady");

                        Prop.IsShowMainWindow = false; //appManager用來判斷主Window是否已經出現

                        Application.Current.MainWindow.Closing += MainWindow_Closing;
                        SystemEvents.TimeChanged += SystemEvents_TimeChanged;

                        //預取得IP
                        Common.GetPublicIP();

                        // With the default setting "1", an STA worker thread polls
                        // flag_CheckUpdate_0 every 200 ms, then marshals ShowUpdateDialog to the
                        // UI dispatcher; every path sets flag_CheckUpdate_1 except an exception
                        // from ShowUpdateDialog.
                        if (Func.GetAppGlobalPermanentData("CheckSystemUpdateBeforeLogin", "1", false) == "1")
                        {
                            Thread thread = new Thread(() =>
                            {
                                if (CheckSystemUpdateSync.self != null)
                                {
                                    // The wait has no timeout, so the dialog appears only after
                                    // other code sets flag_CheckUpdate_0.
                                    while (!flag_CheckUpdate_0)
                                    {
                                        Thread.Sleep(200);
                                    }

                                    // The dialog is created through the dispatcher because UI
                                    // elements must be used from the UI thread, not from this
                                    // worker.
                                    self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            Logger.Debug(self, "[I4EventInitialize] ShowUpdateDialog");

                                            CheckSystemUpdateSync.self.ShowUpdateDialog();

                                            Logger.Debug(self, "[I4EventInitialize] set flag_CheckUpdate_0 to true...1");
                                            flag_CheckUpdate_1 = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, null,
                                                ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                else
                                {
                                    // No checker exists, as in RespawnMode, so the flag is set at
                                    // once instead of waiting.
                                    Logger.Debug(self, "[I4EventInitialize] set flag_CheckUpdate_0 to true...2");
                                    flag_CheckUpdate_1 = true;
                                }
                            });
                            // STA is set before Start, since the apartment state cannot be changed
                            // after the thread starts.
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                        }
                        else
                        {
                            Logger.Debug(self, "[I4EventInitialize] set flag_CheckUpdate_0 to true...3");
                            flag_CheckUpdate_1 = true;
                        }


                        //設定要啟動的AP, 判斷是否要切換使用者
                        ConnectTCore(true);


                        // Both resize thumbs share the same drag handlers; a thumb missing from
                        // the window is simply left out.
                        var ResizeLeft = Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                        var ResizeRight = Prop.MainWindow.FindName("ResizeRight") as Thumb;

                        if (ResizeLeft != null)
                        {
                            ResizeLeft.Visibility = Visibility.Visible;
                            ResizeLeft.DragDelta += Thumb_DragDelta;
                            ResizeLeft.DragCompleted += thumb_DragCompleted;
                        }

                        if (ResizeRight != null)
                        {
                            ResizeRight.Visibility = Visibility.Visible;
                            ResizeRight.DragDelta += Thumb_DragDelta;
                            ResizeRight.DragCompleted += thumb_DragCompleted;
                        }

                        try
                        {
                            // For postfix "4" size and position are restored before
                            // LocationChanged is subscribed, so the restoring move itself does not
                            // trigger a save; later moves save on every change, and errors here
                            // are ignored.
                            if (MainWindowPostfix == "4")
                            {
                                RestoreWindowSize();

                                RestoreWindowPosition();

                                Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            // Light styling for postfix "4" unless the extended resources are
                            // "Dark"; the three buttons are not null-checked, so if one is missing
                            // the exception is caught below and the rest of the styling is
                            // skipped.
                            if (MainWindowPostfix == "4" && AppExtendedResources != "Dark")
                            {
                                var I4F_MainWindowMinimize =
                                    Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                                var I4F_MainWindowMaximize =
                                    Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                                var btn_closeSystem = Prop.MainWindow.FindName("btn_closeSystem") as Button;

                                I4F_MainWindowMinimize.Style =
                                    Func.GetResource("CommonMinimizeRadialButton2", null) as Style;
                                I4F_MainWindowMaximize.Style =
                                    Func.GetResource("CommonMaximizeRadialButton2", null) as Style;
                                btn_closeSystem.Style = Func.GetResource("CommonCloseRadialButton2", null) as Style;


                                var border_bottom = Prop.MainWindow.FindName("border_bottom") as Border;
                                if (border_bottom != null)
                                {
                                    border_bottom.Background =
                                        new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                                }

                                // A vertical gradient from top to bottom: #ADADAD at 0 blending
                                // into #DDDDDD at 0.25, with the lower three quarters a flat
                                // #DDDDDD.
                                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                                myLinearGradientBrush.StartPoint = new System.Windows.Point(0, 0);
                                myLinearGradientBrush.EndPoint = new System.Windows.Point(0, 1);
                                myLinearGradientBrush.GradientStops
                                    .Add(new GradientStop(
                                        (Color)ColorConverter.ConvertFromString("#ADADAD"), 0.0));
                                myLinearGradientBrush.GradientStops
                                    .Add(new GradientStop(
                                        (Color)ColorConverter.ConvertFromString("#DDDDDD"), 0.25));

                                var border_status = Prop.MainWindow.FindName("border_status") as Border;
                                if (border_status != null)
                                {
                                    border_status.Background =
                                        new BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                }

                                var MainWindowBorder = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                                if (MainWindowBorder != null)
                                {
                                    MainWindowBorder.Background = myLinearGradientBrush;
                                }


                                // self is the static MainContent instance, used here because this
                                // handler is static.
                                self.main_menu.Background =
                                    new BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                self.line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                                self.line2.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        // Either setting at "1" makes the window topmost; neither one ever resets
                        // Topmost to false.
                        if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                            Application.Current.MainWindow.Topmost = true;
                        if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                            Application.Current.MainWindow.Topmost = true;

                        break;
                    case Define.Status.MainWindowActived:
                        Trace.WriteLine("[I4EventInitialize] MainWindowActived");
                        Func.SystemLogger(Define.LogStatus.STATUS, null, "[I4EventInitialize] MainWindowActived");

                        // When windowSate is -3 the window is hidden as soon as it is activated
                        // and a tray balloon is shown instead, with isFirstTimeHideWindow cleared.
                        if (windowSate == -3)
                        {
                            Application.Current.MainWindow.Hide();

                            isFirstTimeHideWindow = false;
                            ShowNotifyIconBalloon();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribed only for postfix "4", so the position is saved on every move in that mode.
        /// </summary>
        private static void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                SaveWindowPosition();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///     還原Main Window size
        /// </summary>
        private static void RestoreWindowSize()
        {
            // Only the width is restored: the default "-1" means nothing was stored and is
            // skipped, a stored width below MinWidth is ignored, e.g. "800" with MinWidth 600 is
            // applied but "500" is not; non-numeric data makes double.Parse throw and is only
            // logged.
            try
            {
                double tmpWidth = double.Parse(Func.GetAppPermanentData("WindowWidth", "-1").ToString());
                double tmpMinWidth = Prop.MainWindow.MinWidth;
                if (tmpWidth > 0 && tmpWidth >= tmpMinWidth)
                {
                    Trace.WriteLine("[RestoreWindowSize] width=" + tmpWidth);
                    Prop.MainWindow.Width = tmpWidth;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///     存MainWindow 大小
        /// </summary>
        private static void SaveWindowSize()
        {
            try
            {
                // ActualWidth is the rendered width, and it is stored only when at least MinWidth
                // so RestoreWindowSize would accept it.
                double tmpWidth = Application.Current.MainWindow.ActualWidth;
                double tmpMinWidth = Prop.MainWindow.MinWidth;
                if (tmpWidth >= tmpMinWidth)
                {
                    Func.SetAppPermanentData("WindowWidth", tmpWidth.ToString());
                    Trace.WriteLine("[SaveWindowSize] width=" + tmpWidth);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///     存MainWindow 位置
        /// </summary>
        private static void SaveWindowPosition()
        {
            // A negative Top saves nothing, not even X, e.g. Top -8 leaves both stored values
            // unchanged; a negative Left is still saved.
            try
            {
                double tmpX = Application.Current.MainWindow.Left;
                double tmpY = Application.Current.MainWindow.Top;
                if (tmpY < 0)
                {
                    return;
                }

                // Stored as text with ToString, matching how the values are read back as strings.
                Func.SetAppPermanentData("WindowPositionX", tmpX.ToString());
                Func.SetAppPermanentData("WindowPositionY", tmpY.ToString());
                Func.SystemLogger(Define.LogStatus.STATUS, "MainContent",
                    "[SaveWindowPosition] x=" + tmpX + " y=" + tmpY);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
