/*
 * Builds the per-row order display of the price ladder in QuoteDataGridItemsSource and keeps the
 * selected account's position fields in step with trade API callbacks. UpdateBidAskGrid reads
 * order quantities that HandlerReport accumulates in reportHelper under lockObj, plus the OCO
 * quantities in dict_oco_buy and dict_oco_sell, and writes text, cursors, column widths and colour
 * codes onto each row. When the ladder is compressed or merges ticks, each row sums the orders in
 * a price band and records which order prices were folded into it in dict_bid_merge_price and
 * dict_ask_merge_price. QueryPosition asks the API for positions tagged with m_txid. The position
 * and position-remove callbacks filter by that txid, the trading account and the symbol before
 * updating SelectedAccount, accountDatas or the spread recalculation queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FlashOrderBox.DataModels;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Predefine.Utilities;
using Puzzle.Predefine.Domains;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// Interaction logic for FlashOrderBox.xaml
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region 自訂方法

        /// <summary>
        /// Rewrites every row of QuoteDataGridItemsSource from the current order state. It chooses
        /// between a one-row-per-price pass and a banded pass that folds neighbouring prices into
        /// each row. No lock is taken here, while the handlers that fill reportHelper do take
        /// lockObj. If the grid source is null, nothing changes, including the merge dictionaries.
        /// </summary>
        private void UpdateBidAskGrid()
        {
            try
            {
                if (QuoteDataGridItemsSource == null) return;
                // The OCO dictionaries are keyed by "Account,BrokerID,Symbol" built from
                // SelectedAccount. When no account is selected, the key is left as it is
                // initialised here.
                string key = "";
                if (SelectedAccount != null)
                {
                    key = $"{SelectedAccount.Account},{SelectedAccount.BrokerID},{Symbol}";
                }
                // Both merge maps are rebuilt from scratch on each call. The one-row-per-price
                // branch never adds to them, so after that branch they are empty.
                dict_bid_merge_price.Clear();
                dict_ask_merge_price.Clear();
                // Only when compressLevel is 0 and nMergeTick is 1 does each row show just the
                // orders at exactly its own price. Any other setting goes to the banded pass
                // below.
                if (compressLevel == 0 && nMergeTick == 1)
                {
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        // Each row is reset to defaults before its quantities are computed. The
                        // "X" placeholders are replaced later in the same iteration with a count
                        // or an empty string, so they never remain after the loop.
                        QuoteDataGridItemsSource[i].Buy = "X";
                        QuoteDataGridItemsSource[i].Sell = "X";
                        QuoteDataGridItemsSource[i].BuyMatch = "";
                        QuoteDataGridItemsSource[i].BuyWork = "";
                        QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        QuoteDataGridItemsSource[i].BuyWork2 = "";
                        QuoteDataGridItemsSource[i].Color_Report = 0;
                        QuoteDataGridItemsSource[i].Color_Report2 = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        QuoteDataViewModel vm = QuoteDataGridItemsSource[i];
                        // price is the decimal key used for reportHelper and OCO lookups.
                        // priceLong is compared with tradingPrice for the colour of rows that have
                        // no orders.
                        decimal price = vm.Price.ToDecimal();
                        long priceLong = vm.PriceLong;
                        int bidQty_LimitOrder = 0;
                        int bidQty_StopOrder = 0;
                        int askQty_LimitOrder = 0;
                        int askQty_StopOrder = 0;
                        int bidQty_Exec = 0;
                        int bidQty_Wait = 0;
                        int askQty_Exec = 0;
                        int askQty_Wait = 0;

                        // Spread symbols count executed and waiting copies. Other symbols count
                        // limit and stop quantities separately. The unused pair of counters stays
                        // 0 in each mode.
                        if (IsSpread)
                        {
                            bidQty_Exec = reportHelper.GetBidExecCopies(price);
                            askQty_Exec = reportHelper.GetAskExecCopies(price);
                            bidQty_Wait = reportHelper.GetBidWaitCopies(price);
                            askQty_Wait = reportHelper.GetAskWaitCopies(price);
                        }
                        else
                        {
                            bidQty_LimitOrder = reportHelper.GetBidQtyL(price);
                            askQty_LimitOrder = reportHelper.GetAskQtyL(price);
                            bidQty_StopOrder = reportHelper.GetBidQtyS(price);
                            askQty_StopOrder = reportHelper.GetAskQtyS(price);
                        }

                        int bidQty_OCOOrder = 0;
                        int askQty_OCOOrder = 0;

                        // Spread rows never carry OCO quantity. For other symbols the nested map
                        // goes key → price → quantity. A missing account key or a missing price
                        // leaves the count at 0.
                        if (IsSpread)
                        {
                            bidQty_OCOOrder = 0;
                            askQty_OCOOrder = 0;
                        }
                        else
                        {
                            Dictionary<decimal, int> ocoQtyByPrice = null;
                            if (this.dict_oco_buy.TryGetValue(key, out ocoQtyByPrice) == true)
                            {
                                if (ocoQtyByPrice.ContainsKey(price) == true)
                                {
                                    bidQty_OCOOrder = ocoQtyByPrice[price];
                                }
                            }

                            if (this.dict_oco_sell.TryGetValue(key, out ocoQtyByPrice) == true)
                            {
                                if (ocoQtyByPrice.ContainsKey(price) == true)
                                {
                                    askQty_OCOOrder = ocoQtyByPrice[price];
                                }
                            }
                        }

                        int bidQty = 0;
                        int askQty = 0;

                        // Example for a non-spread row: stop 2, limit 3 and OCO 1 on the bid side
                        // give bidQty 6. For a spread row with 2 executed and 1 waiting, bidQty is
                        // 3.
                        if (IsSpread)
                        {
                            bidQty = bidQty_Exec + bidQty_Wait;
                            askQty = askQty_Exec + askQty_Wait;
                        }
                        else
                        {
                            bidQty = bidQty_StopOrder + bidQty_LimitOrder + bidQty_OCOOrder;
                            askQty = askQty_StopOrder + askQty_LimitOrder + askQty_OCOOrder;
                        }

                        string bid_display = "";
                        string ask_display = "";
                        // Spread cells show "executed(waiting)", and the bracket is dropped when
                        // nothing is waiting. So 2 and 1 give "2(1)", and 2 and 0 give "2".
                        // Because bidQty also counts waiting copies, a row with 0 executed and 3
                        // waiting still shows "0(3)".
                        if (IsSpread)
                        {
                            bid_display = bidQty_Exec.ToString();
                            if (bidQty_Wait > 0)
                            {
                                bid_display = bid_display + "(" + bidQty_Wait.ToString() + ")";
                            }
                            ask_display = askQty_Exec.ToString();
                            if (askQty_Wait > 0)
                            {
                                ask_display = ask_display + "(" + askQty_Wait.ToString() + ")";
                            }
                        }

                        // The report columns take a star share of the width only when that side
                        // has quantity. Otherwise they collapse to zero width.
                        if (bidQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }
                        if (askQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }

                        // A side with quantity gets the hand cursor and colour code 3 for bid or 1
                        // for ask. Color_OrderBack is shared by both sides, and the ask block runs
                        // second, so a row with orders on both sides ends up with 1.
                        if (bidQty > 0)
                        {
                            if (IsSpread)
                            {
                                QuoteDataGridItemsSource[i].Buy = bid_display;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Buy = bidQty.ToString();
                            }
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = 3;
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 3;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Buy = "";
                        }

                        if (askQty > 0)
                        {
                            if (IsSpread)
                            {
                                QuoteDataGridItemsSource[i].Sell = ask_display;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Sell = askQty.ToString();
                            }
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = 1;
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 1;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Sell = "";
                        }

                        //OCO
                        if (bidQty_OCOOrder > 0)
                        {
                            // OCO highlighting, colour code 79, depends only on the OCO count for
                            // that side, whatever the total quantity is.
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 79;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        }
                        if (askQty_OCOOrder > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 79;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        }

                        // Empty sides fall back to the arrow cursor. When priceLong exactly equals
                        // tradingPrice they get colour code 43, otherwise 42. If both sides have
                        // quantity, none of these branches runs and the colours from the blocks
                        // above remain.
                        if (bidQty == 0 && askQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = 43;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }
                        else if (bidQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                            }
                        }
                        else if (askQty == 0)
                        {
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }                       
                    }
                }
                else
                {
                    // Banded pass. Each row collects every order price p in a band set by its
                    // neighbours. Bid uses price_tick <= p < previous row price. Ask uses next row
                    // price < p <= price_tick. With rows 100, 98, 96, the row 98 collects bids at
                    // 98 and 99 and asks at 97 and 98. The bands only contain prices when earlier
                    // rows hold higher prices.
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        QuoteDataGridItemsSource[i].Buy = "X";
                        QuoteDataGridItemsSource[i].Sell = "X";
                        QuoteDataGridItemsSource[i].BuyMatch = "";
                        QuoteDataGridItemsSource[i].BuyWork = "";
                        QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        QuoteDataGridItemsSource[i].BuyWork2 = "";
                        QuoteDataGridItemsSource[i].Color_Report = 0;
                        QuoteDataGridItemsSource[i].Color_Report2 = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        QuoteDataViewModel vm = QuoteDataGridItemsSource[i];

                        QuoteDataViewModel preVM = null;
                        if (i > 0)
                        {
                            preVM = QuoteDataGridItemsSource[i - 1];
                        }
                        QuoteDataViewModel nextVM = null;
                        if (i < QuoteDataGridItemsSource.Count - 1)
                        {
                            nextVM = QuoteDataGridItemsSource[i + 1];
                        }

                        // The row's cells are blanked before they are filled, so a row whose bands
                        // hold nothing ends up empty rather than showing "X".
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        long priceLong = vm.PriceLong;

                        decimal price = vm.Price.ToDecimal();
                        decimal preInfPrice = price;
                        decimal nextInfPrice = price;
                        if (preVM != null)
                        {
                            preInfPrice = preVM.Price.ToDecimal();
                        }
                        if (nextVM != null)
                        {
                            nextInfPrice = nextVM.Price.ToDecimal();
                        }
                        // The top row has no upper neighbour, so its bid band is unbounded above.
                        // The bottom row's ask band reaches down to anything above zero. A price
                        // of zero or below is never picked up by the bottom row's ask band.
                        if (i == 0)
                        {
                            preInfPrice = decimal.MaxValue;
                        }
                        if (i == QuoteDataGridItemsSource.Count - 1)
                        {
                            nextInfPrice = 0;
                        }

                        // Triggered counts hold limit plus stop (or executed copies for spreads).
                        // OCO is counted separately and, unlike the one-row-per-price branch, is
                        // not added to the displayed number.
                        int bidQty_Triggered = 0;
                        int bidQty_OCOOrder = 0;
                        int bidQty_Wait = 0;

                        int askQty_Triggered = 0;
                        int askQty_OCOOrder = 0;
                        int askQty_Wait = 0;

                        int tick_size = 0;
                        // The band bounds use GetPriceByTick's result for this row's price with
                        // tick_size 0, not the raw price. The same call is repeated before the ask
                        // bands with the same arguments.
                        decimal price_tick = TCoreAPI.Util.GetPriceByTick(this.Symbol, price, tick_size);

                        //bid
                        if (IsSpread)
                        {
                            // ToList snapshots the price keys before iterating, so the loop does
                            // not walk the live key collection while summing.
                            foreach (decimal p in reportHelper.priceMapSpread.Keys.ToList())
                            {
                                if (price_tick <= p && p < preInfPrice)
                                {
                                    int qty_exec = reportHelper.GetBidExecCopies(p);
                                    int qty_wait = reportHelper.GetBidWaitCopies(p);
                                    bidQty_Triggered += qty_exec;
                                    bidQty_Wait += qty_wait;
                                    // The merge map records, under the row's price, each order
                                    // price that was folded into it. A price present in more than
                                    // one source, such as limit, stop and OCO, is added once per
                                    // source, so the lists can hold duplicates.
                                    if (dict_bid_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_bid_merge_price[price] = new List<decimal>();
                                    }
                                    dict_bid_merge_price[price].Add(p);
                                }
                            }
                        }
                        else
                        {
                            // Non-spread bid bands add limit quantities from priceMap and stop
                            // quantities from stopPriceMap into the same triggered total.
                            foreach (decimal p in reportHelper.priceMap.Keys.ToList())
                            {
                                if (price_tick <= p && p < preInfPrice)
                                {
                                    int bidQty = reportHelper.GetBidQtyL(p);
                                    bidQty_Triggered += bidQty;
                                    if (dict_bid_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_bid_merge_price[price] = new List<decimal>();
                                    }
                                    dict_bid_merge_price[price].Add(p);
                                }
                            }
                            foreach (decimal p in reportHelper.stopPriceMap.Keys.ToList())
                            {
                                if (price_tick <= p && p < preInfPrice)
                                {
                                    int bidQty = reportHelper.GetBidQtyS(p);
                                    bidQty_Triggered += bidQty;
                                    if (dict_bid_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_bid_merge_price[price] = new List<decimal>();
                                    }
                                    dict_bid_merge_price[price].Add(p);
                                }
                            }
                        }

                        // ocoQtyByPrice is reused for the sell lookup below. OCO prices inside the
                        // band only raise bidQty_OCOOrder and extend the merge list.
                        Dictionary<decimal, int> ocoQtyByPrice = null;
                        if (this.dict_oco_buy.TryGetValue(key, out ocoQtyByPrice) == true)
                        {
                            foreach (decimal p in ocoQtyByPrice.Keys.ToList())
                            {
                                if (price_tick <= p && p < preInfPrice)
                                {
                                    int bidQty = ocoQtyByPrice[p];
                                    bidQty_OCOOrder += bidQty;
                                    if (dict_bid_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_bid_merge_price[price] = new List<decimal>();
                                    }
                                    dict_bid_merge_price[price].Add(p);
                                }
                            }
                        }

                        //ask
                        tick_size = 0;
                        price_tick = TCoreAPI.Util.GetPriceByTick(this.Symbol, price, tick_size);

                        if (IsSpread)
                        {
                            foreach (decimal p in reportHelper.priceMapSpread.Keys.ToList())
                            {
                                // Ask bands are closed at price_tick and open at the next row's
                                // price, the mirror of the bid band. Each order price therefore
                                // lands in exactly one row per side.
                                if (price_tick >= p && p > nextInfPrice)
                                {
                                    int qty_exec = reportHelper.GetAskExecCopies(p);
                                    int qty_wait = reportHelper.GetAskWaitCopies(p);
                                    askQty_Triggered += qty_exec;
                                    askQty_Wait += qty_wait;
                                    if (dict_ask_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    }
                                    dict_ask_merge_price[price].Add(p);
                                }
                            }
                        }
                        else
                        {
                            foreach (decimal p in reportHelper.priceMap.Keys.ToList())
                            {
                                if (price_tick >= p && p > nextInfPrice)
                                {
                                    int askQty = reportHelper.GetAskQtyL(p);
                                    askQty_Triggered += askQty;
                                    if (dict_ask_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    }
                                    dict_ask_merge_price[price].Add(p);
                                }
                            }
                            foreach (decimal p in reportHelper.stopPriceMap.Keys.ToList())
                            {
                                if (price_tick >= p && p > nextInfPrice)
                                {
                                    int askQty = reportHelper.GetAskQtyS(p);
                                    askQty_Triggered += askQty;
                                    if (dict_ask_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    }
                                    dict_ask_merge_price[price].Add(p);
                                }
                            }
                        }

                        // Sell-side OCO prices in the ask band only affect the OCO colour and the
                        // merge list, not the displayed ask count.
                        if (this.dict_oco_sell.TryGetValue(key, out ocoQtyByPrice) == true)
                        {
                            foreach (decimal p in ocoQtyByPrice.Keys.ToList())
                            {
                                if (price_tick >= p && p > nextInfPrice)
                                {
                                    int askQty = ocoQtyByPrice[p];
                                    askQty_OCOOrder += askQty;
                                    if (dict_ask_merge_price.ContainsKey(price) == false)
                                    {
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    }
                                    dict_ask_merge_price[price].Add(p);
                                }
                            }
                        }

                        // Widths here depend only on the triggered totals, so a band holding only
                        // OCO or only waiting spread copies keeps its report column collapsed.
                        if (bidQty_Triggered > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }
                        if (askQty_Triggered > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }

                        // For spreads the waiting count is appended in brackets only when the
                        // executed count is above zero. For example, 4 executed and 2 waiting show
                        // "4(2)", while 0 executed and 2 waiting leave the cell empty.
                        if (bidQty_Triggered > 0)
                        {
                            if (IsSpread)
                            {
                                QuoteDataGridItemsSource[i].Buy = bidQty_Triggered.ToString();
                                if (bidQty_Wait > 0)
                                {
                                    QuoteDataGridItemsSource[i].Buy += "(" + bidQty_Wait.ToString() + ")";
                                }
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Buy = bidQty_Triggered.ToString();
                            }
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = 3;
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = 3;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Buy = "";
                        }

                        if (askQty_Triggered > 0)
                        {
                            if (IsSpread)
                            {
                                QuoteDataGridItemsSource[i].Sell = askQty_Triggered.ToString();
                                if (askQty_Wait > 0)
                                {
                                    QuoteDataGridItemsSource[i].Sell += "(" + askQty_Wait.ToString() + ")";
                                }
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Sell = askQty_Triggered.ToString();
                            }
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = 1;
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = 1;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Sell = "";
                        }

                        //OCO
                        if (bidQty_OCOOrder > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 79;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        }
                        if (askQty_OCOOrder > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 79;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        }

                        // Same cursor and colour fallback as the one-row-per-price branch, decided
                        // on the triggered totals.
                        if (bidQty_Triggered == 0 && askQty_Triggered == 0)
                        {                            
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = 43;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }
                        else if (bidQty_Triggered == 0)
                        {                            
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                            }
                        }
                        else if (askQty_Triggered == 0)
                        {                            
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (priceLong == this.tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception stops the loop, so rows before the failing one keep their new
                // values and the rest keep their old ones. The exception is only logged.
                commonLogs.Error(this, exception);
            }
        }

        /// <summary>
        /// Accepts execution reports whose symbol matches either the widget symbol or its
        /// ConvertFromHOT form. Each is added to reportHelper under lockObj, and the next
        /// UpdateBidAskGrid reads the result. Reports for other symbols are dropped.
        /// </summary>
        private void HandlerReport(ExecutionReport executionReport)
        {
            string ExchangeRawSymbol = ConvertFromHOT(this.Symbol);
            if (executionReport.Symbol == Symbol || executionReport.Symbol == ExchangeRawSymbol)
            {
                lock (lockObj)
                {
                    reportHelper.Add(executionReport);
                }                
            }
        }

        /// <summary>
        /// Spread reports are matched only against SpreadSymbol and go into the same reportHelper
        /// under the same lock.
        /// </summary>
        private void HandlerReport(SpreadReport spreadReport)
        {
            if (spreadReport.Symbol == SpreadSymbol)
            {
                lock (lockObj)
                {
                    reportHelper.Add(spreadReport);
                }                
            }
        }

        /// <summary>
        /// Starts a position query whose answers arrive through the position callbacks below. For
        /// spreads nothing is sent when SpreadSymbol is empty. For other symbols nothing is sent
        /// unless symbolInfo and m_tradingAccount are both set.
        /// </summary>
        private void QueryPosition()
        {
            try
            {
                if (IsSpread)
                {
                    if (string.IsNullOrEmpty(SpreadSymbol) == false)
                    {
                        TradeAPI.QuerySpreadPosition(new HashSet<string>() { SpreadSymbol }, m_txid);
                    } 
                }
                else
                {                    
                    if (symbolInfo != null && m_tradingAccount != null)
                    {
                        // The position quantity and the close, lock, flat and reverse actions are
                        // cleared before the query is sent. They stay cleared if the query throws,
                        // because the catch only logs.
                        viewModel.NumberSetterControlViewModel.PositionQty = 0;
                        viewModel.EnableCloseNet = false;
                        viewModel.EnableLockNet = false;
                        viewModel.EnableFlat = false;
                        
                        viewModel.EnableReverse = false;

                        // The exchange is the third dot-separated part of Symbol, so "A.B.C" gives
                        // "C". A symbol with fewer than three parts throws here, and the exception
                        // is caught and logged.
                        string Exchange = Symbol.Split('.')[2];

                        // A group account queries its group position with an empty txid. Each
                        // sub-account is queried with m_txid. TradeAPI_OnPosition only lets
                        // through positions of m_tradingAccount to HandlerPosition, so sub-account
                        // answers there only refresh their accountDatas entry.
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {
                            //群組帳號
                            TradeAPI.QueryGrpAcctPosition(Exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string>() { Symbol }, string.Empty);
                            foreach (SubAccount sub in m_tradingAccount.SubAccounts)
                            {
                                TradeAPI.QueryPosition(Exchange, sub.BrokerId, sub.AccountId, new HashSet<string>() { Symbol }, m_txid);
                            }
                        }
                        else
                        {
                            //一般帳號
                            TradeAPI.QueryPosition(Exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string>() { Symbol }, m_txid);
                        }                        
                    }
                }
                
            }
            catch (Exception exception)
            {
                commonLogs.Error(this, exception);
            }
        }

        /// <summary>
        /// Clears the selected account's position fields when a group position for this symbol is
        /// removed. Callbacks are ignored before the view is ready or for another account. A null
        /// Symbols list clears nothing, unlike TradeAPI_OnPositionRemove.
        /// </summary>
        private void TradeAPI_OnGrpAcctPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            commonLogs.Debug(this, "[TradeAPI_OnGrpAcctPositionRemove]");
            if (this.isNotReady == true) return;

            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }

            //EXM.TWF.TM0000
            //123.TM0000
            if (Symbols != null)
            {
                foreach (string symbol in Symbols)
                {
                    // A removal may name the symbol in either its widget form or its
                    // ConvertFromHOT form, and both are checked.
                    string ExchangeRawSymbol = ConvertFromHOT(this.Symbol);
                    if (this.Symbol == symbol ||
                        ExchangeRawSymbol == symbol)
                    {
                        commonLogs.Debug(this, "[TradeAPI_OnGrpAcctPositionRemove] ShortQty=0 LongQty=0");
                        //這筆有被洗掉
                        this.SelectedAccount.ShortAvgPrice = long.MinValue;
                        this.SelectedAccount.LongAvgPrice = long.MinValue;
                        this.SelectedAccount.OpenPrice = long.MinValue;
                        this.SelectedAccount.ShortQty = 0;
                        this.SelectedAccount.LongQty = 0;
                        this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.FloatProfitByTrade = long.MinValue;

                        this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.FloatProfitByDate = long.MinValue;

                        this.SelectedAccount.TodayProfit = long.MinValue;
                        this.SelectedAccount.TodayBuyQty = 0;
                        this.SelectedAccount.TodaySellQty = 0;

                        this.SelectedAccount.SumQty = 0;
                        this.SelectedAccount.SumAvgPrice = long.MinValue;

                        this.SelectedAccount.ShortAvgPriceString = "";
                        this.SelectedAccount.LongAvgPriceString = "";
                        this.SelectedAccount.OpenPriceString = "";
                    }
                }
            }
        }

        /// <summary>
        /// Per-account position removal. A null or empty Symbols list clears the selected account's
        /// position outright. Otherwise the first symbol matching this widget clears it and the
        /// method returns.
        /// </summary>
        private void TradeAPI_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            if (this.isNotReady == true) return;

            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }

            //EXM.TWF.TM0000
            //123.TM0000
            if (Symbols == null || Symbols.Count == 0)
            {
                // With no symbols listed, the removal is applied even though it names no symbol.
                // The same reset values are used as in the symbol-matched branch below.
                commonLogs.Debug(this, "[TradeAPI_OnPositionRemove] 1 ShortQty=0 LongQty=0");
                //這筆有被洗掉
                this.SelectedAccount.ShortAvgPrice = long.MinValue;
                this.SelectedAccount.LongAvgPrice = long.MinValue;
                this.SelectedAccount.OpenPrice = long.MinValue;
                this.SelectedAccount.ShortQty = 0;
                this.SelectedAccount.LongQty = 0;
                this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                this.SelectedAccount.FloatProfitByTrade = long.MinValue;

                this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                this.SelectedAccount.FloatProfitByDate = long.MinValue;

                this.SelectedAccount.TodayProfit = long.MinValue;

                this.SelectedAccount.TodayBuyQty = 0;
                this.SelectedAccount.TodaySellQty = 0;

                this.SelectedAccount.SumQty = 0;
                this.SelectedAccount.SumAvgPrice = long.MinValue;

                this.SelectedAccount.ShortAvgPriceString = "";
                this.SelectedAccount.LongAvgPriceString = "";
                this.SelectedAccount.OpenPriceString = "";
            }
            else
            {
                foreach (string symbol in Symbols)
                {
                    string ExchangeRawSymbol = ConvertFromHOT(this.Symbol);
                    if (this.Symbol == symbol ||
                        ExchangeRawSymbol == symbol)
                    {
                        // The return after the first match ends the scan, so later entries in
                        // Symbols are never examined.
                        commonLogs.Debug(this, "[TradeAPI_OnPositionRemove] 2 ShortQty=0 LongQty=0");
                        //這筆有被洗掉
                        this.SelectedAccount.ShortAvgPrice = long.MinValue;
                        this.SelectedAccount.LongAvgPrice = long.MinValue;
                        this.SelectedAccount.OpenPrice = long.MinValue;
                        this.SelectedAccount.ShortQty = 0;
                        this.SelectedAccount.LongQty = 0;
                        this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.FloatProfitByTrade = long.MinValue;

                        this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.FloatProfitByDate = long.MinValue;

                        this.SelectedAccount.TodayProfit = long.MinValue;
                        this.SelectedAccount.TodayBuyQty = 0;
                        this.SelectedAccount.TodaySellQty = 0;

                        this.SelectedAccount.SumQty = 0;
                        this.SelectedAccount.SumAvgPrice = long.MinValue;

                        this.SelectedAccount.ShortAvgPriceString = "";
                        this.SelectedAccount.LongAvgPriceString = "";
                        this.SelectedAccount.OpenPriceString = "";
                        return;
                    }
                }
            }              
        }

        /// <summary>
        /// A txid that is non-empty and differs from m_txid means another query's answer, and it is
        /// dropped. Pushed updates with an empty txid pass through.
        /// </summary>
        private void TradeAPI_OnPosition(Position position, string txid, bool isLast)
        {
            if (string.IsNullOrEmpty(txid) == false)
            {
                if (txid != m_txid)
                {
                    return;
                }
            }            

            if (IsSpread)
            {
                // For spreads the key is "Symbol,BrokerID-AccountID", for example "S,B-A". It is
                // compared by prefix against list_spread_symbol_acc, and at most one recalculation
                // is queued per position. This path does not check isNotReady.
                string key = position.Symbol + "," + position.BrokerID + "-" + position.AccountID;
                foreach (string accCombo in this.list_spread_symbol_acc)
                {
                    if (accCombo.StartsWith(key))
                    {
                        AddCalcSpreadPositionQtyQueue();
                        break;
                    }
                }
            }
            else
            {
                if (this.isNotReady == true) return;

                string ExchangeRawSymbol = ConvertFromHOT(this.Symbol);
                // Positions for other symbols are dropped. The debug line is written only for
                // symbols containing ".HOT", to trace the conversion through ConvertFromHOT.
                if (position.Symbol != this.Symbol && position.Symbol != ExchangeRawSymbol)
                {
                    if (this.Symbol.Contains(".HOT") == true)
                    {
                        commonLogs.Debug(this, "[TradeAPI_OnPosition] position.Symbol=" + position.Symbol + " Symbol=" + Symbol + " real_symbol="+ ExchangeRawSymbol + " ---> return");
                    }                    
                    return;
                }

                // Any account in accountDatas can be updated, not just the trading one. NetPos is
                // long minus short holdings and NetQty is today's buys minus sells. For example, 5
                // long and 2 short give NetPos 3.
                foreach (AccountData account in accountDatas)
                {
                    if (account.BrokerID == position.BrokerID && account.Account == position.AccountID)
                    {
                        account.NetPos = position.SumLongQty - position.SumShortQty;
                        account.NetQty = position.TodayBuyQty - position.TodaySellQty;
                        break;
                    }
                }

                // Only the trading account's position reaches HandlerPosition. Positions for other
                // accounts stop after the accountDatas update above.
                if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
                {
                    return;
                }

                // The log is written only when the long or short quantity differs from what
                // SelectedAccount already holds. HandlerPosition runs either way.
                if (this.SelectedAccount.LongQty != position.SumLongQty ||
                    this.SelectedAccount.ShortQty != position.SumShortQty)
                {
                    commonLogs.Debug(this, "[TradeAPI_OnPosition] Symbol=" + position.Symbol + " SumLongQty=" + position.SumLongQty.ToString() + " SumShortQty=" + position.SumShortQty.ToString());
                }

                HandlerPosition(position);
            }
        }

        /// <summary>
        /// Group positions carry no txid check, which matches the empty txid sent with the group
        /// query. They are filtered by readiness, trading account and symbol before
        /// HandlerPosition.
        /// </summary>
        private void TradeAPI_OnGrpAcctPosition(Position position, string txid, bool isLast)
        {
            if (this.isNotReady == true) return;

            if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }

            string ExchangeRawSymbol = ConvertFromHOT(this.Symbol);
            if (position.Symbol != this.Symbol && position.Symbol != ExchangeRawSymbol )
            {
                return;
            }

            HandlerPosition(position);
        }

        #endregion        
    }
}
