/*
 * Handles switching the trading account, cancelling orders by side, a trade-cost timeout prompt,
 * order copies, and event wiring for the flash order box view. AcceptTradingAccount clears the
 * view's account state on the UI thread and copies the new account into SelectedAccount. For
 * account groups it also lays out the quantity grids and builds one AccountData row per
 * sub-account; it then reloads order types, time-in-force, positions, reports and margin.
 * OnAccountUpdate re-runs that path for group accounts, and the cancel buttons all go through
 * CancelOrder with a side code. SubscriptionEvent attaches every quote, trade, position and
 * control handler the view relies on.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using FlashOrderBox.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using TCoreAPI;
using I4Framework;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using Puzzle.Interfaces.Infrastructure;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Clears uid only when ATM_Strategy is non-empty; when it is null or empty, uid keeps its
        /// current value.
        /// </summary>
        private void ClearATMStrategyUID()
        {
            if (!string.IsNullOrEmpty(ATM_Strategy))
            {
                uid = "";
            }
        }

        /// <summary>
        /// Timer callback: the state object's string form is the key under which the firing timer
        /// was stored in dict_timer. The callback removes that timer, then asks the user on the UI
        /// thread whether to keep ordering. The answer goes into checkTradeCostResult before Done
        /// is set, so anything waiting on Done reads the user's choice.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                viewModel.LoadingVisibility = Visibility.Collapsed;
                string timeInterval = state.ToString();
                System.Threading.Timer timer_old;
                // Disposing and removing the timer stops it from firing again and leaves no entry
                // for this interval key; a missing key skips both steps.
                if (dict_timer.TryGetValue(timeInterval, out timer_old))
                {
                    if (timer_old != null)
                    {
                        timer_old.Dispose();
                    }
                    System.Threading.Timer timer_remove;
                    dict_timer.TryRemove(timeInterval, out timer_remove);
                }
                // System.Threading.Timer callbacks run on a thread-pool thread, so the modal
                // dialog and the IsEnabled change are posted to the view's dispatcher.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    IsEnabled = true;
                    var checkTradeCost_win = new TCoreAPI.DialogWindow(false);
                    checkTradeCost_win.txtBlock1.Text = Func.GetResource("FlashOrderBox.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString();
                    checkTradeCost_win.Owner = Window.GetWindow(this);
                    checkTradeCost_win.ShowDialog();
                    // DialogResult is nullable; closing the dialog without a choice leaves it
                    // null, which counts the same as declining.
                    if (checkTradeCost_win.DialogResult.HasValue && checkTradeCost_win.DialogResult.Value)
                    {
                        checkTradeCostResult = true;
                    }
                    else
                    {
                        checkTradeCostResult = false;
                    }
                    Done.Set();
                }));
            }
            catch (Exception ex)
            {
                // This catch covers only the work done before BeginInvoke returns; the posted
                // dialog delegate runs later on the UI thread, outside this try.
                Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a new OrderData from the properties listed here, one by one; any OrderData
        /// property not named keeps its default in the copy.
        /// </summary>
        private OrderData CopyOrderData(OrderData od)
        {
            return new Puzzle.Predefine.Domains.Services.Order.OrderData
            {
                AccountId = od.AccountId,
                AutoAdditional = od.AutoAdditional,
                Breakeven = od.Breakeven,
                BreakevenOffset = od.BreakevenOffset,
                BrokerId = od.BrokerId,
                BSType = od.BSType,
                ByTickSize = od.ByTickSize,
                DiscloseQty = od.DiscloseQty,
                DisplayPrice = od.DisplayPrice,
                Exchange = od.Exchange,
                ExtCommands = od.ExtCommands,
                GroupID = od.GroupID,
                GroupType = od.GroupType,
                Interval = od.Interval,
                LeftoverAction = od.LeftoverAction,
                OnErrorCallback = od.OnErrorCallback,
                OpenClose = od.OpenClose,
                OrderAction = od.OrderAction,
                OrderQty = od.OrderQty,
                OrderType = od.OrderType,
                Price = od.Price,
                ProtectMarket = od.ProtectMarket,
                SlicedType = od.SlicedType,
                StopLossPrice = od.StopLossPrice,
                StopPrice = od.StopPrice,
                Strategy = od.Strategy,
                SubAcctOrder = od.SubAcctOrder,
                Symbol = od.Symbol,
                SymbolType = od.SymbolType,
                Synthetic = od.Synthetic,
                TakeProfitPrice = od.TakeProfitPrice,
                TimeInForce = od.TimeInForce,
                TouchCondition = od.TouchCondition,
                TouchField = od.TouchField,
                TouchPrice = od.TouchPrice,
                TrailingAmount = od.TrailingAmount,
                TrailingField = od.TrailingField,
                TrailingType = od.TrailingType,
                UserKey1 = od.UserKey1,
                UserKey2 = od.UserKey2,
                UserKey3 = od.UserKey3,
                Variance = od.Variance,
                ChasePrice = od.ChasePrice,
            };
        }

        /// <summary>
        /// Builds a new SpreadOrderData property by property, including the five broker and five
        /// account slots A to E; properties not named keep their defaults.
        /// </summary>
        private SpreadOrderData CopySpreadOrderData(SpreadOrderData od)
        {
            SpreadOrderData order = new SpreadOrderData();
            order.AccountId = od.AccountId;
            order.BrokerId = od.BrokerId;
            order.BSType = od.BSType;
            order.ExtCommands = od.ExtCommands;
            order.OrderAction = od.OrderAction;
            order.OrderQty = od.OrderQty;
            order.Price = od.Price;
            order.Strategy = od.Strategy;
            order.Symbol = od.Symbol;
            order.UserKey1 = od.UserKey1;
            order.UserKey2 = od.UserKey2;
            order.UserKey3 = od.UserKey3;
            order.ChaseTimes = od.ChaseTimes;
            order.OrderQty = od.OrderQty;
            order.SpreadGuid = od.SpreadGuid;
            order.TakeProfit = od.TakeProfit;
            order.StartTime = od.StartTime;
            order.EndTime = od.EndTime;
            order.StopLoss = od.StopLoss;
            order.TrailingAmount = od.TrailingAmount;
            order.Consecutive = od.Consecutive;
            order.OCOsUpTicks = od.OCOsUpTicks;
            order.OCOsDownTicks = od.OCOsDownTicks;
            order.OCOsTime = od.OCOsTime;
            order.BrokerA = od.BrokerA;
            order.BrokerB = od.BrokerB;
            order.BrokerC = od.BrokerC;
            order.BrokerD = od.BrokerD;
            order.BrokerE = od.BrokerE;
            order.AccountA = od.AccountA;
            order.AccountB = od.AccountB;
            order.AccountC = od.AccountC;
            order.AccountD = od.AccountD;
            order.AccountE = od.AccountE;
            return order;
        }

        /// <summary>
        /// Switches the view to a new trading account. The UI-side reset and the account setup both
        /// run through Dispatcher.Invoke, which is synchronous, so they finish before the reload
        /// calls at the end. Those reload calls run on the calling thread.
        /// </summary>
        private void AcceptTradingAccount(TradingAccount tradingAccount)
        {
            try
            {
                // Marks the next position track as the first for this account.
                isFirstPositionTrack = true;

                // These four actions are turned off on every switch; nothing in this method turns
                // them back on.
                viewModel.EnableCloseNet = false;
                viewModel.EnableLockNet = false;
                viewModel.EnableFlat = false;
                viewModel.EnableReverse = false;

                #region === Init ===

                // Clears the old account's figures and spread totals before m_tradingAccount is
                // replaced, so no value from the previous account remains on screen.
                Dispatcher.Invoke(() =>
                {
                    SelectedAccount.AccountDataClear();
                    viewModel.SpreadQty = 0;
                    viewModel.SpreadSumLongQty = 0;
                    viewModel.SpreadSumShortQty = 0;
                    viewModel.SpreadPnl = "";
                    viewModel.SpreadPnl2 = "";

                    viewModel.SpreadQty_AllAccount = 0;
                    viewModel.SpreadPnl_AllAccount = "";
                    AddCalcSpreadPositionQtyQueue();
                });

                #endregion === Init ===

                // Stored even when null; a null account skips the setup block below, but the
                // reload calls after it still run.
                m_tradingAccount = tradingAccount;

                if (tradingAccount != null)
                {
                    commonLogs.Debug(this, $"[AcceptTradingAccount] BrokerId={tradingAccount.BrokerId} AccountId={tradingAccount.AccountId} OrderExchange={tradingAccount.OrderExchange}");

                    Dispatcher.Invoke(() =>
                    {
                        SelectedAccount.Account = tradingAccount.AccountId;
                        SelectedAccount.BrokerID = tradingAccount.BrokerId;
                        SelectedAccount.BrokerGroup = tradingAccount.BrokerGroup;
                        SelectedAccount.BrokerName = tradingAccount.BrokerName;
                        SelectedAccount.AccountDisplay = tradingAccount.DisplayName;
                        SelectedAccount.OrderExchange = tradingAccount.OrderExchange;
                        SelectedAccount.Symbol = Symbol;

                        viewModel.QtyVisibility = Visibility.Visible;
                        viewModel.SyncQtyVisibility = Visibility.Collapsed;
                        // With no symbol, the quantity box is only reset to IncrementQty. With a
                        // symbol, trade preferences and the order-type matrix are reloaded only
                        // when the broker or account differs from the last accepted one.
                        // Re-accepting the same account, as OnAccountUpdate does, skips the
                        // reload.
                        if (string.IsNullOrEmpty(Symbol))
                        {
                            viewModel.NumberSetterControlViewModel.CurrentNumber = IncrementQty;
                        }
                        else if (old_brokerID != tradingAccount.BrokerId || old_accountID != tradingAccount.AccountId)
                        {
                            var tradepreference = TCoreAPI.Util.GetTradePreferenceSetting(Symbol);
                            var position_effect = tradepreference.POSITION_EFFECT;
                            // POSITION_EFFECT "0" selects combobox index 1 and "1" selects index
                            // 0; any other value leaves the current selection.
                            if (position_effect == "0") combobox_PositionEffect.SelectedIndex = 1;
                            else if (position_effect == "1") combobox_PositionEffect.SelectedIndex = 0;

                            GetTradePreferenceSetting(Symbol);
                            // Called with true here on an account change; the unconditional call
                            // near the end of the method passes false.
                            GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, true);
                        }
                        // Updated after the comparison above, so the next call compares against
                        // this account.
                        old_brokerID = tradingAccount.BrokerId;
                        old_accountID = tradingAccount.AccountId;
                        // The sub-account rows are rebuilt on every call and are refilled only in
                        // the account-group branch.
                        accountDatas.Clear();
                        if (item_ShowGroupAccountSetting != null)
                        {
                            item_ShowGroupAccountSetting.Visibility = Visibility.Collapsed;
                        }

                        // Account groups get the group grid, a quantity layout picked by
                        // GrpAcctOrdType, and one AccountData row per sub-account.
                        if (tradingAccount.AccountGroupType == AccountGroupType.AccountGroup)
                        {
                            //帐号群组设置功能显示 / 隐藏 
                            if (item_ShowGroupAccountSetting != null)
                            {
                                item_ShowGroupAccountSetting.Visibility = Visibility.Visible;
                            }

                            // In spread mode the group grid is always hidden. Otherwise it is
                            // shown only when the setting is "1", and left as it was for any other
                            // value.
                            if (!IsSpread)
                            {
                                if (FlashOrderBox_ShowGroupAccountSetting == "1")
                                {
                                    grid_group_account.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                grid_group_account.Visibility = Visibility.Collapsed;
                            }

                            viewModel.QtyOrMultiplier2Visibility = Visibility.Collapsed;
                            // PercentageEquity shows the main quantity box and the total. It sizes
                            // the order-quantity column to its content and labels the per-account
                            // column as a multiplier. The second multiplier control is shown
                            // unless MultiplierType is "1".
                            if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.PercentageEquity)
                            {
                                viewModel.QtyVisibility = Visibility.Visible;
                                viewModel.SyncQtyVisibility = Visibility.Collapsed;
                                text_totalOrderQty.Visibility = Visibility.Visible;

                                grid_qty.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                                grid_qty.ColumnDefinitions[0].MinWidth = 35;
                                // All three layouts size the setting columns the same way: column
                                // 0 fits its content, column 1 is 20 wide, and every later column
                                // is 33 wide.
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    else if (i == 1)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20);
                                    }
                                    else
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33);
                                    }
                                }

                                col_account_OrderQty.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                col_account_Multiplier.Header = Func.GetResource("FlashOrderBox.GroupAccount.Multiplier", "乘数").ToString();
                                if (tradingAccount.MultiplierType == "1")
                                {
                                    viewModel.QtyOrMultiplier2Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    viewModel.QtyOrMultiplier2Visibility = Visibility.Visible;
                                }
                            }
                            else if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyOrMultiplier)
                            {
                                // In QtyOrMultiplier mode the per-account value is itself the
                                // quantity. The main quantity box is hidden, and the
                                // order-quantity column shrinks to width 0. The multiplier column
                                // is relabelled as quantity, and the sync box appears only when
                                // EnableFlashSyncQty is "1".
                                viewModel.QtyVisibility = Visibility.Collapsed;
                                if (EnableFlashSyncQty == "1")
                                {
                                    viewModel.SyncQtyVisibility = Visibility.Visible;
                                }
                                text_totalOrderQty.Visibility = Visibility.Visible;

                                grid_qty.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                                grid_qty.ColumnDefinitions[0].MinWidth = 35;
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    else if (i == 1)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20);
                                    }
                                    else
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33);
                                    }
                                }
                                col_account_OrderQty.Width = new DataGridLength(0);
                                col_account_Multiplier.Header = Func.GetResource("FlashOrderBox.GroupAccount.OrderQty", "数量").ToString();
                            }
                            else if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyOrMultiplier2 || tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.PercentageEquity2)
                            {
                                // QtyOrMultiplier2 and PercentageEquity2 hide the total and
                                // collapse the first quantity column to zero width. Any other
                                // GrpAcctOrdType matches none of the branches and keeps the
                                // previous layout.
                                viewModel.QtyVisibility = Visibility.Visible;
                                viewModel.SyncQtyVisibility = Visibility.Collapsed;
                                text_totalOrderQty.Visibility = Visibility.Collapsed;

                                grid_qty.ColumnDefinitions[0].Width = new GridLength(0);
                                grid_qty.ColumnDefinitions[0].MinWidth = 0;
                                for (int i = 0; i < grid_qtySetting.ColumnDefinitions.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    else if (i == 1)
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(20);
                                    }
                                    else
                                    {
                                        grid_qtySetting.ColumnDefinitions[i].Width = new GridLength(33);
                                    }
                                }
                            }
                            ChangeGridVisibleByRecord();
                            foreach (SubAccount subaccount in tradingAccount.SubAccounts)
                            {
                                decimal multiplier = subaccount.QtyOrMultiplier;
                                bool enable = true;

                                ParseSyncOrderQtyData();
                                // Saved per-sub-account quantity and enable flags apply only in
                                // QtyOrMultiplier mode. They also need m_groupBrokerAcc to match
                                // this group as "BrokerId-AccountId", for example "B1-A1";
                                // sub-accounts are looked up with the same dash format.
                                if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyOrMultiplier && m_groupBrokerAcc == tradingAccount.BrokerId + "-" + tradingAccount.AccountId)
                                {
                                    if (dict_subAcc_qty.TryGetValue(subaccount.BrokerId + "-" + subaccount.AccountId, out int qty))
                                    {
                                        multiplier = qty;
                                    }

                                    if (dict_subAcc_enable.TryGetValue(subaccount.BrokerId + "-" + subaccount.AccountId, out bool isEnable))
                                    {
                                        enable = isEnable;
                                    }
                                }

                                // multiplier is either the sub-account's own QtyOrMultiplier or
                                // the saved quantity that replaced it above.
                                var account = new AccountData(subaccount.BrokerId, subaccount.AccountId, subaccount.AccountName, subaccount.AccountType, multiplier, tradingAccount.GrpAcctOrdType, subaccount.Accuracy, tradingAccount.MultiplierType);
                                account.view = this;
                                account.CalcOrderQty();
                                // With no symbolInfo, the increment, minimum and enable state stay
                                // as AccountData sets them.
                                if (symbolInfo != null)
                                {
                                    // Only QtyOrMultiplier uses the symbol's CHANGE_QTY as the
                                    // step. Its minimum is 100 when the symbol starts with "TC.S"
                                    // and 1 otherwise; every other mode steps by 1 from a minimum
                                    // of 1.
                                    int changeqty = TCoreAPI.Util.GetTradePreferenceSetting(Symbol).CHANGE_QTY;
                                    if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyOrMultiplier)
                                    {
                                        account.QtyOrMultiplierIncrement = changeqty;
                                        if (Symbol.StartsWith("TC.S")) account.QtyOrMultiplierMin = 100;
                                        else account.QtyOrMultiplierMin = 1;
                                    }
                                    else
                                    {
                                        account.QtyOrMultiplierIncrement = 1;
                                        account.QtyOrMultiplierMin = 1;
                                    }
                                    // A sub-account is enabled only when its AccountType contains
                                    // the letter matching the symbol prefix: TC.S. to S, TC.F. to
                                    // F, TC.O. to O. For example, a "TC.F." symbol with
                                    // AccountType "S" leaves that row disabled.
                                    if (Symbol.StartsWith("TC.S.") && account.AccountType.Contains("S"))
                                    {
                                        account.IsEnabled = true;
                                        account.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.F.") && account.AccountType.Contains("F"))
                                    {
                                        account.IsEnabled = true;
                                        account.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.O.") && account.AccountType.Contains("O"))
                                    {
                                        account.IsEnabled = true;
                                        account.Enable = true;
                                    }
                                    else
                                    {
                                        account.IsEnabled = false;
                                        account.Enable = false;
                                    }

                                    // A saved disabled flag can only switch Enable off, never on,
                                    // and it leaves IsEnabled as the prefix check set it.
                                    if (!enable)
                                    {
                                        account.Enable = enable;
                                    }
                                }
                                accountDatas.Add(account);
                            }

                            // Runs once after every row is added, so it sees the full sub-account
                            // list.
                            UpdateGroupAccountOrderQty(-1);
                        }
                        else
                        {
                            // Non-group accounts hide the group grid and the total, and collapse
                            // the first quantity column.
                            grid_group_account.Visibility = Visibility.Collapsed;
                            text_totalOrderQty.Visibility = Visibility.Collapsed;
                            grid_qty.ColumnDefinitions[0].Width = new GridLength(0);
                            grid_qty.ColumnDefinitions[0].MinWidth = 0;
                        }
                    });
                }

                // These calls run outside the dispatcher on the calling thread, using whatever
                // SelectedAccount holds after the setup above.
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, false);

                GetMarketTIF();
                QueryPosition();

                ReLoadReport();
                ReLoadMargin();

                UpdateCancelButton();
            }
            catch (Exception ex)
            {
                // Steps that finished before an exception stay applied, so a failure can leave the
                // view partly switched.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Picks SelectedAccount colour codes on the UI thread from which side holds quantity. For
        /// example, LongQty 0 and ShortQty 3 gives background 1 and foreground 6. When both sides
        /// are non-zero, the colours are left unchanged.
        /// </summary>
        private void CheckMarginInfoVisible()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                try
                {
                    if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 6;
                        SelectedAccount.ColorForeground = 4;
                    }
                    else if (SelectedAccount.LongQty == 0)
                    {
                        SelectedAccount.ColorBackground = 1;
                        SelectedAccount.ColorForeground = 6;
                    }
                    else if (SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 3;
                        SelectedAccount.ColorForeground = 6;
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }));
        }

        #region === Button Click ===

        /// <summary>
        /// Side codes used by CancelOrder: 2 cancels sells, 1 cancels buys, 0 cancels everything.
        /// </summary>
        private void btnCancelSell_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(2);

            SendStatisticsData($"Button_btnCancelSell");
        }

        private void btnCancelBuy_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(1);

            SendStatisticsData($"Button_btnCancelBuy");
        }

        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(0);

            SendStatisticsData($"Button_CancelAll");
        }

        /// <summary>
        /// Side 0 sends one cancel-all call for the current account and symbol, and does nothing
        /// when either is missing. This holds even in spread mode. Other sides send one cancel per
        /// report whose Side equals the code. Spread mode takes spread reports and
        /// CancelSpreadOrder; otherwise execution reports and CancelOrder are used.
        /// </summary>
        private void CancelOrder(int side)
        {
            try
            {
                commonLogs.Debug(this, $"[CancelOrder] side={side}");

                if (side == 0)
                {
                    if (m_tradingAccount != null && !string.IsNullOrEmpty(Symbol))
                    {
                        TradeAPI.CancelAllOrders(m_tradingAccount.BrokerId, m_tradingAccount.AccountId, Symbol);
                    }
                }
                else
                {
                    if (IsSpread)
                    {
                        // Each matching spread report gets its own cancel request; the report's
                        // status is not checked here.
                        foreach (var report in reportHelper.AllSpreadReport)
                        {
                            if (report.Side == side)
                            {
                                TradeAPI.CancelSpreadOrder(report.ReportID);
                            }
                        }
                    }
                    else
                    {
                        foreach (var report in reportHelper.AllExecutionReport)
                        {
                            if (report.Side == side)
                            {
                                // Each matching execution report is cancelled with the same
                                // flow-control option string, passed through unchanged.
                                TradeAPI.CancelOrder(report.ReportID, "FlowControl;FitOrderFreq=1");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// In spread mode, every SymbolItemView in the spread account combo box refreshes its
        /// account on the UI thread, then all spreads are updated. Otherwise only account groups
        /// are refreshed: the first account with matching broker and account IDs is accepted again.
        /// That brings in fresh sub-account data, while the preference reload is skipped because
        /// the IDs have not changed.
        /// </summary>
        private void OnAccountUpdate()
        {
            if (IsSpread)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    foreach (object item in comboBox_spreadAccount.Items)
                    {
                        SymbolItemView symbol = item as SymbolItemView;
                        if (symbol != null)
                        {
                            symbol.viewModel.SetAccount();
                        }
                    }
                    SetAccountForAllSpread();
                }));
            }
            else
            {
                if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.AccountGroup)
                {
                    foreach (TradingAccount t in TradeAPI.GetTradingAccount())
                    {
                        if (t.BrokerId == m_tradingAccount.BrokerId && t.AccountId == m_tradingAccount.AccountId)
                        {
                            AcceptTradingAccount(t);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every handler is added with += and none is removed here, so each call attaches another
        /// copy of every subscription. Position updates arrive both from TradeAPI and from the
        /// module's OrderService, through separate handlers.
        /// </summary>
        private void SubscriptionEvent()
        {
            try
            {
                QuoteAPI.OnQuoteData += new Action<string, QuoteData>(QuoteAPI_OnQuoteData);
                QuoteAPI.OnGreeksData += new Action<string, GreeksData>(QuoteAPI_OnGreeksData);
                SymbolInfoService.SymbolInfoUpdate += new Action(SymbolInfoService_SymbolInfoUpdate);
                QuoteAPI.OnPriceListData += new Action<string, int, int, int>(QuoteAPI_OnPriceListData);
                TradeAPI.OnQueryExecutionReport += new Action<ExecutionReport, string, bool>(TradeAPI_OnQueryExecutionReport);
                TradeAPI.OnQuerySpreadReport += new Action<SpreadReport, string, bool>(TradeAPI_OnQuerySpreadReport);
                TradeAPI.OnReportReset += new Action(TradeAPI_OnReportReset);
                TradeAPI.OnExecutionReport += new Action<ExecutionReport, string, bool>(TradeAPI_OnExecutionReport);
                TradeAPI.OnSpreadPosition += new Action<Position, string, bool>(TradeAPI_OnSpreadPosition);
                TradeAPI.OnSpreadReport += new Action<SpreadReport, string, bool>(TradeAPI_OnSpreadReport);
                TradeAPI.OnSpreadReportReset += new Action(TradeAPI_OnSpreadReportReset);

                TradeAPI.OnPosition += new Action<Position, string, bool>(TradeAPI_OnPosition);
                TradeAPI.OnPositionRemove += new Action<string, string, string, List<string>>(TradeAPI_OnPositionRemove);
                TradeAPI.OnGrpAcctPosition += new Action<Position, string, bool>(TradeAPI_OnGrpAcctPosition);
                TradeAPI.OnGrpAcctPositionRemove += new Action<string, string, string, List<string>>(TradeAPI_OnGrpAcctPositionRemove);
                TradeAPI.OnBalanceMargin += new Action<BalanceMargin, string, bool>(TradeAPI_OnBalanceMargin);

                FlashOrderBoxModule.OrderService.OnPosition += new Action<Position, string, bool>(OnPositionTrack);
                FlashOrderBoxModule.OrderService.OnGrpAcctPosition += new Action<Position, string, bool>(OnGrpAcctPositionTrack);

                TradeAPI.OnAccountUpdate += new Action(OnAccountUpdate);

                // The six preset quantity buttons share one left-press handler and one
                // right-release handler.
                btn_1.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_5.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_10.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_20.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_50.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_100.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;

                btn_1.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_5.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_10.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_20.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_50.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_100.MouseRightButtonUp += Btn_MouseRightButtonUp;
                // Removing the context menu stops the text box's default menu from appearing;
                // right presses still reach the preview handler below.
                textBox_qty.ContextMenu = null;
                textBox_qty.GotKeyboardFocus += textBox_qty_GotKeyboardFocus;
                textBox_qty.PreviewMouseLeftButtonDown += textBox_qty_PreviewMouseLeftButtonDown;
                textBox_qty.PreviewMouseRightButtonDown += textBox_qty_PreviewMouseRightButtonDown;
                textBox_qty.TextChanged += textBox_qty_TextChanged;
                // The six quantity setting boxes share the same key, focus-loss and
                // keyboard-focus-loss handlers.
                textBox_qty1.KeyDown += textBox_qty_KeyDown;
                textBox_qty2.KeyDown += textBox_qty_KeyDown;
                textBox_qty3.KeyDown += textBox_qty_KeyDown;
                textBox_qty4.KeyDown += textBox_qty_KeyDown;
                textBox_qty5.KeyDown += textBox_qty_KeyDown;
                textBox_qty6.KeyDown += textBox_qty_KeyDown;
                textBox_qty1.LostFocus += textBox_qty_LostFocus;
                textBox_qty2.LostFocus += textBox_qty_LostFocus;
                textBox_qty3.LostFocus += textBox_qty_LostFocus;
                textBox_qty4.LostFocus += textBox_qty_LostFocus;
                textBox_qty5.LostFocus += textBox_qty_LostFocus;
                textBox_qty6.LostFocus += textBox_qty_LostFocus;
                textBox_qty1.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty2.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty3.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty4.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty5.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty6.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;

                btn_BuyOne.Click += btn_BuyOne_Click;
                btn_Bid.Click += btn_Bid_Click;
                btn_SellOne.Click += btn_SellOne_Click;
                btn_Offer.Click += btn_Offer_Click;
                btn_CancelALL.Click += CancelAll_Click;
                btn_CancelBuy.Click += btnCancelBuy_Click;
                btn_CancelSell.Click += btnCancelSell_Click;
                // The second pair of cancel buttons route to the same buy and sell cancel handlers
                // as the first pair.
                btn_CancelBuy2.Click += btnCancelBuy_Click;
                btn_CancelSell2.Click += btnCancelSell_Click;

                myDataGrid.PreviewMouseWheel += myDataGrid_PreviewMouseWheel;
            }
            catch (Exception ex)
            {
                // A failure stops the remaining subscriptions, so handlers attached before the
                // failing line stay attached and later ones are never added.
                commonLogs.Error(this, ex);
            }
        }

        #endregion === Button Click ===
    }
}
