/*
 * Holds one contract month's figures as display-ready strings, so formatting happens before
 * assignment and any sorting or arithmetic must parse them back. Apart from the month, the figures
 * form families that share suffixes such as High, Low, Rank, Percentile, Changed and
 * PercentageChanged. Two ChangedType values and two flags carry display state.
 */
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Models
{
    class ContractInfo
    {
        public string Month { get; set; }
        /// <summary>
        /// The PSkw family has the current value, High, Low, Rank, Percentile and two change
        /// fields. CSkw below repeats the same seven fields.
        /// </summary>
        public string PSkw { get; set; }
        public string PSkwHigh { get; set; }
        public string PSkwLow { get; set; }
        public string PSkwRank { get; set; }
        public string PSkwPercentile { get; set; }
        public string PSkwChanged { get; set; }
        public string PSkwPercentageChanged { get; set; }
        public string CSkw { get; set; }
        public string CSkwHigh { get; set; }
        public string CSkwLow { get; set; }
        public string CSkwRank { get; set; }
        public string CSkwPercentile { get; set; }
        public string CSkwChanged { get; set; }
        public string CSkwPercentageChanged { get; set; }
        public string PriceChanged { get; set; }
        public string Price { get; set; }
        /// <summary>
        /// The IV family adds Avg, SD and a separate IVValueChanged to the shared suffixes.
        /// </summary>
        public string IV { get; set; }
        public string IVHigh { get; set; }
        public string IVLow { get; set; }
        public string IVAvg { get; set; }
        public string IVSD { get; set; }
        public string IVValueChanged { get; set; }
        public string IVChanged { get; set; }
        public string IVRank { get; set; }
        public string IVPercentile { get; set; }
        public string IVPercentageChanged { get; set; }
        /// <summary>
        /// Spread figures use both the Spd and the Spread prefix within one family, so bind to the
        /// names exactly as written.
        /// </summary>
        public string Spd { get; set; }
        public string SpreadRank { get; set; }
        public string SpreadPercentile { get; set; }
        public string SpdPercentChanged { get; set; }
        public string SpdChangeFromYesterday { get; set; }
        public string SpdEarningsYield { get; set; }
        public string QuoteChanged { get; set; }
        public string QuotePercentageChanged { get; set; }
        /// <summary>
        /// ATV has both a percentage and a change of that percentage.
        /// </summary>
        public string ATV { get; set; }
        public string ATVChanged { get; set; }
        public string ATVPercentage { get; set; }
        public string ATVPercentageChanged { get; set; }
        /// <summary>
        /// CIV/PIV at 25 and 10, and FCIV25/FPIV25 below, are single values with no change fields.
        /// </summary>
        public string CIV25 { get; set; }
        public string PIV25 { get; set; }
        public string CIV10 { get; set; }
        public string PIV10 { get; set; }
        public string FIV { get; set; }
        public string FIVChanged { get; set; }
        public string FIVPercentageChanged { get; set; }
        public string FCIV25 { get; set; }
        public string FPIV25 { get; set; }
        public string CTail { get; set; }
        public string PTail { get; set; }
        public string Straddle { get; set; }
        /// <summary>
        /// The three HV sets (plain, _YZ and _EWMA) each carry the same eleven suffixes from 5 to
        /// 245, so adding a suffix means adding it to all three sets.
        /// </summary>
        public string HV5 { get; set; }
        public string HV10 { get; set; }
        public string HV20 { get; set; }
        public string HV30 { get; set; }
        public string HV40 { get; set; }
        public string HV60 { get; set; }
        public string HV80 { get; set; }
        public string HV90 { get; set; }
        public string HV120 { get; set; }
        public string HV180 { get; set; }
        public string HV245 { get; set; }
        public string HV5_YZ { get; set; }
        public string HV10_YZ { get; set; }
        public string HV20_YZ { get; set; }
        public string HV30_YZ { get; set; }
        public string HV40_YZ { get; set; }
        public string HV60_YZ { get; set; }
        public string HV80_YZ { get; set; }
        public string HV90_YZ { get; set; }
        public string HV120_YZ { get; set; }
        public string HV180_YZ { get; set; }
        public string HV245_YZ { get; set; }
        public string HV5_EWMA { get; set; }
        public string HV10_EWMA { get; set; }
        public string HV20_EWMA { get; set; }
        public string HV30_EWMA { get; set; }
        public string HV40_EWMA { get; set; }
        public string HV60_EWMA { get; set; }
        public string HV80_EWMA { get; set; }
        public string HV90_EWMA { get; set; }
        public string HV120_EWMA { get; set; }
        public string HV180_EWMA { get; set; }
        public string HV245_EWMA { get; set; }
        /// <summary>
        /// RV exists only for 5, 10 and 20.
        /// </summary>
        public string RV5 { get; set; }
        public string RV10 { get; set; }
        public string RV20 { get; set; }
        public string StraddleChanged { get; set; }
        public string StraddlePercentageChanged { get; set; }
        /// <summary>
        /// The date, day-count and time fields are strings too, so date arithmetic requires parsing
        /// them first.
        /// </summary>
        public string TDate { get; set; }
        public string TDate2 { get; set; }
        public string Days { get; set; }
        public string TradingDays { get; set; }
        public string TDTime { get; set; }
        public string DTime { get; set; }
        public string CDTime { get; set; }
        public string PriceDisplayName { get; set; }
        /// <summary>
        /// These two bools and the two ChangedType values below are the only non-string members.
        /// </summary>
        public bool IsShowMonth { get; set; }
        public bool IsHot { get; set; }
        public ChangedType IVValueChangedType { get; set; }
        public ChangedType PriceChangedType { get; set; }
    }
}
