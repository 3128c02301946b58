/*
 * Keeps per-account position and working-order quantities for option symbols and draws them onto
 * the quote sheet's position tables and the greeks panel. Each position event overwrites one
 * symbol's quantities in five parallel account-keyed maps and then redraws just that symbol.
 * Removing an account deletes its maps and triggers a full clear and redraw through the null path
 * of UpdatePositionData. Every redraw sums the accounts allowed by list_filter_account, where an
 * empty list allows all. It finds the cell by splitting the dot-separated symbol into exchange,
 * class, call/put flag and strike, then maps the month and strike to a column and a row.
 * Working-order updates are stored per account, symbol and side and feed CalcReportGreeks, which
 * sums the scaled delta and vega of working orders for the selected class.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using UserControl = Puzzle.Predefine.Domains.SimpleSymbolWidget;

namespace OptionSheets.Views
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Redraws the position figures on the quote sheet. A non-null position refreshes only that
        /// symbol's cells. A null position clears every position cell and redraws all symbols from
        /// the stored per-account totals.
        /// </summary>
        public void UpdatePositionData(Position position)
        {
            // Any exception is logged by the catch at the end of the method, for example an index
            // past the end of a symbol with too few dot segments. One bad symbol therefore aborts
            // only this redraw, and cells already written in this call keep their new values.
            try
            {
                if (position != null)
                {
                    // These five totals start at zero and grow only from accounts that pass the
                    // filter. A symbol that no filtered account holds keeps all five at zero, and
                    // the writes below turn zeros into blank cells.
                    int buy = 0;
                    int sell = 0;
                    int today_buy = 0;
                    int today_sell = 0;
                    int today_net = 0;

                    // All later parsing indexes the dot-separated segments of this string, and
                    // index 5 is read for the call/put flag, so the symbol needs at least six
                    // segments. A shorter symbol that passes the month lookup throws and is
                    // logged.
                    string symbol = position.Symbol;

                    string month = "";
                    // Symbols with no known expiry month have no column on the sheet, so they are
                    // ignored.
                    if (dict_symbol_month.TryGetValue(position.Symbol, out month) == false)
                    {
                        // Returning here skips the cell writes as well, so a symbol that loses its
                        // month mapping keeps on the sheet whatever it last drew.
                        return;
                    }

                    // Segment 2 of the dot-separated symbol is compared with the exchange code and
                    // segment 3 with the class code. The symbol must have at least four segments.
                    string symbol_exchange = symbol.Split('.')[2];
                    // The class test below uses Contains rather than equality, so a class segment
                    // longer than the selected code that still contains it also passes.
                    string symbol_class = symbol.Split('.')[3];

                    if (m_classTypeInfo != null)
                    {
                        // A symbol is dropped when its exchange differs or its class segment does
                        // not contain the selected class code. With no class selected, every
                        // symbol passes.
                        if (symbol_exchange != m_classTypeInfo.ExchangeInfo.Code ||
                            symbol_class.Contains(m_classTypeInfo.Code) == false)
                        {
                            // A symbol filtered out here is left as it is on the sheet. Only the
                            // null-position path clears cells.
                            return;
                        }
                    }

                    // Keys are copied with ToList so the loop enumerates a snapshot rather than
                    // the live key collection. An empty account filter means all accounts are
                    // summed.
                    foreach (string account in dict_acc_position_buy.Keys.ToList())
                    {
                        // An account counts when no filter is set or when its key, in the same
                        // "BrokerID-AccountID" form built in OrderAPI_OnPosition, is in the filter
                        // list.
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            // The ContainsKey guard is needed because an account's inner map holds
                            // only the symbols that account has reported, and indexing a missing
                            // symbol would throw.
                            if (dict_acc_position_buy[account].ContainsKey(symbol))
                            {
                                // For example, two filtered accounts long 3 and 2 of this symbol
                                // give buy = 5. A third account outside the filter adds nothing.
                                buy += dict_acc_position_buy[account][symbol];
                            }
                        }
                    }
                    // The short total is summed the same way. Each map is walked with its own key
                    // list, so the loops do not rely on the maps sharing the same accounts.
                    foreach (string account in dict_acc_position_sell.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position_sell[account].ContainsKey(symbol))
                            {
                                sell += dict_acc_position_sell[account][symbol];
                            }
                        }
                    }
                    // Today's long quantity is totalled separately from the overall long quantity,
                    // because the two feed different tables.
                    foreach (string account in dict_acc_position_today_buy.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position_today_buy[account].ContainsKey(symbol))
                            {
                                today_buy += dict_acc_position_today_buy[account][symbol];
                            }
                        }

                    }
                    // Today's short quantity is totalled for the sell-side cell of the
                    // "TodayPosition" table.
                    foreach (string account in dict_acc_position_today_sell.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position_today_sell[account].ContainsKey(symbol))
                            {
                                today_sell += dict_acc_position_today_sell[account][symbol];
                            }
                        }

                    }

                    // Today's net is summed as stored, so it can be negative, unlike the long and
                    // short totals.
                    foreach (var account in dict_acc_position_today_net.Keys.ToList())
                    {
                        // Accounts with today nets of +4 and −6 give today_net = −2. That value is
                        // later drawn as "-2" with colour value 9.
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position_today_net[account].ContainsKey(symbol))
                            {
                                today_net += dict_acc_position_today_net[account][symbol];
                            }
                        }
                    }


                    {
                        // The strike text is every segment from index 6 on, joined again with
                        // dots. For example, segments 6 and 7 of "a.b.c.d.e.C.100.5" give "100.5",
                        // which keeps a decimal strike that the split cut apart.
                        string custPriadj = GetSetPRIADJ(symbol);
                        // The symbol is split again here. Indexes 0 to 5 hold the non-strike
                        // fields, and everything after them is treated as strike text.
                        string[] tmps = symbol.Split('.');
                        string symbol2 = "";
                        // A symbol with exactly six segments leaves symbol2 empty. The empty
                        // string does not parse, so strikeD stays 0.
                        for (var i = 6; i < tmps.Length; i++)
                        {
                            if (symbol2 != "")
                            {
                                // A dot goes only between segments and never before the first one,
                                // so a single segment "100" stays "100".
                                symbol2 += ".";
                            }
                            symbol2 += tmps[i];
                        }
                        decimal strikeD = 0;
                        // If parsing fails, strikeD stays 0 and usually matches no strike row, so
                        // the symbol is skipped.
                        decimal.TryParse(symbol2, out strikeD);
                        // A mapping keyed by strike text plus the price-adjustment suffix
                        // overrides the parsed value. This lets an adjusted series land on its
                        // listed strike row.
                        if (dict_strikeString_to_strikeDecimal.ContainsKey(symbol2 + custPriadj))
                        {
                            strikeD = dict_strikeString_to_strikeDecimal[symbol2 + custPriadj];
                        }
                        // The strike's index in list_strike is the row passed to SetData and
                        // SetColor. A strike not on the sheet leaves nothing to draw.
                        int col_strike = list_strike.IndexOf(strikeD);
                        // IndexOf on decimals compares values, not scale, so a parsed 100.50 still
                        // finds a strike row stored as 100.5.
                        if (col_strike < 0)
                        {
                            return;
                        }

                        // The month string from dict_symbol_month must equal an entry of
                        // list_month exactly. Its index selects the six-column block for that
                        // month.
                        int col_month = list_month.IndexOf(month);
                        if (col_month < 0)
                        {
                            return;
                        }

                        //計算並更新到報價表格
                        int col = 0;
                        // Segment 5 holds the call/put flag, and only "C" and "P" choose a column.
                        string symbol_CP = symbol.Split('.')[5];
                        var underlyingG=Common.GetUnderlyingG(symbol,false);
                        // Both indexes are already non-negative at this point because of the
                        // returns above, so this block always runs on this path.
                        if (col_strike >= 0 && col_month >= 0)
                        {
                            //在買價欄顯示的數量
                            string key = "Position";
                            // Each table key is optional. If the sheet built no "Position" table,
                            // the code goes straight to the next key.
                            if (dict_quoteTableDatas.ContainsKey(key))
                            {
                                // Each month owns six columns. Offset 0 is kept for strategy
                                // display, offsets 1 and 2 are call buy and sell, and offsets 4
                                // and 5 are put buy and sell. For month index 2, a call buy lands
                                // in column 13 and a put sell in column 17.
                                int ROW_BBID = 8;
                                if (symbol_CP == "C") //call
                                    col = col_month * 6 + 1;
                                else if (symbol_CP == "P")   //put
                                    col = col_month * 6 + 4;
                                // The Count check keeps a month beyond the built columns from
                                // indexing past the end of the list.
                                if (dict_quoteTableDatas[key].Count > col)
                                {
                                    if (dict_quoteTableDatas[key].Count > col)
                                    {
                                        // Long quantities are shown with a leading "+". A zero
                                        // clears the cell so stale figures disappear.
                                        dict_quoteTableDatas[key][col].SetData(col_strike, ((buy > 0) ? "+" + buy.ToString() : string.Empty));
                                        // The second SetColor argument is a colour value. Long
                                        // cells use 8, short cells 9, and cleared cells 1.
                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                    }
                                }
                            }
                            // col is computed again for each table key with the same formula, so
                            // each block does not depend on the one before it.
                            key = "TodayPosition";
                            if (dict_quoteTableDatas.ContainsKey(key))
                            {
                                // The "TodayPosition" table writes today's long quantity into the
                                // same buy-side cell as the "Position" table does for the total.
                                int ROW_BBID = 8;
                                if (symbol_CP == "C") //call
                                    col = col_month * 6 + 1;
                                else if (symbol_CP == "P")   //put
                                    col = col_month * 6 + 4;
                                if (dict_quoteTableDatas[key].Count > col)
                                {
                                    if (dict_quoteTableDatas[key].Count > col)
                                    {
                                        // This cell shows TodayLongQty, while the "Position" table
                                        // shows SumLongQty at the same place. Today 3 against a
                                        // total of 10 shows "+3" here and "+10" there.
                                        dict_quoteTableDatas[key][col].SetData(col_strike, ((today_buy > 0) ? "+" + today_buy.ToString() : string.Empty));
                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                    }
                                }
                            }
                            key = "TodayNetPosition";
                            if (dict_quoteTableDatas.ContainsKey(key))
                            {
                                // Net today sits in the buy-side column for both signs. The colour
                                // row switches to 9, the sell-side colour, when the net is short.
                                int ROW_BBID = 8;
                                if (today_net < 0)
                                    ROW_BBID = 9;
                                if (symbol_CP == "C") //call
                                    col = col_month * 6 + 1;
                                else if (symbol_CP == "P")   //put
                                    col = col_month * 6 + 4;
                                if (dict_quoteTableDatas[key].Count > col)
                                {
                                    if (dict_quoteTableDatas[key].Count > col)
                                    {
                                        // A zero net clears the cell. A positive net gets an
                                        // explicit "+", and a negative net keeps the minus sign
                                        // from ToString.
                                        if (today_net == 0)
                                        {
                                            dict_quoteTableDatas[key][col].SetData(col_strike, "");
                                        }
                                        else if (today_net > 0)
                                        {
                                            dict_quoteTableDatas[key][col].SetData(col_strike, "+" + today_net.ToString());
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[key][col].SetData(col_strike, today_net.ToString());

                                        }
                                        // The colour is set after the text: 8 for a zero or
                                        // positive net and 9 for a negative one, so a cleared zero
                                        // still gets colour 8.
                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                    }
                                }
                            }





                        }
                        {
                            //在賣價欄顯示的數量
                            if (col_strike >= 0 && col_month >= 0)
                            {
                                // The sell-side pass reuses col_strike, col_month and symbol_CP
                                // from above. Only the column offsets and the colour value change.
                                string key = "Position";
                                if (dict_quoteTableDatas.ContainsKey(key))
                                {
                                    // Short quantities go one column to the right of the long ones
                                    // and are shown with a leading "-".
                                    int ROW_BOAS = 9;
                                    // Call shorts land at offset 2 and put shorts at offset 5. For
                                    // month index 1 that is column 8 for a call and 11 for a put.
                                    if (symbol_CP == "C") //call
                                        col = col_month * 6 + 2;
                                    else if (symbol_CP == "P")   //put
                                        col = col_month * 6 + 5;
                                    if (dict_quoteTableDatas[key].Count > col)
                                    {
                                        if (dict_quoteTableDatas[key].Count > col)
                                        {
                                            // Short quantities come from SumShortQty as positive
                                            // numbers, so the "-" is added only for display. A
                                            // short of 4 shows "-4".
                                            dict_quoteTableDatas[key][col].SetData(col_strike, (sell > 0) ? "-" + sell.ToString() : string.Empty);
                                            dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BOAS);
                                        }
                                    }
                                }

                                // Today's short quantity fills the sell-side cell of the
                                // "TodayPosition" table. The "TodayNetPosition" table gets no
                                // sell-side write, because its one buy-side cell already carries
                                // the sign.
                                key = "TodayPosition";
                                if (dict_quoteTableDatas.ContainsKey(key))
                                {
                                    int ROW_BOAS = 9;
                                    if (symbol_CP == "C") //call
                                        col = col_month * 6 + 2;
                                    else if (symbol_CP == "P")   //put
                                        col = col_month * 6 + 5;
                                    if (dict_quoteTableDatas[key].Count > col)
                                    {
                                        if (dict_quoteTableDatas[key].Count > col)
                                        {
                                            dict_quoteTableDatas[key][col].SetData(col_strike, (today_sell > 0) ? "-" + today_sell.ToString() : string.Empty);
                                            dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BOAS);
                                        }
                                    }
                                }

                            }
                        }


                    }


                }
                else
                {
                    // The reset path first blanks every position cell so symbols that vanished,
                    // for example after an account removal, leave no residue.
                    string key = "Position";
                    if (dict_quoteTableDatas.ContainsKey(key))
                    {
                        // Every column list of the table is visited. The column's position is
                        // looked up again with IndexOf to tell strategy columns from position
                        // columns.
                        foreach (var qu in dict_quoteTableDatas[key])
                        {
                            // IndexOf(qu) % 6 == 0 is each month's strategy column, which is left
                            // untouched.
                            if (dict_quoteTableDatas[key].IndexOf(qu) % 6 != 0)//用作策略顯示的行，無需清除
                            {
                                // Rows 0 to list_strike.Count − 1 are cleared, one for each strike
                                // on the sheet. With 20 strikes and 3 months, each of the 15
                                // non-strategy columns out of 18 gets 20 blank cells.
                                for (int i = 0; i < list_strike.Count; i++)
                                {
                                    qu.SetData(i, "");
                                    // Colour row 1 is the value restored to cleared cells.
                                    qu.SetColor(i, 1);
                                }
                            }
                        }

                    }
                    // The "TodayPosition" table is cleared with the same rule, keeping each
                    // month's strategy column.
                    key = "TodayPosition";
                    if (dict_quoteTableDatas.ContainsKey(key))
                    {
                        foreach (var qu in dict_quoteTableDatas[key])
                        {
                            if (dict_quoteTableDatas[key].IndexOf(qu) % 6 != 0)//用作策略顯示的行，無需清除
                            {
                                for (int i = 0; i < list_strike.Count; i++)
                                {
                                    qu.SetData(i, "");
                                    qu.SetColor(i, 1);
                                }
                            }
                        }
                    }
                    // The "TodayNetPosition" table is cleared too, so a net that has gone back to
                    // flat or whose account was removed leaves no old sign behind.
                    key = "TodayNetPosition";
                    if (dict_quoteTableDatas.ContainsKey(key))
                    {
                        foreach (var qu in dict_quoteTableDatas[key])
                        {
                            if (dict_quoteTableDatas[key].IndexOf(qu) % 6 != 0)//用作策略顯示的行，無需清除
                            {
                                for (int i = 0; i < list_strike.Count; i++)
                                {
                                    qu.SetData(i, "");
                                    qu.SetColor(i, 1);
                                }
                            }
                        }
                    }





                    // The filtered accounts are totalled per symbol here, so each symbol is drawn
                    // once with the combined quantity.
                    Dictionary<string, int> dict_buy = new Dictionary<string, int>();
                    Dictionary<string, int> dict_sell = new Dictionary<string, int>();
                    Dictionary<string, int> dict_today_buy = new Dictionary<string, int>();
                    Dictionary<string, int> dict_today_sell = new Dictionary<string, int>();
                    Dictionary<string, int> dict_today_net = new Dictionary<string, int>();
                    // For example, account A long 2 and account B long 5 in the same symbol give
                    // dict_buy[symbol] = 7 when both pass the filter.
                    foreach (var account in dict_acc_position_buy.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position_buy[account].Keys.ToList())
                            {
                                // A symbol gets its zero entry the first time any filtered account
                                // reports it, so the += below always has a value to add to.
                                if (!dict_buy.ContainsKey(symbol))
                                {
                                    dict_buy[symbol] = 0;
                                }
                                dict_buy[symbol] += dict_acc_position_buy[account][symbol];
                            }
                        }
                    }
                    // The short totals are built the same way, and they drive the second drawing
                    // pass further down.
                    foreach (var account in dict_acc_position_sell.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position_sell[account].Keys.ToList())
                            {
                                if (!dict_sell.ContainsKey(symbol))
                                {
                                    dict_sell[symbol] = 0;
                                }
                                dict_sell[symbol] += dict_acc_position_sell[account][symbol];
                            }
                        }
                    }
                    // Today's long totals are read by the buy pass through the same symbol key,
                    // not walked on their own.
                    foreach (var account in dict_acc_position_today_buy.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position_today_buy[account].Keys.ToList())
                            {
                                if (!dict_today_buy.ContainsKey(symbol))
                                {
                                    dict_today_buy[symbol] = 0;
                                }
                                dict_today_buy[symbol] += dict_acc_position_today_buy[account][symbol];
                            }
                        }
                    }
                    // Today's short totals are read by the sell pass through the same symbol key.
                    foreach (var account in dict_acc_position_today_sell.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position_today_sell[account].Keys.ToList())
                            {
                                if (!dict_today_sell.ContainsKey(symbol))
                                {
                                    dict_today_sell[symbol] = 0;
                                }
                                dict_today_sell[symbol] += dict_acc_position_today_sell[account][symbol];
                            }
                        }
                    }

                    // The net totals can end negative, for example +1 and −3 give −2. The third
                    // pass reads them to choose sign and colour.
                    foreach (var account in dict_acc_position_today_net.Keys.ToList())
                    {
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (var symbol in dict_acc_position_today_net[account].Keys.ToList())
                            {
                                if (!dict_today_net.ContainsKey(symbol))
                                {
                                    dict_today_net[symbol] = 0;
                                }
                                dict_today_net[symbol] += dict_acc_position_today_net[account][symbol];
                            }
                        }
                    }

                    // The buy totals drive the redraw of both total and today long cells. The
                    // lookups into the today dictionaries below assume the same symbols were
                    // stored in both, as OrderAPI_OnPosition does.
                    foreach (var symbol in dict_buy.Keys)
                    {
                        // A symbol with no month mapping is skipped. Its cells stay blank from the
                        // clear above, unlike the single-symbol path, which returns.
                        string month = "";
                        if (dict_symbol_month.TryGetValue(symbol, out month) == true)
                        {
                            // Exchange and class are split out again for each symbol, because each
                            // pass works on its own key set.
                            string symbol_exchange = symbol.Split('.')[2];
                            string symbol_class = symbol.Split('.')[3];
                            // This is the same exchange and class filter as the single-symbol
                            // path, written as a pass condition.
                            if (m_classTypeInfo == null || (symbol_exchange == m_classTypeInfo.ExchangeInfo.Code &&
                                symbol_class.Contains(m_classTypeInfo.Code) == true))
                            {
                                int buy = dict_buy[symbol];
                                // This indexer needs the symbol to be present in dict_today_buy. A
                                // missing key throws, and the catch ends the rest of the redraw.
                                int today_buy = dict_today_buy[symbol];
                                // Building the strike text, looking up the adjustment and
                                // searching the strike rows all repeat the single-symbol path, so
                                // both paths place a symbol in the same cell.
                                string custPriadj = GetSetPRIADJ(symbol);
                                string[] tmps = symbol.Split('.');
                                string symbol2 = "";
                                for (var i = 6; i < tmps.Length; i++)
                                {
                                    if (symbol2 != "")
                                    {
                                        symbol2 += ".";
                                    }
                                    symbol2 += tmps[i];
                                }
                                decimal strikeD = 0;
                                decimal.TryParse(symbol2, out strikeD);
                                if (dict_strikeString_to_strikeDecimal.ContainsKey(symbol2 + custPriadj))
                                {
                                    strikeD = dict_strikeString_to_strikeDecimal[symbol2 + custPriadj];
                                }
                                int col_strike = list_strike.IndexOf(strikeD);
                                // Here an unmatched strike or month skips just this symbol instead
                                // of returning, so the remaining symbols are still drawn.
                                if (col_strike >= 0)
                                {
                                    int col_month = list_month.IndexOf(month);
                                    if (col_month >= 0)
                                    {
                                        //計算並更新到報價表格
                                        int col = 0;
                                        var underlyingG = Common.GetUnderlyingG(symbol, false);
                                        // The call/put flag decides between offsets 1 and 4 below,
                                        // just as in the single-symbol path.
                                        string symbol_CP = symbol.Split('.')[5];

                                        if (col_strike >= 0 && col_month >= 0)
                                        {
                                            //在買價欄顯示的數量
                                            key = "Position";
                                            if (dict_quoteTableDatas.ContainsKey(key))
                                            {
                                                int ROW_BBID = 8;
                                                if (symbol_CP == "C") //call
                                                    col = col_month * 6 + 1;
                                                else if (symbol_CP == "P")   //put
                                                    col = col_month * 6 + 4;
                                                if (dict_quoteTableDatas[key].Count > col)
                                                {
                                                    if (dict_quoteTableDatas[key].Count > col)
                                                    {
                                                        // A combined long of 7 across filtered accounts is
                                                        // written as "+7" into the call or put buy column of
                                                        // this month.
                                                        dict_quoteTableDatas[key][col].SetData(col_strike, ((buy > 0) ? "+" + buy.ToString() : string.Empty));
                                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                                    }
                                                }
                                            }
                                            key = "TodayPosition";
                                            if (dict_quoteTableDatas.ContainsKey(key))
                                            {
                                                int ROW_BBID = 8;
                                                if (symbol_CP == "C") //call
                                                    col = col_month * 6 + 1;
                                                else if (symbol_CP == "P")   //put
                                                    col = col_month * 6 + 4;
                                                if (dict_quoteTableDatas[key].Count > col)
                                                {
                                                    if (dict_quoteTableDatas[key].Count > col)
                                                    {
                                                        // Today's long figure for the same symbol goes into
                                                        // the matching cell of the "TodayPosition" table.
                                                        dict_quoteTableDatas[key][col].SetData(col_strike, ((today_buy > 0) ? "+" + today_buy.ToString() : string.Empty));
                                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The sell side is redrawn in a separate pass, into the +2 and +5 columns.
                    foreach (var symbol in dict_sell.Keys)
                    {
                        // Symbols held only short are reached through this loop, because the buy
                        // pass walks only dict_buy's keys.
                        string month = "";
                        if (dict_symbol_month.TryGetValue(symbol, out month) == true)
                        {
                            string symbol_exchange = symbol.Split('.')[2];
                            string symbol_class = symbol.Split('.')[3];
                            if (m_classTypeInfo == null || (symbol_exchange == m_classTypeInfo.ExchangeInfo.Code &&
                                symbol_class.Contains(m_classTypeInfo.Code) == true))
                            {
                                int sell = dict_sell[symbol];
                                // This indexer needs the symbol to be present in dict_today_sell,
                                // for the same reason as the buy pass.
                                int today_sell = dict_today_sell[symbol];
                                string custPriadj = GetSetPRIADJ(symbol);
                                string[] tmps = symbol.Split('.');
                                string symbol2 = "";
                                for (var i = 6; i < tmps.Length; i++)
                                {
                                    if (symbol2 != "")
                                    {
                                        symbol2 += ".";
                                    }
                                    symbol2 += tmps[i];
                                }
                                decimal strikeD = 0;
                                decimal.TryParse(symbol2, out strikeD);
                                if (dict_strikeString_to_strikeDecimal.ContainsKey(symbol2 + custPriadj))
                                {
                                    strikeD = dict_strikeString_to_strikeDecimal[symbol2 + custPriadj];
                                }
                                int col_strike = list_strike.IndexOf(strikeD);
                                // An unmatched strike skips only this symbol, keeping the other
                                // short positions on the sheet.
                                if (col_strike >= 0)
                                {
                                    int col_month = list_month.IndexOf(month);
                                    if (col_month >= 0)
                                    {
                                        //計算並更新到報價表格
                                        int col = 0;
                                        var underlyingG = Common.GetUnderlyingG(symbol, false);
                                        string symbol_CP = symbol.Split('.')[5];

                                        if (col_strike >= 0 && col_month >= 0)
                                        {
                                            //在賣價欄顯示的數量
                                            key = "Position";
                                            if (dict_quoteTableDatas.ContainsKey(key))
                                            {
                                                int ROW_BOAS = 9;
                                                if (symbol_CP == "C") //call
                                                    col = col_month * 6 + 2;
                                                else if (symbol_CP == "P")   //put
                                                    col = col_month * 6 + 5;
                                                if (dict_quoteTableDatas[key].Count > col)
                                                {
                                                    if (dict_quoteTableDatas[key].Count > col)
                                                    {
                                                        // A combined short of 6 shows "-6". A total of 0
                                                        // leaves the cell blank, as the clear above already
                                                        // left it.
                                                        dict_quoteTableDatas[key][col].SetData(col_strike, (sell > 0) ? "-" + sell.ToString() : string.Empty);
                                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BOAS);
                                                    }
                                                }
                                            }
                                            key = "TodayPosition";
                                            if (dict_quoteTableDatas.ContainsKey(key))
                                            {
                                                int ROW_BOAS = 9;
                                                if (symbol_CP == "C") //call
                                                    col = col_month * 6 + 2;
                                                else if (symbol_CP == "P")   //put
                                                    col = col_month * 6 + 5;
                                                if (dict_quoteTableDatas[key].Count > col)
                                                {
                                                    if (dict_quoteTableDatas[key].Count > col)
                                                    {
                                                        // Today's short quantity is drawn in the
                                                        // "TodayPosition" table at the same column offset of
                                                        // 2 or 5.
                                                        dict_quoteTableDatas[key][col].SetData(col_strike, (today_sell > 0) ? "-" + today_sell.ToString() : string.Empty);
                                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BOAS);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Today's net is redrawn in a third pass that iterates the buy keys. Every
                    // stored symbol is written to all five dictionaries together, so the key sets
                    // match.
                    foreach (var symbol in dict_buy.Keys)
                    {
                        // The net pass walks the buy keys again, so a net is drawn only for
                        // symbols present in dict_buy.
                        string month = "";
                        if (dict_symbol_month.TryGetValue(symbol, out month) == true)
                        {
                            string symbol_exchange = symbol.Split('.')[2];
                            string symbol_class = symbol.Split('.')[3];
                            if (m_classTypeInfo == null || (symbol_exchange == m_classTypeInfo.ExchangeInfo.Code &&
                                symbol_class.Contains(m_classTypeInfo.Code) == true))
                            {
                                // A symbol present in dict_buy but missing from dict_today_net
                                // would throw here and end the redraw.
                                int today_net = dict_today_net[symbol];
                                string custPriadj = GetSetPRIADJ(symbol);
                                string[] tmps = symbol.Split('.');
                                string symbol2 = "";
                                for (var i = 6; i < tmps.Length; i++)
                                {
                                    if (symbol2 != "")
                                    {
                                        symbol2 += ".";
                                    }
                                    symbol2 += tmps[i];
                                }
                                decimal strikeD = 0;
                                decimal.TryParse(symbol2, out strikeD);
                                if (dict_strikeString_to_strikeDecimal.ContainsKey(symbol2 + custPriadj))
                                {
                                    strikeD = dict_strikeString_to_strikeDecimal[symbol2 + custPriadj];
                                }
                                int col_strike = list_strike.IndexOf(strikeD);
                                if (col_strike >= 0)
                                {
                                    int col_month = list_month.IndexOf(month);
                                    if (col_month >= 0)
                                    {
                                        //計算並更新到報價表格
                                        int col = 0;
                                        var underlyingG = Common.GetUnderlyingG(symbol, false);
                                        string symbol_CP = symbol.Split('.')[5];

                                        if (col_strike >= 0 && col_month >= 0)
                                        {
                                            //在買價欄顯示的數量
                                            key = "TodayNetPosition";
                                            if (dict_quoteTableDatas.ContainsKey(key))
                                            {
                                                int ROW_BBID = 8;
                                                // The colour value follows the sign of the net, 9
                                                // when it is short, while the text stays in the
                                                // buy-side column.
                                                if (today_net < 0)
                                                    ROW_BBID = 9;
                                                if (symbol_CP == "C") //call
                                                    col = col_month * 6 + 1;
                                                else if (symbol_CP == "P")   //put
                                                    col = col_month * 6 + 4;
                                                if (dict_quoteTableDatas[key].Count > col)
                                                {
                                                    if (dict_quoteTableDatas[key].Count > col)
                                                    {
                                                        // The three-way formatting matches the single-symbol
                                                        // path: −3 shows "-3" with colour 9, +3 shows "+3"
                                                        // with colour 8, and 0 is blank with colour 8.
                                                        if (today_net == 0)
                                                        {
                                                            dict_quoteTableDatas[key][col].SetData(col_strike, "");
                                                        }
                                                        else if (today_net > 0)
                                                        {
                                                            dict_quoteTableDatas[key][col].SetData(col_strike, "+" + today_net.ToString());
                                                        }
                                                        else
                                                        {
                                                            dict_quoteTableDatas[key][col].SetData(col_strike, today_net.ToString());

                                                        }
                                                        dict_quoteTableDatas[key][col].SetColor(col_strike, ROW_BBID);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // The exception is logged against this control and not rethrown, so callers such
                // as OrderAPI_OnPosition carry on after a failed redraw.
                logger.Error(this, ex);
            }


        }
        /// <summary>
        /// Stores the latest quantities for one symbol under a "BrokerID-AccountID" key. The
        /// account filter list is matched against this same key form.
        /// </summary>
        private void OrderAPI_OnPosition(Position position, string txId, bool isLast)
        {
            // Failures while storing or redrawing are caught and logged below, so one bad position
            // message does not stop later ones.
            try
            {
                // The key joins broker and account with a hyphen. Broker "B1" and account "A9"
                // give "B1-A9", the form the filter list and OrderAPI_OnPositionRemove also use.
                string pos_key = position.BrokerID + "-" + position.AccountID;
                // Each per-account map is created on first sight, so later indexing by pos_key
                // cannot miss.
                if (dict_acc_position_buy.ContainsKey(pos_key) == false)
                {
                    // The inner map is keyed by full symbol and holds that account's quantity for
                    // each symbol.
                    dict_acc_position_buy[pos_key] = new Dictionary<string, int>();
                }
                if (dict_acc_position_sell.ContainsKey(pos_key) == false)
                {
                    dict_acc_position_sell[pos_key] = new Dictionary<string, int>();
                }
                if (dict_acc_position_today_buy.ContainsKey(pos_key) == false)
                {
                    dict_acc_position_today_buy[pos_key] = new Dictionary<string, int>();
                }
                if (dict_acc_position_today_sell.ContainsKey(pos_key) == false)
                {
                    dict_acc_position_today_sell[pos_key] = new Dictionary<string, int>();
                }
                if (dict_acc_position_today_net.ContainsKey(pos_key) == false)
                {
                    dict_acc_position_today_net[pos_key] = new Dictionary<string, int>();
                }
                // The TodayQty map is created and filled like the others, but UpdatePositionData
                // does not read it.
                if (dict_acc_position_today.ContainsKey(pos_key) == false)
                {
                    dict_acc_position_today[pos_key] = new Dictionary<string, int>();
                }
                // Values are overwritten, not added, because each update carries the account's
                // full quantity for that symbol.
                dict_acc_position_buy[pos_key][position.Symbol] = position.SumLongQty;
                dict_acc_position_sell[pos_key][position.Symbol] = position.SumShortQty;
                dict_acc_position_today_buy[pos_key][position.Symbol] = position.TodayLongQty;
                dict_acc_position_today_sell[pos_key][position.Symbol] = position.TodayShortQty;
                dict_acc_position_today_net[pos_key][position.Symbol] = position.TodayNetQty;
                dict_acc_position_today[pos_key][position.Symbol] = position.TodayQty;

                // Only the changed symbol is redrawn, but its cells show the sum across all
                // filtered accounts.
                UpdatePositionData(position);
            }
            catch (Exception ex)
            {
                // A failure is logged and the message is dropped. The stored quantities may
                // already hold the new values even if the redraw failed.
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Drops an account's stored positions and, if anything was removed, does a full clear and
        /// redraw so its quantities leave the sheet.
        /// </summary>
        private void OrderAPI_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            // The key is built the same way as in OrderAPI_OnPosition, so removal finds the maps
            // that handler created.
            string pos_key = BrokerID + "-" + AccountID;
            // The redraw runs only when something was actually removed, so repeated removals of an
            // unknown account cost nothing.
            bool updatePosition = false;
            // The total maps are removed as a pair, and so are the today maps, because the buy and
            // sell entries are always created together.
            if (dict_acc_position_buy.ContainsKey(pos_key) == true || dict_acc_position_sell.ContainsKey(pos_key) == true)
            {
                // Dictionary.Remove on a missing key returns false without throwing, so removing
                // both entries is harmless when only one exists.
                dict_acc_position_buy.Remove(pos_key);
                dict_acc_position_sell.Remove(pos_key);
                updatePosition = true;
            }
            if (dict_acc_position_today_buy.ContainsKey(pos_key) == true || dict_acc_position_today_sell.ContainsKey(pos_key) == true)
            {
                dict_acc_position_today_buy.Remove(pos_key);
                dict_acc_position_today_sell.Remove(pos_key);
                // The today net map is removed together with today's long and short maps, so the
                // reset totals lose all three at once.
                dict_acc_position_today_net.Remove(pos_key);
                updatePosition = true;
            }
            if (updatePosition == true)
            {
                // Passing null takes the full clear-and-redraw path. Without it the removed
                // account's quantities would remain in the sums already drawn.
                UpdatePositionData(null);
            }
        }
        /// <summary>
        /// Records the current working quantity for one account, symbol and side, then refreshes
        /// the order greeks.
        /// </summary>
        private void OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // Without an account there is no key to file the quantity under.
            if (String.IsNullOrEmpty(acct))
            {
                // An empty or null account returns before anything is stored or recalculated.
                return;
            }
            // An empty symbol stores nothing and also skips the greeks refresh.
            if (!String.IsNullOrEmpty(symbol))
            {
                // BSType 0 is buy and 1 is sell. Any other value stores nothing but still triggers
                // the recalculation.
                if (BSType == 0)
                {
                    if (!dict_workingBuyQty.ContainsKey(acct))
                    {
                        // The account's inner map is created the first time that account sends a
                        // buy-side quantity.
                        Dictionary<string, int> tmp = new Dictionary<string, int>();

                        dict_workingBuyQty[acct] = tmp;
                    }
                    // The quantity replaces the previous figure for this symbol and is not
                    // accumulated.
                    dict_workingBuyQty[acct][symbol] = workingQty;
                }
                else if (BSType == 1)
                {
                    if (!dict_workingSellQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> tmp = new Dictionary<string, int>();

                        dict_workingSellQty[acct] = tmp;
                    }
                    // Sell-side quantities are kept in their own map, so a symbol can have both a
                    // buy and a sell figure for one account.
                    dict_workingSellQty[acct][symbol] = workingQty;
                }


                // Passing the symbol lets CalcReportGreeks return early when the symbol belongs to
                // another class. Otherwise it recomputes the totals over all stored working
                // orders.
                CalcReportGreeks(symbol);
            }
        }
        /// <summary>
        /// Totals dollar delta and vega of working orders for the selected option class across the
        /// filtered accounts. An empty symbol forces a full recompute, while a symbol from another
        /// class returns without changing the display.
        /// </summary>
        public void CalcReportGreeks(string _symbol = "")
        {
            try
            {
                // Without the greeks panel there is nowhere to write, so the method returns
                // without touching any field.
                if (uc1 == null || uc1.greeksData == null)
                    return;
                // With no trading account selected, the order fields show "-" and nothing is
                // computed.
                if (SelectTradingAccount == null)
                {
                    // These four "-" placeholders are the only fields written on this path, and
                    // the method returns straight after them.
                    uc1.greeksData.Order_Buy_Delta = "-";
                    uc1.greeksData.Order_Sell_Delta = "-";
                    uc1.greeksData.Order_Buy_Vega = "-";
                    uc1.greeksData.Order_Sell_Vega = "-";
                    return;
                }
                if (!string.IsNullOrEmpty(_symbol))
                {
                    // Index 3 of the split symbol is the class segment, so the trigger symbol
                    // needs at least four segments or an exception is logged.
                    string[] tmps = _symbol.Split('.');

                    // With no class selected, a symbol-triggered call does nothing at all.
                    if (m_classTypeInfo == null ||
                        m_classTypeInfo.Code != tmps[3])
                    {
                        return;
                    }
                }
                // bBuy records whether any working buy contributed. It decides between a formatted
                // total and "-" below.
                bool bBuy = false;
                decimal buyTotalDelta = 0;
                decimal buyTotalVega = 0;
                // Every filtered account's working buys are summed, not just the trigger symbol's,
                // so the display always shows the full total.
                foreach (var account in dict_workingBuyQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                    {
                        foreach (var symbolKey in dict_workingBuyQty[account].Keys.ToList())
                        {
                            // The symbol is split only to read the class segment at index 3 for
                            // the class match below.
                            string[] optionTmps = symbolKey.Split('.');
                            if (m_classTypeInfo != null)
                            {
                                string custPriadj = GetSetPRIADJ(symbolKey);
                                // The class segment matches either the bare class code or the code
                                // plus the price-adjustment suffix, so adjusted series count
                                // toward the same class.
                                if (m_classTypeInfo.Code == optionTmps[3] ||
                                    m_classTypeInfo.Code + custPriadj == optionTmps[3])
                                {
                                    // The working quantity is read only after the class match, so
                                    // orders for other classes never reach the greeks lookups.
                                    int workingQty = dict_workingBuyQty[account][symbolKey];
                                    // Orders whose greeks are not yet known are skipped entirely,
                                    // so they add nothing and do not set bBuy.
                                    if (dict_delta_long.ContainsKey(symbolKey) && dict_vega_long.ContainsKey(symbolKey))
                                    {
                                        decimal tradingPrice = 0;
                                        // The underlying key from Common.GetUnderlyingG selects
                                        // the price, so all options on one underlying share one
                                        // trading price.
                                        string symbolUnderlyingG = Common.GetUnderlyingG(symbolKey, false);
                                        if (dict_tradingPrice_long.ContainsKey(symbolUnderlyingG))
                                        {
                                            // Stored values are fixed-point integers scaled by
                                            // 10^10. A raw 1,000,000,000,000 becomes a price of
                                            // 100.
                                            tradingPrice = (decimal)dict_tradingPrice_long[symbolUnderlyingG] / 10000000000;
                                        }

                                        // pointValue comes from GetPointValue for this option
                                        // symbol and multiplies both delta and vega.
                                        decimal pointValue = GetPointValue(symbolKey);
                                        // Delta is unscaled and then divided by 100 before being
                                        // multiplied by quantity, point value and underlying
                                        // price. A raw delta of 5,000,000,000 (0.5) becomes 0.005,
                                        // and 0.005 × 10 lots × 50 × 100 gives 25. If no
                                        // underlying price is known, tradingPrice stays 0 and the
                                        // delta contributes 0.
                                        decimal workDelta = (decimal)dict_delta_long[symbolKey] / 10000000000 / 100 * workingQty * pointValue * tradingPrice;
                                        // Vega takes no price factor. A raw 2,000,000,000 (0.2) ×
                                        // 10 × 50 gives 100.
                                        decimal workVega = (decimal)dict_vega_long[symbolKey] / 10000000000 * workingQty * pointValue;
                                        // Contributions add up across accounts and symbols. Two
                                        // orders with 25 and 15 delta give a buy total of 40.
                                        buyTotalDelta += workDelta;
                                        buyTotalVega += workVega;
                                        bBuy = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The sell side repeats the buy loop over dict_workingSellQty with its own flag
                // and totals.
                bool bSell = false;
                decimal sellTotalDelta = 0;
                decimal sellTotalVega = 0;
                foreach (var account in dict_workingSellQty.Keys.ToList())
                {
                    if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                    {
                        foreach (var symbolKey in dict_workingSellQty[account].Keys.ToList())
                        {
                            string[] optionTmps = symbolKey.Split('.');

                            if (m_classTypeInfo != null)
                            {
                                string custPriadj = GetSetPRIADJ(symbolKey);
                                if (m_classTypeInfo.Code == optionTmps[3] ||
                                    m_classTypeInfo.Code + custPriadj == optionTmps[3])
                                {
                                    // Only the quantity source differs from the buy side. The
                                    // greeks come from the same dict_delta_long and dict_vega_long
                                    // maps.
                                    int workingQty = dict_workingSellQty[account][symbolKey];
                                    if (dict_delta_long.ContainsKey(symbolKey) && dict_vega_long.ContainsKey(symbolKey))
                                    {
                                        decimal tradingPrice = 0;
                                        string symbolUnderlyingG = Common.GetUnderlyingG(symbolKey, false);
                                        if (dict_tradingPrice_long.ContainsKey(symbolUnderlyingG))
                                        {
                                            tradingPrice = (decimal)dict_tradingPrice_long[symbolUnderlyingG] / 10000000000;
                                        }

                                        decimal pointValue = GetPointValue(symbolKey);
                                        // Before negation the formulas match the buy side, so with
                                        // the buy example's inputs a working sell contributes −25
                                        // delta and −100 vega.
                                        decimal workDelta = (decimal)dict_delta_long[symbolKey] / 10000000000 / 100 * workingQty * pointValue * tradingPrice;
                                        decimal workVega = (decimal)dict_vega_long[symbolKey] / 10000000000 * workingQty * pointValue;
                                        // Working sells reduce exposure, so their delta and vega
                                        // are negated before being summed.
                                        workDelta *= -1;
                                        workVega *= -1;

                                        // The sell totals stay apart from the buy totals and are
                                        // shown in their own fields rather than netted.
                                        sellTotalDelta += workDelta;
                                        sellTotalVega += workVega;
                                        bSell = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // "-" means no working order on this side had greeks available, which is different
                // from a computed total of zero.
                if (bBuy == true)
                {
                    // The totals go to orderService for text formatting only when at least one
                    // working buy contributed.
                    uc1.greeksData.Report_Buy_Delta = orderService.ConvertToDollarGreeksString(buyTotalDelta);
                    uc1.greeksData.Report_Buy_Vega = orderService.ConvertToDollarGreeksString(buyTotalVega);
                }
                else
                {
                    uc1.greeksData.Report_Buy_Delta = "-";
                    uc1.greeksData.Report_Buy_Vega = "-";
                }
                if (bSell == true)
                {
                    // The sell totals are formatted the same way and can be negative because of
                    // the earlier negation.
                    uc1.greeksData.Report_Sell_Delta = orderService.ConvertToDollarGreeksString(sellTotalDelta);
                    uc1.greeksData.Report_Sell_Vega = orderService.ConvertToDollarGreeksString(sellTotalVega);
                }
                else
                {
                    uc1.greeksData.Report_Sell_Delta = "-";
                    uc1.greeksData.Report_Sell_Vega = "-";
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and greeks fields already set in this call keep
                // their values.
                logger.Error(this, ex);
            }
        }
    }
}
