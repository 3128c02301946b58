/*
 * A timestamped value; Value starts as NaN, not zero, until it is assigned.
 */
using System;

namespace IntercommoditySpread.Models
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
