/*
 * Turns live market-data callbacks into display columns on the position rows shared through
 * Common. OnQuoteGreeks takes an option-greeks object, converts its fixed-point fields once, and
 * writes the same strings to every row in Common.positionDatas whose symbol matches. OnQuote first
 * flattens a stock, futures or option quote into local fields and caches the first quote per
 * symbol. It then walks a snapshot of Common.list_all_position: rows holding the quoted symbol get
 * prices, changes, colours and expiry, and rows that point to it through their Future field get
 * only the future columns. A row's Future link is set by a quote for the row's own symbol, which
 * also subscribes that contract if it is not yet subscribed, so the future columns can fill only
 * after that. The last positive trading price per symbol is kept in
 * Common.dict_symbol_tradingPrice and drives both the up/down colour and the changed-digit
 * highlight.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using I4Framework;
using static I4Framework.Define;
using CommonControl;
using Newtonsoft.Json;

namespace Order
{
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Applies an option-greeks update to every row in Common.positionDatas with the same
        /// symbol. SecurityType and positionData are not read here.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            // Any failure before the row loop is logged by the outer catch, and no row is changed
            // in that case. The loop has its own per-row guard.
            try
            {
                // Each of these is assigned on every path below before it is read, so the empty
                // start values never reach a row.
                string HV20 = "";
                string IV = "";
                string BIV = "";
                string SIV = "";
                string PreImpVol = "";
                string Rho = "";
                string Theory = "";
                string Margin = "";

                // A QuoteData of another class throws InvalidCastException here, so a wrong feed
                // object is only logged. A null QuoteData fails on the Symbol read just below and
                // is logged the same way.
                OptionGreeks _data = (OptionGreeks)QuoteData;
                // Only the first greeks object seen for a symbol is cached. Later updates for that
                // symbol leave the cache entry unchanged.
                if (_data.Symbol != "" && !dict_quoteDataGreeks.ContainsKey(_data.Symbol))
                {
                    // An empty symbol is never cached. The row loop still runs for it, and it can
                    // then match only rows whose Symbol is also empty.
                    dict_quoteDataGreeks[_data.Symbol] = QuoteData;
                }
                // Raw greek fields are fixed point scaled by 10^10, and long.MinValue means no
                // value. For example, a raw ImpVol of 2500000000 with iv_multiple 1 gives 0.25.
                // HV20 and the IV columns fall back to "0", Rho and Theory to "-", and the numeric
                // greeks below to 0.
                HV20 = _data.HV_W4 == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(_data.HV_W4 / 10000000000.0m, Common.frac_IV));
                // The implied volatility figures are also divided by Common.iv_multiple; HV20 and
                // the other greeks are not.
                IV = _data.ImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(_data.ImpVol / 10000000000.0m / Common.iv_multiple, Common.frac_IV));
                // Same conversion as IV: divide by 10^10, then by iv_multiple, round to frac_IV
                // places and print that many decimals. For example, raw 3000000000 with multiple 1
                // and frac_IV 2 gives "0.30".
                BIV = _data.BIV == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(_data.BIV / 10000000000.0m / Common.iv_multiple, Common.frac_IV));
                // Same scaling and precision as BIV, with the same "0" fallback when the raw value
                // is missing.
                SIV = _data.SIV == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(_data.SIV / 10000000000.0m / Common.iv_multiple, Common.frac_IV));
                // The previous implied volatility uses the IV precision and multiple too, so all
                // five volatility columns line up at frac_IV decimals.
                PreImpVol = _data.PreImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(_data.PreImpVol / 10000000000.0m / Common.iv_multiple, Common.frac_IV));
                // Rho has its own precision, frac_Rho, and no multiple. A missing value shows "-"
                // rather than a zero.
                Rho = _data.Rho == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round(_data.Rho / 10000000000.0m, Common.frac_Rho));
                // The theoretical value is left unrounded here, because its precision is set from
                // the instrument's tick size further down. For example, raw 123456000000 becomes
                // 12.3456 before that step.
                Theory = _data.TheoVal == long.MinValue ? "-" : (_data.TheoVal / 10000000000.0m).ToString();
                // Margin keeps the full converted decimal with no rounding, and "-" when missing.
                Margin = _data.Margin == long.MinValue ? "-" : (_data.Margin / 10000000000.0m).ToString();
                // Math.Round on a decimal with a digit count rounds midpoints to even, so 0.125 at
                // 2 places becomes 0.12. Delta alone is also divided by delta_multiple; for
                // example, raw 5000000000 with multiple 1 and frac_Delta 2 gives 0.50.
                decimal delta = _data.Delta == long.MinValue ? 0m : Math.Round(_data.Delta / 10000000000.0m / Common.delta_multiple, Common.frac_Delta);
                // Gamma is scaled by 10^10 only and rounded to frac_Gamma. A missing gamma becomes
                // 0, not a dash.
                decimal gamma = _data.Gamma == long.MinValue ? 0m : Math.Round(_data.Gamma / 10000000000.0m, Common.frac_Gamma);
                // Theta follows the gamma rule with its own precision, frac_Theta.
                decimal theta = _data.Theta == long.MinValue ? 0m : Math.Round(_data.Theta / 10000000000.0m, Common.frac_Theta);
                // Vega follows the same rule with frac_Vega.
                decimal vega = _data.Vega == long.MinValue ? 0m : Math.Round(_data.Vega / 10000000000.0m, Common.frac_Vega);

                // Theory is "-" when the feed has no theoretical value, so the tick lookup is
                // skipped and the rows get "-". It is never empty here, because both results of
                // the ternary above are non-empty.
                if (Theory != "" && Theory != "-")
                {
                    // The tick size comes as text from the instrument table for this symbol, and
                    // it sets the number of decimals for the theoretical value.
                    var instrumentInfo = Util.GetInstrumentInfo(_data.Symbol);
                    // TickSize starts at -1, but every branch below replaces it, so the format
                    // string never sees -1.
                    double _TickSize = 0;
                    int TickSize = -1;
                    // Counts the decimals of the tick size so the theoretical value is shown at
                    // price precision. A tick of "0.005" gives 3 decimals, so 12.3456 becomes
                    // "12.346". A tick with no '.' or an unparsable tick size gives 0 decimals.
                    if (double.TryParse(instrumentInfo.TickSize, out _TickSize))
                    {
                        // Parsing and reprinting the tick turns text such as "0.50" into "0.5", so
                        // trailing zeros in the table do not add decimals.
                        string _TickSizeStr = _TickSize.ToString();
                        if(_TickSizeStr.IndexOf('.') > 0)
                        {
                            // Example: "0.25" has its point at index 1 and a length of 4, so 4 - 1
                            // - 1 gives 2 decimals.
                            TickSize = _TickSizeStr.Length - _TickSizeStr.IndexOf('.') - 1;
                        }
                        else
                        {
                            // A whole-number tick such as 1 prints as "1" with no point, so the
                            // value is shown with 0 decimals.
                            TickSize = 0;
                        }
                    }
                    else
                    {
                        // Unparsable tick text falls back to whole numbers instead of failing the
                        // update.
                        TickSize = 0;
                    }

                    // Theory was produced by decimal.ToString just above, so it parses back to the
                    // same value under the same culture.
                    decimal decTheory;
                    // The parse result is not checked. If it ever fails, decTheory stays 0 and the
                    // rows show zero at tick precision.
                    decimal.TryParse(Theory, out decTheory);
                    // AwayFromZero rounds midpoints up in size, so 12.345 with 2 decimals becomes
                    // 12.35, unlike the round-to-even used for the greeks above.
                    Theory = string.Format("{0:F" + TickSize + "}", Math.Round(decTheory, TickSize, MidpointRounding.AwayFromZero));
                }
            

                // Every row with the symbol is updated, not just the first, so the same contract
                // held in several accounts gets identical columns. Count is read again on every
                // pass.
                for (int i = 0; i < Common.positionDatas.Count; ++i)
                {
                    // Each row is wrapped on its own, so a failure on one row is logged and the
                    // loop goes on to the next.
                    try
                    {
                        // Rows are read by index from the shared list, not from a snapshot.
                        PositionData data = Common.positionDatas[i];

                        // Plain string equality, so the symbols must match exactly, including
                        // case.
                        if (data.Symbol == _data.Symbol)
                        {
                            // The row keeps the first greeks object it was given. Later updates
                            // only refresh the derived columns below.
                            if (data.QuoteDataGreeks == null)
                            {
                                data.QuoteDataGreeks = QuoteData;
                            }

                            // Example: a rounded delta of 0.5 with frac_Delta 3 is printed as
                            // "0.500".
                            string _Delta = string.Format("{0:F" + Common.frac_Delta + "}", delta);  //付publish前精度處理
                            // Stocks and futures get a fixed delta: the shown value is 100 /
                            // delta_multiple, and DeltaLong is 1.0 in the 10^10 scale. Only
                            // options take delta from the feed.
                            if (_data.Symbol.StartsWith("TC.F.") || data.Symbol.StartsWith("TC.S."))  //期貨
                            {
                                _Delta = string.Format("{0:F" + Common.frac_Delta + "}", 100 / Common.delta_multiple);
                                data.DeltaLong = 10000000000;
                            } else
                            {
                                // Unlike the display value, the raw delta is stored as received,
                                // so a missing delta reaches DeltaLong as long.MinValue rather
                                // than 0.
                                data.DeltaLong = _data.Delta;
                            }
                            // Missing greeks were turned into 0 above, so they show as zero at
                            // their precision, for example "0.0000" with 4 decimals.
                            string _Gamma = string.Format("{0:F" + Common.frac_Gamma + "}", gamma);  //付publish前精度處理
                            string _Theta = string.Format("{0:F" + Common.frac_Theta + "}", theta);  //付publish前精度處理
                            string _Vega = string.Format("{0:F" + Common.frac_Vega + "}", vega);  //付publish前精度處理

                            int qty = data.Qty;
                            if (data.SumShortQty > data.SumLongQty)//若為賣方須將數量調為負
                            {
                                qty = -qty;
                            }

                            // All matching rows receive the same strings, which were formatted
                            // once before the loop.
                            data.HV20 = HV20;
                            data.IV = IV;
                            data.BIV = BIV;
                            data.SIV = SIV;
                            data.PIV = PreImpVol;
                            // The raw scaled values are kept next to the rounded display strings,
                            // so later sums can use full precision.
                            data.GammaLong = _data.Gamma;
                            data.ThetaLong = _data.Theta;
                            data.VegaLong = _data.Vega;

                            data.Delta = _Delta;
                            data.Gamma = _Gamma;
                            data.Theta = _Theta;
                            data.Vega = _Vega;
                            data.Rho = Rho;
                            // Theory carries tick precision when the feed had a value, and "-"
                            // otherwise.
                            data.Theory = Theory;
                        }

                    }
                    catch (Exception err)
                    {
                        // The message and stack trace are logged, and the loop carries on with the
                        // next row.
                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                    }
                }
            }
            catch (Exception err)
            {
                // This catch is reached for a wrong quote type or a failure before the row loop.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void SendTotalPLToMargin(string broker_acc)
        {
          
        }

        /// <summary>
        /// Applies a quote to the positions. SecurityType selects the feed type: 1 stock, 2
        /// futures, 3 option. Any other value returns before anything is cached or updated. Rows
        /// whose symbol matches get price, change, colour, settlement and expiry columns. Rows
        /// linked to the quoted symbol as their futures get the future columns.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            // Exceptions anywhere in the method are logged here rather than passed to the caller.
            try
            {
                // These locals hold the fields of whichever feed type matched, so the row code
                // after the switch works on one shape for all three types.
                string Exchange = "";
                string Security = "";
                string SecurityName = "";
                string Symbol = "";
                
                long RefPrice = 0;
                long TradePrice = 0;
                long ReferencePrice = 0;
                long UpperLimitPrice = 0;
                long LowerLimitPrice = 0;

                long Bid=0;
                long Ask=0;
                // Change and its three bases start at long.MinValue, so a feed type or branch that
                // never sets them shows no change percent.
                long Change = Int64.MinValue;
                long PriceRef = Int64.MinValue;
                long ChangeRef = Int64.MinValue;
                long Opened = Int64.MinValue;

                // TradeVolume feeds the zero-change check later: zero change with no volume blanks
                // both change columns.
                long TradeVolume = 0;
                int BidVolume = 0;
                int AskVolume = 0;
                // CallPut, StrikePrice and OptionStyle are set only by the option branch, so stock
                // and futures rows get them empty.
                string CallPut = "";
                string StrikePrice = "";
                // Stocks leave both settlement values at 0; only the futures and option branches
                // set them.
                long SettlementPrice = 0;
                long PreSettlementPrice = 0;

                // future and Underlying are the candidates for a row's Future link. Only options
                // set them, so stock and futures rows never get a link from their own quotes.
                string future = "";
                string Underlying = "";
                string OptionStyle = "";

                // Today's local date is used as the date part when converting the fill time.
                string TimeOfQuote = DateTime.Now.ToString("yyyy/MM/dd");
                string FilledTime="";

                // Only the option branch fills Endtime, from the instrument's expiration date.
                string Endtime = "";

                

                string getPRIADJ = "";

                // SecurityType chooses which quote class QuoteData is cast to. Each case has its
                // own catch, so a failure inside a case still reaches the code after the switch.
                switch (SecurityType)
                {
                    case 1:
                        try
                        {
                            // A QuoteData of another class throws here. The case's catch logs it
                            // and Symbol stays empty, so the method ends without touching any row.
                            TCQuoteWrapperAPILib.QuoteDataStock temp = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            Exchange = temp.Exchange;
                            Security = temp.Security;
                            SecurityName = temp.SecurityName;
                            // Symbol is set before the later reads. An exception after this point
                            // is logged by this case's catch, but the row update below still runs
                            // with the fields read so far, and the rest keep their start values.
                            Symbol = temp.Symbol;
                            TradePrice = temp.TradingPrice;

                            // The reference price is the first positive value of trading price,
                            // then reference price, then yesterday's close.
                            RefPrice = temp.TradingPrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.ReferencePrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.YClosedPrice;

                            if (Symbol.Contains("SHRQ88") || Symbol.Contains("SZRQ88"))   //測試買賣報價用
                                TradePrice = 1000000000000L;

                            TradePrice = temp.TradingPrice;

                            // Reference and limit prices are kept raw. They are the inputs to
                            // every colour decision below.
                            ReferencePrice = temp.ReferencePrice;
                            UpperLimitPrice = temp.UpperLimitPrice;
                            LowerLimitPrice = temp.LowerLimitPrice;

                            Bid = temp.Bid;
                            Ask = temp.Ask;
                            // PriceRef, ChangeRef and Opened are the three bases the percent
                            // columns divide by. They match CHANGE preferences "0", "1" and "2".
                            PriceRef = temp.YClosedPrice;
                            ChangeRef = temp.ReferencePrice;
                            Opened = temp.OpeningPrice;

                            // Only the zero-change blanking rule below reads the volume.
                            TradeVolume = temp.TradeVolume;

                            // The CHANGE preference picks the change base: "0" yesterday's close,
                            // "1" the feed's own change, "2" the opening price. Any other value is
                            // treated as "1". A computed change stays long.MinValue when either of
                            // its prices is missing.
                            string ChangeType = Common.GetQuotePreferenceSetting(temp.Symbol, "CHANGE");
                            if (ChangeType != "0" && ChangeType != "1" && ChangeType != "2"){
                                ChangeType = "1";
                            }

                            Change = long.MinValue;
                            // The result is compared with the symbol itself, and only an exact
                            // match lets the CHANGE preference apply.
                            string getUnder = Util.GetUnderlying(temp.Symbol);
                            // For a stock the preference applies only when the symbol is its own
                            // underlying. Otherwise the feed's change is used as is.
                            if (temp.Symbol == getUnder)
                            {
                                // Example with preference "0": a trade of 10250 and yesterday's
                                // close of 10000 give a raw change of 250. The percent later
                                // divides by that same close.
                                if (ChangeType == "0")
                                {
                                    if (temp.TradingPrice != long.MinValue && temp.YClosedPrice != long.MinValue)
                                    {
                                        Change = temp.TradingPrice - temp.YClosedPrice;
                                    }
                                }
                                else if (ChangeType == "1")
                                {
                                    // Preference "1" takes the feed's change unchanged, and its
                                    // percent divides by the reference price.
                                    Change = temp.Change;
                                }
                                else if (ChangeType == "2")
                                {
                                    if (temp.TradingPrice != long.MinValue && temp.OpeningPrice != long.MinValue)
                                    {
                                        Change = temp.TradingPrice - temp.OpeningPrice;
                                    }
                                }
                            }
                            else
                            {
                                Change = temp.Change;
                            }

                            // Volumes are copied as received, with no check for a missing value.
                            BidVolume = temp.BidVolume;
                            AskVolume = temp.AskVolume;
                            try
                            {
                                // FilledTime is packed as HHMMSS, so 13502 becomes "01:35:02". It
                                // is read as UTC on today's local date and converted to local
                                // time. A value that does not parse leaves the column empty.
                                FilledTime = string.Format("{0:00}:{1:00}:{2:00}", temp.FilledTime / 10000 % 100, temp.FilledTime / 100 % 100, temp.FilledTime % 100);
                                FilledTime = DateTime.SpecifyKind(DateTime.Parse(TimeOfQuote + " " + FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");    //傳回本地時間
                            }
                            catch (Exception err)
                            {
                                // A bad time is not logged. The quote still goes on to update the
                                // rows.
                                FilledTime = "";
                            }
                        }
                        catch(Exception err)
                        {
                            // Only this stock case is abandoned. The code after the switch still
                            // runs if Symbol was already set.
                            Func.SystemLogger(LogStatus.ERROR, this,err.Message + System.Environment.NewLine + err.StackTrace);
                        }
                        break;
                    case 2:
                        try
                        {
                            // The futures branch mirrors the stock branch. It differs in how the
                            // underlying is looked up and in also reading settlement values.
                            TCQuoteWrapperAPILib.QuoteDataFuture temp = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            Exchange = temp.Exchange;
                            Security = temp.Security;
                            SecurityName = temp.SecurityName;
                            Symbol = temp.Symbol;
                            TradePrice = temp.TradingPrice;

                            // The same fallback as for stocks: trading price, then reference
                            // price, then yesterday's close.
                            RefPrice = temp.TradingPrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.ReferencePrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.YClosedPrice;
                            TradePrice = temp.TradingPrice;

                            ReferencePrice = temp.ReferencePrice;
                            UpperLimitPrice = temp.UpperLimitPrice;
                            LowerLimitPrice = temp.LowerLimitPrice;

                            Bid = temp.Bid;
                            Ask = temp.Ask;
                            PriceRef = temp.YClosedPrice;
                            ChangeRef = temp.ReferencePrice;
                            Opened = temp.OpeningPrice;

                            TradeVolume = temp.TradeVolume;

                            string ChangeType = Common.GetQuotePreferenceSetting(temp.Symbol, "CHANGE");
                            if (ChangeType != "0" && ChangeType != "1" && ChangeType != "2")
                            {
                                ChangeType = "1";
                            }

                            Change = long.MinValue;
                            // Any non-empty result from Common.GetUnderlyingO enables the CHANGE
                            // preference for this contract.
                            string getUnder = Common.GetUnderlyingO(temp.Symbol);
                            // For a futures contract the preference applies only when an
                            // underlying is found; otherwise the feed's change is used.
                            if (!string.IsNullOrEmpty(getUnder))
                            {
                                // The three preference cases are worked the same way as in the
                                // stock branch, including the check for a missing price.
                                if (ChangeType == "0")
                                {
                                    if (temp.TradingPrice != long.MinValue && temp.YClosedPrice != long.MinValue)
                                    {
                                        Change = temp.TradingPrice - temp.YClosedPrice;
                                    }
                                }
                                else if (ChangeType == "1")
                                {
                                    Change = temp.Change;
                                }
                                else if (ChangeType == "2")
                                {
                                    if (temp.TradingPrice != long.MinValue && temp.OpeningPrice != long.MinValue)
                                    {
                                        Change = temp.TradingPrice - temp.OpeningPrice;
                                    }
                                }
                            }
                            else
                            {
                                Change = temp.Change;
                            }

                            BidVolume = temp.BidVolume;
                            AskVolume = temp.AskVolume;
                            // The raw settlement price is later shown, compared with the chosen
                            // base and coloured.
                            SettlementPrice = temp.SettlementPrice;
                            // The previous settlement is taken from the quote's reference price,
                            // so for futures and options the previous-settlement and
                            // reference-price columns show the same value.
                            PreSettlementPrice = temp.ReferencePrice;
                            try
                            {
                                FilledTime = string.Format("{0:00}:{1:00}:{2:00}", temp.FilledTime / 10000 % 100, temp.FilledTime / 100 % 100, temp.FilledTime % 100);
                                FilledTime = DateTime.SpecifyKind(DateTime.Parse(TimeOfQuote + " " + FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");    //傳回本地時間
                            }
                            catch (Exception err)
                            {
                                FilledTime = "";
                            }
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                        }
                        break;
                    case 3:
                        try
                        {
                            // The option branch adds expiry, strike, call/put, the future link and
                            // the option style on top of the common price fields.
                            TCQuoteWrapperAPILib.QuoteDataOption temp = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            Exchange = temp.Exchange;
                            Security = temp.Security;
                            SecurityName = temp.SecurityName;
                            Symbol = temp.Symbol;
                            TradePrice = temp.TradingPrice;

                            RefPrice = temp.TradingPrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.ReferencePrice;
                            if (RefPrice <= 0)
                                RefPrice = temp.YClosedPrice;
                            TradePrice = temp.TradingPrice;

                            ReferencePrice = temp.ReferencePrice;
                            UpperLimitPrice = temp.UpperLimitPrice;
                            LowerLimitPrice = temp.LowerLimitPrice;

                            Bid = temp.Bid;
                            Ask = temp.Ask;
                            PriceRef = temp.YClosedPrice;
                            ChangeRef = temp.ReferencePrice;
                            Opened = temp.OpeningPrice;

                            TradeVolume = temp.TradeVolume;

                            string ChangeType = Common.GetQuotePreferenceSetting(temp.Symbol, "CHANGE");
                            if (ChangeType != "0" && ChangeType != "1" && ChangeType != "2")
                            {
                                ChangeType = "1";
                            }

                            Change = long.MinValue;
                            // Unlike the stock and futures branches, options apply the preference
                            // directly, with no underlying lookup.
                            if (ChangeType == "0")
                            {
                                if (temp.TradingPrice != long.MinValue && temp.YClosedPrice != long.MinValue)
                                {
                                    Change = temp.TradingPrice - temp.YClosedPrice;
                                }
                            }
                            else if (ChangeType == "1")
                            {
                                Change = temp.Change;
                            }
                            else if (ChangeType == "2")
                            {
                                if (temp.TradingPrice != long.MinValue && temp.OpeningPrice != long.MinValue)
                                {
                                    Change = temp.TradingPrice - temp.OpeningPrice;
                                }
                            }

                            BidVolume = temp.BidVolume;
                            AskVolume = temp.AskVolume;

                            getPRIADJ = TCoreAPI.Util.GetInstrumentInfo(Symbol).SetPRIADJ;//對應Rule_SetPRIADJ.cs

                            // An empty expiration date leaves Endtime empty, so the Substring
                            // calls below never see an empty string.
                            if (TCoreAPI.Util.GetExpirationDate(temp.Symbol) == "")
                            {
                                Endtime = "";
                            }
                            else
                            {
                                string _EndDate = TCoreAPI.Util.GetExpirationDate(temp.Symbol);
                                // The expiry is an 8-digit year-month-day string that gets slashes
                                // inserted. A shorter string throws, the option branch's catch
                                // logs it, and the fields not yet read stay empty.
                                Endtime = _EndDate.Substring(0, 4) + "/" + _EndDate.Substring(4, 2) + "/" + _EndDate.Substring(6, 2);
                            }

                            // CallPut is passed through as the feed's text, with no mapping.
                            CallPut = temp.CallPut;
                            // A missing strike shows as empty, not as a converted sentinel.
                            StrikePrice = temp.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(temp.Symbol, temp.StrikePrice);
                            // Option settlement follows the futures rule: the previous settlement
                            // is the reference price.
                            SettlementPrice = temp.SettlementPrice;
                            PreSettlementPrice = temp.ReferencePrice;
                            // The feed's Future field becomes the row link for markets other than
                            // SSE, SZSE and CFFEX.
                            future = temp.Future;
                            Underlying = temp.Underlying;
                            // Falls back to the instrument table when the quote carries no
                            // underlying.
                            if (string.IsNullOrEmpty(Underlying))
                            {
                                Underlying = TCoreAPI.Util.GetUnderlying(temp.Symbol);
                            }
                            // Only a non-empty style is taken. Together with the check at the row
                            // write, a known style is never cleared by a quote without one.
                            if (temp.OptionStyle != "")
                            {
                                OptionStyle = temp.OptionStyle;
                            }
                            try
                            {
                                FilledTime = string.Format("{0:00}:{1:00}:{2:00}", temp.FilledTime / 10000 % 100, temp.FilledTime / 100 % 100, temp.FilledTime % 100);
                                FilledTime = DateTime.SpecifyKind(DateTime.Parse(TimeOfQuote + " " + FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");    //傳回本地時間
                            }
                            catch (Exception err)
                            {
                                FilledTime = "";
                            }
                        }
                        catch (Exception err)
                        {
                             Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                        }
                        break;
                    default:
                        return;
                }

                // Symbol stays empty when the cast in the switch failed, so a failed quote updates
                // nothing.
                if (Symbol != "")
                {                    
                    // Only the first quote object per symbol is cached.
                    if (!dict_quoteData.ContainsKey(Symbol))
                    {
                        dict_quoteData[Symbol] = QuoteData;
                    }

                    // A non-null positionData skips the whole position refresh; only the cache
                    // above is touched.
                    if(positionData == null)
                    {
                        // Iterates a copy, because a List changed during foreach throws.
                        List<PositionData> list = Common.list_all_position.ToList();
                        // Rows added to the shared list after this snapshot wait for the next
                        // quote of their symbol.
                        foreach (PositionData data in list)
                        {                         
                            // Each row has its own guard, so one bad row is logged and the rest
                            // still update.
                            try
                            {

                                // Rows whose "BrokerID-Account" key is not in Common.accountMap
                                // are skipped.
                                var allBrokerAccounts = Common.accountMap.Keys.ToList();
                                // For example, BrokerID "B1" and Account "123" form the key
                                // "B1-123", which must exist in Common.accountMap for the row to
                                // update.
                                if (!allBrokerAccounts.Contains(data.BrokerID + "-" + data.Account))
                                    continue;

                                // A row goes through at most one branch. A match on its own symbol
                                // wins over a Future link to the same symbol.
                                if (data.Symbol == Symbol)
                                {
                                    // The row keeps the first quote object it was given, like the
                                    // per-symbol cache above.
                                    if (data.QuoteData == null)
                                    {
                                        data.QuoteData = QuoteData;
                                    }

                                    // Future is worked out only while it is empty. Once it is set
                                    // to a symbol it is never recomputed. If the result is empty,
                                    // it is tried again on the row's next quote.
                                    if (data.Future == null || data.Future == "")
                                    {
                                        // The market is the third dot-separated part of the
                                        // symbol. A symbol with fewer parts throws here, and that
                                        // row is logged and skipped. For SSE, SZSE and CFFEX the
                                        // linked contract is the option's underlying; other
                                        // markets use the feed's Future field.
                                        string market = data.Symbol.Split('.')[2];
                                        // For example, a symbol "A.B.SSE.D" splits into four
                                        // parts, and index 2 gives "SSE".
                                        if (market == "SSE" || market == "SZSE" || market == "CFFEX")
                                        {
                                            data.Future = Underlying;
                                        }
                                        else
                                        {
                                            data.Future = future;
                                        }

                                        // An empty link means no contract was found, so nothing is
                                        // subscribed or copied.
                                        if (data.Future != "")
                                        {
                                            // Each linked futures symbol is subscribed only once,
                                            // tracked by m_subSymbolList. When it is already
                                            // subscribed, its values are copied from the first row
                                            // that either is that contract or already shows it, so
                                            // this row fills in before the next futures quote.
                                            if (!m_subSymbolList.Contains(data.Future))
                                            {
                                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Future);
                                                // The symbol is recorded right after subscribing, so
                                                // the next row linked to the same contract goes to
                                                // the copy branch instead of subscribing twice.
                                                m_subSymbolList.Add(data.Future);
                                            }
                                            else
                                            {
                                                // A fresh snapshot is walked, so rows updated
                                                // earlier in this same pass can already be copied
                                                // from.
                                                foreach (PositionData other in Common.list_all_position.ToList())
                                                {
                                                    // Non-null Change and ChangePercent mean the
                                                    // contract's own row has been through a quote,
                                                    // because the match branch always writes both.
                                                    if (other.Symbol == data.Future && other.Change != null && other.ChangePercent != null)
                                                    {
                                                        data.FutureName = other.ProductName;
                                                        data.FutureTradingPrice = other.TradingPrice;
                                                        data.FutureSettlementPrice = other.SettlementPrice;
                                                        data.FuturePrevSettlementPrice = other.PrevSettlementPrice;
                                                        data.FutureChange = other.Change;
                                                        data.FutureChangePercent = other.ChangePercent;
                                                        data.ColorFuture = other.ColorTrade;
                                                        if (data.SecurityName == null || data.SecurityName == "")
                                                        {
                                                            data.SecurityName = other.SecurityName;
                                                        }
                                                        break;
                                                    }
                                                    // A sibling row that already shows this future is an
                                                    // equal source when the contract is not held as its
                                                    // own row.
                                                    if (other.Future == data.Future && other.FutureChange != null && other.FutureChangePercent != null)
                                                    {
                                                        data.FutureName = other.FutureName;
                                                        data.FutureTradingPrice = other.FutureTradingPrice;
                                                        data.FutureSettlementPrice = other.FutureSettlementPrice;
                                                        data.FuturePrevSettlementPrice = other.FuturePrevSettlementPrice;
                                                        data.FutureChange = other.FutureChange;
                                                        data.FutureChangePercent = other.FutureChangePercent;
                                                        data.ColorFuture = other.ColorFuture;
                                                        if (data.SecurityName == null || data.SecurityName == "")
                                                        {
                                                            data.SecurityName = other.SecurityName;
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Raw integer prices are turned into display text for each
                                    // symbol; data.Symbol equals Symbol in this branch.
                                    data.TradingPrice = Util.ConvertToDisplay(data.Symbol, TradePrice);
                                    data.UpperLimitPrice = Util.ConvertToDisplay(data.Symbol, UpperLimitPrice);
                                    data.LowerLimitPrice = Util.ConvertToDisplay(data.Symbol, LowerLimitPrice);
                                    data.ReferencePrice = Util.ConvertToDisplay(data.Symbol, ReferencePrice);
                                    // For stocks both settlement values are 0 from the start of
                                    // the method, so these columns show whatever the conversion
                                    // makes of 0.
                                    data.SettlementPrice = Util.ConvertToDisplay(data.Symbol, SettlementPrice);
                                    data.PrevSettlementPrice = Util.ConvertToDisplay(data.Symbol, PreSettlementPrice);

                                    CalculatePL(data);
                                    SendTotalPLToMargin(data.BrokerID + "-" + data.Account);
                                    // _numShowTradingPrice ends up equal to TradePrice, including
                                    // long.MinValue when the trade price is missing.
                                    long _numShowTradingPrice = 0;
                                    // TradePrice is reparsed unchanged; a missing trade price
                                    // shows as an empty string.
                                    long.TryParse(TradePrice.ToString(), out _numShowTradingPrice);
                                    if (TradePrice != Int64.MinValue)
                                        data.ShowTradingPrice = Util.ConvertToDisplay2(Symbol, _numShowTradingPrice, true, 0);
                                    else
                                        data.ShowTradingPrice = "";

                                    // The comparison of changed digits below works on the shown
                                    // price text, not on the raw value.
                                    string newTradingPrice = data.ShowTradingPrice;
                                    string newTradingPriceShow = "";

                                    long _oldPrice = 0;
                                    
                                    long _newPrice = _numShowTradingPrice;
                                    int ColorTrade2 = -1;
                                    // Direction colours: 1 for up, 2 for down. -1 leaves the row's
                                    // previous colour in place. Only positive prices are stored in
                                    // Common.dict_symbol_tradingPrice and compared.
                                    if (_newPrice > 0)
                                    {
                                        // On a symbol's first positive price there is no stored
                                        // value, so neither a colour nor a tail is set. The price
                                        // is stored for the next tick.
                                        if (Common.dict_symbol_tradingPrice.TryGetValue(data.Symbol, out _oldPrice))
                                        {
                                            // Example: a stored 10125 and a new 10150 give +25 and
                                            // colour 1; a new 10100 gives -25 and colour 2; an
                                            // equal price keeps -1.
                                            long _check = _newPrice - _oldPrice;
                                            if (_check > 0)
                                                ColorTrade2 = 1;
                                            else if (_check < 0)
                                                ColorTrade2 = 2;

                                            // Only a real move produces a tail. An unchanged price
                                            // leaves newTradingPriceShow empty, and the check
                                            // below then clears the highlight.
                                            if (_check != 0)
                                            {
                                                string oldTradePrice = _oldPrice == Int64.MinValue ? "" : Util.ConvertToDisplay2(data.Symbol, _oldPrice, true, 0);

                                                // Marks only the changed tail of the new price for
                                                // highlighting. Old "101.25" and new "101.50" have
                                                // the same length and first differ at index 4, so
                                                // the tail is "50". If the lengths differ, the whole
                                                // new string is used. If the two display strings are
                                                // equal even though the raw prices differ, j stays
                                                // -1 and no tail is shown.
                                                int nowl = newTradingPrice.Length;
                                                int oldl = oldTradePrice.Length;
                                                int j = -1;
                                                if (nowl == oldl)
                                                {
                                                    char[] c_new = newTradingPrice.ToArray();
                                                    char[] c_old = oldTradePrice.ToArray();
                                                    for (int i = 0; i < nowl; i++)
                                                    {
                                                        if (c_new[i] != c_old[i])
                                                        {
                                                            j = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else j = 0;

                                                // j is 0 when the lengths differ, so the whole new
                                                // string becomes the tail.
                                                if (j >= 0)
                                                {
                                                    newTradingPriceShow = newTradingPrice.Substring(j);
                                                }
                                            }
                                        }

                                        // Stores the new price even when it did not change, so the
                                        // next tick compares against it.
                                        Common.dict_symbol_tradingPrice[data.Symbol] = _newPrice;
                                    }

                                    // A tail that is not the end of the shown price would
                                    // highlight the wrong digits, so it is dropped.
                                    if (newTradingPriceShow != "" && !newTradingPrice.EndsWith(newTradingPriceShow))
                                    {
                                        newTradingPriceShow = "";
                                    }

                                    // Every other row of the same symbol gets the same tail and
                                    // direction colour. Each is then checked against its own shown
                                    // price.
                                    if (newTradingPriceShow != "") //是 正常 update , 目前跟上隻的一樣 
                                    {
                                        data.TradingPriceChange = newTradingPriceShow;

                                        //to 所有其他同 trading price 和 change 我會抓到其他 20150612
                                        for (int i = 0; i < Common.positionDatas.Count; i++)
                                        {
                                            // Siblings come from Common.positionDatas, not from
                                            // the snapshot this loop walks, and the current row is
                                            // excluded by reference.
                                            PositionData data2 = Common.positionDatas[i];
                                            if (data2.Symbol == data.Symbol && data2 != data)
                                            {
                                                data2.TradingPriceChange = newTradingPriceShow;
                                                // A colour of -1 leaves each sibling's previous
                                                // colour unchanged.
                                                if (ColorTrade2 >= 0)
                                                    data2.ColorTrade2 = ColorTrade2;

                                                // An empty shown price or an empty tail clears the
                                                // sibling's highlight.
                                                if (data2.ShowTradingPrice != "" && data2.TradingPriceChange != "")
                                                {
                                                    if (!data2.ShowTradingPrice.EndsWith(data2.TradingPriceChange))
                                                    {
                                                        data2.TradingPriceChange = "";
                                                    }
                                                }
                                                else
                                                {
                                                    data2.TradingPriceChange = "";
                                                }
                                            }
                                        }


                                    }

                                    // Clears a stale highlight left over from an earlier tick.
                                    if (data.ShowTradingPrice != "" && data.TradingPriceChange != "")
                                    {
                                        if (!data.ShowTradingPrice.EndsWith(data.TradingPriceChange))
                                        {
                                            data.TradingPriceChange = "";
                                        }
                                    }
                                    else
                                    {
                                        data.TradingPriceChange = "";
                                    }

                                    // These defaults stand when the change is missing: "-" for the
                                    // value and "0.00%" for the percent.
                                    string _Change = "-";
                                    string _ChangePercent = "0.00%";
                                    // Same normalisation as in the switch, so the change value and
                                    // its percent use the same base.
                                    string _ChangeType = Common.GetQuotePreferenceSetting(Symbol, "CHANGE");
                                    if (_ChangeType != "0" && _ChangeType != "1" && _ChangeType != "2")
                                    {
                                        _ChangeType = "1";
                                    }

                                    if (Change != Int64.MinValue)//如果Change沒數字代表為空白或全符號如：＊
                                    {
                                        // A negative change shows "▼" with the absolute value, a
                                        // positive one "▲", and zero shows empty. The percent
                                        // divides by the base chosen by the preference and stays
                                        // "0.00%" when that base is missing.
                                        _Change = Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(Change))) : Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(Symbol, Change)) : "";

                                        // The percent base follows the same preference that chose
                                        // the change in the switch, so value and percent stay
                                        // consistent.
                                        if (_ChangeType == "0")
                                        {
                                            if (PriceRef != Int64.MinValue)
                                            {
                                                // Example: a change of 250 over a PriceRef of 10000
                                                // gives "2.50%". With preference "1", the same
                                                // change over a ChangeRef of 12500 gives "2.00%".
                                                _ChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)PriceRef) * 100);
                                            }
                                        }
                                        else if (_ChangeType == "1")
                                        {
                                            if (ChangeRef != Int64.MinValue)
                                            {
                                                _ChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)ChangeRef) * 100);
                                            }
                                        }
                                        else if (_ChangeType == "2")
                                        {
                                            if (Opened != Int64.MinValue)
                                            {
                                                _ChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)Opened) * 100);
                                            }
                                        }
                                    }

                                    // With no change and no volume traded yet, both change columns
                                    // are blanked instead of showing zero.
                                    if (Change == 0 && TradeVolume <= 0)
                                    {
                                         _Change = "";
                                         _ChangePercent = "";
                                    }

                                    // Both change columns are written on every quote, so a quote
                                    // with a missing change resets them to the defaults above.
                                    data.Change = _Change;
                                    data.ChangePercent = _ChangePercent;
                                    // Colour codes come from Common.getColorType; 0 is what a
                                    // missing price leaves.
                                    int ColorBid = 0;
                                        // A missing bid keeps the row's previous text but resets
                                        // the colour to 0; ask works the same way.
                                        if (Bid != Int64.MinValue)  //買價
                                        {
                                            data.Bid = Util.ConvertToDisplay(data.Symbol, Bid);
                                            // The bid is coloured against the reference price and
                                            // both limits, which are the same inputs used for the
                                            // ask, trade, mid and average price.
                                            ColorBid = Common.getColorType(1, Bid, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                        }
                                    data.ColorBid = ColorBid;

                                    int ColorAsk = 0;
                                        if (Ask != Int64.MinValue)   //賣價
                                        {
                                            data.Ask = Util.ConvertToDisplay(data.Symbol, Ask);
                                            ColorAsk = Common.getColorType(1, Ask, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                        }
                                    data.ColorAsk = ColorAsk;

                                    int ColorTrade = 0;
                                    // The trade colour is recomputed on every quote against the
                                    // reference and limit prices, with no check for a missing
                                    // price here.
                                    ColorTrade = Common.getColorType(1, TradePrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    data.ColorTrade = ColorTrade;

                                    // ColorTrade2 is written only when the price moved against the
                                    // stored one, while ColorTrade is always written.
                                    if (ColorTrade2 >= 0)
                                        data.ColorTrade2 = ColorTrade2;

                                    // The mid colour falls back to 0 whenever any of the three
                                    // prices is missing, but the row's previous Mid text is kept.
                                    int ColorMid = 0;
                                    // Mid is computed only when bid, ask and trade are all
                                    // present. It is built from the display strings, then
                                    // converted back to raw units for the colour check.
                                    if (Ask != Int64.MinValue && Bid != Int64.MinValue && TradePrice != Int64.MinValue)
                                    {
                                        // The display strings just written to the row are used, so
                                        // the mid is worked out at display precision.
                                        string Mid = Util.CalcMidPrice(data.Symbol, data.Bid.ToString(), data.Ask.ToString(), data.TradingPrice.ToString());
                                        data.Mid = Mid;
                                        // Converting back to raw units lets the mid go through the
                                        // same colour rule as bid, ask and trade.
                                        long midTrade = Util.ConvertToTrade(Symbol, Mid);
                                        ColorMid = Common.getColorType(1, midTrade, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    }
                                    data.ColorMid = ColorMid;

                                    int ColorSettlementPrice = 0;
                                    // Settlement columns are refreshed only when the displayed
                                    // settlement price is non-empty and not "-". Otherwise only
                                    // the colour is reset to 0.
                                    if (data.SettlementPrice != null && data.SettlementPrice != "-" && data.SettlementPrice != "")
                                    {
                                        // The percent stays "0.00%" when the chosen base is
                                        // missing, and the change text stays empty.
                                        string _SettlementPriceChange = "";
                                        string _SettlementPriceChangePercent = "0.00%";
                                        long _PriceChange = 0;

                                        // The settlement difference and colour use the same base
                                        // as the change preference. A zero difference shows "-".
                                        if (_ChangeType == "0")
                                        {
                                            ColorSettlementPrice = Common.getColorType(1, SettlementPrice, PriceRef, UpperLimitPrice, LowerLimitPrice);
                                            // Example with preference "0": a settlement of 10100
                                            // and a PriceRef of 10000 give _PriceChange 100, shown
                                            // as "▲" plus the display form of 100; equal prices
                                            // give "-".
                                            _PriceChange = PriceRef == Int64.MinValue ? Int64.MinValue : SettlementPrice - PriceRef;
                                            if (_PriceChange == 0)
                                            {
                                                _SettlementPriceChange = "-";
                                            }
                                            else if (_PriceChange != Int64.MinValue)
                                            {
                                                _SettlementPriceChange = _PriceChange < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(_PriceChange))) : _PriceChange > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(Symbol, _PriceChange)) : "";
                                            }
                                        }
                                        else if (_ChangeType == "1")
                                        {
                                            ColorSettlementPrice = Common.getColorType(1, SettlementPrice, ChangeRef, UpperLimitPrice, LowerLimitPrice);
                                            _PriceChange = ChangeRef == Int64.MinValue ? Int64.MinValue : SettlementPrice - ChangeRef;
                                            if (_PriceChange == 0)
                                            {
                                                _SettlementPriceChange = "-";
                                            }
                                            else if (_PriceChange != Int64.MinValue)
                                            {
                                                _SettlementPriceChange = _PriceChange < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(_PriceChange))) : _PriceChange > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(Symbol, _PriceChange)) : "";
                                            }
                                        }
                                        else if (_ChangeType == "2")
                                        {
                                            ColorSettlementPrice = Common.getColorType(1, SettlementPrice, Opened, UpperLimitPrice, LowerLimitPrice);
                                            _PriceChange = Opened == Int64.MinValue ? Int64.MinValue : SettlementPrice - Opened;
                                            if (_PriceChange == 0)
                                            {
                                                _SettlementPriceChange = "-";
                                            }
                                            else if (_PriceChange != Int64.MinValue)
                                            {
                                                _SettlementPriceChange = _PriceChange < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(_PriceChange))) : _PriceChange > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(Symbol, _PriceChange)) : "";
                                            }
                                        }

                                        // The settlement change text is replaced on every quote
                                        // where the settlement display is present.
                                        data.SettlementPriceChange = _SettlementPriceChange;
                                        // The percent always divides by ReferencePrice, whatever
                                        // the preference; a zero reference shows a full-width
                                        // dash.
                                        if (ReferencePrice == 0)
                                        {
                                            _SettlementPriceChangePercent = "－";
                                        }
                                        else if (_PriceChange != Int64.MinValue)
                                        {
                                            // Example: a _PriceChange of 100 over a ReferencePrice
                                            // of 10000 gives "1.00%", even when the difference was
                                            // taken against PriceRef or Opened.
                                            _SettlementPriceChangePercent = string.Format("{0:0.00}%", (double)_PriceChange / (double)ReferencePrice * 100);
                                        }
                                        
                                        data.SettlementPriceChangePercent = _SettlementPriceChangePercent;
                                    }
                                    // This is written on every quote, so a row without a
                                    // settlement display falls back to colour 0.
                                    data.ColorSettlementPrice = ColorSettlementPrice;

                                    // Limit-price colours are fixed codes, 3 for the upper limit
                                    // and 4 for the lower.
                                    data.ColorUpper = 3;
                                    data.ColorLower = 4;
                                    long avgPrice = data.AvgPrice;
                                    // The average price keeps its own raw value and is only
                                    // recoloured here, against this quote's reference and limits.
                                    int ColorAvgPrice = Common.getColorType(1, avgPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    data.ColorAvgPrice = ColorAvgPrice;

                                    // Stocks and futures pass an empty CallPut, which clears the
                                    // column on each of their quotes.
                                    data.CallPut = CallPut;
                                    // The expiry is filled only while the row has none. Filling it
                                    // queues a refresh of UserControl5.view on this control's
                                    // dispatcher at background priority, so the view re-sorts and
                                    // filters on the UI thread.
                                    if (data.EndDate == null || data.EndDate == "")  //EndDate可能會變，所以重有該去KEY，一有就對應
                                    {
                                        // Stocks and futures have an empty Endtime, so their rows
                                        // keep an empty EndDate and each of their quotes queues
                                        // another view refresh.
                                        data.EndDate = Endtime;
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
                                        {
                                            try
                                            {
                                                // The view may not exist yet; this check leaves the
                                                // refresh out until it does.
                                                if (UserControl5.view != null)
                                                {
                                                    UserControl5.view.Refresh();
                                                }

                                            }
                                            catch (Exception err)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                            }

                                        }));
                                    }
                                    // Bid and ask volumes are written as received, with no check
                                    // for a missing value.
                                    data.BidVolume = BidVolume;
                                    data.AskVolume = AskVolume;
                                    // StrikePrice is empty for stocks, for futures and for options
                                    // with no strike.
                                    data.StrikePrice = StrikePrice;
                                    // Security is overwritten on every quote, unlike the name and
                                    // style below.
                                    data.Security = Security;
                                    // An empty name from the feed does not overwrite a known one.
                                    if (SecurityName != "")
                                        data.SecurityName = SecurityName;

                                    // An empty style keeps the row's previous one, the same rule
                                    // as for the name.
                                    if (OptionStyle != "")
                                    {
                                        data.OptionStyle = OptionStyle;
                                    }
                                }
                                else if (data.Future != null && data.Future == Symbol)  //考慮可以單獨讀到期貨報價
                                {
                                    // Only the Future columns and, when empty, the name change
                                    // here. The row's own price and change columns wait for quotes
                                    // of its own symbol.
                                    data.FutureName = Util.GetProductShowName(Symbol);
                                    data.FutureTradingPrice = Util.ConvertToDisplay(Symbol, TradePrice);
                                    data.FutureSettlementPrice = Util.ConvertToDisplay(Symbol, SettlementPrice);
                                    data.FuturePrevSettlementPrice = Util.ConvertToDisplay(Symbol, PreSettlementPrice);

                                    // A row with no name takes the quoted contract's name,
                                    // whatever that name is.
                                    if (((data.SecurityName == null || data.SecurityName == "")) && (SecurityName != "" || SecurityName != null))
                                    {
                                        data.SecurityName = SecurityName;
                                    }

                                    // The futures' own CHANGE preference picks the colour and
                                    // percent base. It is not normalised here, so an unknown value
                                    // leaves colour 0 and "0.00%".
                                    string FutureChange = Common.GetQuotePreferenceSetting(data.Future, "CHANGE");

                                    // Empty when the change is missing or zero; otherwise an arrow
                                    // and the absolute change in the contract's display form.
                                    string _FutureChange = "";
                                    if (Change != Int64.MinValue)
                                    {
                                        _FutureChange = Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(Change))) : Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(Symbol, Change)) : "";
                                    }

                                    data.FutureChange = _FutureChange;

                                    // The percent and colour keep these defaults when the change
                                    // is missing or the preference is not "0", "1" or "2".
                                    string _FutureChangePercent = "0.00%";
                                    int _ColorFuture = 0;

                                    if (Change != Int64.MinValue)
                                    {
                                        if (FutureChange == "0")
                                        {
                                            // Preference "0" colours the trade price against
                                            // yesterday's close, "1" against the reference price
                                            // and "2" against the opening price.
                                            _ColorFuture = Common.getColorType(1, TradePrice, PriceRef, UpperLimitPrice, LowerLimitPrice);
                                            if (PriceRef != Int64.MinValue)
                                            {
                                                _FutureChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)PriceRef) * 100);
                                            }
                                        }
                                        else if (FutureChange == "1")
                                        {
                                            _ColorFuture = Common.getColorType(1, TradePrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                            if (ChangeRef != Int64.MinValue)
                                            {
                                                _FutureChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)ChangeRef) * 100);
                                            }
                                        }
                                        else if (FutureChange == "2")
                                        {
                                            _ColorFuture = Common.getColorType(1, TradePrice, Opened, UpperLimitPrice, LowerLimitPrice);
                                            if (Opened != Int64.MinValue)
                                            {
                                                _FutureChangePercent = string.Format("{0:0.00}%", (Double)Change / ((Double)Opened) * 100);
                                            }
                                        }

                                    }


                                    // Both are written even when they hold the defaults, so a
                                    // missing change resets the previous percent and colour.
                                    data.FutureChangePercent = _FutureChangePercent;
                                    data.ColorFuture = _ColorFuture;
                                }
                            }
                            catch (Exception err)
                            {
                                // The feed type is logged with the error, because the same row
                                // code serves all three types.
                                Func.SystemLogger(LogStatus.ERROR, this, "SecurityType=" + SecurityType.ToString() + " " + err.Message + System.Environment.NewLine + err.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // This last catch covers failures outside the per-row and per-case guards, such as
                // taking the list snapshot.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }

        public void CalculatePL(PositionData data)
        {
            try
            {

            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }
    }
}
