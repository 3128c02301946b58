/*
 * Time spans whose numeric value equals the number of days; None is 0.
 */
namespace VolatilityTrend2.Enums
{
    public enum TimeAmount
    {
        None = 0,
        OneDay = 1,
        TwoDays = 2,
        FiveDays = 5,
        ThirtyDays = 30
    }
}
