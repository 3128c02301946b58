/*
 * Bar interval unit: Second is 0 and Minute is 1.
 */
namespace VolatilityTrend2.Enums
{
    public enum IntervalType
    {
        Second = 0,
        Minute = 1
    }
}
