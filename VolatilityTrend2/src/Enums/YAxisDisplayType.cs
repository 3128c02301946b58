/*
 * Y-axis label modes, from None (0) to price with count-down (3).
 */
namespace VolatilityTrend2.Enums
{
    public enum YAxisDisplayType
    {
        None = 0,
        Price = 1,
        PriceAndPercentage = 2,
        PriceAndCountDown = 3,
    }
}
