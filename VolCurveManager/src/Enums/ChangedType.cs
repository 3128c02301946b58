/*
 * Three change directions used by ProductHeader; Par is the zero default.
 */
namespace VolCurveManager.Enums
{
    public enum ChangedType
    {
        Par,
        Up,
        Down,
    }
}
