/*
 * Fills and clears the per-price rows of the ladder grid (QuoteDataGridItemsSource) and switches
 * the widget to a new subscribed symbol. UpdateBidAskList_Greeks_Color writes bid/ask sizes, trade
 * quantity, greeks, price notes and colour codes into each row. UpdateGreeks refreshes only the
 * greeks columns. UpdatePriceListData writes traded volume per row. ClearPriceListData and
 * ClearBidAskQty blank the volume and order columns. In exact mode (compressLevel 0, nMergeTick 1)
 * each row is looked up directly by its price; otherwise each row sums every level inside its
 * price band. DoSubSymbol subscribes quotes, then sets which position-effect choices the order
 * combo box shows.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using Newtonsoft.Json;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// Interaction logic for FlashOrderBoxView.xaml
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region 合成價與即時資訊 ==================================================================
        /// <summary>
        /// 粗略計算 Bid/Ask和即時資訊
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="askPriceVolume"></param>
        /// <param name="bidPriceVolume"></param>
        /// <param name="updateGreeks"></param>
        private void UpdateBidAskList_Greeks_Color(string symbol, ConcurrentDictionary<long, int> askPriceVolume, ConcurrentDictionary<long, int> bidPriceVolume, bool updateGreeks = false)
        {
            // The outer try catches failures outside the row loop; the per-row try inside the loop
            // logs a failing row and lets the remaining rows still be processed.
            try
            {
                // With no row collection there is nothing to fill, so the method returns before
                // touching any state.
                if (QuoteDataGridItemsSource == null)
                    return;

                // strPrice holds the row's display price string, which is the key type of
                // dictPriceVolBid/dictPriceVolAsk; after_bidQty is a shared accumulator reused for
                // both the bid and the ask sums.
                string strPrice = "";
                int after_bidQty = 0;
                long curPrice = 0;
                // upPrice and dnPrice persist across rows: each is recomputed only when a
                // neighbouring row exists. The top row therefore keeps upPrice at 0, and the
                // bottom row keeps the dnPrice computed on the row above it.
                long upPrice = 0;
                long dnPrice = 100000000000000L;
                int index;
                // If either depth dictionary is null, only the Bid and Ask columns of every row
                // are blanked and the method returns; notes, colours and greeks keep their
                // previous values.
                if (askPriceVolume == null || bidPriceVolume == null)
                {
                    for (index = 0; index <= QuoteDataGridItemsSource.Count - 1; index++)
                    {
                        QuoteDataGridItemsSource[index].Bid = "";
                        QuoteDataGridItemsSource[index].Ask = "";
                    }
                    return;
                }
                //應由最高價(上)->最低價(下)計算，這樣可以每次都以當前價為佣金價量計算
                for (int si = 0; si <= QuoteDataGridItemsSource.Count - 1; si++)
                {
                    try
                    {
                        // Every row is reset first so that a level which has left the book shows
                        // blank instead of a stale size.
                        QuoteDataGridItemsSource[si].PriceNote1 = "";
                        QuoteDataGridItemsSource[si].PriceNote2 = "";
                        QuoteDataGridItemsSource[si].Bid = "";
                        QuoteDataGridItemsSource[si].Ask = "";
                        QuoteDataGridItemsSource[si].BuyChangeOrderPriceVisibility = System.Windows.Visibility.Collapsed;
                        QuoteDataGridItemsSource[si].SellChangeOrderPriceVisibility = System.Windows.Visibility.Collapsed;
                        curPrice = QuoteDataGridItemsSource[si].PriceLong;
                        // GetUpPrice/GetDownPrice with nMergeTick give the band edges the
                        // merged-mode sums below use: bids in [curPrice, upPrice) and asks in
                        // (dnPrice, curPrice].
                        if (si > 0) upPrice = GetUpPrice(Symbol, curPrice, nMergeTick);
                        if (si < QuoteDataGridItemsSource.Count - 1) dnPrice = GetDownPrice(Symbol, curPrice, nMergeTick);
                        // Notes add up: a row equal to both the open and the high shows "OH".
                        // long.MinValue marks a price that has not been received, so unset prices
                        // never mark a row.
                        if (curPrice == openingPrice && openingPrice != long.MinValue) QuoteDataGridItemsSource[si].PriceNote1 = "O";
                        if (curPrice == highPrice && highPrice != long.MinValue) QuoteDataGridItemsSource[si].PriceNote1 += "H";
                        if (curPrice == lowPrice && lowPrice != long.MinValue) QuoteDataGridItemsSource[si].PriceNote1 += "L";
                        // YC wins over YS: the reference-price note is only written when the row
                        // is not the previous close.
                        if (curPrice == yClosedPrice && yClosedPrice != long.MinValue) QuoteDataGridItemsSource[si].PriceNote2 = "YC";
                        else if (curPrice == referencePrice && referencePrice != long.MinValue) QuoteDataGridItemsSource[si].PriceNote2 = "YS";

                        // The string price is needed because the per-price trade-volume
                        // dictionaries are keyed by display strings, while the depth dictionaries
                        // use the long price.
                        strPrice = QuoteDataGridItemsSource[si].Price;
                        // Exact mode: with no compression, no tick merging and no spread, each row
                        // is a single price, so plain lookups suffice. Every other case sums
                        // levels that fall within the row's band.
                        if (compressLevel == 0 && nMergeTick == 1 && !IsSpread)
                        {
                            int tmp_bidQty = 0;
                            // A missing key leaves Bid as the empty string set above, so no "0" is
                            // shown for empty levels.
                            if (BidPriceVolume.TryGetValue(curPrice, out tmp_bidQty))	// 靜態買總量
                                QuoteDataGridItemsSource[si].Bid = tmp_bidQty.ToString();

                            int tmp_upn = 0;
                            if (dictPriceVolBid.TryGetValue(strPrice, out tmp_upn))		// 即時購買總比數
                                QuoteDataGridItemsSource[si].UpVol = tmp_upn;

                            // 靜態賣總量
                            int tmp_askQty = 0;
                            if (AskPriceVolume.TryGetValue(curPrice, out tmp_askQty))
                                QuoteDataGridItemsSource[si].Ask = tmp_askQty.ToString();

                            int tmp_dn = 0;
                            if (dictPriceVolAsk.TryGetValue(strPrice, out tmp_dn))		// 即時賣總筆數
                                QuoteDataGridItemsSource[si].DnVol = tmp_dn;


                            // In exact mode the trade quantity appears only on the row whose price
                            // equals the last traded price.
                            if (QuoteDataGridItemsSource[si].PriceLong == tradingPrice)
                                QuoteDataGridItemsSource[si].TradeQuantityString = tradingQuantity.ToString();
                            else
                                QuoteDataGridItemsSource[si].TradeQuantityString = "";

                            // Greeks are touched only when the caller asks; otherwise the greeks
                            // columns keep whatever they last showed.
                            if (updateGreeks)
                            {
                                // The tradingPrice guard stops an unset price from matching a row;
                                // all other rows get empty greeks.
                                if (tradingPrice != long.MinValue && QuoteDataGridItemsSource[si].PriceLong == tradingPrice)
                                {
                                    QuoteDataGridItemsSource[si].IV = iv;
                                    QuoteDataGridItemsSource[si].Delta = delta;
                                    QuoteDataGridItemsSource[si].Gamma = gamma;
                                    QuoteDataGridItemsSource[si].Theta = theta;
                                    QuoteDataGridItemsSource[si].Vega = vega;
                                    QuoteDataGridItemsSource[si].Rho = rho;
                                }
                                else
                                {
                                    QuoteDataGridItemsSource[si].IV = "";
                                    QuoteDataGridItemsSource[si].Delta = "";
                                    QuoteDataGridItemsSource[si].Gamma = "";
                                    QuoteDataGridItemsSource[si].Theta = "";
                                    QuoteDataGridItemsSource[si].Vega = "";
                                    QuoteDataGridItemsSource[si].Rho = "";
                                }

                                // The IV override runs after the greeks above, so it replaces IV
                                // on its row. Precedence is best ask, then best bid, then mid
                                // price; an empty siv/biv/miv skips that choice.
                                if (AskPrice.Length > 0 && QuoteDataGridItemsSource[si].PriceLong == AskPrice[0] && siv != "")
                                {
                                    QuoteDataGridItemsSource[si].IV = siv;
                                }
                                else if (BidPrice.Length > 0 && QuoteDataGridItemsSource[si].PriceLong == BidPrice[0] && biv != "")
                                {
                                    QuoteDataGridItemsSource[si].IV = biv;
                                }
                                else if (midPrice != long.MinValue && QuoteDataGridItemsSource[si].PriceLong == midPrice && miv != "")
                                {
                                    QuoteDataGridItemsSource[si].IV = miv;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Bid levels are sorted from high to low. Each level with a
                                // positive size inside [curPrice, upPrice) is added to this row's
                                // Bid. Example: if curPrice is 100 and upPrice comes back as 102,
                                // levels 100 and 101 are summed and 102 goes to the row above.
                                List<long> bkeys = BidPriceVolume.Keys.ToList();
                                bkeys.Sort();
                                bkeys.Reverse();
                                foreach ( long p2 in bkeys)
                                {
                                    int tmp = BidPrice.ToList().IndexOf(p2);
                                    int tmpvol = BidPriceVolume[p2];
                                    if (BidPriceCount.ContainsKey(p2))
                                    {
                                        int tmpCount = BidPriceCount[p2];
                                    }
                                    if (tmpvol > 0)
                                    {
                                        decimal dp = Convert.ToDecimal(QuoteAPI.TCoreConvertToDisplay(symbol, p2));
                                        if (p2 < upPrice && p2 >= curPrice)
                                        {
                                            // Bid was reset to "" at the start of the row, so the
                                            // first TryParse yields 0 and the sum starts from zero
                                            // on each pass.
                                            int.TryParse(QuoteDataGridItemsSource[si].Bid, out after_bidQty);
                                            after_bidQty = after_bidQty + tmpvol;
                                            QuoteDataGridItemsSource[si].Bid = after_bidQty.ToString();
                                        }
                                    }
                                }
                            }
                            catch { }

                            try
                            {
                                // Asks are sorted from low to high and counted in (dnPrice,
                                // curPrice], the mirror of the bid band, so with adjacent bands
                                // each ask level is added to one row.
                                List<long> akeys = AskPriceVolume.Keys.ToList();
                                akeys.Sort();
                                foreach (long p2 in akeys)
                                {
                                    int tmp = AskPrice.ToList().IndexOf(p2);
                                    int tmpvol = AskPriceVolume[p2];
                                    if (AskPriceCount.ContainsKey(p2))
                                    {
                                        int tmpCount = AskPriceCount[p2];
                                    }
                                    if (tmpvol > 0)
                                    {
                                        decimal dp = Convert.ToDecimal(QuoteAPI.TCoreConvertToDisplay(symbol, p2));
                                        if (p2 <= curPrice && p2 > dnPrice)
                                        {
                                            int.TryParse(QuoteDataGridItemsSource[si].Ask, out after_bidQty);
                                            after_bidQty = after_bidQty + tmpvol;
                                            QuoteDataGridItemsSource[si].Ask = after_bidQty.ToString();
                                        }
                                    }
                                }
                            }
                            catch { }

                            // In merged mode the trade quantity and greeks go on the row whose
                            // band [curPrice, upPrice) holds tradingPrice, not only on an exact
                            // match. The IV override used in exact mode is not applied here.
                            if (QuoteDataGridItemsSource[si].PriceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[si].TradeQuantityString = tradingQuantity.ToString();
                                if (updateGreeks)
                                {
                                    QuoteDataGridItemsSource[si].IV = iv;
                                    QuoteDataGridItemsSource[si].Delta = delta;
                                    QuoteDataGridItemsSource[si].Gamma = gamma;
                                    QuoteDataGridItemsSource[si].Theta = theta;
                                    QuoteDataGridItemsSource[si].Vega = vega;
                                    QuoteDataGridItemsSource[si].Rho = rho;
                                }
                            }
                            else if (tradingPrice < upPrice && tradingPrice >= curPrice)
                            {
                                QuoteDataGridItemsSource[si].TradeQuantityString = tradingQuantity.ToString();
                                if (updateGreeks)
                                {
                                    QuoteDataGridItemsSource[si].IV = iv;
                                    QuoteDataGridItemsSource[si].Delta = delta;
                                    QuoteDataGridItemsSource[si].Gamma = gamma;
                                    QuoteDataGridItemsSource[si].Theta = theta;
                                    QuoteDataGridItemsSource[si].Vega = vega;
                                    QuoteDataGridItemsSource[si].Rho = rho;
                                }
                            }
                            else
                            {
                                QuoteDataGridItemsSource[si].TradeQuantityString = "";
                                if (updateGreeks)
                                {
                                    QuoteDataGridItemsSource[si].IV = "";
                                    QuoteDataGridItemsSource[si].Delta = "";
                                    QuoteDataGridItemsSource[si].Gamma = "";
                                    QuoteDataGridItemsSource[si].Theta = "";
                                    QuoteDataGridItemsSource[si].Vega = "";
                                    QuoteDataGridItemsSource[si].Rho = "";
                                }
                            }
                        }

                        #region 價格排序反向時，priceList會在未知的情況下重新排列，本段以PriceLong值判斷並重新決定Color_Price、Color_OrderBack

                        // Colours are recomputed from PriceLong on every pass rather than kept
                        // from the row's position, so they follow the price whatever order the
                        // rows end up in.
                        var priceLong = QuoteDataGridItemsSource[si].PriceLong;
                        if (priceLong == tradingPrice)
                        {//目前交易價
                            // The background is only reset on rows with no Buy/Sell order text, so
                            // rows that carry orders keep the order colouring they were given.
                            if (string.IsNullOrEmpty(QuoteDataGridItemsSource[si].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[si].Sell))
                                QuoteDataGridItemsSource[si].Color_OrderBack = 43;
                        }
                        else
                        {//其他價位
                            if (string.IsNullOrEmpty(QuoteDataGridItemsSource[si].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[si].Sell))
                                QuoteDataGridItemsSource[si].Color_OrderBack = 42;
                        }
                        // bestBid and bestAsk get their own colour codes on the Bid and Ask
                        // columns; every other row gets the default codes.
                        if (bestBid == priceLong)//買價黃底、黑字
                            QuoteDataGridItemsSource[si].Color_Bid = 12;
                        else//無顏色(原先黑底、白字)
                            QuoteDataGridItemsSource[si].Color_Bid = 3;
                        if (bestAsk == priceLong)//賣價綠底、黑字
                            QuoteDataGridItemsSource[si].Color_Ask = 11;
                        else//無顏色(原先黑底、白字)
                            QuoteDataGridItemsSource[si].Color_Ask = 1;
                        // These fixed defaults are written before the overrides below. The order
                        // matters: Color_Price becomes 2 for the traded price and is then
                        // overridden again by the long/short average-price markers.
                        QuoteDataGridItemsSource[si].Color_TAsk = 18;
                        QuoteDataGridItemsSource[si].Color_TBid = 19;
                        QuoteDataGridItemsSource[si].Color_Price = 16;
                        QuoteDataGridItemsSource[si].Color_Up2 = 0;
                        QuoteDataGridItemsSource[si].Color_Down2 = 0;

                        #endregion


                        #region 修改訂閱後顏色消失:可能沒有成交價

                        // Excluding long.MinValue stops the traded-price colour from appearing
                        // when no trade has been received.
                        if (QuoteDataGridItemsSource[si].PriceLong == tradingPrice && QuoteDataGridItemsSource[si].PriceLong != long.MinValue)
                            QuoteDataGridItemsSource[si].Color_Price = 2;
                        // High and low are compared by display string here, unlike the PriceNote
                        // tests above, which use the long prices.
                        if (QuoteDataGridItemsSource[si].Price == strHighPrice && QuoteDataGridItemsSource[si].Price != "")
                            QuoteDataGridItemsSource[si].Color_Up2 = 91;
                        if (QuoteDataGridItemsSource[si].Price == strLowPrice && QuoteDataGridItemsSource[si].Price != "")
                            QuoteDataGridItemsSource[si].Color_Down2 = 92;
                        #endregion

                        #region 20210306:Long/Short在對應價位顯示其顏色
                        // A failed parse leaves 0, which only matches a row whose PriceLong is 0.
                        decimal longPrice = default(decimal); decimal.TryParse(SelectedAccount.LongAvgPriceString, out longPrice);
                        decimal shortPrice = default(decimal); decimal.TryParse(SelectedAccount.ShortAvgPriceString, out shortPrice);
                        // PriceLong is compared with the average price scaled by 10^10. Example:
                        // an average long price of 1.25 matches the row with PriceLong
                        // 12500000000. If long and short averages hit the same row, the short
                        // colour wins because it is written last.
                        if (QuoteDataGridItemsSource[si].PriceLong == longPrice * 10000000000m)
                            QuoteDataGridItemsSource[si].Color_Price = 3;
                        if (QuoteDataGridItemsSource[si].PriceLong == shortPrice * 10000000000m)
                            QuoteDataGridItemsSource[si].Color_Price = 1;
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Refreshes only the greeks columns, using the same rules as the exact-mode block of
        /// UpdateBidAskList_Greeks_Color: greeks on the traded-price row, then the ask/bid/mid IV
        /// override. It returns when no greeks column is selected and does nothing in compressed,
        /// merged or spread mode. Any failure, including a missing row collection, is caught and
        /// logged.
        /// </summary>
        public void UpdateGreeks()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedGreeks))
                    return;

                if (compressLevel == 0 && nMergeTick == 1 && !IsSpread)
                {
                    for (int si = 0; si < QuoteDataGridItemsSource.Count; si++)
                    {
                        if (tradingPrice != long.MinValue && QuoteDataGridItemsSource[si].PriceLong == tradingPrice)
                        {
                            QuoteDataGridItemsSource[si].IV = iv;
                            QuoteDataGridItemsSource[si].Delta = delta;
                            QuoteDataGridItemsSource[si].Gamma = gamma;
                            QuoteDataGridItemsSource[si].Theta = theta;
                            QuoteDataGridItemsSource[si].Vega = vega;
                            QuoteDataGridItemsSource[si].Rho = rho;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[si].IV = "";
                            QuoteDataGridItemsSource[si].Delta = "";
                            QuoteDataGridItemsSource[si].Gamma = "";
                            QuoteDataGridItemsSource[si].Theta = "";
                            QuoteDataGridItemsSource[si].Vega = "";
                            QuoteDataGridItemsSource[si].Rho = "";
                        }

                        if (AskPrice.Length > 0 && QuoteDataGridItemsSource[si].PriceLong == AskPrice[0] && siv != "")
                        {
                            QuoteDataGridItemsSource[si].IV = siv;
                        }
                        else if (BidPrice.Length > 0 && QuoteDataGridItemsSource[si].PriceLong == BidPrice[0] && biv != "")
                        {
                            QuoteDataGridItemsSource[si].IV = biv;
                        }
                        else if (midPrice != long.MinValue && QuoteDataGridItemsSource[si].PriceLong == midPrice && miv != "")
                        {
                            QuoteDataGridItemsSource[si].IV = miv;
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


        #region Price List : Clear 所有資訊 ======================================================
        /// <summary>
        /// Clear 所有資訊
        /// </summary>
        private void ClearPriceListData()
        {
            // The maxima are reset before the null check, so the next UpdatePriceListData call
            // starts its running maxima from zero even if there are no rows.
            max_vol = 0;
            max_bidVol = 0;
            max_askVol = 0;

            if (QuoteDataGridItemsSource == null)
                return;

            // Each row's volumes and its maximum scales go to zero. A failing row is skipped
            // silently so the rest are still cleared.
            for (int si = 0; si <= QuoteDataGridItemsSource.Count - 1; si++)
            {
                try
                {
                    QuoteDataGridItemsSource[si].Vol = 0;
                    QuoteDataGridItemsSource[si].UpVol = 0;
                    QuoteDataGridItemsSource[si].DnVol = 0;
                    QuoteDataGridItemsSource[si].MaxVol = max_vol;
                    QuoteDataGridItemsSource[si].MaxUpVol = max_bidVol;
                    QuoteDataGridItemsSource[si].MaxDnVol = max_askVol;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 委託 總比數/總量/即時比數
        /// </summary>
        /// <param name="symbol"></param>
        private void UpdatePriceListData(string symbol)
        {
            try
            {
                // The maxima are only raised, never lowered, so they hold the largest volume seen
                // since the last ClearPriceListData. Only keys of dictPriceVol are scanned, so a
                // price that appears only in the bid or ask dictionary does not count toward
                // max_bidVol/max_askVol. The loop works on a copy of the key list.
                foreach (string key in dictPriceVol.Keys.ToList())
                {
                    int vol = 0;
                    if (dictPriceVol.TryGetValue(key, out vol))
                        max_vol = Math.Max(max_vol, vol);
                    int upVol = 0;
                    if (dictPriceVolBid.TryGetValue(key, out upVol))
                        max_bidVol = Math.Max(max_bidVol, upVol);
                    int dnVol = 0;
                    if (dictPriceVolAsk.TryGetValue(key, out dnVol))
                        max_askVol = Math.Max(max_askVol, dnVol);
                }

                string strPrice = "";

                if (QuoteDataGridItemsSource == null)
                    return;
                
                for (int si = 0; si <= QuoteDataGridItemsSource.Count - 1; si++)
                {
                    try
                    {
                        // Every row gets the same maximum values, so each row's volume is scaled
                        // against one common maximum.
                        QuoteDataGridItemsSource[si].Vol = 0;
                        QuoteDataGridItemsSource[si].UpVol = 0;
                        QuoteDataGridItemsSource[si].DnVol = 0;
                        QuoteDataGridItemsSource[si].MaxVol = max_vol;
                        QuoteDataGridItemsSource[si].MaxUpVol = max_bidVol;
                        QuoteDataGridItemsSource[si].MaxDnVol = max_askVol;
                        strPrice = QuoteDataGridItemsSource[si].Price;
                        // This exact-mode test does not look at IsSpread, unlike the one in
                        // UpdateBidAskList_Greeks_Color.
                        if (compressLevel == 0 && nMergeTick == 1)
                        {
                            int vol2 = 0;
                            if (dictPriceVol.TryGetValue(strPrice, out vol2))
                                QuoteDataGridItemsSource[si].Vol = vol2;
                            int upVol = 0;
                            if (dictPriceVolBid.TryGetValue(strPrice, out upVol))
                                QuoteDataGridItemsSource[si].UpVol = upVol;
                            int dnVol = 0;
                            if (dictPriceVolAsk.TryGetValue(strPrice, out dnVol))
                                QuoteDataGridItemsSource[si].DnVol = dnVol;
                        }
                        else
                        {
                            #region 以 decimal 計算上下價位區間的累計量
                            // The neighbouring rows set the band edges: the row above gives the
                            // upper bound and the row below gives the lower bound. Both are parsed
                            // from display strings.
                            QuoteDataViewModel curData = QuoteDataGridItemsSource[si];
                            QuoteDataViewModel upData = null, dnData = null;
                            if (si > 0)
                                upData = QuoteDataGridItemsSource[si - 1];
                            if (si < QuoteDataGridItemsSource.Count - 1)
                                dnData = QuoteDataGridItemsSource[si + 1];

                            QuoteDataGridItemsSource[si].Vol = 0;
                            QuoteDataGridItemsSource[si].UpVol = 0;
                            QuoteDataGridItemsSource[si].DnVol = 0;
                            var curPriceLong = curData.PriceLong;
                            decimal curPrice = curData.Price.ToDecimal();
                            decimal upPrice = curPrice;
                            decimal dnPrice = curPrice;
                            if (upData != null)
                                upPrice = upData.Price.ToDecimal();
                            if (dnData != null)
                                dnPrice = dnData.Price.ToDecimal();

                            //上下界
                            if (si == 0)
                            {//當為最大價位時，會比1格tick大(返回的價位極可能超過資料範圍):以下方算法會將量算得很大量
                                int curDsymbol = 1;
                                upPrice = TCoreAPI.Util.GetPriceByTick(this.Symbol, curPrice, curDsymbol);
                            }
                            // The bottom row has no row below it, so its lower bound becomes 0 and
                            // the ask test then admits every positive price up to the row's own
                            // price.
                            if (si == QuoteDataGridItemsSource.Count - 1)
                                dnPrice = default(decimal);

                            //累加範圍中間的成交量
                            int totalVol = 0, upVol = 0, dnVol = 0;
                            // With sysm 0 this outer loop and the inner j loop each run once.
                            // sPrice and sPrice2 are the price 0 ticks away from curPrice, so the
                            // bid sum covers [sPrice, upPrice) and the ask sum covers (dnPrice,
                            // sPrice2].
                            for (int i = 0; i < 1; i++)//怕數量過大所以只用兩個tick來算取代原本的N個tick
                            {
                                int sysm = 0;
                                decimal sPrice = TCoreAPI.Util.GetPriceByTick(this.Symbol, curPrice, sysm);//-n~0
                                foreach (var k in dictPriceVolBid.Keys.ToList())//买方
                                {
                                    decimal dPrice = default(decimal);
                                    // A key that does not parse becomes 0. It then fails both
                                    // range tests as long as the bounds are positive.
                                    dPrice = default(decimal); decimal.TryParse(k, out dPrice);
                                    // Example: rows priced 105, 100 and 95, with the 100 row as
                                    // the current one. Bid keys from 100 up to but not including
                                    // 105 go into its UpVol, and ask keys above 95 up to 100 go
                                    // into its DnVol.
                                    if (sPrice <= dPrice && dPrice < upPrice)
                                    {
                                        int vol2 = dictPriceVolBid[k];
                                        upVol = upVol + vol2;
                                    }
                                }
                                for (int j = 0; j >= sysm; j = j - 1)//卖方
                                {
                                    decimal sPrice2 = TCoreAPI.Util.GetPriceByTick(this.Symbol, curPrice, j);//0~+n
                                    foreach (var k in dictPriceVolAsk.Keys.ToList())
                                    {
                                        decimal dPrice = default(decimal);
                                        dPrice = default(decimal); decimal.TryParse(k, out dPrice);
                                        if (sPrice2 >= dPrice && dPrice > dnPrice)
                                        {
                                            int vol2 = dictPriceVolAsk[k];
                                            dnVol = dnVol + vol2;
                                        }
                                    }
                                }
                            }
                            totalVol = upVol + dnVol;

                            // Only positive sums are written. Otherwise the row keeps the 0 it was
                            // given just above.
                            if (totalVol > 0)
                                QuoteDataGridItemsSource[si].Vol = totalVol;
                            if(upVol > 0)
                                QuoteDataGridItemsSource[si].UpVol = upVol;
                            if(dnVol > 0)
                                QuoteDataGridItemsSource[si].DnVol = dnVol;
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion


        #region Order List : Clear 所有資訊 ======================================================
        /// <summary>
        /// 清除 委託張數 / 剩餘張數 / 可點選委託單
        /// </summary>
        private void ClearBidAskQty()
        {
            // Resets every order-related column of each row. 42 is the same background code
            // UpdateBidAskList_Greeks_Color gives to rows without orders, so cleared rows match
            // untouched ones. There is no null check on the row collection.
            for (int si = 0; si <= QuoteDataGridItemsSource.Count - 1; si++)
            {
                QuoteDataGridItemsSource[si].BuyMatch = "";
                QuoteDataGridItemsSource[si].BuyWork = "";
                QuoteDataGridItemsSource[si].BuyMatch2 = "";
                QuoteDataGridItemsSource[si].BuyWork2 = "";
                QuoteDataGridItemsSource[si].Color_Report = 0;
                QuoteDataGridItemsSource[si].Color_Report2 = 0;
                QuoteDataGridItemsSource[si].Color_OrderBack = 42;
                QuoteDataGridItemsSource[si].Color_OrderBackAsk = 42;
                QuoteDataGridItemsSource[si].Color_OrderBackBid = 42;
                QuoteDataGridItemsSource[si].Color_OrderBackOCOBid = 0;
                QuoteDataGridItemsSource[si].Color_OrderBackOCOAsk = 0;
                QuoteDataGridItemsSource[si].Buy = "";
                QuoteDataGridItemsSource[si].Sell = "";
                // Zero-width GridLengths collapse the report bars on both the buy and sell sides.
                QuoteDataGridItemsSource[si].ReportBuyWidth = new System.Windows.GridLength(0);
                QuoteDataGridItemsSource[si].ReportSellWidth = new System.Windows.GridLength(0);
            }
        }
        #endregion

        #region 海期所外期商品, 與內期所 8 檔訂閱 合併 ============================================
        /// <summary>
        /// 訂閱商品並設定可用的開平倉選項
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            try
            {
                // An empty symbol is ignored before any state changes.
                if (string.IsNullOrEmpty(symbol))
                    return;

                // The converted symbol is used for every later comparison and subscription,
                // including the SubedSymbol and old_symbol checks.
                symbol = ConvertFromHOT(symbol); // 合約括弧內日期字眼移除

                // The rows take the widget's Symbol property, not the converted parameter. This
                // happens before the early return, so it runs even when the symbol is already
                // subscribed.
                lock (QuoteDataGridItemsSource)
                {
                    foreach (QuoteDataViewModel dataRow in QuoteDataGridItemsSource.Cast<QuoteDataViewModel>().ToList())
                    {
                        dataRow.Symbol = Symbol;
                    }
                }

                #region IF 目前訂閱 = 要訂閱 , 直接 return
                // ====================
                // 目前訂閱 = 要訂閱 , 直接 return
                // ====================
                if (!string.IsNullOrEmpty(SubedSymbol) && SubedSymbol == symbol)//商品比對 不用分混島價
                    return;
                #endregion

                #region 取得此商品小數位數‧以便對商品設定正確的PriceIteration小數位數
                // The returned string is used as the tick size. digit_len counts the characters
                // after the decimal point: "0.25" gives 2, "5" gives 0, and a failed parse leaves
                // -1. For spreads, digit_len and ticksize keep their previous values.
                string strTicksize = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbol);
                if (!IsSpread)
                {
                    digit_len = -1;
                    ticksize = default(decimal);
                    if (decimal.TryParse(strTicksize, out ticksize))
                    {
                        string st = ticksize.ToString();
                        if (st.IndexOf('.') > 0)
                        {
                            digit_len = st.Length - (st.IndexOf('.') + 1);
                        }
                        else
                            digit_len = 0;
                    }
                }
                #endregion

                #region 訂閱本商品
                // SubedSymbol is set before the subscription calls, so a repeat call with the same
                // symbol returns at the earlier check.
                SubedSymbol = symbol;
                QuoteSummary.ClearData();
                QuoteSummary.Symbol = SubedSymbol;
                
                SelectedAccount.Symbol = SubedSymbol;

                QuoteAPI.SubSymbol(symbol);
                QuoteAPI.SubGreeks(symbol, "");
                // For symbols starting "TC.O", the underlying named in QuoteSummary is also
                // subscribed when it is not empty.
                if (symbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying))
                {
                    QuoteAPI.SubSymbol(QuoteSummary.Underlying);
                }
                // The price-list subscription is made only for non-spread symbols.
                if (!IsSpread)
                {
                    //訂閱小數位(8)擋BidAsk List
                    QuoteAPI.SubPriceList(symbol, 0, 0);
                }
                #endregion

                bSetScoll = true;

                string strPositionEffect = "";
                string[] arrPositionEffect = null;

                #region PositionEffect 先設定為開啟
                // PositionEffect is a ';'-separated list of codes. The dispatcher block below
                // tests for "O", "C", "A" and "AC", and treats an empty string as allowing both
                // open and close.
                TCoreAPI.Util.InstrumentInfo ii = TCoreAPI.Util.GetInstrumentInfo(symbol);
                strPositionEffect = ii.PositionEffect;
                //Item1，Tag=2，開/平
                //Item2，Tag=1，平
                //Item3，Tag=0，開
                //Item4，Tag=3，平(上)
                //Item5，Tag=4，強平
                commonLogs.Debug(this, "[DoSubSymbol] symbol=" + symbol + " PositionEffect=" + strPositionEffect);
                arrPositionEffect = strPositionEffect.Split(new char[] { ';' });
                #endregion

                #region Dispatcher
                // The combo-box changes are queued on the UI dispatcher at ContextIdle priority.
                // The order-matrix code after this block runs without waiting for them. The
                // delegate captures symbol, strPositionEffect and arrPositionEffect.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                    delegate
                    {

                        // For "TC.S." symbols the position-effect combo is hidden and its grid
                        // column width is set to zero. All other symbols get a star-sized column.
                        if (symbol.StartsWith("TC.S."))
                        {
                            combobox_PositionEffect.Visibility = Visibility.Collapsed;
                            grid_order_setting.ColumnDefinitions[0].Width = new GridLength(0);
                        }
                        else
                        {
                            combobox_PositionEffect.Visibility = Visibility.Visible;
                            grid_order_setting.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        }
                        // Spreads ignore the instrument's codes and are treated as "O;C", so both
                        // open and close choices apply.
                        if (IsSpread)
                        {
                            strPositionEffect = "O;C";
                            arrPositionEffect = strPositionEffect.Split(new char[] { ';' });
                        }
                        // When closing is allowed, SHFE and INE symbols show tags 2 and 3 and hide
                        // tag 1. All other symbols do the reverse. When closing is not allowed,
                        // tags 1, 2 and 3 are all hidden.
                        if (arrPositionEffect.Contains("C") || strPositionEffect == "")
                        {
                            if (symbol.Contains(".SHFE.") || symbol.Contains(".INE."))
                            {
                                foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                                {
                                    if (item.Tag.ToString() == "2" || item.Tag.ToString() == "3")
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else if (item.Tag.ToString() == "1")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                            else
                            {
                                foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                                {
                                    if (item.Tag.ToString() == "2" || item.Tag.ToString() == "3")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else if (item.Tag.ToString() == "1")
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                        else//不可平倉
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "1" || item.Tag.ToString() == "2" || item.Tag.ToString() == "3")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        //強平
                        if (arrPositionEffect.Contains("A") || arrPositionEffect.Contains("AC"))
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "4" || item.Tag.ToString() == "401")
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "4" || item.Tag.ToString() == "401")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        //開倉
                        if (arrPositionEffect.Contains("O") || strPositionEffect == "")
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "0")
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "0")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        //台股期貨/臺股選擇權，開倉選擇權強平下單
                        if (symbol.StartsWith("TC.F.TWF") || symbol.StartsWith("TC.O.TWF"))
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "401")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        if (!symbol.StartsWith("TC.F") && !symbol.StartsWith("TC.O"))//不为期货
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "401")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        //50ETF/300ETF期權組合單
                        if (symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE."))
                        {
                            if (symbol.Contains(".C."))
                            {
                                foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                                {
                                    if (item.Tag.ToString() == "10" || item.Tag.ToString() == "11")
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                                {
                                    if (item.Tag.ToString() == "10" || item.Tag.ToString() == "11")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Tag.ToString() == "10" || item.Tag.ToString() == "11")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        // If the current selection was just hidden, it is cleared. The first
                        // visible item is then selected. If no item is visible, the selection
                        // stays null.
                        if (combobox_PositionEffect.SelectedItem != null && (combobox_PositionEffect.SelectedItem as ComboBoxItem).Visibility == Visibility.Collapsed)
                        {
                            combobox_PositionEffect.SelectedIndex = -1;
                        }
                        if (combobox_PositionEffect.SelectedItem == null)
                        {
                            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    combobox_PositionEffect.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }));
                #endregion

                //================
                //Set OrderType Matrix if Symbol is Different
                //================
                if (old_symbol != symbol)//商品比對 不用分混島價
                {
                    if (string.IsNullOrEmpty(old_symbol))//第一次委託查詢matrix
                    {
                        GetTradePreferenceSetting(symbol);//設定每個商品的預設價量與quickOrder
                        GetOrderTypeMatrix(this.SelectedAccount.Account, this.SelectedAccount.BrokerID, true);
                    }
                    else
                    {
                        string[] strArr = old_symbol.Split(new char[] { '.' });//0.0.1.1拆分為0/0/1/1
                        string[] strArr2 = symbol.Split(new char[] { '.' });
                        string strOldTmp = "";
                        if (strArr.Length > 0) strOldTmp += strArr[0];
                        if (strArr.Length > 1) strOldTmp = strOldTmp + "." + strArr[1];
                        if (strArr.Length > 2) strOldTmp = strOldTmp + "." + strArr[2];
                        if (strArr.Length > 3) strOldTmp = strOldTmp + "." + strArr[3];
                        string strTmp = "";
                        if (strArr2.Length > 0) strTmp += strArr2[0];
                        if (strArr2.Length > 1) strTmp = strTmp + "." + strArr2[1];
                        if (strArr2.Length > 2) strTmp = strTmp + "." + strArr2[2];
                        if (strArr2.Length > 3) strTmp = strTmp + "." + strArr2[3];
                        if (strOldTmp != strTmp)
                        {
                            GetTradePreferenceSetting(symbol);//設定每個商品的預設價量與quickOrder
                            GetOrderTypeMatrix(this.SelectedAccount.Account, this.SelectedAccount.BrokerID, true);
                        }
                    }
                }

                // old_symbol is updated even when no fetch happened, so the next comparison is
                // always against the most recently subscribed symbol.
                old_symbol = symbol;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
    }
}
