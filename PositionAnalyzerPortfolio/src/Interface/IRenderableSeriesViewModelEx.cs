/*
 * Extends SciChart's renderable series view model with commands for changing a series' visibility
 * and color.
 */
using System.Windows.Input;

using SciChart.Charting.Model.ChartSeries;

namespace PositionAnalyzerPortfolio.Interface
{
    public interface IRenderableSeriesViewModelEx : IRenderableSeriesViewModel
    {
        public ICommand VisibleChangeCommand { get; }

        public ICommand ColorChangeCommand { get; }
    }
}
