/*
 * Chart value mode: None, Percentage or Changed, numbered 0 to 2.
 */
namespace VolatilityTrend2.Enums
{
    public enum ChartMode
    {
        None = 0,
        Percentage = 1,
        Changed = 2
    }
}
