/*
 * Checks the greeks service end to end against the quote API: a provider made by GreeksService
 * subscribes option symbols, GetGreeksAndPnlAsync waits on a worker task, and the test thread
 * keeps pushing greeks replies into TCQuoteAPIEx until that wait ends. Each reply is built slot by
 * slot and carries the provider's own greeks type, read by reflection. Values travel as longs
 * scaled by ten billion, and the asserts read them back as decimals per price offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.TCoreGreeksService
{
    public class GreeksServiceTests
    {
        /// <summary>
        /// Scale of the core's long values: 2 × 10^10 comes back as 2.
        /// </summary>
        private const long TenBillion = 10000000000L;

        /// <summary>The core's reply for one symbol: the greeks type it was asked under and the value slots of each price group.</summary>
        private static OptionGreeks Reply(string symbol, string greeksType, Dictionary<int, long> values)
        {
            var reply = new OptionGreeks { Symbol = symbol, GreeksType = greeksType };
            // Fills slots 0 to 39 and 3000 to 3039; a slot missing from the dictionary gets 0.
            for (int i = 0; i < 3040; i++)
            {
                // Jumps over the middle so the second block starts at 3000, where slot 3001
                // carries Charm in the first test.
                if (i == 40) i = 3000;
                reply.FeedValue("GetValueFromIndex", values.TryGetValue(i, out long v) ? v : 0L, i);
            }
            return reply;
        }

        /// <summary>Asks the provider for greeks and answers as the core would, once the symbol is subscribed.</summary>
        private static Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> AskAndAnswer(IGreeksDataProvider provider, string symbol, Dictionary<int, long> values)
        {
            // Read from the provider's private field so each reply names the same greeks type the
            // provider asked under.
            string greeksType = (string)provider.GetType().GetField("m_strGreeksType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            provider.AddSymbol(symbol);
            var ask = Task.Run(() => provider.GetGreeksAndPnlAsync());
            var clock = Stopwatch.StartNew();
            // Replies are resent every 50 ms until the wait ends, so one that arrives before the
            // symbol is subscribed is not the only one; the 5 s cap keeps a wait that never ends
            // from blocking the run.
            while (!ask.IsCompleted && clock.ElapsedMilliseconds < 5000)
            {
                TCQuoteAPIEx.FeedQuoteData(3, (int)DataType.GREEKS, Reply(symbol, greeksType, values));
                ask.Wait(50);
            }
            Assert.True(ask.IsCompleted, "no greeks came back");
            return ask.Result;
        }

        [Fact]
        public void GreeksOfASymbolComeBackFromTheCorePerPriceOffset()
        {
            IGreeksService service = new global::TCoreGreeksService.GreeksService();
            using (IGreeksDataProvider provider = service.GetGreeksDataProvider(100m, "20260101", "20260301", 1, 0.5m, 0m, 0.2, "TC.F.TWF.TXF.202603"))
            {
                // Slots come in blocks of ten per price group: 1 delta, 2 gamma, 6 PNL, 8
                // underlying price. Slots 0 to 9 are offset 0, 10 to 19 are +0.5 and 20 to 29 are
                // −0.5. Delta slots are scaled ten times more, so 5 × 10^11 reads as 0.5.
                var values = new Dictionary<int, long>
                {
                    [1] = 5 * TenBillion * 10, [3001] = 2 * TenBillion, [2] = 3 * TenBillion, [8] = 100 * TenBillion, [6] = long.MinValue,
                    [11] = 4 * TenBillion * 10, [18] = 101 * TenBillion,
                    [21] = 6 * TenBillion * 10, [28] = 99 * TenBillion,
                };

                var result = AskAndAnswer(provider, "TC.O.TWF.TXO.202603.C.20000", values);

                var groups = result["TC.O.TWF.TXO.202603.C.20000"];
                // Assert.Equal on sequences checks order too: offset 0 first, then +0.5, then
                // −0.5.
                Assert.Equal(new[] { 0m, 0.5m, -0.5m }, groups.Keys);
                Assert.Equal(0.5m, groups[0m].Delta);
                Assert.Equal(2m, groups[0m].Charm);
                Assert.Equal(3m, groups[0m].Gamma);
                Assert.Equal(100m, groups[0m].UnderlyingPrice);
                // long.MinValue in the PNL slot reads as 0, not as a huge negative number.
                Assert.Equal(0m, groups[0m].CurrentPNL);
                // Slot 11 = 4 × 10^11 gives the +0.5 group a delta of 0.4, and slot 18 gives it an
                // underlying of 101.
                Assert.Equal(0.4m, groups[0.5m].Delta);
                Assert.Equal(99m, groups[-0.5m].UnderlyingPrice);
            }
        }

        /// <summary>A symbol whose replies carry no underlying price in their first group never gets a table; the wait still ends and gives what came back.</summary>
        [Fact]
        public void TheWaitForGreeksEndsWhenASymbolIsNeverAnswered()
        {
            IGreeksService service = new global::TCoreGreeksService.GreeksService();
            using (IGreeksDataProvider provider = service.GetGreeksDataProvider(100m, "20260101", "20260301", 1, 0.5m, 0m, 0.2, "TC.F.TWF.TXF.202603"))
            {
                string greeksType = (string)provider.GetType().GetField("m_strGreeksType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
                provider.AddSymbol("TC.O.TWF.TXO.202603.C.20000");
                provider.AddSymbol("TC.O.TWF.TXO.202603.P.20000");
                var ask = Task.Run(() => provider.GetGreeksAndPnlAsync());
                var clock = Stopwatch.StartNew();
                // The cap is longer than in the first test because this wait has to end with the
                // put still unanswered.
                while (!ask.IsCompleted && clock.ElapsedMilliseconds < 15000)
                {
                    TCQuoteAPIEx.FeedQuoteData(3, (int)DataType.GREEKS, Reply("TC.O.TWF.TXO.202603.C.20000", greeksType, new Dictionary<int, long> { [8] = 100 * TenBillion }));
                    TCQuoteAPIEx.FeedQuoteData(3, (int)DataType.GREEKS, Reply("TC.O.TWF.TXO.202603.P.20000", greeksType, new Dictionary<int, long>()));
                    ask.Wait(50);
                }
                Assert.True(ask.IsCompleted, "the wait for greeks never ended");
                // The call, whose first group holds an underlying of 100, gets a table; the put,
                // all zeros, is left out.
                Assert.Equal(new[] { "TC.O.TWF.TXO.202603.C.20000" }, ask.Result.Keys);
            }
        }
    }
}
