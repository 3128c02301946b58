/*
 * Loads one range of historical K data for a symbol through the quote service and hands it to
 * listeners once. DoOrderDataAsync records the query range as local DateTimes and as ints, then
 * subscribes through the abstract SubKData. The quote service's minute and day events both arrive
 * at OnKData, which uses those ints to recognise its own reply. It then reads the items one by one
 * through GetKData, unsubscribes, sets Status to Finished and raises HistoryDataAdd. An order is
 * only accepted while Status is Initialized, and Status never returns to Initialized in this
 * class.
 */
namespace TechnologyChart.Model {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Interface;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using Predefine.Utilities;
    using TechnologyChart.DataStruct;

    /// <summary>历史数据提供者</summary>
    internal abstract class HistoryKDataProvider : KDataProviderBase, IHistoryKDataProvider {
        #region Fields

        /// <summary>
        /// Passed to every abstract Get/Sub/UnSub call, so subclasses only decide which minute or
        /// day API to use.
        /// </summary>
        protected readonly IQuoteService quoteService;

        /// <summary>
        /// Serializes the background processing of matching callbacks so two replies cannot build
        /// result lists at the same time.
        /// </summary>
        private readonly object lockObject = new object();

        #endregion Fields

        #region Constructors
        /// <summary>
        /// Both events go to the same handler, so every minute and day reply from this service
        /// reaches every provider that shares it, and IsMyOrder has to filter them; Dispose removes
        /// both subscriptions.
        /// </summary>
        public HistoryKDataProvider(IQuoteService quoteService, SymbolInfoBase symbolInfo)
            : base(symbolInfo) {
            this.quoteService = quoteService;

            this.quoteService.OnMinKData += OnKData;
            this.quoteService.OnDayKData += OnKData;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The span the parameterless OrderHistoryDataAsync loads, counted backwards from now or
        /// from the previous query start.
        /// </summary>
        public abstract TimeSpan DefaultOrderTimeSpan { get; }
        protected int QueryStartDateTimeInt { get; private set; } //不需要转换时区
        protected int QueryEndDateTimeInt { get; private set; } //不需要转换时区
        protected DateTime QueryStartDateTime { get; private set; } //已经转换时区
        protected DateTime QueryEndDateTime { get; private set; } //已经转换时区
        #endregion Properties

        #region Methods

        /// <summary>
        /// The minute K event also carries the piecewise key, which these requests leave empty.
        /// </summary>
        private void OnKData(string symbol, int startTime, int endTime, int count, string piecewiseKey) {
            OnKData(symbol, startTime, endTime, count);
        }

        #region Data Callback

        /// <summary>查询数据返回</summary>
        /// <param name="symbol">查询的品种</param>
        /// <param name="startTime">起始时间不转换时区</param>
        /// <param name="endTime">结束时间不转换时区</param>
        /// <param name="count">返回数据总条数，按照总条数拿数据</param>
        private void OnKData(string symbol, int startTime, int endTime, int count) {
            // The match is exact on symbol, start int and end int, so a reply for another provider
            // or another range is ignored.
            if (!IsMyOrder(symbol, startTime, endTime)) {
                return;
            }

            // The conversion runs on a pool thread, not on the thread that raised the quote event.
            Task.Run(() => {
                lock (this.lockObject) {

                    // Initialized means no order has been placed, so a reply that arrives before
                    // any order is dropped.
                    if (this.Status == ProviderStatusEnum.Initialized) {
                        return;
                    }

                    TechnologyChartModule.Logger.Debug(nameof(HistoryKDataProvider)
                        + $" {nameof(this.OnKData)}() symbol={symbol}, startTime={startTime}, endTime={endTime}, count={count}");
                    var result = new List<KData>();
                    // Items are read by index from 0 up to count-1 and the loop stops early at the
                    // first item marked IsLast, so the list can be shorter than count; a count of
                    // 0 yields an empty list that is still published.
                    for (var i = 0; i < count; i++) {
                        var kData = this.GetKData(this.quoteService, symbol, startTime, endTime, i);
                        if (kData == null) {
                            var msg = $"{nameof(HistoryKDataProvider)} OnKData() GetKData i = {i} is null.";
                            TechnologyChartModule.Logger.Error(msg);
                            // A missing item abandons the whole batch: nothing is unsubscribed,
                            // Status stays Order and no event is raised.
                            return;
                        }

                        var data = new KData {
                            Open = kData.OpenString.ToDecimal(),
                            High = kData.HighString.ToDecimal(),
                            Low = kData.LowString.ToDecimal(),
                            Close = kData.CloseString.ToDecimal(),
                        };

                        // Zero prices are only logged; the bar is still added.
                        if (data.Open == 0 || data.High == 0 || data.Low == 0 || data.Close == 0) {
                            TechnologyChartModule.Logger.Debug($"{nameof(KDataProviderBase)} OnKData() KData.OHLC have 0. Symbol = {symbol}, kData.DataDateTime = {data.DataDateTime.ToString("yyyyMMdd HH:mm:ss")}");
                        }

                        data.DataDateTime = this.GetDateTime(kData.Date, kData.Time).ToLocalTime(); //最后进行时区转换
                        data.Volume = kData.Volume;
                        data.UnchVolume = kData.UnchVolume;
                        result.Add(data);

                        if (kData.IsLast) {
                            break;
                        }
                    }

                    // this.Symbol equals the reply's symbol here because IsMyOrder checked it.
                    this.UnSubKData(this.quoteService, this.Symbol, startTime, endTime);
                    this.Status = ProviderStatusEnum.Finished;

                    if (this.HistoryDataAdd != null) {
                        // Handlers run on yet another pool thread, outside the lock, so a UI
                        // subscriber must marshal the list itself.
                        Task.Run(() => {
                            this.HistoryDataAdd(this, result);
                        });
                    }
                }
            });

        }

        #endregion Data Callback

        #region Order Data

        /// <summary>请求数据，加载defaultOrderTimeSpan内的数据</summary>
        public void OrderHistoryDataAsync() {
            // Example: with a two-hour default span and no earlier query, this loads from two
            // hours ago up to now.
            OrderHistoryDataAsync(this.DefaultOrderTimeSpan);
        }

        /// <summary>请求数据，加载一段时间数据</summary>
        /// <param name="startDate">起始时间，不转换时区</param>
        /// <param name="endDate">结束时间，不转换时区</param>
        public async void OrderHistoryDataAsync(DateTime startDate, DateTime endDate) {
            // async void returns at the first await, so the caller cannot wait for the
            // subscription or see its exceptions.
            await this.DoOrderDataAsync(SymbolInfo, startDate, endDate);
        }

        /// <summary>请求数据，加载一段时间数据，加载QueryStartDateTime往前的数据</summary>
        /// <param name="timeSpan">时间长度，值会使用负数</param>
        public void OrderHistoryDataAsync(TimeSpan timeSpan) {
            // Loads the span that ends where the previous query started; the first query ends
            // at the current time.
            var endDate = QueryStartDateTime == default(DateTime) ? DateTime.Now : QueryStartDateTime;
            // Example: with endDate at 10:00 and a 2h span, startDate is 08:00.
            var startDate = endDate - timeSpan;
            this.OrderHistoryDataAsync(startDate, endDate);
        }

        #endregion Order Data

        private Task DoOrderDataAsync(SymbolInfoBase symbolInfo, DateTime startDate, DateTime endDate) {

            // Any call after the first order returns an already completed task and queries
            // nothing.
            if (this.Status != ProviderStatusEnum.Initialized) {
                return Task.FromResult(new CancellationToken(true));
            }

            // Status is set synchronously, before the task runs, so a second call made right away
            // is already rejected.
            this.Status = ProviderStatusEnum.Order;

            return Task.Run(() => {
                this.QueryStartDateTime = startDate; //已经转换时区
                this.QueryEndDateTime = endDate; //已经转换时区
                this.QueryStartDateTimeInt = GetIntDate(startDate); //改换时区，不需要转换时区
                this.QueryEndDateTimeInt = GetIntDate(endDate); //改换时区，不需要转换时区

                // The int values passed here are the ones IsMyOrder compares replies against.
                this.SubKData(this.quoteService, symbolInfo.Symbol, this.QueryStartDateTimeInt, this.QueryEndDateTimeInt);
            });
        }

        #region Order/Sub/Subscribe/Request

        protected abstract KDataBase GetKData(IQuoteService quoteService, string symbol, int startTime, int endTime, int count);

        protected abstract void SubKData(IQuoteService quoteService, string symbol, int startTime, int endTime);

        protected abstract void UnSubKData(IQuoteService quoteService, string symbol, int startTime, int endTime);

        private bool IsMyOrder(string symbol, int startTime, int endTime) {
            return symbol == this.Symbol && startTime == this.QueryStartDateTimeInt && endTime == this.QueryEndDateTimeInt;
        }

        #endregion Order/Sub/Subscribe/Request

        #region Public Methods

        /// <summary>清理数据</summary>
        public override void Dispose() {
            this.quoteService.OnMinKData -= OnKData;
            this.quoteService.OnDayKData -= OnKData;
            // An unsubscribe is only sent if an order was placed, using the recorded query ints.
            if (this.Status != ProviderStatusEnum.Initialized) {
                this.UnSubKData(this.quoteService, this.Symbol, this.QueryStartDateTimeInt, this.QueryEndDateTimeInt);
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Raised once per finished order with the converted bars in the order GetKData returned
        /// them.
        /// </summary>
        public event Action<IHistoryKDataProvider, IList<KData>> HistoryDataAdd;


        #endregion Methods

        #region Status

        public ProviderStatusEnum Status { get; private set; }

        #endregion Status
    }
}
