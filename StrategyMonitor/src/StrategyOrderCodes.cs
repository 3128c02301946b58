namespace StrategyMonitor
{
    // Codes of a strategy leg as the monitor stores and reads them.

    /// <summary>A leg's price type (the PriceType key of OrderStrategy.ini; the order of the
    /// StrategySetting.PriceType.* labels: Hit, Join, Five, UpperLowerLimit, Market, MID).</summary>
    public enum PriceTypeEnum
    {
        StrategyOrderPriceType_BidAskLmt = 0,
        StrategyOrderPriceType_BidAskToPriceLmt = 1,
        StrategyOrderPriceType_DoNothing = 2,
        StrategyOrderPriceType_Last = 3,
        StrategyOrderPriceType_Mkt = 4,
        StrategyOrderPriceType_Mid = 5,
    }

    /// <summary>A leg's open/close code: the Tag of its position-effect choices in SymbolItem.</summary>
    public enum PositionEffectEnum
    {
        StrategyOrderPositionEffect_Open = 0,
        StrategyOrderPositionEffect_Close = 1,
        StrategyOrderPositionEffect_CoveredFlag_Open = 2,
        StrategyOrderPositionEffect_CoveredFlag_Close = 3,
        StrategyOrderPositionEffect_Auto = 4,
        StrategyOrderPositionEffect_AutoSellOpen = 401,
    }

    /// <summary>A leg's time-in-force code: the Tag of its time-in-force choices in SymbolItem.</summary>
    public enum TimeInForceEnum
    {
        StrategyTimeInForce_ROD = 1,
        StrategyTimeInForce_IOC = 2,
        StrategyTimeInForce_FOK = 3,
    }

    /// <summary>Order type codes of a saved order (the same numbers as PriceTypeEnum).</summary>
    public enum ProtoOAOrderType
    {
        Market = 4,
        MID = 5,
    }

    /// <summary>Open/close codes of a saved order (the same numbers as PositionEffectEnum).</summary>
    public enum ProtoOAPositionEffect
    {
        Open = 0,
        Close = 1,
        Auto = 4,
    }

    /// <summary>Time-in-force codes of a saved order (the same numbers as TimeInForceEnum).</summary>
    public enum ProtoOATimeInForce
    {
        GoodTillDate = 1,
        ImmediateOrCancel = 2,
        FillOrKill = 3,
    }

    public static class OrderPage
    {
        /// <summary>The TYPE of a sliced-order setting (TCoreAPI.Util.GetSlicedSetting; StrategySetting negates
        /// the QTY for the same TYPE 1).</summary>
        public enum SlicedOrderTypeEnum
        {
            StaticQuantity = 1,
        }
    }

    public static class I4Message
    {
        /// <summary>OrderData.SlicedType (StrategySetting sends 4 for the same disclosed slicing).</summary>
        public enum SlicedType
        {
            Disclosed = 4,
        }
    }
}
