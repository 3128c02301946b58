/*
 * Two selection modes; None is the zero default, Time the other.
 */
namespace VolCurveManager.Enums
{
    public enum SelectionMode
    {
        None,
        Time
    }
}
