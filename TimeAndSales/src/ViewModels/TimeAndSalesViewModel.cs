/*
 * Keeps a newest-first list of trades for one symbol, fed by the quote service's match-list
 * events. SetSymbol stops the old subscription, clears the rows under uiThreadLockObject and
 * subscribes again. Each event reports a total entry count, and a background task fetches the
 * missing entries by index and converts the valid ones to TimeSalesData. The same task links,
 * colours and groups each new row against its neighbour. currentCount records how many entries are
 * already taken in, and a write lock lets only one task fetch at a time.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using CommonServiceLocator;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using TimeAndSales.DataStruct;

namespace TimeAndSales.ViewModels
{
    public class TimeAndSalesViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Number of match-list entries already taken in for the current symbol; incremental
        /// fetches start at this index.
        /// </summary>
        private int currentCount = 0;
        /// <summary>
        /// Serialises the background fetch tasks, so only one at a time reads currentCount and
        /// changes the rows.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Raised from a background task, not the UI thread, once the first rows are in
        /// ItemsSource.
        /// </summary>
        public event Action<TimeAndSalesViewModel> Loaded;
        private IQuoteService quoteService;
        private ISymbolInfoService symbolInfoService;

        /// <summary>
        /// On a first load with more entries than this, the newest this many are fetched and shown
        /// before the older ones.
        /// </summary>
        private int firstDataCount = 100;
        private int hihgLightQty = 10;

        public int HihgLightQty
        {
            set {
                if (hihgLightQty == value) { return; }
                hihgLightQty = value;
                this.RaisePropertyChanged();
            }
            get { return hihgLightQty; }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) { return; }
                isLoading = value;
                this.RaisePropertyChanged();
            }
        }

        private string symbol;
        /// <summary>
        /// The setter goes through SetSymbol, which changes the stored symbol only when the symbol
        /// service knows it.
        /// </summary>
        public string Symbol
        {
            get => symbol;
            set
            {
                if (symbol == value) { return; }
                this.SetSymbol(value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Used by the view's XAML; takes the services from the locator the way the widgets and the workspace do.
        /// </summary>
        public TimeAndSalesViewModel() : this(ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService(), ServiceLocator.Current.GetInstance<ISymbolInfoService>()) { }

        /// <summary>
        /// Subscribes to OnSubSecurityClear at once; Release removes that handler.
        /// </summary>
        public TimeAndSalesViewModel(IQuoteService quoteService, ISymbolInfoService symbolInfoService)
        {
            this.quoteService = quoteService;
            this.symbolInfoService = symbolInfoService;            
            // Lets WPF read ItemsSource while the background task changes it; every change to
            // ItemsSource holds this lock. The lock object is a field initializer, so it already
            // exists here.
            BindingOperations.EnableCollectionSynchronization(this.ItemsSource, uiThreadLockObject);

            quoteService.OnSubSecurityClear += QuoteService_OnSubSecurityClear;
        }


        public ObservableCollection<TimeSalesData> ItemsSource { get; } = new ObservableCollection<TimeSalesData>();
        private readonly object uiThreadLockObject = new object();

        /// <summary>
        /// Stop runs first, while Symbol still holds the old value, so the unsubscribe uses the
        /// right symbol. IsLoading set to true makes the next event take the two-stage initial
        /// load.
        /// </summary>
        public void SetSymbol(string symbol)
        {
            this.Stop();
            if(symbolInfoService.GetSymbolInfo(symbol) == null) return;

            // Under the rows' lock, which a task still fetching the old symbol takes to check the
            // symbol before each change, so it adds no rows and sets no currentCount after this.
            lock (uiThreadLockObject)
            {
                this.symbol = symbol;
                currentCount = 0;
                ItemsSource.Clear();
            }
            IsLoading = true;
            this.Start();
        }

        private bool isStarted = false;
        /// <summary>
        /// isStarted keeps the handler from being added twice. Nothing is subscribed while Symbol
        /// is null or empty.
        /// </summary>
        public void Start()
        {
            if (isStarted)
                return;

            if (!string.IsNullOrEmpty(Symbol))
            {
                isStarted = true;
                quoteService.OnMatchListData += QuoteService_OnMatchListData;
                quoteService.SubMatchList(Symbol, 0, 0);
                TimeAndSalesModule.Logger.Debug($"{nameof(TimeAndSalesViewModel)} {nameof(Start)}() {nameof(quoteService.SubMatchList)} = {Symbol}");
            }
        }

        /// <summary>
        /// Uses the current Symbol, so it must run before the symbol changes, as SetSymbol does.
        /// </summary>
        public void Stop()
        {
            if (!isStarted)
                return;

            if (!string.IsNullOrEmpty(Symbol))
            {
                isStarted = false;
                quoteService.OnMatchListData -= QuoteService_OnMatchListData;
                quoteService.UnSubMatchList(Symbol, 0, 0);
                TimeAndSalesModule.Logger.Debug($"{nameof(TimeAndSalesViewModel)} {nameof(Stop)}() {nameof(quoteService.UnSubMatchList)} = {Symbol}");
            }
        }

        /// <summary>
        /// Call when the view model is discarded, so the quote service no longer holds either
        /// handler.
        /// </summary>
        public void Release()
        {
            this.Stop();
            quoteService.OnSubSecurityClear -= QuoteService_OnSubSecurityClear;
        }

        private void QuoteService_OnSubSecurityClear(string symbol)
        {
            if (symbol == this.Symbol)
            {
                // Reloads the same symbol: SetSymbol stops, clears and subscribes again (the setter
                // ignores the current symbol, and an empty one is unknown to the symbol service).
                this.SetSymbol(symbol);
            }
        }

        /// <summary>
        /// count is the total number of entries the service holds for the symbol, fetched by
        /// indexes 0 to count-1; higher indexes end up nearer the top of the list.
        /// </summary>
        private void QuoteService_OnMatchListData(string symbol, int startTime, int endTime, int count)
        {
            TimeAndSalesModule.Logger.Error($"{nameof(TimeAndSalesViewModel)} {nameof(QuoteService_OnMatchListData)}()" + 
                $"SubSymbol = {Symbol}, " +
                $"{nameof(symbol)} = {symbol}, {nameof(startTime)} = {startTime}, {nameof(endTime)} = {endTime}, {nameof(count)} = {count}");

            // Events for any other symbol are ignored.
            if (symbol != this.Symbol) { return; }

            // A zero count means no trades, so loading ends with an empty list.
            if(count == 0)
            {
                this.IsLoading = false;
                return;
            }

            Task.Run(() =>
            {
                // Read before the write lock is taken, so it tells whether rows existed when this
                // task began.
                var isFirstData = ItemsSource.Count == 0;
                try
                {
                    readerWriterLockSlim.EnterWriteLock();
                    // A count no greater than what is already taken in means nothing new, e.g.
                    // count 120 with currentCount 120 returns here.
                    if (count <= currentCount)  { return; }

                    List<MatchListData> matchListDataList = null;

                    // Totals of 100 or fewer skip the two-stage load and use the incremental path
                    // from currentCount.
                    if (count <= firstDataCount)  { this.IsLoading = false; }

                    // Example with count 250: indexes 150 to 249 are appended first and Loaded is
                    // raised, then indexes 0 to 149 are appended below them, and currentCount
                    // becomes 250.
                    if (this.IsLoading)
                    {
                        matchListDataList = GetMatchListDataList(symbol, count - firstDataCount, count - 1);
                        // A missing entry aborts the batch with currentCount unchanged, so a later
                        // event retries it.
                        if (matchListDataList == null) { return; }
                        // Each change re-checks the symbol under the rows' lock, so a task for a
                        // replaced symbol changes nothing.
                        lock (uiThreadLockObject) { if (symbol != this.symbol) return; AddToItemsSource(matchListDataList); }
                        Loaded?.Invoke(this);
                        matchListDataList = GetMatchListDataList(symbol, 0, count - firstDataCount - 1);
                        // When the older part fails, the newest rows are removed too and IsLoading
                        // stays true, so the next event reloads both stages from the start.
                        if (matchListDataList == null) { lock (uiThreadLockObject) if (symbol == this.symbol) ItemsSource.Clear(); return; }
                        lock (uiThreadLockObject) { if (symbol != this.symbol) return; AddToItemsSource(matchListDataList); }                        
                        this.IsLoading = false;
                    }
                    else
                    {
                        // Fetches only the entries past currentCount, e.g. count 105 with
                        // currentCount 100 fetches indexes 100 to 104.
                        matchListDataList = GetMatchListDataList(symbol, currentCount, count - 1);
                        if (matchListDataList == null) { return; }
                        lock (uiThreadLockObject) { if (symbol != this.symbol) return; InsertToItemsSource(matchListDataList); }
                        // Loaded is raised here only when this task started from an empty list.
                        if (isFirstData) Loaded?.Invoke(this);
                    }
                    lock (uiThreadLockObject) if (symbol == this.symbol) currentCount = count;
                }
                catch (Exception ex)
                {
                    TimeAndSalesModule.Logger.Error($"{nameof(TimeAndSalesViewModel)} {nameof(QuoteService_OnMatchListData)}(){Environment.NewLine}" + ex.StackTrace);
                    
                }
                finally
                {
                    // The lock is released only if held, since EnterWriteLock itself may have
                    // thrown.
                    if (readerWriterLockSlim.IsWriteLockHeld) readerWriterLockSlim.ExitWriteLock();
                }
            });
        }

        /// <summary>
        /// Appends lower-index entries below the existing rows. The list is walked from its highest
        /// index to its lowest, so each appended row has a lower index than the row above it. Each
        /// new row links to the current bottom row and recolours that row against its own price.
        /// </summary>
        private void AddToItemsSource(List<MatchListData> matchListDataList)
        {
            for (int index = matchListDataList.Count - 1; index >= 0; index--)
            {
                var timeSalesData = GetTimeSalesData(matchListDataList[index]);
                if (timeSalesData == null) { continue; }
                if (ItemsSource.Count > 0)
                {
                    timeSalesData.NextNode = ItemsSource[ItemsSource.Count - 1];
                    timeSalesData.NextNode.PreviousNode = timeSalesData;
                    // The newer row's colour, from its own bid/ask against this row's price, as
                    // InsertToItemsSource colours a new row.
                    if (timeSalesData.NextNode.OriginalBid >= timeSalesData.OriginalPrice) { timeSalesData.NextNode.PriceColor = 1; }
                    else if (timeSalesData.NextNode.OriginalAsk <= timeSalesData.OriginalPrice) { timeSalesData.NextNode.PriceColor = 2; }
                    else { timeSalesData.NextNode.PriceColor = 0; }
                    // Equal prices keep the group and a change flips it, e.g. prices 100, 100, 101
                    // going down give groups g, g and 1-g.
                    if (timeSalesData.OriginalPrice == timeSalesData.NextNode.OriginalPrice)
                    {
                        timeSalesData.PriceGroup = timeSalesData.NextNode.PriceGroup;
                    }
                    else
                    {
                        timeSalesData.PriceGroup = (timeSalesData.NextNode.PriceGroup == 0)? 1 : 0;
                    }
                }
                ItemsSource.Add(timeSalesData);
            }
        }

        /// <summary>
        /// Puts higher-index entries on top in index order, so the highest index ends at row 0.
        /// Each new row links to the old top row and gets PriceColor 1 if its bid is at or above
        /// that row's price, 2 if its ask is at or below it, else 0. For example, bid 100 against a
        /// previous price of 100 gives 1.
        /// </summary>
        private void InsertToItemsSource(List<MatchListData> matchListDataList)
        {
            for (int index = 0; index < matchListDataList.Count; index++)
            {
                var timeSalesData = GetTimeSalesData(matchListDataList[index]);
                if (timeSalesData == null) { continue; }
                if (ItemsSource.Count > 0)
                {
                    timeSalesData.PreviousNode = ItemsSource[0];
                    timeSalesData.PreviousNode.NextNode = timeSalesData;
                    if (timeSalesData.OriginalBid >= timeSalesData.PreviousNode.OriginalPrice) { timeSalesData.PriceColor = 1; }
                    else if (timeSalesData.OriginalAsk <= timeSalesData.PreviousNode.OriginalPrice) { timeSalesData.PriceColor = 2; }
                    else { timeSalesData.PriceColor = 0; }
                    if (timeSalesData.OriginalPrice == timeSalesData.PreviousNode.OriginalPrice)
                    {
                        timeSalesData.PriceGroup = timeSalesData.PreviousNode.PriceGroup;
                    }
                    else
                    {
                        timeSalesData.PriceGroup = (timeSalesData.PreviousNode.PriceGroup == 0) ? 1 : 0;
                    }
                }
                ItemsSource.Insert(0, timeSalesData);
            }
        }

        /// <summary>
        /// Fetches indexes startIndex to endIndex inclusive. An empty range, where start is greater
        /// than end, gives an empty list, and any null entry makes the whole result null.
        /// </summary>
        private List<MatchListData> GetMatchListDataList(string symbol, int startIndex, int endIndex)
        {
            var matchListDataList = new List<MatchListData>();
            for (int index = startIndex; index <= endIndex; index++)
            {
                var matchListData = quoteService.GetMatchListData(symbol, 0, 0, index);
                if (matchListData == null) return null;
                matchListDataList.Add(matchListData);
            }
            return matchListDataList;
        }

        /// <summary>
        /// date holds eight digits in year, month, day order and time holds hhmmss as an int, e.g.
        /// time 93005 gives 09:30:05. The result is read as UTC and converted to local time. A date
        /// with fewer than eight digits makes Substring throw.
        /// </summary>
        private DateTime GetDateTime(int date, int time)
        {
            var t = string.Format(
                 "{0:00}:{1:00}:{2:00}", time / 10000 % 100, time / 100 % 100, time % 100);
            var d = date.ToString();
            d = $"{d.Substring(0, 4)}/{d.Substring(4, 2)}/{d.Substring(6, 2)}";
            return DateTime.SpecifyKind(DateTime.Parse(d + " " + t), DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Rejects entries with a non-positive date, time or price. A non-positive quantity is
        /// rejected only when the symbol does not start with TC.F.U_.
        /// </summary>
        private bool IsNotValidMatchListData(MatchListData matchListData)
        {
            bool result = (matchListData.Date <= 0  ||
                matchListData.FilledTime <= 0 ||
                matchListData.TradingPrice <= 0 ||
                matchListData.Symbol.StartsWith("TC.F.U_") == false && matchListData.TradeQuantity <= 0);
            if(result)
            {
                TimeAndSalesModule.Logger.Debug($"matchListData not valid. {matchListData.SerializableToJson()}");
            }
            return result;
        }

        /// <summary>
        /// Returns null for invalid entries, which both list builders skip.
        /// </summary>
        private TimeSalesData GetTimeSalesData(MatchListData matchListData)
        {
            if(IsNotValidMatchListData(matchListData))
            {
                return null;
            }
            var timeSalesData = new TimeSalesData();
            timeSalesData.FilledDatetime = GetDateTime(matchListData.Date, matchListData.FilledTime);
            timeSalesData.Price = matchListData.TradingPriceString;
            timeSalesData.OriginalPrice = matchListData.TradingPrice;
            timeSalesData.OriginalAsk = matchListData.Ask;
            timeSalesData.OriginalBid = matchListData.Bid;
            timeSalesData.Qty = matchListData.TradeQuantity;
            timeSalesData.Symbol = matchListData.Symbol;
            return timeSalesData;
        }
    }
}
