/*
 * Supplies daily bar times. ExpandDateTime fills the inherited intervalSet with one
 * midnight-aligned entry per calendar day, and GetIntervalKDataTime maps any time to its day's
 * midnight, so lookups match those entries. Writes to intervalSet run on a thread-pool task under
 * the inherited reader/writer lock.
 */
using System;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 天K区间提供者
    /// </summary>
    internal class DayKDataIntervalProvider : IntervalProvider
    {
        /// <summary>
        /// 日K区间提供者
        /// </summary>
        /// <param name="symbolInfoBase">商品基础信息</param>
        /// <param name="tradingSessionService">交易时段服务</param>
        /// <param name="interval">时间间隔</param>
        public DayKDataIntervalProvider(SymbolInfoBase symbolInfoBase, ITradingSessionService tradingSessionService, int interval) : base(symbolInfoBase, tradingSessionService, interval)
        {
        }

        /// <summary>
        /// 扩充日期
        /// </summary>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>任务</returns>
        public override Task ExpandDateTime(DateTime startTime, DateTime endTime)
        {
            // Without a trading session service nothing is added, and an already finished task is
            // returned.
            if (tradingSessionService == null)
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                intervalReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    // Both ends are cut to their date, so the range is inclusive. For example, day
                    // 3 at 15:00 to day 5 at 09:00 adds days 3, 4 and 5 at midnight. If the start
                    // falls after the end, nothing is added.
                    for (DateTime temp = startTime.Date; temp <= endTime.Date; temp = temp.AddDays(1))
                    {
                        this.intervalSet.Add(temp);
                    }
                });
            });
        }

        /// <summary>
        /// 获取某时间所在的K线数据时间
        /// </summary>
        /// <param name="dateTime">时间</param>
        /// <returns>K线数据时间</returns>
        public override Task<DateTime> GetIntervalKDataTime(DateTime dateTime)
        {
            // The result is computed at once, so an already finished task is returned.
            return Task.FromResult(dateTime.Date);
        }
    }
}
