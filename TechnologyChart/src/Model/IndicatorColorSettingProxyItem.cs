/*
 * Binds a line colour in a settings view straight to the Stroke of one renderable series view
 * model. An edit therefore applies to the chart series at once, and no separate colour is kept
 * here.
 */
using SciChart.Charting.Model.ChartSeries;
using System.Windows.Media;

namespace TechnologyChart.Model
{
    internal class IndicatorColorSettingProxyItem : IndicatorSettingProxyItemBase
    {
        private readonly IRenderableSeriesViewModel renderableSeriesViewModel;

        public Color Color
        {
            get
            {
                // An unset Stroke reads as Transparent.
                if (!renderableSeriesViewModel.Stroke.HasValue)
                {
                    return Colors.Transparent;
                }
                return renderableSeriesViewModel.Stroke.Value;
            }
            set
            {
                // The comparison is made against the nullable Stroke. Setting Transparent on an
                // unset Stroke therefore still assigns it.
                if (renderableSeriesViewModel.Stroke == value)
                {
                    return;
                }
                renderableSeriesViewModel.Stroke = value;
                RaisePropertyChanged();
            }
        }

        public IndicatorColorSettingProxyItem(IRenderableSeriesViewModel renderableSeriesViewModel)
        {
            this.renderableSeriesViewModel = renderableSeriesViewModel;
        }
    }
}
