/*
 * Selects whether the Y axis shows plain values or percentages.
 */
namespace TechnologyChart.DataStruct
{
    public enum YAxisTypeEnum
    {
        Normal,
        Percentage
    }
}
