/*
 * Draws a single line for each symbol on the base technical chart, and the line is named by the
 * symbol's display name alone. CreateLine stores the symbol-to-name mapping and creates the line.
 * AddHistoryData and AddRealtimeData look that name up to send history batches and single ticks to
 * the line, and they skip symbols that were never registered.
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
    public class FIVChart : TechnicalChartViewModel
    {
        /// <summary>
        /// strSymbol == > strName
        /// Key  === strSymbol
        /// 建立原始資料，之後補線的時候用
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public FIVChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            ChartType = Chart.FIV;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FIV");
        }

        /// <summary>
        /// 建立 Line
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // The name is stored before the base call and replaces any earlier name for the
            // symbol. Unlike the two-line charts, this chart passes the caller's bNeedToSubQuote
            // through unchanged.
            m_mapConvertToDisplayName[strSymbol] = strName;

            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        /// <summary>
        /// 新增歷史資料
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // A complete batch marks the line drawable earlier in this call than the point where
            // its range is drawn.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
            }

            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
            }

            // In lite mode the history subscription is released after every batch, even for an
            // unknown symbol.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// 新增即時資料
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            // Ticks for a symbol without a stored name are ignored.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }
    }
}
