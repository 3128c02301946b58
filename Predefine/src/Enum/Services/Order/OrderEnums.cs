/*
 * Defines the numeric codes used for orders: order type, time in force, order state, group
 * membership, order action, report side, execution type and position direction. Many members are
 * aliases that take the value of another member. Any of those spellings therefore parses or casts
 * to the same number. Converting such a value back with ToString gives one of its names, and .NET
 * does not specify which one.
 */
namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Order types of the trading core; the numbers are the ones the core reports.
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// Undefined is -1 so that it stays apart from None (0), which is the default of an unset
        /// OrderType field; UNKNOWN and Unknow equal -1 too.
        /// </summary>
        Undefined = -1,
        None = 0,
        Market = 1,
        Limit = 2,
        Stop = 3,
        StopLimit = 4,
        StopMarket = 5,
        MTL = 6,
        MOO = 7,
        MOC = 8,
        MIT = 9,
        LIT = 10,
        TrailingStop = 11,
        TrailingLimit = 12,
        TrailingStopLimit = 13,
        Marketable = 14,
        N_A = 15,
        BE = 16,
        BEST = 17,
        BEST5MKT = 18,
        BEST5MKTLMT = 19,
        BST = 20,
        BSTL = 21,
        BestBuySell = 22,
        BestLmt = 23,
        BestSellBuy = 24,
        DMarketToLimit = 25,
        DTS = 26,
        DTSL = 27,
        DynamicTailing = 28,
        DynamicTailingLmt = 29,
        FiveLevelMarket = 30,
        FiveLevelMarketToLimit = 31,
        HIT = 32,
        Hit = 33,
        JOIN = 34,
        /// <summary>
        /// This is an alias of the same kind as LIMIT, MKT, MARKET, StpLmt and TrailStop: it shares
        /// its canonical member's number, so Enum.Parse("L") and Enum.Parse("LIMIT") both give 2,
        /// and either compares equal to Limit.
        /// </summary>
        L = Limit,
        LEVEL5MKT = 35,
        LEVEL5MKTLMT = 36,
        LIMIT = Limit,
        LITLimit = 37,
        LimitIfTouched = LIT,
        LmtOrder = 38,
        MARKET = Market,
        MARKET_CROSS = 39,
        MID = 40,
        MID_PRICE = 41,
        MITLimit = 42,
        MKT = Market,
        MKTL = 43,
        MWP = 44,
        MarketIfTouched = MIT,
        MarketToLimit = MTL,
        MarketWithinProtectedPrice = 45,
        MidLmt = 46,
        MidPrice = 47,
        Midpoint = 48,
        NIL = None,
        NULL = None,
        OCO_Limit = 49,
        OTO_Limit = 50,
        OTO_Stop = 51,
        OpponentPrice = 52,
        Qlimit = 53,
        QueuePrice = 54,
        STOP = Stop,
        STOPLIMIT = StopLimit,
        STP_LIMIT = StopLimit,
        STRATEGY_LIMIT = 55,
        STRATEGY_MKT = 56,
        StpLmt = StopLimit,
        SyntheticOrder = 57,
        TLMT = 58,
        TOL = 59,
        TRIGGER = 60,
        T_STOP = 61,
        T_STOPLIMIT = 62,
        TouchGivesStopLimit = 63,
        TouchOnce = 64,
        TouchedStop = 65,
        TrailStop = TrailingStop,
        TrailStpLmt = TrailingStopLimit,
        UNKNOWN = Undefined,
        Unknow = Undefined,
    }

    /// <summary>
    /// Time in force of an order.
    /// </summary>
    public enum TimeInForce
    {
        /// <summary>
        /// None is 0, so a TimeInForce field that was never set reads as None; NULL and UNKNOW are
        /// aliases of it.
        /// </summary>
        None = 0,
        ROD = 1,
        IOC = 2,
        FOK = 3,
        GTC = 4,
        GTD = 5,
        OPG = 6,
        GIS = 7,
        Day = 8,
        TFXQ = 9,
        N_A = 10,
        ATC = 11,
        AtTheOpeningOrCancel = 12,
        EOD = 13,
        FAK = 14,
        FAS = 15,
        FOK_EX = 16,
        /// <summary>
        /// FillOrKill, Fok and TIF_FOK all equal FOK (3), so a value of 3 from the core matches any
        /// of them; the other TIF_ and long-form names work the same way for their own codes.
        /// </summary>
        FillOrKill = FOK,
        Fok = FOK,
        GAB = 17,
        GFD = 18,
        GTT = 19,
        GoodInSession = GIS,
        GoodTillCancel = GTC,
        GoodTillClose = 20,
        GoodTillDate = GTD,
        IOC_EX = 21,
        IOO = 22,
        ImmediateOrCancel = IOC,
        Ioc = IOC,
        MOM = 23,
        NULL = None,
        Oco = 24,
        OrderDependentOCO = 25,
        Oto = 26,
        ROD_EX = 27,
        Rod = ROD,
        TIF_DAY = Day,
        TIF_FOK = FOK,
        TIF_GIS = GIS,
        TIF_GTC = GTC,
        TIF_GTD = GTD,
        TIF_IOC = IOC,
        TIF_OPG = OPG,
        TIF_TFXQ = TFXQ,
        TimeAuctionDay = 28,
        UNKNOW = None,
    }

    /// <summary>
    /// State of an order as the order service reports it.
    /// </summary>
    public enum OrderState
    {
        /// <summary>
        /// Pending is 0, the default of an unset field; Filled aliases Fill (2), so both names
        /// match a reported 2.
        /// </summary>
        Pending = 0,
        PartialFill = 1,
        Fill = 2,
        Cancel = 3,
        Reject = 4,
        Replace = 5,
        Elimination = 6,
        Wat = 7,
        TriggerFail = 8,
        Expired = 9,
        Filled = Fill,
        IsError = 10,
        QueuingOrder = 11,
    }

    /// <summary>
    /// How an order belongs to a group of orders.
    /// </summary>
    public enum GroupOrderType
    {
        /// <summary>
        /// Normal is -1, so default(GroupOrderType) is Single (0), not Normal; code that needs
        /// Normal must set it explicitly.
        /// </summary>
        Normal = -1,
        Single = 0,
        GroupOrder = 1,
        SubOrder = 2,
        StrategyLeg = 3,
        ASTBatch = 4,
        Change = 5,
        ParentOrder = 6,
    }
}

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// What SendOrder does with an order: a new one, a cancel or a replace.
    /// </summary>
    public enum OrderAction
    {
        /// <summary>
        /// New is 0, so an OrderAction left unset means a new order; NEW is an alias of it.
        /// </summary>
        New = 0,
        NEW = New,
        Cancel = 1,
        ReplacePrice = 2,
        ReplaceQty = 3,
        ReplacePriceAndQty = 4,
        ChangeQty = 5,
        Amend = 6,
    }
}

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Side code of a report (ExecutionReport.Side).
    /// </summary>
    public enum Side
    {
        /// <summary>
        /// Buy 1 and Sell 2 match TradeEnum.BSType (Buytype 1, Selltype 2) and BsIndicatorEnum.BUY
        /// (1), so an int cast carries the side between these enums.
        /// </summary>
        Buy = 1,
        Sell = 2,
    }

    /// <summary>
    /// Execution type codes of a report (ExecutionReport.ExecType), numbered as the order service's.
    /// </summary>
    public enum ExecType
    {
        /// <summary>
        /// Only these three codes have names; casting any other reported number gives a value whose
        /// ToString is just the digits.
        /// </summary>
        Canceled = 4,
        PendingReplace = 5,
        Replaced = 20,
    }
}

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Direction of a position quantity.
    /// </summary>
    public enum PositionTypeEnum
    {
        /// <summary>
        /// Values are implicit: NA 0, Long 1, Short 2, so an unset field is NA.
        /// </summary>
        NA,
        Long,
        Short,
    }
}
