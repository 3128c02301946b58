using System;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 交易時間內容
    /// </summary>
    public class TradingTimeInfo
    {
        /// <summary>
        /// 開啟時間
        /// </summary>
        public DateTime OpenTime { get; set; }
        /// <summary>
        /// 關閉時間
        /// </summary>
        public DateTime CloseTime { get; set; }
    }
}
