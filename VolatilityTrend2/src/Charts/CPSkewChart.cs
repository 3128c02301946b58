/*
 * Draws call and put skew for each month as two lines fed by one symbol. CreateLine records which
 * month a symbol belongs to and creates both suffixed lines; history and realtime data for that
 * symbol are then routed to both lines by rebuilding the suffixed names from the stored month.
 * DeleteLine removes both lines when given the bare month.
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
    /// Chart of call and put skew; one symbol supplies two lines suffixed " CSkew" and " PSkew".
    /// </summary>
    public class CPSkewChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Maps each data symbol to its bare month name, with no suffix; calling CreateLine again
        /// with the same symbol overwrites its month.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public CPSkewChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel
            , List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType
            , Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            this.ChartType = Chart.CPSkew;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutSkew");
        }

        /// <summary>
        /// strName is the bare month, and both line names are built from it, so a month "2403"
        /// gives the lines "2403 CSkew" and "2403 PSkew".
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            m_mapConvertToDisplayName[strSymbol] = strName;
            // Only the put line subscribes, so the shared symbol gets one subscription.
            base.CreateLine(strSymbol, strName + " CSkew", false);
            base.CreateLine(strSymbol, strName + " PSkew");
        }

        /// <summary>
        /// strMonth must be the same bare name passed to CreateLine, because both suffixed line
        /// names are rebuilt from it here.
        /// </summary>
        public override void DeleteLine(string strMonth)
        {
            base.DeleteLine(strMonth + " CSkew");
            base.DeleteLine(strMonth + " PSkew");
        }

        /// <summary>
        /// Each list goes to its own line with the same interval type; data for a symbol that was
        /// never mapped is dropped without drawing.
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrCSkewData, List<LineData> arrPSkewData, bool bIsComplete)
        {
            // Lines are marked drawable only when the symbol is mapped.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " CSkew");
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " PSkew");
            }
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " CSkew", enumType, arrCSkewData);
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " PSkew", enumType, arrPSkewData);
            }
            // History stays subscribed unless the chart is a lite chart, and this unsubscribe also
            // runs for symbols that are not mapped.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// Both values are drawn at the same timestamp, one on each line, and values for an
        /// unmapped symbol are ignored.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dCSkewValue, double dPSkewValue)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " CSkew", daTime, dCSkewValue);
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " PSkew", daTime, dPSkewValue);
            }
        }
    }
}
