/*
 * Builds a chart that draws one line per month from a spread symbol registered with the greeks
 * service, whose formula combines A.LTP and B.IV under the CC function with a chosen interval and
 * period parameter. CreateLine registers the spread and records the symbol-to-month links in two
 * dictionaries and the per-month interval settings in NameToParamMap, then creates the line in the
 * base class. History batches go through AddHistoryData, which forward-fills gaps at one-minute or
 * one-second steps over drawable trading times before drawing. Realtime values go through
 * AddRealtimeData. DeleteLine clears every per-month map entry, and UpdateLine and UpdateAllLine
 * raise OnParamChanged from the stored settings.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    public class CC_Chart : TechnicalChartViewModel
    {
        /// <summary>
        /// Raised by UpdateLine and UpdateAllLine with the month name and that month's stored
        /// interval type and interval.
        /// </summary>
        public event Action<string, IntervalType, int> OnParamChanged;
        /// <summary>
        /// Built once, on the first CreateLine call, from whether the second underlying contains
        /// "U_", then reused as the subtitle prefix for every later line.
        /// </summary>
        private string subTitlePrefix;
        private int _ccParam;
        /// <summary>
        /// Period parameter written into each spread formula and symbol and shown after the
        /// subtitle prefix; SetProperty raises change notification for bindings.
        /// </summary>
        public int CCParam
        {
            get { return _ccParam; }
            set
            {
                SetProperty(ref _ccParam, value);
            }
        }
        /// <summary>
        /// Period choices for a month; CreateLine gives new months the first entry, and while a
        /// month holds the "chart" entry its interval follows the one passed to CreateLine.
        /// </summary>
        public ObservableCollection<CC_ParamSelectionItem> PeriodParamList { get; set; }


        private readonly IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;

        /// <summary>
        /// Prefix of every spread symbol EditSpread generates; interval, parameter, tick count and
        /// both underlyings are appended after it.
        /// </summary>
        private readonly string m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.CC.";
        /// <summary>map symbol to display name.</summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();
        /// <summary>map name to symbol</summary>
        private readonly ConcurrentDictionary<string, string> m_mapNameToSymbol = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Per month, the time of the first point drawn from the most recent history batch; the
        /// next batch is gap-filled from its last point up to this time.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> m_mapNameToPreFirstDataTime = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Per-month interval type, interval and chosen period item; DeleteLine(month, false) keeps
        /// the entry, so a line created again for that month reuses these settings.
        /// </summary>
        public readonly ConcurrentDictionary<string, CC_ChartParamModel> NameToParamMap = new ConcurrentDictionary<string, CC_ChartParamModel>();

        public CC_Chart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel
            , List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType
            , Dictionary<string, SortedDictionary<DateTime, double>> blankData)
            : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            this.ChartType = Chart.CC;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CC");

            // Default period parameter, used in the formula and subtitle until changed.
            CCParam = 20;

            // "chart" is added first, so PeriodParamList[0] in CreateLine is always this entry.
            PeriodParamList = new ObservableCollection<CC_ParamSelectionItem>
            {
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Chart")
                    , "chart"),
            };
            // Second-based choices are inserted between "chart" and the minute choices only when
            // the main view model shows second intervals.
            if (objMainViewModel.IsShowSecInterval)
            {
                PeriodParamList.AddRange(new[]
                {
                    new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.OneSecond"), "1s"),
                    new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FiveSeconds"), "5s"),
                    new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FifteenSeconds"), "15s"),
                    new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ThirtySeconds"), "30s"),
                });
            }
            PeriodParamList.AddRange(new[]
            {
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.OneMinute"), "1"),
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ThreeMinutes"), "3"),
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FiveMinutes"), "5"),
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FifteenMinutes"), "15"),
                new CC_ParamSelectionItem(VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ThirtyMinutes"), "30"),
            });
        }

        /// <summary>
        /// On the first call for a month, a settings entry is created from the given interval and
        /// the "chart" item. On later calls the stored interval is overwritten only while the month
        /// is on "chart"; otherwise the month keeps its own chosen interval for the spread.
        /// </summary>
        public void CreateLine(string strUnderlyingG, string strUnderlyingF, string strMonth
            , IntervalType intervalType, int interval)
        {
            if (!NameToParamMap.TryGetValue(strMonth, out var param))
            {
                param = new CC_ChartParamModel(intervalType, interval, PeriodParamList[0]);
                NameToParamMap.TryAdd(strMonth, param);
            }
            else if (param.PeriodItem?.Value == "chart")
            {
                param.IntervalType = intervalType;
                param.Interval = interval;
            }
            
            // Whether the second underlying contains "U_" selects between the UnderlyingF and
            // Future texts, with the IV text appended.
            if (string.IsNullOrEmpty(subTitlePrefix))
            {
                if (strUnderlyingF.Contains("U_"))
                {
                    subTitlePrefix = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.UnderlyingF");
                }
                else
                {
                    subTitlePrefix = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Future");
                }
                subTitlePrefix += " " + VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IV");
            }
            // For example, with the default parameter the subtitle ends in " 20".
            SubTitle = $"{subTitlePrefix} {CCParam}";
            // EditSpread embeds the current tick count, so each call yields a new symbol; both
            // maps are overwritten so realtime and history for the new symbol resolve to this
            // month.
            string strSymbol = EditSpread(strUnderlyingG, strUnderlyingF, param.IntervalType, param.Interval, CCParam);
            m_mapConvertToDisplayName[strSymbol] = strMonth;
            m_mapNameToSymbol[strMonth] = strSymbol;
            // The base overload creates the line named by the month and keyed by the new spread
            // symbol.
            CreateLine(strSymbol, strMonth);
        }

        /// <summary>
        /// Deleting by the base signature also drops the month's interval settings.
        /// </summary>
        public override void DeleteLine(string strName)
        {
            DeleteLine(strName, true);
        }

        /// <summary>
        /// Passing removeParam false keeps the month's settings for a later CreateLine, while the
        /// stored first-data time and both symbol maps are always cleared so gap-filling starts
        /// over.
        /// </summary>
        public void DeleteLine(string strMonth, bool removeParam)
        {
            if (removeParam)
            {
                NameToParamMap.TryRemove(strMonth, out _);
            }
            m_mapNameToPreFirstDataTime.TryRemove(strMonth, out _);
            if (m_mapNameToSymbol.TryGetValue(strMonth, out var strSymbol))
            {
                m_mapConvertToDisplayName.TryRemove(strSymbol, out _);
                m_mapNameToSymbol.TryRemove(strMonth, out _);
            }
            base.DeleteLine(strMonth);
        }

        /// <summary>
        /// Batches for symbols without a month, or months without settings, are ignored. The
        /// history subscription for the symbol is released after each batch, and completion enables
        /// live drawing and restores the symbol's state.
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<LineData> arrData, bool bIsComplete)
        {
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var strMonth) 
                && NameToParamMap.TryGetValue(strMonth, out var param))
            {
                // With no stored first-data time, default is passed, so GetJoinedLineData does no
                // tail filling past the batch's last point.
                var joinedLineData = GetJoinedLineData(arrData, enumType, m_mapNameToPreFirstDataTime.TryGetValue(strMonth, out var preFirstDataTime) ? preFirstDataTime : default);
                if (joinedLineData.Count > 0)
                {
                    // The batch's earliest time becomes the join target for the next batch of this
                    // month.
                    m_mapNameToPreFirstDataTime[strMonth] = joinedLineData[0].TradeingTime;
                }
                DrawLineRange(strMonth, IntervalType, joinedLineData);
                if (bIsComplete)
                {
                    SetLineCanDrawData(strMonth);
                    this.RestoreComplete(strSymbol, enumType);
                }
                UnsubHistoryQuote(strSymbol, enumType);
            }
        }

        /// <summary>補齊每個整點與開盤時間之間的缺數據</summary>
        private List<LineData> GetJoinedLineData(List<LineData> arrData, IntervalType intervalType, DateTime preFirstDataTime)
        {
            // Fewer than two points have no gap to fill, so the list is returned unchanged.
            if (arrData.Count < 2)
            {
                return arrData;
            }
            var tmpLineData = new List<LineData>();
            // For each adjacent pair, the earlier point is kept if it is not NaN, then repeated at
            // each step until the later point's time.
            for (int i = 1; i < arrData.Count; i++)
            {
                if (double.IsNaN(arrData[i - 1].Value))
                {
                    continue;
                }
                tmpLineData.Add(arrData[i - 1]);
                var time1 = arrData[i - 1].TradeingTime;
                var time2 = arrData[i].TradeingTime;
                // A point at close time continues from the first session's open on the next
                // point's date. For example, with a 09:00 open, a next point at 09:05 and minute
                // steps, copies go in at 09:01 through 09:04.
                if (CheckIsCloseTime(time1))
                {
                    var openTime = this.m_arrTradingTimeInfo[0].OpenTime;
                    time1 = new DateTime(time2.Year, time2.Month, time2.Day, openTime.Hour, openTime.Minute, openTime.Second);
                }
                else if ((time2 - time1).TotalHours >= 24)
                {
                    continue;
                }
                // Minute data steps one minute; any other interval type steps one second.
                if (intervalType == IntervalType.Minute)
                {
                    time1 = time1.AddMinutes(1);
                }
                else
                {
                    time1 = time1.AddSeconds(1);
                }
                while (time1 < time2)
                {
                    // Only times CanDraw accepts for these trading sessions get a copy, so breaks
                    // between sessions stay empty.
                    if (GlobalFunction.CanDraw(this.m_arrTradingTimeInfo, time1, false))
                    {
                        tmpLineData.Add(new LineData
                        {
                            TradeingTime = time1,
                            Value = arrData[i - 1].Value
                        });
                    }
                    if (intervalType == IntervalType.Minute)
                    {
                        time1 = time1.AddMinutes(1);
                    }
                    else
                    {
                        time1 = time1.AddSeconds(1);
                    }
                }
            }
            
            // The last point and the gap after it are added only when it is not NaN and a previous
            // batch's first time is known.
            var last = arrData.Last();
            if (!double.IsNaN(last.Value))
            {
                if (preFirstDataTime != default)
                {
                    tmpLineData.Add(last);
                    var time1 = last.TradeingTime;
                    // A last point at close time fills from the open on the date of the previous
                    // batch's first point.
                    if (CheckIsCloseTime(time1))
                    {
                        var openTime = m_arrTradingTimeInfo[0].OpenTime;
                        time1 = new DateTime(preFirstDataTime.Year, preFirstDataTime.Month, preFirstDataTime.Day, openTime.Hour, openTime.Minute, openTime.Second);
                    }
                    else if ((preFirstDataTime - time1).TotalHours >= 24)
                    {
                        return tmpLineData;
                    }
                    if (intervalType == IntervalType.Minute)
                    {
                        time1 = time1.AddMinutes(1);
                    }
                    else
                    {
                        time1 = time1.AddSeconds(1);
                    }
                    // The tail fill stops before preFirstDataTime, since that point is already
                    // drawn from the earlier batch.
                    while (time1 < preFirstDataTime)
                    {
                        if (GlobalFunction.CanDraw(this.m_arrTradingTimeInfo, time1, false))
                        {
                            tmpLineData.Add(new LineData
                            {
                                TradeingTime = time1,
                                Value = last.Value
                            });
                        }
                        if (intervalType == IntervalType.Minute)
                        {
                            time1 = time1.AddMinutes(1);
                        }
                        else
                        {
                            time1 = time1.AddSeconds(1);
                        }
                    }
                }
            }
            return tmpLineData;
        }

        /// <summary>
        /// For a known symbol, history is requested at the month's stored interval type instead of
        /// the one passed in.
        /// </summary>
        protected override bool SubHistoryQuote(string strSymbol, IntervalType enumIntervalType)
        {
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var strMonth)
                && NameToParamMap.TryGetValue(strMonth, out var param))
            {
                return base.SubHistoryQuote(strSymbol, param.IntervalType);
            }
            else
            {
                return base.SubHistoryQuote(strSymbol, enumIntervalType);
            }
        }

        /// <summary>
        /// Realtime values for unmapped symbols are dropped.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            if (m_mapConvertToDisplayName.TryGetValue(strSymbol, out var strMonth))
            {
                DrawLine(strMonth, daTime, dValue);
            }
        }

        /// <summary>
        /// Zero interval or parameter becomes 1. For minute data with interval 5 and parameter 20,
        /// the symbol is the prefix plus "5Min.Param20.", the tick count, "." and both underlyings
        /// joined, and the formula is "Function(5Min, CC, 20, A.LTP, B.IV)". A registration failure
        /// is logged, and the symbol is still returned, so the line is created either way.
        /// </summary>
        private string EditSpread(string strSymbolA, string strSymbolB, IntervalType intervalType, int iInterval, int iParam)
        {
            if (iInterval == 0)
            {
                iInterval = 1;
            }
            if (iParam == 0)
            {
                iParam = 1;
            }
            string strSpreadSymbol;
            string strInterval;
            if (intervalType == IntervalType.Minute)
            {
                strSpreadSymbol = string.Format("{0}{1}Min.Param{2}.{3}.{4}{5}", m_strSpreadSymbolTitle, iInterval, iParam, DateTime.Now.Ticks, strSymbolA, strSymbolB);
                strInterval = "Min";
            }
            else
            {
                strSpreadSymbol = string.Format("{0}{1}Sec.Param{2}.{3}.{4}{5}", m_strSpreadSymbolTitle, iInterval, iParam, DateTime.Now.Ticks, strSymbolA, strSymbolB);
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
                    Formula = $"Function({iInterval}{strInterval}, CC, {iParam}, A.LTP, B.IV)"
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

        /// <summary>
        /// Months without stored settings raise no event.
        /// </summary>
        public void UpdateLine(string strName)
        {
            WriteLog("", false, "UpdateLine");
            if (NameToParamMap.TryGetValue(strName, out var param))
            {
                WriteLog($"strName:{strName}, IntervalType:{param.IntervalType}, Interval:{param.Interval}", false, "UpdateLine");
                OnParamChanged(strName, param.IntervalType, param.Interval);
            }
        }

        /// <summary>
        /// Raises one event per month in NameToParamMap with that month's stored interval.
        /// </summary>
        public void UpdateAllLine()
        {
            WriteLog("", false, "UpdateAllLine");
            foreach (var pair in this.NameToParamMap)
            {
                WriteLog($"strName:{pair.Key}, IntervalType:{pair.Value.IntervalType}, Interval:{pair.Value.Interval}", false, "UpdateAllLine");
                OnParamChanged(pair.Key, pair.Value.IntervalType, pair.Value.Interval);
            }
        }
    }
}
