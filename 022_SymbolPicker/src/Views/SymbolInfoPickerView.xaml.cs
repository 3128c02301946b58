using Puzzle.Interfaces.Infrastructure;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System.Collections.ObjectModel;

namespace SymbolPicker.Views
{
    /// <summary>
    /// The strategy picker: the legs the symbol pickers add on ShowSymbolPicker, shared by every picker.
    /// </summary>
    public partial class SymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        public static ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();

        public SymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = this.DataContext as BaseViewModel;
        }
    }
}
