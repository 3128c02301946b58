/*
 * Series styling choice: Default is 0 and Custom is 1.
 */
namespace VolatilityTrend2.Enums
{
    public enum SeriesStyleType
    {
        Default = 0,
        Custom = 1
    }
}
