/*
 * Holds three integer market-order settings as public get/set properties with no logic or
 * validation; each defaults to zero.
 */
namespace Puzzle.Predefine.Utilities.JsonClass
{
    /// <summary>
    /// MarketOrderType：市价单类型
    /// MarketTimeInForce：市价单联合类型
    /// MarketTick：市价单滑点[可选参数; 0- 档跳]
    /// </summary>
    public class TCoreNoMarketTrans
    {
        public int MarketOrderType { get; set; }

        public int MarketTimeInForce { get; set; }

        public int MarketTick { get; set; }
    }
}
