/*
 * Chart annotation view model whose visual is created from NoMoreDataAnnotationView through the
 * overridden ViewType.
 */
using System;
using SciChart.Core.Extensions;
using SciChart.Charting.Model.ChartSeries;

namespace TechChart.Annotations
{
    public class NoMoreDataAnnotation : CustomAnnotationViewModel
    {
        public override Type ViewType => typeof(NoMoreDataAnnotationView);
    }
}
