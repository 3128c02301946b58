/*
 * Small shared helpers. They convert integer date and time values, read as UTC, into local time,
 * and build the current time from server date and time strings. They also provide a dictionary
 * lookup with a default, trim a month string, and parse colors with a green fallback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace IntercommoditySpread.Utilities
{
    public static class GlobalFunctions
    {
        public static bool GetLocalTime(int date, int time,out DateTime dateTime)
        {
            try
            {
                // Zero for both date and time counts as no value and takes the failure path.
                if (date!=0||time!=0)
                {
                    var strDate = date.ToString();
                    var strTime = "";

                    // A date shorter than eight digits is passed to DateTime.Parse unchanged. A
                    // parse failure lands in the catch and returns false.
                    if (strDate.Length >= 8)
                    {
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    }

                    // Splits hhmmss digits: for example, 93005 gives 9, 30 and 5, formatted
                    // "09:30:05".
                    strTime = string.Format("{0:00}:{1:00}:{2:00}", time / 10000 % 100, time / 100 % 100, time % 100);
                
                    // 指定为UTC时间
                    var dateTimeUtc = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);

                    // 返回本地时间
                    dateTime = dateTimeUtc.ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            
            // On failure, the out value is the current local time and the result is false.
            dateTime = DateTime.Now;
            return false;
        }
        
        public static DateTime GetTimeNow()
        {
            var date = IntercommoditySpreadModule.GobalSetting.GetServerDate();
            var time = IntercommoditySpreadModule.GobalSetting.GetServerTime();
            // Slashes are inserted into the first eight characters of the server date, and the
            // server time string is appended as is. A date shorter than eight characters makes
            // Substring throw.
            return DateTime.Parse(date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2) + " " + time);
        }
        
        public static string GetSafeMapData(this Dictionary<string, string> mapSetting, string strKey, string strDefault = "")
        {
            // A missing key returns strDefault, which is the empty string unless given.
            return mapSetting.ContainsKey(strKey) ? mapSetting[strKey] : strDefault;
        }
        
        /// <summary>
        /// API的月份转换为R7的显示
        /// </summary>
        public static string ConvertMonthDisplay(string m)
        {
            // Null, empty or one-character input returns the empty string.
            if (string.IsNullOrEmpty(m) || m.Length < 2)
            {
                return "";
            }
            
            // Drops the first two characters: a four-character value keeps its last two, and a
            // two-character value gives the empty string.
            return m.Substring(2);
        }

        public static Color ConvertStringToColor(string c)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(c);
            }
            catch
            {
                // Any exception during conversion yields green.
                return Colors.Green;
            }
        }
    }
}
