using OptionChains.ViewModels;
using Xunit;

namespace FrontEnd.Tests.OptionChains
{
    /// <summary>
    /// The option chain's greeks calculator (the dialog's view model hands its inputs to it). The chain's
    /// view models, rows and workers name the views or WPF brushes in their fields and don't load under
    /// Mono: building the chain, live quotes and greeks, positions, days to expiry, colours and the
    /// underlying header are followed through the code only.
    /// </summary>
    public class GreeksCalculatorTests
    {
        [Fact]
        public void Calculate_PricesCallAndPut()
        {
            var calculator = new GreeksCalculator();
            Assert.Equal(0, calculator.Calculate("100", "20", "5", "365", "100", "C"));
            Assert.Equal(10.4506, calculator.Theory, 3);
            Assert.Equal(0.6368, calculator.Delta, 3);
            Assert.Equal(0.3752, calculator.Vega, 3);

            Assert.Equal(0, calculator.Calculate("100", "20", "5", "365", "100", "P"));
            Assert.Equal(5.5735, calculator.Theory, 3);
            Assert.Equal(-0.3632, calculator.Delta, 3);
        }

        [Fact]
        public void Calculate_WrongInputGivesTheDialogsErrorCode()
        {
            var calculator = new GreeksCalculator();
            Assert.Equal(2, calculator.Calculate("0", "20", "5", "30", "100", "C"));    // TargetPriceError
            Assert.Equal(3, calculator.Calculate("100", "x", "5", "30", "100", "C"));   // IVError
            Assert.Equal(4, calculator.Calculate("100", "20", "-1", "30", "100", "C")); // RateError
            Assert.Equal(5, calculator.Calculate("100", "20", "5", "-2", "100", "C"));  // EndDateError
            Assert.Equal(6, calculator.Calculate("100", "20", "5", "30", "100", ""));   // OtherError
        }
    }
}
