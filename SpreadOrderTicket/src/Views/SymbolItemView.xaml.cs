/*
 * A row control for one spread leg that creates its SymbolItemViewModel as DataContext and
 * localizes the two position-effect choices. Once loaded, picking a trading account copies the
 * item's Tag into BrokerAcc and then calls SetTradingAccount.
 */
using SpreadOrderTicket.ViewModels;
using SpreadOrderTicket;
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace SpreadOrderTicket.Views
{
    /// <summary>
    /// SymbolItemView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolItemView : UserControl
    {
        public SymbolItemViewModel viewModel;
        public SpreadOrderTicketView parent;
        public SymbolItemView(SpreadOrderTicketView p)
        {
            this.InitializeComponent();
            this.parent = p;
            this.viewModel = new SymbolItemViewModel(this);
            this.DataContext = viewModel;
            comboBoxItem_spread_auto.Content = Func.GetResource("SpreadOrderTicket.Auto", "自动 (优先平今)").ToString();
            comboBoxItem_spread_closeYesterdayThenOpen.Content = Func.GetResource("SpreadOrderTicket.CloseYesterdayThenOpen", "优先平昨再开今").ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached on Loaded, so selection changes made before the control is loaded do not
            // reach the view model.
            this.comboBox_tradingAccount.SelectionChanged += ComboBox_tradingAccount_SelectionChanged;
        }

        private void ComboBox_tradingAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, and the view model is left unchanged.
            if (viewModel.TradingAccountIndex >= 0)
            {
                ComboBoxItem idx = viewModel.TradingAccountList[viewModel.TradingAccountIndex];
                viewModel.BrokerAcc = idx.Tag.ToString();
                viewModel.SetTradingAccount();
            }
        }
    }
}
