// Stand-in for the trading core's COM API (interop library TCTradeAdvAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
namespace TCTradeAdvAPILib
{
    public partial class TradeAdvAPI { }
    public partial class OrderSecurityItem { }
    public partial class OrderStatusItems { }
    public enum OrderSecurityStatus { tcsDELETED }
}
