/*
 * Holds one trading session as an open and a close time; ToString prints both using default
 * DateTime formatting.
 */
using System;

namespace VolatilityTrend2.Models
{
    public class TradingTimeInfo
    {
        /// <summary>
        /// 開盤時間
        /// </summary>
        public DateTime OpenTime { get; set; }
        /// <summary>
        /// 收盤時間
        /// </summary>
        public DateTime CloseTime { get; set; }

        public override string ToString()
        {
            return string.Format("OpebTime:{0}, CloseTime:{1}", OpenTime, CloseTime);
        }
    }
}
