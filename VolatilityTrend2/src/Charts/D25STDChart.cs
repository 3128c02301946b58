/*
 * Plots two lines per symbol on the base technical chart: a D25CSTD line for the call tail and a
 * D25PSTD line for the put tail. CreateLine records each symbol's display name in
 * m_mapConvertToDisplayName and creates both lines. AddHistoryData and AddRealtimeData look that
 * name up again, rebuild the two line names and send call-tail values to one line and put-tail
 * values to the other. Data for a symbol that CreateLine has not registered is not drawn.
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
    public class D25STDChart : TechnicalChartViewModel
    {
        /// <summary>
        /// strSymbol == > strName
        /// Key  === strSymbol
        /// 建立原始資料，之後補線的時候用
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public D25STDChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            // The chart type and the title are set once in the constructor; the title is a
            // localized string looked up by its resource key.
            ChartType = Chart.D25STD;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.D25STD");
        }

        /// <summary>
        /// 建立 Line
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // The name is stored before either line exists, and through the indexer, so a repeated
            // symbol replaces its earlier name. The data methods rebuild line names from this
            // entry: strName "Near" yields "Near D25CSTD" and "Near D25PSTD".
            m_mapConvertToDisplayName[strSymbol] = strName;

            //處理 CTail
            base.CreateLine(strSymbol, $"{strName} D25CSTD", false);

            //處理 PTail
            base.CreateLine(strSymbol, $"{strName} D25PSTD");
        }

        /// <summary>
        /// 刪除 Line
        /// </summary>
        public override void DeleteLine(string strMonth)
        {
            //處理 CTail
            base.DeleteLine($"{strMonth} D25CSTD");

            //處理 PTail
            base.DeleteLine($"{strMonth} D25PSTD");
        }

        /// <summary>
        /// 新增歷史資料
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrCTailData, List<LineData> arrPTailData, bool bIsComplete)
        {
            // When the batch is complete, both lines are marked drawable earlier in this same call
            // than the point where their ranges are drawn.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData($"{m_mapConvertToDisplayName[strSymbol]} D25CSTD");
                SetLineCanDrawData($"{m_mapConvertToDisplayName[strSymbol]} D25PSTD");
            }

            // An unregistered symbol skips drawing, so its history batch is dropped.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                //處理 CTail
                DrawLineRange($"{m_mapConvertToDisplayName[strSymbol]} D25CSTD", enumType, arrCTailData);

                //處理 PTail
                DrawLineRange($"{m_mapConvertToDisplayName[strSymbol]} D25PSTD", enumType, arrPTailData);
            }

            // In lite mode the history subscription is released after every batch, whether or not
            // the batch was complete or the symbol was known.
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
            // One tick carries both tails for the same time stamp, and both lines get a point at
            // daTime.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                //處理 CTail
                DrawLine($"{m_mapConvertToDisplayName[strSymbol]} D25CSTD", daTime, dCTailValue);

                //處理 PTail
                DrawLine($"{m_mapConvertToDisplayName[strSymbol]} D25PSTD", daTime, dPTailValue);
            }
        }
    }
}
