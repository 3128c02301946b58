using System.ComponentModel;

namespace PositionAnalyzer.Enums
{
    /// <summary>
    /// 定价类型
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PriceType
    {
        /// <summary>
        /// 中间价MidPrice
        /// </summary>
        [Description("PositionAnalyzer.PriceType.MidPrice")]
        MidPrice,

        /// <summary>
        /// 最优卖价Best Ask
        /// </summary>
        [Description("PositionAnalyzer.PriceType.BestAsk")]
        Best_Ask,

        /// <summary>
        /// 最优买价Best Bid
        /// </summary>
        [Description("PositionAnalyzer.PriceType.BestBid")]
        Best_Bid,

        /// <summary>
        /// 最新价Latest Price
        /// </summary>
        [Description("PositionAnalyzer.PriceType.LatestPrice")]
        LatestPrice,

        /// <summary>
        /// 自定义价格Custom Price
        /// </summary>
        [Description("PositionAnalyzer.PriceType.CustomPrice")]
        CustomPrice,
    }
}
