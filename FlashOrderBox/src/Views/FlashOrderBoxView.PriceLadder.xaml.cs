/*
 * Builds and scrolls a vertical price ladder whose rows in QuoteDataGridItemsSource run from the
 * highest price at index 0 down to the lowest. UpdateListPriceUnit writes the centre price into
 * the middle row. It then steps outward one price level at a time, and CheckCompressLevel decides
 * which levels get a row. UpdateListTradePrice then pins the last trade near the top or bottom
 * edge when it has drifted there. ResetDatagrid, driven by the mouse wheel, moves nCenterPrice,
 * skips hidden levels the same way, and rebuilds the ladder. GetBidAskMaxMinPrice must refresh the
 * ask/bid min and max fields before any compression test reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region UpdateData
        /// <summary>
        /// Fills every row's Price text and PriceLong from a centre price. Rows above the centre
        /// take successively higher prices from GetUpPrice, and rows below take lower ones from
        /// GetDownPrice, each step being nMergeTick. A level that CheckCompressLevel rejects takes
        /// no row, so the price keeps stepping while the row index waits. Rows whose price falls
        /// outside the limit range get an empty string and long.MinValue. The trade-price overlay
        /// is applied last.
        /// </summary>
        private void UpdateListPriceUnit(long centerPrice, string symbol)//更新DataGridItemSource 
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            try
            {
                // Cleared on entry and set back to true only when the grid has fewer rows than the
                // centre index needs, so a caller can tell the ladder was not built.
                bNotYetSetPriceList = false;
                if (QuoteDataGridItemsSource==null)
                {
                    return;
                }
                // Taken once, so the downward walk is bounded by the row count at entry rather
                // than by nGridDataCount.
                int PriceRowCount = QuoteDataGridItemsSource.Count();

                // long.MinValue is the "no price yet" sentinel used throughout this ladder;
                // nothing is written until a real centre exists.
                if (centerPrice == long.MinValue)
                {
                    return;
                }
                isFirstSetPrice = false;
                long strCenter = centerPrice;
                // Without limit data the range is one tick up to decimal.MaxValue, so only prices
                // below one tick are blanked in the non-spread check.
                decimal lower = this.ticksize;
                decimal upper = decimal.MaxValue;
                string strConverted = "";

                int CenterIndex = 0;
                // decimal.TryParse writes 0 into its out argument when parsing fails. If a limit
                // string does not parse, that bound becomes 0 instead of keeping the default.
                if (IsTAS)
                {
                    decimal.TryParse(strUpperLimitPrice, out upper);
                    decimal.TryParse(strLowerLimitPrice, out lower);
                }

                QuoteAPI.TCoreConvertToDisplay(this.Symbol, strCenter);
                // Middle row, counted from the top. For 21 rows it is (21+1)/2 = 11, minus 1 =
                // index 10, the exact middle. For 20 rows it is 20/2 = 10, minus 1 = index 9, the
                // upper of the two middle rows. UpdateListTradePrice and ResetDatagrid repeat the
                // same formula.
                if (nGridDataCount % 2 == 0)
                {
                    CenterIndex = nGridDataCount / 2;
                }
                else
                {
                    CenterIndex = (nGridDataCount + 1) / 2;
                }
                CenterIndex--;
                m_nCenter = CenterIndex;
                // CheckCompressLevel reads ask_p_max/ask_p_min/bid_p_max/bid_p_min, so they are
                // recomputed from the current volume dictionaries before the walk starts.
                GetBidAskMaxMinPrice();
                _ = ((decimal)strCenter) / 10000000000m;
                // CenterIndex is at least 1 only when nGridDataCount is 3 or more. A 1- or 2-row
                // grid gets no prices here, and only the trade-price overlay runs.
                if (CenterIndex > 0)
                {
                    if (QuoteDataGridItemsSource.Count< CenterIndex)
                    {
                        bNotYetSetPriceList = true;
                        return;
                    }
                    // The centre row is written without a compression or limit test, so the
                    // requested centre always appears even if the book would hide it.
                    QuoteDataGridItemsSource[CenterIndex].Price = ConvertToDisplay2(symbol, strCenter, true, digit_len);
                    QuoteDataGridItemsSource[CenterIndex].PriceLong = strCenter;

                    long upperData = centerPrice;
                    int i = CenterIndex - 1;
                    int loopCount = 0;

                    // Upward walk from the row just above the centre to row 0. Each pass advances
                    // the price, but only a shown level consumes a row. With nMergeTick 1 and
                    // level 103 hidden, the rows above a 102 centre read 104, 105, ... instead of
                    // 103, 104, ...
                    while (i >= 0)
                    {
                        loopCount += 1;
                        upperData = GetUpPrice(symbol, upperData, this.nMergeTick);
                        strConverted = ConvertToDisplay2(symbol, upperData, true, digit_len);
                        // Prices are fixed-point longs with ten implied decimals. For example,
                        // 1234500000000 / 10000000000 = 123.45 is the value compared against the
                        // decimal limits.
                        decimal strConverted_converted_up = ((decimal)upperData) / 10000000000m;
                        if (CheckCompressLevel(upperData))
                        {
                            // Spread ladders skip the upper/lower limit test, since a spread price
                            // is not bounded by the instrument's own limits; only the sentinel
                            // blanks a row.
                            if (IsSpread)
                            {
                                if (strConverted_converted_up == long.MinValue)
                                {
                                    QuoteDataGridItemsSource[i].Price = "";
                                    QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Price = strConverted;
                                    QuoteDataGridItemsSource[i].PriceLong = upperData;
                                }
                            }
                            else
                            {
                                //表格中有數字，但已不在可交易範圍內
                                if (strConverted_converted_up == long.MinValue || (upper != long.MinValue && strConverted_converted_up > upper) || (lower != long.MinValue && strConverted_converted_up < lower))
                                {
                                    QuoteDataGridItemsSource[i].Price = "";
                                    QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Price = strConverted;
                                    QuoteDataGridItemsSource[i].PriceLong = upperData;
                                }
                            }
                            // The index moves only inside the CheckCompressLevel branch. A
                            // rejected level leaves i unchanged, and the loop fetches the next
                            // higher price for the same row.
                            i--;
                            if (i < 0)
                            {
                                break;
                            }
                        }
                    }

                    // Mirror of the upward walk. It restarts from the original centre price and
                    // fills rows CenterIndex+1 to PriceRowCount-1 with successively lower levels,
                    // using the same compression and limit rules.
                    upperData = centerPrice;
                    i = CenterIndex + 1;
                    loopCount = 0;
                    while (i <= PriceRowCount - 1)
                    {
                        loopCount += 1;
                        upperData = this.GetDownPrice(symbol, upperData, this.nMergeTick);
                        strConverted = ConvertToDisplay2(symbol, upperData, true, digit_len);
                        decimal strConverted_converted_down = ((decimal)upperData) / 10000000000m;
                        if (CheckCompressLevel(upperData))
                        {
                            if (IsSpread)
                            {
                                if (strConverted_converted_down == long.MinValue)
                                {
                                    QuoteDataGridItemsSource[i].Price = "";
                                    QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Price = strConverted;
                                    QuoteDataGridItemsSource[i].PriceLong = upperData;
                                }
                            }
                            else
                            {
                                if (strConverted_converted_down == long.MinValue || (upper != long.MinValue && strConverted_converted_down > upper) || (lower != long.MinValue && strConverted_converted_down < lower))
                                {
                                    QuoteDataGridItemsSource[i].Price = "";
                                    QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[i].Price = strConverted;
                                    QuoteDataGridItemsSource[i].PriceLong = upperData;
                                }
                            }
                            i++;
                            if (i > PriceRowCount - 1)
                            {
                                break;
                            }
                        }
                    }

                }
                // Runs after the full ladder is laid out, so the trade-price pinning can overwrite
                // edge rows with the latest trade.
                UpdateListTradePrice();
            }
            catch (Exception ex)
            {
                // Any exception stops the fill midway and is only logged, so rows already written
                // keep their new prices and the rest keep the old ones.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Decides whether a price level gets its own ladder row under the current compressLevel.
        /// Level 0 shows every level. Level 1 hides levels inside the ask or bid price range that
        /// carry no volume. Level 2 hides the gap strictly between BidPrice[0] and AskPrice[0].
        /// Level 3 requires both level 1 and level 2 to pass. The trade price is always shown. An
        /// unknown level or an exception yields false.
        /// </summary>
        private bool CheckCompressLevel(long p_long)
        {
            bool result = false;
            try
            {
                // Stays true unless both AskPrice[1] and BidPrice[1] are 0 or long.MinValue. When
                // it is true, a level must also appear in the AskPrice/BidPrice arrays, not just
                // have volume, to count as populated.
                bool bContainsTape = true;
                if (AskPrice.Length >0)
                {
                    if (AskPrice[1] == 0 || AskPrice[1] == long.MinValue)
                    {
                        if (BidPrice.Length > 0)
                        {
                            //尚未收到買一賣一
                            if (BidPrice[1] == 0 || BidPrice[1] == long.MinValue)
                            {
                                bContainsTape = false;
                            }
                        }
                    }
                }
                
                // No compression: every stepped level takes a row.
                if (compressLevel == 0)
                {
                    result = true;
                }
                else if (compressLevel == 1)
                {
                    //確認檔位否落在並列中的範圍內
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        //檔位是否落在並列中的範圍內
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            //BidAskList中是否包含成交歷史
                            if (bContainsTape)
                            {
                                // Inside the ask or bid price range, with both books non-empty:
                                // the level is kept only if it has positive volume on either side.
                                // With tape data present, it must also be listed in the matching
                                // price array.
                                if (AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0 || BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    result = true;
                                }
                            }
                            else
                            {
                                if (AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0 || BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    result = true;
                                }
                            }
                        }
                        else
                        {
                            // Levels outside both volume ranges are always kept, so the ladder
                            // still extends past the book.
                            result = true;
                        }
                    }
                    else
                    {
                        // GetBidAskMaxMinPrice sets a bound to 0 when its dictionary is empty. Any
                        // empty side disables level-1 compression and shows every level.
                        result = true;
                    }
                }
                else if (compressLevel == 2)
                {
                    //確認檔位否落在並列中的範圍內
                    if (ask_p_min > 0  && bid_p_max > 0)
                    {
                        //檔位是否落在並列中的範圍內
                        if ((p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice))
                        {
                            // Level 2 keeps levels at or above AskPrice[0], at or below
                            // BidPrice[0], or equal to the trade price. With BidPrice[0] = 100 and
                            // AskPrice[0] = 105, levels 101 to 104 are hidden unless one of them
                            // is tradingPrice.
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }

                }
                else if (compressLevel == 3)
                {
                    // Level 3 computes the level-1 verdict into bType1 and the level-2 verdict
                    // into bType2. Each is true whenever its own data is missing.
                    bool bType1 = false;
                    bool bType2 = false;

                    //確認檔位否落在並列中的範圍內-------------------
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        //檔位是否落在並列中的範圍內
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            //BidAskList中是否包含成交歷史
                            if (bContainsTape)
                            {
                                if (AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0 || BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bType1 = true;
                                }
                            }
                            else
                            {
                                if (AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0 || BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bType1 = true;
                                }
                            }
                        }
                        else
                        {
                            bType1 = true;
                        }
                    }
                    else
                    {
                        bType1 = true;
                    }

                    //只顯示最優買賣價附近的價格------------------------------------
                    //確認檔位否落在並列中的範圍內
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        //檔位是否落在並列中的範圍內
                        if ((p_long >= AskPrice[0] || p_long <= BidPrice[0]  || p_long == tradingPrice))
                        {
                            bType2 = true;
                        }
                    }
                    else
                    {
                        bType2 = true;
                    }
                    // A level survives level 3 only when neither rule hides it.
                    result = bType1 && bType2;
                }
                // Applied after every level's rule, so the last trade price is never compressed
                // away, whatever compressLevel holds.
                if (p_long == tradingPrice)
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // Defaults to false, so a thrown exception or an unrecognised compressLevel hides the
            // level.
            return result;
        }

  
        /// <summary>
        /// Keeps the last trade visible when it reaches the ladder edges. If the trade is at or
        /// above the price in row 1, the top three rows are rewritten around it. If it is at or
        /// below the price in row nGridDataCount-3, the bottom three rows are rewritten. It also
        /// sets bPriceUp/bPriceDown and the Color_Up/Color_Down marks on the pinned rows.
        /// </summary>
        private void UpdateListTradePrice()
        {
            try
            {
                // Nothing to pin without both a centre and a trade price.
                if (nCenterPrice == long.MinValue || tradingPrice == long.MinValue)
                {
                    return;
                }
                // Both flags are reset here. add_row below becomes 1 only if the matching flag is
                // true when it is read.
                bOnOrder = false;
                bUnderOrder = false;
                long predictprice_lower = long.MinValue;
                long predictprice_upper = long.MinValue;
                long converted_t = long.MinValue;
                long trading_upper = long.MinValue;
                long trading_lower = long.MinValue;
                string content = "";
                int PriceRowCount = QuoteDataGridItemsSource.Count();

                // The limit strings are converted into the same fixed-point scale as PriceLong, so
                // they compare directly with tradingPrice.
                trading_upper = TCoreAPI.Util.ConvertToTrade(this.Symbol, strUpperLimitPrice);
                trading_lower = TCoreAPI.Util.ConvertToTrade(this.Symbol, strLowerLimitPrice);

                int CenterIndex = 0;
                if (nGridDataCount % 2 == 0)
                    CenterIndex = nGridDataCount / 2;
                else
                    CenterIndex = (nGridDataCount + 1) / 2;
                CenterIndex--;

                // Expected prices of the next-to-bottom row and the top row if every level were
                // shown, stepping by plain counts from nCenterPrice. For 21 rows, CenterIndex is
                // 10: lower steps down 21-10-2 = 9 times and upper steps up 10 times.
                predictprice_lower = GetDownPrice(this.Symbol, nCenterPrice, (nGridDataCount - CenterIndex - 1) - 1);
                predictprice_upper = GetUpPrice(this.Symbol, nCenterPrice, (CenterIndex - 1) + 1);
                bool bShowRed = false;
                bool bShowGreen = false;
                if (tradingPrice != long.MinValue)
                {
                    QuoteAPI.TCoreConvertToDisplay(this.Symbol, this.tradingPrice);
                    converted_t = this.tradingPrice;
                    // Green means the trade has reached the second row from the top (row 1 priced
                    // at or below the trade). A blank row 1 (long.MinValue) never triggers it.
                    if (QuoteDataGridItemsSource.Count > 1 && QuoteDataGridItemsSource[1].PriceLong <= converted_t && QuoteDataGridItemsSource[1].PriceLong != long.MinValue)
                    {
                        bShowGreen = true;
                    }
                    // Red means the trade is at or below the price in row nGridDataCount-3, the
                    // third row from the bottom. This needs at least 3 configured rows and that
                    // many in the source.
                    if (nGridDataCount >= 3)
                    {
                        //調整判斷條件可讓成交價及價格在紅色背景區出現時，以往上撥的方式處理。
                        if (QuoteDataGridItemsSource.Count>(nGridDataCount - 3) && (QuoteDataGridItemsSource[nGridDataCount - 3].PriceLong >= converted_t))
                        {
                            bShowRed = true;
                        }
                    }
                }
                long tmp = GetDownPrice(this.Symbol, this.tradingPrice, 1);
                tmp = GetUpPrice(this.Symbol, this.tradingPrice, 1);

                // The flags compare the trade with the predicted edge prices. Both are overridden
                // again below when a red or green pin is applied.
                if (converted_t <= predictprice_lower)
                {
                    bPriceDown = true;
                }
                else
                {
                    bPriceDown = false;
                }
                if (converted_t >= predictprice_upper)
                {
                    this.bPriceUp = true;
                }
                else
                {
                    this.bPriceUp = false;
                }
                // The flags above are still updated for an empty grid, but no row is touched.
                if (QuoteDataGridItemsSource.Count == 0)
                {
                    return;
                }
                // Pins the trade into the bottom rows. add_row shifts the block up one row when
                // bUnderOrder is set.
                if (bShowRed)
                {
                    //以預估最高檔當成買賣回報
                    int add_row = 0;
                    if (bUnderOrder)
                    {
                        add_row = 1;
                    }
                    // Above the lower limit, the trade sits in the second-to-last row, with one
                    // step below it and one step above. All indexes are guarded to be greater than
                    // 0, so row 0 is never overwritten here.
                    if (converted_t > trading_lower)
                    {
                        content = ConvertToDisplay2(this.Symbol, GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);

                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 1 - add_row) && (PriceRowCount - 1 - add_row) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 1 - add_row].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 1 - add_row].PriceLong = this.GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                        content = ConvertToDisplay2(this.Symbol, this.tradingPrice, true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 2 - add_row) && (PriceRowCount - 2 - add_row) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 2 - add_row].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 2 - add_row].PriceLong = this.tradingPrice;
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 3 - add_row) && (PriceRowCount - 3 - add_row) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 3 - add_row].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 3 - add_row].PriceLong = GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                    }
                    else
                    {
                        // At or below the lower limit, nothing may be shown below the trade. The
                        // trade takes the bottom row, and the two rows above it hold one and two
                        // steps up.
                        content = ConvertToDisplay2(this.Symbol, this.tradingPrice, true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 1) && (PriceRowCount - 1) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 1].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 1].PriceLong = this.tradingPrice;
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 2) && (PriceRowCount - 2) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 2].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 2].PriceLong = GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetUpPrice(this.Symbol, this.tradingPrice, (2 * this.nMergeTick)), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (PriceRowCount - 3) && (PriceRowCount - 3) > 0)
                        {
                            this.QuoteDataGridItemsSource[PriceRowCount - 3].Price = content;
                            this.QuoteDataGridItemsSource[PriceRowCount - 3].PriceLong = GetUpPrice(this.Symbol, this.tradingPrice, (2 * this.nMergeTick));
                        }
                    }
                    //漲停
                    if (predictprice_lower > trading_lower)
                    {
                        // Color_Up is set to 40 on the top row of the pinned block only while
                        // predictprice_lower is still above the converted lower limit; otherwise
                        // it is cleared to 0.
                        if ((PriceRowCount - 3 - add_row) > 0 && this.QuoteDataGridItemsSource.Count > (PriceRowCount - 3 - add_row))
                        {
                            this.QuoteDataGridItemsSource[(PriceRowCount - 3 - add_row)].Color_Up = 40;
                        }
                    }
                    else
                    {
                        if ((PriceRowCount - 3 - add_row) > 0 && this.QuoteDataGridItemsSource.Count > (PriceRowCount - 3 - add_row))
                        {
                            this.QuoteDataGridItemsSource[(PriceRowCount - 3 - add_row)].Color_Up = 0;
                        }
                    }
                    // A red pin always reports bPriceDown, whatever the earlier comparison gave.
                    this.bPriceDown = true;
                }
                else
                {
                    // Without a red pin, the Color_Up mark is cleared from the row it would have
                    // used. That is row PriceRowCount-4 when bUnderOrder is set and
                    // PriceRowCount-3 otherwise.
                    if (bUnderOrder)
                    {
                        if ((PriceRowCount - 4) > 0 && this.QuoteDataGridItemsSource.Count > (PriceRowCount - 4))
                        {
                            this.QuoteDataGridItemsSource[(PriceRowCount - 4)].Color_Up = 0;
                        }
                    }
                    else
                    {
                        if ((PriceRowCount - 3) > 0 && this.QuoteDataGridItemsSource.Count > (PriceRowCount - 3))
                        {
                            this.QuoteDataGridItemsSource[(PriceRowCount - 3)].Color_Up = 0;
                        }
                    }
                    this.bPriceDown = false;
                }
                // Mirror of the red case for the top of the ladder. bOnOrder shifts the pinned
                // block down one row.
                if (bShowGreen)
                {
                    //以預估最低檔當成買賣回報
                    int add_row = 0;
                    if (bOnOrder)
                    {
                        add_row = 1;
                    }
                    // Below the upper limit, rows 0, 1 and 2 get one step up, the trade, and one
                    // step down.
                    if (converted_t < trading_upper)
                    {
                        content = ConvertToDisplay2(this.Symbol, GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > 0 + add_row)
                        {
                            this.QuoteDataGridItemsSource[0 + add_row].Price = content;
                            this.QuoteDataGridItemsSource[0 + add_row].PriceLong = this.GetUpPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                        content = ConvertToDisplay2(this.Symbol, this.tradingPrice, true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (1 + add_row))
                        {
                            this.QuoteDataGridItemsSource[(1 + add_row)].Price = content;
                            this.QuoteDataGridItemsSource[(1 + add_row)].PriceLong = this.tradingPrice;
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > (2 + add_row))
                        {
                            this.QuoteDataGridItemsSource[(2 + add_row)].Price = content;
                            this.QuoteDataGridItemsSource[(2 + add_row)].PriceLong = this.GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                    }
                    else
                    {
                        // At or above the upper limit, no level above the trade is shown. Row 0
                        // holds the trade, and rows 1 and 2 hold one and two steps down.
                        content = QuoteAPI.TCoreConvertToDisplay(this.Symbol, this.tradingPrice);
                        content = ConvertToDisplay2(this.Symbol, this.tradingPrice, true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > 0)
                        {
                            this.QuoteDataGridItemsSource[0].Price = content;
                            this.QuoteDataGridItemsSource[0].PriceLong = this.tradingPrice;
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > 2)
                        {
                            this.QuoteDataGridItemsSource[1].Price = content;
                            this.QuoteDataGridItemsSource[1].PriceLong = this.GetDownPrice(this.Symbol, this.tradingPrice, this.nMergeTick);
                        }
                        content = ConvertToDisplay2(this.Symbol, this.GetDownPrice(this.Symbol, this.tradingPrice, (2 * this.nMergeTick)), true, digit_len);
                        if (this.QuoteDataGridItemsSource.Count > 2)
                        {
                            this.QuoteDataGridItemsSource[2].Price = content;
                            this.QuoteDataGridItemsSource[2].PriceLong = this.GetDownPrice(this.Symbol, this.tradingPrice, (2 * this.nMergeTick));
                        }
                    }
                    //跌停
                    if (predictprice_upper < trading_upper)
                    {
                        // Color_Down is 40 on the lowest pinned row only while predictprice_upper
                        // is below the upper limit; otherwise it is cleared to 0.
                        if (this.QuoteDataGridItemsSource.Count > (2 + add_row))
                        {
                            this.QuoteDataGridItemsSource[(2 + add_row)].Color_Down = 40;
                        }
                    }
                    else
                    {
                        if (this.QuoteDataGridItemsSource.Count > (2 + add_row))
                        {
                            this.QuoteDataGridItemsSource[(2 + add_row)].Color_Down = 0;
                        }
                    }
                    // A green pin always reports bPriceUp.
                    this.bPriceUp = true;
                }
                else
                {
                    // Without a green pin, Color_Down is cleared from row 3 when bOnOrder is set,
                    // and from row 2 otherwise.
                    if (bOnOrder)
                    {
                        if (this.QuoteDataGridItemsSource.Count > 3)
                        {
                            this.QuoteDataGridItemsSource[3].Color_Down = 0;
                        }
                    }
                    else
                    {
                        if (this.QuoteDataGridItemsSource.Count > 2)
                        {
                            this.QuoteDataGridItemsSource[2].Color_Down = 0;
                        }
                    }
                    this.bPriceUp = false;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Marks the rows where last_centerLinePrice sits by setting Color_CenterLine to 41, and
        /// clears every other examined row to 0. Rows are compared with the next row down because
        /// the ladder is sorted high to low.
        /// </summary>
        private void ShowCenterLine(bool useNewPrice)
        {
            try
            {
                // A zero value is treated as unset and seeded from centerLinePrice once. After
                // that the field is only read here.
                if (last_centerLinePrice == 0)
                {
                    last_centerLinePrice = this.centerLinePrice;
                }
                // Stops at Count-2, so the last two rows are never recoloured, and i+1 always
                // stays in range.
                for (int i = 0; i < this.QuoteDataGridItemsSource.Count - 2; i++)
                {
                    var row = this.QuoteDataGridItemsSource[i];    //當前的行         
                    var nextRow = this.QuoteDataGridItemsSource[i + 1];   //下一行
                    // Blank rows and an unknown line price clear the mark instead of comparing
                    // against the sentinel.
                    if (row.PriceLong == long.MinValue || last_centerLinePrice == long.MinValue)
                    {
                        row.Color_CenterLine = 0;
                    }
                    else
                    {
                        long first = row.PriceLong;
                        long second = nextRow.PriceLong;
                        if (first == last_centerLinePrice)
                        {
                            row.Color_CenterLine = 41;
                        }
                        else if ((first > last_centerLinePrice && second < last_centerLinePrice))
                        {
                            // Matches when the line price falls strictly between this row and the
                            // next. With rows 101, 100, 99 and a line at 99.5, the row holding 100
                            // is marked, since 100 > 99.5 > 99.
                            row.Color_CenterLine = 41;
                        }
                        else
                        {
                            row.Color_CenterLine = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
        #region EventHandler
        /// <summary>
        /// The mouse wheel scrolls the price ladder by moving its centre price instead of letting
        /// the DataGrid scroll its rows.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            try
            {
                // Selection is cleared on every wheel event, even ones rejected by the check
                // below.
                myDataGrid.SelectedIndex = -1;
                if (Symbol == "" || TradeAPI==null || nCenterPrice == long.MinValue)
                {
                    return;
                }
                // An open change-order window is closed before the ladder shifts under it.
                if (this.changeOrderWin != null)
                {
                    this.changeOrderWin.Close();
                }

                // WPF reports a positive Delta when the wheel turns away from the user, which
                // ResetDatagrid treats as "up". Marking the event handled stops the DataGrid's own
                // scrolling.
                if (ResetDatagrid(e.Delta))
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Moves nCenterPrice by WheelScrollLine × nMergeTick steps: down for negative nCount, up
        /// for positive. With compression on, it keeps stepping past hidden levels, clamps the
        /// result to the limit range unless the ladder is a spread, and rebuilds via
        /// UpdateListPriceUnit. nCount 0 rebuilds at the current centre. Returns false only when
        /// the precondition check fails; otherwise returns true, even after a logged exception.
        /// </summary>
        private bool ResetDatagrid(int nCount = 0)
        {
            try
            {
                if (Symbol == "" || TradeAPI == null || nCenterPrice == long.MinValue)
                {
                    return false;
                }
                // Default bounds: the floor is one tick, scaled to fixed point in l_ticksize (a
                // tick of 0.05 gives 500000000), and the ceiling is long.MaxValue.
                decimal lower = this.ticksize;
                decimal upper = decimal.MaxValue;
                int CenterIndex = 0;
                long l_ticksize = (long)(this.ticksize * 10000000000m);
                long trading_upper = long.MaxValue;
                // With limit data, the floor and ceiling become the parsed lower and upper limits,
                // scaled by 10^10 into the PriceLong units that nCenterPrice uses.
                if (IsTAS)
                {
                    decimal.TryParse(strUpperLimitPrice, out upper);
                    decimal.TryParse(strLowerLimitPrice, out lower);
                    trading_upper = (long)(upper * 10000000000m);
                    l_ticksize = (long)(lower * 10000000000m);
                }


                if (nGridDataCount % 2 == 0)
                    CenterIndex = nGridDataCount / 2;
                else
                    CenterIndex = (nGridDataCount + 1) / 2;
                CenterIndex--;

                // The bounds are refreshed before the skip loops below read them.
                GetBidAskMaxMinPrice();

                // Decimal form of the centre for comparison with the decimal bounds, e.g.
                // 1234500000000 becomes 123.45.
                decimal nCenterPrice_converted = ((decimal)nCenterPrice) / 10000000000m;
                //down
                if (nCount < 0)
                {
                    // Scrolling down happens only while the centre is above the floor, or always
                    // for spreads.
                    if (nCenterPrice_converted > lower || lower == long.MinValue || IsSpread)
                    {
                        // One wheel notch moves WheelScrollLine × nMergeTick steps. For example, 3
                        // lines with nMergeTick 2 step six times per notch.
                        nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);

                        // Same tape test as CheckCompressLevel. This version reads index 1
                        // directly and treats any negative value as missing.
                        bool bContainsTape = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            //尚未收到買一賣一
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bContainsTape = false;
                            }
                        }
                        if (compressLevel == 1)
                        {
                            //確認檔位是否落在並列中的範圍內
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    // Level-1 skip: while the centre lies inside the ask or bid
                                    // range but has no volume, keep stepping down by a full notch.
                                    // The loop stops on a populated level, on leaving both ranges,
                                    // or on the sentinel.
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        //BidAskList中是否包含成交歷史
                                        if (bContainsTape)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 2)
                        {
                            //確認檔位否落在並列中的範圍內
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    // Level-2 skip: keep stepping down while the centre is in the
                                    // gap strictly between BidPrice[0] and AskPrice[0] and is not
                                    // the trade price.
                                    if ((nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 3)
                        {
                            //確認檔位是否落在並列中的範圍內
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    // Level 3 first applies the level-1 volume skip.
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        //BidAskList中是否包含成交歷史
                                        if (bContainsTape)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }

                            //確認檔位否落在並列中的範圍內----------
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    // It then applies the level-2 gap skip, so the final centre
                                    // satisfies the gap rule. A level-2 step may land on an empty
                                    // level again, because the first rule is not re-checked.
                                    if ((nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        nCenterPrice = GetDownPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }

                        // The centre is never left below the floor (one tick, or the lower limit)
                        // unless the ladder is a spread, where negative prices are allowed.
                        if (!IsSpread && l_ticksize >= 0 && nCenterPrice < l_ticksize)
                        {
                            nCenterPrice = l_ticksize;
                        }
                        // Rebuilds every row around the new centre.
                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                    }
                }
                //up
                else if (nCount > 0)
                {
                    // Scrolling up happens only while the centre is below the ceiling, or always
                    // for spreads.
                    if ((nCenterPrice_converted < upper || upper == long.MinValue || IsSpread))
                    {
                        // Same notch size as the down direction, applied with GetUpPrice.
                        nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                        bool bContainsTape = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            //尚未收到買一賣一
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bContainsTape = false;
                            }
                        }
                        if (compressLevel == 1)
                        {
                            //確認檔位否落在並列中的範圍內
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                int dataLength = 0;
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    // The upward skip loops repeat the downward rules for levels
                                    // 1, 2 and 3, stepping with GetUpPrice instead.
                                    if (dataLength > 100)
                                    {
                                        break;
                                    }
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        //BidAskList中是否包含成交歷史
                                        if (bContainsTape)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 2)
                        {
                            //確認檔位否落在並列中的範圍內
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int dataLength = 0;
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (dataLength > 100)
                                    {
                                        break;
                                    }
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0]  || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 3)
                        {
                            //確認檔位是否落在並列中的範圍內
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                int dataLength = 0;
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (dataLength > 100)
                                    {
                                        break;
                                    }
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        //BidAskList中是否包含成交歷史
                                        if (bContainsTape)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0 || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }

                            //確認檔位否落在並列中的範圍內
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int dataLength = 0;
                                //檔位是否落在並列中的範圍內
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (dataLength > 100)
                                    {
                                        break;
                                    }
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0]  || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        nCenterPrice = GetUpPrice(this.Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }

                        // Ceiling clamp for non-spread ladders. Without limit data trading_upper
                        // is long.MaxValue, so nothing is clamped.
                        if (!IsSpread && trading_upper >= 0)
                        {
                            if (nCenterPrice > trading_upper)
                            {
                                nCenterPrice = trading_upper;
                            }
                        }
                        // Rebuilds every row around the new centre.
                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                    }
                }
                //初始化_確保最新的並列價更新
                else
                {
                    // A zero count only rebuilds at the current centre, picking up the latest book
                    // for the merged levels.
                    UpdateListPriceUnit(nCenterPrice, this.Symbol);
                }

                //刷新格式-----
                UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                // Refresh calls run after any accepted scroll or rebuild, including nCount 0.
                UpdateBidAskGrid();
                UpdatePriceListData(this.Symbol);

                // True tells the wheel handler to mark the event handled.
                return true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // Reached only after a logged exception, and still reports true.
            return true;
        }

        /// <summary>
        /// Caches the lowest and highest keys of AskPriceVolume and BidPriceVolume into
        /// ask_p_min/ask_p_max and bid_p_min/bid_p_max. These are the ranges the compression rules
        /// test against.
        /// </summary>
        private void GetBidAskMaxMinPrice()
        {
            try
            {
                List<long> askClassifiedPriceList = AskPriceVolume.Keys.ToList();
                // An empty dictionary yields 0 for both bounds. The compression code treats a zero
                // bound as "no book" and then shows every level.
                long max = askClassifiedPriceList.Count > 0 ? askClassifiedPriceList.Max() : 0;
                long min = askClassifiedPriceList.Count > 0 ? askClassifiedPriceList.Min() : 0;
                this.ask_p_max = max;
                this.ask_p_min = min;


                List<long> bidClassifiedPriceList = BidPriceVolume.Keys.ToList();
                long max1 = bidClassifiedPriceList.Count > 0 ? bidClassifiedPriceList.Max() : 0;
                long min1 = bidClassifiedPriceList.Count > 0 ? bidClassifiedPriceList.Min() : 0;
                this.bid_p_max =max1 ;
                this.bid_p_min = min1;

            }
            catch (Exception ex)
            {
                // If an exception occurs after the ask bounds are written, the bid bounds keep
                // their previous values.
                commonLogs.Error(this, ex);
            }

        }
        #endregion
    }
}
