using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SymbolPicker2.ViewModels;

/// <summary>
/// The option grid of SymbolPickerView: call months, strikes and put months, and the at-the-money
/// marks taken from the quotes of each month's underlying future, which the view subscribes.
/// </summary>
internal class SymbolPickerViewModel : BindableBase
{
    /// <summary>Last trade price of each underlying seen, shared by all pickers so a new grid can mark its ATM at once.</summary>
    public static ConcurrentDictionary<string, decimal> dict_underlying_price = new ConcurrentDictionary<string, decimal>();

    /// <summary>The SymbolPickerView; its hash code is the widget id under which it subscribes the underlyings.</summary>
    public object view;
    public Dictionary<string, string> dict_month_underlyingF = new Dictionary<string, string>();
    public Dictionary<string, bool> dict_month_showATM = new Dictionary<string, bool>();

    public ObservableCollection<Month2DArrayViewItemModel> CallItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();
    public ObservableCollection<StrikeItem> StrikeItemsSource { get; } = new ObservableCollection<StrikeItem>();
    public ObservableCollection<Month2DArrayViewItemModel> PutItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();

    private IQuoteService quoteService;

    private bool _IsLoading;
    public bool IsLoading
    {
        get { return _IsLoading; }
        set { SetProperty(ref _IsLoading, value); }
    }

    public void SetService()
    {
        quoteService = SymbolPicker2Module.QuoteService;
        quoteService.OnQuoteData -= QuoteService_OnQuoteData;
        quoteService.OnQuoteData += QuoteService_OnQuoteData;
    }

    public void UnSetService()
    {
        if (quoteService != null)
            quoteService.OnQuoteData -= QuoteService_OnQuoteData;
    }

    /// <summary>Drops the view's subscription of each distinct underlying, once.</summary>
    public void UnUsbUnderlyingF()
    {
        foreach (string underlyingF in dict_month_underlyingF.Values.Distinct().ToList())
            quoteService.UnSubSymbolEx(underlyingF, view.GetHashCode().ToString());
    }

    /// <summary>
    /// Keeps the underlying's price and, the first time a month's underlying trades, marks on both
    /// sides the strike at or below the price (1) and the next strike above it (2). When every month
    /// is marked the underlyings are unsubscribed.
    /// </summary>
    private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
    {
        decimal price;
        if (!decimal.TryParse(quote.TradingPriceString, out price) || price <= 0)
            return;
        dict_underlying_price[symbol] = price;
        List<string> months = dict_month_underlyingF.Where(x => x.Value == symbol && !dict_month_showATM[x.Key]).Select(x => x.Key).ToList();
        if (months.Count == 0)
            return;
        foreach (Month2DArrayViewItemModel month2D in CallItemsSource.Concat(PutItemsSource).Where(x => months.Contains(x.Month)).ToList())
        {
            var items = month2D.ItemsSource;
            for (int i = 0; i < items.Count - 1; i++)
            {
                if (items[i].Strike == price)
                {
                    items[i].ATMType = 1;
                    break;
                }
                if (items[i].Strike < price && price < items[i + 1].Strike)
                {
                    items[i].ATMType = 1;
                    items[i + 1].ATMType = 2;
                    break;
                }
            }
        }
        foreach (string month in months)
            dict_month_showATM[month] = true;
        if (dict_month_showATM.Values.All(x => x))
            UnUsbUnderlyingF();
    }
}
