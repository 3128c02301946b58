/*
 * Drives the account and product pickers and the per-value edits of the risk settings panel. The
 * account combo holds trade alert accounts from TradeAccount around fixed "ALL" and "+" entries.
 * Picking "+" opens an account picker, while picking an account rebuilds the product list from
 * that account's symbols and then calls LoadSetting. The product list keeps fixed category entries
 * plus per-symbol entries, which are added from account data and framework messages; removing one
 * clears the symbol from the stores via DeleteSymbol and queues a config save. Up-down edits
 * forward a setting key to ConfirmChange, gated by version type and show flags, and Enter or focus
 * loss warns about out-of-range values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using TCTradeAccountAPILib;
using I4Framework;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Reacts to a new pick in the account combo. The "+" entry opens
        /// SelectTradeAlertAccountWindow to choose an account; any other entry becomes
        /// select_broker_acc, and the product list is rebuilt for it before LoadSetting runs.
        /// Exceptions are logged rather than rethrown, so a failed rebuild leaves the list in
        /// whatever state it had reached.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection happens when code clears the combo, e.g. Reload sets
                // SelectedIndex to -1 before removing items; returning here keeps those in-between
                // states from rebuilding the product list.
                if (comboBox_account.SelectedItem == null)
                    return;
                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        // select_broker_acc is shared state: btn_remove_Click passes it to
                        // DeleteSymbol as the account being edited. An item without a Tag leaves
                        // the previous value in place.
                        select_broker_acc = item.Tag.ToString();
                    }

                    if (select_broker_acc == "+")
                    {
                        // The picker is modal; it is owned by the containing window when one is
                        // found, so it stays above that window.
                        SelectTradeAlertAccountWindow win = new SelectTradeAlertAccountWindow();

                        Window mwin = Window.GetWindow(this);
                        if (mwin != null)
                        {
                            win.Owner = mwin;
                        }

                        win.ShowDialog();

                        if (win.DialogResult != null)
                        {
                            if (win.DialogResult == true)
                            {
                                if (!string.IsNullOrEmpty(win.select_broker_acc))
                                {
                                    // Look for an entry whose Tag already equals the picked
                                    // account, so the same account is never listed twice.
                                    int index = -1;
                                    foreach (var obj in comboBox_account.Items)
                                    {
                                        ComboBoxItem ci = obj as ComboBoxItem;
                                        if (ci != null && ci.Tag.ToString() == win.select_broker_acc)
                                        {
                                            index = comboBox_account.Items.IndexOf(obj);
                                            break;
                                        }
                                    }

                                    if (index < 0)
                                    {
                                        ComboBoxItem new_item = new ComboBoxItem();
                                        new_item.Content = win.select_account_name;
                                        new_item.Tag = win.select_broker_acc;

                                        // Inserting at Count - 1 puts the new account just before
                                        // the last entry, so whatever sits last (the "+" entry
                                        // when it is last) stays at the end. Example: items ALL,
                                        // A, + give Count 3, the new item goes to index 2, giving
                                        // ALL, A, new, +.
                                        index = comboBox_account.Items.Count - 1;

                                        comboBox_account.Items.Insert(index, new_item);
                                        // Assigning SelectedIndex raises SelectionChanged again
                                        // for the chosen account, so that nested call takes the
                                        // non-"+" branch and loads its products and settings.
                                        comboBox_account.SelectedIndex = index;
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = index;
                                    }
                                }
                                else
                                {
                                    // A confirmed dialog with no account, like a declined one
                                    // below, falls back to the first entry so "+" does not stay
                                    // selected.
                                    comboBox_account.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // Clearing the selection first keeps the list from pointing at an item
                        // that is about to be removed.
                        listBox_product.SelectedIndex = -1;
                        // ToList takes a snapshot so items can be removed from the live collection
                        // inside the loop. Only entries tagged "ALL", "FUTURE", "OPTION", "STOCK"
                        // or the empty tag survive; every symbol entry from the previous account
                        // is dropped.
                        foreach (var item_box in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            if (item_box.Tag.ToString() != "ALL" && item_box.Tag.ToString() != "" && item_box.Tag.ToString() != "FUTURE" && item_box.Tag.ToString() != "OPTION" && item_box.Tag.ToString() != "STOCK")
                            {
                                listBox_product.Items.Remove(item_box);
                            }
                        }

                        listBox_product.SelectedIndex = 0;
                        // An account with no entry in dict_tradeAlertSymbolList ends up with only
                        // the fixed entries.
                        if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            foreach (var i in TradeAccount.dict_tradeAlertSymbolList[select_broker_acc])
                            {
                                // Empty symbols are skipped, and the inner search keeps a symbol
                                // listed twice, or one equal to a fixed tag, from being added
                                // again.
                                if (!string.IsNullOrEmpty(i))
                                {
                                    int index = -1;
                                    foreach (ListBoxItem item_box in listBox_product.Items)
                                    {
                                        if (item_box.Tag.ToString() == i)
                                        {
                                            index = listBox_product.Items.IndexOf(item_box);
                                            break;
                                        }
                                    }

                                    if (index < 0)
                                    {
                                        ListBoxItem item_box = new ListBoxItem();
                                        item_box.Content = i;
                                        // The display text falls back to the raw symbol when
                                        // Common.dict_product_name has no name for it, while the
                                        // Tag always keeps the symbol itself for later matching.
                                        if (Common.dict_product_name.ContainsKey(i))
                                            item_box.Content = Common.dict_product_name[i];
                                        item_box.Tag = i;

                                        listBox_product.Items.Add(item_box);
                                    }
                                }
                            }
                        }

                        // LoadSetting runs only after the product list is rebuilt and
                        // select_broker_acc already names the new account.
                        LoadSetting();
                    }
                }
            }
            catch (Exception fe)
            {
                // Errors are logged at ERROR level with message and stack trace and then
                // swallowed; the same pattern closes each try block in this file.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the account combo from TradeAccount.list_tradeAlertAccount while trying to keep
        /// the current choice. It remembers the selected Tag, drops every entry except "ALL" and
        /// "+", inserts the current accounts, then reselects the remembered Tag or falls back to
        /// index 0.
        /// </summary>
        public void Reload()
        {
            try
            {
                string value = "";
                if (comboBox_account.SelectedIndex != -1)
                {
                    // The choice is remembered by Tag rather than by index, because indexes shift
                    // once entries are removed and reinserted.
                    value = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                }
                
                // Clearing the selection before the removals sends SelectionChanged through its
                // null check instead of loading from a half-emptied combo.
                comboBox_account.SelectedIndex = -1;
                foreach (ComboBoxItem item_box in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (item_box.Tag.ToString() != "ALL" && item_box.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(item_box);
                    }
                }
                foreach (string a in TradeAccount.list_tradeAlertAccount)
                {
                    // Blank names and "ALL" are skipped because the kept "ALL" entry already
                    // covers that tag; Trim makes a name of only spaces count as blank.
                    if (a.Trim() != "" && a.Trim() != "ALL")
                    {
                        ComboBoxItem acc = new ComboBoxItem();
                        acc.Tag = a;
                        // dict_showName supplies the label when present; otherwise the text before
                        // the first '-' and that dash are removed. Example: "B-123" splits to
                        // ss[0] "B", and replacing "B-" gives "123"; "ABC" has no dash, so "ABC-"
                        // is not found and the label stays "ABC".
                        if (TradeAccount.dict_showName.ContainsKey(a))
                        {
                            acc.Content = TradeAccount.dict_showName[a];
                        }
                        else
                        {
                            string[] ss = a.Split('-');
                            if (ss.Length > 0)
                            {
                                acc.Content = a.Replace(ss[0] + "-", "");
                            }
                            else
                            {
                                acc.Content = a;
                            }
                        }

                        // Same Count - 1 insert as in the selection handler, so accounts land
                        // before the final kept entry in list order.
                        comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, acc);
                    }
                }

                foreach (ComboBoxItem item_box in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    // Reselecting the remembered Tag raises SelectionChanged, which reloads
                    // products and settings for that account.
                    if (item_box.Tag.ToString() == value)
                    {
                        comboBox_account.SelectedItem = item_box;
                        // Returning here means AutoDeleteNotExistAccountSetting runs only when the
                        // remembered account is gone and the combo falls back to index 0.
                        return;
                    }
                }

                comboBox_account.SelectedIndex = 0;

                AutoDeleteNotExistAccountSetting();
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Walks the section names of RiskSetting.ini under Prop.AppRootPath. Each section other
        /// than "ALL" whose name is not in TradeAccount.list_tradeAlertAccount gets
        /// Util.WriteString with null key and value, and its entry is dropped from
        /// dict_account_setting2. A null section list leaves everything unchanged.
        /// </summary>
        public void AutoDeleteNotExistAccountSetting()
        {
            try
            {
                string mainpath = Prop.AppRootPath + "RiskSetting.ini";
                string[] accSections = Util.ReadSections(mainpath);
                if (accSections != null)
                {
                    foreach (string key in accSections)
                    {
                        if (key != "ALL" && !TradeAccount.list_tradeAlertAccount.Contains(key))
                        {
                            Util.WriteString(key, null, null, mainpath);
                            dict_account_setting2.Remove(key);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Each up-down ValueChanged handler passes one setting key to ConfirmChange. Interval and
        /// frequency always do; the others check Common.version_type first.
        /// </summary>
        private void intUpDown_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Interval");
        }

        private void intUpDown_frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Frequency");
        }

        private void intUpDown_trades_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Under the TW version this key is forwarded only when
            // ShowSetting_TradeAlertTradesAlert is "1"; other versions always forward it. The
            // trades block, open limit and max quantity handlers use the same pattern with their
            // own flags.
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
            {
                ConfirmChange("TradeAlert_TradesAlert");
            }
        }

        private void intUpDown_trades_block_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
            {
                ConfirmChange("TradeAlert_TradesBlock");
            }
        }

        private void intUpDown_open_limit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
            {
                ConfirmChange("TradeAlert_OpenLimit");
            }
        }

        private void intUpDown_oc_delay_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Under the TW version this change is never forwarded, since no show flag applies; the
            // oc interval, place and cancel handlers below follow the same rule.
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime");
            }
        }

        private void IntUpDown_maxQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
            {
                ConfirmChange("TradeAlert_MaxQty");
            }
        }

        private void IntUpDown_oc_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval");
            }
        }

        private void IntUpDown_place_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        private void IntUpDown_place_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }
        private void IntUpDown_cancel_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        private void IntUpDown_cancel_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// Shows the product picker modally. RiskSettingProductSelectWindow.self is reused when
        /// set, so repeated clicks share one picker; on every open m_type is set to 0, and the
        /// owner and parent_win are set to the containing window.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow win = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    win = new RiskSettingProductSelectWindow(1);
                }
                else
                {
                    win = RiskSettingProductSelectWindow.self;
                }
                win.m_type = 0;

                Window mwin = Window.GetWindow(this);
                win.parent_win = mwin;
                win.Owner = mwin;
                win.ShowDialog();
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Removes the selected symbol from the product list and from the account's stored data.
        /// The fixed entries and an empty selection are never removed.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (select_symbol == "" ||
                    select_symbol == "ALL" ||
                    select_symbol == "FUTURE" ||
                    select_symbol == "OPTION" ||
                    select_symbol == "STOCK")
                    return;

                int to_select_index = 0;
                foreach (var item_box in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (item_box.Tag.ToString() == select_symbol)
                    {
                        // The entry just above the removed one is selected next. Example: removing
                        // index 5 selects 4; removing index 0 gives -1, which the check below
                        // turns into 0. If no entry matches, the index stays 0.
                        to_select_index = listBox_product.Items.IndexOf(item_box) - 1;
                        listBox_product.Items.Remove(item_box);
                    }
                }

                // DeleteSymbol runs after the list update, for the account held in
                // select_broker_acc.
                DeleteSymbol(select_broker_acc, select_symbol);

                if (to_select_index >= 0)
                    listBox_product.SelectedIndex = to_select_index;
                else
                    listBox_product.SelectedIndex = 0;
                
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Clears one symbol from every per-account store. Its trade alert items and order security
        /// items are each passed to TradeAccount.self for deletion and dropped from their lists.
        /// The symbol is then removed from dict_tradeAlertSymbolList and its settings from
        /// dict_account_setting. Stores lacking the account or symbol are skipped, and
        /// AddSetUserConfigQueue runs once at the end.
        /// </summary>
        private void DeleteSymbol(string broker_acc, string symbol)
        {
            try
            {
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    // Matches are gathered first and removed after the loop, because removing from
                    // a List<T> while a foreach walks it throws InvalidOperationException.
                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                    foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                            list.Add(item);
                        }
                    }

                    foreach (var obj in list)
                    {
                        TradeAccount.dict_tradeAlertItem[broker_acc].Remove(obj);
                    }
                }

                if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    // Same collect-then-remove pattern for order security items, with each deleted
                    // AlertID logged at DEBUG level.
                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[DeleteSymbol] DeleteOrderSecurity AlertID=" + item.AlertID);

                            TradeAccount.self.DeleteOrderSecurity(item);
                            list.Add(item);
                        }
                    }
                    foreach (var obj in list)
                    {
                        Setting.dict_orderSecurityItem[broker_acc].Remove(obj);
                    }
                }

                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc) &&
                    TradeAccount.dict_tradeAlertSymbolList[broker_acc].Contains(symbol))
                {
                    TradeAccount.dict_tradeAlertSymbolList[broker_acc].Remove(symbol);
                }

                if (dict_account_setting.ContainsKey(broker_acc) &&
                    dict_account_setting[broker_acc].ContainsKey(symbol))
                {
                    dict_account_setting[broker_acc].Remove(symbol);
                }

                AddSetUserConfigQueue();
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Handles framework messages by Group name. "APPM_AddRiskProduct" carries "symbol,name"
        /// and selects or adds that symbol. The two remove groups strip every non-fixed entry from
        /// the account combo or the product list and reset the selection to index 0.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddRiskProduct")
                {
                    // str[0] is matched against item Tags, and str[1] is read only as display text
                    // for a new entry. Data with no comma for an unlisted symbol makes str[1]
                    // throw, which the catch logs.
                    string[] str = MsgData.ToString().Split(',');

                    int index = -1;
                    foreach (ListBoxItem item_box in listBox_product.Items)
                    {
                        if (item_box.Tag.ToString() == str[0])
                        {
                            index = listBox_product.Items.IndexOf(item_box);
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        listBox_product.SelectedIndex = index;
                    }
                    else
                    {
                        ListBoxItem item_box = new ListBoxItem();
                        item_box.Content = str[1];
                        item_box.Tag = str[0];
                        // The new symbol is appended at the end of the list and selected; it is
                        // not added to dict_tradeAlertSymbolList here.
                        listBox_product.Items.Add(item_box);

                        listBox_product.SelectedItem = item_box;
                    }

                }
                else if (Group.ToString() == "APPM_RemoveAllAccountItem")
                {
                    // Unlike Reload, this keeps entries whose Tag is empty, and it skips items
                    // that are not ComboBoxItem or have no Tag rather than throwing on them.
                    foreach (var obj in comboBox_account.Items.Cast<object>().ToList())
                    {
                        ComboBoxItem item = obj as ComboBoxItem;
                        if(item != null && item.Tag != null)
                        {
                            string tag = item.Tag.ToString();
                            if (tag != "+" && tag != "ALL" && tag != "")
                            {
                                comboBox_account.Items.Remove(obj);
                            }
                        }
                    }

                    comboBox_account.SelectedIndex = 0;
                }
                else if (Group.ToString() == "APPM_RemoveAllSymbolItem")
                {
                    foreach (var obj in listBox_product.Items.Cast<ListBoxItem>().ToList())
                    {
                        if (obj.Tag.ToString() != "ALL" &&
                            obj.Tag.ToString() != "FUTURE" &&
                            obj.Tag.ToString() != "OPTION" &&
                            obj.Tag.ToString() != "STOCK" && obj.Tag.ToString() != "")
                        {
                            listBox_product.Items.Remove(obj);
                        }
                    }

                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// On Enter, warns when the typed oc interval is below the control's Minimum. Text that
        /// does not parse as an int shows nothing. The event is not marked handled, so the key
        /// still reaches the control, and the value is not changed here.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int v = 0;
                    if (int.TryParse(intUpDown_oc_interval.Text, out v))
                    {
                        if (v < intUpDown_oc_interval.Minimum)
                        {
                            DialogWindow win = new DialogWindow(76, true, "", "", true);
                            // The dialog text holds a "[VALUE]" placeholder that is replaced with
                            // the limit, so the user sees the bound that was crossed.
                            win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());

                            Window mwin = Window.GetWindow(this);
                            if (mwin != null)
                            {
                                win.Owner = mwin;
                            }
                            win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Same Enter check for place count, but against Maximum and with dialog 77.
        /// </summary>
        private void IntUpDown_place_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int v = 0;
                    if (int.TryParse(intUpDown_place_count.Text, out v))
                    {
                        if (v > intUpDown_place_count.Maximum)
                        {
                            DialogWindow win = new DialogWindow(77, true, "", "", true);
                            win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());

                            Window mwin = Window.GetWindow(this);
                            if (mwin != null)
                            {
                                win.Owner = mwin;
                            }
                            win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Same Enter check against Maximum for cancel count.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int v = 0;
                    if (int.TryParse(intUpDown_cancel_count.Text, out v))
                    {
                        if (v > intUpDown_cancel_count.Maximum)
                        {
                            DialogWindow win = new DialogWindow(77, true, "", "", true);
                            win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());

                            Window mwin = Window.GetWindow(this);
                            if (mwin != null)
                            {
                                win.Owner = mwin;
                            }
                            win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Repeats the Enter check when focus leaves the oc interval box, so a value committed by
        /// tabbing or clicking away also gets the warning; focus still moves because the event is
        /// not cancelled.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int v = 0;
                if (int.TryParse(intUpDown_oc_interval.Text, out v))
                {
                    if (v < intUpDown_oc_interval.Minimum)
                    {
                        DialogWindow win = new DialogWindow(76, true, "", "", true);
                        win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());

                        Window mwin = Window.GetWindow(this);
                        if (mwin != null)
                        {
                            win.Owner = mwin;
                        }
                        win.ShowDialog();
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Focus-loss version of the place count Maximum check.
        /// </summary>
        private void IntUpDown_place_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int v = 0;
                if (int.TryParse(intUpDown_place_count.Text, out v))
                {
                    if (v > intUpDown_place_count.Maximum)
                    {
                        DialogWindow win = new DialogWindow(77, true, "", "", true);
                        win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());

                        Window mwin = Window.GetWindow(this);
                        if (mwin != null)
                        {
                            win.Owner = mwin;
                        }
                        win.ShowDialog();
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }

        /// <summary>
        /// Focus-loss version of the cancel count Maximum check.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int v = 0;
                if (int.TryParse(intUpDown_cancel_count.Text, out v))
                {
                    if (v > intUpDown_cancel_count.Maximum)
                    {
                        DialogWindow win = new DialogWindow(77, true, "", "", true);
                        win.text3.Text = win.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());

                        Window mwin = Window.GetWindow(this);
                        if (mwin != null)
                        {
                            win.Owner = mwin;
                        }
                        win.ShowDialog();
                    }
                }
            }
            catch (Exception fe)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, fe.Message + Environment.NewLine + fe.StackTrace);
            }
        }
    }
}
