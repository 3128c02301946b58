/*
 * Draws ATM STD time-value lines for quote symbols. CreateLine stores each symbol's line name and
 * then lets the base chart build the line. The two data-push methods translate an incoming symbol
 * through that map and hand the points to the base drawing calls. Anything pushed for a symbol
 * without a stored name is discarded.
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
    /// ATM STD TIME VALUE 图表
    /// </summary>
    public class ATMSTDTVChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Holds the symbol-to-line-name pairs written by CreateLine. The push methods read them on
        /// every call.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// ATMSTDTV图表model
        /// </summary>
        public ATMSTDTVChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint,
            IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType,
            IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType,
                enumIntervalType, blankData)
        {
            // Sets this chart's kind and loads its title from the language resource under a fixed
            // key.
            ChartType = Chart.ATMSTDTV;

            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATMSTDTV");
        }

        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // A repeated symbol replaces its earlier name rather than adding a second entry.
            m_mapConvertToDisplayName[strSymbol] = strName;
            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        /// <summary>
        /// 历史数据推送
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // A complete batch marks the line drawable only when the symbol has a line.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
            }

            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                // The range is passed on only for mapped symbols. This happens after the optional
                // drawable mark, so a final batch marks the line before its points are drawn.
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
            }

            // The history subscription is released only when LiteChart is set. This applies even
            // to symbols that had no mapped line.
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
            // A live value for an unknown symbol is dropped with no log entry.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol], daTime, dValue);
            }
        }
    }
}
