/*
 * Builds spread percentile lines from a spread series computed by the Greeks service. CreateLine
 * rebuilds a futures symbol from the first four parts of underlying_F plus the month alias.
 * EditSpread registers a spread of that symbol against the underlying and returns the composed
 * spread symbol. Both the spread symbol and the mix symbol map to the month, so either one's data
 * is drawn on one line. History and live data for unmapped symbols are ignored without a log
 * entry.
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
    /// 价差新算法
    /// </summary>
    public class SpreadPercentileChart : TechnicalChartViewModel
    {
        /// <summary>
        /// Prefix of every composed spread symbol, followed by the interval tag and both inputs.
        /// </summary>
        private const string m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.SpreadPercentileChart";
        /// <summary>
        /// Copied from the module's static Greeks service at construction, and used only for spread
        /// registration.
        /// </summary>
        private readonly IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;
        /// <summary>
        /// Resolves both spread and mix symbols to the month line name that CreateLine set.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// SpreadPercentile图表model
        /// </summary>
        public SpreadPercentileChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint,
            IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType,
            IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType,
                enumIntervalType, blankData)
        {
            ChartType = Chart.SpreadPercentile;

            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.SpreadPercentile");
        }

        /// <summary>
        /// 创建线条
        /// </summary>
        public void CreateLine(string underlying_F, string underlying, string mixSymbol, string strMonth, string strMonthAlias, IntervalType intervalType)
        {
            // underlying_F must have at least four dot-separated parts, or the indexing below
            // throws IndexOutOfRangeException.
            string[] arrSymbols = underlying_F.Split('.');
            // Keeps the first four parts unchanged and appends the month alias. For example,
            // P.F.E.C with alias M gives P.F.E.C.M.
            var symbolA = arrSymbols[0] + "." + arrSymbols[1] + "." + arrSymbols[2] + "." + arrSymbols[3] + "." + strMonthAlias;
            // EditSpread returns the composed symbol whether or not registration succeeded, so the
            // mapping and the line are set up in either case.
            string spreadSymbol = EditSpread(symbolA, underlying, intervalType);

            // Two keys share one month name, so both symbols feed the same line.
            m_mapConvertToDisplayName[spreadSymbol] = strMonth;
            m_mapConvertToDisplayName[mixSymbol] = strMonth;
            // This is the inherited four-argument overload, with mixSymbol passed as the last
            // argument.
            CreateLine(spreadSymbol, strMonth, true, mixSymbol);
        }

        /// <summary>
        /// 历史数据推送
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            // Unmapped symbols fall through with nothing drawn, nothing logged and no
            // unsubscription.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
                if (bIsComplete)
                {
                    SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);

                    // Runs only for the batch flagged complete, after the line has been marked
                    // drawable.
                    RestoreComplete(strSymbol, enumType);
                }

                // Every batch for a mapped symbol releases the history subscription, whether it is
                // partial or complete.
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>
        /// 实时数据推送
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            // A single lookup both tests the symbol and fetches the line name. Unknown symbols are
            // skipped.
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var name))
            {
                DrawLine(name, daTime, dValue);
            }
        }

        #region 价差算法

        /// <summary>
        /// 多合约跨期算法
        /// 单合约
        /// symbolA: 期货现价
        /// 支持多合约
        /// formula: Function(1Min, SpreadPercentile, A.Price, B.Price),  接受多个输入合成一个价差系列，在request&response再拍平
        /// </summary>
        private string EditSpread(string strSymbolA, string strSymbolB, IntervalType intervalType)
        {
            string strSpreadSymbol;
            string symbolName;
            // Only Minute selects the 1Min tag. Any other interval value is registered as 1Sec.
            if (intervalType == IntervalType.Minute)
            {
                // With inputs A and B this composes the title followed by .1Min.A.B. That string
                // becomes the symbol under which the spread's data arrives.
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
                // Symbol and display name are the same composed string. SymbolC names the
                // algorithm, and the formula tag follows the interval, such as Function(1Sec,
                // SpreadPercentile, A.Price, B.Price).
                var objSpreadSetting = new SpreadSetting
                {
                    Symbol = strSpreadSymbol,
                    SymbolName = strSpreadSymbol,
                    SymbolA = strSymbolA,
                    SymbolB = strSymbolB,
                    SymbolC= "SpreadPercentile",
                    Formula = "Function(1" + symbolName + ", SpreadPercentile, A.Price, B.Price)",
                };
                // An exception from registration is caught below, logged as an error, and not
                // rethrown.
                m_objGreekServices.EditSpread(objSpreadSetting);

                WriteLog("SymbolA:" + strSymbolA + ", SymbolB:" + strSymbolB, false, "EditSpread");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "EditSpread");
            }

            // The symbol is returned even after a logged failure, so the caller maps it either
            // way.
            return strSpreadSymbol;
        }
        #endregion
    }
}
