using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using PositionModule.DataStruct;
using PositionModule.Interface;
using PositionModule.ViewModels;
using PositionModule.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;

namespace PositionModule.Models
{
    /// <summary>
    /// The rows of the position grid (PositionViewModel.DefaultPositionView, bound as ItemsSource): the summary
    /// row on top, then one row per "Broker-Account,Symbol" fed from the order service. Rows are indexed by symbol
    /// for the quote handler, each new symbol is subscribed once, and the filters added by the view model decide
    /// which rows the grid shows.
    /// </summary>
    public class DefaultPositionView : BindableBase, IIsShowSummaryRow, IDisposable
    {
        private readonly SynchronizationContext synchronizationContext;
        private readonly List<Func<PositionViewData, bool>> filters = new List<Func<PositionViewData, bool>>();
        private readonly SummaryPositionViewData summaryRow;
        private bool isShowSummaryRow = true;

        public IOrderService orderService;
        public IQuoteService quoteService;
        public PositionView positionview;
        public PositionViewModel positionViewModel;

        /// <summary>Latest quote per subscribed symbol; the view model copies incoming quotes into it.</summary>
        public ConcurrentDictionary<string, QuoteData> m_mapSymbolQuote = new ConcurrentDictionary<string, QuoteData>();

        /// <summary>Symbol to its rows, keyed "Broker-Account,Symbol".</summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, PositionViewData>> symbolPositionMap = new ConcurrentDictionary<string, ConcurrentDictionary<string, PositionViewData>>();

        public ObservableCollection<PositionViewData> ItemsSource { get; } = new ObservableCollection<PositionViewData>();

        /// <summary>Created on the UI thread (by PositionViewModel), whose context later changes to the rows go through.</summary>
        public DefaultPositionView(IOrderService orderService, IQuoteService quoteService)
        {
            synchronizationContext = SynchronizationContext.Current;
            this.orderService = orderService;
            this.quoteService = quoteService;
            summaryRow = new SummaryPositionViewData(quoteService, orderService);
            ItemsSource.Add(summaryRow);
            OnUiThread(() => CollectionViewSource.GetDefaultView(ItemsSource).Filter = o => Accept(o as PositionViewData));
        }

        /// <summary>The summary row is shown while this is set; toggled from the grid's menu.</summary>
        public bool IsShowSummaryRow
        {
            get { return isShowSummaryRow; }
            set
            {
                if (SetProperty(ref isShowSummaryRow, value))
                {
                    UpdateFilter();
                }
            }
        }

        public void AddFilter(Func<PositionViewData, bool> filter)
        {
            filters.Add(filter);
        }

        public void ClearFilter()
        {
            filters.Clear();
        }

        /// <summary>Applies the filters again to every row.</summary>
        public void UpdateFilter()
        {
            OnUiThread(() => CollectionViewSource.GetDefaultView(ItemsSource).Refresh());
        }

        /// <summary>
        /// Adds or updates the row of one position. A new row joins the summary, and its symbol is subscribed the
        /// first time it appears. The last position of a batch applies the filters again.
        /// </summary>
        public void Feed(Position position, bool isLast)
        {
            string key = position.BrokerID + "-" + position.AccountID + "," + position.Symbol;
            ConcurrentDictionary<string, PositionViewData> rows = symbolPositionMap.GetOrAdd(position.Symbol, _ => new ConcurrentDictionary<string, PositionViewData>());
            if (rows.TryGetValue(key, out PositionViewData row))
            {
                row.Update(position);
            }
            else
            {
                row = new DetailPositionViewData(quoteService, orderService, key, this);
                row.Update(position);
                rows[key] = row;
                OnUiThread(() => ItemsSource.Add(row));
                summaryRow.Add(row);
                if (m_mapSymbolQuote.TryAdd(position.Symbol, new QuoteData(position.Symbol, position.SymbolType)))
                {
                    quoteService.SubSymbol(position.Symbol);
                }
            }

            if (isLast)
            {
                // A reload sets the grid's ItemsSource to null (PositionViewModel.ReloadPosition); the batch hands it back.
                if (positionview != null)
                {
                    OnUiThread(() =>
                    {
                        if (positionview.PART_DefaultPositionViewDataGrid.ItemsSource == null)
                        {
                            positionview.PART_DefaultPositionViewDataGrid.ItemsSource = ItemsSource;
                        }
                    });
                }
                UpdateFilter();
            }
        }

        /// <summary>Drops every position row (the summary row stays) and their quote subscriptions.</summary>
        public void Clear()
        {
            foreach (string symbol in m_mapSymbolQuote.Keys.ToList())
            {
                quoteService.UnSubSymbol(symbol);
            }
            m_mapSymbolQuote.Clear();
            List<PositionViewData> old = symbolPositionMap.Values.SelectMany(x => x.Values).ToList();
            symbolPositionMap.Clear();
            summaryRow.Clear();
            OnUiThread(() =>
            {
                ItemsSource.Clear();
                ItemsSource.Add(summaryRow);
            });
            foreach (PositionViewData row in old)
            {
                row.Dispose();
            }
        }

        public void Dispose()
        {
            Clear();
            summaryRow.Dispose();
        }

        private bool Accept(PositionViewData row)
        {
            if (row == null)
            {
                return false;
            }
            if (row.IsTopMost)
            {
                return IsShowSummaryRow;
            }
            return filters.All(f => f(row));
        }

        private void OnUiThread(Action action)
        {
            try
            {
                if (synchronizationContext == null || synchronizationContext == SynchronizationContext.Current)
                {
                    action();
                }
                else
                {
                    synchronizationContext.Send(_ => action(), null);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
    }
}
