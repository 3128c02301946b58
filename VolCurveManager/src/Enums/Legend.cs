/*
 * Eight legend keys; Auto is the zero value unset fields hold.
 */
namespace VolCurveManager.Enums
{
    public enum Legend
    {
        Auto,
        FitIV,
        SIV,
        BIV,
        Settle,
        User,
        Historical,
        YCloseImpVol,
    }
}
