/*
 * Chart data source: Normal or Greeks, numbered 0 and 1.
 */
namespace VolatilityTrend2.Enums
{
    public enum ChartDataType
    {
        Normal = 0,
        Greeks = 1
    }
}
