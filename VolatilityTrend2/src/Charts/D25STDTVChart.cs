/*
 * Draws a pair of lines for each symbol on the base technical chart: D25CSTDTV for the call tail
 * and D25PSTDTV for the put tail. CreateLine maps the symbol to its display name in
 * m_mapConvertToDisplayName and creates the pair. The history and realtime methods later read that
 * mapping back to address both lines by name. Batches and ticks for symbols never passed to
 * CreateLine are skipped, although lite mode still releases their history subscription.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    public class D25STDTVChart : TechnicalChartViewModel
    {
        /// <summary>
        /// strSymbol == > strName
        /// Key  === strSymbol
        /// 建立原始資料，之後補線的時候用
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public D25STDTVChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            // The constructor fixes the chart type and reads the title from the language resources
            // under this chart's key.
            ChartType = Chart.D25STDTV;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.D25STDTV");
        }

        /// <summary>
        /// 建立 Line
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // The mapping is written first and overwrites any earlier entry for the symbol. The
            // line names come from it plus a suffix; for example, "Far" becomes "Far D25CSTDTV"
            // and "Far D25PSTDTV". DeleteLine must receive the same display name for its names to
            // match.
            m_mapConvertToDisplayName[strSymbol] = strName;

            //處理 CTail
            base.CreateLine(strSymbol, $"{strName} D25CSTDTV", false);

            //處理 PTail
            base.CreateLine(strSymbol, $"{strName} D25PSTDTV");
        }

        /// <summary>
        /// 刪除 Line
        /// </summary>
        public override void DeleteLine(string strMonth)
        {
            //處理 CTail
            base.DeleteLine($"{strMonth} D25CSTDTV");

            //處理 PTail
            base.DeleteLine($"{strMonth} D25PSTDTV");
        }

        /// <summary>
        /// 新增歷史資料
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrCTailData, List<LineData> arrPTailData, bool bIsComplete)
        {
            // A complete batch marks both lines drawable in this call, ahead of the DrawLineRange
            // calls below.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData($"{m_mapConvertToDisplayName[strSymbol]} D25CSTDTV");
                SetLineCanDrawData($"{m_mapConvertToDisplayName[strSymbol]} D25PSTDTV");
            }

            // Each tail list goes only to its own line. Without a stored name, nothing is drawn.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                //處理 CTail
                DrawLineRange($"{m_mapConvertToDisplayName[strSymbol]} D25CSTDTV", enumType, arrCTailData);

                //處理 PTail
                DrawLineRange($"{m_mapConvertToDisplayName[strSymbol]} D25PSTDTV", enumType, arrPTailData);
            }

            // Lite mode unsubscribes history after each batch, including incomplete ones and ones
            // for unknown symbols.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// 新增即時資料
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dCTailValue, double dPTailValue)
        {
            // Both tail values share daTime, so the two lines advance together on each tick.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                //處理 CTail
                DrawLine($"{m_mapConvertToDisplayName[strSymbol]} D25CSTDTV", daTime, dCTailValue);

                //處理 PTail
                DrawLine($"{m_mapConvertToDisplayName[strSymbol]} D25PSTDTV", daTime, dPTailValue);
            }
        }
    }
}
