/*
 * Loads and saves this graph view's user settings and derives the chart's time axis. Chart
 * visibility and crosshair flags come from the VolatilityTrend2 section of the user-setting store.
 * Each mix-month is mapped to its futures, G and underlying symbols. A session string of
 * `start~end` pairs joined by `;` becomes dated TradingTimeInfo windows. The chart's visible index
 * range is clamped, and the widget state is written to and read back from JSON. OnMonthUpdated
 * diffs the month list, waits for loading, keeps a settings snapshot in m_objWidgetSetting while
 * lines are rebuilt, then clears it.
 */
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using Newtonsoft.Json;
using ChartSetting;
using System.Windows;
using Prism.Events;

namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        #region function

        // 因應舊版存有使用者設定，故轉換成新格式舊版(須注意圖表名稱)
        private void InitialChartVisibleLegacy()
        {
            // Each legacy key is read as text and parsed with bool.Parse, which throws on anything
            // other than "true"/"false" in any case; the defaults here decide visibility when a
            // key was never stored.
            SetChartVisibleUserSetting("CalculateUnderlyingChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "CalculateUnderlyingVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("UnderlyingChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "UnderlyingVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("ATMSTDChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "ATMSTDVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("ATMSTDTVChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "ATMSTDTVVisible", "true", GlobalDefine.USER_SETTING_PATH)));

            SetChartVisibleUserSetting("FIVChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "FIVVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("TailChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "TailVisible", "false", GlobalDefine.USER_SETTING_PATH)));

            SetChartVisibleUserSetting("D25STDChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "D25STDVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("D25STDTVChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "D25STDTVVisible", "false", GlobalDefine.USER_SETTING_PATH)));

            SetChartVisibleUserSetting("IVChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "IVVisible", "true", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("CPSkewChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "CPSkewVisible", "true", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("CPIV25Chart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "CPIV25Visible", "true", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("CPSkewDifferenceChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "CPSkewDifferenceVisible", "false", GlobalDefine.USER_SETTING_PATH)));

            SetChartVisibleUserSetting("SpreadChart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "SpreadVisible", "true", GlobalDefine.USER_SETTING_PATH)));
            SetChartVisibleUserSetting("CC_Chart", bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "CCVisible", "false", GlobalDefine.USER_SETTING_PATH)));
            // Writes "0" to ApplyLegacyVisible only after all fourteen conversions above have run,
            // because an exception from any bool.Parse leaves this method before this line.
            TCoreAPI.Util.WriteString("VolatilityTrend2", "ApplyLegacyVisible", "0", GlobalDefine.USER_SETTING_PATH);
        }

        /// <summary>
        /// Get Chart's Property
        /// </summary>
        private void InitialGraphProperty()
        {
            // All three crosshair line flags default to visible when the store has no value.
            ChartHorizontalLineVisible = bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "ChartHorizontalLineVisible", "true", GlobalDefine.USER_SETTING_PATH));
            ChartVerticalLineVisible = bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "ChartVerticalLineVisible", "true", GlobalDefine.USER_SETTING_PATH));
            ChartCrossLineVisible = bool.Parse(TCoreAPI.Util.ReadString("VolatilityTrend2", "ChartCrossLineVisible", "true", GlobalDefine.USER_SETTING_PATH));
        }

        /// <summary>
        /// A chart-setting change only clears the checked state of the theme color menu items.
        /// </summary>
        private void OnChartSettingChanged()
        {
            ClearThemeColorMenuItemChecked();
        }

        /// <summary>
        /// Initial Month Symbol
        /// </summary>
        /// <param name="objInfo"></param>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {

                // If fetching or converting the mix list throws, the exception is logged and the
                // maps keep whatever months were filled before the failure.
                var underlyingFMonthList = ((IEnumerable<MixSymbolInfo>)Puzzle.Predefine.Utilities.Utility.GetMixSymbolList(objInfo)).ToList();
                foreach (var mixSymbol in underlyingFMonthList)
                {
                    InitialMonthSymbolHelper(mixSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        
        /// <summary>
        /// Initial Month Symbol
        /// </summary>
        private void InitialMonthSymbolHelper(MixSymbolInfo mixSymbol)
        {
            // The display month is the shared key for the four symbol maps below, so two mix
            // symbols with the same display month leave only the later one's symbols.
            var sMonth = GlobalFunction.ConvertMonthToDisplay(mixSymbol.Month);
            // 加註G商品UnderlyingG 代號, 畫面與報價應改為顯示G商品報價, 原 Underlying 改為指定 mix 標的的期貨的真正underlying
            // G商品為假期貨, 實務上非正常行情
            var underlyingG = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", mixSymbol.MixSymbolPrefix);
            // With no Underlying.G entry for the mix prefix, the G map falls back to the futures
            // symbol, so it always holds a usable quote symbol.
            if (string.IsNullOrEmpty(underlyingG))
            {
                underlyingG = mixSymbol.UnderlyingF;
                WriteLog("Underlying.G is empty, use UnderlyingF instead. " + mixSymbol.UnderlyingF);
            }

            m_mapUnderlyingF[sMonth] = mixSymbol.UnderlyingF;
            m_mapUnderlyingF_Mix[sMonth] = mixSymbol.Symbol;
            m_mapUnderlyingG[sMonth] = underlyingG;
            m_mapUnderlying[sMonth] = mixSymbol.Underlying;
            WriteLog($"{mixSymbol}, Underlying.G:[{underlyingG}]");
        }

        /// <summary>
        /// Returns the instrument's TradableTime string, the session text that GetTradingTime
        /// parses.
        /// </summary>
        private string GetSession(string symbol)
        {
            var instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            WriteLog(symbol + " -> TradableTime:" + instrumentInfo.TradableTime);
            return instrumentInfo.TradableTime;
        }

        /// <summary>
        /// The default session is the underlying's own tradable time, and it is converted to local
        /// time, unlike custom sessions.
        /// </summary>
        private List<TradingTimeInfo> GetDefaultTradingTime()
        {
            var session = GetSession(m_strUnderlyingSymbol);
            return GetTradingTime(session, true);
        }

        private List<TradingTimeInfo> GetCustomTradingTime(string customSession)
        {
            // An empty session or one equal to the default counts as not customised. A time
            // template for the product is then applied globally to m_objChartSetting as a side
            // effect, and its session is used. Otherwise the given text is parsed as is; an empty
            // string makes GetTradingTime return null.
            var defaultSession = m_objChartSetting.GetDefaultSession();
            if (string.IsNullOrEmpty(customSession) || customSession == defaultSession)
            {
                // 沒有自訂交易時段
                var timeTemplateProduct = ChartSetting.MainControl.GetTimeTemplateProductBySymbol(GetTimeTemplateSymbol(m_objInfoBak));
                if (!string.IsNullOrEmpty(timeTemplateProduct)) // 有交易時段樣板
                {
                    m_objChartSetting.ApplyTemplate(timeTemplateProduct, TemplateItemType.Global);
                    customSession = m_objChartSetting.GetSession();
                    return GetTradingTime(customSession, false);
                }
                return GetTradingTime(customSession, false);
            }
            else
            {
                return GetTradingTime(customSession, false); // 使用自定義交易時段
            }
        }

        /// <summary>
        /// Builds a key `TC.{type}.{exchange}.{code}`; for example, a Futures symbol on exchange
        /// code EX with code ABC gives "TC.F.EX.ABC". Any type other than Option or Futures uses
        /// "S".
        /// </summary>
        private string GetTimeTemplateSymbol(ClassTypeInfo typeInfo)
        {
            var type = typeInfo.SymbolType switch
            {
                SymbolType.StockIndex => "S",
                SymbolType.Option => "O",
                SymbolType.Futures => "F",
                _ => "S",
            };
            var symbol = $"TC.{type}.{typeInfo.ExchangeInfo.Code}.{typeInfo.Code}";
            return symbol;
        }

        /// <summary>
        /// Get Trading Time
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private List<TradingTimeInfo> GetTradingTime(string session, bool toLocal)
        {
            try
            {
                // An empty session yields null rather than an empty list, so callers must handle
                // null.
                if(string.IsNullOrEmpty(session)) return null;
                // Every window is first placed on today's date from GetTimeNow and then pushed
                // forward by whole days below.
                var now = GlobalFunction.GetTimeNow();
                // A default DateTime marks that no window has been placed yet, so the first window
                // is never shifted against a previous close.
                var lastEndTime = new DateTime();
                var result = new List<TradingTimeInfo>();

                foreach (var daypart in session.Split(';'))
                {
                    var split = daypart.Split('~');
                    // A segment without exactly one '~' is logged and skipped; the other segments
                    // are still parsed.
                    if (split.Length != 2)
                    {
                        WriteLog("Daypart time error! value:" + daypart);
                        continue;
                    }
                    var start = split[0];
                    // The start and end are parsed as `date time:00`, so each part is expected in
                    // hour:minute form; a bad time throws, and the catch below returns null for
                    // the whole session.
                    var end = split[1];

                    // adjust session date
                    var tradingTime = new TradingTimeInfo
                    {
                        // ReSharper disable once StringLiteralTypo
                        OpenTime = DateTime.Parse($"{now:yyyy/MM/dd} {start}:00"),
                        // ReSharper disable once StringLiteralTypo
                        CloseTime = DateTime.Parse($"{now:yyyy/MM/dd} {end}:00")
                    };

                    // DateTime.Parse without an offset gives an unspecified kind, which
                    // ToLocalTime treats as UTC, so default sessions are read as UTC times.
                    if (toLocal)
                    {
                        tradingTime.OpenTime = tradingTime.OpenTime.ToLocalTime();
                        tradingTime.CloseTime = tradingTime.CloseTime.ToLocalTime();
                    }

                    // Keeps windows in order. For "15:00~05:00;08:45~13:45" on day D, the first
                    // window is D 15:00 to D+1 05:00. The second opens at D 08:45, which is before
                    // that close, so it moves to D+1 08:45.
                    if (lastEndTime != new DateTime())
                    {
                        while (tradingTime.OpenTime < lastEndTime)
                        {
                            tradingTime.OpenTime = tradingTime.OpenTime.AddDays(1);
                        }
                    }

                    // A close at or before the open rolls to the next day. In the example, 13:45
                    // moves to D+1 13:45; equal open and close give a 24-hour window.
                    while (tradingTime.CloseTime <= tradingTime.OpenTime)
                    {
                        tradingTime.CloseTime = tradingTime.CloseTime.AddDays(1);
                    }

                    lastEndTime = tradingTime.CloseTime;
                    result.Add(tradingTime);
                }

                // Logs every resulting window for diagnosis.
                for (var i = 0; i < result.Count; i++)
                {
                    WriteLog($"OpenTime:{result[i].OpenTime} -> CloseTime:{result[i].CloseTime}");
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception discards all windows and returns null, the same as an empty
                // session.
                WriteLog($"{ex}", true);
                return null;
            }
        }

        /// <summary>
        /// Apply Trading Time Filter
        /// </summary>
        /// <param name="tradingTimeInfos"></param>
        /// <param name="filterTimeInfos"></param>
        /// <returns></returns>
        private List<TradingTimeInfo> FilterTradingTimeByDefault(List<TradingTimeInfo> tradingTimeInfos, List<TradingTimeInfo> filterTimeInfos)
        {
            // Walks each input window one second at a time, keeping contiguous runs where CanDraw
            // accepts the second; each run becomes one output window ending at its last accepted
            // second. For 08:45:00–08:45:05 with only 08:45:01–08:45:03 accepted, the output is
            // one window 08:45:01–08:45:03. A 24-hour window costs 86,401 checks.
            var newTradingTime = new List<TradingTimeInfo>();
            foreach (var info in tradingTimeInfos)
            {
                var newData = new TradingTimeInfo();
                while (info.OpenTime <= info.CloseTime)
                {
                    if (GlobalFunction.CanDraw(filterTimeInfos, info.OpenTime))
                    {
                        // A default OpenTime means no run is open, so the first accepted second
                        // starts one.
                        if (newData.OpenTime == default)
                        {
                            newData.OpenTime = info.OpenTime;
                        }
                        newData.CloseTime = info.OpenTime;
                    }
                    else
                    {
                        // A rejected second closes the current run, if any, and starts a fresh
                        // empty one.
                        if (newData.OpenTime != default)
                        {
                            newTradingTime.Add(newData);
                        }
                        newData = new TradingTimeInfo();
                    }

                    // Advances the input item's own OpenTime in place, so after the call each
                    // input window's OpenTime is one second past its CloseTime.
                    info.OpenTime = info.OpenTime.AddSeconds(1);
                }

                // Emits a run still open when the window ends.
                if (newData.OpenTime != default)
                {
                    newTradingTime.Add(newData);
                }
            }

            return newTradingTime;
        }

        /// <summary>
        /// Adjust Visible Range
        /// </summary>
        /// <param name="iNewMin"></param>
        /// <param name="iNewMax"></param>
        private void AdjustSciChartVisibleRange(int iNewMin, int iNewMax)
        {
            try
            {
                // Enforces a minimum width. With m_iMinVisibleRange 50, a request of 10..30
                // becomes 0..50 because max 30 ≤ 50. A request of 100..120 keeps its max and
                // becomes 70..120.
                if (iNewMax - iNewMin < m_iMinVisibleRange)
                {
                    if (iNewMin == 0 || iNewMax <= m_iMinVisibleRange)
                    {
                        iNewMin = 0;
                        iNewMax = m_iMinVisibleRange;
                    }
                    else
                    {
                        iNewMin = iNewMax - m_iMinVisibleRange;
                    }
                }
                // The longest series length is the reference for every bound below.
                int iMaxSeriesCount = UnderlyingChart.GetMaxSeriesCount();

                int visibleCount = 0;
                // A chosen time span overrides the requested min with the start index for that
                // many days and extends max 20% past the data. With 1000 points and start 800, the
                // width is 200 and max becomes 1040.
                if (TimeAmount != TimeAmount.None)
                {
                    iNewMin = UnderlyingChart.GetStartIndexByDays(TimeAmount);
                    visibleCount = iMaxSeriesCount - iNewMin;
                    // 一些符本缺漏值(交易時段對不起來)會有rendering 問題修正
                    iNewMax = iMaxSeriesCount + Convert.ToInt32(visibleCount * 0.2);
                }
                // In fixed-days mode a pending time span is replaced by LowerBoundVisibleMin as
                // the start. TimeAmount is reset to None so later calls keep the user's range, and
                // min is never allowed below that bound.
                if (IsFixedDays)
                {
                    if (TimeAmount != TimeAmount.None)
                    {
                        iNewMin = LowerBoundVisibleMin;
                        visibleCount = iMaxSeriesCount - iNewMin;
                        // 一些符本缺漏值(交易時段對不起來)會有rendering 問題修正
                        iNewMax = iMaxSeriesCount + Convert.ToInt32(visibleCount * 0.2);
                        TimeAmount = TimeAmount.None;
                    }

                    if (iNewMin < LowerBoundVisibleMin)
                    {
                        iNewMin = LowerBoundVisibleMin;
                    }
                }
                //	下界會自動照UI timespan計算設定所選區間, 但上界則是延展20%給使用者操作
               visibleCount = iNewMax - iNewMin;
               // Max may go past the data end by 20% of the visible width, but never past 1.2 ×
               // the series length. With 1000 points and a range of 0..1200, the width is 1200,
               // which gives 1240, capped to 1200.
               var scaleUp2DataEnd = iMaxSeriesCount + Convert.ToInt32(visibleCount * 0.2);
                if (scaleUp2DataEnd > iMaxSeriesCount * 1.2) scaleUp2DataEnd = (int)(iMaxSeriesCount * 1.2);
                if (iNewMax > scaleUp2DataEnd) iNewMax = scaleUp2DataEnd;
                m_objModel.VisibleRange = new IndexRange(iNewMin, iNewMax);

                // The go-to-last-point control shows only when the range ends before the last data
                // index.
                IsShowGoToLastPoint = m_objModel.VisibleRange.Max < iMaxSeriesCount - 1;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Serialises the view state; SetSetting reads back the same keys. Per-chart keys are built
        /// from each chart's runtime class name, so renaming a chart class changes its stored key.
        /// </summary>
        public JObject GetSetting()
        {
            try
            {
                var objJsonObject = new JObject();
                var objChartSetting = new JObject();
                var arrCustomTradingTime = new JArray();
                var arrIVNoiseClearingParam = new JArray();
                var arrCCPeriodParam = new JArray();

                objJsonObject["ThemeColor"] = ThemeColor.ToString();
                objJsonObject["ChartVerticalLineVisible"] = ChartVerticalLineVisible;
                objJsonObject["ChartHorizontalLineVisible"] = ChartHorizontalLineVisible;
                objJsonObject["ChartCrossLineVisible"] = ChartCrossLineVisible;

                foreach (var chart in _chartList)
                {
                    // The key comes from the chart's class name plus "Visible" or "Setting", not
                    // from any display name.
                    var name = chart.GetType().Name;
                    objJsonObject[name + "Visible"] = chart.Visible;
                    objJsonObject[name + "Setting"] = chart.GetSetting();
                }

                objJsonObject["TimeAmount"] = TimeAmount.ToString();
                objJsonObject["Interval"] = m_objModel.Interval;
                objJsonObject["FixedDays"] = FixedDays;
                objJsonObject["IntervalType"] = IntervalType.ToString();
                objJsonObject["ChartMode"] = Mode.ToString();
                // Stores the single CC parameter; per-month CC settings go under CCPeriodParam.
                objJsonObject["CCParam"] = CC_Chart.CCParam;

                // 20210401 CustomTradingTime
                foreach (var item in m_objChartSetting.TradingTimes)
                {
                    // Each custom trading time is stored field by field with hour, minute and
                    // second kept separate, in list order.
                    var objData = new JObject();
                    objData["IsEnable"] = item.IsEnable;
                    objData["Title"] = item.Title;
                    objData["StartHour"] = item.StartHour;
                    objData["StartMinute"] = item.StartMinute;
                    objData["StartSecond"] = item.StartSecond;
                    objData["EndHour"] = item.EndHour;
                    objData["EndMinute"] = item.EndMinute;
                    objData["EndSecond"] = item.EndSecond;
                    arrCustomTradingTime.Add(objData);
                }

                // 20210607 Task#7/2 costomize chart setting, move to ChartSetting
                objChartSetting["CustomTradingTime"] = arrCustomTradingTime;
                // FilterIVOut is nested under ChartSetting together with CustomTradingTime, not at
                // the top level.
                objChartSetting["FilterIVOut"] = m_objChartSetting.FilterIVOut;
                // 20210607 Task#7/2 costomize chart setting
                
                foreach (var noiseClearingInfo in IVChart.NameToNoiseClearingMap)
                {
                    // One entry per month name in the IV noise-clearing map.
                    var objData = new JObject();
                    objData["Name"] = noiseClearingInfo.Key;
                    objData["EMAPeriod"] = noiseClearingInfo.Value.EMAPeriod;
                    objData["DataPointsForSmoothing"] = noiseClearingInfo.Value.DataPointsForSmoothing;
                    objData["IsEnable"] = noiseClearingInfo.Value.IsEnable;
                    arrIVNoiseClearingParam.Add(objData);
                }

                foreach (var cc_paramInfo in CC_Chart.NameToParamMap)
                {
                    var objData = new JObject();
                    objData["Name"] = cc_paramInfo.Key;
                    objData["Interval"] = cc_paramInfo.Value.Interval;
                    objData["IntervalType"] = cc_paramInfo.Value.IntervalType.ToString();
                    // A missing PeriodItem is written as a null value; on restore it becomes an
                    // empty string and matches no period item.
                    objData["PeriodItemValue"] = cc_paramInfo.Value.PeriodItem?.Value;
                    arrCCPeriodParam.Add(objData);
                }

                objJsonObject["IVNoiseClearing"] = arrIVNoiseClearingParam;
                objJsonObject["CCPeriodParam"] = arrCCPeriodParam;
                objJsonObject["ChartSetting"] = objChartSetting;

                return objJsonObject;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }

            // Any failure while building returns an empty object, dropping everything gathered so
            // far.
            return new JObject();
        }

        public void SetSetting(JObject objData, ClassTypeInfo objClassTypeInfo, int iUniKey)
        {
            try
            {
                // These sections are read with `as`, so a missing or wrongly typed section becomes
                // null and its restore step is skipped.
                var jtIVNoiseClearingParam = objData["IVNoiseClearing"] as JArray;
                var jtCCPeriodParam = objData["CCPeriodParam"] as JArray;
                var jtChartSetting = objData["ChartSetting"] as JObject;
                
                // The whole object is kept in m_objWidgetSetting; OnMonthUpdated reuses it instead
                // of taking a fresh snapshot when it is not null.
                m_objWidgetSetting = objData;
                Interval = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "Interval", 1);
                ThemeColor = JsonHelper.GetSafeJsonEnumData(m_objWidgetSetting, "ThemeColor", ThemeColor.Dark);
                // IntervalType is restored only when second intervals are shown; otherwise the
                // current type stays.
                if (IsShowSecInterval)
                {
                    IntervalType = JsonHelper.GetSafeJsonEnumData(m_objWidgetSetting, "IntervalType", IntervalType.Minute);
                }
                if(jtChartSetting != null)
                {
                    var arrCustomTradingTime = jtChartSetting["CustomTradingTime"] as JArray;
                    if (arrCustomTradingTime != null)
                    {
                        // The trading-time list is rebuilt through Dispatcher.Invoke, which blocks
                        // until the UI thread finishes, so the list is complete before Initial
                        // runs.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                m_objChartSetting.TradingTimes.Clear();
                                // An element that is not a JSON object throws inside this block;
                                // the error is logged and the list keeps the items added before
                                // it.
                                foreach (JObject objItem in arrCustomTradingTime)
                                {
                                    var customTradingTime = new CustomTradingTimeSettingViewModel
                                    {
                                        IsEnable = JsonHelper.GetSafeJsonBooleanData(objItem, "IsEnable", false),
                                        Title = JsonHelper.GetSafeJsonStringData(objItem, "Title", ""),
                                        StartHour = JsonHelper.GetSafeJsonIntegerData(objItem, "StartHour", 0),
                                        StartMinute = JsonHelper.GetSafeJsonIntegerData(objItem, "StartMinute", 0),
                                        StartSecond = JsonHelper.GetSafeJsonIntegerData(objItem, "StartSecond", 0),
                                        EndHour = JsonHelper.GetSafeJsonIntegerData(objItem, "EndHour", 0),
                                        EndMinute = JsonHelper.GetSafeJsonIntegerData(objItem, "EndMinute", 0),
                                        EndSecond = JsonHelper.GetSafeJsonIntegerData(objItem, "EndSecond", 0)
                                    };

                                    m_objChartSetting.AddTradingTime(customTradingTime);
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLog($"{e}", true);
                            }
                        });
                    }
                    // FilterIVOut is set outside the dispatcher call and defaults to false.
                    m_objChartSetting.FilterIVOut = JsonHelper.GetSafeJsonBooleanData(jtChartSetting, "FilterIVOut", false);
                }

                // Initial runs after trading times are restored and before the CC and
                // noise-clearing maps are filled.
                Initial(objClassTypeInfo, iUniKey);

                // Defaults to 20 when the key is missing.
                CC_Chart.CCParam = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "CCParam", 20);

                if (jtCCPeriodParam != null)
                {
                    //  刪除此次export內不存在的月份index
                    var currentMonthList = objClassTypeInfo.MonthList.Select(i => GlobalFunction.ConvertMonthToDisplay(i)).ToList();
                    // Per-month CC parameters are restored only for months present in the current
                    // month list.
                    foreach (var item in jtCCPeriodParam)
                    {
                        var itemObj = (JObject)item;

                        //  檢查targer month是否存在月份index內
                        var currentMonth = JsonHelper.GetSafeJsonStringData(itemObj, "Name", "");
                        // Months from the saved data that are not in the current contract list are
                        // dropped.
                        if (!currentMonthList.Contains(currentMonth)) continue;

                        var interval = JsonHelper.GetSafeJsonIntegerData(itemObj, "Interval", 0);
                        // An unparsable IntervalType leaves the enum's default value.
                        Enum.TryParse(JsonHelper.GetSafeJsonStringData(itemObj, "IntervalType", ""), out IntervalType intervalType);
                        var periodItemValue = JsonHelper.GetSafeJsonStringData(itemObj, "PeriodItemValue", "");
                        // The period item is matched by its stored value; no match gives a null
                        // period item.
                        var intervalModel = new CC_ChartParamModel(intervalType, interval, CC_Chart.PeriodParamList.FirstOrDefault(i => i.Value == periodItemValue));
                        // TryAdd keeps an entry already in the map for that month, so saved values
                        // do not overwrite it.
                        CC_Chart.NameToParamMap.TryAdd(currentMonth, intervalModel);
                    }
                }

                if (jtIVNoiseClearingParam != null)
                {
                    foreach (var item in jtIVNoiseClearingParam)
                    {
                        var itemObj = (JObject)item;
                        var ema = JsonHelper.GetSafeJsonIntegerData(itemObj, "EMAPeriod", 0);
                        var dp = JsonHelper.GetSafeJsonIntegerData(itemObj, "DataPointsForSmoothing", 0);
                        var enable = JsonHelper.GetSafeJsonBooleanData(itemObj, "IsEnable", false);
                        var month = JsonHelper.GetSafeJsonStringData(itemObj, "Name", "");
                        var info = new NoiseClearingModel(dp, ema, enable);
                        // Unlike the CC map, noise-clearing entries are not filtered by current
                        // month and are added with Add.
                        IVChart.NameToNoiseClearingMap.Add(month, info);
                    }
                }

                // Redraws the IV lines with the restored noise-clearing settings.
                IVChart.UpdateLine();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Rebuilds lines when the month list changes. With a previous list [A,B] and a new list
        /// [B,C], month A's lines are deleted and C's are created. Both locks keep this from
        /// overlapping other month or setting updates.
        /// </summary>
        public void OnMonthUpdated(object obj)
        {
            try
            {
                IsLockScreen = true;
                lock (m_objMonthBakLock)
                {
                    var month = obj as List<string>;
                    // The previous list is compared to the new one in both directions to find
                    // months removed and months added.
                    var deleteMonthList = m_arrMonthBak.Except(month).ToList();
                    var createMonthList = month.Except(m_arrMonthBak).ToList();

                    // 等待Data Loading完畢
                    SpinWait.SpinUntil(() => !m_bIsLoading);

                    // Reached only after loading stops. A snapshot from SetSetting is kept;
                    // otherwise the current settings are captured so RestoreSetting can reapply
                    // them to the rebuilt lines.
                    lock (m_objWidgetSettingLock)
                    {
                        m_objWidgetSetting ??= GetSetting();
                    }

                    // Order matters: old lines are deleted, new ones are created, and then the
                    // saved settings are applied to the new set.
                    DeleteLineByMonthList(deleteMonthList);
                    CreateLineByMonthList(createMonthList);
                    RestoreSetting();
                    UpdateChartInterval(m_objModel.Interval, IntervalType);

                    ProcessInsufficientData(false);
                    UpdateLoadingBar();
                    UpdateChartStatus(null);
                    // Sorting runs only when months were added, since deleting alone leaves the
                    // order unchanged.
                    if (createMonthList.Count > 0) // 有創建新的月份時才排序, 避免只刪除時無變化
                    {
                        SortLine();
                    }

                    lock (m_objWidgetSettingLock)
                    {
                        // The snapshot is cleared so the next month change captures current
                        // settings instead of stale ones.
                        m_objWidgetSetting = null;
                    }

                    // Stores the received list itself as the baseline for the next diff.
                    m_arrMonthBak = month;
                    WriteLog(string.Join(",", m_arrMonthBak) ?? "");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        #endregion
    }
}
