/*
 * Code-behind for the order-setting panel, which pushes its settings onto the rows of the sibling
 * order list and triggers sending. It reaches that list through parent.orderListView, so parent
 * must be assigned before the buttons are used. Sending can first show a confirmation dialog,
 * depending on a settings-file entry. A popup of ratio buttons sets the quantity ratio, and
 * account selections made with the mouse are recorded as LastAccMask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TCoreAPI;
using TQuoteOrderBox.ViewModels;

namespace TQuoteOrderBox.Views
{
    /// <summary>
    /// OrderSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class OrderSettingView : UserControl
    {
        public TQuoteOrderBoxView parent;
        public OrderSettingViewModel viewModel;
        public System.Threading.SynchronizationContext sync;
        /// <summary>
        /// Set by a mouse press on the account combo box so that the next SelectionChanged counts
        /// as a user choice; it is cleared after one use.
        /// </summary>
        public bool b_click_ComboBox_account = false;
        bool bSelectAccountByUser = false;

        public OrderSettingView()
        {
            InitializeComponent();
            sync = System.Threading.SynchronizationContext.Current;
            this.viewModel = this.DataContext as OrderSettingViewModel;
            viewModel.view = this;
        }

        private void grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.IsLockAccount = !viewModel.IsLockAccount;
        }

        public void SetSymbol(string symbol)
        {
            this.viewModel.Symbol = symbol;
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every row is changed, whether it is checked or not.
                foreach (OrderListData orderData in parent.orderListView.viewModel.orderListDatas)
                {
                    orderData.OrderTypeIndex = viewModel.OrderTypeIndex;
                    orderData.PositionEffectIndex = viewModel.PositionEffectIndex;
                    // This runs after the row's order type and position-effect indexes have been
                    // assigned, so the calculation receives the row with its new values.
                    orderData.OrderQty = parent.orderListView.viewModel.CalcClosePositionQty(orderData);
                    orderData.Tick = viewModel.Tick;
                }
                parent.orderListView.viewModel.UpdateColumnWidth();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void comboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void intUpDown_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void btn_sendOrder_Click(object sender, RoutedEventArgs e)
        {
            // Reads the ShowOrderConfirmWindow key in the TQuoteOrderBox section of
            // parent.m_strFile, with a default of "1". A missing entry therefore shows the
            // confirmation, and any value other than "1" skips it.
            string ShowOrderConfirm = Util.ReadString("TQuoteOrderBox", "ShowOrderConfirmWindow", "1", parent.m_strFile, "utf-8", 1024);
            if (ShowOrderConfirm == "1")
            {
                bool cancelled = false;
                int nSendCount = 0;
                foreach (OrderListData orderData in parent.orderListView.viewModel.orderListDatas)
                {
                    if (orderData.IsChecked)
                        nSendCount++;
                }
                // With confirmation on and no row checked, nothing is sent. With confirmation off,
                // SendOrder is called whatever the check state.
                if (nSendCount == 0) return;
                var window = new OrderConfirmWindow(parent);
                window.ShowDialog();
                // A null DialogResult means the window closed without a choice, and it is treated
                // as a cancel.
                if (window.DialogResult == null || window.DialogResult == false) cancelled = true;
                if (cancelled) return;
            }

            viewModel.SendOrder();
        }

        private void grid_changePercent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popup_percent.IsOpen = !popup_percent.IsOpen;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set at load time so the popup opens directly below the quantity-ratio grid.
            popup_percent.PlacementTarget = this.grid_qty_ratio;
            popup_percent.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        private void btn_percent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All six buttons are reset to the plain style before the clicked one is
                // highlighted, so only one looks selected.
                btn_percent1.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                btn_percent2.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                btn_percent3.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                btn_percent4.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                btn_percent5.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                btn_percent6.Style = Func.GetResource("ButtonSquare") as System.Windows.Style;
                (sender as Button).Style = Func.GetResource("BlueButtonSquare") as System.Windows.Style;
                int val;
                // A Tag of "50" sets QtyRatio to 50. A non-integer Tag leaves the ratio unchanged,
                // but the popup still closes.
                if (int.TryParse((sender as Button).Tag.ToString(), out val))
                {
                    viewModel.QtyRatio = val;
                }
                popup_percent.IsOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes not preceded by a mouse press, such as ones set from code, leave
            // LastAccMask untouched.
            if (b_click_ComboBox_account)
            {
                b_click_ComboBox_account = false;
                if (viewModel.SelectTradingAccount != null)
                {
                    // The mask joins broker and account with a hyphen, so broker "B1" with account
                    // "123" gives "B1-123".
                    viewModel.LastAccMask = viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId;
                }
            }
        }

        private void comboBox_account_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            b_click_ComboBox_account = true;
            bSelectAccountByUser = true;
        }
    }
}
