/*
 * Builds a composite annotation for measuring a horizontal span: a filled box, a dashed arrow
 * across its middle and a solid vertical line on each side. Every part uses relative coordinates,
 * so 0 and 1 follow the composite annotation's own edges and the shape stretches as it is resized.
 * Colours come from GlobalFunction.GetStringColor with fixed strings.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    public class MeasureXAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureXAnnotation() : base()
        {
            // Define the horizontal arrow, the vertical boundary lines and the box span.
            var measureX = new ObservableCollection<IAnnotationViewModel>
            {
                new BoxAnnotationViewModel {
                    // The box fills the whole area, the arrow runs left to right at half height (Y
                    // = 0.5), and the two lines sit at X = 0 and X = 1.
                    Background = new SolidColorBrush(GlobalFunction.GetStringColor("#22BADAFF")),
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1 = 0, Y2 = 1 },
                new LineArrowAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection{2,4},
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1 = 0.5, Y2 = 0.5
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 0, Y1 = 0, Y2 = 1
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 1, X2 = 1, Y1 = 0, Y2 = 1
                },
            };
            // The finished collection replaces the inherited Annotations in a single assignment.
            Annotations = measureX;
        }
    }
}
