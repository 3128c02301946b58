/*
 * Shows one trade-account group as a list of account rows, either read-only or for editing, and
 * saves the edited group through MainContent.TradeAccountAPI. UpdateAccountInfo rebuilds the rows
 * on the dispatcher from the static TradeAccount tables, using groupItem.groupName as the key for
 * every lookup. The order-mode combo box handler turns the chosen item's Tag into GrpAcctOrdType
 * and MultiplierType and reshapes the header and row columns to match. SaveSetting reads the same
 * fields back out of the checked rows, builds a delimited account list, removes the group under
 * its old name and adds it under the new one. The static userAdd flag switches the whole form
 * between view mode (0) and edit mode, and groupItem must be assigned before UpdateAccountInfo or
 * SaveSetting runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using I4Framework;
using APPManager;
using System.Windows.Automation;


namespace APPManager.SystemManager
{
    public partial class TradeAccountGroupModify : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance, assigned in the constructor.
        /// </summary>
        public static TradeAccountGroupModify self = null;
        /// <summary>
        /// The group row being shown. Its groupName is the key into TradeAccount's hash tables and
        /// the name removed on save. Its m_account_type ("S", "F", "O" or empty) filters which
        /// accounts are listed and picks the name prefix. UpdateAccountInfo overwrites
        /// m_account_type from TradeAccount.hash_GroupAccountType. Both UpdateAccountInfo and
        /// SaveSetting dereference this field before any null test, so it has to be set first.
        /// </summary>
        public TradeAccountGroupItem groupItem;
        /// <summary>
        /// Static, so every instance shares it. Zero means view mode: rows come from
        /// hash_trade_group_default, the checkboxes and editors are hidden, and the OK, Reset and
        /// Cancel buttons are collapsed. Any other value means edit mode, which adds the order-mode
        /// fields to each saved entry. Exactly 1 also puts the group type and "#@#" at the head of
        /// the saved account list.
        /// </summary>
        public static int userAdd = 0;
        /// <summary>
        /// Order-allocation mode taken from the combo item Tag, up to any underscore. Per the
        /// code's own note, 10 is order lots, 11 is order multiplier, 23 is by available-funds
        /// ratio and 24 is by order parameter. Every selection change starts by clearing it to "".
        /// It stays empty if the combo is hidden or nothing is selected.
        /// </summary>
        private string GrpAcctOrdType = "";
        /// <summary>
        /// "1" or "0", taken from the clicked radio button's Tag. It is written into saved entries
        /// only in mode 24. Other modes write a literal "0" in its place. A stored "1" checks
        /// radioBtn_sequence1 when the group is loaded.
        /// </summary>
        private string IsOrderByMargin = "0";
        /// <summary>
        /// "1" means whole-number multipliers, edited in intUpDown_multiplier. "2" means decimal
        /// multipliers, edited in decimalUpDown_multiplier. The selection handler sets it from the
        /// Tag suffix, for example "11_2". Loading also sets it, row by row, from whether the
        /// stored value contains a dot, so the last row parsed decides the value shared by all
        /// rows.
        /// </summary>
        private string MultiplierType = "1";
        /// <summary>
        /// Set on a mouse press on the combo box, so the next selection change counts as
        /// user-initiated and resets each row's multiplier to 1. It is cleared at the end of that
        /// handler and at the start of UpdateAccountInfo, so selections made in code keep the
        /// loaded values.
        /// </summary>
        private bool b_click_comboBox_GrpAcctOrdType = false;
        private bool isFirstLoad = true;
        /// <summary>
        /// Read once when the type is initialised, with default "1". When it is "1",
        /// decimal-multiplier mode shows the 90-wide accuracy column, and edit-mode saves append an
        /// accuracy field to each entry.
        /// </summary>
        public static string EnableGroupAccountAccuracy = Func.GetAppGlobalPermanentData("EnableGroupAccountAccuracy", "1", false);
        /// <summary>
        /// Read once, with default "0". For stock ("S") groups, "0" locks the combo on cbItem10.
        /// Any other value enables the combo but hides the cbItem23 and cbItem24 choices.
        /// </summary>
        public static string EnableStockGroupMultiplierType = Func.GetAppGlobalPermanentData("EnableStockGroupMultiplierType", "0", false);


        /// <summary>
        /// Builds the control, wires its handlers and sets the localised labels. The rows
        /// themselves appear only when UpdateAccountInfo is called.
        /// </summary>
        public TradeAccountGroupModify()
        {
            InitializeComponent();
            self = this;


            // Newer host layouts hide the group box and show a title with a back arrow instead.
            // Setting row 0 to Auto lets that title row size to its content.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);

            }


            // The back arrow and Cancel both lead to GoPreviousPage, which leaves without saving.
            // Reset reloads the rows from the TradeAccount tables. OK saves and then leaves.
            image_back.MouseLeftButtonUp += new MouseButtonEventHandler(image_back_MouseLeftButtonUp);
            checkBox_all.Click += new RoutedEventHandler(checkBox_all_Click);

            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_reset.Click += new RoutedEventHandler(btn_reset_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            // Label setup waits for Loaded because it depends on GrpAcctOrdType and groupItem,
            // which may be set after construction.
            Loaded += new RoutedEventHandler(TradeAccountGroupModify_Loaded);




            // On IsTW or IsTC4 builds the order-mode combo is hidden and pinned to cbItem10.
            // UpdateAccountInfo repeats this because it clears the selection each time.
            if (Common.IsTW || Common.IsTC4)
            {
                comboBox_GrpAcctOrdType.IsEnabled = false;
                comboBox_GrpAcctOrdType.Visibility = Visibility.Collapsed;
                comboBox_GrpAcctOrdType.SelectedItem = cbItem10;
            }



            //10下單手數 11下單乘數 23依可用資金比 24依下單參数
            textBox_sequence.Text = ((string)Func.GetResource("SM.OrderSequence", "下单顺序")).ToString();
            // Each label is a resource lookup by key, with the text shown as the second argument.
            radioBtn_sequence1.Content = ((string)Func.GetResource("SM.OrderSequence1", "依可用资金比由大到小")).ToString();
            radioBtn_sequence2.Content = ((string)Func.GetResource("SM.OrderSequence2", "手动调整顺序")).ToString();

            text_Accuracy.Text = ((string)Func.GetResource("SM.Accuracy", "计算精度")).ToString();
            cbItem11_1.Content = ((string)Func.GetResource("SM.MultiplierQty1", "基数乘数方式(整数)")).ToString();
            cbItem11_2.Content = ((string)Func.GetResource("SM.MultiplierQty2", "基数乘数方式(小数)")).ToString();

            // The dark theme swaps the back arrow for its white image so it stays visible.
            if (MainContent.AppExtendedResources == "Dark")
            {
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }
        }





        /// <summary>
        /// Leaves without saving. An exception is logged and not rethrown, so the user stays on the
        /// page.
        /// </summary>
        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoPreviousPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Throws away unsaved edits by rebuilding every row from the TradeAccount tables. The
        /// rebuild is queued, so it happens after this handler returns.
        /// </summary>
        void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateAccountInfo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Saves with the default bGoPreviousPage of true, so a successful save also navigates
        /// back.
        /// </summary>
        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }


        /// <summary>
        /// Order matters. The name gets its type prefix, the prefixed name is checked for
        /// duplicates, the old group is removed, and the new list is built and added. A duplicate
        /// returns before anything is removed, leaving the stored group untouched.
        /// UpdateAccountInfo passes false so its automatic save keeps the page open.
        /// </summary>
        void SaveSetting(Boolean bGoPreviousPage = true)//bGoPreviousPage=false:儲存xml是不要return MainPage
        {
            try
            {
                string psGroupName = textBox_name.Text;

                //群組名稱加上前缀
                if (!String.IsNullOrEmpty(groupItem.m_account_type))
                {
                    string prefix = "";

                    switch (groupItem.m_account_type)
                    {
                        case "S":
                            prefix = ((string)Func.GetResource("SM.k118.S", "证券")).ToString() + "-";
                            break;
                        case "F":
                            prefix = ((string)Func.GetResource("SM.k118.F", "期货")).ToString() + "-";
                            break;
                        case "O":
                            prefix = ((string)Func.GetResource("SM.k118.O", "期权")).ToString() + "-";
                            break;
                    }

                    if (!string.IsNullOrEmpty(prefix))
                    {
                        if (!psGroupName.StartsWith(prefix))
                        {
                            psGroupName = prefix + psGroupName;
                        }
                    }
                }

                // The duplicate check compares the name with every other group. It skips
                // this group itself, so saving without a rename passes. It runs after the type
                // prefix is added.
                foreach (TradeAccountGroupItem t in TradeAccountGroup.self.stackPanel.Children)
                {
                    if (t != groupItem && t.groupName == psGroupName)
                    {
                        new TCoreAPI.DialogWindow(false) { txtBlock1 = { Text = ((string)Func.GetResource("APPM.k99088", "群组名称重复")).ToString() }, Owner = Window.GetWindow(this) }.ShowDialog();
                        return;
                    }
                }

                // Removing under the old name before adding under the new one is what makes a
                // rename work. Without this step, a renamed group would leave its old entry
                // behind.
                MainContent.TradeAccountAPI.RemoveGroupAccount(groupItem.groupName);
                Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, new string[] { "[SaveSetting] TradeAccountAPI.RemoveGroupAccount GroupName=" + groupItem.groupName });

                // The list row's text is updated too, so the group list shows the new name without
                // a reload.
                if (groupItem != null)
                {
                    groupItem.groupName = psGroupName;
                    groupItem.text1.Text = psGroupName;
                }

                // Format: an optional "type#@#" head, written only when userAdd is 1, then one
                // entry per checked row, each entry preceded by "|" whenever the string is already
                // non-empty. That means a "|" follows the head directly. Example for futures group
                // in mode 10 with accuracy enabled: "F#@#|B1:A1:F:2:Name:10:0:F:0".
                string psAccountList = "";
                if (userAdd == 1 && !String.IsNullOrEmpty(groupItem.m_account_type))
                {
                    psAccountList += groupItem.m_account_type + "#@#";
                }

                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    if (item.checkBox.IsChecked == true)
                    {
                        // The separator depends only on the string being non-empty. Unchecked rows
                        // add nothing, so no empty entries appear between "|" marks.
                        if (psAccountList.Length > 0)
                        {
                            psAccountList += "|";
                        }


                        string asUniformPosition = "";
                        // In decimal multiplier mode the decimal editor's value is written. A
                        // value printed without a dot gets ".00" appended, because the loader
                        // treats a dot as the sign of decimal mode. The suffix keeps the mode
                        // across a save and reload, for example 2 is written as "2.00".
                        if (GrpAcctOrdType == "11")
                        {
                            if (MultiplierType == "1")
                            {
                                asUniformPosition = item.intUpDown_multiplier.Value.ToString();
                            }
                            else
                            {
                                asUniformPosition = item.decimalUpDown_multiplier.Value.ToString();
                                if (asUniformPosition.IndexOf(".") < 0)
                                {
                                    asUniformPosition += ".00";
                                }
                            }
                        }
                        else
                        {
                            // Every other mode writes the whole-number editor's value. That
                            // includes mode 23, where the column is hidden.
                            asUniformPosition = item.intUpDown_multiplier.Value.ToString();
                        }



                        // The first five fields are broker id, account, account type, quantity or
                        // multiplier, and display name, joined by ":". A colon inside the display
                        // name would add a field.
                        psAccountList += item.brokerID + ":" +item.account + ":" + item.accountType + ":" + asUniformPosition + ":" +	item.accountName;
                        // Edit mode appends the order mode, the order-by-margin flag (a literal
                        // "0" outside mode 24) and the group type. When accuracy is enabled it
                        // also appends accuracy, which is the accuracy combo's selected index in
                        // decimal multiplier mode and 0 otherwise.
                        if (userAdd != 0)
                        {
                            if (GrpAcctOrdType == "24")//下单参数
                            {
                                psAccountList += ":" + GrpAcctOrdType + ":" + IsOrderByMargin + ":" + groupItem.m_account_type;
                            }
                            else
                            {
                                psAccountList += ":" + GrpAcctOrdType + ":0" + ":" + groupItem.m_account_type;
                            }


                            if (EnableGroupAccountAccuracy == "1")
                            {
                                int asAccuracy = 0;
                                if (GrpAcctOrdType == "11" && MultiplierType == "2")
                                {
                                    asAccuracy = item.comboBox_Accuracy.SelectedIndex;
                                }
                                psAccountList += ":" + asAccuracy.ToString();
                            }
                        }
                    }
                }

                // The group is re-added under the possibly renamed, prefixed name. An empty list
                // is passed as is when no row is checked.
                MainContent.TradeAccountAPI.AddGroupAccount(psGroupName, psAccountList);
                Func.SystemLogger(I4Framework.Define.LogStatus.Success, this, new string[] { "[SaveSetting] TradeAccountAPI.AddGroupAccount GroupName=" + psGroupName + " AccountList=" + psAccountList });

                // IsTW and IsTC4 builds also store each row's whole-number lots in the user
                // settings file, under section "GroupTradeAccount" with key
                // "group-broker-account". Unchecked rows are included. UpdateAccountInfo reads
                // these values back only for unchecked rows.
                if (Common.IsTW || Common.IsTC4)
                {
                    foreach (TradeAccountSelectItem item in stackPanel.Children)
                    {
                        string lots = item.intUpDown_multiplier.Value.ToString();
                        TCoreAPI.Util.WriteString("GroupTradeAccount", psGroupName + "-" + item.brokerID + "-" + item.account, lots, MainContent.user_setting_file, "utf-8");
                    }
                }

                // GoPreviousPage runs only after a save with no exception, because any throw jumps
                // to the catch.
                if (bGoPreviousPage)
                {
                    GoPreviousPage();
                }
            }

            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Copies the header checkbox's nullable state into every row, so checking or clearing it
        /// selects or clears all accounts at once.
        /// </summary>
        void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    item.checkBox.IsChecked = checkBox_all.IsChecked;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Queues the rebuild at Normal priority and returns at once, so callers cannot read the
        /// rows right after the call. The queued work sets visibility by userAdd and applies the
        /// column widths of the previous mode. It then reads the group type and rebuilds the rows:
        /// in view mode from the default table, in edit mode from the group's members plus all
        /// other sub-accounts. After that it restores the stored order mode, updates the check-all
        /// box, restores TW/TC4 lots and, if needed, saves.
        /// </summary>
        public void UpdateAccountInfo()
        {
            // Cleared before the work is queued, so the selection changes made while loading do
            // not reset the loaded multipliers to 1.
            b_click_comboBox_GrpAcctOrdType = false;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    // Clears the selection so the stored order mode chosen further down is applied
                    // to a blank combo.
                    comboBox_GrpAcctOrdType.SelectedIndex = -1;

                    // View mode hides every editing control and freezes the name box. Edit mode
                    // shows them all again, so switching userAdd and reloading flips the form.
                    if (userAdd == 0)
                    {
                        checkBox_all.Visibility = Visibility.Collapsed;

                        textBox_name.IsEnabled = false;
                        text_multiple.Visibility = Visibility.Collapsed;
                        btn_ok.Visibility = Visibility.Collapsed;
                        btn_cancel.Visibility = Visibility.Collapsed;
                        btn_reset.Visibility = Visibility.Collapsed;

                        comboBox_GrpAcctOrdType.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        checkBox_all.Visibility = Visibility.Visible;

                        textBox_name.IsEnabled = true;
                        text_multiple.Visibility = Visibility.Visible;
                        btn_ok.Visibility = Visibility.Visible;
                        btn_cancel.Visibility = Visibility.Visible;
                        btn_reset.Visibility = Visibility.Visible;

                        comboBox_GrpAcctOrdType.Visibility = Visibility.Visible;
                    }

                    // The header grid's columns are addressed by index: column 7 is hidden in view
                    // mode and in mode 23, and column 5 only in mode 23. GrpAcctOrdType here still
                    // holds the previous mode, because the stored mode is applied only near the
                    // end. The per-row columns are set to match in the selection handler.
                    if (userAdd == 0 || GrpAcctOrdType == "23")
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[7].Width = new GridLength(0);
                        }
                    }
                    else
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[7].Width = new GridLength(70);
                        }
                    }


                    if (GrpAcctOrdType == "23")//依可用資金比
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[5].Width = new GridLength(0);
                        }
                    }
                    else
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[5].Width = new GridLength(70);
                        }
                    }

                 

                    // For a stored mode of 24, the order-sequence radio buttons are restored. A
                    // missing IsOrderByMargin entry defaults to "0", which checks the manual-order
                    // button.
                    if (TradeAccount.hash_GrpAcctOrdType.ContainsKey(groupItem.groupName) && (int)TradeAccount.hash_GrpAcctOrdType[groupItem.groupName] == 24)//依下单参数
                    {
                        if (TradeAccount.hash_IsOrderByMargin.ContainsKey(groupItem.groupName))
                        {
                            IsOrderByMargin = TradeAccount.hash_IsOrderByMargin[groupItem.groupName].ToString();
                        }
                        else
                        {
                            IsOrderByMargin = "0";
                        }

                        if (IsOrderByMargin == "1")
                        {
                            radioBtn_sequence1.IsChecked = true;
                        }
                        else
                        {
                            radioBtn_sequence2.IsChecked = true;
                        }
                    }



                    // The stored group type replaces groupItem.m_account_type. When it is missing,
                    // the type becomes "", which turns off both account filtering and the name
                    // prefix.
                    string strAccountType = "";
                    if (TradeAccount.hash_GroupAccountType.ContainsKey(groupItem.groupName))
                    {
                        strAccountType = TradeAccount.hash_GroupAccountType[groupItem.groupName].ToString();
                    }

                    if (groupItem != null)
                    {
                        textBox_name.Text = groupItem.groupName;
                        groupItem.m_account_type = strAccountType;

                        // Stock groups either lock the combo on cbItem10 or, when the stock
                        // multiplier option is on, hide the funds-ratio and order-parameter
                        // choices. Other group types get the combo enabled with every choice
                        // visible.
                        if (groupItem.m_account_type == "S")
                        {
                            if (EnableStockGroupMultiplierType == "0")
                            {
                                comboBox_GrpAcctOrdType.IsEnabled = false;
                                comboBox_GrpAcctOrdType.SelectedItem = cbItem10;
                            }
                            else
                            {
                                comboBox_GrpAcctOrdType.IsEnabled = true;
                                cbItem23.Visibility = Visibility.Collapsed;
                                cbItem24.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            comboBox_GrpAcctOrdType.IsEnabled = true;
                            cbItem23.Visibility = Visibility.Visible;
                            cbItem24.Visibility = Visibility.Visible;
                        }
                    }


                    // Re-pins the combo for IsTW and IsTC4 builds, because the reset above and the
                    // stock branch may have changed it.
                    if (Common.IsTW || Common.IsTC4)
                    {
                        comboBox_GrpAcctOrdType.IsEnabled = false;
                        comboBox_GrpAcctOrdType.Visibility = Visibility.Collapsed;
                        comboBox_GrpAcctOrdType.SelectedItem = cbItem10;
                    }

                    // Rows are rebuilt from scratch. bIsUpdateData records whether any stored
                    // stock quantity had to be raised to 100, which triggers a save without
                    // navigation at the end.
                    stackPanel.Children.Clear();
                    Boolean bIsUpdateData = false;

                    // View mode lists only the members of this group from
                    // hash_trade_group_default. The loop stops at the first key equal to the group
                    // name.
                    if (userAdd == 0)
                    {
                        foreach (string grpName in TradeAccount.hash_trade_group_default.Keys)
                        {
                            if (groupItem != null && groupItem.groupName == grpName)
                            {
                                List<string> list_acct = (List<string>)TradeAccount.hash_trade_group_default[grpName];
                                foreach (string str in list_acct)
                                {
                                    // Each record is comma-separated: account, name, type, status,
                                    // multiplier, broker id, inventor id, inventor name, and an
                                    // optional accuracy value. A record with fewer than eight
                                    // fields throws, and the outer catch logs it and stops
                                    // building rows.
                                    string[] ss = str.Split(new char[] { ',' });
                                    string account = ss[0];
                                    string accountName = ss[1];
                                    string accountType = ss[2];
                                    string accountStatus = ss[3];

                                    int multiplier = 1;
                                    decimal multiplier_dec = 1.00M;
                                    // A dot in the multiplier means decimal mode. For example,
                                    // "1.5" gives 1.5 with MultiplierType "2", and a failed
                                    // decimal parse leaves 0. Otherwise the value is parsed as a
                                    // whole number and raised to at least 1, so "0" or unparsable
                                    // text gives 1.
                                    if (ss[4].Contains("."))
                                    {
                                        MultiplierType = "2";
                                        decimal.TryParse(ss[4], out multiplier_dec);
                                    }
                                    else
                                    {
                                        MultiplierType = "1";
                                        int.TryParse(ss[4], out multiplier);
                                        if (multiplier < 1)
                                        {
                                            multiplier = 1;
                                        }
                                    }




                                    string brokerid = ss[5];
                                    string inventorid = ss[6];
                                    string inventorName = ss[7];
                                    int accuracy = 0;
                                    if (ss.Length > 8)
                                    {
                                        int.TryParse(ss[8], out accuracy);
                                    }

                                    // An empty inventor id is looked up by account number. The
                                    // "broker,inventor" pair then selects the live connection,
                                    // whose InventorName replaces the stored one.
                                    if (inventorid == "" && TradeAccount.dict_account_inventorID.ContainsKey(account))
                                    {
                                        inventorid = TradeAccount.dict_account_inventorID[account];
                                    }
                                    ConnectionData connData;
                                    if (TradeAccount.dict_conn.TryGetValue(brokerid + "," + inventorid, out connData))
                                    {
                                        inventorName = connData.InventorName;
                                    }


                                    //讀取使用者設定的帳號名稱
                                    string groupid2 = TradeAccount.GetBrokerGroup(brokerid);

                                    // A display name the user set, stored under
                                    // "UserDefineAccountName" with key "brokerGroup-inventorId",
                                    // replaces the account name when it is non-empty.
                                    string username = TCoreAPI.Util.ReadString("UserDefineAccountName", groupid2 + "-" + inventorid, "", MainContent.user_setting_file, "utf-8", 1024);
                                    if (!string.IsNullOrEmpty(username))
                                    {
                                        accountName = username;
                                    }


                                    TradeAccountSelectItem item = new TradeAccountSelectItem();
                                    item.inventorID = inventorid;
                                    item.inventorName = inventorName;
                                    item.brokerID = brokerid;
                                    item.account = account;
                                    item.accountName = accountName;
                                    item.accountType = accountType;
                                    item.MultiplierType = MultiplierType;

                                    // Live login status from dict_subBrokerAcc_status, keyed
                                    // "group-inventor", wins over the status saved in the record.
                                    string groupid = MainContent.TradeAccountAPI.GetBrokerGroup(brokerid);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupid + "-" + inventorid))
                                    {
                                        item.status = TradeAccount.dict_subBrokerAcc_status[groupid + "-" + inventorid].ToString();
                                    }
                                    else
                                    {
                                        item.status = accountStatus;
                                    }

                                    // Mode "10" and whole-number mode fill the integer editor.
                                    // Decimal mode fills the decimal editor instead, so the other
                                    // editor keeps its own value.
                                    if (GrpAcctOrdType == "10")
                                    {
                                        item.intUpDown_multiplier.Value = multiplier;
                                    }
                                    else
                                    {
                                        if (MultiplierType == "1")
                                        {
                                            item.intUpDown_multiplier.Value = multiplier;
                                        }
                                        else {
                                            item.decimalUpDown_multiplier.Value = multiplier_dec;
                                        }
                                    }

                                    // Status "2" shows the logged-in text and "1" the logging-in
                                    // text. Any other value, including an empty one, shows not
                                    // logged in.
                                    if (item.status == "2")
                                    {
                                        item.text4.Text = ((string)Func.GetResource("SM.k143", "Logged in")).ToString();
                                    }
                                    else if (item.status == "1")
                                    {
                                        item.text4.Text = ((string)Func.GetResource("SM.k145", "Logging in")).ToString();
                                    }
                                    else
                                    {
                                        item.text4.Text = ((string)Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                    }

                                    // Puts a "/" after every character and drops the last one,
                                    // then replaces each letter with its localised name. For
                                    // example, "SF" becomes "S/F/", then "S/F", then
                                    // "Stock/Future" with the shown resource texts. An empty type
                                    // leaves text5 unset.
                                    string s = Regex.Replace(item.accountType, ".{1}", "$0/").Trim();
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        s = s.Substring(0, s.Length - 1);
                                        s = s.Replace("S", ((string)Func.GetResource("SM.k118.S", "Stock")).ToString());
                                        s = s.Replace("F", ((string)Func.GetResource("SM.k118.F", "Future")).ToString());
                                        s = s.Replace("O", ((string)Func.GetResource("SM.k118.O", "Option")).ToString());
                                        item.text5.Text = s;
                                    }


                                    // View-mode rows show data only: the checkbox and both editors
                                    // are hidden.
                                    item.checkBox.Visibility = Visibility.Collapsed;
                                    item.intUpDown_multiplier.Visibility = Visibility.Collapsed;
                                    item.decimalUpDown_multiplier.Visibility = Visibility.Collapsed;
                                    item.userAdd = userAdd;
                                    item.GrpAcctOrdType = GrpAcctOrdType;
                                    // The stored accuracy is an index into the row's accuracy
                                    // combo, and 0 when the record has no ninth field.
                                    item.comboBox_Accuracy.SelectedIndex = accuracy;

                                    stackPanel.Children.Add(item);
                                }

                                // Only one group's list is loaded, so the loop ends once the
                                // matching name is found.
                                break;
                            }
                        }
                    }
                    else
                    {
                        //modify group                        
                        foreach (string grpName in TradeAccount.hash_trade_group.Keys)
                        {
                            if (groupItem != null && groupItem.groupName == grpName)
                            {
                                List<string> list_acct = (List<string>)TradeAccount.hash_trade_group[grpName];
                                foreach (string str in list_acct)
                                {
                                    string[] ss = str.Split(new char[] { ',' });
                                    string account = ss[0];
                                    string accountName = ss[1];
                                    string accountType = ss[2];
                                    string accountStatus = ss[3];

                                    int multiplier = 1;
                                    decimal multiplier_dec = 1.00M;
                                    if (ss[4].Contains("."))
                                    {
                                        MultiplierType = "2";
                                        decimal.TryParse(ss[4], out multiplier_dec);
                                    }
                                    else
                                    {
                                        MultiplierType = "1";
                                        int.TryParse(ss[4], out multiplier);
                                        if (multiplier < 1)
                                        {
                                            multiplier = 1;
                                        }
                                    }




                                    string brokerid = ss[5];
                                    string inventorid = ss[6];
                                    string inventorName = ss[7];
                                    int accuracy = 0;
                                    if (ss.Length > 8)
                                    {
                                        int.TryParse(ss[8], out accuracy);
                                    }

                                    // Only accounts whose type string contains the group's type
                                    // letter are shown. For example, an "SF" account appears in an
                                    // "F" group. An empty group type shows every account.
                                    if (String.IsNullOrEmpty(groupItem.m_account_type) || accountType.Contains(groupItem.m_account_type))
                                    {
                                        if (inventorid == "" && TradeAccount.dict_account_inventorID.ContainsKey(account))
                                        {
                                            inventorid = TradeAccount.dict_account_inventorID[account];
                                        }

                                        ConnectionData connData;
                                        if (TradeAccount.dict_conn.TryGetValue(brokerid + "," + inventorid, out connData))
                                        {
                                            inventorName = connData.InventorName;
                                        }


                                        //讀取使用者設定的帳號名稱
                                        string groupid2 = TradeAccount.GetBrokerGroup(brokerid);

                                        string username = TCoreAPI.Util.ReadString("UserDefineAccountName", groupid2 + "-" + inventorid, "", MainContent.user_setting_file, "utf-8", 1024);
                                        if (!string.IsNullOrEmpty(username))
                                        {
                                            accountName = username;
                                        }

                                        TradeAccountSelectItem item = new TradeAccountSelectItem();
                                        item.inventorID = inventorid;
                                        item.inventorName = inventorName;
                                        item.brokerID = brokerid;
                                        item.account = account;
                                        item.accountName = accountName;
                                        item.accountType = accountType;
                                        item.MultiplierType = MultiplierType;

                                        string groupid = MainContent.TradeAccountAPI.GetBrokerGroup(brokerid);
                                        if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupid + "-" + inventorid))
                                        {
                                            item.status = TradeAccount.dict_subBrokerAcc_status[groupid + "-" + inventorid].ToString();
                                        }
                                        else
                                        {
                                            item.status = accountStatus;
                                        }

                                        if (GrpAcctOrdType == "10")
                                        {
                                            item.intUpDown_multiplier.Value = multiplier;
                                        }
                                        else
                                        {
                                            if (MultiplierType == "1")
                                            {
                                                item.intUpDown_multiplier.Value = multiplier;
                                            }
                                            else {
                                                item.decimalUpDown_multiplier.Value = multiplier_dec;
                                            }
                                        }

                                        if (item.status == "2")
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k143", "Logged in")).ToString();
                                        }
                                        else if (item.status == "1")
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k145", "Logging in")).ToString();
                                        }
                                        else
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                        }

                                        string s = Regex.Replace(item.accountType, ".{1}", "$0/").Trim();
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            s = s.Substring(0, s.Length - 1);
                                            s = s.Replace("S", ((string)Func.GetResource("SM.k118.S", "Stock")).ToString());
                                            s = s.Replace("F", ((string)Func.GetResource("SM.k118.F", "Future")).ToString());
                                            s = s.Replace("O", ((string)Func.GetResource("SM.k118.O", "Option")).ToString());
                                            item.text5.Text = s;
                                            item.text5.ToolTip = s;
                                        }


                                        // Rows built from the group's stored members start
                                        // checked, so saving without changes writes the same
                                        // members back.
                                        item.checkBox.IsChecked = true;
                                        item.userAdd = userAdd;
                                        item.GrpAcctOrdType = GrpAcctOrdType;
                                        item.comboBox_Accuracy.SelectedIndex = accuracy;

                                        // Stock groups in mode 10 count shares in steps of 100,
                                        // with a minimum of 100. A stored value below 100 is
                                        // raised to 100 and flagged so the corrected list is
                                        // saved. The mode tested is still the one in effect before
                                        // this reload. Other modes step by 1.
                                        if (groupItem.m_account_type == "S")
                                        {
                                            if (GrpAcctOrdType == "10")
                                            {

                                                if (multiplier < 100)
                                                {
                                                    bIsUpdateData = true;
                                                    multiplier = 100;
                                                    item.intUpDown_multiplier.Value = multiplier;
                                                }

                                                item.intUpDown_multiplier.Minimum = 100;
                                                ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 100;
                                            }
                                            else
                                            {
                                                item.intUpDown_multiplier.Minimum = 1;
                                                ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 1;
                                            }
                                        }

                                        stackPanel.Children.Add(item);
                                    }
                                }

                                break;
                            }
                        }

                        //add sub account
                        foreach (string grpId in TradeAccount.hash_trade_account2.Keys)
                        {
                            char[] splitChar21 = new char[] { ',' };
                            string[] sListGrp = grpId.Split(splitChar21);

                            string brokerId = sListGrp[0];
                            string inventorId = sListGrp[1];
                            string inventorName2 = sListGrp[2];

                            List<string> list_sub_account = (List<string>)TradeAccount.hash_trade_account2[grpId];
                            foreach (string sAccountInfo in list_sub_account)
                            {
                                char[] splitChar22 = new char[] { ',' };
                                string[] sListAccount = sAccountInfo.Split(splitChar22);
                                string account = sListAccount[0];
                                string accountName = sListAccount[1];
                                string accountType = sListAccount[2];
                                string accountStatus = sListAccount[3];


                                if (String.IsNullOrEmpty(groupItem.m_account_type) || accountType.Contains(groupItem.m_account_type))
                                {
                                    if (inventorId == "" && TradeAccount.dict_account_inventorID.ContainsKey(account))
                                    {
                                        inventorId = TradeAccount.dict_account_inventorID[account];
                                    }

                                    ConnectionData connData;
                                    if (TradeAccount.dict_conn.TryGetValue(brokerId + "," + inventorId, out connData))
                                    {
                                        inventorName2 = connData.InventorName;
                                    }

                                    //讀取使用者設定的帳號名稱
                                    string groupid2 = TradeAccount.GetBrokerGroup(brokerId);
                                    string username = TCoreAPI.Util.ReadString("UserDefineAccountName", groupid2 + "-" + inventorId, "", MainContent.user_setting_file, "utf-8", 1024);
                                    if (!String.IsNullOrEmpty(username))
                                    {
                                        accountName = username;
                                    }

                                    //如果帳號重複則不顯示
                                    Boolean bAccountExist = false;
                                    foreach (TradeAccountSelectItem item in stackPanel.Children)
                                    {
                                        if (item.account == account)
                                        {
                                            bAccountExist = true;
                                            break;
                                        }
                                    }

                                    if (bAccountExist == false)
                                    {
                                        TradeAccountSelectItem item = new TradeAccountSelectItem();
                                        item.inventorID = inventorId;
                                        item.inventorName = inventorName2;
                                        item.brokerID = brokerId;
                                        item.account = account;
                                        item.accountName = accountName;
                                        item.accountType = accountType;
                                        // New rows take the shared MultiplierType, which is
                                        // whatever the last parsed member record set.
                                        item.MultiplierType = MultiplierType;

                                        string groupid = MainContent.TradeAccountAPI.GetBrokerGroup(brokerId);
                                        if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupid + "-" + inventorId))
                                        {
                                            item.status = TradeAccount.dict_subBrokerAcc_status[groupid + "-" + inventorId].ToString();
                                        }
                                        else
                                        {
                                            item.status = accountStatus;
                                        }


                                        if (item.status == "2")
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k143", "Logged in")).ToString();
                                        }
                                        else if (item.status == "1")
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k145", "Logging in")).ToString();
                                        }
                                        else
                                        {
                                            item.text4.Text = ((string)Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                        }

                                        string s = Regex.Replace(item.accountType, ".{1}", "$0/").Trim();
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            s = s.Substring(0, s.Length - 1);
                                            s = s.Replace("S", ((string)Func.GetResource("SM.k118.S", "Stock")).ToString());
                                            s = s.Replace("F", ((string)Func.GetResource("SM.k118.F", "Future")).ToString());
                                            s = s.Replace("O", ((string)Func.GetResource("SM.k118.O", "Option")).ToString());
                                            item.text5.Text = s;
                                            item.text5.ToolTip = s;
                                        }

                                        item.userAdd = userAdd;
                                        item.GrpAcctOrdType = GrpAcctOrdType;

                                        // Stock rows in mode 10 get the same 100-share floor and
                                        // step as the members. They are not flagged for saving
                                        // because they are not checked.
                                        if (groupItem.m_account_type == "S")
                                        {
                                            if (GrpAcctOrdType == "10")
                                            {
                                                if (item.intUpDown_multiplier.Value < 100)
                                                {
                                                    item.intUpDown_multiplier.Value = 100;
                                                }

                                                item.intUpDown_multiplier.Minimum = 100;
                                                ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 100;
                                            }
                                            else
                                            {
                                                item.intUpDown_multiplier.Minimum = 1;
                                                ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 1;
                                            }
                                        }

                                        stackPanel.Children.Add(item);
                                    }
                                }
                            }
                        }
                    }


                    // Restores the stored mode in the combo box. For mode 11 the Tag must also
                    // match the multiplier type, for example "11_2" for decimal. Other modes match
                    // the bare number. The flag cleared earlier means the resulting selection
                    // change keeps the loaded values.
                    if (TradeAccount.hash_GrpAcctOrdType.ContainsKey(groupItem.groupName))
                    {
                        int v = (int)TradeAccount.hash_GrpAcctOrdType[groupItem.groupName];
                        GrpAcctOrdType = v.ToString();
                        foreach (ComboBoxItem item in comboBox_GrpAcctOrdType.Items)
                        {
                            if (v == 11)
                            {
                                if (item.Tag.ToString() == v.ToString() + "_" + MultiplierType)
                                {
                                    comboBox_GrpAcctOrdType.SelectedItem = item;
                                    break;
                                }
                            }
                            else
                            {
                                if (item.Tag.ToString() == v.ToString())
                                {
                                    comboBox_GrpAcctOrdType.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }

                    // The header checkbox ends up checked only when every row is checked.
                    UpdateCheckAllStatus();


                    // On IsTW and IsTC4 builds, unchecked rows take the lots saved by SaveSetting
                    // under "group-broker-account". Unparsable or missing values leave the editor
                    // as it is.
                    if (Common.IsTW || Common.IsTC4)
                    {
                        if (groupItem != null && !String.IsNullOrEmpty(groupItem.groupName))
                        {
                            foreach (TradeAccountSelectItem item in stackPanel.Children)
                            {
                                if (item.checkBox.IsChecked == false)
                                {
                                    int lots = 0;
                                    if (int.TryParse(TCoreAPI.Util.ReadString("GroupTradeAccount", groupItem.groupName + "-" + item.brokerID + "-" + item.account, "", MainContent.user_setting_file, "utf-8", 1024), out lots))
                                    {
                                        item.intUpDown_multiplier.Value = lots;
                                    }
                                }
                            }
                        }
                    }

                    // Saves the raised stock quantities right away without leaving the page, so
                    // the stored group matches what is shown.
                    if (bIsUpdateData)
                    {
                        SaveSetting(false);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            });
        }

        /// <summary>
        /// Deferred so that values set after construction, such as groupItem and GrpAcctOrdType,
        /// are in place. It hides the accuracy column, then sets the quantity header label by mode.
        /// Stock groups in mode 10 get the shares wording. In decimal mode 11 the accuracy column
        /// shows when accuracy is enabled. Other modes leave the label unchanged.
        /// </summary>
        void TradeAccountGroupModify_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    col_Accuracy.Width = new GridLength(0);


                    if (text_multiple != null)
                    {
                        if (GrpAcctOrdType == "10")
                        {
                            if (groupItem.m_account_type == "S")
                            {
                                text_multiple.Text = ((string)Func.GetResource("SM.OrderQty_S", "下单股数")).ToString();

                            }
                            else
                            {
                                text_multiple.Text = ((string)Func.GetResource("SM.OrderQty", "下单手数")).ToString();
                            }
                        }
                        else if (GrpAcctOrdType == "11")
                        {
                            text_multiple.Text = ((string)Func.GetResource("SM.OrderMultiplier", "下单乘数")).ToString();

                            if (MultiplierType == "1")
                            {
                                col_Accuracy.Width = new GridLength(0);
                            }
                            else
                            {
                                if (EnableGroupAccountAccuracy == "1")
                                {
                                    col_Accuracy.Width = new GridLength(90);
                                }
                                else
                                {
                                    col_Accuracy.Width = new GridLength(0);
                                }
                            }
                        }
                        else if (GrpAcctOrdType == "24")
                        {
                            text_multiple.Text = ((string)Func.GetResource("SM.OrderParam", "下单參數")).ToString();
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same as Cancel: returns without saving.
        /// </summary>
        void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Puts MainContent.page10 back into whichever host holds this page. Under
        /// MainWindowPostfix "4" that is the settings window or else the group window. The
        /// new-style layouts use SystemSettingPage, and everything else uses the main window.
        /// </summary>
        void GoPreviousPage()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = MainContent.page10;
                    }
                    else if (MainContent.tradeAccountGroupWin != null)
                    {
                        MainContent.tradeAccountGroupWin.border.Child = MainContent.page10;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page10;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page10;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The header box is checked unless some row is explicitly false. An empty list counts as
        /// all checked, and rows with a null state do not clear it.
        /// </summary>
        public void UpdateCheckAllStatus()
        {
            try
            {
                Boolean isOk = true;
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    if (item.checkBox.IsChecked == false)
                    {
                        isOk = false;
                        break;
                    }
                }
                checkBox_all.IsChecked = isOk;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Clicking the panel this handler is attached to navigates back without saving.
        /// </summary>
        void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Recomputes the order mode from the selected item and re-lays out the header and every
        /// row to match. It then queues the label, accuracy-column and stock-step updates through
        /// MainContent.sync.
        /// </summary>
        private void comboBox_GrpAcctOrdType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GrpAcctOrdType = "";

            // When the combo is hidden, as on IsTW and IsTC4 builds, the mode stays "" and only
            // the info icon is hidden.
            if (comboBox_GrpAcctOrdType.Visibility == System.Windows.Visibility.Visible)
            {

                if (comboBox_GrpAcctOrdType.SelectedItem != null)
                {
                    ComboBoxItem cbi = comboBox_GrpAcctOrdType.SelectedItem as ComboBoxItem;
                    if (cbi != null && cbi.Tag != null)
                    {
                        GrpAcctOrdType = cbi.Tag.ToString();
                    }
                }

                if (stackPanel_orderSequence != null)
                {
                    stackPanel_orderSequence.Visibility = System.Windows.Visibility.Collapsed;
                }


                // A tag such as "11_2" splits into mode "11" and multiplier type "2". A tag
                // without an underscore resets the multiplier type to whole numbers.
                MultiplierType = "1";
                if (GrpAcctOrdType.Contains("_"))
                {
                    string[] vals = GrpAcctOrdType.Split(new char[] { '_' });
                    GrpAcctOrdType = vals[0];
                    MultiplierType = vals[1];
                }

                // The funds-ratio and order-parameter modes show an info icon whose tooltip gives
                // the split formula. The order-parameter mode also shows the order-sequence radio
                // buttons, which were hidden above.
                if (GrpAcctOrdType == "23")
                {
                    if (grid_info != null)
                    {
                        grid_info.Visibility = System.Windows.Visibility.Visible;
                        grid_info.ToolTip = ((string)Func.GetResource("SM.ByExcessEquityRatio.ToolTip", "下单输入的手数为下单总数，每个账户的下单手数=下单总数*（每个账户可用资金/各个账号可用资金之和），资金帐号报单顺序依实时可用资金比由大到小依序送出。")).ToString();
                    }
                }
                else if (GrpAcctOrdType == "24")
                {
                    if (stackPanel_orderSequence != null)
                    {
                        stackPanel_orderSequence.Visibility = System.Windows.Visibility.Visible;
                    }

                    if (grid_info != null)
                    {
                        grid_info.Visibility = System.Windows.Visibility.Visible;
                        grid_info.ToolTip = ((string)Func.GetResource("SM.ByParam.ToolTip", "下单输入的手数为下单总数，每个账户的下单手数=下单总数*（每个账户设置的下单参数/各个账号设置參数之和），资金帐号报单顺序依參數比由大到小依序送出。")).ToString();
                    }
                }
                else
                {
                    if (grid_info != null)
                    {
                        grid_info.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // Mirrors the header column rules from UpdateAccountInfo, this time with the newly
                // chosen mode.
                if (userAdd == 0 || GrpAcctOrdType == "23")
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[7].Width = new GridLength(0);
                    }
                }
                else
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[7].Width = new GridLength(70);
                    }
                }

                if (GrpAcctOrdType == "23")//依可用資金比
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[5].Width = new GridLength(0);
                    }
                }
                else
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[5].Width = new GridLength(70);
                    }
                }


                // Each row gets the new mode and the same column widths as the header. Mode 11
                // picks the integer or decimal editor by multiplier type. Every other mode uses
                // the integer editor.
                if (stackPanel != null)
                {              
                    foreach (TradeAccountSelectItem item_i in stackPanel.Children)
                    {
                        item_i.col_Accuracy.Width = new GridLength(0);
                        item_i.GrpAcctOrdType = GrpAcctOrdType;

                        if (userAdd == 0 || GrpAcctOrdType == "23")
                        {
                            item_i.col_orderSequence.Width = new GridLength(0);
                        }
                        else
                        {
                            item_i.col_orderSequence.Width = new GridLength(70);
                        }

                        if (GrpAcctOrdType == "23")//依可用資金比
                        {
                            item_i.col_multiplier.Width = new GridLength(0);
                        }
                        else
                        {
                            item_i.col_multiplier.Width = new GridLength(70);
                        }

                        if (GrpAcctOrdType == "11")//乘數方式
                        {
                            if (MultiplierType == "1")
                            {
                                item_i.col_Accuracy.Width = new GridLength(0);
                                item_i.intUpDown_multiplier.Visibility = System.Windows.Visibility.Visible;
                                item_i.decimalUpDown_multiplier.Visibility = System.Windows.Visibility.Collapsed;

                                // Only a switch made with the mouse resets the values, to 1 or
                                // 1.00. Selections made in code keep the loaded multipliers.
                                if (b_click_comboBox_GrpAcctOrdType == true)
                                {                                  
                                    item_i.intUpDown_multiplier.Value = 1;
                                }
                            }
                            else
                            {
                                if (EnableGroupAccountAccuracy == "1")
                                {
                                    item_i.col_Accuracy.Width = new GridLength(90);
                                }
                                else
                                {
                                    item_i.col_Accuracy.Width = new GridLength(0);
                                }

                                item_i.intUpDown_multiplier.Visibility = System.Windows.Visibility.Collapsed;
                                item_i.decimalUpDown_multiplier.Visibility = System.Windows.Visibility.Visible;

                                if (b_click_comboBox_GrpAcctOrdType == true)
                                {                                    
                                    item_i.decimalUpDown_multiplier.Value = 1.00M;
                                }
                            }
                        }
                        else
                        {
                            item_i.intUpDown_multiplier.Visibility = System.Windows.Visibility.Visible;
                            item_i.decimalUpDown_multiplier.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }


                // Posted through the synchronization context, so this block runs later and reads
                // GrpAcctOrdType as it stands then. It repeats the Loaded label logic and, for
                // stock groups, applies the 100-share floor and step in mode 10 or a step of 1
                // otherwise.
                MainContent.sync.Post((_) =>
                {
                    if (col_Accuracy != null)
                    {
                        col_Accuracy.Width = new GridLength(0);




                        if (text_multiple != null)
                        {
                            if (GrpAcctOrdType == "10")
                            {
                                if (groupItem.m_account_type == "S")
                                {
                                    text_multiple.Text = ((string)Func.GetResource("SM.OrderQty_S", "下单股数")).ToString();

                                }
                                else
                                {
                                    text_multiple.Text = ((string)Func.GetResource("SM.OrderQty", "下单手数")).ToString();
                                }
                            }
                            else if (GrpAcctOrdType == "11")
                            {
                                text_multiple.Text = ((string)Func.GetResource("SM.OrderMultiplier", "下单乘数")).ToString();

                                if (MultiplierType == "1")
                                {                                    
                                    col_Accuracy.Width = new GridLength(0);
                                }
                                else
                                {
                                    if (EnableGroupAccountAccuracy == "1")
                                    {
                                        col_Accuracy.Width = new GridLength(90);
                                    }
                                    else
                                    {
                                        col_Accuracy.Width = new GridLength(0);
                                    }
                                }
                            }
                            else if (GrpAcctOrdType == "24")
                            {
                                text_multiple.Text = ((string)Func.GetResource("SM.OrderParam", "下单參數")).ToString();
                            }
                        }

                        // Raises stock quantities below 100 in mode 10 but does not save them. The
                        // change is kept only when the user presses OK.
                        if (groupItem.m_account_type == "S")
                        {
                            foreach (TradeAccountSelectItem item in stackPanel.Children)
                            {
                                if (GrpAcctOrdType == "10")
                                {
                                    if (item.intUpDown_multiplier.Value < 100)
                                    {
                                        item.intUpDown_multiplier.Value = 100;
                                    }

                                    item.intUpDown_multiplier.Minimum = 100;
                                    ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 100;
                                }
                                else
                                {
                                    item.intUpDown_multiplier.Minimum = 1;
                                    ((Xceed.Wpf.Toolkit.NumericUpDown<System.Nullable<int>>)item.intUpDown_multiplier).Increment = 1;
                                }
                            }
                        }
                    }
                }, null);
            }
            else
            {
                if (grid_info != null)
                {
                    grid_info.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // Cleared here so later selections made in code do not reset the multipliers.
            b_click_comboBox_GrpAcctOrdType = false;
        }

        /// <summary>
        /// Stores the clicked radio button's Tag as the order-by-margin flag. It takes effect only
        /// when the group is saved in mode 24.
        /// </summary>
        private void radioBtn_sequence_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                IsOrderByMargin = rb.Tag.ToString();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

     

        /// <summary>
        /// The mouse press arrives before the selection change, so the flag set here marks that
        /// change as the user's.
        /// </summary>
        private void comboBox_GrpAcctOrdType_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            b_click_comboBox_GrpAcctOrdType = true;
        }

        /// <summary>
        /// Marks wheel input over the combo box handled, so the wheel does not reach it, does not
        /// switch the mode and does not reset the multipliers.
        /// </summary>
        private void comboBox_GrpAcctOrdType_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }


    }
}
