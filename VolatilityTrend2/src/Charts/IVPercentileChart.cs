/*
 * Builds IV percentile lines from a spread series that is computed by the Greeks service.
 * CreateLine derives a second IV symbol from the underlying and the month alias. EditSpread then
 * registers a spread that combines the futures symbol with that IV symbol under a formula, and
 * returns the spread's composed symbol. Both the spread symbol and the caller's mix symbol are
 * mapped to the month, so history or live data arriving under either name lands on the same line.
 * History for an unmapped symbol is logged and not drawn.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using Puzzle.Predefine.Interfaces;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    /// <summary>
    /// IV新算法
    /// </summary>
    public class IVPercentileChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Prefix for every spread symbol composed in EditSpread, followed by the interval tag and
        /// both input symbols.
        /// </summary>
        private const string m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.IVPercentileChart";
        /// <summary>
        /// Taken from the module's static service when the chart instance is created. All spread
        /// registrations go through it.
        /// </summary>
        private readonly IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;
        /// <summary>
        /// Maps both spread symbols and mix symbols to the month line name.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// IVPercentile图表model
        /// </summary>
        public IVPercentileChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint,
            IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType,
            IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType,
                enumIntervalType, blankData)
        {
            ChartType = Chart.IVPercentile;

            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IVPercentile");
        }

        /// <summary>
        /// 创建线条
        /// </summary>
        public void CreateLine(string underlying_F, string underlying, string mixSymbol, string strMonth, string strMonthAlias, IntervalType intervalType)
        {
            // At least four dot-separated parts are required. A shorter underlying makes the
            // indexing below throw IndexOutOfRangeException.
            string[] arrSymbols = underlying.Split('.');
            // Keeps parts 0, 2 and 3, puts O in place of part 1, and appends the month alias and
            // .iv. For example, underlying P.F.E.C with alias M gives P.O.E.C.M.iv.
            var symbolB = arrSymbols[0] + ".O." + arrSymbols[2] + "." + arrSymbols[3] + "." + strMonthAlias + ".iv";
            // The spread is registered before any mapping. If registration throws, EditSpread logs
            // the error and still returns the composed symbol, so the line is created anyway.
            string spreadSymbol = EditSpread(underlying_F, symbolB, intervalType);

            // Two keys point to one month, so data tagged with either the spread or the mix symbol
            // is drawn on the same line.
            m_mapConvertToDisplayName[spreadSymbol] = strMonth;
            m_mapConvertToDisplayName[mixSymbol] = strMonth;
            // Calls the inherited four-argument CreateLine, passing the mix symbol as its last
            // argument.
            CreateLine(spreadSymbol, strMonth, true, mixSymbol);
        }

        /// <summary>
        /// 历史数据推送
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // Drawing, marking, restoring and unsubscribing all happen only for mapped symbols.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
                if (bIsComplete)
                {
                    SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);

                    RestoreComplete(strSymbol, enumType);
                }

                // For a mapped symbol, the subscription is released after every batch, not just
                // the complete one.
                UnsubHistoryQuote(strSymbol, enumType);
            }
            else
            {
                // An unmapped symbol leaves its history subscription untouched and only writes a
                // log entry.
                WriteLog(
                    "AddHistoryData() failed to convert", false, "AddHistoryData");
            }
        }

        /// <summary>
        /// 实时数据推送
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            // TryGetValue reads the name in a single lookup. Unknown symbols are dropped silently.
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var name))
            {
                DrawLine(name, daTime, dValue);
            }
        }

        #region IV 跨期算法

        /// <summary>
        /// 多合约跨期算法
        /// 支持多合约
        /// formula: Function(1Min, IVPercentile, A.IV, B.IV),  接受多个输入合成一个IV系列，在request&response再拍平
        /// </summary>
        private string EditSpread(string strSymbolA, string strSymbolB, IntervalType intervalType)
        {
            string strSpreadSymbol;
            string symbolName;
            // Minute intervals select 1Min. Every other interval, not only seconds, selects 1Sec.
            if (intervalType == IntervalType.Minute)
            {
                // For example, with inputs A and B this gives the title followed by .1Min.A.B.
                // That symbol is also the line's data key.
                strSpreadSymbol = m_strSpreadSymbolTitle + ".1Min." + strSymbolA + "." + strSymbolB;
                symbolName = "Min";
            }
            else
            {
                strSpreadSymbol = m_strSpreadSymbolTitle + ".1Sec." + strSymbolA + "." + strSymbolB;
                symbolName = "Sec";
            }

            try
            {
                // The same composed string serves as both the symbol and its display name. The
                // formula tag matches the interval chosen above, such as Function(1Min,
                // IVPercentile, A.IV, B.IV).
                var objSpreadSetting = new SpreadSetting
                {
                    Symbol = strSpreadSymbol,
                    SymbolName = strSpreadSymbol,
                    SymbolA = strSymbolA,
                    SymbolB = strSymbolB,
                    Formula = "Function(1" + symbolName + ", IVPercentile, A.IV, B.IV)",
                };
                // A failure here reaches the catch below and is logged as an error. The caller
                // still receives the symbol.
                m_objGreekServices.EditSpread(objSpreadSetting);

                WriteLog("SymbolA:" + strSymbolA + ", SymbolB:" + strSymbolB, false, "EditSpread");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "EditSpread");
            }

            // The return does not depend on whether registration succeeded.
            return strSpreadSymbol;
        }
        #endregion
    }
}
