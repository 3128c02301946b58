/*
 * Handles framework messages for the order box, choosing a branch by the message group name:
 * symbol change, account change, account and position updates, and trade-cost check results. The
 * handlers rebuild or update the bound orderData and read the shared MutilControl dictionaries to
 * refresh today and yesterday position quantities, then call UpdateComboboxAccount to set which
 * account items are visible and which one is selected. Account-list and position updates are
 * queued onto the control's Dispatcher, while the symbol, account and trade-cost branches run on
 * the calling thread. A trade-cost result disposes the pending timer for its reference number and
 * may continue sending the order, depending on the result code and user confirmation, before
 * optionally closing the host window. The finalizer unsubscribes and unregisters the message
 * groups.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// handle Messages from orderbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        /// 
        #region 订阅处理消息函数
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Any exception here is logged and not passed back to the sender: a wrong MsgData
            // type, a short array or a missing dictionary key ends only this message's handling.
            try
            {
                // MsgData must be a string array holding the symbol first and the side second. A
                // null Group throws on ToString and ends up in the outer catch.
                if (Group.ToString() == "NewOrderBox_ChangeSymbol")
                {
                    string[] pa = (string[])MsgData;
                    string symbol = pa[0];
                    // If pa[1] is not numeric, TryParse sets side to 0, not 1. For example, "x"
                    // gives side 0, and that value is copied into both the new OrderBoxData and
                    // m_side.
                    int side = 1;
                    int.TryParse(pa[1], out side);
                    // The rebuild and resubscribe path runs only when the symbol really changes.
                    // For the same symbol, only m_side and the position quantities below are
                    // refreshed.
                    if (orderData.Symbol != symbol)
                    {
                        // Both unsubscribe calls run before orderData is replaced, so
                        // orderData.Symbol still holds the previous symbol while they run.
                        UnSubProduct();
                        UnSubAll();
                        //Unsubscribe underlying and greek

                        //避免ClearData时触发CBX_Combox的SelectionChanged事件
                        orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, orderData.Qty);
                        
                        // The new OrderBoxData instance must be set again as DataContext.
                        // Otherwise the WPF bindings would stay on the old instance, and the
                        // values set below would not appear.
                        DataContext = orderData;

                        // The trade-cost check flag comes from the user settings file, in the
                        // "NewOrderBox" section with a default of "0". Only the exact string "1"
                        // turns it on. ClearData repeats the same rule.
                        if (Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file) == "1")
                        {
                            orderData.CheckTradeCost = true;
                        }
                        else
                        {
                            orderData.CheckTradeCost = false;
                        }
                        // After subscribing, the sliced and iceberg settings are looked up by
                        // BrokerGroup-Account and m_symbol, not by the local symbol variable.
                        // ShowHideIceberg runs last, after both setting calls.
                        subsymbol();
                        this.SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                        IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                        ShowHideIceberg();
                    }
                    // Runs for both a changed and an unchanged symbol.
                    m_side = side;

                    // Quantities are reset first, so an account with no position list, or no entry
                    // for this symbol, shows 0 and 0.
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        // The loop walks a ToList copy of the shared position list. This key uses
                        // BrokerID, not BrokerGroup as above.
                        foreach (PositionData pd in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                        {
                            if (pd.Symbol == orderData.Symbol)
                            {
                                orderData.TQty = pd.TQty;
                                orderData.YQty = pd.YQty;
                                // Only the first position entry with a matching symbol is used.
                                break;
                            }
                        }
                    }
                }
                else if (Group.ToString() == "NewOrderBox_ChangeAccount")
                {
                    // While both the account and symbol locks are set, account change messages are
                    // ignored entirely.
                    if (acclock == true && symbollock == true)
                    {
                        return;
                    }
                    // MsgData must be a List<string> holding the broker id and then the account.
                    // Any other type makes lv null, and the indexing throws into the outer catch.
                    List<string> lv = MsgData as List<string>;
                    m_brokerid = lv[0];
                    m_account = lv[1];
                    string key = m_brokerid + "-" + m_account;
                    // The group map is checked before the account map. If a key is in both, the
                    // accountMap values win because they are assigned last. The local key keeps
                    // the values from the message.
                    if (MutilControl.accountGroupMap.ContainsKey(key))
                    {
                        m_brokerid = MutilControl.accountGroupMap[key].BrokerID;
                        m_account = MutilControl.accountGroupMap[key].Account;
                    }
                    if (MutilControl.accountMap.ContainsKey(key))
                    {
                        m_brokerid = MutilControl.accountMap[key].BrokerID;
                        m_account = MutilControl.accountMap[key].Account;
                    }

                    // UpdatePositionQty copies the resolved account into orderData before the
                    // order-type matrix, combobox selection and underlying cover quantity are
                    // refreshed.
                    UpdatePositionQty(key);
                    GetOrderTypeMatrix();
                    UpdateComboboxAccount("NewOrderBox_ChangeAccount");
                    DoCoverQty_Underlying();
                }
                else if (Group.ToString() == "NewOrderBox_OnAccountUpdate")
                {
                    // A null or empty payload is ignored. Otherwise the payload is compared with
                    // the integer value of an OnTradeAPIAccountUpdate code, written as a string.
                    if (MsgData == null) return;
                    string s = MsgData.ToString();
                    if (s == "") return;
                    if (s == ((int)OnTradeAPIAccountUpdate.ACCOUNT_DATA_TYPE_ACCOUNT).ToString())
                    {
                        // BeginInvoke only queues this work on the control's dispatcher and
                        // returns at once. Combobox items and orderData are changed when the
                        // queued delegate runs.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                // Each BrokerID-Account entry either relabels an existing combobox
                                // item or adds a new one. Items are never removed here. Stale ones
                                // are hidden later by UpdateComboboxAccount.
                                foreach (string accountid in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                                {
                                    //此处需要用BrokerID-Account作为key
                                    bool exist = false;
                                    ADIAccount adiAccount = MutilControl.dic_BrokerIDAccount2ADIAccount[accountid];

                                    //更新品种账户列表
                                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                                    {
                                        // Tags hold BrokerID-Account. There is no break, so every
                                        // item with a matching tag is relabelled.
                                        if (cbItem.Tag.ToString() == adiAccount.BrokerID + "-" + adiAccount.Account)
                                        {
                                            try
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG_FILTER, this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());
                                                // Example: AccountType "SO" becomes "S/O/" after a
                                                // slash is appended to each character. The last
                                                // character is then dropped to give "S/O", and with
                                                // the default resources the letters are replaced to
                                                // give "Stock/Option". An empty AccountType makes
                                                // Substring throw before exist is set, so the add
                                                // branch below throws the same way and no item is
                                                // added.
                                                string accountType = Regex.Replace(adiAccount.AccountType, ".{1}", "$0/").Trim();
                                                accountType = accountType.Substring(0, accountType.Length - 1);
                                                accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                                                accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());                                                
                                                accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                                                // GUESTSIM accounts show the last '#'-separated part
                                                // of the account name. Accounts starting with 1999_
                                                // or 1998_ keep the full account text. All others
                                                // drop everything up to the first '-'. For example,
                                                // "A-123" becomes "123 (name) (Stock)". Without a
                                                // '-', IndexOf returns -1, so the whole account is
                                                // kept.
                                                if (adiAccount.Account.ToUpper() == "GUESTSIM")
                                                {
                                                    cbItem.Content = adiAccount.AccountName.Split('#').Last() + " (" + accountType + ")";
                                                }
                                                else if (adiAccount.Account.StartsWith("1999_") || adiAccount.Account.StartsWith("1998_"))
                                                {
                                                    cbItem.Content = adiAccount.Account + " (" + adiAccount.AccountName + ") (" + accountType + ")";
                                                }
                                                else
                                                {
                                                    cbItem.Content = adiAccount.Account.Substring(adiAccount.Account.IndexOf("-") + 1) + " (" + adiAccount.AccountName + ") (" + accountType + ")";
                                                }
                                                exist = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                    // New items get the same tag format and the same three
                                    // labelling rules as the relabel branch above.
                                    if (!exist)
                                    {
                                        try
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG_FILTER, this, "bexist");
                                            ComboBoxItem ci = new ComboBoxItem();
                                            ci.Tag = adiAccount.BrokerID + "-" + adiAccount.Account;
                                            string accountType = Regex.Replace(adiAccount.AccountType, ".{1}", "$0/").Trim();
                                            accountType = accountType.Substring(0, accountType.Length - 1);
                                            accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());                                            
                                            accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                                            accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                                            if (adiAccount.Account.ToUpper() == "GUESTSIM")
                                            {
                                                ci.Content = adiAccount.AccountName.Split('#').Last() + " (" + accountType + ")";
                                            }
                                            else if (adiAccount.Account.StartsWith("1999_") || adiAccount.Account.StartsWith("1998_"))
                                            {
                                                ci.Content = adiAccount.Account + " (" + adiAccount.AccountName + ") (" + accountType + ")";
                                            }
                                            else
                                            {
                                                ci.Content = adiAccount.Account.Substring(adiAccount.Account.IndexOf("-") + 1) + " (" + adiAccount.AccountName + ") (" + accountType + ")";
                                            }
                                            combobox_account.Items.Add(ci);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }

                                // With no accounts at all, the account fields of orderData are
                                // cleared and every item is collapsed, but the combobox itself is
                                // not hidden here. Otherwise the combobox is shown and the account
                                // name text box is hidden.
                                if (MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList().Count == 0)
                                {
                                    orderData.Account = "";
                                    orderData.BrokerID = "";
                                    orderData.AccountName = "";
                                    try
                                    {
                                        foreach (var ci in combobox_account.Items)
                                        {
                                            (ci as ComboBoxItem).Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                else
                                {
                                    combobox_account.Visibility = Visibility.Visible;
                                    textBox_accountname.Visibility = Visibility.Collapsed;
                                }
                                // Once the list is rebuilt, selection and visibility are
                                // recalculated, then quantities are recomputed for whatever
                                // account orderData now holds.
                                UpdateComboboxAccount("onAccountUpdate");
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (s == ((int)OnTradeAPIAccountUpdate.ACCOUNT_DATA_TYPE_ACCOUNT_GROUP).ToString())
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                // Keys come from accountGroupMap, but the entry is read from
                                // dic_BrokerIDAccount2Group. A key missing from the second map
                                // throws, and the catch below stops the loop for all remaining
                                // keys.
                                foreach (string accountid in MutilControl.accountGroupMap.Keys.ToList())
                                {
                                    //此处需要用BrokerID-Account作为key
                                    bool exist = false;
                                    ADIAccount adiAccount = MutilControl.dic_BrokerIDAccount2Group[accountid];
                                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                                    {
                                        if (cbItem.Tag.ToString() == adiAccount.BrokerID + "-" + adiAccount.Account)
                                        {
                                            // Existing group items are relabelled with the bare
                                            // Account value.
                                            cbItem.Content = adiAccount.Account;
                                            exist = true;
                                        }
                                    }
                                    if (!exist)
                                    {
                                        ComboBoxItem ci = new ComboBoxItem();
                                        var b = adiAccount.BrokerID + "-" + adiAccount.Account;
                                        // A new group item is labelled with its BrokerID-Account
                                        // tag, unless accountGroupMap holds that tag, in which
                                        // case the mapped Account is used instead.
                                        var content = b;
                                        if (MutilControl.accountGroupMap.ContainsKey(b))
                                        {
                                            content = MutilControl.accountGroupMap[b].Account;
                                        }

                                        ci.Content = content;
                                        ci.Tag = adiAccount.BrokerID + "-" + adiAccount.Account;
                                        combobox_account.Items.Add(ci);
                                    }
                                }
                                UpdateComboboxAccount("onAccountUpdate(Group)");
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (s == ((int)OnTradeAPIAccountUpdate.ACCOUNT_DATA_TYPE_POSITION_PL).ToString())
                    {
                        // A position or PL update changes only the quantity fields. The combobox
                        // is not touched.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (s == "TradeAPI_OnGeneralQueryReturn")
                    {
                        // This branch is not dispatched, so the bound strings are set on the
                        // calling thread. A symbol with no entry leaves the previous value in
                        // place.
                        string key = orderData.BrokerID + "-" + orderData.Account;
                        if (MutilControl.dict_enable_cover_qty.ContainsKey(key))
                        {
                            int enableCoverQty;
                            if (MutilControl.dict_enable_cover_qty[key].TryGetValue(orderData.Symbol, out enableCoverQty))
                            {
                                // A negative quantity is shown as "-". Zero and above are shown as
                                // the number.
                                if (enableCoverQty >= 0)
                                {
                                    orderData.MAXUnLockVolumn = enableCoverQty.ToString();
                                }
                                else
                                {
                                    orderData.MAXUnLockVolumn = "-";
                                }
                            }
                        }

                        // MaxLockVolumn comes from dict_enable_stk, while MAXUnLockVolumn above
                        // comes from dict_enable_cover_qty.
                        if (MutilControl.dict_enable_stk.ContainsKey(key))
                        {
                            int coverQty;
                            if (MutilControl.dict_enable_stk[key].TryGetValue(orderData.Symbol, out coverQty))
                            {
                                if (coverQty >= 0)
                                {
                                    orderData.MaxLockVolumn = coverQty.ToString();
                                }
                                else
                                {
                                    orderData.MaxLockVolumn = "-";
                                }
                            }
                        }
                    }
                }
                else if (Group.ToString() == "NewOrderBox_CheckTradeCostResult")
                {
                    // The payload is "refno,result[,message]". Fewer than two parts throws into
                    // the outer catch. The message is cut at its first comma, so "R1,3,a,b" yields
                    // the message "a".
                    string[] parray = MsgData.ToString().Split(',');
                    string refno = parray[0];
                    string result = parray[1];
                    string simulately_err_msg = "";
                    if (parray.Length > 2)
                    {
                        simulately_err_msg = parray[2];
                    }
                    // The loading indicator is hidden and the control is re-enabled before the
                    // result is examined, so this happens for every result code.
                    orderData.LoadingVisibility = System.Windows.Visibility.Collapsed;
                    IsEnabled = true;
                    System.Threading.Timer tmr;
                    // The timer stored under this reference number is disposed, which stops any
                    // further callbacks, and its entry is removed. A missing entry is skipped
                    // without error.
                    if (MutilControl.dict_timer.TryGetValue(refno, out tmr))
                    {
                        if (tmr != null)
                        {
                            tmr.Dispose();
                        }
                        MutilControl.dict_timer.Remove(refno);
                    }

                    // obw is null when the control's direct parent is not an OrderBoxWindow. In
                    // that case sending still happens, but the close steps are skipped.
                    OrderBoxWindow obw = this.Parent as OrderBoxWindow;

                    // Result "1" and any unrecognised code send the order at once. Codes "2" and
                    // "3" ask the user first. In every branch, AutoHide false returns before the
                    // window is closed.
                    if (result == "1")
                    {
                        ContinueSendOrder(refno);
                        if (AutoHide == false) return;
                        if (obw != null)
                        {
                            // Subscriptions are dropped before the host window is closed.
                            UnSubAll();
                            obw.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                // The UI thread is blocked for 10 ms before the main window is
                                // activated, and only when that window is visible.
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }                                                
                    }
                    else if (result == "2")
                    {
                        // ShowDialog blocks until the dialog closes. The order is sent only when
                        // DialogResult is true. A false or unset result skips sending, but the
                        // window can still auto-close below.
                        var win = new DialogWindow(false);
                        win.txtBlock1.Text = Func.GetResource("ClosePositionWindow.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？").ToString();
                        // Owner here is obw, which may be null. The result "3" dialog uses
                        // Window.GetWindow(this) instead.
                        win.Owner = obw;
                        win.ShowDialog();
                        if (win.DialogResult.HasValue)
                        {
                            if (win.DialogResult == true)
                            {
                                ContinueSendOrder(refno);                                
                            }
                        }
                        if (AutoHide == false) return;
                        if (obw != null)
                        {
                            UnSubAll();
                            obw.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                    else if (result == "3")
                    {
                        var win = new DialogWindow(false);
                        // The simulation error text from the payload is shown with wrapping, since
                        // it can be longer than the trade-cost message.
                        win.txtBlock1.Text = simulately_err_msg;
                        win.txtBlock1.TextWrapping = TextWrapping.Wrap;
                        win.Owner = Window.GetWindow(this);
                        win.ShowDialog();
                        if (win.DialogResult.HasValue)
                        {
                            if (win.DialogResult == true)
                            {
                                ContinueSendOrder(refno);
                            }
                        }
                        if (AutoHide == false) return;
                        if (obw != null)
                        {
                            UnSubAll();
                            obw.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }                        
                    }
                    else
                    {
                        // Any other result code is treated like "1": the order is sent without
                        // asking.
                        ContinueSendOrder(refno);
                        if (AutoHide == false) return;
                        if (obw != null)
                        {
                            UnSubAll();
                            obw.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the smallest enabled cover quantity across the accounts behind broker_acc, which
        /// means the members of a group key or the key itself. For example, members with 5, 3 and
        /// no entry give 5, then min(5,3)=3, then min(3,0)=0. An empty member list returns -1.
        /// </summary>
        private int GetEnableCoverQty(string broker_acc, string symbol)
        {
            int result = -1;
            try
            {
                List<string> accounts = new List<string>();
                if (MutilControl.accountGroupDetail.ContainsKey(broker_acc))
                {
                    // A group key expands to its member BrokerID-Account keys, and a plain key
                    // stands for itself.
                    accounts = MutilControl.accountGroupDetail[broker_acc].ToList();
                }
                else
                {
                    accounts.Add(broker_acc);
                }
                foreach (var acc in accounts)
                {
                    // An account or symbol with no entry counts as 0, and this pulls the minimum
                    // down to 0.
                    int enableCoverQty = 0;
                    if (MutilControl.dict_enable_cover_qty.ContainsKey(acc))
                    {
                        if (MutilControl.dict_enable_cover_qty[acc].ContainsKey(symbol))
                        {
                            enableCoverQty = MutilControl.dict_enable_cover_qty[acc][symbol];
                        }
                    }
                    // A running result of -1 is replaced rather than compared. For example,
                    // members with -1 and 4 give 4, not -1. IndexOf also finds the first
                    // occurrence, so a duplicate of the first member resets the result.
                    if (accounts.IndexOf(acc) == 0 || result == -1)
                    {
                        result = enableCoverQty;
                    }
                    else
                    {
                        result = Math.Min(result, enableCoverQty);
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// update qty in tQty & yQty
        /// </summary>
        /// <param name="broker_acc"></param>
        public void UpdatePositionQty(string broker_acc)
        {
            try
            {
                if (MutilControl.accountMap.ContainsKey(broker_acc))
                {
                    orderData.Account = MutilControl.accountMap[broker_acc].Account;
                    orderData.AccountName = MutilControl.accountMap[broker_acc].AccountName;
                    orderData.BrokerID = MutilControl.accountMap[broker_acc].BrokerID;
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        // The scan goes through a copy of the list and stops at the first position
                        // with a matching symbol.
                        foreach (PositionData pd in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                        {
                            if (pd.Symbol == orderData.Symbol)
                            {
                                orderData.TQty = pd.TQty;
                                orderData.YQty = pd.YQty;
                                break;
                            }
                        }
                    }
                }
                else if (MutilControl.accountGroupMap.ContainsKey(broker_acc))
                {
                    orderData.Account = MutilControl.accountGroupMap[broker_acc].Account;
                    orderData.AccountName = MutilControl.accountGroupMap[broker_acc].AccountName;
                    orderData.BrokerID = MutilControl.accountGroupMap[broker_acc].BrokerID;
                    int tq = 0;
                    int yq = 0;
                    if (MutilControl.accountGroupDetail.ContainsKey(broker_acc))
                    {
                        // Every matching position of every member is added, with no break. For
                        // example, members with (T10, Y2) and (T5, Y0) give TQty 15 and YQty 2.
                        foreach (var item in MutilControl.accountGroupDetail[broker_acc])
                        {
                            if (MutilControl.dict_position.ContainsKey(item))
                            {
                                foreach (PositionData pd in MutilControl.dict_position[item].ToList())
                                {
                                    if (pd.Symbol == orderData.Symbol)
                                    {
                                        tq += pd.TQty;
                                        yq += pd.YQty;
                                    }
                                }
                            }
                        }   
                    }
                    // The totals are assigned once after the loops, so the bound values never show
                    // a partial sum.
                    orderData.TQty = tq;
                    orderData.YQty = yq;
                }
                else
                {
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Items tagged "+" are shown, items tagged "300" or "400" are hidden, and all other items
        /// keep their current visibility.
        /// </summary>
        public void RestoreOrderTypeOption()
        {
            try
            {
                foreach (ComboBoxItem cbItem in combobox_OrderType.Items)
                {
                    string content = cbItem.Tag.ToString();
                    if (content == "+")
                    {
                        cbItem.Visibility = Visibility.Visible;
                    }
                    else if (content == "300" || content == "400")
                    {
                        cbItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears order book levels one to four: prices become empty strings and volumes become 0.
        /// </summary>
        public void ClearFiveData()
        {
            fiveData.Bid1 = "";
            fiveData.Bid2 = "";
            fiveData.Bid3 = "";
            fiveData.Bid4 = "";
            fiveData.Ask1 = "";
            fiveData.Ask2 = "";
            fiveData.Ask3 = "";
            fiveData.Ask4 = "";
            fiveData.BidVolume1 = 0;
            fiveData.BidVolume2 = 0;
            fiveData.BidVolume3 = 0;
            fiveData.BidVolume4 = 0;
            fiveData.AskVolume1 = 0;
            fiveData.AskVolume2 = 0;
            fiveData.AskVolume3 = 0;
            fiveData.AskVolume4 = 0;            
        }

        /// <summary>
        /// Resets the control to an empty order: a new blank OrderBoxData with side 1 and quantity
        /// 1, cleared quote fields, and zeroed price state.
        /// </summary>
        public void ClearData()
        {
            try
            {
                // The quantity spinner minimum is set to 1 before the new data, with quantity 1,
                // is bound.
                intUpDown_qty.Minimum = 1;
                //避免ClearData时触发CBX_Combox的SelectionChanged事件
                orderData = new OrderBoxData("", "", "", "", 1, 1);
                DataContext = orderData;

                if (Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file) == "1")
                {
                    orderData.CheckTradeCost = true;
                }
                else
                {
                    orderData.CheckTradeCost = false;
                }

                // m_side becomes 0 even though the new orderData carries side 1.
                m_orderType = 0;
                m_side = 0;
                symbolData = new SymbolData();

                // Quote fields are set to a single space rather than an empty string.
                symbolData.Open = " ";
                symbolData.High = " ";
                symbolData.Low = " ";
                symbolData.Volume = " ";
                symbolData.Change = " ";
                symbolData.ChangePercent = " ";

                symbolData.Bid = " ";
                symbolData.Ask = " ";
                symbolData.BidVolume = " ";
                symbolData.AskVolume = " ";

                symbolData.Mid = " ";
                m_end_date = "";
                // -1 is used for the remaining-days value and is copied into symbolData.LeftDay.
                m_left_day = -1;
                m_delta = "";
                symbolData.LeftDay = m_left_day;
                grid_msg.Visibility = Visibility.Collapsed;
                stackPanel_msg1.Visibility = Visibility.Collapsed;
                stackPanel_msg2.Visibility = Visibility.Collapsed;
                // The quote grid must be bound again to the new SymbolData instance, or it would
                // keep showing the old one.
                grid_quote.DataContext = symbolData;
                symbol_underlying = "";
                // symbol_underlying is cleared first, so DoCoverQty_Underlying runs with no
                // underlying symbol.
                DoCoverQty_Underlying();
                m_tradingPrice = 0;
                m_referenctPrice = 0;
                m_bid = 0;
                m_ask = 0;
                m_mid = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// update items in Account Combobox
        /// </summary>
        private void UpdateComboboxAccount(string type = "")
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG_FILTER, this, "UpdateComboboxAccount From" + type);
                // The selection is cleared only when neither the account lock nor the symbol lock
                // is set.
                if (this.acclock == false && this.symbollock == false && combobox_account != null)
                {
                    combobox_account.SelectedIndex = -1;
                }
                // When both maps are empty, the visibility pass is skipped and items keep their
                // previous visibility.
                if (MutilControl.accountMap.Count != 0 || MutilControl.accountGroupMap.Count != 0)
                {
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        // Items whose tag is in neither map are hidden. Group items are always
                        // shown, without the symbol-type filter.
                        if (!(MutilControl.accountMap.ContainsKey(cbItem.Tag.ToString()) || MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString())))
                        {
                            cbItem.Visibility = Visibility.Collapsed;
                            continue;
                        }
                        if (MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString()))
                        {
                            cbItem.Visibility = Visibility.Visible;
                            continue;
                        }
                        cbItem.Visibility = Visibility.Visible;
                        // A failure in this block, such as a tag missing from
                        // dic_BrokerIDAccount2ADIAccount, is logged per item, and that item stays
                        // visible because it was set visible just above.
                        try
                        {
                            string cbItemtag = cbItem.Tag.ToString();
                            string AccountType = MutilControl.dic_BrokerIDAccount2ADIAccount[cbItemtag].AccountType;
                            Func.SystemLogger(LogStatus.DEBUG_FILTER, this, "[UpdateComboboxAccount] cbItemtag=" + cbItemtag + " AccountType =" + AccountType);
                            // The symbol prefix is matched against the letters of the account
                            // type. TC.S needs S, TC.F needs F and TC.O needs O. Symbols with
                            // other prefixes leave the account visible.
                            if (m_symbol.StartsWith("TC.S")) {
                                if (AccountType.Contains("S"))
                                {
                                    cbItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    //SSE And SZSE symbol  Support ST Account
                                    if (m_symbol.StartsWith("TC.S.SSE") || m_symbol.StartsWith("TC.S.SZSE"))
                                    {
                                        // SSE and SZSE stock symbols also accept accounts that
                                        // have O but no S. For example, type "O" stays visible for
                                        // TC.S.SSE symbols but is hidden for other TC.S symbols.
                                        if (AccountType.Contains("O") && !AccountType.Contains("S"))
                                        {
                                            cbItem.Visibility = Visibility.Visible;
                                            continue;                                            
                                        }
                                    }
                                    cbItem.Visibility = Visibility.Collapsed;
                                }
                            }
                            if (m_symbol.StartsWith("TC.F"))
                            {
                                if (AccountType.Contains("F"))
                                {
                                    cbItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    cbItem.Visibility = Visibility.Collapsed;
                                }
                            }
                            if (m_symbol.StartsWith("TC.O"))
                            {
                                if (AccountType.Contains("O"))
                                {
                                    cbItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    cbItem.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                bool finded = false;
                // With the account lock on and a remembered account, only that tag is selected,
                // and only if it is visible. If it is not found, the selection is cleared, and
                // finded is set to true so the fallback below is skipped.
                if (this.accountseleted != "" && this.acclock == true)
                {
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (cbItem.Tag.ToString() == this.accountseleted)
                        {
                            if (cbItem.Visibility == Visibility.Visible)
                            {
                                combobox_account.SelectedItem = cbItem;
                                finded = true;
                                break;
                            }
                        }
                    }
                    if (!finded)
                    {
                        combobox_account.SelectedIndex = -1;
                        finded = true;
                    }
                }
                else
                {
                    // Without the lock, the combobox tries to select the item tagged
                    // m_brokerid-m_account.
                    if (m_account != "")
                    {
                        foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (cbItem.Tag.ToString() == m_brokerid + "-" + m_account)
                            {
                                if (cbItem.Visibility == Visibility.Visible)
                                {
                                    combobox_account.SelectedItem = cbItem;
                                    finded = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The fallback selects the first visible item found in either map, or clears the
                // selection if there is none.
                if (!finded)
                {
                    bool find = false;
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (MutilControl.accountMap.ContainsKey(cbItem.Tag.ToString()) || MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString()))
                        {
                            if (cbItem.Visibility == Visibility.Visible)
                            {
                                combobox_account.SelectedItem = cbItem;
                                find = true;
                                break;
                            }
                        }
                    }
                    if (!find)
                    {
                        combobox_account.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
        }
        #endregion

        #region 析构函数 退订相关资源
        /// <summary>
        /// Runs on the finalizer thread whenever the garbage collector gets to it. It unregisters
        /// five groups, including "NewOrderBox_UpdateEnableCoverQty", which has no branch in
        /// OnFrameworkMessageEx.
        /// </summary>
        ~OrderBox()
        {
            UnSubAll();
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
            Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
            Func.UnRegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty");
            Func.UnRegisterMessage(this, "NewOrderBox_CheckTradeCostResult");
        }

        #endregion
    }
}
