/*
 * Copies fields from an incoming option quote into a cached QuoteData record and builds a display
 * string for each copied price. The field loop can copy every known field or only the indices
 * named in a change list, and it raises flags as it goes. Once the loop ends, those flags decide
 * which derived values are refreshed: mid price, best bid and ask, and the change with its
 * percentage, chosen by a per-symbol preference. CalcBreakLimitPrice turns a circuit-breaker
 * reference price into an upper and lower band. GetGreeksQuote finds or creates the Greeks record
 * for a symbol and Greeks type in a dictionary guarded by a lock, then updates it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;


using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;

using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces.Services;
using TCoreAPI;
using System.Net.NetworkInformation;
using System.Security.Policy;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService,IQuoteService
    {
        #region Quote 相關方法
        /// <summary>
        /// Writes into qd in place and returns nothing. With bUpdAll, every field in the fixed
        /// index list is copied; otherwise only the indices listed in list_strModified are copied.
        /// Derived values are computed after the per-field loop, so they always see the fields
        /// written during this call.
        /// </summary>
        protected void UpdateOptionQuote(TCQuoteWrapperAPILib.QuoteDataOption quote, QuoteData qd, List<string> list_strModified, bool bUpdAll)
        {
            // These flags are set inside the field switch and read only after the loop. A derived
            // value is therefore computed at most once per call, however many of the fields that
            // feed it changed.
            bool updateMidPrice = false;
            bool updateBestAsk = false;
            bool updateBestBid = false;
            bool updateChange = false;
            List<int> filedIndexList = null;

            if (bUpdAll)
            {
                // This fixed order matters: 12 (reference price) comes before 124, so the
                // simulated-change percentage in case 124 divides by a reference price already
                // refreshed in this call. Index 1 is absent, and 21 is present but handled as a
                // no-op.
                filedIndexList = new List<int>() { 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 21, 22, 24, 25, 30, 31, 32, 33, 34,
                            35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61,
                            62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 78, 79, 80, 81, 89, 91, 92, 99, 101, 103, 104, 106, 118, 119,
                            121, 122, 123, 124, 145, 96, 97, 252, 116, 117, 107, 108 };//======所有的欄位==========

                // On a full update, UsedMargin is read by name rather than by index. An empty
                // value is stored as 0 and shown as "-". This step is outside the per-field try,
                // so a non-numeric string makes long.Parse throw out of the whole method.
                string strValue = quote.GetStringItem("UsedMargin");
                if (Utility.IsNullOrEmpty(strValue))
                {
                    qd.UsedMargin = 0;
                    qd.UsedMarginString = "-";
                }
                else
                {
                    qd.UsedMargin = long.Parse(strValue);
                    // The raw margin is divided by 10,000,000,000, passed through Normalize and
                    // shown with two decimals; for example, a raw 25,000,000,000 gives 2.5 before
                    // Normalize and is shown as 2.50 once formatted.
                    qd.UsedMarginString = Normalize((decimal)qd.UsedMargin / (decimal)10000000000).ToString("f2");
                }
                // TradeSymbol is copied only on a full update; an incremental update never changes
                // it.
                qd.TradeSymbol = quote.TradeSymbol;
            }
            else
            {
                // An incremental update starts with an empty index list. If list_strModified is
                // null, no field is copied, and only the derived steps whose flags stay false are
                // skipped.
                filedIndexList = new List<int>();
                if (list_strModified != null)
                {
                    foreach (string str in list_strModified)
                    {
                        // Each entry has the form prefix:value. "V:30" adds field index 30 to the
                        // list. A "T:" entry whose text contains "_UsedMargin" re-reads the
                        // margin. Entries with any other prefix are ignored.
                        string[] eventValues = str.Split(':');
                        string strIndex = eventValues[0];
                        if (strIndex == "V")
                        {
                            // int.Parse runs outside the per-field try, so a malformed "V" entry,
                            // or one with no ':' at all, throws out of the method before any field
                            // is copied.
                            int index = int.Parse(eventValues[1]);
                            filedIndexList.Add(index);
                        }
                        else if (strIndex == "T")
                        {
                            // The margin is re-read only when a "T" entry names it. The same
                            // empty-to-zero and "-" rule and the same scaling apply as in the
                            // full-update branch.
                            if (eventValues[1].Contains("_UsedMargin"))
                            {
                                string strValue = quote.GetStringItem("UsedMargin");
                                if (Utility.IsNullOrEmpty(strValue))
                                {
                                    qd.UsedMargin = 0;
                                    qd.UsedMarginString = "-";
                                }
                                else
                                {
                                    qd.UsedMargin = long.Parse(strValue);
                                    qd.UsedMarginString = Normalize((decimal)qd.UsedMargin / (decimal)10000000000).ToString("f2");
                                }
                            }
                        }
                    }
                }

            }

            // The loop copies each index in list order. A duplicate index is simply copied twice,
            // with the same result.
            for (int intIndex = 0; intIndex < filedIndexList.Count; intIndex++)
            {
                // Each field has its own try, so a failure on one index (for example an int
                // overflow in case 99/101) is logged, and the loop goes on to the next index.
                try
                {
                    int intLabelID = filedIndexList[intIndex];

                    switch (intLabelID)
                    {
                        case 0: //商品種類	<EMPTY>	001
                            qd.SecurityType = quote.SecurityType;
                            break;
                        case 2: //成交時刻	INT	002
                            qd.PreciseTime = quote.PreciseTime;
                            break;
                        // A new trade price sets two flags: updateMidPrice refreshes the mid price
                        // and updateChange recomputes the change after the loop, even when bid and
                        // ask are unchanged.
                        case 3: //最新成交價	ULONG	003
                            qd.TradingPrice = quote.TradingPrice;
                            qd.TradingPriceString = TCoreConvertToDisplay(qd.Symbol, qd.TradingPrice);
                            updateMidPrice = true;
                            updateChange = true;//最後成交價不為零(空值)時，漲跌才會計算
                            break;
                        case 4: //成交量	INT	004
                            qd.TradeQuantity = quote.TradeQuantity;
                            break;
                        case 5: //漲跌	MIX	005
                            qd.Change = quote.Change;
                            updateChange = true;//最後成交價不為零(空值)時，漲跌才會計算
                            break;
                        case 6: //總量	INT	006
                            qd.TradeVolume = quote.TradeVolume;
                            // long.MinValue is treated throughout as "no value" and shown as an
                            // empty string rather than as a number.
                            qd.TradeVolumeString = qd.TradeVolume == long.MinValue ? "" : qd.TradeVolume.ToString();
                            break;
                        case 7: //總額	ULONG	007
                            qd.Amount = quote.GetValueFromIndex(7);
                            qd.AmountString = (qd.Amount == long.MinValue) ? "" : ConvertAmountString(qd.Amount);
                            qd.Volume = qd.Amount;//漲停明細需要的總額欄位為volume，為避免改漲停明細的欄位，因此還是把volume的值放到新的欄位amount
                            break;
                        case 8: //開盤價	ULONG	008
                            // When the global ReplayDataType setting is "2", open, high, low and
                            // close are read from indices 253 to 256 instead of the quote's named
                            // properties. The display string is built from whichever value was
                            // stored.
                            if (_gobalSetting.ReplayDataType == "2")
                            {
                                qd.OpeningPrice = quote.GetValueFromIndex(253);
                            }
                            else
                            {
                                qd.OpeningPrice = quote.OpeningPrice;
                            }
                            qd.OpeningPriceString = TCoreConvertToDisplay(qd.Symbol, qd.OpeningPrice);
                            // Setting updateChange here matters because change preference "2"
                            // measures the last price against the opening price.
                            updateChange = true;
                            break;
                        case 9: //最高價	ULONG	009
                            if (_gobalSetting.ReplayDataType == "2")
                            {
                                qd.HighPrice = quote.GetValueFromIndex(254);
                            }
                            else
                            {
                                qd.HighPrice = quote.HighPrice;
                            }
                            qd.HighPriceString = TCoreConvertToDisplay(qd.Symbol, qd.HighPrice);
                            break;
                        case 10: //最低價	ULONG	010
                            if (_gobalSetting.ReplayDataType == "2")
                            {
                                qd.LowPrice = quote.GetValueFromIndex(255);
                            }
                            else
                            {
                                qd.LowPrice = quote.LowPrice;
                            }
                            qd.LowPriceString = TCoreConvertToDisplay(qd.Symbol, qd.LowPrice);
                            break;
                        case 11://收盤價	ULONG	011
                            if (_gobalSetting.ReplayDataType == "2")
                            {
                                qd.ClosingPrice = quote.GetValueFromIndex(256);
                            }
                            else
                            {
                                qd.ClosingPrice = quote.ClosingPrice;
                            }
                            qd.ClosingPriceString = TCoreConvertToDisplay(qd.Symbol, qd.ClosingPrice);
                            break;
                        // The reference price is the divisor for change preference "1" and for the
                        // simulated-change percentage, so it also sets updateChange.
                        case 12: //參考價	ULONG	012
                            qd.ReferencePrice = quote.ReferencePrice;
                            qd.ReferencePriceString = TCoreConvertToDisplay(qd.Symbol, qd.ReferencePrice);
                            updateChange = true;
                            break;
                        case 13: //漲停價	ULONG	013
                            qd.UpperLimitPrice = quote.UpperLimitPrice;
                            qd.UpperLimitPriceString = TCoreConvertToDisplay(qd.Symbol, qd.UpperLimitPrice);
                            break;
                        case 14: //跌停價	ULONG	014
                            qd.LowerLimitPrice = quote.LowerLimitPrice;
                            qd.LowerLimitPriceString = TCoreConvertToDisplay(qd.Symbol, qd.LowerLimitPrice);
                            break;
                        case 15: //昨收價	ULONG	015
                            // The previous close is the base for change preference "0", so
                            // updating it forces the change to be recomputed.
                            qd.YClosedPrice = quote.YClosedPrice;
                            qd.YClosedPriceString = TCoreConvertToDisplay(qd.Symbol, qd.YClosedPrice);
                            updateChange = true;
                            break;
                        case 16: //昨成交量	INT	016
                            qd.YTradeVolume = quote.YTradeVolume;
                            qd.YTradeVolumeString = qd.YTradeVolume == long.MinValue ? "" : qd.YTradeVolume.ToString();
                            break;
                        case 22: //昨日收盤日	INT	022
                            qd.YTradeDate = quote.YTradeDate;
                            break;
                        case 24: //開盤時分 HHmmss	INT	024
                            qd.OpenTime = quote.OpenTime;
                            break;
                        case 25: //收盤時分 HHmmss	INT	025
                            qd.CloseTime = quote.CloseTime;
                            break;
                        // The top bid sets two flags, updateBestBid and updateMidPrice; neither
                        // derived value is read here but after the loop. Levels 1 to 9 below only
                        // copy the value and its string.
                        case 30: //買價	ULONG	030
                            qd.Bid = quote.Bid;
                            qd.BidString = TCoreConvertToDisplay(qd.Symbol, qd.Bid);
                            updateBestBid = true;
                            updateMidPrice = true;
                            break;
                        case 31: //買價1	ULONG	031
                            qd.Bid1 = quote.Bid1;
                            qd.Bid1String = TCoreConvertToDisplay(qd.Symbol, qd.Bid1);
                            break;
                        case 32: //買價2	ULONG	032
                            qd.Bid2 = quote.Bid2;
                            qd.Bid2String = TCoreConvertToDisplay(qd.Symbol, qd.Bid2);
                            break;
                        case 33: //買價3	ULONG	033
                            qd.Bid3 = quote.Bid3;
                            qd.Bid3String = TCoreConvertToDisplay(qd.Symbol, qd.Bid3);
                            break;
                        case 34: //買價4	ULONG	034
                            qd.Bid4 = quote.Bid4;
                            qd.Bid4String = TCoreConvertToDisplay(qd.Symbol, qd.Bid4);
                            break;
                        case 35: //買價5	ULONG	035
                            qd.Bid5 = quote.Bid5;
                            qd.Bid5String = TCoreConvertToDisplay(qd.Symbol, qd.Bid5);
                            break;
                        case 36: //買價6	ULONG	036
                            qd.Bid6 = quote.Bid6;
                            qd.Bid6String = TCoreConvertToDisplay(qd.Symbol, qd.Bid6);
                            break;
                        case 37: //買價7	ULONG	037
                            qd.Bid7 = quote.Bid7;
                            qd.Bid7String = TCoreConvertToDisplay(qd.Symbol, qd.Bid7);
                            break;
                        case 38: //買價8	ULONG	038
                            qd.Bid8 = quote.Bid8;
                            qd.Bid8String = TCoreConvertToDisplay(qd.Symbol, qd.Bid8);
                            break;
                        case 39: //買價9	ULONG	039
                            qd.Bid9 = quote.Bid9;
                            qd.Bid9String = TCoreConvertToDisplay(qd.Symbol, qd.Bid9);
                            break;
                        case 40: //買量	INT	040
                            qd.BidVolume = quote.BidVolume;
                            break;
                        case 41: //買量1	INT	041
                            qd.BidVolume1 = quote.BidVolume1;
                            break;
                        case 42: //買量2	INT	042
                            qd.BidVolume2 = quote.BidVolume2;
                            break;
                        case 43: //買量3	INT	043
                            qd.BidVolume3 = quote.BidVolume3;
                            break;
                        case 44: //買量4	INT	044
                            qd.BidVolume4 = quote.BidVolume4;
                            break;
                        case 45: //買量5	INT	045
                            qd.BidVolume5 = quote.BidVolume5;
                            break;
                        case 46: //買量6	INT	046
                            qd.BidVolume6 = quote.BidVolume6;
                            break;
                        case 47: //買量7	INT	047
                            qd.BidVolume7 = quote.BidVolume7;
                            break;
                        case 48: //買量8	INT	048
                            qd.BidVolume8 = quote.BidVolume8;
                            break;
                        case 49: //買量9	INT	049
                            qd.BidVolume9 = quote.BidVolume9;
                            break;
                        case 50: //賣價	ULONG	050
                            qd.Ask = quote.Ask;
                            qd.AskString = TCoreConvertToDisplay(qd.Symbol, qd.Ask);
                            updateMidPrice = true;
                            updateBestAsk = true;
                            break;
                        case 51: //賣價1	ULONG	051
                            qd.Ask1 = quote.Ask1;
                            qd.Ask1String = TCoreConvertToDisplay(qd.Symbol, qd.Ask1);
                            break;
                        case 52: //賣價2	ULONG	052
                            qd.Ask2 = quote.Ask2;
                            qd.Ask2String = TCoreConvertToDisplay(qd.Symbol, qd.Ask2);
                            break;
                        case 53: //賣價3	ULONG	053
                            qd.Ask3 = quote.Ask3;
                            qd.Ask3String = TCoreConvertToDisplay(qd.Symbol, qd.Ask3);
                            break;
                        case 54: //賣價4	ULONG	054
                            qd.Ask4 = quote.Ask4;
                            qd.Ask4String = TCoreConvertToDisplay(qd.Symbol, qd.Ask4);
                            break;
                        case 55: //賣價5	ULONG	055
                            qd.Ask5 = quote.Ask5;
                            qd.Ask5String = TCoreConvertToDisplay(qd.Symbol, qd.Ask5);
                            break;
                        case 56: //賣價6	ULONG	056
                            qd.Ask6 = quote.Ask6;
                            qd.Ask6String = TCoreConvertToDisplay(qd.Symbol, qd.Ask6);
                            break;
                        case 57: //賣價7	ULONG	057
                            qd.Ask7 = quote.Ask7;
                            qd.Ask7String = TCoreConvertToDisplay(qd.Symbol, qd.Ask7);
                            break;
                        case 58: //賣價8	ULONG	058
                            qd.Ask8 = quote.Ask8;
                            qd.Ask8String = TCoreConvertToDisplay(qd.Symbol, qd.Ask8);
                            break;
                        case 59: //賣價9	ULONG	059
                            qd.Ask9 = quote.Ask9;
                            qd.Ask9String = TCoreConvertToDisplay(qd.Symbol, qd.Ask9);
                            break;
                        case 60: //賣量	INT	060
                            qd.AskVolume = quote.AskVolume;
                            break;
                        case 61: //賣量1	INT   061
                            qd.AskVolume1 = quote.AskVolume1;
                            break;
                        case 62: //賣量2	INT	062
                            qd.AskVolume2 = quote.AskVolume2;
                            break;
                        case 63: //賣量3	INT	063
                            qd.AskVolume3 = quote.AskVolume3;
                            break;
                        case 64: //賣量4	INT	064
                            qd.AskVolume4 = quote.AskVolume4;
                            break;
                        case 65: //賣量5	INT	065
                            qd.AskVolume5 = quote.AskVolume5;
                            break;
                        case 66: //賣量6	INT	066
                            qd.AskVolume6 = quote.AskVolume6;
                            break;
                        case 67: //賣量7	INT	067
                            qd.AskVolume7 = quote.AskVolume7;
                            break;
                        case 68: //賣量8	INT	068
                            qd.AskVolume8 = quote.AskVolume8;
                            break;
                        case 69: //賣量9	INT	069
                            qd.AskVolume9 = quote.AskVolume9;
                            break;
                        // Like case 30, the derivative bid raises updateBestBid. Best bid and best
                        // bid volume are then re-read from the quote after the loop, not taken
                        // from this field.
                        case 70: //衍生性商品買進價	ULONG	070 (買一價)
                            updateBestBid = true; //行使價的賣價 打包成 339 傳過來
                            qd.DerivativeBid = quote.GetValueFromIndex(70);
                            qd.DerivativeBidString = TCoreConvertToDisplay(qd.Symbol, qd.DerivativeBid);
                            break;
                        case 71: //衍生性商品買進量	INT	071 (買一量)
                            // The quote returns a long; the cast to int keeps only what an int can
                            // hold.
                            qd.DerivativeBidVolume = (int)quote.GetValueFromIndex(71);
                            break;
                        case 72: //衍生性商品賣出價	ULONG	072 (賣一價)
                            updateBestAsk = true; //行使價的賣價 打包成 339 傳過來
                            qd.DerivativeAsk = quote.GetValueFromIndex(72);
                            qd.DerivativeAskString = TCoreConvertToDisplay(qd.Symbol, qd.DerivativeAsk);
                            break;
                        case 73: //衍生性商品賣出量	INT	073 (賣一量)
                            qd.DerivativeAskVolume = (int)quote.GetValueFromIndex(73);
                            break;
                        case 78: //>>買盤揭示總筆數 int
                            qd.TotalBidCount = quote.TotalBidCount;
                            qd.BuyCount = quote.BuyCount; //app要與ss相同使用 totalbidcount(買端)
                            break;
                        case 79: //買盤揭示總張數 int
                            qd.TotalBidVolume = quote.TotalBidVolume;
                            break;
                        case 80: //>>賣盤揭示總筆數 int
                            qd.TotalAskCount = quote.TotalAskCount;
                            qd.SellCount = quote.SellCount; //app要與ss相同使用 totalaskcount(賣端)
                            break;
                        case 81: //賣盤揭示總張數 int
                            qd.TotalAskVolume = quote.TotalAskVolume;
                            break;
                        case 89: //原始保證金
                            qd.Deposit = quote.Deposit;
                            break;
                        case 91: //今未平倉量	INT	091; 時間
                            qd.OpenInterest = quote.OpenInterest;
                            break;
                        case 92: //昨未平倉量	INT	092
                            qd.YOpenInterest = quote.YOpenInterest;
                            break;
                        case 96: //熔斷開始時間
                            qd.TradingCurbStartTime = quote.GetValueFromIndex(96);
                            break;
                        case 97: //熔斷結束時間
                            qd.TradingCurbEndTime = quote.GetValueFromIndex(97);
                            break;
                        // Index 99 and index 101 both lead here. Index 101 is preferred and 99 is
                        // the fallback; if neither has a value the date is stored as 0.
                        // Convert.ToInt32 throws for a value beyond int range, and the per-field
                        // try catches it.
                        case 99:
                        case 101:
                            long lngTradingDate = quote.GetValueFromIndex(101);
                            if (lngTradingDate == long.MinValue)
                            {
                                lngTradingDate = quote.GetValueFromIndex(99);
                            }

                            qd.TradingDate = lngTradingDate == long.MinValue ? 0 : Convert.ToInt32(lngTradingDate);
                            break;
                        case 103: //交易時段開始日(YYYYMMDD)	INT	103 
                            qd.BeginDate = quote.BeginDate;
                            break;
                        case 104: //交易時段結束日(YYYYMMDD)	
                            qd.EndDate = quote.EndDate;
                            break;
                        case 106: //均價
                            qd.AvgPrice = quote.GetValueFromIndex(106);
                            qd.AvgPriceString = TCoreConvertToDisplay(qd.Symbol, qd.AvgPrice);
                            break;
                        case 107: //主動賣出累計筆數
                            qd.SellQuantity = (int)quote.GetValueFromIndex(107);
                            break;
                        case 108: //主動買進累計筆數
                            qd.BuyQuantity = (int)quote.GetValueFromIndex(108);
                            break;
                        case 116:// 主動賣出累計量
                            qd.SellVolume = (int)quote.GetValueFromIndex(116);
                            break;
                        case 117://主動買進累計量
                            qd.BuyVolume = (int)quote.GetValueFromIndex(117);
                            break;
                        case 118: //跳動點數
                            qd.TickSize = quote.TickSize;
                            qd.TickSizeString = TCoreConvertToDisplay(qd.Symbol, qd.TickSize);
                            break;
                        case 119://結算價
                            qd.SettlementPrice = quote.SettlementPrice;
                            qd.SettlementPriceString = TCoreConvertToDisplay(qd.Symbol, qd.SettlementPrice);
                            break;
                        // A missing status shows "-". Zero or negative uses the "TradeStatus.0"
                        // resource with its built-in default text. A positive status N looks up
                        // "TradeStatus.N" and falls back to N itself, so status 5 with no resource
                        // shows "5".
                        case 121://商品交易狀態
                            qd.TradeStatus = quote.GetValueFromIndex(121);
                            if (qd.TradeStatus == long.MinValue)
                            {
                                qd.TradeStatusString = "-";
                            }
                            else
                            {
                                if (qd.TradeStatus <= 0)
                                {
                                    qd.TradeStatusString = $"{I4Framework.Func.GetResource("TradeStatus.0", "连续交易")}";
                                }
                                else
                                {
                                    qd.TradeStatusString = $"{I4Framework.Func.GetResource("TradeStatus." + qd.TradeStatus.ToString(), qd.TradeStatus.ToString())}";
                                }
                            }

                            break;
                        case 122: //試算集合競價成交價	
                            qd.SimPrice = quote.GetValueFromIndex(122);
                            qd.SimPriceString = TCoreConvertToDisplay(qd.Symbol, qd.SimPrice);
                            break;
                        case 123: //試算集合競價成交量
                            qd.SimVolume = quote.GetValueFromIndex(123);
                            break;
                        // The simulated change is shown with an arrow. Zero is shown without one.
                        // A negative value shows "▼" plus its absolute value, and a leading "0 "
                        // after the arrow is removed. A missing value leaves the string empty.
                        case 124: //試算集合競價參考價 
                                  //+17%  
                            qd.SimChange = quote.GetValueFromIndex(124);

                            string tmpChangeString = "";
                            if (qd.SimChange != long.MinValue)
                            {
                                if (qd.SimChange == 0)
                                {
                                    tmpChangeString = TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.SimChange));
                                }
                                else
                                    tmpChangeString = qd.SimChange < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.SimChange))).Replace("▼0 ", "▼") :
                                                        qd.SimChange > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.SimChange)).Replace("▲0 ", "▲") : "";
                            }

                            // The percentage stays "0.00%" when either value is missing, and is
                            // "-" when the reference price is 0. Otherwise it is change over
                            // reference times 100; for example, -30 against 1,000 gives "-3.00%".
                            string tmpChangePercent = "0.00%";
                            if (qd.SimChange != long.MinValue && qd.ReferencePrice != long.MinValue)
                            {
                                if (qd.ReferencePrice == 0)
                                {
                                    tmpChangePercent = "-";
                                }
                                else
                                {
                                    tmpChangePercent = string.Format("{0:0.00}%", ((double)qd.SimChange / (double)qd.ReferencePrice) * 100);
                                }
                            }

                            qd.SimChangeString = tmpChangeString;
                            qd.SimChangePercentString = tmpChangePercent;
                            break;
                        // The band is recalculated only when the reference price actually changes
                        // and is present, so a repeated value leaves the stored bands untouched.
                        // Index 0 of CalcBreakLimitPrice's result is the upper band and index 1 is
                        // the lower.
                        case 145: //熔斷基準價
                            long lngBreakRefPrice = quote.GetValueFromIndex(145);
                            if (qd.BreakRefPrice != lngBreakRefPrice && lngBreakRefPrice != long.MinValue)
                            {
                                qd.BreakRefPrice = lngBreakRefPrice;
                                qd.BreakRefPriceString = TCoreConvertToDisplay(qd.Symbol, qd.BreakRefPrice);
                                List<long> BreakLimitPriceList = CalcBreakLimitPrice(qd.Symbol, qd.BreakRefPrice);
                                qd.BreakUpperLimitPrice = BreakLimitPriceList[0];
                                qd.BreakLowerLimitPrice = BreakLimitPriceList[1];
                                // These two strings are built without the symbol, unlike every
                                // other price string in this method.
                                qd.BreakUpperLimitPriceString = TCoreConvertToDisplayAllDigit(qd.BreakUpperLimitPrice);
                                qd.BreakLowerLimitPriceString = TCoreConvertToDisplayAllDigit(qd.BreakLowerLimitPrice);
                            }
                            break;
                        case 252: //熔斷倒數秒數。結束後 -1
                            // The countdown is stored as received; no display string is built for
                            // it.
                            qd.TradingCurbCountDown = quote.GetValueFromIndex(252);
                            break;

                            #region 無處理

                        // The indices below are accepted but deliberately leave qd unchanged.
                        // Listing them keeps them apart from the default case, which has the same
                        // effect for any index not named at all.
                        case 1: //合約名稱	invalid	001
                            break;
                        case 17: //交易限制	NA	017
                            break;
                        case 18: //宏觀風控	NA	018
                            break;
                        case 19: //微觀風控	NA	019
                            break;
                        case 20: //當日風控狀態	NA	020
                            break;
                        case 21://合約年月
                            break;
                        case 23: //昨日收盤時 HHmm	INT	023
                            break;
                        case 26: //Deprecated--Use 3007
                            break;
                        case 27: //Deprecated--Use 3008
                            break;
                        case 28: //Deprecated--Use 3009
                            break;
                        case 29: //Deprecated--Use 3010
                            break;
                        case 74: //衍生性商品買進價(試算集合競價買進價)(衍生性商品使用)
                            break;
                        case 75: //衍生性商品買進價	(試算集合競價買進量)(衍生性商品使用)
                            break;
                        case 76: //衍生性商品買進價	(試算集合競價賣出價)(衍生性商品使用)
                            break;
                        case 77: //衍生性商品買進價	(試算集合競價賣出量)(衍生性商品使用)
                            break;
                        case 82: //委託價-市價-買進張數
                            break;
                        case 83: //委託價-市價-賣出張數
                            break;
                        case 84: //委託價-限價-買進張數
                            break;
                        case 85: //委託價-限價-賣出張數
                            break;
                        case 86: //委託價-指定範圍價-買進張數
                            break;
                        case 87: //委託價-指定範圍價-賣出張數
                            break;
                        case 88: //衍生性商品揭示價格	invalid	088
                            break;
                        case 90: //Deprecated--Use 3014
                            break;
                        case 93://隱含波動率(幣值1000)
                            break;
                        case 94://歷史波動率(幣值1000)
                            break;
                        case 95://埋伏單替代碼
                            break;
                        case 98://實體市價撮合後，剩餘未成交數量(廢棄)
                            break;
                        case 100: //遠月合約代碼	    invalid	100
                            break;
                        case 102: //行情生成方式(nolo奇數/nete偶數) 169報價用
                            break;
                        case 105: //最佳買價揭示者代碼(128L)	
                            break;
                        case 109: //市價申報買累積數量	
                            break;
                        case 110: //市價申報賣累積數量	
                            break;
                        case 111://內盤量/外盤比
                            break;
                        case 112: //埋伏單委託編號
                            break;
                        case 113: //埋伏類型
                            break;
                        case 114: //埋伏觸發類型
                            break;
                        case 115: //盤後連動資料時間
                            break;
                        case 120: //收盤即征用時間
                            break;
                        case 125: //區間成交彙總資料LAST (漲停成交量)
                            break;
                        case 126: //區間成交彙總資料SUM (漲停累積成交量)
                            break;
                        case 127: //實體市價申報累積未成交量
                            break;
                        case 128: //實體限價申報累積未成交量
                            break;
                        case 129: //實體特定價申報累積未成交量
                            break;
                        case 130: //埋伏市價申報累積未成交量
                            break;
                        case 131: //埋伏限價申報累積未成交量
                            break;
                        case 132: //埋伏特定價申報累積未成交量
                            break;
                        case 133: //申報揭示最佳已實盤報價或數量資訊註記？
                            break;
                        case 134: //內盤口揭示符號BUY('B')或者SELL('S')
                            break;
                        case 135: //最後成交價時刻
                            break;
                        case 136: //最佳賣價時刻
                            break;
                        case 137: //最佳買價時刻
                            break;
                        case 138: //買盤揭示初值買價
                            break;
                        case 139: //買盤揭示初值買量
                            break;
                        case 140: //賣盤揭示初值賣價
                            break;
                        case 141: //賣盤揭示初值賣量
                            break;
                        case 142: //證券訊息通知
                            break;
                        case 143: //TWSE市場資訊
                            break;
                        case 144: //OTC市場資訊
                            break;
                        default:
                            break;
                            #endregion 無處理
                    }
                }
                catch (Exception ex)
                {
                    // Logging here keeps one bad field from stopping the remaining copies or the
                    // derived steps after the loop.
                    _logManager.Error(this, ex);
                }
            }

            filedIndexList.Clear();

            // This runs when the last price (3), bid (30) or ask (50) changed. The mid price is
            // read from index 1001 of the quote, not averaged here.
            if (updateMidPrice) //當買或是賣價有變量的時後才做中間價
            {
                qd.MidPrice = quote.GetValueFromIndex(1001);
                qd.MidPriceString = TCoreConvertToDisplay(qd.Symbol, qd.MidPrice);
            }

            // Best ask and best ask volume are taken from the quote as a pair, so the two always
            // reflect the same update.
            if (updateBestAsk)
            {
                qd.BestAsk = quote.BestAsk;
                qd.BestAskVolume = quote.BestAskVolume;
                qd.BestAskString = TCoreConvertToDisplay(qd.Symbol, qd.BestAsk);
            }

            if (updateBestBid)
            {
                qd.BestBid = quote.BestBid;
                qd.BestBidVolume = quote.BestBidVolume;
                qd.BestBidString = TCoreConvertToDisplay(qd.Symbol, qd.BestBid);
            }

            // This runs when field 3, 5, 8, 12 or 15 was copied. The change is recomputed, not
            // copied, using the symbol's "CHANGE" preference, and then both display strings are
            // rebuilt.
            if (updateChange)
            {
                // change取得計算公式
                try
                {
                    string quotePreferenceStringValue = GetQuotePreferenceSetting(quote.Symbol, "CHANGE");
                    // Any preference other than "0", "1" or "2", including an empty or missing
                    // setting, is treated as "1"; so a stored "7" behaves like "1".
                    if (quotePreferenceStringValue != "0" && quotePreferenceStringValue != "1" && quotePreferenceStringValue != "2")
                    {
                        quotePreferenceStringValue = "1";
                    }
                    // Preference "0" measures last price minus previous close. If either is
                    // missing on the quote, qd.Change keeps its earlier value; for example, last
                    // 1,050 against close 1,000 gives 50.
                    if (quotePreferenceStringValue == "0")//最新與昨收盤差
                    {
                        if ((quote.TradingPrice != long.MinValue) && (quote.YClosedPrice != long.MinValue))
                        {
                            qd.Change = qd.TradingPrice - qd.YClosedPrice;
                        }
                    }
                    else if (quotePreferenceStringValue == "1")//原本TC傳的漲跌
                    {
                        // Preference "1" uses the change the quote supplies, unmodified.
                        qd.Change = quote.Change;
                    }
                    else if (quotePreferenceStringValue == "2")//最新與開盤差
                    {
                        if ((quote.TradingPrice != long.MinValue) && (quote.OpeningPrice != long.MinValue))
                        {
                            qd.Change = qd.TradingPrice - qd.OpeningPrice;
                        }
                    }
                    // The change string follows the same arrow rules as the simulated change: zero
                    // has no arrow, and a negative or positive value gets "▼" or "▲" before its
                    // magnitude.
                    string tmpChangeString = "";
                    if (qd.Change != long.MinValue)
                    {
                        if (qd.Change == 0)
                        {
                            tmpChangeString = TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change));
                        }
                        else
                            tmpChangeString = qd.Change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change))).Replace("▼0 ", "▼") :
                                                qd.Change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change)).Replace("▲0 ", "▲") : "";
                    }

                    // The divisor follows the preference: previous close for "0", reference price
                    // for "1", opening price for "2". A missing value leaves "0.00%" and a zero
                    // divisor gives "-". For example, a change of 50 against a reference of 1,000
                    // gives "5.00%".
                    string tmpChangePercent = "0.00%";
                    if (quotePreferenceStringValue == "0") //最新與昨收盤差
                    {
                        if (qd.Change != long.MinValue && quote.YClosedPrice != long.MinValue)
                        {
                            if (quote.YClosedPrice == 0)
                            {
                                tmpChangePercent = "-";
                            }
                            else
                            {
                                tmpChangePercent = string.Format("{0:0.00}%", ((double)qd.Change / (double)quote.YClosedPrice) * 100);
                            }
                        }
                    }
                    else if (quotePreferenceStringValue == "1") //原本TC傳的漲跌
                    {
                        if (qd.Change != long.MinValue && quote.ReferencePrice != long.MinValue)
                        {
                            if (quote.ReferencePrice == 0)
                            {
                                tmpChangePercent = "-";
                            }
                            else
                            {
                                tmpChangePercent = string.Format("{0:0.00}%", ((double)qd.Change / (double)quote.ReferencePrice) * 100);
                            }
                        }
                    }
                    else if (quotePreferenceStringValue == "2") //最新與開盤差
                    {
                        if (qd.Change != long.MinValue && quote.OpeningPrice != long.MinValue)
                        {
                            if (quote.OpeningPrice == 0)
                            {
                                tmpChangePercent = "-";
                            }
                            else
                            {
                                tmpChangePercent = string.Format("{0:0.00}%", ((double)qd.Change / (double)quote.OpeningPrice) * 100);
                            }
                        }
                    }

                    // With no change and no traded volume (a missing volume also counts, since
                    // long.MinValue is below 0), both strings are blanked so that nothing is shown
                    // instead of a zero change.
                    if (qd.Change == 0 && quote.TradeVolume <= 0)
                    {
                        tmpChangeString = "";
                        tmpChangePercent = "";
                    }
                    qd.ChangeString = tmpChangeString;
                    qd.ChangePercentString = tmpChangePercent;
                }
                catch (Exception ex)
                {
                    _logManager.Error("RenneTix",ex);
                }
            }

            // The debug line is written only when a change list was passed and bid equals ask
            // while bid holds a value. It records the raw quote values and the full change list
            // for that case.
            if (list_strModified != null)
            {
                if ((qd.Bid == qd.Ask) & qd.Bid != long.MinValue)
                {
                    _logManager.Debug(this, $"[GetOptionsQuote] Bid與Ask相同 Symbol={quote.Symbol} FilledTime={quote.FilledTime} Bid={qd.Bid} Ask={qd.Ask} " +
                                            $"quote.Bid={quote.Bid} quote.Ask={quote.Ask} list_strModified={string.Join(";", list_strModified)}");
                }
            }
        }

        /// <summary>
        /// Returns exactly two values: index 0 is the upper band and index 1 the lower. Both stay
        /// long.MinValue unless every condition below holds.
        /// </summary>
        private List<long> CalcBreakLimitPrice(string symbol, long referencePrice)
        {
            List<long> result = new List<long>();
            long up = long.MinValue;
            long down = long.MinValue;
            // Only symbols starting with "TC.O" get bands; every other symbol returns two "no
            // value" entries at once.
            if (!symbol.StartsWith("TC.O"))
            {
                result.Add(up);
                result.Add(down);
                return result;
            }

            // With no reference price there is nothing to compute from, so two "no value" entries
            // are returned and a debug line is logged.
            if (referencePrice == long.MinValue)
            {
                _logManager.Debug("RenneTix", "[CalcBreakLimitPrice] symbol=" + symbol + " referencePrice=" + referencePrice + " --> return no value ");
                result.Add(up);
                result.Add(down);
                return result;
            }

            // The raw price is divided by 10,000,000,000 so that percentages and tick offsets can
            // be applied in decimal; the result is multiplied back before it is returned.
            decimal d_referencePrice = (decimal)referencePrice / (decimal)10000000000;

            try
            {
                // The string from the instrument lookup is parsed as the tick size. If parsing
                // fails, TryParse leaves 0, and the zero tick takes the "no value" path below.
                string tmpTickSize = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbol);
                decimal.TryParse(tmpTickSize, out decimal d_tickSize);

                if (d_tickSize > 0)
                {
                    string[] tmpSymbolSplit = symbol.Split('.');
                    // The third dot-separated part of the symbol is the key for both settings. A
                    // symbol with fewer parts throws here, the catch below logs it, and no bands
                    // are set.
                    string tmpType = tmpSymbolSplit[2];

                    // Both BreakRefMultiple and BreakRefPercent must hold the key; if either lacks
                    // it, no bands are set and nothing is logged.
                    if (_gobalSetting.BreakRefMultiple.TryGetValue(tmpType, out int multiple)
                    && _gobalSetting.BreakRefPercent.TryGetValue(tmpType, out decimal percent))
                    {
                        // A percentage of 1 or more would make the percentage-based lower band
                        // zero or negative, so the band is left empty and a debug line is logged.
                        if (percent >= 1)
                        {
                            _logManager.Debug("RenneTix", "[CalcBreakLimitPrice] symbol=" + symbol +
                                                                   " percent=" + percent  + " --> return no value ");
                        }
                        else
                        {
                            // Two bands are computed and the wider one is kept. With reference
                            // 100, percent 0.1, tick 0.5 and multiple 10: up1 = 110 and down1 =
                            // 90, while up2 = 105 and down2 = 95. The result is up = 110 and down
                            // = 90.
                            decimal up1 = d_referencePrice * ((decimal)1 + percent);
                            decimal down1 = d_referencePrice * ((decimal)1 - percent); 
                            decimal up2 = d_referencePrice + (d_tickSize * multiple);
                            decimal down2 = d_referencePrice - (d_tickSize * multiple);
                            _logManager.Debug("RenneTix", "[CalcBreakLimitPrice] symbol=" + symbol +
                                                                  " up1=" + up1 + " down1=" + down1 + 
                                                                  " up1=" + up1 + 
                                                                  " down1=" + down1 + 
                                                                  " up2=" + up2 + " down2=" + down2
                                                                  );
                            // Scaling back: 110 becomes 1,100,000,000,000. Convert.ToInt64 rounds
                            // any remaining fraction.
                            up = Convert.ToInt64(Math.Max(up1, up2) * (decimal)10000000000);
                            down = Convert.ToInt64(Math.Min(down1, down2) * (decimal)10000000000);
                            // The lower band is clamped at 0, so a band computed as -3 is returned
                            // as 0.
                            if (down < 0)
                            {
                                down = 0;//不允許為負值
                            }
                        }
                    }
                }
                else
                {
                    _logManager.Debug("RenneTix", "[CalcBreakLimitPrice] symbol=" + symbol +
                                                           " TickSize=" + tmpTickSize + " --> return no value ");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error("RenneTix",ex);
            }

            result.Add(up);
            result.Add(down);
            return result;
        }

        /// <summary>
        /// Greeks records are cached in _dctGreeksData under the key symbol + "," + GreeksType, so
        /// one symbol can hold a separate record for each Greeks type. The same cached instance is
        /// returned each time it is found.
        /// </summary>
        protected GreeksData GetGreeksQuote(TCQuoteWrapperAPILib.OptionGreeks quote, List<string> list_strModified)
        {
            GreeksData qd = null;

            bool containGreeksData = false;
            bool clear = true;
            // Every read and write of the shared dictionary happens inside a lock on it. Both the
            // presence check and the Clear flag are taken under this one lock.
            lock (_dctGreeksData)
            {
                containGreeksData = _dctGreeksData.ContainsKey(quote.Symbol + "," + quote.GreeksType);
                if (containGreeksData)
                {
                    qd = _dctGreeksData[quote.Symbol + "," + quote.GreeksType];
                    clear = qd.Clear;
                }
            }

            // An existing record that is not marked Clear gets an incremental update, with the
            // change list passed through and false.
            if ((containGreeksData) && (!clear))
            {
                lock (_dctGreeksData)
                {
                    qd = _dctGreeksData[quote.Symbol + "," + quote.GreeksType];
                }
                UpdateGreeksQuote(quote, qd, list_strModified, false);
            }
            else
            {
                // A missing record is created with its symbol, Greeks type and underlying asset,
                // and stored before it is filled.
                if (!containGreeksData)
                {
                    qd = new GreeksData(quote.Symbol);   
                    qd.GreeksType = quote.GreeksType;
                    //GreeksType("0" 現貨或期貨 "1" 臺指選擇權 "2" 股票選擇權 "3" 商品選擇權)
                    qd.UnderlyingAsset = quote.UnderlyingAsset;
                    lock (_dctGreeksData)
                    {
                        _dctGreeksData[quote.Symbol + "," + quote.GreeksType] = qd;
                    }
                }
                else
                {
                    lock (_dctGreeksData)
                    {
                        qd = _dctGreeksData[quote.Symbol + "," + quote.GreeksType];
                    }
                }
                // A new record or a cleared one gets a full update: the change list is replaced by
                // null, and true is passed.
                UpdateGreeksQuote(quote, qd, null, true);
            }

            return qd;
        }
        #endregion Quote 相關方法
    }
}
