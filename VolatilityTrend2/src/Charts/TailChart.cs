/*
 * Plots two lines per month, "<name> CTail" and "<name> PTail", both fed from one symbol.
 * CreateLine records the symbol-to-name map and creates the pair. DeleteLine removes the pair by
 * month name. Both data handlers map the symbol back to its name and write the call and put values
 * to their own lines. Symbols not yet created through CreateLine are ignored.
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
    public class TailChart : TechnicalChartViewModel
    {
        readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        public TailChart(String strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<String, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            ChartType = Chart.Tail;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Tail");
        }

        public override void CreateLine(String strSymbol, String strName, Boolean bNeedToSubQuote = true, String a = "")
        {
            m_mapConvertToDisplayName[strSymbol] = strName;
            // The CTail line passes false for the subscription flag. The PTail call passes none
            // and takes the base method's default, so the two lines can share one quote feed.
            base.CreateLine(strSymbol, strName + " CTail", false);
            base.CreateLine(strSymbol, strName + " PTail");
        }

        public override void DeleteLine(String strMonth)
        {
            base.DeleteLine(strMonth + " CTail");
            base.DeleteLine(strMonth + " PTail");
        }

        public void AddHistoryData(String strSymbol, IntervalType enumType, List<LineData> arrCTailData, List<LineData> arrPTailData, Boolean bIsComplete)
        {
            // On completion, both lines are marked drawable before this batch is drawn, the
            // reverse of the draw-then-mark order used in the spread chart.
            if (bIsComplete && m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " CTail");
                SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol] + " PTail");
            }

            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " CTail", enumType, arrCTailData);
                DrawLineRange(m_mapConvertToDisplayName[strSymbol] + " PTail", enumType, arrPTailData);
            }

            // History is unsubscribed only when LiteChart is true; otherwise the subscription is
            // left open after the batch.
            if (LiteChart == true)
            {
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        public void AddRealtimeData(String strSymbol, DateTime daTime, double dCTailValue, double dPTailValue)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol) == true)
            {
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " CTail", daTime, dCTailValue);
                DrawLine(m_mapConvertToDisplayName[strSymbol] + " PTail", daTime, dPTailValue);
            }
        }
    }
}
