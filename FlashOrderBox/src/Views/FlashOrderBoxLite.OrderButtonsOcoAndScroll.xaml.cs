/*
 * Handles the order-entry widget's buttons, menus and popups, and routes each action to shared
 * order, quote and layout state. Buy, sell and stop buttons read a price from m_data or
 * QuoteSummary and pass it to NewOrder. The OCO confirm and cancel actions use dict_oco_order,
 * dict_oco_buy and dict_oco_sell, all keyed by "account,broker,symbol". The compress buttons step
 * compressLevel between 0 and 3 and rebuild the price ladder around tradingPrice. Scroll arrows,
 * the tick-merge popup, the market time-in-force menus and the column-visibility menus adjust the
 * grids, and column widths are recalculated through one-shot timers that restart on every change.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        #region ===== Button Event =====
        /// <summary>
        /// Sends a LIMIT order at the price held in m_data.Price, passing 1 as NewOrder's second
        /// argument; the sell handlers pass 2 there instead. The click is then reported to
        /// SendStatisticsData under this button's name.
        /// </summary>
        private void btn_buy_limit_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_buy_limit_Click] strPrice = " + strPrice);
            NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT, 1, strPrice);
            SendStatisticsData("Button_btn_buy_limit");
        }

        /// <summary>
        /// Sends a stop-type order at m_data.Price with 1 as the second argument, the same value
        /// the other buy handlers pass.
        /// </summary>
        private void btn_buy_stop_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_buy_stop_Click] strPrice = " + strPrice);
            // OrderSetting.Stop chooses the order type: "STP" sends STOP and "STL" sends
            // STP_LIMIT. With any other value no order is sent, yet the statistics call below
            // still runs.
            if (OrderSetting.Stop == "STP")
            {
                NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.STOP, 1, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.STP_LIMIT, 1, strPrice);
            }
            SendStatisticsData("Button_btn_buy_stop");
        }

        /// <summary>
        /// Unlike the limit button, this takes its price from the live quote's Ask string instead
        /// of m_data.Price, and still sends a LIMIT order with 1 as the second argument.
        /// </summary>
        private void btn_buy_ask_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Ask;
            commonLogs.Debug(this, "[btn_buy_ask_Click] strPrice = " + strPrice);
            NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT, 1, strPrice);
            SendStatisticsData("Button_btn_buy_ask");
        }

        /// <summary>
        /// Reads QuoteSummary.Ask, as the buy-ask handler does, and sends a LIMIT order with 2 as
        /// the second argument.
        /// </summary>
        private void btn_sell_ask_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Ask;
            commonLogs.Debug(this, "[btn_sell_ask_Click] strPrice = " + strPrice);
            NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT, 2, strPrice);
            SendStatisticsData("Button_btn_sell_ask");
        }

        private void btn_sell_limit_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_sell_limit_Click] strPrice = " + strPrice);
            NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT, 2, strPrice);
            SendStatisticsData("Button_btn_sell_limit");
        }

        /// <summary>
        /// Mirrors the buy stop handler with 2 as the second argument, including the case where a
        /// Stop setting other than "STP" or "STL" sends nothing but is still counted.
        /// </summary>
        private void btn_sell_stop_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_sell_stop_Click] strPrice = " + strPrice);
            if (OrderSetting.Stop == "STP")
            {
                NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.STOP, 2, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                NewOrder((int)Puzzle.Predefine.Enum.Services.Order.OrderType.STP_LIMIT, 2, strPrice);
            }
            SendStatisticsData("Button_btn_sell_stop");
        }

        /// <summary>
        /// Closes the report popup as soon as the pointer leaves it; no timer delay is involved
        /// here.
        /// </summary>
        private void floatingTipReport_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTipReport.IsOpen = false;
        }
        private void border_oco_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendOCO();
        }

        private void border_oco_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelOCO();
        }
        #endregion

        #region OCO setting
        /// <summary>
        /// Sends the OCO orders gathered for the current account, broker and symbol, after two
        /// checks. Fewer than two gathered orders only shows a message. More than one limit order
        /// on the same side that would already cross the quote asks the user to confirm first.
        /// </summary>
        private void SendOCO()
        {
            try
            {
                // The key stays empty when no account is selected. The send at the end is then
                // skipped, but uid is still reset and the grid refreshed.
                string oco_key = "";
                if (SelectedAccount != null)
                {
                    // Built the same way as in ClearOCOSetting so that both methods find the same
                    // dictionary entries.
                    oco_key = SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + Symbol;

                    int nBuyLimitCount = 0, nSellLimitCount = 0, nOrderCount = 0;
                    if (dict_oco_order.ContainsKey(oco_key))
                    {
                        foreach (OrderData order in dict_oco_order[oco_key])
                        {
                            nOrderCount += 1;
                            // Every gathered order counts toward nOrderCount, but only LIMIT
                            // orders go through the price test against the quote.
                            if (order.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT)
                            {
                                // Converts the display price into the integer trade form so it can
                                // be compared directly with lBid and lAsk.
                                Int64 price = Util.ConvertToTrade(Symbol, order.DisplayPrice);
                                if (order.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.BUY)
                                {
                                    // Int64.MinValue means no bid is available, and then no buy is
                                    // counted. Worked example: with lBid 100, buy limits at 101
                                    // and 102 both count, so nBuyLimitCount becomes 2 and the
                                    // confirmation dialog opens.
                                    if (QuoteSummary.lBid != Int64.MinValue && price >= QuoteSummary.lBid)
                                    {
                                        nBuyLimitCount += 1;
                                    }
                                }
                                else if (order.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.SELL)
                                {
                                    // A sell limit counts when it is at or below a known ask,
                                    // which is the mirror of the buy test.
                                    if (QuoteSummary.lAsk != Int64.MinValue && price <= QuoteSummary.lAsk)
                                    {
                                        nSellLimitCount += 1;
                                    }
                                }
                            }
                        }
                    }

                    // With zero or one order there is nothing to pair, so only the k002 message
                    // with an OK button is shown. The method returns and leaves the gathered
                    // orders in dict_oco_order.
                    if (nOrderCount <= 1)
                    {
                        DialogWindow dialogWindow = new DialogWindow(false);
                        // A dialog whose widget is not hosted in a window falls back to the
                        // application's main window as its owner.
                        Window parentWindow = Window.GetWindow(this);
                        if (parentWindow != null)
                        {
                            dialogWindow.Owner = parentWindow;
                        }
                        else
                        {
                            dialogWindow.Owner = Application.Current.MainWindow;
                        }

                        // Literal "\n" sequences in the resource text are turned into real line
                        // breaks before display.
                        dialogWindow.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k002", "").ToString().Replace("\\n", Environment.NewLine);
                        dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Visibility = Visibility.Visible;
                        dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        dialogWindow.ShowDialog();
                        return;
                    }
                    else if (nBuyLimitCount > 1 || nSellLimitCount > 1)
                    {
                        // Both OK and No are shown here, because this dialog asks for a decision
                        // rather than just informing.
                        DialogWindow dialogWindow = new DialogWindow(false);
                        Window parentWindow = Window.GetWindow(this);
                        if (parentWindow != null)
                        {
                            dialogWindow.Owner = parentWindow;
                        }
                        else
                        {
                            dialogWindow.Owner = Application.Current.MainWindow;
                        }

                        dialogWindow.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k001", "").ToString().Replace("\\n", Environment.NewLine);
                        dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                        dialogWindow.btn_ok.Visibility = Visibility.Visible;
                        dialogWindow.btn_no.Visibility = Visibility.Visible;
                        dialogWindow.ShowDialog();
                        // Only an explicit false result stops the send. Any other result lets the
                        // method go on to clear the marks and send the orders.
                        if (dialogWindow.DialogResult != null)
                        {
                            if (dialogWindow.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }

                    // The per-side OCO marks for this key are removed before the grid refresh
                    // below. The gathered order list itself is kept for NewOrderOCO, which removes
                    // it.
                    if (dict_oco_buy.ContainsKey(oco_key))
                    {
                        dict_oco_buy.Remove(oco_key);
                    }
                    if (dict_oco_sell.ContainsKey(oco_key))
                    {
                        dict_oco_sell.Remove(oco_key);
                    }
                }

                // This reset and refresh run even when no account was selected.
                uid = "";
                this.UpdateBidAskGrid();

                // An empty key means no account was selected, so nothing is sent.
                if (oco_key != "")
                {
                    this.NewOrderOCO(oco_key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Returns a new GUID as 32 hexadecimal digits without hyphens or braces, which is the "N"
        /// format.
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }
        /// <summary>
        /// Sends every order stored under the key in list order, then drops the list. If a send
        /// throws, the loop stops, the list stays in the dictionary and the error is logged.
        /// </summary>
        private void NewOrderOCO(string oco_key)
        {
            try
            {
                if (dict_oco_order.ContainsKey(oco_key))
                {
                    foreach (OrderData order in dict_oco_order[oco_key])
                    {
                        TradeAPI.SendOrder(order);
                    }
                    // Removing the list only after the loop lets a later send of the same key
                    // start empty.
                    dict_oco_order.Remove(oco_key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Discards the pending OCO setup. ClearOCOSetting does the work and logs its own errors.
        /// </summary>
        private void CancelOCO()
        {
            try
            {
                ClearOCOSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Removes everything held for the current account, broker and symbol key: both per-side
        /// marks and the gathered order list. It then resets uid and refreshes the grid.
        /// </summary>
        private void ClearOCOSetting()
        {
            try
            {
                if (SelectedAccount != null)
                {
                    string oco_key = SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + Symbol;

                    if (dict_oco_buy.ContainsKey(oco_key))
                    {
                        dict_oco_buy.Remove(oco_key);
                    }
                    if (dict_oco_sell.ContainsKey(oco_key))
                    {
                        dict_oco_sell.Remove(oco_key);
                    }

                    // SendOCO keeps this list so NewOrderOCO can send it, while cancel drops it,
                    // so nothing is sent.
                    if (dict_oco_order.ContainsKey(oco_key))
                    {
                        dict_oco_order.Remove(oco_key);
                    }
                }

                uid = "";
                this.UpdateBidAskGrid();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region ===== Compress Buttons =====
        /// <summary>
        /// Raises compressLevel by one step up to 3, rebuilds the price ladder around the last
        /// trading price, and disables this button once the top level is reached.
        /// </summary>
        private void btn_compress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Moving up a level always re-enables decompress, because the level is now above
                // 0.
                if (compressLevel < 3)
                {
                    compressLevel += 1;
                    btn_decompress.IsEnabled = true;

                    // Without a known trading price or a symbol, the level still changes but the
                    // ladder is not rebuilt.
                    if (tradingPrice != Int64.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        // The ladder is recentred on the last trade, so compressing also snaps the
                        // view back to the current price.
                        nCenterPrice = tradingPrice;
                        if (tradingPrice == Int64.MinValue)
                        {
                            return;
                        }
                        // Order matters: the price unit for the new level is set first, then the
                        // trade price list, then the bid/ask colours, and finally the grid is
                        // redrawn from those lists.
                        this.UpdateListPriceUnit(tradingPrice, Symbol);
                        this.UpdateListTradePrice();
                        this.UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        this.UpdateBidAskGrid();
                    }
                }
                // Checked outside the increment, so a click at level 3 still leaves the button
                // disabled. Worked example: from level 2 a click reaches 3 and disables compress.
                if (compressLevel == 3)
                {
                    btn_compress.IsEnabled = false;
                }

                SendStatisticsData("Button_btn_compress");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of compress: lowers compressLevel by one down to 0, re-enables compress, rebuilds
        /// the ladder when a trading price is known, and disables this button at level 0.
        /// </summary>
        private void btn_decompress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (compressLevel > 0)
                {
                    compressLevel -= 1;
                    btn_compress.IsEnabled = true;

                    if (tradingPrice != Int64.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        nCenterPrice = tradingPrice;
                        if (tradingPrice == Int64.MinValue)
                        {
                            return;
                        }
                        this.UpdateListPriceUnit(tradingPrice, Symbol);
                        this.UpdateListTradePrice();
                        this.UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        this.UpdateBidAskGrid();
                    }
                }
                if (compressLevel == 0)
                {
                    btn_decompress.IsEnabled = false;
                }

                SendStatisticsData("Button_btn_decompress");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region ===== MouseOver Buttons =====
        /// <summary>
        /// Expects the sender to be a Button with a non-null Tag. "Buy" and "Sell" tags get their
        /// coloured style, and any other tag keeps its current style.
        /// </summary>
        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag.ToString() == "Buy")
            {
                btn.Style = Func.GetResource("BuyButton", null) as Style;
            }
            else if (btn.Tag.ToString() == "Sell")
            {
                btn.Style = Func.GetResource("SellButton", null) as Style;
            }
        }

        /// <summary>
        /// Every button handled here goes back to BlackButton when the pointer leaves, whatever its
        /// tag.
        /// </summary>
        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            btn.Style = Func.GetResource("BlackButton", null) as Style;
        }
        #endregion

        #region ===== TextBox EventHandler =====
        /// <summary>
        /// Rejects any typed text that is not made only of digits, so the quantity box accepts no
        /// sign, decimal point or letter.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        private static bool IsTextAllowed_PosInt(string text)
        {
            // The pattern matches any run of non-digits, so "12" is allowed while "1a" and "-" are
            // rejected. An empty string has no match and is allowed.
            Regex _regex_posi_int = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !_regex_posi_int.IsMatch(text);
        }
        #endregion


        #region ===== ScrollBar Buttons =====
        /// <summary>
        /// Shows the left and right arrows for the position grid only where scrolling is possible
        /// in that direction. Both are hidden when the grid is collapsed or its content fits.
        /// </summary>
        private void UpdatePositionScrollButton()
        {
            try
            {
                if (dataGrid_position.Visibility == Visibility.Collapsed)
                {
                    btn_position_left.Visibility = Visibility.Collapsed;
                    btn_position_right.Visibility = Visibility.Collapsed;
                    return;
                }

                // Both widths are truncated to int before comparing, so a content overhang of less
                // than one pixel counts as fitting and hides both arrows.
                if (((int)scrollViewer_position.ViewportWidth) >= ((int)scrollViewer_position.ExtentWidth))
                {
                    btn_position_left.Visibility = Visibility.Collapsed;
                    btn_position_right.Visibility = Visibility.Collapsed;
                    return;
                }

                // At offset 0 only the right arrow is useful. The next branch treats offset plus
                // viewport equal to the extent as the right edge. Worked example: viewport 300,
                // extent 500, offset 200 gives 500, so only the left arrow shows. That test uses
                // exact double equality.
                if (scrollViewer_position.HorizontalOffset.Equals(0))       //最左邊
                {
                    btn_position_left.Visibility = Visibility.Collapsed;
                    btn_position_right.Visibility = Visibility.Visible;
                }
                else if ((scrollViewer_position.HorizontalOffset + scrollViewer_position.ViewportWidth).Equals(scrollViewer_position.ExtentWidth))  //最右邊
                {
                    btn_position_left.Visibility = Visibility.Visible;
                    btn_position_right.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_position_left.Visibility = Visibility.Visible;
                    btn_position_right.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void scrollViewer_position_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdatePositionScrollButton();
        }

        /// <summary>
        /// A size change can alter whether scrolling is needed, and it also restarts the delayed
        /// column-width recalculation.
        /// </summary>
        private void scrollViewer_position_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePositionScrollButton();
            StartSetColumnWidthTimer(dataGrid_position);
        }

        /// <summary>
        /// Moves the view one step of change_offset from the current content offset. The right
        /// button adds the same amount.
        /// </summary>
        private void btn_position_left_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset - change_offset);
        }

        private void btn_position_right_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset + change_offset);
        }

        /// <summary>
        /// Works like the position version, but first finds the ScrollViewer inside dataGrid_quote,
        /// because it is not held as a named field from the start.
        /// </summary>
        private void UpdateQuoteScrollButton()
        {
            try
            {
                if (dataGrid_quote.Visibility == Visibility.Collapsed)
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                    return;
                }

                // The lookup and event hookup run only while the field is null. Once it is found,
                // ScrollChanged and SizeChanged are attached a single time and later calls reuse
                // it.
                if (scrollViewer_quote == null)
                {
                    scrollViewer_quote = GetScrollViewer(dataGrid_quote);
                    if (scrollViewer_quote != null)
                    {
                        scrollViewer_quote.ScrollChanged += scrollViewer_quote_ScrollChanged;
                        scrollViewer_quote.SizeChanged += scrollViewer_quote_SizeChanged;
                    }
                }
                // When no ScrollViewer is found, both arrows stay hidden and the lookup is tried
                // again on the next call.
                if (scrollViewer_quote == null)
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                    return;
                }

                // Same int-truncated fit test as the position grid. Sub-pixel overhang counts as
                // fitting.
                if (((int)scrollViewer_quote.ViewportWidth) >= ((int)scrollViewer_quote.ExtentWidth))
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                    return;
                }

                if (scrollViewer_quote.HorizontalOffset.Equals(0))       //最左邊
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Visible;
                }
                else if ((scrollViewer_quote.HorizontalOffset + scrollViewer_quote.ViewportWidth).Equals(scrollViewer_quote.ExtentWidth))  //最右邊
                {
                    btn_quote_left.Visibility = Visibility.Visible;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_quote_left.Visibility = Visibility.Visible;
                    btn_quote_right.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void scrollViewer_quote_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateQuoteScrollButton();
        }

        /// <summary>
        /// Besides updating the arrows, this restarts the quote grid's one-second column-width
        /// timer.
        /// </summary>
        private void scrollViewer_quote_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateQuoteScrollButton();
            StartSetColumnWidthTimer(dataGrid_quote);
        }

        /// <summary>
        /// scrollViewer_quote is set only after UpdateQuoteScrollButton finds it, and these arrows
        /// are shown only after that has happened.
        /// </summary>
        private void btn_quote_left_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_quote.ScrollToHorizontalOffset(scrollViewer_quote.ContentHorizontalOffset - change_offset);
        }

        private void btn_quote_right_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_quote.ScrollToHorizontalOffset(scrollViewer_quote.ContentHorizontalOffset + change_offset);
        }
        #endregion

        /// <summary>
        /// Copies the absolute value of the account's summed quantity into the number setter, so -3
        /// becomes 3. A zero sum leaves the setter unchanged. With no selected account the
        /// resulting exception is caught and logged.
        /// </summary>
        private void border_SumQty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.SelectedAccount.SumQty != 0)
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = Math.Abs(this.SelectedAccount.SumQty);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Swaps a symbol whose fifth dot-separated part is "HOT" or "HOT2" for the HotMonth or
        /// HotMonth2 symbol from its instrument info. It records which one was used in IsHOT.
        /// </summary>
        private string ConvertFromHOT(string strSymbol)
        {
            string finalSymbol = strSymbol;
            // Reset on every call, so a plain symbol leaves IsHOT at 0 and ConvertToHOT will then
            // return its input unchanged.
            IsHOT = 0;
            string[] strSplit = strSymbol.Split('.');
            // Needs at least five parts. Worked example: "a.b.c.d.HOT" splits into five pieces,
            // with "HOT" at index 4.
            if (strSplit.Length > 4)
            {
                if (strSplit[4] == "HOT")
                {
                    IsHOT = 1;
                    finalSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (strSplit[4] == "HOT2")
                {
                    IsHOT = 2;
                    finalSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return finalSymbol;
        }

        /// <summary>
        /// Reverses ConvertFromHOT using the IsHOT value left by its last call. It therefore has to
        /// run after ConvertFromHOT for the same symbol.
        /// </summary>
        private string ConvertToHOT(string strSymbol)
        {
            string finalSymbol = strSymbol;
            if (IsHOT > 0)
            {
                string[] strSplit = finalSymbol.Split('.');
                if (strSplit.Length > 4)
                {
                    string oldTag = strSplit[4];
                    if (IsHOT == 1)
                    {
                        // Replaces the fifth part, together with its leading dot, by ".HOT" or
                        // ".HOT2", depending on which hot tag was removed before.
                        finalSymbol = finalSymbol.Replace("." + oldTag, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        finalSymbol = finalSymbol.Replace("." + oldTag, ".HOT2");
                    }
                }
            }
            return finalSymbol;
        }

        #region ===== tradingPrice Mark Desicion =====
        /// <summary>
        /// Right-clicking the merge icon toggles the tick-merge popup just below it, shifted 30
        /// left and 3 down. Marking the event handled stops it from routing further.
        /// </summary>
        private void image_tick_merge_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!floatingTipMergeTick.IsOpen)
                {
                    Border abc = sender as Border;
                    floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    floatingTipMergeTick.PlacementTarget = abc;
                    floatingTipMergeTick.HorizontalOffset = -30;
                    floatingTipMergeTick.VerticalOffset = 3;
                    floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    floatingTipMergeTick.IsOpen = false;
                }
                e.Handled = true;

                SendStatisticsData("Button_image_tick_merge");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same toggle for the left button, so either mouse button opens or closes the popup.
        /// </summary>
        private void image_tick_merge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!floatingTipMergeTick.IsOpen)
                {
                    Border abc = sender as Border;
                    floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    floatingTipMergeTick.PlacementTarget = abc;
                    floatingTipMergeTick.HorizontalOffset = -30;
                    floatingTipMergeTick.VerticalOffset = 3;
                    floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    floatingTipMergeTick.IsOpen = false;
                }
                e.Handled = true;

                SendStatisticsData("Button_image_tick_merge");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Selects the combo entry matching nMergeTick each time the popup opens.
        /// </summary>
        private void FloatingTipMergeTick_Opened(object sender, EventArgs e)
        {
            try
            {
                // The handler is detached while the index is set in code, so this sync does not
                // fire cmbTick_SelectionChanged. It is attached again afterwards.
                cmbTick.SelectionChanged -= cmbTick_SelectionChanged;
                // Entry index is nMergeTick minus one. For example, nMergeTick 3 selects index 2,
                // and 0 or less falls back to the first entry.
                if (nMergeTick > 0)
                {
                    cmbTick.SelectedIndex = nMergeTick - 1;
                }
                else
                {
                    cmbTick.SelectedIndex = 0;
                }
                cmbTick.SelectionChanged += cmbTick_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes the merge popup and stops the timer, so each start yields at most one close.
        /// </summary>
        private void Close_timer_Tick(object sender, EventArgs e)
        {
            floatingTipMergeTick.IsOpen = false;
            close_timer.Stop();
        }

        /// <summary>
        /// Leaving the popup restarts the close timer from zero, because Stop then Start resets the
        /// wait. Moving back over the popup stops it.
        /// </summary>
        private void floatingTipMergeTick_MouseLeave(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
            close_timer.Start();
        }

        private void floatingTipMergeTick_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Leaving the icon starts the same delayed close, so the pointer can travel from icon to
        /// popup before the timer fires.
        /// </summary>
        private void image_tick_merge_MouseLeave(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
            close_timer.Start();
        }

        /// <summary>
        /// Any movement over the popup cancels a pending close.
        /// </summary>
        private void floatingTipMergeTick_MouseMove(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
        }

        private void floatingTipMergeTick_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }
        #endregion


        #region ===== Market TIF Comboo =====
        /// <summary>
        /// Rebuilds the buy and sell market menus with IOC, ROD and FOK items. It keeps only the
        /// entries the "MARKET" order-type matrix allows and checks the first allowed one.
        /// </summary>
        private void GetMarketTIF()
        {
            // Queued at ContextIdle, so the rebuild runs later on the UI thread rather than inside
            // the caller.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
            {
                #region *** menu_buy_market ***
                // Clearing first keeps repeated calls from piling up duplicate items. Each item's
                // Tag holds the code that the matrix is compared with.
                menu_buy_market.Items.Clear();

                MenuItem item_ioc_buy = new System.Windows.Controls.MenuItem();
                item_ioc_buy.FontSize = 13;
                item_ioc_buy.IsCheckable = true;
                item_ioc_buy.Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString();
                item_ioc_buy.Tag = "IOC";
                item_ioc_buy.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_buy_market.Items.Add(item_ioc_buy);

                MenuItem item_rod_buy = new System.Windows.Controls.MenuItem();
                item_rod_buy.FontSize = 13;
                item_rod_buy.IsCheckable = true;
                item_rod_buy.Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString();
                item_rod_buy.Tag = "ROD";
                item_rod_buy.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_buy_market.Items.Add(item_rod_buy);

                MenuItem item_fok_buy = new System.Windows.Controls.MenuItem();
                item_fok_buy.FontSize = 13;
                item_fok_buy.IsCheckable = true;
                item_fok_buy.Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString();
                item_fok_buy.Tag = "FOK";
                item_fok_buy.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_buy_market.Items.Add(item_fok_buy);

                menu_sell_market.Items.Clear();
                MenuItem item_ioc_sell = new System.Windows.Controls.MenuItem();
                item_ioc_sell.FontSize = 13;
                item_ioc_sell.IsCheckable = true;
                item_ioc_sell.Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString();
                item_ioc_sell.Tag = "IOC";
                item_ioc_sell.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_sell_market.Items.Add(item_ioc_sell);

                MenuItem item_rod_sell = new System.Windows.Controls.MenuItem();
                item_rod_sell.FontSize = 13;
                item_rod_sell.IsCheckable = true;
                item_rod_sell.Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString();
                item_rod_sell.Tag = "ROD";
                item_rod_sell.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_sell_market.Items.Add(item_rod_sell);

                MenuItem item_fok_sell = new System.Windows.Controls.MenuItem();
                item_fok_sell.FontSize = 13;
                item_fok_sell.IsCheckable = true;
                item_fok_sell.Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString();
                item_fok_sell.Tag = "FOK";
                item_fok_sell.Click += new System.Windows.RoutedEventHandler(Item_tif_Click);
                menu_sell_market.Items.Add(item_fok_sell);

                // Without a "MARKET" entry, all three items on each menu stay visible and none is
                // checked.
                if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                {
                    List<string> tags = dict_orderTypeMatrix["MARKET"];
                    // Unchecks every item and hides those whose tag is not listed. Worked example:
                    // tags ["ROD","FOK"] hide IOC.
                    foreach (MenuItem option in menu_buy_market.Items)
                    {
                        option.IsChecked = false;
                        if (tags.Contains(option.Tag.ToString()))
                        {
                            option.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            option.Visibility = Visibility.Collapsed;
                        }
                    }

                    foreach (MenuItem option in menu_sell_market.Items)
                    {
                        option.IsChecked = false;
                        if (tags.Contains(option.Tag.ToString()))
                        {
                            option.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            option.Visibility = Visibility.Collapsed;
                        }
                    }

                    // Checks the first visible item in menu order, which is ROD in the example
                    // above. If every item is hidden, none is checked.
                    foreach (MenuItem option in menu_buy_market.Items)
                    {
                        if (option.Visibility == Visibility.Visible)
                        {
                            option.IsChecked = true;
                            break;
                        }
                    }

                    foreach (MenuItem option in menu_sell_market.Items)
                    {
                        if (option.Visibility == Visibility.Visible)
                        {
                            option.IsChecked = true;
                            break;
                        }
                    }
                }
                #endregion
            }));
        }

        /// <summary>
        /// Makes the market menu behave like a radio group by checking the clicked item and
        /// unchecking its siblings. It expects the item's parent to be a ContextMenu.
        /// </summary>
        private void Item_tif_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Setting it true here means clicking the item that is already checked still leaves
            // exactly one checked.
            item.IsChecked = true;
            foreach (MenuItem i in (item.Parent as ContextMenu).Items)
            {
                if (item != i)
                {
                    i.IsChecked = false;
                }
            }
        }
        #endregion


        #region ===== context menu =====
        /// <summary>
        /// The item's Tag must hold a numeric column index; its checked state becomes that column's
        /// visibility.
        /// </summary>
        private void MenuItem_Click_Position(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            int col = Int32.Parse(item.Tag.ToString());
            this.SetColumnVisibility_Posotion(col, item.IsChecked);
        }

        private void MenuItem_Click_Quote(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            int col = Int32.Parse(item.Tag.ToString());
            this.SetColumnVisibility_Quote(col, item.IsChecked);
        }

        /// <summary>
        /// Shows or hides one position column, saves the visibility of every column to the user
        /// settings file, and schedules a width recalculation.
        /// </summary>
        private void SetColumnVisibility_Posotion(int idx, bool val)
        {
            try
            {
                dataGrid_position.Columns[idx].Visibility = val == true ? Visibility.Visible : Visibility.Collapsed;

                List<int> lstCol = new List<int>();
                // Each column is cast to DataGridTextColumn, so every column in this grid has to
                // be a text column.
                foreach (DataGridTextColumn column in dataGrid_position.Columns)
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        lstCol.Add(1);
                    }
                    else
                    {
                        lstCol.Add(0);
                    }
                }

                // Stored as 1 or 0 per column in column order. Worked example: visible, hidden,
                // visible is written as "1,0,1".
                Util.WriteString(user_setting_section, "PositionColumnVisible", string.Join(",", lstCol), user_setting_file, Encoding.UTF8.BodyName);
                this.StartSetColumnWidthTimer(dataGrid_position);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Schedules SetColumnWidth one second after the last call for the given grid. Calls in
        /// quick succession keep pushing it back, so only one recalculation runs. Grids other than
        /// the position and quote grids are ignored.
        /// </summary>
        private void StartSetColumnWidthTimer(DataGrid dataGrid)
        {
            try
            {
                if (dataGrid == dataGrid_position)
                {
                    if (setColumnWidthTimer_position == null)
                    {
                        // Created on first use with the grid as the timer state. A period of 0
                        // means it fires only once, on a thread-pool thread.
                        setColumnWidthTimer_position = new System.Threading.Timer(SetColumnWidth, dataGrid, 1000, 0);
                    }
                    else
                    {
                        // Re-arming an existing timer moves its single firing to one second from
                        // now instead of making a second timer.
                        setColumnWidthTimer_position.Change(1000, 0);
                    }
                }
                else if (dataGrid == dataGrid_quote)
                {
                    if (setColumnWidthTimer_quote == null)
                    {
                        setColumnWidthTimer_quote = new System.Threading.Timer(SetColumnWidth, dataGrid, 1000, 0);
                    }
                    else
                    {
                        setColumnWidthTimer_quote.Change(1000, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
    }
}
