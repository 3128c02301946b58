/*
 * Base for indicators drawn as a single line. The constructor gives the supplied series view model
 * a new data series and puts it on the indicator's axis. It registers the view model in the shared
 * collection and the map, adds one info entry and calls ResetStyle. Derived classes only supply
 * GetValue for a bar, and Append, Update and InsertRange store that value with the bar. The colour
 * is saved as a single JSON colour.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    public abstract class SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase : IndicatorRenderSeriesViewModelWapperBase
    {
        protected readonly IRenderableSeriesViewModel indicatorRenderableSeriesViewModel;
        protected readonly XyKDataDataSeries<double> kDataSeries;

        /// <summary>
        /// ResetStyle runs here, before the derived constructor body. A derived ResetStyle
        /// therefore cannot rely on state set in that body.
        /// </summary>
        protected SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, IRenderableSeriesViewModel indicatorRenderableSeriesViewModel) : base(renderableSeriesViewModels, yaxisViewModels)
        {
            this.kDataSeries = new XyKDataDataSeries<double>();
            this.indicatorRenderableSeriesViewModel = indicatorRenderableSeriesViewModel;
            this.indicatorRenderableSeriesViewModel.DataSeries = this.kDataSeries;
            this.indicatorRenderableSeriesViewModel.YAxisId = base.YAxisId;
            this.renderableSeriesViewModels.Add(this.indicatorRenderableSeriesViewModel);
            AddToMap(this.indicatorRenderableSeriesViewModel);
            this.DataSeriesInfoItemsSource.Add(new DataSeriesInfo());
            ResetStyle();
        }

        protected abstract double GetValue(KData kData);

        protected override void Append(KData kData)
        {
            kDataSeries.Append(GetValue(kData), kData);

        }

        /// <summary>
        /// Rebuilds the line from KDataMaker.ResultItems. The values are computed before an
        /// existing series is cleared, and an empty series is filled without clearing.
        /// </summary>
        protected override void InsertRange(IEnumerable<KData> kDataList)
        {
            var dataList = ConvertKDataList(KDataMaker.ResultItems);
            if(this.kDataSeries.Count == 0)
            {
                this.kDataSeries.AppendRange(dataList);
            }
            else
            {
                this.ClearDataSeries();
                this.kDataSeries.AppendRange(dataList);
            }
        }

        /// <summary>
        /// Produces one (value, bar) pair per bar in input order. An empty input gives an empty
        /// list.
        /// </summary>
        protected virtual List<Tuple<double, KData>> ConvertKDataList(IEnumerable<KData> kDataList)
        {
            List<Tuple<double, KData>> dataList = new List<Tuple<double, KData>>();
            foreach (KData kData in kDataList)
            {
                dataList.Add(Tuple.Create(GetValue(kData), kData));
            }
            return dataList;
        }

        protected override void ClearDataSeries()
        {
            base.ClearDataSeries();
            indicatorRenderableSeriesViewModel.DataSeries.Clear();
        }

        /// <summary>
        /// The info is refreshed only when XIndex lies outside the data. UpdateDataSeriesInfo then
        /// shows the newest value, which this update may just have changed.
        /// </summary>
        protected override void Update(KData kData)
        {
            kDataSeries.Update(GetValue(kData), kData);
            if (this.XIndex < 0 || this.XIndex >= kDataSeries.Count)
            {
                UpdateDataSeriesInfo(XIndex);
            }
        }

        protected override string YAxisId
        { 
            get
            {
                return base.YAxisId;
            }
            set
            {
                base.YAxisId = value;
                // The field is assigned only after the base constructor has run, so this check
                // guards any earlier call to the setter.
                if (this.indicatorRenderableSeriesViewModel != null)
                {
                    this.indicatorRenderableSeriesViewModel.YAxisId = value;
                }
            }
        }

        /// <summary>
        /// Undoes the constructor's registration in the shared collection and the map.
        /// </summary>
        protected override void DoRelease()
        {
            this.Release();
            renderableSeriesViewModels.Remove(indicatorRenderableSeriesViewModel);
            RemoveFromMap(indicatorRenderableSeriesViewModel);
        }

        /// <summary>
        /// Expects a single JSON colour. A null or empty setting is ignored, and a parse failure is
        /// logged at debug level, leaving the stroke as it was.
        /// </summary>
        public override void SetColorsSetting(string setting)
        {
            if(!string.IsNullOrEmpty(setting))
            {
                try
                {
                    Color color = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<Color>(setting);
                    indicatorRenderableSeriesViewModel.Stroke = color;
                }
                catch (Exception)
                {
                    TechnologyChartModule.Logger.Debug($"{nameof(SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase)} {nameof(SetColorsSetting)}() Json parse fail. setting = {setting}");
                }
            }
        }

        /// <summary>
        /// An unset stroke yields an empty string, which SetColorsSetting ignores, so it reads back
        /// as no change.
        /// </summary>
        public override string GetColorsSetting()
        {
            if (indicatorRenderableSeriesViewModel.Stroke.HasValue)
            {
                return Puzzle.Predefine.Utilities.Utility.SerializableToJson(indicatorRenderableSeriesViewModel.Stroke.Value);
            }
            return string.Empty;
        }

        public override SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel[] GetRenderableSeriesViewModels()
        {
            return new IRenderableSeriesViewModel[] { this.indicatorRenderableSeriesViewModel };
        }

        /// <summary>
        /// Uses info entry 0, which the constructor added. Shows the value at xIndex when it is in
        /// range, otherwise the newest value, or "-" for an empty series.
        /// </summary>
        protected override void UpdateDataSeriesInfo(int xIndex)
        {
            if (indicatorRenderableSeriesViewModel.Stroke.HasValue)
            {
                DataSeriesInfoItemsSource[0].Foreground = indicatorRenderableSeriesViewModel.Stroke.Value;
            }
            if (xIndex >= 0 && xIndex < indicatorRenderableSeriesViewModel.DataSeries.Count)
            {
                DataSeriesInfoItemsSource[0].Value = GetValueString(indicatorRenderableSeriesViewModel.DataSeries.YValues[xIndex], GetYAxisLabelFormat());
            }
            else
            {
                if (indicatorRenderableSeriesViewModel.DataSeries.YValues.Count == 0)
                {
                    DataSeriesInfoItemsSource[0].Value = "-";
                    return;
                }
                DataSeriesInfoItemsSource[0].Value = GetValueString(indicatorRenderableSeriesViewModel.DataSeries.YValues[indicatorRenderableSeriesViewModel.DataSeries.YValues.Count - 1], GetYAxisLabelFormat());
            }
        }
    }
}
