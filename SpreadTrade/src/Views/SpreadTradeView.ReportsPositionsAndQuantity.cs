/*
 * Keeps this view's spread ladder grid, cancel buttons, position fields and quick-quantity
 * controls in step with order reports, position data and user input. Report callbacks pass each
 * report for the subscribed symbol through HandlerReport into reportHelper. UpdateBidAskGrid then
 * writes per-price buy and sell quantities onto the rows of QuoteDataGridItemsSource, and
 * UpdateCancelButton recomputes the cancel captions. Reports that arrive before a symbol is
 * subscribed are buffered in list_all_report under a lock, and ReLoadReport replays them once
 * SubedSymbol is set. Position callbacks fill SelectedAccount after UpdatePosition has zeroed it
 * and sent a query, while the remaining handlers edit the preset quantity buttons and clamp the
 * main quantity before it reaches the view model.
 */
namespace SpreadTrade.Views
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using I4Framework;
    using SpreadTrade.DataModels;
    using TCoreAPI;
    using System.Windows.Media;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Domains.Services;
    using Predefine.Utilities;

    /// <summary>
    /// SpreadTradeView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        /// <summary>
        /// Recolors the price rows in place. With needReset, the price and position colors first go
        /// back to fixed codes before the normal recoloring. The loop bound is Count() - 1, so the
        /// last row is not visited. Exceptions are logged, not thrown, and ShowCenterLine(false)
        /// runs only when the loop finishes without one.
        /// </summary>
        public void UpdateListColor(bool needReset = false)
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    // 更新 Border顏色 及 下單成功後紅字
                    if (needReset)
                    {
                        QuoteDataGridItemsSource[i].Color_Price = -1;
                        QuoteDataGridItemsSource[i].Color_TPrice = 6;
                        QuoteDataGridItemsSource[i].Color_Position_Long_Price = 0;
                        QuoteDataGridItemsSource[i].Color_Position_Short_Price = 0;
                    }

                    // status and both position flags are locals fixed here. For each visited row
                    // the two position colors are therefore cleared, and the gray-out block below
                    // runs.
                    int status = 0;
                    var BPositionColoricon = false;
                    var SPositionColoricon = false;

                    if (!BPositionColoricon)
                    {
                        QuoteDataGridItemsSource[i].Color_Position_Long_Price = 0;
                    }
                    if (!SPositionColoricon)
                    {
                        QuoteDataGridItemsSource[i].Color_Position_Short_Price = 0;
                    }

                    // 對寬度作處理
                    if (BPositionColoricon && SPositionColoricon)
                    {
                        // When both sides are flagged they split the cell equally with star
                        // widths. When only one side is flagged, that side takes the whole width
                        // and the other collapses to zero.
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }
                    else if (BPositionColoricon)
                    {
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(0);
                    }
                    else if (SPositionColoricon)
                    {
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(0);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }

                    // 這時要對Row顏色做反灰
                    if (status == 0)
                    {
                        QuoteDataGridItemsSource[i].Color_Price = 16;
                        QuoteDataGridItemsSource[i].Color_TPrice = 14;
                        QuoteDataGridItemsSource[i].Color_Up2 = 0;
                        QuoteDataGridItemsSource[i].Color_Down2 = 0;
                        // The tests are exclusive and ordered, so a row matching tradingPrice gets
                        // the traded-price colors even if it is also the high or low. A row whose
                        // PriceLong is long.MinValue is never treated as the traded price, even
                        // when tradingPrice holds that same value. The high and low checks
                        // likewise skip rows with empty Price text.
                        if (QuoteDataGridItemsSource[i].PriceLong == tradingPrice && QuoteDataGridItemsSource[i].PriceLong != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].Color_Price = 2;
                            QuoteDataGridItemsSource[i].Color_TPrice = 13;
                        }
                        else if (QuoteDataGridItemsSource[i].Price == strHighPrice && QuoteDataGridItemsSource[i].Price != "")
                        {
                            QuoteDataGridItemsSource[i].Color_Up2 = 91;
                        }
                        else if (QuoteDataGridItemsSource[i].Price == strLowPrice && QuoteDataGridItemsSource[i].Price != "")
                        {
                            QuoteDataGridItemsSource[i].Color_Down2 = 92;
                        }
                    }
                }

                ShowCenterLine(false);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Parses a price string into a decimal. When parsing fails it returns long.MinValue
        /// converted to decimal, the same marker value the row code tests PriceLong against.
        /// </summary>
        private decimal GetRealDecimalPrice(string str)
        {
            decimal price;
            if (decimal.TryParse(str, out price))
            {
                return price;
            }
            return long.MinValue;
        }

        /// <summary>
        /// True while SubedSymbol is null or empty. The report handlers use it to buffer or drop
        /// reports until a symbol is set.
        /// </summary>
        private bool isNotReady
        {
            get
            {
                return string.IsNullOrEmpty(SubedSymbol);
            }
        }

        /// <summary>
        /// Live report callback. Before a symbol is subscribed, reports with a positive OrderQty
        /// are kept in list_all_report so ReLoadReport can replay them later, and the rest are
        /// dropped. Once ready, only reports for SubedSymbol are applied, and the grid and cancel
        /// buttons are refreshed after each one.
        /// </summary>
        private void TradeAPI_OnSpreadReport(SpreadReport report, string strReportID, bool isLast)
        {
            if (isNotReady)
            {
                // The buffer is locked because ReLoadReport reads and clears the same list. The
                // lock keeps an add from interleaving with that replay.
                lock (list_all_report)
                {
                    if (report.OrderQty > 0)
                    {
                        list_all_report.Add(report);
                    }
                }
                return;
            }
            if (report.Symbol != SubedSymbol)
            {
                return;
            }

            // Order matters: the report must be stored in reportHelper before the grid and buttons
            // read from it.
            HandlerReport(report);
            UpdateBidAskGrid();
            UpdateCancelButton();
        }

        /// <summary>
        /// A report reset from the trade API rebuilds all report state from scratch through
        /// ReLoadReport.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            ReLoadReport();
        }

        /// <summary>
        /// Clears every report store before rebuilding, so nothing from the previous symbol or
        /// account survives. If no symbol is subscribed, it only refreshes the grid and cancel
        /// buttons to their empty state and keeps the buffer for later. Otherwise it replays the
        /// buffered reports that belong to the trading account.
        /// </summary>
        private void ReLoadReport()
        {
            reportMap.Clear();
            reportHelper.Clear();
            mapBuyQty.Clear();
            mapSellQty.Clear();
            if (isNotReady)
            {
                UpdateBidAskGrid();
                UpdateCancelButton();
                return;
            }
            // With no trading account the buffer is left untouched, so its reports remain for a
            // later reload.
            if (m_tradingAccount != null)
            {
                // Account keys have the form "BrokerId-AccountId", so broker "B" and account "7"
                // give "B-7". For a group account, the keys of every sub-account are added too, so
                // reports booked on any member are replayed.
                List<string> accList = new List<string>();
                accList.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (var item in m_tradingAccount.SubAccounts)
                    {
                        accList.Add(item.BrokerId + "-" + item.AccountId);
                    }
                }

                lock (list_all_report)
                {
                    // Each buffered report whose account key is in accList goes through
                    // HandlerReport, which also drops reports for other symbols. The whole buffer
                    // is then cleared, including reports that did not match.
                    if (list_all_report.Count > 0)
                    {
                        foreach (var report in list_all_report)
                        {
                            if (accList.Contains(report.BrokerID + "-" + report.Account))
                            {
                                HandlerReport(report);
                            }
                        }
                        list_all_report.Clear();
                    }
                }

            }
        }

        /// <summary>
        /// Applies a batch of active reports. Nothing happens until a symbol is subscribed, and
        /// reports for other symbols are skipped. The grid and cancel buttons are refreshed once
        /// after the whole set rather than per report, and an empty set still triggers that
        /// refresh.
        /// </summary>
        private void Temp_QueryActiveReports(HashSet<SpreadReport> hashSet)
        {
            if (isNotReady)
            {
                return;
            }
            foreach (var item in hashSet)
            {
                if (item.Symbol != SubedSymbol)
                {
                    continue;
                }
                HandlerReport(item);
            }
            UpdateBidAskGrid();
            UpdateCancelButton();
        }

        /// <summary>
        /// Query-reply callback for one report. Unlike the live callback, it drops the report
        /// rather than buffering it when no symbol is subscribed. Only reports with a positive
        /// OrderQty are applied, and each applied report refreshes the grid and buttons and clears
        /// tempReportList.
        /// </summary>
        private void TradeAPI_OnQuerySpreadReport(SpreadReport report, string txId, bool isLast)
        {
            if (isNotReady)
            {
                return;
            }
            if (report.Symbol != SubedSymbol)
            {
                return;
            }

            if (report.OrderQty > 0)
            {
                HandlerReport(report);
                UpdateBidAskGrid();
                UpdateCancelButton();
                tempReportList.Clear();
            }
        }

        /// <summary>
        /// Sets the enable state and captions of the cancel-sell, cancel-buy and cancel-all buttons
        /// from reportHelper. With no reports, all three are disabled with bare captions. Otherwise
        /// UpdateQty must run before BidQty and AskQty are read. A side is enabled only when its
        /// quantity is positive, and its caption then gets the quantity appended after a space;
        /// cancel-all uses the sum. Example: bid 3 and ask 2 give the k004 text plus " 2", the k001
        /// text plus " 3" and the k002 text plus " 5".
        /// </summary>
        private void UpdateCancelButton()
        {
            try
            {
                if (reportHelper.Count == 0)
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = Func.GetResource("FastOrderBox.k004").ToString();
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = Func.GetResource("FastOrderBox.k001").ToString();
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = Func.GetResource("FastOrderBox.k002").ToString();
                    return;
                }
                reportHelper.UpdateQty();
                int bidQty = reportHelper.BidQty;
                int askQty = reportHelper.AskQty;
                if (askQty > 0)
                {
                    viewModel.CancelSellEnable = true;
                    viewModel.CancelSellText = Func.GetResource("FastOrderBox.k004") + " " + askQty.ToString();
                }
                else
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = Func.GetResource("FastOrderBox.k004").ToString();
                }
                if (bidQty > 0)
                {
                    viewModel.CancelBuyEnable = true;
                    viewModel.CancelBuyText = Func.GetResource("FastOrderBox.k001") + " " + bidQty.ToString();
                }
                else
                {
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = Func.GetResource("FastOrderBox.k001").ToString();
                }
                if (bidQty > 0 || askQty > 0)
                {
                    viewModel.CancelAllEnable = true;
                    viewModel.CancelAllText = Func.GetResource("FastOrderBox.k002") + " " + (bidQty + askQty).ToString();
                }
                else
                {
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = Func.GetResource("FastOrderBox.k002").ToString();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Writes per-price order quantities from reportHelper onto each grid row. The merge
        /// dictionaries are cleared first, so they describe only the latest pass. With
        /// compressLevel 0 and nMergeTick 1, each row shows the quantities at exactly its own
        /// price. Otherwise each row also collects report prices lying between it and its
        /// neighbours. A positive quantity shows its number, widens its column, sets a hand cursor
        /// and a buy or sell background. A zero quantity restores the arrow cursor and a background
        /// chosen by whether the row is at tradingPrice.
        /// </summary>
        private void UpdateBidAskGrid()
        {
            dict_bid_merge_price.Clear();
            dict_ask_merge_price.Clear();
            if (compressLevel == 0 && nMergeTick == 1)
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    QuoteDataViewModel item = QuoteDataGridItemsSource[i];
                    // Lookups use the row's Price text scaled by 10^10 and truncated to long, not
                    // PriceLong; for example, "12.5" becomes 125000000000. Rows whose scaled price
                    // is not positive are skipped entirely and keep their previous values.
                    long priceLong = (long)(item.Price.ToDecimal() * 10000000000m);
                    if (priceLong > 0)
                    {
                        long longprice = item.PriceLong;
                        var report_bid_qty = reportHelper.GetBidQtyL(priceLong);
                        var report_ask_qty = reportHelper.GetAskQtyL(priceLong);
                        int buyQty = report_bid_qty;
                        int sellQty = report_ask_qty;

                        if (buyQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }
                        if (sellQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }

                        // When both sides have quantity, the sell block runs after the buy block.
                        // Color_OrderBack therefore ends as the sell color, while the bid and ask
                        // backgrounds keep their own colors.
                        if (buyQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Buy = buyQty.ToString();
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.Buy;
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.Buy;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Buy = "";
                        }
                        if (sellQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Sell = sellQty.ToString();
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.Sell;
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.Sell;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Sell = "";
                        }

                        // A row with both sides empty resets all three backgrounds. A row with one
                        // empty side resets only that side's cursor and background, leaving
                        // Color_OrderBack as the other side set it. The LowOrderBackground variant
                        // is used only on the row whose PriceLong equals tradingPrice.
                        if (buyQty == 0 && sellQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (longprice == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.LowOrderBackground;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.LowOrderBackground;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.LowOrderBackground;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.NoOrderBackground;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.NoOrderBackground;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.NoOrderBackground;
                            }
                        }
                        else if (buyQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                            if (longprice == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.LowOrderBackground;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.NoOrderBackground;
                            }
                        }
                        else if (sellQty == 0)
                        {
                            QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                            if (longprice == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.LowOrderBackground;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.NoOrderBackground;
                            }
                        }
                    }
                }
                return;
            }
            else
            {
                // Merged layout. Each row starts blank with zero-width report columns, then
                // compares its price with the rows above and below. The first row uses its own
                // price as prevPrice and the last row uses its own price as nextPrice, so at the
                // edges the range on that side ends at the row's own price.
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    QuoteDataViewModel itemCur = QuoteDataGridItemsSource[i];
                    QuoteDataViewModel itemPrev = null;
                    if (i > 0)
                    {
                        itemPrev = QuoteDataGridItemsSource[i - 1];
                    }
                    QuoteDataViewModel itemNext = null;
                    if (i < QuoteDataGridItemsSource.Count - 1)
                    {
                        itemNext = QuoteDataGridItemsSource[i + 1];
                    }
                    QuoteDataGridItemsSource[i].Buy = "";
                    QuoteDataGridItemsSource[i].Sell = "";
                    QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                    QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                    long longprice = itemCur.PriceLong;
                    decimal curPrice = itemCur.Price.ToDecimal();
                    decimal prevPrice = curPrice;
                    decimal nextPrice = curPrice;
                    if (itemPrev != null)
                    {
                        prevPrice = itemPrev.Price.ToDecimal();
                    }
                    if (itemNext != null)
                    {
                        nextPrice = itemNext.Price.ToDecimal();
                    }
                    int report_bid_qty = 0;
                    int report_ask_qty = 0;
                    {
                        int j = 0;
                        {
                            // Bid
                            decimal bestbidpriceMerge = GetPriceByTick(SubedSymbol, curPrice, j);
                            // Bid side. Every report price p with bound <= p < prevPrice is summed
                            // into this row, where bound is what GetPriceByTick returns for
                            // curPrice with j = 0. Example: with bound 10.2 and prevPrice 10.5,
                            // report prices 10.2, 10.3 and 10.4 count here and 10.5 does not. Each
                            // counted price is recorded under curPrice in dict_bid_merge_price.
                            // ToList makes the loop walk a snapshot of the keys.
                            foreach (var bidnode in reportHelper.priceMap.Keys.ToList())
                            {
                                decimal item_price = bidnode;
                                if (bestbidpriceMerge <= item_price && item_price < prevPrice)
                                {
                                    long price_long = (long)(item_price * 10000000000m);
                                    var bid_qty = reportHelper.GetBidQtyL(price_long);
                                    report_bid_qty += bid_qty;
                                    if (!dict_bid_merge_price.ContainsKey(curPrice))
                                    {
                                        dict_bid_merge_price[curPrice] = new List<decimal>();
                                    }
                                    dict_bid_merge_price[curPrice].Add(item_price);
                                }
                            }
                        }
                        {
                            int k = 0;
                            {
                                // Ask
                                decimal bestaskpriceMerge = GetPriceByTick(SubedSymbol, curPrice, k);
                                // Ask side, mirrored. Report prices p with nextPrice < p <= bound
                                // are summed and recorded in dict_ask_merge_price under curPrice.
                                // Example: with bound 10.2 and nextPrice 9.9, report prices 10.0,
                                // 10.1 and 10.2 count.
                                foreach (var asknode in reportHelper.priceMap.Keys.ToList())
                                {
                                    decimal item_price = asknode;
                                    if (bestaskpriceMerge >= item_price && item_price > nextPrice)
                                    {
                                        long price_long = (long)(item_price * 10000000000m);
                                        var ask_qty = reportHelper.GetAskQtyL(price_long);
                                        report_ask_qty += ask_qty;
                                        if (!dict_ask_merge_price.ContainsKey(curPrice))
                                        {
                                            dict_ask_merge_price[curPrice] = new List<decimal>();
                                        }
                                        dict_ask_merge_price[curPrice].Add(item_price);
                                    }
                                }
                            }

                            // From here the row is styled by the same rules as the single-price
                            // layout, using the summed quantities.
                            int buyQty = report_bid_qty;
                            int sellQty = report_ask_qty;

                            if (buyQty > 0)
                            {
                                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Auto);
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                            }
                            if (sellQty > 0)
                            {
                                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Auto);
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                            }

                            if (buyQty > 0)
                            {
                                QuoteDataGridItemsSource[i].Buy = buyQty.ToString();
                                QuoteDataGridItemsSource[i].BuyCursor = Cursors.Hand;
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.Buy;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.Buy;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Buy = "";
                            }
                            if (sellQty > 0)
                            {
                                QuoteDataGridItemsSource[i].Sell = sellQty.ToString();
                                QuoteDataGridItemsSource[i].SellCursor = Cursors.Hand;
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.Sell;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.Sell;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Sell = "";
                            }

                            if (buyQty == 0 && sellQty == 0)
                            {
                                QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                                QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                                if (longprice == tradingPrice)
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.LowOrderBackground;
                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.LowOrderBackground;
                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.LowOrderBackground;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBack = (int)SpreadTradeColor.NoOrderBackground;
                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.NoOrderBackground;
                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.NoOrderBackground;
                                }
                            }
                            else if (buyQty == 0)
                            {
                                QuoteDataGridItemsSource[i].BuyCursor = Cursors.Arrow;
                                if (longprice == tradingPrice)
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.LowOrderBackground;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)SpreadTradeColor.NoOrderBackground;
                                }
                            }
                            else if (sellQty == 0)
                            {
                                QuoteDataGridItemsSource[i].SellCursor = Cursors.Arrow;
                                if (longprice == tradingPrice)
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.LowOrderBackground;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)SpreadTradeColor.NoOrderBackground;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores reports for any symbol other than SubedSymbol. The report is added to
        /// reportHelper. Then the values GetQtyByPrice returns for the account with arguments 1 and
        /// 2 are stored in mapBuyQty and mapSellQty under the key "account,symbol", replacing any
        /// earlier value for that key.
        /// </summary>
        private void HandlerReport(SpreadReport report)
        {
            if (report.Symbol == SubedSymbol)
            {
                reportHelper.Add(report);
                mapBuyQty[report.Account + "," + SubedSymbol] = reportHelper.GetQtyByPrice(report.Account, 1);
                mapSellQty[report.Account + "," + SubedSymbol] = reportHelper.GetQtyByPrice(report.Account, 2);
            }
        }

        /// <summary>
        /// Clears the position display, then asks the trade API for the position of SubedSymbol
        /// only. TradeAPI_OnQuerySpreadPosition fills the zeroed SelectedAccount fields later, and
        /// it relies on this reset because it writes only one side. Flat and reverse stay disabled
        /// here.
        /// </summary>
        private void UpdatePosition()
        {
            // 清空畫面
            viewModel.NumberSetterControlViewModel.PositionQty = 0;
            viewModel.EnableFlat = false;
            viewModel.EnableReverse = false;

            SelectedAccount.SumQty = 0;
            SelectedAccount.LongQty = 0;
            SelectedAccount.ShortQty = 0;
            SelectedAccount.TodayBuyQty = 0;
            SelectedAccount.TodaySellQty = 0;

            // 查詢持倉
            TradeAPI.QuerySpreadPosition(new HashSet<string> { SubedSymbol }, string.Empty);
        }

        /// <summary>
        /// Query reply with positions; nothing happens when no trading account is set. Entries for
        /// other symbols, or for a broker and account other than the trading account itself, are
        /// skipped, so sub-account entries are not matched. A positive Quantity counts as long;
        /// anything else counts as short with its absolute value, so zero gives ShortQty 0. Only
        /// the applicable side is written, and if several entries match, the last one sets SumQty.
        /// </summary>
        private void TradeAPI_OnQuerySpreadPosition(List<Position> list)
        {
            if (m_tradingAccount == null)
            {
                return;
            }
            foreach (var item in list)
            {
                if (item.Symbol != SubedSymbol)
                {
                    continue;
                }
                if (item.BrokerID != m_tradingAccount.BrokerId || item.AccountID != m_tradingAccount.AccountId)
                {
                    continue;
                }
                SelectedAccount.SumQty = item.Quantity;
                if (SelectedAccount.SumQty > 0)
                {
                    SelectedAccount.LongQty = SelectedAccount.SumQty;
                }
                else
                {
                    SelectedAccount.ShortQty = Math.Abs(SelectedAccount.SumQty);
                }
            }
        }

        /// <summary>
        /// Live position update with the same filters as the query reply. It writes both sides
        /// every time, so a change from long to short clears the old side. Example: Quantity -3
        /// gives SumQty -3, LongQty 0 and ShortQty 3.
        /// </summary>
        private void TradeAPI_OnSpreadPosition(Position position, string txId, bool isLast)
        {
            if (m_tradingAccount == null)
            {
                return;
            }
            if (position.Symbol != SubedSymbol)
            {
                return;
            }
            if (position.BrokerID != m_tradingAccount.BrokerId || position.AccountID != m_tradingAccount.AccountId)
            {
                return;
            }
            SelectedAccount.SumQty = position.Quantity;
            if (SelectedAccount.SumQty > 0)
            {
                SelectedAccount.LongQty = SelectedAccount.SumQty;
                SelectedAccount.ShortQty = 0;
            }
            else
            {
                SelectedAccount.LongQty = 0;
                SelectedAccount.ShortQty = Math.Abs(SelectedAccount.SumQty);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below dep for the first Image. Children are
        /// checked in index order, and each child's subtree is searched before the next sibling.
        /// Returns null when no Image is found.
        /// </summary>
        private static Image GetImageBtn(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject childDep = VisualTreeHelper.GetChild(dep, i);
                if (childDep is Image buttonImage)
                {
                    return buttonImage;
                }
                Image result = GetImageBtn(childDep);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on every load. Setting items are applied each time, while the font size and the
        /// queued ResetData happen only on the first load. ResetData is posted at ContextIdle, so
        /// it runs after higher-priority dispatcher work such as layout, rendering and input. Then
        /// the symbol-sync state is published, any pending symbol is applied, and column visibility
        /// is restored from the user setting file. Errors are logged.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetSettingItem();
                if (!isFirstLoaded)
                {
                    isFirstLoaded = true;

                    SettingFontSize();
                    GetImageBtn(myDataGrid);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        ResetData();
                    }));
                }
                isLoaded = true;
                SendSetSyncSymbolMessageToSymbolSearch();

                // The pending symbol is read and cleared on a thread-pool thread, so ApplySpread
                // runs off the UI thread. A load with an empty temp_symbol does nothing here.
                Task.Run(() =>
                {
                    if (!string.IsNullOrEmpty(temp_symbol))
                    {
                        ApplySpread(temp_symbol);
                        temp_symbol = "";
                    }
                });
                // Only menu items one level below the top items of border_position's context menu
                // are read. Each one with a non-empty Tag looks up that Tag in
                // user_setting_section, defaulting to "1", and applies the value to the column.
                // The item is checked only when the value is exactly "1". When the file is
                // missing, columns keep their current state.
                if (File.Exists(user_setting_file))
                {
                    foreach (var item in border_position.ContextMenu.Items)
                    {
                        if (item is MenuItem subMenu)
                        {
                            if (subMenu.Items.Count > 0)
                            {
                                foreach (var menuItem in subMenu.Items)
                                {
                                    if (menuItem is MenuItem menu)
                                    {
                                        if (menu.Tag != null)
                                        {
                                            string strTag = menu.Tag.ToString();
                                            if (!string.IsNullOrEmpty(strTag))
                                            {
                                                string strVisibility = Util.ReadString(user_setting_section, strTag, "1", user_setting_file, "utf-8");
                                                SetColumnVisibility(strTag, strVisibility);
                                                menu.IsChecked = strVisibility == "1" ? true : false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Only clears isLoaded; report and position state are kept.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        #region
        /// <summary>
        /// Posts a message at ContextIdle priority carrying this view, its channel and the current
        /// SyncSymbol flag. The message is published on eventPlatform and sent to mdiWindow, each
        /// only when it is not null.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                var onSet = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = SyncSymbol,
                };
                if (eventPlatform != null)
                {
                    eventPlatform.Publish((object)onSet);
                }
                if (mdiWindow != null)
                    mdiWindow.SendMessage(onSet);
            }));
        }

        /// <summary>
        /// Reformats button content for the given mode. The content is parsed to a number and
        /// written back bare in set mode, or with a leading "+" otherwise. Example: "+5" with isSet
        /// true gives "5", and unreadable content gives "0" or "+0".
        /// </summary>
        private string CheckNumberButtonContent(bool isSet, object obj)
        {
            return GetNumberString(GetNumber(obj), isSet);
        }

        /// <summary>
        /// Reads a quantity from a button label or other object after stripping whitespace and any
        /// leading or trailing '+'. Example: " +10 " gives 10. Null or non-numeric input gives 0.
        /// </summary>
        private int GetNumber(object obj)
        {
            int num;
            if (obj != null && int.TryParse(obj.ToString().Trim().Trim(new char[] { '+' }), out num))
            {
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Set mode shows the plain number; any other mode prefixes "+", so 5 becomes "+5".
        /// </summary>
        private string GetNumberString(int qty, bool isSet)
        {
            if (isSet)
            {
                return qty.ToString();
            }
            return "+" + qty.ToString();
        }

        /// <summary>
        /// Right-click on a preset quantity button opens its hidden editor. The button's Tag "1" to
        /// "6" picks one of six text boxes. That box is filled with the button's number without the
        /// "+", then shown, focused and fully selected. e.Handled is set even for unknown tags, so
        /// the right click goes no further.
        /// </summary>
        private void btnQty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var button = sender as Button;
                if (button.Tag != null)
                {
                    TextBox textBox = null;
                    switch (button.Tag.ToString())
                    {
                        case "1":
                            textBox = textBox_qty1;
                            break;
                        case "2":
                            textBox = textBox_qty2;
                            break;
                        case "3":
                            textBox = textBox_qty3;
                            break;
                        case "4":
                            textBox = textBox_qty4;
                            break;
                        case "5":
                            textBox = textBox_qty5;
                            break;
                        case "6":
                            textBox = textBox_qty6;
                            break;
                    }
                    if (textBox != null)
                    {
                        textBox.Text = GetNumber(button.Content).ToString();
                        textBox.Visibility = Visibility.Visible;
                        textBox.Focus();
                        textBox.SelectAll();
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// This handler only hides the editor and does not change the preset button.
        /// </summary>
        private void textBox_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Commits an editor's value to its preset button when the text is a whole number. The
        /// value is formatted for the current mode: bare in set mode, with a "+" otherwise.
        /// Unparsable text leaves the button unchanged, and the editor is hidden either way.
        /// </summary>
        private void textBox_qty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var textBox = sender as TextBox;
                int num;
                if (int.TryParse(textBox.Text, out num))
                {
                    bool isSet = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                    // Tags are slot numbers, not quantities. "1" to "6" map to btn_1, btn_5,
                    // btn_10, btn_20, btn_50 and btn_100, so slot "2" writes to btn_5 whatever
                    // number is typed.
                    switch (textBox.Tag.ToString())
                    {
                        case "1":
                            btn_1.Content = GetNumberString(num, isSet);
                            break;
                        case "2":
                            btn_5.Content = GetNumberString(num, isSet);
                            break;
                        case "3":
                            btn_10.Content = GetNumberString(num, isSet);
                            break;
                        case "4":
                            btn_20.Content = GetNumberString(num, isSet);
                            break;
                        case "5":
                            btn_50.Content = GetNumberString(num, isSet);
                            break;
                        case "6":
                            btn_100.Content = GetNumberString(num, isSet);
                            break;
                    }
                }
                textBox.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Enter or Return writes the typed number to the mapped button as plain digits, with no
        /// "+" prefix in any mode, and hides the editor. Escape copies the button's current content
        /// back into the editor only when the editor's text parses as a number, then hides it.
        /// Other keys pass through.
        /// </summary>
        private void textBox_qty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return || e.Key == Key.Enter)
                {
                    var textBox = sender as TextBox;
                    int num = 0;
                    if (int.TryParse(textBox.Text, out num))
                    {
                        switch (textBox.Tag.ToString())
                        {
                            case "1":
                                btn_1.Content = num.ToString();
                                break;
                            case "2":
                                btn_5.Content = num.ToString();
                                break;
                            case "3":
                                btn_10.Content = num.ToString();
                                break;
                            case "4":
                                btn_20.Content = num.ToString();
                                break;
                            case "5":
                                btn_50.Content = num.ToString();
                                break;
                            case "6":
                                btn_100.Content = num.ToString();
                                break;
                        }
                    }
                    textBox.Visibility = Visibility.Hidden;
                }
                else if (e.Key == Key.Escape)
                {
                    var textBox = sender as TextBox;
                    int num = 0;
                    if (int.TryParse(textBox.Text, out num))
                    {
                        switch (textBox.Tag.ToString())
                        {
                            case "1":
                                textBox.Text = btn_1.Content.ToString();
                                break;
                            case "2":
                                textBox.Text = btn_5.Content.ToString();
                                break;
                            case "3":
                                textBox.Text = btn_10.Content.ToString();
                                break;
                            case "4":
                                textBox.Text = btn_20.Content.ToString();
                                break;
                            case "5":
                                textBox.Text = btn_50.Content.ToString();
                                break;
                            case "6":
                                textBox.Text = btn_100.Content.ToString();
                                break;
                        }
                    }
                    textBox.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Left-click on a preset button. In add mode, when the main box holds a number, the preset
        /// is added to it; otherwise, including in set mode, the preset replaces it. Example: box
        /// "3", button "+5" and add mode give 8. Group account order quantities are then
        /// recalculated.
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var button = sender as Button;
                int num = GetNumber(button.Content);

                int currentQty;
                if (viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Add &&
                    int.TryParse(textBox_qty.Text, out currentQty))
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = currentQty + num;
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = num;
                }

                UpdateGroupAccountOrderQty();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Selects all text when the box gains keyboard focus and marks the event handled.
        /// </summary>
        private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_qty.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Normalizes every edit of the main quantity box before it reaches the view model.
        /// Unparsable text counts as 0, values are raised to at least 1 and capped at 99999999,
        /// then raised to IncrementQty if smaller. Example: "0" with IncrementQty 5 gives 5. The
        /// box's own text is not rewritten; only btn_ShowQty and CurrentNumber get the clamped
        /// value.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int qty = 0;
                int.TryParse(textBox_qty.Text, out qty);
                if (qty < 1)
                {
                    qty = 1;
                }
                if (qty >= 99999999)
                {
                    qty = 99999999;
                }
                if (qty < IncrementQty)
                {
                    qty = IncrementQty;
                }

                viewModel.btn_ShowQty = qty.ToString();
                viewModel.NumberSetterControlViewModel.CurrentNumber = qty;

                if (textBox_qty.CaretIndex == 0)
                {
                    textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }

                UpdateGroupAccountOrderQty();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// A left click on the box when it already has focus calls SetQty(0) and reselects the
        /// text. A click on an unfocused box only focuses it and selects the text. e.Handled is set
        /// outside the try, so the box's own mouse handling does not run even after an error.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    SetQty(0);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same as the left-click handler, but a click on the focused box calls SetQty(1).
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    SetQty(1);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            e.Handled = true;
        }
        #endregion
    }
}
