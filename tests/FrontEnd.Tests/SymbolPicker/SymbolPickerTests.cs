/*
 * Checks SymbolPicker's data types directly, with no view or services: how strikes parse and
 * order, what the month column shows, how symbols sort and what quantities a strategy leg starts
 * with. Each test builds its own objects by constructor or initializer and only asserts on their
 * properties, so the tests share no state and can run in any order.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using Xunit;

namespace FrontEnd.Tests.SymbolPicker
{
    /// <summary>
    /// SymbolPicker's pickers through the classes that load under Mono. The view models derive from BaseViewModel,
    /// whose fields are WPF Visibility values, so the class tree, the CustomSetting.ini classes, the
    /// session filter and the event-platform exchange are followed in the code, not run here.
    /// </summary>
    public class SymbolPickerTests
    {
        [Fact]
        public void OptionGrid_StrikesParseWithTheirAdjustmentMarkAndSortByValue()
        {
            // A trailing adjustment letter is dropped before parsing, so "12.5A" still gives a
            // strike of 12.5.
            Assert.Equal(12.5m, new StrikeItem("12.5A").Strike);
            Assert.Equal(2800m, new StrikeItem("2800").Strike);
            // Text with no number gives a strike of zero rather than throwing.
            Assert.Equal(0m, new StrikeItem("X").Strike);
            var items = new List<StrikeItem> { new StrikeItem("95"), new StrikeItem("100") };
            // StrikeItem serves as its own comparer, and the instance passed only supplies
            // Compare. Its strike of 0 plays no part. 95 sorts ahead of 100 by value, where an
            // ordinal string sort would put "100" first.
            items.Sort(new StrikeItem("0"));
            Assert.Equal("95", items[0].StrikeString);
        }

        [Fact]
        public void OptionGrid_MonthColumnShowsShortMonthAndHotMarks()
        {
            var hot = new Month2DArrayViewItemModel { Month = "202406", IsHot = true };
            var hot2 = new Month2DArrayViewItemModel { Month = "202407", IsHot2 = true };
            // Display drops the month's first two characters.
            Assert.Equal("2406", hot.Display);
            // IsHot gives one star and IsHot2 two. A month with neither flag gives an empty
            // string, not null.
            Assert.Equal("*", hot.HOT);
            Assert.Equal("**", hot2.HOT);
            Assert.Equal("", new Month2DArrayViewItemModel { Month = "202408" }.HOT);
        }

        [Fact]
        public void StockAndFuturesList_SortsBySymbolAndKeepsEmptySymbolsUnordered()
        {
            var symbols = new List<SymbolInfoBase>
            {
                new SymbolInfoBase { Symbol = "TC.S.TWSE.2330" },
                new SymbolInfoBase { Symbol = "TC.S.TWSE.1101" },
            };
            // Items are ordered by the symbol string, so 1101 comes before 2330.
            symbols.Sort(new SymbolComparer());
            Assert.Equal("TC.S.TWSE.1101", symbols[0].Symbol);
            // An item with no symbol compares equal to any other, so such items keep no defined
            // place after a sort.
            Assert.Equal(0, new SymbolComparer().Compare(new SymbolInfoBase(), symbols[0]));
        }

        [Fact]
        public void StrategyLegs_StockLegsStepByHundredOthersByOne()
        {
            var stock = new StrategyItem(new SymbolInfoBase { Symbol = "TC.S.TWSE.2330", SymbolName = "TSMC" });
            var future = new StrategyItem(new SymbolInfoBase { Symbol = "TC.F.TWF.FITX.202406", SymbolName = "TX" });
            // The stock leg starts at 100 and steps by 100, while the futures leg starts at 1.
            Assert.Equal(100, stock.Qty);
            Assert.Equal(100, stock.QtyIncrement);
            Assert.Equal(1, future.Qty);
            // ProductName comes from the symbol's name, not from its code.
            Assert.Equal("TSMC", stock.ProductName);
        }
    }
}
