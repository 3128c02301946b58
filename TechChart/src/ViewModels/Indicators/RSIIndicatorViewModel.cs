/*
 * Computes an RSI line from the bound price indicator's source data and redraws one chart series
 * with it. The constructor fills the series right away through UpdateData. UpdateData clears
 * everything when there is no source data. Otherwise it parses the source with the current Period
 * and puts the bound indicator's fake-data cache in front of the result. It then trims the list
 * with GetPeriodData, replaces the "Default" series contents, and moves the matching annotation to
 * the last value.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

using SciChart.Charting.Model.DataSeries;
using TechChart.Models;
using TechChart.Enums;
using TechChart.Utilities;

namespace TechChart.ViewModels.Indicators
{
    internal class RSIIndicatorViewModel : OneLineParamIndicatorViewModel
    {
        #region Property

        public override IndicatorType IndicatorType { get => IndicatorType.Rsi; }
        public override Color DefaultColor { get => GlobalFunction.GetStringColor("#FF2196F3"); }
        public override int DefaultPeriod { get => 3; }
        public override string ColorSettingTitle { get => GlobalDefine.STYLE_RSI; }

        #endregion

        #region Constructor

        public RSIIndicatorViewModel(
            PriceIndicatorViewModel bindingIndicator,
            PeriodType periodType)
            : base(
                  bindingIndicator,
                  GlobalDefine.TITLE_RSI,
                  periodType)
        {
            // Runs once at construction, so the series holds data before any later refresh calls
            // UpdateData.
            UpdateData();
        }

        #endregion

        #region Private Method

        protected override void UpdateData()
        {
            if (BindingIndicator.SourceDataDict.Values.Count == 0)
            {
                ResetData();
                return;
            }

            string key = "Default";


            // Only the "Default" entry is refreshed; if it is absent or is not a DateTime/double
            // XY series, the method does nothing.
            if (SeriesNameToDataSeriesDict.ContainsKey(key))
            {
                if (SeriesNameToDataSeriesDict[key] is XyDataSeries<DateTime, double> sender)
                {
                    List<DataModel> sourceDataSource = BindingIndicator.SourceDataDict.Values.ToList();
                    List<DataModel> otherDataSource = null;

                    if (sender != null)
                    {
                        List<DataModel> dataSource = new List<DataModel>();
                        otherDataSource = IndicatorDataParser.ParseToRSI(sourceDataSource, Period);
                        // Fake cache points are added before the parsed RSI points, and
                        // GetPeriodData then filters the combined list.
                        dataSource.AddRange(BindingIndicator.CurrentFakeDataCache);
                        dataSource.AddRange(otherDataSource);
                        dataSource = GetPeriodData(dataSource);

                        // Suspending updates makes the Clear and Append show as one change instead
                        // of briefly drawing an empty series.
                        using (sender.SuspendUpdates())
                        {
                            sender.Clear();
                            sender.Append(dataSource.Select(i => i.TradingTime), dataSource.Select(i => i.Value));
                        }

                        // The horizontal annotation follows the value of the last point after
                        // period filtering.
                        SeriesNameToAnnotationDict[key].Y1 = dataSource.Last().Value;
                    }
                }
            }

        }

        #endregion
    }
}
