/*
 * Keeps one vertical scale range per chart row, redraws rows whose range changed, feeds quote data
 * into the drawing controls and handles symbol and period changes. Each row's range lives in
 * mapScaleMaxList and mapScaleMinList. The range is built from the view limits of the controls in
 * techList, only widens, and is dropped by TC_SetRowViewLimit or ClearView. Rows waiting for a
 * redraw are collected in m_chgLimitList and drawn by TC_DrawChangeViews, backgrounds first. Work
 * on a control runs on that control's Dispatcher while its m_quoteData mutex is held. OrderData
 * either rebuilds the current data locally or clears the view and queues a SymbolOrder for
 * TimerOrderData, and OrderData2 queues the second symbol with the first symbol's time window.
 */
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Rebuilds one row's range from its controls. With isAdd false, it also marks the row in
        /// m_chgLimitList when the rebuilt range differs from the old one. For example, suppose row
        /// 2 held 120/80 and its controls report 110/90 and 130/85. The row is rebuilt to 130/85,
        /// which differs from 120/80, so row 2 is marked.
        /// </summary>
        public void TC_SetRowViewLimit(int irow, bool isAdd)
        {
            try
            {
                // Only the max map is used as the lock object, and the min map is changed under
                // the same lock.
                lock (this.mapScaleMaxList)
                {
                    // If a row had no entry, its old value stays 0, while the getters return
                    // double.MinValue or double.MaxValue. The comparison below then differs, so
                    // such a row is marked whenever its controls add a range.
                    double max = 0;
                    double min = 0;
                    if (isAdd == false)
                    {
                        if (this.mapScaleMaxList.ContainsKey(irow))
                        {
                            max = TC_GetScaleMax(irow);
                        }
                        if (this.mapScaleMinList.ContainsKey(irow))
                        {
                            min = TC_GetScaleMin(irow);
                        }
                    }

                    // The entries are removed first so that the TC_SetScaleMax/TC_SetScaleMin
                    // calls below start from an empty row instead of widening the old range.
                    this.mapScaleMaxList.Remove(irow);
                    this.mapScaleMinList.Remove(irow);
                    // This clears the whole pending list, not just this row, so rows marked
                    // earlier for other rows are dropped here.
                    this.m_chgLimitList.Clear();

                    foreach (BaseControl tech in techList)
                    {
                        if (irow == tech.TC_row)
                            this.TC_SetViewLimit(tech, isAdd);
                    }

                    // A row is marked only when its range actually moved, so an unchanged row is
                    // not redrawn.
                    if (isAdd == false)
                    {
                        if (max != TC_GetScaleMax(irow) || min != TC_GetScaleMin(irow))
                        {
                            if (!m_chgLimitList.Contains(irow))
                                m_chgLimitList.Add(irow);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the stack trace only, and the row may be left partly
                // rebuilt.
                this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
            }
        }

        /// <summary>
        /// Merges one control's view limits into its row's range. With isAdd true, it also marks
        /// the row for redrawing.
        /// </summary>
        public void TC_SetViewLimit(BaseControl tech, bool isAdd)
        {
            // A control reporting 0/0 has no range to contribute and leaves the row untouched,
            // even for isAdd.
            if (tech.TC_viewMax == 0 && tech.TC_viewMin == 0)
                return;
            // Without loaded bars, the view limits carry no data, so nothing is recorded.
            if (KDataList.Count < 1)
                return;

            if (isAdd)
            {
                if (!m_chgLimitList.Contains(tech.TC_row))
                    m_chgLimitList.Add(tech.TC_row);
            }

            // For a symbol containing "TC.O." under the "lDayTrend" binding, an HV control does
            // not take part in the row's range.
            if (!(this.m_symbol.IndexOf("TC.O.") >= 0 && this.m_GlogbalBindingName == "lDayTrend"
            && tech is HV))
            {
                double max = tech.TC_viewMax;
                double min = tech.TC_viewMin;
                int irow = tech.TC_row;

                // On row 1 of "lDayTrend", the first control to report sets the range, because
                // later controls overwrite it only while it is absent or still the sentinel. On
                // every other row, the range is widened to cover all controls.
                if (this.m_GlogbalBindingName == "lDayTrend" && irow == 1)
                {
                    double max_a = TC_GetScaleMax(irow);
                    double min_a = TC_GetScaleMin(irow);

                    if (!this.mapScaleMaxList.ContainsKey(irow) || max_a == double.MinValue)
                        this.mapScaleMaxList[irow] = max;
                    if (!this.mapScaleMinList.ContainsKey(irow) || min_a == double.MaxValue)
                        this.mapScaleMinList[irow] = min;
                }
                else
                {
                    TC_SetScaleMax(irow, max);
                    TC_SetScaleMin(irow, min);
                }
            }
        }

        /// <summary>
        /// Recomputes the row's range and then flushes pending redraws when TC_changeViews is
        /// positive. It returns false only if an exception escapes those calls.
        /// </summary>
        public bool TC_IsReDrawChart(int irow)
        {
            try
            {
                TC_SetRowViewLimit(irow, false);

                if (TC_changeViews > 0)
                {
                    TC_DrawChangeViews();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The row is added first, which makes a repeated call for the same row a no-op while it is
        /// pending. TC_SetRowViewLimit then clears the list and re-adds the row only if its range
        /// changed.
        /// </summary>
        public void ReDrawChart(int irow)
        {
            if (!m_chgLimitList.Contains(irow))
            {
                m_chgLimitList.Add(irow);
                TC_IsReDrawChart(irow);
            }
        }
        /// <summary>
        /// Redraws every row in m_chgLimitList with its current range and then empties the list.
        /// The drawing is queued on this control's Dispatcher, so the method returns before
        /// anything is drawn.
        /// </summary>
        public void TC_DrawChangeViews()
        {
            if (isDrawChangeView)
                return;
            // The flag is set before queuing, so a call made while it is set returns at once.
            isDrawChangeView = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                try
                {
                    // Backgrounds are redrawn for all pending rows before any line is drawn over
                    // them. A failure on one row is logged and the loop moves on to the next row.
                    foreach (int irow in m_chgLimitList)
                    {
                        TechLineContainer container = TC_GetTechContainer(irow);
                        try
                        {
                            double max = TC_GetScaleMax(irow);
                            double min = TC_GetScaleMin(irow);

                            // do back first
                            container.background.TC_ScaleInterface.TC_DrawScale(max, min, 6);
                            container.background.TC_DrawTech();
                        }
                        catch (Exception e)
                        {
                            SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                        }
                    }

                    // Each control in a pending row, other than the Background, is redrawn on its
                    // own Dispatcher. The .Wait() makes these redraws run one after another.
                    foreach (BaseControl tech in techList)
                    {
                        int irow = tech.TC_row;
                        if (m_chgLimitList.Contains(irow))
                        {
                            if (!(tech is Components.Base.Background))
                            {
                                tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    // The control's mutex keeps its quote data from changing while
                                    // it is drawn. ReleaseMutex sits after the catch, so the mutex
                                    // is released even when drawing throws.
                                    tech.m_quoteData.WaitOne();
                                    try
                                    {
                                        double max = TC_GetScaleMax(irow);
                                        double min = TC_GetScaleMin(irow);

                                        tech.TC_ScaleInterface.TC_DrawScale(max, min, 6);
                                        tech.TC_DrawTech();
                                    }
                                    catch (Exception e)
                                    {
                                        SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                                    }
                                    tech.m_quoteData.ReleaseMutex();
                                })).Wait();
                            }
                        }

                    }
                    // The list is cleared only after both passes, so a row added during drawing is
                    // dropped with the rest.
                    m_chgLimitList.Clear();
                }
                catch (Exception)
                {
                    isDrawChangeView = false;
                }
            }));
            isDrawChangeView = false;
        }

        /// <summary>
        /// An absent row yields double.MinValue. Any real value is larger, so the first
        /// TC_SetScaleMax call always stores its value.
        /// </summary>
        public double TC_GetScaleMax(int irow)
        {
            if (this.mapScaleMaxList.ContainsKey(irow))
            {
                return (double)this.mapScaleMaxList[irow];
            }
            return double.MinValue;
        }
        /// <summary>
        /// An absent row yields double.MaxValue, which mirrors TC_GetScaleMax for the lower bound.
        /// </summary>
        public double TC_GetScaleMin(int irow)
        {
            if (this.mapScaleMinList.ContainsKey(irow))
            {
                return (double)this.mapScaleMinList[irow];
            }
            return double.MaxValue;
        }
        /// <summary>
        /// Stores the value only when the row is empty or the value is higher, so the maximum never
        /// shrinks here. For example, with 100 stored, 95 leaves 100 in place and 105 replaces it.
        /// </summary>
        public void TC_SetScaleMax(int irow, double value = double.MinValue)
        {
            if (!this.mapScaleMaxList.ContainsKey(irow) || value > mapScaleMaxList[irow])
            {
                this.mapScaleMaxList[irow] = value;
            }
        }
        /// <summary>
        /// Stores the value only when the row is empty or the value is lower. For example, with 80
        /// stored, 85 is ignored and 75 is kept.
        /// </summary>
        public void TC_SetScaleMin(int irow, double value = double.MaxValue)
        {
            if (!this.mapScaleMinList.ContainsKey(irow) || value < mapScaleMinList[irow])
            {
                this.mapScaleMinList[irow] = value;
            }
        }

        /// <summary>
        /// Tells the slider how many bars exist and how many are shown. For example, 500 bars with
        /// m_viewDays 120 produce "DataCount:500:120".
        /// </summary>
        private void SendListCount()
        {
            int total = this.KDataList.Count;
            int length = this.m_viewDays;
            string message = string.Format("DataCount:{0}:{1}", total, length);
            I4Framework.Func.SendMessage(this, MessageType.DRAW_MESSAGE, message, M_ChangeSlider);
        }
        /// <summary>
        /// Runs the control's own data setup while holding its mutex. Errors are logged, and the
        /// mutex is still released.
        /// </summary>
        public void TC_SetTechData(BaseControl tech, bool refreshData = false)
        {
            tech.m_quoteData.WaitOne();
            try
            {
                tech.TC_SetTechData(refreshData);
            }
            catch (Exception e)
            {
                this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
            }
            tech.m_quoteData.ReleaseMutex();
        }
        /// <summary>
        /// Loads data into every control except the Background and Foundation ones, then builds the
        /// view lists. The Send-priority post is waited on, so callers block until every control
        /// has been handled.
        /// </summary>
        public void SetTechData(bool refreshData)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate()
            {
                // The container's own mutex is held for the whole loop, and each control's mutex
                // is taken inside it by TC_SetTechData.
                m_quoteData.WaitOne();
                if (techList != null)
                {
                    try
                    {
                        foreach (BaseControl tech in techList)
                        {
                            if (!(tech is Components.Base.Background || tech is Foundation))
                            {
                                TC_SetTechData(tech, refreshData);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                    }
                }
                m_quoteData.ReleaseMutex();
            })).Wait();

            // This runs after all controls hold their data. M_TechDataReady is sent only for a
            // refresh.
            SetViewDataList(false);
            if (refreshData)
                I4Framework.Func.SendMessage(this, MessageType.DRAW_MESSAGE, null, M_TechDataReady);
        }
        /// <summary>
        /// Only records a draw request for m_timerDrawTechs, with a 100 ms interval. The flags are
        /// raised but never lowered here, so an earlier request for a refresh or for line redraws
        /// survives a later call that passes false.
        /// </summary>
        public void QuoteDataDrawTechs(bool refreshData, bool redrawline = false)
        {
            this.m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
            if (this.m_nDrawTechsCount < 1)
                this.m_nDrawTechsCount = 1;
            if (refreshData)
                this.m_bDrawTechsRefreshData = refreshData;
            if (redrawline)
                this.m_bDrawTechsReDrawLines = redrawline;
        }
        /// <summary>
        /// Records the request the same way as QuoteDataDrawTechs, then runs TimerDrawTechs at once
        /// instead of waiting for the timer.
        /// </summary>
        public void DrawTechs(bool refreshData, bool redrawline = false)
        {
            if (this.m_nDrawTechsCount < 1)
                this.m_nDrawTechsCount = 1;
            if (refreshData)
                this.m_bDrawTechsRefreshData = refreshData;
            if (redrawline)
                this.m_bDrawTechsReDrawLines = redrawline;

            TimerDrawTechs(null, null);
        }
        /// <summary>
        /// Applies a real-time update to every control without waiting for it. A full redraw
        /// happens only when a control's view range has moved past its scale; otherwise only the
        /// last bar is redrawn.
        /// </summary>
        private void SetRealTimeData(bool isAdd)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (techList == null)
                {
                    return;
                }
                foreach (BaseControl tech in techList)
                {
                    tech.m_quoteData.WaitOne();
                    try
                    {
                        tech.TC_SetRealTimeData(isAdd);

                        bool isChanged = false;
                        // The MaxValue/MinValue checks skip the sentinels a control may report.
                        // Only growth beyond the current scale widens the row's range.
                        if (tech.TC_viewMax != double.MaxValue && tech.TC_viewMax > tech.TC_scaleMax)
                        {
                            TC_SetScaleMax(tech.TC_row, tech.TC_viewMax);
                            isChanged = true;
                        }
                        if (tech.TC_viewMin != double.MinValue && tech.TC_viewMin < tech.TC_scaleMin)
                        {
                            TC_SetScaleMin(tech.TC_row, tech.TC_viewMin);
                            isChanged = true;
                        }
                        if (isChanged)
                        {
                            int irow = tech.TC_row;
                            TechLineContainer container = TC_GetTechContainer(irow);
                            // This redraw uses the control's own TC_scaleMax/TC_scaleMin, not the
                            // row maps just updated. The background is drawn first, as in
                            // TC_DrawChangeViews.
                            container.background.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                            container.background.TC_DrawTech();

                            tech.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                            tech.TC_DrawTech();
                        }
                        else
                        {
                            tech.TC_RedrawLastBar();
                        }

                        // When the mouse is outside and the view reaches the end, the newest bar's
                        // info is shown. For example, total 200, index 150 and count 50 give 200 ≥
                        // 200, so bar 199 is shown.
                        if (TC_MOUSEIN == false && (TC_ViewBarIndex + TC_ViewBarCount) >= TC_TotalBarCount)
                        {
                            tech.TC_ShowInfo(TC_TotalBarCount - 1);
                        }
                        else if (TC_MOUSEIN && (TC_ViewBarIndex + TC_MouseIndex) > (TC_TotalBarCount - 1))
                        {
                            ShowIdx = TC_TotalBarCount - 1;
                            tech.TC_ShowInfo(ShowIdx);
                        }
                    }
                    catch (Exception e)
                    {
                        this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                    }
                    tech.m_quoteData.ReleaseMutex();
                }
            }));
        }

        /// <summary>
        /// Empties the data and scale ranges and then clears every control. Type 0 resets the
        /// primary symbol and type 1 the second symbol; any other type clears only KDataList and
        /// the ranges.
        /// </summary>
        private void ClearView(string symbol, int type = 0)
        {
            this.SystemLogger(LogStatus.NORMAL, this, "ClearView Begin:" + symbol);
            lock (KDataList)
            {
                KDataList.Clear();

                if (type == 0)
                {
                    // Stopping the update timer and draining its queue keeps queued updates for
                    // the old symbol from refilling the lists just cleared.
                    if (this.m_timerUpdateMultiData.IsEnabled)
                    {
                        this.m_timerUpdateMultiData.Stop();
                    }
                    m_queueUpdateMultiData.Clear();

                    OriDataList.Clear();
                    XDataList.Clear();
                    KDataList.Clear();
                    todayDataList.Clear();

                    // A utcTime of -1 marks the real-time bar as not yet received.
                    realData = new KData();
                    realData.utcTime = -1;
                    m_LastQuote1 = new KData();
                }
                else if (type == 1)
                {
                    OriDataList2.Clear();
                    XDataList2.Clear();
                    todayDataList2.Clear();
                    m_LastQuote2 = new KData();
                }

                // The row ranges are dropped for every type, because they were built from the data
                // just removed.
                this.mapScaleMaxList.Clear();
                this.mapScaleMinList.Clear();
            }

            m_symbolMonth = "";

            // Setting the maximum to Int64.MinValue lets the first volume seen become the maximum.
            max_volume = Int64.MinValue;
            min_volume = 0;

            // Each control's clear is only queued on its own Dispatcher. ClearView can therefore
            // return before the controls are visually cleared, while the timeLine is cleared
            // inline.
            Parallel.ForEach(techList, delegate(BaseControl tech)
            {
                tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    tech.m_quoteData.WaitOne();
                    try
                    {
                        tech.TC_ClearView();
                    }
                    catch (Exception e)
                    {
                        this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                    }
                    tech.m_quoteData.ReleaseMutex();
                }));
            });

            if (timeLine != null)
                timeLine.TC_ClearView();

            this.SystemLogger(LogStatus.NORMAL, this, "ClearView End:" + symbol);
        }
        /// <summary>
        /// Sets the period for a symbol and decides between three outcomes. It may stop early when
        /// the quote API is not ready, rebuild from data already held when only the type or
        /// interval changed, or clear everything and queue a new data request. All of this runs
        /// under the KDataList lock.
        /// </summary>
        private void OrderData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool bForce = false)
        {
            int nDays = 0;
            lock (KDataList)
            {
                try
                {
                    nDays = getDefaultDays(type, minute_interval);
                    if (m_parent != null)
                    {
                        RecoverInterface control = m_parent as RecoverInterface;
                        // A day count saved by the parent is used once, and only for a matching
                        // type and interval. The -1 values keep later calls on the defaults.
                        if (type == control.m_user_type && minute_interval == control.m_user_mins)
                        {
                            nDays = control.m_user_days;
                            // 只要做一次
                            control.m_user_type = -1;
                            control.m_user_mins = -1;
                            control.m_user_days = -1;
                        }
                    }
                    this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] Begin:" + m_Name + ":Days:" + nDays + ":" + symbol);
                    string start_date = "";
                    string end_date = "";
                    DateTime nowDate;
                    nowDate = DateTime.Now;
                    // Dates are based on the local clock shifted by the server offset, so the
                    // window follows server time.
                    nowDate = nowDate.Add(m_spanServerTimeDiff);
                    DateTime nowDate0 = nowDate;
                    bool bDaysChanged = false;
                    if (m_day_count_minK != nDays)
                    {
                        bDaysChanged = true;
                    }
                    // For types 0 to 3, the window runs from the yyMMdd date nDays back, followed
                    // by "00", to the current yyMMdd date followed by "24". Leaving type 4 always
                    // forces a reload.
                    if (type == 0 || type == 1 ||
                        type == 2 || type == 3)
                    {
                        nowDate = nowDate0.AddDays(-nDays);
                        start_date = string.Format("{0:yyMMdd}", nowDate) + "00";
                        end_date = string.Format("{0:yyMMdd}", nowDate0) + "24";
                        if (m_type == 4)
                        {
                            bDaysChanged = true;
                        }
                    }
                    else if (type == 4)
                    {
                        // Type 4 uses the fixed marker "2" for both ends. Entering it from another
                        // type forces a reload.
                        start_date = "2";
                        end_date = start_date;
                        if (m_type != type)
                        {
                            bDaysChanged = true;
                        }
                    }
                    else
                    {
                        // Any other type is rejected before any state has been changed.
                        this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] Type Error:" + m_Name + ":Days:" + nDays + ":" + symbol + ":" + "1");
                        return;
                    }
                    IsExtendDataRecovering = false;
                    IsRecoverNoData = false;
                    // The previous type and interval are saved here because the shortcut below
                    // compares against them after the fields have been overwritten.
                    int oldType = m_type;
                    int oldMinuteInterval = m_minute_interval;
                    m_start_date_k = start_date_k;
                    m_type = type;
                    m_day_count_minK = nDays;
                    m_viewDays = views;
                    m_oldViewDays = views;
                    m_shift = shift;
                    m_minute_interval = minute_interval;
                    // Only type 4 uses a minute interval, kept at 1 or more; every other type
                    // stores 0.
                    if (this.m_type == 4)
                    {
                        if (this.m_minute_interval < 1)
                            this.m_minute_interval = 1;
                    }
                    else
                        this.m_minute_interval = 0;
                    // Without a quote connection and symbol lookup data, only the symbol and
                    // volume unit are recorded, and no request is queued. Symbols containing
                    // "TC.S.SSE" show volume divided by 100.
                    if (!this.isQuoteApiConnected || !this.isOnSymbolLookupUpdate)
                    {
                        this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] QuoteAPI Not Ready:" + m_Name + ":Days:" + nDays + ":" + symbol + ":" + "2");
                        m_symbol = symbol;
                        m_symbolGreeks = symbol;
                        if (symbol.IndexOf("TC.S.SSE") >= 0)
                        {
                            this.m_nShowVolumeDivUnit = 100;
                        }
                        else
                        {
                            this.m_nShowVolumeDivUnit = 1;
                        }
                        return;
                    }
                    // This shortcut only runs when type or interval differs from the values held
                    // before the fields were set above.
                    if (bForce == false && m_symbol == symbol && (IsKDataReady == true) && bDaysChanged == false)
                    {
                        if (oldType != this.m_type || oldMinuteInterval != this.m_minute_interval)
                        {
                            this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] No need recovery:" + m_Name + ":Days:" + nDays + ":" + symbol + ":" + "3");

                            if (this.m_type == 4)
                            {
                                // The X lists are rebuilt from the original lists for the new
                                // type, and the second symbol is included when one is set.
                                // CombineData then merges the results.
                                setMinsData(this.OriDataList, this.XDataList, 1);

                                if (this.m_symbol2 != "")
                                {
                                    setMinsData(this.OriDataList2, this.XDataList2, 2);
                                }
                            }
                            else
                            {
                                setDaysData(this.OriDataList, this.XDataList);

                                if (this.m_symbol2 != "")
                                {
                                    setDaysData(this.OriDataList2, this.XDataList2);
                                }
                            }
                            CombineData();

                            if (m_type != 4)
                            {
                                // For non-minute types, the last held quote is applied again, so
                                // the current bar is kept after the rebuild.
                                bool newDate1 = false;
                                bool newDate2 = false;
                                if (symbol == m_symbol && m_LastQuote1.utcDate > 0)
                                {

                                    setNowData(m_symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref newDate1, ref newDate2);
                                }
                                else if (symbol == m_symbol2 && m_LastQuote2.utcDate > 0)
                                {
                                    setNowData(m_symbol, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref newDate1, ref newDate2);
                                }
                            }

                            // In dock mode, a hidden view skips the redraw, although its data has
                            // still been rebuilt.
                            bool isDraw = true;
                            if (m_bDockMode)
                            {
                                if (!m_bDockModeVisible)
                                {
                                    isDraw = false;
                                }
                            }

                            if (isDraw)
                            {
                                // The order matters here: the view index and range come first,
                                // then the slider count, then the control data (which blocks until
                                // loaded), then drawing.
                                SetViewIndex();
                                GetViewMaxMin();

                                SendListCount();
                                SetTechData(true);
                                DrawTechs(true, true);
                            }
                            return;
                        }
                    }

                    // A reload happens when it is forced or when the symbol, day count or either
                    // end of the window differs. Otherwise the call ends with only the fields
                    // above updated.
                    if ((bForce || m_symbol != symbol || m_endTime != end_date) || bDaysChanged || m_startTime != start_date)
                    {
                        this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] Need recovery:" + m_Name + ":Days:" + nDays + ":" + symbol + ":" + "4");

                        Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate()
                        {
                            try
                            {
                                this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] Clear Market QuoteData:" + m_Name + ":Days:" + nDays + ":" + symbol + ":" + "4");
                                // Columns 1 to 8 of the quote table's first row are zeroed on the
                                // UI thread without waiting for it.
                                for (int i = 1; i <= 8; i++)
                                {
                                    this.todayData_db.Rows[0][i] = 0;
                                }
                            }
                            catch (Exception e)
                            {
                                this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                            }
                        }));


                        // If the symbol is already the second symbol, the primary is left as it
                        // is, and nothing is cleared or requested.
                        if (m_symbol2 == "" || m_symbol2 != symbol)
                        {
                            m_symbol = symbol;
                            m_symbolGreeks = symbol;
                            if (symbol.IndexOf("TC.S.SSE") >= 0)
                            {
                                this.m_nShowVolumeDivUnit = 100;
                            }
                            else
                            {
                                this.m_nShowVolumeDivUnit = 1;
                            }
                            this.m_volume = 0;
                            this.TC_SymbolName = TC_GetSymbolName(symbol);
                            if (string.IsNullOrEmpty(this.TC_SymbolName))
                            {
                                this.TC_SymbolName = TC_getShowSymbol(symbol);
                            }
                            this.ClearView(symbol);

                            // An empty symbol still clears the view but requests no data.
                            if (symbol == "")
                            {
                                return;
                            }

                            // The title reads as the formula, the first name and then the second
                            // name. For example, formula "F" with names "A" and "B" gives "F A -
                            // B".
                            string whole_name = "";
                            if (!string.IsNullOrEmpty(this.Formula))
                            {
                                whole_name = whole_name + this.Formula + " ";
                            }
                            whole_name = whole_name + TC_GetSymbolName(m_symbol);
                            if (!string.IsNullOrEmpty(m_symbol2))
                            {
                                whole_name = whole_name + " - " + TC_GetSymbolName(m_symbol2);
                            }
                            this.TC_SymbolName = whole_name;
                            this.todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;

                            m_startTime = start_date;
                            m_endTime = end_date;
                            m_startTimeExt = "";
                            m_endTimeExt = "";
                            m_dtLastFirst = System.DateTime.UtcNow;

                            // Data is marked not ready, and the first extension load is flagged,
                            // before the request is queued. This keeps the shortcut above off
                            // until the new data arrives.
                            this.IsKDataReady = false;

                            m_bNeedFirstExt = true;

                            TC_GetSymbolInfo(symbol);

                            SymbolOrder chgData = new SymbolOrder();
                            chgData.symbol = symbol;
                            chgData.start_time = start_date;
                            chgData.end_time = end_date;
                            chgData.type = type;
                            this.SystemLogger(LogStatus.NORMAL, this, "[OrderData] ChangeSymbol Enqueue:" + m_Name + ":start_time:" + start_date + ":end_time:" + end_date);
                            // The request goes through m_chgSymbolList and is handled by
                            // TimerOrderData.
                            m_chgSymbolList.Enqueue(chgData);
                            TimerOrderData();
                        }
                    }
                }
                catch (Exception e)
                {
                    this.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sets or clears the second symbol, requesting its data with the primary's window and
        /// type. OrderData should therefore have set m_startTime and m_endTime first.
        /// </summary>
        private void OrderData2(string symbol2)
        {
            if (m_symbol2 != symbol2)
            {
                // The previous quote is dropped only when the symbol really changes.
                m_LastQuote2 = new KData();
            }
            // Type 1 clears only the second symbol's lists, but it also drops all row ranges.
            this.ClearView(symbol2, 1);

            if (symbol2 == "")
            {
                m_symbol2 = "";
                return;
            }
            m_symbol2 = symbol2;
            this.m_volume2 = 0;

            this.TC_setDecimalCnt(s_decimal);

            // A null symbol2 gets past the empty check above and is stored, but no request is
            // queued for it.
            if (!string.IsNullOrEmpty(symbol2))
            {
                SymbolOrder chgData = new SymbolOrder();
                chgData.symbol = symbol2;
                chgData.start_time = m_startTime;
                chgData.end_time = m_endTime;
                chgData.type = this.m_type;
                this.SystemLogger(LogStatus.NORMAL, this, "[OrderData2] ChangeSymbol Enqueue:" + m_Name + ":start_time:" + m_startTime + ":end_time:" + m_endTime);
                m_chgSymbolList2.Enqueue(chgData);

                TimerOrderData2();
            }
        }
    }
}
