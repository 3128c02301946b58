using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SymbolPicker.Views
{
    /// <summary>
    /// The product selector window's picker: exchange and class choice, the class's symbols, OK and Cancel.
    /// strategyItems holds the strategy legs the symbol pickers add on ShowSymbolPicker, shared by every picker.
    /// </summary>
    public partial class SymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        public static ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();
        private readonly SymbolInfoPickerViewModel _viewModel;

        public SymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = this.DataContext as BaseViewModel;
            _viewModel = this.DataContext as SymbolInfoPickerViewModel;
            // The symbols the window names (ProductSelectorWindowMode_SelectSymbol_) start selected.
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "DefaultSelectSymbolList")
                    foreach (SymbolInfoBase symbolInfo in _viewModel.ItemsSource.Where(i => _viewModel.DefaultSelectSymbolList.Contains(i.Symbol)))
                        dataGrid_symbol.SelectedItems.Add(symbolInfo);
            };
        }

        private void DataGrid_symbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.SelectedSymbolInfos = dataGrid_symbol.SelectedItems.Cast<SymbolInfoBase>().ToList();
        }

        private void SelectAll_Button_Click(object sender, RoutedEventArgs e)
        {
            dataGrid_symbol.SelectAll();
        }

        /// <summary>Asks this picker for its selection (ShowSymbolPicker, a non-string Args): in window mode it goes
        /// to the window (SymbolPickerReturn_) and the window closes.</summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, channel) { Args = IsAddNewTab };
            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.ShowSymbolPicker);
            eventPlatform.Publish(eventPlatformArgs);
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
