/*
 * Handles live greeks ticks and settings topics for the option quote sheet. QuoteAPI_OnGreeksData
 * filters each tick and caches its IV and greek strings and numbers in per-symbol dictionaries. It
 * then adds a marker to calc_greeks_queue and writes cells into whichever quote tables exist in
 * dict_quoteTableDatas, placing each cell by month index and strike index. Ticks for underlying
 * futures only refresh per-month trading-day and calendar-day counts and the left-day display.
 * StartQueueTimer creates or resumes a Worker_Greeks, and GetQueue drains the queue so the report,
 * order and cost greeks are recalculated once per batch. QuoteAPI_OnSetTopic handles three topics:
 * refreshing left days, resubscribing a changed underlying, and reloading the sliced-order setting
 * that SetDiscoverQtySlicedSetting reads from ini files into uc1.greeksData.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Data;
using System.Windows;
using System.Windows.Xps.Packaging;
using Puzzle.Predefine.Domains;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Func;
using static I4Framework.Define;
using Puzzle.Predefine.Domains.Services.Quote;

namespace OptionSheets.Views
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Per-tick handler. Each tick either updates month day counts (underlying future) or
        /// updates the caches and table cells for one option symbol. The whole body sits in one
        /// try, so a throw at any step is logged and leaves the earlier writes in place.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeksData)
        {
            try
            {
                // Only ticks whose GreeksType is "REAL" are processed; any other type returns
                // before any state is touched.
                if (greeksData.GreeksType != "REAL")
                    return;
                // Nothing is processed until greeks subscription has been flagged with
                // isSubedGreeks.
                if (!isSubedGreeks)
                    return;

                // The symbol argument must be a subscribed option or a known underlying future;
                // any other symbol is ignored.
                if (!list_sub_symbol.Contains(symbol) && !list_underlyingF.Contains(symbol))
                    return;

                // Underlying-future branch. Membership is tested on greeksData.Symbol, but months
                // are matched on the symbol argument. The branch always returns, so no option
                // cells are written for these ticks.
                if (list_underlyingF.Contains(greeksData.Symbol))
                {
                    // A negative CalendarDays skips the update entirely, so stored day counts are
                    // never overwritten with a negative value.
                    if (greeksData.CalendarDays >= 0)
                    {
                        // Several months can map to the same underlying future, so every matching
                        // month gets the same TDate and CalendarDays. For example, if months A and
                        // B both map to this symbol, both are updated and both left-day displays
                        // refresh.
                        List<Tuple<string, string>> lisMonth = dict_month_underlyingF.Where(w => w.Value == symbol).Select(s => new Tuple<string, string>(s.Key, s.Value)).ToList();
                        foreach (var item in lisMonth)
                        {
                            string strMonth = item.Item1;
                            // The value is written and logged only when it is new or different,
                            // which keeps the debug log to real changes.
                            if (!dict_month_TDate.ContainsKey(strMonth) || dict_month_TDate[strMonth] != greeksData.TDate)
                            {
                                logger.Debug(this, String.Format("[QuoteAPI_OnGreeksData] change month={0} TDate={1} symbol={2}", strMonth, greeksData.TDate, symbol));
                                dict_month_TDate[strMonth] = (int)greeksData.TDate;
                            }
                            if (!dict_month_CalendarDays.ContainsKey(strMonth) || dict_month_CalendarDays[strMonth] != greeksData.CalendarDays)
                            {
                                logger.Debug(this, String.Format("[QuoteAPI_OnGreeksData] change month={0} CalendarDays={1} symbol={2}", strMonth, greeksData.CalendarDays, symbol));
                                dict_month_CalendarDays[strMonth] = greeksData.CalendarDays;
                            }
                            // This runs for every matching month even without a change.
                            // UpdateLeftDay only acts once both TDate and CalendarDays exist for
                            // the month.
                            UpdateLeftDay(strMonth);
                        }
                    }
                    return;
                }

                // The option's month is needed later for month_index and the ATM check. It is read
                // before any caching, so a symbol without a month mapping stops the tick here.
                var month = dict_symbol_month[symbol];
                // These bid/ask/mid caches are keyed by greeksData.Symbol, while most dictionaries
                // below are keyed by the symbol argument.
                dict_btv[greeksData.Symbol] = greeksData.BTVString;
                dict_stv[greeksData.Symbol] = greeksData.STVString;

                dict_biv[greeksData.Symbol] = greeksData.BIVString;
                dict_siv[greeksData.Symbol] = greeksData.SIVString;

                dict_mid[greeksData.Symbol] = greeksData.MidPriceString;
                dict_ask[greeksData.Symbol] = greeksData.AskString;
                dict_bid[greeksData.Symbol] = greeksData.BidString;
                var BIV = greeksData.BIVString;
                var BIV2 = greeksData.BIV2String;
                var BIV3 = greeksData.BIV3String;
                var BIV4 = greeksData.BIV4String;
                var BIV5 = greeksData.BIV5String;
                var SIV = greeksData.SIVString;
                var SIV2 = greeksData.SIV2String;
                var SIV3 = greeksData.SIV3String;
                var SIV4 = greeksData.SIV4String;
                var SIV5 = greeksData.SIV5String;
                var CPIV = greeksData.CPIVString;
                var PreImpVol = greeksData.PreImpVolString;
                var Delta = greeksData.DeltaString;
                var Skew_Delta = greeksData.SkewDeltaString;
                var Gamma = greeksData.GammaString;
                var Theta = greeksData.ThetaString;
                var Vega = greeksData.VegaString;
                var Charm = greeksData.CharmString;
                var Vanna = greeksData.VannaString;
                var Vomma = greeksData.VommaString;
                var DSpeed = greeksData.DSpeedString;
                var Zomma = greeksData.ZommaString;
                var TV = greeksData.TVString;
                var ATV = greeksData.ATVString;
                var EvaVol = greeksData.EvaVolString;

                // Numeric delta and vega feed the batch recalculation that the queue marker
                // triggers.
                dict_delta_long[symbol] = greeksData.Delta;
                dict_vega_long[symbol] = greeksData.Vega;
                // Each tick adds one marker, and GetQueue clears them all and recalculates once.
                // For example, 50 ticks arriving between worker passes cause a single
                // recalculation.
                calc_greeks_queue.Enqueue(1);
                StartQueueTimer();

                // These per-column status codes stay 0 in this method, so the cells they colour
                // get colour code 0.
                var IV_Status = 0;
                var Gamma_Status = 0;
                var Theta_Status = 0;
                var Vega_Status = 0;
                var Charm_Status = 0;
                var Vanna_Status = 0;
                var Vomma_Status = 0;
                var TV_Status = 0;
                var ATV_Status = 0;
                var Delta_Status = 0;
                var Zomma_Status = 0;

                decimal iv = decimal.Zero;
                decimal b_iv = decimal.Zero;
                decimal s_iv = decimal.Zero;
                decimal reset_iv = decimal.Zero;

                // TryParse leaves 0 when the text is not a number, so "-" or "" becomes 0 for the
                // comparisons below.
                decimal.TryParse(CPIV, out iv);
                decimal.TryParse(BIV, out b_iv);
                decimal.TryParse(SIV, out s_iv);
                decimal.TryParse(PreImpVol, out reset_iv);

                // The change is measured against the reset (previous) IV. For example, b_iv 0.25
                // and reset 0.22 give 0.03. The text stays "-" when either the reset IV or the
                // side's IV parsed to zero.
                decimal BIVChange = b_iv - reset_iv;
                decimal SIVChange = s_iv - reset_iv;
                var BIVChangeString = "-";
                var SIVChangeString = "-";
                if (reset_iv != decimal.Zero)
                {
                    if (b_iv != decimal.Zero)
                        BIVChangeString = BIVChange.ToString();
                    if (s_iv != decimal.Zero)
                        SIVChangeString = SIVChange.ToString();
                }

                // Change strings are kept per symbol so they are available outside this tick.
                dict_BIVChange[symbol] = BIVChangeString;
                dict_SIVChange[symbol] = SIVChangeString;

                // The raw strings are cached regardless of the table type indexes, so the Gamma,
                // Vanna and Vomma tables can be filled from them when they are not using the
                // direct values below.
                dict_Gamma_Ori[symbol] = Gamma;
                dict_Vanna_Ori[symbol] = Vanna;
                dict_Vomma_Ori[symbol] = Vomma;
                dict_Speed_Ori[symbol] = DSpeed;

                // Numeric copies of the same greeks, kept beside the strings for calculations.
                dict_gamma_long[symbol] = greeksData.Gamma;
                dict_vanna_long[symbol] = greeksData.Vanna;
                dict_vomma_long[symbol] = greeksData.Vomma;
                dict_speed_long[symbol] = greeksData.Speed;

                string UnderlyingG = Common.GetUnderlyingG(symbol, false);
                string tickSizeStr = (m_dicUnderlying_TickSize.ContainsKey(UnderlyingG)) ? m_dicUnderlying_TickSize[UnderlyingG] : "1";
                decimal UnderlyingTickSize = 0;
                decimal.TryParse(tickSizeStr, out UnderlyingTickSize);

                decimal PointValue = 0;
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue, out PointValue);

                StartCalcUserGreeks(symbol);

                dict_Theta[symbol] = Theta;
                dict_Vega[symbol] = Vega;
                dict_Charm[symbol] = Charm;
                dict_Speed[symbol] = DSpeed;
                dict_Zomma[symbol] = Zomma;
                dict_EvaVol[symbol] = EvaVol;
                
                // Status code 0 means equal to the reset IV, 1 means above it and 2 means below
                // it. For example, iv 0.30 with reset 0.28 gives 1. If the reset IV did not parse
                // (0), any positive IV gives 1.
                IV_Status = iv == reset_iv ? 0 : iv > reset_iv ? 1 : 2;
                var BIV_Status = b_iv == reset_iv ? 0 : b_iv > reset_iv ? 1 : 2;
                var SIV_Status = s_iv == reset_iv ? 0 : s_iv > reset_iv ? 1 : 2;
                // A "-" side IV would parse to 0 and compare below the reset IV. Forcing status 0
                // keeps that cell uncoloured instead of marked as a drop.
                if (BIV == "-") BIV_Status = 0;
                if (SIV == "-") SIV_Status = 0;

                /*重置日IV*/
                bool isChangedReset_iv = false;
                // The reset IV is tracked only while isResetIV is false and a previous IV was
                // supplied. A new or different value raises the alert flag.
                if (!isResetIV && PreImpVol != "-")
                {
                    if (!dict_reset_iv.ContainsKey(symbol) || dict_reset_iv[symbol] != reset_iv)
                    {
                        dict_reset_iv[symbol] = reset_iv;
                        isChangedReset_iv = true;
                    }
                }
                
                // The latest trade IV is cached; this does not raise the alert.
                if (!dict_iv.ContainsKey(symbol) || dict_iv[symbol] != iv)
                {
                    dict_iv[symbol] = iv;
                }

                // When the bid IV changes, a missing bid IV ("" or "-") is stored as new
                // decimal(long.MinValue), a marker far below any real IV. Any change here also
                // raises the alert flag.
                if (!dict_b_iv.ContainsKey(symbol) || dict_b_iv[symbol] != b_iv)
                {
                    if (BIV == "" || BIV == "-")
                    {
                        b_iv = new decimal(long.MinValue);
                    }
                    dict_b_iv[symbol] = b_iv;
                    isChangedReset_iv = true;
                }

                // Same handling as the bid side for the ask IV, using the same marker value for a
                // missing ask IV.
                if (!dict_s_iv.ContainsKey(symbol) || dict_s_iv[symbol] != s_iv)
                {
                    if (SIV == "" || SIV == "-")
                    {
                        s_iv = new decimal(long.MinValue);
                    }
                    dict_s_iv[symbol] = s_iv;
                    isChangedReset_iv = true;
                }

                // The key drops the first four dot segments and appends the price-adjust suffix.
                // For example, "s0.s1.s2.s3.M.C.K" becomes ".M.C.K" plus SetPRIADJ. Fewer than
                // four segments would make the indexing throw, and the outer catch logs it.
                var SetPRIADJ = GetSetPRIADJ(symbol);
                var strKey = symbol;
                var strKey_splits = strKey.Split('.');
                var strForKey = strKey_splits[0] + "." + strKey_splits[1] + "." + strKey_splits[2] + "." + strKey_splits[3] + ".";
                strKey = strKey.Replace(strForKey, ".") + SetPRIADJ;
                dict_MonthNStrike2iv[strKey] = iv;

                // ResetIVAlert runs at most once per tick, however many of the reset, bid and ask
                // values changed.
                if (isChangedReset_iv)
                {
                    ResetIVAlert(symbol);
                }
               
                // The strike text is every segment from index 6 onward, rejoined with dots so
                // decimal strikes survive. For example, "...C.17.5" gives "17.5".
                string[] splits = symbol.Split('.');
                string strikeStr = "";
                for (int i = 6; i < splits.Length; i++)
                {
                    if (strikeStr != "")
                        strikeStr += ".";
                    strikeStr += splits[i];
                }
                // The lookup uses the same SetPRIADJ suffix as strKey. If the key is missing, the
                // tick ends in the outer catch.
                decimal strike = dict_strikeString_to_strikeDecimal[strikeStr + SetPRIADJ];

                // IndexOf returns -1 for an unknown strike or month; the check below uses that.
                int strike_index = list_strike.IndexOf(strike);

                var month_index = list_month.IndexOf(month);
                int callIndex = 0;
                int putIndex = 0;

                var underlyingG = Common.GetUnderlyingG(symbol, false);

                // Cells are written only when both the strike row and the month are on the sheet.
                // The BIV/SIV lists and the ATM check after this block still run either way.
                if (strike_index >= 0 && month_index >= 0)
                {
                    string tableKey = "";
                    // Each month takes six columns starting at month_index*6. Call values go at
                    // offsets 1 and 2, put values at offsets 4 and 5, and offset 3 sits between
                    // them.
                    tableKey = "BIV_SIV";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                       // Here callIndex holds the BIV column and putIndex the SIV column, whatever
                       // the option side. For month_index 2, a call writes columns 13 and 14 and a
                       // put writes columns 16 and 17.
                       if (splits[5] == "C")
                        {
                            callIndex = month_index * 6 + 1;
                            putIndex = month_index * 6 + 2;
                        }
                        else if (splits[5] == "P")
                        {
                            callIndex = month_index * 6 + 4;
                            putIndex = month_index * 6 + 5;
                        }
                        // The Count checks skip columns that the table does not have instead of
                        // indexing past its end.
                        if (dict_quoteTableDatas[tableKey].Count > callIndex)
                        {
                            // With ShowBidAskVolume set to 1 and a bid volume cached, the first
                            // cached volume is appended in parentheses, e.g. "0.25 (12)".
                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIV + " (" + dict_bidVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIV);
                            dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, BIV_Status);
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIV + " (" + dict_askVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIV);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, SIV_Status);
                        }
                        if (BIV_Status >= 10)
                            BIV_Status -= 10;
                        if (SIV_Status >= 10)
                            SIV_Status -= 10;
                    }

                    // The wing-model table uses the same BIV/SIV placement and also puts EvaVol in
                    // the middle column. For month_index 2 that is column 15.
                    tableKey = "WingModel";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            callIndex = month_index * 6 + 1;
                            putIndex = month_index * 6 + 2;
                        }
                        else if (splits[5] == "P")
                        {
                            callIndex = month_index * 6 + 4;
                            putIndex = month_index * 6 + 5;
                        }
                        int evaVolIndex = month_index * 6 + 3;
                        if (dict_quoteTableDatas[tableKey].Count > callIndex)
                        {
                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIV + " (" + dict_bidVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIV);
                            dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, BIV_Status);
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIV + " (" + dict_askVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIV);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, SIV_Status);
                        }
                        dict_quoteTableDatas[tableKey][evaVolIndex].SetData(strike_index, EvaVol);
                        if (BIV_Status >= 10)
                            BIV_Status -= 10;
                        if (SIV_Status >= 10)
                            SIV_Status -= 10;
                    }

                    // The change table shows the change strings. A "-" or "" change is coloured 0;
                    // otherwise the cell uses the same above/below-reset status as the BIV or SIV
                    // cell.
                    tableKey = "BIV_SIV_Change";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        int nonChange_status = 0;
                        if (splits[5] == "C")
                        {
                            callIndex = month_index * 6 + 1;
                            putIndex = month_index * 6 + 2;
                        }
                        else if (splits[5] == "P")
                        {
                            callIndex = month_index * 6 + 4;
                            putIndex = month_index * 6 + 5;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > callIndex)
                        {
                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIVChangeString + " (" + dict_bidVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, BIVChangeString);
                            if (BIVChangeString == "" || BIVChangeString == "-")
                                dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, nonChange_status);
                            else
                                dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, BIV_Status);
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIVChangeString + " (" + dict_askVolume[symbol][0] + ")");
                            else
                                dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, SIVChangeString);
                            if (SIVChangeString == "" || SIVChangeString == "-")
                                dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, nonChange_status);
                            else
                                dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, SIV_Status);
                        }
                    }

                    // The trade-price IV goes only into the second column of each side: offset 2
                    // for calls and 5 for puts. It is coloured by how CPIV compares with the reset
                    // IV.
                    tableKey = "TradingPrice_IV";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 2;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 5;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, CPIV);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, IV_Status);
                        }
                    }

                    // Single-value greek tables use offset 1 for calls and 4 for puts. The index
                    // is reassigned only for "C" or "P", so any other side letter reuses the index
                    // left by an earlier table.
                    tableKey = "Delta";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Delta);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Delta_Status);
                        }
                    }

                    // Skew delta is written without a colour.
                    tableKey = "SkewDelta";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Skew_Delta);
                        }
                    }

                    tableKey = "Gamma";
                    // Gamma cells are written here only when GammaTypeIndex is 0; with any other
                    // index this handler leaves the Gamma table untouched.
                    if (viewModel.GammaTypeIndex == 0 && dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Gamma);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Gamma_Status);
                        }
                    }

                    tableKey = "Theta";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Theta);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Theta_Status);
                        }
                    }

                    tableKey = "Vega";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Vega);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Vega_Status);
                        }
                    }

                    // TV and ATV use the callIndex variable but the same offsets 1 and 4.
                    tableKey = "TV";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            callIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            callIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > callIndex)
                        {
                            dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, TV);
                            dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, TV_Status);
                        }
                    }

                    tableKey = "ATV";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            callIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            callIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > callIndex)
                        {
                            dict_quoteTableDatas[tableKey][callIndex].SetData(strike_index, ATV);
                            dict_quoteTableDatas[tableKey][callIndex].SetColor(strike_index, ATV_Status);
                        }
                    }

                    tableKey = "Charm";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Charm);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Charm_Status);
                        }
                    }

                    tableKey = "Vanna";
                    // As with Gamma, Vanna cells are filled here only when VannaTypeIndex is 0.
                    if (viewModel.VannaTypeIndex == 0 && dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Vanna);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Vanna_Status);
                        }
                    }

                    tableKey = "Vomma";
                    // Vomma cells are filled here only when VommaTypeIndex is 0.
                    if (viewModel.VommaTypeIndex == 0 && dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Vomma);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Vomma_Status);
                        }
                    }

                    tableKey = "Zomma";
                    if (dict_quoteTableDatas.ContainsKey(tableKey))
                    {
                        if (splits[5] == "C")
                        {
                            putIndex = month_index * 6 + 1;
                        }
                        else if (splits[5] == "P")
                        {
                            putIndex = month_index * 6 + 4;
                        }
                        if (dict_quoteTableDatas[tableKey].Count > putIndex)
                        {
                            dict_quoteTableDatas[tableKey][putIndex].SetData(strike_index, Zomma);
                            dict_quoteTableDatas[tableKey][putIndex].SetColor(strike_index, Zomma_Status);
                        }
                    }
                }

                // The five bid IV strings are stored in order 1 to 5; the ask list below follows
                // the same order.
                var BIV_list = new List<string>();
                BIV_list.Add(BIV);
                BIV_list.Add(BIV2);
                BIV_list.Add(BIV3);
                BIV_list.Add(BIV4);
                BIV_list.Add(BIV5);
                dict_BIV[symbol] = BIV_list;

                var SIV_list = new List<string>();
                SIV_list.Add(SIV);
                SIV_list.Add(SIV2);
                SIV_list.Add(SIV3);
                SIV_list.Add(SIV4);
                SIV_list.Add(SIV5);
                dict_SIV[symbol] = SIV_list;

                // If the symbol contains any of the month's ATM entries, UpdateMonthIV runs for
                // that month. Each matching entry causes one call.
                if (dic_Month2ATM.ContainsKey(month))
                {
                    foreach (string strSymbol in dic_Month2ATM[month])
                    {
                        if (symbol.Contains(strSymbol))
                        {
                            UpdateMonthIV(month, decimal.Zero);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(this, exception);
            }
        }

        /// <summary>
        /// Creates and starts the worker on first use. After that, each tick only resumes the
        /// existing worker.
        /// </summary>
        private void StartQueueTimer()
        {
            if (worker_greeks == null)
            {
                worker_greeks = new Worker_Greeks(this);
                worker_greeks.Start();
            }
            else
            {
                worker_greeks.Resume();
            }
        }

        /// <summary>
        /// Calls CalcLeftDay only when the month has both a trading date and a calendar-day count.
        /// The -999 values are never passed on, because CalcLeftDay runs only when both lookups
        /// succeed.
        /// </summary>
        private void UpdateLeftDay(string month)
        {
            int TDate = -999;
            int CalendarDays = -999;
            if (dict_month_TDate.TryGetValue(month, out TDate) && dict_month_CalendarDays.TryGetValue(month, out CalendarDays))
            {
                CalcLeftDay(month, TDate, CalendarDays);
            }
        }

        /// <summary>
        /// Drains the tick markers and, if there were any, runs the three batch calculations once.
        /// The state argument is not read.
        /// </summary>
        public void GetQueue(object state)
        {
            try
            {
                if (calc_greeks_queue.Count > 0)
                {
                    // The queue is cleared before the calculations, so markers added while they
                    // run are kept for the next pass.
                    calc_greeks_queue.Clear();
                    CalcReportGreeks("");
                    CalcOrderGreeks();
                    CalcOrderCost();
                }
            }
            catch (Exception exception)
            {
                logger.Error(this, exception);
            }
        }

        /// <summary>
        /// Dispatches three topic names; every other topic is ignored. Exceptions are logged and
        /// not rethrown.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                // The second-setting topic only matters for "LeftDayType", which refreshes the
                // left-day display of every month that has a trading date.
                if (strTopic == "App_UpdateGreeksSetting2")
                {
                    if (strParam == "LeftDayType")
                    {
                        foreach (var month in dict_month_TDate.Keys)
                        {
                            UpdateLeftDay(month);
                        }
                    }
                    return;
                }
                // The first-setting topic applies only when strParam equals this sheet's "exchange
                // code.class code".
                if (strTopic == "App_UpdateGreeksSetting")
                {
                    if (m_classTypeInfo.ExchangeInfo.Code + "." + m_classTypeInfo.Code != strParam)
                        return;
                    // The loop runs over a copy of the keys, so it can write back into
                    // dict_month_underlying.
                    foreach (var month in dict_month_underlying.Keys.ToList())
                    {
                        string symbol_for_underlyingG = "";
                        foreach (string sub_symbol in list_sub_symbol)
                        {
                            // The month's representative is the first subscribed option symbol
                            // ("TC.O" prefix) that contains "strParam.month". Months without one
                            // are skipped.
                            if (sub_symbol.StartsWith("TC.O") && sub_symbol.Contains(strParam + "." + month))
                            {
                                symbol_for_underlyingG = sub_symbol;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(symbol_for_underlyingG))
                        {
                            string tmpUS = Common.GetUnderlyingG(symbol_for_underlyingG, true);
                            // All the resubscription work runs only when the month's derived
                            // underlying is new or different.
                            if (!dict_month_underlying.ContainsKey(month) || dict_month_underlying[month] != tmpUS)
                            {
                                dict_month_underlying[month] = tmpUS;
                                quoteService.UnSubSymbol(tmpUS);
                                list_underlying.Remove(tmpUS);
                                // The tick size and ATM-index entries are cleared and then
                                // rebuilt. The tick size is read again from the instrument info,
                                // and both ATM indexes restart at -1.
                                if (m_dicUnderlying_TickSize.ContainsKey(tmpUS)) { m_dicUnderlying_TickSize.Remove(tmpUS); }
                                dict_month_atm_index1.Remove(tmpUS);
                                list_underlying.Add(tmpUS);

                                TCoreAPI.Util.InstrumentInfo theTJInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(tmpUS);
                                m_dicUnderlying_TickSize[tmpUS] = theTJInstrumentInfo.TickSize;
                                dict_month_atm_index[tmpUS] = -1;
                                dict_month_atm_index1[tmpUS] = -1;
                                // The subscription is tagged with this control's hash code.
                                quoteService.SubSymbolEx(tmpUS, this.GetHashCode().ToString());
                            }
                        }
                    }
                    return;
                }
                // Only "sliced_setting_change" continues; it reloads the sliced setting for the
                // selected trading account.
                if (strTopic != "sliced_setting_change")
                {
                    return;
                }
                string brokergroup = "";
                string account = "";
                // With no selected account, both values stay empty, and the setting lookup falls
                // back to the "ALL" section.
                if (viewModel.SelectTradingAccount != null)
                {
                    brokergroup = viewModel.SelectTradingAccount.BrokerGroup;
                    account = viewModel.SelectTradingAccount.AccountId;
                }
                SetDiscoverQtySlicedSetting(brokergroup, account);
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Decides the disclose type and quantity for sliced orders and writes them to
        /// uc1.greeksData. Lookup order: exact symbol key, then product wildcard key, then "FUTURE"
        /// or "OPTION" by symbol prefix. The account's section is tried before "ALL", and
        /// GetDefauleSlicedSetting is the last fallback.
        /// </summary>
        public void SetDiscoverQtySlicedSetting(string brokergroup, string account)
        {
            try
            {
                // Both ini paths are built under the app manager directory. If neither file
                // exists, or no symbol is mapped, nothing changes.
                string sliceIniFilePath = I4Framework.Prop.AppManagerPath + "SlicedSetting.ini";
                string defaultIniFilePath = I4Framework.Prop.AppManagerPath + "SlicedSetting_default.ini";
                if (dict_symbol_month.Count > 0)
                {
                    // The first mapped symbol stands in for the whole sheet.
                    var symbol = dict_symbol_month.Keys.ToList()[0];
                    var splits = symbol.Split(new char[] { '.' }).ToList();
                    // The product key is the first four segments plus ".*". For example,
                    // "a.b.c.d.M.C.K" gives "a.b.c.d.*". A symbol with fewer than four segments is
                    // used whole.
                    var strProduct = splits.Count < 4 ? "" : splits[0] + '.' + splits[1] + '.' + splits[2] + '.' + splits[3]+ ".*";
                    if (strProduct == "")
                    {
                        strProduct = symbol;
                    }

                    if (File.Exists(sliceIniFilePath))
                    {
                        sliceIniFilePath = new FileInfo(sliceIniFilePath).FullName;
                        // Section names are read first so the account section is used only when
                        // one exists.
                        var sections = TCoreAPI.Util.ReadSections(sliceIniFilePath);
                        string sDisType = "";
                        if (sections != null)
                        {
                            string brokergroup_and_account = brokergroup + "-" + account;
                            // An empty broker group and account join to "-", which sends the
                            // lookup to the "ALL" section.
                            if (brokergroup_and_account != null && brokergroup_and_account != "-")
                            {
                                // The section match is a substring test, but the keys and values
                                // are then read from the exact "brokergroup-account" name.
                                if (sections.Any(s => s.Contains(brokergroup_and_account)))
                                {
                                    string[] contract_keys = TCoreAPI.Util.ReadKeys(brokergroup_and_account, sliceIniFilePath);
                                    if (contract_keys != null)
                                    {
                                        // Key matching is also a substring test, while the value
                                        // is read with the exact symbol or product key.
                                        if (contract_keys.Any(s => s.Contains(symbol)))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue(brokergroup_and_account, symbol, sliceIniFilePath, "");
                                        }
                                        else if (contract_keys.Any(s => s.Contains(strProduct)))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue(brokergroup_and_account, strProduct, sliceIniFilePath, "");
                                        }
                                        else if (symbol.StartsWith("TC.F"))
                                        {
                                            // In the account section, "FUTURE" and "OPTION" are
                                            // read without checking that the key exists. A missing
                                            // key returns the "" default and falls through to the
                                            // defaults file.
                                            sDisType = TCoreAPI.Util.ReadValue(brokergroup_and_account, "FUTURE", sliceIniFilePath, "");
                                        }
                                        else if (symbol.StartsWith("TC.O"))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue(brokergroup_and_account, "OPTION", sliceIniFilePath, "");
                                        }
                                    }
                                }
                                else
                                {
                                    // The account has no section, so the same lookup runs against
                                    // "ALL". Here "FUTURE" and "OPTION" are read only when such a
                                    // key is present.
                                    string[] contract_keys = TCoreAPI.Util.ReadKeys("ALL", sliceIniFilePath);
                                    if (contract_keys != null)
                                    {
                                        if (contract_keys.Any(s => s.Contains(symbol)))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue("ALL", symbol, sliceIniFilePath, "");
                                        }
                                        else if (contract_keys.Any(s => s.Contains(strProduct)))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue("ALL", strProduct, sliceIniFilePath, "");
                                        }
                                        else if (symbol.StartsWith("TC.F"))
                                        {
                                            if (contract_keys.Any(s => s.Contains("FUTURE")))
                                            {
                                                sDisType = TCoreAPI.Util.ReadValue("ALL", "FUTURE", sliceIniFilePath, "");
                                            }
                                        }
                                        else if (symbol.StartsWith("TC.O"))
                                        {
                                            if (contract_keys.Any(s => s.Contains("OPTION")))
                                            {
                                                sDisType = TCoreAPI.Util.ReadValue("ALL", "OPTION", sliceIniFilePath, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no account selected, the lookup runs against "ALL" in the
                                // same way.
                                string[] contract_keys = TCoreAPI.Util.ReadKeys("ALL", sliceIniFilePath);
                                if (contract_keys != null)
                                {
                                    if (contract_keys.Any(s => s.Contains(symbol)))
                                    {
                                        sDisType = TCoreAPI.Util.ReadValue("ALL", symbol, sliceIniFilePath, "");
                                    }
                                    else if (contract_keys.Any(s => s.Contains(strProduct)))
                                    {
                                        sDisType = TCoreAPI.Util.ReadValue("ALL", strProduct, sliceIniFilePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (contract_keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue("ALL", "FUTURE", sliceIniFilePath, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (contract_keys.Any(s => s.Contains("OPTION")))
                                        {
                                            sDisType = TCoreAPI.Util.ReadValue("ALL", "OPTION", sliceIniFilePath, "");
                                        }
                                    }
                                }
                            }
                        }

                        if (sDisType == "")
                        {
                            // An empty result falls back to the default setting for this account
                            // and symbol.
                            sDisType = GetDefauleSlicedSetting(brokergroup, account, symbol);
                        }

                        int slicedQty = 1;
                        int slicedType = 0;
                        if (sDisType != "")
                        {
                            try
                            {
                                // The value is comma-separated. The second and third fields each
                                // hold "name:number", giving the type and the quantity. For
                                // example, "a:1,b:2,c:5" gives type 2 and quantity 5.
                                string[] DiscloseQty = sDisType.Split(new char[] { ',' });
                                slicedType = Convert.ToInt32(DiscloseQty[1].Split(new char[] { ':' })[1]);
                                slicedQty = Convert.ToInt32(DiscloseQty[2].Split(new char[] { ':' })[1]);
                            }
                            catch (Exception Ex_)
                            {
                                // A badly formed value is logged at info level. Any field parsed
                                // before the failure keeps its value; the rest keep the defaults
                                // of type 0 and quantity 1.
                                SystemLogger(LogStatus.Info, this, new string[] { Ex_.Message + Environment.NewLine + Ex_.StackTrace });
                            }
                        }
                        else
                        {
                            slicedType = 0;
                            slicedQty = 1;
                        }
                        // The result is applied only when greeks data is present on uc1.
                        if (uc1.greeksData != null)
                        {
                            uc1.greeksData.DiscloseType = slicedType;
                            uc1.greeksData.DiscloseQty = slicedQty;
                        }
                    }
                    else if (File.Exists(defaultIniFilePath))
                    {
                        string sDisType = "";
                        // Without the main ini, only the default setting is used, then parsed and
                        // applied the same way.
                        sDisType = GetDefauleSlicedSetting(brokergroup, account, symbol);

                        int slicedQty = 1;
                        int slicedType = 0;
                        if (sDisType != "")
                        {
                            try
                            {
                                string[] DiscloseQty = sDisType.Split(new char[] { ',' });
                                slicedType = Convert.ToInt32(DiscloseQty[1].Split(new char[] { ':' })[1]);
                                slicedQty = Convert.ToInt32(DiscloseQty[2].Split(new char[] { ':' })[1]);
                            }
                            catch (Exception Ex_)
                            {
                                SystemLogger(LogStatus.Info, this, new string[] { Ex_.Message + Environment.NewLine + Ex_.StackTrace });
                            }
                        }
                        else
                        {
                            slicedType = 0;
                            slicedQty = 1;
                        }
                        if (uc1.greeksData != null)
                        {
                            uc1.greeksData.DiscloseType = slicedType;
                            uc1.greeksData.DiscloseQty = slicedQty;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(this, exception);
            }
        }
    }
}
