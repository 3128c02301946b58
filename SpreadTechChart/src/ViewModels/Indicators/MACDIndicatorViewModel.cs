/*
 * Computes and plots a MACD sub-indicator from the source prices of a bound price indicator, as
 * three XyDataSeries (MACD line, signal line and histogram columns), each with a horizontal-line
 * annotation. The series, annotations and info rows are all found through base-class dictionaries
 * keyed by the three style strings. UpdateData takes a fast and a slow EMA of the prices and
 * subtracts them to get the MACD line, takes an EMA of that for the signal line, and subtracts the
 * two for the histogram, then writes each result into its series and annotation. Colours,
 * thickness and periods live in two IndicatorSettingManager instances, which OnEditSetting and
 * SetSettingString read back and apply to the renderables. The constructor has to create the
 * series and annotations before the first UpdateData, because UpdateData writes into both.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Providers;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Third sub-chart indicator driven by a PriceIndicatorViewModel; it only reads that
    /// indicator's SourceDataDict and FakeDataCount.
    /// </summary>
    internal class MACDIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// Periods that are actually applied; they change only when OnEditSetting sees a different
        /// value or when SetSettingString restores one, and each change is followed by UpdateData.
        /// </summary>
        public int FastPeriod { get; set; }

        public int SlowPeriod { get; set; }

        public int SignalPeriod { get; set; }

        /// <summary>
        /// Passed unchanged to every ParseToEMA call; it is fixed at 2 in the constructor and does
        /// not appear in either settings manager.
        /// </summary>
        public int Smooth { get; set; }

        public override IndicatorType IndicatorType => IndicatorType.MACD;

        #region Default Setting

        /// <summary>
        /// Up and down fills for the histogram's ColumnPaletteProvider; the up colour also tints
        /// the histogram annotation.
        /// </summary>
        public Color DefaultUpColor { get; } = GlobalFunction.GetStringColor("#FFEF5350");
        public Color DefaultDownColor { get; } = GlobalFunction.GetStringColor("#FF26A69A");
        public Color DefaultMACDLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultSignalLineColor { get; } = GlobalFunction.GetStringColor("#FF0094FF");
        /// <summary>
        /// One thickness is shared by both lines; the histogram columns have no thickness setting.
        /// </summary>
        public int DefaultThickness { get; } = 2;
        /// <summary>
        /// Used at construction, by SetDefaultParam, and as the fallback when a restored period
        /// parses to 0.
        /// </summary>
        public int DefaultFastPeriod { get; } = 12;
        public int DefaultSlowPeriod { get; } = 26;
        public int DefaultSignalPeriod { get; } = 9;

        #endregion

        #region Private Fields

        /// <summary>
        /// Cached copy of the provider assigned to the histogram, so UpdateSeriesInfo can colour
        /// the histogram value by sign; only SetPaletteProvider sets it.
        /// </summary>
        private ColumnPaletteProvider _paletteProvider;
        LineRenderableSeriesViewModel _MACDLineRenderableSeriesViewModel;
        LineRenderableSeriesViewModel _signalLineRenderableSeriesViewModel;
        ColumnRenderableSeriesViewModel _MACDColumnRenderableSeriesViewModel;

        /// <summary>
        /// Each string serves as the series name, the key in SeriesNameToDataSeriesDict,
        /// SeriesNameToAnnotationDict and AliasToSeriesInfoDict, and the row key in
        /// StyleSettingManager, so all of these must use the same value.
        /// </summary>
        readonly string _macdLineString = GlobalDefine.STYLE_MACD;
        readonly string _macdColumnString = GlobalDefine.STYLE_MACD_HISTOGRAM;
        readonly string _signalLineString = GlobalDefine.STYLE_MACD_SIGNAL;

        #endregion

        #region Contructor

        /// <summary>
        /// The initializers run in this order because UpdateData looks up the series and
        /// annotations they register.
        /// </summary>
        public MACDIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_MACD, periodType)
        {
            FastPeriod = DefaultFastPeriod;
            SlowPeriod = DefaultSlowPeriod;
            SignalPeriod = DefaultSignalPeriod;
            // Shown next to the title as the three periods separated by two spaces, e.g. "12  26
            // 9"; the same format is rebuilt whenever the periods change.
            SubTitle = $"{FastPeriod}  {SlowPeriod}  {SignalPeriod}";
            Smooth = 2;
            // Three fixed decimals plus up to two optional ones: 1.5 prints "1.500" and 0.1234567
            // prints "0.12346". It must be set before InitializeAnnotation, which passes it to the
            // annotations.
            ValueFormat = "0.000##";

            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            // A OneDay period pads with zero fake points; other periods use the bound indicator's
            // FakeDataCount. The same expression is used after every period change.
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        #endregion

        #region Override Function

        /// <summary>
        /// Shows the settings dialog over the two live managers, so the values read after OK come
        /// from those same managers. A copy of each is taken first so that Cancel can put the
        /// earlier settings back.
        /// </summary>
        protected override void OnEditSetting()
        {
            Color macdLineColor;
            Color signalLineColor;

            try
            {
                WriteLog($"", false);

                //从内置的两套存储设置的字典，复制一套并备份内置的设定
                var preSettingStyle = StyleSettingManager.Clone();
                var preSettingParam = ParamSettingManager.Clone();

                var view = OpenSettingWindow(true, true, ParamSettingManager, StyleSettingManager);

                var result = view.ShowDialog();

                if (result == true)
                {
                    // OK only has an effect when the dialog's DataContext is an
                    // IndicatorSettingViewModel with a style manager; otherwise nothing is applied
                    // and the managers keep whatever the dialog wrote.
                    if ((view.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        var upColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor").SettingColor;
                        var downColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor").SettingColor;

                        macdLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color").SettingColor;
                        signalLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color").SettingColor;

                        var lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;

                        _MACDLineRenderableSeriesViewModel.Stroke = macdLineColor;
                        _MACDLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        _signalLineRenderableSeriesViewModel.Stroke = signalLineColor;
                        _signalLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        // A new provider is built over the histogram's existing data series each
                        // time, and SetPaletteProvider also refreshes the cached _paletteProvider.
                        SetPaletteProvider(new ColumnPaletteProvider(_MACDColumnRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>, upColor, downColor, new SolidColorBrush(upColor), new SolidColorBrush(downColor)));

                        var fastPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period").Value;
                        var slowPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period").Value;
                        var signalPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period").Value;

                        // The annotation colours are changed on the UI thread. Only the MACD and
                        // signal annotations are recoloured; the label text colour is derived from
                        // each line colour.
                        Application.Current.Dispatcher.Invoke(() => {
                            (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Stroke = macdLineColor;
                            (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Stroke = signalLineColor;

                            (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(macdLineColor));
                            (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(signalLineColor));
                        });

                        // Data is recomputed only when a period actually changed, so an edit that
                        // only changes colours or thickness leaves the plotted points as they are.
                        if (FastPeriod != fastPeriod || SlowPeriod != slowPeriod || SignalPeriod != signalPeriod)
                        {
                            FastPeriod = fastPeriod;
                            SlowPeriod = slowPeriod;
                            SignalPeriod = signalPeriod;
                            SubTitle = $"{FastPeriod}  {SlowPeriod}  {SignalPeriod}";

                            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
                        }

                        WriteLog($"upColor:{upColor}, downColor:{downColor}, macdLineColor:{macdLineColor}, signalLineColor:{signalLineColor}, " +
                            $"lineThickness:{lineThickness}, fastPeriod:{fastPeriod}, slowPeriod:{slowPeriod}, signalPeriod:{signalPeriod}", false);
                    }
                }
                //如果取消设定，则恢复为原本设定
                else
                {
                    //将设定还原成备份的设定
                    StyleSettingManager = preSettingStyle;
                    // Replaces the managers the dialog edited with the copies taken before it
                    // opened, so the dialog's changes are discarded.
                    ParamSettingManager = preSettingParam;

                    WriteLog($"cancel", false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure partway through leaves any
                // earlier steps applied.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds the style and parameter tables that the dialog shows. The row keys and column
        /// names here are the exact pairs that every GetSettingModel call in this class asks for,
        /// so a rename must be made in all of them.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                #region Style

                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow(_macdColumnString, GlobalDefine.STYLE_MACD_HISTOGRAM);
                StyleSettingManager.AddRow(_macdLineString, GlobalDefine.STYLE_MACD);
                StyleSettingManager.AddRow(_signalLineString, GlobalDefine.STYLE_MACD_SIGNAL);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn(_macdColumnString, new ColorSettingModel("downcolor", "", DefaultDownColor));
                StyleSettingManager.AddColumn(_macdColumnString, new ColorSettingModel("upcolor", "", DefaultUpColor));
                StyleSettingManager.AddColumn(_macdLineString, new ColorSettingModel("color", "", DefaultMACDLineColor));
                StyleSettingManager.AddColumn(_signalLineString, new ColorSettingModel("color", "", DefaultSignalLineColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                // The dialog's reset button writes the default colours and thickness back into
                // this manager through SetDefaultStyle.
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                #endregion

                #region Param

                // Each period row has a single "period" column holding an integer, starting at the
                // defaults.
                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("fastperiod", GlobalDefine.PARAM_FAST_LENGTH);
                ParamSettingManager.AddRow("slowperiod", GlobalDefine.PARAM_SLOW_LENGTH);
                ParamSettingManager.AddRow("signalperiod", GlobalDefine.PARAM_SIGNAL_PERIOD);
                ParamSettingManager.AddColumn("fastperiod", new ValueSettingModel("period", "", DefaultFastPeriod));
                ParamSettingManager.AddColumn("slowperiod", new ValueSettingModel("period", "", DefaultSlowPeriod));
                ParamSettingManager.AddColumn("signalperiod", new ValueSettingModel("period", "", DefaultSignalPeriod));
                // The reset button for parameters writes the default periods back through
                // SetDefaultParam.
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);

                #endregion
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Creates one renderable and one empty XyDataSeries&lt;DateTime, double&gt; for each
        /// output and names each series after its style string, so UpdateData can find it again
        /// through SeriesNameToDataSeriesDict.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _MACDLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _signalLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _MACDColumnRenderableSeriesViewModel = new ColumnRenderableSeriesViewModel();

                var macdLineSeries = new XyDataSeries<DateTime, double>();
                var macdHistogramSeries = new XyDataSeries<DateTime, double>();
                var signalLineSeries = new XyDataSeries<DateTime, double>();

                macdLineSeries.SeriesName = _macdLineString;
                signalLineSeries.SeriesName = _signalLineString;
                macdHistogramSeries.SeriesName = _macdColumnString;

                SeriesNameToDataSeriesDict[macdLineSeries.SeriesName] = macdLineSeries;
                SeriesNameToDataSeriesDict[signalLineSeries.SeriesName] = signalLineSeries;
                SeriesNameToDataSeriesDict[macdHistogramSeries.SeriesName] = macdHistogramSeries;

                _MACDLineRenderableSeriesViewModel.DataSeries = macdLineSeries;
                _MACDLineRenderableSeriesViewModel.Stroke = DefaultMACDLineColor;
                _MACDLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _signalLineRenderableSeriesViewModel.DataSeries = signalLineSeries;
                _signalLineRenderableSeriesViewModel.Stroke = DefaultSignalLineColor;
                _signalLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _MACDColumnRenderableSeriesViewModel.DataSeries = macdHistogramSeries;

                // Adding the renderables to this collection is what puts them on the chart; the
                // histogram is added last.
                RenderableSeriesViewModels.Add(_MACDLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_signalLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_MACDColumnRenderableSeriesViewModel);

                // Only the two lines are marked selected; the histogram column series is not.
                _MACDLineRenderableSeriesViewModel.IsSelected = true;
                _signalLineRenderableSeriesViewModel.IsSelected = true;

                // Starts the histogram with the default up and down colours until the settings
                // replace them.
                SetPaletteProvider(new ColumnPaletteProvider(macdHistogramSeries, DefaultUpColor, DefaultDownColor, new SolidColorBrush(DefaultUpColor), new SolidColorBrush(DefaultDownColor)));
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// One horizontal-line annotation per output, keyed by the same strings as the series;
        /// UpdateData later moves each one to its series' last value.
        /// </summary>
        protected override void InitializeAnnotation()
        {
            try
            {
                var macdLineAnnotation = new MyHorizontalLineAnnotation(DefaultMACDLineColor, ValueFormat);
                var signalLineAnnotation = new MyHorizontalLineAnnotation(DefaultSignalLineColor, ValueFormat);
                var histogramAnnotation = new MyHorizontalLineAnnotation(DefaultUpColor, ValueFormat);

                SeriesNameToAnnotationDict[_macdLineString] = macdLineAnnotation;
                SeriesNameToAnnotationDict[_signalLineString] = signalLineAnnotation;
                SeriesNameToAnnotationDict[_macdColumnString] = histogramAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Fills the info rows for the data point at a cursor index.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            // Clamps the index against the MACD line's point count: with 100 points, 150 becomes
            // 99 and -3 becomes 0. With no points it becomes -1, and the range check below then
            // skips every value.
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _MACDLineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _MACDLineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // Rebuilds the rows when there are fewer than three, in the order histogram, MACD
            // line, signal line, and registers each row by alias for the lookups below.
            if (SeriesInfos.Count < 3)
            {
                SeriesInfos.Clear();

                var histogramInfo = new SeriesInfoModel(_macdColumnString);
                SeriesInfos.Add(histogramInfo);
                AliasToSeriesInfoDict[histogramInfo.Alias] = histogramInfo;

                var macdLineInfo = new SeriesInfoModel(_macdLineString);
                SeriesInfos.Add(macdLineInfo);
                AliasToSeriesInfoDict[macdLineInfo.Alias] = macdLineInfo;

                var signalLineInfo = new SeriesInfoModel(_signalLineString);
                SeriesInfos.Add(signalLineInfo);
                AliasToSeriesInfoDict[signalLineInfo.Alias] = signalLineInfo;
            }

            if (index >= 0 && index < _MACDLineRenderableSeriesViewModel.DataSeries.Count)
            {
                // Stops without updating anything if any renderable does not hold the
                // DateTime/double series type created in InitializeRenderable.
                if (!(_MACDLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> macdLineDataSeries)) return;
                if (!(_signalLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> signalLineDataSeries)) return;
                if (!(_MACDColumnRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> macdDataSeries)) return;

                // The index clamped against the MACD line is used to read all three series.
                AliasToSeriesInfoDict[_macdLineString].Value = macdLineDataSeries.YValues[index].ToString(ValueFormat);
                AliasToSeriesInfoDict[_macdColumnString].Value = macdDataSeries.YValues[index].ToString(ValueFormat);
                AliasToSeriesInfoDict[_signalLineString].Value = signalLineDataSeries.YValues[index].ToString(ValueFormat);
                // The line rows take the current stroke colours, so they follow any colour the
                // settings applied.
                AliasToSeriesInfoDict[_macdLineString].ValueColor = new SolidColorBrush(_MACDLineRenderableSeriesViewModel.Stroke.Value);
                AliasToSeriesInfoDict[_signalLineString].ValueColor = new SolidColorBrush(_signalLineRenderableSeriesViewModel.Stroke.Value);

                if (_paletteProvider != null)
                {
                    // Colours the histogram row by sign: zero or above uses UpFill, so 0.0 counts
                    // as up, and -0.002 uses DownFill. Without a provider the row keeps its
                    // previous colour.
                    AliasToSeriesInfoDict[_macdColumnString].ValueColor = macdDataSeries.YValues[index] >= 0 ? _paletteProvider.UpFill : _paletteProvider.DownFill;
                }
            }
        }

        /// <summary>
        /// Only resets the setting models that the dialog shows; the renderables change only when
        /// OnEditSetting applies the values after OK.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog($"", false);

            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor").SettingColor = DefaultUpColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor").SettingColor = DefaultDownColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color").SettingColor = DefaultMACDLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color").SettingColor = DefaultSignalLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary>
        /// Like SetDefaultStyle, this changes only the dialog's values. FastPeriod, SlowPeriod and
        /// SignalPeriod stay as they are until OnEditSetting compares and applies them.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog($"", false);

            ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period").Value = DefaultFastPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period").Value = DefaultSlowPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period").Value = DefaultSignalPeriod;
        }

        /// <summary>
        /// Recomputes all three outputs from the bound indicator's prices and replaces the contents
        /// of each series.
        /// </summary>
        protected override void UpdateData(int fakeDataCount)
        {
            // A fake count of -1 or an empty source clears the data through ResetData instead of
            // computing anything.
            if (fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }

            var priceList = _bindingIndicator.SourceDataDict.Values.ToList();
            // Both EMAs are taken over the same price list and with the same Smooth value, so when
            // their lengths match, index i of each refers to the same bar.
            var fast = IndicatorDataParser.ParseToEMA(priceList, FastPeriod, Smooth);
            var slow = IndicatorDataParser.ParseToEMA(priceList, SlowPeriod, Smooth);

            List<DataModel> macdData = new List<DataModel>();
            List<DataModel> macdDataBar = new List<DataModel>();

            // The MACD value is fast minus slow at each index, e.g. 10.5 - 10.2 = 0.3. If the two
            // lengths differ, macdData stays empty and no MACD is produced.
            if (fast.Count == slow.Count)
            {
                for (int i = 0; i < fast.Count; i++)
                {
                    macdData.Add(new DataModel() { TradingTime = fast[i].TradingTime, Value = fast[i].Value - slow[i].Value });
                }
            }

            // The signal list starts with fakeDataCount fake points, and the EMA of the MACD
            // values is appended after them.
            var signal = CreateFakeDatas<DataModel>(fakeDataCount);
            // The signal EMA is computed before the fake padding is added to macdData on the next
            // line, so fake points never enter the EMA input.
            var fakeSignal = IndicatorDataParser.ParseToEMA(macdData, SignalPeriod, Smooth);

            // Pads the MACD list with the same number of fake points as the signal list, so the
            // two line up index by index.
            macdData.InsertRange(0, CreateFakeDatas<DataModel>(fakeDataCount));
            signal.AddRange(fakeSignal);
            // The histogram is MACD minus signal at each index, e.g. 0.3 - 0.25 = 0.05. It is
            // built only when the padded lengths match; otherwise it stays empty.
            if (signal.Count == macdData.Count)
            {
                for (int j = 0; j < macdData.Count; j++)
                {
                    macdDataBar.Add(new DataModel() { TradingTime = macdData[j].TradingTime, Value = macdData[j].Value - signal[j].Value });
                }
            }

            var macdLineStr = _macdLineString;
            //更新Series
            if (SeriesNameToDataSeriesDict.ContainsKey(macdLineStr))
            {
                // A registered entry of the wrong type makes the method return here, which also
                // skips the histogram and signal updates below.
                if (!(SeriesNameToDataSeriesDict[macdLineStr] is XyDataSeries<DateTime, double> macdDataSeries))
                    return;

                // Each list passes through GetPeriodData just before it is plotted; the histogram
                // had already been computed from macdData before this call.
                macdData = GetPeriodData(macdData);
                // SuspendUpdates groups the clear and the append into one change, so the chart
                // redraws once instead of showing an empty series in between.
                using (macdDataSeries.SuspendUpdates())
                {
                    macdDataSeries.Clear();
                    macdDataSeries.Append(macdData.Select(i => i.TradingTime), macdData.Select(i => i.Value));
                }

                //更新标签
                SeriesNameToAnnotationDict[macdLineStr].Y1 = macdData.Last().Value;
            }

            var macdColumnStr = _macdColumnString;
            //更新Series
            if (SeriesNameToDataSeriesDict.ContainsKey(macdColumnStr))
            {
                // A histogram entry of the wrong type returns here and skips the signal update.
                if (!(SeriesNameToDataSeriesDict[macdColumnStr] is XyDataSeries<DateTime, double> histogramSeries))
                    return;

                // The histogram gets its own GetPeriodData pass, independent of the MACD line's.
                macdDataBar = GetPeriodData(macdDataBar);
                using (histogramSeries.SuspendUpdates())
                {
                    histogramSeries.Clear();
                    histogramSeries.Append(macdDataBar.Select(i => i.TradingTime), macdDataBar.Select(i => i.Value));
                }

                //更新标签

                SeriesNameToAnnotationDict[macdColumnStr].Y1 = macdDataBar.Last().Value;
            }

            var signalStr = _signalLineString;
            //更新Series
            if (SeriesNameToDataSeriesDict.ContainsKey(signalStr))
            {
                // A signal entry of the wrong type ends the method here.
                if (!(SeriesNameToDataSeriesDict[signalStr] is XyDataSeries<DateTime, double> signalSeries))
                    return;

                // The signal list, fake padding included, also goes through GetPeriodData before
                // plotting.
                signal = GetPeriodData(signal);
                using (signalSeries.SuspendUpdates())
                {
                    signalSeries.Clear();
                    signalSeries.Append(signal.Select(i => i.TradingTime), signal.Select(i => i.Value));
                }

                //更新标签
                SeriesNameToAnnotationDict[signalStr].Y1 = signal.Last().Value;
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Sets the histogram's palette and keeps a reference so UpdateSeriesInfo can use the same
        /// up and down fills.
        /// </summary>
        public void SetPaletteProvider(ColumnPaletteProvider paletteProvider)
        {
            WriteLog($"", false);

            _MACDColumnRenderableSeriesViewModel.PaletteProvider = paletteProvider;
            _paletteProvider = paletteProvider;
        }

        /// <summary>
        /// Saves visibility, colours, thickness and periods as a string. The periods come from the
        /// applied properties rather than the param manager, so unapplied dialog edits are not
        /// saved. A missing setting model stores null for that key, and "" is returned if an
        /// exception is thrown.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var settingDict = new Dictionary<string, string>();
                settingDict["IsVisible"] = IsVisible.ToString();

                settingDict["upColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor")?.SettingColor.ToString();
                settingDict["downColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor")?.SettingColor.ToString();
                settingDict["macdLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color")?.SettingColor.ToString();
                settingDict["signalLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color")?.SettingColor.ToString();
                settingDict["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();

                settingDict["fastPeriod"] = FastPeriod.ToString();
                settingDict["slowPeriod"] = SlowPeriod.ToString();
                settingDict["signalPeriod"] = SignalPeriod.ToString();

                return SettingDictToString(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "";
        }

        /// <summary>
        /// Restores a saved string. A missing key or an invalid IsVisible value throws, which is
        /// logged and stops the restore at that point, leaving earlier assignments in place.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            Color macdLineColor;
            Color signalLineColor;
            try
            {
                var settingDict = SettingStringToDict(setting);
                IsVisible = Boolean.Parse(settingDict["IsVisible"]);

                var upColor = GlobalFunction.GetStringColor(settingDict["upColor"]);
                var downColor = GlobalFunction.GetStringColor(settingDict["downColor"]);
                macdLineColor = GlobalFunction.GetStringColor(settingDict["macdLineColor"]);
                signalLineColor = GlobalFunction.GetStringColor(settingDict["signalLineColor"]);
                // A value that fails to parse gives 0, which the lines below replace with the
                // default: a slowPeriod of "abc" becomes 0 and then 26.
                int.TryParse(settingDict["thickness"], out var thickness);
                int.TryParse(settingDict["fastPeriod"], out var fastPeriod);
                int.TryParse(settingDict["slowPeriod"], out var slowPeriod);
                int.TryParse(settingDict["signalPeriod"], out var signalPeriod);
                if (thickness == 0) thickness = DefaultThickness;
                if (fastPeriod == 0) fastPeriod = DefaultFastPeriod;
                if (slowPeriod == 0) slowPeriod = DefaultSlowPeriod;
                if (signalPeriod == 0) signalPeriod = DefaultSignalPeriod;

                // The dialog's models are updated too, so the settings window opens showing the
                // restored values; any model that is not found is skipped.
                var upColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor");
                var downColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor");
                var macdLineColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color");
                var signalLineColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color");
                var thicknessSetting = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                var fastPeriodSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period");
                var slowPeriodSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period");
                var signalPeriodSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period");
                if (upColorSetting != null) upColorSetting.SettingColor = upColor;
                if (downColorSetting != null) downColorSetting.SettingColor = downColor;
                if (macdLineColorSetting != null) macdLineColorSetting.SettingColor = macdLineColor;
                if (signalLineColorSetting != null) signalLineColorSetting.SettingColor = signalLineColor;
                if (thicknessSetting != null) thicknessSetting.Value = thickness;
                if (fastPeriodSetting != null) fastPeriodSetting.Value = fastPeriod;
                if (slowPeriodSetting != null) slowPeriodSetting.Value = slowPeriod;
                if (signalPeriodSetting != null) signalPeriodSetting.Value = signalPeriod;

                // Applies the restored visibility before the colours and data are changed.
                OnVisibleChanged();
                _MACDLineRenderableSeriesViewModel.Stroke = macdLineColor;
                _MACDLineRenderableSeriesViewModel.StrokeThickness = thickness;
                _signalLineRenderableSeriesViewModel.Stroke = signalLineColor;
                _signalLineRenderableSeriesViewModel.StrokeThickness = thickness;
                // Builds a new palette over the existing histogram series, the same way
                // OnEditSetting does.
                SetPaletteProvider(new ColumnPaletteProvider(_MACDColumnRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>, upColor, downColor, new SolidColorBrush(upColor), new SolidColorBrush(downColor)));

                Application.Current.Dispatcher.Invoke(() => {
                    (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Stroke = macdLineColor;
                    (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Stroke = signalLineColor;

                    (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(macdLineColor));
                    (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(signalLineColor));
                });

                // The plotted data is recomputed for the restored periods.
                FastPeriod = fastPeriod;
                SlowPeriod = slowPeriod;
                SignalPeriod = signalPeriod;
                SubTitle = $"{FastPeriod}  {SlowPeriod}  {SignalPeriod}";
                // Unlike OnEditSetting, the periods are assigned and the data recomputed every
                // time, even when the values are unchanged.
                UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion
    }
}
