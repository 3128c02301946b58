/*
 * Turns option quote notifications into display strings on the option chain's call and put rows.
 * Greeks messages and realtime messages each take their own branch. Each branch formats raw
 * integer fields (Int64.MinValue means "absent"), builds a strike key from the symbol or quote,
 * looks up the matching OptionData in Common.dict_optionDatas_call or Common.dict_optionDatas_put,
 * and writes the strings and colour codes onto it. Both branches share static state in Common: the
 * subscription list, days-left counters, the per-symbol last trading price, the hot contract and
 * hot month, the point value and the running bar-chart maximum. The realtime branch can also start
 * background threads that subscribe new symbols through TargetQuote.self or TargetQuote2.self.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using Order;

namespace OptionTrader
{
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Handles every quote notification, but only option greeks and option realtime messages
        /// are acted on; other combinations fall through with no effect. QuoteData is cast to the
        /// concrete type that DataType implies, so a mismatched payload throws and is logged by the
        /// outer catch.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Any exception is logged here and the rest of that notification is dropped. This
            // covers failed casts, short symbols when indexing split parts, and an unknown bar
            // property name. One malformed message therefore never reaches the caller.
            try
            {
//*****************************************************************************
// Filter the quote notification for screen display

                if (DataType == (int)TCQuoteWrapperAPILib.DATA_BINARY.DATA_OPTION_GREEKS) //option greeks
                {
                    // Greeks messages for security types other than options are ignored.
                    if (SecurityType == (int)TCQuoteWrapperAPILib.SECURITY_TYPE.SECURITY_TYPE_OPTION)
                    {
                        // Only reached for option greeks, so the cast to OptionGreeks matches the
                        // payload.
                        TCQuoteWrapperAPILib.OptionGreeks quote = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                        // Greeks whose type string begins with Common.TCoreGreeksType are skipped
                        // entirely. A null GreeksType is not skipped and goes on to normal
                        // processing.
                        if ((quote.GreeksType != null) &&
                            quote.GreeksType.StartsWith(Common.TCoreGreeksType))
                        {
                            // Returning here leaves every row and every day counter untouched for
                            // this message.
                            return;
                        }

                        //not sub symbol quote
                        if (!Common.list_sub_symbols.Contains(quote.Symbol))
                        {
                            // A greeks message for a symbol not in Common.list_sub_symbols is
                            // logged and also unsubscribed. The realtime branch below only logs
                            // and returns.
                            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "[QuoteAPI_OnQuoteData] DATA_OPTION_GREEKS Symbol not in list");
                            // UnSubQuote takes a list, so the single symbol is wrapped in a
                            // one-element list.
                            UnSubQuote(new List<string>() { quote.Symbol });
                            return;
                        }
                        // GetGreeksValue returns Int64.MinValue for a field treated as absent, so
                        // the stored day count changes only when the message carries TDate.
                        if (quote.GetGreeksValue("TDate") != Int64.MinValue)
                        {
                            // Worked example: a TDate of 15 becomes 14 after the decrement. It is
                            // stored and SetLeftDay is called only if 14 differs from the current
                            // Common.left_day_option_TDate.
                            int _left_day_option_TDate = (int)quote.GetGreeksValue("TDate");
                            _left_day_option_TDate -= 1;
                            // The comparison uses the decremented value before clamping. A raw 0
                            // gives -1, which never equals a stored 0, so SetLeftDay runs again
                            // each time such a message arrives.
                            if (Common.left_day_option_TDate != _left_day_option_TDate)
                            {
                                TCoreAPI.Logger.Debug(this, "[QuoteAPI_OnQuoteData] change TDate=" + _left_day_option_TDate.ToString() + " symbol=" + quote.Symbol);
                                Common.left_day_option_TDate = _left_day_option_TDate;
                                // Clamps the stored count so it never goes below zero. Example:
                                // raw 0 → -1 → stored 0.
                                Common.left_day_option_TDate = Math.Max(0, Common.left_day_option_TDate);
                                SetLeftDay();
                            }
                        }
                        // CalendarDays follows the same rule as TDate but updates
                        // Common.left_day_option. Both counters feed the same SetLeftDay call.
                        if (quote.GetGreeksValue("CalendarDays") != Int64.MinValue)
                        {
                            // Example: CalendarDays 30 becomes 29 and is compared with the stored
                            // value.
                            int _left_day_option = (int)quote.GetGreeksValue("CalendarDays");
                            _left_day_option -= 1;
                            if (Common.left_day_option != _left_day_option)
                            {
                                TCoreAPI.Logger.Debug(this, "[QuoteAPI_OnQuoteData] change CalendarDays=" + _left_day_option.ToString()+" symbol="+ quote.Symbol);
                                Common.left_day_option = _left_day_option;
                                // As with TDate, the stored calendar count is floored at zero.
                                Common.left_day_option = Math.Max(0, Common.left_day_option);
                                SetLeftDay();
                            }
                        }

                        // The raw integer is divided by 10000000000 and rounded away from zero to
                        // Common.frac_HV places; an absent value shows as "-". Example: HV_W4 =
                        // 2534500000, frac_HV = 2 → 0.25345 → "0.25".
                        string HV20 = (quote.HV_W4 == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(quote.HV_W4 / (decimal)10000000000, Common.frac_HV, MidpointRounding.AwayFromZero));

                        // Implied volatility is also divided by Common.iv_multiple. Example:
                        // ImpVol 3000000000, iv_multiple 1, frac_IV 2 → "0.30". A zero iv_multiple
                        // throws here and the outer catch drops the whole message.
                        string IV = (quote.ImpVol == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(quote.ImpVol / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                        // PreIV is always reassigned below, either to a formatted number or to
                        // "-".
                        string PreIV = "";

                        // A per-symbol preference picks the source of the previous implied
                        // volatility.
                        string IV_CHANGE = Common.GetQuotePreferenceSetting(quote.Symbol, "IV_CHANGE");
                        // Any value other than "0" or "1", including an empty or missing setting,
                        // is treated as "1".
                        if ((IV_CHANGE != "1") && (IV_CHANGE != "0")) IV_CHANGE = "1";
                        // With "1", the previous IV comes from quote.PreImpVol.
                        if (IV_CHANGE == "1")
                        {
                            PreIV = (quote.PreImpVol == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(quote.PreImpVol / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                        }
                        else
                        {
                            // With "0", the previous IV comes from the greeks field
                            // "YCloseImpVol", with the same scaling and rounding as IV.
                            Int64 _YCloseImpVol = quote.GetGreeksValue("YCloseImpVol");
                            PreIV = (_YCloseImpVol == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(_YCloseImpVol / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                        }

                        // Delta uses the same scaling and is also divided by Common.delta_multiple
                        // before rounding to Common.frac_Delta places.
                        string Delta = (quote.Delta == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round(quote.Delta / (decimal)10000000000 / Common.delta_multiple, Common.frac_Delta, MidpointRounding.AwayFromZero));

                        // Gamma, Theta, Vega and Rho are divided by 10000000000 only, with no
                        // multiple, each rounded to its own frac_ setting.
                        string Gamma = (quote.Gamma == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_Gamma.ToString() + "}", Math.Round(quote.Gamma / (decimal)10000000000, Common.frac_Gamma, MidpointRounding.AwayFromZero));
                        // The explicit decimal cast on Theta gives the same result as the implicit
                        // long-to-decimal promotion used on the neighbouring lines.
                        string Theta = (quote.Theta == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_Theta.ToString() + "}", Math.Round((decimal)quote.Theta / (decimal)10000000000, Common.frac_Theta, MidpointRounding.AwayFromZero));
                        string Vega = (quote.Vega == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_Vega.ToString() + "}", Math.Round(quote.Vega / (decimal)10000000000, Common.frac_Vega, MidpointRounding.AwayFromZero));
                        string Rho = (quote.Rho == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_Rho.ToString() + "}", Math.Round(quote.Rho / (decimal)10000000000, Common.frac_Rho, MidpointRounding.AwayFromZero));

                        // BIV and SIV use exactly the IV scaling, so they line up with IV in the
                        // same column format.
                        string BIV = (quote.BIV == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(quote.BIV / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                        string SIV = (quote.SIV == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(quote.SIV / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));

                        // CPIV arrives as a string rather than an Int64, so it is parsed first;
                        // anything unparsable, including an empty string, shows as "-".
                        string tmpCPIV = quote.GetGreeksString("CPIV");
                        decimal outCPIV = 0;
                        if (decimal.TryParse(tmpCPIV, out outCPIV))
                        {
                            // This rounding uses the default midpoint mode (to even), unlike the
                            // away-from-zero rounding elsewhere. Example: 0.125 at 2 places gives
                            // 0.12, not 0.13.
                            tmpCPIV = String.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(outCPIV / (decimal)10000000000 / Common.iv_multiple, Common.frac_IV));
                        }
                        else
                            tmpCPIV = "-";

                        // These five values are fetched by name; any that is absent becomes "-" in
                        // the strings below.
                        Int64 _LR = quote.GetGreeksValue("LR");
                        Int64 _RealLR = quote.GetGreeksValue("RealLR");
                        Int64 _OPR = quote.GetGreeksValue("OPR");
                        Int64 _ROI = quote.GetGreeksValue("ROI");
                        Int64 _BER = quote.GetGreeksValue("BER");


                        // All five ratios use Common.frac_HV for their decimal places, not a
                        // setting of their own.
                        string Leverage = (_LR == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(_LR / (decimal)10000000000, Common.frac_HV, MidpointRounding.AwayFromZero));
                        // RealLR is divided by a further 100. Example: RealLR 500000000000 → 50 →
                        // /100 → "0.50" at 2 places.
                        string RealLeverage = (_RealLR == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(_RealLR / (decimal)10000000000/100, Common.frac_HV, MidpointRounding.AwayFromZero));
                        // OPR, ROI and BER are multiplied by 100 after scaling. Example: OPR
                        // 523000000 → 0.0523 → "5.23".
                        string PremiumRate = (_OPR == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(_OPR / (decimal)10000000000 *100, Common.frac_HV, MidpointRounding.AwayFromZero));
                        string SellNakedRate = (_ROI == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(_ROI / (decimal)10000000000 * 100, Common.frac_HV, MidpointRounding.AwayFromZero));
                        string BreakEvenRate = (_BER == Int64.MinValue) ? "-" : String.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(_BER / (decimal)10000000000 * 100, Common.frac_HV, MidpointRounding.AwayFromZero));

                        // Margin is not rounded, and an absent value becomes "0" rather than "-".
                        string Margin = (quote.Margin != Int64.MinValue) ? (quote.Margin / (decimal)10000000000).ToString() : "0";

                        // Both numbers start at 0. A "-" fails TryParse and leaves 0, so a missing
                        // IV counts as zero in the change below.
                        decimal pre_IV = 0;
                        decimal IV_num = 0;
                        try
                        {
                            // Any "%" is stripped before parsing, in case the string carries one.
                            if (!String.IsNullOrWhiteSpace(PreIV))
                                decimal.TryParse(PreIV.Replace("%", ""), out pre_IV);
                            if (!String.IsNullOrWhiteSpace(IV))
                                decimal.TryParse(IV.Replace("%", ""), out IV_num);
                        }
                        catch (Exception exp)
                        {
                            Func.SystemLogger(Define.LogStatus.LOG_ERR, this, exp.Message + " quote.ImpVol= " + quote.ImpVol + " quote.PreImpVol= " + quote.PreImpVol );
                        }
                        // IVChange stays "-" unless PreIV parses as a number.
                        string IVChange = "-";
                        decimal out_value;
                        if (decimal.TryParse(PreIV, out out_value))
                        {
                            // Example: IV "0.30" and PreIV "0.28" give "0.02". If IV is "-" while
                            // PreIV is "0.28", the result is "-0.28" because IV_num stays 0.
                            out_value = IV_num - pre_IV;
                            IVChange = out_value.ToString();
                        }

                        // An empty string marks an absent theoretical value, which skips the
                        // tick-size rounding below.
                        string TheoVal = (quote.TheoVal != Int64.MinValue) ? (quote.TheoVal / (decimal)10000000000).ToString() : "";
                        if (TheoVal != "")
                        {
                            // ND stays -1 if looking up instrument info throws. In that case the
                            // theoretical value keeps its unrounded string.
                            int ND = -1;
                            try
                            {
                                // The decimal places for the theoretical value come from the
                                // instrument's tick size, not from a frac_ setting.
                                TCoreAPI.Util.InstrumentInfo inst_info = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol);
                                double tick_size = 0;
                                if (double.TryParse(inst_info.TickSize, out tick_size))
                                {
                                    // Example: tick 0.05 → "0.05", dot at index 1, length 4 → ND =
                                    // 2. Tick 1 → "1" → ND = 0.
                                    string tmp = tick_size.ToString();
                                    if (tmp.IndexOf('.') > 0)
                                        ND = tmp.Length - tmp.IndexOf('.') - 1;
                                    else
                                        ND = 0;
                                    // As a side effect, the digit count is stored in the shared
                                    // PLCommon.digit_len.
                                    PLCommon.digit_len = ND;
                                }
                                else
                                    ND = 2;
                            }
                            catch (Exception)
                            {
                            }

                            // Example: TheoVal "0.123456" with ND = 2 → "0.12", rounded away from
                            // zero.
                            if (ND >= 0)
                            {
                                decimal val = 0;
                                decimal.TryParse(TheoVal, out val);
                                TheoVal = String.Format("{0:F" + ND.ToString() + "}", Math.Round(val, ND, MidpointRounding.AwayFromZero));
                            }
                        }

                        // Time and intrinsic value use the symbol's display conversion; an absent
                        // value shows as an empty string, not "-".
                        string TimeValue = (quote.ExtVal == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ExtVal);
                        string InnerValue = (quote.IntVal == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.IntVal);


                        // The formatted strings are parsed back to decide colours. "-" fails to
                        // parse and stays 0.
                        decimal outDelta = 0;
                        decimal outGamma = 0;
                        decimal outTheta = 0;
                        decimal outVega = 0;
                        decimal outRho = 0;
                        decimal.TryParse(Delta, out outDelta);
                        decimal.TryParse(Gamma, out outGamma);
                        decimal.TryParse(Theta, out outTheta);
                        decimal.TryParse(Vega, out outVega);
                        decimal.TryParse(Rho, out outRho);

                        //1:red 2.green, normal black
                        int color_delta = (outDelta == 0) ? 0 : (outDelta > 0) ? 1 : 2;
                        int color_gamma = (outGamma == 0) ? 0 : (outGamma > 0) ? 1 : 2;
                        int color_theta = (outTheta == 0) ? 0 : (outTheta > 0) ? 1 : 2;
                        int color_vega = (outVega == 0) ? 0 : (outVega > 0) ? 1 : 2;
                        int color_rho = (outRho == 0) ? 0 : (outRho > 0) ? 1 : 2;

                        // The symbol is split on dots. Part 5 gives call/put and part 6 the
                        // strike. A symbol with fewer than seven parts throws and is handled by
                        // the outer catch.
                        string[] split_Symbol = quote.Symbol.Split('.');
                        string putCall = split_Symbol[5];
                        string tmpSTR = split_Symbol[6];
                        // A strike written with a decimal point spills into part 7, so the two
                        // parts are joined again. Example: parts "2" and "5" → "2.5".
                        if (split_Symbol.Length > 7)
                            tmpSTR = split_Symbol[6] + "." + split_Symbol[7];
                        string pri_adj = "";
                        // pri_adj is the first entry of Common.SetPRIADJ that part 3 ends with.
                        // The order of entries decides the match when several could apply.
                        foreach (string checkStr in Common.SetPRIADJ)
                        {
                            if (split_Symbol[3].EndsWith(checkStr))
                            {
                                pri_adj = checkStr;
                                break;
                            }
                        }

                        // The adjustment suffix is appended to the strike only when part 2 is
                        // "SSE" or "SZSE". The realtime branch builds its key from StrikePrice +
                        // SetPRIADJ, so both must produce the same key to hit the same row.
                        string checkSTrikePrice = tmpSTR;
                        string type = quote.Symbol.Split('.')[2];
                        if (type == "SSE" || type == "SZSE")
                        {
                            checkSTrikePrice += pri_adj;
                        }
                        // Common.GetStrikePrice turns the strike text into the decimal key of the
                        // row dictionaries.
                        decimal key = Common.GetStrikePrice(checkSTrikePrice);
                        OptionData tmpData = null;
                        // The side match ignores case and accepts "c"/"call" or "p"/"put". Any
                        // other value leaves tmpData null and nothing is written.
                        if (putCall.ToLower() == "c" || putCall.ToLower() == "call")
                        {
                            if (Common.dict_optionDatas_call.ContainsKey(key))
                                tmpData = Common.dict_optionDatas_call[key];
                        }
                        else if (putCall.ToLower() == "p" || putCall.ToLower() == "put")
                        {
                            if (Common.dict_optionDatas_put.ContainsKey(key))
                                tmpData = Common.dict_optionDatas_put[key];
                        }
                        // Rows are only updated here, never created, so a symbol without a
                        // prepared row is silently ignored.
                        if (tmpData != null)
                        {
                            tmpData.HV20 = HV20;
                            tmpData.IV = IV;
                            tmpData.Delta = Delta;
                            tmpData.Gamma = Gamma;
                            tmpData.Theta = Theta;
                            tmpData.Vega = Vega;
                            tmpData.Rho = Rho;
                            tmpData.Theory = TheoVal;
                            tmpData.TimeValue = TimeValue;
                            tmpData.InnerValue = InnerValue;
                            tmpData.BIV = BIV;
                            tmpData.SIV = SIV;
                            // The combined CPIV string goes into CIV for calls and PIV for puts;
                            // the other side's field is left as it was.
                            if (putCall.ToLower() == "c" || putCall.ToLower() == "call")
                            {
                                tmpData.CIV = tmpCPIV;
                            }
                            else if (putCall.ToLower() == "p" || putCall.ToLower() == "put")
                            {
                                tmpData.PIV = tmpCPIV;
                            }
                            tmpData.PreIV = PreIV;
                            tmpData.Margin = Margin;
                            tmpData.IVChange = IVChange;
                            tmpData.ColorDelta = color_delta;
                            tmpData.ColorGamma = color_gamma;
                            tmpData.ColorTheta = color_theta;
                            tmpData.ColorVega = color_vega;
                            tmpData.ColorRho = color_rho;

                            // The five ratio strings taken from the greeks message are written
                            // only when Common.IsM2 is set. Otherwise the realtime branch computes
                            // its own versions.
                            if (Common.IsM2)
                            {
                                tmpData.Leverage = Leverage;
                                tmpData.RealLeverage = RealLeverage;
                                tmpData.PremiumRate = PremiumRate;
                                tmpData.BreakEvenRate = BreakEvenRate;
                                tmpData.SellNakedRate = SellNakedRate;
                            }

                            // The bar value is read by reflection from the property named in
                            // Common.BarValuePropertyName. An unknown name returns null from
                            // GetProperty and throws on GetValue, ending this message.
                            if (Common.BarValueShowHide == "1")
                            {
                                var barValue = tmpData.GetType().GetProperty(Common.BarValuePropertyName).GetValue(tmpData, null);
                                // A null property value is treated as "0".
                                if (barValue == null)
                                    barValue = "0";

                                // Arrows, percent signs and spaces are stripped before parsing. A
                                // down arrow flips the sign, so "▼1.25%" becomes -1.25.
                                string barS = barValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                                double barV = 0;
                                if (double.TryParse(barS, out barV))
                                {
                                    if (barValue.ToString().Contains("▼"))
                                        barV = 0 - barV;
                                    tmpData.BarValue = barV;
                                }
                                else
                                    tmpData.BarValue = 0;

                                // Common.max_barValue only ever grows. When a new absolute maximum
                                // appears, every row in both dictionaries gets it, so all bars
                                // share one scale.
                                if (Common.max_barValue < Math.Abs(barV))
                                {
                                    Common.max_barValue = Math.Abs(barV);
                                    foreach (OptionData item in Common.dict_optionDatas_call.Values)
                                    {
                                        item.MaxBarValue = Common.max_barValue;
                                    }
                                    foreach (OptionData item in Common.dict_optionDatas_put.Values)
                                    {
                                        item.MaxBarValue = Common.max_barValue;
                                    }
                                }
                            }


                            // In this mode, RealLeverage is recomputed from the row's current
                            // Leverage and Delta, replacing the value assigned just above.
                            if (Common.IsM2)
                            {
                                if (Common.is_ETF_Ver || Common.IsSSE)
                                {
                                    decimal tmp_leverage = 0;
                                    decimal tmp_delta = 0;
                                    if (tmpData.Leverage != null)
                                    {
                                        decimal.TryParse(tmpData.Leverage.Replace("%", ""), out tmp_leverage);
                                    }
                                    decimal.TryParse(tmpData.Delta, out tmp_delta);
                                    // Example: Leverage "12.50" and Delta "-0.40" → 12.50 × 0.40 →
                                    // "5.00".
                                    tmpData.RealLeverage = String.Format("{0:F2}", (tmp_leverage * Math.Abs(tmp_delta)));
                                }
                            }
                        }
                    }

                }
                else if ((DataType == (int)TCQuoteWrapperAPILib.DATA_BINARY.DATA_TYPE_REALTIME) &&
                            (SecurityType == (int)TCQuoteWrapperAPILib.SECURITY_TYPE.SECURITY_TYPE_OPTION))
                {
                    // Realtime option quotes carry prices and volumes, not greeks.
                    TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                    //not sub symbol quote
                    if (!Common.list_sub_symbols.Contains(quote.Symbol))
                    {
                        // Unlike the greeks branch, an unlisted symbol is only logged here and
                        // stays subscribed.
                        Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_REALTIME Symbol not in list");
                        return;
                    }


                    /**************************************************
                     * TradeDate Conversion
                     **************************************************/
                    string date = quote.TradeDate.ToString();
                    // On any parse failure, time becomes empty and the row's UpdateTime is
                    // blanked.
                    string time = "";
                    try
                    {
                        // An eight-digit TradeDate gets slashes inserted after the year and month
                        // digits.
                        if (date.Length >= 8)
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        // FilledTime is packed as hhmmss. Example: 93005 → hours 9, minutes 30,
                        // seconds 5 → "09:30:05".
                        time = String.Format("{0:00}:{1:00}:{2:00}",
                            ((quote.FilledTime / 10000) % 100),
                            ((quote.FilledTime / 100) % 100),
                            (quote.FilledTime % 100));

                        // The date and time are read as UTC and shown in the machine's local time.
                        // This can change the displayed date as well as the time.
                        DateTime dt = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                        DateTime localDt = dt.ToLocalTime();
                        date = localDt.ToString("yyyy/MM/dd");
                        time = localDt.ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        time = "";
                    }

                    // The point value is fetched once, and only from a quote whose SetPRIADJ is
                    // empty. If TryParse fails it stays 0 and the lookup is retried on the next
                    // such quote.
                    if ((Common.point_value == 0) && (quote.SetPRIADJ == ""))
                    {
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(quote.Symbol).PointValue, out Common.point_value);
                        Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "GetPointValue Symbol=" + quote.Symbol + " PointValue" + Common.point_value.ToString());
                    }


                    /**************************************************
                     * Process Quote
                     **************************************************/
                    string CallPut = quote.CallPut;
                    // Prices use the symbol's display conversion; an absent price becomes an empty
                    // string.
                    string StrikePrice = (quote.StrikePrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.StrikePrice);
                    string Ask = (quote.Ask == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                    string Bid = (quote.Bid == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                    // The trading price uses ConvertToDisplay2 with extra arguments. The previous
                    // price below is formatted the same way so the two strings can be compared
                    // character by character.
                    string TradingPrice = (quote.TradingPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(quote.Symbol, quote.TradingPrice, true, 0);
                    
                    // TradingPriceChange holds the tail of the price text that changed since the
                    // last trade. -1 for the colour means "leave the row's colour as it is".
                    string TradingPriceChange = "";
                    long lastTradePrice = 0;
                    long curTradePrice = quote.TradingPrice;
                    int TradingPriceChangeColor = -1;
                    // Only positive trading prices are compared and stored, so zero or absent
                    // prices never become the baseline.
                    if (curTradePrice > 0)
                    {
                        // The first positive price seen for a symbol has no baseline, so it
                        // produces no colour and no highlighted tail.
                        if (Common.dict_symbol_tradingPrice.TryGetValue(quote.Symbol, out lastTradePrice))
                        {
                            long checkChange = curTradePrice - lastTradePrice;
                            // Colour 1 marks a rise and 2 a fall against the previous raw price.
                            if (checkChange > 0) TradingPriceChangeColor = 1;
                            else if (checkChange < 0) TradingPriceChangeColor = 2;
                            if (checkChange != 0)
                            {
                                string lastTradePriceStr = (lastTradePrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(quote.Symbol, lastTradePrice, true, 0);
                                // When both strings have the same length, the tail starts at the
                                // first differing character. Example: "12.35" → "12.40" differ at
                                // index 3, giving "40".
                                int min_len = TradingPrice.Length;
                                int pre_len = lastTradePriceStr.Length;
                                int diff_idx = -1;
                                if (min_len == pre_len)
                                {
                                    char[] a = TradingPrice.ToArray();
                                    char[] b = lastTradePriceStr.ToArray();
                                    for (int k = 0; k < min_len; k++)
                                    {
                                        if (a[k] != b[k])
                                        {
                                            diff_idx = k;
                                            break;
                                        }
                                    }
                                }
                                else
                                    diff_idx = 0;

                                // If the raw prices differ but their display strings are
                                // identical, diff_idx stays -1 and no tail is set, though the
                                // colour still is.
                                if (diff_idx>=0)
                                    TradingPriceChange = TradingPrice.Substring(diff_idx);
                            }
                        }
                        // The raw price is stored after the comparison so the next quote compares
                        // against this one.
                        Common.dict_symbol_tradingPrice[quote.Symbol] = curTradePrice;
                    }
                    if (TradingPriceChange != "")
                    {
                        // The tail is kept only while it is still the ending of the current price
                        // text.
                        if (!TradingPrice.EndsWith(TradingPriceChange))
                            TradingPriceChange = "";
                    }

                    string ReferencePrice = (quote.ReferencePrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                    string OpeningPrice = (quote.OpeningPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                    string HighPrice = (quote.HighPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                    string LowPrice = (quote.LowPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                    string YClosedPrice = (quote.YClosedPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                    string UpperLimitPrice = (quote.UpperLimitPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                    string LowerLimitPrice = (quote.LowerLimitPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                    // Negative counts are shown as empty strings.
                    string TradeQuantity = (quote.TradeQuantity < 0) ? "" : quote.TradeQuantity.ToString();
                    string TradeVolume = (quote.TradeVolume < 0) ? "" : quote.TradeVolume.ToString();
                    string YTradeVolume = (quote.YTradeVolume < 0) ? "" : quote.YTradeVolume.ToString();
                    string TradeSymbol = quote.TradeSymbol;
                    string SetPRIADJ = quote.SetPRIADJ;

                    // RecSeqNo is read by index and later stored in the row's Status.
                    Int64 RecSeqNo = quote.GetValueFromIndex((Int64)TCQuoteWrapperAPILib.QUOTE_DATA_OPTION.RecSeqNo);

                    int OpenInterest = quote.OpenInterest;
                    int YOpenInterest = quote.YOpenInterest;
                    string SettlementPrice = (quote.SettlementPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.SettlementPrice);
                    // The hot contract comes from the quote's "HOT" string item, and the hot month
                    // from the instrument info.
                    string tHot = quote.GetStringItem("HOT");
                    string hotMonth = "";
                    hotMonth = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol).HotMonth;

                    // Both values must have at least five dot-separated parts. The result keeps
                    // the first four parts of the "HOT" item and takes the fifth from the
                    // instrument's HotMonth. Example: "A.B.C.D.X" and "P.Q.R.S.Y" → "A.B.C.D.Y".
                    string[] a1 = tHot.Split('.');
                    string[] a2 = hotMonth.Split('.');
                    if ((a1.Length >= 5) && (a2.Length >= 5))
                    {
                        string month1 = a2[4];
                        hotMonth = a1[0] + "." + a1[1] + "." + a1[2] + "." + a1[3] + "." + month1;
                    }
                    else
                        hotMonth = "";

                    if (tHot != "")
                    {
                        // Work is done only when the hot contract actually changes, so repeated
                        // quotes do not resubscribe.
                        if (Common.Hot != tHot)
                        {
                            Common.Hot = tHot;
                            // The target is switched to the hot contract only for underlyings
                            // starting with "TC.F." but not "TC.F.TWF.". For any other underlying,
                            // Common.Hot is updated but the target is left alone.
                            if (
                                Common.Underlying.StartsWith("TC.F.") &&
                                (!Common.Underlying.StartsWith("TC.F.TWF."))
                                )
                            {
                                Common.target.Symbol = Common.Hot;
                                // Subscribing runs on a new thread, so the quote handler does not
                                // wait on it. The thread reads Common.Hot when it runs, so it may
                                // see a newer value than the one just set.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        // TargetQuote.self is preferred; TargetQuote2.self is used
                                        // only when the first is null.
                                        if (TargetQuote.self != null)
                                        {
                                            TargetQuote.self.SubHot(Common.Hot);
                                        }
                                        else if (TargetQuote2.self != null)
                                            TargetQuote2.self.SubHot(Common.Hot);
                                    }
                                    catch (Exception exp)
                                    {
                                        Func.SystemLogger(Define.LogStatus.LOG_ERR, this, exp.Message + Environment.NewLine + exp.StackTrace);
                                    }
                                }).Start();
                            }
                        }
                    }
                    if (hotMonth != "")
                    {
                        // As with the hot contract, a hot-month subscription starts only when the
                        // combined value changes.
                        if (Common.HotMonth != hotMonth)
                        {
                            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, quote.Symbol + " 取得HotMonth --> " + hotMonth);
                            Common.HotMonth = hotMonth;

                            new Thread(() =>
                            {
                                string to_sub=Common.HotMonth;
                                // A hot month beginning "TC.F.U_" is not subscribed directly;
                                // Common.Underlying is subscribed in its place.
                                if (Common.HotMonth.StartsWith("TC.F.U_"))
                                    to_sub = Common.Underlying;
                                try
                                {
                                    if (TargetQuote.self != null)
                                    {
                                        TargetQuote.self.SubUDQuote(to_sub);
                                    }
                                    else if (TargetQuote2.self != null)
                                        TargetQuote2.self.SubUDQuote(to_sub);
                                }
                                catch (Exception exp)
                                {
                                    Func.SystemLogger(Define.LogStatus.LOG_ERR, this, exp.Message + Environment.NewLine + exp.StackTrace);
                                }
                            }).Start();
                        }
                    }

                    // The option style is taken once, from the first realtime quote, and an empty
                    // style from that quote is stored as "0". Later quotes never change it.
                    if (Common.option_style == "")
                    {
                        if (quote.OptionStyle == "")
                        {
                            Common.option_style = "0";
                        }
                        else
                            Common.option_style = quote.OptionStyle;
                    }
                    string Change = "-";
                    string ChangePercent = "0.00%"; //change_rate

                    // The per-symbol "CHANGE" preference picks the change base: "0" yesterday's
                    // close, "1" the quote's own Change field, "2" the opening price. Any other
                    // value is treated as "1".
                    string CHANGE = Common.GetQuotePreferenceSetting(quote.Symbol, "CHANGE");
                    if ((CHANGE != "0") && (CHANGE != "1") && (CHANGE != "2")) CHANGE = "1";

                    // Chg stays Int64.MinValue when a needed price is absent. In that case Change
                    // keeps "-" and ChangePercent keeps "0.00%".
                    Int64 Chg = Int64.MinValue;
                    if (CHANGE == "0")
                    {
                        if ((quote.TradingPrice != Int64.MinValue) && (quote.YClosedPrice != Int64.MinValue))
                            Chg = quote.TradingPrice - quote.YClosedPrice;
                    }
                    else if (CHANGE == "1")
                        Chg = quote.Change;
                    else if (CHANGE == "2")
                    {
                        if ((quote.TradingPrice != Int64.MinValue) && (quote.OpeningPrice != Int64.MinValue))
                            Chg = quote.TradingPrice - quote.OpeningPrice;
                    }


                    if (Chg != Int64.MinValue)
                    {
                        // Negative changes show "▼" with the absolute value, positive ones show
                        // "▲", and zero shows an empty string. Example: Chg -50 → "▼" plus the
                        // display form of 50.
                        Change = (Chg < 0) ? String.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Math.Abs(Chg))) :
                                    (Chg > 0) ? String.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Chg)) :
                                        "";

                        // The percentage uses the base that matches the chosen mode. Example: Chg
                        // 50 on a base of 1000 → "5.00%".
                        if (CHANGE == "0")
                        {
                            if (quote.YClosedPrice != Int64.MinValue)
                                ChangePercent = String.Format("{0:0.00}%", ((double)Chg / (double)quote.YClosedPrice * 100)); //change_rate
                        }
                        else if (CHANGE == "1")
                        {
                            if (quote.ReferencePrice != Int64.MinValue)
                                ChangePercent = String.Format("{0:0.00}%", ((double)Chg / (double)quote.ReferencePrice * 100)); //change_rate
                        }
                        else if (CHANGE == "2")
                        {
                            if (quote.OpeningPrice != Int64.MinValue)
                                ChangePercent = String.Format("{0:0.00}%", ((double)Chg / (double)quote.OpeningPrice * 100)); //change_rate
                        }

                        // When both ReferencePrice and YClosedPrice are zero, the percentage is
                        // replaced by "-" whatever mode was used.
                        if ((quote.ReferencePrice == 0) && (quote.YClosedPrice == 0))
                            ChangePercent = "-";

                    }


                    // Colours are judged against the reference price, falling back to yesterday's
                    // close when the reference is absent.
                    Int64 latest_REF = quote.ReferencePrice == Int64.MinValue ? quote.YClosedPrice : quote.ReferencePrice;

                    // Each column gets its own colour code from Common.getColorType. The code
                    // depends on the value, the reference and both limit prices.
                    int ColorChange = Common.getColorType((int)Common.Column3_Color.change, quote.TradingPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorSettlement = Common.getColorType((int)Common.Column3_Color.settlment, quote.SettlementPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorOpeningPrice = Common.getColorType((int)Common.Column3_Color.openingPrice, quote.OpeningPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorHighPrice = Common.getColorType((int)Common.Column3_Color.highPrice, quote.HighPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorLowPrice = Common.getColorType((int)Common.Column3_Color.lowPrice, quote.LowPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorYClosedPrice = Common.getColorType((int)Common.Column3_Color.yClosedPrice, quote.YClosedPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorUpperLimitPrice = Common.getColorType((int)Common.Column3_Color.upperLimitPrice, quote.UpperLimitPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);
                    int ColorLowerLimitPrice = Common.getColorType((int)Common.Column3_Color.lowerLimitPrice, quote.LowerLimitPrice, latest_REF, quote.UpperLimitPrice, quote.LowerLimitPrice);

                    OptionData tmpData = null;
                    // The key is built from the display strike plus the quote's SetPRIADJ, so it
                    // matches the key the greeks branch builds from the symbol.
                    decimal key = Common.GetStrikePrice(StrikePrice + SetPRIADJ);
                    // Only "c"/"call" or "p"/"put" (any case) select a dictionary; other values
                    // update nothing.
                    if (CallPut.ToLower() == "c" || CallPut.ToLower() == "call")
                    {
                        if (Common.dict_optionDatas_call.ContainsKey(key))
                            tmpData = Common.dict_optionDatas_call[key];
                    }
                    else if (CallPut.ToLower() == "p" || CallPut.ToLower() == "put")
                    {
                        if (Common.dict_optionDatas_put.ContainsKey(key))
                            tmpData = Common.dict_optionDatas_put[key];
                    }
                    if (tmpData != null)
                    {
                        tmpData.Ask = Ask;
                        tmpData.Bid = Bid;
                        tmpData.TradingPrice = TradingPrice;
                        // An empty tail does not overwrite the row. The last highlighted tail and
                        // its colour stay until a new price change replaces them.
                        if (TradingPriceChange != "")
                        {
                            tmpData.TradingPriceChange = TradingPriceChange;
                        }
                        tmpData.ReferencePrice = ReferencePrice;
                        tmpData.OpeningPrice = OpeningPrice;
                        tmpData.HighPrice = HighPrice;
                        tmpData.LowPrice = LowPrice;
                        tmpData.YClosedPrice = YClosedPrice;
                        tmpData.UpperLimitPrice = UpperLimitPrice;
                        tmpData.LowerLimitPrice = LowerLimitPrice;
                        tmpData.TradeQuantity = TradeQuantity;
                        tmpData.TradeVolume = TradeVolume;
                        tmpData.YTradeVolume = YTradeVolume;
                        tmpData.Change = Change;
                        tmpData.ChangePercent = ChangePercent;
                        tmpData.OpenInterest = OpenInterest;
                        tmpData.YOpenInterest = YOpenInterest;
                        tmpData.SettlementPrice = SettlementPrice;
                        tmpData.UpdateTime = time;
                        tmpData.ColorChange = ColorChange;
                        tmpData.ColorSettlement = ColorSettlement;
                        // A colour of -1 (no comparison made) leaves the row's previous trade
                        // colour in place.
                        if (TradingPriceChangeColor >= 0)
                        {
                            tmpData.ColorTrade2 = TradingPriceChangeColor;
                        }

                        tmpData.ColorOpeningPrice = ColorOpeningPrice;
                        tmpData.ColorHighPrice = ColorHighPrice;
                        tmpData.ColorLowPrice = ColorLowPrice;
                        tmpData.ColorLowerLimitPrice = ColorLowerLimitPrice;
                        tmpData.ColorYClosedPrice = ColorYClosedPrice;
                        tmpData.ColorUpperLimitPrice = ColorUpperLimitPrice;
                        tmpData.ColorLowerLimitPrice = ColorLowerLimitPrice;
                        tmpData.SecurityName = quote.SecurityName;
                        tmpData.Month = quote.Month;
                        tmpData.CallPut = quote.CallPut;
                        tmpData.BidVolume = quote.BidVolume;
                        tmpData.AskVolume = quote.AskVolume;
                        tmpData.TradeSymbol = TradeSymbol;
                        tmpData.SetPRIADJ = SetPRIADJ;

                        // The BreakRefPrice field is read by index and shown with the symbol's
                        // price formatting, or as empty when absent.
                        Int64 TtlBrkSelVolm = quote.GetValueFromIndex((Int64)TCQuoteWrapperAPILib.QUOTE_DATA_OPTION.BreakRefPrice);
                        string BreakRefPrice = (TtlBrkSelVolm == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, TtlBrkSelVolm);

                        tmpData.BreakRefPrice = BreakRefPrice;

                        tmpData.Status = RecSeqNo;
                        

                        // The bar value is recomputed after the price fields are written, so a bar
                        // property based on prices shows this quote's values.
                        if (Common.BarValueShowHide == "1")
                        {
                            var barValue = tmpData.GetType().GetProperty(Common.BarValuePropertyName).GetValue(tmpData, null);
                            if (barValue == null)
                                barValue = "0";
                            string barS = barValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                            double barV = 0;
                            if (double.TryParse(barS, out barV))
                            {
                                if (barValue.ToString().Contains("▼"))
                                    barV = 0 - barV;
                                tmpData.BarValue = barV;
                            }
                            else
                                tmpData.BarValue = 0;

                            if (Common.max_barValue < Math.Abs(barV))
                            {
                                Common.max_barValue = Math.Abs(barV);
                                foreach (OptionData item in Common.dict_optionDatas_call.Values)
                                {
                                    item.MaxBarValue = Common.max_barValue;
                                }
                                foreach (OptionData item in Common.dict_optionDatas_put.Values)
                                {
                                    item.MaxBarValue = Common.max_barValue;
                                }
                            }
                        }

                        // When IsM2 is off, leverage, premium, break-even and sell-naked figures
                        // are computed here from Common.target_price_underlying and the strike
                        // key, instead of coming from greeks.
                        if (!Common.IsM2)
                        { 
                            if (Common.is_ETF_Ver || Common.IsSSE)
                            {
                                decimal underlying_price = 0;
                                decimal option_price = 0;
                                underlying_price = Common.target_price_underlying;
                                decimal.TryParse(tmpData.TradingPrice, out option_price);
                                decimal leverage = 0;
                                // The guard includes Common.point_value, so while the point value
                                // is still 0 the leverage stays 0. Example: underlying 3.00 and
                                // option price 0.15 → "20.00".
                                if ((option_price*Common.point_value) != 0)
                                {
                                    leverage = underlying_price / option_price;
                                }
                                tmpData.Leverage = String.Format("{0:F2}", leverage);

                                decimal current_delta = 0;
                                // The Delta used is whatever the greeks branch last wrote to this
                                // row; a "-" Delta counts as 0 and gives a real leverage of
                                // "0.00".
                                decimal.TryParse(tmpData.Delta, out current_delta);
                                tmpData.RealLeverage = String.Format("{0:F2}", leverage*Math.Abs(current_delta));

                                decimal current_ask = 0;
                                decimal.TryParse(Ask, out current_ask);
                                decimal premium_rate = 0;
                                if (underlying_price != 0)
                                {
                                    // Only a lowercase "c" selects the call formulas here; any
                                    // other CallPut value, including "call", uses the put
                                    // formulas. Call example: strike 3.1, ask 0.05, underlying 3.0
                                    // → (3.15 / 3.0) - 1 = 0.05 → "5.00".
                                    if (CallPut.ToLower() == "c")
                                    {
                                        premium_rate = ((key + current_ask) / underlying_price) - 1;
                                    }
                                    else
                                    {
                                        // Put example: strike 3.0, ask 0.05, underlying 3.1 → 1 -
                                        // (2.95 / 3.1) ≈ 0.0484 → "4.84".
                                        premium_rate = 1 - ((key - current_ask) / underlying_price);
                                    }
                                }
                                tmpData.PremiumRate = String.Format("{0:F2}", premium_rate * 100);

                                decimal break_even_price = 0;
                                // The break-even price is the strike plus the ask for a call, or
                                // minus the ask for a put. Example: strike 3.1, ask 0.05 → 3.15
                                // for a call.
                                if (CallPut.ToLower() == "c")
                                {
                                    break_even_price = key + current_ask;
                                }
                                else
                                {
                                    break_even_price = key - current_ask;
                                }
                                List<decimal> tmp_strikPriceList = new List<decimal>();
                                tmp_strikPriceList.Add(break_even_price);
                                // PLCommon.CalcProb takes the days left chosen in
                                // Common.select_left_day and a one-element price list. Calls read
                                // element 1 of the result and puts read element 0.
                                List<double> probArray = PLCommon.CalcProb(Common.select_left_day, tmp_strikPriceList);
                                if (CallPut.ToLower() == "c")
                                {
                                    tmpData.BreakEvenRate = String.Format("{0:F2}", (probArray[1] * 100)) + "%";
                                }
                                else
                                {
                                    tmpData.BreakEvenRate = String.Format("{0:F2}", (probArray[0] * 100)) + "%";
                                }



                                decimal current_bid = 0;
                                decimal.TryParse(Bid, out current_bid);
                                decimal sell_naked_rate = 0;
                                if (CallPut.ToLower() == "c")
                                {
                                    if (underlying_price != 0)
                                    {
                                        // Call example: bid 0.05, underlying 3.0, strike 3.1 →
                                        // (0.05 - 3.0 + 3.1) / 3.0 = 0.05 → "5.00%".
                                        sell_naked_rate = ((current_bid - underlying_price + key) / underlying_price);
                                    }
                                }
                                else
                                {
                                    if (key != 0)
                                    {
                                        // For puts the divisor is the strike, not the underlying,
                                        // and a zero strike leaves the rate at 0.
                                        sell_naked_rate = ((current_bid - key + underlying_price) / key);
                                    }
                                }
                                tmpData.SellNakedRate = String.Format("{0:F2}", (sell_naked_rate * 100)) + "%";
                            }
                        }
                    }

                    // Runs only on the first realtime quote this control handles. The flag is
                    // cleared first so later quotes skip this block.
                    if (first_time_quote_coming)
                    {
                        first_time_quote_coming = false;
                        // The scroll-bar update is queued on the control's dispatcher at
                        // ContextIdle priority, so it runs after higher-priority work such as
                        // pending layout. Its own exceptions are logged inside the callback.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                SetScrollBarVisibility();
                            }
                            catch (Exception exp)
                            {
                                Func.SystemLogger(Define.LogStatus.LOG_ERR, this, exp.Message + Environment.NewLine + exp.StackTrace);
                            }
                        }));
                    }
                }
                //*****************************************************************************
            }
            catch (Exception exp)
            {
                // Logs the message and stack trace of any failure in either branch; the
                // notification's remaining updates are skipped.
                Func.SystemLogger(Define.LogStatus.LOG_ERR, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

    }



}
