
/*
 * Reads one row, chosen by index, from time-and-sales series cached in per-kind dictionaries, and
 * turns it into a result object that carries both the raw integer fields and their display
 * strings. The three getters work the same way. Each builds a comma-joined key, locks its
 * dictionary, takes the cached TimeAndSales and fills a borrowed TimeAndSalesItem through
 * GetItem(Index). It then reads named fields and formats them with the frac_IV, frac_TV or
 * frac_Greeks digit counts, sets IsLast and releases the item. Raw values are integers scaled by
 * 10000000000, and long.MinValue marks an absent value, which most formatters show as "-". A
 * missing key or any exception gives null. ClearDataParam resets a DataParameters to zeros and
 * empty strings.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;


using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Returns row Index of the series cached in dict_SecGreeks as a SecGreeksData holding each
        /// raw field next to its formatted string. Index is passed unchanged to
        /// TimeAndSales.GetItem, so if that call throws, the catch below turns the throw into a
        /// null result. The caller must already have stored a series under the matching key;
        /// otherwise the result is null.
        /// </summary>
        public SecGreeksData Get1SecGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                // The key joins three parts with commas. With no PiecewiseKey, symbol "ABC",
                // StartTime 900 and EndTime 1330 give "ABC,900,1330". With PiecewiseKey "P1",
                // StartTime is dropped and the key becomes "ABC,P1,1330". The key must match the
                // stored key character for character, or the lookup misses.
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }

                // The lock is held for the whole read. Other code that locks the same dictionary
                // therefore cannot replace or remove this series while the item is being filled
                // and read.
                lock (dict_SecGreeks)
                {
                    // When the key is absent, control leaves the lock and reaches the final return
                    // null without logging anything. A null result therefore means either "not
                    // cached" or "failed".
                    if (dict_SecGreeks.ContainsKey(key))
                    {
                        TimeAndSales ts = dict_SecGreeks[key];

                        // The item is borrowed here and handed back by ReleaseTimeAndSalesItem
                        // just before the successful return. GetItem overwrites its contents with
                        // row Index.
                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        ts.GetItem(Index, item);

                        long v0 = item.GetItemValue("Volatility");
                        // Implied volatilities in this method go through IVConvertToDisplay with
                        // mode 1 and frac_IV digits. Deltas and the CTR/PTR pairs below are
                        // formatted inline instead.
                        string v1 = IVConvertToDisplay(1, v0, frac_IV, 0);
                        long v2 = item.GetItemValue("IVOut");
                        string v3 = IVConvertToDisplay(1, v2, frac_IV, 0);
                        long v4 = item.GetItemValue("Calld"); // 第n週買權delta
                        long v5 = item.GetItemValue("Putd"); // 第n週賣權delta
                        string v63, v64;
                        // The delta is scaled down by 10000000000, multiplied by 100 and rounded
                        // to frac_IV digits. A raw 5000000000 gives 0.5 × 100 = 50, shown as
                        // "50.00" when frac_IV is 2. The sentinel gives "-".
                        v63 = v4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v4 / 10000000000 * 100, frac_IV));//第n週買權Delta
                        v64 = v5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v5 / 10000000000 * 100, frac_IV));//第n週賣權Delta

                        long v8, v9;
                        v8 = item.GetItemValue("CTR"); // 合成期貨買權波動度
                        v9 = item.GetItemValue("PTR"); // 合成期貨賣權波動度
                        string v10, v11, v12, v13, v14;

                        // CTR and PTR use the same ×100 inline rule as the deltas, so the same raw
                        // number formats the same way in both places.
                        v10 = v8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v8 / 10000000000 * 100, frac_IV));
                        v11 = v9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v9 / 10000000000 * 100, frac_IV));

                        long v16, v17;
                        v16 = item.GetItemValue("RCTR"); // 合成期貨買權理論選擇權價值
                        v17 = item.GetItemValue("RPTR"); // 合成期貨賣權理論選擇權價值
                        // The theoretical-value pair also uses the ×100 rule with frac_IV digits,
                        // not frac_TV.
                        v12 = v16 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v16 / 10000000000 * 100, frac_IV));
                        v13 = v17 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v17 / 10000000000 * 100, frac_IV));
                        long v18 = item.GetItemValue("FIV");//第n週定價波動率
                        v14 = IVConvertToDisplay(1, v18, frac_IV, 0);//第n週定價波動率
                        long v19 = item.GetItemValue("25FCIV");//第n週25Delta買權波動度
                        long v20 = item.GetItemValue("25FPIV");//第n週25Delta賣權波動度
                        string v21, v22;
                        v21 = IVConvertToDisplay(1, v19, frac_IV, 0);
                        v22 = IVConvertToDisplay(1, v20, frac_IV, 0);

                        GetTickSizeDigit(Symbol);

                        long v23 = item.GetItemValue("25DCStraddle");//第n週25Delta買權跨式理論價
                        long v24 = item.GetItemValue("25DPStraddle");//第n週25Delta賣權跨式理論價
                        string v25, v26;
                        // The straddle prices are formatted by symbol through
                        // TCoreConvertToDisplay2 rather than by the 10000000000 rule. Any sentinel
                        // handling is left to that method.
                        v25 = TCoreConvertToDisplay2(Symbol, v23);
                        v26 = TCoreConvertToDisplay2(Symbol, v24);

                        long v27 = item.GetItemValue("10DCStraddle");//第n週10Delta買權跨式理論價
                        long v28 = item.GetItemValue("10DPStraddle");//第n週10Delta賣權跨式理論價
                        string v29, v30;
                        v29 = TCoreConvertToDisplay2(Symbol, v27);
                        v30 = TCoreConvertToDisplay2(Symbol, v28);

                        long v31 = item.GetItemValue("25DCTV");//第n週25Delta買權時間價值
                        long v32 = item.GetItemValue("25DPTV");//第n週25Delta賣權時間價值
                        string v33, v34;
                        // Time values use frac_TV and the ×100 rule. Math.Round on decimal rounds
                        // a midpoint to even, so a raw 1234500000 gives 12.345, which is shown as
                        // "12.34" with frac_TV 2, not "12.35".
                        v33 = v31 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v31 / 10000000000 * 100, frac_TV));
                        v34 = v32 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v32 / 10000000000 * 100, frac_TV));

                        long v35 = item.GetItemValue("10DCTV");//第n週10Delta買權時間價值
                        long v36 = item.GetItemValue("10DPTV");//第n週10Delta賣權時間價值
                        string v37, v38;
                        v37 = v35 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v35 / 10000000000 * 100, frac_TV));
                        v38 = v36 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v36 / 10000000000 * 100, frac_TV));

                        long v39 = item.GetItemValue("Straddle");//第n週跨式價格
                        string v40;
                        v40 = TCoreConvertToDisplay2(Symbol, v39);

                        long v41 = item.GetItemValue("ATV");//第n週平均時間價值
                        string v42;
                        // Unlike the 25- and 10-delta time values above, the average time value is
                        // only scaled down, with no ×100. A raw 1234500000 is shown as "0.12" with
                        // frac_TV 2.
                        v42 = v41 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v41 / 10000000000, frac_TV));

                        // StraddleWeight is not stored in the result. It is used only by the two
                        // dollar strings further down, where the sentinel in it also yields "-".
                        long v43 = item.GetItemValue("StraddleWeight"); // 第n週跨式貴重係數

                        long v46 = item.GetItemValue("25DCIV");//第n週25Delta買權IV
                        long v47 = item.GetItemValue("25DPIV");//第n週25Delta賣權IV
                        long v48 = item.GetItemValue("10DCIV");//第n週10Delta買權IV
                        long v49 = item.GetItemValue("10DPIV");//第n週10Delta賣權IV
                        string v50, v51;
                        string v52, v53;

                        v50 = IVConvertToDisplay(1, v46, frac_IV, 0);
                        v51 = IVConvertToDisplay(1, v47, frac_IV, 0);
                        v52 = IVConvertToDisplay(1, v48, frac_IV, 0);
                        v53 = IVConvertToDisplay(1, v49, frac_IV, 0);

                        // These four percentiles are not converted to strings. They go into
                        // decimal fields after the checks further down.
                        long v54 = item.GetItemValue("IV-Percentile");//IV百分比
                        long v55 = item.GetItemValue("CSkew-Percentile");//Call Skew百分比
                        long v56 = item.GetItemValue("PSkew-Percentile");//Put Skew百分比
                        long v57 = item.GetItemValue("Spread-Percentile");//Spread百分比

                        SecGreeksData data = new SecGreeksData();
                        // TradingDay and TradingHours come back as long and are narrowed to int
                        // for Date and Time.
                        data.Date = (int)item.GetItemValue("TradingDay");
                        data.Time = (int)item.GetItemValue("TradingHours");
                        data.Symbol = ts.Symbol;
                        data.CallD = v4;
                        data.PutD = v5;
                        data.Volatility = v0;
                        data.IVOut = v2;
                        data.CTR = v8;
                        data.PTR = v9;
                        data.RCTR = v16;
                        data.RPTR = v17;
                        data.FIV = v18;
                        data.D25FCIV = v19;
                        data.D25FPIV = v20;
                        data.D25CStraddle = v23;
                        data.D25PStraddle = v24;
                        data.D10CStraddle = v27;
                        data.D10PStraddle = v28;
                        data.D25CTV = v31;
                        data.D25PTV = v32;
                        data.D10CTV = v35;
                        data.D10PTV = v36;
                        data.Straddle = v39;
                        data.ATV = v41;
                        data.CIV25D = v46;
                        data.PIV25D = v47;
                        data.CIV10D = v48;
                        data.PIV10D = v49;
                        //IV百分比
                        if (v54 != long.MinValue)
                        {
                            // A present percentile is scaled down by 10000000000 with no ×100 and
                            // rounded to frac_Greeks digits. For example, a raw 7500000000 gives
                            // 0.75.
                            data.IV_Percentile = Math.Round((decimal)v54 / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            // For an absent percentile, the sentinel is converted to decimal
                            // unchanged. The field then holds -9223372036854775808 rather than a
                            // dash, and readers must test for that value.
                            data.IV_Percentile = v54;
                        }
                        //Call Skew百分比
                        if (v55 != long.MinValue)
                        {
                            data.CSkew_Percentile = Math.Round((decimal)v55 / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            data.CSkew_Percentile = v55;
                        }
                        //Put Skew百分比
                        if (v56 != long.MinValue)
                        {
                            data.PSkew_Percentile = Math.Round((decimal)v56 / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            data.PSkew_Percentile = v56;
                        }
                        //Spread百分比
                        if (v57 != long.MinValue)
                        {
                            data.Spread_Percentile = Math.Round((decimal)v57 / 10000000000, frac_Greeks);
                        }
                        else
                        {
                            data.Spread_Percentile = v57;
                        }

                        // The string fields below are filled from locals computed earlier. Each
                        // must stay paired with the raw field of the same name assigned above.
                        data.CallDString = v63;//第n週買權Delta
                        data.PutDString = v64;//第n週賣權Delta
                        data.VolatilityString = v1;
                        data.IVOutString = v3;
                        data.CTRString = v10;
                        data.PTRString = v11;
                        data.RCTRString = v12;
                        data.RPTRString = v13;
                        data.FIVString = v14;
                        data.D25FCIVString = v21;
                        data.D25FPIVString = v22;
                        data.D25CStraddleString = v25;
                        data.D25PStraddleString = v26;
                        data.D10CStraddleString = v29;
                        data.D10PStraddleString = v30;
                        data.D25CTVString = v33;
                        data.D25PTVString = v34;
                        data.D10CTVString = v37;
                        data.D10PTVString = v38;
                        data.StraddleString = v40;
                        data.ATVString = v42;

                        // The dollar string is the straddle scaled down by 10000000000 and then
                        // multiplied by the raw StraddleWeight, which is not scaled down. A
                        // straddle of 30000000000 with a weight of 50 gives 150. A sentinel in the
                        // weight field also shows "-".
                        data.StraddleDollarString = (v39 == long.MinValue || v43 == long.MinValue) ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)v39 / 10000000000 * (decimal)v43);
                        // The ATV dollar string follows the straddle rule: ATV scaled down by
                        // 10000000000, times the unscaled weight. A raw ATV of 20000000000 with a
                        // weight of 50 gives 100 before GreeksConvertToDisplay mode 7 formats it.
                        data.ATVDollarString = (v41 == long.MinValue || v43 == long.MinValue) ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)v41 / 10000000000 * (decimal)v43);

                        string skewString;
                        long skew;
                        // CPIVToCPSkew takes a delta (call here, put next) together with the
                        // overall Volatility and returns the skew both as a raw long and as a
                        // string.
                        CPIVToCPSkew(v4, v0, out skewString, out skew);
                        data.CSkew = skew;
                        data.CSkewString = skewString;
                        // The same out variables are reused for the put side. The call results
                        // must therefore be copied into data before this call overwrites them.
                        CPIVToCPSkew(v5, v0, out skewString, out skew);
                        data.PSkew = skew;
                        data.PSkewString = skewString;

                        data.CIV25DString = v50;
                        data.PIV25DString = v51;
                        data.CIV10DString = v52;
                        data.PIV10DString = v53;

                        // The mid, buy-side and sell-side pricing volatilities are stored raw and
                        // formatted with IVConvertToDisplay mode 1, like the other IVs.
                        long v75 = item.GetItemValue("MIV"); // 定價波動度中點
                        long v76 = item.GetItemValue("BIV"); //定價波動度買方
                        long v77 = item.GetItemValue("SIV"); //定價波動度賣方

                        data.MIV = v75;
                        data.BIV = v76;
                        data.SIV = v77;

                        data.MIVString = IVConvertToDisplay(1, v75, frac_IV, 0);
                        data.BIVString = IVConvertToDisplay(1, v76, frac_IV, 0);
                        data.SIVString = IVConvertToDisplay(1, v77, frac_IV, 0);

                        long v78, v79, v80, v81, v82, v83, v84, v85, v86, v87;

                        // The five call-side and five put-side IV fields are read by name, kept
                        // raw, and each formatted the same way below.
                        v78 = item.GetItemValue("CRIV1");
                        v79 = item.GetItemValue("CRIV2");
                        v80 = item.GetItemValue("CIIV1");
                        v81 = item.GetItemValue("CIIV2");
                        v82 = item.GetItemValue("CIIV3");

                        v83 = item.GetItemValue("PRIV1");
                        v84 = item.GetItemValue("PRIV2");
                        v85 = item.GetItemValue("PIIV1");
                        v86 = item.GetItemValue("PIIV2");
                        v87 = item.GetItemValue("PIIV3");

                        data.CRIV1 = v78;
                        data.CRIV2 = v79;
                        data.CIIV1 = v80;
                        data.CIIV2 = v81;
                        data.CIIV3 = v82;

                        data.PRIV1 = v83;
                        data.PRIV2 = v84;
                        data.PIIV1 = v85;
                        data.PIIV2 = v86;
                        data.PIIV3 = v87;

                        data.CRIV1String = IVConvertToDisplay(1, v78, frac_IV, 0);
                        data.CRIV2String = IVConvertToDisplay(1, v79, frac_IV, 0);
                        data.CIIV1String = IVConvertToDisplay(1, v80, frac_IV, 0);
                        data.CIIV2String = IVConvertToDisplay(1, v81, frac_IV, 0);
                        data.CIIV3String = IVConvertToDisplay(1, v82, frac_IV, 0);

                        data.PRIV1String = IVConvertToDisplay(1, v83, frac_IV, 0);
                        data.PRIV2String = IVConvertToDisplay(1, v84, frac_IV, 0);
                        data.PIIV1String = IVConvertToDisplay(1, v85, frac_IV, 0);
                        data.PIIV2String = IVConvertToDisplay(1, v86, frac_IV, 0);
                        data.PIIV3String = IVConvertToDisplay(1, v87, frac_IV, 0);

                        // IsLast is set only for the final row, Index equal to ItemCount − 1, so a
                        // caller stepping through indexes can tell when to stop. For an empty
                        // series, no Index matches.
                        if (Index == ts.ItemCount - 1) data.IsLast = true;

                        // The item goes back before returning. The returned data holds copies of
                        // the values it needs and no reference to the item.
                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception raised inside the try, including from GetItem or a converter, is
                // logged with its message and stack trace. The method then returns null, the same
                // as for a missing key.
                _logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// A lighter counterpart of Get1SecGreeksData that reads from dict_SecIv with the same key
        /// rule. It fills only the volatility, 25/10-delta IV, pricing-IV and CRIV/CIIV/PRIV/PIIV
        /// fields, so every other SecGreeksData member keeps its default value.
        /// </summary>
        public SecGreeksData Get1SecIvData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string key;
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    key = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }

                // This method locks dict_SecIv, a separate object from dict_SecGreeks, so the two
                // getters never wait on each other.
                lock (dict_SecIv)
                {
                    if (dict_SecIv.ContainsKey(key))
                    {
                        TimeAndSales ts = dict_SecIv[key];

                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        ts.GetItem(Index, item);

                        long v0;
                        string v1;
                        v0 = item.GetItemValue("Volatility");
                        // Volatility is formatted inline here: scaled down, ×100, frac_IV digits,
                        // and "-" for the sentinel. A raw 2500000000 gives "25.00" with frac_IV 2.
                        v1 = v0 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v0 / 10000000000 * 100, frac_IV));

                        long v2;
                        string v3;
                        v2 = item.GetItemValue("IVOut");
                        v3 = v2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v2 / 10000000000 * 100, frac_IV));

                        SecGreeksData data = new SecGreeksData();

                        data.Date = (int)item.GetItemValue("TradingDay");
                        data.Time = (int)item.GetItemValue("TradingHours");
                        data.Symbol = ts.Symbol;
                        data.Volatility = v0;
                        data.IVOut = v2;
                        data.VolatilityString = v1;
                        data.IVOutString = v3;

                        long v4, v5, v6, v7;
                        v4 = item.GetItemValue("25DCIV");
                        v5 = item.GetItemValue("25DPIV");
                        v6 = item.GetItemValue("10DCIV");
                        v7 = item.GetItemValue("10DPIV");

                        string v8, v9, v10, v11;
                        v8 = IVConvertToDisplay(1, v4, frac_IV, 0);
                        v9 = IVConvertToDisplay(1, v5, frac_IV, 0);
                        v10 = IVConvertToDisplay(1, v6, frac_IV, 0);
                        v11 = IVConvertToDisplay(1, v7, frac_IV, 0);
                        data.CIV25D = v4;
                        data.PIV25D = v5;
                        data.CIV10D = v6;
                        data.PIV10D = v7;
                        data.CIV25DString = v8;
                        data.PIV25DString = v9;
                        data.CIV10DString = v10;
                        data.PIV10DString = v11;

                        long v12, v13, v14;
                        v12 = item.GetItemValue("MIV");
                        v13 = item.GetItemValue("BIV");
                        v14 = item.GetItemValue("SIV");
                        data.MIV = v12;
                        data.BIV = v13;
                        data.SIV = v14;
                        data.MIVString = IVConvertToDisplay(1, v12, frac_IV, 0);
                        data.BIVString = IVConvertToDisplay(1, v13, frac_IV, 0);
                        data.SIVString = IVConvertToDisplay(1, v14, frac_IV, 0);

                        long v15, v16, v17, v18, v19;
                        long v20, v21, v22, v23, v24;
                        v15 = item.GetItemValue("CRIV1");
                        v16 = item.GetItemValue("CRIV2");
                        v17 = item.GetItemValue("CIIV1");
                        v18 = item.GetItemValue("CIIV2");
                        v19 = item.GetItemValue("CIIV3");

                        v20 = item.GetItemValue("PRIV1");
                        v21 = item.GetItemValue("PRIV2");
                        v22 = item.GetItemValue("PIIV1");
                        v23 = item.GetItemValue("PIIV2");
                        v24 = item.GetItemValue("PIIV3");

                        data.CRIV1 = v15;
                        data.CRIV2 = v16;
                        data.CIIV1 = v17;
                        data.CIIV2 = v18;
                        data.CIIV3 = v19;

                        data.PRIV1 = v20;
                        data.PRIV2 = v21;
                        data.PIIV1 = v22;
                        data.PIIV2 = v23;
                        data.PIIV3 = v24;

                        data.CRIV1String = IVConvertToDisplay(1, v15, frac_IV, 0);
                        data.CRIV2String = IVConvertToDisplay(1, v16, frac_IV, 0);
                        data.CIIV1String = IVConvertToDisplay(1, v17, frac_IV, 0);
                        data.CIIV2String = IVConvertToDisplay(1, v18, frac_IV, 0);
                        data.CIIV3String = IVConvertToDisplay(1, v19, frac_IV, 0);

                        data.PRIV1String = IVConvertToDisplay(1, v20, frac_IV, 0);
                        data.PRIV2String = IVConvertToDisplay(1, v21, frac_IV, 0);
                        data.PIIV1String = IVConvertToDisplay(1, v22, frac_IV, 0);
                        data.PIIV2String = IVConvertToDisplay(1, v23, frac_IV, 0);
                        data.PIIV3String = IVConvertToDisplay(1, v24, frac_IV, 0);

                        // IsLast follows the same last-row rule as in the Greeks getter.
                        if (Index == ts.ItemCount - 1) data.IsLast = true;

                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and answered with null, exactly as in the other getters.
                _logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        //取得Quote歷史分析資料
        public HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index)
        {
            // Reads row Index of the series in dict_HistoryTickData into a HistoryTickData with
            // price, delta, time-value, IV and dollar fields. This getter takes no PiecewiseKey,
            // so its key is always "Symbol,StartTime,EndTime", built twice below and identical
            // both times.
            try
            {
                lock (dict_HistoryTickData)
                {
                    // Example key: symbol "ABC" with StartTime 900 and EndTime 1330 is looked up
                    // as "ABC,900,1330". A miss returns null without logging.
                    if (dict_HistoryTickData.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        TimeAndSales ts = dict_HistoryTickData[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];

                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        ts.GetItem(Index, item);

                        long v0;
                        string v1;
                        v0 = item.GetItemValue("Volatility");
                        v1 = IVConvertToDisplay(1, v0, frac_IV, 0);

                        long v2;
                        string v3;
                        v2 = item.GetItemValue("IVOut");
                        v3 = IVConvertToDisplay(1, v2, frac_IV, 0);

                        long v4;
                        string v5;
                        v4 = item.GetItemValue("PreImpVol");
                        // PreImpVol is formatted with IVConvertToDisplay mode 1 for symbols
                        // starting with "TC.F.U_" and with mode 3 for all others. Both use frac_IV
                        // digits.
                        if (Symbol.StartsWith("TC.F.U_"))
                        {
                            v5 = IVConvertToDisplay(1, v4, frac_IV, 0);
                        }
                        else
                        {
                            v5 = IVConvertToDisplay(3, v4, frac_IV, 0);
                        }
                        long v6, v7, v8;
                        string v9, v10, v11, v12;
                        v8 = item.GetItemValue("CPIV");
                        v6 = item.GetItemValue("Calld");
                        v7 = item.GetItemValue("Putd");
                        // The item's own Date and FilledTime are overwritten from the TradingDay
                        // and TradingHours fields. The result's Date and Time, copied later from
                        // the item, therefore reflect those fields.
                        item.Date = (int)item.GetItemValue("TradingDay");
                        item.FilledTime = (int)item.GetItemValue("TradingHours");
                        // TradingPrice is read from the item's property, not by field name, and
                        // formatted by symbol through TCoreConvertToDisplay.
                        v9 = TCoreConvertToDisplay(Symbol, item.TradingPrice);
                        // CPIV always uses IVConvertToDisplay mode 3, unlike Volatility and IVOut,
                        // which use mode 1.
                        v10 = IVConvertToDisplay(3, v8, frac_IV, 0);

                        // Call and put deltas use the same ×100 frac_IV rule as in
                        // Get1SecGreeksData.
                        v11 = v6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v6 / 10000000000 * 100, frac_IV));
                        v12 = v7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v7 / 10000000000 * 100, frac_IV));

                        long v13, v14, v15, v16, v17;
                        string v18, v19, v20, v21, v22;
                        v13 = item.GetItemValue("TV");
                        v14 = item.GetItemValue("ATV");
                        v15 = item.GetItemValue("YTV");
                        v16 = item.GetItemValue("YATV");
                        v17 = item.GetItemValue("Delta");

                        // The four time values in this method are only scaled down, not ×100, and
                        // rounded to frac_TV. A raw 30000000000 gives "3.00" with frac_TV 2.
                        v18 = v13 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v13 / 10000000000, frac_TV));
                        v19 = v14 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v14 / 10000000000, frac_TV));
                        v20 = v15 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v15 / 10000000000, frac_TV));
                        v21 = v16 == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)v16 / 10000000000, frac_TV));

                        long v18_2;
                        v18_2 = item.GetItemValue("StraddleWeight");
                        // Integer division truncates the weight to whole units. A raw 25000000000
                        // becomes 2, and anything under 10000000000, including 0, becomes 0. The
                        // sentinel divides to a large negative number, which fails the > 0 check
                        // below.
                        v18_2 /= 10000000000;
                        if (v17 != long.MinValue)
                        {
                            // Multiplying by 100 here and dividing by 100 again in the format
                            // leaves the shown value at raw / 10000000000. A raw 4000000000
                            // becomes 400000000000, then 40, then 0.4, shown as "0.40" with
                            // frac_IV 2. data.Delta keeps the ×100 value.
                            v17 *= 100;
                        }
                        v22 = v17 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)v17 / 10000000000 / 100, frac_IV));

                        string v28 = "-";
                        // The ATV dollar string stays "-" unless the truncated weight is at least
                        // 1 and ATV is present. Here the raw, unscaled ATV is multiplied by the
                        // truncated weight. For example, ATV 3 with weight 2 passes 6 to
                        // GreeksConvertToDisplay mode 7.
                        if (v18_2 > 0)
                        {
                            if (v14 != long.MinValue)
                            {
                                decimal v27_dec = (decimal)v14 * (decimal)v18_2;
                                v28 = GreeksConvertToDisplay(7, 0, 0, v27_dec);
                            }
                        }

                        HistoryTickData data = new HistoryTickData();
                        // ItemIndex is taken from the filled item, not from the Index argument.
                        data.Symbol = ts.Symbol;
                        data.Date = item.Date;
                        data.ItemIndex = item.ItemIndex;
                        data.Time = item.FilledTime;
                        data.Volatility = v0;
                        data.VolatilityString = v1;
                        data.IVOut = v2;
                        data.IVOutString = v3;
                        data.PreImpVol = v4;
                        data.PreImpVolString = v5;
                        data.CallD = v6;
                        data.PutD = v7;
                        data.CallDString = v11;
                        data.PutDString = v12;
                        data.TradingPrice = item.TradingPrice;
                        data.TradingPriceString = v9;
                        data.CPIV = v8;
                        data.CPIVString = v10;
                        data.ATV = v14;
                        data.TV = v13;
                        data.YTV = v15;
                        data.YATV = v16;
                        data.ATVString = v19;
                        data.TVString = v18;
                        data.YTVString = v20;
                        data.YATVString = v21;
                        data.Delta = v17;
                        data.DeltaString = v22;

                        // The local built under the weight check becomes the dollar string, "-"
                        // when either condition failed.
                        data.ATVDollarString = v28;

                        long v23, v24, v25;
                        v23 = item.GetItemValue("MIV");
                        v24 = item.GetItemValue("BIV");
                        v25 = item.GetItemValue("SIV");
                        // The mid, buy and sell IVs are stored raw and formatted with mode 1, as
                        // in the other two getters.
                        data.MIV = v23;
                        data.BIV = v24;
                        data.SIV = v25;
                        data.MIVString = IVConvertToDisplay(1, v23, frac_IV, 0);
                        data.BIVString = IVConvertToDisplay(1, v24, frac_IV, 0);
                        data.SIVString = IVConvertToDisplay(1, v25, frac_IV, 0);

                        long v26, v27, v28_2, v29, v30;
                        long v31, v32, v33, v34, v35;
                        // The call-side and put-side IV fields are read, stored and formatted the
                        // same way as in the Greeks and IV getters.
                        v26 = item.GetItemValue("CRIV1");
                        v27 = item.GetItemValue("CRIV2");
                        v28_2 = item.GetItemValue("CIIV1");
                        v29 = item.GetItemValue("CIIV2");
                        v30 = item.GetItemValue("CIIV3");

                        v31 = item.GetItemValue("PRIV1");
                        v32 = item.GetItemValue("PRIV2");
                        v33 = item.GetItemValue("PIIV1");
                        v34 = item.GetItemValue("PIIV2");
                        v35 = item.GetItemValue("PIIV3");

                        data.CRIV1 = v26;
                        data.CRIV2 = v27;
                        data.CIIV1 = v28_2;
                        data.CIIV2 = v29;
                        data.CIIV3 = v30;

                        data.PRIV1 = v31;
                        data.PRIV2 = v32;
                        data.PIIV1 = v33;
                        data.PIIV2 = v34;
                        data.PIIV3 = v35;

                        data.CRIV1String = IVConvertToDisplay(1, v26, frac_IV, 0);
                        data.CRIV2String = IVConvertToDisplay(1, v27, frac_IV, 0);
                        data.CIIV1String = IVConvertToDisplay(1, v28_2, frac_IV, 0);
                        data.CIIV2String = IVConvertToDisplay(1, v29, frac_IV, 0);
                        data.CIIV3String = IVConvertToDisplay(1, v30, frac_IV, 0);

                        data.PRIV1String = IVConvertToDisplay(1, v31, frac_IV, 0);
                        data.PRIV2String = IVConvertToDisplay(1, v32, frac_IV, 0);
                        data.PIIV1String = IVConvertToDisplay(1, v33, frac_IV, 0);
                        data.PIIV2String = IVConvertToDisplay(1, v34, frac_IV, 0);
                        data.PIIV3String = IVConvertToDisplay(1, v35, frac_IV, 0);

                        // IsLast marks row ItemCount − 1 here too.
                        if (Index == ts.ItemCount - 1) data.IsLast = true;

                        // The borrowed item is released only after every field has been copied
                        // into the result.
                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            }
            catch (Exception e)
            {
                // As in the other getters, the error is logged and the method falls through to
                // return null.
                _logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Resets every listed numeric member of a DataParameters to 0 and every listed string
        /// member to "", so a single instance can be refilled for a new request. Members not named
        /// below keep their current values.
        /// </summary>
        public static void ClearDataParam(DataParameters dataParam)
        {
            dataParam.SecurityType = 0;
            dataParam.StrikePrice = 0;
            dataParam.StrikePrice2 = 0;
            dataParam.StartTime = 0;
            dataParam.EndTime = 0;
            dataParam.OnlyCache = 0;

            dataParam.Symbol = "";
            dataParam.GreeksType = "";
            dataParam.Security = "";
            dataParam.Exchange = "";
            dataParam.Month = "";
            dataParam.Month2 = "";
            dataParam.CallPut = "";
            dataParam.CallPut2 = "";
            dataParam.ExtParam = "";
        }
    }
}
