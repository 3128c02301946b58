/*
 * Lays out a price-ladder grid around a centre price and keeps its rows in step with order-book
 * depth and the last trade. UpdateListPriceUnit fills QuoteDataGridItemsSource outward from the
 * middle row. For each candidate price it asks CheckCompressLevel whether that price gets a row,
 * then calls UpdateListTradePrice to pin the trade price into the top or bottom three rows once it
 * reaches an edge. Mouse-wheel input goes through ResetDatagrid, which moves nCenterPrice by
 * WheelScrollLine × nMergeTick, skips levels the compression rules would hide, clamps to the price
 * limits and rebuilds the ladder. GetBidAskMaxMinPrice must run before any compression check,
 * because those checks read the ask and bid min/max fields it sets. Prices travel as long values
 * scaled by 10^10, and long.MinValue marks an unset price or a blank row.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Properties;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FlashOrderBox.Views
{
    /// <summary> Interaction logic for FlashOrderBox.xaml </summary>
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        /// <summary>
        /// Rewrites Price and PriceLong of every row so the middle row shows centerPrice, the rows
        /// above it step upward and the rows below it step downward, one nMergeTick move per step.
        /// Levels outside the limits become blank rows. When the rows exist but are fewer than the
        /// middle index needs, it sets bNotYetSetPriceList and returns without touching any row.
        /// </summary>
        private void UpdateListPriceUnit(long centerPrice, string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;
            try
            {
                // Cleared first, so it stays false on every exit except the too-few-rows return
                // below.
                bNotYetSetPriceList = false;
                if (QuoteDataGridItemsSource == null)
                    return;
                // Bounds the downward pass; the last row written is total - 1.
                int total = QuoteDataGridItemsSource.Count();

                // long.MinValue means there is no centre price yet; returning here leaves
                // isFirstSetPrice unchanged and skips the trade-price pass.
                if (centerPrice == long.MinValue)
                {
                    return;
                }
                isFirstSetPrice = false;
                long nPre = centerPrice;
                // Defaults allow anything from one tick upward with no upper bound. For TAS
                // instruments the limit strings replace both bounds, and TryParse writes 0 into a
                // bound whose string does not parse.
                decimal lower = ticksize, upper = decimal.MaxValue;
                string strDisplay = "";
                int nHalf = 0;
                if (IsTAS)
                {
                    decimal.TryParse(strUpperLimitPrice, out upper);
                    decimal.TryParse(strLowerLimitPrice, out lower);
                }
                var nPreDisplay = QuoteAPI.TCoreConvertToDisplay(Symbol, nPre);
                // Middle row index: 20 rows give 20/2 - 1 = 9, so 9 rows sit above the centre and
                // 10 below; 21 rows give (21+1)/2 - 1 = 10, the exact middle.
                if (nGridDataCount % 2 == 0)
                {
                    nHalf = nGridDataCount / 2;
                }
                else
                {
                    nHalf = (nGridDataCount + 1) / 2;
                }
                nHalf--;
                // Refreshes ask_p_max, ask_p_min, bid_p_max and bid_p_min, which
                // CheckCompressLevel reads for every candidate price below.
                GetBidAskMaxMinPrice();

                decimal lmaxValue = (decimal)nPre / (decimal)10000000000;
                // With two rows or fewer nHalf is 0 or less, so neither pass runs and the centre
                // row is not written either; only UpdateListTradePrice acts.
                if (nHalf > 0)
                {
                    int ii = 0;
                    // Returning here also skips UpdateListTradePrice, so no trade-price pinning
                    // happens on this call.
                    if (QuoteDataGridItemsSource.Count <= nHalf)   // for data grid item is not instatiated yet
                    {
                        bNotYetSetPriceList = true;
                        return;
                    }
                    QuoteDataGridItemsSource[nHalf].Price = ConvertToDisplay2(symbol, nPre, true, digit_len);
                    QuoteDataGridItemsSource[nHalf].PriceLong = nPre;
                    long ll = nPre;
                    // Upward pass. ll moves up one nMergeTick step on every turn, but i moves to
                    // the next row only when CheckCompressLevel accepts the price. Hidden levels
                    // therefore take no row, and the loop runs until nHalf prices have been
                    // accepted.
                    for (int i = nHalf - 1; i >= 0;)
                    {
                        ++ii;
                        ll = GetUpPrice(symbol, ll, nMergeTick);
                        strDisplay = ConvertToDisplay2(symbol, ll, true, digit_len);
                        // Converts the scaled long back to a price for the limit test; for
                        // example, 1,234,500,000,000 becomes 123.45.
                        decimal lvalue = (decimal)ll / (decimal)10000000000;
                        if (CheckCompressLevel(ll))
                        {
                            // A price past the upper limit still uses up its row as a blank entry,
                            // so a ladder near the limit shows empty rows at the top rather than
                            // stopping short.
                            if ((lvalue == (decimal) long.MinValue || (upper != (decimal) long.MinValue && lvalue > upper)) || (lower != (decimal) long.MinValue && lvalue < lower))
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = strDisplay;
                                QuoteDataGridItemsSource[i].PriceLong = ll;
                            }
                            --i;
                        }
                    }
                    ll = nPre;
                    // Downward pass mirrors the upward one, from the row under the centre to the
                    // last row. Prices below the lower limit (one tick unless TAS limits apply)
                    // become blank rows.
                    for (int i = nHalf + 1; i <= total - 1;)
                    {
                        ++ii;
                        ll = GetDownPrice(symbol, ll, nMergeTick);
                        strDisplay = ConvertToDisplay2(symbol, ll, true, digit_len);
                        decimal lvalue = (decimal)ll / (decimal)10000000000;
                        // The same compression rule as above: a rejected level costs a price step
                        // but no row.
                        if (CheckCompressLevel(ll))
                        {
                            if ((lvalue == (decimal) long.MinValue || (upper != (decimal) long.MinValue && lvalue > upper)) || (lower != (decimal) long.MinValue && lvalue < lower))
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = strDisplay;
                                QuoteDataGridItemsSource[i].PriceLong = ll;
                            }
                            ++i;
                        }
                    }
                }

                // Runs after both passes, so its checks of row 1 and row N-3 see the prices just
                // written.
                UpdateListTradePrice();
            }
            catch (Exception ex)
            {
                // Any failure during layout is logged; rows written before the exception keep
                // their new values.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Decides whether a price gets a ladder row under compressLevel. At 0 every price is
        /// shown. At 1, a price inside the range of known ask or bid prices needs positive volume
        /// there. At 2, prices strictly between best bid and best ask are hidden. At 3, both rules
        /// must pass. The last trade price is always shown.
        /// </summary>
        private bool CheckCompressLevel(long p_long)
        {
            bool ret = false;
            try
            {
                // hasL5 turns false only when the second ask and the second bid are both 0 or
                // long.MinValue. With that depth present, a level must also appear in the AskPrice
                // or BidPrice array. Without it, positive volume in the dictionaries is enough. An
                // empty AskPrice leaves hasL5 true.
                bool hasL5 = true;
                if (AskPrice.Length > 0)
                {
                    if (AskPrice[1] == 0 || AskPrice[1] == long.MinValue)
                    {
                        if (BidPrice.Length > 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] == long.MinValue)
                            {
                                hasL5 = false;
                            }
                        }
                    }
                }
                if (compressLevel == 0)
                {
                    ret = true;
                }
                else if (compressLevel == 1)
                {
                    // GetBidAskMaxMinPrice stores 0 for a side with no entries, so if either side
                    // is empty this rule shows every price.
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        // For example, with asks 100.05–100.09 and bids 99.96–100.00, 100.07 lies
                        // in the ask range and needs volume > 0, while 100.02 lies outside both
                        // ranges and is shown.
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (hasL5)
                            {
                                if ((AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    ret = true;
                                }
                            }
                            else
                            {
                                if ((AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    ret = true;
                                }
                            }
                        }
                        else
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else if (compressLevel == 2)
                {
                    // Needs a best ask and a best bid; otherwise every price passes.
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        // AskPrice[0] and BidPrice[0] act as best ask and best bid. With bid
                        // 100.00 and ask 100.05 on a 0.01 tick, 100.01 through 100.04 are rejected
                        // unless one of them equals tradingPrice.
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else if (compressLevel == 3)
                {
                    // b1 holds the level-1 result and b2 the level-2 result; level 3 shows a price
                    // only when both pass.
                    bool b1 = false, b2 = false;
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (hasL5)
                            {
                                if ((AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    b1 = true;
                                }
                            }
                            else
                            {
                                if ((AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    b1 = true;
                                }
                            }
                        }
                        else
                        {
                            b1 = true;
                        }
                    }
                    else
                    {
                        b1 = true;
                    }

                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            b2 = true;
                        }
                    }
                    else
                    {
                        b2 = true;
                    }
                    ret = b1 && b2;
                }
                // Applied after every level, so the last trade price always gets a row.
                if (p_long == tradingPrice)
                {
                    ret = true;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // ret is assigned only after the array and dictionary reads that can throw, so a
            // logged exception makes this return false.
            return ret;
        }

        /// <summary>
        /// When the last trade reaches an edge of the ladder, rewrites three rows there to show it.
        /// At the top, rows 0–2 hold the level above, the trade and the level below. At the bottom,
        /// the last three rows hold the same in reverse. It also colours the inner row of that
        /// group and sets bPriceUp or bPriceDown. Near a price limit the trade takes the outermost
        /// row and the other two step inward.
        /// </summary>
        private void UpdateListTradePrice()
        {
            try
            {
                // Needs both a centre and a trade price; otherwise rows and flags are left as they
                // are.
                if (nCenterPrice == long.MinValue || tradingPrice == long.MinValue)
                {
                    return;
                }

                // Cleared here, before the offset checks below read them.
                bOnOrder = false; bUnderOrder = false;
                long nPriceDownNext = long.MinValue, nPriceUpNext = long.MinValue, nTradePrice = long.MinValue;
                long lupper = long.MinValue, llower = long.MinValue;
                string strText = "";
                // Used for the bottom-row indexes; for 20 rows the bottom group is rows 19, 18 and
                // 17.
                int total = QuoteDataGridItemsSource.Count();

                // Converts the limit strings to the same scaled long form as row prices so they
                // compare directly with nTradePrice.
                lupper = TCoreAPI.Util.ConvertToTrade(Symbol, strUpperLimitPrice);
                llower = TCoreAPI.Util.ConvertToTrade(Symbol, strLowerLimitPrice);

                int nHalf = 0;
                if (nGridDataCount % 2 == 0)
                {
                    nHalf = nGridDataCount / 2;
                }
                else
                {
                    nHalf = (nGridDataCount + 1) / 2;
                }
                nHalf--;
                // For 20 rows nHalf is 9, so both calls step 9 counts from the centre: (20 - 9 -
                // 1) - 1 = 9 down and (9 - 1) + 1 = 9 up. These are the boundary prices used for
                // colouring below.
                nPriceDownNext = GetDownPrice(Symbol, nCenterPrice, (nGridDataCount - nHalf - 1) - 1);
                nPriceUpNext = GetUpPrice(Symbol, nCenterPrice, (nHalf - 1) + 1);
                bool bTradePriceAfterBtnDown = false, bTradePriceAfterBtnUp = false;
                if (tradingPrice != long.MinValue)
                {
                    QuoteAPI.TCoreConvertToDisplay(Symbol, tradingPrice);
                    nTradePrice = tradingPrice;
                    // Row 1 holds the second-highest price, so a trade at or above it has reached
                    // the top. A blank row 1 never counts.
                    if (QuoteDataGridItemsSource.Count() > 1 && QuoteDataGridItemsSource[1].PriceLong <= nTradePrice && QuoteDataGridItemsSource[1].PriceLong != long.MinValue)
                    {
                        bTradePriceAfterBtnUp = true;
                    }
                    // Row N-3 is third from the bottom (row 17 of 20), so a trade at or below it
                    // has reached the bottom edge.
                    if (nGridDataCount >= 3 && QuoteDataGridItemsSource.Count() > (nGridDataCount - 3) && QuoteDataGridItemsSource[(nGridDataCount - 3)].PriceLong >= nTradePrice)
                    {
                        bTradePriceAfterBtnDown = true;
                    }

                }
                var a = GetDownPrice(Symbol, tradingPrice, 1);
                var b = GetUpPrice(Symbol, tradingPrice, 1);
                if (nTradePrice <= nPriceDownNext)
                {
                    bPriceDown = true;
                }
                else
                {
                    bPriceDown = false;
                }
                if (nTradePrice >= nPriceUpNext)
                {
                    bPriceUp = true;
                }
                else
                {
                    bPriceUp = false;
                }

                // With no rows there is nothing to rewrite.
                if (QuoteDataGridItemsSource.Count() == 0)
                {
                    return;
                }
                if (bTradePriceAfterBtnDown)
                {
                    // tradeModeSellOffset shifts the bottom group up one row when bUnderOrder is
                    // set, so the last row is left alone.
                    int tradeModeSellOffset = 0;
                    if (bUnderOrder)
                    {
                        tradeModeSellOffset = 1;
                    }
                    // Above the lower limit the trade goes in the second-to-last row with one
                    // nMergeTick level on each side. For example, with 20 rows, trade 100.00 and a
                    // 0.01 step, row 19 shows 99.99, row 18 shows 100.00 and row 17 shows 100.01.
                    if (nTradePrice > llower)
                    {
                        strText = ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        // Each write needs the index to exist and to be above 0, so row 0 is never
                        // overwritten from this side.
                        if (QuoteDataGridItemsSource.Count() > (total - 1 - tradeModeSellOffset) && total - 1 - tradeModeSellOffset > 0)
                        {
                            QuoteDataGridItemsSource[total - 1 - tradeModeSellOffset].Price = strText;
                            QuoteDataGridItemsSource[total - 1 - tradeModeSellOffset].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);
                        }
                        strText = ConvertToDisplay2(Symbol, tradingPrice, true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (total - 2 - tradeModeSellOffset) && total - 2 - tradeModeSellOffset > 0)
                        {
                            QuoteDataGridItemsSource[total - 2 - tradeModeSellOffset].Price = strText;
                            QuoteDataGridItemsSource[total - 2 - tradeModeSellOffset].PriceLong = tradingPrice;
                        }
                        strText = ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (total - 3 - tradeModeSellOffset) && total - 3 - tradeModeSellOffset > 0)
                        {
                            QuoteDataGridItemsSource[total - 3 - tradeModeSellOffset].Price = strText;
                            QuoteDataGridItemsSource[total - 3 - tradeModeSellOffset].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);
                        }
                    }
                    else
                    {
                        // At or below the lower limit nothing is shown beneath the trade: it takes
                        // the last row, and the two rows above show one and two merge steps
                        // higher.
                        strText = ConvertToDisplay2(Symbol, tradingPrice, true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (total - 1) && total - 1 > 0)
                        {
                            QuoteDataGridItemsSource[total - 1].Price = strText;
                            QuoteDataGridItemsSource[total - 1].PriceLong = tradingPrice;
                        }
                        strText = ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (total - 2) && total - 2 > 0)
                        {
                            QuoteDataGridItemsSource[total - 2].Price = strText;
                            QuoteDataGridItemsSource[total - 2].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);
                        }
                        strText = ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, 2 * nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (total - 3) && total - 3 > 0)
                        {
                            QuoteDataGridItemsSource[total - 3].Price = strText;
                            QuoteDataGridItemsSource[total - 3].PriceLong = GetUpPrice(Symbol, tradingPrice, 2 * nMergeTick);
                        }
                    }
                    // The top row of the bottom group gets CenterLineColor.Price in Color_Up while
                    // nPriceDownNext is still above the lower limit, and Normal otherwise.
                    if (nPriceDownNext > llower)
                    {
                        if (total - 3 - tradeModeSellOffset > 0 && QuoteDataGridItemsSource.Count() > (total - 3 - tradeModeSellOffset))
                        {
                            QuoteDataGridItemsSource[total - 3 - tradeModeSellOffset].Color_Up = (int)CenterLineColor.Price;
                        }
                    }
                    else
                    {
                        if (total - 3 - tradeModeSellOffset > 0 && QuoteDataGridItemsSource.Count() > (total - 3 - tradeModeSellOffset))
                        {
                            QuoteDataGridItemsSource[total - 3 - tradeModeSellOffset].Color_Up = (int)CenterLineColor.Normal;
                        }
                    }
                    // Forced true whenever the bottom group was rewritten, whatever the earlier
                    // comparison gave.
                    bPriceDown = true;
                }
                else
                {
                    // The trade is away from the bottom edge, so any Color_Up left by an earlier
                    // pass is cleared on the row the offset would have used.
                    if (bUnderOrder)
                    {
                        if (total - 4 > 0 && QuoteDataGridItemsSource.Count() > (total - 4))
                        {
                            QuoteDataGridItemsSource[total - 4].Color_Up = (int)CenterLineColor.Normal;
                        }
                    }
                    else
                    {
                        if (total - 3 > 0 && QuoteDataGridItemsSource.Count() > (total - 3))
                        {
                            QuoteDataGridItemsSource[total - 3].Color_Up = (int)CenterLineColor.Normal;
                        }
                    }
                    bPriceDown = false;
                }

                if (bTradePriceAfterBtnUp)
                {
                    // BtnOffset shifts the top group down one row when bOnOrder is set.
                    int BtnOffset = 0;
                    if (bOnOrder)
                    {
                        BtnOffset = 1;
                    }
                    // Below the upper limit the trade goes in row 1 (plus offset), with one merge
                    // step above it in row 0 and one below it in row 2.
                    if (nTradePrice < lupper)
                    {
                        strText = ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (0 + BtnOffset))
                        {
                            QuoteDataGridItemsSource[0 + BtnOffset].Price = strText;
                            QuoteDataGridItemsSource[0 + BtnOffset].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);
                        }
                        strText = ConvertToDisplay2(Symbol, tradingPrice, true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (1 + BtnOffset))
                        {
                            QuoteDataGridItemsSource[1 + BtnOffset].Price = strText;
                            QuoteDataGridItemsSource[1 + BtnOffset].PriceLong = tradingPrice;
                        }
                        strText = ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (2 + BtnOffset))
                        {
                            QuoteDataGridItemsSource[2 + BtnOffset].Price = strText;
                            QuoteDataGridItemsSource[2 + BtnOffset].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);
                        }
                    }
                    else
                    {
                        // At or above the upper limit the trade takes row 0, and rows 1 and 2 show
                        // one and two merge steps lower. Both of those writes need more than two
                        // rows, so a two-row grid gets only row 0 here.
                        strText = QuoteAPI.TCoreConvertToDisplay(Symbol, tradingPrice);
                        strText = ConvertToDisplay2(Symbol, tradingPrice, true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > 0)
                        {
                            QuoteDataGridItemsSource[0].Price = strText;
                            QuoteDataGridItemsSource[0].PriceLong = tradingPrice;
                        }
                        strText = ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (2))
                        {
                            QuoteDataGridItemsSource[1].Price = strText;
                            QuoteDataGridItemsSource[1].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);
                        }
                        strText = ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, 2 * nMergeTick), true, digit_len);
                        if (QuoteDataGridItemsSource.Count() > (2))
                        {
                            QuoteDataGridItemsSource[2].Price = strText;
                            QuoteDataGridItemsSource[2].PriceLong = GetDownPrice(Symbol, tradingPrice, 2 * nMergeTick);
                        }
                    }
                    // Row 2 (plus offset) gets CenterLineColor.Price in Color_Down while
                    // nPriceUpNext is still below the upper limit, and Normal otherwise.
                    if (nPriceUpNext < lupper)
                    {
                        if (QuoteDataGridItemsSource.Count() > (2 + BtnOffset))
                        {
                            QuoteDataGridItemsSource[2 + BtnOffset].Color_Down = (int)CenterLineColor.Price;
                        }
                    }
                    else
                    {
                        if (QuoteDataGridItemsSource.Count() > (2 + BtnOffset))
                        {
                            QuoteDataGridItemsSource[2 + BtnOffset].Color_Down = (int)CenterLineColor.Normal;
                        }
                    }

                    bPriceUp = true;
                }
                else
                {
                    // The trade is away from the top edge, so any Color_Down left by an earlier
                    // pass is cleared on row 3 or row 2.
                    if (bOnOrder)
                    {
                        if (QuoteDataGridItemsSource.Count() > 3)
                        {
                            QuoteDataGridItemsSource[3].Color_Down = (int)CenterLineColor.Normal;
                        }
                    }
                    else
                    {
                        if (QuoteDataGridItemsSource.Count() > 2)
                        {
                            QuoteDataGridItemsSource[2].Color_Down = (int)CenterLineColor.Normal;
                        }
                    }
                    bPriceUp = false;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Sets Color_CenterLine on each row, marking the row whose price equals
        /// last_centerLinePrice. When that price falls between two rows, the row just above the gap
        /// is marked instead.
        /// </summary>
        private void ShowCenterLine(bool useNewPrice)
        {
            try
            {
                // 0 counts as never set, so the first call seeds it from centerLinePrice; this
                // method does not change it after that.
                if (last_centerLinePrice == 0)
                {
                    last_centerLinePrice = centerLinePrice;
                }
                // The loop stops two rows short of the end, so the last two rows keep whatever
                // Color_CenterLine they already had.
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 2; i++)
                {
                    QuoteDataViewModel row = QuoteDataGridItemsSource[i];
                    QuoteDataViewModel nextRow = QuoteDataGridItemsSource[i + 1];
                    // Blank rows and an unset centre-line price always get the normal colour.
                    if (row.PriceLong == long.MinValue || last_centerLinePrice == long.MinValue)
                    {
                        row.Color_CenterLine = (int)CenterLineColor.Normal;
                        continue;
                    }
                    long p1 = row.PriceLong;
                    long p2 = nextRow.PriceLong;
                    // For example, with rows 100.05 and 100.03 and a centre line of 100.04, the
                    // 100.05 row is marked. A blank next row has PriceLong long.MinValue, lower
                    // than any price, so the row above it is marked whenever its own price is
                    // above the line.
                    if (p1 == last_centerLinePrice)
                    {
                        row.Color_CenterLine = (int)CenterLineColor.TradePrice;
                    }
                    else if (p1 > last_centerLinePrice && p2 < last_centerLinePrice)
                    {
                        row.Color_CenterLine = (int)CenterLineColor.TradePrice;
                    }
                    else
                    {
                        row.Color_CenterLine = (int)CenterLineColor.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handles the wheel before the DataGrid scrolls. It clears the selection and closes any
        /// open changeOrderWin, then passes e.Delta to ResetDatagrid, which uses only its sign. A
        /// positive delta (wheel turned away from the user) moves the ladder up. Setting Handled
        /// keeps the grid from also scrolling its own rows.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                myDataGrid.SelectedIndex = -1;
                if (Symbol == "" || TradeAPI == null || nCenterPrice == long.MinValue)
                    return;
                if (changeOrderWin != null)
                    changeOrderWin.Close();
                if (ResetDatagrid(e.Delta))
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Moves nCenterPrice one wheel step of WheelScrollLine × nMergeTick in the direction of
        /// nCount's sign. It keeps stepping while the compression rules would hide the new centre,
        /// then clamps to the limits and rebuilds the ladder. Zero rebuilds at the current centre.
        /// Returns false only from the guard; otherwise true, even after a logged exception.
        /// </summary>
        private bool ResetDatagrid(int nCount = 0)
        {
            try
            {
                if (Symbol == "" || TradeAPI == null || nCenterPrice == long.MinValue)
                    return false;
                // Limit bounds mirror UpdateListPriceUnit. The long versions used for clamping are
                // scaled by 10^10, so a 0.01 tick gives 100,000,000; without TAS there is no upper
                // clamp.
                decimal lower = ticksize, upper = decimal.MaxValue;
                int nHalf = 0;
                long llowerPrice = (long)(ticksize * 10000000000m);
                long lupperPrice = long.MaxValue;
                if (IsTAS)
                {
                    decimal.TryParse(strUpperLimitPrice, out upper);
                    decimal.TryParse(strLowerLimitPrice, out lower);
                    lupperPrice = (long)(upper * 10000000000m);
                    llowerPrice = (long)(lower * 10000000000m);
                }
                if (nGridDataCount % 2 == 0)
                {
                    nHalf = nGridDataCount / 2;
                }
                else
                {
                    nHalf = (nGridDataCount + 1) / 2;
                }
                nHalf--;
                GetBidAskMaxMinPrice();
                // The centre as a decimal price, checked against the limits before any move.
                decimal lvalue = (decimal)nCenterPrice / (decimal)10000000000;
                if (nCount < 0)
                {
                    // Moves down only while the centre is above the lower limit; at the limit the
                    // centre stays and only the bid/ask refresh below runs.
                    if (lvalue > lower || lower == (decimal)long.MinValue)
                    {
                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                        // hassup follows the same rule as hasL5 in CheckCompressLevel, except that
                        // any negative value also counts as empty.
                        bool hassup = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                hassup = false;
                            }
                        }

                        // Level 1: keeps stepping down while the centre lies inside the ask or bid
                        // range with no volume there. It stops once outside both ranges, on a
                        // level with volume, or when GetDownPrice returns long.MinValue. The
                        // downward walks have no pass limit.
                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                    {
                                        break;
                                    }
                                    if (hassup)
                                    {
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                        || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                       || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 2)
                        {
                            // Level 2: from inside the spread, stepping down stops at or below the
                            // best bid, or on the trade price.
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        else if (compressLevel == 3)
                        {
                            // Level 3 runs the level-1 walk and then the level-2 walk, one after
                            // the other.
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                    {
                                        break;
                                    }
                                    if (hassup)
                                    {
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                        || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                       || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }

                        // Clamps the centre to the lower limit; a negative llowerPrice disables
                        // the clamp.
                        if (llowerPrice >= 0 && nCenterPrice < llowerPrice)
                        {
                            nCenterPrice = llowerPrice;
                        }

                        // Rebuilds every row around the new centre, which also re-pins the trade
                        // price.
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                    }
                }
                else if (nCount > 0)
                {
                    // Moves up only while below the upper limit; without TAS, upper is
                    // decimal.MaxValue, so this always holds.
                    if (lvalue < upper || upper == (decimal)long.MinValue)
                    {
                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                        bool hassup = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                hassup = false;
                            }
                        }

                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                // sa caps the upward walk: the check sa++ > 100 first fires on the
                                // 102nd pass, so at most 101 steps are taken.
                                int sa = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (sa++ > 100)
                                        break;
                                    if (hassup)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                        {
                                            break;
                                        }
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                        || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                        {
                                            break;
                                        }
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                       || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 2)
                        {
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int sa = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    // Level 2 upward: stops at or above the best ask, on the trade
                                    // price, or at the pass cap.
                                    if (sa++ > 100 || nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        else if (compressLevel == 3)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                int sa = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (sa++ > 100)
                                        break;
                                    if (hassup)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                        {
                                            break;
                                        }
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                        || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice))
                                        {
                                            break;
                                        }
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0)
                                       || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0))
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                            // Second half of level 3: a spread walk with its own counter, so it
                            // can take another 101 steps.
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int sa = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (sa++ > 100 || nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        // Clamps to the upper limit; without TAS lupperPrice is long.MaxValue and
                        // the clamp never fires.
                        if (lupperPrice >= 0 && nCenterPrice > lupperPrice)
                        {
                            nCenterPrice = lupperPrice;
                        }

                        UpdateListPriceUnit(nCenterPrice, Symbol);
                    }
                }
                else
                {
                    // A zero delta leaves the centre where it is and just lays the rows out again.
                    UpdateListPriceUnit(nCenterPrice, Symbol);
                }
                // Refreshes the bid/ask data against the rows just rewritten, then the grid's
                // bid/ask view.
                UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);

                UpdateBidAskGrid();
                return true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // Reached only after a logged exception; returning true still marks the wheel event as
            // handled.
            return true;
        }

        /// <summary>
        /// Takes one key snapshot per side, so each side's max and min come from the same set of
        /// prices. An empty side stores 0, which the compression checks treat as no data. It must
        /// run before CheckCompressLevel or the wheel walks so they compare against current depth.
        /// </summary>
        private void GetBidAskMaxMinPrice()
        {
            try
            {
                List<long> keys = AskPriceVolume.Keys.ToList();
                ask_p_max = keys.Count > 0 ? keys.Max() : 0;
                ask_p_min = keys.Count > 0 ? keys.Min() : 0;
                keys = BidPriceVolume.Keys.ToList();
                bid_p_max = keys.Count > 0 ? keys.Max() : 0;
                bid_p_min = keys.Count > 0 ? keys.Min() : 0;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

    }
}
