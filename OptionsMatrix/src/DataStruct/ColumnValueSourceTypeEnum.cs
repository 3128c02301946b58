/*
 * Lists the kinds of value a matrix column can show. Each column exposes one of these, and a row
 * picks its cell class from it. SimPosition gets an editable cell and Impliedvolatility gets
 * QuoteCell2.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;

namespace OptionsMatrix.DataStruct
{
    public enum ColumnValueSourceTypeEnum
    {
        [Ignore]
        UnDefine,
        [Ignore]
        MidPrice,
        [Ignore]
        Impliedvolatility,
        MIV,
        BIV,
        SIV,
        CIV,
        PIV,
        
        Delta,
        Vega,

        ExtrinsicValue,

        PnL,

        SettlementImpliedvolatility,

        ImpliedvolatilityChange,
        [Ignore]
        ImpliedvolatilityChangePercent,

        TradedVolume,
        OpenInterest,
        [Ignore]
        SimPosition,
        [Ignore]
        Position,
        [Ignore]
        Last,
        [Ignore]
        STD,
        [Ignore]
        Underlying,
        [Ignore]
        VolData,
    }
}
