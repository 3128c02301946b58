using System;
using System.Collections.Generic;
using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 圖表更新的參數
    /// </summary>
    public class ChartHistoryUpdateArgs
    {
        /// <summary>
        /// 目前的模式
        /// </summary>
        public SelectionMode Mode { get; set; }
        /// <summary>
        /// 目前選的商品月份
        /// </summary>
        public string SelectedMonth { get; set; }
        /// <summary>
        /// 目前選的所有商品月份
        /// </summary>
        public List<string> DisplayMonth { get; set; }
        /// <summary>
        /// 最後更新的時間
        /// </summary>

        public DateTime Time { get; set; }
    }
}
