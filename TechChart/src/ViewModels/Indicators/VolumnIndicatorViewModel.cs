/*
 * Builds a volume column series for a price indicator. The constructor adds the volume Y axis to
 * the price pane if it lacks one. It then creates one column renderable over a single default
 * XyDataSeries, builds the colour settings and fills the data. UpdateData sums the bound
 * indicator's source bars into period buckets seeded with placeholders. UpdateSeriesInfo reads a
 * clamped index from that series and colours the info text by the close and open of the price
 * series held by the palette provider. The settings dialog, SetSettingString and SetDefaultStyle
 * write the colours, and ApplyColors turns them into a new VolumePaletteProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Providers;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// Volume bars drawn as columns on the hidden volume axis of the price pane, coloured by
    /// whether each candle closed at or above its open. The same as SpreadTechChart's copy.
    /// </summary>
    internal class VolumnIndicatorViewModel : BindingIndicatorViewModel
    {
        /// <summary>
        /// Its DataSeries is the default series also registered in SeriesNameToDataSeriesDict, so
        /// UpdateData and UpdateSeriesInfo work on the same points.
        /// </summary>
        private ColumnRenderableSeriesViewModel _columnRenderableSeriesViewModel;
        /// <summary>
        /// Kept alongside the renderable's PaletteProvider so UpdateSeriesInfo can read its
        /// PriceSeries; while it is null the info text keeps its current colour.
        /// </summary>
        private VolumePaletteProvider _paletteProvider;

        public override IndicatorType IndicatorType => IndicatorType.Vol;

        /// <summary>
        /// These defaults feed InitializeSettingManager and SetDefaultStyle, and the two wick
        /// defaults also colour the info value.
        /// </summary>
        public Color DefaultUpWickColor { get; } = GlobalFunction.GetStringColor("#EF5350");
        public Color DefaultUpFillColor { get; } = GlobalFunction.GetStringColor("#88EF5350");
        public Color DefaultDownWickColor { get; } = GlobalFunction.GetStringColor("#26A69A");
        public Color DefaultDownFillColor { get; } = GlobalFunction.GetStringColor("#8826A69A");

        public VolumnIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
            : base(bindingIndicator, GlobalDefine.TITLE_VOL, periodType)
        {
            // The volume axis is shared per pane: added once, hidden, and grown so the columns
            // stay in the lower part of the pane.
            var pane = bindingIndicator.ParentChartPane;
            // The lookup by axis id stops a second volume indicator on the same pane from adding a
            // duplicate axis; a null pane skips axis setup entirely.
            if (pane != null && pane.YAxes.FirstOrDefault(i => i.Id == GlobalDefine.VOL_AXISID) == null)
            {
                pane.AddYAxis(GlobalDefine.VOL_AXISID);
            }
            // Format "0" shows the volume as a whole number, so 1234.6 shows as "1235".
            ValueFormat = "0";
            // InitializeRenderable must run before UpdateData, which looks up the default series
            // that it registers and returns early without it.
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
            UpdateData();
        }

        protected override void OnEditSetting()
        {
            try
            {
                WriteLog();
                // The dialog edits StyleSettingManager in place, so this clone is the only way to
                // undo a cancelled edit.
                var backupSettingManager = StyleSettingManager.Clone();
                var view = OpenSettingWindow(null, StyleSettingManager);
                if (view.ShowDialog() == true)
                {
                    // Colours reach the palette only on OK; ApplyColors reads this object's
                    // StyleSettingManager, not the view's.
                    if ((view.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        ApplyColors();
                    }
                }
                else
                {
                    // Only the settings need restoring on cancel, because the palette was not
                    // touched.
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
                // The row and column keys set here ("fill"/"wick" with "upfill", "downwick" and so
                // on) are the ones ApplyColors, SetDefaultStyle and the setting string methods
                // read back.
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownWickColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("downfill", "", DefaultDownFillColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultUpWickColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "", DefaultUpFillColor));
                // Reset only writes the default colours into the settings; the columns change
                // colour once ApplyColors runs after the dialog's OK.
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
                // This YAxisId ties the columns to the axis added in the constructor.
                _columnRenderableSeriesViewModel = new ColumnRenderableSeriesViewModel { YAxisId = GlobalDefine.VOL_AXISID };
                var defaultSeries = new XyDataSeries<DateTime, double> { SeriesName = GlobalDefine.STRING_DEFAULT };
                SeriesNameToDataSeriesDict[defaultSeries.SeriesName] = defaultSeries;
                _columnRenderableSeriesViewModel.DataSeries = defaultSeries;
                RenderableSeriesViewModels.Add(_columnRenderableSeriesViewModel);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void InitializeAnnotation()
        {
        }

        public override void UpdateSeriesInfo(int index)
        {
            // Clamping maps an out-of-range index to the nearest end: with 10 points, -3 becomes 0
            // and 12 becomes 9. On an empty series the index ends at -1 and the range check below
            // skips the value update.
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _columnRenderableSeriesViewModel.DataSeries.Count)
            {
                index = _columnRenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // The single "vol" entry is created on the first call and then reached through its
            // alias.
            if (SeriesInfos.Count == 0)
            {
                var seriesInfo = new SeriesInfoModel("vol", "");
                AliasToSeriesInfoDict[seriesInfo.Alias] = seriesInfo;
                SeriesInfos.Add(seriesInfo);
            }
            if (index >= 0 && index < _columnRenderableSeriesViewModel.DataSeries.Count &&
                _columnRenderableSeriesViewModel.DataSeries is XyDataSeries<DateTime, double> xyDataSeries)
            {
                AliasToSeriesInfoDict["vol"].Value = xyDataSeries.YValues[index].ToString(ValueFormat);
                if (_paletteProvider?.PriceSeries != null && index < _paletteProvider.PriceSeries.Count)
                {
                    // The price bar at the same index decides the colour: close 101 over open 100
                    // gives the up wick colour, and an equal close and open also counts as up.
                    var color = _paletteProvider.PriceSeries.CloseValues[index] >= _paletteProvider.PriceSeries.OpenValues[index] ? DefaultUpWickColor : DefaultDownWickColor;
                    foreach (var item in SeriesInfos)
                    {
                        // Every info entry gets the same brush.
                        item.ValueColor = new SolidColorBrush(color);
                    }
                }
            }
        }

        public override void SetDefaultStyle()
        {
            WriteLog();
            StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpWickColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultUpFillColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownWickColor;
            StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = DefaultDownFillColor;
        }

        public override void SetDefaultParam()
        {
        }

        /// <summary>
        /// Rebuilds the columns from the price bars: the price's placeholders first, then each
        /// bar's volume summed into its period bucket.
        /// </summary>
        protected override void UpdateData()
        {
            // Nothing is rebuilt if the default series is missing or is not a DateTime/double XY
            // series.
            if (!(SeriesNameToDataSeriesDict.TryGetValue(GlobalDefine.STRING_DEFAULT, out var series) &&
                  series is XyDataSeries<DateTime, double> xyDataSeries))
            {
                return;
            }
            // A sorted dictionary yields the bucket times in ascending order, so the series is
            // appended in time order.
            var buckets = new SortedDictionary<DateTime, DataModel>();
            // The placeholder count follows the bound indicator's fake data cache, and is zero
            // when that cache is null.
            foreach (var fakeData in CreateFakeDatas<DataModel>(BindingIndicator.CurrentFakeDataCache?.Count ?? 0))
            {
                buckets[fakeData.TradingTime] = fakeData;
            }
            // ToList takes a snapshot of the source values before iterating.
            foreach (var item in BindingIndicator.SourceDataDict.Values.ToList())
            {
                var time = GetFormatTimeByPeriod(item.TradingTime);
                // A bucket whose value is NaN, such as a placeholder, is replaced rather than
                // summed into, since NaN plus anything stays NaN. For example, bars of 300 and 200
                // that map to one period time give a column of 500.
                if (buckets.TryGetValue(time, out var bucket) && !double.IsNaN(bucket.Value))
                {
                    bucket.Value += item.Value;
                }
                else
                {
                    buckets[time] = new DataModel { TradingTime = time, Value = item.Value };
                }
            }
            // Suspending updates makes the clear and the append show as one change.
            using (xyDataSeries.SuspendUpdates())
            {
                xyDataSeries.Clear();
                xyDataSeries.Append(buckets.Keys, buckets.Values.Select(i => i.Value));
            }
        }

        public void SetPaletteProvider(VolumePaletteProvider paletteProvider)
        {
            WriteLog();
            // The renderable uses the provider to colour the columns, and the field lets
            // UpdateSeriesInfo reach its price series.
            _columnRenderableSeriesViewModel.PaletteProvider = paletteProvider;
            _paletteProvider = paletteProvider;
        }

        private void ApplyColors()
        {
            var upWickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor;
            var upFillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor;
            var downWickColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor;
            var downFillColor = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor;
            // The price series is cast with "as", so a non-OHLC series is passed as null; the wick
            // colours go in as colours and the fill colours as brushes.
            SetPaletteProvider(new VolumePaletteProvider(BindingIndicator.RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>,
                upWickColor, downWickColor, new SolidColorBrush(upFillColor), new SolidColorBrush(downFillColor)));
            WriteLog($"upwick:{upWickColor}, upfill:{upFillColor}, downwick:{downWickColor}, downfill:{downFillColor}");
        }

        public override string GetSettingString()
        {
            try
            {
                // The keys match those SetSettingString reads, and a missing setting model stores
                // a null value.
                var dict = new Dictionary<string, string>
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
            // An empty string is returned only after a failure has been logged.
            return "";
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                var dict = SettingStringToDict(setting);
                // A missing key or an unparsable value throws and is caught below. Settings
                // assigned before the failure stay set, and ApplyColors does not run.
                IsVisible = bool.Parse(dict[nameof(IsVisible)]);
                StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = GlobalFunction.GetStringColor(dict["downfill"]);
                StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = GlobalFunction.GetStringColor(dict["upfill"]);
                StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = GlobalFunction.GetStringColor(dict["downwick"]);
                StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = GlobalFunction.GetStringColor(dict["upwick"]);
                // Visibility is applied first, then ApplyColors rebuilds the palette from the
                // colours just loaded.
                OnVisibleChanged();
                ApplyColors();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
    }
}
