/*
 * Line annotation view model whose ViewType makes the chart build MagentLineAnnotationForMvvm.
 * That view lets the base Update place the line first, then calls AlignNear so both ends snap to
 * bar prices in magnet mode.
 */
using SciChart.Charting.Model.ChartSeries;
using System;

namespace TechnologyChart.Annotations
{
    public class MagentLineAnnotationViewModel : LineAnnotationViewModel
    {
        public override Type ViewType => typeof(MagentLineAnnotationForMvvm);
    }
    public class MagentLineAnnotationForMvvm : SciChart.Charting.Visuals.Annotations.LineAnnotationForMvvm
    {
        public override void Update(SciChart.Charting.Numerics.CoordinateCalculators.ICoordinateCalculator<double> xCoordinateCalculator, SciChart.Charting.Numerics.CoordinateCalculators.ICoordinateCalculator<double> yCoordinateCalculator)
        {
            base.Update(xCoordinateCalculator, yCoordinateCalculator);

            AnnotationExtension.AlignNear(this);
        }
    }
}
