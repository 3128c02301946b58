/*
 * Shows one leg row of the spread trade panel and binds it to a SymbolItemViewModel built with a
 * reference back to this view. Type 1 hides the trading account box and shows the position effect
 * box. Once loaded, each account selection's Tag becomes the view model's broker account.
 */
using SpreadTechChart.ViewModels;
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using System;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// SymbolItemView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolItemView : UserControl
    {
        public SymbolItemViewModel viewModel;
        public SpreadTradePanelView parent;
        private int m_type = 0;
        // 0: MainWindow, 1: OrderSpreadWindow
        public SymbolItemView(SpreadTradePanelView p, int type = 0)
        {
            InitializeComponent();
            parent = p;
            m_type = type;
            viewModel = new SymbolItemViewModel(this);
            this.DataContext = viewModel;

            // Only type 1 changes visibility; other types keep the XAML defaults.
            if (type == 1)
            {
                comboBox_tradingAccount.Visibility = Visibility.Hidden;
                comboBox_positionEffect.Visibility = Visibility.Visible;
            }
            comboBoxItem_spread_closeYesterdayThenOpen.Content = Func.GetResource("SpreadTechChart.TradePanel.PositionAction.CloseYesterdayThenOpen", "优先平昨再开今");

        }
        /// <summary>
        /// The handler is attached on load, so selection changes made before then do not reach the
        /// view model.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 在控件加載時注册
            comboBox_tradingAccount.SelectionChanged += ComboBox_tradingAccount_SelectionChanged;
        }
        private void ComboBox_tradingAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, so the broker account is left unchanged.
            if (viewModel.TradingAccountIndex >= 0)
            {

                var selectedItem = viewModel.TradingAccountList[viewModel.TradingAccountIndex];
                viewModel.BrokerAcc = selectedItem.Tag.ToString();
                viewModel.SetTradingAccount();
            }
        }
    }
}
