/*
 * Keeps one indicator line whose points come from its own subscription and shares a time axis with
 * the price bars. The constructor builds the series and its label line, then pads the series with
 * placeholders. Live points go through AddData, which updates or extends the last period bucket.
 * History goes through AddRagneData, which merges and rebuilds the series. FitDataTime and
 * UpdatePeriodType rebuild the series from SourceDataDict, the received points keyed by their
 * original times, which every writer touches only under LockSourceDataObject. The label line's Y1
 * follows the latest value and is cleared by ResetTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using TechChart.ViewModels.Indicators.Interfaces;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// Base for a single-line indicator fed by its own subscription (IV, Greeks, PC ratio, RV,
    /// HV ...). Its points are aligned to the bar period and padded at the front with as many
    /// placeholder points as the price indicator has (MinFakeDataCount, or DayFakeDataCount on
    /// the one-day period), so FitDataTime can line its X indexes up with the price bars.
    /// The same as SpreadTechChart's FittableIndicatorViewModel.
    /// </summary>
    abstract class FittableIndicatorViewModel : IndicatorViewModelBase, IAddData
    {
        /// <summary>
        /// The only renderable, created in InitializeRenderable. UpdateSeriesInfo and ApplyStyle
        /// dereference it, so it must exist before either runs.
        /// </summary>
        protected LineRenderableSeriesViewModel _lineRenderableSeriesViewModel;

        public int DefaultThickness { get; } = 2;
        public Color DefaultColor { get; }

        /// <summary>
        /// Read from the current PeriodType on every use, so after UpdatePeriodType switches to or
        /// from the one-day period, the next padding gives 2000 or 5000 points.
        /// </summary>
        protected int FakeDataCount => PeriodType == PeriodType.OneDay ? DayFakeDataCount : MinFakeDataCount;

        public FittableIndicatorViewModel(string title, PeriodType periodType, string valueFormat)
            : this(title, periodType, GlobalFunction.GetStringColor("#FFFFD166"), valueFormat)
        {
        }

        /// <summary>
        /// DefaultColor and ValueFormat are set first because InitializeRenderable reads the color
        /// and InitializeAnnotation reads the format. The initializers are virtual calls, so
        /// derived overrides run before the derived constructor body.
        /// </summary>
        public FittableIndicatorViewModel(string title, PeriodType periodType, Color defaultColor, string valueFormat)
            : base(title, periodType)
        {
            DefaultColor = defaultColor;
            ValueFormat = valueFormat;
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            // Padding must come after InitializeRenderable. AddRagneData looks the series up by
            // name and does nothing if it is not yet registered.
            AddRagneData(CreateFakeDatas<DataModel>(FakeDataCount));
        }

        /// <summary>
        /// A point in the same period bucket as the last one overwrites it; a later point is
        /// appended; an earlier one is dropped.
        /// </summary>
        public void AddData(DataModel value, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            try
            {
                // Only a registered XY series is fed. An unknown series name drops the point
                // without logging.
                if (SeriesNameToDataSeriesDict.TryGetValue(seriesName, out var series) &&
                    series is XyDataSeries<DateTime, double> srcDataSeries)
                {
                    DateTime originalXValue = value.TradingTime;
                    // The plotted X is the period bucket. With a 5-minute period, 10:07 and 10:09
                    // both land on 10:10.
                    DateTime xValue = GetFormatTimeByPeriod(value.TradingTime);
                    lock (LockSourceDataObject)
                    {
                        // After padding, the last X is a placeholder in year 1, so the first real
                        // point is always later and is appended. On an empty series, every point
                        // falls through to the return below.
                        if (srcDataSeries.XValues.Count != 0 && srcDataSeries.XValues.Last() == xValue)
                        {
                            srcDataSeries.Update(xValue, value.Value);
                        }
                        else if (srcDataSeries.XValues.Count != 0 && xValue > srcDataSeries.XValues.Last())
                        {
                            srcDataSeries.Append(xValue, value.Value);
                        }
                        else
                        {
                            // A point older than the last bucket changes neither SourceDataDict
                            // nor the label.
                            return;
                        }
                        // The point is keyed by its unrounded time. In the 10:07/10:09 example,
                        // the plotted 10:10 holds the later value, but SourceDataDict gets two
                        // entries. FitDataTime and UpdatePeriodType rely on these original times.
                        SourceDataDict[originalXValue] = new DataModel { TradingTime = originalXValue, Value = value.Value };
                    }
                    if (SeriesNameToAnnotationDict.ContainsKey(seriesName))
                    {
                        SeriesNameToAnnotationDict[seriesName].Y1 = value.Value;
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Merges the points with the series in time order (a point at the same period time
        /// replaces the old one) and rebuilds the series. Placeholders (year below 100) keep their
        /// own time.
        /// </summary>
        public void AddRagneData(IEnumerable<DataModel> values, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            try
            {
                if (values != null && SeriesNameToDataSeriesDict.TryGetValue(seriesName, out var series) &&
                    series is XyDataSeries<DateTime, double> srcDataSeries)
                {
                    // Existing points, placeholders included, are seeded under their already
                    // bucketed times, so an incoming point in the same bucket replaces them.
                    var valueDict = new SortedDictionary<DateTime, DataModel>();
                    for (int i = 0; i < srcDataSeries.Count; i++)
                    {
                        valueDict[srcDataSeries.XValues[i]] = new DataModel { TradingTime = srcDataSeries.XValues[i], Value = srcDataSeries.YValues[i] };
                    }
                    lock (LockSourceDataObject)
                    {
                        foreach (var input in values)
                        {
                            // Placeholders skip rounding. With a 5-minute period, the year-1 times
                            // 0:01 to 0:04 would all round to 0:05 and merge, leaving fewer points
                            // than FakeDataCount. FitDataTime's count check depends on that
                            // number.
                            if (input.TradingTime.Year < 100)
                            {
                                valueDict[input.TradingTime] = input;
                            }
                            else
                            {
                                // Within one call, a later input in the same bucket wins on the
                                // plot, while SourceDataDict keeps each input under its own time.
                                valueDict[GetFormatTimeByPeriod(input.TradingTime)] = input;
                                SourceDataDict[input.TradingTime] = input;
                                IsReceivedHistoryData = true;
                            }
                        }
                    }
                    using (srcDataSeries.SuspendUpdates())
                    {
                        // Clear then Append inside SuspendUpdates replaces the series in one
                        // redraw. The sorted keys keep X in ascending order.
                        srcDataSeries.Clear();
                        srcDataSeries.Append(valueDict.Keys, valueDict.Values.Select(i => i.Value));
                    }
                    // The label line takes the last value only while it is unset, so a live value
                    // from AddData is not overwritten by history.
                    if (valueDict.Count > 0 && SeriesNameToAnnotationDict.ContainsKey(seriesName) &&
                        SeriesNameToAnnotationDict[seriesName].Y1 == null &&
                        !double.IsNaN(valueDict.Values.Last().Value))
                    {
                        SeriesNameToAnnotationDict[seriesName].Y1 = valueDict.Values.Last().Value;
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Points the subscription at the symbol (keeping its param and day counts), clears the
        /// data and pads the series again.
        /// </summary>
        public virtual void Reload(string symbol)
        {
            ResetTo(symbol);
        }

        private void ResetTo(string symbol)
        {
            // Cleared so that AddRagneData, which fills the label only while Y1 is null, takes the
            // value from the next history.
            foreach (var item in SeriesNameToAnnotationDict.Values)
            {
                item.Y1 = null;
            }
            if (SubInfo != null)
            {
                // Without a SubInfo, only the data is reset. Otherwise the start and end window is
                // recomputed for the current PeriodType, while param and day counts are kept.
                SetSubInfo(symbol, SubInfo.SubDataType, PeriodType, SubInfo.Param, SubInfo.FirstSubDays, SubInfo.NextSubDays);
            }
            // ResetData empties the series, so padding has to follow it, or the placeholders would
            // be lost.
            ResetData();
            AddRagneData(CreateFakeDatas<DataModel>(FakeDataCount));
        }

        /// <summary>
        /// Rebuilds the series on the given price-bar times: the placeholders, then for each time
        /// the received point or an empty one (NaN) where none was received before the last point.
        /// </summary>
        public void FitDataTime(List<DateTime> dateTimes)
        {
            try
            {
                if (dateTimes == null || dateTimes.Count == 0)
                    return;

                foreach (var series in SeriesNameToDataSeriesDict.Values)
                {
                    // The check compares counts only. For example, 5000 placeholders plus 120
                    // points against 120 bar times is skipped, even if those times differ.
                    if (!(series is XyDataSeries<DateTime, double> srcDataSeries) ||
                        srcDataSeries.Count - FakeDataCount == dateTimes.Count)
                    {
                        continue;
                    }

                    // The rebuild starts from fresh placeholders. Points already on the series are
                    // discarded, and only bar times matched in SourceDataDict get values back.
                    var valueDict = new SortedDictionary<DateTime, DataModel>();
                    foreach (var fake in CreateFakeDatas<DataModel>(FakeDataCount))
                    {
                        valueDict[fake.TradingTime] = fake;
                    }
                    lock (LockSourceDataObject)
                    {
                        foreach (DateTime dateTime in dateTimes)
                        {
                            // The lookup is exact, so it matches only received points whose
                            // original time equals a bar time.
                            if (SourceDataDict.TryGetValue(dateTime, out var data))
                            {
                                valueDict[dateTime] = new DataModel { TradingTime = dateTime, Value = data.Value };
                            }
                            else if (SourceDataDict.Count == 0 || dateTime < SourceDataDict.Keys.Last())
                            {
                                valueDict[dateTime] = new DataModel { TradingTime = dateTime };
                            }
                        }
                    }
                    using (srcDataSeries.SuspendUpdates())
                    {
                        srcDataSeries.Clear();
                        srcDataSeries.Append(valueDict.Keys, valueDict.Values.Select(i => i.Value));
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Moving to or from the one-day period changes the placeholders and the subscription, so
        /// the data is cleared and fetched again. Between two minute periods the received points
        /// are regrouped here: only those on a boundary of the new period are kept.
        /// </summary>
        public override void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            try
            {
                // Set before any return, so FakeDataCount and GetFormatTimeByPeriod use the new
                // period even when there is no subscription.
                PeriodType = newPeriodType;
                if (SubInfo == null)
                {
                    return;
                }
                if (newPeriodType == PeriodType.OneDay || oldPeriodType == PeriodType.OneDay)
                {
                    // The reset re-subscribes the same symbol. SetSubInfo then computes the daily
                    // window of 2000 days back or the symbol's own window.
                    ResetTo(SubInfo.Symbol);
                    return;
                }

                // Only the period on the shared SubInfo changes here. Its start and end times stay
                // as they were.
                SubInfo.PeriodType = newPeriodType;
                foreach (var series in SeriesNameToDataSeriesDict.Values)
                {
                    if (series is XyDataSeries<DateTime, double> srcDataSeries)
                    {
                        var valueDict = new SortedDictionary<DateTime, DataModel>();
                        foreach (var fake in CreateFakeDatas<DataModel>(FakeDataCount))
                        {
                            valueDict[fake.TradingTime] = fake;
                        }
                        lock (LockSourceDataObject)
                        {
                            // Only the minute is tested, and seconds are ignored. With a new
                            // period of 5, 10:10 is kept and 10:07 dropped. Kept points stay under
                            // their original times, not rounded ones.
                            foreach (var item in SourceDataDict.Where(i => i.Key.Minute % (int)newPeriodType == 0))
                            {
                                valueDict[item.Key] = item.Value;
                            }
                        }
                        using (srcDataSeries.SuspendUpdates())
                        {
                            srcDataSeries.Clear();
                            srcDataSeries.Append(valueDict.Keys, valueDict.Values.Select(i => i.Value));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        #region override Function
        protected override void InitializeRenderable()
        {
            try
            {
                _lineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                var lineXyDataSeries = new XyDataSeries<DateTime, double>();
                lineXyDataSeries.SeriesName = GlobalDefine.STRING_DEFAULT;
                // The default key is the one AddData, AddRagneData and InitializeAnnotation use,
                // so all of them reach this series.
                SeriesNameToDataSeriesDict[lineXyDataSeries.SeriesName] = lineXyDataSeries;
                _lineRenderableSeriesViewModel.DataSeries = lineXyDataSeries;
                _lineRenderableSeriesViewModel.Stroke = DefaultColor;
                _lineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;
                RenderableSeriesViewModels.Add(_lineRenderableSeriesViewModel);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        protected override void InitializeAnnotation()
        {
            try
            {
                // The label shares the series key so that value updates find it. ApplyStyle casts
                // it back to MyHorizontalLineAnnotation.
                SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] = new MyHorizontalLineAnnotation(DefaultColor, ValueFormat);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        public override void UpdateSeriesInfo(int index)
        {
            // The index is clamped into range. With 100 points, 150 becomes 99. On an empty series
            // it becomes -1, and the value update below is skipped.
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _lineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _lineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The single entry is created once, under the alias "seriesInfo", which the lookup
            // below depends on.
            if (SeriesInfos.Count == 0)
            {
                var seriesInfo = new SeriesInfoModel("seriesInfo", "");
                AliasToSeriesInfoDict[seriesInfo.Alias] = seriesInfo;
                SeriesInfos.Add(seriesInfo);
            }

            if (index >= 0 && index < _lineRenderableSeriesViewModel.DataSeries.Count &&
                _lineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> srcDataSeries)
            {
                // Placeholder points are formatted the same way as received ones.
                AliasToSeriesInfoDict["seriesInfo"].Value = srcDataSeries.YValues[index].ToString(ValueFormat);
                foreach (var item in SeriesInfos)
                {
                    item.ValueColor = new SolidColorBrush(_lineRenderableSeriesViewModel.Stroke.Value);
                }
            }
        }

        public override void SetDefaultStyle()
        {
            WriteLog();
            // Only the setting models change here. The line and label take the new values when
            // ApplyStyle runs.
            StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color").SettingColor = DefaultColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        public override void SetDefaultParam()
        {
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog();
                // The clone is restored when the dialog is cancelled, undoing edits made in it.
                var backupSetting = StyleSettingManager.Clone();
                // A null param manager hides the param button, since this indicator has only style
                // settings.
                IndicatorSettingView dialog = OpenSettingWindow(null, StyleSettingManager);
                if (dialog.ShowDialog() == true)
                {
                    if ((dialog.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        ApplyStyle(StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color").SettingColor,
                                   StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value);
                    }
                }
                else
                {
                    StyleSettingManager = backupSetting;
                    WriteLog("cancel");
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        public override string GetSettingString()
        {
            try
            {
                // The keys must match those SetSettingString reads. A missing setting model stores
                // null for its key.
                var param = new Dictionary<string, string>
                {
                    ["IsVisible"] = IsVisible.ToString(),
                    ["color"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color")?.SettingColor.ToString(),
                    ["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString()
                };
                return SettingDictToString(param);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
            // Reached only after an exception, so the caller gets an empty string.
            return "";
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                var param = SettingStringToDict(setting);
                // A missing key or unparsable flag throws here and is logged, and no visibility or
                // style from the string is applied.
                IsVisible = bool.Parse(param["IsVisible"]);
                Color lineColor = GlobalFunction.GetStringColor(param["color"]);
                // A failed parse leaves 0, and an explicit "0" does too. Both become
                // DefaultThickness, which is 2.
                int.TryParse(param["thickness"], out int lineThickness);
                lineThickness = lineThickness == 0 ? DefaultThickness : lineThickness;

                var colorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color");
                var thicknessSetting = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                if (colorSetting != null)
                    colorSetting.SettingColor = lineColor;
                if (thicknessSetting != null)
                    thicknessSetting.Value = lineThickness;

                // The restored IsVisible is pushed to the series and annotation.
                OnVisibleChanged();
                ApplyStyle(lineColor, lineThickness);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }
        #endregion

        private void ApplyStyle(Color lineColor, int lineThickness)
        {
            // Invoke runs the annotation changes on the UI dispatcher and waits for them to
            // finish. The series stroke below is set on the calling thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var annotation = (MyHorizontalLineAnnotation)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT];
                annotation.Stroke = lineColor;
                // The label text color is derived from the line color by CalculateForegroundColor.
                annotation.Foreground = new SolidColorBrush(lineColor.CalculateForegroundColor());
            });
            _lineRenderableSeriesViewModel.Stroke = lineColor;
            _lineRenderableSeriesViewModel.StrokeThickness = lineThickness;
            WriteLog($"lineColor:{lineColor}, lineThickness:{lineThickness}");
        }
    }
}
