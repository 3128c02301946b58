/*
 * Static helpers shared by the module. Several rely on QuikVolModule globals: GetTimeNow reads the
 * server clock, and T joins its parts with dots into a key for the language support, which
 * GetIVTypeByLineName uses to match localized line names.
 */
using QuikVol.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace QuikVol.Utilities
{
  static class GlobalFunctions
  {
    /// <summary>
    /// Reads date as yyyyMMdd and time as HHmmss, treats them as UTC and converts to local time;
    /// e.g. 20250422 and 91501 give 2025/04/22 09:15:01 UTC. Both zero, or a failed parse, return
    /// false with the current local time.
    /// </summary>
    public static bool GetLocalTime(int date, int time, out DateTime dateTime)
    {
      try
      {
        if (date != 0 || time != 0)
        {
          string strDate = date.ToString();
          string strTime = "";
          if (strDate.Length >= 8)
          {
            strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
          }
          // Splits the packed time: time / 10000 % 100 is hours, time / 100 % 100 minutes and time
          // % 100 seconds.
          strTime = string.Format("{0:00}:{1:00}:{2:00}", time / 10000 % 100, time / 100 % 100, time %100);
          DateTime time2 = DateTime.Parse(strDate + " " + strTime);

          DateTime newDateTime = DateTime.SpecifyKind(time2, DateTimeKind.Utc);

          dateTime = newDateTime.ToLocalTime();

          return true;
        }
      }
      catch(Exception)
      {

      }

      dateTime = DateTime.Now;
      return false;
    }
    public static DateTime GetTimeNow()
    {
      string date = QuikVolModule.GobalSetting.GetServerDate();
      string time = QuikVolModule.GobalSetting.GetServerTime();
      // Expects an eight-digit yyyyMMdd server date; the server time text is appended unchanged.
      return DateTime.Parse(date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2) + " " + time);
    }
    public static string GetSafeMapData(this System.Collections.Generic.Dictionary<string, string> mapSetting, string strKey, string strDefault = "")
    {
      if (mapSetting.ContainsKey(strKey))
    return mapSetting[strKey];
      return strDefault;
    }

    public static string ConvertMonthDisplay(this string m)
    {
      if (string.IsNullOrEmpty(m) || m.Length < 2)
        return "";
      // Drops the first two characters, e.g. 202504 becomes 2504; input shorter than two
      // characters gives an empty string.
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
        // Unparseable color text falls back to red.
        return Colors.Red;
      }
    }

    public static bool CheckVarietyIsTXWeek(this string variety)
    {
      if ((variety == "TX1") || (variety == "TX2") || (variety == "TX3") || (variety == "TX4") || (variety == "TX5"))
        return true;
      if ((variety == "MX1") || (variety == "MX2") || (variety == "MX3") || (variety == "MX4") || (variety == "MX5"))
        return true;
      return false;
    }

    public static string T(params string[] strings)
    {
      return QuikVolModule.LanguageSupport.GetString(string.Join(".", strings));
    }

    /// <summary>
    /// Each step draws a target within 5 of center and moves current 1 percent of the way toward
    /// it; only the stored output is clamped to center plus or minus range, so current can wander
    /// past the bounds.
    /// </summary>
    public static List<double> GenerateFakeData(int count, double center, Random rand, double range = 1)
    {
      List<double> result = new List<double>();
      double current = center;
      double alpha = 0.01; // smoothing factor，越低越平滑

      for (int i = 0; i < count; i++)
      {
        // 讓每次跳動值從「當前值」開始受 center 拉動
        double target = center + (rand.NextDouble() - 0.5) * 10;

        // 移動平均法（往 target 靠近）
        current = current + alpha * (target - current);

        double clamped = Math.Max(center - range, Math.Min(center + range, current));
        result.Add(clamped);
      }

      return result;
    }
    public static List<double> GenerateFakeData(int count, double center, double range = 1)
    {
      return GenerateFakeData(count, center, new Random(), range);
    }

    /// <summary>
    /// Checks run in order and the first substring match wins; anything unmatched maps to
    /// IVType.ATM.
    /// </summary>
    internal static IVType GetIVTypeByLineName(string lineName)
    {
      if (lineName.Contains(GlobalDefine.IV_TYPE_10D_PUT))
        return IVType.PIV10D;
      if (lineName.Contains(GlobalDefine.IV_TYPE_10D_CALL))
        return IVType.CIV10D;

      if (lineName.Contains(GlobalDefine.IV_TYPE_25D_PUT))
        return IVType.PIV25D;
      if (lineName.Contains(GlobalDefine.IV_TYPE_25D_CALL))
        return IVType.CIV25D;

      // These names are matched in their localized form from T, not as the raw constants.
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_CIIV1)))
        return IVType.CIIV1;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_CIIV2)))
        return IVType.CIIV2;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_CIIV3)))
        return IVType.CIIV3;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_CRIV1)))
        return IVType.CRIV1;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_CRIV2)))
        return IVType.CRIV2;

      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_PIIV1)))
        return IVType.PIIV1;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_PIIV2)))
        return IVType.PIIV2;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_PIIV3)))
        return IVType.PIIV3;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_PRIV1)))
        return IVType.PRIV1;
      if (lineName.Contains(T("QuikVol", GlobalDefine.IV_TYPE_PRIV2)))
        return IVType.PRIV2;
      return IVType.ATM;
    }
  }
}
