using System;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 補值資訊
    /// </summary>
    internal class ReplenishInfo
    {
        /// <summary>
        /// 最後更新的時間
        /// </summary>
        public DateTime LastTime { get; set; }

        /// <summary>
        /// 最後的 IV
        /// </summary>
        public double LastIV { get; set; }
    }
}
