using System.Collections.Generic;

namespace M2UIControl.Models
{
    /// <summary>
    /// 技術線專屬設定
    /// </summary>
    public class TechnicalCharSetting
    {
        /// <summary>
        /// 每秒圖
        /// </summary>
        public List<int> DaysForSec { get; set; }

        /// <summary>
        /// 分鐘圖
        /// </summary>
        public List<int> DaysForMin { get; set; }

        /// <summary>
        /// 日以上圖要顯示多少日
        /// </summary>
        public List<int> DaysForDay { get; set; }

        /// <summary>
        /// 交易時間
        /// </summary>
        public List<TradingTimeInfo> TradingTimeInfo { get; set; }
    }
}
