using System.Collections.ObjectModel;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 顯示到Toolbar區，在VolCurveManagerModule設定，讓VCM的ViewModel可以使用
    /// </summary>
    public class VCMToolbar
    {
        /// <summary>
        /// 是否為股票分割
        /// </summary>
        public bool IsDisplayStockSplit { get; set; }
        /// <summary>
        /// 是否顯示股票分割
        /// </summary>
        public bool IsVisibleStockSplitControl { get; set; }
        /// <summary>
        /// 月份下拉選單的清單
        /// </summary>
        public ObservableCollection<object> MonthList { get; set; }
    }
}
