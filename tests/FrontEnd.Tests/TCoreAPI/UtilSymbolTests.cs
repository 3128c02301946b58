using System.Collections.Generic;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.TCoreAPI
{
    /// <summary>The symbol and price rules the order and quote parts rest on, called as the parts call them.</summary>
    [Collection("TCoreAPI core")]
    public class UtilSymbolTests
    {
        /// <summary>Puts an instrument field into the core stand-in, as the core would hold it.</summary>
        private static void Instrument(string symbol, string key, string value)
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", value, key, symbol);
        }

        [Fact]
        public void DisplayFollowsTheTickSizeOfTheProduct()
        {
            // The core gives the tick size ("2") per product; the contract's own id finds it.
            Instrument("TC.F.CME.ES", "2", "0.25");
            Assert.Equal("4501.25", Util.ConvertToDisplay("TC.F.CME.ES.202312", 45012500000000L));
            Assert.Equal("-0.25", Util.ConvertToDisplay("TC.F.CME.ES.202312", -2500000000L));
            Assert.Equal("-", Util.ConvertToDisplay("TC.F.CME.ES.202312", long.MinValue));
            Assert.Equal("0.25", Util.GetInstrumentInfo("TC.F.CME.ES.202312").TickSize);

            // A whole-number tick shows no decimals; no tick size shows four places.
            Instrument("TC.F.TWF.TXF", "2", "1");
            Assert.Equal("17501", Util.ConvertToDisplay("TC.F.TWF.TXF.202312", 175010000000000L));
            Assert.Equal("4501.2500", Util.ConvertToDisplay("TC.F.XXX.NONE.202312", 45012500000000L));

            // Fractional products (numerator above one) show all their digits.
            Instrument("TC.F.CBT.ZB", "2", "0.03125");
            Instrument("TC.F.CBT.ZB", "Numerator", "32");
            Assert.Equal("110.15625", Util.ConvertToDisplay("TC.F.CBT.ZB.202312", 1101562500000L));
        }

        [Fact]
        public void PriceStepsByTicksAndMidSnapsToATick()
        {
            Instrument("TC.F.CME.NQ", "2", "0.25");
            Assert.Equal(99.25m, Util.GetPriceByTick("TC.F.CME.NQ.202312", 100m, -3));
            Assert.Equal(0.25m, Util.GetPriceTickSize("TC.F.CME.NQ.202312", 100m));

            // One step is the tick size times the numerator: 0.01 x 5.
            Instrument("TC.F.SGX.CN", "2", "0.01");
            Instrument("TC.F.SGX.CN", "Numerator", "5");
            Assert.Equal(10.10m, Util.GetPriceByTick("TC.F.SGX.CN.202312", 10m, 2));
            Assert.Equal(new[] { 0.05m, 0.05m }, Util.GetPriceTickSize2("TC.F.SGX.CN.202312", 10m));
            Assert.Equal(10m, Util.GetPriceByTick("TC.F.XXX.NONE.202312", 10m, 2));

            // NewOrderBox's OrderBox: the mid of the displayed bid and ask, on the last trade's side of a tick.
            Assert.Equal("100.25", Util.CalcMidPrice("TC.F.CME.NQ.202312", "100.00", "100.50", "100.50"));
            Assert.Equal("100.25", Util.CalcMidPrice("TC.F.CME.NQ.202312", "100.00", "100.25", "100.25"));
            Assert.Equal("100.00", Util.CalcMidPrice("TC.F.CME.NQ.202312", "100.00", "100.25", "100.00"));
            Assert.Equal("-", Util.CalcMidPrice("TC.F.CME.NQ.202312", "-", "100.25", "100.00"));
        }

        [Fact]
        public void UnderlyingOfAnOptionComesFromItsMonth()
        {
            // The core keeps the underlying per option month; an option id finds it through its prefixes.
            Instrument("TC.O.TWF.TXO.202312", "Underlying", "TC.F.TWF.TXF.202312");
            Instrument("TC.O.TWF.TXO.202312", "Underlying.F", "TC.F.TWF.TXF.202312");
            Instrument("TC.O.TWF.TXO.202312.P.16000", "Underlying", "TC.F.TWF.TXF.202401");

            Assert.Equal("TC.F.TWF.TXF.202312", Util.GetUnderlying("TC.O.TWF.TXO.202312.C.17000"));
            Assert.Equal("TC.F.TWF.TXF.202312", Util.GetUnderlying_F("TC.O.TWF.TXO.202312.C.17000"));
            Assert.Equal("TC.F.TWF.TXF.202312", Util.GetInstrumentInfo("TC.O.TWF.TXO.202312.C.17000").Underlying);
            // A value for the full id wins over its month's.
            Assert.Equal("TC.F.TWF.TXF.202401", Util.GetUnderlying("TC.O.TWF.TXO.202312.P.16000"));
            // Nothing is made up below the product.
            Assert.Equal("", Util.GetUnderlying("TC.O.TWF.TEO.202312.C.900"));
        }

        [Fact]
        public void SymbolLookupSplitsTheCoresAnswerIntoEntries()
        {
            // RenneTix: the first entry is the total count, then "symbol,name" entries.
            TCQuoteAPIEx.FeedReferenceData("SymbolLookup", "2|TC.F.TWF.TXF.202312,TXF Dec|TC.F.TWF.TXF.202401,TXF Jan", 0, "1||50||TXF");
            List<string> entries = Quote.SymbolLookup(new TCQuoteAPIEx(), 0, "1||50||TXF");
            Assert.Equal(new[] { "2", "TC.F.TWF.TXF.202312,TXF Dec", "TC.F.TWF.TXF.202401,TXF Jan" }, entries);
            Assert.Empty(Util.SymbolLookup(0, "1||50||NONE"));
        }

        [Fact]
        public void DisplayedPriceGoesBackToTheCoresLongForm()
        {
            // Order's Common: long p = Util.ConvertToTrade(Symbol, Price); prices are scaled by 10^10.
            Assert.Equal(45012500000000L, Util.ConvertToTrade("TC.F.CME.ES.202312", "4501.25"));
            Assert.Equal(long.MinValue, Util.ConvertToTrade("TC.F.CME.ES.202312", "-"));
            Assert.Equal("4501.250", Util.ConvertToDisplay2("TC.F.CME.ES.202312", 45012500000000L, true, 3));
            Assert.Equal("4501.25", Util.ConvertToDisplay2("TC.F.CME.ES.202312", 45012500000000L, true, 0));
            Assert.Equal("-", Util.ConvertToDisplay2("TC.F.CME.ES.202312", long.MinValue, true, 0));
        }

        [Fact]
        public void PriceChangeGivesSignedTextAndColour()
        {
            string change = "";
            int color = 0;
            Util.GetPriceChangeStringAndColor("10.5", "10.75", ref change, ref color);
            Assert.Equal(("+0.25", 1), (change, color));
            Util.GetPriceChangeStringAndColor("10.75", "10.5", ref change, ref color);
            Assert.Equal(("-0.25", 2), (change, color));
            Util.GetPriceChangeStringAndColor("10.5", "10.50", ref change, ref color);
            Assert.Equal(("0.00", 0), (change, color));

            // No number: colour -1 and the change text is left as it was.
            Util.GetPriceChangeStringAndColor("-", "10.5", ref change, ref color);
            Assert.Equal(("0.00", -1), (change, color));
        }

        [Fact]
        public void ProductShowNameDropsTheHeadAndTheAdjustmentMark()
        {
            Assert.Equal("TXF.202312", Util.GetProductShowName("TC.F.TWF.TXF.202312"));
            Assert.Equal("TXO.202312.C.17000", Util.GetProductShowNameWithSetPRIADJ("TC.O.TWF.TXOA.202312.C.17000", "A,B"));
            Assert.Equal("TXOA.202312.C.17000", Util.GetProductShowNameWithSetPRIADJ("TC.O.TWF.TXOA.202312.C.17000", ""));
            Assert.Equal("TXO", Util.GetProductShowName3("TC.O.TWF.TXO.202312.C.17000"));
            Assert.Equal("A12****789", Util.MaskID("A123456789"));
        }
    }
}
