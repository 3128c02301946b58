/*
 * Draws two line series, keyed by _skString and _sdString, from the source data of a bound price
 * indicator and three integer parameters. The constructor builds the renderables, the annotations
 * and the two setting managers, then fills the series through UpdateData. The style and parameter
 * setting managers hold the editable values. OnEditSetting and SetSettingString read them back,
 * push colors and thickness to the lines and their annotations, and recompute the data.
 * UpdateSeriesInfo fills a two-entry value readout for a chart index. GetSettingString and
 * SetSettingString turn the applied settings into a dictionary-based string and back.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.Indicators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Indicator shown on its own pane with two lines whose values come from
    /// IndicatorDataParser.ParseToSKD over the bound indicator's source data.
    /// </summary>
    internal class SKDIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// These are the applied parameters that UpdateData reads. Setting them does not recompute
        /// anything, so every caller here assigns them and then calls UpdateData itself.
        /// </summary>
        public int Period { get; set; }
        public int PercentK { get; set; }
        public int PercentD { get; set; }
        public override IndicatorType IndicatorType => IndicatorType.SKD;

        /// <summary>
        /// Each key is used in several places: as a data series name, an annotation key, a style
        /// row key, a parameter row and column key, and a series info alias. The lookups in
        /// UpdateData and UpdateSeriesInfo rely on all of them matching.
        /// </summary>
        private readonly string _skString = GlobalDefine.STYLE_SKD_SK;
        private readonly string _sdString = GlobalDefine.STYLE_SKD_SD;

        /// <summary>
        /// These values set the initial look, are the targets of SetDefaultStyle and
        /// SetDefaultParam, and replace zero values in SetSettingString.
        /// </summary>
        public Color DefaultSKLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultSDLineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");
        public int DefaultThickness { get; } = 2;
        public int DefaultPeriod { get; } = 9;
        public int DefaultPercentK { get; } = 3;
        public int DefaultPercentD { get; } = 3;

        /// <summary>
        /// The references are kept so that later setting changes can restyle the lines.
        /// UpdateSeriesInfo also reads the point count of the first line from here.
        /// </summary>
        private LineRenderableSeriesViewModel _skLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _sdLineRenderableSeriesViewModel;

        /// <summary>
        /// InitializeRenderable and InitializeAnnotation must run before UpdateData, because it
        /// looks up both the data series dictionary and the annotation dictionary by key.
        /// </summary>
        public SKDIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_SKD, periodType)
        {
            Period = DefaultPeriod;
            PercentK = DefaultPercentK;
            PercentD = DefaultPercentD;

            // With the defaults this gives "9  3  3", with two spaces between the values.
            SubTitle = $"{Period}  {PercentK}  {PercentD}";

            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();

            // OneDay charts get no leading placeholder points. Other periods use the bound
            // indicator's FakeDataCount, and a count of -1 clears the series.
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("", false);

                // BackUp
                IndicatorSettingManager styleSettingManagerClone = StyleSettingManager.Clone();
                IndicatorSettingManager paramSettingManagerClone = ParamSettingManager.Clone();

                // The dialog is given the live managers, not copies. Edits therefore land in them
                // directly, which is why the clones above are needed to undo a cancel.
                var indicatorSettingView = OpenSettingWindow(true, true, ParamSettingManager, StyleSettingManager);
                if (indicatorSettingView.ShowDialog() == true)
                {
                    // The stored values are applied only when the dialog's DataContext is an
                    // IndicatorSettingViewModel that has a style manager. Otherwise an accepted
                    // dialog leaves the lines unchanged, although the managers keep the edits.
                    if ((indicatorSettingView.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        Color skLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color").SettingColor;
                        Color sdLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color").SettingColor;
                        // One thickness value is shared by both lines.
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;

                        _skLineRenderableSeriesViewModel.Stroke = skLineColor;
                        _skLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _sdLineRenderableSeriesViewModel.Stroke = sdLineColor;
                        _sdLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        int period = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;
                        int percentK = ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString).Value;
                        int percentD = ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString).Value;

                        // The annotation stroke and foreground are set on the UI thread. Each
                        // foreground brush is computed from its line's color by
                        // CalculateForegroundColor.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel)).Stroke = skLineColor;
                            ((SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel)).Stroke = sdLineColor;
                            ((SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(skLineColor));
                            ((SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(sdLineColor));
                        });

                        // Data is recomputed only when a parameter changes. For example, going
                        // from 9/3/3 to 14/3/3 reruns UpdateData, while a change of color alone
                        // does not.
                        if (Period != period || PercentK != percentK || PercentD != percentD)
                        {
                            Period = period;
                            PercentK = percentK;
                            PercentD = percentD;
                            SubTitle = $"{Period}  {PercentK}  {PercentD}";
                            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
                        }

                        WriteLog($"skLineColor:{skLineColor}, sdLineColor:{sdLineColor}, lineThickness:{lineThickness}, " +
                                 $"period:{period}, percentK:{percentK}, percentD:{percentD}", false);
                    }
                }
                else
                {
                    // Cancel，還原備份
                    StyleSettingManager = styleSettingManagerClone;
                    // The renderables were not touched on this path, so restoring the managers is
                    // enough to drop the edits made in the dialog.
                    ParamSettingManager = paramSettingManagerClone;
                    WriteLog("cancel", false);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown from UpdateData, is logged as an error.
                // Style changes made before that point stay applied.
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Each row has a single column. The column names must match the keys used by every
        /// GetSettingModel call: "color" and "thickness" for style, and for parameters the same
        /// string as the row key.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow(_skString, GlobalDefine.STYLE_SKD_SK);
                StyleSettingManager.AddRow(_sdString, GlobalDefine.STYLE_SKD_SD);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn(_skString, new ColorSettingModel("color", "", DefaultSKLineColor));
                StyleSettingManager.AddColumn(_sdString, new ColorSettingModel("color", "", DefaultSDLineColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                // The dialog's reset restores only the values in the managers. The lines change
                // only once the dialog is accepted.
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                // The %K and %D rows reuse the line keys, so the parameter and the line share a
                // key.
                ParamSettingManager.AddRow(_skString, "%K");
                ParamSettingManager.AddRow(_sdString, "%D");
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.AddColumn(_skString, new ValueSettingModel(_skString, "", DefaultPercentK));
                ParamSettingManager.AddColumn(_sdString, new ValueSettingModel(_sdString, "", DefaultPercentD));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Each data series name is set to its line key. UpdateData finds the series by that name
        /// through SeriesNameToDataSeriesDict.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _skLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _sdLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();

                XyDataSeries<DateTime, double> skDataSeries = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> sdDataSeries = new XyDataSeries<DateTime, double>();
                skDataSeries.SeriesName = _skString;
                sdDataSeries.SeriesName = _sdString;
                SeriesNameToDataSeriesDict[skDataSeries.SeriesName] = skDataSeries;
                SeriesNameToDataSeriesDict[sdDataSeries.SeriesName] = sdDataSeries;

                _skLineRenderableSeriesViewModel.DataSeries = skDataSeries;
                _skLineRenderableSeriesViewModel.Stroke = DefaultSKLineColor;
                _skLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _sdLineRenderableSeriesViewModel.DataSeries = sdDataSeries;
                _sdLineRenderableSeriesViewModel.Stroke = DefaultSDLineColor;
                _sdLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                // The first line is added before the second, so the second is listed after it.
                RenderableSeriesViewModels.Add(_skLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_sdLineRenderableSeriesViewModel);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// The annotations start with the default colors and are formatted with ValueFormat.
        /// UpdateData later moves their Y1 to the latest value of each line.
        /// </summary>
        protected override void InitializeAnnotation()
        {
            try
            {
                MyHorizontalLineAnnotation skLineAnnotation = new MyHorizontalLineAnnotation(DefaultSKLineColor, ValueFormat);
                MyHorizontalLineAnnotation sdLineAnnotation = new MyHorizontalLineAnnotation(DefaultSDLineColor, ValueFormat);

                SeriesNameToAnnotationDict[_skString] = skLineAnnotation;
                SeriesNameToAnnotationDict[_sdString] = sdLineAnnotation;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// The index is clamped to the first line's point count. With 100 points, 150 becomes 99
        /// and -3 becomes 0. With no points it becomes -1, and the range check below then skips the
        /// value update.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _skLineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _skLineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The list is rebuilt from scratch when it holds fewer than two entries, so both
            // aliases are always registered together in AliasToSeriesInfoDict.
            if (SeriesInfos.Count < 2)
            {
                SeriesInfos.Clear();

                var skSeriesInfoModel = new SeriesInfoModel(_skString);
                AliasToSeriesInfoDict[skSeriesInfoModel.Alias] = skSeriesInfoModel;
                SeriesInfos.Add(skSeriesInfoModel);

                var sdSeriesInfoModel = new SeriesInfoModel(_sdString);
                AliasToSeriesInfoDict[sdSeriesInfoModel.Alias] = sdSeriesInfoModel;
                SeriesInfos.Add(sdSeriesInfoModel);
            }

            // Only the first line's count has been checked. The same index is then used to read
            // the second line.
            if (index >= 0 && index < _skLineRenderableSeriesViewModel.DataSeries.Count)
            {
                if (_skLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime,double> skDataSeries)
                {
                    if (_sdLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> sdDataSeries)
                    {
                        AliasToSeriesInfoDict[_skString].Value = skDataSeries.YValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict[_sdString].Value = sdDataSeries.YValues[index].ToString(ValueFormat);
                        // Stroke is a nullable color, and .Value reads the color that has been
                        // applied to the line.
                        AliasToSeriesInfoDict[_skString].ValueColor = new SolidColorBrush(_skLineRenderableSeriesViewModel.Stroke.Value);
                        AliasToSeriesInfoDict[_sdString].ValueColor = new SolidColorBrush(_sdLineRenderableSeriesViewModel.Stroke.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only the setting models are changed here. The lines take on these values when
        /// OnEditSetting reads them back after the dialog is accepted.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog("", false);
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color").SettingColor = DefaultSKLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color").SettingColor = DefaultSDLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary>
        /// The applied parameters stay as they are until OnEditSetting sees that the values differ
        /// and recomputes.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog("", false);
            ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = DefaultPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString).Value = DefaultPercentK;
            ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString).Value = DefaultPercentD;
        }

        /// <summary>
        /// The series are cleared when the count is -1 or when there are fewer source values than
        /// Period. For example, 8 source values with a Period of 9 resets the series.
        /// </summary>
        protected override void UpdateData(int fakeDataCount)
        {
            if (fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count < Period)
            {
                ResetData();
                return;
            }

            Dictionary<string, List<DataModel>> skdDatasDict = IndicatorDataParser.ParseToSKD(
                _bindingIndicator.SourceDataDict.Values.ToList(),
                Period,
                PercentK,
                PercentD);

            // Each list starts with the placeholder entries from CreateFakeDatas, and the parsed
            // values are appended after them.
            var skDatas = this.CreateFakeDatas<DataModel>(fakeDataCount);
            var sdDatas = this.CreateFakeDatas<DataModel>(fakeDataCount);
            // The parser's result must contain both line keys. This method has no try/catch, so a
            // missing key propagates to the caller.
            skDatas.AddRange(skdDatasDict[_skString]);
            sdDatas.AddRange(skdDatasDict[_sdString]);
            string seriesName = _skString;

            if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
            {
                if (SeriesNameToDataSeriesDict[seriesName] is XyDataSeries<DateTime, double> dataSeries)
                {
                    // GetPeriodData filters the list before it is drawn and before its last value
                    // is taken for the annotation.
                    skDatas = GetPeriodData(skDatas);

                    // Suspending updates batches the Clear and the Append, so the chart is not
                    // redrawn against an empty series in between.
                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(
                            skDatas.Select(i => i.TradingTime), 
                            skDatas.Select(i => i.Value));
                    }

                    // The annotation line is placed at the newest value. Last() throws if
                    // GetPeriodData returned an empty list.
                    SeriesNameToAnnotationDict[seriesName].Y1 = skDatas.Last().Value;
                }
            }

            // The second line repeats the same steps with its own list and annotation.
            seriesName = _sdString;

            if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
            {
                if (SeriesNameToDataSeriesDict[seriesName] is XyDataSeries<DateTime, double> dataSeries)
                {
                    sdDatas = GetPeriodData(sdDatas);

                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(
                            sdDatas.Select(i => i.TradingTime),
                            sdDatas.Select(i => i.Value));
                    }

                    SeriesNameToAnnotationDict[seriesName].Y1 = sdDatas.Last().Value;
                }
            }
        }

        /// <summary>
        /// Colors and thickness come from the style manager, but the parameters come from the
        /// applied properties, not from the parameter manager. A missing style model produces a
        /// null entry, and any failure returns an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                Dictionary<string, string> settingDict = new Dictionary<string, string>();
                settingDict["IsVisible"] = IsVisible.ToString();
                settingDict["skLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color")?.SettingColor.ToString();
                settingDict["sdLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color")?.SettingColor.ToString();
                settingDict["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();
                settingDict["period"] = Period.ToString();
                settingDict["percentK"] = PercentK.ToString();
                settingDict["percentD"] = PercentD.ToString();

                return SettingDictToString(settingDict);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return "";
        }

        /// <summary>
        /// Restores settings from the text produced by GetSettingString. A missing key throws and
        /// is caught below, leaving the earlier settings in place. The plotted data is recomputed
        /// for the restored period values.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                Dictionary<string, string> settingDict = SettingStringToDict(setting);
                IsVisible = bool.Parse(settingDict["IsVisible"]);
                Color skLineColor = GlobalFunction.GetStringColor(settingDict["skLineColor"]);
                Color sdLineColor = GlobalFunction.GetStringColor(settingDict["sdLineColor"]);
                // If TryParse fails, the result is 0, which the checks below replace with the
                // default. For example, "abc" for period becomes 0 and then 9. A stored 0 is
                // replaced in the same way.
                int.TryParse(settingDict["thickness"], out int lineThickness);
                int.TryParse(settingDict["period"], out int period);
                int.TryParse(settingDict["percentK"], out int percentK);
                int.TryParse(settingDict["percentD"], out int percentD);

                if (lineThickness == 0) lineThickness = DefaultThickness;
                if (period == 0) period = DefaultPeriod;
                if (percentK == 0) percentK = DefaultPercentK;
                if (percentD == 0) percentD = DefaultPercentD;

                // These managers are updated so that the next settings dialog opens with the
                // restored values.
                var skColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color");
                var sdColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color");
                var thick = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                var perio = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");
                var perK = ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString);
                var perD = ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString);

                if (skColor != null) skColor.SettingColor = skLineColor;
                if (sdColor != null) sdColor.SettingColor = sdLineColor;
                if (thick != null) thick.Value = lineThickness;
                if (perio != null) perio.Value = period;
                if (perK != null) perK.Value = percentK;
                if (perD != null) perD.Value = percentD;

                // OnVisibleChanged is called only after IsVisible has been assigned, so it sees
                // the restored visibility.
                OnVisibleChanged();
                _skLineRenderableSeriesViewModel.Stroke = skLineColor;
                _skLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                _sdLineRenderableSeriesViewModel.Stroke = sdLineColor;
                _sdLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ((SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel)).Stroke = skLineColor;
                    ((SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel)).Stroke = sdLineColor;
                    ((SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(skLineColor));
                    ((SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel)).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(sdLineColor));
                });

                // Unlike OnEditSetting, this path always recomputes, even when the restored
                // parameters equal the current ones.
                Period = period;
                PercentK = percentK;
                PercentD = percentD;
                SubTitle = $"{Period}  {PercentK}  {PercentD}";
                UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
    }
}
