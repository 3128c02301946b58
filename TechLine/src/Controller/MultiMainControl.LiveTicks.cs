/*
 * Folds live ticks into the chart's bar lists and recomputes the visible window. setNowData is the
 * entry point: it clones the tick, merges in option and TA fields, and widens the all-time price
 * and volume ranges (TC_*_All). It then updates or appends bars according to m_type, passing
 * minute charts to setNowDataToMK, which also pads time gaps with flat bars and records axis-label
 * indexes in timeScaleMonthList. Changed bars are copied into m_queueUpdateMultiData and
 * m_timerUpdateMultiData is started if idle. SetViewIndex and SetViewDataList recompute the index
 * range and the per-component scale limits used for drawing.
 */
namespace TechLine.Controller
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using static I4Framework.Define;
  using System.Windows.Media.Animation;
  using System.Diagnostics;
  using System.Windows.Threading;
  using TechLine.Components.Base;

  public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
  {
    /// <summary>
    /// Merges one tick into a minute-bar list, either updating the last bar or appending new ones,
    /// and returns true when a redraw is needed. Returns false at once for any non-minute chart or
    /// a non-positive interval, so the interval is always at least 1 in the arithmetic below.
    /// </summary>
    private bool setNowDataToMK(KData pData, List<KData> xList, bool bUpdateMulti = false)
    {
      if (this.m_type != (int)TypePeriod.Minute || this.m_minute_interval <= 0)
        return false;

      bool bRedraw = false;

      if (pData.Close > TC_PriceMax_All)
        TC_PriceMax_All = pData.Close;

      if (pData.Close < TC_PriceMin_All)
        TC_PriceMin_All = pData.Close;

      // Works on a clone whose open, high and low are all set to the close, so a bar started from
      // this tick begins as a single price point.
      KData pMK = pData.Clone();
      pMK.Open = pMK.Close;
      pMK.High = pMK.Close;
      pMK.Low = pMK.Close;

      DateTime dtNow = UtcToLocal(pMK.utcDate, pMK.utcTime);
      DateTime dtUtcNow = DateTime.UtcNow;
      // Drops the seconds from the HHMMSS stamp, e.g. 093527 becomes 093500.
      pMK.utcTime = pMK.utcTime - (pMK.utcTime % 100);

      dtNow = UtcToLocal(pMK.utcDate, pMK.utcTime);
      // Adds one minute so the bar carries the end of its minute: a tick at 09:35:27 is stamped
      // 09:36:00. The UTC date and time are then rebuilt as yyyymmdd and hhmmss integers.
      dtNow = dtNow.AddMinutes(1);
      dtUtcNow = dtNow.ToUniversalTime();
      pMK.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
      pMK.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;

      // Despite its name, CloseTime holds the session open on the bar's date. It is compared with
      // the close to detect sessions that run past midnight.
      DateTime CloseTime = UtcToLocal(pMK.utcDate, pMK.iOpenTime);
      int _t = pMK.iCloseTime;
      // Close times stored past midnight as 24h-plus values are wrapped, e.g. 250000 becomes
      // 010000.
      if (_t >= 240000)
        _t -= 240000;

      DateTime _dt = UtcToLocal(pMK.utcDate, _t);

      // If the open is not before the close on the same date, the session ends the next day, so
      // the close moves forward one day.
      if (CloseTime >= _dt)
      {
        _dt = _dt.AddDays(1);
      }

      // Clamps the bar stamp to the session close, so ticks at or after the close join the final
      // bar.
      if (dtNow > _dt)
      {
        dtNow = _dt;
        dtUtcNow = dtNow.ToUniversalTime();
        pMK.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
        pMK.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
      }

      // Minutes elapsed since the session open, from HHMMSS integers. Example: open 084500 is 525
      // minutes and stamp 093600 is 576 minutes, giving 51. A negative result wraps by 1440, e.g.
      // open 150000 and stamp 010000 give 60 - 900 + 1440 = 600.
      int _h_miOpenTime = pMK.iOpenTime / 10000 * 60 + pMK.iOpenTime / 100 % 100;
      int _tperiod = pMK.utcTime / 10000 * 60 + pMK.utcTime / 100 % 100 - _h_miOpenTime;
      if (_tperiod < 0)
        _tperiod += 1440;

      pMK.Date = dtNow.Year * 10000 + dtNow.Month * 100 + dtNow.Day;
      pMK.Time = string.Format("{0:00}:{1:00}", dtNow.Hour, dtNow.Minute);

      try
      {
        int min_kp = this.m_minute_interval;
        // For intervals above one minute, rounds the stamp up to the next multiple of the interval
        // from the session open. Example: interval 5 and 51 elapsed minutes leave a remainder of
        // 1, so 4 minutes are added and the bar ends 56 minutes after the open. Any seconds left
        // in the stamp are removed as well, and the result is clamped to the close again.
        if (min_kp > 1)
        {
          int mk_mill = _tperiod % min_kp;
          if (mk_mill != 0 || mk_mill == 0 && pMK.utcTime % 100 != 0)
          {
            dtNow = dtNow.AddMinutes(this.m_minute_interval - mk_mill);
            dtNow = dtNow.AddSeconds(0 - pMK.utcTime % 100);
            if (dtNow > _dt)
            {
              dtNow = _dt;
            }
          }
          dtUtcNow = dtNow.ToUniversalTime();
          pMK.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
          pMK.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
          pMK.Date = (dtNow.Year * 10000) + (dtNow.Month * 100) + dtNow.Day;
          pMK.Time = string.Format("{0:00}:{1:00}", dtNow.Hour, dtNow.Minute);
        }
      }
      catch (Exception ex)
      {
        // On an exception only the stack trace is logged, and pMK keeps whichever stamp was
        // computed before the failure.
        SystemLogger(LogStatus.Error, this, ex.StackTrace);
      }

      if (xList.Count > 0)
      {
        // Edits a clone of the last bar, which is written back by index or appended as further
        // clones.
        KData pQuantum = xList.Last().Clone();
        DateTime dtBar = UtcToLocal(pQuantum.utcDate, pQuantum.utcTime);
        // The tick belongs to the same session as the last bar when both share a local date and
        // open time. Across a local date change, they still match when the UTC date and open time
        // agree, which keeps an overnight session together.
        if ((dtBar.Date == dtNow.Date && pQuantum.iOpenTime == pMK.iOpenTime) || (dtBar.Date != dtNow.Date && pQuantum.utcDate == pMK.utcDate && pQuantum.iOpenTime == pMK.iOpenTime))
        {
          // Same date and HH:mm slot: the tick updates the last bar in place. This only happens
          // when the last bar has a positive close.
          if (pQuantum.Date == pMK.Date && pQuantum.Time == pMK.Time)
          {
            if (pQuantum.Close > 0L)
            {
              pQuantum.utcDate = pMK.utcDate;
              pQuantum.utcTime = pMK.utcTime;
              pQuantum.Date = pMK.Date;
              pQuantum.Time = pMK.Time;
              if (pMK.Close > pQuantum.High)
                pQuantum.High = pMK.Close;
              if (pMK.Close < pQuantum.Low)
                pQuantum.Low = pMK.Close;
              pQuantum.Close = pMK.Close;
              // todayVolume is the day's running total, so the tick's Volume is added only when
              // that total grows. Example: a total going from 1000 to 1005 adds Volume 5, while a
              // repeated tick with total 1005 adds nothing.
              if (pMK.todayVolume > pQuantum.todayVolume)
              {
                pQuantum.Volume += pMK.Volume;
                pQuantum.todayVolume = pMK.todayVolume;
              }
              if (pQuantum.Volume > this.TC_VolumeMax_All)
                this.TC_VolumeMax_All = pQuantum.Volume;
              pQuantum.UnchVolume = pMK.UnchVolume;
              // Option fields are overwritten only when the tick carries a positive implied
              // volatility. Otherwise the bar keeps its previous values.
              if (pMK.ImpVol > 0L)
              {
                pQuantum.ImpVol = pMK.ImpVol;
                pQuantum.VIX = pMK.VIX;
                pQuantum.Delta = pMK.Delta;
                pQuantum.Gamma = pMK.Gamma;
                pQuantum.Vega = pMK.Vega;
                pQuantum.Theta = pMK.Theta;
                pQuantum.Rho = pMK.Rho;
                pQuantum.CallOI = pMK.CallOI;
                pQuantum.CallVol = pMK.CallVol;
                pQuantum.PutOI = pMK.PutOI;
                pQuantum.PutVol = pMK.PutVol;
                pQuantum.VIX1 = pMK.VIX1;
                pQuantum.VIX2 = pMK.VIX2;
              }
              xList[xList.Count - 1] = pQuantum;
              if (bUpdateMulti)
              {
                KData pData1 = xList.Last().Clone();
                m_queueUpdateMultiData.Enqueue(pData1);
                if (!m_timerUpdateMultiData.IsEnabled)
                  m_timerUpdateMultiData.Start();
              }
              // Redraws only when the updated bar leaves the currently visible price or volume
              // range.
              if (pMK.Close > this.TC_PriceMax || pMK.Close < this.TC_PriceMin || pQuantum.Volume > this.TC_VolumeMax)
                bRedraw = true;
            }
          }
          else
          {
            // The tick falls into a later slot. The last bar becomes a flat template at its close
            // with zero volume, used to fill the skipped slots.
            pQuantum.Open = pQuantum.Close;
            pQuantum.High = pQuantum.Close;
            pQuantum.Low = pQuantum.Close;
            pQuantum.Volume = 0L;
            int MMMM;
            // Gap filling inside the session runs only while the last bar is before its close
            // time, or when open and close times are equal.
            if (pQuantum.utcTime < pQuantum.iCloseTime ||( pQuantum.iOpenTime == pQuantum.iCloseTime))
            {
              dtBar = UtcToLocal(pQuantum.utcDate, pQuantum.utcTime);
              dtBar = dtBar.AddMinutes(this.m_minute_interval);
              dtUtcNow = dtBar.ToUniversalTime();
              pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
              pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
              pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
              pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
              // Adds one flat bar per interval until the new bar's stamp is reached. Each added
              // bar is a clone, so advancing the template's time afterwards leaves the added bars
              // unchanged.
              while (dtBar < dtNow)
              {
                // timeScaleMonthList stores the list index of each bar that starts a new local
                // date. For intervals of 10 minutes or less it also stores bars that fall on a
                // whole hour after the session open, e.g. the 09:45 bar of a session opening at
                // 08:45 (60 minutes, 60 % 60 == 0).
                if (pQuantum.Date != xList.Last().Date)
                {
                  this.timeScaleMonthList.Add(xList.Count);
                }
                else if (this.m_minute_interval <= 10)
                {
                  MMMM = pQuantum.iOpenTime / 10000 * 60 + pQuantum.iOpenTime / 100 % 100;
                  _tperiod = pQuantum.utcTime / 10000 * 60 + pQuantum.utcTime / 100 % 100 - MMMM;
                  if (_tperiod < 0)
                    _tperiod += 1440;
                  if (_tperiod % 60 == 0)
                    this.timeScaleMonthList.Add(xList.Count);
                }
                xList.Add(pQuantum.Clone());
                if (bUpdateMulti)
                {
                  KData pData2 = XDataList.Last().Clone();
                  m_queueUpdateMultiData.Enqueue(pData2);
                  if (!m_timerUpdateMultiData.IsEnabled)
                    m_timerUpdateMultiData.Start();
                }
                dtBar = dtBar.AddMinutes(this.m_minute_interval);
                dtUtcNow = dtBar.ToUniversalTime();
                pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
                pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
                pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
                pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
              }
            }
            // The new bar is appended only if its UTC stamp is later than the list's last bar, so
            // a bar is never appended behind an existing one.
            if (pMK.utcDate > xList.Last().utcDate || pMK.utcDate == xList.Last().utcDate && pMK.utcTime > xList.Last().utcTime)
            {
              if (pMK.Date != xList.Last().Date)
              {
                this.timeScaleMonthList.Add(xList.Count);
              }
              else if (this.m_minute_interval <= 10)
              {
                MMMM = pMK.iOpenTime / 10000 * 60 + pMK.iOpenTime / 100 % 100;
                _tperiod = pMK.utcTime / 10000 * 60 + pMK.utcTime / 100 % 100 - MMMM;
                if (_tperiod < 0)
                  _tperiod += 1440;
                if (_tperiod % 60 == 0)
                  this.timeScaleMonthList.Add(xList.Count);
              }
              // When the tick has no positive CallOI, the option fields are copied from the
              // previous bar so the option series keeps its last values.
              if (xList.Count > 0 && pMK.CallOI <= 0L)
              {
                KData pData3 = xList.Last().Clone();
                pMK.VIX = pData3.VIX;
                pMK.ImpVol = pData3.ImpVol;
                pMK.Delta = pData3.Delta;
                pMK.Gamma = pData3.Gamma;
                pMK.Vega = pData3.Vega;
                pMK.Theta = pData3.Theta;
                pMK.Rho = pData3.Rho;
                pMK.CallOI = pData3.CallOI;
                pMK.CallVol = pData3.CallVol;
                pMK.PutOI = pData3.PutOI;
                pMK.PutVol = pData3.PutVol;
              }
              xList.Add(pMK);
              if (bUpdateMulti)
              {
                KData _data = XDataList.Last().Clone();
                m_queueUpdateMultiData.Enqueue(_data);
                if (!m_timerUpdateMultiData.IsEnabled)
                  m_timerUpdateMultiData.Start();
              }
              bRedraw = true;
            }
          }
        }
        else
        {
          // A different session (the open time changed or the overnight match failed) is logged
          // before any bars are added.
          I4Framework.Define.LogStatus logStatus = LogStatus.Information;
          string[] strMsg = new string[] { "Change Time Period ---> Last Date:" + xList.Last().Date + ", Now Date : " + pMK.Date };
          SystemLogger(logStatus, this, strMsg);
          string _str4 = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", this.m_symbol + "-" + this.m_symbol2, pMK.utcDate, pMK.utcTime, pMK.Open, pMK.High, pMK.Low, pMK.Close, pMK.Volume, this.m_volume);
          SystemLogger(LogStatus.Information, this, _str4);
          pQuantum.Open = pQuantum.Close;
          pQuantum.High = pQuantum.Close;
          pQuantum.Low = pQuantum.Close;
          pQuantum.Volume = 0L;
          int MMMM;
          // Only in this branch, the remaining slots of the previous session are filled through
          // its close inclusive (note the <= below). The close moves to the next day when the open
          // is not before it.
          if (pQuantum.utcTime < pQuantum.iCloseTime)
          {
            dtBar = UtcToLocal(pQuantum.utcDate, pQuantum.utcTime);
            dtBar = dtBar.AddMinutes(this.m_minute_interval);
            dtUtcNow = dtBar.ToUniversalTime();
            pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
            pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
            pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
            pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
            DateTime OpenTime = UtcToLocal(pQuantum.utcDate, pQuantum.iOpenTime);
            DateTime CloseTime_ = UtcToLocal(pQuantum.utcDate, pQuantum.iCloseTime);
            if (OpenTime >= CloseTime_)
            {
              CloseTime_ = CloseTime_.AddDays(1);
            }
            while (dtBar <= CloseTime_)
            {
              if (pQuantum.Date != xList.Last().Date)
              {
                this.timeScaleMonthList.Add(xList.Count);
              }
              else if (this.m_minute_interval <= 10)
              {
                MMMM = pQuantum.iOpenTime / 10000 * 60 + pQuantum.iOpenTime / 100 % 100;
                _tperiod = pQuantum.utcTime / 10000 * 60 + pQuantum.utcTime / 100 % 100 - MMMM;
                if (_tperiod < 0)
                  _tperiod += 1440;
                if (_tperiod % 60 == 0)
                  this.timeScaleMonthList.Add(xList.Count);
              }
              xList.Add(pQuantum.Clone());
              if (bUpdateMulti)
              {
                KData pData1 = XDataList.Last().Clone();
                m_queueUpdateMultiData.Enqueue(pData1);
                if (!m_timerUpdateMultiData.IsEnabled)
                  m_timerUpdateMultiData.Start();
              }
              dtBar = dtBar.AddMinutes(this.m_minute_interval);
              dtUtcNow = dtBar.ToUniversalTime();
              pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
              pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
              pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
              pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
            }
          }
          // If the new bar is not at the session open, the new session is filled from its open
          // plus one interval up to the new bar. The session bounds come from the tick.
          if (pMK.utcTime != pMK.iOpenTime)
          {
            pQuantum.iOpenTime = pMK.iOpenTime;
            pQuantum.iCloseTime = pMK.iCloseTime;
            dtBar = UtcToLocal(pMK.utcDate, pMK.iOpenTime);
            // For an overnight session, a time earlier than today's open means the session opened
            // the previous day.
            if ((pQuantum.iOpenTime >= pQuantum.iCloseTime && dtNow < dtBar))
              dtBar = dtBar.AddDays(-1.0);
            dtBar = dtBar.AddMinutes(this.m_minute_interval);
            dtUtcNow = dtBar.ToUniversalTime();
            pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
            pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
            pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
            pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
            while (dtBar < dtNow)
            {
              if (pQuantum.Date != xList.Last().Date)
              {
                this.timeScaleMonthList.Add(xList.Count);
              }
              else if (this.m_minute_interval <= 10)
              {
                MMMM = pQuantum.iOpenTime / 10000 * 60 + pQuantum.iOpenTime / 100 % 100;
                _tperiod = pQuantum.utcTime / 10000 * 60 + pQuantum.utcTime / 100 % 100 - MMMM;
                if (_tperiod < 0)
                  _tperiod += 1440;
                if (_tperiod % 60 == 0)
                  this.timeScaleMonthList.Add(xList.Count);
              }
              xList.Add(pQuantum.Clone());
              if (bUpdateMulti)
              {
                KData pData1 = XDataList.Last().Clone();
                m_queueUpdateMultiData.Enqueue(pData1);
                if (!m_timerUpdateMultiData.IsEnabled)
                  m_timerUpdateMultiData.Start();
              }
              dtBar = dtBar.AddMinutes(this.m_minute_interval);
              dtUtcNow = dtBar.ToUniversalTime();
              pQuantum.utcDate = (dtUtcNow.Year * 10000) + (dtUtcNow.Month * 100) + dtUtcNow.Day;
              pQuantum.utcTime = (dtUtcNow.Hour * 10000) + (dtUtcNow.Minute * 100) + dtUtcNow.Second;
              pQuantum.Date = (dtBar.Year * 10000) + (dtBar.Month * 100) + dtBar.Day;
              pQuantum.Time = string.Format("{0:00}:{1:00}", dtBar.Hour, dtBar.Minute);
            }
            
          }
          // Marks the new bar for the time scale: either a date change, or an hour boundary for
          // short intervals.
          if (pMK.Date != xList.Last().Date)
          {
            this.timeScaleMonthList.Add(xList.Count);
          }
          else
          {
            if (this.m_minute_interval <= 10)
            {

              MMMM = pMK.iOpenTime / 10000 * 60 + pMK.iOpenTime / 100 % 100;
              _tperiod = pMK.utcTime / 10000 * 60 + pMK.utcTime / 100 % 100 - MMMM;
              if (_tperiod < 0)
                _tperiod += 1440;
              if (_tperiod % 60 == 0)
                this.timeScaleMonthList.Add(xList.Count);
            }
          }
          // Same carry-over of option fields as in the same-session branch.
          if (xList.Count > 0 && pMK.CallOI <= 0L)
          {
            KData pData3 = xList.Last().Clone();
            pMK.VIX = pData3.VIX;
            pMK.ImpVol = pData3.ImpVol;
            pMK.Delta = pData3.Delta;
            pMK.Gamma = pData3.Gamma;
            pMK.Vega = pData3.Vega;
            pMK.Theta = pData3.Theta;
            pMK.Rho = pData3.Rho;
            pMK.CallOI = pData3.CallOI;
            pMK.CallVol = pData3.CallVol;
            pMK.PutOI = pData3.PutOI;
            pMK.PutVol = pData3.PutVol;
          }
          string _str2 = string.Format("Diff Time Period {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", this.m_symbol, this.m_minute_interval, pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
          SystemLogger(LogStatus.Information, this, _str2);
          xList.Add(pMK);
          if (bUpdateMulti)
          {
            KData _data = XDataList.Last().Clone();
            m_queueUpdateMultiData.Enqueue(_data);
            if (!m_timerUpdateMultiData.IsEnabled)
              m_timerUpdateMultiData.Start();
          }
          bRedraw = true;
        }
      }
      else
      {
        // With no history, only the hour-boundary marker can apply, since there is no previous
        // date to compare.
        if (this.m_minute_interval <= 10)
        {
          int MMMM = pMK.iOpenTime / 10000 * 60 + pMK.iOpenTime / 100 % 100;
          _tperiod = pMK.utcTime / 10000 * 60 + pMK.utcTime / 100 % 100 - MMMM;
          if (_tperiod < 0)
            _tperiod += 1440;
          if (_tperiod % 60 == 0)
            this.timeScaleMonthList.Add(xList.Count);
        }
        string _str3 = string.Format("No History {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", this.m_symbol, this.m_minute_interval, pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
        SystemLogger(LogStatus.Information, this, _str3);
        xList.Add(pMK);
        if (bUpdateMulti)
        {
          KData _data = XDataList.Last().Clone();
          m_queueUpdateMultiData.Enqueue(_data);
          if (!m_timerUpdateMultiData.IsEnabled)
            m_timerUpdateMultiData.Start();
        }
        bRedraw = true;
      }
      return bRedraw;
    }

    /// <summary>
    /// Applies one live tick to the chart. nowList buffers raw ticks until the bar data is ready.
    /// oriList and xList receive the bar updates, and isAddData and bRedraw report whether a bar
    /// was added or a redraw is needed. Exceptions are caught and their stack traces logged.
    /// </summary>
    public virtual void setNowData(string symbol, KData nowData, List<KData> oriList, List<KData> xList, List<KData> nowList, ref bool isAddData, ref bool bRedraw)
		{
			try
			{
				// The caller's tick is cloned, then VIX fields from realData are always copied
				// over. The Greeks and open-interest figures are copied only when realData has a
				// positive implied volatility.
				KData _data = nowData.Clone();
				_data.VIX = realData.VIX;
				_data.VIX1 = realData.VIX1;
				_data.VIX2 = realData.VIX2;
				if (realData.ImpVol > 0L)
				{
					_data.ImpVol = realData.ImpVol;
					_data.Delta = realData.Delta;
					_data.Gamma = realData.Gamma;
					_data.Vega = realData.Vega;
					_data.Theta = realData.Theta;
					_data.Rho = realData.Rho;
					_data.CallOI = realData.CallOI;
					_data.CallVol = realData.CallVol;
					_data.PutOI = realData.PutOI;
					_data.PutVol = realData.PutVol;
				}
				// Until the bar data is ready, ticks are buffered in nowList, capped at 1000
				// entries by dropping the oldest.
				if (!IsKDataReady)
				{
					nowList.Add(_data);
					if (nowList.Count > 1000)
					{
						nowList.RemoveAt(0);
					}
				}
        
				// Holding the lock on xList serializes these list updates with other code that
				// locks the same list.
				lock (xList)
				{
					bool isTwfSymbol = isTWFSymbol(symbol);
					// For TWF symbols whose trading date equals the TA trading date, the TA
					// session figures are merged in. Values of 0 or long.MinValue count as absent.
					// High and low only widen the range, and TAVOL is added to the day's volume.
					if (isTwfSymbol && _data.TRADINGDATE == _data.TATRADINGDATE)
					{
						if (_data.TAOPEN != 0L && _data.TAOPEN != long.MinValue)
						{
							_data.Open = _data.TAOPEN;
						}
						if (_data.TAHIGH != 0L && _data.TAHIGH != long.MinValue && _data.TAHIGH > _data.High)
						{
							_data.High = _data.TAHIGH;
						}
						if (_data.TALOW != 0L && _data.TALOW != long.MinValue && _data.TALOW < _data.Low)
						{
							_data.Low = _data.TALOW;
						}
						if (_data.TAVOL != long.MinValue)
						{
							_data.todayVolume += _data.TAVOL;
						}
					}
					// With existing history, the all-time extremes are widened. With an empty
					// oriList they are reset to this tick's values.
					if (oriList.Count > 0)
					{
						if (_data.High > TC_PriceMax_All)
						{
							TC_PriceMax_All = _data.High;
						}
						if (_data.Low < TC_PriceMin_All)
						{
							TC_PriceMin_All = _data.Low;
						}
						if (_data.Volume > TC_VolumeMax_All)
						{
							TC_VolumeMax_All = _data.Volume;
						}
						if (_data.Volume < TC_VolumeMin_All)
						{
							TC_VolumeMin_All = _data.Volume;
						}
					}
					else
					{
						TC_PriceMax_All = _data.High;
						TC_PriceMin_All = _data.Low;
						TC_VolumeMax_All = _data.Volume;
						TC_VolumeMin_All = _data.Volume;
					}
					int nNewFormatOCTIndex_ = 1;
					DateTime _tim = UtcToLocal(_data.utcDate, _data.utcTime);
					// Weekday of the tick's local time, checked against m_iNewFormatOCT to choose
					// the special open time.
					nNewFormatOCTIndex_ = (int)_tim.DayOfWeek;
					// The open-time label comes from the first entry of m_iOpenTimeSpe2 if it has
					// any. Otherwise it comes from m_iOpenTimeSpe on the matching weekday when
					// m_bNewFormatOCT is set, then from m_iOpenTime. If none of these applies, the
					// tick's own time is used. Bars of a day or longer are therefore labelled with
					// the session open as HH:mm.
					int openTime = _data.utcTime;
					if (m_iOpenTimeSpe2.Count > 0)
					{
						openTime = m_iOpenTimeSpe2.First();
					}
					else if (m_bNewFormatOCT && nNewFormatOCTIndex_ == m_iNewFormatOCT)
					{
						openTime = m_iOpenTimeSpe.First();
					}
					else if (m_iOpenTime.Count > 0)
					{
						openTime = m_iOpenTime.First();
					}
					_data.Time = string.Format("{0:HH:mm}", UtcToLocal(_data.utcDate, openTime));
					switch (m_type)
					{
						case (int)TypePeriod.Day:
							// A daily bar's volume is the day's cumulative total.
							_data.Volume = _data.todayVolume;
							if (xList.Count > 0)
							{
								KData pLastQuantum = xList.Last().Clone();
								DateTime _tt = UtcToLocal(pLastQuantum.utcDate, pLastQuantum.iOpenTime);
								int _t = pLastQuantum.iCloseTime;
								if (_t >= 240000)
									_t -= 240000;

								DateTime _dt = UtcToLocal(pLastQuantum.utcDate, _t);

								if (_tt >= _dt)
								{
									_dt = _dt.AddDays(1);
								}

                  // Same trading date: the tick replaces the last bar in both lists, but keeps any
                  // higher high or lower low the bar already had.
                  if (pLastQuantum.TRADINGDATE == _data.TRADINGDATE)
                    {
                      if (pLastQuantum.High > _data.High)
                        _data.High = pLastQuantum.High;
                      if (pLastQuantum.Low < _data.Low)
                        _data.Low = pLastQuantum.Low;
                      if (oriList.Count > 0)
                        oriList[oriList.Count - 1] = _data.Clone();
                      else
                        oriList.Add(_data.Clone());
                      xList[xList.Count - 1] = _data.Clone();
                      if (_data.High > TC_PriceMax || _data.Low < TC_PriceMin || _data.Volume > TC_VolumeMax) {
                        bRedraw = true;
                      }
                    }
                    else
                    {
                      SystemLogger(LogStatus.Information, this, new string[] { "Day K Change Date ---> Last Date:" + pLastQuantum.Date + ", Now Date : " + _data.Date });
                      string _str4 = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", symbol, _data.utcDate, _data.utcTime, _data.Open, _data.High, _data.Low, _data.Close, _data.Volume, m_volume);
                      SystemLogger(LogStatus.Information, this, _str4);
                      // The first tick of a new day with no volume yet starts a flat bar at its
                      // close.
                      if (_data.todayVolume == 0L)
                      {
                        _data.Open = _data.Close;
                        _data.High = _data.Close;
                        _data.Low = _data.Close;
                      }
                      // oriList receives a clone while xList receives _data itself.
                      oriList.Add(_data.Clone());
                      xList.Add(_data);

                      isAddData = true;
                      bRedraw = true;
                    }
                  }
                  else
                  {
                    SystemLogger(LogStatus.Information, this, new string[] { "First Day K Now Date : " + _data.Date });
                    string _str4 = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", symbol, _data.utcDate, _data.utcTime, _data.Open, _data.High, _data.Low, _data.Close, _data.Volume, m_volume);
                    SystemLogger(LogStatus.Information, this, _str4);

                    oriList.Add(_data.Clone());
                    xList.Add(_data);

                    isAddData = true;
                    bRedraw = true;
                  }
                  break;
                case (int)TypePeriod.Week:
                case (int)TypePeriod.Month:
                case (int)TypePeriod.Year:
                  if (xList.Count > 0)
                  {
                    // No clone here: pLastQuantum is the list's own object, so the edits below
                    // change the stored bar directly.
                    KData pLastQuantum = xList.Last();
                    System.Globalization.DateTimeFormatInfo cur = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                    System.Globalization.Calendar cal = cur.Calendar;
                    int _w1 = 0;
                    int _w2 = 0;
                    if (this.m_type == (int)TypePeriod.Week)
                    {
                      // Week periods compare week-of-year numbers under the current culture's
                      // rules, built from yyyymmdd, e.g. 20240315 becomes 15 March 2024. Months
                      // compare Date/100, e.g. 202403, and years compare Date/10000.
                      DateTime _dtw1 = new DateTime(pLastQuantum.Date / 10000, pLastQuantum.Date / 100 % 100, pLastQuantum.Date % 100);
                      _w1 = cal.GetWeekOfYear(_dtw1, cur.CalendarWeekRule, cur.FirstDayOfWeek);
                      _dtw1 = new DateTime(_data.Date / 10000, _data.Date / 100 % 100, _data.Date % 100);
                      _w2 = cal.GetWeekOfYear(_dtw1, cur.CalendarWeekRule, cur.FirstDayOfWeek);
                    }
                    else if (this.m_type == (int)TypePeriod.Month)
                    {
                      _w1 = pLastQuantum.Date / 100;
                      _w2 = _data.Date / 100;
                    }
                    else if (this.m_type == (int)TypePeriod.Year)
                    {
                      _w1 = pLastQuantum.Date / 10000;
                      _w2 = _data.Date / 10000;
                    }
                    // The last bar's time label is set to the tick's open-time label even when the
                    // tick goes on to start a new period.
                    pLastQuantum.Time = _data.Time;
                    if (_w1 == _w2)
                    {
                    	_data.Time = string.Format("{0:HH:mm}", UtcToLocal(_data.utcDate, openTime));
                    	if (_data.Close > pLastQuantum.High)
                        pLastQuantum.High = _data.Close;
                      if (_data.Close < pLastQuantum.Low)
                        pLastQuantum.Low = _data.Close;
                      pLastQuantum.Close = _data.Close;
                      // TAVOL here stores the day's cumulative volume already folded into the bar.
                      // On the same trading date that amount is subtracted and replaced with the
                      // new total, so repeated ticks in one day are not added twice.
                      if (pLastQuantum.TRADINGDATE == _data.TRADINGDATE)
                        pLastQuantum.Volume -= pLastQuantum.TAVOL;
                      // Example: a bar with Volume 5000 and TAVOL 300 from an earlier tick that
                      // day, receiving a todayVolume of 450, ends at 5000 - 300 + 450 = 5150 with
                      // TAVOL 450. On a new trading date nothing is subtracted and the whole 450
                      // is added.
                      pLastQuantum.Volume += _data.todayVolume;
                      pLastQuantum.TAVOL = _data.todayVolume;
                      // Stores the trading date so the next tick can tell whether TAVOL belongs to
                      // the same day.
                      pLastQuantum.TRADINGDATE = _data.TRADINGDATE;
                      if (realData.ImpVol > 0L)
                      {
                        pLastQuantum.ImpVol = realData.ImpVol;
                        pLastQuantum.VIX = realData.VIX;
                        pLastQuantum.Delta = realData.Delta;
                        pLastQuantum.Gamma = realData.Gamma;
                        pLastQuantum.Vega = realData.Vega;
                        pLastQuantum.Theta = realData.Theta;
                        pLastQuantum.Rho = realData.Rho;
                        pLastQuantum.CallOI = realData.CallOI;
                        pLastQuantum.CallVol = realData.CallVol;
                        pLastQuantum.PutOI = realData.PutOI;
                        pLastQuantum.PutVol = realData.PutVol;
                      }
                      xList[xList.Count - 1] = pLastQuantum;
                      if (_data.High > TC_PriceMax || _data.Low < TC_PriceMin || pLastQuantum.Volume > TC_VolumeMax) {
                        bRedraw = true;
                      }
                    }
                    else
                    {
                      SystemLogger(LogStatus.Information, this, new string[] { "WeekMonth K Change Date ---> Last Date:" + pLastQuantum.Date + " Last Week:" + _w1.ToString() + ", Now Date : " + _data.Date
                      + " Now Week:" + _w2.ToString() });

                      oriList.Add(_data.Clone());
                      xList.Add(_data);

                      isAddData = true;
                      bRedraw = true;
                    }
                  }
                  else
                  {
                    SystemLogger(LogStatus.Information, this, new string[] { "First WeekMonth K Now Date : " + _data.Date});
                    string _str4 = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", symbol, _data.utcDate, _data.utcTime, _data.Open, _data.High, _data.Low, _data.Close, _data.Volume, m_volume);
                    SystemLogger(LogStatus.Information, this, _str4);

                    oriList.Add(_data.Clone());
                    xList.Add(_data);

                    isAddData = true;
                    bRedraw = true;
                  }
                  break;
                case (int)TypePeriod.Minute:
                  // Minute bars are passed to setNowDataToMK with queueing enabled. The redraw
                  // flag is only raised here, never cleared.
                  if (setNowDataToMK(_data, xList, true))
                  {
                    bRedraw = true;
                  }
                  break;
              }
				}
				// Runs for every period type after the lock is released, queuing a copy of
				// XDataList's last bar. If XDataList is empty, Last throws and the catch below
				// logs it.
				KData _data1 = XDataList.Last().Clone();
				m_queueUpdateMultiData.Enqueue(_data1);
				if (!m_timerUpdateMultiData.IsEnabled)
				{
					m_timerUpdateMultiData.Start();
				}
			}
			catch (Exception ex)
			{
				SystemLogger(LogStatus.Error, this, ex.StackTrace);
			}
		}

    /// <summary>
    /// With m_viewDays &gt;= 0, shows the last m_viewDays bars, moved back by any shift beyond
    /// TC_KbarOffset. Example: 500 bars, 100 view days, shift 8 and offset 5 give an index of 500 -
    /// 100 - 3 = 397, clamped at 0. Otherwise it shows all bars from index 0 and resets the bar
    /// width only when the count changes.
    /// </summary>
    private void SetViewIndex()
    {
      if (m_viewDays >= 0)
      {
        this.m_oldIndex = this.m_index;
				this.m_index = KDataList.Count - this.m_viewDays - (this.m_shift > TC_KbarOffset ? (this.m_shift - TC_KbarOffset) : 0);
        if (m_index < 0)
        {
          m_index = 0;
        }
        this.m_count = this.m_viewDays;
      }
      else
      {
        this.m_index = 0;
        if (this.m_count != this.KDataList.Count)
        {
          this.m_count = this.KDataList.Count;
          SetBarWidth();
        }
      }
    }

    /// <summary>
    /// A full pass (isReal false) clears the cached scale maxima and minima. A live pass clears
    /// only m_chgLimitList. Each component except Background and Foundation then recomputes its
    /// view limits through TC_SetViewLimit.
    /// </summary>
    private void SetViewDataList(bool isReal)
    {
      if (!isReal)
      {
        mapScaleMaxList.Clear();
        mapScaleMinList.Clear();
      }
      else
      {
        m_chgLimitList.Clear();
      }
      foreach (BaseControl pc in techList)
      {
        if (!(pc is Components.Base.Background) &&  !(pc is Foundation)) 
          TC_SetViewLimit(pc, isReal);
      }
    }
  }
}
