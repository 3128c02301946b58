/*
 * Draws ATM STD lines for quote symbols and feeds them history batches and live values. CreateLine
 * records each symbol's line name before the base chart creates the line. AddHistoryData and
 * AddRealtimeData look the symbol up in that map and pass the points to the base drawing methods
 * under the stored name. A symbol therefore has to go through CreateLine before any of its data is
 * drawn.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    /// <summary>
    /// ATM STD图表
    /// </summary>
    public class ATMSTDChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Maps a quote symbol to the line name given in CreateLine. Data for a symbol that is
        /// missing here is never drawn.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// ATMSTD图表model
        /// </summary>
        public ATMSTDChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint,
            IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType,
            IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType,
                enumIntervalType, blankData)
        {
            // The chart kind is fixed here, and the caption comes from the module's language
            // support by a constant key.
            ChartType = Chart.ATMSTD;

            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATMSTD");
        }

        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // Indexer assignment adds or overwrites, so if a symbol is created twice, its data is
            // drawn under the latest name.
            m_mapConvertToDisplayName[strSymbol] = strName;
            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        /// <summary>
        /// 历史数据推送
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // A completed batch marks the line drawable only when the symbol has a mapped line.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
            }

            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                // The batch is drawn after the drawable flag is set. A batch for an unmapped
                // symbol is dropped without a log entry.
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
            }

            // Unsubscription depends only on LiteChart, not on whether the symbol was mapped. When
            // LiteChart is false, the history subscription stays in place after the batch.
            if (LiteChart)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// 实时数据推送
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            // Live points for symbols that never went through CreateLine are ignored silently.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }
    }
}
