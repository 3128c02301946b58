/*
 * Handles user input on the order-leg rows of StrategyOrder: combo boxes, quantity entry and
 * spinners, stop and limit price spinners, and three popups for quantity presets, a stop price
 * ladder and a limit price ladder. Each handler takes the OrderData from the sender's Tag and
 * changes properties such as Qty, Side, IndexCallPut, StopPrice and LimitPrice, rather than
 * setting control values. A popup keeps the OrderData in its own Tag, so the button click that
 * opens it and the later border click that picks a value and closes it act on the same leg.
 * Quantity rules depend on Common.scenarioType, and the combo selection handler also reads
 * Common.scenarioSelect. Every handler with a body catches all exceptions and sends the message
 * and stack trace to SystemLogger instead of rethrowing, so any changes made before a failure stay
 * in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using static TCoreAPI.Util;
using static I4Framework.Func;
using TechApp;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for StrategyOrder.xaml
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        #region ComboBox事件

        /// <summary>
        /// Copies values from the tagged OrderData onto the first order in its dataobj2 list. It
        /// does nothing unless the combo's Tag is an OrderData with dataobj2 set. dataobj2 is cast
        /// with "as List&lt;OrderData&gt;" and then indexed at 0, so a different type or an empty
        /// list throws and ends in the catch below, which logs the error.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combo = sender as ComboBox;

                if (combo != null && combo.Tag != null)
                {
                    OrderData current = combo.Tag as OrderData;

                    if (current != null && current.dataobj2 != null)
                    {
                        int pIndex = Common.list_price.IndexOf(Common.price_L);
                        int pIndex1 = Common.list_price.IndexOf(Common.price_H);
                        int pIndex2 = Common.list_price.IndexOf(current.GetStrikePrice());

                        // The quantity override runs only when Common.scenarioSelect is one of the
                        // four listed codes and the leg symbol begins with "TC.O.". In every other
                        // case the first leg's Qty keeps its value.
                        if ((new List<string> { "203", "205", "208", "210" }).Contains(Common.scenarioSelect) && current.Symbol.StartsWith("TC.O."))
                        {
                            // PointValue arrives as a string from the instrument info. If
                            // decimal.TryParse fails, _pointValue stays 0.
                            var PointValue = Util.GetInstrumentInfo(current.Symbol).PointValue;
                            SystemLogger(LogStatus.Info, null, " 203 Symbol=" + current.Symbol + " PointValue=" + PointValue);
                            decimal _pointValue;
                            decimal.TryParse(PointValue, out _pointValue);

                            // Rounds up to the next multiple of 100. The long cast drops any
                            // fraction before dividing. For 250: 250/100 = 2, plus 1 = 3, times
                            // 100 = 300. A value of 300 has remainder 0 and stays 300. A value of
                            // 0.5 becomes 0/100 + 1 = 1, so 100. A failed parse gives 0, which has
                            // remainder 0 and passes through as 0.
                            if (_pointValue % 100 != 0)
                            { _pointValue = ((long)_pointValue / 100 + 1) * 100; }

                            // The rounded value is cast to int and becomes the first leg's
                            // quantity.
                            var Qty = (int)_pointValue;
                            (current.dataobj2 as List<OrderData>)[0].Qty = Qty;
                        }

                        // Only strategy numbers "5" and "12" copy StrikePrice_SetPRIADJ to the
                        // first leg, and both cases do the same thing. Any other StrategyNo copies
                        // nothing here. The match is on the exact string.
                        switch (current.StrategyNo)
                        {
                            case "5":
                                {
                                    (current.dataobj2 as List<OrderData>)[0].StrikePrice_SetPRIADJ = current.StrikePrice_SetPRIADJ;
                                }
                                break;
                            case "12":
                                {
                                    (current.dataobj2 as List<OrderData>)[0].StrikePrice_SetPRIADJ = current.StrikePrice_SetPRIADJ;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Any assignment made before the failure,
                // such as the first leg's Qty, stays in place.
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        /// <summary>
        /// 方向-打开
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Runs each time the direction combo opens. Based on the strategy number, it hides one
            // half of the items before the list appears. Strategies in strike1 collapse items 6–11
            // and leave 0–5 visible. Strategies in strike2 collapse items 0–5 and leave 6–11
            // visible. Any other StrategyNo leaves all items as they are. The items are indexed
            // directly, so the combo needs at least twelve items, each a ComboBoxItem, or the loop
            // throws and the error is logged.
            try
            {
                ComboBox combo = sender as ComboBox;

                if (combo.Tag != null)
                {
                    OrderData current = combo.Tag as OrderData;

                    if (current != null)
                    {
                        string[] strike1 = new string[] { "1", "2", "5", "11", "7", "9" };
                        string[] strike2 = new string[] { "3", "4", "12", "6", "10", "8" };

                        // This handler only sets Visibility to Collapsed and never sets any item
                        // back to Visible. The two arrays have no strategy number in common, so at
                        // most one loop runs.
                        if (strike1.Contains(current.StrategyNo))
                        {
                            for (int i = 6; i <= 11; i++)
                            {
                                (combo.Items[i] as ComboBoxItem).Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (strike2.Contains(current.StrategyNo))
                        {
                            for (int i = 0; i <= 5; i++)
                            {
                                (combo.Items[i] as ComboBoxItem).Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Call/Put-打开
        /// </summary>
        private void ComboBox_DropDownOpened_1(object sender, EventArgs e)
        {
            // Makes the Call/Put combo act as a toggle. Opening the drop-down closes it at once,
            // so the list is never shown, and the click flips IndexCallPut instead.
            try
            {
                ComboBox combo = sender as ComboBox;

                combo.IsDropDownOpen = false;

                if (combo.Tag != null)
                {
                    OrderData current = combo.Tag as OrderData;

                    if (current != null)
                    {
                        // IndexCallPut 0 becomes 1, and any other value, 1 included, becomes 0.
                        // Repeated clicks therefore alternate between 0 and 1.
                        if (current.IndexCallPut == 0)
                        {
                            current.IndexCallPut = 1;
                        }
                        else
                        {
                            current.IndexCallPut = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Buy/Sell
        /// </summary>
        private void ComboBox_DropDownOpened_2(object sender, EventArgs e)
        {
            // Makes the Buy/Sell combo act as a toggle in the same way. The drop-down closes
            // immediately and each click flips Side.
            try
            {
                ComboBox combo = sender as ComboBox;

                combo.IsDropDownOpen = false;

                if (combo.Tag != null)
                {
                    OrderData current = combo.Tag as OrderData;

                    if (current != null)
                    {
                        // A Side equal to Define.SIDE.Buy is set to 2, and any other value is set
                        // to 1.
                        if (current.Side == Define.SIDE.Buy)
                        {
                            current.Side = 2;
                        }
                        else
                        {
                            current.Side = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marking the wheel event handled at the preview stage stops the combo from changing its
        /// selection when the mouse wheel turns over it.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Every key press is swallowed before the combo sees it, so the keyboard cannot change the
        /// selection either.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void ComboBox_DropDownOpened_3(object sender, EventArgs e)
        {
        }

        #endregion

        #region カウント変化

        /// <summary>
        /// Corrects the quantity after the user types in a leg's quantity box. With scenarioType 1,
        /// text that parses to 0 is replaced by QtyIncrement; empty, non-numeric and "0" all parse
        /// to 0, and other values stay as typed. In any other scenario a negative entry resets Qty
        /// to 0, and everything else is left alone.
        /// </summary>
        private void text_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox text = sender as TextBox;
            if (text.Tag == null) { return; }
            OrderData orderData = text.Tag as OrderData;
            if (orderData == null) { return; }

            // The handler detaches itself while it runs, so that a text change caused inside it,
            // for example by the Qty assignment, does not call it again recursively. The early
            // returns above happen before this point, so they never leave the handler detached.
            // The catch falls through to the reattach below.
            text.TextChanged -= text_qty_TextChanged;

            try
            {
                int value = 0;
                // If TryParse fails, value stays 0, so non-numeric text is treated exactly like
                // "0".
                int.TryParse(text.Text, out value);

                if (Common.scenarioType == 1)
                {
                    if (value == 0)
                    {
                        value = orderData.QtyIncrement;
                        // Worked example with QtyIncrement 100: value starts at 100, 100/100 = 1
                        // rounds to 1, times 100 gives 100, and because 100 <= 100 it is set to
                        // 100 again. MidpointRounding.AwayFromZero only matters when the ratio
                        // ends in .5.
                        if (orderData.QtyIncrement != 1)
                        {
                            value = (int)Math.Round((double)value / orderData.QtyIncrement, 0, MidpointRounding.AwayFromZero) * orderData.QtyIncrement;

                            if (Common.scenarioType == 1 && value <= orderData.QtyIncrement)
                            {
                                value = orderData.QtyIncrement;
                            }
                        }
                        orderData.Qty = value;
                    }
                }
                else
                {
                    // Outside scenarioType 1, only negative values are corrected. Unparseable text
                    // gives 0 and leaves Qty unchanged.
                    if (value < 0)
                    {
                        orderData.Qty = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            text.TextChanged += text_qty_TextChanged;
        }

        /// <summary>
        /// Moves a leg's Qty by one QtyIncrement per spin, up or down. Decreases are clamped at a
        /// floor that depends on Common.scenarioType.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                ButtonSpinner spinner = sender as ButtonSpinner;
                if (spinner.Tag == null)
                { return; }
                OrderData orderData = spinner.Tag as OrderData;
                if (orderData == null) { return; }

                int i = 0;

                if (e.Direction == SpinDirection.Increase)
                {
                    i = orderData.QtyIncrement;
                }
                else
                {
                    i = -orderData.QtyIncrement;
                }

                if (Common.scenarioType == 1)
                {
                    // With scenarioType 1, a decrease while Qty is at or below one increment
                    // clamps Qty to exactly QtyIncrement and skips the subtraction. With increment
                    // 100: Qty 100 stays 100, and Qty 40 is raised to 100.
                    if (orderData.Qty <= orderData.QtyIncrement && i < 0)
                    {
                        orderData.Qty = orderData.QtyIncrement;
                        return;
                    }
                }
                else
                {
                    // In other scenarios, a decrease while Qty is at or below 0 sets Qty to 0. For
                    // example, Qty -5 becomes 0 and Qty 0 stays 0.
                    if (orderData.Qty <= 0 && i < 0)
                    {
                        orderData.Qty = 0;
                        return;
                    }
                }

                // This is reached for every increase and for decreases above the floor. For
                // example, Qty 300 with increment 100 and Increase gives 400.
                orderData.Qty = orderData.Qty + i;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region STOPボタン

        /// <summary>
        /// Moves the leg's StopPrice one step up or down by calling Util.GetPriceByTick with the
        /// symbol, the current price and a step count of +1 or -1.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int val = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    val = 1;
                }
                else
                {
                    val = -1;
                }

                ButtonSpinner spinner = sender as ButtonSpinner;
                if (spinner.Tag == null)
                { return; }
                OrderData orderData = spinner.Tag as OrderData;
                if (orderData == null) { return; }

                decimal price = 0;
                // If StopPrice does not parse, the step is computed from 0.
                decimal.TryParse(orderData.StopPrice, out price);

                decimal result = Util.GetPriceByTick(orderData.Symbol, price, val);

                // The result is written back only when it is positive, as decimal.ToString. A zero
                // or negative result leaves StopPrice unchanged.
                if (result > 0)
                {
                    orderData.StopPrice = result.ToString();
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region Limitボタン

        /// <summary>
        /// Same as the stop spinner, but applied to LimitPrice. The direction becomes +1 or -1 and
        /// is passed to Util.GetPriceByTick.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int val = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    val = 1;
                }
                else
                {
                    val = -1;
                }

                ButtonSpinner spinner = sender as ButtonSpinner;
                if (spinner.Tag == null)
                { return; }
                OrderData orderData = spinner.Tag as OrderData;
                if (orderData == null) { return; }

                decimal price = 0;
                // If LimitPrice does not parse, the step is computed from 0.
                decimal.TryParse(orderData.LimitPrice, out price);

                decimal result = Util.GetPriceByTick(orderData.Symbol, price, val);

                // The result is stored only when positive, so a step that produces zero or less
                // leaves LimitPrice as it was.
                if (result > 0)
                {
                    orderData.LimitPrice = result.ToString();
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 株数のリスト

        /// <summary>
        /// Opens the quantity-preset popup next to the clicked button, filled with multiples of the
        /// leg's QtyIncrement. A later border_qty_MouseLeftButtonUp writes the chosen preset back
        /// to the leg.
        /// </summary>
        private void btn_qtyList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // PlacementTarget is set on every click, even when the popup is already open.
                floatingTip2.PlacementTarget = btn;
                OrderData data = btn.Tag as OrderData;

                // Presets are filled and the popup opened only when it is closed. A click while it
                // is open changes nothing else.
                if (!floatingTip2.IsOpen)
                {
                    // Each preset text box's Tag holds an integer multiplier. For example, Tag "5"
                    // with QtyIncrement 100 shows "500". A Tag that is not an integer string, or a
                    // null data, throws before IsOpen is set, so the popup stays closed.
                    text_qty1.Text = (int.Parse(text_qty1.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty2.Text = (int.Parse(text_qty2.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty3.Text = (int.Parse(text_qty3.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty4.Text = (int.Parse(text_qty4.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty5.Text = (int.Parse(text_qty5.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty6.Text = (int.Parse(text_qty6.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty7.Text = (int.Parse(text_qty7.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty8.Text = (int.Parse(text_qty8.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty9.Text = (int.Parse(text_qty9.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty10.Text = (int.Parse(text_qty10.Tag.ToString()) * data.QtyIncrement).ToString();
                    text_qty11.Text = (int.Parse(text_qty11.Tag.ToString()) * data.QtyIncrement).ToString();

                    floatingTip2.IsOpen = true;
                    // The popup's Tag keeps the OrderData so that border_qty_MouseLeftButtonUp
                    // knows which leg to update.
                    floatingTip2.Tag = data;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stop价格
        /// </summary>
        private void btn_stopPriceList_Click(object sender, RoutedEventArgs e)
        {
            // Opens the stop-price ladder next to the clicked button. The centre price is Ask when
            // the leg is Buy and Bid otherwise. Five rungs above and five below are built with
            // Util.GetPriceByTick offsets 1..5 and -1..-5. Rungs are then hidden, the rung
            // matching TradingPrice is highlighted and bid/ask volumes are placed on rungs.
            // Finally the OrderData goes into the popup Tag for
            // border_stopPrice_MouseLeftButtonUp.
            try
            {
                Button btn = sender as Button;
                floatingTipStopPrice.PlacementTarget = btn;
                OrderData data = btn.Tag as OrderData;

                if (!floatingTipStopPrice.IsOpen)
                {
                    // The popup opens before its data is filled. A new PriceListData is bound each
                    // time, so nothing from an earlier opening carries over.
                    floatingTipStopPrice.IsOpen = true;

                    PriceListData plData = new PriceListData();
                    floatingTipStopPrice.DataContext = plData;

                    string limitPrice = "";
                    if (data.Side == Define.SIDE.Buy)
                    {
                        limitPrice = data.Ask;
                    }
                    else
                    {
                        limitPrice = data.Bid;
                    }
                    plData.LimitPrice = limitPrice;

                    decimal _limitPrice = 0;
                    // A centre price that does not parse becomes 0, and all ten rungs are computed
                    // from 0.
                    decimal.TryParse(limitPrice, out _limitPrice);

                    List<string> listUp = new List<string>();
                    // listUp[0] is one step above the centre and listUp[4] is five steps above.
                    for (int i = 1; i <= 5; i++)
                    {
                        var up = TCoreAPI.Util.GetPriceByTick(data.Symbol, _limitPrice, i);
                        listUp.Add(up.ToString());
                    }

                    plData.UpPrice1 = listUp[0];
                    plData.UpPrice2 = listUp[1];
                    plData.UpPrice3 = listUp[2];
                    plData.UpPrice4 = listUp[3];
                    plData.UpPrice5 = listUp[4];

                    List<string> listDown = new List<string>();
                    // Negative offsets build the lower side. listDown[0] is the rung nearest the
                    // centre.
                    for (int i = 1; i <= 5; i++)
                    {
                        var up = TCoreAPI.Util.GetPriceByTick(data.Symbol, _limitPrice, -i);
                        listDown.Add(up.ToString());
                    }

                    plData.DownPrice1 = listDown[0];
                    plData.DownPrice2 = listDown[1];
                    plData.DownPrice3 = listDown[2];
                    plData.DownPrice4 = listDown[3];
                    plData.DownPrice5 = listDown[4];


                    // A rung is hidden when its text is "-" or parses to a negative number. The ||
                    // short-circuits, so "-" is never passed to decimal.Parse. Any other
                    // non-numeric text throws, and the error is logged with the popup already open
                    // and only partly filled.
                    if (plData.UpPrice1 == "-" || decimal.Parse(plData.UpPrice1) < 0)
                    {
                        border_price_u1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u1.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice2 == "-" || decimal.Parse(plData.UpPrice2) < 0)
                    {
                        border_price_u2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u2.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice3 == "-" || decimal.Parse(plData.UpPrice3) < 0)
                    {
                        border_price_u3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u3.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice4 == "-" || decimal.Parse(plData.UpPrice4) < 0)
                    {
                        border_price_u4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u4.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice5 == "-" || decimal.Parse(plData.UpPrice5) < 0)
                    {
                        border_price_u5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u5.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice1 == "-" || decimal.Parse(plData.DownPrice1) < 0)
                    {
                        border_price_d1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d1.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice2 == "-" || decimal.Parse(plData.DownPrice2) < 0)
                    {
                        border_price_d2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d2.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice3 == "-" || decimal.Parse(plData.DownPrice3) < 0)
                    {
                        border_price_d3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d3.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice4 == "-" || decimal.Parse(plData.DownPrice4) < 0)
                    {
                        border_price_d4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d4.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice5 == "-" || decimal.Parse(plData.DownPrice5) < 0)
                    {
                        border_price_d5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d5.Visibility = Visibility.Visible;
                    }

                    //最新境配的K线颜色
                    if (listUp[0] == data.TradingPrice)
                    {
                        plData.ColorUpPrice1 = 1;
                    }
                    else if (listUp[1] == data.TradingPrice)
                    {
                        plData.ColorUpPrice2 = 1;
                    }
                    else if (listUp[2] == data.TradingPrice)
                    {
                        plData.ColorUpPrice3 = 1;
                    }
                    else if (listUp[3] == data.TradingPrice)
                    {
                        plData.ColorUpPrice4 = 1;
                    }
                    else if (listUp[4] == data.TradingPrice)
                    {
                        plData.ColorUpPrice5 = 1;
                    }
                    else if (listDown[0] == data.TradingPrice)
                    {
                        plData.ColorDownPrice1 = 1;
                    }
                    else if (listDown[1] == data.TradingPrice)
                    {
                        plData.ColorDownPrice2 = 1;
                    }
                    else if (listDown[2] == data.TradingPrice)
                    {
                        plData.ColorDownPrice3 = 1;
                    }
                    else if (listDown[3] == data.TradingPrice)
                    {
                        plData.ColorDownPrice4 = 1;
                    }
                    else if (listDown[4] == data.TradingPrice)
                    {
                        plData.ColorDownPrice5 = 1;
                    }

                    //三角形
                    if (listUp[0] == data.Bid)
                    {
                        plData.UpVolume1 = data.BidVolume.ToString();
                    }
                    else if (listUp[1] == data.Bid)
                    {
                        plData.UpVolume2 = data.BidVolume.ToString();
                    }
                    else if (listUp[2] == data.Bid)
                    {
                        plData.UpVolume3 = data.BidVolume.ToString();
                    }
                    else if (listUp[3] == data.Bid)
                    {
                        plData.UpVolume4 = data.BidVolume.ToString();
                    }
                    else if (listUp[4] == data.Bid)
                    {
                        plData.UpVolume5 = data.BidVolume.ToString();
                    }
                    else if (listDown[0] == data.Bid)
                    {
                        plData.DownVolume1 = data.BidVolume.ToString();
                    }
                    else if (listDown[1] == data.Bid)
                    {
                        plData.DownVolume2 = data.BidVolume.ToString();
                    }
                    else if (listDown[2] == data.Bid)
                    {
                        plData.DownVolume3 = data.BidVolume.ToString();
                    }
                    else if (listDown[3] == data.Bid)
                    {
                        plData.DownVolume4 = data.BidVolume.ToString();
                    }
                    else if (listDown[4] == data.Bid)
                    {
                        plData.DownVolume5 = data.BidVolume.ToString();
                    }

                    // AskVolume is placed after BidVolume. If Bid and Ask match the same rung, the
                    // ask volume overwrites the bid volume there.
                    if (listUp[0] == data.Ask)
                    {
                        plData.UpVolume1 = data.AskVolume.ToString();
                    }
                    else if (listUp[1] == data.Ask)
                    {
                        plData.UpVolume2 = data.AskVolume.ToString();
                    }
                    else if (listUp[2] == data.Ask)
                    {
                        plData.UpVolume3 = data.AskVolume.ToString();
                    }
                    else if (listUp[3] == data.Ask)
                    {
                        plData.UpVolume4 = data.AskVolume.ToString();
                    }
                    else if (listUp[4] == data.Ask)
                    {
                        plData.UpVolume5 = data.AskVolume.ToString();
                    }
                    else if (listDown[0] == data.Ask)
                    {
                        plData.DownVolume1 = data.AskVolume.ToString();
                    }
                    else if (listDown[1] == data.Ask)
                    {
                        plData.DownVolume2 = data.AskVolume.ToString();
                    }
                    else if (listDown[2] == data.Ask)
                    {
                        plData.DownVolume3 = data.AskVolume.ToString();
                    }
                    else if (listDown[3] == data.Ask)
                    {
                        plData.DownVolume4 = data.AskVolume.ToString();
                    }
                    else if (listDown[4] == data.Ask)
                    {
                        plData.DownVolume5 = data.AskVolume.ToString();
                    }
                    // The centre row's volume depends on the leg's current StopPrice, checked
                    // against Bid first and then Ask. If neither matches, LimitVolume keeps its
                    // PriceListData default.
                    if (data.StopPrice == data.Bid)
                    {
                        plData.LimitVolume = data.BidVolume.ToString();
                    }
                    else if (data.StopPrice == data.Ask)
                    {
                        plData.LimitVolume = data.AskVolume.ToString();
                    }

                    // The same PriceListData is assigned again, and the OrderData is stored for
                    // the border click handler.
                    floatingTipStopPrice.DataContext = plData;
                    floatingTipStopPrice.Tag = data;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Limit-价格

        /// <summary>
        /// Opens the limit-price ladder. It is built the same way as the stop ladder: centred on
        /// Ask for Buy and Bid otherwise, with five rungs each way from Util.GetPriceByTick. Unlike
        /// the stop ladder, no TradingPrice highlight is set. The centre volume is chosen by
        /// comparing LimitPrice rather than StopPrice. The popup Tag is later read by
        /// border_price_MouseLeftButtonUp.
        /// </summary>
        private void btn_priceList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                floatingTipPrice.PlacementTarget = btn;
                OrderData data = btn.Tag as OrderData;

                // The popup is filled only when it opens. A click while it is already open only
                // moves PlacementTarget.
                if (!floatingTipPrice.IsOpen)
                {
                    floatingTipPrice.IsOpen = true;

                    PriceListData plData = new PriceListData();
                    floatingTipPrice.DataContext = plData;

                    string limitPrice = "";
                    if (data.Side == Define.SIDE.Buy)
                    {
                        limitPrice = data.Ask;
                    }
                    else
                    {
                        limitPrice = data.Bid;
                    }
                    plData.LimitPrice = limitPrice;

                    decimal _limitPrice = 0;
                    // An unparseable Ask or Bid makes 0 the centre of the ladder.
                    decimal.TryParse(limitPrice, out _limitPrice);

                    List<string> listUp = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        var up = TCoreAPI.Util.GetPriceByTick(data.Symbol, _limitPrice, i);
                        listUp.Add(up.ToString());
                    }

                    plData.UpPrice1 = listUp[0];
                    plData.UpPrice2 = listUp[1];
                    plData.UpPrice3 = listUp[2];
                    plData.UpPrice4 = listUp[3];
                    plData.UpPrice5 = listUp[4];

                    List<string> listDown = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        var up = TCoreAPI.Util.GetPriceByTick(data.Symbol, _limitPrice, -i);
                        listDown.Add(up.ToString());
                    }

                    plData.DownPrice1 = listDown[0];
                    plData.DownPrice2 = listDown[1];
                    plData.DownPrice3 = listDown[2];
                    plData.DownPrice4 = listDown[3];
                    plData.DownPrice5 = listDown[4];

                    // A rung is collapsed when its text is "-" or parses to a negative number.
                    // Other non-numeric text makes decimal.Parse throw, and the error is logged.
                    if (plData.UpPrice1 == "-" || decimal.Parse(plData.UpPrice1) < 0)
                    {
                        border_price_u1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u1.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice2 == "-" || decimal.Parse(plData.UpPrice2) < 0)
                    {
                        border_price_u2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u2.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice3 == "-" || decimal.Parse(plData.UpPrice3) < 0)
                    {
                        border_price_u3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u3.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice4 == "-" || decimal.Parse(plData.UpPrice4) < 0)
                    {
                        border_price_u4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u4.Visibility = Visibility.Visible;
                    }
                    if (plData.UpPrice5 == "-" || decimal.Parse(plData.UpPrice5) < 0)
                    {
                        border_price_u5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u5.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice1 == "-" || decimal.Parse(plData.DownPrice1) < 0)
                    {
                        border_price_d1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d1.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice2 == "-" || decimal.Parse(plData.DownPrice2) < 0)
                    {
                        border_price_d2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d2.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice3 == "-" || decimal.Parse(plData.DownPrice3) < 0)
                    {
                        border_price_d3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d3.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice4 == "-" || decimal.Parse(plData.DownPrice4) < 0)
                    {
                        border_price_d4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d4.Visibility = Visibility.Visible;
                    }
                    if (plData.DownPrice5 == "-" || decimal.Parse(plData.DownPrice5) < 0)
                    {
                        border_price_d5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d5.Visibility = Visibility.Visible;
                    }

                    //三角形
                    if (listUp[0] == data.Bid)
                    {
                        plData.UpVolume1 = data.BidVolume.ToString();
                    }
                    else if (listUp[1] == data.Bid)
                    {
                        plData.UpVolume2 = data.BidVolume.ToString();
                    }
                    else if (listUp[2] == data.Bid)
                    {
                        plData.UpVolume3 = data.BidVolume.ToString();
                    }
                    else if (listUp[3] == data.Bid)
                    {
                        plData.UpVolume4 = data.BidVolume.ToString();
                    }
                    else if (listUp[4] == data.Bid)
                    {
                        plData.UpVolume5 = data.BidVolume.ToString();
                    }
                    else if (listDown[0] == data.Bid)
                    {
                        plData.DownVolume1 = data.BidVolume.ToString();
                    }
                    else if (listDown[1] == data.Bid)
                    {
                        plData.DownVolume2 = data.BidVolume.ToString();
                    }
                    else if (listDown[2] == data.Bid)
                    {
                        plData.DownVolume3 = data.BidVolume.ToString();
                    }
                    else if (listDown[3] == data.Bid)
                    {
                        plData.DownVolume4 = data.BidVolume.ToString();
                    }
                    else if (listDown[4] == data.Bid)
                    {
                        plData.DownVolume5 = data.BidVolume.ToString();
                    }

                    // Ask volume is applied second, so it replaces the bid volume when both prices
                    // match the same rung.
                    if (listUp[0] == data.Ask)
                    {
                        plData.UpVolume1 = data.AskVolume.ToString();
                    }
                    else if (listUp[1] == data.Ask)
                    {
                        plData.UpVolume2 = data.AskVolume.ToString();
                    }
                    else if (listUp[2] == data.Ask)
                    {
                        plData.UpVolume3 = data.AskVolume.ToString();
                    }
                    else if (listUp[3] == data.Ask)
                    {
                        plData.UpVolume4 = data.AskVolume.ToString();
                    }
                    else if (listUp[4] == data.Ask)
                    {
                        plData.UpVolume5 = data.AskVolume.ToString();
                    }
                    else if (listDown[0] == data.Ask)
                    {
                        plData.DownVolume1 = data.AskVolume.ToString();
                    }
                    else if (listDown[1] == data.Ask)
                    {
                        plData.DownVolume2 = data.AskVolume.ToString();
                    }
                    else if (listDown[2] == data.Ask)
                    {
                        plData.DownVolume3 = data.AskVolume.ToString();
                    }
                    else if (listDown[3] == data.Ask)
                    {
                        plData.DownVolume4 = data.AskVolume.ToString();
                    }
                    else if (listDown[4] == data.Ask)
                    {
                        plData.DownVolume5 = data.AskVolume.ToString();
                    }
                    // The centre volume comes from whichever of Bid or Ask equals the current
                    // LimitPrice, with Bid checked first. If neither matches, the default is kept.
                    if (data.LimitPrice == data.Bid)
                    {
                        plData.LimitVolume = data.BidVolume.ToString();
                    }
                    else if (data.LimitPrice == data.Ask)
                    {
                        plData.LimitVolume = data.AskVolume.ToString();
                    }

                    floatingTipPrice.DataContext = plData;
                    floatingTipPrice.Tag = data;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stop価格
        /// </summary>
        private void border_stopPrice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Writes the picked stop-ladder price to the leg stored in the popup Tag, then closes
            // the popup. The border Tag selects the row: "0" is the centre, "1" to "5" are the
            // upper rungs and "6" to "10" are the lower rungs. The value comes from the displayed
            // text block, not from PriceListData.
            try
            {
                Border border = sender as Border;
                string price = "";

                // A Tag outside "0"–"10" leaves price as an empty string, which is then written to
                // StopPrice. A null Tag throws, and the popup stays open.
                switch (border.Tag.ToString())
                {
                    case "0":
                        price = text_stopPrice.Text;
                        break;
                    case "1":
                        price = text_stopPrice_u1.Text;
                        break;
                    case "2":
                        price = text_stopPrice_u2.Text;
                        break;
                    case "3":
                        price = text_stopPrice_u3.Text;
                        break;
                    case "4":
                        price = text_stopPrice_u4.Text;
                        break;
                    case "5":
                        price = text_stopPrice_u5.Text;
                        break;
                    case "6":
                        price = text_stopPrice_d1.Text;
                        break;
                    case "7":
                        price = text_stopPrice_d2.Text;
                        break;
                    case "8":
                        price = text_stopPrice_d3.Text;
                        break;
                    case "9":
                        price = text_stopPrice_d4.Text;
                        break;
                    case "10":
                        price = text_stopPrice_d5.Text;
                        break;
                }
                // The Tag is null if the popup was never opened through btn_stopPriceList_Click.
                // In that case the click only closes the popup.
                if (floatingTipStopPrice.Tag != null)
                {
                    (floatingTipStopPrice.Tag as OrderData).StopPrice = price;
                }
                floatingTipStopPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 関数価格
        /// </summary>
        private void border_price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Limit-ladder counterpart of border_stopPrice_MouseLeftButtonUp. The border Tag
            // "0"–"10" chooses the centre, upper or lower rung text, the text is written to
            // LimitPrice of the OrderData stored by btn_priceList_Click, and the popup closes.
            try
            {
                Border border = sender as Border;
                string price = "";

                // An unmatched Tag leaves price empty, and that empty string is written as
                // LimitPrice.
                switch (border.Tag.ToString())
                {
                    case "0":
                        price = text_price.Text;
                        break;
                    case "1":
                        price = text_price_u1.Text;
                        break;
                    case "2":
                        price = text_price_u2.Text;
                        break;
                    case "3":
                        price = text_price_u3.Text;
                        break;
                    case "4":
                        price = text_price_u4.Text;
                        break;
                    case "5":
                        price = text_price_u5.Text;
                        break;
                    case "6":
                        price = text_price_d1.Text;
                        break;
                    case "7":
                        price = text_price_d2.Text;
                        break;
                    case "8":
                        price = text_price_d3.Text;
                        break;
                    case "9":
                        price = text_price_d4.Text;
                        break;
                    case "10":
                        price = text_price_d5.Text;
                        break;
                }
                // If the popup has no OrderData in its Tag, nothing is written and the popup just
                // closes.
                if (floatingTipPrice.Tag != null)
                {
                    (floatingTipPrice.Tag as OrderData).LimitPrice = price;
                }
                floatingTipPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region border_qty_哪个枚举

        /// <summary>
        /// 株数
        /// </summary>
        private void border_qty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Applies a quantity preset. The border's child must be a TextBlock, whose text was
            // filled by btn_qtyList_Click as multiplier × QtyIncrement.
            try
            {
                // Text that int.Parse cannot read throws before IsOpen is set to false, so the
                // popup stays open and the error is logged.
                string count = ((sender as Border).Child as TextBlock).Text.ToString();
                if (floatingTip2.Tag != null)
                {
                    (floatingTip2.Tag as OrderData).Qty = int.Parse(count);
                }
                // The popup closes even when its Tag is null and no quantity was written.
                floatingTip2.IsOpen = false;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
