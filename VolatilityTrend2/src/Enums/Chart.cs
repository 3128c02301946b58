namespace VolatilityTrend2.Enums
{
    /// <summary>
    /// Numeric values may be persisted, so existing members should keep their numbers.
    /// </summary>
    public enum Chart
    {
        None = 0,
        ATMSTD = 1,
        ATMSTDTV = 2,
        CalculateUnderlying = 3,
        CPSkew = 4,
        IV = 5,
        Spread = 6,
        Underlying = 7,
        FIV = 8,
        Tail = 9,
        D25STD = 10,
        D25STDTV = 11,
        CPSkewDifference = 12,
        CC = 13,
        CPIV25 = 14,
        /// <summary>
        /// C/P（p(delta),c(1-delta)) skew line
        /// </summary>
        CPSkewPercentile = 15,
        /// <summary>
        /// ATM IV Percentile
        /// </summary>
        IVPercentile = 16,
        /// <summary>
        /// Spread Percentile
        /// </summary>
        SpreadPercentile = 17,
        CPSkewDifference2 = 18
    }
}
