/*
 * Shows the orders the user has ticked in the parent box's order list as a confirmation dialog,
 * and returns the user's choice through DialogResult. When the window loads, each checked order
 * with a positive quantity adds one TextBlock to each of eight StackPanels, so the panels form
 * columns whose entries line up by position. The confirm and cancel buttons set DialogResult,
 * while the title-bar close button only closes the window. A don't-remind checkbox stores in the
 * parent's ini file whether this dialog should appear, and mirrors the stored value onto the
 * parent's menu item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;


namespace TQuoteOrderBox.Views
{
    public partial class OrderConfirmWindow : Window
    {
        TQuoteOrderBoxView parent;
        /// <summary>
        /// Owned by the window that hosts the given view, while the icon still comes from the main
        /// window. The explicit OnApplyTemplate call does no harm if the template parts are not
        /// there yet, since each lookup is null-checked.
        /// </summary>
        public OrderConfirmWindow(TQuoteOrderBoxView tQuoteOrderBoxView)
        {
            this.InitializeComponent();
            this.parent = tQuoteOrderBoxView;
            Window window = GetWindow(tQuoteOrderBoxView);
            this.Owner = window;
            this.Icon = Application.Current.MainWindow.Icon;
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            OnApplyTemplate();
        }
        private int _updateWidthCount = 0;
        /// <summary>
        /// Hooks the template's close button and draggable title bar when the style supplies them;
        /// any failure is logged instead of thrown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += new RoutedEventHandler(Close_Click);
                }

                Border bd = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bd != null)
                {
                    bd.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and passes false back to
            // the caller.
            DialogResult = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true back to the ShowDialog caller and closes the window.
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the rows once on load, walking the parent's orderListDatas in list order.
            // Rows with OrderQty of zero or less are left out even when checked. All cells share a
            // 2-pixel top margin and font size 13, which keeps the separate panels' entries
            // aligned row by row.
            try
            {
                foreach (var v in parent.orderListView.viewModel.orderListDatas)
                {
                    if (v.IsChecked)
                    {
                        string product = v.Product;
                        string productShowName = v.ProductShowName;
                        int orderQty = v.OrderQty;
                        if (orderQty > 0)
                        {
                            int side = v.Side;
                            // Side 1 is buy; any other value is shown as sell. The text comes from
                            // resources, with the built-in default when a key is missing.
                            string sideStr = v.Side == 1 ? Func.GetResource("TQuoteOrderBox.Buy", "买").ToString() : Func.GetResource("TQuoteOrderBox.Sell", "卖").ToString();
                            string accountName = v.AccountName;
                            string positionEffect = v.PositionEffectString;
                            int orderTick = v.Tick;
                            string orderTypeString = v.OrderTypeString;

                            TextBlock blockProduct = new TextBlock();
                            blockProduct.Margin = new Thickness(0, 2, 0, 0);
                            blockProduct.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockProduct.FontSize = 13;
                            blockProduct.Text = product;
                            this.stackPanel_showName.Children.Add(blockProduct);

                            TextBlock blockProductShowName = new TextBlock();
                            blockProductShowName.Margin = new Thickness(0, 2, 0, 0);
                            blockProductShowName.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockProductShowName.FontSize = 13;
                            blockProductShowName.Text = productShowName;
                            this.stackPanel_symbolName.Children.Add(blockProductShowName);

                            TextBlock blockSide = new TextBlock();
                            blockSide.Margin = new Thickness(0, 2, 0, 0);
                            // Only the side cell takes the buy or sell brush; every other cell
                            // uses DataGridFG.
                            blockSide.Foreground = (side == 1) ? Func.GetResource("OM_FG_Buy") as SolidColorBrush : Func.GetResource("OM_FG_Sell") as SolidColorBrush; ;
                            blockSide.FontSize = 13;
                            blockSide.Text = sideStr;
                            blockSide.HorizontalAlignment = HorizontalAlignment.Center;
                            this.stackPanel_side.Children.Add(blockSide);

                            TextBlock blockPositionEffect = new TextBlock();
                            blockPositionEffect.Margin = new Thickness(0, 2, 0, 0);
                            blockPositionEffect.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockPositionEffect.FontSize = 13;
                            blockPositionEffect.Text = positionEffect;
                            this.stackPanel_positionEffect.Children.Add(blockPositionEffect);

                            TextBlock blockQty = new TextBlock();
                            blockQty.Margin = new Thickness(0, 2, 0, 0);
                            blockQty.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockQty.FontSize = 13;
                            blockQty.Text = Math.Abs(orderQty).ToString();
                            blockQty.HorizontalAlignment = HorizontalAlignment.Center;
                            this.stackPanel_qty.Children.Add(blockQty);

                            TextBlock blockAccount = new TextBlock();
                            blockAccount.Margin = new Thickness(0, 2, 0, 0);
                            blockAccount.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockAccount.FontSize = 13;
                            blockAccount.Text = accountName;
                            this.stackPanel_account.Children.Add(blockAccount);

                            TextBlock blockTick = new TextBlock();
                            blockTick.Margin = new Thickness(0, 2, 0, 0);
                            blockTick.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockTick.FontSize = 13;
                            blockTick.Text = orderTick.ToString();
                            blockTick.HorizontalAlignment = HorizontalAlignment.Center;
                            this.stackPanel_orderTick.Children.Add(blockTick);

                            TextBlock blockPriceType = new TextBlock();
                            blockPriceType.Margin = new Thickness(0, 2, 0, 0);
                            blockPriceType.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            blockPriceType.FontSize = 13;
                            blockPriceType.Text = orderTypeString;
                            blockPriceType.HorizontalAlignment = HorizontalAlignment.Center;
                            this.stackPanel_priceType.Children.Add(blockPriceType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 不再提醒：保存是否弹出下单确认窗口的设置，并同步到主界面的菜单项。
        /// </summary>
        private void CBDontRemind_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.parent != null)
                {
                    // A checked box stores "0" (do not show the dialog), an unchecked one stores
                    // "1".
                    if ((sender as CheckBox).IsChecked == true)
                        Util.WriteString("TQuoteOrderBox", "ShowOrderConfirmWindow", "0", parent.m_strFile);
                    else
                        Util.WriteString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", parent.m_strFile);

                    // Sent after the write, so any listener that reads the file sees the new
                    // value.
                    Func.SendMessage(this, Define.MessageType.TQuoteOrderBox, null, "TQuoteOrderBoxView_ChangeShowOrderConfirmWindow");

                    // Reads the value back with default "1", so the parent's menu item follows
                    // what the file holds; if the key cannot be read, the item ends up checked.
                    if (Util.ReadString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", parent.m_strFile) == "1")
                        parent.item_showOrderConfirm.IsChecked = true;
                    else
                        parent.item_showOrderConfirm.IsChecked = false;

                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
    }
}
