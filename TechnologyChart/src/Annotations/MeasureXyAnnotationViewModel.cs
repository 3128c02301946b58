/*
 * View model that makes the chart render its annotation as MeasureXyAnnotation.
 */
using SciChart.Charting.Model.ChartSeries;
using System;

namespace TechnologyChart.Annotations
{
    public class MeasureXyAnnotationViewModel : CompositeAnnotationViewModel
    {
        public override Type ViewType => typeof(MeasureXyAnnotation);
    }
}
