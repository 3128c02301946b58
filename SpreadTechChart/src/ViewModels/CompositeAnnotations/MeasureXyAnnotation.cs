/*
 * Builds a composite annotation that measures both axes: a filled box crossed by two dashed
 * arrows, one horizontal at half height and one vertical at half width. Relative coordinates tie
 * every part to the composite's own bounds, so 0 and 1 follow its edges as it is resized.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.CompositeAnnotations
{
    public class MeasureXyAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureXyAnnotation() : base()
        {
            // Define the crossing arrows and the box span.
            var measureXY = new ObservableCollection<IAnnotationViewModel>
            {
                new BoxAnnotationViewModel {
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
                new LineArrowAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection{2,4},
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0.5, X2 = 0.5, Y1 = 0, Y2 = 1
                },
            };

            // The finished collection replaces the inherited Annotations in a single assignment.
            Annotations = measureXY;
        }
    }
}
