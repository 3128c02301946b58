/*
 * Runs SymbolSearch's search view model against a fake symbol info service. The fake's
 * SymbolLookup answers pages from 45 futures symbols when the text starts with "TX", and from an
 * empty list otherwise. Setting SearchSymbol asks for the first page of 20, opens the popup and
 * lays out the page numbers. The paging commands ask for further pages, while the highlight
 * commands only move an index. Picking an item closes the popup and writes its symbol into the
 * search text.
 */
using System.Linq;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.ViewModels;
using FrontEnd.Tests.TimeAndSales;
using Xunit;

namespace FrontEnd.Tests.SymbolSearch
{
    /// <summary>
    /// SymbolSearch's type-ahead search through its view model, with the symbol info service answering pages of a
    /// 45-symbol list. The extend popup, the pickers' opening and the symbol sync live in SymbolSearchControl
    /// (a WPF control) and are followed in the code, not run here.
    /// </summary>
    public class SymbolSearchControlViewModelTests
    {
        private readonly FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();
        private readonly SymbolSearchControlViewModel viewModel = new SymbolSearchControlViewModel();

        public SymbolSearchControlViewModelTests()
        {
            // Arguments arrive as page index, page size and search text. The reply slices the list
            // with Skip(page*count).Take(count), so page 2 of size 20 holds items 40 to 44.
            symbols.Answers["SymbolLookup"] = a =>
            {
                int page = (int)a[0], count = (int)a[1];
                var all = Enumerable.Range(0, ((string)a[2]).StartsWith("TX") ? 45 : 0).Select(i => new SymbolInfoBase { Symbol = "TC.F.TWF.FITX." + i }).ToList();
                return new SymbolLookupStruct { PageIndex = page, TotalCount = all.Count, SymbolList = all.Skip(page * count).Take(count).ToList() };
            };
            // The service field is assigned directly, so the view model needs nothing from a
            // container.
            viewModel.symbolInfoService = symbols.Service;
        }

        [Fact]
        public void SearchAndPick_TypedTextListsTheFirstPageAndPickingClosesIt()
        {
            viewModel.SearchSymbol = "TX";
            // Page indexes sent to the service start at 0, while PageList counts from 1: 45 items
            // at 20 a page make pages 1, 2 and 3.
            Assert.Equal("SymbolLookup(0,20,TX)", symbols.Calls.Last());
            Assert.True(viewModel.IsOpen);
            Assert.Equal(20, viewModel.SymbolItemsSource.Count);
            Assert.Equal(new[] { 1, 2, 3 }, viewModel.PageList);

            // Picking an item closes the list and puts the item's symbol into SearchSymbol.
            viewModel.SelectedSymbolInfo = viewModel.SymbolItemsSource[3];
            Assert.False(viewModel.IsOpen);
            Assert.Equal("TC.F.TWF.FITX.3", viewModel.SearchSymbol);

            // Text that matches nothing leaves the popup closed and the page list empty.
            viewModel.SearchSymbol = "ZZ";
            Assert.False(viewModel.IsOpen);
            Assert.Empty(viewModel.PageList);
        }

        [Fact]
        public void SearchAndPick_ArrowKeysTurnPagesAndMoveTheHighlightBothWrapping()
        {
            viewModel.SearchSymbol = "TX";
            ((ICommand)viewModel.PreviousPageCommand).Execute(null);
            // Previous on page 1 wraps to the last page. That page is requested as index 2 and
            // holds the last 5 symbols.
            Assert.Equal(3, viewModel.CurrentPageIndex);
            Assert.Equal("SymbolLookup(2,20,TX)", symbols.Calls.Last());
            Assert.Equal(5, viewModel.SymbolItemsSource.Count);
            ((ICommand)viewModel.NextPageCommand).Execute(null);
            // Next on the last page wraps back to page 1, which is a full page of 20 again.
            Assert.Equal(1, viewModel.CurrentPageIndex);

            ((ICommand)viewModel.PreviousSymbolCommand).Execute(null);
            // Previous on the first item wraps to the last item, 19.
            Assert.Equal(19, viewModel.CurrentSymbolListIndex);
            ((ICommand)viewModel.NextSymbolCommand).Execute(null);
            // Next on item 19 wraps back to 0.
            Assert.Equal(0, viewModel.CurrentSymbolListIndex);
        }
    }
}
