/*
 * Draws a call-skew and a put-skew line per month, each fed by a spread symbol registered with the
 * greeks service. Each spread's formula applies a skew percentile function to the futures
 * underlying and a month option symbol. CreateLine registers both spreads, maps each spread symbol
 * to "<month> CSkew" or "<month> PSkew" and the mixSymbol to the bare month, then creates both
 * lines. History arrives per spread symbol and is drawn on its mapped line. Realtime arrives keyed
 * by mixSymbol with both values, which are sent to the two suffixed lines.
 */
using Puzzle.Predefine.Interfaces;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    public class CPSkewPercentileChart : TechnicalChartViewModel
    {
        private readonly IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;

        /// <summary>
        /// Maps spread symbols to full line names and mixSymbol to the bare month; AddHistoryData
        /// and AddRealtimeData depend on these two kinds of entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        private const string m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.CPSkewPercentileChart";

        public CPSkewPercentileChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel
            , List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType
            , Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            this.ChartType = Chart.CPSkewPercentile;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutSkewPercentile");
        }

        /// <summary>
        /// The underlying code must have at least four dot-separated parts; the option symbol
        /// replaces the second part with "O" and appends the month alias. For example, "a.b.c.d"
        /// with alias "M1" gives "a.O.c.d.M1".
        /// </summary>
        public void CreateLine(string underlying_F, string underlying, string mixSymbol, string strMonth, string strMonthAlias, IntervalType intervalType)
        {
            string[] arrUnderlying = underlying.Split('.');
            var everOption = $"{arrUnderlying[0]}.O.{arrUnderlying[2]}.{arrUnderlying[3]}.{strMonthAlias}";
            string strSymbolCSkew = EditSpread(underlying_F, everOption + ".cskew", intervalType, "CSkew");
            string strSymbolPSkew = EditSpread(underlying_F, everOption + ".pskew", intervalType, "PSkew");
            m_mapConvertToDisplayName[strSymbolCSkew] = strMonth + " CSkew";
            m_mapConvertToDisplayName[strSymbolPSkew] = strMonth + " PSkew";
            // Realtime ticks arrive on mixSymbol, so it maps to the month alone and the suffixes
            // are added when drawing.
            m_mapConvertToDisplayName[mixSymbol] = strMonth;
            // The call-skew line is created with the subscription request and mixSymbol as the
            // extra argument; the put-skew line passes false.
            CreateLine(strSymbolCSkew, strMonth + " CSkew", true, mixSymbol);
            CreateLine(strSymbolPSkew, strMonth + " PSkew", false);
        }

        public override void DeleteLine(string strMonth)
        {
            base.DeleteLine(strMonth + " CSkew");
            base.DeleteLine(strMonth + " PSkew");
        }

        /// <summary>
        /// History for an unmapped symbol is logged and not drawn. For a mapped symbol, completion
        /// enables live drawing and restores the symbol's state, and the history subscription is
        /// always released afterwards.
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            if (m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                DrawLineRange(m_mapConvertToDisplayName[strSymbol], enumType, arrData);
                if (bIsComplete)
                {
                    SetLineCanDrawData(m_mapConvertToDisplayName[strSymbol]);
                    this.RestoreComplete(strSymbol, enumType);
                }
                UnsubHistoryQuote(strSymbol, enumType);
            }
            else
            {
                WriteLog("AddHistoryData() failed to convert", false, "AddHistoryData");
            }
        }

        /// <summary>
        /// Expects mixSymbol, whose mapped month name takes the " CSkew" and " PSkew" suffixes.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dCSkewValue, double dPSkewValue)
        {
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var tmpName))
            {
                DrawLine($"{tmpName} CSkew", daTime, dCSkewValue);
                DrawLine($"{tmpName} PSkew", daTime, dPSkewValue);
            }
        }

        /// <summary>
        /// The symbol has no tick count, so the same inputs always give the same spread symbol. The
        /// skew name picks the formula function and fields, e.g. "CSkew" with minute data gives
        /// "Function(1Min, CSkewPercentile, A.CSkew, B.CSkew)". A registration failure is logged,
        /// and the symbol is still returned.
        /// </summary>
        private string EditSpread(string strSymbolA, string strSymbolB, IntervalType intervalType, string skew)
        {
            string strSpreadSymbol;
            string strInterval;
            if (intervalType == IntervalType.Minute)
            {
                strSpreadSymbol = $"TC.SP.Algo.VolatilityTrend2.CPSkewPercentileChart.1Min.{skew}.{strSymbolA}.{strSymbolB}";
                strInterval = "Min";
            }
            else
            {
                strSpreadSymbol = $"TC.SP.Algo.VolatilityTrend2.CPSkewPercentileChart.1Min.{skew}.{strSymbolA}.{strSymbolB}";
                strInterval = "Sec";
            }
            try
            {
                var infoSpread = new SpreadSetting()
                {
                    Symbol = strSpreadSymbol,
                    SymbolName = strSpreadSymbol,
                    SymbolA = strSymbolA,
                    SymbolB = strSymbolB,
                    Formula = $"Function(1{strInterval}, {skew}Percentile, A.{skew}, B.{skew})"
                };

                m_objGreekServices.EditSpread(infoSpread);
                WriteLog($"SymbolA:{strSymbolA}, SymbolB:{strSymbolB}", false, "EditSpread");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "EditSpread");
            }
            return strSpreadSymbol;
        }
    }
}
