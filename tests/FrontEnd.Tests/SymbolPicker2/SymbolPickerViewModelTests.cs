/*
 * Drives SymbolPicker2's option-grid view model with quote events from a fake quote service. The
 * constructor puts the fake in the module's static QuoteService before SetService, so the view
 * model listens to the fake's OnQuoteData. Each test fills call and put months with strike rows,
 * maps each month to its underlying future with ATM display off, and then raises quotes for those
 * futures. The asserts follow one path: a price marks the strikes around it, is stored in a static
 * price dictionary and turns the month's ATM flag on. Once every mapped month has a price, each
 * underlying is unsubscribed under the view's hash code.
 */
using System.Linq;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.ViewModels;
using SymbolPicker2;
using SymbolPicker2.ViewModels;
using FrontEnd.Tests.TimeAndSales;
using Xunit;

namespace FrontEnd.Tests.SymbolPicker2
{
    /// <summary>
    /// SymbolPicker2's option grid as the view fills it: the at-the-money marks come from the quotes of each month's
    /// underlying on the module's quote service.
    /// </summary>
    public class SymbolPickerViewModelTests
    {
        /// <summary>
        /// The fake records each call on the service as text such as "Name(arg,arg)" and lets the
        /// test raise the service's events.
        /// </summary>
        private readonly FakeService<IQuoteService> quotes = new FakeService<IQuoteService>();
        private readonly SymbolPickerViewModel viewModel = new SymbolPickerViewModel();

        public SymbolPickerViewModelTests()
        {
            // QuoteService is static and is set by reflection before SetService runs. The fake
            // therefore stays installed for any later test in the process.
            typeof(SymbolPicker2Module).GetProperty("QuoteService").SetValue(null, quotes.Service);
            // The widget id sent with each unsubscribe is this object's hash code, so the view
            // must be a non-null object.
            viewModel.view = new object();
            viewModel.SetService();
        }

        /// <summary>
        /// Builds one month row with one strike item per value, in the order given. The items carry
        /// no symbol info.
        /// </summary>
        private Month2DArrayViewItemModel Month(string month, params decimal[] strikes)
        {
            var item = new Month2DArrayViewItemModel { Month = month };
            foreach (decimal strike in strikes)
                item.ItemsSource.Add(new SymbolInfo2DArrayViewItemModel(null) { Strike = strike });
            return item;
        }

        [Fact]
        public void OptionGrid_UnderlyingQuoteMarksTheStrikesAroundItsPriceOnBothSidesThenUnsubscribes()
        {
            // Two call months but only the first put month, so one quote must mark both sides of
            // its own month and leave the other month untouched.
            viewModel.CallItemsSource.Add(Month("202406", 100, 105, 110));
            viewModel.PutItemsSource.Add(Month("202406", 100, 105, 110));
            viewModel.CallItemsSource.Add(Month("202407", 100, 105, 110));
            viewModel.dict_month_underlyingF["202406"] = "TC.F.TWF.FITX.202406";
            viewModel.dict_month_showATM["202406"] = false;
            viewModel.dict_month_underlyingF["202407"] = "TC.F.TWF.FITX.202407";
            viewModel.dict_month_showATM["202407"] = false;

            // A price of 102 lies between strikes 100 and 105. The lower strike gets ATMType 1,
            // the upper gets 2, and 110 stays at 0.
            quotes.Raise("OnQuoteData", "TC.F.TWF.FITX.202406", new QuoteData { TradingPriceString = "102" });

            Assert.Equal(new[] { 1, 2, 0 }, viewModel.CallItemsSource[0].ItemsSource.Select(x => x.ATMType));
            Assert.Equal(new[] { 1, 2, 0 }, viewModel.PutItemsSource[0].ItemsSource.Select(x => x.ATMType));
            Assert.All(viewModel.CallItemsSource[1].ItemsSource, x => Assert.Equal(0, x.ATMType));
            // dict_underlying_price is static, so the stored price is shared by every view model
            // instance.
            Assert.Equal(102m, SymbolPickerViewModel.dict_underlying_price["TC.F.TWF.FITX.202406"]);
            Assert.True(viewModel.dict_month_showATM["202406"]);
            // The second month has no price yet, so nothing is unsubscribed.
            Assert.DoesNotContain(quotes.Calls, c => c.StartsWith("UnSubSymbolEx"));

            // Pricing the second month completes the set, and only then are both underlyings
            // unsubscribed.
            quotes.Raise("OnQuoteData", "TC.F.TWF.FITX.202407", new QuoteData { TradingPriceString = "111" });
            string widgetId = viewModel.view.GetHashCode().ToString();
            Assert.Contains("UnSubSymbolEx(TC.F.TWF.FITX.202406," + widgetId + ")", quotes.Calls);
            Assert.Contains("UnSubSymbolEx(TC.F.TWF.FITX.202407," + widgetId + ")", quotes.Calls);
        }

        [Fact]
        public void OptionGrid_PriceOnAStrikeMarksOnlyThatStrikeAndBadPricesAreIgnored()
        {
            viewModel.CallItemsSource.Add(Month("202406", 100, 105, 110));
            viewModel.dict_month_underlyingF["202406"] = "TC.F.TWF.FITX.202406";
            viewModel.dict_month_showATM["202406"] = false;
            viewModel.dict_month_underlyingF["202407"] = "TC.F.TWF.FITX.202407";
            viewModel.dict_month_showATM["202407"] = false;

            // An empty price is ignored, so the month's ATM flag stays off.
            quotes.Raise("OnQuoteData", "TC.F.TWF.FITX.202406", new QuoteData { TradingPriceString = "" });
            Assert.False(viewModel.dict_month_showATM["202406"]);

            // A price that sits exactly on a strike marks only that strike with 1, and no
            // neighbour is marked 2.
            quotes.Raise("OnQuoteData", "TC.F.TWF.FITX.202406", new QuoteData { TradingPriceString = "105" });
            Assert.Equal(new[] { 0, 1, 0 }, viewModel.CallItemsSource[0].ItemsSource.Select(x => x.ATMType));
        }
    }
}
