/*
 * Builds and shows an options chain for the selected option class: a sorted strike column between
 * call and put grids, where every month holds one row per strike. The grids are
 * ObservableCollections bound with WPF collection synchronization. Each load goes through
 * InitializeItemsSource, which does one of three things: returns early for the same class, reuses
 * lists from a static weak-referenced cache keyed by exchange code and class code, or builds them
 * through MakeSymbolItemsSource on a worker task and caches them before filling the collections.
 * Each load subscribes the Underlying.F symbols recorded per month. Once SetService has hooked the
 * quote event, QuoteService_OnQuoteData marks rows around the traded price with ATMType 1 and 2,
 * scrolls the view once to the hot month, and unsubscribes after every recorded month's call grid
 * is marked.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using SymbolPicker.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Each instance owns its three bound collections, while the built lists and their row objects
    /// are shared with other instances through the static cache.
    /// </summary>
    internal class OptionsSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        /// <summary>
        /// Must be assigned before quotes arrive, because QuoteService_OnQuoteData calls
        /// ScrollContent on it. If it is null, the exception is swallowed there and bDoJumpToATM
        /// stays true, so the scroll is tried again on the next quote.
        /// </summary>
        public OptionsSymbolInfoPickerView view;
        public OptionsSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            IsLoading = true;
            // Each collection gets its own lock object, which WPF bindings take when reading it.
            // This lets the collection be changed from a thread other than the UI thread, provided
            // writers take the same lock.
            BindingOperations.EnableCollectionSynchronization(CallItemsSource, callUiThreadLockObject);
            BindingOperations.EnableCollectionSynchronization(StrikeItemsSource, strikeUiThreadLockObject);
            BindingOperations.EnableCollectionSynchronization(PutItemsSource, putUiThreadLockObject);
        }

        /// <summary>
        /// Class whose lists are currently loaded. It is compared by exchange code and class code
        /// to skip reloading, and OnSymbolInfoUpdate sets it to null to force a reload.
        /// </summary>
        private ClassTypeInfo m_ClassInfo;
        /// <summary>
        /// Call grids, one Month2DArrayViewItemModel per month. Each month, here and in
        /// PutItemsSource, holds exactly one row per strike in StrikeItemsSource order.
        /// </summary>
        public ObservableCollection<Month2DArrayViewItemModel> CallItemsSource { get; set; } = new ObservableCollection<Month2DArrayViewItemModel>();
        public ObservableCollection<StrikeItem> StrikeItemsSource { get; set; } = new ObservableCollection<StrikeItem>();
        public ObservableCollection<Month2DArrayViewItemModel> PutItemsSource { get; set; } = new ObservableCollection<Month2DArrayViewItemModel>();
        private readonly object callUiThreadLockObject = new object();
        private readonly object strikeUiThreadLockObject = new object();
        private readonly object putUiThreadLockObject = new object();
        /// <summary>
        /// Static cache shared by every instance, mapping exchange code, then class code, to a weak
        /// reference holding the calls, strikes and puts lists. A hit only occurs while that tuple
        /// is still reachable; once it has been collected, TryGetTarget fails and the class is
        /// rebuilt.
        /// </summary>
        private static Dictionary<string, Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>>>>> WeakReferenceDictionary { get; } = new Dictionary<string, Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>>>>>();
        /// <summary>
        /// Per-instance lock taken around every access to the static cache in this class.
        /// </summary>
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();


        /// <summary>
        /// Maps month to its Underlying.F symbol and is filled from call rows only. Its distinct
        /// values are what gets subscribed and unsubscribed, and quote events for any other symbol
        /// are ignored.
        /// </summary>
        private Dictionary<string, string> dict_month_underlyingF = new Dictionary<string, string>();
        /// <summary>
        /// Allows one scroll to the hot month's ATM row per load. It is set true whenever the
        /// underlying symbols are subscribed and false after the scroll succeeds.
        /// </summary>
        private bool bDoJumpToATM = true;
        /// <summary>
        /// HOT month of the class, written by the build task. Quotes for this month's underlying
        /// decide where the view scrolls.
        /// </summary>
        private string m_hot = "";
        /// <summary>
        /// Maps month to whether its call grid has received ATM marks. The build sets it false for
        /// each call row and the first matching quote sets it true. When all entries are true, the
        /// underlying symbols are unsubscribed.
        /// </summary>
        private Dictionary<string, bool> dict_month_showATM = new Dictionary<string, bool>();

        protected override void InitializeItemsSource()
        {
            try
            {
                // Nothing can be loaded without a class.
                if (this.ClassInfo == null)
                    return;

                // Same exchange code and class code as the loaded class: the collections already
                // hold its rows, so they are left untouched.
                if (this.m_ClassInfo != null && this.m_ClassInfo.ExchangeInfo.Code == this.ClassInfo.ExchangeInfo.Code &&
                    this.m_ClassInfo.Code == this.ClassInfo.Code)
                    return;

                // The bound collections are emptied before any lookup, so a failed load leaves
                // them empty rather than showing the previous class.
                IsReady = false;
                this.CallItemsSource.Clear();
                this.StrikeItemsSource.Clear();
                this.PutItemsSource.Clear();
                // Recorded before loading, so a later call for this class returns early even if
                // this load throws.
                this.m_ClassInfo = this.ClassInfo;
                IsLoading = true;

                bool isExistCache = false;
                Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>> tuple = null;
                try
                {
                    // Creates the exchange and class entries when absent, holding an empty weak
                    // reference. This lets OnQuerySymbolInfos set the target later without
                    // checking for the keys.
                    readerWriterLockSlim.EnterReadLock();
                    if (!WeakReferenceDictionary.ContainsKey(this.ClassInfo.ExchangeInfo.Code))
                        WeakReferenceDictionary[this.ClassInfo.ExchangeInfo.Code] = new Dictionary<string, WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>>>>();
                    if (!WeakReferenceDictionary[this.ClassInfo.ExchangeInfo.Code].ContainsKey(this.ClassInfo.Code))
                        WeakReferenceDictionary[this.ClassInfo.ExchangeInfo.Code][this.ClassInfo.Code] = new WeakReference<Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>>>(null);
                    isExistCache = WeakReferenceDictionary[this.ClassInfo.ExchangeInfo.Code][this.ClassInfo.Code].TryGetTarget(out tuple);
                }
                finally
                {
                    readerWriterLockSlim.ExitReadLock();
                }

                // Cache hit: the rows are filled from the cached lists, and the build is skipped
                // along with its subscriptions. The Underlying.F symbols still held in
                // dict_month_underlyingF are therefore subscribed here and the scroll is
                // re-enabled. If that map was cleared after all months were marked, nothing is
                // subscribed.
                if (isExistCache && tuple != null)
                {
                    InitializeItemsSource(tuple);
                    List<string> list_index = new List<string>();
                    // Keeps distinct values only, since several months can share one underlying
                    // symbol.
                    foreach (var index in this.dict_month_underlyingF.Values)
                    {
                        if (!list_index.Contains(index))
                            list_index.Add(index);
                    }
                    bDoJumpToATM = true;
                    foreach (var index in list_index)
                    {
                        Logger.Debug(this, $"[InitializeItemsSource] SubSymbol {index}");
                        SymbolPickerModule.QuoteService.SubSymbol(index);
                    }
                }
                else
                {
                    // Cache miss, or the cached tuple was collected: build, store and show.
                    this.OnQuerySymbolInfos(this.ClassInfo);
                }
            }
            catch (Exception exp)
            {
                // A failure before the lists are shown leaves IsLoading true and IsReady false.
                Logger.Exception(this, exp);
            }
        }

        /// <summary>
        /// Blocks until the build task ends, then stores the result under the keys
        /// InitializeItemsSource created for the current ClassInfo and shows it. A build that threw
        /// is still cached and shown with whatever it had filled before the failure.
        /// </summary>
        private void OnQuerySymbolInfos(ClassTypeInfo classTypeInfo)
        {
            var tuple = MakeSymbolItemsSource(classTypeInfo);
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                WeakReferenceDictionary[ClassInfo.ExchangeInfo.Code][ClassInfo.Code].SetTarget(tuple);
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
            this.InitializeItemsSource(tuple);
        }

        /// <summary>
        /// Unsubscribes each distinct Underlying.F symbol once, iterating over a ToList copy of the
        /// map. The map itself is not cleared here.
        /// </summary>
        public void UnSubUnderlyingF()
        {
            List<string> list_index = new List<string>();
            foreach (var index in this.dict_month_underlyingF.Values.ToList())
            {
                if (!list_index.Contains(index))
                    list_index.Add(index);
            }
            foreach (var index in list_index)
            {
                Logger.Debug(this, $"[UnSubUnderlyingF] UnSubSymbol {index}");
                SymbolPickerModule.QuoteService.UnSubSymbol(index);
            }
        }

        /// <summary>
        /// Builds the three lists on a worker task and waits for it, so the caller stays blocked
        /// until the build ends. Item1 holds call months, Item2 the sorted strikes and Item3 put
        /// months. Exceptions are logged inside the task, and the tuple is returned with whatever
        /// was added before the failure. Strikes come from this.ClassInfo, while option symbols
        /// come from the classTypeInfo argument.
        /// </summary>
        private Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>> MakeSymbolItemsSource(ClassTypeInfo classTypeInfo)
        {
            Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>> result = Tuple.Create(new List<Month2DArrayViewItemModel>(), new List<StrikeItem>(), new List<Month2DArrayViewItemModel>());
            Task.Run(() =>
            {
                try
                {
                    // Maps month, then strike key, then call or put type, to the option symbol.
                    var dict = new Dictionary<string, Dictionary<string, Dictionary<CallPutTypeEnum, OptionSymbolInfo>>>();
                    // One StrikeItem per strike of the class, sorted ascending. These same objects
                    // go into Item2 and later receive their DisplayStrike values.
                    var list_strike = new List<StrikeItem>(this.ClassInfo.StrikeList.Count);
                    foreach (var strike in this.ClassInfo.StrikeList)
                    {
                        list_strike.Add(new StrikeItem(strike));
                    }
                    list_strike = list_strike.OrderBy(x => x.Strike).ToList();
                    result.Item2.AddRange(list_strike);
                    var hot = "";
                    var hot2 = "";
                    var list_symbolInfo = classTypeInfo.SymbolInfoDictionary.Values.ToList();
                    var list_month = classTypeInfo.MonthList;
                    // Sorting by Symbol makes the kept entry predictable when two symbols share
                    // month, strike key and type: the first in this order wins.
                    foreach (SymbolInfoBase symbolInfoBase in list_symbolInfo.OrderBy(x => x.Symbol).ToList())
                    {
                        if (symbolInfoBase is OptionSymbolInfo optionSymbolInfo)
                        {
                            // Only options with a call or put type reach the grid; other symbol
                            // types and options with type None are skipped.
                            if (optionSymbolInfo.CallPutType == CallPutTypeEnum.None)
                                continue;
                            // Any option flagged hot sets hot and hot2 from its class's HOT and
                            // HOT2, replacing earlier values only with non-empty ones; m_hot
                            // follows hot.
                            if (optionSymbolInfo.IsHot)
                            {
                                if (!string.IsNullOrEmpty(optionSymbolInfo.ClassTypeInfo.HOT))
                                    hot = optionSymbolInfo.ClassTypeInfo.HOT;
                                if (!string.IsNullOrEmpty(optionSymbolInfo.ClassTypeInfo.HOT2))
                                    hot2 = optionSymbolInfo.ClassTypeInfo.HOT2;
                                m_hot = hot;
                            }

                            if (!dict.ContainsKey(optionSymbolInfo.Month))
                            {
                                dict[optionSymbolInfo.Month] = new Dictionary<string, Dictionary<CallPutTypeEnum, OptionSymbolInfo>>();
                            }

                            var strike = optionSymbolInfo.Strike;
                            // The strike key gains the SetPRIADJ value as a suffix only when that
                            // value is non-empty and the third dot-separated part of the symbol is
                            // SSE or SZSE. For example, Strike 2.5 with suffix s becomes key 2.5s,
                            // which only matches a StrikeItem whose StrikeString carries the same
                            // suffix. Symbols with fewer than three parts get an empty exchange
                            // code and never take the suffix.
                            var strikeADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", optionSymbolInfo.Symbol);
                            var exchangeCode = "";
                            string[] symbols = optionSymbolInfo.Symbol.Split('.');
                            if (symbols.Length > 2)
                                exchangeCode = symbols[2];
                            if (!string.IsNullOrEmpty(strikeADJ))
                            {
                                if (exchangeCode == "SSE" || exchangeCode == "SZSE")
                                {
                                    strike += strikeADJ;
                                }
                            }

                            if (!dict[optionSymbolInfo.Month].ContainsKey(strike))
                            {
                                dict[optionSymbolInfo.Month][strike] = new Dictionary<CallPutTypeEnum, OptionSymbolInfo>();
                            }
                            // Later duplicates for the same month, strike key and type are
                            // ignored.
                            if (!dict[optionSymbolInfo.Month][strike].ContainsKey(optionSymbolInfo.CallPutType))
                            {
                                dict[optionSymbolInfo.Month][strike][optionSymbolInfo.CallPutType] = optionSymbolInfo;
                            }
                        }
                    }

                    // Builds one call and one put month model per month found among the options,
                    // each flagged IsHot or IsHot2 when its month equals the non-empty hot or hot2
                    // value.
                    foreach (KeyValuePair<string, Dictionary<string, Dictionary<CallPutTypeEnum, OptionSymbolInfo>>> keyValuePair1 in dict)
                    {
                        var call_month2D = new Month2DArrayViewItemModel();
                        call_month2D.Month = keyValuePair1.Key;
                        if (!string.IsNullOrEmpty(hot) && call_month2D.Month == hot)
                            call_month2D.IsHot = true;
                        if (!string.IsNullOrEmpty(hot2) && call_month2D.Month == hot2)
                            call_month2D.IsHot2 = true;

                        var put_month2D = new Month2DArrayViewItemModel();
                        put_month2D.Month = keyValuePair1.Key;
                        if (!string.IsNullOrEmpty(hot) && put_month2D.Month == hot)
                            put_month2D.IsHot = true;
                        if (!string.IsNullOrEmpty(hot2) && put_month2D.Month == hot2)
                            put_month2D.IsHot2 = true;

                        var callItems = new List<SymbolInfo2DArrayViewItemModel>();
                        var putItems = new List<SymbolInfo2DArrayViewItemModel>();
                        // Walks every strike of the class in ascending order, so each month gets
                        // exactly one call row and one put row per strike, aligned with the strike
                        // column.
                        for (int i = 0; i < list_strike.Count; i++)
                        {
                            var orderByStrikeStr = list_strike[i].StrikeString;
                            var orderByStrikeDec = list_strike[i].Strike;
                            var isHasCall = false;
                            var isHasPut = false;
                            if (keyValuePair1.Value.ContainsKey(orderByStrikeStr))
                            {
                                // Display text for this strike, written back to the shared
                                // StrikeItem. When a strike has both a call and a put, the one
                                // enumerated last sets it. A later month that has the strike
                                // overwrites the value set by an earlier month.
                                var displayStrike = string.Empty;
                                foreach (KeyValuePair<CallPutTypeEnum, OptionSymbolInfo> keyValuePair2 in keyValuePair1.Value[orderByStrikeStr])
                                {
                                    if (keyValuePair2.Key == CallPutTypeEnum.CALL)
                                    {
                                        var callSymbol = keyValuePair2.Value.Symbol;
                                        var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying", callSymbol);
                                        // The decimal count is taken from the string returned for
                                        // field "2" of the underlying.
                                        var underlyingPriceCloseStr = Util.GetSingleInstrumentInfo("2", underlyingSymbol);
                                        // 获取标的价格保留小数位数
                                        int exchangeRateDecimalPlaces = 0;
                                        // A symbol without SSE or SZSE anywhere in it gets -1,
                                        // meaning the option's own DisplayStrike is shown. For SSE
                                        // and SZSE, the digits after the first '.' are counted: a
                                        // string 3.125 gives 3 places, so strike 2.5 is shown as
                                        // 2.500. Without a '.' after the first character, the
                                        // count stays 0.
                                        if (!callSymbol.Contains("SSE") && !callSymbol.Contains("SZSE"))
                                        {
                                            exchangeRateDecimalPlaces = -1;
                                        }
                                        else
                                        {
                                            if (underlyingPriceCloseStr.IndexOf('.') > 0)
                                            {
                                                underlyingPriceCloseStr = underlyingPriceCloseStr.Substring(underlyingPriceCloseStr.IndexOf('.') + 1);
                                                exchangeRateDecimalPlaces = underlyingPriceCloseStr.Length;
                                            }
                                        }

                                        var callInfo = new SymbolInfo2DArrayViewItemModel(keyValuePair2.Value);
                                        callInfo.Strike = orderByStrikeDec;
                                        callItems.Add(callInfo);


                                        // Only call rows record the month's Underlying.F symbol
                                        // and reset its ATM flag, so a month with puts alone gets
                                        // no entry in either map.
                                        var value = Util.GetSingleInstrumentInfo("Underlying.F", callSymbol);
                                        dict_month_underlyingF[keyValuePair2.Value.Month] = value;
                                        dict_month_showATM[keyValuePair2.Value.Month] = false;
                                        if (exchangeRateDecimalPlaces >= 0)
                                        {
                                            displayStrike = string.Format("{0:F" + exchangeRateDecimalPlaces.ToString() + "}", orderByStrikeDec);
                                            // 获取行权价调整类型
                                            var strikeAdj = Util.GetSingleInstrumentInfo("SetPRIADJ", callSymbol);
                                            var exchangeCode = "";
                                            string[] symbols = callSymbol.Split('.');
                                            if (symbols.Length > 2)
                                                exchangeCode = symbols[2];
                                            // The SetPRIADJ suffix is added to the formatted text
                                            // only when the option's own DisplayStrike already
                                            // ends with it and the exchange part is SSE or SZSE.
                                            if (!string.IsNullOrEmpty(strikeAdj) && keyValuePair2.Value.DisplayStrike.EndsWith(strikeAdj))
                                            {
                                                if (exchangeCode == "SSE" || exchangeCode == "SZSE")
                                                {
                                                    displayStrike += strikeAdj;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Exchanges other than SSE and SZSE show the option's
                                            // DisplayStrike unchanged.
                                            displayStrike = keyValuePair2.Value.DisplayStrike;
                                        }
                                        isHasCall = true;
                                    }
                                    else
                                    {
                                        // Every type other than CALL takes this branch. It formats
                                        // the display strike the same way as the call branch but
                                        // records no Underlying.F symbol.
                                        var putSymbol = keyValuePair2.Value.Symbol;
                                        var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying", putSymbol);
                                        var underlyingPriceCloseStr = Util.GetSingleInstrumentInfo("2", underlyingSymbol);
                                        // 获取标的价格保留小数位数
                                        int exchangeRateDecimalPlaces = 0;
                                        if (!putSymbol.Contains("SSE") && !putSymbol.Contains("SZSE"))
                                        {
                                            exchangeRateDecimalPlaces = -1;
                                        }
                                        else
                                        {
                                            if (underlyingPriceCloseStr.IndexOf('.') > 0)
                                            {
                                                underlyingPriceCloseStr = underlyingPriceCloseStr.Substring(underlyingPriceCloseStr.IndexOf('.') + 1);
                                                exchangeRateDecimalPlaces = underlyingPriceCloseStr.Length;
                                            }
                                        }

                                        var putInfo = new SymbolInfo2DArrayViewItemModel(keyValuePair2.Value);
                                        putInfo.Strike = orderByStrikeDec;
                                        putItems.Add(putInfo);

                                        if (exchangeRateDecimalPlaces >= 0)
                                        {
                                            displayStrike = string.Format("{0:F" + exchangeRateDecimalPlaces.ToString() + "}", orderByStrikeDec);
                                            // 获取行权价调整类型
                                            var strikeAdj = Util.GetSingleInstrumentInfo("SetPRIADJ", putSymbol);
                                            var exchangeCode = "";
                                            string[] symbols = putSymbol.Split('.');
                                            if (symbols.Length > 2)
                                                exchangeCode = symbols[2];
                                            if (!string.IsNullOrEmpty(strikeAdj) && keyValuePair2.Value.DisplayStrike.EndsWith(strikeAdj))
                                            {
                                                if (exchangeCode == "SSE" || exchangeCode == "SZSE")
                                                {
                                                    displayStrike += strikeAdj;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            displayStrike = keyValuePair2.Value.DisplayStrike;
                                        }
                                        isHasPut = true;
                                    }
                                }
                                list_strike[i].DisplayStrike = displayStrike;
                            }
                            // A strike with no call or put in this month gets a placeholder row
                            // with null symbol info, so row j is the same strike in every month
                            // and in StrikeItemsSource.
                            if (!isHasCall)
                            {
                                callItems.Add(new SymbolInfo2DArrayViewItemModel(null) { Strike = orderByStrikeDec });
                            }
                            if (!isHasPut)
                            {
                                putItems.Add(new SymbolInfo2DArrayViewItemModel(null) { Strike = orderByStrikeDec });
                            }
                        }
                        // Keeps both row lists ascending by strike.
                        callItems.Sort((x, y) => { return x.Strike.CompareTo(y.Strike); });
                        putItems.Sort((x, y) => { return x.Strike.CompareTo(y.Strike); });
                        call_month2D.ItemsSource.AddRange(callItems);
                        put_month2D.ItemsSource.AddRange(putItems);
                        result.Item1.Add(call_month2D);
                        result.Item3.Add(put_month2D);
                    }
                    // Calls are ordered by MonthList position descending and puts ascending, so
                    // the call side mirrors the put side. With MonthList M1, M2, M3, the calls
                    // read M3, M2, M1 and the puts M1, M2, M3. A month missing from MonthList has
                    // index -1, so it sorts last among calls and first among puts.
                    result.Item1.Sort((x, y) => { return list_month.IndexOf(y.Month).CompareTo(list_month.IndexOf(x.Month)); });
                    result.Item3.Sort((x, y) => { return list_month.IndexOf(x.Month).CompareTo(list_month.IndexOf(y.Month)); });
                    // Subscribes each distinct Underlying.F symbol found during the build and
                    // re-enables the one-time scroll, so incoming quotes can mark ATM rows.
                    List<string> list_index = new List<string>();
                    foreach (var index in this.dict_month_underlyingF.Values)
                    {
                        if (!list_index.Contains(index))
                            list_index.Add(index);
                    }
                    bDoJumpToATM = true;
                    foreach(var index in list_index)
                    {
                        Logger.Debug(this, $"[MakeSymbolItemsSource] SubSymbol {index}");
                        SymbolPickerModule.QuoteService.SubSymbol(index);
                    }

                }
                catch (Exception exp)
                {
                    Logger.Exception(this, exp);
                }
            }).Wait();
            return result;
        }

        /// <summary>
        /// Returns every row that has symbol info, calls then puts, skipping placeholders. The
        /// result is an empty list when nothing is loaded and is never null.
        /// </summary>
        public override object GetAllSymbol()
        {
            List<SymbolInfoBase> list = new List<SymbolInfoBase>();
            try
            {
                for (int i = 0; i < this.CallItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.CallItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.CallItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                        {
                            list.Add(this.CallItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase);
                        }
                    }
                }
                for (int i = 0; i < this.PutItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.PutItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.PutItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                        {
                            list.Add(this.PutItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Exception(this, exp);
            }
            return list;
        }
        /// <summary>
        /// Returns the checked rows, calls then puts, or null when none is checked.
        /// </summary>
        public override object GetSelected()
        {
            List<SymbolInfoBase> list = new List<SymbolInfoBase>();
            try
            {
                for (int i = 0; i < this.CallItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.CallItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.CallItemsSource[i].ItemsSource[j].IsChecked)
                        {
                            list.Add(this.CallItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase);
                        }
                    }
                }
                for (int i = 0; i < this.PutItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.PutItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.PutItemsSource[i].ItemsSource[j].IsChecked)
                        {
                            list.Add(this.PutItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Exception(this, exp);
            }
            return list.Count == 0 ? null : list;
        }

        /// <summary>
        /// Clears IsChecked on the cached rows first, because later loads and other instances reuse
        /// the same row objects through the static cache. The loop indexes puts with the call
        /// counters; that works because both lists hold the same number of months and every month
        /// has one row per strike. It then fills strikes, calls and puts, marks the view ready and
        /// applies the default selection.
        /// </summary>
        private void InitializeItemsSource(Tuple<List<Month2DArrayViewItemModel>, List<StrikeItem>, List<Month2DArrayViewItemModel>> tuple)
        {
            try
            {
                for (int i = 0; i < tuple.Item1.Count; i++)
                {
                    for (int j = 0; j < tuple.Item1[i].ItemsSource.Count; j++)
                    {
                        tuple.Item1[i].ItemsSource[j].IsChecked = false;
                        tuple.Item3[i].ItemsSource[j].IsChecked = false;
                    }
                }
                this.StrikeItemsSource.AddRange(tuple.Item2);
                this.CallItemsSource.AddRange(tuple.Item1);
                this.PutItemsSource.AddRange(tuple.Item3);
                IsLoading = false;
                IsReady = true;
                this.SelectDefaultSymbol();
            }
            catch (Exception exp)
            {
                Logger.Exception(this, exp);
            }
        }

        /// <summary>
        /// Dropping the whole cache forces the next load to rebuild. The last loaded class is
        /// forgotten first, so InitializeItemsSource does not return early and the current
        /// class is reloaded by this call.
        /// </summary>
        protected override void OnSymbolInfoUpdate()
        {
            readerWriterLockSlim.EnterWriteLock();
            WeakReferenceDictionary.Clear();
            readerWriterLockSlim.ExitWriteLock();
            this.m_ClassInfo = null;
            this.InitializeItemsSource();
        }

        /// <summary>
        /// Checks each row whose symbol is in DefaultSelectSymbolList. It does nothing when the
        /// list is null or empty and never unchecks rows, relying on the reset in
        /// InitializeItemsSource(tuple).
        /// </summary>
        private void SelectDefaultSymbol()
        {
            if (this.DefaultSelectSymbolList != null && this.DefaultSelectSymbolList.Count > 0)
            {
                for (int i = 0; i < this.CallItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.CallItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.CallItemsSource[i].ItemsSource[j].SymbolInfoBase != null && this.DefaultSelectSymbolList.Contains((this.CallItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase).Symbol))
                        {
                            this.CallItemsSource[i].ItemsSource[j].IsChecked = true;
                        }
                    }
                }
                for (int i = 0; i < this.PutItemsSource.Count; i++)
                {
                    for (int j = 0; j < this.PutItemsSource[i].ItemsSource.Count; j++)
                    {
                        if (this.PutItemsSource[i].ItemsSource[j].SymbolInfoBase != null && this.DefaultSelectSymbolList.Contains((this.PutItemsSource[i].ItemsSource[j].SymbolInfoBase as SymbolInfoBase).Symbol))
                        {
                            this.PutItemsSource[i].ItemsSource[j].IsChecked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removing before adding leaves a single registration of this handler, however often this
        /// is called.
        /// </summary>
        public void SetService()
        {
            SymbolPickerModule.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
            SymbolPickerModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
        }
        /// <summary>
        /// Detaches the handler only; symbols subscribed by the loads stay subscribed until
        /// UnSubUnderlyingF runs.
        /// </summary>
        public void UnSetService()
        {
            SymbolPickerModule.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }

        /// <summary>
        /// Runs for every quote. A quote for a recorded Underlying.F symbol with a parseable
        /// TradingPriceString marks ATM rows in each month that uses that symbol. A price that
        /// fails to parse changes nothing.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                if (this.dict_month_underlyingF.Values.Contains(symbol))
                {
                    decimal curPrice;
                    if (decimal.TryParse(quote.TradingPriceString, out curPrice))
                    {
                        int n = -1;
                        var month = "";
                        // Call pass: dict_month_showATM limits each matching month to one marking.
                        // Rows are scanned in adjacent pairs, so a price below the first strike or
                        // above the last marks nothing, and neither does a month with a single
                        // row.
                        lock (CallItemsSource)
                        {
                            try
                            {
                                foreach (var month2D in this.CallItemsSource.ToList().Cast<Month2DArrayViewItemModel>())
                                {
                                    // A month missing from dict_month_underlyingF throws here, and
                                    // the empty catch then ends the whole call pass.
                                    if (this.dict_month_underlyingF[month2D.Month] == symbol)
                                    {
                                        // Month already marked: break leaves the month loop, so
                                        // later call months are not examined in this pass.
                                        if (this.dict_month_showATM[month2D.Month])
                                            break;
                                        dict_month_showATM[month2D.Month] = true;
                                        for(int i = 0; i < month2D.ItemsSource.Count; i++)
                                        {
                                            if(i <= month2D.ItemsSource.Count - 2)
                                            {
                                                var c_c = month2D.ItemsSource[i];
                                                var c_n = month2D.ItemsSource[i + 1];
                                                // Price equals this strike: mark this row 1, or mark
                                                // the row above if this one is a placeholder.
                                                if (c_c.Strike == curPrice)
                                                {
                                                    if (c_c.SymbolInfoBase != null)
                                                    {
                                                        c_c.ATMType = 1;
                                                        break;
                                                    }
                                                    if (i > 0)
                                                    {
                                                        month2D.ItemsSource[i - 1].ATMType = 1;
                                                    }
                                                    break;
                                                }
                                                else if (c_c.Strike < curPrice && curPrice < c_n.Strike)
                                                {
                                                    // Price strictly between this strike and the next:
                                                    // the lower real row gets 1 and the upper gets 2,
                                                    // stepping one row further out past a placeholder.
                                                    // With strikes 2.4, 2.5, 2.6 and price 2.45, row 0
                                                    // gets 1 and row 1 gets 2. If row 1 were a
                                                    // placeholder, row 2 would get 2 instead.
                                                    if (c_c.SymbolInfoBase != null)
                                                    {
                                                        c_c.ATMType = 1;
                                                    }
                                                    else if (i > 0)
                                                    {
                                                        month2D.ItemsSource[i - 1].ATMType = 1;
                                                    }

                                                    if (c_n.SymbolInfoBase != null)
                                                    {
                                                        c_n.ATMType = 2;
                                                        break;
                                                    }
                                                    if (i < month2D.ItemsSource.Count - 2)
                                                    {
                                                        month2D.ItemsSource[i + 2].ATMType = 2;
                                                    }
                                                    break;
                                                }
                                                else if (c_n.Strike == curPrice)
                                                {
                                                    // Price equals the next strike: the lower row gets 1
                                                    // and the scan stops, so the matching row itself is
                                                    // not marked.
                                                    c_c.ATMType = 1;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception) { }
                        }

                        // Put pass: the same marking, but with no dict_month_showATM guard, so put
                        // months are marked again on every matching quote. It also records the hot
                        // month and, within it, the first row index given 1 on a real row, which
                        // is used for the scroll.
                        lock(PutItemsSource)
                        {
                            try
                            {
                                foreach (var month2D in this.PutItemsSource.ToList().Cast<Month2DArrayViewItemModel>())
                                {
                                    if (this.dict_month_underlyingF[month2D.Month] == symbol)
                                    {
                                        // Once the hot month is seen, month keeps that value.
                                        if (month2D.Month == this.m_hot)
                                            month = month2D.Month;
                                        for (int i = 0; i < month2D.ItemsSource.Count; i++)
                                        {
                                            if (i <= month2D.ItemsSource.Count - 2)
                                            {
                                                var c_c = month2D.ItemsSource[i];
                                                var c_n = month2D.ItemsSource[i + 1];
                                                if (c_c.Strike == curPrice)
                                                {
                                                    if (c_c.SymbolInfoBase != null)
                                                    {
                                                        c_c.ATMType = 1;
                                                        // Only a real row marked 1 sets n; the fallback to
                                                        // the row above does not.
                                                        if (n < 0 && month == this.m_hot)
                                                            n = i;
                                                        break;
                                                    }
                                                    if (i > 0)
                                                    {
                                                        month2D.ItemsSource[i - 1].ATMType = 1;
                                                    }
                                                    break;
                                                }
                                                else if (c_c.Strike < curPrice && curPrice < c_n.Strike)
                                                {
                                                    if (c_c.SymbolInfoBase != null)
                                                    {
                                                        c_c.ATMType = 1;
                                                        if (n < 0 && month == this.m_hot)
                                                            n = i;
                                                    }
                                                    else if (i > 0)
                                                    {
                                                        month2D.ItemsSource[i - 1].ATMType = 1;
                                                    }

                                                    if (c_n.SymbolInfoBase != null)
                                                    {
                                                        c_n.ATMType = 2;
                                                        break;
                                                    }
                                                    if (i < month2D.ItemsSource.Count - 2)
                                                    {
                                                        month2D.ItemsSource[i + 2].ATMType = 2;
                                                    }
                                                    break;
                                                }
                                                else if (c_n.Strike == curPrice)
                                                {
                                                    c_c.ATMType = 1;
                                                    if (n < 0 && month == this.m_hot)
                                                        n = i;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }

                        // Scrolls at most once per load. n stays -1 when no real row in the hot
                        // month was marked.
                        if (!string.IsNullOrEmpty(month) && month == m_hot && bDoJumpToATM)
                        {
                            Logger.Debug(this, $"[QuoteService_OnQuoteData] ScrollContent month={month}");
                            view.ScrollContent(n);
                            bDoJumpToATM = false;
                        }
                    }
                }
            }
            catch (Exception) { }
            // Runs after every quote, whether it matched or not. When every recorded month's call
            // side has been marked, or the map is empty, the Underlying.F symbols are unsubscribed
            // and both maps are cleared. Later quotes are then ignored until a build refills the
            // maps.
            try
            {
                var isUnsub = true;
                foreach (var item in dict_month_showATM.Values)
                {
                    if (!item)
                        isUnsub = false;
                }
                if (isUnsub)
                {
                    UnSubUnderlyingF();
                    dict_month_underlyingF.Clear();
                    dict_month_showATM.Clear();
                }
            }
            catch (Exception) { }
        }

        public override void ShowMonthItem()
        {
        }
    }
}
