/*
 * Base for indicators drawn as several line series, one for each renderable series view model
 * passed to the constructor. The constructor pairs each view model with its own data series and
 * info entry, so index i in kDataSeriesList, indicatorRenderableSeriesViewModels and
 * DataSeriesInfoItemsSource refers to the same line. Derived classes supply GetValue, which
 * returns one value per line for a bar. Append, Update and InsertRange spread those values across
 * the series by index. Colours are kept per line and saved as a JSON list in line order.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    public abstract class MultipleDataSeriesIndicatorRenderSeriesViewModelWapperBase : IndicatorRenderSeriesViewModelWapperBase
    {
        /// <summary>
        /// Holds this indicator's own lines. It also serves as the lock object for axis, reload and
        /// clear work on them.
        /// </summary>
        protected readonly ObservableCollection<IRenderableSeriesViewModel> indicatorRenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
        /// <summary>
        /// Keeps the same order as the view models: kDataSeriesList[i] is assigned as
        /// indicatorRenderableSeriesViewModels[i].DataSeries.
        /// </summary>
        protected readonly ObservableCollection<XyKDataDataSeries<double>> kDataSeriesList = new ObservableCollection<XyKDataDataSeries<double>>();

        /// <summary>
        /// The params argument shadows the field of the same name, so the loop reads the argument
        /// and writes the field through this. Each view model also goes into the shared
        /// renderableSeriesViewModels collection and the map, which DoRelease undoes. ResetStyle
        /// runs last, before any derived constructor body.
        /// </summary>
        protected MultipleDataSeriesIndicatorRenderSeriesViewModelWapperBase(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, params IRenderableSeriesViewModel[] indicatorRenderableSeriesViewModels) : base(renderableSeriesViewModels, yaxisViewModels)
        {
            for (int index = 0; index < indicatorRenderableSeriesViewModels.Length; index++)
            {
                XyKDataDataSeries<double> kDataSeries = new XyKDataDataSeries<double>();
                IRenderableSeriesViewModel indicatorRenderableSeriesViewModel = indicatorRenderableSeriesViewModels[index];
                indicatorRenderableSeriesViewModel.DataSeries = kDataSeries;
                indicatorRenderableSeriesViewModel.YAxisId = YAxisId;
                this.kDataSeriesList.Add(kDataSeries);
                this.indicatorRenderableSeriesViewModels.Add(indicatorRenderableSeriesViewModel);
                this.renderableSeriesViewModels.Add(indicatorRenderableSeriesViewModel);
                DataSeriesInfoItemsSource.Add(new DataSeriesInfo());
                AddToMap(indicatorRenderableSeriesViewModel);
            }
            ResetStyle();
        }

        /// <summary>
        /// Takes the same lock as InsertRange and ClearDataSeries, so an axis change does not
        /// interleave with a reload.
        /// </summary>
        private void ApplyYAxisId(string id)
        {
            lock (indicatorRenderableSeriesViewModels)
            {
                for (int index = 0; index < this.indicatorRenderableSeriesViewModels.Count; index++)
                {
                    this.indicatorRenderableSeriesViewModels[index].YAxisId = id;
                }
            }
        }

        /// <summary>
        /// Must return at least one value per entry of kDataSeriesList, in the same order. A
        /// shorter array makes the loops below index past its end.
        /// </summary>
        protected abstract double[] GetValue(KData kData);

        protected override void Append(KData kData)
        {
            double[] doubleValues = GetValue(kData);
            for (int index = 0; index < this.kDataSeriesList.Count; index++)
            {
                this.kDataSeriesList[index].Append(doubleValues[index], kData);
            }
        }

        /// <summary>
        /// Rebuilds from KDataMaker.ResultItems. Values are computed first, then every series is
        /// cleared and refilled from its own list while the view-model list is locked.
        /// </summary>
        protected override void InsertRange(IEnumerable<KData> kDataList)
        {
            var dataList = ConvertKDataList(KDataMaker.ResultItems);
            ClearDataSeries();
            lock (indicatorRenderableSeriesViewModels)
                for (int count = 0; count < kDataSeriesList.Count; count++)
                {
                    XyKDataDataSeries<double> kDataSeries = kDataSeriesList[count];
                    //如果第一次更新数据，则批量添加
                    if (kDataSeries.Count == 0)
                    {
                        kDataSeries.AppendRange(dataList[count]);
                    }
                    else
                    {
                        kDataSeries.AppendRange(dataList[count]);
                    }
                }
            
        }

        /// <summary>
        /// Turns per-bar value arrays into per-line lists. For bars b1 and b2 with two values each,
        /// dataList[0] gets (v1[0], b1) and (v2[0], b2), and dataList[1] gets the second values.
        /// The lists are created on the first bar, so an empty kDataList leaves every entry null.
        /// </summary>
        protected virtual List<Tuple<double, KData>>[] ConvertKDataList(IEnumerable<KData> kDataList)
        {
            List<Tuple<double, KData>>[] dataList = new List<Tuple<double, KData>>[kDataSeriesList.Count];
            foreach (KData kData in kDataList)
            {
                double[] doubleValues = GetValue(kData);
                for (int index = 0; index < dataList.Length; index++)
                {
                    if (dataList[index] == null)
                    {
                        dataList[index] = new List<Tuple<double, KData>>();
                    }
                    dataList[index].Add(Tuple.Create(doubleValues[index], kData));
                }
            }
            return dataList;
        }

        /// <summary>
        /// count ends as the length of the last series, which stands for all of them because Append
        /// and InsertRange fill every series together. The info panel is refreshed here only when
        /// XIndex lies outside the data. In that case UpdateDataSeriesInfo shows each line's newest
        /// value.
        /// </summary>
        protected override void Update(KData kData)
        {
            double[] doubleValues = GetValue(kData);
            int count = 0;
            for (int index = 0; index < this.kDataSeriesList.Count; index++)
            {
                this.kDataSeriesList[index].Update(doubleValues[index], kData);
                count = this.kDataSeriesList[index].Count;
            }
            if (this.XIndex < 0 || this.XIndex >= count)
            {
                UpdateDataSeriesInfo(XIndex);
            }
        }

        /// <summary>
        /// After the base clear, empties every line's data series. Lines that have no DataSeries
        /// are skipped.
        /// </summary>
        protected override void ClearDataSeries()
        {
            base.ClearDataSeries();
            lock (indicatorRenderableSeriesViewModels)
            {
                foreach (IRenderableSeriesViewModel renderableSeriesViewModel in indicatorRenderableSeriesViewModels)
                {
                    if(renderableSeriesViewModel.DataSeries != null)
                    {
                        renderableSeriesViewModel.DataSeries.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every line from the shared collection and the map, undoing the constructor's
        /// registration.
        /// </summary>
        protected override void DoRelease()
        {
            this.Release();
            foreach (IRenderableSeriesViewModel indicatorRenderableSeriesViewModel in this.indicatorRenderableSeriesViewModels)
            {
                this.renderableSeriesViewModels.Remove(indicatorRenderableSeriesViewModel);
                RemoveFromMap(indicatorRenderableSeriesViewModel);
            }
        }

        /// <summary>
        /// Setting the axis id pushes it to every line through ApplyYAxisId. Field initializers run
        /// before the base constructor, so the list is never null here.
        /// </summary>
        protected override string YAxisId
        {
            get
            {
                return base.YAxisId;

            }
            set
            {
                base.YAxisId = value;
                this.ApplyYAxisId(value);
            }
        }

        /// <summary>
        /// Returns one entry per line with its index and series name. A line with no Stroke is
        /// reported as White, the same fallback that GetColorsSetting saves.
        /// </summary>
        public ColorIndicatorStyleParameter[] GetLineColors()
        {
            ColorIndicatorStyleParameter[] colors = new ColorIndicatorStyleParameter[this.indicatorRenderableSeriesViewModels.Count];
            for (int index = 0; index < this.indicatorRenderableSeriesViewModels.Count; index++)
            {
                IDataSeries dataseries = this.indicatorRenderableSeriesViewModels[index].DataSeries;
                colors[index] = new ColorIndicatorStyleParameter(index, dataseries.SeriesName);
                if (this.indicatorRenderableSeriesViewModels[index].Stroke.HasValue)
                {
                    colors[index].Color = this.indicatorRenderableSeriesViewModels[index].Stroke.Value;
                }
                else
                {
                    colors[index].Color = System.Windows.Media.Colors.White;
                }
            }
            return colors;
        }

        /// <summary>
        /// Indexes at or past the number of lines are ignored.
        /// </summary>
        public void SetLineColor(ColorIndicatorStyleParameter indicatorStyleParameter)
        {
            if (indicatorStyleParameter.Index < this.indicatorRenderableSeriesViewModels.Count)
            {
                this.indicatorRenderableSeriesViewModels[indicatorStyleParameter.Index].Stroke = indicatorStyleParameter.Color;
            }
        }

        public void SetLineColor(IEnumerable<ColorIndicatorStyleParameter> indicatorStyleParameters)
        {
            foreach (ColorIndicatorStyleParameter indicatorStyleParameter in indicatorStyleParameters)
            {
                SetLineColor(indicatorStyleParameter);
            }
        }

        /// <summary>
        /// Expects a JSON list of colours in line order and applies as many as both lists allow.
        /// With three lines and two colours, the third line keeps its stroke. A null or empty
        /// setting changes nothing, and a parse failure is logged at debug level and also changes
        /// nothing.
        /// </summary>
        public override void SetColorsSetting(string setting)
        {
            if (!string.IsNullOrEmpty(setting))
            {
                try
                {
                    var colors = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<List<System.Windows.Media.Color>>(setting);
                    for (int index = 0; index < this.indicatorRenderableSeriesViewModels.Count && index < colors.Count; index++)
                    {
                        this.indicatorRenderableSeriesViewModels[index].Stroke = colors[index];
                    }
                }
                catch (Exception)
                {
                    TechnologyChartModule.Logger.Debug($"{nameof(MultipleDataSeriesIndicatorRenderSeriesViewModelWapperBase)} {nameof(SetColorsSetting)}() Json parse fail. setting = {setting}");
                }
            }
        }

        /// <summary>
        /// Writes one colour per line, with White where no Stroke is set, so SetColorsSetting can
        /// read the result back.
        /// </summary>
        public override string GetColorsSetting()
        {
            List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();
            for (int index = 0; index < this.indicatorRenderableSeriesViewModels.Count; index++)
            {
                if (this.indicatorRenderableSeriesViewModels[index].Stroke.HasValue)
                {
                    colors.Add(this.indicatorRenderableSeriesViewModels[index].Stroke.Value);
                }
                else
                {
                    colors.Add(System.Windows.Media.Colors.White);
                }
            }
            return Puzzle.Predefine.Utilities.Utility.SerializableToJson(colors);
        }

        /// <summary>
        /// Returns a new array, so later changes to the list do not show in it.
        /// </summary>
        public override SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel[] GetRenderableSeriesViewModels()
        {
            return indicatorRenderableSeriesViewModels.ToArray();
        }

        /// <summary>
        /// For each line, copies Stroke to the info foreground when it is set. It shows the value
        /// at xIndex when that line has one. Otherwise it shows the line's last value, or "-" when
        /// the line is empty. With xIndex 5 and three points, the value at index 2 is shown.
        /// </summary>
        protected override void UpdateDataSeriesInfo(int xIndex)
        {
            for (int index = 0; index < indicatorRenderableSeriesViewModels.Count; index++)
            {
                if (indicatorRenderableSeriesViewModels[index].Stroke.HasValue)
                {
                    DataSeriesInfoItemsSource[index].Foreground = indicatorRenderableSeriesViewModels[index].Stroke.Value;
                }
                if (xIndex >= 0 && xIndex < indicatorRenderableSeriesViewModels[index].DataSeries.Count)
                {
                    DataSeriesInfoItemsSource[index].Value = GetValueString(indicatorRenderableSeriesViewModels[index].DataSeries.YValues[xIndex], GetYAxisLabelFormat());
                }
                else
                {
                    if (indicatorRenderableSeriesViewModels[index].DataSeries.YValues.Count == 0)
                    {
                        DataSeriesInfoItemsSource[index].Value = "-";
                        continue;
                    }
                    DataSeriesInfoItemsSource[index].Value = GetValueString(indicatorRenderableSeriesViewModels[index].DataSeries.YValues[indicatorRenderableSeriesViewModels[index].DataSeries.YValues.Count - 1], GetYAxisLabelFormat());
                }
            }
        }
    }
}
