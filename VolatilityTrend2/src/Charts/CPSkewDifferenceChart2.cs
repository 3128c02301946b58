/*
 * Keeps a symbol-to-display-name map so that quote data keyed by symbol can reach chart lines
 * keyed by display name. CreateLine fills the map, and the history and realtime entry points look
 * a symbol up there, dropping data for any symbol that never had a line created.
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
    /// <summary>
    ///不同履約價Call &amp; Put 的 IV 差值2
    /// </summary>
    public class CPSkewDifferenceChart2 : TechnicalChartViewModel
    {

        //Key: symbol, Value: Display Name
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public CPSkewDifferenceChart2(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
        : base (strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            ChartType = Chart.CPSkewDifference2;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.DifferenceBetweenCallAndPut2");
        }

        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // The mapping is stored before the base creates the line, so data arriving for the
            // symbol can already find it; creating a line again for the same symbol replaces its
            // display name.
            m_mapConvertToDisplayName[strSymbol] = strName;
            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // A complete batch marks the line drawable before its final range is drawn below.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
            }

            if(m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
            }

            if (LiteChart)
            {
                // In lite mode the history subscription is dropped after every batch, complete or
                // not.
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }
    }
}
