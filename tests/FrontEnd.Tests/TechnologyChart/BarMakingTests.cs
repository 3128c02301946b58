/*
 * Drives KDataMakerGroupController and its bar makers against a FakeService of IQuoteService that
 * the makers get from the CommonServiceLocator provider set in the static constructor. Each
 * history request is answered by hand: AnswerHistory finds the recorded SubMinK or SubDayK call,
 * reads its numeric range, stores the rows that GetMinKData or GetDayKData return by index, and
 * raises the completion event with that range and the row count. Live trades are raised as
 * OnQuoteData events. The makers work off the test thread, so every check polls with WaitFor.
 * Quotes and Rows are static and shared, and the Collection attribute puts these tests in one
 * xUnit collection so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TechnologyChart;
using TechnologyChart.DataStruct;
using TechnologyChart.Model;
using FrontEnd.Tests.TimeAndSales;
using Xunit;

namespace FrontEnd.Tests.TechnologyChart
{
    /// <summary>
    /// The chart's bar making as the chart view model joins it: a KDataMakerGroupController makes
    /// the main symbol's maker, which asks the quote service for minute or day K history and turns
    /// the rows (and then live trades) into bars of the chosen interval.
    /// </summary>
    [Collection("TechnologyChart")]
    public class BarMakingTests
    {
        // The bar makers read the quote service once, from the locator, when their type is first used.
        private static readonly FakeService<IQuoteService> Quotes = new FakeService<IQuoteService>();
        /// <summary>
        /// Reply rows keyed by their index, from 0 to the row count less one.
        /// </summary>
        private static readonly Dictionary<int, KDataBase> Rows = new Dictionary<int, KDataBase>();
        private static readonly object RowsLock = new object();

        /// <summary>
        /// Runs once, before any test in this class.
        /// </summary>
        static BarMakingTests()
        {
            TechnologyChartModule.Logger = new FakeService<ICommonLogs>().Service;
            // The fourth argument of a GetMinKData or GetDayKData call is used as the row index;
            // an index with no row answers null.
            Quotes.Answers["GetMinKData"] = a => { lock (RowsLock) return Rows.TryGetValue((int)a[3], out var row) ? row : null; };
            Quotes.Answers["GetDayKData"] = a => { lock (RowsLock) return Rows.TryGetValue((int)a[3], out var row) ? row : null; };
            ServiceLocator.SetLocatorProvider(() => new Locator(Quotes.Service));
            // Forcing KDataMakerBase's static setup here makes it read the quote service after the
            // locator provider is in place.
            RuntimeHelpers.RunClassConstructor(typeof(KDataMakerBase).TypeHandle);
        }

        /// <summary>
        /// Local midnight of yesterday, so the history rows lie in the past.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-1);

        private static MinKData Row(DateTime local, string open, string high, string low, string close, long volume, bool isLast = false)
            => Row<MinKData>(local, open, high, low, close, volume, isLast);

        private static T Row<T>(DateTime local, string open, string high, string low, string close, long volume, bool isLast = false) where T : KDataBase, new()
        {
            // Rows carry UTC: for 2024-01-15 01:30:05 UTC, Date is 20240115 and Time is 13005
            // (hhmmss).
            var utc = local.ToUniversalTime();
            return new T
            {
                Date = utc.Year * 10000 + utc.Month * 100 + utc.Day,
                Time = utc.Hour * 10000 + utc.Minute * 100 + utc.Second,
                OpenString = open, HighString = high, LowString = low, CloseString = close,
                Volume = volume, IsLast = isLast
            };
        }

        /// <summary>
        /// Every symbol has a 0.5 tick; the first test expects ValueFormat "0.0" from it.
        /// </summary>
        private static SymbolInfoBase Symbol(string name) => new SymbolInfoBase { Symbol = name, TickSize = 0.5m };

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms and fails with "timed out" after ten seconds.
            var end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits for the history request of the symbol, answers it with the rows and returns its range.
        /// </summary>
        private static int[] AnswerHistory(string method, string eventName, string symbol, params KDataBase[] rows)
        {
            string call = null;
            // Takes the latest call whose text starts with the method and symbol, reading the
            // shared call list under its lock.
            WaitFor(() => { lock (Quotes.Calls) call = Quotes.Calls.LastOrDefault(c => c.StartsWith(method + "(" + symbol + ",")); return call != null; });
            // Removing the call makes a later answer for the same symbol wait for a new request.
            lock (Quotes.Calls) Quotes.Calls.Remove(call);
            // Every run of digits right after a comma, in order: a call text like M(S,12,34) gives
            // 12 and 34; the symbol follows "(" and is not picked up.
            var range = Regex.Matches(call, @",(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            lock (RowsLock)
            {
                // Cleared first so rows of an earlier answer can't be served for this one.
                Rows.Clear();
                for (var i = 0; i < rows.Length; i++) Rows[i] = rows[i];
            }
            // OnMinKData takes one more trailing string argument than OnDayKData.
            if (eventName == "OnMinKData") Quotes.Raise(eventName, symbol, range[0], range[1], rows.Length, "");
            else Quotes.Raise(eventName, symbol, range[0], range[1], rows.Length);
            return range;
        }

        [Fact]
        public void HistoryRowsBecomeBarsOfTheInterval()
        {
            var group = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var maker = group.CreateMain(Symbol("TXF1"), 5, KTypeEnum.Minutes);
            group.OrderData();
            // OrderData sends the history request and the group reports loading until the maker
            // finishes.
            Assert.True(group.IsLoading);

            AnswerHistory("SubMinK", "OnMinKData", "TXF1",
                Row(Day.AddHours(10), "99", "99", "99", "99", 3),
                Row(Day.AddHours(10).AddMinutes(5), "100", "101", "99.5", "100.5", 10),
                Row(Day.AddHours(10).AddMinutes(7), "100.5", "103", "100", "102", 5),
                Row(Day.AddHours(10).AddMinutes(11), "102", "102.5", "101", "101.5", 7, true));
            // Rows at 10:00, 10:05, 10:07 and 10:11 fall into the 5-minute bars 10:00, 10:05 and
            // 10:10; the last row is flagged IsLast.
            WaitFor(() => maker.Status == ProviderStatusEnum.Finished && maker.ResultItemsCount == 3);

            var bars = maker.ResultItems;
            Assert.Equal(new[] { Day.AddHours(10), Day.AddHours(10).AddMinutes(5), Day.AddHours(10).AddMinutes(10) }, bars.Select(k => k.DataDateTime));
            // The 10:05 bar merges the 10:05 and 10:07 rows: first open 100, highest high 103,
            // lowest low 99.5, last close 102.
            Assert.Equal(new[] { 100m, 103m, 99.5m, 102m }, new[] { bars[1].Open, bars[1].High, bars[1].Low, bars[1].Close });
            // 10 + 5 = 15.
            Assert.Equal(15, bars[1].TodayVolume);
            // Each bar links to the bar before it.
            Assert.Same(bars[0], bars[1].Previous);
            Assert.False(group.IsLoading);
            Assert.Equal("0.0", maker.ValueFormat);
        }

        [Fact]
        public void LiveTradesUpdateTheLastBarOrOpenANewOne()
        {
            var group = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var maker = group.CreateMain(Symbol("MXF1"), 1, KTypeEnum.Minutes);
            var updated = new List<KData>();
            var added = new List<KData>();
            maker.KDataUpdate += k => { lock (updated) updated.Add(k); };
            maker.KDataAdded += k => { lock (added) added.Add(k); };
            group.OrderData();
            var last = DateTime.Now.AddMinutes(-2);
            // Two minutes ago, cut to the whole minute, so the history's last bar is still open to
            // trades.
            last = last.Date.AddHours(last.Hour).AddMinutes(last.Minute);
            AnswerHistory("SubMinK", "OnMinKData", "MXF1", Row(last.AddMinutes(-1), "50", "50", "50", "50", 1), Row(last, "50", "51", "49", "50", 4, true));
            WaitFor(() => maker.Status == ProviderStatusEnum.Finished && maker.ResultItemsCount == 2);
            // Once history is finished, the maker has subscribed the symbol's live quotes.
            Assert.Contains("SubSymbol(MXF1)", Quotes.Calls.ToArray());

            // TradingPrice is 1 here, but the bar values follow the price text, 52 and 48.
            Quotes.Raise("OnQuoteData", "MXF1", Trade(last.AddSeconds(30), "52", 2));
            WaitFor(() => { lock (updated) return updated.Count == 1; });
            Assert.Equal(new[] { 50m, 52m, 49m, 52m }, new[] { updated[0].Open, updated[0].High, updated[0].Low, updated[0].Close });
            // 50 open and 49 low stay, 52 raises the high and sets the close, and volume is 4 + 2
            // = 6.
            Assert.Equal(6, updated[0].TodayVolume);

            Quotes.Raise("OnQuoteData", "MXF1", Trade(last.AddMinutes(1).AddSeconds(5), "48", 1));
            // A trade of another symbol changes nothing for this maker.
            Quotes.Raise("OnQuoteData", "OTHER", Trade(last.AddMinutes(1).AddSeconds(6), "1", 1));
            WaitFor(() => { lock (added) return added.Count == 1; });
            Assert.Equal(last.AddMinutes(1), added[0].DataDateTime);
            Assert.Equal(48m, added[0].Close);
            WaitFor(() => maker.ResultItemsCount == 3);
            // The new bar's Previous is the former last bar, compared by Guid.
            Assert.Equal(maker.ResultItems[1].Guid, maker.ResultItems[2].Previous.Guid);

            maker.Dispose();
            // Disposing the maker drops its live subscription.
            Assert.Contains("UnSubSymbol(MXF1)", Quotes.Calls.ToArray());
        }

        private static QuoteData Trade(DateTime local, string price, int quantity)
        {
            var utc = local.ToUniversalTime();
            return new QuoteData
            {
                TradingPrice = 1,
                TradingPriceString = price,
                TradeQuantity = quantity,
                TradeDate = utc.Year * 10000 + utc.Month * 100 + utc.Day,
                FilledTime = utc.Hour * 10000 + utc.Minute * 100 + utc.Second
            };
        }

        [Fact]
        public void DayBarsMergeRowsOfOneDateAndAChangedIntervalRebuildsMinuteBars()
        {
            var days = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var dayMaker = days.CreateMain(Symbol("DAY1"), 1, KTypeEnum.Days);
            // The day maker is ordered directly rather than through its group.
            dayMaker.OrderData();
            AnswerHistory("SubDayK", "OnDayKData", "DAY1",
                Row<DayKData>(Day.AddDays(-1).AddHours(12), "10", "11", "9", "10", 1),
                Row<DayKData>(Day.AddHours(12), "10", "12", "10", "11", 2, true));
            WaitFor(() => dayMaker.Status == ProviderStatusEnum.Finished && dayMaker.ResultItemsCount == 2);
            // Rows at noon of two dates become bars at each date's local midnight.
            Assert.Equal(new[] { Day.AddDays(-1), Day }, dayMaker.ResultItems.Select(k => k.DataDateTime));

            var minutes = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var maker = minutes.CreateMain(Symbol("INT1"), 1, KTypeEnum.Minutes);
            minutes.OrderData();
            AnswerHistory("SubMinK", "OnMinKData", "INT1",
                Row(Day.AddHours(9), "1", "1", "1", "1", 1),
                Row(Day.AddHours(9).AddMinutes(3), "2", "2", "2", "2", 1),
                Row(Day.AddHours(9).AddMinutes(17), "3", "3", "3", "3", 1, true));
            WaitFor(() => maker.Status == ProviderStatusEnum.Finished && maker.ResultItemsCount == 3);

            // Rows at 9:00, 9:03 and 9:17 are regrouped into 15-minute bars at 9:00 and 9:15.
            minutes.ChangeInterval(15);
            WaitFor(() => maker.Interval == 15 && maker.ResultItemsCount == 2);
            Assert.Equal(new[] { Day.AddHours(9), Day.AddHours(9).AddMinutes(15) }, maker.ResultItems.Select(k => k.DataDateTime));
            // The 9:00 bar ends with the 9:03 row's close, 2.
            Assert.Equal(2m, maker.ResultItems[0].Close);
        }

        [Fact]
        public void ReloadAsksAgainAndARowOfAnotherRequestIsIgnored()
        {
            var group = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var maker = group.CreateMain(Symbol("RLD1"), 1, KTypeEnum.Minutes);
            group.OrderData();
            var range = AnswerHistory("SubMinK", "OnMinKData", "RLD1", Row(Day.AddHours(9), "1", "1", "1", "1", 1, true));
            WaitFor(() => maker.Status == ProviderStatusEnum.Finished && maker.ResultItemsCount == 1);

            // Reloading clears the bars at once and sends a new request.
            group.ReOrderData();
            Assert.Equal(0, maker.ResultItemsCount);
            // A reply for another range than the one asked for is not this chart's.
            string call = null;
            // The new request is found but left in the list, so the AnswerHistory below answers
            // that same call.
            WaitFor(() => { lock (Quotes.Calls) call = Quotes.Calls.LastOrDefault(c => c.StartsWith("SubMinK(RLD1,")); return call != null; });
            // The start is one less than the range asked for, so this completion is not taken.
            Quotes.Raise("OnMinKData", "RLD1", range[0] - 1, range[1], 1, "");
            Thread.Sleep(200);
            Assert.Equal(0, maker.ResultItemsCount);

            AnswerHistory("SubMinK", "OnMinKData", "RLD1", Row(Day.AddHours(9), "1", "1", "1", "1", 1), Row(Day.AddHours(9).AddMinutes(1), "2", "2", "2", "2", 1, true));
            WaitFor(() => maker.Status == ProviderStatusEnum.Finished && maker.ResultItemsCount == 2);
        }

        [Fact]
        public void AnAddedSymbolsBarsAreAlignedToTheMainSymbolsBars()
        {
            var group = new KDataMakerGroupController(new FakeService<ITradingSessionService>().Service);
            var main = group.CreateMain(Symbol("ALN1"), 1, KTypeEnum.Minutes);
            group.OrderData();
            AnswerHistory("SubMinK", "OnMinKData", "ALN1",
                Row(Day.AddHours(9), "1", "1", "1", "1", 1),
                Row(Day.AddHours(9).AddMinutes(1), "1", "1", "1", "1", 1),
                Row(Day.AddHours(9).AddMinutes(2), "1", "1", "1", "1", 1, true));
            WaitFor(() => main.Status == ProviderStatusEnum.Finished && main.ResultItemsCount == 3);

            // Creating the child sends its own history request without another OrderData.
            var child = group.CreateChild(Symbol("ALN2"));
            AnswerHistory("SubMinK", "OnMinKData", "ALN2",
                Row(Day.AddHours(9).AddMinutes(1), "5", "5", "5", "5", 1),
                Row(Day.AddHours(9).AddMinutes(5), "6", "6", "6", "6", 1, true));
            WaitFor(() => child.Status == ProviderStatusEnum.Finished && child.ResultItemsCount == 3);

            var bars = child.ResultItems;
            Assert.Equal(main.ResultItems.Select(k => k.DataDateTime), bars.Select(k => k.DataDateTime));
            // The child has bars exactly at the main symbol's three times: 9:01 holds its close 5,
            // times without a child row hold 0, and the 9:05 row, past the main's last bar, has
            // none.
            Assert.Equal(new[] { 0m, 5m, 0m }, bars.Select(k => k.Close));
        }

        /// <summary>
        /// Resolves IQuoteService to the given instance; any other type resolves to null, and a
        /// request for all instances returns an empty list.
        /// </summary>
        private class Locator : ServiceLocatorImplBase
        {
            private readonly IQuoteService quoteService;

            public Locator(IQuoteService quoteService)
            {
                this.quoteService = quoteService;
            }

            protected override object DoGetInstance(Type serviceType, string key) => serviceType == typeof(IQuoteService) ? quoteService : null;

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new object[0];
        }
    }
}
