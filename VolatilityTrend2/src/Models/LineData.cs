/*
 * A timestamped double value. Clone is virtual so a subclass can return its own type with its
 * extra fields copied, and ToString prints both fields.
 */
using System;

namespace VolatilityTrend2.Models
{
    public class LineData : ICloneable
    {
        public DateTime TradeingTime { get; set; }
        public Double Value { get; set; }
        public virtual object Clone() 
        {
            return new LineData() { TradeingTime = TradeingTime, Value = Value };
        }

        public override string ToString()
        {
            return $"Time:{TradeingTime}, Value:{Value}";
        }
    }
}
