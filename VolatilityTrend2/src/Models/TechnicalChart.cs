/*
 * Plain property bag for one chart panel: layout flags, titles, the main view model, its line
 * series, line status items, annotations, Y axis label provider and series data.
 */
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    class TechnicalChart
    {
        public double Height { get; set; }
        public bool IsLoading { get; set; }
        public bool IsShowXAxis { get; set; }
        public bool Visible { get; set; }
        public string ChartName { get; set; }
        public string SubTitle { get; set; }
        /// <summary>
        /// These are plain auto-properties that raise no change notifications, so bindings to this
        /// class directly would not see later updates.
        /// </summary>
        public string SyncedSciChartKey { get; set; }
        public IMainViewModelProperty MainViewModel { get; set; }
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }
        public ObservableCollection<ChartLineControlViewModel> LineStatusItem { get; set; }
        public ObservableCollection<IAnnotationViewModel> Annotations { get; set; }
        public LabelProviderBase YAxisLabelProvider { get; set; }
        public ChartDataObject SeriesData { get; set; }
    }
}
