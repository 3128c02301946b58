// Stand-in for the trading core's COM API (interop library TCMemberLoginAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
namespace TCMemberLoginAPILib
{
    public partial class MemberLoginAPI { }
}
