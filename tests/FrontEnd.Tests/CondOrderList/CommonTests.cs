using CondOrderList;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.CondOrderList
{
    /// <summary>
    /// Condition defaults scale the theoretical value by the symbol's point value, read from the core's instrument info.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void GetPointValue_ReadsTheInstrumentsPointValue_ZeroWhenUnknownOrEmpty()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "10000", "6", "TC.O.SSE.510050.202612.C.3000");

            Assert.Equal(10000m, Common.GetPointValue("TC.O.SSE.510050.202612.C.3000"));
            Assert.Equal(0m, Common.GetPointValue("TC.O.SSE.510050.202612.C.9999"));
            Assert.Equal(0m, Common.GetPointValue(""));
        }
    }
}
