// Stand-in for the trading core's COM API (interop library TCQuoteAdvAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
using System.Runtime.InteropServices;

namespace TCQuoteAdvAPILib
{
    public partial class QuoteAdvAPI { }
    [ComVisible(true), Guid("247EE934-CA08-4D15-85B7-4096C95FB292")]
    public partial class GreeksParameters { }
}
