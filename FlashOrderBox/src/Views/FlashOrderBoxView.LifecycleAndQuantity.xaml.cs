/*
 * Keeps a flash order box view in step with trading data and user input. Position updates are
 * copied into SelectedAccount, and the view model's close-net, lock-net, flat and reverse flags
 * are then set from them. ReLoadMargin clears dict_acc_ExcessEquity and sends margin queries. The
 * replies arrive in TradeAPI_OnBalanceMargin, which fills that cache for group accounts or formats
 * the value directly for a single account. UserControl_Loaded reads settings and applies the
 * symbol on a background task. The quantity handlers keep
 * NumberSetterControlViewModel.CurrentNumber within range, and OnFrameworkMessageEx handles the
 * seven message groups that Dispose unregisters, including the trade-cost reply that sets Done.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using FlashOrderBox;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using I4Framework;
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Copies every position figure into SelectedAccount, then decides which position actions
        /// are enabled. Example: long 3 and short 1 enables close-net, lock-net, flat and reverse.
        /// Long 2 and short 2 enables only flat. For a symbol starting with "TC.S.", reverse,
        /// close-net and lock-net are off whenever any position exists.
        /// </summary>
        private void HandlerPosition(Puzzle.Predefine.Domains.Services.Order.Position position)
        {
            #region position信息
            SelectedAccount.ShortAvgPrice = position.ShortAvgPrice;
            SelectedAccount.ShortAvgPriceString = position.ShortAvgPriceString;
            SelectedAccount.LongAvgPrice = position.LongAvgPrice;
            SelectedAccount.LongAvgPriceString = position.LongAvgPriceString;
            SelectedAccount.OpenPrice = position.OpenPrice;
            SelectedAccount.OpenPriceString = position.OpenPriceString;
            SelectedAccount.ShortQty = position.SumShortQty;
            SelectedAccount.LongQty = position.SumLongQty;
            //trade
            SelectedAccount.LongFloatProfitByTrade = position.LongFloatProfitByTrade;
            SelectedAccount.ShortFloatProfitByTrade = position.ShortFloatProfitByTrade;
            SelectedAccount.FloatProfitByTrade = position.FloatProfitByTrade;

            //date
            SelectedAccount.LongFloatProfitByDate = position.LongFloatProfitByDate;
            SelectedAccount.ShortFloatProfitByDate = position.ShortFloatProfitByDate;
            SelectedAccount.FloatProfitByDate = position.FloatProfitByDate;
            SelectedAccount.TodayProfit = position.TodayProfit;
            SelectedAccount.TodayBuyQty = position.TodayBuyQty;
            SelectedAccount.TodaySellQty = position.TodaySellQty;

            //trade
            SelectedAccount.TodayProfitString = position.TodayProfitString;
            SelectedAccount.LongFloatProfitByTradeString = position.LongFloatProfitByTradeString;
            SelectedAccount.ShortFloatProfitByTradeString = position.ShortFloatProfitByTradeString;
            SelectedAccount.FloatProfitByTradeString = position.FloatProfitByTradeString;
            //date
            SelectedAccount.LongFloatProfitByDateString = position.LongFloatProfitByDateString;
            SelectedAccount.ShortFloatProfitByDateString = position.ShortFloatProfitByDateString;
            SelectedAccount.FloatProfitByDateString = position.FloatProfitByDateString;

            // The same Quantity value feeds both the number setter's PositionQty and
            // SelectedAccount.SumQty.
            viewModel.NumberSetterControlViewModel.PositionQty = position.Quantity;
            SelectedAccount.SumQty = position.Quantity;
            SelectedAccount.SumAvgPriceString = position.AveragePriceString;

            #endregion
            #region 是否有仓位锁反 领券等
            // Runs after all position fields above have been written to SelectedAccount and before
            // the enable flags below change.
            CheckMarginInfoVisible();
            if (SelectedAccount.LongQty > 0 || SelectedAccount.ShortQty > 0)
            {
                // Netting needs unequal legs. With equal long and short quantities, such as 2 and
                // 2, close-net and lock-net are both disabled.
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
                // This branch runs after the net flags were set above, so for "TC.S." symbols it
                // overrides them whatever the long and short balance is.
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
                // No quantity on either side, so all four position actions are switched off.
                viewModel.EnableCloseNet = false;
                viewModel.EnableLockNet = false;
                viewModel.EnableFlat = false;
                viewModel.EnableReverse = false;
            }
            #endregion
        }

        /// <summary>
        /// 重新获得资金账户
        /// </summary>
        private void ReLoadMargin()
        {
            // Clears the cache first so the group total in TradeAPI_OnBalanceMargin is rebuilt
            // from zero as replies arrive. A group account sends one query per sub-account, and
            // each reply comes back separately through TradeAPI_OnBalanceMargin. Exceptions are
            // logged and not rethrown.
            try
            {
                dict_acc_ExcessEquity.Clear();
                if (m_tradingAccount != null)
                {
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.MutileAccount)
                    {
                        foreach (var sub in m_tradingAccount.SubAccounts)
                        {
                            TradeAPI.QueryMargin(sub.BrokerId, sub.AccountId, string.Empty);
                        }
                    }
                    else
                        TradeAPI.QueryMargin(m_tradingAccount.BrokerId, m_tradingAccount.AccountId, string.Empty);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// TradeAPI_OnBalanceMargin
        /// </summary>
        /// <param name="margin"></param>
        /// <param name="txid"></param>
        /// <param name="isLast"></param>
        private void TradeAPI_OnBalanceMargin(BalanceMargin margin, string txid, bool isLast)
        {
            // While the view is not ready, margin replies are dropped and the displayed
            // ExcessEquity keeps its previous value.
            if (isNotReady)
            {
                return;
            }
            // For a group account, each reply updates only its own sub-account's cache entry. The
            // displayed value is then the sum over all cached sub-accounts.
            if (m_tradingAccount.AccountGroupType == AccountGroupType.MutileAccount)
            {
                foreach (var item in m_tradingAccount.SubAccounts)
                {
                    if (item.BrokerId == margin.BrokerID && item.AccountId == margin.AccountID)
                    {
                        // Only base-currency replies (empty currency or "BaseCurrency") are
                        // stored. A reply in another currency, or one whose ExcessEquity does not
                        // parse, leaves the cached entry unchanged.
                        if (string.IsNullOrEmpty(margin.CurrencyToClient) || margin.CurrencyToClient == "BaseCurrency")
                        {
                            if (decimal.TryParse(margin.ExcessEquity, out decimal e))
                            {
                                // The key is "BrokerID-AccountID", for example "B1-A9". A repeated
                                // reply for the same sub-account overwrites its entry instead of
                                // adding to the total.
                                dict_acc_ExcessEquity[margin.BrokerID + "-" + margin.AccountID] = e;
                            }
                            break;
                        }
                    }
                }

                // Sums the cached sub-accounts. Example: 1200.25 and 800 give 2000.25, shown as
                // "2,000.25" with N2 or "2,000" with N0 (the separators follow the current
                // culture).
                decimal d = 0;
                foreach (var item in dict_acc_ExcessEquity.Keys.ToList())
                {
                    d += dict_acc_ExcessEquity[item];
                }

                // N2 is the default, and only a setting of "Integer" switches to whole numbers.
                // Any other setting keeps two decimals.
                var roundType = "N2";
                if (_gobalSetting != null)
                {
                    if (_gobalSetting.MarginIsIntegerType.ToString() == "Integer")
                        roundType = "N0";
                    else if (_gobalSetting.MarginIsIntegerType.ToString() == "N2")
                        roundType = "N2";
                }

                SelectedAccount.ExcessEquity = d.ToString(roundType);
            }
            else
            {
                // For a single account, replies for any other broker or account are ignored.
                if (margin.AccountID != m_tradingAccount.AccountId || margin.BrokerID != m_tradingAccount.BrokerId)
                {
                    return;
                }
                // Non-base-currency replies are ignored, the same rule as in the group path.
                if (!string.IsNullOrEmpty(margin.CurrencyToClient) && margin.CurrencyToClient != "BaseCurrency")
                {
                    return;
                }

                var roundType = "N2";
                if (_gobalSetting != null)
                {
                    if (_gobalSetting.MarginIsIntegerType.ToString() == "Integer")
                        roundType = "N0";
                    else if (_gobalSetting.MarginIsIntegerType.ToString() == "N2")
                        roundType = "N2";
                }

                // 設置 CurrentAccount 裏的 ExcessEquity 值
                var excessEquity = "";
                // Parsable values are reformatted with the chosen pattern. Unparsable text is
                // shown exactly as received.
                if (decimal.TryParse(margin.ExcessEquity, out decimal e1))
                {
                    excessEquity = e1.ToString(roundType);
                }
                else
                {
                    excessEquity = margin.ExcessEquity;
                }
                SelectedAccount.ExcessEquity = excessEquity;

                // TryExcessEquity is updated only on the single-account path. The group path sets
                // ExcessEquity alone.
                var tryExcessEquity = "";
                if (decimal.TryParse(margin.TryExcessEquity, out decimal e2))
                {
                    tryExcessEquity = e2.ToString(roundType);
                }
                else
                {
                    tryExcessEquity = margin.TryExcessEquity;
                }
                SelectedAccount.TryExcessEquity = tryExcessEquity;
                CheckMarginInfoVisible();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested and, if it is not an Image,
        /// searched fully before its next sibling. The first Image found is returned, or null if
        /// none exists.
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
                else
                {
                    var image = GetImageBtn(child);
                    if (image != null)
                    {
                        return image;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loaded can fire each time the control re-enters the visual tree. The null checks ensure
        /// the scroll handlers are attached once, and isFirstLoaded limits one-time setup. The
        /// settings are re-read on every load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the ScrollViewer is not found yet, the field stays null and the lookup is
                // retried on the next Loaded.
                if (scrollViewer_position == null)
                {
                    scrollViewer_position = GetScrollViewer(dataGrid_position);
                    if (scrollViewer_position != null)
                    {
                        scrollViewer_position.ScrollChanged += scrollViewer_position_ScrollChanged;
                        scrollViewer_position.SizeChanged += scrollViewer_position_SizeChanged;
                    }
                }

                if (scrollViewer_quote == null)
                {
                    scrollViewer_quote = GetScrollViewer(dataGrid_quote);
                    if (scrollViewer_quote != null)
                    {
                        scrollViewer_quote.ScrollChanged += scrollViewer_quote_ScrollChanged;
                        scrollViewer_quote.SizeChanged += scrollViewer_quote_SizeChanged;
                    }
                }

                // Spread and normal windows keep separate confirm-window keys in
                // user_setting_file. Only an exact "1" checks the menu item.
                if (IsSpread)
                {
                    // GobalSetting
                    var resultString = TCoreAPI.Util.ReadString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "0", user_setting_file);
                    if (resultString == "1")
                    {
                        item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        item_showOrderConfirm.IsChecked = false;
                    }
                }
                else
                {
                    #region GobalSetting
                    var resultString = TCoreAPI.Util.ReadString("FlashOrderBox", "ShowOrderConfirmWindow", "0", user_setting_file);
                    if (resultString == "1")
                    {
                        item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        item_showOrderConfirm.IsChecked = false;
                    }
                    #endregion
                }
                #region GobalSetting
                var resultString1 = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file);
                if (resultString1 == "1")
                {
                    item_ReplaceChangePriceToNewOrder.IsChecked = true;
                }
                else
                {
                    item_ReplaceChangePriceToNewOrder.IsChecked = false;
                }
                #endregion

                // Runs after both menu items have been set from the file.
                SetSettingItem();

                // Font sizing and ResetData run only on the first load, never on later reloads.
                if (!isFirstLoaded)
                {
                    isFirstLoaded = true;
                    SettingFontSize();

                    var imageButton = GetImageBtn(myDataGrid);
                    ResetData();
                }
                // Set here and cleared by UserControl_Unloaded.
                isLoaded = true;

                SendSetSyncSymbolMessageToSymbolSearch();

                // A local copy is taken so the background task and the dispatcher callbacks all
                // use the window captured at load time.
                var mdiWindow = this.mdiWindow;
                // Symbol application runs on a thread-pool thread, so Loaded returns before it
                // finishes. The spread notice is posted back to the Dispatcher to be sent.
                Task.Run(() =>
                {
                    #region Symbol
                    if (m_symbolInfoBase != null)
                    {
                        base.ApplySymbol(m_symbolInfoBase);
                    }
                    // A "TC.SP" symbol is loaded as a spread by SpreadGuid and then applied. With
                    // an empty SpreadGuid nothing is applied.
                    if (m_symbol.StartsWith("TC.SP"))
                    {
                        if (!string.IsNullOrEmpty(SpreadGuid))
                        {
                            LoadSpread(SpreadGuid);
                            ApplySpread(m_symbol);
                        }
                    }
                    else
                    {
                        // A pending symbol is applied once and then cleared, so a later load does
                        // not apply it again.
                        if (temp_symbolInfoBase != null)
                        {
                            ApplySymbol(temp_symbolInfoBase);
                            temp_symbolInfoBase = null;
                        }
                        else
                        {
                            // A spread window with no pending symbol announces a null SpreadGuid,
                            // both on the event platform and through the MDI window.
                            if (IsSpread)
                            {
                                #region Send
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    var notice = new SpreadApplyEventPlatformArgs(this, this.channel)
                                    {
                                        SpreadGuid = null
                                    };
                                    if (eventPlatform != null)
                                        eventPlatform.Publish(notice);

                                    if (mdiWindow != null)
                                    {
                                        mdiWindow.SendMessage(notice);
                                    }
                                }));
                                #endregion
                            }
                        }
                    }

                    #endregion
                });

                MenuItem_Click_1(null, null);
                // The group name is scoped to this window by its hash code. For example, a hash of
                // 12345 gives "ChangeSymbol_12345".
                if (m_symbolInfoBase != null && mdiWindow != null)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.CrossStructSymbol, m_symbolInfoBase, "ChangeSymbol_" + mdiWindow.GetHashCode().ToString());

                }
                // SetNoAccount(false) is queued only when the account is locked and no trading
                // account is set. Every other case queues SetNoAccount(true).
                if (viewModel.LockAccount && m_tradingAccount == null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        mdiWindow.SetNoAccount(false);
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        mdiWindow.SetNoAccount(true);
                    }));

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Only clears the flag. Scroll handlers and subscriptions stay attached for the next
        /// Loaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        /// <summary>
        /// 像SymbolSearch System组发消息，让他们设定当前窗口的Widget chained
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // Posted at ContextIdle, so SyncSymbol is read when the callback runs, not when this
            // method is called.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                var notice = new SetSyncSymbolEventPlatformArgs(this, this.channel)
                {
                    IsSync = SyncSymbol
                };
                if (eventPlatform != null)
                    eventPlatform.Publish(notice);

                if (mdiWindow != null)
                {
                    mdiWindow.SendMessage(notice);
                }
            }));
        }

        /// <summary>
        /// Normalizes button text to the current mode. Example: "+5" with isSet true gives "5", and
        /// "abc" with isSet false gives "+0".
        /// </summary>
        private string CheckNumberButtonContent(bool isSet, object obj)
        {
            return GetNumberString(GetNumber(obj), isSet);
        }

        /// <summary>
        /// Trims whitespace and then any leading or trailing '+' before parsing. Example: " +10 "
        /// gives 10. Null or unparsable input gives 0.
        /// </summary>
        private int GetNumber(object obj)
        {
            if (obj != null)
            {
                if (int.TryParse(obj.ToString().Trim().Trim('+'), out int result))
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Add mode shows a leading "+" and set mode shows the bare number. For example, 5 gives
        /// "+5" or "5".
        /// </summary>
        private string GetNumberString(int qty, bool isSet)
        {
            if (isSet)
            {
                return qty.ToString();
            }
            else
            {
                return "+" + qty.ToString();
            }
        }

        /// <summary>
        /// textBox_qty_LostKeyboardFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Tags "1" to "6" map in order to the six preset buttons btn_1 through btn_100. Unparsable
        /// text or an unknown tag leaves the buttons unchanged, but the editor is still hidden. A
        /// missing sender or Tag throws, and the exception is logged.
        /// </summary>
        private void textBox_qty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var tb = sender as TextBox;
                if (int.TryParse(tb.Text, out int result))
                {
                    // The mode is read at commit time, so the new preset text matches the number
                    // setter's current mode.
                    bool isSet = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                    switch (tb.Tag.ToString())
                    {
                        case "1":
                            btn_1.Content = GetNumberString(result, isSet);
                            break;
                        case "2":
                            btn_5.Content = GetNumberString(result, isSet);
                            break;
                        case "3":
                            btn_10.Content = GetNumberString(result, isSet);
                            break;
                        case "4":
                            btn_20.Content = GetNumberString(result, isSet);
                            break;
                        case "5":
                            btn_50.Content = GetNumberString(result, isSet);
                            break;
                        case "6":
                            btn_100.Content = GetNumberString(result, isSet);
                            break;
                    }
                }
                tb.Visibility = Visibility.Collapsed;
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
                // Enter writes the bare number with no "+" prefix, whatever the current mode is,
                // unlike the LostFocus path.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    var tb = sender as TextBox;
                    var result = 0;
                    if (int.TryParse(tb.Text, out result))
                    {
                        switch (tb.Tag.ToString())
                        {
                            case "1":
                                btn_1.Content = result.ToString();
                                break;
                            case "2":
                                btn_5.Content = result.ToString();
                                break;
                            case "3":
                                btn_10.Content = result.ToString();
                                break;
                            case "4":
                                btn_20.Content = result.ToString();
                                break;
                            case "5":
                                btn_50.Content = result.ToString();
                                break;
                            case "6":
                                btn_100.Content = result.ToString();
                                break;
                        }
                    }
                    tb.Visibility = Visibility.Collapsed;
                }
                else if (e.Key == Key.Escape)
                {
                    var tb = sender as TextBox;
                    var result = 0;
                    if (int.TryParse(tb.Text, out result))
                    {
                        switch (tb.Tag.ToString())
                        {
                            case "1":
                                tb.Text = btn_1.Content.ToString();
                                break;
                            case "2":
                                btn_5.Content = result.ToString();
                                break;
                            case "3":
                                btn_10.Content = result.ToString();
                                break;
                            case "4":
                                btn_20.Content = result.ToString();
                                break;
                            case "5":
                                btn_50.Content = result.ToString();
                                break;
                            case "6":
                                btn_100.Content = result.ToString();
                                break;
                        }
                    }
                    tb.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handled on preview, before any click handling. In Add mode the preset is added to the
        /// box value: box "3" and button "+5" give 8. In Set mode, or with unparsable box text, the
        /// result is just 5. UpdateGroupAccountOrderQty receives the preset value, not the sum.
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var b = sender as Button;
                int num = GetNumber(b.Content);
                int result;
                if (viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Add
                    && int.TryParse(textBox_qty.Text, out result))
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = result + num;
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = num;
                }

                UpdateGroupAccountOrderQty(num);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Selecting everything on focus makes typing replace the quantity instead of appending to
        /// it.
        /// </summary>
        private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_qty.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Clamps the typed value to the range 1 to 99999999 before it reaches the view model.
        /// Empty text, "0" or text that does not parse (such as "99999999999", which overflows int)
        /// becomes 1, and "123456789" becomes 99999999. The text box itself is not rewritten here.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int r = 0;
                int.TryParse(textBox_qty.Text, out r);
                if (r < 1)
                {
                    r = 1;
                }

                if (r >= 99999999)
                {
                    r = 99999999;
                }

                if (r < 1)
                {
                    r = 1;
                }

                viewModel.btn_ShowQty = r.ToString();
                viewModel.NumberSetterControlViewModel.CurrentNumber = r;

                // A caret at position 0 is moved to the end, so further typing appends digits.
                if (textBox_qty.CaretIndex == 0)
                {
                    textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }

                // Passes -1, unlike the preset-button path, which passes the preset value.
                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The first left click only focuses and selects. Once focused, each left click adds
        /// IncrementQty. The event is marked handled even after an exception, so default mouse
        /// handling is always suppressed.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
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
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the left-click handler, but each right click on a focused box subtracts
        /// IncrementQty.
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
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
        /// Direction 0 adds IncrementQty and any other value subtracts it. There is a floor of 1
        /// but no upper cap here. Example: text "2", increment 5, decrease gives -3, which becomes
        /// 1.
        /// </summary>
        private void SetQty(int direction)
        {
            try
            {
                int r = 0;
                int.TryParse(textBox_qty.Text, out r);
                if (direction == 0)
                {
                    r += this.IncrementQty;
                }
                else
                {
                    r -= this.IncrementQty;
                }

                if (r < 1)
                {
                    r = 1;
                }

                viewModel.NumberSetterControlViewModel.CurrentNumber = r;

                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Spinner increase maps to SetQty(0) and any other direction to SetQty(1).
        /// </summary>
        private void spinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (e.Direction == SpinDirection.Increase)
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

        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Queued at ContextIdle, so ChangeSize runs after pending higher-priority layout
                // and render work for the new size.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    ChangeSize();
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更改窗体标题
        /// </summary>
        /// <param name="title"></param>
        private void ChangeWindowTitle(string title = null)
        {
            // With no title, a spread window keeps its current Tag. Other windows fall back from
            // the symbol's Name to Symbol to NoSymbolString. An explicit title is also copied to
            // spreadFlashOrderBoxView when present, and this_tag always mirrors Tag as a string.
            this.Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrEmpty(title))
                {
                    if (!IsSpread)
                    {
                        if (m_symbolInfoBase == null)
                        {
                            this.Tag = NoSymbolString;
                            this_tag = this.Tag.ToString();
                        }
                        else
                        {
                            this.Tag = string.IsNullOrEmpty(m_symbolInfoBase.Name) ? (string.IsNullOrEmpty(Symbol) ? NoSymbolString : Symbol) : m_symbolInfoBase.Name;
                            this_tag = this.Tag.ToString();
                        }
                    }
                }
                else
                {
                    this.Tag = title;
                    this_tag = this.Tag.ToString();
                    if (spreadFlashOrderBoxView != null)
                    {
                        spreadFlashOrderBoxView.Tag = title;
                    }
                }
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Calling GetPrivateProfileString with a null section returns all section names separated
        /// by '\0'. A return of capacity - 2 means the buffer was too small, so capacity doubles
        /// and the call is retried. Example: 512 returns 510, so the retry uses 1024. The larger
        /// capacity stays in the static field for later calls. Returns null when no sections are
        /// read.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                var chars = new char[capacity];
                int returnSize = GetPrivateProfileString(null, null, "", chars, capacity, filePath);
                if (returnSize == 0)
                {
                    return null;
                }
                else if (returnSize < capacity - 2)
                {
                    var s = new string(chars, 0, returnSize);
                    // new char[1] holds a single '\0', so this splits on the separators, and the
                    // empty entries from the terminator are dropped.
                    return s.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    capacity *= 2;
                }
            }
        }

        /// <summary>
        /// A single call with no retry, so a value longer than capacity - 1 characters comes back
        /// truncated. When the key is missing, defaultValue is returned.
        /// </summary>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            var s = new StringBuilder(capacity);
            GetPrivateProfileString(section, key, defaultValue, s, s.Capacity, filePath);
            return s.ToString();
        }

        /// <summary>
        /// Same grow-and-retry loop as ReadSections, but a null key lists the key names of one
        /// section.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                var chars = new char[capacity];
                int returnSize = GetPrivateProfileString(section, null, "", chars, capacity, filePath);
                if (returnSize == 0)
                {
                    return null;
                }
                else if (returnSize < capacity - 2)
                {
                    var s = new string(chars, 0, returnSize);
                    return s.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    capacity *= 2;
                }
            }
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the quantity popup open or closed. PART_NumberSetterControl_Closed always
            // closes it.
            PART_NumberSetterControlPopup.IsOpen = !PART_NumberSetterControlPopup.IsOpen;
        }

        private void PART_NumberSetterControl_Closed(NumberSetterControl numberSetter)
        {
            PART_NumberSetterControlPopup.IsOpen = false;
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public override void Dispose()
        {
            // Repeated calls return early. The flag is set after message groups and events are
            // released, but before the symbol is unsubscribed and the timers are disposed.
            if (isDisposed)
            {
                return;
            }
            // These seven groups are the same ones dispatched in OnFrameworkMessageEx, so after
            // this no further framework messages are handled.
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBox_ColumnVisible");
            I4Framework.Func.UnRegisterMessage(this, "FlashOrderBox_ColumnOrder");
            Func.UnRegisterMessage(this, "CheckTradeCostResult");
            Func.UnRegisterMessage(this, "FlashOrderBox_SyncOrderQty");
            Func.UnRegisterMessage(this, "FlashOrderBox_ChangeSpreadShowOrderConfirmWindow");
            Func.UnRegisterMessage(this, "FlashOrderBox_ChangeShowOrderConfirmWindow");
            Func.UnRegisterMessage(this, "FlashOrderBox_ReplaceChangePriceToNewOrder");

            UnSubscriptionEvent();

            isDisposed = true;

            DoUnSubSymbol(this.Symbol);
            // Detaches the number setter and position-tracking handlers so they no longer call
            // into this view after disposal.
            viewModel.NumberSetterControlViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            FlashOrderBoxModule.OrderService.OnPosition -= OnPositionTrack;
            if (changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            }
            base.Dispose();
            // The column-width timers are disposed after base.Dispose, each only if it was
            // created.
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
        /// Dispatches on the Group string. Unknown groups are ignored, and any exception, including
        /// a null Group, is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "FlashOrderBox_ColumnVisible")
                {
                    this.ChangeGridVisibleByRecord();
                }
                else if (Group.ToString() == "FlashOrderBox_ColumnOrder")
                {
                    this.RestoreColumnSetting();
                }
                else if (Group.ToString() == "CheckTradeCostResult")//新增交易成本检查返回消息
                {
                    // MsgData is "key,result". For example "abc,2" gives key "abc" and result "2".
                    // A message with no comma throws, and the exception is logged before Done is
                    // set.
                    string[] split = MsgData.ToString().Split(',');
                    string key = split[0];
                    string result = split[1];
                    // Only a key with a pending timer entry proceeds. The entry is disposed and
                    // removed, so a second reply for the same key returns early.
                    if (dict_timer.TryGetValue(key, out Timer ti))
                    {
                        if (ti != null)
                        {
                            ti.Dispose();
                        }
                        dict_timer.TryRemove(key, out Timer temp);
                    }
                    else
                    {
                        return;
                    }
                    viewModel.LoadingVisibility = Visibility.Collapsed;
                    // Re-enables the control on the Dispatcher, undoing the disable that blocks
                    // lightning-key orders while the check is pending.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        this.IsEnabled = true;//预防闪电键在出现消息返回前选择其他账户触发买卖
                    }));
                    // Result "2" asks the user whether to continue. A Yes sets
                    // checkTradeCostResult to true and any other answer sets it to false. Any
                    // other result proceeds without asking.
                    if (result == "2")
                    {
                        // ShowDialog blocks this handler until the user answers. The owner is the
                        // window hosting this view.
                        TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                        dw.txtBlock1.Text = I4Framework.Func.GetResource("FlashOrderBox.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？").ToString();
                        dw.Owner = Window.GetWindow(this);
                        dw.ShowDialog();
                        if (dw.DialogResult != null && dw.DialogResult == true)
                        {
                            checkTradeCostResult = true;
                        }
                        else
                        {
                            checkTradeCostResult = false;
                        }
                    }
                    else
                    {
                        checkTradeCostResult = true;
                    }
                    // Signalled only after checkTradeCostResult has been written, so whatever
                    // waits on Done reads the final decision.
                    Done.Set();
                }
                else if (Group.ToString() == "FlashOrderBox_SyncOrderQty")//价位列表的快速分账户设定
                {
                    // Applies only to group accounts with proportional configuration, and only
                    // when both an account and a symbol are set.
                    if (m_tradingAccount == null)
                    {
                        return;
                    }
                    if (m_symbolInfoBase == null)
                    {
                        return;
                    }
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.MutileAccount && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.ProportallyConfigured)
                    {
                        // After a successful parse, each row takes its quantity and enable flag by
                        // "BrokerID-Account" key. Rows with no matching entry keep their current
                        // values.
                        if (ParseSyncOrderQtyData())
                        {
                            foreach (var item in accountDatas)
                            {
                                if (dict_subAcc_qty.TryGetValue(item.BrokerID + "-" + item.Account, out int qty))
                                {
                                    item.QtyOrMultiplier = qty;
                                }
                                if (dict_subAcc_enable.TryGetValue(item.BrokerID + "-" + item.Account, out bool enable))
                                {
                                    item.Enable = enable;
                                }
                            }
                        }
                    }
                }
                else if (Group.ToString() == "FlashOrderBox_ChangeSpreadShowOrderConfirmWindow")//价差UI变化，修改"是否下单前弹窗确认"选项的设定
                {
                    // Re-reads the spread key. Only spread windows react, and normal windows
                    // handle the separate group below.
                    if (IsSpread)
                    {
                        // GobalSetting
                        var resultString = TCoreAPI.Util.ReadString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "0", user_setting_file);
                        if (resultString == "1")
                        {
                            item_showOrderConfirm.IsChecked = true;
                        }
                        else
                        {
                            item_showOrderConfirm.IsChecked = false;
                        }
                    }
                }
                else if (Group.ToString() == "FlashOrderBox_ChangeShowOrderConfirmWindow")//普通UI变化，修改"是否下单前弹窗确认"选项的设定
                {
                    if (!IsSpread)
                    {
                        #region GobalSetting
                        var resultString = TCoreAPI.Util.ReadString("FlashOrderBox", "ShowOrderConfirmWindow", "0", user_setting_file);
                        if (resultString == "1")
                        {
                            item_showOrderConfirm.IsChecked = true;
                        }
                        else
                        {
                            item_showOrderConfirm.IsChecked = false;
                        }
                        #endregion
                    }
                }
                else if (Group.ToString() == "FlashOrderBox_ReplaceChangePriceToNewOrder")
                {
                    #region GobalSetting
                    // Re-reads the setting. Each quote row then refreshes its cursor and raises a
                    // change for EnableDragChangePrice so its bindings re-evaluate.
                    var resultString1 = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file);
                    if (resultString1 == "1")
                    {
                        item_ReplaceChangePriceToNewOrder.IsChecked = true;
                    }
                    else
                    {
                        item_ReplaceChangePriceToNewOrder.IsChecked = false;
                    }
                    #endregion
                    foreach (var item in QuoteDataGridItemsSource)
                    {
                        item.SetChangePriceCursor();
                        item.DoNotify("EnableDragChangePrice");
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}
