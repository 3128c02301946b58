/*
 * Exercises the portfolio analyzer's parts that run without WPF: the rules that tie range, step
 * and centre price together in ChartParameters, grouping positions by expiry or by symbol month,
 * parsing prefixed symbols, the cancellable delayed query, and the positions filter loading
 * products. Fake services answer by member name. The filter test sets the module's static log and
 * language services through reflection before it builds the filter, then waits on the fake order
 * service's QueryPosition to see the query start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FrontEnd.Tests.TimeAndSales;
using PositionAnalyzerPortfolio.DataStruct;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.Utility;
using PositionAnalyzerPortfolio.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Xunit;

namespace FrontEnd.Tests.PositionAnalyzerPortfolio
{
    // The portfolio analyzer's parts that run without WPF: chart parameters, position grouping, symbol parsing
    // and the delayed query. Its view models need the workspace's services and its views do not load under Mono.
    public class PositionAnalyzerPortfolioTests
    {
        [Fact]
        public void ChartParameters_RangeStepAndCentrePriceRules()
        {
            // With a tick size of 2 the check type starts as Average.
            var parameters = new ChartParameters { TickSize = 2 };
            Assert.Equal(CheckTypeEnum.Average, parameters.CheckTypeEnum);

            // The centre price is cut to two decimals, 101.239 to 101.23, and the string then
            // reads back the stored value.
            parameters.CenterPriceString = "101.239";
            Assert.Equal(101.23m, parameters.CenterPrice);
            Assert.Equal("101.23", parameters.CenterPriceString);

            // Setting either Percent or GapPercent adjusts the other, so the step never exceeds
            // the range.
            parameters.GapPercent = 25;            // wider than the range: the range opens to 100
            Assert.Equal(100, parameters.Percent);
            parameters.Percent = 10;               // narrower than the step: the step goes back to 2
            Assert.Equal(2m, parameters.GapPercent);

            parameters.TickSize = 0;
            parameters.SkewType = SkewTypeEnum.Vol;
            parameters.SimPage = 3;
            // After a zero tick size, the Vol skew type and sim page 3 are set, the check type
            // reads MM.
            Assert.Equal(CheckTypeEnum.MM, parameters.CheckTypeEnum);
            var copy = (ChartParameters)parameters.Clone();   // the query reads its skew type from this copy
            Assert.Equal((10, SkewTypeEnum.Vol, 3), (copy.Percent, copy.SkewType, copy.SimPage));
        }

        [Fact]
        public void PositionFilter_GroupsByExpiryMonthOrBySymbolMonth()
        {
            var symbols = new FakeService<ISymbolInfoService>();
            var classType = new ClassTypeInfo { Name = "TXO" };
            // B expires 2024-01-17 and the others 2023-12-20. F is a plain symbol named TXF; every
            // other symbol is a TXO option of month 202312.
            symbols.Answers["GetExpirationDateByDateTime"] = args => (string)args[0] == "B" ? new DateTime(2024, 1, 17) : new DateTime(2023, 12, 20);
            symbols.Answers["GetSymbolInfo"] = args => (string)args[0] == "F"
                ? new SymbolInfoBase { Name = "TXF" }
                : new OptionSymbolInfo { ClassTypeInfo = classType, Month = "202312" };
            var positions = new List<PositionCache> { new PositionCache { Symbol = "A" }, new PositionCache { Symbol = "B" }, new PositionCache { Symbol = "F" } };

            // Expiry grouping keys on the expiry date's yyyyMM. A and F both fall in 202312 (a
            // count of 2) and B in 202401.
            var byExpiry = GroupHelperFactory.GetFilter(symbols.Service, FiltersGroupTypeEnum.Expirations).GetGrouping(positions);
            // Sorted ordinally because the dictionary's key order is not fixed.
            Assert.Equal(new[] { "202312", "202401" }, byExpiry.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(2, byExpiry["202312"].Count);

            // Options group as class name plus yyMM, so A and B both land in "TXO 2312" whatever
            // their expiry. The non-option F groups under its own name.
            var byMonth = GroupHelperFactory.GetFilter(symbols.Service, FiltersGroupTypeEnum.SymbolMonth).GetGrouping(positions);
            Assert.Equal(2, byMonth["TXO 2312"].Count);
            Assert.Single(byMonth["TXF"]);
        }

        [Fact]
        public void Symbols_SimPageAndStrikeAreParsed()
        {
            // A "sim2:" prefix sets SimPage to 2, and the strike keeps its decimal part.
            var info = "sim2:TC.O.TWF.TXO.202312.C.17000.5".ParseTCoreSymbol();
            Assert.Equal(2, info.SimPage);
            Assert.Equal("202312", info.Month);
            Assert.Equal("C", info.CallPut);
            Assert.Equal("17000.5", info.Strike);
            Assert.Null("".ParseTCoreSymbol());

            // A "p3:" prefix splits into the bare symbol and page 3; a symbol with no prefix
            // returns false.
            Assert.True(GlobalFunction.ParsePageSymbol("p3:TC.F.TWF.TXF.202312", out string symbol, out int page));
            Assert.Equal(("TC.F.TWF.TXF.202312", 3), (symbol, page));
            Assert.False(GlobalFunction.ParsePageSymbol("TC.F.TWF.TXF.202312", out _, out _));
        }

        [Fact]
        public void DelayedQuery_RunsAfterTheDelayUnlessCancelled()
        {
            var ran = new ManualResetEventSlim();
            var task = new CancelableTask<string>(s => ran.Set());
            // Runs after a 10 ms delay; the 2 s wait only bounds a slow machine.
            task.Run("x", 10);
            Assert.True(ran.Wait(2000));

            var never = new ManualResetEventSlim();
            var cancelled = new CancelableTask<string>(s => never.Set());
            // Cancelling before the 200 ms delay passes stops the run. Waiting 400 ms, twice the
            // delay, shows the action never fired.
            cancelled.Run("x", 200);
            cancelled.Cancel();
            Assert.False(never.Wait(400));
        }

        /// <summary>
        /// One option product with a single call in its only month, which is also its HOT month;
        /// Adj is empty.
        /// </summary>
        private static ClassTypeInfo OptionClass(string variety, string month)
        {
            var info = new ClassTypeInfo { Name = variety, SymbolType = SymbolType.Option, HOT = month, MonthList = new List<string> { month } };
            info.SymbolInfoHashSet.Add(new OptionSymbolInfo { Symbol = "TC.O.TWF." + variety + "." + month + ".C.100", Adj = "", ClassTypeInfo = info });
            return info;
        }

        // The products the widget is opened for (SetClassTypeInfo) start the position query; the finest tick of
        // them is kept; a product that is not an option is skipped; with no trading hours known it is out of session.
        [Fact]
        public void PositionFilter_LoadsOptionProductsAndQueriesTheirPositions()
        {
            typeof(global::PositionAnalyzerPortfolio.PositionAnalyzerPortfolioModule).GetProperty("CommonLogs").SetValue(null, new FakeService<ICommonLogs>().Service);
            typeof(global::PositionAnalyzerPortfolio.PositionAnalyzerPortfolioModule).GetProperty("LanguageSupport").SetValue(null, new FakeService<Puzzle.Predefine.Interfaces.Culture.ILanguageSupport>().Service);
            var orders = new FakeService<IOrderService>();
            var queried = new ManualResetEventSlim();
            // Signals each QueryPosition call and returns null.
            orders.Answers["QueryPosition"] = a => { queried.Set(); return null; };
            var symbols = new FakeService<ISymbolInfoService>();
            symbols.Answers["GetUnderlyingF"] = a => "TC.F.TWF.TXF.202612";
            symbols.Answers["GetUnderlying"] = a => "TC.F.TWF.TXF.202612";
            // The underlying future ticks at 0.05 and everything else at 1, so the finest tick
            // kept is 0.05.
            symbols.Answers["GetTickSize"] = a => (string)a[0] == "TC.F.TWF.TXF.202612" ? 0.05m : 1m;
            var filter = new PositionsFilterViewModel(orders.Service, symbols.Service, new WidgetsContainer.Services.TradingSessionService());

            filter.SetClassTypeInfo(new List<ClassTypeInfo> { new ClassTypeInfo { SymbolType = SymbolType.Future }, OptionClass("TXO", "202612") });
            // The future product is dropped, leaving one.
            Assert.Single(filter.ClassTypeInfoList);
            Assert.False(filter.IsInSession);
            Assert.True(queried.Wait(2000));
            // Reset, so the next wait proves that a second query started.
            queried.Reset();

            filter.SetClassTypeInfo(new List<ClassTypeInfo> { OptionClass("TXO", "202612") });
            // The new list replaces the old one and is not appended to it, so the count stays one.
            Assert.Single(filter.ClassTypeInfoList);
            Assert.Equal(0.05m, filter.TickSize);
            // 0.05 has two decimal places.
            Assert.Equal(2, filter.TickSizeDecimals);
            Assert.True(queried.Wait(2000));
        }
    }
}
