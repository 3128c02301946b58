/*
 * Static helpers for converting server date and time values, looking up settings, and parsing
 * text. GetLocalTime and ConvertStringToColor catch every exception and return a fallback value
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SellAndBuyDev.Models;
using static SellAndBuyDev.SellAndBuyDevModule;

namespace SellAndBuyDev.Utilities
{
    public static class GlobalFunctions
    {

        public static bool GetLocalTime(int date, int time, out DateTime dateTime)
        {
            try
            {
                // If date and time are both zero, the method skips parsing and returns false with
                // the current local time.
                if (date != 0 || time != 0)
                {
                    string strDate = date.ToString();
                    string strTime = "";
                    // An eight-digit yyyyMMdd value gets slashes after its fourth and sixth
                    // digits. Shorter values are passed to Parse unchanged.
                    if (strDate.Length >= 8)
                    {
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    }
                    // Splits an HHmmss integer into two-digit parts. For example, 93015 becomes
                    // "09:30:15". Digits above the hour are dropped by `% 100`.
                    strTime = $"{((time / 10000) % 100):00}:{((time / 100) % 100):00}:{((time) % 100):00}";

                    // The parsed value is marked as UTC and then converted to the machine's local
                    // zone. A parse failure falls through to the false return.
                    DateTime gmt = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                    dateTime = gmt.ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            dateTime = DateTime.Now;
            return false;
        }

        public static DateTime GetTimeNow()
        {
            string date = GobalSetting.GetServerDate();
            string time = GobalSetting.GetServerTime();
            // Takes the first eight characters of the server date as yyyyMMdd and adds the server
            // time text unchanged. The result keeps an unspecified kind. A date shorter than eight
            // characters, or text that cannot be parsed, throws here.
            return DateTime.Parse(date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2) + " " + time);
        }

        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault = "")
        {
            // A missing key returns strDefault, which is an empty string unless the caller gives
            // one.
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            else
            {
                return strDefault;
            }
        }

        public static string ConvertMonthDisplay(string m)
        {
            if (string.IsNullOrEmpty(m) || m.Length < 2)
            {
                return "";
            }
            // Drops the first two characters. For example, "AB12" becomes "12", and a string
            // exactly two characters long becomes "".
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
                // Any conversion error, such as an unknown colour name, falls back to green.
                return Colors.Green;
            }
        }
    }
}
