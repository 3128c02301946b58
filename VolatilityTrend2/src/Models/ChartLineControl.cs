/*
 * Holds one chart line's display settings (brush, thickness, visibility, line kind, update kind,
 * Y-axis mode), its name, symbol and value text, and a reference to the owning chart view model.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Media;
using VolatilityTrend2.Enums;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    class ChartLineControl
    {
        public SolidColorBrush LineColor { get; set; }
        public TechnicalChartViewModel ParentChartViewModel { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string Value { get; set; }
        public int LineThickness { get; set; }
        public bool IsLineVisible { get; set; }
        public LineType LineType { get; set; }
        public LineUpdateType LineUpdateType { get; set; }
        public YAxisDisplayType YAxisDisplayType { get; set; }
    }
}
