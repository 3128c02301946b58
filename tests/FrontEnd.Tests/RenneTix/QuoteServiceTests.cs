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
            quotes.Initialize();
            return quotes;
        }

        [Fact]
        public void AQuotePutIntoTheCoreReachesASubscriberAsQuoteData()
        {
            IQuoteService quotes = ConnectedQuotes();
            QuoteData received = null;
            quotes.OnQuoteData += (symbol, data) => { if (data.Symbol == "TC.F.TWF.TXF.202603") received = data; };

            quotes.SubSymbol("TC.F.TWF.TXF.202603");
            var clock = Stopwatch.StartNew();
            while (received == null && clock.ElapsedMilliseconds < 5000)
            {
                TCQuoteAPIEx.FeedQuoteData((int)TCoreQuoteDLLSymbolType.EVT_FUTURE, (int)TCoreQuoteDLLDataType.EVT_QUOTE,
                    new QuoteDataFuture { Symbol = "TC.F.TWF.TXF.202603", TradingPrice = 185000000000000L }, "TradingPrice");
                Thread.Sleep(50);
            }

            Assert.NotNull(received);
            Assert.Equal(185000000000000L, received.TradingPrice);
        }

        [Fact]
        public void SymbolInfoAndTheSymbolMasterComeFromTheCoresReferenceData()
        {
            var info = (ISymbolInfoService)ConnectedQuotes();
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "0.25", "2", "TC.F.CME.ES.202603");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "1", "Numerator", "TC.F.CME.ES.202603");
            TCQuoteAPIEx.FeedReferenceData("SymbolLookup", "2|TC.F.CME.ES.202603,E-mini|TC.F.CME.NQ.202603,Nasdaq", 0, "0||10||CME");

            Assert.Equal(0.25m, info.GetTickSize("TC.F.CME.ES.202603"));
            SymbolLookupStruct found = info.SymbolLookup(0, 10, "CME");
            Assert.Equal(2, found.TotalCount);
            Assert.Equal(new[] { "TC.F.CME.ES.202603", "TC.F.CME.NQ.202603" }, found.SymbolList.ConvertAll(s => s.Symbol));
            Assert.Equal("Nasdaq", found.SymbolList[1].Name);
        }
    }
}
