/*
 * Computes per-option alert flags and display strings for an option quote sheet and pushes them
 * into the cells of every table in dict_quoteTableDatas. In each table a month owns a block of six
 * rows, with call rows at offsets 1 and 2 and put rows at 4 and 5, and a strike is a column index
 * into list_strike. The IV, volume and break-price checks read thresholds keyed by "month.CP".
 * ReadAlertSetting loads these from AlertSetting.ini and SaveAlertSetting writes them back, so
 * reading must happen before a check can raise anything. An empty symbol makes a Reset method
 * recompute every tracked symbol on a new thread. A named symbol is handled alone, on the caller's
 * thread except in ResetBreakPriceAlert, which always starts a thread. ShowOrderBox publishes an
 * open-order-box event and unsubscribes clicked symbols after five quiet seconds,
 * DoShowBidAskVolume rebuilds the IV, change and bid/ask cells with optional volumes, and
 * SetGammaTypeIndex restores the saved gamma mode and its label.
 */
using Newtonsoft.Json;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using System.Net.Sockets;
using OptionSheets;

using System.Runtime.ExceptionServices;
using System.Windows.Threading;
using System.Windows.Interop;

namespace OptionSheets.Views
{
    public partial class MainControl : SimpleSymbolWidget
    {
        #region Alert

        /// <summary>
        /// Recomputes the IV alert flag for one option symbol, or for every symbol in dict_reset_iv
        /// when symbol is empty. It compares the current dict_b_iv and dict_s_iv readings against
        /// the baseline stored in dict_reset_iv. The flags are written into the matching cells of
        /// every quote table, so a symbol whose month and side have no thresholds gets flag 0
        /// written, which clears any earlier highlight.
        /// </summary>
        public void ResetIVAlert(string symbol)
        {
            try
            {

                // An empty symbol means every symbol with a baseline. That pass runs on a new
                // thread so the caller is not held up, and its exceptions go to Trace rather than
                // the logger, because the surrounding try only covers starting the thread.
                if (symbol == "")
                {
                    new Thread(() =>
                    {
                        try
                        {
                            // Keys are copied with ToList so the loop walks a snapshot rather than
                            // the live dictionary.
                            foreach (var item in dict_reset_iv.Keys.ToList())
                            {
                                // The symbol is a dot-separated code in which element 5 is the
                                // side ("C" or "P") and elements 6 onward are the strike.
                                // dict_symbol_month must already map the symbol to its month;
                                // otherwise the indexer throws and the whole pass stops in the
                                // catch.
                                string[] tempStrings = item.Split('.');
                                string month = dict_symbol_month[item];
                                string CP = tempStrings[5];
                                decimal alert_iv_up = 0, alert_iv_down = 0;

                                string prjClause = GetSetPRIADJ(item);
                                string strikeString = "";
                                // Rebuilds the strike from the trailing parts and puts back the
                                // dots that Split removed, so a strike split as "2" and "5"
                                // becomes "2.5".
                                for (int i = 6; i < tempStrings.Length; i++)
                                {
                                    if (strikeString != "")
                                        strikeString += ".";
                                    strikeString += tempStrings[i];
                                }
                                // The rebuilt strike text plus the GetSetPRIADJ result must be a
                                // key of dict_strikeString_to_strikeDecimal. A missing key throws,
                                // which ends the whole bulk pass, not just this symbol.
                                decimal srtrikeDecimal = dict_strikeString_to_strikeDecimal[strikeString + prjClause];
                                // IndexOf returns -1 for a strike or month that is not on the
                                // sheet, and the bounds test below then skips the symbol without
                                // touching any cell.
                                int indexStrike = list_strike.IndexOf(srtrikeDecimal);
                                int indexMonth = list_month.IndexOf(month);

                                // Each month occupies six rows. For indexMonth 2, a call writes
                                // rows 13 and 14 and a put writes rows 16 and 17. A side other
                                // than C or P leaves both rows at 0.
                                int int_row1 = 0, int_row2 = 0;
                                if (indexStrike >= 0 && indexMonth >= 0)
                                {
                                    if (tempStrings[5] == "C")
                                    {
                                        int_row1 = indexMonth * 6 + 1;
                                        int_row2 = indexMonth * 6 + 2;
                                    }
                                    else if (tempStrings[5] == "P")
                                    {
                                        int_row1 = indexMonth * 6 + 4;
                                        int_row2 = indexMonth * 6 + 5;
                                    }

                                    // Flag values are 0 to clear the alert, 1 when the change from
                                    // the baseline is above alert_iv_up, and 2 when it is below
                                    // alert_iv_down. The _b flag goes to the first row of the side
                                    // and the _s flag to the second.
                                    int AlertKind_b = 0;
                                    int AlertKind_s = 0;
                                    // Thresholds are shared by all strikes of one month and side,
                                    // keyed as month + "." + CP. Without an entry both flags stay
                                    // 0.
                                    if (dict_alert_iv_up.ContainsKey(month + "." + CP))
                                    {
                                        alert_iv_up = dict_alert_iv_up[month + "." + CP];
                                        alert_iv_down = dict_alert_iv_down[month + "." + CP];
                                        if (!dict_reset_iv.ContainsKey(item))
                                            continue;

                                        // Worked example: baseline 20, alert_iv_up 2 and
                                        // alert_iv_down -2. A dict_b_iv reading of 23 gives a
                                        // change of 3 > 2 and flag 1, a reading of 17 gives -3 <
                                        // -2 and flag 2, and 21 leaves 0.
                                        decimal firstIV = dict_reset_iv[item];
                                        decimal bIV = decimal.MinValue, sIV = decimal.MinValue;
                                        dict_b_iv.TryGetValue(item, out bIV);
                                        dict_s_iv.TryGetValue(item, out sIV);
                                        // The up test is checked first, so one reading raises at
                                        // most one of the two flags. A change exactly equal to a
                                        // threshold raises neither, because both comparisons are
                                        // strict.
                                        if (bIV != long.MinValue)
                                        {
                                            if (bIV - firstIV > alert_iv_up)
                                                AlertKind_b = 1;
                                            else if (bIV - firstIV < alert_iv_down)
                                                AlertKind_b = 2;
                                        }
                                        // The dict_s_iv reading is judged against the same
                                        // baseline and thresholds as dict_b_iv, so the two rows of
                                        // a side can carry different flags.
                                        if (sIV != long.MinValue)
                                        {
                                            if (sIV - firstIV > alert_iv_up)
                                                AlertKind_s = 1;
                                            else if (sIV - firstIV < alert_iv_down)
                                                AlertKind_s = 2;
                                        }
                                    }

                                    // Every group table in dict_quoteTableDatas receives the
                                    // flags. The Count checks skip tables with fewer rows than the
                                    // target index; for example, a table of 10 rows ignores row
                                    // 13.
                                    foreach (var key in dict_quoteTableDatas.Keys.ToList())
                                    {
                                        if (dict_quoteTableDatas[key].Count > int_row1)
                                        {
                                            dict_quoteTableDatas[key][int_row1].SetIVAlert(indexStrike, AlertKind_b);
                                        }
                                        if (dict_quoteTableDatas[key].Count > int_row2)
                                        {
                                            dict_quoteTableDatas[key][int_row2].SetIVAlert(indexStrike, AlertKind_s);
                                        }
                                    }
                                }
                            }


                        }
                        catch (Exception ex)
                        { Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace); }
                    }).Start();
                }
                else
                {
                    // A named symbol is handled on the caller's thread with the same parsing and
                    // row arithmetic as the bulk pass, and failures here reach logger.Error.
                    string[] tempStrings = symbol.Split('.');
                    string month = dict_symbol_month[symbol];
                    string CP = tempStrings[5];
                    decimal alert_iv_up = 0, alert_iv_down = 0;

                    string prjClause = GetSetPRIADJ(symbol);
                    string strikeString = "";
                    for (int i = 6; i < tempStrings.Length; i++)
                    {
                        if (strikeString != "")
                            strikeString += ".";
                        strikeString += tempStrings[i];
                    }
                    decimal srtrikeDecimal = dict_strikeString_to_strikeDecimal[strikeString + prjClause];
                    int indexStrike = list_strike.IndexOf(srtrikeDecimal);
                    int indexMonth = list_month.IndexOf(month);

                    int int_row1 = 0, int_row2 = 0;
                    // Same bounds rule as the bulk pass: a strike or month not on the sheet leaves
                    // the cells alone.
                    if (indexStrike >= 0 && indexMonth >= 0)
                    {
                        if (tempStrings[5] == "C")
                        {
                            int_row1 = indexMonth * 6 + 1;
                            int_row2 = indexMonth * 6 + 2;
                        }
                        else if (tempStrings[5] == "P")
                        {
                            int_row1 = indexMonth * 6 + 4;
                            int_row2 = indexMonth * 6 + 5;
                        }

                        int AlertKind_b = 0;
                        int AlertKind_s = 0;
                        if (dict_alert_iv_up.ContainsKey(month + "." + CP))
                        {
                            alert_iv_up = dict_alert_iv_up[month + "." + CP];
                            alert_iv_down = dict_alert_iv_down[month + "." + CP];
                            // Without a baseline the method returns before writing, so the cells
                            // keep whatever flag they had.
                            if (!dict_reset_iv.ContainsKey(symbol))
                                return;

                            decimal firstIV = dict_reset_iv[symbol];
                            decimal bIV = decimal.MinValue, sIV = decimal.MinValue;
                            dict_b_iv.TryGetValue(symbol, out bIV);
                            dict_s_iv.TryGetValue(symbol, out sIV);
                            if (bIV != long.MinValue)
                            {
                                if (bIV - firstIV > alert_iv_up)
                                    AlertKind_b = 1;

                                else if (bIV - firstIV < alert_iv_down)
                                    AlertKind_b = 2;
                            }
                            if (sIV != long.MinValue)
                            {
                                if (sIV - firstIV > alert_iv_up)
                                    AlertKind_s = 1;
                                else if (sIV - firstIV < alert_iv_down)
                                    AlertKind_s = 2;
                            }
                        }

                        // Same fan-out as the bulk pass: the _b flag goes to the first row and the
                        // _s flag to the second, in each table long enough to hold them.
                        foreach (var key in dict_quoteTableDatas.Keys.ToList())
                        {
                            if (dict_quoteTableDatas[key].Count > int_row1)
                            {
                                dict_quoteTableDatas[key][int_row1].SetIVAlert(indexStrike, AlertKind_b);
                            }
                            if (dict_quoteTableDatas[key].Count > int_row2)
                            {
                                dict_quoteTableDatas[key][int_row2].SetIVAlert(indexStrike, AlertKind_s);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Sets a volume flag of 1 on both rows of a call or put when its quantity in
        /// dict_tradQuantity is strictly greater than the volume threshold for its month and side,
        /// and 0 otherwise. An empty symbol reprocesses every symbol in dict_tradQuantity on a new
        /// thread. Any other symbol is handled on the caller's thread.
        /// </summary>
        public void ResetVolumeAlert(string symbol)
        {
            try
            {

                if (symbol == string.Empty)
                {
                    new Thread(() =>
                    {
                        try
                        {
                            // Only symbols that have a traded quantity are visited. A symbol
                            // missing from dict_symbol_month or the strike map throws and ends the
                            // whole pass in the catch, leaving later symbols unprocessed.
                            foreach (var symb in dict_tradQuantity.Keys.ToList())
                            {
                                string[] tempStrings = symb.Split('.');
                                string month = dict_symbol_month[symb];
                                string CP = tempStrings[5];
                                string prjClause = GetSetPRIADJ(symb);
                                string strikeString = "";
                                for (int i = 6; i < tempStrings.Length; i++)
                                {
                                    if (strikeString != "")
                                        strikeString += ".";
                                    strikeString += tempStrings[i];
                                }
                                decimal srtrikeDecimal = dict_strikeString_to_strikeDecimal[strikeString + prjClause];
                                int indexStrike = list_strike.IndexOf(srtrikeDecimal);
                                int indexMonth = list_month.IndexOf(month);

                                int int_row1 = 0, int_row2 = 0;
                                // A strike or month missing from the sheet's lists skips the
                                // symbol. Rows are computed as in ResetIVAlert, six per month.
                                if (indexStrike >= 0 && indexMonth >= 0)
                                {
                                    if (tempStrings[5] == "C")
                                    {
                                        int_row1 = indexMonth * 6 + 1;
                                        int_row2 = indexMonth * 6 + 2;
                                    }
                                    else if (tempStrings[5] == "P")
                                    {
                                        int_row1 = indexMonth * 6 + 4;
                                        int_row2 = indexMonth * 6 + 5;
                                    }

                                    int AlertKind = 0;
                                    // Without a volume threshold for the month and side the flag
                                    // stays 0 and is still written, clearing the cells.
                                    if (dict_alert_volume.ContainsKey(month + "." + CP))
                                    {
                                        int alert_volume = dict_alert_volume[month + "." + CP];
                                        // The comparison is strictly greater: with a threshold of
                                        // 500, a quantity of 500 keeps flag 0 and 501 sets 1.
                                        if (dict_tradQuantity[symb] > alert_volume)
                                        {
                                            AlertKind = 1;
                                        }
                                    }


                                    // Unlike the IV alert, one flag covers both rows of the side.
                                    foreach (var key in dict_quoteTableDatas.Keys.ToList())
                                    {
                                        if (dict_quoteTableDatas[key].Count > int_row1)
                                        {
                                            dict_quoteTableDatas[key][int_row1].SetVolumeAlert(indexStrike, AlertKind);
                                        }
                                        if (dict_quoteTableDatas[key].Count > int_row2)
                                        {
                                            dict_quoteTableDatas[key][int_row2].SetVolumeAlert(indexStrike, AlertKind);
                                        }
                                    }
                                }
                            }


                        }
                        catch (Exception ex)
                        { Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace); }
                    }).Start();
                }
                else
                {
                    string[] tempStrings = symbol.Split('.');
                    string month = dict_symbol_month[symbol];
                    string CP = tempStrings[5];
                    string prjClause = GetSetPRIADJ(symbol);
                    string strikeString = "";
                    for (int i = 6; i < tempStrings.Length; i++)
                    {
                        if (strikeString != "")
                            strikeString += ".";
                        strikeString += tempStrings[i];
                    }
                    decimal srtrikeDecimal = dict_strikeString_to_strikeDecimal[strikeString + prjClause];
                    int indexStrike = list_strike.IndexOf(srtrikeDecimal);
                    int indexMonth = list_month.IndexOf(month);

                    int int_row1 = 0, int_row2 = 0;
                    if (indexStrike >= 0 && indexMonth >= 0)
                    {
                        if (tempStrings[5] == "C")
                        {
                            int_row1 = indexMonth * 6 + 1;
                            int_row2 = indexMonth * 6 + 2;
                        }
                        else if (tempStrings[5] == "P")
                        {
                            int_row1 = indexMonth * 6 + 4;
                            int_row2 = indexMonth * 6 + 5;
                        }

                        int AlertKind = 0;
                        if (dict_alert_volume.ContainsKey(month + "." + CP))
                        {
                            int alert_volume = dict_alert_volume[month + "." + CP];
                            int dict_volume = 0;
                            // A symbol with no traded quantity keeps flag 0, so its cells are
                            // cleared rather than left as before.
                            if (dict_tradQuantity.TryGetValue(symbol, out dict_volume))
                            {
                                if (dict_volume > alert_volume)
                                {
                                    AlertKind = 1;
                                }
                            }
                        }


                        foreach (var key in dict_quoteTableDatas.Keys.ToList())
                        {
                            if (dict_quoteTableDatas[key].Count > int_row1)
                            {
                                dict_quoteTableDatas[key][int_row1].SetVolumeAlert(indexStrike, AlertKind);
                            }
                            if (dict_quoteTableDatas[key].Count > int_row2)
                            {
                                dict_quoteTableDatas[key][int_row2].SetVolumeAlert(indexStrike, AlertKind);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Flags calls and puts whose price has moved past a tick or percent threshold, for SSE and
        /// SZSE classes only. Symbols come from dict_opt_tradingPrice_long (all of them for an
        /// empty symbol), and the checks always run on a new thread, even for a single symbol. The
        /// rule depends on operation_type: under 上半市 each symbol is compared with its own previous
        /// price, and under 下半市 the stored prices are compared in pairs.
        /// </summary>
        public void ResetBreakPriceAlert(string symbol)
        {
            try
            {
                // A class that has not been loaded yet, or that lacks exchange info, produces no
                // alerts.
                if (m_classTypeInfo == null || m_classTypeInfo.ExchangeInfo == null)
                {
                    return;
                }
                if (m_classTypeInfo.ExchangeInfo.Code != "SSE" && m_classTypeInfo.ExchangeInfo.Code != "SZSE")
                {
                    return;
                }

                List<string> list_symbol = new List<string>();

                // In the bulk case the key list is copied here, before the thread starts, so the
                // thread walks a fixed list.
                if (symbol == string.Empty)
                {
                    list_symbol = dict_opt_tradingPrice_long.Keys.ToList();
                }
                else
                {
                    list_symbol.Add(symbol);
                }

                // The thread body has no try/catch of its own, and the outer try only surrounds
                // starting it, so an exception raised while processing does not reach
                // logger.Error.
                new Thread(() =>
                {
                    foreach (var symb in list_symbol)
                    {
                        string[] tempStrings = symb.Split('.');
                        // Parsing and the strike lookup follow ResetIVAlert. A symbol absent from
                        // dict_symbol_month or the strike map throws inside the thread and stops
                        // it.
                        string month = dict_symbol_month[symb];
                        string CP = tempStrings[5];
                        string prjClause = GetSetPRIADJ(symb);
                        string strikeString = "";
                        for (int i = 6; i < tempStrings.Length; i++)
                        {
                            if (strikeString != "")
                                strikeString += ".";
                            strikeString += tempStrings[i];
                        }
                        decimal srtrikeDecimal = dict_strikeString_to_strikeDecimal[strikeString + prjClause];
                        int indexStrike = list_strike.IndexOf(srtrikeDecimal);
                        int indexMonth = list_month.IndexOf(month);

                        int int_row1 = 0;
                        // Only the first row of the side is computed here. The write loops also
                        // cover the row after it, giving offsets 1 and 2 for a call and 4 and 5
                        // for a put.
                        if (indexStrike >= 0 && indexMonth >= 0)
                        {
                            if (tempStrings[5] == "C")
                            {
                                int_row1 = indexMonth * 6 + 1;
                            }
                            else if (tempStrings[5] == "P")
                            {
                                int_row1 = indexMonth * 6 + 4;
                            }

                            long decimal_price;
                            bool isDecimal_price = dict_opt_tradingPrice_long.TryGetValue(symb, out decimal_price);

                            // A symbol with no stored price makes the thread return, which also
                            // skips every symbol after it in list_symbol.
                            if (!isDecimal_price)
                            {
                                return;
                            }
                            // Under 上半市 the reference is the previous price recorded for the same
                            // symbol in dict_opt_tradeingPrice_long_last.
                            if (operation_type == Enum.OPERATION_TYPE.上半市)
                            {
                                long d;
                                dict_opt_tradeingPrice_long_last.TryGetValue(symb, out d);
                                // The stored last value is divided by 10000000000 using long
                                // integer division before it becomes a decimal, so any remainder
                                // is dropped. For a symbol seen for the first time, TryGetValue
                                // gives 0, div is 0 and the percent change stays 0.
                                decimal div = d / 10000000000;
                                decimal precent = 0;
                                if (div != 0)
                                {
                                    // Percent change, rounded to four decimals before scaling. A
                                    // change of 3 on a reference of 40 gives 0.075 and then 7.5.
                                    precent = Math.Round(((decimal_price - div) / div), 4) * 100;
                                }

                                // Records the current price as the last price for this symbol after
                                // the change has been computed.
                                dict_opt_tradeingPrice_long_last[symb] = decimal_price;



                                int AlertKind = 0;
                                // The tick threshold takes precedence: when a tick entry exists
                                // for month.CP, the percent-only branch after this block is not
                                // consulted.
                                if (dict_alert_break_price_tick.ContainsKey(month + "." + CP))
                                {
                                    int alert_tick = dict_alert_break_price_tick[month + "." + CP];


                                    // A positive tick threshold is tested first, and only a rise
                                    // of at least alert_tick over div trips it; if that fails, the
                                    // percent threshold decides. A tick entry of 0 or less runs
                                    // neither test and leaves flag 0.
                                    if (alert_tick > 0)
                                    {
                                        if ((decimal_price - div) >= alert_tick)
                                        {
                                            AlertKind = 1;
                                        }
                                        else
                                        {
                                            // The percent entry is read by indexer, so it must
                                            // exist whenever a tick entry does; ReadAlertSetting
                                            // writes both together from five-field lines. Positive
                                            // and negative changes take separate arms, but each
                                            // compares the size of the change, so -6 and 6 both
                                            // trip a threshold of 5.
                                            decimal alert_precent = dict_alert_break_price_percent[month + "." + CP];
                                            if (precent > 0)
                                            {
                                                if (precent >= alert_precent)
                                                {
                                                    AlertKind = 1;
                                                }
                                                else
                                                {
                                                    AlertKind = 0;
                                                }
                                            }
                                            else
                                            {
                                                if (Math.Abs(precent) >= alert_precent)
                                                {
                                                    AlertKind = 1;
                                                }
                                                else
                                                {
                                                    AlertKind = 0;
                                                }
                                            }

                                        }
                                    }
                                }
                                // No threshold for the month and side (no AlertSetting.ini section) leaves
                                // the flag at 0.
                                else if (dict_alert_break_price_percent.TryGetValue(month + "." + CP, out decimal alert_precent))
                                {
                                    if (precent > 0)
                                    {
                                        if (precent >= alert_precent)
                                        {
                                            AlertKind = 1;
                                        }
                                        else
                                        {
                                            AlertKind = 0;
                                        }
                                    }
                                    else
                                    {
                                        if (Math.Abs(precent) >= alert_precent)
                                        {
                                            AlertKind = 1;
                                        }
                                        else
                                        {
                                            AlertKind = 0;
                                        }
                                    }

                                }

                                // Writes the same flag to the side's two rows in each table. If a
                                // table has fewer rows than int_row1, the thread returns at once
                                // and the remaining tables and symbols are left unchanged. A table
                                // with exactly int_row1 rows is skipped, but the loop goes on.
                                foreach (var key in dict_quoteTableDatas.Keys.ToList())
                                {

                                    if (dict_quoteTableDatas[key].Count > int_row1)
                                    {
                                        dict_quoteTableDatas[key][int_row1].SetBreakPriceAlert(indexStrike, AlertKind);
                                    }
                                    if (dict_quoteTableDatas[key].Count > int_row1 + 1)
                                    {
                                        dict_quoteTableDatas[key][int_row1 + 1].SetBreakPriceAlert(indexStrike, AlertKind);
                                    }
                                    if (dict_quoteTableDatas[key].Count < int_row1)
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                               
                                
                            }
                            else if (operation_type == Enum.OPERATION_TYPE.下半市)
                            {
                                // Under 下半市 the comparison uses the values of
                                // dict_opt_tradingPrice_long in enumeration order, not the current
                                // symbol's own history. The current symbol only supplies the month
                                // and side for the threshold keys and the cells to write.
                                List<long> long_symbollist = dict_opt_tradingPrice_long.Values.ToList();
                                

                                // If any stored price is 0, nothing is written for this symbol, so
                                // its cells keep their earlier flags.
                                if (!long_symbollist.Contains(0))
                                {
                                    long[] long_symbollist_temp = dict_opt_tradingPrice_long.Values.ToArray();
                                    int AlertKind = 0;
                                    // Values are paired as (0,1), (2,3) and so on. AlertKind is
                                    // declared outside the loop and is not reset per pair, so the
                                    // flag written afterwards is the one left by the last pair
                                    // that set it.
                                    for (int i = 0; i < long_symbollist_temp.Length; i += 2)
                                    {
                                        int temp = i;
                                        if (temp >= long_symbollist_temp.Length)
                                        {
                                            break;
                                        }
                                        // With exactly two prices, the tick threshold comes from
                                        // the key "call.put" instead of the month and side, while
                                        // the percent threshold still comes from month.CP. If that
                                        // key is absent, the flag stays 0.
                                        if (long_symbollist_temp.Length == 2)
                                        {
                                            decimal call_noAlert = long_symbollist_temp[0];
                                            decimal put_call = long_symbollist_temp[1];
                                            if (dict_alert_break_price_tick.ContainsKey("call" + "." + "put"))
                                            {
                                                int alert_tick = dict_alert_break_price_tick["call.put"];
                                                if (alert_tick>0)
                                                {
                                                    // The tick alert fires on the absolute gap between
                                                    // the two prices in either direction. Prices 120 and
                                                    // 100 against a tick threshold of 15 give a gap of
                                                    // 20 and flag 1.
                                                    if (Math.Abs(call_noAlert -put_call) >= alert_tick)
                                                    {
                                                        AlertKind = 1;
                                                    }
                                                    else
                                                    {
                                                        // When the tick test fails, the percent threshold
                                                        // for the current symbol's month and side is read
                                                        // and tested, but only when the second price is
                                                        // nonzero.
                                                        decimal alert_percent = dict_alert_break_price_percent[month + "." + CP];
                                                        if (put_call != 0)
                                                        {
                                                            if (Math.Abs(call_noAlert) - put_call / (put_call/100)  >= alert_percent)
                                                            {
                                                                AlertKind = 1;
                                                            }
                                                            else
                                                            {
                                                                AlertKind = 0;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With a tick threshold of 0 or less, only the
                                                    // percent test runs.
                                                    decimal alert_precent = dict_alert_break_price_percent[month + "." + CP];
                                                    if (put_call != 0)
                                                    {
                                                        if (Math.Abs(call_noAlert) - put_call / (put_call / 100) >= alert_precent)
                                                        {
                                                            AlertKind = 1;
                                                        }
                                                        else
                                                        {
                                                            AlertKind = 0;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // With more than two prices, each pair (the values at
                                            // temp and temp + 1) is checked against the month.CP
                                            // thresholds of the current symbol, in the same
                                            // tick-then-percent order as the two-price case.
                                            decimal call = long_symbollist_temp[temp];
                                            decimal put_call = long_symbollist_temp[temp + 1];
                                            // If there is no tick entry for month.CP, this pair
                                            // leaves AlertKind as it was.
                                            if (dict_alert_break_price_tick.ContainsKey(month + "." + CP))
                                            {
                                                int alert_tick = dict_alert_break_price_tick[month + "." + CP];
                                                if (alert_tick > 0)
                                                {
                                                    if (Math.Abs(call - put_call) >= alert_tick)
                                                    {
                                                        AlertKind = 1;
                                                    }
                                                    else
                                                    {
                                                        decimal alert_percent = dict_alert_break_price_percent[month + "." + CP];
                                                        if (put_call != 0)
                                                        {
                                                            if ((Math.Abs(call) - put_call / (put_call / 100)) >= alert_percent)
                                                            {
                                                                AlertKind = 1;
                                                            }
                                                            else
                                                            {
                                                                AlertKind = 0;
                                                            }

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With a non-positive tick threshold only the
                                                    // percent test decides, as in the two-price case.
                                                    decimal alert_percent = dict_alert_break_price_percent[month + "." + CP];
                                                    if (put_call != 0)
                                                    {
                                                        if ((Math.Abs(call) - put_call / (put_call / 100)) >= alert_percent)
                                                        {
                                                            AlertKind = 1;
                                                        }
                                                        else
                                                        {
                                                            AlertKind = 0;
                                                        }

                                                    }
                                                }

                                            }
                                        }
                                    }                                 

                                    // The final flag goes to both rows of the side in every table,
                                    // with the same early return when a table is shorter than
                                    // int_row1.
                                    foreach (var key in dict_quoteTableDatas.Keys.ToList())
                                    {

                                        if (dict_quoteTableDatas[key].Count > int_row1)
                                        {
                                            dict_quoteTableDatas[key][int_row1].SetBreakPriceAlert(indexStrike, AlertKind);
                                        }
                                        if (dict_quoteTableDatas[key].Count > int_row1 + 1)
                                        {
                                            dict_quoteTableDatas[key][int_row1 + 1].SetBreakPriceAlert(indexStrike, AlertKind);
                                        }
                                        if (dict_quoteTableDatas[key].Count < int_row1)
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                }

                            }



                        }
                    }
                }).Start();



            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        #endregion
        #region 連續點擊開啟報單

        /// <summary>
        /// Publishes a request to open an order box for symbol. The request is pre-filled with a
        /// price, the global order-box type, the sync symbol and, when one is chosen, the selected
        /// trading account. Each click also adds the symbol to list_sub_symbol_temp, and one shared
        /// timer unsubscribes every listed symbol after five seconds pass with no further click.
        /// </summary>
        public void ShowOrderBox(string symbol, int side)
        {
            try
            {
                if (String.IsNullOrEmpty(symbol))
                    return;

                list_sub_symbol_temp.Add(symbol);//每次點擊就加進去，繼上次點擊都是5秒後取消
                logger.Debug(this, "[ShowOrderBox] (temp) SubSymbol " + symbol);
                // The timer is created once and fires a single time (period 0), 5000 ms after the
                // last click. Its callback runs on a thread-pool thread and locks the list while
                // it unsubscribes and clears it.
                if (unSubSymbolTimer == null)
                {
                    unSubSymbolTimer = new Timer(delegate (object arg)
                    {
                        lock (list_sub_symbol_temp)
                        {
                            foreach (var str in list_sub_symbol_temp)
                            {
                                quoteService.UnSubSymbol(str);
                                logger.Debug(this, "[ShowOrderBox] (temp) UnSubSymbol " + str);
                            }
                            list_sub_symbol_temp.Clear();
                        }
                    }, null, 5000, 0);
                }
                else
                {
                    // Each later click pushes the pending due time back to 5000 ms, so a burst of
                    // clicks is unsubscribed together five seconds after the final one.
                    unSubSymbolTimer.Change(5000, 0);
                }

                OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                args.Symbol = symbol;
                // The stored trading price is divided by 10000000000 using decimal division, so
                // 25000000000 becomes 2.5.
                if (dict_symbol_tradingPrice.ContainsKey(symbol))
                    args.Price = (decimal)dict_symbol_tradingPrice[symbol] / 10000000000;
                else
                {
                    decimal mid;
                    // Falls back to the mid-price string. When that is missing or not a number,
                    // Price keeps whatever value the args object starts with.
                    if (dict_mid.ContainsKey(symbol) && decimal.TryParse(dict_mid[symbol], out mid))
                        args.Price = mid;

                }
                args.Args = base.GobalSetting.OrderBoxType;
                args.SyncSymbol=viewModel.SyncSymbol;
                // Broker and account are set only when an account is selected; otherwise they keep
                // the args defaults.
                if (SelectTradingAccount != null)
                {
                    args.BrokerId = SelectTradingAccount.BrokerId;
                    args.AccountId = SelectTradingAccount.AccountId;
                }
                // The channel is set before FetchEventPlatform reads it back from args, so the
                // event goes to the MultiWidgetChannel platform.
                args.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);

                // Delivery happens through the event platform on the workspace's open-widget channel. This
                // method does not open any window itself.
                EventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        #endregion
        #region 開啟、修改、儲存警報

        /// <summary>
        /// Writes the alert thresholds of the current class to AlertSetting.ini under the user
        /// folder, one key per month.CP, as the line up,down,volume,tick,percent that
        /// ReadAlertSetting parses. Every key of dict_alert_iv_up must also exist in the other four
        /// dictionaries. A missing one throws, the catch logs it, and the keys after it are not
        /// written, leaving the section partly rebuilt.
        /// </summary>
        public void SaveAlertSetting()
        {
            try
            {
                if (m_classTypeInfo == null)
                    return;
                string exchange = m_classTypeInfo.ExchangeInfo.Code;

                string product= m_classTypeInfo.Code;
                // The section name joins the exchange code and the class code with a comma, so
                // "SSE" and "X" give "SSE,X". ReadAlertSetting builds the same name, and both must
                // agree for the settings to round-trip.
                string root = exchange + "," + product;
                string path = I4Framework.Prop.AppUsersPath + "AlertSetting.ini";
                //先清空此商品的舊設定
                Common.WritePrivateProfileString(root, null, null, path);
                // Keys follow dict_alert_iv_up, so a month.CP that has only tick or percent
                // entries is not saved.
                foreach (var key in dict_alert_iv_up.Keys.ToList())
                {
                    decimal alert_iv_up = dict_alert_iv_up[key];
                    decimal alert_iv_down = dict_alert_iv_down[key];
                    int alert_volume = dict_alert_volume[key];
                    int round = dict_alert_break_price_tick[key];
                    decimal precent=dict_alert_break_price_percent[key];
                    // With up 2, down -2, volume 500, tick 3 and percent 5, the line is
                    // "2,-2,500,3,5". The numbers use current-culture ToString, and
                    // ReadAlertSetting parses them with current-culture TryParse.
                    string alert = alert_iv_up.ToString() + "," + alert_iv_down.ToString() + "," + alert_volume.ToString() + "," + round.ToString()+ "," + precent.ToString();
                    Common.WritePrivateProfileString(root, key, alert, path);
                }

            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Reloads the five threshold dictionaries for one exchange and product from
        /// AlertSetting.ini. A missing file or section leaves no thresholds at all, and every alert
        /// check then yields flag 0.
        /// </summary>
        public void ReadAlertSetting(string exchange, string product)
        {
            try
            {
                //先清空舊資料
                dict_alert_iv_up.Clear();
                dict_alert_iv_down.Clear();
                dict_alert_volume.Clear();
                dict_alert_break_price_tick.Clear();
                dict_alert_break_price_percent.Clear();

                // The section name must match the one SaveAlertSetting writes: exchange and
                // product joined by a comma.
                string root = exchange + "," + product;
                string path = I4Framework.Prop.AppUsersPath + "AlertSetting.ini";
                if (File.Exists(path))
                {
                    string[] keys = Common.ReadKeys(root, path);
                    // Common.ReadKeys can return null, in which case nothing is loaded.
                    if (keys != null)
                    {
                        foreach (var k in keys)
                        {
                            string values = Common.ReadValue(root, k, path, "");
                            // Each value is split on commas. Lines with at least three fields set
                            // the IV and volume thresholds, and lines with at least five also set
                            // the break-price tick and percent, so a three- or four-field line
                            // yields a key with no break-price entries.
                            string[] tempStrings = values.Split(',');
                            if (tempStrings.Length >= 3)
                            {
                                string iv_up = tempStrings[0];
                                string iv_down = tempStrings[1];
                                string volume = tempStrings[2];

                                decimal alert_iv_up = 0, alert_iv_down = 0;
                                int alert_volume = 0;
                                // A field that does not parse becomes 0 through TryParse, so
                                // "abc,1,2" stores an up threshold of 0 rather than skipping the
                                // key.
                                decimal.TryParse(iv_up, out alert_iv_up);
                                decimal.TryParse(iv_down, out alert_iv_down);
                                int.TryParse(volume, out alert_volume);

                                // Because the dictionaries were cleared at the start of this call,
                                // they afterwards hold only keys read from this section.
                                dict_alert_iv_up[k] = alert_iv_up;
                                dict_alert_iv_down[k] = alert_iv_down;
                                dict_alert_volume[k] = alert_volume;
                            }
                            // Fields four and five hold the tick and percent thresholds that
                            // ResetBreakPriceAlert reads.
                            if (tempStrings.Length >= 5)
                            {
                                string round = tempStrings[3];                               
                                string precent= tempStrings[4];

                                int alert_round = 0;
                                int.TryParse(round, out alert_round);
                                decimal alert_precent = 0;
                                decimal.TryParse(precent,out alert_precent);
                                dict_alert_break_price_tick[k] = alert_round;                              
                                dict_alert_break_price_percent[k]=alert_precent;
                            }

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        #endregion
        #region 買賣量

        /// <summary>
        /// Rewrites the IV, change and bid/ask cells of every month and strike. When
        /// ShowBidAskVolume is 1 it appends the bid or ask volume in parentheses, and it then calls
        /// ResetColumnWidth. For each strike and month pair it rebuilds the call and put symbols
        /// from dict_month_strike_productType and fills the same six-row layout the alert methods
        /// use, in each of up to four group tables.
        /// </summary>
        public void DoShowBidAskVolume()
        {
            try
            {
                // The outer loop runs over strike columns and the inner loop over month blocks, so
                // every cell of the grid is revisited on each call.
                for (int i = 0; i < list_strike.Count; i++)
                {
                    var int_row_strike = i;
                    for (int month = 0; month < list_month.Count; month++)
                    {
                        var int_row_month = month;
                        if (int_row_strike >= 0 && int_row_month >= 0)
                        {
                            decimal strike = list_strike[int_row_strike];
                            string yearMonth = list_month[int_row_month];
                            string symbol_C = "", symbol_P = "";
                            string GroupType = "", Exchange = "";

                            // Pairs without a product-type entry keep empty symbols and are
                            // skipped below. The key uses strike.ToString(), which keeps the
                            // decimal's trailing zeros, so it matches only keys built with the
                            // same scale.
                            if (dict_month_strike_productType.ContainsKey(yearMonth + "." + strike.ToString()))
                            {
                                // The stored value is a dot-separated prefix whose third element,
                                // when present, is the exchange code.
                                var stringNULL = dict_month_strike_productType[yearMonth + "." + strike.ToString()].Split('.');
                                if (stringNULL.Length > 2)
                                    Exchange = stringNULL[2];

                                // A non-empty m_SetPRIADJ changes how the strike or month part of
                                // the symbol is written; otherwise the plain month and strike are
                                // used.
                                if (!string.IsNullOrEmpty(m_SetPRIADJ))
                                {

                                    if (Exchange == "SSE" || Exchange == "SZSE")
                                    {
                                        if (strike_strikePrice_map.ContainsKey(strike))
                                        {
                                            // For SSE and SZSE the mapped strike string is used.
                                            // Every occurrence of m_SetPRIADJ is removed, the rest
                                            // is parsed as a decimal and printed with G29, which
                                            // drops trailing zeros, so "2.5000" becomes "2.5".
                                            symbol_C = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".C." + ((decimal.Parse)(strike_strikePrice_map[strike].Replace(m_SetPRIADJ, ""))).ToString("G29");
                                            symbol_P = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".P." + ((decimal.Parse)(strike_strikePrice_map[strike].Replace(m_SetPRIADJ, ""))).ToString("G29");
                                        }
                                        else
                                        {
                                            // A strike absent from strike_strikePrice_map falls
                                            // back to the decimal's own text, trailing zeros
                                            // included.
                                            symbol_C = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".C." + strike.ToString();
                                            symbol_P = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".P." + strike.ToString();
                                        }
                                    }
                                    else if (yearMonth.EndsWith(m_SetPRIADJ))
                                    {
                                        // For other exchanges, a month that ends in m_SetPRIADJ
                                        // loses its trailing characters. TrimEnd removes any run
                                        // of trailing characters found in m_SetPRIADJ, not exactly
                                        // one copy of it.
                                        symbol_C = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth.TrimEnd(m_SetPRIADJ.ToCharArray()) + ".C." + strike.ToString();
                                        symbol_P = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth.TrimEnd(m_SetPRIADJ.ToCharArray()) + ".P." + strike.ToString();
                                    }
                                    else
                                    {
                                        symbol_C = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".C." + strike.ToString();
                                        symbol_P = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".P." + strike.ToString();
                                    }
                                }
                                else
                                {
                                    // With no m_SetPRIADJ, the symbol is prefix, month, side
                                    // letter and strike text joined by dots.
                                    symbol_C = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".C." + strike.ToString();
                                    symbol_P = dict_month_strike_productType[yearMonth + "." + strike.ToString()] + "." + yearMonth + ".P." + strike.ToString();
                                }
                            }


                            // Both symbols must have been built. The same pair then fills each
                            // group table that exists.
                            if (!string.IsNullOrEmpty(symbol_C) && !string.IsNullOrEmpty(symbol_P))
                            {
                                // Rows per month: +1 gets the call's dict_BIV value, +2 the call's
                                // dict_SIV value, and +4 and +5 the same for the put. Despite
                                // their names, value_C and value_P hold the dict_BIV and dict_SIV
                                // values of whichever symbol is being filled.
                                GroupType = "BIV_SIV";
                                if (dict_quoteTableDatas.ContainsKey(GroupType) && dict_month_strike_productType.ContainsKey(yearMonth + "." + strike.ToString()))
                                {
                                    string value_C = "-";
                                    if (dict_BIV.ContainsKey(symbol_C))
                                    {
                                        // Only the first element of the stored entry is shown, and
                                        // a missing entry shows "-".
                                        value_C = dict_BIV[symbol_C][0];
                                    }
                                    string value_P = "-";
                                    if (dict_SIV.ContainsKey(symbol_C))
                                    {
                                        value_P = dict_SIV[symbol_C][0];
                                    }
                                    int C_row = 0;
                                    int P_row = 0;
                                    C_row = int_row_month * 6 + 1;
                                    P_row = int_row_month * 6 + 2;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        // With ShowBidAskVolume at 1, the dict_bidVolume value is
                                        // appended, so "25.3" and 10 give "25.3 (10)"; the second
                                        // row uses dict_askVolume the same way. Any other setting,
                                        // or a missing volume, writes the bare value, which also
                                        // removes an earlier suffix.
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }

                                    // The same two kinds of values are then read for the put
                                    // symbol and written to offsets 4 and 5.
                                    value_C = "-";
                                    if (dict_BIV.ContainsKey(symbol_P))
                                    {
                                        value_C = dict_BIV[symbol_P][0];
                                    }
                                    value_P = "-";
                                    if (dict_SIV.ContainsKey(symbol_P))
                                    {
                                        value_P = dict_SIV[symbol_P][0];
                                    }

                                    C_row = 0;
                                    P_row = 0;
                                    C_row = int_row_month * 6 + 4;
                                    P_row = int_row_month * 6 + 5;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }
                                }

                                // The WingModel table is filled from the same dict_BIV and
                                // dict_SIV sources and rows as BIV_SIV.
                                GroupType = "WingModel";
                                if (dict_quoteTableDatas.ContainsKey(GroupType) && dict_month_strike_productType.ContainsKey(yearMonth + "." + strike.ToString()))
                                {
                                    string value_C = "-";
                                    if (dict_BIV.ContainsKey(symbol_C))
                                    {
                                        value_C = dict_BIV[symbol_C][0];
                                    }
                                    string value_P = "-";
                                    if (dict_SIV.ContainsKey(symbol_C))
                                    {
                                        value_P = dict_SIV[symbol_C][0];
                                    }
                                    int C_row = 0;
                                    int P_row = 0;
                                    C_row = int_row_month * 6 + 1;
                                    P_row = int_row_month * 6 + 2;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }

                                    value_C = "-";
                                    if (dict_BIV.ContainsKey(symbol_P))
                                    {
                                        value_C = dict_BIV[symbol_P][0];
                                    }
                                    value_P = "-";
                                    if (dict_SIV.ContainsKey(symbol_P))
                                    {
                                        value_P = dict_SIV[symbol_P][0];
                                    }

                                    C_row = 0;
                                    P_row = 0;
                                    C_row = int_row_month * 6 + 4;
                                    P_row = int_row_month * 6 + 5;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }
                                }


                                // The change table reads dict_BIVChange and dict_SIVChange, whose
                                // values are used whole rather than by first element.
                                GroupType = "BIV_SIV_Change";
                                if (dict_quoteTableDatas.ContainsKey(GroupType) && dict_month_strike_productType.ContainsKey(yearMonth + "." + strike.ToString()))
                                {
                                    string value_C = "-";
                                    if (dict_BIVChange.ContainsKey(symbol_C))
                                    {
                                        value_C = dict_BIVChange[symbol_C];
                                    }
                                    string value_P = "-";
                                    if (dict_SIVChange.ContainsKey(symbol_C))
                                    {
                                        value_P = dict_SIVChange[symbol_C];
                                    }

                                    int C_row = 0;
                                    int P_row = 0;
                                    C_row = int_row_month * 6 + 1;
                                    P_row = int_row_month * 6 + 2;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }


                                    value_C = "-";
                                    if (dict_BIVChange.ContainsKey(symbol_P))
                                    {
                                        value_C = dict_BIVChange[symbol_P];
                                    }
                                    value_P = "-";
                                    if (dict_SIVChange.ContainsKey(symbol_P))
                                    {
                                        value_P = dict_SIVChange[symbol_P];
                                    }
                                    C_row = 0;
                                    P_row = 0;
                                    C_row = int_row_month * 6 + 4;
                                    P_row = int_row_month * 6 + 5;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }
                                }
                                // The Bid_Ask table shows the dict_bid and dict_ask strings. A
                                // missing quote writes an empty string instead of "-", or just the
                                // volume suffix, such as " (10)", when a volume exists.
                                GroupType = "Bid_Ask";
                                if (dict_quoteTableDatas.ContainsKey(GroupType) && dict_month_strike_productType.ContainsKey(yearMonth + "." + strike.ToString()))
                                {
                                    string value_C = "";
                                    if (dict_bid.ContainsKey(symbol_C))
                                    {
                                        value_C = dict_bid[symbol_C];
                                    }
                                    string value_P = "";
                                    if (dict_ask.ContainsKey(symbol_C))
                                    {
                                        value_P = dict_ask[symbol_C];
                                    }
                                    int C_row = 0;
                                    int P_row = 0;
                                    C_row = int_row_month * 6 + 1;
                                    P_row = int_row_month * 6 + 2;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_C))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_C][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }

                                    value_C = "";
                                    if (dict_bid.ContainsKey(symbol_P))
                                    {
                                        value_C = dict_bid[symbol_P];
                                    }
                                    value_P = "";
                                    if (dict_ask.ContainsKey(symbol_P))
                                    {
                                        value_P = dict_ask[symbol_P];
                                    }
                                    C_row = 0;
                                    P_row = 0;
                                    C_row = int_row_month * 6 + 4;
                                    P_row = int_row_month * 6 + 5;
                                    if (dict_quoteTableDatas[GroupType].Count > C_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C + " (" + dict_bidVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][C_row].SetData(int_row_strike, value_C);
                                        }
                                    }
                                    if (dict_quoteTableDatas[GroupType].Count > P_row)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol_P))
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P + " (" + dict_askVolume[symbol_P][0].ToString() + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[GroupType][P_row].SetData(int_row_strike, value_P);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                // Column widths are reset once, after all cells have been written, rather than per
                // cell.
                ResetColumnWidth();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        #endregion
        #region 設置Gamma類型

        /// <summary>
        /// Loads the saved gamma display mode for the given class from the user_setting file,
        /// stores it in viewModel.GammaTypeIndex and updates the gamma header label. A null class
        /// does nothing, and a stored value that is not an integer leaves both the view model and
        /// the label unchanged.
        /// </summary>
        public void SetGammaTypeIndex(Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo)
        {
            try
            {
                if (classTypeInfo != null)
                {
                    // The key combines the exchange code and the class code, as in
                    // "GammaTypeIndex_SSE_X". It is read from the OptionQuoteSheets section, with
                    // "0" as the fallback when the key is absent.
                    string str_gamma_type = TCoreAPI.Util.ReadString("OptionQuoteSheets", "GammaTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting, "utf-8", 1024);
                    int int_gammaType = 0;
                    if (int.TryParse(str_gamma_type, out int_gammaType))
                    {
                        viewModel.GammaTypeIndex = int_gammaType;
                        // The label is a UI element, so the update is sent to the application
                        // dispatcher, and Invoke waits until the UI thread has applied it.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Modes 0 to 5 select the plain Gamma, 1, 10 or 100 tick, 0.1% or 1%
                            // labels, and any other number falls back to the plain Gamma label.
                            // Each resource lookup supplies English fallback text.
                            switch (viewModel.GammaTypeIndex)
                            {
                                case 0:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.Ori", "Gamma").ToString();
                                    break;
                                case 1:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.1", "1 tick Gamma").ToString();
                                    break;
                                case 2:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.10", "10 tick Gamma").ToString();
                                    break;
                                case 3:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.100", "100 tick Gamma").ToString();
                                    break;
                                case 4:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.per.01", "0.1% Gamma").ToString();
                                    break;
                                case 5:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.per.1", "1% Gamma").ToString();
                                    break;
                                default:
                                    uc2.text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.Ori", "Gamma").ToString();
                                    break;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        #endregion

    }
}
