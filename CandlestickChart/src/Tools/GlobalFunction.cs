/*
 * Static helpers that turn integer date and time pairs into local DateTime values, pack a DateTime
 * into an int, slice fields out of dot-separated spread strings, search the visual tree and format
 * colours as hex. The spread parsers first strip a header prefix, then split on dots or on ".C.",
 * and rethrow any indexing or conversion exception.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace CandlestickChart.Tools
{
  static class GlobalFunction
  {
    /// <summary>
    /// 시간계산
    /// </summary>
    public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
    {
      try
      {
        // If both values are zero there is no timestamp. That case and any parse failure return
        // false with DateTime.Now as the output.
        if (iDate != 0 || iTime != 0)
        {
          string strDate = iDate.ToString();
          string strTime = "";

          // yyyyMMdd becomes yyyy/MM/dd, and shorter values go to Parse unchanged. iTime is
          // hhmmss, so 93015 gives 09:30:15.
          if (strDate.Length >= 8) strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);

          int hh = iTime / 10000 % 100;
          int min = iTime / 100 % 100;
          int sec = iTime % 100;


          strTime = string.Format("{0:00}:{1:00}:{2:00}", hh, min, sec);

          // The parsed value is treated as UTC and converted to the machine's local zone.
          DateTime dtDate = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);

          objDateTime = dtDate.ToLocalTime();
          return true;
        }
      }
      catch (Exception)
      {

      }

      objDateTime = DateTime.Now;

      return false;
    }

    public static int GetIntDate(DateTime dateTime)
    {
      // The default DateTime maps to 0, the value that GetLocalTime reads as missing.
      if (dateTime == default(DateTime))
        return 0;
      return dateTime.Year * 1000000 + dateTime.Month * 10000 + dateTime.Day * 100 + dateTime.Hour + dateTime.Minute;
    }

    public static string FullSpreadToSimpleSymbol(string header, string fullSpread)
    {
      try
      {
        fullSpread = fullSpread.Replace(header, "");
        // Returns the first half of what remains after the header is removed. For an odd length
        // such as 7, Substring(0, 3) puts the middle character in the dropped half.
        return fullSpread.Substring(0, (fullSpread.Length / 2));
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static double FullSpreadToPriceDouble(string header, string fullSpread)
    {
      try
      {
        fullSpread = fullSpread.Replace(header, "");
        // The text after ".C." is split on the first dot-field of the text before it, and the
        // leading piece is parsed as the price.
        string[] parse = Regex.Split(fullSpread, @"\.C\.");
        double price = Convert.ToDouble(Regex.Split(parse[1], parse[0].Split('.')[0]).FirstOrDefault());
        return price;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static string FullSpreadToPriceString(string header, string fullSpread)
    {
      try
      {
        fullSpread = fullSpread.Replace(header, "");
        string[] parse = Regex.Split(fullSpread, @"\.C\.");
        string price = Regex.Split(parse[1], parse[0].Split('.')[0]).FirstOrDefault() ?? "";
        return price;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static string FullSpreadToYearAndMonthString(string header, string fullSpread)
    {
      try
      {
        fullSpread = fullSpread.Replace(header, "");
        // Takes the fifth dot-separated field. With fewer than five fields this throws
        // IndexOutOfRangeException.
        var month = fullSpread.Split('.')[4];
        return month;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static int FullSpreadToYearAndMonthInt(string header, string fullSpread)
    {
      try
      {
        fullSpread = fullSpread.Replace(header, "");
        var month = Convert.ToInt32(fullSpread.Split('.')[4]);
        return month;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static T GetChildOfType<T>(DependencyObject depObj)
    where T : DependencyObject
    {
      try
      {
        if (depObj == null) return null;

        // Depth-first: each child and then its whole subtree are checked before the next sibling,
        // so the first match in that order wins.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          var child = VisualTreeHelper.GetChild(depObj, i);

          var result = (child as T) ?? GetChildOfType<T>(child);
          if (result != null) return result;
        }
        return null;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static string HexConverter(Color c)
    {
      try
      {
        // Alpha is dropped, so R=255, G=128, B=0 gives #FF8000.
        return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
