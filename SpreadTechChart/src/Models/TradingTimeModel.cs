using System;

namespace SpreadTechChart.Models
{
    /// <summary>
    /// 交易时段信息
    /// </summary>
    public class TradingTimeModel
    {
        /// <summary>
        /// One trading session, from open to close.
        /// </summary>
        public DateTime OpenTime { get; set; }  // 开盘时间

        public DateTime CloseTime { get; set; } // 收盘时间
    }
}
