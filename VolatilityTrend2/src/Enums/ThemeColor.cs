/*
 * UI theme choice: Dark is 0 and Light is 1.
 */
namespace VolatilityTrend2.Enums
{
    public enum ThemeColor
    {
        Dark = 0,
        Light = 1
    }
}
