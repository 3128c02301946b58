/*
 * Drives the main price series of a chart pane. It keeps one OHLC data series under the default
 * series name, drawn as candlestick, OHLC bar, mountain or line. Incoming rows are folded into
 * bars that span PeriodType minutes, or whole days. Raw rows are also kept in SourceDataDict under
 * SourceDictLockObject, so UpdatePeriodType can rebuild the bars locally when the minute period
 * changes. The leading FakeDataCount points, seeded from CreateFakeDatas, are kept by bar
 * rebuilding and skipped by index lookups. Style values live in StyleSettingManager, whose row and
 * column keys must match every lookup here, and the price line annotation follows the newest bar.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.Indicators.Interfaces;
using SpreadTechChart.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Bulk history enters through AddRagneData and single live rows through AddData. Both need the
    /// default data series that the constructor creates through InitializeRenderable.
    /// </summary>
    internal class PriceIndicatorViewModel : IndicatorViewModelBase,
                                                            IUpdatePeriodType, IAddData, IReload
    {
        #region Public Fields

        /// <summary>
        /// Callback raised after data changes. It gets -1 after ResetData in UpdatePeriodType and
        /// Reload. After AddData or AddRagneData it gets 0 in day mode and FakeDataCount otherwise.
        /// Each call is null-checked, so leaving it unset is allowed.
        /// </summary>
        public Action<int> UpdateData;

        /// <summary>
        /// The one series currently drawn. SetTheme, SetDefaultStyle, UpdateSeriesInfo and
        /// UpdateAnnotationColor all branch on its runtime type. ChangeSeriesType replaces it but
        /// keeps the same DataSeries.
        /// </summary>
        public SciChart.Charting.Model.ChartSeries.IRenderableSeriesViewModel RenderableSeriesViewModel { get; private set; }
        public override IndicatorType IndicatorType => IndicatorType.Price;
        /// <summary>
        /// Defaults for mountain and line views: DefaultColor is the line stroke and
        /// DefaultFillColor is the mountain area fill.
        /// </summary>
        public Color DefaultColor { get; } = GlobalFunction.GetStringColor("#1AA9FF");
        public Color DefaultFillColor { get; } = GlobalFunction.GetStringColor("#55009FFF");
        /// <summary>
        /// Up and down defaults for candle and OHLC views and for the annotation. A bar counts as
        /// up when close &gt;= open.
        /// </summary>
        public Color DefaultUpColor { get; } = GlobalFunction.GetStringColor("#F26562");
        public Color DefaultDownColor { get; } = GlobalFunction.GetStringColor("#25AFA2"); 
        /// <summary>
        /// Used as the stroke width of OHLC, mountain and line views, and as the fallback when a
        /// saved thickness parses to 0. The candle branch of SetTheme never reads it.
        /// </summary>
        public int DefaultThickness { get; } = 2;

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// The calls must run in this order. The series has to exist before SetTheme branches on
        /// its type and before AddRagneData looks it up by the default name. The annotation has to
        /// be registered so AddRagneData can place it. The initial theme gives up wick and up fill
        /// the same up colour, and likewise for down; the thickness is ignored by the candle
        /// branch.
        /// </summary>
        public PriceIndicatorViewModel(string title, PeriodType periodType) : base(title, periodType)
        {
            IsDeleteable = false;
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            SetTheme(DefaultUpColor, DefaultUpColor, DefaultDownColor, DefaultDownColor, DefaultThickness);

            // Seeds FakeDataCount rows from CreateFakeDatas. UpdatePeriodType later keeps exactly
            // this many leading points when it rebuilds bars.
            AddRagneData(this.CreateFakeDatas<KDataModel>(FakeDataCount), GlobalDefine.STRING_DEFAULT);
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Shows the settings dialog modally. On OK the values are read back from the live
        /// StyleSettingManager, so the dialog's edits must land in it. On cancel, the clone taken
        /// before opening replaces the edited manager.
        /// </summary>
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("", false);
                var clone = StyleSettingManager.Clone();
                var view = OpenSettingWindow(false, true, ParamSettingManager, StyleSettingManager);

                if (view.ShowDialog() == true)
                {
                    if ((view.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        // Models missing from the current layout yield null through ?., which
                        // SetTheme accepts as long as its branch does not need that value. For
                        // example, the line branch reads only the up-wick colour and thickness,
                        // and the candle branch never reads thickness.
                        var downfillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill")?.SettingColor;
                        var upfillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill")?.SettingColor;
                        var downwickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick")?.SettingColor;
                        var upwickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick")?.SettingColor;
                        var thickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value;
                        SetTheme(upwickColor, upfillColor, downwickColor, downfillColor, thickness);
                        WriteLog($"downfill:{downfillColor}, upfill:{upfillColor}, downwick:{downwickColor}, upwick:{upwickColor}", false);
                    }
                }
                else
                {
                    StyleSettingManager = clone;
                    WriteLog($"cancel", false);
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Every price series starts as candles, so the candle layout is the initial one.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            SetCandleSetting();
        }

        protected override void InitializeRenderable()
        {
            try
            {
                // The default key given here is the name every lookup in this class uses: AddData,
                // AddRagneData, GetDateTimeByIndex and ChangeSeriesType.
                var dataSeries = new OhlcDataSeries<DateTime, double>()
                {
                    SeriesName = GlobalDefine.STRING_DEFAULT
                };
                // The candle stroke thickness is fixed at 1 here, because SetTheme does not set
                // thickness for candles.
                RenderableSeriesViewModel = new CandlestickRenderableSeriesViewModel()
                {
                    AntiAliasing = false,
                    DataSeries = dataSeries,
                    IsSelected = true,
                    StrokeThickness = 1
                };
                // Registering under the series name is what lets AddData and AddRagneData find
                // this data series. Adding it to RenderableSeriesViewModels puts it on the pane.
                SeriesNameToDataSeriesDict[dataSeries.SeriesName] = dataSeries;
                RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        protected override void InitializeAnnotation()
        {
            try
            {
                // The horizontal line marks the latest close. Its Y1 starts unset; AddRagneData
                // sets it once and AddData moves it afterwards.
                SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] = new MyHorizontalLineAnnotation(DefaultUpColor, ValueFormat);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Fills the legend values for the bar at index. The index is clamped into 0..Count-1, so
        /// with 5 bars, 9 becomes 4 and -3 becomes 0. With an empty series the clamp yields -1, and
        /// the range check below skips all filling.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= RenderableSeriesViewModel.DataSeries.Count)
            {
                index = RenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The four legend items are built once, on the first call. They are kept in
            // AliasToSeriesInfoDict so a later call can add them back after a line or mountain
            // view removed three of them.
            if (SeriesInfos.Count == 0)
            {
                var openItem = new SeriesInfoModel("open", GlobalDefine.STRING_OPEN + ":");
                var highItem = new SeriesInfoModel("high", GlobalDefine.STRING_HIGH + ":");
                var lowItem = new SeriesInfoModel("low", GlobalDefine.STRING_LOW + ":");
                var closeItem = new SeriesInfoModel("close", GlobalDefine.STRING_CLOSE + ":");
                AliasToSeriesInfoDict[openItem.Alias] = openItem;
                AliasToSeriesInfoDict[highItem.Alias] = highItem;
                AliasToSeriesInfoDict[lowItem.Alias] = lowItem;
                AliasToSeriesInfoDict[closeItem.Alias] = closeItem;

                SeriesInfos.Add(openItem);
                SeriesInfos.Add(highItem);
                SeriesInfos.Add(lowItem);
                SeriesInfos.Add(closeItem);
            }
            if (index >= 0 && index < RenderableSeriesViewModel.DataSeries.Count)
            {
                if (RenderableSeriesViewModel.DataSeries is OhlcDataSeries<DateTime, double> dataSeries)
                {
                    // Candle and OHLC views show all four values. If open is missing because a
                    // line or mountain view was shown before, the list is rebuilt in open, high,
                    // low, close order.
                    if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel || RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel)
                    {
                        if (!SeriesInfos.Contains(AliasToSeriesInfoDict["open"]))
                        {
                            SeriesInfos.Clear();
                            SeriesInfos.Add(AliasToSeriesInfoDict["open"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["high"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["low"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["close"]);
                        }
                        AliasToSeriesInfoDict["open"].Value = dataSeries.OpenValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["high"].Value = dataSeries.HighValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["low"].Value = dataSeries.LowValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["close"].Value = dataSeries.CloseValues[index].ToString(ValueFormat);

                        // All four values share one colour: up when close >= open, otherwise down.
                        // Example: open 10.0 and close 10.0 gives the up colour.
                        var color = dataSeries.CloseValues[index] >= dataSeries.OpenValues[index] ? DefaultUpColor : DefaultDownColor;
                        foreach (var item in SeriesInfos)
                        {
                            item.ValueColor = new SolidColorBrush(color);
                        }
                    }
                    else
                    {
                        // Line and mountain views keep only close, and it is coloured with the
                        // series stroke.
                        SeriesInfos.Remove(AliasToSeriesInfoDict["open"]);
                        SeriesInfos.Remove(AliasToSeriesInfoDict["high"]);
                        SeriesInfos.Remove(AliasToSeriesInfoDict["low"]);
                        AliasToSeriesInfoDict["close"].Value = dataSeries.CloseValues[index].ToString(ValueFormat);

                        foreach (var item in SeriesInfos)
                        {
                            item.ValueColor = new SolidColorBrush(RenderableSeriesViewModel.Stroke.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bound as ResetCommand in every setting layout. It only writes defaults into the setting
        /// models of the current layout; the series itself is repainted only when OnEditSetting
        /// applies the models after OK. Each branch touches only keys that the matching Set*Setting
        /// method created, because GetSettingModel results are dereferenced here without a null
        /// check.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog("", false);
            try
            {
                if (RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = DefaultDownColor;
                }
                else if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
                else if (RenderableSeriesViewModel is MountainRenderableSeriesViewModel)
                {
                    // Mountain and line layouts reuse the wick/upwick key for the line colour, and
                    // mountain reuses fill/upfill for the area fill.
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultFillColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
                else if (RenderableSeriesViewModel is LineRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        public override void SetDefaultParam()
        {
            
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Handles a period change in three ways. Switching into or out of day mode resets the data
        /// and asks the owner to reload it through UpdateData(-1), instead of rebuilding from
        /// SourceDataDict. Only leaving day mode seeds the leading rows again. Between two minute
        /// periods, the bars are rebuilt locally from SourceDataDict.
        /// </summary>
        public void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            try
            {
                // Set first, because the AddRagneData call below rounds times by the new
                // PeriodType.
                PeriodType = newPeriodType;

                if (newPeriodType == PeriodType.OneDay)
                {
                    ParentChartPane.XAxisLabelProvider?.SetTheLabelFormat("yyyy/MM/dd");
                    SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                    ResetData();
                    UpdateData?.Invoke(-1);
                }
                
                else
                {
                    if (oldPeriodType == PeriodType.OneDay)
                    {
                        ParentChartPane.XAxisLabelProvider?.SetTheLabelFormat("yyyy/MM/dd HH:mm");
                        SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                        ResetData();
                        AddRagneData(this.CreateFakeDatas<KDataModel>(FakeDataCount), GlobalDefine.STRING_DEFAULT);
                        UpdateData?.Invoke(-1);
                    }
                    else
                    {
                        // For minute to minute, SubInfo is updated directly and ResetData is not
                        // called, so the stored raw rows survive for re-aggregation.
                        SubInfo.PeriodType = PeriodType;

                        foreach (var seriesName in SeriesNameToDataSeriesDict.Keys)
                        {
                            if (SeriesNameToDataSeriesDict[seriesName] is OhlcDataSeries<DateTime, double> dataSeries)
                            {
                                // Buckets are keyed by the rounded time. The sorted dictionary
                                // hands InsertRange ascending X values.
                                var temp = new SortedDictionary<DateTime, KDataModel>();

                                lock (SourceDictLockObject)
                                {
                                    foreach (var item in SourceDataDict.Values)
                                    {
                                        var tradingTime = item.TradingTime;
                                        // Rounds the minute up to the next multiple of the period,
                                        // so each bucket is labelled by its end. Example with a
                                        // 5-minute period: 10:03 has diff 3 and becomes 10:05,
                                        // while 10:05 and 10:00 stay as they are. Only the minute
                                        // is checked; seconds are left unchanged.
                                        var diff = tradingTime.Minute % (int)PeriodType;
                                        if (diff != 0)
                                        {
                                            tradingTime = tradingTime.AddMinutes((int)PeriodType - diff);
                                        }

                                        // A later row in an existing bucket sets Close and widens
                                        // High/Low. Open and Value stay as the first row in the
                                        // bucket set them, so the order of SourceDataDict.Values
                                        // decides each bar's open.
                                        if (temp.ContainsKey(tradingTime))
                                        {
                                            temp[tradingTime].Close = (item as KDataModel).Close;
                                            if ((item as KDataModel).High > temp[tradingTime].High)
                                            {
                                                temp[tradingTime].High = (item as KDataModel).High;
                                            }
                                            if ((item as KDataModel).Low < temp[tradingTime].Low)
                                            {
                                                temp[tradingTime].Low = (item as KDataModel).Low;
                                            }
                                        }
                                        else
                                        {
                                            temp[tradingTime] = new KDataModel()
                                            {
                                                TradingTime = tradingTime,
                                                Open = (item as KDataModel).Open,
                                                High = (item as KDataModel).High,
                                                Low = (item as KDataModel).Low,
                                                Close = (item as KDataModel).Close,
                                                Value = item.Value
                                            };
                                        }
                                    }
                                }

                                // With no raw rows, the series is left untouched. SuspendUpdates
                                // batches the remove and insert into one redraw. The first
                                // FakeDataCount points are kept, so the series must hold at least
                                // that many.
                                if (temp.Count > 0)
                                {
                                    using (dataSeries.SuspendUpdates())
                                    {
                                        dataSeries.RemoveRange(FakeDataCount, dataSeries.Count - FakeDataCount);
                                        dataSeries.InsertRange(FakeDataCount, temp.Keys, temp.Values.Select(i => i.Open), temp.Values.Select(i => i.High), temp.Values.Select(i => i.Low), temp.Values.Select(i => i.Close));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Merges one live row into the series. In minute mode its time is rounded up to the period
        /// end, as in UpdatePeriodType; in day mode or with PeriodType None it is reduced to its
        /// date. A row in the last bucket updates that bar and a row in a later bucket starts a new
        /// bar. A row for an earlier bucket, or any row while the series is empty, changes no bar.
        /// A value that is not a KDataModel fails with a null reference, which the catch logs.
        /// </summary>
        public void AddData(DataModel value, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            try
            {
                if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
                {
                    var dataSeries = SeriesNameToDataSeriesDict[seriesName] as OhlcDataSeries<DateTime, double>;
                    var newKItem = value as KDataModel;

                    var dateTime = newKItem.TradingTime;
                    if (PeriodType != PeriodType.None && PeriodType != PeriodType.OneDay)
                    {
                        var diff = dateTime.Minute % (int)PeriodType;
                        if (diff != 0)
                        {
                            dateTime = dateTime.AddMinutes((int)PeriodType - diff);
                        }
                    }
                    else
                    {
                        dateTime = newKItem.TradingTime.Date;
                    }

                    if (dataSeries != null)
                    {
                        // Only the row's close is used. It becomes the bar's close and may raise
                        // the high or lower the low; the row's own open, high and low are ignored.
                        // Example: last bar O10 H12 L9 C11 and row close 13 gives O10 H13 L9 C13.
                        var close = newKItem.Close;
                        if (dataSeries.XValues.Count != 0)
                        {
                            // In day mode the date comparison matches even when the last X value
                            // carries a time of day.
                            if (dataSeries.XValues.Last() == dateTime || (PeriodType == PeriodType.OneDay && dataSeries.XValues.Last().Date == dateTime.Date))
                            {
                                var open = dataSeries.OpenValues.Last();
                                var high = dataSeries.HighValues.Last();
                                var low = dataSeries.LowValues.Last();
                                var cl = close;
                                if (close > high)
                                {
                                    high = close;
                                }
                                else if (close < low)
                                {
                                    low = close;
                                }

                                dataSeries.Update(dateTime, open, high, low, close);

                                // Raw rows are keyed by their own unrounded time. An existing raw
                                // row takes the current bar's open, high and low plus the new
                                // close, and its Value accumulates. A new raw row is stored flat
                                // at the close.
                                lock (SourceDictLockObject)
                                {
                                    if (SourceDataDict.ContainsKey(newKItem.TradingTime))
                                    {
                                        var old = SourceDataDict[newKItem.TradingTime] as KDataModel;
                                        old.Open = open;
                                        old.High = high;
                                        old.Low = low;
                                        old.Close = cl;
                                        old.Value = old.Value + newKItem.Value;
                                    }
                                    else
                                    {
                                        SourceDataDict[newKItem.TradingTime] = new KDataModel()
                                        {
                                            TradingTime = newKItem.TradingTime,
                                            Open = close,
                                            High = close,
                                            Low = close,
                                            Close = close,
                                            Value = newKItem.Value
                                        };
                                    }
                                }

                                // A null Y1 means the line has not been placed yet: Reload clears
                                // it and AddRagneData sets it. Live rows therefore only move a
                                // line that is already placed.
                                if (SeriesNameToAnnotationDict[seriesName].Y1 != null)
                                {
                                    SeriesNameToAnnotationDict[seriesName].Y1 = close;
                                    UpdateAnnotationColor(open, cl, seriesName);
                                }
                            }
                        }
                        // A later bucket starts a flat bar at the close. Example with a 5-minute
                        // period and last bar 10:05: a row at 10:06 rounds to 10:10 and is
                        // appended. A row for an earlier bucket falls through both branches, and
                        // only UpdateData is raised.
                        if (dataSeries.XValues.Count != 0 && dateTime > dataSeries.XValues.Last())
                        {
                            dataSeries.Append(dateTime, close, close, close, close);
                            lock (SourceDictLockObject)
                            {
                                SourceDataDict[newKItem.TradingTime] = new KDataModel()
                                {
                                    TradingTime = newKItem.TradingTime,
                                    Open = close,
                                    High = close,
                                    Low = close,
                                    Close = close,
                                    Value = newKItem.Value
                                };
                            }
                            if (SeriesNameToAnnotationDict[seriesName].Y1 != null)
                            {
                                SeriesNameToAnnotationDict[seriesName].Y1 = close;
                                // Open equals close here, so the annotation takes the up colour.
                                UpdateAnnotationColor(close, close, seriesName);
                            }
                        }

                        UpdateData?.Invoke(PeriodType == PeriodType.OneDay ? 0 : FakeDataCount);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// Bulk merge of history. Only a List&lt;KDataModel&gt; is accepted; any other sequence is
        /// ignored without an error. Existing bars and new rows are merged into one sorted set,
        /// then the series is cleared and refilled, so calls with overlapping data merge instead of
        /// duplicating.
        /// </summary>
        public void AddRagneData(IEnumerable<DataModel> values, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            try
            {
                if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
                {
                    var dataSeries = SeriesNameToDataSeriesDict[seriesName] as OhlcDataSeries<DateTime, double>;
                    var dps = values as List<KDataModel>;

                    if (dataSeries != null && dps != null)
                    {
                        var temp = new SortedDictionary<DateTime, KDataModel>();

                        lock (SourceDictLockObject)
                        {
                            foreach (var dataPoint in dps)
                            {
                                // Rows dated before year 100 go into the merge without bucketing
                                // and are not stored in SourceDataDict. They sort ahead of real
                                // dates, which keeps them at the start of the series.
                                if (dataPoint.TradingTime.Year < 100)
                                {
                                    temp[dataPoint.TradingTime] = dataPoint;
                                }
                                else
                                {
                                    SourceDataDict[dataPoint.TradingTime] = dataPoint;
                                }
                            }
                        }
                        // Existing bars are copied in by their X value, so a new row that falls
                        // into an existing bucket extends that bar instead of replacing it.
                        for (int i = 0; i < dataSeries.Count; i++)
                        {
                            temp[dataSeries.XValues[i]] = new KDataModel()
                            {
                                TradingTime = dataSeries.XValues[i],
                                Open = dataSeries.OpenValues[i],
                                High = dataSeries.HighValues[i],
                                Low = dataSeries.LowValues[i],
                                Close = dataSeries.CloseValues[i]
                            };
                        }
                        // Real rows are rounded up to the period end, as in UpdatePeriodType.
                        // Within a bucket, each row overwrites Open and Close and widens High/Low,
                        // so the result follows list order. Value is not carried into the bars.
                        foreach (var item in dps)
                        {
                            if (item.TradingTime.Year > 100)
                            {
                                var tradingTime = item.TradingTime;
                                var diff = tradingTime.Minute % (int)PeriodType;
                                if (diff != 0)
                                {
                                    tradingTime = tradingTime.AddMinutes((int)PeriodType - diff);
                                }

                                if (temp.ContainsKey(tradingTime))
                                {
                                    temp[tradingTime].Open = item.Open;
                                    temp[tradingTime].Close = item.Close;
                                    if (item.High > temp[tradingTime].High)
                                    {
                                        temp[tradingTime].High = item.High;
                                    }
                                    if (item.Low < temp[tradingTime].Low)
                                    {
                                        temp[tradingTime].Low = item.Low;
                                    }
                                }
                                else
                                {
                                    temp[tradingTime] = new KDataModel()
                                    {
                                        TradingTime = tradingTime,
                                        Open = item.Open,
                                        High = item.High,
                                        Low = item.Low,
                                        Close = item.Close
                                    };
                                }
                            }
                        }

                        // Clear followed by Append rebuilds the whole series from the sorted keys,
                        // in ascending time order.
                        dataSeries.Clear();
                        dataSeries.Append(temp.Keys, temp.Values.Select(i => i.Open), temp.Values.Select(i => i.High), temp.Values.Select(i => i.Low), temp.Values.Select(i => i.Close));

                        if (SeriesNameToAnnotationDict.ContainsKey(seriesName))
                        {
                            // The line is placed only once, by the first load whose newest key is
                            // a real date. Later bulk loads leave it wherever AddData moved it.
                            // The legend is refreshed for the newest bar at the same moment.
                            if (SeriesNameToAnnotationDict[seriesName].Y1 == null && temp.Count > 0)
                            {
                                if (temp.Keys.Last().Year > 100)
                                {
                                    SeriesNameToAnnotationDict[seriesName].Y1 = temp.Values.Last().Close;
                                    UpdateAnnotationColor(temp.Values.Last().Open, temp.Values.Last().Close, seriesName);
                                    UpdateSeriesInfo(dataSeries.Count - 1);
                                }
                            }
                        }
                        UpdateData?.Invoke(PeriodType == PeriodType.OneDay ? 0 : FakeDataCount);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Clears every annotation level so the next AddRagneData places the line again. It then
        /// resets the data and asks the owner to reload through UpdateData(-1). As in
        /// UpdatePeriodType, only the minute branch seeds the leading rows again.
        /// </summary>
        public void Reload()
        {
            foreach (var item in SeriesNameToAnnotationDict.Values)
            {
                item.Y1 = null;
            }

            if (PeriodType == PeriodType.OneDay)
            {
                ParentChartPane.XAxisLabelProvider?.SetTheLabelFormat("yyyy/MM/dd");
                SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                ResetData();
                UpdateData?.Invoke(-1);
            }
            else
            {
                ParentChartPane.XAxisLabelProvider?.SetTheLabelFormat("yyyy/MM/dd HH:mm");
                SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                ResetData();
                AddRagneData(this.CreateFakeDatas<KDataModel>(FakeDataCount), GlobalDefine.STRING_DEFAULT);
                UpdateData?.Invoke(-1);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Applies colours and thickness to whichever series type is current. Nullable arguments
        /// let callers pass null for parts a type does not use. A branch that casts a null value
        /// throws; the catch logs it, and assignments made before the throw stay applied.
        /// </summary>
        private void SetTheme(Color? upWick, Color? upFill, Color? downWick, Color? downFill, int? thickness)
        {
            try
            {
                if (RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel candleSeries)
                {
                    candleSeries.StrokeUp = upWick;
                    // Fills need brushes, while strokes take the Color directly.
                    candleSeries.FillUp = new SolidColorBrush((Color)upFill);
                    candleSeries.StrokeDown = downWick;
                    candleSeries.FillDown = new SolidColorBrush((Color)downFill);
                }
                else if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel ohlcSeries)
                {
                    ohlcSeries.StrokeUp = upWick;
                    ohlcSeries.StrokeDown = downWick;
                    ohlcSeries.StrokeThickness = (int)thickness;
                }
                else if (RenderableSeriesViewModel is MountainRenderableSeriesViewModel mountainSeries)
                {
                    mountainSeries.Stroke = upWick;
                    mountainSeries.Fill = new SolidColorBrush((Color)upFill);
                    mountainSeries.StrokeThickness = (int)thickness;
                }
                else if (RenderableSeriesViewModel is LineRenderableSeriesViewModel lineSeries)
                {
                    lineSeries.Stroke = upWick;
                    lineSeries.StrokeThickness = (int)thickness;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Returns the X value at index, or the newest X value when the index falls in the leading
        /// FakeDataCount rows or past the end. Example with FakeDataCount 3 and 10 points: 5 gives
        /// X[5], while 1 and 12 both give X[9]. With an empty series Last throws, and this method
        /// does not catch it.
        /// </summary>
        public DateTime GetDateTimeByIndex(int index)
        {
            if (SeriesNameToDataSeriesDict.ContainsKey(GlobalDefine.STRING_DEFAULT))
            {
                if (SeriesNameToDataSeriesDict[GlobalDefine.STRING_DEFAULT] is OhlcDataSeries<DateTime, double> dataSeries)
                {
                    if (index >= FakeDataCount && index < dataSeries.XValues.Count)
                    {
                        return dataSeries.XValues[index];
                    }
                    else
                    {
                        return dataSeries.XValues.Last();
                    }
                }
                else
                {
                    throw new Exception("dataSeries is null.");
                }
            }
            else
            {
                throw new Exception("No series named " + GlobalDefine.STRING_DEFAULT);
            }
        }

        /// <summary>
        /// Finds the index of a bar within one period of dateTime, using exact matches only. It
        /// tries offsets of 0, 1, 2… minutes, first below and then above, so the earlier time wins
        /// a tie. Example with a 5-minute period and bars at 10:00 and 10:05: 10:03 tries 10:03,
        /// 10:02, 10:04 and 10:01, then finds 10:05.
        /// </summary>
        public int GetClosetDateTimeIndex(DateTime dateTime)
        {
            if (SeriesNameToDataSeriesDict.ContainsKey(GlobalDefine.STRING_DEFAULT))
            {
                if (SeriesNameToDataSeriesDict[GlobalDefine.STRING_DEFAULT] is OhlcDataSeries<DateTime, double> dataSeries)
                {
                    for (int i = 0; i < (int)PeriodType; i++)
                    {
                        var index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(-i));
                        if (index != -1)
                        {
                            return index;
                        }
                        index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(i));
                        if (index != -1)
                        {
                            return index;
                        }
                    }
                    // A time after the newest bar snaps to that bar. The offset-0 check then
                    // matches it whenever the period is at least one minute.
                    if (dateTime > dataSeries.XValues.Last())
                    {
                        dateTime = dataSeries.XValues.Last();
                        for (int i = 0; i < (int)PeriodType; i++)
                        {
                            var index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(-i));
                            if (index != -1)
                            {
                                return index;
                            }
                        }
                    }
                    // An unmatched time before the newest bar maps to FakeDataCount, the first
                    // index after the leading rows. Count, one past the end, is returned when no
                    // loop pass ran, which happens when (int)PeriodType is zero or less.
                    if (dateTime < dataSeries.XValues.Last())
                    {
                        return FakeDataCount;
                    }
                    else
                    {
                        return dataSeries.Count;
                    }
                }
                else
                {
                    throw new Exception("dataSeries is null.");
                }
            }
            else
            {
                throw new Exception("No series named " + GlobalDefine.STRING_DEFAULT);
            }
        }

        /// <summary>
        /// Takes a snapshot of raw row times under the lock. In minute mode only times on a period
        /// boundary are kept; with 5 minutes, 10:05 is kept and 10:03 dropped. Day mode returns all
        /// times.
        /// </summary>
        public List<DateTime> GetDataTimes()
        {
            lock (SourceDictLockObject)
            {
                if (PeriodType != PeriodType.OneDay)
                    return SourceDataDict.Keys.Where(i => i.Minute % (int)PeriodType == 0).ToList();
                else
                    return SourceDataDict.Keys.ToList();
            }
        }

        /// <summary>
        /// Swaps the drawing type while keeping the data. The old view model is removed from both
        /// this indicator's list and the pane's list, then replaced and styled. It gets a fresh
        /// setting layout, which discards earlier style edits, and is added back to both lists.
        /// </summary>
        public void ChangeSeriesType(PriceSeriesType seriesType)
        {
            RenderableSeriesViewModels.Remove(RenderableSeriesViewModel);

            ParentChartPane.RenderableSeriesViewModels.Remove(RenderableSeriesViewModel);
            switch (seriesType)
            {
                case PriceSeriesType.Candle:
                    // The initializer reads DataSeries from the old view model, because the
                    // property is assigned only after the new object is built.
                    RenderableSeriesViewModel = new CandlestickRenderableSeriesViewModel()
                    {
                        AntiAliasing = false,
                        DataSeries = RenderableSeriesViewModel.DataSeries,
                        IsSelected = true,
                        StrokeThickness = 1,
                    };
                    // Candles ignore thickness in SetTheme, so null is passed.
                    SetTheme(DefaultUpColor, DefaultUpColor, DefaultDownColor, DefaultDownColor, null);
                    SetCandleSetting();
                    break;
                case PriceSeriesType.Ohlc:
                    RenderableSeriesViewModel = new OhlcRenderableSeriesViewModel()
                    {
                        DataSeries = RenderableSeriesViewModel.DataSeries,
                        IsSelected = true,
                        StrokeThickness = DefaultThickness,
                    };
                    SetTheme(DefaultUpColor, null, DefaultDownColor, null, DefaultThickness);
                    SetOhlcSetting();
                    break;
                case PriceSeriesType.Mountain:
                    RenderableSeriesViewModel = new MountainRenderableSeriesViewModel()
                    {
                        DataSeries = RenderableSeriesViewModel.DataSeries,
                        IsSelected = true,
                        StrokeThickness = DefaultThickness,
                    };
                    SetTheme(DefaultColor, DefaultFillColor, null, null, DefaultThickness);
                    SetMountainSetting();
                    break;
                case PriceSeriesType.Line:
                    RenderableSeriesViewModel = new LineRenderableSeriesViewModel()
                    {
                        DataSeries = RenderableSeriesViewModel.DataSeries,
                        IsSelected = true,
                        StrokeThickness = DefaultThickness,
                        ZeroLineY = 0,
                    };
                    SetTheme(DefaultColor, null, null, null, DefaultThickness);
                    SetLineSetting();
                    break;
            }

            // The annotation colour here comes from the defaults and the direction of the last
            // bar, not from the chosen type. Later calls to UpdateAnnotationColor use the series
            // strokes instead.
            if (RenderableSeriesViewModel.DataSeries is OhlcDataSeries<DateTime, double> dataSeries)
            {
                if (dataSeries.Count > 0 && dataSeries.CloseValues.Last() >= dataSeries.OpenValues.Last())
                {
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultUpColor;
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultUpColor));
                }
                else
                {
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultDownColor;
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultDownColor));
                }
            }
            else
            {
                (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultColor;
                (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultColor));
            }
            RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
            ParentChartPane.RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
        }

        /// <summary>
        /// Candle layout: fill and wick rows, each with a down and an up colour column. The keys
        /// fill/wick and downfill/upfill/downwick/upwick are the ones every lookup in this class
        /// uses.
        /// </summary>
        private void SetCandleSetting()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);

                StyleSettingManager.AddColumn("fill", new ColorSettingModel("downfill", "", DefaultDownColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "", DefaultUpColor));


                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultUpColor));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// OHLC layout: wick colours plus a thickness row. It has no fill row, so fill lookups
        /// yield null with this layout.
        /// </summary>
        private void SetOhlcSetting()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultUpColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Mountain layout: one fill colour under upfill, the line colour under upwick, and
        /// thickness. It has no down colours.
        /// </summary>
        private void SetMountainSetting()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_LINE_COLOR);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "", DefaultFillColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Line layout: only the line colour under upwick and the thickness.
        /// </summary>
        private void SetLineSetting()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_LINE_COLOR);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Returns -1 when there is no series or the series is empty, otherwise the last index.
        /// </summary>
        public int GetLastDataIndex()
        {
            if (RenderableSeriesViewModel != null && RenderableSeriesViewModel.DataSeries != null)
            {
                return RenderableSeriesViewModel.DataSeries.Count - 1;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Colours the price line and its label by bar direction. Dispatcher.Invoke runs this
        /// synchronously on the application's UI thread, whichever thread calls it. Up and down
        /// colours come from the current series strokes, so edited theme colours are followed; line
        /// and mountain views use one stroke for both. The label foreground is derived from the
        /// line colour by CalculateForegroundColor.
        /// </summary>
        private void UpdateAnnotationColor(double open, double close, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Color up = DefaultUpColor;
                Color down = DefaultDownColor;
                if (RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel c)
                {
                    up = c.StrokeUp.Value;
                    down = c.StrokeDown.Value;
                }
                else if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel o)
                {
                    up = o.StrokeUp.Value;
                    down = o.StrokeDown.Value;
                }
                else
                {
                    up = RenderableSeriesViewModel.Stroke.Value;
                    down = RenderableSeriesViewModel.Stroke.Value;
                }


                if (close >= open)
                {
                    (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Stroke = up;
                    (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(up));
                }
                else
                {
                    (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Stroke = down;
                    (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(down));
                }
            });
        }


        /// <summary>
        /// Serialises visibility and the five style values through SettingDictToString. Keys
        /// missing from the current layout produce null values. If any exception occurs, it is
        /// logged and an empty string is returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var setting = new Dictionary<string, string>
                {
                    ["IsVisible"] = IsVisible.ToString(),
                    ["downfill"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill")?.SettingColor.ToString(),
                    ["upfill"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill")?.SettingColor.ToString(),
                    ["downwick"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick")?.SettingColor.ToString(),
                    ["upwick"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick")?.SettingColor.ToString(),
                    ["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString()
                };
                return SettingDictToString(setting);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return "";
        }
        /// <summary>
        /// Restores what GetSettingString wrote. A missing key or an invalid IsVisible value
        /// throws; the catch logs it, and the later steps are not applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var dic = SettingStringToDict(setting);
                IsVisible = bool.Parse(dic["IsVisible"]);

                var downfillColor = GlobalFunction.GetStringColor(dic["downfill"]);
                var upfillColor = GlobalFunction.GetStringColor(dic["upfill"]);
                var downwickColor = GlobalFunction.GetStringColor(dic["downwick"]);
                var upwickColor = GlobalFunction.GetStringColor(dic["upwick"]);

                // A null, unparsable or zero thickness ends up as 0 and falls back to
                // DefaultThickness.
                int.TryParse(dic["thickness"], out int thickness);
                if (thickness == 0)
                {
                    thickness = DefaultThickness;
                }

                var downfill = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill");
                var upfill = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill");
                var downwick = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick");
                var upwick = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick");

                var thicknessModel = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");

                // Only setting models present in the current layout are updated. SetTheme still
                // receives every parsed value and uses only those its branch needs.
                if (downfill != null)
                {
                    downfill.SettingColor = downfillColor;
                }
                if (upfill != null)
                {
                    upfill.SettingColor = upfillColor;
                }

                if (downwick != null)
                {
                    downwick.SettingColor = downwickColor;
                }
                if (upwick != null)
                {
                    upwick.SettingColor = upwickColor;
                }
                if (thicknessModel != null)
                {
                    thicknessModel.Value = thickness;
                }

                OnVisibleChanged();

                SetTheme(upwickColor, upfillColor, downwickColor, downfillColor, thickness);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        #endregion Private Methods
    }
}
