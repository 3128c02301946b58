/*
 * Day step direction: Add is 0 and Subtract follows as 1.
 */
namespace VolatilityTrend2.Enums
{
    public enum DayDirection
    {
        Add=0,
        Subtract
    }
}
