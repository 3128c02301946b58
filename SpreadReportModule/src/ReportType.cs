/*
 * Names the three report kinds: Spread, PositionTrans and Sliced.
 */
namespace SpreadReportModule
{
    public enum ReportType
    {
        Spread,
        PositionTrans,
        Sliced
    }
}
