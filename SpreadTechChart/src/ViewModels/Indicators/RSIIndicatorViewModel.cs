using Puzzle.Predefine.Command;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// RSI line indicator tied to a price indicator: it takes the price indicator's source data,
    /// computes RSI over the configured period, and draws it as a single line series with a value
    /// annotation.
    /// </summary>
    class RSIIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.RSI;
        public override Color DefaultColor => GlobalFunction.GetStringColor("#FF2196F3");

        /// <summary>
        /// The period starts at 3 and is also the value restored by the parameter reset command.
        /// </summary>
        public override int DefaultPeriod => 3;

        public RSIIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
            :base(bindingIndicator, GlobalDefine.TITLE_RSI, periodType)
        {
            // One-day charts get no placeholder points, while other period types start with as
            // many as the bound price indicator uses.
            UpdateData((PeriodType == PeriodType.OneDay) ? 0 : bindingIndicator.FakeDataCount);
        }


        /// <summary>
        /// Builds the style grid (colour and thickness) and the parameter grid (period), each with
        /// a reset command. Failures are logged and swallowed, so the managers may be left partly
        /// set up.
        /// </summary>
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_RSI);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", string.Empty, DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", string.Empty, DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);

                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", string.Empty, DefaultPeriod));

                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "InitializeSettingManager");
            }
        }


        protected override void UpdateData(int fakeDataCount)
        {
            // A fake count of -1 or a price indicator with no source data clears the indicator
            // instead of plotting.
            if(fakeDataCount == -1 || _bindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }

            // The single RSI line is stored under this key; if it is absent, nothing is updated.
            string key = "Default";
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                XyDataSeries<DateTime, double> rsiDataSeies = SeriesNameToDataSeriesDict[key] as XyDataSeries<DateTime, double>;
                List<DataModel> originData = _bindingIndicator.SourceDataDict.Values.ToList();

                if (rsiDataSeies != null)
                {
                    // Placeholder points go first and the RSI values are appended after them, so
                    // the placeholders always lead the series.
                    List<DataModel> fakeData = CreateFakeDatas<DataModel>(fakeDataCount);
                    List<DataModel> rsiData = IndicatorDataParser.ParseToRSI(originData, Period);

                    fakeData.AddRange(rsiData);

                    fakeData = GetPeriodData(fakeData);
                    // Suspending updates makes the clear and append reach the chart as a single
                    // redraw.
                    using (rsiDataSeies.SuspendUpdates())
                    {
                        rsiDataSeies.Clear();
                        rsiDataSeies.Append(fakeData.Select(i => i.TradingTime), fakeData.Select(i => i.Value));
                    }

                    // The annotation follows the newest RSI value.
                    SeriesNameToAnnotationDict[key].Y1 = fakeData.Last().Value;
                }
            }
        }
    }
}
