using PositionTracker.ViewModels;
using System.Windows.Controls;

namespace PositionTracker.Views
{
    /// <summary>
    /// One symbol of the hedge popup's list box; PositionTrackerView fills its view model.
    /// </summary>
    public partial class SymbolItem : UserControl
    {
        public SymbolItemViewModel viewModel;
        public SymbolItem()
        {
            InitializeComponent();
            viewModel = (this.DataContext as SymbolItemViewModel);
        }
    }
}
