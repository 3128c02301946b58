/*
 * Builds and refreshes the bars this chart control draws from raw quote data for one symbol or a
 * pair of symbols. ResetData is the entry point: setMinsData regroups one-minute bars into
 * m_minute_interval buckets when m_type is 4, otherwise setDaysData groups daily bars into weeks,
 * months or years, and setNowData is given the latest quote. CombineData then fills KDataList
 * under the m_quoteData mutex, either as a copy of XDataList or by pairing XDataList with
 * XDataList2 by time, builds the axis tick index list and posts the last bar to the UI through
 * UpdateRealTimeInfo. Option Greeks quotes arrive through ParseOptGreeksData, which patches the
 * last bar of KDataList and XDataList and queues a copy for a timer. GetViewMaxMin scans the
 * visible window of KDataList, so it must run after CombineData.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

using static I4Framework.Define;                // LogStatus
using TCoreAPI;                          // Util, Quote
using TCQuoteWrapperAPILib;              // TCQuoteAPIEx

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl,
                                            MainControlInterface, DrawControlInterface
    {
        #region 即時資訊

        /// <summary>
        /// 即時資訊
        /// </summary>
        private void UpdateRealTimeInfo()
        {
            // With no second symbol, nothing is posted, and the today table and RTList listeners
            // keep their previous values.
            if (string.IsNullOrWhiteSpace(m_symbol2))    //視窗是Single，m_symbol必定會有值，m_symbol2則不一定
                return;

            if (KDataList == null || KDataList.Count <= 0)  //沒有值 KDataList is Null, or KDataList Count <= 0
                return;

            if (Numerator == 0)   //skip when KData of quote is not ready for Multi DrawControl. (Cannot Insert Column without DataRow.)
                return;

            // BeginInvoke queues the work on the control's dispatcher and returns at once, so
            // todayData_db and RTList are only touched on the UI thread. KDataList.Last() is read
            // when the delegate runs, not when it was queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal
                                                        , new ThreadStart(() =>
            {
                try
                {
                    // All fields below come from one Clone() of the last bar, not from the list
                    // element, so every cell and every listener sees the same snapshot.
                    KData tmp_LastKData = KDataList.Last().Clone();

                    // long.MinValue marks a missing price; it is turned into an empty string
                    // before formatting, so the cell shows blank rather than a huge negative
                    // number. Prices are converted with m_symbol's display rules.
                    todayData_db.Rows[0]["OPEN"] = TC_TradeFormat(tmp_LastKData.Open == long.MinValue ? "" : Util.ConvertToDisplay(m_symbol, tmp_LastKData.Open), "");
                    todayData_db.Rows[0]["HIGH"] = TC_TradeFormat(tmp_LastKData.High == long.MinValue ? "" : Util.ConvertToDisplay(m_symbol, tmp_LastKData.High), "");
                    todayData_db.Rows[0]["LOW"] = TC_TradeFormat(tmp_LastKData.Low == long.MinValue ? "" : Util.ConvertToDisplay(m_symbol, tmp_LastKData.Low), "");
                    todayData_db.Rows[0]["CLOSE"] = TC_TradeFormat(tmp_LastKData.Close == long.MinValue ? "" : Util.ConvertToDisplay(m_symbol, tmp_LastKData.Close), "");
                    // The volume columns use 0 for a missing value rather than an empty string.
                    todayData_db.Rows[0]["VOLUME"] = tmp_LastKData.todayVolume == long.MinValue ? 0 : tmp_LastKData.todayVolume;
                    todayData_db.Rows[0]["QTY"] = tmp_LastKData.Volume == long.MinValue ? 0 : tmp_LastKData.Volume;

                    // The bar's UTC date and time are shifted to local time first, so TIME is
                    // shown as HH:mm:ss and DATE as yyyy/MM/dd on the local clock.
                    DateTime y = UtcToLocal(tmp_LastKData.utcDate, tmp_LastKData.utcTime);
                    todayData_db.Rows[0]["TIME"] = string.Format("{0:HH:mm:ss}", y);
                    todayData_db.Rows[0]["DATE"] = string.Format("{0:yyyy/MM/dd}", y);

                    // UPDOWN is this bar's close minus its own open, not a change against the
                    // previous bar. For example, open 100 and close 105 in raw units give 5 before
                    // display conversion. If either price is missing, it is 0.
                    if (tmp_LastKData.Open == long.MinValue || tmp_LastKData.Close == long.MinValue)
                    {
                        todayData_db.Rows[0]["UPDOWN"] = 0;
                    }
                    else
                    {
                        long x = tmp_LastKData.Close - tmp_LastKData.Open;
                        todayData_db.Rows[0]["UPDOWN"] = TC_TradeFormat(Util.ConvertToDisplay(m_symbol, x), "");
                    }

                    // With two or more bars, the reference price is the previous bar's close. For
                    // example, with 3 bars it is KDataList[1].Close. A single bar falls back to
                    // its own open.
                    if (KDataList.Count > 1)
                        TC_RefPrice = KDataList[KDataList.Count - 2].Close;
                    else
                        TC_RefPrice = tmp_LastKData.Open;

                    // Every registered listener receives the same cloned last bar.
                    foreach (RealTimeInterface item in RTList)
                    {                        
                        item.TC_RealTimeData(tmp_LastKData);
                    }
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged and nothing is rethrown. A failure partway
                    // leaves some columns updated and others not.
                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }));

        }
        #endregion

        /// <summary>
        /// 解析選擇權希臘字母報價資料
        /// </summary>
        private bool ParseOptGreeksData(TCQuoteWrapperAPILib.qdOptionGreeks qData)
        {
            #region parse data

            // False is returned only for a quote of another symbol; every matching quote ends in
            // true.
            if (qData.Symbol != m_symbolGreeks) //不是購買的商品，就離開
                return false;

            // Across the branches below, a matching quote calls UpdateRealDataGreeks exactly once.
            // Either one of the list checks succeeds, or IsOpt stays false and the call after them
            // runs.
            bool IsOpt = false;

            if (IsKDataReady)
            {
                if (XDataList.Count > 0)
                {
                    UpdateRealDataGreeks(qData);
                    IsOpt = true;
                }
                else if (OriDataList.Count > 0)
                {
                    UpdateRealDataGreeks(qData);
                    IsOpt = true;
                }
            }
            else if (todayDataList.Count > 0)
            {
                UpdateRealDataGreeks(qData);
                IsOpt = true;
            }              

            if (!IsOpt)
                UpdateRealDataGreeks(qData);


            // The enqueue happens after UpdateRealDataGreeks has written the Greeks into
            // XDataList, so the queued clone already carries them.
            if (IsKDataReady)
            {
                // This lock on XDataList is the same one UpdateRealDataGreeks takes before
                // replacing the last bar, so the clone is not read while that replacement is in
                // progress.
                lock (XDataList)
                {
                    if (XDataList.Count > 0)
                    {
                        KData xx = XDataList.Last().Clone();
                        // The queue has its own lock, taken inside the XDataList lock, because the
                        // timer side drains it separately.
                        lock (m_queueUpdateMultiData)
                        {
                            m_queueUpdateMultiData.Enqueue(xx);
                            // The timer is started only when idle, so a burst of quotes does not
                            // keep restarting it.
                            if (!m_timerUpdateMultiData.IsEnabled)
                                m_timerUpdateMultiData.Start();
                        }                        
                    }                        
                }
            }
            #endregion

            // Returns true whether or not anything was queued.
            return true;
        }

        /// <summary>
        /// 更新最新的希臘字母報價資訊
        /// </summary>
        private void UpdateRealDataGreeks(TCQuoteWrapperAPILib.qdOptionGreeks qData)
        {
            try
            {
                // This repeats the symbol check, so realData is changed only for the subscribed
                // Greeks symbol even when the method is reached another way.
                if (qData.Symbol == m_symbolGreeks)
                {

                    // The quote's trading day and hours are stored in the utcDate and utcTime
                    // fields of realData.
                    realData.utcDate = qData.TradingDay;
                    realData.utcTime = qData.TradingHours;

                    // Only in single-symbol mode are price and volume copied from the last quote
                    // of the first symbol; with two symbols these fields of realData are left as
                    // they were.
                    if (string.IsNullOrWhiteSpace(m_symbol2))
                    {
                        realData.Close = m_LastQuote1.Close;
                        realData.Volume = m_LastQuote1.Volume;
                        realData.todayVolume = m_LastQuote1.todayVolume;
                        realData.UnchVolume = m_LastQuote1.UnchVolume;
                    }

                    realData.ImpVol = qData.ImpVol / m_nGreeksDisplayMultiplier;//【預設】希臘字母的隱含波動率，顯示保留到小數點後四位
                    realData.VIX = qData.VIX;
                    realData.Delta = qData.Delta;
                    realData.Gamma = qData.Gamma;
                    realData.Vega = qData.Vega;
                    realData.Theta = qData.Theta;
                    realData.Rho = qData.Rho;
                    // These values come through a name lookup on the quote rather than typed
                    // properties.
                    realData.CallOI = qData.GetGreeksValue("CallOI");
                    realData.CallVol = qData.GetGreeksValue("CallVol");
                    realData.PutOI = qData.GetGreeksValue("PutOI");
                    realData.PutVol = qData.GetGreeksValue("PutVol");
                    realData.VIX1 = qData.GetGreeksValue("VIX1");
                    realData.VIX2 = qData.GetGreeksValue("VIX2");

                    // The last bar is cloned, patched and stored back in place of the old element
                    // instead of being changed through the list.
                    if (KDataList != null && KDataList.Count > 0)
                    {
                        KData ld_temp = KDataList.Last().Clone();

                        // When ImpVol is zero or negative, the clone is still written back
                        // unchanged, so Greeks already on the bar are kept.
                        if (realData.ImpVol > 0) //在開盤時間才有希臘字母報價
                        {
                            ld_temp.ImpVol = realData.ImpVol;
                            ld_temp.VIX = realData.VIX;
                            ld_temp.Delta = realData.Delta;
                            ld_temp.Gamma = realData.Gamma;
                            ld_temp.Vega = realData.Vega;
                            ld_temp.Theta = realData.Theta;
                            ld_temp.Rho = realData.Rho;
                            ld_temp.CallOI = realData.CallOI;
                            ld_temp.CallVol = realData.CallVol;
                            ld_temp.PutOI = realData.PutOI;
                            ld_temp.PutVol = realData.PutVol;
                            ld_temp.VIX1 = realData.VIX1;
                            ld_temp.VIX2 = realData.VIX2;
                        }
                        KDataList[KDataList.Count - 1] = ld_temp;
                    }

                    // XDataList is patched under its lock because ParseOptGreeksData clones its
                    // last bar under the same lock for the update queue.
                    lock (XDataList)
                    {
                        if (XDataList != null && XDataList.Count > 0)
                        {
                            // Same clone, patch and replace pattern as for KDataList, so both
                            // lists end with the same Greeks values.
                            KData ld_temp = XDataList.Last().Clone();

                            if (realData.ImpVol > 0) //在開盤時間才有希臘字母報價
                            {
                                ld_temp.ImpVol = realData.ImpVol;
                                ld_temp.VIX = realData.VIX;
                                ld_temp.Delta = realData.Delta;
                                ld_temp.Gamma = realData.Gamma;
                                ld_temp.Vega = realData.Vega;
                                ld_temp.Theta = realData.Theta;
                                ld_temp.Rho = realData.Rho;
                                ld_temp.CallOI = realData.CallOI;
                                ld_temp.CallVol = realData.CallVol;
                                ld_temp.PutOI = realData.PutOI;
                                ld_temp.PutVol = realData.PutVol;
                                ld_temp.VIX1 = realData.VIX1;
                                ld_temp.VIX2 = realData.VIX2;
                            }
                            XDataList[XDataList.Count - 1] = ld_temp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. If KDataList was patched before the failure,
                // XDataList may lag behind it.
                SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }
        /// <summary>
        /// 提供真實資料，非偽裝
        /// </summary>
        public List<string> TC_SymbolLookup(string symbol)
        {
            // Returns null unless the quote API is connected, lookup updates are enabled and the
            // control is not closing, so callers must handle null.
            if (isQuoteApiConnected && isOnSymbolLookupUpdate && !isCloseing)
                return Quote.SymbolLookup(QuoteAPI, 0, symbol);
            return null;
        }

        /// <summary>
        ///  畫面顯示用，取得商品名稱
        /// 只能讓畫面顯示用，不能處理其他商品訂閱下單
        /// 熱門月商品(.HOT)以實際月份取代HOT
        /// </summary>
        public string TC_GetSymbolName(string symbol)
        {
            #region GetIndexSymbolName
            // The raw symbol is the fallback result when QuoteAPI is null or a lookup throws
            // before instname is reassigned.
            string instname = symbol;
            try
            {
                if (QuoteAPI != null)
                {
                    instname = Util.GetSymbolName(symbol);
                    #region HOT
                    // For a hot-month symbol, the text after the last dot of HotMonth replaces
                    // "HOT" in the display name, followed by " *". For example, a name "X HOT"
                    // with HotMonth "Y.07" becomes "X 07 *".
                    if (!string.IsNullOrWhiteSpace(symbol) && symbol.EndsWith(".HOT"))
                    {
                        string month = Util.GetInstrumentInfo(symbol).HotMonth.Split('.').Last();
                        instname = instname.Replace("HOT", month + " *");
                    }
                    #endregion                    
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through the framework logger and the last value of instname
                // is still returned.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
            return instname;
            #endregion
        }

        /// <summary>
        /// Finds the price and volume range of the visible window: the bars from TC_ViewBarIndex up
        /// to TC_ViewBarCount of them. It records the highest High and lowest Low with their
        /// indexes, and the volume range scaled by m_nShowVolumeDivUnit. An index outside
        /// KDataList, including an empty list, resets all six results to 0.
        /// </summary>
        public void GetViewMaxMin()
        {
            try
            {
                int viewBarIndex = this.TC_ViewBarIndex;
                if (viewBarIndex >= 0 && viewBarIndex < KDataList.Count)
                {
                    this.max_price_index = viewBarIndex;
                    this.min_price_index = viewBarIndex;

                    KData mt_data = KDataList[viewBarIndex];
                    // The first visible bar seeds both extremes directly, with no long.MinValue
                    // check; later bars are compared against it.
                    long maxv = mt_data.Volume;
                    long minv = mt_data.Volume;
                    this.max_price = mt_data.High;
                    this.min_price = mt_data.Low;

                    // j is the exclusive end of the window, and the loop also stops at the end of
                    // the list. For example, index 10 and count 50 scan bars 11 to 59.
                    int j = viewBarIndex + this.TC_ViewBarCount;//2014922 修正太空船, 左邊的球球會被截
                    for (int i = viewBarIndex + 1; i < j && i < KDataList.Count; i++)
                    {
                        mt_data = KDataList[i].Clone();
                        if (mt_data.Volume > maxv)
                            maxv = mt_data.Volume;
                        if (mt_data.Volume < minv)
                            minv = mt_data.Volume;
                        // A bar with a missing High or Low is skipped for the price range but
                        // still counted for the volume range.
                        if (mt_data.High != long.MinValue && mt_data.Low != long.MinValue)
                        {
                            // Strict comparisons keep the earliest index when several bars share
                            // the same extreme.
                            if (mt_data.High > max_price)
                            {
                                max_price = mt_data.High;
                                max_price_index = i;
                            }
                            if (mt_data.Low < min_price)
                            {
                                min_price = mt_data.Low;
                                min_price_index = i;
                            }
                        }

                    }
                    // The maximum is padded by 50 raw units before scaling to leave headroom at
                    // the top of the volume axis; the minimum is not padded. For example, 950 with
                    // a unit of 10 gives 100.
                    maxv = maxv + 50;
                    max_volume = maxv / m_nShowVolumeDivUnit;
                    min_volume = minv / m_nShowVolumeDivUnit;
                }
                else
                {
                    // Reached when the view index is negative or not below KDataList.Count.
                    max_price_index = 0;
                    min_price_index = 0;
                    max_volume = 0;
                    min_volume = 0;
                    max_price = 0;
                    min_price = 0;
                }
            }
            catch (Exception ex)
            {
                // If an exception stops the scan partway, the fields keep whatever values had been
                // set by then.
                SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }
        #region 依週月年計算
        /// <summary>
        /// Rebuilds xList from daily bars by m_type: 0 copies them, 1 groups by week, 2 by month
        /// and 3 by year. Any other value leaves xList empty. Date is read as year*10000 +
        /// month*100 + day. In a group, Open comes from the first bar; High is the max, Low the
        /// min, Volume the sum; Close, UnchVolume and every Greek come from the latest bar.
        /// </summary>
        private void setDaysData(List<KData> oriList, List<KData> xList)
        {
            // xList is cleared first, so the result is always rebuilt from scratch, and an empty
            // source leaves it empty.
            xList.Clear();
            if (oriList.Count < 1)
                return;
            switch (m_type)
            {
                case 0:
                    // xList gets its own List copy, so later changes to xList's membership do not
                    // touch oriList.
                    xList.AddRange(oriList.ToList());
                    break;
                case 1:  //weeks
                    if (oriList.Count > 0)
                    {
                        // The first bar seeds the first group; each later bar is either folded
                        // into the last group or starts a new one.
                        xList.Add(oriList.First());
                        System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                        System.Globalization.Calendar cal = dfi.Calendar;
                        // The integer Date is split into year, month and day, so the week can be
                        // found with the current culture's calendar.
                        DateTime kd = new DateTime(xList.First().Date / 10000, xList.First().Date / 100 % 100, xList.First().Date % 100);
                        // Week numbers use the current culture's week rule and first day of week,
                        // so grouping can differ between machines with different culture settings.
                        int weekNumber = cal.GetWeekOfYear(kd, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData mt_data = oriList[i];
                            kd = new DateTime(mt_data.Date / 10000, mt_data.Date / 100 % 100, mt_data.Date % 100);
                            int weekNumberNow = cal.GetWeekOfYear(kd, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                            if (weekNumber == weekNumberNow)
                            {
                                // The group takes the later bar's Date, so a weekly bar is dated
                                // by its last trading day.
                                KData xld = xList.Last();
                                xld.Date = mt_data.Date;
                                if (mt_data.High > xld.High)
                                    xld.High = mt_data.High;
                                if (mt_data.Low < xld.Low)
                                    xld.Low = mt_data.Low;
                                xld.Close = mt_data.Close;
                                xld.Volume += mt_data.Volume;
                                xld.UnchVolume = mt_data.UnchVolume;
                                xld.ImpVol = mt_data.ImpVol;
                                xld.VIX = mt_data.VIX;
                                xld.Delta = mt_data.Delta;
                                xld.Gamma = mt_data.Gamma;
                                xld.Vega = mt_data.Vega;
                                xld.Theta = mt_data.Theta;
                                xld.Rho = mt_data.Rho;
                                xld.CallOI = mt_data.CallOI;
                                xld.CallVol = mt_data.CallVol;
                                xld.PutOI = mt_data.PutOI;
                                xld.PutVol = mt_data.PutVol;
                                xld.VIX1 = mt_data.VIX1;
                                xld.VIX2 = mt_data.VIX2;
                                // The updated group bar is stored back in the last slot of xList.
                                xList[xList.Count - 1] = xld;
                            }
                            else
                            {
                                // A change of week number closes the previous group and starts a
                                // new one with this bar.
                                weekNumber = weekNumberNow;
                                xList.Add(mt_data);
                            }
                        }
                    }
                    break;
                case 2:  //months
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Date/100 keeps year*100 + month, so the same month in different years
                        // still lands in separate groups.
                        int myM = xList.Last().Date / 100;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData mt_data = oriList[i];
                            int myM2 = mt_data.Date / 100;
                            if (myM == myM2)
                            {
                                KData xld = xList.Last();
                                xld.Date = mt_data.Date;
                                if (mt_data.High > xld.High)
                                    xld.High = mt_data.High;
                                if (mt_data.Low < xld.Low)
                                    xld.Low = mt_data.Low;
                                xld.Close = mt_data.Close;
                                xld.Volume += mt_data.Volume;
                                xld.UnchVolume = mt_data.UnchVolume;
                                xld.ImpVol = mt_data.ImpVol;
                                xld.VIX = mt_data.VIX;
                                xld.Delta = mt_data.Delta;
                                xld.Gamma = mt_data.Gamma;
                                xld.Vega = mt_data.Vega;
                                xld.Theta = mt_data.Theta;
                                xld.Rho = mt_data.Rho;
                                xld.CallOI = mt_data.CallOI;
                                xld.CallVol = mt_data.CallVol;
                                xld.PutOI = mt_data.PutOI;
                                xld.PutVol = mt_data.PutVol;
                                xld.VIX1 = mt_data.VIX1;
                                xld.VIX2 = mt_data.VIX2;
                                xList[xList.Count - 1] = xld;
                            }
                            else
                            {
                                myM = myM2;
                                xList.Add(mt_data);
                            }
                        }
                    }
                    break;
                case 3:  //years
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Date/10000 keeps only the year. Unlike weeks and months, the year branch
                        // does not move Date forward, so a yearly bar keeps its first bar's Date.
                        int myY = xList.Last().Date / 10000;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData mt_data = oriList[i];
                            int myY2 = mt_data.Date / 10000;
                            if (myY == myY2)
                            {
                                KData xld = xList.Last();
                                if (mt_data.High > xld.High)
                                    xld.High = mt_data.High;
                                if (mt_data.Low < xld.Low)
                                    xld.Low = mt_data.Low;
                                xld.Close = mt_data.Close;
                                xld.Volume += mt_data.Volume;
                                xld.UnchVolume = mt_data.UnchVolume;
                                xld.ImpVol = mt_data.ImpVol;
                                xld.VIX = mt_data.VIX;
                                xld.Delta = mt_data.Delta;
                                xld.Gamma = mt_data.Gamma;
                                xld.Vega = mt_data.Vega;
                                xld.Theta = mt_data.Theta;
                                xld.Rho = mt_data.Rho;
                                xld.CallOI = mt_data.CallOI;
                                xld.CallVol = mt_data.CallVol;
                                xld.PutOI = mt_data.PutOI;
                                xld.PutVol = mt_data.PutVol;
                                xld.VIX1 = mt_data.VIX1;
                                xld.VIX2 = mt_data.VIX2;
                                xList[xList.Count - 1] = xld;
                            }
                            else
                            {
                                myY = myY2;
                                xList.Add(mt_data);
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 依分鐘計算
        /// <summary>
        /// Rebuilds xList as m_minute_interval-minute bars from one-minute bars. In TWF mode, bars
        /// outside the trading session are dropped. Each merged bar is stamped with the end of its
        /// bucket, and bars that share a Date and HH:mm Time are merged.
        /// </summary>
        private void setMinsData(List<KData> oriList, List<KData> xList, int nTodayType)
        {
            xList.Clear();
            // An interval below 1 or an empty source leaves xList empty.
            if (m_minute_interval < 1 || oriList.Count == 0)
                return;

            // For one-minute bars, each source bar is cloned and only the session filter applies;
            // the first bar is added without being filtered.
            if (m_minute_interval == 1)    //若是1分的話，不用算可以直接貼過去
            {
                KData cloneone = oriList.First().Clone();
                xList.Add(cloneone);
                for (int i = 1; i < oriList.Count; i++)
                {
                    cloneone = oriList[i].Clone();
                    //'change the every one minute's candle stick,accroding to trading hours
                    if (isTWF_MinK_Mode)
                    {
                        // The filter runs only for a TWF symbol with more than one entry in both
                        // time lists, and only their first entries are used.
                        if (isTWFSymbol() && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                        {
                            int nOT = m_iOpenTime.First();    //'open time                   
                            int nCT = m_iCloseTime.First();
                            DateTime ldUTC = UtcToLocal(cloneone.utcDate, cloneone.utcTime);
                            int nthDay_OfWeek = (int)ldUTC.DayOfWeek; //'星期幾: 0星期天, 1星期一, 2星期二, 3星期三, 4星期四, 5星期五, 6星期六       

                            // On the configured weekday, the special open and close times replace
                            // the normal ones.
                            if (m_bNewFormatOCT && nthDay_OfWeek == m_iNewFormatOCT)    //'有自訂 且是指定日
                            {
                                nOT = m_iOpenTimeSpe.First();    //'open time                       
                                nCT = m_iCloseTimeSpe.First();
                            }

                            // An open time equal to the close time disables the filter.
                            if (nOT != nCT)
                            {
                                // These are HHmmss values compared with the bar's utcTime. For a
                                // same-day session, for example 010000 to 053000, bars before the
                                // open or after the close are dropped. For an overnight session,
                                // for example 220000 to 050000, 230000 and 030000 are kept while
                                // 120000 is dropped.
                                if ((nOT < nCT && (cloneone.utcTime < nOT || cloneone.utcTime > nCT)) ||
                                    (nOT > nCT && (cloneone.utcTime < nOT || cloneone.utcTime >= 240000) && (cloneone.utcTime < 0 || cloneone.utcTime > nCT)))
                                    continue;      //'交易時間過濾('不是在交易範圍內，就不列入資料計算，continue)
                            }
                        }
                    }
                    xList.Add(cloneone);
                }
            }
            else
            {
                int minute_interval = m_minute_interval;
                if (minute_interval < 2) return;
                // The first bar is added as a clone without the bucket alignment below, and later
                // bars with the same Date and Time merge into it.
                KData mt_data = oriList.First();
                KData canclestick = mt_data.Clone();
                xList.Add(canclestick);
                DateTime mTime = UtcToLocal(canclestick.utcDate, canclestick.utcTime);
                DateTime mTT = System.DateTime.UtcNow;
                // m_iOpenTime is locked for the whole loop, so the session filter reads a stable
                // first entry.
                lock (this.m_iOpenTime)
                {
                    for (int i = 1; i < oriList.Count; i++)
                    {
                        mt_data = oriList[i];
                        canclestick = mt_data.Clone();

                        if (isTWF_MinK_Mode)
                        {
                            if (isTWFSymbol() && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                            {
                                int nOT = m_iOpenTime.First();    //'open time                   
                                int nCT = m_iCloseTime.First();
                                DateTime ldUTC = UtcToLocal(canclestick.utcDate, canclestick.utcTime);
                                int nthDay_OfWeek = (int)ldUTC.DayOfWeek; //'星期幾: 0星期天, 1星期一, 2星期二, 3星期三, 4星期四, 5星期五, 6星期六       

                                if (m_bNewFormatOCT && nthDay_OfWeek == m_iNewFormatOCT)    //'有自訂 且是指定日
                                {
                                    nOT = m_iOpenTimeSpe.First();    //'open time                       
                                    nCT = m_iCloseTimeSpe.First();
                                }

                                if (nOT != nCT)
                                {
                                    if ((nOT < nCT && (canclestick.utcTime < nOT || canclestick.utcTime > nCT)) ||
                                        (nOT > nCT && (canclestick.utcTime < nOT || canclestick.utcTime >= 240000) && (canclestick.utcTime < 0 || canclestick.utcTime > nCT)))
                                        continue;      //'交易時間過濾('不是在交易範圍內，就不列入資料計算，continue)
                                }
                            }
                        }

                        mTime = UtcToLocal(canclestick.utcDate, canclestick.utcTime);   //'20141121增加: 單日指標區頻端後，分5, 分10的週盤時間解讀在台灣時間09:05會顯示21:05(第一筆)

                        // A bar stamped exactly at its own close time keeps that time and
                        // Date/Time fields and is not moved to a bucket end.
                        if (canclestick.utcTime != canclestick.iCloseTime)  //'including US-Market which is a little weird(ex:100000 & 050000)
                        {
                            // Times become minutes since the session open. For example, open
                            // 013000 is 90; a bar at 014700 is 107, so curTime is 17. With a
                            // 5-minute interval, 17 % 5 = 2 and mTime moves forward 3 minutes to
                            // the end of its bucket.
                            int startTime = (canclestick.iOpenTime / 10000 * 60) + (canclestick.iOpenTime / 100 % 100);//'交易開始時 小時*60 + 分鐘
                            int curTime = ((canclestick.utcTime / 10000) * 60) + ((canclestick.utcTime / 100) % 100) - startTime; //'目前開始過了幾分鐘 的時間差
                            // A negative difference wraps by one day. For example, open 220000
                            // (1320) and bar 003000 (30) give -1290 + 1440 = 150 minutes.
                            if (curTime < 0)
                                curTime += 1440;   //'我們的到價美東某些商品的開盤到隔天收盤會出現，收盤時間解讀會小於開盤時間，若一但出現小於開盤時間 即加1day = 1440minutes
                            int plus;
                            if ((curTime % minute_interval) != 0)
                            {
                                plus = curTime % minute_interval;    //整數小於0或大於0判斷
                                mTime = mTime.AddMinutes(minute_interval - plus);
                            }
                            // The aligned local time is converted back to UTC and stored as
                            // year*10000 + month*100 + day and hour*10000 + minute*100 + second.
                            mTT = mTime.ToUniversalTime();
                            canclestick.utcDate = (mTT.Year * 10000) + (mTT.Month * 100) + mTT.Day;   //We need, 兩個UtcDate時間去判斷是為了比對不同商品在不同分K秒時，因為有些商品秒數不固定
                            canclestick.utcTime = (mTT.Hour * 10000) + (mTT.Minute * 100) + mTT.Second;

                            // The session bounds are built in local time from the bar's UTC date.
                            // If the close is not after the open, the close is moved to the next
                            // day.
                            DateTime mintMin = UtcToLocal(canclestick.utcDate, canclestick.iOpenTime);
                            int nCT = canclestick.iCloseTime;
                            if (nCT >= 240000)
                                nCT -= 240000;  //Ex:1400=1400, 240000=0

                            DateTime mintMax = UtcToLocal(canclestick.utcDate, nCT);
                            if (mintMin >= mintMax)
                                mintMax = mintMax.AddDays(1);

                            // For a same-day session only, a bucket end past the close is clamped
                            // to the close, so a last partial bucket ends at the close. For
                            // example, close 05:45 with a 60-minute bucket ending 06:30 becomes
                            // 05:45.
                            if (canclestick.iOpenTime < canclestick.iCloseTime && mTime > mintMax)
                            {
                                mTime = mintMax;
                                mTT = mTime.ToUniversalTime();
                                canclestick.utcDate = (mTT.Year * 10000) + (mTT.Month * 100) + mTT.Day;   //We need, 兩個UtcDate時間去判斷是為了比對不同商品在不同分K秒時，因為有些商品秒數不固定
                                canclestick.utcTime = (mTT.Hour * 10000) + (mTT.Minute * 100) + mTT.Second;
                            }

                            // Date and Time come from the local aligned time; the Time string is
                            // HH:mm, and these two are the keys for merging below and for pairing
                            // in CombineData.
                            canclestick.Date = (mTime.Year * 10000) + (mTime.Month * 100) + mTime.Day;
                            canclestick.Time = string.Format("{0:00}:{1:00}", mTime.Hour, mTime.Minute);
                        }
                        #region For Issue-35758: 201605撤TW台子圖分K範例:開始時間為260700，分K範例:開始時間為350100, 範圍都過小導致不足訂分與開始時間相關，作調整為上線前未改所致

                        //20151221討論出正確做法，以台子台開時間0900 - 月指標 20151101到目前所有的開始時間都為900, 但是為何顯示遷動到1530過後，就被更正為
                        //相對以交易開始時間回推。
                        if (xList.Count < 1)
                        {
                            xList.Add(canclestick);
                        }
                        else
                        {
                            // A bar whose Date and Time match the last output bar is folded into a
                            // clone of it. High takes the max, Low the min and Volume the sum;
                            // Close, the UTC stamp, UnchVolume and every Greek come from the newer
                            // bar, and Open stays from the first.
                            if (canclestick.Date == xList.Last().Date && canclestick.Time == xList.Last().Time)
                            {
                                mt_data = xList.Last();
                                KData cc = mt_data.Clone();
                                cc.utcDate = canclestick.utcDate;
                                cc.utcTime = canclestick.utcTime;
                                if (canclestick.High > cc.High) cc.High = canclestick.High;
                                if (canclestick.Low < cc.Low) cc.Low = canclestick.Low;
                                cc.Close = canclestick.Close;
                                cc.Volume += canclestick.Volume;
                                cc.UnchVolume = canclestick.UnchVolume;
                                cc.ImpVol = canclestick.ImpVol;
                                cc.VIX = canclestick.VIX;
                                cc.Delta = canclestick.Delta;
                                cc.Gamma = canclestick.Gamma;
                                cc.Vega = canclestick.Vega;
                                cc.Theta = canclestick.Theta;
                                cc.Rho = canclestick.Rho;
                                cc.CallOI = canclestick.CallOI;
                                cc.CallVol = canclestick.CallVol;
                                cc.PutOI = canclestick.PutOI;
                                cc.PutVol = canclestick.PutVol;
                                cc.VIX1 = canclestick.VIX1;
                                cc.VIX2 = canclestick.VIX2;
                                xList[xList.Count - 1] = cc;
                            }
                            else
                            {
                                // A different Date or Time starts a new bucket; bars skipped by
                                // the session filter never reach this point.
                                xList.Add(canclestick);
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Stores the formula and, when stick is non-empty, sets both decimal settings to it. Data
        /// is rebuilt only when m_symbol2 is not exactly the empty string.
        /// </summary>
        public void TC_setOprate(String Formula, string stick)
        {
            // The formula text is logged before it is applied.
            SystemLogger(LogStatus.Info, this, new string[] { "TC_setOprate:" + Formula });
            this.Formula = Formula;
            if (!string.IsNullOrEmpty(stick))
            {
                this.s_decimal = stick;
                this.sRealDecimal = stick;
            }
            if (m_symbol2 != "")
                ResetData();
        }

        #region ResetData
        /// <summary>
        /// Full rebuild: regroup each symbol's raw bars, merge them into KDataList, then refresh
        /// the view and indicators. Two PerformanceTimer messages bracket the work, so their gap
        /// measures the whole rebuild.
        /// </summary>
        public void ResetData()
        {
            I4Framework.Func.SendMessage(this, MessageType.PerformanceTimer, M_StartQueryKData, M_GroupName);

            // m_type 4 selects minute bars; any other value goes to setDaysData, where only 0 to 3
            // produce output.
            if (m_type == 4)   //依分鐘
            {
                setMinsData(this.OriDataList, this.XDataList, 1);
                if (m_symbol2 != "")
                    setMinsData(this.OriDataList2, this.XDataList2, 2);
            }
            else    //依週月年
            {
                bool bUpdateCLOSE = false;       //目前沒作用
                bool bUpdatePRICEFORMAT = false; //目前沒作用

                setDaysData(this.OriDataList, this.XDataList);
                // The latest quote is applied only after one has arrived, shown by a utcDate above
                // 0.
                if (this.m_LastQuote1.utcDate > 0)
                    setNowData(m_symbol, this.m_LastQuote1, this.OriDataList, this.XDataList, this.todayDataList, ref bUpdateCLOSE, ref bUpdatePRICEFORMAT);

                if (m_symbol2 != "")
                {
                    setDaysData(this.OriDataList2, this.XDataList2);
                    if (this.m_LastQuote2.utcDate > 0)
                        setNowData(m_symbol2, this.m_LastQuote2, this.OriDataList2, this.XDataList2, this.todayDataList2, ref bUpdateCLOSE, ref bUpdatePRICEFORMAT);
                }

            }

            //'合併資料  
            CombineData();

            // In dock mode while not visible, the data is still rebuilt, but view range,
            // indicators and drawing are skipped until later.
            bool bSetTechData = true;
            if (m_bDockMode == true && m_bDockModeVisible == false)
            {
                //此狀態下  SetViewIndex, GetViewMaxMin, SetTechData都不做
                bSetTechData = false;
            }

            if (bSetTechData == true)
            {
                // These steps read the freshly combined KDataList, so this block must stay after
                // CombineData.
                this.SetViewIndex();
                this.GetViewMaxMin();
                this.SendListCount();
                this.SetTechData(true);
                this.DrawTechs(true, true);
            }


            // The end marker is sent even when the view refresh was skipped.
            I4Framework.Func.SendMessage(this, MessageType.PerformanceTimer, M_EndQueryKData, M_GroupName);

        }

        #endregion

        #region CombineData
        /// <summary>
        /// Fills KDataList from XDataList and, when a second symbol is set, XDataList2. It then
        /// builds timeScaleMonthList, the bar indexes where axis labels go, and refreshes the
        /// real-time row. If any of the three lists is null, nothing is rebuilt, but the mutex is
        /// still released.
        /// </summary>
        private void CombineData()
        {
            // WaitOne blocks until the m_quoteData mutex is free; the matching ReleaseMutex is at
            // the end of the method and, for a Mutex, must run on this same thread.
            m_quoteData.WaitOne();
            #region
            if (this.KDataList != null)
            {
                if (this.XDataList != null)
                {
                    if (this.XDataList2 != null)
                    {
                        lock (this.KDataList)
                        {
                            this.KDataList.Clear();
                            SystemLogger(LogStatus.Info, this, new string[] { "CombineData:" + XDataList.Count.ToString() + "," + XDataList2.Count.ToString() });
                            // With one symbol, KDataList becomes a List copy of XDataList.
                            if (this.m_symbol2 == "")
                            {
                                KDataList = this.XDataList.ToList();
                            }
                            else
                            {
                                // With two symbols and an empty XDataList, KDataList stays empty.
                                if (this.XDataList.Count > 0)
                                {
                                    int myJ = 0;
                                    // Minute bars are paired with a two-pointer walk. For each
                                    // first-symbol bar, myJ skips second-symbol bars that are
                                    // earlier by Date then time. An exact Date and Time match is
                                    // combined. If the second symbol's bar is later, the first bar
                                    // is dropped. Once the second list is used up, its last bar is
                                    // paired with the rest. For example, times 0905, 0910, 0915
                                    // against 0905, 0915 give pairs for 0905 and 0915, and 0910 is
                                    // dropped.
                                    if (this.m_type == 4)
                                    {
                                        SystemLogger(LogStatus.Info, this, new string[] { "CombineData 分K:" + XDataList.Count.ToString() + "," + XDataList2.Count.ToString() });
                                        int myI;
                                        for (myI = 0; myI < XDataList.Count; myI++)
                                        {
                                            int myDate = XDataList[myI].Date;
                                            // Removing the colon turns "09:05" into 905, so times
                                            // within a day compare in numeric order.
                                            int myTime = Int32.Parse(XDataList[myI].Time.Replace(":", ""));
                                            while (myJ < XDataList2.Count)
                                            {
                                                int myDate2 = XDataList2[myJ].Date;
                                                int myTime2 = Int32.Parse(XDataList2[myJ].Time.Replace(":", ""));
                                                if (myDate > myDate2 || (myDate == myDate2 && myTime > myTime2))
                                                    myJ += 1;
                                                else
                                                    break;
                                            }
                                            if (myJ < XDataList2.Count)
                                            {
                                                if (XDataList[myI].Date == XDataList2[myJ].Date && XDataList[myI].Time == XDataList2[myJ].Time)
                                                {
                                                    KData xl = this.setMuiltiData(XDataList[myI], XDataList2[myJ]);
                                                    KDataList.Add(xl);
                                                    myJ += 1;
                                                }
                                            }
                                            else
                                            {
                                                if (XDataList2.Count > 0)
                                                {
                                                    KData xl = this.setMuiltiData(XDataList[myI], XDataList2.Last());
                                                    KDataList.Add(xl);
                                                }
                                            }
                                        }
                                    }
                                    else if (this.m_type == 0)
                                    {
                                        SystemLogger(LogStatus.Info, this, new string[] { "CombineData 日K:" + XDataList.Count.ToString() });
                                        int myI;
                                        for (myI = 0; myI < XDataList.Count; myI++)
                                        {
                                            while ((myJ < XDataList2.Count) && (XDataList[myI].utcDate > XDataList2[myJ].utcDate))      //to use UtcDate
                                                myJ += 1;
                                            if (myJ < XDataList2.Count)
                                            {
                                                if (XDataList[myI].Date == XDataList2[myJ].Date)
                                                {
                                                    KData xl = this.setMuiltiData(XDataList[myI], XDataList2[myJ]);
                                                    KDataList.Add(xl);
                                                    myJ += 1;
                                                }
                                            }
                                            else
                                            {
                                                // As with minute bars, once the second list is used
                                                // up, each remaining first-symbol bar is paired with
                                                // its last bar.
                                                if (XDataList2.Count > 0)
                                                {
                                                    KData xl = this.setMuiltiData(XDataList[myI], XDataList2.Last());
                                                    KDataList.Add(xl);
                                                }
                                            }
                                        }
                                    }


                                }
                            }


                            //'得到顯示在圖的時標
                            timeScaleMonthList.Clear();
                            // The first bar's full date, year*100 + month and year seed the
                            // comparisons; index 0 is never added as a tick.
                            int curD = 0, curD2 = 0, curD3 = 0;
                            if (this.KDataList.Count > 0)
                            {
                                curD = this.KDataList[0].Date;
                                curD2 = this.KDataList[0].Date / 100;
                                curD3 = curD2 / 100;

                            }
                            // For minute bars, a tick is added at each change of Date. For
                            // intervals up to 10 minutes, one is also added at bars that fall on a
                            // whole hour since the session open. For example, open 084500 and bar
                            // 094500 give 60 minutes, which adds a tick.
                            if (m_type == 4)
                            {
                                for (int i = 1; i < this.KDataList.Count; i++)
                                {
                                    KData xl = this.KDataList[i];
                                    int myD = xl.Date;
                                    if (curD != myD)
                                    {
                                        curD = myD;
                                        this.timeScaleMonthList.Add(i);
                                    }
                                    else if (m_minute_interval <= 10)//20150730 修改，讓國指的10分鐘K也有09:15 09:30 這種粒度
                                    {
                                        int startTime = (xl.iOpenTime / 10000 * 60) + (xl.iOpenTime / 100 % 100);//'交易開始時 小時*60 + 分鐘
                                        int curTime = ((xl.utcTime / 10000) * 60) + ((xl.utcTime / 100) % 100) - startTime; //'目前開始過了幾分鐘 的時間差
                                        if (curTime < 0)
                                            curTime += 1440;   //'我們的到價美東某些商品的開盤到隔天收盤會出現，收盤時間解讀會小於開盤時間，若一但出現小於開盤時間 即加1day = 1440minutes
                                        if (curTime % 60 == 0)
                                            this.timeScaleMonthList.Add(i);
                                    }
                                }
                            }
                            else
                            {
                                // For day-based bars, a tick is added at each change of month.
                                // When the year also changes, the same index is added a second
                                // time, so an index appearing twice marks a year boundary.
                                for (int i = 1; i < this.KDataList.Count; i++)
                                {
                                    int myDate = this.KDataList[i].Date / 100;
                                    if (curD2 != myDate)
                                    {
                                        curD2 = myDate;
                                        this.timeScaleMonthList.Add(i);
                                        int curD4 = this.KDataList[i].Date / 10000;
                                        if (curD3 != curD4)
                                        {
                                            curD3 = curD4;
                                            this.timeScaleMonthList.Add(i);
                                        }
                                    }
                                }
                            }
                            #region

                            // Still inside the lock and mutex. The real-time update itself only
                            // queues a dispatcher call, so the UI work runs after the lock is
                            // released.
                            UpdateRealTimeInfo();

                            #endregion
                        }

                        // Logged whenever the lists were non-null, even if nothing was combined.
                        SystemLogger(LogStatus.Info, this, new string[] { "CombineData:End" });
                    }
                }
            }
            #endregion

            // Releases the mutex taken at the start, letting the next waiter rebuild or read the
            // quote data.
            m_quoteData.ReleaseMutex();
        }
        #endregion

    }
}
