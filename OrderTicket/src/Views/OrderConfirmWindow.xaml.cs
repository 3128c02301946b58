/*
 * A modal confirmation dialog shows an order's account, contract, side, open/close, prices and
 * quantity, and reports the user's choice through DialogResult: OK sets true, while Cancel, Escape
 * and the template close button set false. The constructor ties the dialog to the order ticket's
 * window, applies the dark style when needed and hooks the templated close button and title bar. A
 * checkbox stores whether the dialog should appear next time, broadcasts a layout refresh, then
 * reads the setting back to sync the parent's menu check.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace OrderTicket.Views
{
  public partial class OrderConfirmWindow : Window
  {
    OrderTicketView parent;

    public OrderConfirmWindow(Puzzle.Predefine.Domains.Services.Order.TradingAccount account, string symbol, string buySell, string openClose, string price, string stopPrice, string touchPrice, int qty,OrderTicketView _orderTicketView)
    {
      InitializeComponent();

      parent = _orderTicketView;
      // Owning the dialog to the window that hosts the ticket view keeps it tied to that window.
      Window window = GetWindow(_orderTicketView);
      Owner = window;
      this.Icon = Application.Current.MainWindow.Icon;

      // Called here so the template handlers attach; GetTemplateChild yields null for parts the
      // template lacks, which the null checks skip.
      OnApplyTemplate();

      // Only the exact theme value "Dark" swaps in the BlackWindow style; any other value keeps
      // the default look.
      if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
      {
        this.Style = Func.GetResource("BlackWindow", null) as Style;
      }

      // 更新資料
      textBlock_account.Text = account.AccountId;
      textBlock_contract.Text = Util.GetSymbolName(symbol);
      textBlock_buySell.Text = buySell;
      textBlock_openClose.Text = openClose;
      textBlock_price.Text = price;
      textBlock_stopPrice.Text = stopPrice;
      textBlock_touchPrice.Text = touchPrice;
      textBlock_qty.Text = qty.ToString();

      this.btn_ok.Click += Btn_ok_Click;
      this.btn_cancel.Click += Btn_cancel_Click;
      this.Loaded += OrderConfirmWindow_Loaded;
      this.KeyDown += OrderConfirmWindow_KeyDown;
    }

    private void OrderConfirmWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        // Setting DialogResult closes a window opened with ShowDialog and returns this value to
        // the caller.
        this.DialogResult = false;
      }
    }

    private void OrderConfirmWindow_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Btn_cancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false; ;
    }

    private void Btn_ok_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }

    /// <summary>
    /// 實現template來關閉視窗、移動視窗
    /// </summary>
    public override void OnApplyTemplate()
    {
      Button _close = this.GetTemplateChild("PART_Close") as Button;
      if (_close != null)
        _close.Click += this.btn_close_Click;

      Border _titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
      if (_titlebar != null)
        _titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
    }

    private void btn_close_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
    }

    private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      try
      {
        // DragMove throws if the left button is no longer pressed, so the error is logged instead
        // of escaping the handler.
        this.DragMove();
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.Exception, this,
            new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
      if (parent != null)
      {
        // Checked means "don't show again", so "0" is stored; unchecked stores "1".
        if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
        {
          Util.WriteString("OrderTicket", @"ShowOrderConfirmWindow", "0", OrderTicketView.user_setting_file, "utf-8");
        }
        else
        {
          Util.WriteString("OrderTicket", @"ShowOrderConfirmWindow", "1", OrderTicketView.user_setting_file, "utf-8");
        }
        Func.SendMessage(this, Define.MessageType.RefreshAppLayout, null, "OrderTicket_ChangeShowOrderConfirmWindow");
        // A missing key reads as "1", so the parent's menu item stays checked.
        if (Util.ReadString("OrderTicket", @"ShowOrderConfirmWindow", "1", OrderTicketView.user_setting_file, "utf-8", 1024) == "1")
          parent.item_showOrderConfirm.IsChecked = true;
        else
          parent.item_showOrderConfirm.IsChecked = false;
      }
    }
  }
}
