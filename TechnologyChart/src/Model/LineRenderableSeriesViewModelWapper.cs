/*
 * Feeds bars into an XY series of doubles that keeps each bar beside its point. Every append,
 * batch insert or update puts the close in, runs CheckDataSeriesYValueSource and then moves the
 * last-price line. Batch inserts also raise the loading events around the insert.
 */
using System.Collections.Generic;
using Predefine.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using TechnologyChart.DataStruct;
using static TechnologyChart.DataStruct.LineThicknessTypeEmun;

namespace TechnologyChart.Model
{
    /// <summary>
    /// A symbol drawn as a line of one bar value (close by default; the style editor picks open,
    /// high, low, volume or an average).
    /// </summary>
    public class LineRenderableSeriesViewModelWapper : LineRenderableSeriesViewModelWapperBase
    {
        private readonly XyKDataDataSeries<double> noBoxingDataSeries = new XyKDataDataSeries<double>();

        public LineRenderableSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel(), isMain)
        {
            // The series is named and attached before RestoreDefaultStyleExecute runs; that method
            // sets LastPriceLineColor to LightBlue, which equals the initial value, so the
            // last-price line is not touched while the series is still empty.
            noBoxingDataSeries.SeriesName = GetYValueName();
            renderableSeriesViewModel.DataSeries = noBoxingDataSeries;
            RestoreDefaultStyleExecute();
        }

        protected override void Append(KData kData)
        {
            noBoxingDataSeries.Append(kData.Close.ToDouble(), kData);
            CheckDataSeriesYValueSource();
            SetLastPriceLine();
        }

        protected override void InsertRange(IEnumerable<KData> kDataList)
        {
            var list = ConvertKDataList(kDataList);
            // An empty series gets the batch appended and reports isFirst; otherwise the batch
            // goes in front of the existing points at index 0.
            bool append = noBoxingDataSeries.Count == 0;
            InvokeDataLoading(append);
            if (append)
            {
                noBoxingDataSeries.AppendRange(list);
            }
            else
            {
                noBoxingDataSeries.InsertRange(0, list);
            }

            // The last-price line is moved only after the insert, because when the series was
            // empty the new points are its last ones.
            CheckDataSeriesYValueSource();
            SetLastPriceLine();
            InvokeDataLoaded(append);
        }

        protected override void Update(KData kData)
        {
            noBoxingDataSeries.Update(kData.Close.ToDouble(), kData);
            CheckDataSeriesYValueSource();
            SetLastPriceLine();
        }

        protected override void RestoreDefaultStyleExecute()
        {
            base.RestoreDefaultStyleExecute();
            Stroke = Colors.LightBlue;
            LastPriceLineColor = Colors.LightBlue;
            LineType = 0;
            LineThicknessType = Small;
        }
    }
}
