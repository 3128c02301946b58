/*
 * Keeps a price ladder grid of quote rows in step with the traded price, the order book and the
 * mouse wheel. UpdateListTradePrice writes the current trade price and its neighbouring prices
 * into fixed rows at both ends of QuoteDataGridItemsSource, and sets highlight values from the
 * account's buy and sell order prices. ShowCenterLine marks the row that holds or brackets
 * last_centerLinePrice. A wheel event calls ResetDatagrid, which moves nCenterPrice, rebuilds the
 * rows and refreshes nGridDataCount. UpdateListTradePrice reads that count, and
 * GetBidAskMaxMinPrice must refresh the book extremes before the centre search uses them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System;
using SpreadTrade.DataModels;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace SpreadTrade.Views
{
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        #region Update Trade Price

        //更新Grid上的成交價
        private void UpdateListTradePrice()
        {
            try
            {
                // Nothing can be placed until both a centre price and a trade price exist;
                // long.MinValue marks either one as unset.
                if (this.nCenterPrice == long.MinValue || this.tradingPrice == long.MinValue)
                {
                    return;
                }
                // Both order flags start cleared on each call and are set again only by the order
                // scans below, so a highlight from an earlier update does not carry over.
                this.bOnOrder = false;
                this.bUnderOrder = false;

                long priceDown = long.MinValue, priceUp = long.MinValue, p = long.MinValue,
                    pTUp1 = long.MinValue, pTDown1 = long.MinValue;
                string s = "";
                // ItemCount is taken from the live collection and indexes the rows counted from
                // the end. nGridDataCount, used for the middle index and row nGridDataCount - 3,
                // is the count saved by the last ResetDatagrid.
                int ItemCount = this.QuoteDataGridItemsSource.Count();
                int Serch_middle = 0;
                // Serch_middle is half the row count, rounded up for odd counts, minus one. A
                // count of 20 gives 10 - 1 = 9, and 21 gives 11 - 1 = 10.
                if ((this.nGridDataCount) % 2 == 0)
                {
                    Serch_middle = (this.nGridDataCount) / 2;
                }
                else
                {
                    Serch_middle = (this.nGridDataCount + 1) / 2;
                }
                Serch_middle--;

                // With 20 rows this passes 20 - 9 - 2 = 9 to GetDownPrice and 9 to GetUpPrice.
                // With 21 rows it passes 9 and 10.
                priceDown = GetDownPrice(this.SubedSymbol, this.nCenterPrice, (this.nGridDataCount) - Serch_middle - 1 - 1);
                priceUp = GetUpPrice(this.SubedSymbol, this.nCenterPrice, (Serch_middle - 1) + 1);
                // These locals are separate from the fields this.bPriceUp and this.bPriceDown set
                // further down. The locals choose which end of the grid gets the trade-price rows;
                // the fields gate the order scans and are overwritten again at the end.
                bool bPriceUp = false;
                bool bPriceDown = false;

                if (this.tradingPrice != long.MinValue)
                {
                    TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, this.tradingPrice, true, 0);
                    p = this.tradingPrice;
                    // The bottom block is chosen when row 1 holds a set price that is at or below
                    // the trade price.
                    if ((this.QuoteDataGridItemsSource[1].PriceLong <= p) && (this.QuoteDataGridItemsSource[1].PriceLong != long.MinValue))
                    {
                        bPriceDown = true;
                    }

                    // The top block is chosen when row nGridDataCount - 3 holds a price at or
                    // above the trade price. Both locals can be true together.
                    if ((this.QuoteDataGridItemsSource[(this.nGridDataCount - 3)].PriceLong >= p)) 
                    {
                        bPriceUp = true;
                    }

                }


                #region 處理反價精簡指標
                Dictionary<string, int> dicQty = null;

                // pTDown1 and pTUp1 are the prices GetDownPrice and GetUpPrice return one step
                // from the trade price. Only order prices beyond them count in the scans below.
                pTDown1 = GetDownPrice(this.SubedSymbol, this.tradingPrice, 1);
                pTUp1 = GetUpPrice(this.SubedSymbol, this.tradingPrice, 1);
                // The fields are set by comparing the trade price p with the edge prices computed
                // from the centre. They decide whether an order beyond the trade price changes the
                // flags in the scans.
                if (priceDown >= p)
                {
                    this.bPriceDown = true;
                }
                else
                {
                    this.bPriceDown = false;
                }
                if (priceUp <= p)
                {
                    this.bPriceUp = true;
                }
                else
                {
                    this.bPriceUp = false;
                }


                // Order quantities are keyed by account and symbol joined with a comma. Each inner
                // dictionary is keyed by a price string, which ConvertToTrade turns back into a
                // long for comparison.
                if (this.mapBuyQty != null && this.SelectedAccount != null &&
                    this.mapBuyQty.TryGetValue(this.SelectedAccount.Account + "," + this.SubedSymbol, out dicQty))
                {
                    {
                        // The keys are copied with ToList before the loop, so the loop walks a
                        // snapshot of the dictionary's keys.
                        foreach (string prie_s in dicQty.Keys.ToList())
                        {
                            long p_temp = TCoreAPI.Util.ConvertToTrade(this.SubedSymbol, prie_s);
                            // A buy order above the trade price sets bOnOrder, and one below it
                            // sets bUnderOrder. In each case the matching field flag must be true.
                            // The recomputed priceUp and priceDown use Serch_middle - 2, one step
                            // less than the first estimate.
                            if (p_temp > pTUp1)
                            {
                                if (this.bPriceUp)
                                {
                                    priceUp = GetUpPrice(this.SubedSymbol, this.nCenterPrice, Serch_middle - 2);
                                    this.bOnOrder = true;
                                }
                            }
                            if (p_temp < pTDown1)
                            {
                                if (this.bPriceDown)
                                {
                                    priceDown = GetDownPrice(this.SubedSymbol, this.nCenterPrice, (this.nGridDataCount) - Serch_middle - 2);
                                    this.bUnderOrder = true;
                                }
                            }
                        }
                    }
                }


                // The sell-side map is scanned only while at least one of the two flags is still
                // false. Once buy orders have set both, nothing more can change.
                if (bUnderOrder != true || this.bOnOrder != true)
                {
                    if (this.mapBuyQty != null && this.SelectedAccount != null &&
                      this.mapSellQty.TryGetValue(this.SelectedAccount.Account + "," + this.SubedSymbol, out dicQty))
                    {
                        {
                            // The sell-order scan applies the same thresholds and sets the same
                            // two flags as the buy scan, so an order on either side marks the
                            // rows.
                            foreach (string prie_s in dicQty.Keys.ToList())
                            {
                                long p_temp = TCoreAPI.Util.ConvertToTrade(this.SubedSymbol, prie_s);
                                if (p_temp > pTUp1)
                                {
                                    if (this.bPriceUp)
                                    {
                                        priceUp = GetUpPrice(this.SubedSymbol, this.nCenterPrice, Serch_middle - 2);
                                        this.bOnOrder = true;
                                    }
                                }
                                if (p_temp < pTDown1)
                                {
                                    if (this.bPriceDown)
                                    {
                                        priceDown = GetDownPrice(this.SubedSymbol, this.nCenterPrice, (this.nGridDataCount) - Serch_middle - 2);
                                        this.bUnderOrder = true;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                if (this.QuoteDataGridItemsSource.Count == 0)
                {
                    return;
                }

                // Before new values are written, the highlight cells near the top block (Count -
                // 4, Count - 5) and near the bottom block (rows 2 and 3) are cleared. A highlight
                // from the last update then cannot stay on a row it no longer fits.
                if (this.QuoteDataGridItemsSource.Count - 4 >= 0)
                {
                    this.QuoteDataGridItemsSource[this.QuoteDataGridItemsSource.Count - 4].Color_Up = 0;
                }

                if (this.QuoteDataGridItemsSource.Count - 5 >= 0)
                {
                    this.QuoteDataGridItemsSource[this.QuoteDataGridItemsSource.Count - 5].Color_Up = 0;
                }

                if (this.QuoteDataGridItemsSource.Count > 0)  
                {
                    this.QuoteDataGridItemsSource[2].Color_Down = 0;
                    this.QuoteDataGridItemsSource[3].Color_Down = 0;
                }

                if (bPriceUp)
                {
                    // offset moves the highlight one row further when an order sits below the
                    // trade price. With 30 rows it lands on index 25 instead of 26.
                    int offset = 0;


                    if (bUnderOrder)
                    {
                        offset = 1;
                    }

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, this.tradingPrice, true, 0);
                    // The top block fills three rows from the end. ItemCount - 2 gets the trade
                    // price, ItemCount - 3 the price nMergeTick steps up and ItemCount - 4 the
                    // price 2 * nMergeTick steps up, each stored as display text and as a long.
                    this.QuoteDataGridItemsSource[(ItemCount - 2)].Price = s;
                    this.QuoteDataGridItemsSource[(ItemCount - 2)].PriceLong = this.tradingPrice;

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, GetUpPrice(this.SubedSymbol, this.tradingPrice, this.nMergeTick), true, 0);
                    this.QuoteDataGridItemsSource[ItemCount - 3].Price = s;
                    this.QuoteDataGridItemsSource[ItemCount - 3].PriceLong = GetUpPrice(this.SubedSymbol, this.tradingPrice, this.nMergeTick);

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, GetUpPrice(this.SubedSymbol, this.tradingPrice, 2 * this.nMergeTick), true, 0);
                    this.QuoteDataGridItemsSource[ItemCount - 4].Price = s;
                    this.QuoteDataGridItemsSource[ItemCount - 4].PriceLong = GetUpPrice(this.SubedSymbol, this.tradingPrice, 2 * this.nMergeTick);

                    this.QuoteDataGridItemsSource[ItemCount - 4 - offset].Color_Up = 40;
                    // Showing the top block sets the field bPriceDown. The else branch clears it
                    // and resets only the single cell that could still be highlighted, which
                    // depends on bUnderOrder.
                    this.bPriceDown = true;
                }
                else
                {
                    if (bUnderOrder)
                    {
                        this.QuoteDataGridItemsSource[ItemCount - 5].Color_Up = 0;
                    }
                    else
                    {
                        this.QuoteDataGridItemsSource[ItemCount - 4].Color_Up = 0;
                    }
                    this.bPriceDown = false;
                }

                if (bPriceDown)
                {
                    // offset is 1 when an order lies above the trade price, which moves the bottom
                    // highlight from row 2 to row 3.
                    int offset = 0;
                    if (bOnOrder)
                    {
                        offset = 1;
                    }

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, this.tradingPrice, true, 0);
                    // The bottom block mirrors the top one: row 0 gets the trade price, row 1 the
                    // price nMergeTick steps down and row 2 the price 2 * nMergeTick steps down.
                    this.QuoteDataGridItemsSource[0].Price = s;
                    this.QuoteDataGridItemsSource[0].PriceLong = this.tradingPrice;

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, GetDownPrice(this.SubedSymbol, this.tradingPrice, this.nMergeTick), true, 0);
                    this.QuoteDataGridItemsSource[1].Price = s;
                    this.QuoteDataGridItemsSource[1].PriceLong = GetDownPrice(this.SubedSymbol, this.tradingPrice, this.nMergeTick);

                    s = TCoreAPI.Util.ConvertToDisplay2(this.SubedSymbol, GetDownPrice(this.SubedSymbol, this.tradingPrice, 2 * this.nMergeTick), true, 0);
                    this.QuoteDataGridItemsSource[2].Price = s;
                    this.QuoteDataGridItemsSource[2].PriceLong = GetDownPrice(this.SubedSymbol, this.tradingPrice, 2 * this.nMergeTick);

                    this.QuoteDataGridItemsSource[(2 + offset)].Color_Down = 40;
                    // The field bPriceUp is set here, and the field bPriceDown in the top branch.
                    // The next call's order scans read these values.
                    this.bPriceUp = true;
                }
                else
                {
                    if (bOnOrder)
                    {
                        this.QuoteDataGridItemsSource[3].Color_Down = 0;
                       
                    }
                    else
                    {
                        this.QuoteDataGridItemsSource[2].Color_Down = 0;

                    }
                    this.bPriceUp = false;
                }

            }
            catch (System.Exception ex)
            {
                // Any exception during the update is logged and swallowed, so a failed update
                // leaves the rows as they were partly written.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Writes 41 to Color_CenterLine on the row that equals last_centerLinePrice, or on the row
        /// just above the gap where that price falls between two rows. All other rows it visits get
        /// 0.
        /// </summary>
        private void ShowCenterLine(bool useNewPrice)
        {
            try
            {
                // A stored value of 0 counts as not yet set and is seeded from centerLinePrice.
                // After that, last_centerLinePrice is not changed here.
                if (last_centerLinePrice == 0)
                {
                    last_centerLinePrice = centerLinePrice;
                }

                // The loop stops two rows short of the end, so the last two rows keep whatever
                // Color_CenterLine they already had. Row i + 1 is always inside the collection.
                for (int i = 0; i < this.QuoteDataGridItemsSource.Count - 2; i++)
                {
                    QuoteDataViewModel Row = this.QuoteDataGridItemsSource[i];
                    QuoteDataViewModel RowNext = this.QuoteDataGridItemsSource[i + 1];

                    // Rows without a price, or an unset centre-line price, are cleared and skipped
                    // before any comparison.
                    if (Row.PriceLong == long.MinValue || last_centerLinePrice == long.MinValue)
                    {
                        Row.Color_CenterLine = 0;
                        continue;
                    }

                    long bigPrice = Row.PriceLong;
                    long nextPrice = RowNext.PriceLong;


                    if (bigPrice == last_centerLinePrice)
                    {
                        Row.Color_CenterLine = 41;
                        continue;
                    }
                    else if (bigPrice > last_centerLinePrice && nextPrice < last_centerLinePrice)
                    {
                        Row.Color_CenterLine = 41;
                        continue;
                    }
                    else
                    {
                        Row.Color_CenterLine = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion Update Trade Price

        #region ScollGrid

        //更新中心價
        private void myDataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            try
            {
                // The selection is cleared on every wheel event, even one that the guard below
                // then ignores.
                myDataGrid.SelectedIndex = -1;
                if (this.SubedSymbol == ""
                    || TradeAPI == null
                    || this.nCenterPrice == long.MinValue)
                {
                    return;
                }

                // An open change-order window is closed before the ladder moves.
                if (this.changeOrderWin != null)
                {
                    this.changeOrderWin.Close();
                }

                // Setting Handled only when the grid was rebuilt stops the DataGrid from also
                // scrolling itself. When ResetDatagrid returns false, the default wheel scroll
                // still happens.
                if (this.ResetDatagrid(e.Delta))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion ScollGrid

        #region ResetListForPrice

        /// <summary>
        /// The sign of nCount picks the direction: negative moves the centre down, positive moves
        /// it up, and zero rebuilds the rows at the current centre. The result is false only when
        /// the guard fails; it is true after a rebuild and also after a logged exception.
        /// </summary>
        private bool ResetDatagrid(int nCount = 0)
        {
            try
            {
                if (this.SubedSymbol == ""
                    || TradeAPI == null
                    || nCenterPrice == long.MinValue)
                {
                    return false;
                }

                // Same middle-index calculation as in UpdateListTradePrice.
                int Serch_middle = 0;
                if ((this.nGridDataCount) % 2 == 0)
                {
                    Serch_middle = (this.nGridDataCount) / 2;
                }
                else
                {
                    Serch_middle = (this.nGridDataCount + 1) / 2;
                }
                Serch_middle--;

                // The four book extremes must be refreshed before the centre searches below read
                // them. An empty side gives 0, which turns off the searches that need positive
                // values.
                GetBidAskMaxMinPrice();
                decimal OfferTickSize = this.nCenterPrice / (decimal)10000000000;
                // The first step always moves the centre by WheelScrollLine * nMergeTick. Each
                // compression level may then keep stepping in the same direction until a stop
                // condition holds.
                if (nCount < 0)
                {
                    this.nCenterPrice = GetDownPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);

                    // hasOfferOld is false only when the second entries of both AskPrice and
                    // BidPrice are zero or negative. In that case a price counts as occupied if it
                    // has volume alone, without also having to appear in the price arrays.
                    bool hasOfferOld = true;

                    if (this.AskPrice[1] == 0 || this.AskPrice[1] < 0)
                    {
                        if (this.BidPrice[1] == 0 || this.BidPrice[1] < 0)
                        {
                            hasOfferOld = false;
                        }
                    }
                    // Level 1 keeps stepping down while the centre lies inside the ask range or
                    // the bid range and has no positive volume. It stops as soon as the centre is
                    // outside both ranges or lands on a price with volume, so empty prices within
                    // the book are skipped.
                    if (compressLevel == 1)
                    {
                        if (this.ask_p_max > 0 && this.ask_p_min > 0 && this.bid_p_max > 0 && this.bid_p_min > 0)
                        {
                            // Every loop also ends when the step returns long.MinValue.
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                    && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice)))
                                {
                                    break;
                                }

                                if (hasOfferOld)
                                {
                                    if ((this.AskPrice.Contains(this.nCenterPrice) && this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0) || (this.BidPrice.Contains(this.nCenterPrice) && this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0) || (this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }

                                this.nCenterPrice = GetDownPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    else if (compressLevel == 2)
                    {
                        if (this.ask_p_min > 0 && this.bid_p_max > 0)
                        {
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (this.nCenterPrice >= this.AskPrice[0] || this.nCenterPrice <= this.BidPrice[0] || this.nCenterPrice == this.tradingPrice)
                                {
                                    break;
                                }

                                this.nCenterPrice = GetDownPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    else if (compressLevel == 3)
                    {
                        if (this.ask_p_max > 0 && this.ask_p_min > 0 && this.bid_p_max > 0 && this.bid_p_min > 0)
                        {
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                    && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice)))
                                {
                                    break;
                                }

                                if (hasOfferOld)
                                {
                                    if ((this.AskPrice.Contains(this.nCenterPrice) && this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0) || (this.BidPrice.Contains(this.nCenterPrice) && this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0) || (this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }

                                this.nCenterPrice = GetDownPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }

                        if (this.ask_p_min > 0 && this.bid_p_max > 0)
                        {
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (this.nCenterPrice >= this.AskPrice[0] || this.nCenterPrice <= this.BidPrice[0] || this.nCenterPrice == this.tradingPrice)
                                {
                                    break;
                                }

                                this.nCenterPrice = GetDownPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    // The rows are rebuilt around the centre found by the search.
                    UpdateListPriceUnit(this.nCenterPrice, this.SubedSymbol);
                }
                else if (nCount > 0)
                {
                    // The upward branch mirrors the downward one, using GetUpPrice for each step.
                    this.nCenterPrice = GetUpPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);

                    bool hasOfferOld = true;

                    if (this.AskPrice[1] == 0 || this.AskPrice[1] < 0)
                    {
                        if (this.BidPrice[1] == 0 || this.BidPrice[1] < 0)
                        {
                            hasOfferOld = false;
                        }
                    }

                    if (compressLevel == 1)
                    {
                        if (this.ask_p_max > 0 && this.ask_p_min > 0 && this.bid_p_max > 0 && this.bid_p_min > 0)
                        {
                            int retryCount = 0;
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (retryCount > 100)
                                {
                                    break;
                                }

                                if (hasOfferOld)
                                {
                                    // Because && binds tighter than ||, this reads as (outside
                                    // both ranges) or (ask price with volume) or (bid price with
                                    // volume). These are the same stop cases as the downward
                                    // search, written as one condition.
                                    if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                        && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice))
                                        ||
                                        (this.AskPrice.Contains(this.nCenterPrice) && this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0)
                                        ||
                                        (this.BidPrice.Contains(this.nCenterPrice) && this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                        && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice))
                                        ||
                                        (this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0)
                                        ||
                                        (this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }
                                this.nCenterPrice = GetUpPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    else if (compressLevel == 2)
                    {
                        // Level 2 upward has the same stop rule: the centre reaches the best ask
                        // or best bid, or equals the trade price.
                        if (this.ask_p_min > 0 && this.bid_p_max > 0)
                        {
                            int retryCount = 0;
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (retryCount > 100)
                                {
                                    break;
                                }

                                if (this.nCenterPrice >= this.AskPrice[0] || this.nCenterPrice <= this.BidPrice[0] || this.nCenterPrice == this.tradingPrice)
                                {
                                    break;
                                }
                                
                                this.nCenterPrice = GetUpPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    else if (compressLevel == 3)
                    {
                        if (this.ask_p_max > 0 && this.ask_p_min > 0 && this.bid_p_max > 0 && this.bid_p_min > 0)
                        {
                            int retryCount = 0;
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (retryCount > 100)
                                {
                                    break;
                                }

                                if (hasOfferOld)
                                {
                                    if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                        && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice))
                                        ||
                                        (this.AskPrice.Contains(this.nCenterPrice) && this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0)
                                        ||
                                        (this.BidPrice.Contains(this.nCenterPrice) && this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (((this.ask_p_max < this.nCenterPrice) || (this.ask_p_min > this.nCenterPrice))
                                        && ((this.bid_p_max < this.nCenterPrice) || (this.bid_p_min > this.nCenterPrice))
                                        ||
                                        (this.AskPriceVolume.ContainsKey(this.nCenterPrice) && this.AskPriceVolume[this.nCenterPrice] > 0)
                                        ||
                                        (this.BidPriceVolume.ContainsKey(this.nCenterPrice) && this.BidPriceVolume[this.nCenterPrice] > 0))
                                    {
                                        break;
                                    }
                                }

                                this.nCenterPrice = GetUpPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }

                        if (this.ask_p_min > 0 && this.bid_p_max > 0)
                        {
                            int retryCount = 0;
                            while (this.nCenterPrice != long.MinValue)
                            {
                                if (retryCount > 100)
                                {
                                    break;
                                }

                                if (this.nCenterPrice >= this.AskPrice[0] || this.nCenterPrice <= this.BidPrice[0] || this.nCenterPrice == this.tradingPrice)
                                {
                                    break;
                                }

                                this.nCenterPrice = GetUpPrice(this.SubedSymbol, this.nCenterPrice, WheelScrollLine * nMergeTick);
                                continue;
                            }
                        }
                    }
                    UpdateListPriceUnit(this.nCenterPrice, this.SubedSymbol);
                } 
                else
                {
                    // A zero count rebuilds at the current centre without moving it, which is the
                    // default when called with no argument.
                    UpdateListPriceUnit(this.nCenterPrice, this.SubedSymbol);
                }

                // The rebuild must finish before quantities, book volumes and colours are written
                // onto the new rows.
                UpdateListQty();

                UpdateBidAskList(this.SubedSymbol, this.AskPriceVolume, this.BidPriceVolume);
                // nGridDataCount is refreshed from the rebuilt collection. UpdateListTradePrice
                // uses it for its middle-index and row calculations.
                nGridDataCount = this.QuoteDataGridItemsSource.Count();

                UpdateListColor(false);
                UpdateBidAskGrid();

                return true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            // Reached only after an exception has been logged; it still reports true, so the wheel
            // event is marked handled.
            return true;
        }

        #endregion ResetListForPrice
        /// <summary>
        /// Reads the price keys of the ask and bid volume dictionaries and stores each side's
        /// highest and lowest price. A side with no keys gets 0 for both, so ask volumes at 101 and
        /// 103 give ask_p_max 103 and ask_p_min 101.
        /// </summary>
        private void GetBidAskMaxMinPrice()
        {
            List<long> plist = this.AskPriceVolume.Keys.ToList();
            this.ask_p_max = plist.Count > 0 ? plist.Max() : 0;
            this.ask_p_min = plist.Count > 0 ? plist.Min() : 0;
            plist = this.BidPriceVolume.Keys.ToList();
            this.bid_p_max = plist.Count > 0 ? plist.Max() : 0;
            this.bid_p_min = plist.Count > 0 ? plist.Min() : 0;
        }
    }
}
