/*
 * Supplies per-point fill brushes and stroke colors for a candle series, coloring each bar as
 * rising or falling from the bar list at the same index. Both overrides apply one rule: close
 * above open means rise, and close below open means drop. When open equals close, the bar is
 * judged against the previous bar's close, walking further back while those also match. Points
 * past the end of the list get Wheat.
 */
using System.Collections.Generic;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Media;
using System;
using CandlestickChart.Models;
namespace CandlestickChart.Tools
{
    public class PaletteProviderEx : IFillPaletteProvider, IStrokePaletteProvider
    {
        private List<KData> _DataList;
        private BrushConverter _Converter;
        private Brush _RiseFillBrsush;
        private Brush _DropFillBrsush;
        private Color _RiseStroke;
        private Color _DropStroke;
        public PaletteProviderEx(List<KData> dataList, Brush riseFillBrush, Brush dropFillBrush, Color riseStroke, Color dropStorke)
        {
            // The list is kept by reference, so bars the owner adds later are colored without
            // rebuilding the provider.
            _DataList = dataList;
            _RiseFillBrsush = riseFillBrush;
            _DropFillBrsush = dropFillBrush;
            // Freezing makes both brushes immutable and shareable across threads. It also freezes
            // the caller's own brush objects, which can no longer be modified.
            _RiseFillBrsush.Freeze();
            _DropFillBrsush.Freeze();
            _RiseStroke = riseStroke;
            _DropStroke = dropStorke;
            _Converter = new BrushConverter();
        }
        #region IFillPaletteProvide
        /// <summary>
        /// Nothing is prepared per draw; every point is evaluated on demand.
        /// </summary>
        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {

        }
        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            try
            {
                if (index < _DataList.Count)
                {
                    // Open 10 and Close 12 give a delta of -2, a rising bar.
                    var delta = _DataList[index].Open - _DataList[index].Close;
                    if (delta > 0d)
                        return _DropFillBrsush;
                    else if (delta < 0d)
                        return _RiseFillBrsush;
                    else
                    {
                        // Only index 2 onward checks the previous close, so a flat bar at index 0
                        // or 1 counts as rising.
                        if (index > 1)
                        {
                            // A flat bar with Open 11 after a previous close of 10 rises, and one
                            // below that close drops. If the open equals the previous close too,
                            // the call recurses with index minus one, reusing that bar's color.
                            if (_DataList[index].Open > _DataList[index - 1].Close)
                                return _RiseFillBrsush;
                            else if (_DataList[index].Open < _DataList[index - 1].Close)
                                return _DropFillBrsush;
                            else
                                return OverrideFillBrush(null, index - 1, null);
                        }
                        else
                            return _RiseFillBrsush;
                    }
                }
                else
                    return new SolidColorBrush(Colors.Wheat);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            try
            {
                if (index < _DataList.Count)
                {
                    var delta = _DataList[index].Open - _DataList[index].Close;
                    if (delta > 0d)
                        return _DropStroke;
                    else if (delta < 0d)
                        return _RiseStroke;
                    else
                    {
                        if (index > 1)
                        {
                            if (_DataList[index].Open > _DataList[index - 1].Close)
                                return _RiseStroke;
                            else if (_DataList[index].Open < _DataList[index - 1].Close)
                                return _DropStroke;
                            else
                                return OverrideStrokeColor(null, index - 1, null);
                        }
                        else
                            return _RiseStroke;
                    }
                }
                else
                    return Colors.Wheat;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion
    }
}
