/*
 * User control for one leg of a spread inside SettingWindow. Its view model comes from the
 * DataContext set up by the XAML, and the control wires it to the window: on load it fills the
 * account combo from Common.list_tradingAccount, the radio buttons set the order side, and the
 * contract button opens a ProductSelectorWindow shared through the parent window to pick the
 * symbol. A picked symbol is stored on the view model and then parent_win.EditSpread(0) is called.
 * The checkbox keeps at most one leg of the parent's list active.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains;
using SpreadManager.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SpreadManager.Views
{
    /// <summary>
    /// LegItem.xaml 的交互逻辑
    /// </summary>
    public partial class LegItem : UserControl
    {
        public LegItemViewModel viewModel;
        private SettingWindow parent_win;
        /// <summary>
        /// The XAML DataContext must be a LegItemViewModel, or the next line throws on a null view
        /// model. The combo is bound to the view model's list before loading so the items added in
        /// UserControl_Loaded appear.
        /// </summary>
        public LegItem( SettingWindow win)
        {
            InitializeComponent();
            viewModel = DataContext as LegItemViewModel;
            viewModel.view = this;
            comboBox_account.ItemsSource = viewModel.ListTradingAccount;
            parent_win = win;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            parent_win.DeleteLeg(this);
        }

        /// <summary>
        /// The Tag names the button: a checked "Buy" button or an unchecked "Sell" button gives
        /// Buy, the opposite states give Sell, and any other Tag leaves Side unchanged.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = sender as RadioButton;
            if (rbtn.Tag.ToString() == "Buy")
            {
                if (rbtn.IsChecked == true)
                    viewModel.Side = (int)OrderSide.Buy;
                else
                    viewModel.Side = (int)OrderSide.Sell;
            }
            else if (rbtn.Tag.ToString() == "Sell")
            {
                if (rbtn.IsChecked == true)
                    viewModel.Side = (int)OrderSide.Sell;
                else
                    viewModel.Side = (int)OrderSide.Buy;
            }
        }

        public void EditSpread()
        {
            parent_win.EditSpread(0);
        }

        public void SetFormula()
        {
            parent_win.SetFormula();
        }

        /// <summary>
        /// The selector window lives on the parent, so every leg reuses one instance; it is created
        /// again only when missing or not loaded. legItem is pointed at this leg so the picked
        /// symbol returns here.
        /// </summary>
        private void btn_selectContract_Click(object sender, RoutedEventArgs e)
        {
            if ((parent_win.productSelectorWin == null) || (parent_win.productSelectorWin.IsLoaded == false))
                parent_win.productSelectorWin = new ProductSelectorWindow();
            parent_win.productSelectorWin.Owner = Window.GetWindow(this);
            parent_win.productSelectorWin.legItem = this;
            Window win = Window.GetWindow(this);
            // Before the selector has ever been shown its ActualWidth is 0, so a half-size of 150
            // is assumed; for an owner at Left 100 and Width 800, Left becomes 100 + 400 - 150 =
            // 350.
            if (parent_win.productSelectorWin.ActualWidth == 0)
            {
                parent_win.productSelectorWin.Left = win.Width / 2 + win.Left - 150;
                parent_win.productSelectorWin.Top = win.Height / 2 + win.Top - 150;
            }
            else
            {
                parent_win.productSelectorWin.Left = win.Width / 2 + win.Left - parent_win.productSelectorWin.ActualWidth / 2;
                parent_win.productSelectorWin.Top = win.Height / 2 + win.Top - parent_win.productSelectorWin.ActualHeight / 2;
            }

            // Modal: blocks until the selector is hidden again.
            parent_win.productSelectorWin.ShowDialog();
        }

        /// <summary>
        /// Called by ProductSelectorWindow when a symbol arrives; the symbol is stored first, then
        /// the parent is told through EditSpread(0).
        /// </summary>
        public void SetSymbol(SymbolInfoBase symbolInfo)
        {
            viewModel.Symbol = symbolInfo.Symbol;
            parent_win.EditSpread(0);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the border acts like the contract button; the null event args are not read
            // by that handler, and marking the event handled stops it from reaching parent
            // elements.
            btn_selectContract_Click(sender, null);
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the list only when it is still empty and accounts are known, so loading the
            // control again does not add duplicates.
            if ((viewModel.ListTradingAccount.Count == 0) && (Common.list_tradingAccount.Count > 0))
            {
                viewModel.ListTradingAccount.Clear();
                int index = -1;
                foreach (TradingAccount account in Common.list_tradingAccount)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = account.DisplayName;
                    item.Tag = account;
                    viewModel.ListTradingAccount.Add(item);
                    // An account must match both BrokerID and Account; if several match, the last
                    // one is selected.
                    if ((account.BrokerId == viewModel.BrokerID) && (account.AccountId == viewModel.Account))
                        index = viewModel.ListTradingAccount.Count - 1;
                }
                if (viewModel.ListTradingAccount.Count > 0)
                {
                    // Setting SelectedIndex raises SelectionChanged, which writes TradingAccount,
                    // BrokerID and Account back to the view model, so with no match the first
                    // account replaces the stored broker and account.
                    if (index >= 0)
                        comboBox_account.SelectedIndex = index;
                    else
                        comboBox_account.SelectedIndex = 0;
                }
            }
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection resets TradingAccount but leaves BrokerID and Account as they
            // were.
            if (comboBox_account.SelectedItem == null)
            {
                viewModel.TradingAccount = null;
                return;
            }
            ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
            TradingAccount tradingAccount = item.Tag as TradingAccount;
            if (tradingAccount != null)
            {
                viewModel.TradingAccount = tradingAccount;
                viewModel.BrokerID = tradingAccount.BrokerId;
                viewModel.Account = tradingAccount.AccountId;
            }

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // If Active reads false it is set to true; otherwise every other leg in the parent's
            // list is set inactive, leaving this leg as the only active one.
            if (!viewModel.Active)
                viewModel.Active = true;
            else
            {
                foreach (LegItem leg in parent_win.list_leg)
                {
                    if (leg != this)
                        leg.viewModel.Active = false;

                }

            }
        }
    }
}
