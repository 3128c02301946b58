using OptionsMatrix.Tool;
using Xunit;

namespace FrontEnd.Tests.OptionsMatrix
{
    /// <summary>
    /// The options matrix's symbol parsing behind opening an order box from a cell. The view model, rows,
    /// cells and columns name the view or WPF brushes in their fields (a column reaches the view through the
    /// view model), so they don't load under Mono: loading a product, month paging, the quote blocks,
    /// positions, the column choice and the saved layout are followed through the code only.
    /// </summary>
    public class OptionsMatrixTests
    {
        [Fact]
        public void OpenOrderBox_SymbolParsedIntoTypeAndStrike()
        {
            var info = GlobalFunction.ParseTCoreSymbol("TC.O.TWF.TXO.202612.C.17500.5");
            Assert.Equal("O", info.Type);
            Assert.Equal("TWF", info.Exchange);
            Assert.Equal("TXO", info.Variety);
            Assert.Equal("202612", info.Month);
            Assert.Equal("C", info.CallPut);
            Assert.Equal("17500.5", info.Strike);

            var future = GlobalFunction.ParseTCoreSymbol("TC.F.TWF.FITX.202612");
            Assert.Equal("F", future.Type);
            Assert.Null(future.Strike);
            Assert.Null(GlobalFunction.ParseTCoreSymbol(""));
        }
    }
}
