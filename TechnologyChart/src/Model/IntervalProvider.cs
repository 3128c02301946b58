/*
 * Keeps the grid of bar times for one symbol and interval. intervalSet holds the covered interval
 * times, filled by derived classes through the abstract ExpandDateTime, and dataDateTimeSortedSet
 * collects the times of bars handed to AddDataDateTime. DataStartTime reads the earliest interval
 * under intervalReaderWriterLockSlim, and ExpandDateTime(TimeSpan) and ReExpandDateTime turn it
 * into new ranges for the abstract overload. AlignKDataList walks a bar list against the collected
 * times and yields one bar per collected time.
 */
namespace TechnologyChart.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DataStruct;
    using Interface;
    using Predefine.Utilities;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Interfaces;

    internal abstract class IntervalProvider : IIntervalProvider
    {
        /// <summary>
        /// Guards intervalSet; it is protected so derived classes can take it around their own
        /// writes to intervalSet.
        /// </summary>
        protected readonly ReaderWriterLockSlim intervalReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// K 线数据时间。
        /// </summary>
        private readonly ReaderWriterLockSlim dataDateTimeReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Distinct bar times added by AddDataDateTime, kept in ascending order; AlignKDataList
        /// uses them as the reference timeline and ReExpandDateTime empties them.
        /// </summary>
        private readonly SortedSet<DateTime> dataDateTimeSortedSet = new SortedSet<DateTime>();

        /// <summary>
        /// K 线数据的结束时间。
        /// </summary>
        public DateTime DataEndTime { get; } = DateTime.Today.AddDays(2);

        protected readonly SymbolInfoBase symbolInfoBase;

        /// <summary>
        /// 存储数据间隔的集合。
        /// </summary>
        protected readonly SortedSet<DateTime> intervalSet = new SortedSet<DateTime>();

        /// <summary>
        /// 交易时段服务。
        /// </summary>
        protected readonly ITradingSessionService tradingSessionService;

        /// <summary>
        /// If tradingSessionService is null the error is logged and construction stops, leaving
        /// Interval at 0, the fields null and no range expanded.
        /// </summary>
        public IntervalProvider(SymbolInfoBase symbolInfoBase, ITradingSessionService tradingSessionService, int interval)
        {
            if (tradingSessionService == null)
            {
                TechnologyChartModule.Logger.Error($"KDataProviderBase TradingSessionService is null.");
                return;
            }

            this.Interval = interval;
            this.tradingSessionService = tradingSessionService;
            this.symbolInfoBase = symbolInfoBase;
            // This runs the derived ExpandDateTime before any derived constructor body.
            // intervalSet is still empty here, so DataStartTime yields tomorrow and the first
            // range runs from tomorrow to DataEndTime, two days after today. The returned task is
            // not awaited.
            this.ExpandDateTime(this.DataStartTime, this.DataEndTime);
        }

        /// <summary>
        /// 获取 K 数据的开始时间。
        /// 备注：<br />
        /// - 有可能 intervalSet 集合为空，因为附件图表的合约订阅可能会失败。<br />
        /// </summary>
        public DateTime DataStartTime
        {
            // Returns the earliest interval time; when the set is empty or reading fails it falls
            // back to tomorrow's date.
            get
            {
                try
                {
                    this.intervalReaderWriterLockSlim.EnterReadLock();
                    if (this.intervalSet.Count > 0)
                    {
                        return this.intervalSet.First();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The read lock is released only if it was actually entered, so a failure in
                    // EnterReadLock does not raise a second exception here.
                    if (this.intervalReaderWriterLockSlim.IsReadLockHeld)
                    {
                        this.intervalReaderWriterLockSlim.ExitReadLock();
                    }
                }

                // 出现错误时返回明天.
                return DateTime.Today.AddDays(1);
            }
        }

        public int Interval { get; private set; }

        /// <summary>
        /// Extends the covered range backward: with a start of 09:00 and a span of one hour, the
        /// abstract overload is asked for 08:00 to 09:00.
        /// </summary>
        public virtual Task ExpandDateTime(TimeSpan timeSpan)
        {
            var startTime = this.DataStartTime;
            return this.ExpandDateTime(startTime - timeSpan, startTime);
        }

        /// <summary>
        /// Changing the interval rebuilds both sets from scratch; passing the current interval does
        /// nothing.
        /// </summary>
        public virtual Task ReExpandDateTime(int interval)
        {
            if (this.Interval == interval)
            {
                return Task.CompletedTask;
            }

            this.Interval = interval;
            // The start is read before the clear, because afterwards DataStartTime would report
            // tomorrow and the rebuilt range would lose the earlier part.
            var startTime = this.DataStartTime;
            this.intervalReaderWriterLockSlim.WriteThreadSafe(() => this.intervalSet.Clear());
            this.dataDateTimeReaderWriterLockSlim.EnterWriteLock();
            this.dataDateTimeSortedSet.Clear();
            this.dataDateTimeReaderWriterLockSlim.ExitWriteLock();
            return this.ExpandDateTime(startTime, this.DataEndTime);
        }

        /// <summary>
        /// The set ignores times already present, so feeding the same bars twice leaves the
        /// timeline unchanged; the whole batch goes in under one write lock.
        /// </summary>
        public void AddDataDateTime(IList<KData> kDataList)
        {
            this.dataDateTimeReaderWriterLockSlim.EnterWriteLock();
            foreach (var kData in kDataList)
            {
                this.dataDateTimeSortedSet.Add(kData.DataDateTime);
            }

            this.dataDateTimeReaderWriterLockSlim.ExitWriteLock();
        }

        /// <summary>
        /// Merges list, which must be in ascending time, against the collected times. A bar with a
        /// matching time is kept, a collected time without a bar gets an empty KData holding only
        /// that time, and bars whose time was never collected are dropped. For bars at 1, 3, 4 and
        /// collected times 1, 2, 3 the result is bar 1, an empty bar at 2, then bar 3.
        /// </summary>
        public async Task<List<KData>> AlignKDataList(List<KData> list)
        {
            return await Task.Run(() =>
                {
                    var result = new List<KData>();
                    this.dataDateTimeReaderWriterLockSlim.EnterReadLock();
                    var referList = this.dataDateTimeSortedSet.ToArray();
                    var inx1 = 0;
                    var inx2 = 0;
                    for (; inx1 < list.Count && inx2 < referList.Length;)
                    {
                        var time1 = list[inx1].DataDateTime;
                        var time2 = referList[inx2];
                        if (time1 > time2)
                        {
                            result.Add(new KData { DataDateTime = time2 });
                            inx2++;
                        }
                        else if (time1.Equals(time2))
                        {
                            result.Add(list[inx1]);
                            inx1++;
                            inx2++;
                        }
                        else
                        {
                            inx1++;
                        }
                    }

                    // Collected times past the last matched bar are filled with empty bars, so the
                    // result reaches the last collected time.
                    for (; inx2 < referList.Length; inx2++)
                    {
                        result.Add(new KData { DataDateTime = referList[inx2] });
                    }

                    this.dataDateTimeReaderWriterLockSlim.ExitReadLock();
                    return result;
                });
        }

        /// <summary>
        /// 扩展数据时间段。
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public abstract Task ExpandDateTime(DateTime startTime, DateTime endTime);

        /// <summary>
        /// 获取当前K数据的时间。
        /// </summary>
        public abstract Task<DateTime> GetIntervalKDataTime(DateTime dateTime);
    }
}
