/*
 * Plots price spreads between two symbols, with one line per month. CreateLine builds a spread
 * symbol from a fixed prefix and both symbol strings, and registers it with the Greeks service
 * using the formula A.Price-B.Price. It records a map from that symbol to the month name and
 * creates a base line named by the month. Later history and realtime data for the symbol go
 * through that map to reach the month's line. CreateLine must therefore run before data for a
 * symbol arrives; unknown symbols are logged for history and silently dropped for realtime.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Puzzle.Predefine.Interfaces;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    public class SpreadChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Read once from the module's static field when the chart is constructed.
        /// </summary>
        IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;

        readonly String m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.";
        /// <summary>
        /// Spread symbol to month display name; filled by CreateLine and read by both data
        /// handlers. A repeated symbol overwrites its month.
        /// </summary>
        readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();
        public SpreadChart(String strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<String, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            ChartType = Chart.Spread;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Spread");
        }

        public void CreateLine(String strUnderlyingF, String strUnderlying, String strMonth)
        {
            // Symbol A comes from GetUSymbol on both arguments and symbol B is the underlying
            // itself, so the line plots A minus B.
            String strSymbol = EditSpread(GlobalFunction.GetUSymbol(strUnderlyingF, strUnderlying), strUnderlying);
            m_mapConvertToDisplayName[strSymbol] = strMonth;
            CreateLine(strSymbol, strMonth);
        }

        /// <summary>
        /// Returns the prefixed symbol even when the service call throws; the exception is only
        /// logged. Example: A "X" and B "Y" give the prefix followed by "XY".
        /// </summary>
        String EditSpread(String strSymbolA, String strSymbolB)
        {
            var strSymbol = m_strSpreadSymbolTitle + strSymbolA + strSymbolB;
            try
            {
                SpreadSetting enitity = new SpreadSetting();
                enitity.Symbol = strSymbol;
                enitity.SymbolName = enitity.Symbol;
                enitity.SymbolA = strSymbolA;
                enitity.SymbolB = strSymbolB;
                enitity.Formula = "A.Price-B.Price";
                m_objGreekServices.EditSpread(enitity);
                WriteLog("EditSpread() SymbolA:" + strSymbolA + ", SymbolB:" + strSymbolB, false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("EditSpread() {0}", ex), true);
            }

            return strSymbol;
        }

        public void AddHistoryData(String strSymbol, IntervalType enumType, List<LineData> arrData, Boolean bIsComplete)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol) == true)
            {
                // Each batch is drawn before the completion step, so the last batch is on the line
                // when it is marked drawable.
                DrawLineRange<LineData>(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
                if (bIsComplete == true)
                {
                    SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
                    RestoreComplete(strSymbol, enumType);
                }

                // History is unsubscribed after every batch, whether complete or not.
                UnsubHistoryQuote(strSymbol, enumType);
            }
            else
            {
                WriteLog("AddHistoryData() failed to convert");
            }
        }

        public void AddRealtimeData(String strSymbol, DateTime daTime, double dValue)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol) == true)
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }

        void WriteLog(String strMsg, Boolean bIsException = false)
        {
            // Prefixes each message with variety code, unique key and chart type, e.g.
            // "[code-3][Spread]message".
            VolatilityTrend2Module.WriteLog(string.Format("[{0}-{1}][{2}]{3}", m_strVarietyNameCode, m_iUniKey, ChartType, strMsg), bIsException);
        }
    }
}
