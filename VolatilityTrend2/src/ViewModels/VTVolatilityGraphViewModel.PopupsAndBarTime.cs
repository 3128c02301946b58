/*
 * Handles the commands and helpers around the volatility graph. It sends one chart's settings to
 * another widget over the event platform and edits chart settings in a dialog. It jumps the
 * visible range to a time chosen in a picker and tracks the next bar's time window for the
 * countdown. The picker path uses GetFakeTimeByRealTime to map dates older than the chart's start
 * onto the chart's own time axis, then runs the insufficient-data path. Logging goes through
 * WriteLog, which tags each line with the variety code, UniKey and calling method.
 */
using ChartSetting;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;
using Point = System.Windows.Point;
using System.Collections.Concurrent;
using static VolatilityTrend2.Views.ChartSettingView;
using M2TimePicker;

namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        /// <summary>
        /// 當使用者點了chart的右上角以後，把相關資訊傳送給單一市場的chart client
        /// </summary>
        /// <param name="enumChart">使用者點選的Chart種類</param>
        private void OnPopupChart(Enums.Chart enumChart)
        {
            OpenWidgetEventPlatformArgs objEventPlatformArgs = new OpenWidgetEventPlatformArgs(this);

            JObject objSetting = GetSetting();

            WriteLog($"chart:{enumChart}");

            // The clicked chart's name is stored under the key "Chart".
            objSetting[nameof(Chart)] = enumChart.ToString();

            foreach (var chartItem in _chartList)
            {
                var name = chartItem.GetType().Name + "Setting";

                if (chartItem.ChartType == enumChart)
                {
                    // The clicked chart's "<TypeName>Setting" entry is copied to
                    // TechnicalChartSetting before the Remove below, which strips every per-chart
                    // entry; in the other order that setting would be lost.
                    objSetting["TechnicalChartSetting"] = objSetting[name];
                }
                objSetting.Remove(name);
            }

            objSetting["VarietyName"] = m_objInfoBak.Name;
            objSetting["VarietyNameCode"] = m_objInfoBak.Code;
            objSetting["Exchange"] = m_objInfoBak.ExchangeInfo.Code;

            // The month list is read under m_objMonthBakLock; when it is null the "Month" key is
            // left out of the message.
            lock (m_objMonthBakLock)
            {
                if (m_arrMonthBak != null)
                {
                    JArray arrMonth = new JArray();

                    foreach (string strMonth in m_arrMonthBak)
                    {
                        arrMonth.Add(strMonth);
                    }

                    objSetting["Month"] = arrMonth;
                }
                else
                {
                    WriteLog("cannot not find the month");
                }
            }

            // The settings travel as compact JSON in Param, routed by the TrendIV channel and the
            // menu item in Args.
            objEventPlatformArgs.Param = objSetting.ToString(Formatting.None);
            objEventPlatformArgs.Args = MenuGroupItems.TrendIV_AllMarketQuotes;
            objEventPlatformArgs.SetChannel(EventPlatformChannelEnum.TrendIV);

            VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform(objEventPlatformArgs.EventPlatformChannel).Publish(objEventPlatformArgs);
        }

        /// <summary>
        /// 打開Chart Setting 的指令
        /// </summary>
        private void OnOpenChartSetting()
        {
            try
            {
                ChartSettingView objWindow = new ChartSettingView();
                // The dialog edits a deep copy, so cancelling or closing it leaves
                // m_objChartSetting unchanged.
                ChartSettingViewModel objCurChartSetting = m_objChartSetting.DeepClone();

                objWindow.DataContext = objCurChartSetting;

                if (objWindow.ShowDialog().GetValueOrDefault())
                {
                    // A data refresh is published only when the trading-time list (compared
                    // element by element, in order) or FilterIVOut changed; other edits are
                    // adopted without reloading.
                    bool bRefreshData = !(m_objChartSetting.TradingTimes.SequenceEqual(objCurChartSetting.TradingTimes)
                        && m_objChartSetting.FilterIVOut == objCurChartSetting.FilterIVOut);

                    IVChart.FilterIVOut = objCurChartSetting.FilterIVOut;
                    m_objChartSetting = objCurChartSetting;

                    if (bRefreshData)
                    {
                        WriteLog($"chart setting changed");
                        m_objRefreshChartDataEventPlatform.Publish();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 開啟選擇時間的視窗，選完後跳到該時間的值
        /// </summary>
        private void OnOpenTimePickerWindow()
        {
            try
            {
                TimePickerWindow objWindow = new TimePickerWindow();

                objWindow.Topmost = true;

                objWindow.Owner = Window.GetWindow(ParentViewModel.View);

                int iAvailableDays = 0;

                if (IntervalType == IntervalType.Second)
                {
                    iAvailableDays = 5; // 最多只能選取 5天的範圍(秒線圖)
                }
                else
                {
                    iAvailableDays = 30; // 最多只能選取 30天的範圍(分線圖)
                }

                DateTime dtBegin = DateTime.Now, dtEnd = DateTime.Now.Date;

                // dtBegin steps back iAvailableDays - 1 times through GetBeforeTradeDateTime, so
                // together with today the window counts iAvailableDays days, e.g. 29 steps for a
                // minute chart.
                for (int i = 0; i < iAvailableDays - 1; i++)
                {
                    dtBegin = GlobalFunction.GetBeforeTradeDateTime(dtBegin, m_strUnderlyingSymbol);
                }

                objWindow.timePicker.SetEnabledTimeRange(dtBegin.Date, dtEnd);

                // 依照週六日假設日，設置禁止時間範圍
                for (; dtBegin.Date <= dtEnd; dtBegin = dtBegin.AddDays(1))
                {

                    // Each calendar day from dtBegin through today is tested, and a holiday is
                    // disabled from its midnight to the last tick before the next midnight. This
                    // loop advances dtBegin, which is no longer needed after SetEnabledTimeRange.
                    if (VolatilityTrend2Module.m_objQuoteService.IsHoliday(dtBegin.ToString("yyyyMMdd"), m_strUnderlyingSymbol))
                    {
                        objWindow.timePicker.SetDisableTimeRange(dtBegin.Date, dtBegin.Date.AddDays(1).AddTicks(-1));
                    }
                }

                // Nothing happens when the dialog is cancelled or there is no UnderlyingChart.
                if (objWindow.ShowDialog().GetValueOrDefault() && UnderlyingChart != null)
                {
                    DateTime dtStartTime = UnderlyingChart.GetStartTime();

                    DateTime dt = objWindow.DateTime;
                    int iIndex = 0;
                    bool bNeedCalculate = false;

                    DateTime dtNow;

                    if (objWindow.timePicker.TimeInputType == TimeInputType.Day &&
                        GlobalFunction.GetOpenTime(m_arrTradingTimeInfo, IntervalType, Interval, out dtNow))
                    {
                        // 如果是只可輸入日期的狀態，可能會跳到當天還沒開盤的時間(沒有時間索引的值會讓數值讀取異常)
                        // e.g:現在夜盤開盤時間是20:30，value為20:29
                        // 用預設的日期會跳到 09:00，所以改用當天開盤時間才對
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, dtNow.Hour, dtNow.Minute, dtNow.Second);
                    }

                    // A time at or after the chart's first loaded time maps straight to an index.
                    // An earlier time is first mapped onto the chart's time axis and flagged for
                    // the loading path below.
                    if (dt >= dtStartTime)
                    {
                        iIndex = UnderlyingChart.GetIndexByTime(dt);
                    }
                    else
                    {
                        DateTime dtFakeTime = GetFakeTimeByRealTime(dt);
                        iIndex = UnderlyingChart.GetIndexByTime(dtFakeTime);
                        bNeedCalculate = true;
                    }

                    WriteLog($"Jump to:{dt}, timepicker time:{objWindow.DateTime}, startTime:{dtStartTime}, index:{iIndex}");

                    // -1 means the time has no index on the chart, and the view is left as it was.
                    if (iIndex == -1)
                    {
                        return;
                    }

                    // 先跳去該時間的位置，再設為無選取的狀態
                    TimeAmount = TimeAmount.None;

                    // The right edge is pushed past the last point by 20% of the distance from the
                    // target: with 1000 points and iIndex 800, iOffSet is 200 and iMax is 1040.
                    int iMaxCount = UnderlyingChart.GetMaxSeriesCount();
                    int iOffSet = iMaxCount - iIndex;
                    int iMax = iMaxCount + Convert.ToInt32(iOffSet * 0.2);

                    // 如果max最大值比最少可看範圍來的小，則修正最大值
                    if (iMax - iIndex < m_iMinVisibleRange)
                    {
                        // E.g. with 1000 points and iIndex 990, iMax is 1002; a span of 12 below
                        // m_iMinVisibleRange is widened to iIndex + m_iMinVisibleRange.
                        iMax = iIndex + m_iMinVisibleRange;
                    }

                    if (bNeedCalculate)
                    {
                        // The screen is locked and loading is flagged before the range moves into
                        // the older region, so ProcessInsufficientData and UpdateLoadingBar run
                        // with that state.
                        m_bIsLoading = IsLockScreen = true;

                        // A fixed-days view is switched to a 1-minute chart with the time-amount
                        // buttons shown before the new range is set.
                        if (IsFixedDays)
                        {
                            FixedDays = 0;
                            Interval = 1;
                            IntervalType = IntervalType.Minute;
                            IsShowTimeAmountButtons = true;
                            UpdateLine(false);
                        }

                        m_objModel.VisibleRange = new IndexRange(iIndex, iMax);
                        RaisePropertyChanged(nameof(VisibleRange));

                        ProcessInsufficientData(false);

                        UpdateLoadingBar();
                    }
                    else
                    {
                        if (IsFixedDays)
                        {
                            FixedDays = 0;
                            Interval = 1;
                            IntervalType = IntervalType.Minute;
                            IsShowTimeAmountButtons = true;
                            UpdateLine(false);
                        }

                        m_objModel.VisibleRange = new IndexRange(iIndex, iMax);
                        RaisePropertyChanged(nameof(VisibleRange));
                    }

                    UpdateAnnotations();

                    m_bIsPinVisibleMin = true;
                }
            }
            catch(Exception ex)
            {
                WriteLog($"{ex}");
            }
        }

        /// <summary>
        /// 把讀取資料的時間轉換成Chart內的時間(主要用於TimePicker)
        /// </summary>
        private DateTime GetFakeTimeByRealTime(DateTime realDate)
        {
            int iDays = 0;

            // 轉換成chart當下存在的時間(主要是用來正規化時間)
            DateTime dtNow = DateTime.Now.Date;

            // iDays counts GetBeforeTradeDateTime steps from today back to realDate's date, e.g. 2
            // for a date two steps back; the loop ends once a step reaches or passes that date.
            while (realDate.Date < dtNow)
            {
                dtNow = GlobalFunction.GetBeforeTradeDateTime(dtNow, m_strUnderlyingSymbol);
                iDays++;
            }

            // The anchor is the date of the last key in the blank-data series for the current
            // interval, keyed "{Interval}-Second" for second charts and "Minute" otherwise. A
            // missing key or an empty series throws to the caller's catch.
            if (IntervalType == IntervalType.Second)
            {
                var arrItem = m_blankData[$"{Interval}-{IntervalType.Second}"];
                dtNow = arrItem.Last().Key.Date;
            }
            else
            {
                var arrItem = m_blankData[$"{IntervalType.Minute}"];
                dtNow = arrItem.Last().Key.Date;
            }

            // iDays is subtracted from the anchor as calendar days, and realDate's time of day is
            // kept: anchor date D and iDays 2 give D minus two days at realDate's hour, minute and
            // second.
            dtNow = dtNow.Date.AddDays(-iDays);

            return new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, realDate.Hour, realDate.Minute, realDate.Second);
        }

        /// <summary>
        /// 打開或關閉商品資訊的列表
        /// </summary>
        private void OnProductInfoVisible()
        {
            m_objProductInfoVisibleEventPlatform.Publish();
        }

        /// <summary>
        /// CallerMemberName fills strCallerName with the calling method, so each log line names
        /// where it came from.
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolatilityTrend2Module.WriteLog($"[{m_strVarietyNameCode}-{UniKey}][{nameof(VTVolatilityGraphViewModel)}]{strCallerName}() {strMsg}", bIsException);
        }

        public void SendStatisticsData(string action)
        {
            // GetHashCode identifies this view model instance in the statistics call.
            VolatilityTrend2Module.SendStatisticsData(GetHashCode(), action);
        }
        #region K線貨幣倒數
        /// <summary>
        /// 更新下根K棒的換圖時間，用於堆貨幣倒數，和用來判斷是否超出交易時間
        /// </summary>
        private void UpdateNextBarTime(DateTime daTime, bool forceUpdate)
        {
            // A default time is ignored, and a repeated time is ignored unless forceUpdate is set.
            if (daTime == default)
            {
                return;
            }

            if (m_latestUnderlyingTime == daTime && !forceUpdate)
            {
                return;
            }

            m_latestUnderlyingTime = daTime;
            // An Interval of 0 is treated as 1 so the modulo and the bar length below stay valid.
            int iInterval = Interval == 0 ? 1 : Interval;
            DateTime daDaTime = GlobalFunction.AdjustPeriodTime(daTime, IntervalType, iInterval);

            if (IntervalType == IntervalType.Minute)
            {
                NextBarTimeFrom = daDaTime;
                // For minute bars the window starts at the period time from AdjustPeriodTime plus
                // daTime's minute remainder and seconds; daTime 10:07:30 with a 5-minute interval
                // adds 2 minutes and 30 seconds. The window ends one interval after the period
                // time.
                double iMinute = daTime.Minute % iInterval;
                NextBarTimeFrom = NextBarTimeFrom.AddMinutes(iMinute);
                NextBarTimeFrom = NextBarTimeFrom.AddSeconds(daTime.Second);
                NextBarTimeTo = daDaTime.AddMinutes(iInterval);
            }
            else
            {
                // Other interval types use the tick time itself as the start and the adjusted
                // period time as the end.
                NextBarTimeFrom = daTime;
                NextBarTimeTo = daDaTime;
            }

            // When the current clock, not daTime, is outside drawable trading time, both ends are
            // reset to default before the countdown annotations refresh.
            if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now, false))
            {
                NextBarTimeFrom = default;
                NextBarTimeTo = default;
            }

            UpdateCountDownAnnotations();
        }

        private bool TryFromatRealTime(string strSymbol, DateTime daTime, out DateTime formattedTime)
        {
            formattedTime = daTime;

            // Inside trading time the tick is kept unless the minute after it is outside trading
            // time; then the seconds are dropped, e.g. 13:44:30 becomes 13:44:00 if 13:45:30
            // cannot be drawn. Outside trading time, TryFormatToCloseTime decides.
            if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false))
            {
                // 交易時間內，判斷是否為交易時間內的最後一秒
                if (!GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime.AddMinutes(1), false))
                {
                    formattedTime = daTime.AddSeconds(-daTime.Second);
                }

                return true;
            }

            return GlobalFunction.TryFormatToCloseTime(strSymbol, m_arrTradingTimeInfo, daTime, out formattedTime);
        }

        /// <summary>
        /// 判斷新的一天，這個方法目前只適用於第一個主標的的時間判斷，因為另一主標的有時無法觸發
        /// </summary>
        private bool ProcessNewDay(string strSymbol, DateTime daTime)
        {
            try
            {
                // Only the first sub-symbol of the underlying chart drives the check; other
                // symbols return false.
                if (!UnderlyingChart.IsFirstSubSymbol(strSymbol))
                {
                    return false;
                }

                bool isNewDay = CheckIsNewDay(strSymbol, daTime, out int oneDayDataCount);

                if (isNewDay)
                {
                    WriteLog($"new day. Symbol:{strSymbol}, Time:{daTime}, oneDayDataCount:{oneDayDataCount}");

                    // On a new day, the number of points CheckIsNewDay reports for one day is
                    // removed.
                    RemoveDataByCount(oneDayDataCount);
                }

                return isNewDay;
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as no new day.
                WriteLog($"{ex}", true);
            }
            return false;
        }
        #endregion
    }
}
