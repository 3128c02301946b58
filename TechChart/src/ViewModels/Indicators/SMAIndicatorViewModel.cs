/*
 * Computes a single-line indicator for a bound price indicator by passing its source values and
 * Period to IndicatorDataParser.ParseToSMA and writing the result into the series keyed "Default".
 * The colour, default period and style title are supplied as overrides to
 * OneLineParamIndicatorViewModel.
 */
using TechChart.Enums;
using TechChart.Models;
using TechChart.Utilities;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace TechChart.ViewModels.Indicators
{
    internal class SMAIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Sma;
        public override Color DefaultColor => GlobalFunction.GetStringColor("#FFFFD166");
        public override int DefaultPeriod => 3;
        public override string ColorSettingTitle => GlobalDefine.STYLE_SMA;


        /// <summary>
        /// UpdateData runs after the base constructor, so it computes with whatever that
        /// constructor has set up.
        /// </summary>
        public SMAIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, PeriodType periodType)
               : base(bindingIndicator, GlobalDefine.TITLE_SMA, periodType)
        {
            UpdateData();
        }

        protected override void UpdateData()
        {
            // An empty source resets the series; unlike the SKD indicator, there is no check
            // against Period.
            if (BindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }
            var key = "Default";
            // Nothing is drawn unless a data series is registered under "Default" and is an
            // XyDataSeries<DateTime, double>.
            if (SeriesNameToDataSeriesDict.ContainsKey(key) && SeriesNameToDataSeriesDict[key] is XyDataSeries<DateTime, double> dataSeries)
            {
                var sourceDataList = BindingIndicator.SourceDataDict.Values.ToList();
                List<DataModel> dataList = new List<DataModel>();
                var templateList = IndicatorDataParser.ParseToSMA(sourceDataList, Period);
                // The CurrentFakeDataCache points go first so the line aligns with the bound
                // indicator's data before GetPeriodData filters it.
                dataList.AddRange(BindingIndicator.CurrentFakeDataCache);
                dataList.AddRange(templateList);
                dataList = GetPeriodData(dataList);
                using (dataSeries.SuspendUpdates())
                {
                    dataSeries.Clear();
                    dataSeries.Append(dataList.Select(i => i.TradingTime), dataList.Select(i => i.Value));
                }
                SeriesNameToAnnotationDict[key].Y1 = dataList.Last().Value;
            }
        }
    }
}
