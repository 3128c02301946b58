/*
 * Drives the spread setting window through a chain of choices. SetServices takes the quote and
 * symbol services from SpreadSettingModule. GetExchanges fills the exchange box, GetClassTypes
 * narrows products to one exchange, GetMonths stores the product and lists its months, and
 * GetSymbols rebuilds the option chain for the selected month. The chain is held in three
 * collections of equal length, so row i of each is one strike. Each option placed in the chain is
 * subscribed on the quote service and recorded, and OnQuoteData writes incoming trading prices
 * into the matching call or put rows. The view field must be set and SetServices called before the
 * Get methods run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadSetting.Views;

namespace SpreadSetting.ViewModels
{
    /// <summary>
    /// Data context of SettingWindowView (declared in its XAML): exchange, product and month
    /// choices, the option chain of the chosen month (strikes, calls, puts) and the spread's legs.
    /// </summary>
    public class SettingWindowViewModel : BindableBase
    {
        /// <summary>
        /// Every Get method fills this view's combo boxes, and GetSymbols reads its month box, so
        /// it must be assigned before any of them is called.
        /// </summary>
        public SettingWindowView view;
        public ObservableCollection<PriceItem> priceItems = new ObservableCollection<PriceItem>();
        public ObservableCollection<QuoteItem> quoteItemsCall = new ObservableCollection<QuoteItem>();
        public ObservableCollection<QuoteItem> quoteItemsPut = new ObservableCollection<QuoteItem>();
        public ObservableCollection<SymbolItem> symbolItems = new ObservableCollection<SymbolItem>();
        private IQuoteService quoteService;
        private ISymbolInfoService symbolInfoService;
        private ClassTypeInfo classTypeInfo;
        /// <summary>
        /// Holds the symbols that AddQuote subscribed, so that UnSubSymbols releases exactly those
        /// and then forgets them.
        /// </summary>
        private readonly List<string> subbedSymbols = new List<string>();

        private string _Guid;
        /// <summary>
        /// The spread's id; its quote symbol is built from it.
        /// </summary>
        public string Guid { get { return _Guid; } set { SetProperty(ref _Guid, value); SpreadSymbol = "TC.SP.Algo.SpreadSetting." + _Guid; } }
        /// <summary>
        /// Rewritten whenever Guid is set: a Guid of "abc" gives "TC.SP.Algo.SpreadSetting.abc".
        /// </summary>
        private string _SpreadSymbol;
        public string SpreadSymbol { get { return _SpreadSymbol; } set { SetProperty(ref _SpreadSymbol, value); } }
        private string _SpreadName;
        public string SpreadName { get { return _SpreadName; } set { SetProperty(ref _SpreadName, value); } }

        public void SetServices()
        {
            quoteService = SpreadSettingModule.QuoteService;
            symbolInfoService = SpreadSettingModule.SymbolInfoService;
            // Each SetServices call attaches OnQuoteData once, so it should be matched by one
            // UnSetServices call, which detaches it.
            if (quoteService != null) quoteService.OnQuoteData += OnQuoteData;
        }

        public void UnSetServices()
        {
            if (quoteService != null) quoteService.OnQuoteData -= OnQuoteData;
        }

        /// <summary>
        /// Fills the exchange box with the exchanges that list options.
        /// </summary>
        public void GetExchanges()
        {
            Fill(view.comboBox_exchange, symbolInfoService.GetExchangeInfos(SymbolType.Option).Select(e => new KeyValuePair<string, object>(e.Name, e)));
        }

        public void GetClassTypes(ExchangeInfo exchangeInfo)
        {
            // Classes without an ExchangeInfo are dropped, and the match is by exchange Code
            // rather than by object identity.
            var classes = symbolInfoService.GetClassInfos(SymbolType.Option)
                .Where(c => c.ExchangeInfo != null && c.ExchangeInfo.Code == exchangeInfo.Code);
            Fill(view.comboBox_classType, classes.Select(c => new KeyValuePair<string, object>(c.Name, c)));
        }

        /// <summary>
        /// Lists the months of the product's options, earliest first.
        /// </summary>
        public void GetMonths(ClassTypeInfo classType)
        {
            // Kept so that Options, and through it GetSymbols, read this product's symbols later.
            classTypeInfo = classType;
            // Months are ordered as text, which gives date order only when all months share one
            // fixed-width form.
            var months = Options().Select(o => o.Month).Where(m => !string.IsNullOrEmpty(m)).Distinct().OrderBy(m => m);
            Fill(view.comboBox_month, months.Select(m => new KeyValuePair<string, object>(m, m)));
        }

        /// <summary>
        /// Builds the chosen month's chain: one price row per strike (ascending), its call and put
        /// beside it, each option subscribed for quotes.
        /// </summary>
        public void GetSymbols()
        {
            // The old chain's subscriptions are released before its rows are cleared, so quotes
            // for symbols no longer shown stop arriving.
            UnSubSymbols();
            priceItems.Clear();
            quoteItemsCall.Clear();
            quoteItemsPut.Clear();
            string month = (view.comboBox_month.SelectedItem as ComboBoxItem)?.Tag as string;
            // Without a product or month, the method stops here and leaves the chain empty.
            if (classTypeInfo == null || month == null) return;
            // Strikes are sorted by numeric value, so "95" comes before "100"; a strike that does
            // not parse sorts as 0, ahead of the positive ones.
            var strikes = Options().Where(o => o.Month == month)
                .GroupBy(o => o.Strike)
                .OrderBy(g => decimal.TryParse(g.Key, out decimal d) ? d : 0m);
            foreach (var strike in strikes)
            {
                var first = strike.First();
                decimal.TryParse(strike.Key, out decimal price);
                priceItems.Add(new PriceItem(price, string.IsNullOrEmpty(first.DisplayStrike) ? strike.Key : first.DisplayStrike));
                // A call and a put entry are added for every strike, even when one is missing, so
                // the three collections stay aligned by index.
                AddQuote(quoteItemsCall, strike.FirstOrDefault(o => o.CallPutType == CallPutTypeEnum.Call));
                AddQuote(quoteItemsPut, strike.FirstOrDefault(o => o.CallPutType == CallPutTypeEnum.Put));
            }
        }

        public void UnSubSymbols()
        {
            foreach (var symbol in subbedSymbols)
                quoteService.UnSubSymbol(symbol);
            subbedSymbols.Clear();
        }

        private IEnumerable<OptionSymbolInfo> Options()
        {
            return classTypeInfo == null ? Enumerable.Empty<OptionSymbolInfo>()
                : classTypeInfo.SymbolInfoDictionary.Values.OfType<OptionSymbolInfo>();
        }

        private void AddQuote(ObservableCollection<QuoteItem> list, OptionSymbolInfo info)
        {
            if (info == null)
            {
                // The blank row keeps the alignment and is neither recorded nor subscribed.
                list.Add(new QuoteItem("", 0, ""));
                return;
            }
            list.Add(new QuoteItem(info.Symbol, 0, ""));
            subbedSymbols.Add(info.Symbol);
            quoteService.SubSymbol(info.Symbol);
        }

        private void OnQuoteData(string symbol, QuoteData data)
        {
            // The matches are copied with ToList before their prices are changed.
            foreach (var item in quoteItemsCall.Concat(quoteItemsPut).Where(q => q.Symbol == symbol).ToList())
            {
                item.Price = data.TradingPrice;
                item.PriceString = data.TradingPriceString;
            }
        }

        private static void Fill(ComboBox comboBox, IEnumerable<KeyValuePair<string, object>> items)
        {
            comboBox.Items.Clear();
            foreach (var pair in items)
                comboBox.Items.Add(new ComboBoxItem { Content = pair.Key, Tag = pair.Value });
            // The first entry is selected whenever there is one; an empty list leaves the box with
            // no selection.
            if (comboBox.Items.Count > 0) comboBox.SelectedIndex = 0;
        }
    }
}
