/*
 * Pairs a value with its trading time; Value starts as NaN until it is set.
 */
using System;

namespace QuikVol.Models
{
  internal class DataModel
  {
    public double Value { get; set; }
    public DateTime TradingTime { get; set; }

    public DataModel()
    {
      Value = double.NaN;
    }
  }
}
