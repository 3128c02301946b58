/*
 * Holds one position summary as a flat set of settable properties, with copying as its only
 * behavior. Counts of orders, deals, deletions, fills, positions and open interest are ints. Every
 * other figure is a decimal paired with a ...String property that holds its text form. The two
 * halves of each pair are assigned separately, so nothing here recomputes one from the other.
 * Clone gives a caller a separate copy to change, and UnderlyingSumPosGreeks groups many summaries
 * under string keys.
 */
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Every property is an auto-property with a public setter and no validation, so negative
    /// counts, zero figures and null text are all accepted. A newly built instance has 0 in every
    /// number and null, not empty text, in every String member.
    /// </summary>
    public class SumPosGreeks
    {
        /// <summary>
        /// Pairs such as D_1PctGamma and D_1PctGammaString are not linked. Assigning the decimal
        /// leaves the string as it was, so code that changes a figure must also rewrite its text or
        /// the two will disagree.
        /// </summary>
        public decimal D_1PctGamma { get; set; }
        public string D_1PctGammaString { get; set; }
        public decimal D_1PctTdGamma { get; set; }
        public string D_1PctTdGammaString { get; set; }
        public decimal D_1PctTdVanna { get; set; }
        public string D_1PctTdVannaString { get; set; }
        public decimal D_1PctVanna { get; set; }
        public string D_1PctVannaString { get; set; }
        public decimal D_1PctYdOrgGamma { get; set; }
        public string D_1PctYdOrgGammaString { get; set; }
        /// <summary>
        /// The int counters stop at 2,147,483,647. A checked sum past that throws
        /// OverflowException, and an unchecked one wraps to a negative number.
        /// </summary>
        public int D_BSFill { get; set; }
        public int D_BuyFill { get; set; }
        public int D_CallOI { get; set; }
        public int D_CallPos { get; set; }
        public decimal D_Charm { get; set; }
        public string D_CharmString { get; set; }
        public decimal D_Delta { get; set; }
        public string D_DeltaString { get; set; }
        public decimal D_Gamma { get; set; }
        public string D_GammaString { get; set; }
        public int D_LongOI { get; set; }
        public int D_PutOI { get; set; }
        public int D_PutPos { get; set; }
        public decimal D_Rho { get; set; }
        public string D_RhoString { get; set; }
        public int D_SellFill { get; set; }
        public int D_ShortOI { get; set; }
        public decimal D_SkewDelta { get; set; }
        public string D_SkewDeltaString { get; set; }
        public decimal D_Speed { get; set; }
        public string D_SpeedString { get; set; }
        public decimal D_SqrtVega { get; set; }
        public string D_SqrtVegaString { get; set; }
        public int D_TdCallOI { get; set; }
        public decimal D_TdCharm { get; set; }
        public string D_TdCharmString { get; set; }
        public int D_TdCloseQty { get; set; }
        public decimal D_TdDelta { get; set; }
        public string D_TdDeltaString { get; set; }
        public decimal D_TdGamma { get; set; }
        public string D_TdGammaString { get; set; }
        public int D_TdOpenQty { get; set; }
        public int D_TdPutOI { get; set; }
        public decimal D_TdRho { get; set; }
        public string D_TdRhoString { get; set; }
        public decimal D_TdSkewDelta { get; set; }
        public string D_TdSkewDeltaString { get; set; }
        public decimal D_TdSpeed { get; set; }
        public string D_TdSpeedString { get; set; }
        public decimal D_TdSqrtVega { get; set; }
        public string D_TdSqrtVegaString { get; set; }
        public decimal D_TdTheta { get; set; }
        public string D_TdThetaString { get; set; }
        public decimal D_TdVanna { get; set; }
        public string D_TdVannaString { get; set; }
        public decimal D_TdVega { get; set; }
        public string D_TdVegaString { get; set; }
        public decimal D_TdVomma { get; set; }
        public string D_TdVommaString { get; set; }
        public decimal D_TdZomma { get; set; }
        public string D_TdZommaString { get; set; }
        public decimal D_Theta { get; set; }
        public string D_ThetaString { get; set; }
        public decimal D_Vanna { get; set; }
        public string D_VannaString { get; set; }
        public decimal D_Vega { get; set; }
        public string D_VegaString { get; set; }
        public decimal D_Vomma { get; set; }
        public string D_VommaString { get; set; }
        public int D_YdOrgCallOI { get; set; }
        public decimal D_YdOrgDelta { get; set; }
        public string D_YdOrgDeltaString { get; set; }
        public decimal D_YdOrgGamma { get; set; }
        public string D_YdOrgGammaString { get; set; }
        public int D_YdOrgLongOI { get; set; }
        public int D_YdOrgLongOIUnderly { get; set; }
        public int D_YdOrgPutOI { get; set; }
        public decimal D_YdOrgRho { get; set; }
        public string D_YdOrgRhoString { get; set; }
        public int D_YdOrgShortOI { get; set; }
        public int D_YdOrgShortOIUnderly { get; set; }
        public decimal D_YdOrgSkewDelta { get; set; }
        public string D_YdOrgSkewDeltaString { get; set; }
        public decimal D_YdOrgTheta { get; set; }
        public string D_YdOrgThetaString { get; set; }
        public decimal D_YdOrgVega { get; set; }
        public string D_YdOrgVegaString { get; set; }
        public decimal D_YdSqrtVega { get; set; }
        public string D_YdSqrtVegaString { get; set; }
        public decimal D_Zomma { get; set; }
        public string D_ZommaString { get; set; }
        /// <summary>
        /// DealNumbers, DeleteNumbers and OrderNumbers each have ...Opt and ...Underly variants.
        /// Nothing here makes the plain figure equal the sum of its two variants, so callers that
        /// rely on that must keep it true themselves.
        /// </summary>
        public int DealNumbers { get; set; }
        public int DealNumbersOpt { get; set; }
        public int DealNumbersUnderly { get; set; }
        public int DeleteNumbers { get; set; }
        public int DeleteNumbersOpt { get; set; }
        public int DeleteNumbersUnderly { get; set; }
        public decimal EstCommission { get; set; }
        public string EstCommissionString { get; set; }
        public int OrderNumbers { get; set; }
        public int OrderNumbersOpt { get; set; }
        public int OrderNumbersUnderly { get; set; }
        /// <summary>
        /// PosFillRatio is stored, not derived from the fill counters above, so it keeps its last
        /// assigned value after D_BuyFill, D_SellFill or D_BSFill change.
        /// </summary>
        public decimal PosFillRatio { get; set; }
        public string PosFillRatioString { get; set; }
        public decimal TdBSPnL { get; set; }
        public string TdBSPnLString { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public string TdBSTheoPnLString { get; set; }
        public decimal TdTimeValue { get; set; }
        public string TdTimeValueString { get; set; }
        public decimal TotalClosePnL { get; set; }
        public string TotalClosePnLString { get; set; }
        public decimal TotalFloatPnL { get; set; }
        public string TotalFloatPnLString { get; set; }
        public decimal TotalPnL { get; set; }
        public string TotalPnLString { get; set; }
        public decimal TotalTheoPnL { get; set; }
        public string TotalTheoPnLString { get; set; }
        public decimal TotalTimeValue { get; set; }
        public string TotalTimeValueString { get; set; }
        /// <summary>
        /// The Underlying_D_ members repeat the delta and skew-delta names as separate fields.
        /// Filling them never touches D_Delta, D_SkewDelta or their Td and YdOrg forms.
        /// </summary>
        public decimal Underlying_D_Delta { get; set; }
        public string Underlying_D_DeltaString { get; set; }
        public decimal Underlying_D_SkewDelta { get; set; }
        public string Underlying_D_SkewDeltaString { get; set; }
        public decimal Underlying_D_TdDelta { get; set; }
        public string Underlying_D_TdDeltaString { get; set; }
        public decimal Underlying_D_TdSkewDelta { get; set; }
        public string Underlying_D_TdSkewDeltaString { get; set; }
        public decimal Underlying_D_YdOrgDelta { get; set; }
        public string Underlying_D_YdOrgDeltaString { get; set; }
        public decimal Underlying_D_YdOrgSkewDelta { get; set; }
        public string Underlying_D_YdOrgSkewDeltaString { get; set; }
        public decimal YdOrgPnL { get; set; }
        public string YdOrgPnLString { get; set; }
        public decimal YdOrgTheoPnL { get; set; }
        public string YdOrgTheoPnLString { get; set; }
        public decimal YdOrgTimeValue { get; set; }
        public string YdOrgTimeValueString { get; set; }

        /// <summary>
        /// Returns a shallow copy made by MemberwiseClone. Every property is a value type or an
        /// immutable string, so changing the copy never changes the original. A mutable
        /// reference-type property added to this class would instead be shared by both objects.
        /// </summary>
        public SumPosGreeks Clone()
        {
            return (SumPosGreeks)MemberwiseClone();
        }
    }

    /// <summary>
    /// Groups summaries by string key. Its setter is public, so the whole dictionary can be
    /// replaced, including with null.
    /// </summary>
    public class UnderlyingSumPosGreeks
    {
        /// <summary>
        /// Starts empty rather than null and uses the default string comparer, which is ordinal and
        /// case-sensitive. A null key throws. Add throws on a duplicate key, while the indexer
        /// overwrites the existing entry.
        /// </summary>
        public Dictionary<string, SumPosGreeks> dctSummmary { get; set; } = new Dictionary<string, SumPosGreeks>();
    }
}
