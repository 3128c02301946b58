/*
 * Draws bars as OHLC bars or candlesticks from an OhlcKDataDataSeries, which stores every bar next
 * to its point so the palette and the legend can read whole bars. Appends, batch inserts and
 * updates change the series and then move the last-price line. UpdateDataSeriesInfo fills the four
 * legend rows by index, so their order must stay Open, High, Low, Close.
 */
using System;
using System.Collections.Generic;
using Predefine.Utilities;
using System.Collections.ObjectModel;
using System.Linq;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;
using TechnologyChart.SciChartPaletteProvider;

namespace TechnologyChart.Model
{
    /// <summary>
    /// A symbol drawn as OHLC bars or candles, coloured up/down by the palette (red up, green down);
    /// the legend shows open, high, low and close of the bar under the cursor (else the last bar).
    /// </summary>
    public class OhlcRenderableSeriesViewModelWapper : LastPriceLineRenderableSeriesViewModelWapper
    {
        private readonly OhlcKDataDataSeries noBoxingDataSeries = new OhlcKDataDataSeries();
        private readonly UpDownSciChartPaletteProvider paletteProvider = new UpDownSciChartPaletteProvider();

        /// <summary>
        /// Only Candles gets the candlestick view model; every other type passed here gets the OHLC
        /// one.
        /// </summary>
        public OhlcRenderableSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, RenderableSeriesTypeEnum renderableSeriesType, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels, renderableSeriesType == RenderableSeriesTypeEnum.Candles ? new CandlestickRenderableSeriesViewModel() : new OhlcRenderableSeriesViewModel(), isMain)
        {
            renderableSeriesViewModel.DataSeries = noBoxingDataSeries;
            renderableSeriesViewModel.PaletteProvider = paletteProvider;
            foreach (var name in new[] { "Open", "High", "Low", "Close" })
            {
                DataSeriesInfoItemsSource.Add(new DataSeriesInfo { Name = name });
            }
        }

        protected override void Append(KData kData)
        {
            noBoxingDataSeries.Append(kData);
            SetLastPriceLine();
        }

        protected override void InsertRange(IEnumerable<KData> kDataList)
        {
            var list = kDataList.ToList();
            bool append = noBoxingDataSeries.Count == 0;
            InvokeDataLoading(append);
            // The batch always goes in at index 0, which on an empty series is the same as
            // appending; isFirst tells listeners which of the two cases it was.
            noBoxingDataSeries.InsertRange(0, list);
            SetLastPriceLine();
            InvokeDataLoaded(append);
        }

        protected override void Update(KData kData)
        {
            noBoxingDataSeries.Update(kData);
            SetLastPriceLine();
        }

        protected override void UpdateDataSeriesInfo(int xIndex)
        {
            if (noBoxingDataSeries.Count == 0)
            {
                foreach (var info in DataSeriesInfoItemsSource)
                {
                    info.Value = "-";
                }

                return;
            }

            // An index outside the series falls back to the last bar: with 50 bars, an index of -1
            // or 73 both show bar 49.
            var kData = noBoxingDataSeries.GetKDate(xIndex >= 0 && xIndex < noBoxingDataSeries.Count ? xIndex : noBoxingDataSeries.Count - 1);
            var format = KDataMaker?.ValueFormat;
            DataSeriesInfoItemsSource[0].Value = GetValueString(kData.Open.ToDouble(), format);
            DataSeriesInfoItemsSource[1].Value = GetValueString(kData.High.ToDouble(), format);
            DataSeriesInfoItemsSource[2].Value = GetValueString(kData.Low.ToDouble(), format);
            DataSeriesInfoItemsSource[3].Value = GetValueString(kData.Close.ToDouble(), format);
        }
    }

    /// <summary>
    /// OHLC points of bars, each keeping its bar (for the up/down palette).
    /// </summary>
    public class OhlcKDataDataSeries : OhlcDataSeries<DateTime, double>, IKDataSeries
    {
        /// <summary>
        /// Kept parallel to the base series' points, so index i here holds the bar of point i;
        /// every method that changes points changes this list at the same index.
        /// </summary>
        private readonly List<KData> kDataValues = new List<KData>();

        public List<KData> KDataValues => kDataValues;

        public void Append(KData kData)
        {
            Append(kData.DataDateTime, kData.Open.ToDouble(), kData.High.ToDouble(), kData.Low.ToDouble(), kData.Close.ToDouble());
            kDataValues.Add(kData);
        }

        public void InsertRange(int startIndex, IList<KData> list)
        {
            // Each Select walks the list once, five times in all, and the bars then go in at the
            // same start index.
            InsertRange(startIndex, list.Select(k => k.DataDateTime), list.Select(k => k.Open.ToDouble()), list.Select(k => k.High.ToDouble()), list.Select(k => k.Low.ToDouble()), list.Select(k => k.Close.ToDouble()));
            kDataValues.InsertRange(startIndex, list);
        }

        public void Update(KData kData)
        {
            // A bar whose time is not already in the series is ignored rather than added;
            // otherwise the point is updated by its time and the stored bar is replaced.
            var index = FindIndex(kData.DataDateTime);
            if (index < 0)
            {
                return;
            }

            Update(kData.DataDateTime, kData.Open.ToDouble(), kData.High.ToDouble(), kData.Low.ToDouble(), kData.Close.ToDouble());
            kDataValues[index] = kData;
        }

        public KData GetKDate(DateTime x)
        {
            var index = FindIndex(x);
            // Returns null when no point has that time.
            return index < 0 ? null : kDataValues[index];
        }

        public KData GetKDate(int index)
        {
            // There is no range check, so an index outside 0..Count-1 throws.
            return kDataValues[index];
        }

        public bool Contains(KData kData)
        {
            // Searches the stored bars using KData's equality.
            return kDataValues.Contains(kData);
        }

        public override void Clear()
        {
            // Both stores are cleared together so they cannot fall out of step.
            base.Clear();
            kDataValues.Clear();
        }
    }
}
