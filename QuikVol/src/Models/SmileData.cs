/*
 * SmileData holds one parsed snapshot, a numeric timestamp and a map from key to value;
 * IvSmileData is one point of a per-key series built by SmileDataUtil.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace QuikVol.Models
{
  class SmileData
  {
    /*
      "dm": 20250422091501,
      "u": {
        "TX&202504": 22017,
        "TXO10F&202504": 22016
      }
     */
    public long Time { get; set; }
    public Dictionary<string, double> UnderlyingIvMap { get; set; }
  }

  class IvSmileData
  {
    public string Symbol { get; set; }
    public DateTime Time { get; set; }
    public double Iv { get; set; }
  }
}
