/*
 * Fills and recolors a price-ladder grid from quote data, and shows, lists and cancels spread
 * execution reports when report cells are clicked. Prices are carried as long integers scaled by
 * 10^10, so 100.25 becomes 1002500000000. GetUpPrice and GetDownPrice convert such a value to
 * decimal, step it by TickSize and scale it back, and UpdateBidAskList uses them to fold
 * nMergeTick ticks of book volume into each row. The last row of QuoteDataGridItemsSource is a
 * totals row: the per-price loops stop before it, and the ask and bid sums are written into it.
 * The mouse handlers read a price from the clicked Grid's Tag, look up reports through
 * reportHelper, and expand a merged row into its member prices through dict_bid_merge_price or
 * dict_ask_merge_price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Ink;
using Puzzle.Predefine;
using SpreadTrade.DataModels;
using SpreadTrade.ViewModels;
using Prism.Events;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;


namespace SpreadTrade.Views
{
    /// <summary>
    /// SpreadTradeView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        /// <summary>
        /// Rebuilds the bid, ask, count, current-trade and color columns of every row except the
        /// last, then writes the totals row and the last-trade quantity. Any exception is logged
        /// and leaves the rows partly updated.
        /// </summary>
        private void UpdateBidAskList(string symbol, Dictionary<long, int> askPriceVolume, Dictionary<long, int> bidPriceVolume)
        {
            try
            {
                // The row count is recorded even when the null check below ends the method early.
                nGridDataCount = QuoteDataGridItemsSource.Count();
                if (askPriceVolume == null || bidPriceVolume == null)
                    return;
                //取得市場量總和
                for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                {
                    // Bid and Ask are cleared first, so the first matching volume below parses as
                    // 0 and each later match in the range adds to it.
                    QuoteDataGridItemsSource[i].Bid = "";
                    QuoteDataGridItemsSource[i].Ask = "";

                    long _price = QuoteDataGridItemsSource[i].PriceLong;
                    // price_up is the exclusive top of this row's bid merge range. For row 0 it
                    // stays 0, so no positive key falls in [_price, 0) and the top row gets no bid
                    // volume.
                    long price_up = 0;
                    long price_down = 100000000000000;
                    // Example with TickSize 0.25 and nMergeTick 2 for a row at 100.00: price_up is
                    // 100.50 and price_down is 99.50, so bid keys 100.00 and 100.25 and ask keys
                    // 99.75 and 100.00 are summed into this row.
                    if (i > 0)
                        price_up = GetUpPrice(SubedSymbol, _price, nMergeTick);
                    if (i < QuoteDataGridItemsSource.Count - 1)
                        price_down = GetDownPrice(SubedSymbol, _price, nMergeTick);

                    int iTemp = 0;
                    int iCTBid = 0;
                    int iTemp2 = 0;
                    int iCTAsk = 0;
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesBid, out iCTBid);
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesAsk, out iTemp2);
                    // Current-trade counts are looked up by the row's display Price string, not by
                    // PriceLong. A price with no entry shows blank rather than 0, because the else
                    // branch replaces the "0" written first. Rows with a null or empty Price keep
                    // their previous current-trade text.
                    if (QuoteDataGridItemsSource[i].Price != null && QuoteDataGridItemsSource[i].Price != "")
                    {
                        QuoteDataGridItemsSource[i].CurrentTradesBid = "0";
                        if (dictBidCurrentTrades.ContainsKey(QuoteDataGridItemsSource[i].Price))
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesBid = dictBidCurrentTrades[QuoteDataGridItemsSource[i].Price].ToString();
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesBid = "";
                        }
                        QuoteDataGridItemsSource[i].CurrentTradesAsk = "0";
                        if (dictAskCurrentTrades.ContainsKey(QuoteDataGridItemsSource[i].Price))
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesAsk = dictAskCurrentTrades[QuoteDataGridItemsSource[i].Price].ToString();
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesAsk = "";
                        }
                    }
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesBid, out iTemp);
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesAsk, out iTemp2);

                    string mBid = QuoteDataGridItemsSource[i].Price;
                    // bBid and bAsk stay true when no book volume falls inside this row's range,
                    // and then trigger the blanking and default colors further down.
                    bool bBid = true;
                    bool bAsk = true;

                    //增加買價方量
                    try
                    {

                        //陣列由大往小, foreach不方便做因此轉成List做
                        List<long> bidKeys = new List<long>(BidPriceVolume.Keys);
                        // Sorting and then reversing walks bid prices from high to low. The sum
                        // does not depend on order, but BidCount is overwritten at each match, so
                        // it ends as the count of the lowest matched key, which is the row's own
                        // price when that level is present.
                        bidKeys.Sort();
                        bidKeys.Reverse();
                        foreach (long key in bidKeys)
                        {
                            int index;
                            index = new List<long>(BidPrice).IndexOf(key);
                            int vol = BidPriceVolume[key];
                            int count = 0;
                            // A price missing from BidPriceCount counts as 0, which shows as an
                            // empty BidCount.
                            if (BidPriceCount.ContainsKey(key))
                                count = BidPriceCount[key];
                            // Levels with zero or negative volume are skipped, so they neither add
                            // volume nor clear bBid.
                            if (vol > 0)
                            {
                                var aa = TCoreAPI.Util.ConvertToDisplay2(symbol, key);
                                //merge tick計算
                                if ((key < price_up && key >= _price))
                                {
                                    //當下價的上升tick價格報價
                                    int.TryParse(QuoteDataGridItemsSource[i].Bid, out iTemp);
                                    // Only keys in the half-open range [_price, price_up) reach
                                    // here, so a bid at the next row's price is counted in that
                                    // row and not in this one.
                                    iTemp += vol;
                                    QuoteDataGridItemsSource[i].Bid = iTemp.ToString();
                                    QuoteDataGridItemsSource[i].MarketMax = m_MarketMax;
                                    QuoteDataGridItemsSource[i].BidMarketRatio = 0;
                                    bBid = false;
                                    if (count > 0)
                                        QuoteDataGridItemsSource[i].BidCount = count.ToString();
                                    else
                                        QuoteDataGridItemsSource[i].BidCount = "";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the bid pass is logged, and the ask pass still runs for the
                        // same row.
                        commonLogs.Error(this, ex);
                    }
                    //賣方
                    try
                    {
                        List<long> askKeys = new List<long>(AskPriceVolume.Keys);
                        // Ascending order means AskCount ends as the count of the highest matched
                        // ask key, which is the row's own price when that level is present.
                        askKeys.Sort();
                        foreach (long key in askKeys)
                        {
                            int index;
                            index = new List<long>(AskPrice).IndexOf(key);
                            int vol = AskPriceVolume[key];
                            int count = 0;
                            if (AskPriceCount.ContainsKey(key))
                                count = AskPriceCount[key];
                            if (vol > 0)
                            {
                                var aa = TCoreAPI.Util.ConvertToDisplay2(symbol, key);
                                //merge tick計算
                                if ((key <= _price && key > price_down))
                                {
                                    // The ask range is (price_down, _price], the mirror of the bid
                                    // range: it includes the row price and excludes the lower
                                    // boundary.
                                    int.TryParse(QuoteDataGridItemsSource[i].Ask, out iTemp);
                                    iTemp += vol;
                                    QuoteDataGridItemsSource[i].Ask = iTemp.ToString();
                                    QuoteDataGridItemsSource[i].MarketMax = m_MarketMax;
                                    QuoteDataGridItemsSource[i].AskMarketRatio = 0;
                                    bAsk = false;
                                    if (count > 0)
                                        QuoteDataGridItemsSource[i].AskCount = count.ToString();
                                    else
                                        QuoteDataGridItemsSource[i].AskCount = "";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);

                    }
                    //長度條
                    long price = QuoteDataGridItemsSource[i].PriceLong;


                    // Snapshot text is blanked for prices that are no longer in the current ask or
                    // bid price lists. A null list leaves the snapshot as it is.
                    if (AskPrice != null && !AskPrice.Contains(price))
                        QuoteDataGridItemsSource[i].AskSnapShot = "";

                    if (BidPrice != null && !BidPrice.Contains(price))
                        QuoteDataGridItemsSource[i].BidSnapShot = "";

                    // With no matching volume, the side is cleared and its default text color and
                    // zero ratios are restored. The highlight rules below can still recolor it.
                    if (bAsk)
                    {
                        QuoteDataGridItemsSource[i].Ask = "";
                        QuoteDataGridItemsSource[i].AskCount = "";
                        QuoteDataGridItemsSource[i].Color_Ask =(int) ESpreadTradeColor.CAskText;
                        QuoteDataGridItemsSource[i].AskMarketRatio = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio2 = 0;
                    }
                    if (bBid)
                    {
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].BidCount = "";
                        QuoteDataGridItemsSource[i].Color_Bid =(int)ESpreadTradeColor.CBidText;
                        QuoteDataGridItemsSource[i].BidMarketRatio = 0;
                        QuoteDataGridItemsSource[i].BidMarketRatio2 = 0;
                    }

                    // MarketMax drops to 0 only when neither side has volume at this row.
                    if (bAsk == true && bBid == true)
                        QuoteDataGridItemsSource[i].MarketMax = 0;

                    // The order background marks the last trade price only on rows whose Buy and
                    // Sell text is empty. After UpdateListQty writes "X" into those cells, this
                    // step leaves the rows unchanged.
                    if (price == tradingPrice)
                    {
                        if (string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell))
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBack =(int)ESpreadTradeColor.COrderActiveColor;

                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell))
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)ESpreadTradeColor.COrderColor;
                        }
                    }

                    // MarketHighlightType picks the text highlight: "0" marks the best bid and
                    // best ask, "1" marks in-book prices whose summed volume reaches
                    // MarketHighlightFilter, and "2" marks every price present in BidPrice or
                    // AskPrice. Any other value keeps the colors set above.
                    if (MarketHighlightType == "0")
                    {
                        if(bestBid == price)
                             QuoteDataGridItemsSource[i].Color_Bid =(int)ESpreadTradeColor.CBestText;
                        else
                            QuoteDataGridItemsSource[i].Color_Bid =(int)ESpreadTradeColor.CBidText;

                        if (bestAsk == price)
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                        else
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                    }
                    else if (MarketHighlightType == "1")
                    {
                        // Volumes are re-read from the text just written. A blank cell parses as
                        // 0, so a filter of 0 or below highlights every price that is in the book.
                        int tbid = 0, task = 0;
                        int.TryParse(QuoteDataGridItemsSource[i].Bid, out tbid);
                        int.TryParse(QuoteDataGridItemsSource[i].Ask, out task);
                        if (tbid >= MarketHighlightFilter && BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Bid =(int)ESpreadTradeColor.CBestText;
                        else
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;

                        if (task >= MarketHighlightFilter && AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                        else
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                    }
                    else if (MarketHighlightType == "2")
                    {
                        if (  BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBestText;
                        else
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;

                        if ( AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                        else
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                    }

                    // The snapshot background follows the best prices whatever the highlight mode.
                    if (bestAsk == price)
                        QuoteDataGridItemsSource[i].Color_SnapshotBackAsk = (int)ESpreadTradeColor.CAskQtyBgBest;
                    else
                        QuoteDataGridItemsSource[i].Color_SnapshotBackAsk = (int)ESpreadTradeColor.CAskQtyBg;

                    if (bestBid == price)
                        QuoteDataGridItemsSource[i].Color_SnapshotBackBid = (int)ESpreadTradeColor.CBidQtyBgBest;
                    else
                        QuoteDataGridItemsSource[i].Color_SnapshotBackBid = (int)ESpreadTradeColor.CBidQtyBg;

                    // When MarketNoteType is "1", the trade-note colors are left for
                    // UpdateBidAskListColor, which chooses them by whether the price is in the
                    // book.
                    if (MarketNoteType !="1")
                    {
                        QuoteDataGridItemsSource[i].Color_TAsk = (int)ESpreadTradeColor.CTAskText;
                        QuoteDataGridItemsSource[i].Color_TBid = (int)ESpreadTradeColor.CTBidText;
                    }

                }
                // The totals row gets the sum of the askPriceVolume argument's values and of the
                // BidPriceVolume field's values. Each total is written only when the
                // AskPriceVolume or BidPriceVolume field is non-empty, so an empty book side
                // leaves the previous total in place.
                int askTotle = 0;
                int bidTotle = 0;

                if (AskPriceVolume.Count > 0)
                {
                    foreach (int item in askPriceVolume.Values.ToList<int>())
                    {
                        askTotle += item;
                    }

                    // Guards against an empty grid, where Count - 1 is -1.
                    if (QuoteDataGridItemsSource.Count - 1 >= 0)
                    {
                        QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 1].Ask = askTotle.ToString();    // 賣方總量 
                    }
                }

                if (BidPriceVolume.Count > 0)
                {
                    foreach (int item in BidPriceVolume.Values.ToList<int>())
                    {
                        bidTotle += item;
                    }

                    if (QuoteDataGridItemsSource.Count - 1 >= 0 )
                    {
                        QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 1].Bid = bidTotle.ToString();     // 買方總量 
                    }
                }
                // This loop includes the last row, so the totals row also has its trade quantity
                // cleared unless its price equals tradingPrice.
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    if (QuoteDataGridItemsSource[i].PriceLong == tradingPrice)
                    {
                        //最後成交量
                        QuoteDataGridItemsSource[i].TradeQuantityString = tradingQuantity.ToString();
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].TradeQuantityString = "";
                    }

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// Resets the order columns of every row: it puts "X" in Buy and Sell and clears the
        /// working and matched quantities, report colors and report widths. It then calls
        /// UpdateBidAskGrid, and any exception along the way is logged.
        /// </summary>
        public void UpdateListQty()
        {
            try
            {
                for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Buy = "X";
                    QuoteDataGridItemsSource[i].Sell = "X";
                    QuoteDataGridItemsSource[i].BuyMatch = "";
                    QuoteDataGridItemsSource[i].BuyWork = "";
                    QuoteDataGridItemsSource[i].BuyMatch2 = "";
                    QuoteDataGridItemsSource[i].BuyWork2 = "";

                    QuoteDataGridItemsSource[i].Color_Report = 0;
                    QuoteDataGridItemsSource[i].Color_Report2 = 0;

                    QuoteDataGridItemsSource[i].Color_OrderBack =(int)ESpreadTradeColor.COrderColor;
                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)ESpreadTradeColor.COrderColor;
                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)ESpreadTradeColor.COrderColor;
                    QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                    QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                    // A zero GridLength collapses the buy and sell report cells.
                    QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                    QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                }
                UpdateBidAskGrid();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Performs the same reset as UpdateListQty but writes empty Buy and Sell instead of "X".
        /// It does not call UpdateBidAskGrid and has no exception handling, so an error propagates
        /// to the caller.
        /// </summary>
        private void ClearBidAskQty()
        {
            for (int i = 0; i <= QuoteDataGridItemsSource.Count-1; i++)
            {
                QuoteDataGridItemsSource[i].BuyMatch = "";
                QuoteDataGridItemsSource[i].BuyWork = "";
                QuoteDataGridItemsSource[i].BuyMatch2 = "";
                QuoteDataGridItemsSource[i].BuyWork2 = "";

                QuoteDataGridItemsSource[i].Color_Report = 0;
                QuoteDataGridItemsSource[i].Color_Report2 = 0;
                QuoteDataGridItemsSource[i].Color_OrderBack =(int)ESpreadTradeColor.COrderColor;
                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)ESpreadTradeColor.COrderColor;
                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)ESpreadTradeColor.COrderColor;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                QuoteDataGridItemsSource[i].Buy = "";
                QuoteDataGridItemsSource[i].Sell = "";

                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
            }
        }
        /// <summary>
        /// Switches the ladder to a new symbol: it normalizes the symbol with ConvertFromHOT,
        /// subscribes quotes and greeks, and loads trade preferences. A null or empty symbol does
        /// nothing.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                    return;
                symbol = ConvertFromHOT(symbol);// symbol.ToUpper()在此方法也會從file 抓取true symbol
                // The rows are stamped with SubedSymbol before it changes, so until a later call
                // they carry the previously subscribed symbol.
                foreach (QuoteDataViewModel item in QuoteDataGridItemsSource)
                {
                    item.Symbol = SubedSymbol;
                }
                // Asking again for the symbol already subscribed returns here, which skips a
                // second subscription and keeps the cached bid and ask.
                if (!string.IsNullOrEmpty(SubedSymbol) && SubedSymbol == symbol)
                    return;

                SubedSymbol = symbol;
                strBid = "";
                strAsk = "";
                // long.MinValue marks "no price yet"; GetUpPrice and GetDownPrice return 0 for it.
                lBid = long.MinValue;
                lAsk = long.MinValue;
                SelectedAccount.Symbol = SubedSymbol;
                QuoteAPI.SubSymbol(symbol);
                QuoteAPI.SubGreeks(symbol, "");
                bSetScoll = true;
                // ContextIdle priority holds the column resize until the dispatcher has processed
                // higher-priority work, including background operations.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    grid_order_setting.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    SelectedAccount.Symbol.StartsWith("TC.O");
                }));
                // GetTradePreferenceSetting receives the converted symbol, not the one passed in.
                GetTradePreferenceSetting(symbol);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Unsubscribes quotes and greeks only for the currently subscribed symbol; any other
        /// symbol, or an empty SubedSymbol, is ignored.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;
            try
            {
                // The negated OR reads as: SubedSymbol is non-empty and equals symbol.
                if (!(string.IsNullOrEmpty(SubedSymbol) || SubedSymbol != symbol))
                {
                    SubedSymbol = "";
                    SelectedAccount.Symbol = SubedSymbol;
                    QuoteAPI.UnSubSymbol(symbol);
                    QuoteAPI.UnSubGreeks(symbol, "");

                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Moves a plain decimal price by tick steps of TickSize, up for a positive tick and down
        /// for a negative one. Example: price 10, TickSize 0.5 and tick -3 give 8.5; tick 0 returns
        /// the price unchanged.
        /// </summary>
        public decimal GetPriceByTick(string symbol, decimal price, int tick)
        {
            decimal the_price = price;

            for (int i = 1; i <= Math.Abs(tick); i++)
            {
                if (tick > 0)
                {
                    the_price += TickSize;
                }
                else if (tick < 0)
                {
                    the_price -= TickSize;
                }
            }

            return the_price;
        }

        /// <summary>
        /// Returns the scaled long price that lies jump ticks above price, or 0 for the
        /// long.MinValue sentinel. Example: 1005000000000 (100.5) with TickSize 0.25 and jump 2
        /// becomes 101.0, returned as 1010000000000. A jump of 0 or less returns the price after
        /// the scale round trip.
        /// </summary>
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                    return 0;
                decimal p = (decimal)price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    p += TickSize;
                }

                // The cast truncates toward zero and throws OverflowException when the result is
                // outside the long range. The catch logs it, and the original price is returned.
                return (long)(p * 10000000000m);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);

            }
            return price;
        }

        /// <summary>
        /// Mirror of GetUpPrice that subtracts TickSize jump times, with the same sentinel, scaling
        /// and overflow handling. Example: 1005000000000 with TickSize 0.25 and jump 1 gives
        /// 1002500000000.
        /// </summary>
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                    return 0;
                decimal p = (decimal)price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    p -= TickSize;
                }

                return (long)(p * 10000000000m);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);

            }
            return price;
        }

        /// <summary>
        /// Recomputes the text colors of every row except the totals row from the current highlight
        /// and note settings, without changing any volumes. It reads the Bid, Ask and snapshot text
        /// that UpdateBidAskList leaves behind.
        /// </summary>
        public void UpdateBidAskListColor()
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {

                    // Each color is written as -1 before its final value, so the property always
                    // receives a different value before the real one is set.
                    QuoteDataGridItemsSource[i].Color_Bid = -1;
                    QuoteDataGridItemsSource[i].Color_Ask = -1;
                    QuoteDataGridItemsSource[i].Color_TBid = -1;
                    QuoteDataGridItemsSource[i].Color_TAsk = -1;
                    QuoteDataGridItemsSource[i].Color_TBid = (int)ESpreadTradeColor.CTBidText;
                    QuoteDataGridItemsSource[i].Color_TAsk = (int)ESpreadTradeColor.CTAskText;
                    long price = QuoteDataGridItemsSource[i].PriceLong;
                    if (MarketHighlightType =="0")
                    {
                        // In mode "0", a price gets the best color only when it is both in the
                        // book list and equal to the best price; every other price stays plain.
                        if (BidPrice.Contains(price))
                        {
                            if (bestBid == price)
                                QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBestText;
                            else
                                QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;
                        }

                        if (AskPrice.Contains(price))
                        {
                            if (bestAsk == price)
                                QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                            else
                                QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                        }
                        else
                            QuoteDataGridItemsSource[i].Color_Ask =(int)ESpreadTradeColor.CAskText;

                    }
                    else if (MarketHighlightType == "1")
                    {
                        // Mode "1" also requires non-blank snapshot and volume text. Trim on a
                        // null BidSnapShot or Bid throws, and the catch then ends the pass,
                        // leaving the remaining rows without new colors.
                        if (QuoteDataGridItemsSource[i].BidSnapShot.Trim() != "" && QuoteDataGridItemsSource[i].Bid.Trim() != "")
                        {
                            int iTemp = 0;
                            int.TryParse(QuoteDataGridItemsSource[i].Bid, out iTemp);
                            if (iTemp >= MarketHighlightFilter && BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                                QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBestText;
                            else
                                QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;
                        }
                        else
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;
                        if (QuoteDataGridItemsSource[i].AskSnapShot.Trim() != "" && QuoteDataGridItemsSource[i].Ask.Trim() != "")
                        {
                            int iTemp = 0;
                            int.TryParse(QuoteDataGridItemsSource[i].Ask, out iTemp);
                            if (iTemp >= MarketHighlightFilter && AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                                QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                            else
                                QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                        }
                        else
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                    }
                    else if (MarketHighlightType == "2")
                    {
                        if (BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBestText;
                        else
                            QuoteDataGridItemsSource[i].Color_Bid = (int)ESpreadTradeColor.CBidText;

                        if (AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CBestText2;
                        else
                            QuoteDataGridItemsSource[i].Color_Ask = (int)ESpreadTradeColor.CAskText;
                    }
                    // With MarketNoteType "1", the trade-note colors switch to their alternate
                    // values for prices missing from that side of the book.
                    if (MarketNoteType =="1")
                    {
                        if (AskPrice.Contains(price))
                        {

                             QuoteDataGridItemsSource[i].Color_TAsk = (int)ESpreadTradeColor.CTAskText;
                        }
                        else
                            QuoteDataGridItemsSource[i].Color_TAsk = (int)ESpreadTradeColor.CTAskText2;
                        if (BidPrice.Contains(price))
                        {
                            QuoteDataGridItemsSource[i].Color_TBid = (int)ESpreadTradeColor.CTBidText;
                        }
                        else
                            QuoteDataGridItemsSource[i].Color_TBid = (int)ESpreadTradeColor.CTBidText2;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Color_TAsk = (int)ESpreadTradeColor.CTAskText;
                        QuoteDataGridItemsSource[i].Color_TBid = (int)ESpreadTradeColor.CTBidText;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        //顯示下方網單及置中
        private void Grid_MouseLeftButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            // Toggles the report popup for a buy cell. A click while the popup is open closes it;
            // otherwise the popup lists the buy-side (Side 1) reports at the clicked price and
            // opens only when there is at least one.
            try
            {
                if (floatingTipReport.IsOpen == true)
                {
                    floatingTipReport.IsOpen = false;
                }
                else
                {
                    Grid grid_price = sender as Grid;
                    decimal price;
                    price = 0;
                    // A Tag that is not a decimal leaves price at 0, and the lookups run for that
                    // price. A null sender or Tag throws, and the exception is logged.
                    decimal.TryParse(grid_price.Tag.ToString(), out price);
                    long price_l = (long)(price * 10000000000m);
                    listBox.Items.Clear();
                    // For a merged row, reports are gathered from every member price. The row's
                    // own price is queried directly only when it has no merge entry.
                    if (dict_bid_merge_price.ContainsKey(price))
                    {
                        foreach (decimal item in dict_bid_merge_price[price])
                        {
                            long _price = (long)(item * 10000000000m);
                            var list = reportHelper.GetExecutionReportList(_price);
                            foreach (SpreadReport report in list)
                            {
                                if (report.Side == 1)
                                {
                                    ReportListItem item1 = new ReportListItem(report);
                                    listBox.Items.Add(item1);
                                }
                            }

                        }

                    }
                    else
                    {
                        var list = reportHelper.GetExecutionReportList(price_l);
                        foreach (SpreadReport report in list)
                        {
                            if (report.Side == 1)
                            {
                                ReportListItem item1 = new ReportListItem(report);
                                listBox.Items.Add(item1);
                            }
                        }
                    }

                    if (listBox.Items.Count > 0)
                    {
                        floatingTipReport.PlacementTarget = grid_price as UIElement;
                        floatingTipReport.Placement = PlacementMode.Bottom;
                        // Bottom placement with a -20 offset pulls the popup up over the clicked
                        // cell.
                        floatingTipReport.VerticalOffset = -20;
                        floatingTipReport.IsOpen = true;
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);

            }
            // The click is marked handled even after a logged failure, so it does not reach the
            // parent elements.
            e.Handled = true;
        }
        //顯示下方網單及置中
        private void Grid_MouseLeftButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            // Works like the buy handler but for the ask side: it expands through
            // dict_ask_merge_price and lists reports with Side 2.
            try
            {
                if (floatingTipReport.IsOpen == true)
                {
                    floatingTipReport.IsOpen = false;
                }
                else
                {
                    Grid grid_price = sender as Grid;
                    decimal price;
                    price = 0;
                    decimal.TryParse(grid_price.Tag.ToString(), out price);
                    long price_l = (long)(price * 10000000000m);
                    listBox.Items.Clear();
                    if (dict_ask_merge_price.ContainsKey(price))
                    {
                        foreach (decimal item in dict_ask_merge_price[price])
                        {
                            long _price = (long)(item * 10000000000m);
                            var list = reportHelper.GetExecutionReportList(_price);
                            foreach (SpreadReport report in list)
                            {
                                if (report.Side == 2)
                                {
                                    ReportListItem item1 = new ReportListItem(report);
                                    listBox.Items.Add(item1);
                                }
                            }

                        }
                    }
                    else
                    {
                        var list = reportHelper.GetExecutionReportList(price_l);
                        foreach (SpreadReport report in list)
                        {
                            if (report.Side == 2)
                            {
                                ReportListItem item1 = new ReportListItem(report);
                                listBox.Items.Add(item1);
                            }
                        }
                    }
                    if (listBox.Items.Count > 0)
                    {
                        floatingTipReport.PlacementTarget = grid_price as UIElement;
                        floatingTipReport.Placement = PlacementMode.Bottom;
                        floatingTipReport.VerticalOffset = -20;
                        floatingTipReport.IsOpen = true;
                    }
                }

            }
            catch(Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Cancels every open report on the given side at the clicked price, then at each member
        /// price of a merged row. A report is cancelled when its BSType matches and its OrderQty is
        /// above 0. A Tag that is not a decimal ends the handler without cancelling anything.
        /// </summary>
        private void MouseRightButtonDown_Report(object sender, MouseButtonEventArgs e, BSType bsType)
        {

            //鼠標按下取消報單
            try
            {
                Grid grid_price = sender as Grid;
                // A missing Tag becomes an empty string, which fails the parse below.
                string Price = "";
                if (grid_price.Tag != null)
                    Price = grid_price.Tag.ToString();
                commonLogs.Debug(this, "[MouseRightButtonDown_Report] Price = " + Price.ToString());
                decimal price;
                if (!decimal.TryParse(Price, out price))
                {
                    return;
                }
                // reportHelper is queried with the scaled form, for example 100.5 as
                // 1005000000000.
                long price_l = (long)(price * 10000000000m);
                //取同價位且為目前時間尚未取消成功的報單
                var list = reportHelper.GetExecutionReportList(price_l);
                foreach (SpreadReport report in list)
                {
                    if (report.BSType == bsType && report.OrderQty > 0)
                    {
                        CancelReport(report.ReportID);
                    }
                }
                // Merge expansion uses the bid map for Buy and the ask map for every other BSType.
                if (bsType == BSType.Buy)
                {
                    if (dict_bid_merge_price.ContainsKey(price))
                    {
                        foreach (decimal item in dict_bid_merge_price[price])
                        {
                            long _price = (long)(item * 10000000000m);
                            var list1 = reportHelper.GetExecutionReportList(_price);
                            foreach (SpreadReport report in list1)
                            {
                                if (report.BSType == bsType && report.OrderQty > 0)
                                {
                                    CancelReport(report.ReportID);
                                }
                            }

                        }
                    }
                }
                else
                {
                    if (dict_ask_merge_price.ContainsKey(price))
                    {
                        foreach (decimal item in dict_ask_merge_price[price])
                        {
                            long _price = (long)(item * 10000000000m);
                            var list1 = reportHelper.GetExecutionReportList(_price);
                            foreach (SpreadReport report in list1)
                            {
                                if (report.BSType == bsType && report.OrderQty > 0)
                                {
                                    CancelReport(report.ReportID);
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
        /// Sends a spread-order cancel for reportID. Nothing is sent while TradeAPI is null, and an
        /// exception is logged, not rethrown.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {
                if (TradeAPI != null)
                    TradeAPI.CancelSpreadOrder(reportID);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);

            }
        }
        /// <summary>
        /// A right-click on a buy report cell cancels the open buy orders at that row's price or
        /// prices.
        /// </summary>
        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, BSType.Buy);
            return;
        }

        /// <summary>
        /// A right-click on a sell report cell cancels the open sell orders at that row's price or
        /// prices.
        /// </summary>
        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, BSType.Sell);

            return;
        }
        /// <summary>
        /// Checks that the released cell's Tag is a decimal price, logs it and marks the event
        /// handled. A non-numeric Tag returns early without setting Handled, and a null sender or
        /// null Tag throws into the logging catch.
        /// </summary>
        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                string s_price;
                if (g.Tag != null)
                {
                    decimal price = 0;
                    if (!decimal.TryParse(g.Tag.ToString(), out price))
                    {
                        return;
                    }
                    s_price = g.Tag.ToString();
                }


                if (g == null || g.Tag.ToString() == "" || g.Tag.ToString() == "  ")
                {
                    return;
                }
                string strPrice = g.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonUp_Report] strPrice = " + strPrice.ToString());

                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Stores the Tag of the report cell under the pointer in strRpWinPrice. Moving over a cell
        /// without a Tag keeps the previous value.
        /// </summary>
        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
            try
            {
                Grid g = sender as Grid;
                if (g.Tag == null)
                {
                    return;
                }

                strRpWinPrice = g.Tag.ToString();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}
