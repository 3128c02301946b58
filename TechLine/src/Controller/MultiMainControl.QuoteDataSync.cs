/*
 * Turns pushed quote updates into chart ticks for the one or two symbols on display, and sends
 * option greeks to ParseOptGreeksData. A tick is read from a stock, future or option quote object
 * into a KData. When one symbol is shown, the today summary row is refreshed on the dispatcher
 * thread. The tick is then checked for missing prices, date and volume, and matched against a
 * trading session window. Next it is stamped with a bar date and minute and passed to setNowData.
 * Per-symbol state is shared across calls: the running volumes m_volume and m_volume2, the last
 * quotes, and the per-date session cache keyed by m_sGmtDate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using static I4Framework.Define;
using System.Collections.Concurrent;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Handles DataType 1 (tick quotes, with SecurityType 1 for stock, 2 for future, 3 for
        /// option) and DataType 6 (option greeks). It returns early for any symbol other than
        /// m_symbol or m_symbol2. A tick that passes every check is merged into the bars through
        /// setNowData, and a redraw is then scheduled through either the multi-data queue or the
        /// draw-last-bar timer.
        /// </summary>
        private void QuoteAPI_OnQuoteDataSyn(int SecurityType, int DataType, object QuoteData, string bstrModifiedFields)
        {
            KData nData;
            // Both flags are set by reference inside setNowData and decide at the end whether a
            // new X bar must be queued for drawing.
            bool isNewXData = false;
            bool isNewXData2 = false;
            string nSymbol = "";
            string mon = "";
            // RefPrice and YClose come from the quote and are used only to work out the UPDOWN
            // column of the today row, where YClose stands in for a missing RefPrice.
            long RefPrice = 0; long YClose = 0;

            // Any DataType other than 1 and 6 falls through to the final return and is ignored.
            switch (DataType)
            {
                case 1:
                    // An exception anywhere in tick handling is caught below and only its stack
                    // trace is logged, so the callback itself does not throw for these types.
                    try
                    {
                        // month stays 0 for stocks and for futures or options whose Month is not
                        // numeric. A positive month later requires a positive cumulative volume
                        // before the tick is accepted.
                        int month = 0;
                        nData = new KData();
                        switch (SecurityType) 
                        {
                            case 1:
                                TCQuoteWrapperAPILib.QuoteDataStock stockQuote = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                // Quotes for symbols that are not charted are dropped before any
                                // state is touched.
                                if (stockQuote.Symbol != m_symbol && stockQuote.Symbol != m_symbol2)
                                {
                                    return;
                                }

                                nSymbol = stockQuote.Symbol;
                                nData.TRADINGDATE = stockQuote.TradeDate;
                                // A positive value at index 101 replaces the quote's TradeDate as
                                // TRADINGDATE. The same pattern is used for futures and options.
                                if (stockQuote.GetValueFromIndex(101) > 0)
                                {
                                    nData.TRADINGDATE = (int)stockQuote.GetValueFromIndex(101);
                                }

                                nData.utcDate = stockQuote.TradeDate;
                                nData.utcTime = stockQuote.FilledTime;
                                // Index 127 and index 128 replace the date and the time together,
                                // and only when index 127 is positive. This keeps utcDate and
                                // utcTime taken from one source.
                                if (stockQuote.GetValueFromIndex(127) > 0)
                                {
                                    nData.utcDate = (int)stockQuote.GetValueFromIndex(127);
                                    nData.utcTime = (int)stockQuote.GetValueFromIndex(128);
                                }
                                nData.Open = stockQuote.OpeningPrice;
                                nData.High = stockQuote.HighPrice;
                                nData.Low = stockQuote.LowPrice;
                                nData.Close = stockQuote.TradingPrice;
                                nData.Volume = stockQuote.TradeQuantity;
                                // todayVolume holds the cumulative volume. Comparing it against
                                // m_volume later decides whether the tick is new, whether a new
                                // day has started, and whether an out-of-session tick is kept.
                                nData.todayVolume = stockQuote.TradeVolume;
                                RefPrice = stockQuote.ReferencePrice;
                                YClose = stockQuote.YClosedPrice;
                                break;
                            case 2:
                                TCQuoteWrapperAPILib.QuoteDataFuture futureQuote = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;  
                                if (futureQuote.Symbol != m_symbol && futureQuote.Symbol != m_symbol2)
                                {
                                    return;
                                }

                                nSymbol = futureQuote.Symbol;
                                nData.TRADINGDATE = futureQuote.TradeDate;
                                if (futureQuote.GetValueFromIndex(101) > 0)
                                {
                                    nData.TRADINGDATE = (int)futureQuote.GetValueFromIndex(101);
                                }

                                nData.utcDate = futureQuote.TradeDate;
                                nData.utcTime = futureQuote.FilledTime;
                                if (futureQuote.GetValueFromIndex(127) > 0)
                                {
                                    nData.utcDate = (int)futureQuote.GetValueFromIndex(127);
                                    nData.utcTime = (int)futureQuote.GetValueFromIndex(128);
                                }
                                nData.Open = futureQuote.OpeningPrice;
                                nData.High = futureQuote.HighPrice;
                                nData.Low = futureQuote.LowPrice;
                                nData.Close = futureQuote.TradingPrice;
                                nData.todayVolume = futureQuote.TradeVolume;                                
                                // TryParse leaves month at 0 when Month is not a number.
                                int.TryParse(futureQuote.Month, out month);
                                // The TA fields are filled only for symbols matched by isTWFSymbol
                                // that have a positive index 101, and only when the chart type is
                                // not KLineTypes.历史TC.
                                if (isTWFSymbol(futureQuote.Symbol) && futureQuote.GetValueFromIndex(101) > 0 && m_type != (int)KLineTypes.历史TC)                                
                                {
                                    nData.TAOPEN = futureQuote.GetValueFromIndex(132);
                                    nData.TAHIGH = futureQuote.GetValueFromIndex(133);
                                    nData.TALOW = futureQuote.GetValueFromIndex(134);
                                    nData.TACLOSE = futureQuote.GetValueFromIndex(135);
                                    nData.TAVOL = futureQuote.GetValueFromIndex(136);
                                    nData.TATRADINGDATE = futureQuote.GetValueFromIndex(137);
                                    nData.TRADINGDATE = (int)futureQuote.GetValueFromIndex(101);
                                    // When the trading date equals the TA trading date, each OHLC
                                    // value that is 0 or long.MinValue is taken from its TA
                                    // counterpart. For example, Open 0 with TAOPEN 10050 gives
                                    // Open 10050, while a High that is already present is kept.
                                    if (nData.TRADINGDATE == nData.TATRADINGDATE) 
                                    {
                                        if (nData.Open == 0 || nData.Open == long.MinValue) { nData.Open = nData.TAOPEN; }
                                        if (nData.High == 0 || nData.High == long.MinValue) { nData.High = nData.TAHIGH; }
                                        if (nData.Low == 0 || nData.Low == long.MinValue) { nData.Low = nData.TALOW; }
                                        if (nData.Close == 0 || nData.Close == long.MinValue) { nData.Close = nData.TACLOSE; }
                                    }
                                }
                                // The raw Month string is kept so the zero-volume path below can
                                // test for "0".
                                mon = futureQuote.Month;
                                nData.Volume = futureQuote.TradeQuantity;
                                // OpenInterest is carried in UnchVolume, so it reaches realData
                                // and setNowData.
                                nData.UnchVolume = futureQuote.OpenInterest;
                                // m_symbolMonth follows the quote only until the K data is ready.
                                // After that it stays fixed.
                                if (!IsKDataReady) { m_symbolMonth = futureQuote.Month; }
                                RefPrice = futureQuote.ReferencePrice;
                                YClose = futureQuote.YClosedPrice;
                                break;
                            case 3://option
                                TCQuoteWrapperAPILib.QuoteDataOption optionQuote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                                if (optionQuote.Symbol != m_symbol && optionQuote.Symbol != m_symbol2)
                                {
                                    return;
                                }
                                
                                // The option branch does the same as the future branch. The only
                                // difference is where month is parsed: once here, before the
                                // symbol fields are read, and again further down.
                                int.TryParse(optionQuote.Month, out month);

                                nSymbol = optionQuote.Symbol;
                                nData.TRADINGDATE = optionQuote.TradeDate;
                                if (optionQuote.GetValueFromIndex(101) > 0)
                                {
                                    nData.TRADINGDATE = (int)optionQuote.GetValueFromIndex(101);
                                }

                                nData.utcDate = optionQuote.TradeDate;
                                nData.utcTime = optionQuote.FilledTime;
                                if (optionQuote.GetValueFromIndex(127) > 0)
                                {
                                    nData.utcDate = (int)optionQuote.GetValueFromIndex(127);
                                    nData.utcTime = (int)optionQuote.GetValueFromIndex(128);
                                }
                                nData.Open = optionQuote.OpeningPrice;
                                nData.High = optionQuote.HighPrice;
                                nData.Low = optionQuote.LowPrice;
                                nData.Close = optionQuote.TradingPrice;
                                nData.todayVolume = optionQuote.TradeVolume;
                                int.TryParse(optionQuote.Month, out month);
                                if (isTWFSymbol(optionQuote.Symbol) && optionQuote.GetValueFromIndex(101) > 0 && m_type != (int)KLineTypes.历史TC)                                
                                {
                                    nData.TAOPEN = optionQuote.GetValueFromIndex(132);
                                    nData.TAHIGH = optionQuote.GetValueFromIndex(133);
                                    nData.TALOW = optionQuote.GetValueFromIndex(134);
                                    nData.TACLOSE = optionQuote.GetValueFromIndex(135);
                                    nData.TAVOL = optionQuote.GetValueFromIndex(136);
                                    nData.TATRADINGDATE = optionQuote.GetValueFromIndex(137);
                                    nData.TRADINGDATE = (int)optionQuote.GetValueFromIndex(101);
                                    if (nData.TRADINGDATE == nData.TATRADINGDATE)
                                    {
                                        if (nData.Open == 0 || nData.Open == long.MinValue) { nData.Open = nData.TAOPEN; }
                                        if (nData.High == 0 || nData.High == long.MinValue) { nData.High = nData.TAHIGH; }
                                        if (nData.Low == 0 || nData.Low == long.MinValue) { nData.Low = nData.TALOW; }
                                        if (nData.Close == 0 || nData.Close == long.MinValue) { nData.Close = nData.TACLOSE; }
                                    }
                                }
                                mon = optionQuote.Month;
                                nData.Volume = optionQuote.TradeQuantity;
                                nData.UnchVolume = optionQuote.OpenInterest;
                                if (!IsKDataReady) { m_symbolMonth = optionQuote.Month; }
                                RefPrice = optionQuote.ReferencePrice;
                                YClose = optionQuote.YClosedPrice;
                                break;
                        }

                        // long.MinValue marks a missing cumulative volume. It is set to 0 here so
                        // that the volume comparisons and the today row work with a real number.
                        if (nData.todayVolume == long.MinValue)
                        {
                            nData.todayVolume = 0;
                        }

                        // The today summary row is written only when a single symbol is shown,
                        // m_symbol2 is blank and Numerator is nonzero. The update is queued on the
                        // control's Dispatcher with BeginInvoke, so it runs later on the UI
                        // thread.
                        if (nSymbol == m_symbol && string.IsNullOrWhiteSpace(m_symbol2) && Numerator != 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // Each missing price (long.MinValue) is shown as an empty
                                    // string. Any other price is converted with
                                    // Util.ConvertToDisplay and then formatted with
                                    // TC_TradeFormat.
                                    todayData_db.Rows[0]["OPEN"] = TC_TradeFormat(nData.Open == long.MinValue ? "" : Util.ConvertToDisplay(nSymbol, nData.Open), "");
                                    todayData_db.Rows[0]["HIGH"] = TC_TradeFormat(nData.High == long.MinValue ? "" : Util.ConvertToDisplay(nSymbol, nData.High), "");
                                    todayData_db.Rows[0]["LOW"] = TC_TradeFormat(nData.Low == long.MinValue ? "" : Util.ConvertToDisplay(nSymbol, nData.Low), "");
                                    todayData_db.Rows[0]["CLOSE"] = TC_TradeFormat(nData.Close == long.MinValue ? "" : Util.ConvertToDisplay(nSymbol, nData.Close), "");
                                    long lo = (nData.todayVolume == long.MinValue ? 0 : nData.todayVolume);
                                    todayData_db.Rows[0]["VOLUME"] = lo;
                                    todayData_db.Rows[0]["QTY"] = (nData.Volume == long.MinValue ? 0 : nData.Volume);
                                    // TIME and DATE both come from the same local time, which
                                    // UtcToLocal derives from the tick's utcDate and utcTime.
                                    DateTime utcdtm = UtcToLocal(nData.utcDate, nData.utcTime);
                                    todayData_db.Rows[0]["TIME"] = String.Format("{0:HH:mm:ss}", utcdtm);
                                    todayData_db.Rows[0]["DATE"] = String.Format("{0:yyyy/MM/dd}", utcdtm);
                                    // UPDOWN is Close minus RefPrice, and YClose is used when
                                    // RefPrice is missing. For example, Close 10250 with RefPrice
                                    // 10100 gives a raw 150 before display conversion. If both
                                    // reference values, or Close, are missing, UPDOWN is 0.
                                    if (RefPrice == long.MinValue) { RefPrice = YClose; }
                                    if (RefPrice == long.MinValue || nData.Close == long.MinValue)
                                    {
                                        todayData_db.Rows[0]["UPDOWN"] = 0;
                                    }
                                    else
                                    {
                                        long updown = nData.Close - RefPrice;
                                        todayData_db.Rows[0]["UPDOWN"] = TC_TradeFormat(Util.ConvertToDisplay(nSymbol, updown), "");
                                    }
                                    TC_RefPrice = RefPrice;
                                    // Each real-time listener gets its own clone of the tick, so
                                    // nothing one listener does affects another.
                                    foreach (RealTimeInterface rt in RTList)
                                    {
                                        rt.TC_RealTimeData(nData.Clone());
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }));
                        }

                        string ddd;
                        // A tick with a non-positive date or a negative time is only logged here.
                        // The checks below decide whether it is dropped.
                        if (nData.utcDate <= 0 || nData.utcTime < 0)
                        {
                            ddd = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", nSymbol, nData.utcDate, nData.utcTime, nData.Open, nData.High, nData.Low, nData.Close, nData.Volume, m_volume);
                            SystemLogger(LogStatus.系統訊息, this, ddd);
                        }
                        // A tick with any missing OHLC value is discarded. By this point the today
                        // row update has already been queued.
                        if (nData.Open == long.MinValue || nData.High == long.MinValue || nData.Low == long.MinValue || nData.Close == long.MinValue)
                        {
                            return;
                        }
                        // A zero date or zero time gives no usable bar time, so the tick is
                        // discarded.
                        if (nData.utcDate == 0 || nData.utcTime == 0)
                        {
                            return;
                        }
                        // For futures and options with a numeric month, a tick without positive
                        // cumulative volume carries no trade and is skipped.
                        if (month > 0 && nData.todayVolume <= 0)
                        {
                            return;
                        }


                        // A cumulative volume below the stored running volume is treated as a new
                        // day. Both the last bar time and the tick time are logged, and the
                        // counter is reset. For example, m_volume 52000 followed by todayVolume
                        // 300 resets m_volume to 0, so the 300 passes the later increase test.
                        if (IsKDataReady && OriDataList.Count > 0 && nData.todayVolume >= 0)
                        {
                            if (nSymbol == m_symbol && nData.todayVolume < m_volume)
                            {
                                SystemLogger(LogStatus.系統訊息, this, "QuoteAPI-diffDay1:" + OriDataList.Last().utcDate.ToString() +
                                    ":" + OriDataList.Last().utcTime.ToString());
                                SystemLogger(LogStatus.系統訊息, this, "QuoteAPI-diffDay2:" + nData.utcDate.ToString() + ":" + nData.utcTime.ToString());
                                m_volume = 0;
                            }
                            else if (nSymbol == m_symbol2 && nData.todayVolume < m_volume2)
                            {
                                SystemLogger(LogStatus.系統訊息, this, "QuoteAPI-diffDay3:" + OriDataList.Last().utcDate.ToString() +
                                    ":" + OriDataList.Last().utcTime.ToString());
                                SystemLogger(LogStatus.系統訊息, this, "QuoteAPI-diffDay4:" + nData.utcDate.ToString() + ":" + nData.utcTime.ToString());
                                m_volume2 = 0;
                            }
                        }

                        // Session matching starts with iopen 0 and iclos 240000. After a match,
                        // iopen and iclos hold the matched window, which is stamped onto the tick.
                        // Without a match, they hold the last pair examined.
                        DateTime localDT = UtcToLocal(nData.utcDate, nData.utcTime);
                        int iopen, iclos;
                        iopen = 0;
                        iclos = 240000;
                        bool ends;
                        ends = false;
                        int nDayOfWeek = (int)localDT.DayOfWeek;
                        string gmtDate = nData.utcDate.ToString();
                        // The list of date-specific session windows is rebuilt only when the utc
                        // date string changes, so later ticks on the same date reuse the cached
                        // lists.
                        if (m_sGmtDate != gmtDate)
                        {
                            m_iOpenTimeSpe2.Clear();
                            m_iCloseTimeSpe2.Clear();
                            m_sGmtDate = gmtDate;

                            if (mapSpecificOCT.ContainsKey(m_sGmtDate))
                            {
                                string[] iOCT = mapSpecificOCT[gmtDate];
                                if (iOCT != null && iOCT.Length > 1)
                                {
                                    // Entries come in HHMM pairs of open and close, each turned
                                    // into HHMMSS with the seconds at zero. For example, "0845"
                                    // becomes 8*10000 + 45*100 = 84500.
                                    for (int iz = 0; iz < iOCT.Length; iz += 2)
                                    {
                                        int iO = int.Parse(iOCT[iz].Substring(0, 2)) * 10000 + int.Parse(iOCT[iz].Substring(2)) * 100;
                                        m_iOpenTimeSpe2.Add(iO);
                                        int iC = int.Parse(iOCT[iz + 1].Substring(0, 2)) * 10000 + int.Parse(iOCT[iz + 1].Substring(2)) * 100;
                                        m_iCloseTimeSpe2.Add(iC);
                                    }
                                }
                            }
                        }

                        // Sessions are taken from the first source that applies: windows for this
                        // specific date, then the new-format lists on the weekday m_iNewFormatOCT,
                        // then the default open/close lists.
                        if (m_iOpenTimeSpe2.Count > 0)
                        {
                            for (int i = 0; i < m_iOpenTimeSpe2.Count && i < m_iCloseTimeSpe2.Count; i++)
                            {
                                iopen = m_iOpenTimeSpe2[i];
                                iclos = m_iCloseTimeSpe2[i];
                                // Equal open and close times match any time of day. An open before
                                // the close matches an inclusive range. An open after the close
                                // wraps past midnight. For example, 150000 to 050000 matches
                                // 230000 and 030000 but not 100000.
                                if (iopen == iclos ||
                                    (iopen < iclos && nData.utcTime >= iopen && nData.utcTime <= iclos) ||
                                    (iopen > iclos && nData.utcTime >= iopen && nData.utcTime < 240000) ||
                                    (iopen > iclos && nData.utcTime >= 0 && nData.utcTime <= iclos))
                                {
                                    ends = true;
                                    break;
                                }
                            }
                        }
                        else if (m_bNewFormatOCT && nDayOfWeek == m_iNewFormatOCT)
                        {
                            for (int i = 0; i < m_iOpenTimeSpe.Count && i < m_iCloseTimeSpe.Count; i++)
                            {
                                iopen = m_iOpenTimeSpe[i];
                                iclos = m_iCloseTimeSpe[i];
                                // A symbol matched by isTWFSymbol in isTWF_MinK_Mode is checked
                                // against the first session only. If that session does not match,
                                // reaching the second one returns and the tick is discarded.
                                if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) { return; }
                                if (iopen == iclos ||
                                    (iopen < iclos && nData.utcTime >= iopen && nData.utcTime <= iclos) ||
                                    (iopen > iclos && nData.utcTime >= iopen && nData.utcTime < 240000) ||
                                    (iopen > iclos && nData.utcTime >= 0 && nData.utcTime <= iclos))
                                {
                                    ends = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < m_iOpenTime.Count && i < m_iCloseTime.Count; i++)
                            {
                                iopen = m_iOpenTime[i];
                                iclos = m_iCloseTime[i];
                                // The same first-session-only rule applies to the default session
                                // lists.
                                if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) { return; }
                                if (iopen == iclos ||
                                    (iopen < iclos && nData.utcTime >= iopen && nData.utcTime <= iclos) ||
                                    (iopen > iclos && nData.utcTime >= iopen && nData.utcTime < 240000) ||
                                    (iopen > iclos && nData.utcTime >= 0 && nData.utcTime <= iclos))
                                {
                                    ends = true;
                                    break;
                                }
                            }
                        }

                        //2016-07-27 實作TW夜盤，添加Specific
                        if (!ends)
                        {
                            // A tick outside every session is kept only if the first symbol's
                            // running volume is positive and has grown. Its time is then moved to
                            // the last examined close time, so the extra volume lands on the
                            // closing bar. Any other out-of-session tick is dropped.
                            if (m_volume > 0 && nData.todayVolume > m_volume)
                            {
                                nData.utcTime = iclos;
                                localDT = UtcToLocal(nData.utcDate, nData.utcTime);
                            }
                            else
                            {
                                return;
                            }
                        }
                        // A nonzero second rounds up to the next minute, so each bar is labeled by
                        // its ending minute. For example, 09:01:15 becomes 09:02, while 09:02:00
                        // stays 09:02.
                        if (localDT.Second != 0)
                        {
                            localDT = localDT.AddMinutes(1);
                        }
                        // Date is yyyymmdd built as year*10000 + month*100 + day. For chart types
                        // other than KLineTypes.历史TC, TRADINGDATE replaces it, so night-session
                        // ticks fall under their trading day.
                        nData.Date = localDT.Year * 10000 + localDT.Month * 100 + localDT.Day;
                        nData.Time = String.Format("{0:HH:mm}", localDT);
                        if (m_type != (int)KLineTypes.历史TC)
                        {
                            nData.Date = nData.TRADINGDATE;
                        }
                        // The matched session bounds travel with the tick for use in setNowData.
                        nData.iOpenTime = iopen;
                        nData.iCloseTime = iclos;

                        // One special case pushes a zero-volume future tick without any volume
                        // increase. It applies to the charted symbols whose raw Month is "0" and
                        // whose symbol contains "TC.F.", and only when localDT equals
                        // default(DateTime). When this path runs, it sets zeroVolumeHandled so the
                        // general path below is skipped.
                        bool zeroVolumeHandled = false;
                        if (nData.todayVolume == 0)
                        {
                            if (nSymbol == m_symbol || nSymbol == m_symbol2)
                            {
                                if (SecurityType == 2)
                                {
                                    if (mon == "0")
                                    {
                                        if (nSymbol.IndexOf("TC.F.") >= 0)
                                        {
                                            if (localDT == default(DateTime))
                                            {
                                                // In that case, a tick whose close repeats the close
                                                // of the last X bar brings nothing new and is
                                                // dropped.
                                                if (XDataList.Count > 0 && nData.Close == XDataList.Last().Close)
                                                {
                                                    return;
                                                }

                                                nData.todayVolume = 0;
                                                if (nSymbol == m_symbol)
                                                {
                                                    m_LastQuote1 = nData.Clone();
                                                    // realData mirrors the latest quote only when a
                                                    // single symbol is shown.
                                                    if (string.IsNullOrWhiteSpace(m_symbol2))
                                                    {
                                                        realData.Close = m_LastQuote1.Close;
                                                        realData.Volume = m_LastQuote1.Volume;
                                                        realData.todayVolume = m_LastQuote1.todayVolume;
                                                        realData.UnchVolume = m_LastQuote1.UnchVolume;
                                                    }
                                                    this.setNowData(nSymbol, nData, OriDataList, XDataList, todayDataList, ref isNewXData, ref isNewXData2);
                                                }
                                                else
                                                {
                                                    m_LastQuote2 = nData.Clone();
                                                    this.setNowData(nSymbol, nData, OriDataList2, XDataList2, todayDataList2, ref isNewXData, ref isNewXData2);
                                                }

                                                zeroVolumeHandled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // The general path always refreshes the symbol's last quote. It calls
                        // setNowData only when the cumulative volume is zero or has grown, and
                        // then stores that volume. A repeated tick with the same volume therefore
                        // updates the last quote but leaves the bars alone.
                        if (!zeroVolumeHandled)
                        {
                            if (nSymbol == m_symbol)
                            {
                                m_LastQuote1 = nData.Clone();
                                if (string.IsNullOrWhiteSpace(m_symbol2))
                                {
                                    realData.Close = m_LastQuote1.Close;
                                    realData.Volume = m_LastQuote1.Volume;
                                    realData.todayVolume = m_LastQuote1.todayVolume;
                                    realData.UnchVolume = m_LastQuote1.UnchVolume;
                                }
                                // Updating m_volume before setNowData makes the next tick with the
                                // same cumulative volume fail this test.
                                if (nData.todayVolume == 0 || nData.todayVolume > m_volume)
                                {
                                    m_volume = nData.todayVolume;
                                    this.setNowData(nSymbol, nData, OriDataList, XDataList, todayDataList, ref isNewXData, ref isNewXData2);
                                }
                            }
                            else if (nSymbol == m_symbol2)
                            {
                                m_LastQuote2 = nData.Clone();
                                // The second symbol keeps its own running volume in m_volume2 and
                                // its own data lists, separate from the first symbol.
                                if (nData.todayVolume == 0 || nData.todayVolume > m_volume2)
                                {
                                    m_volume2 = nData.todayVolume;
                                    this.setNowData(nSymbol, nData, OriDataList2, XDataList2, todayDataList2, ref isNewXData, ref isNewXData2);
                                }
                            }
                        }

                        // When setNowData reports a new X bar for either symbol, a clone of the
                        // last XDataList bar is queued, and the update timer is started if it is
                        // idle. The clone keeps later edits to the live bar out of the queued
                        // copy.
                        if (isNewXData || isNewXData2)
                        {
                            KData last = XDataList.Last();
                            KData temp = last.Clone();

                            m_queueUpdateMultiData.Enqueue(temp);
                            if (!m_timerUpdateMultiData.IsEnabled)
                            {
                                m_timerUpdateMultiData.Start();
                            }
                        }
                        else if (TC_TotalBarCount > TC_ViewBarIndex && TC_TotalBarCount <= TC_ViewBarIndex + TC_ViewBarCount)
                        {
                            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                            if (m_nDrawLastBar < 1) 
                            {
                                m_nDrawLastBar = 1;
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        // Only the stack trace is written, under LogStatus.錯誤訊息. The exception
                        // message is not logged.
                        SystemLogger(LogStatus.錯誤訊息, this, er.StackTrace);
                    }                      
                    break;

                case 6: //option greeks QuoteData=qdOptionGreeks
                    // Greeks updates have no symbol filter here. The quote object is cast and
                    // handed on whole to ParseOptGreeksData.
                    TCQuoteWrapperAPILib.qdOptionGreeks og = ((TCQuoteWrapperAPILib.qdOptionGreeks)QuoteData);
                    ParseOptGreeksData(og);
                break;
            }
            return;
        }
    }
}
