/*
 * Builds and serves symbol metadata for a quote service. CreateSymbolInfoBase registers one symbol
 * code under a given ClassTypeInfo and ExchangeInfo. It fills the shared maps (allSymbolMap,
 * symbolClassInfoMap, dict_symbolKey_symbol, the HOT dictionaries and hotMonthHashSet) and the
 * class's month, underlying and strike lists, using MakeSymbolInfo to turn a code into a stock,
 * future or option info. The public lookups run inside UseReadLock on readerWriterLockSlim, and
 * SymbolLookup swaps that read lock for the write lock to cache symbols it discovers. The
 * remaining helpers read instrument data (expiry, point value, tick size, price-adjustment suffix)
 * through the quote API and TCoreAPI.Util, with the suffix cached per four-part prefix.
 */
namespace RenneTix
{
    using CommonServiceLocator;

    using Newtonsoft.Json.Linq;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using TCoreAPI;
    using static TCoreAPI.Util;

    /// <summary>
    /// 品項資訊服務
    /// </summary>
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 得到ClassTypeInfo存储的Key
        /// </summary>
        /// <param name="clissifyName"></param>
        /// <param name="exchangeCode"></param>
        /// <param name="classTypeInfoCode"></param>
        /// <param name="symbolType"></param>
        /// <returns></returns>
        private string GetClassTypeInfoKey(string clissifyName, string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            // The four parts are joined with '#', so ("A", "B", "C", "D") gives "A#B#C#D"; this
            // string is the key of exchangeCodeClassInfosMap read by GetClassTypeInfo.
            return clissifyName + "#" + exchangeCode + "#" + classTypeInfoCode + "#" + symbolType;
        }
        /// <summary>
        /// Both flags are sticky: once a call sets IsVirtual or IsIndex to true, later calls with
        /// other strings never clear it, and VirtualString keeps the first string that matched
        /// virtualKeywords.
        /// </summary>
        private void CheckVirtualAndIndex(ClassTypeInfo classInfo, string checkString)
        {
            if (classInfo.IsVirtual == false)
            {
                classInfo.IsVirtual = virtualKeywords.Contains(checkString);
                if (classInfo.IsVirtual)
                {
                    classInfo.VirtualString = checkString;
                }
            }
            if (classInfo.IsIndex == false)
            {
                classInfo.IsIndex = indexKeywords.Contains(checkString);
            }
        }

        /// <summary>
        /// 建立品項資訊基礎
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="name">name</param>
        private void CreateSymbolInfoBase(string code, string month, string name, ExchangeInfo exchangeInfo, ClassTypeInfo classInfo)
        {
            string symbolName = name;
            string shortName = TCoreAPI.Util.GetProductShowName3(code);

            // For futures codes, items[2] + "." + items[3] identifies the product. A code such as
            // "TC.F.A.B.C" seen under class HOT stores "C" under key "A.B" in
            // dict_fut_product_hot.
            if (code.StartsWith("TC.F"))
            {
                string[] items = code.Split('.');
                if (classInfo.Code == "HOT")
                {
                    if (items.Length > 4)
                    {
                        dict_fut_product_hot[items[2] + "." + items[3]] = items[4];
                    }
                }
                else if (classInfo.Code == "HOT2")
                {
                    if (items.Length > 4)
                    {
                        dict_fut_product_hot2[items[2] + "." + items[3]] = items[4];
                    }
                }
                else
                {
                    // Regular classes copy the value recorded for their product into HOT and HOT2
                    // only while those are still empty. The value is found only if the HOT or HOT2
                    // entry of the same product was registered by an earlier call, so call order
                    // matters.
                    if (items.Length > 3)
                    {
                        string varietyHw;
                        if (string.IsNullOrEmpty(classInfo.HOT) && dict_fut_product_hot.TryGetValue(items[2] + "." + items[3], out varietyHw))
                        {
                            classInfo.HOT = varietyHw;
                        }

                        string varietyHw2;
                        if (string.IsNullOrEmpty(classInfo.HOT2) && dict_fut_product_hot2.TryGetValue(items[2] + "." + items[3], out varietyHw2))
                        {
                            classInfo.HOT2 = varietyHw2;
                        }
                    }
                }



            }

            // Hk stock_deriv:code format: TC.O.HKFE.GHSI.20211229.C.23000,code can't add to classInfo,如HSI
            if (symbolCodeRegex.IsMatch(code) || code.StartsWith("TC.F2."))
            {
                // 加入加速參數字典
                string[] items = code.Split('.');
                // symbolClassInfoMap is keyed by the first four dot parts. A later call with the
                // same prefix replaces the class, and GetClassTypeInfoBySymbol reads this map.
                if (items.Length >= 4)
                {
                    string key = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);
                    symbolClassInfoMap[key] = classInfo;
                }

                // save 交易來源
                if (code.StartsWith("TC.O"))
                {
                    // Option codes are grouped under a five-part key for GetSymbolListBySymbolKey.
                    // For SSE and SZSE, the last adj.Length characters are cut from items[3], so
                    // with adj "X" a fourth part "ABCX" becomes "ABC" and the adjusted and plain
                    // contracts share one key.
                    if (items.Length >= 5)
                    {
                        var adj = GetADJ(code);

                        string ipcStrikePrice = items[3];

                        if (!string.IsNullOrEmpty(adj))
                        {
                            if (items[2] == "SSE" || items[2] == "SZSE")
                            {
                                ipcStrikePrice = ipcStrikePrice.Substring(0, ipcStrikePrice.Length - adj.Length);
                            }
                        }

                        string key = string.Format("{0}.{1}.{2}.{3}.{4}", items[0], items[1], items[2], ipcStrikePrice, items[4]);
                        // Each key holds a list of codes without duplicates, and registering the
                        // same code twice leaves the list unchanged.
                        if (!dict_symbolKey_symbol.ContainsKey(key))
                        {
                            dict_symbolKey_symbol[key] = new List<string>();
                        }
                        if (!dict_symbolKey_symbol[key].Contains(code))
                        {
                            dict_symbolKey_symbol[key].Add(code);
                        }
                    }
                }

                SymbolInfoBase v = null;
                // A code already in allSymbolMap is reused as is. Only a new code is built by
                // MakeSymbolInfo and has its name, virtual wrapper, class code and exchange set in
                // this branch.
                if (allSymbolMap.ContainsKey(code))
                    v = allSymbolMap[code];
                else
                {
                    string exchange;
                    string classType;
                    allSymbolMap.Add(code, MakeSymbolInfo(code, month, out exchange, out classType));
                    v = allSymbolMap[code];
                    v.Name = name;
                    // For a virtual class, the real settlement info stays in the map under the
                    // code, and its virtual wrapper is added under the wrapper's own Symbol. From
                    // here on v is the wrapper, so the wrapper is what gets attached to classInfo
                    // below.
                    if (classInfo.IsVirtual)
                    {
                        SettlementSymbolInfo settlementInfo = v as SettlementSymbolInfo;
                        if (settlementInfo != null)
                        {
                            v = settlementInfo.CreateVirtualSettlementSymbolInfo(classInfo.VirtualString);
                            allSymbolMap.Add(v.Symbol, v);
                        }
                    }
                    // 判斷虛線月歸屬
                    VirtualSettlementSymbolInfo VsSymbolInfo = v as VirtualSettlementSymbolInfo;
                    // hotMonthHashSet stores the real symbol behind a virtual symbol whose
                    // VirtualString contains "HOT"; IsHot answers from this set.
                    if ((VsSymbolInfo != null) && (classInfo.VirtualString.Contains("HOT")) && (!hotMonthHashSet.Contains(VsSymbolInfo.SymbolInfo.Symbol)))
                    {
                        hotMonthHashSet.Add(VsSymbolInfo.SymbolInfo.Symbol);
                    }

                    // For classes that are neither index nor virtual, the shared classInfo.Code is
                    // overwritten with the class part parsed from the code, with the ADJ suffix
                    // already stripped for options.
                    if (!classInfo.IsIndex && !classInfo.IsVirtual)
                    {
                        classInfo.Code = classType;
                    }
                    // For spread exchanges, or a stock source whose code names the other of SSE
                    // and SZSE, the symbol gets a copy of exchangeInfo with Code set to the parsed
                    // exchange, and the shared exchangeInfo stays unchanged. The copy is shallow:
                    // its dictionary values and class entries are the same instances. In every
                    // other case the shared exchangeInfo.Code itself is set to the parsed
                    // exchange.
                    if (exchangeInfo.Code.Contains("_SPREAD") || (exchangeInfo.ClissifyName == Stock_Symbol_Source && ((exchangeInfo.Code == "SSE" && exchange == "SZSE") || (exchangeInfo.Code == "SZSE" && exchange == "SSE"))))
                    {
                        ExchangeInfo exChange = new ExchangeInfo();
                        exChange.Code = exchangeInfo.Code;
                        exChange.ClissifyName = exchangeInfo.ClissifyName;
                        exChange.Name = exchangeInfo.Name;
                        exChange.SymbolType = exchangeInfo.SymbolType;
                        exChange.OriCode = exchangeInfo.OriCode;

                        foreach (var key in exchangeInfo.ClassTypeDictionary.Keys)
                        {
                            exChange.ClassTypeDictionary[key] = exchangeInfo.ClassTypeDictionary[key];
                        }
                        foreach (var cls in exchangeInfo.ClassTypeInfoHashSet)
                        {
                            exChange.ClassTypeInfoHashSet.Add(cls);
                        }
                        exChange.Code = exchange;
                        if (v.ExchangeInfo == null)
                        {
                            v.ExchangeInfo = exChange;
                        }
                    }
                    else
                    {
                        exchangeInfo.Code = exchange;
                    }
                }

                // The class and the exchange take the symbol type of whichever symbol was
                // registered last.
                classInfo.SymbolType = v.SymbolType;
                exchangeInfo.SymbolType = v.SymbolType;
                // The tradable time is fetched only once per class, from the first symbol that has
                // a Symbol set.
                if (string.IsNullOrEmpty(classInfo.TradableTime) && !string.IsNullOrEmpty(v.Symbol))
                {
                    classInfo.TradableTime = TCoreAPI.Util.GetSingleInstrumentInfo("3", v.Symbol);
                }
                if (v.ExchangeInfo == null)
                {
                    v.ExchangeInfo = exchangeInfo;
                }

                //如果已經存在的ClassificationsGroupInfo的Code是HOT開頭的，需要替換為具體的合約分類，避免快照數據異常。
                if (v.ClassTypeInfo == null || v.ClassTypeInfo.Code.StartsWith("HOT"))
                {
                    v.ClassTypeInfo = classInfo;
                }

                // SymbolInfoDictionary is keyed by the code passed in, so for a virtual class that
                // code maps to the virtual wrapper rather than the real info.
                classInfo.SymbolInfoHashSet.Add(v);
                classInfo.SymbolInfoDictionary[code] = v;
                SettlementSymbolInfo settlement = v as SettlementSymbolInfo;
                if (settlement != null)
                {
                    string tmpMonth = settlement.Month;
                    if (code.StartsWith("TC.F"))
                    {
                        // Weekly contracts take their month from the last 8 characters of the
                        // name, with the week marker moved to the end. A name ending in "W2202403"
                        // gives "202403" + "W2" = "202403W2". W1 is tested first, so a name
                        // containing both W1 and W2 is treated as W1. Names of 8 characters or
                        // fewer keep the settlement month.
                        if (name.Contains("W1") || name.Contains("W2") || name.Contains("W3") || name.Contains("W4") || name.Contains("W5"))
                        {
                            if (name.Length > 8)
                            {
                                string yyyyMM = name.Substring(name.Length - 8, 8);
                                if (name.Contains("W1"))
                                {
                                    yyyyMM = yyyyMM.Replace("W1", "");
                                    tmpMonth = yyyyMM + "W1";
                                }
                                else if (name.Contains("W2"))
                                {
                                    yyyyMM = yyyyMM.Replace("W2", "");
                                    tmpMonth = yyyyMM + "W2";
                                }
                                else if (name.Contains("W3"))
                                {
                                    yyyyMM = yyyyMM.Replace("W3", "");
                                    tmpMonth = yyyyMM + "W3";
                                }
                                else if (name.Contains("W4"))
                                {
                                    yyyyMM = yyyyMM.Replace("W4", "");
                                    tmpMonth = yyyyMM + "W4";
                                }
                                else if (name.Contains("W5"))
                                {
                                    yyyyMM = yyyyMM.Replace("W5", "");
                                    tmpMonth = yyyyMM + "W5";
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(tmpMonth))
                    {
                        // MonthList, UnderlyingList and UnderlyingFList each get one entry per new
                        // month, added together, so the same index refers to the same month. A
                        // repeated month adds nothing.
                        if (!classInfo.MonthList.Contains(tmpMonth))
                        {
                            //月份存在於settlement裡面，並且Label希望我能紀錄下來讓他們產生報價表
                            classInfo.MonthList.Add(tmpMonth);

                            var Underlying = TCoreAPI.Util.GetUnderlying(v.Symbol);
                            var UnderlyingF = TCoreAPI.Util.GetUnderlying_F(v.Symbol);

                            classInfo.UnderlyingList.Add(Underlying);
                            classInfo.UnderlyingFList.Add(UnderlyingF);
                        }
                    }
                }
                //如果是期貨Symbol
                FutureSymbolInfo future = v as FutureSymbolInfo;
                if (future != null)
                {
                    // IsIndex is only ever set to true on a future here, never cleared.
                    if (classInfo.IsIndex)
                    {
                        future.IsIndex = true;
                    }
                }
                //如果是選擇權Symbol
                OptionSymbolInfo option = v as OptionSymbolInfo;
                if (option != null)
                {
                    // For SSE and SZSE options with a non-empty SetPRIADJ value, the adjustment
                    // text is appended to the strike, so adjusted and plain contracts are listed
                    // as distinct strikes. StrikeList keeps each string once.
                    string sOP = option.Strike;
                    string sPRIADJ;
                    sPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", option.Symbol);
                    try
                    {
                        if (!string.IsNullOrEmpty(sPRIADJ))
                        {
                            string sEX = "";
                            string[] items2 = option.Symbol.Split('.');
                            if (items2.Length > 2)
                            {
                                sEX = items2[2];
                            }
                            if (sEX == "SSE" || sEX == "SZSE")
                            {
                                sOP = sOP + sPRIADJ;
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        _logManager.Error(this, error);
                    }

                    if (!classInfo.StrikeList.Contains(sOP))
                    {
                        classInfo.StrikeList.Add(sOP);
                    }
                }

                // Names and TradeSymbol are set on every call, including for symbols that already
                // existed, so the latest name and instrument lookup win.
                v.SymbolName = symbolName;
                v.ShortName = shortName;
                var instrument = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", code);
                v.TradeSymbol = instrument;
            }
        }

        /// <summary>
        /// The list is returned as a copy taken under a lock on the dictionary, so callers cannot
        /// change the stored list. An unknown key gives an empty list, not null.
        /// </summary>
        public List<string> GetSymbolListBySymbolKey(string symbolKey)
        {
            lock (dict_symbolKey_symbol)
            {
                if (dict_symbolKey_symbol.ContainsKey(symbolKey))
                {
                    return dict_symbolKey_symbol[symbolKey].ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// A response without the row separator, including an empty one, becomes a single-row array
        /// holding the whole string.
        /// </summary>
        private string[] GetRows(string response)
        {
            // 判斷後分割
            if (response.Contains(TCORE_ROWS_SPLIT_CHAR))
            {
                return response.Split(TCoreRowsSplitCharArray, StringSplitOptions.None);
            }
            return new string[] { response };
        }

        /// <summary>
        /// The rows are read lazily. Rows without the column separator are skipped, and only the
        /// first two columns of a row are yielded.
        /// </summary>
        private IEnumerable<Tuple<string, string>> GetRowData(string[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // 判斷後分割
                if (row.Contains(TCORE_COLUMNS_SPLIT_CHAR))
                {
                    var columns = row.Split(TCoreColumnsSplitCharArray, StringSplitOptions.None);
                    yield return Tuple.Create(columns[0], columns[1]);
                }
            }
        }

        /// <summary>
        /// 由Symbol製作出SymbolInfoBase
        /// </summary>
        /// <param name="symbolCode">商品Code</param>
        /// <param name="exchange">交易所代碼</param>
        /// <param name="classType">屬於哪一個商品類別</param>
        /// <returns>返回一個SymbolInfoBase</returns>
        private SymbolInfoBase MakeSymbolInfo(string symbolCode, string month, out string exchange, out string classType)
        {
            exchange = string.Empty;
            classType = string.Empty;
            // A code must have at least three parts: part 1 picks the type and part 2 is the
            // exchange. Types S, F, F2 and O are known, and any other value returns null with
            // exchange and classType left empty.
            string[] symbol_parts = symbolCode.Split(TCoreSymbolSplitCharArray, StringSplitOptions.None);
            SymbolInfoBase v = null;
            switch (symbol_parts[1])
            {
                case "S":
                    v = SymbolInfoBase.CreateSymbolInfo(SymbolType.Stock);
                    break;
                case "F":
                    v = SymbolInfoBase.CreateSymbolInfo(SymbolType.Future);
                    break;
                case "O":
                    v = SymbolInfoBase.CreateSymbolInfo(SymbolType.Option);
                    break;
                case "F2":
                    v = SymbolInfoBase.CreateSymbolInfo(SymbolType.Future);
                    break;
                default:
                    break;
            }
            if (v == null)
            {
                return null;
            }
            v.Symbol = symbolCode;
            exchange = symbol_parts[2];
            // Part 3 becomes the class type and, for futures, the ContractID. For options a
            // trailing ADJ suffix is removed from the class type only, so the ContractID of a
            // future is never trimmed.
            if (symbol_parts.Length > 3)
            {
                classType = symbol_parts[3];

                if (symbolCode.StartsWith("TC.O"))
                {
                    //添加ADJ逻辑
                    var adj = GetADJ(symbolCode);
                    if (!string.IsNullOrEmpty(adj) && classType.EndsWith(adj))
                    {
                        classType = classType.Substring(0, classType.Length - adj.Length);
                    }
                }

                FutureSymbolInfo f = v as FutureSymbolInfo;
                if (f != null)
                {
                    f.ContractID = symbol_parts[3];
                }
            }

            // Part 4 is taken as the month when it parses as an int, or when its text before '^'
            // does, so "202403^1" gives "202403". Text that is not numeric, or too long for an
            // int, leaves Month unset.
            SettlementSymbolInfo s = v as SettlementSymbolInfo;
            if (s != null)
            {
                if (symbol_parts.Length > 4)
                {
                    int iMonth = 0;
                    if (int.TryParse(symbol_parts[4], out iMonth))
                    {
                        s.Month = symbol_parts[4];
                    }
                    else if (int.TryParse(symbol_parts[4].Split('^')[0], out iMonth))
                    {
                        s.Month = symbol_parts[4].Split('^')[0];
                    }
                }
                // A non-empty month argument replaces the parsed month of an option. Parts 6
                // onward are joined back with '.', so parts [TC, O, SSE, ABCX, 202403, C, 1, 5]
                // with adj "X" give class type ABC, month 202403, a call and strike "1.5".
                OptionSymbolInfo o = v as OptionSymbolInfo;
                if (o != null)
                {
                    if (!string.IsNullOrEmpty(month))
                    {
                        o.Month = month;
                    }
                    if (symbol_parts.Length > 6)
                    {
                        o.Strike = string.Empty;
                        for (int i = 6; i < symbol_parts.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(o.Strike))
                            {
                                o.Strike += ".";
                            }
                            o.Strike += symbol_parts[i];
                        }
                    }
                    if (symbol_parts.Length > 5)
                    {
                        // Only "C" and "P" map to Call and Put, and any other fifth part gives
                        // Unknown. With five or fewer parts, CallPutType is not set here.
                        switch (symbol_parts[5])
                        {
                            case "C":
                                o.CallPutType = CallPutTypeEnum.Call;
                                break;
                            case "P":
                                o.CallPutType = CallPutTypeEnum.Put;
                                break;
                            default:
                                o.CallPutType = CallPutTypeEnum.Unknown;
                                break;
                        }
                    }
                }
            }
            return v;
        }

        public SymbolInfoBase GetSymbolInfo(string symbol)
        {
            return UseReadLock(() =>
            {
                // Null or empty input returns null, and a symbol already in allSymbolMap is
                // returned directly. Otherwise a new info is built from a name found through the
                // quote API or the ogs_symbols fallback. That info is not added to allSymbolMap,
                // so every later call builds it again.
                if (string.IsNullOrEmpty(symbol))
                {
                    return null;
                }

                if (allSymbolMap.ContainsKey(symbol))
                {
                    return allSymbolMap[symbol];
                }
                if (allSymbolMap.TryGetValue(symbol, out var val))
                {
                    return val;
                }
                string name = _quoteApi.GetSymbolName(symbol);
                if (string.IsNullOrEmpty(name))
                {
                    // When the quote API has no name, the first ogs_symbols entry contained in the
                    // symbol decides. Skew symbols (.cskew or .pskew) are named from part 3 plus
                    // the entry with dots turned into dashes. Other matches are named from their
                    // class, and the method returns null if that class is not registered.
                    foreach (string ogs_symbol in ogs_symbols)
                    {
                        if (symbol.Contains(ogs_symbol))
                        {
                            string[] symbol_parts = symbol.Split('.');
                            if (symbol.Contains(".cskew") || symbol.Contains(".pskew"))
                            {
                                name = symbol_parts[3] + " " + ogs_symbol.Replace('.', '-');
                                break;
                            }

                            string symbolName = TCoreAPI.Util.GetSymbolName(
                                $"{symbol_parts[0]}.{symbol_parts[1]}.{symbol_parts[2]}.{symbol_parts[3]}");

                            // Part 1 "O" looks up an option class, and any other value looks up a
                            // future class.
                            var classType = GetClassTypeInfo(symbol_parts[2], symbol_parts[3], (symbol_parts[1] == "O") ? SymbolType.Option.ToString() : SymbolType.Future.ToString());
                            if (classType != null)
                            {
                                name = classType.Name + " " + ogs_symbol.Replace('.', '-');
                                break;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                string exchange;
                string classType2;
                SymbolInfoBase symbolInfo = this.MakeSymbolInfo(symbol, "", out exchange, out classType2);
                symbolInfo.Name = name;
                symbolInfo.ShortName = TCoreAPI.Util.GetProductShowName3(symbol);
                // The ExchangeInfo and ClassTypeInfo attached here are new objects holding only a
                // code, not the registered instances from CreateSymbolInfoBase.
                symbolInfo.ExchangeInfo = new ExchangeInfo();
                symbolInfo.ExchangeInfo.Code = exchange;
                symbolInfo.ClassTypeInfo = new ClassTypeInfo();
                symbolInfo.ClassTypeInfo.Code = classType2;
                symbolInfo.SymbolName = name;
                if (symbol.Contains(".SSE") || symbol.Contains(".SZSE"))
                {
                    var instrument = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", symbol);
                    symbolInfo.TradeSymbol = instrument;
                }
                return symbolInfo;
            });
        }

        public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString)
        {
            return UseReadLock(() =>
            {
                SymbolLookupStruct str = new SymbolLookupStruct();
                str.PageIndex = pageIndex;
                // The request string is "page||count||filter". For example, page 2, count 50 and
                // filter "AB" give "2||50||AB".
                string args = string.Format("{0}||{1}||{2}", pageIndex.ToString(), getCount.ToString(), filterString);
                try
                {
                    TCoreAPI.Logger.Debug(this, $"[SymbolLookup] start SymbolLookup {args}");
                    var objs = Quote.SymbolLookup(_quoteApi, 0, args);
                    TCoreAPI.Logger.Debug(this, $"[SymbolLookup] end SymbolLookup {args}");

                    // The first element of the reply is the total count. A non-numeric value
                    // throws, which the outer catch logs, returning a result that only has
                    // PageIndex set. An empty reply is logged and returns without symbols.
                    if (objs.Count == 0)
                    {
                        _logManager.Debug($"ISymbolInfoServiceSymbolLookup() count is 0, parameters = {args}", 1348, nameof(SymbolLookup), "C:\\Projects\\MDIPrismFramework\\05.Services\\RenneTix\\SymbolInfoService.cs");
                    }
                    else
                    {
                        int totalCount;
                        if (int.TryParse(objs[0], out totalCount))
                        {
                            str.TotalCount = totalCount;
                        }
                        else
                        {
                            throw new Exception("totalCount parse fail");
                        }
                    }

                    // The reply's entries after the count are read until getCount symbols are
                    // collected, so a getCount of zero or less returns no symbols. Entries without
                    // a comma are skipped.
                    for (int k = 1; k < objs.Count && str.SymbolList.Count < getCount; k++)
                    {
                        string value = objs[k];
                        if (value.Contains(","))
                        {
                            string[] symbolkeyValue = value.Split(',');
                            string symbolKey = symbolkeyValue[0];
                            _logManager.Debug($"ISymbolInfoServiceSymbolLookup() symbol = {symbolkeyValue[0]}, name = {symbolkeyValue[1]}", 1372, nameof(SymbolLookup), "C:\\Projects\\MDIPrismFramework\\05.Services\\RenneTix\\SymbolInfoService.cs");

                            bool isVirtualTag = false;
                            string virtualString = string.Empty;
                            // A key containing any virtual keyword takes its name from the quote
                            // API, not from the name column of the reply.
                            foreach (var virtualKeyword in virtualKeywords)
                            {
                                if (symbolKey.Contains(virtualKeyword))
                                {
                                    isVirtualTag = true;
                                    break;
                                }
                            }
                            // Cached symbols are returned as stored, but only if they have a
                            // non-empty Name.
                            if (allSymbolMap.ContainsKey(symbolKey))
                            {
                                if (!string.IsNullOrEmpty(allSymbolMap[symbolKey].Name))
                                {
                                    str.SymbolList.Add(allSymbolMap[symbolKey]);
                                }
                            }
                            else
                            {
                                VirtualSettlementSymbolInfo virtualSymbolInfo = null;

                                string name;
                                    name = isVirtualTag ? _quoteApi.GetSymbolName(symbolKey) : symbolkeyValue[1];

                                string exchange;
                                string classType;
                                SymbolInfoBase symbolInfo = MakeSymbolInfo(symbolKey, "", out exchange, out classType);
                                symbolInfo.Name = symbolkeyValue.Length > 1 ? name : symbolKey;
                                symbolInfo.ShortName = TCoreAPI.Util.GetProductShowName3(symbolKey); ;
                                symbolInfo.ExchangeInfo = new ExchangeInfo();
                                symbolInfo.ExchangeInfo.Code = exchange;
                                symbolInfo.ClassTypeInfo = new ClassTypeInfo();
                                symbolInfo.ClassTypeInfo.Code = classType;
                                symbolInfo.SymbolName = name;

                                if (symbolKey.Contains(".SSE") || symbolKey.Contains(".SZSE"))
                                {
                                    var instrument = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", symbolKey);
                                    symbolInfo.TradeSymbol = instrument;
                                }

                                if (!string.IsNullOrEmpty(symbolInfo.Name))
                                {
                                    str.SymbolList.Add(symbolInfo);
                                }
                                // Adding to allSymbolMap needs the write lock. The read lock taken
                                // by UseReadLock is released first, because the write lock cannot
                                // be entered while this thread holds a read lock. Later loop
                                // iterations then run with only the write lock, entered and
                                // released per new symbol, and UseReadLock's finally finds no read
                                // lock to release.
                                try
                                {
                                    if (readerWriterLockSlim.IsReadLockHeld)
                                    {
                                        readerWriterLockSlim.ExitReadLock();
                                    }
                                    readerWriterLockSlim.EnterWriteLock();

                                    allSymbolMap.Add(symbolInfo.Symbol, symbolInfo);
                                    if (virtualSymbolInfo != null)
                                    {
                                        allSymbolMap.Add(virtualSymbolInfo.Symbol, virtualSymbolInfo);
                                    }
                                }
                                catch (Exception error)
                                {
                                    _logManager.Error(this, error);
                                }
                                finally
                                {
                                    readerWriterLockSlim.ExitWriteLock();
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    _logManager.Error($"[{_shortID}] {nameof(RenneTix)} {nameof(SymbolLookup)}[{0} {args}] Exception[{err.ToString()}]", 1458, nameof(SymbolLookup), "C:\\Projects\\MDIPrismFramework\\05.Services\\RenneTix\\SymbolInfoService.cs");
                }
                return str;
            });


        }
        public List<ExchangeInfo> GetAllExchangeInfos()
        {
            return UseReadLock(() =>
            {
                List<ExchangeInfo> exchangeInfoList = new List<ExchangeInfo>();
                // The exchange lists of all symbol types are flattened into one new list.
                foreach (var exchangeInfos in symbolTypeExchangeInfosMap.Values)
                {
                    foreach (var exchangeInfo in exchangeInfos)
                    {
                        exchangeInfoList.Add(exchangeInfo);
                    }
                }
                return exchangeInfoList;
            });
        }
        public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType)
        {
            return UseReadLock(() =>
            {
                // SymbolType.All returns every exchange. A type with no entry returns null rather
                // than an empty list, and a known type returns a copy of its list.
                if (symbolType == SymbolType.All)
                {
                    return GetAllExchangeInfos();
                }
                if (symbolTypeExchangeInfosMap.ContainsKey(symbolType))
                {
                    return symbolTypeExchangeInfosMap[symbolType].ToList();
                }
                return null;
            });
        }

        public List<ClassTypeInfo> GetAllClassInfos()
        {
            return UseReadLock(() =>
            {
                // The class lists of all symbol types are flattened into one new list.
                List<ClassTypeInfo> classTypeInfoList = new List<ClassTypeInfo>();
                foreach (var classInfos in symbolTypeClassInfosMap.Values)
                {
                    foreach (var classInfo in classInfos)
                    {
                        classTypeInfoList.Add(classInfo);
                    }
                }
                return classTypeInfoList;
            });

        }
        public List<ClassTypeInfo> GetClassInfos(SymbolType symbolType)
        {
            return UseReadLock(() =>
            {
                // SymbolType.All returns every class. A type with no entry returns null, and a
                // known type returns a copy of its list.
                if (symbolType == SymbolType.All)
                {
                    return GetAllClassInfos();
                }
                if (symbolTypeClassInfosMap.ContainsKey(symbolType))
                {
                    return symbolTypeClassInfosMap[symbolType].ToList();
                }
                return null;
            });
        }

        /// <summary>
        /// The lambda runs under a read lock. The lock is entered only when this thread does not
        /// already hold one, so a nested call does not enter a second read lock. Any exception is
        /// logged and rethrown, and the finally releases the read lock only if this thread still
        /// holds it.
        /// </summary>
        private T UseReadLock<T>(Func<T> func)
        {
            try
            {
                if (!readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.EnterReadLock();
                }
                return func();
            }
            catch (Exception error)
            {
                _logManager.Error(this, error);
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }


        public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            // Returns the class registered under the key built from the exchange, class code and
            // symbol type, or null when there is none.
            return UseReadLock(() =>
            {
                string key = GetClassTypeInfoKey(exchangeCode, classTypeInfoCode, symbolType);
                if (exchangeCodeClassInfosMap.ContainsKey(key))
                {
                    return exchangeCodeClassInfosMap[key];
                }
                return null;
            });

        }


        public ClassTypeInfo GetClassTypeInfo(string clissifyName, string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            // Same lookup as the overload above, with the classify name as the first key part; it
            // returns null when the key is absent.
            return UseReadLock(() =>
            {
                string key = GetClassTypeInfoKey(clissifyName, exchangeCode, classTypeInfoCode, symbolType);
                if (exchangeCodeClassInfosMap.ContainsKey(key))
                {
                    return exchangeCodeClassInfosMap[key];
                }
                return null;
            });

        }

        /// <summary>
        /// Reads symbolClassInfoMap without taking the read lock. "TC.F.EX.PRD.202403" is looked up
        /// as "TC.F.EX.PRD", and a symbol with fewer than four dot parts returns null.
        /// </summary>
        public ClassTypeInfo GetClassTypeInfoBySymbol(string symbol)
        {
            string[] items = symbol.Split('.');
            if (items.Length >= 4)
            {
                string key = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);
                if (symbolClassInfoMap.ContainsKey(key))
                {
                    return symbolClassInfoMap[key];
                }
                return null;
            }
            return null;
        }

        public bool IsHot(SymbolInfoBase symbolInfoBase)
        {
            // True only for real symbols recorded when a HOT virtual symbol was registered; the
            // virtual symbol's own code is not in the set.
            return UseReadLock(() =>
            {
                return hotMonthHashSet.Contains(symbolInfoBase.Symbol);
            });
        }


        /// <summary>
        /// 得到到期日
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public DateTime GetExpirationDateByDateTime(string symbol)
        {
            int dataTimeInt;
            // The quote API date is read as a yyyyMMdd integer, so 20240315 gives year 2024, month
            // 3 and day 15. A non-numeric value returns default(DateTime), and an impossible month
            // or day makes the DateTime constructor throw.
            if (int.TryParse(_quoteApi.GetExpirationDate(symbol), out dataTimeInt))
            {
                int year = dataTimeInt / 10000;
                int month = (dataTimeInt % 10000) / 100;
                int day = dataTimeInt % 100; ;
                return new DateTime(year, month, day);
            }
            return default;
        }



        /// <summary>
        /// 得到点值
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public decimal GetFactor(string symbol)
        {
            // An unparsable point value is logged as a warning and 1 is returned in its place.
            var instrumentInfo = GetInfo(symbol);
            decimal pointValue;
            if (decimal.TryParse(instrumentInfo.PointValue, out pointValue))
            {
                return pointValue;
            }
            else
            {
                _logManager.Warn("ISymbolInfoService Parse PointValue error. " + instrumentInfo.PointValue, 1657, nameof(GetFactor), "C:\\Projects\\MDIPrismFramework\\05.Services\\RenneTix\\SymbolInfoService.cs");
                return 1;
            }
        }

        /// <summary>
        /// 得到最小波动价位
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public decimal GetTickSize(string symbol)
        {
            // The tick size is multiplied by Numerator, so a TickSize of "0.25" with Numerator 2
            // gives 0.5. If TickSize does not parse, TryParse leaves 0, which is returned after a
            // warning.
            var instrumentInfo = GetInfo(symbol);
            decimal tickSize;
            if (decimal.TryParse(instrumentInfo.TickSize, out tickSize))
            {
                tickSize = tickSize * Convert.ToInt32(instrumentInfo.Numerator);
            }
            else
            {
                _logManager.Warn("ISymbolInfoService Parse TickSize error. " + instrumentInfo.TickSize, 1669, nameof(GetTickSize), "C:\\Projects\\MDIPrismFramework\\05.Services\\RenneTix\\SymbolInfoService.cs");
            }
            return tickSize;
        }

        /// <summary>
        /// The result is cached per first-four-part prefix, so every symbol sharing that prefix
        /// gets the value fetched for the first one, including an empty value. A symbol with fewer
        /// than four dot parts returns an empty string without any lookup.
        /// </summary>
        public string GetADJ(string symbol)
        {
                string adj = "";
                string[] items = symbol.Split('.');
                if (items.Length >= 4)
                {
                    string key = items[0] + "." + items[1] + "." + items[2] + "." + items[3];

                    if (adjDictionary.ContainsKey(key))
                    {
                        return adjDictionary[key];
                    }

                    adj = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", symbol);
                    adjDictionary[key] = adj;
                }

                return adj;
        }
    }
}
