/*
 * Builds a composite chart annotation for measuring a vertical span. Four child annotation view
 * models are placed in coordinates relative to the composite's own bounds, so they stretch and
 * move with it. A shaded box fills the whole area, a dashed arrow runs down its middle, and two
 * solid lines mark the Y=0 and Y=1 edges.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System.Collections.ObjectModel;
using System.Windows.Media;
using TechChart.Utilities;

namespace TechChart.Annotations
{
    public class MeasureYAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureYAnnotation()
        {
            // In relative mode 0 maps to one edge and 1 to the opposite edge, so X=0.5 centres the
            // arrow horizontally at any annotation width.
            var data = new ObservableCollection<IAnnotationViewModel> {
                new BoxAnnotationViewModel() {
                    Background = new SolidColorBrush(@"#22BADAFF".GetStringColor()),
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0, X2 = 1, Y1= 0, Y2=1
                },
                new LineArrowAnnotationViewModel {
                    Stroke = @"#88BADAFF".GetStringColor(),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection{ 2,4 },
                    CoordinateMode=AnnotationCoordinateMode.Relative,
                    X1=0.5,
                    X2=0.5,
                    Y1=0,
                    Y2=1
                },
                new LineAnnotationViewModel {
                    Stroke = @"#88BADAFF".GetStringColor(),
                    StrokeThickness = 1,
                    CoordinateMode=AnnotationCoordinateMode.Relative,
                    X1=0,
                    X2=1,
                    Y1=0,
                    Y2=0
                },
                new LineAnnotationViewModel {
                    Stroke = @"#88BADAFF".GetStringColor(),
                    StrokeThickness = 1,
                    CoordinateMode=AnnotationCoordinateMode.Relative,
                    X1=0,
                    X2=1,
                    Y1=1,
                    Y2=1
                },
            };
            this.Annotations = data;
        }
    }
}
