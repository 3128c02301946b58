/*
 * Base view model for an indicator drawn as one line computed from one period parameter on a bound
 * price indicator. The constructor takes the subclass's default period, then builds the line
 * series, its right-edge value label and the setting rows, in that order. The series and label are
 * stored under GlobalDefine.STRING_DEFAULT, where later methods look them up. The settings dialog,
 * the saved setting string and the reset methods all go through the style and param setting
 * managers. The dialog and restore paths then copy color, thickness and period onto the line and
 * label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Base for a single-line indicator with one period parameter. It has one data series and one
    /// horizontal label, both stored under the default key; each indicator builds its own setting
    /// rows.
    /// </summary>
    abstract class OneLineParamIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// Built by InitializeRenderable; the edit, series-info and restore methods use it directly
        /// and expect it to be set.
        /// </summary>
        protected LineRenderableSeriesViewModel _lineRenderableSeriesViewModel;

        public int Period { get; set; }
        /// <summary>
        /// Also the fallback when a saved thickness parses to 0.
        /// </summary>
        public int DefaultThickness { get; } = 2;
        public abstract Color DefaultColor { get; }
        public abstract int DefaultPeriod { get; }

        #region constructor
        public OneLineParamIndicatorViewModel(PriceIndicatorViewModel bindingIndicator,
            string title, PeriodType periodType) : base(bindingIndicator, title, periodType)
        {
            // DefaultPeriod, and DefaultColor in the Initialize calls, are abstract members read
            // while this base constructor runs, so a subclass's overrides execute before its own
            // constructor body and must not rely on fields that body sets.
            Period = DefaultPeriod;
            SubTitle = Period.ToString();
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
        }
        #endregion

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog();
                // Both managers are snapshotted before the dialog receives them, because after OK
                // the new values are read back from these same managers, meaning the dialog edits
                // them in place; on Cancel the clones are swapped back in to drop those edits.
                IndicatorSettingManager oldSetting = StyleSettingManager.Clone();
                IndicatorSettingManager oldParamSetting = ParamSettingManager.Clone();
                IndicatorSettingView settingWindowView = OpenSettingWindow(true, true, ParamSettingManager, StyleSettingManager);
                bool? dialogResult = settingWindowView.ShowDialog();
                if (dialogResult == true)
                {
                    var dataContext = settingWindowView.DataContext as IndicatorSettingViewModel;
                    if (dataContext?.StyleSettingManager != null)
                    {
                        // Color and thickness go to the line, and the color also goes to the
                        // label, whose stroke and derived text color are set on the UI thread
                        // through the application dispatcher.
                        Color lineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(
                            "color", "color").SettingColor;
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>(
                            "thickness", "thickness").Value;
                        int period = ParamSettingManager.GetSettingModel<ValueSettingModel>
                            ("period", "period").Value;

                        // lineRenderableSeries
                        _lineRenderableSeriesViewModel.Stroke = lineColor;
                        _lineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        // annnotation
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Stroke = lineColor;
                            ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Foreground = new System.Windows.Media.SolidColorBrush(lineColor.CalculateForegroundColor());
                        });

                        // Only a changed period recomputes the data; a style-only change just
                        // restyles the existing line.
                        if (Period != period)
                        {
                            Period = period;
                            SubTitle = Period.ToString();
                            UpdateData(FakeDataCount);
                        }
                        WriteLog($"lineColor:{lineColor}, lineThickness:{lineThickness}, period:{period}");
                    }
                }
                else
                {
                    StyleSettingManager = oldSetting;
                    ParamSettingManager = oldParamSetting;
                    WriteLog("cancel");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        #region init function
        protected override void InitializeRenderable()
        {
            try
            {
                // One XY series under GlobalDefine.STRING_DEFAULT backs the line; it is registered
                // in SeriesNameToDataSeriesDict as well as attached to the renderable, and the
                // line starts with the subclass's default color and thickness.
                _lineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                XyDataSeries<DateTime, double> dataSerie = new XyDataSeries<DateTime, double>();
                dataSerie.SeriesName = GlobalDefine.STRING_DEFAULT;
                SeriesNameToDataSeriesDict.Add(dataSerie.SeriesName, dataSerie);
                _lineRenderableSeriesViewModel.DataSeries = dataSerie;
                _lineRenderableSeriesViewModel.Stroke = DefaultColor;
                _lineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;
                RenderableSeriesViewModels.Add(_lineRenderableSeriesViewModel);
                _lineRenderableSeriesViewModel.IsSelected = true;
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
                // The label starts in the default color and formats its value with ValueFormat.
                SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] = new MyHorizontalLineAnnotation(DefaultColor, ValueFormat);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        #endregion init function

        /// <summary>
        /// Clamps the index into the computed part of the series, then writes that point's value
        /// into one info row. Example: with FakeDataCount 20 and 100 points, index 5 becomes 20 and
        /// index 150 becomes 99; with no points the index ends at -1, so the row is created but its
        /// value is left unchanged.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            if (index < _bindingIndicator.FakeDataCount)
            {
                index = _bindingIndicator.FakeDataCount;
            }

            if(index >= _lineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _lineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The single row, aliased "seriesInfo", is created on the first call and reused
            // afterwards.
            if (SeriesInfos.Count == 0)
            {
                var seriesInfo = new SeriesInfoModel("seriesInfo", "");
                AliasToSeriesInfoDict[seriesInfo.Alias] = seriesInfo;
                SeriesInfos.Add(seriesInfo);
            }

            if (index >= 0 && (index < _lineRenderableSeriesViewModel.DataSeries.Count))
            {
                XyDataSeries<DateTime, double> dataSerie = _lineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                if (dataSerie != null)
                {
                    // The value uses ValueFormat, and each row's color follows the line's current
                    // stroke, so a color change shows on the next update.
                    AliasToSeriesInfoDict["seriesInfo"].Value = dataSerie.YValues[index].ToString(ValueFormat);
                    foreach (var item in SeriesInfos)
                    {
                        item.ValueColor = new System.Windows.Media.SolidColorBrush(_lineRenderableSeriesViewModel.Stroke.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only the setting models are reset; the line, label and Period are left unchanged here.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog();
            StyleSettingManager.GetSettingModel<ColorSettingModel>
                    ("color", "color").SettingColor = DefaultColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>
                ("thickness", "thickness").Value = DefaultThickness;
        }

        public override void SetDefaultParam()
        {
            WriteLog();
            ParamSettingManager.GetSettingModel<ValueSettingModel>
                ("period", "period").Value = DefaultPeriod;
        }

        /// <summary>
        /// Period comes from the applied property, not the param model, so an unapplied edit is not
        /// saved; a missing color or thickness model gives a null entry, and any exception yields
        /// an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var dict = new Dictionary<string, string>
                {
                    ["IsVisible"] = IsVisible.ToString(),
                    ["color"] = StyleSettingManager.GetSettingModel<ColorSettingModel>("color", "color")?.SettingColor.ToString(),
                    ["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString(),
                    ["period"] = Period.ToString()
                };
                return SettingDictToString(dict);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return "";
        }

        /// <summary>
        /// A missing key or an IsVisible that is not a bool throws and stops the restore at that
        /// point, with the exception only logged. A thickness or period that fails to parse, or is
        /// 0, falls back to the default: thickness "abc" becomes 0, then 2.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                Dictionary<string, string> dict = SettingStringToDict(setting);
                IsVisible = bool.Parse(dict["IsVisible"]);
                Color settingColor = GlobalFunction.GetStringColor(dict["color"]);
                int.TryParse(dict["thickness"], out int thickness);
                int.TryParse(dict["period"], out int period);
                if (thickness == 0)
                    thickness = DefaultThickness;
                if (period == 0)
                    period = DefaultPeriod;

                ColorSettingModel colorSettingModel =
                    StyleSettingManager.GetSettingModel<ColorSettingModel>
                    ("color", "color");
                ThicknessSettingModel thicknessSettingModel =
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>
                    ("thickness", "thickness");
                ValueSettingModel paramSettingModel =
                    ParamSettingManager.GetSettingModel<ValueSettingModel>
                    ("period", "period");

                // Setting models that are absent are skipped, but the line and label below are
                // still restyled.
                if (colorSettingModel != null)
                    colorSettingModel.SettingColor = settingColor;
                if (thicknessSettingModel != null)
                    thicknessSettingModel.Value = thickness;
                if (paramSettingModel != null)
                    paramSettingModel.Value = period;

                OnVisibleChanged();


                // annnotation
                ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Stroke = settingColor;
                ((HorizontalLineAnnotationViewModel)SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT]).Foreground = new System.Windows.Media.SolidColorBrush(settingColor.CalculateForegroundColor());
                // lineRenderableSeries
                _lineRenderableSeriesViewModel.Stroke = settingColor;
                _lineRenderableSeriesViewModel.StrokeThickness = thickness;
                // The line is recomputed for the restored period.
                Period = period;
                SubTitle = Period.ToString();
                // Unlike the dialog path, the data is recomputed even when the period is
                // unchanged.
                UpdateData(FakeDataCount);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
    }
}
