/*
 * Holds the last timestamp together with the last IV, LastCallD, LastPutD and trading price
 * values.
 */
using System;

namespace VolatilityTrend2.Models
{
    class ReplenishInfo
    {
        public DateTime LastTime { get; set; }
        public double LastIV { get; set; }
        public double LastCallD { get; set; }
        public double LastPutD { get; set; }
        public double LastTradingPrice { get; set; }
    }
}
