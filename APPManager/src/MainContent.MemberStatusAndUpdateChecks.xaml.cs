/*
 * Handles the member login status callback: on success it updates login state, the window title,
 * displayed ids, stored login properties, queued apps and the tray menu, and on failure it clears
 * that state. The UI work is posted to the dispatcher. It also rebuilds the layout menu from
 * AppLayout_*.txt files and loads the default layout. Before loading, it checks each app the
 * layout lists and re-downloads an app whose AppInfo.xml is missing or unreadable. Timer callbacks
 * fetch the app id list and compare five update keys in update.xml against server versions, using
 * CompareVersion, which treats any difference as an update. A worker thread fetches localized
 * category names and applies them to app list items back on the UI thread. State shared across
 * these steps includes islogined, SYSTEM_STATUS_LOGINOK, login_id, hash_ranas_app,
 * needLoadDefaultLayout and isFirstTimeLoadDefaultAppLayout.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Xml;
using System.Linq;
using System.Security.Cryptography;
using I4Framework;
using APPManager.Download;
using ReadINI;
using TCoreAPI;

using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using WebModules;
using Newtonsoft.Json.Serialization;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Status 1 is login success and any other value is treated as failure. CopyUserSetting and
        /// the detector run on the caller's thread first. The two success delegates are then queued
        /// with BeginInvoke at the same priority, so they run on the UI thread in posting order
        /// after this method has returned.
        /// </summary>
        void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            // Only when Common.IsTW is the member id masked with Util.MaskID before logging;
            // otherwise the raw id goes to the log.
            if (Common.IsTW)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, String.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", Util.MaskID(MemberID), Status));
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, String.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            }

            if (Status == 1)
            {///Login success
                CopyUserSetting(MemberID);
                Common.ExecuteAppManagerDetector();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        // islogined is set only inside the posted delegate, so UI code sees true
                        // only once this delegate runs. The failure branch instead clears it at
                        // once on the calling thread.
                        islogined = true;

                        // The title label is looked up by name on the main window; if it is
                        // missing or is not a Label, the title is left as it was.
                        object mainTitle = Prop.MainWindow.FindName("I4F_MainWindowTitle");

                        if (mainTitle != null)
                        {
                            Label title = mainTitle as Label;

                            if (title != null)
                            {
                                // The title is reset to Prop.MainWindowTitle before any suffix is
                                // appended, so repeated logins never stack suffixes. LOGIN_SIM
                                // takes precedence over a SessionType of "SIM", and at most one
                                // suffix is added.
                                title.Content = Prop.MainWindowTitle;

                                String sessionType = Func.GetAppGlobalPermanentData("SessionType");
                                if (Common.LoginMCPRO == CommonConstants.LOGIN_SIM)
                                {
                                    title.Content += Func.GetResource("TCoreLogin.k048", "(SIM)").ToString();
                                }
                                else if (sessionType == "SIM")
                                {
                                    title.Content += Func.GetResource("CommonControl.k01", "(SIM)").ToString();
                                }
                            }
                        }

                        // The branch follows Common.tac_server. A server not starting with "http:"
                        // takes the full path that stores the member id, login properties and
                        // password. An "http:" server only takes Common.id as login_id and
                        // refreshes the displayed id.
                        if (!Common.tac_server.StartsWith("http:"))
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, Common.tac_server);
                            login_id = MemberID;

                            // The displayed id is refreshed only when MainWindowPostfix equals
                            // Define.VerMark.Linux.Value; other window variants skip the status
                            // bar and floating control here.
                            if (MainWindowPostfix == Define.VerMark.Linux.Value)
                            {
                                string showLoginID = login_id;
                                ///顯示代碼轉譯
                                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    decimal real;
                                    // For IsTC4 or MCTrader the shown id comes from
                                    // Common.loginData.Id. For example, "0912345678" parses as a
                                    // decimal and is masked, while "abc123" fails to parse and is
                                    // shown unmasked.
                                    if (decimal.TryParse(Common.loginData.Id, out real))
                                    {///已經是正確登入代碼
                                        showLoginID = Util.MaskID(Common.loginData.Id);
                                    }
                                    else
                                    {///保留給粗登用戶的顯示代碼
                                        showLoginID = Common.loginData.Id;
                                    }
                                }

                                if (StatusBar.self != null)
                                {
                                    StatusBar.self.ChangeLoginID(showLoginID);
                                }

                                if (FloatingModeUserControl.self != null)
                                {
                                    FloatingModeUserControl.self.ChangeLoginID(showLoginID);
                                }
                            }

                            Func.SetAppCommonProperty(CommonConstants.TACServerName, Common.tac_server_name);

                            // The empty catch swallows any failure while storing login type and
                            // member id, so the rest of the login steps still run.
                            try
                            {
                                // Guest logins skip storing LoginMCPRO, LoginType and the member
                                // id entirely.
                                if (!Common.isGuest)
                                {
                                    Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
                                    if (Common.loginType == Common.LoginType.Trade)
                                    {//一般登入流程
                                        Func.SetAppCommonProperty("LoginType", "0");
                                        // With an empty ThirdParty value, the callback's MemberID
                                        // is stored unless it is "Quote_Only". With a third-party
                                        // login, Common.loginData.Id is stored instead.
                                        if (Func.GetAppGlobalPermanentData("ThirdParty") == "")
                                        {
                                            //TC3-147907 來自webview的quote登入不存會員
                                            if (MemberID != "Quote_Only")
                                            {
                                                Common.SetMemberID(MemberID);
                                            }
                                        }
                                        else
                                        {
                                            Common.SetMemberID(Common.loginData.Id);
                                        }
                                        // A trade login clears MobileSection. A mobile login sets
                                        // LoginType "1" and stores the section name found by
                                        // indexing list_mobile_section with
                                        // loginData.MobileSection.
                                        Func.SetAppCommonProperty("MobileSection", "");
                                    }
                                    else if (Common.loginType == Common.LoginType.Mobile)
                                    {//行動裝置登入流程
                                        Func.SetAppCommonProperty("LoginType", "1");
                                        Common.SetMemberID(Common.loginData.Id);
                                        Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
                                    }
                                }
                            }
                            catch (Exception) { }

                            // The password is written with an "ice:" prefix only when all of these
                            // hold: IsTC4 is set, RememberPwd is "1", pwd_md5 is non-empty, the id
                            // is not "Quote_Only" and pwd_save_ice differs from pwd_ice. An
                            // unchanged saved value is therefore not rewritten.
                            if (Common.IsTC4 == true && ((string)Func.GetAppCommonProperty("RememberPwd", "0")).ToString() == "1")
                            {
                                if (Common.pwd_md5 != "" &&
                                    MemberID != "Quote_Only" &&
                                    Common.pwd_save_ice != Common.pwd_ice)//TC3-147907 來自webview的quote登入不存密碼
                                {
                                    Func.SetAppCommonProperty(CommonConstants.MemberPwd2, "ice:" + Common.pwd_ice);
                                }
                            }

                            // Runs after the storing steps above and overrides them, so a SIM
                            // login leaves neither a member id nor a password stored.
                            if (Common.LoginMCPRO == CommonConstants.LOGIN_SIM)
                            {
                                Common.SetMemberID("");
                                Func.SetAppCommonProperty(CommonConstants.MemberPwd2, "");
                            }

                            if (Common.bLoginGuest)
                            {
                                string strAppConfigPath = Prop.AppRootPath + "UserSetting.ini";
                                // For a guest login, MemberID is written under section
                                // "AppManager", key CommonConstants.Guest, into UserSetting.ini in
                                // the app root.
                                Util.WriteString("AppManager", CommonConstants.Guest, MemberID, strAppConfigPath);
                            }
                        }
                        else
                        {
                            login_id = Common.id;
                            if (MainWindowPostfix == Define.VerMark.Linux.Value)
                            {
                                string showLoginID = login_id;
                                ///顯示代碼轉譯
                                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    decimal real;
                                    if (decimal.TryParse(Common.loginData.Id, out real))
                                    {///已經是正確登入代碼
                                        showLoginID = Util.MaskID(Common.loginData.Id);
                                    }
                                    else
                                    {///保留給粗登用戶的顯示代碼
                                        showLoginID = Common.loginData.Id;
                                    }
                                }

                                if (StatusBar.self != null)
                                {
                                    StatusBar.self.ChangeLoginID(showLoginID);
                                }

                                if (FloatingModeUserControl.self != null)
                                {
                                    FloatingModeUserControl.self.ChangeLoginID(showLoginID);
                                }
                            }
                        }

                        // The apps asked for (I4_APP_RUN "run") while the login was pending start now.
                        SYSTEM_STATUS_LOGINOK = true;
                        // The keys are copied to a list first, because entries are removed from
                        // hash_ranas_app inside the loop and enumerating the live collection while
                        // removing would throw.
                        foreach (string queuedAppId in hash_ranas_app.Keys.Cast<string>().ToList())
                        {
                            hash_ranas_app.Remove(queuedAppId);
                            // The shortcut's own app is started by DequeueCommandMsgQueue below.
                            if (!runAppFromShortcut || queuedAppId != appid_shortcut)
                                ExecRunAsApp(queuedAppId);
                        }

                        // Pairs with DisableNoSystemSuspend in the failure branch, so system
                        // suspend is blocked only while logged in.
                        APPManager.SystemManager.Setting.SetNoSystemSuspend();

                        // UserInfo gets its own id choice. IsTC4 or MCTrader uses the
                        // decimal-parse rule on loginData.Id, a trade login uses login_id, and any
                        // other login uses Common.id.
                        if (UserInfo.self != null)
                        {
                            string showLoginID = login_id;
                            ///顯示代碼轉譯
                            if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                            {
                                decimal real;
                                if (decimal.TryParse(Common.loginData.Id, out real))
                                {///已經是正確登入代碼
                                    showLoginID = Util.MaskID(Common.loginData.Id);
                                }
                                else
                                {///保留給粗登用戶的顯示代碼
                                    showLoginID = Common.loginData.Id;
                                }
                            }
                            else if (Common.loginType == Common.LoginType.Trade)
                            {
                                showLoginID = login_id;
                            }
                            else
                            {
                                showLoginID = Common.id;
                            }

                            UserInfo.self.ChangeLoginID(showLoginID);
                        }

                        // When the KillTCore global value is "0" (the default is "1"), a
                        // connect-lost command message is raised through memberAPI_OnCommandMsg
                        // right after login.
                        if (Func.GetAppGlobalPermanentData("KillTCore", "1") == "0")
                        {
                            memberAPI_OnCommandMsg(TCoreDefineConstant.ICMDMSGTYPE, TCoreDefineConstant.CMDMSGTYPE_CONNECT_LOST, "");
                        }

                        DoLock();

                        // The tray login item shows login_id for trade logins and Common.id
                        // otherwise. The id is masked only when MaskLoginID is "1".
                        string showid = "";
                        if (Common.loginType == Common.LoginType.Trade)
                        {
                            showid = login_id;
                        }
                        else
                        {
                            showid = Common.id;
                        }

                        if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                        {
                            // IsTW always masks. For IsTC4 or MCTrader, loginData.Id is masked
                            // only when it starts with "+886" or parses as a decimal; otherwise
                            // showid stays unmasked.
                            if (Common.IsTW)
                            {
                                showid = Util.MaskID(showid);
                            }
                            else if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                            {
                                decimal real;
                                if (Common.loginData.Id.StartsWith("+886") || decimal.TryParse(Common.loginData.Id, out real))
                                {///1. +886危險識別碼 或 2. 轉數字 TC3-185671
                                    showid = Util.MaskID(Common.loginData.Id);
                                }
                            }
                        }
                        // An empty showid gives just the resource text. Otherwise, with showid
                        // "A12" and the default text, the item reads "Log out (A12)".
                        if (String.IsNullOrEmpty(showid))
                        {
                            loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString();
                        }
                        else
                        {
                            loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out") + " (" + showid + ")";
                        }

                        // Tray items tagged "unlock" are hidden after login, and every other
                        // tagged item is shown. Separators and items with no tag are left alone.
                        if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                        {
                            // OfType skips separators and non-menu items. Untagged items keep
                            // their current visibility; only tagged items are switched, with
                            // "unlock" hidden and all others shown.
                            foreach (System.Windows.Forms.ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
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
                        //TC3-142163, 自動簽入後功能表選單還是灰色, 手動簽入就正常
                        foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            // This second pass only enables items tagged "1" through "5" or
                            // "m2_apps_management". It never disables anything and is independent
                            // of the visibility pass above.
                            System.Windows.Forms.ToolStripMenuItem menuItem = item as System.Windows.Forms.ToolStripMenuItem;
                            if (menuItem != null && menuItem.Tag != null)
                            {
                                if (menuItem.Tag.ToString() == "1" ||
                                    menuItem.Tag.ToString() == "2" ||
                                    menuItem.Tag.ToString() == "3" ||
                                    menuItem.Tag.ToString() == "4" ||
                                    menuItem.Tag.ToString() == "5" ||
                                    menuItem.Tag.ToString() == "m2_apps_management")
                                {
                                    menuItem.Enabled = true;
                                }
                            }
                        }

                        // RTDStatus "1" turns RTD on and "0" turns it off; any other value leaves
                        // the status bar untouched. Each case sets the flag, pushes it to TCore
                        // and then refreshes the display, in that order.
                        string defaultStatus = Func.GetAppGlobalPermanentData("RTDStatus", "0");

                        if (defaultStatus == "1")
                        {
                            StatusBar.self.rtd_status = true;
                            StatusBar.self.SetRTDToTCore(true);
                            StatusBar.self.SetRTDStatus();
                        }
                        else if (defaultStatus == "0")
                        {
                            StatusBar.self.rtd_status = false;
                            StatusBar.self.SetRTDToTCore(false);
                            StatusBar.self.SetRTDStatus();
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception here skips the remaining steps of this delegate only. The
                        // second delegate was posted separately and still runs.
                        Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                // Then, in their logged order: the setting pages, the main window in place of the login window ("2,9...7"),
                // the desktop enabled, and the shortcut's app and the default layout ("[DequeueCommandMsgQueue]").
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    ReloadSetting(null);
                    ReloadWindow();
                    UnLockDesktop();
                    DequeueCommandMsgQueue();
                });
            }
            else
            {///Login fail
                // On failure, the login flags, login_id and run_as_appid are cleared immediately
                // on the calling thread, before any of the posted UI cleanup runs.
                islogined = false;
                SYSTEM_STATUS_LOGINOK = false;
                login_id = "";
                run_as_appid = "";
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        // Clears the message box panel and, when it exists, the announcement
                        // window's messages.
                        messageBoxContainer.msg_stackPanel.Children.Clear();
                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                if (MainWindowPostfix == Define.VerMark.Linux.Value)
                {

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // login_id was already cleared to "". Outside IsTC4 and MCTrader the
                            // status bar therefore shows an empty id, while IsTC4 and MCTrader
                            // still derive the shown id from loginData.Id.
                            string showLoginID = login_id;
                            ///顯示代碼轉譯
                            if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                            {
                                decimal real;
                                if (decimal.TryParse(Common.loginData.Id, out real))
                                {///已經是正確登入代碼
                                    showLoginID = Util.MaskID(Common.loginData.Id);
                                }
                                else
                                {///保留給粗登用戶的顯示代碼
                                    showLoginID = Common.loginData.Id;
                                }
                            }

                            if (StatusBar.self != null)
                            {
                                StatusBar.self.ChangeLoginID(showLoginID);
                            }

                            if (FloatingModeUserControl.self != null)
                            {
                                FloatingModeUserControl.self.ChangeLoginID(showLoginID);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    });
                }
                // Called directly on the calling thread rather than through the dispatcher, so
                // suspend is re-enabled before the UI updates run.
                APPManager.SystemManager.Setting.DisableNoSystemSuspend();

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        // Switches the login menu item back to the APPM.k807 resource text. No
                        // default text is supplied for this resource.
                        loginMenuItem.Text = Func.GetResource("APPM.k807", null).ToString();
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                });

                // Tells sheets to clear their quote lists through a SendSheet message carrying
                // "ClearQuoteList".
                Func.SendMessage(this, Define.MessageType.SendSheet, null, "ClearQuoteList");
            }
        }

        /// <summary>
        /// Posted to the dispatcher so it can be called from any thread. The rebuild happens only
        /// when MainWindowPostfix equals Define.VerMark.Linux.Value.
        /// </summary>
        public void ImportLayouts()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    if (MainWindowPostfix == Define.VerMark.Linux.Value)
                    {
                        // Iterates over a copy because items are removed during the loop. Every
                        // MenuItem except menu_layout_setting is removed, and separators are
                        // collapsed rather than removed.
                        foreach (object n in menu_layout.Items.Cast<object>().ToList())
                        {
                            var l = n as MenuItem;
                            if (l != null && l != menu_layout_setting)
                            {
                                menu_layout.Items.Remove(l);
                            }
                            var s = n as Separator;
                            if (s != null)
                            {
                                s.Visibility = Visibility.Collapsed;
                            }
                        }

                        DirectoryInfo d = new System.IO.DirectoryInfo(Prop.AppRootPath);
                        foreach (FileInfo f in d.GetFiles("AppLayout_*"))
                        {
                            // "AppLayout_" is 10 characters, and the last 4 characters are dropped
                            // as the extension. For example, "AppLayout_Trade.txt" becomes the
                            // header "Trade".
                            String layout = f.Name.Substring(10);
                            layout = layout.Substring(0, layout.Length - 4);
                            MenuItem child = new MenuItem();
                            child.Header = layout;
                            child.Tag = "layout";
                            child.Click += new RoutedEventHandler(menu_Click);
                            // Inserting at Count - 2 keeps the menu's last two items at the end,
                            // so each new layout entry lands before them.
                            menu_layout.Items.Insert(menu_layout.Items.Count - 2, child);
                        }
                        // The layout separator is shown again only when the menu ends up with more
                        // than two items.
                        if (menu_layout.Items.Count > 2)
                        {
                            separator_layout.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch (Exception exce)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, exce.Message + Environment.NewLine + exce.StackTrace);
                }
            });
        }
        /// <summary>
        /// Behaviour depends on ShowApps. With "1", the stored default layout is loaded through
        /// WorkSpace or LayoutSetting. Otherwise the first call with needLoadDefaultLayout false
        /// only arms it, and the next call validates every app in the layout before loading it.
        /// </summary>
        public void LoadDefaultAppLayout()
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[LoadDefaultAppLayout] start needLoadDefaultLayout=" + needLoadDefaultLayout.ToString() + " ShowApps=" + ShowApps);
            try
            {
                if (ShowApps == "1")
                {
                    // The common property takes priority; the global permanent data is consulted
                    // only when the property is empty.
                    string layout_setting = ((string)Func.GetAppCommonProperty("DefaultLayout", "")).ToString();
                    if (layout_setting == "")
                    {
                        layout_setting = Func.GetAppGlobalPermanentData("DefaultLayout");
                    }
                    if (layout_setting != "")
                    {
                        // A missing layout file clears both stored defaults, so later calls do not
                        // try it again, and shows the main window.
                        if (File.Exists(Prop.AppRootPath + "AppLayout_" + layout_setting + ".txt"))
                        {
                            // NewAppManager "2" or the Linux-marked window loads through
                            // WorkSpace; any other setup loads through LayoutSetting.
                            if (NewAppManager == "2" || MainWindowPostfix == Define.VerMark.Linux.Value)
                            {
                                APPManager.SystemManager.WorkSpace.self.LoadLayout(layout_setting, null);
                            }
                            else
                            {
                                LayoutSetting.self.LoadLayout(layout_setting, null);
                            }

                            // When DoNotShowMainWindow is "1", the main window is hidden after the
                            // layout loads.
                            if (DoNotShowMainWindow == "1")
                            {
                                System.Windows.Application.Current.MainWindow.Hide();                            
                            }
                        }
                        else
                        {
                            Func.SetAppCommonProperty("DefaultLayout", "");
                            Func.SetAppGlobalPermanentData("DefaultLayout", "");
                            ShowMainWindow(false);
                        }
                    }
                    else
                    {
                        // With no default layout, the main window is shown only on calls after the
                        // first one; the first call leaves it as it is.
                        if (isFirstTimeLoadDefaultAppLayout == false)
                        {
                            ShowMainWindow(false);
                        }
                    }
                }
                else
                {
                    // When needLoadDefaultLayout is false, this call only sets it to true, so the
                    // layout is loaded on the next call.
                    if (needLoadDefaultLayout)
                    {
                        // A DebugMode.txt file in the app root skips loading. The return is inside
                        // the try block, so isFirstTimeLoadDefaultAppLayout keeps its value.
                        if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            return;
                        }

                        string layout = (Func.GetAppGlobalPermanentData("DefaultLayout", "")).ToString();
                        if (layout != "")
                        {
                            string nowLayoutFile = "";

                            nowLayoutFile = Prop.AppRootPath + "AppLayout_" + layout + ".txt";
                            // If the layout file is missing, the per-app check is skipped but
                            // LoadLayout is still called with the layout name.
                            if (File.Exists(nowLayoutFile))
                            {
                                StreamReader layoutReader = new StreamReader(nowLayoutFile);
                                string lne;
                                while ((lne = layoutReader.ReadLine()) != null)
                                {
                                    // The first comma-separated field of each line is the app id.
                                    // For example, the line "1234,..." checks the folder appPath +
                                    // "1234\".
                                    string appid2 = lne.Split(',')[0];
                                    string folder2 = appPath + appid2 + "\\";
                                    if (File.Exists(folder2 + "AppInfo.xml"))
                                    {
                                        try
                                        {
                                            // A null AppInfo map or an exception while reading it
                                            // deletes the app folder. The existence check that
                                            // follows then sees AppInfo.xml as missing.
                                            if (AppInfo.GetAppInfoMap(folder2 + "AppInfo.xml", this, true) == null)
                                            {
                                                Func.SystemLogger(Define.LogStatus.INFO, this, "AppInfo.xml檔案不完整，移除App " + appid2);
                                                if (Directory.Exists(folder2))
                                                {
                                                    Common.DeleteDirectory(folder2);
                                                }
                                            }
                                        }
                                        catch (Exception e2)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FAIL, this, "[LoadDefaultAppLayout] 1 " + e2.Message + Environment.NewLine + e2.StackTrace);
                                            Func.SystemLogger(Define.LogStatus.INFO, this, "讀取AppInfo.xml失敗，移除App " + appid2);
                                            if (Directory.Exists(folder2))
                                            {
                                                Common.DeleteDirectory(folder2);
                                            }
                                        }
                                    }
                                    // The first app without AppInfo.xml triggers a re-download and
                                    // ends the method early. Remaining lines are not checked, the
                                    // layout is not loaded, and isFirstTimeLoadDefaultAppLayout is
                                    // not reset.
                                    if (!File.Exists(folder2 + "AppInfo.xml"))
                                    {
                                        ReDownloadErrorApp(appid2);
                                        layoutReader.Close();
                                        return;
                                    }
                                }
                                layoutReader.Close();
                            }

                            // Reached only when every listed app has AppInfo.xml, or when the
                            // layout file itself does not exist.
                            LayoutSetting.self.LoadLayout(layout, null);

                            if (DoNotShowMainWindow == "1")
                            {
                                System.Windows.Application.Current.MainWindow.Hide();
                            }
                        }
                    }
                    else
                    {
                        needLoadDefaultLayout = true;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, "[LoadDefaultAppLayout] 2 " + e.Message + Environment.NewLine + e.StackTrace);
            }
            // Runs only when no early return happened inside the try block.
            isFirstTimeLoadDefaultAppLayout = false;
        }

        /// <summary>
        /// The app folder is deleted synchronously on the caller's thread. The download window is
        /// then created on the UI thread, and its failure, download-complete and install-complete
        /// events go to this class's handlers.
        /// </summary>
        public void ReDownloadErrorApp(String appid)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[ReDownloadErrorApp] " + appid);
            string folder = appPath + appid + "\\";
            Func.SystemLogger(Define.LogStatus.INFO, this, "重新下載App，先移除App " + appid);
            if (Directory.Exists(folder))
            {
                Common.DeleteDirectory(folder, this);
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    // Entries in hash_waitToExec_app are keyed by app id, so repeated calls for
                    // the same app overwrite one entry. The static cancel flag is reset so an
                    // earlier cancel does not stop this download.
                    hash_waitToExec_app[appid] = appid;
                    DownloadingApp.cancelDownload = false;
                    // The default option is "12". "06" is used when UpdateBeta is "2", or when
                    // UpdateBeta is "1" and OnlyRelease is "0" (its default here is "1").
                    string option = "12";
                    if (UpdateBeta == "2")//只加入Beta避免從Release回復多的動作
                    {
                        option = "06";
                    }
                    else if (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                    {
                        option = "06";
                    }
                    Func.SystemLogger(Define.LogStatus.INFO, null, "9 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                    DownloadingApp downloadingWindow = new DownloadingApp(appid, "", "", null, option, "1");
                    try
                    {
                        // The main window becomes the owner unless DoNotShowMainWindow is "1". If
                        // assigning the owner throws, the window is centred on the screen instead.
                        if (DoNotShowMainWindow != "1")
                        {
                            downloadingWindow.Owner = System.Windows.Application.Current.MainWindow;
                        }
                    }
                    //因為某些特殊情況會使得Application.Current.MainWindow為null, 而出現exception, TC3-52745
                    catch (Exception)
                    {
                        downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    downloadingWindow.OnFailedEvent += new APPManager.Download.DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                    downloadingWindow.OnDownloadCompletedEvent += new APPManager.Download.DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                    downloadingWindow.OnInstalledCompletedEvent += new APPManager.Download.DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                    // Toggling Topmost around Show and Activate brings the window to the front
                    // once without leaving it always on top.
                    downloadingWindow.Topmost = true;
                    downloadingWindow.Show();
                    downloadingWindow.Activate();
                    downloadingWindow.Topmost = false;
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            });
        }

        /// <summary>
        /// Each call creates a new thread-pool timer and stores it in appIdListTimer. The first
        /// tick comes after dueTime milliseconds and later ticks every periodTime milliseconds.
        /// </summary>
        public void SetGetAppIdListTimer(int dueTime, int periodTime)
        {
            appIdListTimer = new System.Threading.Timer(CheckAppIdList, null, dueTime, periodTime);
        }
        /// <summary>
        /// Ignores the timer state and runs LoadAppsIdFromServer on the timer's thread-pool thread.
        /// </summary>
        private void CheckAppIdList(Object state)
        {
            LoadAppsIdFromServer();
        }

        /// <summary>
        /// Like the app id list timer, each call replaces updateTimer with a new timer using the
        /// given due time and period in milliseconds.
        /// </summary>
        public void SetUpdateTimer(int dueTime, int periodTime)
        {
            updateTimer = new System.Threading.Timer(CheckUpdate, null, dueTime, periodTime);
        }
        /// <summary>
        /// Each tick starts a new MTA thread for the check, so the timer callback returns at once
        /// and the network and download work runs off the timer thread.
        /// </summary>
        private void CheckUpdate(Object state)
        {
            XmlTextReader xmlReader = null;
            Thread checkVersionThread = new Thread(delegate ()
            {
                try
                {
                    // When update.xml is missing, it is created and this tick ends. The version
                    // comparison happens on the next tick.
                    if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    {
                        Common.CreateUpdateXml();
                        return;
                    }
                    I4Framework.Serializable.Property<string, string> para = Common.ReadUpdateXml();
                    string key1 = para["UpdateManagerKey"];
                    string currVer1 = para["UpdateManagerCurrVer"];
                    string newVer1 = para["UpdateManagerNewVer"];
                    string key2 = para["TCoreKey"];
                    string currVer2 = para["TCoreCurrVer"];
                    string newVer2 = para["TCoreNewVer"];
                    string key3 = para["AppManagerKey"];
                    string currVer3 = para["AppManagerCurrVer"];
                    string newVer3 = para["AppManagerNewVer"];

                    // The permanent data key and the files key both derive from AppManagerKey by
                    // appending ".PermanentData" and ".Files".
                    string key4 = para["AppManagerKey"] + ".PermanentData";
                    string currVer4 = para["PermanentDataCurrVer"];
                    string newVer4 = para["PermanentDataNewVer"];

                    string key5 = para["AppManagerKey"] + ".Files";
                    string currVer5 = "";

                    // The files entries are optional. When absent, empty entries are added and
                    // written back, so the current files version is "" and any non-empty server
                    // version counts as an update.
                    if (para.ContainsKey("FilesCurrVer"))
                    {
                        currVer5 = para["FilesCurrVer"];
                        string newVer5 = para["FilesNewVer"];
                    }
                    else
                    {
                        currVer5 = "";
                        para["FilesCurrVer"] = "";
                        para["FilesNewVer"] = "";
                        Common.WriteUpdateXml(para);
                    }

                    string keys = "";
                    // All five keys go to the server in one comma-joined request.
                    keys = key1 + "," + key2 + "," + key3 + "," + key4 + "," + key5;

                    AppManagerInfoSync ainfoSync = new AppManagerInfoSync();
                    Dictionary<string, string> packInfo = ainfoSync.CheckAndDownload(keys, Common.AppStoreServletMethod);

                    // The first four keys are required: if any is missing from the reply, nothing
                    // is updated on this tick. The files key may be absent.
                    if (!packInfo.ContainsKey(key1) || !packInfo.ContainsKey(key2) || !packInfo.ContainsKey(key3) || !packInfo.ContainsKey(key4))
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[CheckAvailableTC] update key not found");
                        return;
                    }

                    string updateManagerVer = packInfo[key1];
                    string tcoreVer = packInfo[key2];
                    string appManagerVer = packInfo[key3];
                    string permanentDataVer = packInfo[key4];
                    string filesVer = "";
                    if (packInfo.ContainsKey(key5))
                    {
                        filesVer = packInfo[key5];
                    }

                    // Each update handler singleton is created the first time it is needed and
                    // then reused by later ticks.
                    if (CheckUpdateManagerUpdate.self == null)
                    {
                        CheckUpdateManagerUpdate.self = new CheckUpdateManagerUpdate();
                    }

                    if (CheckPermanentDataUpdate.self == null)
                    {
                        CheckPermanentDataUpdate.self = new CheckPermanentDataUpdate();
                    }

                    if (CheckFilesUpdate.self == null)
                    {
                        CheckFilesUpdate.self = new CheckFilesUpdate();
                    }

                    if (CheckTCoreUpdate.self == null)
                    {
                        CheckTCoreUpdate.self = new CheckTCoreUpdate();
                    }
                    if (CheckAppManagerUpdate.self == null)
                    {
                        CheckAppManagerUpdate.self = new CheckAppManagerUpdate();
                    }

                    // A component downloads only when the server version is non-empty and differs
                    // from the current one. For example, "1.2.0" against "1.1.9" downloads and
                    // equal strings skip. Checks run in the order UpdateManager, TCore,
                    // AppManager, PermanentData, Files.
                    if (updateManagerVer != "" && MainContent.CompareVersion(updateManagerVer, currVer1))
                    {
                        CheckUpdateManagerUpdate.self.DownloadBinary(key1, updateManagerVer, currVer1);
                    }

                    if (tcoreVer != "" && MainContent.CompareVersion(tcoreVer, currVer2))
                    {
                        CheckTCoreUpdate.self.DownloadBinary(key2, tcoreVer, currVer2);
                    }

                    if (appManagerVer != "" && MainContent.CompareVersion(appManagerVer, currVer3))
                    {
                        CheckAppManagerUpdate.self.DownloadBinary(key3, appManagerVer, currVer3);
                    }

                    if (permanentDataVer != "" && MainContent.CompareVersion(permanentDataVer, currVer4))
                    {
                        CheckPermanentDataUpdate.self.DownloadBinary(key4, permanentDataVer, currVer4);
                    }

                    if (filesVer != "" && MainContent.CompareVersion(filesVer, currVer5))
                    {
                        CheckFilesUpdate.self.DownloadBinary(key5, filesVer, currVer5);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged and update.xml is recreated through CreateUpdateXml.
                    Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                    if (xmlReader != null)
                    {
                        xmlReader.Close();
                    }
                    Common.CreateUpdateXml();
                }
            });
            checkVersionThread.SetApartmentState(ApartmentState.MTA);
            checkVersionThread.Start();
        }

        /// <summary>
        /// Returns true whenever the strings differ, including when exactly one is empty, and false
        /// when both are empty or equal. There is no ordering, so ("2.0","1.0") and ("1.0","2.0")
        /// both return true.
        /// </summary>
        public static bool CompareVersion(string ver1, string ver2)
        {
            try
            {
                if (ver1 == "" && ver2 == "")
                {
                    return false;
                }

                if (ver1 == "" || ver2 == "")
                {
                    return true;
                }

                if (ver1 != ver2)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// Compares dot-separated parts as integers from the left and returns true only when ver1
        /// is higher. ("1.10","1.9") gives true because 10 &gt; 9, ("1.2.1","1.2") gives true
        /// because ver1 has an extra part, and ("1.2","1.2.1") gives false.
        /// </summary>
        public static bool CompareVersion2(string ver1, string ver2)
        {
            string[] suffix1 = ver1.Split('.');
            string[] suffix2 = ver2.Split('.');

            bool needUpdate = false;
            try
            {
                for (int i = 0; i < suffix1.Length; i++)
                {
                    if (i > suffix2.Length - 1)
                    {
                        needUpdate = true;
                        break;
                    }

                    if (int.Parse(suffix1[i]) > int.Parse(suffix2[i]))
                    {
                        needUpdate = true;
                        break;
                    }
                    else if (int.Parse(suffix1[i]) < int.Parse(suffix2[i]))
                    {
                        needUpdate = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            // needUpdate becomes true only together with a break, so a parse failure can only
            // happen while it is still false. A non-numeric part therefore logs and returns false.
            return needUpdate;
        }

        ///App Store上的分類
        void LoadCatetory()
        {
            // Runs on a worker thread and loads categories only while isCategoryLoaded is false,
            // so once a response has been read, later calls do nothing.
            Thread thread = new Thread(delegate ()
            {///設定到non-UI thread 有問題
                try
                {
                    if (isCategoryLoaded == false)
                    {
                        String url = Func.GetAppGlobalPermanentData("AppCategoryURL");
                        if (url != "")
                        {
                            // A culture of "zh-cht" maps to "zh_tw", "zh-chs" maps to "zh_cn", and
                            // any other culture maps to "en_us"; the result replaces "[LANG]" in
                            // the URL.
                            string lang = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }
                            url = url.Replace("[LANG]", lang);

                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                            // The shared proxy is used when one is set; otherwise the request
                            // keeps its default proxy.
                            if (m_proxy != null)
                            {
                                request.Proxy = m_proxy;
                            }
                            request.Method = "GET";
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false;
                            request.ContentType = "text/plain";

                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            using (Stream respStream = response.GetResponseStream())
                            {
                                if (respStream == null)
                                {
                                    respStream.Close();
                                }
                                else
                                {
                                    System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                                    StreamReader readerSReader = new StreamReader(respStream, encode);
                                    String respone = readerSReader.ReadToEnd();
                                    readerSReader.Close();
                                    respStream.Close();

                                    if (respone != null)
                                    {
                                        // The flag is set before the JSON is parsed, so a later
                                        // parse failure is not retried by future calls.
                                        isCategoryLoaded = true;
                                        Dictionary<string, string> cate_dic_Result = new Dictionary<string, string>();
                                        // The reply is a JSON object mapping each category id to a
                                        // fallback display name.
                                        cate_dic_Result = JsonConvert.DeserializeObject<Dictionary<string, string>>(respone);
                                        foreach (string key in cate_dic_Result.Keys)
                                        {
                                            // A non-empty localized resource "AppCategory.k" + key
                                            // wins over the server name. Entries are keyed by id
                                            // plus culture, for example id "3" with culture
                                            // "zh-cht" gives "3zh-cht".
                                            String description = ((string)(Func.GetResource("AppCategory.k" + key, ""))).ToString();
                                            if (description != "")
                                            {
                                                hash_cate_des[key + I4Framework.Prop.AppCulture] = description;
                                            }
                                            else
                                            {
                                                hash_cate_des[key + I4Framework.Prop.AppCulture] = cate_dic_Result[key];
                                            }
                                        }
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                                        {
                                            try
                                            {
                                                // Category text is applied on the UI thread only
                                                // when NewAppManager is "2" or the window is
                                                // Linux-marked. Only items whose category has a
                                                // stored description are updated.
                                                if (NewAppManager == "2" || MainWindowPostfix == Define.VerMark.Linux.Value)
                                                {
                                                    foreach (APPManager.AppListItemBig2 child in AppList3.self.wrapPanel.Children)
                                                    {
                                                        if (hash_cate_des.ContainsKey(child.cate + I4Framework.Prop.AppCulture))
                                                        {
                                                            child.text_category.Text = (string)hash_cate_des[child.cate + I4Framework.Prop.AppCulture];
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Func.SystemLogger(Define.LogStatus.FAIL, this, "[LoadAppsIdFromServer] 1 " + e.Message + Environment.NewLine + e.StackTrace);
                                            }
                                        });
                                    }
                                }
                            }
                            // After the stream is handled, the response is closed and the request
                            // is aborted to release the connection.
                            if (response != null)
                            {
                                response.Close();
                            }
                            if (request != null)
                            {
                                request.Abort();
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, "[LoadAppsIdFromServer] 1 " + e1.Message + Environment.NewLine + e1.StackTrace);
                }
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }
    }
}
