/*
 * Reads one minute item at a time from three caches of TechanicalAnalysis series, one holding
 * Greeks, one IV and one put/call counts, and turns that item into a VolData with raw values and
 * display strings. Each method builds the same comma-separated key from its arguments and locks
 * its own dictionary. It borrows an item from GetTechanicalAnalysisItem, fills it with GetItem,
 * reads named values through GetOptValue, converts them, marks the last index and releases the
 * item. A series must already be stored under a matching key, or the call returns null. Callers
 * page through a series by raising Index from zero until IsLast is set.
 */
using System;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using TCQuoteWrapperAPILib;
using Puzzle.Predefine.Interfaces.Services;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using System.Diagnostics;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        // 取得某個商品的Greeks分鐘清單
        public VolData GetMinGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            // Looks up a cached minute series and turns the item at Index into a VolData with both
            // raw and display-string fields. Returns null when the key is not cached or any step
            // throws; the exception is logged, not rethrown.
            try
            {
                // The key must match the one used when the series was stored. Without a
                // PiecewiseKey it is "Symbol,StartTime,EndTime", e.g. "TXO,900,1330"; with one,
                // the PiecewiseKey takes StartTime's place.
                string Key;
                // In the piecewise form StartTime is dropped. Two calls with different StartTime
                // values but the same PiecewiseKey and EndTime therefore resolve to the same
                // cached series.
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    Key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    Key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // The lock covers the lookup and the whole item read, so another thread cannot
                // change the dictionary while this series is in use.
                lock (dict_minGreeks)
                {
                    // A missing key skips the whole block and falls through to the final return
                    // null once the lock is released. Nothing is added to the dictionary here.
                    if (dict_minGreeks.ContainsKey(Key))
                    {
                        // The item object comes from GetTechanicalAnalysisItem and is handed back
                        // through ReleaseTechanicalAnalysisItem just before the return.
                        TCQuoteWrapperAPILib.TechanicalAnalysis ta = dict_minGreeks[Key];
                        // Every value below is read from this one item after GetItem fills it, so
                        // all fields of the result describe the same minute of the series.
                        TCQuoteWrapperAPILib.TechanicalAnalysisItem tai = GetTechanicalAnalysisItem();
                        // Index is passed straight to GetItem without a range check here; IsLast
                        // below relies on it counting from zero up to ItemCount - 1.
                        ta.GetItem(Index, tai);

                        // Every GetOptValue result is a fixed-point long scaled by 10^10, and
                        // long.MinValue marks a value that is not available.
                        long call_le = tai.GetOptValue("Calld");
                        long put_le = tai.GetOptValue("Putd");

                        // IV is read once and used three ways: as the decimal IV, as the divisor
                        // for CallD and PutD, and as the second input to CPIVToCPSkew for both the
                        // call and the put side.
                        long iv = tai.GetOptValue("IV");
                        long ivout = tai.GetOptValue("IVOut");

                        // RCTR and RPTR feed the spread fields, and CTR and PTR below feed the
                        // skew fields. Both pairs get the same "-" and ×100 string handling, so
                        // they differ only in the key they are read from.
                        long cspread = tai.GetOptValue("RCTR");
                        long pspread = tai.GetOptValue("RPTR");

                        long cskew = tai.GetOptValue("CTR");
                        long pskew = tai.GetOptValue("PTR");

                        // The forward IV values, like the delta IVs further down, are stored raw
                        // and passed raw to IVConvertToDisplay. This method makes no sentinel
                        // check or Percent adjustment for them.
                        long FIV = tai.GetOptValue("FIV");
                        long P25FCIV = tai.GetOptValue("25FCIV");
                        long P25FPIV = tai.GetOptValue("25FPIV");

                        // Each straddle key feeds both a raw long field and a string from
                        // TCoreConvertToDisplay2. Only the plain Straddle value also feeds a
                        // dollar string.
                        long D25CStraddle = tai.GetOptValue("25DCStraddle");
                        long D25PStraddle = tai.GetOptValue("25DPStraddle");

                        long D10CStraddle = tai.GetOptValue("10DCStraddle");
                        long D10PStraddle = tai.GetOptValue("10DPStraddle");

                        long D25CTV = tai.GetOptValue("25DCTV");
                        long D25PTV = tai.GetOptValue("25DPTV");

                        long D10CTV = tai.GetOptValue("10DCTV");
                        long D10PTV = tai.GetOptValue("10DPTV");

                        long Straddle = tai.GetOptValue("Straddle");
                        long ATV = tai.GetOptValue("ATV");
                        // StraddleWeight is not stored on the result. It is used only as the
                        // multiplier for StraddleDollarString and ATVDollarString.
                        long Straddle_weight = tai.GetOptValue("StraddleWeight");
                        long PIV25D_call = tai.GetOptValue("25DCIV");
                        long PIV25D_put = tai.GetOptValue("25DPIV");
                        long PIV10D_call = tai.GetOptValue("10DCIV");
                        long PIV10D_put = tai.GetOptValue("10DPIV");

                        long IVPercentile = tai.GetOptValue("IV-Percentile");
                        long CSkewPercentile = tai.GetOptValue("CSkew-Percentile");
                        long PSkewPercentile = tai.GetOptValue("PSkew-Percentile");
                        long SpreadPercentile = tai.GetOptValue("Spread-Percentile");

                        // These zero defaults are what the result carries for IV, CallD and PutD
                        // when IV is missing or zero.
                        decimal dec_iv = 0;
                        decimal call_d = 0, put_d = 0;

                        // A missing IV becomes 0 rather than the sentinel. Example: 2500000000 /
                        // 10^10 = 0.25, and 25 when the setting is Percent.
                        dec_iv = (iv == long.MinValue) ? 0 : (decimal)iv / 10000000000;
                        // The Percent setting changes only this decimal. iv_str below is built
                        // from the raw long, so this method does not apply the ×100 to it; any
                        // scaling of the string happens inside IVConvertToDisplay.
                        if (_gobalSetting.IVDisplayType == (int)IVDisplayTypeEnum.Percent)
                        {
                            dec_iv *= 100;
                        }
                        // Call and put values are only derived when IV is non-zero, which also
                        // keeps the division by iv from dividing by zero; otherwise both stay 0.
                        if(dec_iv != 0)
                        {
                            // Both operands carry the same scale, so it cancels. Example: call_le
                            // 3000000000 over iv 2500000000 gives 1.2. The divisor is the raw iv,
                            // not dec_iv, so the Percent setting does not change CallD. A missing
                            // call value gives decimal.MinValue, a different marker from the 0
                            // used when IV is absent.
                            call_d = (call_le == long.MinValue) ? decimal.MinValue : (decimal)call_le / iv;
                            // Same rule for the put. Example: put_le 2000000000 over iv 2500000000
                            // gives 0.8, and a missing put value gives decimal.MinValue.
                            put_d = (put_le == long.MinValue) ? decimal.MinValue : (decimal)put_le / iv;
                        }

                        decimal output_iv = 0;
                        // Same scaling and Percent rule as dec_iv: a missing value gives 0, and
                        // 3000000000 gives 0.3, or 30 as a percent.
                        output_iv = (ivout == long.MinValue) ? 0 : (decimal)ivout / 10000000000;
                        // The display setting is read again for IVOut, so IV and IVOut are always
                        // scaled the same way within one call.
                        if (_gobalSetting.IVDisplayType == (int)IVDisplayTypeEnum.Percent)
                        {
                            output_iv *= 100;
                        }

                        // Both strings come from the raw longs, sentinel included, with
                        // CurrencyType.None and frac_IV places.
                        string iv_str = IVConvertToDisplay((int)CurrencyType.None, iv, frac_IV);
                        string ivout_str = IVConvertToDisplay((int)CurrencyType.None, ivout, frac_IV);

                        // Missing values show as "-". Otherwise the value is unscaled and times
                        // 100. Example: 1234567890 gives 12.3457 with frac_IV = 4.
                        string calld_str = (call_le == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)call_le / 10000000000 * 100, frac_IV));
                        // CallDString and CallD come from call_le by different formulas. The
                        // string is call_le unscaled times 100, while the decimal is call_le
                        // divided by iv. Example: call_le 3000000000 and iv 2500000000 give
                        // "30.0000" with frac_IV = 4, and 1.2. The put pair splits the same way.
                        string putd_str = (put_le == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)put_le / 10000000000 * 100, frac_IV));

                        // Spreads and skews use the same "-" rule and the same ×100 percent
                        // scaling, rounded to frac_IV places.
                        string cspread_str = (cspread == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)cspread / 10000000000 * 100, frac_IV));
                        string pspread_str = (pspread == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)pspread / 10000000000 * 100, frac_IV));

                        // These skew strings come from CTR and PTR. The separate CSkew and PSkew
                        // values near the end come from CPIVToCPSkew using call_le, put_le and iv,
                        // so the result carries two independent kinds of skew.
                        string cskew_str = (cskew == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)cskew / 10000000000 * 100, frac_IV));
                        string pskew_str = (pskew == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}",
                            Math.Round((decimal)pskew / 10000000000 * 100, frac_IV));

                        // FIV and the two forward delta IVs share one formatter with the plain IV
                        // strings, so they follow the same frac_IV digits.
                        string FIV_str = IVConvertToDisplay((int)CurrencyType.None, FIV, frac_IV);
                        string P25FCIV_str = IVConvertToDisplay((int)CurrencyType.None, P25FCIV, frac_IV);
                        string P25FPIV_str = IVConvertToDisplay((int)CurrencyType.None, P25FPIV, frac_IV);

                        int tic_size_digit = GetTickSizeDigit(Symbol);
                        // Straddle values are formatted per symbol by TCoreConvertToDisplay2
                        // instead of the fixed-point rule used for the other fields.
                        string D25CStraddle_str = TCoreConvertToDisplay2(Symbol, D25CStraddle);
                        string D25PStraddle_str = TCoreConvertToDisplay2(Symbol, D25PStraddle);

                        // The straddle strings are formatted with the Symbol argument, while
                        // CloseString below uses ta.Symbol taken from the cached series.
                        string D10CStraddle_str = TCoreConvertToDisplay2(Symbol, D10CStraddle);
                        string D10PStraddle_str = TCoreConvertToDisplay2(Symbol, D10PStraddle);

                        // Time values use frac_TV places and are also shown times 100. Example:
                        // 500000000 gives 5.00 with frac_TV = 2.
                        string D25CTV_str = (D25CTV == long.MinValue) ? "-" : string.Format("{0:F" + frac_TV + "}",
                            Math.Round((decimal)D25CTV / 10000000000 * 100, frac_TV));
                        // Math.Round on decimal defaults to banker's rounding. Example: 1234500000
                        // unscales to 12.345, which rounds to "12.34" with frac_TV = 2, not 12.35.
                        string D25PTV_str = (D25PTV == long.MinValue) ? "-" : string.Format("{0:F" + frac_TV + "}",
                            Math.Round((decimal)D25PTV / 10000000000 * 100, frac_TV));

                        string D10CTV_str = (D10CTV == long.MinValue) ? "-" : string.Format("{0:F" + frac_TV + "}",
                            Math.Round((decimal)D10CTV / 10000000000 * 100, frac_TV));
                        string D10PTV_str = (D10PTV == long.MinValue) ? "-" : string.Format("{0:F" + frac_TV + "}",
                            Math.Round((decimal)D10PTV / 10000000000 * 100, frac_TV));

                        // The plain straddle uses the per-symbol formatter like the delta
                        // straddles, unlike ATV next, which uses the fixed frac_TV rule.
                        string Straddle_str = TCoreConvertToDisplay2(Symbol, Straddle);
                        // ATV is only unscaled, with no ×100. Example: 500000000 gives 0.05 with
                        // frac_TV = 2.
                        string ATV_str = (ATV == long.MinValue) ? "-" : string.Format("{0:F" + frac_TV + "}",
                            Math.Round((decimal)ATV / 10000000000, frac_TV));

                        // Delta IV strings are built from the raw longs, so their sentinel
                        // handling is left to IVConvertToDisplay.
                        string PIV25D_call_str = IVConvertToDisplay((int)CurrencyType.None, PIV25D_call, frac_IV);
                        string PIV25D_put_str = IVConvertToDisplay((int)CurrencyType.None, PIV25D_put, frac_IV);

                        string PIV10D_call_str = IVConvertToDisplay((int)CurrencyType.None, PIV10D_call, frac_IV);
                        string PIV10D_put_str = IVConvertToDisplay((int)CurrencyType.None, PIV10D_put, frac_IV);


                        // Declared without a value because CPIVToCPSkew assigns both this and
                        // cskew_d through out parameters before either is read.
                        string cskew_d_str;

                        long cskew_d;

                        string PIV10D_put_str2 = IVConvertToDisplay((int)CurrencyType.None, PIV10D_put, frac_IV);


                        // Fields not assigned below, such as the volume and ratio fields, keep
                        // whatever VolData initialises them to.
                        VolData volData = new VolData();
                        // Symbol and the close string come from the cached series and its item,
                        // not from the Symbol argument.
                        volData.CloseString = TCoreConvertToDisplay(ta.Symbol, tai.Close);
                        volData.Symbol = ta.Symbol;
                        volData.Close = tai.Close;
                        volData.Date = tai.Date;
                        volData.Time = tai.Time;
                        volData.ItemIndex = tai.ItemIndex;

                        // The raw Opt fields below keep their fixed-point longs, sentinel
                        // included. Only IV, IVOut, CallD and PutD are stored as decimals.
                        volData.CallD = call_d;
                        volData.PutD = put_d;
                        volData.IV = dec_iv;
                        volData.IVOut = output_iv;

                        volData.CTR = cskew;
                        volData.PTR = pskew;
                        volData.RCTR = cspread;
                        volData.RPTR = pspread;

                        volData.FIV = FIV;
                        volData.D25FCIV = P25FCIV;
                        volData.D25FPIV = P25FPIV;

                        volData.D25CStraddle = D25CStraddle;
                        volData.D25PStraddle = D25PStraddle;

                        volData.D10CStraddle = D10CStraddle;
                        volData.D10PStraddle = D10PStraddle;

                        volData.D25CTV = D25CTV;
                        volData.D25PTV = D25PTV;

                        volData.D10CTV = D10CTV;
                        volData.D10PTV = D10PTV;

                        volData.Straddle = Straddle;
                        volData.ATV = ATV;


                        volData.CIV25D = PIV25D_call;
                        volData.PIV25D = PIV25D_put;

                        volData.CIV10D = PIV10D_call;
                        volData.PIV10D = PIV10D_put;

                        // A present percentile is unscaled and rounded to frac_Greeks places.
                        // Example: 7500000000 gives 0.75.
                        if (IVPercentile != long.MinValue)
                        {
                            // Unlike IV, no Percent multiplier is applied, so percentiles stay
                            // fractions even when IVDisplayType is Percent. Example: 123456789
                            // with frac_Greeks = 2 gives 0.01.
                            volData.IV_Percentile = Math.Round((decimal)IVPercentile / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            // A missing percentile keeps long.MinValue as its decimal value, so
                            // readers must test for that rather than for 0.
                            volData.IV_Percentile = IVPercentile;
                        }

                        // The call skew, put skew and spread percentiles repeat the IV percentile
                        // rule: rounded when present, long.MinValue when missing.
                        if (CSkewPercentile != long.MinValue)
                        {
                            volData.CSkew_Percentile = Math.Round((decimal)CSkewPercentile / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            volData.CSkew_Percentile = CSkewPercentile;
                        }

                        if (PSkewPercentile != long.MinValue)
                        {
                            volData.PSkew_Percentile = Math.Round((decimal)PSkewPercentile / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            volData.PSkew_Percentile = PSkewPercentile;
                        }

                        if (SpreadPercentile != long.MinValue)
                        {
                            volData.Spread_Percentile = Math.Round((decimal)SpreadPercentile / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            volData.Spread_Percentile = SpreadPercentile;
                        }

                        volData.CallDString = calld_str;
                        volData.PutDString = putd_str;
                        volData.IVString = iv_str;
                        volData.IVOutString = ivout_str;

                        // Each string is paired with the raw field of the same key: CTRString with
                        // cskew, RCTRString with cspread.
                        volData.CTRString = cskew_str;
                        volData.PTRString = pskew_str;
                        volData.RCTRString = cspread_str;
                        volData.RPTRString = pspread_str;

                        volData.FIVString = FIV_str;
                        volData.D25FCIVString = P25FCIV_str;
                        volData.D25FPIVString = P25FPIV_str;

                        volData.D25CStraddleString = D25CStraddle_str;
                        volData.D25PStraddleString = D25PStraddle_str;

                        volData.D10CStraddleString = D10CStraddle_str;
                        volData.D10PStraddleString = D10PStraddle_str;

                        volData.D25CTVString = D25CTV_str;
                        volData.D25PTVString = D25PTV_str;

                        volData.D10CTVString = D10CTV_str;
                        volData.D10PTVString = D10PTV_str;

                        volData.StraddleString = Straddle_str;
                        volData.ATVString = ATV_str;

                        // The dollar value is the unscaled straddle times the weight. Example:
                        // Straddle 1500000000 (0.15) with weight 200 gives 30. A missing straddle
                        // or weight shows as "-".
                        volData.StraddleDollarString = (Straddle == long.MinValue || Straddle_weight == long.MinValue)? "-" : GreeksConvertToDisplay((int)CurrencyType.Dollar, 0, 0, (decimal)Straddle / 10000000000 * Straddle_weight);
                        // ATV uses the same weight as the straddle.
                        volData.ATVDollarString = (ATV == long.MinValue || Straddle_weight == long.MinValue) ? "-" : GreeksConvertToDisplay((int)CurrencyType.Dollar, 0, 0, (decimal)ATV / 10000000000 * Straddle_weight);

                        // CPIVToCPSkew fills both outputs, and the same two variables are reused
                        // for the put side below. Each result must be copied into volData before
                        // the next call overwrites it.
                        CPIVToCPSkew(call_le, iv, out cskew_d_str, out cskew_d);
                        // CSkew takes the long that CPIVToCPSkew writes, unlike the decimal CallD.
                        // Any handling of a missing call or IV value happens inside that helper,
                        // because the raw longs are passed in unchanged.
                        volData.CSkew = cskew_d;
                        volData.CSkewString = cskew_d_str;

                        CPIVToCPSkew(put_le, iv, out cskew_d_str, out cskew_d);
                        volData.PSkew = cskew_d;
                        volData.PSkewString = cskew_d_str;

                        volData.CIV25DString = PIV25D_call_str;
                        volData.PIV25DString = PIV25D_put_str;

                        volData.CIV10DString = PIV10D_call_str;
                        volData.PIV10DString = PIV10D_put_str2;

                        {
                            // The MIV, BIV and SIV values go into raw fields and
                            // IVConvertToDisplay strings with no Percent or sentinel step in this
                            // method.
                            long MIV = tai.GetOptValue("MIV");
                            long BIV = tai.GetOptValue("BIV");
                            long SIV = tai.GetOptValue("SIV");

                            volData.MIV = MIV;
                            volData.BIV = BIV;
                            volData.SIV = SIV;

                            volData.MIVString = IVConvertToDisplay((int)CurrencyType.None,
                            MIV, frac_IV);
                            volData.BIVString = IVConvertToDisplay((int)CurrencyType.None,
                            BIV, frac_IV);
                            volData.SIVString = IVConvertToDisplay((int)CurrencyType.None,
                            SIV, frac_IV);
                        }
                        {
                            // Ten more IV values, five per side, are handled exactly like the MIV
                            // group. GetMinIvData repeats this block, so the two methods stay
                            // consistent only if both are changed together.
                            long CRIV1 = tai.GetOptValue("CRIV1");
                            long CRIV2 = tai.GetOptValue("CRIV2");
                            long CIIV1 = tai.GetOptValue("CIIV1");
                            long CIIV2 = tai.GetOptValue("CIIV2");
                            long CIIV3 = tai.GetOptValue("CIIV3");
                            long PRIV1 = tai.GetOptValue("PRIV1");
                            long PRIV2 = tai.GetOptValue("PRIV2");
                            long PIIV1 = tai.GetOptValue("PIIV1");
                            long PIIV2 = tai.GetOptValue("PIIV2");
                            long PIIV3 = tai.GetOptValue("PIIV3");

                            volData.CRIV1 = CRIV1;
                            volData.CRIV2 = CRIV2;
                            volData.CIIV1 = CIIV1;
                            volData.CIIV2 = CIIV2;
                            volData.CIIV3 = CIIV3;
                            volData.PRIV1 = PRIV1;
                            volData.PRIV2 = PRIV2;
                            volData.PIIV1 = PIIV1;
                            volData.PIIV2 = PIIV2;
                            volData.PIIV3 = PIIV3;

                            volData.CRIV1String = IVConvertToDisplay((int)CurrencyType.None,
                            CRIV1, frac_IV);
                            volData.CRIV2String = IVConvertToDisplay((int)CurrencyType.None,
                            CRIV2, frac_IV);
                            volData.CIIV1String = IVConvertToDisplay((int)CurrencyType.None,
                            CIIV1, frac_IV);
                            volData.CIIV2String = IVConvertToDisplay((int)CurrencyType.None,
                            CIIV2, frac_IV);
                            volData.CIIV3String = IVConvertToDisplay((int)CurrencyType.None,
                            CIIV3, frac_IV);
                            volData.PRIV1String = IVConvertToDisplay((int)CurrencyType.None,
                            PRIV1, frac_IV);
                            volData.PRIV2String = IVConvertToDisplay((int)CurrencyType.None,
                            PRIV2, frac_IV);
                            volData.PIIV1String = IVConvertToDisplay((int)CurrencyType.None,
                            PIIV1, frac_IV);
                            volData.PIIV2String = IVConvertToDisplay((int)CurrencyType.None,
                            PIIV2, frac_IV);
                            volData.PIIV3String = IVConvertToDisplay((int)CurrencyType.None,
                            PIIV3, frac_IV);
                        }


                        // Marks the last item of the series, so callers can stop paging through
                        // Index.
                        if (Index == ta.ItemCount - 1)
                        {
                            // Example: with ItemCount 391, Index 390 sets IsLast. Lower indices
                            // leave it at its default.
                            volData.IsLast = true;
                        }
                        // The item goes back only after the last GetOptValue read from it, and
                        // before volData is returned.
                        ReleaseTechanicalAnalysisItem(tai);
                        // The return happens inside the lock, which is released as the method
                        // exits.
                        return volData;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller sees them as a null return, the same as a
                // cache miss.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached on a cache miss or after a logged exception; the caller cannot tell the two
            // apart.
            return null;
        }

        // 取得某個商品的IV分鐘清單
        public VolData GetMinIvData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            // Same lookup and key rules as GetMinGreeksData, but reads dict_minIv and fills only
            // the IV-related fields.
            try
            {
                // Built exactly as in GetMinGreeksData, so the same piecewise key rule and
                // StartTime collapse apply.
                string Key;
                // The key format must match the one used to store dict_minIv entries:
                // "Symbol,StartTime,EndTime", or "Symbol,PiecewiseKey,EndTime".
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    Key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    Key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // Only dict_minIv is locked. This method can therefore run at the same time as
                // GetMinGreeksData and GetMinPCRatioData, which lock their own dictionaries.
                lock (dict_minIv)
                {
                    // A miss falls through to the null return at the end, as in the Greeks method.
                    if (dict_minIv.ContainsKey(Key))
                    {
                        TCQuoteWrapperAPILib.TechanicalAnalysis ta = dict_minIv[Key];
                        TCQuoteWrapperAPILib.TechanicalAnalysisItem tai = GetTechanicalAnalysisItem();
                        // Index is again passed unchecked; a failure here is caught, logged and
                        // turned into null.
                        ta.GetItem(Index, tai);

                        // No call/put, spread, skew, straddle or time-value keys are read here, so
                        // those fields of the result keep their VolData defaults.
                        long iv = tai.GetOptValue("IV");
                        long ivout = tai.GetOptValue("IVOut");

                        VolData volData = new VolData();
                        decimal dec_iv = 0;
                        // A missing IV becomes 0. Example: 2500000000 gives 0.25, or 25 when the
                        // setting is Percent.
                        dec_iv = (iv == long.MinValue) ? 0 : (decimal)iv / 10000000000;
                        if (_gobalSetting.IVDisplayType == (int)IVDisplayTypeEnum.Percent)
                        {
                            dec_iv *= 100;
                        }

                        // The display string is built from the raw long, so the sentinel handling
                        // is left to IVConvertToDisplay.
                        string iv_str = IVConvertToDisplay((int)CurrencyType.None, iv, frac_IV);


                        decimal output_iv = 0;
                        // Example: 3000000000 gives 0.3, or 30 once the Percent setting applies
                        // below.
                        output_iv = (ivout == long.MinValue) ? 0 : (decimal)ivout / 10000000000;
                        if (_gobalSetting.IVDisplayType == (int)IVDisplayTypeEnum.Percent)
                        {
                            output_iv *= 100;
                        }
                        // Like iv_str, this string is built from the raw long rather than from the
                        // adjusted decimal.
                        string ivout_str = IVConvertToDisplay((int)CurrencyType.None, ivout, frac_IV);

                        // Series-level fields come from the cached series and item, as in the
                        // Greeks method.
                        volData.CloseString = TCoreConvertToDisplay(ta.Symbol, tai.Close);
                        volData.Symbol = ta.Symbol;
                        volData.Close = tai.Close;
                        volData.Date = tai.Date;
                        volData.Time = tai.Time;
                        volData.ItemIndex = tai.ItemIndex;
                        // IV and IVOut hold the Percent-adjusted decimals, matching what the
                        // Greeks method stores for the same item.
                        volData.IV = dec_iv;
                        volData.IVOut = output_iv;
                        volData.IVString = iv_str;
                        volData.IVOutString = ivout_str;


                        // The delta IVs are handled as in the Greeks method: a raw long plus an
                        // IVConvertToDisplay string. Here PIV10DString comes straight from
                        // PIV10D_put_str.
                        long PIV25D_call = tai.GetOptValue("25DCIV");
                        long PIV25D_put = tai.GetOptValue("25DPIV");
                        long PIV10D_call = tai.GetOptValue("10DCIV");
                        long PIV10D_put = tai.GetOptValue("10DPIV");

                        string PIV25D_call_str = IVConvertToDisplay((int)CurrencyType.None, PIV25D_call, frac_IV);
                        string PIV25D_put_str = IVConvertToDisplay((int)CurrencyType.None, PIV25D_put, frac_IV);

                        string PIV10D_call_str = IVConvertToDisplay((int)CurrencyType.None, PIV10D_call, frac_IV);
                        string PIV10D_put_str = IVConvertToDisplay((int)CurrencyType.None, PIV10D_put, frac_IV);

                        volData.CIV25D = PIV25D_call;
                        volData.PIV25D = PIV25D_put;

                        volData.CIV10D = PIV10D_call;
                        volData.PIV10D = PIV10D_put;

                        volData.CIV25DString = PIV25D_call_str;
                        volData.PIV25DString = PIV25D_put_str;

                        volData.CIV10DString = PIV10D_call_str;
                        volData.PIV10DString = PIV10D_put_str;

                        {
                            // This group matches the Greeks method exactly, so both methods give
                            // the same MIV, BIV and SIV strings for the same item.
                            long MIV = tai.GetOptValue("MIV");
                            long BIV = tai.GetOptValue("BIV");
                            long SIV = tai.GetOptValue("SIV");

                            volData.MIV = MIV;
                            volData.BIV = BIV;
                            volData.SIV = SIV;

                            volData.MIVString = IVConvertToDisplay((int)CurrencyType.None, MIV, frac_IV);
                            volData.BIVString = IVConvertToDisplay((int)CurrencyType.None, BIV, frac_IV);
                            volData.SIVString = IVConvertToDisplay((int)CurrencyType.None, SIV, frac_IV);
                        }
                        {
                            // The same ten-value group as in GetMinGreeksData, with the same raw
                            // storage and formatter.
                            long CRIV1 = tai.GetOptValue("CRIV1");
                            long CRIV2 = tai.GetOptValue("CRIV2");
                            long CIIV1 = tai.GetOptValue("CIIV1");
                            long CIIV2 = tai.GetOptValue("CIIV2");
                            long CIIV3 = tai.GetOptValue("CIIV3");
                            long PRIV1 = tai.GetOptValue("PRIV1");
                            long PRIV2 = tai.GetOptValue("PRIV2");
                            long PIIV1 = tai.GetOptValue("PIIV1");
                            long PIIV2 = tai.GetOptValue("PIIV2");
                            long PIIV3 = tai.GetOptValue("PIIV3");

                            volData.CRIV1 = CRIV1;
                            volData.CRIV2 = CRIV2;
                            volData.CIIV1 = CIIV1;
                            volData.CIIV2 = CIIV2;
                            volData.CIIV3 = CIIV3;
                            volData.PRIV1 = PRIV1;
                            volData.PRIV2 = PRIV2;
                            volData.PIIV1 = PIIV1;
                            volData.PIIV2 = PIIV2;
                            volData.PIIV3 = PIIV3;

                            volData.CRIV1String = IVConvertToDisplay((int)CurrencyType.None, CRIV1, frac_IV);
                            volData.CRIV2String = IVConvertToDisplay((int)CurrencyType.None, CRIV2, frac_IV);
                            volData.CIIV1String = IVConvertToDisplay((int)CurrencyType.None, CIIV1, frac_IV);
                            volData.CIIV2String = IVConvertToDisplay((int)CurrencyType.None, CIIV2, frac_IV);
                            volData.CIIV3String = IVConvertToDisplay((int)CurrencyType.None, CIIV3, frac_IV);
                            volData.PRIV1String = IVConvertToDisplay((int)CurrencyType.None, PRIV1, frac_IV);
                            volData.PRIV2String = IVConvertToDisplay((int)CurrencyType.None, PRIV2, frac_IV);
                            volData.PIIV1String = IVConvertToDisplay((int)CurrencyType.None, PIIV1, frac_IV);
                            volData.PIIV2String = IVConvertToDisplay((int)CurrencyType.None, PIIV2, frac_IV);
                            volData.PIIV3String = IVConvertToDisplay((int)CurrencyType.None, PIIV3, frac_IV);
                        }

                        // Set only for the final index, so callers can tell the end of the series.
                        if (Index == ta.ItemCount - 1)
                        {
                            // Example: a series of 60 items marks Index 59 as last.
                            volData.IsLast = true;
                        }
                        // As in the Greeks method, the item is returned once the last read from it
                        // is done.
                        ReleaseTechanicalAnalysisItem(tai);
                        return volData;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The null return below is the only signal to the
                // caller.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        // 取得某個商品的P/C Ratio分鐘清單
        public VolData GetMinPCRatioData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            // Same lookup and key rules, reading dict_minPCRatio. It returns volumes, open
            // interest and put/call ratios.
            try
            {
                string Key;
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    Key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    Key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // This locks dict_minPCRatio alone, independent of the other two caches.
                lock (dict_minPCRatio)
                {
                    if (dict_minPCRatio.ContainsKey(Key))
                    {
                        TCQuoteWrapperAPILib.TechanicalAnalysis ta = dict_minPCRatio[Key];
                        TCQuoteWrapperAPILib.TechanicalAnalysisItem tai = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, tai);

                        // These four are used as read, with no 10^10 division, unlike the Greeks
                        // and IV values.
                        long CallVol = tai.GetOptValue("CallVol");
                        long PutVol = tai.GetOptValue("PutVol");
                        long CallOI = tai.GetOptValue("CallOI");
                        long PutOI = tai.GetOptValue("PutOI");

                        long callVol, putVol, callOI, putOI;
                        decimal pcVolRatio = 0, pcOIRatio = 0;

                        // All four counts are zeroed when CallVol holds the sentinel; otherwise
                        // they are copied as read.
                        callVol = (CallVol == long.MinValue) ? 0 : CallVol;
                        putVol = (CallVol == long.MinValue) ? 0 : PutVol;
                        callOI = (CallVol == long.MinValue) ? 0 : CallOI;
                        putOI = (CallVol == long.MinValue) ? 0 : PutOI;

                        // The ratio stays 0 when call volume is 0, which avoids dividing by zero.
                        // It is a percentage. Example: put 150 and call 200 give 75.
                        if (callVol > 0)
                        {
                            // Both operands are cast to decimal before dividing, so the fraction
                            // is kept. Example: put 1 and call 3 give 33.33… rather than 0 from
                            // integer division.
                            pcVolRatio = (decimal)putVol / (decimal)callVol * 100;
                        }
                        // Same guard for open interest. Example: put 300 and call 100 give 300.
                        if (callOI > 0)
                        {
                            // No rounding is applied to either ratio. Example: 200 over 300 gives
                            // 66.666… at full decimal precision.
                            pcOIRatio = (decimal)putOI / (decimal)callOI * 100;
                        }

                        // Only the series fields, the four counts and the two ratios are set. No
                        // IV or Greeks fields are filled here.
                        VolData volData = new VolData();
                        volData.CloseString = TCoreConvertToDisplay(ta.Symbol, tai.Close);
                        volData.Symbol = ta.Symbol;
                        volData.Close = tai.Close;
                        volData.Date = tai.Date;
                        volData.Time = tai.Time;
                        volData.ItemIndex = tai.ItemIndex;

                        volData.CallVol = callVol;
                        volData.PutVol = putVol;
                        volData.CallOI = callOI;
                        volData.PutOI = putOI;
                        volData.PCVolRatio = pcVolRatio;
                        volData.PCOIRatio = pcOIRatio;

                        // Marks the final item of the series.
                        if (Index == ta.ItemCount - 1)
                        {
                            // Example: with ItemCount 10, only Index 9 sets IsLast.
                            volData.IsLast = true;
                        }
                        // The item is released after the four count reads and before the return,
                        // as in the other two methods.
                        ReleaseTechanicalAnalysisItem(tai);
                        return volData;
                    }
                }
            }
            catch (Exception ex)
            {
                // The same logging as the other two methods: message, then stack trace on a new
                // line.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached on a missing key or after a logged exception.
            return null;
        }
    }
}
