/*
 * Static helpers shared across the chart code: a dictionary lookup with a default, conversions for
 * month text, colors and tick-size number formats, and trading-time handling. CanDraw decides
 * whether a clock time falls inside any trading session. TryGetDrawableTime builds on CanDraw and
 * ConvertToMinTime to snap a time to the minute a chart point belongs to. GetLocalTime and
 * GetTimeNow turn numeric or server-supplied date and time values into DateTime. Two extension
 * methods compare doubles within a tolerance and pick a text color for a background.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SpreadTechChart.Models;
using static SpreadTechChart.SpreadTechChartModule;
using System.Windows;

namespace SpreadTechChart.Utilities
{
    internal static class GlobalFunction
    {
        /// <summary>
        /// 取得安全的字串
        /// </summary>
        /// <param name="mapSetting"></param>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            // A missing key yields strDefault; a stored value is returned as is, even when it is
            // empty.
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            return strDefault;
        }

        /// <summary>
        /// 傳入 strMonth, 回傳年月
        /// </summary>
        /// <param name="strMonth"></param>
        /// <returns></returns>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            // The first two characters are dropped; null, empty, one- and two-character inputs all
            // give an empty string.
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }
            return strMonth.Substring(2, strMonth.Length - 2);
        }

        public static Color GetStringColor(string colorString)
        {
            // Input without '#' gives the default Color, with every channel, alpha included, at
            // zero.
            if (string.IsNullOrEmpty(colorString) || !colorString.Contains("#"))
            {
                return new Color();
            }
            return (Color)ColorConverter.ConvertFromString(colorString);
        }

        /// <summary>
        /// 判斷目前是否在盤中時間
        /// </summary>
        /// <param name="arrTradingTimeInfo"></param>
        /// <param name="daTime"></param>
        /// <returns></returns>
        public static bool CanDraw(List<TradingTimeModel> arrTradingTimeInfo, DateTime daTime)
        {
            // The list itself is the lock object; the scan returns true on the first session
            // containing the time.
            lock (arrTradingTimeInfo)
            {
                for (int i = 0; i < arrTradingTimeInfo.Count; i++)
                {
                    // 轉換為可比大小的Int
                    int iOpenTime = arrTradingTimeInfo[i].OpenTime.Hour * 10000 + arrTradingTimeInfo[i].OpenTime.Minute * 100 + arrTradingTimeInfo[i].OpenTime.Second;
                    int iCloseTime = arrTradingTimeInfo[i].CloseTime.Hour * 10000 + arrTradingTimeInfo[i].CloseTime.Minute * 100 + arrTradingTimeInfo[i].CloseTime.Second;
                    // Seconds of daTime are ignored, so 13:45:59 counts as 134500 and still
                    // matches a close of 13:45:00.
                    int iTime = daTime.Hour * 10000 + daTime.Minute * 100;

                    // Open before close is a same-day session with inclusive ends. Otherwise the
                    // session crosses midnight: open 150000 and close 50000 accept 230000 and
                    // 30000 but not 100000. Equal open and close land here too, and then every
                    // time is accepted.
                    if (iOpenTime < iCloseTime)
                    {
                        // -----openTime-----currentTime------closeTime-----
                        if (!(iOpenTime <= iTime && iTime <= iCloseTime))
                        {
                            continue;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // -------currentTime-----------closeTime--------openTime--------
                        if (!(iOpenTime <= iTime || iTime <= iCloseTime))
                        {
                            continue;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 取得可繪對時間
        /// </summary>
        public static bool TryGetDrawableTime(List<TradingTimeModel> arrTradingTimeInfo, DateTime daTime, out DateTime daDrawableTime)
        {
            // Outside every session, daDrawableTime stays daTime and false is returned.
            daDrawableTime = daTime;
            if (GlobalFunction.CanDraw(arrTradingTimeInfo, daTime))
            {
                // If the next minute is out of session, daTime lies in the session's last minute
                // and only its seconds are cleared (13:45:20 → 13:45:00 for a 13:45 close);
                // otherwise it moves up to the next minute (10:15:30 → 10:16:00).
                if (GlobalFunction.CanDraw(arrTradingTimeInfo, daTime.AddMinutes(1)) == false)
                {
                    daDrawableTime = daTime.AddSeconds(-daTime.Second);
                }
                else
                {
                    daDrawableTime = GlobalFunction.ConvertToMinTime(daTime);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 確認時間轉換
        /// </summary>
        /// <param name="iDate"></param>
        /// <param name="iTime"></param>
        /// <returns></returns>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                // Both inputs zero means no time and returns false with DateTime.Now, as does any
                // parse failure caught below.
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    string strTime = ""; ;
                    // A yyyyMMdd number becomes yyyy/MM/dd; shorter numbers reach DateTime.Parse
                    // unchanged.
                    if (strDate.Length >= 8)
                    {
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    }
                    //TCore時間邏輯為 90 => 00090，因此必須補齊前位數。
                    strTime = string.Format("{0:00}:{1:00}:{2:00}", iTime / 10000 % 100, (iTime / 100) % 100, iTime % 100);
                    DateTime daTime = DateTime.Parse(strDate + " " + strTime);
                    // The parsed value is treated as UTC and converted to the machine's local
                    // time.
                    daTime = DateTime.SpecifyKind(daTime, DateTimeKind.Utc);
                    objDateTime = daTime.ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>
        /// 轉換為顯示格式
        /// </summary>
        /// <param name="strTickSize"></param>
        /// <returns></returns>
        public static string GetValueFormatByTickSize(string strTickSize)
        {
            // The digit count after the point sets the precision, e.g. "0.05" → "f2" and "1" →
            // "f0".
            string[] arrStr = strTickSize.Split('.');
            int strTickSizeLength = 0;
            if (arrStr.Length > 1)
            {
                strTickSizeLength = arrStr[1].Length;
            }
            return string.Format("f{0}", strTickSizeLength);
        }
        /// <summary>
        /// Formats the value with the same fixed-point digit count that GetValueFormatByTickSize
        /// derives; the double overload below does the same.
        /// </summary>
        public static string ConvertValueByTickSize(decimal dValue, string strTickSize)
        {
            string[] arrStr = strTickSize.Split('.');
            int strTickSizeLength = 0;
            if (arrStr.Length > 1)
            {
                strTickSizeLength = arrStr[1].Length;
            }
            return dValue.ToString(string.Format("f{0}",strTickSizeLength));
        }
        public static string ConvertValueByTickSize(double dValue, string strTickSize)
        {
            string[] arrStr = strTickSize.Split('.');
            int strTickSizeLength = 0;
            if (arrStr.Length > 1)
            {
                strTickSizeLength = arrStr[1].Length;
            }
            return dValue.ToString(string.Format("f{0}", strTickSizeLength));
        }

        public static string GetUSymbol(string strSymbolF, string strUnderlying)
        {
            if (strSymbolF == strUnderlying)
            {
                // Inserts "U_" at index 5 only when the symbol equals the underlying; the symbol
                // then needs at least five characters, or Insert throws.
                strSymbolF = strSymbolF.Insert(5, "U_");
            }
            return strSymbolF;
        }

        public static DateTime ConvertToMinTime(DateTime daTime)
        {
            // Clears the seconds (sub-second parts stay) and adds a minute, so a time already on
            // the minute still moves forward: 10:15:00 → 10:16:00.
            daTime = daTime.AddSeconds(daTime.Second * -1);
            daTime = daTime.AddMinutes(1);
            return daTime;
        }

        public static DateTime GetTimeNow()
        {
            // The server date must be yyyyMMdd; the parsed result is not converted between UTC and
            // local time, unlike GetLocalTime.
            string strServerDate = GobalSetting.GetServerDate();
            string strServerTime = GobalSetting.GetServerTime();
            return DateTime.Parse(strServerDate.Substring(0, 4) + "/" + strServerDate.Substring(4, 2) + "/" + strServerDate.Substring(6, 2) + " " + strServerTime);
        }
        public static bool AlmostEqual(this double a, double b)
        {
            // The tolerance is an absolute 1e-7, whatever the size of the operands.
            return Math.Abs(a - b) <= 0.0000001;
        }

        public static Color CalculateForegroundColor(this Color daBackground)
        {
            // A weighted sum of the scRGB channels below 0.45 counts as a dark background and gets
            // white text; anything else gets black.
            if (0.4126 * daBackground.ScR + 0.7152 * daBackground.ScG + 0.0722 * daBackground.ScB < 0.45)
            {
                return Colors.White;
            }
            return Colors.Black;
        }
    }
}
