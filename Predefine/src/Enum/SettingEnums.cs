namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// Whether margins show as integers.
    /// </summary>
    public enum MarginIsIntegerTypeEnum
    {
        Decimal = 0,
        Integer = 1,
        INTEGER = Integer,
        Yes = 2,
        No = 3,
        IsNormalType = 4,
        False = 5,
        Percent = 6,
        Slash = 7,
        N2 = 8,
    }

    /// <summary>
    /// How a click on an order box sends an order.
    /// </summary>
    public enum OrderBoxClickTypeEnum
    {
        Single = 0,
        Double = 1,
        DoubleClick = Double,
        OneClickToBuySell = 2,
        SingleClick = Single,
    }
}

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// Tag of a system log line.
    /// </summary>
    public enum LogTag
    {
        Common,
    }
}

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// Where the quotes come from: the live feed, a replay or a snapshot.
    /// </summary>
    public enum QuoteTypeEnum
    {
        Default,
        Analysis,
        ExchangeReal,
        FiveDayDime,
        Local,
        Nonreal,
        OnSimulated,
        Quote,
        Real,
        Replay,
        Snapshot,
    }

    /// <summary>
    /// Direction of the last tick.
    /// </summary>
    public enum TickUpDownTypeEnum
    {
        Plain,
        Up,
        Down,
    }
}

namespace Puzzle.Predefine.Enum.Tool
{
    /// <summary>
    /// Direction of a price change.
    /// </summary>
    public enum UpDown
    {
        STATICS,
        UP,
        DOWN,
        LIMIT,
        DOWN_LIMIT,
    }
}

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// Buy/sell indicator code of a report line.
    /// </summary>
    public enum BsIndicatorEnum
    {
        BUY = 1,
    }

    /// <summary>
    /// Trade codes of the trading core.
    /// </summary>
    public static class TradeEnum
    {
        /// <summary>
        /// Side code, 1 buy and 2 sell.
        /// </summary>
        public enum BSType
        {
            Buytype = 1,
            Selltype = 2,
        }
    }
}
