/*
 * Computes a MACD study from the bound price indicator's source data and shows it as three chart
 * series: the MACD line (fast EMA minus slow EMA), the signal line (an EMA of the MACD line) and a
 * histogram (MACD minus signal). The constructor builds the renderable series, the last-value
 * annotations and the style and parameter setting managers, and only then fills the data, because
 * UpdateData writes into the series and annotations registered by the earlier steps. The three
 * series-name strings key every shared dictionary: data series, annotations and series infos.
 * Style and period changes arrive either from the settings dialog or from a saved settings string;
 * both restyle the series, and both recompute the data when the periods are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Providers;
using TechChart.Utilities;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// Three series are bound to a single price indicator. The fast, slow and signal periods drive
    /// UpdateData, and the setting managers hold the values the user edits.
    /// </summary>
    internal class MACDIndicatorViewModel : BindingIndicatorViewModel
    {
        #region Field
        /// <summary>
        /// This is the palette currently set on the histogram. It is kept here so that
        /// UpdateSeriesInfo can colour the histogram's info value with the same up and down fills.
        /// </summary>
        private ColumnPaletteProvider _paletteProvider;
        /// <summary>
        /// This is the renderable for the MACD line. UpdateSeriesInfo also uses its data series
        /// count to clamp the index for all three series.
        /// </summary>
        private LineRenderableSeriesViewModel _MACDLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _signalLineRenderableSeriesViewModel;
        /// <summary>
        /// This is the renderable for the histogram. Its bars are coloured by _paletteProvider
        /// instead of by a stroke.
        /// </summary>
        private ColumnRenderableSeriesViewModel _MACDColumnRenderableSeriesViewModel;
        #endregion

        #region Property
        public int FastPeriod { get; set; }
        public int SlowPeriod { get; set; }
        public int SignalPeriod { get; set; }
        /// <summary>
        /// This is passed as the third argument to every ParseToEMA call, for the fast, slow and
        /// signal EMAs alike. The constructor fixes it at 2, and nothing in this class changes it.
        /// </summary>
        public int Smooth { get; set; }
        public override IndicatorType IndicatorType
        {
            get
            {
                return IndicatorType.Macd;
            }
        }

        /// <summary>
        /// These three names serve several purposes at once. Each one is a row key in
        /// StyleSettingManager, a series name, a key in SeriesNameToDataSeriesDict and
        /// SeriesNameToAnnotationDict, and an alias in AliasToSeriesInfoDict, so changing one of
        /// them changes every lookup together.
        /// </summary>
        private readonly string _macdLineString = GlobalDefine.STYLE_MACD;
        private readonly string _macdColumnString = GlobalDefine.STYLE_MACD_HISTOGRAM;
        private readonly string _signalLineString = GlobalDefine.STYLE_MACD_SIGNAL;

        /// <summary>
        /// In the histogram, the up colour applies to values of zero or more and the down colour to
        /// negative values, both in the palette and in the series info.
        /// </summary>
        public Color DefaultUpColor { get; } = GlobalFunction.GetStringColor("#FFEF5350");
        public Color DefaultDownColor { get; } = GlobalFunction.GetStringColor("#FF26A69A");
        public Color DefaultMACDLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");
        public Color DefaultSignalLineColor { get; } = GlobalFunction.GetStringColor("#FF0094FF");
        public int DefaultThickness { get; } = 2;
        /// <summary>
        /// These defaults are used in three places: at construction, by SetDefaultParam, and by
        /// SetSettingString when a stored period parses as 0.
        /// </summary>
        public int DefaultFastPeriod { get; } = 12;
        public int DefaultSlowPeriod { get; } = 26;
        public int DefaultSignalPeriod { get; } = 9;
        #endregion

        #region 初始化
        public MACDIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
            : base(bindingIndicator, GlobalDefine.TITLE_MACD, periodType)
        {
            // The SubTitle built below shows the periods separated by two spaces, for example "12
            // 26  9" with the defaults.
            FastPeriod = DefaultFastPeriod;
            SlowPeriod = DefaultSlowPeriod;
            SignalPeriod = DefaultSignalPeriod;
            SubTitle = string.Format("{0}  {1}  {2}", FastPeriod, SlowPeriod, SignalPeriod);
            Smooth = 2;
            // With this format, values show at least three and at most five decimals. For example,
            // 0.5 shows as "0.500" and 1.234567 shows as "1.23457".
            ValueFormat = "0.000##";
            // The order here matters. The renderables create and register the data series, and the
            // annotations register by the same names; both must exist before UpdateData writes
            // into them.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            UpdateData();
        }

        #endregion

        #region SettingManager
        /// <summary>
        /// The settings window edits ParamSettingManager and StyleSettingManager themselves, so
        /// clones are taken first and put back on cancel. On OK, the new values are read from the
        /// managers and pushed to the series. The annotation colours are set through the dispatcher
        /// so they run on the UI thread, and the data is recomputed only if a period changed.
        /// </summary>
        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("", false);
                // These clones are the snapshot that is restored if the dialog is not confirmed.
                IndicatorSettingManager cloneStyleSettingManager = StyleSettingManager.Clone();
                IndicatorSettingManager cloneParamSettingManager = ParamSettingManager.Clone();
                IndicatorSettingView view = OpenSettingWindow(ParamSettingManager, StyleSettingManager);
                bool? dialogResult = view.ShowDialog();
                // A result of false or null both count as cancel and fall through to the else
                // branch.
                if (dialogResult == true)
                {
                    var vm = view.DataContext as IndicatorSettingViewModel;
                    // If the dialog's view model has no style manager, nothing is applied, even
                    // though the result was OK.
                    if (vm?.StyleSettingManager != null)
                    {
                        Color upColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor").SettingColor;
                        Color downColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor").SettingColor;
                        Color macdLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color").SettingColor;
                        Color signalLineColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color").SettingColor;
                        // The single thickness value is shared by both lines. The histogram takes
                        // no thickness.
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;

                        _MACDLineRenderableSeriesViewModel.Stroke = macdLineColor;
                        _MACDLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _signalLineRenderableSeriesViewModel.Stroke = signalLineColor;
                        _signalLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        // A new palette is built around the existing histogram data series.
                        // SetPaletteProvider also stores it, so that the series info colours
                        // follow the new up and down colours.
                        SetPaletteProvider(new ColumnPaletteProvider((_MACDColumnRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>), upColor, downColor,
                            new SolidColorBrush(upColor), new SolidColorBrush(downColor)));

                        // These period values come from ParamSettingManager, under the row keys
                        // registered in InitializeSettingManager with the "period" column.
                        int fastPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period").Value;
                        int slowPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period").Value;
                        int signalPeriod = ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period").Value;

                        //UI Thread
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Stroke = macdLineColor;
                            (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Stroke = signalLineColor;
                            (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(macdLineColor));
                            (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(signalLineColor));
                        });

                        // Recomputing is skipped when only style values changed. For example,
                        // changing fast from 12 to 10 triggers UpdateData, while changing only a
                        // colour does not.
                        if (FastPeriod != fastPeriod || SlowPeriod != slowPeriod || SignalPeriod != signalPeriod)
                        {
                            FastPeriod = fastPeriod;
                            SlowPeriod = slowPeriod;
                            SignalPeriod = signalPeriod;
                            SubTitle = string.Format("{0}  {1}  {2}", FastPeriod, SlowPeriod, SignalPeriod);
                            UpdateData();
                        }
                        WriteLog($"upColor:{upColor}, downColor:{downColor}, macdLineColor:{macdLineColor}, signalLineColor:{signalLineColor}, " +
                                 $"lineThickness:{lineThickness}, fastPeriod:{fastPeriod}, slowPeriod:{slowPeriod}, signalPeriod:{signalPeriod}");
                    }
                }
                else
                {
                    // Putting back the pre-dialog clones discards whatever the user typed, so the
                    // next dialog opens with the last applied values.
                    StyleSettingManager = cloneStyleSettingManager;
                    ParamSettingManager = cloneParamSettingManager;
                    WriteLog("cancel");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// This builds the rows and columns shown in the settings window. The row and column keys
        /// registered here, such as ("fastperiod", "period") and ("thickness", "thickness"), are
        /// exactly the keys that OnEditSetting, SetDefaultStyle, SetDefaultParam, GetSettingString
        /// and SetSettingString pass to GetSettingModel. The window's reset buttons are wired to
        /// SetDefaultStyle and SetDefaultParam.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                //設定視窗
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow(_macdColumnString, GlobalDefine.STYLE_MACD_HISTOGRAM);
                StyleSettingManager.AddRow(_macdLineString, GlobalDefine.STYLE_MACD);
                StyleSettingManager.AddRow(_signalLineString, GlobalDefine.STYLE_MACD_SIGNAL);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                // The histogram row holds two colour columns, "downcolor" and "upcolor", while
                // each line row holds a single "color" column.
                StyleSettingManager.AddColumn(_macdColumnString, new ColorSettingModel("downcolor", "", DefaultDownColor));
                StyleSettingManager.AddColumn(_macdColumnString, new ColorSettingModel("upcolor", "", DefaultUpColor));
                StyleSettingManager.AddColumn(_macdLineString, new ColorSettingModel("color", "", DefaultMACDLineColor));
                StyleSettingManager.AddColumn(_signalLineString, new ColorSettingModel("color", "", DefaultSignalLineColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("fastperiod", GlobalDefine.PARAM_FAST_LENGTH);
                ParamSettingManager.AddRow("slowperiod", GlobalDefine.PARAM_SLOW_LENGTH);
                ParamSettingManager.AddRow("signalperiod", GlobalDefine.PARAM_SIGNAL_PERIOD);
                ParamSettingManager.AddColumn("fastperiod", new ValueSettingModel("period", "", DefaultFastPeriod));
                ParamSettingManager.AddColumn("slowperiod", new ValueSettingModel("period", "", DefaultSlowPeriod));
                ParamSettingManager.AddColumn("signalperiod", new ValueSettingModel("period", "", DefaultSignalPeriod));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// This creates the three XyDataSeries, registers them by name in
        /// SeriesNameToDataSeriesDict so UpdateData can find them, attaches them to their
        /// renderables with the default styles, and adds the renderables for display. The histogram
        /// is given its default palette last, because the palette wraps the histogram data series.
        /// </summary>
        protected override void InitializeRenderable()
        {
            try
            {
                _MACDLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _signalLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _MACDColumnRenderableSeriesViewModel = new ColumnRenderableSeriesViewModel();

                XyDataSeries<DateTime, double> MACDLine = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> signalLine = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> MACDColumn = new XyDataSeries<DateTime, double>();

                MACDLine.SeriesName = _macdLineString;
                signalLine.SeriesName = _signalLineString;
                MACDColumn.SeriesName = _macdColumnString;

                SeriesNameToDataSeriesDict.Add(MACDLine.SeriesName, MACDLine);
                SeriesNameToDataSeriesDict.Add(signalLine.SeriesName, signalLine);
                SeriesNameToDataSeriesDict.Add(MACDColumn.SeriesName, MACDColumn);

                _MACDLineRenderableSeriesViewModel.DataSeries = MACDLine;
                _MACDLineRenderableSeriesViewModel.Stroke = DefaultMACDLineColor;
                _MACDLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _signalLineRenderableSeriesViewModel.DataSeries = signalLine;
                _signalLineRenderableSeriesViewModel.Stroke = DefaultSignalLineColor;
                _signalLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _MACDColumnRenderableSeriesViewModel.DataSeries = MACDColumn;
                // The order of addition is MACD line, signal line, then histogram.
                RenderableSeriesViewModels.Add(_MACDLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_signalLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_MACDColumnRenderableSeriesViewModel);

                // Only the two line renderables are marked selected; the histogram is not.
                _MACDLineRenderableSeriesViewModel.IsSelected = true;
                _signalLineRenderableSeriesViewModel.IsSelected = true;
                SetPaletteProvider(new ColumnPaletteProvider(MACDColumn, DefaultUpColor, DefaultDownColor, new SolidColorBrush(DefaultUpColor), new SolidColorBrush(DefaultDownColor)));
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// One horizontal line annotation is made per series, and it marks that series' last value.
        /// UpdateData sets its Y1, and the settings code recolours the two line annotations. The
        /// histogram annotation keeps the default up colour, because neither OnEditSetting nor
        /// SetSettingString changes it.
        /// </summary>
        protected override void InitializeAnnotation()
        {
            try
            {
                MyHorizontalLineAnnotation MACDLineAnnotation = new MyHorizontalLineAnnotation(DefaultMACDLineColor, ValueFormat);
                MyHorizontalLineAnnotation signalLineAnnotation = new MyHorizontalLineAnnotation(DefaultSignalLineColor, ValueFormat);
                MyHorizontalLineAnnotation MACDColumnAnnotation = new MyHorizontalLineAnnotation(DefaultUpColor, ValueFormat);
                SeriesNameToAnnotationDict[_macdLineString] = MACDLineAnnotation;
                SeriesNameToAnnotationDict[_signalLineString] = signalLineAnnotation;
                SeriesNameToAnnotationDict[_macdColumnString] = MACDColumnAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// This fills the three series-info entries for the bar at index. The index is first
        /// clamped into the range of real points: an index inside the fake-data prefix is moved to
        /// the prefix length, and an index past the end is moved to the last point. For example,
        /// with 5 fake points and 100 points in total, index 2 becomes 5 and index 150 becomes 99.
        /// </summary>
        public override void UpdateSeriesInfo(int index)
        {
            if (index < BindingIndicator.CurrentFakeDataCache.Count)
            {
                index = BindingIndicator.CurrentFakeDataCache.Count;
            }

            // This check runs after the fake-data adjustment. As a result, if the series is empty
            // the index ends up at -1, and the range check further down then skips filling the
            // values.
            if (index >= _MACDLineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _MACDLineRenderableSeriesViewModel.DataSeries.Count - 1;
            }
            // The entries are rebuilt only when fewer than three exist. They are added in the
            // order histogram, MACD line, signal line, and are keyed by the same names used for
            // the series.
            if (SeriesInfos.Count < 3)
            {
                SeriesInfos.Clear();
                SeriesInfoModel MACDColumn = new SeriesInfoModel(_macdColumnString, "");
                AliasToSeriesInfoDict[MACDColumn.Alias] = MACDColumn;
                SeriesInfos.Add(MACDColumn);

                SeriesInfoModel MACDLine = new SeriesInfoModel(_macdLineString, "");
                AliasToSeriesInfoDict[MACDLine.Alias] = MACDLine;
                SeriesInfos.Add(MACDLine);

                SeriesInfoModel signalLine = new SeriesInfoModel(_signalLineString, "");
                AliasToSeriesInfoDict[signalLine.Alias] = signalLine;
                SeriesInfos.Add(signalLine);
            }

            // All three series are read at the same index, which assumes the histogram and signal
            // series have at least as many points as the MACD line.
            if (index >= 0 && index < _MACDLineRenderableSeriesViewModel.DataSeries.Count)
            {
                XyDataSeries<DateTime, double> MACDLine = _MACDLineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                if (MACDLine != null)
                {
                    XyDataSeries<DateTime, double> signalLine = _signalLineRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                    if (signalLine != null)
                    {
                        XyDataSeries<DateTime, double> MACDColumn = _MACDColumnRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                        if (MACDColumn != null)
                        {
                            AliasToSeriesInfoDict[_macdLineString].Value = MACDLine.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_macdColumnString].Value = MACDColumn.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_signalLineString].Value = signalLine.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_macdLineString].ValueColor = new SolidColorBrush(_MACDLineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_signalLineString].ValueColor = new SolidColorBrush(_signalLineRenderableSeriesViewModel.Stroke.Value);
                            // This colouring matches the palette's rule: zero or more uses the up
                            // fill and negative uses the down fill. Without a palette, the
                            // histogram info keeps its previous colour.
                            if (_paletteProvider != null)
                            {
                                AliasToSeriesInfoDict[_macdColumnString].ValueColor = MACDColumn.YValues[index] >= 0 ? _paletteProvider.UpFill : _paletteProvider.DownFill;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This resets only the setting models to their defaults. The series are restyled later,
        /// when OnEditSetting applies the dialog result.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog("");
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor").SettingColor = DefaultUpColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor").SettingColor = DefaultDownColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color").SettingColor = DefaultMACDLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color").SettingColor = DefaultSignalLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary>
        /// Like SetDefaultStyle, this changes only the models. FastPeriod and the others, and the
        /// data, change only when OnEditSetting sees a difference.
        /// </summary>
        public override void SetDefaultParam()
        {
            WriteLog("");
            ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period").Value = DefaultFastPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period").Value = DefaultSlowPeriod;
            ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period").Value = DefaultSignalPeriod;
        }
        /// <summary>
        /// This rebuilds all three series from BindingIndicator.SourceDataDict. The MACD is the
        /// fast EMA minus the slow EMA, point by point. The signal is an EMA of that MACD, and the
        /// histogram is the MACD minus the signal. The bound indicator's CurrentFakeDataCache is
        /// put in front of the MACD and signal lists so that they line up with the price series.
        /// Each result is passed through GetPeriodData, replaces its series' contents, and moves
        /// its annotation to the last value.
        /// </summary>
        protected override void UpdateData()
        {
            // When there is no source data, ResetData is called and the computation below is
            // skipped.
            if (BindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }
            List<DataModel> source = BindingIndicator.SourceDataDict.Values.ToList();

            List<DataModel> fastEMA = IndicatorDataParser.ParseToEMA(source, FastPeriod, Smooth);
            List<DataModel> slowEMA = IndicatorDataParser.ParseToEMA(source, SlowPeriod, Smooth);
            List<DataModel> macd = new List<DataModel>();
            List<DataModel> histogram = new List<DataModel>();
            // The MACD is built only when both EMAs have the same count, because it pairs them by
            // position. Otherwise macd stays empty.
            if (fastEMA.Count == slowEMA.Count)
            {
                for (int i = 0; i < fastEMA.Count; i++)
                {
                    // Each point takes the trading time of the fast EMA. For example, a fast value
                    // of 101.2 and a slow value of 100.5 give 0.7.
                    macd.Add(new DataModel
                    {
                        TradingTime = fastEMA[i].TradingTime,
                        Value = fastEMA[i].Value - slowEMA[i].Value
                    });
                }
            }


            List<DataModel> signalTotalSource = new List<DataModel>();
            // The signal EMA is computed before the fake prefix is inserted, so the fake values
            // never enter the smoothing.
            List<DataModel> signalEMA = IndicatorDataParser.ParseToEMA(macd, SignalPeriod, Smooth);
            // After this line, macd and signalTotalSource both begin with the same fake entries in
            // the same order, which keeps the two lists aligned by index.
            macd.InsertRange(0, BindingIndicator.CurrentFakeDataCache);
            signalTotalSource.AddRange(BindingIndicator.CurrentFakeDataCache);
            signalTotalSource.AddRange(signalEMA);
            // The histogram is built only when the signal list has one point per MACD point. For
            // the fake prefix, each entry is subtracted from itself, so those histogram values are
            // 0 and are coloured with the up colour.
            if (signalTotalSource.Count == macd.Count)
            {
                for (int i = 0; i < macd.Count; i++)
                {
                    histogram.Add(new DataModel
                    {
                        TradingTime = macd[i].TradingTime,
                        Value = macd[i].Value - signalTotalSource[i].Value
                    });
                }
            }
            string name = _macdLineString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                XyDataSeries<DateTime, double> macdSeries = SeriesNameToDataSeriesDict[name] as XyDataSeries<DateTime, double>;
                if (macdSeries != null)
                {
                    // GetPeriodData is applied to each of the three lists separately before it is
                    // appended.
                    macd = GetPeriodData(macd);
                    // Suspending updates while the series is cleared and refilled makes the chart
                    // redraw once, after the using block ends.
                    using (IUpdateSuspender suspender = macdSeries.SuspendUpdates())
                    {
                        macdSeries.Clear();
                        macdSeries.Append(macd.Select(i => i.TradingTime), macd.Select(i => i.Value));
                    }
                    // The annotation marks the newest MACD value.
                    SeriesNameToAnnotationDict[name].Y1 = macd.Last().Value;
                }
            }

            name = _macdColumnString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                XyDataSeries<DateTime, double> histogramSeries = SeriesNameToDataSeriesDict[name] as XyDataSeries<DateTime, double>;
                if (histogramSeries != null)
                {
                    // The histogram is written with the same clear-and-append pattern, and its
                    // annotation takes the last histogram value.
                    histogram = GetPeriodData(histogram);
                    using (IUpdateSuspender suspender = histogramSeries.SuspendUpdates())
                    {
                        histogramSeries.Clear();
                        histogramSeries.Append(histogram.Select(i => i.TradingTime), histogram.Select(i => i.Value));
                    }
                    SeriesNameToAnnotationDict[name].Y1 = histogram.Last().Value;
                }
            }

            name = _signalLineString;
            if (SeriesNameToDataSeriesDict.ContainsKey(name))
            {
                XyDataSeries<DateTime, double> signalSeries = SeriesNameToDataSeriesDict[name] as XyDataSeries<DateTime, double>;
                if (signalSeries != null)
                {
                    // The signal list written here includes the fake prefix, just as the MACD list
                    // does.
                    signalTotalSource = GetPeriodData(signalTotalSource);
                    using (IUpdateSuspender suspender = signalSeries.SuspendUpdates())
                    {
                        signalSeries.Clear();
                        signalSeries.Append(signalTotalSource.Select(i => i.TradingTime), signalTotalSource.Select(i => i.Value));
                    }
                    SeriesNameToAnnotationDict[name].Y1 = signalTotalSource.Last().Value;
                }
            }
        }
        /// <summary>
        /// This both installs the palette on the histogram renderable and keeps it for
        /// UpdateSeriesInfo. Any palette change should go through this method so that the two stay
        /// in step.
        /// </summary>
        public void SetPaletteProvider(ColumnPaletteProvider paletteProvider)
        {
            WriteLog("");
            _MACDColumnRenderableSeriesViewModel.PaletteProvider = paletteProvider;
            _paletteProvider = paletteProvider;
        }

        /// <summary>
        /// This serialises the visibility, the style colours, the thickness and the three applied
        /// periods through SettingDictToString. The colours are read from the style manager, while
        /// the periods come from the properties, not from the parameter manager. If a setting model
        /// is missing, its entry is null. If an exception occurs, it is logged and an empty string
        /// is returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                settings["IsVisible"] = IsVisible.ToString();
                // Each colour is stored as Color.ToString() text, which SetSettingString reads
                // back through GlobalFunction.GetStringColor.
                settings["upColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor")?.SettingColor.ToString();
                settings["downColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor")?.SettingColor.ToString();
                settings["macdLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color")?.SettingColor.ToString();
                settings["signalLineColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color")?.SettingColor.ToString();
                settings["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();
                settings["fastPeriod"] = FastPeriod.ToString();
                settings["slowPeriod"] = SlowPeriod.ToString();
                settings["signalPeriod"] = SignalPeriod.ToString();
                return SettingDictToString(settings);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "";
        }

        /// <summary>
        /// This restores a string written by GetSettingString. A missing key, or an IsVisible value
        /// that bool.Parse rejects, throws; the exception is caught and logged, and nothing after
        /// that point is applied. The numeric values that fail to parse are handled instead of
        /// throwing, as described below.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                Dictionary<string, string> settings = SettingStringToDict(setting);
                IsVisible = bool.Parse(settings["IsVisible"]);
                Color upColor = GlobalFunction.GetStringColor(settings["upColor"]);
                Color downColor = GlobalFunction.GetStringColor(settings["downColor"]);
                Color macdLineColor = GlobalFunction.GetStringColor(settings["macdLineColor"]);
                Color signalLineColor = GlobalFunction.GetStringColor(settings["signalLineColor"]);
                int thickness;
                // When TryParse fails, its out value is 0, so bad or empty text reaches the zero
                // checks below.
                int.TryParse(settings["thickness"], out thickness);
                int fastPeriod;
                int.TryParse(settings["fastPeriod"], out fastPeriod);
                int slowPeriod;
                int.TryParse(settings["slowPeriod"], out slowPeriod);
                int signalPeriod;
                int.TryParse(settings["signalPeriod"], out signalPeriod);

                // A zero value, whether parsed or produced by a failed parse, falls back to the
                // default. For example, a fastPeriod of "abc" parses to 0 and becomes 12. Negative
                // numbers are not replaced.
                if (thickness == 0)
                {
                    thickness = DefaultThickness;
                }
                if (fastPeriod == 0)
                {
                    fastPeriod = DefaultFastPeriod;
                }
                if (slowPeriod == 0)
                {
                    slowPeriod = DefaultSlowPeriod;
                }
                if (signalPeriod == 0)
                {
                    signalPeriod = DefaultSignalPeriod;
                }
                // Each setting model is updated only if it exists, so the settings window shows
                // the restored values the next time it opens.
                ColorSettingModel upColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "upcolor");
                ColorSettingModel downColorSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdColumnString, "downcolor");
                ColorSettingModel macdLineSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_macdLineString, "color");
                ColorSettingModel signalLineSetting = StyleSettingManager.GetSettingModel<ColorSettingModel>(_signalLineString, "color");
                ThicknessSettingModel thicknessSetting = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                ValueSettingModel fastSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("fastperiod", "period");
                ValueSettingModel slowSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("slowperiod", "period");
                ValueSettingModel signalSetting = ParamSettingManager.GetSettingModel<ValueSettingModel>("signalperiod", "period");
                if (upColorSetting != null)
                {
                    upColorSetting.SettingColor = upColor;
                }
                if (downColorSetting != null)
                {
                    downColorSetting.SettingColor = downColor;
                }
                if (macdLineSetting != null)
                {
                    macdLineSetting.SettingColor = macdLineColor;
                }
                if (signalLineSetting != null)
                {
                    signalLineSetting.SettingColor = signalLineColor;
                }
                if (thicknessSetting != null)
                {
                    thicknessSetting.Value = thickness;
                }
                if (fastSetting != null)
                {
                    fastSetting.Value = fastPeriod;
                }
                if (slowSetting != null)
                {
                    slowSetting.Value = slowPeriod;
                }
                if (signalSetting != null)
                {
                    signalSetting.Value = signalPeriod;
                }
                // Like OnEditSetting, this calls UpdateData after changing the periods, so the
                // restored periods take effect at once.
                OnVisibleChanged();
                // Unlike OnEditSetting, this restyles the series and annotations directly, not
                // through the dispatcher.
                _MACDLineRenderableSeriesViewModel.Stroke = macdLineColor;
                _MACDLineRenderableSeriesViewModel.StrokeThickness = thickness;
                _signalLineRenderableSeriesViewModel.Stroke = signalLineColor;
                _signalLineRenderableSeriesViewModel.StrokeThickness = thickness;
                // The palette is rebuilt around the existing histogram data series, in the same
                // way as OnEditSetting does it.
                SetPaletteProvider(new ColumnPaletteProvider(_MACDColumnRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>, upColor, downColor,
                            new SolidColorBrush(upColor), new SolidColorBrush(downColor)));

                (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel)
                     .Stroke = macdLineColor;
                (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel)
                     .Stroke = signalLineColor;
                (SeriesNameToAnnotationDict[_macdLineString] as HorizontalLineAnnotationViewModel)
                     .Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(macdLineColor));
                (SeriesNameToAnnotationDict[_signalLineString] as HorizontalLineAnnotationViewModel)
                     .Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(signalLineColor));
                // The periods are applied and the data recomputed unconditionally, even when the
                // restored periods equal the current ones.
                FastPeriod = fastPeriod;
                SlowPeriod = slowPeriod;
                SignalPeriod = signalPeriod;
                SubTitle = string.Format("{0}  {1}  {2}", FastPeriod, SlowPeriod, SignalPeriod);
                UpdateData();
            }
            catch (Exception ex)
            {
                // Settings applied before the failure stay in effect. There is no rollback.
                WriteLog($"{ex}", true);
            }
        }
        #endregion
    }
}
