/*
 * Turns one raw stock quote from the quote wrapper into the application's QuoteData and keeps a
 * per-symbol cache of underlying lookups. GetStockQuote copies the numeric depth and price fields,
 * and reads extra fields by index. It treats long.MinValue as "no value" throughout. It works out
 * the change amount and percent from a per-symbol reference-price preference, builds arrowed
 * display strings and converts the trade date and time from UTC to local time. It then fills in
 * simulated-match values, Level2 depth, break-limit prices and a localized trade status.
 * GetUnderlyingO caches instrument lookups in dict_underlyingO so each symbol is fetched through
 * Util once and then served from the dictionary.
 */
namespace RenneTix
{
    using I4Framework;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using TCoreAPI;
    using TCQuoteWrapperAPILib;

    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        #region Property
        /// <summary>
        /// 把股票行情解析成QuoteData
        /// </summary>
        protected QuoteData GetStockQuote(QuoteDataStock quote, int symbolType)
        {
            // The result is always created as a stock quote carrying the incoming symbol, so the
            // caller gets an object back even if a later step throws.
            QuoteData quoteData = new QuoteData(quote.Symbol, SymbolType.Stock);
            // Every step below shares this one try block: an exception anywhere stops filling, is
            // traced in the catch at the end, and the partly filled quoteData is still returned.
            try
            {
                quoteData.Ask = quote.Ask;
                quoteData.Ask1 = quote.Ask1;
                quoteData.Ask2 = quote.Ask2;
                quoteData.Ask3 = quote.Ask3;
                quoteData.Ask4 = quote.Ask4;
                quoteData.Ask5 = quote.Ask5;
                quoteData.Ask6 = quote.Ask6;
                quoteData.Ask7 = quote.Ask7;
                quoteData.Ask8 = quote.Ask8;
                quoteData.Ask9 = quote.Ask9;
                quoteData.AskSize = quote.AskSize;
                quoteData.AskVolume = quote.AskVolume;
                quoteData.AskVolume1 = quote.AskVolume1;
                quoteData.AskVolume2 = quote.AskVolume2;
                quoteData.AskVolume3 = quote.AskVolume3;
                quoteData.AskVolume4 = quote.AskVolume4;
                quoteData.AskVolume5 = quote.AskVolume5;
                quoteData.AskVolume6 = quote.AskVolume6;
                quoteData.AskVolume7 = quote.AskVolume7;
                quoteData.AskVolume8 = quote.AskVolume8;
                quoteData.AskVolume9 = quote.AskVolume9;
                quoteData.Bid = quote.Bid;
                quoteData.Bid1 = quote.Bid1;
                quoteData.Bid2 = quote.Bid2;
                quoteData.Bid3 = quote.Bid3;
                quoteData.Bid4 = quote.Bid4;
                quoteData.Bid5 = quote.Bid5;
                quoteData.Bid6 = quote.Bid6;
                quoteData.Bid7 = quote.Bid7;
                quoteData.Bid8 = quote.Bid8;
                quoteData.Bid9 = quote.Bid9;
                quoteData.BidSize = quote.BidSize;
                quoteData.BidVolume = quote.BidVolume;
                quoteData.BidVolume1 = quote.BidVolume1;
                quoteData.BidVolume2 = quote.BidVolume2;
                quoteData.BidVolume3 = quote.BidVolume3;
                quoteData.BidVolume4 = quote.BidVolume4;
                quoteData.BidVolume5 = quote.BidVolume5;
                quoteData.BidVolume6 = quote.BidVolume6;
                quoteData.BidVolume7 = quote.BidVolume7;
                quoteData.BidVolume8 = quote.BidVolume8;
                quoteData.BidVolume9 = quote.BidVolume9;

                // Buy and sell volumes and quantities are not plain properties of the quote; they
                // are read by index and narrowed from long to int.
                quoteData.SellVolume = (int)quote.GetValueFromIndex(116);
                quoteData.BuyVolume = (int)quote.GetValueFromIndex(117);

                quoteData.SellQuantity = (int)quote.GetValueFromIndex(107);
                quoteData.BuyQuantity = (int)quote.GetValueFromIndex(108);

                // The "CHANGE" preference picks what the change is measured against: "0" uses
                // yesterday's close, "1" uses the feed's own Change with the percent against
                // ReferencePrice, and "2" uses the opening price. Any other value, including an
                // empty one, falls back to "1".
                string strCompareRefPx = GetQuotePreferenceSetting(quote.Symbol, "CHANGE");
                if (strCompareRefPx != "0" && strCompareRefPx != "1" && strCompareRefPx != "2")
                {
                    strCompareRefPx = "1";
                }
                string strUnderlying = GetUnderlying(quote.Symbol);
                // The preference is applied only when the symbol is its own underlying. For any
                // other symbol the feed's Change is used and the mode is forced to "1", so the
                // percent below is taken against ReferencePrice.
                if (quote.Symbol == strUnderlying)
                {
                    if (strCompareRefPx == "0")
                    {
                        // Example for mode "0": TradingPrice 1050 and YClosedPrice 1000 give
                        // Change 50. If either price is long.MinValue, Change is not assigned here
                        // and keeps whatever QuoteData starts with.
                        if (quote.TradingPrice != long.MinValue && quote.YClosedPrice != long.MinValue)
                        {
                            quoteData.Change = quote.TradingPrice - quote.YClosedPrice;
                        }
                    }
                    else if (strCompareRefPx == "1")
                    {
                        quoteData.Change = quote.Change;
                    }
                    else if (strCompareRefPx == "2")
                    {
                        // Mode "2" works the same way as mode "0", but against OpeningPrice. A
                        // missing trading or opening price leaves Change unassigned.
                        if (quote.TradingPrice != long.MinValue && quote.OpeningPrice != long.MinValue)
                        {
                            quoteData.Change = quote.TradingPrice - quote.OpeningPrice;
                        }

                    }
                }
                else
                {
                    quoteData.Change = quote.Change;
                    strCompareRefPx = "1";
                }

                quoteData.CloseTime = quote.CloseTime;
                quoteData.Exchange = quote.Exchange;
                quoteData.ExchangeName = quote.ExchangeName;
                quoteData.FlagOfBuySell = quote.FlagOfBuySell;
                if (_gobalSetting.ReplayDataType == "2")
                {
                    //回放后复权
                    quoteData.OpeningPrice = quote.GetValueFromIndex(253);
                    // Only the four OHLC values are replaced in replay mode; the display strings
                    // built further down still read the quote's own price properties.
                    quoteData.HighPrice = quote.GetValueFromIndex(254);
                    quoteData.LowPrice = quote.GetValueFromIndex(255);
                    quoteData.ClosingPrice = quote.GetValueFromIndex(256);
                }
                else
                {
                    quoteData.OpeningPrice = quote.OpeningPrice;
                    quoteData.HighPrice = quote.HighPrice;
                    quoteData.LowPrice = quote.LowPrice;
                    quoteData.ClosingPrice = quote.ClosingPrice;
                }
                quoteData.LowerLimitPrice = quote.LowerLimitPrice;
                quoteData.OpenTime = quote.OpenTime;
                quoteData.PreciseTime = quote.PreciseTime;
                quoteData.ReferencePrice = quote.ReferencePrice;
                quoteData.Security = quote.Security;
                quoteData.SecurityName = quote.SecurityName;
                quoteData.SecurityType = quote.SecurityType;
                quoteData.Symbol = quote.Symbol;
                quoteData.TotalAskCount = quote.TotalAskCount;
                quoteData.TotalAskVolume = quote.TotalAskVolume;
                quoteData.TotalBidCount = quote.TotalBidCount;
                quoteData.TotalBidVolume = quote.TotalBidVolume;

                // The trading date is read from index 101 and falls back to index 99. If both are
                // missing the date becomes 0. A value outside the int range makes Convert.ToInt32
                // throw, which ends the method through the outer catch.
                long val = quote.GetValueFromIndex(101);
                if (val == long.MinValue)
                {
                    val = quote.GetValueFromIndex(99);
                }
                quoteData.TradingDate = val == long.MinValue ? 0 : Convert.ToInt32(val);
                quoteData.TradeQuantity = quote.TradeQuantity;


                quoteData.TradeVolume = quote.TradeVolume;
                quoteData.TradingPrice = quote.TradingPrice;
                quoteData.UpperLimitPrice = quote.UpperLimitPrice;
                quoteData.YClosedPrice = quote.YClosedPrice;
                quoteData.YTradeVolume = quote.YTradeVolume;
                // Missing volumes become empty strings rather than the text of long.MinValue.
                quoteData.TradeVolumeString = quote.TradeVolume == long.MinValue ? "" : quote.TradeVolume.ToString();
                quoteData.YTradeVolumeString = quote.YTradeVolume == long.MinValue ? "" : quote.YTradeVolume.ToString();
                // Every price display string is formatted per symbol through
                // TCoreConvertToDisplay, so the decimal or fractional layout follows the
                // instrument.
                quoteData.AskString = TCoreConvertToDisplay(quote.Symbol, quote.Ask);
                quoteData.Ask1String = TCoreConvertToDisplay(quote.Symbol, quote.Ask1);
                quoteData.Ask2String = TCoreConvertToDisplay(quote.Symbol, quote.Ask2);
                quoteData.Ask3String = TCoreConvertToDisplay(quote.Symbol, quote.Ask3);
                quoteData.Ask4String = TCoreConvertToDisplay(quote.Symbol, quote.Ask4);
                quoteData.Ask5String = TCoreConvertToDisplay(quote.Symbol, quote.Ask5);
                quoteData.Ask6String = TCoreConvertToDisplay(quote.Symbol, quote.Ask6);
                quoteData.Ask7String = TCoreConvertToDisplay(quote.Symbol, quote.Ask7);
                quoteData.Ask8String = TCoreConvertToDisplay(quote.Symbol, quote.Ask8);
                quoteData.Ask9String = TCoreConvertToDisplay(quote.Symbol, quote.Ask9);
                quoteData.BidString = TCoreConvertToDisplay(quote.Symbol, quote.Bid);
                quoteData.Bid1String = TCoreConvertToDisplay(quote.Symbol, quote.Bid1);
                quoteData.Bid2String = TCoreConvertToDisplay(quote.Symbol, quote.Bid2);
                quoteData.Bid3String = TCoreConvertToDisplay(quote.Symbol, quote.Bid3);
                quoteData.Bid4String = TCoreConvertToDisplay(quote.Symbol, quote.Bid4);
                quoteData.Bid5String = TCoreConvertToDisplay(quote.Symbol, quote.Bid5);
                quoteData.Bid6String = TCoreConvertToDisplay(quote.Symbol, quote.Bid6);
                quoteData.Bid7String = TCoreConvertToDisplay(quote.Symbol, quote.Bid7);
                quoteData.Bid8String = TCoreConvertToDisplay(quote.Symbol, quote.Bid8);
                quoteData.Bid9String = TCoreConvertToDisplay(quote.Symbol, quote.Bid9);
                quoteData.ChangeString = TCoreConvertToDisplay(quote.Symbol, quoteData.Change);
                quoteData.ClosingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.ClosingPrice);
                quoteData.HighPriceString = TCoreConvertToDisplay(quote.Symbol, quote.HighPrice);
                quoteData.LowerLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                quoteData.LowPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowPrice);
                quoteData.OpeningPriceString = TCoreConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                quoteData.ReferencePriceString = TCoreConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                quoteData.TradingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);
                quoteData.UpperLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                quoteData.YClosedPriceString = TCoreConvertToDisplay(quote.Symbol, quote.YClosedPrice);

                // The mid price is read by index and formatted the same way as the other prices.
                quoteData.MidPrice = quote.GetValueFromIndex(1001);
                quoteData.MidPriceString = TCoreConvertToDisplay(quote.Symbol, quoteData.MidPrice);

                quoteData.Amount = quote.GetValueFromIndex(7);
                // Amount is formatted through ConvertAmountString only when present; a missing
                // amount gives an empty string.
                quoteData.AmountString = quoteData.Amount == long.MinValue ? "" : ConvertAmountString(quoteData.Amount);

                //涨跌金额
                string strChange = "";
                // A missing change leaves strChange empty. Zero is shown as the plain formatted
                // value with no arrow. A negative change shows "▼" with its absolute value and a
                // positive change shows "▲". The Replace call drops a "0 " that directly follows
                // the arrow. Example: Change -25 becomes "▼" followed by the display text of 25.
                if (quoteData.Change != long.MinValue)
                {
                    if (quoteData.Change == 0)
                    {
                        strChange = Util.ConvertToDisplay(quote.Symbol, Math.Abs(quoteData.Change));
                    }
                    else
                    {
                        strChange = quoteData.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(quote.Symbol, Math.Abs(quoteData.Change))).Replace("▼0 ", "▼") : quoteData.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(quote.Symbol, quoteData.Change)).Replace("▲0 ", "▲") : "";
                    }
                }

                //涨跌幅
                string strChangePercent = "0.00%";
                // The percent uses the same reference as the mode chosen above. Example for mode
                // "1": Change 50 and ReferencePrice 1000 give 50 / 1000 * 100 = 5, shown as
                // "5.00%". A zero reference gives "-", and a missing change or reference leaves
                // the default "0.00%".
                switch (strCompareRefPx)
                {
                    case "0":
                        if (quoteData.Change != long.MinValue && quote.YClosedPrice != long.MinValue)
                        {
                            if (quote.YClosedPrice == 0)
                            {
                                strChangePercent = "-";
                            }
                            else
                            {
                                strChangePercent = string.Format("{0:0.00}%", (double)quoteData.Change / (double)quote.YClosedPrice * 100);
                            }
                        }
                        break;
                    case "1":
                        if (quoteData.Change != long.MinValue && quote.ReferencePrice != long.MinValue)
                        {
                            if (quote.ReferencePrice == 0)
                            {
                                strChangePercent = "-";
                            }
                            else
                            {
                                strChangePercent = string.Format("{0:0.00}%", (double)quoteData.Change / (double)quote.ReferencePrice * 100);
                            }
                        }
                        break;
                    case "2":
                        if (quoteData.Change != long.MinValue && quote.OpeningPrice != long.MinValue)
                        {
                            if (quote.OpeningPrice == 0)
                            {
                                strChangePercent = "-";
                            }
                            else
                            {
                                strChangePercent = string.Format("{0:0.00}%", (double)quoteData.Change / (double)quote.OpeningPrice * 100);
                            }
                        }
                        break;
                    default:
                        break;
                }

                //平价时不显示涨跌幅
                if (quoteData.Change == 0 && quote.TradeVolume <= 0)
                {
                    // TradeVolume <= 0 also matches long.MinValue, so a quote with no volume and
                    // zero change shows neither the amount nor the percent.
                    strChange = "";
                    strChangePercent = "";
                }

                // These assignments replace the ChangeString set earlier from
                // TCoreConvertToDisplay with the arrowed form.
                quoteData.ChangeString = strChange;
                quoteData.ChangePercentString = strChangePercent;


                quoteData.FilledTime = quote.FilledTime;
                quoteData.TradeDate = quote.TradeDate;
                string strTradeDate = quoteData.TradeDate.ToString();
                string strFilledTime = quoteData.FilledTime.ToString();
                // TradeDate is expected as an eight-digit yyyyMMdd number and FilledTime as
                // HHMMSS. When both are zero, both display strings stay empty.
                if (quoteData.TradeDate == 0 && quoteData.FilledTime == 0)
                {
                    strTradeDate = "";
                    strFilledTime = "";
                }
                else
                {
                    try
                    {
                        if (strTradeDate.Length >= 8)
                        {
                            // A date with fewer than eight digits is not split into yyyy/MM/dd and
                            // is passed to DateTime.Parse as it stands.
                            strTradeDate = strTradeDate.Substring(0, 4) + "/" + strTradeDate.Substring(4, 2) + "/" + strTradeDate.Substring(6, 2);
                        }

                        // FilledTime 93015 gives hours 93015 / 10000 % 100 = 9, minutes 93015 /
                        // 100 % 100 = 30 and seconds 15, producing "09:30:15".
                        strFilledTime = string.Format("{0:00}:{1:00}:{2:00}", quoteData.FilledTime / 10000 % 100, quoteData.FilledTime / 100 % 100, quoteData.FilledTime % 100);

                        // The parsed value is marked as UTC and then converted to the machine's
                        // local time zone. The date text follows the current culture's short date
                        // format, and the time comes from TimeOfDay.
                        DateTime time = DateTime.SpecifyKind(DateTime.Parse(strTradeDate + " " + strFilledTime), DateTimeKind.Utc);
                        DateTime localTime = time.ToLocalTime();
                        strTradeDate = localTime.ToShortDateString();
                        strFilledTime = localTime.TimeOfDay.ToString();
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure only the time is cleared; strTradeDate keeps the text
                        // it last held, such as the slash-separated form. The error is written to
                        // _logManager.
                        strFilledTime = "";
                        _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                quoteData.TradeDateString = strTradeDate;
                quoteData.FilledTimeString = strFilledTime;

                // Volume is read from the same index as Amount above.
                quoteData.Volume = quote.GetValueFromIndex(7);

                //模拟撮合成交价
                quoteData.SimPrice = quote.GetValueFromIndex(122);
                // The simulated price gets a per-symbol display string, while the simulated
                // unfilled volume below stays numeric only.
                quoteData.SimPriceString = TCoreConvertToDisplay(quote.Symbol, quoteData.SimPrice);

                //模拟撮合未成交量
                quoteData.SimVolume = quote.GetValueFromIndex(123);

                //模拟涨跌金额
                quoteData.SimChange = quote.GetValueFromIndex(124);

                // strChange is reused for the simulated change with the same arrow rules as the
                // real change. Here the symbol comes from quoteData.Symbol, which was set from
                // quote.Symbol earlier.
                strChange = "";
                if (quoteData.SimChange != long.MinValue)
                {
                    if (quoteData.SimChange == 0)
                    {
                        strChange = Util.ConvertToDisplay(quoteData.Symbol, Math.Abs(quoteData.SimChange));
                    }
                    else
                    {
                        strChange = quoteData.SimChange < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(quoteData.Symbol, Math.Abs(quoteData.SimChange))).Replace("▼0 ", "▼") : quoteData.SimChange > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(quoteData.Symbol, quoteData.SimChange)).Replace("▲0 ", "▲") : "";
                    }
                }

                //模拟涨跌幅
                strChangePercent = "0.00%";
                // The simulated percent is always taken against ReferencePrice, whatever the
                // CHANGE preference says. The flat-price blanking applied to the real change is
                // not applied here.
                if (quoteData.SimChange != long.MinValue && quoteData.ReferencePrice != long.MinValue)
                {
                    if (quoteData.ReferencePrice == 0)
                    {
                        strChangePercent = "-";
                    }
                    else
                    {
                        strChangePercent = string.Format("{0:0.00}%", (double)quoteData.SimChange / (double)quoteData.ReferencePrice * 100);
                    }
                }

                quoteData.SimChangeString = strChange;
                quoteData.SimChangePercentString = strChangePercent;


                //Level2
                quoteData.Level2Ask = quote.GetValueFromIndex(290);
                // Level2 asks are read from indexes 290–299 and bids from 280–289. They are stored
                // raw, with no display strings.
                quoteData.Level2Ask1 = quote.GetValueFromIndex(291);
                quoteData.Level2Ask2 = quote.GetValueFromIndex(292);
                quoteData.Level2Ask3 = quote.GetValueFromIndex(293);
                quoteData.Level2Ask4 = quote.GetValueFromIndex(294);
                quoteData.Level2Ask5 = quote.GetValueFromIndex(295);
                quoteData.Level2Ask6 = quote.GetValueFromIndex(296);
                quoteData.Level2Ask7 = quote.GetValueFromIndex(297);
                quoteData.Level2Ask8 = quote.GetValueFromIndex(298);
                quoteData.Level2Ask9 = quote.GetValueFromIndex(299);

                quoteData.Level2Bid = quote.GetValueFromIndex(280);
                quoteData.Level2Bid1 = quote.GetValueFromIndex(281);
                quoteData.Level2Bid2 = quote.GetValueFromIndex(282);
                quoteData.Level2Bid3 = quote.GetValueFromIndex(283);
                quoteData.Level2Bid4 = quote.GetValueFromIndex(284);
                quoteData.Level2Bid5 = quote.GetValueFromIndex(285);
                quoteData.Level2Bid6 = quote.GetValueFromIndex(286);
                quoteData.Level2Bid7 = quote.GetValueFromIndex(287);
                quoteData.Level2Bid8 = quote.GetValueFromIndex(288);
                quoteData.Level2Bid9 = quote.GetValueFromIndex(289);

                //计算涨停跌停价格
                long val1 = quote.GetValueFromIndex(145);
                // Limits are recomputed only when the value at index 145 is present and differs
                // from the BreakRefPrice already on this freshly created quoteData.
                if (quoteData.BreakRefPrice != val1 && val1 != long.MinValue)
                {
                    quoteData.BreakRefPrice = val1;
                    quoteData.BreakRefPriceString = TCoreConvertToDisplay(quote.Symbol, quoteData.BreakRefPrice);

                    // CalcBreakLimitPrice is read as upper at position 0 and lower at position 1.
                    // A list shorter than two entries throws and is handled by the outer catch.
                    // These two strings use the all-digit formatter, which takes no symbol.
                    List<long> lstPrice = CalcBreakLimitPrice(quoteData.Symbol, quoteData.BreakRefPrice);
                    quoteData.BreakUpperLimitPrice = lstPrice[0];
                    quoteData.BreakLowerLimitPrice = lstPrice[1];
                    quoteData.BreakUpperLimitPriceString = TCoreConvertToDisplayAllDigit(quoteData.BreakUpperLimitPrice);
                    quoteData.BreakLowerLimitPriceString = TCoreConvertToDisplayAllDigit(quoteData.BreakLowerLimitPrice);
                }

                //后复权因子
                quoteData.BackAdjustFactor = quote.GetValueFromIndex(250);
                // The back-adjust factor is formatted with the symbol's price formatter.
                quoteData.BackAdjustFactorString = TCoreConvertToDisplay(quote.Symbol, quoteData.BackAdjustFactor);

                //交易状态
                quoteData.TradeStatus = quote.GetValueFromIndex(121);
                // A missing status shows "-". Zero or negative maps to the "TradeStatus.0"
                // resource, given "连续交易" as its second argument. A positive status N looks up
                // "TradeStatus.N", with the number's text as the second argument.
                if (quoteData.TradeStatus == long.MinValue)
                {
                    quoteData.TradeStatusString = "-";
                }
                else if (quoteData.TradeStatus <= 0)
                {
                    quoteData.TradeStatusString = Func.GetResource("TradeStatus.0", "连续交易").ToString();
                }
                else
                {
                    quoteData.TradeStatusString = Func.GetResource("TradeStatus." + quoteData.TradeStatus.ToString(), quoteData.TradeStatus.ToString()).ToString();
                }
            }
            catch (Exception ex)
            {
                // This catch writes to Trace rather than _logManager, so failures in the main
                // conversion do not reach the log manager.
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return quoteData;
        }

        #endregion

        /// <summary>
        /// Looks up a symbol's "Underlying.O" instrument info once and caches it in
        /// dict_underlyingO. An empty result is cached too, so a symbol with no underlying is not
        /// queried again.
        /// </summary>
        private string GetUnderlyingO(string symbol)
        {
            string strUnderlying = "";
            if (!dict_underlyingO.TryGetValue(symbol, out strUnderlying))
            {
                strUnderlying = Util.GetSingleInstrumentInfo("Underlying.O", symbol);
                dict_underlyingO[symbol] = strUnderlying;
            }
            return strUnderlying;
        }
    }
}
