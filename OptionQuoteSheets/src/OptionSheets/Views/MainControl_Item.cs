/*
 * Builds and drives the filters of an option quote sheet: a settings-menu toggle for the
 * ShowSetPRIADJ strikes, check lists of months and strikes in two combo boxes, and the
 * trading-account drop-down. The strikes keyed in strike_strikePrice_map are called mapped strikes
 * below. list_strike holds the ordered strikes, and list_strike[i] is shown in quote-table column
 * i+1. User picks go into list_strike_checkBox. AddSingleStrike turns them into a window of
 * m_count strikes on each side in list_strike_show1, and AddATMStrike builds similar windows
 * around ATM prices in list_strike_show2. ShowHideColumns then applies the lists, and
 * ShowHideSetPRIADJPrice sets the columns of mapped strikes; UI changes go through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Predefine.Utilities;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace OptionSheets.Views
{
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Creates the menu items only while list_menuItem is empty, so repeated calls add no
        /// duplicate entries and attach no extra Click handlers. Every call still hands the kept
        /// list to mdiWindow when a host window is attached.
        /// </summary>
        private void SetSettingItem()
        {
            if (list_menuItem.Count == 0)
            {

                MenuItem item;
                item = new MenuItem();
                this.list_menuItem.Add(item);
                item.IsCheckable = true;
                item.Header = Func.GetResource("OptionSheets.ShowSetPRIADJ", "显示除权息合约").ToString();
                item.Tag = "ShowSetPRIADJ";
                item.Click += new RoutedEventHandler(Item_Click);
                // The two-way binding with a PropertyChanged trigger keeps the check mark and
                // viewModel.ShowSetPRIADJ in step. Item_Click reads the flag from the view model,
                // not from the item, so it depends on this binding.
                Binding binding = new Binding();
                binding.Source = viewModel;
                binding.Path = new System.Windows.PropertyPath("ShowSetPRIADJ");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                item.SetBinding(MenuItem.IsCheckedProperty, binding);
                // The item can be toggled only while the view model's EnableSetPriADJVisibility is
                // true, because it drives IsEnabled.
                Binding binding2 = new Binding();
                binding2.Source = viewModel;
                binding2.Path = new System.Windows.PropertyPath("EnableSetPriADJVisibility");
                item.SetBinding(MenuItem.IsEnabledProperty, binding2);
            }
            // Without a host window the items are built but not handed over. A later call hands
            // over the same list because it is kept in list_menuItem.
            if (mdiWindow != null)
            {
                mdiWindow.SetSettingItem(this.list_menuItem);
            }
        }

        /// <summary>
        /// Handles the ShowSetPRIADJ toggle. It saves the new flag, announces it, re-applies every
        /// checked strike under the new rule, and finally sets the visibility of mapped columns.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                if (item.Tag != null)
                {
                    // The Tag string identifies which setting item was clicked; items without a
                    // Tag are ignored.
                    if (item.Tag.ToString() == ("ShowSetPRIADJ"))
                    {
                        // The flag is saved per class in UserSetting.ini under the
                        // OptionQuoteSheets section. The key is ShowSetPRIADJ_ followed by the
                        // exchange code, a comma and the class code, and the value is "1" or "0".
                        // For example, exchange X and class Y give the key ShowSetPRIADJ_X,Y.
                        string ini = Prop.AppRootPath + ("UserSetting.ini");
                        Util.WriteString("OptionQuoteSheets", "ShowSetPRIADJ_" + this.m_classTypeInfo.ExchangeInfo.Code + "," + this.m_classTypeInfo.Code, this.viewModel.ShowSetPRIADJ ? "1" : "0", ini, "utf-8");

                        // The same "exchange,class" string used in the key is sent as an Update
                        // message tagged OptionQuoteSheets_UpdateShowSetPRIADJ.
                        Func.SendMessage(this, MessageType.Update, this.m_classTypeInfo.ExchangeInfo.Code + "," + this.m_classTypeInfo.Code, "OptionQuoteSheets_UpdateShowSetPRIADJ");
                        this.GetShowSetPRIADJByClassType();
                        // Re-applies each checked row under the new flag. The ATM row rebuilds the
                        // ATM windows. A checked mapped strike is unchecked and removed from
                        // list_strike_checkBox. Any other checked strike is resubmitted so
                        // AddSingleStrike rebuilds list_strike_show1 with the new counting rule.
                        // Rows whose content is not a CheckBox, such as the text placeholder, are
                        // skipped, and so is the Separator, which is not a ComboBoxItem.
                        foreach (var item2 in this.uc2.comboBox_strike.Items)
                        {
                            ComboBoxItem comboxItem = item2 as ComboBoxItem;
                            if (comboxItem != null)
                            {
                                CheckBox check = comboxItem.Content as CheckBox;
                                if (check != null)
                                {
                                    if (check.IsChecked == true)
                                    {
                                        if (check.Tag.ToString() == ("ATM"))
                                        {
                                            this.AddATMStrike(true);
                                        }
                                        else
                                        {
                                            decimal price = check.Tag.ToDecimal();
                                            if (strike_strikePrice_map.ContainsKey(price))
                                            {
                                                // Setting IsChecked in code raises no Click, so
                                                // CheckBox_Click is called directly with null
                                                // arguments to update the lists and columns.
                                                check.IsChecked = false;
                                                this.CheckBox_Click(check, null);
                                            }
                                            else
                                            {
                                                CheckBox_Click(check, null);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        // Mapped columns are set last, after list_strike_show1 and
                        // list_strike_show2 have been rebuilt, because their visibility depends on
                        // those lists.
                        this.ShowHideSetPRIADJPrice();
                    }
                }
            }
        }
        /// <summary>
        /// Changes the visibility of mapped-strike columns only; other columns are left as they
        /// are. A mapped column is visible when the flag is on and either both show lists are empty
        /// (no filter active) or its strike is in one of them. Otherwise it is collapsed. After
        /// this pass, StartSetATM is called for each underlying in list_underlying.
        /// </summary>
        public void ShowHideSetPRIADJPrice(UserControlQuoteTable uc_quote_table = null)
        {
            try
            {
                // With no table passed, the sheet's own m_quoteTable is used, and strikes whose
                // column index would be past the grid's column count are skipped.
                if (uc_quote_table == null)
                {
                    foreach (decimal price in this.list_strike)
                    {
                        if (strike_strikePrice_map.ContainsKey(price))
                        {
                            // Invoke runs synchronously, so each column is updated on the UI
                            // thread before the loop moves on, even when this method is called
                            // from another thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                // IndexOf gives the first position of the price, and the column is
                                // that position plus one. For example, a price at position 4 maps
                                // to Columns[5].
                                int index = this.list_strike.IndexOf(price);
                                if (this.m_quoteTable.dataGrid.Columns.Count > index + 1)
                                {
                                    if (viewModel.ShowSetPRIADJ)
                                    {
                                        // Both lists being empty means no strike or ATM filter is
                                        // active, so every mapped column is shown.
                                        if (this.list_strike_show1.Count == 0 && this.list_strike_show2.Count == 0)
                                        {
                                            this.m_quoteTable.dataGrid.Columns[index + 1].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            if (this.list_strike_show1.Contains(price) || this.list_strike_show2.Contains(price))
                                            {
                                                this.m_quoteTable.dataGrid.Columns[index + 1].Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                this.m_quoteTable.dataGrid.Columns[index + 1].Visibility = Visibility.Collapsed;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.m_quoteTable.dataGrid.Columns[index + 1].Visibility = Visibility.Collapsed;
                                    }
                                }
                            });
                        }

                    }
                }
                else
                {
                    // A table passed in by the caller gets the same visibility rule as
                    // m_quoteTable.
                    foreach (decimal price in this.list_strike)
                    {
                        if (strike_strikePrice_map.ContainsKey(price))
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                int index = this.list_strike.IndexOf(price);

                                if (viewModel.ShowSetPRIADJ)
                                {
                                    if (this.list_strike_show1.Count == 0 && this.list_strike_show2.Count == 0)
                                    {
                                        uc_quote_table.dataGrid.Columns[index + 1].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        if (this.list_strike_show1.Contains(price) || this.list_strike_show2.Contains(price))
                                        {
                                            uc_quote_table.dataGrid.Columns[index + 1].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            uc_quote_table.dataGrid.Columns[index + 1].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                                else
                                {
                                    uc_quote_table.dataGrid.Columns[index + 1].Visibility = Visibility.Collapsed;
                                }
                            });
                        }

                    }
                }
                foreach (string underlying in this.list_underlying)
                {
                    this.StartSetATM(underlying);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the visibility loops or from StartSetATM is logged and
                // swallowed. Columns not reached keep their previous visibility, and the remaining
                // underlyings are not started.
                this.logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Rebuilds the account drop-down. It empties the list at once, then fills it with matching
        /// accounts and picks a selection in a callback posted to the UI thread.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                // 清空账户信息
                // 账户的清空需要在请求账户接口中完成   
                viewModel.SelectAccountIndex = -1;
                // A new collection replaces the old one, so the combo box stays empty until the
                // posted callback below runs.
                viewModel.ListAccount = new ObservableCollection<ComboBoxItem>();

                // The accounts are sorted by AccountGroupType and then DisplayName before
                // filtering. When two accounts share a display name, the one that comes first in
                // this order is the one kept.
                List<TradingAccount> list_acc = this.orderService.GetTradingAccount();

                //在fut和opt普通下单中，切换身份需只用只显示对应的账户名字
                list_acc = list_acc.OrderBy(x => x.AccountGroupType).ThenBy(x => x.DisplayName).ToList();

                // ContextIdle priority lets pending higher-priority dispatcher work, such as input
                // and layout, run before the list is filled.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    foreach (TradingAccount item in list_acc)
                    {
                        // With no class type loaded, every account passes. Otherwise OrderExchange
                        // must equal the exchange code or contain it among colon-separated codes
                        // (for example, "A:B" matches B), and the account's SymbolTypeHashSet must
                        // contain the class's SymbolType. Accounts of type "S" are then excluded.
                        if (this.m_classTypeInfo == null || ((item.OrderExchange == this.m_classTypeInfo.ExchangeInfo.Code || item.OrderExchange.Split(':').Contains(m_classTypeInfo.ExchangeInfo.Code)) && item.SymbolTypeHashSet.Contains(this.m_classTypeInfo.SymbolType)))
                        {
                            if (item.AccountType != "S")
                            {
                                string display = item.DisplayName;

                                // Entries are de-duplicated by their display text with a linear
                                // scan, so a later account whose DisplayName is already listed is
                                // dropped.
                                bool bExist = false;
                                foreach (ComboBoxItem itemCb in viewModel.ListAccount)
                                {
                                    if (itemCb.Content.ToString() == display)
                                    {
                                        bExist = true;
                                        break;
                                    }
                                }
                                if (!bExist)
                                {
                                    ComboBoxItem newItem = new ComboBoxItem();
                                    newItem.Tag = item;
                                    newItem.Content = display;
                                    newItem.PreviewMouseDown += CbItem_PreviewMouseDown;
                                    viewModel.ListAccount.Add(newItem);
                                }
                            }
                        }
                    }

                    // To select an account, each listed account is turned into BrokerId-AccountId
                    // (for example, broker B and account 7 give "B-7") and compared with a saved
                    // mask. Only items that have a Tag and are Visible count; newly created items
                    // are Visible by default. The order in which the two masks are tried depends
                    // on IsLockAccount.
                    bool bFind = false;
                    if (viewModel.IsLockAccount)
                    {
                        // 指定账户（下拉框中不能改账户）
                        // 账户定位顺序：
                        // 优先设置上次chart保存的账户
                        // 其次使用账户选择框默认账户设置（默认账户不可能为空，一定有账户）
                        string cachedAcc;
                        // In locked mode the per-window cache is tried first. The cache is
                        // dict_mdiWindow_accMask, keyed by the MdiWindow hash code, and it is used
                        // only when a window is attached. m_accMask is tried after it.
                        if (!bFind && (this.MdiWindow != null) && (dict_mdiWindow_accMask.TryGetValue(this.MdiWindow.GetHashCode(), out cachedAcc)))
                        {
                            foreach (ComboBoxItem item in viewModel.ListAccount)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount tmpacc = item.Tag as TradingAccount;
                                    if (tmpacc != null && tmpacc.BrokerId + "-" + tmpacc.AccountId == cachedAcc)
                                    {
                                        bFind = true;
                                        viewModel.SelectAccountIndex = viewModel.ListAccount.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                        }
                        //保存账户的账户，优先级低于上次查看的账户
                        if (!bFind && !string.IsNullOrEmpty(m_accMask))
                        {
                            foreach (ComboBoxItem item in viewModel.ListAccount)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount tmpacc = item.Tag as TradingAccount;
                                    if (tmpacc != null && tmpacc.BrokerId + "-" + tmpacc.AccountId == m_accMask)
                                    {
                                        bFind = true;
                                        viewModel.SelectAccountIndex = viewModel.ListAccount.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //保存账户并且存在就优先显示，在创建控件后的异步回调里，第二次创建先打开的控件优先级应低于第一次创建先打开的控件
                        if (!bFind && !string.IsNullOrEmpty(m_accMask))
                        {
                            // In unlocked mode m_accMask is tried first, and only when it is set
                            // and matches a listed account.
                            foreach (ComboBoxItem item in viewModel.ListAccount)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount tmpacc = item.Tag as TradingAccount;
                                    if (tmpacc != null && tmpacc.BrokerId + "-" + tmpacc.AccountId == m_accMask)
                                    {
                                        bFind = true;
                                        viewModel.SelectAccountIndex = viewModel.ListAccount.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                        }

                        // The per-window cache is the fallback here, the reverse of the
                        // locked-mode order.
                        string cachedAcc;
                        if (!bFind && (this.MdiWindow != null) && (dict_mdiWindow_accMask.TryGetValue(this.MdiWindow.GetHashCode(), out cachedAcc)))
                        {
                            foreach (ComboBoxItem item in viewModel.ListAccount)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount tmpacc = item.Tag as TradingAccount;
                                    if (tmpacc != null && tmpacc.BrokerId + "-" + tmpacc.AccountId == cachedAcc)
                                    {
                                        bFind = true;
                                        viewModel.SelectAccountIndex = viewModel.ListAccount.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // If no mask matched, the first listed account is selected, or -1 when the
                    // filtered list is empty.
                    if (!bFind)
                    {
                        if (viewModel.ListAccount.Count > 0)
                        {
                            viewModel.SelectAccountIndex = 0;
                            Logger.Debug(this, $"4.......... viewModel.SelectAccountIndex = {viewModel.SelectAccountIndex}");
                        }
                        else
                        {
                            viewModel.SelectAccountIndex = -1;
                        }
                    }


                }));
            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }


        private void CbItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Results are cached per symbol in the static dict_SetPRIADJ, which all instances share.
        /// The first lookup asks Util.GetSingleInstrumentInfo and stores whatever it returns, so an
        /// empty answer is also cached and not requested again.
        /// </summary>
        private static string GetSetPRIADJ(string symbol)
        {
            string Code;
            if (dict_SetPRIADJ.TryGetValue(symbol, out Code))
            {
                return Code;
            }
            string result = Util.GetSingleInstrumentInfo("SetPRIADJ", symbol);
            dict_SetPRIADJ[symbol] = result;
            return result;

        }
        /// <summary>
        /// Returns the point value for a symbol, cached in dict_PointValue under a key made of the
        /// first four dot-separated segments. A symbol with fewer than four segments makes the
        /// indexing throw.
        /// </summary>
        public static decimal GetPointValue(string symbol)
        {
            //cmdty:option:CBOT.20211020:P.0.9000.Combo:CBOT.GC.20210827.Z,CBOT.GC.20210827.Z
            //trd:option:CBOT.20211020:P.0.9000.Combo:CBOT.GC.20210827.Z,CBOT.GC.20210827.Z
            //cmdty:option:CBOT.20211020:P.0.9000.Combo
            // cmdty:option:CBOT.20210827:P.1.7800
            string[] arrsymbol = symbol.Split('.');
            // Tracing the examples above: "cmdty:option:CBOT.20210827:P.1.7800" splits into four
            // segments and keeps them all. The Combo form "…CBOT.20211020:P.0.9000.Combo:…" is cut
            // after "9000", so both its cmdty and trd variants share the key of their plain
            // four-segment form.
            string key = arrsymbol[0] + "." + arrsymbol[1] + "." + arrsymbol[2] + "." + arrsymbol[3];
            decimal PointValue;
            if (dict_PointValue.TryGetValue(key, out PointValue))
            {
                return PointValue;
            }
            // On a cache miss, field "6" is fetched. A result that fails to parse or is zero or
            // negative becomes 1 and is not cached, so the next call asks again. Only positive
            // values are stored.
            string result = Util.GetSingleInstrumentInfo("6", symbol);
            decimal.TryParse(result, out PointValue);
            if (PointValue <= 0)
            {
                PointValue = 1;
            }
            else
            {
                dict_PointValue[key] = PointValue;
            }
            return PointValue;
        }

        /// <summary>
        /// Rebuilds the month check list entirely through dispatcher posts at Normal priority.
        /// Posts of equal priority run in the order queued: the clearing step first, then one row
        /// per month in list_month order, then enabling stackPanel_strike.
        /// </summary>
        private void AddMonthCheckItem()
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    // The handlers are detached while the items are cleared and the placeholder is
                    // selected, so these changes do not reach ComboBox_month_SelectionChanged and
                    // toggle a month.
                    this.uc2.comboBox_month.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_month_SelectionChanged);
                    this.uc2.comboBox_month.DropDownClosed -= new EventHandler(this.ComboBox_month_DropDownClosed);
                    this.uc2.comboBox_month.Items.Clear();
                    // The collapsed, selected placeholder keeps its header text shown in the
                    // closed box. The selection handler returns to it after every pick.
                    ComboBoxItem itemSeparator = new ComboBoxItem();
                    itemSeparator.Visibility = Visibility.Collapsed;
                    itemSeparator.FontSize = 13;
                    itemSeparator.Content = "月份";
                    itemSeparator.IsSelected = true;
                    this.uc2.comboBox_month.Items.Add(itemSeparator);
                    this.uc2.comboBox_month.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_month_SelectionChanged);
                    this.uc2.comboBox_month.DropDownClosed += new EventHandler(this.ComboBox_month_DropDownClosed);
                })
                    );
                // list_month is enumerated now on the calling thread, while the rows are created
                // later on the UI thread. Each closure captures its own month value.
                foreach (string month in this.list_month)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        CheckBox checkBox = new CheckBox();
                        checkBox.Content = month;

                        checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        checkBox.FontSize = 13;
                        checkBox.Tag = month;
                        item.Content = checkBox;
                        checkBox.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click2);
                        this.uc2.comboBox_month.Items.Add(item);

                        // Months already in list_month_show are re-checked, so the user's choice
                        // survives the rebuild.
                        if (this.list_month_show.Contains(month))
                        {
                            checkBox.IsChecked = true; //不会触发CheckBox_Click2

                        }
                    }));

                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    this.uc2.stackPanel_strike.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }
        private void ComboBox_month_DropDownClosed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps list_month_show as a set: a checked month is added once and an unchecked one is
        /// removed. ShowHideMonth then applies the change.
        /// </summary>
        private void CheckBox_Click2(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            string month = c.Tag.ToString();
            if (c.IsChecked == true)
            {
                if (!this.list_month_show.Contains(month))
                {
                    this.list_month_show.Add(month);

                }
            }
            else
            {
                this.list_month_show.Remove(month);
            }
            this.ShowHideMonth();
        }

        /// <summary>
        /// Turns a row pick into a check toggle. Selecting a row flips its CheckBox, and since that
        /// code change raises no Click, CheckBox_Click2 is called directly.
        /// </summary>
        private void ComboBox_month_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox.SelectedItem != null)
            {
                ComboBoxItem selectedItem = comboBox.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Content != null)
                    {
                        CheckBox checkBox = selectedItem.Content as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = !(checkBox.IsChecked);
                            CheckBox_Click2(checkBox, null);
                        }
                    }
                }
            }
            this.uc2.comboBox_month.DropDownClosed -= new EventHandler(this.ComboBox_month_DropDownClosed);
            // The selection goes back to the placeholder at index 0 so the same month can be
            // picked again. This re-enters the handler with the placeholder, whose content is
            // text, so nothing is toggled the second time.
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
            // The drop-down is kept open so several months can be toggled in one visit. e.Handled
            // stops SelectionChanged from bubbling further. The Send-priority callback reopens the
            // list and reattaches DropDownClosed once the current processing ends.
            comboBox.IsDropDownOpen = true;
            e.Handled = true;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                comboBox.IsDropDownOpen = true;
                this.uc2.comboBox_month.DropDownClosed += new EventHandler(this.ComboBox_month_DropDownClosed);
            }));
        }
        /// <summary>
        /// Builds the strike list the same way as AddMonthCheckItem: a collapsed placeholder, an
        /// ATM row, a Separator, then one row per strike in list_strike order, followed by enabling
        /// stackPanel_strike.
        /// </summary>
        private void AddStrikeCheckItem()
        {
            try
            {
                // The three handlers are detached before clearing and reattached after the fixed
                // rows, so building the list triggers none of them.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    this.uc2.comboBox_strike.DropDownOpened -= new EventHandler(this.ComboBox_strike_DropDownOpened);
                    this.uc2.comboBox_strike.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_strike_SelectionChanged);
                    this.uc2.comboBox_strike.DropDownClosed -= new EventHandler(this.ComboBox_strike_DropDownClosed);
                    this.uc2.comboBox_strike.Items.Clear();
                    ComboBoxItem itemSeparator = new ComboBoxItem();
                    itemSeparator.Visibility = Visibility.Collapsed;
                    itemSeparator.FontSize = 13;
                    itemSeparator.Content = Func.GetResource("OptionSheets.Strike", "行权价");
                    itemSeparator.IsSelected = true;
                    this.uc2.comboBox_strike.Items.Add(itemSeparator);


                    // The ATM row's Tag is the text "ATM" instead of a strike, and its Click goes
                    // to CheckBox_atm_Click, not CheckBox_Click.
                    ComboBoxItem item = new ComboBoxItem();
                    CheckBox checkBox = new CheckBox();
                    checkBox.Content = "ATM";

                    checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    checkBox.FontSize = 13;
                    checkBox.Tag = "ATM";
                    item.Content = checkBox;
                    checkBox.Click += new System.Windows.RoutedEventHandler(this.CheckBox_atm_Click);
                    this.uc2.comboBox_strike.Items.Add(item);

                    // The Separator is not a ComboBoxItem, so the loops that scan Items for
                    // ComboBoxItem rows pass over it.
                    Separator itemSeparator2 = new Separator();
                    this.uc2.comboBox_strike.Items.Add(itemSeparator2);

                    this.uc2.comboBox_strike.DropDownOpened += new EventHandler(this.ComboBox_strike_DropDownOpened);
                    this.uc2.comboBox_strike.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_strike_SelectionChanged);
                    this.uc2.comboBox_strike.DropDownClosed += new EventHandler(this.ComboBox_strike_DropDownClosed);

                })
                    );
                foreach (decimal strike in this.list_strike)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        CheckBox checkBox = new CheckBox();
                        // The row label is the text from strike_strikePrice_map for mapped
                        // strikes, otherwise the text from strike_strikePrice_map2, otherwise the
                        // number itself. The Tag always keeps the decimal strike, and that is what
                        // the handlers read.
                        if (strike_strikePrice_map.TryGetValue(strike, out string content))
                        {
                            checkBox.Content = content;
                        }
                        else
                        {
                            if (strike_strikePrice_map2.TryGetValue(strike, out string content2))
                            {
                                checkBox.Content = content2;
                            }
                            else
                            {
                                checkBox.Content = strike.ToDecimal();
                            }
                        }
                        checkBox.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        checkBox.FontSize = 13;
                        checkBox.Tag = strike;
                        item.Content = checkBox;
                        checkBox.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                        this.uc2.comboBox_strike.Items.Add(item);
                        // Strikes already in list_strike_checkBox are re-checked. As with months,
                        // setting IsChecked in code raises no Click, so the lists are not changed
                        // again.
                        if (this.list_strike_checkBox.Contains(strike))
                        {
                            checkBox.IsChecked = true; //不会触发CheckBox_Click
                        }
                    }));

                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    this.uc2.stackPanel_strike.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }

        /// <summary>
        /// The ATM row's check state goes straight to AddATMStrike, which also stores it in
        /// m_showATM for later ShowCount calls.
        /// </summary>
        private void CheckBox_atm_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            this.AddATMStrike(c.IsChecked.Value);
        }
        /// <summary>
        /// Each time the list opens, rows of mapped strikes are shown only while ShowSetPRIADJ is
        /// on. This lets the flag change between openings without rebuilding the list.
        /// </summary>
        private void ComboBox_strike_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                foreach (var item2 in this.uc2.comboBox_strike.Items)
                {
                    ComboBoxItem comboxItem = item2 as ComboBoxItem;
                    if (comboxItem != null)
                    {
                        CheckBox check = comboxItem.Content as CheckBox;
                        if (check != null)
                        {
                            decimal value = check.Tag.ToDecimal();
                            if (this.strike_strikePrice_map.ContainsKey(value))
                            {
                                if (viewModel.ShowSetPRIADJ)
                                {
                                    comboxItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    comboxItem.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and stops the scan, leaving the rows not yet reached with
                // their earlier visibility.
                Logger.Exception(this, ex);
            }

        }
        private void ComboBox_strike_DropDownClosed(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Keeps list_strike_checkBox as a set of checked strikes. After it changes,
        /// AddSingleStrike rebuilds list_strike_show1 from scratch and ShowHideColumns applies it.
        /// Item_Click and the selection handler call this with null event args.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            decimal strike = c.Tag.ToDecimal();
            if (c.IsChecked == true)
            {
                if (!this.list_strike_checkBox.Contains(strike))
                {
                    this.list_strike_checkBox.Add(strike);

                }
            }
            else
            {
                this.list_strike_checkBox.Remove(strike);
            }
            AddSingleStrike();
            this.ShowHideColumns();
        }
        /// <summary>
        /// Rebuilds list_strike_show1 as the union of windows around each checked strike. How the
        /// window counts m_count neighbours on each side depends on ShowSetPRIADJ. Duplicates from
        /// overlapping windows are added only once.
        /// </summary>
        public void AddSingleStrike()
        {
            list_strike_show1.Clear();
            foreach (decimal item in this.list_strike_checkBox)
            {
                int index = this.list_strike.IndexOf(item);
                int lowIndex = 0;
                int highIndex = index;
                // With the flag off, the method walks outward and counts only unmapped strikes
                // until m_count are found on each side, so mapped strikes do not use up the
                // window. Each bound is the last index visited, which is the list end when fewer
                // unmapped strikes exist.
                if (!viewModel.ShowSetPRIADJ)
                {
                    int count_3 = 0;
                    // Example: strikes 10, 11, 11.5, 12, 13, 14 with 11.5 mapped, m_count 2, and
                    // 12 checked (index 3). Walking down visits 11.5 without counting it, then 11
                    // and 10, so lowIndex is 0. Walking up, 13 and 14 give highIndex 5.
                    for (int i = index - 1; i >= 0; i--)
                    {
                        lowIndex = i;
                        decimal strik = this.list_strike[i];
                        if (!strike_strikePrice_map.ContainsKey(strik))
                        {
                            count_3++;
                            if (count_3 == this.m_count)
                            {
                                break;
                            }

                        }
                    }
                    count_3 = 0;
                    for (int i = index + 1; i < this.list_strike.Count; i++)
                    {
                        highIndex = i;
                        decimal strik = this.list_strike[i];
                        if (!strike_strikePrice_map.ContainsKey(strik))
                        {
                            count_3++;
                            if (count_3 == this.m_count)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With the flag on, the window is simply m_count positions on each side. In
                    // the example, index 3 gives positions 1 to 5, that is 11, 11.5, 12, 13 and
                    // 14.
                    lowIndex = index - this.m_count;
                    highIndex = index + this.m_count;
                }
                // The bounds are clamped to the list so windows near either end do not index
                // outside it.
                lowIndex = Math.Max(lowIndex, 0);
                highIndex = Math.Min(highIndex, list_strike.Count - 1);
                for (int i = lowIndex; i <= highIndex; i++)
                {
                    decimal strik = this.list_strike[i];
                    // Mapped strikes, including a checked one, enter the list only when the flag
                    // is on. In the flag-off example the result is 10, 11, 12, 13 and 14.
                    if (viewModel.ShowSetPRIADJ || !strike_strikePrice_map.ContainsKey(strik))
                    {
                        if (!list_strike_show1.Contains(strik))
                        {
                            this.list_strike_show1.Add(strik);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like ComboBox_month_SelectionChanged. A row pick flips its CheckBox,
        /// CheckBox_Click is called directly, the selection returns to the placeholder, and the
        /// drop-down is kept open.
        /// </summary>
        private void ComboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;//ItemsControl
            if (comboBox.SelectedItem != null)
            {
                ComboBoxItem selectedItem = comboBox.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Content != null)
                    {
                        CheckBox checkBox = selectedItem.Content as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = !(checkBox.IsChecked);
                            this.CheckBox_Click(checkBox, null);
                        }
                    }
                }
            }
            this.uc2.comboBox_strike.DropDownClosed -= new EventHandler(this.ComboBox_strike_DropDownClosed);
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
            comboBox.IsDropDownOpen = true;
            e.Handled = true;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                comboBox.IsDropDownOpen = true;
                this.uc2.comboBox_strike.DropDownClosed += new EventHandler(this.ComboBox_strike_DropDownClosed);
            }));
        }
        /// <summary>
        /// m_count sets how many strikes each window keeps on each side. With bChecked, both
        /// windows are rebuilt. Only AddATMStrike ends by calling ShowHideColumns, so the columns
        /// refresh once, after both lists are ready. With bChecked false, the new count takes
        /// effect at the next rebuild.
        /// </summary>
        public void ShowCount(int count, bool bChecked = true)
        {
            if (this.m_count != count)
            {
                this.m_count = count;
            }
            if (bChecked)
            {
                this.AddSingleStrike();
                this.AddATMStrike(m_showATM);
            }
        }
        /// <summary>
        /// Rebuilds list_strike_show2 as windows around the current ATM prices, using the same
        /// counting rules as AddSingleStrike. The list stays empty when show is false, and the
        /// columns are refreshed in both cases.
        /// </summary>
        public void AddATMStrike(bool show)
        {
            try
            {
                m_showATM = show;
                this.list_strike_show2.Clear();
                if (show)
                {
                    List<decimal> price_list = new List<decimal>();
                    // ATM prices from the three month dictionaries are merged without duplicates
                    // and sorted ascending, which decides which price counts as the lowest below.
                    foreach (decimal price in dict_month_atm_price.Values)
                    {
                        if (!price_list.Contains(price))
                        {
                            price_list.Add(price);
                        }
                    }
                    foreach (decimal price in dict_month_atm_price1.Values)
                    {
                        if (!price_list.Contains(price))
                        {
                            price_list.Add(price);
                        }
                    }
                    foreach (decimal price in dict_month_atm_price2.Values)
                    {
                        if (!price_list.Contains(price))
                        {
                            price_list.Add(price);
                        }
                    }
                    price_list.Sort();
                    foreach (decimal price in price_list)
                    {
                        int index = this.list_strike.IndexOf(price);
                        int lowIndex = 0;
                        int highIndex = 0;
                        // If an ATM price is itself mapped, the lowest one moves down to the
                        // nearest unmapped strike (stopping at index 0) and every other one moves
                        // up (stopping at the last index). This centres the window on an unmapped
                        // strike. For example, with strikes 10, 11, 11.5, 12 and 11.5 mapped, an
                        // ATM of 11.5 as the lowest price moves to 11.
                        if (price_list.IndexOf(price) == 0)
                        {
                            decimal str = this.list_strike[index];
                            while (strike_strikePrice_map.ContainsKey(str))
                            {
                                index--;
                                str = this.list_strike[index];
                                if (index == 0)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            decimal str = this.list_strike[index];
                            while (strike_strikePrice_map.ContainsKey(str))
                            {
                                index++;
                                str = this.list_strike[index];
                                if (index == list_strike.Count - 1)
                                {
                                    break;
                                }
                            }
                        }
                        // The window rule matches AddSingleStrike, except that highIndex starts at
                        // the centre. If no strike lies above the centre, the window therefore
                        // ends at the centre itself.
                        if (!viewModel.ShowSetPRIADJ)
                        {
                            int count_3 = 0;
                            for (int i = index - 1; i >= 0; i--)
                            {
                                lowIndex = i;
                                decimal strik = this.list_strike[i];
                                if (!strike_strikePrice_map.ContainsKey(strik))
                                {
                                    count_3++;
                                    if (count_3 == this.m_count)
                                    {
                                        break;
                                    }

                                }
                            }
                            count_3 = 0;
                            highIndex = index;
                            for (int i = index + 1; i < this.list_strike.Count; i++)
                            {
                                highIndex = i;
                                decimal strik = this.list_strike[i];
                                if (!strike_strikePrice_map.ContainsKey(strik))
                                {
                                    count_3++;
                                    if (count_3 == this.m_count)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            lowIndex = index - this.m_count;
                            highIndex = index + this.m_count;
                        }
                        lowIndex = Math.Max(lowIndex, 0);
                        highIndex = Math.Min(highIndex, list_strike.Count - 1);
                        for (int i = lowIndex; i <= highIndex; i++)
                        {
                            decimal strik = this.list_strike[i];
                            if (viewModel.ShowSetPRIADJ || !strike_strikePrice_map.ContainsKey(strik))
                            {
                                if (!list_strike_show2.Contains(strik))
                                {
                                    this.list_strike_show2.Add(strik);
                                }
                            }
                        }
                    }
                }
                // The columns are refreshed even when show is false, so clearing list_strike_show2
                // takes effect on screen.
                this.ShowHideColumns();
            }
            catch (Exception ex)
            {
                // An ATM price missing from list_strike makes IndexOf return -1 and the indexer
                // throw. The exception is logged, list_strike_show2 keeps what was added so far,
                // and ShowHideColumns is not reached.
                Logger.Exception(this, ex);
            }
        }
    }
}
