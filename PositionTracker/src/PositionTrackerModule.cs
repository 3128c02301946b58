/*
 * Registers a Prism module that resolves platform services into static properties and adds a menu
 * entry that opens PositionTrackerView. It also builds and caches per-class month lists,
 * underlyings and expiration dates. OnInitialized must run first, because the static helpers read
 * SymbolInfoService and logManager without waiting for them. getSymbolMonthList splits a
 * dot-separated class-type key into three parts, looks up its class-type info and returns its
 * months. As a side effect it fills four shared static maps, using GetFirstSymbol to choose a
 * representative symbol. When the symbol info service reports an update, the module raises the
 * ready flag and broadcasts a tagged message.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using PositionTracker.ViewModels;
using PositionTracker.Views;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using TCoreAPI;

namespace PositionTracker
{
    public class PositionTrackerModule : IModule
    {
        private static readonly Guid guid = Guid.NewGuid();

        /// <summary>
        /// Maps the full class-type string given to getSymbolMonthList to the Underlying of a
        /// chosen symbol, or to "" when that underlying is empty.
        /// </summary>
        public static Dictionary<string, string> _mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// Maps each derived Underlying_F key to the class-type string it was built from; filled
        /// only by the futures branch of getSymbolMonthList.
        /// </summary>
        public static Dictionary<string, string> _mapFutToClassType = new Dictionary<string, string>();
        /// <summary>
        /// Holds "classType.month" keys from getSymbolMonthList and bare symbol keys from
        /// GetExpirationDate in one dictionary, so both kinds of key share a single namespace.
        /// </summary>
        public static Dictionary<string, string> _mapExpirationDate = new Dictionary<string, string>();
        /// <summary>
        /// Maps "classType.month" to the first symbol recorded for that month; later symbols for
        /// the same key are ignored.
        /// </summary>
        public static Dictionary<string, string> _mapMonthSymbol = new Dictionary<string, string>();
        /// <summary>
        /// Set to true only by the update handler and not cleared anywhere in this class.
        /// </summary>
        public static bool _isSymbolInfoReady = false;
        /// <summary>
        /// Set on the first OnInitialized call only; later service lookups go through this stored
        /// provider.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// Stays null until OnInitialized resolves it, and WriteLog returns early while it is null.
        /// </summary>
        public static ICommonLogs logManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike the other services, this one is reassigned on every OnInitialized call.
        /// </summary>
        public static IEventPlatformFactory EventPlatform
        {
            get;
            private set;
        }

        public static IRTDService RTDService { get; private set; }  

        public static IGobalSetting GobalSetting { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        public static IOrderService OrderService { get; private set; }


        /// <summary>
        /// Each service is resolved only while its static property is still null, so repeated
        /// initialization keeps the first instances. The menu entry is registered again on every
        /// call.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IMenuManagerFactory menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menuManager = menuFactory.FetchMenuManager(menuFactory.GetMainMenuName());
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();
            // The menu factory and EventPlatform use the provider passed in, but every resolution
            // below uses the stored one.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
                // Inside the null check, the handler is attached only once, and it stays bound to
                // the module instance that attached it.
                SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }
            if (QuoteService == null)
            {
                QuoteService = ContainerProvider.Resolve<IQuoteService>();
            }

            if (logManager == null)
            {
                logManager = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (RTDService == null)
            {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }
            if (GobalSetting == null)
            {
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();
            }
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            // Registers a 1000 by 600 window hosting PositionTrackerView, with account filtering
            // and symbol picker merging turned on.
            menuManager.UpdateMenuItem(MenuGroup.服務, (int)MenuGroupItems.風控登錄_1_服務, new MenuContext()
            {
                WindowTitle = "PositionTrackerView",
                Group = MenuGroup.服務,
                WidgetType = MenuGroupItems.風控登錄_1_服務,
                MenuGroupItemIndex = (int)MenuGroupItems.風控登錄_1_服務,
                ControlName = "PositionTrackerView",
                Width = 1000,
                Height = 600,
                MinWidth = 200,
                MinHeight = 200,
                RegionType = typeof(PositionTrackerView),
                MdiChildMaskRegionType = (MenuGroupItems.Other).ToString(),
                EnableFilterAccount = true,
                EnableSymbolPickerMerge = true,
                CheckSymbolPickerMerge = true
            });
        }

        /// <summary>
        /// Raises the flag before sending the tagged message, so receivers that check
        /// _isSymbolInfoReady already see true.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            _isSymbolInfoReady = true;
            Func.SendMessage(this, MessageType.MsgItem3, null, "PositionTracker_SymbolInfoUpdate");
        }

        /// <summary>
        /// Gates only level 1 messages in WriteLog.
        /// </summary>
        public static bool IsDebugMode = false;
  
        /// <summary>
        /// Maps nType 0, 2 and 3 to Info, Warn and Error with a module prefix, and nType 1 to an
        /// unprefixed Debug call that is written only when IsDebugMode is set. Any other value is
        /// dropped silently.
        /// </summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            if (logManager == null)
                return;
            switch (nType)
            {
                case 0:
                    logManager.Info($"[{nameof(PositionTrackerModule)}]" + strMsg);
                    break;
                case 1:
                    if (IsDebugMode)
                        logManager.Debug(strMsg);
                    break;
                case 2:
                    logManager.Warn($"[{nameof(PositionTrackerModule)}]" + strMsg);
                    break;
                case 3:
                    logManager.Error($"[{nameof(PositionTrackerModule)}]" + strMsg);
                    break;
            }
        }

        /// <summary>
        /// Splits the key into three dot-separated parts and gets month strings from the matching
        /// class-type info. Without a match, it falls back to derived lookups for three-part keys,
        /// and it returns an empty list for keys with any other part count.
        /// </summary>
        public static List<string> getSymbolMonthList(string sClassTypeInfo, bool TWFmerge = false)
        {
            List<string> monthList = new List<string>();
            
            string[] arr = sClassTypeInfo.Split('.');
            ClassTypeInfo ctf = null;
            if (arr.Length == 3)
                ctf = SymbolInfoService.GetClassTypeInfo(arr[1], arr[2], arr[0]);
            if (ctf != null)
            {
                // For these two codes, six-character months are always kept. Longer ones are added
                // only when TWFmerge is set, as the first six characters, a space, then characters
                // seven and eight, so "12345678" becomes "123456 78".
                if (arr[1] == "TWF" && arr[2] == "TXO")
                {
                    foreach (string month in ctf.MonthList)
                    {
                        if (month.Length == 6)
                            monthList.Add(month);
                        if (TWFmerge)
                        {
                            if (month.Length > 6)
                                monthList.Add(month.Substring(0, 6) + " " + month.Substring(6, 2));
                        }
                    }
                }
                else if (arr[1] == "TWF" && arr[2] == "MXF")
                {
                    foreach (string month in ctf.MonthList)
                    {
                        if (month.Length == 6)
                            monthList.Add(month);
                        if (TWFmerge)
                        {
                            if (month.Length > 6)
                                monthList.Add(month.Substring(0, 6) + " " + month.Substring(6, 2));
                        }
                    }
                }
                else
                    monthList = ctf.MonthList.ToList();

                // List.Remove drops only the first empty entry.
                if (monthList.Contains(""))
                    monthList.Remove("");

                // Any first part other than the SymbolType.期貨 name takes this path, which rewrites
                // _mapUnderlying on every call.
                if (arr[0] != SymbolType.期貨.ToString())
                {
                    // When the class type of the first symbol in the set is an index, the first
                    // month is dropped from the result.
                    if (ctf.SymbolInfoHashSet.First().ClassTypeInfo.IsIndex)
                        monthList.RemoveAt(0);

                    // If the chosen symbol contains ".000000", the last symbol in the set is tried
                    // instead. If that one contains it too, _mapUnderlying is left unchanged.
                    string fftf = GetFirstSymbol(ctf);
                    if (fftf.Contains(".000000"))
                        fftf = ctf.SymbolInfoHashSet.Last().Symbol;

                    if (!fftf.Contains(".000000"))
                    {
                        string underlying = Util.GetInstrumentInfo(fftf).Underlying;
                        if (!string.IsNullOrEmpty(underlying))
                            _mapUnderlying[sClassTypeInfo] = underlying;
                        else
                        {
                            // An empty underlying is still stored as "", so the key exists for
                            // later lookups.
                            Logger.Debug(nameof(PositionTrackerModule), $"[getSymbolMonthList] {fftf} --> underlying is null");
                            _mapUnderlying[sClassTypeInfo] = "";
                        }
                    }
                }
                else
                {
                    if (!_mapUnderlying.ContainsKey(sClassTypeInfo))
                    {
                        string fftf = GetFirstSymbol(ctf);

                        string underlying = Util.GetInstrumentInfo(fftf).Underlying;
                        // The Underlying_F of the first symbol becomes the first futures key and
                        // the starting point for the per-month keys derived below.
                        string symbol_tmp = Util.GetInstrumentInfo(fftf).Underlying_F;
                        _mapUnderlying[sClassTypeInfo] = underlying;

                        _mapFutToClassType[symbol_tmp] = sClassTypeInfo;

                        // The first month is paired with the first symbol's expiration date here,
                        // because inside the loop an already-known key skips its expiration entry.
                        string month_tmp = monthList[0];
                        string expirationDate = Util.GetExpirationDate(fftf);
                        // Dates shorter than eight characters are not stored, and the month symbol
                        // is kept only if none is recorded yet.
                        if (expirationDate.Length >= 8)
                        {
                            string sKey = string.Format("{0}.{1}", sClassTypeInfo, month_tmp);
                            _mapExpirationDate[sKey] = expirationDate;
                            if (!_mapMonthSymbol.ContainsKey(sKey))
                                _mapMonthSymbol[sKey] = fftf;
                        }

                        // first marks whether a key has been taken from a symbol yet, and nRc
                        // holds the list index of the month last matched.
                        bool first = true;
                        int nRc = 0;
                        foreach (string tmp in monthList)
                        {
                            try
                            {
                                // Spaces are removed so that merged entries such as "123456 78"
                                // compare against the unspaced month form.
                                string month = tmp.Replace(" ", "");
                                SymbolInfoBase sib = null;
                                // Option entries match by Month equality and by a class code
                                // containing the third key part. Other entries match when the
                                // symbol text contains both, and the first match in set order
                                // wins.
                                foreach (var item in ctf.SymbolInfoHashSet)
                                {
                                    if (item is OptionSymbolInfo oo)
                                    {
                                        if (oo.Month != month || !oo.ClassTypeInfo.Code.Contains(arr[2]))
                                            continue;
                                        sib = item;
                                        break;
                                    }
                                    else if (item.Symbol.Contains(month) && item.Symbol.Contains(arr[2]))
                                    {
                                        sib = item;
                                        break;
                                    }
                                }
                                // Months without a symbol are skipped without moving nRc, so the
                                // next replacement still starts from the last matched month.
                                if (sib == null)
                                    continue;

                                string symbol = sib.Symbol;
                                if (symbol != null)
                                {
                                    // The first matched symbol sets the futures key. Each later
                                    // key is derived by replacing the month last matched,
                                    // monthList[nRc] without spaces, with the current month.
                                    if (first)
                                    {
                                        symbol_tmp = Util.GetInstrumentInfo(symbol).Underlying_F;
                                        first = false;
                                    }
                                    else
                                    {
                                        // String.Replace swaps every occurrence: with
                                        // "F.AAA.111111", last month "111111" and current
                                        // "222222", the key becomes "F.AAA.222222". If the old
                                        // month is absent, the key stays the same, and the
                                        // ContainsKey check then skips it.
                                        symbol_tmp = symbol_tmp.Replace(monthList[nRc].Replace(" ", ""), month);
                                    }
                                    // IndexOf returns the first position of tmp, so a repeated
                                    // month string resolves to its earliest index.
                                    nRc = monthList.IndexOf(tmp);

                                    // Only new keys record an expiration date and month symbol, so
                                    // a key that matches the one stored before the loop adds
                                    // nothing.
                                    if (!_mapFutToClassType.ContainsKey(symbol_tmp))
                                    {
                                        _mapFutToClassType.Add(symbol_tmp, sClassTypeInfo);

                                        expirationDate = Util.GetExpirationDate(symbol);
                                        if (expirationDate.Length >= 8)
                                        {
                                            string sKey = string.Format("{0}.{1}", sClassTypeInfo, month);
                                            _mapExpirationDate[sKey] = expirationDate;
                                            if (!_mapMonthSymbol.ContainsKey(sKey))
                                                _mapMonthSymbol[sKey] = symbol;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure for one month is logged, and the loop goes on to the
                                // next month.
                                logManager.Error(nameof(PositionTrackerModule), ex);
                            }
                        }
                    } 
                }
            }
            else if (arr.Length == 3)
            {
                // Reached only for a three-part key with no class-type info. For an Options key on
                // TWF, the last character of the code selects the TXO months with more than six
                // characters that end in that character, reformatted with a space after the sixth
                // character; for "XYZ3", months ending in "3" are kept.
                if (arr[1] == "TWF" && arr[0] == "Options")
                {
                    string mix = arr[2].Substring(arr[2].Length - 1);
                    // A code that does not end in a digit yields no months here.
                    if (int.TryParse(mix, out int nMix) && nMix > 0)
                    {
                        ctf = SymbolInfoService.GetClassTypeInfo(arr[1], "TXO", arr[0]);
                        if (ctf != null)
                        {
                            foreach (string month in ctf.MonthList)
                            {
                                if (month.Length > 6)
                                {
                                    string tmix = month.Substring(month.Length - 1);
                                    if (mix == tmix)
                                    {
                                        if (mix != "O")
                                            monthList.Add(month.Substring(0, 6) + " " + month.Substring(6, 2));
                                        else
                                            monthList.Add(month);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (arr[1] == "TWF" && arr[0] == "Futures")
                {
                    // Same selection as the Options case, but the months are taken from the MXF
                    // class for a Futures key on TWF.
                    string mix = arr[2].Substring(arr[2].Length - 1);
                    if (int.TryParse(mix, out int nMix) && nMix > 0)
                    {
                        ctf = SymbolInfoService.GetClassTypeInfo(arr[1], "MXF", arr[0]);
                        if (ctf != null)
                        {
                            foreach (string month in ctf.MonthList)
                            {
                                if (month.Length > 6)
                                {
                                    string tmix = month.Substring(month.Length - 1);
                                    if (mix == tmix)
                                    {
                                        if (mix != "O")
                                            monthList.Add(month.Substring(0, 6) + " " + month.Substring(6, 2));
                                        else
                                            monthList.Add(month);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any other three-part key is retried with the SymbolType.現貨 name as the third
                    // argument, and that class's month list is returned as is.
                    ctf = SymbolInfoService.GetClassTypeInfo(arr[1], arr[2], SymbolType.現貨.ToString());
                    if (ctf != null)
                        monthList = ctf.MonthList;
                }
            }
            // An empty result is logged whichever branch produced it.
            if (monthList.Count == 0)
            {
                WriteLog($"{sClassTypeInfo} no list", (int)NLoggerLevel.Info);
            }
            return monthList;
        }

        /// <summary>
        /// The first request for a symbol asks the service and stores the answer. Later requests
        /// return the stored value, including a "classType.month" entry written by
        /// getSymbolMonthList if the key matches.
        /// </summary>
        public static string GetExpirationDate(string symbol)
        {
            if (!_mapExpirationDate.ContainsKey(symbol))
                _mapExpirationDate[symbol] = SymbolInfoService.GetExpirationDate(symbol);
            return _mapExpirationDate[symbol];
        }

        /// <summary>
        /// Caches the chosen symbol per "SymbolType,exchange code,class code" key.
        /// </summary>
        private static Dictionary<string, string> dict_first_symbol = new Dictionary<string, string>();
        /// <summary>
        /// Walks the symbol set in order and skips symbols that have a non-empty SetPRIADJ value,
        /// unless their third dot part is SSE or SZSE. The first remaining symbol is cached. If
        /// none qualifies, "" is returned uncached, so the next call scans again.
        /// </summary>
        public static string GetFirstSymbol(ClassTypeInfo classTypeInfo)
        {
            string symbol = "";
            try
            {
                string key = classTypeInfo.SymbolType + "," + classTypeInfo.ExchangeInfo.Code + "," +
                    classTypeInfo.Code;
                if (dict_first_symbol.TryGetValue(key, out symbol))
                    return symbol;
                // TryGetValue sets symbol to null on a miss, so it is reset to "" before the scan.
                symbol = "";

                foreach (var sym in classTypeInfo.SymbolInfoHashSet)
                {
                    string strPRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", sym.Symbol);
                    if (!string.IsNullOrEmpty(strPRIADJ))
                    {
                        string strEx = sym.Symbol.Split('.')[2];
                        if (strEx != "SSE" && strEx != "SZSE")
                            continue;
                    }
                    symbol = sym.Symbol;
                    dict_first_symbol[key] = symbol;
                    break;
                }
            }
            catch (Exception ex)
            {
                // On any exception, the first symbol in the set is returned without caching it.
                symbol = classTypeInfo.SymbolInfoHashSet.First().Symbol;
            }
            return symbol;
        }

        /// <summary>
        /// Registers no types with the container; the services used here are only resolved in
        /// OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
