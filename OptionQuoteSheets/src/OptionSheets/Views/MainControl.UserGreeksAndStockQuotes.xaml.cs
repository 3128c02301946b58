/*
 * Turns stored Greek values for each option symbol into the text shown in the sheet's Gamma,
 * Vanna, Vomma and dollar-Greek sections, and handles price ticks for the underlyings.
 * StockQuoteDataHandler records each subscribed underlying's last price in dict_tradingPrice_long,
 * enqueues a marker on calc_greeks_queue, calls StartQueueTimer, and locates the price among the
 * strikes to maintain the at-the-money records. CalcUserGreeks drains queue_calcUserGreeks and
 * reads the fixed-point Greek values, the tick size and that stored underlying price. It scales
 * each value by the unit chosen in the view model and writes the strings into the dict_* caches
 * and the dict_quoteTableDatas cells. When the at-the-money strike position changes, StartSetATM
 * hands the symbol to a Worker_ATM, which is created on first use and resumed afterwards.
 */
using Newtonsoft.Json;
using OptionQuoteSheets.ViewModels;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using System.Windows.Markup;
using System.Runtime.InteropServices.ComTypes;

namespace OptionSheets.Views
{
    public partial class MainControl :SimpleSymbolWidget, IComponentConnector
    {
        /// <summary>
        /// Recomputes the display strings for the symbols queued since the last run. For each
        /// symbol it converts the stored values once. Then, for each of seven sections, it picks a
        /// formula from the view model's type index, stores the string in the matching dict_* cache
        /// and writes it into the cell found from the symbol's month, side and strike. Any
        /// exception is logged and ends the whole batch. Symbols not yet reached are not retried
        /// unless they are queued again.
        /// </summary>
        public void CalcUserGreeks()
        {
            // An empty queue means no work. The loop below empties the queue completely, so each
            // queued request is handled at most once.
            if (this.queue_calcUserGreeks.Count > 0)
            {
                List<string> calc_symbol_list = new List<string>();
                // Repeats are dropped, so a symbol queued three times is computed once. An "ALL"
                // entry replaces everything gathered so far, and symbols dequeued after it are
                // appended to the new list.
                while (this.queue_calcUserGreeks.TryDequeue(out string sub_symbol))
                {
                    // 更新自己的Greeks数值记录
                    if (sub_symbol == "ALL")
                    {
                        // ToList takes a copy, so this batch works from the subscription list as
                        // it was at this moment. Entries collected before "ALL" go away with the
                        // old list.
                        calc_symbol_list = this.list_sub_symbol.ToList();
                    }
                    else
                    {
                        if (!calc_symbol_list.Contains(sub_symbol))
                        {
                            calc_symbol_list.Add(sub_symbol);
                        }
                    }
                }

                // One try block covers every symbol, so a failure on one symbol stops the symbols
                // after it as well.
                try
                {
                    foreach (string symbol in calc_symbol_list)
                    {
                        // The raw strings from the *_Ori dictionaries are used unchanged for type
                        // index 0 and for unknown indices. When a symbol has no entry, TryGetValue
                        // leaves the variable null.
                        string gammaValue = "";
                        string vannaValue = "";
                        string vommaValue = "";
                        this.dict_Gamma_Ori.TryGetValue(symbol, out gammaValue);
                        this.dict_Vanna_Ori.TryGetValue(symbol, out vannaValue);
                        this.dict_Vomma_Ori.TryGetValue(symbol, out vommaValue);
                        // long.MinValue marks a missing value. On a miss, TryGetValue writes 0
                        // into its out variable, so the resets below restore the marker. The
                        // formatting switches test for the marker and show "-".
                        long gammaValueLong = long.MinValue;
                        long vannaValueLong = long.MinValue;
                        long vommaValueLong = long.MinValue;
                        long speedValueLong = long.MinValue;
                        if (!this.dict_gamma_long.TryGetValue(symbol, out gammaValueLong))
                        {
                            gammaValueLong = long.MinValue;
                        }
                        if (!this.dict_vanna_long.TryGetValue(symbol, out vannaValueLong))
                        {
                            vannaValueLong = long.MinValue;
                        }
                        if (!this.dict_vomma_long.TryGetValue(symbol, out vommaValueLong))
                        {
                            vommaValueLong = long.MinValue;
                        }
                        if (!this.dict_speed_long.TryGetValue(symbol, out speedValueLong))
                        {
                            speedValueLong = long.MinValue;
                        }
                        // Stored values are fixed-point integers with ten decimal places, so
                        // 25000000000 becomes 2.5. A missing value becomes about -922337203.69
                        // here, but the switches check the long before showing anything derived
                        // from it.
                        decimal gammaValueDecimal = (decimal)gammaValueLong / 10000000000;
                        decimal vannaValueDecimal = (decimal)vannaValueLong / 10000000000;
                        decimal vommaValueDecimal = (decimal)vommaValueLong / 10000000000;
                        decimal speedValueDecimal = (decimal)speedValueLong / 10000000000;
                        // Tick size and underlying price are keyed by the underlying code derived
                        // from the option symbol, not by the option itself.
                        string underlying = Common.GetUnderlyingG(symbol);
                        // An unknown underlying gives "1". A string that fails to parse gives 0,
                        // and then type indices 1 to 3 produce 0.
                        string tick_size_str = this.m_dicUnderlying_TickSize.ContainsKey(underlying) ? this.m_dicUnderlying_TickSize[underlying] : "1";
                        decimal tick_size_value;
                        if (!decimal.TryParse(tick_size_str, out tick_size_value)) { tick_size_value = 0; }
                        // This is the price stored by StockQuoteDataHandler, in the same
                        // ten-decimal fixed point. It defaults to 1 before any quote arrives. A
                        // stored 0 stays 0, which zeroes type indices 4 and 5 and every dollar
                        // value.
                        decimal trading_price = this.dict_tradingPrice_long.ContainsKey(underlying) ? (decimal)this.dict_tradingPrice_long[underlying] / 10000000000 : 1;
                        decimal pointValue = GetPointValue(symbol);
                        // Index 0 shows the raw string. Indices 1, 2 and 3 multiply by the tick
                        // size times 1, 10 or 100. Indices 4 and 5 multiply by the underlying
                        // price times 0.001 or 0.01. Results are rounded to
                        // UserControl2.greeks_digit. Example: gamma 0.5, tick 0.2 and index 2 give
                        // 0.5 × 0.2 × 10 = 1.0. Unknown indices fall back to the raw string.
                        switch (viewModel.GammaTypeIndex) {
                            case 0: dict_Gamma[symbol] = gammaValue; break;
                            case 1: if (gammaValueLong != long.MinValue) { dict_Gamma[symbol] = Math.Round(gammaValueDecimal * tick_size_value * 1, UserControl2.greeks_digit).ToString(); } else { dict_Gamma[symbol] = "-"; } break;
                            case 2: if (gammaValueLong != long.MinValue) { dict_Gamma[symbol] = Math.Round(gammaValueDecimal * tick_size_value * 10, UserControl2.greeks_digit).ToString(); } else { dict_Gamma[symbol] = "-"; } break;
                            case 3: if (gammaValueLong != long.MinValue) { dict_Gamma[symbol] = Math.Round(gammaValueDecimal * tick_size_value * 100, UserControl2.greeks_digit).ToString(); } else { dict_Gamma[symbol] = "-"; } break;
                            case 4: if (gammaValueLong != long.MinValue) { dict_Gamma[symbol] = Math.Round(gammaValueDecimal * trading_price * 0.001M, UserControl2.greeks_digit).ToString(); } else { dict_Gamma[symbol] = "-"; } break;
                            case 5: if (gammaValueLong != long.MinValue) { dict_Gamma[symbol] = Math.Round(gammaValueDecimal * trading_price * 0.01M, UserControl2.greeks_digit).ToString(); } else { dict_Gamma[symbol] = "-"; } break;
                            default: dict_Gamma[symbol] = gammaValue; break;
                        }

                        /// 更新实际表格控件中的数值
                        var gammaTypeKey = "Gamma";
                        // Colour 0 is passed with every value in this method, so it never varies
                        // cell colour here.
                        int quoteTableDataColor = 0;
                        // The symbol is read as dot-separated fields. Field 5 is the side ("C" or
                        // "P"). Fields 6 onward, rejoined with dots, form the strike text. A
                        // symbol with five or fewer fields would throw when field 5 is read.
                        string[] splitSymbolArray = symbol.Split('.');
                        // This is an indexer lookup: a symbol missing from dict_symbol_month
                        // throws KeyNotFoundException, which the catch below turns into a logged
                        // error.
                        string monthKey = this.dict_symbol_month[symbol];

                        // The lookup key is the strike text followed by GetSetPRIADJ's result. The
                        // combined text must match an entry in dict_strikeString_to_strikeDecimal
                        // exactly, or the indexer throws.
                        string setPrice2 = GetSetPRIADJ(symbol);
                        string strikeString = "";
                        // Joining from field 6 keeps a strike that contains a dot intact: trailing
                        // fields "2" and "5" become "2.5".
                        for (int i = 6; i < splitSymbolArray.Length; i++)
                        {
                            if (strikeString != "")
                            {
                                strikeString = strikeString + ".";
                            }
                            strikeString = strikeString + splitSymbolArray[i];
                        }
                        decimal strikeDecimal = this.dict_strikeString_to_strikeDecimal[strikeString + setPrice2];
                        // The strike's position in list_strike selects the row, and the month's
                        // position in list_month selects the block of entries. IndexOf gives -1
                        // for a value that is not listed.
                        int strikeSortNumber = this.list_strike.IndexOf(strikeDecimal);
                        int monthSortNumber = this.list_month.IndexOf(monthKey);
                        // This stays 0 when field 5 is neither "C" nor "P", so such a value is
                        // written to entry 0 of the section.
                        int quoteTableDatasIndex = 0;
                        if (dict_quoteTableDatas.ContainsKey(gammaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray[5].Equals("C")) { quoteTableDatasIndex = monthSortNumber * 6 + 1; }
                            else if (splitSymbolArray[5].Equals("P")) { quoteTableDatasIndex = monthSortNumber * 6 + 4; }
                            // Each month spans six entries of the section's list, with calls at
                            // offset 1 and puts at offset 4. Month position 2 gives entry 13 for a
                            // call and 16 for a put. The Count check skips the write when the list
                            // is shorter.
                            if (dict_quoteTableDatas[gammaTypeKey].Count > quoteTableDatasIndex)
                            {
                                // The cache in dict_Gamma is updated even when the section or
                                // entry is absent; only the cell write depends on them.
                                dict_quoteTableDatas[gammaTypeKey][quoteTableDatasIndex].SetData(strikeSortNumber, dict_Gamma[symbol]);
                                dict_quoteTableDatas[gammaTypeKey][quoteTableDatasIndex].SetColor(strikeSortNumber, quoteTableDataColor);
                            }
                        }

                        // Vanna uses the same index scheme as Gamma. A missing value shows "-"
                        // except under index 0 and unknown indices, which show the raw string,
                        // possibly null.
                        switch (viewModel.VannaTypeIndex)
                        {
                            case 0: dict_Vanna[symbol] = vannaValue; break;
                            case 1: if (vannaValueLong != long.MinValue) { dict_Vanna[symbol] = Math.Round(vannaValueDecimal * tick_size_value * 1, UserControl2.greeks_digit).ToString(); } else { dict_Vanna[symbol] = "-"; } break;
                            case 2: if (vannaValueLong != long.MinValue) { dict_Vanna[symbol] = Math.Round(vannaValueDecimal * tick_size_value * 10, UserControl2.greeks_digit).ToString(); } else { dict_Vanna[symbol] = "-"; } break;
                            case 3: if (vannaValueLong != long.MinValue) { dict_Vanna[symbol] = Math.Round(vannaValueDecimal * tick_size_value * 100, UserControl2.greeks_digit).ToString(); } else { dict_Vanna[symbol] = "-"; } break;
                            case 4: if (vannaValueLong != long.MinValue) { dict_Vanna[symbol] = Math.Round(vannaValueDecimal * trading_price * 0.001M, UserControl2.greeks_digit).ToString(); } else { dict_Vanna[symbol] = "-"; } break;
                            case 5: if (vannaValueLong != long.MinValue) { dict_Vanna[symbol] = Math.Round(vannaValueDecimal * trading_price * 0.01M, UserControl2.greeks_digit).ToString(); } else { dict_Vanna[symbol] = "-"; } break;
                            default: dict_Vanna[symbol] = vannaValue; break;
                        }

                        // The row and column lookup is recomputed from the symbol for this and
                        // each later section, with the same result each time. Every section
                        // therefore places the symbol at the same entry offset and row.
                        var vannaTypeKey = "Vanna";
                        int quoteTableDataColor1 = 0;
                        string[] splitSymbolArray1 = symbol.Split('.');
                        string monthKey1 = this.dict_symbol_month[symbol];
                        string setPrice3 = GetSetPRIADJ(symbol);
                        string strikeString1 = "";
                        for (int i = 6; i < splitSymbolArray1.Length; i++)
                        {
                            if (strikeString1 != "")
                            {
                                strikeString1 = strikeString1 + ".";
                            }
                            strikeString1 = strikeString1 + splitSymbolArray1[i];
                        }
                        decimal strikeDecimal1 = this.dict_strikeString_to_strikeDecimal[strikeString1 + setPrice3];
                        int strikeSortNumber1 = this.list_strike.IndexOf(strikeDecimal1);
                        int monthSortNumber1 = this.list_month.IndexOf(monthKey1);
                        int quoteTableDatasIndex1 = 0;
                        if (dict_quoteTableDatas.ContainsKey(vannaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray1[5].Equals("C")) { quoteTableDatasIndex1 = monthSortNumber1 * 6 + 1; }
                            else if (splitSymbolArray1[5].Equals("P")) { quoteTableDatasIndex1 = monthSortNumber1 * 6 + 4; }
                            if (dict_quoteTableDatas[vannaTypeKey].Count > quoteTableDatasIndex1)
                            {
                                dict_quoteTableDatas[vannaTypeKey][quoteTableDatasIndex1].SetData(strikeSortNumber1, dict_Vanna[symbol]);
                                dict_quoteTableDatas[vannaTypeKey][quoteTableDatasIndex1].SetColor(strikeSortNumber1, quoteTableDataColor1);
                            }
                        }

                        // Vomma follows the same scheme. Speed has no plain-value section in this
                        // method, only the dollar form further down.
                        switch (viewModel.VommaTypeIndex)
                        {
                            case 0: dict_Vomma[symbol] = vommaValue; break;
                            case 1: if (vommaValueLong != long.MinValue) { dict_Vomma[symbol] = Math.Round(vommaValueDecimal * tick_size_value * 1, UserControl2.greeks_digit).ToString(); } else { dict_Vomma[symbol] = "-"; } break;
                            case 2: if (vommaValueLong != long.MinValue) { dict_Vomma[symbol] = Math.Round(vommaValueDecimal * tick_size_value * 10, UserControl2.greeks_digit).ToString(); } else { dict_Vomma[symbol] = "-"; } break;
                            case 3: if (vommaValueLong != long.MinValue) { dict_Vomma[symbol] = Math.Round(vommaValueDecimal * tick_size_value * 100, UserControl2.greeks_digit).ToString(); } else { dict_Vomma[symbol] = "-"; } break;
                            case 4: if (vommaValueLong != long.MinValue) { dict_Vomma[symbol] = Math.Round(vommaValueDecimal * trading_price * 0.001M, UserControl2.greeks_digit).ToString(); } else { dict_Vomma[symbol] = "-"; } break;
                            case 5: if (vommaValueLong != long.MinValue) { dict_Vomma[symbol] = Math.Round(vommaValueDecimal * trading_price * 0.01M, UserControl2.greeks_digit).ToString(); } else { dict_Vomma[symbol] = "-"; } break;
                            default: dict_Vomma[symbol] = vommaValue; break;
                        }

                        var vommaTypeKey = "Vomma";
                        int quoteTableDataColor2 = 0;
                        string[] splitSymbolArray2 = symbol.Split('.');
                        string monthKey2 = this.dict_symbol_month[symbol];
                        string setPrice4 = GetSetPRIADJ(symbol);
                        string strikeString2 = "";
                        for (int i = 6; i < splitSymbolArray2.Length; i++)
                        {
                            if (strikeString2 != "")
                            {
                                strikeString2 = strikeString2 + ".";
                            }
                            strikeString2 = strikeString2 + splitSymbolArray2[i];
                        }
                        decimal strikeDecimal2 = this.dict_strikeString_to_strikeDecimal[strikeString2 + setPrice4];
                        int strikeSortNumber2 = this.list_strike.IndexOf(strikeDecimal2);
                        int monthSortNumber2 = this.list_month.IndexOf(monthKey2);
                        int quoteTableDatasIndex2 = 0;
                        if (dict_quoteTableDatas.ContainsKey(vommaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray2[5].Equals("C")) { quoteTableDatasIndex2 = monthSortNumber2 * 6 + 1; }
                            else if (splitSymbolArray2[5].Equals("P")) { quoteTableDatasIndex2 = monthSortNumber2 * 6 + 4; }
                            if (dict_quoteTableDatas[vommaTypeKey].Count > quoteTableDatasIndex2)
                            {
                                dict_quoteTableDatas[vommaTypeKey][quoteTableDatasIndex2].SetData(strikeSortNumber2, dict_Vomma[symbol]);
                                dict_quoteTableDatas[vommaTypeKey][quoteTableDatasIndex2].SetColor(strikeSortNumber2, quoteTableDataColor2);
                            }
                        }

                        // Dollar values are the Greek × GetPointValue × underlying price, so gamma
                        // 0.5, point value 10 and price 3.2 give 16.0. Index 0 and unknown indices
                        // show this value rounded to UserControl2.dollar_greeks_digit.
                        decimal calcDGamma = gammaValueDecimal * pointValue * trading_price;
                        // The string is built even when gamma is missing; the switch uses it only
                        // after checking the long.
                        string calcDGammaStr = Math.Round(calcDGamma, UserControl2.dollar_greeks_digit).ToString();
                        // Indices 1 to 5 apply the same extra factors as the plain Greeks. They
                        // then call Math.Round with no digit count, which rounds to a whole number
                        // with ties to even (2.5 becomes 2). Example: 16.0 with tick 0.2 under
                        // index 2 gives 16.0 × 0.2 × 10 = 32.
                        switch (viewModel.DGammaTypeIndex)
                        {
                            case 0: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = calcDGammaStr; } else { dict_DGamma[symbol] = "-"; } break;
                            case 1: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = Math.Round(calcDGamma * tick_size_value * 1).ToString(); } else { dict_DGamma[symbol] = "-"; } break;
                            case 2: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = Math.Round(calcDGamma * tick_size_value * 10).ToString(); } else { dict_DGamma[symbol] = "-"; } break;
                            case 3: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = Math.Round(calcDGamma * tick_size_value * 100).ToString(); } else { dict_DGamma[symbol] = "-"; } break;
                            case 4: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = Math.Round(calcDGamma * trading_price * 0.001M).ToString(); } else { dict_DGamma[symbol] = "-"; } break;
                            case 5: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = Math.Round(calcDGamma * trading_price * 0.01M).ToString(); } else { dict_DGamma[symbol] = "-"; } break;
                            default: if (gammaValueLong != long.MinValue) { dict_DGamma[symbol] = calcDGammaStr; } else { dict_DGamma[symbol] = "-"; } break;
                        }
                        // Section keys for dollar Greeks carry a "$" prefix. Placement uses the
                        // same six-entries-per-month layout as above.
                        var dgammaTypeKey = "$Gamma";
                        int quoteTableDataColor3 = 0;
                        string[] splitSymbolArray3 = symbol.Split('.');
                        string monthKey3 = this.dict_symbol_month[symbol];
                        string setPrice5 = GetSetPRIADJ(symbol);
                        string strikeString3 = "";
                        for (int i = 6; i < splitSymbolArray3.Length; i++)
                        {
                            if (strikeString3 != "")
                            {
                                strikeString3 = strikeString3 + ".";
                            }
                            strikeString3 = strikeString3 + splitSymbolArray3[i];
                        }
                        decimal strikeDecimal3 = this.dict_strikeString_to_strikeDecimal[strikeString3 + setPrice5];
                        int strikeSortNumber3 = this.list_strike.IndexOf(strikeDecimal3);
                        int monthSortNumber3 = this.list_month.IndexOf(monthKey3);
                        int quoteTableDatasIndex3 = 0;
                        if (dict_quoteTableDatas.ContainsKey(dgammaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray3[5].Equals("C")) { quoteTableDatasIndex3 = monthSortNumber3 * 6 + 1; }
                            else if (splitSymbolArray3[5].Equals("P")) { quoteTableDatasIndex3 = monthSortNumber3 * 6 + 4; }
                            if (dict_quoteTableDatas[dgammaTypeKey].Count > quoteTableDatasIndex3)
                            {
                                dict_quoteTableDatas[dgammaTypeKey][quoteTableDatasIndex3].SetData(strikeSortNumber3, dict_DGamma[symbol]);
                                dict_quoteTableDatas[dgammaTypeKey][quoteTableDatasIndex3].SetColor(strikeSortNumber3, quoteTableDataColor3);
                            }
                        }

                        // Dollar Vanna is vanna × point value × underlying price, formatted under
                        // DVannaTypeIndex with the same cases as dollar Gamma.
                        decimal calcDVanna = vannaValueDecimal * pointValue * trading_price;
                        string calcDVannaStr = Math.Round(calcDVanna, UserControl2.dollar_greeks_digit).ToString();
                        switch (viewModel.DVannaTypeIndex)
                        {
                            case 0: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = calcDVannaStr; } else { dict_DVanna[symbol] = "-"; } break;
                            case 1: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = Math.Round(calcDVanna * tick_size_value * 1).ToString(); } else { dict_DVanna[symbol] = "-"; } break;
                            case 2: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = Math.Round(calcDVanna * tick_size_value * 10).ToString(); } else { dict_DVanna[symbol] = "-"; } break;
                            case 3: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = Math.Round(calcDVanna * tick_size_value * 100).ToString(); } else { dict_DVanna[symbol] = "-"; } break;
                            case 4: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = Math.Round(calcDVanna * trading_price * 0.001M).ToString(); } else { dict_DVanna[symbol] = "-"; } break;
                            case 5: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = Math.Round(calcDVanna * trading_price * 0.01M).ToString(); } else { dict_DVanna[symbol] = "-"; } break;
                            default: if (vannaValueLong != long.MinValue) { dict_DVanna[symbol] = calcDVannaStr; } else { dict_DVanna[symbol] = "-"; } break;
                        }
                        var dvannaTypeKey = "$Vanna";
                        int quoteTableDataColor4 = 0;
                        string[] splitSymbolArray4 = symbol.Split('.');
                        string monthKey4 = this.dict_symbol_month[symbol];
                        string setPrice6 = GetSetPRIADJ(symbol);
                        string strikeString4 = "";
                        for (int i = 6; i < splitSymbolArray4.Length; i++)
                        {
                            if (strikeString4 != "")
                            {
                                strikeString4 = strikeString4 + ".";
                            }
                            strikeString4 = strikeString4 + splitSymbolArray4[i];
                        }
                        decimal strikeDecimal4 = this.dict_strikeString_to_strikeDecimal[strikeString4 + setPrice6];
                        int strikeSortNumber4 = this.list_strike.IndexOf(strikeDecimal4);
                        int monthSortNumber4 = this.list_month.IndexOf(monthKey4);
                        int quoteTableDatasIndex4 = 0;
                        if (dict_quoteTableDatas.ContainsKey(dvannaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray4[5].Equals("C")) { quoteTableDatasIndex4 = monthSortNumber4 * 6 + 1; }
                            else if (splitSymbolArray4[5].Equals("P")) { quoteTableDatasIndex4 = monthSortNumber4 * 6 + 4; }
                            if (dict_quoteTableDatas[dvannaTypeKey].Count > quoteTableDatasIndex4)
                            {
                                dict_quoteTableDatas[dvannaTypeKey][quoteTableDatasIndex4].SetData(strikeSortNumber4, dict_DVanna[symbol]);
                                dict_quoteTableDatas[dvannaTypeKey][quoteTableDatasIndex4].SetColor(strikeSortNumber4, quoteTableDataColor4);
                            }
                        }

                        // Dollar Vomma is built the same way from the vomma value and formatted
                        // under DVommaTypeIndex.
                        decimal calcDVomma = vommaValueDecimal * pointValue * trading_price;
                        string calcDVommaStr = Math.Round(calcDVomma, UserControl2.dollar_greeks_digit).ToString();
                        switch (viewModel.DVommaTypeIndex)
                        {
                            case 0: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = calcDVommaStr; } else { dict_DVomma[symbol] = "-"; } break;
                            case 1: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = Math.Round(calcDVomma * tick_size_value * 1).ToString(); } else { dict_DVomma[symbol] = "-"; } break;
                            case 2: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = Math.Round(calcDVomma * tick_size_value * 10).ToString(); } else { dict_DVomma[symbol] = "-"; } break;
                            case 3: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = Math.Round(calcDVomma * tick_size_value * 100).ToString(); } else { dict_DVomma[symbol] = "-"; } break;
                            case 4: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = Math.Round(calcDVomma * trading_price * 0.001M).ToString(); } else { dict_DVomma[symbol] = "-"; } break;
                            case 5: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = Math.Round(calcDVomma * trading_price * 0.01M).ToString(); } else { dict_DVomma[symbol] = "-"; } break;
                            default: if (vommaValueLong != long.MinValue) { dict_DVomma[symbol] = calcDVommaStr; } else { dict_DVomma[symbol] = "-"; } break;
                        }
                        var dvommaTypeKey = "$Vomma";
                        int quoteTableDataColor5 = 0;
                        string[] splitSymbolArray5 = symbol.Split('.');
                        string monthKey5 = this.dict_symbol_month[symbol];
                        string setPrice7 = GetSetPRIADJ(symbol);
                        string strikeString5 = "";
                        for (int i = 6; i < splitSymbolArray5.Length; i++)
                        {
                            if (strikeString5 != "")
                            {
                                strikeString5 = strikeString5 + ".";
                            }
                            strikeString5 = strikeString5 + splitSymbolArray5[i];
                        }
                        decimal strikeDecimal5 = this.dict_strikeString_to_strikeDecimal[strikeString5 + setPrice7];
                        int strikeSortNumber5 = this.list_strike.IndexOf(strikeDecimal5);
                        int monthSortNumber5 = this.list_month.IndexOf(monthKey5);
                        int quoteTableDatasIndex5 = 0;
                        if (dict_quoteTableDatas.ContainsKey(dvommaTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray5[5].Equals("C")) { quoteTableDatasIndex5 = monthSortNumber5 * 6 + 1; }
                            else if (splitSymbolArray5[5].Equals("P")) { quoteTableDatasIndex5 = monthSortNumber5 * 6 + 4; }
                            if (dict_quoteTableDatas[dvommaTypeKey].Count > quoteTableDatasIndex5)
                            {
                                dict_quoteTableDatas[dvommaTypeKey][quoteTableDatasIndex5].SetData(strikeSortNumber5, dict_DVomma[symbol]);
                                dict_quoteTableDatas[dvommaTypeKey][quoteTableDatasIndex5].SetColor(strikeSortNumber5, quoteTableDataColor5);
                            }
                        }

                        // Speed appears only in dollar form. Its missing-value check uses
                        // speedValueLong, read from dict_speed_long.
                        decimal calcDSpeed = speedValueDecimal * pointValue * trading_price;
                        string calcDSpeedStr = Math.Round(calcDSpeed, UserControl2.dollar_greeks_digit).ToString();
                        switch (viewModel.DSpeedTypeIndex)
                        {
                            case 0: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = calcDSpeedStr; } else { dict_DSpeed[symbol] = "-"; } break;
                            case 1: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = Math.Round(calcDSpeed * tick_size_value * 1).ToString(); } else { dict_DSpeed[symbol] = "-"; } break;
                            case 2: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = Math.Round(calcDSpeed * tick_size_value * 10).ToString(); } else { dict_DSpeed[symbol] = "-"; } break;
                            case 3: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = Math.Round(calcDSpeed * tick_size_value * 100).ToString(); } else { dict_DSpeed[symbol] = "-"; } break;
                            case 4: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = Math.Round(calcDSpeed * trading_price * 0.001M).ToString(); } else { dict_DSpeed[symbol] = "-"; } break;
                            case 5: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = Math.Round(calcDSpeed * trading_price * 0.01M).ToString(); } else { dict_DSpeed[symbol] = "-"; } break;
                            default: if (speedValueLong != long.MinValue) { dict_DSpeed[symbol] = calcDSpeedStr; } else { dict_DSpeed[symbol] = "-"; } break;
                        }
                        // "$Speed" is the last section written for a symbol before the loop moves
                        // on to the next one.
                        var dspeedTypeKey = "$Speed";
                        int quoteTableDataColor6 = 0;
                        string[] splitSymbolArray6 = symbol.Split('.');
                        string monthKey6 = this.dict_symbol_month[symbol];
                        string setPrice8 = GetSetPRIADJ(symbol);
                        string strikeString6 = "";
                        for (int i = 6; i < splitSymbolArray6.Length; i++)
                        {
                            if (strikeString6 != "")
                            {
                                strikeString6 = strikeString6 + ".";
                            }
                            strikeString6 = strikeString6 + splitSymbolArray6[i];
                        }
                        decimal strikeDecimal6 = this.dict_strikeString_to_strikeDecimal[strikeString6 + setPrice8];
                        int strikeSortNumber6 = this.list_strike.IndexOf(strikeDecimal6);
                        int monthSortNumber6 = this.list_month.IndexOf(monthKey6);
                        int quoteTableDatasIndex6 = 0;
                        if (dict_quoteTableDatas.ContainsKey(dspeedTypeKey))
                        {
                            // 找出代码对应的行列
                            if (splitSymbolArray6[5].Equals("C")) { quoteTableDatasIndex6 = monthSortNumber6 * 6 + 1; }
                            else if (splitSymbolArray6[5].Equals("P")) { quoteTableDatasIndex6 = monthSortNumber6 * 6 + 4; }
                            if (dict_quoteTableDatas[dspeedTypeKey].Count > quoteTableDatasIndex6)
                            {
                                dict_quoteTableDatas[dspeedTypeKey][quoteTableDatasIndex6].SetData(strikeSortNumber6, dict_DSpeed[symbol]);
                                dict_quoteTableDatas[dspeedTypeKey][quoteTableDatasIndex6].SetColor(strikeSortNumber6, quoteTableDataColor6);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Whatever caches and cells were written before the failure keep their new
                    // values. Symbols later in calc_symbol_list keep their previous values.
                    logger.Error(this, ex);
                }
            }
        }
        /// <summary>
        /// Handles one quote tick for an underlying. It stores the price for the Greek formulas,
        /// works out which trailing part of the price text changed, and places the price among the
        /// strikes to drive the at-the-money records. Ticks for symbols outside list_underlying are
        /// dropped at once.
        /// </summary>
        private void StockQuoteDataHandler(QuoteData quoteData)
        {
            // 不是订阅的标的行情，则不走下面的逻辑
            if (!list_underlying.Contains(quoteData.Symbol))
            {
                return;
            }
            string tradingPriceStr = string.Empty;
            // A non-positive price, including long.MinValue, falls back to the reference price
            // text for both the change text and the strike search.
            if (quoteData.TradingPrice <= 0)
            {
                tradingPriceStr = quoteData.ReferencePriceString;
            }
            else
            {
                tradingPriceStr = quoteData.TradingPriceString;
            }

            string barPriceString = "";
            // Change detection runs only for positive prices, and only once
            // dict_symbol_tradingPrice already holds a price for this symbol. The first tick only
            // records the price.
            long old_last = 0;
            long now_last = quoteData.TradingPrice;
            if (now_last > 0)
            {
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out old_last))
                {
                    long change_last = now_last - old_last;
                    if (change_last != 0)
                    {
                        // The previous price is formatted through TCoreAPI.Util.ConvertToDisplay2
                        // so it can be compared character by character with the new display text.
                        // A stored long.MinValue becomes an empty string, which differs in length
                        // and so marks the whole text as changed.
                        string old_last_string = (old_last == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(quoteData.Symbol, old_last, true);
                        int tradeValueStringSize = tradingPriceStr.Length;
                        int tradeBestPriceStringSize = old_last_string.Length;
                        // This stays -1 when both texts match exactly, that is when the raw price
                        // changed but displays the same. In that case barPriceString remains
                        // empty.
                        int index = -1;
                        // With equal lengths, the first differing character is the cut point; with
                        // different lengths, the whole text counts as changed. Example: old
                        // "3.198" and new "3.215" first differ at position 2, giving "215".
                        if (tradeValueStringSize == tradeBestPriceStringSize)
                        {
                            char[] tradeValueCharArray = tradingPriceStr.ToArray();
                            char[] tradeBestPriceCharArray = old_last_string.ToArray();
                            for (int i = 0; i < tradeValueStringSize; i++)
                            {
                                if (tradeValueCharArray[i] != tradeBestPriceCharArray[i])
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            index = 0;
                        }

                        /// 比较 Tick 前后的价格两个字符串
                        /// 计算出从那个位置的指针开始，后面位数全部不同
                        /// 然后截取字符串进行变动显示
                        if (index >= 0)
                        {
                            barPriceString = tradingPriceStr.Substring(index);
                        }
                    }
                }
                // The price is recorded for every positive tick, so the next tick compares against
                // this one.
                dict_symbol_tradingPrice[quoteData.Symbol] = now_last;
            }

            // 标的物价格变动文本的判断
            if (barPriceString != "" && !tradingPriceStr.EndsWith(barPriceString))
            {
                // A change text that is not the tail of the current price text is cleared.
                barPriceString = "";
            }

            #region             /// 更新ATM Title 上的数字
            // 查找本次行情，有没有影响到ATM计算，如果有，判断是否为空，如果是空
            // 加载列表执行价，
            // 比较，当前行情，再数组中的位置，因为列表都是有序的，可以直接找出当前价格
            // 哪个列表中，距离更近
            // 平的情况，判断，选择虚值还是实值靠得更近

            if (list_underlying.Contains(quoteData.Symbol))
            {
                // The price is stored in ten-decimal fixed point and read by CalcUserGreeks as the
                // underlying price. long.MinValue is stored as 0 rather than skipped. Each tick
                // also adds one marker to calc_greeks_queue.
                dict_tradingPrice_long[quoteData.Symbol] = quoteData.TradingPrice == long.MinValue ? 0 : quoteData.TradingPrice;
                calc_greeks_queue.Enqueue(1);
                StartQueueTimer();
            }

            decimal tradingPriceDecimal;
            bool setAtmFlag = false;
            // The search relies on list_strike being ascending. It stops at the first strike equal
            // to the price, or at the first pair of neighbours that bracket it. A price below the
            // lowest strike, above the highest, or not parseable as a decimal changes no ATM
            // record.
            if (decimal.TryParse(tradingPriceStr, out tradingPriceDecimal))
            {
                for (int i = 0; i < this.list_strike.Count; i++)
                {
                    if (this.list_strike[i] == tradingPriceDecimal)
                    {
                        // 更新保留月记录
                        if (!this.dict_month_atm_index.ContainsKey(quoteData.Symbol) || this.dict_month_atm_index[quoteData.Symbol] != i)
                        {
                            this.dict_month_atm_index[quoteData.Symbol] = i;
                            this.dict_month_atm_index1[quoteData.Symbol] = -1;
                            this.dict_month_atm_price[quoteData.Symbol] = this.list_strike[i];
                            setAtmFlag = true;
                        }
                        // 更新两个迢月的记录
                        this.UpdateMonthATM(this.list_strike[i], i + 1 >= this.list_strike.Count ? this.list_strike[i] : this.list_strike[i + 1], tradingPriceDecimal);
                        // This branch leaves needJumpToATM set, so later exact matches jump again.
                        // The bracket branch below clears the flag after one jump.
                        if (this.needJumpToATM)
                        {
                            this.JumpToATM(i);
                        }
                        break;
                    }
                    else if (i < this.list_strike.Count - 1 && this.list_strike[i] < tradingPriceDecimal && tradingPriceDecimal < this.list_strike[i + 1])
                    {
                        // Example of a bracketed price: strikes 2.9, 3.0 and 3.1 with price 3.05
                        // give i = 1, dict_month_atm_index1 = 1 and the pair 3.0 and 3.1.
                        // dict_month_atm_index becomes -1.
                        if (!this.dict_month_atm_index1.ContainsKey(quoteData.Symbol) || this.dict_month_atm_index1[quoteData.Symbol] != i)
                        {
                            this.dict_month_atm_index[quoteData.Symbol] = -1;
                            this.dict_month_atm_index1[quoteData.Symbol] = i;
                            this.dict_month_atm_price1[quoteData.Symbol] = this.list_strike[i];
                            this.dict_month_atm_price2[quoteData.Symbol] = this.list_strike[i + 1];
                            setAtmFlag = true;
                        }
                        // 更新两个迢月的记录
                        this.UpdateMonthATM(this.list_strike[i], i + 1 >= this.list_strike.Count ? this.list_strike[i] : this.list_strike[i + 1], tradingPriceDecimal);
                        if (this.needJumpToATM)
                        {
                            this.needJumpToATM = false;
                            this.JumpToATM(i);
                        }
                        break;
                    }
                }
            }
            // The symbol is handed on only when an ATM position changed, not on every tick.
            if (setAtmFlag)
            {
                this.StartSetATM(quoteData.Symbol);
            }
            #endregion
        }
        /// <summary>
        /// Queues a symbol for the background Worker_ATM. Contains scans the queue, so a symbol
        /// already waiting is not added twice. The worker is created and started on the first call
        /// and resumed on each later call, even when the symbol was already queued.
        /// </summary>
        public void StartSetATM(string symbol)
        {
            if (!this.queue_atm_symbol.Contains(symbol))
            {
                this.queue_atm_symbol.Enqueue(symbol);
            }

            if (worker_atm == null)
            {
                worker_atm = new Worker_ATM(this);
                worker_atm.Start();
            }
            else
            {
                worker_atm.Resume();
            }
        }
    }
}
