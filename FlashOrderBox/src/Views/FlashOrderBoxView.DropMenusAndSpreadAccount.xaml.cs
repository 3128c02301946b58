/*
 * Lets orders be moved and spread legs be tracked from the ladder view. Dragging a working order
 * onto another price row replaces it at that price, and right-click menus on the bid and ask
 * columns open the condition-order widget or a saved template. Spread legs A to E are read from a
 * combo box into account fields and a leg list. The leg list feeds a queued, coalescing
 * recalculation of spread quantity and profit, and a five-second timer marks each leg tradable or
 * not. Bid and ask handlers mirror each other, differing only in side, merge dictionary and the
 * sign of Lots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FlashOrderBox.DataModels;
using Predefine.Utilities;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;

namespace FlashOrderBox.Views
{
	/// <summary>
	/// Interaction logic for FlashorderBoxView.xaml
	/// </summary>
	public partial class FlashOrderBoxView : SimpleSymbolWidget
	{
		/// <summary>
		/// Runs when something is dropped on a bid-column row, and acts only on drags carrying
		/// "ChangeOrderPrice". The row's QuoteDataViewModel, taken from the Grid's Tag, supplies
		/// the target price. Every eligible working buy order at the dragged price is replaced at
		/// that target. Example: buy orders resting at 100.5 dropped on a row whose Price is "101"
		/// are each sent to ReplaceOrder with 101 as the new limit price, or as the new stop price
		/// when the order has a StopPrice above 0.
		/// </summary>
		private void Grid_DropBuy(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("ChangeOrderPrice"))
			{
				QuoteDataViewModel qdm = (sender as Grid).Tag as QuoteDataViewModel;

				qdm.BuyChangeOrderPriceVisibility = Visibility.Collapsed; //2019.06.28 为了点一下订单后拖动界面上显示快速下单界面。
				// Only drags whose Side data is "1" are handled here, so a sell-order drag landing
				// on the bid column only collapses the row's marker and clears ChangeOrderPrice.
				if (e.Data.GetData("Side").ToString() == "1")
				{
					// The dragged price is held in the ChangeOrderPrice field while orders are
					// gathered, and it is reset to 0 at the end whether or not any order was
					// replaced.
					ChangeOrderPrice = e.Data.GetData("ChangeOrderPrice").ToDecimal();
					decimal Price;
					// A row Price that is not a decimal string stops the drop here, as does
					// dropping an order back onto its own price.
					if (decimal.TryParse(qdm.Price, out Price))
					{
						if (Price != ChangeOrderPrice)
						{
							List<ExecutionReport> list = new List<ExecutionReport>();

                            // When the dragged price is a key in dict_bid_merge_price, the reports
                            // under every price in its list are gathered, so one dragged row can
                            // move orders resting at several prices. Otherwise only the reports at
                            // the dragged price itself are gathered. Either way, only buy-side
                            // reports are kept.
                            if(dict_bid_merge_price.ContainsKey(ChangeOrderPrice))
                            {
                                foreach (decimal p in dict_bid_merge_price[ChangeOrderPrice])
                                {
                                    foreach(ExecutionReport er in reportHelper.GetExecutionReportList(p))
                                    {
                                        if(er.Side == (int)Puzzle.Predefine.Enum.Services.Order.Side.Buy)
                                        {
                                            list.Add(er);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (ExecutionReport er in reportHelper.GetExecutionReportList(ChangeOrderPrice))
                                {
                                    if (er.Side == (int)Puzzle.Predefine.Enum.Services.Order.Side.Buy)
                                    {
                                        list.Add(er);
                                    }
                                }
                            }

							// A gathered report is skipped when its ExecType is in status or is
							// PendingReplace or Replaced, or when it is an OTO limit or OTO stop
							// order.
							foreach (ExecutionReport er in list)
							{
								if (!status.Contains(er.ExecType)
                                    && er.ExecType != (int)Puzzle.Predefine.Enum.Services.Order.ExecType.PendingReplace
                                    && er.ExecType != (int)Puzzle.Predefine.Enum.Services.Order.ExecType.Replaced
                                    && er.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Limit
                                    && er.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Stop)
								{
									// Of the remaining reports, those whose Group names no OTO,
									// OCO or OTOCO link are replaced. OCO limit orders are
									// replaced even when grouped.
									if ((!er.Group.Contains("OTO")
                                        && !er.Group.Contains("OCO")
                                        && !er.Group.Contains("OTOCO"))
                                        || er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OCO_Limit)
									{
										// Both prices start at the most negative long value, and
										// the branch below overwrites just one of them with the
										// target price. A report with StopPrice above 0 gets a new
										// stop price and any other report gets a new limit price.
										// The other argument reaches ReplaceOrder still holding
										// the starting value.
										decimal LimitPrice = new decimal(-9223372036854775808);
										decimal StopPrice = new decimal(-9223372036854775808);

										if (er.StopPrice > 0)
											StopPrice = Price;
										else
											LimitPrice = Price;

                                        int OrderReplaceType = 0;
                                        if (er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Limit 
                                            || er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Stop)
                                        {
                                            OrderReplaceType = 4;
                                        }
                                        
                                        // One ReplaceOrder call is sent per qualifying report,
                                        // identified by its ReportID and Symbol, so three eligible
                                        // orders produce three calls.
                                        TradeAPI.ReplaceOrder(OrderReplaceType, er.ReportID, 0, er.Symbol, LimitPrice, StopPrice, -1, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                // Cleared for every ChangeOrderPrice drop, including ones rejected by side, by
                // price parsing or by an equal price, so the next drag starts from 0.
                ChangeOrderPrice = 0;
            }
        }

        /// <summary>
        /// Ask-column version of Grid_DropBuy. It acts only on drags whose Side is "2", expands
        /// merged prices through dict_ask_merge_price and keeps only sell-side reports; the
        /// filtering and the replace call are the same. Example: sell orders at 99 dropped on a row
        /// priced "98.5" are replaced at 98.5.
        /// </summary>
        private void Grid_DropSell(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("ChangeOrderPrice"))
            {
                QuoteDataViewModel qdm = (sender as Grid).Tag as QuoteDataViewModel;

                qdm.SellChangeOrderPriceVisibility = Visibility.Collapsed; //2019.06.28 为了点一下订单后拖动界面上显示快速下单界面。
                if (e.Data.GetData("Side").ToString() == "2")
                {
                    ChangeOrderPrice = e.Data.GetData("ChangeOrderPrice").ToDecimal();
                    decimal Price;
                    if (decimal.TryParse(qdm.Price, out Price))
                    {
                        if (Price != ChangeOrderPrice)
                        {
                            List<ExecutionReport> list = new List<ExecutionReport>();

                            // As on the bid side, a merged ask price expands to every price in its
                            // list before reports are gathered.
                            if (dict_ask_merge_price.ContainsKey(ChangeOrderPrice))
                            {
                                foreach (decimal p in dict_ask_merge_price[ChangeOrderPrice])
                                {
                                    foreach (ExecutionReport er in reportHelper.GetExecutionReportList(p))
                                    {
                                        if (er.Side == (int)Puzzle.Predefine.Enum.Services.Order.Side.Sell)
                                        {
                                            list.Add(er);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (ExecutionReport er in reportHelper.GetExecutionReportList(ChangeOrderPrice))
                                {
                                    if (er.Side == (int)Puzzle.Predefine.Enum.Services.Order.Side.Sell)
                                    {
                                        list.Add(er);
                                    }
                                }
                            }

                            foreach (ExecutionReport er in list)
                            {
                                if (!status.Contains(er.ExecType)
                                    && er.ExecType != (int)Puzzle.Predefine.Enum.Services.Order.ExecType.PendingReplace
                                    && er.ExecType != (int)Puzzle.Predefine.Enum.Services.Order.ExecType.Replaced
                                    && er.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Limit
                                    && er.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Stop)
                                {
                                    if ((!er.Group.Contains("OTO")
                                        && !er.Group.Contains("OCO")
                                        && !er.Group.Contains("OTOCO"))
                                        || er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OCO_Limit)
                                    {
                                        // Same rule as on the bid side: only the limit price or
                                        // only the stop price is set to the row price, chosen by
                                        // whether the report has a StopPrice above 0.
                                        decimal LimitPrice = new decimal(-9223372036854775808);
                                        decimal StopPrice = new decimal(-9223372036854775808);

                                        if (er.StopPrice > 0)
                                            StopPrice = Price;
                                        else
                                            LimitPrice = Price;
                                        
                                        int OrderReplaceType = 0;
                                        if (er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Limit
                                            || er.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.OTO_Stop)
                                        {
                                            OrderReplaceType = 4;
                                        }

                                        TradeAPI.ReplaceOrder(OrderReplaceType, er.ReportID, 0, er.Symbol, LimitPrice, StopPrice, -1, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                // Reset on every ChangeOrderPrice drop, whether it was handled or not.
                ChangeOrderPrice = 0;
            }
        }

        /// <summary>
        /// Publishes a pair made of this view's GetHashCode value and the action text on
        /// SendStatisticsDataPlatform.
        /// </summary>
        public void SendStatisticsData(string action)
        {
            var arg = Tuple.Create(this.GetHashCode(), action);
            SendStatisticsDataPlatform.Publish(arg);
        }

        /// <summary>
        /// Click handler for the bid menu's settings entry. When the item's Tag is "CondOrderList"
        /// and a symbol is subscribed, it publishes an OpenWidget event for the condition-order
        /// list widget with the subscribed symbol, the trading account when one is set, and Lots 1.
        /// Any exception is logged instead of reaching the UI.
        /// </summary>
        private void menuItem_openWidget_Click1(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (MenuItem)sender;
                if (item.Tag.ToString() == "CondOrderList" && !string.IsNullOrEmpty(SubedSymbol))
                {
                    var arg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                    arg.Symbol = SubedSymbol;

                    arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;
                    
                    // Without a trading account, the broker and account fields of the event are
                    // left as they were created.
                    if (m_tradingAccount != null)
                    {
                        arg.BrokerId = m_tradingAccount.BrokerId;
                        arg.AccountId = m_tradingAccount.AccountId;
                    }

                    arg.Lots = 1; // 加号

                    arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
                    eventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as menuItem_openWidget_Click1 except that Lots is -1. AskGrid_Loaded wires this
        /// handler to the ask column's menu, so the sign of Lots is all that separates the two
        /// sides in the event.
        /// </summary>
        private void menuItem_openWidget_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (MenuItem)sender;
                if (item.Tag.ToString() == "CondOrderList" && !string.IsNullOrEmpty(SubedSymbol))
                {
                    var arg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                    arg.Symbol = SubedSymbol;
                    arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;
                    
                    if (m_tradingAccount != null)
                    {
                        arg.BrokerId = m_tradingAccount.BrokerId;
                        arg.AccountId = m_tradingAccount.AccountId;
                    }

                    arg.Lots = -1; // 减号

                    arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
                    eventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Right-click on a bid row does nothing in spread mode. Otherwise the template entries are
        /// rebuilt first and the menu is then opened in code, so the list matches the template file
        /// at click time. A Grid whose menu was never built by BidGrid_Loaded shows nothing.
        /// </summary>
        private void Grid_MouseRightButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsSpread)
                    return;

                var p = sender as Grid;
                if(p.ContextMenu != null)
                {
                    // Called directly with null event args, because the opening handler reads only
                    // the sender.
                    Grid_ContextMenuOpening_Bid(p, null);
                    p.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ask counterpart of Grid_MouseRightButtonDown_Bid; it rebuilds the ask template entries
        /// before opening the menu.
        /// </summary>
        private void Grid_MouseRightButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsSpread)
                    return;

                var p = sender as Grid;
                if (p.ContextMenu != null)
                {
                    Grid_ContextMenuOpening_Ask(p, null);
                    p.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets each menu item's header from dict_widget_name, keyed by the item's Tag. An item
        /// whose Tag has no entry closes the menu, but the loop still labels the remaining items.
        /// An item with a null Tag throws, and the exception is logged.
        /// </summary>
        private void Grid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Does nothing unless the sender is itself a ContextMenu.
                var p = sender as ContextMenu;
                if (p != null)
                {
                    string text;
                    foreach (MenuItem item in p.Items)
                    {
                        if (dict_widget_name.TryGetValue(item.Tag.ToString(), out text))
                        {
                            item.Header = text;
                        }
                        else
                        {
                            p.IsOpen = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the bid column's context menu once, when the Grid loads. It holds a top item
        /// labelled with the CondOrderList widget name, containing an "enter settings" child tagged
        /// "CondOrderList" that calls menuItem_openWidget_Click1. The null check keeps a repeated
        /// Loaded event from replacing the menu. No menu is built when dict_widget_name lacks the
        /// CondOrderList key.
        /// </summary>
        private void BidGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = sender as Grid;

                string text;
                if (grid.ContextMenu == null && dict_widget_name.TryGetValue("CondOrderList", out text))
                {
                    //初始化ContextMenu
                    ContextMenu cm = new ContextMenu();
                    grid.ContextMenu = cm;

                    
                    //创建选项1
                    var item_list = new MenuItem();
                    item_list.Header = text;
                    item_list.FontSize = 13;

                    var item_opensetting = new MenuItem();
                    item_opensetting.Header = I4Framework.Func.GetResource("FlashOrderBox.EnterSettingWindow", "进入设置").ToString();
                    // This Tag is what the click handler checks, and it is the one child the
                    // template rebuild keeps when it clears the others.
                    item_opensetting.Tag = "CondOrderList";
                    item_opensetting.FontSize = 13;
                    item_opensetting.Click += new RoutedEventHandler(menuItem_openWidget_Click1);
                    item_list.Items.Add(item_opensetting);

                    cm.Items.Add(item_list);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the same menu for the ask column; the only difference is that it wires
        /// menuItem_openWidget_Click2.
        /// </summary>
        private void AskGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = sender as Grid;

                string text;
                if (grid.ContextMenu == null && dict_widget_name.TryGetValue("CondOrderList", out text))
                {
                    //初始化ContextMenu
                    ContextMenu cm = new ContextMenu();
                    grid.ContextMenu = cm;

                    
                    //创建选项1
                    var item_list = new MenuItem();
                    item_list.Header = text;
                    item_list.FontSize = 13;
                    
                    var item_opensetting = new MenuItem();
                    item_opensetting.Header = I4Framework.Func.GetResource("FlashOrderBox.EnterSettingWindow", "进入设置").ToString();
                    item_opensetting.Tag = "CondOrderList";
                    item_opensetting.FontSize = 13;
                    item_opensetting.Click += new RoutedEventHandler(menuItem_openWidget_Click2);
                    item_list.Items.Add(item_opensetting);

                    cm.Items.Add(item_list);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the spread legs from comboBox_spreadAccount. Each SymbolItemView with a trading
        /// account stores its broker and account under its ID, A through E, and when it has a
        /// symbol it adds a "symbol,broker-account,qty" entry to list_spread_symbol_acc. Legs
        /// without an account are only logged. The collected values are then compared with the
        /// stored fields, and the position report is reloaded only when one changed and
        /// FilterPositionReportByAccount is on. A spread quantity recalculation is always queued.
        /// </summary>
        public void GetSpreadAccount()
        {
            // The locals start empty, so a leg that is missing or has no account clears its
            // matching field below instead of keeping an old value.
            string BrokerIDA = "";
            string BrokerIDB = "";
            string BrokerIDC = "";
            string BrokerIDD = "";
            string BrokerIDE = "";
            string accountA = "";
            string accountB = "";
            string accountC = "";
            string accountD = "";
            string accountE = "";
            // The leg list is rebuilt from scratch on every call, so its order follows the combo
            // box items.
            list_spread_symbol_acc.Clear();
            foreach (var item in comboBox_spreadAccount.Items)
            {
                var p = item as SymbolItemView;
                if(p != null)
                {
                    if(p.viewModel.TradingAccount == null)
                    {
                        commonLogs.Debug(this, "[GetSpreadAccount] " + p.viewModel.ID); 
                    }
                    else
                    {
                        commonLogs.Debug(this, "[GetSpreadAccount] " + p.viewModel.ID + " " + p.viewModel.TradingAccount.AccountId); 
                    }
                    if (p.viewModel.TradingAccount != null)
                    {
                        // An ID outside A to E stores no broker or account field, though its
                        // symbol entry is still added. If two items share an ID, the later one
                        // wins.
                        switch (p.viewModel.ID)
                        {
                            case "A":
                                BrokerIDA = p.viewModel.TradingAccount.BrokerId;
                                accountA = p.viewModel.TradingAccount.AccountId;
                                break;
                            case "B":
                                BrokerIDB = p.viewModel.TradingAccount.BrokerId;
                                accountB = p.viewModel.TradingAccount.AccountId;
                                break;
                            case "C":
                                BrokerIDC = p.viewModel.TradingAccount.BrokerId;
                                accountC = p.viewModel.TradingAccount.AccountId;
                                break;
                            case "D":
                                BrokerIDD = p.viewModel.TradingAccount.BrokerId;
                                accountD = p.viewModel.TradingAccount.AccountId;
                                break;
                            case "E":
                                BrokerIDE = p.viewModel.TradingAccount.BrokerId;
                                accountE = p.viewModel.TradingAccount.AccountId;
                                break;
                        }
                        
                        if(!string.IsNullOrEmpty(p.viewModel.Symbol))
                        {
                            // Example: broker "B1", account "1001" and OrderQty 2 give the
                            // converted symbol followed by ",B1-1001,2".
                            list_spread_symbol_acc.Add(ConvertFromHOT(p.viewModel.Symbol) + "," + p.viewModel.TradingAccount.BrokerId + "-" + p.viewModel.TradingAccount.AccountId + "," + p.viewModel.OrderQty.ToString());
                        }
                    }
                }
            }

            // change becomes true if any of the ten broker or account values differs from its
            // stored field, and each differing field is updated as it is found.
            bool change = false;
            if (this.BrokerIDA != BrokerIDA)
            {
                change = true;
                this.BrokerIDA = BrokerIDA;
            }
            if (this.BrokerIDB != BrokerIDB)
            {
                change = true;
                this.BrokerIDB = BrokerIDB;
            }
            if (this.BrokerIDC != BrokerIDC)
            {
                change = true;
                this.BrokerIDC = BrokerIDC;
            }
            if (this.BrokerIDD != BrokerIDD)
            {
                change = true;
                this.BrokerIDD = BrokerIDD;
            }
            if (this.BrokerIDE != BrokerIDE)
            {
                change = true;
                this.BrokerIDE = BrokerIDE;
            }

            if (this.AccountA != accountA)
            {
                change = true;
                this.AccountA = accountA;
            }
            if (this.AccountB != accountB)
            {
                change = true;
                this.AccountB = accountB;
            }
            if (this.AccountC != accountC)
            {
                change = true;
                this.AccountC = accountC;
            }
            if (this.AccountD != accountD)
            {
                change = true;
                this.AccountD = accountD;
            }
            if (this.AccountE != accountE)
            {
                change = true;
                this.AccountE = accountE;
            }
            commonLogs.Debug(this, "[GetSpreadAccount] " + string.Format("{0}-{1},{2}-{3},{4}-{5},{6}-{7},{8}-{9}", BrokerIDA, accountA, BrokerIDB, accountB, BrokerIDC, accountC, BrokerIDD, accountD, BrokerIDE, accountE));
            // The report is reloaded only when positions are filtered by account and an account
            // actually changed; otherwise the existing report stays.
            if (viewModel.FilterPositionReportByAccount)
            {
                if (change)
                {
                    ReLoadReport();
                }
            }
            // Queued even when nothing changed, so every call refreshes the spread quantity and
            // profit.
            AddCalcSpreadPositionQtyQueue();
        }

        /// <summary>
        /// Each left click flips spread_pnl_mode between 0 and 1 and shows the matching pair of
        /// controls. Mode 0 shows text_spread_pnl and textBox_spreadPnl, and mode 1 shows the
        /// second pair. Any value other than 0 becomes 0.
        /// </summary>
        private void stackPanel_spread_pnl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(spread_pnl_mode == 0)
            {
                spread_pnl_mode = 1;
            }
            else
            {
                spread_pnl_mode = 0;
            }

            if (spread_pnl_mode == 1)
            {
                text_spread_pnl.Visibility = Visibility.Collapsed;
                textBox_spreadPnl.Visibility = Visibility.Collapsed;
                text_spread_pnl2.Visibility = Visibility.Visible;
                textBox_spreadPnl2.Visibility = Visibility.Visible;
            }
            else
            {
                text_spread_pnl.Visibility = Visibility.Visible;
                textBox_spreadPnl.Visibility = Visibility.Visible;
                text_spread_pnl2.Visibility = Visibility.Collapsed;
                textBox_spreadPnl2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes the template entries under the first item of the bid menu. Every child
        /// MenuItem with a non-null Tag other than "CondOrderList" is removed. Then one item is
        /// added per section of ConditionOrderTemplate.ini in the application root, tagged with the
        /// section name and wired to Item_condOrderList_template_Click_Bid. Without the file, only
        /// the settings entry remains.
        /// </summary>
        private void Grid_ContextMenuOpening_Bid(object sender, ContextMenuEventArgs e)
        {
            var cm = (sender as Grid).ContextMenu;

            if (cm.Items.Count > 0)
            {
                var item = cm.Items[0] as MenuItem;
                // The children are copied to a list first, because removing from Items while
                // enumerating it directly would throw.
                var list = item.Items.Cast<object>().ToList();
                foreach (var child in list)
                {
                    var mi = child as MenuItem;
                    if (mi != null && mi.Tag != null && mi.Tag.ToString() != "CondOrderList")
                    {
                        item.Items.Remove(mi);
                    }
                }

                var fpath = I4Framework.Prop.AppRootPath + "ConditionOrderTemplate.ini";
                if (System.IO.File.Exists(fpath))
                {
                    var sections = TCoreAPI.Util.ReadSections(fpath);
                    if (sections != null)
                    {
                        foreach (var section in sections)
                        {
                            var name = TCoreAPI.Util.ReadString(section, "Name", "", fpath, "utf-8");
                            var templateItem = new MenuItem();
                            // Dots are stripped from the Name value for display, so "Grid.Break"
                            // shows as "GridBreak".
                            templateItem.Header = name.Replace(".", "");
                            templateItem.Tag = section;
                            templateItem.FontSize = 13;
                            templateItem.Click += new RoutedEventHandler(Item_condOrderList_template_Click_Bid);
                            // Inserting at Count - 1 keeps the settings entry last and the
                            // templates in file order. With only the settings entry present, the
                            // first template goes to index 0, the second to index 1, and so on.
                            item.Items.Insert(item.Items.Count - 1, templateItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rebuild for the ask menu, wiring each template to
        /// Item_condOrderList_template_Click_Ask.
        /// </summary>
        private void Grid_ContextMenuOpening_Ask(object sender, ContextMenuEventArgs e)
        {
            var cm = (sender as Grid).ContextMenu;

            if (cm.Items.Count > 0)
            {
                var item = cm.Items[0] as MenuItem;
                var list = item.Items.Cast<object>().ToList();
                foreach (var child in list)
                {
                    var mi = child as MenuItem;
                    if (mi != null && mi.Tag != null && mi.Tag.ToString() != "CondOrderList")
                    {
                        item.Items.Remove(mi);
                    }
                }

                var fpath = I4Framework.Prop.AppRootPath + "ConditionOrderTemplate.ini";
                if (System.IO.File.Exists(fpath))
                {
                    var sections = TCoreAPI.Util.ReadSections(fpath);
                    if (sections != null)
                    {
                        foreach (var section in sections)
                        {
                            var name = TCoreAPI.Util.ReadString(section, "Name", "", fpath, "utf-8");
                            var templateItem = new MenuItem();
                            templateItem.Header = name.Replace(".", "");
                            templateItem.Tag = section;
                            templateItem.FontSize = 13;
                            templateItem.Click += new RoutedEventHandler(Item_condOrderList_template_Click_Ask);
                            item.Items.Insert(item.Items.Count - 1, templateItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the condition-order list widget for a template chosen from the bid menu. The event
        /// matches menuItem_openWidget_Click1 with Lots 1, plus a Param holding compact JSON with
        /// the template's section name; for example, section "T1" gives {"template":"T1"}. Nothing
        /// is sent when no symbol is subscribed.
        /// </summary>
        private void Item_condOrderList_template_Click_Bid(object sender, RoutedEventArgs e)
        {
            // The Tag set during the menu rebuild holds the ini section name.
            var x = (sender as MenuItem).Tag.ToString();
            if (!string.IsNullOrEmpty(SubedSymbol))
            {
                var arg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                arg.Symbol = SubedSymbol;
                arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;
                
                if (m_tradingAccount != null)
                {
                    arg.BrokerId = m_tradingAccount.BrokerId;
                    arg.AccountId = m_tradingAccount.AccountId;
                }

                arg.Lots = 1; // 加号

                arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
                Newtonsoft.Json.Linq.JObject joParam = new Newtonsoft.Json.Linq.JObject();
                joParam["template"] = x;
                arg.Param = joParam.ToString(Newtonsoft.Json.Formatting.None);
                eventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
            }
        }

        /// <summary>
        /// Ask-side template click, identical to the bid version except that Lots is -1.
        /// </summary>
        private void Item_condOrderList_template_Click_Ask(object sender, RoutedEventArgs e)
        {
            var x = (sender as MenuItem).Tag.ToString();
            if (!string.IsNullOrEmpty(SubedSymbol))
            {
                var arg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                arg.Symbol = SubedSymbol;
                arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;
                
                if (m_tradingAccount != null)
                {
                    arg.BrokerId = m_tradingAccount.BrokerId;
                    arg.AccountId = m_tradingAccount.AccountId;
                }

                arg.Lots = -1; // 减号
                
                arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
                Newtonsoft.Json.Linq.JObject joParam = new Newtonsoft.Json.Linq.JObject();
                joParam["template"] = x;
                arg.Param = joParam.ToString(Newtonsoft.Json.Formatting.None);
                eventPlatformFactory.FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
            }
        }

        /// <summary>
        /// Runs on every value change of the spread tick-size box, but acts only once
        /// ModifiedSpreadTickSize has been set by a spin or by typed input. It copies
        /// SpreadTickSize into ticksize, counts its decimal places from the string form, stores
        /// that count and redraws through ToLastPrice(true).
        /// </summary>
        private void decimalUpDown_spreadTickSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (viewModel.ModifiedSpreadTickSize)
            {
                ticksize = viewModel.SpreadTickSize;
                string ss = ticksize.ToString();
                // Example: 0.25 gives "0.25", with the point at index 1, so 4 - 1 - 1 = 2 digits.
                // A value of 5 has no point and gives 0. A decimal keeps trailing zeros, so 0.50
                // counts as 2 digits.
                if (ss.IndexOf('.') > 0)
                {
                    digit_len = ss.Length - ss.IndexOf('.') - 1;
                }
                else
                {
                    digit_len = 0;
                }

                spread_tick_size_digit = digit_len;
                ToLastPrice(true);
            }
        }

        /// <summary>
        /// Marks the tick size as user-modified so that ValueChanged applies it.
        /// </summary>
        private void decimalUpDown_spreadTickSize_Spinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            viewModel.ModifiedSpreadTickSize = true;
        }

        private void decimalUpDown_spreadTickSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            viewModel.ModifiedSpreadTickSize = true;
        }

        /// <summary>
        /// Queues a recalculation request. The first request creates and starts a
        /// Worker_CalcSpreadPositionQty for this view, and later requests call Resume on that
        /// worker instead of creating another.
        /// </summary>
        private void AddCalcSpreadPositionQtyQueue()
        {
            queue_CalcSpreadPositionQty.Enqueue(1);

            if (worker_CalcSpreadPositionQty == null)
            {
                worker_CalcSpreadPositionQty = new Worker_CalcSpreadPositionQty(this);
                worker_CalcSpreadPositionQty.Start();
            }
            else
            {
                worker_CalcSpreadPositionQty.Resume();
            }
        }
        
        /// <summary>
        /// Drains the request queue completely before each calculation, so any number of requests
        /// queued together cost one TradeAPI call. After the calculation it sleeps one second and
        /// loops again if new requests arrived meanwhile. It returns when a check finds the queue
        /// empty.
        /// </summary>
        public void CalcSpreadPositionQty()
        {
            while (queue_CalcSpreadPositionQty.Count > 0)
            {
                object i;
                while (queue_CalcSpreadPositionQty.Count > 0)
                {
                    queue_CalcSpreadPositionQty.TryDequeue(out i);
                }

                // Skipped outside spread mode or when there are no legs, but the queue is still
                // drained and the one-second pause still applies.
                if (IsSpread && list_spread_symbol_acc.Count > 0)
                {
                    // The leg list is copied with ToList before the call. Result slots 0 and 1 are
                    // the two directional quantities, slots 2 and 3 the two profit figures, and
                    // slot 4 is read as spreadMargin.
                    var result = TradeAPI.CalcSpreadPositionQty(list_spread_symbol_acc.ToList());
                    int buySellQty = (int)result[0];
                    int sellBuyQty = (int)result[1];
                    decimal spreadPnl = result[2];
                    decimal spreadPnl2 = result[3];
                    decimal spreadMargin = result[4];
                    // Net spread quantity: 5 buy-sell against 2 sell-buy gives 3, and 1 against 4
                    // gives -3.
                    viewModel.SpreadQty = buySellQty - sellBuyQty;

                    // Profit uses two decimals unless MarginIsIntegerType reads "Integer", in
                    // which case it uses none. In an en-US culture, 1234.56 shows as "1,234.56" or
                    // "1,235" respectively.
                    string spelen = "N2";
                    if (_gobalSetting != null)
                    {
                        if (_gobalSetting.MarginIsIntegerType.ToString() == "Integer")
                        {
                            spelen = "N0";
                        }
                        else if (_gobalSetting.MarginIsIntegerType.ToString() == "N2")
                        {
                            spelen = "N2";
                        }
                    }
                    viewModel.SpreadPnl = spreadPnl.ToString(spelen);
                    viewModel.SpreadPnl2 = spreadPnl2.ToString(spelen);
                }

                System.Threading.Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// 切换显示价差列表/账户持仓列表
        /// </summary>
        public void DoReLoadReportByFilterAccountSetting()
        {
            // In spread mode the filter setting picks between grid_spreadPosition and
            // grid_spreadPosition_allAccount. Outside spread mode the visibility is left as it is,
            // but the report is still reloaded.
            if (IsSpread)
            {
                if (viewModel.FilterPositionReportByAccount)
                {
                    grid_spreadPosition.Visibility = Visibility.Visible;
                    grid_spreadPosition_allAccount.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_spreadPosition.Visibility = Visibility.Collapsed;
                    grid_spreadPosition_allAccount.Visibility = Visibility.Visible;
                }
            }
            ReLoadReport();
        }
        
        /// <summary>
        /// Starts the tradable-time check on a System.Threading.Timer, first after 500 ms and then
        /// every 5000 ms. A second call re-arms the existing timer instead of creating another, so
        /// only one timer runs. The callback runs on a thread-pool thread, not the UI thread.
        /// </summary>
        public void StartCheckTradableTime()
        {
            if (timer == null)
            {
                timer = new System.Threading.Timer(CheckTradableTime, null, 500, 5000);
            }
            else
            {
                timer.Change(500, 5000);
            }
        }
        
        /// <summary>
        /// Copies the select-all checkbox value to every entry in accountDatas.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            foreach (var i in accountDatas)
            {
                i.Enable = viewModel.SelectAllAccount;
            }
        }
        
        /// <summary>
        /// After a single account checkbox changes, the view model recomputes the select-all state.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            viewModel.UpdateSelectAllAccountStatus();
        }
        
        /// <summary>
        /// Timer callback that sets the overall Status. It is 2 whenever RongDuanSymbol is
        /// non-empty; otherwise it is the result of IsAllSymbolTradableNow, 1 when every leg is
        /// within its trading hours and 0 otherwise. The per-leg statuses are refreshed by the call
        /// in both branches. Any exception is swallowed, so the timer keeps firing.
        /// </summary>
        private void CheckTradableTime(object state)
        {
            try
            {
                if (!string.IsNullOrEmpty(RongDuanSymbol))
                {
                    int status = IsAllSymbolTradableNow(list_spread_symbol);
                    viewModel.Status = 2;
                }
                else
                {
                    int status = IsAllSymbolTradableNow(list_spread_symbol);
                    viewModel.Status = status;
                }
            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Sets Status1 to Status5 for the first five symbols and returns 1 only when every
        /// non-empty symbol is inside one of its trading sessions. A symbol listed in the
        /// semicolon-separated RongDuanSymbol gets status 2 and does not count against the result,
        /// and an empty symbol is skipped entirely. Symbols past index 4 affect only the return
        /// value. Any exception, including a null RongDuanSymbol or a session without '~', makes it
        /// return 0.
        /// </summary>
        private int IsAllSymbolTradableNow(List<string> symbols)
        {
            try
            {
                var now = GetTimeNow();
                bool all = true;
                string[] RongDuanSymbols = RongDuanSymbol.Split(';');
                for (int i = 0; i < symbols.Count; i++)
                {
                    var symbol = symbols[i];
                    if (!string.IsNullOrEmpty(symbol))
                    {
                        if (RongDuanSymbols.Contains(symbol)) 
                        {
                            switch (i)
                            {
                                case 0:
                                    viewModel.Status1 = 2;
                                    break;
                                case 1:
                                    viewModel.Status2 = 2;
                                    break;
                                case 2:
                                    viewModel.Status3 = 2;
                                    break;
                                case 3:
                                    viewModel.Status4 = 2;
                                    break;
                                case 4:
                                    viewModel.Status5 = 2;
                                    break;
                            }
                            continue;
                        }
                        
                        // TradableTime is split on ';' into sessions, each written as start~end in
                        // hours and minutes.
                        string tradeTimeTemp = TCoreAPI.Util.GetInstrumentInfo(symbol).TradableTime;
                        var TradableTimes = tradeTimeTemp.Split(';');
                        bool result = false;
                        var name = TCoreAPI.Util.GetSymbolName(symbol);
                        foreach (string tradeTime in TradableTimes)
                        {
                            string startStr = tradeTime.Split('~')[0];
                            string endStr = tradeTime.Split('~')[1];
                            // DateTime.Parse gives a time of unspecified kind, which ToLocalTime
                            // treats as UTC, so session times are read as UTC and moved to the
                            // local clock. The next two lines keep only the local HH:mm and pin it
                            // to today's date. Example: "13:00" on a UTC+8 machine becomes 21:00
                            // today.
                            DateTime start = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", now, startStr)).ToLocalTime(); //本地化
                            DateTime end = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", now, endStr)).ToLocalTime(); //本地化
                            start = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", now, start.ToString("HH:mm")));
                            end = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", now, end.ToString("HH:mm")));
                            // A session whose end falls before its start crosses midnight. Example
                            // 21:00~02:30: at 01:00, now is before the end, so the start moves
                            // back to 21:00 yesterday; at 22:00, the end moves forward to 02:30
                            // tomorrow.
                            if (end < start)
                            {
                                if (now <= end)
                                    start = start.AddDays(-1);
                                else
                                    end = end.AddDays(1);
                            }

                            // Both bounds are inclusive, and the first matching session ends the
                            // search.
                            if (now >= start && now <= end)
                            {
                                result = true;
                                break;
                            }
                        }
                        // all stays true only while every checked symbol has a matching session.
                        all = all && result;

                        switch (i)
                        {
                            case 0:
                                viewModel.Status1 = result ? 1 : 0;
                                break;
                            case 1:
                                viewModel.Status2 = result ? 1 : 0;
                                break;
                            case 2:
                                viewModel.Status3 = result ? 1 : 0;
                                break;
                            case 3:
                                viewModel.Status4 = result ? 1 : 0;
                                break;
                            case 4:
                                viewModel.Status5 = result ? 1 : 0;
                                break;
                        }
                    }
                }
                if (all)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }
    }
}
