/*
 * Two ATM display modes, matched to checkable controls by ATMDisplayModeBooleanConverter.
 */
namespace VolCurveManager.Enums
{
    public enum ATMDisplayMode
    {
        None,
        Percentage,
    }
}
