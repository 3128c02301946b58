using System;

namespace M2UIControl.Models
{
    /// <summary>
    /// 交易時間
    /// </summary>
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

        /// <summary>
        /// Debug 印出訊息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // CanDraw reads only the hour, minute and second of both times; a CloseTime at or
            // before OpenTime means an overnight session.
            return string.Format("OpebTime:{0}, CloseTime:{1}", this.OpenTime, this.CloseTime);
        }
    }
}
