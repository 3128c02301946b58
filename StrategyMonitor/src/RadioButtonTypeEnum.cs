/*
 * Three selection modes whose explicit values keep integer casts at 0, 1 and 2.
 */
namespace StrategyMonitor
{
    public enum RadioButtonTypeEnum
    {
        Working = 0,
        Filled = 1,
        All = 2
    }
}
