/*
 * Handles the interactive parts of the flash order view: button hover styles, digit-only quantity
 * entry, arrow buttons that scroll the position and quote grids sideways, a delayed refit of grid
 * column widths, the merge-tick popup, the market time-in-force menus and the ATM strategy panels.
 * Column visibility changes and scroll viewer resizes both feed StartSetColumnWidthTimer, which
 * hands off to SetColumnWidth on a timer thread and then back to the dispatcher. ConvertFromHOT
 * and ConvertToHOT share the IsHOT field, so ConvertFromHOT must run first for a symbol before
 * ConvertToHOT can restore its marker. The quote grid's scroll viewer is found lazily and cached
 * in scrollViewer_quote, and the position grid's viewer is used directly.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using I4Framework;
using static I4Framework.Define;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using Brush = System.Windows.Media.Brush;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using System.Diagnostics.CodeAnalysis;

namespace FlashOrderBox.Views
{
  /// <summary>
  /// FlashOrderBoxView.xaml 的互動邏輯
  /// </summary>
  public partial class FlashOrderBoxView : Puzzle.Predefine.Domains.SimpleSymbolWidget
  {
    #region 按鈕點選

    /// <summary>
    /// Picks the hover style from the button's Tag: "Buy" gets BuyButton and "Sell" gets
    /// SellButton, while any other tag keeps its current style. The leave handler below always
    /// restores BlackButton, whatever the tag.
    /// </summary>
    private void btn_MouseEnter(object sender, MouseEventArgs e)
    {
      var v = sender as Button;
      if (v.Tag.ToString() == "Buy")
        v.Style = Func.GetResource("BuyButton", null) as Style;
      else if (v.Tag.ToString() == "Sell")
        v.Style = Func.GetResource("SellButton", null) as Style;
    }

    private void btn_MouseLeave(object sender, MouseEventArgs e)
    {
      var v = sender as Button;
      v.Style = Func.GetResource("BlackButton", null) as Style;
    }

    /// <summary>
    /// Setting Handled to true blocks the typed text, so a minus sign or decimal point is rejected;
    /// for example "12" is accepted, while "-1" and "1.5" are blocked.
    /// </summary>
    private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !IsTextAllowed_PosInt(e.Text);
    }

    /// <summary>
    /// The pattern matches any run of non-digit characters, so text is allowed only when no such
    /// run exists; an empty string therefore also counts as allowed.
    /// </summary>
    private static bool IsTextAllowed_PosInt(string text)
    {
      var regex = new Regex("[^0-9]+"); //regex that matches disallowed text      
      return !regex.IsMatch(text);
    }

    #endregion

    #region dataGrid_position橫向捲軸

    /// <summary>
    /// Works out which arrow buttons to show from the scroll viewer's geometry. Both arrows hide
    /// when the grid is collapsed or the content fits. At offset 0 only the right arrow shows, and
    /// when offset plus viewport exactly equals the extent only the left arrow shows; anywhere in
    /// between, both show.
    /// </summary>
    private void UpdatePositionScrollButton()
    {
      try
      {
        if(dataGrid_position.Visibility == Visibility.Collapsed)
        {
          btn_position_left.Visibility = Visibility.Collapsed;
          btn_position_right.Visibility = Visibility.Collapsed;
          return;
        }

        // Both widths are truncated to int before comparing, so content slightly wider than the
        // viewport still counts as fitting; for example, an extent of 300.6 and a viewport of
        // 300.2 both become 300.
        if((int)scrollViewer_position.ViewportWidth >= (int)scrollViewer_position.ExtentWidth)
        {
          btn_position_left.Visibility = Visibility.Collapsed;
          btn_position_right.Visibility = Visibility.Collapsed;
          return;
        }

        if((scrollViewer_position.HorizontalOffset).Equals(0))
        {
          btn_position_left.Visibility = Visibility.Collapsed;
          btn_position_right.Visibility = Visibility.Visible;
        }
        else if((scrollViewer_position.HorizontalOffset + scrollViewer_position.ViewportWidth).Equals(scrollViewer_position.ExtentWidth))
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
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }

    private void scrollViewer_position_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      UpdatePositionScrollButton();
    }

    /// <summary>
    /// A resize refreshes the arrows and also restarts the delayed column refit, so a continuous
    /// drag-resize produces a single width pass one second after it stops.
    /// </summary>
    private void scrollViewer_position_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdatePositionScrollButton();
      StartSetColumnWidthTimer(dataGrid_position);
    }

    /// <summary>
    /// Moves the content by change_offset from its current horizontal offset; the right-arrow
    /// handler below does the same in the other direction.
    /// </summary>
    private void btn_position_left_Click(object sender, RoutedEventArgs e)
    {
      scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset - change_offset);
    }

    private void btn_position_right_Click(object sender, RoutedEventArgs e)
    {
      scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset + change_offset);
    }

    #endregion

    #region dataGrid_quote橫向捲軸

    /// <summary>
    /// Follows the same rules as UpdatePositionScrollButton. The quote grid's scroll viewer has to
    /// be looked up inside dataGrid_quote, and while that lookup fails (for example, before the
    /// grid's template exists) both arrows stay hidden.
    /// </summary>
    private void UpdateQuoteScrollButton()
    {
      try
      {
        if(dataGrid_quote.Visibility == Visibility.Collapsed)
        {
          btn_quote_left.Visibility = Visibility.Collapsed;
          btn_quote_right.Visibility = Visibility.Collapsed;
          return;
        }

        // The lookup result is cached, and the scroll and size handlers are attached only while
        // the field is still null, so repeated calls never subscribe twice.
        if(scrollViewer_quote == null)
        {
          scrollViewer_quote = GetScrollViewer(dataGrid_quote);
          if(scrollViewer_quote != null)
          {
            scrollViewer_quote.ScrollChanged += scrollViewer_quote_ScrollChanged;
            scrollViewer_quote.SizeChanged += scrollViewer_quote_SizeChanged;
          }
        }

        if(scrollViewer_quote == null)
        {
          btn_quote_left.Visibility = Visibility.Collapsed;
          btn_quote_right.Visibility = Visibility.Collapsed;
          return;
        }

        if((int)scrollViewer_quote.ViewportWidth >= (int)scrollViewer_quote.ExtentWidth)
        {
          btn_quote_left.Visibility = Visibility.Collapsed;
          btn_quote_right.Visibility = Visibility.Collapsed;
          return;
        }

        if((scrollViewer_quote.HorizontalOffset).Equals(0))
        {
          btn_quote_left.Visibility = Visibility.Collapsed;
          btn_quote_right.Visibility = Visibility.Visible;
        }
        else if((scrollViewer_quote.HorizontalOffset + scrollViewer_quote.ViewportWidth).Equals(scrollViewer_quote.ExtentWidth))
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
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }

    private void scrollViewer_quote_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      UpdateQuoteScrollButton();
    }

    private void scrollViewer_quote_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateQuoteScrollButton();
      StartSetColumnWidthTimer(dataGrid_quote);
    }

    /// <summary>
    /// Uses the cached scrollViewer_quote; the quote arrows are shown only after
    /// UpdateQuoteScrollButton has found it.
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
    /// Copies the absolute summed quantity into the number setter, so a net position of -3 sets the
    /// quantity to 3. A sum of 0 leaves the current number untouched.
    /// </summary>
    private void border_SumQty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if(SelectedAccount.SumQty != 0)
        {
          viewModel.NumberSetterControlViewModel.CurrentNumber = Math.Abs(SelectedAccount.SumQty);
        }
      }
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }

    /// <summary>
    /// Replaces a hot-month marker with the concrete contract from the instrument info and records
    /// which marker it found in IsHOT: 1 for "HOT", 2 for "HOT2". The marker counts only as the
    /// fifth dot-separated segment; for example, "A.B.C.D.HOT" splits into five parts with
    /// arrSplit[4] equal to "HOT", so HotMonth is returned. Any other symbol comes back unchanged.
    /// </summary>
    private string ConvertFromHOT(string strSymbol)
    {
      string strConvert = strSymbol;
      // Reset first, so a symbol without a marker clears the flag left by an earlier call.
      IsHOT = 0;
      if(!strSymbol.Contains("HOT"))
        return strConvert;

      string[] arrSplit = strSymbol.Split('.');

      if(arrSplit.Length > 4)
      {
        if(arrSplit[4] == "HOT")
        {
          IsHOT = 1;
          strConvert = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth;
        }
        else if(arrSplit[4] == "HOT2")
        {
          IsHOT = 2;
          strConvert = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth2;
        }
      }
      return strConvert;
    }

    /// <summary>
    /// Reverses ConvertFromHOT using the IsHOT value it stored. The text of the fifth segment, with
    /// its leading dot, is replaced by ".HOT" or ".HOT2"; for example, with IsHOT 1, "A.B.C.D.X1"
    /// becomes "A.B.C.D.HOT". Replace acts on every occurrence of that dotted text in the string.
    /// </summary>
    private string ConvertToHOT(string strSymbol)
    {
      string strConvert = strSymbol;
      if(IsHOT > 0)
      {
        string[] arrSplit = strConvert.Split('.');

        if(arrSplit.Length > 4)
        {
          string strTEMP = arrSplit[4];
          if(IsHOT == 1)
          {
            strConvert = strConvert.Replace("." + strTEMP, ".HOT");
          }
          else if(IsHOT == 2)
          {
            strConvert = strConvert.Replace("." + strTEMP, ".HOT2");
          }
        }
      }
      return strConvert;

    }

    #region 合併跳動點
    /// <summary>
    /// Right and left clicks share the same toggle. If the popup is closed, it opens below the
    /// clicked border, 30 to the left and 3 down; if it is open, it closes. Handled keeps the click
    /// from reaching parent elements, and every click, opening or closing, is counted.
    /// </summary>
    private void image_tick_merge_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if(!floatingTipMergeTick.IsOpen)
        {
          var target = sender as Border;
          floatingTipMergeTick.Placement = PlacementMode.Bottom;
          floatingTipMergeTick.PlacementTarget = target;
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
      catch(Exception s) { Func.SystemLogger(LogStatus.Error, this, s.Message + Environment.NewLine + s.StackTrace); }
    }
    private void image_tick_merge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if(!floatingTipMergeTick.IsOpen)
        {
          var target = sender as Border;
          floatingTipMergeTick.Placement = PlacementMode.Bottom;
          floatingTipMergeTick.PlacementTarget = target;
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
      catch(Exception s) { Func.SystemLogger(LogStatus.Error, this, s.Message + Environment.NewLine + s.StackTrace); }
    }
    /// <summary>
    /// Syncs the combo box to nMergeTick without raising cmbTick_SelectionChanged, because the
    /// handler is detached while SelectedIndex is set. The index is nMergeTick - 1, so a merge of 3
    /// selects the third item, and 0 or a negative value selects the first.
    /// </summary>
    private void FloatingTipMergeTick_Opened(object sender, EventArgs e)
    {
      try
      {
        cmbTick.SelectionChanged -= cmbTick_SelectionChanged;
        if(nMergeTick > 0)
          cmbTick.SelectedIndex = nMergeTick - 1;
        else
          cmbTick.SelectedIndex = 0;
        cmbTick.SelectionChanged += cmbTick_SelectionChanged;
      }
      catch(Exception s) { Func.SystemLogger(LogStatus.Error, this, s.Message + Environment.NewLine + s.StackTrace); }

    }
    /// <summary>
    /// Closes the popup once the pointer has stayed away for the timer's interval, then stops the
    /// timer so it fires only once per departure.
    /// </summary>
    private void Close_timer_Tick(object sender, EventArgs e)
    {
      floatingTipMergeTick.IsOpen = false;
      close_timer.Stop();
    }
    /// <summary>
    /// Restarting, rather than only starting, makes the countdown begin at the latest departure.
    /// MouseMove over the popup stops the countdown, so the popup stays open while it is being
    /// used.
    /// </summary>
    private void floatingTipMergeTick_MouseLeave(object sender, MouseEventArgs e)
    {
      close_timer.Stop();
      close_timer.Start();
    }

    private void floatingTipMergeTick_Closed(object sender, EventArgs e)
    {
    }

    private void image_tick_merge_MouseLeave(object sender, MouseEventArgs e)
    {
      close_timer.Stop();
      close_timer.Start();
    }

    private void floatingTipMergeTick_MouseMove(object sender, MouseEventArgs e)
    {
      close_timer.Stop();
    }

    private void floatingTipMergeTick_LostMouseCapture(object sender, MouseEventArgs e)
    {
    }

    #endregion

    #region 市價送單 TIF

    /// <summary>
    /// Rebuilds the buy and sell market menus with IOC, ROD and FOK items. Each item's Tag is
    /// matched against the names listed in dict_orderTypeMatrix["MARKET"]. The work is queued on
    /// the dispatcher at ContextIdle, so it runs on the UI thread after pending higher-priority
    /// work.
    /// </summary>
    private void GetMarketTIF()
    {
      this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
      {
        menu_buy_market.Items.Clear();
        System.Windows.Controls.MenuItem buyIocItem = new System.Windows.Controls.MenuItem();
        buyIocItem.FontSize = 13;
        buyIocItem.IsCheckable = true;
        buyIocItem.Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString();
        buyIocItem.Tag = "IOC";
        buyIocItem.Click += Item_tif_Click;
        menu_buy_market.Items.Add(buyIocItem);

        System.Windows.Controls.MenuItem buyRodItem = new System.Windows.Controls.MenuItem();
        buyRodItem.FontSize = 13;
        buyRodItem.IsCheckable = true;
        buyRodItem.Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString();
        buyRodItem.Tag = "ROD";
        buyRodItem.Click += Item_tif_Click;
        menu_buy_market.Items.Add(buyRodItem);

        System.Windows.Controls.MenuItem buyFokItem = new System.Windows.Controls.MenuItem();
        buyFokItem.FontSize = 13;
        buyFokItem.IsCheckable = true;
        buyFokItem.Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString();
        buyFokItem.Tag = "FOK";
        buyFokItem.Click += Item_tif_Click;
        menu_buy_market.Items.Add(buyFokItem);

        menu_sell_market.Items.Clear();
        System.Windows.Controls.MenuItem sellIocItem = new System.Windows.Controls.MenuItem();
        sellIocItem.FontSize = 13;
        sellIocItem.IsCheckable = true;
        sellIocItem.Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString();
        sellIocItem.Tag = "IOC";
        sellIocItem.Click += Item_tif_Click;
        menu_sell_market.Items.Add(sellIocItem);

        System.Windows.Controls.MenuItem sellRodItem = new System.Windows.Controls.MenuItem();
        sellRodItem.FontSize = 13;
        sellRodItem.IsCheckable = true;
        sellRodItem.Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString();
        sellRodItem.Tag = "ROD";
        sellRodItem.Click += Item_tif_Click;
        menu_sell_market.Items.Add(sellRodItem);

        System.Windows.Controls.MenuItem sellFokItem = new System.Windows.Controls.MenuItem();
        sellFokItem.FontSize = 13;
        sellFokItem.IsCheckable = true;
        sellFokItem.Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString();
        sellFokItem.Tag = "FOK";
        sellFokItem.Click += Item_tif_Click;
        menu_sell_market.Items.Add(sellFokItem);

        // Only the tags listed under MARKET stay visible, and then the first visible item in IOC,
        // ROD, FOK order is checked; for example, a list of ROD and FOK checks ROD. Without a
        // MARKET entry, all three items stay visible and none is checked.
        if(dict_orderTypeMatrix.ContainsKey("MARKET"))
        {
          foreach(var menu in menu_buy_market.Items)
          {
            var menuItem = menu as MenuItem;
            menuItem.IsChecked = false;
            if(dict_orderTypeMatrix["MARKET"].Contains(menuItem.Tag.ToString()))
              menuItem.Visibility = Visibility.Visible;
            else
              menuItem.Visibility = Visibility.Collapsed;
          }

          foreach(var menu in menu_sell_market.Items)
          {
            var menuItem = menu as MenuItem;
            menuItem.IsChecked = false;
            if(dict_orderTypeMatrix["MARKET"].Contains(menuItem.Tag.ToString()))
              menuItem.Visibility = Visibility.Visible;
            else
              menuItem.Visibility = Visibility.Collapsed;
          }

          foreach(var menu in menu_buy_market.Items)
          {
            var menuItem = menu as MenuItem;
            if(menuItem.Visibility == Visibility.Visible)
            {
              menuItem.IsChecked = true;
              break;
            }
          }

          foreach(var menu in menu_sell_market.Items)
          {
            var menuItem = menu as MenuItem;
            if(menuItem.Visibility == Visibility.Visible)
            {
              menuItem.IsChecked = true;
              break;
            }
          }
        }
      }));
    }

    /// <summary>
    /// Makes the items in one menu a single choice: the clicked item ends up checked and every
    /// sibling in its ContextMenu is cleared. Setting IsChecked here keeps the clicked item checked
    /// even if it was already checked.
    /// </summary>
    private void Item_tif_Click(object sender, RoutedEventArgs e)
    {
      var item = (System.Windows.Controls.MenuItem)sender;
      item.IsChecked = true;

      foreach(var menuItem in ((System.Windows.Controls.ContextMenu)item.Parent).Items)
      {
        if(item != menuItem)
          ((System.Windows.Controls.MenuItem)menuItem).IsChecked = false;
      }
    }

    /// <summary>
    /// The menu is attached on the first click; after that, each click flips it between open and
    /// closed.
    /// </summary>
    private void btn_BuyMarketTIF_Click(object sender, RoutedEventArgs e)
    {
      if(btn_BuyMarketTIF.ContextMenu == null)
      {
        btn_BuyMarketTIF.ContextMenu = menu_buy_market;
      }

      btn_BuyMarketTIF.ContextMenu.IsOpen = !btn_BuyMarketTIF.ContextMenu.IsOpen;
    }

    private void btn_SellMarketTIF_Click(object sender, RoutedEventArgs e)
    {
      if(btn_SellMarketTIF.ContextMenu == null)
      {
        btn_SellMarketTIF.ContextMenu = menu_sell_market;
      }

      btn_SellMarketTIF.ContextMenu.IsOpen = !btn_SellMarketTIF.ContextMenu.IsOpen;
    }
    #endregion
    /// <summary>
    /// Tag holds the column index as text, and the item's IsChecked state at click time becomes
    /// that column's visibility.
    /// </summary>
    private void MenuItem_Click_Position(object sender, RoutedEventArgs e)
    {
      var menu = sender as System.Windows.Controls.MenuItem;
      int nIndex = int.Parse(menu.Tag.ToString());
      SetColumnVisibility_Posotion(nIndex, menu.IsChecked);
    }

    private void MenuItem_Click_Quote(object sender, RoutedEventArgs e)
    {
      var menu = sender as System.Windows.Controls.MenuItem;
      int nIndex = int.Parse(menu.Tag.ToString());
      SetColumnVisibility_Quote(nIndex, menu.IsChecked);
    }

    #region position欄位顯示

    /// <summary>
    /// Applies one column's visibility, then saves every column's state as comma-joined 1/0 flags
    /// in column order under PositionColumnVisible; for example, three columns with the second
    /// hidden store "1,0,1". Finally it schedules a width refit.
    /// </summary>
    private void SetColumnVisibility_Posotion(int idx, bool val)
    {
      try
      {
        dataGrid_position.Columns[idx].Visibility = val ? Visibility.Visible : Visibility.Collapsed;

        var listValue = new List<int>();
        foreach(var col in dataGrid_position.Columns)
        {
          if(((DataGridTextColumn)col).Visibility == Visibility.Visible)
          {
            listValue.Add(1);
          }
          else
          {
            listValue.Add(0);
          }
        }
        TCoreAPI.Util.WriteString(user_setting_section, "PositionColumnVisible", string.Join(",", listValue), user_setting_file, "utf-8");
        StartSetColumnWidthTimer(dataGrid_position);
      }
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }

    /// <summary>
    /// Delays the refit with one one-shot timer per grid: due in 1000 ms with period 0, so it never
    /// repeats. A call while a timer already exists pushes it back to 1000 ms, so a burst of calls
    /// ends in a single SetColumnWidth one second after the last call. Grids other than these two
    /// are ignored.
    /// </summary>
    private void StartSetColumnWidthTimer(DataGrid dataGrid)
    {
      try
      {
        if(dataGrid == dataGrid_position)
        {
          if(setColumnWidthTimer_position == null)
          {
            setColumnWidthTimer_position = new System.Threading.Timer(SetColumnWidth, dataGrid, 1000, 0);
          }
          else
          {
            setColumnWidthTimer_position.Change(1000, 0);
          }
        }
        else if(dataGrid == dataGrid_quote)
        {
          if(setColumnWidthTimer_quote == null)
          {
            setColumnWidthTimer_quote = new System.Threading.Timer(SetColumnWidth, dataGrid, 1000, 0);
          }
          else
          {
            setColumnWidthTimer_quote.Change(1000, 0);
          }
        }
      }
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }

    /// <summary>
    /// Runs on a timer thread. It disposes and clears this grid's timer, so the next
    /// StartSetColumnWidthTimer creates a fresh one, then queues the column work on the dispatcher,
    /// because columns must be changed on the UI thread.
    /// </summary>
    private void SetColumnWidth(object state)
    {
      DataGrid dataGrid = null;
      try
      {
        dataGrid = state as DataGrid;
        if(dataGrid == dataGrid_position)
        {
          if(setColumnWidthTimer_position != null)
          {
            setColumnWidthTimer_position.Dispose();
            setColumnWidthTimer_position = null;
          }
        }
        else if(dataGrid == dataGrid_quote)
        {
          if(setColumnWidthTimer_quote != null)
          {
            setColumnWidthTimer_quote.Dispose();
            setColumnWidthTimer_quote = null;
          }
        }
        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
        {
          try
          {
            // Setting every column to Auto and forcing a layout pass makes ActualWidth reflect the
            // content before the visible widths are summed.
            foreach(var col in dataGrid.Columns)
            {
              ((DataGridTextColumn)col).Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
            dataGrid.UpdateLayout();

            //確認column總寬度不會超過dataGrid
            double totalWidth = 0;
            foreach(DataGridTextColumn col in dataGrid.Columns)
            {
              if(col.Visibility == Visibility.Visible)
                totalWidth += col.ActualWidth;
            }
            // When the visible columns need less than the grid's width, each gets a star share in
            // proportion to its content; for example, widths 50 and 150 in a 400-wide grid become
            // 0.25* and 0.75*, or 100 and 300. With no visible column the total is 0, and only the
            // hidden branch runs.
            if(totalWidth < dataGrid.ActualWidth)
            {
              foreach(DataGridTextColumn col in dataGrid.Columns)
              {
                if(col.Visibility == Visibility.Visible)
                  col.Width = new DataGridLength(col.ActualWidth / totalWidth, DataGridLengthUnitType.Star);
                else
                  col.Width = new DataGridLength(0.00001, DataGridLengthUnitType.Star);
              }
            }
            else
            {
              // The content is wider than the grid, so visible columns return to content width and
              // the grid scrolls sideways, which lets the arrow buttons appear.
              foreach(var col in dataGrid.Columns)
              {
                //重置，再設定為Auto
                col.Width = new DataGridLength(0);
                if(col.Visibility == Visibility.Visible)
                  col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                else
                  col.Width = new DataGridLength(0);
              }
            }
          }
          catch(Exception ex)
          {
            commonLogs.Error(this, ex);
          }
        }));
      }
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }
    #endregion

    #region quote欄位顯示
    /// <summary>
    /// Same as SetColumnVisibility_Posotion for the quote grid, saved under QuoteColumnVisible.
    /// </summary>
    private void SetColumnVisibility_Quote(int idx, bool val)
    {
      try
      {
        dataGrid_quote.Columns[idx].Visibility = val ? Visibility.Visible : Visibility.Collapsed;

        var listValue = new List<int>();
        foreach(var col in dataGrid_quote.Columns)
        {
          if(((DataGridTextColumn)col).Visibility == Visibility.Visible)
          {
            listValue.Add(1);
          }
          else
          {
            listValue.Add(0);
          }
        }
        TCoreAPI.Util.WriteString(user_setting_section, "QuoteColumnVisible", string.Join(",", listValue), user_setting_file, "utf-8");
        StartSetColumnWidthTimer(dataGrid_quote);
      }
      catch(Exception ex)
      {
        commonLogs.Error(this, ex);
      }
    }
    #endregion

    /// <summary>
    /// Checking a toggle unchecks its siblings in grid_atm_strategy; unchecking one leaves none
    /// checked. The settings panel for the first of tBtn_atm1 to tBtn_atm4 that is checked is
    /// shown, or all four panels hide when none is checked.
    /// </summary>
    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
      var btn = sender as ToggleButton;

      if(btn.IsChecked == true)
      {
        foreach(var btnBase in grid_atm_strategy.Children)
        {
          var button = btnBase as ToggleButton;
          if(button != null && button != btn)
            button.IsChecked = false;
        }


      }

      if(tBtn_atm1.IsChecked == true)
      {
        grid_atm_strategy_setting1.Visibility = Visibility.Visible;
        grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
      }
      else if(tBtn_atm2.IsChecked == true)
      {
        grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting2.Visibility = Visibility.Visible;
        grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
      }
      else if(tBtn_atm3.IsChecked == true)
      {
        grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting3.Visibility = Visibility.Visible;
        grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
      }
      else if(tBtn_atm4.IsChecked == true)
      {
        grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting4.Visibility = Visibility.Visible;
      }
      else
      {
        grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
        grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
      }
    }


    /// <summary>
    /// Tag "1" sets atm1 to 1 and collapses the third row of settings panel 1 to height 0. Any
    /// other tag sets atm1 to 2 and restores that row to Auto height.
    /// </summary>
    private void RadioButton_Click(object sender, RoutedEventArgs e)
    {
      var btn = sender as RadioButton;

      if(btn.Tag.ToString() == "1")
      {      
        atm1 = 1;
        grid_atm_strategy_setting1.RowDefinitions[2].Height = new GridLength(0);
      }
      else
      {      
        atm1 = 2;
        grid_atm_strategy_setting1.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
      }
    }
  }
}
