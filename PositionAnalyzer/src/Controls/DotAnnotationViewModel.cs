/*
 * Describes a point marker for SciChart's view-model annotation binding: DotAnnotationView renders
 * it, and every new instance sits on the primary X and Y axes with Y1 at zero, centred on its
 * anchor point.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System;

namespace PositionAnalyzer.Controls
{
    /// <summary>
    /// 折线图标点
    /// </summary>
    public class DotAnnotationViewModel : CustomAnnotationViewModel
    {
        public override Type ViewType { get { return typeof(DotAnnotationView); } }

        /// <summary>
        /// 折线图标点ViewModel的构造方法
        /// </summary>
        public DotAnnotationViewModel()
        {
            XAxisId = "PrimaryXAxis";
            YAxisId = "PrimaryYAxis";
            Y1 = 0;
            HorizontalAnchorPoint = HorizontalAnchorPoint.Center;
            VerticalAnchorPoint = VerticalAnchorPoint.Center;
        }
    }
}
