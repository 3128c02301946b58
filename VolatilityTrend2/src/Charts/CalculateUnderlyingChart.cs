/*
 * Draws underlying lines where several month entries can share one quote symbol. Each symbol gets
 * one line named by its display name: the product for S symbols or month-less F symbols, otherwise
 * the converted month. Each month also gets its own line. m_mapMonthToSymbol records which month
 * uses which symbol, so the shared line is created once and removed when its last month is
 * deleted. History and live data are drawn under the symbol's display name, which GetDisplayName
 * computes once and caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    /// <summary>
    /// CalculateUnderlying图表
    /// </summary>
    public class CalculateUnderlyingChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Cache from symbol to display name, filled lazily by GetDisplayName.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Keyed by month name, valued by quote symbol. Several months may point at the same
        /// symbol.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapMonthToSymbol = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// CalculateUnderlying图表model
        /// </summary>
        public CalculateUnderlyingChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint,
            IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType,
            IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType,
                enumIntervalType, blankData)
        {
            ChartType = Chart.CalculateUnderlying;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CalculateUnderlying");
        }

        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            // This check runs before the new month is recorded, so only the first month
            // referencing a symbol creates the shared line. For example, months M1 and M2 both on
            // symbol X produce X's display line once and two month lines.
            bool bExistSymbol = m_mapMonthToSymbol.Values.Contains(strSymbol);
            m_mapMonthToSymbol[strName] = strSymbol;
            if (!bExistSymbol)
            {
                // The shared line is created without passing bNeedToSubQuote, so it gets the base
                // method's default for that flag.
                base.CreateLine(strSymbol, GetDisplayName(strSymbol));
            }

            // The month line is then created for the same symbol, named strName, with the caller's
            // subscription flag.
            base.CreateLine(strSymbol, strName, bNeedToSubQuote);
        }

        public override void DeleteLine(string strMonth)
        {
            // The month's own line is removed unless it is the symbol line, which is deleted only
            // when no other month still points at that symbol.
            m_mapMonthToSymbol.TryRemove(strMonth, out var strSymbol);
            // If the month was never registered, TryRemove leaves strSymbol null and both
            // deletions are skipped.
            if (!string.IsNullOrEmpty(strSymbol) && strMonth != GetDisplayName(strSymbol))
            {
                base.DeleteLine(strMonth);
            }
            if (!string.IsNullOrEmpty(strSymbol) && !m_mapMonthToSymbol.Values.Contains(strSymbol))
            {
                base.DeleteLine(GetDisplayName(strSymbol));
            }
        }

        private string GetDisplayName(string strSymbol)
        {
            // Parsing happens only on the first request for a symbol. Later calls return the
            // stored name.
            if (!m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                var symbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (symbolInfo.Type == "S" || (symbolInfo.Type == "F" && string.IsNullOrEmpty(symbolInfo.Month)))
                {
                    // S.{PRODUCT} 或者 F.{PRODUCT}. 取此商品名称，否则不会进入此条件分支，命中的是期货月份
                    m_mapConvertToDisplayName[strSymbol] = symbolInfo.Variety;
                }
                else
                {
                    m_mapConvertToDisplayName[strSymbol] = GlobalFunction.ConvertMonthToDisplay(symbolInfo.Month);
                }
            }

            // Indexing cannot miss here, because the branch above has just filled any absent key.
            return m_mapConvertToDisplayName[strSymbol];
        }

        /// <summary>
        /// 历史数据推送
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // History is drawn without any map check. An unregistered symbol still gets a display
            // name by parsing, and its points go to that line name.
            DrawLineRange(GetDisplayName(strSymbol), enumType, arrData);
            if (bIsComplete)
            {
                SetLineCanDrawData(GetDisplayName(strSymbol));

                // The restore step runs only on the batch flagged complete, after the line has
                // been marked drawable.
                RestoreComplete(strSymbol, enumType);
            }

            // The history subscription is released after every batch, complete or partial.
            UnsubHistoryQuote(strSymbol, enumType);
        }

        /// <summary>
        /// 实时数据推送
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            // Live values go only to the symbol's display-name line, never to the individual month
            // lines.
            DrawLine(GetDisplayName(strSymbol), daTime, dValue);
        }
    }
}
