/*
 * Loads one option class into the quote sheet and keeps its market-data subscriptions in step with
 * it. GetSymbolClassifications stores the class, reads per-class settings, and defers everything
 * else until the symbol service is ready. It then starts a background thread that groups the
 * contracts by month and derives each month's expiry date, underlyings, strike decimals and
 * decimal strike keys. Price-adjusted strikes are moved off the plain keys so both get their own
 * rows. The thread writes the per-month header rows into each data key's table and only then
 * subscribes. SubQuote, SubGreeks, UnSubQuote and UnSubGreeks walk the shared lists
 * list_sub_symbol, list_underlying and list_underlyingF and flip the isSubed flags under one write
 * lock, so the unsubscribe pair has to run before those lists are cleared and the subscribe pair
 * after they are refilled.
 */
using I4Framework;
using OptionQuoteSheets.ViewModels;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace OptionSheets.Views
{
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Serialises background builds. If GetSymbolClassifications is called again before an
        /// earlier build thread finishes, the new thread waits here, so two builds never clear and
        /// refill the shared lists and tables at the same time.
        /// </summary>
        private readonly object m_classBuildLock = new object();
        /// <summary>
        /// Switches the sheet to the given class. A null argument returns before any state changes.
        /// The caller's thread only does the setup and settings reads; it returns right after
        /// starting the build thread, so the tables are not filled yet when this method returns.
        /// </summary>
        public void GetSymbolClassifications(ClassTypeInfo classTypeInfo)
        {
            try
            {
                if (classTypeInfo == null)
                {
                    return;
                }
                // The background build reads this field, not the parameter, when it runs later on
                // its own thread.
                m_classTypeInfo = classTypeInfo;
                // The five per-Greek index setters all receive the new class before any table work
                // starts.
                SetGammaTypeIndex(m_classTypeInfo);
                SetVannaTypeIndex(m_classTypeInfo);

                SetDGammaTypeIndex(m_classTypeInfo);
                SetDVannaTypeIndex(m_classTypeInfo);
                SetDSpeedTypeIndex(m_classTypeInfo);

                if (m_classTypeInfo != null)
                {
                    // The saved default account is looked up under a key built from the exchange
                    // code and the class code, for example DefaultAccount_<exchange>_<class>. The
                    // result is stored in m_accMask for the account refresh that follows.
                    string accMaskKey = $"DefaultAccount_{m_classTypeInfo.ExchangeInfo.Code}_{m_classTypeInfo.Code}";
                    m_accMask = TCoreAPI.Util.ReadString("OptionQuoteSheets", accMaskKey, "", user_setting, "utf-8", 1024);
                }

                // Runs after m_accMask has been read, so the account refresh already sees the
                // setting for the new class.
                OnAccountUpdate();
                // The symbol keys are sorted and then joined, each followed by a comma. For
                // example, symbols B and A give "A,B,", and that string is what old_SymbolList
                // ends up holding for this class.
                string inst_id_List = "";
                var symbolList = m_classTypeInfo.SymbolInfoDictionary.Keys.ToList();
                symbolList.Sort();
                foreach (var symbol in symbolList)
                {
                    inst_id_List = inst_id_List + symbol + ",";
                }
                old_SymbolList = inst_id_List;
                // Both per-class display settings are loaded before the service-ready check, so
                // they apply even when the table build is deferred.
                GetShowSetPRIADJByClassType();
                GetShowBidAskVolumeByClassType();

                // Until the symbol service is ready, nothing else loads; the handler registered
                // here has an empty body.
                if (!symbolInfoService.IsSymbolInfoServiceReady)
                {
                    // The handler is attached again on every call made while the service is still
                    // not ready.
                    symbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
                    logger.Debug(this, "[GetSymbolClassifications] symbolInfoService is not ready");
                    return;
                }

                // Runs on the caller's thread before the build thread exists, so old quote values
                // are cleared even while the new tables are still being built.
                ClearQuoteData();

                if (m_classTypeInfo == null)
                {
                    logger.Debug(this, "[GetSymbolClassifications] classTypeInfo is null");
                    return;
                }
                // Tag is set on the UI thread at low priority, after pending layout work.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    this.Tag = m_classTypeInfo.Name;
                    return;
                }));

                // The exchange and product codes are captured in locals before the thread starts,
                // and the build passes them to ReadAlertSetting.
                string exchange = m_classTypeInfo.ExchangeInfo.Code;
                string product = m_classTypeInfo.Code;

                // m_query_key is the exchange code and the class code joined by a comma; exchange
                // X and class Y give "X,Y".
                string symbolList2 = exchange + "," + m_classTypeInfo.Code;
                m_query_key = symbolList2;

                // The heavy classification work runs on a background thread; every UI-bound change
                // from it goes through Dispatcher.BeginInvoke, so keep new UI touches inside such
                // calls.
                Thread th = new Thread(() =>
                {
                    // Everything below, including the unsubscribe, clear, rebuild and resubscribe,
                    // happens while this lock is held.
                    lock (m_classBuildLock)
                    {
                    // Any exception in the build is logged and ends it at that point. A failure
                    // before SubGreeks therefore leaves the sheet unsubscribed until the next
                    // build.
                    try
                    {
                        // Each data key gets a fresh row collection before the background build fills it.
                        foreach (string key in arr_data_key)
                        {
                            dict_quoteTableDatas[key] = new ObservableCollection<QuoteTableData>();
                        }

                        // The alert settings for this exchange and product are read inside the
                        // lock, ahead of the alert reset queued further down.
                        ReadAlertSetting(exchange, product);

                        // Existing subscriptions are dropped before the lists are cleared, since
                        // unsubscribing walks those same lists.
                        UnSubQuote();
                        UnSubGreeks();

                        // ClearData runs only after both unsubscribe calls have walked the old
                        // symbol lists.
                        ClearData();

                        // The next fill of the table scrolls to the at-the-money strike.
                        needJumpToATM = true;
                        // dict is local to this build and groups the class's contracts by month
                        // string. The shared fields dict_month_strke and dict_symbol_month are
                        // refreshed from it in the same pass.
                        Dictionary<string, List<OptionSymbolInfo>> dict = new Dictionary<string, List<OptionSymbolInfo>>();
                        // list_month is a copy of the class's month list. A month's position in
                        // this list decides where its block of rows sits in the vertical layout.
                        list_month = m_classTypeInfo.MonthList.ToList();
                        logger.Debug(this, "[GetSymbolClassifications] classTypeInfo.MonthList=" + string.Join(",", m_classTypeInfo.MonthList) + " Exchange=" + m_classTypeInfo.ExchangeInfo.Code + " Code=" + m_classTypeInfo.Code);
                        HotMonth = m_classTypeInfo.HOT;

                        // The contract collection is copied to a list before grouping, and each
                        // contract lands in its month's list in the order it is met.
                        foreach (OptionSymbolInfo si in m_classTypeInfo.SymbolInfoDictionary.Values.ToList())
                        {
                            if (!dict.ContainsKey(si.Month))
                            {
                                dict.Add(si.Month, new List<OptionSymbolInfo>());
                                // A month's strike list is replaced the first time that month
                                // appears in this build, so strikes from an earlier build of the
                                // same month do not carry over.
                                dict_month_strke[si.Month] = new List<decimal>();
                            }
                            dict[si.Month].Add(si);

                            // Each option symbol is mapped to its month for lookups made after the
                            // build.
                            dict_symbol_month[si.Symbol] = si.Month;
                        }

                        string combinationType = ""; //组合类型（交易账户）
                        string combinationNumberId = ""; //组合编号（交易账户）
                        // With no trading account selected, both values stay empty when passed to
                        // SetDiscoverQtySlicedSetting.
                        if (viewModel.SelectTradingAccount != null)
                        {
                            combinationType = viewModel.SelectTradingAccount.BrokerGroup;
                            combinationNumberId = viewModel.SelectTradingAccount.AccountId;
                        }

                        SetDiscoverQtySlicedSetting(combinationType, combinationNumberId);

                        foreach (string mon in dict.Keys)
                        {
                            logger.Debug(this, "[GetSymbolClassifications] month=" + mon + " options count=" + dict[mon].Count);
                        }

                        // The alert reset is queued to the UI thread, and the build carries on
                        // without waiting for it.
                        if (alertSetting != null)
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                alertSetting.ResetData();
                                return;
                            }));
                        }

                        // Records the first symbol met for each month. The vertical layout later
                        // passes it to the quote service to get the month's trading-day count.
                        Dictionary<string, string> dict_month_guid = new Dictionary<string, string>();

                        // Collects each distinct non-empty adjustment value. Any entry at all
                        // turns on the adjustment control through the view model after the loop.
                        List<string> list_SetPRIADJ = new List<string>();

                        // These month-keyed caches are local to this build. Once a value is found
                        // for a month, the month's other contracts reuse it instead of asking the
                        // instrument service again.
                        Dictionary<string, string> month_underlyingG = new Dictionary<string, string>();
                        Dictionary<string, string> month_underlying = new Dictionary<string, string>();
                        Dictionary<string, string> dict_month_1st_underlying = new Dictionary<string, string>();
                        Dictionary<string, int> month_digit_len = new Dictionary<string, int>();
                        foreach (string mon in dict.Keys)
                        {
                            // The expiry date is fetched only for months that lack one, using the
                            // month's first contract. A result of eight or more characters is
                            // reformatted, so 20240626 becomes 2024/06/26. A shorter non-empty
                            // result is stored as returned, and an empty one is not stored.
                            if (!dict_month_enddate.ContainsKey(mon) && dict[mon].Count > 0)
                            {
                                string enddate = TCoreAPI.Util.GetExpirationDate(dict[mon][0].Symbol).Trim();
                                if (enddate.Length >= 8)
                                {
                                    enddate = enddate.Substring(0, 4) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                                }
                                if (!string.IsNullOrEmpty(enddate))
                                {
                                    dict_month_enddate[mon] = enddate;
                                }
                            }
                            // The trading date comes from the month's first contract, once per
                            // month. The vertical layout later parses it as yyyyMMdd to count
                            // calendar days.
                            if (!dict_month_TradingDate.ContainsKey(mon) && dict[mon].Count > 0)
                            {
                                string symbol = dict[mon][0].Symbol;
                                dict_month_TradingDate[mon] = Common.GetTradingDate(symbol);
                            }
                            // Runs for every month on every build, after the month's expiry and
                            // trading dates are in place.
                            UpdateLeftDay(mon);
                            // Both point values start at 0. They stay at 0 when the month has only
                            // plain or only adjusted contracts, and the ETF strike step below
                            // checks for that case.
                            decimal pointValue_notadj = 0;
                            decimal pointValue_adj = 0;
                            foreach (OptionSymbolInfo si in dict[mon])
                            {
                                // Both point values are needed only once per month; stop scanning
                                // as soon as one plain and one adjusted contract have supplied
                                // them.
                                if (pointValue_notadj > 0 && pointValue_adj > 0)
                                {
                                    break;
                                }
                                string symbol = si.Symbol;

                                // An empty adjustment result marks a contract as unadjusted; any
                                // other text marks it as adjusted.
                                string setPRIADJ = GetSetPRIADJ(symbol);

                                if (pointValue_notadj <= 0 || pointValue_adj <= 0)
                                {
                                    if (setPRIADJ != "")
                                    {
                                        if (!list_SetPRIADJ.Contains(setPRIADJ))
                                        {
                                            list_SetPRIADJ.Add(setPRIADJ);
                                        }
                                        // Across all months, m_SetPRIADJ ends up holding the last
                                        // non-empty adjustment value seen.
                                        m_SetPRIADJ = setPRIADJ;
                                    }

                                    // A contract with no price adjustment gives the plain point
                                    // value; an adjusted one gives the adjusted point value. The
                                    // ratio of the two is used below to place adjusted strikes.
                                    if (setPRIADJ == "")
                                    {
                                        pointValue_notadj = GetPointValue(symbol);
                                    }
                                    else
                                    {
                                        pointValue_adj = GetPointValue(symbol);
                                    }
                                }
                            }

                            // Second pass over the month: works out strike text, underlyings and
                            // digit count, then files each contract under a decimal strike key.
                            foreach (OptionSymbolInfo si in dict[mon])
                            {
                                // The first contract of each month becomes the month's
                                // representative symbol.
                                if (!dict_month_guid.ContainsKey(mon))
                                {
                                    dict_month_guid[mon] = si.Symbol;
                                }

                                string symbol = si.Symbol;
                                string setPRIADJ = GetSetPRIADJ(symbol);
                                // The strike is taken from the seventh dot-separated field
                                // onwards, rejoined with dots, so a strike written with a decimal
                                // point still forms one number. With fewer than seven fields the
                                // strike stays empty and parses to 0.
                                string[] arr = symbol.Split('.');
                                string strike = "";
                                // For example, a seventh field of 2 and an eighth of 95 give
                                // "2.95", while a single seventh field of 3000 gives "3000".
                                for (int i = 6; i < arr.Length; i++)
                                {
                                    if (strike != "")
                                    {
                                        strike += ".";
                                    }
                                    strike += arr[i];
                                }

                                // These locals are reset for every contract. underlying_g and
                                // underlying are refilled from the month caches on later
                                // contracts, while underlying_f is only assigned on the contract
                                // that fills the month's cache entry.
                                string underlying_g = "";
                                string underlying_f = "";
                                string underlying = "";
                                int digit_len = 0;
                                // Underlying.F, Underlying.G and the first Underlying are each
                                // looked up once per month from its first contract and reused for
                                // the rest of that month.
                                if (!month_underlyingG.ContainsKey(mon))
                                {
                                    // If Underlying.F comes back empty and no .mix name replaces
                                    // it, month_underlyingG gets no entry, so the next contract of
                                    // the month repeats this lookup.
                                    underlying_f = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.F", symbol);
                                    logger.Debug("[GetSymbolClassifications] symbol=" + symbol + " Underlying.F=" + underlying_f);
                                    if (!string.IsNullOrEmpty(underlying_f))
                                    {
                                        month_underlyingG[mon] = underlying_f;
                                    }
                                    // For adjusted contracts outside SSE and SZSE, the first five
                                    // symbol fields plus ".mix" replace the looked-up
                                    // Underlying.F.
                                    if (!string.IsNullOrEmpty(setPRIADJ))
                                    {
                                        if (exchange != "SSE" && exchange != "SZSE")
                                        {
                                            // A symbol whose first five fields are A, B, C, D and
                                            // E gives A.B.C.D.E.mix.
                                            underlying_f = arr[0] + "." + arr[1] + "." + arr[2] + "." + arr[3] + "." + arr[4] + ".mix";
                                            month_underlyingG[mon] = underlying_f;
                                        }
                                    }
                                    if (!list_underlyingF.Contains(underlying_f))
                                    {
                                        list_underlyingF.Add(underlying_f);
                                    }
                                    // Holds whatever value this step settled on for the month, and
                                    // is written even when that value is empty.
                                    dict_month_underlyingF[mon] = underlying_f;
                                }

                                if (!month_underlying.ContainsKey(mon))
                                {
                                    underlying_g = Common.GetUnderlyingG(symbol, true);
                                    logger.Debug("[GetSymbolClassifications] symbol=" + symbol + " Underlying.G=" + underlying_g);

                                    if (!string.IsNullOrEmpty(underlying_g))
                                    {
                                        month_underlying[mon] = underlying_g;
                                    }
                                    // Each new Underlying.G is added to list_underlying only once,
                                    // and its tick size is cached in m_dicUnderlying_TickSize. An
                                    // empty Underlying.G stores no month entry, so the lookup
                                    // repeats for the month's next contract.
                                    if (!list_underlying.Contains(underlying_g))
                                    {
                                        list_underlying.Add(underlying_g);
                                        var ii = TCoreAPI.Util.GetInstrumentInfo(underlying_g);
                                        m_dicUnderlying_TickSize[underlying_g] = ii.TickSize;
                                    }
                                    dict_month_underlying[mon] = underlying_g;
                                }
                                else
                                {
                                    // Later contracts reuse the cached Underlying.G. The ETF nudge
                                    // below reads the tick size of this underlying.
                                    underlying_g = month_underlying[mon];
                                }

                                if (!dict_month_1st_underlying.ContainsKey(mon))
                                {
                                    // This plain Underlying is the instrument whose tick size sets
                                    // digit_len for SSE and SZSE months.
                                    underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);
                                    logger.Debug("[GetSymbolClassifications] symbol=" + symbol + " Underlying=" + underlying);

                                    if (!string.IsNullOrEmpty(underlying))
                                    {
                                        dict_month_1st_underlying[mon] = underlying;
                                    }
                                }
                                else
                                {
                                    underlying = dict_month_1st_underlying[mon];
                                }

                                // digit_len -1 means the strike text is kept as written. Only
                                // symbols containing SSE or SZSE take a fixed number of decimals,
                                // counted from the digits after the point in the underlying's tick
                                // size. A tick size with no point leaves digit_len at 0 and
                                // records nothing for the month, so the lookup repeats for the
                                // next contract.
                                if (!month_digit_len.ContainsKey(mon))
                                {
                                    // The test is a substring match on the whole symbol, not a
                                    // check of one field, so an exchange code appearing anywhere
                                    // in the symbol selects the fixed-decimal path.
                                    if (!symbol.Contains("SSE") && !symbol.Contains("SZSE"))
                                    {
                                        digit_len = -1;
                                        month_digit_len[mon] = digit_len;
                                        logger.Debug("[GetSymbolClassifications] month=" + mon + " digit_len=" + digit_len);
                                    }
                                    else
                                    {
                                        string tick_size = TCoreAPI.Util.GetSingleInstrumentInfo("2", underlying);
                                        logger.Debug("[GetSymbolClassifications] symbol=" + symbol + " Underlying=" + underlying + " TickSize=" + tick_size);
                                        if (!string.IsNullOrEmpty(tick_size))
                                        {
                                            // For example, a tick size of "0.001" leaves "001" and
                                            // gives a digit_len of 3, and "0.0001" gives 4. The
                                            // point has to come after at least one character, so
                                            // ".001" is not counted.
                                            if (tick_size.IndexOf('.') > 0)
                                            {
                                                tick_size = tick_size.Substring(tick_size.IndexOf('.') + 1);
                                                digit_len = tick_size.Length;
                                                month_digit_len[mon] = digit_len;
                                                logger.Debug("[GetSymbolClassifications] month=" + mon + " digit_len=" + digit_len);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    digit_len = month_digit_len[mon];
                                }

                                // Plain contracts are filed on their parsed strike as it is.
                                // Adjusted contracts below may be moved to a nearby key, so that
                                // both kinds fit in one ladder.
                                if (string.IsNullOrEmpty(setPRIADJ))
                                {
                                    decimal modelValue = 0;
                                    // A strike that fails to parse becomes 0 and shares the 0 row
                                    // with any other such contract.
                                    decimal.TryParse(strike, out modelValue);
                                    if (!list_strike.Contains(modelValue))
                                    {
                                        list_strike.Add(modelValue);
                                    }
                                    if (dict_month_strke.ContainsKey(mon))
                                    {
                                        if (!dict_month_strke[mon].Contains(modelValue))
                                        {
                                            dict_month_strke[mon].Add(modelValue);
                                        }
                                    }

                                    // The first four symbol fields form the product type, stored
                                    // under the month and the strike joined by a dot. For example,
                                    // month M and strike 2.95 give the key "M.2.95".
                                    if (arr.Length >= 4)
                                    {
                                        string product_type = arr[0] + "." + arr[1] + "." + arr[2] + "." + arr[3];
                                        dict_month_strike_productType[mon + "." + modelValue.ToString()] = product_type;
                                    }
                                    // For plain contracts, the raw strike text maps straight back
                                    // to its decimal key.
                                    dict_strikeString_to_strikeDecimal[strike] = modelValue;
                                    
                                    // strike_strikePrice_map2 holds labels for plain strikes;
                                    // strike_strikePrice_map holds labels for adjusted strikes,
                                    // where SSE and SZSE labels carry the adjustment suffix.
                                    if (digit_len == -1)
                                    {
                                        strike_strikePrice_map2[modelValue] = strike;
                                    }
                                    else
                                    {
                                        // With a digit_len of 3, a key of 2.95 is shown as
                                        // "2.950".
                                        strike_strikePrice_map2[modelValue] = string.Format("{0:F" + digit_len + "}", modelValue);
                                    }
                                }
                                else
                                {
                                    decimal orgValue = 0;
                                    decimal.TryParse(strike, out orgValue);
                                    decimal modelValue = orgValue;

                                    // The ETF test reads the third symbol field directly, not the
                                    // setPRIADJ value, and symbols with three fields or fewer
                                    // never take the ETF path.
                                    string PRIADJ = "";
                                    if (arr.Length > 2)
                                    {
                                        PRIADJ = arr[2];
                                    }
                                    if (PRIADJ == "SSE" || PRIADJ == "SZSE") //ETF
                                    {
                                        if (pointValue_notadj > 0 && pointValue_adj > 0)
                                        {
                                            // Worked example: orgValue 2.95, adjusted point value
                                            // 10200, unadjusted 10000 gives 3.009, rounded to
                                            // digit_len 3 is 3.009, then scaled back by
                                            // 10000/10200 to about 2.950. The key lands near the
                                            // plain strike but not on it, so both rows can share
                                            // one ladder and stay distinct keys.
                                            modelValue = Math.Round(orgValue * pointValue_adj / pointValue_notadj, digit_len, MidpointRounding.AwayFromZero) * pointValue_notadj / pointValue_adj;
                                        }
                                        else
                                        {
                                            string tick_size = TCoreAPI.Util.GetInstrumentInfo(underlying_g).TickSize;
                                            decimal step = 0;
                                            if (decimal.TryParse(tick_size, out step))
                                            {
                                                // Without both point values, the adjusted strike is
                                                // nudged by one twentieth of the underlying tick so
                                                // it never collides with the plain strike of the
                                                // same value. Example: tick 0.001 gives 2.95005.
                                                modelValue += step / 20;
                                            }
                                            else
                                            {
                                                // Fallback nudge used when the underlying tick size
                                                // does not parse as a decimal.
                                                modelValue += 0.00005M;
                                            }
                                        }
                                    }

                                    // An SSE or SZSE adjusted label is the original strike, not
                                    // the shifted key, followed by the adjustment text. Other
                                    // adjusted labels show the original strike alone.
                                    if (PRIADJ == "SSE" || PRIADJ == "SZSE") //ETF
                                    {
                                        if (digit_len == -1)
                                        {
                                            strike_strikePrice_map[modelValue] = orgValue.ToString() + setPRIADJ;
                                        }
                                        else
                                        {
                                            strike_strikePrice_map[modelValue] = string.Format("{0:F" + digit_len + "}", orgValue) + setPRIADJ;
                                        }
                                    }
                                    else if (digit_len == -1)
                                    {
                                        strike_strikePrice_map[modelValue] = orgValue.ToString();
                                    }
                                    else
                                    {
                                        strike_strikePrice_map[modelValue] = string.Format("{0:F" + digit_len + "}", orgValue);
                                    }
                                    // Adjusted keys join the same shared strike list and month
                                    // strike list as the plain keys, so after sorting the ladder
                                    // interleaves them by value.
                                    if (!list_strike.Contains(modelValue))
                                    {
                                        list_strike.Add(modelValue);
                                    }
                                    if (!dict_month_strke[mon].Contains(modelValue))
                                    {
                                        dict_month_strke[mon].Add(modelValue);
                                    }
                                    if (arr.Length >= 4)
                                    {
                                        string product_type = arr[0] + "." + arr[1] + "." + arr[2] + "." + arr[3];
                                        dict_month_strike_productType[mon + "." + modelValue.ToString()] = product_type;
                                    }
                                    // Adjusted strikes are looked up by strike text plus suffix,
                                    // so they never overwrite the plain entry for the same text.
                                    dict_strikeString_to_strikeDecimal[strike + setPRIADJ] = modelValue;
                                }
                                // Every contract, plain or adjusted, is queued for quote and
                                // Greeks subscription, and this list is not de-duplicated here.
                                list_sub_symbol.Add(symbol);
                            }
                        }

                        // The adjustment control is shown only when at least one contract in the
                        // class carried an adjustment value.
                        if (list_SetPRIADJ.Count > 0)
                        {
                            viewModel.EnableSetPriADJVisibility = true;
                        }
                        else
                        {
                            viewModel.EnableSetPriADJVisibility = false;
                        }

                        // Rows follow ascending strike; the position in this sorted list is the
                        // column index used by SetData below.
                        list_strike.Sort();

                        // Both check-item lists are built after list_strike has been sorted.
                        AddStrikeCheckItem();
                        AddMonthCheckItem();
                        try
                        {

                            // "0" selects the vertical layout; only that layout builds per-month
                            // rows here.
                            if (IsVertical == "0") //竖排
                            {
                                // Loops over a copy of list_month. id is the month's position in
                                // list_month and fixes the row where its block starts.
                                foreach (string m in list_month.ToList())
                                {
                                    int id = list_month.IndexOf(m);

                                    // For every data key, each month gets one header row and five
                                    // column rows. The labels depend on the key: trading price and
                                    // IV for TradingPrice_IV, long and short for the two position
                                    // keys, and buy and sell for every other key. The third column
                                    // always uses the same resource text.
                                    foreach (string key in arr_data_key)
                                    {
                                        string column1 = "";
                                        string column2 = "";
                                        string column3 = (I4Framework.Func.GetResource("OptionSheets.WingModel", "拟合波动率(%)")).ToString();
                                        string column4 = "";
                                        string column5 = "";
                                        switch (key)
                                        {
                                            case "TradingPrice_IV":
                                                column1 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k06", "Trading Price")).ToString() + " Call";
                                                column2 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k07", "IV")).ToString() + " Call";
                                                column4 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k06", "Trading Price")).ToString() + " Put";
                                                column5 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k07", "IV")).ToString() + " Put";
                                                break;
                                            case "Position":
                                            case "TodayPosition":
                                                column1 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k08", "Long")).ToString() + " Call";
                                                column2 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k09", "Short")).ToString() + " Call";
                                                column4 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k08", "Long")).ToString() + " Put";
                                                column5 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k09", "Short")).ToString() + " Put";
                                                break;
                                            default:
                                                column1 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k01", "Buy Call")).ToString();
                                                column2 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k02", "Sell Call")).ToString();
                                                column4 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k03", "Buy Put")).ToString();
                                                column5 = (I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k04", "Sell Put")).ToString();
                                                break;
                                        }
                                        // A month starting with "20" drops those two characters
                                        // from its title, e.g. 202406 shows as 2406.
                                        QuoteTableData qd = new QuoteTableData() { Title = m.StartsWith("20") ? m.Substring(2) : m };
                                        // Any exception while working out the day counts only
                                        // leaves the title without them; the header row is still
                                        // added below.
                                        try
                                        {
                                            int iTDate = 0;
                                            int iCalendarDays = 0;
                                            // A trading-day count already cached in
                                            // dict_month_TDate is used as it is. Otherwise the
                                            // service is asked, using the month's representative
                                            // symbol.
                                            if (!dict_month_TDate.TryGetValue(m, out iTDate))
                                            {
                                                var symbol = dict_month_guid[m];
                                                iTDate = quoteService.GetTradeingDays(symbol);
                                                // The trading-day count from the service is reduced
                                                // by one before display; a result of 0 or less is
                                                // kept as is.
                                                if (iTDate > 0)
                                                {
                                                    iTDate = iTDate - 1;
                                                }
                                            }
                                            // Without a cached count and without an expiry date,
                                            // the calendar-day count stays 0.
                                            if (!dict_month_CalendarDays.TryGetValue(m, out iCalendarDays))
                                            {
                                                if (dict_month_enddate.ContainsKey(m))
                                                {
                                                    DateTime lastTradeingDate;
                                                    DateTime.TryParse(dict_month_enddate[m], out lastTradeingDate);
                                                    // Calendar days are the gap between the expiry date
                                                    // and the trading date; equal dates give 0. Example:
                                                    // 2024/06/26 against 20240610 gives 16.
                                                    DateTime StartDate = DateTime.ParseExact(dict_month_TradingDate[m],
                                                            "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                                    if (lastTradeingDate == StartDate)
                                                        iCalendarDays = 0;
                                                    else
                                                        iCalendarDays = (lastTradeingDate - StartDate).Days;
                                                }
                                            }

                                            // LeftDayType 0 shows trading days, 1 calendar days, 2
                                            // both as trading/calendar. Any other value adds no
                                            // day count.
                                            if (gobalSetting.LeftDayType == 0)
                                            {
                                                qd.Title += " (" + iTDate.ToString() + ((object)I4Framework.Func.GetResource("OptionSheets.k211", "天")).ToString() + ")";
                                            }
                                            else if (gobalSetting.LeftDayType == 1)
                                            {
                                                qd.Title += " (" + iCalendarDays.ToString() + ((object)I4Framework.Func.GetResource("OptionSheets.k211", "天")).ToString() + ")";
                                            }
                                            else if (gobalSetting.LeftDayType == 2)
                                            {
                                                qd.Title += " (" + iTDate.ToString() + "/" + iCalendarDays.ToString() + ((object)I4Framework.Func.GetResource("OptionSheets.k211", "天")).ToString() + ")";
                                            }
                                        }
                                        catch (Exception ex) { }
                                        // The header row is added to the collection before the
                                        // expander and expiry date are set. Those later
                                        // assignments still apply because they change the same
                                        // object.
                                        qd.Month = m;
                                        qd.TextFontWeight = FontWeights.Bold;
                                        dict_quoteTableDatas[key].Add(qd);


                                        qd.ExpandarVisibility = Visibility.Visible;
                                        if (dict_month_enddate.ContainsKey(m))
                                        {
                                            qd.EndDate = dict_month_enddate[m];
                                        }

                                        // The five column rows follow the header in a fixed order,
                                        // each tagged with the month, which is what keeps the
                                        // six-row spacing used below.
                                        qd = new QuoteTableData() { Title = column1 };
                                        qd.Month = m;
                                        dict_quoteTableDatas[key].Add(qd);

                                        qd = new QuoteTableData() { Title = column2 };
                                        qd.Month = m;
                                        dict_quoteTableDatas[key].Add(qd);

                                        qd = new QuoteTableData() { Title = column3 };
                                        qd.Month = m;
                                        dict_quoteTableDatas[key].Add(qd);

                                        qd = new QuoteTableData() { Title = column4 };
                                        qd.Month = m;
                                        dict_quoteTableDatas[key].Add(qd);

                                        qd = new QuoteTableData() { Title = column5 };
                                        qd.Month = m;
                                        dict_quoteTableDatas[key].Add(qd);



                                    }
                                    // Strikes are visited in sorted order, and id_str is each
                                    // strike's column position. Keys are only added to list_strike
                                    // when absent, so IndexOf finds the strike's single entry.
                                    foreach (decimal str in list_strike)
                                    {
                                        int id_str = list_strike.IndexOf(str);
                                        foreach (string key in arr_data_key)
                                        {
                                            // Each month occupies six rows per key (one header
                                            // plus five column rows, added in that order above),
                                            // so the month header sits at id * 6. Changing the
                                            // number of rows added per month breaks this index.
                                            int index = id * 6;
                                            if (index >= 0)
                                            {
                                                // Colours run to list_strike.Count inclusive, one
                                                // cell more than there are strikes.
                                                for (int q = 0; q < list_strike.Count + 1; q++)
                                                {
                                                    // Every strike cell of the month header row, plus
                                                    // one more, receives the same colour values as the
                                                    // row colour and centre alignment below.
                                                    dict_quoteTableDatas[key][index].SetColor(q, 6);
                                                }
                                                dict_quoteTableDatas[key][index].RowColor = 5;

                                                dict_quoteTableDatas[key][index].DataAlign = System.Windows.HorizontalAlignment.Center;

                                                // Only strikes that belong to this month get a label
                                                // in its header row; the other strike columns stay
                                                // blank for that month.
                                                if (dict_month_strke[m].Contains(str))
                                                {
                                                    string strStrikePrice = "";
                                                    // Adjusted labels win over plain ones when both
                                                    // exist for the same key; if neither exists the raw
                                                    // decimal is shown.
                                                    if (strike_strikePrice_map.ContainsKey(str))
                                                    {
                                                        strStrikePrice = strike_strikePrice_map[str];
                                                    }
                                                    else if (strike_strikePrice_map2.ContainsKey(str))
                                                    {
                                                        strStrikePrice = strike_strikePrice_map2[str];
                                                    }
                                                    else
                                                    {
                                                        strStrikePrice = str.ToString();
                                                    }
                                                    dict_quoteTableDatas[key][index].SetData(id_str, strStrikePrice);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Runs from the background thread whatever the layout, once the
                            // collections have been filled.
                            m_quoteTable.SetData("BIV_SIV");

                            // The loading border is hidden on the UI thread only when table
                            // building succeeds. If it throws, the error is logged and the border
                            // is left as it was.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                uc2.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                                return;
                            }));
                        }
                        catch (Exception ex)
                        {
                            logger.Error(this, ex);
                        }

                        // Subscriptions start only after the tables are built, so incoming quotes
                        // and Greeks find their rows.
                        SubGreeks();
                        // SubGreeks runs before SubQuote, and because both take the same write
                        // lock, they run one after the other.
                        SubQuote();
                        // A SetData requested while the table was still loading is replayed once
                        // here, then the pending tag is cleared.
                        if (m_quoteTable != null)
                            if (m_quoteTable.bWaitForSetData)
                            {
                                if (!string.IsNullOrEmpty(m_quoteTable.strWaitForSetDataTag))
                                {
                                    m_quoteTable.SetData(m_quoteTable.strWaitForSetDataTag);
                                    m_quoteTable.bWaitForSetData = false;
                                    m_quoteTable.strWaitForSetDataTag = "";
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(this, ex);
                    }
                    }
                });

                // The method returns as soon as the thread starts. Failures inside the build are
                // logged by the thread's own handlers and never reach the caller.
                th.Start();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Subscribes every symbol in list_sub_symbol for quotes. The build calls it after
        /// ClearData and after the tables are filled, so the list already holds the new class's
        /// contracts.
        /// </summary>
        public void SubQuote()
        {
            try
            {
                // The write lock serialises subscribe and unsubscribe with each other; the finally
                // block releases it only if it is held, which also covers the early return.
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                // The flag makes repeat calls do nothing until UnSubQuote clears it. It is set
                // only inside the loop, so an empty symbol list leaves it false.
                if (isSubedQuote)
                {
                    return;
                }
                // quoteReceived is reset only on a pass that gets past the flag check, even if the
                // list then turns out to be empty.
                quoteReceived = false;
                // A copy is iterated so the loop does not depend on list_sub_symbol staying
                // unchanged.
                var list_sub_symbol2 = list_sub_symbol.ToList();
                foreach (string symbol in list_sub_symbol2)
                {
                    isSubedQuote = true;
                    // The widget's hash code is passed as the subscriber id on every SubSymbolEx
                    // and SubGreeksEx call.
                    quoteService.SubSymbolEx(symbol, this.GetHashCode().ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Subscribes quotes for the Underlying.G symbols and Greeks for the Underlying.F symbols
        /// and for every option, then asks the order service for positions and working order
        /// quantities. The isSubedGreeks flag makes repeat calls do nothing until UnSubGreeks
        /// clears it.
        /// </summary>
        private void SubGreeks()
        {
            try
            {
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                if (isSubedGreeks)
                {
                    return;
                }
                // The isSubedGreeks flag is set only inside the loops, so with all three lists
                // empty it stays false.
                quoteReceived = false;
                // Underlying.G symbols get quotes, Underlying.F symbols and each option get
                // Greeks.
                foreach (string symbol in list_underlying)
                {
                    isSubedGreeks = true;
                    quoteService.SubSymbolEx(symbol, this.GetHashCode().ToString());
                    logger.Debug(this, "SubSymbol  " + symbol);
                }
                foreach (string symbol in list_underlyingF)
                {
                    isSubedGreeks = true;
                    quoteService.SubGreeksEx(symbol, this.GetHashCode().ToString());
                    logger.Debug(this, "SubGreeks  " + symbol);
                }

                // The set removes duplicate symbols before the single position query.
                HashSet<string> SubPositionSymbol = new HashSet<string>();

                // Options are walked over a copy of list_sub_symbol, and each symbol enters the
                // set only once, even when the list repeats it.
                foreach (string symbol in list_sub_symbol.ToList())
                {
                    isSubedGreeks = true;
                    quoteService.SubGreeksEx(symbol, this.GetHashCode().ToString());
                    if (!SubPositionSymbol.Contains(symbol))
                    {
                        SubPositionSymbol.Add(symbol);
                    }
                }

                if (SubPositionSymbol.Count > 0)
                {
                    // Positions are queried in a single call for the whole set, and only when it
                    // holds at least one symbol.
                    orderService.QueryPosition(string.Empty, string.Empty, string.Empty, SubPositionSymbol, string.Empty);
                }

                // Working order quantities are requested on every successful pass, even when there
                // are no symbols.
                orderService.QueryWorkingOrderQty(string.Empty);
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Releases the quote subscription of every symbol in list_sub_symbol. The build calls it
        /// before ClearData so that the old symbols are still in the list when this runs. The
        /// unsubscribe passes only the symbol, not the hash-code id used when subscribing.
        /// </summary>
        public void UnSubQuote()
        {
            try
            {
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                // Unsubscribing is skipped when no subscription was recorded. The flag is cleared
                // only after every symbol is released, so a failure partway keeps it set.
                if (!isSubedQuote)
                {
                    return;
                }
                foreach (string symbol in list_sub_symbol)
                {
                    quoteService.UnSubSymbol(symbol);
                }
                isSubedQuote = false;
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Undoes SubGreeks over the same three lists under the same write lock. The flag is
        /// cleared only after every symbol has been released, so a failure partway keeps it set.
        /// </summary>
        private void UnSubGreeks()
        {
            try
            {
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                if (!isSubedGreeks)
                {
                    return;
                }
                // Mirrors SubGreeks: quotes for Underlying.G, Greeks for Underlying.F and for each
                // option.
                foreach (string symbol in list_underlying)
                {
                    quoteService.UnSubSymbol(symbol);
                }
                foreach (string symbol in list_underlyingF)
                {
                    quoteService.UnSubGreeks(symbol);
                }
                foreach (string symbol in list_sub_symbol)
                {
                    quoteService.UnSubGreeks(symbol);
                }
                isSubedGreeks = false;
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Takes no arguments, matching the ServiceReady event it is attached to when
        /// GetSymbolClassifications finds the symbol service not ready.
        /// </summary>
        private void SymbolInfoService_ServiceReady()
        {
        }
    }

}
