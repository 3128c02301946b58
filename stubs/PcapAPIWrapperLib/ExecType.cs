// Stand-in for the trading core's COM API (interop library PcapAPIWrapperLib): the execution types a report's
// ExecType is compared with. The numbers are those the trade stand-in (TCTradeWrapperAPILib) puts in its reports:
// a new order 0, a fill 2 (part 1), a cancel 4, a replace 5, a reject 8.
namespace PcapAPIWrapperLib
{
    public enum ExecType
    {
        New = 0,
        Canceled = 4,
        PendingReplaceDone = 5,
        Rejected = 8,
        PendingNew = 10,
        PendingReplace = 14,
        ReplaceRejected = 16,
        Dole = 17,
        EntrustmentMshShortOut = 18,
        EntrustmentMshShortIn = 19
    }
}
