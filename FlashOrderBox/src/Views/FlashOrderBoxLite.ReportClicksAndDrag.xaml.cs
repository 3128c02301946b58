/*
 * Partial-class event handlers and helpers for a price-ladder order widget with quote and position
 * grids. Clicks on a bid or ask row's report cell fill a popup list with the buy or sell execution
 * reports at that price, or at every price merged into that row. Thumb drags start a drag-and-drop
 * carrying a price and side, and the row grids show or hide their change-price marker as the drag
 * enters, moves over or leaves them. Other handlers send close-net and lock-net requests, lock the
 * account selector, merge ticks, resize grid columns and broadcast per-account order quantities.
 * Shared state lives in fields such as the merge dictionaries, the static price and tick-size
 * caches and the lock IDs.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Events;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using System.Windows.Automation;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using static I4Framework.Define;
using Prism.Events;
using FlashOrderBox.DataModels;
using DataGridColumnsView = OrderTicket.Views.DataGridColumnsView;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        #region 方法

        //设置列宽
        private void SetColumnWidth(object state)
        {
            // Declared outside the try so that the dispatcher lambda below can capture the grid.
            DataGrid myDataGrid = null;

            try
            {
                myDataGrid = state as DataGrid;

                // Disposes and clears the timer kept for whichever grid is passed in, so that its
                // field is null again before the resize runs; a grid that is neither of the two
                // only gets the resize.
                if (myDataGrid == dataGrid_position)
                {
                    if (setColumnWidthTimer_position != null)
                    {
                        setColumnWidthTimer_position.Dispose();
                        setColumnWidthTimer_position = null;
                    }
                }
                else if (myDataGrid == dataGrid_quote)
                {
                    if (setColumnWidthTimer_quote != null)
                    {
                        setColumnWidthTimer_quote.Dispose();
                        setColumnWidthTimer_quote = null;
                    }
                }

		        // Column widths are UI properties, so the work is queued on the dispatcher at
		        // ContextIdle and runs after pending layout and input. Its own try/catch is needed
		        // because an exception thrown inside the queued delegate would not reach the outer
		        // catch.
		        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
		        {
                try
                {

                // Every column must be a DataGridTextColumn; any other column type throws in the
                // foreach cast, and the error is logged.
                foreach (DataGridTextColumn col in myDataGrid.Columns)
                {
                    // Auto width lets each column size to its content, so the ActualWidth values
                    // read after UpdateLayout are natural content widths.
                    col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }

                // Forces a layout pass now; without it ActualWidth would still hold the widths
                // from before the Auto reset.
                myDataGrid.UpdateLayout();

                double width_ColumnVisible = 0;
                foreach (DataGridTextColumn col in myDataGrid.Columns)
                {
                    if (col.Visibility == Visibility.Visible)
                    {
                        width_ColumnVisible += col.ActualWidth;
                    }
                }

                // When the content is narrower than the grid, visible columns become star columns
                // weighted by their share of the content width. Example: visible widths 60 and 40
                // sum to 100, giving 0.6* and 0.4*, so a 200-wide grid shows them at 120 and 80.
                if (width_ColumnVisible < myDataGrid.ActualWidth)
                {
                    foreach (DataGridTextColumn col in myDataGrid.Columns)
                    {
                        if (col.Visibility == Visibility.Visible)
                        {
                            col.Width = new DataGridLength((double)col.ActualWidth / (double)width_ColumnVisible, DataGridLengthUnitType.Star);
                        }
                        else
                        {
                            // Hidden columns get a near-zero star weight so they take almost none
                            // of the spare width.
                            col.Width = new DataGridLength(0.00001, DataGridLengthUnitType.Star);
                        }
                    }
                }
                else
                {
                    // When the content is as wide as the grid or wider, columns stay at content
                    // width and the grid scrolls. Visible columns go back to Auto and hidden ones
                    // are set to 0.
                    foreach (DataGridTextColumn col in myDataGrid.Columns)
                    {
                        // The width is set to zero first, so that the Auto assignment below is a
                        // real change and the column is measured again.
                        col.Width = new DataGridLength(0);

                        if (col.Visibility == Visibility.Visible)
                        {
                            col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        }
                        else
                        {
                            col.Width = new DataGridLength(0);
                        }
                    }
                }


                }
                catch
                (Exception ex)
                {
		            commonLogs.Error(this, ex);
                }
		        }));
            }
            catch
            (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        //设置Quote的列可见性
        void SetColumnVisibility_Quote(int idx, bool val)
        {
            try
            {
                // idx must be a valid column index; an out-of-range index throws and is logged
                // before anything is saved.
                dataGrid_quote.Columns[idx].Visibility = val ? Visibility.Visible : Visibility.Collapsed;

                // Builds one flag per column in display order, 1 if visible and 0 if not. Three
                // columns with the middle one hidden are saved as "1,0,1".
                List<int> vectorColumnVisible = new List<int>();
                foreach (DataGridTextColumn column in (dataGrid_quote.Columns))
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        vectorColumnVisible.Add(1);
                    }
                    else
                    {
                        vectorColumnVisible.Add(0);
                    }
                }
                TCoreAPI.Util.WriteString(user_setting_section, "QuoteColumnVisible", string.Join(",", vectorColumnVisible), user_setting_file, "utf-8");

                // Visibility changes alter the available width, so the column widths are
                // recalculated afterwards.
                StartSetColumnWidthTimer(dataGrid_quote);
            }
            catch
            (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion

        #region EventHandler

        //点击 买情报
        void border_ReportBuy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click acts as a toggle: if the report popup is already open, it is only closed
            // and no new list is built.
            if (floatingTipReport.IsOpen)
            {
                floatingTipReport.IsOpen = false;
                return;
            }

            Border border = sender as Border;

            Grid parentGrid = border.Parent as Grid;

            decimal price;
            price = 0;
            // The border's Tag holds the row price; if it does not parse, price stays 0.
            decimal.TryParse(border.Tag.ToString(), out price);

            listBox.Items.Clear();
            // A merged row (tick merge above 1) keys a list of the original prices it covers, and
            // reports from every one of them are gathered. An unmerged price looks up its reports
            // directly.
            if (dict_bid_merge_price.ContainsKey(price))
            {
                foreach (decimal p in dict_bid_merge_price[price])
                {
                    foreach (ExecutionReport report in reportHelper.GetExecutionReportList(p))
                    {
                        // Only buy-side reports are listed for a bid-side click.
                        if (report.Side == (int)OrderSide.Buy)
	                    {
                            ReportListItem reportItem = new ReportListItem(report);

                            listBox.Items.Add(reportItem);
                        }
                    }
                }
            }
            else
            {
                foreach (ExecutionReport report in reportHelper.GetExecutionReportList(price))
                {
                    if (report.Side == (int)OrderSide.Buy)
	                {
                        ReportListItem reportItem = new ReportListItem(report);

                        listBox.Items.Add(reportItem);
	                }
                }
            }
                        
            // The popup opens only when at least one matching report exists, anchored below the
            // row grid and pulled up 20 units.
            if (listBox.Items.Count > 0)
            {
                floatingTipReport.PlacementTarget = parentGrid;
                floatingTipReport.Placement = PlacementMode.Bottom;
                floatingTipReport.VerticalOffset = -20;
                floatingTipReport.IsOpen = true;
            }
        }

        /// <summary>
        /// Mirror of the buy handler: it uses the ask merge dictionary and lists only sell-side
        /// reports.
        /// </summary>
        void border_ReportSell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (floatingTipReport.IsOpen)
            {
                floatingTipReport.IsOpen = false;
                return;
            }

            Border border = sender as Border;
            
            Grid parentGrid = border.Parent as Grid;

            decimal price;
            price = 0;
            decimal.TryParse(border.Tag.ToString(), out price);

            listBox.Items.Clear();
            // A merged ask row expands to all of its original prices; any other price is looked up
            // directly.
            if (dict_ask_merge_price.ContainsKey(price))
            {

                foreach (decimal p in dict_ask_merge_price[price])
                {
                    foreach (ExecutionReport report in reportHelper.GetExecutionReportList(p))
                    {
                        if (report.Side == (int)OrderSide.Sell)
                        {
                            ReportListItem reportItem = new ReportListItem(report);
                            listBox.Items.Add(reportItem);
                        }
                    }
                }
            }
            else
            {
                foreach (ExecutionReport report in reportHelper.GetExecutionReportList(price))
                {
                    if (report.Side == (int)OrderSide.Sell)
                    {
                        ReportListItem reportItem = new ReportListItem(report);
                        listBox.Items.Add(reportItem);
                    }
                }
            }
                        
            // Opens the popup only when there are sell reports, placed the same way as for the buy
            // side.
            if (listBox.Items.Count > 0)
            {
                floatingTipReport.PlacementTarget = parentGrid;
                floatingTipReport.Placement = PlacementMode.Bottom;
                floatingTipReport.VerticalOffset = -20;
                floatingTipReport.IsOpen = true;
            }
        }

        /// <summary>
        /// A click on the buy report text acts as a click on its row.
        /// </summary>
        void text_BuyReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While price changing is enabled, the handler returns without marking the event
            // handled, so the click keeps routing to other handlers.
            if (enableChangePrice)
            {
                return;
            }
            TextBlock textBlock = sender as TextBlock;

            decimal price;
            price = 0;
            decimal.TryParse(textBlock.Tag.ToString(), out price);

            // If the text block's parent is not a Grid, nothing is forwarded, but the event is
            // still marked handled.
            Grid parentGrid = textBlock.Parent as Grid;
            if (parentGrid != null)
            {
                // Forwards the click to the row's grid handler and marks the event handled so the
                // grid's own handler does not fire a second time. The sell handler calls the Ask
                // handler.
                Grid_MouseLeftButtonDown_Bid(parentGrid, null);
            }

            // Setting Handled stops the click from bubbling to the grid, which has just been
            // handled directly.
            e.Handled = true;
        }

        /// <summary>
        /// Sell-side mirror of the buy report text handler.
        /// </summary>
        void text_SellReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (enableChangePrice)
            {
                return;
            }
            TextBlock textBlock = sender as TextBlock;

            decimal price;
            price = 0;
            decimal.TryParse(textBlock.Tag.ToString(), out price);

            Grid parentGrid = textBlock.Parent as Grid;
            if (parentGrid != null)
            {
                // The click is forwarded with a null event argument.
                Grid_MouseLeftButtonDown_Ask(parentGrid, null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// </summary>
        private void myDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            isColumnHeader = false;
            DependencyObject obj = (DependencyObject)e.OriginalSource;
            while (obj != null && !(obj is DataGridCell) && !(obj is System.Windows.Controls.Primitives.DataGridColumnHeader))
                obj = VisualTreeHelper.GetParent(obj);

            // A click outside any cell or header leaves isColumnHeader false and the event
            // untouched.
            if (obj == null) return;

            if (obj is System.Windows.Controls.Primitives.DataGridColumnHeader) isColumnHeader = true;
            // Right-button-up on a cell is swallowed; on a column header it keeps routing, and
            // isColumnHeader is left true.
            if (!isColumnHeader) e.Handled = true;
        }

        private void btn_closeNet_Click(object sender, RoutedEventArgs e)
        {
            // Acts only with a selected account, a non-empty symbol and a non-zero net quantity; a
            // flat position sends nothing.
            if (SelectedAccount!=null && !string.IsNullOrEmpty(Symbol) && (SelectedAccount.SumQty != 0))
            {
                List<string> pasList = new List<string>();
                // For a manual account group, the request names each enabled member account as
                // "BrokerID-Account". If none is enabled, nothing is sent. Other group types pass
                // an empty list.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Manual)
                {
                    foreach (AccountData account in accountDatas)
                    {
                        if (account.Enable)
                        {
                            pasList.Add(account.BrokerID + "-" + account.Account);
                        }
                    }
                    if (pasList.Count == 0)
                    {
                        return;
                    }
                }

                // The selected time-in-force item's Tag holds a short code that is mapped to the
                // enum; a null selection throws here.
                string tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                TimeInForce tf = SwitchTimeInForce(tif);

                // Order tags are sent as compact JSON: {"UserKey3":"FlashOrderBoxLite"}.
                JObject jsonObj = new JObject();
                jsonObj["UserKey3"] = "FlashOrderBoxLite";
                // Closes the net position with a market order. The last argument is passed only to
                // the close call, not to the lock call below.
                TradeAPI.CloseNetPosition(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, OrderType.Market, tf, jsonObj.ToString(Newtonsoft.Json.Formatting.None), pasList, true);
            }
        }

        /// <summary>
        /// Same guards, account list and order tags as the close-net handler, but it calls
        /// LockNetPosition instead.
        /// </summary>
        private void btn_lockNet_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAccount != null && !string.IsNullOrEmpty(Symbol) && (SelectedAccount.SumQty != 0))
            {
                List<string> pasList = new List<string>();
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Manual)
                {
                    foreach (AccountData account in accountDatas)
                    {
                        if (account.Enable)
                        {
                            pasList.Add(account.BrokerID + "-" + account.Account);
                        }
                    }
                    if (pasList.Count == 0)
                    {
                        return;
                    }
                }

                string tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                TimeInForce tf = SwitchTimeInForce(tif);

                JObject jsonObj = new JObject();
                jsonObj["UserKey3"] = "FlashOrderBoxLite";
                TradeAPI.LockNetPosition(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, OrderType.Market, tf, jsonObj.ToString(Newtonsoft.Json.Formatting.None), pasList);
            }
        }

        /// <summary>
        /// Maps a time-in-force code string to the order enum. "IOC" gives ImmediateOrCancel, "ROD"
        /// gives GoodTillClose, and any unlisted string, including null, falls through to Day.
        /// </summary>
        private Puzzle.Predefine.Enum.Services.Order.TimeInForce SwitchTimeInForce(string tif)
        {
            Puzzle.Predefine.Enum.Services.Order.TimeInForce tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.Day;
            switch (tif)
            {
                case "ROD":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GoodTillClose;
                    break;
                case "IOC":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ImmediateOrCancel;
                    break;
                case "FOK":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FillOrKill;
                    break;
                case "GTC":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GoodTillCancel;
                    break;
                case "GTD":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GoodTillDate;
                    break;
                case "OPG":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.AtTheOpeningOrCancel;
                    break;
                case "GIS":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GoodInSession;
                    break;
                case "TFXQ":
                    tf = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OrderDependentOCO;
                    break;
                default:
                    break;
            }
            return tf;
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the header flag and handles the click so it goes no further up the tree.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isColumnHeader = true;
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the account lock. UpdateLockAccountStatus is called before the lock IDs are set,
        /// but it publishes through a ContextIdle dispatcher call, so the published event carries
        /// the IDs set below.
        /// </summary>
        private void grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.LockAccount = !viewModel.LockAccount;
            UpdateLockAccountStatus();

            // The IDs are cleared on every toggle and filled only when locking with an account
            // present, so unlocking publishes empty IDs.
            lock_brokerID = "";
            lock_accountID = "";
            if (viewModel.LockAccount && m_tradingAccount != null)
            {
                lock_brokerID = m_tradingAccount.BrokerId;
                lock_accountID = m_tradingAccount.AccountId;
            }
        }

        /// <summary>
        /// Matches the selector's enabled state and the lock/unlock icons to viewModel.LockAccount,
        /// then queues a lock event for this widget's channel.
        /// </summary>
        public void UpdateLockAccountStatus()
        {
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

            // Deferred to ContextIdle; the values are read when the delegate runs, not when it is
            // queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
            AccountLockEventPlatformArgs accountLockEventPlatformArgs = new AccountLockEventPlatformArgs(this, this.channel);
            accountLockEventPlatformArgs.LockAccount = viewModel.LockAccount;
            accountLockEventPlatformArgs.LockBrokerID = lock_brokerID;
            accountLockEventPlatformArgs.LockAccountID = lock_accountID;
            eventPlatform.Publish(accountLockEventPlatformArgs);
            }));
        }

        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses the column settings window while it is still loaded and refreshes it for
                // the current account. A window that was never created or has been closed is
                // created again.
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
                Window window = Window.GetWindow(this);
                setting_win.Owner = window;
                // ShowDialog is modal, so this handler returns only after the settings window
                // closes.
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)0, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void dataGrid_position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears any selection as soon as one is made, so grid rows never remain selected. The
            // nested SelectionChanged finds the index already -1 and does nothing more.
            dataGrid_position.SelectedIndex = -1;
        }

        private void dataGrid_quote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataGrid_quote.SelectedIndex = -1;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Copies the size of the open position into the quantity box; a short of -3 sets
                // 3. A null SelectedAccount throws, and the error is logged.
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

        private void myDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseInDataGrid = true;
        }

        private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every enable flag is reset first, so a restriction from the previous selection does
            // not carry over.
            viewModel.EnableBuy = true;
            viewModel.EnableSell = true;
            viewModel.EnableBuySTP = true;
            viewModel.EnableSellSTP = true;

            // With no selection, everything stays enabled and no statistics are sent.
            if (combobox_PositionEffect.SelectedIndex == -1)
            {
                return;
            }

            ComboBoxItem item = combobox_PositionEffect.SelectedItem as ComboBoxItem;

            //停損只能多單出場
            if (item.Tag.ToString() == "10")
            {
                viewModel.EnableBuy = false;
                viewModel.EnableBuySTP = false;

                viewModel.Selected_ATM1 = false;
            }
            //停損只能空單出場
            else if(item.Tag.ToString() == "11")
            {
                viewModel.EnableSell = false;
                viewModel.EnableSellSTP = false;

                viewModel.Selected_ATM1 = false;
            }

            // When the second, third or fourth ATM option is selected, both stop sides are turned
            // off whatever the position effect.
            if (viewModel.Selected_ATM2 || viewModel.Selected_ATM3 || viewModel.Selected_ATM4)
            {
                viewModel.EnableBuySTP = false;
                viewModel.EnableSellSTP = false;
            }

            // Each quote row gets a hand cursor on a side that can be ordered and a "no" cursor on
            // a disabled side.
            foreach (var quoteDataViewModel in QuoteDataGridItemsSource)
            {
                if (viewModel.EnableBuy)
                {
                    quoteDataViewModel.Cursor_TypeR = Cursors.Hand;
                }
                else
                {
                    quoteDataViewModel.Cursor_TypeR = Cursors.No;
                }

                if (viewModel.EnableSell)
                {
                    quoteDataViewModel.Cursor_TypeG = Cursors.Hand;
                }
                else
                {
                    quoteDataViewModel.Cursor_TypeG = Cursors.No;
                }
            }

            // Reports the choice as one string, for example "ComboBox_combobox_PositionEffect,10".
            SendStatisticsData("ComboBox_combobox_PositionEffect," + item.Tag?.ToString());
        }
        private void cmbTick_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The merge factor is the selected index plus one: index 0 gives 1 (no merging,
                // white), and index 2 gives 3 (red).
                nMergeTick = cmbTick.SelectedIndex + 1;

                if (nMergeTick == 1)
                {
                    viewModel.MergeTickColor = System.Windows.Media.Brushes.White;
                }
                else
                {
                    viewModel.MergeTickColor = System.Windows.Media.Brushes.Red;
                }

                MergeTick();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)0, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Recentres the ladder on the current trading price, then rebuilds the price list, bid/ask
        /// volumes and grid, in that order, with the new merge factor.
        /// </summary>
        private void MergeTick()
        {
            try
            {
                nCenterPrice = tradingPrice;
                UpdateListPriceUnit(nCenterPrice, Symbol);
                UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                UpdateBidAskGrid();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)0, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found. The
        /// loop stops once retour is set, and a null element or a tree with no ScrollViewer returns
        /// null.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;

            ScrollViewer retour = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return retour;
        }

        /// <summary>
        /// Caches formatted prices in a static dictionary shared by all instances, keyed by
        /// "symbol,price,length", for example "ABC,12345,2". Later calls with the same key skip the
        /// formatter.
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long price, bool no_use, int length)
        {
            string value = "";
            string key = symbol + "," + price.ToString() + "," + length.ToString();
            if (dict_display_price.TryGetValue(key, out value))
            {
                return value;
            }

            // The formatter is always called with true, whatever is passed as the third parameter.
            value = TCoreAPI.Util.ConvertToDisplay2(symbol, price, true, length);
            dict_display_price[key] = value;
            return value;
        }

        /// <summary>
        /// Hides the strategy status panel and stops the timer, so it fires only once per start.
        /// </summary>
        private void Close_status_timer_Tick(object sender, EventArgs e)
        {
            grid_strategy_status.Visibility = Visibility.Collapsed;
            close_status_timer.Stop();
        }

        #endregion

        //获取合约最小价位
        public static decimal GetTickSize(string symbol)
        {
            // Returns 0 when the instrument's tick size is missing, does not parse or is not
            // positive.
            decimal tickSize = 0;

            decimal value;
	        // Static cache shared by all instances; a hit returns without querying instrument
	        // info.
	        if (dict_symbol_ticksize.TryGetValue(symbol, out value))
	        {
                return value;
        }

            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            decimal ts = 0;
            // Only a positive parsed tick size is cached, so a failed lookup is tried again on the
            // next call.
            if (decimal.TryParse(instrumentInfo.TickSize, out ts) && ts > 0)
            {
                tickSize = ts;
	            dict_symbol_ticksize[symbol] = tickSize;
            }

            return tickSize;
        }

        /// <summary>
        /// Updates the menu check, the stored flag "1" or "0" and the enabled state of the two
        /// cursor-in-grid options, then writes the flag to the app-wide property.
        /// </summary>
        private void SetCenterPrice(bool enable)
        {
            viewModel.AutoCenter = enable;
            if (viewModel.AutoCenter)
            {
                item_autoCenterPrice.IsChecked = true;
                FlashOrderBoxLite_AutoCenterPrice = "1";

                // Turning auto-centre on recentres the ladder at once, instead of waiting for the
                // next update.
                ToMidPrice();

                item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = true;
                item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = true;
            }
            else
            {
                item_autoCenterPrice.IsChecked = false;
                FlashOrderBoxLite_AutoCenterPrice = "0";

                item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
                item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
            }

            I4Framework.Func.SetAppCommonProperty("FlashOrderBoxLite_AutoCenterPrice", FlashOrderBoxLite_AutoCenterPrice, false);
        }

        private string CombineSymbol(string strSymbolA, string stSymbolB)
        {
            string ret = "";

            // Returns an empty string if either symbol is empty; null inputs go past this check.
            if (strSymbolA == "" || stSymbolB == "")
            {
                return "";
            }

            I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)5, this, new string[] { string.Format("CombineSymbol() SymbolA:{0}, SymbolB:{1}", strSymbolA, stSymbolB) });

            // Drops the first five characters of A, and from B the first two dot segments plus the
            // third segment and its dot. Example: A "TC.F.ABC.X1" gives "ABC.X1", B
            // "TC.O.ABC.X2.C.100" (third segment "ABC", 6+3=9) gives "X2.C.100", and the result is
            // "TC.O2.ABC.X1^X2.C.100".
            strSymbolA = strSymbolA.Substring(5);
            stSymbolB = stSymbolB.Substring(6 + (stSymbolB.Split('.')[2]).Length);

            ret = string.Format("TC.O2.{0}^{1}", strSymbolA, stSymbolB);

            I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)5, this, new string[] { string.Format("CombineSymbol() result:{0}", ret) });

            return ret;
        }

        /// <summary>
        /// Drains the concurrent report queue until TryDequeue finds it empty.
        /// </summary>
        public void DequeueReport()
        {
            while (true)
            {
                ExecutionReport executionReport;
                bool result = executionReportQueue.TryDequeue(out executionReport);
                if (!result)
                {
                    break;
                }

                // Each report has its own try, so a failing report is logged and the rest are
                // still processed. The grid and cancel button are refreshed after every report.
                try
                {
                    HandlerReport(executionReport);
                    UpdateBidAskGrid();
                    UpdateCancelButton();
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)0, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// During a drag, shows Cursor_self while the effect is Move and an arrow otherwise.
        /// UseDefaultCursors is turned off so the system cursor does not replace it.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Cursor cursor;
                if (e.Effects == DragDropEffects.Move)
                    cursor = Cursor_self;
                else
                    cursor = Cursors.Arrow;
                Mouse.SetCursor(cursor);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus)0, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void DragThumb_DragStarted_Buy(object sender, DragStartedEventArgs e)
        {
            Thumb thumb = sender as Thumb;

            decimal price;
            price = 0;
            // The thumb's Tag holds the order price; if it does not parse, 0 is sent.
            decimal.TryParse(thumb.Tag.ToString(), out price);

            // The drag data carries the price under "ChangeOrderPrice" and the side code "1" under
            // "Side"; the sell thumb sends "2".
            var data = new DataObject();
            data.SetData("ChangeOrderPrice", price);
            data.SetData("Side", "1");

            Cursor_self = Cursors.ScrollNS;
            GiveFeedbackEventHandler handler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
            this.GiveFeedback += handler;
            // DoDragDrop blocks until the drop ends, so the feedback handler is attached only for
            // the duration of this drag and then removed.
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            this.GiveFeedback -= handler;
        }

        /// <summary>
        /// Sell-side twin of the buy drag start; only the side code differs.
        /// </summary>
        private void DragThumb_DragStarted_Sell(object sender, DragStartedEventArgs e)
        {
            Thumb thumb = sender as Thumb;

            decimal price;
            price = 0;
            decimal.TryParse(thumb.Tag.ToString(), out price);

            var data = new DataObject();
            data.SetData("ChangeOrderPrice", price);
            data.SetData("Side", "2");

            Cursor_self = Cursors.ScrollNS;
            GiveFeedbackEventHandler handler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
            this.GiveFeedback += handler;
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            this.GiveFeedback -= handler;
        }

        /// <summary>
        /// Each drag handler needs the row grid's Tag to be a QuoteDataViewModel, otherwise it
        /// throws. Enter and over show the buy change-price marker, and leave hides it.
        /// </summary>
        private void Grid_DragOverBuy(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).BuyChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragEnterBuy(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).BuyChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragLeaveBuy(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).BuyChangeOrderPriceVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sell-side marker handlers, the same as the buy ones but for
        /// SellChangeOrderPriceVisibility.
        /// </summary>
        private void Grid_DragOverSell(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).SellChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragEnterSell(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).SellChangeOrderPriceVisibility = Visibility.Visible;
        }

        private void Grid_DragLeaveSell(object sender, DragEventArgs e)
        {
            ((sender as Grid).Tag as QuoteDataViewModel).SellChangeOrderPriceVisibility = Visibility.Collapsed;
        }
        
        private void btn_syncQty_Click(object sender, RoutedEventArgs e)
        {
            // Needs both an account and a symbol; otherwise nothing is sent.
            if (m_tradingAccount == null) return;
            if (m_symbolInfoBase == null) return;

            // The payload is a JSON array: first the group entry with "GroupAccount" and "Symbol",
            // then one entry per account with "BrokerAccount", "OrderQty" and "Enable".
            JArray jsonArray = new JArray();

            JObject groupEntry = new JObject();
            groupEntry["GroupAccount"] = m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId;
            groupEntry["Symbol"] = m_symbolInfoBase.Symbol;
            jsonArray.Add(groupEntry);

            JObject jsonObject;
            foreach (AccountData account in accountDatas)
            {
                jsonObject = new JObject();
                jsonObject["BrokerAccount"] = account.BrokerID + "-" + account.Account;
                jsonObject["OrderQty"] = account.OrderQty;
                jsonObject["Enable"] = account.Enable;
                jsonArray.Add(jsonObject);
            }

            string jsonStr = jsonArray.ToString(Newtonsoft.Json.Formatting.None);

            // The key keeps only the first four dot segments of the symbol, so the symbol must
            // have at least four. Example: "A.B.C.D1.E" gives "A.B.C.D1".
            string[] splitSymbol = m_symbolInfoBase.Symbol.Split('.');
            string symbolNoSPNAME = splitSymbol[0] + "." + splitSymbol[1] + "." + splitSymbol[2] + "." + splitSymbol[3];

            string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(m_symbolInfoBase.Symbol).SetPRIADJ;
            if(!string.IsNullOrEmpty(SetPRIADJ))
            {
                // If the fourth segment ends with the instrument's SetPRIADJ suffix, the suffix is
                // removed. With suffix "X", "A.B.C.D1X.E" gives "A.B.C.D1".
                if (splitSymbol[3].EndsWith(SetPRIADJ))
                {
                    symbolNoSPNAME = splitSymbol[0] + "." + splitSymbol[1] + "." + splitSymbol[2] + "." + splitSymbol[3].Substring(0, splitSymbol[3].Length - SetPRIADJ.Length);
                }
            }

            // The payload is stored under the stripped symbol, replacing any earlier payload for
            // it, and is then sent as a common message.
            dict_SyncOrderQtyData[symbolNoSPNAME] = jsonStr;
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Common, jsonStr, "FlashOrderBoxLite_SyncOrderQty");
        }
    }
}
