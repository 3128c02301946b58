/*
 * Feeds data into the workspace's quote service through TCQuoteAPIEx, as the trading core would,
 * and reads it back through the service's interfaces: tick size and symbol lookup from reference
 * data, the series-clear event from a command message, and class types from classification lists.
 */
using System.Diagnostics;
using System.Threading;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI.Enums;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.RenneTix
{
    public class QuoteServiceTests
    {
        // The workspace's service, connected as WorkspaceStart.Start connects it.
        private static IQuoteService ConnectedQuotes()
        {
            var quotes = TradingServices.Get<IQuoteService>();
            // Initialize runs before any data is fed, as at workspace start.
            quotes.Initialize();
            return quotes;
        }

        [Fact]
        public void SymbolInfoAndTheSymbolMasterComeFromTheCoresReferenceData()
        {
            var info = (ISymbolInfoService)ConnectedQuotes();
            // Two GetInstrumentInfo answers for the same symbol; the tick size read back below is
            // the 0.25 from the first.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "0.25", "2", "TC.F.CME.ES.202603");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "1", "Numerator", "TC.F.CME.ES.202603");
            // The answer is a count followed by symbol,name pairs split by "|". The key
            // "0||10||CME" is built from the same 0, 10 and "CME" that SymbolLookup passes below,
            // so the call finds this answer.
            TCQuoteAPIEx.FeedReferenceData("SymbolLookup", "2|TC.F.CME.ES.202603,E-mini|TC.F.CME.NQ.202603,Nasdaq", 0, "0||10||CME");

            Assert.Equal(0.25m, info.GetTickSize("TC.F.CME.ES.202603"));
            SymbolLookupStruct found = info.SymbolLookup(0, 10, "CME");
            Assert.Equal(2, found.TotalCount);
            Assert.Equal(new[] { "TC.F.CME.ES.202603", "TC.F.CME.NQ.202603" }, found.SymbolList.ConvertAll(s => s.Symbol));
            Assert.Equal("Nasdaq", found.SymbolList[1].Name);
        }

        [Fact]
        public void ASeriesRestoreTellsTheWidgetsWhichSeriesToReload()
        {
            var quotes = ConnectedQuotes();
            string cleared = null;
            quotes.OnSubSecurityClear += symbol => cleared = symbol;
            // A data-service series-restore command carrying a symbol is expected to raise
            // OnSubSecurityClear with that symbol.
            TCQuoteAPIEx.FeedCommandMsg((int)TCoreQuoteDLLEventType.EVT_DATASERVICE, (int)TCoreQuoteDLLEventCode.CMD_SERIES_RESTORE, "TC.F.CME.ES.202603");

            Assert.Equal("TC.F.CME.ES.202603", cleared);
        }

        [Fact]
        public void AClassTypeListedAfterASpreadClassTypeKeepsItsOwnKey()
        {
            var info = (ISymbolInfoService)ConnectedQuotes();
            // Lists go in order of series (a ZS spread first, then ZC), then class types, then
            // exchange; the test checks that ZC, listed after the spread, still gets its own class
            // type.
            TCQuoteAPIEx.FeedSymbolClassifications("FUT", "CBOT", "ZS", "", "", "TC.F.CBOT.ZS.202603^202605,ZS Mar/May");
            TCQuoteAPIEx.FeedSymbolClassifications("FUT", "CBOT", "ZC", "", "", "TC.F.CBOT.ZC.202603,ZC Mar");
            TCQuoteAPIEx.FeedSymbolClassifications("FUT", "CBOT", "", "", "", "ZS,Soybeans|ZC,Corn");
            TCQuoteAPIEx.FeedSymbolClassifications("FUT", "", "", "", "", "CBOT,CBOT");
            // Class types become readable some time after the feed, so the lookup is polled every
            // 20 ms for up to five seconds.
            Stopwatch wait = Stopwatch.StartNew();
            while (info.GetClassTypeInfo("CBOT", "ZC", SymbolType.Future.ToString()) == null && wait.ElapsedMilliseconds < 5000) Thread.Sleep(20);

            // The ?. turns a lookup still missing after the wait into a failed assertion on null,
            // not an exception.
            Assert.Equal("Corn", info.GetClassTypeInfo("CBOT", "ZC", SymbolType.Future.ToString())?.Name);
        }
    }
}
