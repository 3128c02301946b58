/*
 * Code-behind for a confirmation dialog that lists the parent view's orders. On load it walks the
 * parent's detailDatas and, for every row with a positive quantity, adds one TextBlock to each of
 * nine column StackPanels, so the same child index across the panels describes one order. The
 * confirm and cancel buttons set DialogResult for the caller of ShowDialog. A don't-remind
 * checkbox stores whether the dialog should appear in the parent's settings file, announces the
 * change and syncs the parent's menu item from the stored value.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace DeltaSpiritLevel.Views
{
    /// <summary>
    /// OrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderConfirmWindow : Window
    {
        /// <summary>
        /// The owning view: its viewModel supplies the orders, and its m_strFile and
        /// item_showOrderConfirm are used by the don't-remind checkbox.
        /// </summary>
        DeltaSpiritLevelView parent;

        /// <summary>
        /// 委託確認視窗
        /// </summary>
        /// <param name="deltaSpiritLevelView"></param>
        public OrderConfirmWindow(DeltaSpiritLevelView deltaSpiritLevelView)
        {
            InitializeComponent();

            this.parent = deltaSpiritLevelView;
            // Owned by the window that hosts the parent view, so it stays above that window and
            // closes along with it.
            Owner = Window.GetWindow(deltaSpiritLevelView);

            this.Icon = Application.Current.MainWindow.Icon;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            this.OnApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Wires the template's close button and title bar when they exist; a failure is
                // logged and leaves the window without those handlers.
                if (this.GetTemplateChild("PART_Close") is Button partclose)
                {
                    partclose.Click += Close_Click;
                }
                if (this.GetTemplateChild("PART_TITLEBAR") is Border partTitlebar)
                {
                    partTitlebar.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the title bar drag the window; DragMove is valid here because the left mouse
            // button is down.
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way leaves DialogResult unset, so ShowDialog returns false, the same as
            // cancelling.
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller; if the window was opened with Show instead, WPF throws.
            DialogResult = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Makes ShowDialog return true, the confirming answer.
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // Each qualifying order adds one line to every column panel in the same sequence,
                // which keeps the rows aligned by child index.
                foreach (DetailData order in parent.viewModel.detailDatas)
                {
                    string Symbol = order.Product;
                    string ProductShowName = order.ProductShowName;
                    int Qty = order.Qty;

                    // Orders with a zero or negative quantity are left out of the confirmation
                    // list entirely.
                    if (Qty > 0)
                    {

                        int Side = order.Side;
                        string SideString = order.SideString;
                        string Account = order.Account;
                        string TimeInForceString = order.TimeInForceString;
                        string PositionEffectString = order.PositionEffectString;
                        int OrderTick = order.OrderTick;
                        string OrderTypeString = order.OrderTypeString;


                        TextBlock tb_showName = new TextBlock();
                        // Every cell uses the same 2-unit top margin and font size 13, so lines in
                        // neighbouring panels stay level.
                        tb_showName.Margin = new Thickness(0, 2, 0, 0);
                        // Text colour comes from the DataGridFG resource, the same brush for every
                        // column except side.
                        tb_showName.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_showName.FontSize = 13;
                        tb_showName.Text = Symbol;
                        this.stackPanel_showName.Children.Add(tb_showName);


                        TextBlock tb_symbolName = new TextBlock();
                        tb_symbolName.Margin = new Thickness(0, 2, 0, 0);
                        tb_symbolName.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_symbolName.FontSize = 13;
                        tb_symbolName.Text = ProductShowName;
                        this.stackPanel_symbolName.Children.Add(tb_symbolName);




                        TextBlock tb_side = new TextBlock();
                        tb_side.Margin = new Thickness(0, 2, 0, 0);
                        // Only the Buy side value gets the buy brush; any other Side value, not
                        // just Sell, is painted with the sell brush.
                        tb_side.Foreground = (Side == (int)Puzzle.Predefine.Domains.Side.Buy) ? Func.GetResource("OM_FG_Buy", null) as SolidColorBrush : Func.GetResource("OM_FG_Sell", null) as SolidColorBrush;
                        tb_side.FontSize = 13;
                        tb_side.Text = SideString;
                        this.stackPanel_side.Children.Add(tb_side);


                        TextBlock tb_positionEffect = new TextBlock();
                        tb_positionEffect.Margin = new Thickness(0, 2, 0, 0);
                        tb_positionEffect.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_positionEffect.FontSize = 13;
                        tb_positionEffect.Text = PositionEffectString;
                        this.stackPanel_positionEffect.Children.Add(tb_positionEffect);


                        TextBlock tb_qty = new TextBlock();
                        tb_qty.Margin = new Thickness(0, 2, 0, 0);
                        tb_qty.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_qty.FontSize = 13;
                        tb_qty.Text = Math.Abs(Qty).ToString();
                        this.stackPanel_qty.Children.Add(tb_qty);


                        TextBlock tb_timeInForceString = new TextBlock();
                        tb_timeInForceString.Margin = new Thickness(0, 2, 0, 0);
                        tb_timeInForceString.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_timeInForceString.FontSize = 13;
                        tb_timeInForceString.Text = TimeInForceString;
                        this.stackPanel_timeInForce.Children.Add(tb_timeInForceString);

                        TextBlock tb_account = new TextBlock();
                        tb_account.Margin = new Thickness(0, 2, 0, 0);
                        tb_account.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_account.FontSize = 13;
                        tb_account.Text = Account;
                        this.stackPanel_account.Children.Add(tb_account);


                        TextBlock tb_orderTick = new TextBlock();
                        tb_orderTick.Margin = new Thickness(0, 2, 0, 0);
                        tb_orderTick.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_orderTick.FontSize = 13;
                        tb_orderTick.Text = OrderTick.ToString();
                        this.stackPanel_orderTick.Children.Add(tb_orderTick);


                        TextBlock tb_priceType = new TextBlock();
                        tb_priceType.Margin = new Thickness(0, 2, 0, 0);
                        tb_priceType.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        tb_priceType.FontSize = 13;
                        tb_priceType.Text = OrderTypeString;
                        this.stackPanel_priceType.Children.Add(tb_priceType);
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the loop, so the panels may hold only the orders added before
                // it.
                Logger.Exception(this, ex);
            }

        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {

        }

        private int _updateWidthCount = 0;

        private void CBDontRemind_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a parent there is no settings file or menu item to update, so the click
                // does nothing.
                if (this.parent != null)
                {
                    // Checked means don't remind, so the stored flag becomes "0"; unchecked
                    // restores "1".
                    if ((sender as CheckBox).IsChecked == true)
                    {
                        Util.WriteString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "0", parent.m_strFile, "utf-8");
                    }
                    else
                    {
                        Util.WriteString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", parent.m_strFile, "utf-8");
                    }
                    // Broadcasts an app command after the file is written, so other listeners can
                    // react to the changed setting.
                    Func.SendMessage(this, Define.MessageType.AppCommand, null, "DeltaSpiritLevel_ChangeShowOrderConfirmWindow");
                    // The menu item is set from the value read back, which defaults to "1", so it
                    // matches what the file holds rather than the checkbox itself; a missing key
                    // leaves it checked.
                    if (Util.ReadString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", parent.m_strFile, "utf-8", 1024) == "1")
                    {
                        parent.item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        parent.item_showOrderConfirm.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // If sender is not a CheckBox the cast yields null, and the resulting exception is
                // logged here.
                Logger.Exception(this, ex);
            }
        }
    }
}
