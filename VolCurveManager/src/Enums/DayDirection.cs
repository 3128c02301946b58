/*
 * Whether a day step adds or subtracts, valued zero and one.
 */
namespace VolCurveManager.Enums
{
    public enum DayDirection
    {
        Add = 0,
        Subtract = 1
    }
}
