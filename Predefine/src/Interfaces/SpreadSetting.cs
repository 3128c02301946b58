/*
 * Stores one spread as a flat set of properties: the same group of per-leg settings repeats once
 * for each of the legs A to E, beside spread-wide values such as Formula, Symbol and TicksSize.
 * There is no logic or constructor, so unset strings read null and unset numbers read 0.
 */
namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// The legs (A to E) and formula of a spread as the spread editor saves it.
    /// </summary>
    public class SpreadSetting
    {
        /// <summary>
        /// A leg exists only as properties that share its letter (AccountA, SideA, RatioA and so
        /// on), so adding or removing a leg means touching every per-leg group.
        /// </summary>
        public string AccountA { get; set; }
        public string AccountB { get; set; }
        public string AccountC { get; set; }
        public string AccountD { get; set; }
        public string AccountE { get; set; }
        /// <summary>
        /// Active, Side and TimeInForce are plain ints, so any value is accepted; nothing here
        /// checks them.
        /// </summary>
        public int ActiveA { get; set; }
        public int ActiveB { get; set; }
        public int ActiveC { get; set; }
        public int ActiveD { get; set; }
        public int ActiveE { get; set; }
        public int CalBidAsk { get; set; }
        public string ChasePriceA { get; set; }
        public string ChasePriceB { get; set; }
        public string ChasePriceC { get; set; }
        public string ChasePriceD { get; set; }
        public string ChasePriceE { get; set; }
        public string Formula { get; set; }
        public int TicksSize { get; set; }
        public int MultiplierA { get; set; }
        public int MultiplierB { get; set; }
        public int MultiplierC { get; set; }
        public int MultiplierD { get; set; }
        public int MultiplierE { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Ratios are decimal and keep fractions such as 0.5 exactly, while Multiplier and LeanVol
        /// hold only whole numbers.
        /// </summary>
        public decimal RatioA { get; set; }
        public decimal RatioB { get; set; }
        public decimal RatioC { get; set; }
        public decimal RatioD { get; set; }
        public decimal RatioE { get; set; }
        public int SideA { get; set; }
        public int SideB { get; set; }
        public int SideC { get; set; }
        public int SideD { get; set; }
        public int SideE { get; set; }
        public int Storage { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SymbolC { get; set; }
        public string SymbolD { get; set; }
        public string SymbolE { get; set; }
        public string SymbolName { get; set; }
        public int TimeInForceA { get; set; }
        public int TimeInForceB { get; set; }
        public int TimeInForceC { get; set; }
        public int TimeInForceD { get; set; }
        public int TimeInForceE { get; set; }
        public int LeanVolA { get; set; }
        public int LeanVolB { get; set; }
        public int LeanVolC { get; set; }
        public int LeanVolD { get; set; }
        public int LeanVolE { get; set; }
        public int HedgeRound { get; set; }
        public int InsideQuote { get; set; }
        public int QuoteLimit { get; set; }
    }
}
