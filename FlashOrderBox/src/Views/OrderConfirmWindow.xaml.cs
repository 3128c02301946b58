/*
 * A confirmation dialog that shows an order's account, contract name, side, open/close, prices and
 * quantity, and returns the user's choice through DialogResult. OK gives true; Cancel, Escape and
 * the template's close button give false. The owner window comes from whichever parent view is
 * non-null, and the full view wins if both are passed. The checkbox writes the
 * "ShowOrderConfirmWindow" flag to the user settings file, broadcasts a widget message, and reads
 * the flag back to sync the parent's menu item.
 */
using Puzzle.Predefine.Domains.Services.Order;
using I4Framework;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// OrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderConfirmWindow : Window
    {
        private FlashOrderBoxView parent;
        private FlashOrderBoxLite parentLite;
        /// <summary>
        /// account must not be null, because its AccountId is read below. The other display values
        /// arrive already formatted as strings.
        /// </summary>
        public OrderConfirmWindow(TradingAccount account, string symbol, string buySell, string openClose, string price, string stopPrice, string touchPrice, int qty , FlashOrderBoxView _flashOrderBoxView, FlashOrderBoxLite _flashOrderBoxLite)
        {
            InitializeComponent();
            parent = _flashOrderBoxView;
            parentLite = _flashOrderBoxLite;
            if(parent != null)
            {
                Window owner = Window.GetWindow(_flashOrderBoxView);

                this.Owner = owner;
            }
            else if(parentLite != null)
            {
                Window owner = Window.GetWindow(_flashOrderBoxLite);

                this.Owner = owner;
            }
            // Borrows the icon of the application's main window.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            // Called directly here as well as by WPF when a template is applied. The null checks
            // cover template parts that are not present yet.
            OnApplyTemplate();
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                // If the "BlackWindow" resource is missing or is not a Style, the Style is set to
                // null and the default look is used.
                this.Style = Func.GetResource("BlackWindow", null) is Style ? Func.GetResource("BlackWindow", null) as Style : null;
            }
            textBlock_account.Text = account.AccountId;
            // Shows the name resolved through TCoreAPI.Util.GetSymbolName instead of the raw
            // symbol code.
            textBlock_contract.Text = TCoreAPI.Util.GetSymbolName(symbol);
            textBlock_buySell.Text = buySell;
            textBlock_openClose.Text = openClose;
            textBlock_price.Text = price;
            textBlock_stopPrice.Text = stopPrice;
            textBlock_touchPrice.Text = touchPrice;
            textBlock_qty.Text = qty.ToString();

            this.btn_ok.Click += Btn_ok_Click;
            this.btn_cancel.Click += Btn_cancel_Click;
            Loaded += OrderConfirmWindow_Loaded;
            this.KeyDown += OrderConfirmWindow_KeyDown;
        }
        private void OrderConfirmWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // Setting DialogResult closes the window, but only when it was opened with
                // ShowDialog; on a non-modal window WPF throws instead.
                DialogResult = false;
            }
        }
        private void OrderConfirmWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        
        public override void OnApplyTemplate()
        {
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += btn_close_Click;
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is not pressed, so the
        /// exception is logged rather than left to propagate.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A checked box means "do not confirm again" and stores "0"; unchecked stores "1". This
        /// path is used even for a Lite parent. The flag is read back with a default of "1", so a
        /// missing key keeps confirmation on.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                TCoreAPI.Util.WriteString("FlashOrderBox", "ShowOrderConfirmWindow", "0", FlashOrderBoxView.user_setting_file, "utf-8");
            }
            else
            {
                TCoreAPI.Util.WriteString("FlashOrderBox", "ShowOrderConfirmWindow", "1", FlashOrderBoxView.user_setting_file, "utf-8");
            }
            Func.SendMessage(this, MessageType.WidgetMessage, null, "FlashOrderBox_ChangeShowOrderConfirmWindow");
            var showOrderConfirmWindow = TCoreAPI.Util.ReadString("FlashOrderBox", "ShowOrderConfirmWindow", "1", FlashOrderBoxView.user_setting_file, "utf-8");
            // The full view takes precedence over the Lite parent, in the same order as the owner
            // lookup in the constructor.
            if(parent != null)
            {
                if (showOrderConfirmWindow == "1")
                {
                    parent.item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    parent.item_showOrderConfirm.IsChecked = false;
                }
            }
            else if (parentLite != null)
            {
                if (showOrderConfirmWindow == "1")
                {
                    parentLite.item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    parentLite.item_showOrderConfirm.IsChecked = false;
                }
            }
        }
    }
}
