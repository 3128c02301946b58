/*
 * Colors each column of a SciChart series by the sign of the matching Y value in a supplied
 * XyDataSeries: values of zero or more get the up stroke and brush, negatives the down ones.
 * Returning null from either override leaves the series' default color, which happens when no
 * price series is set or it is empty.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace TechChart.Providers
{
    public class ColumnPaletteProvider : IFillPaletteProvider, IPaletteProvider,
    IStrokePaletteProvider
    {
        private readonly XyDataSeries<System.DateTime, double> _priceSeries;
        private readonly Color _upWick;
        private readonly Color _downWick;
        public readonly Brush UpFill;
        public readonly Brush DownFill;

        public XyDataSeries<System.DateTime, double> PriceSeries
        {
            get
            {
                return _priceSeries;
            }
        }

        public ColumnPaletteProvider(XyDataSeries<System.DateTime, double> priceSeries,
            Color upWick, Color downWick,
            Brush upFill, Brush downFill)
        {
            _priceSeries = priceSeries;
            _upWick = upWick;
            _downWick = downWick;
            UpFill = upFill;
            DownFill = downFill;
        }

        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {

        }

        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            // The index is used directly on the price series, so it must hold a point for every
            // rendered index.
            if (_priceSeries == null || _priceSeries.Count == 0)
                return null;

            // For example, a Y value of 0 picks the up stroke and -0.5 the down stroke.
            return _priceSeries.YValues[index] >= 0 ?
                _upWick : _downWick;
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (_priceSeries == null || _priceSeries.Count == 0)
                return null;

            return _priceSeries.YValues[index] >= 0 ?
               UpFill : DownFill;
        }
    }
}
