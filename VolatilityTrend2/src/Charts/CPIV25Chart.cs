/*
 * Draws two lines per month, "<month> CIV25" and "<month> PIV25", both fed by the same quote
 * symbol. CreateLine maps the symbol to the month and creates both lines in the base class.
 * History and realtime calls carry separate call and put values, and the map routes them to the
 * matching suffixed line. Symbols without a map entry draw nothing.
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
    public class CPIV25Chart : TechnicalChartViewModel
    {
        /// <summary>
        /// Links each quote symbol to the month name that prefixes both of its line names.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public CPIV25Chart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel
            , List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType
            , Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            this.ChartType = Chart.CPIV25;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutIV25");
        }

        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            m_mapConvertToDisplayName[strSymbol] = strName;
            // The first line passes false for bNeedToSubQuote and the second keeps the default, so
            // the base receives the quote request for the shared symbol through only one of the
            // two calls.
            base.CreateLine(strSymbol, strName + " CIV25", false);
            base.CreateLine(strSymbol, strName + " PIV25");
        }

        /// <summary>
        /// Both suffixed lines are removed through the base class.
        /// </summary>
        public override void DeleteLine(string strMonth)
        {
            base.DeleteLine(strMonth + " CIV25");
            base.DeleteLine(strMonth + " PIV25");
        }

        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrCIV25Data, List<LineData> arrPIV25Data, bool bIsComplete)
        {
            // The completion flag is applied only when the symbol is mapped to a line.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " CIV25");
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " PIV25");
            }
            // Call and put histories come as separate lists and are drawn on their own lines.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " CIV25", enumType, arrCIV25Data);
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " PIV25", enumType, arrPIV25Data);
            }
            // The history subscription is released here only in LiteChart mode.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// One realtime tick carries both values at the same time, drawn onto the two lines.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dCIV25Value, double dPIV25Value)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " CIV25", daTime, dCIV25Value);
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " PIV25", daTime, dPIV25Value);
            }
        }
    }
}
