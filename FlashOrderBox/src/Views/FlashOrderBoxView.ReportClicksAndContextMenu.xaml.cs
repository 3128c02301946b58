/*
 * Handles clicks, context menus and account actions on a price-ladder order box that lists quotes
 * by price. Clicking the report cell for a price shows a popup of that price's bid or ask fills.
 * Clicking the report text either starts a price change or places a new order. Strategy check
 * boxes switch the order buttons on and off. Context menus pick the optional grid columns and the
 * number of ticks to merge, and store those choices in the user settings file. Other handlers
 * close or lock the net position, lock the trading account and announce that lock through the
 * event platform. The isColumnHeader flag ties the right-click handlers together: the preview
 * handler sets it and ContextMenuOpening reads it and then clears it.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using DataGridColumnsView = OrderTicket.Views.DataGridColumnsView;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Runs for each strategy check box. It first resets all four strategy labels and colours
        /// and rebuilds the button states, then marks the chosen strategy. Because the labels are
        /// reloaded from resources on every click, the "√ " prefix added below is never added
        /// twice.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            #region set init
            // Each label is reset to its resource text, with the literal as a fallback. Only the
            // selected label gets the check mark again further down.
            tBtn_atm1.Content = Func.GetResource("FlashOrderBox.ATMStrategy1", "成交追踪").ToString();
            tBtn_atm2.Content = Func.GetResource("FlashOrderBox.ATMStrategy2", "网格策略").ToString();
            tBtn_atm3.Content = Func.GetResource("FlashOrderBox.ATMStrategy3", "铺价委托").ToString();
            tBtn_atm4.Content = Func.GetResource("FlashOrderBox.ATMStrategy4", "Gamma Scapling").ToString();

            CheckBox cb = sender as CheckBox;
            tBtn_atm1.Foreground = Brushes.White;
            tBtn_atm2.Foreground = Brushes.White;
            tBtn_atm3.Foreground = Brushes.White;
            tBtn_atm4.Foreground = Brushes.White;
            // Both stop buttons start out enabled. The position-effect tag then turns one side
            // off: tag "10" disables the buy stop and tag "11" disables the sell stop.
            viewModel.EnableBuySTP = true;
            viewModel.EnableSellSTP = true;
            ComboBoxItem comboBoxItem = combobox_PositionEffect.SelectedItem as ComboBoxItem;
            if (comboBoxItem.Tag.ToString() == "10")    //"BthClose"
            {
                viewModel.EnableBuySTP = false;
            }
            else if (comboBoxItem.Tag.ToString() == "11")   //"SthClose"
            {
                viewModel.EnableSellSTP = false;
            }
            btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
            btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
            // The plain buy/sell and market buttons follow the view model's EnableBuy and
            // EnableSell flags. This method only reads those flags and never sets them.
            btn_BuyOne.IsEnabled = viewModel.EnableBuy;
            btn_SellOne.IsEnabled = viewModel.EnableSell;
            btn_BuyMarketTIF.IsEnabled = viewModel.EnableBuy;
            btn_SellMarketTIF.IsEnabled = viewModel.EnableSell;
            #endregion

            // Checking a box stores its Tag ("1" to "4") in ATM_Strategy and leaves exactly one
            // Selected_ATM flag true. A tag outside that range clears all four flags.
            if (cb.IsChecked == true)
            {
                ATM_Strategy = cb.Tag.ToString();
                viewModel.Selected_ATM1 = false;
                viewModel.Selected_ATM2 = false;
                viewModel.Selected_ATM3 = false;
                viewModel.Selected_ATM4 = false;
                if (ATM_Strategy == "1")
                {
                    viewModel.Selected_ATM1 = true;
                    tBtn_atm1.Content = "√ " + tBtn_atm1.Content.ToString();
                    tBtn_atm1.Foreground = Brushes.DarkRed;
                }
                else if (ATM_Strategy == "2")
                {
                    viewModel.Selected_ATM2 = true;
                    tBtn_atm2.Content = "√ " + tBtn_atm2.Content.ToString();
                    tBtn_atm2.Foreground = Brushes.DarkRed;
                    btn_BuyOne.IsEnabled = false;
                    btn_SellOne.IsEnabled = false;
                    btn_BuyMarketTIF.IsEnabled = false;
                    btn_SellMarketTIF.IsEnabled = false;
                    viewModel.EnableBuySTP = false;
                    viewModel.EnableSellSTP = false;
                    btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
                    btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
                }
                else if (ATM_Strategy == "3")
                {
                    viewModel.Selected_ATM3 = true;
                    tBtn_atm3.Content = "√ " + tBtn_atm3.Content.ToString();
                    tBtn_atm3.Foreground = Brushes.DarkRed;
                    btn_BuyOne.IsEnabled = false;
                    btn_SellOne.IsEnabled = false;
                    btn_BuyMarketTIF.IsEnabled = false;
                    btn_SellMarketTIF.IsEnabled = false;
                    viewModel.EnableBuySTP = false;
                    viewModel.EnableSellSTP = false;
                    btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
                    btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
                }
                else if (ATM_Strategy == "4")
                {
                    viewModel.Selected_ATM4 = true;
                    tBtn_atm4.Content = "√ " + tBtn_atm4.Content.ToString();
                    tBtn_atm4.Foreground = Brushes.DarkRed;
                    btn_BuyOne.IsEnabled = false;
                    btn_SellOne.IsEnabled = false;
                    btn_BuyMarketTIF.IsEnabled = false;
                    btn_SellMarketTIF.IsEnabled = false;
                    viewModel.EnableBuySTP = false;
                    viewModel.EnableSellSTP = false;
                    btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
                    btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
                }
            }
            else
            {
                // Unchecking clears the strategy code, uid and the three OCO dictionaries. The
                // Selected_ATM flags and button states stay as the init region left them.
                ATM_Strategy = "";
                uid = "";
                dict_oco_buy.Clear();
                dict_oco_order.Clear();
                dict_oco_sell.Clear();
            }
        }

        /// <summary>
        /// Toggles a popup listing the buy-side (Side == 1) fills at the clicked bid row. A click
        /// while the popup is open only closes it, so each click alternates between showing and
        /// hiding.
        /// </summary>
        private void border_ReportBuy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (floatingTipReport.IsOpen)
            {
                floatingTipReport.IsOpen = false;
                return;
            }
            Border border = sender as Border;
            Grid targetGrid = border.Parent as Grid;
            decimal price;
            price = 0;
            // The row price comes from the Border's Tag. If parsing fails, price stays 0 and the
            // lookup uses 0.
            decimal.TryParse(border.Tag.ToString(), out price);

            listBox.Items.Clear();

            // When ticks are merged, dict_bid_merge_price maps a displayed price to the raw prices
            // folded into it, and the fills of every raw price are collected. This branch reads
            // execution reports only when not in spread mode.
            if (dict_bid_merge_price.ContainsKey(price))
            {
                foreach (decimal target_price in dict_bid_merge_price[price])
                {
                    if (!IsSpread)
                    {
                        foreach (ExecutionReport report in reportHelper.GetExecutionReportList(target_price))
                        {
                            if (report.Side == 1)
                            {
                                ReportListItem item = new ReportListItem(report);
                                listBox.Items.Add(item);
                            }
                        }
                    }
                }
            }
            else if (IsSpread)
            {
                foreach (SpreadReport report in reportHelper.GetSpreadReportList(price))
                {
                    if (report.Side == 1)
                    {
                        ReportListItem item = new ReportListItem(report);
                        listBox.Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (ExecutionReport report in reportHelper.GetExecutionReportList(price))
                {
                    if (report.Side == 1)
                    {
                        ReportListItem item = new ReportListItem(report);
                        listBox.Items.Add(item);
                    }
                }
            }

            // The popup opens only when at least one fill was found. It is anchored below the
            // row's parent Grid and moved up 20 pixels so it overlaps the row.
            if (listBox.Items.Count > 0)
            {
                floatingTipReport.PlacementTarget = targetGrid;
                floatingTipReport.Placement = PlacementMode.Bottom;
                floatingTipReport.VerticalOffset = -20;
                floatingTipReport.IsOpen = true;
            }
        }

        /// <summary>
        /// Mirror of the buy handler for the ask side. It reads dict_ask_merge_price and keeps only
        /// reports with Side == 2.
        /// </summary>
        private void border_ReportSell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (floatingTipReport.IsOpen)
            {
                floatingTipReport.IsOpen = false;
                return;
            }
            Border border = sender as Border;
            Grid targetGrid = border.Parent as Grid;
            decimal price;
            price = 0;
            decimal.TryParse(border.Tag.ToString(), out price);

            listBox.Items.Clear();

            if (dict_ask_merge_price.ContainsKey(price))
            {
                foreach (decimal target_price in dict_ask_merge_price[price])
                {
                    if (!IsSpread)
                    {
                        foreach (ExecutionReport report in reportHelper.GetExecutionReportList(target_price))
                        {
                            if (report.Side == 2)
                            {
                                ReportListItem item = new ReportListItem(report);
                                listBox.Items.Add(item);
                            }
                        }
                    }
                }
            }
            else if (IsSpread)
            {
                foreach (SpreadReport report in reportHelper.GetSpreadReportList(price))
                {
                    if (report.Side == 2)
                    {
                        ReportListItem item = new ReportListItem(report);
                        listBox.Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (ExecutionReport report in reportHelper.GetExecutionReportList(price))
                {
                    if (report.Side == 2)
                    {
                        ReportListItem item = new ReportListItem(report);
                        listBox.Items.Add(item);
                    }
                }
            }

            if (listBox.Items.Count > 0)
            {
                floatingTipReport.PlacementTarget = targetGrid;
                floatingTipReport.Placement = PlacementMode.Bottom;
                floatingTipReport.VerticalOffset = -20;
                floatingTipReport.IsOpen = true;
            }
        }

        /// <summary>
        /// Clicking the buy report text starts a price change for working orders at this price, or
        /// places a new order. It does nothing in spread mode or while a price change is already
        /// pending, and in those cases the event is left unhandled.
        /// </summary>
        private void text_BuyReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSpread)
            {
                return;
            }

            if (enableChangePrice)
            {
                return;
            }

            TextBlock textBlock = sender as TextBlock;
            decimal price;
            price = 0;
            decimal.TryParse(textBlock.Tag.ToString(), out price);
            // ReplaceChangePriceToNewOrder is read from the "FlashOrderBox" section on every
            // click, so a change in the settings file applies at once. The default "0" selects the
            // price-change mode.
            string ReplaceChangePriceToNewOrder = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file, "utf-8", 1024);
            // Price-change mode needs a positive price. A Tag that fails to parse gives 0, so
            // neither branch runs and only the event is marked handled.
            if (ReplaceChangePriceToNewOrder == "0" && price > 0)
            {
                ChangeOrderPrice = price;
                enableChangePrice = true;
                // While enableChangePrice is set, every quote row shows the buy change-price
                // cursor. The cursor is ScrollNS when drag-to-change is on and Pen otherwise,
                // which tells the user how the new price will be picked.
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    if (EnableDragChangePrice)
                    {
                        QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = Cursors.ScrollNS;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = Cursors.Pen;
                    }
                }
            }
            else if (ReplaceChangePriceToNewOrder == "1")
            {
                // In mode "1" the click is passed to the bid grid's own click handler, with the
                // text's parent Grid as sender and null event args. That handler must therefore
                // accept null args.
                Grid grid = textBlock.Parent as Grid;
                if (grid != null)
                {
                    Grid_MouseLeftButtonDown_Bid(grid, null);
                }
            }
            // Marking the event handled stops it from bubbling to parent elements after it has
            // been handled here.
            e.Handled = true;
        }

        /// <summary>
        /// Sell-side mirror of text_BuyReport_MouseLeftButtonDown. It sets ChangeSellPriceCursor
        /// and forwards mode "1" to Grid_MouseLeftButtonDown_Ask.
        /// </summary>
        private void text_SellReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSpread)
            {
                return;
            }

            if (enableChangePrice)
            {
                return;
            }

            TextBlock textBlock = sender as TextBlock;
            decimal price;
            price = 0;
            decimal.TryParse(textBlock.Tag.ToString(), out price);
            string ReplaceChangePriceToNewOrder = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file, "utf-8", 1024);
            if (ReplaceChangePriceToNewOrder == "0" && price > 0)
            {
                ChangeOrderPrice = price;
                enableChangePrice = true;
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    if (EnableDragChangePrice)
                    {
                        QuoteDataGridItemsSource[i].ChangeSellPriceCursor = Cursors.ScrollNS;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].ChangeSellPriceCursor = Cursors.Pen;
                    }
                }
            }
            else if (ReplaceChangePriceToNewOrder == "1")
            {
                Grid grid = textBlock.Parent as Grid;
                if (grid != null)
                {
                    Grid_MouseLeftButtonDown_Ask(grid, null);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a DataGridCell or a
        /// DataGridColumnHeader, and records whether it was a header. Running on the preview pass
        /// sets isColumnHeader before ContextMenuOpening reads it to decide whether the menu may
        /// open.
        /// </summary>
        private void myDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            isColumnHeader = false;
            DependencyObject source = (DependencyObject)e.OriginalSource;

            // The walk ends at the first cell or header found, or at null when the click was
            // outside both. In either non-header case isColumnHeader stays false.
            while ((source != null) && ((source is DataGridCell == false) && (source is DataGridColumnHeader == false)))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            if (source == null)
            {
                return;
            }
            if (source is DataGridColumnHeader)
            {
                isColumnHeader = true;
                return;
            }
        }

        /// <summary>
        /// Sends a market order to close the net position of the current symbol. It runs only when
        /// an account is selected, a symbol is set and SumQty is non-zero.
        /// </summary>
        private void btn_closeNet_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAccount != null && !string.IsNullOrEmpty(Symbol) && SelectedAccount.SumQty != 0)
            {
                List<string> account_list = new List<string>();
                // For an account group, the request carries every enabled member as
                // "BrokerID-Account". If no member is enabled, nothing is sent. For a single
                // account the list is passed empty.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (AccountData data in accountDatas)
                    {
                        if (data.Enable)
                        {
                            account_list.Add(data.BrokerID + "-" + data.Account);
                        }
                    }
                    if (account_list.Count == 0)
                    {
                        return;
                    }
                }

                var selectedItem = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                // The time in force comes from the Tag of the selected combo item.
                // SwitchTimeInForce maps an unknown tag to the enum's zero value.
                string tif = selectedItem.Tag.ToString();
                TimeInForce timeInForce = SwitchTimeInForce(tif);
                // The extra parameters are sent as compact JSON, for example
                // {"UserKey3":"FlashOrderBoxView"}, to mark the order as coming from this view.
                JObject extParams = new JObject();
                extParams["UserKey3"] = "FlashOrderBoxView";
                TradeAPI.CloseNetPosition(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, OrderType.Market, timeInForce, extParams.ToString(Formatting.None), account_list, true);
            }
        }

        /// <summary>
        /// Same checks and account list as btn_closeNet_Click, but calls LockNetPosition. It does
        /// not pass the trailing boolean argument that the close call sends.
        /// </summary>
        private void btn_lockNet_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAccount != null && !string.IsNullOrEmpty(Symbol) && SelectedAccount.SumQty != 0)
            {
                List<string> account_list = new List<string>();
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (AccountData data in accountDatas)
                    {
                        if (data.Enable)
                        {
                            account_list.Add(data.BrokerID + "-" + data.Account);
                        }
                    }
                    if (account_list.Count == 0)
                    {
                        return;
                    }
                }
                var selectedItem = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                string tif = selectedItem.Tag.ToString();
                TimeInForce timeInForce = SwitchTimeInForce(tif);
                JObject extParams = new JObject();
                extParams["UserKey3"] = "FlashOrderBoxView";
                TradeAPI.LockNetPosition(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, OrderType.Market, timeInForce, extParams.ToString(Formatting.None), account_list);
            }
        }

        /// <summary>
        /// Maps a time-in-force tag such as "IOC" to the TimeInForce enum. The match is
        /// case-sensitive, and any other string, including "ioc", returns the enum value 0.
        /// </summary>
        private TimeInForce SwitchTimeInForce(string tif)
        {
            TimeInForce time = 0;
            switch (tif)
            {
                case "ROD":
                    time = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                    break;
                case "IOC":
                    time = TimeInForce.IOC;
                    break;
                case "FOK":
                    time = TimeInForce.FOK;
                    break;
                case "GTC":
                    time = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                    break;
                case "GTD":
                    time = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                    break;
                case "OPG":
                    time = TimeInForce.OPG;
                    break;
                case "GIS":
                    time = TimeInForce.GIS;
                    break;
                case "TFXQ":
                    time = TimeInForce.TFXQ;
                    break;
                default:
                    break;
            }

            return time;
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the context-menu choices for the Greek column and the optional columns. Called
        /// with a menu item as sender, it saves that item's new check state. Called with a null
        /// sender, it restores the menu check marks from the settings file. Both paths then rebuild
        /// column visibility and styles from the saved values.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsSpread)
                {
                    return;
                }
                // The stored values are taken before any write, so the null-sender path can
                // restore check marks from them. "1" means a column is shown and "0" means it is
                // hidden.
                string tq = TCoreAPI.Util.ReadString(user_setting_section, "TradeQuantity", "0", user_setting_file, "utf-8", 1024);
                string vol = TCoreAPI.Util.ReadString(user_setting_section, "Vol", "0", user_setting_file, "utf-8", 1024);
                string upVol = TCoreAPI.Util.ReadString(user_setting_section, "UpVol", "0", user_setting_file, "utf-8", 1024);
                string dnVol = TCoreAPI.Util.ReadString(user_setting_section, "DnVol", "0", user_setting_file, "utf-8", 1024);
                SelectedGreeks = TCoreAPI.Util.ReadString(user_setting_section, "SelectedGreeks", "IV", user_setting_file, "utf-8", 1024);
                if (sender != null)
                {
                    // SelectedGreeks is cleared first. For a Greek item it is then refilled from
                    // the item's Tag if checked, and saved empty if unchecked.
                    SelectedGreeks = "";
                    MenuItem menuItem = sender as MenuItem;
                    if (menuItem.IsChecked)
                    {
                        if (menuItem.Tag.ToString() == "TradeQuantity")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "TradeQuantity", "1", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "Vol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "Vol", "1", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "UpVol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "UpVol", "1", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "DnVol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "DnVol", "1", user_setting_file);
                        }
                        else
                        {
                            // Greek items act like radio buttons: checking one unchecks every
                            // other item in menuItem_greeks except the TradeQuantity entry. Only
                            // the clicked Greek is then saved.
                            foreach (MenuItem item in menuItem_greeks.Items)
                            {
                                if (item != menuItem && item.Tag.ToString() != "TradeQuantity")
                                {
                                    item.IsChecked = false;
                                }
                            }
                            SelectedGreeks = menuItem.Tag.ToString();
                            TCoreAPI.Util.WriteString(user_setting_section, "SelectedGreeks", SelectedGreeks, user_setting_file);
                        }
                    }
                    else
                    {
                        if (menuItem.Tag.ToString() == "TradeQuantity")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "TradeQuantity", "0", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "Vol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "Vol", "0", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "UpVol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "UpVol", "0", user_setting_file);
                        }
                        else if (menuItem.Tag.ToString() == "DnVol")
                        {
                            TCoreAPI.Util.WriteString(user_setting_section, "DnVol", "0", user_setting_file);
                        }
                        else
                        {
                            // Here SelectedGreeks is still the empty string set above, so
                            // unchecking the active Greek saves an empty selection.
                            TCoreAPI.Util.WriteString(user_setting_section, "SelectedGreeks", SelectedGreeks, user_setting_file);
                        }
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(SelectedGreeks))
                    {
                        // Restore path: checks the first Greek item whose Tag matches the saved
                        // selection, skipping items with no Tag.
                        foreach (MenuItem item in menuItem_greeks.Items)
                        {
                            if (item.Tag != null && item.Tag.ToString() == SelectedGreeks)
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                    // TradeQuantity is found in the top-level dataGridContextMenu, while Vol,
                    // UpVol and DnVol are found in menuItem_priceList. Non-MenuItem entries such
                    // as separators are skipped by the as-cast null check.
                    if (tq == "1")
                    {
                        foreach (object view in dataGridContextMenu.Items)
                        {
                            MenuItem item = view as MenuItem;
                            if (item != null && item.Tag != null && item.Tag.ToString() == "TradeQuantity")
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                    if (vol == "1")
                    {
                        foreach (object view in menuItem_priceList.Items)
                        {
                            MenuItem item = view as MenuItem;
                            if (item != null && item.Tag != null && item.Tag.ToString() == "Vol")
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                    if (upVol == "1")
                    {
                        foreach (object view in menuItem_priceList.Items)
                        {
                            MenuItem item = view as MenuItem;
                            if (item != null && item.Tag != null && item.Tag.ToString() == "UpVol")
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                    if (dnVol == "1")
                    {
                        foreach (object view in menuItem_priceList.Items)
                        {
                            MenuItem item = view as MenuItem;
                            if (item != null && item.Tag != null && item.Tag.ToString() == "DnVol")
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                }
                // The selection is read back from the file so both paths work from the stored
                // value. "IV" is the default when the key is missing.
                SelectedGreeks = TCoreAPI.Util.ReadString(user_setting_section, "SelectedGreeks", "IV", user_setting_file, "utf-8", 1024);
                if (!String.IsNullOrEmpty(SelectedGreeks))
                {
                    UpdateGreeks();
                    column5.Header = SelectedGreeks;
                    // Once symbol info is loaded, the Greek column shows only for symbols starting
                    // with "TC.O". Before that it stays visible.
                    if (m_symbolInfoBase != null)
                    {
                        if (m_symbolInfoBase.Symbol.StartsWith("TC.O"))
                        {
                            column5.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            column5.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        column5.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    column5.Visibility = Visibility.Collapsed;
                }
                SetPriceBackground();
                // Index 5 of myDataGrid gets the cell style named after the selected Greek. Any
                // other value leaves the current style in place.
                switch (SelectedGreeks)
                {
                    case "IV":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleIV"] as Style;
                        break;
                    case "Delta":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleDelta"] as Style;
                        break;
                    case "Gamma":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleGamma"] as Style;
                        break;
                    case "Theta":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleTheta"] as Style;
                        break;
                    case "Vega":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleVega"] as Style;
                        break;
                    case "Rho":
                        myDataGrid.Columns[5].CellStyle = Resources["CellStyleRho"] as Style;
                        break;
                    default:
                        break;
                }
                // Each optional column follows its stored flag. A value other than "0" or "1"
                // leaves that column's visibility unchanged.
                tq = TCoreAPI.Util.ReadString(user_setting_section, "TradeQuantity", "0", user_setting_file, "utf-8", 1024);
                if (tq == "0")
                {
                    column6.Visibility = Visibility.Collapsed;
                }
                else if (tq == "1")
                {
                    column6.Visibility = Visibility.Visible;
                }
                vol = TCoreAPI.Util.ReadString(user_setting_section, "Vol", "0", user_setting_file, "utf-8", 1024);
                if (vol == "0")
                {
                    column_vol.Visibility = Visibility.Collapsed;
                }
                else if (vol == "1")
                {
                    column_vol.Visibility = Visibility.Visible;
                }
                upVol = TCoreAPI.Util.ReadString(user_setting_section, "UpVol", "0", user_setting_file, "utf-8", 1024);
                if (upVol == "0")
                {
                    column_upVol.Visibility = Visibility.Collapsed;
                }
                else if (upVol == "1")
                {
                    column_upVol.Visibility = Visibility.Visible;
                }
                dnVol = TCoreAPI.Util.ReadString(user_setting_section, "DnVol", "0", user_setting_file, "utf-8", 1024);
                if (dnVol == "0")
                {
                    column_dnVol.Visibility = Visibility.Collapsed;
                }
                else if (dnVol == "1")
                {
                    column_dnVol.Visibility = Visibility.Visible;
                }
                // SetPriceBackground runs again after the column visibility changes, as well as
                // before the style switch.
                SetPriceBackground();
            }
            catch (Exception ex)
            {
                // Any exception in the menu handling, such as a MenuItem with a null Tag, is
                // logged and the menu stays usable.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Opens the grid context menu straight onto the Greeks submenu. isColumnHeader is set so
        /// the grid's header check treats this the same as a right click on a column header.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isColumnHeader = true;
            dataGridContextMenu.IsOpen = true;
            menuItem_greeks.IsSubmenuOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the account lock. It records the broker and account being locked, or clears them
        /// when unlocking.
        /// </summary>
        private void grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.LockAccount = !viewModel.LockAccount;
            // This runs before lock_brokerID and lock_accountID are set, but the event it sends is
            // queued at ContextIdle. The queued lambda reads the fields after this handler
            // returns, so it still publishes the IDs assigned below.
            UpdateLockAccountStatus();
            lock_brokerID = "";
            lock_accountID = "";
            if (viewModel.LockAccount)
            {
                // With no trading account the lock is still turned on but carries empty IDs.
                if (m_tradingAccount != null)
                {
                    lock_brokerID = m_tradingAccount.BrokerId;
                    lock_accountID = m_tradingAccount.AccountId;
                }
            }
        }

        /// <summary>
        /// 因委託確認會影響按鈕狀態
        /// 在帳戶鎖定更新時
        /// 要重新更新按鈕狀態
        /// </summary>
        public void UpdateLockAccountStatus()
        {
            // While locked, account search is disabled and the lock icon replaces the unlock icon.
            if (viewModel.LockAccount)
            {
                accountSearch.IsEnabled = false;
                img_unlock_acc.Visibility = Visibility.Collapsed;
                img_lock_acc.Visibility = Visibility.Visible;
            }
            else
            {
                accountSearch.IsEnabled = true;
                img_unlock_acc.Visibility = Visibility.Visible;
                img_lock_acc.Visibility = Visibility.Collapsed;
            }
            // The event is built inside the dispatcher callback, so it carries the lock state and
            // IDs as they are when it runs, not when it was queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
                var accountLockEvent = new AccountLockEventPlatformArgs(this, channel);
                accountLockEvent.LockAccount = viewModel.LockAccount;
                accountLockEvent.LockBrokerID = lock_brokerID;
                accountLockEvent.LockAccountID = lock_accountID;
                eventPlatform.Publish(accountLockEvent);
            }));
        }

        /// <summary>
        /// Shows the account grid's column settings as a modal dialog. A window that is still
        /// loaded is reused after updating its account and reloading its columns. A window that has
        /// closed is no longer loaded, so a new one is created.
        /// </summary>
        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (setting_win == null || !setting_win.IsLoaded)
                {
                    setting_win = new DataGridColumnsView(dataGrid_account, m_tradingAccount);
                }
                else
                {
                    setting_win.m_tradingAccount = m_tradingAccount;
                    setting_win.Reset();
                    setting_win.ReloadColumns();
                    
                }
                var window = Window.GetWindow(this);
                // Owning the dialog by the host window keeps it above that window while it is
                // modal.
                setting_win.Owner = window;
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void dataGrid_position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 after every change means a position row never stays
            // highlighted.
            dataGrid_position.SelectedIndex = -1;
        }

        private void dataGrid_quote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The quote grid likewise never keeps a row selected.
            dataGrid_quote.SelectedIndex = -1;
        }

        /// <summary>
        /// Copies the absolute net position size into the quantity setter. For example, a SumQty of
        /// -3 sets the quantity to 3. A flat position leaves the quantity unchanged, and any
        /// exception is logged.
        /// </summary>
        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (SelectedAccount.SumQty != 0)
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = Math.Abs(SelectedAccount.SumQty);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void dataGrid_position_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void floatingTipMergeTick_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void dataGrid_quote_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Lets the grid context menu open only for column headers. Any other right click cancels
        /// the menu and marks the event handled. The flag is cleared either way so the next click
        /// starts fresh.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu menu = (sender as DataGrid).ContextMenu;
            if (isColumnHeader == false)
            {
                menu.IsOpen = false;
                e.Handled = true;
            }
            isColumnHeader = false;
            // The merge-tick check marks are rebuilt from nMergeTick every time the menu opens.
            // Values 1 to 5 check the matching item, and any other value leaves all five
            // unchecked.
            menuItem_tick1.IsChecked = false;
            menuItem_tick2.IsChecked = false;
            menuItem_tick3.IsChecked = false;
            menuItem_tick4.IsChecked = false;
            menuItem_tick5.IsChecked = false;
            if (nMergeTick == 1)
            {
                menuItem_tick1.IsChecked = true;
            }
            else if (nMergeTick == 2)
            {
                menuItem_tick2.IsChecked = true;
            }
            else if (nMergeTick == 3)
            {
                menuItem_tick3.IsChecked = true;
            }
            else if (nMergeTick == 4)
            {
                menuItem_tick4.IsChecked = true;
            }
            else if (nMergeTick == 5)
            {
                menuItem_tick5.IsChecked = true;
            }
        }

        /// <summary>
        /// Handles the merge-tick options. An item found unchecked is simply checked again, so the
        /// active option can't be cleared by clicking it. A checked item unchecks the others,
        /// parses its Tag as the tick count and re-merges the ladder.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                if (!menuItem.IsChecked)
                {
                    menuItem.IsChecked = true;
                }
                else
                {
                    foreach (MenuItem item in menuItem_tick.Items)
                    {
                        if (item != menuItem)
                        {
                            item.IsChecked = false;
                        }
                    }
                    nMergeTick = int.Parse(menuItem.Tag.ToString());
                    // A count of 1 means no merging and uses a white indicator. Any larger count
                    // turns the indicator red. For example, Tag "3" gives nMergeTick 3, a red
                    // indicator, and then MergeTick().
                    if (nMergeTick == 1)
                    {
                        viewModel.MergeTickColor = Brushes.White;
                    }
                    else
                    {
                        viewModel.MergeTickColor = Brushes.Red;
                    }
                    MergeTick();
                }
               
               
            }
            catch (Exception ex)
            {
                // A Tag that int.Parse can't read throws, and the error is logged without changing
                // the previous nMergeTick.
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Records that the pointer is over the quote grid. This handler only sets the flag to
            // true.
            mouseInDataGrid = true;
        }
    }
}
