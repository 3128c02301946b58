/*
 * Turns one JSON quote record into a GreeksData object holding option Greeks, implied and
 * historical volatilities, option volume and open-interest counts, and bid/ask. The method first
 * reads every raw value it needs from the record into locals. It then walks a fixed list of field
 * names, and a switch fills each matching GreeksData field. Most values are stored as longs scaled
 * by 10^10 and paired with a display string built by GreeksConvertToDisplay or one of the TCore
 * display helpers. The work depends on shared state: _quoteApi, _gobalSetting, the frac_*
 * precision fields, _logManager and the instrument data from TCoreAPI.Util. Any exception makes
 * the method return null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;

namespace RenneTix
{
    /// <summary>
    /// TCore报价服务
    /// 负责与TCore API进行交互，获取品种信息和报价数据
    /// </summary>
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 解析单个报价JSON对象为希腊字母数据
        /// </summary>
        /// <param name="jobj3">报价JSON对象</param>
        /// <returns>希腊字母数据对象</returns>
        private GreeksData ParseSnapshotGreeksData(JObject jobj3)
        {
            // Every step runs inside this try, so a missing "s" key, a failed symbol lookup or an
            // overflowing cast anywhere below ends in the empty catch and the method returns null
            // instead of a partial object.
            try
            {
                List<string> t2 = null;
                // The loop below visits these names in this order. Only names with a matching case
                // in the switch set anything, so entries such as "Last", "Margin" or the E0_/C0_
                // names leave their GreeksData fields untouched.
                t2 = new List<string>() { "Ask", "Bid", "TDTime", "CDTime", "DTime", "MIV", "CTR", "YCTR", "PTR", "YPTR", "BIV", "BIV2", "BIV3", "BIV4", "BIV5", "25FCIV", "25FPIV", "Delta", "ExtVal", "TV", "ATV", "YTV", "YATV", "TDate", "Gamma", "HV-w13", "HV-w26", "HV-w4", "HV-w52", "HV-w8", "ImpVol", "YCloseImpVol", "PreImpVol", "IntVal", "Last", "Margin", "OI", "TradingHours", "PreOI", "Rho", "SIV", "SIV2", "SIV3", "SIV4", "SIV5", "TheoVal", "Theta", "TradingDay", "Putd", "Calld", "YPutd", "YCalld", "FIV", "Volatility", "Straddle", "YStraddle", "StraddleStrike", "StraddleWeight", "25DCIV", "25DPIV", "10DCIV", "10DPIV", "UndOI", "UndVol", "Vega", "VIX", "Vol", "CPIV", "CallOI", "YCallOI", "CallVol", "YCallVol", "PutOI", "YPutOI", "PutVol", "YPutVol", "VIX1", "VIX2", "KUpCnt", "KUpVol", "KDnCnt", "KDnVol", "CKUpCnt", "CKUpVol", "CKDnCnt", "CKDnVol", "PKUpCnt", "PKUpVol", "PKDnCnt", "PKDnVol", "LR", "RealLR", "OPR", "ROI", "BER", "Charm", "Vanna", "Vomma", "Speed", "Zomma", "EndDate", "CalendarDays", "RCTR", "RPTR", "YRCTR", "YRPTR", "10DYdCIV", "10DYdPIV", "25DYdCIV", "25DYdPIV", "25FYdCIV", "25FYdPIV", "YFIV", "ATMCIV", "ATMPIV", "TradingDate", "OpenDate", "E0_ImpVol", "E0_PreImpVol", "E0_Delta", "E0_Gamma", "E0_Vega", "E0_Theta", "E0_Rho", "E0_Charm", "E0_Vanna", "E0_Vomma", "E0_Speed", "E0_Zomma", "E0_Calld", "E0_Putd", "E0_RCTR", "E0_RPTR", "E0_Volatility", "E0_25DCIV", "E0_25DPIV", "E0_10DCIV", "E0_10DPIV", "E0_FIV", "E0_25FCIV", "E0_25FPIV", "C0_ImpVol", "C0_PreImpVol", "C0_Delta", "C0_Gamma", "C0_Vega", "C0_Theta", "C0_Rho", "C0_Charm", "C0_Vanna", "C0_Vomma", "C0_Speed", "C0_Zomma", "C0_Calld", "C0_Putd", "C0_RCTR", "C0_RPTR", "C0_Volatility", "C0_25DCIV", "C0_25DPIV", "C0_10DCIV", "C0_10DPIV", "C0_FIV", "C0_25FCIV", "C0_25FPIV", "25DCStraddle", "25DPStraddle", "25DCTV", "25DPTV", "EvaVol", "UserVol", "CSkew", "PSkew", "10DCStraddle", "10DPStraddle", "10DCTV", "10DPTV" };
                // The symbol is resolved from the record's "s" value before any field is read,
                // because it names the result and is the key for the instrument lookups in the
                // TheoVal, Speed, TV, YTV and Straddle cases.
                string symbol = _quoteApi.SymbolLookup(-3, jobj3["s"].ToString());

                // 获取所有希腊字母数据
                decimal dIV = GetDecimalFromJObject(jobj3, "iv");
                // All raw values are read up front, whatever the list holds, and each case below
                // uses only its own local. The pairing of short JSON keys to fields is defined
                // only here: for example "iv" feeds ImpVol, "piv" feeds PreImpVol, and "aiv" feeds
                // SIV.
                decimal dMIV = GetDecimalFromJObject(jobj3, "miv");
                decimal dCPIV = GetDecimalFromJObject(jobj3, "cpiv");
                decimal PIV = GetDecimalFromJObject(jobj3, "piv");
                decimal BIV = GetDecimalFromJObject(jobj3, "biv");
                GetDecimalFromJObject(jobj3, "biv2");
                GetDecimalFromJObject(jobj3, "biv3");
                GetDecimalFromJObject(jobj3, "biv4");
                GetDecimalFromJObject(jobj3, "biv5");
                decimal SIV = GetDecimalFromJObject(jobj3, "aiv");
                GetDecimalFromJObject(jobj3, "aiv2");
                GetDecimalFromJObject(jobj3, "aiv3");
                GetDecimalFromJObject(jobj3, "aiv4");
                GetDecimalFromJObject(jobj3, "aiv5");
                // The short keys map to the Greeks: "de" feeds Delta, "ga" Gamma, "ve" Vega, "th"
                // Theta, "rh" Rho, and "thp" the theoretical value.
                decimal dDelta = GetDecimalFromJObject(jobj3, "de");
                decimal dGamma = GetDecimalFromJObject(jobj3, "ga");
                decimal dVega = GetDecimalFromJObject(jobj3, "ve");
                decimal dTheta = GetDecimalFromJObject(jobj3, "th");
                decimal dRho = GetDecimalFromJObject(jobj3, "rh");
                decimal dTheory = GetDecimalFromJObject(jobj3, "thp");
                decimal dTV = GetDecimalFromJObject(jobj3, "tv");
                GetDecimalFromJObject(jobj3, "ev");
                GetDecimalFromJObject(jobj3, "otv");
                // "stv" and "ystv" feed the ATV and YATV fields, while "tv" and "ytv" feed TV and
                // YTV.
                decimal dATV = GetDecimalFromJObject(jobj3, "stv");
                decimal dYTV = GetDecimalFromJObject(jobj3, "ytv");
                decimal dYATV = GetDecimalFromJObject(jobj3, "ystv");
                // These keys feed the higher-order Greeks: "ch" Charm, "va" Vanna, "vo" Vomma,
                // "spe" Speed and "zo" Zomma. "tdtx" feeds TDTime.
                decimal dCharm = GetDecimalFromJObject(jobj3, "ch");
                decimal dVanna = GetDecimalFromJObject(jobj3, "va");
                decimal dVomma = GetDecimalFromJObject(jobj3, "vo");
                decimal dSpeed = GetDecimalFromJObject(jobj3, "spe");
                decimal dZomma = GetDecimalFromJObject(jobj3, "zo");
                decimal dTDTime = GetDecimalFromJObject(jobj3, "tdtx");
                decimal vix = GetDecimalFromJObject(jobj3, "vix");
                decimal dFIV = GetDecimalFromJObject(jobj3, "fiv");
                decimal dYFIV = GetDecimalFromJObject(jobj3, "yfiv");
                // The hvN keys feed the matching HV_WN fields, so "hv13" becomes HV_W13.
                decimal dHV_W4 = GetDecimalFromJObject(jobj3, "hv4");
                GetDecimalFromJObject(jobj3, "phv4");
                decimal dHV_W8 = GetDecimalFromJObject(jobj3, "hv8");
                decimal dHV_W13 = GetDecimalFromJObject(jobj3, "hv13");
                decimal dHV_W26 = GetDecimalFromJObject(jobj3, "hv26");
                decimal dHV_W52 = GetDecimalFromJObject(jobj3, "hv52");
                // Volume and open-interest counts are read as longs and later copied as they are,
                // without the 10^10 scaling used for the decimal values.
                long lCallVol = GetLongFromJObject(jobj3, "cvol");
                long lPutVol = GetLongFromJObject(jobj3, "pvol");
                long lCallOI = GetLongFromJObject(jobj3, "coi");
                long lPutOI = GetLongFromJObject(jobj3, "poi");
                long yCallVol = GetLongFromJObject(jobj3, "ycvol");
                long yPutVol = GetLongFromJObject(jobj3, "ypvol");
                long yCallOI = GetLongFromJObject(jobj3, "ycoi");
                long yPutOI = GetLongFromJObject(jobj3, "ypoi");
                // These ratio fields come from keys that differ from their names: LR reads "gr",
                // RealLR "lv", OPR "pr", ROI "yn" and BER "pbp".
                decimal dLR = GetDecimalFromJObject(jobj3, "gr");
                decimal dRealLR = GetDecimalFromJObject(jobj3, "lv");
                decimal dOPR = GetDecimalFromJObject(jobj3, "pr");
                decimal dROI = GetDecimalFromJObject(jobj3, "yn");
                decimal dBER = GetDecimalFromJObject(jobj3, "pbp");

                decimal dCSkew = GetDecimalFromJObject(jobj3, "cskew");
                decimal dPSkew = GetDecimalFromJObject(jobj3, "pskew");
                decimal dskew = GetDecimalFromJObject(jobj3, "skew");
                decimal dStraddle = GetDecimalFromJObject(jobj3, "stra");
                decimal dStraddleStrike = GetDecimalFromJObject(jobj3, "stras");
                // Bid comes from "bp1" and Ask from "sp1".
                decimal dBid = GetDecimalFromJObject(jobj3, "bp1");
                decimal dAsk = GetDecimalFromJObject(jobj3, "sp1");
                // Symbol is set before the loop starts, since several cases pass result.Symbol to
                // instrument lookups and display helpers.
                GreeksData result = new GreeksData(symbol);
                result.Symbol = symbol;
                // The loop order matches the list order. Each case writes only its own fields, so
                // no case depends on another case having run first.
                for (int i = 0; i < t2.Count; i++)
                {
                    string item = t2[i];
                    switch (item)
                    {
                        case "ImpVol":
                            // A raw value equal to long.MinValue is kept as the marker. Any other
                            // value becomes a fixed-point long scaled by 10^10 and truncated
                            // toward zero, so 0.25 becomes 2,500,000,000. A raw value above about
                            // 922,337,203 in magnitude cannot fit in a long after scaling; the
                            // cast throws, and the method returns null.
                            result.ImpVol = dIV == long.MinValue ? long.MinValue : (long)(dIV * 10000000000L);
                            // When IVDisplayType is 0, the value passed for display is multiplied
                            // by another 100, so 2,500,000,000 is shown as 250,000,000,000. The
                            // marker is passed through unchanged. Other settings display the
                            // stored value as it is.
                            if (_gobalSetting.IVDisplayType == 0)
                                result.ImpVolString = GreeksConvertToDisplay(3, result.ImpVol == long.MinValue ? long.MinValue : result.ImpVol*100, frac_IV, 0);
                            else
                                result.ImpVolString = GreeksConvertToDisplay(3, result.ImpVol, frac_IV, 0);
                            break;
                        case "MIV":
                            // MIV follows the same scaling and IVDisplayType rule as ImpVol.
                            result.MIV = dMIV == long.MinValue ? long.MinValue : (long)(dMIV * 10000000000L);
                            if(_gobalSetting.IVDisplayType == 0)
                                result.MIVString = GreeksConvertToDisplay(3, result.MIV == long.MinValue ? long.MinValue : result.MIV*100, frac_IV, 0);
                            else
                                 result.MIVString = GreeksConvertToDisplay(3, result.MIV, frac_IV, 0);
                            // MarginString is also derived here from the scaled MIV, which is
                            // passed in the fourth argument slot with display type 5 rather than
                            // as the second argument.
                            result.MarginString = GreeksConvertToDisplay(5, 0, 0, result.MIV);
                            break;
                        case "CPIV":
                            // CPIV always uses the stored value for display and ignores
                            // IVDisplayType.
                            result.CPIV = dCPIV == long.MinValue ? long.MinValue : (long)(dCPIV * 10000000000L);
                            result.CPIVString = GreeksConvertToDisplay(3, result.CPIV, frac_IV, 0);
                            break;
                        case "PreImpVol":
                            // The same "piv" value fills both PreImpVol, shown with type 3, and
                            // PreVolatility, shown with type 1.
                            result.PreImpVol = PIV == long.MinValue ? long.MinValue : (long)(PIV * 10000000000L);
                            result.PreImpVolString = GreeksConvertToDisplay(3, result.PreImpVol, frac_IV, 0);
                            result.PreVolatility = PIV == long.MinValue ? long.MinValue : (long)(PIV * 10000000000L);
                            result.PreVolatilityString = GreeksConvertToDisplay(1, result.PreVolatility, frac_IV, 0);
                            break;
                        case "BIV":
                             result.BIV = BIV == long.MinValue ? long.MinValue : (long)(BIV * 10000000000L);
                            result.BIVString = GreeksConvertToDisplay(3, result.BIV, frac_IV, 0);
                            break;
                        case "SIV":
                             result.SIV = SIV == long.MinValue ? long.MinValue : (long)(SIV * 10000000000L);
                            result.SIVString = GreeksConvertToDisplay(3, result.SIV, frac_IV, 0);
                            break;
                        case "Delta":
                             result.Delta = dDelta == long.MinValue ? long.MinValue : (long)(dDelta * 10000000000L);
                            // Delta is the only field shown with display type 21, using its own
                            // frac_Delta precision. The other Greeks in this switch use types 3 or
                            // 2.
                            result.DeltaString = GreeksConvertToDisplay(21, result.Delta, frac_Delta, 0);
                            break;
                        case "Gamma":
                             result.Gamma = dGamma == long.MinValue ? long.MinValue : (long)(dGamma * 10000000000L);
                            result.GammaString = GreeksConvertToDisplay(3, result.Gamma, frac_Gamma, 0);
                            break;
                        case "Vega":
                             result.Vega = dVega == long.MinValue ? long.MinValue : (long)(dVega * 10000000000L);
                            result.VegaString = GreeksConvertToDisplay(3, result.Vega, frac_Vega, 0);
                            break;
                        case "Theta":
                             result.Theta = dTheta == long.MinValue ? long.MinValue : (long)(dTheta * 10000000000L);
                            result.ThetaString = GreeksConvertToDisplay(3, result.Theta, frac_Theta, 0);
                            break;
                        case "Rho":
                             result.Rho = dRho == long.MinValue ? long.MinValue : (long)(dRho * 10000000000L);
                            result.RhoString = GreeksConvertToDisplay(3, result.Rho, frac_Rho, 0);
                            break;
                        case "TheoVal":
                             result.TheoVal = dTheory == long.MinValue ? long.MinValue : (long)(dTheory * 10000000000L);
                            // The theoretical value goes in the fourth argument slot with type 4.
                            // If that gives a non-empty string, the string is then re-rounded to
                            // the number of decimals in the instrument's tick size.
                            result.TheoryString = GreeksConvertToDisplay(4, 0, 0, result.TheoVal);
                            if (result.TheoryString != "")
                            {
                                // fl is the number of decimals to keep. It stays -1 if the
                                // instrument lookup throws, and then the display string is left
                                // exactly as GreeksConvertToDisplay produced it.
                                int fl = -1;
                                try
                                {
                                    var OneInstrumentInf = TCoreAPI.Util.GetInstrumentInfo(result.Symbol);

                                    double tt = 0;
                                    // The decimal count comes from the characters after the '.' in
                                    // the tick size's text: a tick of 0.05 gives "0.05", and 4 - 1
                                    // - 1 = 2. A tick of 1 has no '.', so fl is 0. A tick size
                                    // that does not parse falls back to 2 decimals.
                                    if (double.TryParse(OneInstrumentInf.TickSize, out tt))
                                    {
                                        string v0 = tt.ToString();
                                        if (v0.IndexOf('.') > 0)
                                            fl = v0.Length - v0.IndexOf('.') - 1;
                                        else
                                            fl = 0;
                                    }
                                    else
                                        fl = 2;

                                }
                                catch (Exception ex1)
                                {
                                    // A lookup failure is logged, and the Greeks parsing carries
                                    // on with fl still -1.
                                    _logManager.Error(ex1.Message + Environment.NewLine + ex1.StackTrace, 2161, "ParseSnapshotGreeksData", @"C:\Projects\MDIPrismFramework\05.Services\RenneTix\RenneTix.cs");
                                }
                                if (fl >= 0)
                                {
                                    decimal scTheo = 0;
                                    // If the display string does not parse as a decimal, scTheo
                                    // stays 0 and the output becomes zero at the chosen precision,
                                    // for example "0.00".
                                    decimal.TryParse(result.TheoryString, out scTheo);
                                    // Midpoints round away from zero before F-formatting, so 1.235
                                    // with fl = 2 becomes "1.24" and 7.5 with fl = 0 becomes "8".
                                    result.TheoryString = string.Format("{0:F" + fl.ToString() + "}", Math.Round(scTheo, fl, MidpointRounding.AwayFromZero));
                                }
                            }
                            break;
                        case "TV":
                            result.TV = dTV == long.MinValue ? long.MinValue : (long)(dTV * 10000000000L);
                            // TV and ATV are formatted through TCoreConvertToDisplay with the
                            // symbol, so their display follows the instrument's price format
                            // rather than a frac_* precision.
                            result.TVString = TCoreConvertToDisplay(result.Symbol, result.TV);
                            break;
                        case "ATV":
                            result.ATV = dATV == long.MinValue ? long.MinValue : (long)(dATV * 10000000000L);
                            result.ATVString = TCoreConvertToDisplay(result.Symbol, result.ATV);
                            break;
                        case "YTV":
                            result.YTV = dYTV == long.MinValue ? long.MinValue : (long)(dYTV * 10000000000L);
                            // The yesterday values call TCoreAPI.Util.ConvertToDisplay directly
                            // and show an empty string when the stored value is the long.MinValue
                            // marker.
                            result.YTVString = (decimal)result.YTV == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(result.Symbol, result.YTV);
                            break;
                        case "YATV":
                            result.YATV = dYATV == long.MinValue ? long.MinValue : (long)(dYATV * 10000000000L);
                            result.YATVString = (decimal)result.YATV == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(result.Symbol, result.YATV);
                            break;
                        case "Charm":
                            result.Charm = dCharm == long.MinValue ? long.MinValue : (long)(dCharm * 10000000000L);
                            // Charm, Vanna, Vomma, Speed and Zomma all share the frac_Greeks
                            // precision. Speed alone uses display type 2 instead of 3.
                            result.CharmString = GreeksConvertToDisplay(3, result.Charm, frac_Greeks, 0);
                            break;
                        case "Vanna":
                             result.Vanna = dVanna == long.MinValue ? long.MinValue : (long)(dVanna * 10000000000L);
                            result.VannaString = GreeksConvertToDisplay(3, result.Vanna, frac_Greeks, 0);
                            break;
                        case "Vomma":
                             result.Vomma = dVomma == long.MinValue ? long.MinValue : (long)(dVomma * 10000000000L);
                            result.VommaString = GreeksConvertToDisplay(3, result.Vomma, frac_Greeks, 0);
                            break;
                        case "Speed":
                             result.Speed = dSpeed == long.MinValue ? long.MinValue : (long)(dSpeed * 10000000000L);
                            result.SpeedString = GreeksConvertToDisplay(2, result.Speed, frac_Greeks, 0);
                            try
                            {
                                // The marker test is done on the raw dSpeed, which matches the
                                // scaled result.Speed because the marker is kept unscaled.
                                if (dSpeed == long.MinValue)
                                {
                                    result.DSpeed = long.MinValue;
                                    result.DSpeedString = ConvertToDollarGreeksString(result.DSpeed);

                                }
                                else
                                {
                                    decimal dest = 0;
                                    // If PointValue does not parse, DSpeed and DSpeedString keep
                                    // whatever they held. If the lookup throws, the empty catch
                                    // below does the same, while Speed and SpeedString already
                                    // hold their values.
                                    if (decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(result.Symbol).PointValue, out dest))
                                    {
                                        // dSpeed is the raw decimal taken from the record, not the
                                        // scaled result.Speed, so it is multiplied by the point
                                        // value directly; for example, a raw 2 with a point value
                                        // of 10 gives 20.
                                        result.DSpeed = dSpeed * dest;
                                        result.DSpeedString = ConvertToDollarGreeksString(result.DSpeed);

                                    }
                                }
                            }
                            catch
                            {
                                
                            }
                           
                            break;
                        case "Zomma":
                             result.Zomma = dZomma == long.MinValue ? long.MinValue : (long)(dZomma * 10000000000L);
                            result.ZommaString = GreeksConvertToDisplay(3, result.Zomma, frac_Greeks, 0);
                            break;
                        case "TDTime":
                             result.TDTime = dTDTime == long.MinValue ? long.MinValue : (long)(dTDTime * 10000000000L);
                            // TDTime uses display type 6 with a fixed 4 decimals, not a frac_*
                            // setting.
                            result.TDTimeString = GreeksConvertToDisplay(6, result.TDTime, 4, decimal.Zero);
                            break;
                        case "VIX":
                            // VIX is only stored in scaled form. No display string is built for it
                            // here.
                            result.VIX = vix == long.MinValue ? long.MinValue : (long)(vix * 10000000000L);
                            break;
                        case "FIV":
                             result.FIV = dFIV == long.MinValue ? long.MinValue : (long)(dFIV * 10000000000L);
                            // FIV and YFIV are shown with type 1 and frac_IV.
                            result.FIVString = GreeksConvertToDisplay(1, result.FIV, frac_IV, 0);
                            break;
                        case "YFIV":
                            result.YFIV = dYFIV == long.MinValue ? long.MinValue : (long)(dYFIV * 10000000000L);
                            result.YFIVString = GreeksConvertToDisplay(1, result.YFIV, frac_IV, 0);
                            break;
                        case "HV-w4":
                             result.HV_W4 = dHV_W4 == long.MinValue ? long.MinValue : (long)(dHV_W4 * 10000000000L);
                            // All five historical volatility windows are shown with type 3 and the
                            // implied-volatility precision frac_IV.
                            result.HV_W4String = GreeksConvertToDisplay(3, result.HV_W4, frac_IV, 0);
                            break;
                        case "HV-w8":
                             result.HV_W8 = dHV_W8 == long.MinValue ? long.MinValue : (long)(dHV_W8 * 10000000000L);
                            result.HV_W8String = GreeksConvertToDisplay(3, result.HV_W8, frac_IV, 0);
                            break;
                        case "HV-w13":
                             result.HV_W13 = dHV_W13 == long.MinValue ? long.MinValue : (long)(dHV_W13 * 10000000000L);
                            result.HV_W13String = GreeksConvertToDisplay(3, result.HV_W13, frac_IV, 0);
                            break;
                        case "HV-w26":
                             result.HV_W26 = dHV_W26 == long.MinValue ? long.MinValue : (long)(dHV_W26 * 10000000000L);
                            result.HV_W26String = GreeksConvertToDisplay(3, result.HV_W26, frac_IV, 0);
                            break;
                        case "HV-w52":
                             result.HV_W52 = dHV_W52 == long.MinValue ? long.MinValue : (long)(dHV_W52 * 10000000000L);
                            result.HV_W52String = GreeksConvertToDisplay(3, result.HV_W52, frac_IV, 0);
                            break;
                        case "CallOI":
                             // The count fields are plain copies of the longs read earlier, with
                             // no marker check or scaling.
                             result.CallOI = lCallOI;
                            break;
                        case "YCallOI":
                             result.YCallOI = yCallOI;
                            break;
                        case "CallVol":
                             result.CallVol = lCallVol;
                            break;
                        case "YCallVol":
                             result.YCallVol = yCallVol;
                            break;
                        case "PutOI":
                             result.PutOI = lPutOI;
                            break;
                        case "YPutOI":
                             result.YPutOI = yPutOI;
                            break;
                        case "PutVol":
                             result.PutVol = lPutVol;
                            break;
                        case "YPutVol":
                             result.YPutVol = yPutVol;
                            break;
                        case "LR":
                             result.LR = dLR == long.MinValue ? long.MinValue : (long)(dLR * 10000000000L);
                            // LR, RealLR, OPR, ROI and BER all use frac_IV but different display
                            // types: 3 for LR, 2 for RealLR and 1 for the rest.
                            result.LRString = GreeksConvertToDisplay(3, result.LR, frac_IV, 0);
                            break;
                        case "RealLR":
                             result.RealLR = dRealLR == long.MinValue ? long.MinValue : (long)(dRealLR * 10000000000L);
                            result.RealLRString = GreeksConvertToDisplay(2, result.RealLR, frac_IV, 0);
                            break;
                        case "OPR":
                             result.OPR = dOPR == long.MinValue ? long.MinValue : (long)(dOPR * 10000000000L);
                            result.OPRString = GreeksConvertToDisplay(1, result.OPR, frac_IV, 0);
                            break;
                        case "ROI":
                             result.ROI = dROI == long.MinValue ? long.MinValue : (long)(dROI * 10000000000L);
                            result.ROIString = GreeksConvertToDisplay(1, result.ROI, frac_IV, 0);
                            break;
                        case "BER":
                             result.BER = dBER == long.MinValue ? long.MinValue : (long)(dBER * 10000000000L);
                            result.BERString = GreeksConvertToDisplay(1, result.BER, frac_IV, 0);
                            break;
                        case "CSkew":
                            result.CSkew = dCSkew == long.MinValue ? long.MinValue : (long)(dCSkew * 10000000000L);
                            // The skew strings are formatted straight from the raw decimal to two
                            // places, so 1.2345 shows as "1.23", without passing through
                            // GreeksConvertToDisplay.
                            result.CSkewString = dCSkew.ToString("F2");
                            break;
                        case "PSkew":
                            result.PSkew = dPSkew == long.MinValue ? long.MinValue : (long)(dPSkew * 10000000000L);
                            result.PSkewString = dPSkew.ToString("F2");
                            break;
                        case "Straddle":
                             result.Straddle = dStraddle == long.MinValue ? long.MinValue : (long)(dStraddle * 10000000000L);
                            // The straddle price uses TCoreConvertToDisplay2 with the symbol, so
                            // it follows the instrument's price format.
                            result.StraddleString = TCoreConvertToDisplay2(result.Symbol, result.Straddle);
                            break;
                        case "StraddleStrike":
                             result.StraddleStrike = dStraddleStrike == long.MinValue ? long.MinValue : (long)(dStraddleStrike * 10000000000L);
                            // StraddleStrike uses the same type-4, fourth-slot form as TheoVal but
                            // is not re-rounded to the tick size.
                            result.StraddleStrikeString = GreeksConvertToDisplay(4, 0, 0, result.StraddleStrike);
                            break;
                        case "Ask":
                             // Ask and Bid are stored only in scaled form. No display strings are
                             // set for them here.
                             result.Ask = dAsk == long.MinValue ? long.MinValue : (long)(dAsk * 10000000000L);
                            break;
                        case "Bid":
                             result.Bid = dBid == long.MinValue ? long.MinValue : (long)(dBid * 10000000000L);
                            break;
                    }
                }
                // Fields whose names are missing from the list, or which have no case, keep the
                // defaults given by the GreeksData constructor.
                return result;
            }
            catch (Exception ex)
            {

            }
            // Reached only when the try block threw, so callers get null rather than a partly
            // filled GreeksData.
            return null;
        }
    }
}
