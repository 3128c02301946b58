/*
 * Part of the order-box widget's code-behind. It applies settings that hide order controls, keeps
 * group-account enable flags and the total order quantity up to date, and takes opening parameters
 * from other widgets or new tabs, such as symbol, price, lots, broker/account and spread mode. It
 * also handles clicks on the ladder, time-in-force, stop and trailing menus, flatten/reverse, OCO
 * confirm/cancel and price-list compression. Orders go out through NewOrder with numeric codes or
 * straight to TradeAPI. OCO state lives in three dictionaries keyed by "account,broker,symbol"
 * that SendOCO, NewOrderOCO and ClearOCOSetting read and clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine;
using Prism.Events;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Only hides controls: any setting value other than "0" leaves a control as it already is,
        /// and no branch sets Visible, so calling this again after a setting changes back will not
        /// bring a control back.
        /// </summary>
        private void UpdateFunctionVisibilityBySetting()
        {
            #region 報價區塊
           
            if(FlashOrderBox_ShowQuoteInfo == "0")
            {
                this.dataGrid_quote.Visibility = Visibility.Collapsed;

                // Called only in the branch where the quote grid has just been collapsed.
                UpdateQuoteScrollButton();
            }
            #endregion
            #region 交易區塊
            // Spread mode hides both button rows whatever the two show-button settings say, so
            // those settings only matter for plain symbols.
            if (IsSpread)
            {
                this.grid_market_bid_ask_button.Visibility = Visibility.Collapsed;
                this.grid_buy_sell_button.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (FlashOrderBox_ShowMarketBidAskButton == "0")
                {
                    this.grid_market_bid_ask_button.Visibility = Visibility.Collapsed;
                }
            

            
                if (FlashOrderBox_ShowBidAskButton == "0")
                {
                    
                    this.grid_buy_sell_button.Visibility = Visibility.Collapsed;
                }
            }

            // Called after both button rows have their final visibility for this pass.
            ChangeGridFlatReverseWidth();

            // Hiding the chase checkbox also forces EnableChase off, so a hidden box cannot leave
            // chasing switched on from an earlier state.
            if (FlashOrderBox_ShowAutoChasing == "0")
            {
                this.checkBox_chase.Visibility = Visibility.Collapsed;
                OrderSetting.EnableChase = false;
            }

            if(FlashOrderBox_ShowATMStrategy == "0")
            {
                this.grid_atm_strategy.Visibility = Visibility.Collapsed;
                this.grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
                this.grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
                this.grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
                this.grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
            }

            // A second, app-wide switch for chasing. The lookup defaults to "0", so when the key
            // is absent the chase checkbox is hidden and chasing is off even if the widget setting
            // shows it.
            if(Func.GetAppGlobalPermanentData("EnableChasingSetting", "0") == "0")
            {
                this.checkBox_chase.Visibility = Visibility.Collapsed;
                OrderSetting.EnableChase = false;
            }
            #endregion
        }
        /// <summary>
        /// 更新群組帳號列表啟用狀態
        /// </summary>
        private void UpdateGroupAccountEnableStatus()
        {
            // Matches each account's type letters to the symbol prefix: "TC.S." needs an "S",
            // "TC.F." an "F", "TC.O." an "O". For example, with a "TC.F." symbol an account whose
            // type contains "F" is enabled and one with only "S" is disabled. A spread symbol such
            // as "TC.SP..." matches none of the prefixes, so every account is disabled. Contains
            // is a substring test, so a type holding several letters is enabled for each of them.
            // IsEnabled and Enable are always set together. Errors are only logged.
            try
            {
                // The guard tests symbolInfo, but the prefix tests below use Symbol.
                if (this.symbolInfo != null)
                {
                    foreach (AccountData account in accountDatas)
                    {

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
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// 更新群組帳號數量
        /// </summary>
        /// <param name="qty">預設帶空值</param>
        public void UpdateGroupAccountOrderQty(int qty = -1)
        {
            // The default of -1, or any value ≤ 0, skips this block. The totals are still
            // recalculated below. A positive qty is copied to every account only for a group
            // account in quantity mode. In other group modes each account keeps its own value.
            if (qty > 0)
            {
                if (this.m_tradingAccount != null)
                {
                    if (this.m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                    {
                        if (this.m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.QtyOrMultiplerQty)
                        {
                            // 數量模式
                            foreach (var item in this.accountDatas)
                            {
                                item.QtyOrMultiplier = qty;
                            }
                        }
                    }
                }
            }

            // Group accounts show the sum of the per-account quantities. Every account runs
            // CalcOrderQty, but only enabled ones are added. For example, OrderQty values 2, 3 and
            // 5 with the second account disabled give 7.
            if (this.m_tradingAccount != null)
            {
                if (this.m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {

                    int total_qty = 0;
                    foreach (AccountData account in accountDatas)
                    {
                        account.CalcOrderQty();
                        if (account.Enable)
                        {
                            total_qty = total_qty + account.OrderQty;
                        }
                    }

                    // The text is written later at ContextIdle priority. total_qty is captured by
                    // the delegate, so the value shown is the one computed here.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        this.text_totalOrderQty.Text = total_qty.ToString();
                    }));
                    // Returns so the non-group fallback below does not overwrite the group total.
                    return;
                }
            }
            // Accounts that are not groups, and the case with no trading account, show the number
            // setter's current value instead.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                this.text_totalOrderQty.Text = this.viewModel.NumberSetterControlViewModel.CurrentNumber.ToString();
            }));
        }
        /// <summary>
        /// Set Symbol by widget's outer (other widget...)
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs"></param>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Exceptions thrown here are logged. Work queued through BeginInvoke below runs later
            // on the dispatcher, outside this try.
            try
            {
                /// Set Broker、Account、Symbol

                base.SetOpenParameter(openWidgetEventPlatformArgs);

                // Runs before the symbol check, so column settings are restored even when no
                // symbol is passed.
                RestoreColumnSetting();

                if (string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol))
                {
                    commonLogs.Debug(this, "[SetOpenParameter] Symbol is null");
                    return;
                }
                m_symbol = openWidgetEventPlatformArgs.Symbol;

                #region spread symbol

                // Spread symbols take the spread guid from Param. Spread mode starts only when
                // that guid is non-empty. Either way the price, lots and account handling in the
                // else branch is skipped.
                if (m_symbol.StartsWith("TC.SP"))
                {
                    SpreadGuid = openWidgetEventPlatformArgs.Param;
                    if (!string.IsNullOrEmpty(SpreadGuid))
                    {
                        /// Spread 模式
                        this.ChangeToSpreadMode();
                        SendSelectedSpreadMessageToSpreadSelector();
                    }

                }
                #endregion
                else
                {
                    /// 計算 Qty、Price、GetAccounts

                    SymbolInfoBase symbolInfoBase = base.SymbolInfoService.GetSymbolInfo(m_symbol);
                    if (symbolInfoBase != null)
                    {
                        this.ticksize = symbolInfoBase.TickSize;
                    }

                    m_price = openWidgetEventPlatformArgs.Price;
                    // Lots may arrive signed. The absolute value is kept, so -3 becomes 3.
                    m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);


                    string broker_id = openWidgetEventPlatformArgs.BrokerId;
                    string account_id = openWidgetEventPlatformArgs.AccountId;

                    // An empty broker or account id keeps the current value instead of clearing
                    // it.
                    if (!string.IsNullOrEmpty(broker_id))
                    {
                        this.m_broker = broker_id;
                    }

                    if (!string.IsNullOrEmpty(account_id))
                    {
                        this.m_account = account_id;
                    }

                    SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;

                    // Symbol-change events are only subscribed to when sync is requested, and only
                    // if the platform event object exists.
                    if (SyncSymbol)
                    {
                        if(this.changeSymbolPlatform != null)
                            this.changeSymbolPlatform.Subscribe(OnChangeSymbol);
                    }

                    SendSetSyncSymbolMessageToSymbolSearch();

                    // Account selection needs both ids and is deferred to ContextIdle. The
                    // delegate reads m_broker and m_account when it runs, not when it is queued.
                    if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            commonLogs.Debug(this, "[SetOpenParameter] m_broker=" + m_broker + " m_account=" + m_account);

                            if (symbolInfoBase != null)
                            {
                                // Picks the first trading account with the same broker and account
                                // id whose order exchange fits the symbol and whose symbol types
                                // include the symbol's type.
                                List<TradingAccount> tradingAccounts = TradeAPI.GetTradingAccount();
                                foreach (TradingAccount tradingAccount in tradingAccounts)
                                {
                                    if (tradingAccount.BrokerId == m_broker &&
                                        tradingAccount.AccountId == m_account)
                                    {
                                        // OrderExchange may be one code or a ':'-separated list.
                                        // For example, "A:B" fits a symbol on exchange "B" through
                                        // the Split check.
                                        if (tradingAccount.OrderExchange == symbolInfoBase.ExchangeInfo.Code || tradingAccount.OrderExchange.Split(':').Contains(symbolInfoBase.ExchangeInfo.Code))
                                        {
                                            //帳號選擇連動商品做修正
                                            if (tradingAccount.SymbolTypeHashSet.Contains(symbolInfoBase.SymbolType))
                                            {

                                                this.ApplyTradingAccount(tradingAccount);

                                                commonLogs.Debug(this, "[SetOpenParameter] 1 TradingAccountSelected " +
                                                                            "AcceptTradingAccount" + tradingAccount.BrokerId + " " + tradingAccount.AccountId);

                                                this.AcceptTradingAccount(tradingAccount);

                                                // Lots are set again right before the preference
                                                // lookup, with the preference account cleared first.
                                                // m_qty is then zeroed, so the opening lots apply to
                                                // this one lookup only.
                                                this.m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);

                                                this.preference_tradingAccount = null;
                                                GetTradePreferenceSetting(m_symbol);
                                                m_qty = 0;

                                                // Stops at the first match. Later accounts with the
                                                // same ids are not examined.
                                                break;

                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                commonLogs.Debug(this, "[SetOpenParameter] symbolInfo is null");
                            }
                            // Broker and account are cleared whether or not a match was found, so
                            // the opening ids are used once.
                            m_broker = "";
                            m_account = "";
                        }));

                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this,ex);
            }
        }
        /// <summary>
        /// Set Symbol by widget click new tab
        /// </summary>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Only a SymbolInfoBase parameter changes the symbol. Any other object, or null, is
            // ignored.
            SymbolInfoBase symbol = parameter as SymbolInfoBase;
            if (symbol != null)
            {
                ApplySymbol(symbol);
            }

        }


        #region click event
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // ClearPriceListData runs on a newly started thread rather than on the UI thread.
            new Thread(delegate ()
            {
                this.ClearPriceListData();

            }).Start();
        }

        /// <summary>
        /// The horizontal scrollbar is hidden when the pointer leaves and set to Auto when it
        /// enters, so it appears only while hovering.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The wheel scrolls sideways. A delta of 120 moves the offset 120 units toward the start,
        /// and a delta of -120 moves it the other way.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset - e.Delta);
        }


        private void btn_reverse_Click(object sender, RoutedEventArgs e)
        {
            // Reverse needs a selected account, a symbol and a non-zero SumQty. Otherwise the
            // click does nothing.
            if (this.SelectedAccount != null)
            {
                if (!string.IsNullOrEmpty(Symbol))
                {
                    if (this.SelectedAccount.SumQty != 0)
                    {
                        List<string> account_list = new List<string>();
                        // For group accounts the call lists every enabled member as
                        // "broker-account". If none are enabled, nothing is sent. For other
                        // accounts the list stays empty.
                        if (this.m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {

                            foreach (var item in this.accountDatas)
                            {
                                if (item.Enable)
                                {
                                    account_list.Add(item.BrokerID + "-" + item.Account);
                                };
                            }
                            if (account_list.Count == 0)
                            {
                                return;
                            }
                        }

                        // The tag comes from the selected item of the time-in-force menu. The
                        // menu's selection handler copies each choice into item 0 and reselects
                        // it, so this reads the last choice.
                        string strTimeInForce = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                        TimeInForce timeInForce = SwitchTimeInForce(strTimeInForce);

                        JObject userParam = new JObject();
                        // Marks the order's user parameters with this widget's name as UserKey3,
                        // serialised as compact JSON.
                        userParam["UserKey3"] = "FlashOrderBoxView";
                        
                        TradeAPI.ReverseNetPosition(this.SelectedAccount.BrokerID, this.SelectedAccount.Account,
                                                    Symbol, OrderType.Limit, timeInForce, 
                                                    userParam.ToString(Newtonsoft.Json.Formatting.None), account_list,true);
                    }
                }
            }
        }

        private void btn_flat_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedAccount != null)
            {
                if (!string.IsNullOrEmpty(Symbol))
                {
                    // Flatten checks LongQty and ShortQty one by one, where reverse checks SumQty.
                    // The group list and time-in-force are built the same way as in reverse.
                    if (this.SelectedAccount.LongQty != 0 || this.SelectedAccount.ShortQty != 0)
                    {
                        List<string> account_list = new List<string>();

                        if (this.m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {

                            foreach (var item in this.accountDatas)
                            {
                                if (item.Enable)
                                {
                                    account_list.Add(item.BrokerID + "-" + item.Account);
                                };
                            }
                            if (account_list.Count == 0)
                            {
                                return;
                            }
                        }


                        string strTimeInForce = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                        TimeInForce timeInForce = SwitchTimeInForce(strTimeInForce);

                        JObject userParam = new JObject();
                        userParam["UserKey3"] = "FlashOrderBoxView";
                        
                        TradeAPI.CloseAllPosition(this.SelectedAccount.BrokerID, this.SelectedAccount.Account,
                                                    Symbol, OrderType.Limit, timeInForce, 
                                                    userParam.ToString(Newtonsoft.Json.Formatting.None), account_list,true);

                    }
                }
            }
        }

        /// <summary>
        /// On hover, compares the selected ladder row's price with the best bid and ask. With bid
        /// 100 and ask 101: a row at 99 (&lt; bid) shows the sell-limit grid and the buy-limit
        /// button. A row at 102 (&gt; ask) shows the buy-limit grid and the sell-limit button. A
        /// row at 100.5 shows both buttons.
        /// </summary>
        private void grid_buy_sell_button_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btn_buy_temp.Visibility = Visibility.Collapsed;
            this.btn_sell_temp.Visibility = Visibility.Collapsed;

            if (this.myDataGrid.SelectedIndex != -1)
            {
                QuoteDataViewModel data = this.myDataGrid.SelectedItem as QuoteDataViewModel;
                if (data != null)
                {
                    this.grid_buy_bid.Visibility = Visibility.Collapsed;
                    this.grid_sell_ask.Visibility = Visibility.Collapsed;

                    decimal price = 0;
                    decimal ask = 0;
                    decimal bid = 0;
                    // A failed parse leaves the value at 0. With Ask unparsed, any positive row
                    // price is above 0, so the buy side shows its grid. With Bid unparsed, price <
                    // bid is never true.
                    decimal.TryParse(data.Price, out price);
                    decimal.TryParse(QuoteSummary.Ask, out ask);
                    decimal.TryParse(QuoteSummary.Bid, out bid);

                    if (price < bid)
                    {
                        this.btn_sell_limit.Visibility = Visibility.Collapsed;
                        this.grid_sell_limit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btn_sell_limit.Visibility = Visibility.Visible;
                        this.grid_sell_limit.Visibility = Visibility.Collapsed;
                    }

                    if (price > ask)
                    {
                        this.btn_buy_limit.Visibility = Visibility.Collapsed;
                        this.grid_buy_limit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btn_buy_limit.Visibility = Visibility.Visible;
                        this.grid_buy_limit.Visibility = Visibility.Collapsed;
                    }

                }
            }
            else
            {
                // With no row selected, only the plain bid/ask grids are shown and every limit
                // control is hidden.
                this.grid_buy_bid.Visibility = Visibility.Visible;
                this.btn_buy_limit.Visibility = Visibility.Collapsed;
                this.grid_buy_limit.Visibility = Visibility.Collapsed;

                this.grid_sell_ask.Visibility = Visibility.Visible;
                this.btn_sell_limit.Visibility = Visibility.Collapsed;
                this.grid_sell_limit.Visibility = Visibility.Collapsed;
            }
        }

        private void grid_buy_sell_button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving only restores the two temp buttons. The other controls keep whatever the
            // last MouseEnter set.
            this.btn_buy_temp.Visibility = Visibility.Visible;
            this.btn_sell_temp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps m_data and the DataContext of the four limit controls in step with the ladder
        /// selection. m_data is null when nothing is selected, and the limit and stop handlers
        /// check for that.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.myDataGrid.SelectedItem != null)
            {
                this.m_data = this.myDataGrid.SelectedItem as QuoteDataViewModel;
                this.grid_buy_limit.DataContext = this.m_data;
                this.grid_sell_limit.DataContext = this.m_data;
                this.btn_buy_limit.DataContext = this.m_data;
                this.btn_sell_limit.DataContext = this.m_data;
            }
            else
            {
                this.m_data = null;
                this.grid_buy_limit.DataContext = null;
                this.grid_sell_limit.DataContext = null;
                this.btn_buy_limit.DataContext = null;
                this.btn_sell_limit.DataContext = null;
            }
        }

        /// <summary>
        /// Item 0 is a display slot. Choosing another item copies that item's Tag and a localized
        /// label ("FlashOrderBox." + tag) into item 0, then reselects item 0. That reselect fires
        /// this handler again and returns at the first line.
        /// </summary>
        private void combobox_TimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_TimeInForce.SelectedIndex == 0) return;

            if (combobox_TimeInForce.SelectedItem != null)
            {
                //1.換displaymember
                ComboBoxItem item = this.combobox_TimeInForce.SelectedItem as ComboBoxItem;
                ComboBoxItem shownItem = this.combobox_TimeInForce.Items[0] as ComboBoxItem;
                shownItem.Tag = item.Tag.ToString();
                shownItem.Content = Func.GetResource("FlashOrderBox." + item.Tag.ToString(), "").ToString();
                //3.選擇第1個item
                if (combobox_TimeInForce.SelectedIndex != 0)
                    combobox_TimeInForce.SelectedIndex = 0;

                this.SendStatisticsData("ComboBox_combobox_TimeInForce," + item.Tag?.ToString());
            }
        }

        /// <summary>
        /// Same display-slot pattern, and it also stores the tag as OrderSetting.Stop. The stop
        /// buttons send an order only when Stop is "STP" or "STL".
        /// </summary>
        private void combobox_Stop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_Stop.SelectedIndex == 0) return;

            if (combobox_Stop.SelectedItem != null)
            {
                //1.換displaymember
                ComboBoxItem item = this.combobox_Stop.SelectedItem as ComboBoxItem;
                OrderSetting.Stop = item.Tag.ToString();
                switch (item.Tag.ToString())
                {
                    case "STL":
                        // The STL tick panel is shown only while "STL" is the chosen stop kind.
                        stackPanel_stl_tick.Visibility = Visibility.Visible;
                        break;
                    default:
                        stackPanel_stl_tick.Visibility = Visibility.Collapsed;
                        break;
                }
                ComboBoxItem shownItem = this.combobox_Stop.Items[0] as ComboBoxItem;
                shownItem.Tag = item.Tag.ToString();
                shownItem.Content = Func.GetResource("FlashOrderBox." + item.Tag.ToString(), "").ToString();
                //3.選擇第1個item
                if (combobox_Stop.SelectedIndex != 0)
                    combobox_Stop.SelectedIndex = 0;

                this.SendStatisticsData("ComboBox_combobox_Stop," + item.Tag?.ToString());
            }
        }

        /// <summary>
        /// Same display-slot pattern. TrailingType changes only when the tag parses as an int. A
        /// non-numeric tag still updates item 0.
        /// </summary>
        private void combobox_trailing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_trailing.SelectedIndex == 0) return;

            if (combobox_trailing.SelectedItem != null)
            {
                //1.換displaymember
                ComboBoxItem item = this.combobox_trailing.SelectedItem as ComboBoxItem;


                if (int.TryParse(item.Tag.ToString(), out int trailing_type))
                    OrderSetting.TrailingType = trailing_type;


                ComboBoxItem shownItem = this.combobox_trailing.Items[0] as ComboBoxItem;
                shownItem.Tag = item.Tag.ToString();


                // The label depends on the tag and on the Stop chosen at this moment. Tag "0"
                // gives TSTP or TSTL, "1" gives TLMT, and "2" gives TLMT with TSTP or TSTL. It is
                // not redrawn if Stop changes later. For tags "0" and "2" with a Stop other than
                // STP or STL, item 0 gets the new Tag but keeps its old label.
                if (item.Tag.ToString() == "0")
                {
                    if (OrderSetting.Stop == "STP")
                        shownItem.Content = Func.GetResource("FlashOrderBox.TrailingSTP", "TSTP").ToString();
                    else if (OrderSetting.Stop == "STL")
                        shownItem.Content = Func.GetResource("FlashOrderBox.TrailingSTL", "TSTL").ToString();


                }
                else if (item.Tag.ToString() == "1")
                {
                    shownItem.Content = Func.GetResource("FlashOrderBox.TrailingLimit", "TLMT").ToString();
                }
                else if (item.Tag.ToString() == "2")
                {
                    if (OrderSetting.Stop == "STP")
                        shownItem.Content = Func.GetResource("FlashOrderBox.TrailingAndTrailingSTP", "TLMT & TSTP").ToString();
                    else if (OrderSetting.Stop == "STL")
                        shownItem.Content = Func.GetResource("FlashOrderBox.TrailingAndTrailingSTL", "TLMT & TSTL").ToString();
                }

                this.SendStatisticsData("ComboBox_combobox_Stop," + item.Tag?.ToString());

                //3.選擇第1個item
                if (combobox_trailing.SelectedIndex != 0)
                    combobox_trailing.SelectedIndex = 0;

            }
        }

        private void btn_buy_bid_Click(object sender, RoutedEventArgs e)
        {
            // The bid and ask buttons pass the quote's price string unchanged. Buy-bid and buy-ask
            // use side code 1, sell-bid and sell-ask use side code 2, and all four use first
            // argument 2.
            string strPrice = this.QuoteSummary.Bid;

            commonLogs.Debug(this, "[btn_buy_bid_Click] strPrice = " + strPrice);


            this.NewOrder(2, 1, strPrice);

            this.SendStatisticsData("Button_btn_buy_bid");
        }

        private void btn_sell_bid_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = this.QuoteSummary.Bid;

            commonLogs.Debug(this, "[btn_sell_bid_Click] strPrice = " + strPrice);

            this.NewOrder(2, 2, strPrice);

            this.SendStatisticsData("Button_btn_sell_bid");
        }

        private void btn_buy_limit_Click(object sender, RoutedEventArgs e)
        {
            // m_data is null when no ladder row is selected. The selection can be cleared while
            // the limit and stop buttons are still shown, and then the click sends nothing.
            if (this.m_data == null) return;
            string strPrice = this.m_data.Price;

            commonLogs.Debug(this, "[btn_buy_limit_Click] strPrice = " + strPrice);

            this.NewOrder(2, 1, strPrice);

            this.SendStatisticsData("Button_btn_buy_limit");
        }

        private void btn_buy_stop_Click(object sender, RoutedEventArgs e)
        {
            // Uses the selected row's price. Stop "STP" sends with first argument 3 and "STL" with
            // 4. Any other Stop value sends nothing, but the statistics record is still sent.
            if (this.m_data == null) return;
            string strPrice = this.m_data.Price;

            commonLogs.Debug(this, "[btn_buy_stop_Click] strPrice = " + strPrice);

            if (OrderSetting.Stop == "STP")
            {
                this.NewOrder(3, 1, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                this.NewOrder(4, 1, strPrice);
            }
            this.SendStatisticsData("Button_btn_buy_stop");
        }

        private void btn_buy_ask_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = this.QuoteSummary.Ask;

            commonLogs.Debug(this, "[btn_buy_ask_Click] strPrice = " + strPrice);

            this.NewOrder(2, 1, strPrice);

            this.SendStatisticsData("Button_btn_buy_ask");
        }

        private void btn_sell_ask_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = this.QuoteSummary.Ask;

            commonLogs.Debug(this, "[btn_sell_ask_Click] strPrice = " + strPrice);


            this.NewOrder(2, 2, strPrice);

            this.SendStatisticsData("Button_btn_sell_ask");
        }

        private void btn_sell_limit_Click(object sender, RoutedEventArgs e)
        {
            // Sell-side twin of the limit buy: first argument 2 with side code 2 at the selected
            // row's price.
            if (this.m_data == null) return;
            string strPrice = this.m_data.Price;

            commonLogs.Debug(this, "[btn_sell_limit_Click] strPrice = " + strPrice);

            this.NewOrder(2, 2, strPrice);

            this.SendStatisticsData("Button_btn_sell_limit");
        }

        private void btn_sell_stop_Click(object sender, RoutedEventArgs e)
        {
            // Sell-side twin of the buy stop: first argument 3 or 4 by Stop, side code 2, and no
            // order for any other Stop value.
            if (this.m_data == null) return;
            string strPrice = this.m_data.Price;

            commonLogs.Debug(this, "[btn_sell_stop_Click] strPrice = " + strPrice);


            if (OrderSetting.Stop == "STP")
            {
                this.NewOrder(3, 2, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                this.NewOrder(4, 2, strPrice);
            }
            this.SendStatisticsData("Button_btn_sell_stop");
        }



        private void floatingTipReport_MouseLeave(object sender, MouseEventArgs e)
        {
            // The floating report popup closes as soon as the pointer leaves it.
            this.floatingTipReport.IsOpen = false;
        }

        /// <summary>
        /// Confirm and cancel on the OCO panel act on mouse-button release and call SendOCO and
        /// CancelOCO.
        /// </summary>
        private void border_oco_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendOCO();
        }

        private void border_oco_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelOCO();
        }



        private void SendOCO()
        {
            try
            {
                string oco_key = "";
                string orderACCKEY = "";
                if (this.SelectedAccount != null)
                {
                    // The key is "account,broker,symbol", the same format ClearOCOSetting builds,
                    // so both reach the same entries in the three OCO dictionaries.
                    orderACCKEY = this.SelectedAccount.Account + "," + this.SelectedAccount.BrokerID + "," + Symbol;

                    int buy_count = 0;
                    int sell_count = 0;
                    int count = 0;

                    // Counts every staged order. For limit orders it also counts buys priced at or
                    // above the bid and sells at or below the ask, after converting the display
                    // price with Util.ConvertToTrade. A side whose quote is long.MinValue is not
                    // counted. For example, with the bid at 10000, buys at 10000 and 10010 make
                    // buy_count 2.
                    if (dict_oco_order.ContainsKey(orderACCKEY))
                    {
                        foreach (OrderData order in dict_oco_order[orderACCKEY])
                        {
                            count++;
                            if (order.OrderType == OrderType.Limit)
                            {
                                long price = Util.ConvertToTrade(Symbol, order.DisplayPrice);
                                if (order.BSType == BSType.Buy)
                                {
                                    if (this.QuoteSummary.lBid != long.MinValue)
                                        if (price >= this.QuoteSummary.lBid)
                                            buy_count++;
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    if (this.QuoteSummary.lAsk != long.MinValue)
                                        if (price <= this.QuoteSummary.lAsk)
                                            sell_count++;
                                }
                            }
                        }
                    }

                    // One staged order or none cannot form an OCO. An OK-only message is shown and
                    // the method returns with the staged list left in place.
                    if (count <= 1)
                    {
                        DialogWindow dialogWindow = new DialogWindow(false);
                        Window window = Window.GetWindow(this);
                        if (window != null)
                            dialogWindow.Owner = window;
                        else
                            dialogWindow.Owner = Application.Current.MainWindow;

                        // The resource text holds literal backslash-n pairs, which are turned into
                        // real line breaks.
                        dialogWindow.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k002", "").ToString().Replace("\\n", Environment.NewLine);
                        dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Visibility = Visibility.Visible;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.ShowDialog();

                        return;
                    }

                    // More than one same-side limit at or through the market asks for
                    // confirmation. Only a DialogResult of false stops the send. A null result
                    // continues.
                    if (buy_count > 1 || sell_count > 1)
                    {
                        DialogWindow dialogWindow = new DialogWindow(false);
                        Window window = Window.GetWindow(this);
                        if (window != null)
                            dialogWindow.Owner = window;
                        else
                            dialogWindow.Owner = Application.Current.MainWindow;

                        dialogWindow.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k001", "").ToString().Replace("\\n", Environment.NewLine);
                        dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Visibility = Visibility.Visible;
                        dialogWindow.btn_no.Visibility = Visibility.Visible;
                        dialogWindow.ShowDialog();
                        if (dialogWindow.DialogResult != null)
                        {
                            if (dialogWindow.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }


                    // The buy and sell marks for this key are dropped before sending. The staged
                    // list itself is removed by NewOrderOCO once its orders are sent.
                    if (dict_oco_buy.ContainsKey(orderACCKEY))
                    {
                        dict_oco_buy.Remove(orderACCKEY);
                    }

                    if (dict_oco_sell.ContainsKey(orderACCKEY))
                    {
                        dict_oco_sell.Remove(orderACCKEY);
                    }
                    oco_key = orderACCKEY;
                }

                // uid is cleared and the grid redrawn even when no account is selected. In that
                // case oco_key stays empty and nothing is sent.
                this.uid = "";

                UpdateBidAskGrid();

                if (oco_key != "")
                {
                    NewOrderOCO(oco_key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }



        private string GetGUID()
        {
            // Format "N" gives 32 hex digits with no hyphens.
            return System.Guid.NewGuid().ToString("N");
        }



        /// <summary>
        /// 送出OCO委託
        /// </summary>
        /// <param name="oco_key"></param>
        private void NewOrderOCO(string oco_key)
        {
            try
            {
                // Sends the staged orders in list order, then removes the key. If a send throws,
                // the loop stops before Remove, so the key and its list stay in dict_oco_order and
                // the error is only logged.
                if (dict_oco_order.ContainsKey(oco_key))
                {
                    foreach (OrderData order in dict_oco_order[oco_key])
                    {
                        TradeAPI.SendOrder(order);
                    }

                    dict_oco_order.Remove(oco_key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, null, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void CancelOCO()
        {
            try
            {
                // Cancelling only clears the staged OCO state. Nothing is sent to TradeAPI here.
                ClearOCOSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 清空OCO設定
        /// </summary>
        private void ClearOCOSetting()
        {
            try
            {
                // Drops the buy marks, sell marks and staged orders for the current account and
                // symbol. Other keys are untouched. With no selected account, nothing is removed,
                // but uid is still cleared and the grid redrawn.
                if (SelectedAccount != null)
                {
                    string acckey = (SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + Symbol);

                    if (dict_oco_buy.ContainsKey(acckey))
                    {
                        dict_oco_buy.Remove(acckey);
                    }

                    if (dict_oco_sell.ContainsKey(acckey))
                    {
                        dict_oco_sell.Remove(acckey);
                    }

                    if (dict_oco_order.ContainsKey(acckey))
                    {
                        dict_oco_order.Remove(acckey);
                    }
                }

                this.uid = "";
                UpdateBidAskGrid();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 壓縮 Buy Bid、Sell Ask 的 Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_compress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // compressLevel moves one step per click within 0..3. Compressing enables
                // decompress, and reaching 3 disables compress. For example, level 2 becomes 3 and
                // the compress button turns off.
                if (this.compressLevel < 3)
                {
                    this.compressLevel++;

                    this.btn_decompress.IsEnabled = true;

                    // The ladder is rebuilt only when a trading price is known (not long.MinValue)
                    // and a symbol is set. The ladder is recentred on that price, and the five
                    // updates run in this order. Otherwise the level still changes but the ladder
                    // keeps its old layout until a later refresh.
                    if (this.tradingPrice != long.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        this.nCenterPrice = this.tradingPrice;

                        this.UpdateListPriceUnit(this.tradingPrice, Symbol);
                        this.UpdateListTradePrice();
                        this.UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        this.UpdateBidAskGrid();
                        this.UpdatePriceListData(Symbol);
                    }
                }

                if (this.compressLevel == 3)
                    this.btn_compress.IsEnabled = false;

                // Sent on every click, including one at the top level where the level does not
                // change.
                SendStatisticsData("Button_btn_compress");
            }
            catch(Exception ex)
            {
                commonLogs.Error(this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }


        /// <summary>
        /// 解壓縮 Buy Bid、Sell Ask 的 Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_decompress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirror of compress. The level drops one step toward 0, compress is enabled
                // again, and decompress is disabled once the level reaches 0.
                if (this.compressLevel > 0)
                {
                    this.compressLevel--;

                    this.btn_compress.IsEnabled = true;

                    // Uses the same guard and recentring as compress, so a decompress without a
                    // trading price or symbol changes only the level.
                    if (this.tradingPrice != long.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        this.nCenterPrice = this.tradingPrice;

                        this.UpdateListPriceUnit(this.tradingPrice, Symbol);
                        this.UpdateListTradePrice();
                        this.UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        this.UpdateBidAskGrid();
                        this.UpdatePriceListData(Symbol);
                    }
                }

                if (this.compressLevel == 0)
                    this.btn_decompress.IsEnabled = false;

                SendStatisticsData("Button_btn_decompress");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        #endregion
    }
}
