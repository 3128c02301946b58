using Puzzle.Interfaces.Infrastructure;
using SymbolPicker.ViewModels;

namespace SymbolPicker.Views
{
    /// <summary>
    /// The option symbol grid: call months, strikes and put months of one class, with the
    /// at-the-money rows marked from the underlying's quotes.
    /// </summary>
    public partial class OptionsSymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        private const double RowHeight = 25;
        private readonly OptionsSymbolInfoPickerViewModel _viewModel;

        public OptionsSymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = this.DataContext as BaseViewModel;
            _viewModel = this.DataContext as OptionsSymbolInfoPickerViewModel;
            _viewModel.view = this;
            _viewModel.SetService();
            Unloaded += (s, e) => _viewModel.UnSetService();
        }

        /// <summary>Scrolls the grid so that strike row n shows; a negative n leaves it where it is.</summary>
        public void ScrollContent(int n)
        {
            if (n < 0)
                return;
            this.Dispatcher.BeginInvoke(new System.Action(() => scrollViewer.ScrollToVerticalOffset(n * RowHeight)));
        }
    }
}
