/*
 * Draws an exponential moving average line over a price indicator. On each source update,
 * UpdateData computes the average from the source's data using the current Period and Smooth. It
 * puts the source's fake-data cache in front of the result, thins it to the bar period, and
 * replaces the line's points. It then moves the value annotation to the last value. When the
 * source has no data, it resets instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using Puzzle.Predefine.Command;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    class EMAIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.Ema;
        public override Color DefaultColor => GlobalFunction.GetStringColor("#FFFE841F");
        public override int DefaultPeriod => 3;
        public override string ColorSettingTitle => GlobalDefine.STYLE_EMA;

        /// <summary>
        /// Passed to the EMA parser together with Period; no setting row in the dialog edits it.
        /// </summary>
        public int Smooth { get; set; } = 2;

        #region constructor
        public EMAIndicatorViewModel(PriceIndicatorViewModel bindingIndicator,
            PeriodType periodType) :
            base(bindingIndicator, GlobalDefine.TITLE_EMA, periodType)
        {
            // Runs after the base constructors have created the series, annotation and settings,
            // so the line has data before the first source update arrives.
            UpdateData();
        }
        #endregion

        #region read data
        protected override void UpdateData()
        {
            if (BindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }

            string singleKey = "Default";
            // If no series is registered under this key, the update does nothing.
            if (SeriesNameToDataSeriesDict.ContainsKey(singleKey))
            {
                XyDataSeries<DateTime, double> dataSerie = SeriesNameToDataSeriesDict[singleKey] as XyDataSeries<DateTime, double>;
                List<DataModel> values = BindingIndicator.SourceDataDict.Values.ToList();
                if (dataSerie != null)
                {
                    List<DataModel> sumDatas = new List<DataModel>();
                    List<DataModel> emaDatas = IndicatorDataParser.ParseToEMA(values, Period, Smooth);
                    sumDatas.AddRange(BindingIndicator.CurrentFakeDataCache);
                    sumDatas.AddRange(emaDatas);
                    sumDatas = GetPeriodData(sumDatas);
                    // Suspending updates makes the clear and the append reach the chart as a
                    // single change instead of two redraws.
                    using (dataSerie.SuspendUpdates())
                    {
                        dataSerie.Clear();
                        dataSerie.Append(
                            sumDatas.Select(i => i.TradingTime),
                            sumDatas.Select(i => i.Value));
                    }
                    SeriesNameToAnnotationDict[singleKey].Y1 = sumDatas.Last().Value;
                }
            }
        }
        #endregion
    }
}
