/*
 * Computes a simple moving average of a bound price indicator's source values and shows it as one
 * line with a value annotation. The setting managers expose colour and thickness as style settings
 * and the averaging period as the only parameter, and their reset commands are wired to the
 * default setters. UpdateData clears and rebuilds the whole series on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.DataSeries;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;

namespace SpreadTechChart.ViewModels.Indicators
{
    internal class SMAIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.SMA;

        public override System.Windows.Media.Color DefaultColor => GlobalFunction.GetStringColor("#FFFFD166");

        /// <summary>
        /// Seeds the period setting's value when the setting managers are built.
        /// </summary>
        public override int DefaultPeriod => 3;


        public SMAIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType) : base(bindingIndicator, GlobalDefine.TITLE_SMA, periodType)
        {
            // Daily charts get no leading placeholder points, while other periods use the bound
            // indicator's placeholder count.
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();
                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_SMA);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);

                ParamSettingManager = new IndicatorSettingManager();
                ParamSettingManager.AddRow("period", GlobalDefine.PARAM_PERIOD);
                ParamSettingManager.AddColumn("period", new ValueSettingModel("period", "", DefaultPeriod));
                ParamSettingManager.ResetCommand = new RelayCommand(SetDefaultParam);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        protected override void UpdateData(int fakeDataCount)
        {
            // A count of -1 or an empty source clears the series instead of computing it.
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
                var sourceDatas = _bindingIndicator.SourceDataDict.Values.ToList();
                if (xyDataSeries != null)
                {
                    // Placeholder points go first, then the SMA values computed over Period, and
                    // the combined list then passes through GetPeriodData.
                    var fakeDatas = CreateFakeDatas<DataModel>(fakeDataCount);
                    var smaDataList = IndicatorDataParser.ParseToSMA(sourceDatas, Period);
                    fakeDatas.AddRange(smaDataList);
                    fakeDatas = GetPeriodData(fakeDatas);
                    // Clearing and appending inside one suspended block avoids redrawing the empty
                    // series in between.
                    using (xyDataSeries.SuspendUpdates())
                    {
                        xyDataSeries.Clear();
                        xyDataSeries.Append(fakeDatas.Select(i => i.TradingTime), fakeDatas.Select(i => i.Value));
                    }
                    // The annotation marks the most recent average, which requires an annotation
                    // registered under the same series name.
                    SeriesNameToAnnotationDict[seriesName].Y1 = fakeDatas.Last().Value;
                }
            }
        }
    }
}
