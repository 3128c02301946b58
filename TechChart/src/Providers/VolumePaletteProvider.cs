/*
 * Colors each point of a SciChart series by whether the matching bar in an OHLC series closed at
 * or above its open: up stroke and fill when it did, down ones otherwise. The OHLC series is read
 * at the same index as the rendered point, so the two must stay aligned. With no OHLC series, or
 * an empty one, both overrides return null and the default colors apply.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace TechChart.Providers
{
    public class VolumePaletteProvider : IFillPaletteProvider, IPaletteProvider,
    IStrokePaletteProvider
    {
        private readonly OhlcDataSeries<System.DateTime, double> _priceSeries;
        private readonly Color _upWick;
        private readonly Color _downWick;
        private readonly Brush _upFill;
        private readonly Brush _downFill;

        public OhlcDataSeries<System.DateTime, double> PriceSeries
        {
            get
            {
                return _priceSeries;
            }
        }

        public VolumePaletteProvider(OhlcDataSeries<System.DateTime, double> priceSeries,
            Color upWick, Color downWick,
            Brush upFill, Brush downFill)
        {
            _priceSeries = priceSeries;
            _upWick = upWick;
            _downWick = downWick;
            _upFill = upFill;
            _downFill = downFill;
        }

        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {

        }

        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (_priceSeries == null || _priceSeries.Count == 0)
                return null;

            // Equal open and close counts as up; for example open 10 and close 10 give the up
            // stroke.
            return _priceSeries.CloseValues[index] >= _priceSeries.OpenValues[index] ?
                _upWick : _downWick;
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (_priceSeries == null || _priceSeries.Count == 0)
                return null;

            return _priceSeries.CloseValues[index] >= _priceSeries.OpenValues[index] ?
               _upFill : _downFill;
        }
    }
}
