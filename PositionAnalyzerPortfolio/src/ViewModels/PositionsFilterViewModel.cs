/*
 * Keeps a checkable list of position groups for the portfolio analyzer. Position and
 * simulated-position events from the order service fill two locked caches: real positions by
 * symbol and key, simulated ones by page symbol. Both are limited to symbols collected from the
 * option classes given to SetClassTypeInfo. Each change only starts a one-second timer; when it
 * fires, DoUpdateItemsSource picks positions by DisplayType, SimPage and account filter, groups
 * them by FiltersGroupType and syncs ItemsSource on the UI thread, keeping the check and vol-shock
 * state of groups that still exist. GetSymbolParameterAsync turns the checked groups into query
 * parameters, and the two events tell listeners when to read again.
 */
using PositionAnalyzerPortfolio.DataStruct;
using PositionAnalyzerPortfolio.Interface;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.Utility;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace PositionAnalyzerPortfolio.ViewModels
{
    /// <summary>
    /// Chart consumers use the two events plus GetSymbolParameter and GetSymbolParameterAsync;
    /// Dispose detaches the instance from the order service events and stops the timer.
    /// </summary>
    public class PositionsFilterViewModel : BindableBase, IChartSymbolParameterProvider, IDisposable
    {
        /// <summary>
        /// Raised at the end of every rebuild attempt, including failed or emptied ones, and when a
        /// query finds no symbols to ask for.
        /// </summary>
        public event Action<IChartSymbolParameterProvider> ItemsSourceUpdate;

        /// <summary>
        /// Raised when a group's check state or vol shock changes, and when SimPage or DisplayType
        /// changes, so listeners can ask for fresh parameters.
        /// </summary>
        public event Action<IChartSymbolParameterProvider> CheckedUpdate;

        /// <summary>
        /// Holds the "select all" parent item followed by one VolShocksFiltersModel per group, kept
        /// in Display order. Changes are always marshalled to the UI thread.
        /// </summary>
        public ObservableCollection<CheckItem> ItemsSource { get; } = new ObservableCollection<CheckItem>();

        /// <summary>
        /// Fires on a thread-pool thread. Each cache change calls Start, and DoUpdateItemsSource
        /// stops it first, so a burst of changes within the interval leads to one rebuild.
        /// </summary>
        private Timer _delayTimer;

        private bool _isLoading;

        private readonly ITradingSessionService _tradingSessionService;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        private bool _isInSession;

        public bool IsInSession
        {
            get { return _isInSession; }
            set
            {
                if (_isInSession == value) { return; }
                _isInSession = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Filled with each class's underlying symbols, plus the futures underlying when that is
        /// not a ".U_" symbol; cleared by SetClassTypeInfo.
        /// </summary>
        private HashSet<string> _underlyingSymbolSet = new HashSet<string>();

        private readonly string _selectAll = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.SelectAll");

        /// <summary>
        /// Parent of every group item; its Children list mirrors _itemsSourceMap's values and it
        /// shows the localized "select all" text.
        /// </summary>
        private readonly CheckItem _topCheckItem = new CheckItem();

        /// <summary>
        /// Guards _itemsSourceMap, _itemsSourcePositionMap and the top item's children during
        /// rebuilds and while query parameters are read.
        /// </summary>
        private readonly object _itemsSourceLock = new object();

        private readonly object _simPositionLock = new object();

        private readonly object _positionLock = new object();

        /// <summary>
        /// Real positions keyed by raw symbol, then by position Key, guarded by _positionLock. A
        /// symbol entry is dropped when its last key is removed by a live update.
        /// </summary>
        private Dictionary<string, Dictionary<string, PositionCache>> _positionDictionary = new Dictionary<string, Dictionary<string, PositionCache>>();

        /// <summary>
        /// Simulated positions keyed by the full page-prefixed symbol, guarded by _simPositionLock.
        /// Only non-zero quantities are kept.
        /// </summary>
        private Dictionary<string, PositionCache> _simPositionDictionary = new Dictionary<string, PositionCache>();

        /// <summary>
        /// Grouping key to positions, replaced on each UpdateItemsSource and read by both
        /// GetSymbolParameter methods to expand checked groups.
        /// </summary>
        private Dictionary<string, List<PositionCache>> _itemsSourcePositionMap = new Dictionary<string, List<PositionCache>>();

        /// <summary>
        /// Transaction id of the latest snapshot query. OnPosition treats replies carrying it as a
        /// snapshot and all others as live updates.
        /// </summary>
        private Guid _queryId = Guid.Empty;

        /// <summary>
        /// Grouping key to its filter item, used to keep existing items (and their user state) when
        /// groups are rebuilt.
        /// </summary>
        private Dictionary<string, CheckItem> _itemsSourceMap = new Dictionary<string, CheckItem>();

        private int _simPage;

        /// <summary>
        /// Symbols whose position updates are accepted: class members, their underlyings and the
        /// underlyings of each listed month. It only grows; SetClassTypeInfo does not clear it.
        /// </summary>
        private readonly HashSet<string> _querySymbolHashSet = new HashSet<string>();

        private List<ClassTypeInfo> _classTypeInfoList = new List<ClassTypeInfo>();

        public List<ClassTypeInfo> ClassTypeInfoList
        {
            get => _classTypeInfoList;
            set
            {
                _classTypeInfoList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A changed page both schedules a rebuild, because only that page's simulated positions
        /// are shown, and raises CheckedUpdate at once.
        /// </summary>
        public int SimPage
        {
            get => _simPage;
            set
            {
                if (SetProperty(ref _simPage, value))
                {
                    _delayTimer?.Start();
                    RaisePropertyChanged();
                    CheckedUpdate?.Invoke(this);
                }
            }
        }

        private PositionAnalyzerPortfolio.DataStruct.FiltersGroupTypeEnum _filtersGroupType = PositionAnalyzerPortfolio.DataStruct.FiltersGroupTypeEnum.SymbolMonth;

        /// <summary>
        /// Changing the grouping schedules a rebuild; CheckedUpdate is not raised here, since the
        /// rebuilt items drive later updates.
        /// </summary>
        public PositionAnalyzerPortfolio.DataStruct.FiltersGroupTypeEnum FiltersGroupType
        {
            get => _filtersGroupType;
            set
            {
                if (_filtersGroupType == value) { return; }
                _filtersGroupType = value;
                _delayTimer?.Start();
                RaisePropertyChanged();
            }
        }

        private PositionAnalyzerPortfolio.DataStruct.DisplayTypeEnum _displayType = PositionAnalyzerPortfolio.DataStruct.DisplayTypeEnum.PositionAndSIMs;

        /// <summary>
        /// A changed display type schedules a rebuild and raises CheckedUpdate straight away.
        /// </summary>
        public PositionAnalyzerPortfolio.DataStruct.DisplayTypeEnum DisplayType
        {
            get => _displayType;
            set
            {
                if (_displayType == value) { return; }
                _displayType = value;
                _delayTimer?.Start();
                RaisePropertyChanged();
                CheckedUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// Smallest non-zero tick size seen across added classes, set by AddClassTypeInfo together
        /// with TickSizeDecimals.
        /// </summary>
        public decimal TickSize { get; private set; }

        public byte TickSizeDecimals { get; private set; }

        #region IOrderService：Order 模組委派
        private readonly IOrderService _orderService;
        #endregion
        #region ISymbolInfoService：Quote 模組委派
        private readonly ISymbolInfoService _symbolInfoService;
        #endregion

        /// <summary>
        /// Subscribes to the order service before anything else, so position events can arrive as
        /// soon as construction ends; until SetClassTypeInfo fills the query set, every one is
        /// ignored.
        /// </summary>
        public PositionsFilterViewModel(IOrderService orderService, ISymbolInfoService symbolInfoService, ITradingSessionService tradingSessionService)
        {
            _tradingSessionService = tradingSessionService;
            _symbolInfoService = symbolInfoService;
            _orderService = orderService;
            _orderService.OnPosition += OrderService_OnPosition;
            _orderService.OnSimPosition += OrderService_OnSimPosition;
            _orderService.OnQuerySimPosition += OrderService_OnQuerySimPosition;
            _orderService.OnPositionRemove += OrderService_OnPositionRemove;
            // Keeps item PropertyChanged handlers attached or detached as items are added to or
            // removed from ItemsSource.
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

            _topCheckItem.Display = _selectAll;

            // System.Timers.Timer repeats by default, which is why DoUpdateItemsSource stops it
            // before doing its work.
            _delayTimer = new Timer();
            _delayTimer.Elapsed += (s, e) => { DoUpdateItemsSource(); };
            _delayTimer.Interval = 1000;
        }

        /// <summary>
        /// Uses the session of the set's first symbol, with HashSet order unspecified, checked
        /// against local DateTime.Now. Null, missing or empty symbol sets count as out of session.
        /// </summary>
        private bool CheckInSession(ClassTypeInfo classTypeInfo)
        {
            if (classTypeInfo == null) { return false; }
            if (classTypeInfo.SymbolInfoHashSet == null) { return false; }
            if (classTypeInfo.SymbolInfoHashSet.Count == 0) { return false; }
            var firstOrDefault = classTypeInfo.SymbolInfoHashSet.First();
            return _tradingSessionService.GetTradingSession(firstOrDefault.Symbol).InSession(DateTime.Now);
        }

        /// <summary>
        /// Handles a full simulated-position list on a thread-pool thread. It does nothing until
        /// classes are set, and nothing when both the cache and the list are empty.
        /// </summary>
        private void OrderService_OnQuerySimPosition(List<SimPosition> simPositionList)
        {
            if (ClassTypeInfoList.Count == 0) { return; }
            Task.Run(() =>
            {
                var isChange = false;

                lock (_simPositionLock)
                {
                    if (_simPositionDictionary.Count == 0 && simPositionList.Count == 0) { return; }

                    // An empty list means no simulated positions remain, so the cache is emptied.
                    if (simPositionList.Count == 0)
                    {
                        _simPositionDictionary.Clear();
                        isChange = true;
                    }
                    else
                    {
                        // Entries whose symbol cannot be parsed as a page symbol are skipped here.
                        // Cached entries missing from a non-empty list stay cached, because only
                        // listed entries are applied.
                        foreach (var simPosition in simPositionList)
                        {
                            if (PositionAnalyzerPortfolio.Utility.GlobalFunction.ParsePageSymbol(simPosition.Symbol, out var symbol, out int _))
                            {
                                if (!_querySymbolHashSet.Contains(symbol)) { continue; }
                                if (UpdateSimPosition(simPosition)) { isChange = true; }
                            }
                        }
                    }
                }

                if (isChange) { _delayTimer?.Start(); }
            });
        }

        /// <summary>
        /// Single live update, applied off the calling thread under the simulated-position lock; a
        /// change only schedules a rebuild.
        /// </summary>
        private void OrderService_OnSimPosition(SimPosition simPosition, bool isLast)
        {
            Task.Run(() =>
            {
                var isChange = false;

                lock (_simPositionLock)
                {
                    isChange = UpdateSimPosition(simPosition);
                }

                if (isChange) { _delayTimer?.Start(); }
            });
        }

        /// <summary>
        /// Callers hold _simPositionLock. Symbols that parse as page symbols must have their base
        /// symbol in the query set; unparseable symbols are not filtered. A quantity of zero
        /// removes the entry, a new quantity overwrites the cached one, and a new non-zero symbol
        /// adds a cache flagged IsSim. Returns true only when the cache changed.
        /// </summary>
        private bool UpdateSimPosition(SimPosition simPosition)
        {
            if (PositionAnalyzerPortfolio.Utility.GlobalFunction.ParsePageSymbol(simPosition.Symbol, out var symbol, out int _))
            {
                if (!_querySymbolHashSet.Contains(symbol)) { return false; }
            }

            var isChange = false;

            if (_simPositionDictionary.ContainsKey(simPosition.Symbol))
            {
                if (simPosition.Quantity == 0)
                {
                    _simPositionDictionary.Remove(simPosition.Symbol);
                    isChange = true;
                }
                else
                {
                    if (_simPositionDictionary[simPosition.Symbol].Quantity != simPosition.Quantity)
                    {
                        _simPositionDictionary[simPosition.Symbol].Quantity = simPosition.Quantity;
                        isChange = true;
                    }
                }
            }
            else
            {
                if (simPosition.Quantity != 0)
                {
                    // SimPosition is accepted as a Position here, so the page prefix in its symbol
                    // is split into Symbol and SimPage by GetPositionCache.
                    var position = GetPositionCache(simPosition);
                    position.IsSim = true;
                    _simPositionDictionary[simPosition.Symbol] = position;
                    isChange = true;
                }
            }

            return isChange;
        }

        /// <summary>
        /// Handlers are added per item, so a VolShocksFiltersModel's check or vol-shock edits reach
        /// ItemsSource_PropertyChanged.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var i in e.OldItems)
                {
                    if (i is INotifyPropertyChanged newItem) { newItem.PropertyChanged -= ItemsSource_PropertyChanged; }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var i in e.NewItems)
                {
                    if (i is INotifyPropertyChanged newItem) { newItem.PropertyChanged += ItemsSource_PropertyChanged; }
                }
            }
        }

        /// <summary>
        /// Replaces the product set and starts a fresh position query. IsInSession starts false, so
        /// CheckInSession is consulted until some product is found in session.
        /// </summary>
        public void SetClassTypeInfo(List<ClassTypeInfo> list_classTypeInfo)
        {
            // Items are added only after the lists are cleared, and the query runs last so it uses
            // the finished symbol set.
            WriteLog("Start");

            _classTypeInfoList.Clear();
            _underlyingSymbolSet.Clear();
            IsInSession = false;

            foreach (var classTypeInfo in list_classTypeInfo)
            {
                // Non-option entries are skipped. Later classes are still added and
                // QueryPositions is still called.
                if (classTypeInfo.SymbolType != SymbolType.Option) { continue; }
                AddClassTypeInfo(classTypeInfo);

                // The |= together with the guard means that once one class is in session, the rest
                // are not checked.
                if (!IsInSession) { IsInSession |= CheckInSession(classTypeInfo); }
            }

            WriteLog("End");

            QueryPositions();
        }

        /// <summary>
        /// Registers one option class: adds it to the list, collects its query symbols and may
        /// lower TickSize. The reference symbol is the first non-"A" entry for the HOT month, else
        /// the first non-"A" entry; First throws if there is none. The reference symbol needs at
        /// least four dot-separated parts.
        /// </summary>
        private void AddClassTypeInfo(ClassTypeInfo classTypeInfo)
        {
            _classTypeInfoList.Add(classTypeInfo);

            var tickSize = decimal.Zero;
            var isQueryUnderlying = false;
            var months = classTypeInfo.MonthList;
            var symbol =
                (classTypeInfo.SymbolInfoHashSet.FirstOrDefault(i => (i as OptionSymbolInfo).Adj != "A" && i.Symbol.ParseTCoreSymbol().Month == classTypeInfo.HOT) ??
                classTypeInfo.SymbolInfoHashSet.First(i => (i as OptionSymbolInfo).Adj != "A")).Symbol;

            var arr = symbol.Split('.');
            var tCoreSymbol = $"{arr[0]}.{arr[1]}.{arr[2]}.{arr[3]}";

            var isWeeklies = false;
            // When the reference symbol's futures underlying has no ".U_", futures underlyings are
            // also added to _underlyingSymbolSet below.
            var isOption = !_symbolInfoService.GetUnderlyingF(symbol).Contains(".U_");

            foreach (var month in months)
            {
                // Weekly months rebuild the root from the last character. For example, month
                // "202405W2" gives root "a.b.c.TX2" and symbol "a.b.c.TX2.202405". A regular month
                // after a weekly one switches the root back to "a.b.c.TXO"; before any weekly
                // month the reference root is used.
                if (month.Contains("W"))
                {
                    isWeeklies = true;
                    tCoreSymbol = $"{arr[0]}.{arr[1]}.{arr[2]}.TX{month.Last()}";
                    symbol = $"{tCoreSymbol}.{month.Substring(0, month.IndexOf('W'))}";
                }
                else
                {
                    if (isWeeklies)
                    {
                        isWeeklies = false;
                        tCoreSymbol = $"{arr[0]}.{arr[1]}.{arr[2]}.TXO";
                    }
                    symbol = $"{tCoreSymbol}.{month}";
                }

                var underlyingF = _symbolInfoService.GetUnderlyingF(symbol);
                var underlying = _symbolInfoService.GetUnderlying(symbol);

                _querySymbolHashSet.Add(underlying);
                _underlyingSymbolSet.Add(underlying);

                _querySymbolHashSet.Add(underlyingF);
                if (isOption) _underlyingSymbolSet.Add(underlyingF);
            }

            // Adds every class symbol to the query set. The underlying of the first symbol is
            // added once, and the tick size comes from the first underlying that reports a
            // non-zero one.
            foreach (var item in classTypeInfo.SymbolInfoHashSet)
            {
                if (!isQueryUnderlying)
                {
                    _querySymbolHashSet.Add(_symbolInfoService.GetUnderlying(item.Symbol));
                    isQueryUnderlying = true;
                }

                _querySymbolHashSet.Add(item.Symbol);

                if (tickSize == decimal.Zero)
                {
                    tickSize = _symbolInfoService.GetTickSize(_symbolInfoService.GetUnderlying(item.Symbol));
                }
            }

            // Keeps the smallest tick size across classes. A class whose tick size stays zero also
            // sets TickSize to zero, because zero is less than any positive value.
            if (tickSize < TickSize || TickSize == decimal.Zero)
            {
                TickSize = tickSize;

                var decimalPlaces = (byte)0;
                // Counts decimals by dividing the factor by ten until the tick divides evenly. For
                // 0.05: 0.05 % 1 and 0.05 % 0.1 are non-zero, 0.05 % 0.01 is zero, so the result
                // is 2. A zero tick gives 0.
                for (decimal decimalFactor = 1; tickSize % decimalFactor != 0; decimalFactor /= 10)
                {
                    decimalPlaces++;
                }
                TickSizeDecimals = decimalPlaces;
            }
        }

        /// <summary>
        /// Starts a fresh snapshot. Both caches are emptied first so that only the replies to this
        /// query fill them.
        /// </summary>
        private void QueryPositions()
        {
            WriteLog("Start");

            lock (_simPositionLock)
            {
                _simPositionDictionary.Clear();
            }

            lock (_positionLock)
            {
                _positionDictionary.Clear();
            }

            // With no symbols to ask for, the list is emptied at once and listeners are notified
            // instead of waiting for replies.
            if (_querySymbolHashSet.Count == 0)
            {
                WriteLog("querySymbolHashSet.Count == 0");
                _itemsSourceMap.Clear();
                RunInUIThread(() => ItemsSource.Clear());
                ItemsSourceUpdate?.Invoke(this);
                return;
            }

            // The new id is set before the request goes out, so replies can be told apart from
            // live updates in OnPosition.
            _queryId = Guid.NewGuid();
            Task.Run(() =>
            {
                WriteLog($"_queryId: {_queryId}");
                // Empty exchange, broker and account filters with the query id as transaction id;
                // simulated positions are then requested through the OnQuerySimPosition path.
                _orderService.QueryPosition(string.Empty, string.Empty, string.Empty, null, _queryId.ToString());
                _orderService.QuerySimPosition();
            });
        }

        /// <summary>
        /// A null symbol list clears all real positions. Otherwise each listed symbol loses every
        /// keyed entry. Exceptions are logged, not rethrown.
        /// </summary>
        private void OrderService_OnPositionRemove(string exchange, string brokerId, string accountId, List<string> symbols)
        {
            var isChange = false;

            lock (_positionLock)
            {
                try
                {
                    if (symbols == null)
                    {
                        _positionDictionary.Clear();
                        isChange = true;
                    }
                    else
                    {
                        for (int i = 0; i < symbols.Count; i++)
                        {
                            if (_positionDictionary.ContainsKey(symbols[i]))
                            {
                                _positionDictionary.Remove(symbols[i]);
                                isChange = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", bIsException: true);
                }
            }

            if (isChange) { _delayTimer?.Start(); }
        }

        /// <summary>
        /// Snapshot replies (txid equal to _queryId) store non-flat positions and only schedule a
        /// rebuild on the last record. Any other txid is a live update that removes flat positions
        /// or adds the entry and refreshes its quantity.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            if (!_querySymbolHashSet.Contains(position.Symbol))
            {
                // Even when the last snapshot record is for a symbol that is ignored, the rebuild
                // is still scheduled, so the list reflects the completed snapshot.
                if (isLast && txid == _queryId.ToString()) { _delayTimer?.Start(); }
                return;
            }

            var isChange = false;

            WriteLog($"Symbol: {position.Symbol}, id: {txid}, isLast: {isLast}");

            if (txid == _queryId.ToString())
            {
                lock (_positionLock)
                {
                    if (position.SumLongQty != 0 || position.SumShortQty != 0)
                    {
                        if (!_positionDictionary.ContainsKey(position.Symbol))
                        {
                            _positionDictionary.Add(position.Symbol, new Dictionary<string, PositionCache>());
                        }

                        // Overwrites any earlier cache for the same key, so a repeated record
                        // keeps the newest values.
                        _positionDictionary[position.Symbol][position.Key] = GetPositionCache(position);
                    }
                }

                if (isLast) { isChange = true; }
            }
            else
            {
                lock (_positionLock)
                {
                    if (position.SumLongQty == 0 && position.SumShortQty == 0)
                    {
                        if (_positionDictionary.ContainsKey(position.Symbol))
                        {
                            if (_positionDictionary[position.Symbol].ContainsKey(position.Key))
                            {
                                _positionDictionary[position.Symbol].Remove(position.Key);
                                isChange = true;
                            }

                            if (_positionDictionary[position.Symbol].Count == 0)
                            {
                                _positionDictionary.Remove(position.Symbol);
                            }
                        }
                    }
                    else
                    {
                        if (!_positionDictionary.ContainsKey(position.Symbol))
                        {
                            _positionDictionary.Add(position.Symbol, new Dictionary<string, PositionCache>());
                            isChange = true;
                        }

                        if (!_positionDictionary[position.Symbol].ContainsKey(position.Key))
                        {
                            _positionDictionary[position.Symbol].Add(position.Key, GetPositionCache(position));
                            isChange = true;
                        }

                        // Only Quantity is refreshed on an existing entry; the other cached fields
                        // keep the values they had when the entry was created.
                        if (_positionDictionary[position.Symbol][position.Key].Quantity != position.Quantity)
                        {
                            _positionDictionary[position.Symbol][position.Key].Quantity = position.Quantity;
                            isChange = true;
                        }
                    }
                }
            }

            if (isChange) { _delayTimer?.Start(); }
        }

        /// <summary>
        /// Copies the order-service fields into a cache. A symbol with one colon is split: the part
        /// after it becomes Symbol, and the part before it, minus its first four characters,
        /// becomes SimPage. For example "abcd7:X" gives Symbol "X" and SimPage 7. A non-numeric
        /// remainder gives 0, and a prefix shorter than four characters makes Substring throw.
        /// </summary>
        private PositionCache GetPositionCache(Position position)
        {
            PositionCache positionCache = new PositionCache
            {
                AccountID = position.AccountID,
                BrokerID = position.BrokerID,
                Key = position.Key,
                Quantity = position.Quantity,
                BSType = position.BSType,
                AvgPrice = position.AveragePrice,
                LongQuantity = position.SumLongQty,
                ShortQuantity = position.SumShortQty
            };

            if (position.Symbol.Contains(":"))
            {
                var substring = position.Symbol.Split(':');

                if (substring.Length == 2)
                {
                    positionCache.Symbol = substring[1];
                    _ = int.TryParse(substring[0].Substring(4), out int result);
                    positionCache.SimPage = result;
                }
                else
                {
                    // With more than one colon the problem is logged and Symbol is left unset.
                    WriteLog("Symbol: " + position.Symbol + " is not correct format", bIsException: true);
                }
            }
            else
            {
                positionCache.Symbol = position.Symbol;
            }

            return positionCache;
        }

        /// <summary>
        /// Disposes every group item and empties all item maps and the visible collection under the
        /// items lock.
        /// </summary>
        private void ClearItemsSource()
        {
            lock (_itemsSourceLock)
            {
                foreach (var item in _itemsSourceMap.Values) { item.Dispose(); }
                _topCheckItem.Children.Clear();
                _itemsSourceMap.Clear();
                _itemsSourcePositionMap.Clear();
                RunInUIThread(() => ItemsSource.Clear());
            }
        }

        /// <summary>
        /// Copies cache contents under their locks, so grouping later works on a snapshot.
        /// Simulated positions are limited to the current SimPage. The account filter matches
        /// "BrokerID-AccountID" and applies only to real positions; simulated ones always pass.
        /// </summary>
        private IEnumerable<PositionCache> GetDisplayPositionList()
        {
            var positionList = new List<PositionCache>();
            var simPositionList = new List<PositionCache>();

            switch (_displayType)
            {
                case DisplayTypeEnum.PositionsOnly:
                    lock (_positionLock)
                    {
                        foreach (var positionDictionary in _positionDictionary.Values)
                        {
                            positionList.AddRange(positionDictionary.Values);
                        }
                    }
                    break;
                case DisplayTypeEnum.SIMsOnly:
                    lock (_simPositionLock)
                    {
                        simPositionList.AddRange(_simPositionDictionary.Values.Where(i => i.SimPage == SimPage));
                    }
                    break;
                case DisplayTypeEnum.PositionAndSIMs:
                case DisplayTypeEnum.PositionVsSIMs:
                    lock (_positionLock)
                    {
                        foreach (var positionDictionary in _positionDictionary.Values)
                        {
                            positionList.AddRange(positionDictionary.Values);
                        }
                    }
                    lock (_simPositionLock)
                    {
                        simPositionList.AddRange(_simPositionDictionary.Values.Where(i => i.SimPage == SimPage));
                    }
                    break;
            }

            if (_filterAccounts != null && _filterAccounts.Count != 0)
            {
                positionList = positionList.Where(i => _filterAccounts.Contains(i.BrokerID + "-" + i.AccountID)).ToList();
            }

            return positionList.Concat(simPositionList);
        }

        /// <summary>
        /// Regroups the positions with the helper for FiltersGroupType. Groups that are gone are
        /// disposed and removed, and new groups are added as checked items with zero vol shock.
        /// Existing items are left as they are, so user edits survive a rebuild.
        /// </summary>
        private void UpdateItemsSource(IEnumerable<PositionCache> positions)
        {
            WriteLog("positionDictionary.Count = " + _positionDictionary.Count + ", simPositionDictionary.Count = " + _simPositionDictionary.Count, null);

            lock (_itemsSourceLock)
            {
                var filter = GroupHelperFactory.GetFilter(_symbolInfoService, FiltersGroupType);
                _itemsSourcePositionMap = filter.GetGrouping(positions);

                var removeGroup = new HashSet<string>();
                foreach (var item in _itemsSourceMap)
                {
                    var key = item.Key;
                    if (key != _selectAll && !_itemsSourcePositionMap.ContainsKey(key))
                    {
                        item.Value.Dispose();
                        _topCheckItem.Children.Remove(item.Value);
                        removeGroup.Add(key);
                        RunInUIThread(() => ItemsSource.Remove(item.Value));
                    }
                }
                foreach (var key in removeGroup)
                {
                    _itemsSourceMap.Remove(key);
                }
                // The parent row is removed when no groups remain, and added again before the next
                // new group is inserted.
                if (_topCheckItem.Children.Count == 0)
                {
                    RunInUIThread(() => ItemsSource.Remove(_topCheckItem));
                }

                WriteLog("itemsSourcePositionMap.Count = " + _itemsSourcePositionMap.Count, null);
                if (_itemsSourcePositionMap.Count == 0) { return; }

                foreach (var key in _itemsSourcePositionMap.Keys)
                {
                    if (_itemsSourceMap.ContainsKey(key)) { continue; }
                    // Positions that the grouping helper leaves with an empty key never get a
                    // filter item.
                    if (key == "") { continue; }

                    // Symbol info for the group comes from its first position. The edit button is
                    // shown only for option symbols.
                    var symbol = _itemsSourcePositionMap[key][0].Symbol;
                    var symbolInfoBase = _symbolInfoService.GetSymbolInfo(symbol);
                    var volShocksFiltersModel = new VolShocksFiltersModel(_topCheckItem)
                    {
                        Display = key,
                        GroupingKey = key,
                        VolShocks = 0,
                        IsChecked = true,
                        SymbolInfoBase = symbolInfoBase,
                        EditButtonVisibility = symbolInfoBase is OptionSymbolInfo ? Visibility.Visible : Visibility.Collapsed
                    };
                    _topCheckItem.Children.Add(volShocksFiltersModel);
                    _itemsSourceMap.Add(key, volShocksFiltersModel);

                    if (!ItemsSource.Contains(_topCheckItem))
                    {
                        RunInUIThread(() => ItemsSource.Add(_topCheckItem));
                    }

                    // Inserts before the first item whose Display sorts after the new one. For
                    // example, with "A" and "C" present, "B" goes before "C"; otherwise it is
                    // appended. The loop breaks right after inserting because the collection has
                    // changed.
                    var isInsert = false;
                    foreach (var item in ItemsSource)
                    {
                        if (item != _topCheckItem && volShocksFiltersModel.Display.CompareTo(item.Display) < 0)
                        {
                            RunInUIThread(() => ItemsSource.Insert(ItemsSource.IndexOf(item), volShocksFiltersModel));
                            isInsert = true;
                            break;
                        };
                    }

                    if (!isInsert) { RunInUIThread(() => ItemsSource.Add(volShocksFiltersModel)); }
                }
            }
        }

        /// <summary>
        /// Runs on the timer thread, or on the caller's thread when FilterAccount triggers it. An
        /// empty selection clears everything. Errors are logged, and ItemsSourceUpdate is always
        /// raised in finally.
        /// </summary>
        private void DoUpdateItemsSource()
        {
            try
            {
                _delayTimer.Stop();
                IsLoading = true;

                var distincePosition = GetDisplayPositionList();

                // Count enumerates the concatenated lists once; UpdateItemsSource enumerates them
                // again.
                if (distincePosition.Count() == 0) { ClearItemsSource(); return; }

                UpdateItemsSource(distincePosition);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
            finally
            {
                IsLoading = false;
                ItemsSourceUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// Only VolShocksFiltersModel changes to VolShocks or IsChecked are forwarded; the parent
        /// item and other properties are ignored.
        /// </summary>
        private void ItemsSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CheckedUpdate != null)
            {
                if (sender is VolShocksFiltersModel)
                {
                    if (e.PropertyName == "VolShocks" || e.PropertyName == "IsChecked")
                    {
                        CheckedUpdate(this);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the item's class info with its grouping key; it relies on SymbolInfoBase having
        /// been set when the item was created.
        /// </summary>
        public Tuple<ClassTypeInfo, string> GetSymbolParameter(VolShocksFiltersModel volShocksFiltersModel)
        {
            return Tuple.Create(volShocksFiltersModel.SymbolInfoBase.ClassTypeInfo, volShocksFiltersModel.GroupingKey);
        }

        /// <summary>
        /// Dynamic skew groups results by grouping key; any other skew type groups them by contract
        /// symbol. Both run on a thread-pool thread under the items lock, so they do not overlap a
        /// rebuild.
        /// </summary>
        public Task<Dictionary<string, List<QuerySymbolParameters>>> GetSymbolParameterAsync(SkewTypeEnum skewType)
        {
            return Task.Run(() =>
            {
                lock (_itemsSourceLock)
                {
                    if (skewType == SkewTypeEnum.Dynamic)
                    {
                        return GetSymbolParameterByMonth();
                    }

                    return GetSymbolParameterBySymbol();
                }
            });
        }

        /// <summary>
        /// For each checked group (null and false are skipped), adds one parameter per position
        /// under its symbol. A non-zero VolShocks adds shocked copies. For example, VolShocks 5
        /// yields shocks 0, +5 and −5 in the same list. Positions of one symbol from several groups
        /// share one list.
        /// </summary>
        private Dictionary<string, List<QuerySymbolParameters>> GetSymbolParameterBySymbol()
        {
            Dictionary<string, List<QuerySymbolParameters>> queryCollection = new Dictionary<string, List<QuerySymbolParameters>>();

            for (int i = 0; i < ItemsSource.Count; i++)
            {
                if (ItemsSource[i] is VolShocksFiltersModel item)
                {
                    if (item.IsChecked.HasValue)
                    {
                        if (item.IsChecked.Value)
                        {
                            if (_itemsSourcePositionMap.TryGetValue(item.GroupingKey, out List<PositionCache> positionCaches))
                            {
                                foreach (var positionCache in positionCaches)
                                {
                                    if (!queryCollection.ContainsKey(positionCache.Symbol))
                                    {
                                        queryCollection.Add(positionCache.Symbol, new List<QuerySymbolParameters>());
                                    }

                                    var queryParameter = CreateQuerySymbolParameters(positionCache);
                                    queryCollection[positionCache.Symbol].Add(queryParameter);

                                    if (item.VolShocks != 0)
                                    {
                                        var up = CreateQuerySymbolParameters(positionCache, item.VolShocks);
                                        queryCollection[positionCache.Symbol].Add(up);

                                        var down = CreateQuerySymbolParameters(positionCache, -item.VolShocks);
                                        queryCollection[positionCache.Symbol].Add(down);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return queryCollection;
        }

        /// <summary>
        /// Keys results by grouping key. Shocked copies go into separate "&lt;key&gt;-up" and
        /// "&lt;key&gt;-down" lists. For example, key "X" with VolShocks 3 fills "X", "X-up" (+3)
        /// and "X-down" (−3), one entry per position each.
        /// </summary>
        private Dictionary<string, List<QuerySymbolParameters>> GetSymbolParameterByMonth()
        {
            Dictionary<string, List<QuerySymbolParameters>> queryCollection = new Dictionary<string, List<QuerySymbolParameters>>();

            for (int i = 0; i < ItemsSource.Count; i++)
            {
                if (ItemsSource[i] is VolShocksFiltersModel item)
                {
                    if (item.IsChecked.HasValue)
                    {
                        if (item.IsChecked.Value)
                        {
                            if (_itemsSourcePositionMap.TryGetValue(item.GroupingKey, out List<PositionCache> positionCaches))
                            {
                                foreach (var positionCache in positionCaches)
                                {
                                    if (!queryCollection.ContainsKey(item.GroupingKey))
                                    {
                                        queryCollection.Add(item.GroupingKey, new List<QuerySymbolParameters>());
                                    }

                                    var queryParameter = CreateQuerySymbolParameters(positionCache);
                                    queryCollection[item.GroupingKey].Add(queryParameter);

                                    if (item.VolShocks != 0)
                                    {
                                        var keyUp = item.GroupingKey + "-up";
                                        var up = CreateQuerySymbolParameters(positionCache, item.VolShocks);
                                        if (!queryCollection.ContainsKey(keyUp))
                                        {
                                            queryCollection.Add(keyUp, new List<QuerySymbolParameters>());
                                        }
                                        queryCollection[keyUp].Add(up);

                                        var keyDown = item.GroupingKey + "-down";
                                        var down = CreateQuerySymbolParameters(positionCache, -item.VolShocks);
                                        if (!queryCollection.ContainsKey(keyDown))
                                        {
                                            queryCollection.Add(keyDown, new List<QuerySymbolParameters>());
                                        }
                                        queryCollection[keyDown].Add(down);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return queryCollection;
        }

        /// <summary>
        /// Side is 1 for Buy and 2 for every other BSType; VolShock is left at its default.
        /// </summary>
        private QuerySymbolParameters CreateQuerySymbolParameters(PositionCache position)
        {
            return new QuerySymbolParameters()
            {
                Symbol = position.Symbol,
                Quantity = position.Quantity,
                Side = position.BSType == BSType.Buy ? 1 : 2,
                AvgPrice = position.AvgPrice,
                IsSims = position.IsSim,
            };
        }

        /// <summary>
        /// Same fields as the base overload with the shock added, so shocked and unshocked entries
        /// differ only in VolShock.
        /// </summary>
        private QuerySymbolParameters CreateQuerySymbolParameters(PositionCache position, int volShock)
        {
            var parameter = CreateQuerySymbolParameters(position);
            parameter.VolShock = volShock;
            return parameter;
        }

        /// <summary>
        /// Detaches the four order-service handlers and disposes the timer. Items in ItemsSource
        /// are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _orderService.OnPosition -= OrderService_OnPosition;
            _orderService.OnSimPosition -= OrderService_OnSimPosition;
            _orderService.OnQuerySimPosition -= OrderService_OnQuerySimPosition;
            _orderService.OnPositionRemove -= OrderService_OnPositionRemove;
            _delayTimer.Dispose();
        }

        private List<string> _filterAccounts;

        /// <summary>
        /// An empty list turns account filtering off, and a null list throws in string.Join before
        /// the filter is stored. The rebuild runs synchronously instead of through the timer.
        /// </summary>
        public void FilterAccount(List<string> accounts)
        {
            WriteLog(string.Join(", ", accounts));
            _filterAccounts = accounts;
            DoUpdateItemsSource();
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the action has run on the UI thread, so callers holding
        /// _itemsSourceLock keep it for that time. It needs Application.Current to exist.
        /// </summary>
        private void RunInUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                action?.Invoke();
            });
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so messages read
        /// "[PositionsFilterViewModel][Method] text".
        /// </summary>
        private void WriteLog(string strMsg, bool? bIsException = false, [CallerMemberName]string caller = "")
        {
            PositionAnalyzerPortfolioModule.WriteLog(string.Format("[{0}][{1}] {2}", GetType().Name, caller, strMsg), bIsException);
        }
    }
}
