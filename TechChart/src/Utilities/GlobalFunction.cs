/*
 * Shared static helpers for the chart: dictionary lookup with a fallback, string-to-color and
 * contrast-color conversion, number formatting by tick size, and small symbol and month text
 * changes. The time routines build on each other. CanDraw tests a time of day against a list of
 * trading sessions, and TryGetDrawableTime uses CanDraw and ConvertToMinTime to snap a time to the
 * minute a point is drawn at. GetLocalTime, GetSymbolSubTimes and GetTimeNow turn packed integers,
 * the holiday calendar from TechChartModule.QuoteService, and server clock strings into DateTime
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using TechChart.Enums;
using TechChart.Models;

namespace TechChart.Utilities
{
    static class GlobalFunction
    {
        /// <summary>
        /// 安全得到Map中值
        /// </summary>
        /// <param name="mapSetting">字典</param>
        /// <param name="strKey">Key</param>
        /// <param name="strDefault">沒有這個Key時候的預設值</param>
        /// <returns>有這個Key時候回傳這個Key的值，否則回傳預設值</returns>
        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            // A null key makes Dictionary throw ArgumentNullException. A key that is present with
            // a null value returns null, not the default.
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            return strDefault;
        }


        /// <summary>
        /// 轉換月份格式(從格式YYYYMM=>YYMM)
        /// </summary>
        /// <param name="strMonth">YYYYMM</param>
        /// <returns>YYMM</returns>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }
            // Drops the first two characters whatever the length, so "123456" gives "3456" and a
            // two-character input gives "".
            return strMonth.Substring(2, strMonth.Length - 2);
        }

        /// <summary>
        /// 把字串轉成 Color
        /// </summary>
        /// <param name="colorString">色碼</param>
        /// <returns>Color</returns>
        public static System.Windows.Media.Color GetStringColor(this string colorString)
        {
            // Any string containing '#' anywhere passes this check, and ConvertFromString throws a
            // FormatException for text it cannot parse. Otherwise the result is the default Color,
            // with all four channels zero.
            if (string.IsNullOrEmpty(colorString) || !colorString.Contains("#"))
            {
                return new System.Windows.Media.Color();
            }

            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorString);
        }

        /// <summary>
        /// 確認目前時間是否在開盤時間
        /// </summary>
        /// <param name="arrTradingTimeInfo">交易時間點</param>
        /// <param name="daTime">時間</param>
        /// <returns>true: 開盤中, false: 非開盤時間</returns>
        public static bool CanDraw(List<TradingTimeModel> arrTradingTimeInfo, DateTime daTime)
        {
            // Locks on the list object itself, so code that changes the same list must lock that
            // object too for this to exclude it.
            lock (arrTradingTimeInfo)
            {
                for (int rowIndex = 0; rowIndex < arrTradingTimeInfo.Count; rowIndex++)
                {
                    int openTime = arrTradingTimeInfo[rowIndex].OpenTime.Hour * 10000 + arrTradingTimeInfo[rowIndex].OpenTime.Minute * 100 + arrTradingTimeInfo[rowIndex].OpenTime.Second;
                    int closeTime = arrTradingTimeInfo[rowIndex].CloseTime.Hour * 10000 + arrTradingTimeInfo[rowIndex].CloseTime.Minute * 100 + arrTradingTimeInfo[rowIndex].CloseTime.Second;
                    // Times are packed as HHMMSS integers, so 08:45:00 is 84500. The current time
                    // drops its seconds: 13:45:30 becomes 134500 and still matches a close of
                    // 134500.
                    int nowTime = daTime.Hour * 10000 + daTime.Minute * 100;

                    if (openTime < closeTime)
                    {
                        if (openTime <= nowTime && nowTime <= closeTime)
                        {
                            return true;
                        }
                        continue;
                    }

                    // Open not before close means a session that crosses midnight. For example,
                    // with open 150000 and close 50000, a time of 230000 passes the first test and
                    // 30000 passes the second. When open equals close, this branch accepts every
                    // time, and an empty list returns false.
                    if (openTime <= nowTime || nowTime <= closeTime)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 凍結前資料顯示的時間
        /// </summary>
        /// <param name="arrTradingTimeInfo">交易時間點</param>
        /// <param name="daTime">時間</param>
        /// <param name="isNightTrade">是否夜間交易</param>
        /// <param name="periodType">K線時間</param>
        /// <param name="symbol">商品</param>
        /// <param name="daDrawableTime">可繪製時間</param>
        /// <returns>true: 開盤時間, false: 非開盤時間</returns>
        public static bool TryGetDrawableTime(List<TradingTimeModel> arrTradingTimeInfo, DateTime daTime, bool isNightTrade, PeriodType periodType, string symbol, out DateTime daDrawableTime)
        {
            daDrawableTime = daTime;

            // 確認是否為交易時間
            if (CanDraw(arrTradingTimeInfo, daTime))
            {
                //修改自動從最後分時開始的時候有時候會少顯示一個點的問題
                if (!CanDraw(arrTradingTimeInfo, daTime.AddMinutes(1)))
                {
                    // When the next minute is outside every session, this is the last minute. The
                    // time is cut to its minute instead of rounded up, so the point is not placed
                    // past the close.
                    daDrawableTime = daTime.AddSeconds(-daTime.Second);
                }
                else
                {
                    // For example, 10:15:30 becomes 10:16:00.
                    daDrawableTime = ConvertToMinTime(daTime);
                }

                // 資料為日K時，todayDailyData 需補上正確日期
                if (periodType == PeriodType.OneDay)
                {
                    // Only hours 19 and later move forward. The day then advances past each date
                    // that IsHoliday reports for the symbol, and the time of day is discarded
                    // below.
                    if (isNightTrade && daTime.Hour > 18)
                    {
                        daTime = daTime.AddDays(1);
                        while (TechChartModule.QuoteService.IsHoliday(daTime.ToString("yyyyMMdd"), symbol))
                        {
                            daTime = daTime.AddDays(1);
                        }
                    }

                    daDrawableTime = daTime.Date;
                }

                return true;
            }

            // Outside all sessions, daDrawableTime keeps the unchanged input.
            return false;
        }

        /// <summary>
        /// 將UTC時間轉換為Local操作系統内的時間
        /// </summary>
        /// <param name="iDate">UTC的日期</param>
        /// <param name="iTime">UTC的時間</param>
        /// <param name="formatDay">顯示日K格式</param>
        /// <param name="objDateTime">轉換後的時間</param>
        /// <returns>轉換成功或是失敗</returns>
        public static bool GetLocalTime(int iDate, int iTime, bool formatDay, out DateTime objDateTime)
        {
            try
            {
                // Both zero is treated as no value and returns the local current time with false.
                if (iDate == 0 && iTime == 0)
                {
                    objDateTime = DateTime.Now;
                    return false;
                }

                string strDate = iDate.ToString();
                string strTime = "";
                // iDate is read as yyyyMMdd digits. With fewer than eight digits, the raw number
                // text is passed to DateTime.Parse unchanged.
                if (strDate.Length >= 8)
                {
                    strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                }
                // iTime is HHMMSS, so 93005 gives "09:30:05". Digits above the sixth are dropped
                // by the % 100 on the hour.
                strTime = string.Format("{0:00}:{1:00}:{2:00}", (iTime / 10000) % 100, (iTime / 100) % 100, iTime % 100);

                // The parsed value is marked as UTC before ToLocalTime, so it shifts by the
                // machine's offset. With formatDay, the local date is kept, not the UTC date.
                DateTime objLocalDateTime = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                objDateTime = objLocalDateTime.ToLocalTime();

                if (formatDay)
                {
                    objDateTime = objDateTime.Date;
                }
                return true;
            }
            catch (Exception)
            {
            }

            // Any parse or conversion exception ends here, returning the local current time and
            // false.
            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>
        /// 取得之前交易日分時時間
        /// </summary>
        /// <param name="symbol">商品</param>
        /// <param name="endTime">分時結束時間</param>
        /// <param name="days">天數</param>
        /// <returns>起始,結束時間</returns>
        public static Tuple<DateTime, DateTime> GetSymbolSubTimes(string symbol, DateTime endTime, int days)
        {
            int count = 0;
            endTime = endTime.Date;

            //找到最近交易日
            while (TechChartModule.QuoteService.IsHoliday(endTime.ToString("yyyyMMdd"), symbol))
            {
                // Steps back over holidays so both ends are anchored on the latest trading day at
                // or before endTime's date.
                endTime = endTime.AddDays(-1);
            }

            DateTime startTime = endTime;
            // The end is 23:00 of that anchor trading day.
            endTime = endTime.AddHours(23);

            // 判斷 days 有無在往前多跑
            while (count < days - 1)
            {
                // Counts days-1 further trading days back, skipping holidays. With days of 1 or
                // less, start stays on the anchor day. With days of 3 and no holidays, start lands
                // two days before the anchor.
                startTime = startTime.AddDays(-1);
                if (!TechChartModule.QuoteService.IsHoliday(startTime.ToString("yyyyMMdd"), symbol))
                {
                    count++;
                }
            }

            return new Tuple<DateTime, DateTime>(startTime, endTime);
        }

        /// <summary>
        /// 轉換商品報價價格精度
        /// </summary>
        /// <param name="dValue">報價價格</param>
        /// <param name="dTickSize">價格跳動最小數</param>
        public static string ConvertValueByTickSize(decimal dValue, decimal dTickSize)
        {
            // Decimal places come from the tick size's text, and decimal keeps trailing zeros. A
            // tick of 0.05 gives 2, 0.050 gives 3, and an integer tick gives 0. So a value of 1.5
            // with tick 0.05 formats as "1.50".
            string[] strTickSize = dTickSize.ToString().Split('.');
            int iDecimalPoint = 0;
            if (strTickSize.Length > 1)
            {
                iDecimalPoint = strTickSize[1].Length;
            }

            return dValue.ToString(string.Format("f{0}", iDecimalPoint));
        }

        /// <summary>
        /// 轉換成月選標記商品
        /// </summary>
        /// <param name="strSymbolF">原始Symbol</param>
        /// <param name="strUnderlying">原始Symbol</param>
        public static string GetUSymbol(string strSymbolF, string strUnderlying)
        {
            // Only when both strings are equal is "U_" inserted after the fifth character, so
            // "ABCDEFG" becomes "ABCDEU_FG". An equal string shorter than five characters makes
            // Insert throw.
            if (strSymbolF == strUnderlying)
            {
                strSymbolF = strSymbolF.Insert(5, "U_");
            }
            return strSymbolF;
        }

        /// <summary>
        /// 將DateTime 轉成分鐘
        /// </summary>
        public static DateTime ConvertToMinTime(DateTime daTime)
        {
            // Always adds a minute, even when seconds are already zero, so 10:15:00 becomes
            // 10:16:00. Milliseconds are not removed.
            daTime = daTime.AddSeconds(daTime.Second * (-1));
            daTime = daTime.AddMinutes(1);
            return daTime;
        }

        /// <summary>
        /// 取得目前時間
        /// </summary>
        /// <returns>目前時間</returns>
        public static DateTime GetTimeNow()
        {
            string date = TechChartModule.GobalSetting.GetServerDate();
            string time = TechChartModule.GobalSetting.GetServerTime();

            // The server date needs at least eight characters in yyyyMMdd order. The time string
            // is appended as is, and the whole text is parsed with the current culture.
            return DateTime.Parse(date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2) + " " + time);
        }

        /// <summary>
        /// 幾近相等
        /// </summary>
        public static bool AlmostEqual(this double a, double b)
        {
            // An absolute tolerance of 1e-7, independent of the size of a and b.
            return Math.Abs(a - b) <= 1e-7;
        }

        /// <summary>
        /// 計算前景色彩
        /// </summary>
        public static Color CalculateForegroundColor(this Color daBackground)
        {
            // A weighted sum of the linear scRGB channels is compared with 0.45. Pure blue gives
            // 0.0722 and gets white text; pure green gives 0.7152 and gets black.
            if (((0.4126 * daBackground.ScR + 0.7152 * daBackground.ScG + 0.0722 * daBackground.ScB)
                   < 0.45))
            {
                return Colors.White;
            }
            return Colors.Black;
        }
    }
}
