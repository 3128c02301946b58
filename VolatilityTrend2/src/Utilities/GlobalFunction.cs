/*
 * Static helpers for the charts: session checks and period alignment of timestamps, symbol parsing
 * and price formatting, server-time and holiday-aware date stepping, and small formatting
 * extensions. CanDraw compares only time of day, while TryFormatToCloseTime compares full
 * date-times. The real-time AdjustPeriodTime combines CanDraw with ConvertToMinTime. The
 * date-stepping and server-time helpers read the services held statically on
 * VolatilityTrend2Module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;

namespace VolatilityTrend2.Utilities
{
    public static class GlobalFunction
    {
        /// <summary>
        /// Returns the stored value when the key exists, otherwise strDefault. A key that is
        /// present but mapped to null still returns null.
        /// </summary>
        public static string GetSafeMapData(this Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            if (mapSetting.ContainsKey(strKey) == true)
            {
                return mapSetting[strKey];
            }

            return strDefault;
        }

        /// <summary>
        /// 取得開盤時間
        /// </summary>
        /// <param name="intervalType">線圖週期類型</param>
        /// <param name="interval">週期長度</param>
        /// <returns>開盤時間</returns>
        public static bool GetOpenTime(List<TradingTimeInfo> m_arrTradingTimeInfo, IntervalType intervalType, int interval, out DateTime daOpenTime)
        {
            // An empty session list returns false with DateTime.Now, so callers must check the
            // result before using daOpenTime.
            if (m_arrTradingTimeInfo.Count == 0)
            {
                daOpenTime = DateTime.Now;
                return false;
            }

            // A zero interval becomes 1 so the modulo cannot divide by zero. Only the first
            // session's open is used.
            interval = interval == 0 ? 1 : interval;
            daOpenTime = m_arrTradingTimeInfo[0].OpenTime;

            if (intervalType == IntervalType.Second)
            {
                //計算 按週期取整
                int iAdjustSec = interval - (daOpenTime.Second % interval);
                // Moves to the next interval multiple, and a full interval further when the open
                // is already on one: second 0 with interval 5 gives 0 % 5 = 0, so 5 seconds are
                // added.
                daOpenTime = daOpenTime.AddSeconds(iAdjustSec);
            }
            else
            {
                //計算 按週期取整
                int iAdjustMin = interval - (daOpenTime.Minute % interval);
                // Seconds are cleared first. An open at 08:45:30 with interval 15 gives 15 − 45 %
                // 15 = 15, so the result is 09:00:00.
                daOpenTime = daOpenTime.AddSeconds(-daOpenTime.Second);
                daOpenTime = daOpenTime.AddMinutes(iAdjustMin);
            }

            return true;
        }

        /// <summary>
        /// 轉換成顯示的月份
        /// </summary>
        /// <param name="strMonth"></param>
        /// <returns></returns>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            // Null or one-character input returns empty. Otherwise the first two characters are
            // removed, so a two-character input also ends empty and "abcdef" becomes "cdef".
            if (String.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }

            return strMonth.Substring(2, strMonth.Length - 2);
        }

        /// <summary>
        /// 取得當地時間
        /// </summary>
        /// <param name="iDate">年月日</param>
        /// <param name="iTime">時分秒</param>
        /// <param name="objDateTime">out:當地時間</param>
        /// <returns>是否成功取得時間</returns>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            // iDate must have exactly eight digits in yyyyMMdd order, and iTime is HHmmss packed
            // as an int. A zero date, a negative time or any other digit count returns false with
            // DateTime.Now.
            if (iDate != 0 && iTime >= 0)
            {
                string strDate = iDate.ToString();
                if (strDate.Length == 8)
                {
                    strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);

                    // The 00 formats restore the zeros the int dropped: 93005 splits into 9, 30
                    // and 5, giving 09:30:05.
                    string strTime = string.Format("{0:00}:{1:00}:{2:00}", (iTime / 10000) % 100, (iTime / 100) % 100, iTime % 100);

                    // The parsed text is marked UTC and then shifted to the machine's local zone.
                    // An out-of-range part such as hour 25 makes DateTime.Parse throw to the
                    // caller.
                    DateTime dateTimeUTC = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);

                    objDateTime = dateTimeUTC.ToLocalTime();

                    return true;
                }
            }

            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>
        /// 解析 TCoreSymbol
        /// </summary>
        /// <param name="strSymbol">TCore格式的Symbol</param>
        /// <returns></returns>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            if (String.IsNullOrEmpty(strSymbol))
            {
                return null;
            }

            TCoreSymbolInfo objSymbolInfo = new TCoreSymbolInfo();

            //index:  0:無用             1:類型         2:交易所        3:標的(商品)  4:月份         5:類型(Call Put)        6:行權價
            //range:  1                  1              1                1           1                   1              m or 1
            //  e.g.: 000                .F             .O               TX          202209              .C              .18000
            string[] arrSymbolSplit = strSymbol.Split('.');

            // Each field is filled only when enough parts exist, so a short symbol leaves later
            // fields unset. Part 0 is ignored.
            if (arrSymbolSplit.Length > 1)
            {
                objSymbolInfo.Type = arrSymbolSplit[1];
            }

            if (arrSymbolSplit.Length > 2)
            {
                objSymbolInfo.Exchange = arrSymbolSplit[2];
            }

            if (arrSymbolSplit.Length > 3)
            {
                objSymbolInfo.Variety = arrSymbolSplit[3];
            }

            if (arrSymbolSplit.Length > 4)
            {
                objSymbolInfo.Month = arrSymbolSplit[4];
            }

            if (arrSymbolSplit.Length > 5)
            {
                objSymbolInfo.CallPut = arrSymbolSplit[5];
            }

            if (arrSymbolSplit.Length > 6)
            {
                // The strike is everything after the ".C." or ".P." marker, so a strike containing
                // dots stays whole: "X.F.O.AB.M.C.100.5" gives "100.5".
                int index = strSymbol.IndexOf(".C." + arrSymbolSplit[6]);

                if (index == -1)
                {
                    index = strSymbol.IndexOf(".P." + arrSymbolSplit[6]);
                }

                // Skips the three marker characters to land on the strike's first character.
                index += 3;
                objSymbolInfo.Strike = strSymbol.Substring(index);
            }

            return objSymbolInfo;
        }

        /// <summary>
        /// Decimal places come from the tick size's text. Tick 0.05 splits into "0" and "05",
        /// giving f2, so 123.4 becomes "123.40". An integer tick gives f0. Because decimals keep
        /// trailing zeros, a tick of 0.50m also yields two places.
        /// </summary>
        public static string ConvertValueByTickSize(decimal dValue, decimal dTickSize)
        {
            string[] arrData = dTickSize.ToString().Split('.');

            int iPoint = 0;  //預設小數點0位

            if (arrData.Length > 1)
            {
                iPoint = arrData[1].Length;
            }

            return dValue.ToString(string.Format("f{0}", iPoint));
        }

        /// <summary>
        /// Returns true for the first session containing daTime, and false for an empty list or no
        /// match. Times are packed as HHmmss ints, for example 13:45:00 becomes 134500, so the date
        /// is ignored.
        /// </summary>
        public static bool CanDraw(List<TradingTimeInfo> arrTradingTimeInfo, DateTime daTime, bool bIncludeOpenTime = false)
        {
            //逐段找
            foreach (TradingTimeInfo tradingTimeInfo in arrTradingTimeInfo)
            {
                //轉換時間
                var iOpenTime = tradingTimeInfo.OpenTime.Hour * 10000 + tradingTimeInfo.OpenTime.Minute * 100 + tradingTimeInfo.OpenTime.Second;
                var iCloseTime = tradingTimeInfo.CloseTime.Hour * 10000 + tradingTimeInfo.CloseTime.Minute * 100 + tradingTimeInfo.CloseTime.Second;
                var iTime = daTime.Hour * 10000 + daTime.Minute * 100 + daTime.Second;

                //判斷交易時間是上半段還下半段
                if (iOpenTime < iCloseTime)
                {
                    // 如果要判斷開始時間要包含在內的話
                    if (bIncludeOpenTime == true)
                    {
                        // 如果交易時間沒落在時段內，跳過這時段
                        if (iOpenTime > iTime || iTime > iCloseTime)
                        {
                            // Session within one day: the close time always counts, and the open
                            // time counts only with bIncludeOpenTime. For 084500–134500 with the
                            // flag off, 084500 is rejected and 134500 accepted.
                            continue;
                        }
                    }
                    else
                    {
                        // 如果交易時間沒落在時段內，跳過這時段
                        if (iOpenTime >= iTime || iTime > iCloseTime)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    // 如果要判斷開始時間要包含在內的話
                    if (bIncludeOpenTime == true)
                    {
                        // 如果交易時間沒落在時段內，跳過這時段
                        if (iOpenTime > iTime && iTime > iCloseTime)
                        {
                            // Session crossing midnight: a time falls outside only when it is both
                            // before the open and after the close. For 150000–050000, both 230000
                            // and 030000 are inside and 100000 is outside.
                            continue;
                        }
                    }
                    else
                    {
                        // 如果交易時間沒落在時段內，跳過這時段
                        if (iOpenTime >= iTime && iTime > iCloseTime)
                        {
                            continue;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        // 試著算出 這個時間的更換日時間
        public static bool TryFormatToCloseTime(string strSymbol,
            List<TradingTimeInfo> arrTradingTimeInfo, DateTime daTime,
            out DateTime formatCloseTime)
        {
            // Check if this time is in break time
            for (int i = 0; i < arrTradingTimeInfo.Count - 1; i++)
            {
                // A time between one session's close and the next session's open maps to that
                // close on daTime's date. When the next open falls on another day (night session),
                // the result moves back to the previous trading day. Every gap between sessions,
                // including the one before the last session, is checked.
                DateTime previousOpentime = arrTradingTimeInfo[i + 1].OpenTime;
                DateTime previousCloseTime = arrTradingTimeInfo[i].CloseTime;
                // Full date-time comparison, inclusive at both ends, so the session times must
                // carry the same dates as daTime.
                if (previousOpentime >= daTime && daTime >= previousCloseTime)
                {
                    formatCloseTime = new DateTime(daTime.Year, daTime.Month, daTime.Day,
                    previousCloseTime.Hour, previousCloseTime.Minute, previousCloseTime.Second);

                    // 是夜盤
                    if (previousOpentime.Day != previousCloseTime.Day)
                    {
                        // -1
                        formatCloseTime = GlobalFunction.GetBeforeTradeDateTime(formatCloseTime, strSymbol);
                    }

                    return true;
                }
            }

            // Needs at least one session, or Last() throws. A time past the final close returns
            // that close with its own date rather than daTime's. A time inside a session, or
            // before the first open, returns false.
            DateTime MarketEndTime = arrTradingTimeInfo.Last().CloseTime;
            if (daTime > MarketEndTime)
            {
                formatCloseTime = MarketEndTime;
                return true;
            }

            formatCloseTime = default(DateTime);
            return false;
        }

        /// <summary>
        /// Only when the symbol equals the underlying is "U_" inserted after the fifth character,
        /// so "ABCDEFG" becomes "ABCDEU_FG". Insert throws for symbols shorter than five
        /// characters.
        /// </summary>
        public static string GetUSymbol(string strSymbolF, string strUnderlying)
        {
            // 如果與標的相同
            if (strSymbolF == strUnderlying)
            {
                // 第一步插入到第五個字母的後面
                strSymbolF = strSymbolF.Insert(5, "U_");
            }
            return strSymbolF;
        }

        /// <summary>
        /// A time already on :00 still moves a full minute: both 09:30:00 and 09:30:45 become
        /// 09:31:00. Milliseconds are left as they are.
        /// </summary>
        public static DateTime ConvertToMinTime(DateTime daTime)
        {
            // 秒設為 0 並加 1 分鐘
            daTime = daTime.AddSeconds(daTime.Second * -1);
            daTime = daTime.AddMinutes(1);

            return daTime;
        }

        /// <summary>
        /// Truncates to the minute by subtracting the seconds. Milliseconds stay.
        /// </summary>
        public static DateTime ConvertToZeroSecond(DateTime daTime)
        {
            // 秒設為 0
            daTime = daTime.AddSeconds(daTime.Second * -1);
            return daTime;
        }

        /// <summary>
        /// The server date must be at least eight characters in yyyyMMdd order, and the time must
        /// be text DateTime.Parse accepts. The result has unspecified kind and is not shifted to
        /// local time.
        /// </summary>
        public static DateTime GetTimeNow()
        {
            var strSeverDate = VolatilityTrend2Module.m_objIGobalSetting.GetServerDate();
            var strSeverTime = VolatilityTrend2Module.m_objIGobalSetting.GetServerTime();

            return DateTime.Parse(strSeverDate.Substring(0, 4) + "/" + strSeverDate.Substring(4, 2) + "/" + strSeverDate.Substring(6, 2)
                + " " + strSeverTime);
        }

        /// <summary>
        /// Moves back at least one day, then keeps stepping while the quote service reports that
        /// yyyyMMdd day as a holiday for strSymbol. Time of day is kept.
        /// </summary>
        public static DateTime GetBeforeTradeDateTime(DateTime daTime, string strSymbol)
        {
            do
            {
                daTime = daTime.AddDays(-1);
            } while (VolatilityTrend2Module.m_objQuoteService.IsHoliday(daTime.ToString("yyyyMMdd"), strSymbol));

            return daTime;
        }

        /// <summary>
        /// Mirror of GetBeforeTradeDateTime, stepping forward.
        /// </summary>
        public static DateTime GetNextTradeDateTime(DateTime daTime, string strSymbol)
        {
            do
            {
                daTime = daTime.AddDays(1);
            } while (VolatilityTrend2Module.m_objQuoteService.IsHoliday(daTime.ToString("yyyyMMdd"), strSymbol));

            return daTime;
        }

        /// <summary>
        /// The tolerance is absolute, not relative: 1e-8 and 9e-8 count as equal, since their
        /// difference 8e-8 is no more than 1e-7.
        /// </summary>
        public static bool AlmostEqual(this double a, double b)
        {
            return Math.Abs(a - b) <= 1e-7;
        }

        /// <summary>
        /// 若數值為TCORE的最小值時，返回"-"，避免顯示數字
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ToStringOrDash(this decimal val)
        {
            // long.MinValue widens to decimal for the comparison, so both overloads treat the same
            // sentinel as "-".
            if (val == long.MinValue)
            {
                return "-";
            }

            return val.ToString();
        }

        public static string ToStringOrDash(this long val)
        {
            if (val == long.MinValue)
            {
                return "-";
            }

            return val.ToString();
        }

        //'這是一種演算法邏輯，去判斷背景顏色是明是暗
        public static Color CalculateForegroundColor(this Color daBackground)
        {
            // 計算亮度
            double luminance = 0.2126 * daBackground.ScR + 0.7152 * daBackground.ScG + 0.0722 * daBackground.ScB;

            // Uses the linear 0–1 channels, weighting green most and ignoring alpha. Pure yellow
            // scores 0.2126 + 0.7152 = 0.9278, which is at least 0.45, so it gets black text.
            return luminance >= 0.45 ? Colors.Black : Colors.White;
        }

        /// <summary>
        /// 根據選的週期去調整上圖時間
        /// </summary>
        /// <param name="objTime"></param>
        /// <param name="enumIntervalType"></param>
        /// <param name="iInterval"></param>
        /// <returns></returns>
        public static DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval,
            bool bIsRealTime, List<TradingTimeInfo> arrTradingTimeInfo)
        {
            // Guards the divisions below against a zero interval.
            if (iInterval == 0)
            {
                iInterval = 1;
            }

            if (enumIntervalType == IntervalType.Second)
            {
                // 秒: 取多少秒的倍數(5秒線，秒數只能調到0,5,10,15...45,50,55)
                int iNumber = objTime.Second;
                if (iInterval != 1)
                {
                    // Rounds the second up: second 13 with interval 5 gives ceiling(2.6) × 5 = 15,
                    // adding 2 seconds. Second 58 gives 60, which carries into the next minute.
                    iNumber = (int)Math.Ceiling((decimal)objTime.Second / iInterval) * iInterval;
                }
                int iRemainder = iNumber - objTime.Second;

                return objTime.AddSeconds(iRemainder);
            }
            else
            {
                // 分: 如果是下半段的開始時間會出問題
                if (bIsRealTime)
                {
                    // 如果加一分鐘後不是交易時間，秒數調至0，分鐘加1
                    bool bIsPreTradeTime = CanDraw(arrTradingTimeInfo, objTime);
                    // A tick inside a session moves to the next whole minute. If that minute is
                    // outside every session, it steps back one. With a 13:45:00 close, a tick at
                    // 13:44:30 becomes 13:45:00 and is kept. A tick at 13:45:00 becomes 13:46:00,
                    // which is outside, so it returns to 13:45:00.
                    objTime = ConvertToMinTime(objTime);
                    if (bIsPreTradeTime && !CanDraw(arrTradingTimeInfo, objTime))
                    {
                        objTime = objTime.AddMinutes(-1);
                    }
                }
                else
                {
                    // History data only drops the seconds, so a bar keeps its own minute.
                    objTime = ConvertToZeroSecond(objTime);
                }

                // 取多少分鐘的倍數(5分線，分鐘只能調到0,5,10,15...45,50,55)
                int iRemainder = (int)Math.Ceiling((decimal)objTime.Minute / iInterval) * iInterval - objTime.Minute;

                // Rounds the minute up: minute 3 with 5-minute bars gives ceiling(0.6) × 5 − 3 =
                // 2, so 09:03 becomes 09:05. Minute 58 gives 60 − 58 = 2, carrying into the next
                // hour.
                return objTime.AddMinutes(iRemainder); ;
            }
        }

        public static DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval)
        {
            if (iInterval == 0)
            {
                iInterval = 1;
            }

            if (enumIntervalType == IntervalType.Second)
            {
                // 秒: 取多少秒的倍數(5秒線，秒數只能調到0,5,10,15...45,50,55)
                int iNumber = objTime.Second;
                if (iInterval != 1)
                {
                    iNumber = (int)Math.Ceiling((decimal)objTime.Second / iInterval) * iInterval;
                }

                int iRemainder = iNumber - objTime.Second;

                return objTime.AddSeconds(iRemainder);
            }
            else
            {
                // 分: 如果秒數不是0就補到1分鐘
                if (objTime.Second != 0)
                {
                    // No session check here. 09:03:20 with 5-minute bars goes to 09:04:20, then
                    // 09:04:00, then 09:05:00, while 09:05:00 stays unchanged.
                    objTime = objTime.AddMinutes(1);
                }

                // 取多少秒的倍數，秒數調回0
                objTime = objTime.AddSeconds(objTime.Second * -1);

                // 取多少分鐘的倍數(5分線，分鐘只能調到0,5,10,15...45,50,55)
                int iRemainder = (int)Math.Ceiling((decimal)objTime.Minute / iInterval) * iInterval - objTime.Minute;

                return objTime.AddMinutes(iRemainder);
            }
        }
    }
}
