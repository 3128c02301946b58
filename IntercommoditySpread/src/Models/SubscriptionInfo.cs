/*
 * Subscription state for one chart line: symbol, data type, the per-line piecewise key, and the
 * QueryIndex and IsQuerying fields for batched requests. ChartManager creates one per line with a
 * new Guid key.
 */
using IntercommoditySpread.Enums;

namespace IntercommoditySpread.Models
{
    public class SubscriptionInfo
    {
        public string Symbol { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
        
        /// <summary>
        /// 分段订阅一律使用这个key，用于针对某一个合约的分段请求
        /// 会随着图线的增或删而新建或删除，当然，切换的时候也会重新构建
        /// </summary>
        public string PiecewiseKey { get; set; }

        /// <summary>
        /// 每次批量请求的答复索引
        /// </summary>
        public int QueryIndex { get; set; }
        
        /// <summary>
        /// 是否正在请求中
        /// 若已经发送了一个请求，在答复返回前，不能发送新的请求
        /// </summary>
        public bool IsQuerying { get; set; }

        public override string ToString()
        {
            // Renders all five properties on one line of text.
            return $"Symbol: {Symbol}, SubscriptionType: {SubscriptionType}, QueryIndex: {QueryIndex}, " +
                $"PiecewiseKey: {PiecewiseKey}, IsQuerying: {IsQuerying}";
        }
    }
}
