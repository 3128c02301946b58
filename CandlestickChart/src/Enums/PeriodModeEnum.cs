/*
 * Each bar period's value is its length in seconds, for example FifteenMinutes is 900.
 */
namespace CandlestickChart.Enums
{
    public enum PeriodModeEnum
    {
        None = -1,
        OneMinute = 60,
        ThreeMinutes = 180,
        FiveMinutes = 300,
        FifteenMinutes = 900,
    }
}
