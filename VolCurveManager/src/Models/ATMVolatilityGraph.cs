/*
 * Holds the state of one ATM volatility chart as plain settable properties and does no work of its
 * own. It collects the display flags, the visible index range, the line series with their selector
 * items, the date annotations and the two axis label providers, so a view model can fill one
 * object and a view can bind to it.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using VolCurveManager.Providers;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    /// <summary>
    /// Every property starts null or false and is only assigned by callers. YAxisLabelProvider is
    /// typed as LabelProviderBase, so either the percentage or the raw Y-axis provider can be
    /// swapped in without changing this type.
    /// </summary>
    public class ATMVolatilityGraph
    {
        public int ChartPeriod { get; set; }
        /// <summary>
        /// 是否為百分比模式
        /// </summary>
        public bool IsPercentageMode { get; set; }
        /// <summary>
        /// 是否為一日模式
        /// </summary>
        public bool IsOneDayMode { get; set; }
        /// <summary>
        /// 是否處於讀取中
        /// </summary>
        public bool IsLoading { get; set; }
        /// <summary>
        /// 當前可視的區間
        /// </summary>
        public IndexRange VisibleRange { get; set; }
        /// <summary>
        /// 圖表線條系列
        /// </summary>
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }
        /// <summary>
        /// TabItem的控制項目
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }
        /// <summary>
        /// 顯示當天日期
        /// </summary>
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }
        /// <summary>
        /// X軸格式
        /// </summary>
        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider { get; set; }
        /// <summary>
        /// Y軸格式
        /// </summary>
        public LabelProviderBase YAxisLabelProvider { get; set; }
    }
}
