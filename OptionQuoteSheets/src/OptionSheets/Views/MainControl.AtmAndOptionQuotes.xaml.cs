/*
 * Turns incoming quotes for underlying futures and options into cells of the option quote tables,
 * and keeps the at-the-money (ATM) marker in step with the underlying price.
 * FutureQuoteDataHandler finds where the underlying price falls in list_strike, records either an
 * exact strike or a bracketing pair per symbol, and calls StartSetATM when that record changes.
 * SetATM later drains queue_atm_symbol and moves the ATM1/ATM2 flags on each matching month's
 * title row. OptionQuoteDataHandler maps each option symbol to a strike column and a six-row month
 * block, then writes quote text into every table held in dict_quoteTableDatas. Both handlers share
 * dict_symbol_tradingPrice to find which trailing characters of a price changed. CalcLeftDay
 * retitles month rows with days remaining, and ResetIV snapshots the current IV values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using TCoreAPI;
using Prism.Commands;
using Prism.Events;
using System.Windows.Controls;
using I4Framework;
using OptionQuoteSheets;
using Puzzle.Predefine.Constants;
using OptionQuoteSheets.ViewModels;
using Prism.Interactivity.InteractionRequest;

namespace OptionSheets.Views
{
    /// <summary>
    /// MainControl.xaml 的交互逻辑
    /// </summary>
    public partial class MainControl: SimpleSymbolWidget
    {
        /// <summary>
        /// Applies pending ATM changes to every quote table. The ATM state per underlying comes
        /// from the dictionaries filled by FutureQuoteDataHandler: either an exact strike index
        /// (dict_month_atm_index / dict_month_atm_price) or a bracketing pair
        /// (dict_month_atm_index1 with dict_month_atm_price1 and dict_month_atm_price2). Each month
        /// in list_month owns a block of six rows, and row i * 6 is the month's title row that
        /// carries the ATM flags.
        /// </summary>
        public void SetATM()
        {
            // Runs until TryDequeue finds the queue empty, so one call handles every symbol queued
            // so far and then returns.
            while (true)
            {
                if (queue_atm_symbol.TryDequeue(out string symbol))
                {
                    // A value of -1 means no record exists for this symbol; index and index1
                    // choose which branch below runs.
                    int index = -1; decimal price = -1;
                    if (this.dict_month_atm_index.ContainsKey(symbol))
                    {
                        index = this.dict_month_atm_index[symbol];
                    }
                    if (this.dict_month_atm_price.ContainsKey(symbol))
                    {
                        price = this.dict_month_atm_price[symbol];
                    }

                    int index1 = -1; decimal price1 = -1; decimal price2 = -1;
                    if (this.dict_month_atm_index1.ContainsKey(symbol))
                    {
                        index1 = this.dict_month_atm_index1[symbol];
                    }
                    if (this.dict_month_atm_price1.ContainsKey(symbol))
                    {
                        price1 = this.dict_month_atm_price1[symbol];
                    }
                    if (this.dict_month_atm_price2.ContainsKey(symbol))
                    {
                        price2 = this.dict_month_atm_price2[symbol];
                    }

                    // Any exception, such as a month missing from dict_month_underlying or
                    // dict_month_strke, is swallowed for this symbol only; the while loop carries
                    // on with the next queued symbol.
                    try
                    {
                        // The keys are copied to a list first, so the loop does not enumerate the
                        // live key collection.
                        var keys = this.dict_quoteTableDatas.Keys.ToList();
                        foreach (var key in keys)
                        {
                            for (int i = 0; i < this.list_month.Count; i++)
                            {
                                // Fresh copies are taken for every month because the bracket walks
                                // below overwrite price1_ and price2_; without them the next month
                                // would start from the previous month's result.
                                var price_ = price; var price1_ = price1; var price2_ = price2;
                                string month = list_month[i];
                                // Only months whose underlying is the symbol being processed are
                                // touched; other months keep their markers.
                                if (dict_month_underlying[month] == symbol)
                                {
                                    // Clears both flags across every grid column first, so the old
                                    // marker disappears before the new one is set.
                                    for (int j = 0; j < this.uc2.quoteTable.dataGrid.Columns.Count; j++)
                                    {
                                        this.dict_quoteTableDatas[key][i * 6].SetATM1(j, false);
                                        this.dict_quoteTableDatas[key][i * 6].SetATM2(j, false);
                                    }

                                    // The exact branch has priority. FutureQuoteDataHandler sets
                                    // index1 to -1 when it stores an exact index, and sets index
                                    // to -1 when it stores a bracket, so at most one branch
                                    // applies for a given update.
                                    if (index >= 0)
                                    {
                                        // If this month lists the exact ATM strike it is marked at
                                        // its own column; otherwise ATM1 goes one column to the
                                        // right.
                                        if (dict_month_strke[month].Contains(price_))
                                        {
                                            this.dict_quoteTableDatas[key][i * 6].SetATM1(index, true);
                                        }
                                        else
                                        {
                                            this.dict_quoteTableDatas[key][i * 6].SetATM1(index + 1, true);
                                        }
                                    }
                                    else if (index1 >= 0)
                                    {
                                        // Walks down list_strike from the lower bracket strike
                                        // until it reaches a strike this month actually lists.
                                        // With ShowSetPRIADJ off, strikes present in
                                        // strike_strikePrice_map are skipped as well. Example:
                                        // list_strike is 3400, 3450, 3500, 3550 and price1 is
                                        // 3450; if the month does not list 3450 the walk stops at
                                        // 3400 and ATM1 is set on column 0. If no strike
                                        // qualifies, price1_ is left at the last one checked.
                                        for (int j = this.list_strike.IndexOf(price1_); j >= 0; j--)
                                        {
                                            price1_ = this.list_strike[j];
                                            if (viewModel.ShowSetPRIADJ)
                                            {
                                                if (dict_month_strke[month].Contains(price1_))
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (dict_month_strke[month].Contains(price1_) && strike_strikePrice_map.ContainsKey(price1_) == false)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        this.dict_quoteTableDatas[key][i * 6].SetATM1(this.list_strike.IndexOf(price1_), true);
                                        // Mirrors the walk above, moving up from the upper bracket
                                        // strike. In the same example with price2 3500 listed by
                                        // the month, the loop stops at once and ATM2 is set on
                                        // column 2.
                                        for (int j = this.list_strike.IndexOf(price2_); j < this.list_strike.Count; j++)
                                        {
                                            price2_ = this.list_strike[j];
                                            if (viewModel.ShowSetPRIADJ)
                                            {
                                                if (dict_month_strke[month].Contains(price2_))
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (dict_month_strke[month].Contains(price2_) && strike_strikePrice_map.ContainsKey(price2_) == false)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        this.dict_quoteTableDatas[key][i * 6].SetATM2(this.list_strike.IndexOf(price2_), true);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception) { }
                }
                else
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Handles a quote for an underlying. It builds the display price, works out which trailing
        /// characters changed since the last trade price, stores the raw trading and settlement
        /// prices, and places the price against list_strike to update the ATM record. Quotes for
        /// symbols outside list_underlying are ignored.
        /// </summary>
        private void FutureQuoteDataHandler(QuoteData quoteData)
        {
            if (list_underlying.Contains(quoteData.Symbol) == false)
            {
                return;
            }
            // long.MinValue marks a missing price and is shown as "-". When the trading price is
            // zero, negative or missing, the reference price is displayed instead.
            string price = quoteData.TradingPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(quoteData.Symbol, quoteData.TradingPrice, true, 0);
            if (quoteData.TradingPrice <= 0) price = quoteData.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay2(quoteData.Symbol, quoteData.ReferencePrice, true, 0);
            string month = "";
            // Falls back to the fifth dot-separated segment of the symbol when the month is not
            // mapped. Symbols with fewer than five segments would throw here.
            if (!dict_symbol_month.TryGetValue(quoteData.Symbol, out month))
            {
                month = quoteData.Symbol.Split('.')[4];
            }
            string big = "";
            long lastTradingPrice = 0;
            long currentTradingPrice = quoteData.TradingPrice;
            // Change tracking runs only for positive trading prices, so the stored previous price
            // is always a real trade.
            if (currentTradingPrice > 0)
            {
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out lastTradingPrice))
                {
                    long p_last = lastTradingPrice;
                    long p_current = currentTradingPrice;
                    // Only an actual move in price produces a changed suffix; an identical price
                    // leaves big empty.
                    long space = p_current - p_last;
                    if (space != 0)
                    {
                        string lastTradingPriceString = lastTradingPrice == long.MinValue ? "" : Util.ConvertToDisplay2(quoteData.Symbol, lastTradingPrice, true, 0);
                        string priceString = price;

                        int priceStringLength = priceString.Length;
                        int lastTradingPriceStringLength = lastTradingPriceString.Length;
                        int differentIndex = -1;
                        // When both display strings have the same length, big is everything from
                        // the first differing character onward. Example: the previous price
                        // "3512.5" and the new price "3514.0" first differ at index 3, so big is
                        // "4.0".
                        if (priceStringLength == lastTradingPriceStringLength)
                        {
                            char[] cs1 = priceString.ToArray();
                            char[] cs2 = lastTradingPriceString.ToArray();
                            for (int i = 0; i < priceStringLength; i++)
                            {
                                if (cs1[i] != cs2[i])
                                {
                                    differentIndex = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A change of length, such as "998" to "1002", marks the whole string
                            // as changed.
                            differentIndex = 0;
                        }
                        if (differentIndex >= 0)
                        {
                            big = priceString.Substring(differentIndex);
                        }
                    }
                }
                dict_symbol_tradingPrice[quoteData.Symbol] = currentTradingPrice;
            }
            // Discards big unless it is really a suffix of the displayed price.
            if (big != "" && !price.EndsWith(big)) big = "";

            // Raw prices are stored with long.MinValue turned into 0. OptionQuoteDataHandler reads
            // the settlement price first and falls back to the trading price when the settlement
            // price is 0.
            dict_tradingPrice_long[quoteData.Symbol] = quoteData.TradingPrice == long.MinValue ? 0 : quoteData.TradingPrice;
            dict_settlementPrice_long[quoteData.Symbol] = quoteData.SettlementPrice == long.MinValue ? 0 : quoteData.SettlementPrice;
            
            //setATM
            decimal px = 0; bool changeATM = false;
            // The ATM search needs a numeric price, so "-" fails to parse and leaves the ATM state
            // untouched. The scan relies on list_strike being in ascending order for the bracket
            // test to find the right pair.
            if (decimal.TryParse(price, out px))
            {
                for (int i = 0; i < list_strike.Count; i++)
                {
                    if (list_strike[i] == px)
                    {
                        // Records an exact strike match. changeATM is set only when the index
                        // really changes, so repeated quotes at the same price do not queue more
                        // work.
                        if (this.dict_month_atm_index.ContainsKey(quoteData.Symbol)==false || this.dict_month_atm_index[quoteData.Symbol] != i)
                        {
                            this.dict_month_atm_index[quoteData.Symbol] = i;
                            this.dict_month_atm_index1[quoteData.Symbol] = -1;
                            this.dict_month_atm_price[quoteData.Symbol] = list_strike[i];
                            changeATM = true;
                        }

                        // Scrolls to the ATM at most once while needJumpToATM is set, and only for
                        // the hot month's own symbol. The flag is cleared before the jump so later
                        // quotes do not scroll again.
                        if (this.HotMonth != "" && quoteData.Symbol.Split('.').Length > 4 && this.HotMonth == month && needJumpToATM)
                        {
                            needJumpToATM = false;
                            JumpToATM(i);
                        }

                        // Symbols with four or fewer segments, and months containing "HOT", stop
                        // after the state update and skip UpdateMonthATM.
                        if (quoteData.Symbol.Split('.').Length <= 4 || month.Contains("HOT")) break;
                        // Passes the matched strike and the next strike up, or the same strike
                        // again when it is the last one, together with the parsed price and the
                        // month.
                        UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], px, month);
                        break;
                    }
                    else
                    {
                        if (i < list_strike.Count - 1)
                        {
                            // A price strictly between two neighbouring strikes is stored as a
                            // bracket. A price below the first strike or above the last strike
                            // matches neither test and leaves the ATM state unchanged.
                            if (list_strike[i] < px && px < list_strike[i + 1])
                            {
                                // Storing the bracket sets the exact index to -1, so SetATM takes
                                // the bracket branch for this symbol.
                                if (this.dict_month_atm_index1.ContainsKey(quoteData.Symbol)==false || this.dict_month_atm_index1[quoteData.Symbol] != i)
                                {
                                    this.dict_month_atm_index[quoteData.Symbol] = -1;
                                    this.dict_month_atm_index1[quoteData.Symbol] = i;
                                    this.dict_month_atm_price1[quoteData.Symbol] = list_strike[i];
                                    this.dict_month_atm_price2[quoteData.Symbol] = list_strike[i + 1];
                                    changeATM = true;
                                }

                                if (this.HotMonth != "" && quoteData.Symbol.Split('.').Length > 4 && this.HotMonth == month && needJumpToATM)
                                {
                                    needJumpToATM = false;
                                    JumpToATM(i);
                                }

                                if (quoteData.Symbol.Split('.').Length <= 4 || month.Contains("HOT")) break;
                                UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], px, month);
                                break;
                            }
                        }
                    }
                }
            }
            // Hands the symbol on only when either ATM record actually changed.
            if (changeATM)
            {
                StartSetATM(quoteData.Symbol);
            }
        }

        /// <summary>
        /// Scrolls the quote table to a strike column. An index of -1 reuses the last column stored
        /// in m_index.
        /// </summary>
        internal void JumpToATM(int index=-1)
        {
            Logger.Debug(this, "mylog JumpToAtm index=" + index);
            if (index >= 0) m_index = index;
            // Posting at ContextIdle priority delays the scroll until the dispatcher has finished
            // higher-priority work such as layout. needJumpToATM is cleared again on the UI thread
            // for calls that did not come through the quote handler.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                needJumpToATM = false;
                this.uc2.quoteTable.JumpToATM(m_index);
            }));
        }

        /// <summary>
        /// Rewrites the title of every month title row (every sixth row) that belongs to _month in
        /// each table, showing the first count, the second count or both, depending on
        /// gobalSetting.LeftDayType.
        /// </summary>
        private void CalcLeftDay(string _month, int _leftday1, int _leftday2)
        {
            var keys = this.dict_quoteTableDatas.Keys.ToList();
            foreach (var key in keys)
            {
                for (int i = 0; i < this.dict_quoteTableDatas[key].Count; i++)
                {
                    if (i % 6 == 0)
                    {
                        string month = this.dict_quoteTableDatas[key][i].Month;
                        if (month == _month)
                        {
                            if (gobalSetting.LeftDayType == 0)
                            {
                                // Substring(2) drops the first two characters of the month text; a
                                // month shorter than two characters would throw.
                                this.dict_quoteTableDatas[key][i].Title = month.Substring(2) + " (" + _leftday1 + I4Framework.Func.GetResource("OptionSheets.k211", "天") + ")";
                            }
                            else if (gobalSetting.LeftDayType == 1)
                            {
                                this.dict_quoteTableDatas[key][i].Title = month.Substring(2) + " (" + _leftday2 + I4Framework.Func.GetResource("OptionSheets.k211", "天") + ")";
                            }
                            else
                            {
                                // Any LeftDayType other than 0 or 1 shows both counts, for example
                                // " (12/9" followed by the localized day unit and ")".
                                this.dict_quoteTableDatas[key][i].Title = month.Substring(2) + " (" + _leftday1 + "/" + _leftday2 + I4Framework.Func.GetResource("OptionSheets.k211", "天") + ")";
                            }
                        }
                    }
                }
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (this.m_quoteTable != null)
                {
                    // Setting the width to 0 and then back to Auto makes the DataGrid measure the
                    // first column again, so it can grow or shrink to fit the new titles.
                    this.m_quoteTable.dataGrid.Columns[0].Width = new DataGridLength(0);
                    this.m_quoteTable.dataGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }));
        }

        /// <summary>
        /// Handles a quote for a subscribed option. It updates the cached prices and volumes,
        /// resets alerts when their inputs change, and writes the quote into the right cell of
        /// every table that exists. The symbol is split on dots: segment 5 is "C" or "P", and
        /// segments 6 onward form the strike text. Each month block has six rows: call rows at
        /// offsets 1 and 2, put rows at offsets 4 and 5.
        /// </summary>
        private void OptionQuoteDataHandler(QuoteData quoteData)
        {
            if (list_sub_symbol.Contains(quoteData.Symbol) == false)
            {
                return;
            }
            
            if (!this.quoteReceived)
            {
                this.quoteReceived = true;
            }
            string price = quoteData.TradingPriceString;
            long price_long = quoteData.TradingPrice == long.MinValue ? 0 : quoteData.TradingPrice;
            long breakPrice_long = quoteData.BreakRefPrice == long.MinValue ? 0 : quoteData.BreakRefPrice;
            // The break price alert is reset whenever either the trading price or the break
            // reference price differs from the cached value, including the first quote for a
            // symbol.
            if ((dict_opt_tradingPrice_long.ContainsKey(quoteData.Symbol) == false || dict_opt_tradingPrice_long[quoteData.Symbol] != price_long) ||
                (dict_opt_breakPrice_long.ContainsKey(quoteData.Symbol) == false || dict_opt_breakPrice_long[quoteData.Symbol]!= breakPrice_long))
            {
                this.dict_opt_tradingPrice_long[quoteData.Symbol] = price_long;
                this.dict_opt_breakPrice_long[quoteData.Symbol] = breakPrice_long;
                ResetBreakPriceAlert(quoteData.Symbol);
            }

            string big = "";
            long lastTradingPrice = 0;
            long currentTradingPrice = quoteData.TradingPrice;
            // changeType stays -1 on the first quote and when the price is unchanged; otherwise 1
            // means a rise and 2 means a fall. It drives SetColorChange below.
            int changeType = -1;
            if (currentTradingPrice > 0)
            {
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out lastTradingPrice))
                {
                    long p_last = lastTradingPrice;
                    long p_current = currentTradingPrice;
                    long space = p_current - p_last;
                    // The changed suffix is found the same way as in FutureQuoteDataHandler,
                    // comparing TradingPriceString with a freshly formatted previous price.
                    if (space > 0)
                    {
                        changeType = 1;
                    }
                    else if (space < 0)
                    {
                        changeType = 2;
                    }
                    if (space != 0)
                    {
                        string lastTradingPriceString = lastTradingPrice == long.MinValue ? "" : Util.ConvertToDisplay2(quoteData.Symbol, lastTradingPrice, true, 0);
                        string priceString = price;

                        int priceStringLength = priceString.Length;
                        int lastTradingPriceStringLength = lastTradingPriceString.Length;
                        int differentIndex = -1;
                        if (priceStringLength == lastTradingPriceStringLength)
                        {
                            char[] cs1 = priceString.ToArray();
                            char[] cs2 = lastTradingPriceString.ToArray();
                            for (int i = 0; i < priceStringLength; i++)
                            {
                                if (cs1[i] != cs2[i])
                                {
                                    differentIndex = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            differentIndex = 0;
                        }
                        if (differentIndex >= 0)
                        {
                            big = priceString.Substring(differentIndex);
                        }
                    }
                }
                dict_symbol_tradingPrice[quoteData.Symbol] = currentTradingPrice;
            }
            if (big != "" && !price.EndsWith(big)) big = "";

            string bid = quoteData.BidString;
            string ask = quoteData.AskString;
            string high = quoteData.HighPriceString;
            string low = quoteData.LowPriceString;
            long limit_up = quoteData.UpperLimitPrice == long.MinValue ? 0 : quoteData.UpperLimitPrice;
            long limit_down = quoteData.LowerLimitPrice == long.MinValue ? 0 : quoteData.LowerLimitPrice;
            // A negative volume or open interest is shown as "-".
            string vol = quoteData.TradeVolume < 0 ? "-" : quoteData.TradeVolume.ToString();
            int tradQuantity_int = quoteData.TradeQuantity < 0 ? 0 : quoteData.TradeQuantity;
            string oi = quoteData.OpenInterest < 0 ? "-" : quoteData.OpenInterest.ToString();
            dict_mid[quoteData.Symbol] = quoteData.MidPriceString;

            int TradeVolume = (int)quoteData.TradeVolume;
            int YTradeVolume = (int)quoteData.YTradeVolume;
            if (TradeVolume < 0) TradeVolume = 0;
            if (YTradeVolume < 0) YTradeVolume = 0;
            // The volume alert is reset only when the trade quantity changes, and also on the
            // first quote for a symbol.
            if (dict_tradQuantity.ContainsKey(quoteData.Symbol)==false || dict_tradQuantity[quoteData.Symbol] != tradQuantity_int)
            {
                dict_tradQuantity[quoteData.Symbol] = tradQuantity_int;
                ResetVolumeAlert(quoteData.Symbol);
            }
            string lot = quoteData.ChangeString;
            string pc = quoteData.ChangePercentString;
            // Mode 1 colours compare each price with the reference price and with the limit
            // prices; see GetColorType for the codes.
            int bidColor = GetColorType(1, quoteData.Bid, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
            int askColor = GetColorType(1, quoteData.Ask, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
            int highColor = GetColorType(1, quoteData.HighPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
            int lowColor = GetColorType(1, quoteData.LowPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
            #region update data
            string setPRIADJ = GetSetPRIADJ(quoteData.Symbol);//set1,set2
            var split = quoteData.Symbol.Split('.');
            string strikePriceString = "";
            // Rejoins every segment after the call/put flag with dots, so a strike written with a
            // decimal point survives the split. Example: the segments "2" and "5" become "2.5".
            for (int k = 6; k < split.Length; k++)
            {
                if (strikePriceString != "") strikePriceString += ".";
                strikePriceString += split[k];
            }
            // The strike text plus its suffix must be present in
            // dict_strikeString_to_strikeDecimal; a missing key throws out of the handler. index1
            // is the strike's column and index2 is the month's block, each -1 when not found.
            decimal strike = dict_strikeString_to_strikeDecimal[strikePriceString + setPRIADJ];
            int index1 = this.list_strike.IndexOf(strike);

            string month = dict_symbol_month[quoteData.Symbol];
            int index2 = this.list_month.IndexOf(month);

            int index3 = 0;
            int index4 = 0;
            
            string underlying = Common.GetUnderlyingG(quoteData.Symbol);
            string note = "";
            if (quoteData.TradingCurbCountDown > 0)
            {
                note = I4Framework.Func.GetResource("OptionSheets.TradingCurb", "熔断") + quoteData.TradingCurbCountDown.ToString() + "秒";
            }
            string key;
            #region Bid_Ask TradingPrice_IV TradeVolume OI

            // Cells are written only when both the strike column and the month block are known.
            if (index1 >= 0 && index2 >= 0)
            {
                key = "";
                key = "Bid_Ask";
                if (this.dict_quoteTableDatas.ContainsKey(key))
                {
                    // Calls use rows index2 * 6 + 1 (bid) and + 2 (ask); puts use + 4 and + 5.
                    // Example: the third month (index2 = 2) writes call bids to row 13 and put
                    // asks to row 17.
                    if (split[5] == "C")
                    {
                        index3 = index2 * 6 + 1;
                        index4 = index2 * 6 + 2;
                    }
                    else if (split[5] == "P")
                    {
                        index3 = index2 * 6 + 4;
                        index4 = index2 * 6 + 5;
                    }
                    // The Count check avoids indexing past a table that holds fewer rows.
                    if (this.dict_quoteTableDatas[key].Count > index3)
                    {
                        // When ShowBidAskVolume is 1, the quantity at the best price is appended
                        // in brackets, for example "12.5 (30)".
                        if (ShowBidAskVolume == 1)
                            this.dict_quoteTableDatas[key][index3].SetData(index1, bid + " (" + quoteData.BidVolume + ")");
                        else
                            this.dict_quoteTableDatas[key][index3].SetData(index1, bid);
                        this.dict_quoteTableDatas[key][index3].SetColor(index1, bidColor);
                        this.dict_quoteTableDatas[key][index3].SetNote(index1, note);
                    }
                    if (this.dict_quoteTableDatas[key].Count > index4)
                    {
                        if (ShowBidAskVolume == 1)
                            this.dict_quoteTableDatas[key][index4].SetData(index1, ask + " (" + quoteData.AskVolume + ")");
                        else
                            this.dict_quoteTableDatas[key][index4].SetData(index1, ask);
                        this.dict_quoteTableDatas[key][index4].SetColor(index1, askColor);
                    }
                }

                key = "TradingPrice_IV";
                if (this.dict_quoteTableDatas.ContainsKey(key))
                {
                    if (split[5] == "C")
                    {
                        index3 = index2 * 6 + 1;
                    }
                    else if (split[5] == "P")
                    {
                        index3 = index2 * 6 + 4;
                    }
                    if (this.dict_quoteTableDatas[key].Count > index3)
                    {
                        this.dict_quoteTableDatas[key][index3].SetData(index1, price);
                        // SetDataChange receives only the changed tail of the price, for example
                        // "4.0", and is skipped when nothing changed.
                        if (big != "")
                        {
                            this.dict_quoteTableDatas[key][index3].SetDataChange(index1, big);
                        }
                        if (changeType >= 0)
                        {
                            this.dict_quoteTableDatas[key][index3].SetColorChange(index1, changeType);
                        }
                        this.dict_quoteTableDatas[key][index3].SetNote(index1, note);
                    }
                }

                key = "TradeVolume";
                if (this.dict_quoteTableDatas.ContainsKey(key))
                {
                    if (split[5] == "C")
                    {
                        index3 = index2 * 6 + 1;
                    }
                    else if (split[5] == "P")
                    {
                        index3 = index2 * 6 + 4;
                    }
                    if (this.dict_quoteTableDatas[key].Count > index3)
                    {
                        this.dict_quoteTableDatas[key][index3].SetData(index1, vol);
                    }
                }

                key = "OI";
                if (this.dict_quoteTableDatas.ContainsKey(key))
                {
                    if (split[5] == "C")
                    {
                        index3 = index2 * 6 + 1;
                    }
                    else if (split[5] == "P")
                    {
                        index3 = index2 * 6 + 4;
                    }
                    if (this.dict_quoteTableDatas[key].Count > index3)
                    {
                        this.dict_quoteTableDatas[key][index3].SetData(index1, oi);
                    }
                }
            }
            #endregion
            #region BidAsk
            string bid1 = quoteData.Bid1String;
            string bid2 = quoteData.Bid2String;
            string bid3 = quoteData.Bid3String;
            string bid4 = quoteData.Bid4String;
            string ask1 = quoteData.Ask1String;
            string ask2 = quoteData.Ask2String;
            string ask3 = quoteData.Ask3String;
            string ask4 = quoteData.Ask4String;
            string bidVolume = quoteData.BidVolume.ToString();
            string bidVolume1 = quoteData.BidVolume1.ToString();
            string bidVolume2 = quoteData.BidVolume2.ToString();
            string bidVolume3 = quoteData.BidVolume3.ToString();
            string bidVolume4 = quoteData.BidVolume4.ToString();
            string askVolume = quoteData.AskVolume.ToString();
            string askVolume1 = quoteData.AskVolume1.ToString();
            string askVolume2 = quoteData.AskVolume2.ToString();
            string askVolume3 = quoteData.AskVolume3.ToString();
            string askVolume4 = quoteData.AskVolume4.ToString();
            // Blanks the volume for each depth level whose price string is empty, so no quantity
            // is shown without a price.
            if (bid == "") bidVolume = "";
            if (bid1 == "") bidVolume1 = "";
            if (bid2 == "") bidVolume2 = "";
            if (bid3 == "") bidVolume3 = "";
            if (bid4 == "") bidVolume4 = "";
            if (ask == "") askVolume = "";
            if (ask1 == "") askVolume1 = "";
            if (ask2 == "") askVolume2 = "";
            if (ask3 == "") askVolume3 = "";
            if (ask4 == "") askVolume4 = "";
            dict_bid[quoteData.Symbol] = bid;
            dict_ask[quoteData.Symbol] = ask;
            // Five levels of depth are stored per symbol, with the best level first; the BIV_SIV
            // columns below read element 0.
            List<string> bidsVolumes = new List<string>(); bidsVolumes.Add(bidVolume);bidsVolumes.Add(bidVolume1);bidsVolumes.Add(bidVolume2);bidsVolumes.Add(bidVolume3);bidsVolumes.Add(bidVolume4);
            dict_bidVolume[quoteData.Symbol] = bidsVolumes;
            List<string> asksVolumes = new List<string>(); asksVolumes.Add(askVolume);asksVolumes.Add(askVolume1);asksVolumes.Add(askVolume2);asksVolumes.Add(askVolume3);asksVolumes.Add(askVolume4);
            dict_askVolume[quoteData.Symbol] = asksVolumes;
            #endregion
            #region IV
            long referencePrice = 0;
            if (dict_referencePrice_long.ContainsKey(underlying))
            {
                referencePrice = dict_referencePrice_long[underlying];
            }
            if (referencePrice > 0)
            {
                long innerValue = CalcInnerValue(quoteData.Symbol, referencePrice, quoteData.StrikePrice);
                long timeValue = CalcTimeValue(quoteData.ReferencePrice, innerValue);
            }
            long effection = 0;
            // The settlement price of the underlying is preferred; the last trading price is used
            // only when no settlement price is stored or it is 0.
            if (dict_settlementPrice_long.ContainsKey(underlying))
            {
                effection = dict_settlementPrice_long[underlying];
            }
            if (effection == 0)
            {
                if (dict_tradingPrice_long.ContainsKey(underlying))
                {
                    effection = dict_tradingPrice_long[underlying];
                }
            }
            #endregion
            #region BIV_SIV
            // These tables are refreshed only in bid/ask-volume mode. Each puts the first stored
            // value for the symbol, or "-", next to the best bid or ask quantity.
            if (ShowBidAskVolume == 1)
            {
                if (index1 >= 0 && index2 >= 0)
                {
                    key = "BIV_SIV";
                    if (this.dict_quoteTableDatas.ContainsKey(key))
                    {
                        string BIV = "-";
                        if (dict_BIV.ContainsKey(quoteData.Symbol))
                            BIV = dict_BIV[quoteData.Symbol][0];
                        string SIV = "-";
                        if (dict_SIV.ContainsKey(quoteData.Symbol))
                            SIV = dict_SIV[quoteData.Symbol][0];
                        if (split[5] == "C")
                        {
                            index3 = index2 * 6 + 1;
                            index4 = index2 * 6 + 2;
                        }
                        else if (split[5] == "P")
                        {
                            index3 = index2 * 6 + 4;
                            index4 = index2 * 6 + 5;
                        }
                        if (this.dict_quoteTableDatas[key].Count > index3)
                        {
                            if (dict_bidVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index3].SetData(index1, BIV + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                        }
                        if (this.dict_quoteTableDatas[key].Count > index4)
                        {
                            if (dict_askVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index4].SetData(index1, SIV + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                        }
                    }

                    // The WingModel table receives the same text as BIV_SIV.
                    key = "WingModel";
                    if (this.dict_quoteTableDatas.ContainsKey(key))
                    {
                        string BIV = "-";
                        if (dict_BIV.ContainsKey(quoteData.Symbol))
                            BIV = dict_BIV[quoteData.Symbol][0];
                        string SIV = "-";
                        if (dict_SIV.ContainsKey(quoteData.Symbol))
                            SIV = dict_SIV[quoteData.Symbol][0];
                        if (split[5] == "C")
                        {
                            index3 = index2 * 6 + 1;
                            index4 = index2 * 6 + 2;
                        }
                        else if (split[5] == "P")
                        {
                            index3 = index2 * 6 + 4;
                            index4 = index2 * 6 + 5;
                        }
                        if (this.dict_quoteTableDatas[key].Count > index3)
                        {
                            if (dict_bidVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index3].SetData(index1, BIV + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                        }
                        if (this.dict_quoteTableDatas[key].Count > index4)
                        {
                            if (dict_askVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index4].SetData(index1, SIV + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                        }
                    }

                    // Same layout, using the change strings from dict_BIVChange and
                    // dict_SIVChange.
                    key = "BIV_SIV_Change";
                    if (this.dict_quoteTableDatas.ContainsKey(key))
                    {
                        string BIVChange = "-";
                        if (dict_BIVChange.ContainsKey(quoteData.Symbol))
                            BIVChange = dict_BIVChange[quoteData.Symbol];
                        string SIVChange = "-";
                        if (dict_SIVChange.ContainsKey(quoteData.Symbol))
                            SIVChange = dict_SIVChange[quoteData.Symbol];
                        if (split[5] == "C")
                        {
                            index3 = index2 * 6 + 1;
                            index4 = index2 * 6 + 2;
                        }
                        else if (split[5] == "P")
                        {
                            index3 = index2 * 6 + 4;
                            index4 = index2 * 6 + 5;
                        }
                        if (this.dict_quoteTableDatas[key].Count > index3)
                        {
                            if (dict_bidVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index3].SetData(index1, BIVChange + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                        }
                        if (this.dict_quoteTableDatas[key].Count > index4)
                        {
                            if (dict_askVolume.ContainsKey(quoteData.Symbol))
                                this.dict_quoteTableDatas[key][index4].SetData(index1, SIVChange + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                        }
                    }
                }

                
            }

            // Copies the trading curb note to the primary call or put row of each listed table.
            // The ask rows at offsets 2 and 5 are not touched.
            if (index1 >= 0 && index2 >= 0)
            {
                if (split[5] == "C")
                {
                    index3 = index2 * 6 + 1;
                }
                else if (split[5] == "P")
                {
                    index3 = index2 * 6 + 4;
                }
                foreach (var key2 in (new string[] { "BIV_SIV", "BIV_SIV_Change", "TV", "ATV", "Delta", "Gamma", "Theta", "Vega", "Charm", "Vanna", "Vomma", "$Speed", "Zomma", "WingModel", "TradeVolume", "OI", "SkewDelta", "$Gamma", "$Vanna", "$Vomma" }).ToList())
                {
                    if (this.dict_quoteTableDatas.ContainsKey(key2))
                    {
                        if (this.dict_quoteTableDatas[key2].Count > index3 && dict_bidVolume.ContainsKey(quoteData.Symbol))
                        {
                            this.dict_quoteTableDatas[key2][index3].SetNote(index1, note);
                        }
                    }
                }
            }
            #endregion
            #endregion
        }
        /// <summary>
        /// Returns a colour code for a price: 0 neutral, 1 above the reference, 2 below it, 3 at or
        /// above the upper limit, 4 at or below the lower limit. A missing or zero value is always
        /// 0. Example with reference 100, upper 110 and lower 90: 110 gives 3, 105 gives 1, 100
        /// gives 0, 95 gives 2 and 90 gives 4.
        /// </summary>
        private int GetColorType(int type, long value, long reference, long upper, long lower)
        {
            try
            {
                int mode = type;
                if (value == long.MinValue) return 0;
                // Without both limit prices, mode 1 falls back to mode 0, which only compares with
                // the reference and never returns 3 or 4.
                if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
                {
                    mode = 0;
                }
                if (mode == 0)
                {
                    if (value == 0)
                    {
                        return 0;
                    }
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value > reference)
                    {
                        return 1;
                    }
                    else if (value < reference)
                    {
                        return 2;
                    }
                }
                else if (mode == 1)
                {
                    if (value == 0)
                    {
                        return 0;
                    }
                    // Equality with the reference is tested before the limits, so a value equal to
                    // the reference is 0 even if it also equals a limit.
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value >= upper)
                    {
                        return 3;
                    }
                    else if (value <= lower)
                    {
                        return 4;
                    }
                    else if (value > reference)
                    {
                        return 1;
                    }
                    else if (value < reference)
                    {
                        return 2;
                    }
                }
                else
                {
                    return 0;
                }
                return 0;
            }
            catch (Exception e)
            {
                this.logger.Error(this, e);
            }
            return 0;
        }

        /// <summary>
        /// Returns the intrinsic value of an option from the underlying price. A call gives max(0,
        /// price - strike) and a put gives max(0, strike - price). Example: underlying 3500 and
        /// strike 3400 give 100 for a call and 0 for a put. A missing price, or a symbol without
        /// ".C." or ".P.", gives 0.
        /// </summary>
        private long CalcInnerValue(string symbol,long price,long strikePrice)
        {
            long innerValue = 0;
            try
            {
                if (price == long.MinValue) return 0;
                if (symbol.Contains(".C."))
                {
                    innerValue = Math.Max(0, price - strikePrice);
                }
                else if (symbol.Contains(".P."))
                {
                    innerValue = Math.Max(0, strikePrice - price);
                }
            }
            catch (Exception e)
            {
                this.logger.Error(this, e);
            }
            return innerValue;
        }

        /// <summary>
        /// Returns the option price minus its intrinsic value; for example 150 - 100 gives 50. A
        /// missing price returns long.MinValue so callers can tell it apart from a real zero.
        /// </summary>
        private long CalcTimeValue(long price, long innerValue)
        {
            long timeValue = 0;
            try
            {
                if (price == long.MinValue) return long.MinValue;
                timeValue = price - innerValue;
            }
            catch (Exception e)
            {
                this.logger.Error(this, e);
            }
            return timeValue;
        }
        /// <summary>
        /// 重新计算IV
        /// </summary>
        public void ResetIV()
        {
            try
            {
                // The isResetIV flag is set before copying, and dict_reset_iv is cleared so it
                // ends up holding exactly the current dict_iv entries.
                this.isResetIV = true;
                this.dict_reset_iv.Clear();
                // Iterates a copy of the keys, so changes to dict_iv made during the loop do not
                // break enumeration. Each symbol's IV alert is reset after its value is copied.
                var keys = this.dict_iv.Keys.ToList();
                foreach (var key in keys)
                {
                    this.dict_reset_iv[key] = this.dict_iv[key];
                    ResetIVAlert(key);
                }
            }
            catch (Exception e)
            {
                this.logger.Error(this, e);
            }
        }
    }
}
