namespace IntercommoditySpread.Enums
{
    /// <summary>
    /// 订阅数据的类型
    /// </summary>
    public enum SubscriptionType
    {
        /// <summary>
        /// 隐波
        /// </summary>
        Iv,
        
        /// <summary>
        /// 基础数据，比如底层，期权的价格，delta等
        /// </summary>
        K
    }
}
