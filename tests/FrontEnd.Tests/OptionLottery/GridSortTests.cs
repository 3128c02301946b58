using System;
using System.ComponentModel;
using OptionLottery.ViewModels;
using OptionLottery.Views;
using Xunit;

namespace FrontEnd.Tests.OptionLottery
{
    /// <summary>
    /// The strategy runner's grids sort by a column's SortMemberPath with the rule its four sorters share (a header
    /// click on the strategy grid reaches it through OpenLotteryView.SmartSort): values that parse as numbers compare
    /// as numbers, text compares as text, an empty cell goes first. The order rows are the grid rows that load here
    /// (the strategy, position and scanner rows hold brushes, which need WPF).
    /// </summary>
    public class GridSortTests
    {
        private static OrderDataViewModel Row(string price, string symbol)
        {
            return new OrderDataViewModel { OrderPrice = price, Symbol = symbol };
        }

        [Fact]
        public void PricesSortAsNumbersInTheChosenDirection()
        {
            var rows = new[] { Row("10", "A"), Row("9.5", "B"), Row("100", "C") };

            Array.Sort(rows, new OrderSmartSorter(ListSortDirection.Ascending, "OrderPrice").Compare);
            Assert.Equal(new[] { "9.5", "10", "100" }, Array.ConvertAll(rows, r => r.OrderPrice));

            Array.Sort(rows, new OrderSmartSorter(ListSortDirection.Descending, "OrderPrice").Compare);
            Assert.Equal(new[] { "100", "10", "9.5" }, Array.ConvertAll(rows, r => r.OrderPrice));
        }

        [Fact]
        public void TextColumnsCompareAsTextAndAnEmptyCellGoesFirst()
        {
            var sorter = new OrderSmartSorter(ListSortDirection.Descending, "Symbol");

            Assert.True(sorter.Compare(Row("1", "TC.O.TWF.TXO.A"), Row("1", "TC.O.TWF.TXO.B")) > 0);
            Assert.Equal(-1, sorter.Compare(Row("1", null), Row("1", "TC.O.TWF.TXO.B")));
            Assert.Equal(1, sorter.Compare(Row("1", "TC.O.TWF.TXO.B"), Row("1", null)));
            Assert.Equal(0, sorter.Compare(Row("1", null), Row("1", null)));
        }
    }

    /// <summary>The check the combination tabs make before they work on the view of a tab they looked up by name.</summary>
    public class GuardTests
    {
        [Fact]
        public void AMissingViewIsRefusedByItsName()
        {
            object view = null;

            var error = Assert.Throws<ArgumentNullException>(() => view.NotNull("targetView"));

            Assert.Equal("targetView", error.ParamName);
            new object().NotNull("targetView");
        }
    }
}
