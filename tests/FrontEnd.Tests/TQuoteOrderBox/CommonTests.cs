using TCQuoteWrapperAPILib;
using TQuoteOrderBox;
using Xunit;

namespace FrontEnd.Tests.TQuoteOrderBox
{
    /// <summary>
    /// The display helpers (Common) that the chain rows, the basket rows and the risk sums show their values through.
    /// The chain, basket, risk, order and position jobs live in TQuoteOrderBoxViewModel / OrderListViewModel /
    /// OrderSettingViewModel and the rows OptionData / PriceData / OrderListData, which hold their views, Visibility,
    /// brushes or ComboBoxItem lists: those types don't load under Mono, so they have no test here.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void GreeksConvertToDisplay_ScalesTheCoresFixedPoint_DeltaAlsoByItsMultiple_NoValueIsDash()
        {
            // The core sends greeks times 10^10; delta (type 1) is shown per delta_multiple (100).
            Assert.Equal("0.5000", Common.GreeksConvertToDisplay(500000000000L, 1));
            Assert.Equal("0.0123", Common.GreeksConvertToDisplay(123456789L, 2));
            Assert.Equal("-0.0123", Common.GreeksConvertToDisplay(-123456789L, 0));
            Assert.Equal("-", Common.GreeksConvertToDisplay(long.MinValue, 1));
        }

        [Fact]
        public void GetPointValue_ReadsTheInstrumentsPointValue_AndFallsBackToOneWhenTheCoreHasNone()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "10000", "6", "TC.O.SSE.510050.202612.C.2.8");
            Assert.Equal(10000m, Common.GetPointValue("TC.O.SSE.510050.202612.C.2.8"));
            Assert.Equal(1m, Common.GetPointValue("TC.O.SSE.510050.209912.C.9.9"));
        }
    }
}
