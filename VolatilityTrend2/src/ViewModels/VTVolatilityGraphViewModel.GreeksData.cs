/*
 * Turns Greeks quotes into points for the volatility-trend charts, both from history batches and
 * from a realtime feed. The two history handlers fetch a batch of per-second or per-minute records
 * from the quote service by index. They keep only records inside trading hours and carry each
 * measure's last known value over "-" placeholders. Each chart then gets its series list or pair
 * of lists. On the realtime side, OnGreeksData copies each "Volatility" record into m_greeksQueue,
 * and ProcessGreeks drains that queue on its own thread until canceled, passing each item to
 * ProcessGreeksData. ProcessPercentileGreeksData turns one realtime record's percentile fields
 * into points for three percentile charts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;

namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        #region Realtime Or Tick : Greeks
        /// <param name="iStartTime">StartTime YYYYMMDDHHMMSS</param>
        /// <param name="iEndTime">End YYYYMMDDHHMMSS</param>
        /// <param name="iItemCount">Total</param>
        private void On1SecGreeksData(string strSymbol, int iStartTime, int iEndTime, int iItemCount, string strTCorePiecewiseKey)
        {
            // All work runs inside one try. Any exception, including a FormatException from
            // double.Parse on an unexpected string, is logged in the catch and abandons the whole
            // batch. No chart receives a partial update, and ProcessInsufficientData and
            // UpdateLoadingBar are skipped for that batch.
            try
            {
                // Check Skip Symbol
                if (!IVChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
                {
                    // A rejected batch returns before logging or touching any chart. IVChart alone
                    // decides acceptance for all eleven charts fed below, using the symbol, the
                    // end time, the piecewise key and the Second interval.
                    return;
                }
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}", false, "On1SecGreeksData");

                // A count of -1 marks the end of the series and carries no records, so nothing is
                // added and the insufficient-data check and loading bar are not run for it. Zero
                // is not handled here: it skips the loop and sends empty lists to every chart.
                if (iItemCount == -1)
                {
                    // -1 : end 
                    return;
                }

                #region Temp
                // Index Value
                double dTempPutSkew;
                double dTempCallSkew;
                double dTempIVValue;

                double dTempRCTRValue;
                double dTempRPTRValue;
                double dTempFIVValue;
                double dTempD25CStraddle;
                double dTempD25PStraddle;
                double dTempD25CTV;
                double dTempD25PTV;
                double dTempCIV25DString;
                double dTempPIV25DString;
                double dTempStraddleOut;
                double dTempATVOut;
                #endregion

                #region List
                // IvValue
                List<IvLineData> arrIVDatas = new List<IvLineData>();
                // Each list gets exactly one entry per drawable record, all with the same
                // timestamp. The lists therefore stay equal in length and index-aligned, and the
                // pairs passed together to the two-series charts match point for point.
                List<LineData> arrCSkewDatas = new List<LineData>();
                List<LineData> arrPSkewDatas = new List<LineData>();
                List<LineData> arrRCTRDatas = new List<LineData>();
                List<LineData> arrRPTRDatas = new List<LineData>();
                List<LineData> arrFIVDatas = new List<LineData>();
                List<LineData> arrD25CStraddle = new List<LineData>();
                List<LineData> arrD25PStraddle = new List<LineData>();
                List<LineData> arrD25CTV = new List<LineData>();
                List<LineData> arrD25PTV = new List<LineData>();
                List<LineData> arrSkewDiff1 = new List<LineData>();
                List<LineData> arrSkewDiff2 = new List<LineData>();
                List<LineData> arrStraddleOut = new List<LineData>();
                List<LineData> arrATVOut = new List<LineData>();
                List<LineData> arrCIV25DString = new List<LineData>();
                List<LineData> arrPIV25DString = new List<LineData>();
                List<LineData> arrIVPercentile = new List<LineData>();
                List<LineData> arrSpreadPercentile = new List<LineData>();
                #endregion

                // Every temp starts as NaN and is never reset inside the loop, so each holds the
                // last value parsed for its series. A "-" keeps the previous record's value, and a
                // series that has had no number yet plots NaN. Example: CSkew strings "-", "1.2",
                // "-" give NaN, 1.2, 1.2.
                dTempCIV25DString = dTempPIV25DString = dTempStraddleOut = dTempATVOut = dTempD25PTV = dTempD25CTV = dTempD25PStraddle = dTempD25CStraddle = dTempFIVValue = dTempRPTRValue = dTempRCTRValue = dTempCallSkew = dTempPutSkew = dTempIVValue = double.NaN;

                // dtFirst and dtLast feed only the log after the loop. They stay MinValue when the
                // batch is empty or when the first or last record is null.
                DateTime dtFirst = DateTime.MinValue, dtLast = DateTime.MinValue;
                // Records are fetched one by one by index 0 to iItemCount-1, with the same symbol,
                // time range and piecewise key that came with the notification.
                for (int i = 0; i < iItemCount; i++)
                {
                    SecGreeksData objData = m_objQuoteService.Get1SecGreeksData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    // A null record is logged and skipped. It adds no point and leaves all carried
                    // values unchanged.
                    if (objData == null)
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}", false, "On1SecGreeksData");
                        continue;
                    }

                    // date time
                    DateTime dtDate;
                    // If the date and time cannot be converted, the record is logged and skipped
                    // without adding a point. First and last are still set from the out value
                    // before the skip, so the logged range can include that value.
                    if (!GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtDate))
                    {
                        if (i == 0)
                        {
                            dtFirst = dtDate;
                        }
                        if (i == iItemCount - 1)
                        {
                            dtLast = dtDate;
                        }
                        WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, TradingHours:{objData.Time}", false, "On1SecGreeksData");
                        continue;
                    }
                    // Reached only for a converted time, so these set first and last to the actual
                    // local time of index 0 and of the final index.
                    if (i == 0)
                    {
                        dtFirst = dtDate;
                    }
                    if (i == iItemCount - 1)
                    {
                        dtLast = dtDate;
                    }

                    // Debug Mode 時 Log
                    if (VolatilityTrend2Module.m_bIsDebugMode)
                    {
                        // Dumps both the numeric and string forms of each field, but only when the
                        // module-wide debug flag is on, because this runs once per record.
                        WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.Time}, IV:{objData.Volatility}, CallD:{objData.CallD}, PutD:{objData.PutD}, CSkewString:{objData.CSkewString}, PSkewString:{objData.PSkewString}, VolatilityString:{objData.VolatilityString}" +
                            $", RCTR:{objData.RCTR}, RCTRString:{objData.RCTRString}, RPTR:{objData.RPTR}, RPTRString:{objData.RPTRString}, FIV:{objData.FIV}, FIVString:{objData.FIVString}, D25CStraddle:{objData.D25CStraddle}, D25CStraddleString:{objData.D25CStraddleString}" +
                            $", D25PStraddle:{objData.D25PStraddle}, D25PStraddleString:{objData.D25PStraddleString}, D25CTV:{objData.D25CTV}, D25CTVString:{objData.D25CTVString}, D25PTV:{objData.D25PTV}, D25PTVString:{objData.D25PTVString}, Straddle:{objData.Straddle}, ATV:{objData.ATV}", false, "On1SecGreeksData");
                    }

                    // 判斷是否在交易時間內
                    if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtDate, false))
                    {
                        // CanDraw tests the time against the sessions in m_arrTradingTimeInfo.
                        // Records outside them are dropped before any parsing, so they neither add
                        // a point nor update the carried values. Each "-" check below keeps the
                        // series' previous value. Any other string goes to double.Parse with the
                        // current culture.
                        if (objData.CSkewString != "-")
                        {
                            dTempCallSkew = double.Parse(objData.CSkewString);
                        }
                        if (objData.PSkewString != "-")
                        {
                            dTempPutSkew = double.Parse(objData.PSkewString);
                        }
                        if (objData.VolatilityString != "-")
                        {
                            dTempIVValue = double.Parse(objData.VolatilityString);
                        }
                        if (objData.RCTRString != "-")
                        {
                            dTempRCTRValue = double.Parse(objData.RCTRString);
                        }
                        if (objData.RPTRString != "-")
                        {
                            dTempRPTRValue = double.Parse(objData.RPTRString);
                        }
                        if (objData.FIVString != "-")
                        {
                            dTempFIVValue = double.Parse(objData.FIVString);
                        }
                        if (objData.D25CStraddleString != "-")
                        {
                            dTempD25CStraddle = double.Parse(objData.D25CStraddleString);
                        }
                        if (objData.D25PStraddleString != "-")
                        {
                            dTempD25PStraddle = double.Parse(objData.D25PStraddleString);
                        }
                        if (objData.D25CTVString != "-")
                        {
                            dTempD25CTV = double.Parse(objData.D25CTVString);
                        }
                        if (objData.D25PTVString != "-")
                        {
                            dTempD25PTV = double.Parse(objData.D25PTVString);
                        }
                        if (objData.CIV25DString != "-")
                        {
                            dTempCIV25DString = double.Parse(objData.CIV25DString);
                        }
                        if (objData.PIV25DString != "-")
                        {
                            dTempPIV25DString = double.Parse(objData.PIV25DString);
                        }
                        // ATMStraddleDisplayType picks the source for both ATM series: 0 reads the
                        // dollar strings and 1 reads the plain strings. With any other value none
                        // of these four branches runs, so both series stay NaN for the whole
                        // batch.
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0 && objData.StraddleDollarString != "-")
                        {
                            dTempStraddleOut = double.Parse(objData.StraddleDollarString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0 && objData.ATVDollarString != "-")
                        {
                            dTempATVOut = double.Parse(objData.ATVDollarString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 1 && objData.StraddleString != "-")
                        {
                            dTempStraddleOut = double.Parse(objData.StraddleString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 1 && objData.ATVString != "-")
                        {
                            dTempATVOut = double.Parse(objData.ATVString);
                        }

                        // IV out starts from this record's carried IV value. When IVOutString is
                        // "-", the point's IvOutValue equals its Value, and IV out is not carried
                        // from an earlier record. Example: IVOutString "18.3" and then "-" with IV
                        // 17.9 gives IV out 18.3 and then 17.9.
                        double dIVOutValue = dTempIVValue;
                        // TCore 加入 IvOut
                        if (objData.IVOutString != "-")
                        {
                            dIVOutValue = double.Parse(objData.IVOutString);
                        }
                        else
                        {
                            // This runs for every record whose IVOutString is "-". A batch with no
                            // IV out writes one log line per drawable record.
                            WriteLog($"IVOutString is null. symbol:{strSymbol}, {i}", false, "On1SecGreeksData");
                        }

                        // Every list gets its point here for each drawable record, even when the
                        // value is NaN. This keeps timestamps aligned across all charts.
                        arrIVDatas.Add(new IvLineData { TradeingTime = dtDate, Value = dTempIVValue, IvOutValue = dIVOutValue });
                        arrPSkewDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempPutSkew });
                        arrCSkewDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempCallSkew });
                        arrRCTRDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempRCTRValue });
                        arrRPTRDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempRPTRValue });
                        arrFIVDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempFIVValue });
                        arrD25CStraddle.Add(new LineData { TradeingTime = dtDate, Value = dTempD25CStraddle });
                        arrD25PStraddle.Add(new LineData { TradeingTime = dtDate, Value = dTempD25PStraddle });
                        arrD25CTV.Add(new LineData { TradeingTime = dtDate, Value = dTempD25CTV });
                        arrD25PTV.Add(new LineData { TradeingTime = dtDate, Value = dTempD25PTV });
                        // SkewDiff1 is put minus call, and SkewDiff2 is the same difference
                        // negated. With put 3.5 and call 1.2 they are 2.3 and -2.3. Either is NaN
                        // until both skews have been parsed at least once in this batch.
                        arrSkewDiff1.Add(new LineData { TradeingTime = dtDate, Value = dTempPutSkew - dTempCallSkew });
                        arrSkewDiff2.Add(new LineData { TradeingTime = dtDate, Value = dTempCallSkew - dTempPutSkew });
                        arrStraddleOut.Add(new LineData { TradeingTime = dtDate, Value = dTempStraddleOut });
                        arrATVOut.Add(new LineData { TradeingTime = dtDate, Value = dTempATVOut });
                        arrCIV25DString.Add(new LineData { TradeingTime = dtDate, Value = dTempCIV25DString });
                        arrPIV25DString.Add(new LineData { TradeingTime = dtDate, Value = dTempPIV25DString });
                        // Percentiles are read straight from the record's decimal fields. They get
                        // no "-" check and are not carried forward.
                        arrIVPercentile.Add(new LineData { TradeingTime = dtDate, Value = decimal.ToDouble(objData.IV_Percentile) });
                        arrSpreadPercentile.Add(new LineData { TradeingTime = dtDate, Value = decimal.ToDouble(objData.Spread_Percentile) });
                    }
                }

                WriteLog($"First:{dtFirst}, Last:{dtLast}", false, "On1SecGreeksData");

                // Each chart gets the symbol, the Second interval and its list or lists. The last
                // argument is true only when iItemCount was zero, that is, when every list is
                // empty. A positive count passes false even if every record was dropped and the
                // lists came out empty.
                IVChart.AddHistoryData(strSymbol, IntervalType.Second, arrIVDatas, iItemCount == 0);
                FIVChart.AddHistoryData(strSymbol, IntervalType.Second, arrFIVDatas, iItemCount == 0);
                CPSkewDifferenceChart.AddHistoryData(strSymbol, IntervalType.Second, arrSkewDiff1, iItemCount == 0);
                CPSkewDifferenceChart2.AddHistoryData(strSymbol, IntervalType.Second, arrSkewDiff2, iItemCount == 0);
                // Two-series charts take both lists in one call: RCTR with RPTR here, and call
                // with put for the D25 straddle, D25 TV, skew and CIV25D/PIV25D charts.
                TailChart.AddHistoryData(strSymbol, IntervalType.Second, arrRCTRDatas, arrRPTRDatas, iItemCount == 0);
                D25STDChart.AddHistoryData(strSymbol, IntervalType.Second, arrD25CStraddle, arrD25PStraddle, iItemCount == 0);
                D25STDTVChart.AddHistoryData(strSymbol, IntervalType.Second, arrD25CTV, arrD25PTV, iItemCount == 0);
                ATMSTDChart.AddHistoryData(strSymbol, IntervalType.Second, arrStraddleOut, iItemCount == 0);
                ATMSTDTVChart.AddHistoryData(strSymbol, IntervalType.Second, arrATVOut, iItemCount == 0);
                CPSkewChart.AddHistoryData(strSymbol, IntervalType.Second, arrCSkewDatas, arrPSkewDatas, iItemCount == 0);
                CPIV25Chart.AddHistoryData(strSymbol, IntervalType.Second, arrCIV25DString, arrPIV25DString, iItemCount == 0);

                // 資料不足判斷
                ProcessInsufficientData(false);
                // 進度條
                UpdateLoadingBar();
            }
            catch (Exception ex)
            {
                // Logged with the flag set to true, whereas every other log call in this method
                // passes false.
                WriteLog($"{ex}", true, "On1SecGreeksData");
            }
        }
        /// <summary>
        /// Minute-interval twin of On1SecGreeksData, with the same skip check, -1 end marker, NaN
        /// carry-forward, trading-time filter and chart hand-off. It reads VolData through
        /// GetMinGreeksData, takes IV from IVString rather than VolatilityString, and tags every
        /// chart call with IntervalType.Minute. Any change to parsing or to the chart list has to
        /// be made in both methods to keep the intervals consistent.
        /// </summary>
        private void OnMinGreeksData(string strSymbol, int iStartTime, int iEndTime, int iItemCount, string strTCorePiecewiseKey)
        {
            try
            {
                // Check Skip Symbol
                if (!IVChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
                {
                    // Acceptance is checked against the Minute interval, so a batch accepted at
                    // second resolution says nothing about this one.
                    return;
                }
                WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}", false, "OnMinGreeksData");

                // As in the second handler, -1 ends the series with no chart update, while zero
                // sends empty lists flagged as empty.
                if (iItemCount == -1)
                {
                    // -1 : end 
                    return;
                }

                #region Temp
                // Index Value
                double dTempPutSkew;
                double dTempCallSkew;
                double dTempIVValue;

                double dTempRCTRValue;
                double dTempRPTRValue;
                double dTempFIVValue;
                double dTempD25CStraddle;
                double dTempD25PStraddle;
                double dTempD25CTV;
                double dTempD25PTV;
                double dTempCIV25DString;
                double dTempPIV25DString;
                double dTempStraddleOut;
                double dTempATVOut;
                #endregion

                #region List
                // IvValue
                List<IvLineData> arrIVDatas = new List<IvLineData>();
                List<LineData> arrCSkewDatas = new List<LineData>();
                List<LineData> arrPSkewDatas = new List<LineData>();
                List<LineData> arrRCTRDatas = new List<LineData>();
                List<LineData> arrRPTRDatas = new List<LineData>();
                List<LineData> arrFIVDatas = new List<LineData>();
                List<LineData> arrD25CStraddle = new List<LineData>();
                List<LineData> arrD25PStraddle = new List<LineData>();
                List<LineData> arrD25CTV = new List<LineData>();
                List<LineData> arrD25PTV = new List<LineData>();
                List<LineData> arrSkewDiff1 = new List<LineData>();
                List<LineData> arrSkewDiff2 = new List<LineData>();
                List<LineData> arrStraddleOut = new List<LineData>();
                List<LineData> arrATVOut = new List<LineData>();
                List<LineData> arrCIV25DString = new List<LineData>();
                List<LineData> arrPIV25DString = new List<LineData>();
                List<LineData> arrIVPercentile = new List<LineData>();
                List<LineData> arrSpreadPercentile = new List<LineData>();
                #endregion

                // Values carry forward within this batch only. Each call starts again from NaN, so
                // a leading "-" in a new batch plots NaN rather than the last value of the
                // previous batch.
                dTempCIV25DString = dTempPIV25DString = dTempStraddleOut = dTempATVOut = dTempD25PTV = dTempD25CTV = dTempD25PStraddle = dTempD25CStraddle = dTempFIVValue = dTempRPTRValue = dTempRCTRValue = dTempCallSkew = dTempPutSkew = dTempIVValue = double.NaN;

                DateTime dtFirst = DateTime.MinValue, dtLast = DateTime.MinValue;
                for (int i = 0; i < iItemCount; i++)
                {
                    // Records are fetched by index with the same range and piecewise key as the
                    // notification. A null result is logged and skipped without changing the
                    // carried values.
                    VolData objData = m_objQuoteService.GetMinGreeksData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
                    if (objData == null)
                    {
                        WriteLog($"is null. symbol:{strSymbol}, {i}", false, "OnMinGreeksData");
                        continue;
                    }

                    // date time
                    DateTime dtDate;
                    // If conversion fails, the record is skipped after first or last is set from
                    // the out value, matching the second handler.
                    if (!GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtDate))
                    {
                        if (i == 0)
                        {
                            dtFirst = dtDate;
                        }
                        if (i == iItemCount - 1)
                        {
                            dtLast = dtDate;
                        }
                        WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objData.Date}, TradingHours:{objData.Time}", false, "OnMinGreeksData");
                        continue;
                    }
                    if (i == 0)
                    {
                        dtFirst = dtDate;
                    }
                    if (i == iItemCount - 1)
                    {
                        dtLast = dtDate;
                    }

                    // Debug Mode 時 Log
                    if (VolatilityTrend2Module.m_bIsDebugMode)
                    {
                        WriteLog($"Symbol:{strSymbol}, Date:{objData.Date}, Time:{objData.Time}, IV:{objData.IV}, CallD:{objData.CallD}, PutD:{objData.PutD}, CSkewString:{objData.CSkewString}, PSkewString:{objData.PSkewString}, IVString:{objData.IVString}" +
                            $", RCTR:{objData.RCTR}, RCTRString:{objData.RCTRString}, RPTR:{objData.PTR}, RPTRString:{objData.RPTRString}, FIV:{objData.FIV}, FIVString:{objData.FIVString}, D25CStraddle:{objData.D25CStraddle}, D25CStraddleString:{objData.D25CStraddleString}" +
                            $", D25PStraddle:{objData.D25PStraddle}, D25PStraddleString:{objData.D25PStraddleString}, D25CTV:{objData.D25CTV}, D25CTVString:{objData.D25CTVString}, D25PTV:{objData.D25PTV}, D25PTVString:{objData.D25PTVString}, Straddle:{objData.Straddle}, ATV:{objData.ATV}", false, "OnMinGreeksData");
                    }

                    // 判斷是否在交易時間內
                    if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, dtDate, false))
                    {
                        // Only records inside trading time reach this block. A "-" keeps the
                        // previous value, and anything else is parsed with the current culture; a
                        // parse failure aborts the whole batch through the catch below.
                        if (objData.CSkewString != "-")
                        {
                            dTempCallSkew = double.Parse(objData.CSkewString);
                        }
                        if (objData.PSkewString != "-")
                        {
                            dTempPutSkew = double.Parse(objData.PSkewString);
                        }
                        if (objData.IVString != "-")
                        {
                            // The minute record exposes IV as IVString, which fills the same IV
                            // temp that VolatilityString fills in the second handler.
                            dTempIVValue = double.Parse(objData.IVString);
                        }
                        if (objData.RCTRString != "-")
                        {
                            dTempRCTRValue = double.Parse(objData.RCTRString);
                        }
                        if (objData.RPTRString != "-")
                        {
                            dTempRPTRValue = double.Parse(objData.RPTRString);
                        }
                        if (objData.FIVString != "-")
                        {
                            dTempFIVValue = double.Parse(objData.FIVString);
                        }
                        if (objData.D25CStraddleString != "-")
                        {
                            dTempD25CStraddle = double.Parse(objData.D25CStraddleString);
                        }
                        if (objData.D25PStraddleString != "-")
                        {
                            dTempD25PStraddle = double.Parse(objData.D25PStraddleString);
                        }
                        if (objData.D25CTVString != "-")
                        {
                            dTempD25CTV = double.Parse(objData.D25CTVString);
                        }
                        if (objData.D25PTVString != "-")
                        {
                            dTempD25PTV = double.Parse(objData.D25PTVString);
                        }
                        if (objData.CIV25DString != "-")
                        {
                            dTempCIV25DString = double.Parse(objData.CIV25DString);
                        }
                        if (objData.PIV25DString != "-")
                        {
                            dTempPIV25DString = double.Parse(objData.PIV25DString);
                        }
                        // The same ATMStraddleDisplayType switch: 0 uses the dollar strings and 1
                        // the plain ones. Any other value leaves both ATM series NaN.
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0 && objData.StraddleDollarString != "-")
                        {
                            dTempStraddleOut = double.Parse(objData.StraddleDollarString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 0 && objData.ATVDollarString != "-")
                        {
                            dTempATVOut = double.Parse(objData.ATVDollarString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 1 && objData.StraddleString != "-")
                        {
                            dTempStraddleOut = double.Parse(objData.StraddleString);
                        }
                        if (m_objIGobalSetting.ATMStraddleDisplayType == 1 && objData.ATVString != "-")
                        {
                            dTempATVOut = double.Parse(objData.ATVString);
                        }

                        // IV out falls back to this record's carried IV when IVOutString is "-",
                        // so the IV chart always gets a numeric out value once IV has been seen.
                        double dIVOutValue = dTempIVValue;
                        // TCore 加入 IvOut
                        if (objData.IVOutString != "-")
                        {
                            dIVOutValue = double.Parse(objData.IVOutString);
                        }
                        else
                        {
                            WriteLog($"IVOutString is null. symbol:{strSymbol}, {i}", false, "OnMinGreeksData");
                        }

                        arrIVDatas.Add(new IvLineData { TradeingTime = dtDate, Value = dTempIVValue, IvOutValue = dIVOutValue });
                        arrPSkewDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempPutSkew });
                        arrCSkewDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempCallSkew });
                        arrRCTRDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempRCTRValue });
                        arrRPTRDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempRPTRValue });
                        arrFIVDatas.Add(new LineData { TradeingTime = dtDate, Value = dTempFIVValue });
                        arrD25CStraddle.Add(new LineData { TradeingTime = dtDate, Value = dTempD25CStraddle });
                        arrD25PStraddle.Add(new LineData { TradeingTime = dtDate, Value = dTempD25PStraddle });
                        arrD25CTV.Add(new LineData { TradeingTime = dtDate, Value = dTempD25CTV });
                        arrD25PTV.Add(new LineData { TradeingTime = dtDate, Value = dTempD25PTV });
                        // Put minus call and call minus put. Each is NaN until both skews have a
                        // parsed value.
                        arrSkewDiff1.Add(new LineData { TradeingTime = dtDate, Value = dTempPutSkew - dTempCallSkew });
                        arrSkewDiff2.Add(new LineData { TradeingTime = dtDate, Value = dTempCallSkew - dTempPutSkew });
                        arrStraddleOut.Add(new LineData { TradeingTime = dtDate, Value = dTempStraddleOut });
                        arrATVOut.Add(new LineData { TradeingTime = dtDate, Value = dTempATVOut });
                        arrCIV25DString.Add(new LineData { TradeingTime = dtDate, Value = dTempCIV25DString });
                        arrPIV25DString.Add(new LineData { TradeingTime = dtDate, Value = dTempPIV25DString });
                        arrIVPercentile.Add(new LineData { TradeingTime = dtDate, Value = decimal.ToDouble(objData.IV_Percentile) });
                        arrSpreadPercentile.Add(new LineData { TradeingTime = dtDate, Value = decimal.ToDouble(objData.Spread_Percentile) });
                    }
                }

                WriteLog($"First:{dtFirst}, Last:{dtLast}", false, "OnMinGreeksData");

                // Same hand-off as the second handler, tagged Minute. The empty-batch flag is true
                // only when iItemCount was zero.
                IVChart.AddHistoryData(strSymbol, IntervalType.Minute, arrIVDatas, iItemCount == 0);
                FIVChart.AddHistoryData(strSymbol, IntervalType.Minute, arrFIVDatas, iItemCount == 0);
                CPSkewDifferenceChart.AddHistoryData(strSymbol, IntervalType.Minute, arrSkewDiff1, iItemCount == 0);
                CPSkewDifferenceChart2.AddHistoryData(strSymbol, IntervalType.Minute, arrSkewDiff2, iItemCount == 0);
                TailChart.AddHistoryData(strSymbol, IntervalType.Minute, arrRCTRDatas, arrRPTRDatas, iItemCount == 0);
                D25STDChart.AddHistoryData(strSymbol, IntervalType.Minute, arrD25CStraddle, arrD25PStraddle, iItemCount == 0);
                D25STDTVChart.AddHistoryData(strSymbol, IntervalType.Minute, arrD25CTV, arrD25PTV, iItemCount == 0);
                ATMSTDChart.AddHistoryData(strSymbol, IntervalType.Minute, arrStraddleOut, iItemCount == 0);
                ATMSTDTVChart.AddHistoryData(strSymbol, IntervalType.Minute, arrATVOut, iItemCount == 0);
                CPSkewChart.AddHistoryData(strSymbol, IntervalType.Minute, arrCSkewDatas, arrPSkewDatas, iItemCount == 0);
                CPIV25Chart.AddHistoryData(strSymbol, IntervalType.Minute, arrCIV25DString, arrPIV25DString, iItemCount == 0);

                // 資料不足判斷
                ProcessInsufficientData(false);
                // 進度條
                UpdateLoadingBar();
            }
            catch (Exception ex)
            {
                // Errors are logged with the flag true, and the batch is dropped with no partial
                // chart update.
                WriteLog($"{ex}", true, "OnMinGreeksData");
            }
        }
        /// <summary>
        ///     收到 Greek 資料時 : 放入 Queue 處理
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="greeksData"></param>
        private void OnGreeksData(string strSymbol, GreeksData greeksData)
        {
            // Only the "Volatility" type is queued. Any other GreeksType returns without logging.
            try
            {
                if (greeksData.GreeksType == "Volatility")
                {
                    // A new GreeksData is built with the incoming symbol, and the listed fields
                    // are copied across. GreeksType itself is not copied, and any field not listed
                    // keeps whatever the constructor sets.
                    GreeksData objGreeksData = new GreeksData(greeksData.Symbol)
                    {
                        TradingDay = greeksData.TradingDay,
                        TradingHours = greeksData.TradingHours,
                        Volatility = greeksData.Volatility,
                        CallD = greeksData.CallD,
                        PutD = greeksData.PutD,
                        VolatilityString = greeksData.VolatilityString,
                        CSkewString = greeksData.CSkewString,
                        PSkewString = greeksData.PSkewString,
                        RCTRString = greeksData.RCTRString,
                        RPTRString = greeksData.RPTRString,
                        FIVString = greeksData.FIVString,
                        D25CStraddleString = greeksData.D25CStraddleString,
                        D25PStraddleString = greeksData.D25PStraddleString,
                        D25CTVString = greeksData.D25CTVString,
                        D25PTVString = greeksData.D25PTVString,
                        StraddleDollarString = greeksData.StraddleDollarString,
                        StraddleString = greeksData.StraddleString,
                        ATVDollarString = greeksData.ATVDollarString,
                        ATVString = greeksData.ATVString,
                        CIV25DString = greeksData.CIV25DString,
                        PIV25DString = greeksData.PIV25DString,
                        IV_Percentile = greeksData.IV_Percentile,
                        Spread_Percentile = greeksData.Spread_Percentile,
                        CSkew_Percentile = greeksData.CSkew_Percentile,
                        PSkew_Percentile = greeksData.PSkew_Percentile
                    };
                    // Queues the item for the ProcessGreeks consumer, so this callback does no
                    // chart work itself. If the queue has been marked complete, Add throws, and
                    // the exception is logged below.
                    m_greeksQueue.Add(objGreeksData);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "OnGreeksData");
            }
        }
        /// <summary>
        /// Consumer loop for m_greeksQueue. GetConsumingEnumerable blocks the calling thread while
        /// the queue is empty and removes items in queue order, so this method holds its thread
        /// until it ends. The loop ends normally when the queue is marked complete and drained, or
        /// with OperationCanceledException when the token is canceled. Only that exception is
        /// caught, so an exception escaping ProcessGreeksData ends the loop.
        /// </summary>
        private void ProcessGreeks(CancellationToken cancellationToken)
        {
            try
            {
                foreach (GreeksData item in m_greeksQueue.GetConsumingEnumerable(cancellationToken))
                {
                    // Items are handled one at a time on this thread, so updates reach the charts
                    // in the order OnGreeksData queued them.
                    ProcessGreeksData(item);
                }
            }
            catch (OperationCanceledException)
            {
                // 處理取消操作
                WriteLog("Processing was canceled.", false, "ProcessGreeks");
            }
        }
        /// <summary>
        /// Converts one realtime record's IV, spread and call/put skew percentiles into points for
        /// the three percentile charts. Each chart decides separately whether it takes the symbol.
        /// </summary>
        private void ProcessPercentileGreeksData(GreeksData greeksData)
        {
            try
            {
                string strSymbol = greeksData.Symbol;

                // date time
                DateTime dtDate;
                // A record whose trading day and hours cannot be converted is logged and dropped,
                // so no percentile chart gets a point for it.
                if (!GlobalFunction.GetLocalTime(greeksData.TradingDay, greeksData.TradingHours, out dtDate))
                {
                    WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{greeksData.TradingDay}, TradingHours:{greeksData.TradingHours}", false, "ProcessPercentileGreeksData");
                    return;
                }

                // Check IntervalType and to local time
                if (!TryFromatRealTime(strSymbol, dtDate, out dtDate))
                {
                    // dtDate is both the input and the output of TryFromatRealTime, so the charts
                    // receive the adjusted time. A false result drops the record without logging.
                    return;
                }

                if (CPSkewPercentileChart.CheckAcceptSymbol(strSymbol))
                {
                    double callData = Double.NaN;
                    double putData = Double.NaN;

                    // new decimal(long.MinValue) marks a missing percentile, and such fields
                    // become NaN. Any other value is cast to double. Example: CSkew_Percentile
                    // 42.5 with PSkew_Percentile at the marker gives call 42.5 and put NaN.
                    if (greeksData.CSkew_Percentile != new decimal(long.MinValue))
                    {
                        callData = (double)greeksData.CSkew_Percentile;
                    }
                    if (greeksData.PSkew_Percentile != new decimal(long.MinValue))
                    {
                        putData = (double)greeksData.PSkew_Percentile;
                    }

                    // Call and put are added in one call with the same timestamp, so both lines
                    // get a point even when one of them is NaN.
                    CPSkewPercentileChart.AddRealtimeData(strSymbol, dtDate, callData, putData);
                }

                if (IVPercentileChart.CheckAcceptSymbol(strSymbol))
                {
                    double ivData = Double.NaN;

                    // The same missing-value marker check, applied to IV_Percentile.
                    if (greeksData.IV_Percentile != new decimal(long.MinValue))
                    {
                        ivData = (double)greeksData.IV_Percentile;
                    }

                    // A point is added even when the value is NaN, keeping this chart's timestamps
                    // in step with the other percentile charts.
                    IVPercentileChart.AddRealtimeData(strSymbol, dtDate, ivData);
                }

                if (SpreadPercentileChart.CheckAcceptSymbol(strSymbol))
                {
                    double spreadData = Double.NaN;

                    // The same missing-value marker check, applied to Spread_Percentile.
                    if (greeksData.Spread_Percentile != new decimal(long.MinValue))
                    {
                        spreadData = (double)greeksData.Spread_Percentile;
                    }

                    SpreadPercentileChart.AddRealtimeData(strSymbol, dtDate, spreadData);
                }
            }
            catch (Exception ex)
            {
                // An exception in one chart's update skips the charts after it for this record,
                // and the record is only logged.
                WriteLog($"{ex}", true, "ProcessPercentileGreeksData");
            }
        }
        #endregion
    }
}
