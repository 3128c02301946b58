/*
 * Ray version of the magnet line. The view model maps to MagentRayAnnotation, which extends
 * RayAnnotation and calls AlignNear after the base Update so both anchors snap to bar prices in
 * magnet mode.
 */
using SciChart.Charting.Model.ChartSeries;
using System;

namespace TechnologyChart.Annotations
{
    public class MagentRayLineAnnotationViewModel : RayLineAnnotationViewModel
    {
        public override Type ViewType => typeof(MagentRayAnnotation);
    }

    public class MagentRayAnnotation : RayAnnotation
    {
        public override void Update(SciChart.Charting.Numerics.CoordinateCalculators.ICoordinateCalculator<double> xCoordinateCalculator, SciChart.Charting.Numerics.CoordinateCalculators.ICoordinateCalculator<double> yCoordinateCalculator)
        {
            base.Update(xCoordinateCalculator, yCoordinateCalculator);

            AnnotationExtension.AlignNear(this);
        }
    }
}
