/*
 * Reads the bars of a TechanicalAnalysis feed into KData rows, then merges their option figures
 * into two existing bar lists by matching local timestamps. getItemData does the reading. It takes
 * session hours from mapSpecificOCT for the bar's date, or else from the shared
 * m_iOpenTime/m_iCloseTime and m_iOpenTimeSpe/m_iCloseTimeSpe lists, to label daily bars and to
 * drop minute bars outside a session. It also keeps a running per-date volume and reads the option
 * values when m_strGreeksMultiplier is set. setMKGreeksData and setDKGreeksData each call
 * getItemData while holding a lock on the feed, then lock both target lists. They walk all three
 * lists from the end and copy into matching rows the fields that greeksQuoteType selects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Ink;
using I4Framework;
using static I4Framework.Define;
using System.Collections.Concurrent;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Merges the feed's option values into the rows of oriList and xList whose local time
        /// equals a feed row's time. It stops early when m_minute_interval is below 1, when the
        /// feed is empty, or when no session hours are loaded. The item parameter is not read.
        /// </summary>
        void setMKGreeksData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            SystemLogger(Define.LogStatus.LOG_ALL, this, "setMKGreeksData 1KGreeks-count:" + Techanical.ItemCount);
            // Runs before any feed item is read, so with an interval of 0 or less nothing is read
            // and neither list changes.
            if (m_minute_interval < 1)
            {
                SystemLogger(Define.LogStatus.LOG_ALL, this, "setMKGreeksData Error minute_interval:" + m_minute_interval + " " + Techanical.Symbol);
                return;
            }
            // An empty feed only produces a log line; both target lists stay as they were.
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(Define.LogStatus.LOG_ALL, this, "setMKGreeksData RecoverNoData " + Techanical.Symbol);
                return;
            }
            // A new list is filled on every call, so getItemData's running volume starts from the
            // feed's first kept bar and not from rows left over from an earlier call.
            List<KData> subList = new List<KData>();
            lock (Techanical)
                getItemData(Techanical, subList);

            // Merging needs at least one converted row and non-empty regular session lists.
            // Otherwise the method returns without touching either list.
            if (subList.Count > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
            {
                if (m_minute_interval < 1)
                {
                    return;
                }
                // oriList is locked before xList. Any other code that holds both locks should take
                // them in the same order, or two threads could each wait for the other.
                lock (oriList)
                lock (xList)
                {
                    // Each cursor starts at its list's last index. Because the cursors only move
                    // downward across all feed rows, every target list is scanned once, which
                    // assumes all three lists are in ascending time order.
                    int iOriMax = subList.Count - 1;
                    int iXMax = oriList.Count - 1;
                    int iCMax = xList.Count - 1;
                    int iOri = iXMax;
                    int iC = iCMax;
                    // Feed rows are visited newest first, matching the direction of the two
                    // cursors.
                    for (int i = iOriMax; i >= 0 && i <= iOriMax; i--)
                    {
                        KData DRow = subList[i];
                        // Both sides are compared after the same UtcToLocal conversion, so a match
                        // means equal date and utcTime values.
                        DateTime DRowTime = UtcToLocal(DRow.utcDate, DRow.utcTime);
                        while (iOri >= 0)
                        {
                            KData ORow = oriList[iOri];
                            DateTime dt_ORow = UtcToLocal(ORow.utcDate, ORow.utcTime);
                            // Trace with feed 09:00, 09:05 and oriList 09:00, 09:05, 09:10. For
                            // 09:05 the cursor passes 09:10 and matches 09:05. For 09:00 it starts
                            // one slot lower and matches at once.
                            if (dt_ORow == DRowTime)
                            {
                                // The clone receives the merged fields and is written back into
                                // the same slot.
                                KData DDataRow = oriList[iOri].Clone();
                                if (greeksQuoteType == 0)
                                {
                                    // A feed value of long.MinValue or 0 counts as missing, so the
                                    // row keeps its own value. Fields getItemData did not read
                                    // keep their KData default, and when that default is one of
                                    // these two values they never overwrite.
                                    DDataRow.ImpVol = DRow.ImpVol == long.MinValue || DRow.ImpVol == 0 ? DDataRow.ImpVol : DRow.ImpVol;
                                    DDataRow.VIX = DRow.VIX == long.MinValue || DRow.VIX == 0 ? DDataRow.VIX : DRow.VIX;
                                    DDataRow.Delta = DRow.Delta == long.MinValue || DRow.Delta == 0 ? DDataRow.Delta : DRow.Delta;
                                    DDataRow.Gamma = DRow.Gamma == long.MinValue || DRow.Gamma == 0 ? DDataRow.Gamma : DRow.Gamma;
                                    DDataRow.Vega = DRow.Vega == long.MinValue || DRow.Vega == 0 ? DDataRow.Vega : DRow.Vega;
                                    DDataRow.Theta = DRow.Theta == long.MinValue || DRow.Theta == 0 ? DDataRow.Theta : DRow.Theta;
                                    DDataRow.Rho = DRow.Rho == long.MinValue || DRow.Rho == 0 ? DDataRow.Rho : DRow.Rho;
                                }
                                else if (greeksQuoteType == 2)
                                {
                                    // Type 2 carries call/put open interest and volume plus VIX1
                                    // and VIX2. Any greeksQuoteType other than 0 or 2 writes the
                                    // clone back with no field changed.
                                    DDataRow.CallOI = DRow.CallOI == long.MinValue || DRow.CallOI == 0 ? DDataRow.CallOI : DRow.CallOI;
                                    DDataRow.CallVol = DRow.CallVol == long.MinValue || DRow.CallVol == 0 ? DDataRow.CallVol : DRow.CallVol;
                                    DDataRow.PutOI = DRow.PutOI == long.MinValue || DRow.PutOI == 0 ? DDataRow.PutOI : DRow.PutOI;
                                    DDataRow.PutVol = DRow.PutVol == long.MinValue || DRow.PutVol == 0 ? DDataRow.PutVol : DRow.PutVol;
                                    DDataRow.VIX1 = DRow.VIX1 == long.MinValue || DRow.VIX1 == 0 ? DDataRow.VIX1 : DRow.VIX1;
                                    DDataRow.VIX2 = DRow.VIX2 == long.MinValue || DRow.VIX2 == 0 ? DDataRow.VIX2 : DRow.VIX2;
                                }
                                // The cursor moves past the matched row, so one list row is never
                                // matched twice.
                                oriList[iOri] = DDataRow;
                                iOri--;
                                break;
                            }
                            else if (dt_ORow < DRowTime)
                            {
                                // The list row is older than the feed row, so this feed row has no
                                // match. The cursor stays put because the row may match an older
                                // feed row on a later pass.
                                break;
                            }
                            // The list row is newer than the feed row and cannot match any
                            // remaining feed row, so it is skipped for good.
                            iOri--;
                        }
                        // Repeats the same matching against xList, with its own cursor iC.
                        while (iC >= 0)
                        {
                            KData xRow = xList[iC];
                            DateTime dt_xRow = UtcToLocal(xRow.utcDate, xRow.utcTime);
                            if (dt_xRow == DRowTime)
                            {
                                // xList rows receive the same merged fields as oriList, so both
                                // lists show the same values at a given time.
                                KData CRow = xList[iC].Clone();
                                if (greeksQuoteType == 0)
                                {
                                    CRow.ImpVol = DRow.ImpVol == long.MinValue || DRow.ImpVol == 0 ? CRow.ImpVol : DRow.ImpVol;
                                    CRow.VIX = DRow.VIX == long.MinValue || DRow.VIX == 0 ? CRow.VIX : DRow.VIX;
                                    CRow.Delta = DRow.Delta == long.MinValue || DRow.Delta == 0 ? CRow.Delta : DRow.Delta;
                                    CRow.Gamma = DRow.Gamma == long.MinValue || DRow.Gamma == 0 ? CRow.Gamma : DRow.Gamma;
                                    CRow.Vega = DRow.Vega == long.MinValue || DRow.Vega == 0 ? CRow.Vega : DRow.Vega;
                                    CRow.Theta = DRow.Theta == long.MinValue || DRow.Theta == 0 ? CRow.Theta : DRow.Theta;
                                    CRow.Rho = DRow.Rho == long.MinValue || DRow.Rho == 0 ? CRow.Rho : DRow.Rho;
                                }
                                else if (greeksQuoteType == 2)
                                {
                                    CRow.CallOI = DRow.CallOI == long.MinValue || DRow.CallOI == 0 ? CRow.CallOI : DRow.CallOI;
                                    CRow.CallVol = DRow.CallVol == long.MinValue || DRow.CallVol == 0 ? CRow.CallVol : DRow.CallVol;
                                    CRow.PutOI = DRow.PutOI == long.MinValue || DRow.PutOI == 0 ? CRow.PutOI : DRow.PutOI;
                                    CRow.PutVol = DRow.PutVol == long.MinValue || DRow.PutVol == 0 ? CRow.PutVol : DRow.PutVol;
                                    CRow.VIX1 = DRow.VIX1 == long.MinValue || DRow.VIX1 == 0 ? CRow.VIX1 : DRow.VIX1;
                                    CRow.VIX2 = DRow.VIX2 == long.MinValue || DRow.VIX2 == 0 ? CRow.VIX2 : DRow.VIX2;
                                }
                                xList[iC] = CRow;
                                iC--;
                                break;
                            }
                            else if (dt_xRow > DRowTime)
                            {
                                // This xList row is newer than every remaining feed row, so it is
                                // skipped permanently.
                                iC--;
                                continue;
                            }
                            // This xList row is older than the feed row. The loop stops without
                            // moving iC, so the next feed row starts at the same xList row.
                            break;
                        }
                    }
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// Follows the same steps as setMKGreeksData but without the m_minute_interval check, so it
        /// runs whatever the interval is. The item parameter is not read here either.
        /// </summary>
        void setDKGreeksData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            SystemLogger(Define.LogStatus.LOG_ALL, this, "setDKGreeksData 1DKGreeks-count:" + Techanical.ItemCount);
            // With no feed items, neither target list is touched.
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(Define.LogStatus.LOG_ALL, this, "setMKGreeksData RecoverNoData " + Techanical.Symbol);
                return;
            }

            List<KData> subList = new List<KData>();
            // The feed stays locked while all its items are read. Other code that locks the same
            // object cannot interleave with the read.
            lock (Techanical)
                getItemData(Techanical, subList);

            // Also needs loaded regular session hours, even though getItemData only filters
            // sessions for minute bars.
            if (subList.Count > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
            {
                lock (oriList)
                lock (xList)
                {
                    int iOriMax = subList.Count - 1;
                    int iXMax = oriList.Count - 1;
                    int iCMax = xList.Count - 1;
                    int iOri = iXMax;
                    int iC = iCMax;
                    // The backward walk works as in setMKGreeksData: a match advances the cursor,
                    // newer list rows are skipped, and an older list row ends the search for this
                    // feed row.
                    for (int i = iOriMax; i >= 0 && i <= iOriMax; i--)
                    {
                        KData DRow = subList[i];
                        DateTime DRowTime = UtcToLocal(DRow.utcDate, DRow.utcTime);
                        while (iOri >= 0)
                        {
                            KData ORow = oriList[iOri];
                            DateTime dt_ORow = UtcToLocal(ORow.utcDate, ORow.utcTime);
                            if (dt_ORow == DRowTime)
                            {
                                KData DDataRow = oriList[iOri].Clone();
                                if (greeksQuoteType == 0)
                                {
                                    DDataRow.ImpVol = DRow.ImpVol == long.MinValue || DRow.ImpVol == 0 ? DDataRow.ImpVol : DRow.ImpVol;
                                    DDataRow.VIX = DRow.VIX == long.MinValue || DRow.VIX == 0 ? DDataRow.VIX : DRow.VIX;
                                    DDataRow.Delta = DRow.Delta == long.MinValue || DRow.Delta == 0 ? DDataRow.Delta : DRow.Delta;
                                    DDataRow.Gamma = DRow.Gamma == long.MinValue || DRow.Gamma == 0 ? DDataRow.Gamma : DRow.Gamma;
                                    DDataRow.Vega = DRow.Vega == long.MinValue || DRow.Vega == 0 ? DDataRow.Vega : DRow.Vega;
                                    DDataRow.Theta = DRow.Theta == long.MinValue || DRow.Theta == 0 ? DDataRow.Theta : DRow.Theta;
                                    DDataRow.Rho = DRow.Rho == long.MinValue || DRow.Rho == 0 ? DDataRow.Rho : DRow.Rho;
                                }
                                else if (greeksQuoteType == 2)
                                {
                                    DDataRow.CallOI = DRow.CallOI == long.MinValue || DRow.CallOI == 0 ? DDataRow.CallOI : DRow.CallOI;
                                    DDataRow.CallVol = DRow.CallVol == long.MinValue || DRow.CallVol == 0 ? DDataRow.CallVol : DRow.CallVol;
                                    DDataRow.PutOI = DRow.PutOI == long.MinValue || DRow.PutOI == 0 ? DDataRow.PutOI : DRow.PutOI;
                                    DDataRow.PutVol = DRow.PutVol == long.MinValue || DRow.PutVol == 0 ? DDataRow.PutVol : DRow.PutVol;
                                    DDataRow.VIX1 = DRow.VIX1 == long.MinValue || DRow.VIX1 == 0 ? DDataRow.VIX1 : DRow.VIX1;
                                    DDataRow.VIX2 = DRow.VIX2 == long.MinValue || DRow.VIX2 == 0 ? DDataRow.VIX2 : DRow.VIX2;
                                }
                                oriList[iOri] = DDataRow;
                                iOri--;
                                break;
                            }
                            else if (dt_ORow < DRowTime)
                            {
                                break;
                            }
                            iOri--;
                        }
                        while (iC >= 0)
                        {
                            KData xRow = xList[iC];
                            DateTime dt_xRow = UtcToLocal(xRow.utcDate, xRow.utcTime);
                            // Each feed row updates at most one xList row, the first equal time
                            // found while moving backward.
                            if (dt_xRow == DRowTime)
                            {
                                KData CRow = xList[iC].Clone();
                                if (greeksQuoteType == 0)
                                {
                                    CRow.ImpVol = DRow.ImpVol == long.MinValue || DRow.ImpVol == 0 ? CRow.ImpVol : DRow.ImpVol;
                                    CRow.VIX = DRow.VIX == long.MinValue || DRow.VIX == 0 ? CRow.VIX : DRow.VIX;
                                    CRow.Delta = DRow.Delta == long.MinValue || DRow.Delta == 0 ? CRow.Delta : DRow.Delta;
                                    CRow.Gamma = DRow.Gamma == long.MinValue || DRow.Gamma == 0 ? CRow.Gamma : DRow.Gamma;
                                    CRow.Vega = DRow.Vega == long.MinValue || DRow.Vega == 0 ? CRow.Vega : DRow.Vega;
                                    CRow.Theta = DRow.Theta == long.MinValue || DRow.Theta == 0 ? CRow.Theta : DRow.Theta;
                                    CRow.Rho = DRow.Rho == long.MinValue || DRow.Rho == 0 ? CRow.Rho : DRow.Rho;
                                }
                                else if (greeksQuoteType == 2)
                                {
                                    CRow.CallOI = DRow.CallOI == long.MinValue || DRow.CallOI == 0 ? CRow.CallOI : DRow.CallOI;
                                    CRow.CallVol = DRow.CallVol == long.MinValue || DRow.CallVol == 0 ? CRow.CallVol : DRow.CallVol;
                                    CRow.PutOI = DRow.PutOI == long.MinValue || DRow.PutOI == 0 ? CRow.PutOI : DRow.PutOI;
                                    CRow.PutVol = DRow.PutVol == long.MinValue || DRow.PutVol == 0 ? CRow.PutVol : DRow.PutVol;
                                    CRow.VIX1 = DRow.VIX1 == long.MinValue || DRow.VIX1 == 0 ? CRow.VIX1 : DRow.VIX1;
                                    CRow.VIX2 = DRow.VIX2 == long.MinValue || DRow.VIX2 == 0 ? CRow.VIX2 : DRow.VIX2;
                                }
                                xList[iC] = CRow;
                                iC--;
                                break;
                            }
                            else if (dt_xRow > DRowTime)
                            {
                                iC--;
                                continue;
                            }
                            break;
                        }
                    }
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Appends one KData per accepted feed item to oriList. In minute mode, bars outside every
        /// session window are skipped. Any exception outside GetItem ends the read, and the rows
        /// added so far stay in oriList.
        /// </summary>
        private void getItemData(TCQuoteWrapperAPILib.TechanicalAnalysis Techanical, List<KData> oriList)
        {
            int nItemIndex = 0;
            try
            {
                object debugMode = I4Framework.Func.GetAppCommonProperty("DebugLogTCore", "");

                long nTodayVolume = 0;
                
                string tmpStr = "";
                List<int> tmpOpenTime = new List<int>();
                List<int> tmpCloseTime = new List<int>();
                // The item count is taken once here. If the feed's count changes during the read,
                // the loop stops with a partial list instead of reading against a moving range.
                int itmpCount = Techanical.ItemCount;

                while (nItemIndex < Techanical.ItemCount)
                {
                    TechanicalAnalysisItem Titem = Common.GetTechanicalAnalysisItem();
                  
                    if (itmpCount != Techanical.ItemCount)
                    {
                        SystemLogger(Define.LogStatus.LOG_ALL, this, "itemCount different, techCount = " + itmpCount + ", Techanical.ItemCount = " + Techanical.ItemCount);
                        break;
                    }
                    if (nItemIndex >= Techanical.ItemCount)
                    {
                        SystemLogger(Define.LogStatus.LOG_ALL, this, "itemCount Error, iStart = " + nItemIndex + ", Techanical.ItemCount = " + Techanical.ItemCount);
                        break;
                    }
                    try
                    {
                        // If one item cannot be fetched, only that index is skipped; the read
                        // continues with the next one.
                        Techanical.GetItem(nItemIndex, Titem);
                    }
                    catch (Exception)
                    {
                        SystemLogger(Define.LogStatus.LOG_ERROR, this, "iStart = " + nItemIndex + ", Techanical.ItemCount = " + Techanical.ItemCount + ", techCount = " + itmpCount);
                        nItemIndex += 1;
                        continue;
                    }

                    if (Titem != null)
                    {
                        DateTime time = DateTime.UtcNow;
                        KData D;
                        D = new KData();
                        D.utcDate = Titem.Date;
                        // Rows are compared by the text of their integer date. The session lists
                        // for a date are rebuilt only when that text changes, so consecutive bars
                        // of one date share one lookup.
                        string tmpStrDate = Titem.Date.ToString(); /*20150324 : 以 utcDate 比較*/
                        D.TRADINGDATE = D.utcDate;
                        if (tmpStrDate != tmpStr)
                        {
                            // Clearing first means a date with no mapSpecificOCT entry falls back
                            // to the regular sessions instead of keeping the previous date's
                            // hours.
                            tmpOpenTime.Clear();
                            tmpCloseTime.Clear();
                            tmpStr = tmpStrDate;
                            if (mapSpecificOCT.ContainsKey(tmpStrDate))
                            {
                                string[] value = mapSpecificOCT[tmpStrDate];
                                if (value != null && value.Length > 1)
                                {
                                    // The entry is read as open/close pairs of HHMM strings.
                                    for (int j = 0; j < value.Length; j += 2)
                                    {
                                        // Each value becomes HHMMSS: "0845" gives 8*10000 + 45*100
                                        // = 84500, and "1345" gives 134500. A parse error goes to
                                        // the outer catch and ends the read.
                                        int OpenTime = (int.Parse(value[j].Substring(0, 2)) * 10000) + (int.Parse(value[j].Substring(2)) * 100);
                                        tmpOpenTime.Add(OpenTime);

                                        int CloseTime = (int.Parse(value[j+1].Substring(0, 2)) * 10000) + (int.Parse(value[j+1].Substring(2)) * 100);
                                        tmpCloseTime.Add(CloseTime);
                                    }
                                }
                            }
                        }
                        // Non-minute bars are not filtered. Their label time comes from a session
                        // open time on that date, not from the feed item's time.
                        if (m_type != (int)TypePeriod.Minute)
                        {
                            
                            int utcTime = D.utcTime;
                            DateTime tmpOpenTimeDateTime = UtcToLocal(D.utcDate, D.utcTime);
                            int idayOfWeek = (int)tmpOpenTimeDateTime.DayOfWeek;
                            if (tmpOpenTime.Count > 0)
                            {
                                // Priority order: the special-date open first, then the
                                // weekday-specific open when the new format is on and the weekday
                                // matches, then the first regular open. If none applies, the row's
                                // unset utcTime is used.
                                utcTime = tmpOpenTime.First();
                            }
                            else
                            {
                                if (m_bNewFormatOCT && idayOfWeek == m_iNewFormatOCT)
                                {
                                    utcTime = m_iOpenTimeSpe.First();
                                }
                                else if (m_iOpenTime.Count > 0)
                                    utcTime = m_iOpenTime.First();
                            }
                            time = UtcToLocal(D.utcDate, utcTime);
                        }
                        else
                        {
                            // Only minute bars take utcTime from the item. That value drives the
                            // session filter below and the later timestamp matching.
                            D.utcTime = Titem.Time;
                            DateTime dt_utc_time = UtcToLocal(D.utcDate, D.utcTime);

                            int iOpenTime = 0;
                            // The defaults cover a full day, 00:00 to 24:00, and are replaced by
                            // whichever window is tested.
                            int iCloseTime = 240000;
                            bool bIsInTimes = false;
                            DayOfWeek tmpdayOfWeek = dt_utc_time.DayOfWeek;

                            if (tmpOpenTime.Count > 0 && tmpCloseTime.Count > 0)
                            {
                                for (int j = 0; j < tmpOpenTime.Count && j < tmpCloseTime.Count; j++)
                                {
                                    iOpenTime = tmpOpenTime[j];
                                    iCloseTime = tmpCloseTime[j];

                                    // A window contains the bar if open equals close (the whole
                                    // day), or if open < close and the bar falls within both ends.
                                    // If open > close the window crosses midnight: with open
                                    // 150000 and close 050000, 230000 passes the third test and
                                    // 030000 passes the fourth.
                                    if (iOpenTime == iCloseTime ||
                                        (iOpenTime < iCloseTime && D.utcTime >= iOpenTime && D.utcTime <= iCloseTime) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= iOpenTime && D.utcTime < 240000) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= 0 && D.utcTime <= iCloseTime))
                                    {
                                        bIsInTimes = true;
                                        break;
                                    }
                                }
                                // The bar is outside every special-date window, so the regular
                                // windows are tried. They are only tried for bars at or before the
                                // last special close, or at or after the first regular open.
                                if (!bIsInTimes)
                                {
                                    
                                    int tmpOne_Close = tmpCloseTime.Last();
                                    for (int k = 0; k < m_iOpenTime.Count && k < m_iCloseTime.Count; ++k)
                                    {
                                        iOpenTime = m_iOpenTime[k];
                                        iCloseTime = m_iCloseTime[k];

                                        if( (D.utcTime <= tmpOne_Close) ||
                                            (D.utcTime >= m_iOpenTime.First())) 
                                        {
                                            if (iOpenTime == iCloseTime ||
                                            (iOpenTime < iCloseTime && D.utcTime >= iOpenTime && D.utcTime <= iCloseTime) ||
                                            (iOpenTime > iCloseTime && D.utcTime >= iOpenTime && D.utcTime < 240000) ||
                                            (iOpenTime > iCloseTime && D.utcTime >= 0 && D.utcTime <= iCloseTime))
                                            {
                                                bIsInTimes = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (m_bNewFormatOCT && tmpdayOfWeek == (DayOfWeek)m_iNewFormatOCT)
                            {
                                // On the configured weekday, when the new format is on and the
                                // date has no special entry, only the weekday-specific windows are
                                // tested.
                                for (int j = 0; j < m_iOpenTimeSpe.Count && j < m_iCloseTimeSpe.Count; j++)
                                {
                                    iOpenTime = m_iOpenTimeSpe[j];
                                    iCloseTime = m_iCloseTimeSpe[j];

                                    if (iOpenTime == iCloseTime ||
                                        (iOpenTime < iCloseTime && D.utcTime >= iOpenTime && D.utcTime <= iCloseTime) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= iOpenTime && D.utcTime < 240000) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= 0 && D.utcTime <= iCloseTime))
                                    {
                                        bIsInTimes = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The regular windows are tested otherwise. If they are empty,
                                // bIsInTimes stays false and every minute bar is dropped.
                                for (int j = 0; j < m_iOpenTime.Count && j < m_iCloseTime.Count; j++)
                                {
                                    iOpenTime = m_iOpenTime[j];
                                    iCloseTime = m_iCloseTime[j];

                                    if (iOpenTime == iCloseTime ||
                                        (iOpenTime < iCloseTime && D.utcTime >= iOpenTime && D.utcTime <= iCloseTime) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= iOpenTime && D.utcTime < 240000) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= 0 && D.utcTime <= iCloseTime))
                                    {
                                        bIsInTimes = true;
                                        break;
                                    }
                                }
                            }

                            // A bar outside all windows is dropped without being added, and the
                            // index still advances so the loop ends.
                            if (!bIsInTimes)
                            {
                                nItemIndex += 1;
                                continue;
                            }
                            time = UtcToLocal(D.utcDate, D.utcTime);
                            // Applies only when more than one regular session exists. The bar must
                            // fall inside the first regular window, or the first weekday-specific
                            // window on the configured weekday; otherwise it is dropped.
                            if (isTWF_MinK_Mode && isTWFSymbol() && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1) // 只有台指期為 5K2： 夜盤走勢圖，因此將夜盤時間段改為日盤
                            {
                                iOpenTime = m_iOpenTime.First();
                                iCloseTime = m_iCloseTime.First();

                                if (m_bNewFormatOCT && tmpdayOfWeek == (DayOfWeek)m_iNewFormatOCT)
                                {
                                    iOpenTime = m_iOpenTimeSpe.First();
                                    iCloseTime = m_iCloseTimeSpe.First();
                                }

                                // When the first window's open equals its close, it covers the
                                // whole day, so no bar is dropped here.
                                if (iOpenTime != iCloseTime)
                                {
                                    if (!((iOpenTime < iCloseTime && D.utcTime >= iOpenTime && D.utcTime <= iCloseTime) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= iOpenTime && D.utcTime < 240000) ||
                                        (iOpenTime > iCloseTime && D.utcTime >= 0 && D.utcTime <= iCloseTime)))
                                    {
                                        nItemIndex += 1;
                                        continue;
                                    }
                                }
                            }

                            // These hold the bounds of the window that accepted the bar, or the
                            // first window when the TWF restriction applied.
                            D.iOpenTime = iOpenTime;
                            D.iCloseTime = iCloseTime;
                        }
                        D.Date = D.utcDate;
                        // The label is local hours and minutes, for example 08:45. For daily bars
                        // this is the session open chosen above.
                        D.Time = string.Format("{0:00}:{1:00}", time.Hour, time.Minute);
                        D.Open = Titem.Open;
                        D.High = Titem.High;
                        D.Low = Titem.Low;
                        D.Close = Titem.Close;
                        D.Volume = Titem.Volume;
                        // Volume accumulates across rows with the same utcDate as the last row in
                        // oriList and resets on a new date: volumes 100, 50, 30 on one date give
                        // 100, 150, 180.
                        if (oriList.Count > 0 && D.utcDate == (oriList.Last()).utcDate)
                        {
                            nTodayVolume += D.Volume;
                        }
                        else
                        {
                            nTodayVolume = D.Volume;
                        }
                        D.todayVolume = nTodayVolume;

                        /*20140328 選擇權台指Greeks 資料 */
                        D.UnchVolume = (int)Titem.GetOptValue("OI");
                        // With no multiplier text, the option fields keep their KData defaults.
                        // The merge methods treat long.MinValue and 0 as missing values.
                        if (!string.IsNullOrWhiteSpace(m_strGreeksMultiplier))
                        {
                            D.ImpVol = Titem.GetOptValue("IV");
                            if (!Techanical.Symbol.StartsWith("TC.O."))
                            {
                                // For symbols outside the "TC.O." prefix, IV is rescaled by
                                // multiplying first and then dividing by the display multiplier.
                                D.ImpVol = D.ImpVol * m_nGreeksMultiplier / m_nGreeksDisplayMultiplier;
                            }
                            D.VIX = Titem.GetOptValue("VIX");
                            D.BIV = Titem.GetOptValue("BIV");
                            D.SIV = Titem.GetOptValue("SIV");
                            D.Delta = Titem.GetOptValue("Delta");
                            D.Gamma = Titem.GetOptValue("Gamma");
                            D.Vega = Titem.GetOptValue("Vega");
                            D.Theta = Titem.GetOptValue("Theta");
                            D.Rho = Titem.GetOptValue("Rho");
                            D.CallOI = Titem.GetOptValue("CallOI");
                            D.CallVol = Titem.GetOptValue("CallVol");
                            D.PutOI = Titem.GetOptValue("PutOI");
                            D.PutVol = Titem.GetOptValue("PutVol");
                            D.VIX1 = Titem.GetOptValue("VIX1");
                            D.VIX2 = Titem.GetOptValue("VIX2");
                        }
                        // Rows are appended in feed order, and the merge methods depend on that
                        // order being ascending in time.
                        oriList.Add(D);
                    }
                    else
                    {
                        SystemLogger(Define.LogStatus.LOG_ALL, this, "ItemData is null, iStart is" + nItemIndex + " , item=" + Titem);
                    }

                    nItemIndex += 1;
                }
                // The logged count includes any rows already in oriList before this call.
                SystemLogger(Define.LogStatus.LOG_ALL, this, "getItemData after filter Count=" + oriList.Count + " , TodayVolume=" + nTodayVolume);
            }
            catch (Exception err)
            {
                // Only the stack trace is logged. The caller gets no error signal and receives
                // whatever rows were added before the exception.
                SystemLogger(Define.LogStatus.LOG_ERROR, this, err.StackTrace);
            }
        }
    }
}
