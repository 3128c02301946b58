/*
 * Turns straddle time-value option symbols into month and strike selection-menu entries, readable
 * display names, spread settings and quote subscriptions. Initial must run first: it fills
 * monthToCallPutStrikeList, monthCallPutValueToSymbol, the inherited _monthBySymbol and
 * DefaultSymbols, and the later lookups read those maps. Symbols for which IsDefaultSymbol holds
 * subscribe to Greeks streams, and all other symbols subscribe to plain quote or K-bar streams. A
 * spread symbol is SPREAD_HEADER plus "StraddleTimeValue" plus two "TC." leg symbols joined with
 * no separator. Splitting on "TC." recovers the legs for the expiry and display-name checks.
 */
using M2UIControl.Enums;
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using QuikVol.Enums;
using QuikVol.Interfaces;
using QuikVol.Models;
using QuikVol.Utilities;
using QuikVol.ViewModels;
using QuikVol.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuikVol.Adapters
{
    class AdapterForStraddleTimeValue : AdapterBase, IATMChart, ISelectionMenu, ISpread
    {
        /// <summary>
        /// Key is the display month from ConvertMonthDisplay. The value holds that month's distinct
        /// strike suffixes: the dot segments from index 6 onward plus Adj.
        /// </summary>
        readonly Dictionary<string, ObservableCollection<string>> monthToCallPutStrikeList;
        /// <summary>
        /// Maps menu keys such as "month.C.suffix" or "month.ATM Strike Up" to real or synthetic
        /// symbols. Both builders use Add, so a duplicate key throws during Initial.
        /// </summary>
        readonly Dictionary<string, string> monthCallPutValueToSymbol;

        public AdapterForStraddleTimeValue(QuikVolViewModel vm) : base(vm, "AdapterForStraddleTimeValue")
        {
            monthToCallPutStrikeList = new Dictionary<string, ObservableCollection<string>>();
            monthCallPutValueToSymbol = new Dictionary<string, string>();
            IsShowAddingButton = true;
        }

        /// <summary>
        /// Symbols for which IsDefaultSymbol holds are never reported as expired. A spread is
        /// expired as soon as any leg is, and msg then names that first leg's variety and month.
        /// </summary>
        public override bool CheckSymbolExpired(string symbol, List<string> monthList, out string msg)
        {
            if (IsDefaultSymbol(symbol))
            {
                msg = "";
                return false;
            }
            else
            {
                if(ParseSpreadSymbol(symbol, out List<string> symbols))
                {
                    foreach(string s in symbols)
                    {
                        if(CheckSymbolExpiredInternal(s, monthList, out msg))
                        {
                            WriteLog($"Expired Spread Symbol: {msg}", false, "CheckSymbolExpired");
                            return true;
                        }
                    }
                }
                else
                {
                    return CheckSymbolExpiredInternal(symbol, monthList, out msg);
                }

                // Reached only when every spread leg passed, so any msg written by a leg check is
                // cleared.
                msg = "";
                return false;
            }
        }

        /// <summary>
        /// Only symbols with more than four dot segments are checked; shorter ones are reported as
        /// not expired. Segment 3 is the variety. For weekly varieties the month gains "W" plus the
        /// variety's third character, so it matches the weekly month strings built in
        /// CreateMonthCallPutStrikeList.
        /// </summary>
        bool CheckSymbolExpiredInternal(string symbol, List<string> monthList, out string msg)
        {
            var symbolSplit = symbol.Split('.');
            if (symbolSplit.Length > 4)
            {
                string var = symbolSplit[3];
                string symbolMonth = GetSymbolMonth(symbol);
                if (GlobalFunctions.CheckVarietyIsTXWeek(var))
                {
                    symbolMonth += $"W{var[2]}";
                }
                if (!monthList.Contains(symbolMonth))
                {
                    msg = var + "." + symbolMonth;
                    return true;
                }
            }
            msg = "";
            return false;
        }

        /// <summary>
        /// "&lt;header&gt;StraddleTimeValueTC.a.bTC.c.d" splits into the header piece, "a.b" and
        /// "c.d". Index 0 is skipped and "TC." is put back, giving "TC.a.b" and "TC.c.d".
        /// </summary>
        bool ParseSpreadSymbol(string symbol, out List<string> symbols)
        {
            if(symbol.StartsWith(GlobalDefine.SPREAD_HEADER))
            {
                string[] sysmbolSplit = symbol.Split(new string[] { "TC." }, StringSplitOptions.RemoveEmptyEntries);
                symbols = new List<string>();
                for(int i = 1; i < sysmbolSplit.Length; i++)
                {
                    string s = $"TC.{sysmbolSplit[i]}";
                    symbols.Add(s);
                }
                return true;
            }
            symbols = new List<string>();
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for any key that Initial did not register.
        /// </summary>
        public string GetSymbolByKey(string key)
        {
            return monthCallPutValueToSymbol[key];
        }

        /// <summary>
        /// Formula carries the Up or Down direction, so the two legs are rewritten back to their
        /// plain ".ATM" form. Only SymbolA is tested to choose the direction. Any exception is
        /// logged and not rethrown.
        /// </summary>
        public void EditSpreadSetting(SpreadInfo spreadInfo)
        {
            try
            {
                //A+B
                string symbolA = spreadInfo.SymbolA;
                string symbolB = spreadInfo.SymbolB;

                // Looked up from the unmodified leg A, because the ATM_Strike rewrite below has
                // not happened yet.
                string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", symbolA);

                string type;
                if (spreadInfo.SymbolA.Contains("ATM_Strike_Up"))
                {
                    type = "UpStraddleTimeValue";
                    symbolA = symbolA.Replace(".ATM_Strike_Up", ".ATM");
                    symbolB = symbolB.Replace(".ATM_Strike_Up", ".ATM");
                }
                else if (spreadInfo.SymbolA.Contains("ATM_Strike_Down"))
                {
                    type = "DownStraddleTimeValue";
                    symbolA = symbolA.Replace(".ATM_Strike_Down", ".ATM");
                    symbolB = symbolB.Replace(".ATM_Strike_Down", ".ATM");
                }
                else
                {
                    type = "StraddleTimeValue";
                }

                // Symbol is built from the original spreadInfo, so it keeps the ATM_Strike text
                // while SymbolB and SymbolC hold the rewritten legs. The underlying goes first.
                SpreadSetting spreadSetting = new SpreadSetting
                {
                    Symbol = GetSpreadSymbol(spreadInfo),
                    SymbolA = underlying,
                    SymbolB = symbolA,
                    SymbolC = symbolB,
                    Formula = type,
                };

                GreekServices.EditSpread(spreadSetting);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "EditSpreadSetting");
            }
        }

        /// <summary>
        /// The legs are appended with no separator, so ParseSpreadSymbol depends on each leg
        /// starting with "TC.".
        /// </summary>
        public string GetSpreadSymbol(SpreadInfo spreadInfo)
        {
            return GlobalDefine.SPREAD_HEADER + "StraddleTimeValue" + spreadInfo.SymbolA + spreadInfo.SymbolB;
        }

        /// <summary>
        /// Three shapes are handled. An ATM spread is named from its second leg's month plus the
        /// leg's last segment, with underscores turned into spaces (e.g. "ATM_Strike_Up" becomes
        /// "ATM Strike Up"). A plain symbol is named from its month plus the suffix, which defaults
        /// to "ATM". A two-leg strike spread becomes "month C.strikeA + P.strikeB".
        /// </summary>
        public override string GetSymbolDisplayName(string symbol, bool isHot, string suffix = "")
        {
            string display;
            string prefix = "TC.";
            string[] symbolSplit = symbol.Split(new string[] { prefix }, StringSplitOptions.RemoveEmptyEntries);
            if (symbol.Contains("ATM"))
            {
                // symbolSplit[2] is the second leg without its prefix, so "TC." is restored before
                // the month lookup.
                symbol = "TC." + symbolSplit[2];
                if (_monthBySymbol.TryGetValue(symbol, out string month))
                {
                    string monthDisplay = GlobalFunctions.ConvertMonthDisplay(month);
                    symbolSplit = symbolSplit[2].Split('.');
                    // The caller's suffix is replaced only when the month is known. Otherwise the
                    // raw symbol is shown with the caller's suffix.
                    suffix = symbolSplit.Last().Replace('_', ' ');
                    display = monthDisplay;
                }
                else
                {
                    display = symbol;
                }
                if (!string.IsNullOrEmpty(suffix))
                    display = $"{display} {suffix}";
            }
            else if (symbolSplit.Length == 1)
            {
                if (_monthBySymbol.TryGetValue(symbol, out string month))
                {
                    string monthDisplay = GlobalFunctions.ConvertMonthDisplay(month);
                    if (string.IsNullOrEmpty(suffix))
                    {
                        suffix = "ATM";
                    }
                    display = monthDisplay;
                }
                else
                {
                    display = symbol;
                }
                if (!string.IsNullOrEmpty(suffix))
                    display = $"{display} {suffix}";
            }
            else
            {
                // The pieces lack the "TC." prefix, so index 2 here is segment 3 of the full
                // symbol (the variety). Skip(5) here matches Skip(6) in
                // CreateMonthCallPutStrikeList, so strike text lines up with the menu suffixes.
                string[] splitA = symbolSplit[1].Split('.');
                string[] splitB = symbolSplit[2].Split('.');
                string fullA = prefix + symbolSplit[1];
                string fullB = prefix + symbolSplit[2];

                string adjA = SymbolInfoService.GetADJ(fullA);
                string adjB = SymbolInfoService.GetADJ(fullB);

                string strikeA = String.Join(".", splitA.Skip(5)) + adjA;
                string strikeB = String.Join(".", splitB.Skip(5)) + adjB;

                // Only leg A's month and variety are used; leg B contributes just its strike.
                if (_monthBySymbol.TryGetValue(fullA, out string month))
                {
                    string monthDisplay = GlobalFunctions.ConvertMonthDisplay(month);
                    if (GlobalFunctions.CheckVarietyIsTXWeek(splitA[2]))
                    {
                        display = $"{monthDisplay}W{splitA[2][2]} C.{strikeA} + P.{strikeB}";
                    }
                    else
                    {
                        display = $"{monthDisplay} C.{strikeA} + P.{strikeB}";
                    }
                }
                else
                {
                    display = symbol;
                }
            }

            // Hot symbols get a trailing " *" in every branch.
            if (isHot)
                display += " *";

            return display;
        }

        /// <summary>
        /// The strike lists must be built before the spread items, because both add to
        /// monthCallPutValueToSymbol. An exception is logged and leaves the maps partly filled.
        /// </summary>
        public override void Initial(Puzzle.Predefine.Domains.ClassTypeInfo typeInfo)
        {
            try
            {
                WriteLog($"{AdapterName} start initializing", false, "Initial");

                CreateMonthCallPutStrikeList(typeInfo);
                CreateSpreadSymbolList(typeInfo);

                WriteLog(string.Join(", ", DefaultSymbols), false, "Initial");
            }
            catch(Exception ex)
            {
                WriteLog($"{ex}", true, "Initial");
            }
        }

        /// <summary>
        /// The first pass seeds one empty collection per mix month and maps each MixSymbolPrefix to
        /// its month. This Add throws if two mix entries share a display month. The second pass
        /// files every option symbol under its month.
        /// </summary>
        void CreateMonthCallPutStrikeList(Puzzle.Predefine.Domains.ClassTypeInfo typeInfo)
        {
            foreach (var m in Puzzle.Predefine.Utilities.Utility.GetMixSymbolList(typeInfo))
            {
                string key = GlobalFunctions.ConvertMonthDisplay(m.Month);
                monthToCallPutStrikeList.Add(key, new ObservableCollection<string>());
                _monthBySymbol[m.MixSymbolPrefix] = m.Month;
            }

            foreach (Puzzle.Predefine.Domains.OptionSymbolInfo infoSymbol in typeInfo.SymbolInfoHashSet.Cast<Puzzle.Predefine.Domains.OptionSymbolInfo>())
            {
                string symbol = infoSymbol.Symbol;
                var l = symbol.Split('.');
                // The first five segments are the key registered from MixSymbolPrefix. The suffix
                // skips segment 5, which goes between month and suffix in the lookup key instead.
                string prefix = string.Join(".", l.Take(5));
                string suffix = string.Join(".", l.Skip(6)) + infoSymbol.Adj;

                string strDate;
                if (_monthBySymbol.TryGetValue(prefix, out string strMonth))
                {
                    strDate = GlobalFunctions.ConvertMonthDisplay(strMonth);
                }
                else
                {
                    // Fallback when the prefix has no mix entry: the month comes from segment 4.
                    // Weekly varieties add "W" plus the variety's third character, the same form
                    // that CheckSymbolExpiredInternal builds.
                    if (GlobalFunctions.CheckVarietyIsTXWeek(l[3]))
                    {
                        strMonth = $"{l[4]}W{l[3][2]}";
                    }
                    else
                    {
                        strMonth = $"{l[4]}";
                    }
                    strDate = GlobalFunctions.ConvertMonthDisplay(strMonth);
                }

                // Every option symbol gets a month, which GetSymbolDisplayName and the spread-leg
                // lookups need.
                _monthBySymbol[symbol] = strMonth;

                if (!monthToCallPutStrikeList.ContainsKey(strDate))
                {
                    monthToCallPutStrikeList.Add(strDate, new ObservableCollection<string>());
                }
                // Calls and puts share strikes, so each suffix is listed once per month.
                if (!monthToCallPutStrikeList[strDate].Contains(suffix))
                {
                    monthToCallPutStrikeList[strDate].Add(suffix);
                }

                // For example, display month "M", segment 5 "C" and suffix "100" give the key
                // "M.C.100". A repeated key throws and aborts Initial.
                monthCallPutValueToSymbol.Add(strDate + "." + l[5] + "." + suffix, symbol);
            }
        }

        void CreateSpreadSymbolList(Puzzle.Predefine.Domains.ClassTypeInfo typeInfo)
        {
            foreach (var m in Puzzle.Predefine.Utilities.Utility.GetMixSymbolList(typeInfo))
            {
                AddSpreadSymbolItem(m);
            }
        }

        /// <summary>
        /// Registers five keys per month: ATM maps to the mix symbol, and call/put Up/Down map to
        /// synthetic "prefix.C.ATM_Strike_Up"-style names. Keys use spaces to match the menu item
        /// text, while the symbols use underscores. Every synthetic name also gets a month so it
        /// can be displayed.
        /// </summary>
        void AddSpreadSymbolItem(Puzzle.Predefine.Domains.MixSymbolInfo mixSymbol)
        {
            string strDate = GlobalFunctions.ConvertMonthDisplay(mixSymbol.Month);

            string cAtmUp = $"{mixSymbol.MixSymbolPrefix}.C.ATM_Strike_Up";
            string cAtmDown = $"{mixSymbol.MixSymbolPrefix}.C.ATM_Strike_Down";

            string pAtmUp = $"{mixSymbol.MixSymbolPrefix}.P.ATM_Strike_Up";
            string pAtmDown = $"{mixSymbol.MixSymbolPrefix}.P.ATM_Strike_Down";

            monthCallPutValueToSymbol.Add(strDate + ".ATM", mixSymbol.Symbol);
            monthCallPutValueToSymbol.Add(strDate + ".C.ATM Strike Up", cAtmUp);
            monthCallPutValueToSymbol.Add(strDate + ".P.ATM Strike Up", pAtmUp);
            monthCallPutValueToSymbol.Add(strDate + ".C.ATM Strike Down", cAtmDown);
            monthCallPutValueToSymbol.Add(strDate + ".P.ATM Strike Down", pAtmDown);
            _monthBySymbol[cAtmUp] = mixSymbol.Month;
            _monthBySymbol[pAtmUp] = mixSymbol.Month;
            _monthBySymbol[cAtmDown] = mixSymbol.Month;
            _monthBySymbol[pAtmDown] = mixSymbol.Month;
            _monthBySymbol[mixSymbol.Symbol] = mixSymbol.Month;
            // These mix symbols are the list logged at the end of Initial.
            DefaultSymbols.Add(mixSymbol.Symbol);
        }

        public void InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> in_MenuInfos)
        {
            // C# lambdas cannot capture an in parameter, so the collection is copied to a local
            // first.
            var MenuInfos = in_MenuInfos;
            // Invoke blocks until the UI thread has added the items.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach(string key in monthToCallPutStrikeList.Keys)
                    {
                        // Items is the dictionary's own collection, so the three ATM entries below
                        // are appended into monthToCallPutStrikeList itself.
                        MenuInfos.Add(new SelectionMenuInfo { DisplayName = key, Items = monthToCallPutStrikeList[key], IsChecked = false });
                        MenuInfos.Last().Items.Add("ATM");
                        MenuInfos.Last().Items.Add("ATM Strike Up");
                        MenuInfos.Last().Items.Add("ATM Strike Down");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true, "InitializeSelectionMenuInfos");
                }
            });
        }

        /// <summary>
        /// IntervalType.Second picks the 1-second streams, and any other interval picks the minute
        /// streams. Symbols for which IsDefaultSymbol holds use the Greeks variants; the rest use
        /// plain 1-second or minute K data.
        /// </summary>
        public override void SubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if(intervalType == IntervalType.Second)
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"Sub1SecGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.Sub1SecGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                    return;
                }
                else
                {
                    WriteLog($"Sub1Sec symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.Sub1Sec(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                    return;
                }
            }
            else
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"SubMinGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.SubMinGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                    return;
                }
                else
                {
                    WriteLog($"SubMinK symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.SubMinK(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                    return;
                }
            }
        }

        /// <summary>
        /// The "Volatility" Greeks field is requested for symbols for which IsDefaultSymbol holds.
        /// The base call runs after either subscription.
        /// </summary>
        public override void SubRealTimeData(string symbol)
        {
            if (IsDefaultSymbol(symbol))
            {
                WriteLog($"SubGreeks symbol:[{symbol}]", false, "SubRealTimeData");
                QuoteService.SubGreeks(symbol, "Volatility");
            }
            else
            {
                WriteLog($"SubSymbol symbol:[{symbol}]", false, "SubRealTimeData");
                QuoteService.SubSymbol(symbol);
            }
            base.SubRealTimeData(symbol);
        }

        /// <summary>
        /// Mirrors SubHistoryData's choice of stream. QueryIndex is then advanced, so a later
        /// subscribe uses a fresh index: unsubscribing index 3 leaves 4 for the next request.
        /// </summary>
        public override void UnsubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Second)
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"UnSub1SecGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "UnsubHistoryData");
                    QuoteService.UnSub1SecGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
                else
                {
                    WriteLog($"UnSub1Sec symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "UnsubHistoryData");
                    QuoteService.UnSub1Sec(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
            }
            else
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"UnSubMinGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "UnsubHistoryData");
                    QuoteService.UnSubMinGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
                else
                {
                    WriteLog($"UnSubMinK symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "UnsubHistoryData");
                    QuoteService.UnSubMinK(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
            }
            historyInfo.QueryIndex++;
        }

        /// <summary>
        /// Mirrors SubRealTimeData, releasing the same stream before the base bookkeeping.
        /// </summary>
        public override void UnsubRealTimeData(string symbol)
        {
            if(IsDefaultSymbol(symbol))
            {
                QuoteService.UnSubGreeks(symbol, "Volatility");
                WriteLog($"UnSubGreeks symbol:[{symbol}]", false, "UnsubRealTimeData");
            }
            else
            {
                QuoteService.UnSubSymbol(symbol);
                WriteLog($"UnSubSymbol symbol:[{symbol}]", false, "UnsubRealTimeData");
            }
            base.UnsubRealTimeData(symbol);
        }

        /// <summary>
        /// The caller's tickSize is ignored. ATMStraddleDisplayType 1 gives 4, and any other value
        /// gives 2.
        /// </summary>
        public override void CreateChart(string chartName, int? tickSize = null)
        {
            if(QuikVolModule.GobalSetting.ATMStraddleDisplayType == 1)
            {
                base.CreateChart(chartName, 4);
            }
            else
            {
                base.CreateChart(chartName, 2);
            }
        }
    }
}
