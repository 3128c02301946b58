/*
 * Computes Bollinger bands (an upper, middle and lower line) for the price indicator this view
 * model is bound to, and shows each band as a chart line with a horizontal-line annotation marking
 * its latest value. The constructor builds the line series, the annotations and the
 * style/parameter setting managers first, then fills the data, because UpdateData finds its
 * targets by series name in SeriesNameToDataSeriesDict and SeriesNameToAnnotationDict. The three
 * band-name strings are the shared keys that tie data series, annotations, setting rows and
 * series-info entries together. Settings reach the lines by two paths: the settings dialog
 * (OnEditSetting) and a saved string (SetSettingString); GetSettingString writes that string.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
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
    /// <summary>
    /// Bollinger band indicator drawn on top of a bound price indicator, with SMA as the middle
    /// band and SMA ± two population standard deviations of closes as the outer bands.
    /// </summary>
    internal class BOLLIndicatorViewModel : BindingIndicatorViewModel
    {
        #region 成員
        /// <summary>
        /// Line view models for the three bands, created once in InitializeRenderable; restyling
        /// and the series-info readout go through these fields.
        /// </summary>
        private LineRenderableSeriesViewModel _upperLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _middleLineRenderableSeriesViewModel;
        private LineRenderableSeriesViewModel _lowerLineRenderableSeriesViewModel;
        #endregion

        #region 屬性
        /// <summary> 指標週期 </summary>
        public int Period { get; set; }

        /// <summary> 指標類型 </summary>
        public override IndicatorType IndicatorType { get { return IndicatorType.BOLL; } }

        /// <summary>
        /// Band names used as dictionary keys for data series, annotations, setting rows and
        /// series-info aliases, so every lookup for one band must use the same string.
        /// </summary>
        private readonly string _upperString = GlobalDefine.STYLE_BOLL_UPPERBAND;
        private readonly string _middleString = GlobalDefine.STYLE_BOLL_MIDDLEBAND;
        private readonly string _lowerString = GlobalDefine.STYLE_BOLL_LOWERBAND;

        /// <summary> 預設上外帶顏色 </summary>
        public Color DefaultUpperLineColor { get; } = GlobalFunction.GetStringColor("#FFEF476F");

        /// <summary> 預設中帶顏色 </summary>
        public Color DefaultMiddleLineColor { get; } = GlobalFunction.GetStringColor("#FFFFD166");

        /// <summary> 預設下外帶顏色 </summary>
        public Color DefaultLowerLineColor { get; } = GlobalFunction.GetStringColor("#FF06D6A0");

        /// <summary> 預設線條粗細 </summary>
        public int DefaultThickness { get; } = 2;

        /// <summary> 預設週期 </summary>
        public int DefaultPeriod { get; } = 3;
        #endregion

        #region 建構子
        /// <summary>
        /// The order of calls matters: UpdateData reads the data series and annotations that the
        /// Initialize calls register, so it has to run last.
        /// </summary>
        public BOLLIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_BOLL, periodType)
        {
            // The default period is 3, so the subtitle starts as "3".
            Period = DefaultPeriod;
            SubTitle = Period.ToString();

            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);  // 假資料建立完在做, 要不然LastVisibleRange會是錯的
        }
        #endregion

        #region 公開方法
        /// <summary> 指標設定 </summary>
        protected override void OnEditSetting()
        {
            // Any exception here is only logged; settings already changed inside the dialog stay
            // as they are.
            try
            {
                WriteLog("", _isSpeedUp: false);

                // Copies are taken before the dialog opens because the dialog edits the live
                // managers; on cancel these copies replace them to undo the edits.
                IndicatorSettingManager tmpStyleSettingManager = StyleSettingManager.Clone();
                IndicatorSettingManager tmpParamSettingManager = ParamSettingManager.Clone();

                IndicatorSettingView view = OpenSettingWindow(true, true, ParamSettingManager, StyleSettingManager);
                if (view.ShowDialog() == true)
                {
                    // On OK, values are read back from the live managers and pushed onto the
                    // lines; if the dialog's view model has no style manager, nothing is applied
                    // and the copies are not restored.
                    if ((view.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        Color upperColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color").SettingColor;
                        Color middleColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color").SettingColor;
                        Color lowerColor = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color").SettingColor;
                        // One thickness setting is applied to all three lines.
                        int lineThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value;
                        int period = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value;

                        // Setting Stroke on the line view models restyles the drawn series; the
                        // annotations are updated separately below on the UI thread.
                        _upperLineRenderableSeriesViewModel.Stroke = upperColor;
                        _upperLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _middleLineRenderableSeriesViewModel.Stroke = middleColor;
                        _middleLineRenderableSeriesViewModel.StrokeThickness = lineThickness;
                        _lowerLineRenderableSeriesViewModel.Stroke = lowerColor;
                        _lowerLineRenderableSeriesViewModel.StrokeThickness = lineThickness;

                        // 通知修改的線條顏色
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Stroke = upperColor;
                            (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Stroke = middleColor;
                            (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Stroke = lowerColor;
                            (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(upperColor));
                            (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(middleColor));
                            (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(lowerColor));
                        });

                        // 通知修改的週期
                        if (Period != period)
                        {
                            // The bands are recomputed only when the period actually changed,
                            // since a colour or thickness edit does not change the data.
                            Period = period;
                            SubTitle = Period.ToString();
                            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);  // 假資料建立完在做, 要不然LastVisibleRange會是錯的
                        }

                        // The applied values are logged so a settings change can be traced
                        // afterwards.
                        WriteLog($"upperColor:{upperColor}, middleColor:{middleColor}, lowerColor:{lowerColor}, lineThickness:{lineThickness}, period:{period}", _isSpeedUp: false);
                    }
                }
                else
                {
                    // 返回之前設定檔
                    StyleSettingManager = tmpStyleSettingManager;
                    ParamSettingManager = tmpParamSettingManager;

                    WriteLog("cancel", _isSpeedUp: false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their full text instead of being rethrown.
                WriteLog($"{ex}");
            }
        }

        /// <summary> 初始化設定檔 </summary>
        protected override void InitializeSettingManager()
        {
            // If building either manager throws, the error is only logged and the manager may be
            // left partly filled.
            try
            {
                // Style rows are keyed by the band names, each with one "color" column; the same
                // row/column keys are used in every later GetSettingModel call.
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow(_upperString, GlobalDefine.STYLE_BOLL_UPPERBAND);
                StyleSettingManager.AddRow(_middleString, GlobalDefine.STYLE_BOLL_MIDDLEBAND);
                StyleSettingManager.AddRow(_lowerString, GlobalDefine.STYLE_BOLL_LOWERBAND);
                // The shared "thickness" row holds one value used by all three lines.
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn(_upperString, new ColorSettingModel("color", "", DefaultUpperLineColor));
                StyleSettingManager.AddColumn(_middleString, new ColorSettingModel("color", "", DefaultMiddleLineColor));
                StyleSettingManager.AddColumn(_lowerString, new ColorSettingModel("color", "", DefaultLowerLineColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                // The reset buttons call SetDefaultStyle/SetDefaultParam, which only change the
                // setting models; the lines change when the dialog is confirmed.
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                // The parameter manager holds only the period, defaulting to 3.
                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
        }

        /// <summary> 初始化Renderable </summary>
        protected override void InitializeRenderable()
        {
            // Each band gets its own XyDataSeries of time/value pairs, registered under its band
            // name so UpdateData can find and refill it.
            try
            {
                _upperLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _middleLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();
                _lowerLineRenderableSeriesViewModel = new LineRenderableSeriesViewModel();

                XyDataSeries<DateTime, double> upperDataSeries = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> middleDataSeries = new XyDataSeries<DateTime, double>();
                XyDataSeries<DateTime, double> lowerDataSeries = new XyDataSeries<DateTime, double>();
                upperDataSeries.SeriesName = _upperString;
                middleDataSeries.SeriesName = _middleString;
                lowerDataSeries.SeriesName = _lowerString;
                SeriesNameToDataSeriesDict[upperDataSeries.SeriesName] = upperDataSeries;
                SeriesNameToDataSeriesDict[middleDataSeries.SeriesName] = middleDataSeries;
                SeriesNameToDataSeriesDict[lowerDataSeries.SeriesName] = lowerDataSeries;

                _upperLineRenderableSeriesViewModel.DataSeries = upperDataSeries;
                _upperLineRenderableSeriesViewModel.Stroke = DefaultUpperLineColor;
                _upperLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _middleLineRenderableSeriesViewModel.DataSeries = middleDataSeries;
                _middleLineRenderableSeriesViewModel.Stroke = DefaultMiddleLineColor;
                _middleLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                _lowerLineRenderableSeriesViewModel.DataSeries = lowerDataSeries;
                _lowerLineRenderableSeriesViewModel.Stroke = DefaultLowerLineColor;
                _lowerLineRenderableSeriesViewModel.StrokeThickness = DefaultThickness;

                // Adding to RenderableSeriesViewModels puts the three lines on the chart in upper,
                // middle, lower order.
                RenderableSeriesViewModels.Add(_upperLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_middleLineRenderableSeriesViewModel);
                RenderableSeriesViewModels.Add(_lowerLineRenderableSeriesViewModel);

                // All three lines start selected.
                _upperLineRenderableSeriesViewModel.IsSelected = true;
                _middleLineRenderableSeriesViewModel.IsSelected = true;
                _lowerLineRenderableSeriesViewModel.IsSelected = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
        }

        /// <summary> 初始化MyHorizontalLineAnnotation </summary>
        protected override void InitializeAnnotation()
        {
            // Each annotation starts in its band's default colour and uses ValueFormat for its
            // label; later code casts these entries to HorizontalLineAnnotationViewModel to
            // recolour them.
            try
            {
                MyHorizontalLineAnnotation upperAnnotation = new MyHorizontalLineAnnotation(DefaultUpperLineColor, ValueFormat);
                MyHorizontalLineAnnotation middleAnnotation = new MyHorizontalLineAnnotation(DefaultMiddleLineColor, ValueFormat);
                MyHorizontalLineAnnotation lowerAnnotation = new MyHorizontalLineAnnotation(DefaultLowerLineColor, ValueFormat);

                SeriesNameToAnnotationDict[_upperString] = upperAnnotation;
                SeriesNameToAnnotationDict[_middleString] = middleAnnotation;
                SeriesNameToAnnotationDict[_lowerString] = lowerAnnotation;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
        }

        /// <summary> 更新指標訊息 </summary>
        /// <param name="index"> 數據索引 </param>
        public override void UpdateSeriesInfo(int index)
        {
            // Clamps the index to the upper series' range: with 50 points an index of 70 becomes
            // 49; with an empty series the index becomes -1 and the range check below skips the
            // update.
            if (index < 0)  // 確認索引
            {
                index = 0;
            }
            else if (index >= _upperLineRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _upperLineRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // With fewer than three entries the list is cleared and rebuilt, so repeated calls
            // never add duplicates; later reads by band name rely on each entry's Alias matching
            // the name given to its constructor.
            if (SeriesInfos.Count < 3)   // 檢查有無建立類似原色檔
            {
                SeriesInfos.Clear();

                SeriesInfoModel upperSIM = new SeriesInfoModel(_upperString, "");
                AliasToSeriesInfoDict[upperSIM.Alias] = upperSIM;
                SeriesInfos.Add(upperSIM);

                SeriesInfoModel middleSIM = new SeriesInfoModel(_middleString, "");
                AliasToSeriesInfoDict[middleSIM.Alias] = middleSIM;
                SeriesInfos.Add(middleSIM);

                SeriesInfoModel lowerSIM = new SeriesInfoModel(_lowerString, "");
                AliasToSeriesInfoDict[lowerSIM.Alias] = lowerSIM;
                SeriesInfos.Add(lowerSIM);
            }

            // Values are read only when the index is inside the upper series and all three series
            // hold DateTime/double data; otherwise the previous texts stay.
            if (index >= 0 && index < _upperLineRenderableSeriesViewModel.DataSeries.Count)
            {
                if (_upperLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> upperDataSeries)
                {
                    if (_middleLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> middleDataSeries)
                    {
                        if (_lowerLineRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> lowerDataSeries)
                        {
                            // The values are formatted with ValueFormat, the same format as the
                            // annotation labels.
                            AliasToSeriesInfoDict[_upperString].Value = upperDataSeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_middleString].Value = middleDataSeries.YValues[index].ToString(ValueFormat);
                            AliasToSeriesInfoDict[_lowerString].Value = lowerDataSeries.YValues[index].ToString(ValueFormat);

                            // The value colour is taken from the line's current Stroke, so the
                            // readout follows colour edits.
                            AliasToSeriesInfoDict[_upperString].ValueColor = new SolidColorBrush(_upperLineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_middleString].ValueColor = new SolidColorBrush(_middleLineRenderableSeriesViewModel.Stroke.Value);
                            AliasToSeriesInfoDict[_lowerString].ValueColor = new SolidColorBrush(_lowerLineRenderableSeriesViewModel.Stroke.Value);
                        }
                    }
                }
            }
        }

        /// <summary> 設置預設指標參數 </summary>
        public override void SetDefaultParam()
        {
            // Only the period setting model is reset; Period itself changes when the dialog is
            // confirmed.
            WriteLog("", _isSpeedUp: false);

            ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period").Value = DefaultPeriod;
        }

        /// <summary> 設置預設指標樣式 </summary>
        public override void SetDefaultStyle()
        {
            // Resets the three colour models and the shared thickness model to their defaults,
            // without touching the drawn lines.
            WriteLog("", _isSpeedUp: false);

            StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color").SettingColor = DefaultUpperLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color").SettingColor = DefaultMiddleLineColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color").SettingColor = DefaultLowerLineColor;
            StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
        }

        /// <summary> 更新資料 </summary>
        /// <param name="fakeDataCount"> 假資料數量 </param>
        protected override void UpdateData(int fakeDataCount)
        {
            // A fakeDataCount of -1, or fewer source bars than Period, clears the band data
            // instead of computing it; for example, 2 bars with Period 3 give a reset.
            if (fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count < Period)       // 沒有足夠資料可以計算
            {
                ResetData();
                return;
            }

            // Source bars are taken in the dictionary's enumeration order, and the loops below
            // treat that order as time order.
            List<DataModel> priceDataModels = _bindingIndicator.SourceDataDict.Values.ToList();

            // The SMA list is indexed by the same position as the price list, so smaDataModels[i]
            // is the middle band value for bar i.
            List<DataModel> smaDataModels = IndicatorDataParser.ParseToSMA(priceDataModels, Period); // 指標資料

            // Each band list starts with the placeholder entries from CreateFakeDatas, so the real
            // values follow them in the same positions in all three bands.
            List<DataModel> upperDataModels = CreateFakeDatas<DataModel>(fakeDataCount);
            List<DataModel> middleDataModels = CreateFakeDatas<DataModel>(fakeDataCount);
            List<DataModel> lowerDataModels = CreateFakeDatas<DataModel>(fakeDataCount);

            // The first Period-1 bars lack a full window and get NaN, which leaves those points
            // undrawn; with Period 3, bars 0 and 1 are NaN.
            for (int i = 0; i < Period - 1; i++)    // 起始日資料
            {
                DateTime tradingTime = priceDataModels[i].TradingTime;
                upperDataModels.Add(new DataModel { TradingTime = tradingTime, Value = double.NaN });
                middleDataModels.Add(new DataModel { TradingTime = tradingTime, Value = double.NaN });
                lowerDataModels.Add(new DataModel { TradingTime = tradingTime, Value = double.NaN });
            }

            // Bar i uses the window from i-Period+1 to i; with Period 3, bar 2 uses bars 0..2.
            for (int i = Period - 1; i < priceDataModels.Count; i++)
            {
                DateTime tradingTime = priceDataModels[i].TradingTime;
                // The deviation is doubled to give the band width: closes 10, 12, 14 give mean 12,
                // variance 8/3 and deviation about 1.633, so the width is about 3.266 and an SMA
                // of 12 yields bands of about 15.266 and 8.734.
                double stdDev = GetStandardDeviation(priceDataModels, i - Period + 1, i) * 2;
                upperDataModels.Add(new DataModel { TradingTime = tradingTime, Value = smaDataModels[i].Value + stdDev });
                middleDataModels.Add(new DataModel { TradingTime = tradingTime, Value = smaDataModels[i].Value });
                lowerDataModels.Add(new DataModel { TradingTime = tradingTime, Value = smaDataModels[i].Value - stdDev });
            }

            // 通知上帶有新資料
            string upperName = _upperString;
            // The three refill blocks do the same thing for each band: trim the list with
            // GetPeriodData, replace the series contents, then move the annotation.
            if (SeriesNameToDataSeriesDict.ContainsKey(upperName))
            {
                if (SeriesNameToDataSeriesDict[upperName] is XyDataSeries<DateTime, double> upperDataSeries)
                {
                    upperDataModels = GetPeriodData(upperDataModels);

                    // SuspendUpdates batches Clear and Append so the chart redraws once after the
                    // series has been replaced, not after each change.
                    using (var _ = upperDataSeries.SuspendUpdates())
                    {
                        upperDataSeries.Clear();
                        upperDataSeries.Append(upperDataModels.Select(i => i.TradingTime), upperDataModels.Select(i => i.Value));
                    }
                    // The annotation's Y1 is set to the last band value, so its horizontal line
                    // marks the latest level.
                    SeriesNameToAnnotationDict[upperName].Y1 = upperDataModels.Last().Value;
                }
            }

            // 通知中帶有新資料
            string middleName = _middleString;
            if (SeriesNameToDataSeriesDict.ContainsKey(middleName))
            {
                if (SeriesNameToDataSeriesDict[middleName] is XyDataSeries<DateTime, double> middleDataSeries)
                {
                    middleDataModels = GetPeriodData(middleDataModels);

                    using (var _ = middleDataSeries.SuspendUpdates())
                    {
                        middleDataSeries.Clear();
                        middleDataSeries.Append(middleDataModels.Select(i => i.TradingTime), middleDataModels.Select(i => i.Value));
                    }
                    // The middle annotation follows the last SMA value.
                    SeriesNameToAnnotationDict[middleName].Y1 = middleDataModels.Last().Value;
                }
            }

            // 通知下帶有新資料
            string lowerName = _lowerString;
            if (SeriesNameToDataSeriesDict.ContainsKey(lowerName))
            {
                if (SeriesNameToDataSeriesDict[lowerName] is XyDataSeries<DateTime, double> lowerDataSeries)
                {
                    lowerDataModels = GetPeriodData(lowerDataModels);

                    using (var _ = lowerDataSeries.SuspendUpdates())
                    {
                        lowerDataSeries.Clear();
                        lowerDataSeries.Append(lowerDataModels.Select(i => i.TradingTime), lowerDataModels.Select(i => i.Value));
                    }
                    // The lower annotation follows the last lower band value.
                    SeriesNameToAnnotationDict[lowerName].Y1 = lowerDataModels.Last().Value;
                }
            }
        }

        /// <summary> 取得標準差 </summary>
        private double GetStandardDeviation(List<DataModel> inputList, int startIndex, int endIndex)
        {
            // First pass: the mean of Close over the inclusive window startIndex..endIndex, with
            // each item read as a KDataModel.
            double sum = 0;

            for (int i = startIndex; i < endIndex + 1; i++)
            {
                sum += (inputList[i] as KDataModel).Close;
            }
            // The window length is endIndex-startIndex+1, which equals Period when called from
            // UpdateData.
            double mean = sum / (endIndex - startIndex + 1);
            double varianceSum = 0;
            // Second pass: the sum of squared differences from the mean.
            for (int i = startIndex; i < endIndex + 1; i++)
            {
                varianceSum += Math.Pow((inputList[i] as KDataModel).Close - mean, 2);
            }

            // Dividing by N rather than N-1 gives the population standard deviation.
            return Math.Sqrt(varianceSum / (endIndex - startIndex + 1));
        }

        /// <summary> 取得設定值字串(給檔案儲存用的) </summary>
        public override string GetSettingString()
        {
            // Any exception is logged and the method returns an empty string.
            try
            {
                Dictionary<string, string> settingDict = new Dictionary<string, string>();
                // Builds the key/value pairs that SetSettingString reads back; a missing setting
                // model gives a null value through the null-conditional.
                settingDict["IsVisible"] = IsVisible.ToString();
                settingDict["upperColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color")?.SettingColor.ToString();
                settingDict["middleColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color")?.SettingColor.ToString();
                settingDict["lowerColor"] = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color")?.SettingColor.ToString();
                settingDict["thickness"] = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value.ToString();
                // The period is taken from the Period property, not the parameter setting model,
                // so it is the value in effect on the chart.
                settingDict["period"] = Period.ToString();

                return SettingDictToString(settingDict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }

            return "";
        }

        /// <summary> 設置物件值 </summary>
        public override void SetSettingString(string setting)
        {
            // Any exception, such as a missing key or an IsVisible value that bool.Parse rejects,
            // is logged and ends the method, leaving only the changes made before it.
            try
            {
                Dictionary<string, string> settingDict = SettingStringToDict(setting);
                IsVisible = bool.Parse(settingDict["IsVisible"]);
                Color upperColor = GlobalFunction.GetStringColor(settingDict["upperColor"]);
                Color middleColor = GlobalFunction.GetStringColor(settingDict["middleColor"]);
                Color lowerColor = GlobalFunction.GetStringColor(settingDict["lowerColor"]);
                // A thickness or period that fails to parse becomes 0 and is then replaced by its
                // default below; for example, "abc" gives thickness 2 and period 3.
                int.TryParse(settingDict["thickness"], out int thickness);
                int.TryParse(settingDict["period"], out int period);

                // 防呆
                if (thickness == 0) thickness = DefaultThickness;
                if (period == 0) period = DefaultPeriod;

                // Setting models are looked up and updated only when present, so the dialog shows
                // the restored values.
                ColorSettingModel upperColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_upperString, "color");
                ColorSettingModel middleColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_middleString, "color");
                ColorSettingModel lowerColorSettingModel = StyleSettingManager.GetSettingModel<ColorSettingModel>(_lowerString, "color");
                ThicknessSettingModel thicknessSettingModel = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");
                ValueSettingModel periodSettingModel = ParamSettingManager.GetSettingModel<ValueSettingModel>("period", "period");

                if (upperColorSettingModel != null)
                    upperColorSettingModel.SettingColor = upperColor;

                if (middleColorSettingModel != null)
                    middleColorSettingModel.SettingColor = middleColor;

                if (lowerColorSettingModel != null)
                    lowerColorSettingModel.SettingColor = lowerColor;

                if (thicknessSettingModel != null)
                    thicknessSettingModel.Value = thickness;

                if (periodSettingModel != null)
                    periodSettingModel.Value = period;

                // The visibility is applied first, then the stored colours and thickness are
                // pushed onto the lines.
                OnVisibleChanged();
                _upperLineRenderableSeriesViewModel.Stroke = upperColor;
                _upperLineRenderableSeriesViewModel.StrokeThickness = thickness;
                _middleLineRenderableSeriesViewModel.Stroke = middleColor;
                _middleLineRenderableSeriesViewModel.StrokeThickness = thickness;
                _lowerLineRenderableSeriesViewModel.Stroke = lowerColor;
                _lowerLineRenderableSeriesViewModel.StrokeThickness = thickness;

                // 通知修改的線條顏色
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Stroke = upperColor;
                    (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Stroke = middleColor;
                    (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Stroke = lowerColor;
                    (SeriesNameToAnnotationDict[_upperString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(upperColor));
                    (SeriesNameToAnnotationDict[_middleString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(middleColor));
                    (SeriesNameToAnnotationDict[_lowerString] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(lowerColor));
                });

                // 通知修改的週期
                Period = period;
                // Period and SubTitle are set here and the band data is recomputed for the
                // applied period.
                SubTitle = Period.ToString();
                // Unlike the dialog path, the period is applied and the data recomputed every
                // time, even when the value has not changed.
                UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);  // 假資料建立完在做, 要不然LastVisibleRange會是錯的
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
        }
        #endregion
    }
}
