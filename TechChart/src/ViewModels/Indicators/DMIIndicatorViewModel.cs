/*
 * Computes and draws a three-line DMI indicator (+DI, -DI and ADX) from the bound price
 * indicator's data, with a horizontal annotation marking each line's latest value. The constructor
 * builds the series, then the annotations, then the setting managers, and finally calls
 * UpdateData, which asks IndicatorDataParser for all three lines and reloads every series. The
 * three style strings serve as series names, setting-row keys, annotation keys and parser-result
 * keys, so they tie the parts together. Style and period changes arrive through the settings
 * dialog or a saved setting string, and both paths repaint the lines and annotations.
 */
namespace TechChart.ViewModels.Indicators
{
    using Enums;
    using Puzzle.Predefine.Command;
    using SciChart.Charting.Model.ChartSeries;
    using SciChart.Charting.Model.DataSeries;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using TechChart.Annotations;
    using TechChart.Managers;
    using TechChart.Models;
    using TechChart.Utilities;
    using TechChart.ViewModels;
    using TechChart.Views;

    internal class DMIIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// These three strings are used as lookup keys in four places: SeriesNameToDataSeriesDict,
        /// SeriesNameToAnnotationDict, the style setting rows, and the dictionary returned by
        /// ParseToDMI. Changing one value here changes all of them together. The parser must
        /// produce entries under the same strings, or UpdateData throws on lookup.
        /// </summary>
        private readonly string _plusDIString = GlobalDefine.STYLE_DMI_PLUSDI;
        private readonly string _minusDIString = GlobalDefine.STYLE_DMI_MINUSDI;
        private readonly string _adxString = GlobalDefine.STYLE_DMI_ADX;
        /// <summary>
        /// The three line view models are created once in InitializeRenderable and later receive
        /// stroke and thickness changes. Each one's DataSeries is the same object stored under its
        /// name in SeriesNameToDataSeriesDict, so UpdateData refills what these lines draw.
        /// </summary>
        private LineRenderableSeriesViewModel _plusDILineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _minusDILineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _adxLineRenderableSeriesViewModel;

        /// <summary>
        /// SetDefaultStyle restores these values, and they are the starting colours for both the
        /// lines and the annotations.
        /// </summary>
        public Color DefaultADXLineColor { get; } = GlobalFunction.GetStringColor("#FFEF476F");
        public Color DefaultPlusDILineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultMinusDILineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");
        public int DefaultThickness { get; } = 2;
        /// <summary>
        /// SetDefaultParam restores this starting period, which is also the fallback when a saved
        /// setting string gives no usable period.
        /// </summary>
        public int DefaultPeriod { get; } = 3;
        /// <summary>
        /// This is the period that UpdateData passes to the parser. SubTitle is reassigned from it
        /// whenever it changes, so the title text shows the period in use.
        /// </summary>
        public int Period { get; set; }
        public override IndicatorType IndicatorType { get => IndicatorType.Dmi; }

        public DMIIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_DMI, periodType)
        {
            Period = DefaultPeriod;
            SubTitle = Period.ToString();

            // The order matters: UpdateData writes Y1 on the entries of SeriesNameToAnnotationDict
            // and fills the series in SeriesNameToDataSeriesDict, so both must exist before the
            // first data load.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();

            //Setting a default value of data
            UpdateData();
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("", false);
                // Clones are taken before the dialog opens because the dialog edits the live
                // managers. Cancelling puts the clones back so the dialog's edits are discarded.
                IndicatorSettingManager backupStyleSetting = StyleSettingManager.Clone();
                IndicatorSettingManager backupParamSetting = ParamSettingManager.Clone();
                IndicatorSettingView indicatorSettingView = OpenSettingWindow(ParamSettingManager, StyleSettingManager);

                if (indicatorSettingView.ShowDialog() == true)
                {
                    // On OK, the new values are read back from this object's own managers, the
                    // ones passed to OpenSettingWindow, not from the dialog's view model. The
                    // check only gates whether that view model exposes a style manager.
                    if ((indicatorSettingView.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        //Update series style
                        //Key:_plusDIString
                        Color plusDIColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_plusDIString, "color").SettingColor;
                        //Key:_minusDIString
                        Color minusDIColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_minusDIString, "color").SettingColor;
                        //Key:_adxString
                        Color adxColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_adxString, "color").SettingColor;
                        //Key:"thickness"
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;
                        // The period lives in the parameter manager, while colours and thickness
                        // live in the style manager. All five lookups rely on the row and column
                        // keys added in InitializeSettingManager.
                        int period = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;

                        // A single thickness value is shared by all three lines.
                        _plusDILineRenderableSeriesViewModel.Stroke = plusDIColor;
                        _plusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _minusDILineRenderableSeriesViewModel.Stroke = minusDIColor;
                        _minusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _adxLineRenderableSeriesViewModel.Stroke = adxColor;
                        _adxLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        #region Annotation
                        // Annotation properties are set through the application dispatcher, so
                        // these assignments run on the UI thread. Each annotation's foreground is
                        // derived from its line colour by GlobalFunction.CalculateForegroundColor.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            (SeriesNameToAnnotationDict[_plusDIString] as HorizontalLineAnnotationViewModel).Stroke = plusDIColor;
                            (SeriesNameToAnnotationDict[_minusDIString] as HorizontalLineAnnotationViewModel).Stroke = minusDIColor;
                            (SeriesNameToAnnotationDict[_adxString] as HorizontalLineAnnotationViewModel).Stroke = adxColor;

                            (SeriesNameToAnnotationDict[_plusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(plusDIColor));
                            (SeriesNameToAnnotationDict[_minusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(minusDIColor));
                            (SeriesNameToAnnotationDict[_adxString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(adxColor));
                        }));
                        #endregion

                        //refresh status if changed
                        if (Period != period)
                        {
                            // Data is recomputed only when the period actually changes. A
                            // style-only edit repaints the lines without reparsing the source
                            // data.
                            Period = period;
                            SubTitle = Period.ToString();
                            UpdateData();
                        }

                        WriteLog($"plusDIColor:{plusDIColor}, minusDIColor:{minusDIColor}, adxColor:{adxColor}, lineThickness:{lineThickness}, period:{period}", false, "OnEditSetting");
                    }
                }
                else
                {
                    // Restoring the clones replaces the manager instances rather than resetting
                    // their values. Anything still holding the old instances keeps the dialog's
                    // edits.
                    StyleSettingManager = backupStyleSetting;
                    ParamSettingManager = backupParamSetting;
                    WriteLog("cancel", false, "OnEditSetting");
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method is logged and swallowed. Changes applied before the
                // failure remain in effect.
                WriteLog($"{ex}", true, nameof(OnEditSetting));
            }
        }
        protected override void InitializeSettingManager()
        {
            try
            {
                #region StyleSetting
                // Style rows are keyed by the same strings as the series, and each row holds one
                // column. The "color", "thickness" and "period" column names must match the names
                // used in every GetSettingModel lookup in this class.
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow(_adxString, GlobalDefine.STYLE_DMI_ADX);
                StyleSettingManager.AddRow(_plusDIString, GlobalDefine.STYLE_DMI_PLUSDI);
                StyleSettingManager.AddRow(_minusDIString, GlobalDefine.STYLE_DMI_MINUSDI);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn(_plusDIString, new ColorSettingModel("color", "", DefaultPlusDILineColor));
                StyleSettingManager.AddColumn(_minusDIString, new ColorSettingModel("color", "", DefaultMinusDILineColor));
                StyleSettingManager.AddColumn(_adxString, new ColorSettingModel("color", "", DefaultADXLineColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                // The reset commands only write default values into the setting models. The chart
                // changes once OnEditSetting applies them after OK.
                StyleSettingManager.ResetCommand = new RelayCommand(new Action(SetDefaultStyle));
                #endregion

                #region ParamSetting
                // A separate manager holds the single period parameter, so the dialog can present
                // and back up parameters independently of style.
                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.ResetCommand = new RelayCommand(new Action(SetDefaultParam));
                #endregion

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(InitializeSettingManager));
            }
        }
        protected override void InitializeRenderable()
        {
            try
            {
                //Line
                _plusDILineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _minusDILineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _adxLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                // Each line gets its own DateTime/double data series, named with its style string
                // so UpdateData can find it by key.
                var plusDIDataSeries = new XyDataSeries<DateTime, double>();
                var minusDIDataSeries = new XyDataSeries<DateTime, double>();
                var adxDataSeries = new XyDataSeries<DateTime, double>();
                plusDIDataSeries.SeriesName = _plusDIString;
                minusDIDataSeries.SeriesName = _minusDIString;
                adxDataSeries.SeriesName = _adxString;
                // Dictionary.Add throws on a duplicate key, so this method must run only once per
                // instance. A second call is logged by the catch and leaves the earlier series in
                // place.
                SeriesNameToDataSeriesDict.Add(plusDIDataSeries.SeriesName, plusDIDataSeries);
                SeriesNameToDataSeriesDict.Add(minusDIDataSeries.SeriesName, minusDIDataSeries);
                SeriesNameToDataSeriesDict.Add(adxDataSeries.SeriesName, adxDataSeries);

                _plusDILineRenderableSeriesViewModel.DataSeries = plusDIDataSeries;
                _plusDILineRenderableSeriesViewModel.Stroke = DefaultPlusDILineColor;
                _plusDILineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _minusDILineRenderableSeriesViewModel.DataSeries = minusDIDataSeries;
                _minusDILineRenderableSeriesViewModel.Stroke = DefaultMinusDILineColor;
                _minusDILineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _adxLineRenderableSeriesViewModel.DataSeries = adxDataSeries;
                _adxLineRenderableSeriesViewModel.Stroke = DefaultADXLineColor;
                _adxLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                // Adding to RenderableSeriesViewModels hands the three lines to the chart, in the
                // order +DI, -DI, ADX.
                RenderableSeriesViewModels.Add(_plusDILineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_minusDILineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_adxLineRenderableSeriesViewModel);

                _plusDILineRenderableSeriesViewModel.IsSelected = true;
                _minusDILineRenderableSeriesViewModel.IsSelected = true;
                _adxLineRenderableSeriesViewModel.IsSelected = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(InitializeRenderable));
            }
        }
        protected override void InitializeAnnotation()
        {
            try
            {
                // Each annotation starts with its line's default colour and formats its label with
                // ValueFormat, matching the values shown by UpdateSeriesInfo.
                MyHorizontalLineAnnotation plusDIAnnotation = new MyHorizontalLineAnnotation(DefaultPlusDILineColor, ValueFormat);
                MyHorizontalLineAnnotation minusDIAnnotation = new MyHorizontalLineAnnotation(DefaultMinusDILineColor, ValueFormat);
                MyHorizontalLineAnnotation adxAnnotation = new MyHorizontalLineAnnotation(DefaultADXLineColor, ValueFormat);

                // The indexer assignment replaces any existing entry instead of throwing, unlike
                // the Add calls used for the data series.
                SeriesNameToAnnotationDict[_plusDIString] = plusDIAnnotation;
                SeriesNameToAnnotationDict[_minusDIString] = minusDIAnnotation;
                SeriesNameToAnnotationDict[_adxString] = adxAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(InitializeAnnotation));
            }
        }
        public override void UpdateSeriesInfo(int index)
        {
            //avoid getting index=-1
            if (index < BindingIndicator.CurrentFakeDataCache.Count)
            {
                // Any index below the fake-data cache count is raised to that count. With a cache
                // of 5 and a series of 20 points, index 2 becomes 5, and index 25 is then lowered
                // to 19. An empty series gives -1, which the range check below skips.
                index = BindingIndicator.CurrentFakeDataCache.Count;
            }
            if (index >= _plusDILineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _plusDILineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            //INFO:Prevent index from overflowing, so this is an initial value
            if (SeriesInfos.Count < 3)
            {
                // Fewer than three entries means the info list has not yet been built for this
                // indicator, so it is cleared and rebuilt in the fixed order +DI, -DI, ADX. Once
                // three exist, later calls only refresh their values and colours.
                SeriesInfos.Clear();

                SeriesInfoModel plusDISeriesInfoModel = new SeriesInfoModel(_plusDIString);
                // The lookups further down use the style strings as keys, so each model's Alias is
                // expected to equal the name passed to its constructor.
                AliasToSeriesInfoDict[plusDISeriesInfoModel.Alias] = plusDISeriesInfoModel;
                SeriesInfos.Add(plusDISeriesInfoModel);

                SeriesInfoModel minusDISeriesInfoModel = new SeriesInfoModel(_minusDIString);
                AliasToSeriesInfoDict[minusDISeriesInfoModel.Alias] = minusDISeriesInfoModel;
                SeriesInfos.Add(minusDISeriesInfoModel);

                SeriesInfoModel adxSeriesInfoModel = new SeriesInfoModel(_adxString);
                AliasToSeriesInfoDict[adxSeriesInfoModel.Alias] = adxSeriesInfoModel;
                SeriesInfos.Add(adxSeriesInfoModel);
            }

            // The index is checked only against the +DI series. The other two series are indexed
            // the same way, which relies on all three having equal length, as UpdateData produces
            // them.
            if (index >= 0 && index < _plusDILineRenderableSeriesViewModel.DataSeries.Count)
            {
                var plusDISeries = _plusDILineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                if (plusDISeries != null)
                {
                    var minusDISeries = _minusDILineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                    if (minusDISeries != null)
                    {
                        var adxSeries = _adxLineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                        if (adxSeries != null)
                        {
                            AliasToSeriesInfoDict[_plusDIString].Value = plusDISeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_minusDIString].Value = minusDISeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_adxString].Value = adxSeries.YValues[index].ToString(ValueFormat);

                            // Value colours are taken from the current line strokes, so they
                            // follow any style change the next time this method runs.
                            AliasToSeriesInfoDict[_plusDIString].ValueColor = new SolidColorBrush(_plusDILineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_minusDIString].ValueColor = new SolidColorBrush(_minusDILineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_adxString].ValueColor = new SolidColorBrush(_adxLineRenderableSeriesViewModel.Stroke.Value);
                        }
                    }
                }
            }
        }

        #region public Function
        /// <summary>
        /// Only the setting models are reset here. The lines and annotations keep their colours
        /// until the dialog's OK path applies them.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog();
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_plusDIString, "color").SettingColor = DefaultPlusDILineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_minusDIString, "color").SettingColor = DefaultMinusDILineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_adxString, "color").SettingColor = DefaultADXLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }
        public override void SetDefaultParam()
        {
            WriteLog();
            ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = DefaultPeriod;
        }
        protected override void UpdateData()
        {
            // With no source data, the series are handed to ResetData and nothing is parsed, so
            // the annotations keep whatever Y1 they last had.
            if (BindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }
            // The parser receives the bound indicator's source values as a list together with the
            // current period. It returns a dictionary whose entries are read by the three
            // style-string keys.
            var dataDict = IndicatorDataParser.ParseToDMI(BindingIndicator.SourceDataDict.Values.ToList(), Period);

            List<DataModel> plusDIList = new List<DataModel>();
            List<DataModel> minusDIList = new List<DataModel>();
            List<DataModel> adxDataList = new List<DataModel>();
            // Every list starts with the same entries from CurrentFakeDataCache, followed by the
            // parsed values. This keeps the three lines aligned with one another and with the
            // bound indicator's leading cache entries, which UpdateSeriesInfo skips over.
            plusDIList.AddRange(BindingIndicator.CurrentFakeDataCache);
            minusDIList.AddRange(BindingIndicator.CurrentFakeDataCache);
            adxDataList.AddRange(BindingIndicator.CurrentFakeDataCache);
            plusDIList.AddRange(dataDict[_plusDIString]);
            minusDIList.AddRange(dataDict[_minusDIString]);
            adxDataList.AddRange(dataDict[_adxString]);

            string key = _plusDIString;
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                var series = SeriesNameToDataSeriesDict[key] as XyDataSeries<DateTime, double>;
                if (series != null)
                {
                    // GetPeriodData reshapes the combined list before it is drawn. The result, not
                    // the raw list, is what the series and annotation receive.
                    plusDIList = GetPeriodData(plusDIList);

                    // Suspending updates around Clear and Append lets the chart see one
                    // replacement instead of an empty series followed by a refill.
                    using (series.SuspendUpdates())
                    {
                        series.Clear();
                        series.Append(plusDIList.Select(i => i.TradingTime), plusDIList.Select(i => i.Value));
                    }

                    // The annotation is moved to the last plotted value, so the horizontal marker
                    // tracks the newest +DI reading.
                    SeriesNameToAnnotationDict[key].Y1 = plusDIList.Last().Value;
                }
            }

            key = _minusDIString;
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                var series = SeriesNameToDataSeriesDict[key] as XyDataSeries<DateTime, double>;
                if (series != null)
                {
                    // This step, like the +DI and ADX blocks, repeats the same clear, append and
                    // annotate sequence for its own key.
                    minusDIList = GetPeriodData(minusDIList);

                    using (series.SuspendUpdates())
                    {
                        series.Clear();
                        series.Append(minusDIList.Select(i => i.TradingTime), minusDIList.Select(i => i.Value));
                    }

                    SeriesNameToAnnotationDict[key].Y1 = minusDIList.Last().Value;
                }
            }

            key = _adxString;
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                var series = SeriesNameToDataSeriesDict[key] as XyDataSeries<DateTime, double>;
                if (series != null)
                {
                    adxDataList = GetPeriodData(adxDataList);

                    using (series.SuspendUpdates())
                    {
                        series.Clear();
                        series.Append(adxDataList.Select(i => i.TradingTime), adxDataList.Select(i => i.Value));
                    }

                    // After this, all three annotations sit at their line's most recent value.
                    SeriesNameToAnnotationDict[key].Y1 = adxDataList.Last().Value;
                }
            }
        }

        public override string GetSettingString()
        {
            try
            {
                Dictionary<string, string> settingDict = new Dictionary<string, string>();

                // The keys written here are the ones SetSettingString reads. A missing style model
                // yields a null entry through the null-conditional access.
                settingDict["IsVisible"] = IsVisible.ToString();

                settingDict["plusDIColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_plusDIString, "color")?.SettingColor.ToString();
                settingDict["minusDIColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_minusDIString, "color")?.SettingColor.ToString();
                settingDict["adxColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_adxString, "color")?.SettingColor.ToString();
                settingDict["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();
                // The period is taken from the property, which is the value last applied, rather
                // than from the parameter manager, which may hold an unapplied edit.
                settingDict["period"] = Period.ToString();

                return SettingDictToString(settingDict);

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(GetSettingString));
            }
            // An empty string is returned only when building the string throws.
            return "";
        }
        public override void SetSettingString(string setting)
        {
            try
            {
                // Entries are read by indexer, so a setting string that lacks any of the six keys
                // throws. Only the changes made before the failing read remain applied, and the
                // rest of the method is skipped.
                Dictionary<string, string> settingDict = SettingStringToDict(setting);

                IsVisible = bool.Parse(settingDict["IsVisible"]);

                Color plusDIColor = GlobalFunction.GetStringColor(settingDict["plusDIColor"]);
                Color minusDIColor = GlobalFunction.GetStringColor(settingDict["minusDIColor"]);
                Color adxColor = GlobalFunction.GetStringColor(settingDict["adxColor"]);

                // TryParse leaves 0 on failure, and 0 is then treated as unset. A thickness of
                // "abc" or "0" becomes the default 2, and an unreadable period becomes the default
                // 3. Negative values pass through unchanged.
                Int32.TryParse(settingDict["thickness"], out int lineThickness);
                Int32.TryParse(settingDict["period"], out int period);
                if (lineThickness == 0)
                {
                    lineThickness = DefaultThickness;
                }
                if (period == 0)
                {
                    period = DefaultPeriod;
                }

                var plusDIColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_plusDIString, "color");
                var minusDIColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_minusDIString, "color");
                var adxColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_adxString, "color");
                var thickSettingModel = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                var periodSettingModel = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");

                // Each setting model is updated only if it exists, so the dialog later opens with
                // the restored values.
                if (plusDIColorSettingModel != null)
                {
                    plusDIColorSettingModel.SettingColor = plusDIColor;
                }
                if (minusDIColorSettingModel != null)
                {
                    minusDIColorSettingModel.SettingColor = minusDIColor;
                }
                if (adxColorSettingModel != null)
                {
                    adxColorSettingModel.SettingColor = adxColor;
                }
                if (thickSettingModel != null)
                {
                    thickSettingModel.Value = lineThickness;
                }
                if (periodSettingModel != null)
                {
                    periodSettingModel.Value = period;
                }

                // Visibility is applied first, and then the lines and annotations take the
                // restored colours and the shared thickness directly, without waiting for the
                // dialog.
                OnVisibleChanged();
                _plusDILineRenderableSeriesViewModel.Stroke = plusDIColor;
                _plusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                _minusDILineRenderableSeriesViewModel.Stroke = minusDIColor;
                _minusDILineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                _adxLineRenderableSeriesViewModel.Stroke = adxColor;
                _adxLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                (SeriesNameToAnnotationDict[_plusDIString] as HorizontalLineAnnotationViewModel).Stroke = plusDIColor;
                (SeriesNameToAnnotationDict[_minusDIString] as HorizontalLineAnnotationViewModel).Stroke = minusDIColor;
                (SeriesNameToAnnotationDict[_adxString] as HorizontalLineAnnotationViewModel).Stroke = adxColor;

                (SeriesNameToAnnotationDict[_plusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(plusDIColor));
                (SeriesNameToAnnotationDict[_minusDIString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(minusDIColor));
                (SeriesNameToAnnotationDict[_adxString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(adxColor));

                // The series are recomputed for the restored period.
                Period = period;
                SubTitle = Period.ToString();
                // Unlike OnEditSetting, this recomputes unconditionally, even when the restored
                // period equals the current one.
                UpdateData();
            }
            catch (Exception ex)
            {
                // Errors are logged with the method name and not rethrown, so a bad setting string
                // leaves the indicator partly updated rather than failing its caller.
                WriteLog($"{ex}", true, nameof(SetSettingString));
            }
        }
        #endregion
    }
}
