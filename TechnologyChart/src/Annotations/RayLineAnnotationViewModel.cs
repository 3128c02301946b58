/*
 * View model whose ViewType makes the chart build a RayAnnotation.
 */
using SciChart.Charting.Model.ChartSeries;
using System;

namespace TechnologyChart.Annotations
{
    public class RayLineAnnotationViewModel : LineAnnotationViewModel
    {
        public override Type ViewType => typeof(RayAnnotation);
    }
}
