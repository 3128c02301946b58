/*
 * Colours each bar by the candle at the same index in an OHLC series. A close at or above the open
 * takes the up stroke and fill; anything else takes the down ones. With open 10, close 10 gives up
 * and close 9.5 gives down. A NaN price fails the comparison and gives down. Both overrides return
 * null while the series is missing or empty.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Media;

namespace SpreadTechChart.Providers
{
    public class VolumePaletteProvider : IFillPaletteProvider, IPaletteProvider, IStrokePaletteProvider
    {
        private readonly OhlcDataSeries<System.DateTime, double> _priceSeries;
        private readonly Color _upWick;
        private readonly Color _downWick;
        private readonly Brush _upFill;
        private readonly Brush _downFill;

        public OhlcDataSeries<System.DateTime, double> PriceSeries => _priceSeries;

        public VolumePaletteProvider(OhlcDataSeries<System.DateTime, double> priceSeries, Color upWick, Color downWick, Brush upFill, Brush downFill)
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
            if (this._priceSeries == null || this._priceSeries.Count == 0)
            {
                return null;
            }
            // The index reads CloseValues and OpenValues directly, so the OHLC series must cover
            // every drawn bar.
            return this._priceSeries.CloseValues[index] >= this._priceSeries.OpenValues[index] ? this._upWick : this._downWick;
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (this._priceSeries == null || this._priceSeries.Count == 0)
            {
                return null;
            }
            return this._priceSeries.CloseValues[index] >= this._priceSeries.OpenValues[index] ? this._upFill : this._downFill;
        }
    }
}
