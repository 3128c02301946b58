/*
 * Turns JSON snapshots into one time series per key: Parse reads the dm timestamp and the u object
 * of numbers, and ProcessSmileDataList sorts snapshots by time and appends each entry to its key's
 * list, so each list ends up in time order.
 */
using Newtonsoft.Json.Linq;
using QuikVol.Models;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuikVol.Utilities
{
  static class SmileDataUtil
  {
    internal static SmileData Parse(string jsonString)
    {
      /*
        "dm": 20250422091501,
        "u": {
          "TX&202504": 22017,
          "TXO10F&202504": 22016
        }
       */
      // 解析 JSON 字串
      var jObject = JObject.Parse(jsonString);
      return new SmileData
      {
        Time = jObject["dm"].Value<long>(),
        UnderlyingIvMap = jObject["u"].ToObject<Dictionary<string, double>>()
      };
    }

    /// <summary>
    /// Sorts the caller's list in place.
    /// </summary>
    internal static Dictionary<string, List<IvSmileData>> ProcessSmileDataList(List<SmileData> smileDataList)
    {
      // 按時間排序
      smileDataList.Sort((x, y) => x.Time.CompareTo(y.Time));

      // 遍歷並轉換資料結構
      var seriesDataMap = new Dictionary<string, List<IvSmileData>>();
      foreach (var dataPoint in smileDataList)
      {
        // 將時間戳轉成 DateTime
        var time = DateTime.ParseExact(dataPoint.Time.ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToLocalTime();

        // 遍歷標的參考指數
        foreach (var underlying in dataPoint.UnderlyingIvMap)
        {
          var symbol = underlying.Key;
          var iv = underlying.Value;

          // 初始化如果沒有的 symbol
          if (!seriesDataMap.ContainsKey(symbol))
          {
            seriesDataMap[symbol] = new List<IvSmileData>();
          }

          // 將資料加入結構
          seriesDataMap[symbol].Add(new IvSmileData
          {
            Symbol = symbol,
            Time = time,
            Iv = iv
          });
        }
      }
      return seriesDataMap;
    }
  }
}
