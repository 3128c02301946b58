/*
 * Keeps an order list of option contracts in step with live quote and Greeks updates and with the
 * order-setting panel. Rows are OrderListData items matched by symbol. AddContract builds a row
 * from the panel's defaults, computes a closing quantity and subscribes the symbol. RemoveContract
 * and ClearData unsubscribe. The two quote-service handlers, attached in the constructor, find a
 * row by symbol and copy fields onto it. The view field must be set before rows are added or
 * handlers fire, since most methods reach the order-setting view model and the position
 * dictionaries through view.parent.
 */
namespace TQuoteOrderBox.ViewModels
{
    using Prism.Mvvm;
    using Puzzle.Predefine.Domains.Services.Order;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using TCoreAPI;
    using TQuoteOrderBox.Views;

    public class OrderListViewModel : BindableBase
    {
        /// <summary>
        /// Must be assigned before any other member is used. Its parent supplies the order-setting
        /// view model, the position dictionaries and the Greeks recalculation.
        /// </summary>
        public OrderListView view;
        /// <summary>
        /// AddContract adds a row only when no row has that symbol, so rows added through it are
        /// unique per symbol. The handlers and lookups all take the first match.
        /// </summary>
        public ObservableCollection<OrderListData> orderListDatas = new ObservableCollection<OrderListData>();

        public OrderListViewModel()
        {
            // The handlers are attached to the module-wide quote service, so they receive updates
            // for every symbol it reports. The symbol lookup inside each handler ignores symbols
            // that have no row here.
            TQuoteOrderBoxModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData; ;
            TQuoteOrderBoxModule.QuoteService.OnGreeksData += QuoteService_OnGreeksData;
        }

        private void QuoteService_OnGreeksData(string symbol, Puzzle.Predefine.Domains.Services.Quote.GreeksData greeks)
        {
            try
            {
                // An update for a symbol with no row is dropped. Exceptions, including a view that
                // is not yet set, are logged rather than thrown back into the quote service.
                var od = orderListDatas.FirstOrDefault(m => m.Symbol == symbol);
                if (od != null)
                {
                    od.Delta = greeks.Delta;
                    od.Gamma = greeks.Gamma;
                    od.Theta = greeks.Theta;
                    od.Vega = greeks.Vega;
                    // Order-level Greeks are recomputed on every Greeks tick for a listed symbol,
                    // not just when the values change.
                    view.parent.viewModel.StartCalcOrderGreeks();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        private void QuoteService_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            try
            {
                // Only price, bid/ask and volume fields are copied here. Unlike the Greeks
                // handler, no recalculation is triggered.
                var od = orderListDatas.FirstOrDefault(m => m.Symbol == symbol);
                if (od != null)
                {
                    od.TradingPrice = quote.TradingPrice;
                    od.TradingPriceString = quote.TradingPriceString;
                    od.Bid = quote.Bid;
                    od.BidString = quote.BidString;
                    od.Ask = quote.Ask;
                    od.AskString = quote.AskString;
                    od.BidVolume = quote.BidVolume;
                    od.AskVolume = quote.AskVolume;
                    od.TradeSymbol = quote.TradeSymbol;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        /// <summary>
        /// Tags other than 0, 1, 2, 3 and 5, including an empty tag, use the panel's fixed Qty. The
        /// five listed tags are sized from held positions, but only when the quantity-type selector
        /// is visible and QtyType2 is on. Otherwise they also fall back to the fixed Qty.
        /// </summary>
        public int CalcClosePositionQty(OrderListData d)
        {
            int qty = 0;
            if (d.PositionEffectTag != "0" && d.PositionEffectTag != "1" && d.PositionEffectTag != "2" && d.PositionEffectTag != "3" && d.PositionEffectTag != "5")
            {
                qty = view.parent.orderSettingView.viewModel.Qty;
            }
            else if (view.parent.orderSettingView.viewModel.VisibilityQtyType == Visibility.Visible && view.parent.orderSettingView.viewModel.QtyType2)
            {
                // With no account, or an account that is not a single-account group, qty stays 0.
                // So this branch then returns 0 rather than the fixed Qty.
                if (view.parent.orderSettingView.viewModel.SelectTradingAccount != null && view.parent.orderSettingView.viewModel.SelectTradingAccount.AccountGroupType == AccountGroupType.AccountGroupSingle)
                {
                    // Position dictionaries are keyed first by "BrokerId-AccountId" and then by
                    // symbol. For example, broker "B1" and account "A9" give "B1-A9".
                    string acc = view.parent.orderSettingView.viewModel.SelectTradingAccount.BrokerId + "-" + view.parent.orderSettingView.viewModel.SelectTradingAccount.AccountId;

                    var dict_long = view.parent.viewModel.dict_acc_position_long;
                    var dict_short = view.parent.viewModel.dict_acc_position_short;
                    var dict_long_td = view.parent.viewModel.dict_acc_position_long_td;
                    var dict_short_td = view.parent.viewModel.dict_acc_position_short_td;
                    var dict_long_yd = view.parent.viewModel.dict_acc_position_long_yd;
                    var dict_short_yd = view.parent.viewModel.dict_acc_position_short_yd;

                    int pl = 0, ps = 0, pt_long = 0, pt_short = 0, py_long = 0, py_short = 0;
                    // Each count stays 0 when the account key is missing (initial value) or the
                    // symbol is missing (TryGetValue's default out value). A missing entry
                    // therefore reads as no position.
                    if (dict_long.TryGetValue(acc, out _) && !dict_long[acc].TryGetValue(d.Symbol, out pl)) pl = 0;
                    if (dict_short.TryGetValue(acc, out _) && !dict_short[acc].TryGetValue(d.Symbol, out ps)) ps = 0;
                    if (dict_long_td.TryGetValue(acc, out _) && !dict_long_td[acc].TryGetValue(d.Symbol, out pt_long)) pt_long = 0;
                    if (dict_short_td.TryGetValue(acc, out _) && !dict_short_td[acc].TryGetValue(d.Symbol, out pt_short)) pt_short = 0;
                    if (dict_long_yd.TryGetValue(acc, out _) && !dict_long_yd[acc].TryGetValue(d.Symbol, out py_long)) py_long = 0;
                    if (dict_short_yd.TryGetValue(acc, out _) && !dict_short_yd[acc].TryGetValue(d.Symbol, out py_short)) py_short = 0;

                    // Tag 0 takes the same-direction total (Side 1 → long, Side 2 → short). Tag 1
                    // takes the opposite total. Tag 2 takes the opposite today-only count. Tags 3
                    // and 5 take the opposite yesterday-only count. A Side other than 1 or 2
                    // leaves qty at 0.
                    switch (d.PositionEffectTag)
                    {
                        case "0":
                            if (d.Side == 1) qty = pl; else if (d.Side == 2) qty = ps;
                            break;
                        case "1":
                            if (d.Side == 1) qty = ps; else if (d.Side == 2) qty = pl;
                            break;
                        case "2":
                            if (d.Side == 1) qty = pt_short; else if (d.Side == 2) qty = pt_long;
                            break;
                        case "3":
                        case "5":
                            if (d.Side == 1) qty = py_short; else if (d.Side == 2) qty = py_long;
                            break;
                    }
                }

                if (qty > 0)
                {
                    // QtyRatio is a percentage, and halves round away from zero. For example, a
                    // position of 7 at ratio 50 gives 3.5, which becomes 4. At ratio 10 a position
                    // of 4 gives 0.4, which becomes 0.
                    qty = (int)Math.Round(Math.Abs(qty) * view.parent.orderSettingView.viewModel.QtyRatio / 100m, 0, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                qty = view.parent.orderSettingView.viewModel.Qty;
            }

            return qty;
        }

        /// <summary>
        /// For a symbol already in the list, only Side is updated, and every optional argument is
        /// ignored. For a new row, qty of 0 or less and tick below 0 keep the panel defaults. An
        /// empty tag keeps the panel's selection.
        /// </summary>
        public void AddContract(OptionData od, int side, string positionEffectTag = "", string orderTypeTag = "", int qty = -1, int tick = -1, bool isChecked = true)
        {
            try
            {
                var contract = orderListDatas.FirstOrDefault(m => m.Symbol == od.Symbol);
                if (contract == null)
                {
                    OrderListData addData = new OrderListData(view.parent.viewModel, od.Symbol, side);
                    // The row is added before it is configured, so it is already in the collection
                    // while its fields are filled.
                    orderListDatas.Add(addData);
                    addData.OrderQty = view.parent.orderSettingView.viewModel.Qty;
                    addData.Tick = view.parent.orderSettingView.viewModel.Tick;
                    addData.PositionQty = od.PositionQty;
                    addData.PointValue = od.PointValue;
                    SetAccountName(view.parent.orderSettingView.viewModel.SelectTradingAccount, addData);
                    SetPositionEffectList(addData);
                    SetOrderTypeList(addData);
                    // This replaces the OrderQty set above. It runs after the position-effect list
                    // and index are copied from the panel. A positionEffectTag argument is applied
                    // only after this call.
                    addData.OrderQty = CalcClosePositionQty(addData);

                    if (!string.IsNullOrEmpty(positionEffectTag))
                    {
                        // Tags are matched by their string form. If no item matches, the index
                        // copied from the panel stays in place.
                        foreach (ComboBoxItem i in addData.ListPositionEffect)
                        {
                            if (i.Tag.ToString() == positionEffectTag)
                            {
                                addData.PositionEffectIndex = addData.ListPositionEffect.IndexOf(i);
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(orderTypeTag))
                    {
                        foreach (ComboBoxItem i in addData.ListOrderType)
                        {
                            if (i.Tag.ToString() == orderTypeTag)
                            {
                                addData.OrderTypeIndex = addData.ListOrderType.IndexOf(i);
                                break;
                            }
                        }
                    }

                    if (qty > 0)
                    {
                        addData.OrderQty = qty;
                    }

                    // Zero is an accepted tick, unlike qty, where zero keeps the computed
                    // quantity.
                    if (tick >= 0)
                    {
                        addData.Tick = tick;
                    }

                    addData.IsChecked = isChecked;

                    // Subscribes only for newly added rows, so a repeated AddContract for the same
                    // symbol does not subscribe twice.
                    Sub(od.Symbol);
                }
                else
                {
                    contract.Side = side;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        public void RemoveContract(OptionData od)
        {
            try
            {
                var contract = orderListDatas.FirstOrDefault(m => m.Symbol == od.Symbol);
                // When no row matches, Remove gets null and simply returns false. The symbol is
                // still unsubscribed and Greeks recomputed.
                orderListDatas.Remove(contract);
                UnSub(od.Symbol);
                view.parent.viewModel.StartCalcOrderGreeks();
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        void Sub(string symbol)
        {
            // The parent's hash code string is the subscriber key. UnSub uses the same key, so
            // each subscribe here pairs with an unsubscribe for the same symbol and key.
            TQuoteOrderBoxModule.QuoteService.SubSymbolEx(symbol, view.parent.GetHashCode().ToString());
            TQuoteOrderBoxModule.QuoteService.SubGreeksEx(symbol, view.parent.GetHashCode().ToString(), "");
        }

        void UnSub(string symbol)
        {
            TQuoteOrderBoxModule.QuoteService.UnSubSymbolEx(symbol, view.parent.GetHashCode().ToString());
            TQuoteOrderBoxModule.QuoteService.UnSubGreeksEx(symbol, view.parent.GetHashCode().ToString(), "");
        }

        public void ClearData()
        {
            try
            {
                // Every row's symbol is unsubscribed before the list is emptied. Unlike
                // RemoveContract, order Greeks are not recomputed here.
                foreach (var item in orderListDatas)
                {
                    UnSub(item.Symbol);
                }
                orderListDatas.Clear();
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        public void SetAccountName(TradingAccount tradingAccount, OrderListData od = null)
        {
            // A null row applies the account to every row, while a given row is updated alone. A
            // null account yields an empty name. Both paths end by resizing the columns.
            if (od == null)
            {
                foreach (OrderListData i in orderListDatas)
                {
                    if (tradingAccount == null)
                    {
                        i.AccountName = "";
                    }
                    else
                    {
                        i.AccountName = tradingAccount.DisplayName;
                    }
                }
            }
            else
            {
                if (tradingAccount == null)
                {
                    od.AccountName = "";
                }
                else
                {
                    od.AccountName = tradingAccount.DisplayName;
                }
            }

            UpdateColumnWidth();
        }

        public void SetPositionEffectList(OrderListData od = null)
        {
            if (od == null)
            {
                foreach (OrderListData d in orderListDatas)
                {
                    d.ListPositionEffect.Clear();
                    // Each row gets fresh ComboBoxItem copies, because a WPF element can have only
                    // one logical parent and cannot be shared between combo boxes. Only Tag,
                    // Content and a font size of 13 are carried over.
                    foreach (ComboBoxItem data in view.parent.orderSettingView.viewModel.ListPositionEffect)
                    {
                        ComboBoxItem tmp = new ComboBoxItem();
                        tmp.Tag = data.Tag;
                        tmp.Content = data.Content;
                        tmp.FontSize = 13;
                        d.ListPositionEffect.Add(tmp);
                    }

                    // The index is set after the list is rebuilt, since clearing the list drops
                    // the previous selection.
                    d.PositionEffectIndex = view.parent.orderSettingView.viewModel.PositionEffectIndex;
                }
            }
            else
            {
                od.ListPositionEffect.Clear();
                foreach (ComboBoxItem data in view.parent.orderSettingView.viewModel.ListPositionEffect)
                {
                    ComboBoxItem tmp = new ComboBoxItem();
                    tmp.Tag = data.Tag;
                    tmp.Content = data.Content;
                    tmp.FontSize = 13;
                    od.ListPositionEffect.Add(tmp);
                }

                od.PositionEffectIndex = view.parent.orderSettingView.viewModel.PositionEffectIndex;
            }
        }

        /// <summary>
        /// Same rebuild as the position-effect list, but Foreground is also copied so each order
        /// type keeps the panel's colour.
        /// </summary>
        public void SetOrderTypeList(OrderListData od = null)
        {
            if (od == null)
            {
                foreach (OrderListData d in orderListDatas)
                {
                    d.ListOrderType.Clear();
                    foreach (ComboBoxItem data in view.parent.orderSettingView.viewModel.ListOrderType)
                    {
                        ComboBoxItem tmp = new ComboBoxItem();
                        tmp.Tag = data.Tag;
                        tmp.Content = data.Content;
                        tmp.FontSize = 13;
                        tmp.Foreground = data.Foreground;
                        d.ListOrderType.Add(tmp);
                    }

                    d.OrderTypeIndex = view.parent.orderSettingView.viewModel.OrderTypeIndex;
                }
            }
            else
            {
                od.ListOrderType.Clear();
                foreach (ComboBoxItem data in view.parent.orderSettingView.viewModel.ListOrderType)
                {
                    ComboBoxItem tmp = new ComboBoxItem();
                    tmp.Tag = data.Tag;
                    tmp.Content = data.Content;
                    tmp.FontSize = 13;
                    tmp.Foreground = data.Foreground;
                    od.ListOrderType.Add(tmp);
                }

                od.OrderTypeIndex = view.parent.orderSettingView.viewModel.OrderTypeIndex;
            }
        }

        public void UpdateColumnWidth()
        {
            // Queued at ContextIdle so it runs after pending layout and binding work. Setting each
            // width to 0 and then back to Auto makes the DataGrid measure the column again, so it
            // can shrink to fit the current account names and quantities.
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
            {
                view.col_account.Width = new DataGridLength(0);
                view.col_account.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                view.col_orderQty.Width = new DataGridLength(0);
                view.col_orderQty.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }));
        }
    }
}
