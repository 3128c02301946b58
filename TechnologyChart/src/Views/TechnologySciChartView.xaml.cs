using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using TechnologyChart.ViewModels;

namespace TechnologyChart.Views
{
    /// <summary>
    /// The chart's panes (ChartViewModel.SciChartSurfaceViewModelItemsSource), one surface each,
    /// stacked; each pane's view model is given its surface once it is loaded.
    /// </summary>
    public partial class TechnologySciChartView : UserControl
    {
        public TechnologySciChartView()
        {
            InitializeComponent();
        }

        private void SciChartSurface_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is SciChartSurface surface && surface.DataContext is SciChartSurfaceViewModelBase viewModel)
            {
                viewModel.SciChartSurface = surface;
            }
        }
    }
}
