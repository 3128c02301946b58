/*
 * Kinds of fit; None is the zero value unset fields hold.
 */
namespace VolCurveManager.Enums
{
    public enum FitType
    {
        None,
        User,
        Autofit,
        Settlement
    }
}
