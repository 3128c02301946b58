// TechChart's class of the same name, in SpreadTechChart's namespace.
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// A horizontal line annotation that shows a value label at the right edge but cannot be edited
    /// or left selected. The constructor sets a dotted line in the given color, with a label text
    /// color derived from that color, and subscribes to its own PropertyChanged. Whenever
    /// IsEditable or IsSelected turns true, the handler turns both back to false at once.
    /// </summary>
    class MyHorizontalLineAnnotation : HorizontalLineAnnotationViewModel
    {
        public MyHorizontalLineAnnotation(Color bg, string labelFormat)
        {
            this.PropertyChanged += MyHorizontalLineAnnotation_PropertyChanged;
            this.IsEditable = false;
            this.IsHidden = false;
            this.ShowLabel = true;
            this.IsSelected = false;
            this.CanEditText = false;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.FontSize = 12;
            this.StrokeThickness = 1;
            this.Stroke = bg;
            this.Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(bg));
            this.StrokeDashArray = new DoubleCollection { 2, 6 };
            this.LabelPlacement = LabelPlacement.Right;
            this.LabelTextFormatting = labelFormat;
        }

        private void MyHorizontalLineAnnotation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Setting both to false raises PropertyChanged again, but then neither condition
            // holds, so the handler does not loop.
            if ((e.PropertyName == nameof(IsEditable) && IsEditable) ||
                (e.PropertyName == nameof(IsSelected) && IsSelected))
            {
                this.IsEditable = false;
                this.IsSelected = false;
            }
        }
    }
}
