/*
 * Palette provider that colours each column by the sign of the Y value at the same index in a
 * separate XyDataSeries. Zero or positive values take the up stroke and fill; negative values take
 * the down ones. While that series is missing or empty, both overrides return null.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows.Media;

namespace SpreadTechChart.Providers
{
    public class ColumnPaletteProvider : IFillPaletteProvider, IPaletteProvider, IStrokePaletteProvider
    {
        private readonly XyDataSeries<DateTime, double> _priceSeries;
        private readonly Color _upWick;
        private readonly Color _downWick;

        public XyDataSeries<DateTime, double> PriceSeries => _priceSeries;

        /// <summary>
        /// Fill brushes are public read-only fields, while the wick colours stay private.
        /// </summary>
        public readonly Brush UpFill;
        public readonly Brush DownFill;

        public ColumnPaletteProvider(XyDataSeries<DateTime, double> priceSeries, Color upWick, Color downWick, Brush upFill, Brush downFill)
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
            if (_priceSeries == null || _priceSeries.Count == 0)
            {
                return null;
            }
            // The drawn point's index reads YValues directly, so the price series must hold at
            // least as many points as the rendered series.
            return ((_priceSeries.YValues[index] >= 0.0) ? _upWick : _downWick);
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (_priceSeries == null || _priceSeries.Count == 0)
            {
                return null;
            }
            // The negated >= test sends NaN to DownFill, as the stroke test does. Examples: -0.5
            // gives down, 0 gives up, NaN gives down.
            if (!(_priceSeries.YValues[index] >= 0.0))
            {
                return DownFill;
            }
            return UpFill;
        }
    }
}
