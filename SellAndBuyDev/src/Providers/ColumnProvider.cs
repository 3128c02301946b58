/*
 * Colours each column of a chart series by sign. SciChart calls OnBeginSeriesDraw before it draws,
 * and that call caches the series data. The two override methods then read the Y value at each
 * point index.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SellAndBuyDev.Providers
{
    class ColumnProvider : IStrokePaletteProvider, IFillPaletteProvider
    {
        private XyDataSeries<DateTime, double> _sourceData;

        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {
            // The cast throws InvalidCastException unless the series holds DateTime X values and
            // double Y values.
            _sourceData = (XyDataSeries<DateTime, double>)rSeries.DataSeries;
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, SciChart.Charting.Model.DataSeries.IPointMetadata metadata)
        {
            // Values above zero are red. Zero and negative values are green, and the stroke colour
            // below uses the same rule.
            return _sourceData.YValues[index] > 0.0 ? Brushes.Red : Brushes.Green;
        }

        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, SciChart.Charting.Model.DataSeries.IPointMetadata metadata)
        {
            return _sourceData.YValues[index] > 0.0 ? Colors.Red : Colors.Green;
        }
    }
}
