/*
 * Shows the traded volume of a bound price indicator as columns on a hidden left Y axis that is
 * shared within its pane. UpdateData sums source volumes into time buckets sized by the period
 * type and rewrites the column series. UpdateSeriesInfo reports the value at a cursor index. A
 * VolumePaletteProvider, built from the price series' OHLC data and four up/down colours, colours
 * the columns. Those colours live in a style setting manager that the settings dialog edits and
 * that GetSettingString and SetSettingString serialise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Providers;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.ViewModels.Indicators
{
    internal class VolumnIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// The single column series: UpdateSeriesInfo reads its data, and SetPaletteProvider
        /// attaches colouring to it.
        /// </summary>
        private ColumnRenderableSeriesViewModel _columnRenderableSeriesViewModel;
        /// <summary>
        /// Kept so UpdateSeriesInfo can compare open and close on the price series; it stays null
        /// until SetPaletteProvider runs.
        /// </summary>
        private VolumePaletteProvider _paletteProvider;

        public override IndicatorType IndicatorType => IndicatorType.VOL;

        public Color DefaultUpWickColor { get; } = GlobalFunction.GetStringColor("#EF5350");
        /// <summary>
        /// The fill variants carry an alpha byte of 0x88, so the column bodies are about half
        /// opaque while the wick colours are solid.
        /// </summary>
        public Color DefaultUpFillColor { get; } = GlobalFunction.GetStringColor("#88EF5350");
        public Color DefaultDownWickColor { get; } = GlobalFunction.GetStringColor("#26A69A");
        public Color DefaultDownFillColor { get; } = GlobalFunction.GetStringColor("#8826A69A");

        public VolumnIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_VOL, periodType)
        {
            // Throws immediately when there is no parent pane, because the volume axis has to be
            // added to it.
            if (bindingIndicator.ParentChartPane == null)
                throw new Exception("bindingIndicator.ParentChartPane must not be null.");
            // The axis is added only if the pane has none with this id, so several volume
            // indicators in one pane share it.
            if (bindingIndicator.ParentChartPane.YAxes.FirstOrDefault(i => i.Id == "VolumeYAxis") is null)
            {
                var defaultBrush = Application.Current.FindResource("MajorGridLineBrush");
                // GrowBy (0, 3) adds three times the data range above the maximum, so the tallest
                // column reaches about a quarter of the pane height. The collapsed axis is not
                // drawn.
                var volumeAxisViewModel = new NumericAxisViewModel
                {
                    AxisAlignment = AxisAlignment.Left,
                    Visibility = Visibility.Collapsed,
                    Id = "VolumeYAxis",
                    GrowBy = new DoubleRange(0.0d, 3.0d),
                    StyleKey = "YAxisStyle"
                };
                bindingIndicator.ParentChartPane.YAxes.Add(volumeAxisViewModel);
            }
            // Volume values are shown as whole numbers.
            ValueFormat = "0";

            // The order matters: the series must be registered before UpdateData looks it up.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog("");
                // The style manager is handed to the dialog and edited in place, so a clone is
                // taken to restore if the user cancels.
                var backupSettingManager = StyleSettingManager.Clone();
                var view = OpenSettingWindow(
                    isDisplayParamString: false,
                    isDisplayStyle: true,
                    paramSettingManager: ParamSettingManager,
                    styleSettingManager: StyleSettingManager
                );

                // ShowDialog returns a nullable bool. Only an explicit true applies the settings,
                // and both false and null restore the backup.
                if (view.ShowDialog() == true)
                {
                    if ((view.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        // The colours are read from this view model's own manager, which the
                        // dialog edited, and a new palette provider replaces the old one.
                        var upWickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor;
                        var upFillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor;
                        var downWickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor;
                        var downFillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor;
                        SetPaletteProvider(new VolumePaletteProvider(
                            ((_bindingIndicator.RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>)!),
                            upWickColor,
                            downWickColor,
                            new SolidColorBrush(upFillColor),
                            new SolidColorBrush(downFillColor)
                        ));
                        WriteLog($"upwick:{upWickColor}, upfill:{upFillColor}, downwick:{downWickColor}, downfill:{downFillColor}");
                    }
                }
                else
                {
                    StyleSettingManager = backupSettingManager;
                    WriteLog("cancel");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);

                // Each row holds a down column and then an up column. The row and column keys used
                // here must match the lookups in the dialog, reset, palette and serialisation
                // code.
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownWickColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("downfill", "", DefaultDownFillColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultUpWickColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "", DefaultUpFillColor));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void InitializeRenderable()
        {
            try
            {
                _columnRenderableSeriesViewModel = new ColumnRenderableSeriesViewModel();
                // Bound to the shared volume axis that the constructor creates.
                _columnRenderableSeriesViewModel.YAxisId = "VolumeYAxis";
                // UpdateData looks the series up under the literal name "Default", so the name
                // registered here must match that for updates to reach this series.
                var defaultSeries = new XyDataSeries<DateTime, double>
                {
                    SeriesName = GlobalDefine.STRING_DEFAULT,
                };
                // 부착하려는 데이터와 데이터 관리 방식 일치 시키기
                SeriesNameToDataSeriesDict[defaultSeries.SeriesName] = defaultSeries;
                _columnRenderableSeriesViewModel.DataSeries = defaultSeries;

                RenderableSeriesViewModels.Add(_columnRenderableSeriesViewModel);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Volume creates no annotation.
        /// </summary>
        protected override void InitializeAnnotation()
        {
        }

        public override void UpdateSeriesInfo(int index)
        {
            // Clamps the index to the series bounds: with 10 points, -3 becomes 0 and 12 becomes
            // 9. With no points the index becomes -1, and the range check below skips the update.
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _columnRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _columnRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The single "vol" info entry is created on the first call and found again through its
            // alias afterwards.
            if (SeriesInfos.Count == 0)
            {
                var seriesInfo = new SeriesInfoModel("vol", "");
                AliasToSeriesInfoDict[seriesInfo.Alias] = seriesInfo;

                SeriesInfos.Add(seriesInfo);
            }
            if (index >= 0 && index < _columnRenderableSeriesViewModel.DataSeries.Count)
            {
                if (_columnRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> xyDataSeries)
                {
                    AliasToSeriesInfoDict["vol"].Value = xyDataSeries.YValues[index].ToString();
                    if (_paletteProvider != null)
                    {
                        // A bar counts as up when its close is at least its open, read from the
                        // price series at the same index, and every info entry gets that colour.
                        var color = _paletteProvider.PriceSeries.CloseValues[index] >= _paletteProvider.PriceSeries.OpenValues[index] ? DefaultUpWickColor : DefaultDownWickColor;
                        foreach (var item in SeriesInfos)
                        {
                            item.ValueColor = new SolidColorBrush(color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the setting models change here; the series' palette provider is rebuilt only when
        /// the dialog is confirmed or SetSettingString runs.
        /// </summary>
        public override void SetDefaultStyle()
        {
            WriteLog("");
            StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpWickColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultUpFillColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownWickColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = DefaultDownFillColor;
        }

        /// <summary>
        /// Volume has no parameters, so there is nothing to reset.
        /// </summary>
        public override void SetDefaultParam()
        {
        }

        protected override void UpdateData(int fakeDataCount)
        {
            if (fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }

            string seriesName = "Default";
            // 기존 바인드 지표 데이터 계산해서 갱신
            if (SeriesNameToDataSeriesDict.ContainsKey(seriesName))
            {
                var xyDataSeries = SeriesNameToDataSeriesDict[seriesName] as XyDataSeries<DateTime, double>;
                if (xyDataSeries is not null && _bindingIndicator.SourceDataDict is not null)
                {
                    // A sorted dictionary keeps the buckets in time order for the append and
                    // merges entries that fall on the same time. Placeholder points go in first,
                    // and any source bucket at the same time adds onto them.
                    var firstData = new SortedDictionary<DateTime, DataModel>();
                    foreach (var fakeData in CreateFakeDatas<DataModel>(fakeDataCount))
                    {
                        firstData[fakeData.TradingTime] = fakeData;
                    }
                    foreach (var item in _bindingIndicator.SourceDataDict.Values)
                    {
                        var time = item.TradingTime;
                        // The minute is rounded up to the next multiple of the period's integer
                        // value: with 5, 10:07 becomes 10:10 and 10:10 stays as it is. Only the
                        // minute field is adjusted.
                        var remainder = time.Minute % (int)PeriodType;
                        if (remainder != 0)
                        {
                            time = time.AddMinutes((int)PeriodType - remainder);
                        }

                        // Volumes in one bucket are summed: 10:06 with 100 and 10:08 with 50 both
                        // land on 10:10, giving 150.
                        if (firstData.ContainsKey(time))
                        {
                            firstData[time].Value += item.Value;
                        }
                        else
                        {
                            firstData[time] = new DataModel()
                            {
                                TradingTime = time,
                                Value = item.Value,
                            };
                        }
                    }
                    // One suspended block clears and refills the series, so the chart redraws
                    // once.
                    using (xyDataSeries.SuspendUpdates())
                    {
                        xyDataSeries.Clear();
                        xyDataSeries.Append(firstData.Select(i => i.Key), firstData.Select(i => i.Value.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the provider to the column series and keeps it for the colour lookups in
        /// UpdateSeriesInfo.
        /// </summary>
        public void SetPaletteProvider(VolumePaletteProvider paletteProvider)
        {
            WriteLog("");
            _columnRenderableSeriesViewModel.PaletteProvider = paletteProvider;
            _paletteProvider = paletteProvider;
        }

        public override string GetSettingString()
        {
            try
            {
                // Colours are stored as Color.ToString text under the same keys that
                // SetSettingString reads back.
                var dict = new Dictionary<string, string>()
                {
                    { nameof(IsVisible), IsVisible.ToString() },
                    { "downfill", StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill")?.SettingColor.ToString() },
                    { "upfill", StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill")?.SettingColor.ToString() },
                    { "downwick", StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick")?.SettingColor.ToString() },
                    { "upwick", StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick")?.SettingColor.ToString() },
                };
                return SettingDictToString(dict);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            // Reached only after an exception has been logged.
            return "";
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                var dict = SettingStringToDict(setting);

                // A missing key or bad value throws and is only logged, and any assignment made
                // before the failure, such as IsVisible, stays in effect.
                IsVisible = bool.Parse(dict[nameof(IsVisible)]);

                var downFillColor = GlobalFunction.GetStringColor(dict["downfill"]);
                var upFillColor = GlobalFunction.GetStringColor(dict["upfill"]);
                var downWickColor = GlobalFunction.GetStringColor(dict["downwick"]);
                var upWickColor = GlobalFunction.GetStringColor(dict["upwick"]);
                StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = downFillColor;
                StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = upFillColor;
                StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = downWickColor;
                StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = upWickColor;
                // The palette is rebuilt from the parsed colours, with the wicks as colours and
                // the fills as new solid brushes.
                SetPaletteProvider(new VolumePaletteProvider(
                    ((_bindingIndicator.RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>)!),
                    upWickColor,
                    downWickColor,
                    new SolidColorBrush(upFillColor),
                    new SolidColorBrush(downFillColor)
                ));
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
    }
}
