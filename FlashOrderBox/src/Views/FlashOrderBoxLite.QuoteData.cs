/*
 * Handles each quote from the quote service for the symbol this Lite ladder shows, and for that
 * symbol's underlying when the subscribed symbol starts with "TC.O". A quote for the subscribed
 * symbol first refreshes the QuoteSummary header fields, while an underlying quote only sets
 * UnderlyingLast. For Index, Future and Stock symbols the handler then resolves the trading and
 * mid prices, rebuilds the ten-level depth arrays and the price-to-volume maps, and tracks the
 * inner and outer trade volume. It also formats the display and limit-price strings, seeds the
 * ladder centre price and redraws the bid/ask columns. All of this state lives in fields of the
 * partial class that the ladder drawing methods read, so the order of the steps matters: centre
 * price, then price units, then colours and grid. Any exception is logged and ends processing of
 * that quote.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains.Services;
using System.Windows.Controls;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json.Linq;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite
    {
        // The Lite box's quote handler, subscribed in FlashOrderBoxLite.cs. The Lite box is a copy of
        // FlashOrderBoxView, so this is the full box's handler
        // (FlashOrderBoxView.QuoteData.xaml.cs) on the Lite box's fields of the same names, without what the
        // Lite box does not have: the spread branch, the price-list panel and its price counts.
        DateTime quote_tick_time;
        /// <summary>
        /// Display string of the resolved trading price (raw price passed through
        /// TCoreConvertToDisplay), rewritten by every Index, Future and Stock quote.
        /// </summary>
        string strTradePrice = "";

        /// <summary>
        /// Takes the raw quote, whose prices are longs scaled by 10^10 with long.MinValue meaning
        /// "no value". It writes the results into the class's shared ladder fields and then calls
        /// the drawing methods. No step returns a value; the one early exit is the symbol filter.
        /// </summary>
        private void QuoteAPI_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            try
            {
                // A quote passes when its symbol is the subscribed one. A quote for another symbol
                // passes only as the underlying of a "TC.O" subscription whose Underlying is
                // known; every other quote is dropped here.
                if (quote.Symbol != SubedSymbol)
                {
                    if (!SubedSymbol.StartsWith("TC.O") || string.IsNullOrEmpty(QuoteSummary.Underlying) || quote.Symbol != QuoteSummary.Underlying)
                    {
                        return;
                    }
                }


                // The summary header is fed only by quotes of the summary's own symbol, so an
                // underlying quote skips this block and goes straight to the UnderlyingLast branch
                // below.
                if (QuoteSummary.Symbol == quote.Symbol)
                {
                    QuoteSummary.Last = quote.TradingPriceString;
                    QuoteSummary.lLast = quote.TradingPrice;
                    // The change text joins the two strings as ChangeString + " (" +
                    // ChangePercentString + ")", so "1.5" and "0.30%" give "1.5 (0.30%)". An empty
                    // ChangeString blanks the field instead of showing " ()".
                    if (!string.IsNullOrEmpty(quote.ChangeString))
                    {
                        QuoteSummary.Change = quote.ChangeString + " (" + quote.ChangePercentString + ")";
                    }
                    else
                    {
                        QuoteSummary.Change = "";
                    }
                    // The spread is only computed when both sides are present, because subtracting
                    // a long.MinValue side would give a meaningless number. Example: ask
                    // 1005000000000 and bid 1002500000000 differ by 2500000000, which is 0.25
                    // after dividing by the 10^10 scale.
                    if (quote.Bid != Int64.MinValue && quote.Ask != Int64.MinValue)
                    {
                        QuoteSummary.Spread = ((decimal)(quote.Ask - quote.Bid) / 10000000000m).ToString();
                    }
                    else
                    {
                        // A dash stands in for the spread when either best price is missing.
                        QuoteSummary.Spread = "-";
                    }
                    QuoteSummary.Open = quote.OpeningPriceString;
                    QuoteSummary.lOpen = quote.OpeningPrice;
                    QuoteSummary.High = quote.HighPriceString;
                    QuoteSummary.lHigh = quote.HighPrice;
                    QuoteSummary.Low = quote.LowPriceString;
                    QuoteSummary.lLow = quote.LowPrice;
                    QuoteSummary.PreClose = quote.YClosedPriceString;
                    QuoteSummary.TradeVolume = quote.TradeVolumeString;
                    QuoteSummary.lReference = quote.ReferencePrice;
                    QuoteSummary.lUpper = quote.UpperLimitPrice;
                    QuoteSummary.lLow = quote.LowerLimitPrice;
                    QuoteSummary.Bid = quote.BidString;
                    QuoteSummary.Ask = quote.AskString;
                    QuoteSummary.lBid = quote.Bid;
                    QuoteSummary.lAsk = quote.Ask;
                    QuoteSummary.BidVolume = quote.BidVolume;
                    QuoteSummary.AskVolume = quote.AskVolume;

                    // The column-width timer is started by the first summary quote only. The flag
                    // is cleared first, so later quotes never start it again.
                    if (isQuoteSummaryFirstOnQuoteData == true)
                    {
                        isQuoteSummaryFirstOnQuoteData = false;
                        StartSetColumnWidthTimer(this.dataGrid_quote);
                    }

                    viewModel.UpdateTime = quote.FilledTimeString;
                }

                // An underlying quote updates only the underlying's last price and returns, so the
                // ladder fields below are only ever driven by the subscribed symbol's own quotes.
                if (SubedSymbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying) && QuoteSummary.Underlying == quote.Symbol)
                {
                    QuoteSummary.UnderlyingLast = quote.TradingPriceString;
                    return;
                }

                // 測試用
                try
                {
                    // Writes a debug line at most once per local minute. TradeDate must have at
                    // least eight digits, read as year, month and day. FilledTime is read as
                    // HHmmss: 93015 gives (93015/10000)%100 = 9, (93015/100)%100 = 30 and
                    // 93015%100 = 15, so "09:30:15". Any parse failure is swallowed by the empty
                    // catch and only skips the log.
                    if (quote.TradeDate.ToString().Length >= 8 && quote.FilledTime > 0)
                    {
                        string quote_date = quote.TradeDate.ToString();
                        if (quote_date.Length >= 8)
                            quote_date = quote_date.Substring(0, 4) + "/" + quote_date.Substring(4, 2) + "/" + quote_date.Substring(6, 2);
                        string quote_time = string.Format("{0:00}:{1:00}:{2:00}", (quote.FilledTime / 10000) % 100, (quote.FilledTime / 100) % 100, (quote.FilledTime) % 100);

                        // The parsed time is marked as UTC and then converted to local time, so
                        // the minute comparison and the stored tick time are both in local time.
                        DateTime dt_0 = DateTime.SpecifyKind(DateTime.Parse(quote_date + " " + quote_time), DateTimeKind.Utc);
                        DateTime dt_1 = dt_0.ToLocalTime();

                        // Logs only when the HH:mm of this quote differs from the last logged one.
                        // quote_tick_time starts at the default DateTime (00:00), so the first
                        // timed quote of any other minute is logged.
                        if (dt_1.ToString("HH:mm") != quote_tick_time.ToString("HH:mm"))
                        {
                            quote_tick_time = dt_1;
                            commonLogs.Debug(this, String.Format("[QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} v={4} b={5} bv={6} a={7} av={8}",
                            quote.Symbol,
                            quote.TradeDate,
                            quote.FilledTime,
                            quote.TradingPrice,
                            quote.TradeQuantity,
                            quote.Bid,
                            quote.BidVolume,
                            quote.Ask,
                            quote.AskVolume));
                        }
                    }
                }
                catch
                {

                }

                // Only Index, Future and Stock quotes reach the ladder. A quote of any other
                // symbol type matches no case and ends after the summary update above.
                switch (quote.SymbolType)
                {
                    case SymbolType.Index:
                        // The trading price falls back in order. It uses TradingPrice, then
                        // SimPrice when that is long.MinValue or 0, and then YClosedPrice when the
                        // sim price is also missing or 0. simPrice is reset to 0 first, so it only
                        // holds a value when the fallback was taken.
                        tradingPrice = quote.TradingPrice;
                        midPrice = quote.MidPrice;
                        simPrice = 0;

                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            simPrice = quote.SimPrice;
                            tradingPrice = simPrice;
                        }
                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.YClosedPrice;
                        }
                        // A missing or zero mid price takes the trading price resolved above, so
                        // the mid price is never emptier than the trading price.
                        if (midPrice == Int64.MinValue || midPrice == 0)
                        {
                            midPrice = tradingPrice;
                        }

                        // The two prices match only when the sim price was adopted: otherwise
                        // simPrice is 0 and tradingPrice is nonzero, unless every fallback was 0.
                        // In that case the simulated volume is shown; otherwise the real traded
                        // volume is used.
                        if (tradingPrice == simPrice)
                        {
                            tradeVolume = (int)quote.SimVolume;
                        }
                        else
                        {
                            tradeVolume = (int)quote.TradeVolume;
                        }
                        tradingQuantity = quote.TradeQuantity;      //取得最近成交量

                        // Index 0 holds the best level. The arrays keep all ten levels, including
                        // long.MinValue gaps, while the maps below keep only the levels that are
                        // present.
                        AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                        BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

                        // The maps are emptied before refilling so that a level which left the
                        // book does not linger. They are keyed by raw price, so if two levels
                        // carry the same price, the later level's volume wins.
                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();

                        if (quote.Ask != Int64.MinValue) AskPriceVolume[quote.Ask] = quote.AskVolume;
                        if (quote.Ask1 != Int64.MinValue) AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        if (quote.Ask2 != Int64.MinValue) AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        if (quote.Ask3 != Int64.MinValue) AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        if (quote.Ask4 != Int64.MinValue) AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        if (quote.Ask5 != Int64.MinValue) AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        if (quote.Ask6 != Int64.MinValue) AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        if (quote.Ask7 != Int64.MinValue) AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        if (quote.Ask8 != Int64.MinValue) AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        if (quote.Ask9 != Int64.MinValue) AskPriceVolume[quote.Ask9] = quote.AskVolume9;

                        if (quote.Bid != Int64.MinValue) BidPriceVolume[quote.Bid] = quote.BidVolume;
                        if (quote.Bid1 != Int64.MinValue) BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        if (quote.Bid2 != Int64.MinValue) BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        if (quote.Bid3 != Int64.MinValue) BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        if (quote.Bid4 != Int64.MinValue) BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        if (quote.Bid5 != Int64.MinValue) BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        if (quote.Bid6 != Int64.MinValue) BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        if (quote.Bid7 != Int64.MinValue) BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        if (quote.Bid8 != Int64.MinValue) BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        if (quote.Bid9 != Int64.MinValue) BidPriceVolume[quote.Bid9] = quote.BidVolume9;

                        // Each guarded assignment ends with the field equal to the quote's value,
                        // so these lines simply copy the session high, low, open, previous close
                        // and reference prices.
                        if (highPrice != quote.HighPrice) highPrice = quote.HighPrice;
                        if (lowPrice != quote.LowPrice) lowPrice = quote.LowPrice;
                        if (openingPrice != quote.OpeningPrice) openingPrice = quote.OpeningPrice;
                        if (yClosedPrice != quote.YClosedPrice) yClosedPrice = quote.YClosedPrice;
                        if (referencePrice != quote.ReferencePrice) referencePrice = quote.ReferencePrice;

                        // Index quotes take the best prices straight from Bid and Ask. The centre
                        // line is their integer mean: bid 1002500000000 and ask 1005000000000 give
                        // 1003750000000, and an odd sum truncates toward zero.
                        bestAsk = quote.Ask;
                        bestBid = quote.Bid;
                        centerLinePrice = (bestAsk + bestBid) / 2;

                        int tempBidQuantity = 0;
                        int tempAskQuantity = 0;

                        // The trade-side split runs only when cumulative TradeVolume grew past the
                        // last value seen. A FlagOfBuySell other than 1 or 2 leaves both
                        // temporaries at 0, which zeroes both m_bidQuantity and m_askQuantity.
                        if (m_tradeVolume < quote.TradeVolume)	// 成交量有变化才处理
                        {
                            m_tradeVolume = quote.TradeVolume;
                            m_flagOfBuySell = quote.FlagOfBuySell;	// 更新内/外盘的成交状态

                            if (quote.FlagOfBuySell == 1)
                            {
                                tempBidQuantity = quote.TradeQuantity;	// 内盘
                            }
                            else if (quote.FlagOfBuySell == 2)
                            {
                                tempAskQuantity = quote.TradeQuantity;	// 外盘
                            }

                            if (m_bidQuantity != tempBidQuantity)	// 内盘量有变化
                            {
                                m_bidQuantity = tempBidQuantity;
                            }

                            if (m_askQuantity != tempAskQuantity)	// 外盘量有变化
                            {
                                m_askQuantity = tempAskQuantity;
                            }
                        }

                        // The display strings are derived from the resolved prices, so a fallback
                        // trading price (sim or previous close) is what the ladder shows as the
                        // trade price.
                        strTradePrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, lowPrice);

                        #region <保留跌停板的最小 price filter>

                        // A limit price given by the quote is shown as it comes. Without one, the
                        // price is derived by GetDownPrice from the session low, passing the
                        // number of ticks in a tenth of that low. Example: with a tick of 0.25
                        // (2500000000 raw) and a low of 100 (1000000000000 raw), 1000000000000 /
                        // 10 / 2500000000 = 40.
                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            // The tick size is converted to raw 10^10 units so it can divide the
                            // raw price. Here, a failure in this step or in GetDownPrice reaches
                            // the outer catch and ends this quote.
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);
                            strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetDownPrice(this.Symbol, lowPrice, (int)(lowPrice / 10 / tempTickSize)));
                        }

                        #endregion

                        #region <保留漲停板的最小 price filter>

                        // Mirrors the lower limit: the quote's upper limit is used when present,
                        // otherwise GetUpPrice is called from the session high with the ticks in a
                        // tenth of the high.
                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);
                            strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetUpPrice(this.Symbol, highPrice, (int)(highPrice / 10 / tempTickSize)));
                        }

                        #endregion

                        // The ladder centre is seeded with the trading price only while it is
                        // still unset (long.MinValue). After that it is left to the scrolling and
                        // centring code.
                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }

                        if (bSetScoll == true)
                        {
                            bSetScoll = false;
                        }

                        // The first quote of an Index symbol draws the ladder once. If
                        // isFirstSetPrice is set, the price rows are rebuilt around the centre and
                        // the grid is refreshed; otherwise the rows are aligned to the trade
                        // price.
                        if (isFirstQuote)
                        {
                            isFirstQuote = false;
                            if (isFirstSetPrice)
                            {
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                UpdateBidAskGrid();
                            }
                            else
                            {
                                UpdateListTradePrice();
                            }
                        }

                        // With auto-centring set to "1", ToMidPrice is tried first, and the
                        // columns are repainted here only when it returns false. Without
                        // auto-centring they are repainted on every quote. The grid itself is
                        // refreshed only while compressLevel is above 0.
                        if (FlashOrderBoxLite_AutoCenterPrice == "1")
                        {
                            if (ToMidPrice() == false)
                            {
                                UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                                if (compressLevel > 0)
                                {
                                    UpdateBidAskGrid();
                                }
                            }
                        }
                        else
                        {
                            UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                            if (compressLevel > 0)
                            {
                                UpdateBidAskGrid();
                            }
                        }
                        break;

                    // Futures follow the Index steps, with two differences. The best prices come
                    // from BestBid/BestAsk, and the price rows are rebuilt on every quote while
                    // compressLevel is above 0.
                    case SymbolType.Future:
                        tradingPrice = quote.TradingPrice;
                        midPrice = quote.MidPrice;
                        simPrice = 0;

                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            simPrice = quote.SimPrice;
                            tradingPrice = simPrice;
                        }
                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.YClosedPrice;
                        }
                        if (midPrice == Int64.MinValue || midPrice == 0)
                        {
                            midPrice = tradingPrice;
                        }

                        if (tradingPrice == simPrice)
                        {
                            tradeVolume = (int)quote.SimVolume;
                        }
                        else
                        {
                            tradeVolume = (int)quote.TradeVolume;
                        }
                        tradingQuantity = quote.TradeQuantity;      //取得最近成交量

                        AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                        BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };


                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();

                        if (quote.Ask != Int64.MinValue) AskPriceVolume[quote.Ask] = quote.AskVolume;
                        if (quote.Ask1 != Int64.MinValue) AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        if (quote.Ask2 != Int64.MinValue) AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        if (quote.Ask3 != Int64.MinValue) AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        if (quote.Ask4 != Int64.MinValue) AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        if (quote.Ask5 != Int64.MinValue) AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        if (quote.Ask6 != Int64.MinValue) AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        if (quote.Ask7 != Int64.MinValue) AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        if (quote.Ask8 != Int64.MinValue) AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        if (quote.Ask9 != Int64.MinValue) AskPriceVolume[quote.Ask9] = quote.AskVolume9;

                        if (quote.Bid != Int64.MinValue) BidPriceVolume[quote.Bid] = quote.BidVolume;
                        if (quote.Bid1 != Int64.MinValue) BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        if (quote.Bid2 != Int64.MinValue) BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        if (quote.Bid3 != Int64.MinValue) BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        if (quote.Bid4 != Int64.MinValue) BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        if (quote.Bid5 != Int64.MinValue) BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        if (quote.Bid6 != Int64.MinValue) BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        if (quote.Bid7 != Int64.MinValue) BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        if (quote.Bid8 != Int64.MinValue) BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        if (quote.Bid9 != Int64.MinValue) BidPriceVolume[quote.Bid9] = quote.BidVolume9;

                        if (highPrice != quote.HighPrice) highPrice = quote.HighPrice;
                        if (lowPrice != quote.LowPrice) lowPrice = quote.LowPrice;
                        if (openingPrice != quote.OpeningPrice) openingPrice = quote.OpeningPrice;
                        if (yClosedPrice != quote.YClosedPrice) yClosedPrice = quote.YClosedPrice;
                        if (referencePrice != quote.ReferencePrice) referencePrice = quote.ReferencePrice;

                        // BestBid/BestAsk are preferred; each side falls back to the level-0
                        // Bid/Ask separately when it is long.MinValue.
                        bestBid = quote.BestBid;
                        bestAsk = quote.BestAsk;
                        if (bestBid == Int64.MinValue)
                            bestBid = quote.Bid;
                        if (bestAsk == Int64.MinValue)
                            bestAsk = quote.Ask;
                        centerLinePrice = (bestAsk + bestBid) / 2;

                        tempBidQuantity = 0;
                        tempAskQuantity = 0;

                        // Same trade-side split as the Index case: only a grown cumulative volume
                        // updates the flag and the inner and outer quantities.
                        if (m_tradeVolume < quote.TradeVolume)	// 成交量有變化才處理
                        {
                            m_tradeVolume = quote.TradeVolume;
                            m_flagOfBuySell = quote.FlagOfBuySell;	// 更新內/外盤的成交狀態

                            if (quote.FlagOfBuySell == 1)
                            {
                                tempBidQuantity = quote.TradeQuantity;	// 內盤
                            }
                            else if (quote.FlagOfBuySell == 2)
                            {
                                tempAskQuantity = quote.TradeQuantity;	// 外盤
                            }

                            if (m_bidQuantity != tempBidQuantity)	// 內盤量有變化
                            {
                                m_bidQuantity = tempBidQuantity;
                            }

                            if (m_askQuantity != tempAskQuantity)	// 外盤量有變化
                            {
                                m_askQuantity = tempAskQuantity;
                            }
                        }

                        var datetime_now = DateTime.Now;

                        strTradePrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, lowPrice);

                        var instrument = TCoreAPI.Util.GetInstrumentInfo(this.Symbol);

                        #region <保留跌停板的最小 price filter>

                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            // For futures the derived limit is wrapped in its own try, so a
                            // failing tick-size or GetDownPrice call keeps the previous
                            // strLowerLimitPrice instead of ending the quote.
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);
                            try
                            {
                                strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetDownPrice(this.Symbol, lowPrice, (int)(lowPrice / 10 / tempTickSize)));
                            }
                            catch
                            {

                            }
                        }

                        #endregion

                        #region <保留漲停板的最小 price filter>

                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);

                            // Likewise, a failing GetUpPrice keeps the previous strUpperLimitPrice
                            // and lets the rest of the quote run.
                            try
                            {
                                strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetUpPrice(this.Symbol, highPrice, (int)(highPrice / 10 / tempTickSize)));
                            }
                            catch
                            {

                            }
                        }

                        #endregion

                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }

                        if (bSetScoll == true)
                        {
                            bSetScoll = false;
                        }

                        // With compression on, the price rows are rebuilt around the centre on
                        // every futures quote and the first-quote path is skipped. Without it, the
                        // first draw waits until nCenterPrice is set; that fails only when every
                        // trading-price fallback was long.MinValue, and then isFirstQuote stays
                        // true and the next quote tries again.
                        if (compressLevel > 0)
                        {
                            UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                        }
                        else if (isFirstQuote)
                        {
                            if (nCenterPrice != long.MinValue)
                            {
                                isFirstQuote = false;
                                if (isFirstSetPrice)
                                {
                                    UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                    UpdateBidAskGrid();
                                }
                                else
                                {
                                    UpdateListTradePrice();
                                }
                            }
                        }

                        // Same repaint rule as the Index case: ToMidPrice first when auto-centring
                        // is on, and a grid refresh only under compression.
                        if (FlashOrderBoxLite_AutoCenterPrice == "1")
                        {
                            if (ToMidPrice() == false)
                            {
                                UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                                if (compressLevel > 0)
                                {
                                    UpdateBidAskGrid();
                                }
                            }
                        }
                        else
                        {
                            UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                            if (compressLevel > 0)
                            {
                                UpdateBidAskGrid();
                            }
                        }
                        break;
                    // Stocks follow the futures steps. They add one extra step that pulls the
                    // centre toward the best bid when compressLevel is 2 or more.
                    case SymbolType.Stock:
                        tradingPrice = quote.TradingPrice;
                        midPrice = quote.MidPrice;
                        simPrice = 0;

                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            simPrice = quote.SimPrice;
                            tradingPrice = simPrice;
                        }
                        if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                        {
                            tradingPrice = quote.YClosedPrice;
                        }
                        if (midPrice == Int64.MinValue || midPrice == 0)
                        {
                            midPrice = tradingPrice;
                        }

                        if (tradingPrice == simPrice)
                        {
                            tradeVolume = (int)quote.SimVolume;
                        }
                        else
                        {
                            tradeVolume = (int)quote.TradeVolume;
                        }
                        tradingQuantity = quote.TradeQuantity;      //取得最近成交量

                        AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                        BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };


                        AskPriceVolume.Clear();
                        BidPriceVolume.Clear();

                        if (quote.Ask != Int64.MinValue) AskPriceVolume[quote.Ask] = quote.AskVolume;
                        if (quote.Ask1 != Int64.MinValue) AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                        if (quote.Ask2 != Int64.MinValue) AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                        if (quote.Ask3 != Int64.MinValue) AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                        if (quote.Ask4 != Int64.MinValue) AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                        if (quote.Ask5 != Int64.MinValue) AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                        if (quote.Ask6 != Int64.MinValue) AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                        if (quote.Ask7 != Int64.MinValue) AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                        if (quote.Ask8 != Int64.MinValue) AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                        if (quote.Ask9 != Int64.MinValue) AskPriceVolume[quote.Ask9] = quote.AskVolume9;

                        if (quote.Bid != Int64.MinValue) BidPriceVolume[quote.Bid] = quote.BidVolume;
                        if (quote.Bid1 != Int64.MinValue) BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                        if (quote.Bid2 != Int64.MinValue) BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                        if (quote.Bid3 != Int64.MinValue) BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                        if (quote.Bid4 != Int64.MinValue) BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                        if (quote.Bid5 != Int64.MinValue) BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                        if (quote.Bid6 != Int64.MinValue) BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                        if (quote.Bid7 != Int64.MinValue) BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                        if (quote.Bid8 != Int64.MinValue) BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                        if (quote.Bid9 != Int64.MinValue) BidPriceVolume[quote.Bid9] = quote.BidVolume9;

                        if (highPrice != quote.HighPrice) highPrice = quote.HighPrice;
                        if (lowPrice != quote.LowPrice) lowPrice = quote.LowPrice;
                        if (openingPrice != quote.OpeningPrice) openingPrice = quote.OpeningPrice;
                        if (yClosedPrice != quote.YClosedPrice) yClosedPrice = quote.YClosedPrice;
                        if (referencePrice != quote.ReferencePrice) referencePrice = quote.ReferencePrice;

                        bestBid = quote.BestBid;
                        bestAsk = quote.BestAsk;
                        if (bestBid == Int64.MinValue)
                            bestBid = quote.Bid;
                        if (bestAsk == Int64.MinValue)
                            bestAsk = quote.Ask;
                        centerLinePrice = (bestAsk + bestBid) / 2;

                        tempBidQuantity = 0;
                        tempAskQuantity = 0;

                        if (m_tradeVolume < quote.TradeVolume)	// 成交量有變化才處理
                        {
                            m_tradeVolume = quote.TradeVolume;
                            m_flagOfBuySell = quote.FlagOfBuySell;	// 更新內/外盤的成交狀態

                            // m_flagOfBuySell was just set from the quote, so testing it is the
                            // same as testing quote.FlagOfBuySell as the other cases do.
                            if (m_flagOfBuySell == 1)
                            {
                                tempBidQuantity = quote.TradeQuantity;	// 內盤
                            }
                            else if (m_flagOfBuySell == 2)
                            {
                                tempAskQuantity = quote.TradeQuantity;	// 外盤
                            }

                            if (m_bidQuantity != tempBidQuantity)	// 內盤量有變化
                            {
                                m_bidQuantity = tempBidQuantity;
                            }

                            if (m_askQuantity != tempAskQuantity)	// 外盤量有變化
                            {
                                m_askQuantity = tempAskQuantity;
                            }
                        }

                        var date2 = DateTime.Now;

                        strTradePrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, tradingPrice);
                        strHighPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, highPrice);
                        strLowPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, lowPrice);
                        var bid = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.Bid);  
                        var ask = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.Ask);
                        var trading = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);

                        #region <保留跌停板的最小 price filter>

                        if (quote.LowerLimitPrice != long.MinValue)
                        {
                            strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                        }
                        else
                        {
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);
                            strLowerLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetDownPrice(this.Symbol, lowPrice, (int)(lowPrice / 10 / tempTickSize)));
                        }

                        #endregion

                        #region <保留漲停板的最小 price filter>

                        if (quote.UpperLimitPrice != long.MinValue)
                        {
                            strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        }
                        else
                        {
                            Int64 tempTickSize = (Int64)(GetTickSize(this.Symbol) * 10000000000);
                            strUpperLimitPrice = QuoteAPI.TCoreConvertToDisplay(quote.Symbol, GetUpPrice(this.Symbol, highPrice, (int)(highPrice / 10 / tempTickSize)));
                        }

                        #endregion

                        if (nCenterPrice == long.MinValue)
                        {
                            nCenterPrice = tradingPrice;
                        }

                        if (bSetScoll == true)
                        {
                            bSetScoll = false;
                        }

                        if (compressLevel > 0)
                        {
                            // 複合式報價改變 CenterPrice 繪製

                            #region <壓盤服務處理>

                            if (compressLevel >= 2)
                            {
                                // Runs only when both level-0 prices are positive. While the
                                // centre lies strictly between the best ask and best bid and
                                // differs from the trading price, it is moved through GetDownPrice
                                // with a count of 1. The loop ends once it leaves that gap or
                                // reaches the trading price.
                                if (AskPrice[0] > 0 && BidPrice[0] > 0)
                                {
                                    while (AskPrice[0] > nCenterPrice && BidPrice[0] < nCenterPrice && nCenterPrice != tradingPrice)
                                    {
                                        nCenterPrice = GetDownPrice(symbol, nCenterPrice, 1);
                                    }
                                }
                            }

                            #endregion

                            // The rows are rebuilt around the centre after any adjustment, so the
                            // compressed ladder is drawn from the moved centre.
                            UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                        }
                        else if (isFirstQuote)
                        {
                            // Unlike the futures path, the stock first-quote draw does not wait
                            // for nCenterPrice to be set. It clears isFirstQuote on the first
                            // stock quote with compression off.
                            isFirstQuote = false;
                            if (isFirstSetPrice)
                            {
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                UpdateBidAskGrid();
                            }
                            else
                            {
                                UpdateListTradePrice();
                            }
                        }

                        // Same repaint rule as the other cases: ToMidPrice first when
                        // auto-centring is "1", otherwise the columns are repainted, and the grid
                        // is refreshed only under compression.
                        if (FlashOrderBoxLite_AutoCenterPrice == "1")
                        {
                            if (ToMidPrice() == false)
                            {
                                UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                                if (compressLevel > 0)
                                {
                                    UpdateBidAskGrid();
                                }
                            }
                        }
                        else
                        {
                            UpdateBidAskList_Greeks_Color(quote.Symbol, AskPriceVolume, BidPriceVolume, true);
                            if (compressLevel > 0)
                            {
                                UpdateBidAskGrid();
                            }
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Fields already written before the exception keep their new values. The remaining
                // steps for this quote, including the repaint, are skipped until the next quote
                // arrives.
                commonLogs.Error(this, ex);
            }
        }
    }
}
