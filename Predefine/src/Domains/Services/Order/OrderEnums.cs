/*
 * Enumerations used by the order records. Many members are aliases that take another member's
 * value, so several names share one number: BSType.BID equals BSType.Buy, and a switch cannot list
 * both, because that would be a duplicate case label. Where two names share a value, ToString and
 * Enum.Parse of the number return only one of them. Most values are given explicitly, so adding or
 * reordering members does not shift the numbers of existing ones.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Side of an order or position; Buy is 1 and Sell is 2 as in the trading core.
    /// </summary>
    public enum BSType
    {
        /// <summary>
        /// Zero is the default of an unset BSType field.
        /// </summary>
        None = 0,
        Buy = 1,
        Sell = 2,
        /// <summary>
        /// ALL and NA have numbers of their own and are not aliases of Buy or Sell.
        /// </summary>
        ALL = 3,
        /// <summary>
        /// From here on the names are aliases, except NA. For example, ASK, S, SELL and BS_Sell are
        /// all 2 and cannot be told apart at run time.
        /// </summary>
        ASK = Sell,
        B = Buy,
        BID = Buy,
        BS_Buy = Buy,
        BS_Sell = Sell,
        BUY = Buy,
        NA = 4,
        S = Sell,
        SELL = Sell,
    }

    /// <summary>
    /// Open/close flag of an order.
    /// </summary>
    public enum OpenCloseType
    {
        /// <summary>
        /// NIL is -1, so an unset OpenCloseType field reads as Auto (0), not NIL.
        /// </summary>
        NIL = -1,
        Auto = 0,
        Open = 1,
        Close = 2,
        CloseToday = 3,
        CloseYesterday = 4,
        CoveredFlag_Open = 5,
        CoveredFlag_Close = 6,
        CloseHistory = 7,
        /// <summary>
        /// AUTO, CLOSE, CLOSETODAY, CLOSEYTD, CloseYD, CloseYesterdays, NEW, New, OPEN, OpenNew and
        /// _UNDEFINE are aliases. Every other member below has its own number, from 8 through 54.
        /// </summary>
        AUTO = Auto,
        AUTOCLOSE = 8,
        AUTOCLOSE2 = 9,
        AUTOCLOSETODAY = 10,
        AUTOCLOSEYDTFIRST = 11,
        AUTOCLOSEYDTFIRST2 = 12,
        AutoCloseFirst = 13,
        AutoSellOpen = 14,
        AutoZ = 15,
        Auto_Detect = 16,
        Auto_New = 17,
        Awesome = 18,
        CLOSE = Close,
        CLOSETODAY = CloseToday,
        CLOSEYTD = CloseYesterday,
        COVER = 19,
        ChangePosition = 20,
        CloseOverday = 21,
        ClosePosition = 22,
        CloseToday_Exchange = 23,
        CloseYD = CloseYesterday,
        CloseYesterdays = CloseYesterday,
        Cover = 24,
        CoverClose = 25,
        CoverOpen = 26,
        CoverOverday = 27,
        CoverPartial = 28,
        CoverToday = 29,
        CoverYesterday = 30,
        CoveredClose = 31,
        CoveredOpen = 32,
        DayTrade = 33,
        Exchange = 34,
        ExpectedAssign = 35,
        ExpectedClose = 36,
        ExpectedExercise = 37,
        Flat = 38,
        ForceAuto = 39,
        ForceAutoClose = 40,
        ForceClose = 41,
        ForceOpen = 42,
        IGNORE = 43,
        ManualClose = 44,
        NEW = Open,
        NakedClose = 45,
        New = Open,
        Normal = 46,
        OPEN = Open,
        OpenClose = 47,
        OpenNew = Open,
        Reverse = 48,
        ReversePosition = 49,
        Sell = 50,
        ShowOptionClose = 51,
        ShowOptionOpen = 52,
        Smart = 53,
        WhateverPossible = 54,
        /// <summary>
        /// Same value as NIL, so both names mean -1.
        /// </summary>
        _UNDEFINE = NIL,
    }
}

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// How an order of a group account is split over its sub accounts.
    /// </summary>
    public enum GrpAcctOrdTypeType
    {
        /// <summary>
        /// None is 0, the default of an unset GrpAcctOrdType. Every other member has its own
        /// number, from 1 through 54.
        /// </summary>
        None = 0,
        Accuracy = 1,
        Allocation = 2,
        AmountRate = 3,
        AryAcc = 4,
        Average_Allocation = 5,
        Average_Allocation_Non_Zero_Position = 6,
        BySubAccountDefQty = 7,
        BySubAccountDefQtyMul = 8,
        CompIDType = 9,
        ControlFundAcc = 10,
        EachSubAcct = 11,
        EqualQ = 12,
        FIXEDMULTIPLIER = 13,
        FixedAmount = 14,
        FixedQty = 15,
        FixedRatio = 16,
        FixedRatioRoundUp = 17,
        FullQty = 18,
        FundAllotAcc = 19,
        Internal = 20,
        Internal_Simulation = 21,
        Lot = 22,
        ManualRatio = 23,
        MultVsShare = 24,
        MultiAcc = 25,
        MultiAccType = 26,
        Multiple = 27,
        Multiplier = 28,
        NewOrder = 29,
        OffAccountSetOrdQty = 30,
        OrderQty = 31,
        PercentageEquity = 32,
        PercentageEquity2 = 33,
        ProportallyConfigured = 34,
        ProportionQty = 35,
        QtyByAccuracy = 36,
        QtyOrMultiplerQty = 37,
        QtyOrMultiplier = 38,
        QtyOrMultiplier2 = 39,
        RandomAllocation = 40,
        SegCreditAcc = 41,
        Sign = 42,
        Signedfigures = 43,
        SyncOrdQty = 44,
        UNGroupingAllocation = 45,
        UseCreditAcc = 46,
        VARIABLEMULTIPLIER = 47,
        /// <summary>
        /// C# allows these non-ASCII identifiers. They continue the numbering at 48 through 54,
        /// like the members above.
        /// </summary>
        並行下單 = 48,
        分別下單 = 49,
        口數分配 = 50,
        같은숫자배분공유 = 51,
        단일주문 = 52,
        비율배분공유 = 53,
        숫자승수 = 54,
    }
}

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A single account or a group account with sub accounts.
    /// </summary>
    public enum AccountGroupType
    {
        /// <summary>
        /// Single and Group take the implicit values 0 and 1, so Single is the default.
        /// ACCOUNTGROUP jumps to 3, and no member has the value 2.
        /// </summary>
        Single,
        Group,
        ACCOUNTGROUP = 3,
        AccountGroup = 4,
        AccountGroupSingle = 5,
        BigPlayer = 6,
        CUSTOM_GROUP = 7,
        ChildAccounts = 8,
        Combined = 9,
        ConsolidationAccounts = 10,
        DataFeed = 11,
        Default = 12,
        Demo = 13,
        FCM = 14,
        Family = 15,
        Flow = 16,
        FuturesOption = 17,
        GROUP = 18,
        GroupAccount = 19,
        GrpAcct = 20,
        KR = 21,
        Lottery = 22,
        MDD = 23,
        MainAccount = 24,
        Manual = 25,
        Many = 26,
        MultiExchanges = 27,
        MutileAccount = 28,
        Normal = 29,
        OtherCommodity = 30,
        ProportionGroup = 31,
        Quote = 32,
        Simulator = 33,
        SingleAllot = 34,
        SingleExchange = 35,
        Stock = 36,
        Sub = 37,
        SubGroup = 38,
        TC = 39,
        UNIVERSAL = 40,
        Underlying = 41,
        Virtual = 42,
        VirtualGroup = 43,
        subaccont = 44,
        帳號群組 = 45,
        組合帳號 = 46,
    }
}

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Side of an order as the trading API codes it.
    /// </summary>
    public enum OrderSide
    {
        /// <summary>
        /// No member is 0, so default(OrderSide) has no name and its ToString is "0".
        /// </summary>
        Buy = 1,
        Sell = 2,
        BUY = Buy,
        SELL = Sell,
    }

    /// <summary>
    /// Where a margin record comes from.
    /// </summary>
    public enum MarginDataType
    {
        /// <summary>
        /// Implicit values 0 through 4, in order. RealTime is the default of an unset field.
        /// </summary>
        RealTime,
        Simulated,
        Balance,
        AccountMore,
        ActualData,
    }
}

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// How orders of a group are tied together.
    /// </summary>
    public enum GroupType
    {
        /// <summary>
        /// Numbering starts at 1, so an unset GroupType is 0, which matches no member.
        /// </summary>
        OCO = 1,
        Contingent = 2,
        OCOs = 3,
        SubContingent = 4,
    }
}
