/*
 * Spread list view that hands user actions to its parent SpreadTechChartView: the add-spread
 * button and border call the parent's OpenAddContractInfo, SpreadInfo_UpdateGrapgh passes a row
 * index to the chart and rebuilds the parent trade panel's per-leg account and position-effect
 * lists, and menu items show, hide or auto-size grid columns. The view model comes from the XAML
 * DataContext and gets a back reference to this view. Every handler does nothing unless ParentView
 * is a SpreadTechChartView, and the button is wired on Loaded, so SetParentView has to run before
 * the view loads.
 */
using SpreadTechChart.ViewModels;
using SpreadTechChart.Views.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// SpreadInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class SpreadInfoView : UserControl, ISetParentView
    {
        public Control ParentView { get; set; }

        private readonly SpreadInfoViewModel vm;

        public SpreadInfoView()
        {
            InitializeComponent();

            // DataContext must already be a SpreadInfoViewModel here; otherwise vm is null and the
            // next line throws.
            vm = this.DataContext as SpreadInfoViewModel;
            vm.View = this;

            this.Loaded += SpreadInfoView_Loaded;
        }

        private void SpreadInfoView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ParentView is SpreadTechChartView parent)
            {
                // Remove before add so a second Loaded event, which WPF raises when the control is
                // reattached, does not subscribe the handler twice.
                this.AddNewSpreadButton.Click -= parent.OpenAddContractInfo;
                this.AddNewSpreadButton.Click += parent.OpenAddContractInfo;
            }

            borderAddNewSpread.PreviewMouseLeftButtonUp -= BorderAddNewSpread_PreviewMouseLeftButtonUp;
            borderAddNewSpread.PreviewMouseLeftButtonUp += BorderAddNewSpread_PreviewMouseLeftButtonUp;
        }

        private void BorderAddNewSpread_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.ParentView is SpreadTechChartView parent)
            {
                // Reuses the button's click handler, passing no sender or event args.
                parent.OpenAddContractInfo(null, null);
            }
        }

        /// <summary>
        /// Called with the selected row index; the chart and trade panel are updated right away,
        /// while the leg lists are rebuilt later on the dispatcher.
        /// </summary>
        internal void SpreadInfo_UpdateGrapgh(int index)
        {
            if (this.ParentView is SpreadTechChartView parent)
            {
                parent.SpreadTechChartGraphViewModel?.UpdateSpreadInfoSelectedIndex(index);

                parent.SpreadTradePanelViewModel?.Initialize();

                if (this.vm.SpreadInfoItemsSource.Count > index)
                {
                    parent.Tag = this.vm.SpreadInfoItemsSource[index].SpreadName;
                }

                // The selected spread's symbols and accounts are read now, and the queued callback
                // below works on these lists.
                var list_symbol = parent.SpreadTechChartGraphViewModel.OrderSpreadModels[index].Symbols;
                var list_account = parent.SpreadTechChartGraphViewModel.OrderSpreadModels[index].Accounts;

                // BeginInvoke queues the rebuild on the UI thread, so it runs after the current
                // handler returns.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(
                delegate
                {
                    // Keeps the first two items and removes the rest; looping over a ToList copy
                    // allows removal, and since IndexOf is read after each removal, later items
                    // shift down to index 2 and are removed too, e.g. five items shrink to two.
                    foreach (object o in parent.spreadTradePanelView.comboBox_spreadAccount.Items.Cast<object>().ToList())
                    {
                        if (parent.spreadTradePanelView.comboBox_spreadAccount.Items.IndexOf(o) > 1)
                            parent.spreadTradePanelView.comboBox_spreadAccount.Items.Remove(o);
                    }

                    foreach (object o in parent.spreadTradePanelView.comboBox_spread_positionEffect.Items.Cast<object>().ToList())
                    {
                        if (parent.spreadTradePanelView.comboBox_spread_positionEffect.Items.IndexOf(o) > 1)
                            parent.spreadTradePanelView.comboBox_spread_positionEffect.Items.Remove(o);
                    }

                    // One account view and one position-effect view per leg; a leg whose position
                    // has no entry in Accounts gets an empty account.
                    for (int i = 0; i < list_symbol.Count; i++)
                    {
                        var symbol = list_symbol[i];
                        var account = "";
                        if (list_account.Count > i)
                            account = list_account[i];

                        var symbol_item = new SymbolItemView(parent.spreadTradePanelView);
                        var position_effect_item = new SymbolItemView(parent.spreadTradePanelView, 1);

                        // Legs 0 to 4 get IDs A to E, the keys
                        // SpreadTradePanelView.GetSpreadAccount uses to fill its per-leg fields; a
                        // sixth or later leg keeps the view model's initial ID.
                        switch (i)
                        {
                            case 0:
                                symbol_item.viewModel.ID = "A";
                                position_effect_item.viewModel.ID = "A";
                                break;
                            case 1:
                                symbol_item.viewModel.ID = "B";
                                position_effect_item.viewModel.ID = "B";
                                break;
                            case 2:
                                symbol_item.viewModel.ID = "C";
                                position_effect_item.viewModel.ID = "C";
                                break;
                            case 3:
                                symbol_item.viewModel.ID = "D";
                                position_effect_item.viewModel.ID = "D";
                                break;
                            case 4:
                                symbol_item.viewModel.ID = "E";
                                position_effect_item.viewModel.ID = "E";
                                break;
                        }

                        parent.spreadTradePanelView.comboBox_spreadAccount.Items.Add(symbol_item);
                        parent.spreadTradePanelView.comboBox_spread_positionEffect.Items.Add(position_effect_item);

                        // An empty account leaves BrokerAcc as the new view set it.
                        if (!string.IsNullOrEmpty(account))
                            symbol_item.viewModel.BrokerAcc = account;

                        symbol_item.viewModel.Symbol = symbol;
                        position_effect_item.viewModel.Symbol = symbol;

                    }

                    // Runs after both lists are rebuilt, so the all-legs combos are derived from
                    // the new legs.
                    parent.spreadTradePanelView.SetAccountForAllSpread();
                    parent.spreadTradePanelView.SetPositionEffectForAllSpread();
                }));
            }
        }

        public void SetParentView(Control control)
        {
            this.ParentView = control;
        }

        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            var ownerMenuItem = sender as MenuItem;
            if (ownerMenuItem != null)
            {
                // Tag holds the column index; a null Tag converts to 0, and out-of-range values
                // are ignored.
                var columnIndex = Convert.ToInt32(ownerMenuItem.Tag);
                if (columnIndex >= 0 && columnIndex < this.spreadInfoDataGrid.Columns.Count)
                {
                    this.spreadInfoDataGrid.Columns[columnIndex].Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Same index rule as MenuItem_Checked, but collapses the column.
        /// </summary>
        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            var ownerMenuItem = sender as MenuItem;
            if (ownerMenuItem != null)
            {
                var columnIndex = Convert.ToInt32(ownerMenuItem.Tag);
                if (columnIndex >= 0 && columnIndex < this.spreadInfoDataGrid.Columns.Count)
                {
                    this.spreadInfoDataGrid.Columns[columnIndex].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Sets every column, hidden ones included, to Auto so each width fits its content.
        /// </summary>
        private void menuItem_AdjustColumnWidth_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.spreadInfoDataGrid.Columns)
            {
                item.Width = DataGridLength.Auto;
            }
        }

        /// <summary>
        /// Does nothing when ParentView is not a SpreadTechChartView.
        /// </summary>
        private void menuItem_OpenSpreadTrade_Click(object sender, RoutedEventArgs e)
        {
            (this.ParentView as SpreadTechChartView)?.OpenSpreadTrade();
        }
    }
}
