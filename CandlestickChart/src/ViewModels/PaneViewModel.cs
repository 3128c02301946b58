/*
 * A concrete pane type that adds nothing to PaneViewModelBase. It only passes the owning
 * multi-pane view model to the base constructor.
 */
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.Concurrent;
using CandlestickChart.Models;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.ChartModifiers;

namespace CandlestickChart.ViewModels
{
  public class PaneViewModel : PaneViewModelBase
  {
    public PaneViewModel(MultiPaneViewModel parentMultiPane)
      : base(parentMultiPane)
    {
    }
  }
}
