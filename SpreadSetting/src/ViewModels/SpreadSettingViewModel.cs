/*
 * Keeps the spread rows live: it hooks quote and account events on the module's services and
 * subscribes each row's symbol. It copies incoming bid and ask data onto matching rows and
 * rebuilds the shared account list whenever accounts change. SetServiceEvents and
 * UnSetServiceEvents are meant to be called in pairs.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadSetting.Views;

namespace SpreadSetting.ViewModels
{
    /// <summary>
    /// Data context of SpreadSettingView (declared in its XAML): the saved spreads, their quote
    /// subscriptions and the shared account list.
    /// </summary>
    public class SpreadSettingViewModel : BindableBase
    {
        public SpreadSettingView view;
        public ObservableCollection<SpreadItem> SpreadItems { get; } = new ObservableCollection<SpreadItem>();
        /// <summary>
        /// Each access reads the module's static service again, so these are null until the module
        /// sets them and they follow any later change.
        /// </summary>
        public IGreeksService GreeksService { get { return SpreadSettingModule.GreeksService; } }
        private IQuoteService QuoteService { get { return SpreadSettingModule.QuoteService; } }
        private IOrderService OrderService { get { return SpreadSettingModule.OrderService; } }

        private Visibility _VisibilityDetailAccount = Visibility.Collapsed;
        /// <summary>
        /// Prism's SetProperty raises PropertyChanged only when the new value differs from the
        /// stored one.
        /// </summary>
        public Visibility VisibilityDetailAccount { get { return _VisibilityDetailAccount; } set { SetProperty(ref _VisibilityDetailAccount, value); } }

        /// <summary>
        /// Each call adds another handler, so calling it twice without UnSetServiceEvents makes
        /// every quote and account update run twice.
        /// </summary>
        public void SetServiceEvents()
        {
            if (QuoteService != null) QuoteService.OnQuoteData += OnQuoteData;
            if (OrderService != null) OrderService.OnAccountUpdate += OnAccountUpdate;
        }

        public void UnSetServiceEvents()
        {
            if (QuoteService != null) QuoteService.OnQuoteData -= OnQuoteData;
            if (OrderService != null) OrderService.OnAccountUpdate -= OnAccountUpdate;
        }

        /// <summary>
        /// Rebuilds Common.list_tradingAccount from the order service, each broker and account once.
        /// </summary>
        public void OnAccountUpdate()
        {
            if (OrderService == null) return;
            // Clears first so accounts the service no longer reports drop out. The check below
            // keeps the first entry per BrokerId and AccountId, so two entries B1/A1 and one B1/A2
            // leave two accounts.
            Common.list_tradingAccount.Clear();
            foreach (var item in OrderService.GetTradingAccount().ToList())
            {
                if (!Common.list_tradingAccount.Any(t => t.BrokerId == item.BrokerId && t.AccountId == item.AccountId))
                    Common.list_tradingAccount.Add(item);
            }
        }

        /// <summary>
        /// Subscribes one spread's symbol, or every row's when item is null.
        /// </summary>
        public void SubSpreadSymbol(SpreadItem item = null)
        {
            // Iterates a copy of the rows, so the loop is unaffected if the collection changes
            // meanwhile; rows with an empty symbol are skipped.
            foreach (var spread in item == null ? SpreadItems.ToList() : new[] { item }.ToList())
            {
                if (!string.IsNullOrEmpty(spread.SpreadSymbol)) QuoteService.SubSymbol(spread.SpreadSymbol);
            }
        }

        public void UnSubSpreadSymbol(SpreadItem item = null)
        {
            foreach (var spread in item == null ? SpreadItems.ToList() : new[] { item }.ToList())
            {
                if (!string.IsNullOrEmpty(spread.SpreadSymbol)) QuoteService.UnSubSymbol(spread.SpreadSymbol);
            }
        }

        /// <summary>
        /// A spread's quote sets the bid and ask the orders are priced from.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData data)
        {
            // Every row with this symbol is updated, so two rows on the same spread share one
            // quote; symbols no row uses are ignored.
            foreach (var item in SpreadItems.Where(s => s.SpreadSymbol == symbol).ToList())
            {
                item.Bid = data.Bid;
                item.BidString = data.BidString;
                item.BidVolume = data.BidVolume;
                item.Ask = data.Ask;
                item.AskString = data.AskString;
                item.AskVolume = data.AskVolume;
            }
        }
    }
}
