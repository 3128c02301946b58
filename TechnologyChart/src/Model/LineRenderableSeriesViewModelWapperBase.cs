/*
 * Wraps a SciChart renderable series view model for line-style chart series and exposes its
 * styling and Y-value source as bindable properties. Each setter writes through to the wrapped
 * view model and raises a change notice. Choosing a Y source renames the data series and rewrites
 * every Y value from the bar found behind each X timestamp. One DataSeriesInfo entry is created
 * per wrapper at construction, and UpdateDataSeriesInfo keeps its name, stroke colour and value
 * for a given X index current. A subclass such as the mountain wrapper attaches the concrete data
 * series and feeds bars into it.
 */
namespace TechnologyChart.Model
{
    using s = System.String;
    using b = System.Boolean;
    using i = System.Int32;
    using l = System.Collections.Generic.List<TechnologyChart.DataStruct.DataSeriesInfo>;

    using SciChart.Charting.Model.ChartSeries;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using TechnologyChart.DataStruct;
    using TechnologyChart.Interface;
    using static TechnologyChart.DataStruct.SciChartDataSeriesYValueSourceTypeEnum;
    using System.Collections.Generic;
    using Predefine.Utilities;
    using SciChart.Charting.Visuals.PointMarkers;
    using SciChart.Core.Framework;
    using System;
    using static TechnologyChart.DataStruct.LineThicknessTypeEmun;
    using SciChart.Charting.Model.DataSeries;


    public abstract class LineRenderableSeriesViewModelWapperBase : LastPriceLineRenderableSeriesViewModelWapper
    {
        /// <summary>
        /// Same instance as the wrapped view model, held as object so SetLineType can set
        /// PointMarker and IsDigitalLine through dynamic dispatch without knowing the concrete view
        /// model type.
        /// </summary>
        private readonly object baseRenderableSeriesViewModel;
        /// <summary>
        /// The single info entry this wrapper owns; the constructor adds it to
        /// DataSeriesInfoItemsSource, and afterwards only its properties change.
        /// </summary>
        private readonly DataSeriesInfo dataSeriesInfo;
        private SciChartDataSeriesYValueSourceTypeEnum sciChartDataSeriesYValueSourceType = Close;
        private LineThicknessTypeEmun lineThicknessType = Small;
        private i lineType;
        /// <summary>
        /// One 8-by-8 marker with no outline, shared by both point curve types and reused each time
        /// either is selected.
        /// </summary>
        private EllipsePointMarker ellipsePointMarker = new EllipsePointMarker { Width = 8, Height = 8, StrokeThickness = 0 };

        protected override bool EnableUpDownColor => false;

        /// <summary>
        /// Integer view of SciChartDataSeriesYValueSourceType; the setter casts without a range
        /// check and then runs the same change logic.
        /// </summary>
        public int SourceType
        {
            get => (int)SciChartDataSeriesYValueSourceType;
            set => SciChartDataSeriesYValueSourceType = (SciChartDataSeriesYValueSourceTypeEnum)value;
        }

        public SciChartDataSeriesYValueSourceTypeEnum SciChartDataSeriesYValueSourceType
        {
            get => sciChartDataSeriesYValueSourceType;
            set
            {
                // Equal values exit early, so reselecting the current source neither renames the
                // series nor rewrites its Y values.
                if (sciChartDataSeriesYValueSourceType!=value)
                {
                    sciChartDataSeriesYValueSourceType = value;
                    // The rename comes first so the info entry refreshed at the end of
                    // CheckDataSeriesYValueSource already carries the new name.
                    RenderableSeriesViewModel.DataSeries.SeriesName = GetYValueName(value);
                    RaisePropertyChanged("SciChartDataSeriesYValueSourceType");
                    CheckDataSeriesYValueSource();
                }
            }
        }

        public Color Stroke
        {
            // An unset stroke reads as Transparent rather than null, so bindings always get a
            // Color.
            get => RenderableSeriesViewModel.Stroke.HasValue ? RenderableSeriesViewModel.Stroke.Value:Colors.Transparent;
            set
            {
                RenderableSeriesViewModel.Stroke = value;
                RaisePropertyChanged();
            }
        }

        public int LineType
        {
            get => lineType;
            set
            {
                if (lineType!=value)
                {
                    lineType = value;
                    RaisePropertyChanged();
                    // The value is stored and announced before the view model is restyled; a value
                    // matching no CurveTypeEnum case leaves the marker and digital setting as they
                    // were.
                    SetLineType(lineType);
                }
            }
        }

        public LineThicknessTypeEmun LineThicknessType
        {
            get => lineThicknessType;
            set
            {
                if (lineThicknessType != value)
                {
                    lineThicknessType = value;
                    RaisePropertyChanged();
                    // The enum's numeric value is used directly as the stroke thickness.
                    RenderableSeriesViewModel.StrokeThickness = (i)lineThicknessType;
                }
            }
        }

        protected LineRenderableSeriesViewModelWapperBase(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels,
            ObservableCollection<IAxisViewModel> yaxisViewModels, IRenderableSeriesViewModel renderableSeriesViewModel, b isMain)
            :
            base(renderableSeriesViewModels, yaxisViewModels, renderableSeriesViewModel, isMain)
        {
            baseRenderableSeriesViewModel = renderableSeriesViewModel;
            this.renderableSeriesViewModel = renderableSeriesViewModel;
            // Created empty; its name and value are filled in by the first UpdateDataSeriesInfo
            // call.
            dataSeriesInfo = new DataSeriesInfo();
            DataSeriesInfoItemsSource.Add(dataSeriesInfo);
        }

        /// <summary>
        /// Maps a CurveTypeEnum value onto two independent switches: whether points get the ellipse
        /// marker and whether the line is drawn as steps through IsDigitalLine. PointDigital, for
        /// example, turns on both.
        /// </summary>
        protected void SetLineType(i type)
        {
            switch (type)
            {
                case (i)CurveTypeEnum.Line:
                    ((dynamic)baseRenderableSeriesViewModel).PointMarker = null;
                    ((dynamic)baseRenderableSeriesViewModel).IsDigitalLine = false;
                    return;

                case (i)CurveTypeEnum.Point:
                    ((dynamic)baseRenderableSeriesViewModel).PointMarker = ellipsePointMarker;
                    ((dynamic)baseRenderableSeriesViewModel).IsDigitalLine = false;
                    return;

                case (i)CurveTypeEnum.Digital:
                    ((dynamic)baseRenderableSeriesViewModel).PointMarker = null;
                    ((dynamic)baseRenderableSeriesViewModel).IsDigitalLine = true;
                    return;

                case (i)CurveTypeEnum.PointDigital:
                    ((dynamic)baseRenderableSeriesViewModel).PointMarker = ellipsePointMarker;
                    ((dynamic)baseRenderableSeriesViewModel).IsDigitalLine = true;
                    return;
            }
        }

        public string GetYValueName() => GetYValueName(sciChartDataSeriesYValueSourceType);

        protected void CheckDataSeriesYValueSource()
        {
            // Runs only when the data series can look bars up by time; any other series keeps its
            // Y values unchanged.
            if (RenderableSeriesViewModel.DataSeries is IKDataSeries kDataSeries)
            {
                // SuspendUpdates batches the rewrite, so the chart redraws once when the using
                // block ends rather than after each assignment.
                using (RenderableSeriesViewModel.DataSeries.SuspendUpdates())
                {
                    switch (sciChartDataSeriesYValueSourceType)
                    {
                        case Open:
                            // Each case walks every point, finds its bar from the point's DateTime
                            // X value through GetKDate, and overwrites the Y value; X values and
                            // the point count stay unchanged.
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                                RenderableSeriesViewModel.DataSeries.YValues[i] = kDataSeries.GetKDate((DateTime)RenderableSeriesViewModel.DataSeries.XValues[i]).Open.ToDouble();
                            break;

                        case High:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                                RenderableSeriesViewModel.DataSeries.YValues[i] = kDataSeries.GetKDate((DateTime)RenderableSeriesViewModel.DataSeries.XValues[i]).High.ToDouble();
                            break;

                        case Low:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                                RenderableSeriesViewModel.DataSeries.YValues[i] = kDataSeries.GetKDate((DateTime)RenderableSeriesViewModel.DataSeries.XValues[i]).Low.ToDouble();
                            break;

                        case Close:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                                RenderableSeriesViewModel.DataSeries.YValues[i] = kDataSeries.GetKDate((DateTime)RenderableSeriesViewModel.DataSeries.XValues[i]).Close.ToDouble();
                            break;

                        case Volume:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                                RenderableSeriesViewModel.DataSeries.YValues[i] = (double)kDataSeries.GetKDate((DateTime)RenderableSeriesViewModel.DataSeries.XValues[i]).Volume;
                            break;

                        // Median price: a bar with High 12 and Low 8 gives (12 + 8) / 2 = 10.
                        case HighAddLowDiv2:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                            {
                                DateTime time = (DateTime)RenderableSeriesViewModel.DataSeries.XValues[i];
                                RenderableSeriesViewModel.DataSeries.YValues[i] = (kDataSeries.GetKDate(time).High.ToDouble() + kDataSeries.GetKDate(time).Low.ToDouble()) / 2;
                            }
                            break;

                        // Typical price: High 12, Low 8 and Close 10 give 30 / 3 = 10.
                        case HighAddLowAddCloseDiv3:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                            {
                                DateTime time = (DateTime)RenderableSeriesViewModel.DataSeries.XValues[i];
                                RenderableSeriesViewModel.DataSeries.YValues[i] = (kDataSeries.GetKDate(time).High.ToDouble() + kDataSeries.GetKDate(time).Low.ToDouble() + kDataSeries.GetKDate(time).Close.ToDouble()) / 3;
                            }
                            break;

                        // Average of all four prices: Open 9, High 12, Low 8 and Close 11 give 40
                        // / 4 = 10.
                        case OpenAddHighAddLowAddCloseDiv4:
                            for (i i = 0; i < RenderableSeriesViewModel.DataSeries.Count; i++)
                            {
                                DateTime time = (DateTime)RenderableSeriesViewModel.DataSeries.XValues[i];
                                RenderableSeriesViewModel.DataSeries.YValues[i] = (kDataSeries.GetKDate(time).Open.ToDouble() + kDataSeries.GetKDate(time).High.ToDouble() + kDataSeries.GetKDate(time).Low.ToDouble() + kDataSeries.GetKDate(time).Close.ToDouble()) / 4;
                            }
                            break;
                    }//switch end

                }//using end

                // Runs after the suspended block has closed, so the info entry reads the
                // recomputed values at the current X index.
                UpdateDataSeriesInfo(XIndex);
            }
        }

        /// <summary>
        /// Pairs each bar's Close, used as the Y value, with the bar itself, keeping the input
        /// order; an empty input gives an empty list.
        /// </summary>
        protected virtual List<Tuple<double, KData>> ConvertKDataList(IEnumerable<KData> kDataList)
        {
            List<Tuple<double, KData>> datas = new List<Tuple<double, KData>>();
            foreach (var item in kDataList)
            {
                datas.Add(Tuple.Create(item.Close.ToDouble(), item));
            }
            return datas;
        }

        protected override void RestoreDefaultStyleExecute()
        {
            base.RestoreDefaultStyleExecute();
            // If the source is already Close, the setter exits early and no recompute happens.
            SciChartDataSeriesYValueSourceType = Close;
        }

        protected override void UpdateDataSeriesInfo(i xIndex)
        {
            // With no stroke set, the entry keeps whatever colour it had before.
            if (renderableSeriesViewModel.Stroke.HasValue)
                dataSeriesInfo.Foreground = renderableSeriesViewModel.Stroke.Value;
            dataSeriesInfo.Name = renderableSeriesViewModel.DataSeries.SeriesName;
            // An in-range index shows that point. Any other index, such as -1, falls back to the
            // last point, so with five points the entry shows YValues[4]. An empty series shows a
            // dash.
            if (xIndex >= 0 && xIndex < renderableSeriesViewModel.DataSeries.Count)
                dataSeriesInfo.Value = GetValueString(renderableSeriesViewModel.DataSeries.YValues[xIndex], KDataMaker.ValueFormat);
            else
            {
                if (renderableSeriesViewModel.DataSeries.Count == 0)
                    dataSeriesInfo.Value = "-";
                else
                    dataSeriesInfo.Value = GetValueString(renderableSeriesViewModel.DataSeries.YValues[renderableSeriesViewModel.DataSeries.Count - 1], KDataMaker.ValueFormat);
            }
        }
    }
}
