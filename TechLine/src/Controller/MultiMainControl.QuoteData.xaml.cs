/*
 * Handles quote-data callbacks from the quote API for a chart that can show a main symbol
 * (m_symbol) and a second symbol (m_symbol2). DataType picks the path: types 1 and 6 go to
 * QuoteAPI_OnQuoteDataSyn. Daily (5) and one-minute (4) payloads rebuild the matching symbol's
 * OriDataList/XDataList series. Greeks payloads (9, 19) are merged into the main series and
 * redrawn. The bar paths finish by cancelling the served request, sending FinishRecoverData and
 * clearing IsOrderDataIng or IsOrderData2Ing before calling TimerOrderData or TimerOrderData2. The
 * method shares lists, last-quote snapshots, m_nRecoveringHashCode and dictNeedAddToday with the
 * rest of the class. Every case that breaks instead of returning ends in a common tail that marks
 * K data ready and queues the TPO redraw.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region TC_Function

        #region QuoteAPI_OnQuoteData
        /// <summary>
        /// 当主机通知端有资料可读时，会调用这个函数，此时可以读取资料
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            int nType = DataType;
            bool isAddData = false;
            bool bRedraw = false;
            // nSymbol stays empty unless the daily or minute case accepts a payload. The tail
            // compares it with m_symbol to decide whether to send M_EndQueryKData, so Greeks and
            // second-symbol payloads never trigger that message.
            string nSymbol = "";
            switch (nType)
            {
                // Both types are handed on with an empty last argument and return at once. They
                // therefore skip the isCloseing check, the M_EndQueryKData step and the TPO redraw
                // at the end.
                case 1:
                case 6:
                    QuoteAPI_OnQuoteDataSyn(SecurityType, nType, QuoteData, "");
                    return;
                    
                case 5: // 1日K, 這邊的多序連擊來自 主圖、副主圖
                    // The payload object is the lock, so handling of the same TechanicalAnalysis
                    // instance is serialised. The XDataList/OriDataList locks below guard the
                    // series that the timers and drawing also use.
                    lock (QuoteData)
                    {
                        TechanicalAnalysis Techanical = (TechanicalAnalysis)QuoteData;
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Begin " + Techanical.Symbol + " RecoveringHashCode=" + m_nRecoveringHashCode.ToString() + " this.HashCode=" + this.GetHashCode());
                        // Only the control whose hash code is stored in m_nRecoveringHashCode
                        // processes the payload. Any other instance returns without cancelling,
                        // signalling or touching the order flags.
                        if (m_nRecoveringHashCode != this.GetHashCode() ) // 不是正在回補的主圖,應該是關閉時多回應的訊息.
						{
                            return;
                        }
                        // A payload for neither symbol still cancels its request and sends
                        // FinishRecoverData. It then clears both order flags and restarts both
                        // timers, so both order queues move on although nothing was stored.
                        if (Techanical.Symbol != m_symbol && Techanical.Symbol != m_symbol2) // 有副主圖且訊息不是商品一 或 商品二
                        {

                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Different Symbol " + Techanical.Symbol);
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Different Symbol FinishRecoverData " + Techanical.Symbol);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();

                            return;
                        }
                        // m_type 4 is the one-minute chart, so a daily payload is released the
                        // same way as a foreign symbol and nothing is merged.
                        if (m_type == 4) // 已經是1分
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Different Period " + Techanical.Symbol);
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Different Period FinishRecoverData " + Techanical.Symbol);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();

                            return;
                        }

                        nSymbol = Techanical.Symbol; // symbol
                        // Locks are taken XDataList first, then OriDataList, the same nesting the
                        // minute case uses for the main symbol.
                        if(Techanical.Symbol == m_symbol)
						{
                            lock (XDataList)
                            {
                                lock (OriDataList)
                                {
                                    // ori clear
                                    if (OriDataList.Count < 1) // ori 前面被清掉了,要把後面的都清掉
                                    {
                                        // 先暫停 加入的 timer
                                        if (m_timerUpdateMultiData.IsEnabled == true)
                                        {
                                            // 暫停
                                            m_timerUpdateMultiData.Stop();
                                        }
                                        // 清空加入資料的佇列
                                        m_queueUpdateMultiData.Clear();
                                        // An empty OriDataList means earlier data was dropped, so
                                        // the derived lists are emptied too. The update timer is
                                        // stopped and its queue cleared first, so queued updates
                                        // are not appended to lists that are being rebuilt.
                                        XDataList.Clear();
                                        KDataList.Clear();
                                    }

                                    // A fresh item from Common is passed to setDKDataExtend
                                    // together with the main symbol's raw and display lists.
                                    TechanicalAnalysisItem item = Common.GetTechanicalAnalysisItem();
                                    setDKDataExtend(Techanical, item, OriDataList, XDataList);
                                    SystemLogger(LogStatus.Debug, this, "LastQuote1 ---> Date:" + m_LastQuote1.Date.ToString() + " TRADINGDATE:" + m_LastQuote1.TRADINGDATE.ToString());

                                    String debugdatetime = String.Format("LastQuote1:{0},{1},{2},{3},{4},{5},{6},{7},{8}", nSymbol, this.m_LastQuote1.utcDate, this.m_LastQuote1.utcTime, this.m_LastQuote1.Open, this.m_LastQuote1.High, this.m_LastQuote1.Low, this.m_LastQuote1.Close, this.m_LastQuote1.Volume, this.m_LastQuote1.todayVolume);
                                    SystemLogger(LogStatus.Debug, this, debugdatetime);
                                    // A nonzero utcDate means a live quote has been received for
                                    // the main symbol. Only then is it passed to setNowData with
                                    // OriDataList, XDataList and todayDataList.
                                    if (this.m_LastQuote1.utcDate > 0)
                                    {
                                        setNowData(Techanical.Symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref isAddData, ref bRedraw);
                                    }

                                }  // lock (OriDataList)
                            } // lock (XDataList)

                            // cancel quote
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);

                            // Both branches call CombineData, send FinishRecoverData, clear
                            // IsOrderDataIng and call TimerOrderData. The else branch clears the
                            // flag before sending the message, and it also starts
                            // RecoverGreeksData when m_strGreeksMultiplier holds text.
                            if (string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == true) // 不需要
                            {
                                CombineData(); // send data
                                Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Symbol1 FinishRecoverData " + Techanical.Symbol);
                                IsOrderDataIng = false;
                                TimerOrderData();
                            }
                            else
                            {
                                CombineData(); // send data
                                IsOrderDataIng = false;
                                Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Symbol1 FinishRecoverData " + Techanical.Symbol);
                                TimerOrderData();

                                // 用線程處理 GREEKS 資料
                                if (string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == false)
                                {
                                    // RecoverGreeksData runs on its own thread, so this callback
                                    // returns without waiting for Greeks recovery.
                                    Thread nThread = new Thread(RecoverGreeksData);
                                    nThread.Start();
                                }
                            }
						}
                        else if (Techanical.Symbol == m_symbol2)
						{
                            // have symbol2
                            lock (XDataList2)
                            {
                                // For the second symbol, only XDataList2 is cleared when
                                // OriDataList2 is empty. No update timer, queue or KDataList is
                                // touched on this path.
                                lock (OriDataList2)
                                {
                                    // ori clear
                                    if (OriDataList2.Count < 1) // ori 前面被清掉了,要把後面的都清掉
                                    {
                                        XDataList2.Clear();
                                    }

                                    TechanicalAnalysisItem item2 = Common.GetTechanicalAnalysisItem();
                                    // Same daily fill as the main symbol, but it writes into the
                                    // second symbol's raw and display lists.
                                    setDKDataExtend(Techanical, item2, OriDataList2, XDataList2);

                                    if (this.m_LastQuote2.utcDate > 0)
                                    {
                                        // The live snapshot m_LastQuote2 is applied only after it
                                        // has a date, together with todayDataList2.
                                        setNowData(Techanical.Symbol, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref isAddData, ref bRedraw);
                                    }

                                }  // lock (OriDataList2)
                            } // lock (XDataList2)
                            // cancel quote
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);

                            // Only the second symbol's order flag and timer are reset here.
                            // IsOrderDataIng is left as it was.
                            CombineData(); // send data
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK Symbol2 FinishRecoverData " + Techanical.Symbol);

                            IsOrderData2Ing = false;
                            TimerOrderData2();
                        }

                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1DK End " + Techanical.Symbol);
                    }
                    // Leaving the switch by break lets the shared tail below run.
                    break;

                // The one-minute case follows the daily one, but it adds filtering on the
                // request's StartTime/EndTime pair and may extend history backwards.
                case 4: // 1分K, 這邊的多序連擊來自 主圖、副主圖
                    lock (QuoteData)
                    {
                        TechanicalAnalysis Techanical = (TechanicalAnalysis)QuoteData;
                        // This is the same instance gate as the daily case. Both hash codes are
                        // logged before returning.
                        if (m_nRecoveringHashCode != this.GetHashCode()) // 不是正在回補的主圖,應該是關閉時多回應的訊息.
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] m_nRecoveringHashCode=" + m_nRecoveringHashCode.ToString() + " this.GetHashCode=" + this.GetHashCode().ToString());
                            return;
                        }

                        // Foreign-symbol minute data releases both order flags and timers exactly
                        // as in the daily case.
                        if (Techanical.Symbol != m_symbol && Techanical.Symbol != m_symbol2) // 有副主圖且訊息不是商品一 或 商品二
                        {
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);

                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();

                            return;
                        }

                        // Minute data needs a minute chart and a positive interval. For example,
                        // m_type 4 with m_minute_interval 0 still takes this cancel path.
                        if (m_type != 4 || m_minute_interval <= 0) // 非1分 或 週期不正確
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Different Period " + Techanical.Symbol);
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Different Period FinishRecoverData " + Techanical.Symbol);

                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();

                            return;
                        }

                        nSymbol = Techanical.Symbol; // symbol

                        if (Techanical.Symbol == m_symbol)
                        {
                            // The key has the form "4,<symbol>,2,2", which is the minute data type
                            // with StartTime and EndTime both 2. dictNeedAddToday holds these keys
                            // while such a response is still wanted.
                            string ttKey = "4," + Techanical.Symbol + ",2,2";
                            // This return happens before any cancel, FinishRecoverData or flag
                            // reset, so the order state stays untouched.
                            if (Techanical.StartTime == 0 && Techanical.EndTime == 0 )  // 商品一或二 都會有 0 , 0
                            {
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:0 EndTime:0 Symbol1:" + Techanical.Symbol);
                                return;
                            }
                            
                            // A 2/2 response is accepted only while its key is in
                            // dictNeedAddToday. Without the key it is ignored.
                            if(Techanical.StartTime == 2 && Techanical.EndTime == 2 && this.dictNeedAddToday.ContainsKey(ttKey) == false)
							{
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:2 EndTime:2 Symbol1:" + Techanical.Symbol);
                                return;
							}
                            
                            if(Techanical.StartTime == 2 && Techanical.EndTime == 2 && this.dictNeedAddToday.ContainsKey(ttKey) == true)
							{
                                // The key is removed when the response is accepted, so a second
                                // 2/2 response for the same symbol falls into the ignore branch
                                // above.
                                this.dictNeedAddToday.Remove(ttKey);
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK UpdateTodayFlag StartTime:2 EndTime:2 Symbol1:" + Techanical.Symbol);
                            }

                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData]................1");
                            lock (XDataList)
                            {
                                // The numbered debug lines show which of the two lock steps was
                                // reached.
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData]................2");
                                lock (OriDataList)
                                {
                                    SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData]................3");

                                    // ori clear
                                    bool bFirstOne = false;
                                    // bFirstOne records that the lists were rebuilt from empty.
                                    // That triggers the replay of todayDataList after the fill.
                                    if (OriDataList.Count < 1) // ori 前面被清掉了,要把後面的都清掉
                                    {
                                        // 先暫停 加入的 timer
                                        if (m_timerUpdateMultiData.IsEnabled == true)
                                        {
                                            // 暫停
                                            m_timerUpdateMultiData.Stop();
                                        }

                                        // The queue is cleared only after the timer has stopped,
                                        // so the queue cannot refill before XDataList and
                                        // KDataList are emptied.
                                        m_queueUpdateMultiData.Clear(); // 清空加入資料的佇列
                                        XDataList.Clear(); // need todayData
                                        KDataList.Clear();
                                        bFirstOne = true;
                                    }

                                    TechanicalAnalysisItem item = Common.GetTechanicalAnalysisItem();
                                    // setMKDataExtend fills the minute series from the payload
                                    // into the main symbol's lists.
                                    setMKDataExtend(Techanical, item, OriDataList, XDataList); // 這行是必要的 keep                                    

                                    if (bFirstOne == true)
                                    {
                                        // After a rebuild, each cached intraday bar is passed as a
                                        // Clone to setNowDataToMK. It is appended to XDataList
                                        // with the last argument false.
                                        foreach (KData aitem in todayDataList)
                                        {
                                            try
                                            {
                                                if (m_type != 4)
                                                {
                                                    // If the chart has left minute mode, the cache is
                                                    // emptied and the loop ends right away. Nothing more
                                                    // is read from the list just cleared.
                                                    todayDataList.Clear();
                                                    break;
                                                }

                                                setNowDataToMK(aitem.Clone(), XDataList, false);
                                            }
                                            catch (Exception e1)
                                            {
                                                // A failure on one cached bar is logged with its
                                                // stack trace, and the loop goes on with the next
                                                // bar.
                                                SystemLogger(LogStatus.Error, this, e1.StackTrace);
                                            }

                                        } // end foreach
                                    }
                                }  // lock (OriDataList)
                            } // lock (XDataList)

                            // realData without a date is seeded from a clone of the newest
                            // KDataList bar. Nothing is seeded when KDataList is empty.
                            if (realData.utcDate <= 0 && KDataList.Count > 0)  // 一分鐘延伸會運作
                            {
                                realData = KDataList.Last().Clone();
                            }

                            // When no live quote has arrived (utcDate 0), m_LastQuote1 is seeded
                            // from the newest XDataList bar, so realData can copy its fields
                            // below.
                            if (this.m_LastQuote1.utcDate == 0 && XDataList.Count > 0)
                            {
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK LastQuote1.Clone " + Techanical.Symbol + " utcDate=0 && XDataList.Count=" + XDataList.Count.ToString());
                                m_LastQuote1 = XDataList.Last().Clone();
                            }
                            
                            // 如果只有主圖
                            if( string.IsNullOrWhiteSpace( m_symbol2 ) == true )
							{
                                // 解關 tmp_candle Close, Volume, todayVolume, UnchVolume 沒有 update 的問題.
                                realData.Close = m_LastQuote1.Close;
                                // Only when there is no second symbol are these fields copied from
                                // m_LastQuote1 into realData.
                                realData.Volume = m_LastQuote1.Volume;
                                realData.todayVolume = m_LastQuote1.todayVolume;
                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                            }

                            // cancel quote
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);
                            // On this path FinishRecoverData is sent before CombineData, while the
                            // daily path sends it after.
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Symbol1 FinishRecoverData " + Techanical.Symbol);

                            // The do/while(false) block runs once. The extension path breaks out
                            // of it and skips the normal completion, so exactly one of the two
                            // endings runs.
                            do
                            {
                                // Extension needs all of these: m_startTime "2", either
                                // TC_ContainerType not 2 or TC_isNormalType true, m_bNeedFirstExt
                                // set, and no Greeks multiplier.
                                if (m_startTime == "2")
								{
                                    // 可以延伸
                                    if (this.TC_ContainerType != 2 || this.TC_isNormalType == true)
                                    {
                                        // 3 = 昨收 2 = 盤中
                                        // startTime 值是 2
                                        if (m_bNeedFirstExt == true && string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == true) // 不接受 Greeks 一商品三週期 一商品二週期的延伸
                                        {
                                            // The flag is cleared first, so this instance extends
                                            // only once until something sets it again.
                                            m_bNeedFirstExt = false;

                                            // The start point defaults to the current UTC time. It
                                            // is replaced by the earliest bar's time when
                                            // OriDataList has a bar that passes the range check.
                                            DateTime dtTime = DateTime.UtcNow; // 首次延伸不可能單獨 只有商品二
                                            if (OriDataList.Count > 0)
                                            {
                                                KData firstKData = OriDataList.First().Clone();
                                                // The bar is converted only when its utcDate lies
                                                // strictly between 19110101 and 21001231 and its
                                                // utcTime is 0 to 239999. A utcTime of 240000, for
                                                // example, keeps the current UTC time.
                                                if (firstKData.utcDate > 19110101 && firstKData.utcDate < 21001231 && firstKData.utcTime >= 0 && firstKData.utcTime < 240000)
                                                {
                                                    // UtcToLocal returns a local DateTime, and
                                                    // ToUniversalTime turns it back into UTC for
                                                    // ExtendRecoverData.
                                                    dtTime = UtcToLocal(firstKData.utcDate, firstKData.utcTime);
                                                    // convert to utc time:
                                                    dtTime = dtTime.ToUniversalTime(); // get utc time
                                                }
                                            }
                                            // The data so far is combined and sent before more
                                            // history is requested. IsOrderDataIng is cleared, but
                                            // TimerOrderData is not called on this path.
                                            CombineData(); // 延伸主圖第一次要先送回去再延伸
                                            IsOrderDataIng = false;

                                            if (this.TC_TimeType == 4)
                                            {
                                                // With TC_TimeType 4, two days are taken off counts
                                                // above 2. For example, m_day_count_minK 5 gives 3,
                                                // while 2 or 1 are passed through unchanged.
                                                int nDayCount = m_day_count_minK;
                                                if (nDayCount > 2)
                                                {
                                                    nDayCount -= 2;
                                                }

                                                ExtendRecoverData(dtTime, nDayCount); // extend
                                            }
                                            else
                                            {
                                                ExtendRecoverData(dtTime, m_day_count_minK); // extend
                                            }

                                            // Leaving the block here skips the normal
                                            // CombineData/TimerOrderData ending below.
                                            break;
                                        }
                                    }
                                }
                                // This is the normal ending: combine, clear IsOrderDataIng,
                                // restart the order timer, and start Greeks recovery when a
                                // multiplier is set.
                                CombineData();
                                IsOrderDataIng = false;
                                TimerOrderData();
                                // 用線程處理 GREEKS 資料
                                if (string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == false)
                                {
                                    Thread nThread = new Thread(RecoverGreeksData);
                                    nThread.Start();
                                }
                            } while (false);
                        }
                        else if (Techanical.Symbol == m_symbol2)
                        {
                            // The second symbol uses the same StartTime/EndTime filter, with a key
                            // built from its own symbol.
                            string ttKey = "4," + Techanical.Symbol + ",2,2";
                            if (Techanical.StartTime == 0 && Techanical.EndTime == 0)  // 商品一或二 都會有 0 , 0
                            {
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:0 EndTime:0 Symbol2:" + Techanical.Symbol);
                                return;
                            }

                            if (Techanical.StartTime == 2 && Techanical.EndTime == 2 && this.dictNeedAddToday.ContainsKey(ttKey) == false)
                            {
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:2 EndTime:2 Symbol2:" + Techanical.Symbol);
                                return;
                            }

                            if (Techanical.StartTime == 2 && Techanical.EndTime == 2 && this.dictNeedAddToday.ContainsKey(ttKey) == true)
                            {
                                this.dictNeedAddToday.Remove(ttKey);
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK UpdateTodayFlag StartTime:2 EndTime:2 Symbol2:" + Techanical.Symbol);
                            }

                            lock (XDataList2)
                            {
                                lock (OriDataList)
                                {
                                    // ori clear
                                    bool bFirstOne = false;
                                    // When OriDataList2 is empty, only XDataList2 is cleared.
                                    // There is no timer or queue to pause for the second symbol.
                                    if (OriDataList2.Count < 1) // ori 前面被清掉了,要把後面的都清掉
                                    {
                                        XDataList2.Clear(); // need todayData
                                        bFirstOne = true;
                                    }

                                    TechanicalAnalysisItem item = Common.GetTechanicalAnalysisItem();
                                    // The minute fill writes into the second symbol's raw and
                                    // display lists.
                                    setMKDataExtend(Techanical, item, OriDataList2, XDataList2); // 這行是必要的 keep                                    

                                    if (bFirstOne == true)
                                    {
                                        // The cached intraday bars of the second symbol are
                                        // replayed under the same rules as the main symbol's
                                        // cache.
                                        foreach (KData aitem in todayDataList2)
                                        {
                                            try
                                            {
                                                if (m_type != 4)
                                                {
                                                    // Leaving minute mode empties the second symbol's
                                                    // cache and stops the replay.
                                                    todayDataList2.Clear();
                                                    break;
                                                }

                                                setNowDataToMK(aitem.Clone(), XDataList2, false);
                                            }
                                            catch (Exception e1)
                                            {
                                                // A failure on one bar is logged, and the replay
                                                // continues.
                                                SystemLogger(LogStatus.Error, this, e1.StackTrace);
                                            }

                                        } // end foreach
                                    }
                                }
                            }
                            // cancel quote
                            CancelQuote(Techanical.Symbol, Techanical.StartTime.ToString(), Techanical.EndTime.ToString(), Techanical.DataType);

                            // For the second symbol, CombineData runs before FinishRecoverData.
                            CombineData();
                            Func.SendMessage(this, MessageType.Process, "FinishRecoverData", this.TC_StatusChange);
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Symbol2 FinishRecoverData " + Techanical.Symbol);

                            // m_LastQuote2 is seeded from the newest XDataList2 bar only after
                            // CombineData, and only if no live quote has arrived.
                            if (this.m_LastQuote2.utcDate == 0 && XDataList2.Count > 0)
                            {
                                SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK LastQuote2.Clone " + Techanical.Symbol + " utcDate=0 && XDataList2.Count=" + XDataList2.Count.ToString());
                                m_LastQuote2 = XDataList2.Last().Clone();
                            }

                            // Only the second symbol's order flag and timer are reset.
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                        }
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK End " + Techanical.Symbol);
                    }
                    break;

                // Greeks minute data is filtered on m_symbolGreeks alone. There is no instance
                // hash-code check and no cancel or FinishRecoverData, and the order flags are not
                // changed.
                case 9: // 1K Data for Greeks data recovered.
                    lock (QuoteData) // 1分Greek資料
                    {
                        TechanicalAnalysis Techanical = (TechanicalAnalysis)QuoteData;
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1KGreeks Begin " + Techanical.Symbol + " RecoveringHashCode=" + m_nRecoveringHashCode.ToString() + " this.HashCode=" + this.GetHashCode());

                        // Greeks 資料 如果不是此商品的 就不要理它
                        if (Techanical.Symbol != m_symbolGreeks)
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1KGreeks Different Symbol " + Techanical.Symbol);
                            return;
                        }

                        // Greeks minute data needs the same minute chart and positive interval as
                        // bar data. A mismatch returns silently.
                        if (m_type != 4 || m_minute_interval <= 0) // 非1分 或 週期不正確
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1KGreeks Different Period " + Techanical.Symbol);
                            return;
                        }

                        TechanicalAnalysisItem item = Common.GetTechanicalAnalysisItem();

                        // Greeks values are merged into the main symbol's OriDataList and
                        // XDataList, not into the second symbol's lists.
                        setMKGreeksData(Techanical, item, OriDataList, XDataList); // 這行是必要的 keep                                                                                               

                        // combineData
                        CombineData(); // send data
                        // 設定視圖索引與最大最小值 供 技術指標使用
                        SetViewIndex();
                        // The order matters: the view index is set first, then the max/min range,
                        // then the list count, and only then are technical data rebuilt and
                        // redrawn.
                        GetViewMaxMin();
                        SendListCount();
                        SetTechData(true);
                        DrawTechs(true, true);


                        // 用線程處理 GREEKS 資料
                        if (string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == false)
                        {
                            // Each accepted Greeks batch starts another RecoverGreeksData thread
                            // while a multiplier is set.
                            Thread nThread = new Thread(RecoverGreeksData);
                            nThread.Start();
                        }
                        
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1KGreeks End " + Techanical.Symbol);
                    }
                    break;

                // Daily Greeks data mirrors the minute Greeks path but is rejected when the chart
                // is on minutes (m_type 4).
                case 19: // 1D Data for Greeks data recovered.
                    lock (QuoteData) // 1日Greek資料
                    {
                        TechanicalAnalysis Techanical = (TechanicalAnalysis)QuoteData;
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1DKGreeks Begin " + Techanical.Symbol + " RecoveringHashCode=" + m_nRecoveringHashCode.ToString() + " this.HashCode=" + this.GetHashCode());

                        // Greeks 資料 如果不是此商品的 就不要理它
                        if (Techanical.Symbol != m_symbolGreeks)
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1DKGreeks Different Symbol " + Techanical.Symbol);
                            return;
                        }

                        if (m_type == 4) // 不是 1日
                        {
                            SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1DKGreeks Different Period " + Techanical.Symbol);
                            return;
                        }

                        TechanicalAnalysisItem item = Common.GetTechanicalAnalysisItem();
                        // setDKGreeksData merges the daily Greeks values into the main symbol's
                        // lists.
                        setDKGreeksData(Techanical, item, OriDataList, XDataList);

                        // combineData
                        CombineData(); // send data
                        // 設定視圖索引與最大最小值 供 技術指標使用
                        SetViewIndex();
                        GetViewMaxMin();
                        SendListCount();
                        SetTechData(true);
                        // Technical data is rebuilt and redrawn in the same order as in the minute
                        // Greeks case.
                        DrawTechs(true, true);

                        // 用線程處理 GREEKS 資料
                        if (string.IsNullOrWhiteSpace(m_strGreeksMultiplier) == false)
                        {
                            Thread nThread = new Thread(RecoverGreeksData);
                            nThread.Start();
                        }
                        SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] 1KGreeks End " + Techanical.Symbol);
                    }
                    break;

                // Unknown data types return before the shared tail runs.
                default:
                    return;
            }

            // Once isCloseing is set, the tail is skipped even though the data above was already
            // merged.
            if (isCloseing)
            {
                return;
            }

            // Real-time drawing is on only when m_shift is 0. Any other shift, for example 3,
            // turns it off.
            if (m_shift == 0)
            {
                drawRealTime = true;
            }
            else
            {
                drawRealTime = false;
            }

            try
            {
                bool IsNeedPutDrawLine = false;
                // Only the first accepted main-symbol payload while IsKDataReady is false sends
                // M_EndQueryKData to M_GroupName and sets the flag.
                if (!IsKDataReady && nSymbol == this.m_symbol)
                { // 需要補的商品一才會運作
                    Func.SendMessage(this, MessageType.Process, M_EndQueryKData, M_GroupName);
                    IsKDataReady = true;
                    IsNeedPutDrawLine = true;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                    });
                }
                // SetTpoData and DrawTpo are queued on the UI dispatcher, while UpdateRealTimeInfo
                // runs right away on the calling thread. So it can run before the TPO redraw.
                if (IsKDataReady)
                {                    
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        SetTpoData();
                        DrawTpo();
                        
                    });
                    UpdateRealTimeInfo();
                }
            }
            catch (Exception ee)
            {
                // Failures in the tail are logged with their stack trace, and the callback returns
                // normally.
                SystemLogger(LogStatus.Error, this, ee.StackTrace);
            }
        }
        #endregion 
        #endregion
    }
}
