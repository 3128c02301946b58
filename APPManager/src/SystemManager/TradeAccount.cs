/*
 * Part of the TradeAccount control that turns trade-alert and connection notifications into
 * on-screen feedback. trade_alert_notify looks up an alert ID first in dict_tradeAlertID and then
 * in dict_orderSecurityID, and switches on the entry's UserKey. Depending on the case, it fills a
 * localized resource template's placeholders and shows a system tray message, or it opens or
 * updates a modal DialogWindow. Connection_LoginNotify maps a notify message through
 * dict_conn_notify_msg to a broker, InventorID and status and hands them to LogoutStatus.
 * LogoutStatus clears announcement and expiry dialogs, sets the shared need_clear_select_brokerid
 * field, and refreshes the connection's AutoLogin flag on a background task.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Does nothing when alertID is in neither dictionary or its UserKey matches no case. Each
        /// branch reads the entry again through the dictionary indexer rather than caching it.
        /// </summary>
        private void trade_alert_notify(string command, string alertID)
        {
            // BeginInvoke queues the work on the UI dispatcher and returns at once. Every "return"
            // below leaves only this lambda, not trade_alert_notify, which has already returned by
            // then.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    // The trade-alert dictionary is checked before dict_orderSecurityID. An ID
                    // present in both is handled only as a trade alert.
                    if (dict_tradeAlertID.ContainsKey(alertID))
                    {
                        string userKey = dict_tradeAlertID[alertID].UserKey;
                        switch (userKey)
                        {
                            // Tray-only alert: template APPM.k990 gets the account and the entry's
                            // Interval value.
                            case "TradeAlert_Interval":
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    // Replace strips every occurrence of "ALL" anywhere in the
                                    // account string, so "ALL123" becomes "123" and "ALL" alone
                                    // becomes an empty string. The same normalisation is repeated
                                    // in every case.
                                    broker_acc = broker_acc.Replace("ALL", "");

                                    string msg = Func.GetResource("APPM.k990").ToString();
                                    msg = msg.Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Interval.ToString());
                                    // The tray-message call is identical in all tray branches
                                    // except for the text. Only the message differs between alert
                                    // kinds.
                                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                }
                                break;
                            case "TradeAlert_Frequency":
                                {
                                    string value = dict_tradeAlertID[alertID].Frequency;
                                    // Keeps the part before the first '/': "5/1" yields "5". A
                                    // value with no '/' is kept whole because Split then returns
                                    // the whole string as its only element.
                                    value = value.Split(new char[] { '/' })[0];

                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");

                                    string msg = Func.GetResource("APPM.k996").ToString();
                                    msg = msg.Replace("[ACCOUNT]", broker_acc).Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", value);
                                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                }
                                break;
                            case "TradeAlert_TradesAlert":
                                // The unbraced nested ifs mean the TW version shows this alert
                                // only when ShowSetting_TradeAlertTradesAlert is "1". Other
                                // versions always fall through into the block below.
                                if (Common.version_type == Common.VersionType.TW) if (ShowSetting_TradeAlertTradesAlert != "1") return;
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    // Looks for a loaded type-46 dialog already open for the same
                                    // normalised account. If one exists, it is updated instead of
                                    // stacking a second dialog.
                                    foreach (Window win in DialogWindow.list_all_dialogWindow)
                                    {
                                        if (win is DialogWindow)
                                        {
                                            DialogWindow d = (DialogWindow)win;
                                            if (d.IsLoaded)
                                            {
                                                if (d.m_type == 46)
                                                {
                                                    if (d.broker_acc == broker_acc)
                                                    {
                                                        // 有開啟已存在的視窗，以自定義視窗形式顯示
                                                        d.count++;
                                                        // [COUNT] is filled with count + 1 after the
                                                        // increment. A count raised from 0 to 1 therefore
                                                        // displays 2, which counts the original alert plus
                                                        // this repeat.
                                                        d.text3.Text = Func.GetResource("APPM.k991.1").ToString().Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (d.count + 1).ToString());

                                                        // Setting Topmost to false and back to true
                                                        // re-applies the topmost state so the existing
                                                        // window is raised above others before Activate
                                                        // focuses it.
                                                        d.Topmost = false;
                                                        d.Topmost = true;
                                                        d.Activate();
                                                        // Ends the lambda so the new-dialog path below is
                                                        // skipped for this alert.
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // 沒有開啟已存在的視窗，以自訂義視窗形式顯示
                                    {
                                        // Fresh type-46 dialog for this account. The broker_acc
                                        // passed here is what the reuse search above compares
                                        // against on later alerts.
                                        DialogWindow w = new DialogWindow(46, true, "", broker_acc, true);
                                        // Owner is the main window only while it is loaded. If
                                        // this block throws, the catch instead centres the dialog,
                                        // shows it in the taskbar and gives it the login-window
                                        // title plus the culture-specific postfix, so an ownerless
                                        // dialog stays findable.
                                        try
                                        {
                                            w.Owner = (Application.Current.MainWindow.IsLoaded) ? Application.Current.MainWindow : null;
                                            // With MainWindowPostfix "4" the dialog is centred on
                                            // screen. Otherwise it keeps its default startup
                                            // location.
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            w.ShowInTaskbar = true;
                                            w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString()
                                                    + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                        }
                                        // Fills placeholders already present in the dialog's text3
                                        // text. Unlike the update branch, no [COUNT] is replaced
                                        // here.
                                        w.text3.Text = w.text3.Text.Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                        // Postfix "4" makes the dialog itself topmost. Other
                                        // postfixes bring the main window up first, so the dialog
                                        // appears with its owner visible.
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }

                                        // ShowDialog runs a nested message loop. Later queued
                                        // alerts for the same account can still be dispatched
                                        // while it is open, and they reach the update branch
                                        // above.
                                        w.ShowDialog();
                                    }
                                }
                                break;
                            // Mirrors the trades-alert case with dialog type 47, the APPM.k992.1
                            // template and the ShowSetting_TradeAlertTradesBlock switch.
                            case "TradeAlert_TradesBlock":
                                if (Common.version_type == Common.VersionType.TW) if (ShowSetting_TradeAlertTradesBlock != "1") return;
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    foreach (Window win in DialogWindow.list_all_dialogWindow)
                                    {
                                        if (win is DialogWindow)
                                        {
                                            DialogWindow d = (DialogWindow)win;
                                            if (d.IsLoaded)
                                            {
                                                if (d.m_type == 47)
                                                {
                                                    if (d.broker_acc == broker_acc)
                                                    {
                                                        // 有開啟已存在的視窗，以自定義視窗形式顯示
                                                        d.count++;
                                                        // Same count scheme as the type-46 update: [COUNT]
                                                        // shows count + 1 after incrementing.
                                                        d.text3.Text = Func.GetResource("APPM.k992.1").ToString().Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (d.count + 1).ToString());

                                                        d.Topmost = false;
                                                        d.Topmost = true;
                                                        d.Activate();
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // 沒有開啟已存在的視窗，以自訂義視窗形式顯示
                                    {
                                        // A type-47 dialog keyed by account. Its reuse search
                                        // matches only other type-47 dialogs, so block and alert
                                        // dialogs for one account stay separate.
                                        DialogWindow w = new DialogWindow(47, true, "", broker_acc, true);
                                        try
                                        {
                                            w.Owner = (Application.Current.MainWindow.IsLoaded) ? Application.Current.MainWindow : null;
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                            
                                        }
                                        catch (Exception ex)
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            w.ShowInTaskbar = true;
                                            w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString()
                                                    + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                        }
                                        w.text3.Text = w.text3.Text.Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }
                                        // Blocks this dispatcher callback until the user closes
                                        // the dialog.
                                        w.ShowDialog();
                                    }
                                }
                                break;
                            case "TradeAlert_CancelCount":
                                // In the TW version this alert is dropped entirely. No setting
                                // switch is consulted.
                                if (Common.version_type == Common.VersionType.TW) return;
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    // Defaults used when Extend is missing, empty, not a JSON
                                    // object or lacks the keys: an empty count and an interval of
                                    // "1".
                                    string value = "";
                                    string interval = "1";
                                    if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                    {
                                        try
                                        {

                                            // Malformed JSON throws, and a non-object result makes
                                            // "as" yield null, so indexing it throws. Either way
                                            // the empty catch keeps the defaults. If CancelCount
                                            // was already read before a later failure, that value
                                            // is kept.
                                            JObject extend = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                            if (extend["CancelCount"] != null)
                                            {
                                                value = extend["CancelCount"].ToString();
                                            }
                                            if (extend["CancelInterval"] != null)
                                            {
                                                interval = extend["CancelInterval"].ToString();
                                                int temp = 0;
                                                int.TryParse(interval, out temp);
                                                // The raw interval is integer-divided by 1000 and
                                                // clamped to at least 1. "2500" gives 2, "500" gives
                                                // 0 and then 1, and a non-numeric string parses to 0
                                                // and also becomes 1.
                                                temp = temp / 1000;
                                                if (temp <= 0)
                                                {
                                                    temp = 1;
                                                }
                                                interval = temp.ToString();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    string msg = Func.GetResource("APPM.k99062").ToString();
                                    // [VALUE] is replaced before [VALUE2], which is safe because
                                    // "[VALUE2]" does not contain the text "[VALUE]". Neither
                                    // placeholder corrupts the other.
                                    msg = msg.Replace("[ACCOUNT]", broker_acc)
                                        .Replace("[VALUE]", value)
                                        .Replace("[VALUE2]", interval);
                                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                }
                                break;
                            case "TradeAlert_OCInterval":
                                // Not shown in the TW version.
                                if (Common.version_type == Common.VersionType.TW) return;
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    // OCInterval is inserted as the raw JSON text with no unit
                                    // conversion. It stays empty when Extend lacks the key or
                                    // fails to parse.
                                    string extend_interval = "";
                                    if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                    {
                                        try
                                        {

                                            JObject extend = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                            if (extend["OCInterval"] != null)
                                            {
                                                extend_interval = extend["OCInterval"].ToString();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    string msg = Func.GetResource("APPM.k99039").ToString();
                                    msg = msg.Replace("[ACCOUNT]", broker_acc);
                                    msg = msg.Replace("[VALUE]", extend_interval);
                                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                }
                                break;
                            case "TradeAlert_PlaceCount":
                                // Same structure as the cancel-count case, reading PlaceCount and
                                // PlaceInterval into template APPM.k99038.
                                if (Common.version_type == Common.VersionType.TW) return;
                                {
                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    string value = "";
                                    string interval = "1";
                                    if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                    {
                                        try
                                        {

                                            JObject extend = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                            if (extend["PlaceCount"] != null)
                                            {
                                                value = extend["PlaceCount"].ToString();
                                            }
                                            if (extend["PlaceInterval"] != null)
                                            {
                                                interval = extend["PlaceInterval"].ToString();
                                                int temp = 0;
                                                int.TryParse(interval, out temp);
                                                // Same conversion as for CancelInterval: integer
                                                // division by 1000 with a floor of 1, so "999" is
                                                // shown as 1.
                                                temp = temp / 1000;
                                                if (temp <= 0)
                                                {
                                                    temp = 1;
                                                }
                                                interval = temp.ToString();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    string msg = Func.GetResource("APPM.k99038").ToString();
                                    msg = msg.Replace("[ACCOUNT]", broker_acc)
                                        .Replace("[VALUE]", value)
                                        .Replace("[VALUE2]", interval);
                                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                }
                                break;
                            // In TW this alert is gated by ShowSetting_TradeAlertMaxQty; other
                            // versions always show it.
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW) if (ShowSetting_TradeAlertMaxQty != "1") return;
                                {
                                    // A type-71 dialog is created on every alert. There is no
                                    // search for an already open one, so repeated alerts stack
                                    // dialogs.
                                    DialogWindow w = new DialogWindow(71, true, "", "", true);
                                    try
                                    {
                                        w.Owner = (Application.Current.MainWindow.IsLoaded) ? Application.Current.MainWindow : null;
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        w.ShowInTaskbar = true;
                                        w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString()
                                                + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                    }

                                    string broker_acc = dict_tradeAlertID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");
                                    // Only [ACCOUNT] is substituted for this dialog type.
                                    w.text3.Text = w.text3.Text.Replace("[ACCOUNT]", broker_acc);
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        w.Topmost = true;
                                    }
                                    else
                                    {
                                        Prop.MainWindow.Show();
                                        Prop.MainWindow.Activate();
                                    }

                                    w.ShowDialog();
                                }
                                break;
                        }
                    }
                    else if (dict_orderSecurityID.ContainsKey(alertID))
                    {
                        string userKey = dict_orderSecurityID[alertID].UserKey;
                        switch (userKey)
                        {
                            case "TradeAlert_OpenLimit":
                                // In TW the open-limit dialog appears only when
                                // ShowSetting_TradeAlertOpenLimit is "1"; other versions always
                                // show it.
                                if (Common.version_type == Common.VersionType.TW) if (ShowSetting_TradeAlertOpenLimit != "1") return;
                                {
                                    // A type-44 dialog is created per alert, with the same owner,
                                    // fallback and positioning rules as the other dialogs.
                                    DialogWindow w = new DialogWindow(44, true, "", "", true);
                                    try
                                    {
                                        w.Owner = (Application.Current.MainWindow.IsLoaded) ? Application.Current.MainWindow : null;
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        w.ShowInTaskbar = true;
                                        w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString()
                                                + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                    }
                                    string broker_acc = dict_orderSecurityID[alertID].Account;
                                    broker_acc = broker_acc.Replace("ALL", "");

                                    // [VALUE] receives the entry's OpenLimit.
                                    w.text3.Text = w.text3.Text.Replace("[ACCOUNT]", broker_acc).Replace("[VALUE]", dict_orderSecurityID[alertID].OpenLimit.ToString());
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        w.Topmost = true;
                                    }
                                    else
                                    {
                                        Prop.MainWindow.Show();
                                        Prop.MainWindow.Activate();
                                    }

                                    // Modal, like the other dialog branches.
                                    w.ShowDialog();
                                }
                                break;
                            case "TradeAlert_OcDelayTime":
                                {
                                    if (Common.version_type == Common.VersionType.TW) return;
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the dispatched work, including a missing Extend-free
                    // field or a failed window setup outside the inner try blocks, is logged with
                    // its stack trace rather than propagated.
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }
        /// <summary>
        /// msg is used only through ToString() as the key into dict_conn_notify_msg. The work runs
        /// on the UI dispatcher, which LogoutStatus needs because it reads a combo box.
        /// </summary>
        private void Connection_LoginNotify(object msg)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    // A missing key throws KeyNotFoundException, which the empty catch swallows
                    // without logging, so an unknown message is silently ignored.
                    string broker_id = dict_conn_notify_msg[msg.ToString()].Item1;
                    string inventor_id = dict_conn_notify_msg[msg.ToString()].Item2;
                    int status = dict_conn_notify_msg[msg.ToString()].Item3;
                    LogoutStatus(broker_id, inventor_id, status);
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// Queues UI cleanup and works out the selected broker synchronously, then moves the
        /// AutoLogin lookup to a thread-pool task. It reads ComboBroker_MultiFRW.Text, so it must
        /// be called on the UI thread.
        /// </summary>
        private void LogoutStatus(string BrokerID, string InventorID, int Status, string InventorName = "")
        {
            try
            {
                // Clears the announcement window if one exists. This is queued rather than run
                // inline, so it executes after the current dispatcher callback finishes.
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        if (MainContent.announceWin != null)
                        {
                            MainContent.announceWin.ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));

                // Closes every loaded dialog in the 90-day-expiry list for this account. These
                // dialogs store broker_acc as "BrokerID-InventorID", e.g. "B1-A1", while dict_conn
                // keys use a comma, "B1,A1".
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<object>((obj) =>
                {
                    try
                    {
                        foreach (DialogWindow d in DialogWindow.list_90DAYSEXPIRENEEDCHANGE_dialogWindow)
                        {
                            if (d != null && d.IsLoaded && d.broker_acc == BrokerID + "-" + InventorID)
                            {
                                d.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }), new object[] { null });

                string select_brokerid = "";
                // dict_conn is keyed by "BrokerID,InventorID". Without an entry, the broker comes
                // from the combo box text, and if that is blank, from the trimmed BrokerID.
                if (dict_conn.ContainsKey(BrokerID + "," + InventorID) == false)
                {
                    select_brokerid = ComboBroker_MultiFRW.Text.Trim();
                    if (string.IsNullOrEmpty(select_brokerid))
                    {
                        select_brokerid = BrokerID.Trim();
                    }
                }
                else
                {
                    // With an entry, its SelectBrokerID wins, falling back to the trimmed BrokerID
                    // when it is empty.
                    select_brokerid = dict_conn[BrokerID + "," + InventorID].SelectBrokerID;
                    if (string.IsNullOrEmpty(select_brokerid))
                    {
                        select_brokerid = BrokerID.Trim();
                    }
                }
                // need_clear_select_brokerid is reset on every call and set only when the entry
                // exists and its SelectBrokerID equals the value chosen above. For SelectBrokerID
                // "B2" the flag is true. For an empty SelectBrokerID and BrokerID "B1",
                // select_brokerid is "B1" and the flag stays false.
                need_clear_select_brokerid = false;
                if (dict_conn.ContainsKey(BrokerID + "," + InventorID) && dict_conn[BrokerID + "," + InventorID].SelectBrokerID == select_brokerid)
                {
                    need_clear_select_brokerid = true;
                }

                // The AutoLogin lookup runs on a background thread so the UI dispatcher is not
                // blocked. A missing dict_conn entry makes the indexer throw, and that is logged.
                Task.Run(new Action(() =>
                {
                    try
                    {
                        ConnectionData cd = dict_conn[BrokerID + "," + InventorID];
                        string broker = cd.SelectBrokerID;
                        if (string.IsNullOrEmpty(broker))
                        {
                            // Without a selected broker, only the first comma-separated part of
                            // the connection's BrokerID is used for the lookup, e.g. "B1,B2" gives
                            // "B1".
                            broker = cd.BrokerID.Split(',')[0];
                        }
                        // Writes the refreshed AutoLogin flag onto the shared ConnectionData from
                        // this background thread.
                        cd.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(broker, cd.InventorID);
                        // In the TW build the InventorID is written to the log only through
                        // TCoreAPI.Util.MaskID. Other builds log it unmasked.
                        if(Common.IsTW)
                            Func.SystemLogger(LogStatus.Info, this, new string[] { "1 GetAutoLogin BrokerID=" + broker + " InventorID=" + TCoreAPI.Util.MaskID(cd.InventorID) + " AutoLogin=" + cd.AutoLogin.ToString() });
                        else
                            Func.SystemLogger(LogStatus.Info, this, new string[] { "1 GetAutoLogin BrokerID=" + broker + " InventorID=" + cd.InventorID + " AutoLogin=" + cd.AutoLogin.ToString() });
                    }
                    catch (Exception ex)
                    {
                        // Failures of the background lookup are logged. The outer try around this
                        // method cannot catch them, because Task.Run has already returned.
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
            }
        }
    }
}
