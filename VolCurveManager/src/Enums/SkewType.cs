/*
 * Three skew kinds; VolatilityCurveGraph.SkewType holds one, defaulting to Strike.
 */
namespace VolCurveManager.Enums
{
    public enum SkewType
    {
        Strike,
        Delta,
        StandardStrike
    }
}
