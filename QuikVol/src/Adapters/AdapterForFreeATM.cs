/*
 * Adapts at-the-money straddle data for charting: it turns the option symbols of a type into month
 * menus, maps menu picks back to quote symbols, and subscribes to Greeks or plain quotes for each
 * symbol. Initial must run first, since it fills the month-to-strike lists, the key-to-symbol map,
 * the inherited _monthBySymbol map and DefaultSymbols, which all later lookups read. Spread
 * symbols are built as a header followed by two "TC."-prefixed leg symbols, and the same layout is
 * split apart again for expiry checks and display names. Spread settings sent to GreekServices are
 * kept in a list so that a display-type change can resend all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using QuikVol.Interfaces;
using QuikVol.Models;
using QuikVol.Utilities;
using QuikVol.ViewModels;
using M2UIControl.Enums;

namespace QuikVol.Adapters
{
    /// <summary>
    /// Default symbols are sent to the Greek subscription calls and other symbols to the plain
    /// quote calls; spread registration and the month menus share the maps built in Initial.
    /// </summary>
    class AdapterForFreeATM : AdapterBase, IATMChart, ISelectionMenu, ISpread
    {
        #region 欄位宣告區
        /// <summary>
        /// Keyed by the month display name; each value is the list of distinct strike strings
        /// (strike plus ADJ) for that month, with calls and puts sharing it, and the same
        /// collection later becomes a menu's Items.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<string>> monthToCallPutStrikeList;
        /// <summary>
        /// Maps a menu key "displayName.C|P.strike", or "displayName.&lt;ATM name&gt;" for the
        /// straddle itself, to the quote symbol; filled with Dictionary.Add, so a duplicate key
        /// throws.
        /// </summary>
        private readonly Dictionary<string, string> monthCallPutValueToSymbol;
        /// <summary>
        /// Every spread passed to EditSpreadSetting, in order, so UpdateDisplayType can resend them
        /// with a new formula suffix.
        /// </summary>
        private readonly List<SpreadInfo> spreadInfos;

        /// <summary>
        /// 0 means spread formulas get the "*A.WGT" suffix; any other value leaves the formula
        /// unweighted.
        /// </summary>
        private int _displayType;
        #endregion

        #region  建構子
        public AdapterForFreeATM(QuikVolViewModel vm, int displayType) : base(vm, "AdapterForFreeATM")
        {
            monthToCallPutStrikeList = new Dictionary<string, ObservableCollection<string>>();
            monthCallPutValueToSymbol = new Dictionary<string, string>();
            spreadInfos = new List<SpreadInfo>();
            _displayType = displayType;

            // Lets the view offer its adding button for this adapter.
            IsShowAddingButton = true;
        }
        #endregion

        #region 介面實作

        #region IMonthATM部分實作
        public override bool CheckSymbolExpired(string symbol, List<string> monthList, out string msg)
        {
            // Default (straddle) symbols are never reported as expired.
            if (IsDefaultSymbol(symbol))
            {
                msg = "";
                return false;
            }

            List<string> symbols;
            // For a spread, the first leg whose month is missing from monthList decides the
            // result, and msg names that leg.
            if (ParseSpreadSymbol(symbol, out symbols))
            {
                foreach (string oneSymbol in symbols)
                {
                    if (CheckSymbolExpiredInternal(oneSymbol, monthList, out msg))
                    {
                        WriteLog("Expired Spread Symbol: " + msg, false, "CheckSymbolExpired");
                        return true;
                    }
                }
            }
            else
            {
                // Plain symbols go straight to the single-symbol check, which also sets msg.
                return CheckSymbolExpiredInternal(symbol, monthList, out msg);
            }

            msg = "";
            return false;
        }

        /// <summary>
        /// 檢查商品是否過期, 一般商品修改為用seriesID+MXF判斷而不是用Symbol判斷
        /// </summary>
        /// <param name="symbol">商品名稱</param>
        /// <param name="monthList">月份群</param>
        /// <param name="msg">過期時為商品種類與月份</param>
        /// <returns>true-過期；false-沒過期</returns>
        private bool CheckSymbolExpiredInternal(string symbol, List<string> monthList, out string msg)
        {
            string[] tmp = symbol.Split('.');
            // Symbols with fewer than five dot segments are never treated as expired; segment 3 is
            // the variety and the month comes from the base class.
            if (tmp.Length > 4)
            {
                string varietyName = tmp[3];
                string month = GetSymbolMonth(symbol);
                // Weekly varieties add "W" plus the variety's third character, so month 202011
                // with a third character of '2' is looked up as "202011W2".
                if (GlobalFunctions.CheckVarietyIsTXWeek(varietyName))
                {
                    month += string.Format("W{0}", varietyName[2]);
                }

                if (!monthList.Contains(month))
                {
                    // msg carries variety and month, for example "<variety>.202011W2", for the
                    // caller to show.
                    msg = varietyName + "." + month;
                    return true;
                }
            }

            msg = "";
            return false;
        }

        private bool ParseSpreadSymbol(string symbol, out List<string> symbols)
        {
            // Only symbols starting with SPREAD_HEADER are split; anything else returns false with
            // an empty list.
            if (symbol.StartsWith(GlobalDefine.SPREAD_HEADER))
            {
                // Splitting on "TC." drops the leading "TC." from each leg, so piece 0 (the text
                // before the first "TC.") is skipped and each later piece gets the prefix back.
                string[] spreadSegments = symbol.Split(new string[] { "TC." }, StringSplitOptions.RemoveEmptyEntries);
                symbols = new List<string>();
                //橫跨兩個月的spread no, TC.FITX.F1.202011.14500.CALL.TXO.TC.FITX.F1.202012.14500.CALL.TXO
                for (int i = 1; i < spreadSegments.Length; i++)
                {
                    string spreadSymbol = "TC." + spreadSegments[i];
                    symbols.Add(spreadSymbol);
                }

                return true;
            }

            symbols = new List<string>();
            return false;
        }

        public string GetSymbolByKey(string key)
        {
            // An unknown key throws KeyNotFoundException, so keys must come from the menus built
            // in Initial.
            return monthCallPutValueToSymbol[key];
        }

        public void EditSpreadSetting(SpreadInfo spreadInfo)
        {
            try
            {
                // The spread is recorded before building its setting, so UpdateDisplayType resends
                // it even when this first send fails.
                if (!spreadInfos.Contains(spreadInfo))
                {
                    spreadInfos.Add(spreadInfo);
                }

                string suffix = _displayType == 0 ? "*A.WGT" : "";
                string symbolA = spreadInfo.SymbolA;
                string symbolB = spreadInfo.SymbolB;
                string formula;
                // Only SymbolA chooses the formula, with the strike-up token checked before
                // strike-down, and SymbolB gets the same rewrite; both legs then point at the
                // ".ATM" symbol while the formula picks the UP or DN mid field.
                if (spreadInfo.SymbolA.Contains(GlobalDefine.ATM_STRIKE_UP))
                {
                    formula = "((A.UPMID)+(B.UPMID))" + suffix;
                    symbolA = symbolA.Replace($".{GlobalDefine.ATM_STRIKE_UP}", ".ATM");
                    symbolB = symbolB.Replace($".{GlobalDefine.ATM_STRIKE_UP}", ".ATM");
                }
                else if (spreadInfo.SymbolA.Contains(GlobalDefine.ATM_STRIKE_DOWN))
                {
                    formula = "((A.DNMID)+(B.DNMID))" + suffix;
                    symbolA = symbolA.Replace($".{GlobalDefine.ATM_STRIKE_DOWN}", ".ATM");
                    symbolB = symbolB.Replace($".{GlobalDefine.ATM_STRIKE_DOWN}", ".ATM");
                }
                else
                {
                    formula = "((A.MID)+(B.MID))" + suffix;
                }
                // The spread's own symbol is built from the unrewritten legs, so it matches what
                // GetSpreadSymbol returns for the same SpreadInfo.
                SpreadSetting spreadSetting = new SpreadSetting
                {
                    Symbol = GetSpreadSymbol(spreadInfo),
                    SymbolA = symbolA,
                    SymbolB = symbolB,
                    Formula = formula
                };
                // Any failure here is only logged; callers are not told.
                GreekServices.EditSpread(spreadSetting);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "EditSpreadSetting");
            }
        }

        public void UpdateDisplayType(int displayType)
        {
            _displayType = displayType;
            // Each stored spread is rebuilt so its formula suffix follows the new display type.
            foreach (SpreadInfo info in spreadInfos)
            {
                EditSpreadSetting(info);
            }
        }

        public string GetSpreadSymbol(SpreadInfo spreadInfo)
        {
            // Header plus both leg symbols joined directly; ParseSpreadSymbol splits it back only
            // when each leg begins with "TC.".
            return GlobalDefine.SPREAD_HEADER + spreadInfo.SymbolA + spreadInfo.SymbolB;
        }

        /// <summary>
        /// get symbol name, such as 'May ATM C.I20.F1.P.12td0 + P.I20.F1.P.12td0'
        /// </summary>
        public override string GetSymbolDisplayName(string symbol, bool isHot, string suffix = "")
        {
            string str = "TC.";
            string[] separator = new string[] { str };
            // Pieces lack their "TC." prefix, so in a leg piece segment 2 is the variety and
            // segments from 5 on are the strike, one index lower than in the full symbol.
            string[] strArray = symbol.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            string symbolName;
            if (symbol.Contains(GlobalDefine.ATM_DISPLAY_NAME))
            {
                // Straddle names take the third piece as the symbol to look up; when its month is
                // known, the suffix is replaced by that piece's last dot segment with underscores
                // turned into spaces.
                symbol = "TC." + strArray[2];
                if (_monthBySymbol.TryGetValue(symbol, out string month))
                {
                    string monthDisplayName = GlobalFunctions.ConvertMonthDisplay(month);
                    strArray = strArray[2].Split('.');
                    suffix = strArray.Last().Replace('_', ' ');
                    symbolName = monthDisplayName;
                }
                else
                {
                    symbolName = symbol;
                }

                if (!string.IsNullOrEmpty(suffix))
                {
                    symbolName = symbolName + " " + suffix;
                }
            }
            else if (strArray.Length == 1)
            {
                // A single piece is a plain symbol; when its month is known and no suffix was
                // given, the ATM display name is used as the suffix.
                if (_monthBySymbol.TryGetValue(symbol, out string month))
                {
                    string monthDisplayName = GlobalFunctions.ConvertMonthDisplay(month);

                    if (string.IsNullOrEmpty(suffix))
                    {
                        suffix = GlobalDefine.ATM_DISPLAY_NAME;
                    }

                    symbolName = monthDisplayName;
                }
                else
                {
                    symbolName = symbol;
                }

                if (!string.IsNullOrEmpty(suffix))
                {
                    symbolName = symbolName + " " + suffix;
                }
            }
            else
            {
                // Otherwise pieces 1 and 2 are read as the call leg and the put leg of a spread.
                string[] query = strArray[1].Split('.');
                string[] strArray3 = strArray[2].Split('.');
                string sym1 = "TC." + strArray[1];
                string sym2 = "TC." + strArray[2];

                string query_ADJ = SymbolInfoService.GetADJ(sym1);
                string strArray3_ADJ = SymbolInfoService.GetADJ(sym2);

                // Each strike is the leg's segments from index 5 on, joined by dots, plus its ADJ
                // string from SymbolInfoService.
                string callStrike = string.Join(".", query.Skip(5)) + query_ADJ;
                string putStrike = string.Join(".", strArray3.Skip(5)) + strArray3_ADJ;
                if (_monthBySymbol.TryGetValue(sym1, out string month))
                {
                    string monthDisplayName = GlobalFunctions.ConvertMonthDisplay(month);
                    
                    // Weekly legs show as "<month>W<char> C.<call> + P.<put>", where char is the
                    // third character of the call leg's variety.
                    if (GlobalFunctions.CheckVarietyIsTXWeek(query[2]))
                    {
                        symbolName = string.Format("{0}W{1} C.{2} + P.{3}", monthDisplayName, query[2][2], callStrike, putStrike);
                    }
                    else
                    {
                        symbolName = monthDisplayName + " C." + callStrike + " + P." + putStrike;
                    }
                    
                }
                else
                {
                    // When the call leg's month is unknown, the raw symbol is shown unchanged.
                    symbolName = symbol;
                }
            }

            if (isHot)
            {
                // Hot symbols end in " *".
                symbolName += " *";
            }

            return symbolName;
        }

        public override void Initial(ClassTypeInfo typeInfo)
        {
            try
            {
                WriteLog(AdapterName + " start initializing", false, "Initial");

                // Month and strike lists are built before the spread items; both loop over the
                // same mix-symbol list, and any exception stops the rest of the setup and is only
                // logged.
                CreateMonthCallPutStrikeList(typeInfo);
                CreateSpreadSymbolList(typeInfo);

                WriteLog(string.Join(", ", DefaultSymbols), false, "Initial");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, "Initial");
            }
        }

        private void CreateMonthCallPutStrikeList(ClassTypeInfo typeInfo)
        {
            var mixSymbols = Utility.GetMixSymbolList(typeInfo);

            foreach (var mixSymbol in mixSymbols)
            {
                string displayName = GlobalFunctions.ConvertMonthDisplay(mixSymbol.Month);
                // Dictionary.Add throws if two mix symbols share a display name or if Initial runs
                // twice on one instance.
                monthToCallPutStrikeList.Add(displayName, new ObservableCollection<string>());
                _monthBySymbol[mixSymbol.MixSymbolPrefix] = mixSymbol.Month;
            }

            foreach (var symbolInfo in typeInfo.SymbolInfoHashSet.Cast<OptionSymbolInfo>())
            {
                string symbol = symbolInfo.Symbol ;
                string[] tmp = symbol.Split('.');
                // The first five segments form the mix-symbol prefix used to find the month,
                // segment 5 is the call/put marker, and segments from 6 on plus Adj make the
                // strike.
                string mixSymbolPrefix = string.Join(".", tmp.Take(5));
                string strike = string.Join(".", tmp.Skip(6)) + symbolInfo.Adj;
                string month;
                string displayName;
                // When the prefix is not a known mix symbol, the month falls back to segment 4,
                // with a "W" plus the variety's third character for weekly varieties.
                if (_monthBySymbol.TryGetValue(mixSymbolPrefix, out month))
                {
                    displayName = GlobalFunctions.ConvertMonthDisplay(month);
                }
                else
                {
                    //20200217修改成用seriesID判斷W商品
                    if (GlobalFunctions.CheckVarietyIsTXWeek(tmp[3]))
                    {
                        month = string.Format("{0}W{1}", tmp[4], tmp[3][2]);
                       
                    }
                    else
                    {
                        month = tmp[4];
                    }

                    // The display name comes from the same conversion as the mix-symbol months, so
                    // options of a known month land in that month's list.
                    displayName = GlobalFunctions.ConvertMonthDisplay(month);
                }

                // Each option symbol is mapped to its month so GetSymbolDisplayName can resolve it
                // later.
                _monthBySymbol[symbol] = month;

                if (!monthToCallPutStrikeList.ContainsKey(displayName))
                {
                    monthToCallPutStrikeList.Add(displayName, new ObservableCollection<string>());
                }

                // Calls and puts with the same strike add only one entry to the month list.
                if (!monthToCallPutStrikeList[displayName].Contains(strike))
                {
                    monthToCallPutStrikeList[displayName].Add(strike);
                }

                // The key joins display month, call/put marker and strike, so "<month>.C.<strike>"
                // and "<month>.P.<strike>" resolve to different symbols.
                monthCallPutValueToSymbol.Add(displayName + "." + tmp[5] + "." + strike, symbol);
            }
        }

        private void CreateSpreadSymbolList(ClassTypeInfo typeInfo)
        {
            // Reads the mix-symbol list again so each month also gets its straddle and
            // strike-up/strike-down entries.
            var mixSymbols = Utility.GetMixSymbolList(typeInfo);

            foreach (var mixSymbol in mixSymbols)
            {
                AddSpreadSymbolItem(mixSymbol);
            }
        }

        //目前支援的Spread: ATM(A), ATM Strike Up(B), ATM Strike Down(C)
        //A/B, A/C, B/C並不是有效的組合
        private void AddSpreadSymbolItem(MixSymbolInfo mixSymbol)
        {
            string displayName = GlobalFunctions.ConvertMonthDisplay(mixSymbol.Month);

            // All four built symbols use the mix-symbol prefix, a C or P marker and the strike-up
            // or strike-down token; the ATM variables hold the strike-up token.
            string callStrikeAtm = $"{mixSymbol.MixSymbolPrefix}.C.{GlobalDefine.ATM_STRIKE_UP}";
            string callStrikeDown = $"{mixSymbol.MixSymbolPrefix}.C.{GlobalDefine.ATM_STRIKE_DOWN}";
            string putStrikeAtm = $"{mixSymbol.MixSymbolPrefix}.P.{GlobalDefine.ATM_STRIKE_UP}";
            string putStrikeDown = $"{mixSymbol.MixSymbolPrefix}.P.{GlobalDefine.ATM_STRIKE_DOWN}";

            // These keys match the three entries that InitializeSelectionMenuInfos appends to each
            // month menu; the plain ATM entry has no call/put part.
            monthCallPutValueToSymbol.Add($"{displayName}.{GlobalDefine.ATM_DISPLAY_NAME}", mixSymbol.Symbol);
            monthCallPutValueToSymbol.Add($"{displayName}.C.{GlobalDefine.ATM_STRIKE_UP_DISPLAY_NAME}", callStrikeAtm);
            monthCallPutValueToSymbol.Add($"{displayName}.P.{GlobalDefine.ATM_STRIKE_UP_DISPLAY_NAME}", putStrikeAtm);
            monthCallPutValueToSymbol.Add($"{displayName}.C.{GlobalDefine.ATM_STRIKE_DOWN_DISPLAY_NAME}", callStrikeDown);
            monthCallPutValueToSymbol.Add($"{displayName}.P.{GlobalDefine.ATM_STRIKE_DOWN_DISPLAY_NAME}", putStrikeDown);

            // Registering the months here lets the built symbols and the straddle symbol resolve a
            // month in GetSymbolDisplayName.
            _monthBySymbol[callStrikeAtm] = mixSymbol.Month;
            _monthBySymbol[putStrikeAtm] = mixSymbol.Month;
            _monthBySymbol[callStrikeDown] = mixSymbol.Month;
            _monthBySymbol[putStrikeDown] = mixSymbol.Month;
            _monthBySymbol[mixSymbol.Symbol] = mixSymbol.Month;

            // The straddle symbol joins DefaultSymbols, and Initial logs that list once setup
            // finishes.
            DefaultSymbols.Add(mixSymbol.Symbol);
        }
        #endregion

        #region ISelectionMenu
        public void InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> in_MenuInfos)
        {
            ObservableCollection<SelectionMenuInfo> selectionMenuInfos = in_MenuInfos;

            // Invoke runs the block on the UI dispatcher and waits for it, since the collections
            // feed bound controls.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (string month in monthToCallPutStrikeList.Keys)
                    {
                        // Items is the dictionary's own strike collection, so the entries added
                        // below are added to that stored list each time this runs.
                        selectionMenuInfos.Add(new SelectionMenuInfo
                        {
                            DisplayName = month,
                            Items = monthToCallPutStrikeList[month],
                            IsChecked = false
                        });

                        // Adds the straddle, strike-up and strike-down entries after the strikes
                        // in each month menu.
                        selectionMenuInfos.Last().Items.Add(GlobalDefine.ATM_DISPLAY_NAME);
                        selectionMenuInfos.Last().Items.Add(GlobalDefine.ATM_STRIKE_UP_DISPLAY_NAME);
                        selectionMenuInfos.Last().Items.Add(GlobalDefine.ATM_STRIKE_DOWN_DISPLAY_NAME);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true, "InitializeSelectionMenuInfos");
                }
            });
        }
        #endregion

        #region 抽取資料行情
        public override void SubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            // Second intervals use the 1-second feeds and every other interval uses the minute
            // feeds; default symbols get the Greeks variants.
            if (intervalType == IntervalType.Second)
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"Sub1SecGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    // QueryIndex and PiecewiseKey are passed unchanged; the second argument is 0
                    // in all four calls.
                    QuoteService.Sub1SecGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
                else
                {
                    WriteLog($"Sub1Sec symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.Sub1Sec(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
            }
            else
            {
                if (IsDefaultSymbol(symbol))
                {
                    WriteLog($"SubMinGreeks symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.SubMinGreeks(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
                else
                {
                    WriteLog($"SubMinK symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}", false, "SubHistoryData");
                    QuoteService.SubMinK(symbol, 0, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
                }
            }
        }

        public override void SubRealTimeData(string symbol)
        {
            if (IsDefaultSymbol(symbol))
            {
                WriteLog("SubGreeks symbol:[" + symbol + "]", false, "SubRealTimeData");
                // Default symbols subscribe to the "Volatility" Greek field, others to plain
                // quotes; the base class is then given the symbol too.
                QuoteService.SubGreeks(symbol, "Volatility");
            }
            else
            {
                WriteLog("SubSymbol symbol:[" + symbol + "]", false, "SubRealTimeData");
                QuoteService.SubSymbol(symbol);
            }

            base.SubRealTimeData(symbol);
        }

        public override void UnsubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            // Mirrors SubHistoryData's choice of feed so the unsubscribe matches the earlier
            // subscribe.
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

            // Raised after unsubscribing, so the next subscription through this historyInfo
            // carries a different QueryIndex from the one just cancelled.
            ++historyInfo.QueryIndex;
        }

        public override void UnsubRealTimeData(string symbol)
        {
            if (IsDefaultSymbol(symbol))
            {
                // Uses the same Greek field name as SubRealTimeData, then lets the base class drop
                // the symbol.
                QuoteService.UnSubGreeks(symbol, "Volatility");
                WriteLog("UnSubGreeks symbol:[" + symbol + "]", false, "UnsubRealTimeData");
            }
            else
            {
                QuoteService.UnSubSymbol(symbol);
                WriteLog("UnSubSymbol symbol:[" + symbol + "]", false, "UnsubRealTimeData");
            }

            base.UnsubRealTimeData(symbol);
        }

        public override void CreateChart(string chartName, int? tickSize = null)
        {
            // The caller's tickSize is not used; display type 1 passes 4 and every other value
            // passes 2.
            if (QuikVolModule.GobalSetting.ATMStraddleDisplayType == 1)
            {
                base.CreateChart(chartName, 4);
            }
            else
            {
                base.CreateChart(chartName, 2);
            }
            
        }
        #endregion

        void ISelectionMenu.InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> selectionMenuInfos)
        {
            // The interface call passes the collection to the public method by readonly reference.
            InitializeSelectionMenuInfos(in selectionMenuInfos);
        }
        #endregion
    }
}
