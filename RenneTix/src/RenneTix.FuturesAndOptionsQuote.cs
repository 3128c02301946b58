/*
 * Turns quote snapshots from the wrapper library into QuoteData objects that hold raw values
 * alongside display strings. GetFuturesQuote builds a new QuoteData on every call. It copies the
 * feed's properties, reads more values by numeric index, picks a change basis from the symbol's
 * CHANGE preference, and formats prices, change, percent, times and Greeks. GetOptionsQuote
 * instead keeps one QuoteData per symbol in _dctQuoteData: it creates the object when the symbol
 * is first seen, hands it to UpdateOptionQuote for a full or partial refresh, then resets its
 * Clear flag. Both methods read the feed's trade date and filled time as UTC and show them in
 * local time.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Timers;
using I4Framework;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using System.Windows;
using Prism.Events;
using System.Diagnostics;
using Puzzle.Predefine.Domains.Infrastructure;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    { 
        /// <summary>
        /// Builds a fresh QuoteData for one futures symbol from the feed object. Every step sits
        /// inside a single try block. If any step throws, the exception goes to Trace and the
        /// object is still returned, holding only the fields set before the failure.
        /// </summary>
        protected QuoteData GetFuturesQuote(TCQuoteWrapperAPILib.QuoteDataFuture quote, int symbolType)
        {
            // The object is created outside the try so that it exists and can be returned even
            // when a later step throws.
            var p = new QuoteData(quote.Symbol, SymbolType.Futures);

            try
            {
                p.Ask = quote.Ask;
                p.Ask1 = quote.Ask1;
                p.Ask2 = quote.Ask2;
                p.Ask3 = quote.Ask3;
                p.Ask4 = quote.Ask4;
                p.Ask5 = quote.Ask5;
                p.Ask6 = quote.Ask6;
                p.Ask7 = quote.Ask7;
                p.Ask8 = quote.Ask8;
                p.Ask9 = quote.Ask9;
                p.AskSize = quote.AskSize;
                p.AskVolume = quote.AskVolume;
                p.AskVolume1 = quote.AskVolume1;
                p.AskVolume2 = quote.AskVolume2;
                p.AskVolume3 = quote.AskVolume3;
                p.AskVolume4 = quote.AskVolume4;
                p.AskVolume5 = quote.AskVolume5;
                p.AskVolume6 = quote.AskVolume6;
                p.AskVolume7 = quote.AskVolume7;
                p.AskVolume8 = quote.AskVolume8;
                p.AskVolume9 = quote.AskVolume9;

                p.Bid = quote.Bid;
                p.Bid1 = quote.Bid1;
                p.Bid2 = quote.Bid2;
                p.Bid3 = quote.Bid3;
                p.Bid4 = quote.Bid4;
                p.Bid5 = quote.Bid5;
                p.Bid6 = quote.Bid6;
                p.Bid7 = quote.Bid7;
                p.Bid8 = quote.Bid8;
                p.Bid9 = quote.Bid9;
                p.BidSize = quote.BidSize;
                p.BidVolume = quote.BidVolume;
                p.BidVolume1 = quote.BidVolume1;
                p.BidVolume2 = quote.BidVolume2;
                p.BidVolume3 = quote.BidVolume3;
                p.BidVolume4 = quote.BidVolume4;
                p.BidVolume5 = quote.BidVolume5;
                p.BidVolume6 = quote.BidVolume6;
                p.BidVolume7 = quote.BidVolume7;
                p.BidVolume8 = quote.BidVolume8;
                p.BidVolume9 = quote.BidVolume9;
                // These four counts are read by index and cast from long to int. In C#'s default
                // unchecked context, the missing-value marker long.MinValue becomes 0 after the
                // cast instead of throwing.
                p.SellVolume = (int)quote.GetValueFromIndex(116);
                p.BuyVolume = (int)quote.GetValueFromIndex(117);
                p.SellQuantity = (int)quote.GetValueFromIndex(107);
                p.BuyQuantity = (int)quote.GetValueFromIndex(108);

                // ColChange
                String newVal = GetQuotePreferenceSetting(quote.Symbol, "CHANGE");

                // The preference sets the basis for Change and its percent: "0" compares with
                // yesterday's close, "1" uses the feed's own Change with ReferencePrice as the
                // percent base, and "2" compares with the opening price. Any other value,
                // including null, falls back to "1".
                if (newVal != "0" &&
                    newVal != "1" &&
                    newVal != "2")
                {
                    newVal = "1";
                }

                // Symbols containing ".SP." always take the feed's Change, whatever the basis
                // setting, and so does the percent below.
                if (quote.Symbol.Contains(".SP.")) //產品
                {
                    p.Change = quote.Change;
                    newVal = "1";
                }
                else if (!string.IsNullOrEmpty(GetUnderlyingO(quote.Symbol)))//權證 or 牛熊證
                {
                    if (newVal != "0" &&
                        newVal != "1" &&
                        newVal != "2")
                    {
                        newVal = "1";
                    }

                    // Only symbols with a non-empty GetUnderlyingO result follow the preference.
                    // Under "0" and "2" the difference is computed only when both prices are
                    // present (not long.MinValue); otherwise Change is not assigned here. Example:
                    // TradingPrice 10250 and YClosedPrice 10100 give Change 150.
                    if (newVal == "0")
                    {
                        if (quote.TradingPrice != long.MinValue && quote.YClosedPrice != long.MinValue)
                            p.Change = quote.TradingPrice - quote.YClosedPrice;
                    }
                    else if (newVal == "1")
                    {
                        p.Change = quote.Change;
                    }
                    else if (newVal == "2")
                    {
                        if (quote.TradingPrice != long.MinValue && quote.OpeningPrice != long.MinValue)
                            p.Change = quote.TradingPrice - quote.OpeningPrice;
                    }
                }
                else
                {
                    // Other symbols also take the feed's Change. Forcing newVal to "1" makes the
                    // percent below divide by ReferencePrice.
                    p.Change = quote.Change;
                    newVal = "1";
                }
                p.CloseTime = quote.CloseTime;
                p.Exchange = quote.Exchange;
                p.ExchangeName = quote.ExchangeName;
                p.FlagOfBuySell = quote.FlagOfBuySell;
                p.LowerLimitPrice = quote.LowerLimitPrice;
                p.OpenTime = quote.OpenTime;
                p.PreciseTime = quote.PreciseTime;
                p.ReferencePrice = quote.ReferencePrice;
                p.Security = quote.Security;
                p.SecurityName = quote.SecurityName;
                p.SecurityType = quote.SecurityType;
                p.Symbol = quote.Symbol;
                p.TotalAskCount = quote.TotalAskCount;
                p.TotalAskVolume = quote.TotalAskVolume;
                p.TotalBidCount = quote.TotalBidCount;
                p.TotalBidVolume = quote.TotalBidVolume;

                long lngTD = quote.GetValueFromIndex(101);//交易日期
                if (lngTD == long.MinValue)
                    lngTD = quote.GetValueFromIndex(99); //99 最近交易日期
                // Index 101 is tried first, then 99; if both are missing, TradingDate is 0.
                // Convert.ToInt32 throws OverflowException for a value outside the int range,
                // which lands in the outer catch and skips every later assignment.
                p.TradingDate = lngTD == long.MinValue ? 0 : Convert.ToInt32(lngTD);//交易日期
                p.TradeQuantity = quote.TradeQuantity;
                p.TradeVolume = quote.TradeVolume;
                p.TradingPrice = quote.TradingPrice;
                p.UpperLimitPrice = quote.UpperLimitPrice;
                p.YClosedPrice = quote.YClosedPrice;
                p.YTradeVolume = quote.YTradeVolume;

                //Check replay data flag
                if (_gobalSetting.ReplayDataType == "2")
                {                   
                    // When the replay setting is "2", open, high, low and close come from indices
                    // 253 to 256 instead of the feed's properties.
                    p.OpeningPrice = quote.GetValueFromIndex(253);
                    p.HighPrice = quote.GetValueFromIndex(254);
                    p.LowPrice = quote.GetValueFromIndex(255);
                    p.ClosingPrice = quote.GetValueFromIndex(256);
                }
                else
                {                   
                    p.OpeningPrice = quote.OpeningPrice;
                    p.HighPrice = quote.HighPrice;
                    p.LowPrice = quote.LowPrice;
                    p.ClosingPrice = quote.ClosingPrice;
                }

                // long.MinValue marks a missing value in the feed, so it is shown as an empty
                // string rather than as a number.
                p.TradeVolumeString = quote.TradeVolume == long.MinValue ? "" : quote.TradeVolume.ToString();
                p.YTradeVolumeString = quote.YTradeVolume == long.MinValue ? "" : quote.YTradeVolume.ToString();

                p.BeginDate = quote.BeginDate;
                p.BestAsk = quote.BestAsk;
                p.BestAskVolume = quote.BestAskVolume;
                p.BestBid = quote.BestBid;
                p.BestBidVolume = quote.BestBidVolume;
                p.DerivativeAsk = quote.GetValueFromIndex(72);
                p.DerivativeAskVolume = (int)quote.GetValueFromIndex(73);
                p.DerivativeBid = quote.GetValueFromIndex(70);
                p.DerivativeBidVolume = (int)quote.GetValueFromIndex(71);
                p.BuyCount = quote.BuyCount;
                p.Deposit = quote.Deposit;
                p.EndDate = quote.EndDate;
                p.ExpiryDate = quote.ExpiryDate;
                p.FirstDerivedAsk = quote.FirstDerivedAsk;
                p.FirstDerivedAskVolume = quote.FirstDerivedAskVolume;
                p.FirstDerivedBid = quote.FirstDerivedBid;
                p.FirstDerivedBidVolume = quote.FirstDerivedBidVolume;
                p.Month = quote.Month;
                p.OpenInterest = quote.OpenInterest;
                p.SellCount = quote.SellCount;
                p.SettlementPrice = quote.SettlementPrice;



                // tickDecimal stays -1 for ordinary symbols and is passed to every
                // ConvertToDisplay call below. Only combination symbols get a computed value.
                decimal tickDecimal = -1;
                
                if (quote.Symbol.StartsWith("TC.SP.Algo.")) //組合商品
                {
                    p.TickSize = quote.GetValueFromIndex(200);
                    // The raw tick from index 200 is divided by 10^10. For example, 2500000000
                    // gives 0.25.
                    tickDecimal = (decimal)p.TickSize / (decimal)10000000000;
                }
                else
                {                    
                    p.TickSize = quote.TickSize;
                }
                p.YOpenInterest = quote.YOpenInterest;

                p.YTradeDate = quote.YTradeDate;
                p.AskString = ConvertToDisplay(quote.Symbol, quote.Ask, tickDecimal);
                p.Ask1String = ConvertToDisplay(quote.Symbol, quote.Ask1, tickDecimal);
                p.Ask2String = ConvertToDisplay(quote.Symbol, quote.Ask2, tickDecimal);
                p.Ask3String = ConvertToDisplay(quote.Symbol, quote.Ask3, tickDecimal);
                p.Ask4String = ConvertToDisplay(quote.Symbol, quote.Ask4, tickDecimal);
                p.Ask5String = ConvertToDisplay(quote.Symbol, quote.Ask5, tickDecimal);
                p.Ask6String = ConvertToDisplay(quote.Symbol, quote.Ask6, tickDecimal);
                p.Ask7String = ConvertToDisplay(quote.Symbol, quote.Ask7, tickDecimal);
                p.Ask8String = ConvertToDisplay(quote.Symbol, quote.Ask8, tickDecimal);
                p.Ask9String = ConvertToDisplay(quote.Symbol, quote.Ask9, tickDecimal);
                p.BidString = ConvertToDisplay(quote.Symbol, quote.Bid, tickDecimal);
                p.Bid1String = ConvertToDisplay(quote.Symbol, quote.Bid1, tickDecimal);
                p.Bid2String = ConvertToDisplay(quote.Symbol, quote.Bid2, tickDecimal);
                p.Bid3String = ConvertToDisplay(quote.Symbol, quote.Bid3, tickDecimal);
                p.Bid4String = ConvertToDisplay(quote.Symbol, quote.Bid4, tickDecimal);
                p.Bid5String = ConvertToDisplay(quote.Symbol, quote.Bid5, tickDecimal);
                p.Bid6String = ConvertToDisplay(quote.Symbol, quote.Bid6, tickDecimal);
                p.Bid7String = ConvertToDisplay(quote.Symbol, quote.Bid7, tickDecimal);
                p.Bid8String = ConvertToDisplay(quote.Symbol, quote.Bid8, tickDecimal);
                p.Bid9String = ConvertToDisplay(quote.Symbol, quote.Bid9, tickDecimal);
                // The ChangeString set here is replaced further down by the arrow-formatted text
                // built from p.Change.
                p.ChangeString = ConvertToDisplay(quote.Symbol, p.Change, tickDecimal);
                p.ClosingPriceString = ConvertToDisplay(quote.Symbol, quote.ClosingPrice, tickDecimal);
                p.HighPriceString = ConvertToDisplay(quote.Symbol, quote.HighPrice, tickDecimal);
                p.LowerLimitPriceString = ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice, tickDecimal);
                p.LowPriceString = ConvertToDisplay(quote.Symbol, quote.LowPrice, tickDecimal);
                p.OpeningPriceString = ConvertToDisplay(quote.Symbol, quote.OpeningPrice, tickDecimal);
                p.ReferencePriceString = ConvertToDisplay(quote.Symbol, quote.ReferencePrice, tickDecimal);
                p.TradingPriceString = ConvertToDisplay(quote.Symbol, quote.TradingPrice, tickDecimal);
                p.UpperLimitPriceString = ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice, tickDecimal);
                p.YClosedPriceString = ConvertToDisplay(quote.Symbol, quote.YClosedPrice, tickDecimal);

                p.BestAskString = ConvertToDisplay(quote.Symbol, quote.BestAsk, tickDecimal);
                p.BestBidString = ConvertToDisplay(quote.Symbol, quote.BestBid, tickDecimal);
                p.DerivativeAskString = ConvertToDisplay(quote.Symbol, quote.GetValueFromIndex(72), tickDecimal);
                p.DerivativeBidString = ConvertToDisplay(quote.Symbol, quote.GetValueFromIndex(70), tickDecimal);
                p.TickSizeString = ConvertToDisplay(quote.Symbol, p.TickSize, tickDecimal);
                p.SettlementPriceString = ConvertToDisplay(quote.Symbol, quote.SettlementPrice, tickDecimal);
                p.MidPrice = quote.GetValueFromIndex(1001);
                p.MidPriceString = ConvertToDisplay(quote.Symbol, p.MidPrice, tickDecimal);

                p.Amount = quote.GetValueFromIndex(7);
                // Amount is formatted by ConvertAmountString rather than the per-symbol price
                // formatter, and is left blank when missing.
                p.AmountString = p.Amount == long.MinValue ? "" : ConvertAmountString(p.Amount);
                
                p.AvgPrice = quote.GetValueFromIndex(106);
                p.AvgPriceString = ConvertToDisplay(quote.Symbol, p.AvgPrice, tickDecimal);
                
                // ===============================================================  漲跌
                string strChange = "";

                // A missing Change leaves the text empty. Zero is shown without an arrow. A
                // negative change is shown as ▼ with its absolute value and a positive one as ▲.
                // Replace then removes a "0 " that directly follows the arrow.
                if (p.Change != long.MinValue)
                {
                    if (p.Change == 0)
                    {
                        strChange = Util.ConvertToDisplay(p.Symbol, System.Math.Abs(p.Change));
                    }
                    else
                    {
                        strChange = (p.Change < 0) ? string.Format("▼{0}", Util.ConvertToDisplay(p.Symbol, System.Math.Abs(p.Change))).Replace("▼0 ", "▼") : (p.Change > 0) ? string.Format("▲{0}", Util.ConvertToDisplay(p.Symbol, p.Change)).Replace("▲0 ", "▲") : "";
                    }
                }

                // ===============================================================  漲跌幅度 %
                string strChangePercent = "0.00%";

                // The percent is Change divided by the base for the chosen basis, times 100, to
                // two decimals. The 1.0 factor forces floating-point division. Example: Change 150
                // with YClosedPrice 10000 gives 1.5, shown as "1.50%". A zero base gives "-", and
                // a missing Change or base leaves "0.00%".
                if (newVal == "0")
                {
                    if (p.Change != long.MinValue && quote.YClosedPrice != long.MinValue)
                    {
                        if (quote.YClosedPrice == 0)
                            strChangePercent = "-"; //避免試算表跳錯誤
                        else
                            strChangePercent = string.Format("{0:0.00}%", (1.0 * p.Change / quote.YClosedPrice * 100));
                    }
                }
                else if (newVal == "1")
                {
                    if (p.Change != long.MinValue && quote.ReferencePrice != long.MinValue)
                    {
                        if (quote.ReferencePrice == 0)
                            strChangePercent = "-"; //避免試算表跳錯誤
                        else
                            strChangePercent = string.Format("{0:0.00}%", (1.0 * p.Change / quote.ReferencePrice * 100));
                    }

                }
                else if (newVal == "2")
                {
                    if (p.Change != long.MinValue && quote.OpeningPrice != long.MinValue)
                    {
                        if (quote.OpeningPrice == 0)
                            strChangePercent = "-"; //避免試算表跳錯誤
                        else
                            strChangePercent = string.Format("{0:0.00}%", (1.0 * p.Change / quote.OpeningPrice * 100));
                    }
                }

                // A zero change with no positive trade volume (zero or the long.MinValue marker)
                // blanks both the change and the percent, so an untraded symbol shows nothing
                // instead of 0 and 0.00%.
                if (p.Change == 0 && quote.TradeVolume <= 0)
                {
                    strChange = "";
                    strChangePercent = "";
                }

                p.ChangeString = strChange;
                p.ChangePercentString = strChangePercent;

                p.FilledTime = quote.FilledTime;
                p.TradeDate = quote.TradeDate;
                string strTD = p.TradeDate.ToString();
                string strFT = p.FilledTime.ToString();
                // TradeDate and FilledTime are read as UTC and shown in local time. When both are
                // zero there is no trade time, and both strings stay empty.
                if (p.TradeDate == 0 && p.FilledTime == 0)
                {
                    strTD = "";
                    strFT = "";
                }
                else
                {
                    try
                    {
                        // A yyyyMMdd value with eight or more digits is rewritten as yyyy/MM/dd so
                        // DateTime.Parse can read it. A shorter value is passed on unchanged.
                        if (strTD.Length >= 8) strTD = strTD.Substring(0, 4) + "/" + strTD.Substring(4, 2) + "/" + strTD.Substring(6, 2);
                        // FilledTime is read as HHmmss digits. For example, 93015 splits into 9,
                        // 30 and 15 and is formatted as 09:30:15.
                        strFT = string.Format("{0:00}:{1:00}:{2:00}",
                            (p.FilledTime / 10000) % 100,
                            (p.FilledTime / 100) % 100,
                            (p.FilledTime) % 100);
                        // Parse uses the current culture. SpecifyKind then marks the parsed value
                        // as UTC before ToLocalTime shifts it by the machine's offset.
                        var dtmUTCTime = System.DateTime.Parse(strTD + " " + strFT);
                        dtmUTCTime = DateTime.SpecifyKind(dtmUTCTime, DateTimeKind.Utc);
                        var dtmLocalTime = dtmUTCTime.ToLocalTime();
                        // The date uses the current culture's short date pattern, and TimeOfDay, a
                        // TimeSpan, renders as hh:mm:ss.
                        strTD = dtmLocalTime.ToShortDateString();
                        strFT = dtmLocalTime.TimeOfDay.ToString();
                    }
                    catch(Exception ex) {
                        // On any failure only the time string is cleared; strTD keeps whatever
                        // text it held when the exception occurred.
                        strFT = "";
                    }
                }

                p.TradeDateString = strTD;
                p.FilledTimeString = strFT;

                p.Volume = quote.GetValueFromIndex(7);

                // The Sim values follow the Change pattern. SimChange gets the same arrow
                // formatting, but its percent is always taken against ReferencePrice, whatever the
                // CHANGE preference says.
                p.SimPrice = quote.GetValueFromIndex(122);
                p.SimPriceString = ConvertToDisplay(quote.Symbol, p.SimPrice, tickDecimal);
                p.SimVolume = quote.GetValueFromIndex(123);
                p.SimChange = quote.GetValueFromIndex(124);
                strChange = "";

                if (p.SimChange != long.MinValue)
                {
                    if (p.SimChange == 0)
                    {
                        strChange = Util.ConvertToDisplay(p.Symbol, System.Math.Abs(p.SimChange));
                    }
                    else
                    {
                        strChange = (p.SimChange < 0) ? string.Format("▼{0}", Util.ConvertToDisplay(p.Symbol, System.Math.Abs(p.SimChange))).Replace("▼0 ", "▼") : (p.SimChange > 0) ? string.Format("▲{0}", Util.ConvertToDisplay(p.Symbol, p.SimChange)).Replace("▲0 ", "▲") : "";
                    }
                }

                strChangePercent = "0.00%";

                // p.ReferencePrice was copied from the feed earlier, so this is the same
                // calculation as basis "1". For example, SimChange -50 against 10000 gives
                // "-0.50%".
                if (p.SimChange != long.MinValue && p.ReferencePrice != long.MinValue)
                {
                    if (p.ReferencePrice == 0)
                        strChangePercent = "-"; //避免試算表跳錯誤
                    else
                        strChangePercent = string.Format("{0:0.00}%", (1.0 * p.SimChange / p.ReferencePrice * 100));
                }

                // These are written unconditionally, so a missing SimChange yields an empty change
                // string next to "0.00%".
                p.SimChangeString = strChange;
                p.SimChangePercentString = strChangePercent;

                //LV2
                p.Level2Ask = quote.GetValueFromIndex(290);
                // Ask levels come from indices 290 to 299 and bid levels from 280 to 289, in the
                // same order as the property suffixes.
                p.Level2Ask1 = quote.GetValueFromIndex(291);
                p.Level2Ask2 = quote.GetValueFromIndex(292);
                p.Level2Ask3 = quote.GetValueFromIndex(293);
                p.Level2Ask4 = quote.GetValueFromIndex(294);
                p.Level2Ask5 = quote.GetValueFromIndex(295);
                p.Level2Ask6 = quote.GetValueFromIndex(296);
                p.Level2Ask7 = quote.GetValueFromIndex(297);
                p.Level2Ask8 = quote.GetValueFromIndex(298);
                p.Level2Ask9 = quote.GetValueFromIndex(299);

                p.Level2Bid = quote.GetValueFromIndex(280);
                p.Level2Bid1 = quote.GetValueFromIndex(281);
                p.Level2Bid2 = quote.GetValueFromIndex(282);
                p.Level2Bid3 = quote.GetValueFromIndex(283);
                p.Level2Bid4 = quote.GetValueFromIndex(284);
                p.Level2Bid5 = quote.GetValueFromIndex(285);
                p.Level2Bid6 = quote.GetValueFromIndex(286);
                p.Level2Bid7 = quote.GetValueFromIndex(287);
                p.Level2Bid8 = quote.GetValueFromIndex(288);
                p.Level2Bid9 = quote.GetValueFromIndex(289);

                long newBreakRefPrice = quote.GetValueFromIndex(145);
                // The break fields are rewritten only when index 145 holds a value different from
                // the current BreakRefPrice; a missing value leaves them untouched. The first
                // element of the list from CalcBreakLimitPrice becomes the upper limit and the
                // second the lower.
                if (p.BreakRefPrice != newBreakRefPrice && newBreakRefPrice != long.MinValue)
                {
                    p.BreakRefPrice = newBreakRefPrice;
                    p.BreakRefPriceString = TCoreConvertToDisplay(quote.Symbol, p.BreakRefPrice);
                    List<long> lstLimitPrice = CalcBreakLimitPrice(p.Symbol, p.BreakRefPrice);
                    p.BreakUpperLimitPrice = lstLimitPrice[0];
                    p.BreakLowerLimitPrice = lstLimitPrice[1];
                    p.BreakUpperLimitPriceString = TCoreConvertToDisplayAllDigit(p.BreakUpperLimitPrice);
                    p.BreakLowerLimitPriceString = TCoreConvertToDisplayAllDigit(p.BreakLowerLimitPrice);
                }

                // BackAdjustFactor is set on every call and formatted by TCoreConvertToDisplay,
                // not the tick-aware ConvertToDisplay.
                p.BackAdjustFactor = quote.GetValueFromIndex(250);
                p.BackAdjustFactorString = TCoreConvertToDisplay(quote.Symbol, p.BackAdjustFactor);

                // The status text is "-" when the value is missing. Zero or negative values use
                // resource key TradeStatus.0. A positive value uses the key built from its number,
                // with the number's own text as the second argument.
                p.TradeStatus = quote.GetValueFromIndex(121);
                if (p.TradeStatus == long.MinValue)
                {
                    p.TradeStatusString = "-";
                }
                else
                {
                    if (p.TradeStatus <= 0)
                    {
                        p.TradeStatusString = I4Framework.Func.GetResource("TradeStatus.0", "连续交易").ToString();
                    }
                    else
                    {
                        p.TradeStatusString = I4Framework.Func.GetResource("TradeStatus." + p.TradeStatus, p.TradeStatus.ToString()).ToString();
                    }
                }

                // The Greek fields are filled only when index 500 reads 1. Note that index 510
                // goes to Zomma and 509 to Speed.
                if ((Double)quote.GetValueFromIndex(500) == 1)
                {
                    p.SP_Delta = quote.GetValueFromIndex(501);
                    p.SP_Gamma = quote.GetValueFromIndex(502);
                    p.SP_Theta = quote.GetValueFromIndex(503);
                    p.SP_Vega = quote.GetValueFromIndex(504);
                    p.SP_Rho = quote.GetValueFromIndex(505);
                    p.SP_Charm = quote.GetValueFromIndex(506);
                    p.SP_Vanna = quote.GetValueFromIndex(507);
                    p.SP_Vomma = quote.GetValueFromIndex(508);
                    p.SP_Zomma = quote.GetValueFromIndex(510);//zomma
                    p.SP_Speed = quote.GetValueFromIndex(509);

                    // Delta is formatted with a first argument of 21 and every other Greek with 3.
                    // Delta, Gamma, Theta, Vega and Rho each have their own frac_ field; the five
                    // higher-order Greeks share frac_Greeks.
                    p.SP_DeltaString = GreeksConvertToDisplay(21, p.SP_Delta, frac_Delta);
                    p.SP_GammaString = GreeksConvertToDisplay(3, p.SP_Gamma, frac_Gamma);
                    p.SP_ThetaString = GreeksConvertToDisplay(3, p.SP_Theta, frac_Theta);
                    p.SP_VegaString = GreeksConvertToDisplay(3, p.SP_Vega, frac_Vega);
                    p.SP_RhoString = GreeksConvertToDisplay(3, p.SP_Rho, frac_Rho);
                    p.SP_CharmString = GreeksConvertToDisplay(3, p.SP_Charm, frac_Greeks);
                    p.SP_VannaString = GreeksConvertToDisplay(3, p.SP_Vanna, frac_Greeks);
                    p.SP_VommaString = GreeksConvertToDisplay(3, p.SP_Vomma, frac_Greeks);
                    p.SP_SpeedString = GreeksConvertToDisplay(3, p.SP_Speed, frac_Greeks);
                    p.SP_ZommaString = GreeksConvertToDisplay(3, p.SP_Zomma, frac_Greeks);

                    p.SP_DDelta = quote.GetValueFromIndex(511);
                    p.SP_DGamma = quote.GetValueFromIndex(512);
                    p.SP_DTheta = quote.GetValueFromIndex(513);
                    p.SP_DVega = quote.GetValueFromIndex(514);
                    p.SP_DRho = quote.GetValueFromIndex(515);
                    p.SP_DCharm = quote.GetValueFromIndex(516);
                    p.SP_DVanna = quote.GetValueFromIndex(517);
                    p.SP_DVomma = quote.GetValueFromIndex(518);
                    p.SP_DSpeed = quote.GetValueFromIndex(519);
                    p.SP_DZomma = quote.GetValueFromIndex(520);

                    // The dollar values from indices 511 to 520, and the two 1% values after them,
                    // all go through ConvertToDollarGreeksString, which takes no symbol or
                    // precision argument.
                    p.SP_DDeltaString = ConvertToDollarGreeksString(p.SP_DDelta);
                    p.SP_DGammaString = ConvertToDollarGreeksString(p.SP_DGamma);
                    p.SP_DThetaString = ConvertToDollarGreeksString(p.SP_DTheta);
                    p.SP_DVegaString = ConvertToDollarGreeksString(p.SP_DVega);
                    p.SP_DRhoString = ConvertToDollarGreeksString(p.SP_DRho);
                    p.SP_DCharmString = ConvertToDollarGreeksString(p.SP_DCharm);
                    p.SP_DVannaString = ConvertToDollarGreeksString(p.SP_DVanna);
                    p.SP_DVommaString = ConvertToDollarGreeksString(p.SP_DVomma);
                    p.SP_DSpeedString = ConvertToDollarGreeksString(p.SP_DSpeed);
                    p.SP_DZommaString = ConvertToDollarGreeksString(p.SP_DZomma);

                    p.SP_1PctDDelta = quote.GetValueFromIndex(521);
                    p.SP_1PctDGamma = quote.GetValueFromIndex(522);

                    p.SP_1PctDDeltaString = ConvertToDollarGreeksString(p.SP_1PctDDelta);
                    p.SP_1PctDGammaString = ConvertToDollarGreeksString(p.SP_1PctDGamma);

                    // Implied volatility comes from index 523 and is formatted with frac_IV.
                    p.SP_IV = quote.GetValueFromIndex(523);
                    p.SP_IVString = IVConvertToDisplay(3, p.SP_IV, frac_IV);
                }

                // This is the only field in the method read with GetStringFromIndex.
                p.RongDuanSymbol = quote.GetStringFromIndex(12);
            }
            catch (Exception ex)
            {
                // Only the message and stack trace go to Trace. The exception is not rethrown, so
                // the caller still receives p.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return p;
        }

        /// <summary>
        /// Returns the QuoteData for an options symbol, keeping one instance per symbol in
        /// _dctQuoteData so that repeated calls update the same object. The contract fields copied
        /// at creation are set only once per symbol. Later refreshes go through UpdateOptionQuote.
        /// </summary>
        protected QuoteData GetOptionsQuote(TCQuoteWrapperAPILib.QuoteDataOption quote, List<string> list_strModified)
        {
            QuoteData dt = null;
            bool blnIsCreate = false;
            bool blnClear = false;

            // Presence and the Clear flag are read under the dictionary lock and together select
            // one of three cases below.
            lock(_dctQuoteData)
            {
                blnIsCreate = _dctQuoteData.ContainsKey(quote.Symbol);
                if(blnIsCreate)
                {
                    lock(_dctQuoteData)
                    {
                        dt = _dctQuoteData[quote.Symbol];
                        blnClear = dt.Clear;
                    }
                }
            }
             

            // Case one: the entry exists and is not flagged Clear, so UpdateOptionQuote receives
            // list_strModified with false as its last argument.
            if (blnIsCreate == true && blnClear == false)
            {
                lock (_dctQuoteData)
                {
                    dt = _dctQuoteData[quote.Symbol];
                }

                this.UpdateOptionQuote(quote, dt, list_strModified, false);
            }
            else
            {
                if (blnIsCreate == false)
                {
                    // Case two: first sight of the symbol. These descriptive fields are copied
                    // only here, so a cleared entry reused later keeps the values set at creation.
                    // HOT is read by name instead of by index.
                    dt = new QuoteData(quote.Symbol, SymbolType.Options);
                    dt.Exchange = quote.Exchange;
                    dt.ExchangeName = quote.ExchangeName;
                    dt.Month = quote.Month;
                    dt.Security = quote.Security;
                    dt.SecurityName = quote.SecurityName;
                    dt.CallPut = quote.CallPut;
                    dt.Underlying = quote.Underlying;
                    dt.Future = quote.Future;
                    dt.OptionStyle = quote.OptionStyle;
                    dt.TradeSymbol = quote.TradeSymbol;
                    dt.SetPRIADJ = quote.SetPRIADJ;
                    dt.HOT = quote.GetStringItem("HOT");


                    lock (_dctQuoteData)
                    {
                        // The new object is stored before UpdateOptionQuote runs, so the next
                        // lookup finds it.
                        _dctQuoteData[quote.Symbol] = dt;
                    }
                }
                else
                {
                    // Case three: an entry flagged Clear is reused rather than replaced, so the
                    // dictionary keeps the same instance.
                    lock (_dctQuoteData)
                    {
                        dt = _dctQuoteData[quote.Symbol];
                    }
                }

                // The new and cleared cases both pass a null list and true.
                this.UpdateOptionQuote(quote, dt, null, true);
            }

            // Resetting the flag sends the next call for this symbol down the list_strModified
            // path until Clear is set to true again.
            dt.Clear = false;

            //1.	7191	Filled Time	成交時間	委託單系統內成交時間 
            //2.	20988	Trade Date	交易日	交易日, 以西元年月日表示, 如19950123 

            dt.FilledTime = quote.FilledTime;
            dt.TradeDate = quote.TradeDate;

            string strTD = dt.TradeDate.ToString();
            string strFT = dt.FilledTime.ToString();

            // Same UTC-to-local formatting as in GetFuturesQuote. Both zero gives empty strings,
            // and a failure clears only the time string.
            if (dt.TradeDate == 0 && dt.FilledTime == 0)
            {
                strTD = "";
                strFT = "";
            }
            else
            {
                try
                {
                    if (strTD.Length >= 8) strTD = strTD.Substring(0, 4) + "/" + strTD.Substring(4, 2) + "/" + strTD.Substring(6, 2);
                    strFT = string.Format("{0:00}:{1:00}:{2:00}",
                        (dt.FilledTime / 10000) % 100,
                        (dt.FilledTime / 100) % 100,
                        (dt.FilledTime) % 100);
                    var dtmUTCTime = System.DateTime.Parse(strTD + " " + strFT);
                    dtmUTCTime = DateTime.SpecifyKind(dtmUTCTime, DateTimeKind.Utc);
                    var dtmLocalTime = dtmUTCTime.ToLocalTime();
                    strTD = dtmLocalTime.ToShortDateString();
                    strFT = dtmLocalTime.TimeOfDay.ToString();
                }
                catch (Exception ex)
                {
                    strFT = "";
                    // Unlike the futures path, the failure here is also logged through _logManager
                    // with code 5295.
                    _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace, 5295);
                }
            }

            dt.TradeDateString = strTD;
            dt.FilledTimeString = strFT;

            // The returned object is the one held in _dctQuoteData, so later calls for the same
            // symbol modify this same instance.
            return dt;
        }
    }
}
