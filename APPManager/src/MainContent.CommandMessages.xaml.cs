/*
 * Turns each JSON notification handed to DequeueCommandMsg into user-facing output. The method
 * reads MsgType, MsgCode and optional fields, builds a broker, login and account prefix, then
 * picks one branch by type and code to append localized resource text and order details. Some
 * codes also act: reconnect prompts, password resets, account deletion, blacklist handling that
 * may close the system, and notice or payment dialogs, all queued on the UI dispatcher. Mute and
 * sound settings come from app properties, and a tick-size cache and reused sound players live on
 * MainContent. Text that survives goes to ShowSystemTrayMessage, and announcements also go to
 * ShowAnnouncement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Timers;
using System.Configuration;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using System.IO;
using System.Windows.Threading;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Concurrent;
using TCTradeAdvAPILib;
using System.Runtime.CompilerServices;
using System.Net.Mail;
using APPManager.SystemManager;

using System.Globalization;

using I4Framework;
using WebModules;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Turns one JSON notification into a tray bubble, and for some codes also into a dialog, a
        /// password reset, a reconnect or a shutdown. Every read goes through JObject indexers, so
        /// a missing field becomes an empty string or 0 rather than an error. A malformed number,
        /// or a substring on a badly shaped text, throws to the outer catch, and then nothing is
        /// shown. Window work is queued with Dispatcher.BeginInvoke, so the text built here can be
        /// shown before those dialogs appear.
        /// </summary>
        private void DequeueCommandMsg(string MsgString)
        {
            try
            {

                // The name is read from permanent data on every message, with "TCore" as default,
                // so a changed setting shows on the next bubble. It titles the bubbles of every
                // type except 5 and 7.
                string AppName = Func.GetAppGlobalPermanentData("TCoreName", "TCore");
                // SessionType is upper-cased before the test, so "sim" or "Sim" also adds the
                // simulation suffix to the title.
                if (Common.SessionType.ToUpper() == "SIM")
                {
                    AppName += Func.GetResource("TCoreLogin.k042", "(SIM)"); //模擬
                }

                // Text that is not JSON throws here and is only logged. Only a null result, as
                // from "null" or an empty input, reaches the else at the bottom that shows the raw
                // string.
                object parsed = JsonConvert.DeserializeObject(MsgString);
                if (parsed != null)
                {
                    // A JSON array or bare value is not a JObject, so jsonObj is null and the
                    // indexer on the next line throws. Such input is then only logged by the outer
                    // catch.
                    JObject jsonObj = parsed as JObject;
                    // An object without MsgType is ignored entirely. This if has no else, so
                    // nothing is shown and nothing is logged.
                    if (jsonObj["MsgType"] != null)
                    {
                        // MsgType must be an integer, or int.Parse throws and the message is
                        // dropped after logging.
                        int MsgType = int.Parse(jsonObj["MsgType"].ToString());
                        // MsgCode stays 0 for announcements, since only the non-announcement
                        // branch reads it.
                        int MsgCode = 0;
                        string date = "";
                        string time = "";
                        // isShowContent is only ever cleared for an announcement not dated today,
                        // so every other message passes true to the tray.
                        bool isShowContent = true;

                        if (MsgType == 5)
                        {
                            // A missing annDate leaves date empty, which never equals today's
                            // yyyyMMdd text, so such an announcement is always sent with
                            // isShowContent false.
                            if (jsonObj["annDate"] != null)
                            {
                                date = jsonObj["annDate"].ToString();
                            }

                            if (jsonObj["annTime"] != null)
                            {
                                time = jsonObj["annTime"].ToString();
                            }
                            else
                            {
                                time = "";
                            }

                            // An announcement not dated today is still processed, but
                            // isShowContent=false goes to the tray so its body is not shown. The
                            // comparison uses the raw yyyyMMdd text, before the date is
                            // reformatted below.
                            if (date != DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
                            {
                                isShowContent = false;
                            }

                            // The date is reformatted only when a time is present, so an
                            // announcement without a time keeps its raw yyyyMMdd date. Example:
                            // annTime "93005" is padded to "093005" and becomes "09:30:05". An
                            // 8-digit date becomes "MM/dd".
                            if (!string.IsNullOrEmpty(time))
                            {
                                // PadLeft only adds zeros and never cuts. A time longer than six
                                // digits keeps its length, and the substrings below use just its
                                // first six characters, so "1234567" gives "12:34:56".
                                time = time.PadLeft(6, '0');
                                // An eight-character yyyyMMdd text becomes MM/dd from characters
                                // 4-5 and 6-7. A shorter date is kept as it came, and a longer one
                                // keeps only those two pairs.
                                if (date.Length >= 8)
                                {
                                    date = date.Substring(4, 2) + "/" + date.Substring(6, 2);
                                }
                                // After the padding above the length is always at least six, so
                                // this test always passes.
                                if (time.Length >= 6)
                                {
                                    time = time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2);
                                }
                            }
                        }
                        else
                        {
                            // Every type other than 5 needs MsgCode. Without it the message is
                            // dropped with no log.
                            if (jsonObj["MsgCode"] == null)
                            {
                                return;
                            }
                            // int.Parse throws on a code that is not an integer, such as "1.5" or
                            // a word, and the outer catch then drops the message after logging.
                            MsgCode = int.Parse(jsonObj["MsgCode"].ToString());
                        }

                        string MsgTitle = "";
                        // Only two titles, compared case-insensitively after trimming, are
                        // replaced by localized text. Any other title is kept as sent, and a
                        // missing one stays empty.
                        if (jsonObj["MsgTitle"] != null)
                        {
                            MsgTitle = jsonObj["MsgTitle"].ToString().Trim();
                        }
                        if (MsgTitle.ToUpper() == "NOTICE")
                        {
                            MsgTitle = Func.GetResource("APPM.Notice", "通知").ToString(); //通知
                        }
                        else if (MsgTitle.ToUpper() == "TRADINGNOTICE")
                        {
                            MsgTitle = Func.GetResource("APPM.TradingNotice", "交易通知").ToString(); //交易通知
                        }
                        string MsgText = "";
                        if (jsonObj["MsgText"] != null)
                        {
                            // MsgText is trimmed once here, so leading or trailing white space
                            // never reaches the bubble and the later Trim tests see the same text.
                            MsgText = jsonObj["MsgText"].ToString().Trim();
                        }

                        string BrokerName = "";
                        if (jsonObj["BrokerName"] != null)
                        {
                            // BrokerName serves three purposes: the message prefix, the substring
                            // match that picks accounts for a password reset, and the reverse
                            // lookup of a broker ID under code -777.
                            BrokerName = jsonObj["BrokerName"].ToString();
                        }
                        string LoginID = "";
                        if (jsonObj["LoginID"] != null)
                        {
                            // LoginID is shown in the prefix and also identifies, together with
                            // the broker, the account that a reconnect, reset or deletion acts on.
                            LoginID = jsonObj["LoginID"].ToString();
                        }

                        string Account = "";
                        if (jsonObj["Account"] != null)
                        {
                            Account = jsonObj["Account"].ToString();
                        }

                        string Side = "";
                        if (jsonObj["Side"] != null)
                        {
                            Side = jsonObj["Side"].ToString();
                        }
                        string OrderQty = "";
                        if (jsonObj["OrderQty"] != null)
                        {
                            OrderQty = jsonObj["OrderQty"].ToString();
                        }

                        string ErrorCode = "";
                        if (jsonObj["ErrorCode"] != null)
                        {
                            ErrorCode = jsonObj["ErrorCode"].ToString();
                        }
                        // ErrorCodeInt stays 0 when ErrorCode is empty or not numeric. That 0 is
                        // what ExecTypeTextToErrorMessage then receives.
                        int ErrorCodeInt = 0;
                        int.TryParse(ErrorCode, out ErrorCodeInt);

                        string URL = "";
                        if (jsonObj["URL"] != null)
                        {
                            // URL is passed unchanged to both the announcement window and the tray
                            // bubble, for every message type.
                            URL = jsonObj["URL"].ToString();
                        }

                        // Broker, login and account form a prefix that every branch below appends
                        // to. Announcements (type 5) replace msg entirely instead.
                        string msg = "";
                        // Example: BrokerName "B1", LoginID "L1" and no Account give the prefix
                        // "B1 L1 ", with a trailing space before the text the branches append.
                        if (BrokerName != "")
                        {
                            msg += BrokerName + " ";
                        }

                        if (LoginID != "")
                        {
                            msg += LoginID + " ";
                        }

                        if (Account != "")
                        {
                            msg += Account + " ";
                        }

                        // The flag starts true and is cleared only by the mute settings checked
                        // below. A cleared flag still lets sounds and dialogs run, whereas an
                        // early return skips them as well.
                        bool showMessageBubble = true;

                        // The memory alert is muted only when all four conditions hold. The rest
                        // of the formatting still runs, because only the bubble is skipped.
                        if (MsgType == 19 && MsgCode == -777 && MsgText.Contains("记忆体使用达") && Func.GetAppGlobalPermanentData("DoNotShowTCoreMemoryAlertMessage", "0") == "1")
                        {
                            showMessageBubble = false;
                        }

                        // Type 2 side effects run first. Codes that do not return here still fall
                        // through to the text formatting and bubble further down.
                        if (MsgType == 2)
                        {
                            #region TradeAccountMsg(交易系統回傳的訊息)

                            // Reconnect policy: "-1" ignores the message, "1" reconnects at once,
                            // and "0" asks the user. Any other value does nothing. In every case
                            // the method returns, so this code never produces a bubble.
                            if (MsgCode == -263)
                            {
                                //插單/刪改單失敗建議斷線重連
                                string BrokerID = "";
                                // The reconnect target is the BrokerID field of the message, not
                                // the BrokerName used in the prefix.
                                if (jsonObj["BrokerID"] != null)
                                {
                                    BrokerID = jsonObj["BrokerID"].ToString();
                                }

                                string broker_name = "";
                                // broker_name is only used for the dialog text. An unknown ID
                                // leaves it empty, so the dialog text is just a space and the
                                // login.
                                if (SystemManager.TradeAccount.dict_broker_name.ContainsKey(BrokerID))
                                {
                                    broker_name = SystemManager.TradeAccount.dict_broker_name[BrokerID];
                                }

                                // The setting is read per message with "0" as default, so with
                                // nothing configured the user is asked.
                                string TradeErrorAutoReconnect = Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0");

                                Func.SystemLogger(Define.LogStatus.INFO, this, "斷線重連 TradeErrorAutoReconnect=" + TradeErrorAutoReconnect);

                                if (TradeErrorAutoReconnect == "-1")
                                {
                                    return;
                                }
                                else if (TradeErrorAutoReconnect == "1")
                                {
                                    // With "1" the reconnect runs at once on the thread that
                                    // called this method, not through the dispatcher.
                                    SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                }
                                else if (TradeErrorAutoReconnect == "0")
                                {
                                    // The dialog is queued, so this method returns before the user
                                    // answers.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            Func.SystemLogger(Define.LogStatus.INFO, this, "詢問是否 斷線重連 " + BrokerID + " " + LoginID);

                                            // The fourth argument carries the broker's display
                                            // name and the login for the dialog text.
                                            DialogWindow reconnectWin = new DialogWindow(78, true, "", broker_name + " " + LoginID, true);
                                            try
                                            {
                                                // The main window becomes the owner only when it is
                                                // shown and loaded. If reading it throws, the catch
                                                // centres the dialog and puts it in the taskbar so
                                                // it cannot be lost behind other windows.
                                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                                {
                                                    reconnectWin.Owner = System.Windows.Application.Current.MainWindow;
                                                }
                                                // When MainWindowPostfix is "4" the dialog is
                                                // centred on the screen, even when it has an owner.
                                                if (MainWindowPostfix == "4")
                                                {
                                                    reconnectWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (System.Exception ex1)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                                reconnectWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                reconnectWin.ShowInTaskbar = true;
                                            }
                                            // Topmost is set before ShowDialog, and ShowDialog
                                            // blocks this queued callback until the dialog closes.
                                            reconnectWin.Topmost = true;
                                            reconnectWin.ShowDialog();
                                            // A dialog closed without a result (DialogResult null)
                                            // counts the same as cancel and is only logged.
                                            if (reconnectWin.DialogResult.HasValue)
                                            {
                                                if (reconnectWin.DialogResult.Value)
                                                {
                                                    // A confirmed reconnect runs here on the UI thread,
                                                    // inside the queued callback, and the return skips
                                                    // the cancel log below.
                                                    SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                                    return;
                                                }
                                            }
                                            // Reached by a false result and by a null one alike.
                                            Func.SystemLogger(Define.LogStatus.INFO, this, "斷線重連 取消 " + BrokerID + " " + LoginID);
                                        }
                                        catch (System.Exception ex2)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex2.Message + System.Environment.NewLine + ex2.StackTrace);
                                        }
                                    }));
                                }
                                return;
                            }
                            else if (MsgCode == -202 || MsgCode == -208)
                            {
                                //密碼錯誤(-202)、密碼不存在則為非法登入(-208)
                                if (MainWindowPostfix == "4")
                                {
                                    // Only the first entry whose login matches and whose broker
                                    // name contains BrokerName is reset in each list. An empty
                                    // BrokerName matches any broker.
                                    foreach (SystemManager.ConnectionData connData in ConnectionWindow.connDatas)
                                    {
                                        // Both tests are ordinal and case-sensitive, so "b1" does
                                        // not match a broker name holding "B1".
                                        if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                        {
                                            // The queued reset reads only the broker and investor
                                            // IDs. The fields cleared right after this call are
                                            // not among them, so clearing them before the reset
                                            // runs does not change what is sent.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    // The broker ID sent is SelectBrokerID when it has
                                                    // text and BrokerID otherwise. The log below records
                                                    // both fields as they are when the callback runs.
                                                    string sendBrokerID = connData.SelectBrokerID;
                                                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                                                    {
                                                        sendBrokerID = connData.BrokerID;
                                                    }

                                                    //多選時取第一個
                                                    if (sendBrokerID.IndexOf(",") > 0)
                                                    {
                                                        sendBrokerID = sendBrokerID.Split(',')[0];
                                                    }

                                                    // The reset runs inside the queued callback on the
                                                    // UI thread, after this method has already returned.
                                                    TradeAccountAPI.ResetAccountPassword(sendBrokerID, connData.InventorID);

                                                    // On TW builds the investor ID is masked before it
                                                    // is logged.
                                                    if (Common.IsTW)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + connData.BrokerID +
                                                            " SelectBrokerID=" + connData.SelectBrokerID +
                                                            " InventorID=" + Util.MaskID(connData.InventorID));
                                                    }
                                                    else
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + connData.BrokerID +
                                                            " SelectBrokerID=" + connData.SelectBrokerID +
                                                            " InventorID=" + connData.InventorID);
                                                    }
                                                }
                                                catch (System.Exception ex1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                                }
                                            }));
                                            // Saved passwords and the quote login are wiped, so
                                            // the next connect must ask for credentials again
                                            // instead of reusing the rejected ones.
                                            connData.Password = "";
                                            connData.Password_Quote = "";
                                            connData.InventorID_Quote = "";
                                            connData.PIN = "";
                                            // break keeps the reset to one entry per list, so a
                                            // second entry for the same login and broker keeps its
                                            // saved password.
                                            break;
                                        }
                                    }

                                    // The login-time list keeps its own copies, so it is cleared
                                    // the same way. Otherwise the rejected password would be
                                    // reused from here.
                                    foreach (SystemManager.ConnectionData connData in ConnectionWindow.connDatas_login)
                                    {
                                        // The matching rule is the same as for the first list. An
                                        // account present in both lists is reset twice, once for
                                        // each entry.
                                        if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    // The broker choice and the comma rule are the same
                                                    // as for the first list.
                                                    string sendBrokerID = connData.SelectBrokerID;
                                                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                                                    {
                                                        sendBrokerID = connData.BrokerID;
                                                    }

                                                    //多選時取第一個
                                                    if (sendBrokerID.IndexOf(",") > 0)
                                                    {
                                                        sendBrokerID = sendBrokerID.Split(',')[0];
                                                    }

                                                    TradeAccountAPI.ResetAccountPassword(sendBrokerID, connData.InventorID);

                                                    if (Common.IsTW)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + connData.BrokerID +
                                                            " SelectBrokerID=" + connData.SelectBrokerID +
                                                            " InventorID=" + Util.MaskID(connData.InventorID));
                                                    }
                                                    else
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + connData.BrokerID +
                                                            " SelectBrokerID=" + connData.SelectBrokerID +
                                                            " InventorID=" + connData.InventorID);
                                                    }
                                                }
                                                catch (System.Exception ex1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                                }
                                            }));
                                            connData.Password = "";
                                            connData.Password_Quote = "";
                                            connData.InventorID_Quote = "";
                                            connData.PIN = "";
                                            break;
                                        }
                                    }

                                }
                                else
                                {
                                    // The layout decides where accounts are kept. With any
                                    // MainWindowPostfix other than "4", the two panels of the
                                    // trade-account view are searched instead of the connection
                                    // lists.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            // This runs on the UI thread because it walks panel
                                            // children. The foreach casts each child, so any child
                                            // of another type throws and stops the reset for both
                                            // panels.
                                            foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                            {
                                                // The match uses the panel row's broker name and
                                                // account with the same contain and equal tests as
                                                // the connection lists.
                                                if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                                                {
                                                    // Here the row's brokerID is sent as it is, with no
                                                    // SelectBrokerID choice and no comma split.
                                                    TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                                                    if (Common.IsTW)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + item.brokerID +
                                                            " InventorID=" + Util.MaskID(item.account));
                                                    }
                                                    else
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                                                    }
                                                    // Only the first matching row in each panel is reset
                                                    // and cleared.
                                                    item.password = "";
                                                    break;
                                                }
                                            }

                                            foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                            {
                                                // The second panel is searched on its own, so a
                                                // login present in both panels is reset once per
                                                // panel.
                                                if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                                                {
                                                    TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                                                    if (Common.IsTW)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this,
                                                            "ResetAccountPassword BrokerID=" + item.brokerID +
                                                            " InventorID=" + Util.MaskID(item.account));
                                                    }
                                                    else
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.INFO, this, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                                                    }
                                                    item.password = "";
                                                    break;
                                                }
                                            }
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }));
                                }
                            }
                            else if (MsgCode == -24 && Common.IsTW)
                            {
                                // The dialog is queued only on TW builds. In every case the
                                // message then goes on to the default text and bubble further
                                // down, because -24 has no branch of its own there.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        DialogWindow win = new DialogWindow(98, true, "", "", true);
                                        // The message text is added on a new line after whatever
                                        // text3 already holds from the dialog's own setup.
                                        win.text3.Text += System.Environment.NewLine + MsgText;
                                        try
                                        {
                                            if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                            {
                                                win.Owner = System.Windows.Application.Current.MainWindow;
                                            }
                                            if (MainWindowPostfix == "4")
                                            {
                                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            win.ShowInTaskbar = true;
                                        }
                                        // Topmost is set for Show and Activate and then cleared,
                                        // so the window comes to the front once but other windows
                                        // may cover it later. Show does not block this callback.
                                        win.Topmost = true;
                                        win.Show();
                                        win.Activate();
                                        win.Topmost = false;
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }));

                            }
                            #endregion
                        }



                        // The order of this chain matters. The type branches (5, 3, 6, 8) win over
                        // any MsgCode, and the "ERRCODE_" prefix wins over the code branches after
                        // it.
                        if (MsgType == 5)
                        {
                            //公告視窗
                            msg = MsgText.Replace("\\r\\n", System.Environment.NewLine);
                        }
                        else if (MsgType == 3)
                        {
                            string Symbol = "";
                            if (jsonObj["Symbol"] != null)
                            {
                                // Type 3 reads its symbol fields here. Side, OrderQty and MsgText
                                // come from the common fields read earlier.
                                Symbol = jsonObj["Symbol"].ToString();
                            }
                            string SymbolA = "";
                            if (jsonObj["SymbolA"] != null)
                            {
                                SymbolA = jsonObj["SymbolA"].ToString();
                            }
                            string SymbolB = "";
                            if (jsonObj["SymbolB"] != null)
                            {
                                SymbolB = jsonObj["SymbolB"].ToString();
                            }
                            string Spread = "";
                            if (jsonObj["Spread"] != null)
                            {
                                Spread = jsonObj["Spread"].ToString();
                            }
                            string SymbolName = "";
                            // A symbol containing "^" is a spread. Its third dot-separated part
                            // selects a mode-specific spread name, and the name without the mode
                            // is the fallback. Leg names come from the quote API only while it is
                            // connected. Otherwise the raw leg symbols are shown.
                            if (Symbol != "")
                            {
                                //始終顯示LegA、LegB
                                if (Symbol.Contains("^"))
                                {
                                    string SpreadName = "";
                                    string[] symbol_list = Symbol.Split('.');
                                    if (symbol_list.Length >= 3)
                                    {
                                        string Mode = symbol_list[2];
                                        // Example: Spread "3" and mode "M" look up
                                        // "TCoreAPI.SpreadType.k3.M" first and then
                                        // "TCoreAPI.SpreadType.k3". When both are missing,
                                        // SpreadName stays empty and the name starts with a space.
                                        SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread + "." + Mode, "")).ToString();
                                    }
                                    if (SpreadName == "")
                                    {
                                        SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread, "")).ToString();
                                    }
                                    // The legs are derived from the combined symbol only when the
                                    // message did not carry both of them.
                                    if (string.IsNullOrEmpty(SymbolA) || string.IsNullOrEmpty(SymbolB))
                                    {
                                        // GetSymbolAB receives both legs by ref and is called even
                                        // when one of them was already set.
                                        Common.GetSymbolAB(Symbol, ref SymbolA, ref SymbolB);
                                    }
                                    string SymbolAName = SymbolA;
                                    string SymbolBName = SymbolB;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolAName = Util.GetSymbolName(SymbolA);
                                        SymbolBName = Util.GetSymbolName(SymbolB);
                                    }
                                    SymbolName = SpreadName + " " + SymbolAName + " & " + SymbolBName;
                                }
                                else
                                {
                                    // A plain symbol is shown as it is unless the quote API is
                                    // connected. In that case the looked-up name replaces it, even
                                    // when the lookup returns empty.
                                    SymbolName = Symbol;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolName = Util.GetSymbolName(Symbol);
                                    }
                                }
                            }

                            // The type 3 text comes from the TCoreEventLog resource for MsgCode
                            // and is appended to the prefix. An unknown code adds nothing but the
                            // details below.
                            msg += ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString();
                            // SymbolName can be empty while Symbol is not only when a name lookup
                            // returned empty, and the raw symbol is shown in that case.
                            if (!string.IsNullOrEmpty(SymbolName))
                            {
                                msg += System.Environment.NewLine + ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName; //交易標的
                            }
                            else if (!string.IsNullOrEmpty(Symbol))
                            {
                                msg += System.Environment.NewLine + ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + Symbol;
                            }

                            if (!string.IsNullOrEmpty(Side))
                            {
                                // The side word is appended straight after the previous text with
                                // no separator. A side other than "1" or "2" adds nothing.
                                msg += Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : ""; //買進, 賣出
                            }
                            if (!string.IsNullOrEmpty(OrderQty))
                            {
                                string OrderQtyText = "";
                                // The unit suffix depends on the symbol prefix. A bond (non-empty
                                // GetBondsType) uses the face-value text, and a symbol with any
                                // other prefix gets no unit.
                                if (Symbol.StartsWith("TC.S"))
                                {
                                    OrderQtyText = ((string)Func.GetResource("APPM.k3124", " Qty")).ToString(); //口
                                    // A bond symbol uses the face-value text instead of the lot
                                    // text.
                                    if (Util.GetBondsType(Symbol) != "")
                                    {
                                        OrderQtyText = ((string)Func.GetResource("APPM.k3125", " Qty")).ToString(); //面額
                                    }
                                }
                                else if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O"))
                                {
                                    OrderQtyText = ((string)Func.GetResource("APPM.k3110", " Qty")).ToString(); //口
                                }
                                // Example: OrderQty "5" on a futures symbol gives "5" followed by
                                // the k3110 unit text, placed right after the side word.
                                msg += OrderQty + OrderQtyText;
                            }
                            // The free text goes last, on its own line.
                            if (MsgText.Trim() != "")
                            {
                                msg += System.Environment.NewLine + MsgText;
                            }
                        }
                        else if (MsgType == 6)
                        {

                            //1. 委托成功或失败: 标的名称， 买/卖， 价格， 数量， 状态（原因）
                            //2. 部分成交或全部成交: 标的名称， 买/卖， 平均成交价， 成交数量， 委托数量， 状态。
                            string Symbol = "";
                            if (jsonObj["Symbol"] != null)
                            {
                                Symbol = jsonObj["Symbol"].ToString();
                            }
                            string SymbolA = "";
                            if (jsonObj["SymbolA"] != null)
                            {
                                SymbolA = jsonObj["SymbolA"].ToString();
                            }
                            string SymbolB = "";
                            if (jsonObj["SymbolB"] != null)
                            {
                                SymbolB = jsonObj["SymbolB"].ToString();
                            }
                            // AvgPrice arrives as integer text and is converted for display below.
                            // An absent AvgPrice leaves the average price line empty.
                            string AvgPrice = "";
                            if (jsonObj["AvgPrice"] != null)
                            {
                                AvgPrice = jsonObj["AvgPrice"].ToString();
                            }
                            string AvgPriceDis = "";
                            if (AvgPrice != "")
                            {
                                long IntPrice = 0;
                                // A non-numeric AvgPrice parses as 0 and is then shown as price 0.
                                // Only long.MinValue is treated as "no price" and displays empty.
                                long.TryParse(AvgPrice, out IntPrice);
                                string TickSize = "";
                                // Tick sizes are cached per symbol. An empty lookup result is not
                                // cached, so the lookup is tried again on the next message.
                                if (dict_symbol_tickSize.ContainsKey(Symbol))
                                {
                                    TickSize = dict_symbol_tickSize[Symbol];
                                }
                                else
                                {
                                    // The quote API is asked first, and the advanced quote API
                                    // only when the first is not connected. With neither
                                    // connected, TickSize stays empty.
                                    if (quoteAPI_connected)
                                    {
                                        TickSize = Util.GetSingleInstrumentInfo("2", Symbol);
                                    }
                                    else if (quoteAdvAPI_connected)
                                    {
                                        TickSize = QuoteAdvAPI.GetInstrumentInfo("2", Symbol);
                                    }

                                    if (!string.IsNullOrEmpty(TickSize))
                                    {
                                        // The cache is a MainContent field kept across messages,
                                        // so after a successful answer each symbol is looked up
                                        // only once.
                                        dict_symbol_tickSize[Symbol] = TickSize;
                                    }
                                }
                                // Trace output only, with no effect on the text.
                                Trace.WriteLine(Symbol + " TickSize=" + TickSize);
                                int tickSizeLength = -1;
                                decimal tickSizeDecimal;
                                // TickSize is parsed and printed with the current culture, so the
                                // '.' search assumes a culture whose decimal separator is '.'.
                                if (decimal.TryParse(TickSize, out tickSizeDecimal))
                                {
                                    var tickSizeString = tickSizeDecimal.ToString();
                                    //小數點的位置 + 1 跳過小數點
                                    tickSizeLength = tickSizeString.IndexOf('.') < 0 ? 0 : tickSizeString.Length - tickSizeString.IndexOf('.') - 1;
                                    AvgPriceDis = IntPrice == long.MinValue ? "" : Util.ConvertToDisplay2(Symbol, IntPrice, true, tickSizeLength + 1);
                                }
                                else
                                {
                                    // Without a parsable tick size the price falls back to the
                                    // default conversion with no explicit precision.
                                    AvgPriceDis = IntPrice == long.MinValue ? "" : Util.ConvertToDisplay(Symbol, IntPrice); //均價
                                }
                            }

                            // CumQty is the filled quantity in the fill text and is shown as sent,
                            // without parsing.
                            string CumQty = "";
                            if (jsonObj["CumQty"] != null)
                            {
                                CumQty = jsonObj["CumQty"].ToString();
                            }

                            string ExecType = "";
                            if (jsonObj["ExecType"] != null)
                            {
                                ExecType = jsonObj["ExecType"].ToString();
                            }
                            string ExecTypeText = "";
                            if (jsonObj["ExecTypeText"] != null)
                            {
                                ExecTypeText = jsonObj["ExecTypeText"].ToString();
                            }
                            string OrderID = "";
                            if (jsonObj["OrderID"] != null)
                            {
                                OrderID = jsonObj["OrderID"].ToString();
                            }
                            string ReportID = "";
                            if (jsonObj["ReportID"] != null)
                            {
                                ReportID = jsonObj["ReportID"].ToString();
                            }

                            string OrderType = "";
                            if (jsonObj["OrderType"] != null)
                            {
                                OrderType = jsonObj["OrderType"].ToString();
                            }
                            // OrderTypeInt stays 0 for a missing or non-numeric OrderType. It
                            // selects the order type text and, for codes 3, 5 and 6, whether the
                            // filled or the plain timeout is shown.
                            int OrderTypeInt = 0;
                            int.TryParse(OrderType, out OrderTypeInt);

                            string Spread = "";
                            if (jsonObj["Spread"] != null)
                            {
                                Spread = jsonObj["Spread"].ToString();
                            }

                            // The name is built the same way as for type 3 messages.
                            string SymbolName = "";
                            if (Symbol != "")
                            {
                                if (Symbol.Contains("^"))
                                {
                                    string SpreadName = "";
                                    string[] symbol_list = Symbol.Split('.');
                                    if (symbol_list.Length >= 3)
                                    {
                                        string Mode = symbol_list[2];
                                        SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread + "." + Mode, "")).ToString();
                                    }
                                    if (SpreadName == "")
                                    {
                                        SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread, "")).ToString();
                                    }

                                    if (string.IsNullOrEmpty(SymbolA) || string.IsNullOrEmpty(SymbolB))
                                    {
                                        Common.GetSymbolAB(Symbol, ref SymbolA, ref SymbolB);
                                    }
                                    string SymbolAName = SymbolA;
                                    string SymbolBName = SymbolB;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolAName = Util.GetSymbolName(SymbolA);
                                        SymbolBName = Util.GetSymbolName(SymbolB);
                                    }
                                    SymbolName = SpreadName + " " + SymbolAName + " & " + SymbolBName;
                                }
                                else
                                {
                                    SymbolName = Symbol;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolName = Util.GetSymbolName(Symbol);
                                    }
                                }
                            }
                            // The unit text is computed once and used after both the order
                            // quantity and the filled quantity.
                            string OrderQtyText = "";
                            if (Symbol.StartsWith("TC.S"))
                            {
                                OrderQtyText = ((string)Func.GetResource("APPM.k3124", " Qty")).ToString(); //口
                                if (Util.GetBondsType(Symbol) != "")
                                {
                                    OrderQtyText = ((string)Func.GetResource("APPM.k3125", " Qty")).ToString(); //面額
                                }
                            }
                            else if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O"))
                            {
                                OrderQtyText = ((string)Func.GetResource("APPM.k3110", " Qty")).ToString(); //口
                            }

                            string OrderTypeText = Util.GetOrderTypeText(OrderTypeInt);

                            // The code checks below are separate ifs, not a chain, and a code
                            // outside 1 to 6 appends nothing, so its bubble shows only the prefix.
                            // Code 1 is a fill report.
                            if (MsgCode == 1)
                            {
                                // With no value stored the default "0" applies, so full fills give
                                // no bubble until the setting is changed.
                                string updateFilledQty = ((string)Func.GetAppCommonProperty("AlertAllCum", "0")).ToString();
                                // ExecType "3" means all filled. A full fill is hidden unless
                                // AlertAllCum is "1", while partial fills are always shown. The
                                // sound below still plays when the bubble is hidden.
                                if (ExecType == "3" && updateFilledQty == "0")
                                {
                                    showMessageBubble = false;
                                }
                                // Layout after the prefix, one item per line: contract name, then
                                // side, order type, the k3109 text and quantity with unit, then
                                // fill status, filled quantity with unit, and average price.
                                msg += System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + (ExecType == "3" ? ((string)Func.GetResource("APPM.k3112", "All filled")) : ((string)Func.GetResource("APPM.k3113", "Partial filled"))) + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3114", "Filled")).ToString() + "：" + CumQty + OrderQtyText + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3115", "Avg Price")).ToString() + "：" + AvgPriceDis;

                                // The fill sound depends only on AlertAllCumSound and a full fill,
                                // so partial fills never play it.
                                if (((string)Func.GetAppCommonProperty("AlertAllCumSound", "0")).ToString() == "1" && ExecType == "3")
                                {
                                    string filePath = Prop.AppCulturePath + "alert_ordercum.wav";
                                    // A missing sound file is skipped without a log. Errors from
                                    // creating or playing the player are logged and do not stop
                                    // the bubble.
                                    if (File.Exists(filePath))
                                    {
                                        try
                                        {
                                            // Each sound player is created once and reused. The
                                            // file path is fixed at first use, so a later change
                                            // of culture path does not reach an existing player.
                                            if (soundPlayer_ordercum == null)
                                            {
                                                soundPlayer_ordercum = new System.Media.SoundPlayer(filePath);
                                            }
                                            // SoundPlayer.Play does not wait for the sound to
                                            // finish, so formatting continues at once.
                                            soundPlayer_ordercum.Play();
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }
                                }
                            }
                            // Code 2 is an order failure. ExecType "12" switches the status to the
                            // delete/edit failure text, and the note line turns ExecTypeText and
                            // the numeric ErrorCode into the shown reason.
                            if (MsgCode == 2)
                            {
                                // A hidden failure bubble still plays its sound when
                                // AlertOrderFailSound is "1".
                                if (((string)Func.GetAppCommonProperty("AlertOrderFail", "0")).ToString() == "0")
                                {
                                    // AlertOrderFail defaults to "0", so failure bubbles are
                                    // hidden until the setting is changed.
                                    showMessageBubble = false;
                                }
                                //委托失败: 标的名称， 买/卖， 价格， 数量，状态（原因）
                                msg += System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + (((ExecType == "12") ? ((string)Func.GetResource("APPM.k3126", "Delete/edit order failed")) : ((string)Func.GetResource("APPM.k3116", "Order fail"))).ToString()) + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3117", "OrderID")).ToString() + "：" + OrderID + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3118", "Note")).ToString() + "：" + Util.ExecTypeTextToErrorMessage(ExecTypeText, ErrorCodeInt);

                                // The failure sound setting is read on its own, so it plays
                                // whether or not the bubble is hidden.
                                if (((string)Func.GetAppCommonProperty("AlertOrderFailSound", "0")).ToString() == "1")
                                {
                                    string filePath = Prop.AppCulturePath + "alert_orderfail.wav";
                                    if (File.Exists(filePath))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderfail == null)
                                            {
                                                soundPlayer_orderfail = new System.Media.SoundPlayer(filePath);
                                            }
                                            soundPlayer_orderfail.Play();
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }
                                }
                            }
                            // Codes 3 and 6 share the AlertOrderNoResponse switch. When it is "0"
                            // the method returns, so unlike codes 1, 2 and 4 nothing at all
                            // follows, including the announcement and bubble steps.
                            if (MsgCode == 3)
                            {
                                //交易無回應（無MarketStatus）
                                if (((string)Func.GetAppCommonProperty("AlertOrderNoResponse", "0")).ToString() == "0")
                                {
                                    return;
                                }
                                // Example: with OrderTypeInt 1 the k3121 text is used and its
                                // "[SECOND]" becomes TimeOutFilledSecond, so 30 gives "30". Any
                                // other order type uses k3122 with TimeOutSecond. The leading
                                // space is added before the replace.
                                TCTradeAdvAPILib.OrderStatusItems statusItem = SystemManager.Setting.GetOrderStatusAlert();

                                msg += System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)Func.GetResource("APPM.k3119", "Order")) + " " + OrderID + (" " + ((OrderTypeInt == 1) ? ((string)Func.GetResource("APPM.k3121", "")) : ((string)Func.GetResource("APPM.k3122", "")))).Replace("[SECOND]", OrderTypeInt == 1 ? statusItem.TimeOutFilledSecond.ToString() : statusItem.TimeOutSecond.ToString());
                                    //委托 25445678 无回应
                            }
                            // Code 4 is an order success. Its bubble and its sound have separate
                            // switches, both defaulting to "0".
                            if (MsgCode == 4)
                            {
                                //委托成功
                                if (((string)Func.GetAppCommonProperty("AlertOrderSuccess", "0")).ToString() == "0")
                                {
                                    showMessageBubble = false;
                                }

                                msg += System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)Func.GetResource("APPM.k3123", "Order Success")) + System.Environment.NewLine +
                                       ((string)Func.GetResource("APPM.k3117", "OrderID")).ToString() + "：" + OrderID;
                                if (((string)Func.GetAppCommonProperty("AlertOrderSuccessSound", "0")).ToString() == "1")
                                {
                                    string filePath = Prop.AppCulturePath + "alert_orderok.wav";
                                    if (File.Exists(filePath))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderok == null)
                                            {
                                                soundPlayer_orderok = new System.Media.SoundPlayer(filePath);
                                            }
                                            soundPlayer_orderok.Play();
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }
                                }
                            }
                            // Code 5 has its own switch, AlertMarketNoResponse. Its status starts
                            // with the k3120 text instead of k3119 and uses the same timeout
                            // wording.
                            if (MsgCode == 5)
                            {
                                //交易有回應（無MarketStatus）
                                if (((string)Func.GetAppCommonProperty("AlertMarketNoResponse", "0")).ToString() == "0")
                                {
                                    return;
                                }
                                TCTradeAdvAPILib.OrderStatusItems statusItem = SystemManager.Setting.GetOrderStatusAlert();
                                msg += System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)Func.GetResource("APPM.k3120", "Market")) + " " + OrderID + (" " + ((OrderTypeInt == 1) ? ((string)Func.GetResource("APPM.k3121", "")) : ((string)Func.GetResource("APPM.k3122", "")))).Replace("[SECOND]", OrderTypeInt == 1 ? statusItem.TimeOutFilledSecond.ToString() : statusItem.TimeOutSecond.ToString());
                            }
                            // Code 6 returns under the same switch as code 3. Its status names the
                            // edit or delete of the order with the same timeout text.
                            if (MsgCode == 6)
                            {
                                //插單 刪单 改單 失敗
                                if (((string)Func.GetAppCommonProperty("AlertOrderNoResponse", "0")).ToString() == "0")
                                {
                                    return;
                                }
                                TCTradeAdvAPILib.OrderStatusItems statusItem = SystemManager.Setting.GetOrderStatusAlert();
                                msg += System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)Func.GetResource("APPM.k3107", "Buy")).ToString() : Side == "2" ? ((string)Func.GetResource("APPM.k3108", "Sell")).ToString() : "") + " " + OrderTypeText + ((string)Func.GetResource("APPM.k3109", "")) + " " + OrderQty + OrderQtyText + System.Environment.NewLine +
                                      ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)Func.GetResource("APPM.k3127", "Edit/delete order")) + " " + OrderID + (" " + (OrderTypeInt == 1 ? ((string)Func.GetResource("APPM.k3121", "")) : ((string)Func.GetResource("APPM.k3122", "")))).Replace("[SECOND]", OrderTypeInt == 1 ? statusItem.TimeOutFilledSecond.ToString() : statusItem.TimeOutSecond.ToString());
                                    //插单/删改单 25445678 失败
                            }
                        }
                        else if (MsgType == 8)
                        {
                            //組合單
                            string Symbol = "";
                            // Type 8 reports a combination order. Its spread type and name come
                            // from SpreadType and SpreadTypeString, not from the Spread field used
                            // by types 3 and 6.
                            if (jsonObj["Symbol"] != null)
                            {
                                Symbol = jsonObj["Symbol"].ToString();
                            }

                            string CombineSide = "";
                            if (jsonObj["CombineSide"] != null)
                            {
                                CombineSide = jsonObj["CombineSide"].ToString();
                            }

                            string Quantity = "";
                            if (jsonObj["Quantity"] != null)
                            {
                                Quantity = jsonObj["Quantity"].ToString();
                            }

                            string FilledQuantity = "";
                            if (jsonObj["FilledQuantity"] != null)
                            {
                                FilledQuantity = jsonObj["FilledQuantity"].ToString();
                            }

                            string OrderID = "";
                            if (jsonObj["OrderID"] != null)
                            {
                                OrderID = jsonObj["OrderID"].ToString();
                            }

                            string ExecType = "";
                            if (jsonObj["ExecType"] != null)
                            {
                                ExecType = jsonObj["ExecType"].ToString();
                            }

                            string ExecTypeText = "";
                            if (jsonObj["ExecTypeText"] != null)
                            {
                                ExecTypeText = jsonObj["ExecTypeText"].ToString();
                            }

                            string OptCombCode = "";
                            if (jsonObj["OptCombCode"] != null)
                            {
                                OptCombCode = jsonObj["OptCombCode"].ToString();
                            }

                            string Spread = "";
                            if (jsonObj["SpreadType"] != null)
                            {
                                Spread = jsonObj["SpreadType"].ToString();
                            }

                            string SpreadName = "";
                            if (jsonObj["SpreadTypeString"] != null)
                            {
                                SpreadName = jsonObj["SpreadTypeString"].ToString();
                            }

                            string OptCombCodeDesc = "";

                            string SymbolA = "";
                            if (jsonObj["SymbolA"] != null)
                            {
                                SymbolA = jsonObj["SymbolA"].ToString();
                            }
                            string SymbolB = "";
                            if (jsonObj["SymbolB"] != null)
                            {
                                SymbolB = jsonObj["SymbolB"].ToString();
                            }
                            // Here the legs are derived whenever one is missing, even for a symbol
                            // without "^".
                            if (string.IsNullOrEmpty(SymbolA) || string.IsNullOrEmpty(SymbolB))
                            {
                                Common.GetSymbolAB(Symbol, ref SymbolA, ref SymbolB);
                            }

                            string SymbolName = "";
                            if (Symbol != "")
                            {
                                if (Symbol.Contains("^"))
                                {
                                    string[] symbol_list = Symbol.Split('.');
                                    string Mode = "";
                                    if (symbol_list.Length >= 3)
                                    {
                                        Mode = symbol_list[2];
                                    }

                                    // A spread name sent in SpreadTypeString wins, and the
                                    // resources are consulted only when it is empty. With fewer
                                    // than three symbol parts Mode is empty, so the first key ends
                                    // in a dot before the plain key is tried.
                                    if (string.IsNullOrEmpty(SpreadName))
                                    {
                                        SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread + "." + Mode, "")).ToString();
                                        if (string.IsNullOrEmpty(SpreadName))
                                        {
                                            SpreadName = ((string)Func.GetResource("TCoreAPI.SpreadType.k" + Spread, "")).ToString();
                                        }
                                    }

                                    string SymbolAName = SymbolA;
                                    string SymbolBName = SymbolB;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolAName = Util.GetSymbolName(SymbolA);
                                        SymbolBName = Util.GetSymbolName(SymbolB);
                                    }
                                    SymbolName = SpreadName + " " + SymbolAName + " & " + SymbolBName;

                                    // The combination code description tries a mode-specific key,
                                    // then a plain key. If neither exists, the raw code is shown.
                                    OptCombCodeDesc = ((string)Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode + "." + Mode, "")).ToString();
                                    if (string.IsNullOrEmpty(OptCombCodeDesc))
                                    {
                                        OptCombCodeDesc = ((string)Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode, OptCombCode)).ToString();
                                    }
                                }
                                else
                                {
                                    // No combination description is looked up for a symbol without
                                    // "^", so the OptCombCode line stays empty.
                                    SymbolName = Symbol;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolName = Util.GetSymbolName(Symbol);
                                    }
                                }
                            }

                            // CombineSide and ExecType become text through resource keys built
                            // from their raw values, with the raw value as the default. Quantity
                            // and FilledQuantity are shown as sent.
                            msg += System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolName + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3128", "CombineSide")).ToString() + "：" + ((string)Func.GetResource("APPM.k3128." + CombineSide, CombineSide)).ToString() + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3129", "Quantity")).ToString() + "：" + Quantity + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3130", "FilledQuantity")).ToString() + "：" + FilledQuantity + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)Func.GetResource("APPM.k3131." + ExecType, ExecType)).ToString() + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3118", "Note")).ToString() + "：" + ExecTypeText + System.Environment.NewLine +
                                   ((string)Func.GetResource("APPM.k3132", "OptCombCode")).ToString() + "：" + OptCombCodeDesc;

                            string alertOrderSuccess = ((string)Func.GetAppCommonProperty("AlertOrderSuccess", "0")).ToString();
                            // ExecType "1" is success and "-1" is failure. Each reuses the
                            // single-order switches and sounds. Any other ExecType always shows a
                            // bubble with no sound.
                            if (ExecType == "1" && alertOrderSuccess == "0")
                            {
                                //組合單成功
                                showMessageBubble = false;
                            }

                            // With both switches at their default "0", only a combination order
                            // whose ExecType is neither "1" nor "-1" shows a bubble.
                            string alertOrderFail = ((string)Func.GetAppCommonProperty("AlertOrderFail", "0")).ToString();
                            if (ExecType == "-1" && alertOrderFail == "0")
                            {
                                //組合單失敗
                                showMessageBubble = false;
                            }

                            // Sounds follow ExecType alone and use the same files and players as
                            // codes 4 and 2 of type 6, so they play even when the bubble is
                            // hidden.
                            if (ExecType == "1")
                            {
                                if (((string)Func.GetAppCommonProperty("AlertOrderSuccessSound", "0")).ToString() == "1")
                                {
                                    string filePath = Prop.AppCulturePath + "alert_orderok.wav";
                                    if (File.Exists(filePath))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderok == null)
                                            {
                                                soundPlayer_orderok = new System.Media.SoundPlayer(filePath);
                                            }
                                            soundPlayer_orderok.Play();
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }
                                }
                            }
                            else if (ExecType == "-1")
                            {
                                if (((string)Func.GetAppCommonProperty("AlertOrderFailSound", "0")).ToString() == "1")
                                {
                                    string filePath = Prop.AppCulturePath + "alert_orderfail.wav";
                                    if (File.Exists(filePath))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderfail == null)
                                            {
                                                soundPlayer_orderfail = new System.Media.SoundPlayer(filePath);
                                            }
                                            soundPlayer_orderfail.Play();
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        else if (MsgText.StartsWith("ERRCODE_"))
                        {
                            // Expected shape is "ERRCODE_<broker>(<code>)". Example:
                            // "ERRCODE_B1(42)" gives broker "B1" and code "42". A text without "("
                            // or ")" throws, and the message is then only logged.
                            string errMsg = MsgText.Replace("ERRCODE_", "");
                            // brokerId comes from the text after the prefix, while errCode is cut
                            // from the full MsgText. Tracing "ERRCODE_B1(42)": "(" is at 10 and
                            // ")" at 13, so Substring(11, 2) gives "42".
                            string brokerId = errMsg.Substring(0, errMsg.IndexOf("("));
                            string errCode = MsgText;
                            errCode = errCode.Substring(errCode.IndexOf("(") + 1, errCode.IndexOf(")") - errCode.IndexOf("(") - 1);

                            // A broker or code not in the INI table shows the raw text, prefix
                            // included.
                            if (ReadINI.ErrCode.dict_broker_errCode.Keys.Contains(brokerId))
                            {
                                if (ReadINI.ErrCode.dict_broker_errCode[brokerId].ContainsKey(errCode))
                                {
                                    // The mapped text is appended after the prefix in place of
                                    // MsgText.
                                    msg += ReadINI.ErrCode.dict_broker_errCode[brokerId][errCode];
                                }
                                else
                                {
                                    // Unknown code for a known broker: the raw text is shown.
                                    msg += MsgText;
                                }
                            }
                            else
                            {
                                msg += MsgText;
                            }
                        }
                        else if (MsgCode == -777)
                        {
                            // Code -11 means the funding account is already bound. The account is
                            // deleted locally, but only when a broker ID can be found by its
                            // display name.
                            if (MsgText.Contains("(-11)"))
                            {
                                //资金账户已存在
                                msg += ((string)Func.GetResource("APPM.k99067", "该资金账户已存在，不允许重复绑定，如有疑问请拨打 000-00000000")).ToString();
                                // This branch is only reached by types other than 5, 3, 6 and 8
                                // whose text lacks the ERRCODE_ prefix. The login and broker are
                                // logged before the lookup.
                                Func.SystemLogger(Define.LogStatus.INFO, this, "LoginID=" + LoginID);
                                Func.SystemLogger(Define.LogStatus.INFO, this, "BrokerName=" + BrokerName);
                                string BrokerID = "";
                                // This is a reverse lookup from display name to ID. With duplicate
                                // names the first key in enumeration order wins.
                                if (SystemManager.TradeAccount.dict_broker_name.ContainsValue(BrokerName))
                                {
                                    // Keys.ToList takes a copy of the keys, and the loop stops at
                                    // the first key whose display name equals BrokerName exactly.
                                    foreach (string key in SystemManager.TradeAccount.dict_broker_name.Keys.ToList())
                                    {
                                        if (SystemManager.TradeAccount.dict_broker_name[key] == BrokerName)
                                        {
                                            BrokerID = key;
                                            break;
                                        }
                                    }
                                }
                                Func.SystemLogger(Define.LogStatus.INFO, this, "BrokerID=" + BrokerID);
                                if (!string.IsNullOrEmpty(BrokerID))
                                {
                                    // The deletion is queued to the UI thread, and the bubble
                                    // about the bound account is still shown.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            connWin.DeleteAccount(BrokerID, LoginID);
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }));
                                }

                            }
                            else if (!string.IsNullOrEmpty(MsgText))
                            {
                                if (MsgText.Contains("RongDuan Trigger") || MsgText.Contains("RongDuan Cancel") || MsgText.Contains("RongDuan Stop"))
                                {
                                    // The RongDuan phrases are replaced first. The later "Name",
                                    // "Symbol" and "Price" replacements also act on the text those
                                    // substitutions inserted.
                                    msg += MsgText.Replace("RongDuan Trigger", ((string)Func.GetResource("APPM.SystemMessage.RongDuanTrigger", "下单价格 可能触发融断")).ToString()).Replace("RongDuan Cancel", ((string)Func.GetResource("APPM.SystemMessage.RongDuanCancel", "合约融断 价差停止")).ToString()).Replace("RongDuan Stop", ((string)Func.GetResource("APPM.SystemMessage.RongDuanStop", "合约融断 价差暂停")).ToString()).Replace("Name", ((string)Func.GetResource("APPM.SystemMessage.Name", "价差")).ToString()).Replace("Symbol", ((string)Func.GetResource("APPM.SystemMessage.Symbol", "合同")).ToString()).Replace("Price", ((string)Func.GetResource("APPM.SystemMessage.Price", "价格")).ToString());
                                }
                                else
                                {
                                    // Other -777 texts are shown as sent. An empty MsgText adds
                                    // nothing, so the bubble then holds only the prefix.
                                    msg += MsgText;
                                }
                            }
                        }
                        else if (MsgCode == -218)
                        {
                            string ActionType = "";
                            if (jsonObj["ActionType"] != null)
                            {
                                ActionType = jsonObj["ActionType"].ToString();
                            }

                            string substring = "";
                            // ActionType "1" or "2" selects an action-specific resource. A missing
                            // resource, or any other ActionType, falls back to the plain code
                            // text.
                            if (ActionType == "1" || ActionType == "2")
                            {
                                // Example: code -218 with ActionType "1" looks up
                                // "TCoreEventLog.k-218-1" first. The result reads "text
                                // (MsgText)", and an empty MsgText still leaves " ()".
                                substring = ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString() + "-" + ActionType, "")).ToString();
                            }
                            if (substring == "")
                            {
                                substring = ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString();
                            }
                            msg += substring + " (" + MsgText + ")";
                        }
                        else if (MsgCode == -219)
                        {
                            string ActionType = "";
                            if (jsonObj["ActionType"] != null)
                            {
                                ActionType = jsonObj["ActionType"].ToString();
                            }

                            string substring = "";
                            // -219 follows the same rules as -218 with its own keys.
                            if (ActionType == "1" || ActionType == "2")
                            {
                                substring = ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString() + "-" + ActionType, "")).ToString();
                            }
                            if (substring == "")
                            {
                                substring = ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString();
                            }

                            msg += substring + " (" + MsgText + ")";
                        }
                        else if (MsgCode == -262)
                        {
                            string Exchange = MsgText;
                            // MsgText carries the exchange, which fills the "[EXCHANGE]" slot of
                            // the resource text.
                            msg += ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString().Replace("[EXCHANGE]", Exchange);
                        }
                        else if (MsgCode == -206)
                        {
                            // Only a type 4 message opens the dialog and returns. Any other type
                            // with this code shows a bubble holding just the prefix.
                            if (MsgType == 4)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        // Unlike the reconnect and -24 dialogs it gets no owner.
                                        // The catch applies the same two settings, so a failure
                                        // there only adds a log.
                                        DialogWindow win = new DialogWindow(89, true, "", "", true);
                                        try
                                        {
                                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            win.ShowInTaskbar = true;
                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            win.ShowInTaskbar = true;
                                        }
                                        win.Topmost = true;
                                        win.Show();
                                        win.Activate();
                                        win.Topmost = false;
                                    }
                                    catch (System.Exception ex1)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                    }
                                }));
                                return;

                            }
                        }
                        else if (MsgCode == -268)
                        {
                            //黑名單進程

                            if (MsgType == 4)
                            {
                                //黑名單進程处理方式  0=关闭  1=弹窗允许继续 2=强制关闭

                                string EnableBlackListProcess = Func.GetAppGlobalPermanentData("EnableBlackListProcess", "0");
                                // The policy is read fresh for each message and logged, so the log
                                // shows which policy handled each blacklist message.
                                Func.SystemLogger(Define.LogStatus.INFO, this, "EnableBlackListProcess=" + EnableBlackListProcess);

                                // "0" only logs and returns. "2" kills the "Apps" processes before
                                // any window is shown, then closes the system after the window.
                                if (EnableBlackListProcess == "1" || EnableBlackListProcess == "2")
                                {
                                    if (EnableBlackListProcess == "2")
                                    {
                                        Func.SystemLogger(Define.LogStatus.INFO, this, "MsgCode=-268 --> KillProcess \"Apps\"");
                                        Logger.Debug("MainContent","call KillProcess 29");
                                        KillProcess("Apps", false, true, false);
                                    }

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            // If the window is already up, it is refreshed and
                                            // reused rather than opened a second time. Its
                                            // DialogResult is read right away, without waiting for
                                            // the user.
                                            if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                                            {
                                                // The current policy and text are handed to the
                                                // window already on screen.
                                                BlackListWindow.self.SetData(EnableBlackListProcess, MsgText);
                                                BlackListWindow.self.Topmost = true;
                                                // The window is registered in the shared dialog
                                                // list, which tracks every open dialog window.
                                                DialogWindow.list_all_dialogWindow.Add(BlackListWindow.self);

                                                if (EnableBlackListProcess == "2")
                                                {
                                                    //強制結束  forced to close
                                                    Func.SystemLogger(Define.LogStatus.INFO, this, "MsgCode=-268 --> CloseSystem by force");
                                                    bool forceClosePositionQuoteAPI = true;
                                                    // Under "2" an open window does not hold back the
                                                    // shutdown. CloseSystem runs at once with
                                                    // forceClosePositionQuoteAPI set.
                                                    CloseSystem(forceClosePositionQuoteAPI, false, true, true);
                                                }
                                                else
                                                {
                                                    if (BlackListWindow.self != null)
                                                    {
                                                        // The open window may still be waiting for the user.
                                                        // Without a result yet, nothing closes now.
                                                        if (BlackListWindow.self.DialogResult.HasValue)
                                                        {
                                                            if (BlackListWindow.self.DialogResult.Value)
                                                            {
                                                                Func.SystemLogger(Define.LogStatus.INFO, this, "MsgCode=-268 --> CloseSystem by user");
                                                                bool forceClosePositionQuoteAPI = true;
                                                                CloseSystem(forceClosePositionQuoteAPI, false, true, true);
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                BlackListWindow win = new BlackListWindow(EnableBlackListProcess, MsgText);
                                                try
                                                {
                                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                                catch (System.Exception ex1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    win.ShowInTaskbar = true;
                                                }
                                                win.Topmost = true;
                                                // The window is added to the shared list before
                                                // ShowDialog, so it is listed while it waits for the
                                                // user.
                                                DialogWindow.list_all_dialogWindow.Add(win);

                                                // This window is modal, so the close decision below
                                                // waits for the user's answer. Under "2" the system
                                                // closes whatever the answer.
                                                win.ShowDialog();

                                                if (EnableBlackListProcess == "2")
                                                {
                                                    //強制結束  forced to close
                                                    Func.SystemLogger(Define.LogStatus.INFO, this, "MsgCode=-268 --> CloseSystem by force");
                                                    bool forceClosePositionQuoteAPI = true;
                                                    CloseSystem(forceClosePositionQuoteAPI, false, true, true);
                                                }
                                                else
                                                {
                                                    // Under "1" only a true DialogResult closes the
                                                    // system. False or null lets it keep running.
                                                    if (win.DialogResult.HasValue)
                                                    {
                                                        if (win.DialogResult.Value)
                                                        {
                                                            Func.SystemLogger(Define.LogStatus.INFO, this, "MsCode=-268 --> CloseSystem by user");
                                                            bool forceClosePositionQuoteAPI = true;
                                                            CloseSystem(forceClosePositionQuoteAPI, false, true, true);
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        catch (System.Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        }
                                    }));

                                }

                                // Type 4 always returns here, so a blacklist message never
                                // produces a bubble.
                                return;
                            }
                        }
                        else if (MsgCode == -302)
                        {
                            // The replace acts on the whole msg, prefix included. A resource
                            // without "[VALUE]" is shown unchanged and the ratio is left out.
                            msg += ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString();

                            // Example: MsgText "80" fills "[VALUE]" with "(80%)".
                            string MarginRatio = "(" + MsgText + "%)";
                            msg = msg.Replace("[VALUE]", MarginRatio);
                        }
                        else if (MsgCode == -303)
                        {
                            // The configured payment URL is passed to the dialog, and a built-in
                            // default is used when none is set.
                            string MCVipPayUrl = Func.GetAppGlobalPermanentData("MCVipPayUrl", "https://pay.example/price");

                            // The dialog is queued without an owner and shown modeless, and the
                            // method returns right after queuing it.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    DialogWindow win = new DialogWindow(95, true, "", MCVipPayUrl, true);
                                    try
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        win.ShowInTaskbar = true;
                                    }
                                    catch (System.Exception ex1)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        win.ShowInTaskbar = true;
                                    }
                                    win.Topmost = true;
                                    win.Show();
                                    win.Activate();
                                    win.Topmost = false;
                                }
                                catch (System.Exception)
                                {
                                }
                            }));
                            // Only the dialog is shown for this code, with no bubble.
                            return;
                        }
                        else
                        {
                            // A quote message with code 2 names its symbol first. The display name
                            // is used when known, and the raw symbol otherwise.
                            if (MsgType == 1 && MsgCode == 2)
                            {
                                string Symbol = "";
                                if (jsonObj["Symbol"] != null)
                                {
                                    Symbol = jsonObj["Symbol"].ToString();
                                }
                                string SymbolName = "";
                                if (Symbol != "")
                                {
                                    // Unlike the other branches, the name lookup here runs whether
                                    // or not the quote API is connected, and an empty name falls
                                    // back to the raw symbol.
                                    SymbolName = Util.GetSymbolName(Symbol);
                                    if (SymbolName != "")
                                    {
                                        msg += SymbolName + " ";
                                    }
                                    else
                                    {
                                        msg += Symbol + " ";
                                    }
                                }
                            }

                            // Code 2000 reuses the text of -104 and drops MsgText.
                            if (MsgCode == 2000)
                            {
                                msg += ((string)Func.GetResource("TCoreEventLog.k" + "-104", "")).ToString();
                            }
                            else
                            {
                                // Example: a type 2 message with code -202 from broker "B1" and
                                // login "L1" becomes the Trade label, "：", "B1 L1 ", the k-202
                                // text and, on a new line, MsgText. Codes -202, -208 and -24 get
                                // their text here after their side effects were queued.
                                msg += ((string)Func.GetResource("TCoreEventLog.k" + MsgCode.ToString(), "")).ToString();
                                if (MsgText.Trim() != "")
                                {
                                    msg += System.Environment.NewLine + MsgText;
                                }

                                // Quote and trade status texts get a type label at the front,
                                // placed before the broker and account prefix.
                                if (MsgType == 1)
                                {
                                    msg = ((string)Func.GetResource("APPM.k2802", "Quote")).ToString() + "：" + msg; //行情狀態
                                }
                                else if (MsgType == 2)
                                {
                                    msg = ((string)Func.GetResource("APPM.k2803", "Trade")).ToString() + "：" + msg; //交易狀態
                                }
                            }
                        }

                        // An announcement opens its own window and also shows a bubble when
                        // showMessageBubble is set.
                        if (MsgType == 5)
                        {
                            // The window receives the date and time as formatted above and msg,
                            // which for type 5 is MsgText with each literal
                            // backslash-r-backslash-n pair turned into a line break.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    // Errors inside the queued call are logged there, so a failed
                                    // window does not affect the bubble.
                                    ShowAnnouncement(date, time, MsgTitle, msg, URL);
                                }
                                catch (System.Exception ex1)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                                }
                            }));
                        }

                        if (showMessageBubble)
                        {
                            // Title is used by every type except 5, whose bubble carries MsgTitle
                            // instead.
                            string Title = "";
                            // Type 7 messages carry their own product title, and every other type
                            // uses the app name, with its SIM suffix in simulation sessions.
                            if (MsgType == 7)
                            {
                                Title = "MultiCharts";
                            }
                            else
                            {
                                Title = AppName;
                            }

                            if (MsgType == 5)
                            {
                                // An announcement without a title falls back to the generic
                                // announcement label.
                                if (string.IsNullOrEmpty(MsgTitle))
                                {
                                    MsgTitle = ((string)Func.GetResource("APPM.k2806", "公告")).ToString();
                                }
                                // isShowContent is false only for an announcement not dated today.
                                // The colours come from MainContent fields shared by all bubbles.
                                ShowSystemTrayMessage(MsgTitle, msg, URL, "", "", false, MsgType, MsgCode, BrokerName, LoginID, date, time, isShowContent, m_titleColor, m_contentColor, m_bgColor);
                            }
                            else
                            {
                                // Other types pass their date and time empty, because only type 5
                                // fills them.
                                ShowSystemTrayMessage(Title, msg, URL, "", "", false, MsgType, MsgCode, BrokerName, LoginID, date, time, isShowContent, m_titleColor, m_contentColor, m_bgColor);
                            }
                        }
                    }
                }
                else
                {
                    // A null deserialization result is shown verbatim. It is labelled as type 2,
                    // code 11, so the tray treats it like a trade message.
                    ShowSystemTrayMessage(AppName, MsgString, "", "", "", false, 2, 11, "", "", "", "", true, m_titleColor, m_contentColor, m_bgColor);
                }
            }
            catch (System.Exception ex1)
            {
                // Any failure in parsing or formatting ends here. The message is dropped and only
                // logged.
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }
    }
}
