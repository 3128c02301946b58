/*
 * Draws an indicator as a single line series, with a horizontal line annotation that follows its
 * latest value, and keeps that line aligned to the main chart's bar times. AddData and
 * AddRagneData map each incoming time to its bar, write the drawn series and record the raw point
 * in SourceDataDict under SourceDictLockObject. FitDataTime and UpdatePeriodType later rebuild the
 * drawn series from SourceDataDict, so that dictionary is the store they depend on. The
 * constructor seeds FakeDataCount placeholder points and keeps them in _fakeDataCache, which
 * FitDataTime puts ahead of real bars for periods other than one day. Line colour and thickness
 * are applied to both the line and the annotation and round-trip through a settings string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.ChartSeries;
using SpreadTechChart.Enums;
using SciChart.Charting.Common.Extensions;
using SpreadTechChart.Managers;
using System.Windows.Controls;
using SciChart.Data.Model;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;
using SpreadTechChart.ViewModels.Indicators.Interfaces;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Base for line indicators that accept pushed data, refit to given times, switch period and
    /// reload through the four listed interfaces.
    /// </summary>
    abstract class FittableIndicatorViewModel : IndicatorViewModelBase,
                                                IFitDataTime, IUpdatePeriodType,
                                                IAddData, IReload
    {
        //內部變數
        protected LineRenderableSeriesViewModel _lineRenderableSeriesViewModel = null;

        /// <summary>
        /// Used at setup, by SetDefaultStyle, and as the fallback when a stored thickness parses to
        /// 0.
        /// </summary>
        public int DefaultThickness { get; } = 2;
        public Color DefaultColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");


        /// <summary>
        /// The placeholder points made in the constructor; Reload and UpdatePeriodType seed fresh
        /// placeholders, but FitDataTime keeps reading this first set.
        /// </summary>
        private readonly List<DataModel> _fakeDataCache = null;
        //
        public FittableIndicatorViewModel(string title, PeriodType periodType)
            : base(title, periodType)
        {
            // AddRagneData finds the series by name, so the line must already be registered under
            // the default name when this runs.
            _fakeDataCache = this.CreateFakeDatas<DataModel>(FakeDataCount);
            AddRagneData(_fakeDataCache);
        }

        /// <summary>
        /// Adds one point. A time in the series' last bar overwrites that bar's value, a later time
        /// opens a new bar, and anything else is ignored.
        /// </summary>
        public void AddData(DataModel value, string seriesName = "Default")
        {
            try
            {
                if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
                {
                    XyDataSeries<DateTime, double> srcDataSeries = SeriesNameToDataSeriesDict[seriesName] as XyDataSeries<DateTime, double>;
                    if (srcDataSeries != null)
                    {
                        double yValue = value.Value;
                        DateTime originalXValue = value.TradingTime;
                        DateTime xValue = value.TradingTime;
                        // Tick and OneDay both key the bar by calendar date, so every point of a
                        // day lands on midnight.
                        if (PeriodType != PeriodType.Tick && PeriodType != PeriodType.OneDay)
                        {
                            // Rounds the minute up to the next period boundary, treating the
                            // PeriodType value as minutes. With 5: 09:03 has mod 3 and becomes
                            // 09:05, while 09:05 stays. Seconds are dropped, so 09:03:30 becomes
                            // 09:05.
                            xValue = xValue.AddTicks(-(xValue.Ticks % TimeSpan.TicksPerMinute));
                            // AddMinutes can carry into the next hour: with 5, 09:58 becomes
                            // 10:00.
                            var mod = xValue.Minute % (int)PeriodType;
                            if (mod != 0)
                            {
                                xValue = xValue.AddMinutes((int)PeriodType - mod);
                            }
                        }
                        else
                        {
                            xValue = value.TradingTime.Date;
                        }

                        lock (SourceDictLockObject)
                        {
                            // For OneDay, any point dated the same day as the last bar updates it,
                            // even if the stored X had a time part.
                            if (srcDataSeries.XValues.Count != 0 &&
                            (srcDataSeries.XValues.Last() == xValue ||
                             (PeriodType == PeriodType.OneDay && srcDataSeries.XValues.Last().Date == xValue.Date)))
                            {
                                srcDataSeries.Update(xValue, yValue);

                                // SourceDataDict keeps the unrounded time, so several raw points
                                // can sit behind one drawn bar.
                                if (SourceDataDict.ContainsKey(originalXValue))
                                {
                                    SourceDataDict[originalXValue].Value = yValue;
                                }
                                else
                                {
                                    SourceDataDict[originalXValue] = new DataModel { TradingTime = originalXValue, Value = yValue };
                                }

                                // The annotation line follows the newest value; the annotation
                                // must exist under the same series name.
                                SeriesNameToAnnotationDict[seriesName].Y1 = yValue;
                                return;
                            }
                            // Nothing is appended to an empty series or for a time before the last
                            // bar, so live points only extend data that was loaded first.
                            if (srcDataSeries.XValues.Count != 0 && xValue > srcDataSeries.XValues.Last())
                            {
                                srcDataSeries.Append(xValue, yValue);

                                SourceDataDict[originalXValue] = new DataModel { TradingTime = originalXValue, Value = yValue };
                                
                                SeriesNameToAnnotationDict[seriesName].Y1 = yValue;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Merges a batch into the series. Existing points are kept, inputs replace points at the
        /// same bar time, and the whole series is rewritten in time order.
        /// </summary>
        public void AddRagneData(IEnumerable<DataModel> values, string seriesName = "Default")
        {
            try
            {
                if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
                {
                    XyDataSeries<DateTime, double> srcDataSeries = SeriesNameToDataSeriesDict[seriesName] as XyDataSeries<DateTime, double>;
                    // Only a List<DataModel> is accepted; any other sequence leaves the series
                    // unchanged.
                    List<DataModel> inputValues = values as List<DataModel>;
                    if (srcDataSeries != null && inputValues != null)
                    {
                        SortedDictionary<DateTime, DataModel> valueDict = new SortedDictionary<DateTime, DataModel>();
                        lock (SourceDictLockObject)
                        {
                        // Copies the current drawn points first so the merge keeps them, including
                        // the fake prefix.
                        for (int i = 0; i < srcDataSeries.Count; i++)
                        {
                            valueDict[srcDataSeries.XValues[i]] = new DataModel { TradingTime = srcDataSeries.XValues[i], Value = srcDataSeries.YValues[i] };
                        }

                        // The same thread already holds this lock, and C# lock is re-entrant, so
                        // this does not block.
                        lock (SourceDictLockObject)
                        {
                            foreach (var input in inputValues)
                            {
                                // Times before year 100 are kept as given, without rounding to a
                                // bar.
                                if (input.TradingTime.Year < 100)
                                {
                                    valueDict[input.TradingTime] = input;
                                }
                                else
                                {
                                    var xValue = input.TradingTime;
                                    // Rounds the minute up like AddData but keeps seconds: with 5,
                                    // 09:03:30 becomes 09:05:30. Later inputs in the same bar
                                    // replace earlier ones.
                                    var mod = xValue.Minute % (int)PeriodType;
                                    if (mod != 0)
                                    {
                                        xValue = xValue.AddMinutes((int)PeriodType - mod);
                                    }

                                    valueDict[xValue] = input;
                                }

                                // Recorded under the raw time, which FitDataTime and
                                // UpdatePeriodType rebuild from.
                                SourceDataDict[input.TradingTime] = input;
                            }
                        }

                        // Clearing and then appending the sorted keys keeps the X values
                        // ascending.
                        srcDataSeries.Clear();
                        srcDataSeries.Append(valueDict.Keys, valueDict.Values.Select(i => i.Value));
                        }
                        
                        // Y1 is set only while it is null, which Reload arranges. Last() needs at
                        // least one point; with none, the exception is logged below.
                        if (SeriesNameToAnnotationDict.ContainsKey(seriesName) &&
                            SeriesNameToAnnotationDict[seriesName].Y1 == null &&
                            !Double.IsNaN(valueDict.Values.Last().Value))
                        {
                            SeriesNameToAnnotationDict[seriesName].Y1 = valueDict.Values.Last().Value;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Clears the drawn data and subscribes again with the current settings.
        /// </summary>
        public void Reload()
        {
            // Nulling Y1 lets the next AddRagneData put the annotation on the newly loaded last
            // value.
            foreach (var item in SeriesNameToAnnotationDict.Values)
            {
                item.Y1 = null;
            }

            // Both branches subscribe and reset; only periods other than one day get a fresh
            // placeholder prefix.
            if (PeriodType == PeriodType.OneDay)
            {
                SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                ResetData();
            }
            else
            {
                SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                ResetData();
                AddRagneData(this.CreateFakeDatas<DataModel>(FakeDataCount));
            }
        }

        /// <summary>
        /// Rebuilds every series so its X values are exactly the given times: placeholder prefix
        /// first, then each time with the bar data found for it, or a gap entry.
        /// </summary>
        public void FitDataTime(List<DateTime> dateTimes)
        {
            try
            {
                if (dateTimes == null || dateTimes.Count == 0)
                    return;

                foreach (XyDataSeries<DateTime, double> srcDataSeries in SeriesNameToDataSeriesDict.Values)
                {
                    if (srcDataSeries != null && dateTimes != null)
                    {
                        //fit用日期來自使用者互動，如果次數一樣時就直接跳出更新避免迴圈
                        if (PeriodType == PeriodType.OneDay && srcDataSeries.Count == dateTimes.Count)
                        {
                            // This return leaves the whole method, so no later series is fitted
                            // either.
                            return;
                        }
                        else if (srcDataSeries.Count - FakeDataCount == dateTimes.Count)
                        {
                            // Also reached for OneDay: a series whose count minus FakeDataCount
                            // equals the time count is taken as already fitted.
                            return;
                        }

                        SortedDictionary<DateTime, DataModel> valueDict = new SortedDictionary<DateTime, DataModel>();

                        //非1日線需main chart的FakeData順序一致，1日線排除main chart的FakeData為同一台股日期
                        if (PeriodType != PeriodType.OneDay)
                        {
                            // The prefix comes from the constructor's cache, so its times match
                            // the main chart's placeholders.
                            foreach (var item in _fakeDataCache)
                            {
                                valueDict[item.TradingTime] = new DataModel { TradingTime = item.TradingTime, Value = item.Value };
                            }
                        }

                        lock (SourceDictLockObject)
                        {
                            // SourceDataDict is keyed by raw time, which need not fall on the main
                            // chart's bar times; each point is found under the bar it is drawn in
                            // (rounded up as in AddRagneData), the bar's last point winning.
                            Dictionary<DateTime, DataModel> barDataDict = new Dictionary<DateTime, DataModel>();
                            foreach (var item in SourceDataDict)
                            {
                                // For OneDay the key is midnight, whose minute is 0, so only the
                                // date is used.
                                var barTime = PeriodType == PeriodType.OneDay ? item.Key.Date : item.Key;
                                var mod = barTime.Minute % (int)PeriodType;
                                barDataDict[mod != 0 ? barTime.AddMinutes((int)PeriodType - mod) : barTime] = item.Value;
                            }

                            // With period 5, times 09:00, 09:05 and 09:10, and source points at
                            // 09:00 and 09:10: the first and last get values, and 09:05 gets a gap
                            // entry because it is earlier than the last source key.
                            foreach (DateTime dateTime in dateTimes)
                            {
                                if (barDataDict.ContainsKey(dateTime))
                                {
                                    valueDict[dateTime] = new DataModel { TradingTime = barDataDict[dateTime].TradingTime, Value = barDataDict[dateTime].Value };
                                }
                                else if(SourceDataDict.Count == 0 || dateTime < SourceDataDict.Keys.Last())
                                {
                                    // Times at or past the last source key with no data are left
                                    // out, so the line stops at its newest real point.
                                    valueDict[dateTime] = new DataModel();
                                }
                            }
                        }

                        // Suspending updates makes the clear and refill show as one change.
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

        /// <summary>
        /// Switches the bar period. Changes into or out of OneDay subscribe again; a change between
        /// minute periods is rebuilt from SourceDataDict.
        /// </summary>
        public void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            try
            {
                // Set first, so SetSubInfo and the later rounding both use the new period.
                PeriodType = newPeriodType;
                // Into OneDay, no placeholder prefix is seeded, matching Reload.
                if (newPeriodType == PeriodType.OneDay)
                {
                    SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                    ResetData();
                }
                else if (oldPeriodType == PeriodType.OneDay)
                {
                    SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);
                    ResetData();
                    AddRagneData(this.CreateFakeDatas<DataModel>(FakeDataCount));
                }
                else
                {
                    // No new subscription here; only the stored period changes and the series is
                    // rebuilt from data already held.
                    SubInfo.PeriodType = PeriodType;

                    foreach (var seriesName in SeriesNameToDataSeriesDict.Keys)
                    {
                        if (SeriesNameToDataSeriesDict[seriesName] is XyDataSeries<DateTime, double> srcDataSeries)
                        {
                            lock (SourceDictLockObject)
                            {
                                // Keeps raw times whose minute is a multiple of the new period:
                                // switching to 15 keeps 09:15 and 09:30 but drops 09:05 and 09:14.
                                SortedDictionary<DateTime, DataModel> newValueDict = 
                                    new SortedDictionary<DateTime, DataModel>(SourceDataDict
                                        .Where(i => i.Key.Minute % (int)PeriodType == 0)
                                        .ToDictionary(i => i.Key, i => i.Value));

                                // If no stored time matches, the series is left as it was.
                                if (newValueDict.Count > 0)
                                {
                                    using (srcDataSeries.SuspendUpdates())
                                    {
                                        // The first FakeDataCount points are the placeholder
                                        // prefix; only the points after them are replaced.
                                        srcDataSeries.RemoveRange(FakeDataCount, srcDataSeries.Count - FakeDataCount);
                                        srcDataSeries.InsertRange(FakeDataCount,
                                            newValueDict.Keys, newValueDict.Values.Select(i => i.Value));
                                    }
                                }
                            }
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

        /// <summary>
        /// Builds the one line series and registers its data under the default name used by the
        /// data methods.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _lineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();

                XyDataSeries<DateTime, double> lineXyDataSeries = new XyDataSeries<DateTime, double>();
                lineXyDataSeries.SeriesName = GlobalDefine.STRING_DEFAULT;
                // SeriesNameToAnnotationDict uses the same key, so points added under this name
                // also move the matching annotation.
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
                // Y1 starts unset; AddData and AddRagneData fill it and Reload clears it.
                SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] = new MyHorizontalLineAnnotation(DefaultColor, ValueFormat);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Shows the value at a given index in the single series-info entry, coloured like the
        /// line.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            // Clamps into range: with 10 points, -3 becomes 0 and 15 becomes 9. With an empty
            // series it ends at -1 and no value is written.
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _lineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _lineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The single entry is made on first use; the later lookup by "seriesInfo" relies on
            // Alias being that first constructor argument.
            if (SeriesInfos.Count == 0)
            {
                SeriesInfoModel seriesInfo = new SeriesInfoModel("seriesInfo", "");
                AliasToSeriesInfoDict[seriesInfo.Alias] = seriesInfo;
                SeriesInfos.Add(seriesInfo);
            }

            if (index >= 0 && index < _lineRenderableSeriesViewModel.DataSeries.Count)
            {
                XyDataSeries<DateTime, double> srcDataSeries = _lineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                if (srcDataSeries != null)
                {
                    // Stroke is read with .Value below, so the line must already have a colour.
                    AliasToSeriesInfoDict["seriesInfo"].Value = srcDataSeries.YValues[index].ToString(ValueFormat);

                    foreach (var item in SeriesInfos)
                    {
                        item.ValueColor = new SolidColorBrush(_lineRenderableSeriesViewModel.Stroke.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Resets only the stored style settings; the drawn line and annotation keep their look
        /// until the settings are applied.
        /// </summary>
        public override void SetDefaultStyle()
        {
            try
            {
                WriteLog("");
                var colorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color");
                colorSetting.SettingColor = DefaultColor;

                var thicknessSetting = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                thicknessSetting.Value = DefaultThickness;
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// No parameters to reset: the settings string holds only visibility, colour and thickness.
        /// </summary>
        public override void SetDefaultParam()
        {

        }

        /// <summary>
        /// Opens the settings dialog on the shared StyleSettingManager; OK applies the edited
        /// colour and thickness to the line and annotation, and Cancel restores the earlier
        /// settings.
        /// </summary>
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("");
                // The dialog edits StyleSettingManager itself, so a clone is needed to undo
                // changes on cancel.
                var backupSetting = StyleSettingManager.Clone();
                IndicatorSettingView dialog = OpenSettingWindow(false, true, ParamSettingManager, StyleSettingManager);

                if (dialog.ShowDialog() == true)
                {
                    if ((dialog.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        // Read back from the shared manager, which now holds the dialog's edits.
                        var lineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color").SettingColor;
                        var lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;

                        // Annotation properties are set on the UI thread through the dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel)).Stroke = lineColor;
                            ((SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(lineColor.CalculateForegroundColor());
                        });

                        _lineRenderableSeriesViewModel.Stroke = lineColor;
                        _lineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        WriteLog($"lineColor:{lineColor}, lineThickness:{lineThickness}");
                    }
                }
                else
                {
                    // Replaces the edited manager with the clone taken before the dialog opened.
                    StyleSettingManager = backupSetting;
                    WriteLog("cancel");
                }
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        /// <summary>
        /// Writes visibility, colour and thickness as a string that SetSettingString reads back;
        /// returns "" if building it fails.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var param = new Dictionary<string, string>();
                param["IsVisible"] = IsVisible.ToString();
                // With ?. a missing setting model stores null instead of failing.
                param["color"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color")?.SettingColor.ToString();
                param["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();

                return SettingDictToString(param);
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }

            return "";
        }

        /// <summary>
        /// Applies a string from GetSettingString. All three keys must be present; a missing one
        /// stops here, with any earlier steps already applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var param = SettingStringToDict(setting);
                // Visibility is set before the colour and thickness are read, so it stays applied
                // even if a later key is missing.
                IsVisible = Boolean.Parse(param["IsVisible"]);

                ColorSettingModel colorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color");
                ThicknessSettingModel thicknessSetting = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");

                Color lineColor = GlobalFunction.GetStringColor(param["color"]);
                // A failed parse leaves 0, which then falls back to DefaultThickness: "" or "abc"
                // gives 2.
                Int32.TryParse(param["thickness"], out int lineThickness);
                lineThickness = lineThickness == 0 ? DefaultThickness : lineThickness;

                if (colorSetting != null)
                    colorSetting.SettingColor = lineColor;

                if (thicknessSetting != null)
                    thicknessSetting.Value = lineThickness;

                // Called after the style models are updated, so handlers see the new settings.
                OnVisibleChanged();

                // The annotation is updated on the UI thread, as in OnEditSetting.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ((SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel)).Stroke = lineColor;
                    ((SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(lineColor.CalculateForegroundColor());
                });

                _lineRenderableSeriesViewModel.Stroke = lineColor;
                _lineRenderableSeriesViewModel.StrokeThickness = lineThickness;
            }
            catch (Exception exception)
            {
                WriteLog($"{exception}", true);
            }
        }

        #endregion
    }
}
