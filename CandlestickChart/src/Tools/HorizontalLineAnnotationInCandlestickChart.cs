/*
 * Horizontal line annotation preset for the candlestick chart. It is visible and not editable,
 * stretched across the chart, with a thin dashed stroke and a black, 12-point label on the right.
 */
using SciChart.Charting.Model.ChartSeries;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;
namespace CandlestickChart.Tools
{
    public class HorizontalLineAnnotationInCandlestickChart : HorizontalLineAnnotationViewModel
    {
        public IRenderableSeriesViewModel Series { get; set; }
        public HorizontalLineAnnotationInCandlestickChart()
        {
            ShowLabel = true;
            IsEditable = false;
            IsHidden = false;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            FontSize = 12;
            StrokeThickness = 1;
            Foreground = new SolidColorBrush(Colors.Black);
            LabelPlacement = LabelPlacement.Right;
            // Dash pattern in units of stroke thickness: 2 drawn, then a 6 gap.
            StrokeDashArray = new DoubleCollection { 2, 6 };
        }
    }
}
