/*
 * Direction of a change: Par, Up or Down, numbered 0 to 2.
 */
namespace VolatilityTrend2.Enums
{
    public enum ChangedType
    {
        Par = 0,
        Up = 1,
        Down = 2
    }
}
