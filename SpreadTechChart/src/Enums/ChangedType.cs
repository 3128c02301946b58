/*
 * Labels a change as Par (0), Up (1) or Down (2).
 */
namespace SpreadTechChart.Enums
{
    public enum ChangedType
    {
        Par = 0,
        Up,
        Down,
    }
}
