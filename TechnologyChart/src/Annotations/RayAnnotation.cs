/*
 * Line annotation drawn as a full line across the modifier surface through its two anchor points,
 * not as a segment between them. OnApplyTemplate takes the visible line and the ghost line from
 * the template, Update snaps anchors through AlignNear, and PlaceAnnotation extends the line to
 * the surface edges and writes the same endpoints to both lines.
 */
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Annotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TechnologyChart.Annotations
{
    public class RayAnnotation : LineAnnotationForMvvm
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // PlaceAnnotation writes to these parts, so the template must be applied before the
            // annotation is placed.
            AnnotationRoot = base.GetAndAssertTemplateChild<Grid>("PART_LineAnnotationRoot");
            _line = base.GetAndAssertTemplateChild<Line>("PART_Line");
            _ghostLine = base.GetAndAssertTemplateChild<Line>("PART_GhostLine");
        }

        public override void Update(ICoordinateCalculator<double> xCoordinateCalculator, ICoordinateCalculator<double> yCoordinateCalculator)
        {
            base.Update(xCoordinateCalculator, yCoordinateCalculator);

            AnnotationExtension.AlignNear(this);
        }

        protected override void PlaceAnnotation(AnnotationCoordinates coordinates)
        {
            // Slope k and intercept b are computed in pixel space. Equal X coordinates make k
            // infinite, or NaN when the Y coordinates are also equal.
            var k = (coordinates.Y1Coord - coordinates.Y2Coord) / (coordinates.X1Coord - coordinates.X2Coord);
            var b = coordinates.Y1Coord - k * coordinates.X1Coord;

            // A vertical line is drawn through X1 from the top of the surface to the bottom.
            if (double.IsNaN(k) || double.IsInfinity(k))
            {
                _line.X1 = coordinates.X1Coord;
                _line.Y1 = 0;
                _line.X2 = coordinates.X1Coord;
                _line.Y2 = this.ParentSurface.ModifierSurface.ActualHeight;
                _ghostLine.X1 = coordinates.X1Coord;
                _ghostLine.Y1 = 0;
                _ghostLine.X2 = coordinates.X1Coord;
                _ghostLine.Y2 = this.ParentSurface.ModifierSurface.ActualHeight;
            }
            else
            {
                // Starts at the left and right edges; any end that falls outside the height is
                // clamped to the top or bottom, and x is solved from y. Example: width 400, height
                // 300, k 1, b -50 gives y -50 at x 0, clamped to (50,0), and y 350 at x 400,
                // clamped to (350,300).
                var x1 = 0d;
                var x2 = this.ParentSurface.ModifierSurface.ActualWidth;
                var y1 = k * x1 + b;
                var y2 = k * x2 + b;

                if (y1 < 0 || y1 > this.ParentSurface.ModifierSurface.ActualHeight)
                {
                    y1 = y1 < 0 ? 0 : this.ParentSurface.ModifierSurface.ActualHeight;
                    x1 = (y1 - b) / k;
                }

                if (y2 < 0 || y2 > this.ParentSurface.ModifierSurface.ActualHeight)
                {
                    y2 = y2 < 0 ? 0 : this.ParentSurface.ModifierSurface.ActualHeight;
                    x2 = (y2 - b) / k;
                }

                _line.X1 = x1;
                _line.Y1 = y1;
                _line.X2 = x2;
                _line.Y2 = y2;
                _ghostLine.X1 = x1;
                _ghostLine.Y1 = y1;
                _ghostLine.X2 = x2;
                _ghostLine.Y2 = y2;
            }
        }

        private Line _line;
        private Line _ghostLine;
    }
}
