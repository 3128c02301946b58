namespace StrategySetting
{
    /// <summary>
    /// A strategy's PriceType in OrderStrategy.ini: the order of the StrategySetting.PriceType.*
    /// labels (Hit, Join, Five, UpperLowerLimit, Market, MID). BuyFirst takes the opposite side of
    /// the book, SellFirst the same side; Last and Market3 send nothing.
    /// </summary>
    public enum StrategyPriceType
    {
        BuyFirst = 0,
        SellFirst = 1,
        Last = 2,
        Market3 = 3,
        Market = 4,
        Mid = 5,
    }

    /// <summary>A strategy's PositionEffect in OrderStrategy.ini: the index of the view's open/close box.</summary>
    public enum StrategyPositionEffect
    {
        Auto = 0,
        Open = 1,
        Close = 2,
        CloseToday = 3,
    }
}
