namespace OptionTrader
{
    // The codes the option order ticket puts on the trading core's orders (OptionOrderBox): the request type of
    // NewOrder2 (8 stock, 9 futures/options, as the other order tickets send), the side, the synthetic flag, the stop
    // trigger condition (4: at or above, 2: at or below, as the order box sends them) and the leg's default price kind.

    public enum APIOrderType
    {
        Stock = 8,
        Stadard = 9,
    }

    public enum SideType
    {
        Buy = 1,
        Sell = 2,
    }

    public enum SyntheticType
    {
        No = 0,
        Yes = 1,
    }

    public enum TouchCondition
    {
        LessEqual = 2,
        LargeEqual = 4,
    }

    // The order type whose legs alone take greeks when the app property StrategyAnalysis is "1" (StrategyOrder.QuoteData).
    // Nothing in the code gives its number, so it takes one that none of the price-kind codes of OrderData.OrderType
    // (1-11, 15, 20-24, 300, 400, 699) has.
    public enum OrderType
    {
        SEAGLE = 999,
    }

    public static class OrderType2
    {
        /// <summary>No MID/HIT/JOIN pricing: the leg's own price.</summary>
        public const int Default = 0;
    }
}

namespace Order.Define
{
    // The order codes the strategy builder puts on a new leg (StrategyOrder.OrdersAndSubscriptions). Order holds no Order.Define, so they are
    // OptionTrader's own. The side and time in force are the trading core's (1 buy, 2 sell; ROD 1). The price kinds are the
    // OrderData.OrderType2 choices that StrategyOrder.AddTargetAndScenario gives for the same trade-preference PRICE values
    // ("1" -> 2, "2" -> 1, "3" -> 3, "0" -> 4).

    public enum uiBidAskSide
    {
        bsBuy = 1,
        bsSell = 2,
    }

    public enum uiTIF
    {
        TIF_ROD = 1,
    }

    public enum uiPriceKind2
    {
        OrderType2_PreMarket = 1,
        OrderType2_Market = 2,
        OrderType2_AfterMarket = 3,
        OrderType2_Limit = 4,
    }
}
