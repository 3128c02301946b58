/*
 * Builds a composite annotation for measuring a vertical span: a filled box, a dashed arrow down
 * its middle and a solid horizontal line along the top and bottom edges. All parts use relative
 * coordinates, so 0 and 1 track the composite annotation's own edges as it is resized. Colours
 * come from GlobalFunction.GetStringColor with fixed strings.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    public class MeasureYAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureYAnnotation() : base()
        {
            // Define the vertical arrow, the horizontal boundary lines and the box span.
            var measureY = new ObservableCollection<IAnnotationViewModel>
            {
                new BoxAnnotationViewModel {
                    // The box fills the whole area, the arrow runs top to bottom at half width (X
                    // = 0.5), and the two lines sit at Y = 0 and Y = 1.
                    Background = new SolidColorBrush(GlobalFunction.GetStringColor("#22BADAFF")),
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1 = 0, Y2 = 1 },
                new LineArrowAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection{2,4},
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0.5, X2 = 0.5, Y1 = 0, Y2 = 1
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1 = 0, Y2 = 0
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1 = 1, Y2 = 1
                },
            };
            // The finished collection replaces the inherited Annotations in a single assignment.
            Annotations = measureY;
        }
    }
}
