/*
 * Shows one symbol row whose extra selector depends on the type. Type 0 keeps the trading-account
 * combo, and type 1 hides it and shows a position-effect combo. It creates its own view model as
 * its data context and keeps the parent order box view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using FlashOrderBox.ViewModels;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// SymbolItemView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolItemView : UserControl
    {
        public SymbolItemViewModel viewModel;
        public FlashOrderBoxView parent;
        /// <summary>
        /// Row type given to the constructor, 0 by default; it picks which combo gets a selection
        /// handler on load.
        /// </summary>
        private int m_type;

        public SymbolItemView(FlashOrderBoxView p, int type = 0)
        {
            InitializeComponent();
            parent = p;
            viewModel = new SymbolItemViewModel(this);
            this.DataContext = viewModel;
            m_type = type;
            if (type == 1)
            {
                comboBox_tradingAccount.Visibility = Visibility.Collapsed;
                comboBox_positionEffect.Visibility = Visibility.Visible;
            }
            // The close-yesterday-then-open option gets its text from a resource lookup, with the
            // given string as the fallback.
            comboBoxItem_spread_closeYesterdayThenOpen.Content = Func.GetResource("FlashOrderBox.CloseYesterdayThenOpen", "优先平昨再开今").ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The selection handler is attached only for the combo that belongs to this row type.
            // Any other type value gets no handler.
            if (m_type == 0)
            {
                comboBox_tradingAccount.SelectionChanged += ComboBox_tradingAccount_SelectionChanged;
            }
            else if (m_type == 1)
            {
                comboBox_positionEffect.SelectionChanged += ComboBox_positionEffect_SelectionChanged;
            }
        }

        private void ComboBox_positionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ComboBox_tradingAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, so the account is left as it was.
            if (viewModel.TradingAccountIndex >= 0)
            {
                var item = viewModel.TradingAccountList[viewModel.TradingAccountIndex];
                // The selected item's Tag holds the broker account string, which is stored on the
                // view model before SetTradingAccount applies it.
                viewModel.BrokerAcc = item.Tag.ToString();
                viewModel.SetTradingAccount();
            }
        }
    }
}
