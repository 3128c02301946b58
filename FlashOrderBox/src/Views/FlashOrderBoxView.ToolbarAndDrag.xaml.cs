/*
 * Handles the toolbar, order-option and drag-and-drop events of the flash order box, keeping the
 * view model flags and the control states in step. Most handlers change a flag on viewModel first,
 * then copy it onto button IsEnabled values, styles or Visibility. State shared across handlers
 * includes viewModel, nMergeTick, ATM_Strategy, list_atm_strategy and Cursor_self, plus two static
 * caches (dict_display_price, dict_symbol_ticksize) that every instance shares. Moving an order's
 * price by drag starts at a Thumb's DragStarted handler. It packs the old price and side into a
 * DataObject and attaches a GiveFeedback handler only for the blocking DoDragDrop call, while the
 * row grids' DragEnter/Over/Leave handlers show or hide a per-row marker.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Point = System.Windows.Point;
using Path = System.Windows.Shapes.Path;
using Puzzle.Predefine.Domains;
using FlashOrderBox.DataModels;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Order;
using Prism.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FlashOrderBox.ViewModels;
using I4Framework;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region Method

        #region 動作控制(Action)
        // 下單控制項改變
        private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All four side flags are reset to true first, so each new selection starts
            // unrestricted and the branches below only need to clear flags.
            viewModel.EnableBuy = true;
            viewModel.EnableSell = true;
            viewModel.EnableBuySTP = true;
            viewModel.EnableSellSTP = true;

            // 原本控制項在載入時會出現SelectedIndex=-1的情況, 所以在此處理
            if (combobox_PositionEffect.SelectedIndex == -1)
                return;

            // Tag "10" clears the buy-side flags and Tag "11" clears the sell-side flags. Both
            // also disable the ATM1 checkbox, uncheck ATM1 and reset the ATM1 toggle caption from
            // the resource. Any other tag only re-enables the checkbox and leaves Selected_ATM1 as
            // it was.
            ComboBoxItem selectedItem = combobox_PositionEffect.SelectedItem as ComboBoxItem;
            if (selectedItem.Tag.ToString() == "10")		// 成交追蹤不允許單邊下單
            {
                viewModel.EnableBuy = false;
                viewModel.EnableBuySTP = false;

                checkBox_atm1.IsEnabled = false;
                viewModel.Selected_ATM1 = false;
                tBtn_atm1.Content = Func.GetResource("FlashOrderBox.ATMStrategy1", "成交追踪").ToString();
            }
            else if (selectedItem.Tag.ToString() == "11") // 成交追蹤不允許單邊下單
            {
                viewModel.EnableSell = false;
                viewModel.EnableSellSTP = false;

                checkBox_atm1.IsEnabled = false;
                viewModel.Selected_ATM1 = false;
                tBtn_atm1.Content = Func.GetResource("FlashOrderBox.ATMStrategy1", "成交追踪").ToString();
            }
            else																	// 恢復所有限制
            {
                checkBox_atm1.IsEnabled = true;
            }

            // The flags are copied onto every order button. Stop buttons follow the STP flags and
            // all other buttons follow the plain side flag.
            btn_buy_ask.IsEnabled = viewModel.EnableBuy;
            btn_buy_bid.IsEnabled = viewModel.EnableBuy;
            btn_buy_limit.IsEnabled = viewModel.EnableBuy;
            btn_buy_limit2.IsEnabled = viewModel.EnableBuy;
            btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
            btn_buy_temp.IsEnabled = viewModel.EnableBuy;
            btn_BuyMarketTIF.IsEnabled = viewModel.EnableBuy;
            btn_BuyOne.IsEnabled = viewModel.EnableBuy;
            btn_Bid.IsEnabled = viewModel.EnableBuy;

            btn_sell_ask.IsEnabled = viewModel.EnableSell;
            btn_sell_bid.IsEnabled = viewModel.EnableSell;
            btn_sell_limit.IsEnabled = viewModel.EnableSell;
            btn_sell_limit2.IsEnabled = viewModel.EnableSell;
            btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
            btn_sell_temp.IsEnabled = viewModel.EnableSell;
            btn_SellMarketTIF.IsEnabled = viewModel.EnableSell;
            btn_SellOne.IsEnabled = viewModel.EnableSell;
            btn_Offer.IsEnabled = viewModel.EnableSell;

            // 移动保护敢能不能用
            if (viewModel.Selected_ATM2 || viewModel.Selected_ATM3 || viewModel.Selected_ATM4)
            {
                // When ATM2, ATM3 or ATM4 is selected, this overrides the copy above. One-click
                // and market-TIF buttons are disabled on both sides and both STP flags are
                // cleared, so this block must stay after the assignments above.
                btn_BuyOne.IsEnabled = false;
                btn_SellOne.IsEnabled = false;
                btn_BuyMarketTIF.IsEnabled = false;
                btn_SellMarketTIF.IsEnabled = false;

                viewModel.EnableBuySTP = false;
                viewModel.EnableSellSTP = false;

                btn_buy_stop.IsEnabled = viewModel.EnableBuySTP;
                btn_sell_stop.IsEnabled = viewModel.EnableSellSTP;
            }


            // 需要修改最佳报价列表上的下单按钮鼠标
            foreach (QuoteDataViewModel quoteDataItem in QuoteDataGridItemsSource)
            {
                // Each quote row's R cursor tracks EnableBuy and its G cursor tracks EnableSell,
                // showing Hand when ordering is allowed and No when it is not.
                if (viewModel.EnableBuy)
                    quoteDataItem.Cursor_TypeR = Cursors.Hand;
                else
                    quoteDataItem.Cursor_TypeR = Cursors.No;

                if (viewModel.EnableSell)
                    quoteDataItem.Cursor_TypeG = Cursors.Hand;
                else
                    quoteDataItem.Cursor_TypeG = Cursors.No;
            }

            // The selection is reported as a statistic string made of the combo name and the
            // item's tag, e.g. "ComboBox_combobox_PositionEffect,10".
            SendStatisticsData("ComboBox_combobox_PositionEffect," + selectedItem.Tag?.ToString());
        }

        private void cmbTick_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The merge count is the 1-based position of the selected item: index 0 gives 1
                // (no merging) and index 2 gives 3. The colour is white only for 1 and red
                // otherwise, so an active merge stands out.
                nMergeTick = cmbTick.SelectedIndex + 1;
                if (nMergeTick == 1)
                    viewModel.MergeTickColor = Brushes.White;
                else
                    viewModel.MergeTickColor = Brushes.Red;

                MergeTick();
            }
            catch (Exception ex)
            {
                // Errors are written to the system log and not rethrown, so a failed rebuild
                // leaves the previous ladder on screen.
                Func.SystemLogger(default(Define.LogStatus), null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 合并Tick数设置
        private void MergeTick()
        {
            try
            {
                // The ladder is re-centred on the current trading price. The price steps are then
                // recomputed for nMergeTick before the bid/ask colours, the grid and the
                // price-volume list are refreshed from them.
                nCenterPrice = tradingPrice;
                UpdateListPriceUnit(nCenterPrice, Symbol); // 依合并Tick重算价格数列
                UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                UpdateBidAskGrid();
                UpdatePriceListData(Symbol); // 更新價格量資訊列表
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 切換為SpreadMode的設定
        public void ChangeToSpreadMode()
        {
            try
            {
                // The report helper receives the same flag, so report handling follows the spread
                // layout too.
                IsSpread = true;                            //  [FOBSP033]
                reportHelper.IsSpread = IsSpread;           //  [FOBSP034]

                // Single-symbol menus and panels are collapsed, and the lock overlay follows
                // LockOrder, so a locked box stays locked after the switch.
                menuItem_tradeQuantity.Visibility = Visibility.Collapsed;
                menuItem_greeks.Visibility = Visibility.Collapsed;
                menuItem_priceList.Visibility = Visibility.Collapsed;

                if (viewModel.LockOrder) grid_lock.Visibility = Visibility.Visible;
                else grid_lock.Visibility = Visibility.Collapsed;

                grid_account.Visibility = Visibility.Collapsed;
                grid_sidePanel.Visibility = Visibility.Visible;
                grid_sidePanel2.Visibility = Visibility.Visible;
                grid_order_setting.Visibility = Visibility.Collapsed;
                dataGrid_position.Visibility = Visibility.Collapsed;
                btn_position_left.Visibility = Visibility.Collapsed;
                btn_position_right.Visibility = Visibility.Collapsed;
                grid_oco_trailing_setting.Visibility = Visibility.Collapsed;
                dataGrid_quote.Visibility = Visibility.Collapsed;
                btn_quote_left.Visibility = Visibility.Collapsed;
                btn_quote_right.Visibility = Visibility.Collapsed;
                // Only one of the two spread position grids is shown: the per-account grid when
                // FilterPositionReportByAccount is set, otherwise the all-accounts grid.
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

                CancelGrid.Visibility = Visibility.Collapsed;

                grid_group_account.Visibility = Visibility.Collapsed;

                grid_qtySetting.Visibility = Visibility.Collapsed;

                // Subscribes this view to the "SpreadSetting_UpdateOrderSpread" message once
                // spread mode is active.
                Func.RegisterMessage(this, "SpreadSetting_UpdateOrderSpread", false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search over visual children that returns the first ScrollViewer found. The
        /// element itself is not tested, only its descendants. The loop stops as soon as a result
        /// is set, and a null element or a child that is not a UIElement yields null for that
        /// branch.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
                return null;

            ScrollViewer result = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && result == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                    result = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                else
                    result = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
            }

            return result;
        }

        /// <summary>
        /// Memoises Util.ConvertToDisplay2 in a static dictionary keyed by "symbol,price,length",
        /// e.g. ("X", 12345, 2) gives the key "X,12345,2". The no_use argument is ignored and true
        /// is always passed on. Entries are never removed here, so the cache grows with every
        /// distinct key.
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long price, bool no_use, int length)
        {
            string strPrice = "";

            string strKey = symbol + "," + price.ToString() + "," + length.ToString();
            if (dict_display_price.TryGetValue(strKey, out string strValue))
                return strValue;

            strPrice = Util.ConvertToDisplay2(symbol, price, true, length);
            dict_display_price[strKey] = strPrice;
            return strPrice;
        }
        #endregion

        #region 執行端(FlashOrderBox)動作(Action)

        // 显示更多
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the two arrow paths and the spread symbol panel independently. Each element
            // just inverts its own current Visibility.
            if (contract_path1.Visibility == Visibility.Visible)
            {
                contract_path1.Visibility = Visibility.Collapsed;
                contract_path2.Visibility = Visibility.Visible;
            }
            else
            {
                contract_path1.Visibility = Visibility.Visible;
                contract_path2.Visibility = Visibility.Collapsed;
            }

            if (stackPanel_spreadSymbol.Visibility == Visibility.Visible)
            {
                stackPanel_spreadSymbol.Visibility = Visibility.Collapsed;
            }
            else
            {
                stackPanel_spreadSymbol.Visibility = Visibility.Visible;
            }
        }

        // ATM 按钮
        private void ToggleButton_Click2(object sender, RoutedEventArgs e)
        {
            // All three ATM setting grids are collapsed first. The clicked toggle's Tag ("11",
            // "12" or "13") then unchecks the other two toggles and shows only its own grid when
            // it is checked, so at most one grid is visible. Any other tag leaves all three
            // hidden.
            grid_atm1.Visibility = Visibility.Collapsed;
            grid_atm2.Visibility = Visibility.Collapsed;
            grid_atm3.Visibility = Visibility.Collapsed;

            ToggleButton select_btn = sender as ToggleButton;

            switch (select_btn.Tag.ToString())
            {
                case "11":
                    tBtn_atm12.IsChecked = false;
                    tBtn_atm13.IsChecked = false;

                    if (select_btn.IsChecked.Value == true)
                    {
                        grid_atm1.Visibility = Visibility.Visible;
                    }
                    else
                        grid_atm1.Visibility = Visibility.Collapsed;
                    break;
                case "12":
                    tBtn_atm11.IsChecked = false;
                    tBtn_atm13.IsChecked = false;

                    if (select_btn.IsChecked.Value == true)
                    {
                        grid_atm2.Visibility = Visibility.Visible;
                    }
                    else
                        grid_atm2.Visibility = Visibility.Collapsed;
                    break;
                case "13":
                    tBtn_atm11.IsChecked = false;
                    tBtn_atm12.IsChecked = false;

                    if (select_btn.IsChecked.Value == true)
                    {
                        grid_atm3.Visibility = Visibility.Visible;
                    }
                    else
                        grid_atm3.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        // 状态栏显示(500毫秒)
        DispatcherTimer close_status_timer;
        /// <summary>
        /// The status bar timer fires once: its Tick hides the status grid and stops the timer. It
        /// is created lazily with a 0.5 s interval by tBtn_atm_enable_Click.
        /// </summary>
        private void Close_status_timer_Tick(object sender, EventArgs e)
        {
            grid_strategy_status.Visibility = Visibility.Collapsed;
            close_status_timer.Stop();
        }

        // ATM设置按钮点击事件
        private void tBtn_atm_enable_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton select_button = sender as ToggleButton;

            // 获取按下按钮时，设置结果字符串
            if (select_button == tBtn_atm1_enable)
            {
                // The status text is the strategy toggle's caption followed by strON or strOFF,
                // chosen from the matching Selected_ATM flag as read at click time.
                text_strategy_status.Text = tBtn_atm11.Content.ToString() + " " + (viewModel.Selected_ATM1 ? strON : strOFF);
                grid_strategy_status.Visibility = Visibility.Visible;
            }
            else if (select_button == tBtn_atm2_enable)
            {
                text_strategy_status.Text = tBtn_atm12.Content.ToString() + " " + (viewModel.Selected_ATM2 ? strON : strOFF);
                grid_strategy_status.Visibility = Visibility.Visible;
            }
            else if (select_button == tBtn_atm3_enable)
            {
                text_strategy_status.Text = tBtn_atm13.Content.ToString() + " " + (viewModel.Selected_ATM3 ? strON : strOFF);
                grid_strategy_status.Visibility = Visibility.Visible;
            }

            // 初始化定时器
            if (close_status_timer == null)
            {
                // Created only on first use, and the Tick handler is attached only here, so
                // repeated clicks never stack up handlers.
                close_status_timer = new DispatcherTimer();
                close_status_timer.Interval = TimeSpan.FromSeconds(0.5);
                close_status_timer.Tick += Close_status_timer_Tick;
            }

            // 先停止定时器，再开启定时器，确保使用最新的定时时间
            close_status_timer.Stop();
            close_status_timer.Start();

            // ATM_Strategy is cleared on every click. In spread mode every selected strategy goes
            // into list_atm_strategy and ATM_Strategy stays empty. Otherwise only the first
            // selected strategy counts, in the order 1, 2, 3. For example, with ATM2 and ATM3 both
            // on, the list holds "2","3" in spread mode and ATM_Strategy is "2" otherwise.
            ATM_Strategy = "";

            if (IsSpread)
            {
                list_atm_strategy.Clear();

                if (viewModel.Selected_ATM1)
                { list_atm_strategy.Add("1"); }
                if (viewModel.Selected_ATM2)
                { list_atm_strategy.Add("2"); }
                if (viewModel.Selected_ATM3)
                { list_atm_strategy.Add("3"); }
            }
            else
            {
                if (viewModel.Selected_ATM1)
                    ATM_Strategy = "1";
                else if (viewModel.Selected_ATM2)
                    ATM_Strategy = "2";
                else if (viewModel.Selected_ATM3)
                    ATM_Strategy = "3";
            }

        }

        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Keeps the trailing step strictly below the stop loss. With StopLoss 10, a TrackStep
            // of 10 or more becomes 9.
            if (viewModel.ATM_TrackStep >= viewModel.ATM_StopLoss)
            {
                viewModel.ATM_TrackStep = viewModel.ATM_StopLoss - 1;
            }
        }

        // ATM1 -- 策略1 减少止损 复选框
        private void RadioButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Tag "1" selects mode 1 and any other tag selects mode 2.
            if ((sender as RadioButton).Tag.ToString() == "1")
                atm1 = 1;
            else
                atm1 = 2;
        }

        // ATM2 -- 触发价格类型的界面
        private void radioBtn_triggerPriceType1_Click(object sender, RoutedEventArgs e)
        {
            // Trigger price type 0 is set by the first radio button and 1 by the second.
            ATM_Strategy2_TriggerPriceType = 0;
        }

        private void radioBtn_triggerPriceType2_Click(object sender, RoutedEventArgs e)
        {
            ATM_Strategy2_TriggerPriceType = 1;
        }

        /// <summary>
        /// Results are cached per symbol in a static dictionary. An unparsable or non-positive
        /// TickSize returns 0, and that 0 is not cached, so the instrument info is read again on
        /// the next call.
        /// </summary>
        public static decimal GetTickSize(string symbol)
        {
            decimal result = 0;

            if (dict_symbol_ticksize.TryGetValue(symbol, out decimal r))
                return r;

            Util.InstrumentInfo info = Util.GetInstrumentInfo(symbol);
            decimal d;
            if (decimal.TryParse(info.TickSize, out d))
            {
                if (d > 0m)
                {
                    result = d;
                    dict_symbol_ticksize[symbol] = result;
                }
            }

            return result;
        }

        // 切换倍数 or 份数
        private void btn_CopyMultiple_Click(object sender, RoutedEventArgs e)
        {
            // Toggles iCopyOrMultiple between 0 (copies) and 1 (multiple), and the caption names
            // the mode that is now active. btn_qty1_Click uses this flag to decide which field a
            // preset value goes into.
            if (this.iCopyOrMultiple == 0)
            {
                this.iCopyOrMultiple = 1;
                btn_CopyMultiple.Content = Func.GetResource("FlashOrderBox.Multiple", "倍数").ToString();
            }
            else
            {
                this.iCopyOrMultiple = 0;
                btn_CopyMultiple.Content = Func.GetResource("FlashOrderBox.Copy", "份数").ToString();
            }
        }

        // 倍数 or 份数 预设按钮
        private void btn_qty1_Click(object sender, RoutedEventArgs e)
        {
            int value;
            // The preset value is the button's caption parsed as an integer, e.g. a button
            // labelled "5" sets 5. A caption that is not a number is ignored.
            if (int.TryParse((sender as Button).Content.ToString(), out value))
            {
                if (this.iCopyOrMultiple == 0)
                    this.viewModel.OrderCopy = value;
                else
                    this.viewModel.OrderMultiple = value;
            }
        }

        // 按下时间按钮, 出现时间设置窗口
        private void btn_time_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and is pre-filled from the view model. Values are copied back
            // only when DialogResult is true, so Cancel or closing the window keeps the old
            // settings.
            TimeSettingWindow window = new TimeSettingWindow();
            window.Owner = Window.GetWindow(this);
            window.checkBox_startTime.IsChecked = viewModel.EnableStartTime;
            window.checkBox_endTime.IsChecked = viewModel.EnableEndTime;
            window.timePicker_startTime.Value = viewModel.StartTime;
            window.timePicker_endTime.Value = viewModel.EndTime;
            window.ShowDialog();
            if (window.DialogResult.HasValue)
            {
                if (window.DialogResult.Value == true)
                {
                    viewModel.EnableStartTime = window.checkBox_startTime.IsChecked.Value;
                    viewModel.EnableEndTime = window.checkBox_endTime.IsChecked.Value;

                    viewModel.StartTime = window.timePicker_startTime.Value.Value;
                    viewModel.EndTime = window.timePicker_endTime.Value.Value;
                }
            }

            // The button style is refreshed after every dialog, showing the On style while either
            // the start time or the end time is enabled.
            if (viewModel.EnableStartTime || viewModel.EnableEndTime)
                btn_time.Style = this.FindResource("TimeButtonStyle_On") as Style;
            else
                btn_time.Style = this.FindResource("TimeButtonStyle_Off") as Style;
        }

        // 按下锁定按钮
        private void btn_lock_Click(object sender, RoutedEventArgs e)
        {
            // The lock state is toggled. The overlay grid is shown while locked and collapsed
            // otherwise, together with the lock or unlock button style.
            viewModel.LockOrder = !viewModel.LockOrder;

            if (viewModel.LockOrder)
            {
                btn_lock.Style = this.FindResource("LockButtonStyle_Lock") as Style;
                grid_lock.Visibility = Visibility.Visible;
            }
            else
            {
                btn_lock.Style = this.FindResource("LockButtonStyle_Unlock") as Style;
                grid_lock.Visibility = Visibility.Collapsed;
            }
        }

        // 按下展开按钮
        private void btn_panel_Click(object sender, RoutedEventArgs e)
        {
            // Besides hiding the panel, the column width is set to 0 when closed and to Auto when
            // open, so a closed panel takes up no space.
            viewModel.SidePanel = !viewModel.SidePanel;

            if (viewModel.SidePanel)
            {
                btn_panel.Style = this.FindResource("PanelButtonStyle_Off") as Style;
                stackPanel_sidePanel.Visibility = Visibility.Visible;
                col_sidePanel.Width = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                btn_panel.Style = this.FindResource("PanelButtonStyle_On") as Style;
                stackPanel_sidePanel.Visibility = Visibility.Collapsed;
                col_sidePanel.Width = new GridLength(0);
            }
        }

        // 按下置中按钮
        private void btn_autoCenter_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the flag and passes it to SetCenterPrice, which re-applies it and updates
            // the menu, style and stored setting.
            viewModel.AutoCenter = !viewModel.AutoCenter;
            SetCenterPrice(viewModel.AutoCenter);
        }

        /// <summary>
        /// Turning auto-centre on also scrolls to the mid price at once and enables the two
        /// cursor-in-grid sub-options. Turning it off disables them. Either way the choice is saved
        /// as the app property "FlashOrderBox_AutoCenterPrice" with the value "1" or "0".
        /// </summary>
        private void SetCenterPrice(bool enable)
        {
            viewModel.AutoCenter = enable;

            if (viewModel.AutoCenter)
            {
                item_autoCenterPrice.IsChecked = true;
                FlashOrderBox_AutoCenterPrice = "1";
                ToMidPrice();

                item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = true;
                item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = true;

                btn_autoCenter.Style = this.FindResource("AutoCenterButtonStyle_On") as Style;
            }
            else
            {
                item_autoCenterPrice.IsChecked = false;
                FlashOrderBox_AutoCenterPrice = "0";

                item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
                item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = false;

                btn_autoCenter.Style = this.FindResource("AutoCenterButtonStyle_Off") as Style;
            }

            Func.SetAppCommonProperty("FlashOrderBox_AutoCenterPrice", FlashOrderBox_AutoCenterPrice);
        }
        #endregion

        #region 報價板動作(Action)

        // 组合成完整的合约名，如果组合不成功，则无法下单
        private string CombineSymbol(string strSymbolA, string stSymbolB)
        {
            // 有一个为空，则无法下单
            string result = "";
            // Two non-empty symbols are required, otherwise the empty string is returned.
            if (strSymbolA == "" || stSymbolB == "")
            {
                return "";
            }

            Func.SystemLogger((Define.LogStatus)(UInt32)FlashOrderBoxLog.LOG_FO_MOptsF,
                                                 this,
                                                 string.Format("CombineSymbol() SymbolA:{0}, SymbolB:{1}",
                                                 strSymbolA,
                                                 stSymbolB));

            // Leg A loses its "TC.O." prefix. Leg B also loses the third dot segment and the dot
            // after it. For example, A = "TC.O.E.P.M.C.90" and B = "TC.O.E.P.M.C.100" give
            // "E.P.M.C.90" and "P.M.C.100", so the result is "TC.O2.E.P.M.C.90^P.M.C.100".
            strSymbolA = strSymbolA.Substring("TC.O.".Length);
            stSymbolB = stSymbolB.Substring(("TC.O." + stSymbolB.Split('.')[2]).Length + 1);

            result = string.Format("TC.O2.{0}^{1}", strSymbolA, stSymbolB);

            Func.SystemLogger((Define.LogStatus)(UInt32)FlashOrderBoxLog.LOG_FO_MOptsF,
                                                 this,
                                                 string.Format("CombineSymbol() result:{0}", result));

            return result;
        }

        // 执行绑定快快下单位置的回报过程
        public void DequeueReport()
        {
            // Drains the queue until TryDequeue fails. After each report the bid/ask grid and the
            // cancel buttons are refreshed. A report that throws is logged and the loop moves on
            // to the next one.
            while (true)
            {
                ExecutionReport executionReport;

                if (!executionReportQueue.TryDequeue(out executionReport)) // 目前佇列中沒有回報需要處理(回報位置不綁定快快下單位置這塊地方會出現異常報錯)
                    break; // 需要放在此处，跳出外层while循环

                try
                {
                    HandlerReport(executionReport);
                    UpdateBidAskGrid();
                    UpdateCancelButton();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(default(Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        // =============================================================================
        // 滑鼠起始動作是「AskButton」的「MouseDoubleClick」，在此事件控制項中的任何動作都不會觸發外層控制項，也就是「AskDragSource」
        // 「MouseDoubleClick」會進入到「btn_sell_Click」的方法，在結束動作後，滑鼠游標就會被復位，
        // 但你現在透過滑鼠下去的這個動作，你復位游標過後，他是要去叫此動作外層的控制項「AskDragSource」工作，
        // 此時你已經改變成了拖曳的位置與動作，但是你滑鼠還是復位的，這也就是按一下滑鼠左鍵的時候你可以看到滑鼠Icon的閃爍，
        // 如果你快速的點兩下這是滑鼠游標雖然有復位，但是依樣保留的操作影響位置，
        // 所以導致看起來拖曳成功了，但實際上「HandlerChangeOrderPrice」判斷並沒有觸發。
        // 其他的「Resize」資訊條等等操作影響，也是有類似的原因。
        // =============================================================================
        // btn_sell_one的点击事件按钮的右键拖动事件都会触发DragSource_GiveFeedback() 因此会导致光们恢复为默认光标
        // 解决方法是，在btn_sell_one没有点击的情况下按住右键拖动不会触发Drag开考Grid的拖动光标 修改：Buysell Buttom Mousedown 事件的右键事件先赋值光标，在这里（方法奇怪 灵车但能工作）
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Cursor cursor;

                // During a Move drag the cursor chosen by the drag starter (Cursor_self) is shown,
                // and Arrow is shown otherwise.
                if (e.Effects == DragDropEffects.Move)
                {
                    cursor = Cursor_self;
                }
                else
                {
                    cursor = Cursors.Arrow;
                }

                // 下列设置可以让光标自动变换
                Mouse.SetCursor(cursor);
                // Turning off the default cursors and marking the event handled keeps WPF from
                // replacing the cursor set just above.
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DragThumb_DragStarted_Buy(object sender, DragStartedEventArgs e)
        {
            // The Thumb's Tag holds the order's current price. If it does not parse, old_price
            // stays 0 and that 0 is still sent.
            Thumb t = sender as Thumb;

            decimal old_price;
            old_price = 0;
            decimal.TryParse(t.Tag.ToString(), out old_price);

            // The drag payload carries the old price under "ChangeOrderPrice" and the side under
            // "Side", with "1" meaning buy.
            System.Windows.DataObject _data = new System.Windows.DataObject();
            _data.SetData("ChangeOrderPrice", old_price);
            _data.SetData("Side", "1"); // buy

            Cursor_self = Cursors.ScrollNS;
            // The feedback handler is attached just before DoDragDrop, which blocks until the drop
            // or cancel, and is removed right after. The custom cursor therefore applies only to
            // this drag.
            GiveFeedbackEventHandler handler = DragSource_GiveFeedback;
            this.GiveFeedback += handler;
            DragDrop.DoDragDrop(this, _data, DragDropEffects.Move);  // 這一個方法的目的有兩個，一個是控制滑鼠游標，二個是判斷是否可以拖曳資料。
            // 有些地方，可以看出當DragDropEffects這個enum設定為Move的時候「DoDragDrop」的實作方法，
            // 它會去修改Cursor_self這個全域變數的值，然後在滑鼠移動到可以接收拖曳的地方的時候，
            // 他會自己判斷出「Mouse.OverrideCursor」與控制自定義的游標形狀，
            // 這也是滑鼠離開區域，游標圖案會發生變化的原因也在這.(注意是，當你滑鼠放開的時候，這個Cursor_self才會復位，不然他一直都是鎖定的)
            this.GiveFeedback -= handler;
        }

        private void DragThumb_DragStarted_Sell(object sender, DragStartedEventArgs e)
        {
            // Same as the buy handler except that "Side" is "2" (sell).
            Thumb t = sender as Thumb;

            decimal old_price;
            old_price = 0;
            decimal.TryParse(t.Tag.ToString(), out old_price);

            System.Windows.DataObject _data = new System.Windows.DataObject();
            _data.SetData("ChangeOrderPrice", old_price);
            _data.SetData("Side", "2"); // sell

            Cursor_self = Cursors.ScrollNS;
            GiveFeedbackEventHandler handler = DragSource_GiveFeedback;
            this.GiveFeedback += handler;
            // DoDragDrop blocks here, so the handler stays attached for the whole drag and is
            // detached once it ends.
            DragDrop.DoDragDrop(this, _data, DragDropEffects.Move);
            this.GiveFeedback -= handler;
        }

        private void Grid_DragOverBuy(object sender, DragEventArgs e)
        {
            // Each row grid's Tag is its QuoteDataViewModel. Entering or moving over a buy cell
            // shows that row's buy price-change marker, and leaving hides it.
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.BuyChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragEnterBuy(object sender, DragEventArgs e)
        {
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.BuyChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragLeaveBuy(object sender, DragEventArgs e)
        {
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.BuyChangeOrderPriceVisibility = Visibility.Collapsed;
        }

        private void Grid_DragOverSell(object sender, DragEventArgs e)
        {
            // The sell-side counterpart of the buy handlers, driving
            // SellChangeOrderPriceVisibility.
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.SellChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragEnterSell(object sender, DragEventArgs e)
        {
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.SellChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragLeaveSell(object sender, DragEventArgs e)
        {
            Grid grid = sender as Grid;
            QuoteDataViewModel quoteModel = grid.Tag as QuoteDataViewModel;

            quoteModel.SellChangeOrderPriceVisibility = Visibility.Collapsed;
        }

        private void intUpDown_mergeTick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // The merge count is clamped to 1..5 before the rebuild, e.g. 0 becomes 1 and 8
                // becomes 5.
                nMergeTick = viewModel.MergeTick;
                nMergeTick = Math.Max(1, nMergeTick);
                nMergeTick = Math.Min(5, nMergeTick);

                MergeTick();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void btn_syncQty_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent without both a trading account and a symbol.
            if (m_tradingAccount == null)
                return;

            if (m_symbolInfoBase == null)
                return;

            // add Symbol to Json
            JArray jarr_view = new JArray();
            // The JSON array starts with one header object holding "GroupAccount" (broker-account)
            // and "Symbol". It is followed by one object per account with "BrokerAccount",
            // "OrderQty" and "Enable", and is serialised without indentation.
            JObject jobj = new JObject();
            jobj.Add("GroupAccount", m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
            jobj.Add("Symbol", m_symbolInfoBase.Symbol);
            jarr_view.Add(jobj);

            foreach (AccountData account in accountDatas)
            {
                jobj = new JObject();
                jobj.Add("BrokerAccount", account.BrokerID + "-" + account.Account);
                jobj.Add("OrderQty", account.OrderQty);
                jobj.Add("Enable", account.Enable);
                jarr_view.Add(jobj);
            }

            string strOrderQty = jarr_view.ToString(Formatting.None, null);


            string[] strs = m_symbolInfoBase.Symbol.Split('.');

            // The key is the first four dot segments of the symbol. If the instrument has a
            // non-empty SetPRIADJ and the fourth segment ends with it, that suffix is cut off. For
            // example, "TC.F.EX.PRODA" with "A" gives "TC.F.EX.PROD", so variants share one entry.
            string strMainKey = strs[0] + "." + strs[1] + "." + strs[2] + "." + strs[3];

            string priadj = Util.GetInstrumentInfo(m_symbolInfoBase.Symbol).SetPRIADJ;
            if (!string.IsNullOrEmpty(priadj) && strs[3].EndsWith(priadj))
                strMainKey = strs[0] + "." + strs[1] + "." + strs[2] + "." + strs[3].Substring(0, strs[3].Length - priadj.Length);

            // The JSON is stored under that key and then broadcast as a
            // "FlashOrderBox_SyncOrderQty" update.
            dict_SyncOrderQtyData[strMainKey] = strOrderQty;

            Func.SendMessage(this, Define.MessageType.Update, strOrderQty, "FlashOrderBox_SyncOrderQty");
        }
        #endregion

        // Spread OrderQty e.g. 1:2:3
        private void StackPanel_MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            // Flips the two arrow paths and the spread quantity-ratio grid, each inverting its own
            // current Visibility.
            if (spreadComb_path1.Visibility == Visibility.Visible)
            {
                spreadComb_path1.Visibility = Visibility.Collapsed;
                spreadComb_path2.Visibility = Visibility.Visible;
            }
            else
            {
                spreadComb_path1.Visibility = Visibility.Visible;
                spreadComb_path2.Visibility = Visibility.Collapsed;
            }

            if (grid_order_qty_setting.Visibility == Visibility.Visible)
            {
                grid_order_qty_setting.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_order_qty_setting.Visibility = Visibility.Visible;
            }
        }

        #region SpreadMode/FlashOrderBoxView_Account.xaml
        private void comboBox_spreadAccount_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void comboBox_spreadAccount_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void comboBox_spreadAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection is forced back to the first item, so this combo always stays on index
            // 0.
            comboBox_spreadAccount.SelectedIndex = 0;
        }
        #endregion

        #region SpreadMode/FlashOrderBoxView_StrategyParam.cs
        // FAW/SpreadMode 启用设置
        private void comboBox_spread_positionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the account combo, the position effect selection is always reset to the
            // first item.
            comboBox_spread_positionEffect.SelectedIndex = 0;
        }
        #endregion

        #endregion
    }
}
