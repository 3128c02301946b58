/*
 * Computes Bollinger bands for the price indicator it is bound to, and keeps three chart line
 * series and three horizontal value annotations in step with them. The constructor builds the
 * series, the annotations and the setting managers, then calls UpdateData, which rebuilds every
 * band point from BindingIndicator.SourceDataDict. Each band's name string keys the data series
 * dictionary, the annotation dictionary and the style setting rows, and is also used for series
 * info lookups, so these keys must stay identical across methods. Style and period changes arrive
 * either from the settings dialog in OnEditSetting or from a saved string in SetSettingString, and
 * both paths reapply colours and thickness and recompute the bands.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    internal class BOLLIndicatorViewModel : BindingIndicatorViewModel
    {
        #region 成員變數
        /// <summary>
        /// Created once in InitializeRenderable and later restyled in place by OnEditSetting and
        /// SetSettingString, so the chart keeps the same three series objects for the life of this
        /// view model.
        /// </summary>
        private LineRenderableSeriesViewModel _upperLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _middleLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _lowerLineRenderableSeriesViewModel;
        #endregion

        #region 可綁定屬性及其成員變數
        /// <summary>
        /// Number of bars in each moving window that UpdateData uses for both the average and the
        /// deviation; bands start only at source index Period - 1.
        /// </summary>
        public int Period { get; set; }
        #endregion

        #region IndicatorViewModelBase成員
        public override IndicatorType IndicatorType => IndicatorType.Boll;
        #endregion

        #region BOLLIndicatorViewModel 成員
        /// <summary>
        /// These three strings serve as keys, not just labels: they name the data series and key
        /// SeriesNameToDataSeriesDict, SeriesNameToAnnotationDict, the style setting rows and
        /// AliasToSeriesInfoDict.
        /// </summary>
        private readonly string _upperString = GlobalDefine.STYLE_BOLL_UPPERBAND;
        private readonly string _middleString = GlobalDefine.STYLE_BOLL_MIDDLEBAND;
        private readonly string _lowerString = GlobalDefine.STYLE_BOLL_LOWERBAND;

        public Color DefaultUpperLineColor { get; } = GlobalFunction.GetStringColor("#FFEF476F");
        public Color DefaultMiddleLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultLowerLineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");

        /// <summary>
        /// Also used as the fallback in SetSettingString when a saved thickness is missing,
        /// unparsable or zero.
        /// </summary>
        public int DefaultThickness { get; } = 2;

        /// <summary>
        /// Also used as the fallback in SetSettingString when a saved period is missing, unparsable
        /// or zero.
        /// </summary>
        public int DefaultPeriod { get; } = 3;
        #endregion

        #region 建構函式
        public BOLLIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_BOLL, periodType)
        {
            // Period must be set before UpdateData runs, because it controls both the early return
            // and the window size there.
            Period = DefaultPeriod;
            SubTitle = Period.ToString();

            // Renderables and annotations must exist before UpdateData, because it looks up both
            // dictionaries by band name and writes the annotation Y1 values; without them the
            // lookups would find nothing or throw.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();

            UpdateData();
        }
        #endregion

        #region WindowArgument事件
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("", false);

                // Clones are taken first because the window receives the live managers; if the
                // dialog is not accepted, the clones replace them and the edits are discarded.
                var originStyleSettingManager = StyleSettingManager.Clone();
                var originParamSettingManager = ParamSettingManager.Clone();
                var window = OpenSettingWindow(ParamSettingManager, StyleSettingManager);

                var dialogResult = window.ShowDialog();
                if (dialogResult == true)
                {
                    var viewModel = window.DataContext as IndicatorSettingViewModel;
                    // The dialog's view model only gates this branch; the values are read back
                    // from this instance's own managers, which the window edited directly.
                    if (viewModel?.StyleSettingManager != null)
                    {
                        var upperColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color").SettingColor;
                        var middleColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color").SettingColor;
                        var lowerColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color").SettingColor;

                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;
                        int period = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;

                        _upperLineRenderableSeriesViewModel.Stroke = upperColor;
                        _upperLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _middleLineRenderableSeriesViewModel.Stroke = middleColor;
                        _middleLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _lowerLineRenderableSeriesViewModel.Stroke = lowerColor;
                        _lowerLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        // Annotation strokes and foregrounds are set on the WPF dispatcher thread.
                        // The foreground brush is derived from each line colour so that the value
                        // label stays readable against it.
                        Application.Current.Dispatcher.Invoke(
                            () =>
                            {
                                (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Stroke = upperColor;
                                (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Stroke = middleColor;
                                (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Stroke = lowerColor;

                                (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(upperColor));
                                (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(middleColor));
                                (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(lowerColor));
                            }
                        );

                        // Recomputing is skipped when only styling changed, since band values
                        // depend on Period alone; SubTitle is refreshed here so the chart title
                        // shows the new period.
                        if (Period != period)
                        {
                            Period = period;
                            SubTitle = Period.ToString();
                            UpdateData();
                        }

                        WriteLog($"upperColor:{upperColor}, middleColor:{middleColor}, lowerColor:{lowerColor}, lineThickness:{lineThickness}, period:{period}");
                    }
                }
                else
                {
                    // Restoring the clones undoes any changes the window made to the live managers
                    // before it was cancelled.
                    StyleSettingManager = originStyleSettingManager;
                    ParamSettingManager = originParamSettingManager;

                    WriteLog($"cancel");
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Builds a style grid with one colour row per band plus a shared thickness row, and a
        /// parameter grid with a single period row. The column keys "color", "thickness" and
        /// "period" must match the GetSettingModel lookups in OnEditSetting, SetDefaultStyle,
        /// SetDefaultParam, GetSettingString and SetSettingString.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow(_upperString, GlobalDefine.STYLE_BOLL_UPPERBAND);
                StyleSettingManager.AddRow(_middleString, GlobalDefine.STYLE_BOLL_MIDDLEBAND);
                StyleSettingManager.AddRow(_lowerString, GlobalDefine.STYLE_BOLL_LOWERBAND);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn(_upperString, new ColorSettingModel("color", "", DefaultUpperLineColor));
                StyleSettingManager.AddColumn(_middleString, new ColorSettingModel("color", "", DefaultMiddleLineColor));
                StyleSettingManager.AddColumn(_lowerString, new ColorSettingModel("color", "", DefaultLowerLineColor));

                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                // The reset button of each grid is wired to the matching SetDefault method, which
                // writes the defaults back into the setting models.
                StyleSettingManager.ResetCommand = new Puzzle.Predefine.Command.RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));

                ParamSettingManager.ResetCommand = new Puzzle.Predefine.Command.RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), true);
            }
        }
        #endregion

        #region IIndicatorViewModel事件
        /// <summary>
        /// Creates one XyDataSeries keyed by time per band and sets its SeriesName to the band key.
        /// It registers each series under that name in SeriesNameToDataSeriesDict, which is where
        /// UpdateData finds it. A second call would hit a duplicate key in Dictionary.Add, which
        /// throws ArgumentException; the catch below would log it and stop.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _upperLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _middleLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _lowerLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();

                var upperDataSeries = new XyDataSeries<DateTime, double>();
                var middleDataSeries = new XyDataSeries<DateTime, double>();
                var lowerDataSeries = new XyDataSeries<DateTime, double>();

                upperDataSeries.SeriesName = _upperString;
                middleDataSeries.SeriesName = _middleString;
                lowerDataSeries.SeriesName = _lowerString;

                SeriesNameToDataSeriesDict.Add(upperDataSeries.SeriesName, upperDataSeries);
                SeriesNameToDataSeriesDict.Add(middleDataSeries.SeriesName, middleDataSeries);
                SeriesNameToDataSeriesDict.Add(lowerDataSeries.SeriesName, lowerDataSeries);

                _upperLineRenderableSeriesViewModel.DataSeries = upperDataSeries;
                _upperLineRenderableSeriesViewModel.Stroke = DefaultUpperLineColor;
                _upperLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _middleLineRenderableSeriesViewModel.DataSeries = middleDataSeries;
                _middleLineRenderableSeriesViewModel.Stroke = DefaultMiddleLineColor;
                _middleLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _lowerLineRenderableSeriesViewModel.DataSeries = lowerDataSeries;
                _lowerLineRenderableSeriesViewModel.Stroke = DefaultLowerLineColor;
                _lowerLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                // The order of adding the series is upper, middle, lower, which fixes their order
                // in RenderableSeriesViewModels.
                RenderableSeriesViewModels.Add(_upperLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_middleLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_lowerLineRenderableSeriesViewModel);

                _upperLineRenderableSeriesViewModel.IsSelected = true;
                _middleLineRenderableSeriesViewModel.IsSelected = true;
                _lowerLineRenderableSeriesViewModel.IsSelected = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Unlike InitializeRenderable, this uses the indexer, so calling it again replaces the
        /// annotations rather than throwing. The entries must exist before UpdateData sets their Y1
        /// values.
        /// </summary>
        protected override void InitializeAnnotation()
        {
            try
            {
                var upperLineAnnotation = new MyHorizontalLineAnnotation(DefaultUpperLineColor, ValueFormat);
                var middleLineAnnotation = new MyHorizontalLineAnnotation(DefaultMiddleLineColor, ValueFormat);
                var lowerLineAnnotation = new MyHorizontalLineAnnotation(DefaultLowerLineColor, ValueFormat);

                SeriesNameToAnnotationDict[_upperString] = upperLineAnnotation;
                SeriesNameToAnnotationDict[_middleString] = middleLineAnnotation;
                SeriesNameToAnnotationDict[_lowerString] = lowerLineAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Fills the three series info entries with the band values at a chart index. The index is
        /// first raised to at least the fake data cache count and then lowered to the last data
        /// point. For example, with a cache of 2 and 10 points, index 0 becomes 2 and index 15
        /// becomes 9. With an empty series the index ends at -1, which the range check below
        /// rejects.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            if (index < BindingIndicator.CurrentFakeDataCache.Count)
                index = BindingIndicator.CurrentFakeDataCache.Count;
            if (index >= _upperLineRenderableSeriesViewModel.DataSeries.Count)
                index = _upperLineRenderableSeriesViewModel.DataSeries.Count - 1;

            // The entries are rebuilt as a set whenever fewer than three exist. Each one is stored
            // under its alias, which is then looked up below by the band key.
            if (SeriesInfos.Count < 3)
            {
                SeriesInfos.Clear();

                var upperSeriesInfo = new SeriesInfoModel(_upperString, "");
                AliasToSeriesInfoDict[upperSeriesInfo.Alias] = upperSeriesInfo;
                SeriesInfos.Add(upperSeriesInfo);

                var middleSeriesInfo = new SeriesInfoModel(_middleString, "");
                AliasToSeriesInfoDict[middleSeriesInfo.Alias] = middleSeriesInfo;
                SeriesInfos.Add(middleSeriesInfo);

                var lowerSeriesInfo = new SeriesInfoModel(_lowerString, "");
                AliasToSeriesInfoDict[lowerSeriesInfo.Alias] = lowerSeriesInfo;
                SeriesInfos.Add(lowerSeriesInfo);
            }

            // index < 0(MinValue), 讀到了DataSeries是空的Exception
            // index >= Count, 拖曳模式下會發生
            if (index >= 0 && index < _upperLineRenderableSeriesViewModel.DataSeries.Count)
            {
                if (_upperLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> upperDataSeries)
                {
                    if (_middleLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> middleDataSeries)
                    {
                        if (_lowerLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> lowerDataSeries)
                        {
                            // Values are formatted with ValueFormat, and each value's colour
                            // follows the current line stroke, so restyling is reflected the next
                            // time this runs.
                            AliasToSeriesInfoDict[_upperString].Value = upperDataSeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_middleString].Value = middleDataSeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_lowerString].Value = lowerDataSeries.YValues[index].ToString(ValueFormat);

                            AliasToSeriesInfoDict[_upperString].ValueColor = new SolidColorBrush(_upperLineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_middleString].ValueColor = new SolidColorBrush(_middleLineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_lowerString].ValueColor = new SolidColorBrush(_lowerLineRenderableSeriesViewModel.Stroke.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only resets the setting model shown in the dialog; Period itself changes later, when
        /// OnEditSetting accepts the dialog.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog("");

            ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = DefaultPeriod;
        }

        /// <summary>
        /// Like SetDefaultParam, this edits only the setting models. The lines are restyled when
        /// OnEditSetting accepts the dialog.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog("");

            StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color").SettingColor = DefaultUpperLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color").SettingColor = DefaultMiddleLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color").SettingColor = DefaultLowerLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary>
        /// Rebuilds all three bands from scratch: middle is the Period-bar SMA, and upper and lower
        /// are the SMA plus and minus twice the population standard deviation of the closes in the
        /// same window. When there are fewer source points than Period, it returns and the series
        /// keep their previous data.
        /// </summary>
        protected override void UpdateData()
        {
            if (BindingIndicator.SourceDataDict.Values.Count < Period)
                return;

            // The SMA result is indexed with the same i as sourceList in the loop below.
            var sourceList = BindingIndicator.SourceDataDict.Values.ToList();
            var sma = IndicatorDataParser.ParseToSMA(sourceList, Period);
            var bollUpperDataList = new List<DataModel>();
            var bollMiddleDataList = new List<DataModel>();
            var bollLowerDataList = new List<DataModel>();

            // Each band list starts with the bound indicator's fake data cache, so the band points
            // line up with the price series.
            bollUpperDataList.AddRange(BindingIndicator.CurrentFakeDataCache);
            bollMiddleDataList.AddRange(BindingIndicator.CurrentFakeDataCache);
            bollLowerDataList.AddRange(BindingIndicator.CurrentFakeDataCache);

            // 上一個指標橫跨的假資料
            for (int i = 0; i < Period - 1; ++i)
            {
                var time = sourceList[i].TradingTime;
                bollUpperDataList.Add(new DataModel() { TradingTime = time, Value = double.NaN });
                bollMiddleDataList.Add(new DataModel() { TradingTime = time, Value = double.NaN });
                bollLowerDataList.Add(new DataModel() { TradingTime = time, Value = double.NaN });
            }

            // Trace with Period 3 and closes 10, 12, 14 ending at i: the window spans i-2 to i,
            // the mean is 12, the squared deviations sum to 8, and 8 / 3 gives a deviation of
            // about 1.633. So s is about 3.266, and upper and lower sit that far above and below
            // the SMA.
            for (int i = Period - 1; i < sourceList.Count; ++i)
            {
                var time = sourceList[i].TradingTime;
                var s = GetStandardDeviation(sourceList, i - Period + 1, i) * 2;

                bollUpperDataList.Add(new DataModel() { TradingTime = time, Value = sma[i].Value + s });
                bollMiddleDataList.Add(new DataModel() { TradingTime = time, Value = sma[i].Value });
                bollLowerDataList.Add(new DataModel() { TradingTime = time, Value = sma[i].Value - s });
            }

            var name = _upperString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                if (SeriesNameToDataSeriesDict[name] is XyDataSeries<DateTime, double> dataSeries)
                {
                    // The list is passed through GetPeriodData before it is written, and the
                    // annotation Y1 uses the last element of that result.
                    bollUpperDataList = GetPeriodData(bollUpperDataList);

                    // SuspendUpdates batches Clear and Append, so the chart redraws once with the
                    // full new data rather than showing an empty series in between.
                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(bollUpperDataList.Select(i => i.TradingTime), bollUpperDataList.Select(i => i.Value));
                    }

                    // The horizontal annotation is pinned at the newest band value, so it moves
                    // each time the bands are recomputed.
                    SeriesNameToAnnotationDict[name].Y1 = bollUpperDataList.Last().Value;
                }
            }

            name = _middleString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                if (SeriesNameToDataSeriesDict[name] is XyDataSeries<DateTime, double> dataSeries)
                {
                    bollMiddleDataList = GetPeriodData(bollMiddleDataList);

                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(bollMiddleDataList.Select(i => i.TradingTime), bollMiddleDataList.Select(i => i.Value));
                    }

                    SeriesNameToAnnotationDict[name].Y1 = bollMiddleDataList.Last().Value;
                }
            }

            name = _lowerString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                if (SeriesNameToDataSeriesDict[name] is XyDataSeries<DateTime, double> dataSeries)
                {
                    bollLowerDataList = GetPeriodData(bollLowerDataList);

                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(bollLowerDataList.Select(i => i.TradingTime), bollLowerDataList.Select(i => i.Value));
                    }

                    SeriesNameToAnnotationDict[name].Y1 = bollLowerDataList.Last().Value;
                }
            }
        }

        /// <summary>
        /// Returns the population standard deviation of the Close values from startIndex to
        /// endIndex inclusive, dividing by the count rather than count minus one. Each element is
        /// cast to KDataModel, so the source list is expected to hold that type.
        /// </summary>
        private double GetStandardDeviation(List<DataModel> inputList, int startIndex, int endIndex)
        {
            double total = 0;
            for (int i = startIndex; i < endIndex + 1; ++i)
            {
                total += (inputList[i] as KDataModel).Close;
            }

            // The window length is endIndex - startIndex + 1, which equals Period when this is
            // called from UpdateData.
            double average = total / (endIndex - startIndex + 1);
            double totalDiffPow = 0;
            for (int i = startIndex; i < endIndex + 1; ++i)
            {
                totalDiffPow += Math.Pow((inputList[i] as KDataModel).Close - average, 2);
            }

            return Math.Sqrt(totalDiffPow / (endIndex - startIndex + 1));
        }

        /// <summary>
        /// Writes visibility, the three colours, thickness and period under fixed keys that
        /// SetSettingString reads back, so key names must change in both places together. If a
        /// setting model is missing, its entry becomes null. If anything throws, the error is
        /// logged and an empty string is returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var settingDict = new Dictionary<string, string>();

                settingDict["IsVisible"] = IsVisible.ToString();

                settingDict["upperColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color")?.SettingColor.ToString();
                settingDict["middleColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color")?.SettingColor.ToString();
                settingDict["lowerColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color")?.SettingColor.ToString();

                settingDict["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();

                // Period is taken from the live property, not from the parameter setting model, so
                // the saved value is the one currently drawn.
                settingDict["period"] = Period.ToString();

                return SettingDictToString(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "";
        }

        /// <summary>
        /// Restores a string from GetSettingString. A missing key or an invalid IsVisible value
        /// throws, and the catch logs it; nothing after the failing line is applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var settingDict = SettingStringToDict(setting);

                IsVisible = bool.Parse(settingDict["IsVisible"]);

                var upperColor = GlobalFunction.GetStringColor(settingDict["upperColor"]);
                var middleColor = GlobalFunction.GetStringColor(settingDict["middleColor"]);
                var lowerColor = GlobalFunction.GetStringColor(settingDict["lowerColor"]);

                int thickness;
                // TryParse leaves 0 when parsing fails, and 0 is then replaced by the default
                // below. For example, "abc" yields thickness 2 and period 3.
                int.TryParse(settingDict["thickness"], out thickness);

                int period;
                int.TryParse(settingDict["period"], out period);

                if (thickness == 0)
                    thickness = DefaultThickness;
                if (period == 0)
                    period = DefaultPeriod;

                // The setting models are updated so that a later settings dialog opens with the
                // restored values; null checks let a missing model be skipped without stopping the
                // restore.
                ColorSettingModel upperColorSettingMode = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color");
                ColorSettingModel middleColorSettingMode = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color");
                ColorSettingModel lowerColorSettingMode = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color");
                ThicknessSettingModel thicknessSettingModel = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");

                ValueSettingModel periodSettingModel = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");

                if (upperColorSettingMode != null) upperColorSettingMode.SettingColor = upperColor;
                if (middleColorSettingMode != null) middleColorSettingMode.SettingColor = middleColor;
                if (lowerColorSettingMode != null) lowerColorSettingMode.SettingColor = lowerColor;
                if (thicknessSettingModel != null) thicknessSettingModel.Value = thickness;

                if (periodSettingModel != null) periodSettingModel.Value = period;

                // OnVisibleChanged is called right after IsVisible is assigned, so visibility
                // takes effect before the lines are restyled.
                OnVisibleChanged();

                _upperLineRenderableSeriesViewModel.Stroke = upperColor;
                _upperLineRenderableSeriesViewModel.StrokeThickness = thickness;

                _middleLineRenderableSeriesViewModel.Stroke = middleColor;
                _middleLineRenderableSeriesViewModel.StrokeThickness = thickness;

                _lowerLineRenderableSeriesViewModel.Stroke = lowerColor;
                _lowerLineRenderableSeriesViewModel.StrokeThickness = thickness;

                (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Stroke = upperColor;
                (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Stroke = middleColor;
                (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Stroke = lowerColor;

                (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(upperColor));
                (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(middleColor));
                (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(lowerColor));

                // Unlike OnEditSetting, this always recomputes, even when the period is unchanged,
                // because restoring a saved setting must redraw the bands.
                Period = period;
                SubTitle = Period.ToString();
                UpdateData();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion
    }
}
