/*
 * A measuring overlay for a horizontal span, built as a composite of four child annotations placed
 * in Relative coordinates, where 0 and 1 mark the edges of the composite's area. A filled box
 * covers the whole area, a dashed arrow runs across its middle from the left edge to the right,
 * and solid vertical lines mark both edges. The counted move phase comes from
 * CustomCompositeAnnotationBase.
 */
using TechChart.Utilities;
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System.Windows.Controls;
using System.Windows.Media;

namespace TechChart.Annotations
{
    public class MeasureXAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureXAnnotation()
        {
            var annotations = new ObservableCollection<IAnnotationViewModel>
            {
                new BoxAnnotationViewModel
                {
                    // All children span 0 to 1 on at least one axis so they stretch with the
                    // composite; the arrow's dash array {2, 4} draws dashes two stroke-thicknesses
                    // long with gaps of four.
                    Background = new SolidColorBrush(GlobalFunction.GetStringColor("#22BADAFF")),

                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0,
                    X2 = 1,
                    Y1 = 0,
                    Y2 = 1
                },
                new LineArrowAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    StrokeDashArray= new DoubleCollection() { 2, 4 },
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0,
                    X2 = 1,
                    Y1 = 0.5,
                    Y2 = 0.5
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0,
                    X2 = 0,
                    Y1 = 0,
                    Y2 = 1
                },
                new LineAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 1,
                    X2 = 1,
                    Y1 = 0,
                    Y2 = 1
                }
            };

            this.Annotations = annotations;
        }
    }
}
