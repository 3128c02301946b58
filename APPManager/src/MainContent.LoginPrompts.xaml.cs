/*
 * Handles what the main content control does when a login-related event is reported: returning to
 * the logged-out state, resetting saved account passwords, asking whether to reconnect or force a
 * login, showing the blacklist notice that can close the application, and working out and showing
 * membership expiry. The methods share static state from SystemManager (trade-account collections,
 * account panels, the connection window) and from MainContent (the tray menu, the secondary window
 * fields, member_left_day, member_expire and is_member_expired). UI work is reached in different
 * ways. ShowLoginPage queues its work on the tray menu's thread with BeginInvoke, the expiry
 * methods block on the WPF dispatcher, and the dialogs are shown directly on the calling thread.
 * Most methods catch and log their own exceptions rather than throwing to the caller.
 */
using CefSharp;
using CertificateManager;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using WebModules;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Runtime;
using static APPManager.MainContent;
using System.Management;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Returns the application to its logged-out state. The trade status flag is set at once on
        /// the caller's thread. All menu, window and data clearing is queued with BeginInvoke on
        /// the tray menu's thread, so this method returns before that work has run.
        /// </summary>
        private void ShowLoginPage(int count, string msg, int msgCode)
        {
            StatusBar.TradeStatus = 1;

            try
            {
                // The queued delegate has two separate try blocks. A failure while disabling menus
                // or hiding the main window is logged, and the page reset and data clearing in the
                // second block still run.
                m_notifyIcon.ContextMenuStrip.BeginInvoke((System.Windows.Forms.MethodInvoker)(() =>
                {
                    try
                    {
                        // The login item is disabled and relabelled from resource APPM.k807;
                        // ReEnableLoginMenuItem is what turns it back on.
                        loginMenuItem.Enabled = false;
                        loginMenuItem.Text = Func.GetResource("APPM.k807").ToString();

                        try
                        {
                            if (MainContent.m_notifyIcon.ContextMenuStrip != null)
                            {
                                foreach (var item in MainContent.m_notifyIcon.ContextMenuStrip.Items)
                                {
                                    var menu_item = item as System.Windows.Forms.ToolStripMenuItem;
                                    // Only ToolStripMenuItem entries that carry a Tag are
                                    // considered. Separators and other item types fail the cast
                                    // and are skipped.
                                    if (menu_item != null
                                        && menu_item.Tag != null)
                                    {
                                        // Items are matched by the string form of their Tag, so an
                                        // integer Tag 1 and a string Tag "1" both match. Any other
                                        // tag leaves the item enabled as it was.
                                        if (menu_item.Tag.ToString() == "1"
                                            || menu_item.Tag.ToString() == "2"
                                            || menu_item.Tag.ToString() == "3"
                                            || menu_item.Tag.ToString() == "4"
                                            || menu_item.Tag.ToString() == "5"
                                            || menu_item.Tag.ToString() == "m2_apps_management")
                                        {
                                            menu_item.Enabled = false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            Logger.Exception(this, ee);
                        }

                        // When windowSate is -3 the main window is neither hidden nor shown again.
                        // Otherwise it is hidden, and if islogined is still true it is shown again
                        // through ShowMainWindow with the message code, followed by the privacy
                        // terms window.
                        if (MainContent.windowSate != -3)
                        {
                            I4Framework.Prop.MainWindow.Hide();
                            if (islogined)
                            {
                                ShowMainWindow(true, -1, -1, msgCode, false);

                                MainContent.ShowPrivacyTermsWindow();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    try
                    {
                        // Worked cases: ShowApps "1" with MainWindowPostfix "2" opens page (1,1).
                        // ShowApps "1" with postfix "4" calls no ShowPage at all. Any other
                        // ShowApps value opens page (3,1).
                        if (ShowApps == "1")
                        {
                            if (MainWindowPostfix != "4")
                            {
                                ShowPage(1, 1); //展開 功能選單  第二頁面 第一頁面
                            }
                        }
                        else
                        {
                            ShowPage(3, 1);
                        }

                        // When the TradeAccount instance exists, its ClearData does the reset.
                        // Otherwise the static broker, account, group and status collections are
                        // emptied one by one, so no account data from the previous session is left
                        // for the next login.
                        if (SystemManager.TradeAccount.self != null)
                            SystemManager.TradeAccount.self.ClearData();
                        else
                        {
                            SystemManager.TradeAccount.dict_broker_name.Clear();
                            SystemManager.TradeAccount.dict_broker_canChangePwd.Clear();
                            SystemManager.TradeAccount.dict_account.Clear();
                            SystemManager.TradeAccount.hash_trade_account.Clear();
                            SystemManager.TradeAccount.hash_trade_account2.Clear();
                            SystemManager.TradeAccount.hash_trade_group_default.Clear();
                            SystemManager.TradeAccount.hash_trade_group.Clear();
                            SystemManager.TradeAccount.dict_subBrokerAcc_status.Clear();
                            SystemManager.TradeAccount.dict_brokerAcc_subAcc.Clear();
                            SystemManager.TradeAccount.dict_account_inventorID.Clear();
                            SystemManager.TradeAccount.dict_mainBrokerAcc_status.Clear();
                            SystemManager.TradeAccount.dict_brokerGroupAcc_status.Clear();
                        }
                        // Connection lists and the account panels of page3, page4 and the group
                        // view are emptied too, so the next login fills them from nothing.
                        SystemManager.ConnectionWindow.connDatas.Clear();
                        SystemManager.ConnectionWindow.connDatas_login.Clear();
                        MainContent.page3.stackPanel1.Children.Clear();
                        MainContent.page3.stackPanel2.Children.Clear();
                        MainContent.page4.stackPanel1.Children.Clear();
                        SystemManager.TradeAccountGroup.self.stackPanel.Children.Clear();

                        // Each secondary window is hidden only if it was ever created. The risk
                        // window is touched only in the TW version.
                        if (appStoreWin != null)
                            appStoreWin.Hide();
                        if (connWin != null)
                            connWin.Hide();
                        if (helpWin != null)
                            helpWin.Hide();
                        if (announceWin != null)
                            announceWin.Hide();
                        if (quoteWin != null)
                            quoteWin.Hide();
                        if (priceWin != null)
                            priceWin.Hide();
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            if (riskWin != null)
                                riskWin.Hide();
                        }
                        if (mcgoWin != null)
                            mcgoWin.Hide();
                        if (allSettingWin != null)
                            allSettingWin.Hide();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Enables loginMenuItem directly on the current thread, unlike ShowLoginPage, which
        /// marshals its menu changes to the menu's thread. Any exception is logged.
        /// </summary>
        private void ReEnableLoginMenuItem()
        {
            try
            {
                loginMenuItem.Enabled = true;
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }


        /// <summary>
        /// Clears the stored password of the matching trade account and then tells the user. The
        /// two account panels are searched separately. In each panel, the first item whose broker
        /// name contains BrokerName as a substring and whose account equals LoginID exactly is
        /// reset, so at most one item per panel changes. Of the parameters, only LoginID,
        /// BrokerName and MsgText are read.
        /// </summary>
        private void ResetAccountPassword(string LoginID, string BrokerName, string MsgText, string date, string time, string MsgTitle, string msg, string URL)
        {
            try
            {
                foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                {
                    if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                    {
                        // The reset goes through TradeAccountAPI by broker ID. The item's
                        // in-memory password is blanked as well, so the panel no longer holds the
                        // old value.
                        TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                        // In the TW build the account is passed through Util.MaskID before
                        // logging; other builds log it in full.
                        if (Common.IsTW)
                            Func.SystemLogger(Define.LogStatus.Trace, instance, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + Util.MaskID(item.account));
                        else
                            Func.SystemLogger(Define.LogStatus.Trace, instance, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                        item.password = "";
                        break;
                    }
                }

                foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                {
                    if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                    {
                        TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                        if (Common.IsTW)
                            Func.SystemLogger(Define.LogStatus.Trace, instance, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + Util.MaskID(item.account));
                        else
                            Func.SystemLogger(Define.LogStatus.Trace, instance, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                        item.password = "";
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, instance, e.Message + Environment.NewLine + e.StackTrace);
            }

            try
            {
                // The notice is built even when no account matched, and a failure in the search
                // above does not stop it. MsgText is appended on a new line after the dialog's
                // existing text3 content.
                DialogWindow dw = new DialogWindow(98);
                dw.text3.Text += Environment.NewLine + MsgText;
                try
                {
                    // The dialog is owned by the main window only when the main window is meant to
                    // be shown and has loaded. With postfix "4" it is centred on the screen
                    // instead. If reading the main window throws, the fallback centres the dialog
                    // and puts it in the taskbar, so an unowned dialog can still be found.
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                }
                // Setting Topmost before Show and Activate brings the dialog to the front, and
                // clearing it afterwards lets other windows cover it later. Show is non-modal, so
                // the method returns while the notice stays open. Errors in this block are dropped
                // without logging.
                dw.Topmost = true;
                dw.Show();
                dw.Activate();
                dw.Topmost = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the user whether to reconnect one broker login. The dialog is modal, so the calling
        /// thread waits here. Only an explicit true DialogResult triggers ConnectionWindow's
        /// DisconnectAndConnect for BrokerID and LoginID. A false or null result, as when the
        /// dialog is just closed, only logs the cancellation. broker_name and LoginID are passed to
        /// the dialog as one space-joined string.
        /// </summary>
        private void ShowMsgBox(string LoginID, string BrokerID, string broker_name, string MsgText, string date, string time, string MsgTitle, string msg, string URL)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Trace, this, "詢問是否 斷線重連 " + BrokerID + " " + LoginID);
                DialogWindow dw = new DialogWindow(78, true, "", broker_name + " " + LoginID);
                try
                {
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                }
                // Topmost is left set because the modal dialog is closed before execution
                // continues.
                dw.Topmost = true;
                dw.ShowDialog();

                if (dw.DialogResult.HasValue && dw.DialogResult.Value)
                {
                    APPManager.SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Trace, this, "斷線重連 取消 " + BrokerID + " " + LoginID);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Wraps ShowAnnouncement so that a failure while showing an announcement is logged rather
        /// than thrown to the caller.
        /// </summary>
        private void TryShowAnnouncement(string date, string time, string MsgTitle, string msg, string URL)
        {
            try
            {
                ShowAnnouncement(date, time, MsgTitle, msg, URL);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Resets the stored password for the broker and investor of one connection. SelectBrokerID
        /// is preferred, and BrokerID is used when it is null or empty. If the chosen ID lists
        /// several brokers, only the part before the first comma is kept: "A1,B2" gives "A1". A
        /// comma at position 0 does not trigger the split, so ",B2" is passed whole.
        /// </summary>
        private void ResetAccountPassword(APPManager.SystemManager.ConnectionData connData)
        {
            try
            {
                string BrokerID = connData.SelectBrokerID;
                if (string.IsNullOrEmpty(connData.SelectBrokerID))
                {
                    BrokerID = connData.BrokerID;
                }
                if (BrokerID.IndexOf(",") > 0)
                {
                    BrokerID = BrokerID.Split(',')[0];
                }

                TradeAccountAPI.ResetAccountPassword(BrokerID, connData.InventorID);
                // The log prints both raw broker fields rather than the ID actually used, and
                // masks InventorID only in the TW build.
                if (Common.IsTW)
                    Func.SystemLogger(Define.LogStatus.Trace, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + Util.MaskID(connData.InventorID));
                else
                    Func.SystemLogger(Define.LogStatus.Trace, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Removes the broker/login pair through connWin.DeleteAccount; message and fromMCGO do not
        /// affect what happens. Any failure, including connWin being null, is logged against
        /// Application.Current.
        /// </summary>
        private void ReLogin(string BrokerID, string LoginID, string message, bool fromMCGO = false)
        {
            try
            {
                connWin.DeleteAccount(BrokerID, LoginID);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Shows the blacklist notice and may shut the application down. EnableBlackListProcess "2"
        /// closes the system whatever the user does; any other value closes it only when the
        /// window's DialogResult is true. If a blacklist window is already open and loaded, that
        /// window is updated with the new data instead of a second one being opened.
        /// </summary>
        private void ShowBlackList(string EnableBlackListProcess, string msg)
        {
            try
            {
                if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                {
                    // In this branch the window is not shown again, so the DialogResult checked
                    // below is whatever it holds at this moment.
                    BlackListWindow.self.SetData(EnableBlackListProcess, msg);
                    BlackListWindow.self.Topmost = true;
                    DialogWindow.list_all_dialogWindow.Add(BlackListWindow.self);
                    if (EnableBlackListProcess == "2")
                    {
                        Func.SystemLogger(Define.LogStatus.Trace, this, "MsgCode=-268 --> CloseSystem by force");
                        bool b = true;
                        this.CloseSystem(b, false, true);
                    }
                    else
                    {
                        if (BlackListWindow.self != null)
                        {
                            if (BlackListWindow.self.DialogResult.HasValue && BlackListWindow.self.DialogResult.Value)
                            {
                                Func.SystemLogger(Define.LogStatus.Trace, this, "MsgCode=-268 --> CloseSystem by user");
                                bool b = true;
                                this.CloseSystem(b, false, true);
                            }
                        }
                    }
                }
                else
                {
                    // A new window is centred, made topmost, registered in
                    // DialogWindow.list_all_dialogWindow and shown modally, so the decision below
                    // waits until the user closes it.
                    BlackListWindow win = new BlackListWindow(EnableBlackListProcess, msg);
                    try
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }
                    win.Topmost = true;
                    DialogWindow.list_all_dialogWindow.Add(win);
                    win.ShowDialog();
                    // With "2" the forced close runs after the dialog closes, whatever its result.
                    if (EnableBlackListProcess == "2")
                    {
                        Func.SystemLogger(Define.LogStatus.Trace, this, "MsgCode=-268 --> CloseSystem by force");
                        bool b = true;
                        this.CloseSystem(b, false, true);
                    }
                    else if (win.DialogResult.HasValue && win.DialogResult.Value)
                    {
                        Func.SystemLogger(Define.LogStatus.Trace, this, "MsCode=-268 --> CloseSystem by user");
                        bool b = true;
                        this.CloseSystem(b, false, true);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Opens a non-modal, screen-centred dialog that carries MCVipPayUrl and appears in the
        /// taskbar. It has no owner, so it does not depend on the main window being shown. Errors
        /// are dropped without logging.
        /// </summary>
        private void ShowMCGO(string MCVipPayUrl)
        {
            try
            {
                DialogWindow dw = new DialogWindow(95, true, "", MCVipPayUrl);
                try
                {
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dw.ShowInTaskbar = true;
                }
                dw.Topmost = true;
                dw.Show();
                dw.Activate();
                dw.Topmost = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the expiry date to the status bar on the UI thread. Dispatcher.Invoke is
        /// synchronous, so the caller waits until the dispatcher runs the call at Background
        /// priority, after higher-priority work. Nothing happens when the status bar does not
        /// exist.
        /// </summary>
        private void Show_Expire(string date)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (StatusBar.self != null)
                    StatusBar.self.ShowExpire(date);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Works out the days of membership left and stores the result in the static
        /// member_left_day, member_expire and is_member_expired. Region-to-permission-level pairs
        /// come from TACRegion and TAC_Permission_Level when the TACConfig/w2022 setting reads
        /// true. Otherwise they come from licence INI files on drives C and D, under keys "1" and
        /// "2". The level for TACRegion is then turned into an expiry date through memberAPI.
        /// </summary>
        public static void ShowExpire_by_member_permission()
        {
            try
            {
                var dict_expire = new Dictionary<string, string>(); //key: TAC_Region, value: Permission_Level

                if (Common.config.Read("TACConfig", "w2022"))
                {
                    // With the setting on, an empty TACRegion leaves the dictionary empty, so
                    // nothing below changes.
                    if (TACRegion != "")
                    {
                        dict_expire[TACRegion] = TAC_Permission_Level;
                    }
                }
                else
                {
                    if (!dict_expire.ContainsKey("1"))
                    {
                        // An INI file is read only if it exists, and its entry is added only when
                        // Permission_Level is not null or empty. A missing file leaves that region
                        // out.
                        if (File.Exists("C:\\i4Trader_Web_Server\\v10\\SetProLicenses.ini"))
                        {
                            ReadINIReadOnly ini = new ReadINIReadOnly();
                            ini.Open("C:\\i4Trader_Web_Server\\v10\\SetProLicenses.ini");
                            var value = ini.Read("TAC1", "Permission_Level");
                            if (!string.IsNullOrEmpty(value))
                            {
                                dict_expire["1"] = value;
                            }
                        }
                    }

                    if (!dict_expire.ContainsKey("2"))
                    {
                        if (File.Exists("D:\\i4Trader_Web_Server\\v10\\SetProLicenses.ini"))
                        {
                            ReadINIReadOnly ini = new ReadINIReadOnly();
                            ini.Open("D:\\i4Trader_Web_Server\\v10\\SetProLicenses.ini");
                            var value = ini.Read("TAC2", "Permission_Level");
                            if (!string.IsNullOrEmpty(value))
                            {
                                dict_expire["2"] = value;
                            }
                        }
                    }
                }
                foreach (var kv in dict_expire)
                {
                    Logger.Trace("[ShowExpire_by_member_permission] TACRegion=" + kv.Key + " Permission_Level=" + kv.Value);
                }

                foreach (var kv in dict_expire)
                {
                    try
                    {
                        string value = "";
                        // The lookup uses TACRegion rather than the loop key, so the result
                        // depends only on whether TACRegion is one of the gathered keys. When it
                        // is, each pass computes the same value, and the strict comparison below
                        // stores it only on the first pass. int.TryParse skips non-numeric levels.
                        if (dict_expire.TryGetValue(TACRegion, out value))
                        {
                            int nValue = 0;
                            if (int.TryParse(value, out nValue))
                            {
                                string v = memberAPI.GetPermissionExpire(nValue);
                                System.Diagnostics.Trace.WriteLine("GetPermissionExpire(" + nValue + ") = " + v);
                                // Convert.ToDateTime parses the API string with the current
                                // culture; an unparsable value throws into the per-entry catch.
                                // dt1 is today's date with no time part, so the time of day does
                                // not shorten span.Days. Worked cases: an expiry 5 days after
                                // today gives 5, which is below 7, so the flag is set. An expiry 3
                                // days ago gives -3, which is stored as 0 and also flagged.
                                var dt = Convert.ToDateTime(v);
                                v = dt.ToString("yyyy/MM/dd");
                                var dt1 = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy/MM/dd"), System.Globalization.CultureInfo.InvariantCulture);
                                var span = dt.Subtract(dt1);
                                // int.MinValue marks that no value has been computed yet, so the
                                // first result is always taken. After that only a smaller day
                                // count replaces it. This method only ever sets is_member_expired
                                // to true and never clears it.
                                if (MainContent.member_left_day == int.MinValue ||
                                    span.Days < MainContent.member_left_day)
                                {
                                    member_left_day = span.Days;
                                    if (member_left_day < 0)
                                        member_left_day = 0;
                                    member_expire = v;
                                    Logger.Debug(instance, "1 member_expire=" + member_expire);
                                    if (MainContent.member_left_day < 7)
                                    {
                                        MainContent.is_member_expired = true;
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, instance, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, instance, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// The same synchronous Background-priority hand-off as Show_Expire, but it calls
        /// ShowExpireAsp. A failure during the dispatch is logged instead of reaching the caller.
        /// </summary>
        private void Show_Expire_asp(string date)
        {
            try
            {
                try
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (StatusBar.self != null)
                            StatusBar.self.ShowExpireAsp(date);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Error, instance, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, instance, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user confirm a forced login and then repeats the login through the login
        /// window. When Common.loginData.ForceLogin is already set, the login is repeated at once
        /// with onlyLoginDCore false and no session ID, and no prompt is shown. Otherwise the user
        /// either picks one of the listed DCore sessions or confirms a generic notice, and only a
        /// true DialogResult leads to the login call.
        /// </summary>
        private void ShowForceLogin(string dcoreSessions, bool onlyLoginDCore)
        {
            try
            {
                if (Common.loginData.ForceLogin)
                {
                    // The retry needs loginWin to be a TCoreLoginWindow5; any other window type
                    // means no login call is made.
                    var loginWin4 = loginWin as TCoreLoginWindow5;
                    if (loginWin4 != null)
                    {
                        loginWin4.DoLogin(true, 0, true, false, "");
                    }
                }
                else
                {
                    string sid = "";
                    bool doLogin = false;
                    JArray sessions = null;
                    if (!string.IsNullOrEmpty(dcoreSessions))
                    {
                        // Parse errors are swallowed. Valid JSON that is not an array also leaves
                        // sessions null. Both cases, and an empty array, fall through to the
                        // generic confirmation dialog.
                        try
                        {
                            var obj = JsonConvert.DeserializeObject(dcoreSessions);
                            if (obj != null)
                            {
                                sessions = obj as JArray;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (sessions != null && sessions.Count > 0)
                    {
                        ForceLoginWindow win = new ForceLoginWindow(dcoreSessions);
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        // When both windows are available, the loaded login window becomes the
                        // owner because it is assigned last.
                        if (loginWin.IsLoaded)
                        {
                            win.Owner = loginWin;
                        }
                        win.ShowDialog();
                        if (win.DialogResult.HasValue && win.DialogResult.Value)
                        {
                            doLogin = true;
                            // The first selected session's Sid is sent with the login. If the user
                            // confirms without selecting one, sid stays empty.
                            foreach (DCoreSessionData data in win.datas)
                            {
                                if (data.IsSelect)
                                {
                                    sid = data.Sid;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The generic notice joins three resource strings on separate lines. A
                        // null resource adds nothing but its line break.
                        string text = Func.GetResource("ForceLoginWindow.k04", "")?.ToString() + Environment.NewLine
                            + Func.GetResource("ForceLoginWindow.k05", "")?.ToString() + Environment.NewLine
                            + Func.GetResource("ForceLoginWindow.k06", "")?.ToString();
                        TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dw.Owner = Application.Current.MainWindow;
                        }
                        if (loginWin.IsLoaded)
                        {
                            dw.Owner = loginWin;
                        }
                        dw.txtBlock1.Text = text;
                        dw.Width = 350d;
                        dw.ShowDialog();
                        if (dw.DialogResult.HasValue && dw.DialogResult.Value)
                        {
                            doLogin = true;
                        }
                    }

                    // A cancelled dialog leaves doLogin false, so no login is tried. Otherwise the
                    // chosen sid and the caller's onlyLoginDCore are passed to DoLogin along with
                    // the force flags.
                    if (doLogin)
                    {
                        var loginWin4 = loginWin as TCoreLoginWindow5;
                        if (loginWin4 != null)
                        {
                            loginWin4.DoLogin(true, 0, true, onlyLoginDCore, sid);
                        }
                        else
                        {
                            var loginWin5 = loginWin as TCoreLoginWindow5;
                            if (loginWin5 != null)
                            {
                                loginWin5.DoLogin(true, 0, true, onlyLoginDCore, sid);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
