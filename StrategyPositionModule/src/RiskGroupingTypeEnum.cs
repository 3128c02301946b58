/*
 * Two values, Create and Edit, select a risk grouping mode.
 */
namespace StrategyPositionModule
{
    public enum RiskGroupingTypeEnum
    {
        Create,
        Edit
    }
}
