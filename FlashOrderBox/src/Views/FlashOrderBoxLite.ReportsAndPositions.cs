/*
 * Keeps the order ladder and the position display in step with execution reports and position
 * callbacks for the selected account and symbol. ReLoadReport builds a broker,account,symbol key.
 * When that key changes, it clears reportHelper and the shown quantities and starts a new
 * execution report query. Incoming reports, whether one at a time or in batches, are filtered by
 * account set and by symbol (plain or HOT-converted), then added to reportHelper through
 * HandlerReport under lockObj. UpdateBidAskGrid then rebuilds every ladder row from reportHelper
 * and the OCO dictionaries, and UpdateCancelButton refreshes the cancel captions from reportHelper
 * totals. QueryPosition resets the position fields and sends queries tagged with m_txid; the
 * position callbacks filter by txid, symbol and account before calling HandlerPosition, and the
 * remove callbacks reset SelectedAccount to zero quantities and the long.MinValue marker.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    using Puzzle.Predefine.Domains.Services.Order;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using FlashOrderBox.Settings;
    using Prism.Ioc;
    using Predefine.Utilities;
#nullable enable

    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// When isNotReady is true the grid and buttons are still redrawn before the query checks.
        /// A query runs only when the broker, account or symbol differs from the last query.
        /// </summary>
        private void ReLoadReport()
        {
            // Unlike the report callbacks, this branch does not return, so execution always goes
            // on to the parameter check below even while the widget is not ready.
            if (isNotReady == true)
            {
                UpdateBidAskGrid();
                UpdateCancelButton();
            }

            // SelectedAccount is read here without a null check, so it must be set before this
            // method runs. Example: broker B1, account 123 and symbol S give "B1,123,S". Changing
            // any one of the three gives a different string and so a fresh query, while repeated
            // calls with the same selection do nothing past this point.
            string param = $"{SelectedAccount.BrokerID},{SelectedAccount.Account},{Symbol}";
            if (m_query_param != param)
            {
                // The key is stored before the query starts, so a second call with the same
                // selection while results are still arriving does not start another query or clear
                // what has already come in.
                m_query_param = param;
                // Stale orders from the previous account or symbol must be cleared before the new
                // query results arrive.
                reportHelper.Clear();
                // Runs between reportHelper.Clear and the query, so the new query starts from an
                // empty report set and an empty quantity display.
                ClearBidAskQty();
                this.QueryExecutionReport();
            }
        }

        /// <summary>
        /// Handles a batch of active reports. Reports with no leaves are skipped.
        /// </summary>
        private void Temp_QueryActiveReports(HashSet<ExecutionReport> hashSet)
        {
            // The ready and account checks apply to the whole batch, before any report is looked
            // at; on either early return the grid and buttons are not redrawn.
            if (isNotReady == true)
                return;

            if (m_tradingAccount == null)
                return;

            // Each report passes three filters in order: remaining leaves, account membership,
            // then symbol. Only reports that pass all three reach HandlerReport.
            foreach (var report in hashSet)
            {
                if (report.LeavesQty > 0)
                {
                    // The debug line is written for every report with leaves, before the account
                    // and symbol filters, so reports that are skipped later still appear in the
                    // log.
                    commonLogs.Debug(this, "[Temp_QueryActiveReports] BrokerID=" + report.BrokerID + " Account=" + report.Account + " Symbol=" + report.Symbol + " ReportID=" + report.ReportID + " OrderID=" + report.OrderID + " OrderQty=" + report.OrderQty.ToString() + " LeavesQty=" + report.LeavesQty.ToString() + " ExecType=" + report.ExecType.ToString());
                    // The allowed set holds "broker-account" strings and is rebuilt for each
                    // report with leaves. For a Many group it lists only the sub-accounts, so a
                    // report carrying the group's own ids does not match. Example: sub-accounts
                    // (B1,A) and (B1,C) give {"B1-A","B1-C"}.
                    List<string> spInfos = new List<string>();
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Many)
                    {
                        foreach (var gpAcc in m_tradingAccount.SubAccounts)
                        {
                            spInfos.Add(gpAcc.BrokerId + "-" + gpAcc.AccountId);
                        }
                    }
                    else
                    {
                        // A single account yields a one-entry set built from its own broker and
                        // account ids.
                        spInfos.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
                    }

                    // A report from an account outside the selected set is skipped; the rest of
                    // the batch is still handled.
                    if (spInfos.Contains(report.BrokerID + "-" + report.Account) == false)
                        continue;

                    // A report matches when its symbol is either the widget symbol or its
                    // HOT-converted form.
                    string symbol_hot = ConvertFromHOT(Symbol);
                    // HandlerReport repeats this same symbol test before adding, so a report is
                    // only added when it passes both checks.
                    if (report.Symbol == Symbol || report.Symbol == symbol_hot)
                    {
                        HandlerReport(report);
                    }
                }
            }
            // The redraw runs once after the whole batch, even when no report was accepted, so an
            // empty or fully filtered batch still refreshes the grid and the cancel buttons.
            UpdateBidAskGrid();
            UpdateCancelButton();
        }
        /// <summary>
        /// Handles query results one at a time. The grid and buttons are redrawn only for reports
        /// with remaining leaves.
        /// </summary>
        private void TradeAPI_OnQueryExecutionReport(ExecutionReport report, string txId, bool isLast)
        {
            // Each query result is checked on its own; while not ready, the result is dropped and
            // nothing is redrawn.
            if (isNotReady == true)
                return;

            if (m_tradingAccount == null)
                return;

            // Same "broker-account" set as in Temp_QueryActiveReports, rebuilt on every callback.
            // For a Many group only sub-account ids are allowed, so a report carrying the group's
            // own ids is dropped.
            List<string> spInfos = new List<string>();
            if (m_tradingAccount.AccountGroupType == AccountGroupType.Many)
            {
                foreach (var gpAcc in m_tradingAccount.SubAccounts)
                {
                    spInfos.Add(gpAcc.BrokerId + "-" + gpAcc.AccountId);
                }
            }
            else
            {
                spInfos.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
            }

            if (spInfos.Contains(report.BrokerID + "-" + report.Account) == false)
                return;

            string symbol_hot = ConvertFromHOT(Symbol);
            // The symbol is checked here before the leaves test, and HandlerReport checks it again
            // before adding.
            if (report.Symbol != Symbol && report.Symbol != symbol_hot)
                return;

            // A report whose LeavesQty is 0 or less is dropped without touching reportHelper, the
            // grid, the buttons or tempReportList.
            if (report.LeavesQty > 0)
            {
                HandlerReport(report);
                UpdateBidAskGrid();
                UpdateCancelButton();
                // tempReportList is emptied only on this path, after the report has been added and
                // the display redrawn.
                tempReportList.Clear(); //清空暫存回報
            }
        }

        /// <summary>
        /// Cancel button captions carry the open quantity for each side and in total. A button is
        /// enabled only when that quantity is above 0.
        /// </summary>
        private void UpdateCancelButton()
        {
            try
            {
                // With no reports held, all three buttons are disabled and shown with their bare
                // captions, and the quantity refresh below is skipped.
                if (reportHelper.Count == 0)
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = $"{I4Framework.Func.GetResource("FastOrderBox.k004")}";
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = $"{I4Framework.Func.GetResource("FastOrderBox.k001")}";
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = $"{I4Framework.Func.GetResource("FastOrderBox.k002")}";
                    return;
                }
                // UpdateQty must run first, because BidQty and AskQty keep their previous values
                // until it does.
                reportHelper.UpdateQty();
                // Example: 3 open on the bid side and 2 on the ask side give captions ending in 3
                // for cancel-buy, 2 for cancel-sell and 5 for cancel-all, with all three buttons
                // enabled.
                int bidQty = reportHelper.BidQty;
                int askQty = reportHelper.AskQty;

                // The ask quantity drives the cancel-sell button and the bid quantity drives
                // cancel-buy; a side at 0 goes back to its bare caption and is disabled.
                if (askQty > 0)
                {
                    viewModel.CancelSellEnable = true;
                    viewModel.CancelSellText = $"{I4Framework.Func.GetResource("FastOrderBox.k004")} {askQty}";
                }
                else
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = $"{I4Framework.Func.GetResource("FastOrderBox.k004")}";
                }

                if (bidQty > 0)
                {
                    viewModel.CancelBuyEnable = true;
                    viewModel.CancelBuyText = $"{I4Framework.Func.GetResource("FastOrderBox.k001")} {bidQty}";
                }
                else
                {
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = $"{I4Framework.Func.GetResource("FastOrderBox.k001")}";
                }

                // Cancel-all is enabled when either side has quantity, and its caption shows the
                // sum of both sides.
                if (bidQty > 0 || askQty > 0)
                {
                    viewModel.CancelAllEnable = true;
                    viewModel.CancelAllText = $"{I4Framework.Func.GetResource("FastOrderBox.k002")} {(bidQty + askQty)}";
                }
                else
                {
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = $"{I4Framework.Func.GetResource("FastOrderBox.k002")}";
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves some captions from this call and others from
                // the previous one; the exception is not rethrown.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds every ladder row from reportHelper. Rows are reset first, so a price whose
        /// orders are gone goes back to the default look. Any exception is logged and the grid is
        /// left partly updated.
        /// </summary>
        private void UpdateBidAskGrid()
        {
            try
            {
                // With no rows there is nothing to redraw. The merge dictionaries keep their old
                // contents in that case, because they are cleared only after this check.
                if (this.QuoteDataGridItemsSource == null)
                {
                    return;
                }

                // Key into the OCO dictionaries. Its order is account, broker, symbol, unlike the
                // broker, account, symbol order of the query parameter.
                string autokey = "";
                if (SelectedAccount != null)
                {
                    autokey = SelectedAccount.Account + "," +
                        SelectedAccount.BrokerID + "," + Symbol;
                }

                // Cleared on every rebuild so they describe only the current rows. In the
                // exact-price path nothing is added to them, so they stay empty.
                dict_bid_merge_price.Clear();
                dict_ask_merge_price.Clear();

                // Exact-price path with no compression and one tick per row: each row shows only
                // the orders at its own price.
                if (compressLevel == 0 && nMergeTick == 1)
                {
                    // Every row is reset to the default look before its quantities are read, so no
                    // value from the previous rebuild survives on a row.
                    for (int i = 0; i < this.QuoteDataGridItemsSource.Count; ++i)
                    {
                        // The "X" is always replaced below by a quantity or an empty string.
                        this.QuoteDataGridItemsSource[i].Buy = "X";
                        this.QuoteDataGridItemsSource[i].Sell = "X";
                        this.QuoteDataGridItemsSource[i].BuyMatch = "";
                        this.QuoteDataGridItemsSource[i].BuyWork = "";
                        this.QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        this.QuoteDataGridItemsSource[i].BuyWork2 = "";
                        this.QuoteDataGridItemsSource[i].Color_Report = 0;
                        this.QuoteDataGridItemsSource[i].Color_Report2 = 0;
                        this.QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);

                        QuoteDataViewModel quote = this.QuoteDataGridItemsSource[i];

                        // The decimal price is used for the reportHelper and OCO lookups, while
                        // PriceLong is compared with tradingPrice to mark the traded row.
                        decimal price = quote.Price.ToDecimal();
                        long price_long = quote.PriceLong;
                        // The L and S quantities are read at the exact row price only, so in this
                        // path an order priced between two visible rows is not shown anywhere.
                        int bid_L_qty = reportHelper.GetBidQtyL(price);
                        int ask_L_qty = reportHelper.GetAskQtyL(price);
                        int bid_S_qty = reportHelper.GetBidQtyS(price);
                        int ask_S_qty = reportHelper.GetAskQtyS(price);

                        int oco_bidqty = 0;
                        int oco_askqty = 0;
                        Dictionary<decimal, int> dict;
                        // The OCO quantity is read only when the account key has an entry and that
                        // entry holds this exact row price; otherwise it stays 0.
                        if (dict_oco_buy.TryGetValue(autokey, out dict))
                        {
                            if (dict.ContainsKey(price))
                            {
                                oco_bidqty = dict[price];
                            }
                        }
                        if (dict_oco_sell.TryGetValue(autokey, out dict))
                        {
                            if (dict.ContainsKey(price))
                            {
                                oco_askqty = dict[price];
                            }
                        }

                        // In this path OCO quantity counts toward the shown Buy and Sell figures.
                        // The merged path below only tints the OCO cells.
                        int bidQty = bid_S_qty + bid_L_qty + oco_bidqty;
                        // Example: 2 L and 1 S bids plus 3 OCO bids at the row price give a Buy
                        // figure of 6 and a star-width buy column.
                        int askQty = ask_S_qty + ask_L_qty + oco_askqty;

                        // A side's report column gets a star width only when it has quantity;
                        // otherwise the column collapses to width 0.
                        if (bidQty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1d, GridUnitType.Star);
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }

                        if (askQty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1d, GridUnitType.Star);
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }

                        if (bidQty > 0)
                        {
                            // A side with quantity shows its number and a hand cursor.
                            this.QuoteDataGridItemsSource[i].Buy = bidQty.ToString();
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;

                            // Background color codes: 3 for bid orders, 1 for ask orders, 43 for
                            // the traded price, 42 as default, 79 for OCO. When both sides have
                            // orders, the ask color overwrites the shared background.
                            this.QuoteDataGridItemsSource[i].Color_OrderBack = 3;
                            this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 3;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Buy = "";
                        }
                        if (askQty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Sell = askQty.ToString();
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;

                            this.QuoteDataGridItemsSource[i].Color_OrderBack = 1;
                            this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 1;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Sell = "";
                        }

                        if (oco_bidqty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 79;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        }
                        if (oco_askqty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 79;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        }

                        // Only the sides without quantity are reset here; a side with orders keeps
                        // the color set above.
                        if (bidQty == 0 && askQty == 0)
                        {
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;

                            // A row with no orders on a side is tinted 43 when it is the last
                            // traded price, otherwise 42.
                            if (price_long == tradingPrice)
                            {
                                this.QuoteDataGridItemsSource[i].Color_OrderBack = 43;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                this.QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }
                        else if (bidQty == 0)
                        {
                            // Only the bid side is empty: the shared background keeps the ask
                            // color 1 set above, and only the bid background falls back to 43 or
                            // 42.
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            if (price_long == tradingPrice)
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                            else
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        }
                        else if (askQty == 0)
                        {
                            // Only the ask side is empty: the shared background keeps the bid
                            // color 3, and only the ask background falls back to 43 or 42.
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (price_long == tradingPrice)
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            else
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        }
                    }
                }
                else
                {
                    // Merged path. Each row takes in every order price in the gap down to its
                    // neighbor row, so orders priced between visible rows are still shown.
                    for (int i = 0; i < this.QuoteDataGridItemsSource.Count; ++i)
                    {
                        this.QuoteDataGridItemsSource[i].Buy = "X";
                        this.QuoteDataGridItemsSource[i].Sell = "X";
                        this.QuoteDataGridItemsSource[i].BuyMatch = "";
                        this.QuoteDataGridItemsSource[i].BuyWork = "";
                        this.QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        this.QuoteDataGridItemsSource[i].BuyWork2 = "";
                        this.QuoteDataGridItemsSource[i].Color_Report = 0;
                        this.QuoteDataGridItemsSource[i].Color_Report2 = 0;
                        this.QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);


                        // The bands below treat the row before as the higher price and the row
                        // after as the lower one, so the neighbors set the edges of this row's
                        // price band.
                        QuoteDataViewModel? item = this.QuoteDataGridItemsSource[i];

                        QuoteDataViewModel? item_pre = null;
                        if (i > 0)
                            item_pre = this.QuoteDataGridItemsSource[i - 1];

                        QuoteDataViewModel? item_next = null;
                        if (i < this.QuoteDataGridItemsSource.Count - 1)
                            item_next = this.QuoteDataGridItemsSource[i + 1];


                        // Buy and Sell are emptied here, so the "X" set above never remains on a
                        // row in this path.
                        this.QuoteDataGridItemsSource[i].Buy = "";
                        this.QuoteDataGridItemsSource[i].Sell = "";
                        this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);

                        long price_long = item.PriceLong;
                        decimal price = item.Price.ToDecimal();

                        // Both neighbor prices start as the row's own price and are then replaced
                        // by the real neighbor price or by the end-row bound below.
                        decimal pre_price = price;
                        decimal next_price = price;

                        if (item_pre != null)
                            pre_price = item_pre.Price.ToDecimal();
                        if (item_next != null)
                            next_price = item_next.Price.ToDecimal();

                        // The top row has no upper neighbor, so it uses decimal.MaxValue (all 96
                        // bits set) and collects every bid price at or above it. The bottom row
                        // uses 0 as its lower bound and collects every ask price above 0.
                        if (i == 0)
                        {
                            pre_price = new decimal(-1, -1, -1, false, 0);
                        }
                        if (i == this.QuoteDataGridItemsSource.Count - 1)
                        {
                            next_price = 0m;
                        }

                        // Six running totals per row start at 0: L and S for each side, and OCO
                        // for each side.
                        int bid_S_Qty = 0;
                        int ask_S_Qty = 0;
                        int bid_L_Qty = 0;
                        int ask_L_Qty = 0;
                        int oco_Bidqty = 0;
                        int oco_Askqty = 0;

                        // With a tick offset of 0 the target price is taken here to be the row
                        // price itself. Bids then cover [price, pre_price) and asks cover
                        // (next_price, price]. Example with rows 100, 95, 90: the row for 95
                        // collects bids from 95 up to but not including 100, and asks above 90 up
                        // to 95.
                        int merge_Tick_Count = 0;
                        decimal target_price = TCoreAPI.Util.GetPriceByTick(this.Symbol, price, merge_Tick_Count);

                        // ToList copies the keys before the loop, so the loop reads that copy
                        // rather than the live key collection of priceMap.
                        foreach (decimal key in reportHelper.priceMap.Keys.ToList())
                        {
                            if (target_price <= key && key < pre_price)
                            {
                                // The key is recorded in dict_bid_merge_price whatever quantity it
                                // returns, even 0, because recording does not depend on the
                                // amount.
                                int L_Qty = reportHelper.GetBidQtyL(key);
                                bid_L_Qty += L_Qty;
                                // Records which source prices were folded into each row, for use
                                // elsewhere. Both merge dictionaries are cleared at the start of
                                // every rebuild.
                                if (false == dict_bid_merge_price.ContainsKey(price))
                                    dict_bid_merge_price[price] = new List<decimal>();
                                dict_bid_merge_price[price].Add(key);
                            }
                        }
                        // The same bid band is applied to stopPriceMap. A price found in both maps
                        // is recorded twice in the row's merge list, once for each pass.
                        foreach (decimal key in reportHelper.stopPriceMap.Keys.ToList())
                        {
                            if (target_price <= key && key < pre_price)
                            {
                                int S_Qty = reportHelper.GetBidQtyS(key);
                                bid_S_Qty += S_Qty;
                                if (false == dict_bid_merge_price.ContainsKey(price))
                                    dict_bid_merge_price[price] = new List<decimal>();
                                dict_bid_merge_price[price].Add(key);
                            }
                        }
                        Dictionary<decimal, int> dict;
                        // OCO bids are summed over the same band, taken from the dictionary stored
                        // under the account key; with no entry for that key, the OCO bid total
                        // stays 0.
                        if (dict_oco_buy.TryGetValue(autokey, out dict))
                        {
                            foreach (decimal key in dict.Keys.ToList())
                            {
                                if (target_price <= key && key < pre_price)
                                {
                                    int OCO_Qty = dict[key];
                                    oco_Bidqty += OCO_Qty;
                                    if (false == dict_bid_merge_price.ContainsKey(price))
                                        dict_bid_merge_price[price] = new List<decimal>();
                                    dict_bid_merge_price[price].Add(key);
                                }
                            }
                        }

                        // Same target as the bid pass; the offset is reset separately for the ask
                        // pass.
                        merge_Tick_Count = 0;
                        target_price = TCoreAPI.Util.GetPriceByTick(this.Symbol, price, merge_Tick_Count);
                        // Asks use the opposite band, from the row price down to just above the
                        // next row's price. With rows 100, 95, 90, an ask at 97 lands on the 100
                        // row, while a bid at 97 lands on the 95 row. A price between two rows
                        // therefore moves up for asks and down for bids.
                        foreach (decimal key in reportHelper.priceMap.Keys.ToList())
                        {
                            if (target_price >= key && key > next_price)
                            {
                                int L_Qty = reportHelper.GetAskQtyL(key);
                                ask_L_Qty += L_Qty;
                                if (false == dict_ask_merge_price.ContainsKey(price))
                                    dict_ask_merge_price[price] = new List<decimal>();
                                dict_ask_merge_price[price].Add(key);
                            }
                        }
                        foreach (decimal key in reportHelper.stopPriceMap.Keys.ToList())
                        {
                            if (target_price >= key && key > next_price)
                            {
                                int S_Qty = reportHelper.GetAskQtyS(key);
                                ask_S_Qty += S_Qty;
                                if (false == dict_ask_merge_price.ContainsKey(price))
                                    dict_ask_merge_price[price] = new List<decimal>();
                                dict_ask_merge_price[price].Add(key);
                            }
                        }
                        // OCO asks are summed over the same ask band from the dictionary stored
                        // under the account key.
                        if (dict_oco_sell.TryGetValue(autokey, out dict))
                        {
                            foreach (decimal key in dict.Keys.ToList())
                            {
                                if (target_price >= key && key > next_price)
                                {
                                    int OCO_Qty = dict[key];
                                    oco_Askqty += OCO_Qty;
                                    if (false == dict_ask_merge_price.ContainsKey(price))
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    dict_ask_merge_price[price].Add(key);
                                }
                            }
                        }

                        // In this path column width and shown quantity leave out OCO quantity,
                        // which only drives the OCO tint.
                        if (bid_S_Qty + bid_L_Qty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1d, GridUnitType.Star);
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }

                        if (ask_S_Qty + ask_L_Qty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1d, GridUnitType.Star);
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }

                        // Example with rows 100, 95, 90: an L bid of 2 at 96 and an S bid of 1 at
                        // 97 both fall in the 95 row's bid band, so that row shows 3.
                        int bidQty = bid_S_Qty + bid_L_Qty;
                        int askQty = ask_S_Qty + ask_L_Qty;

                        if (bidQty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Buy = bidQty.ToString();
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;

                            this.QuoteDataGridItemsSource[i].Color_OrderBack = 3;
                            this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 3;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Buy = "";
                        }
                        if (askQty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Sell = askQty.ToString();
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;

                            this.QuoteDataGridItemsSource[i].Color_OrderBack = 1;
                            this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 1;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Sell = "";
                        }

                        // The OCO tint uses the OCO totals even though they are left out of the
                        // figure shown and the column width.
                        if (oco_Bidqty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 79;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        }
                        if (oco_Askqty > 0)
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 79;
                        }
                        else
                        {
                            this.QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        }

                        // From here on the cursor and color rules are the same as in the
                        // exact-price path.
                        if (bidQty == 0 && askQty == 0)
                        {
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;

                            if (price_long == tradingPrice)
                            {
                                this.QuoteDataGridItemsSource[i].Color_OrderBack = 43;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            }
                            else
                            {
                                this.QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                            }
                        }
                        else if (bidQty == 0)
                        {
                            this.QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            if (price_long == tradingPrice)
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 43;
                            else
                                this.QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        }
                        else if (askQty == 0)
                        {
                            this.QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (price_long == tradingPrice)
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 43;
                            else
                                this.QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop at the current row. Earlier rows keep their new
                // values, later rows keep those from the previous rebuild, and the current row may
                // be half reset.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Adds under lockObj so that report callbacks and other users of the lock cannot change
        /// reportHelper at the same time.
        /// </summary>
        void HandlerReport(ExecutionReport executionReport)
        {
            // The symbol test is repeated here, so every caller gets the same plain-or-HOT match
            // before a report is added.
            string symbol_hot = ConvertFromHOT(Symbol);
            if (executionReport.Symbol == Symbol || executionReport.Symbol == symbol_hot)
            {
                lock (lockObj)
                {
                    // Only the Add is inside the lock; the symbol conversion and the check run
                    // outside it.
                    reportHelper.Add(executionReport);
                }

            }
        }

        /// <summary>
        /// Zeros the position display and disables the close, lock, flat and reverse actions before
        /// querying; replies arrive through the OnPosition callbacks. The exchange is taken from
        /// the third dot-separated part of the symbol, and a symbol with fewer parts throws, which
        /// is logged.
        /// </summary>
        private void QueryPosition()
        {
            try
            {
                // Without symbol info or an account, nothing is reset or queried, so the display
                // keeps its last values.
                if (symbolInfo != null && m_tradingAccount != null)
                {
                    // The fields are reset before the query is sent, so until replies arrive the
                    // display shows 0 and the actions stay off.
                    viewModel.NumberSetterControlViewModel.PositionQty = 0;
                    viewModel.EnableCloseNet = false;
                    viewModel.EnableLockNet = false;
                    viewModel.EnableFlat = false;
                    viewModel.EnableReverse = false;

                    // Example: a symbol of the form a.b.c.d gives c as the exchange. The split
                    // happens before any query is sent, so a failure here sends nothing but still
                    // leaves the reset fields in place.
                    string Exchange = this.Symbol.Split('.')[2];
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Many)
                    {
                        // A group account queries the group position, then each sub-account with
                        // m_txid so that the replies pass the txid filter in TradeAPI_OnPosition.
                        TradeAPI.QueryGrpAcctPosition(Exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string> { Symbol }, string.Empty);

                        foreach (var sAct in m_tradingAccount.SubAccounts)
                        {
                            // Each sub-account is queried separately with the one-symbol set and
                            // the same m_txid.
                            TradeAPI.QueryPosition(Exchange, sAct.BrokerId, sAct.AccountId, new HashSet<string> { Symbol }, m_txid);
                        }
                    }
                    else
                    {
                        // A single account sends one query tagged with m_txid, which
                        // TradeAPI_OnPosition then accepts.
                        TradeAPI.QueryPosition(Exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string> { Symbol }, m_txid);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Resets every SelectedAccount position figure when a listed symbol equals the widget
        /// symbol or its HOT form. The loop does not stop after a match, so a duplicate symbol in
        /// the list resets the figures again with the same values.
        /// </summary>
        private void TradeAPI_OnGrpAcctPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            commonLogs.Debug(this, "[TradeAPI_OnGrpAcctPositionRemove]");

            // The debug line above is written even while not ready; the account and symbol checks
            // are not reached.
            if (isNotReady == true)
                return;

            // Only the group account itself is accepted here. Removals reported for its
            // sub-accounts are ignored.
            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
                return;

            if (Symbols != null)
            {
                foreach (var item in Symbols)
                {
                    // The HOT conversion is recomputed for each listed symbol, though its result
                    // depends only on Symbol.
                    string symbol_hot = ConvertFromHOT(Symbol);
                    if (Symbol == item || symbol_hot == item)
                    {
                        commonLogs.Debug(this, "[TradeAPI_OnGrpAcctPositionRemove] ShortQty=0 LongQty=0");
                        // long.MinValue is used as the no-value marker for prices and profits,
                        // while quantities reset to 0.
                        SelectedAccount.ShortAvgPrice = (decimal)long.MinValue;
                        SelectedAccount.LongAvgPrice = (decimal)long.MinValue;
                        SelectedAccount.OpenPrice = (decimal)long.MinValue;
                        SelectedAccount.ShortQty = 0;
                        SelectedAccount.LongQty = 0;
                        SelectedAccount.LongFloatProfitByTrade = (decimal)long.MinValue;
                        SelectedAccount.ShortFloatProfitByTrade = (decimal)long.MinValue;
                        SelectedAccount.FloatProfitByTrade = (decimal)long.MinValue;
                        SelectedAccount.LongFloatProfitByDate = (decimal)long.MinValue;
                        SelectedAccount.ShortFloatProfitByDate = (decimal)long.MinValue;
                        SelectedAccount.FloatProfitByDate = (decimal)long.MinValue;
                        SelectedAccount.TodayProfit = (decimal)long.MinValue;
                        SelectedAccount.TodayBuyQty = 0;
                        SelectedAccount.TodaySellQty = 0;
                        SelectedAccount.SumQty = 0;
                        SelectedAccount.SumAvgPrice = (decimal)long.MinValue;

                        // The display strings are set to empty instead of being formatted from the
                        // marker value.
                        SelectedAccount.ShortAvgPriceString = "";
                        SelectedAccount.LongAvgPriceString = "";
                        SelectedAccount.OpenPriceString = "";
                    }
                }
            }
        }

        /// <summary>
        /// Resets SelectedAccount's position figures when the callback names the selected account,
        /// either for all symbols or when the widget symbol appears in the list. Neither a txid
        /// filter nor a group-account path applies here.
        /// </summary>
        private void TradeAPI_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            if (isNotReady == true)
                return;

            // For a group account this compares against the group's own ids, so removals reported
            // for its sub-accounts stop here.
            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
                return;

            // A null or empty symbol list is taken as removing every position on the account, so
            // the display is reset without a symbol check.
            if (Symbols == null || Symbols.Count == 0)
            {
                commonLogs.Debug(this, "[TradeAPI_OnPositionRemove] 1 ShortQty=0 LongQty=0");
                SelectedAccount.ShortAvgPrice = (decimal)long.MinValue;
                SelectedAccount.LongAvgPrice = (decimal)long.MinValue;
                SelectedAccount.OpenPrice = (decimal)long.MinValue;
                SelectedAccount.ShortQty = 0;
                SelectedAccount.LongQty = 0;
                SelectedAccount.LongFloatProfitByTrade = (decimal)long.MinValue;
                SelectedAccount.ShortFloatProfitByTrade = (decimal)long.MinValue;
                SelectedAccount.FloatProfitByTrade = (decimal)long.MinValue;
                SelectedAccount.LongFloatProfitByDate = (decimal)long.MinValue;
                SelectedAccount.ShortFloatProfitByDate = (decimal)long.MinValue;
                SelectedAccount.FloatProfitByDate = (decimal)long.MinValue;
                SelectedAccount.TodayProfit = (decimal)long.MinValue;
                SelectedAccount.TodayBuyQty = 0;
                SelectedAccount.TodaySellQty = 0;
                SelectedAccount.SumQty = 0;
                SelectedAccount.SumAvgPrice = (decimal)long.MinValue;

                SelectedAccount.ShortAvgPriceString = "";
                SelectedAccount.LongAvgPriceString = "";
                SelectedAccount.OpenPriceString = "";

                // Returning here skips the symbol loop below.
                return;
            }

            foreach (var item in Symbols)
            {
                string symbol_hot = ConvertFromHOT(Symbol);
                if (Symbol == item || symbol_hot == item)
                {
                    commonLogs.Debug(this, "[TradeAPI_OnPositionRemove] 2 ShortQty=0 LongQty=0");
                    SelectedAccount.ShortAvgPrice = (decimal)long.MinValue;
                    SelectedAccount.LongAvgPrice = (decimal)long.MinValue;
                    SelectedAccount.OpenPrice = (decimal)long.MinValue;
                    SelectedAccount.ShortQty = 0;
                    SelectedAccount.LongQty = 0;
                    SelectedAccount.LongFloatProfitByTrade = (decimal)long.MinValue;
                    SelectedAccount.ShortFloatProfitByTrade = (decimal)long.MinValue;
                    SelectedAccount.FloatProfitByTrade = (decimal)long.MinValue;
                    SelectedAccount.LongFloatProfitByDate = (decimal)long.MinValue;
                    SelectedAccount.ShortFloatProfitByDate = (decimal)long.MinValue;
                    SelectedAccount.FloatProfitByDate = (decimal)long.MinValue;
                    SelectedAccount.TodayProfit = (decimal)long.MinValue;
                    SelectedAccount.TodayBuyQty = 0;
                    SelectedAccount.TodaySellQty = 0;
                    SelectedAccount.SumQty = 0;
                    SelectedAccount.SumAvgPrice = (decimal)long.MinValue;

                    SelectedAccount.ShortAvgPriceString = "";
                    SelectedAccount.LongAvgPriceString = "";
                    SelectedAccount.OpenPriceString = "";
                    // Returns at the first match, so later symbols in the list are not looked at.
                    return;
                }
            }
        }

        /// <summary>
        /// Filters in order by txid, readiness and symbol, then updates the account-list net
        /// figures, then filters by selected account, logs any quantity change and passes the
        /// position to HandlerPosition.
        /// </summary>
        private void TradeAPI_OnPosition(Puzzle.Predefine.Domains.Services.Order.Position position, string txid, bool isLast)
        {
            // Replies that carry a different transaction ID are dropped. An empty txid, as with
            // pushed updates, always passes.
            if (!string.IsNullOrEmpty(txid) && txid != m_txid)
                return;

            if (isNotReady == true)
                return;

            string symbol_hot = ConvertFromHOT(Symbol);
            if (position.Symbol != Symbol && position.Symbol != symbol_hot)
            {
                // The mismatch is logged only for HOT symbols; other mismatches return silently.
                if (Symbol.Contains(".HOT"))
                {
                    commonLogs.Debug(this, "[TradeAPI_OnPosition] position.Symbol=" + position.Symbol + " Symbol=" + Symbol + " real_symbol=" + symbol_hot + " ---> return");
                }
                return;
            }

            // Net figures are updated for any listed account that matches, before the
            // selected-account filter below, so every row in the account list stays current.
            foreach (var ad in accountDatas)
            {
                if (ad.BrokerID == position.BrokerID && ad.Account == position.AccountID)
                {
                    // Example: SumLongQty 5 and SumShortQty 2 give NetPos 3; TodayBuyQty 4 and
                    // TodaySellQty 6 give NetQty -2.
                    ad.NetPos = position.SumLongQty - position.SumShortQty;
                    ad.NetQty = position.TodayBuyQty - position.TodaySellQty;
                    // Stops at the first matching row, so a later row with the same broker and
                    // account is left unchanged.
                    break;
                }
            }

            // Only the selected account's position reaches HandlerPosition.
            if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
                return;

            // The debug line is written only when the long or short quantity differs from what
            // SelectedAccount holds; HandlerPosition runs either way.
            if (SelectedAccount.LongQty != position.SumLongQty ||
                SelectedAccount.ShortQty != position.SumShortQty
                )
            {
                commonLogs.Debug(this, "[TradeAPI_OnPosition] Symbol=" + position.Symbol + " SumLongQty=" + position.SumLongQty.ToString() + " SumShortQty=" + position.SumShortQty.ToString());
            }

            HandlerPosition(position);
        }

        /// <summary>
        /// Group replies are not filtered by txid, unlike TradeAPI_OnPosition.
        /// </summary>
        private void TradeAPI_OnGrpAcctPosition(Puzzle.Predefine.Domains.Services.Order.Position position, string txid, bool isLast)
        {
            // The ready check comes first here, since there is no txid check before it.
            if (isNotReady == true)
                return;

            // Only positions carrying the selected account's own ids pass. Unlike
            // TradeAPI_OnPosition, this path does not update the account-list net figures.
            if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
                return;

            string symbol_hot = ConvertFromHOT(Symbol);
            if (position.Symbol != Symbol && position.Symbol != symbol_hot)
                return;

            // The same HandlerPosition call as in TradeAPI_OnPosition, reached without the change
            // log.
            HandlerPosition(position);
        }
    }
}
