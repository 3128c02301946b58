/*
 * Keeps the chart bar list KDataList current from incoming quotes, builds one combined bar from
 * two symbols' bars through a configured formula, and loads or backfills minute and daily history
 * into paired lists: a raw list (oriList) and a display list (xList). The live updates do nothing
 * until IsKDataReady is true. When m_symbol2 is empty they copy bars straight across instead of
 * combining them. setMuiltiData is where two bars are merged, with prices held as longs scaled by
 * 10^10. Both extend methods first clear IsExtendDataRecovering, and set IsRecoverNoData when a
 * recovery returns no items.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Threading;

using TechLine.Controller;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;

using TCoreAPI;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Mirrors the newest XDataList bar into KDataList, appending it when isAddData is true and
        /// otherwise overwriting the last bar. With a second symbol it instead combines the last
        /// bars of XDataList and XDataList2, only when both share the same Date, and places the
        /// result by Date and Time. If XDataList is empty or the data is not ready, KDataList is
        /// left untouched.
        /// </summary>
        private void UpdateMuiltiData(bool isAddData)
        {
            ///*************20200804 add 如果資料沒有ready,就不可以做後面的處理
            if (IsKDataReady == false || XDataList.Count < 1)
            {
                return;
            }
            // Only an empty m_symbol2 takes this path. A null one falls through to the two-symbol
            // branch, unlike the KData overload, which tests with IsNullOrWhiteSpace.
            if (m_symbol2 == "")
            {
                ///**********************20210521 當是副圖的時候 資料會不見!!!所以要加入特別判斷
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                {
                    // The KDataList change runs through the Dispatcher at Background priority. The
                    // trailing Wait blocks the calling thread until the delegate has run, so the
                    // list is already updated when this method returns.
                    try
                    {
                        // Both branches of this test perform the same add-or-replace, so
                        // m_sFrameworkShowMenu does not change the outcome here.
                        if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
                        {
                            KData kd4 = XDataList.Last().Clone();
                            if (isAddData)
                            {
                                KDataList.Add(kd4);
                            }
                            else
                            {
                                // With isAddData false and an empty KDataList there is nothing to
                                // overwrite, so the bar is dropped rather than added.
                                if (KDataList.Count > 0)
                                {
                                    KDataList[KDataList.Count - 1] = kd4;
                                }
                            }
                        }
                        else
                        {
                            KData kd5 = XDataList.Last().Clone();
                            if (isAddData)
                            {
                                KDataList.Add(kd5);
                            }
                            else
                            {
                                if (KDataList.Count > 0)
                                {
                                    KDataList[KDataList.Count - 1] = kd5;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions inside the dispatched delegate are logged and not rethrown,
                        // so the caller's Wait returns normally.
                        SystemLogger(LogStatus.mistake, this, ex.StackTrace);
                    }
                    return;
                })).Wait();
                ///***20210521 完成****
                return;
            }
            // Bars are combined only when both symbols have data and their last bars carry the
            // same Date. Otherwise nothing changes.
            if (XDataList.Count > 0 && XDataList2.Count > 0)
            {
                ///判斷兩個商品最後一筆資料是否同一日??
                if (XDataList.Last().Date == XDataList2.Last().Date)
                {
                    // The combined bar takes its time fields from the first symbol's bar and sums
                    // the volumes of both.
                    KData oridata = setMuiltiData(XDataList.Last(), XDataList2.Last());
                    // A combined bar with zero total Volume is never placed in KDataList.
                    if (oridata.Volume > 0)
                    {
                        ///**********************20210521 當是副圖的時候 資料會不見!!!所以要加入特別判斷
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
                                {
                                    // Placement rule: append when KDataList is empty or its last
                                    // bar has an earlier Date. On the same Date, append if the new
                                    // Time sorts later, else overwrite the last bar. For example,
                                    // a last bar at "09:05" and a new one at "09:10" appends,
                                    // while a new "09:05" replaces. A bar whose Date is earlier
                                    // than the last bar's is ignored.
                                    if (KDataList.Count < 1 || KDataList.Last().Date < oridata.Date)
                                        KDataList.Add(oridata);
                                    else if (KDataList.Last().Date == oridata.Date)
                                    {
                                        // Time is compared as text, which relies on fixed-width
                                        // "HH:mm" strings like the ones setMKDataExtend formats.
                                        if (string.Compare(KDataList.Last().Time, oridata.Time) < 0)
                                            KDataList.Add(oridata);
                                        else
                                            KDataList[KDataList.Count - 1] = oridata;
                                    }
                                }
                                else
                                {
                                    // Same placement rule as the branch above.
                                    if (KDataList.Count < 1 || KDataList.Last().Date < oridata.Date)
                                        KDataList.Add(oridata);
                                    else if (KDataList.Last().Date == oridata.Date)
                                    {
                                        if (string.Compare(KDataList.Last().Time, oridata.Time) < 0)
                                            KDataList.Add(oridata);
                                        else
                                            KDataList[KDataList.Count - 1] = oridata;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.mistake, this, ex.StackTrace);
                            }
                            return;
                        })).Wait();
                        ///***20210521 完成****
                    }
                }
            }
        }

        /// <summary>
        /// Single-symbol tick merge that returns true only when kd was appended as a new bar.
        /// Overwriting an existing bar, ignoring kd, or any setup with a non-blank m_symbol2 all
        /// return false.
        /// </summary>
        private bool UpdateMuiltiData(KData kd)
        {
            ///*************20200804 add 如果資料沒有ready,就不可以做後面的處理
            if (IsKDataReady == false)
            {
                return false;
            }
            // With a second symbol nothing happens here, and the method falls through to return
            // false.
            if (string.IsNullOrWhiteSpace(m_symbol2))
            {
                ///***20210520 改為同步進行****
                try
                {
                    // The first bar into an empty list is always appended and counts as a new bar.
                    if (KDataList.Count < 1)
                    {
                        KDataList.Add(kd);
                        return true;
                    }
                    // Only ticks dated after the fixed cutoff in the condition below, and not
                    // older than the last bar's Date, are considered. Anything else is ignored and
                    // returns false.
                    int index1 = KDataList.Count - 1;
                    KData lastKd = KDataList[index1];
                    ///***************20210531 修改為直接取KDataList來判斷 如果時間值大 就插入一筆值
                    if (kd.Date > 20201231 && kd.Date >= lastKd.Date)
                    {
                        // Times become integers by dropping colons, so "09:05" becomes 905 and
                        // "13:30" becomes 1330. A Time that is not numeric after this throws, and
                        // the catch below logs it.
                        int newTime = Int32.Parse(kd.Time.Replace(":", ""));
                        int lastTime = Int32.Parse(lastKd.Time.Replace(":", ""));
                        // Since kd.Date is at least lastKd.Date here, a different Date means a
                        // later day. A new day or a later clock time on the same day both append;
                        // for example, last 905 and new 910 appends and returns true.
                        if (kd.Date != lastKd.Date || newTime > lastTime)
                        {
                            KDataList.Add(kd);
                            return true;
                        }
                        else if (newTime == lastTime)
                        {
                            // Same Date and same time: the tick replaces the last bar in place and
                            // reports no new bar.
                            KDataList[index1] = kd;
                            return false;
                        }
                        else
                        {
                            // Reached when the tick has an earlier time on the last bar's Date,
                            // for example last 910 and new 905, so it targets an older bar.
                            bool isFindList = false;
                            // This search compares both Date and Time, so only a bar from the
                            // same day with the same clock time is overwritten. When
                            // nothing matches, the tick is dropped and both bars are logged.
                            for (int i = index1 - 1; i >= 0 && i < KDataList.Count; i--)
                            {
                                // The scan starts at the second-to-last bar because the last one
                                // was already compared above.
                                int dt = Int32.Parse(KDataList[i].Time.Replace(":", ""));
                                if (newTime == dt && KDataList[i].Date == kd.Date)
                                {
                                    isFindList = true;
                                    KDataList[i] = kd;
                                    break;
                                }
                            }
                            if (isFindList == false)
                            {
                                // The two log lines record the current last bar and the dropped
                                // tick, with the interval and the pending m_queueUpdateMultiData
                                // count.
                                string logmessage = string.Format("[UpdateMuiltiData] {0} Last-Tick {1}K Data:{2},{3},{4},{5},{6}", m_symbol, m_minute_interval, lastKd.Time, lastKd.utcDate, lastKd.utcTime, lastKd.Close, lastKd.todayVolume);
                                SystemLogger(LogStatus.info, this, logmessage);
                                logmessage = string.Format("[UpdateMuiltiData] {0} Drop-Tick {1}K Data:{2},{3},{4},{5},{6},Queue{7}", m_symbol, m_minute_interval, kd.Time, kd.utcDate, kd.utcTime, kd.Close, kd.todayVolume, m_queueUpdateMultiData.Count);
                                SystemLogger(LogStatus.info, this, logmessage);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.mistake, this, ex.StackTrace);
                }
                ///***20210520 修改完成****
            }
            // Every path that does not append ends here with false.
            return false;
        }

        /// <summary>
        /// Builds one bar from two aligned bars. Date, Time and the UTC stamps come from data1, and
        /// the three volume fields are sums. Each price field is the configured Formula evaluated
        /// on both symbols' prices after scaling by m_NumVal1 and m_NumVal2.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            ///***************20210713 add 非集合商品資料
            KData OriData = new KData();
            OriData.utcDate = data1.utcDate;
            OriData.utcTime = data1.utcTime;
            OriData.Date = data1.Date;
            OriData.Time = data1.Time;
            OriData.Volume = data1.Volume + data2.Volume;
            OriData.todayVolume = data1.todayVolume + data2.todayVolume;
            OriData.UnchVolume = data1.UnchVolume + data2.UnchVolume;
            // With sRealDecimal blank, no prices are computed. The bar keeps the prices a new
            // KData holds, and only the High/Low clamps below apply.
            if (string.IsNullOrWhiteSpace(sRealDecimal) == false)     //20211006 不判斷..怕商品試撮狀態時會有問題
            {
                string formula = Formula;
                // digits counts the characters after the first "." in sRealDecimal; for example,
                // "0.01" gives 4 - 1 - 1 = 2.
                int digits = sRealDecimal.Length - sRealDecimal.IndexOf(".") - 1;
                // When the decimal point sits after the second character or later, digits is
                // forced to 1. For example, "12.345" gives 3, and since 3 < 6 - 2, 1 is used. A
                // string with no "." gives its full length here, and that value is kept.
                if (digits < sRealDecimal.Length - 2)
                {
                    digits = 1;
                }
                // Each price is divided down by 10^10 and multiplied by its symbol's factor. The
                // two values go through the formula, and the result is rounded to digits
                // (midpoints away from zero) and scaled back up. For example, a formula result of
                // 2.0 is stored as 20000000000.
                OriData.Open = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", formula, m_NumVal1 * data1.Open / 10000000000.0, m_NumVal2 * data2.Open / 10000000000.0), digits, MidpointRounding.AwayFromZero) * 10000000000.0);
                OriData.High = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", formula, m_NumVal1 * data1.High / 10000000000.0, m_NumVal2 * data2.High / 10000000000.0), digits, MidpointRounding.AwayFromZero) * 10000000000.0);
                OriData.Low = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", formula, m_NumVal1 * data1.Low / 10000000000.0, m_NumVal2 * data2.Low / 10000000000.0), digits, MidpointRounding.AwayFromZero) * 10000000000.0);
                OriData.Close = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", formula, m_NumVal1 * data1.Close / 10000000000.0, m_NumVal2 * data2.Close / 10000000000.0), digits, MidpointRounding.AwayFromZero) * 10000000000.0);
            }
            // Each price is computed separately, so the results need not bound each other. These
            // steps raise High to the largest of Open, Close and Low. For example, Open 105, Close
            // 103, High 100 and Low 110 end with High 110.
            if (OriData.High < OriData.Open)
                OriData.High = OriData.Open;
            if (OriData.High < OriData.Close)
                OriData.High = OriData.Close;
            if (OriData.High < OriData.Low)
                OriData.High = OriData.Low;

            // Low is then lowered to the smallest of Open, Close and High. Continuing the example,
            // Low 110 becomes 105 and then 103, giving Open 105, High 110, Low 103, Close 103.
            if (OriData.Low > OriData.Open)
                OriData.Low = OriData.Open;
            if (OriData.Low > OriData.Close)
                OriData.Low = OriData.Close;
            if (OriData.Low > OriData.High)
                OriData.Low = OriData.High;

            return OriData;
        }

        /// <summary>
        /// Backfills minute history. Recovered 1-minute items are loaded into orgList and regrouped
        /// into m_minute_interval bars in newList. orgList then goes into oriList and newList into
        /// xList: appended when the recovered data starts on a later Date than oriList, otherwise
        /// inserted at the front.
        /// </summary>
        private void setMKDataExtend(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            // Cleared first, so every return below also ends the recovering state.
            IsExtendDataRecovering = false;

            SystemLogger(LogStatus.info, this, "setMKDataExtend DATA_TYPE_1MK-count:" + Techanical.ItemCount.ToString());
            // An interval below 1 cannot be used for the modulo grouping below (0 would divide by
            // zero), so the recovery is marked as having no data.
            if (m_minute_interval < 1)
            {
                IsRecoverNoData = true;
                SystemLogger(LogStatus.info, this, "setMKDataExtend Error minute_interval:" + m_minute_interval.ToString() + " " + Techanical.Symbol);
                return;
            }
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(LogStatus.info, this, "setMKDataExtend RecoverNoData " + Techanical.Symbol);
                IsRecoverNoData = true; //無回補資料時啟用
                return;
            }
            
            // If getItemData throws, the failure is logged and whatever orgList already holds is
            // used.
            List<KData> orgList = new List<KData>();
            try
            {
                getItemData(Techanical, orgList);
            }
            catch (Exception eMain)
            {
                SystemLogger(LogStatus.mistake, this, eMain.StackTrace);
            }

            List<KData> newList = new List<KData>();
            if (orgList.Count > 0)
            {
                // Without known session open and close times newList stays empty, so only oriList
                // receives recovered bars.
                if (m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
                {
                    int minutes = m_minute_interval;
                    if (minutes < 1)
                    {
                        return;
                    }
                    
                    // The first item is stamped outside the loop so newList has a last bar for the
                    // merge comparison. Unlike later items, it is not clamped to the session end.
                    KData kd = orgList.First();
                    KData kdTime = kd.Clone();

                    DateTime dt = UtcToLocal(kdTime.utcDate, kdTime.utcTime);
                    DateTime dtTime = DateTime.UtcNow;

                    // HHMMSS values are turned into minutes. For example, iOpenTime 84500 gives
                    // 8*60 + 45 = 525 and utcTime 91300 gives 553, so the item is 28 minutes into
                    // the session. iOpenTime is read on the same clock as utcTime.
                    int intOpenTime = kdTime.iOpenTime / 10000 * 60 + kdTime.iOpenTime / 100 % 100;
                    int intTime = kdTime.utcTime / 10000 * 60 + kdTime.utcTime / 100 % 100 - intOpenTime;
                    // A negative offset means the session opened before midnight on that clock, so
                    // 1440 minutes are added. For example, open 220000 (1320) and time 13000 (90)
                    // give -1230 + 1440 = 210.
                    if (intTime < 0)
                    {
                        intTime = intTime + 1440;
                    }
                    // The bar is stamped with the end of its interval counted from the open. With
                    // 5-minute bars, offset 28 leaves 3, so the local time moves forward 2 minutes
                    // to the 30-minute mark. An offset already on a boundary is kept.
                    int modMinutes = intTime % minutes;

                    if (modMinutes != 0)
                    {
                        dt = dt.AddMinutes(minutes - modMinutes);
                    }
                    // The shifted local time is converted back so utcDate and utcTime match the
                    // new stamp. Date and Time carry the local values, with Time formatted as
                    // "HH:mm".
                    dtTime = dt.ToUniversalTime();
                    
                    kdTime.utcDate = dtTime.Year * 10000 + dtTime.Month * 100 + dtTime.Day;
                    kdTime.utcTime = dtTime.Hour * 10000 + dtTime.Minute * 100 + dtTime.Second;
                    kdTime.Date = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                    kdTime.Time = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute);

                    newList.Add(kdTime);

                    SystemLogger(LogStatus.info, this, "setMKDataExtend FirstDate:" + kdTime.Date.ToString());

                    #region lock
                    lock (newList)
                    {
                        // Each later item gets the same interval stamping as the first, plus the
                        // session-end check below.
                        for (int i = 1; i < orgList.Count; i++)
                        {
                            kd = orgList[i];
                            kdTime = kd.Clone();

                            DateTime dt_now = UtcToLocal(kdTime.utcDate, kdTime.utcTime);
                            DateTime dtTime_now = DateTime.UtcNow;

                            int intOpenTime_now = kdTime.iOpenTime / 10000 * 60 + kdTime.iOpenTime / 100 % 100;
                            int intTime_now = kdTime.utcTime / 10000 * 60 + kdTime.utcTime / 100 % 100 - intOpenTime_now;
                            if (intTime_now < 0)
                            {
                                intTime_now = intTime_now + 1440;
                            }
                            int modMinutes_now = intTime_now % minutes;

                            if (modMinutes_now != 0)
                            {
                                dt_now = dt_now.AddMinutes(minutes - modMinutes_now);
                            }
                            dtTime_now = dt_now.ToUniversalTime();

                            kdTime.utcDate = dtTime_now.Year * 10000 + dtTime_now.Month * 100 + dtTime_now.Day;
                            kdTime.utcTime = dtTime_now.Hour * 10000 + dtTime_now.Minute * 100 + dtTime_now.Second;

                            // Session bounds for the item's UTC date. A close time of 240000 or
                            // more is wrapped back into the day, and an end not after the start
                            // moves to the next day.
                            DateTime dtStart = UtcToLocal(kdTime.utcDate, kdTime.iOpenTime);
                            int iCloseTime = kdTime.iCloseTime;
                            if (iCloseTime >= 240000)
                            {
                                iCloseTime = iCloseTime - 240000;
                            }
                            DateTime dtEnd = UtcToLocal(kdTime.utcDate, iCloseTime);
                            if (dtStart >= dtEnd)
                            {
                                dtEnd = dtEnd.AddDays(1.0);
                            }
                            // When the raw open is before the raw close and the stamp falls past
                            // the session end, the stamp is pulled back to the session end. This
                            // labels a trailing partial interval with the close time.
                            if (kdTime.iOpenTime < kdTime.iCloseTime && dt_now > dtEnd)
                            {
                                dt_now = dtEnd;
                                dtTime_now = dt_now.ToUniversalTime();
                                kdTime.utcDate = dtTime_now.Year * 10000 + dtTime_now.Month * 100 + dtTime_now.Day;
                                kdTime.utcTime = dtTime_now.Hour * 10000 + dtTime_now.Minute * 100 + dtTime_now.Second;
                            }

                            kdTime.Date = dt_now.Year * 10000 + dt_now.Month * 100 + dt_now.Day;
                            kdTime.Time = string.Format("{0:00}:{1:00}", dt_now.Hour, dt_now.Minute);

                            // Items that land on the same Date and Time as the last new bar are
                            // folded into it; others start a new bar.
                            if (kdTime.Date == newList.Last().Date && kdTime.Time == newList.Last().Time)
                            {
                                // The merge works on a clone of the last bar and writes it back,
                                // so the bar keeps its original Open.
                                kd = newList.Last();
                                KData lastkdTime = kd.Clone();

                                lastkdTime.utcDate = kdTime.utcDate;
                                lastkdTime.utcTime = kdTime.utcTime;
                                // High and Low widen to cover the item, Close follows it and
                                // Volume accumulates. The fields after Volume simply take the
                                // newest item's values.
                                if (kdTime.High > lastkdTime.High)
                                {
                                    lastkdTime.High = kdTime.High;
                                }
                                if (kdTime.Low < lastkdTime.Low)
                                {
                                    lastkdTime.Low = kdTime.Low;
                                }
                                lastkdTime.Close = kdTime.Close;
                                lastkdTime.Volume = lastkdTime.Volume + kdTime.Volume;
                                lastkdTime.UnchVolume = kdTime.UnchVolume;  //20200819
                                lastkdTime.ImpVol = kdTime.ImpVol;     //PL增加IV指標顯示
                                lastkdTime.VIX = kdTime.VIX;           //PL增加VIX指標顯示
                                lastkdTime.Delta = kdTime.Delta;
                                lastkdTime.Gamma = kdTime.Gamma;
                                lastkdTime.Vega = kdTime.Vega;
                                lastkdTime.Theta = kdTime.Theta;
                                lastkdTime.Rho = kdTime.Rho;
                                lastkdTime.CallOI = kdTime.CallOI;
                                lastkdTime.CallVol = kdTime.CallVol;
                                lastkdTime.PutOI = kdTime.PutOI;
                                lastkdTime.PutVol = kdTime.PutVol;
                                lastkdTime.VIX1 = kdTime.VIX1;
                                lastkdTime.VIX2 = kdTime.VIX2;

                                newList[newList.Count-1] = lastkdTime;
                            }
                            else
                            {
                                newList.Add(kdTime);
                            }
                        }

                        //Log
                        SystemLogger(LogStatus.info, this, "setMKDataExtend DATA_TYPE_1MK last new " + Techanical.Symbol + ": utcDate=" + kdTime.utcDate.ToString() + ", utcTime=" + kdTime.utcTime.ToString() + ", iOpenTime=" + kdTime.iOpenTime.ToString() + ", iCloseTime=" + kdTime.iCloseTime.ToString() + ", Close=" + kdTime.Close.ToString() + ", Volume=" + kdTime.Volume.ToString() + ", ImpVol=" + kdTime.ImpVol.ToString() + ", mins=" + minutes.ToString());
                        // Logs the last raw item next to the last built bar logged above.
                        kd = orgList.Last();
                        kdTime = kd.Clone();
                        SystemLogger(LogStatus.info, this, "setMKDataExtend DATA_TYPE_1MK last org " + Techanical.Symbol + ": utcDate=" + kdTime.utcDate.ToString() + ", utcTime=" + kdTime.utcTime.ToString() + ", iOpenTime=" + kdTime.iOpenTime.ToString() + ", iCloseTime=" + kdTime.iCloseTime.ToString() + ", Close=" + kdTime.Close.ToString() + ", Volume=" + kdTime.Volume.ToString() + ", ImpVol=" + kdTime.ImpVol.ToString() + ", mins=" + minutes.ToString());
                    }
                    #endregion
                }
            }

            // Recovered data whose first Date is later than oriList's first Date is appended at
            // the end. In every other case, including an empty oriList, it is placed ahead of the
            // existing bars.
            if (orgList.Count > 0 && oriList.Count > 0 && orgList.First().Date > oriList.First().Date)
            {
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count.ToString());
                oriList.AddRange(orgList);
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count.ToString());

                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count.ToString());
                xList.AddRange(newList);
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count.ToString());
            }
            else
            {
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count.ToString());
                oriList.InsertRange(0, orgList);
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count.ToString());

                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count.ToString());
                xList.InsertRange(0, newList);
                SystemLogger(LogStatus.info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count.ToString());
            }
        }

        /// <summary>
        /// Full daily reload. It rebuilds oriList from history, records all-time price and volume
        /// extremes, merges the realtime daily bars from nowList, then hands oriList and xList to
        /// setDaysData.
        /// </summary>
        private void setDKData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {
            SystemLogger(LogStatus.info, this, "setDKData DATA_TYPE_1DK-start:" + Techanical.Symbol);
            // With no history items the method returns before the clears below, so oriList and
            // xList keep their current contents.
            m_stopQuoteData.Stop();
            ///***************2020/07/31 增加判斷當歷史資料都無時,則不須資料轉換!!!!********
            if (Techanical.ItemCount == 0)
                return;
            xList.Clear();
            oriList.Clear();
            getItemData(Techanical, oriList);
            // The TC_*_All extremes start from the first bar and are updated in one pass over the
            // rest: highest High, lowest Low, and largest and smallest Volume.
            if (oriList.Count > 0) 
            {
                ///********20200806 add取24小時高低量值*********
                #region--歷史---最高價及最低價及最大量及最小量
                TC_PriceMax_All = oriList.First().High;
                TC_PriceMin_All = oriList.First().Low;
                TC_VolumeMax_All = oriList.First().Volume;
                TC_VolumeMin_All = oriList.First().Volume;
                for (int i = 1; i < oriList.Count; i++)
                {
                    if (oriList[i].High > TC_PriceMax_All)
                        TC_PriceMax_All = oriList[i].High;
                    if (oriList[i].Low < TC_PriceMin_All)
                        TC_PriceMin_All = oriList[i].Low;
                    if (oriList[i].Volume > TC_VolumeMax_All)
                        TC_VolumeMax_All = oriList[i].Volume;
                    if (oriList[i].Volume < TC_VolumeMin_All)
                        TC_VolumeMin_All = oriList[i].Volume;
                }
                #endregion
            }
            ///**********20200710 add ----start---調整資料解密後回來時間不為最新值????
            if (nowList.Count > 0)
            {
                ///***2020/08/06 增加判斷歷史資料可廻補資料為0則用及時資料給最高最低值
                #region--即時--最高價及最低價及最大量及最小量
                if (oriList.Count < 1)
                {
                    // If history is empty, the extremes are seeded from the first realtime bar.
                    // The merge loop below does not update them.
                    TC_PriceMax_All = nowList.First().High;
                    TC_PriceMin_All = nowList.First().Low;
                    TC_VolumeMax_All = nowList.First().Volume;
                    TC_VolumeMin_All = nowList.First().Volume;
                }

                foreach (KData kd in nowList)
                {
                    // Realtime bars are merged by Date. A bar for a new Date is appended, and one
                    // matching the last bar's Date replaces it, so several realtime bars for one
                    // day leave only the last.
                    if (oriList.Count == 0 || kd.Date != oriList.Last().Date)
                    {
                        oriList.Add(kd);
                    }
                    else
                    {
                        oriList[oriList.Count - 1] = kd;
                    }
                }
                #endregion
            }
            // setDaysData receives the merged oriList together with xList, which was cleared
            // above.
            setDaysData(oriList, xList);
            SystemLogger(LogStatus.info, this, "setDKData DATA_TYPE_1DK-end:" + Techanical.ItemCount.ToString());
        }
        /// <summary>
        /// Backfills daily history. Recovered items are loaded into orgList, newList is built from
        /// them with setDaysData, and both are inserted at the front of oriList and xList.
        /// </summary>
        private void setDKDataExtend(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            IsExtendDataRecovering = false;

            SystemLogger(LogStatus.info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count:" + Techanical.ItemCount.ToString());
            // When there are no recovered items the recovery is marked empty, and both lists are
            // left unchanged.
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(LogStatus.info, this, "setDKDataExtend RecoverNoData " + Techanical.Symbol);
                IsRecoverNoData = true; //無回補資料時啟用
                return;
            }
            List<KData> orgList = new List<KData>();
            getItemData(Techanical, orgList);
            List<KData> newList = new List<KData>();
            setDaysData(orgList, newList);
            // These locks cover only the log reads of the last raw bar and the last built bar.
            lock (orgList)
            {
                if (orgList.Count > 0)
                {
                    KData kd = orgList.Last().Clone();
                    SystemLogger(LogStatus.info, this, "setDKDataExtend DATA_TYPE_1DK last org " + Techanical.Symbol + ": utcDate=" + kd.utcDate.ToString() + ", utcTime=" + kd.utcTime.ToString() + ", iOpenTime=" + kd.iOpenTime.ToString() + ", iCloseTime=" + kd.iCloseTime.ToString() + ", Close=" + kd.Close.ToString() + ", Volume=" + kd.Volume.ToString());
                }
            }
            lock (newList)
            {
                if (newList.Count > 0)
                {
                    KData kd1 = newList.Last().Clone();
                    SystemLogger(LogStatus.info, this, "setDKDataExtend DATA_TYPE_1DK last new " + Techanical.Symbol + ": utcDate=" + kd1.utcDate.ToString() + ", utcTime=" + kd1.utcTime.ToString() + ", iOpenTime=" + kd1.iOpenTime.ToString() + ", iCloseTime=" + kd1.iCloseTime.ToString() + ", Close=" + kd1.Close.ToString() + ", Volume=" + kd1.Volume.ToString());
                }
            }
            SystemLogger(LogStatus.info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(1):" + oriList.Count.ToString());
            // A list holding exactly one bar is emptied before the insert, so it ends up with only
            // the recovered bars. With two or more bars, the existing ones stay after the
            // recovered history. For example, 1 existing bar plus 250 recovered gives 250, while 3
            // existing give 253.
            if (oriList.Count == 1)
            {
                oriList.RemoveAt(0);
            }
            oriList.InsertRange(0, orgList);
            SystemLogger(LogStatus.info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(2):" + oriList.Count.ToString());

            SystemLogger(LogStatus.info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(3):" + xList.Count.ToString());
            // xList follows the same single-bar rule, checked independently of oriList.
            if (xList.Count == 1)
            {
                xList.RemoveAt(0);
            }
            xList.InsertRange(0, newList);
            SystemLogger(LogStatus.info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(4):" + xList.Count.ToString());
        }
    }
}
