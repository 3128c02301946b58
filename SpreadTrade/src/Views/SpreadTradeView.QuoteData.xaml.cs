/*
 * Turns each incoming quote for the one subscribed symbol into the state behind a price-ladder
 * grid, then lays out the grid's price column around a center price. QuoteAPI_OnQuoteData drops
 * quotes for other symbols. For futures and stocks it copies ten ask and ten bid levels into
 * arrays and price-to-volume dictionaries, picks a usable trade price, and adds each new trade's
 * quantity to per-price buy or sell totals. It then either re-lays the price column through
 * UpdateListPriceUnit or refreshes the bid/ask list. UpdateListPriceUnit steps up and down from
 * the center one merged tick at a time and asks CheckCompressLevel whether each price earns a row.
 * The methods share state only through the instance fields, so the handler must fill the arrays,
 * dictionaries and tradingPrice before any layout runs.
 */
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using SpreadTrade.DataModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using TCoreAPI;
using Prism.Events;

namespace SpreadTrade.Views
{
    public partial class SpreadTradeView
    {
        /// <summary>
        /// Tick值
        /// </summary>
        private decimal TickSize = 0;

        /// <summary>
        /// 買量
        /// </summary>
        private int m_bidQuantity = 0;

        /// <summary>
        /// 賣量
        /// </summary>
        private int m_askQuantity = 0;

        /// <summary>
        /// 買賣序號
        /// </summary>
        private int m_flagOfBuySell = 0;

        /// <summary>
        /// 現價成交量最大值
        /// </summary>
        private int m_currentTradesMax = 0;

        /// <summary>
        /// 現價成交量
        /// </summary>
        private int tradeVolume = 0;

        /// <summary>
        /// 實際成交量
        /// </summary>
        private long tradingQuantity = 0;

        /// <summary>
        /// 原始成交量
        /// </summary>
        private long m_tradeVolume = 0;

        /// <summary>
        /// 當前盤口最大掛量
        /// </summary>
        public int m_MarketMax = 0;

        /// <summary>
        /// 紀錄壓縮大小
        /// </summary>
        private int compressLevel = -1;

        /// <summary>
        /// Set to true only inside the work the stock branch queues on the UI thread; it never goes
        /// back to false here.
        /// </summary>
        private bool SetFirstPrice = false;

        /// <summary>
        /// Ask and bid price bounds read by CheckCompressLevel; a bound of zero or below makes the
        /// compression tests let every price through.
        /// </summary>
        private long ask_p_max = 0;
        private long ask_p_min = 0;
        private long bid_p_max = 0;
        private long bid_p_min = 0;

        /// <summary>
        /// QuoteDataList(Gridview ItemsSource)
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();

        /// <summary>
        /// 跳動點
        /// </summary>
        public int nMergeTick = 1;

        /// <summary>
        /// 商品代號
        /// </summary>
        public string SubedSymbol = "XXX";

        /// <summary>
        /// 交易價格
        /// </summary>
        private string strTradePrice = "";

        /// <summary>
        /// 顯示最高價
        /// </summary>
        private string strHighPrice = "0";

        /// <summary>
        /// 顯示最低價
        /// </summary>
        private string strLowPrice = "0";

        /// <summary>
        /// 賣出價格堆疊
        /// </summary>
        public long[] AskPrice = new long[10];

        /// <summary>
        /// 買進價格堆疊
        /// </summary>
        public long[] BidPrice = new long[10];

        /// <summary>
        /// 賣方紀錄Dictionary(price,volume)
        /// </summary>
        public Dictionary<long, int> AskPriceVolume = new Dictionary<long, int>();

        /// <summary>
        /// 買方紀錄Dictionary(price,volume)
        /// </summary>
        public Dictionary<long, int> BidPriceVolume = new Dictionary<long, int>();

        /// <summary>
        /// 賣方紀錄Dictionary(price,count)
        /// </summary>
        public Dictionary<long, int> AskPriceCount = new Dictionary<long, int>();

        /// <summary>
        /// 買方紀錄Dictionary(price,count)
        /// </summary>
        public Dictionary<long, int> BidPriceCount = new Dictionary<long, int>();

        /// <summary>
        /// 最佳買價
        /// </summary>
        public long bestBid = 0;

        /// <summary>
        /// 最佳賣價
        /// </summary>
        public long bestAsk = 0;

        /// <summary>
        /// 中心價位
        /// </summary>
        private long nCenterPrice = 0;

        /// <summary>
        /// 成交價格
        /// </summary>
        private long tradingPrice = 0;

        /// <summary>
        /// 中間價
        /// </summary>
        private long midPrice = 0;

        /// <summary>
        /// 試撮價格
        /// </summary>
        private long simPrice = 0;

        /// <summary>
        /// 最高價
        /// </summary>
        private long highPrice = 0;

        /// <summary>
        /// 最低價
        /// </summary>
        private long lowPrice = 0;

        /// <summary>
        /// 開盤價
        /// </summary>
        private long openingPrice = 0;

        /// <summary>
        /// 昨收價
        /// </summary>
        private long yClosedPrice = 0;

        /// <summary>
        /// 中線
        /// </summary>
        private long centerLinePrice = 0;

        /// <summary>
        /// 是否設定ScollBar
        /// </summary>
        /// <example>true</example>
        /// <example>false</example>
        private bool bSetScoll = true;

        /// <summary>
        /// 世貿當前掛買單Dictionary
        /// </summary>
        public Dictionary<string, int> dictBidCurrentTrades = new Dictionary<string, int>();

        /// <summary>
        /// 世貿當前掛賣單Dictionary
        /// </summary>
        public Dictionary<string, int> dictAskCurrentTrades = new Dictionary<string, int>();

        /// <summary>
        /// (舊)當前掛買單Dictionary
        /// </summary>
        public Dictionary<string, int> dictBidCurrentTrades_old = new Dictionary<string, int>();

        /// <summary>
        /// (舊)當前掛賣單Dictionary
        /// </summary>
        public Dictionary<string, int> dictAskCurrentTrades_old = new Dictionary<string, int>();

        /// <summary>
        /// 畫面顯示的筆數
        /// </summary>
        private int nGridDataCount = 0;

        /// <summary>
        /// 買賣隊列紀錄Dictionary
        /// </summary>
        public Dictionary<string, int> dict_symbol_flagOfBuySell = new Dictionary<string, int>();

        /// <summary>
        /// Consumed once when compressLevel is not positive: the next quote clears it and does
        /// either a full layout or only a trade-price refresh.
        /// </summary>
        private bool isFirstQuote = false;
        /// <summary>
        /// Chooses, on that first quote, between rebuilding the price column plus quantities and
        /// refreshing only the trade price; UpdateListPriceUnit clears it whenever a layout
        /// actually runs.
        /// </summary>
        private bool isFirstSetPrice = false;


        /// <summary>
        /// Display string of the price where buy-side trades were last added; empty until the first
        /// buy trade. A change of price resets the total kept at the new price.
        /// </summary>
        private string bid_price = "";
        /// <summary>
        /// Sell-side counterpart of bid_price, compared against the formatted trade price in the
        /// same way.
        /// </summary>
        private string ask_price = "";

        /// <summary>
        /// Last local time a buy trade was seen at each raw trade price; a price's entry is
        /// overwritten on every new buy trade there.
        /// </summary>
        private Dictionary<long, DateTime> dict_price_time_bid = new Dictionary<long, DateTime>();
        /// <summary>
        /// Sell-side counterpart of dict_price_time_bid, keyed by raw trade price.
        /// </summary>
        private Dictionary<long, DateTime> dict_price_time_ask = new Dictionary<long, DateTime>();

        /// <summary>
        /// When it equals "1", the handler first calls ToMidPrice and refreshes the bid/ask list
        /// only if that call returns false.
        /// </summary>
        private string SpreadTrade_AutoCenterPrice = "";

        /// <summary>
        /// Display strings of the level-0 bid and ask, copied from each handled quote.
        /// </summary>
        private string strBid = "";
        private string strAsk = "";

        /// <summary>
        /// Raw level-0 bid and ask, copied from each handled quote whether or not they hold
        /// Int64.MinValue.
        /// </summary>
        private long lBid = 0;
        private long lAsk = 0;


        /// <summary>
        /// Static, so one value scales every view's maxima: a largest level volume of 200 becomes
        /// 260, truncated to int.
        /// </summary>
        public static double max_multiplier = 1.3;

        /// <summary>
        /// 報價
        /// </summary>
        private void QuoteAPI_OnQuoteData(string symbol, QuoteData quote)
        {
            // Every step of the handler runs inside this try. An exception is logged and the rest
            // of that quote is dropped, so fields already written for it keep their new values.
            try
            {


                // Quotes for any other symbol are ignored. SubedSymbol starts as "XXX", so no
                // quote gets through until it is assigned.
                if (quote.Symbol != this.SubedSymbol) return;

                // Only Future and Stock are handled; any other SymbolType leaves all state
                // untouched. The two branches run the same steps, but the stock branch also queues
                // a UI-thread task and recenters in compressed mode.
                switch (quote.SymbolType)
                {
                    case SymbolType.Future:          //期貨
                        {
                            // Trade price falls back in order: TradingPrice, then SimPrice, then
                            // YClosedPrice. Int64.MinValue and 0 both count as missing. Example:
                            // TradingPrice 0 and SimPrice Int64.MinValue give yesterday's close.
                            tradingPrice = quote.TradingPrice;
                            midPrice = quote.MidPrice;
                            // simPrice is reset on every quote, so the test below picks the
                            // simulated volume only when the simulated price was taken as the
                            // trade price.
                            simPrice = 0;
                            if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                            {
                                simPrice = quote.SimPrice;//試撮價格
                                tradingPrice = simPrice;
                            }
                            if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                            {
                                tradingPrice = quote.YClosedPrice;//昨收價
                            }
                            // A missing mid price takes whatever trade price the fallback chain
                            // settled on.
                            if (midPrice == Int64.MinValue || midPrice == 0)
                            {
                                midPrice = tradingPrice;
                            }

                            // When the trade price came from SimPrice the volume is SimVolume;
                            // otherwise it is TradeVolume. Both are truncated to int.
                            if (tradingPrice == simPrice) //試撮狀態
                            {
                                tradeVolume = (int)quote.SimVolume;
                            }
                            else //現貨狀態
                            {
                                tradeVolume = (int)quote.TradeVolume;
                            }
                            // Quantity of the latest trade as sent by the feed, stored without any
                            // new-trade check.
                            tradingQuantity = quote.TradeQuantity;//現價成交量


                            //買賣價格
                            AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                            // Index 0 holds the best level. Empty levels stay in the arrays as
                            // Int64.MinValue, and CheckCompressLevel reads index 0 as the best bid
                            // and ask.
                            BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

                            // The book dictionaries are rebuilt from scratch on every quote, so a
                            // level missing from this quote disappears. The count dictionaries are
                            // cleared but not refilled in this handler.
                            AskPriceVolume.Clear();
                            BidPriceVolume.Clear();
                            AskPriceCount.Clear();
                            BidPriceCount.Clear();

                            // Levels priced Int64.MinValue are skipped. If two levels share a
                            // price, the later level's volume overwrites the earlier one, so the
                            // deeper level wins.
                            if (quote.Ask != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask] = quote.AskVolume;
                            }
                            if (quote.Ask1 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                            }
                            if (quote.Ask2 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                            }
                            if (quote.Ask3 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                            }
                            if (quote.Ask4 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                            }
                            if (quote.Ask5 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                            }
                            if (quote.Ask6 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                            }
                            if (quote.Ask7 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                            }
                            if (quote.Ask8 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                            }
                            if (quote.Ask9 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                            }



                            // Bid levels fill BidPriceVolume with the same skip and overwrite
                            // rules as the ask side.
                            if (quote.Bid != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid] = quote.BidVolume;
                            }
                            if (quote.Bid1 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                            }
                            if (quote.Bid2 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                            }
                            if (quote.Bid3 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                            }
                            if (quote.Bid4 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                            }
                            if (quote.Bid5 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                            }
                            if (quote.Bid6 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                            }
                            if (quote.Bid7 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                            }
                            if (quote.Bid8 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                            }
                            if (quote.Bid9 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                            }

                            // Largest single-level volume across both sides, times max_multiplier
                            // and truncated. Example: bid max 120 and ask max 80 give 156. It is 0
                            // when either side is empty, which also keeps Max() from running on an
                            // empty list.
                            if (this.BidPriceVolume.Values.ToList().Count > 0 && this.AskPriceVolume.Values.ToList().Count > 0)
                            {
                                this.m_MarketMax = (int)(Math.Max(this.BidPriceVolume.Values.ToList().Max(), this.AskPriceVolume.Values.ToList().Max()) * max_multiplier);
                            }
                            else
                            {
                                this.m_MarketMax = 0;
                            }

                            // High, low, open and previous close are copied as sent, including
                            // Int64.MinValue if the feed sends it.
                            if (highPrice != quote.HighPrice)
                            {
                                highPrice = quote.HighPrice;
                            }
                            if (lowPrice != quote.LowPrice)
                            {
                                lowPrice = quote.LowPrice;
                            }

                            if (openingPrice != quote.OpeningPrice)
                            {
                                openingPrice = quote.OpeningPrice;
                            }
                            if (yClosedPrice != quote.YClosedPrice)
                            {
                                yClosedPrice = quote.YClosedPrice;
                            }

                            // Display strings and raw values of level 0 are kept apart from
                            // bestBid and bestAsk, which may come from separate best-price fields.
                            strBid = quote.BidString;
                            strAsk = quote.AskString;

                            lBid = quote.Bid;
                            lAsk = quote.Ask;

                            // BestBid and BestAsk are preferred. A value of Int64.MinValue falls
                            // back to the level-0 price of that side.
                            this.bestBid = quote.BestBid;
                            this.bestAsk = quote.BestAsk;
                            if (this.bestBid == Int64.MinValue)
                            {
                                this.bestBid = quote.Bid;
                            }
                            if (this.bestAsk == Int64.MinValue)
                            {
                                this.bestAsk = quote.Ask;
                            }
                            // Integer midpoint of the best prices, truncated by long division.
                            // Example: 100 and 103 give 101.
                            this.centerLinePrice = (bestAsk + bestBid) / 2;

                            // Per-quote trade quantities; they stay 0 unless this quote shows a
                            // cumulative volume larger than any seen before.
                            int newbid_quantity = 0;
                            int newask_quantity = 0;

                            // A quote counts as a new trade only if its cumulative TradeVolume
                            // exceeds the last one recorded, so repeated or older quotes add
                            // nothing twice. Example: stored 500, quote 503, flag 1, quantity 3
                            // gives newbid_quantity 3.
                            if (m_tradeVolume < quote.TradeVolume) //只算大於最後一碼
                            {
                                this.m_tradeVolume = quote.TradeVolume; //改為最後一碼
                                this.m_flagOfBuySell = quote.FlagOfBuySell;//紀錄顯示買/賣
                                // Flag 1 sends the quantity to the buy side and flag 2 to the sell
                                // side. Any other flag records nothing, but it still advances
                                // m_tradeVolume.
                                if (quote.FlagOfBuySell == 1)
                                {
                                    newbid_quantity = quote.TradeQuantity; //紀錄顯示量
                                }
                                else if (quote.FlagOfBuySell == 2)
                                {
                                    newask_quantity = quote.TradeQuantity; //紀錄顯示量
                                }
                                // The side that did not trade is set back to 0, so m_bidQuantity
                                // and m_askQuantity describe only the latest new trade.
                                if (this.m_bidQuantity != newbid_quantity)
                                {
                                    this.m_bidQuantity = newbid_quantity;
                                }
                                if (this.m_askQuantity != newask_quantity)
                                {
                                    this.m_askQuantity = newask_quantity;
                                }
                                // Stores the last trade's side per symbol, written only when a new
                                // trade is detected.
                                dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
                            }

                            // One timestamp is used for whichever side's time entry this quote
                            // updates.
                            DateTime dt = DateTime.Now;

                            // Running totals are keyed by the formatted trade price, so two raw
                            // prices that format the same share a total.
                            string price_str = Util.ConvertToDisplay2(quote.Symbol, tradingPrice, true);
                            // Snapshot taken before this quote's trade is added, so the _old
                            // dictionaries hold the totals as they stood after the previous quote.
                            dictBidCurrentTrades_old.Clear();
                            foreach (string key in this.dictBidCurrentTrades.Keys)
                            {
                                dictBidCurrentTrades_old[key] = this.dictBidCurrentTrades[key];
                            }
                            dictAskCurrentTrades_old.Clear();
                            foreach (string key in this.dictAskCurrentTrades.Keys)
                            {
                                dictAskCurrentTrades_old[key] = this.dictAskCurrentTrades[key];
                            }

                            // Buy and sell accumulation are exclusive. At most one side changes
                            // per quote, because at most one of the new quantities is positive.
                            if (newbid_quantity > 0)
                            {
                                if (dict_price_time_bid.ContainsKey(tradingPrice))
                                {
                                    DateTime last_time = dict_price_time_bid[tradingPrice];
                                    double diff = (dt - last_time).TotalMilliseconds;
                                }
                                // Records when a buy trade was last seen at this raw trade price.
                                dict_price_time_bid[tradingPrice] = dt;

                                // The total at a price restarts whenever buy trades move to it
                                // from another price. Example: 2 then 3 at 100.5 make 5; 1 at 101
                                // resets 101 to 1; returning to 100.5 resets it to 0 and then
                                // adds.
                                if (bid_price == "")
                                {
                                    bid_price = price_str;
                                }
                                else if (bid_price != price_str)
                                {
                                    dictBidCurrentTrades[price_str] = 0;
                                    bid_price = price_str;
                                }

                                // Adds the new quantity to the total already kept for this price
                                // string, which may have just been reset to 0.
                                if (this.dictBidCurrentTrades.ContainsKey(price_str))
                                {
                                    int old_qty = this.dictBidCurrentTrades[price_str];
                                    newbid_quantity = newbid_quantity + old_qty;
                                }
                                this.dictBidCurrentTrades[price_str] = newbid_quantity;

                                // m_currentTradesMax only grows in this handler: it becomes the
                                // largest accumulated total times 1.3, truncated. Example: a total
                                // of 10 gives 13.
                                if (this.m_currentTradesMax < newbid_quantity * max_multiplier)
                                {
                                    this.m_currentTradesMax = (int)(newbid_quantity * max_multiplier);
                                }
                            }
                            else if (newask_quantity > 0)
                            {
                                // Sell-side accumulation follows the same reset-on-price-change
                                // and running-maximum rules as the buy side.
                                if (dict_price_time_ask.ContainsKey(tradingPrice))
                                {
                                    DateTime last_time = dict_price_time_ask[tradingPrice];
                                    double diff = (dt - last_time).TotalMilliseconds;
                                }
                                dict_price_time_ask[tradingPrice] = dt;

                                if (ask_price == "")
                                {
                                    ask_price = price_str;
                                }
                                else if (ask_price != price_str)
                                {
                                    // A new sell trade price restarts its total at 0 before the
                                    // new quantity is added.
                                    dictAskCurrentTrades[price_str] = 0;
                                    ask_price = price_str;
                                }

                                if (this.dictAskCurrentTrades.ContainsKey(price_str))
                                {
                                    int old_qty = this.dictAskCurrentTrades[price_str];
                                    newask_quantity = newask_quantity + old_qty;
                                }
                                this.dictAskCurrentTrades[price_str] = newask_quantity;

                                if (this.m_currentTradesMax < newask_quantity * max_multiplier)
                                {
                                    this.m_currentTradesMax = (int)(newask_quantity * max_multiplier);
                                }
                            }

                            // Display strings are rebuilt every quote from the fallback trade
                            // price and the stored high and low.
                            this.strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice, true);//成交價格
                            this.strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice, true);//最高價
                            this.strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice, true);//最低價

                            long ticksize = quote.TickSize;
                            // Scaled into a decimal tick used only to count display decimals.
                            // Example: a raw tick of 2500000000 gives 0.25.
                            this.TickSize = quote.TickSize / 10000000000m;

                            // The center price is seeded with the trade price only when it holds
                            // Int64.MinValue; its initial value of 0 is not replaced here.
                            if (this.nCenterPrice == Int64.MinValue)
                            {
                                this.nCenterPrice = tradingPrice;
                            }

                            // Flips to false on the first handled quote and stays false afterward.
                            if (this.bSetScoll)
                            {
                                this.bSetScoll = false;
                            }

                            // In any compressed mode the price column is re-laid on every quote,
                            // because which prices get rows depends on the current book. Otherwise
                            // a layout or trade-price refresh happens once, on the first quote
                            // after isFirstQuote is set.
                            if (compressLevel > 0)
                            {
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                            }
                            else if (isFirstQuote)
                            {
                                isFirstQuote = false;
                                if (isFirstSetPrice)
                                {
                                    this.UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                    this.UpdateListQty();
                                }
                                else
                                {
                                    this.UpdateListTradePrice();
                                }
                            }


                            //更新當前價量總和最大掛量
                            if (this.m_currentTradesMax >= 0)
                            {
                                // Every row receives the running maximum scaled once more.
                                // Example: a total of 10 stores 13 in the field, and each row gets
                                // 16, since 13 × 1.3 = 16.9 is truncated.
                                foreach (var item in QuoteDataGridItemsSource)
                                {
                                    item.CurrentTradesMax = (int)(this.m_currentTradesMax * max_multiplier);
                                }
                            }

                            // With auto-centering, a true result from ToMidPrice skips the list
                            // refresh for this quote. Only the manual path calls UpdateListColor.
                            if (SpreadTrade_AutoCenterPrice == "1")
                            {
                                if (!this.ToMidPrice())
                                {
                                    // The list is refreshed from the dictionaries built above; in
                                    // compressed mode the grid is refreshed too.
                                    this.UpdateBidAskList(quote.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                                    if (compressLevel > 0)
                                    {
                                        this.UpdateBidAskGrid();
                                    }
                                }
                            }
                            else
                            {
                                // Manual centering always refreshes the bid/ask list and its
                                // colors, and also the grid when compressed.
                                this.UpdateBidAskList(quote.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                                this.UpdateListColor(false);
                                if (compressLevel > 0)
                                {
                                    this.UpdateBidAskGrid();
                                }
                            }

                            break;
                        }
                    // Same sequence as the future branch. The differences are a UI-thread task
                    // queued after the tick is computed, and the recentering step in compressed
                    // mode.
                    case SymbolType.Stock: //股票
                        {
                            // Trade price uses the same fallback chain: trading, then simulated,
                            // then previous close, with 0 and Int64.MinValue both treated as
                            // missing.
                            tradingPrice = quote.TradingPrice;
                            midPrice = quote.MidPrice;
                            simPrice = 0;
                            if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                            {
                                simPrice = quote.SimPrice;//試撮價格
                                tradingPrice = simPrice;
                            }
                            if (tradingPrice == Int64.MinValue || tradingPrice == 0)
                            {
                                tradingPrice = quote.YClosedPrice;//昨收價
                            }
                            if (midPrice == Int64.MinValue || midPrice == 0)
                            {
                                midPrice = tradingPrice;
                            }

                            // Simulated volume applies only when the simulated price became the
                            // trade price; simPrice is reset to 0 just above.
                            if (tradingPrice == simPrice) //試撮狀態
                            {
                                tradeVolume = (int)quote.SimVolume;
                            }
                            else //現貨狀態
                            {
                                tradeVolume = (int)quote.TradeVolume;
                            }
                            tradingQuantity = quote.TradeQuantity;//現價成交量


                            //買賣價格
                            AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                            BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

                            AskPriceVolume.Clear();
                            BidPriceVolume.Clear();
                            AskPriceCount.Clear();
                            BidPriceCount.Clear();

                            // Rebuilds the ask book from this quote alone, skipping Int64.MinValue
                            // levels; a repeated price keeps the deeper level's volume.
                            if (quote.Ask != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask] = quote.AskVolume;
                            }
                            if (quote.Ask1 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                            }
                            if (quote.Ask2 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                            }
                            if (quote.Ask3 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                            }
                            if (quote.Ask4 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                            }
                            if (quote.Ask5 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                            }
                            if (quote.Ask6 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                            }
                            if (quote.Ask7 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                            }
                            if (quote.Ask8 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                            }
                            if (quote.Ask9 != Int64.MinValue)
                            {
                                AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                            }



                            // Bid book rebuilt with the same rules; both dictionaries feed
                            // m_MarketMax and CheckCompressLevel.
                            if (quote.Bid != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid] = quote.BidVolume;
                            }
                            if (quote.Bid1 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                            }
                            if (quote.Bid2 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                            }
                            if (quote.Bid3 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                            }
                            if (quote.Bid4 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                            }
                            if (quote.Bid5 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                            }
                            if (quote.Bid6 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                            }
                            if (quote.Bid7 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                            }
                            if (quote.Bid8 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                            }
                            if (quote.Bid9 != Int64.MinValue)
                            {
                                BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                            }

                            // m_MarketMax is computed as in the future branch: the larger side
                            // maximum times 1.3, or 0 if either side is empty.
                            if (this.BidPriceVolume.Values.ToList().Count > 0 && this.AskPriceVolume.Values.ToList().Count > 0)
                            {
                                this.m_MarketMax = (int)(Math.Max(this.BidPriceVolume.Values.ToList().Max(), this.AskPriceVolume.Values.ToList().Max()) * max_multiplier);
                            }
                            else
                            {
                                this.m_MarketMax = 0;
                            }

                            if (highPrice != quote.HighPrice)
                            {
                                highPrice = quote.HighPrice;
                            }
                            if (lowPrice != quote.LowPrice)
                            {
                                lowPrice = quote.LowPrice;
                            }

                            if (openingPrice != quote.OpeningPrice)
                            {
                                openingPrice = quote.OpeningPrice;
                            }
                            if (yClosedPrice != quote.YClosedPrice)
                            {
                                yClosedPrice = quote.YClosedPrice;
                            }

                            strBid = quote.BidString;
                            strAsk = quote.AskString;

                            lBid = quote.Bid;
                            lAsk = quote.Ask;

                            // Best prices fall back to level 0 when the best-price fields hold
                            // Int64.MinValue.
                            this.bestBid = quote.BestBid;
                            this.bestAsk = quote.BestAsk;
                            if (this.bestBid == Int64.MinValue)
                            {
                                this.bestBid = quote.Bid;
                            }
                            if (this.bestAsk == Int64.MinValue)
                            {
                                this.bestAsk = quote.Ask;
                            }
                            this.centerLinePrice = (bestAsk + bestBid) / 2;

                            int newbid_quantity = 0;
                            int newask_quantity = 0;

                            // Only a rise in cumulative volume counts as a trade. Here the side
                            // test reads the stored flag right after assigning it, so it has the
                            // same value as the quote's flag.
                            if (m_tradeVolume < quote.TradeVolume) //只算大於最後一碼
                            {
                                this.m_tradeVolume = quote.TradeVolume; //改為最後一碼
                                this.m_flagOfBuySell = quote.FlagOfBuySell;//紀錄顯示買/賣
                                if (this.m_flagOfBuySell == 1)
                                {
                                    newbid_quantity = quote.TradeQuantity; //紀錄顯示量
                                }
                                else if (this.m_flagOfBuySell == 2)
                                {
                                    newask_quantity = quote.TradeQuantity; //紀錄顯示量
                                }
                                if (this.m_bidQuantity != newbid_quantity)
                                {
                                    this.m_bidQuantity = newbid_quantity;
                                }
                                if (this.m_askQuantity != newask_quantity)
                                {
                                    this.m_askQuantity = newask_quantity;
                                }
                                dict_symbol_flagOfBuySell[quote.Symbol] = this.m_flagOfBuySell;
                            }

                            // The same timestamp and formatted-price keys as the future branch are
                            // used for accumulation.
                            DateTime dt = DateTime.Now;

                            string price_str = Util.ConvertToDisplay2(quote.Symbol, tradingPrice, true);
                            // The _old dictionaries are refreshed before any addition, so they
                            // always trail the current totals by one quote.
                            dictBidCurrentTrades_old.Clear();
                            foreach (string key in this.dictBidCurrentTrades.Keys)
                            {
                                dictBidCurrentTrades_old[key] = this.dictBidCurrentTrades[key];
                            }
                            dictAskCurrentTrades_old.Clear();
                            foreach (string key in this.dictAskCurrentTrades.Keys)
                            {
                                dictAskCurrentTrades_old[key] = this.dictAskCurrentTrades[key];
                            }

                            if (newbid_quantity > 0)
                            {
                                if (dict_price_time_bid.ContainsKey(tradingPrice))
                                {
                                    DateTime last_time = dict_price_time_bid[tradingPrice];
                                    double diff = (dt - last_time).TotalMilliseconds;
                                }
                                dict_price_time_bid[tradingPrice] = dt;

                                // A move of buy trades to a different price string resets that
                                // price's total before adding, as in the future branch.
                                if (bid_price == "")
                                {
                                    bid_price = price_str;
                                }
                                else if (bid_price != price_str)
                                {
                                    dictBidCurrentTrades[price_str] = 0;
                                    bid_price = price_str;
                                }

                                if (this.dictBidCurrentTrades.ContainsKey(price_str))
                                {
                                    int old_qty = this.dictBidCurrentTrades[price_str];
                                    newbid_quantity = newbid_quantity + old_qty;
                                }
                                this.dictBidCurrentTrades[price_str] = newbid_quantity;

                                if (this.m_currentTradesMax < newbid_quantity * max_multiplier)
                                {
                                    this.m_currentTradesMax = (int)(newbid_quantity * max_multiplier);
                                }
                            }
                            else if (newask_quantity > 0)
                            {
                                if (dict_price_time_ask.ContainsKey(tradingPrice))
                                {
                                    DateTime last_time = dict_price_time_ask[tradingPrice];
                                    double diff = (dt - last_time).TotalMilliseconds;
                                }
                                dict_price_time_ask[tradingPrice] = dt;

                                // A move of sell trades to a different price string resets that
                                // price's total before adding.
                                if (ask_price == "")
                                {
                                    ask_price = price_str;
                                }
                                else if (ask_price != price_str)
                                {
                                    dictAskCurrentTrades[price_str] = 0;
                                    ask_price = price_str;
                                }

                                if (this.dictAskCurrentTrades.ContainsKey(price_str))
                                {
                                    int old_qty = this.dictAskCurrentTrades[price_str];
                                    newask_quantity = newask_quantity + old_qty;
                                }
                                this.dictAskCurrentTrades[price_str] = newask_quantity;

                                if (this.m_currentTradesMax < newask_quantity * max_multiplier)
                                {
                                    this.m_currentTradesMax = (int)(newask_quantity * max_multiplier);
                                }
                            }

                            this.strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice, true);//成交價格
                            this.strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice, true);//最高價
                            this.strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice, true);//最低價

                            long ticksize = quote.TickSize;
                            // The tick is rescaled as in the future branch; UpdateListPriceUnit
                            // reads it when counting decimals.
                            this.TickSize = quote.TickSize / 10000000000m;

                            string strTick = Util.ConvertToDisplay2(quote.Symbol, quote.Bid, true);
                            strTick = Util.ConvertToDisplay2(quote.Symbol, quote.Ask, true);
                            strTick = Util.ConvertToDisplay2(quote.Symbol, quote.TradingPrice, true);

                            // Queued at Normal priority, so SetFirstPrice becomes true on the UI
                            // thread some time after this handler has moved on, not before the
                            // steps below.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {

                                if (!SetFirstPrice)
                                {
                                    SetFirstPrice = true;
                                }
                                return;
                            }));

                            // The center is seeded from the trade price only when it holds
                            // Int64.MinValue.
                            if (this.nCenterPrice == Int64.MinValue)
                            {
                                this.nCenterPrice = tradingPrice;
                            }

                            if (this.bSetScoll)
                            {
                                this.bSetScoll = false;
                            }
                            
                            // In compressed mode a center strictly inside the spread is moved down
                            // one tick at a time until it reaches the best bid or the trade price.
                            // Example: bid 100, ask 104, trade 98, center 103 steps to 102, 101,
                            // then stops at 100.
                            if (compressLevel > 0)
                            {
                                //壓縮狀態下 位置要重排
                                if (compressLevel >= 2 && AskPrice[0] > 0 && BidPrice[0] > 0)
                                {
                                    if (AskPrice[0] <= nCenterPrice || BidPrice[0] >= nCenterPrice || nCenterPrice == tradingPrice)
                                    {

                                    }
                                    else
                                    {
                                        // Each pass moves down by one tick using the handler's
                                        // symbol argument. The loop ends once the center is at or
                                        // below the best bid, at or above the best ask, or equal
                                        // to the trade price.
                                        while (AskPrice[0] > nCenterPrice && BidPrice[0] < nCenterPrice && nCenterPrice != tradingPrice)
                                        {
                                            nCenterPrice = GetDownPrice(symbol, nCenterPrice, 1);
                                        }
                                    }

                                }



                                // The column is re-laid around the possibly moved center on every
                                // quote while compressed.
                                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                            }
                            else if (isFirstQuote)
                            {
                                isFirstQuote = false;
                                if (isFirstSetPrice)
                                {
                                    this.UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                    this.UpdateListQty();
                                }
                                else
                                {
                                    this.UpdateListTradePrice();
                                }
                            }

                            // Auto-centering path: when ToMidPrice returns false the list is
                            // refreshed, and the grid too when compressed.
                            if (SpreadTrade_AutoCenterPrice == "1")
                            {
                                if (!this.ToMidPrice())
                                {
                                    this.UpdateBidAskList(quote.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                                    if (compressLevel > 0)
                                    {
                                        this.UpdateBidAskGrid();
                                    }
                                }
                            }
                            else
                            {
                                // Manual path: the list and colors are always refreshed, and the
                                // grid too when compressed.
                                this.UpdateBidAskList(quote.Symbol, this.AskPriceVolume, this.BidPriceVolume);
                                this.UpdateListColor(false);
                                if (compressLevel > 0)
                                {
                                    this.UpdateBidAskGrid();
                                }
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against this view and the quote is abandoned.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 更新GridView價格資訊
        /// </summary>
        /// <param name="centerPrice"></param>
       
        private void UpdateListPriceUnit(long centerPrice, string symbol)
        {
            // The loop bounds come from the current row count; the center index comes from
            // nGridDataCount. A center of Int64.MinValue returns before anything changes, and
            // isFirstSetPrice is left as it was.
            try
            {
                int rowCount = QuoteDataGridItemsSource.Count();
                if (centerPrice == Int64.MinValue)
                {
                    return;
                }

                // Cleared as soon as a layout proceeds, so a later first-quote pass only refreshes
                // the trade price.
                isFirstSetPrice = false;

                long nextPrice = centerPrice;
                string display = "";
                int centerIndex = 0;

                string centerPrice_str = Util.ConvertToDisplay2(this.SubedSymbol, nextPrice, true);

                // Counts the digits after the decimal point of the tick string. Example: "0.25"
                // gives 2, and a tick with no point gives 0.
                int decimals = -1;
                string ticksize = this.TickSize.ToString();
                if (ticksize.IndexOf('.') > 0)
                {
                    decimals = ticksize.Length - (ticksize.IndexOf('.') + 1);
                }
                else
                {
                    decimals = 0;
                }

                #region display = Util.ConvertToDisplay2(strSymbol, nextPrice, true);

                // Picks the middle row index. An even count n gives n/2 − 1 (20 rows give 9); an
                // odd count gives (n+1)/2 − 1 (21 rows give 10).
                if (nGridDataCount % 2 == 0)
                {
                    centerIndex = nGridDataCount / 2;
                }
                else
                {
                    centerIndex = (nGridDataCount + 1) / 2;
                }
                centerIndex = centerIndex - 1;

                // Called before any row is checked, because CheckCompressLevel reads the ask and
                // bid bounds.
                GetBidAskMaxMinPrice();

                decimal majorPrice = nextPrice / 10000000000m;

                // Rows are written only when the center index is above 0. With 0, 1 or 2 rows
                // nothing is laid out, but the trade-price refresh at the end still runs.
                if (centerIndex > 0)
                {
                    int L2_i = 0;
                    // The center row always gets the center price; CheckCompressLevel is not
                    // applied to it.
                    QuoteDataGridItemsSource[centerIndex].Price = Util.ConvertToDisplay2(symbol, nextPrice, true, decimals);
                    QuoteDataGridItemsSource[centerIndex].PriceLong = nextPrice;
                    long down_nextPrice2 = nextPrice;
                    // Rows above the center get rising prices, stepped by nMergeTick. A price
                    // rejected by CheckCompressLevel is skipped without using up a row, so the
                    // next higher price tries the same row.
                    int i = centerIndex - 1;
                    while (i >= 0)
                    {
                        L2_i++;
                        down_nextPrice2 = GetUpPrice(symbol, down_nextPrice2, this.nMergeTick);
                        display = Util.ConvertToDisplay2(symbol, down_nextPrice2, true, decimals);
                        decimal majorPrice2 = down_nextPrice2 / 10000000000m;

                        // Only accepted prices are written, and the row index advances only then.
                        // This is how compressed modes close the gaps left by hidden prices.
                        if (CheckCompressLevel(down_nextPrice2))
                        {
                            if (majorPrice2 == Int64.MinValue)
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = Int64.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = display;
                                QuoteDataGridItemsSource[i].PriceLong = down_nextPrice2;

                            }

                            i--;
                        }
                    }

                    // Starts again from the center and fills the rows below it with falling
                    // prices, under the same skip-without-consuming rule.
                    down_nextPrice2 = nextPrice;
                    i = centerIndex + 1;
                    while (i <= rowCount - 1)
                    {
                        L2_i++;
                        down_nextPrice2 = GetDownPrice(symbol, down_nextPrice2, this.nMergeTick);
                        display = Util.ConvertToDisplay2(symbol, down_nextPrice2, true, decimals);
                        decimal majorPrice2 = down_nextPrice2 / 10000000000m;

                        // An accepted lower price fills the current row and moves on to the next
                        // one down the grid.
                        if (CheckCompressLevel(down_nextPrice2))
                        {
                            if (majorPrice2 == Int64.MinValue)
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = Int64.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = display;
                                QuoteDataGridItemsSource[i].PriceLong = down_nextPrice2;

                            }

                            i++;
                        }
                    }

                }

                #endregion

                // Runs after every completed layout so the trade-price marking follows the new row
                // prices.
                this.UpdateListTradePrice();

            }
            catch (Exception ex)
            {
                // A failure during layout is logged, and rows written before it keep their new
                // prices.
                commonLogs.Error(this, ex);
            }
        }

        #region 按壓縮後顯示的價格判斷

        /// <summary>
        /// 按壓縮後顯示的價格判斷
        /// </summary>
        /// <param name="p_long"></param>
        /// <returns></returns>
        private bool CheckCompressLevel(long p_long)
        {
            // Starts false. If an exception is thrown, it is logged and whatever value check has
            // reached is returned.
            bool check = false;

            try
            {
                bool hasSecondLevel = true;

                // When the second ask and second bid slots are both empty (zero or
                // Int64.MinValue), hasSecondLevel turns false. The top-5 tests then only ask whether the price
                // has volume in the dictionaries, not whether it appears in the price arrays.
                if (this.AskPrice.Length > 0)
                {
                    // Reads index 1 of each array, the second level. The arrays built by the quote
                    // handler always have ten entries.
                    if (this.AskPrice[1] == 0 || this.AskPrice[1] == Int64.MinValue)
                    {
                        if (this.BidPrice.Length > 0)
                        {
                            if (this.BidPrice[1] == 0 || this.BidPrice[1] == Int64.MinValue)
                            {
                                hasSecondLevel = false;
                            }
                        }
                    }
                }



                // Level 0 shows every price. Any value outside 0 to 3, including the initial −1,
                // leaves check false, so only the trade price passes.
                if (compressLevel == 0)
                {
                    check = true;
                }
                else if (compressLevel == 1)
                {
                    // 顯示最佳5檔
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        // Level 1: a price inside the ask range or the bid range needs positive
                        // volume, while prices outside both ranges pass. Example: asks 101–105 and
                        // bids 95–99 hide an empty 103 but show 100 and 110.
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (hasSecondLevel)
                            {
                                // With a second level present, the price must also be in one of
                                // the price arrays as well as carry volume in the matching
                                // dictionary.
                                if ((this.AskPrice.Contains(p_long) && this.AskPriceVolume.ContainsKey(p_long) && this.AskPriceVolume[p_long] > 0) ||
                                    (this.BidPrice.Contains(p_long) && this.BidPriceVolume.ContainsKey(p_long) && this.BidPriceVolume[p_long] > 0))
                                {
                                    check = true;
                                }
                            }
                            else if ((this.AskPriceVolume.ContainsKey(p_long) && this.AskPriceVolume[p_long] > 0) ||
                                (this.BidPriceVolume.ContainsKey(p_long) && this.BidPriceVolume[p_long] > 0))
                            {
                                check = true;
                            }
                        }
                        else
                        {

                            check = true;
                        }
                    }
                    else
                    {
                        // If any of the four bounds is not positive, level 1 lets every price
                        // through.
                        check = true;
                    }
                }
                else if (compressLevel == 2)
                {
                    //買/賣隊列交集價格
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        // Level 2 hides prices strictly inside the best spread, unless the price
                        // is the trade price. Example: best bid 100 and best ask 104 hide 101–103.
                        if (p_long >= this.AskPrice[0] || p_long <= this.BidPrice[0] || p_long == tradingPrice)
                        {
                            check = true;
                        }
                    }
                    else
                    {
                        // Without a positive lowest ask and highest bid, level 2 shows every
                        // price.
                        check = true;
                    }
                }
                else if (compressLevel == 3)
                {
                    // 顯示最佳5檔+買/賣隊列交集
                    bool check1 = false;
                    // Level 3 first applies the level-1 volume test into check1.
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (hasSecondLevel)
                            {
                                if ((this.AskPrice.Contains(p_long) && this.AskPriceVolume.ContainsKey(p_long) && this.AskPriceVolume[p_long] > 0) ||
                                    (this.BidPrice.Contains(p_long) && this.BidPriceVolume.ContainsKey(p_long) && this.BidPriceVolume[p_long] > 0))
                                {
                                    check1 = true;
                                }
                            }
                            else if ((this.AskPriceVolume.ContainsKey(p_long) && this.AskPriceVolume[p_long] > 0) ||
                                (this.BidPriceVolume.ContainsKey(p_long) && this.BidPriceVolume[p_long] > 0))
                            {
                                check1 = true;
                            }
                        }
                        else
                        {

                            check1 = true;
                        }
                    }
                    else
                    {
                        check1 = true;
                    }

                    bool check2 = false;
                    // It then applies the level-2 spread test into check2.
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        if (p_long >= this.AskPrice[0] || p_long <= this.BidPrice[0] || p_long == tradingPrice)
                        {
                            check2 = true;
                        }
                    }
                    else
                    {
                        check2 = true;
                    }

                    // Level 3 shows a price only if both tests pass, so a price needs volume
                    // inside the ranges and must lie outside the spread.
                    check = check1 && check2;
                }

                // Whatever the level, the trade price always passes, so its row is never
                // compressed away.
                if (p_long == tradingPrice)
                {
                    check = true;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            // The result decides whether UpdateListPriceUnit gives this price a row or skips it.
            return check;
        }

        #endregion
    }
}
