/*
 * Draws three line series (+DI, −DI and ADX) in a sub-chart for a bound price indicator, each with
 * a horizontal-line annotation at its latest value. The constructor first builds the series, then
 * the annotations, then the style and period setting managers, and only then calls UpdateData.
 * That order matters because UpdateData writes into the data-series and annotation dictionaries.
 * UpdateData asks IndicatorDataParser.ParseToDMI for the three value lists, puts placeholder
 * points in front of each, filters them with GetPeriodData, and rewrites each XyDataSeries. The
 * settings dialog and the saved settings string both feed colors, thickness and period back into
 * the lines and annotations, then recompute.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    internal class DMIIndicatorViewModel : BindingIndicatorViewModel
    {
        public int Period { get; set; }

        /// <summary>
        /// The three line view models are created in InitializeRenderable and then read and
        /// recolored by every other method, so they must exist before any of those run.
        /// </summary>
        private LineRenderableSeriesViewModel _plusDILineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _minusDILineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _adxLineRenderableSeriesViewModel;
        /// <summary>
        /// These three keys are shared across the class: rows in StyleSettingManager, data series
        /// names, keys of both dictionaries and the series-info map, and keys into the parser
        /// output. They must stay equal everywhere.
        /// </summary>
        private readonly string _plusDIString = GlobalDefine.STYLE_DMI_PLUSDI;
        private readonly string _minusDIString = GlobalDefine.STYLE_DMI_MINUSDI;
        private readonly string _adxString = GlobalDefine.STYLE_DMI_ADX;

        /// <summary>
        /// Parsed once per instance. Used for the initial strokes and annotations, for the setting
        /// columns, and by SetDefaultStyle.
        /// </summary>
        public Color DefaultADXLineColor { get; } = GlobalFunction.GetStringColor("#FFEF476F");
        public Color DefaultPlusDILineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultMinusDILineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");

        public int DefaultThickness { get; } = 2;
        /// <summary>
        /// Used as the initial period, the reset value, and the fallback when a saved period parses
        /// to 0.
        /// </summary>
        public int DefaultPeriod { get; } = 3;

        public override IndicatorType IndicatorType => IndicatorType.DMI;

        public DMIIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
            : base(bindingIndicator, GlobalDefine.TITLE_DMI, periodType)
        {
            // The subtitle shows the period, and every later period change also rewrites it.
            this.Period = this.DefaultPeriod;

            this.SubTitle = $"{this.Period}";

            this.InitializeRenderable();
            this.InitializeAnnotation();
            this.InitializeSettingManager();

            // Daily charts get no placeholder points. Other period types get the bound indicator's
            // FakeDataCount, which keeps these points aligned with the price chart.
            this.UpdateData(this.PeriodType == PeriodType.OneDay ? 0 : this._bindingIndicator.FakeDataCount);
        }

        #region Function

        /// <summary>
        /// Opens the shared settings dialog on the live setting managers. Accepting pushes colors
        /// and thickness to the lines and annotations, and recomputes only if the period changed.
        /// Cancelling swaps the managers back to copies taken before the dialog opened.
        /// </summary>
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog(string.Empty);

                // The dialog edits these managers directly, so the clones are the only way to undo
                // its edits on cancel.
                var oriStyleSettingManager = this.StyleSettingManager.Clone();
                var oriParamSettingManager = this.ParamSettingManager.Clone();

                var setWindow = this.OpenSettingWindow(true, true, this.ParamSettingManager, this.StyleSettingManager);

                // ShowDialog returns bool?, so both false and null are treated as cancel.
                if (setWindow.ShowDialog() == true)
                {
                    // Values are read from this class's own managers, not the dialog's. This check
                    // only decides whether to apply them, and an accepted dialog without a
                    // StyleSettingManager changes nothing.
                    if ((setWindow.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        var plusDIColor = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._plusDIString, "color").SettingColor;
                        var minusDIColor = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._minusDIString, "color").SettingColor;
                        var adxColor = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._adxString, "color").SettingColor;
                        // A single thickness setting is applied to all three lines.
                        var lineThickness = this.StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;

                        var period = this.ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;

                        this._plusDILineRenderableSeriesViewModel.Stroke = plusDIColor;
                        this._plusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        this._minusDILineRenderableSeriesViewModel.Stroke = minusDIColor;
                        this._minusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        this._adxLineRenderableSeriesViewModel.Stroke = adxColor;
                        this._adxLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        // Annotation changes are marshalled to the UI thread and run
                        // synchronously. Each label's text color comes from
                        // GlobalFunction.CalculateForegroundColor applied to its stroke.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (this.SeriesNameToAnnotationDict[this._plusDIString] as HorizontalLineAnnotationViewModel).Stroke = plusDIColor;
                            (this.SeriesNameToAnnotationDict[this._minusDIString] as HorizontalLineAnnotationViewModel).Stroke = minusDIColor;
                            (this.SeriesNameToAnnotationDict[this._adxString] as HorizontalLineAnnotationViewModel).Stroke = adxColor;

                            (this.SeriesNameToAnnotationDict[this._plusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(plusDIColor));
                            (this.SeriesNameToAnnotationDict[this._minusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(minusDIColor));
                            (this.SeriesNameToAnnotationDict[this._adxString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(adxColor));
                        });

                        // Style-only edits skip the parse. For example, period 3 to 14 recomputes
                        // all three series, while 3 to 3 only recolors.
                        if (this.Period != period)
                        {
                            this.Period = period;

                            this.SubTitle = $"{this.Period}";

                            this.UpdateData(this.PeriodType == PeriodType.OneDay ? 0 : this._bindingIndicator.FakeDataCount);
                        }

                        WriteLog($"plusDIColor:{plusDIColor}, minusDIColor:{minusDIColor}, adxColor:{adxColor}, lineThickness:{lineThickness}, period:{period}");
                    }
                }
                else
                {
                    // Restores the pre-dialog clones, so edits made in the dialog, including
                    // pressing reset, are discarded.
                    this.StyleSettingManager = oriStyleSettingManager;
                    this.ParamSettingManager = oriParamSettingManager;

                    WriteLog("cancel");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The style grid has rows for ADX, +DI, −DI and thickness, and the param grid has a period
        /// row. The column names "color", "thickness" and "period" must match the GetSettingModel
        /// lookups used elsewhere in this class.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                this.StyleSettingManager = new IndicatorSettingManager();
                this.StyleSettingManager.AddRow(this._adxString, GlobalDefine.STYLE_DMI_ADX);
                this.StyleSettingManager.AddRow(this._plusDIString, GlobalDefine.STYLE_DMI_PLUSDI);
                this.StyleSettingManager.AddRow(this._minusDIString, GlobalDefine.STYLE_DMI_MINUSDI);
                this.StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                // Each column attaches to the row added above with the same key. Here the order is
                // +DI, −DI, ADX, while the rows were added as ADX, +DI, −DI.
                this.StyleSettingManager.AddColumn(this._plusDIString, new ColorSettingModel("color", "", this.DefaultPlusDILineColor));
                this.StyleSettingManager.AddColumn(this._minusDIString, new ColorSettingModel("color", "", this.DefaultMinusDILineColor));
                this.StyleSettingManager.AddColumn(this._adxString, new ColorSettingModel("color", "", this.DefaultADXLineColor));
                this.StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", this.DefaultThickness));

                // The reset commands only rewrite the setting models. The lines change when the
                // dialog is accepted and OnEditSetting applies them.
                this.StyleSettingManager.ResetCommand = new RelayCommand(this.SetDefaultStyle);

                this.ParamSettingManager = new IndicatorSettingManager();
                this.ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                this.ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", this.DefaultPeriod));

                this.ParamSettingManager.ResetCommand = new RelayCommand(this.SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Gives each line its own DateTime-to-double data series, named with its key and
        /// registered in SeriesNameToDataSeriesDict. UpdateData finds the series through that
        /// dictionary, not through the line view models.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                this._plusDILineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                this._minusDILineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                this._adxLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();

                var plusDIXyDataSeries = new XyDataSeries<DateTime, double>();
                var minusDIXyDataSeries = new XyDataSeries<DateTime, double>();
                var adxXyDataSeries = new XyDataSeries<DateTime, double>();

                plusDIXyDataSeries.SeriesName = this._plusDIString;
                minusDIXyDataSeries.SeriesName = this._minusDIString;
                adxXyDataSeries.SeriesName = this._adxString;

                this.SeriesNameToDataSeriesDict[plusDIXyDataSeries.SeriesName] = plusDIXyDataSeries;
                this.SeriesNameToDataSeriesDict[minusDIXyDataSeries.SeriesName] = minusDIXyDataSeries;
                this.SeriesNameToDataSeriesDict[adxXyDataSeries.SeriesName] = adxXyDataSeries;

                this._plusDILineRenderableSeriesViewModel.DataSeries = plusDIXyDataSeries;
                this._plusDILineRenderableSeriesViewModel.Stroke = this.DefaultPlusDILineColor;
                this._plusDILineRenderableSeriesViewModel.StrokeThickness = this.DefaultThickness;

                this._minusDILineRenderableSeriesViewModel.DataSeries = minusDIXyDataSeries;
                this._minusDILineRenderableSeriesViewModel.Stroke = this.DefaultMinusDILineColor;
                this._minusDILineRenderableSeriesViewModel.StrokeThickness = this.DefaultThickness;

                this._adxLineRenderableSeriesViewModel.DataSeries = adxXyDataSeries;
                this._adxLineRenderableSeriesViewModel.Stroke = this.DefaultADXLineColor;
                this._adxLineRenderableSeriesViewModel.StrokeThickness = this.DefaultThickness;

                // Adding to RenderableSeriesViewModels is what puts the three lines into the chart
                // collection the base class exposes.
                this.RenderableSeriesViewModels.Add(this._plusDILineRenderableSeriesViewModel);
                this.RenderableSeriesViewModels.Add(this._minusDILineRenderableSeriesViewModel);
                this.RenderableSeriesViewModels.Add(this._adxLineRenderableSeriesViewModel);

                this._plusDILineRenderableSeriesViewModel.IsSelected = true;
                this._minusDILineRenderableSeriesViewModel.IsSelected = true;
                this._adxLineRenderableSeriesViewModel.IsSelected = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void InitializeAnnotation()
        {
            try
            {
                // Annotations start with the default colors and the value format. OnEditSetting
                // and SetSettingString later reach them through `as
                // HorizontalLineAnnotationViewModel` casts.
                var plusDIHLAnnotation = new MyHorizontalLineAnnotation(this.DefaultPlusDILineColor, this.ValueFormat);
                var minusDIHLAnnotation = new MyHorizontalLineAnnotation(this.DefaultMinusDILineColor, this.ValueFormat);
                var adxHLAnnotation = new MyHorizontalLineAnnotation(this.DefaultADXLineColor, this.ValueFormat);

                this.SeriesNameToAnnotationDict[this._plusDIString] = plusDIHLAnnotation;
                this.SeriesNameToAnnotationDict[this._minusDIString] = minusDIHLAnnotation;
                this.SeriesNameToAnnotationDict[this._adxString] = adxHLAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Fills the series-info entries for a cursor index. The +DI series count is the reference
        /// for clamping. For example, with 50 points, index 60 becomes 49 and index -1 becomes 0.
        /// With 0 points the index becomes -1, and the range check below skips the value update.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            //beacuse need to use index -1 to check left point of chart
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= this._plusDILineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = this._plusDILineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The infos are built lazily, once fewer than three exist. Clearing first prevents
            // duplicates if a partial set is present.
            if (this.SeriesInfos.Count < 3)
            {
                this.SeriesInfos.Clear();

                var plusDIInfo = new SeriesInfoModel(this._plusDIString, String.Empty);
                // The value lookups below use the series keys, so they rely on Alias being the key
                // passed to SeriesInfoModel.
                this.AliasToSeriesInfoDict[plusDIInfo.Alias] = plusDIInfo;
                this.SeriesInfos.Add(plusDIInfo);

                var minusDIInfo = new SeriesInfoModel(this._minusDIString, String.Empty);
                this.AliasToSeriesInfoDict[minusDIInfo.Alias] = minusDIInfo;
                this.SeriesInfos.Add(minusDIInfo);

                var adxInfo = new SeriesInfoModel(this._adxString, String.Empty);
                this.AliasToSeriesInfoDict[adxInfo.Alias] = adxInfo;
                this.SeriesInfos.Add(adxInfo);
            }

            // The index is clamped against the +DI count, then used for all three series.
            if (index >= 0 && index < this._plusDILineRenderableSeriesViewModel.DataSeries.Count)
            {
                if (this._plusDILineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> plusDISeries)
                    if (this._minusDILineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> minusDISeries)
                        if (this._adxLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> adxSeries)
                        {
                            this.AliasToSeriesInfoDict[this._plusDIString].Value = plusDISeries.YValues[index].ToString(this.ValueFormat);
                            this.AliasToSeriesInfoDict[this._minusDIString].Value = minusDISeries.YValues[index].ToString(this.ValueFormat);
                            this.AliasToSeriesInfoDict[this._adxString].Value = adxSeries.YValues[index].ToString(this.ValueFormat);

                            // The value color follows each line's current stroke, so it picks up
                            // color changes without extra work. Stroke is nullable, and .Value
                            // reads it.
                            this.AliasToSeriesInfoDict[this._plusDIString].ValueColor = new SolidColorBrush(this._plusDILineRenderableSeriesViewModel.Stroke.Value);
                            this.AliasToSeriesInfoDict[this._minusDIString].ValueColor = new SolidColorBrush(this._minusDILineRenderableSeriesViewModel.Stroke.Value);
                            this.AliasToSeriesInfoDict[this._adxString].ValueColor = new SolidColorBrush(this._adxLineRenderableSeriesViewModel.Stroke.Value);
                        }
            }
        }

        /// <summary>
        /// Puts the default colors and thickness back into the style setting models only. The lines
        /// and annotations are unchanged until settings are applied.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog(string.Empty);

            this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._plusDIString, "color").SettingColor = this.DefaultPlusDILineColor;
            this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._minusDIString, "color").SettingColor = this.DefaultMinusDILineColor;
            this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._adxString, "color").SettingColor = this.DefaultADXLineColor;
            this.StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = this.DefaultThickness;
        }

        /// <summary>
        /// Only the period setting model changes. Period and the series stay as they are until
        /// OnEditSetting sees the accepted value differ.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog(string.Empty);

            this.ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = this.DefaultPeriod;
        }

        /// <summary>
        /// Recomputes all three series. A placeholder count of -1, or a source with no values,
        /// clears the data through ResetData instead.
        /// </summary>
        protected override void UpdateData(int fakeDataCount)
        {
            if (fakeDataCount == -1 || this._bindingIndicator.SourceDataDict.Values.Count == 0)
            {
                this.ResetData();

                return;
            }

            // The parser receives every source value and the current period. It returns a map
            // whose keys are the same three series keys used below.
            var outputData = IndicatorDataParser.ParseToDMI(this._bindingIndicator.SourceDataDict.Values.ToList(), this.Period);

            // Each list starts with fakeDataCount placeholders, followed by the parsed values. For
            // example, 5 placeholders plus 100 parsed points gives 105 entries before
            // GetPeriodData filters them.
            List<DataModel> plusDIList = this.CreateFakeDatas<DataModel>(fakeDataCount);
            List<DataModel> minusDIList = this.CreateFakeDatas<DataModel>(fakeDataCount);
            List<DataModel> adxList = this.CreateFakeDatas<DataModel>(fakeDataCount);

            plusDIList.AddRange(outputData[this._plusDIString]);
            minusDIList.AddRange(outputData[this._minusDIString]);
            adxList.AddRange(outputData[this._adxString]);

            // The key check and type test keep the data series untouched unless
            // InitializeRenderable registered an XyDataSeries under that key.
            if (this.SeriesNameToDataSeriesDict.ContainsKey(this._plusDIString))
                if (this.SeriesNameToDataSeriesDict[this._plusDIString] as XyDataSeries<DateTime, double> is XyDataSeries<DateTime, double> plusDISeries)
                {
                    plusDIList = this.GetPeriodData(plusDIList);
                    {
                        // SuspendUpdates batches Clear and Append, so the chart redraws once with
                        // the full list and never shows an empty series in between.
                        using (plusDISeries.SuspendUpdates())
                        {
                            plusDISeries.Clear();
                            plusDISeries.Append(plusDIList.Select(i => i.TradingTime), plusDIList.Select(i => i.Value));
                        }

                        // The annotation's horizontal line is moved to the newest value of the
                        // filtered list.
                        this.SeriesNameToAnnotationDict[this._plusDIString].Y1 = plusDIList.Last().Value;
                    }
                }

            if (this.SeriesNameToDataSeriesDict.ContainsKey(this._minusDIString))
                if (this.SeriesNameToDataSeriesDict[this._minusDIString] as XyDataSeries<DateTime, double> is XyDataSeries<DateTime, double> minusDISeries)
                {
                    minusDIList = this.GetPeriodData(minusDIList);
                    {
                        using (minusDISeries.SuspendUpdates())
                        {
                            minusDISeries.Clear();
                            minusDISeries.Append(minusDIList.Select(i => i.TradingTime), minusDIList.Select(i => i.Value));
                        }

                        this.SeriesNameToAnnotationDict[this._minusDIString].Y1 = minusDIList.Last().Value;
                    }
                }


            if (this.SeriesNameToDataSeriesDict.ContainsKey(this._adxString))
                if (this.SeriesNameToDataSeriesDict[this._adxString] as XyDataSeries<DateTime, double> is XyDataSeries<DateTime, double> adxSeries)
                {
                    adxList = this.GetPeriodData(adxList);
                    {
                        using (adxSeries.SuspendUpdates())
                        {
                            adxSeries.Clear();
                            adxSeries.Append(adxList.Select(i => i.TradingTime), adxList.Select(i => i.Value));
                        }

                        this.SeriesNameToAnnotationDict[this._adxString].Y1 = adxList.Last().Value;
                    }
                }
        }

        /// <summary>
        /// Serializes visibility, the three colors, thickness and period into one string through
        /// SettingDictToString. The period comes from the Period property, not the setting model. A
        /// missing setting model stores null for its entry. Any exception is logged, and the method
        /// returns an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var settingDict = new Dictionary<string, string>();
                settingDict["IsVisible"] = this.IsVisible.ToString();
                settingDict["plusDIColor"] = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._plusDIString, "color")?.SettingColor.ToString();
                settingDict["minusDIColor"] = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._minusDIString, "color")?.SettingColor.ToString();
                settingDict["adxColor"] = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._adxString, "color")?.SettingColor.ToString();
                settingDict["thickness"] = this.StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();
                settingDict["period"] = this.Period.ToString();

                return this.SettingDictToString(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return String.Empty;
        }

        /// <summary>
        /// Restores a string made by GetSettingString. It parses the values, writes them into
        /// whichever setting models exist, reapplies visibility, strokes, thickness and
        /// annotations, then always recomputes the data. Any exception, such as bool.Parse given a
        /// non-boolean value, is logged and skips the remaining steps.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var settingDict = this.SettingStringToDict(setting);

                this.IsVisible = bool.Parse(settingDict["IsVisible"]);

                Color plusDIColor = GlobalFunction.GetStringColor(settingDict["plusDIColor"]);
                Color minusDIColor = GlobalFunction.GetStringColor(settingDict["minusDIColor"]);
                Color adxColor = GlobalFunction.GetStringColor(settingDict["adxColor"]);

                // A failed TryParse leaves 0, and the zero checks below turn that into the
                // default. For example, "abc" becomes 0, so thickness becomes 2 and period becomes
                // 3.
                int.TryParse(settingDict["thickness"], out int thickness);
                int.TryParse(settingDict["period"], out int period);

                if (thickness == 0) thickness = this.DefaultThickness;
                if (period == 0) period = this.DefaultPeriod;

                var plusDISetting = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._plusDIString, "color");
                var minusDISetting = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._minusDIString, "color");
                var adxSetting = this.StyleSettingManager.GetSettingModel<ColorSettingModel>(this._adxString, "color");
                var thicknessSetting = this.StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                var periodSetting = this.ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");

                if (plusDISetting != null) plusDISetting.SettingColor = plusDIColor;
                if (minusDISetting != null) minusDISetting.SettingColor = minusDIColor;
                if (adxSetting != null) adxSetting.SettingColor = adxColor;
                if (thicknessSetting != null) thicknessSetting.Value = thickness;
                if (periodSetting != null) periodSetting.Value = period;

                // The visibility change is applied right after IsVisible and the setting models
                // are updated, before the lines are restyled.
                this.OnVisibleChanged();

                this._plusDILineRenderableSeriesViewModel.Stroke = plusDIColor;
                this._plusDILineRenderableSeriesViewModel.StrokeThickness = thickness;

                this._minusDILineRenderableSeriesViewModel.Stroke = minusDIColor;
                this._minusDILineRenderableSeriesViewModel.StrokeThickness = thickness;

                this._adxLineRenderableSeriesViewModel.Stroke = adxColor;
                this._adxLineRenderableSeriesViewModel.StrokeThickness = thickness;

                // Same UI-thread update as in OnEditSetting. Each annotation's stroke and text
                // color follow the restored line colors.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (this.SeriesNameToAnnotationDict[this._plusDIString] as HorizontalLineAnnotationViewModel).Stroke = plusDIColor;
                    (this.SeriesNameToAnnotationDict[this._minusDIString] as HorizontalLineAnnotationViewModel).Stroke = minusDIColor;
                    (this.SeriesNameToAnnotationDict[this._adxString] as HorizontalLineAnnotationViewModel).Stroke = adxColor;

                    (this.SeriesNameToAnnotationDict[this._plusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(plusDIColor));
                    (this.SeriesNameToAnnotationDict[this._minusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(minusDIColor));
                    (this.SeriesNameToAnnotationDict[this._adxString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(adxColor));
                });

                // The series are recomputed for the restored period.
                this.Period = period;

                this.SubTitle = $"{this.Period}";
                // Unlike OnEditSetting, this recomputes whether or not the period changed, using
                // the same placeholder rule as the constructor.
                this.UpdateData(this.PeriodType == PeriodType.OneDay ? 0 : this._bindingIndicator.FakeDataCount);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion
    }
}
