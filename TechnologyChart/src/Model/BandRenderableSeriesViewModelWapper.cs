/*
 * Keeps a band series of close prices whose second line is a flat level, placed a chosen
 * percentage of the way between the lowest and highest nonzero close in the visible X range. A
 * repeating timer polls until the data series is attached to a surface, then stores the X and Y
 * axes whose ids match the series. History loads and live candles write the close as the first Y
 * and the current level as the second. After each history load a one-shot timer recomputes the
 * level on the captured context, and a new level rewrites the second value of every point.
 */
namespace TechnologyChart.Model {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Predefine.Utilities;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Charting.Visuals.PointMarkers;
    using SciChart.Data.Model;
    using TechnologyChart.DataStruct;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Line series with a band whose second line is placed at Percentage of the visible close range
    /// and is recomputed after history loads.
    /// </summary>
    internal class BandRenderableSeriesViewModelWapper : LineRenderableSeriesViewModelWapperBase {

        /// <summary>
        /// The same object as the base class's renderableSeriesViewModel, cast once in the
        /// constructor so the band-only Fill, FillY1 and StrokeY1 can be set directly.
        /// </summary>
        private readonly SciChart.Charting.Model.ChartSeries.BandRenderableSeriesViewModel noBoxingViewModel;
        /// <summary>
        /// Holds close, level and candle per point; its ParentSurface is what the surface timer
        /// waits for.
        /// </summary>
        private readonly XyyKDataDataSeries<double> noBoxingDataSeries;

        private int percentage;
        /// <summary>
        /// Both axes stay null until the surface timer callback finds them.
        /// </summary>
        private IAxis xAxis;
        private IAxis yAxis;
        private EllipsePointMarker ellipsePointMarker;
        /// <summary>
        /// One-shot 500 ms timer started at the end of each InsertRange.
        /// </summary>
        private Timer setY1Timer;
        /// <summary>
        /// Repeating 500 ms timer that stops and unhooks itself once a parent surface is seen.
        /// </summary>
        private Timer findSciShartSurfaceTimer;

        /// <summary>
        /// The cast and the data series must exist before RestoreDefaultStyleExecute, which writes
        /// Fill and FillY1 through noBoxingViewModel; yAxis is still null then, so its Percentage
        /// of 50 computes no level yet.
        /// </summary>
        public BandRenderableSeriesViewModelWapper(System.Collections.ObjectModel.ObservableCollection<SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel> renderableSeriesViewModels, System.Collections.ObjectModel.ObservableCollection<SciChart.Charting.Model.ChartSeries.IAxisViewModel> yaxisViewModels, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels, new SciChart.Charting.Model.ChartSeries.BandRenderableSeriesViewModel(), isMain) {
            this.noBoxingViewModel = (SciChart.Charting.Model.ChartSeries.BandRenderableSeriesViewModel)this.renderableSeriesViewModel;
            this.noBoxingDataSeries = new XyyKDataDataSeries<double> { SeriesName = GetYValueName() };
            this.renderableSeriesViewModel.DataSeries = this.noBoxingDataSeries;
            this.setY1Timer = new Timer(500) { AutoReset = false };
            this.setY1Timer.Elapsed += this.SetY1Timer_Elapsed;
            this.findSciShartSurfaceTimer = new Timer(500);
            this.findSciShartSurfaceTimer.Elapsed += this.FindSciShartSurfaceTimer_Elapsed;
            this.findSciShartSurfaceTimer.Start();
            this.RestoreDefaultStyleExecute();
        }

        #region Y1 public Propertys

        /// <summary>
        /// Starts at 0, so points loaded before the first computation carry 0 as their second value
        /// until SetPercentageLine rewrites them.
        /// </summary>
        private double y1Value;
        double Y1Value {
            get { return this.y1Value; }
            set {
                // Assigning an equal value is a no-op, so points are not rewritten needlessly.
                if (this.y1Value != value) {
                    this.y1Value = value;
                    this.SetPercentageLine();
                }
            }
        }

        public int Percentage {
            get { return this.percentage; }
            set {
                if (this.percentage != value) {
                    this.percentage = value;

                    RaisePropertyChanged(nameof(this.Percentage));

                    // Without a Y axis the new percentage is only stored and takes effect on the
                    // next computation after a load.
                    if (this.yAxis != null) {
                        GetY1Value();
                    }
                }
            }
        }

        /// <summary>Gets or sets Fill.</summary>
        public Color Fill {
            get {
                // Falls back to Green when the view model has no fill, matching the default set in
                // RestoreDefaultStyleExecute.
                if (this.noBoxingViewModel.Fill.HasValue) {
                    return (Color)this.noBoxingViewModel.Fill;
                }

                return Colors.Green;
            }

            set {
                this.noBoxingViewModel.Fill = value;
                RaisePropertyChanged(nameof(this.Fill));
            }
        }
        public Color FillY1 {
            get {
                // Falls back to Red, matching the default set in RestoreDefaultStyleExecute.
                if (this.noBoxingViewModel.FillY1.HasValue) {
                    return (Color)this.noBoxingViewModel.FillY1;
                }

                return Colors.Red;
            }

            set {
                this.noBoxingViewModel.FillY1 = value;
                RaisePropertyChanged(nameof(this.FillY1));
            }
        }
        public Color StrokeY1 {
            get {
                // Falls back to Red, matching the default set in RestoreDefaultStyleExecute.
                if (this.noBoxingViewModel.StrokeY1.HasValue) {
                    return (Color)this.noBoxingViewModel.StrokeY1;
                }

                return Colors.Red;
            }

            set {
                this.noBoxingViewModel.StrokeY1 = value;
                RaisePropertyChanged(nameof(this.StrokeY1));
            }
        }
        #endregion
        /// <summary>
        /// Runs once, 500 ms after the last history load; GetY1Value itself posts the work to the
        /// context.
        /// </summary>
        void SetY1Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            if (this.yAxis != null) {
                GetY1Value();
            }
        }

        /// <summary>
        /// The first Y axis and the first X axis whose ids match the series are kept; if none
        /// matches, that field stays null.
        /// </summary>
        void FindSciShartSurfaceTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // Timer callbacks run on a pool thread, so the surface and axes are read on the
            // captured context.
            synchronizationContext.Post((object n) => {//Timer回调无法用Dispatcher，使用SynchronizationContext
                if (this.noBoxingDataSeries.ParentSurface != null) {
                    findSciShartSurfaceTimer.Stop();
                    findSciShartSurfaceTimer.Elapsed -= FindSciShartSurfaceTimer_Elapsed;
                    foreach (var axis in this.noBoxingDataSeries.ParentSurface.YAxes) {
                        if (axis.Id == this.RenderableSeriesViewModel.YAxisId) {
                            this.yAxis = axis;
                            break;
                        }
                    }

                    foreach (var axis in this.noBoxingDataSeries.ParentSurface.XAxes) {
                        if (axis.Id == this.RenderableSeriesViewModel.XAxisId) {
                            this.xAxis = axis;
                            break;
                        }
                    }
                }
            }, null);
        }

        public void SetPercentageLine() {
            // Every point's second value is rewritten so the band line stays flat at Y1Value.
            this.noBoxingDataSeries.UpdateAllY1(Y1Value);
        }

        /// <summary>
        /// Each tuple is (close, current level, candle); the level is whatever Y1Value holds at
        /// conversion and is replaced later by SetPercentageLine.
        /// </summary>
        protected List<Tuple<double, double, KData>> ConvertKDataList(IEnumerable<KData> kDataList) {
            var list = new List<Tuple<double, double, KData>>();

            foreach (var kData in kDataList) {
                list.Add(Tuple.Create(kData.Close.ToDouble(), this.Y1Value, kData));
            }

            return list;
        }

        /// <summary>
        /// A new live candle takes the current level, so the line stays flat without a
        /// recomputation.
        /// </summary>
        protected override void Append(KData kData) {
            this.noBoxingDataSeries.Append(kData.Close.ToDouble(), this.Y1Value, kData);
            this.SetLastPriceLine();
        }

        protected override void InsertRange(IEnumerable<KData> kDataList) {
            // The timer is stopped during loading so it cannot read YValues while points are
            // inserted.
            if (this.setY1Timer.Enabled) {
                this.setY1Timer.Stop();
            }

            List<Tuple<double, double, KData>> list = this.ConvertKDataList(kDataList);
            // An empty series takes the first load as an append; later loads are older history put
            // in front at index 0.
            bool isEmpty = this.noBoxingDataSeries.Count == 0;

            // The loading and loaded notifications wrap the insert and pass on whether this was
            // the first load.
            this.InvokeDataLoading(isEmpty);

            if (isEmpty) {
                this.noBoxingDataSeries.AppendRange(list);
                this.SetLastPriceLine();
            } else {
                // The last-price line is not refreshed here, because older candles put at index 0
                // leave the newest candle unchanged.
                this.noBoxingDataSeries.InsertRange(0, list);
            }

            this.InvokeDataLoaded(isEmpty);

            // Restarted after each load so the band level is recomputed on the new data.
            this.setY1Timer.Start();
        }


       


        /// <summary>
        /// Live updates reuse the current level; the level is recomputed only after history loads
        /// or a Percentage change.
        /// </summary>
        protected override void Update(KData kData) {
            this.noBoxingDataSeries.Update(kData.Close.ToDouble(), this.Y1Value, kData);

            // When the cursor is outside the data, the info rows follow the latest candle.
            if (this.XIndex < 0 || this.XIndex >= this.noBoxingDataSeries.Count) {
                this.UpdateDataSeriesInfo(XIndex);
            }
            this.SetLastPriceLine();
        }

        /// <summary>
        /// The base defaults are applied first, then these band defaults override them; Percentage
        /// 50 puts the line midway between the visible low and high.
        /// </summary>
        protected override void RestoreDefaultStyleExecute() {
            base.RestoreDefaultStyleExecute();

            this.Percentage = 50;
            this.Fill = Colors.Green;
            this.FillY1 = Colors.Red;
            this.Stroke = Colors.LightBlue;
            this.LastPriceLineColor = Colors.LightBlue;
            this.StrokeY1 = Colors.Red;
            this.LineType = Puzzle.Predefine.Domains.PenStrokeTypeEnum.Solid;
            this.LineThicknessType = LineThicknessTypeEmun.Small;
        }

        /// <summary>
        /// Only the closes in YValues are scanned; the band's own second values never affect the
        /// level.
        /// </summary>
        void GetY1Value() {
            this.synchronizationContext.Post(n => {
                // Until the axes are found by the surface timer nothing is computed and the level
                // keeps its old value.
                if (this.yAxis == null || this.yAxis.DataRange == null) {

                    return;
                }
                // The starting values are reversed extremes, so the first nonzero close sets both
                // max and min.
                double max = double.MinValue;
                double min = double.MaxValue;
                var indexRange = this.xAxis.VisibleRange as IndexRange;
                // A negative visible start is clamped to zero; zero closes are skipped as missing
                // prices.
                for (var i = indexRange.Min < 0 ? 0 : indexRange.Min; i <= indexRange.Max && i < this.noBoxingDataSeries.Count; i++) {
                    var value = this.noBoxingDataSeries.YValues[i];

                    if (value == 0) {
                        continue;
                    }

                    if (value > max) {
                        max = value;
                    }

                    if (value < min) {
                        min = value;
                    }
                }

                // Example: with visible closes from 100 to 120 and Percentage 25, Y1 is
                // (120-100)/100*25+100 = 105.
                this.Y1Value = (max - min) / 100 * this.Percentage + min;
            }, null);
        }
    }
}
