/*
 * Turns raw bars from a history provider and a live quote provider into bars at this maker's
 * interval. OrderData asks the history provider for a range and starts quotes; arriving history is
 * put in front of sourceItems and parked in tempHistoryKDataList with status Reviced, and PushData
 * then converts it into resultItems through InsertToResult, moving status to Make and then
 * Finished. Live bars are appended to sourceItems and, as clones, merged into the last result bar
 * by AppendToResult and ResolveKData, or buffered while no results exist yet. Separate
 * reader-writer locks guard sourceItems, resultItems together with the quote buffer, and status,
 * and consumers follow changes through the Added, Update, Insert and Clear events.
 */
namespace TechnologyChart.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using DataStruct;
    using Interface;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services.Quote;

    // ReSharper disable once InconsistentNaming
    internal abstract class KDataMakerBase : IKDataMaker, IDisposable
    {
        /// <summary>
        /// Resolved once per type from the service locator and left null when no locator provider
        /// is set.
        /// </summary>
        protected static readonly IQuoteService quoteService;

        /// <summary>
        /// 历史K数据。
        /// </summary>
        private readonly IHistoryKDataProvider historyKDataProvider;

        /// <summary>
        /// 实时报价K数据。
        /// </summary>
        private readonly IQuoteKDataProvider quoteKDataProvider;

        /// <summary>
        /// 对齐数据db 的读写锁。
        /// </summary>
        private readonly ReaderWriterLockSlim sourceItemsReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Raw bars in ascending time, history in front and live bars behind; ReMakeKData rebuilds
        /// the results from a copy of it.
        /// </summary>
        private readonly List<KData> sourceItems = new List<KData>();

        /// <summary>
        /// 结果数据的读写锁。
        /// </summary>
        private readonly ReaderWriterLockSlim resultItemsReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 暂存的实时报价 K 数据。
        /// </summary>
        private readonly List<KData> tempQuoteKDataList = new List<KData>();

        /// <summary>
        /// 处理后的K数据。
        /// </summary>
        private readonly List<KData> resultItems = new List<KData>();

        /// <summary>
        /// Supplies Interval, the bucket time of each bar and the alignment grid.
        /// </summary>
        private readonly IIntervalProvider intervalProvider;

        /// <summary>
        /// 状态的读写锁。
        /// </summary>
        private readonly ReaderWriterLockSlim statusReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// History batch received but not yet converted; set by
        /// HistoryKDataProvider_HistoryDataAdd, converted and emptied by PushData, and null until
        /// the first batch arrives.
        /// </summary>
        private IList<KData> tempHistoryKDataList;

        /// <summary>
        /// Written through Status under statusReaderWriterLockSlim, but read without the lock.
        /// </summary>
        private ProviderStatusEnum status;

        /// <summary>
        /// Display format cached by ValueFormat; the empty string stands for not computed yet.
        /// </summary>
        private string valueFormat = string.Empty;

        /// <summary>
        /// 是否对齐区间值。
        /// </summary>
        public bool NeedAlignKDataList { get; set; }

        /// <summary>
        /// 合约相关信息。
        /// </summary>
        public SymbolInfoBase SymbolInfo { get; private set; }

        public IIntervalProvider IntervalProvider => this.intervalProvider;

        /// <summary>
        /// 获取K数据。
        /// </summary>
        public List<KData> ResultItems
        {
            // Returns a snapshot list, so callers can iterate while bars are added, though the
            // KData objects inside are the same ones resultItems holds.
            get
            {
                try
                {
                    this.resultItemsReaderWriterLockSlim.EnterReadLock();
                    return this.resultItems.ToList();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (this.resultItemsReaderWriterLockSlim.IsReadLockHeld)
                    {
                        this.resultItemsReaderWriterLockSlim.ExitReadLock();
                    }
                }
            }
        }

        public int ResultItemsCount
        {
            get
            {
                try
                {
                    this.resultItemsReaderWriterLockSlim.EnterReadLock();
                    return this.resultItems.Count;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (this.resultItemsReaderWriterLockSlim.IsReadLockHeld)
                    {
                        this.resultItemsReaderWriterLockSlim.ExitReadLock();
                    }
                }
            }
        }

        public ProviderStatusEnum Status
        {
            get { return this.status; }
            // StatusChanged fires on every assignment, even when the value does not change, and
            // only after the write lock is released, so handlers do not run under it.
            protected set
            {
                this.statusReaderWriterLockSlim.EnterWriteLock();
                if (this.status != value)
                {
                    this.status = value;
                }

                this.statusReaderWriterLockSlim.ExitWriteLock();
                this.StatusChanged?.Invoke(this, value);
            }
        }

        public string ValueFormat
        {
            get
            {
                if (string.IsNullOrEmpty(this.valueFormat))
                {
                    this.valueFormat = this.GetValueFormat(this.SymbolInfo);
                }

                return this.valueFormat;
            }
        }

        public event Action<IKDataMaker, ProviderStatusEnum> StatusChanged;

        public event Action<KData> KDataAdded;

        public event Action<KData> KDataUpdate;

        public event Action<IList<KData>> HistoryKDataInsert;

        public event Action KDataClear;

        public event Action<IKDataMaker> Release;

        public DateTime DataStartTime { get; private set; }

        public DateTime DataEndTime { get; private set; }

        /// <summary>
        /// Read straight from the interval provider, so a ReExpandDateTime there shows here at
        /// once.
        /// </summary>
        public int Interval
        {
            get { return this.intervalProvider.Interval; }
        }

        public abstract KTypeEnum KType { get; }

        public abstract TimeSpan DefaultOrderTimeSpan { get; }

        protected abstract bool IsSameDateTime(DateTime dateTime1, DateTime dateTime2);

        static KDataMakerBase()
        {
            if (ServiceLocator.IsLocationProviderSet)
            {
                quoteService = ServiceLocator.Current.GetInstance<IQuoteService>();
            }
        }

        /// <summary>
        /// Takes the interval provider's start and end as the initial request range and subscribes
        /// to both providers; Dispose removes these subscriptions.
        /// </summary>
        public KDataMakerBase(SymbolInfoBase symbolInfoBase, IIntervalProvider intervalProvider, IHistoryKDataProvider historyKDataProvider, IQuoteKDataProvider quoteKDataProvider)
        {
            this.SymbolInfo = symbolInfoBase;
            this.intervalProvider = intervalProvider;
            this.DataStartTime = intervalProvider.DataStartTime;
            this.DataEndTime = this.IntervalProvider.DataEndTime;
            this.historyKDataProvider = historyKDataProvider;
            this.quoteKDataProvider = quoteKDataProvider;
            this.historyKDataProvider.HistoryDataAdd += this.HistoryKDataProvider_HistoryDataAdd;
            this.quoteKDataProvider.KDataAdded += this.QuoteKDataProvider_KDataAdded;
        }

        /// <summary>
        /// 工厂方法。
        /// </summary>
        /// <param name="symbolInfo">合约相关信息。</param>
        /// <param name="intervalProvider">数据间隔服务供应商。</param>
        /// <param name="kType">数据类型。</param>
        /// <param name="tradingSessionService">交易时段服务。</param>
        /// <returns></returns>
        public static KDataMakerBase Factory(SymbolInfoBase symbolInfo, IIntervalProvider intervalProvider, KTypeEnum kType, ITradingSessionService tradingSessionService)
        {
            // Only minute and day kinds are built; any other kind returns null, so callers must
            // check the result.
            switch (kType)
            {
                case KTypeEnum.Minutes:
                    return new MinutesKDataMaker(symbolInfo, intervalProvider, tradingSessionService);
                case KTypeEnum.Days:
                    return new DaysKDataMakerBase(symbolInfo, intervalProvider, tradingSessionService);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 接收实时更新的K数据。
        /// </summary>
        /// <param name="quoteKDataProvider"></param>
        /// <param name="kData"></param>
        private void QuoteKDataProvider_KDataAdded(IQuoteKDataProvider quoteKDataProvider, KData kData)
        {
            // A live bar is accepted only if it is not older than the newest raw bar: with the
            // newest at 10:05, a 10:05 or 10:06 bar is kept and a 10:04 bar is dropped silently.
            this.sourceItemsReaderWriterLockSlim.EnterWriteLock();
            var isNew = this.sourceItems.Count <= 0 || this.sourceItems.Last().DataDateTime <= kData.DataDateTime;

            if (isNew)
            {
                this.sourceItems.Add(kData);
            }

            this.sourceItemsReaderWriterLockSlim.ExitWriteLock();
            if (isNew)
            {
                // A clone goes to the results because CheckSameKData rewrites the bar it merges,
                // and the raw copy in sourceItems must stay unchanged for ReMakeKData.
                this.AppendToResult(kData.Clone());
            }
        }

        /// <summary>
        /// 整理K数据。
        /// </summary>
        /// <param name="kData"></param>
        private void AppendToResult(KData kData)
        {
            try
            {
                // The lock is entered only if this thread does not already hold it.
                if (!this.resultItemsReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.resultItemsReaderWriterLockSlim.EnterWriteLock();
                }

                // Until history has produced a result bar there is nothing to merge into, so live
                // bars wait in the buffer.
                if (this.resultItems.Count == 0)
                {
                    this.tempQuoteKDataList.Add(kData);
                }
                else
                {
                    // The first live bar after results exist first replays the buffered bars in
                    // arrival order against the current last bar, then merges itself.
                    if (this.tempQuoteKDataList.Count != 0)
                    {
                        for (int i = 0; i < this.tempQuoteKDataList.Count; i++)
                        {
                            this.ResolveKData(this.resultItems[this.resultItems.Count - 1], this.tempQuoteKDataList[i]);
                        }

                        this.tempQuoteKDataList.Clear();
                    }

                    this.ResolveKData(this.resultItems[this.resultItems.Count - 1], kData);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a live bar that fails to merge is missing
                // from the results while it stays in sourceItems.
                TechnologyChartModule.Logger.Error(ex.StackTrace);
            }
            finally
            {
                if (this.resultItemsReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.resultItemsReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// 接收历史数据。
        /// </summary>
        /// <param name="historyKDataProvider"></param>
        /// <param name="kDataList">历史数据集合。</param>
        private void HistoryKDataProvider_HistoryDataAdd(IHistoryKDataProvider historyKDataProvider, IList<KData> kDataList)
        {
            try
            {
                // Raw bars at the front whose time is not after the batch's last time are
                // discarded, so the batch and the kept live bars do not overlap. With live bars at
                // 10:02 and 10:03 and a batch ending at 10:02, the 10:02 bar is removed and the
                // batch goes in before 10:03.
                this.sourceItemsReaderWriterLockSlim.EnterWriteLock();
                bool isTrue = false;
                if (kDataList.Count > 0 && this.sourceItems.Count > 0)
                {
                    while (this.sourceItems.Count > 0)
                    {
                        isTrue = kDataList[kDataList.Count - 1].DataDateTime < this.sourceItems[0].DataDateTime;

                        if (isTrue)
                        {
                            break;
                        }

                        this.sourceItems.RemoveAt(0);
                    }

                    if (!isTrue)
                    {
                        isTrue = this.sourceItems.Count == 0;
                    }
                }
                else
                {
                    // An empty batch, or no raw bars yet, needs no trimming.
                    isTrue = true;
                }

                if (isTrue)
                {
                    if (this.sourceItems.Count == 0)
                    {
                        this.sourceItems.AddRange(kDataList);
                    }
                    else
                    {
                        this.sourceItems.InsertRange(0, kDataList);
                    }

                    // Keeps the batch object itself for PushData, which clears it after
                    // converting.
                    this.tempHistoryKDataList = kDataList;
                    // Status Reviced tells listeners that PushData can now convert the batch.
                    this.Status = ProviderStatusEnum.Reviced;
                }
                else
                {
                    var exMessage = $"KDataMakerBase HistoryKDataProvider_HistoryDataAdd() Symbol = {historyKDataProvider.Symbol} kData not sorted.";
                    TechnologyChartModule.Logger.Error(exMessage);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (this.sourceItemsReaderWriterLockSlim.IsWriteLockHeld)
                {
                    this.sourceItemsReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// 解析K数据
        /// </summary>
        /// <param name="oriList">K数据。</param>
        private Task InsertToResult(IList<KData> oriList)
        {
            // Runs on the thread pool. Each bar is cloned, its time moved to its interval bucket,
            // and a bar in the same bucket as the previous result is merged into it through
            // CheckSameKData, so five 1-minute bars in one 5-minute bucket yield one bar. The
            // finished batch is placed before the existing results.
            return Task.Run(async () =>
            {
                var result = new List<KData>();
                if (oriList.Count != 0)
                {
                    var previous = oriList[0].Clone();
                    previous.DataDateTime = await this.intervalProvider.GetIntervalKDataTime(previous.DataDateTime);
                    result.Add(previous);

                    //order data iterate
                    for (var i = 1; i < oriList.Count; i++)
                    {
                        var kData = oriList[i].Clone();
                        kData.DataDateTime = await this.intervalProvider.GetIntervalKDataTime(kData.DataDateTime);
                        var kDatas = this.CheckSameKData(result[result.Count - 1], kData);
                        if (kDatas.Length == 1)
                        {
                            if (!this.NeedAlignKDataList)
                            {
                                // A merged bar replaces the last one, so it inherits that bar's
                                // predecessor link.
                                kDatas[0].SetPrevious(result[result.Count - 1].Previous);
                            }

                            result[result.Count - 1] = kDatas[0];
                        }
                        else
                        {
                            if (!this.NeedAlignKDataList)
                            {
                                // A bar that opens a new bucket is linked to the bar before it in
                                // this batch.
                                kDatas[1].SetPrevious(previous);
                            }

                            result.Add(kDatas[1]);
                        }

                        previous = result[result.Count - 1];
                    }
                }

                // Alignment inserts empty bars for grid times with no data, so the links are
                // rebuilt from the end; with alignment on and an empty batch the result is the
                // grid of empty bars alone.
                if (this.NeedAlignKDataList)
                {
                    result = await this.intervalProvider.AlignKDataList(result);
                    for (int i = result.Count - 1; i > 0; i--)
                    {
                        result[i].SetPrevious(result[i - 1]);
                    }
                }

                this.resultItemsReaderWriterLockSlim.EnterWriteLock();
                if (this.resultItems.Count != 0)
                {
                    // Links the old first result bar to the last inserted bar, keeping the chain
                    // continuous across the join.
                    this.resultItems[0].SetPrevious(result[result.Count - 1]);
                }

                this.resultItems.InsertRange(0, result);
                this.resultItemsReaderWriterLockSlim.ExitWriteLock();

                // Handlers run after the lock is released, on the thread pool thread.
                if (this.HistoryKDataInsert != null)
                {
                    this.HistoryKDataInsert(result);
                }
            });
        }

        /// <summary>
        /// 开始排序历史数据。
        /// </summary>
        public void OrderData()
        {
            // Requests DefaultOrderTimeSpan of history ending at the current start.
            var startDateTime = this.DataStartTime - this.DefaultOrderTimeSpan;
            this.OrderData(startDateTime, this.DataStartTime);
        }

        public void OrderData(TimeSpan timeSpan)
        {
            var startDateTime = this.DataStartTime - timeSpan;
            this.OrderData(startDateTime, this.DataStartTime);
        }

        /// <summary>
        /// Does nothing unless status is None. The requested range becomes DataStartTime and
        /// DataEndTime, and live quotes start right away, so quotes can arrive before history and
        /// wait in the buffer.
        /// </summary>
        public void OrderData(DateTime startDateTime, DateTime endDateTime)
        {
            if (this.Status != ProviderStatusEnum.None)
            {
                return;
            }

            this.DataStartTime = startDateTime;
            this.DataEndTime = endDateTime;
            this.Status = ProviderStatusEnum.Order;
            // The call is not awaited here; history comes back later through HistoryDataAdd.
            this.historyKDataProvider.OrderHistoryDataAsync(startDateTime, endDateTime);
            this.quoteKDataProvider.StartQuoteData();
        }

        /// <summary>
        /// 解析历史数据。
        /// </summary>
        public void ReMakeKData()
        {
            this.ClearResultKDataList();
            this.sourceItemsReaderWriterLockSlim.EnterReadLock();
            var items = this.sourceItems.ToList();
            this.sourceItemsReaderWriterLockSlim.ExitReadLock();
            // The conversion is started but not awaited, so results are rebuilt in the background
            // after KDataClear has fired.
            this.InsertToResult(items);
        }

        private void ClearResultKDataList()
        {
            this.resultItemsReaderWriterLockSlim.EnterWriteLock();
            this.resultItems.Clear();
            this.resultItemsReaderWriterLockSlim.ExitWriteLock();
            this.KDataClear?.Invoke();
        }

        /// <summary>
        /// 启动订阅实时数据。
        /// </summary>
        public void Start()
        {
            this.quoteKDataProvider.StartQuoteData();
        }

        /// <summary>
        /// 订阅实时数据停止。
        /// </summary>
        public void Stop()
        {
            this.quoteKDataProvider.StopQuoteData();
        }

        /// <summary>
        /// K 线数据同过份。
        /// </summary>
        /// <param name="lastKData"></param>
        /// <param name="newKData"></param>
        /// <returns></returns>
        protected KData[] CheckSameKData(KData lastKData, KData newKData)
        {
            // Within one bucket the new bar takes the wider high and low, the earlier open and the
            // running volume, and is changed in place. With last high 10, low 8, open 9 and
            // TodayVolume 100, and new high 9, low 7 and volume 30, the result has high 10, low 7,
            // open 9 and TodayVolume 130.
            if (this.IsSameDateTime(lastKData.DataDateTime, newKData.DataDateTime))
            {
                if (newKData.High < lastKData.High)
                {
                    newKData.High = lastKData.High;
                }

                if (newKData.Low > lastKData.Low)
                {
                    newKData.Low = lastKData.Low;
                }

                newKData.Open = lastKData.Open;

                // 再加上上一个点的成交量。
                newKData.TodayVolume = lastKData.TodayVolume + newKData.Volume;
                return new[] { newKData };
            }

            // A bar that opens a new bucket starts its running volume from its own volume and is
            // returned after the unchanged last bar.
            newKData.TodayVolume = newKData.Volume;
            return new[] { lastKData, newKData };
        }

        private string GetValueFormat(SymbolInfoBase symbolInfoBase)
        {
            // A tick size of 0.01 fails the whole-number test; 0.01 % 0.1 is not zero, so a digit
            // is added, and 0.01 % 0.01 is zero, which stops the loop at "0.00". A whole tick size
            // gives "#".
            if (symbolInfoBase.TickSize % 1m == decimal.Zero)
            {
                return "#";
            }

            var tickSize = 0.1m;
            var valueFormat = new System.Text.StringBuilder();
            valueFormat.Append("0.0");
            while (symbolInfoBase.TickSize % tickSize != decimal.Zero)
            {
                valueFormat.Append("0");
                tickSize /= 10;
            }

            return valueFormat.ToString();
        }

        /// <summary>
        /// Starts over on the last requested range: results and raw bars are emptied and the same
        /// range is requested again, allowed only in status None.
        /// </summary>
        public void ReOrderData()
        {
            if (this.Status != ProviderStatusEnum.None)
            {
                return;
            }

            this.ClearResultKDataList();
            this.sourceItemsReaderWriterLockSlim.EnterWriteLock();
            this.sourceItems.Clear();
            this.sourceItemsReaderWriterLockSlim.ExitWriteLock();
            this.OrderData(this.DataStartTime, this.DataEndTime);
        }

        public void Dispose()
        {
            // Handlers are detached before the providers are disposed, so no event from a
            // disposing provider reaches this maker; Release is raised last.
            this.historyKDataProvider.HistoryDataAdd -= this.HistoryKDataProvider_HistoryDataAdd;
            this.quoteKDataProvider.KDataAdded -= this.QuoteKDataProvider_KDataAdded;
            this.historyKDataProvider.Dispose();
            this.quoteKDataProvider.Dispose();
            this.Release?.Invoke(this);
        }

        /// <summary>
        /// Being async void, callers cannot await it or catch its errors. It relies on
        /// tempHistoryKDataList, which is set only once history has arrived.
        /// </summary>
        public async void PushData()
        {
            this.Status = ProviderStatusEnum.Make;
            // An empty batch is still converted when alignment is on, producing empty placeholder
            // bars for the whole grid.
            if (this.tempHistoryKDataList.Count > 0 || this.NeedAlignKDataList)
            {
                await this.InsertToResult(this.tempHistoryKDataList);
            }

            if (this.tempHistoryKDataList.Count > 0)
            {
                this.tempHistoryKDataList.Clear();
            }

            this.Status = ProviderStatusEnum.Finished;
        }

        /// <summary>
        /// This runs to completion under the write lock taken in AppendToResult, and errors reach
        /// the caller.
        /// </summary>
        private void ResolveKData(KData last, KData newOne)
        {
            // Waits synchronously for the bucket time of the live bar.
            newOne.DataDateTime = Task.Run(() => this.intervalProvider.GetIntervalKDataTime(newOne.DataDateTime)).GetAwaiter().GetResult();
            var kDatas = this.CheckSameKData(last, newOne);
            if (kDatas.Length == 1)
            {
                // A merged bar replaces the last one, keeps its predecessor link and is reported
                // through KDataUpdate; otherwise the bar is appended, linked to the old last bar
                // and reported through KDataAdded.
                kDatas[0].SetPrevious(this.resultItems[this.resultItems.Count - 1].Previous);
                this.resultItems[this.resultItems.Count - 1] = kDatas[0];
                this.KDataUpdate?.Invoke(kDatas[0]);
            }
            else
            {
                kDatas[1].SetPrevious(this.resultItems[this.resultItems.Count - 1]);
                this.resultItems.Add(kDatas[1]);
                this.KDataAdded?.Invoke(kDatas[1]);
            }
        }
    }
}
