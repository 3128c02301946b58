using TCQuoteWrapperAPILib;
using WebView2WidgetWrapper.Models;
using WebView2WidgetWrapper.Utils;
using Xunit;

namespace FrontEnd.Tests.WebView2WidgetWrapper
{
    /// <summary>
    /// The page parameters that the two web widgets put after the '#' of the address they hand to the
    /// browser, built as their ApplySymbol builds them (the rest of the address is built inside the
    /// views, which are controls and can't be created under Mono).
    /// </summary>
    [Collection("TCoreAPI core")]
    public class PageAddressTests
    {
        [Fact]
        public void VolatilityConesPageGetsThePageCodeOfTheUnderlyingAndTwoWeeks()
        {
            string hash = new VolatilityConesURLHash { To = "WEB", Symbol = Symbol.GetSS2Symbol("TC.F.SHFE.rb.202505"), Interval = "2w" }.ToJsonString();

            Assert.Equal("{\"to\":\"WEB\",\"s\":\"I.F.SHFE.rb.202505\",\"r\":\"2w\"}", hash);
        }

        [Fact]
        public void DailyChartsPageGetsTheCoresPageCodeAndTradingDays()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "I.S.SSE.510050", "Symbol.SS2", "TC.S.SSE.510050");

            string hash = new DailyChartsURLHash { To = "WEB", Symbol = Symbol.GetSS2Symbol("TC.S.SSE.510050"), TradingDays = 1 }.ToJsonString();

            Assert.Equal("{\"to\":\"WEB\",\"s\":\"I.S.SSE.510050\",\"tradingDays\":1}", hash);
        }

        [Fact]
        public void PageCodeTakesTheCoresProductCodeElseTheKnownPrefixes()
        {
            // The core's code, kept per product, replaces the first four segments; month, side and strike stay.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "I.O.CFFEX.IO", "Symbol.SS2", "TC.O.CFFEX.IO");
            Assert.Equal("I.O.CFFEX.IO.202506.C.3800", Symbol.GetSS2Symbol("TC.O.CFFEX.IO.202506.C.3800"));

            // Without one: an option and a spread by prefix; any other code is sent as it is.
            Assert.Equal("I.O.DCE.m.202509.P.2800", Symbol.GetSS2Symbol("TC.O.DCE.m.202509.P.2800"));
            Assert.Equal("I.F.DCE.m.202509.202601", Symbol.GetSS2Symbol("TC.F2.DCE.m.202509^202601"));
            Assert.Equal("TC.S.SZSE.000001", Symbol.GetSS2Symbol("TC.S.SZSE.000001"));
        }
    }
}
