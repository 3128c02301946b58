/*
 * A measuring overlay for a span in both directions: a composite of a filled box over its whole
 * area and two dashed arrows in Relative coordinates. One arrow runs horizontally at mid-height
 * from edge to edge, and the other runs vertically at mid-width across the full height. The
 * counted move phase comes from CustomCompositeAnnotationBase.
 */
using TechChart.Utilities;
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System.Windows.Controls;
using System.Windows.Media;

namespace TechChart.Annotations
{
    public class MeasureXyAnnotation : CustomCompositeAnnotationBase
    {
        public MeasureXyAnnotation()
        {
            // Unlike MeasureXAnnotation there are no edge lines; the two arrows cross at the
            // relative point (0.5, 0.5), the centre of the measured area.
            var annotations = new ObservableCollection<IAnnotationViewModel>
            {
                new BoxAnnotationViewModel
                {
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
                new LineArrowAnnotationViewModel
                {
                    Stroke = GlobalFunction.GetStringColor("#88BADAFF"),
                    StrokeThickness = 1,
                    StrokeDashArray= new DoubleCollection() { 2, 4 },
                    CoordinateMode = AnnotationCoordinateMode.Relative,
                    X1 = 0.5,
                    X2 = 0.5,
                    Y1 = 0,
                    Y2 = 1
                },
            };

            this.Annotations = annotations;
        }
    }
}
