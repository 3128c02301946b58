/*
 * A chart point that also holds an extrapolated IV value; IsIvOut reports the point as
 * extrapolated when Value and IvOutValue differ by 0.0001 or more.
 */
using Prism.Mvvm;
using System;
using M2UIControl.Models;

namespace QuikVol.Models
{
  public class IvLineData : PointData
  {
    /// <summary>
    /// 外插值。
    /// </summary>
    public double IvOutValue { get; set; }
    /// <summary>
    /// 判斷是否為外插的資料
    /// </summary>
    public bool IsIvOut { get { return !AreEqual(Value,IvOutValue); } }
    public override string ToString()
    {
      return $"{base.ToString()}, IvOut:{IvOutValue}";
    }

    // 比較兩個 double 是否近似相等
    private bool AreEqual(double a, double b)
    {
      // E.g. 0.2500 and 0.25005 differ by 0.00005, so they count as equal; NaN in either makes
      // them unequal.
      return Math.Abs(a - b) < 0.0001; // 誤差允許範圍
    }

    public override object Clone()
    {
      return new IvLineData
      {
        Value = this.Value,
        IvOutValue = this.IvOutValue,
        TradeingTime = this.TradeingTime
      };
    }
  }
}
