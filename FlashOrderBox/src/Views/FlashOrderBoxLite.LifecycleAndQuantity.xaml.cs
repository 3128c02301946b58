/*
 * Handles the order box's lifecycle and its quantity input. Position updates are copied into
 * SelectedAccount and decide which close-net, lock-net, flat and reverse actions are enabled.
 * ReLoadMargin sends margin queries, and TradeAPI_OnBalanceMargin turns the replies into a
 * formatted ExcessEquity. Loading hooks the grids' scroll viewers once, restores the order-confirm
 * setting, reapplies the symbol on a worker thread and defers dispatcher work to ContextIdle. The
 * quantity handlers parse text, keep it at least 1, store it in
 * NumberSetterControlViewModel.CurrentNumber and then call UpdateGroupAccountOrderQty;
 * OnFrameworkMessageEx routes framework messages by group name, and Dispose unregisters those five
 * names once.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        /// <summary>
        /// Copies every long, short and net figure from the position into SelectedAccount, feeds
        /// position.Quantity to the number setter, and only then calls CheckMarginInfoVisible so it
        /// sees the new values. The enable flags below are all recomputed on every call, so no
        /// stale state survives from an earlier position.
        /// </summary>
        private void HandlerPosition(Position position)
        {
            SelectedAccount.ShortAvgPrice = position.ShortAvgPrice;
            SelectedAccount.ShortAvgPriceString = position.ShortAvgPriceString;
            SelectedAccount.LongAvgPrice = position.LongAvgPrice;
            SelectedAccount.LongAvgPriceString = position.LongAvgPriceString;

            SelectedAccount.OpenPrice = position.OpenPrice;
            SelectedAccount.OpenPriceString = position.OpenPriceString;
            SelectedAccount.ShortQty = position.SumShortQty;
            SelectedAccount.LongQty = position.SumLongQty;

            SelectedAccount.LongFloatProfitByTrade = position.LongFloatProfitByTrade;
            SelectedAccount.ShortFloatProfitByTrade = position.ShortFloatProfitByTrade;
            SelectedAccount.FloatProfitByTrade = position.FloatProfitByTrade;
            SelectedAccount.LongFloatProfitByDate = position.LongFloatProfitByDate;
            SelectedAccount.ShortFloatProfitByDate = position.ShortFloatProfitByDate;
            SelectedAccount.FloatProfitByDate = position.FloatProfitByDate;
            SelectedAccount.TodayProfit = position.TodayProfit;
            SelectedAccount.TodayBuyQty = position.TodayBuyQty;
            SelectedAccount.TodaySellQty = position.TodaySellQty;


            SelectedAccount.TodayProfitString = position.TodayProfitString;
            SelectedAccount.LongFloatProfitByTradeString = position.LongFloatProfitByTradeString;
            SelectedAccount.ShortFloatProfitByTradeString = position.ShortFloatProfitByTradeString;
            SelectedAccount.FloatProfitByTradeString = position.FloatProfitByTradeString;
            SelectedAccount.LongFloatProfitByDateString = position.LongFloatProfitByDateString;
            SelectedAccount.ShortFloatProfitByDateString = position.ShortFloatProfitByDateString;
            SelectedAccount.FloatProfitByDateString = position.FloatProfitByDateString;
            viewModel.NumberSetterControlViewModel.PositionQty = position.Quantity;

            SelectedAccount.SumQty = position.Quantity;
            SelectedAccount.SumAvgPriceString = position.AveragePriceString;

            CheckMarginInfoVisible();

            // Worked cases: long 3 and short 1 enables close-net, lock-net, flat and reverse. Long
            // 2 and short 2 enables only flat, because there is no net side to close, lock or
            // reverse. Long 0 and short 0 disables all four.
            if (SelectedAccount.LongQty > 0 || SelectedAccount.ShortQty > 0)
            {
                if (SelectedAccount.LongQty != SelectedAccount.ShortQty)
                {
                    viewModel.EnableCloseNet = true;
                    viewModel.EnableLockNet = true;
                }
                else
                {
                    viewModel.EnableCloseNet = false;
                    viewModel.EnableLockNet = false;
                }
                viewModel.EnableFlat = true;
                // For symbols whose code starts with the "TC.S." prefix, only flat stays
                // available; reverse, close-net and lock-net are forced off even when long and
                // short differ.
                if (Symbol.StartsWith("TC.S."))
                {
                    viewModel.EnableReverse = false;
                    viewModel.EnableCloseNet = false;
                    viewModel.EnableLockNet = false;
                }
                else
                {
                    if (SelectedAccount.LongQty == SelectedAccount.ShortQty)
                    {
                        viewModel.EnableReverse = false;
                    }
                    else
                    {
                        viewModel.EnableReverse = true;
                    }
                }
            }
            else
            {
                viewModel.EnableCloseNet = false;
                viewModel.EnableLockNet = false;
                viewModel.EnableFlat = false;
                viewModel.EnableReverse = false;
            }
        }

        /// <summary>
        /// 重新Query保证金
        /// </summary>
        void ReLoadMargin()
        {
            try
            {
                // The running total is cleared before the new queries go out, so sub-accounts that
                // no longer answer drop out of the sum that TradeAPI_OnBalanceMargin rebuilds from
                // this dictionary.
                dict_acc_ExcessEquity.Clear();

                #region 刷新保证金
                {
                    if (m_tradingAccount != null)
                    {
                        //判断分户群组属性
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {
                            // A group account has no margin of its own here: one query is sent per
                            // sub-account, and the replies are summed on arrival. A non-group
                            // account gets a single query.
                            foreach (var subacc in m_tradingAccount.SubAccounts)
                            {
                                TradeAPI.QueryMargin(subacc.BrokerId, subacc.AccountId, string.Empty);
                            }
                        }
                        else
                        {
                            TradeAPI.QueryMargin(m_tradingAccount.BrokerId, m_tradingAccount.AccountId, string.Empty);
                        }
                    }
                }
                #endregion
            }
            catch (Exception obj)
            {
                commonLogs.Error(this, obj);
            }
        }

        /// <summary>
        /// Receives one margin reply per call, possibly for an account this box does not show. The
        /// group path keeps one ExcessEquity per sub-account in dict_acc_ExcessEquity and re-sums
        /// all of them on each reply, so the total fills in as replies arrive. The single-account
        /// path formats both ExcessEquity and TryExcessEquity directly and refreshes margin
        /// visibility.
        /// </summary>
        private void TradeAPI_OnBalanceMargin(BalanceMargin margin, string txid, bool isLast)
        {
            if (isNotReady)
                return;
            if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
            {
                foreach (var subacc in m_tradingAccount.SubAccounts)
                {
                    if (subacc.BrokerId == margin.BrokerID && subacc.AccountId == margin.AccountID)
                    {
                        // Only replies with no client currency, or with the literal
                        // "BaseCurrency", are counted. Replies in other currencies are ignored, so
                        // amounts in different currencies are never added together.
                        if (string.IsNullOrEmpty(margin.CurrencyToClient) || margin.CurrencyToClient == "BaseCurrency")
                        {
                            // A reply that does not parse stops the search without touching the
                            // dictionary, so any earlier value for that sub-account stays in the
                            // sum.
                            if (!decimal.TryParse(margin.ExcessEquity, out decimal tmp_ExcessEquity))
                            {
                                break;
                            }
                            // The key is "BrokerID-AccountID", so a repeated reply for the same
                            // sub-account overwrites its entry rather than being counted twice.
                            dict_acc_ExcessEquity[margin.BrokerID + "-" + margin.AccountID] = tmp_ExcessEquity;
                            break;
                        }
                    }
                }

                // Example: sub-accounts holding 1200.25 and 800.40 sum to 2000.65, which shows as
                // "2,000.65" with N2 or "2,001" with N0, using the current culture's separators.
                decimal num_ExcessEquity = 0;
                foreach (var acc in dict_acc_ExcessEquity.Keys.ToList())
                {
                    num_ExcessEquity += dict_acc_ExcessEquity[acc];
                }

                string strFormat = "N2";
                if (_gobalSetting != null)
                {
                    // The enum values are compared by name through ToString. Any setting other
                    // than Integer leaves the default N2 format, two decimals with group
                    // separators.
                    if (_gobalSetting.MarginIsIntegerType.ToString() == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.Integer.ToString())
                    {
                        strFormat = "N0";
                    }
                    else if (_gobalSetting.MarginIsIntegerType.ToString() == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.N2.ToString())
                    {
                        strFormat = "N2";
                    }
                }

                // In the group path only ExcessEquity is written; TryExcessEquity and
                // CheckMarginInfoVisible are updated only in the single-account path below.
                SelectedAccount.ExcessEquity = num_ExcessEquity.ToString(strFormat);
            }
            else
            {
                // Replies for any other broker or account are dropped, because the query may also
                // answer accounts that other views asked about.
                if (margin.AccountID != m_tradingAccount.AccountId || margin.BrokerID != m_tradingAccount.BrokerId)
                    return;
                if (!(string.IsNullOrEmpty(margin.CurrencyToClient) || margin.CurrencyToClient == "BaseCurrency"))
                    return;
                string strFormat = "N2";
                if (_gobalSetting != null)
                {
                    if (_gobalSetting.MarginIsIntegerType.ToString() == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.Integer.ToString())
                    {
                        strFormat = "N0";
                    }
                    else if (_gobalSetting.MarginIsIntegerType.ToString() == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.N2.ToString())
                    {
                        strFormat = "N2";
                    }
                }

                var bal = string.Empty;
                // A value that parses is reformatted, e.g. "15000.5" becomes "15,000.50" with N2.
                // Text that does not parse is shown exactly as received.
                if (decimal.TryParse(margin.ExcessEquity, out var bc))
                {
                    bal = bc.ToString(strFormat);
                }
                else
                {
                    bal = margin.ExcessEquity;
                }
                SelectedAccount.ExcessEquity = bal;


                string cash = string.Empty;

                // TryExcessEquity follows the same rule: it is reformatted when it parses and
                // passed through unchanged when it does not.
                if (decimal.TryParse(margin.TryExcessEquity, out var bc_cash))
                {
                    cash = bc_cash.ToString(strFormat);
                }
                else
                {
                    cash = margin.TryExcessEquity;
                }
                SelectedAccount.TryExcessEquity = cash;
                CheckMarginInfoVisible();
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first Image found, checking each
        /// child before descending into it. Returns null when the subtree has no Image.
        /// </summary>
        private static Image GetImageBtn(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                var child = VisualTreeHelper.GetChild(dep, i);
                if (child != null && child is Image)
                {
                    return child as Image;
                }

                var childItem = GetImageBtn(child);
                if (childItem != null) return childItem;
            }
            return null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire more than once, for example when the control is re-parented. The
                // null checks make sure the scroll and size handlers are attached only once.
                if (scrollViewer_position == null)
                {
                    scrollViewer_position = GetScrollViewer(this.dataGrid_position);

                    if (scrollViewer_position != null)
                    {
                        scrollViewer_position.ScrollChanged += scrollViewer_position_ScrollChanged;
                        scrollViewer_position.SizeChanged += scrollViewer_position_SizeChanged;
                    }
                }
                if (scrollViewer_quote == null)
                {
                    scrollViewer_quote = GetScrollViewer(this.dataGrid_quote);

                    if (scrollViewer_quote != null)
                    {
                        scrollViewer_quote.ScrollChanged += scrollViewer_quote_ScrollChanged;
                        scrollViewer_quote.SizeChanged += scrollViewer_quote_SizeChanged;
                    }
                }

                // The setting is read from the user settings file with a default of "0". Only the
                // exact text "1" turns the order-confirm menu item on.
                var str_showOrderConfirm = Util.ReadString(user_setting_section, "ShowOrderConfirmWindow", "0", user_setting_file, "utf-8", 1024);
                if (str_showOrderConfirm == "1")
                {
                    item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    item_showOrderConfirm.IsChecked = false;
                }

                SetSettingItem();
                // Font sizing and ResetData run only on the first load. SetSettingItem and the
                // symbol sync message run on every load.
                if (!isFirstLoaded)
                {
                    isFirstLoaded = true;
                    SettingFontSize();

                    var dd = GetImageBtn(myDataGrid);
                    ResetData();
                }
                isLoaded = true;
                SendSetSyncSymbolMessageToSymbolSearch();

                // Applying the symbol runs off the UI thread. The current symbol goes to the base
                // ApplySymbol, and a symbol queued in temp_symbolInfoBase is applied once and then
                // cleared.
                Task.Run(() =>
                {
                    if (m_symbolInfoBase != null)
                    {
                        base.ApplySymbol(m_symbolInfoBase);
                    }
                    if (temp_symbolInfoBase != null)
                    {
                        ApplySymbol(temp_symbolInfoBase);
                        temp_symbolInfoBase = null;
                    }
                });

                // The group key includes the hosting window's hash code, so only receivers
                // listening for this window's "ChangeSymbol_" key pick up the change.
                if (m_symbolInfoBase != null && mdiWindow != null)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.UpDateGroup_EventPlatform, m_symbolInfoBase, "ChangeSymbol_" + mdiWindow.GetHashCode().ToString());
                }

                // SetNoAccount gets false only when the account is locked and no trading account
                // is set, and true in every other case. The call is queued at ContextIdle so it
                // runs after pending layout and input.
                if (this.viewModel.LockAccount && m_tradingAccount == null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                    {
                        mdiWindow?.SetNoAccount(false);
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                    {
                        mdiWindow?.SetNoAccount(true);
                    }));
                }
            }
            catch (Exception obj)
            {
                commonLogs.Error(this, obj);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        /// <summary>
        /// 強制設定商品連動狀態
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // Deferred to ContextIdle. SyncSymbol and channel are read when the delegate runs, not
            // when it is queued. The same args object is published to the event platform and to
            // the host window, to whichever of them exists.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                var publishArgs = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = SyncSymbol
                };
                if (eventPlatform != null)
                    eventPlatform.Publish(publishArgs);
                if (mdiWindow != null)
                    mdiWindow.SendMessage(publishArgs);
            }));

        }

        /// <summary>
        /// Normalises a button's caption to the current mode. For example, "+5" in Set mode becomes
        /// "5", "10" in Add mode becomes "+10", and any text that does not parse becomes "0" or
        /// "+0".
        /// </summary>
        private string CheckNumberButtonContent(bool isSet, object obj)
        {
            return GetNumberString(GetNumber(obj), isSet);
        }

        private int GetNumber(object obj)
        {
            // Trims whitespace and then any leading or trailing '+' characters. So " +20 " gives
            // 20, "-3" gives -3, and null or non-numeric content gives 0.
            if (obj != null && int.TryParse(obj.ToString().Trim().Trim('+'), out var qty))
            {
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// In Set mode the caption is the plain number; in Add mode it carries a leading "+".
        /// Either form reads back the same number through GetNumber.
        /// </summary>
        private string GetNumberString(int qty, bool isSet)
        {
            if (isSet)
                return qty.ToString();
            else
                return "+" + qty.ToString();
        }

        #region Set Quantity Value

        private void textBox_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Commits an edited preset quantity to one of the six preset buttons. If the text does not
        /// parse, the button keeps its caption, but the edit box is hidden in every case.
        /// </summary>
        private void textBox_qty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox mBox = sender as TextBox;
                if (int.TryParse(mBox.Text, out var qty))
                {
                    bool isSet = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == DataModels.NumberSetterOperatingTypeEnum.Set;

                    // The box's Tag chooses the button: "1" through "6" map in order to btn_1,
                    // btn_5, btn_10, btn_20, btn_50 and btn_100. Any other tag changes nothing.
                    switch (mBox.Tag.ToString())
                    {
                        case "1":
                            btn_1.Content = GetNumberString(qty, isSet);
                            break;
                        case "2":
                            btn_5.Content = GetNumberString(qty, isSet);
                            break;
                        case "3":
                            btn_10.Content = GetNumberString(qty, isSet);
                            break;
                        case "4":
                            btn_20.Content = GetNumberString(qty, isSet);
                            break;
                        case "5":
                            btn_50.Content = GetNumberString(qty, isSet);
                            break;
                        case "6":
                            btn_100.Content = GetNumberString(qty, isSet);
                            break;
                    }
                }
                mBox.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void textBox_qty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // On Enter the button receives the plain number, with no "+" prefix even in Add
                // mode. LostFocus, which follows when the box is collapsed, rewrites the caption
                // in the mode's own format.
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    TextBox mBox = sender as TextBox;
                    int qty = 0;

                    if (int.TryParse(mBox.Text, out qty))
                    {
                        switch (mBox.Tag.ToString())
                        {
                            case "1":
                                btn_1.Content = qty.ToString();
                                break;
                            case "2":
                                btn_5.Content = qty.ToString();
                                break;
                            case "3":
                                btn_10.Content = qty.ToString();
                                break;
                            case "4":
                                btn_20.Content = qty.ToString();
                                break;
                            case "5":
                                btn_50.Content = qty.ToString();
                                break;
                            case "6":
                                btn_100.Content = qty.ToString();
                                break;
                        }
                    }
                    mBox.Visibility = Visibility.Collapsed;
                }
                else if (e.Key == Key.Escape)
                {
                    TextBox mBox = sender as TextBox;
                    int qty = 0;

                    // The button's caption is copied back into the box only when the box's current
                    // text parses as an integer; otherwise the box is only hidden.
                    if (int.TryParse(mBox.Text, out qty))
                    {
                        switch (mBox.Tag.ToString())
                        {
                            case "1":
                                mBox.Text = btn_1.Content.ToString();
                                break;
                            case "2":
                                mBox.Text = btn_5.Content.ToString();
                                break;
                            case "3":
                                mBox.Text = btn_10.Content.ToString();
                                break;
                            case "4":
                                mBox.Text = btn_20.Content.ToString();
                                break;
                            case "5":
                                mBox.Text = btn_50.Content.ToString();
                                break;
                            case "6":
                                mBox.Text = btn_100.Content.ToString();
                                break;
                        }
                    }
                    mBox.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// A preset button either adds to or replaces the quantity. For example, with the text box
        /// showing "3" and a "+5" button in Add mode, the result is 8; in Set mode it is 5. If the
        /// text box does not parse, Add mode also just takes the button's value.
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                var qty = GetNumber(btn.Content);
                if (viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == DataModels.NumberSetterOperatingTypeEnum.Add && int.TryParse(textBox_qty.Text, out var currentQty))
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = currentQty + qty;
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = qty;
                }

                // The button's own value, not the resulting total, is passed on for group
                // sub-account quantities.
                UpdateGroupAccountOrderQty(qty);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Selecting all the text on focus means the next keystroke replaces the quantity instead
        /// of appending to it. Marking the event handled keeps later handlers from changing the
        /// selection.
        /// </summary>
        private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_qty.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Every edit of the main quantity box is turned into a valid order quantity and pushed to
        /// the view model, the button caption and the group sub-accounts.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int num;
                if (!int.TryParse(textBox_qty.Text, out num)) num = 0;

                // Empty or non-numeric text becomes 1, and the value is kept between 1 and
                // 99999999. For example, "0" gives 1 and "123456789" gives 99999999.
                if (num < 1) num = 1;
                //elect the smaller of the two values
                if (num > 99999999) num = 99999999;
                //select the greater of the two values
                if (num < 1) num = 1;

                viewModel.btn_ShowQty = num.ToString();
                viewModel.NumberSetterControlViewModel.CurrentNumber = num;
                // When the caret has been left at position 0, it is moved to the end so that
                // further typing appends.
                if (textBox_qty.CaretIndex == 0) textBox_qty.CaretIndex = textBox_qty.Text.Length;
                // Passing -1 tells UpdateGroupAccountOrderQty that the value comes from the text
                // box and not from a preset button.
                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The first click only focuses the box and selects its text. Once the box already has
        /// focus, each left click adds IncrementQty.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //如果是TextBox是在Focus的狀態就選左鍵增
                if (textBox_qty.IsFocused)
                {
                    SetQty(0);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // Handled is set outside the try, so the default click handling, such as placing the
            // caret, is suppressed even when an exception was logged.
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the left-click handler: a right click on an already focused box subtracts
        /// IncrementQty, and any other right click only focuses the box.
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //如果是TextBox是在Focus的狀態就選右鍵減
                if (textBox_qty.IsFocused)
                {
                    SetQty(1);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// 透過0-左鍵加、1-右鍵減的方式來設定數量值
        /// </summary>
        /// <param name="direction"></param>
        private void SetQty(int direction)
        {
            try
            {
                int num;
                // Direction 0 adds IncrementQty and any other value subtracts it. For example,
                // with IncrementQty 5 and text "3", a decrement gives -2, which is raised to 1.
                // Only the lower bound is applied here.
                if (!int.TryParse(textBox_qty.Text, out num)) num = 0;

                if (direction == 0)
                {
                    num += IncrementQty;
                }
                else
                {
                    num -= IncrementQty;
                }

                //select the greater of the two values
                if (num < 1) num = 1;

                viewModel.NumberSetterControlViewModel.CurrentNumber = num;

                // The new number goes to the view model instead of to the text box, and -1 marks
                // it as a typed or stepped value for the group quantity update.
                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void spinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Spinner up counts as a left click and down as a right click, so both paths share
                // SetQty's floor of 1.
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    SetQty(0);
                }
                else
                {
                    SetQty(1);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The try only covers queueing the delegate. ChangeSize runs later at ContextIdle,
                // after layout, and any exception it throws is raised outside this handler.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    ChangeSize();
                }));
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        private void ChangeWindowTitle(string title = null)
        {
            // Dispatcher.Invoke blocks the caller until the delegate has run at ContextIdle. The
            // title is therefore already set when the method returns, but the call waits behind
            // pending layout work.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(title))
                {
                    if (m_symbolInfoBase == null)
                    {
                        this.Tag = NoSymbolString;
                        this_tag = this.Tag.ToString();
                    }
                    else
                    {
                        // The fallback order is: an explicit title, then the symbol's Name, then
                        // the Symbol code, then NoSymbolString. this_tag always mirrors Tag as a
                        // string.
                        this.Tag = string.IsNullOrEmpty(m_symbolInfoBase.Name) ? string.IsNullOrEmpty(Symbol) ? NoSymbolString : Symbol : m_symbolInfoBase.Name;
                        this_tag = this.Tag.ToString();
                    }
                }
                else
                {
                    this.Tag = title;
                    this_tag = this.Tag.ToString();
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Lists the section names of an INI file through the Win32 GetPrivateProfileString call.
        /// With a null section and key, that call returns the names separated by '\0'. A return
        /// value of 0 means there are no sections or the file could not be read, and null is
        /// returned.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                int count = GetPrivateProfileString(null, null, "", chars, capacity, filePath);

                if (count == 0)
                {
                    return null;
                }
                // When the buffer is too small, the API returns capacity minus 2. Any smaller
                // count means the whole list fit, and it is split on the separators.
                if (count < capacity - 2)
                {
                    string s = new string(chars, 0, count);
                    return s.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                // capacity is a shared static field, so the doubled size stays in place for every
                // later read in the process.
                capacity *= 2;
            }
        }

        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            // Reads one value into a buffer of the current shared capacity. Unlike the list
            // readers, this does not grow the buffer, so longer values are cut to fit.
            StringBuilder sb = new StringBuilder(capacity);
            GetPrivateProfileString(section, key, defaultValue, sb, sb.Capacity, filePath);
            return sb.ToString();
        }

        /// <summary>
        /// Same growing-buffer loop as ReadSections, but with a null key it lists the key names of
        /// one section.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                int count = GetPrivateProfileString(section, null, "", chars, capacity, filePath);
                if (count == 0)
                    return null;
                if (count < capacity - 2)
                {
                    string s = new string(chars, 0, count);
                    return s.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                capacity *= 2;
            }
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            PART_NumberSetterControlPopup.IsOpen = !PART_NumberSetterControlPopup.IsOpen;
        }

        private void PART_NumberSetterControl_Closed(NumberSetterControl numberSetter)
        {
            PART_NumberSetterControlPopup.IsOpen = false;
        }

        /// <summary>
        /// isDisposed makes a second call return at once. The five group names unregistered here
        /// are the same ones OnFrameworkMessageEx dispatches on.
        /// </summary>
        public override void Dispose()
        {
            if (isDisposed)
                return;
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBoxLite_ColumnVisible");
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBoxLite_ColumnOrder");
            I4Framework.Func.UnRegisterMessage(this, "CheckTradeCostResult");
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBoxLite_SyncOrderQty");
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBoxLite_ChangeShowOrderConfirmWindow");
            UnSubscriptionEvent();
            isDisposed = true;

            DoUnSubSymbol(Symbol);

            // The view-model and order-service handlers are detached so that they cannot reach a
            // disposed box.
            this.viewModel.NumberSetterControlViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            FlashOrderBoxModule.OrderService.OnPosition -= OnPositionTrack;//部位資訊
            if (changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            }
            // The column-width timers are disposed after the base teardown, and only if they were
            // created.
            base.Dispose();

            if (setColumnWidthTimer_position != null)
            {
                setColumnWidthTimer_position.Dispose();
            }
            if (setColumnWidthTimer_quote != null)
            {
                setColumnWidthTimer_quote.Dispose();
            }
        }

        /// <summary>
        /// Dispatches framework messages by group name. Each branch is independent, and any
        /// failure, such as malformed message data, is logged and not rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "FlashOrderBoxLite_ColumnVisible")
                {
                    ChangeGridVisibleByRecord();
                }
                else if (Group.ToString() == "FlashOrderBoxLite_ColumnOrder")
                {
                    RestoreColumnSetting();
                }
                else if (Group.ToString() == "CheckTradeCostResult")
                {
                    // MsgData is expected as "username,result", with at least two comma-separated
                    // fields.
                    string[] msgs = MsgData.ToString().Split(',');
                    string username = msgs[0];
                    string result = msgs[1];

                    // Only a reply whose username has a pending timer is handled. The timer is
                    // stopped and removed first, so a duplicate or late reply finds no entry and
                    // returns without touching the UI or the result.
                    if (dict_timer.TryGetValue(username, out var timer))
                    {
                        if (timer != null)
                            timer.Dispose();

                        dict_timer.TryRemove(username, out var cTimer);
                    }
                    else
                        return;

                    // The loading overlay is hidden directly, while re-enabling the control is
                    // queued on the dispatcher.
                    viewModel.LoadingVisibility = Visibility.Collapsed;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        this.IsEnabled = true;
                    }));

                    // A result of "2" asks the user through a modal dialog, and only an OK sets
                    // checkTradeCostResult to true. Any other result value counts as true without
                    // asking.
                    if (result=="2")
                    {
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("FlashOrderBox.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？").ToString();
                        dialog.Owner = Window.GetWindow(this);
                        dialog.ShowDialog();
                        if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
                        {
                            checkTradeCostResult = true;
                        }
                        else
                            checkTradeCostResult = false;
                    }
                    else
                    {
                        checkTradeCostResult = true;
                    }

                    // Done is set only after checkTradeCostResult has been written, so whatever
                    // waits on Done reads the final choice.
                    Done.Set();

                }
                else if (Group.ToString() == "FlashOrderBoxLite_SyncOrderQty")
                {
                    if (m_tradingAccount == null)
                        return;
                    if (m_symbolInfoBase == null)
                        return;
                    // Per-sub-account quantities apply only to group accounts that order for each
                    // sub-account separately. Matching entries in accountDatas get their quantity
                    // and enable flag from the parsed dictionaries, keyed "Broker-Account".
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Group && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.EachSubAcct)
                    {
                        if (ParseSyncOrderQtyData() == true)
                        {
                            foreach (var data in accountDatas)
                            {
                                if (dict_subAcc_qty.TryGetValue(data.BrokerID + "-" + data.Account, out var _qty))
                                {
                                    data.QtyOrMultiplier = _qty;
                                }
                                if (dict_subAcc_enable.TryGetValue(data.BrokerID + "-" + data.Account, out var _enable))
                                {
                                    data.Enable = _enable;
                                }
                            }
                        }
                    }
                }
                else if (Group.ToString() == "FlashOrderBoxLite_ChangeShowOrderConfirmWindow")
                {
                    // Rereads the same setting used in UserControl_Loaded, so a change made
                    // elsewhere reaches this box's menu item without reloading it.
                    var str_showOrderConfirm = Util.ReadString(user_setting_section, "ShowOrderConfirmWindow", "0", user_setting_file, "utf-8", 1024);
                    if (str_showOrderConfirm == "1")
                    {
                        item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        item_showOrderConfirm.IsChecked = false;
                    }
                }
            }
            catch (Exception obj)
            {
                commonLogs.Error(this, obj);
            }
        }

        /// <summary>
        /// 解析全域跨帐户是否联动
        /// </summary>
        private bool ParseSyncOrderQtyData()
        {
            // Returns true only if at least one sub-account entry had an OrderQty that parses as
            // an integer. A missing account, a missing symbol, no stored data for the key, or a
            // different group account returns false.
            if (m_tradingAccount == null)
                return false;
            if (m_symbolInfoBase == null)
                return false;
            var flag = false;
            string[] prods = m_symbolInfoBase.Symbol.Split('.');
            // The key is built from the first four dot-separated parts of the symbol, so the
            // symbol must have at least four parts.
            string keyId = prods[0] + "." + prods[1] + "." + prods[2] + "." + prods[3];
            var adj_setting = TCoreAPI.Util.GetInstrumentInfo(m_symbolInfoBase.Symbol).SetPRIADJ;
            if (!string.IsNullOrEmpty(adj_setting))
            {
                // If the instrument's SetPRIADJ text ends the fourth part, it is removed. For
                // example, "A.B.C.D1X" with "X" becomes "A.B.C.D1", so both symbol forms share one
                // stored entry.
                if (prods[3].EndsWith(adj_setting))
                {
                    keyId = prods[0] + "." + prods[1] + "." + prods[2] + "." + prods[3].Substring(0, prods[3].Length - adj_setting.Length);
                }
            }
            if (dict_SyncOrderQtyData.TryGetValue(keyId, out var str_json))
            {
                var jArr = JsonConvert.DeserializeObject(str_json) as JArray;
                if (jArr != null)
                {
                    foreach (JObject jo in jArr)
                    {
                        // An element that carries both GroupAccount and Symbol records the group's
                        // "Broker-Account" in m_groupBrokerAcc. If that differs from this box's
                        // account, parsing stops with false, but entries read from earlier
                        // elements stay in the dictionaries.
                        if (jo["GroupAccount"] != null && jo["Symbol"] != null)
                        {
                            m_groupBrokerAcc = jo["GroupAccount"].ToString();
                            if (m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId != m_groupBrokerAcc)
                                return false;
                        }
                        else if (jo["BrokerAccount"] != null)
                        {
                            // Entries are keyed by the BrokerAccount text, so a later element for
                            // the same sub-account overwrites an earlier one. Enable is cast
                            // straight to bool.
                            if (jo["OrderQty"] != null && int.TryParse(jo["OrderQty"].ToString(), out var qty))
                            {
                                flag = true;
                                dict_subAcc_qty[jo["BrokerAccount"].ToString()] = qty;
                            }
                            if (jo["Enable"] != null)
                            {
                                dict_subAcc_enable[jo["BrokerAccount"].ToString()] = (bool)jo["Enable"];
                            }
                        }
                    }
                }
            }
            return flag;
        }

    }
}
