using System.Collections.Generic;
using FrontEnd.Tests.TimeAndSales;
using PositionTracker;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.PositionTracker
{
    /// <summary>
    /// The tracker's month-greeks rows and sub-totals are keyed by the months and the underlying
    /// that PositionTrackerModule takes from the symbol lists of a "type.exchange.code" section.
    /// The view model and the rows (PositionTrackerViewModel, PositionData, PositionSummary,
    /// TotalMonitor) hold WPF-typed fields and don't load under Mono, so their jobs are not
    /// driven here.
    /// </summary>
    public class PositionTrackerModuleTests
    {
        private static FakeService<ISymbolInfoService> UseSymbols(ClassTypeInfo info, string exchange, string code, string type)
        {
            FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();
            symbols.Answers["GetClassTypeInfo"] = a => (string)a[0] == exchange && (string)a[1] == code && (string)a[2] == type ? info : null;
            typeof(PositionTrackerModule).GetProperty("SymbolInfoService").SetValue(null, symbols.Service);
            return symbols;
        }

        private static ClassTypeInfo OptionClass(string exchange, string code, bool isIndex, List<string> months, params string[] symbols)
        {
            ClassTypeInfo info = new ClassTypeInfo { Code = code, ExchangeInfo = new ExchangeInfo { Code = exchange }, SymbolType = SymbolType.Option, IsIndex = isIndex, MonthList = months };
            foreach (string symbol in symbols)
                info.SymbolInfoHashSet.Add(new SymbolInfoBase { Symbol = symbol, ClassTypeInfo = info });
            return info;
        }

        [Fact]
        public void OptionSectionMonthsAndUnderlyingComeFromTheSymbolLists()
        {
            ClassTypeInfo info = OptionClass("SSE", "510050", false, new List<string> { "202612", "", "202703" }, "TC.O.SSE.510050.202612.C.2.5");
            UseSymbols(info, "SSE", "510050", "Option");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.S.SSE.510050", "Underlying", "TC.O.SSE.510050.202612.C.2.5");

            Assert.Equal(new[] { "202612", "202703" }, PositionTrackerModule.getSymbolMonthList("Option.SSE.510050"));
            Assert.Equal("TC.S.SSE.510050", PositionTrackerModule._mapUnderlying["Option.SSE.510050"]);

            // An unknown section has no months and leaves the underlying map alone.
            Assert.Empty(PositionTrackerModule.getSymbolMonthList("Option.SSE.999999"));
            Assert.False(PositionTrackerModule._mapUnderlying.ContainsKey("Option.SSE.999999"));
            // Nor has a TAIFEX options key whose code ends in a letter.
            Assert.Empty(PositionTrackerModule.getSymbolMonthList("Options.TWF.TXW"));
        }

        // An index product's first month is dropped; TAIFEX weeklies join the list only when merged.
        [Fact]
        public void IndexProductsDropTheFirstMonthAndWeekliesJoinOnlyWhenMerged()
        {
            ClassTypeInfo info = OptionClass("TWF", "TXO", true, new List<string> { "202612", "202612W2", "202701" }, "TC.O.TWF.TXO.202612.C.17000");
            UseSymbols(info, "TWF", "TXO", "Option");

            Assert.Equal(new[] { "202701" }, PositionTrackerModule.getSymbolMonthList("Option.TWF.TXO"));
            Assert.Equal(new[] { "202612 W2", "202701" }, PositionTrackerModule.getSymbolMonthList("Option.TWF.TXO", true));
            // The representative symbol has no underlying in the core: the key is kept with "".
            Assert.Equal("", PositionTrackerModule._mapUnderlying["Option.TWF.TXO"]);
        }

        // A symbol with a price adjustment is skipped unless it trades on SSE or SZSE; the pick is cached.
        [Fact]
        public void FirstSymbolSkipsPriceAdjustedContractsOutsideShanghaiAndShenzhen()
        {
            ClassTypeInfo info = OptionClass("CFFEX", "IO", false, new List<string>(), "TC.O.CFFEX.IO.202612.C.4000A", "TC.O.CFFEX.IO.202612.C.4000");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "1", "SetPRIADJ", "TC.O.CFFEX.IO.202612.C.4000A");
            ClassTypeInfo sse = OptionClass("SSE", "510300", false, new List<string>(), "TC.O.SSE.510300.202612.C.4.0A");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "1", "SetPRIADJ", "TC.O.SSE.510300.202612.C.4.0A");

            Assert.Equal("TC.O.CFFEX.IO.202612.C.4000", PositionTrackerModule.GetFirstSymbol(info));
            Assert.Equal("TC.O.SSE.510300.202612.C.4.0A", PositionTrackerModule.GetFirstSymbol(sse));

            info.SymbolInfoHashSet.Clear();
            Assert.Equal("TC.O.CFFEX.IO.202612.C.4000", PositionTrackerModule.GetFirstSymbol(info));
        }

        // With every contract price-adjusted outside SSE and SZSE there is no first symbol; the months still load.
        [Fact]
        public void MonthsLoadWhenEveryContractIsPriceAdjustedOutsideShanghaiAndShenzhen()
        {
            ClassTypeInfo info = OptionClass("CFFEX", "HO", false, new List<string> { "202612" }, "TC.O.CFFEX.HO.202612.C.2500A");
            UseSymbols(info, "CFFEX", "HO", "Option");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "1", "SetPRIADJ", "TC.O.CFFEX.HO.202612.C.2500A");

            Assert.Equal(new[] { "202612" }, PositionTrackerModule.getSymbolMonthList("Option.CFFEX.HO"));
        }

        // Left days use the expiry date, asked of the symbol service once per symbol.
        [Fact]
        public void ExpirationDateIsAskedOncePerSymbol()
        {
            FakeService<ISymbolInfoService> symbols = UseSymbols(null, "", "", "");
            symbols.Answers["GetExpirationDate"] = a => "20261223";

            Assert.Equal("20261223", PositionTrackerModule.GetExpirationDate("TC.O.SSE.510050.202612.P.2.5"));
            Assert.Equal("20261223", PositionTrackerModule.GetExpirationDate("TC.O.SSE.510050.202612.P.2.5"));
            Assert.Single(symbols.Calls, c => c.StartsWith("GetExpirationDate"));
        }
    }
}
