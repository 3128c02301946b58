/*
 * Keeps class-wide static lookup tables for brokers, accounts, connections and smart orders (智能單),
 * and holds the UI logic for the account panels. Smart-order edits and deletions are stamped with
 * an Action code, sent through MainContent.TradeAccountAPI.SetTradeAlert and logged, with the
 * account masked when Common.IsTW is set. Deletion also updates the local smart-order dictionaries
 * first. AddToAccountList places an account row into stackPanel1 or stackPanel2 by its status,
 * keeping each panel sorted by broker name and then account, and the filter text box hides rows
 * whose account and name don't match. UpdateTradeAccountLightColor resets every connection row's
 * light and then marks the rows named in "TradeErrorList" status keys, and GetBrokerGroup resolves
 * a broker ID to its group, falling back to the ID itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using I4Framework;
using LogStatus = I4Framework.Define.LogStatus;
using TCoreAPI;
using TCTradeAccountAPILib;
using System.Collections;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Static, like every field here, so one reference and one set of tables are shared by all
        /// instances of the control.
        /// </summary>
        public static TradeAccount self = null;

        public static Dictionary<string, string> dict_broker_name = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_last_acc_broker = new Dictionary<string, string>();
        /// <summary>
        /// dict_account and dict_conn are ConcurrentDictionary instances, unlike the plain
        /// Dictionary and Hashtable fields around them, so only these two support concurrent reads
        /// and writes without outside locking.
        /// </summary>
        public static ConcurrentDictionary<string, AccountListItem> dict_account = new ConcurrentDictionary<string, AccountListItem>();   //顯示在UI裡的目標帳號
        public static ConcurrentDictionary<string, ConnectionData> dict_conn = new ConcurrentDictionary<string, ConnectionData>();       //加好的連線清單
        public static Hashtable hash_trade_account = new Hashtable();
        public static Hashtable hash_trade_account2 = new Hashtable();
        public static Hashtable hash_trade_group_default = new Hashtable();
        public static Hashtable hash_trade_group = new Hashtable();
        public static Hashtable hash_GrpAcctOrdType = new Hashtable();
        public static Hashtable hash_IsOrderByMargin = new Hashtable();
        public static Hashtable hash_GroupAccountType = new Hashtable();
        public static Dictionary<string, int> dict_broker_canChangePwd = new Dictionary<string,int>();
        public static Dictionary<string, string> dict_orderExchange = new Dictionary<string, string>();
        public static Dictionary<string, int> dict_binding_account_status = new Dictionary<string, int>();
        /// <summary>
        /// Smart orders are kept twice: per account here and by AlertID in dict_tradeAlertID.
        /// DeleteTradeAlertItem removes the by-ID entry but only flags the per-account entry with
        /// the DELETE action, leaving it in the list.
        /// </summary>
        public static Dictionary<string, List<TradeAlertItem>> dict_tradeAlertItem = new Dictionary<string, List<TradeAlertItem>>();   //記錄各帳號智能單資訊
        public static Dictionary<string, TradeAlertItem> dict_tradeAlertID = new Dictionary<string, TradeAlertItem>();   //記錄所有智能單資訊，以ID為KEY
        public static Dictionary<string, OrderSecurityItem> dict_orderSecurityID = new Dictionary<string, OrderSecurityItem>();   //記錄委託單
        public static List<string> list_tradeAlertAccount = new List<string>();  //智能單有哪些目標帳號
        public static Dictionary<string, List<string>> dict_tradeAlertSymbolList = new Dictionary<string, List<string>>();   //記錄智能單各帳號下商品清單
        public static Dictionary<string, string> dict_showName = new Dictionary<string, string>();
        public static bool tradeAlertItemReady = false; //收到智能單接口com_COMMAND_MSG_TRADEALERTITEM_READY時代表各帳號的智能單資訊收齊了

        public static Dictionary<string, string> dict_broker_group = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_adapter = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_AutoCertDelay = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_NeedCert = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_PIN = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_NeedLicenseKey = new Dictionary<string, string>();

        public static bool is_first_time_GetTradeAlertItemCount = true;
        public static bool is_COMMAND_MSG_BROKER_READY = false;

        //子經紀連線功能
        public static Dictionary<string, int> dict_subBrokerAcc_status = new Dictionary<string, int>(); // 群組中挷定帳號的狀態
        public static Dictionary<string, List<string>> dict_brokerAcc_subAcc = new Dictionary<string, List<string>>(); //經紀商帳號，對應的子帳號
        public static Dictionary<string, string> dict_account_inventorID = new Dictionary<string, string>(); //帳號, inventorID
        public static Dictionary<string, int> dict_mainBrokerAcc_status = new Dictionary<string, int>();   //經紀商帳號，登入狀態


        //多群組功能
        public static Dictionary<string, int> dict_brokerGroupAcc_status = new Dictionary<string, int>();
        public static ConcurrentDictionary<string, int> dict_brokerGroupAcc_autoLogin = new ConcurrentDictionary<string, int>(); //記錄群組的自動登入狀態. key-群組名稱, value: 0-false, 1-true


        /// <summary>
        /// 智能單增刪資訊
        /// </summary>
        /// <param name="item"></param>
        public void UpdateTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                // An item without an AlertID is treated as new and handed to AddTradeAlertItem;
                // only items that already have an ID go through the update path below.
                if (string.IsNullOrEmpty(item.AlertID))
                {
                    AddTradeAlertItem(item);
                }
                else
                {
                    // The update path stamps Action with 2 and sends the item as it is; neither
                    // dict_tradeAlertItem nor dict_tradeAlertID is touched here.
                    item.Action = 2;
                    if (MainContent.TradeAccountAPI != null)
                    {
                        MainContent.TradeAccountAPI.SetTradeAlert(item);

                        string account = item.Account;
                        // Masking applies only to the logged copy of the account string; the item
                        // sent to the API keeps the original account.
                        if (Common.IsTW) account = Util.MaskID(item.Account);
                        Func.SystemLogger(LogStatus.INFO, this, new string[] { "[UpdateTradeAlertItem] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, this, new string[] { "[UpdateTradeAlertItem] TradeAccountAPI is null" });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null item, is logged as FATAL and swallowed,
                // so the caller gets no signal that the update failed.
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 智能單刪除資訊
        /// </summary>
        /// <param name="item"></param>
        public void DeleteTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                // Stamping the passed item is what tells SetTradeAlert this is a deletion; the
                // same code is copied onto matching entries in the per-account list so that
                // readers of that list see them as deleted.
                item.Action = (int)Define.ACTION.DELETE;

                // Every entry in the account's list with the same AlertID is flagged, not only the
                // first, and all of them stay in the list. A null Account makes ContainsKey throw,
                // which the catch below logs.
                if (dict_tradeAlertItem.ContainsKey(item.Account)) {
                    foreach (TradeAlertItem tradeItem in dict_tradeAlertItem[item.Account])
                    {
                        if (tradeItem.AlertID == item.AlertID)
                        {
                            tradeItem.Action = (int)Define.ACTION.DELETE;
                        }
                    }
                }

                // The local changes happen before the TradeAccountAPI check, so they stay in
                // effect even when nothing is sent and only the "is null" line is logged.
                if (dict_tradeAlertID.ContainsKey(item.AlertID))
                {
                    dict_tradeAlertID.Remove(item.AlertID);
                }

                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);

                    string account = item.Account;
                    if (Common.IsTW) account = Util.MaskID(item.Account);
                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "[DeleteTradeAlertItem] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });
                }
                else
                {
                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "[DeleteTradeAlertItem] TradeAccountAPI is null" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Inserts one row into an already sorted panel without re-sorting it: status 2 goes to
        /// stackPanel1, status 0 or 1 to stackPanel2, and any other status adds the row nowhere.
        /// Ordering uses string.Compare, which is culture-sensitive, on brokerName and then on
        /// account.
        /// </summary>
        private void AddToAccountList(AccountListItem accItem)
        {            
            try
            {
                if (accItem.status == 2)//已登入
                {
                    // j ends as the index just after the last row that sorts before the new one,
                    // or as the index of the first row that sorts after it, where the loop stops.
                    // A row equal in both broker and account counts as before, so duplicates go
                    // after it. Example: panel [(A,1),(B,5)] and new (B,3): A sets j=1, then (B,5)
                    // sorts after and j stays 1, so the row goes between them. New (C,1) ends with
                    // j=2, past the last index, so it is appended.
                    int j = -1;
                    //根據brokerName，account排序
                    foreach (AccountListItem acc in stackPanel1.Children.Cast<AccountListItem>().ToList())
                    {
                        int compareBrokerNameVal = string.Compare(acc.brokerName, accItem.brokerName);
                        if (compareBrokerNameVal > 0)
                        {
                            j = stackPanel1.Children.IndexOf(acc);
                            break;
                        }
                        else if (compareBrokerNameVal < 0)
                        {
                            j = stackPanel1.Children.IndexOf(acc) + 1;
                            continue;
                        }
                        else
                        {
                            int compareAccountVal = string.Compare(acc.account, accItem.account);
                            if (compareAccountVal > 0)
                            {
                                j = stackPanel1.Children.IndexOf(acc);
                                break;
                            }
                            else if (compareAccountVal < 0)
                            {
                                j = stackPanel1.Children.IndexOf(acc) + 1;
                                continue;
                            }
                            else
                            {
                                j = stackPanel1.Children.IndexOf(acc) + 1;
                                continue;
                            }
                        }
                    }
                    // j stays -1 only when the panel is empty, so the new row is simply appended.
                    if (j >= 0)
                    {
                        // A position past the last index is handled with Add; if Insert throws,
                        // the row is appended instead, which puts it at the end regardless of its
                        // sort position.
                        if (j > stackPanel1.Children.Count-1)
                        {
                            stackPanel1.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel1.Children.Insert(j, accItem);
                            }
                            catch (Exception ex)
                            {
                                stackPanel1.Children.Add(accItem);
                            }
                        }                        
                    }
                    else
                    {
                        stackPanel1.Children.Add(accItem);
                    }
                }
                else if (accItem.status == 1 || accItem.status==0)//未登入
                {
                    int i = -1;
                    // The same search runs on stackPanel2 over a ToList snapshot. Cast throws if
                    // any child is not an AccountListItem; the outer catch then logs it and the
                    // row is not added.
                    foreach (AccountListItem acc in stackPanel2.Children.Cast<AccountListItem>().ToList())
                    {
                        int compareBrokerNameVal = string.Compare(acc.brokerName, accItem.brokerName);
                        if (compareBrokerNameVal > 0)
                        {
                            i = stackPanel2.Children.IndexOf(acc);
                            break;
                        }
                        else if (compareBrokerNameVal < 0)
                        {
                            i = stackPanel2.Children.IndexOf(acc) + 1;
                            continue;
                        }
                        else
                        {
                            int compareAccountVal = string.Compare(acc.account, accItem.account);
                            if (compareAccountVal > 0)
                            {
                                i = stackPanel2.Children.IndexOf(acc);
                                break;
                            }
                            else if (compareAccountVal < 0)
                            {
                                i = stackPanel2.Children.IndexOf(acc) + 1;
                                continue;
                            }
                            else
                            {
                                i = stackPanel2.Children.IndexOf(acc) + 1;
                                continue;
                            }
                        }
                    }
                    // Same placement rules as for stackPanel1: -1 means an empty panel, and a
                    // failed Insert falls back to appending.
                    if (i >= 0)
                    {
                        if (i > stackPanel2.Children.Count - 1)
                        {
                            stackPanel2.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel2.Children.Insert(i, accItem);
                            }
                            catch (Exception ex)
                            {
                                stackPanel2.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel2.Children.Add(accItem);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void image_filter_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The icon toggles the filter box. Hiding it also clears its text, which raises
                // TextChanged and makes every row visible again.
                if (textBox_filter_account.Visibility == Visibility.Visible)
                {
                    textBox_filter_account.Visibility = Visibility.Hidden;
                    textBox_filter_account.Text = "";
                }
                else
                {
                    textBox_filter_account.Visibility = Visibility.Visible;
                    textBox_filter_account.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Matching is case-insensitive because both sides are lowered, and it is a substring test
        /// on account or accountName. Collapsed removes a row from layout so the others close up,
        /// while an empty filter shows every row in both panels.
        /// </summary>
        private void textBox_filter_account_TextChanged(object sender, TextChangedEventArgs e)
        {//輸入帳號或姓名時，帳號管理即時更改顯示項目**************************************************************
            try
            {
                string filterTxt = textBox_filter_account.Text.ToLower();
                if (filterTxt == "")
                {
                    foreach (AccountListItem acc in stackPanel1.Children)
                    {
                        acc.Visibility = Visibility.Visible;
                    }
                    foreach (AccountListItem acc in stackPanel2.Children)
                    {
                        acc.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (AccountListItem acc in stackPanel1.Children)
                    {
                        if (acc.account.ToLower().Contains(filterTxt) || acc.accountName.ToLower().Contains(filterTxt))
                        {
                            acc.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            acc.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (AccountListItem acc in stackPanel2.Children)
                    {
                        if (acc.account.ToLower().Contains(filterTxt) || acc.accountName.ToLower().Contains(filterTxt))
                        {
                            acc.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            acc.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void textBox_filter_account_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape does the same as clicking the icon while the box is open: it hides the box
            // and clears the filter so all rows reappear.
            if (e.Key == Key.Escape)
            {
                textBox_filter_account.Visibility = Visibility.Hidden;
                textBox_filter_account.Text = "";
            }
        }

        /// <summary>
        /// Every row in both connection grids is reset to LightStatus 1, then rows matching an
        /// error entry are set to 0. Nothing here catches exceptions, so it needs
        /// ConnectionWindow.self and MainContent.TradeAccountAPI to be set.
        /// </summary>
        public void UpdateTradeAccountLightColor()
        {
            foreach (ConnectionData data in ConnectionWindow.self.dataGrid_login.Items)
            {
                data.LightStatus = 1;
            }
            foreach (ConnectionData data in ConnectionWindow.self.dataGrid.Items)
            {
                data.LightStatus = 1;
            }

            // The error list is read from the key itself, not its value. The key is split on '|',
            // and each token holding ':' gives a broker ID and an investor number. Example:
            // "TradeErrorList|X:123" yields BrokerID "X" and InventorNo "123"; the
            // "TradeErrorList" token has no colon and is skipped. Fields after a second colon are
            // ignored.
            foreach ( string key in MainContent.dict_statusInfo.Keys)
            {
                if (key.StartsWith("TradeErrorList"))
                {
                    foreach (string str in key.Split('|')){
                        if (str.Contains(":"))
                        {
                            string[] tmp = str.Split(':');
                            string BrokerID = tmp[0];
                            string InventorNo = tmp[1];
                            // A row matches when its broker ID, or that broker's group, equals
                            // BrokerID and its InventorID equals InventorNo. The break stops at
                            // the first match, so at most one row per grid is marked for each
                            // token.
                            foreach (ConnectionData data in ConnectionWindow.self.dataGrid_login.Items)
                            {
                                string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);
                                if (data.SelectBrokerID == BrokerID || brokerGroup == BrokerID) {
                                    if (data.InventorID == InventorNo) {
                                        data.LightStatus = 0;
                                        break;
                                    }
                                }
                            }
                            foreach (ConnectionData data in ConnectionWindow.self.dataGrid.Items)
                            {
                                string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);
                                if (data.SelectBrokerID == BrokerID || brokerGroup == BrokerID)
                                {
                                    if (data.InventorID == InventorNo)
                                    {
                                        data.LightStatus = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a broker ID to its group through TradeAccountAPI. For a comma-separated list
        /// only the first ID is looked up, so "A,B" asks for "A". If the API returns null or empty,
        /// the full input, comma list included, is returned unchanged. A comma at index 0 fails the
        /// &gt; 0 test, so the whole string is looked up. A null BrokerID throws here, since there
        /// is no catch.
        /// </summary>
        public static string GetBrokerGroup(string BrokerID)
        {
            string brokerGroup = "";
            if (BrokerID.IndexOf(",") > 0)
            {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
            }
            else {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
            }
            if (string.IsNullOrEmpty(brokerGroup))
            {
                brokerGroup = BrokerID;
            }
            return brokerGroup;
        }
    }
}
