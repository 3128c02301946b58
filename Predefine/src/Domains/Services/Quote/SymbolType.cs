/*
 * Maps instrument kinds and option sides to fixed integer codes; many members are extra names for
 * a code another member already holds, so these enums compare by code, not by name.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Kind of instrument.
    /// </summary>
    public enum SymbolType
    {
        Unknown = -1,
        None = 0,
        Stock = 1,
        Future = 2,
        Option = 3,
        AHOT = 4,
        All = 5,
        ByStrategy = 6,
        Combination = 7,
        Combined = 8,
        Commodity = 9,
        Error = 10,
        /// <summary>
        /// FU, Futures and 期貨 share code 2 with Future (likewise STOCK, Stocks and 現貨 with 1, OPT
        /// and Options with 3, UnKnown and Undefined with -1), so a switch can list only one name
        /// per code, and ToString of such a value may print any of its names.
        /// </summary>
        FU = Future,
        Futopt = 11,
        Futures = Future,
        FxRate = 12,
        Greeks = 13,
        Index = 14,
        Normal = 15,
        OPT = Option,
        OP_Fut = 16,
        OP_Opt = 17,
        OP_Spd = 18,
        Operations = 19,
        Options = Option,
        Otc = 20,
        OverSeaFuture = 21,
        Quote = 22,
        STOCK = Stock,
        SecuritiesStock = 23,
        Security = 24,
        Spread = 25,
        StockIndex = 26,
        Stocks = Stock,
        UnKnown = Unknown,
        Undefined = Unknown,
        期貨 = Future,
        現貨 = Stock,
    }
}

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Call or put side of an option.
    /// </summary>
    public enum CallPutTypeEnum
    {
        /// <summary>
        /// None is 0, so an unset CallPutTypeEnum reads as None; CALL and PUT below are aliases of
        /// 1 and 2.
        /// </summary>
        None = 0,
        Call = 1,
        Put = 2,
        Unknown = 3,
        ForCall = 4,
        ForPut = 5,
        CALL = Call,
        PUT = Put,
    }
}
