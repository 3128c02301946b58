/*
 * Handles topics from the trading backend's web message channel: password-change demands, CTP
 * settlement confirmations, one-step and two-step verification codes, and tray notifications. Each
 * handler takes the same five parameters, parses strParam, shows a window, and replies by
 * publishing a topic through memberAPI or by sending a query through QuoteAPI or memberAPI. Shared
 * state includes dict_changePwd_win and dict_settlementWin, which hold one window per
 * broker-account key, the account lists that switch settlement behaviour, and
 * DialogWindow.list_all_dialogWindow. On several password paths the handlers set
 * bNeedReconnectTCore, force-kill the TCore process and then call WaitTCoreExit, always in that
 * order. Each handler wraps its whole body in a try block that logs any exception.
 */
using CertificateManager;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;
using TCoreAPI.Define;
namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Handles the password topics. Outside the RENLANO case, strParam is a colon-separated
        /// string whose second field is the broker-account key. For example, "P:1234-5678:Ignore"
        /// gives the key "1234-5678" and also turns on the ignore-old-password flag for a
        /// first-time change.
        /// </summary>
        private void HandleOnReceiveWebMsg(string strTopic, string strParam, string pvparam, int lParam, string retParam)
        {
            try
            {
                // This is filled with "broker-account" only when the dash fields of a 90-day
                // message are parsed. The dialog path below uses it in place of the colon field
                // when it is non-empty.
                string _broker_acc = "";
                // On a TW RENLANO system, the three password topics are handled here and the
                // method returns. Outside RENLANO, the first two go to the change-password dialog
                // below and the 90-day topic goes to the tail of the method.
                if ((strTopic == "TRADE.FIRSTNEEDCHANGE" || strTopic == "TRADE.EXPIRENEEDCHANGE" || strTopic == "TRADE.90DAYSEXPIRENEEDCHANGE") && Common.IsTW && TCSystemName.Contains("RENLANO"))
                {
                    // The shared loading dialog is closed and its reference cleared, so later
                    // checks see no loading dialog while the modal prompt is up.
                    if (Common.loadingDialog != null && Common.loadingDialog.IsLoaded && Common.loadingDialog != null)
                    {
                        Common.loadingDialog.Close();
                        Common.loadingDialog = null;
                    }
                    if (strTopic == "TRADE.FIRSTNEEDCHANGE" || strTopic == "TRADE.EXPIRENEEDCHANGE")
                    {
                        // This is a message-only dialog with its No button hidden, so the user can
                        // only acknowledge it. Its result is not read, and the change-password
                        // page opens after it closes whatever the user does.
                        DialogWindow dw = new DialogWindow(isopencloseaccount: false);
                        dw.Owner = MainContent.loginWin;
                        dw.ShowInTaskbar = false;
                        dw.Topmost = true;
                        dw.Width = 350.0;
                        dw.btn_no.Visibility = Visibility.Collapsed;
                        if (strTopic == "TRADE.FIRSTNEEDCHANGE")
                        {
                            dw.txtBlock1.Text = Func.GetResource("APPM.k1901", "First Time Login Change Password").ToString();
                        }
                        else if (strTopic == "TRADE.EXPIRENEEDCHANGE")
                        {
                            dw.txtBlock1.Text = Func.GetResource("APPM.k1922", "Password Expired Change Password").ToString();
                        }
                        else if (strTopic == "TRADE.90DAYSEXPIRENEEDCHANGE")
                        {
                            dw.txtBlock1.Text = Func.GetResource("APPM.k99085", "Password Expired Change Password").ToString();
                        }
                        dw.ShowDialog();
                        Logger.Debug(this, "RENLANO 版本 -> 開啟 ChangePwdUrl 網頁");
                        // ChangePwdUrl comes from the app's permanent global data. When it is
                        // empty the problem is only logged, and TCore is left running.
                        string url = Func.GetAppGlobalPermanentData("ChangePwdUrl", "");
                        if (!string.IsNullOrEmpty(url))
                        {
                            ShowWebPage(null, url, isShowContainer: false, isNeedReconnectTCore: true);
                            // bNeedReconnectTCore is raised before TCore is force-killed. Every
                            // kill in this method is followed by WaitTCoreExit.
                            bNeedReconnectTCore = true;
                            Logger.Debug(this, "call KillProcess 43");
                            KillProcess("TCore", isContainOpenIE: false, isForceKillProcess: true, isCmdKill: false);
                            WaitTCoreExit();
                        }
                        else
                        {
                            Logger.Debug(this, "RENLANO 版本 -> 開啟 ChangePwdUrl 網頁 --> 取不到 ChangePwdUrl 設定");
                        }
                    }
                    else if (strTopic == "TRADE.90DAYSEXPIRENEEDCHANGE")
                    {
                        // The second colon field is split on '-'. Field 0 is unused, 1 is the
                        // broker, 2 is the account, and 3 and 4 are tags. For example,
                        // "T:x-B1-A1-t1-t2" gives _broker_acc "B1-A1", tag1 "t1" and tag2 "t2".
                        // Fewer than five dash fields throws IndexOutOfRangeException, which the
                        // outer catch logs.
                        string[] array = strParam.Split(':')[1].Split('-');
                        string broker = array[1];
                        _broker_acc = broker + "-" + array[2];
                        _ = array[1];
                        string tag1 = array[3];
                        string tag2 = array[4];
                        // This confirmation dialog is built with the code 105 and a close button.
                        // It is modal, so its DialogResult is ready when ShowDialog returns.
                        DialogWindow dw3 = new DialogWindow(105, isShowCloseBtn: true, "", "", isKeyboardYes: true);
                        dw3.Owner = MainContent.loginWin;
                        dw3.ShowInTaskbar = false;
                        dw3.Topmost = true;
                        dw3.Width = 350.0;
                        dw3.ShowDialog();
                        // Only an explicit true result opens the change page. Unlike the
                        // first-time and expired branch, TCore is not killed here.
                        if (dw3.DialogResult.HasValue && dw3.DialogResult.GetValueOrDefault())
                        {
                            Logger.Debug(this, "RENLANO 版本 -> 開啟 ChangePwdUrl 網頁");
                            string url2 = Func.GetAppGlobalPermanentData("ChangePwdUrl", "");
                            if (!string.IsNullOrEmpty(url2))
                            {
                                ShowWebPage(null, url2, isShowContainer: false, isNeedReconnectTCore: true);
                            }
                            else
                            {
                                Logger.Debug(this, "RENLANO 版本 -> 開啟 ChangePwdUrl 網頁 --> 取不到 ChangePwdUrl 設定");
                            }
                        }
                        else if (!string.IsNullOrEmpty(tag1) && !string.IsNullOrEmpty(tag2))
                        {
                            object publishResult = "";
                            memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, _broker_acc + "[,][,][,]0", ref publishResult);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[HandleMemberAPIOnSetTopic] send topic TRADE.CHANGE_PASSWORD " + _broker_acc);
                        }
                    }
                    // The RENLANO case never reaches the native change-password dialog below.
                    return;
                }

                // Topics other than the 90-day one get the native change-password dialog. These
                // include FIRSTNEEDCHANGE, EXPIRENEEDCHANGE, WEAKEXPIRENEEDCHANGE and anything
                // else routed here.
                if (!(strTopic == "TRADE.90DAYSEXPIRENEEDCHANGE"))
                {
                    // A strParam with no colon makes as1[1] throw, and the outer catch logs it.
                    List<string> as1 = strParam.Split(':').ToList();
                    string brokerAccKey = as1[1];
                    if (!string.IsNullOrEmpty(_broker_acc))
                    {
                        brokerAccKey = _broker_acc;
                    }

                    // At most one dialog is kept per account key. Any dialog already open for this
                    // key is closed before the new one takes its place in dict_changePwd_win.
                    DialogWindow_ChangePassword changePwdWin = null;
                    if (dict_changePwd_win.ContainsKey(brokerAccKey))
                    {
                        changePwdWin = dict_changePwd_win[brokerAccKey];
                    }
                    changePwdWin?.Close();
                    GrayWindow(IsGray: true);
                    bool IgnoreOldPwd = false;
                    // The ":Ignore" marker matters only for a first-time change. The flag is
                    // passed straight to the dialog's constructor.
                    if (strTopic == "TRADE.FIRSTNEEDCHANGE" && strParam.Contains(":Ignore"))
                    {
                        IgnoreOldPwd = true;
                    }
                    changePwdWin = new DialogWindow_ChangePassword(0, IgnoreOldPwd);
                    dict_changePwd_win[brokerAccKey] = changePwdWin;
                    // Without a 90-day account, the dialog receives the full strParam, prefix
                    // included. Otherwise it receives the first colon field joined by ':' to the
                    // dash-derived account.
                    if (string.IsNullOrEmpty(_broker_acc))
                    {
                        changePwdWin.m_broker_account = strParam;
                    }
                    else
                    {
                        changePwdWin.m_broker_account = as1[0] + ":" + _broker_acc;
                    }
                    // The title follows the topic, and any unrecognised topic gets the "password
                    // expired" title.
                    if (strTopic == "TRADE.FIRSTNEEDCHANGE")
                    {
                        changePwdWin.Title = Func.GetResource("APPM.k1901", "First Time Login Change Password").ToString();
                    }
                    else if (strTopic == "TRADE.WEAKEXPIRENEEDCHANGE")
                    {
                        changePwdWin.Title = Func.GetResource("APPM.k1921", "Weak Password Expired Change Password").ToString();
                    }
                    else if (strTopic == "TRADE.EXPIRENEEDCHANGE")
                    {
                        changePwdWin.Title = Func.GetResource("APPM.k1922", "Password Expired Change Password").ToString();
                    }
                    else
                    {
                        changePwdWin.Title = Func.GetResource("APPM.k1922", "Password Expired Change Password").ToString();
                    }
                    changePwdWin.ShowInTaskbar = false;
                    changePwdWin.Topmost = true;
                    // The dialog is registered in the shared list of open dialog windows before it
                    // is shown.
                    DialogWindow.list_all_dialogWindow.Add(changePwdWin);
                    // With MainWindowPostfix "4" the dialog is centred on the screen. In every
                    // other case the main window is shown greyed behind it.
                    if (MainWindowPostfix == "4")
                    {
                        changePwdWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        ShowMainWindow(IsGray: true);
                    }
                    // First-time change accounts are recorded in list_changePwd_brokerAcc, and
                    // each key is stored once.
                    if (strTopic == "TRADE.FIRSTNEEDCHANGE" && !list_changePwd_brokerAcc.Contains(brokerAccKey))
                    {
                        list_changePwd_brokerAcc.Add(brokerAccKey);
                    }
                    // This call blocks until the dialog closes, and all the result handling below
                    // runs after that.
                    changePwdWin.ShowDialog();
                    if (dict_changePwd_win.ContainsKey(strParam))
                    {
                        dict_changePwd_win.Remove(strParam);
                    }
                    // A dialog closed with no DialogResult falls through to the return, and
                    // nothing more is done. On TW, any result ends with a TCore restart.
                    if (changePwdWin != null && changePwdWin.DialogResult.HasValue)
                    {
                        if (Common.IsTW)
                        {
                            if (Common.loadingDialog != null && Common.loadingDialog.IsLoaded && Common.loadingDialog != null)
                            {
                                Common.loadingDialog.Close();
                                Common.loadingDialog = null;
                            }
                            changePwdWin = null;
                            bNeedReconnectTCore = true;
                            Logger.Debug(this, "call KillProcess 13");
                            KillProcess("TCore", isContainOpenIE: false, isForceKillProcess: true, isCmdKill: false);
                            WaitTCoreExit();
                        }
                        else if (changePwdWin.DialogResult.GetValueOrDefault())
                        {
                            changePwdWin = null;
                            if (login_id != "")
                            {
                                if (connWin != null)
                                {
                                    connWin.Show();
                                    connWin.Activate();
                                    Common.ShowWindowInCurrentScreen(connWin);
                                }
                                else
                                {
                                    ShowMainWindow(IsGray: true);
                                }
                            }
                        }
                        else
                        {
                            if (Common.IsTW)
                            {
                                if (Common.loadingDialog != null && Common.loadingDialog.IsLoaded && Common.loadingDialog != null)
                                {
                                    Common.loadingDialog.Close();
                                    Common.loadingDialog = null;
                                }
                                bNeedReconnectTCore = true;
                                Logger.Debug(this, "call KillProcess 14");
                                KillProcess("TCore", isContainOpenIE: false, isForceKillProcess: true, isCmdKill: false);
                                WaitTCoreExit();
                            }
                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                if (login_id != "")
                                {
                                    changePwdWin = null;
                                    if (connWin != null)
                                    {
                                        connWin.Show();
                                        connWin.Activate();
                                        Common.ShowWindowInCurrentScreen(connWin);
                                    }
                                    else
                                    {
                                        ShowMainWindow(IsGray: true);
                                    }
                                }
                            }
                            else
                            {
                                // In all remaining configurations, a failed or cancelled change
                                // restarts TCore.
                                changePwdWin = null;
                                bNeedReconnectTCore = true;
                                Logger.Debug(this, "call KillProcess 15");
                                KillProcess("TCore", isContainOpenIE: false, isForceKillProcess: true, isCmdKill: false);
                                WaitTCoreExit();
                            }
                        }
                    }
                    return;
                }
                // This is the same field layout as the RENLANO 90-day branch. An optional sixth
                // dash field carries the expiry text shown to the user.
                string[] array4 = strParam.Split(':')[1].Split('-');
                string broker2 = array4[1];
                _broker_acc = broker2 + "-" + array4[2];
                _ = array4[1];
                string tag4 = array4[3];
                string tag5 = array4[4];
                string expiremsg = "";
                if (array4.Length > 5)
                {
                    expiremsg = array4[5];
                }
                if (string.IsNullOrEmpty(expiremsg))
                {
                    expiremsg = "您已超過 90 天未變更密碼";
                }
                // This is the 90-day prompt used outside RENLANO. The prompt carries the account
                // in broker_acc and is added to the shared list of 90-day dialogs.
                DialogWindow dw2 = new DialogWindow(105, isShowCloseBtn: true, "", "", isKeyboardYes: true);
                dw2.Owner = MainContent.loginWin;
                dw2.ShowInTaskbar = false;
                dw2.Topmost = true;
                dw2.Width = 350.0;
                dw2.broker_acc = _broker_acc;
                DialogWindow.list_90DAYSEXPIRENEEDCHANGE_dialogWindow.Add(dw2);
                // Cancelling publishes TRADE.CHANGE_PASSWORD with the "[,][,][,]0" suffix, the
                // same message as the RENLANO decline path. It is sent only when both tags are
                // non-empty.
                dw2.btn_cancel.Click += delegate
                {
                    if (!string.IsNullOrEmpty(tag4) && !string.IsNullOrEmpty(tag5))
                    {
                        object publishResult = "";
                        memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, _broker_acc + "[,][,][,]0", ref publishResult);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[HandleMemberAPIOnSetTopic] send topic TRADE.CHANGE_PASSWORD " + _broker_acc);
                    }
                };
                // The result of ShowDialog is not read here. The only reply this path sends is the
                // one raised by the cancel button's Click handler.
                dw2.ShowDialog();
            }
            catch (Exception e1)
            {
                // Parse failures from short or malformed strParam values end here, after the
                // message and stack trace are logged.
                Func.SystemLogger(LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Shows or updates the settlement confirmation for one account, or confirms it
        /// automatically. A strParam ending in ",OK" creates no window and leaves the key empty, so
        /// the method returns early. One window is kept per key in dict_settlementWin and reused
        /// through ShowMessage.
        /// </summary>
        private void HandleOnReceiveWebMsg_CTP_SETTLEMENT(string strTopic, string strParam, string pvparam, int lParam, string retParam)
        {
            try
            {
                string text = "";
                ShowSettlementWindow showSettlementWindow = null;
                if (!strParam.EndsWith(",OK"))
                {
                    // An '@'-separated message with at least four fields uses its first field as
                    // the key and mode 1. For example, "B1-A1@a@b@c" gives the key "B1-A1".
                    string[] array = strParam.Split('@');
                    if (array.Count() >= 4)
                    {
                        text = array[0];
                        if (dict_settlementWin.ContainsKey(text))
                        {
                            showSettlementWindow = dict_settlementWin[text];
                            showSettlementWindow.ShowMessage(strParam, 1);
                        }
                        else
                        {
                            showSettlementWindow = new ShowSettlementWindow(strParam, 1);
                            dict_settlementWin[text] = showSettlementWindow;
                        }
                    }
                    else
                    {
                        // Shorter messages use mode 0. The key is the text before the first ':'
                        // and then before the first '@', so "B1-A1@x:msg" gives "B1-A1". With no
                        // colon the key stays empty, and the window is still stored under ""
                        // before the early return below.
                        string[] array2 = strParam.Split(':');
                        if (array2.Length > 1)
                        {
                            text = array2[0];
                            text = text.Split('@')[0];
                        }
                        if (dict_settlementWin.ContainsKey(text))
                        {
                            showSettlementWindow = dict_settlementWin[text];
                            showSettlementWindow.ShowMessage(strParam, 0);
                        }
                        else
                        {
                            showSettlementWindow = new ShowSettlementWindow(strParam, 0);
                            dict_settlementWin[text] = showSettlementWindow;
                        }
                    }
                }
                // A non-empty key always means showSettlementWindow was assigned above, so the
                // code below can use it without a null check.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                // An empty or "Algo" LoginWindowKey forces the auto-check setting to "1". Any
                // other value reads ShowAutoCheckSettlement, which defaults to "0".
                string systemVersion = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                string showAutoCheckSettlement = "";
                if (systemVersion != "Algo" && systemVersion != "")
                {
                    showAutoCheckSettlement = Func.GetAppCommonProperty("ShowAutoCheckSettlement", "0").ToString();
                }
                else
                {
                    showAutoCheckSettlement = "1";
                }
                // Accounts in list_autoCheckSettlement_account are confirmed at once by publishing
                // "broker_acc,OK" when the setting is not "0", and the window is never shown.
                if (list_autoCheckSettlement_account.Contains(text) && !(showAutoCheckSettlement == "0"))
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "AutoCheckSettlement broker_acc=" + text);
                    if (Common.IsTW)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "(auto) send topic CTP_SETTLEMENT lParam=0 ,OK");
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + showSettlementWindow.broker_acc + ",OK");
                    }
                    object autoPublishResult = "";
                    memberAPI.TopicPublish("CTP_SETTLEMENT", 0, showSettlementWindow.broker_acc + ",OK", ref autoPublishResult);
                    return;
                }
                Func.SystemLogger(LogStatus.DEBUG, this, "NO AutoCheckSettlement broker_acc=" + text);
                try
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "show settlement window broker_acc=" + text);
                    // Show is not modal, so execution continues straight to the margin-center
                    // check and the DialogResult test below.
                    showSettlementWindow.Show();
                    showSettlementWindow.Activate();
                }
                catch (Exception e3)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, e3.Message + Environment.NewLine + e3.StackTrace);
                }
                try
                {
                    // Every suppressed account is logged before the current key is checked against
                    // the list.
                    foreach (string account in list_do_not_show_margin_center_url)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url......" + account);
                    }
                    // A listed account suppresses the margin-center page once, because its entry
                    // is removed here. The next settlement for that account opens the page again
                    // unless it is added back.
                    if (!list_do_not_show_margin_center_url.Contains(text))
                    {
                        bool showWindow = true;
                        foreach (APPManager.SystemManager.ConnectionData item in APPManager.SystemManager.ConnectionWindow.connDatas_login)
                        {
                            // Logged connections are matched by "BrokerID-InventorID". The page is
                            // skipped for account type "S", and for types containing "O" that have
                            // a non-empty Level.
                            if (text == item.BrokerID + "-" + item.InventorID && (item.AccountType == "S" || (item.AccountType.Contains("O") && item.Level != "")))
                            {
                                showWindow = false;
                                Func.SystemLogger(LogStatus.DEBUG, this, "AccountType=" + item.AccountType + " Level=" + item.Level + " --> no need to show Margin Center web page");
                                break;
                            }
                        }
                        if (showWindow)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url do not have " + text + " -> show Margin Center web page");
                            string url = Func.GetAppGlobalPermanentData("MarginCenterUrl", "");
                            if (url != "")
                            {
                                // MarginCenterUrl is handed to Process.Start. An empty setting
                                // opens nothing, and any exception in this block is swallowed
                                // without logging.
                                Process.Start(new ProcessStartInfo(url));
                            }
                        }
                    }
                    else
                    {
                        list_do_not_show_margin_center_url.Remove(text);
                        Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url remove " + text);
                    }
                }
                catch (Exception)
                {
                }
                // The manual confirmation publishes the same "broker_acc,OK" message as the
                // automatic path, but only when the window's DialogResult is true.
                if (showSettlementWindow.DialogResult.HasValue && showSettlementWindow.DialogResult.GetValueOrDefault())
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "(manual) send topic CTP_SETTLEMENT lParam=0 strParam=" + showSettlementWindow.broker_acc + ",OK");
                    object manualPublishResult = "";
                    memberAPI.TopicPublish("CTP_SETTLEMENT", 0, showSettlementWindow.broker_acc + ",OK", ref manualPublishResult);
                }
            }
            catch (Exception e2)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Collects a verification code for the account mask in strParam and sends it back. A true
        /// result sends "PASSWORD=" followed by the code, a false result sends an empty
        /// "PASSWORD=", and a closed window with no result sends nothing.
        /// </summary>
        private void HandleOnReceiveWebMsg_AUTHENTICATION(string strTopic, string strParam, string pvparam, int lParam, string retParam)
        {
            try
            {
                AuthenticationWindow authenticationWindow = new AuthenticationWindow(strParam);
                // The owner checks run in order and each match overrides the previous one, so the
                // order of priority is win_broker, then connWin, then the main window.
                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.Visibility == Visibility.Visible && Application.Current.MainWindow.IsLoaded)
                {
                    authenticationWindow.Owner = Application.Current.MainWindow;
                }
                if (connWin != null && connWin.Visibility == Visibility.Visible)
                {
                    authenticationWindow.Owner = connWin;
                }
                if (win_broker != null && win_broker.Visibility == Visibility.Visible)
                {
                    authenticationWindow.Owner = win_broker;
                }
                authenticationWindow.Topmost = true;
                DialogWindow.list_all_dialogWindow.Add(authenticationWindow);
                authenticationWindow.ShowDialog();
                string text = authenticationWindow.textBox_code.Text;
                string strQueryParam = "";
                if (authenticationWindow.DialogResult.HasValue)
                {
                    if (authenticationWindow.DialogResult.GetValueOrDefault())
                    {
                        strQueryParam = "PASSWORD=" + text;
                    }
                    else
                    {
                        strQueryParam = "PASSWORD=";
                    }
                    // The password is masked for the log only. "PASSWORD=1234" is logged as
                    // "PASSWORD=***", and an empty "PASSWORD=" stays unchanged because the pattern
                    // needs at least one character.
                    string strLogQueryParam = Regex.Replace(strQueryParam, "PASSWORD=[^&]+", "PASSWORD=***");
                    // QuoteAPI is used first and memberAPI only when QuoteAPI is null. If both are
                    // null, nothing is sent. The memberAPI call appends the account mask to the
                    // parameter string itself.
                    if (QuoteAPI != null)
                    {
                        QuoteAPI.GeneralQuery(0, "VERTIFICATE", strQueryParam, 1, strParam);
                        Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE strQueryParam=" + strLogQueryParam + " strAcctMask=" + strParam);
                    }
                    else if (memberAPI != null)
                    {
                        memberAPI.DoSomething(10, 0, strQueryParam + "&ACCOUNT_MASK=" + strParam, "ACCOUNT:VERTIFICATE");
                        Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=" + 10.ToString() + " param2=" + strLogQueryParam + "&ACCOUNT_MASK=" + strParam + " param3=ACCOUNT:VERTIFICATE");
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
            }
        }

        /// <summary>
        /// Two-step variant of the verification prompt. The account mask comes from the window's
        /// broker_acc and not from strParam. The query leads with "ACCOUNT_MASK=" and adds the
        /// password, plus a flag set by the remember checkbox.
        /// </summary>
        private void HandleOnReceiveWebMsg_AUTHENTICATIONTWOSTEP(string strTopic, string strParam, string pvparam, int lParam, string retParam)
        {
            try
            {
                AuthenticationTwoStepWindow authenticationTwoStepWindow = new AuthenticationTwoStepWindow(strParam, pvparam);
                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.Visibility == Visibility.Visible && Application.Current.MainWindow.IsLoaded)
                {
                    authenticationTwoStepWindow.Owner = Application.Current.MainWindow;
                }
                if (connWin != null && connWin.Visibility == Visibility.Visible)
                {
                    authenticationTwoStepWindow.Owner = connWin;
                }
                if (win_broker != null && win_broker.Visibility == Visibility.Visible)
                {
                    authenticationTwoStepWindow.Owner = win_broker;
                }
                authenticationTwoStepWindow.Topmost = true;
                DialogWindow.list_all_dialogWindow.Add(authenticationTwoStepWindow);
                authenticationTwoStepWindow.ShowDialog();
                string text = authenticationTwoStepWindow.textBox_code.Text;
                string strQueryParam = "ACCOUNT_MASK=" + authenticationTwoStepWindow.broker_acc;
                // A window closed with no DialogResult sends nothing.
                if (!authenticationTwoStepWindow.DialogResult.HasValue)
                {
                    return;
                }
                if (authenticationTwoStepWindow.DialogResult.GetValueOrDefault())
                {
                    strQueryParam = strQueryParam + "&PASSWORD=" + text;
                }
                else
                {
                    strQueryParam += "&PASSWORD=";
                }
                // When the window has a contact list, the DDA-code query is sent with
                // ES9VERTIFICATETYPE N if remember is checked or T if not. Otherwise the plain
                // query is sent with EXPIRE 1 or 0.
                if (authenticationTwoStepWindow.list_contact != null)
                {
                    if (authenticationTwoStepWindow.checkBox_remember.IsChecked.GetValueOrDefault())
                    {
                        strQueryParam += "&ES9VERTIFICATETYPE=N";
                    }
                    else
                    {
                        strQueryParam += "&ES9VERTIFICATETYPE=T";
                    }
                    string strLogQueryParam = Regex.Replace(strQueryParam, "PASSWORD=[^&]+", "PASSWORD=***");
                    if (QuoteAPI != null)
                    {
                        QuoteAPI.GeneralQuery(0, "VERTIFICATE_DDA_CODE", strQueryParam, 1, authenticationTwoStepWindow.broker_acc);
                        Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE_DDA_CODE strQueryParam=" + strLogQueryParam + " strAcctMask=" + authenticationTwoStepWindow.broker_acc);
                    }
                    else if (memberAPI != null)
                    {
                        // The mask is already inside strQueryParam here, so the memberAPI call
                        // does not append it again as the one-step handler does.
                        memberAPI.DoSomething(10, 0, strQueryParam, "ACCOUNT:VERTIFICATE_DDA_CODE");
                        Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=" + 10.ToString() + " param2=" + strLogQueryParam + " param3=ACCOUNT:VERTIFICATE_DDA_CODE");
                    }
                }
                else
                {
                    if (authenticationTwoStepWindow.checkBox_remember.IsChecked.GetValueOrDefault())
                    {
                        strQueryParam += "&EXPIRE=1";
                    }
                    else
                    {
                        // For example, this produces "ACCOUNT_MASK=B1-A1&PASSWORD=9&EXPIRE=0" when
                        // remember is unchecked.
                        strQueryParam += "&EXPIRE=0";
                    }
                    string strLogQueryParam = Regex.Replace(strQueryParam, "PASSWORD=[^&]+", "PASSWORD=***");
                    if (QuoteAPI != null)
                    {
                        QuoteAPI.GeneralQuery(0, "VERTIFICATE", strQueryParam, 1, authenticationTwoStepWindow.broker_acc);
                        Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE strQueryParam=" + strLogQueryParam + " strAcctMask=" + authenticationTwoStepWindow.broker_acc);
                    }
                    else if (memberAPI != null)
                    {
                        memberAPI.DoSomething(10, 0, strQueryParam, "ACCOUNT:VERTIFICATE");
                        Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=" + 10.ToString() + " param2=" + strLogQueryParam + " param3=ACCOUNT:VERTIFICATE");
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
            }
        }

        /// <summary>
        /// Turns a JSON notification into a system-tray message. Title and Msg are required, and
        /// AppID is optional, with an empty string used when it is absent.
        /// </summary>
        private void HandleOnReceiveWebMsg_SHOW_NOTIFY(string strTopic, string strParam, string pvparam, int lParam, string retParam)
        {
            try
            {
                // JSON that parses to something other than an object, such as an array, is ignored
                // without any log entry.
                if (JsonConvert.DeserializeObject(strParam) is JObject jObject)
                {
                    // A missing Title or Msg makes the indexer return null, and the ToString call
                    // then throws. The catch below logs this along with the topic and the raw
                    // parameter.
                    string title = jObject["Title"].ToString();
                    string msg = jObject["Msg"].ToString();
                    string requesterId = "";
                    if (jObject["AppID"] != null)
                    {
                        requesterId = jObject["AppID"].ToString();
                    }
                    ShowSystemTrayMessage(title, msg, "", requesterId);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
            }
        }
    }
}
