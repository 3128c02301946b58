/*
 * Draws the difference between call and put as one line per symbol, under the name given to
 * CreateLine. History and realtime values are looked up by symbol in the name map and drawn on the
 * mapped line, while values for any symbol not yet created are dropped. When history completes,
 * the line is marked drawable.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    /// <summary>
    /// Chart of the difference between call and put; one line per symbol, named as passed in.
    /// </summary>
    public class CPSkewDifferenceChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Maps each symbol to its line name exactly as passed, with no suffix, so the map key and
        /// the line are one to one.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public CPSkewDifferenceChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel
            , List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType
            , Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            this.ChartType = Chart.CPSkewDifference;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.DifferenceBetweenCallAndPut");
        }

        /// <summary>
        /// Unlike the two-line charts, the caller's subscription choice is passed straight through
        /// to the single line.
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            m_mapConvertToDisplayName[strSymbol] = strName;
            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        /// <summary>
        /// The completion flag marks the line drawable only for a mapped symbol, and history for an
        /// unmapped symbol draws nothing.
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
            }
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
            }
            // History stays subscribed unless the chart is a lite chart.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// A realtime value is drawn only once CreateLine has mapped the symbol; earlier values are
        /// lost.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }

    }
}
