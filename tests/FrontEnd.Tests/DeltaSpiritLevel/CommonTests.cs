using DeltaSpiritLevel;
using Xunit;

namespace FrontEnd.Tests.DeltaSpiritLevel
{
    /// <summary>The display helper the chain, P&amp;L, greeks and underlying rows show their greeks through.</summary>
    public class CommonTests
    {
        [Fact]
        public void GreeksConvertToDisplay_ScalesTheCoresFixedPoint_DeltaAlsoByItsMultiple_NoValueIsDash()
        {
            Assert.Equal("0.5000", Common.GreeksConvertToDisplay(500000000000L, 1));
            Assert.Equal("0.0123", Common.GreeksConvertToDisplay(123456789L, 2));
            Assert.Equal("-", Common.GreeksConvertToDisplay(long.MinValue, 1));
        }
    }
}
