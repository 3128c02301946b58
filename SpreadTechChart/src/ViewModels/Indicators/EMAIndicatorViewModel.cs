/*
 * Computes an exponential moving average line from the bound price indicator's source data and
 * shows it in a chart data series, with an annotation marking the latest value. The constructor
 * loads data straight away. The settings setup builds a style grid (color and thickness) and a
 * parameter grid (period), and each grid gets a reset command. On refresh, the code clears the
 * series when asked to reset; otherwise it adds placeholder points, appends the averages, filters
 * by period and replaces the series contents in one suspended update.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using System;
using System.Linq;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    class EMAIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        public override IndicatorType IndicatorType { get { return IndicatorType.EMA; } }
        public override Color DefaultColor { get { return GlobalFunction.GetStringColor("#FFFE841F"); } }
        public override int DefaultPeriod { get { return 3; } }
        /// <summary>
        /// Passed together with Period to the EMA parser on each refresh, but not offered in the
        /// parameter grid built below.
        /// </summary>
        public int Smooth { get; set; } = 2;

        public EMAIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_EMA, periodType)
        {
            // Daily charts get no placeholder points, while other periods take the bound
            // indicator's FakeDataCount.
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_EMA);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex) { WriteLog($"{ex}", true, "InitializeSettingManager"); }
        }

        protected override void UpdateData(int fakeDataCount)
        {
            // A count of -1 or an empty source dictionary clears the line instead of computing
            // averages.
            if (fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }
            var key = "Default";
            // Only the "Default" series is refreshed, and nothing happens if that key is absent.
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                var dataSeries = SeriesNameToDataSeriesDict[key] as XyDataSeries<DateTime, double>;
                var dataModels = _bindingIndicator.SourceDataDict.Values.ToList();
                if (dataSeries != null)
                {
                    var fakeData = CreateFakeDatas<DataModel>(fakeDataCount);
                    var emaData = IndicatorDataParser.ParseToEMA(dataModels, Period, Smooth);
                    // The placeholder points go first and the averages follow, and the whole list
                    // is then filtered by period.
                    fakeData.AddRange(emaData);
                    fakeData = GetPeriodData(fakeData);
                    // Suspending updates lets the clear and the append reach the chart as one
                    // change.
                    using (dataSeries.SuspendUpdates())
                    {
                        dataSeries.Clear();
                        dataSeries.Append(fakeData.Select(i => i.TradingTime), fakeData.Select(i => i.Value));
                    }
                    // Moves the annotation to the newest point's value, so the marker follows the
                    // latest average.
                    SeriesNameToAnnotationDict[key].Y1 = (IComparable)fakeData.Last().Value;
                }
            }
        }
    }
}
