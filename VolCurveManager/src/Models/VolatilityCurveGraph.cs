/*
 * Holds one volatility chart's state: selector items, SciChart line series and axis marker
 * annotations, plus skew and axis options.
 */
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using VolCurveManager.Enums;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    public class VolatilityCurveGraph
    {
        /// <summary>
        /// Collections start null and must be assigned before binding or adding items.
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }

        public SkewType SkewType { get; set; }
        public bool IsShowStandardStrikePopup { get; set; }
        public bool FlipXAxis { get; set; }
        public bool AutoRange { get; set; }
        /// <summary>
        /// A plain int that starts at zero.
        /// </summary>
        public int StandardStrikeMode { get; set; }
    }
}
