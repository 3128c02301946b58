using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Order;
using StrategyMonitor;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.StrategyMonitor
{
    /// <summary>
    /// The monitor's helpers its send path rests on: a leg's saved "broker-account" is found among the
    /// logged-in accounts, and a HOT/HOT2 leg is sent as the month the core names.
    /// </summary>
    public class StrategyMonitorCommonTests
    {
        [Fact]
        public void GetAccount_MatchesBrokerAndAccountTogether()
        {
            var first = new TradingAccount { BrokerId = "8888", AccountId = "A1" };
            var second = new TradingAccount { BrokerId = "9999", AccountId = "A1" };
            Common.list_tradingAccount = new List<TradingAccount> { first, second };

            Assert.Same(second, Common.GetAccount("TC.F.CFFEX.IF.202606", false, "9999", "A1"));
            Assert.Null(Common.GetAccount("TC.F.CFFEX.IF.202606", false, "7777", "A1"));
        }

        [Fact]
        public void ConvertFromHOT_ResolvesTheMainMonthsOnly()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.DCE.i.202609", "HotMonth", "TC.F.DCE.i.HOT");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.DCE.i.202701", "HotMonth2", "TC.F.DCE.i.HOT2");

            Assert.Equal("TC.F.DCE.i.202609", Common.ConvertFromHOT("TC.F.DCE.i.HOT"));
            Assert.Equal("TC.F.DCE.i.202701", Common.ConvertFromHOT("TC.F.DCE.i.HOT2"));
            Assert.Equal("TC.F.DCE.i", Common.ConvertFromHOT("TC.F.DCE.i"));
        }
    }
}
