using SymbolSearch.ViewModels;
using System.Windows.Controls;

namespace SymbolSearch.Views
{
    /// <summary>
    /// A month chip of the extend popup; the hosting view sets Tag to the month (yyyyMM).
    /// </summary>
    public partial class MonthItem : UserControl
    {
        public MonthItemViewModel viewModel;

        public MonthItem()
        {
            InitializeComponent();
            viewModel = this.DataContext as MonthItemViewModel;
        }
    }
}
