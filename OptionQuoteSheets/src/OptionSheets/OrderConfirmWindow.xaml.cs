/*
 * Modal confirmation dialog shown before an order is placed. On load it lists one line per buy
 * symbol and then one per sell symbol from the main control, each built by filling a localized
 * template. It reports the user's choice through DialogResult: OK sets true, while Cancel, Escape
 * and the templated close button all set false. The template depends on the account, so a non-null
 * account and main control must be supplied before the window loads. The owner is the window that
 * hosts uc1, and the style follows the app's dark theme setting.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OptionSheets.Views;

namespace OptionSheets
{
    /// <summary>
    /// OrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderConfirmWindow : Window
    {
        int m_qty;
        MainControl mainControl;
        UserControl1 uc1;

        Puzzle.Predefine.Domains.Services.Order.TradingAccount m_account;
        public OrderConfirmWindow(Puzzle.Predefine.Domains.Services.Order.TradingAccount account, int qty, MainControl _mainControl, UserControl1 _userControl1)
        {
            InitializeComponent();
            this.mainControl = _mainControl;
            uc1 = _userControl1;

            this.m_account = account;
            Window window = Window.GetWindow(uc1);
            Owner = window;
            Icon = Application.Current.MainWindow.Icon;
            // Hooks up the template's close button and title bar. Each hook is skipped if
            // GetTemplateChild finds no such part at this point.
            this.OnApplyTemplate();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Kept for the [qty] placeholder, which is filled when the window loads.
            m_qty = qty;

            this.textBlock_account.Text = account.AccountId;



            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;

          
            this.Loaded += OrderConfirmWindow_Loaded;
            this.KeyDown += OrderConfirmWindow_KeyDown;

        }

        private void OrderConfirmWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Setting DialogResult closes a window opened with ShowDialog and returns false to
                // the caller.
                this.DialogResult = false;
            }
        }

        private void OrderConfirmWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the default template. Group accounts that order in parallel or separately
            // switch to a template whose fallback text has buy/sell, product and price, but no
            // quantity or call/put.
            string tmp = Func.GetResource("OptionSheets.OrderConfirmWindow.k07", "").ToString();
            if (m_account.AccountGroupType == AccountGroupType.組合帳號)
            {
                if (m_account.GrpAcctOrdType == GrpAcctOrdTypeType.並行下單 ||m_account.GrpAcctOrdType == GrpAcctOrdTypeType.分別下單)
                {
                    tmp = Func.GetResource("OptionSheets.OrderConfirmWindow.k07.1", "[buysell] [product] @[price]").ToString();

                }
            }


            // Placeholders are filled by plain string replacement, so any placeholder absent from
            // the chosen template simply drops out. The buy loop fixes i at 1, so [buysell] always
            // resolves to the Buy resource.
            foreach (var item in mainControl.list_buy_symbol)
            {
                int i = 1;
                TextBlock textBlock = new TextBlock();
                // Symbols are dot-separated and must have at least six parts. The sixth part,
                // compared case-insensitively to "c", selects Call; anything else selects Put.
                string[] arr = item.Split('.');
                textBlock.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                // For [price], PriceType 0 shows the middle-price label and any other value shows
                // the hit-price label.
                textBlock.Text = tmp
                    .Replace("[buysell]", (i == 1 ? Func.GetResource("OptionSheets.OrderConfirmWindow.k10", "Buy") : Func.GetResource("OptionSheets.OrderConfirmWindow.k11", "Sell")).ToString())
            .Replace("[qty]", m_qty.ToString())
            .Replace("[product]", TCoreAPI.Util.GetProductShowName(item))
            .Replace("[callput]", arr[5].ToLower() == "c" ? Func.GetResource("OptionSheets.OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k09", "Put").ToString())
            .Replace("[price]", (mainControl.PriceType == 0 ? (Func.GetResource("OptionSheets.k121", "Middle Price")) : (Func.GetResource("OptionSheets.k122", "HIT Price"))).ToString())
            ;

                stackPanel.Children.Add(textBlock);
            }
            // Same as the buy loop, but i is fixed at 2, which selects the Sell label. Sell lines
            // are added after all buy lines.
            foreach (var item in mainControl.list_sell_symbol)
            {
                int i = 2;
                TextBlock textBlock = new TextBlock();
                string[] arr = item.Split('.');
                textBlock.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                textBlock.Text = tmp
                    .Replace("[buysell]", (i == 1 ? Func.GetResource("OptionSheets.OrderConfirmWindow.k10", "Buy") : Func.GetResource("OptionSheets.OrderConfirmWindow.k11", "Sell")).ToString())
            .Replace("[qty]", m_qty.ToString())
            .Replace("[product]", TCoreAPI.Util.GetProductShowName(item))
            .Replace("[callput]", arr[5].ToLower() == "c" ? Func.GetResource("OptionSheets.OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k09", "Put").ToString())
            .Replace("[price]", (mainControl.PriceType == 0 ? (Func.GetResource("OptionSheets.k121", "Middle Price")) : (Func.GetResource("OptionSheets.k122", "HIT Price"))).ToString())
            ;
                stackPanel.Children.Add(textBlock);
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public override void OnApplyTemplate()
        {
            Button CloseBtn = this.GetTemplateChild("PART_Close") as Button;
            if (CloseBtn != null)
            {
                CloseBtn.Click += btn_close_Click;
            }

            Border Titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (Titlebar != null)
            {
                Titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down; that exception is logged
                // rather than rethrown.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Copies this checkbox's state, including a null indeterminate state, onto uc1's
        /// quick-order checkbox.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (uc1 != null)
            {
                CheckBox checkBox = sender as CheckBox;
                uc1.checkBox_quickOrder.IsChecked = checkBox.IsChecked;
            }
        }
    }
}
