/*
 * Turns one snapshot quote, given as a JSON object with short keys, into a QuoteData instance for
 * the quote and symbol-info services this partial class implements. Every field is first read into
 * a local through typed helpers. The symbol is then classified by its prefix, prices are scaled to
 * fixed-point longs and ten depth levels per side are filled. Display strings come from
 * PriraDorConvertToDisplay and ConvertAmountString, and the trade date and fill time are read as
 * UTC and shown in local time. Any exception during the mapping makes the method return null, so
 * callers must check for null before using the result.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Builds a QuoteData from one snapshot JSON object, or returns null when any step throws.
        /// The prices it stores are the source decimals times 10^10, and the matching display
        /// strings are derived from those scaled values.
        /// </summary>
        private QuoteData ParseSnapshotQuoteData(JObject jobj3)
        {
            // Everything sits inside this try, so a missing "s" key, a bad symbol format or a
            // price too large for the long scale ends in the empty catch below and a null result.
            try
            {
                // The raw "s" value is passed through the quote API lookup, and the rest of the
                // method works only with the returned symbol string. If "s" is absent, jobj3["s"]
                // is null and ToString throws, which leads to the null result.
                string symbol = _quoteApi.SymbolLookup(-3, jobj3["s"].ToString());
                // String, long and decimal fields are read with the helper that matches their
                // type. Later steps treat long.MinValue as the marker for a field with no value.
                var SymbolName = GetStringFromJObject(jobj3, "sn");
                var NodeId = GetStringFromJObject(jobj3, "ts");
                var Underlying = GetStringFromJObject(jobj3, "u");
                var OptionType = GetStringFromJObject(jobj3, "cr");
                var TradeDate = GetLongFromJObject(jobj3, "d");
                var FilledTime = GetLongFromJObject(jobj3, "t");
                var TradingPrice = GetDecimalFromJObject(jobj3, "p");
                var TradeQuantity = GetLongFromJObject(jobj3, "q");
                var TradeVolume = GetLongFromJObject(jobj3, "v");
                var Amount = GetLongFromJObject(jobj3, "a");
                var ReferencePrice = GetDecimalFromJObject(jobj3, "r");
                var TradeStatusString = GetDecimalFromJObject(jobj3, "st");
                var OpeningPrice = GetDecimalFromJObject(jobj3, "o");
                var HighPrice = GetDecimalFromJObject(jobj3, "h");
                var LowPrice = GetDecimalFromJObject(jobj3, "l");
                var ClosingPrice = GetDecimalFromJObject(jobj3, "c");
                var UpperLimitPrice = GetDecimalFromJObject(jobj3, "hl");
                var LowerLimitPrice = GetDecimalFromJObject(jobj3, "ll");
                var YClosedPrice = GetDecimalFromJObject(jobj3, "pc");
                var YTradeVolume = GetLongFromJObject(jobj3, "pv");
                var YTradeAmount = GetLongFromJObject(jobj3, "pa");
                var YOpenInterest = GetLongFromJObject(jobj3, "z");
                // Depth arrives as ten numbered levels per side: bp/bv/bc for bids and sp/sv/sc
                // for asks, with level 1 as the first entry.
                var Bid1 = GetDecimalFromJObject(jobj3, "bp1");
                var Bid2 = GetDecimalFromJObject(jobj3, "bp2");
                var Bid3 = GetDecimalFromJObject(jobj3, "bp3");
                var Bid4 = GetDecimalFromJObject(jobj3, "bp4");
                var Bid5 = GetDecimalFromJObject(jobj3, "bp5");
                var Bid6 = GetDecimalFromJObject(jobj3, "bp6");
                var Bid7 = GetDecimalFromJObject(jobj3, "bp7");
                var Bid8 = GetDecimalFromJObject(jobj3, "bp8");
                var Bid9 = GetDecimalFromJObject(jobj3, "bp9");
                var Bid10 = GetDecimalFromJObject(jobj3, "bp10");
                var BidVolume1 = GetLongFromJObject(jobj3, "bv1");
                var BidVolume2 = GetLongFromJObject(jobj3, "bv2");
                var BidVolume3 = GetLongFromJObject(jobj3, "bv3");
                var BidVolume4 = GetLongFromJObject(jobj3, "bv4");
                var BidVolume5 = GetLongFromJObject(jobj3, "bv5");
                var BidVolume6 = GetLongFromJObject(jobj3, "bv6");
                var BidVolume7 = GetLongFromJObject(jobj3, "bv7");
                var BidVolume8 = GetLongFromJObject(jobj3, "bv8");
                var BidVolume9 = GetLongFromJObject(jobj3, "bv9");
                var BidVolume10 = GetLongFromJObject(jobj3, "bv10");
                var BidCount1 = GetLongFromJObject(jobj3, "bc1");
                var BidCount2 = GetLongFromJObject(jobj3, "bc2");
                var BidCount3 = GetLongFromJObject(jobj3, "bc3");
                var BidCount4 = GetLongFromJObject(jobj3, "bc4");
                var BidCount5 = GetLongFromJObject(jobj3, "bc5");
                var BidCount6 = GetLongFromJObject(jobj3, "bc6");
                var BidCount7 = GetLongFromJObject(jobj3, "bc7");
                var BidCount8 = GetLongFromJObject(jobj3, "bc8");
                var BidCount9 = GetLongFromJObject(jobj3, "bc9");
                var BidCount10 = GetLongFromJObject(jobj3, "bc10");
                var Ask1 = GetDecimalFromJObject(jobj3, "sp1");
                var Ask2 = GetDecimalFromJObject(jobj3, "sp2");
                var Ask3 = GetDecimalFromJObject(jobj3, "sp3");
                var Ask4 = GetDecimalFromJObject(jobj3, "sp4");
                var Ask5 = GetDecimalFromJObject(jobj3, "sp5");
                var Ask6 = GetDecimalFromJObject(jobj3, "sp6");
                var Ask7 = GetDecimalFromJObject(jobj3, "sp7");
                var Ask8 = GetDecimalFromJObject(jobj3, "sp8");
                var Ask9 = GetDecimalFromJObject(jobj3, "sp9");
                var Ask10 = GetDecimalFromJObject(jobj3, "sp10");
                var AskVolume1 = GetLongFromJObject(jobj3, "sv1");
                var AskVolume2 = GetLongFromJObject(jobj3, "sv2");
                var AskVolume3 = GetLongFromJObject(jobj3, "sv3");
                var AskVolume4 = GetLongFromJObject(jobj3, "sv4");
                var AskVolume5 = GetLongFromJObject(jobj3, "sv5");
                var AskVolume6 = GetLongFromJObject(jobj3, "sv6");
                var AskVolume7 = GetLongFromJObject(jobj3, "sv7");
                var AskVolume8 = GetLongFromJObject(jobj3, "sv8");
                var AskVolume9 = GetLongFromJObject(jobj3, "sv9");
                var AskVolume10 = GetLongFromJObject(jobj3, "sv10");
                var AskCount1 = GetLongFromJObject(jobj3, "sc1");
                var AskCount2 = GetLongFromJObject(jobj3, "sc2");
                var AskCount3 = GetLongFromJObject(jobj3, "sc3");
                var AskCount4 = GetLongFromJObject(jobj3, "sc4");
                var AskCount5 = GetLongFromJObject(jobj3, "sc5");
                var AskCount6 = GetLongFromJObject(jobj3, "sc6");
                var AskCount7 = GetLongFromJObject(jobj3, "sc7");
                var AskCount8 = GetLongFromJObject(jobj3, "sc8");
                var AskCount9 = GetLongFromJObject(jobj3, "sc9");
                var AskCount10 = GetLongFromJObject(jobj3, "sc10");
                var SymbolStatus = GetLongFromJObject(jobj3, "tmc");
                // These order-book totals are later copied with a plain int cast and no
                // long.MinValue check, unlike the per-level volumes.
                var TotalBidCount = GetLongFromJObject(jobj3, "tbc");
                var TotalBidVolume = GetLongFromJObject(jobj3, "tbv");
                var TotalAskCount = GetLongFromJObject(jobj3, "tsc");
                var TotalAskVolume = GetLongFromJObject(jobj3, "tsv");
                var SettlementPrice = GetDecimalFromJObject(jobj3, "ep");
                var Month = GetLongFromJObject(jobj3, "m");
                var OpenInterest = GetLongFromJObject(jobj3, "oi");
                var YOpenInterest2 = GetLongFromJObject(jobj3, "yoi");
                var Denominator = GetLongFromJObject(jobj3, "den");
                var MaturityDate = GetLongFromJObject(jobj3, "mt");
                var MaturityTime = GetLongFromJObject(jobj3, "md");
                var ObservationTime = GetLongFromJObject(jobj3, "od");
                var TradingDate = GetLongFromJObject(jobj3, "td");
                var BaseDate = GetLongFromJObject(jobj3, "bd");
                var EndDate = GetLongFromJObject(jobj3, "ed");
                var TimeStringInSec = GetDecimalFromJObject(jobj3, "tsi");
                var BidAskSpread = GetDecimalFromJObject(jobj3, "w");
                var TimeSequence = GetLongFromJObject(jobj3, "tu");
                var SimPrice = GetDecimalFromJObject(jobj3, "simp");
                var SimVolume = GetLongFromJObject(jobj3, "simv");
                var CSensitivity = GetDecimalFromJObject(jobj3, "cs");
                var TradeStatus = GetLongFromJObject(jobj3, "sta");
                var FlagOfBuySell = GetLongFromJObject(jobj3, "bsf");
                var BidMarker = GetLongFromJObject(jobj3, "bm");
                var SimMarker = GetLongFromJObject(jobj3, "sm");
                var TotalBidMatchCount = GetLongFromJObject(jobj3, "tbmc");
                var TotalAskMatchCount = GetLongFromJObject(jobj3, "tsmc");
                var KUpdateDate = GetLongFromJObject(jobj3, "kud");
                var KUpdateTime = GetLongFromJObject(jobj3, "kuc");
                var KUpdateValue = GetLongFromJObject(jobj3, "kuv");
                var KDownCount = GetLongFromJObject(jobj3, "kdc");
                var KDownValue = GetLongFromJObject(jobj3, "kdv");
                var MidPrice = GetDecimalFromJObject(jobj3, "mp");
                var Deposit = GetDecimalFromJObject(jobj3, "dep");
                var UpdateCount = GetLongFromJObject(jobj3, "uct");
                var UpdateValue = GetLongFromJObject(jobj3, "ucv");
                var NewPostingTime = GetStringFromJObject(jobj3, "cp");
                var TotalMatchPrice = GetDecimalFromJObject(jobj3, "tmp");
                var Reserved = GetStringFromJObject(jobj3, "us");
                var ReservedCSV = GetStringFromJObject(jobj3, "uf");
                var ReservedInSplitFormat = GetStringFromJObject(jobj3, "usf");
                var Reserved_FP = GetDecimalFromJObject(jobj3, "us_p");
                var ReservedCSV_FP = GetDecimalFromJObject(jobj3, "uf_p");
                var ReservedInSplitFormat_FP = GetDecimalFromJObject(jobj3, "usf_p");
                var Reserved_FP_BP1 = GetDecimalFromJObject(jobj3, "us_bp1");
                var ReservedCSV_FP_BP1 = GetDecimalFromJObject(jobj3, "uf_bp1");
                var Reserved_FP_SP1 = GetDecimalFromJObject(jobj3, "us_sp1");
                var ReservedCSV_FP_SP1 = GetDecimalFromJObject(jobj3, "uf_sp1");

                // The symbol type stays Undefined unless the symbol begins with one of the three
                // prefixes below. The prefixes cannot overlap, so the order of the tests does not
                // change the result.
                SymbolType symbolType = SymbolType.Undefined;
                if (symbol.StartsWith("TC.S"))
                {
                    symbolType = SymbolType.Stock;
                }
                else if (symbol.StartsWith("TC.F"))
                {
                    symbolType = SymbolType.Future;
                }
                else if (symbol.StartsWith("TC.O"))
                {
                    symbolType = SymbolType.Option;
                }

                // Symbol is assigned again after the constructor so the property holds the
                // looked-up string whatever the constructor stores.
                var quoteData = new QuoteData(symbol, symbolType);
                quoteData.Symbol = symbol;
                // JSON level n goes to the QuoteData slot numbered n-1: "sp1" becomes Ask and
                // "sp10" becomes Ask9. A price of 123.45 is stored as 1234500000000. A sentinel
                // passes through unchanged, and a price above about 922,337,203 overflows the long
                // cast and throws.
                quoteData.Ask = Ask1 == long.MinValue ? long.MinValue : (long)(Ask1 * 10000000000);
                quoteData.Ask1 = Ask2 == long.MinValue ? long.MinValue : (long)(Ask2 * 10000000000);
                quoteData.Ask2 = Ask3 == long.MinValue ? long.MinValue : (long)(Ask3 * 10000000000);
                quoteData.Ask3 = Ask4 == long.MinValue ? long.MinValue : (long)(Ask4 * 10000000000);
                quoteData.Ask4 = Ask5 == long.MinValue ? long.MinValue : (long)(Ask5 * 10000000000);
                quoteData.Ask5 = Ask6 == long.MinValue ? long.MinValue : (long)(Ask6 * 10000000000);
                quoteData.Ask6 = Ask7 == long.MinValue ? long.MinValue : (long)(Ask7 * 10000000000);
                quoteData.Ask7 = Ask8 == long.MinValue ? long.MinValue : (long)(Ask8 * 10000000000);
                quoteData.Ask8 = Ask9 == long.MinValue ? long.MinValue : (long)(Ask9 * 10000000000);
                quoteData.Ask9 = Ask10 == long.MinValue ? long.MinValue : (long)(Ask10 * 10000000000);
                // Volumes use the same one-step index shift as prices, but a missing volume
                // becomes 0 rather than the sentinel, so empty levels read as zero quantity.
                quoteData.AskVolume = AskVolume1 == long.MinValue ? 0 : (int)AskVolume1;
                quoteData.AskVolume1 = AskVolume2 == long.MinValue ? 0 : (int)AskVolume2;
                quoteData.AskVolume2 = AskVolume3 == long.MinValue ? 0 : (int)AskVolume3;
                quoteData.AskVolume3 = AskVolume4 == long.MinValue ? 0 : (int)AskVolume4;
                quoteData.AskVolume4 = AskVolume5 == long.MinValue ? 0 : (int)AskVolume5;
                quoteData.AskVolume5 = AskVolume6 == long.MinValue ? 0 : (int)AskVolume6;
                quoteData.AskVolume6 = AskVolume7 == long.MinValue ? 0 : (int)AskVolume7;
                quoteData.AskVolume7 = AskVolume8 == long.MinValue ? 0 : (int)AskVolume8;
                quoteData.AskVolume8 = AskVolume9 == long.MinValue ? 0 : (int)AskVolume9;
                quoteData.AskVolume9 = AskVolume10 == long.MinValue ? 0 : (int)AskVolume10;
                // Bids follow the same mapping as asks: "bp1" goes to Bid and "bp10" to Bid9, each
                // scaled by 10^10, with a missing price kept as long.MinValue.
                quoteData.Bid = Bid1 == long.MinValue ? long.MinValue : (long)(Bid1 * 10000000000);
                quoteData.Bid1 = Bid2 == long.MinValue ? long.MinValue : (long)(Bid2 * 10000000000);
                quoteData.Bid2 = Bid3 == long.MinValue ? long.MinValue : (long)(Bid3 * 10000000000);
                quoteData.Bid3 = Bid4 == long.MinValue ? long.MinValue : (long)(Bid4 * 10000000000);
                quoteData.Bid4 = Bid5 == long.MinValue ? long.MinValue : (long)(Bid5 * 10000000000);
                quoteData.Bid5 = Bid6 == long.MinValue ? long.MinValue : (long)(Bid6 * 10000000000);
                quoteData.Bid6 = Bid7 == long.MinValue ? long.MinValue : (long)(Bid7 * 10000000000);
                quoteData.Bid7 = Bid8 == long.MinValue ? long.MinValue : (long)(Bid8 * 10000000000);
                quoteData.Bid8 = Bid9 == long.MinValue ? long.MinValue : (long)(Bid9 * 10000000000);
                quoteData.Bid9 = Bid10 == long.MinValue ? long.MinValue : (long)(Bid10 * 10000000000);
                quoteData.BidVolume = BidVolume1 == long.MinValue ? 0 : (int)BidVolume1;
                quoteData.BidVolume1 = BidVolume2 == long.MinValue ? 0 : (int)BidVolume2;
                quoteData.BidVolume2 = BidVolume3 == long.MinValue ? 0 : (int)BidVolume3;
                quoteData.BidVolume3 = BidVolume4 == long.MinValue ? 0 : (int)BidVolume4;
                quoteData.BidVolume4 = BidVolume5 == long.MinValue ? 0 : (int)BidVolume5;
                quoteData.BidVolume5 = BidVolume6 == long.MinValue ? 0 : (int)BidVolume6;
                quoteData.BidVolume6 = BidVolume7 == long.MinValue ? 0 : (int)BidVolume7;
                quoteData.BidVolume7 = BidVolume8 == long.MinValue ? 0 : (int)BidVolume8;
                quoteData.BidVolume8 = BidVolume9 == long.MinValue ? 0 : (int)BidVolume9;
                quoteData.BidVolume9 = BidVolume10 == long.MinValue ? 0 : (int)BidVolume10;
                // This uses the same 10^10 scaling and sentinel pass-through as the depth prices.
                quoteData.ClosingPrice = ClosingPrice == long.MinValue ? long.MinValue : (long)(ClosingPrice * 10000000000);
                // Exchange is the third dot-separated segment of the symbol. A symbol with fewer
                // than three segments throws IndexOutOfRangeException, and the method returns
                // null.
                quoteData.Exchange = symbol.Split('.')[2];
                // The cast binds before the division, so FilledTime is narrowed to int and then
                // divided by 1000. For example, 93015000 becomes 93015, which the formatting below
                // reads as 09:30:15.
                quoteData.FilledTime = (int)FilledTime / 1000;
                quoteData.FlagOfBuySell = (int)FlagOfBuySell;
                quoteData.HighPrice = HighPrice == long.MinValue ? long.MinValue : (long)(HighPrice * 10000000000);
                quoteData.LowerLimitPrice = LowerLimitPrice == long.MinValue ? long.MinValue : (long)(LowerLimitPrice * 10000000000);
                quoteData.LowPrice = LowPrice == long.MinValue ? long.MinValue : (long)(LowPrice * 10000000000);
                quoteData.OpeningPrice = OpeningPrice == long.MinValue ? long.MinValue : (long)(OpeningPrice * 10000000000);
                quoteData.ReferencePrice = ReferencePrice == long.MinValue ? long.MinValue : (long)(ReferencePrice * 10000000000);
                // Missing totals are not mapped to 0 here. They reach QuoteData as whatever the
                // int cast of long.MinValue yields.
                quoteData.TotalAskCount = (int)TotalAskCount;
                quoteData.TotalAskVolume = (int)TotalAskVolume;
                quoteData.TotalBidCount = (int)TotalBidCount;
                quoteData.TotalBidVolume = (int)TotalBidVolume;
                quoteData.TradeDate = (int)TradeDate;
                quoteData.TradingDate = (int)TradingDate;
                quoteData.TradeQuantity = (int)TradeQuantity;
                quoteData.TradeVolume = TradeVolume;
                quoteData.TradingPrice = TradingPrice == long.MinValue ? long.MinValue : (long)(TradingPrice * 10000000000);
                quoteData.UpperLimitPrice = UpperLimitPrice == long.MinValue ? long.MinValue : (long)(UpperLimitPrice * 10000000000);
                quoteData.YClosedPrice = YClosedPrice == long.MinValue ? long.MinValue : (long)(YClosedPrice * 10000000000);
                quoteData.YTradeVolume = YTradeVolume;
                // A missing volume produces an empty string rather than the digits of
                // long.MinValue.
                quoteData.TradeVolumeString = quoteData.TradeVolume == long.MinValue ? "" : quoteData.TradeVolume.ToString();
                quoteData.YTradeVolumeString = quoteData.YTradeVolume == long.MinValue ? "" : quoteData.YTradeVolume.ToString();

                // BeginDate is taken from the "bd" field.
                quoteData.BeginDate = (int)BaseDate;
                // Deposit is scaled by 10^6 rather than 10^10, so 12.5 is stored as 12500000. Any
                // reader of Deposit must use that scale.
                quoteData.Deposit = Deposit == long.MinValue ? long.MinValue : (long)(Deposit * 1000000);
                quoteData.EndDate = (int)EndDate;
                quoteData.Month = Month.ToString();
                quoteData.OpenInterest = (int)OpenInterest;
                quoteData.SettlementPrice = SettlementPrice == long.MinValue ? long.MinValue : (long)(SettlementPrice * 10000000000);
                // YOpenInterest is filled from "yoi". The separately read "z" value is not
                // assigned to it.
                quoteData.YOpenInterest = (int)YOpenInterest2;

                // Each display string is derived from the scaled long just stored, together with
                // the symbol, so these lines must run after the price assignments above.
                quoteData.AskString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                quoteData.Ask1String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask1);
                quoteData.Ask2String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask2);
                quoteData.Ask3String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask3);
                quoteData.Ask4String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask4);
                quoteData.Ask5String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask5);
                quoteData.Ask6String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask6);
                quoteData.Ask7String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask7);
                quoteData.Ask8String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask8);
                quoteData.Ask9String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Ask9);

                quoteData.BidString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                quoteData.Bid1String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid1);
                quoteData.Bid2String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid2);
                quoteData.Bid3String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid3);
                quoteData.Bid4String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid4);
                quoteData.Bid5String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid5);
                quoteData.Bid6String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid6);
                quoteData.Bid7String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid7);
                quoteData.Bid8String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid8);
                quoteData.Bid9String = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Bid9);
                // This method assigns none of Change, BestAsk, BestBid or TickSize. Their strings
                // therefore reflect whatever values QuoteData already carries at this point.
                quoteData.ChangeString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.Change);
                quoteData.ClosingPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.ClosingPrice);
                quoteData.HighPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.HighPrice);
                quoteData.LowerLimitPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);
                quoteData.LowPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.LowPrice);
                quoteData.OpeningPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.OpeningPrice);
                quoteData.ReferencePriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.ReferencePrice);
                quoteData.TradingPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                quoteData.UpperLimitPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                quoteData.YClosedPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.YClosedPrice);
                quoteData.BestAskString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.BestAsk);
                quoteData.BestBidString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.BestBid);
                quoteData.TickSizeString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.TickSize);
                quoteData.SettlementPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.SettlementPrice);

                // MidPrice is scaled and formatted in the same way as the other prices, and its
                // display string is produced right after it is assigned.
                quoteData.MidPrice = MidPrice == long.MinValue ? long.MinValue : (long)(MidPrice * 10000000000);
                quoteData.MidPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.MidPrice);
                quoteData.Amount = Amount;
                // A missing amount gives an empty string. Otherwise the raw long is passed to
                // ConvertAmountString without scaling.
                quoteData.AmountString = quoteData.Amount == long.MinValue ? "" : ConvertAmountString(quoteData.Amount);

                // The trade date and fill time start as plain digit strings. They are reformatted
                // into local date and time text unless both are zero.
                string tradedate = quoteData.TradeDate.ToString();
                string filledtime = quoteData.FilledTime.ToString();
                // When both values are 0, the snapshot carries no trade time, so both display
                // strings are left empty and no parsing is attempted.
                if (quoteData.TradeDate == 0 && quoteData.FilledTime == 0)
                {
                    tradedate = "";
                    filledtime = "";
                }
                else
                {
                    try
                    {
                        // An eight-digit date of the form yyyyMMdd becomes yyyy/MM/dd. Shorter
                        // values are left as digits, and DateTime.Parse below then usually fails,
                        // which leads to the catch.
                        if (tradedate.Length >= 8)
                        {
                            tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                        }

                        // The HHmmss integer is split by division and modulo into two-digit hour,
                        // minute and second fields, so 93015 becomes "09:30:15".
                        filledtime = string.Format("{0:00}:{1:00}:{2:00}", quoteData.FilledTime / 10000 % 100, quoteData.FilledTime / 100 % 100, quoteData.FilledTime % 100);

                        // The parsed date and time are marked as UTC before ToLocalTime, so the
                        // displayed values move by the machine's UTC offset. This can also move
                        // the date across midnight.
                        var utc = DateTime.SpecifyKind(DateTime.Parse(tradedate + " " + filledtime), DateTimeKind.Utc);
                        var kind = utc.ToLocalTime();

                        // The short date follows the current culture. The time comes from
                        // TimeOfDay, which formats as hh:mm:ss.
                        tradedate = kind.ToShortDateString();
                        filledtime = kind.TimeOfDay.ToString();
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure only the time is cleared. tradedate keeps whatever
                        // value it had reached, such as the slash-formatted date, and the raw
                        // values are logged for diagnosis.
                        filledtime = "";
                        _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "TradeDate=" + quoteData.TradeDate.ToString() + " FilledTime=" + quoteData.FilledTime.ToString());
                    }
                }
                // These assignments run on every path: empty strings, converted local values, or
                // the partial result left after a failure.
                quoteData.TradeDateString = tradedate;
                quoteData.FilledTimeString = filledtime;

                // Volume and TradeVolume both hold the "v" value.
                quoteData.Volume = TradeVolume;
                // SimPrice uses the same 10^10 scaling and sentinel rule. SimVolume is copied raw
                // and may therefore be long.MinValue.
                quoteData.SimPrice = SimPrice == long.MinValue ? long.MinValue : (long)(SimPrice * 10000000000);
                quoteData.SimPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.SimPrice);
                quoteData.SimVolume = SimVolume;
                // BreakRefPrice and BackAdjustFactor are not set in this method, so their strings
                // come from values QuoteData already holds.
                quoteData.BreakRefPriceString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.BreakRefPrice);
                quoteData.BackAdjustFactorString = PriraDorConvertToDisplay(quoteData.Symbol, quoteData.BackAdjustFactor);
                quoteData.TradeStatus = TradeStatus;
                // A missing status is shown as "-". This check must come before the <= 0 test,
                // because long.MinValue is also negative.
                if (quoteData.TradeStatus == long.MinValue)
                {
                    quoteData.TradeStatusString = "-";
                }
                else if(quoteData.TradeStatus <= 0)
                {
                    // Zero and negative statuses all share the "TradeStatus.0" resource, with the
                    // literal text as the fallback when the resource is absent.
                    quoteData.TradeStatusString = Func.GetResource("TradeStatus.0", "连续交易").ToString();
                }
                else
                {
                    // A positive status looks up its own resource key, for example "TradeStatus.3"
                    // for 3. If no resource exists, the number itself is shown.
                    quoteData.TradeStatusString = Func.GetResource("TradeStatus." + quoteData.TradeStatus.ToString(), quoteData.TradeStatus.ToString()).ToString();
                }
                // Underlying is copied as read from "u", with no lookup applied.
                quoteData.Underlying = Underlying;

                // The result is returned only when every mapping step above completed without
                // throwing.
                return quoteData;
            }
            catch (Exception)
            {
            }

            // This null is reached only through the empty catch, so a null result means some step
            // of the mapping threw.
            return null;
        }
    }
}
