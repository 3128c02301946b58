/*
 * Plots underlying prices when several months can share one symbol. A month-to-symbol map lets
 * CreateLine build only one base line per distinct symbol. DeleteLine drops that line only after
 * the last month using it is gone. Lines are named by GetDisplayName, which caches a name per
 * symbol: the variety for type "S" or month-less "F" symbols, otherwise the converted month. The
 * IsReceiveFirstData, IsAppendedData and GetSeriesCount wrappers hide the base methods with new,
 * turning symbols into display names. Calls made through a base-typed reference skip these
 * wrappers and receive the raw argument.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Puzzle.Predefine.Interfaces;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    public class UnderlyingChart : TechnicalChartViewModel
    {
        readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<string, string> m_mapMonthToSymbol = new ConcurrentDictionary<string, string>();
        public UnderlyingChart(String strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<String, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            ChartType = Chart.Underlying;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Underlying");
        }

        new public Boolean IsReceiveFirstData(String strSymbol)
        {
            return base.IsReceiveFirstData(GetDisplayName(strSymbol));
        }

        public override void CreateLine(String strSymbol, String strName, Boolean bNeedToSubQuote = true, String a = "")
        {
            // Checked before the map write so the new entry does not count itself. Example: M1
            // then M2 both mapping to S create the line once, and M2 is only recorded.
            bool bContains = m_mapMonthToSymbol.Values.Contains(strSymbol);

            //Cache CC级别的symbol
            m_mapMonthToSymbol[strName] = strSymbol;
            //已建立过Symbol则不重复订阅
            if (bContains == false)
            {
                base.CreateLine(strSymbol, GetDisplayName(strSymbol), true);
            }
        }

        public override void DeleteLine(String strMonth)
        {
            // Example: with M1 and M2 on S, removing M1 keeps the line because M2 still refers to
            // S; removing M2 then deletes it. An unknown month does nothing.
            if (m_mapMonthToSymbol.TryRemove(strMonth, out String strFutureSymbol))
            {
                if (!string.IsNullOrEmpty(strFutureSymbol) && !m_mapMonthToSymbol.Values.Contains(strFutureSymbol))
                {
                    base.DeleteLine(GetDisplayName(strFutureSymbol));
                }
            }
        }

        public String GetDisplayName(string strSymbol)
        {
            // Computed once per symbol and never evicted, so later calls return the cached name.
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol) == false)
            {
                var objTCoreSymbol = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objTCoreSymbol.Type == "S" || (objTCoreSymbol.Type == "F" && string.IsNullOrEmpty(objTCoreSymbol.Month)))
                {
                    m_mapConvertToDisplayName[strSymbol] = objTCoreSymbol.Variety;
                }
                else
                {
                    m_mapConvertToDisplayName[strSymbol] = GlobalFunction.ConvertMonthToDisplay(objTCoreSymbol.Month);
                }
            }

            return m_mapConvertToDisplayName[strSymbol];
        }

        public void AddHistoryData(String strSymbol, IntervalType enumType, List<LineData> arrData, Boolean bIsComplete)
        {
            // Unlike the spread and tail charts, there is no known-symbol check; any symbol gets a
            // display name and is drawn.
            DrawLineRange<LineData>(GetDisplayName(strSymbol), enumType, arrData);
            if (bIsComplete == true)
            {
                SetLineCanDrawData(GetDisplayName(strSymbol));
                RestoreComplete(strSymbol, enumType);
            }

            // History is unsubscribed after every batch, complete or not.
            UnsubHistoryQuote(strSymbol, enumType);
        }

        public void AddRealtimeData(String strSymbol, DateTime daTime, double dValue)
        {
            DrawLine(GetDisplayName(strSymbol), daTime, dValue);
        }

        new public Boolean IsAppendedData(String strSymbol, DateTime daTime)
        {
            return base.IsAppendedData(GetDisplayName(strSymbol), daTime);
        }

        new public int GetSeriesCount(String strSymbol)
        {
            return base.GetSeriesCount(GetDisplayName(strSymbol));
        }
    }
}
