using System.Reflection;
using FrontEnd.Tests.TimeAndSales;
using OptionBreakdown;
using Puzzle.Interfaces.Infrastructure;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.OptionBreakdown
{
    /// <summary>How the breakdown finds the underlying (and, for SSE options, the future) of the symbol it shows.</summary>
    [Collection("TCoreAPI core")]
    public class CommonTests
    {
        /// <summary>
        /// The static constructor runs once, before the first test uses the class, so the log is in
        /// place when Common first loads and copies it.
        /// </summary>
        static CommonTests()
        {
            // Common copies the module's log when it first loads; the workspace hands that log in through OnInitialized.
            typeof(OptionBreakdownModule).GetField("commonLogs", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new FakeService<ICommonLogs>().Service);
        }

        [Fact]
        public void AnSseOptionGetsItsUnderlyingAndItsFuture()
        {
            // Each feed pairs a GetInstrumentInfo answer with its query: "Underlying" and
            // "Underlying.F" for this option.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.S.SSE.510050", "Underlying", "TC.O.SSE.510050.202312.C.2.5");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.SSE.510050.202312", "Underlying.F", "TC.O.SSE.510050.202312.C.2.5");
            string underlying = "", future = "";

            Common.GetUnderlying("TC.O.SSE.510050.202312.C.2.5", ref underlying, ref future);

            Assert.Equal("TC.S.SSE.510050", underlying);
            Assert.Equal("TC.F.SSE.510050.202312", future);
        }

        [Fact]
        public void OtherExchangesLeaveTheFutureAsTheCallerHadIt()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.TWF.TXF.202309", "Underlying", "TC.O.TWF.TXO.202309.C.16000");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.TWF.TXF.202310", "Underlying.F", "TC.O.TWF.TXO.202309.C.16000");
            // future starts as "kept" so the test can tell whether GetUnderlying writes it; for
            // this TWF option it must not, even though "Underlying.F" was fed.
            string underlying = "", future = "kept";

            Common.GetUnderlying("TC.O.TWF.TXO.202309.C.16000", ref underlying, ref future);

            Assert.Equal("TC.F.TWF.TXF.202309", underlying);
            Assert.Equal("kept", future);
        }
    }
}
