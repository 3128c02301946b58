/*
 * Mouse handling and order placement for the flash order box's quote grid and trade buttons.
 * Mouse-move handlers record which report price and side the pointer is over, track whether the
 * pointer is over a non-price part of the quote grid, and enlarge and bold the quote rows whose
 * price matches the hovered row. The bid, offer and one-lot buttons forward to NewOrder.
 * NewSpreadOrder checks the spread accounts and the schedule times. It then either sends a
 * multi-leg SpreadOrderData, optionally followed by a ladder of extra orders at stepped prices, or
 * sends a single synthetic two-leg OrderData whose price is offset by SpreadStrike.
 */
namespace FlashOrderBox.Views;

using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using Newtonsoft.Json;
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

/// <summary>
/// <see cref="FlashOrderBoxView"/> UI.
/// </summary>
public partial class FlashOrderBoxView : SimpleSymbolWidget
{
    /// <summary>
    /// Stores the hovered report cell's price and side in strRpWinPrice and nRpSide for later use.
    /// A Tag of null leaves both fields as they were.
    /// </summary>
    private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            // If the sender is not a Grid, or its first child is not a Viewbox holding a
            // TextBlock, the resulting exception is caught and logged.
            var aa = sender as Grid;
            if (aa.Tag == null)
                return;
            this.strRpWinPrice = aa.Tag.ToString();
            TextBlock ss = (aa.Children[0] as Viewbox).Child as TextBlock;
            // The side is taken from the text colour. One colour string gives 1, the other gives
            // 2, and any other colour resets nRpSide to 0.
            if (ss.Foreground.ToString() == "#FFD0492D")
                this.nRpSide = 1;
            else if (ss.Foreground.ToString() == "#FF68AC4E")
                this.nRpSide = 2;
            else
                this.nRpSide = 0;
        }
        catch (Exception ex)
        {
            FlashOrderBoxView.commonLogs.Error(this, ex);
        }
    }

    /// <summary>
    /// Clears the in-grid flag and undoes the hover highlight that myDataGrid_MouseMove applied.
    /// </summary>
    private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
    {
        mouseInDataGrid = false;
        #region Mouse
        try
        {
            // The bound stops at Count() - 1, so the final item in QuoteDataGridItemsSource is not
            // touched by this loop.
            for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
            {
                QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
            }
        }
        catch (Exception ex)
        {
            commonLogs.Error(this, ex);
        }
        #endregion
    }

    /// <summary>
    /// Runs in two independent stages, each with its own try block. An exception in the first stage
    /// is swallowed silently and does not stop the row highlighting in the second stage.
    /// </summary>
    private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
    {
        #region Find Column

        // Walks up from the element under the pointer until it reaches a DataGridCell or a column
        // header, or runs out of parents.
        try
        {
            // retrieve the control on which the mouse is over:
            DependencyObject depObj = (DependencyObject)e.OriginalSource;
            // Move up the visual tree, searching for the first cell
            while (depObj != null && !((depObj is DataGridCell) || (depObj is DataGridColumnHeader)))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            // mouseInDataGrid ends up false only over a cell in the price column. It is true over
            // any other cell, over a header, or when the walk found neither.
            if (depObj != null)
            {
                //价格列不反白
                if (depObj is DataGridCell)
                {
                    DataGridCell DataGridCell = (DataGridCell)depObj;

                    // Cells are matched to the price column by their header text, compared with
                    // the same localized resource, so a change to that header resource changes
                    // which column counts as the price column.
                    if (DataGridCell.Column.Header.ToString() != Func.GetResource("FlashOrderBox.Price", "价格").ToString())
                    {
                        mouseInDataGrid = true;
                    }
                    else
                    {
                        mouseInDataGrid = false;
                    }
                }
                else
                {
                    mouseInDataGrid = true;
                }
            }
            else
            {
                mouseInDataGrid = true;
            }
        }
        catch
        {
        }
        #endregion

        #region  TryFindFromPoint

        try
        {
            // Both hit tests use a position relative to myDataGrid, not to the sender. Pointing at
            // grid space with no cell leaves the current highlight unchanged.
            if (TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid)) == null) return;
            DataGridRow row = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));

            if (row == null) return;

            QuoteDataViewModel row_data = row.DataContext as QuoteDataViewModel;
            // If the row's DataContext is not a QuoteDataViewModel, row_data is null and the
            // resulting exception is logged by the catch below.
            if (row_data.Price == null) return;
            for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
            {
                // Rows with an empty price keep whatever weight and size they already had, so
                // blank rows are never highlighted or reset here.
                if (QuoteDataGridItemsSource[i].Price == "") continue;
                if (QuoteDataGridItemsSource[i].Price == row_data.Price)
                {
                    QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Bold;
                    // Every row sharing the hovered price is enlarged by an extra size parsed with
                    // FontSizeConverter. For example, with m_fontSize 12 and a setting of "2", the
                    // row is drawn at 14.
                    QuoteDataGridItemsSource[i].Font_Size = m_fontSize + (double)new FontSizeConverter().ConvertFrom(FastOrderBox_DataGridMouseMoveFontSize);
                }
                else
                {
                    QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                    QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                }
            }
        }
        catch (Exception ex)
        {
            commonLogs.Error(this, ex);

        }
        #endregion
    }

    /// <summary>
    /// Sets the hand cursor on both cursor properties of the quote rows visited by the loop, which
    /// has the same Count() - 1 bound as the mouse handlers.
    /// </summary>
    public void ChangeCursor()
    {
        #region change cursor
        try
        {
            for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
            {
                QuoteDataGridItemsSource[i].Cursor_TypeR = System.Windows.Input.Cursors.Hand;
                QuoteDataGridItemsSource[i].Cursor_TypeG = System.Windows.Input.Cursors.Hand;
            }
        }
        catch (Exception ex)
        {
            commonLogs.Error(this, ex);
        }
        #endregion
    }

    private void btn_Bid_Click(object sender, RoutedEventArgs e)
    {
        // BidPrice[0] is a scaled integer. Dividing by 10000000000 gives the decimal string passed
        // on; for example, 1234500000000000 becomes "123450".
        string price = ((decimal)BidPrice[0] / 10000000000).ToString();
        NewOrder(2, 1, price);
        SendStatisticsData("Button_btn_Bid");
    }

    /// <summary>
    /// Mirrors btn_Bid_Click but uses AskPrice[0] and passes 2 instead of 1 as the second argument.
    /// </summary>
    private void btn_Offer_Click(object sender, RoutedEventArgs e)
    {
        string price = ((decimal)AskPrice[0] / 10000000000).ToString();
        NewOrder(2, 2, price);
        SendStatisticsData("Button_btn_Offer");
    }

    /// <summary>
    /// Passes a price of "0" with first argument 1, unlike the bid and offer buttons, which pass a
    /// real price with first argument 2.
    /// </summary>
    private void btn_BuyOne_Click(object sender, RoutedEventArgs e)
    {
        NewOrder(1, 1, "0");
        SendStatisticsData("Button_btn_BuyOne");
    }

    private void btn_SellOne_Click(object sender, RoutedEventArgs e)
    {
        NewOrder(1, 2, "0");
        SendStatisticsData("Button_btn_SellOne");
    }

    /// <summary>
    /// Leaves the method at the first failed check. It needs a logged-in spread account, confirmed
    /// schedule times, and, when enabled, a confirmed order window. ClearATMStrategyUID runs only
    /// when the method reaches its end.
    /// </summary>
    private void NewSpreadOrder(int orderType, int side, string price, bool bFitOrderFreq = false, bool bSetGroupID = false)
    {
        if (this.IsSpread == false) return;

        // If any leg view has a TradingAccountIndex below zero, a login prompt is shown and no
        // order is built.
        foreach (var item in this.stackPanel_spreadSymbol.Children)
        {
            if (((SymbolItemView)item).viewModel.TradingAccountIndex < 0)
            {
                // The dialog runs through the dispatcher, and Wait blocks until that operation
                // finishes before the method returns.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    new DialogWindow(false) { txtBlock1 = { Text = Func.GetResource("FlashOrderBox.PleaseLoginAccount", "请先登录价差账号").ToString() }, Owner = Window.GetWindow(this), btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                }).Wait();
                return;
            }
        }

        //把秒去掉后再来做检查判断

        viewModel.StartTime = DateTime.ParseExact(viewModel.StartTime.ToString("HH:mm"), "HH:mm", CultureInfo.InvariantCulture);
        // ParseExact with only hours and minutes fills in the current date. Both times therefore
        // become today, with zero seconds, before they are compared.
        viewModel.EndTime = DateTime.ParseExact(viewModel.EndTime.ToString("HH:mm"), "HH:mm", CultureInfo.InvariantCulture);

        //时间
        if (this.viewModel.EnableStartTime && this.viewModel.EnableEndTime)
        {
            // Because both times now share today's date, an end before the start can only mean the
            // end falls on the next day. The prompt shows EndTime plus one day for the user to
            // confirm.
            if (this.viewModel.EndTime < this.viewModel.StartTime)
            {
                DialogWindow temp_Dialog = new(false);
                temp_Dialog.txtBlock1.Text = Func.GetResource("FlashOrderBox.EndTimeBeforeStartTimeMessage", "结束时间早于开始时间，确认将结束时间设置为 [TIME] ？").ToString().Replace("[TIME]", this.viewModel.EndTime.AddDays(1).ToString("yyyy/MM/dd HH:mm"));
                temp_Dialog.Owner = Window.GetWindow(this);
                temp_Dialog.ShowDialog();

                // Closing or rejecting the dialog cancels the order. Only an explicit true result
                // lets it continue.
                if (temp_Dialog.DialogResult == null || temp_Dialog.DialogResult == false)
                {
                    return;
                }
            }
        }
        else if (this.viewModel.EnableEndTime)
        {
            // With only an end time enabled, the end is compared with the current moment instead
            // of with the start time.
            if (this.viewModel.EndTime < DateTime.Now)
            {
                DialogWindow temp_Dialog = new(false);

                temp_Dialog.txtBlock1.Text = Func.GetResource("FlashOrderBox.EndTimeBeforeNowMessage", "结束时间早于当前时间，确认将结束时间设置为 [TIME] ？").ToString().Replace("[TIME]", this.viewModel.EndTime.AddDays(1).ToString("yyyy/MM/dd HH:mm"));
                temp_Dialog.Owner = Window.GetWindow(this);
                temp_Dialog.ShowDialog();

                if (temp_Dialog.DialogResult == null || temp_Dialog.DialogResult == false)
                {
                    return;
                }
            }
        }

        //价差下单
        if (!string.IsNullOrEmpty(this.SpreadGuid))
        {
            // A non-empty SpreadGuid selects the multi-leg spread path. An empty one falls through
            // to the single synthetic order in the else branch.
            SpreadOrderData temp_pairorder = new();
            temp_pairorder.SpreadGuid = this.SpreadGuid;

            if (true)
            {
                // Copies each leg's broker and account into the slot named by its view model ID, A
                // to E. Items without a trading account, and items with any other ID, are skipped,
                // so their slots stay unset.
                foreach (var item in this.comboBox_spreadAccount.Items)
                {
                    SymbolItemView child_box = item as SymbolItemView;
                    if (child_box == null) continue;
                    if (child_box.viewModel.TradingAccount == null) continue;

                    switch (child_box.viewModel.ID)
                    {
                        case "A":
                            temp_pairorder.BrokerA = child_box.viewModel.TradingAccount.BrokerId;
                            temp_pairorder.AccountA = child_box.viewModel.TradingAccount.AccountId;
                            break;
                        case "B":
                            temp_pairorder.BrokerB = child_box.viewModel.TradingAccount.BrokerId;
                            temp_pairorder.AccountB = child_box.viewModel.TradingAccount.AccountId;
                            break;
                        case "C":
                            temp_pairorder.BrokerC = child_box.viewModel.TradingAccount.BrokerId;
                            temp_pairorder.AccountC = child_box.viewModel.TradingAccount.AccountId;
                            break;
                        case "D":
                            temp_pairorder.BrokerD = child_box.viewModel.TradingAccount.BrokerId;
                            temp_pairorder.AccountD = child_box.viewModel.TradingAccount.AccountId;
                            break;
                        case "E":
                            temp_pairorder.BrokerE = child_box.viewModel.TradingAccount.BrokerId;
                            temp_pairorder.AccountE = child_box.viewModel.TradingAccount.AccountId;
                            break;
                        default:
                            continue;
                    }
                }
            }

            temp_pairorder.Symbol = this.SpreadSymbol;
            temp_pairorder.BSType = side == 1 ? BSType.BUY : BSType.SELL;
            // The quantity is the view model's OrderMultiple and not the quantity text box, which
            // is used only by the synthetic-order branch.
            temp_pairorder.OrderQty = this.viewModel.OrderMultiple;
            temp_pairorder.Price = price;
            temp_pairorder.ChaseTimes = this.viewModel.ChaseTimes;

            if (viewModel.EnableStartTime)
            {
                // Only the time of day is sent, as HHmmss, so the next-day date shown in the
                // confirmation prompt is not part of the order.
                temp_pairorder.StartTime = this.viewModel.StartTime.ToString("HHmmss");
            }
            if (viewModel.EnableEndTime)
            {
                temp_pairorder.EndTime = this.viewModel.EndTime.ToString("HHmmss");
            }

            // Strategy "1" attaches a stop loss. The trailing amount is added only when atm1
            // equals 2.
            if (this.list_atm_strategy.Contains("1"))
            {
                temp_pairorder.StopLoss = this.viewModel.ATM_StopLoss;
                if (this.atm1 == 2)
                {
                    temp_pairorder.TrailingAmount = this.viewModel.ATM_TrackStep;
                }
                temp_pairorder.Consecutive = 1;
            }

            // Strategy "2" attaches the up and down tick parameters and the cycle count.
            if (this.list_atm_strategy.Contains("2"))
            {
                temp_pairorder.OCOsUpTicks = this.viewModel.ATM_UpParam;
                temp_pairorder.OCOsDownTicks = this.viewModel.ATM_DownParam;
                temp_pairorder.OCOsTime = this.viewModel.ATM_CycleCount;
            }

            //改为快速分拆下单模式
            temp_pairorder.ExtCommands = "FitOrderFreq=1";

            // Shows a confirmation window only when the user setting SpreadShowOrderConfirmWindow
            // reads "1". It defaults to "0" when the setting is absent.
            if (TCoreAPI.Util.ReadString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "0", FlashOrderBoxView.user_setting_file, "utf-8", 1024) == "1")
            {
                bool bCancel = false;
                List<string> symbols = new List<string>();
                // The confirmation list is built from the view's BrokerIDA to BrokerIDE and
                // AccountA to AccountE fields, not from the leg accounts just copied into
                // temp_pairorder.
                if (!string.IsNullOrEmpty(this.BrokerIDA) && !string.IsNullOrEmpty(this.AccountA))
                {
                    symbols.Add(this.BrokerIDA + "-" + this.AccountA);
                }
                if (!string.IsNullOrEmpty(this.BrokerIDB) && !string.IsNullOrEmpty(this.AccountB))
                {
                    symbols.Add(this.BrokerIDB + "-" + this.AccountB);
                }
                if (!string.IsNullOrEmpty(this.BrokerIDC) && !string.IsNullOrEmpty(this.AccountC))
                {
                    symbols.Add(this.BrokerIDC + "-" + this.AccountC);
                }
                if (!string.IsNullOrEmpty(this.BrokerIDD) && !string.IsNullOrEmpty(this.AccountD))
                {
                    symbols.Add(this.BrokerIDD + "-" + this.AccountD);
                }
                if (!string.IsNullOrEmpty(this.BrokerIDE) && !string.IsNullOrEmpty(this.AccountE))
                {
                    symbols.Add(this.BrokerIDE + "-" + this.AccountE);
                }

                SpreadOrderConfirmWindow temp_confirm_window = new(this.SpreadGuid, side, temp_pairorder.Price, symbols, this);
                Func.SystemLogger(LogStatus.Trace, this, "[NewSpreadOrder] OrderConfirmWindow ShowDialog...");
                temp_confirm_window.ShowDialog();
                if (temp_confirm_window.DialogResult == null || temp_confirm_window.DialogResult == false)
                {
                    Func.SystemLogger(LogStatus.Trace, this, "[NewSpreadOrder] OrderConfirmWindow DialogResult=false --> return");
                    bCancel = true;
                }

                if (bCancel)
                    return;
            }

            if (bSetGroupID == true)
            {
                string temp_groupid = "";
                // Orders at the same decimal price share one group ID through dict_price_groupID.
                // A price with no entry gets a new ID that later orders at that price reuse.
                this.dict_price_groupID.TryGetValue(decimal.Parse(temp_pairorder.Price), out temp_groupid);
                if (string.IsNullOrEmpty(temp_groupid))
                {
                    // The new ID is a Base64-encoded GUID with '/', '+' and '=' removed, leaving
                    // at most 22 characters.
                    temp_groupid = System.Text.RegularExpressions.Regex.Replace(System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray()), "[/+=]", "");
                    this.dict_price_groupID[decimal.Parse(temp_pairorder.Price)] = temp_groupid;
                }

                temp_pairorder.GroupID = temp_groupid;
                temp_pairorder.GroupType = 5;
            }

            //每个订单独立设置PositionEffect
            #region PositionEffect
            foreach (var item in this.comboBox_spread_positionEffect.Items)
            {
                SymbolItemView child_box = item as SymbolItemView;
                if (child_box == null) continue;
                string strPositionEffect = "";
                // A leg whose position-effect combo box has nothing selected sends an empty
                // PositionEffect value.
                if (child_box.comboBox_positionEffect.SelectedItem != null)
                    strPositionEffect = ((ComboBoxItem)child_box.comboBox_positionEffect.SelectedItem).Tag.ToString();

                switch (child_box.viewModel.ID)
                {
                    case "A":
                        temp_pairorder.SetExtraStr("PositionEffectA", strPositionEffect);
                        break;
                    case "B":
                        temp_pairorder.SetExtraStr("PositionEffectB", strPositionEffect);
                        break;
                    case "C":
                        temp_pairorder.SetExtraStr("PositionEffectC", strPositionEffect);
                        break;
                    case "D":
                        temp_pairorder.SetExtraStr("PositionEffectD", strPositionEffect);
                        break;
                    case "E":
                        temp_pairorder.SetExtraStr("PositionEffectE", strPositionEffect);
                        break;
                    default:
                        continue;
                }
            }
            #endregion

            // A single PosSizingID is created only for strategy "3". The base order and every
            // laddered order below carry the same ID, so they can be matched to each other.
            string strPosSizingID = "";
            if (this.list_atm_strategy.Contains("3"))
            {
                strPosSizingID = System.Text.RegularExpressions.Regex.Replace(System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray()), "[/+=]", "");
                temp_pairorder.SetExtraStr("PosSizingID", strPosSizingID);
            }

            // The base order is sent before any laddered copies, and its dispatch does not depend
            // on the ladder settings.
            TradeAPI.SendSpreadOrder(temp_pairorder);

            //张数增减
            if (this.list_atm_strategy.Contains("3") && this.viewModel.ATM_Count > 0)
            {
                decimal strPriceUpperLimit = -1;
                decimal.TryParse(this.strUpperLimitPrice, out strPriceUpperLimit);

                decimal strPriceLowerLimit = -1;
                decimal.TryParse(this.strLowerLimitPrice, out strPriceLowerLimit);

                SpreadOrderData temp_orderdata;

                // Each extra order i from 1 to ATM_Count is a copy of the base order, moved i
                // times ATM_Gear ticks away from the original price.
                for (int i = 1; i <= this.viewModel.ATM_Count; i++)
                {
                    temp_orderdata = this.CopySpreadOrderData(temp_pairorder);
                    System.Decimal new_price;
                    new_price = 0;

                    decimal.TryParse(price, out new_price);

                    if (this.viewModel.ATM_Gear > 0)
                    {
                        // Buys step downward and sells step upward. For example, with ATM_Gear 2,
                        // a buy at i = 3 gives nGear = -6, which means six GetDownPrice calls.
                        int nGear = this.viewModel.ATM_Gear;
                        if (temp_pairorder.BSType == BSType.BUY)
                        {
                            nGear = (-1) * (this.viewModel.ATM_Gear * i);
                        }
                        else
                        {
                            nGear = this.viewModel.ATM_Gear * i;
                        }

                        // Stepping works on the scaled integer form, one tick per GetUpPrice or
                        // GetDownPrice call. If price fails to parse, the stepping starts from 0.
                        long nCurPrice = (long)(new_price * 10000000000);
                        while (nGear < 0)
                        {
                            nCurPrice = this.GetDownPrice(temp_orderdata.Symbol, nCurPrice, 1);
                            new_price = nCurPrice;
                            nGear++;
                        }
                        while (nGear > 0)
                        {
                            nCurPrice = this.GetUpPrice(temp_orderdata.Symbol, nCurPrice, 1);
                            new_price = nCurPrice;
                            nGear--;
                        }
                    }
                    else
                    {
                        // Without a gear the price is scaled up here, so the shared division below
                        // gives back the original price in either case.
                        new_price *= 10000000000;
                    }

                    temp_orderdata.Price = (new_price / 10000000000).ToString();

                    // Inside this spread path the ATM_AddVolume2 branch is used. With
                    // OrderMultiple 1 and ATM_AddVolume2 2, order i = 3 is sent with quantity 1 +
                    // 2 × 3 = 7.
                    if (IsSpread)
                    {
                        if (viewModel.ATM_AddVolume2 > 0)
                        {
                            temp_orderdata.OrderQty += viewModel.ATM_AddVolume2 * i;
                        }
                    }
                    else
                    {
                        if (viewModel.ATM_Enable_AddVolume)
                        {
                            temp_orderdata.OrderQty += viewModel.ATM_AddVolume * i;
                        }
                    }

                    // Each laddered price gets its own group ID from the same price-to-ID map, so
                    // a rung that matches an earlier order's price reuses that order's group.
                    if (bSetGroupID == true)
                    {
                        string temp_groupid = "";
                        this.dict_price_groupID.TryGetValue(decimal.Parse(temp_orderdata.Price), out temp_groupid);
                        if (string.IsNullOrEmpty(temp_groupid))
                        {
                            temp_groupid = System.Text.RegularExpressions.Regex.Replace(System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray()), "[/+=]", "");
                            this.dict_price_groupID[decimal.Parse(temp_orderdata.Price)] = temp_groupid;
                        }
                        temp_orderdata.GroupID = temp_groupid;
                        temp_orderdata.GroupType = 5;
                    }

                    temp_orderdata.ExtCommands = "FitOrderFreq=1";

                    // Sets the PosSizingID again on the copy, along with FitOrderFreq, so every
                    // rung carries the same ID as the base order.
                    temp_orderdata.SetExtraStr("PosSizingID", strPosSizingID);

                    TradeAPI.SendSpreadOrder(temp_orderdata);
                }
            }
        }
        else
        {
            //买卖A
            OrderData orderdata = new();

            // The synthetic order returns silently, with no message, if no account is selected,
            // the quantity text is not an integer, no position effect is chosen, or the price does
            // not parse.
            if (this.SelectedAccount == null) return;

            orderdata.BrokerId = this.SelectedAccount.BrokerID;
            orderdata.AccountId = this.SelectedAccount.Account;
            int new_qty;
            // This branch takes its quantity from textBox_qty, not from the view model's
            // OrderMultiple used by the spread path.
            if (int.TryParse(this.textBox_qty.Text, out new_qty))
            {
                orderdata.OrderQty = new_qty;
            }
            else
            {
                return;
            }

            orderdata.BSType = side == 1 ? BSType.BUY : BSType.SELL;

            if (this.combobox_PositionEffect.SelectedItem == null) return;
            ComboBoxItem item = this.combobox_PositionEffect.SelectedItem as ComboBoxItem;

            //自动开平的混合单
            if (item.Tag.ToString() == "4")
            {
                // Tag "4" maps to AUTO, "0" to OPEN and "1" to CLOSE. Any other tag leaves
                // OpenClose at its default value.
                orderdata.OpenClose = OpenCloseType.AUTO;
            }
            else if (item.Tag.ToString() == "0")
            {
                orderdata.OpenClose = OpenCloseType.OPEN;
            }
            else if (item.Tag.ToString() == "1")
            {
                orderdata.OpenClose = OpenCloseType.CLOSE;
            }

            orderdata.OrderType = OrderType.L;
            orderdata.TimeInForce = TimeInForce.GFD;
            // Sent as a good-for-day limit order on the symbol combined from SymbolA and SymbolB,
            // flagged synthetic with immediate spread type.
            orderdata.Symbol = this.CombineSymbol(this.SymbolA, this.SymbolB);
            orderdata.SpreadType = SpreadType.IMMEDIATE;
            orderdata.Synthetic = 1;

            //输入价格减去基准价
            decimal temp_spread_strike = this.SpreadStrike;
            System.Decimal temp_order_price;
            // The entered price is converted to an offset from SpreadStrike. For example, an input
            // of 105 with a strike of 100 gives a DisplayPrice of "5".
            if (decimal.TryParse(price, out temp_order_price))
            {
                temp_order_price = temp_order_price - temp_spread_strike;
                orderdata.DisplayPrice = temp_order_price.ToString();
            }
            else
            {
                return;
            }

            TradeAPI.SendOrder(orderdata);

        }
        // Runs after either branch has sent its order, but not after any of the early returns
        // above.
        ClearATMStrategyUID();
    }

}
