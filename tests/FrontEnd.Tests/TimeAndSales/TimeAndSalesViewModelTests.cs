/*
 * Tests drive TimeAndSalesViewModel through fake quote and symbol-info services. AddTick appends
 * trades to a shared list, and the fake GetMatchListData answers from that list by index. Raising
 * OnMatchListData with a count makes the view model's background task fetch and show rows in
 * ItemsSource. Each test sets Symbol first, which subscribes, then announces counts and spins
 * until the expected row count appears, because rows arrive off the test thread. The checks cover
 * ordering, colouring, dropped ticks, the view's lock, reloading after a gap, symbol switching and
 * layout round-trips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TimeAndSales;
using TimeAndSales.DataStruct;
using TimeAndSales.ViewModels;
using Xunit;

namespace FrontEnd.Tests.TimeAndSales
{
    public class TimeAndSalesViewModelTests
    {
        private readonly FakeService<IQuoteService> quotes = new FakeService<IQuoteService>();
        private readonly FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();
        /// <summary>
        /// AddTick and the fake fetch answer take this list's lock, because the view model's
        /// background task reads it while the test thread appends.
        /// </summary>
        private readonly List<MatchListData> ticks = new List<MatchListData>();
        private readonly TimeAndSalesViewModel viewModel;

        public TimeAndSalesViewModelTests()
        {
            // The module's static Logger gets a fake before any view model runs, so its logging
            // reaches a fake service.
            typeof(TimeAndSalesModule).GetProperty("Logger").SetValue(null, new FakeService<ICommonLogs>().Service);
            // Only ids starting with "TC." are known; "NOT.KNOWN" gets null, which the
            // symbol-switch test relies on to keep the old symbol.
            symbols.Answers["GetSymbolInfo"] = a => ((string)a[0]).StartsWith("TC.") ? new SymbolInfoBase { Symbol = (string)a[0] } : null;
            // a[3] is the fetch index, so "GetMatchListData(TC.F.TWF.FITX,0,0,5)" reads ticks[5].
            // An index past the end, or a slot set to null, answers null, which the missing-batch
            // test uses.
            quotes.Answers["GetMatchListData"] = a => { lock (ticks) return (int)a[3] < ticks.Count ? ticks[(int)a[3]] : null; };
            viewModel = NewViewModel(quotes.Service, symbols.Service);
        }

        /// <summary>
        /// The constructor's work less its one WPF call (BindingOperations lives in PresentationFramework, which Mono lacks):
        /// the field initializers, the two services and the OnSubSecurityClear handler.
        /// </summary>
        private static TimeAndSalesViewModel NewViewModel(IQuoteService quoteService, ISymbolInfoService symbolInfoService)
        {
            // No constructor or field initializer runs, so any field left unset below stays null
            // or zero.
            var vm = (TimeAndSalesViewModel)FormatterServices.GetUninitializedObject(typeof(TimeAndSalesViewModel));
            void Set(string field, object value) => typeof(TimeAndSalesViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(vm, value);
            Set("readerWriterLockSlim", new ReaderWriterLockSlim());
            // With 130 ticks the first load spans two batches, so this first count decides where
            // the older batch starts.
            Set("firstDataCount", 100);
            // This starts at 10 so that the filter test's first assignment of 10 changes nothing
            // and raises no notification.
            Set("hihgLightQty", 10);
            Set("<ItemsSource>k__BackingField", new ObservableCollection<TimeSalesData>());
            // The lock test takes this same object to hold rows back.
            Set("uiThreadLockObject", new object());
            Set("quoteService", quoteService);
            Set("symbolInfoService", symbolInfoService);
            MethodInfo onClear = typeof(TimeAndSalesViewModel).GetMethod("QuoteService_OnSubSecurityClear", BindingFlags.Instance | BindingFlags.NonPublic);
            // The private handler is bound to vm, so OnSubSecurityClear raised on the fake reaches
            // it, as the resubscribe check needs.
            quoteService.OnSubSecurityClear += (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), vm, onClear);
            return vm;
        }

        /// <summary>One trade a second from 09:00:00 UTC on.</summary>
        private void AddTick(string symbol, long price, long bid, long ask, int qty, int date = 20240115)
        {
            // The time is HHMMSS counted from 90000. The 131st tick has Count 130, which gives
            // 90000 + 2*100 + 10 = 90210, that is 09:02:10 UTC.
            lock (ticks) ticks.Add(new MatchListData(symbol, ask, bid, price, date, 90000 + ticks.Count / 60 * 100 + ticks.Count % 60, ticks.Count, qty, qty));
        }

        /// <summary>The service announces its count for the symbol; waits until the view model's background task has shown that many rows.</summary>
        private void Announce(string symbol, int shownRows)
        {
            // The last argument is the count the service holds for the symbol. The wait allows
            // five seconds because rows are added on a background task.
            quotes.Raise("OnMatchListData", symbol, 0, 0, ticks.Count);
            Assert.True(SpinWait.SpinUntil(() => viewModel.ItemsSource.Count == shownRows, 5000), "rows shown: " + viewModel.ItemsSource.Count);
        }

        [Fact]
        public void ShowTrades_FirstLoadShowsAllNewestFirst_LaterTicksGoOnTop()
        {
            // Prices cycle 100, 101, 102 and quantities run 1 to 130, so each row can be told
            // apart by its Qty.
            for (int i = 0; i < 130; i++) AddTick("TC.F.TWF.FITX", 100 + i % 3, 101, 102, 1 + i);
            viewModel.Symbol = "TC.F.TWF.FITX";
            // Setting Symbol subscribes at once on the test thread, so the call is already logged.
            Assert.Contains("SubMatchList(TC.F.TWF.FITX,0,0)", quotes.Calls);
            int loaded = 0;
            viewModel.Loaded += vm => loaded++;

            Announce("TC.F.TWF.FITX", 130);
            Assert.False(viewModel.IsLoading);
            Assert.Equal(1, loaded);
            Assert.Equal(Enumerable.Range(1, 130).Reverse(), viewModel.ItemsSource.Select(r => r.Qty));
            // Loaded rows are coloured as inserted ones, by their own bid/ask against the older row's price, across both batches.
            Assert.Equal(new[] { 2, 1, 1, 2, 2 }, new[] { 0, 1, 2, 3, 99 }.Select(i => viewModel.ItemsSource[i].PriceColor));
            // Row 100 is the newest row of the older batch; its NextNode is row 99, so the rows
            // link across the batch edge.
            Assert.Same(viewModel.ItemsSource[99], viewModel.ItemsSource[100].NextNode);

            // The older row here is tick 129 at price 100, which lies between this tick's bid of
            // 99 and ask of 105.
            AddTick("TC.F.TWF.FITX", 110, 99, 105, 500);
            Announce("TC.F.TWF.FITX", 131);
            Assert.Equal(500, viewModel.ItemsSource[0].Qty);
            Assert.Same(viewModel.ItemsSource[1], viewModel.ItemsSource[0].PreviousNode);
            // This is the 09:02:10 UTC time from AddTick, shown in local time.
            Assert.Equal(new DateTime(2024, 1, 15, 9, 2, 10, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss"), viewModel.ItemsSource[0].FilledDatetimeString);
        }

        [Fact]
        public void ShowTrades_RowsWaitWhileTheViewHoldsTheCollectionsLock()
        {
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 1);
            viewModel.Symbol = "TC.F.TWF.FITX";
            // The lock the constructor registers with WPF, which takes it while it reads the rows.
            object viewLock = typeof(TimeAndSalesViewModel).GetField("uiThreadLockObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewModel);
            lock (viewLock)
            {
                // The event is raised while the test holds the view's lock, so the task cannot add
                // the row.
                quotes.Raise("OnMatchListData", "TC.F.TWF.FITX", 0, 0, 1);
                Thread.Sleep(300);
                Assert.Empty(viewModel.ItemsSource);
            }
            // Once the lock is released, the waiting row arrives.
            Assert.True(SpinWait.SpinUntil(() => viewModel.ItemsSource.Count == 1, 5000));
        }

        [Fact]
        public void TickRules_InvalidTicksDropped_ColourAgainstNeighbourQuote_GroupFlipsOnPriceChange()
        {
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 1);
            AddTick("TC.F.TWF.FITX", 0, 99, 101, 1);          // no price
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 0);        // no quantity
            AddTick("TC.F.TWF.FITX", 101, 99, 100, 2);        // ask at or under the older price
            AddTick("TC.F.TWF.FITX", 101, 101, 102, 3);       // bid at or over the older price
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 4, date: 0);  // no date
            viewModel.Symbol = "TC.F.TWF.FITX";
            // Only 3 of the 6 ticks are shown: those with no price, no quantity or no date are
            // dropped.
            Announce("TC.F.TWF.FITX", 3);
            AddTick("TC.F.TWF.FITX", 105, 100, 110, 5);       // older price inside the spread
            Announce("TC.F.TWF.FITX", 4);

            var rows = viewModel.ItemsSource;
            Assert.Equal(new[] { 5, 3, 2, 1 }, rows.Select(r => r.Qty));
            // A new row is coloured by where its own bid/ask stands against the older row's price: 1 bid side, 2 ask side.
            Assert.Equal(new[] { 0, 1, 2, 0 }, rows.Select(r => r.PriceColor));
            // The group flips whenever the price changes: qty 1 at 100 is group 0, qty 2 at 101
            // flips to 1, qty 3 at 101 stays 1, and qty 5 at 105 flips back to 0.
            Assert.Equal(new[] { 0, 1, 1, 0 }, rows.Select(r => r.PriceGroup));

            // Underlying ("TC.F.U_") ticks keep a zero quantity.
            ticks.Clear();
            // The quantity is zero yet the row must still show, since this id is an underlying.
            AddTick("TC.F.U_TWF.TXF", 100, 99, 101, 0);
            viewModel.Symbol = "TC.F.U_TWF.TXF";
            Announce("TC.F.U_TWF.TXF", 1);
        }

        [Fact]
        public void ShowTrades_OlderBatchMissing_DropsRowsAndReloadsOnNextEvent()
        {
            for (int i = 0; i < 120; i++) AddTick("TC.F.TWF.FITX", 100, 99, 101, 1 + i);
            var missing = ticks[5];
            // A null here makes the fetch at index 5 come back empty partway through the load.
            ticks[5] = null;
            viewModel.Symbol = "TC.F.TWF.FITX";
            quotes.Raise("OnMatchListData", "TC.F.TWF.FITX", 0, 0, 120);
            Assert.True(SpinWait.SpinUntil(() => { lock (quotes.Calls) return quotes.Calls.Contains("GetMatchListData(TC.F.TWF.FITX,0,0,5)"); }, 5000));
            // The gap clears the rows and leaves IsLoading true until a later event.
            Assert.True(SpinWait.SpinUntil(() => viewModel.ItemsSource.Count == 0, 5000));
            Assert.True(viewModel.IsLoading);

            ticks[5] = missing;
            // With the tick restored, the next announcement reloads all 120 rows.
            Announce("TC.F.TWF.FITX", 120);
            Assert.False(viewModel.IsLoading);
        }

        [Fact]
        public void SymbolSync_SwitchResubscribes_UnknownSymbolKeepsTheOldOne_OtherSymbolsIgnored()
        {
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 1);
            viewModel.Symbol = "TC.F.TWF.FITX";
            Announce("TC.F.TWF.FITX", 1);

            // GetSymbolInfo returns null for this id, so Symbol stays FITX.
            viewModel.Symbol = "NOT.KNOWN";
            Assert.Equal("TC.F.TWF.FITX", viewModel.Symbol);
            Assert.Contains("UnSubMatchList(TC.F.TWF.FITX,0,0)", quotes.Calls);

            viewModel.Symbol = "TC.S.TWSE.2330";
            Assert.Empty(viewModel.ItemsSource);
            Assert.Equal("SubMatchList(TC.S.TWSE.2330,0,0)", quotes.Calls.Last());
            // An event for the old symbol after the switch must add nothing.
            quotes.Raise("OnMatchListData", "TC.F.TWF.FITX", 0, 0, 1);
            Thread.Sleep(200);
            Assert.Empty(viewModel.ItemsSource);

            // The service dropped the symbol's data: the view model subscribes afresh.
            quotes.Raise("OnSubSecurityClear", "TC.S.TWSE.2330");
            // The clear event makes the view model subscribe to the current symbol again.
            Assert.Equal("SubMatchList(TC.S.TWSE.2330,0,0)", quotes.Calls.Last());
            // Release unsubscribes the current symbol.
            viewModel.Release();
            Assert.Equal("UnSubMatchList(TC.S.TWSE.2330,0,0)", quotes.Calls.Last());
        }

        [Fact]
        public void SymbolSync_OldSymbolsTaskStillFetchingAtTheSwitch_AddsNothingToTheNewSymbol()
        {
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 1);
            AddTick("TC.F.TWF.FITX", 100, 99, 101, 2);
            viewModel.Symbol = "TC.F.TWF.FITX";
            var fetching = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var answer = quotes.Answers["GetMatchListData"];
            // The gate lets the test switch symbols while the old symbol's task is blocked inside
            // a fetch.
            quotes.Answers["GetMatchListData"] = a => { fetching.Set(); release.Wait(); return answer(a); };
            quotes.Raise("OnMatchListData", "TC.F.TWF.FITX", 0, 0, 2);
            Assert.True(fetching.Wait(5000));

            viewModel.Symbol = "TC.S.TWSE.2330";
            // The released fetch belongs to FITX, so after the switch its rows must not appear.
            release.Set();
            Thread.Sleep(300);
            Assert.Empty(viewModel.ItemsSource);
            // The stale task left currentCount at 0, so the new symbol's rows all load.
            Announce("TC.S.TWSE.2330", 2);
        }

        [Fact]
        public void QtyFilter_ThresholdChangeNotifiesTheViewUnderTheNameItFiltersOn()
        {
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Assigning the value the field already holds raises nothing; only the change to 50
            // notifies, under the name "HihgLightQty".
            viewModel.HihgLightQty = 10;
            viewModel.HihgLightQty = 50;
            Assert.Equal(new[] { "HihgLightQty" }, changed);
        }

        [Fact]
        public void Layout_SettingRoundTripsSymbolAndSync_AndRowsSortNewestFirst()
        {
            var saved = new LayoutSetting { Data = "TC.F.TWF.FITX", Tag = "FITX", SyncSymbol = "1" }.Serializable();
            var restored = new LayoutSetting().Deserializable<LayoutSetting>(saved);
            Assert.Equal(("TC.F.TWF.FITX", "FITX", "1"), (restored.Data, restored.Tag, restored.SyncSymbol));
            // A stored setting without SyncSymbol reads back as "0".
            Assert.Equal("0", new LayoutSetting().Deserializable<LayoutSetting>("{\"Data\":\"X\"}").SyncSymbol);

            var older = new TimeSalesData { FilledDatetime = new DateTime(2024, 1, 15, 9, 0, 0) };
            var newer = new TimeSalesData { FilledDatetime = new DateTime(2024, 1, 15, 9, 0, 1) };
            var list = new List<TimeSalesData> { older, newer };
            // Sort orders rows by FilledDatetime with the newer first, matching the newest-first
            // rows shown.
            list.Sort();
            Assert.Same(newer, list[0]);
        }
    }
}
