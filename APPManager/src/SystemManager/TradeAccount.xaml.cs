/*
 * Manages the trade-account panel and the broker and account data shared around it. The
 * constructor sets layout and button visibility from MainContent mode flags and the
 * ShowOpenAccount setting. It also rebuilds the trade-alert account list from permanent data,
 * mapping each entry's first segment to its broker group, and reloads the last-used broker map
 * from last_broker_id.txt. Callbacks from MainContent.TradeAccountAPI fill shared per-broker and
 * per-group tables, copy AutoCertDelay onto connection data and sync the TradeAccountGroup list on
 * the dispatcher. The delete and done buttons switch the account items in and out of an edit mode.
 */
namespace APPManager.SystemManager
{
    using I4Framework;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Threading;

    public partial class TradeAccount : UserControl, IComponentConnector
    {
        /// <summary>
        /// Set by TradeAccountAPI_OnGroupAccountUpdate to the last group count it received,
        /// including groups whose fetch later fails.
        /// </summary>
        public int m_count;
        private readonly string user_setting = (Prop.AppGlobalRootPath + "UserSetting.ini");
        /// <summary>
        /// Each ShowSetting_TradeAlert value is read once, when the control is constructed, with
        /// "0" as the default. A later change to the stored setting is not seen by this instance.
        /// </summary>
        private string ShowSetting_TradeAlertMaxQty = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertMaxQty", "0", false);
        private string ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0", false);
        private string ShowSetting_TradeAlertTradesAlert = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesAlert", "0", false);
        private string ShowSetting_TradeAlertTradesBlock = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesBlock", "0", false);

        public TradeAccount()
        {
            // InitializeComponent has to run first, because every named element used below
            // (groupBox, grid, the buttons, border_notlogin) exists only after it.
            this.InitializeComponent();
            // Only the first TradeAccount created is stored in self. Later instances leave it
            // unchanged, so static references keep pointing at the first one.
            if (self == null)
            {
                self = this;
            }
            // In NewAppManager modes "1" and "2", or when MainWindowPostfix is "4", the group box
            // is collapsed and the grid margin is zeroed, so the grid fills the freed space.
            if (((MainContent.NewAppManager == "1") || (MainContent.NewAppManager == "2")) || (MainContent.MainWindowPostfix == "4"))
            {
                this.groupBox.Visibility = Visibility.Collapsed;
                this.grid.Margin = new Thickness(0.0);
            }
            this.btn_openAccount.Click += new RoutedEventHandler(this.btn_openAccount_Click);
            this.btn_delete.Click += new RoutedEventHandler(this.btn_delete_Click);
            this.btn_done.Click += new RoutedEventHandler(this.btn_done_Click);
            Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
            // With ShowOpenAccount set to "1", the open button is shown, and the delete button is
            // shown only if border_notlogin is already visible. Any other value hides both
            // buttons.
            if (Func.GetAppGlobalPermanentData("ShowOpenAccount", "0", false) == "1")
            {
                this.btn_openAccount.Visibility = Visibility.Visible;
                if (this.border_notlogin.Visibility == Visibility.Visible)
                {
                    this.btn_delete.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.btn_openAccount.Visibility = Visibility.Collapsed;
                this.btn_delete.Visibility = Visibility.Collapsed;
            }
            try
            {
                // The shared list is cleared and refilled inside a lock on itself. Code that locks
                // the same list therefore never sees it half rebuilt.
                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    string tradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    // Under IsTW only the length of the stored account string is logged, so the
                    // account numbers stay out of the log.
                    if (Common.IsTW)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "TradeAlertAccount.Length=" + tradeAlertAccount.Length });
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "TradeAlertAccount=" + tradeAlertAccount });
                    }
                    // Entries are comma-separated, and empty ones, such as those from a trailing
                    // comma, are skipped. The duplicate check compares the raw entry, before its
                    // prefix is mapped, against the keys already stored.
                    foreach (string account in tradeAlertAccount.Split(new char[] { ',' }))
                    {
                        if ((account != "") && !list_tradeAlertAccount.Contains(account))
                        {
                            string[] parts = account.Split(new char[] { '-' });
                            string brokerGroup = parts[0];
                            // Without TradeAccountAPI the first segment is kept as written. With
                            // it, for example, "B01-123-A" becomes "G1-123-A" when
                            // GetBrokerGroup("B01") returns "G1".
                            if (MainContent.TradeAccountAPI != null)
                            {
                                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(parts[0]);
                            }
                            string accountKey = brokerGroup;
                            // Only the first '-' segment is replaced. The rest are rejoined in
                            // order, so an entry with no '-' becomes just its broker group.
                            for (int i = 1; i < parts.Length; i++)
                            {
                                accountKey = accountKey + "-" + parts[i];
                            }
                            list_tradeAlertAccount.Add(accountKey);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure here is logged, and the list keeps whatever entries were added before
                // the exception.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
            // GetLastBroker runs after the alert list is built, so dict_last_acc_broker is loaded
            // before the control is shown.
            this.GetLastBroker();
            // The account filter row appears only in NewAppManager mode "2".
            if (MainContent.NewAppManager == "2")
            {
                this.grid_filter_account.Visibility = Visibility.Visible;
            }
            else
            {
                this.grid_filter_account.Visibility = Visibility.Collapsed;
            }
        }

        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only while btn_done is visible, that is, in edit mode. The call from
                // UserControl_Loaded therefore changes nothing unless btn_done is visible at that
                // moment.
                if (this.btn_done.Visibility != Visibility.Visible)
                {
                    return;
                }
                this.btn_openAccount.Visibility = Visibility.Visible;
                this.btn_delete.Visibility = Visibility.Visible;
                this.btn_done.Visibility = Visibility.Collapsed;
                // Leaving edit mode restores the items in dict_account, while entering it walks
                // stackPanel1 and stackPanel2. An item is reset only if it is in dict_account.
                foreach (AccountListItem current in dict_account.Values)
                {
                    current.grid.Cursor = System.Windows.Input.Cursors.Hand;
                    current.border_highlight.Visibility = Visibility.Visible;
                    current.image_delete.Visibility = Visibility.Collapsed;
                    current.image_arrow.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btn_openAccount.Visibility = Visibility.Collapsed;
                this.btn_delete.Visibility = Visibility.Collapsed;
                this.btn_done.Visibility = Visibility.Visible;
                // Every child is cast to AccountListItem. Any other child type throws, the
                // exception is logged, and the items after it keep their previous look.
                foreach (AccountListItem item in this.stackPanel1.Children)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Collapsed;
                    // Items in stackPanel1 lose their highlight and arrow but never get a delete
                    // icon.
                    item.image_arrow.Visibility = Visibility.Collapsed;
                }
                foreach (AccountListItem row in this.stackPanel2.Children)
                {
                    row.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                    row.border_highlight.Visibility = Visibility.Collapsed;
                    // In stackPanel2, only rows whose canDelete is set show a delete icon. The
                    // others simply become inert.
                    if (row.canDelete)
                    {
                        row.image_delete.Visibility = Visibility.Visible;
                    }
                    row.image_arrow.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        public void TradeAccountAPIConnect()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPIConnect]" });
            // ConnectTradeAccountAPI runs on a new thread and this method returns at once, so
            // callers must not assume the connection exists when it returns.
            new Thread(new ThreadStart(this.ConnectTradeAccountAPI)).Start();
        }

        /// <summary>
        /// Copies the AutoCertDelay flags collected by TradeAccountAPI_OnAccountUpdate onto
        /// connection data. The lookup key is "SelectBrokerID-InventorID". EnableAutoExtend becomes
        /// true only for the value "1", becomes false for any other value, and stays unchanged when
        /// the key is missing.
        /// </summary>
        public void UpdateAutoExtend(ConnectionData connectionData = null)
        {
            string key;
            try
            {
                string autoCertDelay;
                if (connectionData == null)
                {
                    string delay;
                    // With no argument, both connDatas and connDatas_login are updated. Each is
                    // walked through a ToList copy, so the loop enumerates a copy rather than the
                    // live collection.
                    foreach (ConnectionData data in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList<ConnectionData>())
                    {
                        key = data.SelectBrokerID + "-" + data.InventorID;
                        // Example: if the dictionary holds "B01-123" mapped to "1", the matching
                        // entry gets EnableAutoExtend = true, and "0" would set it to false.
                        if (dict_broker_AutoCertDelay.TryGetValue(key, out delay))
                        {
                            data.EnableAutoExtend = delay == "1";
                            TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] 1 " + key + " AutoCertDelay=" + delay);
                        }
                    }
                    foreach (ConnectionData loginData in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList<ConnectionData>())
                    {
                        string loginKey = loginData.SelectBrokerID + "-" + loginData.InventorID;
                        if (dict_broker_AutoCertDelay.TryGetValue(loginKey, out autoCertDelay))
                        {
                            loginData.EnableAutoExtend = autoCertDelay == "1";
                            if (Common.IsTW)
                            {
                                // Under IsTW the investor ID is masked before logging. The lookup
                                // above still uses the unmasked key.
                                string maskedKey = loginData.SelectBrokerID + "-" + TCoreAPI.Util.MaskID(loginData.InventorID);
                                TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] 2 " + maskedKey + " AutoCertDelay=" + autoCertDelay);
                            }
                            else
                            {
                                TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] 2 " + loginKey + " AutoCertDelay=" + autoCertDelay);
                            }
                        }
                    }
                }
                else
                {
                    key = connectionData.SelectBrokerID + "-" + connectionData.InventorID;
                    if (dict_broker_AutoCertDelay.TryGetValue(key, out autoCertDelay))
                    {
                        connectionData.EnableAutoExtend = autoCertDelay == "1";
                        if (Common.IsTW)
                        {
                            // The key is replaced by its masked form only after the lookup, purely
                            // for the log line.
                            key = connectionData.SelectBrokerID + "-" + TCoreAPI.Util.MaskID(connectionData.InventorID);
                            TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] 3 " + key + " AutoCertDelay=" + autoCertDelay);
                        }
                        else
                        {
                            TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] 3 " + key + " AutoCertDelay=" + autoCertDelay);
                        }
                    }
                    else
                    {
                        // Only the single-connection path logs a missing key. The loops above skip
                        // unmatched entries silently.
                        TCoreAPI.Logger.Debug(this, "[UpdateAutoExtend] dict_broker_AutoCertDelay do not has key " + key);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// For each of the lCount investors reported by the API, an item is fetched by index and
        /// its data is recorded in the shared dictionaries. UpdateAutoExtend then pushes the
        /// results onto the connection lists.
        /// </summary>
        private void TradeAccountAPI_OnAccountUpdate(int lCount)
        {
            try
            {
                for (int i = 0; i < lCount; i++)
                {
                    TCTradeAccountAPILib.InvestorItem investor = Common.Get_TCTradeAccountAPILib_InvestorItem();
                    MainContent.TradeAccountAPI.GetInvestor(i, investor);
                    // The adapter is keyed by BrokerID alone, so when two investors share a
                    // broker, the later index overwrites the earlier one.
                    dict_broker_adapter[investor.BrokerID] = investor.Adapter;
                    try
                    {
                        // AutoCertDelay and PIN are recorded only once TCTradeAccountAPI_is_ready
                        // is set. Their key, "BrokerID-InvestorID", matches the key
                        // UpdateAutoExtend builds from SelectBrokerID and InventorID.
                        if (Common.TCTradeAccountAPI_is_ready)
                        {
                            string autoCertDelay = investor.GetItemData("AutoCertDelay");
                            dict_broker_AutoCertDelay[investor.BrokerID + "-" + investor.InvestorID] = autoCertDelay;
                            string pin = investor.GetItemData("PIN");
                            dict_broker_PIN[investor.BrokerID + "-" + investor.InvestorID] = pin;
                            if (Common.IsTW)
                            {
                                // The PIN itself is never logged, only whether it is empty.
                                TCoreAPI.Logger.Debug(this, string.Concat(new object[] { "[TradeAccountAPI_OnAccountUpdate] ", investor.BrokerID, "-", TCoreAPI.Util.MaskID(investor.InvestorID), " AutoCertDelay=", autoCertDelay, " PIN=", string.IsNullOrEmpty(pin) ? "(EMPTY)" : "(******)" }));
                            }
                            else
                            {
                                TCoreAPI.Logger.Debug(this, string.Concat(new object[] { "[TradeAccountAPI_OnAccountUpdate] ", investor.BrokerID, "-", investor.InvestorID, " AutoCertDelay=", autoCertDelay, " PIN=", string.IsNullOrEmpty(pin) ? "(EMPTY)" : "(******)" }));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Runs once after the whole loop, so every connection sees the complete set of
                // AutoCertDelay values. Exceptions for single investors are swallowed above and do
                // not stop it.
                this.UpdateAutoExtend(null);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void btn_openAccount_Click(object sender, RoutedEventArgs e)
        {
            MainContent.OpenTradeAccount(0, null);
        }

        /// <summary>
        /// Rebuilds the group tables from the API. It then updates TradeAccountGroup's list on the
        /// dispatcher: it adds missing default and user-added groups and removes items whose group
        /// was not fetched this time.
        /// </summary>
        public void TradeAccountAPI_OnGroupAccountUpdate(int lCount)
        {
            List<string> list_groupName_default;
            List<string> list_groupName;
            List<string> list_groupName_all;
            try
            {
                this.m_count = lCount;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnGroupAccountUpdate] lCount=" + lCount.ToString() });
                list_groupName = new List<string>();
                list_groupName_default = new List<string>();
                list_groupName_all = new List<string>();
                for (int i = 0; i < lCount; i++)
                {
                    TCTradeAccountAPILib.GroupAccountItem groupAccount = Common.Get_TCTradeAccountAPILib_GroupAccountItem();
                    // A group is processed only when GetGroupAccount returns 1. Others are skipped
                    // without logging and, as a result, are left out of list_groupName_all.
                    if (MainContent.TradeAccountAPI.GetGroupAccount(i, groupAccount) == 1)
                    {
                        int userAdd = groupAccount.UserAdd;
                        string groupName = groupAccount.GetGroupName();
                        int subAccountCount = groupAccount.GetSubAccountCount();
                        int grpAcctOrdType = groupAccount.GetGrpAcctOrdType();
                        string isOrderByMargin = groupAccount.GetItemData("IsOrderByMargin");
                        string groupAccountType = groupAccount.GetItemData("GroupAccountType");
                        // Order type and margin flag are stored for every fetched group.
                        // GroupAccountType is stored only for user-added groups with a non-empty
                        // value, and these tables never drop old entries.
                        hash_GrpAcctOrdType[groupName] = grpAcctOrdType;
                        hash_IsOrderByMargin[groupName] = isOrderByMargin;
                        if ((userAdd == 1) && !string.IsNullOrEmpty(groupAccountType))
                        {
                            hash_GroupAccountType[groupName] = groupAccountType;
                        }
                        list_groupName_all.Add(groupName);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { string.Concat(new object[] { "[TradeAccountAPI_OnGroupAccountUpdate] 1 groupName=", groupName, " : UserAdd=", userAdd, " GetSubAccountCount=", subAccountCount, " GrpAcctOrdType=", grpAcctOrdType, " IsOrderByMargin=", isOrderByMargin, " GroupAccountType=", groupAccountType }) });
                        List<string> subAccounts = new List<string>();
                        for (int j = 0; j < subAccountCount; j++)
                        {
                            TCTradeAccountAPILib.AccountItem account = Common.Get_TCTradeAccountAPILib_AccountItem();
                            // Sub-accounts for which GetSubAccountItem does not return 1 are left
                            // out of the group's list.
                            if (groupAccount.GetSubAccountItem(j, account) == 1)
                            {
                                string mulitple = account.GetItemData("Mulitple");
                                string accuracy = account.GetItemData("Accuracy");
                                if (Common.IsTW)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { string.Concat(new object[] { "[TradeAccountAPI_OnGroupAccountUpdate] 2 groupName=", groupName, " : Account=", TCoreAPI.Util.MaskID(account.Account), " AccountName=", account.AccountName, " AccountType=", account.AccountType, " Mulitple=", mulitple, " Status=", account.Status, " BrokerID=", account.BrokerID, " InvestorID=", account.InvestorID, " InvestorName=", account.InvestorName, " Accuracy=", accuracy }) });
                                }
                                else
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { string.Concat(new object[] { "[TradeAccountAPI_OnGroupAccountUpdate] 2 groupName=", groupName, " : Account=", account.Account, " AccountName=", account.AccountName, " AccountType=", account.AccountType, " Mulitple=", mulitple, " Status=", account.Status, " BrokerID=", account.BrokerID, " InvestorID=", account.InvestorID, " InvestorName=", account.InvestorName, " Accuracy=", accuracy }) });
                                }
                                // Each sub-account becomes nine comma-joined fields in this order:
                                // Account, AccountName, AccountType, Status, Mulitple, BrokerID,
                                // InvestorID, InvestorName, Accuracy. Here Status comes before
                                // Mulitple, unlike the log line above.
                                subAccounts.Add(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[] { account.Account, account.AccountName, account.AccountType, account.Status, mulitple, account.BrokerID, account.InvestorID, account.InvestorName, accuracy }));
                            }
                        }
                        // User-added groups go to hash_trade_group and the rest to
                        // hash_trade_group_default. Either way, the group's previous sub-account
                        // list is replaced as a whole.
                        if (userAdd == 1)
                        {
                            hash_trade_group[groupName] = subAccounts;
                            list_groupName.Add(groupName);
                        }
                        else
                        {
                            hash_trade_group_default[groupName] = subAccounts;
                            list_groupName_default.Add(groupName);
                        }
                    }
                }
                // Default groups are later inserted one at a time at index 0, so sorted defaults
                // A, B, C end up at the top as C, B, A. User groups are appended after existing
                // items in sorted order.
                list_groupName.Sort();
                list_groupName_default.Sort();
                // BeginInvoke queues the panel update on the control's dispatcher and returns at
                // once. The lambda reads the three local lists, which are not changed after this
                // point.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate) new ThreadStart(() =>
                {
                    try
                    {
                        foreach (string defaultName in list_groupName_default)
                        {
                            bool found = false;
                            // A group that already has an item is left as it is. Its userAdd is
                            // not refreshed even if the API now reports a different value.
                            foreach (object child in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (((TradeAccountGroupItem) child).groupName == defaultName)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                TradeAccountGroupItem newItem = new TradeAccountGroupItem {
                                    groupName = defaultName,
                                    userAdd = 0
                                };
                                if (newItem.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, newItem);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(newItem);
                                }
                                // If TradeAccountGroup is in edit mode (its done button is
                                // visible), the new item is made to match: arrow cursor, no arrow
                                // image, and a delete icon only for user-added groups.
                                if (TradeAccountGroup.self.btn_done.Visibility == System.Windows.Visibility.Visible)
                                {
                                    newItem.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                    newItem.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                                    if (newItem.userAdd == 1)
                                    {
                                        newItem.image_delete.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }
                        foreach (string userName in list_groupName)
                        {
                            bool found = false;
                            foreach (object child in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (((TradeAccountGroupItem) child).groupName == userName)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                TradeAccountGroupItem newItem = new TradeAccountGroupItem {
                                    groupName = userName,
                                    userAdd = 1
                                };
                                if (newItem.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, newItem);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(newItem);
                                }
                                // The same edit-mode styling is applied to newly added user
                                // groups, which do get the delete icon.
                                if (TradeAccountGroup.self.btn_done.Visibility == System.Windows.Visibility.Visible)
                                {
                                    newItem.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                    newItem.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                                    if (newItem.userAdd == 1)
                                    {
                                        newItem.image_delete.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }
                        // The pass works on a ToList copy because removing from Children while
                        // enumerating it would throw. An item is dropped when its name is not
                        // among the groups fetched in this call.
                        foreach (TradeAccountGroupItem existing in TradeAccountGroup.self.stackPanel.Children.Cast<TradeAccountGroupItem>().ToList<TradeAccountGroupItem>())
                        {
                            if (!list_groupName_all.Contains(existing.groupName))
                            {
                                TradeAccountGroup.self.stackPanel.Children.Remove(existing);
                            }
                        }
                    }
                    catch (Exception innerException)
                    {
                        // Exceptions inside the queued update are caught here, because the outer
                        // try has already finished by the time the dispatcher runs this code.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { innerException.Message + Environment.NewLine + innerException.StackTrace });
                    }
                }));
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears edit mode on load, subject to the visibility check in btn_done_Click.
            this.btn_done_Click(null, null);
        }

        /// <summary>
        /// Writes dict_broker_name as "brokerId,name" lines to broker_name.txt in the parent folder
        /// of AppUsersRootPath, replacing any previous content.
        /// </summary>
        private void SaveBrokerName()
        {
            try
            {
                DirectoryInfo parent = new DirectoryInfo(Prop.AppUsersRootPath);
                StreamWriter writer = new StreamWriter(parent.Parent.FullName + @"\broker_name.txt");
                // Iterates a ToList copy of the keys, so the loop enumerates a snapshot of the
                // keys taken at its start.
                foreach (string brokerId in dict_broker_name.Keys.ToList<string>())
                {
                    string line = brokerId + "," + dict_broker_name[brokerId];
                    writer.WriteLine(line);
                }
                writer.Close();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        public void SaveLastBroker()
        {
            try
            {
                // UseLastBrokerID defaults to "1" when unset. Only an explicit "0" deletes
                // last_broker_id.txt, and any other value rewrites it.
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false) == "0")
                {
                    DirectoryInfo usersRoot = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = usersRoot.Parent.FullName + @"\last_broker_id.txt";
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    DirectoryInfo usersRoot = new DirectoryInfo(Prop.AppUsersRootPath);
                    StreamWriter writer = new StreamWriter(usersRoot.Parent.FullName + @"\last_broker_id.txt");
                    // Each line is "account,broker", the format GetLastBroker parses back.
                    foreach (string account in dict_last_acc_broker.Keys.ToList<string>())
                    {
                        string broker = dict_last_acc_broker[account];
                        writer.WriteLine(account + "," + broker);
                    }
                    writer.Close();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Mirrors SaveLastBroker: with UseLastBrokerID "0" it deletes the file, and otherwise it
        /// merges the file's lines into dict_last_acc_broker without clearing the entries already
        /// there.
        /// </summary>
        private void GetLastBroker()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false) == "0")
                {
                    DirectoryInfo usersRoot = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = usersRoot.Parent.FullName + @"\last_broker_id.txt";
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    DirectoryInfo usersRoot = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = usersRoot.Parent.FullName + @"\last_broker_id.txt";
                    Trace.WriteLine("file = " + file);
                    if (File.Exists(file))
                    {
                        StreamReader reader = new StreamReader(file);
                        // Reads line by line until ReadLine returns null at the end of the file.
                        for (string line = null; (line = reader.ReadLine()) != null; line = null)
                        {
                            string[] fields = line.Split(new char[] { ',' });
                            // Lines without a comma are skipped, and fields after the second are
                            // ignored. For example, "123,B01,x" stores "123" mapped to "B01", and
                            // a later line for the same account overwrites an earlier one.
                            if (fields.Length > 1)
                            {
                                dict_last_acc_broker[fields[0]] = fields[1];
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
    }
}
