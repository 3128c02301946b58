/*
 * Shows bar data as a filled mountain series whose area is painted with a vertical gradient
 * between two bindable colours. Construction attaches a typed data series that stores each bar's
 * Close as the Y value next to the bar itself, then resets styling to the defaults. Append,
 * InsertRange and Update feed bars into that series and keep the last-price line current.
 */
namespace TechnologyChart.Model
{
    using TechnologyChart.DataStruct;
    using static TechnologyChart.DataStruct.LineThicknessTypeEmun;
    using SciChart.Charting.Model.ChartSeries;
    using System.Collections.ObjectModel;
    using SciChart.Charting.Model.DataSeries;
    using System.Windows.Media;
    using Predefine.Utilities;

    class MountainRenderableSeriesViewModelWapper : LineRenderableSeriesViewModelWapperBase
    {

        /// <summary>
        /// Created once and never replaced; every write from Append, InsertRange and Update goes
        /// here.
        /// </summary>
        private readonly XyKDataDataSeries<double> noBoxingDataSeries = new XyKDataDataSeries<double>();
        private readonly MountainRenderableSeriesViewModel noBoxingViewModel;
        private Color topColor = Colors.LightBlue;
        private Color bottomColor = Colors.DarkBlue;

        public MountainRenderableSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels, new MountainRenderableSeriesViewModel(), isMain)
        {
            // The name is set before the series is attached and comes from the default Close
            // source, since the source setter renames only when the value changes.
            noBoxingDataSeries.SeriesName = GetYValueName();
            renderableSeriesViewModel.DataSeries = noBoxingDataSeries;
            noBoxingViewModel = renderableSeriesViewModel as MountainRenderableSeriesViewModel;
            // The colour fields already hold the defaults, so the TopColor and BottomColor setters
            // exit early here; the explicit ModifyFillBrush call is what sets the first Fill.
            RestoreDefaultStyleExecute();
            ModifyFillBrush();
        }

        public Color TopColor
        {
            get => topColor;
            set
            {
                if (topColor!=value)
                {
                    topColor = value;
                    RaisePropertyChanged();
                    ModifyFillBrush();
                }
            }
        }
        public Color BottomColor
        {
            get => bottomColor;
            set
            {
                if (bottomColor != value)
                {
                    bottomColor = value;
                    RaisePropertyChanged();
                    ModifyFillBrush();
                }
            }
        }

        protected override void Append(KData kData)
        {
            noBoxingDataSeries.Append(kData.Close.ToDouble(),kData);
            SetLastPriceLine();
        }

        protected override void InsertRange(System.Collections.Generic.IEnumerable<KData> kDataList)
        {
            var list = ConvertKDataList(kDataList);
            // An empty series means a first load, which is appended and followed by a last-price
            // update. Otherwise the bars are inserted at index 0, ahead of the existing points,
            // and the last price is left alone.
            bool append = noBoxingDataSeries.Count == 0;

            InvokeDataLoading(append);
            if (append)
            {
                noBoxingDataSeries.AppendRange(list);
                SetLastPriceLine();
            }
            else
                noBoxingDataSeries.InsertRange(0, list);
            
            InvokeDataLoaded(append);
        }

        protected override void RestoreDefaultStyleExecute()
        {
            base.RestoreDefaultStyleExecute();
            TopColor = Colors.LightBlue;   
            BottomColor = Colors.DarkBlue;   
            Stroke = Colors.LightBlue;
            LastPriceLineColor = Colors.LightBlue;
            LineType = 0;
            LineThicknessType = Small;
        }

        protected override void Update(KData kData)
        {
            noBoxingDataSeries.Update(kData.Close.ToDouble(),kData);
            // When XIndex is out of range the info entry shows the last point, which this update
            // may have changed, so the entry is refreshed only in that case.
            if (XIndex < 0 || XIndex >= noBoxingDataSeries.Count)
                UpdateDataSeriesInfo(XIndex);
            SetLastPriceLine();
        }

        private void ModifyFillBrush()
        {
            // The start point (0.5, 0) and end point (0.5, 1) are relative to the fill area,
            // giving a top-to-bottom gradient from TopColor to BottomColor.
            noBoxingViewModel.Fill = new LinearGradientBrush(TopColor, BottomColor,
                new System.Windows.Point(0.5, 0),
                new System.Windows.Point(0.5, 1));
        }
    }
}
