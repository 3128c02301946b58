/*
 * Tracks paging state for one piecewise history query: its key, the position reached, and whether
 * a query is in progress.
 */
namespace SellAndBuyDev.Models
{
    public class SubHistoryInfo
    {
        /// <summary>分段歷史資料鍵</summary>
        public string PiecewiseKey { get; set; }
        /// <summary>查詢位置</summary>
        public int QueryIndex { get; set; }
        /// <summary>是否查詢中</summary>
        public bool IsQuerying { get; set; }
    }
}
