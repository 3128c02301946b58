using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using SpreadTechChart.Enums;
using SpreadTechChart.Models;
using SpreadTechChart.Views;

namespace SpreadTechChart.ViewModels
{
    /// <summary>
    /// The spread list beside the chart: one SpreadInfoModel per spread of OrderSpread.ini, in
    /// file order, so a row's index is the index into the chart's OrderSpreadModels. Selecting a
    /// row (its UpdateGrapgh event) makes the view switch the chart and the trade panel to it.
    /// Each row's spread symbol is subscribed: its quotes fill the prices (with the direction
    /// against the previous quote) and its spread position the quantity and profit.
    /// SpreadInfoView, SpreadTechChartView and SpreadTradePanelViewModel use it.
    /// </summary>
    public class SpreadInfoViewModel : BindableBase
    {
        public SpreadInfoView View { get; set; }

        public ObservableCollection<SpreadInfoModel> SpreadInfoItemsSource { get; } = new ObservableCollection<SpreadInfoModel>();

        public void Initialize(List<OrderSpreadModel> orderSpreadModels)
        {
            Clear();
            if (orderSpreadModels == null)
                return;
            SpreadTechChartModule.QuoteService.OnQuoteData += OnQuoteData;
            SpreadTechChartModule.OrderService.OnSpreadPosition += OnSpreadPosition;
            for (int i = 0; i < orderSpreadModels.Count; i++)
            {
                var spread = orderSpreadModels[i];
                var item = new SpreadInfoModel(i)
                {
                    Section = spread.Section,
                    SpreadName = spread.Name,
                    SpreadSymbol = spread.SpreadSymbol,
                    Formula = spread.DisplayFormula,
                    Contracts = spread.Symbols?.ToArray(),
                    Accounts = spread.Accounts?.ToArray(),
                    ChaseTick = spread.ChaseTick,
                    Active = spread.Active
                };
                item.UpdateGrapgh += OnUpdateGrapgh;
                SpreadInfoItemsSource.Add(item);
                SpreadTechChartModule.QuoteService.SubSymbol(spread.SpreadSymbol);
            }
            SpreadTechChartModule.OrderService.QuerySpreadPosition(new HashSet<string>(SpreadInfoItemsSource.Select(i => i.SpreadSymbol)), string.Empty);
        }

        private void OnQuoteData(string symbol, QuoteData quoteData)
        {
            foreach (var item in SpreadInfoItemsSource.Where(i => i.SpreadSymbol == symbol).ToList())
            {
                item.BidChange = Compare(quoteData.Bid, item.PreBidLong);
                item.AskChange = Compare(quoteData.Ask, item.PreAskLong);
                item.LatestPriceChange = Compare(quoteData.TradingPrice, item.PreLatestPriceLong);
                item.PreBidLong = quoteData.Bid;
                item.PreAskLong = quoteData.Ask;
                item.PreLatestPriceLong = quoteData.TradingPrice;
                item.BidPrice = quoteData.BidString;
                item.AskPrice = quoteData.AskString;
                item.LatestPrice = quoteData.TradingPriceString;
            }
        }

        private void OnSpreadPosition(Position position, string txid, bool isLast)
        {
            foreach (var item in SpreadInfoItemsSource.Where(i => i.SpreadSymbol == position?.Symbol).ToList())
            {
                item.PosQuantity = position.Quantity;
                item.PosPnl = position.FloatProfitByDateString;
                item.FloatProfitByTrade = position.FloatProfitByTradeString;
            }
        }

        /// <summary>Up or Down against the previous quote; the first quote (no previous) is Par.</summary>
        private static ChangedType Compare(long value, long previous)
        {
            return previous == 0 || value == previous ? ChangedType.Par : value > previous ? ChangedType.Up : ChangedType.Down;
        }

        /// <summary>
        /// The list's own setting (the rows come from OrderSpread.ini): which columns the user shows,
        /// one 1 (shown) or 0 (hidden) per column of the grid in column order, such as "1,1,0,1".
        /// </summary>
        public string GetSettingString()
        {
            return View == null ? string.Empty : string.Join(",", View.spreadInfoDataGrid.Columns.Select(c => c.Visibility == Visibility.Visible ? 1 : 0));
        }

        /// <summary>
        /// Shows or hides each column the string names and checks its context-menu item (Tag = the
        /// column index) to match. The view exists here: it is built with the widget, before the host
        /// restores the layout.
        /// </summary>
        public void SetSettingString(string setting)
        {
            var visible = (setting ?? string.Empty).Split(',');
            for (int i = 0; View != null && i < visible.Length && i < View.spreadInfoDataGrid.Columns.Count; i++)
            {
                View.spreadInfoDataGrid.Columns[i].Visibility = visible[i] == "0" ? Visibility.Collapsed : Visibility.Visible;
                var menuItem = View.DataGridContextMenu.Items.OfType<System.Windows.Controls.MenuItem>().FirstOrDefault(m => m.Tag as string == i.ToString());
                if (menuItem != null)
                    menuItem.IsChecked = visible[i] != "0";
            }
        }

        public void Dispose()
        {
            Clear();
            View = null;
        }

        private void OnUpdateGrapgh(int index)
        {
            View?.SpreadInfo_UpdateGrapgh(index);
        }

        private void Clear()
        {
            SpreadTechChartModule.QuoteService.OnQuoteData -= OnQuoteData;
            SpreadTechChartModule.OrderService.OnSpreadPosition -= OnSpreadPosition;
            foreach (var item in SpreadInfoItemsSource)
            {
                item.UpdateGrapgh -= OnUpdateGrapgh;
                SpreadTechChartModule.QuoteService.UnSubSymbol(item.SpreadSymbol);
            }
            SpreadInfoItemsSource.Clear();
        }
    }
}
