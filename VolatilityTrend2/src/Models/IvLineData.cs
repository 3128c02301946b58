/*
 * Extends LineData with a second value. IsIvOut compares the two doubles exactly, so any
 * difference, even from rounding, counts as out. Clone copies all three fields into a new
 * IvLineData, and ToString appends IvOutValue to the base text.
 */
using System;

namespace VolatilityTrend2.Models
{
    public class IvLineData : LineData, ICloneable
    {
        /// <summary>
        /// 決定 Spnner 的值
        /// </summary>
        public Double IvOutValue { get; set; }

        /// <summary>
        /// 數值與 Spinner 的值是否一致
        /// </summary>
        public bool IsIvOut => Value == IvOutValue ? false : true;

        public override string ToString()
        {
            return $"{base.ToString()}, IvOut:{IvOutValue}";
        }

        public override object Clone()
        {
            return new IvLineData()
            {
                TradeingTime = this.TradeingTime,
                Value = this.Value,
                IvOutValue = this.IvOutValue
            };
        }
    }
}
