/*
 * Chart pane view model that adds nothing to its base beyond construction: both constructors
 * funnel into the base with the digits argument fixed at 3. The caller chooses only the parent
 * graph view model and whether a default Y axis is created.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.TradeChart;
using TechChart.Enums;
using TechChart.Providers;
using TechChart.ViewModels.Indicators;
using SciChart.Data.Model;


using TechChart.Utilities;
using SciChart.Core.Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Command;
using System.Windows.Threading;
using SciChart.Charting.ChartModifiers;



namespace TechChart.ViewModels.ChartPanes
{
    class ChartPaneViewModel : ChartPaneViewModelBase
    {
        public ChartPaneViewModel(TechChartGraphViewModel parentViewModel, bool createDefaultYAxis = true) :
            this(parentViewModel, 3, createDefaultYAxis)
        {
        }

        /// <summary>
        /// Private, so no outside caller can pass a digits value other than 3.
        /// </summary>
        private ChartPaneViewModel(TechChartGraphViewModel parentViewModel, int digits, bool createDefaultYAxis = true) :
           base(parentViewModel, digits, createDefaultYAxis)
        {
        }
    }
}
