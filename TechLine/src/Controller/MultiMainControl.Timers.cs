/*
 * Timer and worker-thread handlers for a multi-panel chart control. They redraw the tech panels
 * with one scale range per row, and fetch history for the main and second symbol by taking only
 * the newest queued request. Quote subscribe and unsubscribe jobs run one instance at a time: the
 * static m_nRecoveringHashCode names the instance whose turn it is, and the other instances wait
 * in m_listRecoveringHashCode. Symbol changes are held back until m_timerChangeSymbol fires, and
 * queued KData updates are applied in batches. Several handlers end in the same refresh sequence:
 * SetViewIndex, GetViewMaxMin, SendListCount, SetTechData and then QuoteDataDrawTechs.
 */
using I4Framework;
using static I4Framework.Define;

namespace TechLine.Controller
{
    using System.Security.Cryptography;
    using Microsoft.Win32;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using TCMemberLoginAPILib;
    using TCQuoteWrapperAPILib;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Security.AccessControl;
    using System.Security.Policy;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using TechLine.Components;
    using TechLine.Components.Base;
    using TechLine.Container;
    using TechLine.DrawLine;

    /// <summary>
    /// MultiMainControl
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// member behind 
        /// </summary>
        private static MemberLoginAPI memberAPI = null;

		///<summary>
		/// DDS
		///</summary>
        private static string EnableTechAppDDJS = "";
        private static List<string> listDDJSIndex = new List<string>();
        private static List<string> listDDJSTechIndex = new List<string>();

        private static bool m_isSettingSaved = false;
        private static Dictionary<String, String> MapCustSetting = new Dictionary<string, string>();

        private static List<string> m_indexList = new List<string>();
        private static Dictionary<string, string[]> m_mapTechIndex = new Dictionary<string, string[]>();
        public static TimeSpan m_spanServerTimeDiff = default(TimeSpan);
        private static Dictionary<string, Dictionary<string, object>> mapGlobalBinding = new Dictionary<string, Dictionary<string, object>>();
        private static Dictionary<string, DataTable> GlobalSetting_db = new Dictionary<string, DataTable>();
        private static TechLine.Container.myPopup myPopup = null;
        private static Dictionary<string, int> GlobalKbarOffset = new Dictionary<string, int>();
        private static Dictionary<int, BaseDrawLine> mapLineClass = new Dictionary<int, BaseDrawLine>();
        /// <summary>
        /// Static, so all instances of the control share this one mutex.
        /// </summary>
        private static Mutex m_writeFileMutex = new Mutex();

        private static string m_strGreeksMultiplier = "";
        private static int m_nGreeksMultiplier = 1;
        private static int m_nGreeksDisplayMultiplier = 1;

		///<summary>
		/// 重畫 tech ( Refresh MultiChart )
		///</summary>
        private void TimerDrawTechs_old(object sender, EventArgs e)
        {
            // Nothing was requested since the last tick, so the tick does nothing and the interval
            // stays as it is.
            if (m_nDrawTechsCount < 1)
            {
                return;
            }

            try
            {
                // The counter and both flags are read and cleared before drawing starts. Requests
                // that arrive while this handler runs raise m_nDrawTechsCount again, and the check
                // near the end of the handler sees them.
                m_nDrawTechsCount = 0;

                bool refreshData = m_bDrawTechsRefreshData;
                m_bDrawTechsRefreshData = false;
                bool redrawLines = m_bDrawTechsReDrawLines;
                m_bDrawTechsReDrawLines = false;

                // When the parent is hidden, the method returns after the requests were cleared,
                // so they are dropped rather than kept for later.
                if ((m_parent != null) && (!m_parent.IsVisible))
                {
                    return;
                }

                if (timeLine != null)
                {
                    // The time line is drawn on its own dispatcher. Its exceptions are logged
                    // inside the delegate because they never reach the outer catch.
                    timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        delegate ()
                        {
                            try
                            {
                                timeLine.TC_DrawTech(refreshData);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                            }
                        }));
                }

                // For each row, keeps the largest TC_GetScaleMax and the smallest TC_GetScaleMin
                // over all techs in that row, so panels sharing a row draw one common scale.
                // Example: for row 1 the loop yields maxima 120 and 150 and minima 10 and 5, so
                // both panels get 150 and 5. A tech whose call throws is logged and skipped.
                var mapMax = new Dictionary<int, double>();
                var mapMin = new Dictionary<int, double>();
                foreach (var tech in techList)
                {
                    try
                    {
                        int nRow = tech.TC_row;
                        double max = TC_GetScaleMax(nRow);
                        if (!mapMax.ContainsKey(nRow) || (max > mapMax[nRow]))
                        {
                            mapMax[nRow] = max;
                        }
                        double min = TC_GetScaleMin(nRow);
                        if (!mapMin.ContainsKey(nRow) || (min < mapMin[nRow]))
                        {
                            mapMin[nRow] = min;
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                }

                // The parallel loop only posts work to each tech's dispatcher. A row missing from
                // mapMax or mapMin, because its scale calls threw above, throws inside the
                // delegate and is logged there.
                Parallel.ForEach(techList, tech =>
                {
                    // for scale drawing control in general situations
                    tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        delegate ()
                        {
                            try
                            {
                                //Draw Scale
                                int nRow = tech.TC_row;
                                double max = mapMax[nRow];
                                double min = mapMin[nRow];

                                // The scale is drawn before the tech and its line slider, using
                                // the shared row range and not the tech's own range.
                                tech.TC_ScaleInterface.TC_DrawScale(max, min, (int)TC_getGDType.ScaleMax_Min);

                                // Main Tech
                                tech.TC_DrawTech();

                                // Draw Line
                                TC_drawLineSlider(tech, true);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                            }
                        }));
                });

                // New requests during this run keep polling at 100 ms. Otherwise the interval is
                // raised to 30 seconds, and an interval already 30 seconds or longer is left
                // unchanged.
                if (m_nDrawTechsCount > 0)
                {
                    m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                }
                else
                {
                    // 因為不斷 DrawTechs ，所以重畫 2 次後先暫時停一下
                    if (m_timerDrawTechs.Interval.TotalSeconds < 30)
                    {
                        m_timerDrawTechs.Interval = TimeSpan.FromSeconds(30);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }

		///<summary>
		/// symbol 更新時，需要抓歷史資料
		///</summary>
        private void TimerOrderData()
        {

            SystemLogger(LogStatus.TRACE, this, string.Format(
                "TimerOrderData:{0} - {1} Ing={2} Cnt={3} ApiConnected={4} SymbolLookupReady={5}",
                m_symbol, m_symbol2, IsOrderDataIng, m_chgSymbolList.Count, isQuoteApiConnected, isOnSymbolLookupUpdate));

            // Fetching needs a main symbol, a connected quote API, a finished symbol lookup, no
            // fetch already running, and at least one queued request.
            if ((String.IsNullOrWhiteSpace(m_symbol))
                || (!isQuoteApiConnected) || (!isOnSymbolLookupUpdate)
                || IsOrderDataIng || (m_chgSymbolList.Count < 1))
            {
                return;
            }

            // Set before the thread starts, so a second call cannot start a second worker. This
            // method clears the flag only when the worker throws.
            IsOrderDataIng = true;

			///<summary>
			/// 改成 thread thread
			///</summary>
            Thread thread = new Thread(() =>
            {
                try
                {
                    SymbolOrder tmpsymbol = new SymbolOrder();

					///<summary>
					/// 拿最後的 symbol 來抓資料
					///</summary>
                    while (m_chgSymbolList.Count > 0)
                    {
                        // Drains the whole queue. tmpsymbol ends up holding the last request
                        // dequeued, so only the newest symbol change is fetched.
                        m_chgSymbolList.TryDequeue(out tmpsymbol);
                    }

                    // The request is sent only if the newest queued symbol still equals the
                    // current m_symbol, so a request for a symbol already replaced is discarded.
                    if ((!string.IsNullOrEmpty(m_symbol)) && (tmpsymbol.symbol == m_symbol))
                    {
                        Func.SendMessage(this, Define.MessageType.SymbolCodeChange_S1, M_StartQueryKData, M_GroupName); 

                        // The request is remembered so DoTimerOrderDataAgain can repeat it.
                        // _start_time takes the same start_time that RegistQuote receives.
                        _symbol = m_symbol;
                        _start_time = tmpsymbol.start_time;
                        _end_time = tmpsymbol.end_time;
                        _type = tmpsymbol.type;

                        RegistQuote(tmpsymbol.symbol, tmpsymbol.start_time, tmpsymbol.end_time, tmpsymbol.type);
                    }
                }
                catch (Exception ex)
                {
                    IsOrderDataIng = false;
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Replays the request last stored by TimerOrderData. It does nothing until one has been
        /// stored, and unlike TimerOrderData it checks neither the API connection nor
        /// IsOrderDataIng.
        /// </summary>
        public void DoTimerOrderDataAgain()
        {
            Func.SystemLogger(LogStatus.TRACE, this, "[DoTimerOrderDataAgain] _symbol=" + _symbol + " _start_time=" + _start_time + " _end_time=" + _end_time + " _type=" + _type.ToString());

            if (string.IsNullOrEmpty(_symbol))
            {
                return;
            }

            Func.SendMessage(this, Define.MessageType.SymbolCodeChange_S1, M_StartQueryKData, M_GroupName);

            // The same four stored values go first to CancelQuote and then to RegistQuote, in that
            // order.
            CancelQuote(_symbol, _start_time, _end_time, _type);
            RegistQuote(_symbol, _start_time, _end_time, _type);
        }

        /// <summary>
        /// Same flow as TimerOrderData, but for m_symbol2 with its own queue and its own
        /// in-progress flag. The request is not stored, so DoTimerOrderDataAgain cannot replay it.
        /// </summary>
        private void TimerOrderData2()
        {
            SystemLogger(LogStatus.TRACE, this, string.Format(
                "TimerOrderData2:{0} - {1} Ing={2} Cnt={3} ApiConnected={4} SymbolLookupReady={5}",
                m_symbol, m_symbol2, IsOrderData2Ing, m_chgSymbolList2.Count, isQuoteApiConnected, isOnSymbolLookupUpdate));
            if ((String.IsNullOrWhiteSpace(m_symbol2))
                || (!isQuoteApiConnected) || (!isOnSymbolLookupUpdate)
                || IsOrderData2Ing || (m_chgSymbolList2.Count < 1))
            {
                return;
            }

            IsOrderData2Ing = true;

			///<summary>
			/// 改成 thread thread
			///</summary>
            Thread thread = new Thread(() =>
            {
                try
                {
                    IsOrderData2Ing = true;
                    SymbolOrder tmpsymbol = new SymbolOrder();
					///<summary>
					/// 拿最後的 symbol 來抓資料
					///</summary>
                    while (m_chgSymbolList2.Count > 0)
                    {
                        m_chgSymbolList2.TryDequeue(out tmpsymbol);
                    }

                    if ((!string.IsNullOrEmpty(m_symbol2)) && (tmpsymbol.symbol == m_symbol2))
                    {
                        Func.SendMessage(this, Define.MessageType.SymbolCodeChange_S1, M_StartQueryKData, M_GroupName);

                        RegistQuote(tmpsymbol.symbol, tmpsymbol.start_time, tmpsymbol.end_time, tmpsymbol.type);
                    }
                }
                catch (Exception ex)
                {
                    IsOrderData2Ing = false;
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// m_bDockMode becomes true whatever the argument is. Only a visible dock runs the full
        /// refresh sequence; a hidden one just records the visibility.
        /// </summary>
        public void TC_DockMode(bool isDockModeVisible)
        {
            var needDrawTechs = false;
            if (isDockModeVisible)
            {
                needDrawTechs = true;
            }

            m_bDockMode = true;
            m_bDockModeVisible = isDockModeVisible;
            if (needDrawTechs)
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                QuoteDataDrawTechs(false, false);
            }
        }

        /// <summary>
        /// Hash code of the instance allowed to run quote jobs, where 0 means no instance. The list
        /// holds the hash codes waiting for a turn, in order. Both are static and shared by every
        /// instance.
        /// </summary>
        public static int m_nRecoveringHashCode = 0;
        public static List<int> m_listRecoveringHashCode = new List<int>();
        public static bool m_bQuoteAPIJobRunning = false;
        public static bool m_bQuoteAPIRecovering = false;

        public void DoQuoteAPIJob(bool bForce = false)
        {
            SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob] Begin RecoveringHashCode=" + m_nRecoveringHashCode.ToString() + " this.HashCode=" + this.GetHashCode().ToString() + " bForce=" + bForce.ToString());
            // Any instance other than the current owner returns here, so only one instance's
            // queues are worked at a time.
            if (m_nRecoveringHashCode != this.GetHashCode())
            {
                return;
            }

            // bForce skips both busy checks, the running one and the recovering one.
            if (m_bQuoteAPIJobRunning && !bForce)
            {
                SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob] JobRunning");
                return;
            }
            if (m_bQuoteAPIRecovering && !bForce)
            {
                SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob] Recovering");
                return;
            }

            // With both queues empty, the turn passes under the lock to the first waiting hash
            // code, or to 0 when none are waiting. The recover timer is stopped first.
            if ((m_qQuoteAPIJobUnsub.Count < 1) && (m_qQuoteAPIJob.Count < 1))
            {
                SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob] No Job To Do");
                lock (m_listRecoveringHashCode)
                {
                    if (m_timerRecoverData.IsEnabled)
                    {
                        m_timerRecoverData.Stop();
                    }

                    if (m_listRecoveringHashCode.Count > 0)
                    {
                        m_nRecoveringHashCode = m_listRecoveringHashCode[0];
                        m_listRecoveringHashCode.RemoveAt(0);
                    }
                    else
                    {
                        m_nRecoveringHashCode = 0;
                    }
                }
                return;
            }

            if (m_bQuoteAPIJobRunning && !bForce)
            {
                m_bQuoteAPIJobRunning = false;
            }
            // From here m_bQuoteAPIJobRunning is true until the worker thread clears it.
            m_bQuoteAPIJobRunning = true;
            if (m_bQuoteAPIRecovering && !bForce)
            {
                SystemLogger(LogStatus.TRACE, this, m_Name + "[DoQuoteAPIJob] m_bQuoteAPIRecovering=false 2");
                m_bQuoteAPIRecovering = false;
            }

            Thread thread = new Thread(() =>
            {
                try
                {
                    SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob] Thread Start RecoveringHashCode = " + m_nRecoveringHashCode.ToString());

                    // All queued unsubscribes run before any subscribe. Each unsubscribe also
                    // clears m_bQuoteAPIRecovering.
                    while (m_qQuoteAPIJobUnsub.Count > 0)
                    {
                        QuoteAPIJob QAJ = m_qQuoteAPIJobUnsub.Dequeue();
                        DataParameters dp = QAJ.DataParameters as DataParameters;
                        string result = QuoteAPI.UnsubQuote(QAJ.DataType, QAJ.DataParameters);
                        SystemLogger(LogStatus.TRACE, this, "[DoQuoteAPIJob][QuoteAPI.UnsubQuote] DataType:" + QAJ.DataType.ToString() + " DataParameters:" + dp.Symbol + "," + dp.StartTime.ToString() + "," + dp.EndTime.ToString() + "," + result);
                        // 一定要在 UnSub 後才能把 bQuoteAPIRecovering = false ，否則會在底圖 redraw 時中斷 UnSub
                        SystemLogger(LogStatus.TRACE, this, m_Name + "[DoQuoteAPIJob] m_bQuoteAPIRecovering=false 5");
                        m_bQuoteAPIRecovering = false;
                    }

                    // At most one subscribe per pass, and only when not recovering. In a forced
                    // call that finds recovering still true, the subscribe is skipped and only the
                    // unsubscribes run.
                    if ((!m_bQuoteAPIRecovering) && (m_qQuoteAPIJob.Count > 0))
                    {
                        m_nRecoveringHashCode = this.GetHashCode();

                        SystemLogger(LogStatus.TRACE, this, m_Name + "[DoQuoteAPIJob] m_bQuoteAPIRecovering=true");
                        m_bQuoteAPIRecovering = true;
                        QuoteAPIJob QAJ = m_qQuoteAPIJob.Dequeue();
                        DataParameters dp = QAJ.DataParameters as DataParameters;
                        string DataSymbol_StartTime_EndTime = QAJ.DataType.ToString() + "," + dp.Symbol + "," + dp.StartTime.ToString() + "," + dp.EndTime.ToString();
                        // The key joins DataType, Symbol, StartTime and EndTime with commas, and
                        // the entry is reset to 0 for every subscribe.
                        dictNeedAddToday[DataSymbol_StartTime_EndTime] = 0;
                        string result = QuoteAPI.SubQuote(QAJ.DataType, dp);
                        SystemLogger(LogStatus.TRACE, this, "[TimerQuoteAPIJob][QuoteAPI.SubQuote] DataType:" + QAJ.DataType.ToString() + " DataParameters:" + dp.Symbol + "," + dp.StartTime.ToString() + "," + dp.EndTime.ToString() + "," + result);
                    }

                    // The recursive call passes the guards again. After a subscribe, recovering is
                    // true, so that call returns at the recovering check. The next queued
                    // subscribe waits for a later call, such as TimerDoQuoteAPIJob or a forced
                    // call.
                    m_bQuoteAPIJobRunning = false;
                    DoQuoteAPIJob(false);
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    m_bQuoteAPIJobRunning = false;
                    // On failure the running flag is still cleared and the queues are tried again,
                    // so an exception does not leave the job marked as running.
                    DoQuoteAPIJob(false);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Only the current owner reacts to the tick. It stops the recover timer and runs a pass
        /// that is not forced.
        /// </summary>
        private void TimerDoQuoteAPIJob(object sender, EventArgs e)
        {
            if (m_nRecoveringHashCode == this.GetHashCode())
            {
                m_timerRecoverData.Stop();
                DoQuoteAPIJob(false);
            }
        }

        /// <summary>
        /// Fires once per symbol change: the timer stops itself and clears its pending flag before
        /// the K data request is made with the temporary symbols.
        /// </summary>
        private void TimerChangeSymbol(object sender, EventArgs e)
        {
            SystemLogger(LogStatus.TRACE, this, "TimerChangeSymbol:" + m_Name + ":" + m_symbol_temp);
            m_timerChangeSymbol.Stop();
            m_bTimerChangeSymbol = false;
            TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
        }

        private void TimerUpdateMultiData(object sender, EventArgs e)
        {
            // Guard against re-entering while a batch is still being processed. It is cleared on
            // every exit path, including the early return.
            if (bTimerUpdateMultiData)
            {
                return;
            }
            bTimerUpdateMultiData = true;

            try
            {
                // An empty queue stops the timer, so the timer does not keep firing while idle.
                if (m_queueUpdateMultiData.Count < 1)
                {
					m_timerUpdateMultiData.Stop();
					bTimerUpdateMultiData = false;
                    return;
                }

                bool doUpdate = false;
                // Every queued KData item is applied. doUpdate is true if at least one
                // UpdateMuiltiData call returned true.
                while (m_queueUpdateMultiData.Count > 0)
                {
                    KData KDataUpdate = m_queueUpdateMultiData.Dequeue();
					if (UpdateMuiltiData(KDataUpdate))
                    {
                        doUpdate = true;
                    }
                }

                // The refresh sequence runs once per batch, not once per item.
                if (doUpdate)
                {
                    SetViewIndex();
                    GetViewMaxMin();
                    SendListCount();
                    SetTechData(true);
                    QuoteDataDrawTechs(false, false);
                }
                else
                {
                    // MultiDataUpdate 沒處理到資料，但有更新資料且 IsUpdate ，所以回到 UpdateTech
                    if ((IsNeedGreeksUpdate) && (TC_TotalBarCount > TC_ViewBarIndex) && (TC_TotalBarCount <= TC_ViewBarIndex + TC_ViewBarCount))
                    {
                        // 避免 TimerDrawTechs 計算間隔，造成 iv 怪怪的不同步
                        m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                        // Reached only when the newest bar is inside the visible window. Example:
                        // with TC_ViewBarIndex 100 and TC_ViewBarCount 50, a TC_TotalBarCount from
                        // 101 to 150 passes and 151 does not. m_nDrawLastBar is raised to at least
                        // 1 and never lowered here.
                        if (m_nDrawLastBar < 1)
                        {
                            m_nDrawLastBar = 1;
                        }
                    }
                }

                // Items enqueued while this handler ran keep the timer going or restart it. A
                // queue that is empty by now stops the timer.
                if ((m_queueUpdateMultiData.Count > 0) && (!m_timerUpdateMultiData.IsEnabled))
                {
                    m_timerUpdateMultiData.Start();
                }
                else if ((m_queueUpdateMultiData.Count < 1) && (m_timerUpdateMultiData.IsEnabled))
                {
                    m_timerUpdateMultiData.Stop();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
            // Reset after the catch, so an exception while processing the batch does not block
            // later ticks.
            bTimerUpdateMultiData = false;
        }
    }
}
