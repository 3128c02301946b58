/*
 * Concrete pane type that adds nothing to its base; it only passes the parent graph view model on
 * to the base constructor.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Framework;
using SpreadTechChart.ViewModels.Indicators;
using System.Runtime.CompilerServices;

namespace SpreadTechChart.ViewModels.ChartPanes
{
    class ChartPaneViewModel : ChartPaneViewModelBase
    {
        public ChartPaneViewModel( SpreadTechChartGraphViewModel parentViewModel) : base(parentViewModel)
        {

        }
    }
}
