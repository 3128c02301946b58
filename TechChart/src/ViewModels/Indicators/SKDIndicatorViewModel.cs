/*
 * Drives a two-line SK/SD indicator bound to a price indicator. The constructor builds two line
 * series, two horizontal line annotations and two setting managers (style and parameters), then
 * computes data. UpdateData passes the bound indicator's source values, Period, PercentK and
 * PercentD to IndicatorDataParser.ParseToSKD and writes both results into the chart series, each
 * preceded by the bound indicator's CurrentFakeDataCache points. The strings _skString and
 * _sdString are the shared keys for series, annotations, setting rows, parser output and series
 * info. Settings change either through the dialog in OnEditSetting or from a saved string in
 * SetSettingString; both push colours and thickness to the visuals and recompute the data.
 */
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using Puzzle.Predefine.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    internal class SKDIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// The same string is the key in SeriesNameToDataSeriesDict, SeriesNameToAnnotationDict,
        /// the row keys of both setting managers, the ParseToSKD result and AliasToSeriesInfoDict,
        /// so all of these must agree on it; the same constant is also passed as the style row's
        /// display title.
        /// </summary>
        private readonly string _skString = GlobalDefine.STYLE_SKD_SK;
        private readonly string _sdString = GlobalDefine.STYLE_SKD_SD;
        /// <summary>
        /// Period, PercentK and PercentD are the applied values that UpdateData computes with,
        /// while the setting managers hold the edited values, which OnEditSetting and
        /// SetSettingString copy into these properties.
        /// </summary>
        public int Period { get; set; }
        public int PercentK { get; set; }
        public int PercentD { get; set; }
        public override IndicatorType IndicatorType => IndicatorType.Skd;
        public Color DefaultSKLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultSDLineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");
        /// <summary>
        /// These defaults are restored by SetDefaultStyle and SetDefaultParam, and SetSettingString
        /// uses them when a stored number parses to 0.
        /// </summary>
        public int DefaultThickness { get; } = 2;
        public int DefaultPeriod { get; } = 9;
        public int DefaultPercentK { get; } = 3;
        public int DefaultPercentD { get; } = 3;

        /// <summary>
        /// These are kept as fields so that style changes reach the two lines directly; each one is
        /// bound to the XyDataSeries registered under its matching key.
        /// </summary>
        private LineRenderableSeriesViewModel _skLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _sdLineRenderableSeriesViewModel;

        public SKDIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
            : base(bindingIndicator, GlobalDefine.TITLE_SKD, periodType)
        {
            Period = DefaultPeriod;
            PercentK = DefaultPercentK;
            PercentD = DefaultPercentD;
            // With the defaults this reads "9  3  3": the three values separated by two spaces.
            SubTitle = $"{Period}  {PercentK}  {PercentD}";

            // Order matters here: UpdateData looks up the series registered by
            // InitializeRenderable and sets Y1 on the annotations made by InitializeAnnotation,
            // and without them its ContainsKey checks skip each line.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            UpdateData();
        }

        /// <summary>
        /// Both managers are cloned before the dialog opens, and the dialog is given the live
        /// managers to edit. On OK the new values are read back from those same managers. On cancel
        /// the clones replace them, so any dialog edits, including resets, are dropped.
        /// </summary>
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog();
                var currentStyleManager = StyleSettingManager.Clone();
                var undoneParamManager = ParamSettingManager.Clone();
                var settingWindow = OpenSettingWindow(ParamSettingManager, StyleSettingManager);
                if (settingWindow.ShowDialog() == true)
                {
                    // If the dialog's DataContext is not an IndicatorSettingViewModel with a style
                    // manager, nothing is applied and nothing is logged.
                    if ((settingWindow.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        // Style is applied on every OK, and one shared thickness goes to both
                        // lines.
                        var skLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color").SettingColor;
                        var sdLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color").SettingColor;
                        var lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;
                        _skLineRenderableSeriesViewModel.Stroke = skLineColor;
                        _skLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _sdLineRenderableSeriesViewModel.Stroke = sdLineColor;
                        _sdLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        var period = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;
                        var percentK = ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString).Value;
                        var percentD = ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString).Value;

                        // Dispatcher.Invoke runs the annotation changes on the application's
                        // dispatcher thread and returns only after they finish.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel).Stroke = skLineColor;
                            (SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel).Stroke = sdLineColor;
                            (SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel).Foreground
                                = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(skLineColor));
                            (SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel).Foreground
                                = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(sdLineColor));
                        });

                        // Recomputation is skipped when no parameter changed, so an edit that
                        // touches only colour keeps the existing data; changing period from 9 to
                        // 14 with %K and %D unchanged does trigger UpdateData.
                        if (Period != period || PercentK != percentK || PercentD != percentD)
                        {
                            Period = period;
                            PercentK = percentK;
                            PercentD = percentD;
                            SubTitle = $"{Period}  {PercentK}  {PercentD}";
                            UpdateData();
                        }
                        WriteLog($"skLineColor:{skLineColor}, sdLineColor:{sdLineColor}, lineThickness:{lineThickness}, "
                               + $"period:{period}, percentK:{percentK}, percentD:{percentD}");
                    }
                }
                else
                {
                    // Restoring the clones undoes whatever the dialog wrote into the live managers
                    // while it was open.
                    StyleSettingManager = currentStyleManager;
                    ParamSettingManager = undoneParamManager;
                    WriteLog("cancel");
                }
            }
            catch (Exception ex)
            {
                // After any exception the method only logs; values already assigned before the
                // failure stay assigned.
                WriteLog($"{ex}", isError: true);
            }
        }

        /// <summary>
        /// Each manager is built as rows keyed by name, each row with one column. GetSettingModel
        /// elsewhere looks models up by (row key, column key), for example (_skString, "color") or
        /// ("period", "period"), so those pairs must match what is added here.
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
                // The reset commands call SetDefaultStyle and SetDefaultParam, which rewrite only
                // these models.
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddRow(_skString, "%K");
                ParamSettingManager.AddRow(_sdString, "%D");
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.AddColumn(_skString, new ValueSettingModel(_skString, "", DefaultPercentK));
                ParamSettingManager.AddColumn(_sdString, new ValueSettingModel(_sdString, "", DefaultPercentD));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", isError: true);
            }
        }

        /// <summary>
        /// One XyDataSeries is created per line, registered under its series name and bound to its
        /// line view model with the default stroke and thickness; both lines are then added to
        /// RenderableSeriesViewModels.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _skLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _sdLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                XyDataSeries<DateTime, double> skXySeries = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> sdXySeries = new XyDataSeries<DateTime, double>();
                skXySeries.SeriesName = _skString;
                sdXySeries.SeriesName = _sdString;
                SeriesNameToDataSeriesDict.Add(skXySeries.SeriesName, skXySeries);
                SeriesNameToDataSeriesDict.Add(sdXySeries.SeriesName, sdXySeries);
                _skLineRenderableSeriesViewModel.DataSeries = skXySeries;
                _skLineRenderableSeriesViewModel.Stroke = DefaultSKLineColor;
                _skLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;
                _sdLineRenderableSeriesViewModel.DataSeries = sdXySeries;
                _sdLineRenderableSeriesViewModel.Stroke = DefaultSDLineColor;
                _sdLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;
                RenderableSeriesViewModels.Add(_skLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_sdLineRenderableSeriesViewModel);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", isError: true);
            }
        }

        /// <summary>
        /// Annotations start in the default colours. UpdateData later sets their Y1 to each line's
        /// last value, and their Stroke and Foreground change when style settings are applied.
        /// </summary>
        protected override void InitializeAnnotation()
        {
            try
            {
                var skAnnotation = new MyHorizontalLineAnnotation(DefaultSKLineColor, ValueFormat);
                var sdAnnotation = new MyHorizontalLineAnnotation(DefaultSDLineColor, ValueFormat);
                SeriesNameToAnnotationDict[_skString] = skAnnotation;
                SeriesNameToAnnotationDict[_sdString] = sdAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", isError: true);
            }
        }

        /// <summary>
        /// Fills the SK and SD value readouts for a bar index, after clamping the index into the
        /// range of computed points.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            // Indexes below the CurrentFakeDataCache count fall in the leading padding, so they
            // move to the first point after it; for example, with 5 padded points index 2 becomes
            // 5.
            if (index < BindingIndicator.CurrentFakeDataCache.Count)
            {
                index = BindingIndicator.CurrentFakeDataCache.Count;
            }
            // Indexes past the end move to the last point: with 20 points, index 25 becomes 19.
            // With an empty series this gives -1, which the range check below rejects.
            if (index >= _skLineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _skLineRenderableSeriesViewModel.DataSeries.Count - 1;
            }
            // The two entries are rebuilt whenever fewer than two exist. Later lookups key on
            // _skString and _sdString, so they rely on each Alias matching the name passed to
            // SeriesInfoModel.
            if (SeriesInfos.Count < 2)
            {
                SeriesInfos.Clear();
                var skSeriesInfo = new SeriesInfoModel(_skString);
                AliasToSeriesInfoDict[skSeriesInfo.Alias] = skSeriesInfo;
                SeriesInfos.Add(skSeriesInfo);
                var sdSeriesInfo = new SeriesInfoModel(_sdString);
                AliasToSeriesInfoDict[sdSeriesInfo.Alias] = sdSeriesInfo;
                SeriesInfos.Add(sdSeriesInfo);
            }
            // The same index is read from both series, so the SD series must hold at least as many
            // points as the SK series.
            if (index >= 0 && index < _skLineRenderableSeriesViewModel.DataSeries.Count)
            {
                if (_skLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> skDataSeries)
                {
                    if (_sdLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> sdDataSeries)
                    {
                        AliasToSeriesInfoDict[_skString].Value = skDataSeries.YValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict[_sdString].Value = sdDataSeries.YValues[index].ToString(ValueFormat);
                        // Stroke.Value is read without a null check; InitializeRenderable assigns
                        // both strokes before any data is shown.
                        AliasToSeriesInfoDict[_skString].ValueColor = new SolidColorBrush(_skLineRenderableSeriesViewModel.Stroke.Value);
                        AliasToSeriesInfoDict[_sdString].ValueColor = new SolidColorBrush(_sdLineRenderableSeriesViewModel.Stroke.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only the style setting models are reset here; the series and annotations change when
        /// OnEditSetting applies the dialog result.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog();
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color").SettingColor = DefaultSKLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color").SettingColor = DefaultSDLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary>
        /// Only the parameter models are reset here; Period, PercentK and PercentD keep their
        /// values until the dialog is confirmed.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog();
            ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = DefaultPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString).Value = DefaultPercentK;
            ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString).Value = DefaultPercentD;
        }

        /// <summary>
        /// Both lines are recomputed from the bound indicator's source values. With fewer source
        /// points than Period, for example 8 bars for Period 9, the series are reset instead.
        /// </summary>
        protected override void UpdateData()
        {
            if (BindingIndicator.SourceDataDict.Values.Count < Period)
            {
                ResetData();
                return;
            }
            // The parser result is indexed by _skString and _sdString, so it must contain both
            // keys.
            var templateDict = IndicatorDataParser.ParseToSKD(BindingIndicator.SourceDataDict.Values.ToList(), Period, PercentK, PercentD);
            // 相同邏輯底下的圖表 Y軸會一起調整，所以需要有相同資料數量
            List<DataModel> skList = new List<DataModel>();
            List<DataModel> sdList = new List<DataModel>();
            // Each list begins with the CurrentFakeDataCache points, so both lines line up index
            // for index with the bound indicator's data.
            skList.AddRange(BindingIndicator.CurrentFakeDataCache);
            sdList.AddRange(BindingIndicator.CurrentFakeDataCache);
            skList.AddRange(templateDict[_skString]);
            sdList.AddRange(templateDict[_sdString]);

            var key = _skString;
            if (SeriesNameToDataSeriesDict.ContainsKey(key) && SeriesNameToDataSeriesDict[key] is XyDataSeries<DateTime, double> skDataSeries)
            {
                // GetPeriodData filters the list before it is written. The series is cleared and
                // refilled inside SciChart's SuspendUpdates, so the chart redraws once for the
                // whole batch rather than once per point.
                skList = GetPeriodData(skList);
                using (skDataSeries.SuspendUpdates())
                {
                    skDataSeries.Clear();
                    skDataSeries.Append(skList.Select(i => i.TradingTime), skList.Select(i => i.Value));
                }
                // The annotation marks the last value of the line exactly as it was written.
                SeriesNameToAnnotationDict[key].Y1 = skList.Last().Value;
            }
            key = _sdString;
            if (SeriesNameToDataSeriesDict.ContainsKey(key) && SeriesNameToDataSeriesDict[key] is XyDataSeries<DateTime, double> sdDataSeries)
            {
                sdList = GetPeriodData(sdList);
                using (sdDataSeries.SuspendUpdates())
                {
                    sdDataSeries.Clear();
                    sdDataSeries.Append(sdList.Select(i => i.TradingTime), sdList.Select(i => i.Value));
                }
                SeriesNameToAnnotationDict[key].Y1 = sdList.Last().Value;
            }
        }

        /// <summary>
        /// Saves visibility, the style models' colours and thickness, and the applied Period,
        /// PercentK and PercentD (the properties, not the parameter models). A missing style model
        /// stores null, and the method returns an empty string if anything throws.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var settingDict = new Dictionary<string, string>();
                settingDict["IsVisible"] = IsVisible.ToString();
                settingDict["skLineColor"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color"))?.SettingColor.ToString();
                settingDict["sdLineColor"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color"))?.SettingColor.ToString();
                settingDict["thickness"] = (StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness"))?.Value.ToString();
                settingDict["period"] = Period.ToString();
                settingDict["percentK"] = PercentK.ToString();
                settingDict["percentD"] = PercentD.ToString();
                return SettingDictToString(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", isError: true);
            }
            return "";
        }

        /// <summary>
        /// Restores a string produced by GetSettingString. The values are first written into the
        /// setting models so the dialog shows them, then applied to the lines and annotations, and
        /// the data is recomputed.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var dict = SettingStringToDict(setting);
                // bool.Parse throws on anything other than a boolean string; the exception is then
                // logged and nothing below this line is applied.
                IsVisible = bool.Parse(dict["IsVisible"]);
                var skLineColor = GlobalFunction.GetStringColor(dict["skLineColor"]);
                var sdLineColor = GlobalFunction.GetStringColor(dict["sdLineColor"]);
                // int.TryParse leaves 0 on failure, and the checks below replace 0 with a default;
                // for example, an unreadable period gives 0 and then 9.
                int.TryParse(dict["thickness"], out var thickness);
                int.TryParse(dict["period"], out var period);
                int.TryParse(dict["percentK"], out var percentK);
                int.TryParse(dict["percentD"], out var percentD);
                if (thickness == 0) { thickness = DefaultThickness; }
                if (period == 0) { period = DefaultPeriod; }
                if (percentK == 0) { percentK = DefaultPercentK; }
                if (percentD == 0) { percentD = DefaultPercentD; }

                var colorSettingModelSK = StyleSettingManager.GetSettingModel<ColorSettingModel>(_skString, "color");
                var colorSettingModelSD = StyleSettingManager.GetSettingModel<ColorSettingModel>(_sdString, "color");
                var thicknessSettingModel = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                var periodModel = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");
                var percentKModel = ParamSettingManager.GetSettingModel<ValueSettingModel>(_skString, _skString);
                var percentDModel = ParamSettingManager.GetSettingModel<ValueSettingModel>(_sdString, _sdString);
                // A model that is missing is skipped instead of causing a failure.
                if (colorSettingModelSK != null) { colorSettingModelSK.SettingColor = skLineColor; }
                if (colorSettingModelSD != null) { colorSettingModelSD.SettingColor = sdLineColor; }
                if (thicknessSettingModel != null) { thicknessSettingModel.Value = thickness; }
                if (periodModel != null) { periodModel.Value = period; }
                if (percentKModel != null) { percentKModel.Value = percentK; }
                if (percentDModel != null) { percentDModel.Value = percentD; }

                // Like OnEditSetting, this calls UpdateData, so the new Period, %K and %D
                // take effect at once.
                OnVisibleChanged();
                // These are assigned directly here, not through the dispatcher as in
                // OnEditSetting.
                _skLineRenderableSeriesViewModel.Stroke = skLineColor;
                _skLineRenderableSeriesViewModel.StrokeThickness = thickness;
                _sdLineRenderableSeriesViewModel.Stroke = sdLineColor;
                _sdLineRenderableSeriesViewModel.StrokeThickness = thickness;
                (SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel).Stroke = skLineColor;
                (SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel).Stroke = sdLineColor;
                (SeriesNameToAnnotationDict[_skString] as HorizontalLineAnnotationViewModel).Foreground
                    = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(skLineColor));
                (SeriesNameToAnnotationDict[_sdString] as HorizontalLineAnnotationViewModel).Foreground
                    = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(sdLineColor));
                // The properties are set last, and UpdateData then recomputes with the restored
                // values; unlike OnEditSetting, it recomputes even when nothing changed.
                Period = period;
                PercentK = percentK;
                PercentD = percentD;
                SubTitle = $"{Period}  {PercentK}  {PercentD}";
                UpdateData();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", isError: true);
            }
        }
    }
}
